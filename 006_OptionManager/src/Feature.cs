namespace OptionManager
{
    using System;




    /// <summary>

    /// An object to hold featureId and robotnumber attributes

    /// </summary>

    /// <remarks>

    /// <para>

    /// decouples internal XML element model to simple type when we pove

    /// feature instances between software tiers.

    /// </para>

    /// <para>

    /// This enables us to abstract away XML element type dependencies,

    /// Which leads to delivering cleaner APIs, and less assemblies that have dependencies with one another.

    /// </para>

    /// </remarks>

    public sealed class Feature

    {

        private string featureId;

        private int robotNumber;

        private string _featureDisplayName;



        /// <summary>

        /// Feature Id.

        /// </summary>

        /// <remarks>

        /// example: RC.107

        /// </remarks>

        public string FeatureId

        {

            get { return this.featureId; }

            set { this.featureId = value; }

        }



        /// <summary>

        /// Robot number that feature belongs to.

        /// </summary>

        public int RobotNumber

        {

            get { return this.robotNumber; }

            set { this.robotNumber = value; }

        }

        /// <summary>
        /// Parameterless constructor leaves FeatureId null, and Equals and GetHashCode both call
        /// ToLower on it, so a Feature must get an id before it is compared or used as a dictionary
        /// key.
        /// </summary>
        public Feature()

        {

        }



        /// <summary>

        /// Feature display name.

        /// </summary>

        public string FeatureDisplayName

        {

            get { return this._featureDisplayName; }

            set { this._featureDisplayName = value; }

        }



        /// <summary>

        /// Creates a feature for the given feature id and robot number.

        /// </summary>

        public Feature(string featureId, int robotNumber)

        {

            // Sets through the properties so any rule later added to the setters also applies to
            // construction.
            this.FeatureId = featureId;

            this.RobotNumber = robotNumber;

        }





        /// <summary>Determines wether two Object instances are equal.</summary>

        /// <param name="obj">The object to compare with the current object.</param>

        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>

        public override bool Equals(object obj)

        {

            // A null argument is never equal, as the Equals contract requires, and returning here
            // keeps the cast below from running on null.
            if (obj == null)

            {

                return false;

            }

            else if (this.GetType() != obj.GetType())

            {

                // Exact type match rather than "is", so a subclass instance never equals a
                // Feature; the class is sealed anyway.
                return false;

            }



            Feature f = (Feature)obj;



            // Ids compare without regard to case under the invariant culture, so "RC.107" and
            // "rc.107" on the same robot count as one feature.
            if (this.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))

            {

                // Equal ids on different robots are different features, so a HashSet can hold one
                // entry per robot.
                if (this.RobotNumber == f.RobotNumber)

                {

                    return true;

                }

            }



            return false;

        }



        /// <summary>

        /// Hash code combined from the feature id and the robot number.

        /// </summary>

        public override int GetHashCode()

        {

            // Must lower-case the id the same way Equals does, or two features that compare equal
            // could hash apart and be missed in a dictionary.
            return this.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode() ^ this.RobotNumber.GetHashCode();

        }

    }

}

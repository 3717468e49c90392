using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>

    /// Contains list of features that will be part of the media.

    /// </summary>



    public class MediaInformationContext

    {



        private string _featureId = null;

        private string _robotPackageName = null;

        private ICollection<Platform> _platformTypes = null;

        /// <summary>
        /// Stays null until an install command is generated, so null means no digest has been
        /// worked out yet.
        /// </summary>
        private string _packageDigest = null;





        /// <summary>

        /// Specifies the feature id.

        /// </summary>

        public string FeatureId

        {

            get { return this._featureId; }

            internal set { this._featureId = value; }

        }



        /// <summary>

        /// Specifies the RobotWare package name.

        /// </summary>

        public string RobotPackageName

        {

            get { return this._robotPackageName; }

            internal set { this._robotPackageName = value; }

        }





        /// <summary>

        /// Specifies the platform.

        /// </summary>

        public ICollection<Platform> PlatformTypes

        {

            get { return this._platformTypes; }

            internal set { this._platformTypes = value; }

        }





        /// <summary>

        /// Specifies the digest for the main package file.

        /// </summary>

        /// <remarks>Defaults to NULL. Will contain the appropriate digest value when the installation command is generated.</remarks>

        public string PackageDigest

        {

            get { return this._packageDigest; }

            internal set { this._packageDigest = value; }

        }



        /// <summary>
        /// The platform list starts empty so callers can add to it straight away; the other fields
        /// stay null until the builder sets them.
        /// </summary>
        public MediaInformationContext()

        {

            this._platformTypes = new List<Platform>();

        }

    }

}

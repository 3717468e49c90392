using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// A class containing the information for a feature's conflict with other features.
    /// </summary>
    public class Conflict
    {
        private string _id;
        /// <summary>
        /// Ids of features that cannot be chosen together with FeatureId.
        /// </summary>
        private ICollection<string> _conflictFeatures;

        /// <summary>
        /// Gets the feature id.
        /// </summary>
        /// <value>The feature id.</value>
        public string FeatureId
        {
            get { return _id; }
            // Internal set, so only this assembly decides which feature a conflict belongs to.
            internal set { _id = value; }
        }

        /// <summary>
        /// Gets the conflict features.
        /// </summary>
        /// <value>The conflict features.</value>
        public ICollection<string> ConflictFeatures
        {
            get { return _conflictFeatures; }
            internal set { _conflictFeatures = value; }
        }

        /// <summary>
        /// Initializes a new instance of the Conflict class.
        /// </summary>
        public Conflict()
        {
            // Starts as an empty list, so a feature with no conflicts enumerates nothing instead
            // of throwing.
            this.ConflictFeatures = new List<string>();
        }
    }
}

using System.Collections.Generic;//Required for ICollection

namespace OptionManager
{
    /// <summary>
    /// A class containing the information for a feature's dependency on other features.
    /// </summary>
    public class Dependency
    {
        private string _id;
        /// <summary>
        /// Every id in this list is needed together with the feature.
        /// </summary>
        private ICollection<string> _dependencyAndFeatures;
        /// <summary>
        /// Any one id in this list is enough to meet the dependency.
        /// </summary>
        private ICollection<string> _dependencyORFeatures;

        /// <summary>
        /// Gets or sets the feature id.
        /// </summary>
        /// <value>The feature id.</value>
        public string FeatureId
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets the dependency AND features.
        /// </summary>
        /// <value>The dependency AND features.</value>
        public ICollection<string> DependencyAndFeatures
        {
            get { return _dependencyAndFeatures; }
            // Setters are internal so only this assembly can swap the lists; outside callers can
            // still add to them through the getter.
            internal set { _dependencyAndFeatures = value; }
        }

        /// <summary>
        /// Gets the dependency OR features.
        /// </summary>
        /// <value>The dependency OR features.</value>
        public ICollection<string> DependencyORFeatures
        {
            get { return _dependencyORFeatures; }
            internal set { _dependencyORFeatures = value; }
        }

        /// <summary>
        /// Initializes a new instance of the Dependency class.
        /// </summary>
        public Dependency()
        {
            // Both lists start empty, not null, so a feature with no dependencies can be
            // enumerated without null checks.
            this.DependencyAndFeatures = new List<string>();
            this.DependencyORFeatures = new List<string>();
        }
    }
}

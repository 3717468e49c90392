namespace OptionManager
{
    /// <summary>
    /// Element and attribute names of the product manifest that the category and rule readers use.
    /// </summary>
    internal static class Constants
    {
        public const string XPathCategoryXmlNodeReader = "/productManifest/categories/category";
        public const string XPathGroupXmlNodeReader = "groups/group";
        public const string PropCategoryProductName = "name";
        public const string PropFeatureControlType = "featureControlType";
        public const string PropFeatureControlTypeZeroOrMany = "zeroOrMany";
        public const string PropFeatureControlTypeOneOrMany = "oneOrMany";

        /// <summary>The feature id of a conflict rule that names no feature on its left side.</summary>
        public const string ANY = "ANY";
    }

    /// <summary>
    /// Names and values the media reader uses.
    /// </summary>
    internal static class MediaInformationConstants
    {
        /// <summary>The placeholder in a package file name that stands for the product version.</summary>
        public const string VersionStr = "$(VERSION)";
        public const string ContextSeperator = ",";
        public const char ContextSplitter = ',';
        public const string Runtime = "runtime";
        public const string Onsite = "onsite";
        public const string Onsitepreview = "onsitepreview";
    }

    /// <summary>
    /// Message texts of the readers.
    /// </summary>
    internal static class CommonResources
    {
        public const string ErrorWhileReadingManifest = "Error while reading the product manifest: ";
        public const string ErrorInvalidPlatformInManifest = "Invalid platform in the product manifest: ";
    }
}

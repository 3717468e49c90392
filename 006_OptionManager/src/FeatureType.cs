namespace OptionManager
{
    /// <summary>
    /// How the features of a category may be selected, or how a feature is classified.
    /// </summary>
    public enum FeatureType
    {
        ZeroOrMore,
        OneOrMore,
        robotwareOption,
        productManifestSnippet
    }

    /// <summary>
    /// The platform a product or package is meant for; notset when the manifest names none.
    /// </summary>
    public enum Platform
    {
        notset,
        PCSDK,
        Runtime,
        Onsite,
        OnsitePreview
    }
}

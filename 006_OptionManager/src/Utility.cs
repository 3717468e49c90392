namespace OptionManager
{
    using System;
    using System.IO;
    using System.Xml.XPath;

    /// <summary>
    /// Reading helpers shared by the manifest readers.
    /// </summary>
    internal static partial class Utility
    {
        public static IXPathNavigable ReadXmlFile(string path)
        {
            return new XPathDocument(path);
        }

        /// <summary>
        /// Reads the whole stream from its start, whatever its position, and leaves it open, so one
        /// stream can be read by each of the readers in turn.
        /// </summary>
        public static IXPathNavigable ReadXmlFile(MemoryStream stream)
        {
            return new XPathDocument(new MemoryStream(stream.ToArray(), false));
        }

        /// <summary>
        /// Maps a platform name of a manifest to a Platform value, without regard to case.
        /// </summary>
        public static Platform GetPlatformType(string platform)
        {
            foreach (Platform value in Enum.GetValues(typeof(Platform)))
            {
                if (string.Equals(value.ToString(), platform, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }

            throw new OptionManagerException(CommonResources.ErrorInvalidPlatformInManifest + platform);
        }
    }
}

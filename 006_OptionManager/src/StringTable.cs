// Plain stand-in for the obfuscated string table of this library. The table and its decoder are
// not part of these sources and are not rebuilt here, so every lookup fails: the readers that
// need a hidden string (ProductManifestReader) throw NotSupportedException, which they report as
// OptionManagerException.
namespace OptionManager
{
    using System;

    internal static partial class Utility
    {
        public static string ConstructStringFromByteArrays(params byte[] bytes)
        {
            throw new NotSupportedException("A string of the hidden string table is needed, but the string table is not part of these sources.");
        }
    }
}

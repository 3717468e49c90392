// Plain stand-in for the obfuscated string table of this library. The table and its decoder are
// not part of these sources and are not rebuilt here, so every lookup fails: signing and anything
// else that needs a hidden string throws NotSupportedException.
using System;

namespace SoldeVex
{
    internal static class StringLookup
    {
        public static string le(int id)
        {
            throw new NotSupportedException(string.Format("String {0} of the hidden string table is needed, but the string table is not part of these sources.", id));
        }
    }
}

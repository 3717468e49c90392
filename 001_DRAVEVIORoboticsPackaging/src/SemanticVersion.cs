/*
 * Holds a version as major, minor and patch numbers with optional pre-release and build text,
 * parsed from a string by one anchored regular expression and printed back in the same form. Parse
 * wraps TryParse and turns its failure into an exception, and the string constructor goes through
 * Parse, so all three share one set of format rules.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// A semantic version 2.0: MAJOR.MINOR.PATCH[-PRERELEASE][+BUILD].
    /// </summary>
    public struct SemanticVersion
    {
        /// <summary>
        /// Numbers allow no leading zeros, so "01.2.3" fails; a pre-release identifier is either
        /// such a number or contains a letter or hyphen, while build identifiers take any letters,
        /// digits and hyphens, leading zeros included.
        /// </summary>
        private static readonly Regex Format = new Regex(
            @"^(?<major>0|[1-9]\d*)\.(?<minor>0|[1-9]\d*)\.(?<patch>0|[1-9]\d*)" +
            @"(?:-(?<pre>(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*)(?:\.(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*))*))?" +
            @"(?:\+(?<build>[0-9a-zA-Z-]+(?:\.[0-9a-zA-Z-]+)*))?$",
            RegexOptions.CultureInvariant);

        public SemanticVersion(string version)
        {
            // Assigning the parsed struct to this sets every property at once; null or malformed
            // input throws here just as it does in Parse.
            this = Parse(version);
        }

        public SemanticVersion(int major, int minor, int patch, string preRelease, string build)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            PreRelease = preRelease;
            Build = build;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Patch { get; private set; }

        public string PreRelease { get; private set; }

        public string Build { get; private set; }

        public static SemanticVersion Parse(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            SemanticVersion result;
            if (!TryParse(version, out result))
            {
                throw new FormatException(string.Format("'{0}' is not a semantic version.", version));
            }

            return result;
        }

        public static bool TryParse(string version, out SemanticVersion result)
        {
            result = default(SemanticVersion);
            Match match = version == null ? Match.Empty : Format.Match(version);
            int major, minor, patch;
            // NumberStyles.None accepts plain digits only, and a part too big for an int, such as
            // 3000000000, fails int.TryParse, so the whole string is refused and no number is
            // wrapped.
            if (!match.Success
                || !int.TryParse(match.Groups["major"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out major)
                || !int.TryParse(match.Groups["minor"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out minor)
                || !int.TryParse(match.Groups["patch"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out patch))
            {
                return false;
            }

            // A missing pre-release or build part stays null.
            Group pre = match.Groups["pre"], build = match.Groups["build"];
            result = new SemanticVersion(major, minor, patch, pre.Success ? pre.Value : null, build.Success ? build.Value : null);
            return true;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            // For "1.2.3-beta.1+exp.sha" this writes "1.2.3", then adds "-beta.1" and "+exp.sha";
            // a default value prints "0.0.0".
            text.Append(Major.ToString(CultureInfo.InvariantCulture)).Append('.')
                .Append(Minor.ToString(CultureInfo.InvariantCulture)).Append('.')
                .Append(Patch.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(PreRelease))
            {
                text.Append('-').Append(PreRelease);
            }
            if (!string.IsNullOrEmpty(Build))
            {
                text.Append('+').Append(Build);
            }

            return text.ToString();
        }
    }
}

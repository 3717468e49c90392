/*
 * Checks that SemanticVersion parses major, minor, patch, pre-release and build parts and formats
 * them back to the same text. It also checks that malformed input makes TryParse return false with
 * a default value, and makes Parse throw.
 */
using DRAVEVIO.Robotics.RIM;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class SemanticVersionTests
    {
        [Fact]
        public void ParseAndFormatWithPreReleaseAndBuild()
        {
            var version = SemanticVersion.Parse("1.20.3-beta.2+build.7");
            Assert.Equal((1, 20, 3, "beta.2", "build.7"), (version.Major, version.Minor, version.Patch, version.PreRelease, version.Build));
            Assert.Equal("1.20.3-beta.2+build.7", version.ToString());
            // An empty build string is left out of the formatted text just like a missing one, so
            // no trailing '+' appears.
            Assert.Equal("1.20.3-beta.2", new SemanticVersion(1, 20, 3, version.PreRelease, "").ToString());
            // A version without a '+' part parses with a null Build, not an empty string.
            Assert.Null(SemanticVersion.Parse("1.20.3").Build);
        }

        /// <summary>
        /// The cases are a missing patch number, a leading zero, an empty pre-release after '-',
        /// two build separators, and null input.
        /// </summary>
        [Theory]
        [InlineData("1.2")]
        [InlineData("01.2.3")]
        [InlineData("1.2.3-")]
        [InlineData("1.2.3+a+b")]
        [InlineData(null)]
        public void TryParseRefusesMalformedVersions(string text)
        {
            Assert.False(SemanticVersion.TryParse(text, out var version));
            // On failure the out value is the default, so Major reads 0.
            Assert.Equal(0, version.Major);
        }

        [Fact]
        public void ParseThrowsOnMalformedVersion()
        {
            Assert.Throws<System.FormatException>(() => SemanticVersion.Parse("a.b.c"));
        }
    }
}

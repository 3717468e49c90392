/*
 * Converts relkey option files into a ProductManifest and checks the features, data, categories,
 * groups, dependency rules and conflicts that result. Relkey.ReadFrom parses the text, from a file
 * or a stream. RelkeyConverter turns the parsed result into the manifest, reading each item's dat
 * file from the folder it is given. Two smaller tests cover the add-in folder scanner and the
 * identity naming rules.
 */
using System;
using System.IO;
using System.Linq;
using AddOptConverterLib;
using DRAVEVIO.Robotics.Packaging;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class RelkeyConverterTests
    {
        /// <summary>
        /// The first item links to the &amp;sub1 subgroup; Extra has a third flag; motorb.dat is
        /// never written, and extra.dat and motora.dat are.
        /// </summary>
        private const string RelkeyText =
            "# additional option\n" +
            "title My Option\n" +
            "owner Me\n" +
            "xx_Drive \"Drive Type\"\n" +
            "xx_Drive 1,1 \"Motor A\" motora.dat &sub1\n" +
            "xx_Drive 0,1 \"Motor B\" motorb.dat\n" +
            "&sub1\n" +
            "xx_Sub \"Sub options\"\n" +
            "xx_Sub 0,0,f \"Extra\" extra.dat\n" +
            "end\n";

        [Fact]
        public void AddinFolderScanGivesPathsRelativeToTheFolder()
        {
            using var folder = new TempFolder();
            folder.File("addin/syskey/relkey.opt", RelkeyText);
            var scanner = new DRAVEVIO.Robotics.RWAddinCreator.FileScanner();
            // Scanning with and without a trailing separator gives the same relative path.
            foreach (string path in new[] { Path.Combine(folder.Path, "addin"), Path.Combine(folder.Path, "addin") + Path.DirectorySeparatorChar })
            {
                scanner.Scan(path);
                // The scanner is reused, yet Files holds one entry after the second scan, so each
                // scan replaces the earlier list.
                Assert.Equal(Path.Combine("syskey", "relkey.opt"), Assert.Single(scanner.Files));
            }
        }

        [Fact]
        public void ConvertRelkeyFolderToProductManifest()
        {
            using var folder = new TempFolder();
            string relkeyPath = folder.File("syskey/relkey.opt", RelkeyText);
            string datDir = Path.GetDirectoryName(relkeyPath);
            // Each dat line becomes id and key; the key keeps the rest of the line, quotes and its
            // own -path or -id included, while the comment and blank lines add nothing.
            folder.File("syskey/motora.dat", "# data\n-id Motor -key -path \"hd0a/motor\"\n\n-id Speed -key 100\n");
            folder.File("syskey/extra.dat", "-id Extra -key -id \"x1\"\n");

            // datDir tells the converter where the dat files are; motorb.dat is missing there, so
            // Motor B gets no data.
            ProductManifest manifest = new RelkeyConverter(Relkey.ReadFrom(relkeyPath), datDir).Convert();

            Assert.Equal("My Option", manifest.Product.Name);
            // Identities join the group name without its "xx_" prefix and the item name,
            // "xx_Drive" and "Motor A" giving drive.motor.a; the subgroup's feature comes first.
            Assert.Equal(new[] { "sub.extra", "drive.motor.a", "drive.motor.b" }, manifest.Features.Select(f => f.Identity));
            var extra = manifest.Features[0];
            var motorA = manifest.Features[1];
            var motorB = manifest.Features[2];
            Assert.Equal(("Extra", false, false), (extra.DisplayName, extra.RequiresLicense, extra.IsDefaultSelected));
            Assert.Equal(("Motor A", true, true, false), (motorA.DisplayName, motorA.RequiresLicense, motorA.IsDefaultSelected, motorA.IsSelectionLocked));
            // Motor B has flags 0,1 and is not default-selected, while Motor A with 1,1 is.
            Assert.False(motorB.IsDefaultSelected);
            Assert.Equal(new[] { ("Motor", "-path \"hd0a/motor\""), ("Speed", "100") }, motorA.FeatureData.Select(d => (d.Id, d.Key)));
            Assert.Equal(("Extra", "-id \"x1\""), (extra.FeatureData[0].Id, extra.FeatureData[0].Key));
            Assert.Empty(motorB.FeatureData);

            var category = Assert.Single(manifest.Categories);
            // The single category is named from the title plus " Features".
            Assert.Equal("My Option Features", category.DisplayName);
            var group = Assert.Single(category.Groups);
            Assert.Equal("Drive Type", group.DisplayName);
            Assert.Equal(new[] { "drive.motor.a", "drive.motor.b" }, group.Features.Select(f => f.Identity));
            var subGroup = Assert.Single(group.Features[0].Groups);
            Assert.Equal("Sub options", subGroup.DisplayName);
            Assert.Equal("sub.extra", Assert.Single(subGroup.Features).Identity);

            // The subgroup feature depends on drive.motor.a, the one item linking to it.
            var dependency = Assert.Single(manifest.Rules.Dependencies);
            Assert.Equal("sub.extra", dependency.Id);
            Assert.Equal("drive.motor.a", Assert.Single(dependency.AllFeaturesReferencies).Identity);
            // The Drive group's two items yield one conflict between them.
            var conflict = Assert.Single(manifest.Rules.Conflicts);
            Assert.Equal(new[] { "drive.motor.a", "drive.motor.b" }, conflict.FeaturesReferencies.Select(f => f.Identity));
        }

        [Fact]
        public void SubgroupUnderSeveralParentsDependsOnAnyOfThem()
        {
            string text =
                "title T\n" +
                "xx_Main \"Main\"\n" +
                "xx_Main 1,0 \"One\" one.dat &s\n" +
                "xx_Main 0,0 \"Two\" two.dat &s\n" +
                "&s\n" +
                "xx_Opt \"Options\"\n" +
                "xx_Opt 1,0 \"Only\" only.dat\n";
            using var stream = new MemoryStream(System.Text.Encoding.Latin1.GetBytes(text));
            // No dat files exist in the temporary folder, so the features carry no data.
            var manifest = new RelkeyConverter(Relkey.ReadFrom(stream), Path.GetTempPath()).Convert();

            var onlyDependency = manifest.Rules.Dependencies.Single(d => d.Id == "opt.only");
            // &s is linked from two items, so opt.only depends on any one of its parents.
            Assert.Equal(new[] { "main.one", "main.two" }, onlyDependency.AnyFeaturesReferencies.Select(f => f.Identity));
            // The subgroup's first item is default-selected, so its parent needs it.
            var oneDependency = manifest.Rules.Dependencies.Single(d => d.Id == "main.one");
            Assert.Equal("opt.only", Assert.Single(oneDependency.AllFeaturesReferencies).Identity);
            // Main's two items, with flags 1,0 and 0,0, give no conflict.
            Assert.Empty(manifest.Rules.Conflicts);
        }

        [Fact]
        public void UnreadableRelkeyLineIsReported()
        {
            // The second line has flags but no name or dat file, so reading throws.
            using var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("xx_Drive \"Drive\"\nxx_Drive 1,1\n"));
            var error = Assert.Throws<InvalidOperationException>(() => Relkey.ReadFrom(stream));
            Assert.StartsWith("Cannot read relkey file", error.Message);
        }

        [Theory]
        [InlineData("Motor (A) fast", "motor.a.fast")]
        [InlineData("", "ERROR")]
        public void IdentityNamingRules(string name, string identity)
        {
            // "Motor (A) fast" drops the parentheses, joins words with dots in lower case and
            // gives motor.a.fast; an empty name gives "ERROR".
            Assert.Equal(identity, NamingRules.GenerateIdentity(name));
        }
    }
}

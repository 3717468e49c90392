/*
 * Builds, saves and reads the Packaging library's formats in temporary folders: .rpk packages and
 * their manifests, specifications, file-pattern resolution, and product manifests with package
 * digests. SpecWithTwoFiles writes two source files. It returns a manifest with one payload, which
 * maps a single file and a wildcard pattern to two destinations. The package, specification and
 * overwrite tests share it. The last tests check how ProductManifest parses and formats its
 * version and platform values.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Packaging;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class PackagingTests
    {
        /// <summary>
        /// readme.txt goes to "doc" and every *.cfg under src/data to "config", so the package
        /// holds one file per destination.
        /// </summary>
        private static Manifest SpecWithTwoFiles(TempFolder folder)
        {
            folder.File("src/readme.txt", "read me");
            folder.File("src/data/a.cfg", "config a");
            var manifest = new Manifest(new ManifestMetadata("my.addin", new Version(1, 2, 3, 4)) { Publisher = "Me" });
            var payload = new ManifestPayload("main");
            payload.AddFile(Path.Combine(folder.Path, "src", "readme.txt"), "doc");
            payload.AddFile(Path.Combine(folder.Path, "src", "data", "*.cfg"), "config");
            manifest.AddPayload(payload);
            return manifest;
        }

        [Fact]
        public void BuildOpenAndExtractPackage()
        {
            using var folder = new TempFolder();
            string rpk = Path.Combine(folder.Path, "my.addin.rpk");
            // The first package is disposed before CreateFrom opens the written file.
            using (var package = RobotPackage.Create(SpecWithTwoFiles(folder)))
            {
                package.WriteToFile(rpk, true);
            }

            string output = Path.Combine(folder.Path, "out");
            using (var package = RobotPackage.CreateFrom(rpk))
            {
                Assert.Equal("my.addin", package.Manifest.Metadata.Identity);
                Assert.Equal(new Version(1, 2, 3, 4), package.Manifest.Metadata.Version);
                Assert.Equal("Me", package.Manifest.Metadata.Publisher);
                var payload = Assert.Single(package.Manifest.Payloads);
                // OriginalSize is the sum of the source files' sizes: "read me" (7) plus "config
                // a" (8) gives 15.
                Assert.Equal("read me".Length + "config a".Length, payload.OriginalSize);
                package.ExtractPayloads(output);
            }

            // Extraction puts each file under a folder named by its destination and keeps its file
            // name.
            Assert.Equal("read me", File.ReadAllText(Path.Combine(output, "doc", "readme.txt")));
            Assert.Equal("config a", File.ReadAllText(Path.Combine(output, "config", "a.cfg")));
        }

        [Fact]
        public void WriteToFileKeepsAnExistingFileUnlessOverwriting()
        {
            using var folder = new TempFolder();
            string rpk = folder.File("taken.rpk", "old");
            using var package = RobotPackage.Create(SpecWithTwoFiles(folder));
            // With overwrite false and the target present, WriteToFile throws IOException and
            // leaves the old content.
            Assert.Throws<IOException>(() => package.WriteToFile(rpk, false));
            Assert.Equal("old", File.ReadAllText(rpk));
        }

        [Fact]
        public void SemanticVersionIsWrittenUnderItsOwnElement()
        {
            var metadata = new ManifestMetadata("x", new Version(1, 0)) { PackageSemanticVersion = "1.0.0-beta+7" };
            var stream = new MemoryStream();
            new Manifest(metadata).Save(stream);
            var xml = XDocument.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            var element = xml.Root.Element("metadata");
            // Version 1.0 is written with padded parts: minor to two digits, build to four,
            // revision to two. The unset build and revision print as zeros.
            Assert.Equal("1.00.0000.00", element.Element("version").Value);
            Assert.Equal("1.0.0-beta+7", element.Element("semantic_version").Value);
            // Reading the saved bytes back restores the semantic version.
            Assert.Equal("1.0.0-beta+7", Manifest.ReadFrom(new MemoryStream(stream.ToArray())).Metadata.PackageSemanticVersion);
        }

        [Fact]
        public void SpecificationSaveAndReadBack()
        {
            using var folder = new TempFolder();
            string spec = Path.Combine(folder.Path, "project.rpkspec");
            SpecWithTwoFiles(folder).SaveAsSpecification(spec);

            // The specification's root element is rpk_spec.
            Assert.Equal("rpk_spec", XDocument.Load(spec).Root.Name.LocalName);
            var read = Manifest.ReadSpecificationFrom(spec);
            Assert.Equal("my.addin", read.Metadata.Identity);
            var files = Assert.Single(read.Payloads).Files;
            Assert.Equal(new[] { "doc", "config" }, files.Select(f => f.Destination));
            // The specification keeps the source pattern as written, wildcard included, rather
            // than the files it matched.
            Assert.EndsWith("*.cfg", files[1].Source);
        }

        [Fact]
        public void RecursiveWildcardKeepsSubfolders()
        {
            using var folder = new TempFolder();
            folder.File("tree/top.xml", "t");
            folder.File("tree/sub/deep.xml", "d");
            // "**" matches the folder and all subfolders, and the path below it is kept under the
            // destination: tree/sub/deep.xml becomes home/sub/deep.xml. A null token map is
            // accepted.
            var resolved = RobotPackage.Create().ResolveFiles(new ManifestPayloadFile(Path.Combine(folder.Path, "tree", "**", "*.xml"), "home"), null);
            Assert.Equal(
                new[] { Path.Combine("home", "sub", "deep.xml"), Path.Combine("home", "top.xml") },
                resolved.Select(f => f.Destination).OrderBy(d => d));
        }

        [Fact]
        public void TokensAreReplacedInFileSpecs()
        {
            using var folder = new TempFolder();
            string file = folder.File("v2/lib.dll", "x");
            var tokens = new System.Collections.Generic.Dictionary<string, string> { ["ver"] = "v2" };
            // $(ver) becomes "v2" from the token map, which selects the existing file.
            var resolved = Assert.Single(RobotPackage.Create().ResolveFiles(new ManifestPayloadFile(Path.Combine(folder.Path, "$(ver)", "lib.dll"), "bin"), tokens));
            Assert.Equal(file, resolved.Source);
            // The destination gets only the file name, not the folder it came from.
            Assert.Equal(Path.Combine("bin", "lib.dll"), resolved.Destination);
        }

        [Fact]
        public void ProductManifestStampsEachPackageWithItsOwnDigest()
        {
            using var folder = new TempFolder();
            string first = folder.File("a_1.0.rpk", "first package");
            string second = folder.File("b_1.0.rpk", "second package");
            var manifest = new ProductManifest { Product = new ProductManifestProduct { Identity = "p", Name = "P", VersionFormatted = "1.0" } };
            foreach (var (feature, rpk) in new[] { ("p.A", "a_1.0.rpk"), ("p.B", "b_1.0.rpk") })
            {
                var package = new ProductManifestPackage(feature);
                package.PackageReferencies.Add(new ProductManifestPackageReference(rpk));
                manifest.Packages.Add(package);
            }

            string path = Path.Combine(folder.Path, "p.rmf");
            // The files are given in package order, and each package reference gets the digest of
            // its own file.
            manifest.Save(path, new[] { first, second });

            var read = ProductManifest.ReadFrom(path);
            // Convert.ToHexString yields upper case, so it is lowered to match the stored digest.
            string Sha1(string file) => Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
            Assert.Equal(Sha1(first), read.Packages[0].PackageReferencies[0].Digest);
            Assert.Equal(Sha1(second), read.Packages[1].PackageReferencies[0].Digest);
        }

        [Theory]
        [InlineData("1.0", "1.1")]
        [InlineData("2.0", "2.0")]
        public void ProductManifestVersionIsWrittenBackAsSupported(string read, string written)
        {
            // A read version of 1.0 is reported as 1.1, while 2.0 stays as it is.
            Assert.Equal(written, new ProductManifest { ProductManifestVersion = read }.ProductManifestVersion);
        }

        [Fact]
        public void ProductManifestRefusesNewerVersion()
        {
            // The version "1.5" is refused at once by the property setter.
            Assert.Throws<NotSupportedException>(() => new ProductManifest { ProductManifestVersion = "1.5" });
        }

        [Fact]
        public void PackagePlatformsParseAndFormat()
        {
            var reference = new ProductManifestPackageReference { PackagePlatformAsString = "RC;bogus;vc" };
            // The text splits on ';', matches names without case, drops the unknown "bogus" and
            // combines the rest as flags.
            Assert.Equal(ProductManifestPlatforms.Rc | ProductManifestPlatforms.Vc, reference.Platform);
            Assert.Equal("rc;vc", reference.PackagePlatformAsString);
            reference.PackagePlatformAsString = "";
            // An empty string selects all three platforms, written in the order vc;rc;rcsim.
            Assert.Equal("vc;rc;rcsim", reference.PackagePlatformAsString);
        }
    }
}

/*
 * Reads small XML inputs with the OptionManager readers and checks the results. The inputs are
 * product manifests, feature-model rules, media lists and product information, each written to a
 * temporary folder or a memory stream. The Manifest, Rules and Media constants are shared by
 * several tests. Some tests also edit them with Replace to make one input invalid.
 */
using System;
using System.IO;
using System.Linq;
using OptionManager;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class OptionManagerTests
    {
        /// <summary>
        /// drive.a is both nested in the category's group tree and described with attributes under
        /// the top-level features; drive.b has no attributes, so its defaults can be checked.
        /// </summary>
        private const string Manifest =
            "<productManifest>" +
            "<categories>" +
            "<category name='Motion' featureControlType='oneOrMany'>" +
            "<groups><group name='Drives'>" +
            "<features><feature id='drive.a'><groups><group name='Extras'><features><feature id='drive.a.fast'/></features></group></groups></feature>" +
            "<feature id='drive.b'/></features>" +
            "</group></groups>" +
            "</category>" +
            "</categories>" +
            "<features>" +
            "<feature id='drive.a' name='Drive A' requireLicensing='True' isDefaultSelected='true' classification='robotwareOption' maximumUsage='4'>" +
            "<data id='Motor' key='-path &quot;x&quot;'/><data id='Speed' key='100'/>" +
            "</feature>" +
            "<feature id='drive.b' name='Drive B'/>" +
            "</features>" +
            "</productManifest>";

        [Fact]
        public void FeaturesAreReadWithTheirData()
        {
            using var folder = new TempFolder();
            var features = FeatureInformation.GetFeatureInformation(folder.File("p.xml", Manifest)).ToList();

            Assert.Equal(new[] { "drive.a", "drive.b" }, features.Select(f => f.Id));
            var a = features[0];
            // drive.a sets no minimumUsage yet reads 1, while drive.b, which sets neither usage
            // nor licensing, reads null below.
            Assert.Equal(("Drive A", true, true, FeatureType.robotwareOption, 1, 4), (a.Name, a.IsRequiresLicense, a.isDefaultSelected, a.Classification, a.MinimumUsage, a.MaximumUsage));
            // The &quot; entities in the key attribute come back as plain quotes.
            Assert.Equal(new[] { ("Motor", "-path \"x\""), ("Speed", "100") }, a.FeatureIdKeyData.Select(d => (d.Id, d.Key)));
            Assert.Equal((false, (int?)null), (features[1].IsRequiresLicense, features[1].MinimumUsage));
        }

        [Fact]
        public void CategoriesAreReadWithTheirGroupsFromAStreamThatIsReadAgain()
        {
            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Manifest));
            var category = Assert.Single(CategoryInformation.GetCategoryInformation(stream));
            // This reader gets the stream after the category reader has read it, and still finds
            // both features.
            Assert.Equal(2, FeatureInformation.GetFeatureInformation(stream).Count());

            // The attribute 'oneOrMany' maps to FeatureType.OneOrMore.
            Assert.Equal(("Motion", FeatureType.OneOrMore), (category.Name, category.CategoryFeaturesType));
            // CategoryFeatures flattens the group tree depth-first: drive.a, then drive.a.fast
            // from its nested Extras group, then drive.b.
            Assert.Equal(new[] { "drive.a", "drive.a.fast", "drive.b" }, category.CategoryFeatures);
            var group = Assert.Single(category.Groups);
            Assert.Equal("Drives", group.Name);
            Assert.Equal(new[] { "drive.a", "drive.b" }, group.Features.Select(f => f.Id));
            Assert.Equal("Extras", Assert.Single(group.Features.First().Groups).Name);
        }

        /// <summary>
        /// video has two dependencies, one plain and one on the wildcard audio.*. net's dependency
        /// is an expression of two Not elements. One conflict names video in its attribute; the
        /// other lists two expressions and has no attribute.
        /// </summary>
        private const string Rules =
            "<FeatureModel>" +
            "<Features><GenericLayout><Group>" +
            "<Feature id='audio.in'/><Feature id='audio.out'/><Feature id='video'/><Feature id='net'/>" +
            "</Group></GenericLayout></Features>" +
            "<Rules>" +
            "<Dependency features='video'><LogicalExpression features='net'/></Dependency>" +
            "<Dependency features='video'><LogicalExpression features='audio.*'/></Dependency>" +
            "<Dependency features='net'><LogicalExpression><Not features='audio.in'/><Not features='audio.out'/></LogicalExpression></Dependency>" +
            "<Conflict features='video'><LogicalExpression features='audio.out'/></Conflict>" +
            "<Conflict><LogicalExpression features='net'/><LogicalExpression features='audio.in'/></Conflict>" +
            "</Rules>" +
            "</FeatureModel>";

        [Fact]
        public void DependencyAndConflictRules()
        {
            using var folder = new TempFolder();
            var rules = RulesInformation.GetConstraintsInformation(folder.File("rules.xml", Rules));

            // "VIDEO" finds 'video', so ids compare without case; both of video's dependencies
            // merge, and audio.* expands to the declared audio.in and audio.out in layout order.
            Assert.Equal(new[] { "net", "audio.in", "audio.out" }, rules.GetDependency("VIDEO").DependencyAndFeatures);
            var net = rules.GetDependency("net");
            // The two Not features of net's expression come back as its OR features.
            Assert.Equal(new[] { "audio.in", "audio.out" }, net.DependencyORFeatures);
            // A feature with no dependency gives null, not an empty result.
            Assert.Null(rules.GetDependency("audio.in"));

            Assert.Equal(new[] { "audio.out" }, rules.GetConflicts("video").ConflictFeatures);
            // The attribute-less conflict pairs its two expressions, so net conflicts with
            // audio.in.
            Assert.Equal(new[] { "audio.in" }, rules.GetConflicts("net").ConflictFeatures);
            Assert.Null(rules.GetConflicts("audio.nothing"));
        }

        [Fact]
        public void ConflictIsFoundFromItsRightSide()
        {
            using var folder = new TempFolder();
            var rules = RulesInformation.GetConstraintsInformation(folder.File("rules.xml", Rules));
            // A conflict is found from either side: audio.out, named only inside video's conflict,
            // leads back to video.
            Assert.Equal(new[] { "video" }, rules.GetConflicts("audio.out").ConflictFeatures);
        }

        [Fact]
        public void WildcardOnlyAtTheEndIsAccepted()
        {
            using var folder = new TempFolder();
            // "au*dio" puts the star inside the id, so reading throws with "Invalid featureid".
            string path = folder.File("rules.xml", Rules.Replace("audio.*", "au*dio"));
            Assert.Contains("Invalid featureid", Assert.Throws<OptionManagerException>(() => RulesInformation.GetConstraintsInformation(path)).Message);
        }

        /// <summary>
        /// p.a's context lists two platforms in lower case, separated by a comma, and uses the
        /// $(VERSION) token; p.b has one context with no type and one for OnsitePreview only.
        /// </summary>
        private const string Media =
            "<robotware_product id='p' name='P' version='1.2'>" +
            "<medium featureId='p.a'><context type='runtime,onsite' file='a_$(VERSION).rpk' checksum='abc'/></medium>" +
            "<medium featureId='p.b'><context file='b.rpk'/><context type='OnsitePreview' file='c.rpk'/></medium>" +
            "</robotware_product>";

        [Fact]
        public void MediaPackagesForAPlatform()
        {
            using var folder = new TempFolder();
            var media = MediaInformation.GetMediaInformation(folder.File("media.xml", Media));

            // For Onsite, $(VERSION) becomes the product version, giving a_1.2.rpk; the untyped
            // context adds b.rpk; c.rpk belongs only to OnsitePreview.
            Assert.Equal(new[] { "a_1.2.rpk", "b.rpk" }, media.GetPackages(Platform.Onsite));
            Assert.Equal(new[] { "b.rpk", "c.rpk" }, media.GetPackages(Platform.OnsitePreview));
            // PCSDK is named by no context, yet gets all three packages.
            Assert.Equal(new[] { "a_1.2.rpk", "b.rpk", "c.rpk" }, media.GetPackages(Platform.PCSDK));
        }

        [Fact]
        public void UnknownMediaPlatformIsRefused()
        {
            using var folder = new TempFolder();
            // The edit turns the context type into 'Desktop', which is no Platform value, and the
            // error names it.
            string path = folder.File("media.xml", Media.Replace("OnsitePreview", "Desktop"));
            Assert.Contains("Desktop", Assert.Throws<OptionManagerException>(() => MediaInformation.GetMediaInformation(path)).Message);
        }

        [Fact]
        public void ProductManifestReaderStopsAtTheHiddenStrings()
        {
            using var folder = new TempFolder();
            var error = Assert.Throws<OptionManagerException>(() => ProductManifestReader.ProductManifestFileReader(folder.File("p.xml", Manifest)));
            // The manifest reader throws an error whose message names the missing string table.
            Assert.Contains("string table is not part of these sources", error.Message);
        }

        [Fact]
        public void ProductInformationWithDependencies()
        {
            using var folder = new TempFolder();
            // The second dep gives no plts attribute, to check the default.
            string path = folder.File("prd.xml",
                "<prdinfo><prdman ver='2.0'/>" +
                "<prd id='p' prdnam='P' ver='1.0' prdtyp='AddIn'><desc>About P</desc>" +
                "<dep id='rw' prdnam='RobotWare' minver='6.0' plts='Runtime,onsite'/><dep id='x'/></prd></prdinfo>");
            var product = ProductInformation.GetProductInformation(path);

            Assert.Equal(("p", "P", "1.0", "AddIn", "2.0", "About P"), (product.Id, product.Name, product.Version, product.ProductType, product.ProductManifestVersion, product.ProductDescription));
            var deps = product.ProductDependencyInfo.ToList();
            // "Runtime,onsite" gives two platforms in written order, matched without case.
            Assert.Equal(new[] { Platform.Runtime, Platform.Onsite }, deps[0].PlatformTypes);
            // A dep without plts gets the single value Platform.notset.
            Assert.Equal(new[] { Platform.notset }, deps[1].PlatformTypes);
        }
    }
}

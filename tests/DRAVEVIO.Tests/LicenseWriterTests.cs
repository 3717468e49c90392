/*
 * Builds a license with one product and one wildcard feature, then checks that signing it throws
 * NotSupportedException. The writer needs a string table that is not available here.
 */
using System;
using System.IO;
using LicenseManager;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class LicenseWriterTests
    {
        [Fact]
        public void WritingASignedLicenseNeedsTheHiddenStringTable()
        {
            using var folder = new TempFolder();
            var license = new LicenseInformation { Issuer = "Me", CreationDate = "2026-12-14", SerialNumber = "VIRTUAL_USE" };
            var product = new ProductLicense { ProductId = "p", ProductName = "P", ProductVersion = "1.0" };
            product.Features.Add(new ProductLicenseFeatureInfo("p.*", "Virtual Controller License"));
            license.Products.Add(product);
            string path = Path.Combine(folder.Path, "virtual.p.rlf");

            Assert.Throws<NotSupportedException>(() => LicenseWriter.WriteLicense(path, LicenseFileCreationType.Sign, license, SigningTests.CertificateWithNamespaces("p.")));
            // The throw happens before anything is written, so no partial license file is left.
            Assert.False(File.Exists(path));
        }
    }
}

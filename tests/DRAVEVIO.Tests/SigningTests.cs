/*
 * Tests certificate-based signing and verification. A helper builds self-signed certificates
 * carrying an allowed-namespace entry, which DSVerifier reads and ProductManifest.Save checks
 * feature identities against. Other tests sign a document's digest into a PEM Signature element
 * and verify it, then change the content so verification fails. The last tests cover the PEM and
 * DER helpers and the XML digest.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Packaging;
using SoldeVex;
using Xunit;

namespace DRAVEVIO.Tests
{
    public class SigningTests
    {
        /// <summary>
        /// A self-signed certificate whose subject-alternative-name extension holds an
        /// allowed-namespace entry: SEQUENCE { OID 1.2.840.113549.1.9.26.1, BOOLEAN critical, [1] UTF8String }.
        /// </summary>
        internal static X509Certificate2 CertificateWithNamespaces(string namespaces, bool critical = true)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                // An rfc822Name entry comes first, so the namespace entry is found even when it is
                // not the first name in the extension.
                writer.WriteCharacterString(UniversalTagNumber.IA5String, "dev@example.org", new Asn1Tag(TagClass.ContextSpecific, 1));
                using (writer.PushSequence())
                {
                    writer.WriteObjectIdentifier("1.2.840.113549.1.9.26.1");
                    // This inner BOOLEAN is the flag the critical parameter controls; the X509
                    // extension itself is always added as non-critical below.
                    writer.WriteBoolean(critical);
                    writer.WriteCharacterString(UniversalTagNumber.UTF8String, namespaces, new Asn1Tag(TagClass.ContextSpecific, 1));
                }
            }
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Licensing", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509Extension(new Oid("2.5.29.17"), writer.Encode(), false));
            // A validity window from one day back to one day ahead makes the certificate valid at
            // the time the test runs.
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        }

        [Fact]
        public void AllowedNamespacesAreReadFromTheCertificate()
        {
            // The namespace list comes back exactly as stored, separators included.
            Assert.Equal("A.;B.", DSVerifier.GetAllowedNamespacesFromCertificate(CertificateWithNamespaces("A.;B.")));
        }

        [Fact]
        public void NonCriticalNamespaceEntryIsIgnored()
        {
            // With the inner flag false, the entry is not reported at all, so the result is null
            // rather than the string.
            Assert.Null(DSVerifier.GetAllowedNamespacesFromCertificate(CertificateWithNamespaces("A.", critical: false)));
        }

        [Fact]
        public void ManifestSaveRefusesFeatureOutsideTheCertificateNamespaces()
        {
            using var folder = new TempFolder();
            var cert = CertificateWithNamespaces("A.;B.");
            var manifest = new ProductManifest { Product = new ProductManifestProduct { Identity = "p", Name = "P" } };
            manifest.Features.Add(new ProductManifestFeature { Identity = "A.ok" });
            manifest.Features.Add(new ProductManifestFeature { Identity = "C.y" });
            string path = Path.Combine(folder.Path, "p.rmf");

            // "A.ok" falls under "A." but "C.y" matches neither prefix. The exception quotes that
            // identity and carries the certificate, and no file is written, so the check runs
            // before anything reaches the path.
            var error = Assert.Throws<InvalidSigningCertificateException>(() => manifest.Save(path, null, new List<X509Certificate2> { cert, cert }, null));
            Assert.Contains("'C.y'", error.Message);
            Assert.Same(cert, error.Certificate);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ManifestSaveRefusesCertificateWithoutNamespaces()
        {
            using var folder = new TempFolder();
            using var key = RSA.Create(2048);
            // This certificate has no subject-alternative-name extension at all, so there is no
            // namespace list to check features against.
            var plain = new CertificateRequest("CN=Plain", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var manifest = new ProductManifest { Product = new ProductManifestProduct { Identity = "p" } };
            Assert.Throws<InvalidSigningCertificateException>(() => manifest.Save(Path.Combine(folder.Path, "p.rmf"), null, new List<X509Certificate2> { plain, plain }, null));
        }

        [Fact]
        public void SigningNeedsTheHiddenStringTable()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<License><Item>x</Item></License>");
            // With a certificate that does carry namespaces, SignXML still throws
            // NotSupportedException here.
            Assert.Throws<NotSupportedException>(() => DSCreator.SignXML(doc, CertificateWithNamespaces("A.")));
        }

        [Fact]
        public void VerifyingAnUnsignedDocumentFails()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<License><Item>x</Item></License>");
            // An unsigned document makes TryVerifyXMLSignature return false instead of throwing,
            // and GetXMLSignature returns null.
            Assert.False(DSVerifier.TryVerifyXMLSignature(doc));
            Assert.Null(DSVerifier.GetXMLSignature(doc));
        }

        [Fact]
        public void DocumentSignedLikeDSCreatorVerifiesUntilChanged()
        {
            using var key = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=Publisher", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The self-signed publisher certificate goes into the current user's root store for
            // this test only. The finally block removes it, so a failed assertion does not leave
            // it installed.
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            root.Add(cert);
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<License><Item>x</Item></License>");
                // The digest is taken before the Signature element is appended. This still
                // verifies because the digest skips a root Signature element, as the last test
                // shows.
                var cms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(DSUtility.GetXMLDigest(doc)), false);
                cms.ComputeSignature(new System.Security.Cryptography.Pkcs.CmsSigner(cert));
                doc.DocumentElement.AppendChild(doc.CreateElement("Signature")).InnerText = DSUtility.PEMEncode(cms.Encode());

                DSVerifier.VerifyXMLSignature(doc);
                // Changing the item text from "x" to "y" changes the digest, so the same signature
                // no longer matches.
                doc.DocumentElement.FirstChild.InnerText = "y";
                Assert.Throws<DSVerificationFailedException>(() => DSVerifier.VerifyXMLSignature(doc));
            }
            finally
            {
                root.Remove(cert);
            }
        }

        [Fact]
        public void PemRoundTripAndDerDecode()
        {
            byte[] data = new byte[100];
            // A fixed seed gives the same 100 bytes on every run.
            new Random(1).NextBytes(data);
            Assert.Equal(data, DSUtility.PEMDecode(DSUtility.PEMEncode(data)));
            // Text that is not PEM throws DSVerificationFailedException rather than a format
            // error.
            Assert.Throws<DSVerificationFailedException>(() => DSUtility.PEMDecode("garbage"));
            // Tag 0x81, a context-specific [1] primitive, with length 2 yields "ab". The universal
            // UTF8String tag 0x0c in the next line yields an empty string.
            Assert.Equal("ab", DSUtility.Utf8DerDecode(new byte[] { 0x81, 0x02, (byte)'a', (byte)'b' }));
            Assert.Equal("", DSUtility.Utf8DerDecode(new byte[] { 0x0c, 0x01, (byte)'a' }));
        }

        [Fact]
        public void XmlDigestIgnoresTheRootSignatureAndWhitespace()
        {
            var a = new System.Xml.XmlDocument();
            a.LoadXml("<L><F id='1'> v </F></L>");
            var b = new System.Xml.XmlDocument();
            b.LoadXml("<L><F id='1'>v</F><Signature>s</Signature></L>");
            // The spaces around "v" and the extra root Signature element leave the digest
            // unchanged.
            Assert.Equal(DSUtility.GetXMLDigest(a), DSUtility.GetXMLDigest(b));
        }
    }
}

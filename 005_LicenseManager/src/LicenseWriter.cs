/*
 * Builds license XML from a LicenseInformation and passes it to DSCreator.SignXML to produce the
 * file. The four-argument WriteLicense forwards with no timestamp server. The five-argument one
 * builds the document in ConstructXmlDocument, then selects Plain or Encoded output by creation
 * type. The layout written is the one LicenseReader's queries expect: a root element, an info
 * header, then products with nested features.
 */
using System.Xml;

namespace LicenseManager
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.XPath;
    using SoldeVex;

    /// <summary>
    /// Represents the writer to create the license file
    /// </summary>
    public static class LicenseWriter
    {
        /// <summary>
        /// Function to create the license file. 
        /// </summary>
        /// <param name="licenseFilePath">Path of the license file to be written</param>
        /// <param name="licenseCreationType">File type of the license - Signed, Encrypted, SignedAndEncrypted</param>
        /// <param name="licenseData">License Information</param>
        /// <param name="signingCert">Certificate to be used to sign </param> 
        /// Not a null if licenseFileType is signed or signed and encrypted, default if null.
        public static void WriteLicense(string licenseFilePath, LicenseFileCreationType licenseCreationType,
                                        LicenseInformation licenseData, X509Certificate2 signingCert)
        {
            // A null timestamp server URL is passed on to SignXML unchanged.
            WriteLicense(licenseFilePath, licenseCreationType, licenseData, signingCert, null);
        }
        public static void WriteLicense(string licenseFilePath, LicenseFileCreationType licenseCreationType,
                                   LicenseInformation licenseData, X509Certificate2 signingCert, Uri timestampServerUrl)
        {
            XmlDocument doc = ConstructXmlDocument(licenseFilePath, licenseData);

            // Both supported types go through SignXML with the same certificate, and only the
            // FileType argument differs. Any other creation type throws ArgumentException without
            // SignXML being called.
            switch (licenseCreationType)
            {
                case LicenseFileCreationType.Sign:
                    DSCreator.SignXML(doc, licenseFilePath, signingCert, null, timestampServerUrl, FileType.Plain); break;
                case LicenseFileCreationType.Encrypt:
                    DSCreator.SignXML(doc, licenseFilePath, signingCert, null, timestampServerUrl, FileType.Encoded); break;
                default:
                    throw new ArgumentException("Not Implemented yet");
            }
        }

        /// <summary>
        /// Writes through an XmlWriter obtained from the document's navigator, so elements are
        /// appended to doc. A failure is rethrown as LicenseManagerException with only its message,
        /// and the writer is closed in finally on both paths.
        /// </summary>
        private static XmlDocument ConstructXmlDocument(string licenseFilePath, LicenseInformation licenseData)
        {
            var doc = new XmlDocument();

            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

            var writer = doc.CreateNavigator().AppendChild();

            try
            {
                writer.WriteStartElement("infragistics");
                writer.WriteAttributeString("productVersion", "1.0");

                writer.WriteStartElement("info");

                // A fresh Guid is generated on every write and licenseData.Guid is not used, so a
                // license that is read and written again gets a new guid.
                Guid guid = Guid.NewGuid();

                writer.WriteStartElement("guid");
                writer.WriteRaw(guid.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("issuer");
                // WriteRaw copies text without escaping, so issuer, site id and serial number must
                // already be valid XML content.
                writer.WriteRaw(licenseData.Issuer);
                writer.WriteEndElement();

                writer.WriteStartElement("creationDate");
                // The reader keeps creationDate as a string, so whatever ToString produces here is
                // what a later read returns.
                writer.WriteRaw(licenseData.CreationDate.ToString());
                writer.WriteEndElement();

                // siteId is left out when null or empty, and the reader turns its absence back
                // into a null SiteId.
                if (!string.IsNullOrEmpty(licenseData.SiteId))
                {
                    writer.WriteStartElement("siteId");
                    writer.WriteRaw(licenseData.SiteId);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("serialNumber");
                writer.WriteRaw(licenseData.SerialNumber);
                writer.WriteEndElement();

                // Closes info, so products is written as its sibling under the root.
                writer.WriteEndElement();

                writer.WriteStartElement("products");
                foreach (var productLicense in licenseData.Products)
                {
                    writer.WriteStartElement("product");

                    writer.WriteAttributeString("productName", productLicense.ProductName);
                    writer.WriteAttributeString("productVersion", productLicense.ProductVersion);
                    writer.WriteAttributeString("productId", productLicense.ProductId);


                    writer.WriteStartElement("features");
                    foreach (var feature in productLicense.Features)
                    {
                        writer.WriteStartElement("feature");

                        // Feature ids go into a productId attribute, which is where the reader
                        // looks for them. IsWildCard is not written, so the id is emitted exactly
                        // as stored.
                        writer.WriteAttributeString("productId", feature.Id);
                        writer.WriteAttributeString("displayName", feature.DisplayName);

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();


                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Closes the root element opened at the start of the try.
                writer.WriteEndElement();
            }
            catch (Exception e)
            {
                throw new LicenseManagerException(e.Message);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }

            return doc;
        }

    }
}

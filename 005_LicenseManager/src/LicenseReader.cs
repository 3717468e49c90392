/*
 * Parses license XML into a LicenseInformation, and separately checks a license file's signature
 * type. Both ReadLicense overloads load the XML into an XPathDocument and pass it to
 * GetInfoFromXml, which reads the info header and then every product and its features.
 * ValidateLicense does not use the readers: it takes the type and certificate from LoadDG and
 * calls ValidatePublisherCerts only for the two signed types.
 */
namespace LicenseManager
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using System.Xml.XPath;

    public static partial class LicenseReader
    {
        /// <summary>
        /// Function to read license information from a license file located in the path 'licenseFilePath'
        /// </summary>
        /// <param name="licenseFilePath">Path of a valid license file</param>
        /// <returns>An object of type LicenseInformation specifying the license(s) present in the license file</returns>
        public static LicenseInformation ReadLicense(string licenseFilePath)
        {
            // A missing or malformed file throws here, outside GetInfoFromXml's try block, so the
            // caller gets the framework exception rather than a LicenseManagerException.
            var xPathDoc = new XPathDocument(licenseFilePath, XmlSpace.Preserve);
            return GetInfoFromXml(xPathDoc);
        }

        /// <summary>
        /// Function to read license information from a license stream
        /// </summary>
        /// <param name="licenseFile">A valid license file stream</param>
        /// <returns> An object of type LicenseInformation specifying the license(s) present in the license file stream</returns>
        public static LicenseInformation ReadLicense(MemoryStream licenseFile)
        {
            // Parsing starts at the stream's current position, and parse errors also escape
            // without being wrapped.
            var xPathDoc = new XPathDocument(XmlReader.Create(licenseFile), XmlSpace.Preserve);
            return GetInfoFromXml(xPathDoc);
        }

        /// <summary>
        /// Function to check if a license is valid or not
        /// </summary>
        /// <param name="licenseFilePath">The valid license file path</param>
        public static void ValidateLicense(string licenseFilePath)
        {
            X509Certificate2 cert;
            SoldeVex.FileType fileType;
            SoldeVex.DSLicenseType licenseType = LoadDG(licenseFilePath, out cert, out fileType);
            switch (licenseType)
            {
                case SoldeVex.DSLicenseType.SignedAndEncrypted:
                case SoldeVex.DSLicenseType.Signed:
                    ValidatePublisherCerts(cert);
                    break;
                // Any type other than Signed or SignedAndEncrypted is rejected with a general
                // Exception, not a LicenseManagerException.
                default:
                    throw new Exception("Unknown license file type.");
            }
        }

        /// <summary>
        /// Any exception inside the try is rethrown as LicenseManagerException carrying only the
        /// message. This includes the NullReferenceException raised when a required element is
        /// missing.
        /// </summary>
        private static LicenseInformation GetInfoFromXml(IXPathNavigable licenseFile)
        {
            try
            {
                var inf = new LicenseInformation();
                XPathNavigator nav = licenseFile.CreateNavigator();

                // guid is optional, and a missing element leaves Guid null. A non-empty value
                // attribute takes precedence over the element text, so an attribute value of abc
                // and element text of abc both give abc.
                var node = nav.SelectSingleNode(@"infragistics/info/guid");
                if (node == null)
                {
                    inf.Guid = null;
                }
                else
                {
                    string guid = node.GetAttribute("value", "");
                    if (string.IsNullOrEmpty(guid))
                    {
                        inf.Guid = nav.SelectSingleNode(@"infragistics/info/guid").InnerXml;
                    }
                    else
                    {
                        inf.Guid = guid;
                    }
                }

                // issuer is required: if it is absent, SelectSingleNode returns null and
                // GetAttribute throws. A non-empty name attribute wins over the element text.
                string issuer = nav.SelectSingleNode(@"infragistics/info/issuer").GetAttribute("name", "");
                if (string.IsNullOrEmpty(issuer))
                {
                    inf.Issuer = nav.SelectSingleNode(@"infragistics/info/issuer").InnerXml;
                }
                else
                {
                    inf.Issuer = issuer;
                }

                // creationDate is required and uses the same attribute-then-text order, with an
                // attribute named fileType.
                string date = nav.SelectSingleNode(@"infragistics/info/creationDate").GetAttribute("fileType", "");
                if (string.IsNullOrEmpty(date))
                {
                    inf.CreationDate = nav.SelectSingleNode(@"infragistics/info/creationDate").InnerXml;
                }
                else
                {
                    inf.CreationDate = date;
                }

                // siteId is optional and read only from the element text, so an absent element
                // gives a null SiteId.
                XPathNavigator siteNode = nav.SelectSingleNode(@"infragistics/info/siteId");
                if (siteNode != null)
                {
                    inf.SiteId = nav.SelectSingleNode(@"infragistics/info/siteId").InnerXml;
                }
                else
                {
                    inf.SiteId = null;
                }

                // serialNumber is required and follows the same precedence as creationDate.
                string serialNum = nav.SelectSingleNode(@"infragistics/info/serialNumber").GetAttribute("fileType", "");
                if (string.IsNullOrEmpty(serialNum))
                {
                    inf.SerialNumber = nav.SelectSingleNode(@"infragistics/info/serialNumber").InnerXml;
                }
                else
                {
                    inf.SerialNumber = serialNum;
                }

                // Every file parsed here is tagged FileType_DG, whatever its content.
                inf.LicenseFileType = LicenseInformation.LicenseType.FileType_DG;
                XPathNodeIterator iterator = nav.Select(@"infragistics/products/product");
                foreach (XPathNavigator nav1 in iterator)
                {
                    var pli = new ProductLicense();

                    pli.ProductVersion = nav1.GetAttribute("productVersion", "");
                    pli.ProductId = nav1.GetAttribute("productId", "");
                    pli.ProductName = nav1.GetAttribute("productName", "");

                    XPathNodeIterator fNav =
                        nav1.Select(@"features/feature");
                    foreach (XPathNavigator fNav1 in fNav)
                    {
                        var ProductLicenseFeatureInfo = new ProductLicenseFeatureInfo();

                        ProductLicenseFeatureInfo.Id = fNav1.GetAttribute("productId", "");

                        // A star is accepted only as the last character, where it marks a
                        // wildcard. For example, ABC* becomes Id ABC with IsWildCard true, while
                        // A*B throws and is rewrapped by the catch below.
                        if (ProductLicenseFeatureInfo.Id.Contains("*"))
                        {
                            int length = ProductLicenseFeatureInfo.Id.Length;
                            if (ProductLicenseFeatureInfo.Id.Substring(length - 1).Equals("*")) //asterisk at end
                            {
                                ProductLicenseFeatureInfo.IsWildCard = true;
                                string x = ProductLicenseFeatureInfo.Id.Remove(length - 1);
                                ProductLicenseFeatureInfo.Id = x;
                            }
                            else
                            {
                                //bad feature id!!
                                throw new LicenseManagerException("Only * placed at the end of a feature Id" + ProductLicenseFeatureInfo.Id);
                            }
                        }
                        ProductLicenseFeatureInfo.DisplayName = fNav1.GetAttribute("displayName", "");

                        pli.Features.Add(ProductLicenseFeatureInfo);
                    }

                    inf.Products.Add(pli);
                }

                return inf;
            }
            catch (Exception e)
            {
                throw new LicenseManagerException(e.Message);
            }
        }
    }
}

/*
 * Builds read-only ProductInformation objects from a product manifest XML, given as a file path, a
 * memory stream or an already positioned XPath node. The path and stream overloads find the
 * product element through RootProductXPath and copy its attributes into the fields. Each node
 * matched by ProductDepXPath becomes one ProductDependencyInformation, whose platform list comes
 * from the comma-separated "plts" attribute. The description comes from ProductDescXPath, and the
 * manifest version comes from the "ver" attribute of /prdinfo/prdman. Any exception raised while
 * parsing is rethrown as an OptionManagerException that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.XPath;

namespace OptionManager
{
    /// <summary>
    /// Exception raised by the option manager.
    /// </summary>
    [Serializable]
    public class OptionManagerException : Exception
    {
        /// <summary>
        /// Parameterless constructor; the base Exception supplies its default message.
        /// </summary>
        public OptionManagerException()
        {
        }

        public OptionManagerException(string message)
            : base(message)
        {
        }

        public OptionManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, used by the runtime when an instance is rebuilt from
        /// serialized data, as the Serializable attribute requires.
        /// </summary>
        protected OptionManagerException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Derives from Exception directly, not from OptionManagerException, so a catch block for
    /// OptionManagerException does not catch this type.
    /// </summary>
    [Serializable]
    public class InvalidProductManifestException : Exception
    {
        public InvalidProductManifestException()
        {
        }

        public InvalidProductManifestException(string message)
            : base(message)
        {
        }

        public InvalidProductManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidProductManifestException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Product Dependency Information class which exposes
    /// a dependency for a particular product defined
    /// in the package manifest.
    /// </summary>
    public sealed class ProductDependencyInformation
    {
        /// <summary>
        /// Backing fields are filled only through the internal setters, so code outside this
        /// assembly sees a read-only dependency record.
        /// </summary>
        private string m_productId;
        private string m_productName;
        private string m_productMaxVersion;
        private string m_productMinVersion;
        private string m_publisherName;
        private string m_productType;
        /// <summary>
        /// Created empty by the constructor so the manifest parser can Add platforms without a null
        /// check.
        /// </summary>
        private ICollection<Platform> m_platformTypes;

        /// <summary>
        /// Gets the unique id for the product.
        /// </summary>
        public string Id
        {
            get { return m_productId; }
            internal set { m_productId = value; }
        }

        /// <summary>
        /// Gets the product name for this product.
        /// </summary>
        public string Name
        {
            get { return m_productName; }
            internal set { m_productName = value; }
        }

        /// <summary>
        /// Gets the max version for this product.
        /// </summary>
        public string MaxVersion
        {
            get { return m_productMaxVersion; }
            internal set { m_productMaxVersion = value; }
        }

        /// <summary>
        /// Gets the min version for the product
        /// </summary>
        public string MinVersion
        {
            get { return m_productMinVersion; }
            internal set { m_productMinVersion = value; }
        }

        /// <summary>
        /// Gets the publisher for the product.
        /// </summary>
        public string Publisher
        {
            get { return m_publisherName; }
            internal set { m_publisherName = value; }
        }

        /// <summary>
        /// Gets the product type for the product.
        /// </summary>
        public string ProductType
        {
            get { return m_productType; }
            internal set { m_productType = value; }
        }

        /// <summary>
        /// Gets the platform that the product is applicable for
        /// </summary>
        public ICollection<Platform> PlatformTypes
        {
            get { return m_platformTypes; }
            internal set { m_platformTypes = value; }
        }

        /// <summary>
        /// Starts with an empty List so PlatformTypes is non-null before any platform is parsed.
        /// </summary>
        public ProductDependencyInformation()
        {
            PlatformTypes = new List<Platform>();
        }

    }

    public partial class ProductInformation
    {
        /// <summary>
        /// All fields are set only inside the GetProductInformation factories. An attribute missing
        /// from an existing element reads as an empty string, while fields whose element was never
        /// found stay null.
        /// </summary>
        string m_Id;
        string m_ProductName;
        string m_Version;
        string m_VersionName;
        string m_PublisherName;
        string m_CreationDate;
        string m_Copyright;
        string m_CompanyUrl;
        string m_ProductType;
        string m_ProductAbstract;
        /// <summary>
        /// Holds one entry per matched dependency node, in document order; duplicates are kept as
        /// they appear.
        /// </summary>
        List<ProductDependencyInformation> m_ProductDependencies;
        /// <summary>
        /// Read from the manifest header element, not from the product element, so it is set even
        /// when no product element is found.
        /// </summary>
        string m_OptionManagerVersion;

        /// <summary>
        /// Gets the unique id for the product.
        /// </summary>
        public string Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// Gets the product name for this product.
        /// </summary>
        public string Name
        {
            get { return m_ProductName; }
        }

        /// <summary>
        /// Gets the software version for the product.
        /// </summary>
        public string Version
        {
            // Taken from the "ver" attribute of the product element; the same attribute name on
            // /prdinfo/prdman feeds ProductManifestVersion instead.
            get { return m_Version; }
        }

        /// <summary>
        /// Gets the version name for the product
        /// </summary>
        public string VersionName
        {
            get { return m_VersionName; }
        }

        /// <summary>
        /// Gets the publisher for the product.
        /// </summary>
        public string Publisher
        {
            get { return m_PublisherName; }
        }

        /// <summary>
        /// Gets the creation date for the product.
        /// </summary>
        public string CreationDate
        {
            // Kept as the raw attribute text; no date parsing is done here.
            get { return m_CreationDate; }
        }

        /// <summary>
        /// Gets the copyright for the product.
        /// </summary>
        public string Copyright
        {
            get { return m_Copyright; }
        }


        /// <summary>
        /// Gets the company URL for the product.
        /// </summary>
        public string CompanyUrl
        {
            get { return m_CompanyUrl; }
        }

        /// <summary>
        /// Gets the product type for the product.
        /// </summary>
        public string ProductType
        {
            get
            {
                return m_ProductType;
            }
        }

        /// <summary>
        /// Gets the product description for the product.
        /// </summary>
        public string ProductDescription
        {
            get
            {
                // Holds the InnerXml of the description node, so any child markup is kept and the
                // value is not plain text.
                return m_ProductAbstract;
            }
        }

        /// <summary>
        /// Gets the dependancy information for the product product
        /// </summary>
        public ICollection<ProductDependencyInformation> ProductDependencyInfo
        {
            get
            {
                // Returns the live internal list typed as ICollection, so an Add or Remove by a
                // caller changes this instance.
                return m_ProductDependencies;
            }
        }

        /// <summary>
        /// Gets the version of option manager which can be used to deploy this product.
        /// </summary>
        public string ProductManifestVersion
        {
            get { return m_OptionManagerVersion; }
        }

        /// <summary>
        /// Private, so instances come only from the static factory methods; the list is created
        /// here so ProductDependencyInfo is never null.
        /// </summary>
        ProductInformation()
        {
            m_ProductDependencies = new List<ProductDependencyInformation>();
        }

        /// <summary>
        /// Gets the packages information from the specified path
        /// </summary>
        /// <param name="productManifestFilePath">Product Manifest file path.</param>
        /// <returns></returns>
        public static ProductInformation GetProductInformation(string productManifestFilePath)
        {

            // Created before the try block, but it is returned only when parsing succeeds; on any
            // error the caller gets an exception instead.
            ProductInformation productInformation = new ProductInformation();
            ProductDependencyInformation productDepInfo = null;
            string platformType = null;

            try
            {

                // Every read below is wrapped by the catch at the end, so a missing file or
                // malformed XML surfaces as OptionManagerException.
                IXPathNavigable pNav = Utility.ReadXmlFile(productManifestFilePath);
                XPathNodeIterator nodeData;
                XPathNavigator nav;


                // If /prdinfo/prdman is absent, SelectSingleNode returns null and GetAttribute
                // throws NullReferenceException. That error is turned into OptionManagerException,
                // so the header element is required; a missing "ver" attribute only yields an
                // empty string.
                productInformation.m_OptionManagerVersion = pNav.CreateNavigator()
                                                                .SelectSingleNode("/prdinfo/prdman").
                                                                    GetAttribute("ver", "");

                // When the product element is absent, nav stays null and the product attributes
                // remain null; the dependency and description steps are then skipped by their nav
                // checks.
                if ((nav = pNav.CreateNavigator().SelectSingleNode(RootProductXPath)) != null)
                {
                    productInformation.m_ProductName = nav.GetAttribute("prdnam", "");
                    productInformation.m_Version = nav.GetAttribute("ver", "");
                    productInformation.m_VersionName = nav.GetAttribute("verstr", "");
                    productInformation.m_PublisherName = nav.GetAttribute("pubnam", "");
                    productInformation.m_CreationDate = nav.GetAttribute("crtdat", "");
                    productInformation.m_Copyright = nav.GetAttribute("cpyrgt", "");
                    productInformation.m_CompanyUrl = nav.GetAttribute("cmpurl", "");
                    productInformation.m_Id = nav.GetAttribute("id", "");
                    productInformation.m_ProductType = nav.GetAttribute("prdtyp", "");
                }


                // ProductDepXPath is evaluated with the product element as its context node.
                if (nav != null && (nodeData = nav.Select(ProductDepXPath)) != null)
                {
                    foreach (XPathNavigator dependencyNode in nodeData)
                    {
                        // A fresh record per node, so no platforms or attributes carry over from
                        // the previous dependency.
                        productDepInfo = new ProductDependencyInformation();

                        productDepInfo.Id = dependencyNode.GetAttribute("id", "");

                        productDepInfo.Name = dependencyNode.GetAttribute("prdnam", "");

                        productDepInfo.MaxVersion = dependencyNode.GetAttribute("maxver", "");

                        productDepInfo.MinVersion = dependencyNode.GetAttribute("minver", "");

                        productDepInfo.Publisher = dependencyNode.GetAttribute("pubnam", "");

                        productDepInfo.ProductType = dependencyNode.GetAttribute("prdtyp", "");

                        platformType = dependencyNode.GetAttribute("plts", "");

                        // For example, "x86" yields one platform, while "x86,x64" is split into
                        // "x86" and "x64", each mapped separately by Utility.GetPlatformType. The
                        // pieces are passed exactly as split, without trimming, so "x86, x64"
                        // passes " x64".
                        if (!string.IsNullOrEmpty(platformType))
                        {
                            if (!platformType.Contains(","))
                            {
                                productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platformType));
                            }
                            else
                            {
                                foreach (string platform in platformType.Split(','))
                                {
                                    productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platform));
                                }
                            }
                        }
                        else
                        {
                            //adding default value
                            productDepInfo.PlatformTypes.Add(Platform.notset);
                        }
                        // An empty or absent "plts" attribute falls through to the else branch, so
                        // every dependency ends up with at least one platform entry.
                        productInformation.m_ProductDependencies.Add(productDepInfo);
                    }
                }


                // Repeats the id read done above; when no product element was found, the
                // null-conditional operator leaves the id null instead of throwing.
                productInformation.m_Id = nav?.GetAttribute("id", "");

                // Each matched description overwrites the previous one, so with several
                // description nodes only the last is kept.
                if (nav != null && (nodeData = nav.Select(ProductDescXPath)) != null)
                {
                    foreach (XPathNavigator descriptionNode in nodeData)
                    {
                        productInformation.m_ProductAbstract = descriptionNode.InnerXml;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type, inner exception and
                // stack trace are not attached.
                throw new OptionManagerException(ex.Message);
            }
            return productInformation;
        }

        /// <summary>
        /// Gets the package information from the specified product manifest stream
        /// </summary>
        /// <param name="productManifest">Product manifest.</param>
        /// <returns>ProductInformation obj</returns>
        public static ProductInformation GetProductInformation(MemoryStream productManifest)
        {

            // Same parsing steps as the file-path overload; only the source handed to
            // Utility.ReadXmlFile differs.
            ProductInformation productInformation = new ProductInformation();
            ProductDependencyInformation productDepInfo = null;
            string platformType = null;

            try
            {

                // Reads from the given stream; parse errors are wrapped by the catch below, as in
                // the path overload.
                IXPathNavigable pNav = Utility.ReadXmlFile(productManifest);
                XPathNodeIterator nodeData;
                XPathNavigator nav;


                // Requires the /prdinfo/prdman element; without it the null result throws and is
                // rethrown as OptionManagerException.
                productInformation.m_OptionManagerVersion = pNav.CreateNavigator()
                                                                .SelectSingleNode("/prdinfo/prdman").
                                                                    GetAttribute("ver", "");

                // A missing product element leaves nav null, and the later steps guarded by nav
                // are skipped.
                if ((nav = pNav.CreateNavigator().SelectSingleNode(RootProductXPath)) != null)
                {
                    productInformation.m_ProductName = nav.GetAttribute("prdnam", "");
                    productInformation.m_Version = nav.GetAttribute("ver", "");
                    productInformation.m_VersionName = nav.GetAttribute("verstr", "");
                    productInformation.m_PublisherName = nav.GetAttribute("pubnam", "");
                    productInformation.m_CreationDate = nav.GetAttribute("crtdat", "");
                    productInformation.m_Copyright = nav.GetAttribute("cpyrgt", "");
                    productInformation.m_CompanyUrl = nav.GetAttribute("cmpurl", "");
                    productInformation.m_Id = nav.GetAttribute("id", "");
                    productInformation.m_ProductType = nav.GetAttribute("prdtyp", "");
                }


                // Dependency nodes are selected relative to the product element, as in the path
                // overload.
                if (nav != null && (nodeData = nav.Select(ProductDepXPath)) != null)
                {
                    foreach (XPathNavigator dependencyNode in nodeData)
                    {
                        productDepInfo = new ProductDependencyInformation();

                        productDepInfo.Id = dependencyNode.GetAttribute("id", "");

                        productDepInfo.Name = dependencyNode.GetAttribute("prdnam", "");

                        productDepInfo.MaxVersion = dependencyNode.GetAttribute("maxver", "");

                        productDepInfo.MinVersion = dependencyNode.GetAttribute("minver", "");

                        productDepInfo.Publisher = dependencyNode.GetAttribute("pubnam", "");

                        productDepInfo.ProductType = dependencyNode.GetAttribute("prdtyp", "");

                        platformType = dependencyNode.GetAttribute("plts", "");

                        // Comma-separated platforms become one entry each; an empty or missing
                        // attribute adds Platform.notset.
                        if (!string.IsNullOrEmpty(platformType))
                        {
                            if (!platformType.Contains(","))
                            {
                                productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platformType));
                            }
                            else
                            {
                                foreach (string platform in platformType.Split(','))
                                {
                                    productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platform));
                                }
                            }
                        }
                        else
                        {
                            //adding default value
                            productDepInfo.PlatformTypes.Add(Platform.notset);
                        }
                        // Dependencies are appended in the order the iterator returns them.
                        productInformation.m_ProductDependencies.Add(productDepInfo);

                    }
                }

                // Overwrites the id with the same attribute, or with null when there is no product
                // element.
                productInformation.m_Id = nav?.GetAttribute("id", "");
                // The last matching description node wins.
                if (nav != null && (nodeData = nav.Select(ProductDescXPath)) != null)
                {
                    foreach (XPathNavigator descriptionNode in nodeData)
                    {
                        productInformation.m_ProductAbstract = descriptionNode.InnerXml;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is kept; the original exception object is dropped.
                throw new OptionManagerException(ex.Message);
            }
            return productInformation;
        }

        /// <summary>
        /// Gets the package information
        /// </summary>
        /// <param name="node">Xpath node.</param>
        /// <returns>ProductInformation obj</returns>
        internal static ProductInformation GetProductInformation(XPathNavigator node)
        {
            // Unlike the public overloads, the caller supplies the product node, so there is no
            // root lookup and no null check on it. A null node throws inside the try block and
            // surfaces as OptionManagerException.
            ProductInformation productInformation = new ProductInformation();

            try
            {
                // Attributes are read straight from the given node, so it must be positioned on
                // the product element itself.
                productInformation.m_Id = node.GetAttribute("id", "");
                productInformation.m_ProductName = node.GetAttribute("prdnam", "");
                productInformation.m_Version = node.GetAttribute("ver", "");
                productInformation.m_VersionName = node.GetAttribute("verstr", "");
                productInformation.m_PublisherName = node.GetAttribute("pubnam", "");
                productInformation.m_CreationDate = node.GetAttribute("crtdat", "");
                productInformation.m_Copyright = node.GetAttribute("cpyrgt", "");
                productInformation.m_CompanyUrl = node.GetAttribute("cmpurl", "");
                productInformation.m_ProductType = node.GetAttribute("prdtyp", "");

                XPathNodeIterator nodeData;

                // The path is absolute, so it is resolved from the root of the node's document,
                // not from the node; a document without that element makes this call throw.
                productInformation.m_OptionManagerVersion = node
                                                                .SelectSingleNode("/prdinfo/prdman").
                                                                    GetAttribute("ver", "");

                // Descriptions are read before dependencies here, the reverse of the public
                // overloads; the fields filled are the same, and the last matching node still
                // wins.
                if ((nodeData = node.Select(ProductDescXPath)) != null)
                {
                    foreach (XPathNavigator descriptionNode in nodeData)
                    {
                        productInformation.m_ProductAbstract = descriptionNode.InnerXml;
                    }
                }
                string platformType = null;
                
                // Dependency nodes are selected with the supplied node as context.
                if ((nodeData = node.Select(ProductDepXPath)) != null)
                {
                    ProductDependencyInformation productDepInfo = null;
                    foreach (XPathNavigator dependencyNode in nodeData)
                    {
                        productDepInfo = new ProductDependencyInformation();

                        productDepInfo.Id = dependencyNode.GetAttribute("id", "");

                        productDepInfo.Name = dependencyNode.GetAttribute("prdnam", "");

                        productDepInfo.MaxVersion = dependencyNode.GetAttribute("maxver", "");

                        productDepInfo.MinVersion = dependencyNode.GetAttribute("minver", "");

                        productDepInfo.Publisher = dependencyNode.GetAttribute("pubnam", "");

                        productDepInfo.ProductType = dependencyNode.GetAttribute("prdtyp", "");

                        platformType = dependencyNode.GetAttribute("plts", "");

                        // Same platform rule as the other overloads: split on commas, map each
                        // part, or add Platform.notset when the attribute is empty.
                        if (!string.IsNullOrEmpty(platformType))
                        {
                            if (!platformType.Contains(","))
                            {
                                productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platformType));
                            }
                            else
                            {
                                foreach (string platform in platformType.Split(','))
                                {
                                    productDepInfo.PlatformTypes.Add(Utility.GetPlatformType(platform));
                                }
                            }
                        }
                        else
                        {
                            //adding default value
                            productDepInfo.PlatformTypes.Add(Platform.notset);
                        }

                        // Each dependency record is complete, with its platforms, before it is
                        // added.
                        productInformation.m_ProductDependencies.Add(productDepInfo);
                    }
                }
                // The return sits inside the try block, so every failure path ends in the catch
                // below.
                return productInformation;
            }
            catch (Exception e)
            {
                // The wrapped exception carries only the message text.
                throw new OptionManagerException(e.Message);
            }
        }


        /// <summary>
        /// Gets the product types of the specified product manifests.
        /// </summary>
        /// <param name="productManifestFiles">Product Manifest file names.</param>
        /// <returns>Collection of product types</returns>
        public static ICollection<string> GetAllProductTypes(ICollection<string> productManifestFiles)
        {
            // One entry per input file, in enumeration order; duplicate files and equal product
            // types are all kept. An empty input gives an empty list.
            List<string> productTypes = new List<string>();
            foreach (string productManifestFile in productManifestFiles)
            {
                // Each manifest is fully parsed just to read its type. If any file fails, the
                // OptionManagerException propagates and the types already collected are discarded;
                // a file without a product element adds null.
                productTypes.Add(GetProductInformation(productManifestFile).ProductType);
            }
            return productTypes;
        }
    }
}

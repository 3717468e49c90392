namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;

    /// <summary>
    /// Class to read product manifest file
    /// </summary>
    public class ProductManifestReader
    {
        /// <summary>
        /// Container to save information about the product being worked with
        /// </summary>
        private ProductInformation productInformation;

        /// <summary>
        /// A list to save information read from the category in product manifest
        /// </summary>
        private List<CategoryInformation> categoriesInformation = new List<CategoryInformation>();

        /// <summary>
        /// A list to save information read from the feature in product manifest
        /// </summary>
        private List<FeatureInformation> featuresInformation = new List<FeatureInformation>();

        /// <summary>
        /// Container to save information about the rule of the product being worked with.
        /// </summary>
        private RulesInformation constraintsInformation;

        /// <summary>
        /// Container to save information about the media list of the product being worked with.
        /// </summary>
        private MediaInformation mediaInformation;

        /// <summary>
        /// Prevents a default instance of the ProductManifestReader class from being created
        /// </summary>
        private ProductManifestReader()
        {
        }

        /// <summary>
        /// Gets a ProductInformation object
        /// </summary>
        public ProductInformation ProductInfo
        {
            get
            {
                return this.productInformation;
            }
        }

        /// <summary>
        /// Gets a collection of all stored CategoryInformation objects
        /// </summary>
        public IEnumerable<CategoryInformation> CategoriesInfo
        {
            get
            {
                return this.categoriesInformation;
            }
        }

        /// <summary>
        /// Gets a collection of all stored FeatureInformation objects
        /// </summary>
        public IEnumerable<FeatureInformation> FeaturesInfo
        {
            get
            {
                return this.featuresInformation;
            }
        }

        /// <summary>
        /// Gets RulesInformation object
        /// </summary>
        public RulesInformation RulesInfo
        {
            get
            {
                return this.constraintsInformation;
            }
        }

        /// <summary>
        /// Gets MediaInformation object
        /// </summary>
        public MediaInformation MediaInfo
        {
            get
            {
                return this.mediaInformation;
            }
        }

        /// <summary>
        /// Parses the product manifest file
        /// </summary>
        /// <param name="productManifestFilePath">
        /// The path of the product manifest file
        /// </param>
        /// <returns>
        /// A ProductManifestReader object
        /// </returns>
        public static ProductManifestReader ProductManifestFileReader(string productManifestFilePath)
        {
            try
            {
                // The reader is filled in a fixed order: product, categories, features, then rules
                // and media. A failure at any step discards the partly filled reader, since only
                // the wrapped exception leaves this method.
                ProductManifestReader productManifestReader = new ProductManifestReader();

                // Save the product information from the product manifest file in container object.
                var productManifest = Utility.ReadXmlFile(productManifestFilePath);
                // SelectSingleNode returns null when the path matches nothing, so what the product
                // holds then depends on how GetProductInformation treats a null node.
                productManifestReader.productInformation = ProductInformation.GetProductInformation(productManifest.CreateNavigator().SelectSingleNode(Utility.ConstructStringFromByteArrays(0x02, 0xF0, 0x10, 0x11)));

                // Categories are copied into this reader's own list, so the returned object does
                // not depend on how lazily the source sequence is produced. An empty selection
                // leaves the list empty rather than null.
                var categories = CategoryInformation.GetCategoryInformation(productManifest.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x09, 0x05, 0x01, 0x0C, 0xA9, 0x10, 0x3B, 0x0E)));
                foreach (CategoryInformation categoryInformation in categories)
                {
                    productManifestReader.categoriesInformation.Add(categoryInformation);
                }

                // Save the feature information from the product manifest file in container object.
                var features = FeatureInformation.GetFeatureInformation(productManifest.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x09, 0x08, 0x01, 0x0D, 0x3F, 0x10, 0x32, 0x0E)));
                foreach (FeatureInformation featureInformation in features)
                {
                    productManifestReader.featuresInformation.Add(featureInformation);
                }

                // Save the rules in the product manifest file in container object.
                productManifestReader.constraintsInformation = RulesInformation.GetConstraintsInformation(productManifestFilePath);

                // Save the media list in the product manifest file in container object.
                productManifestReader.mediaInformation = MediaInformation.GetMediaInformation(productManifestFilePath);

                return productManifestReader;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file or malformed XML, is reported as an
                // OptionManagerException that carries only the inner message. The original
                // exception type and stack trace are not kept.
                throw new OptionManagerException(ex.Message);
            }
        }

        /// <summary>
        /// Parses the product manifest file
        /// </summary>
        /// <param name="productManifest">
        /// Memory stream product manifest
        /// </param>
        /// <returns>
        /// A ProductManifestReader object
        /// </returns>
        public static ProductManifestReader ProductManifestFileReader(MemoryStream productManifest)
        {
            try
            {
                // This overload mirrors the path-based one step for step. A change to one should
                // be matched in the other so that both inputs give the same result.
                ProductManifestReader productManifestReader = new ProductManifestReader();

                // Save the product information from the product manifest file in container object.
                var productManifestDom = Utility.ReadXmlFile(productManifest);
                productManifestReader.productInformation = ProductInformation.GetProductInformation(productManifestDom.CreateNavigator().SelectSingleNode(Utility.ConstructStringFromByteArrays(0x02, 0xF0, 0x10, 0x11)));

                var categories = CategoryInformation.GetCategoryInformation(productManifestDom.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x09, 0x05, 0x01, 0x0C, 0xA9, 0x10, 0x3B, 0x0E)));
                foreach (CategoryInformation categoryInformation in categories)
                {
                    productManifestReader.categoriesInformation.Add(categoryInformation);
                }

                // Save the feature information from the product manifest file in container object.
                var features = FeatureInformation.GetFeatureInformation(productManifestDom.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x09, 0x08, 0x01, 0x0D, 0x3F, 0x10, 0x32, 0x0E)));
                foreach (FeatureInformation featureInformation in features)
                {
                    productManifestReader.featuresInformation.Add(featureInformation);
                }

                // Save the rules in the product manifest file in container object.
                productManifestReader.constraintsInformation = RulesInformation.GetConstraintsInformation(productManifest);

                // Save the media list in the product manifest file in container object.
                productManifestReader.mediaInformation = MediaInformation.GetMediaInformation(productManifest);

                return productManifestReader;
            }
            catch (Exception ex)
            {
                // As in the path overload, only the inner message survives the wrap.
                throw new OptionManagerException(ex.Message);
            }
        }

        /// <summary>
        /// Parses the product manifest file and getBaseProductInformation
        /// </summary>
        /// <param name="productManifestFiles">
        /// File name of the read dll.
        /// </param>
        /// <returns>
        /// Base Product Manifest File Will be Inside This File
        /// </returns>
        public static string GetBaseProductManifestFile(ICollection<string> productManifestFiles)
        {
            // Manifests are checked in collection order and the first match wins, so the order of
            // the collection decides which file is returned when several qualify.
            foreach (string productManifestFile in productManifestFiles)
            {
                // Each file is parsed again here on every call. A file that cannot be read throws
                // straight out of this method, because there is no wrap in this loop.
                ProductInformation productInformation = ProductInformation.GetProductInformation(productManifestFile);

                // Get the product information from the product manifest file in container object.
                if (productInformation.ProductType.ToLower(CultureInfo.InvariantCulture) == Utility.ConstructStringFromByteArrays(0x10, 0x77, 0x16, 0x25, 0x36, 0x46, 0x42, 0x47, 0x33, 0x35, 0x1C, 0x2F))
                {
                    return productManifestFile;
                }
            }

            // Null means no manifest in the collection matched, including when the collection is
            // empty.
            return null;
        }
    }
}

/*
 * Builds an in-memory view of a settings XML document, read either from a file path or from a
 * MemoryStream. Each static ProductSettingsFileReader call creates a fresh instance through the
 * private constructor and loads the XML with Utility.ReadXmlFile. It then walks the selected
 * product nodes with XPathNavigator, and within each product walks that product's feature nodes,
 * turning them into ProductId and Feature objects. Features from all products go into one flat
 * list in document order, so the product a feature came from is not recorded. Any exception during
 * loading or parsing is rethrown as OptionManagerException.
 */
namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;

    /// <summary>
    /// Class that manages reading all settings
    /// </summary>
    public class ProductSettingsReader
    {
        /// <summary>
        /// A list to save information read from the products nodes in settings file
        /// </summary>
        private List<ProductId> settingsProducts = new List<ProductId>();

        /// <summary>
        /// A list to save information read from the feature nodes in settings file
        /// </summary>
        private List<Feature> settingsFeatures = new List<Feature>();

        /// <summary>
        /// Prevents a default instance of the ProductSettingsReader class from being created
        /// </summary>
        private ProductSettingsReader()
        {
        }

        /// <summary>
        /// Gets a collection of all stored ProductId objects
        /// </summary>
        public IEnumerable<ProductId> SettingsProducts
        {
            get
            {
                // The list itself is returned, not a copy, so its contents are whatever the static
                // reader added during parsing.
                return this.settingsProducts;
            }
        }

        /// <summary>
        /// Gets a collection of all stored Feature objects
        /// </summary>        
        public IEnumerable<Feature> SettingsFeatures
        {
            get
            {
                // Holds the features of every product together, in the order their nodes were
                // visited.
                return this.settingsFeatures;
            }
        }

        /// <summary>
        /// Parses the settings file
        /// </summary>
        /// <param name="settingsFilePath">
        /// The path of the settings file
        /// </param>
        /// <returns>
        /// A ProductSettingsReader object
        /// </returns>
        public static ProductSettingsReader ProductSettingsFileReader(string settingsFilePath)
        {
            try
            {
                ProductSettingsReader productSettingsReader = new ProductSettingsReader();

                // Loading happens inside the try, so a missing file or malformed XML also surfaces
                // as OptionManagerException rather than its original exception type.
                var settings = Utility.ReadXmlFile(settingsFilePath);

                // read product tags
                var products = settings.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x08, 0x07, 0x05, 0x0B, 0x9D, 0x11, 0x2A, 0x0F));
               
                // XPathNavigator.GetAttribute returns an empty string when the attribute is
                // absent, so a ProductId built here has empty strings, never null, in Name,
                // Version and Id. The three attribute values map to Name, Version and Id,
                // following the constructor's parameter order.
                foreach (System.Xml.XPath.XPathNavigator product in products)
                {
                    // Save the product information from the settings file in container object.
                    ProductId productInfo = new ProductId(product.GetAttribute(Utility.ConstructStringFromByteArrays(0x15, 0x77, 0x10, 0x37, 0x1D, 0x44, 0x33, 0x40, 0x5B, 0x5F), string.Empty), product.GetAttribute(Utility.ConstructStringFromByteArrays(0x15, 0x79, 0x0D, 0x31, 0x13, 0x4A, 0x34, 0x30, 0x56, 0x5A), string.Empty), product.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty));
                    productSettingsReader.settingsProducts.Add(productInfo); 
                 
                              
                    // read Features tags
                    var features = product.Select(Utility.ConstructStringFromByteArrays(0x15, 0x39, 0x3B, 0x48, 0x69, 0x22, 0x50, 0x17, 0x1C, 0x16));

                    // The feature XPath is evaluated against the current product node, so only
                    // that product's descendants are selected.
                    foreach (System.Xml.XPath.XPathNavigator feature in features)
                    {
                        // Check if Enabled is null, then create Option else create Component
                         string FeatureEnabled = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x09, 0x74, 0x19, 0x30, 0x22, 0x01, 0x37, 0x24, 0x3B, 0x35), string.Empty);
                         
                        // The branch depends only on whether the attribute is empty. For example,
                        // a value of "3" builds Feature(key, 3), while a missing attribute builds
                        // Feature(key, 0).
                        if (!string.IsNullOrEmpty(FeatureEnabled))
                        {
                            // The first argument reads the same attribute key as the product's Id.
                            // int.Parse uses the current culture. Text such as "yes" throws a
                            // FormatException, which the catch below rewraps, so the whole read
                            // fails and no partially filled reader is returned.
                            Feature componentInfo = new Feature(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty), int.Parse(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x09, 0x74, 0x19, 0x30, 0x22, 0x01, 0x37, 0x24, 0x3B, 0x35), string.Empty), CultureInfo.CurrentCulture));
                            // The display name is assigned after construction and is an empty
                            // string when the attribute is missing.
                            componentInfo.FeatureDisplayName = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x89, 0x1F, 0x2E, 0x3E, 0x0E, 0x23, 0x13, 0x07, 0x16, 0x3E, 0x34), string.Empty);
                            productSettingsReader.settingsFeatures.Add(componentInfo);
                        }
                        else
                        {
                            // With no attribute value, 0 is used. Such a feature cannot be told
                            // apart by this number from one whose attribute is literally "0".
                            Feature optionInfo = new Feature(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty), 0);
                            optionInfo.FeatureDisplayName = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x89, 0x1F, 0x2E, 0x3E, 0x0E, 0x23, 0x13, 0x07, 0x16, 0x3E, 0x34), string.Empty);
                            productSettingsReader.settingsFeatures.Add(optionInfo);
                        }
                    }
                }                

                // Reached only if every product and feature parsed without an exception. A
                // document with no matching nodes yields two empty lists.
                return productSettingsReader;
            }
            catch (Exception error)
            {
                // Only the original message is carried over, after a fixed prefix. The inner
                // exception is not passed on, so its type and stack trace are not on the new
                // exception.
                throw new OptionManagerException(Utility.ConstructStringFromByteArrays(0x15, 0x7F, 0x0A, 0x17, 0x36, 0x78, 0x23, 0x3B, 0x30, 0x4F, 0x7D, 0x2A, 0x59, 0x52, 0x64, 0x46, 0x34, 0x11) + error.Message);               
            }
        }

        /// <summary>
        /// Parses the settings file
        /// </summary>
        /// <param name="settings">
        /// Memory stream settings
        /// </param>
        /// <returns>
        /// A ProductSettingsReader object
        /// </returns>
        public static ProductSettingsReader ProductSettingsFileReader(MemoryStream settings)
        {
            // The stream overload repeats the path overload step for step, so a change to parsing
            // in one method must be copied to the other to keep both inputs giving the same
            // result.
            try
            {
                ProductSettingsReader productSettingsReader = new ProductSettingsReader();

                // Unlike the path overload, this reads from a caller-owned stream, which this
                // method neither disposes nor rewinds.
                var settingsDom = Utility.ReadXmlFile(settings);

                // read product tags
                var products = settingsDom.CreateNavigator().Select(Utility.ConstructStringFromByteArrays(0x08, 0x07, 0x05, 0x0B, 0x9D, 0x11, 0x2A, 0x0F));

                foreach (System.Xml.XPath.XPathNavigator product in products)
                {
                    // Save the product information from the settings file in container object.
                    ProductId productInfo = new ProductId(product.GetAttribute(Utility.ConstructStringFromByteArrays(0x15, 0x77, 0x10, 0x37, 0x1D, 0x44, 0x33, 0x40, 0x5B, 0x5F), string.Empty), product.GetAttribute(Utility.ConstructStringFromByteArrays(0x15, 0x79, 0x0D, 0x31, 0x13, 0x4A, 0x34, 0x30, 0x56, 0x5A), string.Empty), product.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty));
                    productSettingsReader.settingsProducts.Add(productInfo); 
                 
                              
                    // read Features tags
                    var features = product.Select(Utility.ConstructStringFromByteArrays(0x15, 0x39, 0x3B, 0x48, 0x69, 0x22, 0x50, 0x17, 0x1C, 0x16));

                    // Again scoped to the current product node, so features are not shared across
                    // products.
                    foreach (System.Xml.XPath.XPathNavigator feature in features)
                    {
                        // Check if Enabled is null, then create Option else create Component
                         string FeatureEnabled = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x09, 0x74, 0x19, 0x30, 0x22, 0x01, 0x37, 0x24, 0x3B, 0x35), string.Empty);
                         
                        if (!string.IsNullOrEmpty(FeatureEnabled))
                        {
                            // int.Parse failure here leads to the same rewrapped exception as in
                            // the path overload.
                            Feature componentInfo = new Feature(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty), int.Parse(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x09, 0x74, 0x19, 0x30, 0x22, 0x01, 0x37, 0x24, 0x3B, 0x35), string.Empty), CultureInfo.CurrentCulture));
                            componentInfo.FeatureDisplayName = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x89, 0x1F, 0x2E, 0x3E, 0x0E, 0x23, 0x13, 0x07, 0x16, 0x3E, 0x34), string.Empty);
                            productSettingsReader.settingsFeatures.Add(componentInfo);
                        }
                        else
                        {
                            // An empty or missing attribute produces the numeric value 0, matching
                            // the path overload.
                            Feature optionInfo = new Feature(feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x8E, 0x43, 0x4E, 0x59, 0x4B, 0x69, 0x31), string.Empty), 0);
                            optionInfo.FeatureDisplayName = feature.GetAttribute(Utility.ConstructStringFromByteArrays(0x08, 0x89, 0x1F, 0x2E, 0x3E, 0x0E, 0x23, 0x13, 0x07, 0x16, 0x3E, 0x34), string.Empty);
                            productSettingsReader.settingsFeatures.Add(optionInfo);
                        }
                    }
                }                

                // Only returned when the whole stream parsed without an exception.
                return productSettingsReader;
            }
            catch (Exception error)
            {
                // The error message uses the same prefix as the path overload, so callers cannot
                // tell from the message which input form failed.
                throw new OptionManagerException(Utility.ConstructStringFromByteArrays(0x15, 0x7F, 0x0A, 0x17, 0x36, 0x78, 0x23, 0x3B, 0x30, 0x4F, 0x7D, 0x2A, 0x59, 0x52, 0x64, 0x46, 0x34, 0x11) + error.Message);
            }
        }
    }
}

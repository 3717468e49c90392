using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;

namespace OptionManager
{
    /// <summary>
    /// A class to hold the information for the features in each category
    /// </summary>
    public class CategoryInformation
    {
        private string _name;

        private ICollection<GroupInformation> _groups;
        /// <summary>
        /// Filled by GroupInformation.GetCategoryGroups while the groups are read, so it stays
        /// empty until the category has been parsed.
        /// </summary>
        private ICollection<string> _categoryFeatures = new List<string>();
        private FeatureType _categoryFeaturesType;

        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        /// <value>The category name.</value>
        public string Name
        {
            // Taken from the category attribute as is; null when the attribute is absent.
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the category features type.
        /// </summary>
        /// <value>The category features type.</value>
        public FeatureType CategoryFeaturesType
        {
            // Stays at the default FeatureType value when the control type attribute is absent or
            // matches neither the zero-or-many nor the one-or-many value.
            get { return _categoryFeaturesType; }
            set { _categoryFeaturesType = value; }
        }

        /// <summary>
        /// Gets the category's groups.
        /// </summary>
        /// <value>The groups.</value>
        public IEnumerable<GroupInformation> Groups
        {
            // Null only for an instance that never went through the private parser; every instance
            // built here has it set.
            get { return _groups; }
        }

        /// <summary>
        /// Gets the category features.
        /// </summary>
        /// <value>The category features.</value>
        public IEnumerable<string> CategoryFeatures
        {
            get { return _categoryFeatures; }
        }

        /// <summary>
        /// To prevent external instantiation.
        /// Prevents a default instance of the CategoryInformation class from being created.
        /// </summary>
        private CategoryInformation()
        {
        }

        /// <summary>
        /// Gets the category information.
        /// </summary>
        /// <param name="productManifestFilePath">
        /// The product manifest file path.
        /// </param>
        /// <returns>Returns a list of category containing their respective information</returns>
        public static IEnumerable<CategoryInformation> GetCategoryInformation(string productManifestFilePath)
        {
            // Each category node found by the XPath yields one entry, in document order; a
            // manifest with no matching nodes gives an empty list.
            var productDoc = Utility.ReadXmlFile(productManifestFilePath);
            XPathNodeIterator categoryXPathNodeReaderList = productDoc.CreateNavigator().Select(Constants.XPathCategoryXmlNodeReader);

            var categoryList = new List<CategoryInformation>();
            foreach (XPathNavigator categoryXmlNodeReader in categoryXPathNodeReaderList)
            {
                categoryList.Add(GetCategoryInformation(categoryXmlNodeReader));
            }

            return categoryList;
        }

        /// <summary>
        /// Gets the category information.
        /// </summary>
        /// <param name="productManifest">
        /// The product manifest stream.
        /// </param>
        /// <returns>Returns a list of category containing their respective information</returns>
        public static IEnumerable<CategoryInformation> GetCategoryInformation(MemoryStream productManifest)
        {
            var productDoc = Utility.ReadXmlFile(productManifest);
            XPathNodeIterator categoryXPathNodeReaderList = productDoc.CreateNavigator().Select(Constants.XPathCategoryXmlNodeReader);

            var categoryList = new List<CategoryInformation>();
            foreach (XPathNavigator categoryXmlNodeReader in categoryXPathNodeReaderList)
            {
                categoryList.Add(GetCategoryInformation(categoryXmlNodeReader));
            }

            return categoryList;
        }

        /// <summary>
        /// Lets callers that already hold a category node set reuse the same per-node parsing.
        /// </summary>
        internal static IEnumerable<CategoryInformation> GetCategoryInformation(XPathNodeIterator categoryXmlNodeList)
        {
            var categoryList = new List<CategoryInformation>();
            foreach (XPathNavigator categoryXmlNodeReader in categoryXmlNodeList)
            {
                categoryList.Add(GetCategoryInformation(categoryXmlNodeReader));
            }

            return categoryList;
        }

        /// <summary>
        /// Builds one category from a single category node: name, selection rule, then groups.
        /// </summary>
        private static CategoryInformation GetCategoryInformation(XPathNavigator categoryXmlNodeReader)
        {
            var categoryInfo = new CategoryInformation
            {
                Name = categoryXmlNodeReader.GetAttribute(Constants.PropCategoryProductName, string.Empty)
            };

            // GetAttribute returns an empty string, not null, for a missing attribute, so an
            // absent value falls through both checks and the type keeps its default.
            if (null != categoryXmlNodeReader.GetAttribute(Constants.PropFeatureControlType, string.Empty)
             && categoryXmlNodeReader.GetAttribute(Constants.PropFeatureControlType, string.Empty).Contains(Constants.PropFeatureControlTypeZeroOrMany))
            {
                // Contains is a substring test, so the zero-or-many value is checked first and
                // wins when the attribute text holds both values.
                categoryInfo.CategoryFeaturesType = FeatureType.ZeroOrMore;
            }
            else if (null != categoryXmlNodeReader.GetAttribute(Constants.PropFeatureControlType, string.Empty) 
                    && categoryXmlNodeReader.GetAttribute(Constants.PropFeatureControlType, string.Empty).Contains(Constants.PropFeatureControlTypeOneOrMany))
            {
                categoryInfo.CategoryFeaturesType = FeatureType.OneOrMore;
            }
            // The shared _categoryFeatures list is passed in so the group parser can add each
            // feature id to the category's own flat feature list.
            categoryInfo._groups = GroupInformation.GetCategoryGroups(categoryXmlNodeReader.Select(Constants.XPathGroupXmlNodeReader), categoryInfo._categoryFeatures);
            return categoryInfo;
        }
    }
}

namespace OptionManager
{
    using System.Xml.XPath;

    public partial class ProductInformation
    {
        /// <summary>The product element of a product information file.</summary>
        const string RootProductXPath = "/prdinfo/prd";

        /// <summary>The dependencies of a product, relative to its element.</summary>
        const string ProductDepXPath = "dep";

        /// <summary>The description of a product, relative to its element.</summary>
        const string ProductDescXPath = "desc";

        /// <summary>
        /// Reads the id, name and version attributes of a product element of a media manifest.
        /// </summary>
        internal static ProductInformation ParseProductInformation(XPathNavigator node)
        {
            ProductInformation productInformation = new ProductInformation();
            productInformation.m_Id = node.GetAttribute("id", "");
            productInformation.m_ProductName = node.GetAttribute("name", "");
            productInformation.m_Version = node.GetAttribute("version", "");
            return productInformation;
        }
    }
}

namespace LicenseManager
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// How a licence file is written: signed, or signed and encoded.
    /// </summary>
    public enum LicenseFileCreationType
    {
        Sign,
        Encrypt
    }

    /// <summary>
    /// The contents of a licence file: its info block and the licensed products.
    /// </summary>
    public class LicenseInformation
    {
        private readonly IList<ProductLicense> products = new List<ProductLicense>();

        public string Issuer { get; set; }

        public string CreationDate { get; set; }

        public string SiteId { get; set; }

        public string SerialNumber { get; set; }

        public IList<ProductLicense> Products
        {
            get { return products; }
        }
    }

    /// <summary>
    /// The licence of one product and its licensed features.
    /// </summary>
    public class ProductLicense
    {
        private readonly List<ProductLicenseFeatureInfo> features = new List<ProductLicenseFeatureInfo>();

        public string ProductVersion { get; set; }

        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public List<ProductLicenseFeatureInfo> Features
        {
            get { return features; }
        }
    }

    /// <summary>
    /// One licensed feature; a wildcard id licenses every feature that starts with it.
    /// </summary>
    public class ProductLicenseFeatureInfo
    {
        public ProductLicenseFeatureInfo()
        {
        }

        public ProductLicenseFeatureInfo(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    public class LicenseManagerException : Exception
    {
        public LicenseManagerException(string message) : base(message)
        {
        }
    }
}

namespace OptionManager
{
    /// <summary>
    /// Class that manages all product tags
    /// </summary>
    public class ProductId
    {
        /// <summary>
        /// Product Id
        /// </summary>
        private string id;

        /// <summary>
        /// Product Name
        /// </summary>
        private string name;

        /// <summary>
        /// Product Version
        /// </summary>
        private string version;

        /// <summary>
        /// Initializes a new instance of the ProductId class.
        /// </summary>
        /// <param name="productName">Product name returned from DSC plugin</param>
        /// <param name="productVersion">Product version returned from DSC plugin</param>
        public ProductId(string productName, string productVersion)
        {
            // The id is left null on purpose. Callers must set Id before any use that needs it.
            this.Name = productName;
            this.Id = null;  // Accept null and populates before using for API calls
            this.Version = productVersion;
        }

        /// <summary>
        /// Initializes a new instance of the ProductId class.
        /// </summary>
        /// <param name="productName">Product name returned from DSC plugin</param>
        /// <param name="productVersion">Product version returned from DSC plugin</param>
        /// <param name="productId">Product id</param>
        public ProductId(string productName, string productVersion, string productId)
        {
            // The argument order differs from the field order: name, version, then id. Callers
            // must pass the arguments in that order.
            this.Name = productName;
            this.Id = productId;
            this.Version = productVersion;
        }

        /// <summary>
        /// Gets or sets product id
        /// </summary>                
        public string Id
        {
            get
            {
                return this.id;
            }

            // There is no validation, so null or empty values are stored as given.
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets product name
        /// </summary>                
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets product version
        /// </summary>                
        public string Version
        {
            get
            {
                return this.version;
            }

            set
            {
                this.version = value;
            }
        }
    }
}

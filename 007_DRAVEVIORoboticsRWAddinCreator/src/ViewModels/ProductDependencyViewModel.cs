/*
 * Wraps one product dependency record of a product manifest so a WPF view can bind to it and edit
 * it. Each property reads straight from the wrapped record. Each setter writes back only when the
 * new value differs, then sets the shared dirty flag and raises a change notification. The record
 * is either supplied by the caller, built from seven strings, or created empty, depending on which
 * constructor is used.
 */
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RWAddinCreator.Properties;
using System;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class ProductDependencyViewModel : ObservableObject
    {
        //Fields
        #region private
        private ProductManifestProductDependency productManifestProductDependency;
        #endregion

        /// <summary>
        /// Wraps a record supplied by the caller; the product details view model uses this for each
        /// dependency it loads.
        /// </summary>
        public ProductDependencyViewModel(ProductManifestProductDependency productManifestProductDependency)
        {
            this.productManifestProductDependency = productManifestProductDependency;
        }

        /// <summary>
        /// Used when a new dependency is added from the input dialog. Platform and type arrive as
        /// text, and converting them is left to the record's constructor.
        /// </summary>
        public ProductDependencyViewModel(string prodId, string prodName, string prodPlatform, string prodPublisher, string prodMinVer, string prodMaxVer, string prodType)
        {
            productManifestProductDependency = new ProductManifestProductDependency(prodId, prodName, prodPlatform, prodPublisher, prodMinVer, prodMaxVer, prodType);
        }

        public ProductDependencyViewModel()
        {
            productManifestProductDependency = new ProductManifestProductDependency();
        }

        #region Private Methods

        /// <summary>
        /// Sets a flag on the shared IsDirtyTracker instance, so an edit in any wrapper marks the
        /// whole project as changed; nothing here clears it.
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.IsDirty = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Read-only access to the wrapped record; there is no setter, so the wrapped record is
        /// fixed once constructed.
        /// </summary>
        public ProductManifestProductDependency Dependency
        {
            get { return this.productManifestProductDependency; }
        }

        public string Identity
        {
            get { return this.productManifestProductDependency.Identity; }
            set
            {
                // The raw value is compared before it is normalised. Entering " ABC " over a
                // stored "abc" therefore still writes, marks dirty and notifies.
                if (value != this.productManifestProductDependency.Identity)
                {
                    // Trims, replaces ".." with "." in a single pass, and lower-cases: " My..Addin
                    // " becomes "my.addin", and "a...b" becomes "a..b". A null value throws here
                    // because Trim is called on it.
                    this.productManifestProductDependency.Identity = value.Trim().Replace("..", ".").ToLower();
                    this.SetDirty();
                    RaisePropertyChanged("Identity");
                }
            }
        }

        public string Name
        {
            get { return this.productManifestProductDependency.Name; }
            set
            {
                if (value != this.productManifestProductDependency.Name)
                {
                    this.productManifestProductDependency.Name = value;
                    this.SetDirty();
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Publisher
        {
            get { return this.productManifestProductDependency.Publisher; }
            set
            {
                if (value != this.productManifestProductDependency.Publisher)
                {
                    this.productManifestProductDependency.Publisher = value;
                    this.SetDirty();
                    RaisePropertyChanged("Publisher");
                }
            }
        }

        /// <summary>
        /// Platform holds combinable flags. The edit handler in the details view model clears it to
        /// 0 and then ORs flags in, and each of those steps passes through this setter.
        /// </summary>
        public ProductManifestPlatforms Platform
        {
            get { return this.productManifestProductDependency.Platform; }
            set
            {
                if (value != this.productManifestProductDependency.Platform)
                {
                    this.productManifestProductDependency.Platform = value;
                    this.SetDirty();
                    RaisePropertyChanged("Platform");
                }
            }
        }

        public string VersionMin
        {
            get { return this.productManifestProductDependency.VersionMin; }
            set
            {
                if (value != this.productManifestProductDependency.VersionMin)
                {
                    this.productManifestProductDependency.VersionMin = value;
                    this.SetDirty();
                    RaisePropertyChanged("VersionMin");
                }
            }
        }

        public string VersionMax
        {
            get { return this.productManifestProductDependency.VersionMax; }
            set
            {
                if (value != this.productManifestProductDependency.VersionMax)
                {
                    this.productManifestProductDependency.VersionMax = value;
                    this.SetDirty();
                    RaisePropertyChanged("VersionMax");
                }
            }
        }

        /// <summary>
        /// Bound as ProductType but stored in the record's Type field; the notification uses the
        /// bound name.
        /// </summary>
        public string ProductType
        {
            get { return this.productManifestProductDependency.Type; }
            set
            {
                if (value != this.productManifestProductDependency.Type)
                {
                    this.productManifestProductDependency.Type = value;
                    this.SetDirty();
                    RaisePropertyChanged("ProductType");
                }
            }
        }
        #endregion
    }
}

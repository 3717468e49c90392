/*
 * Holds the editable list of product dependencies, built from manifest dependency models. Copy
 * builds a detached clone whose items are new view models made field by field.
 * ProductDependencyValues turns the current items back into new manifest models, lazily and afresh
 * on every enumeration. Platform passes through both conversions as its string form.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class ProductDependenciesViewModel : ObservableObject
    {

        private ObservableCollection<ProductDependencyViewModel> productDependencyViewModels = new ObservableCollection<ProductDependencyViewModel>();
        ProductDependencyViewModel selectedItem;

        /// <summary>
        /// Wraps each dependency model in order.
        /// </summary>
        public ProductDependenciesViewModel(IEnumerable<ProductManifestProductDependency> productDependencyValue)
        {
            foreach (ProductDependencyViewModel p in productDependencyValue.Select(n =>
                new ProductDependencyViewModel(n)))
            { productDependencyViewModels.Add(p); }
        }




        public ProductDependenciesViewModel()
        {

        }

        public ProductDependenciesViewModel Copy()
        {
            ProductDependenciesViewModel clone = new ProductDependenciesViewModel();
            foreach (ProductDependencyViewModel p in ProductDependencyViewModels.Select(n =>
                new ProductDependencyViewModel(n.Identity, n.Name, n.Platform.ToString(), n.Publisher, n.VersionMin, n.VersionMax, n.ProductType)))
            { clone.ProductDependencyViewModels.Add(p); }

            return clone;
        }

        public ProductDependencyViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Raises a change notice even when the same item is set again.
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Because it uses yield, nothing is built until it is enumerated, and each enumeration
        /// reflects the current items.
        /// </summary>
        public IEnumerable<ProductManifestProductDependency> ProductDependencyValues
        {
            get
            {
                foreach (ProductDependencyViewModel pro in ProductDependencyViewModels)
                {
                    ProductManifestProductDependency productDepModel = new ProductManifestProductDependency(pro.Identity, pro.Name, pro.Platform.ToString(), pro.Publisher, pro.VersionMin, pro.VersionMax, pro.ProductType);
                    yield return productDepModel;
                }
            }
        }

        public ObservableCollection<ProductDependencyViewModel> ProductDependencyViewModels
        {
            get
            {
                return productDependencyViewModels;
            }

        }

    }
}

using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public partial class CategoriesViewModel
    {
        /// <summary>
        /// Creates a new feature through the features list and adds a reference to it to the
        /// selected group.
        /// </summary>
        private void OnNewFeature()
        {
            if (SelectedItem == null)
            {
                return;
            }

            FeaturesViewModel featuresViewModel = this.ProductManifestViewModel.FeaturesViewModel;
            featuresViewModel.NewFeatureCommand.Execute(null);
            FeaturePropertyViewModel feature = featuresViewModel.SelectedItem;

            ManifestViewModelHelper.AddFeature(SelectedItem, new FeatureReferenceViewModel(feature.DisplayName, feature.Identity, SelectedItem));
            mapDisplayName[feature.Identity.Trim()] = feature.DisplayName.Trim();
            SetDirty();
            // As with the options view's New button, the new option has to be validated.
            ViewService.Instance().DoneValidation = false;
            SelectedItem.IsExpanded = true;
        }
    }

    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Exchanges the items at two positions.
        /// </summary>
        public static void Swap<T>(this ObservableCollection<T> collection, int first, int second)
        {
            T item = collection[first];
            collection[first] = collection[second];
            collection[second] = item;
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// The key/value data of one feature, as the list of the feature data view shows it.
    /// </summary>
    public class FeatureDataViewModel : ObservableObject
    {
        private readonly ObservableCollection<FeatureDataKeyValueViewModel> keyValueItems;
        private FeatureDataKeyValueViewModel selectedItem;

        public FeatureDataViewModel(List<ProductManifestFeatureKeyValue> keyValues)
        {
            this.keyValueItems = new ObservableCollection<FeatureDataKeyValueViewModel>(keyValues.Select(keyValue => new FeatureDataKeyValueViewModel(keyValue)));
        }

        /// <summary>
        /// The entries as the view lists them.
        /// </summary>
        public ObservableCollection<FeatureDataKeyValueViewModel> KeyValueItems
        {
            get { return this.keyValueItems; }
        }

        /// <summary>
        /// The entries' models, in list order.
        /// </summary>
        public IEnumerable<ProductManifestFeatureKeyValue> KeyValues
        {
            get { return this.keyValueItems.Select(item => item.Data); }
        }

        public FeatureDataKeyValueViewModel SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                if (value != this.selectedItem)
                {
                    this.selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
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
        private RelayCommand addFeatureDataCommand;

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

        /// <summary>
        /// Adds the entry typed into the feature data input dialog.
        /// </summary>
        public ICommand AddFeatureDataCommand
        {
            get
            {
                if (addFeatureDataCommand == null)
                {
                    addFeatureDataCommand = new RelayCommand(param => this.OnAddFeatureData());
                }
                return addFeatureDataCommand;
            }
        }

        private void OnAddFeatureData()
        {
            if (ViewService.Instance().FeatureDataKeyValueInputDialog(string.Empty, string.Empty, out string id, out string key))
            {
                this.keyValueItems.Add(new FeatureDataKeyValueViewModel(id, key));
                IsDirtyTracker.Instance.SetIsDirty();
            }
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

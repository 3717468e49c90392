/*
 * Binds the Id and Key of one ProductManifestFeatureKeyValue for editing. The model is either
 * built fresh from an id and key, or an existing one is passed in and used as it is. Each setter
 * writes straight through to that model, marks the shared dirty tracker and raises a change
 * notification, but only when the new value differs. Data exposes the wrapped model to whoever
 * collects these entries.
 */
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class FeatureDataKeyValueViewModel : ObservableObject
    {
        private ProductManifestFeatureKeyValue productManifestFeatureDataModel;
        public FeatureDataKeyValueViewModel(string id, string key)
        {
            // Building the model here does not go through the setters, so creating an entry does
            // not mark anything dirty.
            this.productManifestFeatureDataModel = new ProductManifestFeatureKeyValue
            {
                Id = id,
                Key = key
            };
        }
        public FeatureDataKeyValueViewModel(ProductManifestFeatureKeyValue data)
        {

            this.productManifestFeatureDataModel = data;
        }
        /// <summary>
        /// Set isDirty in IsDirty tracker
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public ProductManifestFeatureKeyValue Data { get { return this.productManifestFeatureDataModel; } }

        public string Key
        {
            get
            {
                return this.productManifestFeatureDataModel.Key;
            }

            set
            {
                // Strings compare by value, so assigning the same text does nothing. Null and an
                // empty string count as different values, so switching between them marks the
                // tracker dirty.
                if (value != this.productManifestFeatureDataModel.Key)
                {
                    this.productManifestFeatureDataModel.Key = value;
                    this.SetDirty();
                    this.RaisePropertyChanged("Key");
                }
            }
        }

        public string Id
        {
            get
            {
                return this.productManifestFeatureDataModel.Id;
            }

            set
            {
                if (value != this.productManifestFeatureDataModel.Id)
                {
                    this.productManifestFeatureDataModel.Id = value;
                    this.SetDirty();
                    this.RaisePropertyChanged("Id");
                }
            }
        }
    }
}

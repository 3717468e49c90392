/*
 * Holds the list of product options shown in the editor and the commands that add, validate and
 * remove them. Options come in through the constructor, through the new-option command, or from
 * the manifests of dependent products named in the project's data.txt. Each option becomes a
 * FeaturePropertyViewModel that is added to both Features and AllFeatures, with its
 * property-change event wired back to the bulk-edit handler. Removal and bulk edits act on
 * SelectedItems, while SelectedItem drives the robot-instance controls. Edits set the dirty flag
 * kept in IsDirtyTracker.Instance, and the constructor resets that flag once loading ends.
 * CategoryInfo, GroupInfo and GroupFeatureInfo form a separate observable tree of named groups and
 * options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;
using OptionManager;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    #region 24-04-2017 Addon FeaturesControl-UI improvements

    /// <summary>
    /// Top of the observable category tree: a named category, its feature type and the groups under
    /// it. The public groups field and the Groups property share storage, so writing the field
    /// directly raises no change notice. Only replacing the whole collection through the property
    /// raises one, while adds and removes are reported by the collection itself.
    /// </summary>
    public class CategoryInfo : ObservableObject
    {
        public string CategoryName { get; set; }

        public OptionManager.FeatureType CategoryFeaturesType { get; set; }

        public ObservableCollection<GroupInfo> groups = new ObservableCollection<GroupInfo>();

        public ObservableCollection<GroupInfo> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

    }
    /// <summary>
    /// A group node that can nest further groups and list its options; as in CategoryInfo, each
    /// public field backs the property of the same name.
    /// </summary>
    public class GroupInfo : ObservableObject
    {
        public string GroupName { get; set; }

        public ObservableCollection<GroupInfo> groups = new ObservableCollection<GroupInfo>();

        public ObservableCollection<GroupInfo> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

        public ObservableCollection<GroupFeatureInfo> groupFeatures = new ObservableCollection<GroupFeatureInfo>();

        public ObservableCollection<GroupFeatureInfo> GroupFeatures
        {
            get { return groupFeatures; }
            set
            {
                groupFeatures = value;
                RaisePropertyChanged("GroupFeatures");
            }
        }
    }

    /// <summary>
    /// An option node within a group. Setting Feature raises no change notification, so a bound
    /// view only sees a new value when it reads the object again.
    /// </summary>
    public class GroupFeatureInfo : ObservableObject
    {
        private string _feature;
        public string Feature
        {
            get { return _feature; }
            set { _feature = value; }
        }

        public ObservableCollection<GroupInfo> groups = new ObservableCollection<GroupInfo>();

        public ObservableCollection<GroupInfo> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

    }

    #endregion

    public class FeaturesViewModel : ObservableObject
    {
        private ProductManifestViewModel productManifestViewModel;

        /// <summary>
        /// The dirty flag lives in IsDirtyTracker.Instance rather than in this object, so these
        /// three methods read and write the same state that the manifest tree view models set.
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public void ResetIsDirty()
        {
            IsDirtyTracker.Instance.ResetIsDirty();
        }

        public bool IsDirty()
        {
            return IsDirtyTracker.Instance.IsDirty;
        }

        #region ExternalProductDependencyFeatures

        /// <summary>
        /// Maps each dependent product's id to the options read from its manifest;
        /// FillExternalProductDependencyFeatures clears it and fills it again from scratch.
        /// </summary>
        public Dictionary<string, ObservableCollection<FeaturePropertyViewModel>> externalProdDepDict = new Dictionary<string, ObservableCollection<FeaturePropertyViewModel>>();

        #endregion

        /// <summary>
        /// Each incoming feature's identity is first passed through GenerateIdentity and written
        /// back onto the model, then the feature is wrapped and added to both lists.
        /// </summary>
        public FeaturesViewModel(ProductManifestViewModel prodManifestViewModel, List<ProductManifestFeature> features)
        {
            productManifestViewModel = prodManifestViewModel;
            foreach (ProductManifestFeature f in features)
            {
                f.Identity = ProductManifestViewModel.GenerateIdentity(f.Identity);
                var fvm = new FeaturePropertyViewModel(prodManifestViewModel, f);
                // With this subscription, a property change raised by any option is applied to
                // every item in SelectedItems.
                fvm.OnFeaturePropertiesChange += FeaturePropertyViewModel_OnFeatureTypeChange;
                Features.Add(fvm);
                AllFeatures.Add(fvm);
            }
            // Resetting after the loop means loading counts as no edit, even if building the
            // wrappers set the flag.
            ResetIsDirty();
        }
        RelayCommand newFeatureCommand;

        public ICommand NewFeatureCommand
        {
            get { return newFeatureCommand ?? (newFeatureCommand = new RelayCommand(param => OnNewFeature())); }
        }

        /// <summary>
        /// Adds an option with default values. Its identity is the product id followed by ".*", so
        /// it fails the asterisk check in OnValidateFeature until the user changes it; for product
        /// id P the identity is "P.*".
        /// </summary>
        private void OnNewFeature()
        {
            var f = new ProductManifestFeature();
            f.DisplayName = "Your Option Display Name";
            f.Identity = productManifestViewModel.ProductDetailsViewModel.ProductId + ".*";
            f.IsDefaultSelected = false;
            f.IsInternal = false;
            f.IsSelectionLocked = false;
            f.RequiresLicense = false;

            var fvm = new FeaturePropertyViewModel(productManifestViewModel, f);
            fvm.OnFeaturePropertiesChange += FeaturePropertyViewModel_OnFeatureTypeChange;
        
            Features.Add(fvm);
            AllFeatures.Add(fvm);

            // Selecting the new option runs SelectedFeatureChanged, which shows or hides the
            // robot-instance controls for it.
            SelectedItem = fvm;
            SetDirty();
            RaisePropertyChanged("Features");
            RaisePropertyChanged("AllFeatures");
        }

        /// <summary>
        /// Applies one property edit to every item in SelectedItems, not just the item that raised
        /// the event, which is how bulk editing works. Values arrive as strings, so any value other
        /// than "True" sets a flag to false, and any FeatureType other than "Robot" becomes
        /// System.
        /// </summary>
        public void FeaturePropertyViewModel_OnFeatureTypeChange(string featPropertyType, string featPropertyValue)
        {
            // Only SelectedItems is edited; if the option raising the event is not in that
            // collection, it is left unchanged.
            for (int i = 0; i < SelectedItems.Count; ++i)
            {
                FeaturePropertyViewModel fpvm = SelectedItems[i];
                if (featPropertyType == "FeatureType")
                {
                    if (featPropertyValue == "Robot")
                        fpvm.FeatureType = ProductManifestFeatureType.Robot;
                    else
                        fpvm.FeatureType = ProductManifestFeatureType.System;
                }
                else if (featPropertyType == "RequiresLicense")
                {
                    if (featPropertyValue == "True")
                        fpvm.RequiresLicense = true;
                    else
                        fpvm.RequiresLicense = false;
                }
                else if (featPropertyType == "IsDefaultSelected")
                {
                    if (featPropertyValue == "True")
                        fpvm.IsDefaultSelected = true;
                    else
                        fpvm.IsDefaultSelected = false;
                }
                else if (featPropertyType == "IsInternal")
                {
                    if (featPropertyValue == "True")
                        fpvm.IsInternal = true;
                    else
                        fpvm.IsInternal = false;
                }
                else if (featPropertyType == "IsSelectionLocked")
                {
                    if (featPropertyValue == "True")
                        fpvm.IsSelectionLocked = true;
                    else
                        fpvm.IsSelectionLocked = false;

                }
                else if (featPropertyType == "MinInstances")
                {
                    // An empty count skips the item and keeps its stored value; every item
                    // receives the same value, so an empty value changes no item.
                    if (string.IsNullOrEmpty(featPropertyValue))
                        continue;

                    fpvm.MinInstances = featPropertyValue;
                    // Only "1" to "4" set a selection flag. Other counts are stored but turn on no
                    // flag, and flags that are already set are not cleared here. For example, "3"
                    // sets ThreeMinInstSelection and leaves the other three as they were.
                    switch (fpvm.MinInstances)
                    {
                        case "1":
                            fpvm.OneMinInstSelection = true;
                            break;
                        case "2":
                            fpvm.TwoMinInstSelection = true;
                            break;
                        case "3":
                            fpvm.ThreeMinInstSelection = true;
                            break;
                        case "4":
                            fpvm.FourMinInstSelection = true;
                            break;
                    }
                }
                else if (featPropertyType == "MaxInstances")
                {
                    if (string.IsNullOrEmpty(featPropertyValue))
                        continue;

                    fpvm.MaxInstances = featPropertyValue;
                    // Same mapping as for the minimum: "1" to "4" each turn on one flag, and other
                    // values only store the count.
                    switch (fpvm.MaxInstances)
                    {
                        case "1":
                            fpvm.OneMaxInstSelection = true;
                            break;
                        case "2":
                            fpvm.TwoMaxInstSelection = true;
                            break;
                        case "3":
                            fpvm.ThreeMaxInstSelection = true;
                            break;
                        case "4":
                            fpvm.FourMaxInstSelection = true;
                            break;
                    }
                }
            }
        }



        #region "Features"

        #region ValidateFeatures command
        RelayCommand validateFeatureCommand;

        /// <summary>
        /// The command discards the result and always shows dialogs; callers that need a silent
        /// check call OnValidateFeature(false) directly.
        /// </summary>
        public ICommand ValidateFeatureCommand
        {
            get { return validateFeatureCommand ?? (validateFeatureCommand = new RelayCommand(param => OnValidateFeature())); }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns false at the first failure: an asterisk in
        /// any identity, then a duplicate identity or an empty display name, then an identity that
        /// does not start with the product id and a dot. Only a full pass clears IsEdited on every
        /// option and sets IsValidated and the view service's DoneValidation. With enablePopup
        /// false no dialog is shown, but the empty-name case still moves SelectedItem to the
        /// failing option.
        /// </summary>
        public bool OnValidateFeature(bool enablePopup = true)
        {
            string strMessage = string.Empty;
            // The asterisk check covers every option before any other check runs, so a new "P.*"
            // identity is reported here even if other options have duplicates.
            foreach (FeaturePropertyViewModel feat in Features)
            {
                if (feat.Identity.Contains('*'))
                {
                    if (enablePopup)
                    {
                        strMessage = "Option identity should not have \"*\" character in it. \nPlease recheck the option identity :  " + feat.Identity;
                        ViewService.Instance().ErrorMessageDialog(strMessage);
                    }
                    return false;
                }
            }

            List<string> lstDs = new List<string>();
            List<string> lstIds = new List<string>();
            foreach (FeaturePropertyViewModel feat in Features)
            {
                lstDs.Add(feat.Feature.DisplayName);
                lstIds.Add(feat.Feature.Identity);
            }
            foreach (var ftri in Features)
            {
                // Counts matches over every identity, so with identities A, B, A the first A
                // already fails and the message names A.
                if (lstIds.Where(s => s == ftri.Feature.Identity).Count() > 1)
                {
                    if (enablePopup)
                    {
                        strMessage = "Duplicate option identity \"" + ftri.Feature.Identity + "\" found.\nPlease correct them.";
                        ViewService.Instance().ErrorMessageDialog(strMessage);
                    }
                    return false;
                }
                if (ftri.Feature.DisplayName == string.Empty)
                {
                    if (enablePopup)
                    {
                        strMessage = "Display name of option with identity \"" + ftri.Feature.Identity + "\" found empty.\nPlease add a display name";
                        ViewService.Instance().ErrorMessageDialog(strMessage);
                    }
                    SelectedItem = ftri;
                    return false;
                }
            }
            foreach (FeaturePropertyViewModel feat in Features)
            {
                // An identity that lacks the product-id prefix stops validation, with or without
                // popups.
                if (!feat.Identity.StartsWith(productManifestViewModel.ProductDetailsViewModel.ProductId + "."))
                {
                    // For product id P, "P.arm" passes while "Parm" or "Q.arm" fails; in this
                    // check SelectedItem moves only when a popup is shown.
                    if (enablePopup)
                    {
                        strMessage = "Option identity should start with " + productManifestViewModel.ProductDetailsViewModel.ProductId + ". \nPlease recheck the option identity :  " + feat.Identity;
                        ViewService.Instance().ErrorMessageDialog(strMessage);
                        SelectedItem = feat;
                    }
                    return false;
                }
                if (feat.Identity == productManifestViewModel.ProductDetailsViewModel.ProductId)
                {
                    if (enablePopup)
                    {
                        strMessage = "Option identity should not be same as product identity";
                        ViewService.Instance().ErrorMessageDialog(strMessage);
                        return true;
                    }
                }
            }
            if (enablePopup)
            {
                strMessage = "Validation done. No problem found.";
                ViewService.Instance().InformationMessageDialog(strMessage);
            }
            // Reached only when every check has passed.
            foreach (FeaturePropertyViewModel feat in Features)
            {
                feat.IsEdited = false;
            }

            IsValidated = true;
            ViewService.Instance().DoneValidation = true;
            return true;
        }
        #endregion

        #region RemoveFeature command

        RelayCommand removeFeatureCommand;

        public ICommand RemoveFeatureCommand
        {
            get { return removeFeatureCommand ?? (removeFeatureCommand = new RelayCommand(param => OnRemoveFeature(), param => CanRemoveFeature())); }
        }

        /// <summary>
        /// Selected options are taken out of Features only; AllFeatures keeps them.
        /// </summary>
        private void OnRemoveFeature()
        {
            if (SelectedItems.Count > 0)
            {
                for (int i = 0; i < SelectedItems.Count; --i, ++i)
                {
                    Features.Remove(SelectedItems[i]);
                }
                // Clearing SelectedItem keeps a removed option from staying selected. The
                // collection is then written to the manifest's FeaturesViewModel, and after that
                // the dependency and conflict rule view models are asked to refresh their feature
                // lists.
                SelectedItem = null;
               productManifestViewModel.FeaturesViewModel.Features = Features;
                productManifestViewModel.DependencyRulesViewModel.UpdateDependencyFeatures();
                productManifestViewModel.ConflictRulesViewModel.UpdateConflictFeatures();
                SetDirty();
                RaisePropertyChanged("Features");
            }
        }

        /// <summary>
        /// Serves as the command's can-execute check, so removal is unavailable while nothing is
        /// selected.
        /// </summary>
        private bool CanRemoveFeature()
        {
            return SelectedItems.Count > 0;
        }
        #endregion

        public string GetProjectFolder
        {
            get
            {
                return productManifestViewModel.ProjectFolder;
            }
        }

        /// <summary>
        /// Replaces the whole list with the options of dependent products. It reads data.txt from
        /// the project folder and takes the text after the first '=' on the last line containing
        /// "dependent_products =". That text is split on ';', double quotes are stripped, and each
        /// non-empty entry is resolved to a full path. Each existing file is parsed as a product
        /// manifest, and its options go into Features, AllFeatures and a per-product list stored in
        /// externalProdDepDict under the product's id.
        /// </summary>
        public void FillExternalProductDependencyFeatures()
        {
            string prodFile = Path.Combine(GetProjectFolder,"data.txt");
            // Clearing happens before the file check, so a missing data.txt leaves both lists and
            // the dictionary empty.
            Features.Clear();
            AllFeatures.Clear();
            externalProdDepDict.Clear();
            if (File.Exists(prodFile))
            {
                ObservableCollection<FeaturePropertyViewModel> featurePropVMList = new ObservableCollection<FeaturePropertyViewModel>();
                string exProdDepsFilePaths = string.Empty;
                // Any error while reading is swallowed; the path text found before the error,
                // possibly empty, is still used.
                try
                {
                    using (FileStream fs = File.Open(prodFile, FileMode.Open, FileAccess.Read))
                    {

                        using (StreamReader sr = new StreamReader(fs))
                        {
                            while (sr.Peek() >= 0)
                            {
                                string line = sr.ReadLine();
                                line = line.Trim();
                                if (line.Contains("dependent_products ="))
                                {
                                    // Splitting into at most two parts keeps any later '=' in the
                                    // value. For the line dependent_products = "a.xml";"b.xml" the
                                    // value is "a.xml";"b.xml" with a leading space, which splits
                                    // into two entries.
                                    exProdDepsFilePaths = line.Split(new char[] { '=' }, 2)[1];
                                }
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }
                string[] filePaths = exProdDepsFilePaths.Split(new char[] { ';' });
                foreach (string filePath in filePaths)
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // Relative entries resolve against the process's current directory, not
                        // the project folder.
                        string curPath = Path.GetFullPath(filePath.Replace("\"", ""));
                        ProductManifestReader productManifestReader = null;
                        if (File.Exists(curPath))
                        {
                            try
                            {
                                productManifestReader = ProductManifestReader.ProductManifestFileReader(curPath);
                            }
                            catch (OptionManagerException ex)
                            {
                                // A parse failure shows an error box, and the break stops
                                // processing every remaining path, so products listed after the
                                // bad one are not loaded.
                                MessageBox.Show("Problem in reading product manifest file. \n\n " + ex.Message, "Product Manifest Parse Error", MessageBoxButton.OK, MessageBoxImage.Error);

                                break;
                            }

                            // A new list for each product keeps each dictionary entry separate.
                            featurePropVMList = new ObservableCollection<FeaturePropertyViewModel>();
                            foreach (FeatureInformation fea in productManifestReader.FeaturesInfo)
                            {
                                var f = new ProductManifestFeature();
                                f.DisplayName = fea.Name;
                                f.Identity = fea.Id;
                                f.IsDefaultSelected = fea.isDefaultSelected;
                                f.IsInternal = fea.IsInternal;
                                f.IsSelectionLocked = fea.IsSelectionLocked;
                                f.RequiresLicense = fea.IsRequiresLicense;

                                var fvm = new FeaturePropertyViewModel(productManifestViewModel, f);
                                fvm.OnFeaturePropertiesChange += FeaturePropertyViewModel_OnFeatureTypeChange;

                                Features.Add(fvm);
                                AllFeatures.Add(fvm);

                                featurePropVMList.Add(fvm);

                                // Each added option becomes the selected item in turn, so the last
                                // option loaded ends up selected, and the list is marked dirty.
                                SelectedItem = fvm;
                                SetDirty();
                                RaisePropertyChanged("Features");
                                RaisePropertyChanged("AllFeatures");
                            }

                        }
                        // Paths that do not exist leave the reader null and get no dictionary
                        // entry; a later manifest with the same product id replaces the earlier
                        // entry.
                        if (productManifestReader != null)
                            externalProdDepDict[productManifestReader.ProductInfo.Id] = featurePropVMList;
                    }
                }

            }
        }
        #endregion


        #region "Features"
        private ObservableCollection<FeaturePropertyViewModel> features = new ObservableCollection<FeaturePropertyViewModel>();
        
        private ObservableCollection<FeaturePropertyViewModel> allfeatures = new ObservableCollection<FeaturePropertyViewModel>();
        
        /// <summary>
        /// Features is the editable list that validation and removal use. AllFeatures receives the
        /// same additions, but only FillExternalProductDependencyFeatures clears it.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> Features
        {
            get
            {
                return features;
            }

            set
            {
                features = value;
                RaisePropertyChanged("Features");
            }
        }

        public ObservableCollection<FeaturePropertyViewModel> AllFeatures
        {
            get
            {
                return allfeatures;
            }

            set
            {
                allfeatures = value;
                RaisePropertyChanged("AllFeatures");
            }
        }

        private FeaturePropertyViewModel selectedItem;
        /// <summary>
        /// Robot options show instance controls. The stored min and max counts turn the selected
        /// option's own selection flags back on; the other selected options keep their counts.
        /// </summary>
        private void SelectedFeatureChanged()
        {
            var selVM = selectedItem;
            if (selVM.FeatureType == ProductManifestFeatureType.Robot)
            {
                selVM.IsShowRobotInstances = true;
                // Each flag compares against one count, so exactly one min flag and one max flag
                // end up true for counts "1" to "4", and all are false otherwise. For example,
                // MinInstances "2" sets only TwoMinInstSelection.
                selVM.OneMinInstSelection = selVM.MinInstances == "1";
                selVM.TwoMinInstSelection = selVM.MinInstances == "2";
                selVM.ThreeMinInstSelection = selVM.MinInstances == "3";
                selVM.FourMinInstSelection = selVM.MinInstances == "4";
                selVM.OneMaxInstSelection = selVM.MaxInstances == "1";
                selVM.TwoMaxInstSelection = selVM.MaxInstances == "2";
                selVM.ThreeMaxInstSelection = selVM.MaxInstances == "3";
                selVM.FourMaxInstSelection = selVM.MaxInstances == "4";
            }
            else
            {
                selVM.IsShowRobotInstances = false;
            }
        }

        /// <summary>
        /// Setting the same item again does nothing; setting null clears the selection without
        /// running SelectedFeatureChanged.
        /// </summary>
        public FeaturePropertyViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                if (value != selectedItem)
                {
                    selectedItem = value;
                    if(selectedItem != null)
                       SelectedFeatureChanged();
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        private ObservableCollection<FeaturePropertyViewModel> selectedItems = new ObservableCollection<FeaturePropertyViewModel>();
        /// <summary>
        /// The options that bulk edits and removal act on, as opposed to the single SelectedItem.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set
            {
                if (value != selectedItems)
                {
                    selectedItems = value;
                    RaisePropertyChanged("SelectedItems");
                }
            }
        }

        #region CanValidateFeature
        private bool isValidated;
        /// <summary>
        /// In this class, only a full validation pass sets this, and it sets it to true.
        /// </summary>
        public bool IsValidated
        {
            get
            {
                return isValidated;
            }
            set
            {
                if (value != isValidated)
                {
                    isValidated = value;

                    RaisePropertyChanged("IsValidated");
                }
            }
        }

        private bool isValidateEnabled;
        public bool IsValidateEnabled
        {
            get
            {
                return isValidateEnabled;
            }
            set
            {
                if (value != isValidateEnabled)
                {
                    isValidateEnabled = value;

                    RaisePropertyChanged("IsValidateEnabled");
                }
            }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;

                    RaisePropertyChanged("IsEnabled");
                }
            }
        }


        /// <summary>
        /// Replacing it changes which product id validation and new options use, and which project
        /// folder data.txt is read from.
        /// </summary>
        public ProductManifestViewModel ProductManifestViewModel
        {
            get
            {
                return productManifestViewModel;
            }
            set
            {
                productManifestViewModel = value;
                RaisePropertyChanged("ProductManifestViewModel");
            }
        }
        #endregion

        #endregion
    }
}

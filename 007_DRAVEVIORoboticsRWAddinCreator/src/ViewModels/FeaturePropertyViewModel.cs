/*
 * Wraps one ProductManifestFeature so a bound view can edit it. Each property setter writes
 * straight into the feature, sets IsEdited, marks the shared dirty flag through IsDirtyTracker and
 * raises a change notification. Some setters also report the new value through the
 * OnFeaturePropertiesChange callback. The MinInstances and MaxInstances strings are mirrored by
 * four boolean flags each, which the view can bind to. Those strings are only accepted while the
 * feature type is Robot, and switching the type away from Robot clears them. The Feature getter
 * copies the key/value pairs out of FeatureDataViewModel before it hands the feature back.
 */
using DRAVEVIO.Robotics.Packaging;
using System;
using System.Linq;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class FeaturePropertyViewModel : ObservableObject
    {
        #region Declaration

        /// <summary>
        /// Mirror MinInstances: its setter clears all four flags and then sets at most one of them,
        /// for the values "1" to "4".
        /// </summary>
        private bool oneMinInstSelection;
        private bool twoMinInstSelection;
        private bool threeMinInstSelection;
        private bool fourMinInstSelection;

        /// <summary>
        /// Mirror MaxInstances in the same way as the Min flags mirror MinInstances.
        /// </summary>
        private bool oneMaxInstSelection;
        private bool twoMaxInstSelection;
        private bool threeMaxInstSelection;
        private bool fourMaxInstSelection;
        /// <summary>
        /// Of the code here, only the FeatureType setter changes this flag: it is true after a
        /// switch to Robot and false after a switch to any other type.
        /// </summary>
        private bool isShowRobotInstances;
        /// <summary>
        /// Identity and DisplayName reset validation and mark the flag dirty only while this parent
        /// reference is non-null.
        /// </summary>
        private ProductManifestViewModel productManifestViewModel;
        #endregion

        /// <summary>
        /// The feature being edited. Every write-through setter below changes it directly.
        /// </summary>
        ProductManifestFeature productManifestFeature;
        /// <summary>
        /// Starts with an empty feature. The parent view model, FeatureDataViewModel and the view
        /// flags are all left unset.
        /// </summary>
        public FeaturePropertyViewModel()
        {
            this.productManifestFeature = new ProductManifestFeature();
        }

        /// <summary>
        /// Dirtiness lives on the IsDirtyTracker singleton, so it is one flag for the whole
        /// application and not one per feature. ResetIsDirty and IsDirty act on that same shared
        /// flag.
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

        /// <summary>
        /// The callback gets the property name and the new value as text from ToString. For
        /// example, setting RequiresLicense to true sends ("RequiresLicense", "True").
        /// </summary>
        public delegate void FeaturePropertiesChange(string propertyName, string propertyValue);
        /// <summary>
        /// This is a plain property rather than an event, so assigning it replaces any earlier
        /// handler. Setters check it for null before calling it. Only RequiresLicense, IsInternal,
        /// IsDefaultSelected, IsSelectionLocked and FeatureType invoke it.
        /// </summary>
        public FeaturePropertiesChange OnFeaturePropertiesChange { get; set; }

        /// <summary>
        /// Builds the key/value editor from the feature's FeatureData and opens on the "FData"
        /// view, with the data flag on and the conflict flag off. The parent reference is stored
        /// last.
        /// </summary>
        public FeaturePropertyViewModel(ProductManifestViewModel productManifesViewModel, ProductManifestFeature feature)
        {
            this.productManifestFeature = feature;
            this.FeatureDataViewModel = new FeatureDataViewModel(feature.FeatureData);
            this.CurrentAttributeViewModel = this.FeatureDataViewModel;
            IsFDataViewActive = true;
            IsFConflictViewActive = false;
            productManifestFeature.MinInstances = feature.MinInstances;
            productManifestFeature.MaxInstances = feature.MaxInstances;
            this.productManifestViewModel = productManifesViewModel;
        }

        /// <summary>
        /// Before returning, FeatureData is replaced with a new list taken from
        /// FeatureDataViewModel.KeyValues. Edits made in the key/value editor reach the feature
        /// only when this getter is read, and the getter needs FeatureDataViewModel to be set.
        /// </summary>
        public ProductManifestFeature Feature
        {
            get
            {
                productManifestFeature.FeatureData = this.FeatureDataViewModel.KeyValues.ToList();
                return this.productManifestFeature;
            }
            private set { productManifestFeature = value; }
        }

        private bool isEdited;

        /// <summary>
        /// Every write-through setter sets this to true. Nothing in this class sets it back to
        /// false. It notifies only when the value actually changes.
        /// </summary>
        public bool IsEdited
        {
            get { return isEdited; }
            set
            {
                if (value != isEdited)
                {
                    isEdited = value;
                    RaisePropertyChanged("IsEdited");
                }
            }
        }

        /// <summary>
        /// Identity is changed and marked edited whenever the incoming value differs from the
        /// stored one.
        /// </summary>
        public string Identity
        {
            get { return this.productManifestFeature.Identity; }
            set
            {
                // The comparison uses the raw value, before trimming. Setting " A" while "A" is
                // stored still counts as an edit. A null value that differs from the stored one
                // throws from Trim.
                if (value != this.productManifestFeature.Identity)
                {
                    // To remove space from start and end and double dots
                    this.productManifestFeature.Identity = value.Trim().Replace("..", ".");
                    IsEdited = true;
                    // With a parent attached, clearing DoneValidation on the ViewService singleton
                    // means the earlier validation no longer counts, and the shared flag is marked
                    // dirty. Without a parent, only IsEdited changes and the notification is
                    // raised.
                    if (this.ProductManifestViewModel != null)
                    {
                        ViewService.Instance().DoneValidation = false;
                        SetDirty();
                    }
                    RaisePropertyChanged("Identity");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                return this.productManifestFeature.DisplayName;
            }
            set
            {
                // Follows the same rules as Identity, but the value is stored unchanged, with no
                // trimming.
                if (value != this.productManifestFeature.DisplayName)
                {
                    this.productManifestFeature.DisplayName = value;
                    IsEdited = true;
                    if (this.ProductManifestViewModel != null)
                    {
                        ViewService.Instance().DoneValidation = false;
                        SetDirty();
                    }
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Unlike Identity and DisplayName, this setter marks the flag dirty whether or not a
        /// parent is attached. Bindings are notified before the callback runs. IsInternal,
        /// IsDefaultSelected and IsSelectionLocked below use the same order.
        /// </summary>
        public bool RequiresLicense
        {
            get { return this.productManifestFeature.RequiresLicense; }
            set
            {
                if (value != this.productManifestFeature.RequiresLicense)
                {
                    this.productManifestFeature.RequiresLicense = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("RequiresLicense");
                    if (OnFeaturePropertiesChange != null)
                    {
                        OnFeaturePropertiesChange("RequiresLicense", this.productManifestFeature.RequiresLicense.ToString());
                    }
                }
            }
        }

        public bool IsInternal
        {
            get { return this.productManifestFeature.IsInternal; }
            set
            {
                if (value != this.productManifestFeature.IsInternal)
                {
                    this.productManifestFeature.IsInternal = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("IsInternal");
                    if (OnFeaturePropertiesChange != null)
                    {
                        OnFeaturePropertiesChange("IsInternal", this.productManifestFeature.IsInternal.ToString());
                    }
                }
            }
        }

        public bool IsDefaultSelected
        {
            get { return this.productManifestFeature.IsDefaultSelected; }
            set
            {
                if (value != this.productManifestFeature.IsDefaultSelected)
                {
                    this.productManifestFeature.IsDefaultSelected = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("IsDefaultSelected");
                    if(OnFeaturePropertiesChange != null)
                    {
                        OnFeaturePropertiesChange("IsDefaultSelected", this.productManifestFeature.IsDefaultSelected.ToString());
                    }
                }
            }
        }

        public bool IsSelectionLocked
        {
            get { return this.productManifestFeature.IsSelectionLocked; }
            set
            {
                if (value != this.productManifestFeature.IsSelectionLocked)
                {
                    this.productManifestFeature.IsSelectionLocked = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("IsSelectionLocked");
                    if (OnFeaturePropertiesChange != null)
                    {
                        OnFeaturePropertiesChange("IsSelectionLocked", this.productManifestFeature.IsSelectionLocked.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The whole setter is skipped unless the feature type is Robot, so for other types the
        /// value is dropped without notice.
        /// </summary>
        public string MinInstances
        {
            get { return this.productManifestFeature.MinInstances; }
            set
            {
                // When it runs, all four Min flags are cleared and then the matching one is set.
                // "3" leaves only ThreeMinInstSelection true. A null value or "5" leaves all four
                // false, while the string itself is still stored.
                if (value != this.productManifestFeature.MinInstances && this.productManifestFeature.Type == ProductManifestFeatureType.Robot)
                {
                    this.productManifestFeature.MinInstances = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("MinInstances");
                    this.OneMinInstSelection = false;
                    this.TwoMinInstSelection = false;
                    this.ThreeMinInstSelection = false;
                    this.FourMinInstSelection = false;
                    switch (value)
                    {
                        case "1":
                            this.OneMinInstSelection = true;
                            break;
                        case "2":
                            this.TwoMinInstSelection = true;
                            break;
                        case "3":
                            this.ThreeMinInstSelection = true;
                            break;
                        case "4":
                            this.FourMinInstSelection = true;
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Follows the same rules as MinInstances: it applies only to Robot features and sets at
        /// most one of the four Max flags, so "1" leaves only OneMaxInstSelection true.
        /// </summary>
        public string MaxInstances
        {
            get { return this.productManifestFeature.MaxInstances; }
            set
            {
                if (value != this.productManifestFeature.MaxInstances && this.productManifestFeature.Type == ProductManifestFeatureType.Robot)
                {
                    this.productManifestFeature.MaxInstances = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("MaxInstances");
                    this.OneMaxInstSelection = false;
                    this.TwoMaxInstSelection = false;
                    this.ThreeMaxInstSelection = false;
                    this.FourMaxInstSelection = false;
                    switch (value)
                    {
                        case "1":
                            this.OneMaxInstSelection = true;
                            break;
                        case "2":
                            this.TwoMaxInstSelection = true;
                            break;
                        case "3":
                            this.ThreeMaxInstSelection = true;
                            break;
                        case "4":
                            this.FourMaxInstSelection = true;
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// These flag setters notify even when the value is unchanged, so one MinInstances or
        /// MaxInstances change raises five notifications. They do not write back to the instance
        /// strings.
        /// </summary>
        public bool OneMinInstSelection
        {
            get
            {
                return this.oneMinInstSelection;
            }
            set
            {
                this.oneMinInstSelection = value;
                RaisePropertyChanged("OneMinInstSelection");
            }
        }

        public bool TwoMinInstSelection
        {
            get
            {
                return this.twoMinInstSelection;
            }
            set
            {
                this.twoMinInstSelection = value;
                RaisePropertyChanged("TwoMinInstSelection");
            }
        }

        public bool ThreeMinInstSelection
        {
            get
            {
                return this.threeMinInstSelection;
            }
            set
            {
                this.threeMinInstSelection = value;
                RaisePropertyChanged("ThreeMinInstSelection");
            }
        }

        public bool FourMinInstSelection
        {
            get
            {
                return this.fourMinInstSelection;
            }
            set
            {
                this.fourMinInstSelection = value;
                RaisePropertyChanged("FourMinInstSelection");
            }
        }

        public bool OneMaxInstSelection
        {
            get
            {
                return this.oneMaxInstSelection;
            }
            set
            {
                this.oneMaxInstSelection = value;
                RaisePropertyChanged("OneMaxInstSelection");
            }
        }

        public bool TwoMaxInstSelection
        {
            get
            {
                return this.twoMaxInstSelection;
            }
            set
            {
                this.twoMaxInstSelection = value;
                RaisePropertyChanged("TwoMaxInstSelection");
            }
        }

        public bool ThreeMaxInstSelection
        {
            get
            {
                return this.threeMaxInstSelection;
            }
            set
            {
                this.threeMaxInstSelection = value;
                RaisePropertyChanged("ThreeMaxInstSelection");
            }
        }

        public bool FourMaxInstSelection
        {
            get
            {
                return this.fourMaxInstSelection;
            }
            set
            {
                this.fourMaxInstSelection = value;
                RaisePropertyChanged("FourMaxInstSelection");
            }
        }
        /// <summary>
        /// Notifies on every assignment, even if the value is the same.
        /// </summary>
        public bool IsShowRobotInstances
        {
            get { return this.isShowRobotInstances; }
            set
            {
                this.isShowRobotInstances = value;
                RaisePropertyChanged("IsShowRobotInstances");
            }
        }

        /// <summary>
        /// Notifies on every assignment. A null value turns off the validation reset in the
        /// Identity and DisplayName setters.
        /// </summary>
        public ProductManifestViewModel ProductManifestViewModel
        {
            get { return this.productManifestViewModel; }
            set
            {
                this.productManifestViewModel = value;
                RaisePropertyChanged("ProductManifestViewModel");
            }
        }

        private object currentAttributeViewModel;
        
        /// <summary>
        /// OnChangeView assigns FeatureDataViewModel in each of its three cases, so only the two
        /// active flags tell the views apart.
        /// </summary>
        public object CurrentAttributeViewModel
        {
            get { return currentAttributeViewModel; }
            set
            {
                if (value != currentAttributeViewModel)
                {
                    currentAttributeViewModel = value;
                    RaisePropertyChanged("CurrentAttributeViewModel");
                }
            }
        }
        private FeatureDataViewModel featureDataViewModel;

        /// <summary>
        /// The constructor that takes a feature is the only code here that assigns this. The
        /// Feature getter reads from it.
        /// </summary>
        public FeatureDataViewModel FeatureDataViewModel
        {
            get { return this.featureDataViewModel; }
            set
            {
                if (value != this.featureDataViewModel)
                {
                    this.featureDataViewModel = value;
                    RaisePropertyChanged("FeatureDataViewModel");
                }
            }
        }

        
        /// <summary>
        /// Bindings and the callback are updated before the instance fields are adjusted.
        /// </summary>
        public ProductManifestFeatureType FeatureType
        {
            get { return productManifestFeature.Type; }
            set
            {
                if (value != this.productManifestFeature.Type)
                {
                    this.productManifestFeature.Type = value;
                    IsEdited = true;
                    SetDirty();
                    RaisePropertyChanged("FeatureType");
                    if (OnFeaturePropertiesChange != null)
                    {
                        OnFeaturePropertiesChange("FeatureType", this.productManifestFeature.Type.ToString());
                    }
                    // A switch to Robot only shows the instance controls, and earlier counts are
                    // not restored.
                    if (this.productManifestFeature.Type == ProductManifestFeatureType.Robot)
                    {
                        IsShowRobotInstances = true;
                    }
                    else
                    {
                        // Any other type nulls both instance strings directly on the feature. This
                        // bypasses the MinInstances and MaxInstances setters, so no notification
                        // is raised for those two properties, only for the eight flags cleared
                        // below.
                        IsShowRobotInstances = false;
                        this.productManifestFeature.MinInstances = null;
                        this.productManifestFeature.MaxInstances = null;
                        this.OneMinInstSelection = false;
                        this.TwoMinInstSelection = false;
                        this.ThreeMinInstSelection = false;
                        this.FourMinInstSelection = false;
                        this.OneMaxInstSelection = false;
                        this.TwoMaxInstSelection = false;
                        this.ThreeMaxInstSelection = false;
                        this.FourMaxInstSelection = false;
                    }
                    
                }
            }

        }

        /// <summary>
        /// A public static, writable array holding System and then Robot.
        /// </summary>
        public static ProductManifestFeatureType[] FeatureTypeOptionsDefault = new ProductManifestFeatureType[] { ProductManifestFeatureType.System, ProductManifestFeatureType.Robot };

        private ProductManifestFeatureType[] featureTypeOptions;

        public ProductManifestFeatureType[] FeatureTypeOptions
        {
            get
            {
                // Created on first read. Because ?? stores a reference to the static array, every
                // instance returns the same array object.
                return featureTypeOptions ?? (featureTypeOptions = FeatureTypeOptionsDefault);
            }
        }

        private RelayCommand changeAttributeViewCommand;

        public ICommand ChangeAttributeViewCommand
        {
            get
            {
                // Created once on first read and then cached. RelayCommand passes the command
                // parameter on to OnChangeView.
                return changeAttributeViewCommand ?? (changeAttributeViewCommand = new RelayCommand(param => this.OnChangeView(param)));
            }
        }

        /// <summary>
        /// The cast to string throws InvalidCastException for a parameter that is not a string. A
        /// null or unknown string matches no case and changes nothing.
        /// </summary>
        private void OnChangeView(object param)
        {
            switch ((string)param)
            {
                case "FData":
                    this.CurrentAttributeViewModel = this.FeatureDataViewModel;
                    // The other flag is cleared before this one is set, so the two are never both
                    // true after a switch.
                    IsFConflictViewActive = false;
                    IsFDataViewActive = true;
                    break;
                case "FConflict":
                    this.CurrentAttributeViewModel = this.FeatureDataViewModel;
                    IsFDataViewActive = false;
                    IsFConflictViewActive = true;
                    break;
                // Clears both flags, so neither the data view nor the conflict view is marked
                // active.
                case "FDependency":
                    this.CurrentAttributeViewModel = this.FeatureDataViewModel;
                    IsFDataViewActive = false;
                    IsFConflictViewActive = false;
                    break;
            }
        }

        private bool isFDataViewActive;

        /// <summary>
        /// Notifies only on a real change. OnChangeView keeps this flag and IsFConflictViewActive
        /// from both being true.
        /// </summary>
        public bool IsFDataViewActive
        {
            get
            {
                return this.isFDataViewActive;
            }
            set
            {
                if (value != this.isFDataViewActive)
                {
                    this.isFDataViewActive = value;
                    RaisePropertyChanged("IsFDataViewActive");
                }
            }
        }
        private bool isFConflictViewActive;

        /// <summary>
        /// Notifies only on a real change. Only the "FConflict" case in OnChangeView sets it to
        /// true.
        /// </summary>
        public bool IsFConflictViewActive
        {
            get
            {
                return this.isFConflictViewActive;
            }
            set
            {
                if (value != this.isFConflictViewActive)
                {
                    this.isFConflictViewActive = value;
                    RaisePropertyChanged("IsFConflictViewActive");
                }
            }
        }
    }
}

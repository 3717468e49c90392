/*
 * Backs a WPF editor for conflict rules: sets of two or more features that exclude each other. It
 * builds the selectable features from the project's own features, plus the features read from the
 * manifests of the dependent products listed in the project's data.txt. Commands stage options by
 * display name in DisplayConflictOptions and turn a staged set into a ProductManifestConflict
 * appended to Conflict. Conflict and DisplayConflictGroups are kept index-aligned, because removal
 * and edit use one selected index on both. obsoleteFeatures is filled by GetObsoleteFeatures,
 * pruned by UpdateObsoleteFeatures, then consumed and cleared by UpdateConflicts, so those three
 * calls only give a meaningful result in that order.
 */
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;
using OptionManager;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class ConflictRulesViewModel : ObservableObject
    {
        #region Commands

        /// <summary>
        /// Each command field starts null and is created on the first read of its property, so
        /// every binding shares one RelayCommand instance.
        /// </summary>
        private RelayCommand addFeatureCommand;
        private RelayCommand removeFeatureCommand;
        private RelayCommand addConflictGroupCommand;
        private RelayCommand removeConflictGroupCommand;
        private RelayCommand editConflictGroupCommand;

        #endregion

        #region Variables

        private ProductManifestRules productManifestRules;
        private ProductManifestViewModel productManifestViewModel;
        /// <summary>
        /// Working list of conflicts. The constructor adds the same conflict objects as
        /// manifestRules.Conflicts, but into a separate list, so adding or removing here leaves
        /// that list's membership unchanged.
        /// </summary>
        public ObservableCollection<ProductManifestConflict> Conflict = new ObservableCollection<ProductManifestConflict>();
        /// <summary>
        /// Replaced with a new collection in ReadFromProductDependencyDataTextFile without going
        /// through the property setter, which is why that method raises ConfCatInformation itself.
        /// </summary>
        private ObservableCollection<CategoryInformation> confCatInformation;

        private ObservableCollection<string> displayConflictOptions;
        private ObservableCollection<string> displayConflictGroups;

        private ManifestViewModelBase selectedItem;
        private FeaturePropertyViewModel selectedFeatureItem;
        private ObservableCollection<FeaturePropertyViewModel> selectedFeatureItems;
        private string selectedConflictOptionItem;
        private int selectedConflictGroupItemIndex;
        private string selectedConflictGroupItem;
        /// <summary>
        /// Starts as an empty collection so OnRemoveFeature's count check works before any
        /// selection is bound.
        /// </summary>
        private ObservableCollection<string> selectedConflictOptionItems = new ObservableCollection<string>();
        /// <summary>
        /// Holds every selectable feature: project features first, then any features from dependent
        /// product manifests; GetDisplayName and GetIdentity fall back to it.
        /// </summary>
        private ObservableCollection<FeaturePropertyViewModel> conflictFeatures;
        /// <summary>
        /// In the data.txt branch this receives only the project's own features, sharing the same
        /// instances that are added to conflictFeatures.
        /// </summary>
        private ObservableCollection<FeaturePropertyViewModel> conflictFeaturesList;

        private bool isTreeViewVisible = true;
        private bool isListBoxVisible = true;

        /// <summary>
        /// Identities collected by GetObsoleteFeatures; references with these identities are
        /// stripped from conflicts by UpdateConflicts.
        /// </summary>
        private List<string> obsoleteFeatures = new List<string>();

        #endregion

        #region Methods

        /// <summary>
        /// Set Dirty flag to Save the project if there are any changes
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        /// <summary>
        /// Order matters here: ProductManifestViewModel must be set before
        /// ReadFromProductDependencyDataTextFile, because GetProjectFolder reads through it, and
        /// ConflictFeatures must be filled before DisplayConflicts, because GetDisplayName searches
        /// it for category features.
        /// </summary>
        public ConflictRulesViewModel(ProductManifestViewModel productManifestViewModel, ProductManifestRules manifestRules)
        {
            this.ProductManifestViewModel = productManifestViewModel;
            ProductManifestRules = manifestRules;

            conflictFeatures = new ObservableCollection<FeaturePropertyViewModel>();
            conflictFeaturesList = new ObservableCollection<FeaturePropertyViewModel>();
            confCatInformation = new ObservableCollection<CategoryInformation>();

            DisplayConflictOptions = new ObservableCollection<string>();
            DisplayConflictGroups = new ObservableCollection<string>();

            ReadFromProductDependencyDataTextFile();

            // for backward compatibility, If the project loaded is existing additional option converted product then the dependency identities
            // may have empty feature name components in between features, which are collapsed and prefixed with the product identity
            if (this.ProductManifestViewModel.ProjectModel.IsExistingAdditionalOptionConversion)
            {
                // Rewrites the identities inside manifestRules.Conflicts in place, before those
                // conflict objects are copied into Conflict below.
                ModifyIdentity(manifestRules.Conflicts);
            }

            if (manifestRules != null)
            {
                DisplayConflictGroups.Clear();
                foreach (ProductManifestConflict manifestConflict in manifestRules.Conflicts)
                {
                    Conflict.Add(manifestConflict);
                }
            }

            DisplayConflicts();
        }

        /// <summary>
        /// Repairs reference identities from converted projects. Feature identities are reduced to
        /// their part after the product identity; each reference first has ".." replaced by "." and
        /// is then prefixed back if it matches. Example with product "P" and feature "P.A.B": the
        /// list holds "A.B"; reference "A..B" becomes "A.B", matches, and ends as "P.A.B". A
        /// reference that matches nothing keeps its collapsed form without a prefix.
        /// </summary>
        private void ModifyIdentity(List<ProductManifestConflict> conflicts)
        {
            List<string> identityFeatures = ProductManifestViewModel.FeaturesViewModel.Features.Select(x => x.Identity).ToList();
            // Replace removes every occurrence of the product identity plus dot, not just a
            // leading one.
            identityFeatures = identityFeatures.Select(x => x.Replace(this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + ".", string.Empty)).ToList();
            foreach (ProductManifestConflict pmConflict in conflicts)
            {
                foreach (ProductManifestFeatureReference pmfr in pmConflict.FeaturesReferencies)
                {
                    pmfr.Identity = pmfr.Identity.Replace("..", ".");
                    if (identityFeatures.Contains(pmfr.Identity))
                    {
                        pmfr.Identity = this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + "." + pmfr.Identity;
                    }
                }
            }
        }

        /// <summary>
        /// Get the name corresponding to id from this ViewModel
        /// </summary>
        /// <param name="ftrId"></param>
        /// <returns></returns>
        public string GetDisplayName(string ftrId)
        {
            foreach (FeaturePropertyViewModel ftr in ProductManifestViewModel.FeaturesViewModel.Features)
            {
                if (ftr.Identity == ftrId)
                {
                    return ftr.DisplayName.ToString();
                }
            }

            // Search in Conflict features
            foreach (FeaturePropertyViewModel ftr in ConflictFeatures)
            {
                if (ftr.Identity == ftrId)
                {
                    return ftr.DisplayName.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Reverse of GetDisplayName and the only way staged option names become identities. The
        /// first loop compares trimmed names, the second exact names. If two features share a
        /// display name, the first one found supplies the identity, so such options cannot be told
        /// apart here. Returns null when no name matches.
        /// </summary>
        private string GetIdentity(string ftrDisplayName)
        {
            foreach (FeaturePropertyViewModel ftr in ProductManifestViewModel.FeaturesViewModel.Features)
            {
                if (ftr.DisplayName.Trim() == ftrDisplayName.Trim())
                {
                    return ftr.Identity.ToString();
                }
            }

            // Search in Conflict features
            foreach (FeaturePropertyViewModel ftr in ConflictFeatures)
            {
                if (ftrDisplayName == ftr.DisplayName)
                {
                    return ftr.Identity;
                }
            }

            return null;
        }

        /// <summary>
        /// Display existing conflicts
        /// </summary>
        public void DisplayConflicts()
        {
            // Rebuilds every group string from scratch, one per conflict group, so the two lists
            // keep their indexes aligned. An identity that no longer resolves adds null, which
            // concatenates as empty text, so that entry shows only as "; ".
            DisplayConflictGroups.Clear();
            string groupText = string.Empty;
            foreach (ProductManifestConflict conf in Conflict)
            {
                groupText = "";
                // A conflict with no references still adds an empty string, so the entry count
                // always equals Conflict.Count.
                if (conf.FeaturesReferencies.Count > 0)
                {
                    foreach (ProductManifestFeatureReference ftrRef in conf.FeaturesReferencies)
                    {
                        groupText = groupText + GetDisplayName(ftrRef.Identity) + "; ";
                    }
                }
                DisplayConflictGroups.Add(groupText);
                RaisePropertyChanged("DisplayConflictGroups");
            }
        }

        /// <summary>
        /// Keeps in each conflict only references whose identity is still in ConflictFeatures, then
        /// deletes conflicts left with fewer than two references. Example: {A,B,C} with only A and
        /// B available becomes {A,B}; with only A available it becomes {A} and is removed.
        /// DisplayConflictGroups is not rebuilt here, so DisplayConflicts has to run before the
        /// indexes line up again.
        /// </summary>
        public void UpdateConflictFeatures()
        {
            List<string> features = new List<string>();
            features = ConflictFeatures.Select(x => x.Identity).ToList();
            foreach (ProductManifestConflict pmce in Conflict)
            {
                // ToList takes a snapshot first, because removing from the list being enumerated
                // would throw InvalidOperationException.
                foreach (ProductManifestFeatureReference fref in pmce.FeaturesReferencies.Where(x => !features.Contains(x.Identity)).ToList())
                {
                    pmce.FeaturesReferencies.Remove(fref);
                }
            }
            foreach (ProductManifestConflict pmConflict in Conflict.Where(x => x.FeaturesReferencies.Count == 0 || x.FeaturesReferencies.Count == 1).ToList())
            {
                Conflict.Remove(pmConflict);
            }
        }

        /// <summary>
        /// Strips every reference listed in obsoleteFeatures, drops conflicts left with zero or one
        /// reference, and unstages options whose names no longer resolve through GetIdentity. It
        /// then clears obsoleteFeatures, so a second call without a new GetObsoleteFeatures only
        /// does the last two steps.
        /// </summary>
        public void UpdateConflicts()
        {
            foreach (ProductManifestConflict pmce in Conflict)
            {
                pmce.FeaturesReferencies.RemoveAll(x => obsoleteFeatures.Contains(x.Identity));
            }

            foreach (ProductManifestConflict pmConflict in Conflict.Where(x => x.FeaturesReferencies.Count == 0 || x.FeaturesReferencies.Count == 1).ToList())
            {
                Conflict.Remove(pmConflict);
            }
            foreach (string item in DisplayConflictOptions.Where(x => GetIdentity(x) == null).ToList())
            {
                DisplayConflictOptions.Remove(item);
            }
            obsoleteFeatures.Clear();
        }

        /// <summary>
        /// Reads the identities through the parent view model's ConflictRulesViewModel. It appends
        /// without clearing, so repeated calls can add duplicates; UpdateObsoleteFeatures'
        /// RemoveAll removes every copy of a match.
        /// </summary>
        public void GetObsoleteFeatures()
        {
            foreach (FeaturePropertyViewModel ftr in productManifestViewModel.ConflictRulesViewModel.ConflictFeatures)
            {
                obsoleteFeatures.Add(ftr.Identity);
            }
        }

        /// <summary>
        /// Removes every identity that still appears among the dependency-rules features, leaving
        /// only the identities that are no longer available.
        /// </summary>
        public void UpdateObsoleteFeatures()
        {
            foreach (FeaturePropertyViewModel ftr in productManifestViewModel.DependencyRulesViewModel.DepenedencyFeatures)
            {
                obsoleteFeatures.RemoveAll(x => x.Equals(ftr.Identity));
            }
        }

        /// <summary>
        /// Looks for data.txt in the project folder. When it exists, the value of the
        /// dependent_products line is split on ';' into manifest paths relative to the project
        /// folder, each manifest is parsed, and its features and categories are gathered; the
        /// project's own features are then copied in ahead of them. Without the file, only copies
        /// of the project's features are loaded.
        /// </summary>
        public void ReadFromProductDependencyDataTextFile()
        {
            string filePath = Path.Combine(GetProjectFolder, "data.txt");

            if (File.Exists(filePath))
            {
                List<FeaturePropertyViewModel> categoryFeatures = new List<FeaturePropertyViewModel>();

                String line;
                string catlist = string.Empty;
                try
                {
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // Every line is scanned and a later matching line overwrites catlist, so
                        // the last dependent_products entry wins.
                        while ((line = sr.ReadLine()) != null)
                        {
                            line = line.Trim();
                            if (line.Contains("dependent_products ="))
                            {
                                // A split limited to two parts keeps any further '=' inside the
                                // value. Example: the line dependent_products = "a.xml"; "b.xml";
                                // gives the value "a.xml"; "b.xml"; with a leading space.
                                catlist = line.Split(new char[] { '=' }, 2)[1];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // If File is accessed when upgrade or converting is in process
                }

                // Continuing the example, the parts are the two quoted names and a trailing empty
                // string; the empty part is skipped and the others lose their spaces and quotes.
                // An empty catlist yields a single empty part, so no manifest is read.
                string[] categories = catlist.Split(new char[] { ';' });
                confCatInformation = new ObservableCollection<CategoryInformation>();
                foreach (string cat in categories)
                {
                    // skip this loop iteration for blank string obtained due split operation
                    if (string.IsNullOrEmpty(cat)) continue;

                    string pcat = cat.Trim(new char[] { ' ', '"' });
                    // Path.Combine returns pcat itself when it is already a rooted path.
                    string catPath = Path.Combine(GetProjectFolder, pcat);

                    if (File.Exists(catPath))
                    {
                        ProductManifestReader categoryPMReader = null;
                        try
                        {
                            categoryPMReader = ProductManifestReader.ProductManifestFileReader(catPath);
                        }
                        catch (OptionManagerException pmre)
                        {
                            MessageBox.Show("Problem in reading product manifest file. \n\n " + pmre.Message, "Product Manifest Parse Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            // This returns from the whole method, so ConflictFeatures,
                            // ConflictFeaturesList and the visibility flags are not reset.
                            // confCatInformation keeps the categories added before the failing
                            // file. During construction this leaves ConflictFeatures empty.
                            return;
                        }
                        foreach (FeatureInformation ftrInfo in categoryPMReader.FeaturesInfo)
                        {
                            FeaturePropertyViewModel vm = new FeaturePropertyViewModel();
                            vm.DisplayName = ftrInfo.Name;
                            vm.Identity = ftrInfo.Id;
                            categoryFeatures.Add(vm);
                        }
                        foreach (CategoryInformation cateInfo in categoryPMReader.CategoriesInfo)
                        {
                            confCatInformation.Add(cateInfo);
                        }
                    }
                }
                // Needed because confCatInformation was replaced through the field rather than the
                // ConfCatInformation setter.
                RaisePropertyChanged("ConfCatInformation");

                // Set Features based on selection
                ConflictFeatures.Clear();
                ConflictFeaturesList.Clear();
                // With categories, the tree view is shown and the list box hidden; otherwise the
                // reverse.
                if (ConfCatInformation.Count > 0)
                {
                    IsTreeViewVisible = true;
                    IsListBoxVisible = false;
                    RaisePropertyChanged("IsTreeViewVisible");
                    RaisePropertyChanged("IsListBoxVisible");
                }
                else
                {
                    IsTreeViewVisible = false;
                    IsListBoxVisible = true;
                    RaisePropertyChanged("IsTreeViewVisible");
                    RaisePropertyChanged("IsListBoxVisible");
                }
                // Category features are added only when the project has at least one feature of
                // its own.
                if (this.ProductManifestViewModel.FeaturesViewModel.Features.Count > 0)
                {
                    foreach (FeaturePropertyViewModel ftr in ProductManifestViewModel.FeaturesViewModel.Features)
                    {
                        FeaturePropertyViewModel ftrvm = new FeaturePropertyViewModel();
                        ftrvm.Identity = ftr.Identity;
                        ftrvm.DisplayName = ftr.DisplayName;
                        // Fresh copies are added, so the FeaturesViewModel instances are never
                        // changed through these lists; each copy is shared by both lists.
                        ConflictFeatures.Add(ftrvm);
                        ConflictFeaturesList.Add(ftrvm);
                    }
                    foreach (FeaturePropertyViewModel vm in categoryFeatures)
                    {
                        ConflictFeatures.Add(vm);
                    }
                }
            }
            else
            {
                // No categories
                ConflictFeatures.Clear();
                // In this branch ConflictFeaturesList is left as it was.
                ConfCatInformation.Clear();

                // Set Features based on selection
                if (ConfCatInformation.Count > 0)
                {
                    IsTreeViewVisible = true;
                    IsListBoxVisible = false;
                    RaisePropertyChanged("IsTreeViewVisible");
                    RaisePropertyChanged("IsListBoxVisible");
                }
                else
                {
                    IsTreeViewVisible = false;
                    IsListBoxVisible = true;
                    RaisePropertyChanged("IsTreeViewVisible");
                    RaisePropertyChanged("IsListBoxVisible");
                }

                // Enumerating a Stack yields the last pushed item first, and Insert(0) reverses
                // again, so the project order is kept ahead of any existing items. Example: A,B,C
                // push and enumerate as C,B,A, and the inserts give [C], [B,C], [A,B,C].
                Stack<FeaturePropertyViewModel> featureStack = new Stack<FeaturePropertyViewModel>();
                foreach (FeaturePropertyViewModel ftr in ProductManifestViewModel.FeaturesViewModel.Features)
                {
                    FeaturePropertyViewModel ftrvm = new FeaturePropertyViewModel();
                    ftrvm.Identity = ftr.Identity;
                    ftrvm.DisplayName = ftr.DisplayName;
                    featureStack.Push(ftrvm);
                }
                foreach (var item in featureStack)
                {
                    ConflictFeatures.Insert(0, item);
                }
            }
        }
        #endregion

        #region Command Implementation
        public ICommand AddFeatureCommand
        {
            get
            {
                return addFeatureCommand ?? (addFeatureCommand = new RelayCommand(param => OnAddFeature(),
                                                                                    param => CanAddFeature()));
            }
        }

        /// <summary>
        /// Stages SelectedFeatureItem only by its display name; the identity is looked up again by
        /// name in AddConflictGroup. SelectedFeatureItems is not read here, so a multi-selection
        /// alone enables the command but stages nothing.
        /// </summary>
        private void OnAddFeature()
        {
            // Check if there is already invalid refernce selected
            foreach (string fr in DisplayConflictOptions)
            {
                // Duplicates are detected by display name, so two features with the same name
                // cannot both be staged.
                if (fr == selectedFeatureItem?.DisplayName)
                {
                    string errorMsg = "Option already added in the selection.";
                    ViewService.Instance().ErrorMessageDialog(errorMsg);
                    return;
                }
            }

            // An item whose Identity is the literal "Group" is ignored.
            if (SelectedFeatureItem?.Identity == "Group")
            {
                return;
            }

            if (SelectedFeatureItem != null)
            {
                // Create reference
                FeatureReferenceViewModel fRef = new FeatureReferenceViewModel(SelectedFeatureItem.DisplayName, SelectedFeatureItem.Identity, null);

                // Add flattened reference to selected collection
                DisplayConflictOptions.Add(fRef.Name);
                RaisePropertyChanged("DisplayConflictOptions");
            }
        }

        private bool CanAddFeature()
        {
            return (SelectedFeatureItem != null || (SelectedFeatureItems != null && SelectedFeatureItems.Count > 0));
        }

        public ICommand RemoveFeatureCommand
        {
            get
            {
                return removeFeatureCommand ?? (removeFeatureCommand = new RelayCommand(param => OnRemoveFeature(),
                                                                                    param => CanRemoveFeature()));
            }
        }

        /// <summary>
        /// The selection is copied with ToList, so the loop does not break if the bound selection
        /// changes while options leave DisplayConflictOptions. Remove takes out only the first
        /// equal string.
        /// </summary>
        private void OnRemoveFeature()
        {
            if (SelectedConflictOptionItems != null && SelectedConflictOptionItems.Count > 0)
            {
                // Iterate over all selected featue references and corresponding nested references and remove them
                foreach (string selItem in SelectedConflictOptionItems.ToList())
                {
                    if (DisplayConflictOptions.Contains(selItem))
                    {
                        DisplayConflictOptions.Remove(selItem);
                        RaisePropertyChanged("DisplayConflictOptions");
                    }
                }
            }
        }

        private bool CanRemoveFeature()
        {
            // Always enabled; with an empty selection OnRemoveFeature does nothing.
            return true;
        }

        public ICommand AddConflictGroupCommand
        {
            get
            {
                return addConflictGroupCommand ?? (addConflictGroupCommand = new RelayCommand(param => OnAddConflictGroup(),
                                                                                    param => CanAddConflictGroup()));
            }
        }
        /// <summary>
        /// Repeats the two-option check because this method is public and can be called without the
        /// command's CanExecute. DisplayConflicts and SetDirty run even when AddConflictGroup
        /// refuses the group.
        /// </summary>
        public void OnAddConflictGroup()
        {
            if (DisplayConflictOptions.Count < 2)
            {
                string errorMsg = "Conflicting option should be a group. Please select more than one conflicting option.";
                ViewService.Instance().ErrorMessageDialog(errorMsg);
                return;
            }
            AddConflictGroup();
            DisplayConflicts();
            SetDirty();
        }
        private bool CanAddConflictGroup()
        {
            return (DisplayConflictOptions.Count >= 2);
        }

        public ICommand RemoveConflictGroupCommand
        {
            get
            {
                return removeConflictGroupCommand ?? (removeConflictGroupCommand = new RelayCommand(param => OnRemoveConflictGroup(),
                                                                                    param => CanRemoveConflictGroup()));
            }
        }

        /// <summary>
        /// Removes at the same index from Conflict and DisplayConflictGroups, relying on the two
        /// lists staying aligned. With no selection and no groups it returns silently.
        /// </summary>
        private void OnRemoveConflictGroup()
        {
            if (SelectedConflictGroupItem != null)
            {
                Conflict.RemoveAt(selectedConflictGroupItemIndex);
                DisplayConflictGroups.RemoveAt(selectedConflictGroupItemIndex);
                RaisePropertyChanged("DisplayConflictGroups");
                SetDirty();
            }
            else
            {
                if (DisplayConflictGroups.Count > 0)
                {
                    string errorMsg = "Please select the group to remove.";
                    ViewService.Instance().ErrorMessageDialog(errorMsg);
                    return;
                }
            }
        }

        private bool CanRemoveConflictGroup()
        {
            return (SelectedConflictGroupItem != null);
        }

        /// <summary>
        /// Resolves staged names to identities (an unresolved name gives a null identity). The
        /// group is refused when it equals, as a set, any dependency or existing conflict. On
        /// success it is appended and the staged options are cleared. On refusal they stay staged,
        /// which OnEditConflictGroup checks.
        /// </summary>
        public void AddConflictGroup()
        {
            if (DisplayConflictOptions.Count > 0)
            {
                ProductManifestConflict ProductManifestConflictData = new ProductManifestConflict();

                List<ProductManifestFeatureReference> PMFeatureReferencesList = new List<ProductManifestFeatureReference>();

                foreach (string option in DisplayConflictOptions)
                {
                    ProductManifestFeatureReference fRef = new ProductManifestFeatureReference();
                    fRef.Identity = GetIdentity(option);
                    PMFeatureReferencesList.Add(fRef);
                }
                ProductManifestConflictData.FeaturesReferencies = PMFeatureReferencesList;

                bool isConflictSame = false;

                // Need to check if the conflict is same or it includes exisitng conditions
                List<string> selectedOptions = new List<string>();
                List<string> newConflictIds = PMFeatureReferencesList.Select(x => x.Identity).ToList();
                foreach (ProductManifestDependency cmp in productManifestViewModel.DependencyRulesViewModel.Dependencies)
                {
                    // A dependency's set is its referenced features plus its own Id. Example:
                    // dependency X on Y gives {X,Y}; a new conflict {Y,X} has an empty symmetric
                    // difference and is refused. Except works on distinct values, so {A,A,B} also
                    // counts as equal to {A,B}.
                    List<string> dependencyIds = cmp.AllFeaturesReferencies.Select(x => x.Identity).ToList();
                    dependencyIds.Add(cmp.Id);
                    if (!dependencyIds.Except(newConflictIds).Union(newConflictIds.Except(dependencyIds)).Any())
                    {
                        string errorMsg = "Same group exists in dependency";
                        ViewService.Instance().ErrorMessageDialog(errorMsg);
                        return;
                    }
                }
                foreach (ProductManifestConflict conf in Conflict)
                {
                    selectedOptions = conf.FeaturesReferencies.Select(x => x.Identity).ToList();
                    // Same set comparison against each existing conflict; the loop stops at the
                    // first equal one.
                    isConflictSame = !selectedOptions.Except(newConflictIds).Union(newConflictIds.Except(selectedOptions)).Any();

                    if (isConflictSame == true)
                    {
                        break;
                    }
                }

                if (isConflictSame == true)
                {
                    string error = "Same combination of conflict group exists. Please remove or edit the existing configuration if you need to reconfigure.";
                    ViewService.Instance().ErrorMessageDialog(error);
                    return;
                }

                // Appending at the end keeps earlier indexes valid, which lets OnEditConflictGroup
                // still use the selected group index after this call.
                Conflict.Add(ProductManifestConflictData);
                DisplayConflictOptions.Clear();
            }
        }

        public ICommand EditConflictGroupCommand
        {
            get
            {
                return editConflictGroupCommand ?? (editConflictGroupCommand = new RelayCommand(param => OnEditConflictGroup(),
                                                                                    param => CanEditConflictGroup()));
            }
        }

        /// <summary>
        /// Staged options are first committed as their own group; only if that succeeds is the
        /// selected group moved back into staging for editing. The group is removed from Conflict
        /// by index but from DisplayConflictGroups by string, which removes the first equal entry;
        /// DisplayConflicts then rebuilds the list, so alignment is restored either way.
        /// </summary>
        private void OnEditConflictGroup()
        {
            if (DisplayConflictOptions.Count > 0)
            {
                AddConflictGroup();
                // A refused group stays staged, and the selected group is not loaded over it.
                if (DisplayConflictOptions.Count > 0)
                {
                    return;
                }
            }

            if (SelectedConflictGroupItem != null)
            {
                DisplayConflictOptions.Clear();
                foreach (ProductManifestFeatureReference fp in Conflict[SelectedConflictGroupItemIndex].FeaturesReferencies)
                {
                    // An identity that no longer resolves stages a null entry.
                    DisplayConflictOptions.Add(GetDisplayName(fp.Identity));
                }
                Conflict.RemoveAt(selectedConflictGroupItemIndex);
                DisplayConflictGroups.Remove(SelectedConflictGroupItem);
                DisplayConflicts();
                RaisePropertyChanged("DisplayConflictGroups");
                SetDirty();
            }
            else
            {
                if (DisplayConflictGroups.Count > 0)
                {
                    string errorMsg = "Please select the group to edit.";
                    ViewService.Instance().ErrorMessageDialog(errorMsg);
                    return;
                }
            }
        }
        private bool CanEditConflictGroup()
        {
            if ((SelectedConflictGroupItem != null))
            {
                return true;
            }
            return false;
        }

        #endregion Command Implementation

        #region Public Properties


        public ProductManifestRules ProductManifestRules
        {
            get
            {
                return productManifestRules;
            }
            set
            {
                productManifestRules = value;
                RaisePropertyChanged("ProductManifestRules");
            }
        }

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

        public ObservableCollection<CategoryInformation> ConfCatInformation
        {
            get
            {
                return confCatInformation;
            }
            set
            {
                confCatInformation = value;
                RaisePropertyChanged("ConfCatInformation");
            }
        }

        public ObservableCollection<string> DisplayConflictOptions
        {
            get
            {
                return displayConflictOptions;
            }
            set
            {
                displayConflictOptions = value;
                RaisePropertyChanged("DisplayConflictOptions");
            }
        }

        public ObservableCollection<string> DisplayConflictGroups
        {
            get
            {
                return displayConflictGroups;
            }
            set
            {
                displayConflictGroups = value;
                RaisePropertyChanged("DisplayConflictGroups");
            }
        }

        public ManifestViewModelBase SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public FeaturePropertyViewModel SelectedFeatureItem
        {
            get
            {
                return selectedFeatureItem;
            }
            set
            {
                selectedFeatureItem = value;
                RaisePropertyChanged("SelectedFeatureItem");
            }
        }

        public ObservableCollection<FeaturePropertyViewModel> SelectedFeatureItems
        {
            get
            {
                return selectedFeatureItems;
            }
            set
            {
                selectedFeatureItems = value;
                RaisePropertyChanged("SelectedFeatureItems");
            }
        }

        /// <summary>
        /// Raises the notification only when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<string> SelectedConflictOptionItems
        {
            get { return selectedConflictOptionItems; }
            set
            {
                if (value != selectedConflictOptionItems)
                {
                    selectedConflictOptionItems = value;
                    RaisePropertyChanged("SelectedConflictOptionItems");
                }
            }
        }

        public string SelectedConflictOptionItem
        {
            get
            {
                return selectedConflictOptionItem;
            }
            set
            {
                selectedConflictOptionItem = value;
                RaisePropertyChanged("SelectedConflictOptionItem");
            }
        }

        /// <summary>
        /// Used as the position in both Conflict and DisplayConflictGroups, so it must point at the
        /// same entry as SelectedConflictGroupItem.
        /// </summary>
        public int SelectedConflictGroupItemIndex
        {
            get
            {
                return selectedConflictGroupItemIndex;
            }
            set
            {
                selectedConflictGroupItemIndex = value;
                RaisePropertyChanged("SelectedConflictGroupItemIndex");
            }
        }

        public string SelectedConflictGroupItem
        {
            get
            {
                return selectedConflictGroupItem;
            }
            set
            {
                selectedConflictGroupItem = value;
                RaisePropertyChanged("SelectedConflictGroupItem");
            }
        }

        public bool IsTreeViewVisible
        {
            get
            {
                return isTreeViewVisible;
            }
            set
            {
                isTreeViewVisible = value;
                RaisePropertyChanged("IsTreeViewVisible");
            }
        }

        public bool IsListBoxVisible
        {
            get
            {
                return isListBoxVisible;
            }
            set
            {
                isListBoxVisible = value;
                RaisePropertyChanged("IsListBoxVisible");
            }
        }

        /// <summary>
        /// ReadFromProductDependencyDataTextFile clears and refills this collection in place, so
        /// bound views keep the same instance.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> ConflictFeatures
        {
            get
            {
                return conflictFeatures;
            }
            set
            {
                conflictFeatures = value;
                RaisePropertyChanged("ConflictFeatures");
            }
        }

        public ObservableCollection<FeaturePropertyViewModel> ConflictFeaturesList
        {
            get
            {
                return conflictFeaturesList;
            }
            set
            {
                conflictFeaturesList = value;
                RaisePropertyChanged("ConflictFeaturesList");
            }
        }

        /// <summary>
        /// Reads through ProductManifestViewModel, so it throws NullReferenceException if that has
        /// not been set.
        /// </summary>
        public string GetProjectFolder { get => this.ProductManifestViewModel.ProjectFolder; }

        #endregion

    }
}

/*
 * Edits the dependency rules of a product manifest for a WPF view: each rule ties a source feature
 * Id to a list of AllFeaturesReferencies, joined by AND in its text form, and a list of
 * AnyFeaturesReferencies, joined by OR. The constructor first loads any extra product manifests
 * named in the project's data.txt. It then copies the manifest's existing rules into Dependencies
 * and renders each one as a text line in DisplayDependencyGroups at the same index. Commands
 * collect display names in the AND and OR staging lists, turn them into a
 * ProductManifestDependency when a group is added, and move a stored rule back into the staging
 * lists for editing. Display names and identities are mapped both ways by searching the project's
 * features first and DepenedencyFeatures second. When the feature set changes,
 * UpdateDependencyFeatures, or GetObsoleteFeatures, UpdateObsoleteFeatures and UpdateDependencies
 * in that order, prune rules that point at features that are gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;
using OptionManager;
using System.ComponentModel;
using System.Timers;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// View model behind the dependency-rules editor; it keeps Dependencies and
    /// DisplayDependencyGroups index-aligned, and the remove and edit commands rely on that
    /// alignment through SelectedDependencyGroupItemIndex.
    /// </summary>
    public class DependencyRulesViewModel : ObservableObject
    {
        /// <summary>
        /// Options read from the manifests listed in data.txt, keyed by feature Id; it is created
        /// only when data.txt exists, and on a duplicate Id the first manifest read wins.
        /// </summary>
        public Dictionary<string, FeaturePropertyViewModel> DependendProductsOptions;
        public ObservableCollection<string> depGroupsCollection = new ObservableCollection<string>();
        private RelayCommand addAndDependencyFeatureCommand;
        private RelayCommand removeAndDependencyFeatureCommand;
        private RelayCommand addOrDependencyFeatureCommand;
        private RelayCommand removeOrDependencyFeatureCommand;
        private RelayCommand addDependencyGroupCommand;
        private RelayCommand removeDependencyGroupCommand;
        private RelayCommand editDependencyGroupCommand;
        private ProductManifestRules productManifestRules;
        private ProductManifestViewModel productManifestViewModel;
        /// <summary>
        /// Stored rules; the constructor fills it with the same ProductManifestDependency objects
        /// held by the ProductManifestRules passed in, so changes to those objects' reference lists
        /// show up in both places, while adding or removing entries here does not touch the rules'
        /// own list.
        /// </summary>
        private ObservableCollection<ProductManifestDependency> dependencies = new ObservableCollection<ProductManifestDependency>();
        /// <summary>
        /// One text line per entry of Dependencies, in the same order, rebuilt by
        /// DisplayDependencies.
        /// </summary>
        private ObservableCollection<string> displayDependencyGroups;
        /// <summary>
        /// Staging list of display names for the AND part of the next group; AddDependencyGroup
        /// maps each name back to an identity with GetIdentity.
        /// </summary>
        private ObservableCollection<string> displayAndDependencyOptions;
        private ObservableCollection<string> displayOrDependencyOptions;
        /// <summary>
        /// Names the user has picked in the AND staging list; the remove command reads a snapshot
        /// of it.
        /// </summary>
        private ObservableCollection<string> selectedAndDependencyOptionItems = new ObservableCollection<string>();
        private ObservableCollection<string> selectedOrDependencyOptionItems = new ObservableCollection<string>();
        /// <summary>
        /// Raw categories from the external manifests, kept in read order, including categories
        /// without groups.
        /// </summary>
        private ObservableCollection<CategoryInformation> depCatInformation;
        /// <summary>
        /// Tree nodes built from the external manifests' categories; only categories that have at
        /// least one group get a node.
        /// </summary>
        private ObservableCollection<CategoryInfo> depCategoryInfo;
        /// <summary>
        /// Every option offered as a dependency target: the project's features followed by the
        /// external manifests' options. GetDisplayName and GetIdentity fall back to it.
        /// </summary>
        private ObservableCollection<FeaturePropertyViewModel> depenedencyFeatures;
        /// <summary>
        /// Copies of the project's own features only, without the external options.
        /// </summary>
        private ObservableCollection<FeaturePropertyViewModel> dependencyFeaturesList;
        private FeaturePropertyViewModel selectedFeatureItem;
        private ObservableCollection<FeaturePropertyViewModel> selectedFeatureItems;
        private string selectedDependencyGroupItem;
        /// <summary>
        /// Position of the selected rule, used as an index into both Dependencies and
        /// DisplayDependencyGroups.
        /// </summary>
        private int selectedDependencyGroupItemIndex;
        /// <summary>
        /// Feature the next dependency group is created for; its Identity becomes the rule's Id.
        /// </summary>
        private FeaturePropertyViewModel sourceOption;
        private bool isTreeViewVisible = true;
        private bool isListBoxVisible = true;
        /// <summary>
        /// Identities collected by GetObsoleteFeatures and narrowed by UpdateObsoleteFeatures;
        /// UpdateDependencies consumes and clears it.
        /// </summary>
        private List<string> obsoleteFeatures = new List<string>();

        /// <summary>
        /// Setting ProductManifestViewModel first matters: every lookup below, including
        /// GetProjectFolder, goes through it.
        /// </summary>
        public DependencyRulesViewModel(ProductManifestViewModel productManifestViewModel, ProductManifestRules manifestRules)
        {
            this.ProductManifestViewModel = productManifestViewModel;
            ProductManifestRules = manifestRules;
            depenedencyFeatures = new ObservableCollection<FeaturePropertyViewModel>();
            dependencyFeaturesList = new ObservableCollection<FeaturePropertyViewModel>();
            depCatInformation = new ObservableCollection<CategoryInformation>();
            depCategoryInfo = new ObservableCollection<CategoryInfo>();
            DisplayDependencyGroups = new ObservableCollection<string>();
            DisplayAndDependencyOptions = new ObservableCollection<string>();
            DisplayOrDependencyOptions = new ObservableCollection<string>();
            depGroupsCollection = new ObservableCollection<string>();
            // Runs before the rules are copied so that DepenedencyFeatures is filled when
            // DisplayDependencies resolves names, including names of options from external
            // manifests.
            ReadFromProductDependencyDataTextFile();
            // Identity rewriting runs only for a conversion of an existing additional option, and
            // it edits the rule objects in place before they are copied into dependencies.
            if (manifestRules != null && this.ProductManifestViewModel.ProjectModel.IsExistingAdditionalOptionConversion)
            {
                ModifyIdentity(manifestRules.Dependencies);
            }
            // A null rules object leaves Dependencies and DisplayDependencyGroups empty.
            if (manifestRules != null)
            {
                foreach (var dependency in manifestRules.Dependencies)
                {
                    this.dependencies.Add(dependency);
                }
                DisplayDependencies();
            }
        }

        /// <summary>
        /// Rewrites rule Ids and reference identities so that ids naming a project feature without
        /// its product prefix get the prefix. featuresAll holds the project's feature identities
        /// with every "&lt;product identity&gt;." substring removed; for product "P" and feature
        /// "P.A" it holds "A". A rule Id "A" then becomes "P.A", and an Id such as "X.B" that
        /// matches no stripped feature is left as it is.
        /// </summary>
        private void ModifyIdentity(List<ProductManifestDependency> dependencies)
        {
            var featuresAll = this.ProductManifestViewModel.FeaturesViewModel.Features.Select(x => x.Identity).ToList();
            // String.Replace removes the product prefix wherever it occurs in the identity, not
            // only at the start.
            featuresAll = featuresAll.Select(x => x.Replace(this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + ".", string.Empty)).ToList();

            foreach (var dep in dependencies)
            {
                // Doubled dots are collapsed first, so "A..B" is compared as "A.B".
                dep.Id = dep.Id.Replace("..", ".");
                if (featuresAll.Contains(dep.Id))
                {
                    dep.Id = this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + "." + dep.Id;

                }
                // References from the AND and OR lists get the same collapse-then-prefix treatment
                // as the rule Id.
                foreach (var andDep in dep.AllFeaturesReferencies)
                {
                    andDep.Identity = andDep.Identity.Replace("..", ".");
                    if (featuresAll.Contains(andDep.Identity))
                    {
                        andDep.Identity = this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + "." + andDep.Identity;

                    }
                }
                foreach (var orDep in dep.AnyFeaturesReferencies)
                {
                    orDep.Identity = orDep.Identity.Replace("..", ".");
                    if (featuresAll.Contains(orDep.Identity))
                    {
                        orDep.Identity = this.ProductManifestViewModel.ProjectModel.ProductManifest.Product.Identity + "." + orDep.Identity;
                    }
                }
            }
        }

        /// <summary>
        /// Flags the project as changed through the shared IsDirtyTracker singleton; every command
        /// that changes Dependencies calls it.
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        /// <summary>
        /// Rebuilds the text lines from Dependencies, one line per rule in the same order, which
        /// keeps the index alignment that removal and editing depend on. For source S with AND refs
        /// B, C and OR refs D, E the line is "S [DEPENDS ON] B [AND] C [AND] (D [OR] E)". With no
        /// AND refs the parentheses are left out: "S [DEPENDS ON] D [OR] E".
        /// </summary>
        public void DisplayDependencies()
        {
            DisplayDependencyGroups.Clear();
            foreach (var item in Dependencies)
            {
                // A name GetDisplayName cannot resolve comes back null, and concatenating null in
                // C# adds nothing, so the line shows an empty spot.
                string str = GetDisplayName(item.Id) + " [DEPENDS ON] ";

                if (item.AllFeaturesReferencies.Count > 0)
                {
                    bool isFirstFeature = true;
                    foreach (var andFtr in item.AllFeaturesReferencies)
                    {
                        if (isFirstFeature == false)
                        {
                            str += " [AND] ";
                        }

                        isFirstFeature = false;

                        str += GetDisplayName(andFtr.Identity);
                    }
                }

                if (item.AnyFeaturesReferencies.Count > 0)
                {
                    bool isFirstFeature = true;
                    // The OR group is joined to the AND part with " [AND] (" only when AND refs
                    // exist, and the matching ")" is added after the loop under the same
                    // condition.
                    if (item.AllFeaturesReferencies.Count > 0)
                    {
                        str += " [AND] (";
                    }

                    foreach (var orFtr in item.AnyFeaturesReferencies)
                    {
                        if (isFirstFeature == false)
                        {
                            str += " [OR] ";
                        }

                        isFirstFeature = false;

                        str += GetDisplayName(orFtr.Identity);
                    }

                    if (item.AllFeaturesReferencies.Count > 0)
                    {
                        str += ")";
                    }
                }

                if (!str.Equals(string.Empty))
                {
                    DisplayDependencyGroups.Add(str);
                    RaisePropertyChanged("DisplayDependencyGroups");
                }
            }
        }

        /// <summary>
        /// Resyncs with the project's current features: it refills DependencyFeaturesList, then
        /// removes rules whose source Id is gone, then removes references to missing identities,
        /// then removes rules left with no references, and finally redraws the lines. The feature
        /// set used here holds only the project's features, so references to options that came only
        /// from external manifests are also removed.
        /// </summary>
        public void UpdateDependencyFeatures()
        {
            List<string> features = new List<string>();
            DependencyFeaturesList.Clear();

            foreach (var ft in productManifestViewModel.FeaturesViewModel.Features)
            {
                DependencyFeaturesList.Add(ft);
            }

            features = DependencyFeaturesList.Select(x => x.Identity).ToList();

            // Each removal loop goes over a ToList snapshot because removing from a collection
            // while enumerating it directly throws InvalidOperationException.
            foreach (var dependency in Dependencies.Where(x => !features.Contains(x.Id)).ToList())
            {
                Dependencies.Remove(dependency);
            }

            foreach (var dependency in Dependencies)
            {
                foreach (var andRef in dependency.AllFeaturesReferencies.Where(x => !features.Contains(x.Identity)).ToList())
                {
                    dependency.AllFeaturesReferencies.Remove(andRef);
                }
                foreach (var orRef in dependency.AnyFeaturesReferencies.Where(x => !features.Contains(x.Identity)).ToList())
                {
                    dependency.AnyFeaturesReferencies.Remove(orRef);
                }
            }
            // A rule whose AND and OR lists both became empty through the pruning above is dropped
            // rather than kept as "S [DEPENDS ON] ".
            foreach (var dependency in Dependencies.Where(x => x.AllFeaturesReferencies.Count == 0 && x.AnyFeaturesReferencies.Count == 0).ToList())
            {
                dependencies.Remove(dependency);
            }

            DisplayDependencies();
        }

        /// <summary>
        /// Removes rules and references whose identities remain in obsoleteFeatures, drops rules
        /// that end up empty, removes staged names that no longer map to an identity, and clears
        /// obsoleteFeatures. It does not redraw DisplayDependencyGroups; DisplayDependencies has to
        /// be called afterwards to bring the lines back in line with Dependencies.
        /// </summary>
        public void UpdateDependencies()
        {
            foreach (var dependency in Dependencies.Where(x => obsoleteFeatures.Contains(x.Id)).ToList())
            {
                Dependencies.Remove(dependency);
            }

            foreach (var dependency in Dependencies)
            {
                // RemoveAll is used directly here because it filters the reference list in one
                // pass without enumerating it.
                dependency.AllFeaturesReferencies.RemoveAll(x => obsoleteFeatures.Contains(x.Identity));
                dependency.AnyFeaturesReferencies.RemoveAll(x => obsoleteFeatures.Contains(x.Identity));
            }

            foreach (var dependency in Dependencies.Where(x => x.AllFeaturesReferencies.Count == 0 && x.AnyFeaturesReferencies.Count == 0).ToList())
            {
                Dependencies.Remove(dependency);
            }

            // A staged display name whose feature has disappeared yields a null identity from
            // GetIdentity and is dropped from the staging list.
            foreach (var item in DisplayAndDependencyOptions.Where(x => GetIdentity(x) == null).ToList())
            {
                DisplayAndDependencyOptions.Remove(item);
            }

            foreach (var item in DisplayOrDependencyOptions.Where(x => GetIdentity(x) == null).ToList())
            {
                DisplayOrDependencyOptions.Remove(item);

            }
            // Clearing here means each round of pruning has to start again with
            // GetObsoleteFeatures.
            obsoleteFeatures.Clear();
        }

        /// <summary>
        /// First of three steps: records every identity currently in DepenedencyFeatures as a
        /// candidate for removal. The feature list should be rebuilt before UpdateObsoleteFeatures
        /// runs; if nothing changes in between, every candidate is removed again and
        /// UpdateDependencies prunes nothing.
        /// </summary>
        public void GetObsoleteFeatures()
        {
            // Remove all previously selected source options from dependendy list
            foreach (var ftr in productManifestViewModel.DependencyRulesViewModel.DepenedencyFeatures)
            {
                obsoleteFeatures.Add(ftr.Identity);
            }
        }

        /// <summary>
        /// Second step: takes out of obsoleteFeatures every identity still present in
        /// DepenedencyFeatures, so only identities that disappeared are left for
        /// UpdateDependencies.
        /// </summary>
        public void UpdateObsoleteFeatures()
        {
            // removed all source options which are still exist in new features selection
            foreach (var ftr in productManifestViewModel.DependencyRulesViewModel.DepenedencyFeatures)
            {
                obsoleteFeatures.RemoveAll(x => x.Equals(ftr.Identity));
            }
        }

        /// <summary>
        /// Returns the display name for a feature identity, searching the project's features first
        /// and then DepenedencyFeatures; when both hold the same identity the project feature wins,
        /// and an identity found in neither gives null.
        /// </summary>
        public string GetDisplayName(string ftrId)
        {
            foreach (var ftr in this.ProductManifestViewModel.FeaturesViewModel.Features)
            {
                if (ftr.Identity == ftrId)
                {
                    return ftr.DisplayName;
                }
            }
            foreach (var ftr in DepenedencyFeatures)
            {
                if (ftr.Identity == ftrId)
                {
                    return ftr.DisplayName;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverse of GetDisplayName, used to turn staged display names back into identities.
        /// Display names act as keys, so when two features share a name the first one found
        /// supplies the identity.
        /// </summary>
        private string GetIdentity(string ftrDisplayName)
        {
            foreach (var ftr in this.ProductManifestViewModel.FeaturesViewModel.Features)
            {
                // Project features are matched on trimmed names, so " Motor " matches "Motor".
                if (ftr.DisplayName.Trim() == ftrDisplayName.Trim())
                {
                    return ftr.Identity.ToString();
                }
            }
            // Here the match is exact, with no trimming, so a name that differs only by spaces
            // from an external option does not match.
            foreach (var ftr in DepenedencyFeatures)
            {
                if (ftrDisplayName == ftr.DisplayName)
                {
                    return ftr.Identity;
                }
            }
            return null;
        }

        #region Option Group Heirarcy

        /// <summary>
        /// Recursive method to enumerate Dependency Optgroups from Manifest file and fill the groups and features into Tree View control.
        /// </summary>
        /// <param name="grpLevelOne"></param>
        /// <returns></returns>
        private ObservableCollection<GroupInfo> FillRecursiveGroups(GroupInformation grpLevelOne)
        {
            // For a group G with features f1 and a child H whose subgroup K holds k1, the result
            // is [G{f1}, H{Groups:[K{k1}]}]: G's own features come first as an entry named after
            // G, then one entry per child.
            ObservableCollection<GroupInfo> groups = new ObservableCollection<GroupInfo>();

            // If there are features added in the Group Level 1 then fill them also.
            if (grpLevelOne.Features.Count > 0)
            {
                GroupInfo grp = new GroupInfo();
                grp.GroupName = grpLevelOne.Name;
                grp.groupFeatures = FillRecursiveGroupFeatures(grpLevelOne);

                //Add to list and then to Group
                groups.Add(grp);
            }

            foreach (var group in grpLevelOne.Groups)
            {

                GroupInfo grp = new GroupInfo();
                grp.GroupName = group.Name;

                // Each grandchild is expanded recursively and the results are flattened into one
                // list that becomes the child's Groups.
                if (group.Groups.Count > 0)
                {
                    ObservableCollection<GroupInfo> grpInfo = new ObservableCollection<GroupInfo>();
                    foreach (var item in group.Groups)
                    {
                        foreach (var subGroup in FillRecursiveGroups(item))
                        {
                            grpInfo.Add(subGroup);
                        }
                    }

                    grp.Groups = grpInfo;
                }
                if (group.Features.Count > 0)
                {
                    grp.GroupFeatures = FillRecursiveGroupFeatures(group);
                }

                //Add to list and then to Group
                groups.Add(grp);
            }
            return groups;
        }

        /// <summary>
        /// Recursive method to read Optgroup features.
        /// </summary>
        /// <param name="grpLevelOne"></param>
        /// <returns></returns>
        private ObservableCollection<GroupFeatureInfo> FillRecursiveGroupFeatures(GroupInformation grpLevelOne)
        {
            // Turns only the group's direct features into display names; child groups are not
            // visited here. Names resolve against the project features and DepenedencyFeatures as
            // they are at the moment of the call, and an id found in neither gives a null Feature.
            ObservableCollection<GroupFeatureInfo> groups = new ObservableCollection<GroupFeatureInfo>();


            foreach (var groupFeature in grpLevelOne.Features)
            {
                GroupFeatureInfo grp = new GroupFeatureInfo();
                grp.Feature = GetDisplayName(groupFeature.Id);

                groups.Add(grp);
            }

            return groups;
        }

        #endregion Option Group Heirarcy

        /// <summary>
        /// Loads the extra product manifests named in the project's data.txt into
        /// DependendProductsOptions, DepCatInformation and DepCategoryInfo. It then chooses the
        /// tree or the list box view and refills DepenedencyFeatures and DependencyFeaturesList.
        /// Without data.txt it clears the category data and offers only the project's features.
        /// </summary>
        public void ReadFromProductDependencyDataTextFile()
        {
            string filepath = Path.Combine(GetProjectFolder, "data.txt");
            if (File.Exists(filepath))
            {
                DependendProductsOptions = new Dictionary<string, FeaturePropertyViewModel>();
                string myString = string.Empty;
                try
                {
                    using (FileStream fs = File.Open(filepath, FileMode.Open, FileAccess.Read))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // Every line is read; when several lines contain the key, the last one
                        // wins.
                        while (true)
                        {
                            string line = sr.ReadLine();
                            if (line == null) break;

                            line = line.Trim();
                            if (line.Contains("dependent_products ="))
                            {
                                // Only the first '=' splits the line. For `dependent_products =
                                // "a.xml"; "b.xml"` the value is ` "a.xml"; "b.xml"`.
                                myString = line.Split(new char[] { '=' }, 2)[1];
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                // Continuing the example, splitting gives ` "a.xml"` and ` "b.xml"`; a trailing
                // ';' yields an empty entry that the loop skips. If reading failed, myString is
                // still empty and the single empty entry is skipped too.
                string[] manifestlst = myString.Split(';');

                // Fresh collections are assigned to the fields directly, so no change notification
                // is raised until after the loop.
                depCatInformation = new ObservableCollection<CategoryInformation>();
                depCategoryInfo = new ObservableCollection<CategoryInfo>();
                foreach (string manifest in manifestlst)
                {
                    if (!string.IsNullOrEmpty(manifest))
                    {
                        // Spaces and double quotes are trimmed from both ends, leaving a.xml,
                        // which is resolved against the project folder; manifests that are not on
                        // disk are skipped silently.
                        string strManifest = manifest.Trim(new char[] { ' ', '"' });
                        string manifestName = Path.Combine(GetProjectFolder, strManifest);

                        if (File.Exists(manifestName))
                        {
                            ProductManifestReader manifestReader = null;

                            try
                            {
                                manifestReader = ProductManifestReader.ProductManifestFileReader(manifestName);
                            }
                            catch (OptionManagerException e)
                            {
                                MessageBox.Show("Problem in reading product manifest file. \n\n " + e.Message, "Product Manifest Parse Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                // A parse error ends the whole method: later manifests are not
                                // read, the view flags are not updated, and DepenedencyFeatures
                                // and DependencyFeaturesList are not refilled.
                                return;
                            }
                            foreach (var ftr in manifestReader.FeaturesInfo)
                            {
                                FeaturePropertyViewModel ftrViewModel = new FeaturePropertyViewModel();
                                ftrViewModel.DisplayName = ftr.Name;
                                ftrViewModel.Identity = ftr.Id;

                                // Dictionary.Add throws ArgumentException on a duplicate key, so
                                // this catch keeps the first manifest's option for a repeated Id.
                                try
                                {
                                    // Some of the product manifest sampled has duplicate features. This try/catch prevent the exception if the feature is already read from previous manifest file.
                                    DependendProductsOptions.Add(ftrViewModel.Identity, ftrViewModel);
                                }
                                catch
                                {

                                }

                            }


                            foreach (var taxonomy in manifestReader.CategoriesInfo)
                            {
                                CategoryInfo item = new CategoryInfo();
                                item.CategoryName = taxonomy.Name;
                                item.CategoryFeaturesType = taxonomy.CategoryFeaturesType;

                                // Categories without groups get no tree node here but are still
                                // added to depCatInformation below.
                                if (taxonomy.Groups.Count() > 0)
                                {
                                    ObservableCollection<GroupInfo> groups = new ObservableCollection<GroupInfo>();

                                    foreach (var group in taxonomy.Groups)
                                    {
                                        GroupInfo grp = new GroupInfo();

                                        grp.GroupName = group.Name;

                                        if (group.Groups.Count > 0)
                                        {
                                            // A top-level group with subgroups hands itself to
                                            // FillRecursiveGroups, which returns its
                                            // direct-feature entry and its children.
                                            grp.Groups = FillRecursiveGroups(group);
                                        }
                                        if (group.Features.Count > 0)
                                        {
                                            grp.GroupFeatures = FillRecursiveGroupFeatures(group);
                                        }

                                        groups.Add(grp);

                                    }
                                    // Add Groups to the Category 
                                    item.Groups = groups;
                                    // Add Category Item Info to the Tree View Control
                                    DepCategoryInfo.Add(item);
                                }
                            }

                            foreach (var taxonomy in manifestReader.CategoriesInfo)
                            {
                                depCatInformation.Add(taxonomy);
                            }

                        }
                    }
                }
                RaisePropertyChanged("DepCatInformation");
                RaisePropertyChanged("DepCategoryInfo");

                // Both feature lists are cleared before refilling so that repeated loads do not
                // duplicate entries.
                DepenedencyFeatures.Clear();
                DependencyFeaturesList.Clear();

                // The tree is shown when any external category was read; otherwise the flat list
                // box is shown.
                if (DepCatInformation.Count > 0)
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

                // When the project has no features, both lists stay empty even if external options
                // were read.
                if (this.ProductManifestViewModel.FeaturesViewModel.Features.Count > 0)
                {
                    foreach (var feature in this.ProductManifestViewModel.FeaturesViewModel.Features)
                    {
                        FeaturePropertyViewModel featureViewModel = new FeaturePropertyViewModel();
                        featureViewModel.Identity = feature.Identity;
                        featureViewModel.DisplayName = feature.DisplayName;

                        DepenedencyFeatures.Add(featureViewModel);
                        DependencyFeaturesList.Add(featureViewModel);
                    }

                    // External options follow the project's features, which is the order
                    // GetDisplayName and GetIdentity search them in.
                    foreach (var item in DependendProductsOptions.Keys)
                    {
                        DepenedencyFeatures.Add(DependendProductsOptions[item]);
                    }

                }

            }
            else
            {
                // Without data.txt the category data is cleared, and DependendProductsOptions
                // keeps whatever it held before.
                DepCategoryInfo.Clear();
                DepCatInformation.Clear();
                DepenedencyFeatures.Clear();


                // After the clears the count is zero, so this path ends with the tree hidden and
                // the list box shown.
                if (DepCatInformation.Count > 0)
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
                // Enumerating a Stack yields the last item pushed first, so DepenedencyFeatures
                // receives the project's features in reverse order. DependencyFeaturesList is not
                // refilled on this path.
                Stack<FeaturePropertyViewModel> myStack = new Stack<FeaturePropertyViewModel>();

                foreach (var feature in this.ProductManifestViewModel.FeaturesViewModel.Features)
                {
                    FeaturePropertyViewModel featureViewModel = new FeaturePropertyViewModel();
                    featureViewModel.Identity = feature.Identity;
                    featureViewModel.DisplayName = feature.DisplayName;

                    myStack.Push(featureViewModel);
                }
                foreach (var item in myStack)
                {
                    DepenedencyFeatures.Add(item);
                }
            }
        }

        #region Dependencies payload management

        /// <summary>
        /// The command is created on first access and cached, so the view always binds to the same
        /// instance.
        /// </summary>
        public ICommand AddAndDependencyFeatureCommand
        {
            get
            {
                return addAndDependencyFeatureCommand ??
                    (addAndDependencyFeatureCommand = new RelayCommand(param => OnAddAndDependencyFeature(), param => CanAddAndDependencyFeature()));
            }
        }

        /// <summary>
        /// Adds the selected option's name to the AND staging list after checking that it is not
        /// the source option, not already staged as OR and not already staged as AND. Items whose
        /// Identity is the literal "Group" are ignored without a message.
        /// </summary>
        private void OnAddAndDependencyFeature()
        {
            try
            {
                if (SelectedFeatureItem != null && SourceOption != null)
                {
                    // Comparisons use display names, the same keys later passed to GetIdentity.
                    if (SourceOption.DisplayName == SelectedFeatureItem.DisplayName)
                    {
                        string str = "Source option and selected dependency option should not be same.";
                        ViewService.Instance().ErrorMessageDialog(str);
                        return;
                    }

                    if (DisplayOrDependencyOptions.Contains(SelectedFeatureItem.DisplayName))
                    {
                        string str = "The same option already added in OR dependency list.";
                        ViewService.Instance().ErrorMessageDialog(str);
                        return;
                    }

                    foreach (var item in DisplayAndDependencyOptions)
                    {
                        if (item == selectedFeatureItem.DisplayName)
                        {
                            string str = "Option already added in the selection.";
                            ViewService.Instance().ErrorMessageDialog(str);
                            return;
                        }
                    }

                    if (SelectedFeatureItem.Identity == "Group")
                    {
                        return;
                    }

                    if (SelectedFeatureItem != null)
                    {
                        // The string staged is the Name of a FeatureReferenceViewModel built from
                        // the selection's display name and identity.
                        FeatureReferenceViewModel featureReferenceViewModel = new FeatureReferenceViewModel(SelectedFeatureItem.DisplayName, SelectedFeatureItem.Identity, null);
                        DisplayAndDependencyOptions.Add(featureReferenceViewModel.Name);
                        RaisePropertyChanged("DisplayAndDependencyOptions");
                    }
                }

                // This check runs after the block above, so with no source option the only result
                // is this message.
                if (SourceOption == null)
                {
                    string str = "Please select source option and then add dependency option";
                    ViewService.Instance().ErrorMessageDialog(str);
                }
            }
            catch (Exception ex)
            {
                ViewService.Instance().ErrorMessageDialog("Selected dependency option is null" + ex.Message);
            }
        }

        /// <summary>
        /// Enabled when a source option is chosen and either a single item or a non-empty
        /// multi-selection exists.
        /// </summary>
        private bool CanAddAndDependencyFeature()
        {
            return ((SelectedFeatureItem != null || (SelectedFeatureItems != null && SelectedFeatureItems.Count > 0)) && SourceOption != null);
        }

        public ICommand RemoveAndDependencyFeatureCommand
        {
            get
            {
                return removeAndDependencyFeatureCommand ??
                    (removeAndDependencyFeatureCommand = new RelayCommand(param => OnRemoveAndDependencyFeature(), param => CanRemoveAndDependencyFeature()));
            }
        }

        private void OnRemoveAndDependencyFeature()
        {
            if (SelectedAndDependencyOptionItems != null && SelectedAndDependencyOptionItems.Count > 0)
            {
                // The selection is copied first so the removals do not change the collection being
                // looped over.
                List<string> lstString = SelectedAndDependencyOptionItems.ToList();
                foreach (var item in lstString)
                {
                    if (DisplayAndDependencyOptions.Contains(item))
                    {
                        DisplayAndDependencyOptions.Remove(item);
                        RaisePropertyChanged("DisplayAndDependencyOptions");
                    }
                }
            }
        }

        private bool CanRemoveAndDependencyFeature()
        {
            return (SelectedAndDependencyOptionItems != null && SelectedAndDependencyOptionItems.Count > 0);
        }

        public ICommand AddOrDependencyFeatureCommand
        {
            get
            {
                return addOrDependencyFeatureCommand ??
                    (addOrDependencyFeatureCommand = new RelayCommand(param => OnAddOrDependencyFeature(), param => CanAddOrDependencyFeature()));
            }
        }

        /// <summary>
        /// OR counterpart of OnAddAndDependencyFeature, with the same checks in the same order; an
        /// option can be staged in only one of the two lists.
        /// </summary>
        private void OnAddOrDependencyFeature()
        {
            try
            {
                if (SelectedFeatureItem != null && SourceOption != null)
                {
                    if (SourceOption.DisplayName == SelectedFeatureItem.DisplayName)
                    {
                        string str = "Source option and selected dependency option should not be same.";
                        ViewService.Instance().ErrorMessageDialog(str);
                        return;
                    }

                    if (DisplayAndDependencyOptions.Contains(SelectedFeatureItem.DisplayName))
                    {
                        string str = "The same option already added in AND dependency list.";
                        ViewService.Instance().ErrorMessageDialog(str);
                        return;
                    }


                    foreach (var item in DisplayOrDependencyOptions)
                    {
                        if (item == selectedFeatureItem.DisplayName)
                        {
                            string str = "Option already added in the selection.";
                            ViewService.Instance().ErrorMessageDialog(str);
                            return;
                        }
                    }

                    if (SelectedFeatureItem.Identity == "Group")
                    {
                        return;
                    }

                    if (SelectedFeatureItem != null)
                    {
                        FeatureReferenceViewModel featureReferenceViewModel = new FeatureReferenceViewModel(SelectedFeatureItem.DisplayName, SelectedFeatureItem.Identity, null);
                        DisplayOrDependencyOptions.Add(featureReferenceViewModel.Name);
                        RaisePropertyChanged("DisplayOrDependencyOptions");
                    }
                }

                if (SourceOption == null)
                {
                    string str = "Please select source option and then add dependency option";
                    ViewService.Instance().ErrorMessageDialog(str);
                }
            }
            catch (Exception ex)
            {
                ViewService.Instance().ErrorMessageDialog("Selected dependency option is null" + ex.Message);
            }
        }

        private bool CanAddOrDependencyFeature()
        {
            return ((SelectedFeatureItem != null || (SelectedFeatureItems != null && SelectedFeatureItems.Count > 0)) && SourceOption != null);
        }

        public ICommand RemoveOrDependencyFeatureCommand
        {
            get
            {
                return removeOrDependencyFeatureCommand ??
                    (removeOrDependencyFeatureCommand = new RelayCommand(param => OnRemoveOrDependencyFeature(), param => CanRemoveOrDependencyFeature()));
            }
        }

        /// <summary>
        /// Removes every selected name from the OR staging list, working from a copy of the
        /// selection.
        /// </summary>
        private void OnRemoveOrDependencyFeature()
        {
            if (SelectedOrDependencyOptionItems != null && SelectedOrDependencyOptionItems.Count > 0)
            {
                List<string> lstString = SelectedOrDependencyOptionItems.ToList();
                foreach (var item in lstString)
                {
                    if (DisplayOrDependencyOptions.Contains(item))
                    {
                        DisplayOrDependencyOptions.Remove(item);
                        RaisePropertyChanged("DisplayOrDependencyOptions");
                    }
                }
            }
        }

        private bool CanRemoveOrDependencyFeature()
        {
            return (SelectedOrDependencyOptionItems.Count > 0);
        }

        public ICommand AddDependencyGroupCommand
        {
            get
            {
                return addDependencyGroupCommand ??
                    (addDependencyGroupCommand = new RelayCommand(param => OnAddDependencyGroup(), param => CanAddDependencyGroup()));
            }
        }

        /// <summary>
        /// Checks that something is staged, that a source option is chosen and that the source does
        /// not appear in either staging list, and then creates the group. A failed check shows a
        /// message and leaves the staging lists unchanged.
        /// </summary>
        public void OnAddDependencyGroup()
        {
            if (DisplayAndDependencyOptions.Count == 0 && DisplayOrDependencyOptions.Count == 0)
            {
                string str = "Dependency option not added. Please select add dependency option.";
                ViewService.Instance().ErrorMessageDialog(str);
                return;
            }

            if (SourceOption == null)
            {
                string str = "Please select source option in the combobox before add dependency group.";
                ViewService.Instance().ErrorMessageDialog(str);
                return;
            }

            if (IsDependencyConfigured(SourceOption.DisplayName))
            {
                string str = "Dependency already exist for the selected source option. This will add addition dependency for the same option. You can combine(or modify) using edit/remove controls.";
                ViewService.Instance().InformationMessageDialog(str);
            }

            // The source option is compared by display name against both staging lists, so staging
            // it under either AND or OR blocks the group.
            foreach (var item in DisplayAndDependencyOptions)
            {
                if (item == SourceOption.DisplayName)
                {
                    string str = "Source option should not be added in dependency list";
                    ViewService.Instance().ErrorMessageDialog(str);
                    return;
                }
            }

            foreach (var item in DisplayOrDependencyOptions)
            {
                if (item == SourceOption.DisplayName)
                {
                    string str = "Source option should not be added in dependency list";
                    ViewService.Instance().ErrorMessageDialog(str);
                    return;
                }
            }

            // DisplayDependencies must follow AddDependencyGroup so that the new rule also gets
            // its line at the matching index.
            AddDependencyGroup();

            DisplayDependencies();

            SetDirty();
        }

        private bool IsDependencyConfigured(string sourceDepOption)
        {
            return false;
        }

        /// <summary>
        /// Enables the add-group command when at least one staging list has entries; the source
        /// option is checked only in the handler.
        /// </summary>
        private bool CanAddDependencyGroup()
        {
            return (DisplayAndDependencyOptions != null && DisplayAndDependencyOptions.Count > 0) || (DisplayOrDependencyOptions != null && DisplayOrDependencyOptions.Count > 0);
        }

        public ICommand RemoveDependencyGroupCommand
        {
            get
            {
                return removeDependencyGroupCommand ??
                    (removeDependencyGroupCommand = new RelayCommand(param => OnRemoveDependencyGroup(), param => CanRemoveDependencyGroup()));
            }
        }
        /// <summary>
        /// Removes the selected rule and its line at the same index; this relies on the two lists
        /// being aligned.
        /// </summary>
        private void OnRemoveDependencyGroup()
        {
            Dependencies.RemoveAt(selectedDependencyGroupItemIndex);
            DisplayDependencyGroups.RemoveAt(selectedDependencyGroupItemIndex);

            RaisePropertyChanged("Dependencies");
            RaisePropertyChanged("DisplayDependencyGroups");
            SetDirty();
        }

        /// <summary>
        /// Enabled by the selected text rather than the index, so the index has to be kept in step
        /// by the view.
        /// </summary>
        private bool CanRemoveDependencyGroup()
        {
            return SelectedDependencyGroupItem != null;
        }

        /// <summary>
        /// Builds a ProductManifestDependency from SourceOption and the staged names, rejects it if
        /// an identical rule exists, and otherwise appends it and clears the staging lists.
        /// SourceOption must be set before the call, because its Identity is read without a null
        /// check.
        /// </summary>
        public void AddDependencyGroup()
        {
            if (DisplayAndDependencyOptions.Count > 0 || DisplayOrDependencyOptions.Count > 0)
            {
                ProductManifestDependency productManifestDependency = new ProductManifestDependency();
                productManifestDependency.Id = SourceOption.Identity;

                if (DisplayAndDependencyOptions.Count > 0)
                {
                    foreach (var item in DisplayAndDependencyOptions)
                    {
                        ProductManifestFeatureReference productManifestFeatureReference = new ProductManifestFeatureReference();
                        // Each staged name is turned back into an identity here; a name that
                        // resolves to nothing gives a reference with a null Identity.
                        productManifestFeatureReference.Identity = GetIdentity(item);
                        productManifestDependency.AllFeaturesReferencies.Add(productManifestFeatureReference);
                    }
                }

                if (DisplayOrDependencyOptions.Count > 0)
                {
                    foreach (var item in DisplayOrDependencyOptions)
                    {
                        ProductManifestFeatureReference productManifestFeatureReference = new ProductManifestFeatureReference();
                        productManifestFeatureReference.Identity = GetIdentity(item);
                        productManifestDependency.AnyFeaturesReferencies.Add(productManifestFeatureReference);
                    }
                }

                bool IsDependencyExist = false;

                foreach (var dependency in Dependencies)
                {
                    // Two rules count as identical when they share the source Id and have the same
                    // AND identities and the same OR identities, ignoring order. For example, an
                    // existing rule A with AND [B, C] and no OR matches a new rule A with AND [C,
                    // B], since both sort to [B, C] and both OR lists are empty. Any difference,
                    // including a repeated identity, makes a separate rule for the same source.
                    if (dependency.Id.Equals(productManifestDependency.Id))
                    {
                        List<string> existingIds = dependency.AllFeaturesReferencies.Select(x => x.Identity).OrderBy(x => x).ToList();
                        List<string> newIds = productManifestDependency.AllFeaturesReferencies.Select(x => x.Identity).OrderBy(x => x).ToList();

                        // The OR lists are compared only after the AND lists match; otherwise
                        // isAnyMatch stays false.
                        bool isAllMatch = existingIds.OrderBy(x => x).SequenceEqual(newIds.OrderBy(y => y));

                        bool isAnyMatch = false;
                        if (isAllMatch)
                        {
                            existingIds = dependency.AnyFeaturesReferencies.Select(x => x.Identity).OrderBy(x => x).ToList();
                            newIds = productManifestDependency.AnyFeaturesReferencies.Select(x => x.Identity).OrderBy(x => x).ToList();
                            isAnyMatch = existingIds.OrderBy(x => x).SequenceEqual(newIds.OrderBy(y => y));
                        }

                        if (isAllMatch & isAnyMatch)
                        {
                            IsDependencyExist = true;
                        }

                    }
                }
                // On a duplicate the staged names are kept so the user can change them.
                if (IsDependencyExist == false)
                {
                    dependencies.Add(productManifestDependency);
                }
                else
                {
                    string str = "A dependency group with same combination of options exists. Please remove or edit the existing configuration if you need to reconfigure.";
                    ViewService.Instance().ErrorMessageDialog(str);
                    return;
                }
                // Staging is cleared only after a successful add, ready for the next group.
                DisplayAndDependencyOptions.Clear();
                DisplayOrDependencyOptions.Clear();

                RaisePropertyChanged("DisplayAndDependencyOptions");
                RaisePropertyChanged("DisplayOrDependencyOptions");
                RaisePropertyChanged("Dependencies");
            }
        }

        public ICommand EditDependencyGroupCommand
        {
            get
            {
                return editDependencyGroupCommand ??
                    (editDependencyGroupCommand = new RelayCommand(param => OnEditDependencyGroup(), param => CanEditDependencyGroup()));
            }
        }

        /// <summary>
        /// Loads the selected rule back into the editor: its source becomes SourceOption and its
        /// references become staged AND and OR names. The rule and its line are then removed, so
        /// the edited rule exists again only after the add-group command is run.
        /// </summary>
        private void OnEditDependencyGroup()
        {
            DisplayAndDependencyOptions.Clear();
            DisplayOrDependencyOptions.Clear();
            // SourceOption stays null if no project feature's trimmed identity equals the rule Id,
            // for example when the rule's source is not a project feature; the add-group command
            // then refuses until a source is chosen.
            SourceOption = null;

            ProductManifestDependency dependency = Dependencies[selectedDependencyGroupItemIndex];

            // The loop does not stop at a match, so if several features share the identity the
            // last one becomes SourceOption.
            foreach (var item in this.ProductManifestViewModel.FeaturesViewModel.Features)
            {
                if (item.Identity.Trim() == dependency.Id)
                {
                    SourceOption = item;
                }
            }
            // Identities are turned back into display names; one that GetDisplayName cannot
            // resolve is staged as null.
            foreach (var item in dependency.AllFeaturesReferencies)
            {
                DisplayAndDependencyOptions.Add(GetDisplayName(item.Identity));
            }
            foreach (var item in dependency.AnyFeaturesReferencies)
            {
                DisplayOrDependencyOptions.Add(GetDisplayName(item.Identity));
            }
            // The rule is removed from both aligned lists at the same index, so both lists must
            // still hold it at that index.
            dependencies.RemoveAt(selectedDependencyGroupItemIndex);
            displayDependencyGroups.RemoveAt(selectedDependencyGroupItemIndex);
            SetDirty();
        }

        private bool CanEditDependencyGroup()
        {
            return (SelectedDependencyGroupItem != null);
        }

        #endregion Dependencies payload management

        #region properties
        public ProductManifestRules ProductManifestRules
        {
            get { return productManifestRules; }
            set
            {
                productManifestRules = value;
                RaisePropertyChanged("ProductManifestRules");
            }
        }

        public ProductManifestViewModel ProductManifestViewModel
        {
            get { return this.productManifestViewModel; }
            set
            {
                this.productManifestViewModel = value;
                RaisePropertyChanged("ProductManifestViewModel");
            }
        }

        /// <summary>
        /// Replacing the collection raises a change notification, but DisplayDependencyGroups is
        /// not rebuilt until DisplayDependencies runs.
        /// </summary>
        public ObservableCollection<ProductManifestDependency> Dependencies
        {
            get { return this.dependencies; }
            set
            {
                this.dependencies = value;
                RaisePropertyChanged("Dependencies");
            }
        }

        /// <summary>
        /// Text form of Dependencies; its order must match Dependencies for the index-based remove
        /// and edit commands.
        /// </summary>
        public ObservableCollection<string> DisplayDependencyGroups
        {
            get { return displayDependencyGroups; }
            set
            {
                displayDependencyGroups = value;
                RaisePropertyChanged("DisplayDependencyGroups");
            }
        }

        /// <summary>
        /// AND staging names; its setter replaces the whole collection, which also resets what the
        /// checks in the add commands compare against.
        /// </summary>
        public ObservableCollection<string> DisplayAndDependencyOptions
        {
            get { return displayAndDependencyOptions; }
            set
            {
                displayAndDependencyOptions = value;
                RaisePropertyChanged("DisplayAndDependencyOptions");
            }
        }

        public ObservableCollection<string> DisplayOrDependencyOptions
        {
            get { return displayOrDependencyOptions; }
            set
            {
                displayOrDependencyOptions = value;
                RaisePropertyChanged("DisplayOrDependencyOptions");
            }
        }

        public ObservableCollection<CategoryInformation> DepCatInformation
        {
            get { return depCatInformation; }
            set
            {
                depCatInformation = value;
                RaisePropertyChanged("DepCatInformation");
            }
        }

        public ObservableCollection<CategoryInfo> DepCategoryInfo
        {
            get { return depCategoryInfo; }
            set
            {
                depCategoryInfo = value;
                RaisePropertyChanged("DepCategoryInfo");
            }
        }

        /// <summary>
        /// Search list used after the project features by GetDisplayName and GetIdentity;
        /// GetObsoleteFeatures and UpdateObsoleteFeatures read it from the view model that
        /// ProductManifestViewModel refers to.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> DepenedencyFeatures
        {
            get { return depenedencyFeatures; }
            set
            {
                depenedencyFeatures = value;
                RaisePropertyChanged("DepenedencyFeatures");
            }
        }

        /// <summary>
        /// The project's features as refilled by UpdateDependencyFeatures and by the data.txt path
        /// of ReadFromProductDependencyDataTextFile.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> DependencyFeaturesList
        {
            get { return dependencyFeaturesList; }
            set
            {
                dependencyFeaturesList = value;
                RaisePropertyChanged("DependencyFeaturesList");
            }
        }

        public FeaturePropertyViewModel SelectedFeatureItem
        {
            get { return this.selectedFeatureItem; }
            set
            {
                this.selectedFeatureItem = value;
                RaisePropertyChanged("SelectedFeatureItem");
            }
        }

        public ObservableCollection<FeaturePropertyViewModel> SelectedFeatureItems
        {
            get { return this.selectedFeatureItems; }
            set
            {
                this.selectedFeatureItems = value;
                RaisePropertyChanged("SelectedFeatureItems");
            }
        }

        public ObservableCollection<string> SelectedAndDependencyOptionItems
        {
            get { return this.selectedAndDependencyOptionItems; }
            set
            {
                this.selectedAndDependencyOptionItems = value; ;
                RaisePropertyChanged("SelectedAndDependencyOptionItems");
            }
        }

        public ObservableCollection<string> SelectedOrDependencyOptionItems
        {
            get { return this.selectedOrDependencyOptionItems; }
            set
            {
                this.selectedOrDependencyOptionItems = value; ;
                RaisePropertyChanged("SelectedOrDependencyOptionItems");
            }
        }

        public string SelectedDependencyGroupItem
        {
            get { return selectedDependencyGroupItem; }
            set
            {
                selectedDependencyGroupItem = value;
                RaisePropertyChanged("SelectedDependencyGroupItem");
            }
        }

        /// <summary>
        /// Used as the position in both Dependencies and DisplayDependencyGroups; the remove and
        /// edit commands do not check its range.
        /// </summary>
        public int SelectedDependencyGroupItemIndex
        {
            get
            {
                return selectedDependencyGroupItemIndex;
            }
            set
            {
                selectedDependencyGroupItemIndex = value;
                RaisePropertyChanged("SelectedDependencyGroupItemIndex");
            }
        }

        /// <summary>
        /// Source of the rule being built; the add commands compare its display name against staged
        /// items, and AddDependencyGroup copies its Identity into the rule.
        /// </summary>
        public FeaturePropertyViewModel SourceOption
        {
            get { return this.sourceOption; }
            set
            {
                this.sourceOption = value;
                RaisePropertyChanged("SourceOption");
            }
        }

        /// <summary>
        /// Together with IsListBoxVisible, set as opposites by
        /// ReadFromProductDependencyDataTextFile: the tree when external categories were read, the
        /// list box otherwise.
        /// </summary>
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
        /// Folder that data.txt and the manifest names listed in it are resolved against, taken
        /// from ProductManifestViewModel, so that view model must be set before the first read.
        /// </summary>
        public string GetProjectFolder
        {
            get
            {
                return productManifestViewModel.ProjectFolder;
            }
        }

        #endregion
    }
}

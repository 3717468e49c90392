/*
 * Backs a tree editor for a product manifest's categories. A single root node holds categories,
 * categories hold groups, and groups hold subgroups or feature references, which can nest further
 * groups and references. The tree is built either as a default with one category or from a loaded
 * manifest. It is read back out through Categories and edited through relay commands whose
 * can-execute checks read SelectedItem and the picked feature items. FillManifestStructureTreeView
 * prunes references whose identity is no longer among the product's features.
 * UpdateFeatureIdentityinCategoriesRoot rewrites identity prefixes from oldProductID to
 * newProductID, so the caller must set both fields first.
 */
using DRAVEVIO.Robotics.Packaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public partial class CategoriesViewModel : ObservableObject
    {
        /// <summary>
        /// Each command is created on the first read of its property and cached in these fields, so
        /// every binding gets the same instance.
        /// </summary>
        private RelayCommand moveUpCommand;
        private RelayCommand moveDownCommand;

        private RelayCommand newCategoryCommand;
        private RelayCommand newGroupCommand;
        private RelayCommand newFeatureCommand;
        private RelayCommand addFeatureCommand;
        private RelayCommand renameCommand;
        private RelayCommand deleteCommand;

        private ProductManifestViewModel productManifestViewModel;
        /// <summary>
        /// Both fields must hold the product IDs before UpdateFeatureIdentityinCategoriesRoot runs;
        /// this class only reads them.
        /// </summary>
        public string oldProductID = string.Empty;
        public string newProductID = string.Empty;
        /// <summary>
        /// Maps identity to display name. It is filled while building from a manifest and whenever
        /// features are added, and a repeated identity overwrites its earlier name instead of
        /// throwing.
        /// </summary>
        public Dictionary<string,string> mapDisplayName = new Dictionary<string, string>(); 
        public Dictionary<string, string> updatedMapDisplayName = new Dictionary<string, string>();
        /// <summary>
        /// Both constructors put a single root node here, and the rest of the class reaches the
        /// tree through Root[0].
        /// </summary>
        private ObservableCollection< ManifestRootViewModel> root = new ObservableCollection<ManifestRootViewModel>();
        private ManifestViewModelBase selectedItem;
        /// <summary>
        /// Features picked in the separate feature list; OnAddFeature copies them into the tree and
        /// CanAddFeature checks them.
        /// </summary>
        private ObservableCollection<FeaturePropertyViewModel> selectedFeatureItems = new ObservableCollection<FeaturePropertyViewModel>();
        private FeaturePropertyViewModel selectedFeatureItem;
       
        /// <summary>
        /// Builds a fresh tree for a new manifest: the root plus one placeholder category, which
        /// starts selected.
        /// </summary>
        internal CategoriesViewModel(ProductManifestViewModel productManifestViewModel)
        {
            this.ProductManifestViewModel = productManifestViewModel;
            Root.Add(new ManifestRootViewModel("Categories", null));

            var category = new CategoryViewModel("Your Category", Root[0]) { IsSelected = true };
                Root[0].AddChild(category);
        }

        public ProductManifestViewModel ProductManifestViewModel
        {
            get { return productManifestViewModel; }
            set
            {
                productManifestViewModel = value;
                this.RaisePropertyChanged("ProductManifestViewModel");
            }
        }

        /// <summary>
        /// Called by most edit handlers; the tracker is a singleton shared with the rest of the
        /// program.
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        /// <summary>
        /// Recursive method to Update Product ID for FeatureID
        /// </summary>
        /// <param name="mfestVMBaseGroup"></param>
        public void UpdateFeatureIdentityinCategoriesRoot(ManifestViewModelBase mfestVMBaseGroup)
        {
            // Walks depth-first. A feature reference gets its identity rewritten before its own
            // children are visited, and a node of any type with children is descended into.
            foreach ( ManifestViewModelBase item in mfestVMBaseGroup.Children)
            {
                if (item is FeatureReferenceViewModel frvm)
                {
                    ModifyFeatureIdentity(frvm);
                }
                if ((item != null) && ((item).Children.Count > 0))
                {
                    UpdateFeatureIdentityinCategoriesRoot(item);
                }
            }
        }

        private void ModifyFeatureIdentity(FeatureReferenceViewModel frvm)
        {
            // A null reference is ignored. Substring keeps the dot, so only the text before it is
            // replaced.
            if(frvm != null)
            {
                string oldIdentity = frvm.Identity;
                // Only the product prefix is swapped. Example: old "A", new "B", identity "A.A1"
                // becomes "B.A1".
                frvm.Identity = oldIdentity.StartsWith(oldProductID + ".") ? newProductID + oldIdentity.Substring(oldProductID.Length) : oldIdentity;
            }
        }

        /// <summary>
        /// Prunes and renames the feature references below mfestVMBase, using FeatDict, which maps
        /// each current feature identity to its display name. When mfestVMBase is itself a
        /// reference, it is checked first. Then each child group is walked recursively, and each
        /// child reference is checked and then walked. Removing nodes shrinks the collections being
        /// iterated, so every loop re-reads counts and adjusts its index.
        /// </summary>
        private void CheckRecursiveTree(ManifestViewModelBase mfestVMBase, Dictionary<string, string> FeatDict)
        {
            if (mfestVMBase is FeatureReferenceViewModel)
            {
                ManifestViewModelBase mBase = mfestVMBase;
                DeleteManifestStructureOptions(mBase, FeatDict);
            }

            for (int j = 0; j < mfestVMBase.Children.Count; j++ )
            {
                var item = mfestVMBase.Children[j];
                int len;
                if (item is GroupViewModel gvm)
                {
                 // len is the group's child count before its children are visited.
                 len = (gvm).Children.Count;
                if (len > 0)
                { 
                   
                    for (int i = 0; i < gvm.Children.Count; i++)
                   {              
                        CheckRecursiveTree((gvm).Children[i], FeatDict);
                        // A drop in count means a recursive call removed one of this group's
                        // children. The loop then restarts from the first child with the new
                        // count, visiting earlier children again. Example: with 3 children the
                        // second is removed, len becomes 2 and i is set to -1, so the next pass is
                        // i = 0.
                        if (len > gvm.Children.Count)
                            {
                               len = gvm.Children.Count;
                               i = -1;
                            }  
                   
                   }

                }
                }
                if (item is FeatureReferenceViewModel frvm)
                {
                    // Read before the check, so len is the reference's child count before any of
                    // its children are visited.
                    len = frvm.Children.Count;
                    FeatureReferenceViewModel newVM = frvm;
                    var mBase = newVM as ManifestViewModelBase;
                    DeleteManifestStructureOptions(mBase, FeatDict);
                    // A removed reference shifts its later siblings down one place.
                    if (!mfestVMBase.Children.Contains(item))
                    {
                        // Example: removing the child at j = 2 of 4 moves the old j = 3 into slot
                        // 2; decrementing to 1 lets the loop's increment land on 2 again.
                        j--;
                        continue;
                    }
                   
                    if (len > 0 )
                    {
                       
                        for (int i = 0; i<len; i++)
                        {  
                            CheckRecursiveTree((frvm).Children[i], FeatDict);

                            // As in the group loop above, a smaller count means a nested call
                            // removed one of this reference's children, and the walk restarts from
                            // index 0.
                            if (len > frvm.Children.Count)
                            {
                                len = frvm.Children.Count;
                                i = -1;
                            }
                        } 
                    }
                   
                }
            }
            
        }

        /// <summary>
        /// Checks one feature reference against featDict. If its identity is missing, the node, and
        /// with it everything below it, is removed from its parent and the method returns. If the
        /// identity is present but mapped to a name other than the node's, Name is reset from the
        /// product's feature list. featDict must have at least one key, because First throws on an
        /// empty collection; FillManifestStructureTreeView only calls in when features exist.
        /// </summary>
        private void DeleteManifestStructureOptions(ManifestViewModelBase mBase, Dictionary<string,string> featDict)
                {                   
            
            string currentProductID = this.ProductManifestViewModel.ProductDetailsViewModel.ProductId;
            string firstFeatureIdInList = featDict.Keys.First();

            FeatureReferenceViewModel feaRefViewModel = (mBase as FeatureReferenceViewModel);          
            ManifestViewModelBase listFeaturereferenceViewModels = feaRefViewModel.Parent;
            for (int i = listFeaturereferenceViewModels.Children.Count - 1; i >= 0; i--)
            {
                string tempFeatureId = feaRefViewModel.Identity;
                //Modify the FeatureIdentity to match the structure if the Mod ProductID is LIKE App ProductID, but Identity prefix is MissingPkg ProductID
                if (this.ProductManifestViewModel.BoolCreatedFromExisting && firstFeatureIdInList.StartsWith(currentProductID) && (!feaRefViewModel.Identity.StartsWith(currentProductID+".")))
                {
                    // Example: product ID "P", first key "P.F1" and reference identity "F1" make
                    // the lookup use "P.F1".
                    tempFeatureId = currentProductID + "." + feaRefViewModel.Identity;
                }
                
                    if(!featDict.Keys.Contains(tempFeatureId))
                {
                    ManifestViewModelBase parentVM = (mBase.Parent);
                    int Index = parentVM.Children.IndexOf(mBase);
                    // Removal is by the node's index in its parent. The callers notice the shift
                    // in that collection afterwards and adjust their loops.
                    parentVM.Children.RemoveAt(Index);
                    return;
                }
                    //update the display name for the tree structre if the branding is changed. 
                 else if (featDict.Keys.Contains(tempFeatureId) && featDict[tempFeatureId] != (mBase).Name)
                {
                    // GetDisplayName looks the identity up in the product's feature list rather
                    // than in featDict, and returns null when no feature has it.
                    mBase.Name=GetDisplayName(tempFeatureId);
                }
                
            }
        }

        /// <summary>
        /// Reconciles the tree with the product's current feature list. It builds an
        /// identity-to-name map from FeaturesViewModel.Features and runs CheckRecursiveTree on each
        /// category. With no features at all, every category is cleared from the root.
        /// </summary>
        public void FillManifestStructureTreeView( )
        {
            
            List<string> featIds = new List<string>();
            Dictionary<string, string> featureMap = new Dictionary<string, string>();
            var headfeatures = productManifestViewModel.FeaturesViewModel.Features;
            foreach(var featID in headfeatures)
            {
                featIds.Add(featID.Identity);
                // Dictionary.Add throws if two features share an identity.
                featureMap.Add(featID.Identity, featID.DisplayName);
            }
            if (featIds.Count > 0)
            { 
            var categories = Root[0].Children.Where(category => ((category.Children != null) && (category.Children.Count > 0))).Select(category => category.Children).SelectMany(item => item).ToList();
            // CheckRecursiveTree removes only feature references, never categories, so the root's
            // child count stays fixed during this loop.
            for (int i = 0; i < Root[0].Children.Count; i++)
            {       
                CheckRecursiveTree(Root[0].Children[i], featureMap);            
            }
            }   
            else
            {
                if (featIds.Count == 0)
                {
                    // Clearing drops categories and groups too, leaving only the empty root.
                    Root[0].Children.Clear();
                }
            }
            
        }      

        /// <summary>
        /// Builds the tree from a loaded manifest: one category node per manifest category, each
        /// filled depth-first by AddGroups and AddFeature, which also record display names in
        /// mapDisplayName.
        /// </summary>
        internal CategoriesViewModel(ProductManifestViewModel productManifestViewModel, ProductManifest model)
        {
            this.ProductManifestViewModel = productManifestViewModel;
            Root.Add(new ManifestRootViewModel("Categories", null));
            foreach (ProductManifestCategory c in model.Categories)
            {
                CategoryViewModel newCategory = new CategoryViewModel(c, Root[0]);
                Root[0].AddChild(newCategory);
                AddGroups(c.Groups, newCategory, model);
            }
        }

        /// <summary>
        /// Groups and feature references recurse into each other. A group's own subgroups are added
        /// before its feature references, so under each group the subgroups come first.
        /// </summary>
        private void AddGroups(IEnumerable<ProductManifestGroup> groups, ManifestViewModelBase parent, ProductManifest manifest)
        {
            foreach (ProductManifestGroup g in groups)
            {
                GroupViewModel newGroup = new GroupViewModel(g, parent);
                ManifestViewModelHelper.AddGroup(parent, newGroup);
                AddGroups(g.Groups, newGroup, manifest);
                AddFeature(g.Features, newGroup, manifest);
            }
        }

        private void AddFeature(IEnumerable<ProductManifestFeatureReferenceWithSubGroup> features, ManifestViewModelBase parent, ProductManifest manifest)
        {
            foreach (ProductManifestFeatureReferenceWithSubGroup r in features)
            {
                // The reference's identity goes through GenerateIdentity before the lookup in
                // manifest.Features. A reference with no match is skipped together with all its
                // nested groups and references.
                ProductManifestFeature f = FindFeatureById(this.ProductManifestViewModel.GenerateIdentity(r.Identity), manifest.Features);
                if (f != null)
                {
                    // The node takes the matched feature's display name and identity, not the
                    // reference's raw identity.
                    FeatureReferenceViewModel newFeature = new FeatureReferenceViewModel(f.DisplayName, f.Identity, parent);
                    //Add Unique display name with key as identity into dictionary 
                    if (!mapDisplayName.ContainsKey(f.Identity))
                    {
                        mapDisplayName.Add(f.Identity, f.DisplayName);
                    }
                    else
                    {
                        mapDisplayName[f.Identity] = f.DisplayName;
                    }

                    ManifestViewModelHelper.AddFeature(parent, newFeature);
                    AddGroups(r.Groups, newFeature, manifest);
                    AddFeature(r.Features, newFeature, manifest);
                }
            }
        }

        /// <summary>
        /// Converts the tree back into manifest categories lazily, one per category node, in tree
        /// order, and each enumeration builds new objects. A category's children are cast to
        /// GroupViewModel, so any other node type there throws InvalidCastException during
        /// enumeration. Group contents come from each node's Group property.
        /// </summary>
        public IEnumerable<ProductManifestCategory> Categories
        {
            get
            {
                foreach (CategoryViewModel c in Root[0].Children)
                {
                    ProductManifestCategory cat = new ProductManifestCategory(c.Name, c.CategoryType);
                    foreach (GroupViewModel g in c.Children)
                    {
                        cat.Groups.Add(g.Group);
                    }
                    yield return cat;
                }
            }
        }

        private ProductManifestFeature FindFeatureById(string id, IEnumerable<ProductManifestFeature> features)
        {
            // When identities repeat, the first match wins; with no match it returns null, which
            // AddFeature treats as a skip.
            return features.FirstOrDefault(f => f.Identity == id);
        }

        public ObservableCollection<ManifestRootViewModel> Root
        {
            get { return root; }
            set
            {
                root = value;
                this.RaisePropertyChanged("Root");

            }
        }

        public ManifestViewModelBase SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");

            }
        }

        public FeaturePropertyViewModel SelectedFeatureItem
        {
            get { return selectedFeatureItem; }
            set
            {
                selectedFeatureItem = value;
                this.RaisePropertyChanged("SelectedFeatureItem");
            }
        }
        /// <summary>
        /// Assigning the same collection instance again is ignored, so no change notice fires for
        /// it.
        /// </summary>
        public ObservableCollection<FeaturePropertyViewModel> SelectedFeatureItems
        {
            get { return selectedFeatureItems; }
            set
            {
                if (value != selectedFeatureItems)
                {
                    selectedFeatureItems = value;
                    this.RaisePropertyChanged("SelectedFeatureItems");
                }
            }
        }

        public ICommand MoveUpCommand
        {
            // Swap is given the current and previous index; CanMoveUp keeps the index above zero,
            // so index - 1 is valid whenever the command is enabled.
            get { return moveUpCommand ?? (moveUpCommand = new RelayCommand(param => this.OnMoveUp(), param => this.CanMoveUp())); }
        }

        private void OnMoveUp()
        {
            if (SelectedItem != null)
            {
                int index = SelectedItem.Parent.Children.IndexOf(selectedItem);
                SelectedItem.Parent.Children.Swap(index, index - 1);
                SetDirty();
            }
        }

        private bool CanMoveUp()
        {
            // The root node has no parent and stays where it is.
            return (SelectedItem != null) && !(SelectedItem is ManifestRootViewModel) && (SelectedItem.Parent.Children.IndexOf(selectedItem) > 0);
        }

        public ICommand MoveDownCommand
        {
            get { return moveDownCommand ?? (moveDownCommand = new RelayCommand(param => this.OnMoveDown(), param => this.CanMoveDown())); }
        }

        private void OnMoveDown()
        {
            if (SelectedItem != null)
            {
                int index = SelectedItem.Parent.Children.IndexOf(selectedItem);
                SelectedItem.Parent.Children.Swap(index, index + 1);
                SetDirty();
            }
        }

        private bool CanMoveDown()
        {
            // Example: with three siblings only indexes 0 and 1 can move down, since 1 < 3 - 1 but
            // 2 is not.
            return (SelectedItem != null) && !(SelectedItem is ManifestRootViewModel) && (SelectedItem.Parent.Children.IndexOf(selectedItem) < (selectedItem.Parent.Children.Count - 1));
        }

        public ICommand NewCategoryCommand
        {
            get { return newCategoryCommand ?? (newCategoryCommand = new RelayCommand(param => this.OnNewCategory(), param => this.CanNewCategory())); }
        }

        /// <summary>
        /// A new category always comes with one group, and that group is selected and expanded so
        /// later commands act on it.
        /// </summary>
        private void OnNewCategory()
        {

            CategoryViewModel newCategory = new CategoryViewModel("New category", Root[0]);
            GroupViewModel newGroup = new GroupViewModel("New Group", newCategory);
            ManifestViewModelHelper.AddGroup(newCategory, newGroup);
            Root[0].AddChild(newCategory);
            SetDirty();
            Root[0].IsExpanded = true;
            newGroup.IsSelected = true;
            newGroup.IsExpanded = true;
        }

        private bool CanNewCategory()
        {
            return true;
        }

        public ICommand NewGroupCommand
        {
            get { return newGroupCommand ?? (newGroupCommand = new RelayCommand(param => this.OnNewGroup(param), param => this.CanNewGroup(param))); }
        }

        /// <summary>
        /// The node is added under SelectedItem even when CanNewGroup checked a different node
        /// passed as param.
        /// </summary>
        private void OnNewGroup(object param)
        {
            if (SelectedItem != null)
            {
                string defaultname = "New group";
                ManifestViewModelHelper.AddGroup(SelectedItem, new GroupViewModel(defaultname, SelectedItem));
                SetDirty();
                SelectedItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// param, when the view supplies it, names the target node; otherwise SelectedItem is
        /// checked. A group qualifies if it has subgroups and no feature references, or if it has
        /// no children; categories and feature references always qualify. Example: a group holding
        /// only two feature references is refused.
        /// </summary>
        private bool CanNewGroup(object param)
        {
            // Only categories go directly under the root.
            if ((param ?? SelectedItem) is ManifestRootViewModel)
            {
                return false;
            }

            if (param == null)
            {
                if (SelectedItem != null)
                {
                    if (((SelectedItem is GroupViewModel && HasGroups((SelectedItem as GroupViewModel)) && !HasFeatures((SelectedItem as GroupViewModel)))))
                        return true;
                    else if ((SelectedItem is FeatureReferenceViewModel) || (SelectedItem is CategoryViewModel) || (SelectedItem).Children.Count == 0)
                        return true;
                }
            }
            else
            {
                ManifestViewModelBase item = param as ManifestViewModelBase;

                if (item != null)
                {
                    if (((item is GroupViewModel) && HasGroups(item) && !HasFeatures(item)))
                        return true;
                    else if ((item is FeatureReferenceViewModel) || (item is CategoryViewModel) || (item).Children.Count == 0)
                        return true;
                }
            }

            return false;

        }

        public ICommand NewFeatureCommand
        {
            get { return newFeatureCommand ?? (newFeatureCommand = new RelayCommand(param => this.OnNewFeature(), param => this.CanNewFeature())); }
        }

        private bool CanNewFeature()
        {
            // A group with any subgroup cannot take a new feature, which keeps this command and
            // NewGroup from mixing the two kinds of children under one group.
            if ((SelectedItem != null) && (SelectedItem is GroupViewModel) && !HasGroups(SelectedItem))
            {
                return true;
            }
            return false;
        }

        public ICommand AddFeatureCommand
        {
            get { return addFeatureCommand ?? (addFeatureCommand = new RelayCommand(param => this.OnAddFeature(), param => this.CanAddFeature())); }
        }

        /// <summary>
        /// Copies each picked feature under SelectedItem, skipping any whose display name is
        /// already a child there. The trimmed identity and display name go into mapDisplayName
        /// whether or not the node was added.
        /// </summary>
        private void OnAddFeature()
        {
            if (SelectedFeatureItems != null && SelectedFeatureItems.Count > 0)
            {
                if (selectedItem is FeatureReferenceViewModel)
                {
                    ManifestViewModelBase n = SelectedItem;
                    // index stays -1, so InsertFeature is given position 0 on every pass.
                    int index = -1;
                    foreach (FeaturePropertyViewModel tempfeaturecolection in SelectedFeatureItems)
                    {
                        FeatureReferenceViewModel newFeature = new FeatureReferenceViewModel(tempfeaturecolection.DisplayName, tempfeaturecolection.Identity, n);

                        if (!n.ChildExists(tempfeaturecolection.DisplayName))
                        {
                            ManifestViewModelHelper.InsertFeature(n, index + 1, newFeature);

                        }
                        n.IsExpanded = true;
                        // newFeature is marked selected even when it was not inserted.
                        newFeature.IsSelected = true;
                        if (!mapDisplayName.ContainsKey(tempfeaturecolection.Identity.Trim()))
                        {
                            mapDisplayName.Add(tempfeaturecolection.Identity.Trim(), tempfeaturecolection.DisplayName.Trim());
                        }
                        else
                        {
                            mapDisplayName[tempfeaturecolection.Identity.Trim()] = tempfeaturecolection.DisplayName.Trim();
                        }
                    }

                }
                else
                {

                    ManifestViewModelBase n = SelectedItem;
                    foreach (FeaturePropertyViewModel tempfeaturecolection in SelectedFeatureItems)
                    {                       
                        FeatureReferenceViewModel newFeature = new FeatureReferenceViewModel(tempfeaturecolection.DisplayName, tempfeaturecolection.Identity, n);
                       
                        if (!n.ChildExists(tempfeaturecolection.DisplayName))
                        {                           
                           ManifestViewModelHelper.AddFeature(n, newFeature);

                        }
                        // Add feature object to dictionary, with key as identity 
                        if (!mapDisplayName.ContainsKey(tempfeaturecolection.Identity.Trim()))
                        {
                            mapDisplayName.Add(tempfeaturecolection.Identity.Trim(), tempfeaturecolection.DisplayName.Trim());
                        }
                        else
                        {
                            mapDisplayName[tempfeaturecolection.Identity.Trim()] = tempfeaturecolection.DisplayName.Trim();

                        }
                        // SetDirty runs once per picked feature, including skipped ones.
                        SetDirty();
                        n.IsExpanded = true;
                    }
                }


            }
        }

        /// <summary>
        /// Requires a non-empty picked list, a current single pick, and a selected node that is a
        /// group; categories, feature references and the root are refused. Every branch inside the
        /// loop returns on its first pass, so only the first picked feature is tested: the command
        /// is enabled when its display name is not already a child of the group.
        /// </summary>
        private bool CanAddFeature()
        {
            if ((this.selectedFeatureItems != null && this.selectedFeatureItems.Count > 0) && (this.selectedItem != null && SelectedFeatureItem != null) && !(this.selectedItem is CategoryViewModel))

            {
                ManifestViewModelBase n = SelectedItem;
                if (SelectedItem is FeatureReferenceViewModel)
                {
                    return false;
                }

                foreach (FeaturePropertyViewModel tempFeature in selectedFeatureItems)
                {
                    if (n is GroupViewModel)
                    {
                        return !n.ChildExists(tempFeature.DisplayName);
                    }
                    else if (n is FeatureReferenceViewModel)
                    {
                        return !n.ChildExists(tempFeature.DisplayName);
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            return false;
        }


        /// <summary>
        /// Linear scan of the product's features; returns null when the identity is not found.
        /// </summary>
        private string GetDisplayName(string ftrId)
        {
            foreach (var productManifestFeature in this.ProductManifestViewModel.FeaturesViewModel.Features)
            {
                if (productManifestFeature.Identity == ftrId)
                {
                    return productManifestFeature.DisplayName.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Only direct children count; groups nested deeper are not considered.
        /// </summary>
        private bool HasGroups(ManifestViewModelBase item)
        {
            return item.Children.Any(n => n is GroupViewModel);
        }

        private bool HasFeatures(ManifestViewModelBase item)
        {
            return item.Children.Any(n => n is FeatureReferenceViewModel);
        }

        public ICommand RenameCommand
        {
            get { return renameCommand ?? (renameCommand = new RelayCommand(param => this.OnRename(), param => this.CanRename())); }
        }

        /// <summary>
        /// Only categories and groups are renamed here. CanRename excludes feature references and
        /// the root, and any other type reaching this point throws. A name equal to the current one
        /// is ignored, and an exception from Rename is shown through the matching error dialog
        /// instead of propagating.
        /// </summary>
        private void OnRename()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem != null)
                {
                    string name;
                    if (SelectedItem is CategoryViewModel)
                    {
                        if (ViewService.Instance().RenameCategoryDialog(SelectedItem.Name, out name))
                        {
                            if (selectedItem.Name != name)
                            {
                                try
                                {
                                    SelectedItem.Rename(name);
                                    SetDirty();
                                }
                                catch
                                {
                                    ViewService.Instance().RenameCategoryErrorDialog(name);
                                }

                            }

                        }
                    }
                    else if (selectedItem is GroupViewModel)
                    {
                        if (ViewService.Instance().RenameGroupDialog(SelectedItem.Name, out name))
                        {
                            if (SelectedItem.Name != name)
                            {
                                try
                                {
                                    SelectedItem.Rename(name);
                                    SetDirty();
                                }
                                catch
                                {
                                    ViewService.Instance().RenameGroupErrorDialog(name);
                                }

                            }

                        }
                    }
                    else
                    {

                        throw new InvalidOperationException("Unknown view model");
                    }

                }
            }
        }

        private bool CanRename()
        {
            return (SelectedItem != null) && ((selectedItem as FeatureReferenceViewModel) == null) && !(SelectedItem is ManifestRootViewModel);
        }

        public ICommand DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new RelayCommand(param => this.OnDelete(), param => this.CanDelete())); }
        }

        /// <summary>
        /// Asks for confirmation before deleting a group, a category, or a feature reference that
        /// has children; cancelling leaves the tree untouched. After removal the selection moves to
        /// a neighbour.
        /// </summary>
        private void OnDelete()
        {
            if (SelectedItem != null)
            {
                Type type = SelectedItem.GetType();
                if ((type == typeof(GroupViewModel)) || (type == typeof(CategoryViewModel)))
                {
                    if (ViewService.Instance().ConfirmWithCancelDialog("This action will potentially applied to multiple items on chosen group, Do you really want to continue? ", "Removing multiple items") == false)
                        return;

                }
                if (type == typeof(FeatureReferenceViewModel) && SelectedItem.Children.Count > 0)
                {
                    if (ViewService.Instance().ConfirmWithCancelDialog("This action will potentially applied to multiple items, Do you really want to continue? ", "Removing multiple items") == false)
                        return;

                }
                // Selecting the root leaves the tree unchanged, since the root has no parent.
                if (SelectedItem.Parent != null)
                {
                    int index = SelectedItem.Parent.Children.IndexOf(selectedItem);
                    ManifestViewModelBase n = SelectedItem;
                    // An only child hands the selection to its parent, or, directly under the
                    // root, clears it.
                    if ((index - 1) < 0 && n.Parent.Children.Count == 1)
                    {
                       
                        if (SelectedItem.Parent != null && !(SelectedItem.Parent is ManifestRootViewModel))
                        {
                            SelectedItem.Parent.IsSelected = true;
                            n.Delete();
                        }
                        else
                        {
                            n.Delete();
                            // No sibling or non-root parent remains to select, so the selection is
                            // emptied.
                            SelectedItem = null;
                        }

                    }
                    else if (n.Parent.Children.Count == index + 1)
                    {
                        // The last child passes the selection to the sibling before it, selected
                        // before the node is removed.
                        n.Parent.Children[index - 1].IsSelected = true;
                        n.Delete();

                    }
                    else
                    {
                        // Example: deleting index 1 of three children removes it, then selects the
                        // former index 2, which is now at index 1.
                        ManifestViewModelBase p = n.Parent;
                        n.Delete();
                        p.Children[index].IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any selected node qualifies, including the root, which OnDelete then leaves alone.
        /// </summary>
        private bool CanDelete()
        {
            return (SelectedItem != null) ;
        }
    }
}

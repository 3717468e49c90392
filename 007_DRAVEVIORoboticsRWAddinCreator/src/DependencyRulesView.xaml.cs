/*
 * Code-behind that copies WPF ListBox and TreeView selections into the DependencyRulesViewModel
 * held in DataContext, and builds the dependency feature tree when the control loads. On load the
 * view model reads its dependency text file and displays the rules, and then the tree is rebuilt.
 * With no category information the tree is a flat list of features. Otherwise it lists the
 * features first, then one bold node per category, with nested groups and group features added
 * recursively. Feature nodes carry the feature identity in Tag, while group and category nodes
 * carry the markers "Group" and "Category". Each selection handler empties or replaces the view
 * model's selection collection before refilling it, so after an event it holds only the control's
 * current selection.
 */
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using OptionManager;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for DependencyRulesView.xaml
    /// </summary>
    public partial class DependencyRulesView : UserControl
    {
        public DependencyRulesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// it is to raise the OnSelectionChange code behind event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-casts give null for a sender that is not a ListBox or a DataContext of
            // another type. The sender check below skips the copy in that case.
            ListBox selectedFeatureItem = sender as ListBox;
            DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;
            //Clear selectedFeatureItems item
            dependencyViewModel.SelectedFeatureItems = new ObservableCollection<FeaturePropertyViewModel>();

            if (selectedFeatureItem != null && DataContext != null)
            {
                if (selectedFeatureItem.SelectedItems.Count > 0)
                {
                    foreach(var item in selectedFeatureItem.SelectedItems)
                    {
                        // SelectedItems holds every selected entry when multi-selection is on. The
                        // as-cast adds null for any entry that is not a FeaturePropertyViewModel.
                        dependencyViewModel.SelectedFeatureItems.Add(item as FeaturePropertyViewModel);
                    }
                }
                // SelectedItem is the first entry of the current selection, or null when nothing
                // is selected, so a cleared list also clears SelectedFeatureItem.
                if (dependencyViewModel != null)
                    dependencyViewModel.SelectedFeatureItem = selectedFeatureItem.SelectedItem as FeaturePropertyViewModel;
            }
        }

        private void OnOrDependencyOptionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox selectedOrDependencyOptionItem = sender as ListBox;
            if (selectedOrDependencyOptionItem != null && DataContext != null)
            {
                DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;             
                
                // Unlike OnSelectionChanged, the existing collection is cleared in place rather
                // than replaced, so references to it keep seeing the live selection of the OR
                // options list.
                dependencyViewModel.SelectedOrDependencyOptionItems.Clear();

                if (selectedOrDependencyOptionItem.SelectedItems.Count > 0)
                {
                    // A foreach with a string iteration variable casts each selected item
                    // explicitly, so every item in this list must be a string or an
                    // InvalidCastException is thrown.
                    foreach(string item in selectedOrDependencyOptionItem.SelectedItems)
                    {
                        dependencyViewModel.SelectedOrDependencyOptionItems.Add(item);
                    }
                }
            }
        }

        private void OnAndDependencyOptionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox selectedAndDependencyOptionItem = sender as ListBox;
            if (selectedAndDependencyOptionItem != null && DataContext != null)
            {
                DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;             
                
                // Same clear-and-refill as the OR options handler, applied to the AND options list
                // and SelectedAndDependencyOptionItems.
                dependencyViewModel.SelectedAndDependencyOptionItems.Clear();

                if (selectedAndDependencyOptionItem.SelectedItems.Count > 0)
                {
                    foreach(string item in selectedAndDependencyOptionItem.SelectedItems)
                    {
                        dependencyViewModel.SelectedAndDependencyOptionItems.Add(item);
                    }
                }
            }
        }

        private void OnDependencyGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox selectedDependencyGroupItem = sender as ListBox;
            if (selectedDependencyGroupItem != null && DataContext != null)
            {
                DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;
                if (dependencyViewModel != null)
                {
                    dependencyViewModel.SelectedDependencyGroupItem = selectedDependencyGroupItem.SelectedItem as string;
                    // When the selection is cleared, SelectedItem is null and SelectedIndex is -1.
                    // Both values are passed on, so the view model receives null and -1 on
                    // deselect.
                    dependencyViewModel.SelectedDependencyGroupItemIndex = selectedDependencyGroupItem.SelectedIndex;
                }
            }
        }

        private void OnDependencyViewLoaded(object sender, RoutedEventArgs e)
        {
            DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;
            // The file must be read before DisplayDependencies and before the tree is built,
            // because the tree is filled from the view model's feature and category data.
            dependencyViewModel.ReadFromProductDependencyDataTextFile();

            //Display the dependency rules saved in text file
            dependencyViewModel.DisplayDependencies();

            // Loaded can fire more than once, for example when the control is shown again, so the
            // tree is emptied first to avoid duplicate nodes.
            tvwDepFeatures.Items.Clear();
            // Flat mode applies only when there is no category information. Each feature becomes a
            // top-level node with its display name as header and its identity as tooltip and tag.
            if (dependencyViewModel.DepenedencyFeatures != null && dependencyViewModel.DepCatInformation.Count == 0)
            {
                foreach (var item in dependencyViewModel.DepenedencyFeatures)
                {
                    TreeViewItem tvwItem = new TreeViewItem();
                    tvwItem.Header = item.DisplayName;
                    tvwItem.ToolTip = item.Identity;
                    tvwItem.Tag = item.Identity;
                    tvwDepFeatures.Items.Add(tvwItem);
                }
            }
   
            if (dependencyViewModel.DepCatInformation != null && dependencyViewModel.DepCatInformation.Count > 0)
            {
                // With categories present, the tree is built from DependencyFeaturesList and
                // DepCatInformation instead of DepenedencyFeatures.
                FillDependencyTreeView(dependencyViewModel);
            }
        }

        /// <summary>
        /// Top-level feature nodes are added first, followed by one category node per entry in
        /// DepCatInformation, so categories always appear below the ungrouped features.
        /// </summary>
        private void FillDependencyTreeView(DependencyRulesViewModel dependencyViewModel)
        {
            //Adding Features to treeview
            foreach (var item in dependencyViewModel.DependencyFeaturesList)
            {
                TreeViewItem tvwItem = new TreeViewItem();
                tvwItem.Header = item.DisplayName;
                tvwItem.ToolTip = item.Identity;
                tvwItem.Tag = item.Identity;
                tvwDepFeatures.Items.Add(tvwItem);
            }

            //Adding Category and Groups to treeview
            foreach (var catInfo in dependencyViewModel.DepCatInformation)
            {
                //Add Category to TreeView
                TreeViewItem catParent = new TreeViewItem();
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                TextBlock txtBlk = new TextBlock();
                txtBlk.Text = catInfo.Name;
                txtBlk.FontWeight = FontWeights.Bold;
                panel.Children.Add(txtBlk);
                // The category header is a horizontal panel holding bold text rather than a plain
                // string.
                catParent.Header = panel;
                // The "Category" tag marks a non-feature node. The tree selection handler passes
                // this tag on as the Identity.
                catParent.Tag = "Category";

                //Recursively add Groups and Features
                List<TreeViewItem> rootNodes = FillRecursiveTreeNodes(catInfo, dependencyViewModel);
                foreach (var item in rootNodes)
                {
                    catParent.Items.Add(item);
                }
                tvwDepFeatures.Items.Add(catParent);
            }
        }

        /// <summary>
        /// Only a CategoryInformation yields nodes. For any other object the list comes back empty.
        /// Each top-level group of the category becomes one node through FillRecursiveTreeGroups.
        /// </summary>
        private List<TreeViewItem> FillRecursiveTreeNodes(object objInfo, DependencyRulesViewModel dependencyViewModel)
        {
            List<TreeViewItem> rootNode = new List<TreeViewItem>();
            //Check if object is of type Category
            if (objInfo is CategoryInformation == true)
            {
                //Type cast to Category Information
                CategoryInformation catInfo = (CategoryInformation)objInfo;
                if (catInfo.Groups.Count() > 0)
                {
                    foreach (GroupInformation grpLevelOne in catInfo.Groups)
                    {
                        TreeViewItem tvwGroupLevelOne = FillRecursiveTreeGroups(grpLevelOne, dependencyViewModel);
                        rootNode.Add(tvwGroupLevelOne);
                    }
                }
            }
            return rootNode;
        }

        /// <summary>
        /// Builds a group node depth-first, adding subgroups before features. Example: group A
        /// holding subgroup B and feature f produces A with the children [B, f], and B is built
        /// fully before f is added.
        /// </summary>
        private TreeViewItem FillRecursiveTreeGroups(GroupInformation grpLevelOne, DependencyRulesViewModel dependencyViewModel)
        {
            //Add new Group as a node in tree
            GroupInformation currentGroup = grpLevelOne;
            TreeViewItem tvwGroup = new TreeViewItem();
            tvwGroup.Header = currentGroup.Name;
            // FontWeight is inherited by child items, so feature nodes set Normal explicitly to
            // avoid showing bold like their group.
            tvwGroup.FontWeight = FontWeights.Bold;
            tvwGroup.Tag = "Group";
            if (currentGroup.Groups.Count > 0)
            {
                List<TreeViewItem> ChildrenOfgroup = new List<TreeViewItem>();
                //recursively add all the sub groups within also
                foreach (GroupInformation subGroup in currentGroup.Groups)
                {
                    TreeViewItem tvwSubGroup = FillRecursiveTreeGroups(subGroup, dependencyViewModel);
                    ChildrenOfgroup.Add(tvwSubGroup);
                }

                foreach (TreeViewItem item in ChildrenOfgroup)
                {
                    tvwGroup.Items.Add(item);
                }
            }

            //Loop through the features inside the group and add to treenode
            if (currentGroup.Features.Count > 0)
            {
                foreach (GroupFeatureInformation gfi in currentGroup.Features)
                {
                    TreeViewItem tvwFeature = new TreeViewItem();
                    // The header comes from the view model's display-name lookup by id. When the
                    // lookup returns null, the check below leaves the feature out of the tree.
                    tvwFeature.Header = dependencyViewModel.GetDisplayName(gfi.Id);
                    tvwFeature.Tag = gfi.Id;
                    tvwFeature.ToolTip = gfi.Id;
                    tvwFeature.FontWeight = FontWeights.Normal;
                    //Add only if node is a feature or if it is part of dependencyFeatureList
                    if (tvwFeature.Header != null)
                        tvwGroup.Items.Add(tvwFeature);
                }
            }
            return tvwGroup;
        }

        private void TreeViewDepFeatures_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView selectedFeatureItem = sender as TreeView;
            DependencyRulesViewModel dependencyViewModel = DataContext as DependencyRulesViewModel;
            //Clear selectedFeatureItems item
            dependencyViewModel.SelectedFeatureItems = new ObservableCollection<FeaturePropertyViewModel>();
         
            // SelectedItem can be null, for instance after the tree's items are cleared. In that
            // case only the emptied collection is kept and SelectedFeatureItem is left unchanged.
            if (selectedFeatureItem != null && DataContext != null && selectedFeatureItem.SelectedItem != null)
            {
                TreeViewItem tvwSelectedItem = selectedFeatureItem.SelectedItem as TreeViewItem;

                FeaturePropertyViewModel featurePropertyViewModel = new FeaturePropertyViewModel();
                // For feature and group nodes the header is a string. The tag holds the feature
                // id, or the "Group" or "Category" marker, and becomes the Identity.
                featurePropertyViewModel.DisplayName = tvwSelectedItem.Header.ToString();
                featurePropertyViewModel.Identity = tvwSelectedItem.Tag.ToString();
                dependencyViewModel.SelectedFeatureItem = featurePropertyViewModel;
            }
        }
    }
}

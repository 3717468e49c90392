/*
 * Code-behind for a WPF user control that builds a feature tree and copies list and tree
 * selections into the ConflictRulesViewModel held in DataContext. On load it has the view model
 * read product dependency data and display conflicts, then fills the tree in one of two ways. With
 * no category information, the tree is a flat list of ConflictFeatures. With category information,
 * it is the flat ConflictFeaturesList followed by bold category nodes whose groups nest
 * recursively down to feature leaves. The selection handlers write the chosen features, option
 * strings, group text and index, or a feature rebuilt from a tree node back into view model
 * properties.
 */
using DRAVEVIO.Robotics.RIM;
using OptionManager;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for ConflictRulesView.xaml
    /// </summary>

    public partial class ConflictRulesView : UserControl
    {
        public ConflictRulesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new SelectedFeatureItems collection on each change and copies every selected
        /// entry into it, so entries that are not FeaturePropertyViewModel are added as null by the
        /// as cast. When several entries are selected, SelectedFeatureItem gets
        /// ListBox.SelectedItem, which is the first of them.
        /// </summary>
        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listView = sender as ListBox;
            ConflictRulesViewModel ruleModel = this.DataContext as ConflictRulesViewModel;
            ruleModel.SelectedFeatureItems = new ObservableCollection<FeaturePropertyViewModel>();
            if (listView != null && this.DataContext != null)
            {
                if (listView.SelectedItems.Count > 0)
                {
                    foreach (var item in listView.SelectedItems)
                    {
                        ruleModel.SelectedFeatureItems.Add(item as FeaturePropertyViewModel);
                    }
                }
                if (ruleModel != null)
                {
                    ruleModel.SelectedFeatureItem = listView.SelectedItem as FeaturePropertyViewModel;
                }
            }
        }

        private void OnConflictOptionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listView = sender as ListBox;
            if (listView != null && this.DataContext != null)
            {
                ConflictRulesViewModel ruleModel = this.DataContext as ConflictRulesViewModel;
                // Clears the existing collection in place and refills it from the current
                // selection, so it always mirrors the list box. Each selected item is cast to
                // string by the foreach, and a non-string item throws InvalidCastException.
                ruleModel.SelectedConflictOptionItems.Clear();
                if (listView.SelectedItems.Count > 0)
                {
                    foreach (string item in listView.SelectedItems)
                    {
                        ruleModel.SelectedConflictOptionItems.Add(item);
                    }
                }
            }
        }

        private void OnConflictGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listView = sender as ListBox;
            if (listView != null && this.DataContext != null)
            {
                ConflictRulesViewModel ruleModel = this.DataContext as ConflictRulesViewModel;
                if (ruleModel != null)
                {
                    // With nothing selected, the item is null and the index is -1, so both
                    // properties show the empty selection.
                    ruleModel.SelectedConflictGroupItem = listView.SelectedItem as string;
                    ruleModel.SelectedConflictGroupItemIndex = listView.SelectedIndex;
                }
            }
        }

        private void OnConflictViewLoaded(object sender, RoutedEventArgs e)
        {
            var confRulesViewModel = this.DataContext as ConflictRulesViewModel;
            // The dependency data is read and conflicts displayed before the tree is built,
            // because the tree is filled from the view model's ConflictFeatures,
            // ConfCatInformation and ConflictFeaturesList.
            confRulesViewModel.ReadFromProductDependencyDataTextFile();
            confRulesViewModel.DisplayConflicts();

            // Loaded can fire again when the control is re-added to the visual tree, and clearing
            // here stops the nodes from being duplicated.
            tvwConfFeatures.Items.Clear();

            // if no categories in catalog (means standard product ) add standard categories to tree
            if (confRulesViewModel.ConflictFeatures != null && confRulesViewModel.ConfCatInformation.Count == 0)
            {
                // Each flat node stores the feature Identity in Tag, which the tree selection
                // handler later reads back as the selected Identity.
                foreach (FeaturePropertyViewModel conflictFeature in confRulesViewModel.ConflictFeatures)
                {
                    TreeViewItem conflictTreeViewItem = new TreeViewItem();
                    conflictTreeViewItem.Header = conflictFeature.DisplayName;
                    conflictTreeViewItem.Tag = conflictFeature.Identity;
                    conflictTreeViewItem.ToolTip = conflictFeature.Identity;

                    tvwConfFeatures.Items.Add(conflictTreeViewItem);
                }
            }

            // if product is customized fill the tree using category from catalog.
            if (confRulesViewModel.ConfCatInformation != null && confRulesViewModel.ConfCatInformation.Count > 0)
            {
                FillConflictTreeView(confRulesViewModel);
            }
        }

        /// <summary>
        /// Flat feature nodes come first, then one node per category. A category header is a
        /// horizontal StackPanel holding a single bold TextBlock, which is the shape the tree
        /// selection handler unwraps to recover the name.
        /// </summary>
        private void FillConflictTreeView(ConflictRulesViewModel confRulesViewModel)
        {
            foreach (FeaturePropertyViewModel feature in confRulesViewModel.ConflictFeaturesList)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = feature.DisplayName;
                item.Tag = feature.Identity;
                item.ToolTip = feature.Identity;

                tvwConfFeatures.Items.Add(item);
            }

            foreach (CategoryInformation catInfo in confRulesViewModel.ConfCatInformation)
            {
                TreeViewItem item = new TreeViewItem();
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                TextBlock textBlock = new TextBlock();
                textBlock.Text = catInfo.Name;
                textBlock.FontWeight = FontWeights.Bold;
                stackPanel.Children.Add(textBlock);
                item.Header = stackPanel;
                item.Tag = "Category";
                List<TreeViewItem> lstEquipItem = FillRecursiveTreeNodes(catInfo, confRulesViewModel);

                foreach (TreeViewItem itm in lstEquipItem)
                {
                    item.Items.Add(itm);
                }

                tvwConfFeatures.Items.Add(item);
            }
        }

        /// <summary>
        /// Only a CategoryInformation produces children, one group node per top-level group. Any
        /// other object, or a category with no groups, returns an empty list.
        /// </summary>
        private List<TreeViewItem> FillRecursiveTreeNodes(object objInfo, ConflictRulesViewModel confRulesViewModel)
        {
            List<TreeViewItem> lstTreeItem = new List<TreeViewItem>();
            if (objInfo is CategoryInformation)
            {
                CategoryInformation catInfo = (CategoryInformation)objInfo;
                if (catInfo.Groups.Count() > 0)
                {
                    foreach (GroupInformation groupLevelOne in catInfo.Groups)
                    {
                        TreeViewItem itemGrpInfo = FillRecursiveTreeGroups(groupLevelOne, confRulesViewModel);
                        lstTreeItem.Add(itemGrpInfo);
                    }
                }
            }
            return lstTreeItem;
        }

        /// <summary>
        /// Builds one bold group node tagged "Group" and adds its subgroup nodes first, then its
        /// feature leaves. For example, group A holding subgroup B with feature F becomes A &gt; B
        /// &gt; F.
        /// </summary>
        private TreeViewItem FillRecursiveTreeGroups(GroupInformation grpLevelOne, ConflictRulesViewModel confRulesViewModel)
        {
            GroupInformation grpLevelTwo = grpLevelOne;
            TreeViewItem itemGrp = new TreeViewItem();
            itemGrp.Header = grpLevelTwo.Name;
            itemGrp.FontWeight = FontWeights.Bold;
            itemGrp.Tag = "Group";
            if (grpLevelTwo.Groups.Count > 0)
            {
                List<TreeViewItem> grpLevelTreeItems = new List<TreeViewItem>();
                foreach (GroupInformation grp in grpLevelTwo.Groups)
                {
                    TreeViewItem itemSubGrp = FillRecursiveTreeGroups(grp, confRulesViewModel);
                    grpLevelTreeItems.Add(itemSubGrp);
                }
                foreach (TreeViewItem itemGrpLvl2 in grpLevelTreeItems)
                {
                    itemGrp.Items.Add(itemGrpLvl2);
                }
            }

            if (grpLevelTwo.Features.Count > 0)
            {
                foreach (GroupFeatureInformation featureInfo in grpLevelTwo.Features)
                {
                    TreeViewItem item = new TreeViewItem();
                   
                    // The leaf text comes from the view model lookup by feature id, not from the
                    // group data.
                    item.Header = confRulesViewModel.GetDisplayName(featureInfo.Id);
                    item.Tag = featureInfo.Id;
                    item.ToolTip = featureInfo.Id;
                    // FontWeight is inherited down a WPF TreeViewItem, so leaves reset it to
                    // Normal to avoid taking the bold weight of their group.
                    item.FontWeight = FontWeights.Normal;
                    // A feature whose display name lookup returns null gets no node, but the group
                    // node is still returned even if it ends up empty.
                    if (item.Header != null)
                    {
                        itemGrp.Items.Add(item);
                    }
                }
            }
            return itemGrp;
        }

        private void TreeViewConfFeatures_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tvConfFeatures = sender as TreeView;
            var confRulesViewModel = this.DataContext as ConflictRulesViewModel;
            // Only SelectedFeatureItem is set from the tree, so SelectedFeatureItems is left as a
            // new empty collection after every tree selection.
            confRulesViewModel.SelectedFeatureItems = new ObservableCollection<FeaturePropertyViewModel>();
            if (tvConfFeatures != null && this.DataContext != null && tvConfFeatures.SelectedItem != null)
            {
                TreeViewItem tvwItem = tvConfFeatures.SelectedItem as TreeViewItem;
                FeaturePropertyViewModel selItem = new FeaturePropertyViewModel();
                // A category header gives back the text of its first TextBlock, and any other
                // header gives its ToString. The Tag becomes the Identity, so a category node
                // yields "Category" and a group node yields "Group" instead of a feature id.
                selItem.DisplayName = tvwItem.Header is StackPanel panel ? (panel.Children[0] as TextBlock).Text : tvwItem.Header.ToString();
                selItem.Identity = tvwItem.Tag.ToString();
                confRulesViewModel.SelectedFeatureItem = selItem;
            }
        }
    }
}

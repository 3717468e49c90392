/*
 * Code-behind for a WPF view of manifest categories that passes the user's choices to a
 * CategoriesViewModel taken from DataContext. When the control loads, it asks the view model to
 * fill the manifest structure tree. After that, a change of tree selection sets the view model's
 * SelectedItem, and a change of list box selection sets its SelectedFeatureItem and
 * SelectedFeatureItems. Each handler looks the view model up again through DataContext, so the
 * tree and load handlers do nothing when DataContext holds another type.
 */
namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for CategoriesView.xaml
    /// </summary>
    public partial class CategoriesView : System.Windows.Controls.UserControl
    {
        public CategoriesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event to update the selected item in tree view which will update the same to preview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // Events from anything other than a TreeView are ignored, and so is a cleared
            // selection, so this handler never sets the view model's SelectedItem to null.
            System.Windows.Controls.TreeView pTreeView = sender as System.Windows.Controls.TreeView;
            if (pTreeView == null || (ViewModels.ManifestViewModelBase)pTreeView.SelectedItem == null)
            {
                return;
            }
            ViewModels.CategoriesViewModel cgViewModel = this.DataContext as ViewModels.CategoriesViewModel;
            if (cgViewModel != null)
            {
                cgViewModel.SelectedItem = pTreeView.SelectedItem as ViewModels.ManifestViewModelBase;
            }
        }

        private void TreeView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void TreeView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void TreeView_DragOver(object sender, System.Windows.DragEventArgs e)
        {
        }

        private void TreeView_Drop(object sender, System.Windows.DragEventArgs e)
        {
        }

        /// <summary>
        /// Event which will update selected feature reference item and preview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ListBox lbl = sender as System.Windows.Controls.ListBox;
            if (lbl == null || this.DataContext == null)
            {
                return;
            }
            ViewModels.CategoriesViewModel cgViewModel = this.DataContext as ViewModels.CategoriesViewModel;
            // A new collection is built on every selection change, so SelectedFeatureItems holds
            // exactly the items selected now instead of adding to earlier picks.
            cgViewModel.SelectedFeatureItems = new System.Collections.ObjectModel.ObservableCollection<ViewModels.FeaturePropertyViewModel>();

            if (cgViewModel != null)
            {
                // A ListBox's SelectedItem is the first item of its selection, so when several
                // items are selected this is only one of them.
                cgViewModel.SelectedFeatureItem = lbl.SelectedItem as ViewModels.FeaturePropertyViewModel;
            }

            if (lbl.SelectedItems.Count > 0)
            {
                foreach (object selectedItem in lbl.SelectedItems)
                {
                    cgViewModel.SelectedFeatureItems.Add(selectedItem as ViewModels.FeaturePropertyViewModel);
                }
            }
        }

        private void CategoryStructureGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void CategoriesView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The tree is filled on Loaded because the inherited DataContext is in place by then,
            // which it is not while the constructor runs.
            ViewModels.CategoriesViewModel catVM = this.DataContext as ViewModels.CategoriesViewModel;
            if (catVM != null)
            {
                catVM.FillManifestStructureTreeView();
            }
        }
    }
}

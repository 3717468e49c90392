/*
 * Code-behind for a user control that copies the list's current selection into its
 * FeatureDataViewModel, so the selection is held by the view model rather than the view.
 */
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for FeatureDataView.xaml
    /// </summary>
    public partial class FeatureDataView : UserControl
    {
        public FeatureDataView()
        {
            InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null && this.DataContext != null)
            {
                if (this.DataContext is FeatureDataViewModel vm)
                {
                    // A selection that is not a FeatureDataKeyValueViewModel, or an empty
                    // selection, sets SelectedItem to null.
                    vm.SelectedItem = listView.SelectedItem as FeatureDataKeyValueViewModel;
                }
            }
        }
    }
}

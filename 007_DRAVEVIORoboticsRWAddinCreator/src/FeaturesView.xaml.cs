/*
 * Backs the options list. It copies the ListView selection into FeaturesViewModel and selects each
 * newly added option. It toggles the Validate and Remove buttons and keeps the shared ViewService
 * validation flag in step with edits. On load, it normalises every option identity under the
 * product identity.
 */
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for FeaturesView.xaml
    /// </summary>
    public partial class FeaturesView : UserControl
    {
        public FeaturesView()
        {
            // The subscription after this call watches the ListView's item collection so additions
            // can be selected automatically.
            InitializeComponent();
            ((INotifyCollectionChanged)optionslistView.Items).CollectionChanged += optionslistView_CollectionChanged; 

        }

        /// <summary>
        /// Rebuilds SelectedItems as a new collection on each change; SelectedItem is set only when
        /// exactly one row is selected and is null for none or several.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListView;
            var viewModel = DataContext as FeaturesViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<FeaturePropertyViewModel>();
            if (list != null && DataContext != null)
            {
                if(list.SelectedItems.Count > 0)
                {
                    foreach (var item in list.SelectedItems)
                    {
                        viewModel.SelectedItems.Add(item as FeaturePropertyViewModel);
                    }
                }
                if (viewModel != null && viewModel.SelectedItems.Count == 1)
                {
                    viewModel.SelectedItem = list.SelectedItem as FeaturePropertyViewModel;
                }
                else
                {
                    viewModel.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Selecting the first added item also raises SelectionChanged, which pushes the new option
        /// into the view model.
        /// </summary>
        private void optionslistView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                optionslistView.ScrollIntoView(e.NewItems[0]);
                optionslistView.SelectedItem = e.NewItems[0];
            }
        }

        /// <summary>
        /// The flag simply mirrors the result of OnValidateFeature.
        /// </summary>
        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as FeaturesViewModel).OnValidateFeature(false))
            {
                ViewService.Instance().DoneValidation = true;
            }
            else
            {
                ViewService.Instance().DoneValidation = false;
            }
        }

        /// <summary>
        /// Any removal requires revalidation. When Features holds exactly one entry, both buttons
        /// are disabled and the flag is set back to true.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var list = sender as ListView;
            var viewModel = DataContext as FeaturesViewModel;
            if (list != null && viewModel != null)
            {
                viewModel.SelectedItem = list.SelectedItem as FeaturePropertyViewModel;
            }
            _validateFeatureButton.IsEnabled = true;
            ViewService.Instance().DoneValidation = false;
            if (viewModel.Features.Count == 1)
            {
                _removeFeatureButton.IsEnabled = false;
                _validateFeatureButton.IsEnabled = false;
                ViewService.Instance().DoneValidation = true;
            }
        }

        /// <summary>
        /// A new option enables Remove and Validate and clears the validation flag until the list
        /// is validated again.
        /// </summary>
        private void NewFeature_Click(object sender, RoutedEventArgs e)
        {
            var list = sender as ListView;
            var viewModel = DataContext as FeaturesViewModel;
            if (list != null && viewModel != null)
            {
                viewModel.SelectedItem = list.SelectedItem as FeaturePropertyViewModel;
            }
            _removeFeatureButton.IsEnabled = true;
            _validateFeatureButton.IsEnabled = true;
            ViewService.Instance().DoneValidation = false;
        }

        /// <summary>
        /// Each identity first has ".." pairs replaced by "." and is then prefixed with the product
        /// identity if it lacks it. For example, with product "p1", "opt..a" becomes "opt.a" and
        /// then "p1.opt.a". A single Replace pass turns "..." into "..", so longer runs are not
        /// fully collapsed.
        /// </summary>
        private void FeaturesView_Loaded(object sender, RoutedEventArgs e)
        {
            FeaturesViewModel viewModel = DataContext as FeaturesViewModel;
            // Options made from the categories tree enable validation when the view is shown again.
            _validateFeatureButton.IsEnabled = viewModel.Features.Count > 0;
            string ProductId = viewModel.ProductManifestViewModel.ProductDetailsViewModel.ProductId;

            foreach(var feature in viewModel.Features)
            {
                feature.Identity = feature.Identity.Replace("..", ".");
                if(!feature.Identity.StartsWith(ProductId+"."))
                {
                    feature.Identity = ProductId + "." + feature.Identity;
                }
            }
            viewModel.IsEnabled = true;
        }
    }
}

/*
 * Backs the property panel for one option (feature). It keeps the Min and Max instance choices
 * consistent and checks the option identity's format when the identity box loses focus. When the
 * identity changes, the old value is renamed in the dependency rules, conflict rules and category
 * tree. It also keeps the internal and license-required flags from both being set. The static
 * fields carry focus-time state between the GotFocus and LostFocus handlers, so GotFocus must run
 * before LostFocus for their comparisons to mean anything. Edits that change the identity or the
 * display name clear the shared ViewService validation flag.
 */
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for FeaturePropertiesView.xaml
    /// </summary>
    public partial class FeaturePropertiesView : UserControl
    {
        /// <summary>
        /// Arms the format warning: set to true on each focus gain and to false after a refusal, so
        /// one focus cycle shows the message box at most once; being static, it is one value for
        /// every instance of this view.
        /// </summary>
        private static bool assertoptionId = true;
        /// <summary>
        /// The identity as it was when the box got focus, or the last valid one while the box holds
        /// a refused identity. It is compared on focus loss to decide whether references to the old
        /// identity must be renamed.
        /// </summary>
        private static string oldOptionId = string.Empty;
        /// <summary>
        /// The identity refused at the last focus loss; it is not recorded as the old identity.
        /// </summary>
        private static string refusedOptionId;
        /// <summary>
        /// Display name captured at focus gain; compared with the trimmed text at focus loss to
        /// decide whether validation must be redone.
        /// </summary>
        private static string oldDisplayName = string.Empty;
        public FeaturePropertiesView()
        {
            // The named radio buttons only exist after InitializeComponent, so clearing them has
            // to come after it.
            InitializeComponent();

            //Initialize the status of the Min and Max Radio Buttons
            OneMinInst.IsChecked = false;
            TwoMinInst.IsChecked = false;
            ThreeMinInst.IsChecked = false;
            FourMinInst.IsChecked = false;
            OneMaxInst.IsChecked = false;
            TwoMaxInst.IsChecked = false;
            ThreeMaxInst.IsChecked = false;
            FourMaxInst.IsChecked = false;
        }

        /// <summary>
        /// Each Min handler writes its number as a string and then checks it against Max; for
        /// example, with Max "2", clicking Three gives 3 &gt; 2, so Min is cleared to null and the
        /// matching selection flag is unset, leaving no Min choice.
        /// </summary>
        private void OneMinInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MinInstances = "1";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MinInstances = null;
                viewModel.OneMinInstSelection = false;
            }
        }

        private void TwoMinInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MinInstances = "2";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MinInstances = null;
                viewModel.TwoMinInstSelection = false;
            }
        }

        private void ThreeMinInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MinInstances = "3";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MinInstances = null;
                viewModel.ThreeMinInstSelection = false;
            }
        }

        private void FourMinInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MinInstances = "4";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MinInstances = null;
                viewModel.FourMinInstSelection = false;
            }
        }

        /// <summary>
        /// The Max handlers mirror the Min ones: with Min "3", clicking Two gives 3 &gt; 2, so Max
        /// goes back to null and its selection flag is cleared.
        /// </summary>
        private void OneMaxInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MaxInstances = "1";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MaxInstances = null;
                viewModel.OneMaxInstSelection = false;
            }
        }

        private void TwoMaxInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MaxInstances = "2";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MaxInstances = null;
                viewModel.TwoMaxInstSelection = false;
            }
        }

        private void ThreeMaxInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MaxInstances = "3";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MaxInstances = null;
                viewModel.ThreeMaxInstSelection = false;
            }
        }

        private void FourMaxInst_Click(object sender, RoutedEventArgs e)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            viewModel.MaxInstances = "4";
            if (MinGreaterThanMax(viewModel.MinInstances, viewModel.MaxInstances))
            {
                viewModel.MaxInstances = null;
                viewModel.FourMaxInstSelection = false;
            }
        }

        /// <summary>
        /// Only compares when both values are present, so a null or empty side means no limit and
        /// yields false; equal values are allowed ("2","2" gives false). The warning box is shown
        /// here, so callers only undo their change.
        /// </summary>
        private bool MinGreaterThanMax(string MinInstances, string MaxInstances)
        {
            if (!string.IsNullOrEmpty(MinInstances) && !string.IsNullOrEmpty(MaxInstances))
            {
                int intMaxInst = Convert.ToInt32(MaxInstances);
                if (Convert.ToInt32(MinInstances) > intMaxInst)
                {
                    MessageBox.Show("Min Instances cannot be greater than Max Instances");
                    return true;
                    
                }
            }
            return false;
        }

        /// <summary>
        /// The "open." prefix forces the license flag off; any other identity re-enables that
        /// checkbox.
        /// </summary>
        private void OptionIdentity_LostFocus(object sender, RoutedEventArgs e)
        {
            if (optionIdentity.Text.StartsWith("open."))
            {
                isLicenseRequired.IsChecked = false;
            }
            else
            {
                isLicenseRequired.IsEnabled = true;
            }
            // The identity must start with a lowercase letter, followed only by lowercase letters,
            // digits, underscore, hyphen or dot; "my-opt.1" passes, while "Opt" and "1opt" fail.
            Regex optionIdRegex = new Regex("^[a-z][a-z0-9_\\-.]*$");
            if (!optionIdRegex.IsMatch(optionIdentity.Text) && assertoptionId)
            {
                // A refusal clears the validation flag, shows the warning, disarms further
                // warnings until the next focus gain, remembers the refused text so GotFocus will
                // not take it as the old identity, and tints the box pink.
                ViewService.Instance().DoneValidation = false;
                MessageBox.Show("The option identity shall have character in list [a-z0-9_-.]", "Incorrect Identity", MessageBoxButton.OK, MessageBoxImage.Hand);
                assertoptionId = false;
                refusedOptionId = optionIdentity.Text;
                optionIdentity.Background = new SolidColorBrush(Colors.LightPink);
            }
            else
            {
                optionIdentity.Background = new SolidColorBrush(Colors.White);
                // Only a real change starts the rename, which replaces exact string matches of the
                // old identity in the dependency rules, conflict rules and category tree.
                if (oldOptionId != optionIdentity.Text)
                {
                    UpdateDependencyFeaturesOptionIds(oldOptionId, optionIdentity.Text);
                    UpdateConflictFeaturesOptionIds(oldOptionId, optionIdentity.Text);
                    UpdateCategoryFeaturesOptionIds(oldOptionId, optionIdentity.Text);
                }
            }
        }

        /// <summary>
        /// Re-arms the warning and keeps the last valid identity as the rename source. For example,
        /// focus on "a.b", type "A" (refused), refocus: the old value stays "a.b", so correcting to
        /// "a.c" renames a.b to a.c.
        /// </summary>
        private void OptionIdentity_GotFocus(object sender, RoutedEventArgs e)
        {
            isLicenseRequired.IsEnabled = true;
            assertoptionId = true;
            if (optionIdentity.Text != refusedOptionId)
            {
                oldOptionId = optionIdentity.Text;
            }
        }

        /// <summary>
        /// Internal and license-required exclude each other: checking internal clears the license
        /// flag.
        /// </summary>
        private void OnIsInternal_Click(object sender, RoutedEventArgs e)
        {
            if (isInternal.IsChecked == true && isLicenseRequired.IsChecked == true)
            {
                isLicenseRequired.IsChecked = false;
            }
        }

        /// <summary>
        /// An identity starting with "open." can never require a license, so the click is undone;
        /// otherwise, checking license-required clears internal.
        /// </summary>
        private void OnIsLicenseRequired_Click(object sender, RoutedEventArgs e)
        {
            if(optionIdentity.Text.StartsWith("open."))
            {
                isLicenseRequired.IsChecked = false;
            }
            else
            {
                if (isInternal.IsChecked == true && isLicenseRequired.IsChecked == true)
                {
                    isInternal.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Rejects typed text containing anything other than ASCII letters, digits, underscore,
        /// dot, parentheses or hyphen, so spaces cannot be typed.
        /// </summary>
        private void OptionDisplayName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[a-zA-Z0-9_.()-]*$"))
                e.Handled = true;
        }

        private void OptionDisplayName_GotFocus(object sender, RoutedEventArgs e)
        {
            oldDisplayName = optionDisplayName.Text;
        }

        private void OptionDisplayName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trimming happens before the comparison, so adding only leading or trailing spaces
            // leaves the name unchanged and keeps the validation flag.
            optionDisplayName.Text = optionDisplayName.Text.Trim();
            if (optionDisplayName.Text != oldDisplayName)
            {
                ViewService.Instance().DoneValidation = false;
            }
        }

        /// <summary>
        /// For each dependency rule, renames the rule's own Id and every entry in both its
        /// all-features and any-features reference lists that equals the old identity.
        /// </summary>
        private void UpdateDependencyFeaturesOptionIds(string oldoptionid, string newoptionid)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            foreach (var dependency in viewModel.ProductManifestViewModel.DependencyRulesViewModel.Dependencies)
            {
                if(dependency.Id == oldoptionid)
                {
                    dependency.Id = newoptionid;
                }
                foreach (var allFeature in dependency.AllFeaturesReferencies)
                {
                    if (allFeature.Identity == oldoptionid)
                    {
                        allFeature.Identity = newoptionid;
                    }
                }
                foreach (var anyFeature in dependency.AnyFeaturesReferencies)
                {
                    if (anyFeature.Identity == oldoptionid)
                    {
                        anyFeature.Identity = newoptionid;
                    }
                }
            }
        }

        /// <summary>
        /// Renames matching references inside every conflict rule's feature list.
        /// </summary>
        private void UpdateConflictFeaturesOptionIds(string oldoptionid, string newoptionid)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            foreach (var conflicts in viewModel.ProductManifestViewModel.ConflictRulesViewModel.Conflict)
            {
                foreach (var conflict in conflicts.FeaturesReferencies)
                {
                    if (conflict.Identity == oldoptionid)
                    {
                        conflict.Identity = newoptionid;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the children of the first root node as categories and recurses from each of their
        /// children; the root and the category nodes themselves are not checked, and Root must hold
        /// at least one node.
        /// </summary>
        private void UpdateCategoryFeaturesOptionIds(string oldoptionid, string newoptionid)
        {
            FeaturePropertyViewModel viewModel = DataContext as FeaturePropertyViewModel;
            foreach (var category in viewModel.ProductManifestViewModel.CategoriesViewModel.Root[0].Children)
            {
                foreach(var groups in category.Children)
                {
                    UpdateCategoryGroupsOptionIds(groups, oldoptionid, newoptionid);
                }
            }
        }

        /// <summary>
        /// Depth-first walk: renames this node if it is a feature reference holding the old
        /// identity, then visits all its children.
        /// </summary>
        private void UpdateCategoryGroupsOptionIds(ManifestViewModelBase  MVMBase, string oldoptionid, string newoptionid)
        {
            if(MVMBase is FeatureReferenceViewModel && (MVMBase as FeatureReferenceViewModel).Identity==oldoptionid)
            {
                    (MVMBase as FeatureReferenceViewModel).Identity = newoptionid;
            }
            foreach (var item in MVMBase.Children)
            {
                UpdateCategoryGroupsOptionIds(item, oldoptionid, newoptionid);
            }
        }

        /// <summary>
        /// On Tab, selects the whole text of whichever TextBox has keyboard focus, so typing
        /// replaces it.
        /// </summary>
        private void SelectAllText(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Tab && Keyboard.FocusedElement is TextBox)
            {
                (Keyboard.FocusedElement as TextBox).SelectAll();
            }
        }
    }
}

/*
 * Validates and edits a product's identity, version and related details in a WPF form, and renames
 * feature identities across the manifest when the product id changes. Two ValidationRule classes
 * reuse the regexes that ProductDetailsView applies on focus loss, and both treat blank text as
 * valid. The product id follows a focus cycle: GotFocus records the old id and rearms static
 * flags. Then KeyboardLostFocus or LostFocus checks the new id and, once per visit, rewrites
 * features, category references, dependencies and conflicts from the old prefix to the new one.
 * Version and name boxes filter keystrokes in PreviewTextInput and push their text into the
 * ProductDetailsViewModel in DataContext; RobotWare7 add-ins use a separate semantic version grid
 * instead of ProdVer.
 */
namespace DRAVEVIO.Robotics.RWAddinCreator
{

    /// <summary>
    /// Validation Rule for semantic versioning.
    /// </summary>
    public class VersionValidationRule : System.Windows.Controls.ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            return ProductDetailsView.standardVersioningRegex.IsMatch(value.ToString()) || string.IsNullOrWhiteSpace(value.ToString()) ? 
                new System.Windows.Controls.ValidationResult(true, null) :
                new System.Windows.Controls.ValidationResult(false, "Wrong format, should be <major>.<minor>.<build>.<revision> (example: 6.00.0012.01)");
        }
    }

    /// <summary>
    /// Validation Rule for product identification ID.
    /// </summary>
    public class ProductIdValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Accepts blank text or text matching productIdRegex. "robot.tool-1" passes, "Robot.tool"
        /// fails on the capital letter, and "1tool" fails because the first character must be a
        /// lowercase letter.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            return ProductDetailsView.productIdRegex.IsMatch(value.ToString()) || string.IsNullOrWhiteSpace(value.ToString()) ? 
                new System.Windows.Controls.ValidationResult(true, null) :
                new System.Windows.Controls.ValidationResult(false, "Wrong format, The product identity shall only have character in list [a-z0-9_-.]");
        }
    }

    public partial class ProductDetailsView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Cleared after a product id is refused, so the id checks and message box in
        /// ProductId_LostFocus run once until ProductId_GotFocus sets the flag again.
        /// </summary>
        private static bool assertproductId = true;
        /// <summary>
        /// Limits the version format message box to one showing per focus visit;
        /// ProductVersion_GotFocus sets it back to true outside RobotWare7 mode.
        /// </summary>
        private static bool assertProductVersion = true;
        /// <summary>
        /// The major part has no leading zero and is followed by exactly two, four and two digits:
        /// "10.01.1629.00" matches, "01.01.1629.00" does not.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex standardVersioningRegex =
            new System.Text.RegularExpressions.Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
        /// <summary>
        /// Starts with one lowercase letter, followed by any number of lowercase letters, digits,
        /// underscores, hyphens or dots.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex productIdRegex =
            new System.Text.RegularExpressions.Regex(@"^[a-z][a-z0-9_\-.]*$");

        /// <summary>
        /// Static and shared across instances: productId is set on GotFocus, unless the box holds
        /// the id refused at the last focus loss, newProductID on LostKeyboardFocus.
        /// </summary>
        private static string productId = string.Empty;
        /// <summary>
        /// Stays null until the first refusal. It holds the exact refused text, so refocusing the
        /// box while it still shows that text keeps productId at the last accepted id, which stays
        /// the base for renaming.
        /// </summary>
        private static string refusedProductId;
        private static string newProductID = string.Empty;
        /// <summary>
        /// Per-instance results of the last id and version checks; ProductDetailsValid is set true
        /// only when both are true.
        /// </summary>
        private bool productIdValid = true;
        private bool productVersionValid = true;
        /// <summary>
        /// Set on every GotFocus and cleared after the rename pass, so feature rewriting runs at
        /// most once per visit to the id box even though both KeyboardLostFocus and LostFocus can
        /// trigger it.
        /// </summary>
        private static bool updateOtherViewDataOnce = true;

        public ProductDetailsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// To enable add dependency buttons when dependency depedency rules has expended.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpanded_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _addProdDependencyButton.IsEnabled = true;
        }

        /// <summary>
        /// To update the selected dependency in the view model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductDependency_SelectionChange(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ListView lv = sender as System.Windows.Controls.ListView;
            if (lv == null || this.DataContext == null)
            {
                return;
            }
            // Unlike the other handlers here, this one expects a ProductDependenciesViewModel as
            // DataContext; with any other DataContext nothing is set.
            ViewModels.ProductDependenciesViewModel pvm = this.DataContext as ViewModels.ProductDependenciesViewModel;
            if (pvm != null)
            {
                pvm.SelectedItem = lv.SelectedItem as ViewModels.ProductDependencyViewModel;
            }
        }

        /// <summary>
        /// To update copyright details.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompanyName_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            CopyRight.Text = "Copyright " + System.DateTime.Now.Year +
                " " + CompName.Text + ". All rights reserved.";
        }

        /// <summary>
        /// This event is called once FocusLost happens during lose of focus for product identification textbox and
        /// cross checking the content in textbox for fixed product robotware identities.
        /// Warning shall be shown while old identities are used.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductId_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // An exact, case-sensitive match on the reserved robotware identity. The text is kept
            // but shown in pink and remembered as refused.
            if (ProdIdentity.Text == "dravevio.robotics.robotware" && assertproductId)
            {
                System.Windows.MessageBox.Show("The product identity already used for robotware product. Please choose different name.", "Product Indentity",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                assertproductId = false;
                refusedProductId = ProdIdentity.Text;
                ProdIdentity.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);
                return;
            }

            ViewModels.ProductDetailsViewModel prodtEvent = (this.DataContext as ViewModels.ProductDetailsViewModel);
            // An id that fails productIdRegex marks the whole details form invalid and returns
            // before any renaming, so features keep their old prefix.
            if (!productIdRegex.IsMatch(ProdIdentity.Text) && assertproductId)
            {
                productIdValid = false;
                prodtEvent.ProductDetailsValid = false;
                System.Windows.MessageBox.Show("The product identity shall have character in list [a-z0-9_-.]",
                    "Incorrect Identity", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                assertproductId = false;
                refusedProductId = ProdIdentity.Text;
                ProdIdentity.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);
                return;
            }

            // Reaching here means the id passed, or a refusal was already shown in this focus
            // visit and the cleared assertproductId skipped both checks.
            productIdValid = true;
            prodtEvent.ProductDetailsValid = productVersionValid && productIdValid;
            ProdIdentity.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // Renames only if KeyboardLostFocus has not already done so in this visit, then moves
            // focus to the product name.
            if (updateOtherViewDataOnce)
            {
                UpdateFeatures(productId, ProdIdentity.Text);
                UpdateCategoryFeatures(productId, ProdIdentity.Text);
                UpdateDependencyFeatures(productId, ProdIdentity.Text);
                UpdateConflictFeatures(productId, ProdIdentity.Text);
                updateOtherViewDataOnce = false;
                ProdName.Focus();
            }
        }

        /// <summary>
        /// Rewrites every feature identity to sit under newproductId. Doubled dots are collapsed
        /// first; an identity under the old prefix plus a dot has that prefix swapped, and any
        /// other identity gets the new id prepended. With old "old.id" and new "new.id",
        /// "old.id.grip" becomes "new.id..grip" and then "new.id.grip", and "grip" becomes
        /// "new.id.grip". "old.idx.grip" becomes "new.id.old.idx.grip" because the old prefix must
        /// end at a dot.
        /// </summary>
        private void UpdateFeatures(string oldproductId, string newproductId)
        {
            if (oldproductId == newproductId)
            {
                return;
            }
            foreach (ViewModels.FeaturePropertyViewModel fpItem in (this.DataContext as ViewModels.ProductDetailsViewModel).ProductManifestViewModel.FeaturesViewModel.Features)
            {
                fpItem.Identity = fpItem.Identity.Replace("..", ".");
                if (fpItem.Identity.StartsWith((oldproductId + ".").Replace("..", ".")))
                {
                    string featname = fpItem.Identity.Remove(0, oldproductId.Length);
                    fpItem.Identity = (newproductId + "." + featname).Replace("..", ".");
                }
                else
                {
                    fpItem.Identity = newproductId + "." + fpItem.Identity;
                }
                // Any identity that ends up starting with "open." is set to need no license.
                if(fpItem.Identity.StartsWith("open."))
                {
                    fpItem.RequiresLicense = false;
                }
            }
            ViewService.Instance().DoneValidation = true;
        }

        /// <summary>
        /// Copies the categories display-name map, re-prefixing keys under the old id the same way
        /// as feature identities; keys under any other prefix are left out of the copy. The map is
        /// replaced only when the old one has entries. The method then passes the old id and the
        /// static newProductID field to CategoriesViewModel and lets its own walker rewrite the
        /// tree from Root[0], so Root must hold at least one node.
        /// </summary>
        private void UpdateCategoryFeatures(string oldproductId, string newproductId)
        {
            if (oldproductId == newproductId)
            {
                return;
            }
            ViewModels.ProductDetailsViewModel prodVM = this.DataContext as ViewModels.ProductDetailsViewModel;
            System.Collections.Generic.Dictionary<string, string> dictUpdate = new System.Collections.Generic.Dictionary<string, string>();
            if (prodVM.ProductManifestViewModel.CategoriesViewModel.mapDisplayName.Count > 0)
            {
                foreach (string keyData in prodVM.ProductManifestViewModel.CategoriesViewModel.mapDisplayName.Keys)
                {
                    if (keyData.StartsWith((oldproductId + ".").Replace("..", ".")))
                    {
                        string featname = keyData.Remove(0, oldproductId.Length);
                        string modified = newproductId + "." + featname;
                        dictUpdate.Add(modified.Replace("..", "."),
                            prodVM.ProductManifestViewModel.CategoriesViewModel.mapDisplayName[keyData]);
                    }
                }
                prodVM.ProductManifestViewModel.CategoriesViewModel.updatedMapDisplayName = dictUpdate;
            }

            prodVM.ProductManifestViewModel.CategoriesViewModel.oldProductID = oldproductId;
            prodVM.ProductManifestViewModel.CategoriesViewModel.newProductID = newProductID;
            prodVM.ProductManifestViewModel.CategoriesViewModel.UpdateFeatureIdentityinCategoriesRoot(prodVM.ProductManifestViewModel.CategoriesViewModel.Root[0]);
        }

        /// <summary>
        /// Walks the category tree depth first. Feature references have their identity rewritten,
        /// nodes with children are descended into, and leaves also go through
        /// ModifyFeatureIdentity. A leaf reference is therefore visited twice; the Contains check
        /// leaves it unchanged the second time once it holds newProductID.
        /// </summary>
        public void UpdateFeatureIdentityinCategoriesRoot(ViewModels.ManifestViewModelBase mfestVMBaseGroup)
        {
            foreach (ViewModels.ManifestViewModelBase mViewModel in mfestVMBaseGroup.Children)
            {
                ViewModels.FeatureReferenceViewModel featureReference = mViewModel as ViewModels.FeatureReferenceViewModel;
                if (featureReference != null)
                {
                    ModifyFeatureIdentity(featureReference);
                }

                if (mViewModel != null)
                {
                    if (mViewModel.Children.Count > 0)
                    {
                        UpdateFeatureIdentityinCategoriesRoot(mViewModel);
                    }
                    else
                    {
                        ModifyFeatureIdentity(featureReference);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the static productId and newProductID fields rather than any argument, and replaces
        /// every occurrence of the old id: with "old.id" and "new.id", "old.id.grip" becomes
        /// "new.id.grip". An identity that already contains newProductID is skipped; an empty
        /// newProductID skips every identity, because every string contains the empty string.
        /// </summary>
        private void ModifyFeatureIdentity(ViewModels.FeatureReferenceViewModel frvm)
        {
            string fIdentity = frvm.Identity;
            if (!fIdentity.Contains(newProductID))
            {
                frvm.Identity = fIdentity.Replace(productId, newProductID);
            }
        }

        /// <summary>
        /// Returns at once when the id is unchanged; otherwise walks every dependency rule in the
        /// manifest.
        /// </summary>
        private void UpdateDependencyFeatures(string oldproductid, string newproductid)
        {
            if (oldproductid == newproductid)
            {
                return;
            }
            ViewModels.ProductDetailsViewModel prodVM = this.DataContext as ViewModels.ProductDetailsViewModel;
            foreach (DRAVEVIO.Robotics.Packaging.ProductManifestDependency pdItems in prodVM.ProductManifestViewModel.DependencyRulesViewModel.Dependencies)
            {
                // A dependency id under the old id is rewritten like a feature identity; another
                // product's id is kept. Its feature references change only when under the old id.
                if (pdItems.Id.StartsWith((oldproductid + ".").Replace("..", ".")))
                {
                    string depname = pdItems.Id.Remove(0, oldproductid.Length);
                    pdItems.Id = (newproductid + "." + depname).Replace("..", ".");
                }
                // The all-of and any-of reference lists get the same prefix swap used for feature
                // identities.
                foreach (DRAVEVIO.Robotics.Packaging.ProductManifestFeatureReference fitem in pdItems.AllFeaturesReferencies)
                {
                    if (fitem.Identity.StartsWith((oldproductid + ".").Replace("..", ".")))
                    {
                        string featname = fitem.Identity.Remove(0, oldproductid.Length);
                        fitem.Identity = (newproductid + "." + featname).Replace("..", ".");
                    }
                }
                foreach (DRAVEVIO.Robotics.Packaging.ProductManifestFeatureReference anytem in pdItems.AnyFeaturesReferencies)
                {
                    if (anytem.Identity.StartsWith((oldproductid + ".").Replace("..", ".")))
                    {
                        string featname = anytem.Identity.Remove(0, oldproductid.Length);
                        anytem.Identity = (newproductid + "." + featname).Replace("..", ".");
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same prefix swap to every feature reference of every conflict rule;
        /// identities under another prefix are kept.
        /// </summary>
        private void UpdateConflictFeatures(string oldproductid, string newproductid)
        {
            if (oldproductid == newproductid)
            {
                return;
            }
            ViewModels.ProductDetailsViewModel prodVM = this.DataContext as ViewModels.ProductDetailsViewModel;
            foreach (DRAVEVIO.Robotics.Packaging.ProductManifestConflict conflict in prodVM.ProductManifestViewModel.ConflictRulesViewModel.Conflict)
            {
                foreach (DRAVEVIO.Robotics.Packaging.ProductManifestFeatureReference fitem in conflict.FeaturesReferencies)
                {
                    if (fitem.Identity.StartsWith((oldproductid + ".").Replace("..", ".")))
                    {
                        string featname = fitem.Identity.Remove(0, oldproductid.Length);
                        fitem.Identity = (newproductid + "." + featname).Replace("..", ".");
                    }
                }
            }
        }

        /// <summary>
        /// Rejects any typed chunk containing a character other than a letter, digit, underscore or
        /// hyphen, so spaces and dots cannot be typed into the name.
        /// </summary>
        private void ProductName_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^[a-zA-Z0-9_-]*$"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Input typed over a selected "0" is let through unchecked, so a lone zero can be
        /// overwritten.
        /// </summary>
        private void MajorMinorPatch_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (((System.Windows.Controls.TextBox)e.Source).SelectedText == "0")
            {
                return;
            }

            // Like the pre-release and build checks, this tests the current text with the input
            // appended, as if typed at the end wherever the caret is. The result must be a number
            // without leading zeros: "0" then "5" is refused, while "1" then "0" gives "10".
            if (!System.Text.RegularExpressions.Regex.IsMatch((((System.Windows.Controls.TextBox)e.Source).Text) + e.Text,
                @"^(0|[1-9]\d*)$"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A dot is let through when the text does not already end with one, because the regex
        /// below refuses a trailing dot and "alpha." could otherwise never be typed on the way to
        /// "alpha.1". Any input is let through while the text starts with a dot. Other input must
        /// leave dot-separated identifiers in which all-digit ones have no leading zero: "rc.01" is
        /// refused, "rc.0a" is accepted.
        /// </summary>
        private void PreRelease_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if ((e.Text == "." && !((System.Windows.Controls.TextBox)e.Source).Text.EndsWith(".")) ||
                ((System.Windows.Controls.TextBox)e.Source).Text.StartsWith("."))
            {
                return;
            }

            if (!System.Text.RegularExpressions.Regex.IsMatch((((System.Windows.Controls.TextBox)e.Source).Text) + e.Text,
                @"^((?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*)(?:\.(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*))*)?$"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the same dot rule as pre-release, but identifiers are any run of letters, digits or
        /// hyphens, so leading zeros such as "001" are allowed.
        /// </summary>
        private void Build_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e.Text == "." && !((System.Windows.Controls.TextBox)e.Source).Text.EndsWith("."))
            {
                return;
            }

            if (!System.Text.RegularExpressions.Regex.IsMatch((((System.Windows.Controls.TextBox)e.Source).Text) + e.Text,
                @"^([0-9a-zA-Z-]+(?:\.[0-9a-zA-Z-]+)*)?$"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs at the start of each visit to the id box. It rearms the id check and the one-time
        /// rename, and records the current text, trimmed and with doubled dots collapsed, as the
        /// old id that the rename will replace.
        /// </summary>
        private void ProductId_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            assertproductId = true;
            if (ProdIdentity.Text != refusedProductId)
            {
                productId = ProdIdentity.Text.Trim().Replace("..", ".");
            }
            updateOtherViewDataOnce = true;
        }

        private void ProdDescription_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Flattens a multi-line description to one line by turning each newline into a space.
            if (ProdDescription.Text.Contains("\n"))
            {
                ProdDescription.Text = ProdDescription.Text.Replace("\n", " ");
            }
        }

        /// <summary>
        /// This event is called once FocusLost happens during lose of focus for product version textbox and
        /// cross checking the semantic version by regular expression
        /// and show warning if the pattern of version is not correct and not identified.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductVersion_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // RobotWare7 add-ins edit their version in SemanticVersionGrid, so ProdVer is not
            // checked.
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                return;
            }

            ViewModels.ProductDetailsViewModel prodtVer = (this.DataContext as ViewModels.ProductDetailsViewModel);
            // A bad version marks the details invalid and turns the box pink on every focus loss,
            // but the message box shows only once until ProductVersion_GotFocus rearms it.
            if (!standardVersioningRegex.IsMatch(ProdVer.Text))
            {
                productVersionValid = false;
                prodtVer.ProductDetailsValid = false;
                ProdVer.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);

                if (assertProductVersion)
                {
                    System.Windows.MessageBox.Show("Please type your version in the format major.minor.build.revision." +
                        "\n\nExamples of valid versions include '2.42.0020.01', '1.01.0012.00', '10.01.1629.00'.",
                        "Incorrect version format", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    assertProductVersion = false;
                }
            }
            else
            {
                productVersionValid = true;
                prodtVer.ProductDetailsValid = productVersionValid && productIdValid;
                ProdVer.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
        }

        private void ProductVersion_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!ViewService.Instance().IsRobotWare7Addin)
            {
                assertProductVersion = true;
            }
        }

        /// <summary>
        /// Event called once edit button clicked to edit the selected dependency.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as ViewModels.ProductDetailsViewModel).DepProdIdentity =
                (ViewModels.ProductDependencyViewModel)_prodDependentListView.SelectedItem;
        }

        /// <summary>
        /// This event is called once KeyboardLostFocus happens during lose of focus for product identification textbox,
        /// for modifying other view data which are depending on productID.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductId_KeyboardLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // A reserved or malformed id is left to LostFocus, which refuses it; nothing is renamed.
            if (updateOtherViewDataOnce && ProdIdentity.Text != "dravevio.robotics.robotware" && productIdRegex.IsMatch(ProdIdentity.Text))
            {
                // Stores the accepted id in the static field that UpdateCategoryFeatures and
                // ModifyFeatureIdentity read, before any renaming runs.
                newProductID = ProdIdentity.Text;
                UpdateFeatures(productId, ProdIdentity.Text);
                UpdateCategoryFeatures(productId, ProdIdentity.Text);
                UpdateDependencyFeatures(productId, ProdIdentity.Text);
                UpdateConflictFeatures(productId, ProdIdentity.Text);
                // Cleared so ProductId_LostFocus does not rename a second time in this visit;
                // focus then moves on to the version box.
                updateOtherViewDataOnce = false;
                ProdVer.Focus();
            }
        }

        /// <summary>
        /// This event copies the entered product version to the formatted version of the product details.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductVersion_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Copies ProdVer text into the view model on every change, including text that does
            // not yet match the version format; RobotWare7 add-ins skip this.
            if (!ViewService.Instance().IsRobotWare7Addin)
            {
                (this.DataContext as ViewModels.ProductDetailsViewModel).ProductVersion =
                    ProdVer.Text;
            }
        }

        private void ProductName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Counts the non-whitespace characters before the caret, which is where the caret
            // belongs once whitespace is stripped: text "ab c" with the caret at 4 gives "abc" and
            // caret 3.
            int caretIndex = System.Text.RegularExpressions.Regex.Replace(ProdName.Text.Substring(0, ProdName.CaretIndex), @"\s", string.Empty).Length;
            ProdName.Text = System.Text.RegularExpressions.Regex.Replace(ProdName.Text, @"\s", string.Empty);
            (this.DataContext as ViewModels.ProductDetailsViewModel).ProductName =
                ProdName.Text;
            // Setting Text moves the caret to the start, so it is put back where the typing was.
            ProdName.CaretIndex = caretIndex;
        }

        private void VersionName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            (this.DataContext as ViewModels.ProductDetailsViewModel).ProductDetails.VersionName =
                VersionName.Text;
        }

        /// <summary>
        /// On Tab, selects all the text of whichever TextBox holds keyboard focus when the key
        /// event arrives.
        /// </summary>
        private void SelectAllText(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab &&
                System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox)
            {
                (System.Windows.Input.Keyboard.FocusedElement as System.Windows.Controls.TextBox).SelectAll();
            }
        }

        /// <summary>
        /// Shows exactly one version editor: the semantic version grid for RobotWare7 add-ins and
        /// the single ProdVer box otherwise, matching the IsRobotWare7Addin checks in the version
        /// handlers.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                SemanticVersionGrid.Visibility = System.Windows.Visibility.Visible;
                ProdVer.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SemanticVersionGrid.Visibility = System.Windows.Visibility.Collapsed;
                ProdVer.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}

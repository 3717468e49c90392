/*
 * A WPF dialog collects one dependent product's identity, name, platform, publisher, type and
 * min/max version, either typed in or filled from an imported .rmf manifest. The string properties
 * read and write the controls directly, so the caller passes defaults to the constructor and reads
 * the properties back after DialogResult is true. ValidationRule checks every field silently and
 * sets the OK button. The focus handlers call it and also colour the field and show a message, at
 * most once per focus visit through the static assert flags. When OK is pressed after an import,
 * the manifest is copied into the project folder and its file name is written into data.txt there.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using DRAVEVIO.Robotics.RIM;
using OptionManager;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for ProductDependencyInfoWindow.xaml
    /// </summary>
    public partial class ProductDependencyInfoWindow : Window
    {

        /// <summary>
        /// -1 means a new dependency. Otherwise it is the position in ProductDependentList of the
        /// entry being edited, which the duplicate-identity checks skip. It is static, so every
        /// instance shares it, and each constructor resets it.
        /// </summary>
        static int editingProductIndex;
        /// <summary>
        /// These values are the items of the type combo box, and their ToString names are compared
        /// with the type string given to the constructor.
        /// </summary>
        public enum dependentProdType
        {
            RobotWare,
            BootServer,
            AddIn,
            RobotWareInstaller,
            RobotOS
        }

        /// <summary>
        /// Collects product dependency information. 
        /// </summary>
        public ProductDependencyInfoWindow(ProductManifestViewModel pmvm, string defaultIdData, string defaultNameData,
            string defaultPlatformData, string defaultPublisherData ,
            string defaultMinVerData, string defaultMaxVerData,string defaultProdType)
        {
            // InitializeComponent has to run before the property setters below, because they write
            // straight into the XAML controls.
            InitializeComponent();
            this.DependentProdId = defaultIdData;
            this.DependentProdName = defaultNameData ;
            this.DependentProdPlatform = defaultPlatformData ;
            this.DependentProdPublisher = defaultPublisherData;
            // Outside RobotWare 7 mode, a value that differs from the box's current text must
            // parse as System.Version, or the Version constructor in the setter throws.
            this.DependentProdMinVersion = defaultMinVerData;
            this.DependentProdMaxVersion = defaultMaxVerData;
            this.DependentProdType = defaultProdType;

            // The type string is compared with each enum name, and a match selects that enum value
            // in the combo box.
            if (defaultProdType != null)
            {
                if (defaultProdType == dependentProdType.RobotWare.ToString())
                {
                    DependentProductTypeComboBox.SelectedItem = dependentProdType.RobotWare;
                }
                if (defaultProdType == dependentProdType.AddIn.ToString())
                {
                    DependentProductTypeComboBox.SelectedItem = dependentProdType.AddIn;
                }
                if (defaultProdType == dependentProdType.BootServer.ToString())
                {
                    DependentProductTypeComboBox.SelectedItem = dependentProdType.BootServer;
                }
                if (defaultProdType == dependentProdType.RobotWareInstaller.ToString())
                {
                    DependentProductTypeComboBox.SelectedItem = dependentProdType.RobotWareInstaller;
                }
                if(defaultProdType == dependentProdType.RobotOS.ToString())
                {
                    DependentProductTypeComboBox.SelectedItem = dependentProdType.RobotOS;
                }
            }

            // The view model supplies the existing dependency list for the duplicate checks and
            // the project folder for the OK copy.
            this.productManifestModel = pmvm;
            this.OK_Button.IsEnabled = true;
            editingProductIndex = -1;

            // An id together with a min version means the dialog was opened on an existing
            // dependency. Import is disabled, the type is locked, and the entry's position is
            // looked up.
            if (!string.IsNullOrEmpty(DependentProdId) && !string.IsNullOrEmpty(DependentProdMinVersion))
            {
                // being edited. 
                Import_Button.IsEnabled = false;
                Clear_Button.IsEnabled = true;
                DependentProductTypeComboBox.IsEnabled = false;

                if (productManifestModel.ProductDetailsViewModel.ProductDependentList != null)
                {
                    // The position of the first entry whose Identity equals the id text is kept.
                    // For example, identities [a, b, c] with id "b" give 1, and no match leaves
                    // -1.
                    int loop = 0;
                    foreach (ProductDependencyViewModel pdv in productManifestModel.ProductDetailsViewModel.ProductDependentList)
                    {
                        if (pdv.Identity == this.DependentProductId.Text)
                        {
                            editingProductIndex = loop;
                            break;
                        }
                        loop++;
                    }
                }
            }
            else
            {
                Clear_Button.IsEnabled = false;
                Import_Button.IsEnabled = true;
                DependentProductTypeComboBox.IsEnabled = true;
            }
            // Items are added in this fixed order, which differs from the enum's declaration
            // order.
            DependentProductTypeComboBox.Items.Add(dependentProdType.RobotWare);
            DependentProductTypeComboBox.Items.Add(dependentProdType.BootServer);
            DependentProductTypeComboBox.Items.Add(dependentProdType.AddIn);
            DependentProductTypeComboBox.Items.Add(dependentProdType.RobotOS);
            DependentProductTypeComboBox.Items.Add(dependentProdType.RobotWareInstaller);
        }

        /// <summary>
        /// This property and the ones after it keep no state of their own. Each one passes through
        /// to its control's Text.
        /// </summary>
        public string DependentProdId
        {
            get
            {
                return DependentProductId.Text;
            }
            set
            {
                DependentProductId.Text = value;
            }
        }

        public string DependentProdName
        {
            get
            {
                return DependentProductName.Text;
            }
            set
            {
                DependentProductName.Text = value;
            }
        }

        public string DependentProdPlatform
        {
            get
            {
                return DependentProductPlatform.Text;
            }
            set
            {
                DependentProductPlatform.Text = value ;
            }
        }

        public string DependentProdPublisher
        {
            get
            {
                return DependentProductPublisher.Text;
            }
            set
            {
                DependentProductPublisher.Text = value;
            }
        }

        public string DependentProdMinVersion
        {
            get
            {
                return DependentProductMinVersion.Text;
            }
            set
            {
                // The box is written only when the value changes. In RobotWare 7 mode the text is
                // kept as given. Otherwise it is parsed as System.Version and rewritten by
                // FormatVersionString in its major, minor and build form.
                if (value != DependentProductMinVersion.Text)
                {
                    if (ViewService.Instance().IsRobotWare7Addin)
                    {
                        DependentProductMinVersion.Text = value;
                    }
                    else
                    {
                        DependentProductMinVersion.Text = new Version(value).FormatVersionString(VersionExtensions.VersionFormat.MajorAndMinorAndBuild);
                    }
                }
            }
        }

        public string DependentProdMaxVersion
        {
            get
            {
                return DependentProductMaxVersion.Text;
            }
            set
            {
                DependentProductMaxVersion.Text = value;
            }
        }

        /// <summary>
        /// The type is held as the combo box's Text, so it is an enum name such as "AddIn".
        /// </summary>
        public string DependentProdType
        {
            get
            {
                return DependentProductTypeComboBox.Text;
            }
            set
            {
                DependentProductTypeComboBox.Text = value;
            }
        }






        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The full check runs again on click. If it fails, OK is disabled and the dialog stays
            // open with no message.
            bool assert = ValidationRule();
            if (!assert)
            {
                OK_Button.IsEnabled = false;
                return;
            }

            try
            {
                // The manifest copy and data.txt update run only for an imported manifest, and
                // not when the dialog was opened through the edit command. A dependency typed by
                // hand has no file to copy.
                if (assert && !ViewService.Instance().IsEditCommandExecuted && !string.IsNullOrEmpty(this.importFileName))
                {
                    // Path.Combine with a single argument returns that path, so this simply makes
                    // sure the project folder exists before the copy.
                    if (!Directory.Exists(Path.Combine(productManifestModel.ProjectFolder)))
                    {
                        Directory.CreateDirectory(Path.Combine(productManifestModel.ProjectFolder));
                    }

                    // Overwrite is true, so importing the same file name again replaces the
                    // earlier copy.
                    File.Copy(this.importFileName, Path.Combine(productManifestModel.ProjectFolder, Path.GetFileName(this.importFileName)), true);

                    string fileToImportName = Path.GetFileName(this.importFileName);
                    string dataFilePath = Path.Combine(productManifestModel.ProjectFolder, "data.txt");

                    // A new data.txt gets one line, for example: dependent_products = "arm.rmf".
                    if(!File.Exists(dataFilePath))
                    {
                        string dataStr = @"dependent_products = " + "\"" + fileToImportName + "\"";
                        File.WriteAllText(dataFilePath, dataStr);
                    }
                    else
                    {
                        string existingDataStr = string.Empty;

                        // The reader keeps the text after the first '=' of the last line that
                        // contains the key. For example, the line dependent_products = "a.rmf"
                        // gives the value  "a.rmf" with its leading space.
                        using (var stream = File.Open(dataFilePath, FileMode.Open, FileAccess.ReadWrite))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                String line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    line = line.Trim();
                                    if (line.Contains("dependent_products ="))
                                    {
                                        existingDataStr = line.Split(new char[] { '=' }, 2)[1];
                                    }
                                }
                            }
                        }

                        // Tracing an existing value  "a.rmf" and an import of b.rmf gives
                        // dependent_products =  "a.rmf";"b.rmf". If no line held the key, the
                        // result is dependent_products = ;"b.rmf".
                        string updateDataStr = "dependent_products = " + existingDataStr + @";" + "\"" + fileToImportName + "\"";
                        // The file is deleted and rewritten, so it ends up holding only this one
                        // line.
                        File.Delete(dataFilePath);
                        File.WriteAllText(dataFilePath, updateDataStr);

                    }
                }

              
                // Setting DialogResult to true tells the caller to read the field properties.
                DialogResult = true;
                Close();
            }
            catch (Exception exObj)
            {

                // Any failure in the copy or file update keeps the dialog open, so the entered
                // dependency is not lost.
                ViewService.Instance().ErrorMessageDialog(exObj.Message);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Each flag is true while its field may still show an error message. LostFocus clears the
        /// flag after showing one message, and GotFocus sets it again. The flags are static, so
        /// every dialog instance shares them, and ValidationRule does not read them.
        /// </summary>
        static bool assertDepProductMinVersion = true;
        static bool assertDepProductMaxVersion = true;
        static bool assertDepProductName = true;
        static bool assertDepProductId = true;
        /// <summary>
        /// The constructor assigns this field. The duplicate checks and the OK copy both
        /// dereference it.
        /// </summary>
        public ProductManifestViewModel productManifestModel;

        //  *****Product details items event handlers*****

        private void DependentProdMinVersion_LostFocus(object sender, RoutedEventArgs e)
        {
            // The OK state is updated first. The checks below only drive the message and the
            // background colour.
            ValidationRule();

            // In RobotWare 7 mode any text that SemanticVersion.TryParse accepts passes. This
            // branch shows its message without consulting the assert flag.
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                SemanticVersion sVersion;
                if (!SemanticVersion.TryParse(DependentProductMinVersion.Text, out sVersion))
                {
                    MessageBox.Show("The product min version shall follow the semantic versioning 2.0", "Product Min Version Format", MessageBoxButton.OK, MessageBoxImage.Error);
                    assertDepProductMinVersion = false;
                    DependentProductMinVersion.Background = new SolidColorBrush(Colors.LightPink);
                }
                else
                {
                    DependentProductMinVersion.Background = new SolidColorBrush(Colors.White);
                }
            }
            else
            {

                // Semicolons and commas become dots, so "6,08;0123" turns into "6.08.0123".
                // ValidationRule ran above on the text before this change, so the OK state
                // reflects the new text at the next validation.
                DependentProductMinVersion.Text = DependentProductMinVersion.Text.Replace(';', '.').Replace(',', '.');
                if (!string.IsNullOrEmpty(DependentProductMinVersion.Text))
                {
                    // The long form needs a major part with no leading zero, a two-digit minor, a
                    // four-digit build and a two-digit revision, and the short form drops the
                    // revision. "6.08.0123.45" and "6.08.0123" match, while "6.8.123" and
                    // "06.08.0123" do not.
                    Regex regx = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
                    Regex shortRegexFormat = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d$");

                    // The message appears only while the flag is still true. After that the field
                    // simply stays pink until it gets focus again.
                    if (!(regx.IsMatch(DependentProductMinVersion.Text) || shortRegexFormat.IsMatch(DependentProductMinVersion.Text))
                        && assertDepProductMinVersion)
                    {
                        MessageBox.Show("The product min version shall follow the format major.minor.build.revision (X.XX.XXXX.XX). Fill numeric value in the place of X. Revision part is optional. Min version is mandatory for dependency product information.", "Product Min Version Format", MessageBoxButton.OK, MessageBoxImage.Error);

                        assertDepProductMinVersion = false;
                        DependentProductMinVersion.Background = new SolidColorBrush(Colors.LightPink);
                    }
                    else
                    {
                        DependentProductMinVersion.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }
        }

        /// <summary>
        /// Getting focus re-arms the message for this field.
        /// </summary>
        private void DependentProdMinVersion_GotFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            assertDepProductMinVersion = true;
        }

        /// <summary>
        /// The max version is optional, so an empty box is shown white in both modes.
        /// </summary>
        private void DependentProdMaxVersion_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                if (!string.IsNullOrEmpty(DependentProductMaxVersion.Text))
                {
                    SemanticVersion sVersion;
                    if (!SemanticVersion.TryParse(DependentProductMaxVersion.Text, out sVersion))
                    {
                        MessageBox.Show("The product max version shall follow the semantic versioning 2.0", "Product Max Version Format", MessageBoxButton.OK, MessageBoxImage.Error);
                        assertDepProductMaxVersion = false;
                        DependentProductMaxVersion.Background = new SolidColorBrush(Colors.LightPink);
                    }
                    else
                    {
                        DependentProductMaxVersion.Background = new SolidColorBrush(Colors.White);
                    }
                }
                else
                {
                    DependentProductMaxVersion.Background = new SolidColorBrush(Colors.White);
                }
            }
            else
            {
                DependentProductMaxVersion.Text = DependentProductMaxVersion.Text.Replace(';', '.').Replace(',', '.');
                if (!string.IsNullOrEmpty(DependentProductMaxVersion.Text))
                {
                    Regex regx = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
                    Regex shortRegexFormat = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d$");

                    if (!(regx.IsMatch(DependentProductMaxVersion.Text) || shortRegexFormat.IsMatch(DependentProductMaxVersion.Text))
                        && assertDepProductMaxVersion)
                    {
                        // Unlike the min version, an empty max is accepted, and the message says
                        // so.
                        MessageBox.Show("The product max version shall follow the format major.minor.build.revision (X.XX.XXXX.XX) Or empty. Revision part is optional", "Product Max Version Format", MessageBoxButton.OK, MessageBoxImage.Error);
                        assertDepProductMaxVersion = false;
                        DependentProductMaxVersion.Background = new SolidColorBrush(Colors.LightPink);
                    }
                    else
                    {
                        DependentProductMaxVersion.Background = new SolidColorBrush(Colors.White);
                    }
                }
                else
                {
                    DependentProductMaxVersion.Background = new SolidColorBrush(Colors.White);
                }
            }
           
        }
        /// <summary>
        /// Getting focus re-arms the max-version message.
        /// </summary>
        private void DependentProdMaxVersion_GotFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            assertDepProductMaxVersion = true;
        }

        /// <summary>
        /// A name must start with a letter, followed by letters, digits, '_' or '-'. "Arm_1"
        /// passes, while "1Arm" and "My Arm" fail.
        /// </summary>
        private void DependentProdName_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();

            if (!string.IsNullOrEmpty(DependentProductName.Text))
            {
                Regex regx = new Regex("^[a-zA-Z][a-zA-Z0-9_-]*$");
                if (!regx.IsMatch(DependentProductName.Text) && assertDepProductName)
                {
                    MessageBox.Show("The product name shall start with a letter, and can have only alpha numeric characters without any space", "Dependent Product Name", MessageBoxButton.OK, MessageBoxImage.Error);

                    assertDepProductName = false;
                    DependentProductName.Background = new SolidColorBrush(Colors.LightPink);
                }
                else
                {
                    // A valid name also turns on Clear.
                    DependentProductName.Background = new SolidColorBrush(Colors.White);
                      Clear_Button.IsEnabled = true;
                }
            }
            else
            {
                DependentProductName.Background = new SolidColorBrush(Colors.White);     
            }
        }

        /// <summary>
        /// Getting focus re-arms the name message.
        /// </summary>
        private void DependentProdName_GotFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            assertDepProductName = true;
        }

        private void DependentProdId_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            // The id is normalised. For example, "  .My.Addin.. " is trimmed to ".My.Addin..",
            // loses its leading and trailing dots to become "My.Addin", and is lowercased to
            // "my.addin". The single Replace pass turns "a...b" into "a..b".
            DependentProductId.Text = DependentProductId.Text.Trim().TrimEnd('.').TrimStart('.').Replace("..", ".").ToLower();
            if (!string.IsNullOrEmpty(DependentProductId.Text))
            {
                //Check for repeated product identities check in other dependent products.

                if (assertDepProductId)
                {
                    // The duplicate scan skips editingProductIndex, so an edited entry does not
                    // clash with itself. On a match it returns before the format check runs.
                    if (productManifestModel.ProductDetailsViewModel.ProductDependentList != null)
                    {
                        int loop = 0;
                        foreach (ProductDependencyViewModel pdv in productManifestModel.ProductDetailsViewModel.ProductDependentList)
                        {
                            if (pdv.Identity == DependentProductId.Text && loop != editingProductIndex)
                            {
                                MessageBox.Show("The product identity already used in other dependent product", "Identity Repeated", MessageBoxButton.OK, MessageBoxImage.Error);
                                assertDepProductId = false;
                                DependentProductId.Background = new SolidColorBrush(Colors.LightPink);
                                return;
                            }
                            loop++;
                        }
                        // No duplicate was found, so the field goes back to white.
                        if (assertDepProductId)
                        {
                            DependentProductId.Background = new SolidColorBrush(Colors.White);
                        }
                    }
                }

                // The id must start with a lowercase letter. For example, "my.addin-2" passes and
                // "2addin" fails.
                Regex regx = new Regex("^[a-z][a-z0-9^_\\-^.]*$");
                if (!regx.IsMatch(DependentProductId.Text) && assertDepProductId)
                {
                    MessageBox.Show("The product identity shall have character in list [a-z0-9_-.]", "Incorrect Identity", MessageBoxButton.OK, MessageBoxImage.Error);

                    assertDepProductId = false;
                    DependentProductId.Background = new SolidColorBrush(Colors.LightPink);
                }
                else
                {
                    DependentProductId.Background = new SolidColorBrush(Colors.White);
                }

            }
            else
            {
                DependentProductId.Background = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Getting focus re-arms the id message.
        /// </summary>
        private void DependentProdId_GotFocus(object sender, RoutedEventArgs e)
        {
            ValidationRule();
            assertDepProductId = true;
        }


            #region Validation

            /// <summary>
            /// OK is enabled first, and the first failing check disables it and returns false. The
            /// order is name, id (duplicate, then format), min version, then max version. No
            /// messages or colours are set here, so every focus handler and the OK click can call
            /// it.
            /// </summary>
            private bool ValidationRule()
            {
            OK_Button.IsEnabled = true;


            //  *****Product details items check*****
            //  Check if the product name is start with letter and contains only alpha numeric characters.
            if (!string.IsNullOrEmpty(DependentProductName.Text))
            {
                Regex regx = new Regex("^[a-zA-Z][a-zA-Z0-9_-]*$");
                if (!regx.IsMatch(DependentProductName.Text))
                {
                    OK_Button.IsEnabled = false;
                    return false;

                }
            }
            else
            {
                OK_Button.IsEnabled = false;
                return false;
            }

            //Check for repeated product identities check in other dependent products.
            if (!string.IsNullOrEmpty(DependentProductId.Text))
            {
                // This is the same duplicate rule as in the id's LostFocus handler, skipping the
                // entry being edited.
                if (productManifestModel.ProductDetailsViewModel.ProductDependentList != null)
                {
                    int loop = 0;
                    foreach (ProductDependencyViewModel pdv in productManifestModel.ProductDetailsViewModel.ProductDependentList)
                    {
                        if (pdv.Identity == DependentProductId.Text && loop != editingProductIndex)
                        {
                            OK_Button.IsEnabled = false;
                            return false;
                        }
                        loop++;
                    }
                }

                Regex regx = new Regex("^[a-z][a-z0-9^_\\-^.]*$");
                if (!regx.IsMatch(DependentProductId.Text))
                {
                    OK_Button.IsEnabled = false;
                    return false;
                }
            }
            else
            {
                OK_Button.IsEnabled = false;
                return false;
            }

            //Check for Version format validation and empty field check.
            if (string.IsNullOrEmpty(DependentProductMinVersion.Text.Trim()))
            {
                OK_Button.IsEnabled = false;
                return false;
            }
            else
            {
                // The min version is mandatory. Text that is only whitespace counts as empty, but
                // the patterns then match the untrimmed text, so " 6.08.0123" fails.
                if (!ViewService.Instance().IsRobotWare7Addin)
                {
                    if (!string.IsNullOrEmpty(DependentProductMinVersion.Text.Trim()))
                    {                     
                        Regex regx = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
                        Regex shortRegexFormat = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d$");

                        if (!(regx.IsMatch(DependentProductMinVersion.Text) || shortRegexFormat.IsMatch(DependentProductMinVersion.Text)))
                        {
                            OK_Button.IsEnabled = false;
                            return false;
                        }
                    }
                    else
                    {
                        OK_Button.IsEnabled = false;
                        return false;
                    }
                }
                else
                {
                    SemanticVersion sVersion;
                    if(!SemanticVersion.TryParse(DependentProductMinVersion.Text, out sVersion))
                    {
                        OK_Button.IsEnabled = false;
                        return false;
                    }
                }
            }

            // The max version is optional, and it is checked only when its box holds something
            // other than whitespace.
            if (!string.IsNullOrEmpty(DependentProductMaxVersion.Text.Trim()))
            {
                if (!ViewService.Instance().IsRobotWare7Addin)
                {
                    if (!string.IsNullOrEmpty(DependentProductMaxVersion.Text))
                    {
                        Regex regx = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
                        Regex shortRegexFormat = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d$");

                        if (!(regx.IsMatch(DependentProductMaxVersion.Text) || shortRegexFormat.IsMatch(DependentProductMaxVersion.Text)))
                        {
                            OK_Button.IsEnabled = false;
                            return false;
                        }
                    }
                    else
                    {
                        OK_Button.IsEnabled = false;
                        return false;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(DependentProductMaxVersion.Text))
                    {
                        SemanticVersion sVersion;
                        if (!SemanticVersion.TryParse(DependentProductMaxVersion.Text, out sVersion))
                        {
                            OK_Button.IsEnabled = false;
                            return false;
                        }
                    }
                }
            }
            
            // This call can only disable Clear, which it does when all six boxes are empty. It
            // never enables Clear.
            EnableClearButton();
            // Every check passed to reach this point, so this returns the OK state set at the top.
            return OK_Button.IsEnabled;
        }

        private void EnableClearButton()
        {
            if(string.IsNullOrEmpty(DependentProductName.Text) && string.IsNullOrEmpty(DependentProductId.Text) && string.IsNullOrEmpty(DependentProductPlatform.Text) 
                && string.IsNullOrEmpty(DependentProductPublisher.Text) && string.IsNullOrEmpty(DependentProductMinVersion.Text) 
                && string.IsNullOrEmpty(DependentProductMaxVersion.Text))
            {
                Clear_Button.IsEnabled = false;
            }
        }

            #endregion

           /// <summary>
           /// This stays empty until a manifest is chosen. When it is non-empty, OK copies that
           /// file and updates data.txt.
           /// </summary>
           string importFileName = string.Empty;

        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            // This clears the edit flag so that the OK handler will copy the imported manifest.
            ViewService.Instance().IsEditCommandExecuted = false;

            OpenFileDialog openFileDialogBox = new OpenFileDialog();
            openFileDialogBox.Filter = "Manifest files (.rmf)|*.rmf";
            bool? result = openFileDialogBox.ShowDialog();

            if (result == true)
            {
                //Read the rmf file
                ProductManifestReader reader = null;

                try
                {
                    // Only OptionManagerException is caught and reported here. Any other exception
                    // from the reader is not handled in this method.
                    reader = ProductManifestReader.ProductManifestFileReader(openFileDialogBox.FileName);
                }
                catch (OptionManagerException mfException)
                {
                    MessageBox.Show("Problem in reading product manifest file. \n\n " + mfException.Message, "Product Manifest Parse Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (reader != null)
                {
                    // An import whose manifest id is already in the list is refused with a
                    // warning, and the form is left unchanged.
                    if (productManifestModel.ProductDetailsViewModel.ProductDependentList != null)
                    {
                        foreach (ProductDependencyViewModel pvm in productManifestModel.ProductDetailsViewModel.ProductDependentList)
                        {
                            if (pvm.Identity == reader.ProductInfo.Id)
                            {
                               MessageBox.Show("Same product added earlier. Please edit the existing product Min Max version if you need to cover the range.", "Dependent Product Exist", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                    }

                    DependentProductName.Text = reader.ProductInfo.Name;
                    DependentProductId.Text = reader.ProductInfo.Id;
                    // The platform is forced to "All". Min and max are both set to the manifest's
                    // version, so for example 1.2.0 gives the range 1.2.0 to 1.2.0. Writing the
                    // box Text directly also skips the min-version property's reformatting.
                    DependentProductPlatform.Text = "All";
                    DependentProductTypeComboBox.Text = reader.ProductInfo.ProductType.ToString();
                    DependentProductTypeComboBox.IsEnabled = false;
                    DependentProductPublisher.Text = reader.ProductInfo.Publisher;
                    DependentProductMinVersion.Text = reader.ProductInfo.Version;
                    DependentProductMaxVersion.Text = reader.ProductInfo.Version;


                    Clear_Button.IsEnabled = true;
                }
                // Validation runs on the filled form, and the file name is then recorded for the
                // OK copy.
                OK_Button.IsEnabled = this.ValidationRule();
                this.importFileName = openFileDialogBox.FileName;
            }

        }

        private void OnProductTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            //Nothing is selected, e.g. while the window starts or after clearing.
            ComboBox cb = sender as ComboBox;
            // SelectedIndex -1, for example after Clear, leaves the type text as it is.
            if (cb != null && cb.SelectedIndex == -1) return;

            // Get selected product type and set in respective property
            DependentProdType = DependentProductTypeComboBox.SelectedItem.ToString();

        }

        private void DependentProdId_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Every field and the type selection are reset. Import and the type box are re-enabled,
        /// and OK is disabled because the name is now empty.
        /// </summary>
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            DependentProductName.Text = "";
            DependentProductId.Text = "";
            DependentProductPublisher.Text = "";
            DependentProductMinVersion.Text = "";
            DependentProductMaxVersion.Text = "";
            DependentProductPlatform.Text = "";

            DependentProductTypeComboBox.SelectedIndex = -1;
            DependentProductTypeComboBox.IsEnabled = true;

            Import_Button.IsEnabled = true;
            Clear_Button.IsEnabled = false;
            OK_Button.IsEnabled = false;
        }
    }
}

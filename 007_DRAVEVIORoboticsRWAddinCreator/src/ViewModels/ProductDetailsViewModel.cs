/*
 * Backs the product details page of the add-in creator. It reads and writes the project's manifest
 * product fields and keeps an observable list of dependency wrappers with add, edit and remove
 * commands. For manifest version 2.0 projects it also loads the semantic version into five parts
 * that rebuild the version string on every change. Nearly every setter writes straight into
 * projectModel.ProductManifest.Product and sets the shared dirty flag. Removing a dependency also
 * rewrites the dependent_products line of data.txt in the project folder, deletes the package
 * file, refreshes the dependency and conflict rules view models, and raises
 * Productdependencyremoved.
 */
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;
using DRAVEVIO.Robotics.RWAddinCreator.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    //Fields
    public class ProductDetailsViewModel : ObservableObject
    {
        #region private
        /// <summary>
        /// Every product property reads and writes through projectModel.ProductManifest.Product, so
        /// edits land directly in the project's manifest.
        /// </summary>
        private ProjectModel projectModel;
        /// <summary>
        /// Button enable states. Their public setters only accept a value while the list has items
        /// and a selection is set, so the rest of the class writes these fields directly and raises
        /// the notifications itself.
        /// </summary>
        private bool isRemoveEnable;
        private bool isEditEnable;
        /// <summary>
        /// The dependency chosen in the list. The remove handler sets it from the ListView's
        /// selected item, and the edit handler looks up its index by Identity.
        /// </summary>
        private ProductDependencyViewModel depProdIdentity;
        private RelayCommand addProductDependencyCommand;
        private RelayCommand removeProductDependencyCommand;
        private RelayCommand editProductDependencyCommand;
        private ObservableCollection<ProductDependencyViewModel> productDependentList = new ObservableCollection<ProductDependencyViewModel>();
        private ProductManifestViewModel productManifestViewModel;
        /// <summary>
        /// Starts at 0, not -1. Before any selection, the checks against -1 pass, so a non-empty
        /// list enables edit and remove at load.
        /// </summary>
        private int selectedItemList;
        /// <summary>
        /// Raw version parts as entered. The Major, Minor, Patch, PreRelease and Build getters
        /// substitute "1", "0", "0", "" and "" when a part is null or empty.
        /// </summary>
        private string major;
        private string minor;
        private string patch;
        private string prerelease;
        private string build;
        /// <summary>
        /// AddIn is the only product type offered to the view.
        /// </summary>
        private static ProductManifestProductType[] ProductTypeOptionsDefault = {
            ProductManifestProductType.AddIn
        };

        #endregion

        #region Events

        public delegate bool ProductDependencyRemoval();
        public event ProductDependencyRemoval Productdependencyremoved;

        /// <summary>
        /// Returns the handlers' result (for a multicast delegate, the last handler's), or false
        /// when nothing is subscribed.
        /// </summary>
        protected bool OnProductdependencyremoved()
        {
            return Productdependencyremoved?.Invoke() ?? false;
        }
        #endregion
        #region Constructors
        /// <summary>
        /// productDetailsModel must not be null, yet its Name is the only value taken from it; the
        /// version comes from projModel's manifest product. Dependencies are wrapped in the given
        /// order, and the remove handler later uses a list index to pick the matching path in
        /// data.txt.
        /// </summary>
        public ProductDetailsViewModel(ProductManifestViewModel productManifesViewModel, ProjectModel projModel, ProductManifestProduct productDetailsModel, List<ProductManifestProductDependency> productDependencies)
        {
            if (productDetailsModel == null)
            {
                throw new ArgumentNullException("productDetailsModel");
            }
            projectModel = projModel;
            productManifestViewModel = productManifesViewModel;
            // Only manifest version "2.0" sets the shared IsRobotWare7Addin flag, which the
            // visibility properties read. This constructor never resets the flag for other
            // versions.
            if (projModel.ProductManifest.ProductManifestVersion == "2.0")
            {
                ViewService.Instance().IsRobotWare7Addin = true;
                SemanticVersion semVer;
                // When parsing fails, the parts are copied from semVer as TryParse left it into the
                // fields only, so the stored version is not rebuilt from them.
                bool versionSuccess = SemanticVersion.TryParse(projectModel.ProductManifest.Product.VersionFormatted, out semVer);
                // On success the parts go through the public setters, and each one rebuilds
                // VersionName and VersionFormatted and marks the project dirty. Tracing
                // "2.3.4-beta+7": after Major the name is "2.0.0", after Minor "2.3.0", after
                // Patch "2.3.4", after PreRelease "2.3.4-beta", and after Build the formatted
                // version is "2.3.4-beta+7".
                if (versionSuccess)
                {
                    Major = semVer.Major.ToString();
                    Minor = semVer.Minor.ToString();
                    Patch = semVer.Patch.ToString();
                    PreRelease = semVer.PreRelease;
                    Build = semVer.Build;
                }
                else
                {
                    //if converting semantic version is not valid 
                    major = semVer.Major.ToString();
                    minor = semVer.Minor.ToString();
                    patch = semVer.Patch.ToString();
                    prerelease = semVer.PreRelease;
                    build = semVer.Build;
                }
            }
            // Items are added through the collection, which raises its own change events; button
            // state is only set after the loop.
            foreach (ProductManifestProductDependency dependency in productDependencies)
            {
                ProductDependentList.Add(new ProductDependencyViewModel(dependency));
            }

            // Goes through the ProductName setter. If the name differs from the stored one, it is
            // trimmed, the project is marked dirty, and Description is overwritten with "<name>
            // AddIn".
            this.ProductName = productDetailsModel.Name;

            // With selectedItemList still at its initial 0, any loaded dependency enables edit and
            // remove.
            if ((productDependentList.Count > 0) && (selectedItemList != -1))
            {
                this.isEditEnable = true;
                this.isRemoveEnable = true;
                RaisePropertyChanged("IsEditEnable");
                RaisePropertyChanged("IsRemoveEnable");
            }
            // Set unconditionally; this auto-property raises no change notification.
            ProductDetailsValid = true;

        }

        #endregion

        #region Private Methods
        private void SetDirty()
        {
            IsDirtyTracker.Instance.IsDirty = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Here Type is an enum value, unlike the string type each dependency wrapper holds.
        /// </summary>
        public ProductManifestProductType ProductType
        {
            get
            {
                return this.projectModel.ProductManifest.Product.Type;
            }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Type)
                {
                    this.projectModel.ProductManifest.Product.Type = value;
                    this.SetDirty();
                    RaisePropertyChanged("ProductType");
                }
            }
        }

        /// <summary>
        /// Every caller and instance gets the same static array.
        /// </summary>
        public static ProductManifestProductType[] ProductTypeOptions => ProductTypeOptionsDefault;

        /// <summary>
        /// The private setter does not mark the project dirty.
        /// </summary>
        public ProductManifestProduct ProductDetails
        {
            get { return this.projectModel.ProductManifest.Product; }
            private set
            {
                if (value != this.projectModel.ProductManifest.Product)
                {
                    this.projectModel.ProductManifest.Product = value;
                    RaisePropertyChanged("ProductDetails");
                }
            }
        }

        /// <summary>
        /// Normalised the same way as a dependency Identity: " Robot..Tool " is stored as
        /// "robot.tool". The comparison uses the raw value, so a differently spaced or cased entry
        /// still writes and marks dirty.
        /// </summary>
        public string ProductId
        {
            get { return this.projectModel.ProductManifest.Product.Identity; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Identity)
                {
                    this.projectModel.ProductManifest.Product.Identity = value.Trim().Replace("..", ".").ToLower();
                    this.SetDirty();
                    RaisePropertyChanged("ProductId");
                }
            }

        }

        /// <summary>
        /// Trims before storing, so " Gripper " becomes "Gripper" and Description becomes "Gripper
        /// AddIn". Any name change replaces a hand-edited description.
        /// </summary>
        public string ProductName
        {
            get { return this.projectModel.ProductManifest.Product.Name; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Name)
                {
                    this.projectModel.ProductManifest.Product.Name = value.Trim();
                    this.SetDirty();
                    RaisePropertyChanged("ProductName");

                    //Auto set product description.
                    this.Description = this.ProductName + " AddIn";
                    RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Writes VersionFormatted directly and leaves the version-part fields untouched. The two
        /// can disagree until one of the part setters rebuilds the string.
        /// </summary>
        public string ProductVersion
        {
            get { return this.projectModel.ProductManifest.Product.VersionFormatted; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.VersionFormatted)
                {
                    this.projectModel.ProductManifest.Product.VersionFormatted = value;
                    this.SetDirty();
                    RaisePropertyChanged("ProductVersion");
                }
            }
        }

        public bool ProductDetailsValid
        {
            get;
            set;
        }

        /// <summary>
        /// No equality check: every assignment, including those made by each version-part setter,
        /// marks the project dirty and notifies.
        /// </summary>
        public string VersionName
        {
            get { return this.projectModel.ProductManifest.Product.VersionName; }
            set
            {
                this.projectModel.ProductManifest.Product.VersionName = value;
                this.SetDirty();
                RaisePropertyChanged("VersionName");
            }
        }

        /// <summary>
        /// Bound as CompanyName but stored in the product's Publisher field.
        /// </summary>
        public string CompanyName
        {
            get { return this.projectModel.ProductManifest.Product.Publisher; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Publisher)
                {
                    this.projectModel.ProductManifest.Product.Publisher = value;
                    this.SetDirty();
                    RaisePropertyChanged("CompanyName");
                }
            }
        }

        public string CompanyUrl
        {
            get { return this.projectModel.ProductManifest.Product.CompanyUrl; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.CompanyUrl)
                {
                    this.projectModel.ProductManifest.Product.CompanyUrl = value;
                    this.SetDirty();
                    RaisePropertyChanged("CompanyUrl");
                }
            }
        }

        public string Copyright
        {
            get { return this.projectModel.ProductManifest.Product.Copyright; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Copyright)
                {
                    this.projectModel.ProductManifest.Product.Copyright = value;
                    this.SetDirty();
                    RaisePropertyChanged("Copyright");
                }
            }
        }

        public string Description
        {
            get { return this.projectModel.ProductManifest.Product.Description; }
            set
            {
                if (value != this.projectModel.ProductManifest.Product.Description)
                {
                    this.projectModel.ProductManifest.Product.Description = value;
                    this.SetDirty();
                    RaisePropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// The value is ignored when the list is empty or the selection is -1, so in that state
        /// neither true nor false reaches the field.
        /// </summary>
        public bool IsRemoveEnable
        {
            get { return isRemoveEnable; }
            set
            {
                if ((productDependentList.Count > 0) && (selectedItemList != -1))
                {

                    isRemoveEnable = value;
                    RaisePropertyChanged("IsRemoveEnable");
                }
            }
        }
        /// <summary>
        /// Same guard as IsRemoveEnable.
        /// </summary>
        public bool IsEditEnable
        {
            get { return isEditEnable; }
            set
            {
                if ((productDependentList.Count > 0) && (selectedItemList != -1))
                {
                    isEditEnable = value;
                    RaisePropertyChanged("IsEditEnable");

                }
            }
        }
        public ProductDependencyViewModel DepProdIdentity
        {
            get { return depProdIdentity; }
            set
            {
                depProdIdentity = value;
                RaisePropertyChanged("DepProdIdentity");
            }
        }
        /// <summary>
        /// Replacing the collection enables edit and remove when the new one has items and a
        /// selection is set; it never disables them.
        /// </summary>
        public ObservableCollection<ProductDependencyViewModel> ProductDependentList
        {
            get { return productDependentList; }
            set
            {
                productDependentList = value;
                RaisePropertyChanged("ProductDependentList");
                if ((productDependentList.Count > 0) && (selectedItemList != -1))
                {
                    this.isEditEnable = true;
                    this.isRemoveEnable = true;
                    RaisePropertyChanged("IsEditEnable");
                    RaisePropertyChanged("IsRemoveEnable");
                }
            }
        }
        /// <summary>
        /// Created on first access and then reused; CanAddProductDependency always allows
        /// execution.
        /// </summary>
        public ICommand AddProductDependencyCommand
        {
            get
            {
                if (addProductDependencyCommand == null)
                {
                    addProductDependencyCommand = new RelayCommand(param =>
                    {
                        this.OnAddProductDependency();
                    }, param => this.CanAddProductDependency());
                }
                return addProductDependencyCommand;
            }
        }

        /// <summary>
        /// Opens the dependency dialog with every field blank, and only a true result adds an
        /// entry. The seven strings go to the wrapper's string constructor; data.txt is not touched
        /// here.
        /// </summary>
        private void OnAddProductDependency()
        {
            if (ViewService.Instance().ProductDependencyInputDialog(this.productManifestViewModel, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, out string prIdentity, out string prName,
                out string prPlatform, out string prPublisher, out string prMinVer, out string prMaxVer, out string prProductType))
            {
                this.ProductDependentList.Add(new ProductDependencyViewModel(prIdentity, prName, prPlatform, prPublisher, prMinVer, prMaxVer, prProductType));
                SetDirty();
                RaisePropertyChanged("ProductDependentList");
                if (productDependentList.Count > 0 && selectedItemList != -1)
                {
                    this.isEditEnable = true;
                    this.isRemoveEnable = true;
                    RaisePropertyChanged("IsEditEnable");
                    RaisePropertyChanged("IsRemoveEnable");
                }
            }
        }

        private bool CanAddProductDependency()
        {
            return true;
        }


        /// <summary>
        /// Has no can-execute predicate. Its parameter must be the dependency ListView itself,
        /// because the handler casts it.
        /// </summary>
        public ICommand RemoveProductDependencyCommand //Remove
        {
            get
            {
                if (removeProductDependencyCommand == null)
                {
                    removeProductDependencyCommand = new RelayCommand(this.OnRemoveProductDependencyT);
                }
                return removeProductDependencyCommand;
            }
        }

        /// <summary>
        /// Reads both the selected item and its index before asking for confirmation. The index is
        /// later used to pick the path in data.txt, so list order and path order in that file must
        /// match.
        /// </summary>
        private void OnRemoveProductDependencyT(object objProdDependencyListView)
        {
            ListView removeProdDependencylistView = (ListView)objProdDependencyListView;
            this.DepProdIdentity = (ProductDependencyViewModel)removeProdDependencylistView.SelectedItem;
            int selectedIndex = removeProdDependencylistView.SelectedIndex;
            // Only an explicit true proceeds; false or null from the dialog leaves everything
            // unchanged.
            bool? result = ViewService.Instance().ConfirmWithCancelDialog(Resources.ProductRemovalInfo + "\nProject will be saved.", "Confirm removing product dependency");
            if (result == true)
            {
                ProductDependentList.Remove(this.DepProdIdentity);
                RaisePropertyChanged("ProductDependentList");
                // Called after the list removal and before the rule refreshes, so those refreshes
                // run after data.txt has been rewritten.
                RemoveProductDependencyPathFromFile(selectedIndex);
                //Updating rules
                this.ProductManifestViewModel.DependencyRulesViewModel.GetObsoleteFeatures();
                this.ProductManifestViewModel.DependencyRulesViewModel.ReadFromProductDependencyDataTextFile();
                this.ProductManifestViewModel.DependencyRulesViewModel.UpdateObsoleteFeatures();
                this.ProductManifestViewModel.DependencyRulesViewModel.UpdateDependencies();
                //conflictRulesViewModel
                this.ProductManifestViewModel.ConflictRulesViewModel.GetObsoleteFeatures();
                this.ProductManifestViewModel.ConflictRulesViewModel.ReadFromProductDependencyDataTextFile();
                this.ProductManifestViewModel.ConflictRulesViewModel.UpdateObsoleteFeatures();
                this.ProductManifestViewModel.ConflictRulesViewModel.UpdateConflicts();

                // When the last dependency is removed, both buttons are disabled and data.txt is
                // deleted outright rather than kept with an empty dependent_products line.
                if (ProductDependentList.Count < 1)
                {
                    this.isEditEnable = false;
                    this.isRemoveEnable = false;
                    RaisePropertyChanged("IsEditEnable");
                    RaisePropertyChanged("IsRemoveEnable");

                    //Delete file when dependentList is empty
                    string filepath = Path.Combine(GetProjectFolder, "data.txt");
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                // A selection of -1 also disables both buttons, even when entries remain.
                if (selectedItemList == -1)
                {
                    this.isEditEnable = false;
                    this.isRemoveEnable = false;
                    RaisePropertyChanged("IsEditEnable");
                    RaisePropertyChanged("IsRemoveEnable");
                }
                // Raised only after a confirmed removal; its result is discarded.
                OnProductdependencyremoved();
            }
        }

        /// <summary>
        /// The index counts the non-empty ';'-separated entries of the dependent_products value.
        /// Example: with the line dependent_products = "a.rmf";"b.rmf"; and index 1, it deletes
        /// b.rmf under the project folder and rewrites the file as dependent_products =  "a.rmf";.
        /// Any exception is shown in an error dialog instead of being thrown.
        /// </summary>
        private void RemoveProductDependencyPathFromFile(int selectedIndex)
        {
            //Reload and remove ProductDependency path from file when removed from GUI
            string filePath = Path.Combine(GetProjectFolder, "data.txt");
            if (File.Exists(filePath))
            {
                string dependPackagePath = string.Empty;
                try
                {
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                    using (StreamReader read = new StreamReader(fs))
                    {
                        string line;
                        while ((line = read.ReadLine()) != null)
                        {
                            line = line.Trim();
                            // If several lines match, the last one wins; the value is everything
                            // after the first '='.
                            if (line.Contains("dependent_products ="))
                            {
                                dependPackagePath = line.Split(new[] { '=' }, 2)[1];
                            }
                        }
                    }
                    //Remove items
                    List<string> splitedString = dependPackagePath.Split(';').ToList();
                    // Empty entries, such as the one after a trailing ';', are dropped so the
                    // entry positions line up with the list indexes.
                    foreach (var itm in splitedString.ToList())
                    {
                        if (string.IsNullOrEmpty(itm))
                        {
                            splitedString.Remove(itm);
                        }
                    }
                    // Spaces and double quotes are stripped before the path is joined to the
                    // project folder; Path.Combine lets a rooted path replace the folder.
                    string path = splitedString.ElementAt(selectedIndex); //Get the path at a particular index
                    path = path.Trim(new char[] { ' ', '"' });
                    string joinedPath = Path.Combine(this.ProductManifestViewModel.ProjectFolder, path);
                    if (File.Exists(joinedPath))
                        File.Delete(joinedPath);
                    splitedString.RemoveAt(selectedIndex);

                    // finalPath starts as null, which concatenation treats as empty. With no
                    // entries left, the line becomes "dependent_products = ".
                    string finalPath = null;
                    foreach (string packages in splitedString)
                    {
                        finalPath += packages + ";";
                    }
                    string joinedDependencies = "dependent_products = " + finalPath;

                    // The whole file is replaced by this single line, dropping any other lines it
                    // had.
                    File.Delete(filePath);
                    File.WriteAllText(filePath, joinedDependencies);

                }
                catch (Exception ex)
                {
                    ViewService.Instance().ErrorMessageDialog(ex.Message);
                }
            }
        }

        public ICommand EditProductDependencyCommand
        {
            get
            {
                if (editProductDependencyCommand == null)
                {
                    editProductDependencyCommand = new RelayCommand(param =>
                    {
                        this.OnEditProductDependency();
                    }, param => this.CanEditProductDependency());

                }
                return editProductDependencyCommand;
            }
        }

        /// <summary>
        /// Sets the shared IsEditCommandExecuted flag before opening the dialog; this method does
        /// not clear it.
        /// </summary>
        private void OnEditProductDependency()
        {
            ViewService.Instance().IsEditCommandExecuted = true;
            // Finds the first entry whose Identity equals the selected one. With no match, index
            // stays 0 and the first entry is the one edited.
            int index = 0; //Get the index.
            foreach (var prodDepModel in ProductDependentList)
            {
                if (this.DepProdIdentity.Identity == prodDepModel.Identity)
                {
                    index = this.ProductDependentList.IndexOf(prodDepModel);
                    break;
                }
            }
            // The dialog is pre-filled from the entry, with Platform passed as its ToString()
            // text.
            if (ViewService.Instance().ProductDependencyInputDialog(this.productManifestViewModel, ProductDependentList[index].Identity, ProductDependentList[index].Name,
                ProductDependentList[index].Platform.ToString(), ProductDependentList[index].Publisher,
                ProductDependentList[index].VersionMin, ProductDependentList[index].VersionMax, ProductDependentList[index].ProductType, out string prIdentity,
                out string prName, out string prPlatform, out string prPublisher, out string prMinVer, out string prMaxVer, out string prProductType))
            {
                // Each field goes through the wrapper's setter, so every changed field marks dirty
                // and notifies separately; Identity is normalised there again.
                ProductDependentList[index].Identity = prIdentity;
                ProductDependentList[index].Name = prName;

                // The platform is built from substrings of the lowercased text. "rcsim" also
                // contains "rc", so it adds both flags. The earlier flags are cleared first.
                prPlatform = prPlatform.ToLower();
                ProductDependentList[index].Platform = 0;
                // Example: "Vc, Rc" lowercases to "vc, rc" and yields Vc | Rc. Text containing
                // none of the four words leaves Platform at 0.
                if (prPlatform.Contains("vc"))
                    ProductDependentList[index].Platform |= ProductManifestPlatforms.Vc;

                if (prPlatform.Contains("rc"))
                    ProductDependentList[index].Platform |= ProductManifestPlatforms.Rc;

                if (prPlatform.Contains("rcsim"))
                    ProductDependentList[index].Platform |= ProductManifestPlatforms.RcSim;

                if (prPlatform.Contains("all"))
                    ProductDependentList[index].Platform |= ProductManifestPlatforms.All;

                ProductDependentList[index].Publisher = prPublisher;
                ProductDependentList[index].VersionMin = prMinVer;
                ProductDependentList[index].VersionMax = prMaxVer;
                ProductDependentList[index].ProductType = prProductType;

                SetDirty();
                // ObservableCollection does not report changes inside its items, so this raises a
                // change for the list property itself.
                RaisePropertyChanged("ProductDependentList");
            }
        }

        private bool CanEditProductDependency()
        {
            return true;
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
        /// The same folder as ProductManifestViewModel.ProjectFolder; both data.txt lookups use it.
        /// </summary>
        public string GetProjectFolder => this.productManifestViewModel.ProjectFolder;

        /// <summary>
        /// Any value other than -1 enables edit and remove. A value of -1 leaves them as they are;
        /// they are switched off in the remove handler.
        /// </summary>
        public int SelectedItemList
        {
            get { return selectedItemList; }
            set
            {
                this.selectedItemList = value;
                RaisePropertyChanged("SelectedItemList");
                if (selectedItemList != -1)
                {
                    this.isEditEnable = true;
                    this.isRemoveEnable = true;
                    RaisePropertyChanged("IsEditEnable");
                    RaisePropertyChanged("IsRemoveEnable");
                }
            }
        }

        /// <summary>
        /// Empty input becomes "1". Each of the five version-part setters rebuilds VersionName as
        /// Major.Minor.Patch, appends "-PreRelease" when set, then stores VersionName plus "+Build"
        /// (when set) into VersionFormatted. Example: Major "" with Minor "2", Patch unset and
        /// Build "7" gives "1.2.0" and "1.2.0+7". No check is made that the parts are numeric.
        /// </summary>
        public string Major
        {
            get { return (!string.IsNullOrEmpty(major)) ? major : "1"; }
            set
            {
                //if empty default semantoic version will be "1.0.0"
                if (string.IsNullOrEmpty(value))
                    value = "1";
                major = value;
                this.VersionName = Major + "." + Minor + "." + Patch;
                if (!string.IsNullOrEmpty(PreRelease))
                    this.VersionName += "-" + PreRelease;
                this.projectModel.ProductManifest.Product.VersionFormatted = this.VersionName;
                if (!string.IsNullOrEmpty(Build))
                    this.projectModel.ProductManifest.Product.VersionFormatted += "+" + Build;
                RaisePropertyChanged("Major");
                RaisePropertyChanged("VersionName");
                SetDirty();
            }
        }

        /// <summary>
        /// Empty input becomes "0"; the string is rebuilt as in Major.
        /// </summary>
        public string Minor
        {
            get { return (!string.IsNullOrEmpty(minor)) ? minor : "0"; }
            set
            {
                //if empty default semantoic version will be "1.0.0"
                if (string.IsNullOrEmpty(value))
                    value = "0";
                minor = value;
                this.VersionName = Major + "." + Minor + "." + Patch;
                if (!string.IsNullOrEmpty(PreRelease))
                    this.VersionName += "-" + PreRelease;
                this.projectModel.ProductManifest.Product.VersionFormatted = this.VersionName;
                if (!string.IsNullOrEmpty(Build))
                    this.projectModel.ProductManifest.Product.VersionFormatted += "+" + Build;
                RaisePropertyChanged("Minor");
                RaisePropertyChanged("VersionName");
                SetDirty();
            }
        }

        /// <summary>
        /// Build only reaches VersionFormatted, never VersionName: with Build "42" the name stays
        /// "1.0.0" and the formatted version becomes "1.0.0+42".
        /// </summary>
        public string Build
        {
            get { return (!string.IsNullOrEmpty(build)) ? build : ""; }
            set
            {
                //if empty default semantoic version will be "1.0.0"
                if (string.IsNullOrEmpty(value))
                    value = "";
                build = value;
                this.VersionName = Major + "." + Minor + "." + Patch;
                if (!string.IsNullOrEmpty(PreRelease))
                    this.VersionName += "-" + PreRelease;
                this.projectModel.ProductManifest.Product.VersionFormatted = this.VersionName;
                if (!string.IsNullOrEmpty(Build))
                    this.projectModel.ProductManifest.Product.VersionFormatted += "+" + Build;
                RaisePropertyChanged("Build");
                RaisePropertyChanged("VersionName");
                SetDirty();
            }
        }
        /// <summary>
        /// PreRelease appears in both strings: "rc.1" gives "1.0.0-rc.1" in each, before any
        /// "+Build" suffix.
        /// </summary>
        public string PreRelease
        {
            get { return (!string.IsNullOrEmpty(prerelease)) ? prerelease : ""; }
            set
            {
                //if empty default semantoic version will be "1.0.0"
                if (string.IsNullOrEmpty(value))
                    value = "";
                prerelease = value;
                this.VersionName = Major + "." + Minor + "." + Patch;
                if (!string.IsNullOrEmpty(PreRelease))
                    this.VersionName += "-" + PreRelease;
                this.projectModel.ProductManifest.Product.VersionFormatted = this.VersionName;
                if (!string.IsNullOrEmpty(Build))
                    this.projectModel.ProductManifest.Product.VersionFormatted += "+" + Build;
                RaisePropertyChanged("PreRelease");
                RaisePropertyChanged("VersionName");
                SetDirty();
            }
        }
        /// <summary>
        /// Empty input becomes "0", as with Minor.
        /// </summary>
        public string Patch
        {
            get { return (!string.IsNullOrEmpty(patch)) ? patch : "0"; }
            set
            {
                //if empty default semantoic version will be "1.0.0"
                if (string.IsNullOrEmpty(value))
                    value = "0";
                patch = value;
                this.VersionName = Major + "." + Minor + "." + Patch;
                if (!string.IsNullOrEmpty(PreRelease))
                    this.VersionName += "-" + PreRelease;
                this.projectModel.ProductManifest.Product.VersionFormatted = this.VersionName;
                if (!string.IsNullOrEmpty(Build))
                    this.projectModel.ProductManifest.Product.VersionFormatted += "+" + Build;
                RaisePropertyChanged("Patch");
                RaisePropertyChanged("VersionName");
                SetDirty();
            }
        }

        //At any point of time only one page visibility is enabled either StandardVersioningPage or SemanticVersioningPage
        public Visibility IsStandardVersioning
        {
            // Reads the shared IsRobotWare7Addin flag on every call; the constructor sets that
            // flag for manifest version 2.0.
            get
            {
                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            // The assigned value is ignored; assigning only raises a change notification for
            // Major.
            set
            {
                RaisePropertyChanged("Major");
            }
        }
        public Visibility IsSemanticVersioning
        {
            // The inverse of IsStandardVersioning, read from the same shared flag.
            get
            {
                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            // The assigned value is ignored; assigning only raises a change notification for
            // Major.
            set
            {
                RaisePropertyChanged("Major");
            }
        }
        #endregion

    }

}

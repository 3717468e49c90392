/*
 * Collects the edits held by five child view models (product details, features, categories,
 * dependency rules and conflict rules) and writes them back into the ProductManifest of one
 * ProjectModel. The constructor builds each child from the matching part of that manifest and
 * relays dependency-removal notices from the product details view model through its own event.
 * UpdateModel is the write-back step: it copies product fields, drops the licence need of open
 * options, validates and types each category while rewriting option references into full
 * identities, builds one package entry per feature and copies the rules. A failed check shows an
 * error dialog through ViewService and makes UpdateModel return false, and the helper methods
 * report problems by leaving a message in the static errMsg field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;


namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// Class holds all different types of view models, which
    /// create addin product manifest model object
    /// </summary>
    public class ProductManifestViewModel : ObservableObject
    {
        /// <summary>
        /// Child view models, each assigned once in the constructor from the same manifest and read
        /// through the properties at the end of the class.
        /// </summary>
        private ProductDetailsViewModel productDetailsViewModel;
        private FeaturesViewModel featuresViewModel;
        private CategoriesViewModel categoriesViewModel;
        private ConflictRulesViewModel conflictRulesViewModel;
        private DependencyRulesViewModel dependencyRulesViewModel;
        private ProjectModel projectModel;
        private bool bCreatedFromExisting;
        /// <summary>
        /// Static, so shared by every instance: the display names of the options found while
        /// scanning one category. UpdateModel clears it before the category loop and after each
        /// accepted category.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> optionsForCategoryType = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Static message slot that the recursive helpers fill when they find a problem;
        /// UpdateModel shows it in a dialog and resets it to empty, and a non-empty value after
        /// CollectOptionsForCategoryType counts as failure.
        /// </summary>
        private static string errMsg = string.Empty; 
        internal ProjectModel ProjectModel
        {
            get { return projectModel; }
            set { projectModel = value; }
        }

        /// <summary>
        /// Handler type for Productdetailschanged; its bool result is returned to whoever raised
        /// Productdependencyremoved.
        /// </summary>
        public delegate bool ProductDetailsChange();
        public event ProductDetailsChange Productdetailschanged;

        /// <summary>
        /// Method invokes when changes occurs in add-in version
        /// </summary>
        protected bool OnProductdetailschanged()
        {
            // With no subscriber the removal is reported as false; with several subscribers the
            // multicast call yields the last subscriber's result.
            if (Productdetailschanged != null)
                return Productdetailschanged();
            else
                return false;
        }

        /// <summary>
        /// Constructor for product manifest model class
        /// </summary>
        public ProductManifestViewModel(ProjectModel projectModel)
        {
            this.projectModel = projectModel;

            // Every child reads from the same ProductManifest, so the manifest, its Product and
            // its Rules must already exist when this runs.
            this.productDetailsViewModel = new ProductDetailsViewModel(this, projectModel, projectModel.ProductManifest.Product, projectModel.ProductManifest.Product.ProductDependecies);
            this.featuresViewModel = new FeaturesViewModel(this, this.projectModel.ProductManifest.Features);
            this.categoriesViewModel = new CategoriesViewModel(this, this.projectModel.ProductManifest);
            this.dependencyRulesViewModel = new DependencyRulesViewModel(this, this.projectModel.ProductManifest.Rules);
            this.conflictRulesViewModel = new ConflictRulesViewModel(this, projectModel.ProductManifest.Rules);
            // Lets listeners of Productdetailschanged react when the product details view removes
            // a dependency.
            this.productDetailsViewModel.Productdependencyremoved += new ProductDetailsViewModel.ProductDependencyRemoval(OnProductdetailschanged);
        }

        /// <summary>
        /// This method updates complete productmanifest model based on different addin configuration,
        /// like resource, features, categories and rules.
        /// It also triggers respective validation and will display error if any issues were identified
        /// </summary>
        public bool UpdateModel()
        {
            // Product fields are written first; if a later check fails the method returns false,
            // but these assignments stay in the model.
            projectModel.ProductManifest.Product.Name = this.productDetailsViewModel.ProductName;
            projectModel.ProductManifest.Product.VersionFormatted = this.productDetailsViewModel.ProductVersion;
            // Collapses doubled dots, e.g. "MyAddin..Core" becomes "MyAddin.Core".
            projectModel.ProductManifest.Product.Identity = this.productDetailsViewModel.ProductId.Replace("..", ".");
            projectModel.ProductManifest.Product.Publisher = this.productDetailsViewModel.CompanyName;
            projectModel.ProductManifest.Product.VersionName = this.productDetailsViewModel.VersionName;
            projectModel.ProductManifest.Product.Type = this.productDetailsViewModel.ProductType;
            projectModel.ProductManifest.Product.Copyright = this.productDetailsViewModel.Copyright;
            projectModel.ProductManifest.Product.CompanyUrl = this.productDetailsViewModel.CompanyUrl;
            projectModel.ProductManifest.Product.Description = this.productDetailsViewModel.Description;
            // The dependency list is replaced by a new list holding one Dependency per entry of
            // ProductDependentList.
            projectModel.ProductManifest.Product.ProductDependecies.Clear();
            projectModel.ProductManifest.Product.ProductDependecies
                = this.ProductDetailsViewModel.ProductDependentList.Select(n => n.Dependency).ToList();

            // For RobotWare 7 add-ins the install path is the product name, an underscore and the
            // version parsed from the formatted version string just written, rebuilt with an empty
            // build part.
            if(ViewService.Instance().IsRobotWare7Addin)
            {
                SemanticVersion semanticVersion = SemanticVersion.Parse(projectModel.ProductManifest.Product.VersionFormatted);
                SemanticVersion versionWithoutBuild = new SemanticVersion(semanticVersion.Major, semanticVersion.Minor, semanticVersion.Patch, semanticVersion.PreRelease, string.Empty);
                this.ProjectModel.ProductManifest.Product.InstallPath= productDetailsViewModel.ProductName + "_" + versionWithoutBuild;
            }
            else
            {
                // Other add-ins get an empty install path.
                this.ProjectModel.ProductManifest.Product.InstallPath = string.Empty;
            }

            foreach (var ftr in featuresViewModel.Features)
            {
                // Options whose identity begins with "open." are set to need no licence, whatever
                // the features view held.
                if (ftr.Identity.StartsWith("open."))
                {
                    ftr.RequiresLicense = false;
                }
            }
            projectModel.ProductManifest.Features = featuresViewModel.Features.Select(n => n.Feature).ToList();

            // Categories are rebuilt from scratch; a category is added only if it passes every
            // check below and references at least one option whose identity matches a feature.
            projectModel.ProductManifest.Categories = new System.Collections.Generic.List<ProductManifestCategory>();
            optionsForCategoryType.Clear();
            // Display names of all categories, gathered first so each category can be checked for
            // duplicates.
            List<string> listOfCategoryStrings = new List<string>();
            foreach (ProductManifestCategory cat in categoriesViewModel.Categories)
            {
                listOfCategoryStrings.Add(cat.DisplayName);
            }
            foreach (ProductManifestCategory cat in categoriesViewModel.Categories)
            {
                // A name occurring more than once rejects the whole update at the first such
                // category, e.g. two categories both named "Tools".
                if (listOfCategoryStrings.Where(s => s == cat.DisplayName).Count() > 1)
                {
                    errMsg = "Duplicate category name \"" + cat.DisplayName + "\" found.\nPlease give unique name to categories";
                    ViewService.Instance().ErrorMessageDialog(errMsg);
                    errMsg = string.Empty;
                    return false;
                }
                // Fills optionsForCategoryType for this category; the nested identity rewrites
                // done during collection may leave a message in errMsg, which is checked right
                // after.
                CollectOptionsForCategoryType(cat.Groups);
                if (errMsg != string.Empty)
                {
                    ViewService.Instance().ErrorMessageDialog(errMsg);
                    errMsg = string.Empty;
                    return false;
                }
                if (optionsForCategoryType.Count > 0)
                {
                    // Null means the options mix feature types, or a single option whose type
                    // could not be found.
                    string calType = GetTypeForGroup(optionsForCategoryType);
                    if (calType == null)
                    {
                        errMsg = "Could not find the type for " + cat.DisplayName + " category. Please check the category options. " +
                                "It should not have mixed type of options (or) options with invalid name.";
                        ViewService.Instance().ErrorMessageDialog(errMsg);
                        errMsg = string.Empty;
                        return false;
                    }
                    else
                    {
                        // Only "System" and "Robot" change cat.Type; any other result, including
                        // an empty string when no name resolved, keeps the existing type and the
                        // category is still added.
                        if (calType == "System")
                        {
                            cat.Type = ProductManifestCategoryType.System;
                        }
                        if (calType == "Robot")
                        {
                            cat.Type = ProductManifestCategoryType.Robot;
                        }
                        // Rewrites each option reference in the category's groups to a full
                        // identity; a false result carries its message in errMsg.
                        foreach (ProductManifestGroup grp in cat.Groups)
                        {
                            bool result = UpdateGroupFeatureIdentity(grp);

                            if(result == false)
                            {
                                ViewService.Instance().ErrorMessageDialog(errMsg);
                                errMsg = string.Empty;
                                return false;
                            }
                        }
                        projectModel.ProductManifest.Categories.Add(cat);
                        // Reset so the next category starts with an empty option set and no
                        // message.
                        optionsForCategoryType.Clear();
                        errMsg = string.Empty;
                    }
                }
            }
			// Packages are rebuilt from scratch with one entry per feature.
			projectModel.ProductManifest.Packages = new System.Collections.Generic.List<ProductManifestPackage>();
            string rpkName = string.Empty;

            // Every package is keyed by its feature identity and references the same .rpk name,
            // e.g. product identity "MyAddin" and version name "1.0" give "MyAddin_1.0.rpk" for
            // RobotWare 7; other add-ins use the formatted Version instead of VersionName.
            foreach (var ftr in featuresViewModel.Features)
            {
                ProductManifestPackage manPackage = new ProductManifestPackage(ftr.Identity);
                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    rpkName = projectModel.ProductManifest.Product.Identity + "_" + projectModel.ProductManifest.Product.VersionName + ".rpk";
                }
                else
                {
                    rpkName = projectModel.ProductManifest.Product.Identity + "_" + projectModel.ProductManifest.Product.Version.FormatVersionString() + ".rpk";
                }
                ProductManifestPackageReference refob = new ProductManifestPackageReference(rpkName);
                // The reference is marked for the three platform tokens in this
                // semicolon-separated string.
                refob.PackagePlatformAsString = "vc;rc;rcsim";
                manPackage.PackageReferencies.Add(refob);
                projectModel.ProductManifest.Packages.Add(manPackage);
            }

            // Rules are copied from the rule view models as new lists, replacing the old ones.
            projectModel.ProductManifest.Rules.Dependencies = this.DependencyRulesViewModel.Dependencies.ToList();
            projectModel.ProductManifest.Rules.Conflicts = this.ConflictRulesViewModel.Conflict.ToList();

            return true;
        }

        /// <summary>
        /// Walks the group tree depth-first. Nested groups are reached both here and inside
        /// CollectGroupOptions; the HashSet keeps each display name once.
        /// </summary>
        private void CollectOptionsForCategoryType(System.Collections.Generic.List<ProductManifestGroup> grplist)
        {
            foreach (ProductManifestGroup grp in grplist)
            {
                CollectGroupOptions(grp);
                if (grp.Groups.Count > 0)
                {
                    CollectOptionsForCategoryType(grp.Groups);
                }
            }
        }

        /// <summary>
        /// Adds the display name of each referenced option whose identity equals a feature
        /// identity; references matching no feature are skipped here, not reported.
        /// </summary>
        private void CollectGroupOptions(ProductManifestGroup grp)
        {
            foreach (ProductManifestFeatureReferenceWithSubGroup ftrGrp in grp.Features)
            {
                string dispId = GetDisplayName(ftrGrp.Identity);
                if (dispId != null)
                {
                    optionsForCategoryType.Add(dispId);
                }
                // Subgroups are scanned and also have their option identities rewritten, so later
                // lookups in this pass see the updated identities.
                foreach (ProductManifestGroup subgrp in ftrGrp.Groups)
                {
                    CollectGroupOptions(subgrp);
                    UpdateGroupFeatureIdentity(subgrp);
                }
            }
            foreach (ProductManifestGroup subgrp in grp.Groups)
            {
                CollectGroupOptions(subgrp);
                UpdateGroupFeatureIdentity(subgrp);
            }
        }

        /// <summary>
        /// Resolves one shared feature type for a category's options. E.g. {"A","B"} both of type
        /// System give "System"; {"A" System, "C" Robot} give null.
        /// </summary>
        private string GetTypeForGroup(System.Collections.Generic.HashSet<string> dispNames)
        {
            string type = string.Empty;
            bool firstIter = true;
            foreach (string name in dispNames)
            {
                string ftrType = GetFeatureType(name);
                // A lone unresolvable name fails the category; among several, unresolvable names
                // are skipped.
                if (ftrType == null && dispNames.Count == 1)
                    return null;
                else if (ftrType == null && dispNames.Count > 1)
                    continue;

                if (firstIter) { type = ftrType; firstIter = false; }

                if (ftrType == type)
                    continue;
                else
                    return null;
            }
            // Returns string.Empty when several names were given and none resolved.
            return type;
        }

        /// <summary>
        /// Linear search by identity; the first matching feature wins, and null means no feature
        /// has that identity.
        /// </summary>
        private string GetDisplayName(string ftrId)
        {
            foreach (FeaturePropertyViewModel n in featuresViewModel.Features)
            {
                if (n.Identity == ftrId)
                    return n.DisplayName.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reverse of GetDisplayName: the first feature with this display name gives its identity,
        /// so duplicate display names resolve to the earliest feature.
        /// </summary>
        private string GetFeatureId(string dispName)
        {
            foreach (FeaturePropertyViewModel n in featuresViewModel.Features)
            {
                if (n.DisplayName == dispName)
                    return n.Identity.ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns the enum name of the feature type, trimmed, which GetTypeForGroup compares as a
        /// string.
        /// </summary>
        private string GetFeatureType(string dispName)
        {
            foreach (FeaturePropertyViewModel n in featuresViewModel.Features)
            {
                if (n.DisplayName == dispName)
                {
                    ProductManifestFeatureType ftrType = n.FeatureType;
                    return ftrType.ToString().Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// This method verifies whether the given option is in format addin.option name,
        /// It adds the addin info in case it is not found, or else updates the provided information
        /// </summary>
        /// <param name="ftrInp">Feature id or dependency product id</param>
        public string GenerateIdentity(string ftrInp)
        {
            // Null or empty input yields null rather than a bare product prefix.
            if (ftrInp == string.Empty || ftrInp == null)
                return null;

            // Collapses doubled dots before the prefix test.
            ftrInp = ftrInp.Replace("..", ".");

            // Input already carrying the product prefix, e.g. "MyAddin.opt" for identity
            // "MyAddin", is returned unchanged; otherwise "opt" becomes "MyAddin.opt".
            if (!ftrInp.StartsWith(this.projectModel.ProductManifest.Product.Identity + "."))
            {
                // An input that names an option of a dependent product returns that option's own
                // identity instead of gaining this product's prefix.
                if (dependencyRulesViewModel != null && dependencyRulesViewModel.DependendProductsOptions != null
                    && dependencyRulesViewModel.DependendProductsOptions.ContainsKey(ftrInp))
                {
                    return this.dependencyRulesViewModel.DependendProductsOptions[ftrInp].Identity;
                }
                ftrInp = this.projectModel.ProductManifest.Product.Identity + "." + ftrInp;
            }
            return ftrInp;
        }

        /// <summary>
        /// Three paths per option reference: the identity already matches a feature and is only
        /// normalised; it is found in the categories view's mapDisplayName and is resolved through
        /// its display name; or it is rejected with a message in errMsg.
        /// </summary>
        private bool UpdateGroupFeatureIdentity(ProductManifestGroup grp)
        {
            foreach (ProductManifestFeatureReferenceWithSubGroup ftrGrp in grp.Features)
            {
                // Computed from the identity before any change, and used only in the first path.
                string ftrId = GenerateIdentity(ftrGrp.Identity);

                // first check option is already updated to category view and update if found
                if (GetDisplayName(ftrGrp.Identity) != null)
                {
                    ftrGrp.Identity = ftrId;
                }
                // try to check with map display name, this will be available if the addin contains unused option with category
                else if (this.categoriesViewModel.mapDisplayName.ContainsKey(ftrGrp.Identity))
                {
                   
                    // get actual display name which is saved in mapdisplayname
                    string dispName = this.categoriesViewModel.mapDisplayName[ftrGrp.Identity];
                    // check this has been already updated with actual id, if not need to crosscheck in extended
                    string id = GetFromUpdatedMapDisplayName(dispName);
                    if (id == null)
                    {
                        // get value from feature viewmodel, this should give us actual id
                        string featureId = GetFeatureId(dispName);
                        if (featureId == null)
                        {
                            errMsg = "The catgory structure is not configured properly. Option displayname for \""
                                + dispName + "\" is incorrect there. To correct, remove the incorrect display name and add the correct one.";
                            return false;
                        }
                        ftrGrp.Identity = featureId; 
                    }
                    else
                        ftrGrp.Identity = id;
                }
                else
                {
                    errMsg = "The catgory structure is not configured properly. Displayname not found for \"" + ftrGrp.Identity + "\"";
                    return false;
                }

                // Results of the nested calls are not checked here; a message they set stays in
                // errMsg.
                foreach (ProductManifestGroup subgrp in ftrGrp.Groups)
                {
                    UpdateGroupFeatureIdentity(subgrp);
                }
            }

            foreach (ProductManifestGroup subgrp in grp.Groups)
            {
                UpdateGroupFeatureIdentity(subgrp);
            }
            return true;
        }

        /// <summary>
        /// Reverse lookup: returns the first key, in dictionary enumeration order, whose value
        /// equals the display name, or null when none does.
        /// </summary>
        private string GetFromUpdatedMapDisplayName(string dispName)
        {
            foreach (string key in this.categoriesViewModel.updatedMapDisplayName.Keys)
            {
                if (this.categoriesViewModel.updatedMapDisplayName[key] == dispName)
                    return key;
            }
            return null;
        }

        public ProductDetailsViewModel ProductDetailsViewModel
        {
            get { return productDetailsViewModel; }
            private set { productDetailsViewModel = value; }
        }

        public FeaturesViewModel FeaturesViewModel
        {
            get { return featuresViewModel; }
            private set { featuresViewModel = value; }
        }

        public CategoriesViewModel CategoriesViewModel
        {
            get { return categoriesViewModel; }
            private set { categoriesViewModel = value; }
        }

        public ConflictRulesViewModel ConflictRulesViewModel
        {
            get { return conflictRulesViewModel; }
            private set { conflictRulesViewModel = value; }
        }

        public DependencyRulesViewModel DependencyRulesViewModel
        {
            get { return dependencyRulesViewModel; }
            private set { dependencyRulesViewModel = value; }
        }

        /// <summary>
        /// Flag set and read by callers; this class only stores it.
        /// </summary>
        public bool BoolCreatedFromExisting
        {
            get { return bCreatedFromExisting; }
            set { bCreatedFromExisting = value; }
        }

        /// <summary>
        /// Read through projectModel on each access, so it follows any ProjectModel assigned later.
        /// </summary>
        public string ProjectFolder { get { return this.projectModel.ProjectFolderPath; } }
    }
}

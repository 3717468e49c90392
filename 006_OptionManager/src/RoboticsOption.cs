using System;
using System.Collections.Generic;
using System.Linq;
using LicenseManager;
using System.Globalization;
using System.IO;

namespace OptionManager
{
    /// <summary>
    /// An instance of the option manager class.
    /// </summary>
    public class RoboticsOption
    {
        /// <summary>
        /// Callers compare exception messages against this text to tell an unknown feature id apart
        /// from other errors, so changing it changes their behavior.
        /// </summary>
        private const string DependencyErrString = "is not part of the added product manifest files features, check the feature name or dependency products";

        /// <summary>
        /// Number of selection DBs. Index 0 is the root selection DB, the others are the robot selection DBs.
        /// </summary>
        private const int SELECTIONDB_MAX_COUNT = 5;

        /// <summary>
        /// Index of the last robot selection DB.
        /// </summary>
        private const int SELECTIONDB_LAST_ROBOT = 4;

        /// <summary>
        /// The license manager.
        /// </summary>
        public License licenseManagerObject;

        /// <summary>
        /// The readers of the added product manifests.
        /// </summary>
        internal List<ProductManifestReader> productManifestReaders;

        /// <summary>
        /// The selection DBs.
        /// </summary>
        private List<Feature>[] selectionDBs;

        /// <summary>
        /// The information of the added products.
        /// </summary>
        private List<ProductInformation> productInformations;

        /// <summary>
        /// The dependencies of the added products.
        /// </summary>
        private List<ProductDependencyInformation> productDependencies;

        #region Public Members

        /// <summary>
        /// Initializes a new instance of the RoboticsOption class.
        /// </summary>
        public RoboticsOption()
        {
            // Every selection DB is created up front, so the null checks elsewhere never trigger
            // for these instances.
            licenseManagerObject = new License();
            productManifestReaders = new List<ProductManifestReader>();
            selectionDBs = new List<Feature>[SELECTIONDB_MAX_COUNT];
            for (int i = 0; i < SELECTIONDB_MAX_COUNT; i++)
            {
                selectionDBs[i] = new List<Feature>();
            }
            productInformations = new List<ProductInformation>();
            productDependencies = new List<ProductDependencyInformation>();
        }

        /// <summary>
        /// Loads the License
        /// </summary>
        /// <param name="licenseFilePath">License file path</param>
        public void LoadLicense(string licenseFilePath)
        {
            if (string.IsNullOrEmpty(licenseFilePath))
            {
                throw new ArgumentException("licenseFilePath");
            }

            if (!File.Exists(licenseFilePath))
            {
                throw new OptionManagerException("licenseFilePath");
            }

            licenseManagerObject.AddLicense(licenseFilePath);
        }

        /// <summary>
        /// Loads the License
        /// </summary>
        /// <param name="license">License as memory stream</param>
        public void LoadLicense(MemoryStream license)
        {
            if (license == null)
            {
                throw new ArgumentException("license");
            }

            licenseManagerObject.AddLicense(license);
        }

        /// <summary>
        /// Returns the RobotWare license informations
        /// </summary>
        /// <returns>License informations</returns>
        public IEnumerable<LicenseInformation> GetAddedLicenses()
        {
            return licenseManagerObject.LicensesInformation;
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        public string RobotWareLicenseSerialNumber
        {
            get { return this.licenseManagerObject.SerialNumber; }
        }

        /// <summary>
        /// Reads and stores the product manifest.
        /// </summary>
        /// <param name="productManifestFilePath">Product manifest file path</param>
        public void AddProduct(string productManifestFilePath)
        {
            if (string.IsNullOrEmpty(productManifestFilePath))
            {
                throw new ArgumentException("productManifestFilePath");
            }

            if (!File.Exists(productManifestFilePath))
            {
                throw new OptionManagerException("productManifestFilePath");
            }

            ProductInformation productInformation = ProductInformation.GetProductInformation(productManifestFilePath);
            // The duplicate check runs before anything is stored, so a rejected manifest leaves no
            // trace.
            if (IsDuplicateProductExist(productInformation))
            {
                throw new OptionManagerException("A duplicate product found");
            }

            this.productInformations.Add(productInformation);

            // The dependencies of every added product are pooled, so GetProductDependency checks
            // them against all added products.
            if (productInformation.ProductDependencyInfo.Count() != 0)
            {
                this.productDependencies.AddRange(productInformation.ProductDependencyInfo.ToList());
            }

            // The manifest is read again after the product information. A failure here leaves the
            // product information recorded without a reader.
            this.productManifestReaders.Add(ProductManifestReader.ProductManifestFileReader(productManifestFilePath));
        }

        /// <summary>
        /// Adds the product.
        /// </summary>
        /// <param name="productManifest">The product manifest.</param>
        public void AddProduct(System.IO.MemoryStream productManifest)
        {
            if (productManifest == null)
            {
                throw new ArgumentException("productManifest");
            }

            ProductInformation productInformation = ProductInformation.GetProductInformation(productManifest);

            if (IsDuplicateProductExist(productInformation))
            {
                throw new OptionManagerException("A duplicate product found");
            }

            this.productInformations.Add(productInformation);

            if (productInformation.ProductDependencyInfo.Count() != 0)
            {
                this.productDependencies.AddRange(productInformation.ProductDependencyInfo.ToList());
            }

            this.productManifestReaders.Add(ProductManifestReader.ProductManifestFileReader(productManifest));
        }

        /// <summary>
        /// Does the defined platform have any product dependency?.
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <returns>
        /// true if defined platform has product dependency otherwise false
        /// </returns>
        public bool HasProductDependency(Platform platformType)
        {
            if (this.GetProductDependency(platformType).Count() != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the product dependency.
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <returns>Product dependencies which are missing or not met by the version of the added products</returns>
        public IEnumerable<ProductDependencyInformation> GetProductDependency(Platform platformType)
        {
            List<ProductDependencyInformation> productDependenciesList = new List<ProductDependencyInformation>();
            foreach (ProductDependencyInformation productDependencyInformation in this.productDependencies)
            {
                // Only dependencies declared for the requested platform are checked.
                if (productDependencyInformation.PlatformTypes.Contains(platformType))
                {
                    bool isAvailable = true;

                    foreach (ProductInformation productInformation in this.productInformations)
                    {
                        // Product names are compared case-insensitively. A product that is found
                        // but whose version is outside the min/max range is still reported.
                        if (productInformation.Name.ToLower(CultureInfo.InvariantCulture) == productDependencyInformation.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            // Product dependency minimum version
                            VersionComparer productDepMinVersion = new VersionComparer(productInformation.Version, productDependencyInformation.MinVersion);

                            // Product dependency max version
                            VersionComparer productDepMaxVersion = new VersionComparer(productDependencyInformation.MaxVersion, productInformation.Version);

                            if ((!productDepMinVersion.IsWithinLimit) || (!productDepMaxVersion.IsWithinLimit))
                            {
                                productDependenciesList.Add(productDependencyInformation);
                            }

                            isAvailable = true;
                            break;
                        }

                        // This is reset for every product that does not match, so it only stays
                        // true if a match breaks the loop.
                        isAvailable = false;
                    }

                    if (!isAvailable)
                    {
                        productDependenciesList.Add(productDependencyInformation);
                    }
                }
            }

            return productDependenciesList;
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <value>
        /// The selected features.
        /// </value>
        public IEnumerable<Feature> SelectedFeatures
        {
            get
            {
                List<Feature> resultList = new List<Feature>();
                // The list is a snapshot that lists the root DB first, then robots 1..4 in order.
                for (int index = 0; index < this.selectionDBs.Length; index++)
                {
                    resultList.AddRange(this.selectionDBs[index]);
                }

                return resultList;
            }
        }

        /// <summary>
        /// Gets the category info.
        /// </summary>
        /// <value>
        /// The category info.
        /// </value>
        public IEnumerable<CategoryInformation> CategoryInfo
        {
            get
            {
                List<CategoryInformation> categoryList = new List<CategoryInformation>();
                foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
                {
                    categoryList.AddRange(productManifestReader.CategoriesInfo);
                }

                return categoryList;
            }
        }

        /// <summary>
        /// Gets the category names.
        /// </summary>
        /// <value>
        /// The category names.
        /// </value>
        public IEnumerable<string> CategoryNames
        {
            get
            {
                List<string> categoryNamesList = new List<string>();
                foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
                {
                    foreach (CategoryInformation categoryInformation in productManifestReader.CategoriesInfo)
                    {
                        categoryNamesList.Add(categoryInformation.Name);
                    }
                }

                return categoryNamesList;
            }
        }

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <value>
        /// The product information.
        /// </value>
        public IEnumerable<ProductInformation> ProductInfo
        {
            get
            {
                List<ProductInformation> productInformaionList = new List<ProductInformation>();
                foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
                {
                    productInformaionList.Add(productManifestReader.ProductInfo);
                }

                return productInformaionList;
            }
        }

        /// <summary>
        /// Unsets all features internal and external.
        /// </summary>
        public void ClearSelection()
        {
            // Only the selections are cleared. Licenses and loaded products stay.
            for (int index = 0; index < SELECTIONDB_MAX_COUNT; index++)
            {
                this.selectionDBs[index].Clear();
            }
        }

        /// <summary>
        /// Gets the feature information.
        /// </summary>
        /// <param name="featureId">Feature identification</param>
        /// <returns>Feature information</returns>
        public FeatureInformation GetFeatureInformation(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("featureId");
            }

            // With no manifest loaded, every lookup fails with an empty message.
            if (this.productManifestReaders.Count == 0)
            {
                throw new OptionManagerException("");
            }

            foreach (ProductManifestReader productManifestReaderTemp in this.productManifestReaders)
            {
                // Search the specified feature id among the features from all the 
                // product manifest files
                foreach (FeatureInformation featureInformation in productManifestReaderTemp.FeaturesInfo)
                {
                    // Ids are compared case-insensitively, and the first manifest that defines the
                    // id wins.
                    if (featureId.ToLower(CultureInfo.InvariantCulture) == featureInformation.Id.ToLower(CultureInfo.InvariantCulture))
                    {
                        return featureInformation;
                    }
                }
            }

            // Callers detect the "unknown feature" case by looking for DependencyErrString in the
            // message, so this text must keep that constant.
            throw new OptionManagerException("Invalid Feature Id : " + featureId + DependencyErrString);
        }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        /// <param name="featureId">Feature identification.</param>
        /// <returns>
        /// Category name
        /// </returns>
        /// <exception cref="ArgumentException">featureId is null or empty</exception>
        /// <exception cref="OptionManagerException">Invalid category</exception>
        public string GetCategoryName(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("featureId");
            }

            if (this.productManifestReaders.Count == 0)
            {
                throw new OptionManagerException("");
            }

            foreach (ProductManifestReader productManifestReaderTemp in this.productManifestReaders)
            {
                // Search the specified feature id among the categories from all the 
                // product manifest files
                foreach (CategoryInformation categoryInformation in productManifestReaderTemp.CategoriesInfo)
                {
                    // Unlike GetFeatureInformation, this match is exact and case-sensitive, as
                    // decided by the category's list.
                    if (categoryInformation.CategoryFeatures.Contains(featureId))
                    {
                        return categoryInformation.Name;
                    }
                }
            }

            throw new OptionManagerException("Invalid Feature Id : " + featureId + "category not exist");
        }

        /// <summary>
        /// Set external features in multiple DB's
        /// </summary>
        /// <param name="feature">The target external feature to be selected </param>
        /// <returns>The selection result </returns>
        public OptionSelectionResult SelectFeature(Feature feature)
        {
            // SelectFeature takes the same checks as SetFeature but reports dependencies as lists
            // instead of building selections. Both methods add the feature even when it has
            // dependencies.
            OptionSelectionResult result = new OptionSelectionResult();
            FeatureInformation info = null;
            int selectionDBIndex;
            try
            {
                // A feature id unknown to all manifests is treated as a success without being
                // selected. Any other OptionManagerException is passed on.
                info = this.GetFeatureInformation(feature.FeatureId);
            }
            catch (OptionManagerException exp)
            {
                if (exp.Message.Contains(DependencyErrString))
                {
                    result.Status = SelectionStatus.Success;
                    return result;
                }
                throw;
            }

            selectionDBIndex = 0;

            if (info.Classification == FeatureType.Internal)
            {
                // For an internal feature the robot number is used directly as the DB index, so it
                // must be 1..SELECTIONDB_LAST_ROBOT or the array access throws.
                selectionDBIndex = feature.RobotNumber;

                // When the license limit is reached, the call still succeeds for a robot that
                // already holds the feature, so re-selecting is idempotent.
                if (this.IsLicenseLimitReached(feature.FeatureId))
                {
                    // Already Selected
                    if (this.IsFeaturePresent(feature.FeatureId, selectionDBIndex))
                    {
                        result.Status = SelectionStatus.Success;
                        return result;
                    }
                    else
                    {
                        result.Status = SelectionStatus.Failure;
                        return result;
                    }
                }

                if (info.MaximumUsage.HasValue && this.IsMaximumUsageReached(feature.FeatureId, info.MaximumUsage.Value))
                {
                    result.Status = SelectionStatus.FailureMaximumUsage;
                    return result;
                }
            }

            // Already Selected
            if (this.IsFeaturePresent(feature.FeatureId, selectionDBIndex))
            {
                result.Status = SelectionStatus.Success;
                return result;
            }

            // On a conflict nothing is selected. The caller gets the conflicting ids to resolve.
            IEnumerable<string> conflicts = this.GetConflictFeatures(feature.FeatureId, selectionDBIndex);
            if (conflicts.Count() != 0)
            {
                result.Status = SelectionStatus.ConflictSuccess;
                result.ConflictFeatures.AddRange(conflicts.ToList());

                return result;
            }

            // GetDependencyList returns the rule even when it is already fulfilled, so
            // DependencySuccess only means that a rule exists.
            Dependency dependency = this.GetDependencyList(feature.FeatureId);
            if (dependency == null)
            {
                this.selectionDBs[selectionDBIndex].Add(feature);
                result.Status = SelectionStatus.Success;
                return result;
            }

            result.Status = SelectionStatus.DependencySuccess;
            result.DependencyAndFeatures.AddRange(dependency.DependencyAndFeatures);
            result.DependencyOrFeatures.AddRange(dependency.DependencyORFeatures);
            this.selectionDBs[selectionDBIndex].Add(feature);
            return result;
        }

        /// <summary>
        /// Gets the dependency list.
        /// </summary>
        /// <param name="featureId">Feature identification.</param>
        /// <returns>
        /// The first dependency defined for the feature, or null.
        /// </returns>
        public Dependency GetDependencyList(string featureId)
        {
            Dependency dependency = null;
            foreach (ProductManifestReader manifestReader in this.productManifestReaders)
            {
                // The first manifest with a rule for the feature wins, and the rule is returned
                // even when it is already fulfilled.
                Dependency temp = manifestReader.RulesInfo.GetDependency(featureId);
                if (temp != null)
                {
                    dependency = temp;
                    break;
                }
            }

            return dependency;
        }

        /// <summary>
        /// Sets the features in the selection DBs.
        /// </summary>
        /// <param name="feature">The feature to select</param>
        /// <returns>The selection result with the conflicting or dependent features</returns>
        public SelectionItems SetFeature(Feature feature)
        {
            if (feature == null || string.IsNullOrEmpty(feature.FeatureId))
            {
                throw new ArgumentException("featureId");
            }

            SelectionItems result = new SelectionItems();
            FeatureInformation info = null;
            try
            {
                // An unknown feature id returns Success without selecting anything. Other lookup
                // failures are passed on.
                info = this.GetFeatureInformation(feature.FeatureId);
            }
            catch (OptionManagerException exp)
            {
                if (exp.Message.Contains(DependencyErrString))
                {
                    result.Status = SelectionStatus.Success;
                    return result;
                }
                throw;
            }

            // check whether the feature requires license
            bool status = this.licenseManagerObject.HasLicense(feature.FeatureId);
            // The license is checked before the robot number and limits, so an unlicensed feature
            // fails with an exception rather than a status.
            if (!status && info.IsRequiresLicense)
            {
                // license not found
                throw new OptionManagerException("Option " + info.Name + " requires license");
            }

            int selectionDBIndex = 0;

            // check and select for internal features 
            if (info.Classification == FeatureType.Internal)
            {
                // Robot number 0 is the root DB, and internal features must belong to a robot.
                if (feature.RobotNumber == 0)
                {
                    throw new ArgumentException("RobotNumber is not specified");
                }
                else
                {
                    selectionDBIndex = feature.RobotNumber;
                }

                // check whether the license limit of the feature is reached
                if (this.IsLicenseLimitReached(feature.FeatureId))
                {
                    // the feature can only be kept when it is already selected in this selection db
                    if (this.IsFeaturePresent(feature.FeatureId, selectionDBIndex))
                    {
                        result.Status = SelectionStatus.Success;
                        return result;
                    }
                    else
                    {
                        result.Status = SelectionStatus.Failure;
                        return result;
                    }
                }

                if (info.MaximumUsage.HasValue && this.IsMaximumUsageReached(feature.FeatureId, info.MaximumUsage.Value))
                {
                    result.Status = SelectionStatus.FailureMaximumUsage;
                    return result;
                }
            }

            // check whether the feature is already selected
            if (this.IsSameFeatureSelected(feature, selectionDBIndex))
            {
                // feature is already present in the selection db
                result.Status = SelectionStatus.Success;
                return result;
            }

            ICollection<string> conflictFeatures = this.GetConflictFeatures(feature.FeatureId, selectionDBIndex);

            if (conflictFeatures.Count != 0)
            {
                result.Status = SelectionStatus.ConflictSuccess;
                foreach (string confFeature in conflictFeatures)
                {
                    // Conflicts are returned as Feature objects placed where they live: external
                    // features in root 0, internal ones in the current robot DB.
                    if (GetFeatureInformation(confFeature).Classification == FeatureType.External)
                    {
                        var f = new Feature(confFeature, 0);
                        result.ConflictFeatures.Add(f);
                    }
                    else
                    {
                        var f = new Feature(confFeature, selectionDBIndex);
                        result.ConflictFeatures.Add(f);
                    }
                }

                // Special case for a single conflict. If exactly one selected feature depends on
                // the conflicting feature and lists this feature as an or-alternative, this
                // feature is selected at once. The caller can then swap the conflict without
                // breaking that dependent.
                if (result.ConflictFeatures.Count == 1)
                {
                    List<string> reverseDependencies = new List<string>();
                    List<string> selectedReverseDependencies = new List<string>();
                    OptionSelectionHelper.CollectReverseDependencies(result.ConflictFeatures.FirstOrDefault().FeatureId, this, reverseDependencies, selectionDBIndex);

                    foreach (string reverseDependency in reverseDependencies)
                    {
                        // The conflict feature itself is excluded from its own reverse
                        // dependencies.
                        if (reverseDependency != result.ConflictFeatures.FirstOrDefault().FeatureId && this.IsFeaturePresent(reverseDependency, selectionDBIndex))
                        {
                            selectedReverseDependencies.Add(reverseDependency);
                        }
                    }

                    // the only selected feature depending on the conflict may be fulfilled by this feature too
                    if (selectedReverseDependencies.Count == 1)
                    {
                        foreach (ProductManifestReader manifestReader in this.productManifestReaders)
                        {
                            Dependency reverseDependency = manifestReader.RulesInfo.GetDependency(selectedReverseDependencies.FirstOrDefault());
                            if (reverseDependency != null && reverseDependency.DependencyORFeatures.Contains(feature.FeatureId))
                            {
                                selectionDBs[selectionDBIndex].Add(feature);
                                break;
                            }
                        }
                    }
                }

                return result;
            }

            // BuildDependencyTree is called for its side effect only: it throws on any unknown id
            // in the dependency tree before anything is selected.
            FeatureInformation confInfo = this.GetFeatureInformation(feature.FeatureId);
            FeatureVM tempFeature = new FeatureVM();
            tempFeature.DisplayName = confInfo.Name;
            tempFeature.ID = confInfo.Id;
            this.BuildDependencyTree(tempFeature, feature.FeatureId);
            // Null here means that the feature has no rule or that its rule is already fulfilled,
            // and the feature goes straight to the selection DB below.
            Dependency dependency = this.GetDependency(feature.FeatureId, selectionDBIndex);

            // feature has an unfulfilled dependency
            if (dependency != null)
            {
                // An unfulfilled dependency that gives no possible selection is a manifest
                // inconsistency and is reported as an exception.
                result = OptionSelectionHelper.GetDependencySelections(this, dependency, selectionDBIndex);
                if (result.DependencySelections.Count == 0)
                {
                    throw new OptionManagerException("Invalid dependency. " + info.Name + " does not have dependency.");
                }

                SelectionItems res = new SelectionItems();
                // This expands each candidate selection with the transitive and-features and the
                // first or-feature.
                res = this.dependencyAndORList(result, selectionDBIndex);
                // With exactly one candidate, the feature counts as already satisfied when every
                // other feature in it is selected. External features are checked in the root DB,
                // internal ones in their robot DB.
                if (res.DependencySelections.Count == 1)
                {
                    Stack<Feature> feat = new Stack<Feature>();
                    bool found = true;
                    foreach (Feature f in res.DependencySelections.FirstOrDefault().Selection)
                    {
                        feat.Push(f);

                        // every other feature of the selection has to be selected already
                        if (f.FeatureId.ToLower(CultureInfo.InvariantCulture) != feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                        {
                            bool classFound = false;

                            if (GetFeatureInformation(f.FeatureId).Classification == FeatureType.External)
                            {
                                if (IsFeaturePresent(f.FeatureId, 0))
                                {
                                    classFound = true;
                                }
                            }
                            else
                            {
                                if (IsFeaturePresent(f.FeatureId, f.RobotNumber))
                                {
                                    classFound = true;
                                }
                            }

                            if (classFound == false)
                            {
                                found = false;
                                break;
                            }
                        }
                    }

                    if (found == true)
                    {
                        result.Status = SelectionStatus.Success;
                        return result;
                    }

                    // This is true only when the loop pushed every entry, which means no missing
                    // feature stopped it. The last pushed entry, the top of the stack, is added
                    // along with the feature.
                    if (feat.Count == res.DependencySelections.FirstOrDefault().Selection.Count)
                    {
                        selectionDBs[selectionDBIndex].Add(feat.Pop()); // add the dependent feature 
                        selectionDBs[selectionDBIndex].Add(feature); // now add the selected feature.
                        res.Status = result.Status;
                        return res;
                    }
                }

                // In the multi-candidate path the feature is still added, and the caller gets the
                // candidates to choose from. External features go to the root DB.
                if (!selectionDBs[selectionDBIndex].Contains(feature))
                {
                    if (info.Classification == FeatureType.External && !selectionDBs[0].Contains(feature))
                    {
                        selectionDBs[0].Add(feature);
                    }
                    else
                    {
                        selectionDBs[selectionDBIndex].Add(feature);
                    }
                }

                return res;
            }

            // feature has no unfulfilled dependency, add it in the selection DB
            if (info.Classification == FeatureType.External)
            {
                // External features are kept only in the root DB, and only once.
                if (!selectionDBs[0].Contains(feature) && !IsFeaturePresent(feature.FeatureId, 0))
                {
                    selectionDBs[0].Add(feature);
                }
            }
            else if (!selectionDBs[selectionDBIndex].Contains(feature))
            {
                selectionDBs[selectionDBIndex].Add(feature);
            }

            result.Status = SelectionStatus.Success;
            return result;
        }

        /// <summary>
        /// Collects for every dependency selection the features with their and dependencies and the first or dependency.
        /// </summary>
        /// <param name="features">The input features.</param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>
        /// The dependency selections including the and dependencies and the or dependency to be fulfilled.
        /// </returns>
        private SelectionItems dependencyAndORList(SelectionItems features, int selectionDBIndex)
        {
            // For each candidate the result holds the features in queue order: each feature, its
            // and-features, then the first non-conflicting or-feature with its and-features.
            // Queue.Contains relies on Feature equality to skip duplicates.
            SelectionItems conflicts = new SelectionItems();
            conflicts.Status = features.Status;

            foreach (DependencySelection selection in features.DependencySelections)
            {
                Queue<Feature> moveFeatures = new Queue<Feature>();

                foreach (Feature feature in selection.Selection)
                {
                    Dependency dependency = this.GetDependency(feature.FeatureId, selectionDBIndex);
                    if (dependency == null)
                    {
                        if (!moveFeatures.Contains(feature))
                        {
                            moveFeatures.Enqueue(feature);
                        }

                        continue;
                    }

                    if (!moveFeatures.Contains(feature))
                    {
                        moveFeatures.Enqueue(feature);
                    }

                    // and Dependency
                    if (dependency.DependencyAndFeatures.Count() != 0)
                    {
                        foreach (string andFeature in dependency.DependencyAndFeatures)
                        {
                            Feature f = OptionSelectionHelper.GetFeature(this, andFeature, selectionDBIndex);
                            if (!moveFeatures.Contains(f))
                            {
                                moveFeatures.Enqueue(f);
                            }
                        }
                    }

                    // or dependency 
                    if (dependency.DependencyORFeatures.Count() != 0)
                    {
                        // Only the first or-alternative is taken. If it conflicts with a feature
                        // already queued, no or-feature is added for that dependency.
                        string selectedfeature = dependency.DependencyORFeatures.First();

                        // First Check if any conflict of previously added feature with or dependency
                        ICollection<string> conflictFeatures = this.GetAllConflictFeatures(selectedfeature);
                        bool isSetConflict = false;

                        if (conflictFeatures.Count != 0)
                        {
                            foreach (string feat in conflictFeatures)
                            {
                                Feature f1 = OptionSelectionHelper.GetFeature(this, feat, selectionDBIndex);
                                if (moveFeatures.Contains(f1))
                                {
                                    isSetConflict = true;
                                    break;
                                }
                            }
                        }

                        if (!isSetConflict)
                        {
                            Feature f = OptionSelectionHelper.GetFeature(this, selectedfeature, selectionDBIndex);
                            if (!moveFeatures.Contains(f))
                            {
                                moveFeatures.Enqueue(f);
                            }

                            Dependency tmpDepn = this.GetDependency(selectedfeature, selectionDBIndex);
                            if (tmpDepn != null)
                            {
                                if (tmpDepn.DependencyAndFeatures.Count() != 0)
                                {
                                    foreach (string andFeature in tmpDepn.DependencyAndFeatures)
                                    {
                                        Feature f1 = OptionSelectionHelper.GetFeature(this, andFeature, selectionDBIndex);
                                        if (!moveFeatures.Contains(f1))
                                        {
                                            moveFeatures.Enqueue(f1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Pushing onto a stack reverses the queue, so the last queued dependency comes out
                // first. Callers that pop the stack depend on this order.
                Stack<Feature> tempStack = new Stack<Feature>();
                foreach (Feature temp in moveFeatures)
                {
                    tempStack.Push(temp);
                }

                conflicts.DependencySelections.Add(new DependencySelection(tempStack));
            }

            return conflicts;
        }

        /// <summary>
        /// Sets all the Mandatory internal / external dependency fatures in the dependency stack.
        /// </summary>
        /// <param name="dependencySelection">Dependency selection object.</param>
        /// <returns>Returns the conflicting features which were removed</returns>
        /// <exception cref="System.ArgumentException">Dependency selection is null or empty</exception>
        /// <exception cref="OptionManagerException">Dependent features are not present in the dependency selection</exception>
        /// <exception cref="OptionManagerException">DependencySelection features requires license</exception>
        public ICollection<Feature> SetFeature(DependencySelection dependencySelection)
        {
            // The selection is treated as a complete set chosen by the user. Every and-dependency
            // and at least one or-dependency of each member must be inside the set itself, and
            // features already selected elsewhere do not count.
            if (dependencySelection == null || dependencySelection.Selection.Count == 0)
            {
                throw new ArgumentException("Null reference");
            }

            // List which contains the changed internal / external features
            List<Feature> changedFeaturesList = new List<Feature>();

            // reference to find the dependent features
            List<string> dependentFeatRef = new List<string>();
            foreach (Feature feature in dependencySelection.Selection)
            {
                dependentFeatRef.Add(feature.FeatureId);
            }

            // Verify dependency selection features requires license 
            // Status of the license for the given list
            if (!this.HasLicense(dependencySelection))
            {
                // license not found
                throw new OptionManagerException("Selecting features requires license. Please verify to select the proper feature");
            }

            foreach (Feature f in dependencySelection.Selection)
            {
                FeatureInformation info = this.GetFeatureInformation(f.FeatureId);
                Dependency dependent = this.GetDependency(f.FeatureId, f.RobotNumber);

                // if dependent features are requierd then verify them 
                // in the dependent list if not found throw the exception
                if (dependent != null)
                {
                    // examine whether all the defined dependent
                    // features are present in the dependency selection
                    foreach (string depFeature in dependent.DependencyAndFeatures)
                    {
                        if (!dependentFeatRef.Contains(depFeature))
                        {
                            throw new OptionManagerException("Dependent feature is missing and need to be included for selection - " + depFeature);
                        }
                    }

                    // and when atleast one or dependent feature is not 
                    // present in dependency selection raise exception  
                    bool hasOrDep = false;
                    foreach (string depOrFeature in dependent.DependencyORFeatures)
                    {
                        if (dependentFeatRef.Contains(depOrFeature))
                        {
                            hasOrDep = true;
                            break;
                        }
                    }

                    // Atleast one dependent feature shall be available. Defined option are not available,
                    // raise exception
                    if (hasOrDep == false && dependent.DependencyORFeatures.Count != 0)
                    {
                        // or dependency featureList does not exist.
                        throw new OptionManagerException("Missing or dependent feature need to be present in dependency selection to select " + info.Name + " option");
                    }
                }
            }

            // Conflicts are removed before the new features are added. They are reported with the
            // robot number of the feature that caused them, even if they are external.
            foreach (Feature feature in dependencySelection.Selection)
            {
                // Get the current conflict features and add it in the list 
                // to show that this features are removed
                ICollection<string> conflicts = this.GetConflictFeatures(feature.FeatureId, feature.RobotNumber);
                if (conflicts.Count != 0)
                {
                    foreach (string f in conflicts)
                    {
                        Feature f1 = new Feature(f, feature.RobotNumber);
                        changedFeaturesList.Add(f1);

                        // An external conflict is found in the root DB, so it is removed there.
                        this.RemoveFeature(f, GetFeatureInformation(f).Classification == FeatureType.External ? 0 : feature.RobotNumber);
                    }
                }
            }

            // Set the selected features
            foreach (Feature feature in dependencySelection.Selection)
            {
                int robotDBIndex = feature.RobotNumber;
                FeatureInformation info = GetFeatureInformation(feature.FeatureId);

                // external features are kept in the root selection db
                if (info.Classification == FeatureType.External)
                {
                    robotDBIndex = 0;
                }
                else
                {
                    // When the license limit is reached, a robot that already holds the feature is
                    // skipped, and a new robot throws. Features processed earlier in the loop stay
                    // selected.
                    if (this.IsLicenseLimitReached(feature.FeatureId))
                    {
                        if (IsFeaturePresent(feature.FeatureId, robotDBIndex))
                        {
                            continue;
                        }

                        throw new OptionManagerException("The option " + info.Name + " exceeds the license limit");
                    }

                    // A robot that does not hold the feature yet may not take it once the maximum
                    // is reached.
                    if (info.MaximumUsage.HasValue && !IsFeaturePresent(feature.FeatureId, robotDBIndex) && this.IsMaximumUsageReached(feature.FeatureId, info.MaximumUsage.Value))
                    {
                        throw new OptionManagerException("The option " + info.Name + " exceeds the maximum usage");
                    }
                }

                if (!IsFeaturePresent(feature.FeatureId, robotDBIndex))
                {
                    selectionDBs[robotDBIndex].Add(feature);
                }
            }

            return changedFeaturesList;
        }

        /// <summary>
        /// Removes the given option from the option db together with the options depending on it.
        /// </summary>
        /// <param name="feature">The feature to unselect </param>
        /// <returns>The features which depend on the unselected feature</returns>
        /// <exception cref="ArgumentException">Feature Id is null</exception>
        /// <exception cref="ArgumentException">Robot Number is null for internal option</exception>
        public IEnumerable<Feature> UnSetFeature(Feature feature)
        {
            // Unselecting returns the features that still depend on this one, so the caller can
            // confirm and remove them with UnSetFeature(IEnumerable).
            if (feature == null || string.IsNullOrEmpty(feature.FeatureId))
            {
                throw new ArgumentException("featureId");
            }

            FeatureInformation info = this.GetFeatureInformation(feature.FeatureId);

            int rbtNumber = 0;

            // if feature is internal
            if (info.Classification == FeatureType.Internal)
            {
                // Internal features need a robot DB. External ones always use the root DB index 0.
                if (feature.RobotNumber == 0)
                {
                    throw new ArgumentException("RobotNumber is not specified");
                }
                else
                {
                    rbtNumber = feature.RobotNumber;
                }
            }

            List<Feature> unsetFeatures = new List<Feature>();
            List<string> reverseDependencies = new List<string>();
            OptionSelectionHelper.CollectReverseDependencies(feature.FeatureId, this, reverseDependencies, rbtNumber);
            Dependency feat = OptionSelectionHelper.FindDependency(feature.FeatureId, this, rbtNumber);
            if (feat != null)
            {
                // The feature and its direct and-dependencies are removed from the DB right away,
                // and the removed entries start the returned list.
                dependentUSet(feat, rbtNumber, out unsetFeatures);
            }

            // features depending on the given feature which are still selected
            List<string> selectedReverseDependencies = new List<string>();
            foreach (string reverseDependency in reverseDependencies)
            {
                if (reverseDependency != feature.FeatureId && IsFeaturePresent(reverseDependency, rbtNumber))
                {
                    selectedReverseDependencies.Add(reverseDependency);
                }
            }

            // when the only depending feature has another selected or dependency, only the feature is removed
            if (selectedReverseDependencies.Count == 1)
            {
                foreach (ProductManifestReader fileNames in productManifestReaders)
                {
                    Dependency dependency = fileNames.RulesInfo.GetDependency(selectedReverseDependencies.FirstOrDefault());
                    if (dependency != null)
                    {
                        bool isOrDependencySelected = false;
                        foreach (string orFeature in dependency.DependencyORFeatures)
                        {
                            if (IsFeaturePresent(orFeature, rbtNumber))
                            {
                                isOrDependencySelected = true;
                            }
                        }

                        if (isOrDependencySelected)
                        {
                            RemoveFeature(feature.FeatureId, rbtNumber);
                            return unsetFeatures;
                        }
                    }
                }
            }

            foreach (string reverseDependency in reverseDependencies)
            {
                // External dependents are looked for in the root DB. Internal ones are looked for
                // in every robot DB when unselecting from the root, or otherwise only in the same
                // robot DB.
                if (GetFeatureInformation(reverseDependency).Classification == FeatureType.External)
                {
                    if (IsFeaturePresent(reverseDependency, 0))
                    {
                        unsetFeatures.Add(new Feature(reverseDependency, 0));
                    }
                }
                else if (rbtNumber == 0)
                {
                    for (int robotIndex = 1; robotIndex <= SELECTIONDB_LAST_ROBOT; robotIndex++)
                    {
                        if (IsFeaturePresent(reverseDependency, robotIndex))
                        {
                            unsetFeatures.Add(new Feature(reverseDependency, robotIndex));
                        }
                    }
                }
                else
                {
                    if (IsFeaturePresent(reverseDependency, rbtNumber))
                    {
                        unsetFeatures.Add(new Feature(reverseDependency, rbtNumber));
                    }
                }
            }

            bool isUnset = false;
            // If the only entry is the feature itself, nothing else depends on it. It is removed
            // and an empty list is returned.
            if (unsetFeatures.Count() == 1)
            {
                foreach (Feature unsetFeature in unsetFeatures)
                {
                    if (unsetFeature.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        RemoveFeature(feature.FeatureId, rbtNumber);
                        isUnset = true;
                        break;
                    }
                }
            }

            if (isUnset)
            {
                unsetFeatures.Clear();
            }

            // unselect the internal dependencies which are not required by any other selected feature
            feat = null;
            foreach (ProductManifestReader fileNames in productManifestReaders)
            {
                Dependency dep = fileNames.RulesInfo.GetDependency(feature.FeatureId);
                if (dep != null)
                {
                    feat = dep;
                    break;
                }
            }

            if (feat != null && feat.DependencyAndFeatures.Count() != 0)
            {
                foreach (string depFeat in feat.DependencyAndFeatures)
                {
                    if (GetFeatureInformation(depFeat).IsInternal)
                    {
                        List<string> allDepFeatures = new List<string>();
                        foreach (ProductManifestReader prd in productManifestReaders)
                        {
                            foreach (Dependency dependency in prd.RulesInfo.dependenciesDB)
                            {
                                if (!dependency.DependencyAndFeatures.Contains(depFeat))
                                {
                                    if (!dependency.DependencyORFeatures.Contains(depFeat))
                                    {
                                        continue;
                                    }
                                }

                                // For a robot, both its own DB and the root DB count as users of
                                // the dependency.
                                if (rbtNumber != 0)
                                {
                                    if (IsFeaturePresent(dependency.FeatureId, rbtNumber))
                                    {
                                        allDepFeatures.Add(dependency.FeatureId);
                                    }

                                    if (IsFeaturePresent(dependency.FeatureId, 0))
                                    {
                                        allDepFeatures.Add(dependency.FeatureId);
                                    }
                                }
                                else
                                {
                                    if (IsFeaturePresent(dependency.FeatureId, 0))
                                    {
                                        allDepFeatures.Add(dependency.FeatureId);
                                    }
                                }
                            }
                        }

                        // if there is no dependency found. Just try unselect
                        if (allDepFeatures.Count() == 0)
                        {
                            if (rbtNumber != 0)
                            {
                                if (IsFeaturePresent(depFeat, rbtNumber))
                                {
                                    RemoveFeature(depFeat, rbtNumber);
                                }

                                if (IsFeaturePresent(depFeat, 0))
                                {
                                    RemoveFeature(depFeat, 0);
                                }
                            }
                            else
                            {
                                if (IsFeaturePresent(depFeat, 0))
                                {
                                    RemoveFeature(depFeat, 0);
                                }
                            }
                        }
                    }
                }
            }

            // A feature can be added both by dependentUSet and by the reverse dependency scan, so
            // duplicates are dropped.
            return unsetFeatures.Distinct();
        }

        /// <summary>
        /// Unsets the feature.
        /// </summary>
        /// <param name="reverseDependencies">The reverse dependencies.</param>
        /// <exception cref="System.ArgumentException">RobotNumber is not specified</exception>
        public void UnSetFeature(IEnumerable<Feature> reverseDependencies)
        {
            foreach (Feature feature in reverseDependencies)
            {
                FeatureInformation info = this.GetFeatureInformation(feature.FeatureId);

                int rbtNumber = 0;

                // if feature is internal
                if (info.Classification == FeatureType.Internal)
                {
                    if (feature.RobotNumber == 0)
                    {
                        // Robot number 0 is only valid for external features, which live in the
                        // root DB.
                        throw new ArgumentException("RobotNumber is not specified");
                    }
                    else
                    {
                        rbtNumber = feature.RobotNumber;
                    }
                }

                this.RemoveFeature(feature.FeatureId, rbtNumber);
            }
        }

        /// <summary>
        /// Removes the given option from the option db.
        /// </summary>
        /// <param name="id">The id of the option to remove</param>
        /// <param name="selectionDBIndex">Information regarding the option database where the option has to be removed</param>
        private void RemoveFeature(string id, int selectionDBIndex)
        {
            foreach (Feature f in selectionDBs[selectionDBIndex])
            {
                // Removing inside the foreach is allowed only because the loop breaks at once.
                // Without the break the enumerator would throw on the next step. Only the first
                // match is removed.
                if (f.FeatureId.ToLower(CultureInfo.InvariantCulture) == id.ToLower(CultureInfo.InvariantCulture))
                {
                    if (selectionDBs[selectionDBIndex].Contains(f))
                    {
                        selectionDBs[selectionDBIndex].Remove(f);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the feature of the dependency and its and dependencies from the selection db
        /// </summary>
        /// <param name="dependency">dependency of the selected feature </param>
        /// <param name="selectionDBIndex">target option db </param>
        /// <param name="featlist">the features which were removed</param>
        private void dependentUSet(Dependency dependency, int selectionDBIndex, out List<Feature> featlist)
        {
            string feature = dependency.FeatureId;

            featlist = new List<Feature>();

            try
            {
                // ToList gives a snapshot, so entries can be removed from the real DB while
                // iterating. Every case-insensitive match is removed, not only the first.
                foreach (Feature selectedFeat in selectionDBs[selectionDBIndex].ToList())
                {
                    if (selectedFeat.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                    {
                        if (selectionDBs[selectionDBIndex].Contains(selectedFeat))
                        {
                            selectionDBs[selectionDBIndex].Remove(selectedFeat);
                            featlist.Add(selectedFeat);
                        }
                    }
                }

                foreach (string andFeature in dependency.DependencyAndFeatures)
                {
                    foreach (Feature selectedFeat in selectionDBs[selectionDBIndex].ToList())
                    {
                        if (selectedFeat.FeatureId.ToLower(CultureInfo.InvariantCulture) == andFeature.ToLower(CultureInfo.InvariantCulture))
                        {
                            if (selectionDBs[selectionDBIndex].Contains(selectedFeat))
                            {
                                selectionDBs[selectionDBIndex].Remove(selectedFeat);
                                featlist.Add(selectedFeat);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure is wrapped so callers only need to handle OptionManagerException.
                throw new OptionManagerException("Error unsetting the internal option:" + exp.Message);
            }
        }

        /// <summary>
        /// Gets the robot package from product manifest files
        /// </summary>
        /// <param name="id">Identification of the option</param>
        /// <param name="platformType">Platform type information</param>
        /// <returns>Robot package name</returns>
        /// <exception cref="ArgumentException">Invalid id or platform provided</exception>
        /// <exception cref="OptionManagerException">Libray is not initialized</exception>
        /// <exception cref="OptionManagerException">Invalid feature id</exception>
        public string GetRobotPackage(string id, Platform platformType)
        {
            // Only these four platform values are accepted. Other enum values are rejected as
            // arguments.
            Platform[] platforms = new Platform[] { Platform.NotSupported, Platform.Real, Platform.Virtual, Platform.SupportedNotSpecified };
            if ((!platforms.Contains(platformType)) || string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Invalid Argument");
            }

            if (this.productManifestReaders.Count == 0)
            {
                throw new OptionManagerException("");
            }

            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                foreach (MediaInformationContext mediaInfo in productManifestReader.MediaInfo.MediaContextInfo)
                {
                    // The feature id is matched as a substring of the media entry's id, so a short
                    // id can match a longer one. The first matching entry wins.
                    if (mediaInfo.FeatureId.Contains(id))
                    {
                        // An entry marked SupportedNotSpecified matches every requested platform.
                        if (!mediaInfo.PlatformTypes.ToList().Contains(platformType))
                        {
                            if (!mediaInfo.PlatformTypes.Contains(Platform.SupportedNotSpecified))
                            {
                                continue;
                            }
                        }

                        return mediaInfo.RobotPackageName;
                    }
                }
            }

            throw new OptionManagerException("");
        }

        /// <summary>
        /// Gets the robot packages from product manifest files. 
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <returns>Robot packages based on the defined platform</returns>
        public IEnumerable<string> GetRobotPackages(Platform platformType)
        {
            Platform[] platforms = new Platform[] { Platform.NotSupported, Platform.Real, Platform.Virtual, Platform.SupportedNotSpecified };
            if (!platforms.Contains(platformType))
            {
                throw new ArgumentException("platformType");
            }

            if (this.productManifestReaders.Count == 0)
            {
                throw new OptionManagerException("");
            }

            // Packages are listed only for default internal features and features currently
            // selected in any DB.
            List<string> selectableFeatures = GetSelectableFeatureIds();
            List<string> robotPackages = new List<string>();
            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                foreach (MediaInformationContext mediaInfo in productManifestReader.MediaInfo.MediaContextInfo)
                {
                    if (!selectableFeatures.Contains(mediaInfo.FeatureId))
                    {
                        continue;
                    }

                    if (!mediaInfo.PlatformTypes.ToList().Contains(platformType))
                    {
                        if (!mediaInfo.PlatformTypes.ToList().Contains(Platform.SupportedNotSpecified))
                        {
                            continue;
                        }
                    }

                    // Each package name is listed once, in the order first found.
                    if (!robotPackages.Contains(mediaInfo.RobotPackageName))
                    {
                        robotPackages.Add(mediaInfo.RobotPackageName);
                    }
                }
            }

            return robotPackages;
        }

        /// <summary>
        /// Gets the robot packages from product manifest files. 
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <param name="productId">The product id.</param>
        /// <returns>
        /// Robot packages based on the defined platform for the given product id
        /// </returns>
        public IEnumerable<string> GetRobotPackages(Platform platformType, ProductId productId)
        {
            Platform[] platforms = new Platform[] { Platform.NotSupported, Platform.Real, Platform.Virtual, Platform.SupportedNotSpecified };
            if ((!platforms.Contains(platformType)) || (productId == null))
            {
                throw new ArgumentException("Invalid Argument");
            }

            if (this.productManifestReaders.Count == 0)
            {
                throw new OptionManagerException("");
            }

            List<string> selectableFeatures = GetSelectableFeatureIds();
            List<string> robotPackages = new List<string>();

            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                VersionComparer productVersion = new VersionComparer(productManifestReader.ProductInfo.Version, productId.Version);
                // The product name is matched as a substring. Only manifests whose version
                // compares as same or newer than the requested version add packages.
                if (productManifestReader.ProductInfo.Name.Contains(productId.Name))
                {
                    if (productVersion.IsSameOrNewer)
                    {
                        foreach (MediaInformationContext mediaInfo in productManifestReader.MediaInfo.MediaContextInfo)
                        {
                            if (!selectableFeatures.Contains(mediaInfo.FeatureId))
                            {
                                continue;
                            }

                            if (!mediaInfo.PlatformTypes.ToList().Contains(platformType))
                            {
                                if (!mediaInfo.PlatformTypes.ToList().Contains(Platform.SupportedNotSpecified))
                                {
                                    continue;
                                }
                            }

                            if (!robotPackages.Contains(mediaInfo.RobotPackageName))
                            {
                                robotPackages.Add(mediaInfo.RobotPackageName);
                            }
                        }
                    }
                }
            }

            return robotPackages;
        }

        /// <summary>
        /// Gets the product features.
        /// </summary>
        /// <param name="pId">The p id.</param>
        /// <param name="allProductSelectedfeatures">All product selectedfeatures.</param>
        /// <returns>List of features specified by the given Product Id</returns>
        internal IEnumerable<Feature> GetProductFeatures(ProductId pId, IEnumerable<Feature> allProductSelectedfeatures)
        {
            ProductId productId = pId;
            if (productId == null || allProductSelectedfeatures == null)
            {
                throw new ArgumentException("Invalid Argument");
            }

            ProductManifestReader productManifestReader = null;
            foreach (ProductManifestReader productManifestReaderTemp in this.productManifestReaders)
            {
                VersionComparer productVersion = new VersionComparer(productManifestReaderTemp.ProductInfo.Version, productId.Version);

                // Search with the specified product id among the product id information 
                // from all the product manifest files
                if (productManifestReaderTemp.ProductInfo.Name.ToLower(CultureInfo.InvariantCulture) == productId.Name.ToLower(CultureInfo.InvariantCulture))
                {
                    // The first manifest with the same name (case-insensitive) and a same-or-newer
                    // version is used.
                    if (productVersion.IsSameOrNewer)
                    {
                        productManifestReader = productManifestReaderTemp;
                        break;
                    }
                }
            }

            if (productManifestReader == null)
            {
                string[] details = new string[5];
                details[0] = "Invalid Product Id \"Expected Product Id : Name=";
                details[1] = productId.Name;
                details[2] = ", Version=";
                details[3] = productId.Version.ToString();
                details[4] = "(minimum) is not part of the added product manifest files features, check the product Id\"";
                throw new OptionManagerException(string.Concat(details));
            }
            else
            {
                List<Feature> resultItems = new List<Feature>();
                foreach (Feature feature in allProductSelectedfeatures)
                {
                    foreach (FeatureInformation featureInformation in productManifestReader.FeaturesInfo)
                    {
                        if (featureInformation.Id.ToLower(CultureInfo.InvariantCulture) == feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                        {
                            resultItems.Add(feature);
                        }
                    }
                }

                return resultItems;
            }
        }

        /// <summary>
        /// Validates the product.
        /// </summary>
        /// <param name="productInformation">The product information.</param>
        /// <returns>True if duplicate product exists, else return false</returns>
        /// <exception cref="System.ArgumentException">productInformation</exception>
        private bool IsDuplicateProductExist(ProductInformation productInformation)
        {
            if (productInformation == null)
            {
                throw new ArgumentException("productInformation");
            }

            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                // A product counts as a duplicate if a product with the same name and a
                // same-or-newer version is already added.
                VersionComparer productVersion = new VersionComparer(productManifestReader.ProductInfo.Version, productInformation.Version);
                if (productManifestReader.ProductInfo.Name.ToLower(CultureInfo.InvariantCulture) == productInformation.Name.ToLower(CultureInfo.InvariantCulture))
                {
                    if (productVersion.IsSameOrNewer)
                    {
                        return true;
                    }
                }

                // Validate Product type
                if (productInformation.ProductType.ToLower(CultureInfo.InvariantCulture) == "system")
                {
                    if (productManifestReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "system")
                    {
                        return true;
                    }
                }

                if (productInformation.ProductType.ToLower(CultureInfo.InvariantCulture) == "tool")
                {
                    if (productManifestReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "tool")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the internal features selected by default in all the products manifest files.
        /// </summary>
        /// <returns>
        /// List of Features
        /// </returns>
        internal IEnumerable<Feature> GetInternalFeatures()
        {
            Feature feat = null;
            List<Feature> internalFeatures = new List<Feature>();
            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                foreach (FeatureInformation featureInformation in productManifestReader.FeaturesInfo)
                {
                    // Is Internal Class
                    if (featureInformation.IsInternal)
                    {
                        // Is Robot default selected
                        if (featureInformation.isDefaultSelected)
                        {
                            // Default internal features are always reported for robot 1.
                            feat = new Feature(featureInformation.Id, 1);
                            internalFeatures.Add(feat);
                        }
                    }
                }
            }

            return internalFeatures;
        }

        /// <summary>
        /// Gets the conflict features.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>
        /// The selected features conflicting with the given feature
        /// </returns>
        public ICollection<string> GetConflictFeatures(string feature, int selectionDBIndex)
        {
            string[] values = null;
            List<string> tempResults = null;
            List<FeatureInformation> features = new List<FeatureInformation>();
            foreach (ProductManifestReader productManifestReader in productManifestReaders)
            {
                features.AddRange(productManifestReader.FeaturesInfo);
            }

            // Search the conflicts among the conflicts of all the product manifest reader
            List<Conflict> conflicts = new List<Conflict>();
            List<string> conflictsList = new List<string>();
            foreach (ProductManifestReader productManifestReader in productManifestReaders)
            {
                Conflict conflict = productManifestReader.RulesInfo.GetConflicts(feature);
                if (conflict != null)
                {
                    conflicts.Add(conflict);
                }
            }

            // A feature listed in a bracketed conflict entry is reported only when it is currently
            // selected. The root index 0 widens the search for internal features to every
            // selection DB.
            foreach (Conflict conflict in conflicts)
            {
                foreach (string conflictFeature in conflict.ConflictFeatures)
                {
                    // Needs special handling for conflicts in bracket , for ex : Weldpac,Weldpac-advance(Advance - feature not selected) , Advance
                    if (conflictFeature.Contains("(") == true)
                    {
                        // Here the only option is to split the names of the conflict and take the id's outside bracket
                        // and check if they are selected seperately
                        values = conflictFeature.Split('(');
                        tempResults = new List<string>();

                        foreach (FeatureInformation fInfo in features)
                        {
                            if (fInfo.Id.Contains(values[0]))
                            {
                                tempResults.Add(fInfo.Id);
                            }
                        }

                        foreach (string fName in tempResults)
                        {
                            // Ids that match the prefix but have no feature information are
                            // skipped, so one bad entry does not abort the whole conflict search.
                            try
                            {
                                FeatureInformation featureInfo = this.GetFeatureInformation(fName);

                                bool isFeatureAlreadySet;

                                // With index 0 an internal feature has no single robot DB, so it
                                // is looked up in all DBs. Otherwise IsFeaturePresent checks the
                                // given DB plus the root DB.
                                if (featureInfo.Classification == FeatureType.Internal && selectionDBIndex == 0)
                                {
                                    // internal features are searched in all the selection dbs
                                    isFeatureAlreadySet = this.IsFeatureSelected(fName);
                                }
                                else
                                {
                                    isFeatureAlreadySet = this.IsFeaturePresent(fName, selectionDBIndex);
                                }

                                if (isFeatureAlreadySet)
                                {
                                    if (!conflictsList.Contains(fName))
                                    {
                                        conflictsList.Add(fName);
                                    }
                                }
                            }
                            catch (OptionManagerException)
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            FeatureInformation featureInfo = this.GetFeatureInformation(conflictFeature);

                            bool isFeatureAlreadySet;

                            if (featureInfo.Classification == FeatureType.Internal && selectionDBIndex == 0)
                            {
                                // internal features are searched in all the selection dbs
                                isFeatureAlreadySet = this.IsFeatureSelected(conflictFeature);
                            }
                            else
                            {
                                isFeatureAlreadySet = this.IsFeaturePresent(conflictFeature, selectionDBIndex);
                            }

                            if (isFeatureAlreadySet)
                            {
                                if (!conflictsList.Contains(conflictFeature))
                                {
                                    conflictsList.Add(conflictFeature);
                                }
                            }
                        }
                        catch (OptionManagerException)
                        {
                            continue;
                        }
                    }
                }
            }

            return conflictsList;
        }

        /// <summary>
        /// Gets the conflicting features including all internal and external option dbs
        /// </summary>
        /// <param name="feature">The input feature.</param>
        /// <returns>The conflicting features list.</returns>
        internal ICollection<string> GetAllConflictFeatures(string feature)
        {
            string[] values = null;
            List<string> tempResults = null;
            List<FeatureInformation> features = new List<FeatureInformation>();
            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                features.AddRange(productManifestReader.FeaturesInfo);
            }

            // Search the conflicts among the conflicts of all the product manifest reader
            List<Conflict> conflicts = new List<Conflict>();
            List<string> conflictsList = new List<string>();
            foreach (ProductManifestReader productManifestReader in this.productManifestReaders)
            {
                Conflict conflict = productManifestReader.RulesInfo.GetConflicts(feature);
                if (conflict != null)
                {
                    conflicts.Add(conflict);
                }
            }

            // Unlike GetConflictFeatures, this lists every conflicting id from the rules, whether
            // selected or not, and for any DB.
            foreach (Conflict conflict in conflicts)
            {
                foreach (string conflictFeature in conflict.ConflictFeatures)
                {
                    // Needs special handling for conflicts in bracket , for ex : Weldpac,Weldpac-advance(Advance - feature not selected) , Advance
                    if (conflictFeature.Contains("(") == true)
                    {
                        // Here the only option is to split the names of the conflict and take the id's outside bracket
                        values = conflictFeature.Split('(');
                        tempResults = new List<string>();

                        foreach (FeatureInformation fInfo in features)
                        {
                            if (fInfo.Id.Contains(values[0]))
                            {
                                tempResults.Add(fInfo.Id);
                            }
                        }

                        foreach (string fName in tempResults)
                        {
                            if (!conflictsList.Contains(fName))
                            {
                                conflictsList.Add(fName);
                            }
                        }
                    }
                    else
                    {
                        if (!conflictsList.Contains(conflictFeature))
                        {
                            conflictsList.Add(conflictFeature);
                        }
                    }
                }
            }

            return conflictsList;
        }

        /// <summary>
        /// Checks whether the license limit of the given feature is reached in the robot selection dbs.
        /// </summary>
        /// <param name="feature">The feature name to check</param>
        /// <returns>Whether the license limit is reached; false when the license defines no limit</returns>
        private bool IsLicenseLimitReached(string feature)
        {
            // A license limit of 0 means the license sets no limit, so the check never blocks in
            // that case.
            int maximumUsage = licenseManagerObject.GetLicenseLimit(feature);

            if (maximumUsage == 0)
            {
                return false;
            }

            int count = 0;
            // Only robot DBs 1..SELECTIONDB_LAST_ROBOT are counted, never the root DB. The break
            // counts each robot at most once, so the count is the number of robots using the
            // feature. With a limit of 2 and the feature in robots 1 and 3, the count is 2 and the
            // limit is reached.
            for (int i = 1; i <= SELECTIONDB_LAST_ROBOT; i++)
            {
                foreach (Feature temp in selectionDBs[i])
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                    {
                        count += 1;
                        break;
                    }
                }
            }

            // Reached means equal or above, so no further robot may take the feature. A robot that
            // already holds it is handled by the caller.
            if (count >= maximumUsage)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verification of the MaximumUsage
        /// </summary>
        /// <param name="feature">The feature Id</param>
        /// <param name="maximumUsage">The maximum usage</param>
        /// <returns>Whether the feature max usage is reached</returns>
        private bool IsMaximumUsageReached(string feature, int maximumUsage)
        {
            // This uses the same per-robot counting as IsLicenseLimitReached, but the limit comes
            // from the manifest's MaximumUsage instead of the license.
            int count = 0;
            for (int i = 1; i <= SELECTIONDB_LAST_ROBOT; i++)
            {
                foreach (Feature temp in selectionDBs[i])
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                    {
                        count += 1;
                        break;
                    }
                }
            }

            if (count >= maximumUsage)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for the presence of the given feature in any selection db.
        /// </summary>
        /// <param name="feature">The feature to check.</param>
        /// <returns>Whether the feature is selected</returns>
        private bool IsFeatureSelected(string feature)
        {
            // This searches every DB including the root, ignoring robot numbers, with ids compared
            // case-insensitively.
            return this.selectionDBs.Any(features => features.Any(temp => temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Checks whether the feature is selected for the same robot number in any selection db.
        /// </summary>
        /// <param name="feature">The feature to check.</param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>True if the feature is already selected, elsewhere false</returns>
        private bool IsSameFeatureSelected(Feature feature, int selectionDBIndex)
        {
            // The DB at the given index only guards the call. The search itself runs over all DBs
            // and matches on id and robot number together.
            if (this.selectionDBs[selectionDBIndex] == null)
            {
                return false;
            }

            for (int index = 0; index < this.selectionDBs.Count(); index++)
            {
                foreach (Feature temp in this.selectionDBs[index])
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        if (temp.RobotNumber == feature.RobotNumber)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks for the presence of the given feature in the given option db or in the root option db.
        /// </summary>
        /// <param name="feature">The feature to check.</param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>
        /// True if feature already present in OptionDb, elsewhere false
        /// </returns>
        private bool IsFeaturePresent(string feature, int selectionDBIndex)
        {
            // A feature selected in the root DB counts as present for every robot index, so root
            // selections satisfy checks made on behalf of any robot.
            List<Feature> featureList = this.selectionDBs[selectionDBIndex];
            if (featureList == null)
            {
                return false;
            }

            foreach (Feature temp in featureList)
            {
                if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }

            // When selectionDBIndex is 0 the root DB is scanned twice. This is harmless because
            // the result is the same.
            if (this.selectionDBs[0] != null)
            {
                foreach (Feature temp in this.selectionDBs[0])
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether the feature is already set
        /// </summary>
        /// <param name="featureId">the feature id what we need to check </param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 searches all the Option Set Dbs, otherwise the Robot Option Set Db.</param>
        /// <returns>
        /// true if the feature is already added , else return false
        /// </returns>
        internal bool isFeatureAlreadySetted(string featureId, int selectionDBIndex)
        {
            // Index 0 here means "anywhere in all DBs", unlike IsFeaturePresent, where 0 means the
            // root DB only.
            if (selectionDBIndex == 0)
            {
                for (int index = 0; index < SELECTIONDB_MAX_COUNT; index++)
                {
                    List<Feature> featureList = this.selectionDBs[index];
                    if (featureList != null)
                    {
                        foreach (Feature temp in this.selectionDBs[index])
                        {
                            if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                if (this.selectionDBs[selectionDBIndex] == null)
                {
                    return false;
                }

                foreach (Feature temp in this.selectionDBs[selectionDBIndex])
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the and / or dependency tree of the given feature view model.
        /// </summary>
        /// <param name="featureVM">The feature view model.</param>
        /// <param name="featureId">The feature ID.</param>
        /// <returns>
        /// The feature view model with its dependencies
        /// </returns>
        internal FeatureVM BuildDependencyTree(FeatureVM featureVM, string featureId)
        {
            featureVM.AndDepFeatures = new List<FeatureVM>();
            featureVM.OrDepFeatures = new List<FeatureVM>();
            // The return value is ignored. The call makes an unknown feature id throw before any
            // tree is built.
            GetFeatureInformation(featureId);

            foreach (ProductManifestReader manifestReader in productManifestReaders)
            {
                Dependency dependency = manifestReader.RulesInfo.GetDependency(featureId);
                if (dependency != null)
                {
                    List<FeatureVM> andFeatures = new List<FeatureVM>();
                    List<FeatureVM> orFeatures = new List<FeatureVM>();

                    foreach (string andFeature in dependency.DependencyAndFeatures)
                    {
                        FeatureInformation andInfo = GetFeatureInformation(andFeature);
                        FeatureVM andFeatureVM = new FeatureVM();
                        andFeatureVM.ID = andInfo.Id;
                        andFeatureVM.DisplayName = andInfo.Name;
                        // This recurses through and/or dependencies without cycle detection, so a
                        // dependency cycle in the manifests would recurse until the stack
                        // overflows. Unknown ids throw through GetFeatureInformation.
                        andFeatures.Add(BuildDependencyTree(andFeatureVM, andFeature));
                    }

                    foreach (FeatureVM andFeatureVM in andFeatures)
                    {
                        featureVM.AndDepFeatures.Add(andFeatureVM);
                    }

                    foreach (string orFeature in dependency.DependencyORFeatures)
                    {
                        FeatureInformation orInfo = GetFeatureInformation(orFeature);
                        FeatureVM orFeatureVM = new FeatureVM();
                        orFeatureVM.ID = orInfo.Id;
                        orFeatureVM.DisplayName = orInfo.Name;
                        orFeatures.Add(BuildDependencyTree(orFeatureVM, orFeature));
                    }

                    foreach (FeatureVM orFeatureVM in orFeatures)
                    {
                        featureVM.OrDepFeatures.Add(orFeatureVM);
                    }
                }
            }

            return featureVM;
        }

        /// <summary>
        /// Gets the dependency which is not fulfilled by the selected features.
        /// </summary>
        /// <param name="feature">The input feature.</param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>
        /// The dependency of the input feature when it is not fulfilled, otherwise null.
        /// </returns>
        internal Dependency GetDependency(string feature, int selectionDBIndex)
        {
            if (string.IsNullOrEmpty(feature))
            {
                throw new ArgumentException("featureId");
            }

            FeatureInformation info = GetFeatureInformation(feature);

            // external features are kept in the root selection db
            if (info.Classification == FeatureType.External)
            {
                // External features live only in the root DB, so their dependencies are checked
                // against the root.
                selectionDBIndex = 0;
            }

            Dependency dependency = null;
            // Only the first manifest that defines a dependency for the feature is used. Later
            // manifests are ignored.
            foreach (ProductManifestReader fileManifest in productManifestReaders)
            {
                Dependency dep = fileManifest.RulesInfo.GetDependency(feature);
                if (dep != null)
                {
                    dependency = dep;
                    break;
                }
            }

            if (dependency == null)
            {
                return null;
            }

            // All and-features must be selected. One missing and-feature returns the whole
            // dependency as unfulfilled.
            foreach (string andFeature in dependency.DependencyAndFeatures)
            {
                bool status;
                if (GetFeatureInformation(andFeature).Classification == FeatureType.Internal && selectionDBIndex == 0)
                {
                    status = IsFeatureSelected(andFeature);
                }
                else
                {
                    status = IsFeaturePresent(andFeature, selectionDBIndex);
                }

                if (status == false)
                {
                    // For a robot index, an and-feature selected in the root DB also satisfies the
                    // dependency. IsFeaturePresent already includes the root, so this is a second
                    // check of the same thing.
                    if (selectionDBIndex != 0 && IsFeaturePresent(andFeature, 0))
                    {
                        continue;
                    }

                    // the and dependency is not fulfilled
                    return dependency;
                }
            }

            bool found = false;
            // A single selected or-feature is enough. An empty or-list counts as fulfilled below.
            foreach (string orFeature in dependency.DependencyORFeatures)
            {
                // check whether the or condition is satified
                FeatureInformation orFeatureInfo = GetFeatureInformation(orFeature);

                if (orFeatureInfo.Classification == FeatureType.Internal && selectionDBIndex == 0)
                {
                    found = IsFeatureSelected(orFeature);
                }
                else
                {
                    found = IsFeaturePresent(orFeature, selectionDBIndex);
                }

                if (found == true)
                {
                    break;
                }

                if (selectionDBIndex != 0)
                {
                    if (IsFeaturePresent(orFeature, 0))
                    {
                        found = true;
                        break;
                    }
                }
            }

            // the or condition is met or there is no or condition
            if (found == true || dependency.DependencyORFeatures.Count == 0)
            {
                return null;
            }

            return dependency;
        }

        /// <summary>
        /// Gets the ids of the default internal features and of all the selected features.
        /// </summary>
        /// <returns>
        /// The feature ids
        /// </returns>
        private List<string> GetSelectableFeatureIds()
        {
            // The result starts with the internal features that are selected by default, then adds
            // the ids from every selection DB without duplicates. Ids are compared
            // case-sensitively here.
            List<string> internalFeatures = new List<string>();
            foreach (Feature interFeature in GetInternalFeatures())
            {
                if (internalFeatures.Contains(interFeature.FeatureId))
                {
                    continue;
                }

                internalFeatures.Add(interFeature.FeatureId);
            }

            foreach (List<Feature> featureLists in selectionDBs)
            {
                foreach (Feature feature in featureLists)
                {
                    if (internalFeatures.Contains(feature.FeatureId) == false)
                    {
                        internalFeatures.Add(feature.FeatureId);
                    }
                }
            }

            return internalFeatures;
        }

        /// <summary>
        /// Determines whether the given feature set has the license.
        /// </summary>
        /// <param name="dependencySelection">The dependency selection.</param>
        /// <returns>
        /// True if dependency selection has license, otherwise false.
        /// </returns>
        internal bool HasLicense(DependencySelection dependencySelection)
        {
            // Only features whose manifest requires a license are checked. Unknown ids throw
            // instead of returning false.
            foreach (Feature f in dependencySelection.Selection)
            {
                if (GetFeatureInformation(f.FeatureId).IsRequiresLicense)
                {
                    if (!licenseManagerObject.HasLicense(f.FeatureId))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the given feature set has the license.
        /// </summary>
        /// <param name="features">The dependency selection.</param>
        /// <returns>
        /// True if dependency selection has license, otherwise false.
        /// </returns>
        internal bool HasLicense(Queue<string> features)
        {
            foreach (string f in features)
            {
                if (GetFeatureInformation(f).IsRequiresLicense)
                {
                    if (!licenseManagerObject.HasLicense(f))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the given features from the option set dbs and returns them
        /// </summary>
        /// <param name="depFeat">List of dependency features </param>
        /// <param name="selectionDBIndex">Option Set Db index. 0 refers to Root Option Set Db, otherwise Robot Option Set Db.</param>
        /// <returns>The removed features</returns>
        private List<Feature> SelectItems(List<string> depFeat, int selectionDBIndex)
        {
            // Hold the result list
            List<Feature> results = new List<Feature>();

            foreach (string feature in depFeat)
            {
                FeatureInformation featInfo = GetFeatureInformation(feature);

                // external features are searched in the root db, internal features in the robot dbs
                int firstIndex;
                int lastIndex;
                // External features are looked for only in the root DB. Internal features are
                // looked for in the given robot DB, or in all robot DBs when the index is 0.
                if (featInfo.Classification == FeatureType.External)
                {
                    firstIndex = 0;
                    lastIndex = 0;
                }
                else if (selectionDBIndex == 0)
                {
                    firstIndex = 1;
                    lastIndex = SELECTIONDB_LAST_ROBOT;
                }
                else
                {
                    firstIndex = selectionDBIndex;
                    lastIndex = selectionDBIndex;
                }

                for (int i = firstIndex; i <= lastIndex; i++)
                {
                    // At most one matching entry per DB is removed, so duplicates in a DB would
                    // leave copies behind.
                    Feature tempFeat = selectionDBs[i].FirstOrDefault(temp => temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture));
                    if (tempFeat != null)
                    {
                        selectionDBs[i].Remove(tempFeat);
                        results.Add(tempFeat);
                    }
                }
            }

            return results;
        }
        #endregion Public Members
    }
}

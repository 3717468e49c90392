/*
 * Keeps a packaging project made of a product manifest and a package manifest, saved as .manifest
 * and .rpkspec files next to a .rpkproj file that lists them. A project starts blank through
 * CreateNewProject, loads through Open, or is built by CreateFromExisting from an existing option
 * folder. That import reads relkey.opt, version.xml or Relkey.txt, scans every file into one
 * payload, saves, and reopens the project from disk. Save copies product fields into the package
 * metadata before writing. BuildAndPublishPackage refreshes a version.xml, writes the .rpk and an
 * .rmf manifest, and writes a virtual license when signing. The RW7 flag on the shared ViewService
 * picks between semantic-version names and System.Version names throughout, and three static flags
 * record what kind of import last ran.
 */
using AddOptConverterLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Observable so that bound views refresh when either manifest object is replaced through its
    /// property. Changes to fields inside a manifest raise nothing from this class.
    /// </summary>
    public class ProjectModel : ObservableObject
    {
        /// <summary>
        /// Extension of the list file written by SaveProject. The two data files share its base
        /// name and use .rpkspec and .manifest instead.
        /// </summary>
        private const string ProjectFileNameExtension = ".rpkproj";
        /// <summary>
        /// Backing field that code inside the class often writes directly, for example in the
        /// create constructor. A direct write skips the change notification that the property
        /// setter raises.
        /// </summary>
        private ProductManifest productManifest;
        private Manifest packageManifest;
        public ProductManifest ProductManifest
        {
            get { return productManifest; }
            set
            {
                productManifest = value;
                RaisePropertyChanged("ProductManifest");
            }
        }
        public Manifest PackageManifest
        {
            get { return packageManifest; }
            set
            {
                packageManifest = value;
                RaisePropertyChanged("PackageManifest");
            }
        }

        /// <summary>
        /// These flags are static, so every ProjectModel shares them and they keep their values
        /// between imports. CreateFromExisting sets them, a new blank project clears them, and the
        /// Is5X methods report them. Open leaves them as they were.
        /// </summary>
        private static bool is5XSimpleAddin = false;
        /// <summary>
        /// Set when no converter could be made, that is when syskey\relkey.opt or the syskey folder
        /// is missing. It is also set when Relkey.txt, not version.xml, supplied the product name.
        /// </summary>
        private static bool is5XPartialAddin = false;
        /// <summary>
        /// Set when the import produced a filled product manifest, either through the relkey
        /// converter or from version.xml when no relkey was usable.
        /// </summary>
        private static bool is5XFullAddin = false;

        //Project Name
        public string ProjectName { get; set; }
        //ProjectFile Name - without directory related path
        public string ProjectFileName { get; set; }
        //ProjectContent folder Name (i.e, where the project is located) - with directory related path
        public string ProjectFolderPath { get; set; }


        private bool isExistingAddtionalOptionConversion = false;
        public bool IsExistingAdditionalOptionConversion
        {
            get { return this.isExistingAddtionalOptionConversion; }
            set { this.isExistingAddtionalOptionConversion = value; }
        }
        public string OutputPath { get; set; }
        /// <summary>
        /// Set by BuildAndPublishPackage to the full path of the .rmf product manifest it writes.
        /// </summary>
        public string ManifestFileName { get; set; }
        /// <summary>
        /// Set by BuildAndPublishPackage to the full path of the .rpk written inside the package
        /// folder under the output folder.
        /// </summary>
        public string RPKFileName { get; set; }
        public ProjectModel()
        {
        }


        /// <summary>
        /// Splits the given path into file name, base name and folder. With create it seeds default
        /// manifests; otherwise it checks that the folder and file exist and loads whichever data
        /// files sit beside them. Example: "C:\p\Arm.rpkproj" gives ProjectFileName "Arm.rpkproj",
        /// ProjectName "Arm" and ProjectFolderPath "C:\p".
        /// </summary>
        private ProjectModel(string projectFileName, bool create)
            : this()
        {
            ProjectFileName = Path.GetFileName(projectFileName);
            ProjectName = Path.GetFileNameWithoutExtension(projectFileName);
            ProjectFolderPath = Path.GetDirectoryName(projectFileName);

            // When opening, the folder must exist, tried first as given and then combined with the
            // current directory. If neither exists, DirectoryNotFoundException stops construction
            // before any file is read.
            if (!create)
            {
                if (!Directory.Exists(ProjectFolderPath))
                {
                    ProjectFolderPath = Path.Combine(Environment.CurrentDirectory, ProjectFolderPath);

                    if (!Directory.Exists(ProjectFolderPath))
                    {
                        throw new DirectoryNotFoundException(string.Format("Directory {0} is not found.", ProjectFolderPath));
                    }
                }
            }

            // Opening also requires the .rpkproj file itself, but only its existence is checked.
            // The data files are found by ProjectName, not by reading the lines inside the
            // .rpkproj.
            if (!create)
            {
                if (!File.Exists(Path.Combine(ProjectFolderPath, ProjectFileName)))
                {
                    throw new FileNotFoundException(string.Format("File not found {0}.", Path.Combine(ProjectFolderPath, ProjectFileName)));
                }
            }


            // A new project gets a product manifest with fixed default identity, name, publisher,
            // URL and one System category, plus an empty package manifest.
            if (create)
            {
                productManifest = new ProductManifest();
                productManifest.Product = new ProductManifestProduct();
                productManifest.Product.Identity = "open.yourcompany.yourproduct";
                productManifest.Product.Name = "YourProductName";

                //RW7
                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    //RW7
                    productManifest.ProductManifestVersion = new System.Version("2.0").ToString(2);
                    // The RW7 form carries its version only as strings, so the System.Version
                    // field is cleared. ProductManifestVersion becomes "2.0", and InstallPath
                    // joins name and version, giving "YourProductName_1.0.0".
                    productManifest.Product.Version = null;
                    productManifest.Product.VersionFormatted = "1.0.0";
                    productManifest.Product.VersionName = "1.0.0";
                    productManifest.Product.InstallPath = productManifest.Product.Name + "_1.0.0";
                }
                else
                {
                    //Previous versions
                    productManifest.Product.Version = new System.Version("1.0");
                    // Non-RW7 projects keep a System.Version of 1.0 with a matching VersionName.
                    // Neither ProductManifestVersion nor InstallPath is set on this path.
                    productManifest.Product.VersionName = "1.0";
                }

                productManifest.Product.CreationDate = System.DateTime.Now;
                productManifest.Product.Publisher = "company name";
                productManifest.Product.CompanyUrl = "company url";
                productManifest.Product.Copyright = "Copyright " + System.DateTime.Now.Year.ToString() + " " + productManifest.Product.Publisher + ". All rights reserved.";
                productManifest.Product.Description = productManifest.Product.Name + " AddIn";
                productManifest.Product.Type = ProductManifestProductType.AddIn;
                productManifest.Product.ProductDependecies = null;

                // Categories is used without being assigned here, so this relies on the
                // ProductManifest constructor having created the list.
                productManifest.Categories.Add(new ProductManifestCategory("Your Category", ProductManifestCategoryType.System));

                productManifest.Rules = new ProductManifestRules();

                //Add package/Update Manifest
                PackageManifest = new Manifest();
                // Clearing the static flags here means every blank project starts with no import
                // kind recorded. This includes the project that CreateFromExisting builds as its
                // first step.
                is5XSimpleAddin = false;
                is5XPartialAddin = false;
                is5XFullAddin = false;
            }
            else
            {
                // Each data file is loaded only if present. A folder that holds just the .rpkproj
                // therefore opens with null manifests.
                if (File.Exists(Path.Combine(ProjectFolderPath, ProjectName + ".manifest")))
                {
                    // Assigning through the property raises PropertyChanged. The loaded manifest
                    // then decides the app-wide RW7 flag: a ProductManifestVersion of "2.0" turns
                    // it on, and any other or missing value turns it off. Opening a project
                    // therefore switches the mode for the whole application.
                    ProductManifest = ProductManifest.ReadFrom(Path.Combine(ProjectFolderPath, ProjectName + ".manifest"));

                    //RW7
                    if (this.productManifest.ProductManifestVersion != null && this.productManifest.ProductManifestVersion == new System.Version("2.0").ToString(2))
                        ViewService.Instance().IsRobotWare7Addin = true;
                    else
                        ViewService.Instance().IsRobotWare7Addin = false;
                }

                if (File.Exists(Path.Combine(ProjectFolderPath, ProjectName + ".rpkspec")))
                {
                    // The spec stores payload sources that are made absolute against the project
                    // folder here. Later path comparisons, such as the version.xml check in
                    // LoadVersionFile, then see full paths.
                    PackageManifest = Manifest.ReadSpecificationFrom(Path.Combine(ProjectFolderPath, ProjectName + ".rpkspec"));

                    foreach (var payload in packageManifest.Payloads)
                    {
                        foreach (var file in payload.Files)
                            file.Source = Packaging.Utils.MakeAbsolute(ProjectFolderPath, file.Source);
                    }
                }
            }
        }

        /// <summary>
        /// Builds only the in-memory defaults for a new project. Nothing reaches disk until Save is
        /// called.
        /// </summary>
        public static ProjectModel CreateNewProject(string projectFileName)
        {
            return new ProjectModel(projectFileName, true);
        }

        /// <summary>
        /// Throws if the folder or the .rpkproj file is missing. Sets the RW7 flag from the loaded
        /// manifest, when one exists.
        /// </summary>
        public static ProjectModel Open(string projectFileName)
        {
            return new ProjectModel(projectFileName, false);
        }


        /// <summary>
        /// Imports an existing option folder and decides its kind from what it contains.
        /// syskey\relkey.opt goes through RelkeyConverter; otherwise version.xml or Relkey.txt
        /// supply the name and possibly the version. With none of these, the user sees an error and
        /// null is returned. Every file under sourcePath becomes one payload named by the product
        /// identity, and the project is saved and reopened so the returned model reflects what is
        /// on disk.
        /// </summary>
        public static ProjectModel CreateFromExisting(string projectFilename, string sourcePath)
        {
            // Created with create set to true, so it starts from the defaults and clears the
            // static flags before this import sets them.
            var projectModel = new ProjectModel(projectFilename, true);

            Relkey relkey;
            try
            {
                // relkey.opt is looked for only at sourcePath\syskey\relkey.opt.
                var relkeyFile = Path.Combine(sourcePath, "syskey", "relkey.opt");
                if (File.Exists(relkeyFile))
                    relkey = Relkey.ReadFrom(relkeyFile);
                else
                {
                    //This else part is used when the imported additional option is a simple addin (i.e, no syskey folder). Settings into relkey for the first time
                    relkey = null;
                    // No relkey.opt was found, so the source is treated as a simple add-in, and no
                    // converter is made below.
                    is5XSimpleAddin = true;
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            RelkeyConverter relkeyConverter;
            // A converter needs both a parsed relkey and the syskey folder it came from.
            if (relkey != null && Directory.Exists(Path.Combine(sourcePath, "syskey")))
            {
                relkeyConverter = new RelkeyConverter(relkey, Path.Combine(sourcePath, "syskey"));
            }
            else
            {
                relkeyConverter = null;
                // No syskey folder or no relkey.opt was found, so the source is marked partial. A
                // simple add-in sets both this flag and the one above.
                is5XPartialAddin = true;
            }


            ProductManifest productManifest;

            // A non-null relkey here already implies a converter, so this branch is the relkey
            // import.
            if (relkey != null && relkeyConverter != null)
            {
                productManifest = relkeyConverter.Convert();
                if (productManifest != null)
                {
                    productManifest.Product.Identity = "open.yourcompany.product";
                    productManifest.Product.Version = new System.Version("1.0");
                    productManifest.Product.VersionName = "1.0";
                    productManifest.Product.CreationDate = System.DateTime.Now;
                    productManifest.Product.Publisher = "company name";
                    productManifest.Product.CompanyUrl = "company url";
                    productManifest.Product.Copyright = "Copyright " + System.DateTime.Now.Year.ToString() + " " + productManifest.Product.Publisher + ". All rights reserved.";
                    productManifest.Product.ProductDependecies = null;

                    // The converter's manifest may have no Rules, so an empty set is supplied.
                    if (productManifest.Rules == null)
                    {
                        productManifest.Rules = new ProductManifestRules();
                    }

                    string fileVersionPath = Path.Combine(sourcePath, "version.xml");
                    if (File.Exists(fileVersionPath))
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc.Load(fileVersionPath);
                        // Title is required in this branch. Major, Minor, Build and Revision are
                        // each optional and are joined with dots in that order.
                        productManifest.Product.Name = xmlDoc.SelectSingleNode("/Version/Title").InnerText;
                        string version = string.Empty;
                        if (xmlDoc.SelectSingleNode("/Version/Major") != null)
                        {
                            version += xmlDoc.SelectSingleNode("/Version/Major").InnerText;
                        }
                        if (xmlDoc.SelectSingleNode("/Version/Minor") != null)
                        {
                            version += "." + xmlDoc.SelectSingleNode("/Version/Minor").InnerText;
                        }
                        if (xmlDoc.SelectSingleNode("/Version/Build") != null)
                        {
                            version += "." + xmlDoc.SelectSingleNode("/Version/Build").InnerText;
                        }
                        if (xmlDoc.SelectSingleNode("/Version/Revision") != null)
                        {
                            version += "." + xmlDoc.SelectSingleNode("/Version/Revision").InnerText;
                        }

                        productManifest.Product.Version = new System.Version(version);
                        if (xmlDoc.SelectSingleNode("/Version/Description") != null)
                        {
                            productManifest.Product.Description = xmlDoc.SelectSingleNode("/Version/Description").InnerText;
                        }
                        // Identity is the title in lower case, so Title "MyOption" gives identity
                        // "myoption". Publisher and URL are set to fixed unknown values.
                        productManifest.Product.Identity = productManifest.Product.Name.ToLower();
                        productManifest.Product.Publisher = "unknown publisher";
                        productManifest.Product.CompanyUrl = "unknown";
                        productManifest.Product.Type = ProductManifestProductType.AddIn;
                    }
                    else
                    {
                        // Without version.xml, the first line of Relkey.txt that starts with
                        // "title" names the product. The version stays the 1.0 default set above.
                        string fileVersionPathAlternate = Path.Combine(sourcePath, "Relkey.txt");
                        if (File.Exists(fileVersionPathAlternate))
                        {
                            using (var fileStream = new FileStream(fileVersionPathAlternate, FileMode.Open, FileAccess.Read))
                            using (var streamReader = new StreamReader(fileStream))
                            {
                                string rawLine;
                                while ((rawLine = streamReader.ReadLine()) != null)
                                {
                                    string line = rawLine.Trim();
                                    if (line.StartsWith("title"))
                                    {
                                        // TrimStart removes leading characters taken from the set
                                        // t, i, l, e, and the rest is then trimmed. For example,
                                        // "title  Gripper" yields "Gripper".
                                        productManifest.Product.Name = line.TrimStart("title".ToCharArray()).ToString().Trim();
                                        productManifest.Product.Identity = productManifest.Product.Name.ToLower();
                                        productManifest.Product.Publisher = "unknown publisher";
                                        productManifest.Product.CompanyUrl = "unknown";
                                        productManifest.Product.Description = productManifest.Product.Name + " AddIn";
                                        productManifest.Product.Type = ProductManifestProductType.AddIn;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
                // The import is marked full whenever the relkey branch ran, whichever of
                // version.xml or Relkey.txt was found.
                is5XFullAddin = true;
            }
            else
            {
                // With no converter, the same defaults as the relkey branch are applied, on a
                // fresh manifest.
                productManifest = new ProductManifest();
                productManifest.Product = new ProductManifestProduct();
                productManifest.Product.Identity = "open.yourcompany.product";
                productManifest.Product.Version = new System.Version("1.0");
                productManifest.Product.VersionName = "1.0";
                productManifest.Product.CreationDate = System.DateTime.Now;
                productManifest.Product.Publisher = "company name";
                productManifest.Product.CompanyUrl = "company url";
                productManifest.Product.Copyright = "Copyright " + System.DateTime.Now.Year.ToString() + " " + productManifest.Product.Publisher + ". All rights reserved.";
                productManifest.Product.ProductDependecies = null;

                if (productManifest.Rules == null)
                {
                    productManifest.Rules = new ProductManifestRules();
                }

                // Reaching this branch means no converter was made, and that set is5XPartialAddin
                // above. So this block runs for every import without a relkey.
                if (is5XSimpleAddin || is5XPartialAddin)
                {
                    char[] separator = { '\\' };
                    // The fallback name is the last backslash-separated part of the saved
                    // LatestAddOptPath setting, so "C:\opts\MyOption" gives "MyOption". It is kept
                    // only when Relkey.txt exists but has no title line; otherwise it is renamed
                    // below or the import is refused.
                    string[] strList = Properties.Settings.Default.LatestAddOptPath.Split(separator);
                    productManifest.Product.Name = strList[strList.Length - 1];

                    string fileVersionPath = Path.Combine(sourcePath, "version.xml");
                    if (File.Exists(fileVersionPath))
                    {
                        XmlDocument xmlExsistingVersionDoc = new XmlDocument();
                        xmlExsistingVersionDoc.Load(fileVersionPath);
                        // Unlike the relkey branch, Title, Major, Minor, Build, Revision and
                        // Description are all read here without a null check. version.xml must
                        // therefore contain every one of them.
                        productManifest.Product.Name = xmlExsistingVersionDoc.SelectSingleNode("/Version/Title").InnerText;
                        string verVersion = string.Empty;
                        verVersion += xmlExsistingVersionDoc.SelectSingleNode("/Version/Major").InnerText;
                        verVersion += "." + xmlExsistingVersionDoc.SelectSingleNode("/Version/Minor").InnerText;
                        verVersion += "." + xmlExsistingVersionDoc.SelectSingleNode("/Version/Build").InnerText;
                        verVersion += "." + xmlExsistingVersionDoc.SelectSingleNode("/Version/Revision").InnerText;
                        productManifest.Product.Version = new System.Version(verVersion);
                        productManifest.Product.Description = xmlExsistingVersionDoc.SelectSingleNode("/Version/Description").InnerText + " AddIn";
                        productManifest.Product.Identity = productManifest.Product.Name.ToLower();
                        productManifest.Product.Publisher = "unknown publisher";
                        productManifest.Product.CompanyUrl = "unknown";
                        productManifest.Product.Description = productManifest.Product.Name + " AddIn";
                        productManifest.Product.Type = ProductManifestProductType.AddIn;

                        // One licensed, default-selected feature is added, plus a category and
                        // group that reference it by the lower-cased name. Example: name "Gripper"
                        // gives feature id "gripper", category "GripperCategory" and group
                        // "GripperGroup".
                        ProductManifestFeature feature = new ProductManifestFeature();
                        feature.DisplayName = xmlExsistingVersionDoc.SelectSingleNode("/Version/Title").InnerText;
                        feature.Identity = xmlExsistingVersionDoc.SelectSingleNode("/Version/Title").InnerText.ToLower();
                        feature.IsDefaultSelected = true;
                        feature.IsInternal = false;
                        feature.IsSelectionLocked = false;
                        feature.RequiresLicense = true;
                        productManifest.Features.Add(feature);
                        ProductManifestCategory cat = new ProductManifestCategory(productManifest.Product.Name + "Category", ProductManifestCategoryType.System);
                        ProductManifestGroup featureGroup1 = new ProductManifestGroup(productManifest.Product.Name + "Group");
                        featureGroup1.Features.Add(new ProductManifestFeatureReferenceWithSubGroup(productManifest.Product.Name.ToLower()));
                        cat.Groups.Add(featureGroup1);
                        productManifest.Categories.Add(cat);

                        // A version.xml promotes the import to full even without a relkey. The
                        // partial flag set earlier stays on as well.
                        is5XFullAddin = true;
                    }
                    else
                    {
                        string fileVersionPathAlternate = Path.Combine(sourcePath, "Relkey.txt");
                        if (File.Exists(fileVersionPathAlternate))
                        {
                            using (var fileStream = new FileStream(fileVersionPathAlternate, FileMode.Open, FileAccess.Read))
                            using (var streamReader = new StreamReader(fileStream))
                            {
                                string rawLine;
                                while ((rawLine = streamReader.ReadLine()) != null)
                                {
                                    string line = rawLine.Trim();
                                    if (line.StartsWith("title"))
                                    {
                                        // Same title parsing as in the relkey branch. Here the
                                        // product also gets one feature, category and group built
                                        // the same way as in the version.xml case.
                                        productManifest.Product.Name = line.TrimStart("title".ToCharArray()).ToString().Trim();
                                        productManifest.Product.Identity = productManifest.Product.Name.ToLower();
                                        productManifest.Product.Publisher = "unknown publisher";
                                        productManifest.Product.CompanyUrl = "unknown";
                                        productManifest.Product.Description = productManifest.Product.Name + " AddIn";
                                        productManifest.Product.Type = ProductManifestProductType.AddIn;

                                        ProductManifestFeature feature = new ProductManifestFeature();
                                        feature.DisplayName = productManifest.Product.Name;
                                        feature.Identity = productManifest.Product.Name.ToLower();
                                        feature.IsDefaultSelected = true;
                                        feature.IsInternal = false;
                                        feature.IsSelectionLocked = false;
                                        feature.RequiresLicense = true;
                                        productManifest.Features.Add(feature);
                                        ProductManifestCategory cat = new ProductManifestCategory(productManifest.Product.Name + "Category", ProductManifestCategoryType.System);
                                        ProductManifestGroup featureGroup1 = new ProductManifestGroup(productManifest.Product.Name + "Group");
                                        featureGroup1.Features.Add(new ProductManifestFeatureReferenceWithSubGroup(productManifest.Product.Name.ToLower()));
                                        cat.Groups.Add(featureGroup1);
                                        productManifest.Categories.Add(cat);
                                        break;
                                    }
                                }
                            }
                            // Relkey.txt alone marks the import partial and not full, even when
                            // the file had no title line.
                            is5XPartialAddin = true;
                            is5XFullAddin = false;
                        }
                        else if (relkey == null && relkeyConverter == null)
                        {
                            // With neither file and no relkey, the import is refused: all flags
                            // are cleared and null goes back to the caller. The project object
                            // built at the start was never saved, so nothing was written.
                            ViewService.Instance().ErrorMessageDialog("Unable to process existing additional option. Insufficient release key information from given exisiting addition option folder. Existing additional option folder is browsed/set by user under \"where are the files?\" section during start of the project.");
                            is5XSimpleAddin = false;
                            is5XPartialAddin = false;
                            is5XFullAddin = false;
                            return null;
                        }
                    }
                }
            }

            // The scanner collects every file under sourcePath, whatever kind of import was chosen
            // above.
            FileScanner fileScanner = new FileScanner();
            fileScanner.Scan(sourcePath);

            // One payload named by the product identity holds every scanned file.
            ManifestPayload payload = new ManifestPayload(productManifest.Product.Identity);

            // Each scanned entry is combined with sourcePath to form the source path, and is kept
            // as given for the name inside the package.
            foreach (string file in fileScanner.Files)
                payload.AddFile(Path.Combine(sourcePath, file), file);

            // The payload goes into the empty package manifest that the create constructor made.
            projectModel.PackageManifest.AddPayload(payload);
            projectModel.ProductManifest = productManifest;

            // Saving writes the .rpkspec, the .manifest and the .rpkproj. Open then reloads from
            // disk, making payload sources absolute and setting the RW7 flag from the saved
            // manifest. If the save failed and no .rpkproj exists, Open throws
            // FileNotFoundException.
            projectModel.SaveProject();
            projectModel = Open(projectFilename);
            return projectModel;
        }


        /// <summary>
        /// Writes both data files, then the .rpkproj that lists their relative names, and clears
        /// the global dirty flag. If a data file fails, it shows an error and returns false; the
        /// .rpkproj is then not touched and the dirty flag stays set.
        /// </summary>
        private bool SaveProject()
        {
            try
            {
                // The spec is written before the manifest. If the manifest write throws, the spec
                // on disk may already be updated.
                packageManifest.SaveAsSpecification(Path.Combine(ProjectFolderPath, ProjectName) + ".rpkspec");
                productManifest.Save(Path.Combine(ProjectFolderPath, ProjectName) + ".manifest");
            }
            // This is to handle scenario like this - read only folders, not having permissions to write in to the folder
            catch (Exception e)
            {
                ViewService.Instance().ErrorMessageDialog("Failed to copy all the files, project might have been corrupted. Error details are: \n" + e.Message);
                return false;
            }

            // Example: ProjectName "Arm" writes the lines ".\Arm.rpkspec" and ".\Arm.manifest".
            // Open does not read these lines and relies on ProjectName instead.
            using (var fileStream = File.OpenWrite(Path.Combine(ProjectFolderPath, ProjectName) + ProjectFileNameExtension))
            {
                var streamWriter = new StreamWriter(fileStream);
                streamWriter.WriteLine(Path.Combine(".", ProjectName) + ".rpkspec");
                streamWriter.WriteLine(Path.Combine(".", ProjectName) + ".manifest");
                streamWriter.Flush();
            }
            // Cleared only after both data files and the list file were written.
            IsDirtyTracker.Instance.IsDirty = false;
            return true;
        }

        /// <summary>
        /// Makes sure the project folder exists and stamps a new creation date. It then copies
        /// identity, version, formatted version, publisher, URL and description from the product
        /// manifest into the package metadata and writes everything through SaveProject.
        /// ProductManifest must not be null here.
        /// </summary>
        public bool Save()
        {

            Packaging.Utils.EnsureFolderStructure(ProjectFolderPath);

            // A project opened without an .rpkspec gets an empty package manifest here, so that
            // its metadata can be filled.
            if (packageManifest == null)
                packageManifest = new Manifest();

            productManifest.Product.Name = ProductManifest.Product.Name;
            // CreationDate is refreshed on every save, not kept from project creation.
            productManifest.Product.CreationDate = System.DateTime.Now;

            packageManifest.Metadata.Identity = ProductManifest.Product.Identity;
            packageManifest.Metadata.Version = ProductManifest.Product.Version;
            packageManifest.Metadata.VersionFormatted = ProductManifest.Product.VersionFormatted;
            packageManifest.Metadata.Publisher = ProductManifest.Product.Publisher;
            packageManifest.Metadata.CompanyUrl = ProductManifest.Product.CompanyUrl;
            packageManifest.Metadata.Description = ProductManifest.Product.Description;

            return SaveProject();
        }

        /// <summary>
        /// Clears only the read-only bit and leaves the other attributes as they are, so
        /// ReadOnly|Archive becomes Archive. This lets LoadVersionFile save over the file
        /// afterwards.
        /// </summary>
        private void ChangeReadOnlyFileAttributes(string filePath)
        {
            string versionFilePath = filePath;
            FileAttributes attributes = File.GetAttributes(versionFilePath);
            // Check if file is marked as readonly and change it to normal
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                File.SetAttributes(versionFilePath, attributes & ~FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Sets new project properties
        /// </summary>
        public void UpdateProjectData(string newProjectLocation, string newProjectName)
        {
            // Changes only the in-memory folder and name; nothing is moved or saved. The next Save
            // writes every file under the new folder and name, while ProjectFileName keeps its old
            // value.
            this.ProjectFolderPath = newProjectLocation;
            this.ProjectName = newProjectName;
        }

        /// <summary>
        /// Refreshes version.xml into the payload and writes the .rpk under
        /// outputFolder\&lt;name&gt;_&lt;version&gt;. It then saves an .rmf product manifest that
        /// lists the .rpk, signed when useSigning is set, and writes a virtual license when a
        /// licensing certificate is also given. Returns the folder name used; a non-RW7 project
        /// with name "Arm" and VersionFormatted "1.2.0" gives "Arm_1.2.0".
        /// </summary>
        public string BuildAndPublishPackage(string outputFolder, X509Certificate2 publisherCert, X509Certificate2 licensingCert, string timestampServerURL, bool useSigning)
        {
            // The package carries the product's Version and the current time as its publish date.
            packageManifest.Metadata.Version = ProductManifest.Product.Version;
            packageManifest.Metadata.PublishDate = System.DateTime.Now;

            List<string> rpkFileList = null;

            string packageNameOnDisk;

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                // On RW7, VersionFormatted is parsed as a semantic version and rebuilt from major,
                // minor, patch and pre-release with empty metadata before it is printed. The same
                // rebuild is repeated wherever a name is formed below.
                DRAVEVIO.Robotics.RIM.SemanticVersion v = DRAVEVIO.Robotics.RIM.SemanticVersion.Parse(this.ProductManifest.Product.VersionFormatted);
                DRAVEVIO.Robotics.RIM.SemanticVersion test = new DRAVEVIO.Robotics.RIM.SemanticVersion(v.Major,
                                                                                             v.Minor,
                                                                                             v.Patch,
                                                                                             v.PreRelease,
                                                                                             ""); //Metadata

                packageNameOnDisk = ProductManifest.Product.Name + "_" + test.ToString();
            }
            else
            {
                // Non-RW7 projects use VersionFormatted as it is for the folder name.
                packageNameOnDisk = ProductManifest.Product.Name + "_" + ProductManifest.Product.VersionFormatted;
            }

            // Must run before RobotPackage.Create, so that the rewritten version.xml and any
            // payload entry just added go into the package.
            LoadVersionFile();
            ProductManifest.Product.CreationDate = System.DateTime.Now;

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion v = DRAVEVIO.Robotics.RIM.SemanticVersion.Parse(this.ProductManifest.Product.VersionFormatted);
                DRAVEVIO.Robotics.RIM.SemanticVersion test = new DRAVEVIO.Robotics.RIM.SemanticVersion(v.Major,
                                                                                             v.Minor,
                                                                                             v.Patch,
                                                                                             v.PreRelease,
                                                                                             ""); //Metadata

                string versionFormat = ProductManifest.Product.Name + "_" + test.ToString();
                // Every run of characters other than letters, digits, dot, underscore and hyphen
                // becomes one underscore. For example, "My  Arm_1.0.0" becomes "My_Arm_1.0.0".
                versionFormat = Regex.Replace(versionFormat, @"[^0-9a-zA-Z._-]+", "_");

                // Stored on the product manifest, which reaches disk in the .rmf save further
                // down.
                productManifest.Product.InstallPath = versionFormat;


                // The package metadata also gets the raw VersionFormatted string, not the rebuilt
                // one.
                packageManifest.Metadata.PackageSemanticVersion = ProductManifest.Product.VersionFormatted;
            }

            // The package object is disposed when this block ends, after the .rpk has been
            // written.
            using (RobotPackage rpk = RobotPackage.Create(packageManifest))
            {
                //The following line is used to create build directories inside the creator to copy outputs
                Packaging.Utils.EnsureFolderStructure(Path.Combine(outputFolder, packageNameOnDisk));

                //RW7
                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    DRAVEVIO.Robotics.RIM.SemanticVersion v = DRAVEVIO.Robotics.RIM.SemanticVersion.Parse(this.ProductManifest.Product.VersionFormatted);
                    DRAVEVIO.Robotics.RIM.SemanticVersion test = new DRAVEVIO.Robotics.RIM.SemanticVersion(v.Major,
                                                                                                 v.Minor,
                                                                                                 v.Patch,
                                                                                                 v.PreRelease,
                                                                                                 ""); //Metadata

                    // RW7 file name: package metadata identity, an underscore, the rebuilt
                    // semantic version and ".rpk", placed inside the package folder.
                    RPKFileName = Path.Combine(Path.Combine(outputFolder, packageNameOnDisk), packageManifest.Metadata.Identity + "_" + test.ToString() + ".rpk");
                }
                else
                {
                    // Non-RW7 projects format the package metadata Version through
                    // FormatVersionString.
                    RPKFileName = Path.Combine(Path.Combine(outputFolder, packageNameOnDisk), packageManifest.Metadata.Identity + "_" + packageManifest.Metadata.Version.FormatVersionString() + ".rpk");
                }

                // A single-entry list, so the .rmf below references exactly this one .rpk.
                rpkFileList = new List<string>();

                rpkFileList.Add(RPKFileName);
                try
                {
                    rpk.WriteToFile(RPKFileName, true);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }

            }

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion v = DRAVEVIO.Robotics.RIM.SemanticVersion.Parse(this.ProductManifest.Product.VersionFormatted);
                DRAVEVIO.Robotics.RIM.SemanticVersion test = new DRAVEVIO.Robotics.RIM.SemanticVersion(v.Major,
                                                                                             v.Minor,
                                                                                             v.Patch,
                                                                                             v.PreRelease,
                                                                                             ""); //Metadata

                // The .rmf sits next to the .rpk and is named from the product identity, not from
                // the package metadata identity. Save copies the product identity into the
                // metadata, which keeps the two names aligned.
                ManifestFileName = Path.Combine(outputFolder, packageNameOnDisk, ProductManifest.Product.Identity) + "_" + test.ToString() + ".rmf";
            }
            else
            {
                ManifestFileName = Path.Combine(outputFolder, packageNameOnDisk, ProductManifest.Product.Identity) + "_" + ProductManifest.Product.Version.FormatVersionString() + ".rmf";
            }


            // When useSigning is set, both certificates are listed for counter-signing. A null or
            // empty URL leaves the timestamp server null.
            List<X509Certificate2> certificatesToCounterSign = new List<X509Certificate2>();
            //Check whether certificates are null or not - to call the ProductManifest.Save keeping with not null certificates / no certificates
            Uri timestampServer = null;
            if (useSigning == true)
            {
                certificatesToCounterSign.Add(publisherCert);
                certificatesToCounterSign.Add(licensingCert);
                if (string.IsNullOrEmpty(timestampServerURL) == false)
                    timestampServer = new Uri(timestampServerURL);
            }
            if (rpkFileList != null)
            {
                if (useSigning == true)
                    ProductManifest.Save(ManifestFileName, rpkFileList, certificatesToCounterSign, timestampServer);
                else
                    ProductManifest.Save(ManifestFileName, rpkFileList);
            }


            // The virtual license is signed with the licensing certificate, so it is skipped when
            // that certificate is null or signing is off.
            if (useSigning == true && licensingCert != null)
                CreateVirtualLicenseFile(outputFolder, licensingCert, timestampServer);

            return packageNameOnDisk;
        }


        /// <summary>
        /// Deletes a folder tree depth first. Files get Normal attributes so read-only ones can be
        /// deleted, subfolders recurse, and the now-empty folder is removed without recursion.
        /// Throws if target_dir does not exist.
        /// </summary>
        public void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }
            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Writes a signed license file into the same package folder that BuildAndPublishPackage
        /// created and returns its path. Non-RW7 projects with identity "myoption" get
        /// "virtual.myoption.rlf"; RW7 projects also add an underscore and the rebuilt version
        /// before ".rlf".
        /// </summary>
        private string CreateVirtualLicenseFile(string location, X509Certificate2 counterSignLicensingCertificate, Uri timestampServerUrl)
        {
            string packageNameOnDisk;
            string fileName;

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion v = DRAVEVIO.Robotics.RIM.SemanticVersion.Parse(this.ProductManifest.Product.VersionFormatted);
                DRAVEVIO.Robotics.RIM.SemanticVersion test = new DRAVEVIO.Robotics.RIM.SemanticVersion(v.Major,
                                                                                             v.Minor,
                                                                                             v.Patch,
                                                                                             v.PreRelease,
                                                                                             ""); //Metadata

                packageNameOnDisk = ProductManifest.Product.Name + "_" + test.ToString();
                fileName = Path.Combine(location, packageNameOnDisk, "virtual." + ProductManifest.Product.Identity + "_" + test.ToString() + ".rlf");
            }
            else
            {
                packageNameOnDisk = ProductManifest.Product.Name + "_" + ProductManifest.Product.VersionFormatted;
                fileName = Path.Combine(location, packageNameOnDisk, "virtual." + ProductManifest.Product.Identity + ".rlf");
            }

            // File.Create makes the file, or truncates an earlier one at the same path, and it is
            // closed at once before WriteLicense writes it.
            File.Create(fileName).Dispose();

            // Create a license file
            LicenseManager.LicenseInformation License = new LicenseManager.LicenseInformation();
            // we set the issuer to be the product vendor
            License.Issuer = ProductManifest.Product.Publisher;
            // we just set this to be today
            License.CreationDate = System.DateTime.Now.ToShortDateString();
            // The serial number is fixed marker text, not derived from the product.
            License.SerialNumber = "VIRTUAL_USE";

            // Create a product license
            LicenseManager.ProductLicense productLicense = new LicenseManager.ProductLicense();
            productLicense.ProductName = ProductManifest.Product.Name;
            productLicense.ProductVersion = ProductManifest.Product.VersionFormatted;
            productLicense.ProductId = ProductManifest.Product.Identity;
            // The feature pattern is the product identity followed by ".*", for example
            // "myoption.*".
            productLicense.Features.Add(new LicenseManager.ProductLicenseFeatureInfo(ProductManifest.Product.Identity + ".*", "Virtual Controller License"));
            License.Products.Add(productLicense);

            // Finally write the license file
            LicenseManager.LicenseWriter.WriteLicense(fileName, LicenseManager.LicenseFileCreationType.Sign, License, counterSignLicensingCertificate, timestampServerUrl);

            return fileName;
        }

        /// <summary>
        /// Rewrites &lt;project folder&gt;\&lt;ProjectName&gt;\version.xml from the product
        /// manifest, building a new one when the file is missing, is not well-formed or has no
        /// Version root. Other elements of an existing file are kept. Example for a non-RW7
        /// project: Version 1.2 gives Major 1, Minor 2, Build 0 and Revision 0, because unset Build
        /// and Revision are -1 and are clamped by Math.Max.
        /// </summary>
        private void LoadVersionFile()
        {
            string packageNameOnDisk = ProjectName;
            // The file lives in a subfolder named after the project, not in the project folder
            // itself.
            string fileVersionPath = Path.Combine(ProjectFolderPath, packageNameOnDisk, "version.xml");

            var xmlDoc = new XmlDocument();

            if (File.Exists(fileVersionPath))
            {
                // The read-only bit is cleared before loading, so that the Save at the end of the
                // method can overwrite the file.
                ChangeReadOnlyFileAttributes(fileVersionPath);

                try
                {
                    xmlDoc.Load(fileVersionPath);

                    // A well-formed file whose root is not Version is replaced entirely by a
                    // freshly built document.
                    if (xmlDoc.SelectSingleNode("Version") == null)
                        xmlDoc = CreateVersionXml();
                    else
                    {
                        // Each child is updated in place if present and otherwise appended at the
                        // end of Version. Existing order and extra elements such as Type therefore
                        // survive.
                        if (xmlDoc.SelectSingleNode("Version/Major") != null)
                        {
                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                // RW7 takes Major from VersionFormatted parsed as a semantic
                                // version. Non-RW7 projects take it from the System.Version.
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                xmlDoc.SelectSingleNode("Version/Major").InnerText = temporaryVersion.Major.ToString();
                            }
                            else
                                xmlDoc.SelectSingleNode("Version/Major").InnerText = this.ProductManifest.Product.Version.Major.ToString();
                        }
                        else
                        {
                            XmlNode elementMajor = xmlDoc.CreateElement("Major");

                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                elementMajor.InnerText = temporaryVersion.Major.ToString();
                            }
                            else
                                elementMajor.InnerText = this.ProductManifest.Product.Version.Major.ToString();

                            xmlDoc.SelectSingleNode("Version").AppendChild(elementMajor);
                        }

                        if (xmlDoc.SelectSingleNode("Version/Minor") != null)
                        {
                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                xmlDoc.SelectSingleNode("Version/Minor").InnerText = temporaryVersion.Minor.ToString();
                            }
                            else
                                xmlDoc.SelectSingleNode("Version/Minor").InnerText = this.ProductManifest.Product.Version.Minor.ToString();
                        }
                        else
                        {
                            XmlNode elementMinor = xmlDoc.CreateElement("Minor");

                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                elementMinor.InnerText = temporaryVersion.Minor.ToString();
                            }
                            else
                                elementMinor.InnerText = this.ProductManifest.Product.Version.Minor.ToString();

                            xmlDoc.SelectSingleNode("Version").AppendChild(elementMinor);
                        }

                        if (xmlDoc.SelectSingleNode("Version/Build") != null)
                        {
                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                // RW7 writes Build as 0 when the semantic version has none.
                                // Non-RW7 projects clamp Version.Build, which is -1 when unset, to
                                // 0.
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                if (temporaryVersion.Build == null)
                                    xmlDoc.SelectSingleNode("Version/Build").InnerText = "0";
                                else
                                    xmlDoc.SelectSingleNode("Version/Build").InnerText = temporaryVersion.Build.ToString();
                            }
                            else
                                xmlDoc.SelectSingleNode("Version/Build").InnerText = Math.Max(this.ProductManifest.Product.Version.Build, 0).ToString();
                        }
                        else
                        {
                            XmlNode elementBuild = xmlDoc.CreateElement("Build");

                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                if (temporaryVersion.Build == null)
                                    elementBuild.InnerText = "0";
                                else
                                    elementBuild.InnerText = temporaryVersion.Build.ToString();
                            }
                            else
                                elementBuild.InnerText = Math.Max(this.ProductManifest.Product.Version.Build, 0).ToString();

                            xmlDoc.SelectSingleNode("Version").AppendChild(elementBuild);
                        }

                        if (xmlDoc.SelectSingleNode("Version/Revision") != null)
                        {
                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                // On RW7, Revision carries the semantic Patch, so "1.2.3" gives
                                // Major 1, Minor 2 and Revision 3.
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                xmlDoc.SelectSingleNode("Version/Revision").InnerText = temporaryVersion.Patch.ToString();
                            }
                            else
                                xmlDoc.SelectSingleNode("Version/Revision").InnerText = Math.Max(this.ProductManifest.Product.Version.Revision, 0).ToString();
                        }
                        else
                        {
                            XmlNode elementRevision = xmlDoc.CreateElement("Revision");

                            //RW7
                            if (ViewService.Instance().IsRobotWare7Addin)
                            {
                                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                                elementRevision.InnerText = temporaryVersion.Patch.ToString();
                            }
                            else
                                elementRevision.InnerText = Math.Max(this.ProductManifest.Product.Version.Revision, 0).ToString();

                            xmlDoc.SelectSingleNode("Version").AppendChild(elementRevision);
                        }

                        // VersionName, Title and Description are copied straight from the product
                        // manifest, overwriting any earlier text.
                        if (xmlDoc.SelectSingleNode("Version/VersionName") != null)
                        {
                            xmlDoc.SelectSingleNode("Version/VersionName").InnerText = this.ProductManifest.Product.VersionName;
                        }
                        else
                        {
                            XmlNode elementVersionName = xmlDoc.CreateElement("VersionName");
                            elementVersionName.InnerText = this.ProductManifest.Product.VersionName;
                            xmlDoc.SelectSingleNode("Version").AppendChild(elementVersionName);
                        }

                        if (xmlDoc.SelectSingleNode("Version/Title") != null)
                        {
                            xmlDoc.SelectSingleNode("Version/Title").InnerText = this.ProductManifest.Product.Name;
                        }
                        else
                        {
                            XmlNode elementTitleName = xmlDoc.CreateElement("Title");
                            elementTitleName.InnerText = this.ProductManifest.Product.Name;
                            xmlDoc.SelectSingleNode("Version").AppendChild(elementTitleName);
                        }

                        if (xmlDoc.SelectSingleNode("Version/Description") != null)
                        {
                            xmlDoc.SelectSingleNode("Version/Description").InnerText = this.ProductManifest.Product.Description;
                        }
                        else
                        {
                            XmlNode elementDescriptionName = xmlDoc.CreateElement("Description");
                            elementDescriptionName.InnerText = this.ProductManifest.Product.Description;
                            xmlDoc.SelectSingleNode("Version").AppendChild(elementDescriptionName);
                        }

                        // Date is today's local date in yyyy-MM-dd form and is refreshed on every
                        // build.
                        if (xmlDoc.SelectSingleNode("Version/Date") != null)
                            xmlDoc.SelectSingleNode("Version/Date").InnerText = DateTime.Today.ToString("yyyy-MM-dd");
                        else
                        {
                            XmlNode elementDateName = xmlDoc.CreateElement("Date");
                            elementDateName.InnerText = DateTime.Today.ToString("yyyy-MM-dd");
                            xmlDoc.SelectSingleNode("Version").AppendChild(elementDateName);
                        }
                    }
                }

                catch (XmlException)
                {
                    // A version.xml that is not well-formed XML is rebuilt instead of failing the
                    // build. Other exceptions pass up to the caller.
                    xmlDoc = CreateVersionXml();
                }
            }
            else
            {
                xmlDoc = CreateVersionXml();
            }

            // The subfolder is created when missing, so that the Save below has a target.
            if (Directory.Exists(Path.Combine(ProjectFolderPath, packageNameOnDisk)) == false)
                Directory.CreateDirectory(Path.Combine(ProjectFolderPath, packageNameOnDisk));

            xmlDoc.Save(fileVersionPath);

            // Add the version.xml file to the manifest if not already added
            bool versionFileExists = false;
            // Uses an exact string comparison against the absolute path. This works because Open
            // made payload sources absolute.
            foreach (ManifestPayload payload in packageManifest.Payloads)
            {
                foreach (var file in payload.Files)
                {
                    if (file.Source == fileVersionPath)
                    {
                        versionFileExists = true;
                    }
                }
            }

            // The file is added only to the first payload. With no payloads at all, it is written
            // to disk but not packaged.
            if (!versionFileExists)
            {
                // RW7 places version.xml at the payload root. Non-RW7 projects place it under
                // <name>_<VersionFormatted>, for example "Arm_1.2\version.xml".
                foreach (var payload in packageManifest.Payloads)
                {
                    //RW7
                    if (ViewService.Instance().IsRobotWare7Addin)
                        payload.AddFile(fileVersionPath, "version.xml");
                    else
                        payload.AddFile(fileVersionPath, this.ProductManifest.Product.Name + "_" + this.ProductManifest.Product.VersionFormatted + "\\version.xml");

                    break;
                }
            }
        }

        /// <summary>
        /// Builds a fresh Version document holding Major, Minor, Build, Revision, VersionName,
        /// Title, Description, Date and a fixed Type of AdditionalOption. It uses the same RW7 and
        /// clamping rules as the in-place update in LoadVersionFile. Type is written only here, so
        /// an updated existing file keeps whatever Type it already had.
        /// </summary>
        private XmlDocument CreateVersionXml()
        {
            // Create new xml version document and create elements

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode nodeVersion = xmlDoc.CreateElement("Version");
            xmlDoc.AppendChild(nodeVersion);

            XmlNode elementMajor = xmlDoc.CreateElement("Major");

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                elementMajor.InnerText = temporaryVersion.Major.ToString();
            }
            else
                elementMajor.InnerText = this.ProductManifest.Product.Version.Major.ToString();

            nodeVersion.AppendChild(elementMajor);

            XmlNode elementMinor = xmlDoc.CreateElement("Minor");

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                elementMinor.InnerText = temporaryVersion.Minor.ToString();
            }
            else
                elementMinor.InnerText = this.ProductManifest.Product.Version.Minor.ToString();

            nodeVersion.AppendChild(elementMinor);

            XmlNode elementBuild = xmlDoc.CreateElement("Build");

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                if (temporaryVersion.Build == null)
                    elementBuild.InnerText = "0";
                else
                    elementBuild.InnerText = temporaryVersion.Build.ToString();
            }
            else
                elementBuild.InnerText = Math.Max(this.ProductManifest.Product.Version.Build, 0).ToString();



            nodeVersion.AppendChild(elementBuild);

            XmlNode elementRevision = xmlDoc.CreateElement("Revision");

            //RW7
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                DRAVEVIO.Robotics.RIM.SemanticVersion temporaryVersion = new DRAVEVIO.Robotics.RIM.SemanticVersion(this.ProductManifest.Product.VersionFormatted);
                elementRevision.InnerText = temporaryVersion.Patch.ToString();
            }
            else
                elementRevision.InnerText = Math.Max(this.ProductManifest.Product.Version.Revision, 0).ToString();

            nodeVersion.AppendChild(elementRevision);

            XmlNode elementVersionName = xmlDoc.CreateElement("VersionName");
            elementVersionName.InnerText = this.ProductManifest.Product.VersionName;
            nodeVersion.AppendChild(elementVersionName);

            XmlNode elementTitleName = xmlDoc.CreateElement("Title");
            elementTitleName.InnerText = this.ProductManifest.Product.Name;
            nodeVersion.AppendChild(elementTitleName);

            XmlNode elementDescriptionName = xmlDoc.CreateElement("Description");
            elementDescriptionName.InnerText = this.ProductManifest.Product.Description;
            nodeVersion.AppendChild(elementDescriptionName);

            XmlNode elementDateName = xmlDoc.CreateElement("Date");
            elementDateName.InnerText = DateTime.Today.ToString("yyyy-MM-dd");
            nodeVersion.AppendChild(elementDateName);

            XmlNode elementTypeName = xmlDoc.CreateElement("Type");
            elementTypeName.InnerText = "AdditionalOption";
            nodeVersion.AppendChild(elementTypeName);

            return xmlDoc;
        }

        /// <summary>
        /// These read the shared static flags, so they describe the most recent import or new
        /// project in the process, not necessarily this instance.
        /// </summary>
        public bool Is5XSimpleAddin() { return is5XSimpleAddin; }
        public bool Is5XPartialAddin() { return is5XPartialAddin; }
        public bool Is5XFullAddin() { return is5XFullAddin; }
    }
}

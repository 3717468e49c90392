/*
 * Coordinates the view models of one add-in packaging project around a shared ProjectModel:
 * product manifest, resources and certificates. It fills the resource tree from the package
 * manifest's payload files, and turns that tree back into a single manifest payload on save and on
 * build. Loading runs in this order: the constructor handles the command-line version switches,
 * then UpdatePayloadWithNewSource, then certificate defaults for a new project, then the
 * certificate lines of the .rpkproj file are read or written. Saving validates, rebuilds the
 * payload with sources relative to the project folder, saves the model and then rewrites the
 * certificate lines of the project file. Building does the same payload work, makes sources
 * absolute for the packager and puts them back to relative in a finally block. Dirty state is
 * shared through the IsDirtyTracker singleton, and ViewService flags for console mode and the
 * IsRobotWare7Addin mode change how destination paths are rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RWAddinCreator.Properties;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// ProjectViewModel is the main class that hosts and manages ViewModels for all the input UIs that an RWApp project includes.
    /// </summary>
    public class ProjectViewModel : ObservableObject
    {
        /// <summary>
        /// The viewmodel class that hosts the product manifest properties viewmodel along with associated logic
        /// </summary>
        private ProductManifestViewModel productManifestViewModel;

        /// <summary>
        /// The viewmodel class that hosts the resources addition and packaging viewmodel
        /// </summary>
        private ResourcesViewModel resourceViewModel;

        /// <summary>
        /// The viewmodel class that hosts the certificate(s) files viewmodel
        /// </summary>
        private CertificateViewModel certificateViewModel;

        /// <summary>
        /// The data model class that hosts all the project related data
        /// </summary>
        private ProjectModel projectModel;

        /// <summary>
        /// Set in UpdatePayloadWithNewSource when the project's resource folder holds content (see
        /// IsResourceAvailableInProject). It selects the branch that searches several on-disk
        /// locations for each payload file. It is only ever assigned true in this class, so once
        /// set it stays set for any later reload on this instance.
        /// </summary>
        private bool resourceInProj;

        /// <summary>
        /// Image path bound to the UI. It stays empty until a payload file fails to load, and then
        /// points at the file-error icon.
        /// </summary>
        private string fileMissingIndicatorPath = "";

        /// <summary>
        /// Tooltip text shown beside the file-missing icon. It stays empty until the first load
        /// failure.
        /// </summary>
        private string fileMissingIndicatorToolTip = "";
        /// <summary>
        /// Limits the startup error dialog and the indicator update to at most once per instance,
        /// however many payload files fail. Once it is true, later failures only skip their file.
        /// </summary>
        private bool oneTimeError = false;

        /// <summary>
        /// Constructor for use when creating/loading new project - handles all the error cases and empty manifest as well
        /// </summary>
        /// <param name="projectModel">project data model, will be an empty data model when creating a new project</param>
        /// <param name="create">Flag to indicate if the project is loading or creating, will be true when create new project</param>
        public ProjectViewModel(ProjectModel projectModel, bool create)
        {
            // listen for the IsDirty changed event from Data Model
            IsDirtyTracker.Instance.IsDirtyChanged += OnIsDirtyChanged;

            // Set Project Model and RootFolder to be added to ResourceViewModel
            ProjectModel = projectModel ?? throw new ArgumentNullException("projectModel");

            // Set Product Manifest Tab ViewModel
            ProductManifestViewModel = new ProductManifestViewModel(projectModel);
            // Any product-details change reported by the manifest view model runs SaveProject, so
            // the validation gate and the group-editing prompt can also appear from that event.
            productManifestViewModel.Productdetailschanged += this.SaveProject;

            // set the properties from command line arguments. A RobotWare 7 (semantic) version is
            // left to the console program's own switch handling.
            string[] args = Environment.GetCommandLineArgs();

            if (args != null && args.Length > 1 && !ViewService.Instance().IsRobotWare7Addin)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string product = args[i].Split(':')[0].ToLowerInvariant();
                    string version = GetConsolidatedString(args[i].Split(':'));

                    // Only exact switch names match after lowercasing; the value keeps its case
                    // and is parsed as a four-part-capable Version.
                    if (product.Equals("-version"))
                    {
                        Version parsedVersion = null;
                        // When parsing fails, the product version is left as it was.
                        if (Version.TryParse(version.ToString(), out parsedVersion))
                            this.ProjectModel.ProductManifest.Product.Version = parsedVersion;
                    }
                    else if (product.Equals("-autoincrement"))
                    {
                        Version tempversion = this.productManifestViewModel.ProductDetailsViewModel.ProductDetails.Version;
                        this.productManifestViewModel.ProductDetailsViewModel.ProductDetails.Version = new Version(tempversion.Major, tempversion.Minor, tempversion.Build, tempversion.Revision + 1);
                        var versionValue = this.productManifestViewModel.ProductDetailsViewModel.ProductDetails.Version;

                        this.projectModel.ProductManifest.Product.VersionFormatted = versionValue.FormatVersionString(VersionExtensions.VersionFormat.MajorAndMinorAndBuildAndRevision);
                    }
                }
            }

            // Set originalPayloadEntries to be added to ResourceViewModel
            UpdatePayloadWithNewSource(create);

            // Certificate defaults must come after UpdatePayloadWithNewSource, because that call
            // creates CertificateViewModel. A loaded project instead takes its certificate
            // settings from the project file below.
            if (create)
            {
                // Set Certificate with default values
                InitDefaultCertificatesAndTimeStampURL();
            }

            //Finds the project file and reads the time stamp for saving or loading a project
            var projectFileName = ProjectFolder + "\\" + ProjectName + ".rpkproj";
            // For a loaded project (create false) this reads the certificate keys from the
            // .rpkproj file into CertificateViewModel. For a new one it writes the current
            // certificate settings into that file. The path is ProjectFolder plus '\' plus
            // ProjectName plus '.rpkproj', so folder C:\Work\Tool with name Tool gives
            // C:\Work\Tool\Tool.rpkproj.
            WriteTimeStampAndPathToProjectFile(projectFileName, !create);

        }

        /// <summary>
        /// Intializes of the default values for Certificates and TimeStamp ServerUrl
        /// </summary>
        private void InitDefaultCertificatesAndTimeStampURL()
        {
            // Both certificates start as file-based with no file chosen, and the timestamp server
            // comes from the application resources. WriteTimeStampAndPathToProjectFile persists
            // these values when the project file is next written.
            CertificateViewModel.PubCertificateSource = CertificateViewModel.CertificateSource.File;
            CertificateViewModel.PublisherCertificateFile = string.Empty;
            CertificateViewModel.LicCertificateSource = CertificateViewModel.CertificateSource.File;
            CertificateViewModel.LicensingCertificateFile = string.Empty;
            CertificateViewModel.TimestampServerUrl = Resources.TimeStampServer;
        }

        /// <summary>
        /// Rebuilds ResourcesViewModel from the package manifest. The root folder name is the
        /// product name plus '_' plus the formatted version, such as 'Tool_1.00.0000.00'. With
        /// create true only an empty resource view model is made. With create false, each payload
        /// file's destination is normalised and the file is added to the tree from the first source
        /// location found on disk. A product-name handler is attached only for the duration of this
        /// call and removed in the finally block.
        /// </summary>
        private void UpdatePayloadWithNewSource(bool create)
        {
            string resourcefoldername = string.Empty;
            try
            {
                resourcefoldername = this.ProjectModel.ProductManifest.Product.Name + "_" + this.ProjectModel.ProductManifest.Product.VersionFormatted;
                // A new project only needs an empty resource tree with the root folder name; no
                // payload files are read.
                if (create)
                {
                    ResourcesViewModel = new ResourcesViewModel(resourcefoldername, this);
                }

                //Initialize values for Product Details
                ProductManifestViewModel.ProductDetailsViewModel.PropertyChanged += this.ProductDetails_PropertyChanged;

                // Created once and then reused, so certificate choices survive repeated calls
                // through UpdatePayloadWithNewFolderStructure.
                if (CertificateViewModel == null)
                {
                    CertificateViewModel = new CertificateViewModel(ProductManifestViewModel.ProductDetailsViewModel);
                }

                if (!create)
                {
                    ResourcesViewModel = new ResourcesViewModel(resourcefoldername, this);

                    // projResource is ProjectFolderPath\ProjectName, the folder that may hold
                    // copied resource files. Whether it has content decides below which way each
                    // file's source is resolved.
                    var projResource = Path.Combine(this.ProjectModel.ProjectFolderPath, this.ProjectName);

                    // This is the name of the only subfolder of that resource folder, or null. It
                    // serves as one more place to look for a file whose recorded source is gone.
                    string oldResourceFolder = this.GetOldResourceFolderName();

                    if (IsResourceAvailableInProject(projResource))
                    {
                        this.resourceInProj = true;
                    }

                    // Matches a formatted version such as '1.00.0000.00': a major part without
                    // leading zeros, then two, four and two digits. A destination root folder
                    // ending in such a version is treated as a versioned resource folder whose
                    // prefix can be stripped.
                    var regex = new Regex(@"^(0|[1-9]\d*)\.\d\d\.\d\d\d\d\.\d\d$");
                    if (this.ProjectModel.PackageManifest != null)
                    {
                        foreach (var payload in this.ProjectModel.PackageManifest.Payloads)
                        {
                            foreach (var file in payload.Files)
                            {
                                var rootfoldername = resourcefoldername;
                                // The untouched destination is kept because conversions of
                                // existing projects, and one of the search paths, use the original
                                // folder layout.
                                var original = file.Destination;

                                var destinationfolderNameSplitString = file.Destination.Split('\\');
                                var existingFolderVersionFormat = string.Empty;
                                // The piece after the last underscore is taken, since a product
                                // name may hold underscores too. For example, "My_Tool_1.00.0000.00"
                                // gives "1.00.0000.00".
                                if (destinationfolderNameSplitString[0].Contains("_"))
                                {
                                    existingFolderVersionFormat = destinationfolderNameSplitString[0].Substring(destinationfolderNameSplitString[0].LastIndexOf('_') + 1);
                                }

                                //Populating ResourcesViewModel
                                //if it is opening in AddinCreator, trimming the source destination for representation
                                if (!ViewService.Instance().FromConsole)
                                {
                                    // GUI mode with a root folder equal to the current one removes
                                    // the prefix, so the tree shows paths inside the root:
                                    // 'Tool_1.00.0000.00\RAPID\a.mod' becomes 'RAPID\a.mod'. A
                                    // different root with a versioned name, outside conversions of
                                    // existing projects, is removed as well, so
                                    // 'Tool_0.90.0000.00\RAPID\a.mod' also becomes 'RAPID\a.mod'.
                                    // Other destinations are left as they are.
                                    if (destinationfolderNameSplitString[0] == resourcefoldername)
                                    {
                                        //If the resourcefoldername already mapped with esixting resource folder name, remove only 'Resource folder name + \' - version change 
                                        if(regex.IsMatch(existingFolderVersionFormat))
                                        {
                                            file.Destination = file.Destination.TrimStart(rootfoldername.ToCharArray());
                                            file.Destination = file.Destination.TrimStart("\\".ToCharArray());
                                        }                                      
                                    }
                                    else if (regex.IsMatch(existingFolderVersionFormat) && !ProjectModel.IsExistingAdditionalOptionConversion)
                                    {
                                        //Remove only 'folder name + \' - version change
                                        file.Destination = file.Destination.Replace(destinationfolderNameSplitString[0] + "\\", "");
                                        file.Destination = file.Destination.TrimStart("\\".ToCharArray());
                                    }
                                }
                                //If it is opening in AddinPackager console, replacing the resourcefoldername in source destination for representation
                                else if (ViewService.Instance().FromConsole)
                                {
                                    // In console mode, a differing root folder is replaced by the
                                    // current root folder name instead of being removed. RobotWare 7
                                    // destinations have no root folder and stay as they are.
                                    if (destinationfolderNameSplitString[0] != resourcefoldername && !ViewService.Instance().IsRobotWare7Addin)
                                    {
                                        // With current root 'Tool_1.01.0000.00',
                                        // 'Tool_1.00.0000.00\RAPID\a.mod' becomes
                                        // 'Tool_1.01.0000.00\RAPID\a.mod'. The destination keeps a
                                        // root, but that root follows the current product name and
                                        // version. Replace acts on every occurrence of the old
                                        // root text in the path.
                                        file.Destination = file.Destination.Replace(destinationfolderNameSplitString[0], resourcefoldername);
                                        file.Destination = file.Destination.TrimStart("\\".ToCharArray());
                                    }
                                }

                                // Adding the files from the folder only if they exist.

                                try
                                {
                                    // When the project folder holds resources, the recorded source
                                    // may be stale, so on-disk copies inside the project are
                                    // preferred. Otherwise the recorded source is used directly.
                                    if (this.resourceInProj)
                                    {
                                        //If the versioning is existing anymore, just mapping with default root folder same as it is. 
                                        if (!ProjectModel.IsExistingAdditionalOptionConversion && File.Exists(file.Source))
                                        {
                                            // The first segment of the possibly trimmed
                                            // destination is checked for a trailing version. The
                                            // last '_' piece of 'Tool_1.00.0000.00' is
                                            // '1.00.0000.00', which matches, while 'RAPID' gives
                                            // 'RAPID', which does not.
                                            var destinationfolderName = file.Destination.Split('\\')[0].ToString();

                                            string[] destinationArr = destinationfolderName.Split('_');
                                            string lastItem = destinationArr[destinationArr.Length - 1];
                                            // A first segment without a version means the
                                            // destination already lies inside the root, so it is
                                            // added unchanged.
                                            if (!regex.IsMatch(lastItem))
                                            {
                                                ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, file.Source);
                                            }
                                            else
                                            {
                                                // GUI mode drops the leading folder segment as it
                                                // was before trimming. Console mode keeps the
                                                // destination as rewritten above.
                                                if (!ViewService.Instance().FromConsole)
                                                {
                                                    file.Destination = file.Destination.Replace(destinationfolderNameSplitString[0] + "\\", "");
                                                }

                                                ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, file.Source);
                                            }

                                        }
                                        else
                                        {
                                            // if it is existing open own project format, keep the same folder structure as 'source destination'
                                            if (ProjectModel.IsExistingAdditionalOptionConversion)
                                            {
                                                // A conversion of an existing project keeps the
                                                // original destination and only adds the file found
                                                // under ProjectFolderPath\ProjectName\original. A
                                                // file that is not there is left out with no
                                                // message.
                                                var basePath = string.Empty;
                                                basePath = Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName, original);

                                                if (File.Exists(basePath))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, original, basePath);
                                                }
                                            }

                                            // When the recorded source no longer exists, candidate
                                            // locations are tried in a fixed order and the first
                                            // existing one becomes the source. If none exists, the
                                            // recorded source is kept. Order matters: a file
                                            // present in two candidates is taken from the earlier
                                            // one.
                                            if (!ProjectModel.IsExistingAdditionalOptionConversion)
                                            {
                                                //If source path is missing search those files in resources directory
                                                var path1 = Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName, destinationfolderNameSplitString[0], file.Destination); //ProjectFolderpath + ProjectName + rootfoldername + file.destination
                                                var path2 = Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName, file.Destination); //ProjectFolderpath + ProjectName + file.destination
                                                var path3 = Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName, ProjectName, file.Destination); //ProjectFolderpath + ProjectName + Projectname + file.destination
                                                var path4 = Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName, this.ProjectModel.ProductManifest.Product.Name + "_" + this.ProjectModel.ProductManifest.Product.VersionFormatted, file.Destination); //ProjectFolderpath + ProjectName + productname + file.destination
                                                var path5 = Path.Combine(projResource, file.Destination);
                                                string path6 = null;
                                                string path7 = null;
                                                // The two old-resource-folder candidates exist only
                                                // when the project resource folder has exactly one
                                                // subfolder.
                                                if (oldResourceFolder != null)
                                                {
                                                    path6 = Path.Combine(projResource, oldResourceFolder, original);
                                                    path7 = Path.Combine(projResource, oldResourceFolder, file.Destination);
                                                }

                                                if (File.Exists(path1))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path1);
                                                }
                                                else if (File.Exists(path2))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path2);
                                                }
                                                else if (File.Exists(path3))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path3);
                                                }
                                                else if (File.Exists(path4))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path4);
                                                }
                                                else if (File.Exists(path5))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path5);
                                                }
                                                else if (path6 != null && File.Exists(path6))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path6);
                                                }
                                                else if (path7 != null && File.Exists(path7))
                                                {
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, path7);
                                                }
                                                else
                                                {
                                                    // Nothing was found on disk, so the recorded source
                                                    // is passed on as it is.
                                                    ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, file.Source);
                                                }
                                            }
                                        }                                       
                                    }
                                    else if (this.projectModel.IsExistingAdditionalOptionConversion)
                                    {
                                        // Without resources in the project, a conversion keeps the
                                        // original destination and other projects use the
                                        // normalised one; both use the recorded source.
                                        ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, original, file.Source);
                                    }
                                    else
                                    {
                                        ResourcesViewModel.AddFileWithPath(this.ResourcesViewModel.RootFolder, file.Destination, file.Source);
                                    }

                                }
                                catch (InvalidOperationException ex)
                                {
                                    // If any file/ source folder does not exist
                                    // Display error message to user
                                    // Mark the file to be shown with an icon indicating no file
                                    // Do not create the file resource view model
                                    // abort processing
                                    if (!oneTimeError)
                                    {
                                        ViewService.Instance().StartupErrorMessageDialog(ex.Message);
                                        fileMissingIndicatorPath = "/RW Addin Packager;component/Images/File_Error.png";
                                        fileMissingIndicatorToolTip = "One or more File/Folder path doesn't exist. Remove File/Folder and add it again";
                                        RaisePropertyChanged("FileMissingIndicatorPath");
                                        RaisePropertyChanged("FileMissingIndicatorToolTip");

                                    }
                                    // Set after the first failure, so any further failing file is
                                    // skipped quietly. continue moves on to the next file of the
                                    // same payload.
                                    oneTimeError = true;
                                    continue;
                                }
                            }
                        }
                    }
                }

                // Runs for both create and load, so at the end the tree's root name is always the
                // product-and-version name, overriding any value the product-name handler set
                // meanwhile.
                ResourcesViewModel.RootFolderName = resourcefoldername;
                // Populating the tree changes many properties; clearing the shared flag makes the
                // project start as unmodified.
                IsDirtyTracker.Instance.IsDirty = false;
            }
            finally
            {
                //Initialize values for Product Details
                this.productManifestViewModel.ProductDetailsViewModel.PropertyChanged -= this.ProductDetails_PropertyChanged;
            }
        }
        /// <summary>
        /// Treats the folder as holding resources only when it exists and has at least one
        /// subfolder or at least two files. A folder with no subfolders and zero or one file counts
        /// as empty.
        /// </summary>
        private bool IsResourceAvailableInProject(string projResource)
        {
            if (!Directory.Exists(projResource))
            {
                return false;
            }

            if (Directory.GetDirectories(projResource).Length == 0 && Directory.GetFiles(projResource).Length <= 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the name of the single subfolder of ProjectFolderPath\ProjectName. It returns
        /// null when that folder is missing or has zero or several subfolders.
        /// </summary>
        private string GetOldResourceFolderName()
        {
            var dirStructure = new DirectoryInfo(Path.Combine(this.ProjectModel.ProjectFolderPath, ProjectName));
            if (dirStructure.Exists)
            {
                var dirs = dirStructure.GetDirectories();
                if (dirs.Length == 1)
                {
                    return dirs[0].Name;
                }
            }

            return null;
        }

        /// <summary>
        /// handler for the IsDirty event from Data model
        /// </summary>
        /// <param name="sender">object that sends the event</param>
        /// <param name="e">event arguments sent to the event</param>
        private void OnIsDirtyChanged(object sender, EventArgs e)
        {
            // Copies the singleton tracker's flag into this view model, so bindings get a change
            // notification through IsDirty.
            IsDirty = IsDirtyTracker.Instance.IsDirty;
        }

        /// <summary>
        /// Handler to listen to the product detail name change event
        /// </summary>
        /// <param name="sender">Object that raises the event</param>
        /// <param name="e">property change event args</param>
        private void ProductDetails_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only product name changes matter. The root folder becomes the bare name without a
            // version, and string.Format turns a null name into an empty string. The handler is
            // attached only during UpdatePayloadWithNewSource, which then sets the full
            // name-and-version root anyway.
            if (e.PropertyName == "ProductName")
            {
                ResourcesViewModel.RootFolderName = string.Format("{0}", this.ProductManifestViewModel.ProductDetailsViewModel.ProductName);
            }

        }

        /// <summary>
        /// Copies the project's resource files to newProjLocation\newProjName. It also copies the
        /// dependency data file and the files it lists when dependent products exist. Then it
        /// points the project model at the new location. It returns false when both locations
        /// resolve to the same full path or the user declines overwriting, and true otherwise.
        /// </summary>
        public bool SaveAsProject(string newProjLocation, string newProjName, string oldProjLocation)
        {
            StringBuilder str = new StringBuilder();
            // Path.GetFullPath normalises both paths, so 'C:\P\.' and 'C:\P' count as the same
            // location.
            if (Path.GetFullPath(newProjLocation).Equals(Path.GetFullPath(oldProjLocation)))
            {
                var infoMessage = "Destination and Source project location are same. \nPlease select different destination location.";
                ViewService.Instance().InformationMessageDialog(infoMessage);
                return false;
            }
            else
            {
                if (Directory.Exists(newProjLocation))
                {
                    bool? ifOverwrite = ViewService.Instance().ConfirmWithCancelDialog("Selected path has same folder name as current project name, saving project here will overwrite files. \nPress OK to overwrite else, choose Cancel and save project in different path", "Confirm overwriting");
                    // Only an explicit false stops the method. A true or null answer continues,
                    // and existing files are overwritten.
                    if (ifOverwrite == false)
                        return false;
                }
                
                // Each file's source is first resolved against the old location, so relative
                // sources still point at the files being copied.
                foreach (ResourceFile file in ResourceViewModelHelper.GetFileEntries(this.ResourcesViewModel.RootFolder, ""))
                {
                    file.Source = Packaging.Utils.MakeAbsolute(oldProjLocation, file.Source);
                    // The root folder name here is the product name plus '_' plus the version as
                    // shown in the details view, the same root that SaveProject uses.
                    string resourceFolderName = productManifestViewModel.ProductDetailsViewModel.ProductName + "_" + productManifestViewModel.ProductDetailsViewModel.ProductVersion;
                    if (!file.Destination.StartsWith(resourceFolderName))
                    {                        
                        // A destination without the root prefix is placed directly under the new
                        // project folder. 'RAPID\a.mod' with D:\P and Copy gives
                        // D:\P\Copy\RAPID\a.mod.
                        str.Append(newProjLocation).Append('\\').Append(newProjName).Append('\\').Append(file.Destination);
                    }
                    else
                    {
                        // A destination starting with the root keeps everything from its first
                        // backslash on. For 'Tool_1.00.0000.00\RAPID\a.mod' that is
                        // '\RAPID\a.mod', so the root folder is not recreated in the copy.
                        str.Append(newProjLocation).Append('\\').Append(newProjName).Append('\\').Append(file.Destination.Substring(file.Destination.IndexOf('\\')));
                    }

                    // Missing destination folders are created before copying.
                    if (!Directory.Exists(Path.GetDirectoryName(str.ToString())))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(str.ToString()));
                    }

                    // Existing targets are overwritten. An IOException on one file is ignored, and
                    // the loop goes on with the next file.
                    try { File.Copy(file.Source, str.ToString(), true); } catch (IOException) { }

                    // The source is rebased on the new location. str is cleared because the same
                    // builder is reused for every file.
                    file.Source = Packaging.Utils.MakeAbsolute(newProjLocation, file.Source);
                    str.Clear();
                }

                // delete data.txt file if exists in newProjectLocation
                string newProjDataPath = Path.Combine(newProjLocation, "data.txt");
                // Any data file already at the target is removed first, so the target only has one
                // when the copy below runs.
                if (File.Exists(newProjDataPath))
                { File.Delete(newProjDataPath); }

                //Copy data.txt if proj has platform dependency.                                
                if (productManifestViewModel.ProductDetailsViewModel.ProductDependentList.Count > 0)
                {
                    // The data file is copied only when the product has dependent products and the
                    // old project has such a file.
                    string sourceProjDataPath = Path.Combine(oldProjLocation, "data.txt");
                    if (File.Exists(sourceProjDataPath))
                    {
                        if (!Directory.Exists(newProjLocation))
                        {
                            Directory.CreateDirectory(newProjLocation);
                        }

                        File.Copy(sourceProjDataPath, newProjDataPath, true);

                        string sourceDepProjectsToCopy = string.Empty;

                        try
                        {
                            using (FileStream fileStream = File.Open(sourceProjDataPath, FileMode.Open, FileAccess.Read))
                            {
                                using (StreamReader file = new StreamReader(fileStream))
                                {
                                    string fileLine;
                                    while ((fileLine = file.ReadLine()) != null)
                                    {
                                        fileLine = fileLine.Trim();
                                        if (fileLine.Contains("dependent_products ="))
                                        {
                                            // The line is split at the first '=' only, so the
                                            // value may itself contain '='. If several lines
                                            // match, the last one wins.
                                            sourceDepProjectsToCopy = fileLine.Split(new char[] { '=' }, 2)[1];
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // A value ' "a.rmf"; "b.rmf"' yields 'a.rmf' and 'b.rmf' after spaces and
                        // quotes are trimmed. Each one is copied from the old location to the new
                        // one if it exists. Empty pieces are skipped, such as after a trailing ';'
                        // or when reading failed and the value stayed empty.
                        foreach (string file in sourceDepProjectsToCopy.Split(new char[] { ';' }))
                        {
                            if (string.IsNullOrEmpty(file))
                            {
                                continue;
                            }

                            string newFile = file.Trim(new char[] { ' ', '\"' });
                            string sourceFilePath = Path.Combine(oldProjLocation, newFile);
                            string destFilePath = Path.Combine(newProjLocation, newFile);

                            if (File.Exists(sourceFilePath))
                            {
                                File.Copy(sourceFilePath, destFilePath, true);
                            }
                        }
                    }
                }

                //Change project name
                //Also updates project model
                //Reloads resource container viewmodel with project specific details
                this.ProjectModel.ProjectFolderPath = newProjLocation;
                // ProjectFolderPath is assigned before UpdateProjectData receives the same
                // location together with the new name.
                this.ProjectModel.UpdateProjectData(newProjLocation, newProjName);

                return true;
            }
        }

        private void CopyFiles(string sourceDir, string targetDir)
        {
            if (Directory.Exists(targetDir))
            {
                File.SetAttributes(targetDir, FileAttributes.Normal);
                Directory.Delete(targetDir, true);
            }
            Directory.CreateDirectory(targetDir);
            if (Directory.Exists(sourceDir))
            {
                foreach (string file in Directory.GetFiles(sourceDir))
                {
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
                }

                foreach (string directory in Directory.GetDirectories(sourceDir))
                {
                    CopyFiles(directory, Path.Combine(targetDir, Path.GetFileName(directory)));
                }
            }
            else
            {
                var errorMessage = "Unable to access source location. Please check directory exist and has read permission.";
                ViewService.Instance().InformationMessageDialog(errorMessage);
            }
        }

        /// <summary>
        /// Validate and save project
        /// Updates the project on file system - does both
        /// </summary>
        /// <returns></returns>
        public bool SaveProject()
        {
            // Stops before anything is written when the UI has not finished validation.
            if (!ViewService.Instance().DoneValidation)
            {
                ViewService.Instance().ErrorMessageDialog(Resources.validationMessage);
                return false;
            }

            // Ask user if they want to save the changes in the 'Editable' conflict/dependency group before saving the project
            if (this.ProductManifestViewModel.ConflictRulesViewModel.DisplayConflictOptions.Count > 1 ||
                this.ProductManifestViewModel.DependencyRulesViewModel.DisplayAndDependencyOptions.Count > 0 ||
                this.ProductManifestViewModel.DependencyRulesViewModel.DisplayOrDependencyOptions.Count > 0)
            {
                // An open conflict editor takes priority: more than one conflict option means a
                // conflict group is being edited. Otherwise a non-empty AND or OR dependency list
                // means a dependency group is. Answering Yes commits that group before the
                // manifest is updated; answering No saves without adding it.
                bool isConflict = false;
                string promptMessage;
                if (this.ProductManifestViewModel.ConflictRulesViewModel.DisplayConflictOptions.Count > 1)
                {
                    promptMessage = "Conflict";
                    isConflict = true;
                }
                else
                    promptMessage = "Dependency";

                MessageBoxResult userAction = MessageBox.Show(promptMessage + " group is being edited. Do you want to save changes?", "Warning",
                                                            MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (userAction == MessageBoxResult.Yes)
                {
                    if (isConflict)
                        this.ProductManifestViewModel.ConflictRulesViewModel.OnAddConflictGroup();
                    else
                        this.ProductManifestViewModel.DependencyRulesViewModel.OnAddDependencyGroup();
                }
            }

            // Pushes the manifest tab values into the model. A false result aborts the save and is
            // returned.
            bool productTabValidationResult = this.ProductManifestViewModel.UpdateModel();
            if (!productTabValidationResult)
            {
                return productTabValidationResult;
            }
            #region "Addin Packager Changes"                     
            ManifestPayload manifestPayload;
            // Outside the IsRobotWare7Addin mode, every destination is stored under the root
            // folder. In that mode destinations are kept exactly as they appear in the tree.
            if (!ViewService.Instance().IsRobotWare7Addin)
            {
                // The root is the product name plus '_' plus the version from the details view,
                // such as 'Tool_1.00.0000.00'.
                string resourcefoldername = productManifestViewModel.ProductDetailsViewModel.ProductName + "_" + productManifestViewModel.ProductDetailsViewModel.ProductVersion;
                manifestPayload = new ManifestPayload(ProjectModel.ProductManifest.Product.Identity);
                foreach (ResourceFile file in ResourceViewModelHelper.GetFileEntries(this.ResourcesViewModel.RootFolder, ""))
                {
                    // Implicit Relative path logic,
                    // Folder changed, it has a rule - just as it is - in that case caution needed
                    // applies when you move projects 

                    file.Source = Packaging.Utils.MakeRelative(ProjectFolder, file.Source);

                    //resource folder not to be part of the metadata
                    if (file.Destination.Contains(resourcefoldername))
                    {
                        // Every segment equal to the root, ignoring case, is blanked, and
                        // Path.Combine skips empty parts, so 'Tool_1.00.0000.00\RAPID\a.mod'
                        // becomes 'RAPID\a.mod'. The root is then prefixed once, giving
                        // 'Tool_1.00.0000.00\RAPID\a.mod' in the payload however many times it
                        // appeared before.
                        var strArr = file.Destination.Split('\\');

                        for (int i = 0; i < strArr.Length; i++)
                        {
                            if (strArr[i].Equals(resourcefoldername, StringComparison.InvariantCultureIgnoreCase))
                            {
                                strArr[i] = string.Empty;
                            }
                        }
                        // The tree entry itself is changed here, as its Source was above. After
                        // saving, the resource view model holds the relative source and the
                        // stripped destination.
                        file.Destination = Path.Combine(strArr);
                    }

                    manifestPayload.AddFile(file.Source, resourcefoldername + "\\" + file.Destination);
                }
            }
            else
            {
                manifestPayload = new ManifestPayload(ProjectModel.ProductManifest.Product.Identity);
                foreach (ResourceFile file in ResourceViewModelHelper.GetFileEntries(this.ResourcesViewModel.RootFolder, ""))
                {
                    //Converting absolute source path to relative path

                    file.Source = Packaging.Utils.MakeRelative(ProjectFolder, file.Source);
                    // In this mode the destination goes into the payload unchanged, with only the
                    // source made relative.
                    manifestPayload.AddFile(file.Source, file.Destination);
                }
            }

            // All earlier payloads are replaced by this single one. With no package manifest, the
            // payload is built but not stored.
            if (this.ProjectModel.PackageManifest != null)
            {
                this.ProjectModel.PackageManifest.Payloads = new List<ManifestPayload>();
                this.ProjectModel.PackageManifest.AddPayload(manifestPayload);
            }

            #endregion

            // Certificate choices are written to the model before the model is saved.
            this.CertificateViewModel.UpdateModel();

            // The certificate lines are rewritten after the model is saved, so they are based on
            // the project file that Save produced.
            bool bRetVal = this.ProjectModel.Save();
            //Finds the project file and reads the time stamp
            var projectFileName = ProjectFolder + "\\" + ProjectName + ".rpkproj";
            WriteTimeStampAndPathToProjectFile(projectFileName, false);
            // Only the model save result is returned; the outcome of writing the certificate lines
            // is not part of it.
            return bRetVal;
        }


        /// <summary>
        /// Resolves every manifest payload source against ProjectFolder. BuildProject calls it
        /// before building so the packager gets absolute paths, and UpdateSourceFilePathToRelative
        /// reverses it afterwards. It dereferences PackageManifest, so that must not be null.
        /// </summary>
        internal void UpdateSourceFilePathToAbsolute()
        {
            foreach (ManifestPayload payload in this.ProjectModel.PackageManifest.Payloads)
            {
                foreach (ManifestPayloadFile file in payload.Files)
                {
                    file.Source = Packaging.Utils.MakeAbsolute(ProjectFolder, file.Source);
                }
            }
        }

        /// <summary>
        /// Saves first when there are unsaved changes, and stops if that save reports false. It
        /// then rebuilds the payload as SaveProject does, checks product options and certificates,
        /// and starts the async build with or without signing. Because the method is async void,
        /// callers cannot await it. Every exception is caught here and reported as a build failure.
        /// </summary>
        public async void BuildProject()
        {
            try
            {
                if (IsDirtyTracker.Instance.IsDirty)
                {
                    if (!await AsyncProjectSave.ProjectSave(this)) return;
                }

                // Model values are pushed again after any save; a false result returns, and the
                // finally block still runs.
                if (!this.ProductManifestViewModel.UpdateModel())
                {
                    return;
                }

                #region "Addin Packager Changes"                
                ManifestPayload manifestPayload;
                if (!ViewService.Instance().IsRobotWare7Addin)
                {
                    // Same root stripping and re-prefixing as in SaveProject:
                    // 'Tool_1.00.0000.00\RAPID\a.mod' ends up as that same path in the payload.
                    string resourcefoldername = productManifestViewModel.ProductDetailsViewModel.ProductName + "_" + productManifestViewModel.ProductDetailsViewModel.ProductVersion;
                    manifestPayload = new ManifestPayload(ProjectModel.ProductManifest.Product.Identity);
                    foreach (ResourceFile file in ResourceViewModelHelper.GetFileEntries(this.ResourcesViewModel.RootFolder, ""))
                    {
                        // Implicit Relative path logic,
                        // Folder changed, it has a rule - just as it is - in that case caution needed
                        // applies when you move projects 
                        file.Source = Packaging.Utils.MakeRelative(ProjectFolder, file.Source);

                        //resource folder not to be part of the metadata
                        if (file.Destination.Contains(resourcefoldername))
                        {
                            var strArr = file.Destination.Split('\\');
                            for (int i = 0; i < strArr.Length; i++)
                            {
                                if (strArr[i].Equals(resourcefoldername, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    strArr[i] = string.Empty;
                                }
                            }
                            file.Destination = Path.Combine(strArr);
                        }

                        manifestPayload.AddFile(file.Source, resourcefoldername + "\\" + file.Destination);
                    }
                }
                else
                {
                    manifestPayload = new ManifestPayload(ProjectModel.ProductManifest.Product.Identity);
                    foreach (ResourceFile file in ResourceViewModelHelper.GetFileEntries(this.ResourcesViewModel.RootFolder, ""))
                    {
                        //Converting absolute source path to relative path

                        file.Source = Packaging.Utils.MakeRelative(ProjectFolder, file.Source);
                        manifestPayload.AddFile(file.Source, file.Destination);
                    }
                }

                if (this.ProjectModel.PackageManifest != null)
                {
                    this.ProjectModel.PackageManifest.Payloads = new List<ManifestPayload>();
                    this.ProjectModel.PackageManifest.AddPayload(manifestPayload);
                }
                #endregion

                this.CertificateViewModel.UpdateModel();
                // Sources become absolute here for the packager. The finally block makes them
                // relative again even if a later check returns early.
                UpdateSourceFilePathToAbsolute();

                //validation for product options
                if(this.productManifestViewModel.FeaturesViewModel.Features.Count <= 0)
                {
                    // A product without options is not built; the message is shown and the method
                    // returns.
                    var message = "Please add product option(s) information in Product Manifest tab.";
                    ViewService.Instance().InformationMessageDialog(message);
                    return;
                }


                // An identity starting with 'open.' marks an open package, which needs only a
                // publisher certificate to be signed.
                var isOpenPackage = ProjectModel.ProductManifest.Product.Identity.StartsWith("open.") ? true : false;

                // A certificate counts as valid when its object is loaded and, for the
                // certificate-store source, is not flagged invalid. A file-sourced certificate
                // only needs the object.
                bool isValidPublisherPFX = this.CertificateViewModel.PublisherCertificateObject == null || (certificateViewModel.PubCertificateSource == CertificateViewModel.CertificateSource.Store && certificateViewModel.invalidPublishingCertObject) ? false : true;
                bool isValidLicensePFX = this.CertificateViewModel.LicensingCertificateObject == null || (certificateViewModel.LicCertificateSource == CertificateViewModel.CertificateSource.Store && certificateViewModel.invalidLicensingCertObject) ? false : true;

                // Outcomes: not open with both certificates valid gives a signed build. Open with
                // a valid publisher gives a signed build. Open without a publisher asks, and
                // builds unsigned if the user agrees. Not open with either certificate missing
                // shows an error only.
                if (!isOpenPackage && isValidPublisherPFX && isValidLicensePFX)
                {
                    await AsyncProjectBuilder.BuildProjectAsync(this, true);
                }
                else if (isOpenPackage && isValidPublisherPFX)
                {
                    await AsyncProjectBuilder.BuildProjectAsync(this, true);
                }
                else if (isOpenPackage && !isValidPublisherPFX)
                {
                    var message = "Publisher certificate information is missing.\nDo you want to continue without signing process?";
                    // The unsigned build runs only when the dialog returns true.
                    if (ViewService.Instance().IsSigningRequiredDialog(message))
                        await AsyncProjectBuilder.BuildProjectAsync(this, false);
                }
                else if (!isOpenPackage && (!isValidPublisherPFX || !isValidLicensePFX))
                {
                    ViewService.Instance().ErrorMessageDialog("Insufficient certificate information.");
                }
            }
            catch
            {
                var message = "Failed to build the manifest";
                ViewService.Instance().ErrorMessageDialog(message);
            }
            finally        
            {
                // Runs after every path through the try, including early returns and the catch, so
                // the manifest's payload sources are made relative to ProjectFolder again.
                UpdateSourceFilePathToRelative();
            }
        }

        /// <summary>
        /// The inverse of UpdateSourceFilePathToAbsolute: each payload source is made relative to
        /// ProjectFolder. Like that method, it needs a non-null PackageManifest.
        /// </summary>
        internal void UpdateSourceFilePathToRelative()
        {
            foreach (ManifestPayload payload in this.ProjectModel.PackageManifest.Payloads)
            {
                foreach (ManifestPayloadFile file in payload.Files)
                {
                    file.Source = Packaging.Utils.MakeRelative(ProjectFolder, file.Source);
                }
            }
        }

        /// <summary>
        /// Synchronous despite its name; it returns SaveProject's result, dialogs included.
        /// </summary>
        public bool SaveProjectAsync()
        {
            return this.SaveProject();
        }

        /// <summary>
        /// When signing, it passes both certificate objects and the timestamp URL. Without signing
        /// it passes nulls and false. The returned string comes straight from
        /// ProjectModel.BuildAndPublishPackage.
        /// </summary>
        public string BuildPackageAsync(string outputFolder, bool useSigning)
        {
            //Build The package with the valid certificates
            if (useSigning)
            {
                return this.ProjectModel.BuildAndPublishPackage(outputFolder, this.CertificateViewModel.PublisherCertificateObject, this.CertificateViewModel.LicensingCertificateObject, this.CertificateViewModel.TimestampServerUrl, true);
            }
            else
            {
                return this.ProjectModel.BuildAndPublishPackage(outputFolder, null, null, null, false);
            }
        }

        #region Write timestamp and path into project file
        /// <summary>
        /// Get a consolidated string if the given project name contains ':'
        /// </summary>
        /// <param name="stringArray">Passed string value</param>
        /// <returns>Consolidated stringbuilder value which contains ':' character</returns>
        private string GetConsolidatedString(string[] stringArray)
        {
            // Joins the pieces from index 1 on with ':', restoring the colons that Split removed.
            // ['Key','C','\P\a.pfx'] gives 'C:\P\a.pfx', ['-version','2.1'] gives '2.1', and a
            // single piece gives an empty string.
            StringBuilder consolidatedValue = new StringBuilder();

            for (int i = 1; i < stringArray.Length; i++)
            {
                consolidatedValue.Append(stringArray[i]);
                if (i < stringArray.Length - 1)
                {
                    consolidatedValue.Append(':');
                }
            }
            return consolidatedValue.ToString();
        }


        /// <summary>
        /// Updates the time stamp and path for the signed files in the project file
        /// </summary>
        /// <param name="projectFileName">Project file path parameter</param>
        /// <param name="projectOpenOrSave">It will determine whether the project is open or saved</param>
        /// <returns></returns>
        private bool WriteTimeStampAndPathToProjectFile(string projectFileName, bool projectOpenOrSave)
        {
            // Works in two modes. With projectOpenOrSave true it loads certificate settings from
            // the project file into CertificateViewModel. With false it removes every line
            // containing ':' and appends one 'Key:Value' line per certificate setting. Any
            // exception, such as a missing file, returns false with nothing further done.
            var projectFileText = new List<string>();
            var projectDictionary = new Dictionary<string, string>();
            try
            {
                //Reads the project file and stores in a list of string
                if (projectOpenOrSave)
                {
                    // Every line of the project file is kept in order, for parsing below.
                    using (var reader = new StreamReader(projectFileName))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            projectFileText.Add(line);
                        }
                    }

                    //Parses the string list, adds to a dictionary to separate values and key values
                    for (int i = 0; i < projectFileText.Count; i++)
                    {
                        // The key is the text before the first ':', and a later duplicate
                        // overwrites an earlier one. 'PublisherCertificateFile:C:\P\a.pfx' gives
                        // key 'PublisherCertificateFile' with value 'C:\P\a.pfx'. Any line with a
                        // colon is parsed, not only certificate lines.
                        if (projectFileText[i].Contains(":"))
                        {
                            string[] projectString = projectFileText[i].Split(':');
                            if (projectString.Length == 2)
                            {
                                projectDictionary[projectString[0]] = projectString[1];
                            }
                            //If key has multiple ':', need to consolidate acentuated path with ':' key characters and keep together relevant values.
                            //Consolidate all the projectString values and assign to dictionary against projectStringp[0].
                            else if (projectString.Length > 2)
                            {
                                projectDictionary[projectString[0]] = GetConsolidatedString(projectString);                         
                            }
                        }
                    }
                    //if the project dictionary is null the project was not packaged using RW Addin packager
                    //in such scenarios Certificate source type need to be defaulted to file selection

                    if (projectDictionary.Count > 0)
                    {
                        //updating the values in UI
                        if (projectDictionary.ContainsKey("PublisherCertificateFile"))
                        {
                            // Keys are applied file first and store second, so if both a file key
                            // and a store key exist for the same certificate, the store source set
                            // later wins.
                            CertificateViewModel.PubCertificateSource = CertificateViewModel.CertificateSource.File;
                            CertificateViewModel.PublisherCertificateFile = projectDictionary["PublisherCertificateFile"] ?? string.Empty;
                        }

                        if (projectDictionary.ContainsKey("LicensingCertificateFile"))
                        {
                            CertificateViewModel.LicCertificateSource = CertificateViewModel.CertificateSource.File;
                            CertificateViewModel.LicensingCertificateFile = projectDictionary["LicensingCertificateFile"] ?? string.Empty;
                        }

                        if (projectDictionary.ContainsKey("LicensingCertificateObject"))
                        {
                            // A store entry holds a thumbprint, which
                            // Packaging.Utils.GetCertificateFromThumbprint turns back into a
                            // certificate object.
                            CertificateViewModel.LicCertificateSource = CertificateViewModel.CertificateSource.Store;
                            CertificateViewModel.LicensingCertificateObject = Packaging.Utils.GetCertificateFromThumbprint(projectDictionary["LicensingCertificateObject"]);
                        }

                        if (projectDictionary.ContainsKey("PublisherCertificateObject"))
                        {
                            CertificateViewModel.PubCertificateSource = CertificateViewModel.CertificateSource.Store;
                            CertificateViewModel.PublisherCertificateObject = Packaging.Utils.GetCertificateFromThumbprint(projectDictionary["PublisherCertificateObject"]);
                        }

                        if (projectDictionary.ContainsKey("TimestampServerUrl"))
                        {
                            CertificateViewModel.TimestampServerUrl = projectDictionary["TimestampServerUrl"] ?? string.Empty;
                        }
                    }
                    else
                    {
                        // With no colon lines at all, both certificates fall back to the file
                        // source with empty paths; the timestamp URL keeps its current value.
                        CertificateViewModel.PubCertificateSource = CertificateViewModel.CertificateSource.File;
                        CertificateViewModel.PublisherCertificateFile = string.Empty;
                        CertificateViewModel.LicCertificateSource = CertificateViewModel.CertificateSource.File;
                        CertificateViewModel.LicensingCertificateFile = string.Empty;
                    }
                }
                else
                {
                    //Else block is during saving of the project
                    using (StreamReader reader = new StreamReader(projectFileName))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            projectFileText.Add(line);
                        }
                    }

                    //Removing existing ":" value containing lines
                    for (int i = projectFileText.Count; i > 0; i--)
                    {
                        // Walking backwards keeps indexes valid while lines are removed. Every
                        // line containing ':' is dropped, not only earlier certificate lines,
                        // before the new lines are appended.
                        if (projectFileText[i - 1].Contains(":"))
                        {
                            projectFileText.RemoveAt(i - 1);
                        }
                    }

                    //Adding new values to the dictionary
                    if (CertificateViewModel.PubCertificateSource == CertificateViewModel.CertificateSource.File)
                    {
                        // A file source is always written, even with an empty path. A store source
                        // is written only when a certificate object exists, and only as its
                        // thumbprint.
                        projectDictionary.Add("PublisherCertificateFile", CertificateViewModel.PublisherCertificateFile);
                    }
                    else if (CertificateViewModel.PubCertificateSource == CertificateViewModel.CertificateSource.Store &&
                            CertificateViewModel.PublisherCertificateObject != null)
                    {
                        projectDictionary.Add("PublisherCertificateObject", CertificateViewModel.PublisherCertificateObject.Thumbprint);
                    }

                    if (CertificateViewModel.LicCertificateSource == CertificateViewModel.CertificateSource.File)
                    {
                        projectDictionary.Add("LicensingCertificateFile", CertificateViewModel.LicensingCertificateFile);
                    }
                    else if (CertificateViewModel.LicCertificateSource == CertificateViewModel.CertificateSource.Store &&
                            CertificateViewModel.LicensingCertificateObject != null)
                    {
                        projectDictionary.Add("LicensingCertificateObject", CertificateViewModel.LicensingCertificateObject.Thumbprint);
                    }

                    // The timestamp URL is always written, so a saved file has at least this one
                    // key.
                    projectDictionary.Add("TimestampServerUrl", CertificateViewModel.TimestampServerUrl);

                    //Updating the data along with existing data 
                    using (StreamWriter writer = new StreamWriter(projectFileName))
                    {
                        // The file is rewritten: kept lines first, then the new 'Key:Value' lines,
                        // which the open branch reads back through the same colon parsing.
                        foreach (string i in projectFileText)
                        {
                            writer.WriteLine(i);
                        }

                        foreach (KeyValuePair<string, string> i in projectDictionary)
                        {
                            writer.WriteLine(i.Key + ":" + i.Value);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        #region public Properties

        /// <summary>
        /// Kept in step with the tracker's flag; a notification is raised only on a real change.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }
            set
            {
                if (this.isDirty != value)
                {
                    this.isDirty = value;
                    this.RaisePropertyChanged("IsDirty");
                }
            }
        }

        /// <summary>
        /// Reads and writes the model's name. The project file path and the project resource folder
        /// are built from it.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return this.ProjectModel.ProjectName;

            }
            set
            {
                if (this.ProjectModel.ProjectName != value)
                {
                    this.ProjectModel.ProjectName = value;
                    this.RaisePropertyChanged("ProjectName");
                }
            }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public string FileMissingIndicatorPath
        {
            get
            {
                return fileMissingIndicatorPath;
            }
            set
            {
                fileMissingIndicatorPath = value;
                RaisePropertyChanged("FileMissingIndicatorPath");
            }
        }

        public string FileMissingIndicatorToolTip
        {
            get
            {
                return fileMissingIndicatorToolTip;
            }
            set
            {
                fileMissingIndicatorToolTip = value;
                RaisePropertyChanged("FileMissingIndicatorToolTip");
            }
        }

        /// <summary>
        /// UpdatePayloadWithNewSource writes the backing field directly after the first payload
        /// load failure, so no OneTimeError notification is raised there.
        /// </summary>
        public bool OneTimeError
        {
            get
            {
                return oneTimeError;
            }
            set
            {
                oneTimeError = value;
                RaisePropertyChanged("OneTimeError");
            }
        }


        /// <summary>
        /// Backed by the model's ProjectFolderPath. Relative sources and the .rpkproj path are
        /// based on it.
        /// </summary>
        public string ProjectFolder
        {
            get
            {
                return this.ProjectModel.ProjectFolderPath;
            }
            set
            {
                if (this.ProjectModel.ProjectFolderPath != value)
                {
                    this.ProjectModel.ProjectFolderPath = value;
                    this.RaisePropertyChanged("ProjectFolder");
                }
            }
        }

        /// <summary>
        /// Get the resource file addition and packaging viewmodel
        /// </summary>
        public ResourcesViewModel ResourcesViewModel
        {
            get
            {
                return resourceViewModel;
            }
            // Replacing the instance notifies bindings. This happens on every
            // UpdatePayloadWithNewSource call, because a new resources view model is created each
            // time.
            private set
            {
                //Check if a new value is passed up and the current and the new values are different
                if (resourceViewModel != value)
                {
                    resourceViewModel = value;
                    RaisePropertyChanged("ResourcesViewModel");
                }
            }
        }

        /// <summary>
        /// Get the product manifest properties viewmodel
        /// </summary>
        public ProductManifestViewModel ProductManifestViewModel
        {
            get
            {
                return productManifestViewModel;
            }
            // No change notification is raised when this is replaced.
            private set
            {
                //Check if a new value is passed up and the current and the new values are different
                if (productManifestViewModel != value)
                {
                    productManifestViewModel = value;
                }
            }
        }

        /// <summary>
        /// Get the certificate selection viewmodel
        /// </summary>
        public CertificateViewModel CertificateViewModel
        {
            get
            {
                return certificateViewModel;
            }
            // Public setter without notification. UpdatePayloadWithNewSource assigns it only while
            // it is null.
            set
            {
                //Check if a new value is passed up and the current and the new values are different
                if (certificateViewModel != value)
                {
                    certificateViewModel = value;
                }
            }
        }

        /// <summary>
        /// Get the underlying project data model
        /// </summary>
        public ProjectModel ProjectModel
        {
            get
            {
                return projectModel;
            }
            // Plain assignment with no notification.
            set
            {
                projectModel = value;
            }
        }

        /// <summary>
        /// Get/set the product name - This is a convenience property to get to the product name from the Project data model
        /// </summary>
        public string ProductName
        {
            get { return ProjectModel.ProductManifest.Product.Name; }
        }


        /// <summary>
        /// Get/set the product version - This is a convenience property to get to the product version from the Project data model
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return ProjectModel.ProductManifest.Product.VersionFormatted;
            }
        }

        /// <summary>
        /// Write-only switch that calls UpdatePayloadWithNewSource with the assigned value. True
        /// rebuilds the resources as for a new project, and false reloads them from the package
        /// manifest.
        /// </summary>
        internal bool UpdatePayloadWithNewFolderStructure
        {
            set
            {
                UpdatePayloadWithNewSource(value);
            }
        }

        /// <summary>
        /// Enable build only after all necessary input is obtained from user
        /// </summary>
        internal bool CanBuildProject
        {
            // Building is allowed only while the product details view model reports valid details.
            get
            {
                return productManifestViewModel.ProductDetailsViewModel.ProductDetailsValid;
            }
        }
        #endregion
        /// <summary>
        /// Backing field for IsDirty, kept in step with IsDirtyTracker through OnIsDirtyChanged.
        /// </summary>
        private bool isDirty;
    }
}

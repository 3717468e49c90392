/*
 * Drives the main window of the add-in packaging tool: it holds the open project's
 * ProjectViewModel, exposes the menu commands as lazily built RelayCommands, and keeps the
 * recent-project list both in the application settings and in a bindable collection. The open,
 * new, new-from-existing and recent-project commands first run the dirty check through
 * AskToSaveProject. They then build a ProjectModel, wrap it in a ProjectViewModel, subscribe to
 * its PropertyChanged and set CurrentViewModel so the window shows it. Once a project file exists
 * on disk, SaveDefaultApplicationSettings records it and the last used folder. Most dialogs and
 * messages go through ViewService.Instance().
 */
namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    #region NameSpaces

    using System;
    using System.Windows;
    using System.Windows.Input;
    using Properties;
    using System.IO;
    using Microsoft.Win32;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using DRAVEVIO.Robotics.Packaging;

    #endregion

    //ApplicationViewModel ViewLogic
    public class ApplicationViewModel : ObservableObject
    {
        #region Declarations and Initialization

        /// <summary>
        /// Folder name placed under the user's Personal (Documents) folder; its Projects subfolder
        /// is the fallback location whenever no usable stored path exists.
        /// </summary>
        const string ProjectDirectory = "Contoso RobotWare Add-In Packages";

        /// <summary>
        /// Backing field of the ProjectViewModel property
        /// </summary>
        ProjectViewModel projectViewModel;
        /// <summary>
        /// Bindable list of recent project paths, newest first; filled from settings in the
        /// constructor and kept in step by SaveDefaultApplicationSettings and OnOpenRecentProjects.
        /// </summary>
        ObservableCollection<string> recentProjectsCollection;

        /// <summary>
        /// ViewModel of the current view inside the MainWindow
        /// </summary>
        object currentViewModel;

        /// <summary>
        /// Find the output folder
        /// </summary>
        string outputFolder;

        /// <summary>
        /// Cached command; its CanExecute check is what fills outputFolder, which the execute
        /// handler then opens.
        /// </summary>
        RelayCommand openOutputFolderCommand;

        #region Menu CommandName
        /// <summary>
        /// Each command field below is created on the first read of its property and reused
        /// afterwards.
        /// </summary>
        RelayCommand openProjectCommand;
        RelayCommand closeProjectCommand;
        RelayCommand newProjectCommand;
        RelayCommand new7xProjectCommand;
        RelayCommand newProjectExistingCommand;

        RelayCommand exitCommand;
        RelayCommand saveProjectCommand;
        RelayCommand saveAsProjectCommand;
        RelayCommand recentProjectsClickCommand;
        RelayCommand buildProjectCommand;
        #endregion Menu CommandName
        #endregion Declarations and Initialization

        //Constructor
        public ApplicationViewModel()
        {
            // Only stored paths whose file still exists go into the displayed list; missing ones
            // stay in the settings but are not shown.
            recentProjectsCollection = new ObservableCollection<string>();

            if (Settings.Default.RecentProjectFilePaths != null && Settings.Default.RecentProjectFilePaths.Count > 0)
            {
                foreach (var value in Settings.Default.RecentProjectFilePaths)
                {
                    if (File.Exists(value))
                    {
                        recentProjectsCollection.Add(value);
                    }
                }
            }

            // Element 0 is the program path, so a second element means a project file was passed
            // on the command line; it is opened through LoadProject, which reports errors in a
            // dialog instead of throwing.
            string[] s = System.Environment.GetCommandLineArgs();
            if (s != null  && s.Length > 1)
            {
                LoadProject(s[1]);
            }
        }

        private static string GetConsolidatedString(string[] stringArray)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for(int index = 1; index < stringArray.Length; index++)
            {
                stringBuilder.Append(stringArray[index]);
                if (index < stringArray.Length - 1)
                {
                    //Add the separator except for the last one
                    stringBuilder.Append(":");
                }
            }

            return stringBuilder.ToString();
        }

        public ApplicationViewModel(string projectFileName)
        {
            // Constructor for starting with a given project file; when the process runs
            // interactively, the ViewService is created with a null argument and marked as used
            // from the console before the project loads.
            if (Environment.UserInteractive)
            {
                ViewService.CreateViewService(null);
                ViewService.Instance().FromConsole = true;
            }
            LoadProject(projectFileName);
        }

        public ObservableCollection<string> RecentProjectsCollection
        {
            get
            {
                return recentProjectsCollection;
            }
            set
            {
                // Notification is raised only when a different collection instance is assigned;
                // inserts and removals inside the collection are reported by the collection
                // itself.
                if(recentProjectsCollection != value)
                {
                    recentProjectsCollection = value;
                    RaisePropertyChanged(nameof(RecentProjectsCollection));
                }
            }
        }

        #region Method to ask and save the project
        /// <summary>
        /// Ask The User To Save Project, if yes then save
        /// </summary>
        /// <returns></returns>
        bool? AskToSaveProject()
        {
            // Returns true when the user chose Yes and the save succeeded, false for No (changes
            // are dropped), and null for Cancel or a failed save; callers treat null as the signal
            // to stop. Any other result falls to the default branch and counts as true.
            MessageBoxResult messageBoxResult = MessageBox.Show("Do you want to save changes?", DRAVEVIO.Robotics.RWAddinCreator.Properties.Resources._ProductName_, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);

            switch (messageBoxResult)
            {
                case MessageBoxResult.Yes:
                    if (!ProjectViewModel.SaveProject())
                    {
                        return null;
                    }
                    return true;

                case MessageBoxResult.No:
                    return false;

                case MessageBoxResult.Cancel:
                    return null;

                default:
                    return true;
            }
        }

        internal bool CanClose()
        {

            // No open project, or a project without unsaved changes, means closing is allowed
            // without asking.
            if(ProjectViewModel == null || (ProjectViewModel != null && !ProjectViewModel.IsDirty))
            {
                return true;
            }
            else
            {
                // Closing is blocked only when the prompt returns null (Cancel or a failed save);
                // both Yes with a successful save and No allow it.
                if(!AskToSaveProject().HasValue)
                {
                    return false;
                }
            }
            return true;

        }

        #endregion Method to ask and save the project

        /// <summary>
        /// Reference to the ProjectViewModel
        /// </summary>
        public ProjectViewModel ProjectViewModel
        {
            get
            {
                return projectViewModel;
            }
            // The setter is private, so only the open, new, close and exit paths in this class
            // replace the project; it notifies only on a real change.
            private set
            {
                if(projectViewModel != value)
                {
                    projectViewModel = value;
                    RaisePropertyChanged(nameof(ProjectViewModel));
                }
            }
        }

        /// <summary>
        /// The current view model
        /// </summary>
        public object CurrentViewModel
        {
            get
            {
                return currentViewModel;
            }

            set
            {
                // Setting this to the ProjectViewModel or to null switches what the main window
                // shows.
                if (currentViewModel != value)
                {
                    currentViewModel = value;
                    RaisePropertyChanged(nameof(CurrentViewModel));
                }
            }
        }

        #region Command handling Open Output Folder
        /// <summary>
        /// Open Output folder
        /// </summary>
        public ICommand OpenOutputFolderCommand
        {
            get
            {
                return this.openOutputFolderCommand ??
                    (this.openOutputFolderCommand = new RelayCommand(param => this.OnOpenOutputFolder(),
                                                             param => this.CanOpenOutputFolder()));
            }
        }
        private void OnOpenOutputFolder()
        {
            // outputFolder holds whatever the most recent CanOpenOutputFolder call found, so the
            // command's CanExecute check must have run before this handler.
            ViewService.Instance().StartFileExplorer(outputFolder, true);
        }

        /// <summary>
        /// Open output folder verification
        /// </summary>
        /// <returns></returns>
        private bool CanOpenOutputFolder()
        {
            if(ProjectViewModel == null)
            {
                return false;
            }
            string projFolder = ProjectViewModel.ProjectFolder;
            if (!Directory.Exists(projFolder))
            {
                return false;
            }
            else
            {
                // The field is reset before the scan so that a folder found for an earlier project
                // is not reused. Every subfolder of the project folder except the one named like
                // the project is checked for .rpk files, and if several match, the last one in
                // enumeration order wins. Example: with subfolders MyProj and Out, where Out holds
                // a.rpk, project MyProj gives outputFolder = <project folder>\Out.
                outputFolder = null;
                DirectoryInfo projectDirectory = new DirectoryInfo(projFolder);
                foreach (var directory in projectDirectory.GetDirectories())
                {
                    if (directory.Name != ProjectViewModel.ProjectName && IsDirectoryHasRpk(directory))
                    {
                        outputFolder = directory.FullName;
                    }
                }
            }

            if (outputFolder != null)
            {
                return true;
            }

            return false;
        }

        private bool IsDirectoryHasRpk(DirectoryInfo d)
        {
            FileInfo[] allFiles = d.GetFiles();
            foreach (var fileName in allFiles)
            {
                // The comparison is exact and case-sensitive, so a file ending in .RPK does not
                // count.
                if (fileName.Extension == ".rpk")
                {
                    return true;
                }
            }

            return false;
        }

        private void SaveDefaultApplicationSettings(string projFile)
        {

            // Nothing is recorded unless the project file already exists on disk.
            if (!File.Exists(Path.Combine(projFile)))
            {
                return;
            }
            // LatestProjectPath stores the parent of the project folder, which later serves as the
            // starting location for the open and new-project dialogs.
            Settings.Default.LatestProjectPath = Path.GetDirectoryName(ProjectViewModel.ProjectFolder);

            if (Settings.Default.RecentProjectFilePaths == null)
            {
                Settings.Default.RecentProjectFilePaths = new StringCollection();
            }

            if (RecentProjectsCollection == null)
            {
                RecentProjectsCollection = new ObservableCollection<string>();
            }

            // A path already in the stored list is left where it is, not moved to the front. A new
            // path goes first in both lists, and the displayed list is then cut from the end to
            // five entries: six entries give initialCount 6, RemoveAt(5), and the loop stops at 5.
            if (!Settings.Default.RecentProjectFilePaths.Contains(projFile))
            {
                Settings.Default.RecentProjectFilePaths.Insert(0, projFile);
                RecentProjectsCollection.Insert(0, projFile);
                int initialCount = RecentProjectsCollection.Count;
                while (initialCount > 5)
                {
                    RecentProjectsCollection.RemoveAt(--initialCount);
                }
                RaisePropertyChanged(nameof(RecentProjectsCollection));

            }
        }
        #endregion Command handling Open Output Folder
        #region Open Project 
        /// <summary>
        /// Open Project 
        /// </summary>
        public ICommand OpenProjectCommand
        {
            get
            {

                return openProjectCommand ??
                     (openProjectCommand = new RelayCommand(param => OnOpenProject()));
            }
        }
        private void OpenProject(string projectFilename)
        {
            // ProjectModel.Open can throw; LoadProject catches that, while OnOpenProject and
            // OnOpenRecentProjects call this without a try block.
            ProjectModel projectModel = ProjectModel.Open(projectFilename);

            // The view model is built, subscribed and shown before the settings are updated, and
            // the dirty tracker is reset as the very last step.
            ProjectViewModel = new ProjectViewModel(projectModel, false);
            ViewService.Instance().DoneValidation = true;
            ProjectViewModel.PropertyChanged += ProjectViewModel_PropertyChanged;
            CurrentViewModel = ProjectViewModel;
            SaveDefaultApplicationSettings(projectFilename);
            IsDirtyTracker.Instance.ResetIsDirty();
        }
        private void OnOpenProject()
        {
            // A dirty project triggers the save prompt; only Cancel or a failed save stops the
            // open, and No discards the changes.
            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                if(!AskToSaveProject().HasValue)
                {
                    return;
                }

            }
            string lastProjDirectory = DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath;

            // An unset or deleted LatestProjectPath falls back to
            // Documents\<ProjectDirectory>\Projects, which is created if needed so the dialog can
            // start there.
            if (string.IsNullOrEmpty(lastProjDirectory) || !Directory.Exists(lastProjDirectory))
            {
                lastProjDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                 ProjectDirectory,
                                                 "Projects");
                Utils.EnsureFolderStructure(lastProjDirectory);
            }

            string fileName;
            if (ViewService.Instance().OpenProjectFileDialog(lastProjDirectory, out fileName))
            {
                // Legacy .proj files are renamed to .rpkproj before opening.
                if (fileName.EndsWith(".proj"))
                {
                    fileName = ChangeProjectExtension(fileName);
                }
                OpenProject(fileName);
            }
        }


        public void LoadProject(string projectFileName)
        {
            try
            {
                // Used by both constructors; any exception, including one from the rename, is
                // shown through the startup error dialog instead of being thrown.
                if (projectFileName.EndsWith(".proj"))
                {
                    projectFileName = ChangeProjectExtension(projectFileName);
                }
                OpenProject(projectFileName);
            }
            catch (Exception exceptionDetails)
            {
                string message = "Loading project has following problem \n" + exceptionDetails.Message;

                ViewService.Instance().StartupErrorMessageDialog(message);
            }
        }

        private string ChangeProjectExtension(string oldProjectFilePath)
        {
            // The user is told first, and the file is moved only when no .rpkproj with the same
            // base name exists; the new path is returned in either case. Example: C:\P\a.proj
            // becomes C:\P\a.rpkproj, and if that file already exists it is opened while a.proj
            // stays untouched.
            ViewService.Instance().InformationMessageDialog("Project extension will be changed to new extension .rpkproj.\n.proj files are no longer supported by packaging tool");
            var newProjFilePath = System.IO.Path.ChangeExtension(oldProjectFilePath, ".rpkproj");
            if (!File.Exists(newProjFilePath))
            {
                File.Move(oldProjectFilePath, newProjFilePath);
            }
            return newProjFilePath;
        }
        #endregion Open Project 

        #region Close project

        /// <summary>
        /// Close Project Command
        /// </summary>
        public ICommand CloseProjectCommand
        {
            get
            {

                return closeProjectCommand ??
                     (closeProjectCommand = new RelayCommand(param => OnCloseProject(), param => CanCloseProject()));
            }
        }
        private void OnCloseProject()
        {
            // Close is cancelled on Cancel or a failed save. After a successful save, source paths
            // in the view model are turned back into relative form before the project is dropped.
            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                bool? answer = AskToSaveProject();
                if (!answer.HasValue)
                {
                    return;
                }
                if (answer == true)
                {
                    if (ProjectViewModel != null)
                    {
                        ProjectViewModel.UpdateSourceFilePathToRelative();
                    }
                }
            }
            CloseProjectInternal();
        }

        private void CloseProjectInternal()
        {
            // Shared by the close path and the two new-project paths; it does nothing when no
            // project is open.
            if (ProjectViewModel == null)
            {
                return;
            }

            // The handler is detached before the reference is cleared, so the closed view model no
            // longer raises ProjectViewModel notifications on this object.
            ProjectViewModel.PropertyChanged -= ProjectViewModel_PropertyChanged;
            ProjectViewModel = null;
            CurrentViewModel = null;
            // Settings are persisted on every close, and ProjectViewModel is raised again even
            // when the setter has already done so.
            Settings.Default.Save();
            RaisePropertyChanged("ProjectViewModel");
        }

        private bool CanCloseProject()
        {
            return ProjectViewModel != null;
        }
        /// <summary>
        /// New Project Command
        /// </summary>
        public ICommand NewProjectCommand
        {

            get
            {
                if (newProjectCommand == null)
                {
                    newProjectCommand = new RelayCommand(param => OnNewProject6X());
                }
                return newProjectCommand;
            }
        }
        public ICommand New7xProjectCommand
        {
            get
            {
                if (new7xProjectCommand == null)
                {
                    new7xProjectCommand = new RelayCommand(param => OnNewProject7X());
                }
                return new7xProjectCommand;
            }
        }
        private void OnNewProject6X()
        {

            // The RobotWare version choice is stored on the shared ViewService before the common
            // OnNewProject path runs; OnNewProject7X does the same with true.
            ViewService.Instance().IsRobotWare7Addin = false;
            OnNewProject();
        }

        private void OnNewProject7X()
        {
            ViewService.Instance().IsRobotWare7Addin = true;
            OnNewProject();
        }

        private void OnNewProject()
        {
            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                if(!AskToSaveProject().HasValue)
                {
                    return;
                }
            }

            // Starts from LatestProjectPath when that folder exists; otherwise it uses the default
            // Projects folder, created if missing.
            string projectLocation = string.Empty;
            if (Directory.Exists(DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath))
            {
                projectLocation = DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath;
            }


            if (String.IsNullOrEmpty(projectLocation) || !Directory.Exists(projectLocation))
            {
                projectLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                 ProjectDirectory,
                                                 "Projects");
                Utils.EnsureFolderStructure(projectLocation);
            }
            
            // Proposes the first free numbered name: if folders Project1 and Project2 exist, the
            // loop stops at 3 and suggests Project3.
            var projectName = "Project";
            int existingProjectId = 1;
            while (true)
            {
                if (Directory.Exists(Path.Combine(projectLocation, projectName + existingProjectId.ToString())))
                {
                    existingProjectId++;
                    continue;
                }
                break;
            }
            projectName = projectName + existingProjectId.ToString();

            // The dialog may change both the name and the location, and cancelling it ends the
            // command without touching the current project. If the chosen folder exists and the
            // user declines in the error dialog, the dialog is shown again. If the user accepts,
            // the folder is deleted recursively; a failed delete is reported, but creation still
            // goes on.
            while (true)
            {
                bool isValidName = ViewService.Instance().NewProjectDialog(ref projectName, ref projectLocation);
                if (isValidName == false)
                {
                    return;
                }

                if (Directory.Exists(Path.Combine(projectLocation, projectName)))
                {
                    if (!ViewService.Instance().ProjectExistErrorDialog(projectName))
                    {
                        continue;
                    }

                    try
                    {
                        Directory.Delete(Path.Combine(projectLocation, projectName), true);
                    }
                    catch (Exception exceptionDetails)
                    {
                        string message = "Cleanup incomplete in project directory. \n" + exceptionDetails.Message;
                        ViewService.Instance().ErrorMessageDialog(message);
                    }
                }
                break;
            }

            // close last opened project
            CloseProjectInternal();

            // The previous project is closed just above, only after a name is settled, so a
            // cancelled dialog leaves it open. If the location cannot be created, the command ends
            // quietly with no project open.
            try
            {
                Utils.EnsureFolderStructure(projectLocation);
            }
            catch
            {
                return;
            }
            
            var projectFolder = Path.Combine(projectLocation, projectName);
            // The model is created at <location>\<name>\<name> without an extension; the project
            // file path built below adds .rpkproj, e.g. Projects\Project3\Project3.rpkproj.
            ProjectModel projectModel = ProjectModel.CreateNewProject(Path.Combine(projectFolder, projectName));

            // Passes true here, while OpenProject and the existing-add-in path pass false.
            ProjectViewModel = new ProjectViewModel(projectModel, true);
            ViewService.Instance().DoneValidation = true;
            ProjectViewModel.PropertyChanged += ProjectViewModel_PropertyChanged;
            CurrentViewModel = ProjectViewModel;

            string projFile = Path.Combine(projectFolder, projectName);
            projFile = projFile + ".rpkproj";
            // A new project is saved right away, so its file exists on disk when the settings
            // record it in the recent list.
            OnSaveProject();
            SaveDefaultApplicationSettings(projFile);
        }

        private void ProjectViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to IsDirty and IsSaved are forwarded as a change of ProjectViewModel, so
            // bindings that go through this object are refreshed.
            if (e.PropertyName == "IsDirty")
            {
                RaisePropertyChanged("ProjectViewModel");
            }
            if (e.PropertyName == "IsSaved")
            {
                RaisePropertyChanged("ProjectViewModel");
            }
        }

        /// <summary>
        /// Command handling new project from existing rpk file.
        /// </summary>
        public ICommand NewProjectExistingCommand
        {
            get
            {
                return this.newProjectExistingCommand ??
                    (this.newProjectExistingCommand = new RelayCommand(async (param) => await this.OnNewProjectExisting()));
            }
        }

        /// <summary>
        /// Executes command for new project from existing rpk file.
        /// </summary>
        async Task OnNewProjectExisting()
        {

            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                if (!AskToSaveProject().HasValue)
                {
                    return;
                }
            }

            string projectLocation = string.Empty;
            if (Directory.Exists(DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath))
            {
                projectLocation = DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath;
            }

            // LatestAddOptPath remembers the last add-in source folder; like the project location,
            // it falls back to the default Projects folder.
            string sourceLocation = Robotics.RWAddinCreator.Properties.Settings.Default.LatestAddOptPath;

            if (String.IsNullOrEmpty(projectLocation) || !Directory.Exists(projectLocation))
            {

                projectLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                 ProjectDirectory,
                                                 "Projects");
                Utils.EnsureFolderStructure(projectLocation);
            }

            if (String.IsNullOrEmpty(sourceLocation) || !Directory.Exists(sourceLocation))
            {
                sourceLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                 ProjectDirectory,
                                                 "Projects");
                Utils.EnsureFolderStructure(sourceLocation);
            }

            // The dialog can change the name, both folders and whether files are copied. Both
            // folders are written to settings after every accepted dialog, even when the name then
            // turns out to be taken.
            string projectName = "Your Project";
            bool copyFiles = true;
            while (true)
            {

                bool isValid = ViewService.Instance().NewProjectFromExistingAddinDialog(ref projectName, ref projectLocation, ref sourceLocation, ref copyFiles);
                if (isValid == false)
                {
                    return;
                }
                DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath = projectLocation;
                DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestAddOptPath = sourceLocation;

                // When the target folder exists and the user agrees to replace it, it is cleared
                // on worker threads; declining returns to the dialog.
                if (Directory.Exists(Path.Combine(projectLocation, projectName)))
                {
                    if (!ViewService.Instance().ProjectExistErrorDialog(projectName))
                    {
                        continue;
                    }

                    string source = null;
                    string destination = null;

                    try
                    {
                        // The existing folder is first renamed to "<name>_removed" and then
                        // deleted, so the target name becomes free even if the delete is slow. If
                        // the rename fails, the error is shown and no project is created.
                        await Task.Run(() =>
                       {
                           source = Path.Combine(projectLocation, projectName);
                           destination = Path.Combine(projectLocation, projectName + "_removed");
                           Directory.Move(source, destination);
                       });




                    }
                    catch (IOException exceptionDetails)
                    {
                        string text = "Access problem with the source or destination folder.\n Source: " + source + "\n Destination: " + destination + "\n" + exceptionDetails.Message;
                        ViewService.Instance().ErrorMessageDialog(text);
                        return;
                    }

                    await Task.Run(() =>
                    {

                        Directory.Delete(Path.Combine(projectLocation, projectName + "_removed"), true);

                    });


                }
                break;
            }

            // close last opened project
            CloseProjectInternal();

            try
            {
                Utils.EnsureFolderStructure(projectLocation);
            }
            catch
            {
                return;
            }


            var projectFolder = Path.Combine(projectLocation, projectName);
            var resourceFolderName = projectName;

            // With copyFiles set, the source is copied into <location>\<name>\<name> and that copy
            // becomes the source for the model; without it, the model reads the original source
            // folder directly.
            if (copyFiles)
            {
                // A failed copy is reported, and no project is made from the partial copy.
                string copyError = await Task.Run(() =>
                {
                    //Instantiate the progress model and set the initial values.
                    AddFilesProgressViewModel progress = new AddFilesProgressViewModel() { ProgressState = ProgressState.Preparing };
                    //Add the preparing window

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewService.Instance().AddFilesProgress(progress);
                    });

                    try
                    {
                        // Returning the message instead of throwing lets the error be shown on the
                        // UI side after the await; the finally block completes the progress on
                        // both paths.
                        DirectoryCopyWithProgress(progress, sourceLocation, Path.Combine(projectFolder, resourceFolderName));
                        return null;
                    }
                    catch (Exception exceptionDetails)
                    {
                        return exceptionDetails.Message;
                    }
                    finally
                    {
                        progress.OnProgressCompleted();
                    }
                });

                if (copyError != null)
                {
                    ViewService.Instance().ErrorMessageDialog("Not able to copy the add-in files due to following error. \n" + copyError);
                    return;
                }

                sourceLocation = Path.Combine(projectFolder, resourceFolderName);
            }

            // The extension is added only once: MyAddin becomes MyAddin.rpkproj, while
            // MyAddin.rpkproj is left as it is.
            if (!Path.HasExtension(projectName) || !Path.GetExtension(projectName).Equals(".rpkproj"))
            {
                projectName += ".rpkproj";
            }
            ProjectModel projectModel = null;
            try
            {
                projectModel = ProjectModel.CreateFromExisting(Path.Combine(projectFolder, projectName), sourceLocation);

                // A null model ends the command silently, and exceptions are shown as an error;
                // either way the previous project has already been closed above.
                if (projectModel == null)
                {
                    return;
                }
            }
            catch (Exception exceptionDetails)
            {
                ViewService.Instance().ErrorMessageDialog("Not able to open existing source data due to following error. \n" + exceptionDetails.Message);
                return;
            }

            // The conversion flag is on while the view model is built from the model and is turned
            // off just before the first save.
            projectModel.IsExistingAdditionalOptionConversion = true;

            ProjectViewModel = new ProjectViewModel(projectModel, false);

            ViewService.Instance().DoneValidation = true;
            ProjectViewModel.PropertyChanged += ProjectViewModel_PropertyChanged;
            // projectViewModel is the backing field of the same object just assigned through the
            // property.
            projectViewModel.ProductManifestViewModel.BoolCreatedFromExisting = true;
            CurrentViewModel = ProjectViewModel;

            string projFile = Path.Combine(projectFolder, projectName);

            // projectName already ends in .rpkproj at this point, so this check finds the
            // extension and leaves projFile unchanged.
            if (!Path.HasExtension(projFile) || !Path.GetExtension(projFile).Equals(".rpkproj"))
            {
                projFile += ".rpkproj";
            }
            
            projectModel.IsExistingAdditionalOptionConversion = false;
            // Saving through the model writes the project file, which
            // SaveDefaultApplicationSettings needs to exist before it records the path.
            projectModel.Save();
            SaveDefaultApplicationSettings(projFile);
        }

        /// <summary>
        /// Copies the given source directory to the given destination location with the progress info.
        /// </summary>
        /// <param name="progressInfo">Indicates the progress information.</param>
        /// <param name="sourceDirName">Indicates source location.</param>
        /// <param name="destDirName">Indicates destination location.</param>
        private static void DirectoryCopyWithProgress(IProgressInfo progressInfo, string sourceDirName, string destDirName)
        {
            // All files in all subfolders are listed up front, which gives the total for the
            // percentage; empty folders are not recreated because only file paths are walked.
            string[] allFiles = Directory.GetFiles(sourceDirName, "*.*", SearchOption.AllDirectories);

            long copiedFilesNumber = 0;
            long totalFilesNumber = allFiles.Length;

            // Trailing separators are trimmed so the +1 below always skips exactly one separator.
            // Example: source C:\src\ gives length 6, and C:\src\a\b.txt yields the relative path
            // a\b.txt.
            int sourceDirNameLength = sourceDirName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length;

            progressInfo.ProgressState = ProgressState.Progressing;

            // Go from top directory and recursively copy the directories with files.
            foreach (string fileName in allFiles)
            {

                var fileNameWithExtn = Path.GetFileName(fileName);
                // Extract the relative path of the file
                string destSubstring = fileName.Substring(sourceDirNameLength + 1);

                // Get the destination substring based on the Source Dir name length.
                string destinationFilename = Path.Combine(destDirName, destSubstring);

                Utils.EnsureFolderStructure(Path.GetDirectoryName(destinationFilename));

                // File.Copy without overwrite throws when the destination file exists; the caller
                // turns that into an error message.
                File.Copy(fileName, destinationFilename);

                copiedFilesNumber++;
                progressInfo.ProgressText = Path.GetFileName(fileNameWithExtn);
                // Percent after each file: 3 of 4 gives 75, and 1 of 3 gives 33.33, which
                // Convert.ToInt32 rounds to 33. With zero files the loop never runs, so no
                // division takes place.
                progressInfo.ProgressValue = Convert.ToInt32(decimal.Divide(copiedFilesNumber, totalFilesNumber) * 100);
            }
        }
        #endregion Close project

        #region Exit button handler

        /// <summary>
        /// Exit from the application
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                return this.exitCommand ?? (this.exitCommand = new RelayCommand(param => this.OnExitProject()));
            }
        }
        //Exit the project and exit the application
        private void OnExitProject()
        {
            // Same prompt as close: after Yes with a successful save, source paths are made
            // relative again, and Cancel or a failed save keeps the application running.
            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                bool? answer = AskToSaveProject();
                if (!answer.HasValue)
                {
                    return;
                }
                if (answer == true)
                {
                    if (ProjectViewModel != null)
                    {
                        ProjectViewModel.UpdateSourceFilePathToRelative();
                    }
                }
            }

            // The project is dropped, the settings are saved, and then the WPF application shuts
            // down.
            ProjectViewModel = null;
            Settings.Default.Save();
            Application.Current.Shutdown();
        }
        #endregion Exit button handler

        #region SaveProject
        /// <summary>
        /// Saves Project
        /// </summary>
        public ICommand SaveProjectCommand
        {
            get
            {
                return this.saveProjectCommand ??
                    (this.saveProjectCommand = new RelayCommand(param => this.OnSaveProject(), param => this.CanSaveProject()));
            }
        }
        /// <summary>
        /// Save project if available
        /// </summary>
        private void OnSaveProject()
        {
            // IsDirty is cleared only when SaveProject reports success, so a failed save keeps the
            // project marked as changed.
            if (ProjectViewModel != null && ProjectViewModel.SaveProject())
            {
                projectViewModel.IsDirty = false;
            }
        }

        private bool CanSaveProject()
        {
            return ProjectViewModel != null;
        }
        #endregion SaveProject

        #region SaveAsProject

        public ICommand SaveAsProjectCommand
        {
            get
            {
                return this.saveAsProjectCommand ??
                    (this.saveAsProjectCommand = new RelayCommand(param => OnSaveAsProject(), param => CanSaveAsProject()));
            }
        }
        private void OnSaveAsProject()
        {
            try
            {
                string projectName = string.Empty;
                // A blank project name is replaced with YourProject as the suggestion in the
                // dialog.
                if (string.IsNullOrWhiteSpace(projectViewModel.ProjectName))
                {
                    projectName = "YourProject";
                }
                else
                {
                    projectName = projectViewModel.ProjectName;
                }

                // if any project property exception occurs, it will not allow user to save the project
                if(!ViewService.Instance().DoneValidation)
                {
                    ViewService.Instance().ErrorMessageDialog(DRAVEVIO.Robotics.RWAddinCreator.Properties.Resources.validationMessage);
                    return;
                }
                string projectFolder = null;
                // The dialog fills projectFolder and may change the name; the name is applied to
                // the view model before SaveAsProject copies from the current folder.
                if (!ViewService.Instance().SaveAsProjectDialog(ref projectName, ref projectFolder))
                {
                    return; // dialog cancelled - do nothing
                }

                string sourceFolder = System.IO.Path.Combine(new string[] { projectViewModel.ProjectModel.ProjectFolderPath });
                // IsDirty is cleared for the SaveAsProject call and set back to true afterwards,
                // whatever that call returns.
                projectViewModel.IsDirty = false;

                this.ProjectViewModel.ProjectName = projectName;
                bool didSaveAs = ProjectViewModel.SaveAsProject(projectFolder, projectName, sourceFolder);

                projectViewModel.IsDirty = true;

                if (!didSaveAs)
                {
                    return;
                }

                // After a successful copy, the project is saved at the new place and recorded in
                // the recent list. Its source paths are made absolute, and each payload source is
                // pointed into the new project folder.
                if (ProjectViewModel.SaveProject())
                {
                    string projFile = Path.Combine(projectFolder, projectName);

                    projFile = projFile + ".rpkproj";

                    SaveDefaultApplicationSettings(projFile);

                    // replace relative source paths with absolute paths
                    ProjectViewModel.UpdateSourceFilePathToAbsolute();

                    // Point the payload sources to the new location
                    foreach (ManifestPayload payload in ProjectViewModel.ProjectModel.PackageManifest.Payloads)
                    {
                        foreach (ManifestPayloadFile payloadFile in payload.Files)
                        {
                            // version.xml maps to <folder>\<name>\version.xml. Other files keep
                            // the part of Destination from its first backslash on, so Destination
                            // Files\a.dll becomes <folder>\<name>\a.dll; that file must exist, or
                            // FileNotFoundException is thrown.
                            if (payloadFile.Destination.Equals("version.xml"))
                            {
                                payloadFile.Source = System.IO.Path.Combine(ProjectViewModel.ProjectFolder, ProjectViewModel.ProjectName, "version.xml");
                            }
                            else
                            {
                                var formattedFiles = System.IO.Path.Combine(ProjectViewModel.ProjectFolder, ProjectViewModel.ProjectName) + payloadFile.Destination.Substring(payloadFile.Destination.IndexOf("\\"));

                                if (File.Exists(formattedFiles))
                                {
                                    payloadFile.Source = formattedFiles;
                                }
                                else
                                {
                                    throw new System.IO.FileNotFoundException(formattedFiles);
                                }
                            }
                        }
                    }
                    ProjectViewModel.UpdatePayloadWithNewFolderStructure = false;

                }

                string txt = "  Project saved in new location successfully. \n  Saved location: " + projectViewModel.ProjectFolder;
                ViewService.Instance().InformationMessageDialog(txt);
            }
            catch 
            {
                // Any exception in the whole sequence, including a missing payload file, ends here
                // as one generic failure message; the finally block still turns source paths back
                // into relative form.
                string text = "  Project save to new location failed.";
                ViewService.Instance().ErrorMessageDialog(text);
            }
            finally
            {
                this.ProjectViewModel.UpdateSourceFilePathToRelative();

            }
        }

   
        private bool CanSaveAsProject()
        {
            return ProjectViewModel != null;
        }
        #endregion SaveAsProject

        //Method to implement clicking of recent project option
        public ICommand RecentProjectsClickCommand
        {
            get
            {
                if (recentProjectsClickCommand == null)
                {
                    // The command parameter is the clicked path, passed straight to the handler.
                    recentProjectsClickCommand = new RelayCommand(OnOpenRecentProjects);
                }
                
                return recentProjectsClickCommand;
            }
        }

        //Method to open recent project based on settings stored in the properties folder
        private void OnOpenRecentProjects(object recentFilePath)
        {
            if (ProjectViewModel != null && ProjectViewModel.IsDirty)
            {
                if (!AskToSaveProject().HasValue)
                {
                    return;
                }

            }

            // Convert.ToString turns a null parameter into an empty string, which fails
            // File.Exists and takes the error path.
            string recentFilePathDetails = Convert.ToString(recentFilePath);
            if (File.Exists(recentFilePathDetails))
            {
                OpenProject(recentFilePathDetails);
            }
            else
            {
                string errorMessage = "The file or folder '" + recentFilePathDetails + "' cannot be opened. The reference will be removed from the Recent list";
                ViewService.Instance().ErrorMessageDialog(errorMessage);
                // A missing file is removed from both the stored settings list and the displayed
                // collection.
                Settings.Default.RecentProjectFilePaths.Remove(recentFilePathDetails);
                recentProjectsCollection.Remove(recentFilePathDetails);
            }
        }
        #region Method to call build project

        /// <summary>
        /// Build Project Command
        /// </summary>
        public ICommand BuildProjectCommand
        {
            get
            {

                return buildProjectCommand ??
                     (buildProjectCommand = new RelayCommand(param => OnBuildProject(), param => CanBuildProject()));
            }
        }
        private void OnBuildProject()
        {
            if (ProjectViewModel != null)
            {
                // After the build, LatestProjectPath is set to the parent of the project folder,
                // as when a project is opened.
                ProjectViewModel.BuildProject();
                DRAVEVIO.Robotics.RWAddinCreator.Properties.Settings.Default.LatestProjectPath = Path.GetDirectoryName(ProjectViewModel.ProjectFolder);
            }
        }

        private bool CanBuildProject()
        {
            // Build is offered only with an open project whose view model reports that it can
            // build.
            return ProjectViewModel != null && ProjectViewModel.CanBuildProject;
        }
        #endregion Method to call build project
    }
}

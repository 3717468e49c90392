namespace DRAVEVIO.Robotics.RWAddinCreator
{
    using System;
    using System.Linq;
    using System.Windows;
    using DRAVEVIO.Robotics.Packaging;

    using DRAVEVIO.Robotics.RWAddinCreator.Properties;
    using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
    using Microsoft.Win32;

    /// <summary>
    /// Provides functionality for creating widows and message boxes.
    /// </summary>
    public class ViewService : IView
    {
        /// <summary>
        /// The instance of the parent window.
        /// </summary>
        private readonly Window window;

        /// <summary>
        /// The static instance of this class for the singleton pattern.
        /// </summary>
        private static IView serviceInstance;

        /// <summary>
        /// Shows whether the view service participate every save/export action or not,
        /// removes the carriage return characters.
        /// <para>TRUE: show the warning dialog before the save/export action,
        /// only export if the user confirms it.</para>
        /// </summary>
        private bool doneValidation = true;

        /// <summary>
        /// Progress window when adding files to the tree.
        /// </summary>
        private AddFilesProgressWindow addFilesProgressBarWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewService"/> class.
        /// </summary>
        /// <param name="window">
        /// The window from where it is creating a child window.
        /// </param>
        private ViewService(Window window)
        {
            // A null window is how console mode is detected; every message method later branches
            // on FromConsole to throw or print instead of showing a window.
            if (window == null)
            {
                FromConsole = true;
            }
            else
            {
                FromConsole = false;
            }

            // Stored even when null, so in console mode dialogs that are still opened get no
            // owner.
            this.window = window;
        }

        /// <summary>
        /// Takes out a value whether the view service participate every save/export action or not,
        /// removes the carriage return characters.
        /// <para>TRUE: does not show the warning dialog before the save/export action, 
        /// directly export. FALSE: show the warning dialog before the save/export action, 
        /// only export if the user confirms it</para>
        /// </summary>
        public bool DoneValidation
        {
            get
            {
                return doneValidation;
            }

            set
            {
                // Assigns only on change; there is no notification, so the guard has no observable
                // effect beyond skipping a redundant write.
                if (value != doneValidation)
                {
                    doneValidation = value;                    
                }
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="ViewService"/> using a specified <see cref="IDialogService"/> instance.
        /// </summary>
        /// <param name="window">The window from which child windows will be invoked.</param>
        internal static void CreateViewService(Window window)
        {
            // The first call wins: a later call with a real window is ignored once an instance
            // exists, so the GUI must create the service before anything calls Instance().
            if (serviceInstance == null)
            {
                serviceInstance = new ViewService(window);
            }
        }

        /// <summary>
        /// Retrieves a reference to an instance of <see cref="ViewService"/> implementing <see cref="IView"/>.
        /// </summary>
        /// <returns>An instance of a service implementing <see cref="IView"/>.</returns>
        internal static IView Instance()
        {
            if (serviceInstance == null)
            {
                // Reaching here without a prior CreateViewService builds a windowless instance,
                // which fixes FromConsole to true for the rest of the process.
                CreateViewService(null);
            }

            return ViewService.serviceInstance;
        }

        /// <summary>
        /// Sets the <see cref="IsEditCommandExecuted"/> property dependent on the selected menu item.
        /// <para>If the user selects Undo menu or Redo menu, it returns false.</para>
        /// </summary>
        /// <returns>Boolean false, if the user selects Undo menu or Redo menu.</returns>
        public bool IsEditCommandExecuted { get; set; } = false;

        /// <summary>
        /// Gets or sets the value whether the application is running from console mode.
        /// <para>If the application is running in command line mode, then true else false.</para>
        /// </summary>
        public bool FromConsole { get; set; }

        /// <summary>
        /// Gets or sets the value whether RobotWare 7 addin is created.
        /// <para>Set based on the "Show Addin template content" .</para>
        /// </summary>
        public bool IsRobotWare7Addin { get; set; } = false;

        /// <summary>
        /// Rename dialog to rename a file or an folder.
        /// </summary>
        /// <param name="existingName">The existing name of the file or folder.</param>
        /// <param name="newName">The new name of the file or folder.</param>
        /// <returns>Boolean value.</returns>
        private bool RenameDialog(string existingName, out string newName)
        {
            // The current name is passed as the default input so the user edits it rather than
            // retyping it.
            InputWindow inputWindow = new InputWindow("Rename", "Enter a new name.", $"Provide new name for '{existingName}'", existingName)
            {
                Owner = window
            };
            // ShowDialog returns a nullable bool; closing the window without accepting gives false
            // or null, both treated as cancel.
            if (inputWindow.ShowDialog() == true)
            {
                newName = inputWindow.InputValue;
                return true;
            }
            // Callers get an empty string, not null, on cancel, and must rely on the return value
            // rather than the name.
            newName = "";
            return false;
        }

        /// <summary>
        /// New dialog to create a new file or a folder.
        /// </summary>
        /// <param name="caption">The caption of the new dialog.</param>
        /// <param name="instructionText">The instruction text.</param>
        /// <param name="text">The display text</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="inputValue">The new input value.</param>
        /// <returns>Boolean value.</returns>
        private bool NewDialog(string caption, string instructionText, string text, string defaultValue, out string inputValue)
        {
            InputWindow inputWindow = new InputWindow(caption, instructionText, text, defaultValue)
            {
                Owner = window
            };
            // Only an explicit true from ShowDialog counts as accepted.
            if (inputWindow.ShowDialog() == true)
            {
                inputValue = inputWindow.InputValue;
                return true;
            }
            // An empty string on cancel, matching RenameDialog.
            inputValue = "";
            return false;
        }

        /// <summary>
        /// New project dialog window.
        /// </summary>
        /// <param name="folderName">Output name of the new project folder.</param>
        /// <returns>Boolean value if New Project dialog window value will be returned or not.</returns>
        public bool NewFolderDialog(string defaultFolderName, out string folderName) =>
            NewDialog("New Folder", "Enter a new folder name.", "Provide a name for the new folder.", defaultFolderName, out folderName);
        
        /// <summary>
        /// Rename file dialog window.
        /// </summary>
        /// <param name="existingFileName">The name of the existing file.</param>
        /// <param name="newFileName">Output name of the new file.</param>
        /// <returns>Boolean value if Open File Explorer folder dialog window value will be returned or not.</returns>
        public bool RenameFileDialog(string existingFileName, out string newFileName) => RenameDialog(existingFileName, out newFileName);

        /// <summary>
        /// Rename folder dialog window.
        /// </summary>
        /// <param name="existingFolderName">The name of the existing folder.</param>
        /// <param name="newFolderName">Output name of the new folder.</param>
        /// <returns>Boolean value if Save folder dialog window value will be returned or not.</returns>
        public bool RenameFolderDialog(string existingFolderName, out string newFolderName) => RenameDialog(existingFolderName, out newFolderName);

        /// <summary>
        /// New category dialog window.
        /// </summary>
        /// <param name="defaultCategoryName">The default category name.</param>
        /// <param name="categoryName">Output name of the category.</param>
        /// <returns>Boolean value if New Category dialog window value will be returned or not.</returns>
        public bool NewCategoryDialog(string defaultCategoryName, out string categoryName) =>
            NewDialog("New Category", "Enter a new category name.", "Provide a name for the new category.", defaultCategoryName, out categoryName);

        /// <summary>
        /// New group dialog window.
        /// </summary>
        /// <param name="defaultGroupName">The default group name.</param>
        /// <param name="groupName">Output name of the group.</param>
        /// <returns>Boolean value if New group dialog window value will be returned or not.</returns>
        public bool NewGroupDialog(string defaultGroupName, out string groupName) =>
            NewDialog("New Group", "Enter a new group name.", "Provide a name for the new group.", defaultGroupName, out groupName);

        /// <summary>
        /// New feature dialog window.
        /// </summary>
        /// <param name="defaultFeatureName">The default feature name.</param>
        /// <param name="featureName">Output name of the feature.</param>
        /// <returns>Boolean value if New feature dialog window value will be returned or not.</returns>
        public bool NewFeatureDialog(string defaultFeatureName, out string featureName) =>
            NewDialog("New Feature", "Enter a new feature name.", "Provide a name for the new feature.", defaultFeatureName, out featureName);

        /// <summary>
        /// Rename category dialog window.
        /// </summary>
        /// <param name="existingCategoryName">The name of the existing category.</param>
        /// <param name="newCategoryName">Output name of the new category.</param>
        /// <returns>Boolean value if rename category dialog window value will be returned or not.</returns>
        public bool RenameCategoryDialog(string existingCategoryName, out string newCategoryName) => RenameDialog(existingCategoryName, out newCategoryName);

        /// <summary>
        /// Rename folder dialog window.
        /// </summary>
        /// <param name="existingGroupName">The name of the existing group.</param>
        /// <param name="newGroupName">Output name of the new group.</param>
        /// <returns>Boolean value if Save folder dialog window value will be returned or not.</returns>
        public bool RenameGroupDialog(string existingGroupName, out string newGroupName) => RenameDialog(existingGroupName, out newGroupName);

        /// <summary>
        /// Rename feature dialog window.
        /// </summary>
        /// <param name="existingFeatureName">The name of the existing feature.</param>
        /// <param name="newFeatureName">Output name of the new feature.</param>
        /// <returns>Boolean value if Save folder dialog window value will be returned or not.</returns>
        public bool RenameFeatureDialog(string existingFeatureName, out string newFeatureName) => RenameDialog(existingFeatureName, out newFeatureName);

        /// <summary>
        /// New project dialog window.
        /// </summary>
        /// <param name="projectName">Output name of the new project.</param>
        /// <param name="projectLocation">Output location of the new project.</param>
        /// <returns>Boolean value if New Project dialog window value will be returned or not.</returns>
        public bool NewProjectDialog(ref string projectName, ref string projectLocation)
        {
            NewProjectWindow newProjectDialog = new NewProjectWindow(projectName, projectLocation)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = window
            };

            // The ref arguments seed the dialog and are overwritten with its result.
            if (newProjectDialog.ShowDialog() == true)
            {
                projectName = newProjectDialog.ProjectName;
                projectLocation = newProjectDialog.ProjectLocation;
                return true;
            }
            // On cancel both ref values are cleared to null, so the caller loses the values it
            // passed in.
            projectName = null;
            projectLocation = null;
            return false;
        }

        /// <summary>
        /// New project from existing addin dialog window.
        /// </summary>
        /// <param name="projectName">Output name of the new project.</param>
        /// <param name="projectLocation">Output location of the new project.</param>
        /// <param name="sourceLocation">Output source location of the new project.</param>
        /// <param name="copyFiles"> Output copy of files of the new project.</param>
        /// <returns>Boolean value if New Project From Existing Addin dialog window value will be returned or not.</returns>
        public bool NewProjectFromExistingAddinDialog(
            ref string projectName,
            ref string projectLocation,
            ref string sourceLocation,
            ref bool copyFiles)
        {
            NewProjectFromExistingAddinWindow newProjectFromExistingAddinDialog =
                new NewProjectFromExistingAddinWindow(projectName, projectLocation, sourceLocation, copyFiles)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = window
                };

            // All four ref values are replaced from the dialog only when it is accepted.
            if (newProjectFromExistingAddinDialog.ShowDialog() == true)
            {
                projectName = newProjectFromExistingAddinDialog.ProjectName;
                projectLocation = newProjectFromExistingAddinDialog.ProjectLocation;
                sourceLocation = newProjectFromExistingAddinDialog.SourceLocation;
                copyFiles = newProjectFromExistingAddinDialog.CopyFiles;
                return true;
            }
            // On cancel every ref value is reset, including copyFiles to false, discarding what
            // the caller passed in.
            projectName = null;
            projectLocation = null;
            sourceLocation = null;
            copyFiles = false;
            return false;
        }

        /// <summary>
        /// New project dialog window.
        /// </summary>
        /// <param name="projectName">Output name of the new project based on the selection of the save folder dialog window</param>
        /// <param name="projectLocation">Output location of the new project based on the selection of the save folder dialog window</param>
        /// <returns>Boolean value if New Project dialog window value will be returned or not.</returns>
        public bool SaveAsProjectDialog(ref string projectName, ref string projectLocation)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                FileName = projectName,
                DefaultExt = ".rpkproj",
                Filter = "Project Files .rpkproj|*.rpkproj"
            };

            // GetValueOrDefault maps a null result to false, so only an accepted dialog proceeds.
            if (dlg.ShowDialog().GetValueOrDefault() == true)
            {
                string filename = dlg.FileName;
                // With any other extension the ref values stay unchanged yet the method still
                // returns true, so the caller keeps the previous name and location.
                if (filename.EndsWith(".rpkproj") || filename.EndsWith(".proj"))
                {
                    projectName = System.IO.Path.GetFileNameWithoutExtension(filename);
                    projectLocation = System.IO.Path.GetDirectoryName(filename);
                    // For a project file that does not yet exist, a subfolder named after the
                    // project is appended. Saving to C:\Work\Demo.rpkproj gives name Demo and
                    // location C:\Work\Demo; if the file exists the location stays C:\Work.
                    if (!System.IO.File.Exists(filename))
                    {
                        projectLocation = System.IO.Path.Combine(projectLocation, projectName);
                    }
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Open multiselect file dialog window.
        /// </summary>
        /// <param name="fileNames">Output selected files of the project tree node</param>
        /// <returns>Boolean value if Open multi selected file dialog window values will be returned or not.</returns>
        public bool OpenMultiSelectFileDialog(out string[] fileNames, string projectLocation)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                Title = "Select Files",
                Multiselect = true,
                Filter = "All Files (*.*)|*.*"
            };
            
            if (openFileDlg.ShowDialog(window).GetValueOrDefault() == true)
            {
                fileNames = openFileDlg.FileNames;

                // An accepted dialog with no files still counts as a cancel and yields null.
                if (fileNames != null && fileNames.Length > 0)
                {
                    return true;
                }                 
            }

            // Reached on cancel as well as on an empty selection.
            fileNames = null;
            return false;
        }

        /// <summary>
        /// Open multiselect folder dialog window.
        /// </summary>
        /// <param name="folderNames">Output name of the selected folders</param>
        /// <returns>Boolean value if Save folder dialog window value will be returned or not.</returns>
        public bool OpenMultiSelectFolderDialog(out string[] folderNames, string projectLocation)
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
            {
                Title = "Select folders",
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = true,
                ShowPlacesList = true
            };

            if (dialog.ShowDialog(window) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // The folder picker returns a sequence; it is copied to an array to fit the out
                // parameter.
                folderNames = dialog.FileNames.ToArray();

                // Throws if projectLocation is null, empty, invalid, or a root path whose Parent
                // is null.
                System.IO.DirectoryInfo[] dirs = new System.IO.DirectoryInfo(projectLocation).Parent.GetDirectories();
                // The result is not used and does not affect the return value; only the first
                // selected folder is checked.
                bool isFolderOk = IsFolderFromParent(folderNames[0].ToString(), dirs);

                return true;
            }

            folderNames = null;
            return false;
        }

        /// <summary>
        /// Checks if a folder path is inside the given directories
        /// </summary>
        /// <param name="path">The name of the folder path</param>
        /// <param name="dirs">The array of directory</param>
        /// <returns>Boolean value.</returns>
        bool IsFolderFromParent(string path, System.IO.DirectoryInfo[] dirs)
        {
            foreach (System.IO.DirectoryInfo dir in dirs)
            {
                // A plain suffix match on the text, so a path ending in "OldData" matches a
                // directory named "Data", and path separators are not considered.
                if (path.EndsWith(dir.Name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Open project file dialog window.
        /// </summary>
        /// <param name="fileName">Output name of the select project file.</param>
        /// <returns>Boolean value if Open project file dialog window value will be returned or not.</returns>
        public bool OpenProjectFileDialog(string defaultProjectLocation, out string fileName)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                Title = "Select Project",
                Multiselect = false,
                Filter = "Project Files .rpkproj|*.rpkproj|.proj|*.proj",
                InitialDirectory = defaultProjectLocation
            };

            if (openFileDlg.ShowDialog(window).GetValueOrDefault() == true)
            {
                fileName = openFileDlg.FileName;
                return true;
            }

            fileName = null;
            return false;
        }

        /// <summary>
        /// Message window dialog for error messages.
        /// </summary>
        /// <param name="errTxt">The error text.</param>
        public void ErrorMessageDialog(string errTxt)
        {
            if (FromConsole == false)
            {
                // Marshalled to the UI thread so the error can be raised from background work,
                // such as adding files; Invoke blocks the caller until the message is closed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageWindow messageWindow = new MessageWindow(errTxt)
                    {
                        Owner = window,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    messageWindow.ShowDialog();
                }));
            }
            else
            {
                // In console mode errors surface as exceptions, so callers must expect
                // ErrorMessageDialog to throw rather than return.
                throw new Exception(errTxt);
            }
        }

        /// <summary>
        /// Error dialog during Initialize Parameters in the beginning 
        /// </summary>
        /// <param name="errTxt">The error text.</param>
        public void StartupErrorMessageDialog(string errTxt)
        {
            if (FromConsole == false)
            {
                // Has no owner, since it can run before the main window exists; Topmost keeps it
                // above other applications.
                MessageWindow messageBox = new MessageWindow(errTxt)
                {
                    Title = "RobotWare Add In Packaging Tool",
                    Topmost = true
                };
                messageBox.Activate();
                messageBox.Focus();            
                messageBox.ShowDialog();
            }
            else
            {
                // As with ErrorMessageDialog, console mode turns the message into an exception.
                throw new Exception(errTxt);
            }
        }

        /// <summary>
        /// Message Box dialog for save info messages.
        /// </summary>
        /// <param name="infoTxt">The info text.</param>
        public void InformationMessageDialog(string infoTxt)
        {
            if (FromConsole == false)
            {
                InformationWindow informationWindow = new InformationWindow(infoTxt)
                {
                    Owner = window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                informationWindow.ShowDialog();
            }
            else
            {
                // In console mode information goes to standard output and the call does not block.
                Console.WriteLine(infoTxt);
            }
        }

        /// <summary>
        /// Message Box dialog for save info messages.
        /// </summary>
        /// <param name="infoTxt">The info text.</param>
        public void EndMessageDialog(string infoTxt, string folder, string rpkName)
        {
            // Unlike the other messages there is no console branch, so this always opens a window.
            EndWindow endWindow = new EndWindow(infoTxt, folder, rpkName)
            {
                Owner = window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            endWindow.ShowDialog();
        }

        /// <summary>
        /// Information dialog for missing rpk file format/signature tool message. Yes or no button.
        /// </summary>
        /// <param name="infoTxt">The info text.</param>
        /// <returns>Boolean value if the missing rpk file format/signature tool confirmation button is succeeded or not.</returns>
        public bool MissingRpkMessageDialog(string infoTxt)
        {
            MissingRpkWindow messageBox =
                    new MissingRpkWindow(infoTxt)
                    {
                        Owner = window,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
            // The cast throws InvalidOperationException if ShowDialog returns null.
            return (bool)messageBox.ShowDialog();
        }

        /// <summary>
        /// Information dialog for package signing required message. Yes or no button.
        /// </summary>
        /// <param name="infoTxt">The info text.</param>
        /// <returns>Boolean value if the signing required confirmation button is succeeded or not.</returns>
        public bool IsSigningRequiredDialog(string infoTxt)
        {
            SigningRequiredWindow messageBox =
                    new SigningRequiredWindow(infoTxt)
                    {
                        Owner = window,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
            // The cast throws if ShowDialog returns null.
            return (bool)messageBox.ShowDialog();
        }

        /// <summary>
        /// Displays an alert message dialog for project existence error messages.
        /// The displayed alert message dialog have button OK and Cancel.
        /// </summary>
        /// <param name="projectName">The project name.</param>
        /// <returns>Boolean value if the project exists confirmation button is succeeded or not.</returns>
        public bool ProjectExistErrorDialog(string projectName)
        {
            MessageBoxResult result =
                MessageBox.Show(
                    window,
                    string.Format("'{0}' already exists. " +
                                    "Do you want to replace it?\n\n" +
                                    " A file or folder with the same name already exists. " +
                                    "Replacing it will overwrite its current contents.", projectName),
                                    Resources._ProductName_,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning);

            // Cancel, or closing the box, both give false.
            return result == MessageBoxResult.OK ? true : false;
        }

        /// <summary>
        /// Displays a confirm message box for file replacing.
        /// </summary>
        /// <param name="filePath">The full path of the existing file.</param>
        /// <returns>Boolean value if the file replace confirmation button is succeeded or not.</returns>
        public bool ConfirmFileReplace(string filePath)
        {
            MessageBoxResult result = MessageBox.Show(
                window,
                $"'{filePath}' already exists.\nDo you want to replace it?",
                "Confirm File Replace",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Displays a confirm message box dialog when deleting root folder contents.
        /// </summary>
        /// <returns>Boolean value if the deleting root folder contents confirmation button is succeeded or not.</returns>
        public bool RootFolderDeletionWarning()
        {
            // Uses the overload without an owner, so the box is not parented to the main window.
            MessageBoxResult result =
                MessageBox.Show(
                    $"This will delete all files and folders in the root folder.\nContinue ? ",
                    "Confirm deleting Root folder contents",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Shows the progress of add files
        /// </summary>
        /// <param name="progressViewModel">The progress view model</param>
        public void AddFilesProgress(AddFilesProgressViewModel progressViewModel)
        {
            // A new window on every call replaces the field; each handler closes its own window.
            var progressWindow = addFilesProgressBarWindow = new AddFilesProgressWindow();
            // Validated here, after the window is created but before it is shown.
            this.addFilesProgressBarWindow.DataContext = progressViewModel ?? throw new ArgumentNullException(nameof(progressViewModel));
            addFilesProgressBarWindow.Owner = window;
            // Show rather than ShowDialog, so the caller keeps running while progress is
            // displayed.
            addFilesProgressBarWindow.Show();

            // once the view model sends the ProgressCompleted event, close the Progress window
            progressViewModel.ProgressCompleted += (o, e) =>
            {
                // ProgressCompleted may be raised off the UI thread, so the close is marshalled to
                // the dispatcher; the handler is never removed from the view model.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    progressWindow.Close();
                }));
            };
        }

        /// <summary>
        /// Displays a confirm(bool?) message box.
        /// </summary>
        /// <param name="text">The message</param>
        /// <param name="caption">The caption</param>
        /// <returns>Boolean value(with cancel option) value will be returned or not.</returns>
        public bool? ConfirmWithCancelDialog(string text, string caption)
        {
            MessageBoxResult result = MessageBox.Show(
                window,
                text,
                caption,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation);
            // Despite the nullable return type only true or false is produced; null never comes
            // back.
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Displays a confirm message box.
        /// </summary>
        /// <param name="text">The message</param>
        /// <param name="caption">The caption</param>
        /// <returns>Boolean value(without cancel option) value will be returned or not.</returns>
        public bool ConfirmDialog(string text, string caption)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts . For example in this application, starts the Windows File Explorer.
        /// </summary>
        /// <param name="path">The file path</param>
        /// <param name="directory">Boolean value to check the directory</param>
        public void StartFileExplorer(string path, bool directory)
        {
            if (directory == false)
            {
                // The "/select," switch opens the containing folder with the given file
                // highlighted.
                System.Diagnostics.Process.Start("explorer.exe", "/select," + path);
            }
            else
            {
                // The trailing backslash makes explorer open the path itself as a folder.
                System.Diagnostics.Process.Start("explorer.exe", "/e," + path + "\\");
            }
        }

        /// <summary>
        /// Stores the parsed text in the ms windows clipboard.
        /// </summary>
        /// <param name="text">The text</param>
        public void TextToClipboard(string text)
        {
            // A null text is ignored rather than passed to the clipboard.
            if (text != null)
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Starts the process with the file name.
        /// </summary>
        /// <param name="fileName">The file </param>
        public void StartProcess(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // Opens the file with the shell, so the associated program or default action for
                // the type is used.
                System.Diagnostics.Process.Start(fileName);
            }
        }

        /// <summary>
        /// Displays an alert message dialog for file name already in use.
        /// </summary>
        /// <param name="fileName">The file name</param>
        public void RenameFileErrorDialog(string fileName)
        {
            // The name argument is not shown in the text; only the fixed message appears.
            MessageBox.Show("There is already a file with the same name in this location.", "Rename File", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Displays an alert message dialog for folder name already in use.
        /// </summary>
        /// <param name="folderName">The folder name</param>
        public void RenameFolderErrorDialog(string folderName)
        {
            MessageBox.Show("There is already a folder with the same name in this location.", "Rename Folder", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        
        /// <summary>
        /// Displays an alert message dialog for category name already in use.
        /// </summary>
        /// <param name="categoryName">The display text</param>
        public void RenameCategoryErrorDialog(string categoryName)
        {
            MessageBox.Show("There is already a category with the same name in this location.", "Rename Category", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Displays an alert message dialog for group name already in use.
        /// </summary>
        /// <param name="groupName">The display text</param>
        public void RenameGroupErrorDialog(string groupName)
        {
            MessageBox.Show("There is already a group with the same name in this location.", "Rename Group", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Displays an alert message dialog for feature name already in use.
        /// </summary>
        /// <param name="featureName">The display text</param>
        public void RenameFeatureErrorDialog(string featureName)
        {
            MessageBox.Show("There is already a feature with the same name in this location.", "Rename Feature", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Displays an input dialog box for feature data key and value.
        /// </summary>
        /// <returns>returns the Boolean</returns>
        public bool FeatureDataKeyValueInputDialog(string defaultIdData, string defaultKeyData, out string idData, out string keyData)
        {
            string inputKeyData;
            string inputIdData;

            FeatureDataKeyValueInputWindow featureKeyValueWindow = new FeatureDataKeyValueInputWindow(defaultIdData, defaultKeyData)
            {
                Owner = window
            };

            // The values are copied out only on an explicit accept.
            if (featureKeyValueWindow.ShowDialog() == true)
            {
                inputKeyData = featureKeyValueWindow.Key;
                inputIdData = featureKeyValueWindow.Id;
                keyData = inputKeyData;
                idData = inputIdData;
                return true;
            }
            // On cancel both outputs are null, unlike the product dependency dialog which returns
            // empty strings.
            keyData = null;
            idData = null;
            return false;
        }

        /// <summary>
        /// Displays an input dialog box for product manifest dependency details for RobotWare 7 addin creation.
        /// </summary>
        /// <returns>returns the Boolean</returns>
        public bool ProductDependencyInputDialog(ProductManifestViewModel pmvm,
            string defaultProdName, string defaultProdId, string defaultProdPlatform,
            string defaultProdPublisher, string defaultProdMinversion,
            string defaultProdMaxVersion, string defaultProdType,
            out string prodId, out string prodName, out string prodPlatform,
            out string prodPublisher, out string prodMinVer,
            out string prodMaxVer, out string prodType)
        {
            // This local shadows the owner field, so the owner has to be named as this.window.
            ProductDependencyInfoWindow window = new ProductDependencyInfoWindow(pmvm, defaultProdName, defaultProdId,
                defaultProdPlatform, defaultProdPublisher, defaultProdMinversion, defaultProdMaxVersion, defaultProdType)
            {
                Owner = this.window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
                        
            if (window.ShowDialog() == true)
            {
                prodName = window.DependentProdName;
                prodId = window.DependentProdId;
                prodPlatform = window.DependentProdPlatform;
                prodPublisher = window.DependentProdPublisher;
                prodMinVer = window.DependentProdMinVersion;
                prodMaxVer = window.DependentProdMaxVersion;
                prodType = window.DependentProdType;
                return true;
            }
            // On cancel every output is an empty string, never null.
            prodName = string.Empty;
            prodId = string.Empty;
            prodPlatform = string.Empty;
            prodPublisher = string.Empty;
            prodMinVer = string.Empty;
            prodMaxVer = string.Empty;
            prodType = string.Empty;
            return false;
        }
    }

}

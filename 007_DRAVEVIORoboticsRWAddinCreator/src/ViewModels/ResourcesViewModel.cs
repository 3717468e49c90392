/*
 * Backs a tree view of project resources with one root folder, a current folder selection and a
 * file selection. Menu commands act on those selections and go through ViewService for dialogs,
 * the clipboard and starting processes. Search builds a one-time list of matches and steps through
 * it one hit per call, wrapping to the start at the end. Folders and files picked from disk are
 * added on a BackgroundWorker while a progress view model is updated. After a delete, the tree is
 * walked for a file showing the error indicator to set or clear the project's warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class ResourcesViewModel : ObservableObject
    {
        const string FolderViewModelDataFormat = "DRAVEVIO.Robotics.AddinBuilder.FolderViewModelDataFormat";
        RelayCommand searchCommand;
        /// <summary>
        /// Holds the current position in the last list of matches; null means the next search
        /// rebuilds the list.
        /// </summary>
        IEnumerator<FolderFilesViewModelBase> matchingResourceEnumerator;
        string searchText;
        RelayCommand copyPathCommand;
        RelayCommand renameFileCommand;
        RelayCommand openFileCommand;
        RelayCommand openFolderCommand;
        RelayCommand newFolderCommand;
        RelayCommand deleteFileCommand;
        RelayCommand deleteFolderCommand;
        RelayCommand addFilesCommand;
        RelayCommand addFolderCommand;
        RelayCommand copyFolderCommand;
        RelayCommand pasteCommand;
        RelayCommand renameFolderCommand;
        FolderViewModel selectedFolder;
        List<FileViewModel> selectedFiles;
        ProjectViewModel projectViewModel;
        /// <summary>
        /// Shared by the recursive calls of CheckMissingFile so that a hit in a deep folder stops
        /// the whole walk.
        /// </summary>
        bool found = false;

        public ICommand SearchCommand
        {
            get
            {
                return searchCommand ??
                  (searchCommand = new RelayCommand(param => OnSearch(), param => CanSearch()));
            }
        }

        public string SearchText
        {
            get
            {
                return searchText;
            }

            // Clearing the enumerator here means that after new text the next search starts again
            // from the first match. No change notice is raised.
            set
            {
                if (value == searchText)
                {
                    return;
                }

                searchText = value;

                matchingResourceEnumerator = null;
            }
        }

        void OnSearch()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                PerformSearch();
            }
        }

        bool CanSearch()
        {
            return !string.IsNullOrEmpty(SearchText);
        }

        void PerformSearch()
        {
            // If the search enumerator has never been initialized
            // or we have reached the end of the search results,
            // create a new search enumerator.

            if (matchingResourceEnumerator == null || !matchingResourceEnumerator.MoveNext())
            {
                // A fresh enumerator is moved onto its first match, so this call selects it.
                VerifyMatchingResourceEnumerator();
                matchingResourceEnumerator.MoveNext();
            }

            // Select the resource and all of its parents.

            var matchingResource = matchingResourceEnumerator.Current;

            // Null when nothing matches.
            if (matchingResource == null)
            {
                return;
            }

            // matchingResource is typed as the base class, so the base-class HasParent overload is
            // chosen; the parent is expanded so the selected node is visible.
            if (matchingResource is FolderViewModel)
            {
                if (matchingResource.HasParent())
                {
                    ((FolderViewModel)matchingResource).GetParentFolder().IsExpanded = true;
                }

                ((FolderViewModel)matchingResource).IsSelected = true;
            }
            else if (matchingResource is FileViewModel)
            {
                // For a file, the parent folder is both expanded and selected before the file
                // itself is selected.
                if (matchingResource.HasParent())
                {
                    ((FileViewModel)matchingResource).GetParentFolder().IsExpanded = true;
                    ((FileViewModel)matchingResource).GetParentFolder().IsSelected = true;
                }

                ((FileViewModel)matchingResource).IsSelected = true;
            }
        }

        void VerifyMatchingResourceEnumerator()
        {
            // The matches are taken at once, so adding, deleting or renaming files between
            // searches does not change the collection being walked.
            var newMatchingResources = FindMatches(SearchText, RootFolder).ToList();
            matchingResourceEnumerator = newMatchingResources.GetEnumerator();
        }

        /// <summary>
        /// Walks depth first in pre-order: the node itself, then each subfolder with all its
        /// contents, then the folder's files. string.Contains is case-sensitive, and the root
        /// folder is tested too. For a root "Data" holding folder "img" and file "data.txt", the
        /// text "dat" yields only "data.txt", since "Data" has an upper-case D.
        /// </summary>
        private IEnumerable<FolderFilesViewModelBase> FindMatches(string searchText, FolderFilesViewModelBase resource)
        {
            if (resource.Name.Contains(searchText))
            {
                yield return resource;
            }

            if (resource is FolderViewModel)
            {
                var folder = resource as FolderViewModel;

                foreach (var subfolder in folder.Directories)
                {
                    foreach (var matchingResource in FindMatches(searchText, subfolder))
                    {
                        yield return matchingResource;
                    }
                }

                foreach (var file in folder.Files)
                {
                    foreach (var matchingResource in FindMatches(searchText, file))
                    {
                        yield return matchingResource;
                    }
                }
            }
        }

        //menu commands
        public ICommand CopyPathCommand
        {
            get
            {
                if (copyPathCommand == null)
                {
                    copyPathCommand = new RelayCommand(param => OnCopyPath(), param => CanCopyPath());
                }
                return copyPathCommand;
            }
        }

        /// <summary>
        /// Copies the Source path of the first selected file; the command is enabled only when
        /// exactly one file is selected.
        /// </summary>
        void OnCopyPath()
        {
            if (SelectedFiles != null)
            {
                ViewService.Instance().TextToClipboard(SelectedFiles[0].Source);
            }
        }

        bool CanCopyPath()
        {
            return SelectedFiles != null && SelectedFiles.Count == 1;
        }

        public ICommand RenameFileCommand
        {
            get
            {
                if (renameFileCommand == null)
                {
                    renameFileCommand = new RelayCommand(param => OnRenameFile(), param => CanRenameFile());
                }
                return renameFileCommand;
            }
        }

        void OnRenameFile()
        {
            string destFileName;

            if (SelectedFiles != null && ViewService.Instance().RenameFileDialog(SelectedFiles[0].Name, out destFileName))
            {
                if (SelectedFiles[0].Name != destFileName)
                {
                    // A name that is taken or not valid is refused, and the old name stays.
                    try
                    {
                        SelectedFiles[0].Rename(destFileName);
                    }
                    catch (ArgumentException)
                    {
                        ViewService.Instance().RenameFileErrorDialog(destFileName);
                    }
                }
            }
        }

        bool CanRenameFile()
        {
            return SelectedFiles != null && SelectedFiles.Count == 1;
        }

        public ICommand OpenFileCommand
        {
            get
            {
                if (openFileCommand == null)
                {
                    openFileCommand = new RelayCommand(param => OnOpenFile(), param => CanOpenFile());
                }
                return openFileCommand;
            }
        }

        void OnOpenFile()
        {
            if (SelectedFiles != null)
            {
                try
                {
                    ViewService.Instance().StartProcess(SelectedFiles[0].Source);
                }
                catch { }
            }
        }

        /// <summary>
        /// A single selected file is refused when its Size is 0; the loop only ever looks at that
        /// one file.
        /// </summary>
        bool CanOpenFile()
        {
            if (SelectedFiles != null && SelectedFiles.Count == 1)
            {
                foreach (FileViewModel fileviewModel in SelectedFiles)
                {
                    if (fileviewModel.Size == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public ICommand OpenFolderCommand
        {
            get
            {
                if (openFolderCommand == null)
                {
                    openFolderCommand = new RelayCommand(param => OnOpenFolder(), param => CanOpenFolder());
                }
                return openFolderCommand;
            }
        }

        void OnOpenFolder()
        {
            if (SelectedFiles != null)
            {
                if (selectedFiles.Count == 1)
                {
                    ViewService.Instance().StartFileExplorer(SelectedFiles[0].Source, false);
                }
                else if (selectedFiles.Count > 1)
                {
                    ViewService.Instance().StartFileExplorer(Path.GetDirectoryName(SelectedFiles[0].Source), true);
                }
            }
        }

        bool CanOpenFolder()
        {
            return SelectedFiles != null && SelectedFiles.Count == 1;
        }

        public ICommand NewFolderCommand
        {
            get
            {
                if (newFolderCommand == null)
                {
                    newFolderCommand = new RelayCommand(param => OnNewFolder(), param => CanNewFolder());
                }
                return newFolderCommand;
            }
        }

        /// <summary>
        /// Suggests a free name: "New folder", then "New folder (2)", "New folder (3)" and so on.
        /// If the first two exist the suggestion is "New folder (3)". The name returned from the
        /// dialog is passed to CreateFolder without being checked here.
        /// </summary>
        void OnNewFolder()
        {
            if (SelectedFolder != null)
            {
                string name = "New folder";
                string destinationName;
                int count = 2;

                while (SelectedFolder.SubFolderExists(name))
                {
                    name = string.Format("{0} ({1})", "New folder", count.ToString());
                    count++;
                }

                if (ViewService.Instance().NewFolderDialog(name, out destinationName))
                {
                    SelectedFolder.CreateFolder(destinationName);
                    SelectedFolder.IsExpanded = true;
                }
            }
        }

        bool CanNewFolder()
        {
            return SelectedFolder != null;
        }

        public ICommand DeleteFileCommand
        {
            get
            {
                if (deleteFileCommand == null)
                {
                    deleteFileCommand = new RelayCommand(param => OnDeleteFile(), param => CanDeleteFile());
                }
                return deleteFileCommand;
            }
        }

        /// <summary>
        /// The loop walks the SelectedFiles list, not a folder's Files, so removing files from
        /// their folders does not change the list being walked. The missing-file check then runs
        /// from the root to update the project's warning.
        /// </summary>
        void OnDeleteFile()
        {
            if (SelectedFiles != null)
            {
                foreach (var file in SelectedFiles)
                {
                    file.Delete();
                }
            }
            CheckMissingFile(RootFolder, true);
        }

        bool CanDeleteFile()
        {
            return SelectedFiles != null && SelectedFiles.Count >= 1;
        }

        public ICommand DeleteFolderCommand
        {
            get
            {
                if (deleteFolderCommand == null)
                {
                    deleteFolderCommand = new RelayCommand(param => OnDeleteFolder(), param => CanDeleteFolder());
                }
                return deleteFolderCommand;
            }
        }

        void OnDeleteFolder()
        {
            if (SelectedFolder != null)
            {
                SelectedFolder.Delete();
            }
            CheckMissingFile(RootFolder, true);
        }

        /// <summary>
        /// The root folder can be chosen for deletion only while it has subfolders or files, since
        /// deleting it only empties it; any other folder can always be deleted.
        /// </summary>
        bool CanDeleteFolder()
        {
            if (SelectedFolder != null)
            {
                if (SelectedFolder.Parent == null)
                {
                    if (SelectedFolder.Directories.Count > 0 || SelectedFolder.Files.Count() > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public ICommand AddFilesCommand
        {
            get
            {
                if (addFilesCommand == null)
                {
                    addFilesCommand = new RelayCommand(param => OnAddFiles(), param => CanAddFiles());
                }
                return addFilesCommand;
            }
        }

        /// <summary>
        /// Each picked file is added under its bare file name with its full path as source, and
        /// SelectedFolder is raised again after each one.
        /// </summary>
        void OnAddFiles()
        {
            string[] fileNames;

            if (SelectedFolder != null && ViewService.Instance().OpenMultiSelectFileDialog(out fileNames
           , ProjectViewModel.ProjectFolder))
            {
                foreach (var fileName in fileNames)
                {
                    AddFile(SelectedFolder, Path.GetFileName(fileName), fileName);
                    //refresh selected folder to reflect new additions during comparison to current selectecfolder.
                    RaisePropertyChanged("SelectedFolder");
                }
            }
        }

        bool CanAddFiles()
        {
            return SelectedFolder != null;
        }

        /// <summary>
        /// Same name and same source: nothing is added. Same name, other source: the user is asked
        /// whether to replace. New name: the file is added. Because this also runs inside the
        /// BackgroundWorker, the dialog is sent to the UI dispatcher unless running from the
        /// console. Dispatcher.Invoke waits, so replace is set before it is read.
        /// </summary>
        void AddFile(FolderViewModel folder, string fileName, string sourcePath)
        {
            if (!folder.FileExists(fileName, sourcePath))
            {
                if (folder.FileExists(fileName))
                {
                    bool replace = false;
                    if (!ViewService.Instance().FromConsole)
                        Application.Current.Dispatcher.Invoke(new Action(() => { replace = ViewService.Instance().ConfirmFileReplace(Path.Combine(folder.FullPath, fileName)); }));
                    else
                        replace = ViewService.Instance().ConfirmFileReplace(Path.Combine(folder.FullPath, fileName));

                    if (replace)
                    {
                        folder.AddFile(fileName, sourcePath, true);
                    }
                }
                else
                {
                    folder.AddFile(fileName, sourcePath);
                }
            }
        }

        /// <summary>
        /// Add file with directory hierarchie
        /// </summary>
        public void AddFileWithPath(FolderViewModel folder, string destPath, string sourcePath)
        {
            // Builds the folder chain from destPath's directory part. For "\Data\img\a.png" the
            // parts are "", "Data" and "img"; the empty part is skipped, CreateFolder's result
            // becomes the folder for the next part, and "a.png" is added in "img". A path that is
            // too long is dropped with no error.
            string[] paths = null;
            try
            {
                paths = Path.GetDirectoryName(destPath).Split('\\');
            }
            catch (PathTooLongException)
            {
                //File cannot be added for path length too long.
            }

            if (paths == null)
            {
                return;
            }

            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    folder = folder.CreateFolder(path);
                }
            }

            var name = Path.GetFileName(destPath);

            if (string.IsNullOrEmpty(name))
            {
                // We need to double check that we are really adding a file
                // but we have a fall-back that should prevent these situations
                // this is out of prevention pck-140746
                throw new InvalidOperationException("Thrown an exception to understand why I have guarded this in the first place ;-)");
            }

            // When the source file is present the entry is added and the method returns normally.
            if (File.Exists(sourcePath))
            {
                folder.AddFile(name, sourcePath);
                return;
            }

            // A missing source is still added to the tree, and then the exception tells the caller
            // which path could not be found.
            folder.AddFile(name, sourcePath);

            throw new InvalidOperationException("Not able to load one or more resources, file (or) path not exist for\n" + sourcePath + ".\n Please reattach data(s) in Files and Folders view.");
        }

        /// <summary>
        /// Gives the total used for progress percentages: a directory counts as the number of
        /// entries Utils.GetFileEntries returns for it, and any other path counts as one.
        /// </summary>
        long GetNumberOfFiles(IEnumerable<string> paths)
        {
            long count = 0;
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    count = count + Utils.GetFileEntries(path).Count();
                }
                else
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The progress view is shown in the Preparing state before the worker starts. This method
        /// returns at once while the work goes on in the background. Folders and files are added to
        /// targetFolder from the worker thread. An exception thrown by AddFileWithPath ends DoWork,
        /// so later items are not added, but the completed handler still runs.
        /// </summary>
        internal void AddFilesAndDirectoriesToFolder(FolderViewModel targetFolder, IEnumerable<string> files)
        {
            //add files to package in background worker with progress bar.
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            AddFilesProgressViewModel filesProgressViewModel = new AddFilesProgressViewModel();
            filesProgressViewModel.ProgressState = ProgressState.Preparing;
            ViewService.Instance().AddFilesProgress(filesProgressViewModel);

            worker.DoWork += (s, args) =>
            {
                long processedFiles = 0;
                long totalfiles = GetNumberOfFiles(files);

                foreach (var fileOrDirectory in files)
                {
                    if (Directory.Exists(fileOrDirectory))
                    {
                        // Removing the parent directory's path from each file path keeps the added
                        // folder's own name. For "C:\src\Assets" and file
                        // "C:\src\Assets\img\a.png" the parent is "C:\src" and the relative name
                        // is "\Assets\img\a.png", so Assets and img are created under
                        // targetFolder.
                        var parent = Path.GetDirectoryName(fileOrDirectory);
                        string destRelativeName = null;

                        IEnumerable<string> filePaths = Utils.GetFileEntries(fileOrDirectory);
                        foreach (var srfile in filePaths)
                        {
                            if (parent != null)
                            {
                                destRelativeName = srfile.Replace(parent, "");
                            }
                            else
                            {
                                destRelativeName = srfile;
                            }

                            //Add files to directory to support syncronisation of files after addin recreation
                            AddFileWithPath(targetFolder, destRelativeName, srfile);
                            processedFiles++;

                            // The percentage uses decimal math before converting. For example, 1
                            // of 3 files gives 33.33, reported as 33, and the file name goes along
                            // as the user state.
                            worker.ReportProgress(Convert.ToInt32((decimal)processedFiles / (decimal)totalfiles * 100), Path.GetFileName(destRelativeName));
                        }

                        targetFolder.IsExpanded = true; // Needed when expand is false when a directory is added to empty directory.
                    }
                    else
                    {
                        var destFileName = Path.GetFileName(fileOrDirectory);
                        AddFile(targetFolder, destFileName, fileOrDirectory);

                        processedFiles++;
                        worker.ReportProgress(Convert.ToInt32((decimal)processedFiles / (decimal)totalfiles * 100), destFileName);
                    }
                }
            };

            // A string user state switches the view to Progressing and shows that name; any other
            // state puts it back to Preparing.
            worker.ProgressChanged += (s, args) =>
            {
                filesProgressViewModel.ProgressValue = args.ProgressPercentage;
                if (args.UserState is string)
                {
                    filesProgressViewModel.ProgressState = ProgressState.Progressing;
                    filesProgressViewModel.ProgressText = args.UserState as string;
                }
                else
                {
                    filesProgressViewModel.ProgressState = ProgressState.Preparing;
                }
            };

            worker.RunWorkerCompleted += (s, args) =>
            { filesProgressViewModel.OnProgressCompleted(); };

            worker.RunWorkerAsync();
        }

        public ICommand AddFolderCommand
        {
            get
            {
                if (addFolderCommand == null)
                {
                    addFolderCommand = new RelayCommand(param => OnAddFolder(), param => CanAddFolder());
                }
                return addFolderCommand;
            }
        }

        void OnAddFolder()
        {
            //choose folder to add.
            string[] foldersPath;
            if (SelectedFolder != null && ViewService.Instance().OpenMultiSelectFolderDialog(out foldersPath
            , ProjectViewModel.ProjectFolder))
            {
                // These change notices are raised as soon as the worker has been started, not when
                // it has finished adding files.
                AddFilesAndDirectoriesToFolder(SelectedFolder, foldersPath);
                //refresh selected folder to reflect new additions during comparison to current selectecfolder.
                RaisePropertyChanged("SelectedFolder");
                RaisePropertyChanged("RootFolder");
            }
        }

        bool CanAddFolder()
        {
            return SelectedFolder != null;
        }

        public ICommand CopyFolderCommand
        {
            get
            {
                if (copyFolderCommand == null)
                {
                    copyFolderCommand = new RelayCommand(param => OnCopyFolder(), param => CanCopyFolder());
                }
                return copyFolderCommand;
            }
        }

        void OnCopyFolder()
        {
            if (SelectedFolder != null)
            {
                // Puts the folder view model on the clipboard under the custom format, so paste
                // can read it back by that format.
                Clipboard.SetData(FolderViewModelDataFormat, SelectedFolder);
            }
        }

        bool CanCopyFolder()
        {
            return SelectedFolder != null;
        }

        public ICommand PasteCommand
        {
            get
            {
                if (pasteCommand == null)
                {
                    pasteCommand = new RelayCommand(param => OnPaste(), param => CanPaste());
                }
                return pasteCommand;
            }
        }

        void OnPaste()
        {
            if (SelectedFolder != null && Clipboard.ContainsData(FolderViewModelDataFormat))
            {
                // Pasting is refused when the source is the selected folder, when a subfolder of
                // that name already exists, or when the source is an ancestor of the selected
                // folder. A refused paste does nothing and shows no message. Otherwise a new copy
                // parented to the selected folder is added.
                var source = Clipboard.GetData(FolderViewModelDataFormat) as FolderViewModel;

                if (source != null &&
                    source != SelectedFolder &&
                    !SelectedFolder.SubFolderExists(source.Name) &&
                    !SelectedFolder.IsParent(source))
                {
                    SelectedFolder.AddFolder(source.DeepCopy(SelectedFolder));
                }
            }
        }

        bool CanPaste()
        {
            return SelectedFolder != null && Clipboard.ContainsData(FolderViewModelDataFormat);
        }

        public ICommand RenameFolderCommand
        {
            get
            {
                if (renameFolderCommand == null)
                {
                    renameFolderCommand = new RelayCommand(param => OnRenameFolder(), param => CanRenameFolder());
                }
                return renameFolderCommand;
            }
        }

        void OnRenameFolder()
        {
            string destFolderName;

            // A refused name raises ArgumentException and leads to the error dialog. The root
            // cannot reach here, because CanRenameFolder needs a parent.
            if (SelectedFolder != null && ViewService.Instance().RenameFolderDialog(selectedFolder.Name, out destFolderName))
            {
                if (selectedFolder.Name != destFolderName)
                {
                    try
                    {
                        SelectedFolder.Rename(destFolderName);
                    }
                    catch (ArgumentException)
                    {
                        ViewService.Instance().RenameFolderErrorDialog(destFolderName);
                    }
                }
            }
        }

        bool CanRenameFolder()
        {
            return SelectedFolder != null && SelectedFolder.Parent != null;
        }

        /// <summary>
        /// Always holds exactly one folder, the root. It is a list so that Root can expose it as a
        /// sequence, while RootFolder reads and replaces element 0.
        /// </summary>
        readonly List<FolderViewModel> root = new List<FolderViewModel>();

        /// <summary>
        /// The root folder is made with no parent, so FullPath and the parent-based helpers stop at
        /// it. It starts selected.
        /// </summary>
        public ResourcesViewModel(string rootFolderName, ProjectViewModel projectViewModel)
        {
            ProjectViewModel = projectViewModel;
            var folder = new FolderViewModel(rootFolderName, null);
            this.root.Add(folder);
            folder.IsSelected = true;
        }

        public IEnumerable<FolderViewModel> Root
        {
            get { return this.root; }
        }

        public FolderViewModel RootFolder
        {
            get
            {
                return this.root[0];
            }
            set
            {
                if (value != this.root[0])
                {
                    this.root[0] = value;
                    RaisePropertyChanged("RootFolder");
                }
            }
        }

        public string RootFolderName
        {
            get
            {
                return this.RootFolder.Name;
            }
            set
            {
                // The entered name is used when the project is not a 5X simple or partial add-in,
                // or when it is a 5X full add-in. Otherwise the root is given the product name
                // from the manifest. The change notice is raised in both cases.
                if (value != this.RootFolder.Name)
                {
                    //Note: inaddin is root folder name not exposed.
                    if ((!ProjectViewModel.ProjectModel.Is5XSimpleAddin() && !ProjectViewModel.ProjectModel.Is5XPartialAddin()) || ProjectViewModel.ProjectModel.Is5XFullAddin())
                    {
                        this.RootFolder.Name = value;
                    }
                    else //Note: Just a precaution
                    {
                        this.RootFolder.Name = ProjectViewModel.ProjectModel.ProductManifest.Product.Name;
                    }
                    RaisePropertyChanged("RootFolderName");
                }
            }
        }

        public FolderViewModel SelectedFolder
        {
            get
            {
                return this.selectedFolder;
            }
            set
            {
                if (value != this.selectedFolder)
                {
                    this.selectedFolder = value;
                    RaisePropertyChanged("SelectedFolder");
                }
            }
        }

        public List<FileViewModel> SelectedFiles
        {
            get
            {
                return this.selectedFiles;
            }
            // Raises the change notice on every set, even when the same list is assigned again.
            set
            {
                this.selectedFiles = value;
                RaisePropertyChanged("SelectedFiles");
            }
        }

        public ProjectViewModel ProjectViewModel
        {
            get { return projectViewModel; }
            set
            {
                projectViewModel = value;
                RaisePropertyChanged("ProjectViewModel");
            }
        }

        /// <summary>
        /// Runs only when the project's OneTimeError flag is set; callers pass entry as true to
        /// reset the shared found flag. Depth first, a folder's own files are checked before its
        /// subfolders. The first file whose indicator is the error image sets the project's warning
        /// and stops the walk. The warning is cleared only when the search started at RootFolder
        /// and found nothing. A search from another folder that finds nothing leaves the warning as
        /// it was.
        /// </summary>
        public void CheckMissingFile(FolderViewModel searchRoot, bool entry)
        {
            if (projectViewModel.OneTimeError)
            {
                if (entry)
                    found = false;

                if (found)
                {
                    return;
                }
                //if file exist
                if (searchRoot.Files.Count > 0)
                {
                    foreach (FileViewModel fileViewModel in searchRoot.Files)
                    {
                        if (fileViewModel.IndicatorPath == "/RW Addin Packager;component/Images/File_Error.png")
                        {
                            projectViewModel.FileMissingIndicatorPath = "/RW Addin Packager;component/Images/File_Error.png";
                            projectViewModel.FileMissingIndicatorToolTip = "One or more File/Folder path doesn't exist.Remove File/Folder and add it again";
                            found = true;
                            return;
                        }
                    }
                }

                if (searchRoot.Directories.Count > 0)
                {
                    foreach (FolderViewModel folderViewModel in searchRoot.Directories)
                    {
                        if (found)
                        {
                            return;
                        }
                        CheckMissingFile(folderViewModel, false);
                    }
                }

                if (!found && searchRoot == RootFolder)
                {
                    projectViewModel.FileMissingIndicatorPath = string.Empty;
                    projectViewModel.FileMissingIndicatorToolTip = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a destination path inside the resource tree with the source path on disk.
    /// </summary>
    internal class ResourceFile
    {
        internal ResourceFile(string destination, string source)
        {
            Destination = destination;
            Source = source;
        }

        public string Source { get; set; }

        public string Destination { get; set; }
    }

    internal static class ResourceViewModelHelper
    {
        /// <summary>
        /// Which overload runs depends on the static type of the argument. For FileViewModel and
        /// FolderViewModel a parent that is not a FolderViewModel counts as no parent.
        /// </summary>
        internal static bool HasParent(this FileViewModel file)
        {
            return file.GetParentFolder() != null;
        }

        internal static bool HasParent(this FolderViewModel file)
        {
            return file.GetParentFolder() != null;
        }

        internal static bool HasParent(this FolderFilesViewModelBase resource)
        {
            return resource.GetParentFolder() != null;
        }

        internal static FolderViewModel GetParentFolder(this FileViewModel file)
        {
            return file.Parent as FolderViewModel;
        }

        internal static FolderViewModel GetParentFolder(this FolderViewModel folder)
        {
            return folder.Parent as FolderViewModel;
        }

        /// <summary>
        /// Returns Parent without a cast, so for the base type any parent counts.
        /// </summary>
        internal static FolderFilesViewModelBase GetParentFolder(this FolderFilesViewModelBase resource)
        {
            return resource.Parent;
        }

        internal static void Delete(this FileViewModel file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // Deletion is done by the parent folder. A file with no parent folder is refused with
            // an exception.
            var parentFolder = file.GetParentFolder();
            if (parentFolder == null)
            {
                throw new NotSupportedException("File is not in a folder.");
            }

            parentFolder.DeleteFile(file);
        }

        /// <summary>
        /// A non-root folder is removed from its parent. The root is never removed: once the user
        /// confirms the warning, only its contents are deleted.
        /// </summary>
        internal static void Delete(this FolderViewModel folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            var parentFolder = folder.GetParentFolder();
            if (parentFolder == null)
            {
                //this is root folder.
                if (ViewService.Instance().RootFolderDeletionWarning())
                {
                    // Subfolders and files are copied into lists first, because deleting straight
                    // from folder.Directories or folder.Files would change the collection being
                    // walked.
                    List<FolderViewModel> dirs = new List<FolderViewModel>();
                    List<FileViewModel> files = new List<FileViewModel>();
                    foreach (var directory in folder.Directories)
                    {
                        dirs.Add(directory);
                    }
                    foreach (var directory in dirs)
                    {
                        //for each directory delete subdirecories and files..
                        folder.DeleteSubFolder(directory);
                    }

                    foreach (var file in folder.Files)
                    {
                        files.Add(file);
                    }
                    foreach (var file in files)
                    {
                        folder.DeleteFile(file);
                    }

                    return;
                }
                return;
            }

            parentFolder.DeleteSubFolder(folder);
        }

        /// <summary>
        /// The parent folder does the rename, so the root, which has no parent, raises
        /// InvalidOperationException rather than the ArgumentException that the rename command
        /// catches.
        /// </summary>
        internal static void Rename(this FolderViewModel folder, string newFolderName)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            var parentFolder = folder.GetParentFolder();
            if (parentFolder == null)
            {
                throw new InvalidOperationException("Folder is not in a folder.");
            }

            parentFolder.RenameSubFolder(folder, newFolderName);
        }

        internal static void Rename(this FileViewModel file, string newFileName)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            var parentFolder = file.GetParentFolder();
            if (parentFolder == null)
            {
                throw new InvalidOperationException("File is not in a folder.");
            }

            parentFolder.RenameFile(file, newFileName);
        }

        /// <summary>
        /// Builds new folder and file objects all the way down, each parented to its new copy, so
        /// changes to the copy do not reach the source tree. The copied files keep the same Name
        /// and Source, and they are added straight into Files.
        /// </summary>
        internal static FolderViewModel DeepCopy(this FolderViewModel source, FolderViewModel parent)
        {
            var result = new FolderViewModel(source.Name, parent);

            foreach (var subFolder in source.Directories)
            {
                result.AddFolder(DeepCopy(subFolder, result));
            }

            foreach (var fileViewModel in source.Files)
            {
                result.Files.Add(new FileViewModel(fileViewModel.Name, fileViewModel.Source, result));
            }

            return result;
        }

        /// <summary>
        /// Subfolders are listed before the folder's own files, and each path is built with
        /// Path.Combine. Starting at path "Root", a file "a.png" in subfolder "img" gives
        /// destination "Root\img\a.png". Files with an empty name are left out.
        /// </summary>
        internal static IEnumerable<ResourceFile> GetFileEntries(this FolderViewModel folder, string path)
        {
            foreach (var directory in folder.Directories)
            {
                foreach (ResourceFile fileEntry in GetFileEntries(directory, Path.Combine(path, directory.Name)))
                {
                    yield return fileEntry;
                }
            }

            foreach (ResourceFile fileEntry in
                folder.Files.Where(f => !string.IsNullOrEmpty(f.Name)).
                Select(file => new ResourceFile(Path.Combine(path, file.Name), file.Source)))
            {
                yield return fileEntry;
            }
        }

        //Up the hierarchy to check if the target is the parent of the current folder.
        internal static bool IsParent(this FolderViewModel folder, FolderViewModel parent)
        {
            // Returns true when parent is any ancestor of folder. For C under B under A,
            // IsParent(C, A) checks C.Parent (B), then B.Parent (A), and returns true. A folder is
            // not its own parent here, which is why paste also compares source to SelectedFolder.
            while (folder != null)
            {
                if (folder.Parent == parent)
                {
                    return true;
                }

                folder = folder.GetParentFolder();
            }

            return false;
        }
    }
}

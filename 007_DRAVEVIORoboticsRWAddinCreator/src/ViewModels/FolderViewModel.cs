/*
 * Models a folder node in the package file tree, holding subfolders and file entries in observable
 * collections. The add, delete, rename and lookup methods validate their arguments and check name
 * uniqueness by exact Name match. When ViewService reports a console run they change the
 * collections directly; otherwise they marshal the change onto the WPF dispatcher so bound views
 * see it on the UI thread. Each add or delete marks the shared dirty tracker and raises a
 * notification for the collection it changed. Selecting a folder clears its files' selection, and
 * expanding a folder walks up and expands every ancestor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class FolderViewModel : FolderFilesViewModelBase
    {
        /// <summary>
        /// Set isDirty in IsDirty tracker
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        private bool isSelected;
        private bool isExpanded;
        private ObservableCollection<FolderViewModel> directories = new ObservableCollection<FolderViewModel>();
        private ObservableCollection<FileViewModel> files = new ObservableCollection<FileViewModel>();


        public FolderViewModel(string folderName, FolderFilesViewModelBase parent)
            : base(folderName, parent)
        {
        }

        /// <summary>
        /// Replacing the whole collection raises a notification here. Adds and removes inside it
        /// are announced by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<FolderViewModel> Directories
        {
            get { return this.directories; }
            set
            {
                if (value != this.directories)
                {
                    this.directories = value;
                    this.RaisePropertyChanged("Directories");
                }
            }
        }

        public ObservableCollection<FileViewModel> Files
        {
            get { return this.files; }
            set
            {
                if (value != this.files)
                {
                    this.files = value;
                    this.RaisePropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// This is get-or-create. For example, calling CreateFolder("bin") twice returns the same
        /// instance and adds only one entry, parented to this folder.
        /// </summary>
        internal FolderViewModel CreateFolder(string folderName)
        {
            FolderViewModel folder = this.Directories.FirstOrDefault(d => d.Name == folderName);
            if (folder == null)
            {
                folder = new FolderViewModel(folderName, this);
                this.AddFolder(folder);
            }

            return folder;
        }

        internal void AddFolder(FolderViewModel folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Names must be unique among direct subfolders. The comparison uses ordinal string
            // equality, so "Bin" and "bin" can exist side by side.
            if (this.SubFolderExists(folder.Name))
            {
                throw new ArgumentException("Folder already exists.");
            }
            // A console run has no WPF dispatcher to marshal to. Otherwise Invoke runs the add
            // synchronously on the UI thread that owns the bound collection.
            if (ViewService.Instance().FromConsole)
            {

                this.Directories.Add(folder);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    (Action)(() =>
                    {

                        this.Directories.Add(folder);
                    }));
            }

            this.SetDirty();
            this.RaisePropertyChanged("Directories");
        }

        internal void AddFile(string fileName, string source)
        {
            // This overload never replaces an existing file of the same name.
            this.AddFile(fileName, source, false);
        }

        internal void AddFile(string fileName, string source, bool replace)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException("source");
            }

            // Validation runs in this order: blank name, blank source, invalid name characters.
            // Only after all three pass are duplicates considered.
            if (!Utils.IsValidFileName(fileName))
            {
                throw new ArgumentException("Not a valid filename.");
            }

            // If an entry with the same name and the same source is already present, the method
            // returns without marking the tracker dirty.
            if (this.FileExists(fileName, source))
            {
                return;
            }

            if (this.FileExists(fileName))
            {
                // With replace set, the entry with this name is removed before the new one is
                // added. For example, re-adding "a.dll" from a new path swaps in an entry with the
                // new source.
                if (replace)
                {
                    if (ViewService.Instance().FromConsole)
                    {
                        this.files.Remove(this.files.FirstOrDefault(f => f.Name == fileName));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(
                            (Action)(() =>
                            {
                                this.files.Remove(this.files.FirstOrDefault(f => f.Name == fileName));
                            }));
                    }

                }
            }

            // The entry's constructor runs the Source setter, which marks the tracker dirty and
            // sets the missing-file indicator.
            FileViewModel file = new FileViewModel(fileName, source, this);
            if (ViewService.Instance().FromConsole)
            {
                this.files.Add(file);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    (Action)(() =>
                    {
                        this.files.Add(file);
                    }));
            }

            this.SetDirty();
            this.RaisePropertyChanged("Files");
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // A change in either direction first clears IsSelected on every file directly in
                // this folder; subfolders are not touched.
                if (value != this.isSelected)
                {
                    if (this != null)
                    {
                        foreach (FileViewModel file in this.Files)
                        {
                            file.IsSelected = false;
                        }
                    }

                    this.isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }

            set
            {
                if (value != this.isExpanded)
                {
                    this.isExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");
                }

                // This runs even when the value did not change. Each step casts Parent to
                // FolderViewModel and expands it, so expanding a nested folder opens every
                // ancestor up to the root, whose Parent is null.
                if (this.isExpanded && this.Parent != null)
                    ((FolderViewModel)this.Parent).IsExpanded = true;
            }
        }



        /// <summary>
        /// Validation runs in this order: null, blank, invalid characters, name already taken, then
        /// membership. Renaming a folder to its current name throws "already exist". Only Name is
        /// changed, and this method itself makes no dirty mark and no collection change.
        /// </summary>
        internal void RenameSubFolder(
            FolderViewModel subFolder,
            string newFolderName)
        {
            if (subFolder == null)
            {
                throw new ArgumentNullException("subFolder");
            }

            if (string.IsNullOrWhiteSpace(newFolderName))
            {
                throw new ArgumentNullException("newFolderName");
            }

            if (!Utils.IsValidFolderName(newFolderName))
            {
                throw new ArgumentException("Not a valid folder name.");
            }

            if (this.SubFolderExists(newFolderName))
            {
                throw new ArgumentException("Folder is already exist.");
            }

            if (!this.SubFolderExists(subFolder.Name))
            {
                throw new InvalidOperationException("Folder is not in a folder.");
            }

            subFolder.Name = newFolderName;
        }

        /// <summary>
        /// This follows the same order as RenameSubFolder. Renaming a file to its current name
        /// throws "already exists", because the file itself matches that name.
        /// </summary>
        internal void RenameFile(
            FileViewModel file,
            string newFileName)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (string.IsNullOrWhiteSpace(newFileName))
            {
                throw new ArgumentNullException("newFileName");
            }

            if (!Utils.IsValidFileName(newFileName))
            {
                throw new ArgumentException(newFileName + "is not a valid file name.");
            }

            if (this.FileExists(newFileName))
            {
                throw new ArgumentException("File " + newFileName + " already exists.");
            }

            if (!this.FileExists(file.Name))
            {
                throw new InvalidOperationException(file.Name + "File is not in a folder.");
            }

            file.Name = newFileName;
        }

        internal bool SubFolderExists(string subFolderName)
        {
            // Blank names never match, so callers receive false rather than an exception.
            if (string.IsNullOrWhiteSpace(subFolderName))
            {
                return false;
            }

            return this.Directories.Any(d => d.Name == subFolderName);
        }

        internal bool FileExists(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return this.Files.Any(d => d.Name == fileName);
        }

        internal bool FileExists(string fileName, string sourcePath)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return false;
            }

            // Both the name and the source must match. AddFile uses this to skip exact duplicates
            // while still letting the same name arrive from another path.
            return this.Files.Any(d => d.Name == fileName && d.Source == sourcePath);
        }

        internal void DeleteSubFolder(FolderViewModel subFolder)
        {
            if (subFolder == null)
            {
                throw new ArgumentNullException("subFolder");
            }

            // Membership is checked by name, and the removal below then goes by reference.
            if (!this.SubFolderExists(subFolder.Name))
            {
                throw new InvalidOperationException("Folder is not in a sub folder.");
            }

            // Removal is marshalled the same way as additions, so bound views are updated on the
            // UI thread.
            if (ViewService.Instance().FromConsole)
            {
                this.directories.Remove(subFolder);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
               (Action)(() =>
               {
                   this.directories.Remove(subFolder);
               }));
            }

            this.SetDirty();
            this.RaisePropertyChanged("Directories");
        }

        internal void DeleteFile(FileViewModel file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // The check matches by name. The entry is then removed by reference, directly or
            // through the dispatcher.
            if (!this.FileExists(file.Name))
            {
                throw new InvalidOperationException("File is not in a folder.");
            }

            if (ViewService.Instance().FromConsole)
            {
                this.files.Remove(file);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                 (Action)(() =>
                 {
                     this.files.Remove(file);
                 }));
            }

            this.SetDirty();
            this.RaisePropertyChanged("Files");
        }
    }
}

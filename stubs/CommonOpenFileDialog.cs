// Replacement for the Windows API Code Pack's CommonOpenFileDialog, which no package registry
// serves. Only the members the desktop program uses; it shows the framework's own pickers:
// the folder browser for a folder picker (one folder) and the open-file dialog otherwise.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        private readonly List<string> fileNames = new List<string>();

        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        /// <summary>
        /// This stub stores these option properties but passes them to no dialog, while the Code
        /// Pack turns them into options of the shell dialog.
        /// </summary>
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        public IEnumerable<string> FileNames
        {
            get { return fileNames; }
        }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            fileNames.Clear();
            if (IsFolderPicker)
            {
                // Multiselect is ignored for a folder picker here, giving one folder; the Code
                // Pack's folder picker honours it.
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title, ShowNewFolderButton = false })
                {
                    var owner = ownerWindow == null ? null : new Owner(new WindowInteropHelper(ownerWindow).Handle);
                    if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    fileNames.Add(dialog.SelectedPath);
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Title,
                Multiselect = Multiselect,
                CheckFileExists = EnsureFileExists,
                CheckPathExists = EnsurePathExists,
                AddExtension = false
            };
            if (fileDialog.ShowDialog(ownerWindow) != true)
                return CommonFileDialogResult.Cancel;
            fileNames.AddRange(fileDialog.FileNames);
            return CommonFileDialogResult.Ok;
        }

        private sealed class Owner : System.Windows.Forms.IWin32Window
        {
            public Owner(System.IntPtr handle)
            {
                Handle = handle;
            }

            public System.IntPtr Handle { get; private set; }
        }
    }
}

/*
 * Represents one file entry in the package tree that points to a source path on disk. Setting
 * Source marks the dirty tracker and uses File.Exists to switch IndicatorPath and IndicatorTooltip
 * between an error image with a hint and empty strings. Setting Size to zero shows the same error
 * indicator. Size reads the file length from disk on each get and falls back to 0 on any
 * exception. FileIcon loads the shell icon for Source once and caches it as a WPF BitmapSource.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using DataStreams.FileHandlers;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class FileViewModel : FolderFilesViewModelBase
    {
        /// <summary>
        /// This GDI call releases the bitmap handle that Bitmap.GetHbitmap hands out in FileIcon.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private string strIndicatorPath;
        private string strIndicatorTooltip;
        private string source;
        private bool isSelected;
        private long fileSize;
        private BitmapSource bitmapSource;
    
        public FileViewModel(string fileName, string source, FolderFilesViewModelBase parent)
            : base(fileName, parent)
        {
            // Assigning through the setter means a new entry marks the tracker dirty and gets its
            // indicator set during construction.
            this.Source = source;
        }

        /// <summary>
        /// Set isDirty in IsDirty tracker
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public string IndicatorPath
        {
            get
            {
                return this.strIndicatorPath;
            }
            set
            {
                // Unlike Source, this setter has no equality check, so every assignment raises a
                // notification.
                this.strIndicatorPath = value;
                this.RaisePropertyChanged("IndicatorPath");
            }
        }

        public string IndicatorTooltip
        {
            get
            {
                return this.strIndicatorTooltip;
            }
            set
            {
                this.strIndicatorTooltip = value;
                this.RaisePropertyChanged("IndicatorTooltip");
            }
        }

        public string Source
        {
            get { return this.source; }
            set
            {
                if (value != this.source)
                {
                    this.source = value;
                    this.SetDirty();
                    this.RaisePropertyChanged("Source");

                    // File.Exists returns false for a missing path and for a directory path. For
                    // example, a source file moved after it was added shows File_Error.png and a
                    // tooltip asking to re-add it, while an existing file clears both to empty
                    // strings.
                    if (!File.Exists(this.source))
                    {
                        // The backing fields are written directly, and both notifications are then
                        // raised by hand instead of going through the indicator setters.
                        this.strIndicatorPath = "/RW Addin Packager;component/Images/File_Error.png";
                        this.strIndicatorTooltip = "File/Folder path doesn't exist.Remove the File/Folder and add it again";
                        this.RaisePropertyChanged("IndicatorPath");
                        this.RaisePropertyChanged("IndicatorTooltip");
                    }
                    else
                    {
                        this.strIndicatorPath = "";
                        this.strIndicatorTooltip = "";
                        this.RaisePropertyChanged("IndicatorPath");
                        this.RaisePropertyChanged("IndicatorTooltip");
                    }
                }
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged("IsSelected");

                }

            }
        }

        public long Size
        {
            get
            {
                // The length is read fresh from disk on every get and cached in fileSize. A
                // missing file or a malformed path throws inside this block and is reported as 0.
                try
                {
                    FileInfo fileSizeInfo = new FileInfo(this.Source);
                    this.fileSize = fileSizeInfo.Length;

                    return this.fileSize;
                }
                catch
                {
                    return 0;
                }

            }
            set
            {
                // The comparison uses the value last cached, which a preceding get may have
                // refreshed from disk.
                if (value != this.fileSize)
                {
                    this.fileSize = value;
                    this.RaisePropertyChanged("Size");

                    // A size of zero is treated like a missing file. For example, setting Size to
                    // 0 on an existing but empty file still shows the error indicator.
                    if (this.fileSize == 0)
                    {
                        this.strIndicatorPath = "/RW Addin Packager;component/Images/File_Error.png";
                        this.strIndicatorTooltip = "File/Folder path doesn't exist.Remove the File/Folder and add it again";
                        this.RaisePropertyChanged("IndicatorPath");
                        this.RaisePropertyChanged("IndicatorTooltip");
                    }
                    else
                    {
                        this.strIndicatorPath = "";
                        this.strIndicatorTooltip = "";
                        this.RaisePropertyChanged("IndicatorPath");
                        this.RaisePropertyChanged("IndicatorTooltip");
                    }
                }
            }

        }

        public BitmapSource FileIcon
        {
            get
            {
                // The result is cached only after a successful load. A failed icon lookup returns
                // null without caching, so the next get tries again.
                if (this.bitmapSource == null)
                {
                    Bitmap bitmap;
                    try
                    {
                        using (var icon = IconReader.GetFileIcon(this.Source, IconReader.IconSize.Small, false))
                        {
                            // The icon is disposed when the using block ends, and the Bitmap made
                            // from it is used below.
                            bitmap = icon.ToBitmap();
                        }
                    }
                    catch
                    {
                        return null;
                    }

                    // GetHbitmap creates a GDI bitmap handle that the caller must release. Once
                    // the WPF BitmapSource is built from it, DeleteObject frees the handle and the
                    // Bitmap is disposed.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    this.bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                    DeleteObject(hBitmap);
                    bitmap.Dispose();
                }

                return this.bitmapSource;
            }
        }

    }
}

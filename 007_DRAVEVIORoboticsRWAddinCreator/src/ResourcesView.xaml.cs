/*
 * Code-behind for a resources browser built from a folder tree and a file list. It pushes their
 * selections into a ResourcesViewModel and handles drag and drop between them and from outside. A
 * left-button press records a point, and a later mouse-move far enough from it starts a drag that
 * carries the selected folder or file under a private data format. DragOver handlers only choose
 * the cursor effect, while Drop handlers copy or move view models within the tree or pass dropped
 * file paths to the view model. Header clicks sort the list, and loading aligns the root folder
 * name with the product name and version.
 */
using DRAVEVIO.Robotics.RIM;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for ResourcesView.xaml
    /// </summary>
    public partial class ResourcesView : UserControl
    {
        /// <summary>
        /// These hold the point of the last left-button press on each control, and mouse-move
        /// compares against them to decide when a drag begins; they keep their old value between
        /// presses.
        /// </summary>
        private Point treeViewLeftMouseButtonDownPosition;
        private Point listViewLeftMouseButtonDownPosition;

        /// <summary>
        /// These private format names let DragOver and Drop tell an internal file drag from a
        /// folder drag, and both from an external DataFormats.FileDrop.
        /// </summary>
        private const string FileViewModelDataFormat = "DRAVEVIO.Robotics.AddinBuilder.FileViewModelDataFormat";
        private const string FolderViewModelDataFormat = "DRAVEVIO.Robotics.AddinBuilder.FolderViewModelDataFormat";

        /// <summary>
        /// These remember the last sorted column and its direction, so a second click on the same
        /// header reverses the order.
        /// </summary>
        private GridViewColumnHeader lastHeaderClicked = null;
        private ListSortDirection lastDirection = ListSortDirection.Ascending;

        public ResourcesView()
            : base()
        {
            InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null && this.DataContext != null)
            {
                if (this.DataContext is ResourcesViewModel vm)
                {
                    // Anything that is not a FolderViewModel, including no selection, sets
                    // SelectedFolder to null.
                    vm.SelectedFolder = treeView.SelectedItem as FolderViewModel;
                }
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            // A new list is built on each change, so the view model gets a snapshot rather than
            // the ListView's live SelectedItems; without a DataContext nothing is assigned.
            List<FileViewModel> selectedFileViewModels = new List<FileViewModel>();
            if (listView != null && this.DataContext != null)
            {
                foreach (FileViewModel item in listView.SelectedItems)
                {
                    selectedFileViewModels.Add(item);
                }

                if (this.DataContext is ResourcesViewModel vm)
                {
                    vm.SelectedFiles = selectedFileViewModels;
                }
            }
        }

        private void TreeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The point is measured relative to tv, matching the coordinates
                // TreeView_MouseMove reads.
                this.treeViewLeftMouseButtonDownPosition = e.GetPosition(this.tv);
            }
        }

        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentMousePosition = e.GetPosition(this.tv);
                // A drag begins only after the pointer moves more than 10 units on either axis,
                // e.g. from (0,0) to (11,3), so plain clicks and small jitters do not start drags.
                if ((Math.Abs(currentMousePosition.X - this.treeViewLeftMouseButtonDownPosition.X) > 10) ||
                    (Math.Abs(currentMousePosition.Y - this.treeViewLeftMouseButtonDownPosition.Y) > 10))
                {
                    FolderViewModel folderViewModel = this.tv.SelectedItem as FolderViewModel;
                    // A folder with no Parent cannot be dragged. DoDragDrop does not return until
                    // the drop completes or is cancelled.
                    if (folderViewModel != null && (folderViewModel.Parent != null))
                    {
                        DataObject dataObject = new DataObject(FolderViewModelDataFormat, folderViewModel);
                        DragDrop.DoDragDrop(this.tv, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }
            }
        }

        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;

            // The effect starts at None, so unrecognised data shows a no-drop cursor. Internal
            // file and folder drags copy while Control is held and move otherwise, and external
            // file drops always copy.
            e.Effects = DragDropEffects.None;

            if (dataObject.GetDataPresent(FolderViewModelDataFormat))
            {
                if (Utils.IsControlKeyPressed(e))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            else if (dataObject.GetDataPresent(FileViewModelDataFormat))
            {
                if (Utils.IsControlKeyPressed(e))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }

            // Marking the event handled stops it from bubbling, so an enclosing element's handler
            // cannot replace the chosen effect.
            e.Handled = true;
        }

        private void TreeView_Drop(object sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;

            // The target folder comes from the Header of the TreeViewItem that raised the event;
            // any other sender or header type yields null, and the drop is ignored.
            TreeViewItem draggedOverTreeViewItem = sender as TreeViewItem;

            FolderViewModel folderViewModel = draggedOverTreeViewItem?.Header as FolderViewModel;
            if (folderViewModel == null)
            {
                return;
            }

            if (dataObject.GetDataPresent(FileViewModelDataFormat))
            {
                if (dataObject.GetData(FileViewModelDataFormat) is FileViewModel fileViewModel)
                {
                    // When Utils.IsCopyDrop holds, a new file entry is added from the dragged
                    // file's Name and Source, unless the target already has a file with that name.
                    if (Utils.IsCopyDrop(e))
                    {
                        if (!folderViewModel.FileExists(fileViewModel.Name))
                        {
                            folderViewModel.AddFile(fileViewModel.Name, fileViewModel.Source);
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                    else if (Utils.IsMoveDrop(e) && !folderViewModel.FileExists(fileViewModel.Name))
                    {
                        // A move adds the file to the target before deleting the original, so the
                        // original is only removed once its replacement exists; an existing name
                        // there blocks the whole move.
                        folderViewModel.AddFile(fileViewModel.Name, fileViewModel.Source);
                        ResourceViewModelHelper.Delete(fileViewModel);
                        e.Effects = DragDropEffects.Move;
                    }
                }
                e.Handled = true;
            }
            else if (dataObject.GetDataPresent(FolderViewModelDataFormat))
            {
                // Dropping a folder onto itself is ignored. ReferenceEquals compares instances, so
                // a different folder with the same name still passes this check.
                if (dataObject.GetData(FolderViewModelDataFormat) is FolderViewModel sourceFolderViewModel
                    && ReferenceEquals(sourceFolderViewModel, folderViewModel) == false)
                {
                    if (Utils.IsCopyDrop(e))
                    {
                        // The copy is refused when the target already has a subfolder of that name
                        // or when ResourceViewModelHelper.IsParent(target, source) returns true.
                        if (!(folderViewModel.SubFolderExists(sourceFolderViewModel.Name)
                            || ResourceViewModelHelper.IsParent(folderViewModel, sourceFolderViewModel)))
                        {
                            folderViewModel.AddFolder(ResourceViewModelHelper.DeepCopy(sourceFolderViewModel, folderViewModel));
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                    else if (Utils.IsMoveDrop(e) && !(folderViewModel.SubFolderExists(sourceFolderViewModel.Name)
                        || ResourceViewModelHelper.IsParent(folderViewModel, sourceFolderViewModel)))
                    {
                        // A folder move is a DeepCopy placed under the target followed by deleting
                        // the source. It is guarded by the same name and IsParent checks as a
                        // copy.
                        folderViewModel.AddFolder(ResourceViewModelHelper.DeepCopy(sourceFolderViewModel, folderViewModel));
                        ResourceViewModelHelper.Delete(sourceFolderViewModel);
                        e.Effects = DragDropEffects.Move;
                    }
                }
               
                e.Handled = true;
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                // External drops hand the whole path array to the view model for this folder. A
                // null or empty array is still marked handled but adds nothing.
                string[] draggedFileNames = dataObject.GetData(DataFormats.FileDrop) as string[];
                if (draggedFileNames != null
                    && draggedFileNames.Length > 0)
                {
                    ((ResourcesViewModel)this.tv.DataContext).AddFilesAndDirectoriesToFolder(folderViewModel, draggedFileNames);
                    e.Effects = DragDropEffects.Copy;
                }
                e.Handled = true;
            }
        }

        private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.listViewLeftMouseButtonDownPosition = e.GetPosition(this.lv);
            }
        }

        private void ListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentMousePosition = e.GetPosition(this.lv);
                // The list uses a smaller threshold: moving more than 5 units on either axis, e.g.
                // 6 to the right, starts a drag. Only lv.SelectedItem is carried, even when
                // several files are selected.
                if ((Math.Abs(currentMousePosition.X - this.listViewLeftMouseButtonDownPosition.X) > 5) ||
                    (Math.Abs(currentMousePosition.Y - this.listViewLeftMouseButtonDownPosition.Y) > 5))
                {
                    FileViewModel fileViewModel = this.lv.SelectedItem as FileViewModel;
                    if (fileViewModel != null)
                    {
                        DataObject dataObject = new DataObject();

                        dataObject.SetData(FileViewModelDataFormat, fileViewModel);
                        DragDrop.DoDragDrop(this.lv, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;

            // The list only accepts external file drops, always as Copy, so internal file or
            // folder drags show a no-drop cursor over it.
            e.Effects = DragDropEffects.None;

            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;

            // Files dropped on the list go to the folder currently selected in the view model.
            // With no selected folder, or no dropped paths, the event is left unhandled.
            if (this.tv.DataContext != null && this.tv.DataContext is ResourcesViewModel)
            {
                FolderViewModel folderViewModel = (this.tv.DataContext as ResourcesViewModel).SelectedFolder;
                if (folderViewModel != null)
                {
                    if (dataObject.GetDataPresent(DataFormats.FileDrop))
                    {
                        string[] draggedFileNames = dataObject.GetData(DataFormats.FileDrop) as string[];
                        if (draggedFileNames != null
                            && draggedFileNames.Length > 0)
                        {
                            ((ResourcesViewModel)this.tv.DataContext).AddFilesAndDirectoriesToFolder(folderViewModel, draggedFileNames);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the view model's SearchCommand with a null parameter, reaching the view
            // model through tv's DataContext.
            if (e.Key == Key.Return)
            {
                ((ResourcesViewModel)this.tv.DataContext).SearchCommand.Execute(null);
            }
        }

        /// <summary>
        /// Sort files depending on header clicked
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Header clicks bubble up to this handler, so OriginalSource gives the header actually
            // clicked. The padding header beyond the last column is ignored.
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            ListSortDirection lsdDirection;
            string headerTag = header?.Tag?.ToString();

            if (header != null && header.Role != GridViewColumnHeaderRole.Padding)
            {
                // A different column always starts Ascending, and repeated clicks on the same one
                // alternate: clicks on A, A, B give Ascending, Descending, Ascending.
                if (header != lastHeaderClicked)
                {
                    lsdDirection = ListSortDirection.Ascending;
                }
                else
                {
                    if (lastDirection == ListSortDirection.Ascending)
                    {
                        lsdDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        lsdDirection = ListSortDirection.Ascending;
                    }
                }
                // Clearing first leaves a single sort key. The header's Tag text is used as the
                // property name to sort on.
                lv.Items.SortDescriptions.Clear();

                lastHeaderClicked = header;
                lastDirection = lsdDirection;
                lv.Items.SortDescriptions.Add(new SortDescription(headerTag, lastDirection));
            }
        }

        private void ResourcesView_loaded(object sender, RoutedEventArgs e)
        {

            ResourcesViewModel resourcesViewModel = this.DataContext as ResourcesViewModel;

            // When IsRobotWare7Addin is set, the root is renamed if it differs from
            // ProductName_VersionFormatted. Otherwise it is compared with
            // ProductName_ProductVersion.
            if (ViewService.Instance().IsRobotWare7Addin)
            {
                if (string.Compare(resourcesViewModel.RootFolderName,
                    $"{resourcesViewModel.ProjectViewModel.ProductName}_{resourcesViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted}") != 0)
                {
                    // parse the version then ignore any build numbers
                    SemanticVersion semanticVersion = SemanticVersion.Parse(resourcesViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted);
                    // The rebuilt version keeps major, minor, patch and pre-release and passes an
                    // empty string for the last argument, and that value is what gets formatted
                    // into the root name.
                    SemanticVersion semanticVersionWithoutBuild = new SemanticVersion(
                        semanticVersion.Major,
                        semanticVersion.Minor,
                        semanticVersion.Patch,
                        semanticVersion.PreRelease,
                        "");

                    resourcesViewModel.RootFolderName = $"{resourcesViewModel.ProjectViewModel.ProductName}_{semanticVersionWithoutBuild}";
                }
            }
            else if (string.Compare(resourcesViewModel.RootFolderName, resourcesViewModel.ProjectViewModel.ProductName + "_" + resourcesViewModel.ProjectViewModel.ProductVersion) != 0)
            {
                // string.Compare with no options is culture-sensitive and case-sensitive, so a
                // name differing only in case is rewritten. For example, ProductName Tool with
                // ProductVersion 1.0 gives Tool_1.0.
                resourcesViewModel.RootFolderName = resourcesViewModel.ProjectViewModel.ProductName + "_" + resourcesViewModel.ProjectViewModel.ProductVersion;
            }

        }
    }
}

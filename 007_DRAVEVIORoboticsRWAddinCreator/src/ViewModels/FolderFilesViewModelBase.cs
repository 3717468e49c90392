/*
 * Models one named node of a folder-and-file tree that knows its parent, so a node's path is built
 * by walking upward. A change to Name marks the project dirty through the shared IsDirtyTracker
 * and then raises a change notice.
 */
using System.Text;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class FolderFilesViewModelBase : ObservableObject
    {
        private FolderFilesViewModelBase parent;
        private string name;

        protected FolderFilesViewModelBase(string name, FolderFilesViewModelBase parent)
        {
            Name = name;
            this.parent = parent;
        }

        internal FolderFilesViewModelBase Parent
        {
            get { return parent; }
        }

        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    name = value;
                    SetDirty();
                    RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// The loop walks from this node up to the root, putting "\" and then the name at the front
        /// each time. For root "R" with child "A", A gives "A\" and R then gives "R\A\", so the
        /// result always ends with a backslash.
        /// </summary>
        public string FullPath
        {
            get
            {
                var current = this;

                var sb = new StringBuilder();

                while (current != null)
                {
                    sb.Insert(0, '\\');
                    sb.Insert(0, current.Name);
                    current = current.parent;
                }

                return sb.ToString();
            }
        }
    }
}

/*
 * Models the manifest's option tree for editing: a root holding groups and feature references,
 * where each node knows its parent and its children. The Group and ReferenceWithSubGroup getters
 * walk the children recursively to rebuild the package model objects, so the child list is what
 * gets written out. DeepCopy clones a subtree through each type's PartialCopy override, which
 * copies a node without its children. Renames and structural changes set the shared dirty flag in
 * IsDirtyTracker.Instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// Tree node for one option reference. Only its identity is kept in the wrapped model, while
    /// nested groups and references live in Children.
    /// </summary>
    public class FeatureReferenceViewModel : ManifestViewModelBase
    {
        private ProductManifestFeatureReferenceWithSubGroup productManifestFeature;

        public FeatureReferenceViewModel(string name, string id, ManifestViewModelBase parent)
            : base(name, parent)
        {
            productManifestFeature = new ProductManifestFeatureReferenceWithSubGroup();
            productManifestFeature.Identity = id;
        }

        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        /// <summary>
        /// Builds a new model object on every read: GroupViewModel children go into Groups and
        /// FeatureReferenceViewModel children into Features, each converted recursively. Children
        /// of any other type are left out.
        /// </summary>
        public ProductManifestFeatureReferenceWithSubGroup ReferenceWithSubGroup
        {
            get
            {
                var reference = new ProductManifestFeatureReferenceWithSubGroup();
                reference.Identity = Identity;
                reference.Groups.Clear();
                foreach (ManifestViewModelBase child in Children)
                {
                    if (child is GroupViewModel)
                    {
                        reference.Groups.Add(((GroupViewModel)child).Group);
                    }
                    if (child is FeatureReferenceViewModel)
                    {
                        reference.Features.Add(((FeatureReferenceViewModel)child).ReferenceWithSubGroup);
                    }
                }
                return reference;
            }
        }

        /// <summary>
        /// Copies the name and identity only; DeepCopy adds the children and the parent.
        /// </summary>
        public override ManifestViewModelBase PartialCopy()
        {
            return new FeatureReferenceViewModel(Name, Identity, null);
        }

        public string Identity
        {
            get { return productManifestFeature.Identity; }
            set
            {
                // Only a real change marks the document dirty and raises a notice.
                if (value != productManifestFeature.Identity)
                {
                    productManifestFeature.Identity = value;
                    SetDirty();
                    RaisePropertyChanged("Identity");
                }
            }
        }
    }

    public class GroupViewModel : ManifestViewModelBase
    {
        private ProductManifestGroup productManifestGroup;

        public GroupViewModel(string name, ManifestViewModelBase parent)
            : base(name, parent)
        {
            productManifestGroup = new ProductManifestGroup();
            productManifestGroup.DisplayName = name;
        }

        /// <summary>
        /// Wraps an existing model and takes its display name as the node name. The model's own
        /// subgroups and features are replaced on each read of Group by whatever the node's
        /// children produce.
        /// </summary>
        public GroupViewModel(ProductManifestGroup group, ManifestViewModelBase parent)
            : base(group.DisplayName, parent)
        {
            productManifestGroup = group;
        }

        public ProductManifestGroup Group
        {
            // Rewrites the wrapped model in place from the current name and children, then returns
            // that same object, so a caller holding an earlier result sees it change on the next
            // read.
            get
            {
                productManifestGroup.DisplayName = Name;
                productManifestGroup.Groups.Clear();
                productManifestGroup.Features.Clear();
                foreach (var child in Children)
                {
                    if (child is FeatureReferenceViewModel)
                        productManifestGroup.Features.Add(((FeatureReferenceViewModel)child).ReferenceWithSubGroup);
                    if (child is GroupViewModel)
                        productManifestGroup.Groups.Add(((GroupViewModel)child).Group);

                }
                return productManifestGroup;
            }
            private set
            {
                productManifestGroup = value;
                Name = productManifestGroup.DisplayName;
            }
        }
        /// <summary>
        /// Only the name is carried into a new group model; other settings of the wrapped model are
        /// not copied.
        /// </summary>
        public override ManifestViewModelBase PartialCopy()
        {
            return new GroupViewModel(Name, null);
        }
    }

    public class ManifestRootViewModel : ManifestViewModelBase
    {
        public ManifestRootViewModel(string name, ManifestViewModelBase parent)
            : base(name, parent)
        {

        }

        public override ManifestViewModelBase PartialCopy()
        {
            return new ManifestRootViewModel(Name, null);
        }
    }

    /// <summary>
    /// Extension methods that narrow AddChild and InsertChild to one node type.
    /// </summary>
    public static class ManifestViewModelHelper
    {
        public static void AddCategory(this ManifestViewModelBase item, CategoryViewModel category)
        {
            item.AddChild(category);
        }

        public static void AddFeature(this ManifestViewModelBase item, FeatureReferenceViewModel feature)
        {
            item.AddChild(feature);
        }

        public static void InsertFeature(this ManifestViewModelBase item, int index, FeatureReferenceViewModel feature)
        {
            item.InsertChild(index, feature);
        }

        public static void AddGroup(this ManifestViewModelBase item, GroupViewModel group)
        {
            item.AddChild(group);
        }
    }

    public class ManifestViewModelBase : ObservableObject
    {
        private ManifestViewModelBase parent;
        private string name;
        private ObservableCollection<ManifestViewModelBase> children = new ObservableCollection<ManifestViewModelBase>();
        private bool isExpanded;
        private bool isSelected;

        /// <summary>
        /// Name is set through its property, so creating a node with a non-null name also marks the
        /// document dirty.
        /// </summary>
        public ManifestViewModelBase(string name, ManifestViewModelBase parent)
        {
            Name = name;
            this.parent = parent;
        }

        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public ManifestViewModelBase Parent
        {
            get { return parent; }
        }

        public string Name
        {
            get { return name; }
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
        /// Walks up from this node and returns true if the given node is any ancestor. Passing null
        /// returns true for every node, since the walk always reaches a node whose Parent is null.
        /// </summary>
        public bool IsParent(ManifestViewModelBase parent)
        {
            var parentItem = this;
            while (parentItem != null)
            {
                if (parentItem.Parent == parent) return true;

                parentItem = parentItem.Parent;
            }
            return false;
        }

        public virtual ManifestViewModelBase PartialCopy()
        {
            return PartialCopy();
        }

        /// <summary>
        /// Each type's PartialCopy override supplies the copied node. Children are added through
        /// AddChild, so copying marks the document dirty. For a group with two references, the copy
        /// is a new group holding two new references whose parent is the new group.
        /// </summary>
        public ManifestViewModelBase DeepCopy(ManifestViewModelBase parent)
        {
            var copy = PartialCopy();
            copy.parent = parent;
            foreach (ManifestViewModelBase child in children)
            {
                copy.AddChild(child.DeepCopy(copy));
            }
            return copy;
        }

        public void AddChild(ManifestViewModelBase child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            Children.Add(child);

            SetDirty();
            RaisePropertyChanged("Children");
        }

        /// <summary>
        /// The index must be between 0 and the child count, as ObservableCollection.Insert
        /// requires.
        /// </summary>
        public void InsertChild(int index, ManifestViewModelBase child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            Children.Insert(index, child);

            SetDirty();
            RaisePropertyChanged("Children");
        }

        /// <summary>Checks if a child with the <see cref="Name"/> exists</summary>
        public bool ChildExists(string itemName)
        {
            // Blank names never count as existing.
            if (string.IsNullOrWhiteSpace(itemName)) return false;

            return Children.Any(d => d.Name == itemName);
        }

        /// <summary>Rename the current element</summary>
        public void Rename(string newItemName)
        {
            // The checks run in order. Renaming to the current name fails on the third check,
            // because this node's own name already exists in the parent.
            if (string.IsNullOrWhiteSpace(newItemName)) throw new ArgumentNullException("newItemName");
            if (Parent == null) throw new NotSupportedException("Item (child) has no parent");
            if (Parent.ChildExists(newItemName)) throw new ArgumentException("Item is already exist.");
            if (!Parent.ChildExists(Name)) throw new InvalidOperationException("This Item is not in the correct parent");

            Name = newItemName;
        }

        /// <summary>Delete this element in the parent. Must have a parent exception on root elements</summary>
        public void Delete()
        {
            // Root nodes cannot be deleted. The change notice is raised on the parent, because the
            // parent's Children list is what changed.
            if (Parent == null) throw new NotSupportedException("Item (child) has no parent");

            Parent.Children.Remove(this);

            SetDirty();
            Parent.RaisePropertyChanged("Children");
        }

        #region UI Stuff

        public ObservableCollection<ManifestViewModelBase> Children
        {
            get { return children; }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }

                // Expanding a node expands every ancestor in turn, even when its own value was
                // already true; collapsing leaves the ancestors open.
                if (isExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        #endregion
    }
}

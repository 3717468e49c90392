/*
 * Wraps a ProductManifestCategory as a tree node and keeps the node's Name and the category's
 * DisplayName in step. The constructors copy DisplayName into Name, and the Category getter writes
 * Name back before returning the model. Child nodes are cast to GroupViewModel, and Groups yields
 * their models. Changing CategoryType marks the shared dirty tracker and notifies bindings.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.Packaging;


namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    public class CategoryViewModel : ManifestViewModelBase
    {
        /// <summary>
        /// These are the fixed choices offered for CategoryType. The static property hands out this
        /// same array on every call, so a change to one of its elements would be seen by every
        /// caller.
        /// </summary>
        private static ProductManifestCategoryType[] CategoryTypeOptionsDefault =
        {
            ProductManifestCategoryType.System,
            ProductManifestCategoryType.Robot,
        };
        public static ProductManifestCategoryType[] CategoryTypeOptions { get { return CategoryTypeOptionsDefault; } }

        private ProductManifestCategory productManifestCategory;


        public CategoryViewModel(string name, ManifestViewModelBase parent)
            : base(name, parent)
        {
            // A new category starts as a System category whose display name is the node name.
            this.productManifestCategory = new ProductManifestCategory();
            this.productManifestCategory.DisplayName = name;
            this.productManifestCategory.Type = ProductManifestCategoryType.System;
        }

        public CategoryViewModel(ProductManifestCategory category, ManifestViewModelBase parent)
            : base(category.DisplayName, parent)
        {
            // This goes through the private setter, so Name picks up the category's DisplayName.
            this.Category = category;
        }

        public ProductManifestCategory Category
        {
            get
            {
                // Any rename made through Name is pushed into the model here, so the returned
                // category always carries the current node name.
                this.productManifestCategory.DisplayName = this.Name;
                return this.productManifestCategory;
            }

            private set
            {
                this.productManifestCategory = value;
                this.Name = this.productManifestCategory.DisplayName;
            }
        }

        public IEnumerable<ProductManifestGroup> Groups
        {
            get
            {
                // Enumeration is lazy and casts every child to GroupViewModel, so a child of any
                // other type throws when the sequence is walked.
                foreach (var groupVm in this.Children)
                {
                    yield return ((GroupViewModel)groupVm).Group;
                }
            }
        }

        public override ManifestViewModelBase PartialCopy()
        {
            // The copy has no parent and no children. The initializer runs after the constructor
            // has set Type to System. For example, copying a Robot category yields a Robot copy
            // and marks the tracker dirty because the type differs from System, while copying a
            // System category marks nothing.
            return new CategoryViewModel(this.Name, null) { CategoryType = this.CategoryType };
        }

        /// <summary>
        /// Set isDirty in IsDirty tracker
        /// </summary>
        private void SetDirty()
        {
            IsDirtyTracker.Instance.SetIsDirty();
        }

        public ProductManifestCategoryType CategoryType
        {
            get
            {
                return this.productManifestCategory.Type;
            }

            set
            {
                // Assigning the current value is ignored, so reselecting the same option neither
                // marks dirty nor raises a notification.
                if (value != this.productManifestCategory.Type)
                {
                    this.productManifestCategory.Type = value;
                    this.SetDirty();
                    this.RaisePropertyChanged("CategoryType");
                }
            }
        }
    }
}

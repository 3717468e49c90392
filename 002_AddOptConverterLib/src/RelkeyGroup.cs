/*
 * Models one relkey group: its items in file order and the items that open it as a subgroup. A
 * group with an empty SubGroupId is a main group; any other is a subgroup, found through an item's
 * SubGroupReferenceId. RelkeyReader fills ParentItems after parsing, and the converter uses them
 * for dependency and default-selection rules.
 */
using System.Collections.Generic;

namespace AddOptConverterLib
{
    public class RelkeyGroup
    {
        private readonly List<RelkeyGroupItem> items = new List<RelkeyGroupItem>();
        private readonly List<RelkeyGroupItem> parentItems = new List<RelkeyGroupItem>();

        public string DisplayName { get; set; }

        public string Category { get; set; }

        public string SubGroupId { get; set; }

        public void AddItem(RelkeyGroupItem item)
        {
            items.Add(item);
        }

        public bool IsSubGroup
        {
            get { return !IsMainGroup; }
        }

        public bool IsMainGroup
        {
            get { return string.IsNullOrEmpty(SubGroupId); }
        }

        public bool HasItems
        {
            get { return items.Count > 0; }
        }

        /// <summary>
        /// Returns the live list; the converter checks the item at index 0 for default selection
        /// and conflicts.
        /// </summary>
        public List<RelkeyGroupItem> Items { get { return items; } }

        public bool IsSynthesized { get; set; }

        public string GroupName { get; set; }

        public bool HasParentItems()
        {
            return parentItems.Count > 0;
        }

        /// <summary>
        /// Null, which the root call passes for main groups, and repeats are ignored, so an item
        /// that reaches this group twice is recorded once.
        /// </summary>
        public void AddParent(RelkeyGroupItem parentItem)
        {
            if (parentItem == null)
            {
                return;
            }
            if (parentItems.Contains(parentItem))
            {
                return;
            }
            parentItems.Add(parentItem); 
            
        }

        public List<RelkeyGroupItem> ParentItems
        {
            get { return parentItems; }
        }
    }
}

/*
 * Represents one item line of a group: display name, owning group, dat file, optional subgroup
 * reference and constraint flags.
 */
using System.Collections.Generic;

namespace AddOptConverterLib
{
	public class RelkeyGroupItem
	{
		private readonly Dictionary<string, object> customPropertiesDictionary = new Dictionary<string, object>();
		/// <summary>
		/// The owning group is fixed at construction.
		/// </summary>
		private readonly RelkeyGroup group;
		
		public RelkeyGroupItem(string displayName, RelkeyGroup group)
		{
			DisplayName = displayName;
			this.group = group;
		}

		public string DisplayName { get; set; }

		public RelkeyGroup ParentGroup
		{
			get { return group; }
		}

		public string DatFilename { get; set; }

		public bool IsFeature
		{
			// Only a dat file named exactly "void" marks a pure grouping item; any other value,
			// null included, counts as a feature.
			get { return DatFilename != "void"; }
		}

		public bool IsGroup
		{
			get { return !IsFeature; }
		}

		public string SubGroupReferenceId { get; set; }

		public bool HasSubGroup
		{
			get { return !string.IsNullOrEmpty(SubGroupReferenceId); }
		}

		public RelkeyGroupItemConstraints Constraints { get; set; }

		public Dictionary<string, object> CustomPropertiesDictionary
		{
			get { return customPropertiesDictionary; }
		}
	}
}

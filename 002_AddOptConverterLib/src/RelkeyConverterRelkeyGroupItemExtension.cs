/*
 * A feature id is the group name without its first three characters, plus the item's display name,
 * normalised. For example, "G01Tools" and "Arc Welder" give "tools.arc.welder".
 */
namespace AddOptConverterLib
{
	internal static class RelkeyConverterRelkeyGroupItemExtension
	{
		public static string GetFeatureId(this RelkeyGroupItem item)
		{
			return NamingRules.GenerateIdentity(item.ParentGroup.GroupName.Substring(3) + " " + item.DisplayName);
		}
	}
}

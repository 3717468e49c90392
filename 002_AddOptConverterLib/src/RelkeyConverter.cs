/*
 * Builds a ProductManifest add-in description from a parsed Relkey. Convert resets per-run state
 * and walks each main group recursively through BuildGroup, which nests group trees under one
 * system category. BuildGroup creates each feature only once in manifest.Features, and adds
 * dependency rules from parent items and default-selected subgroups, plus conflict rules for
 * mutual-option groups. Feature data is read from each item's dat file in datFileDirectory. The
 * manifest and the conflict-name list are instance fields that the recursion shares and each
 * Convert call replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DRAVEVIO.Robotics.Packaging;

namespace AddOptConverterLib
{
	public class RelkeyConverter
	{
		/// <summary>
		/// Names of groups whose conflict rule has been emitted, so a subgroup reached through
		/// several parents yields one conflict.
		/// </summary>
		private List<string> addedConflictGroupNamesList;
		private readonly string datFileDirectory;
		private readonly Relkey relkey;
		private ProductManifest manifest;
		
		/// <summary>
		/// datFileDirectory is not checked here; it is only combined with each item's DatFilename
		/// when feature data is read.
		/// </summary>
		public RelkeyConverter(Relkey relkey, string datFileDirectory)
		{
			if (relkey == null)
			{
				throw new ArgumentNullException("relkey");
			}
			this.relkey = relkey;
			this.datFileDirectory = datFileDirectory;
		}
		
		public ProductManifest Convert()
		{
			// Reset on every call, so a second Convert does not carry over features, rules or
			// conflict names from the first.
			addedConflictGroupNamesList = new List<string>();
			manifest = new ProductManifest();
			manifest.Product = new ProductManifestProduct();
			manifest.Rules = new ProductManifestRules();
			
			manifest.Product.Name = relkey.Info.Title;
			manifest.Product.Type = ProductManifestProductType.AddIn;
			
			// For example, the title "Spot Weld" gives the category "Spot Weld Features".
			var manifestCategory = new ProductManifestCategory(String.Format("{0} Features", manifest.Product.Name), ProductManifestCategoryType.System);
			// Only main groups are roots; subgroups are reached through the items that reference
			// them.
			foreach (var group in relkey.Groups.Where(group => !group.IsSubGroup))
			{
				var manifestGroup = new ProductManifestGroup(group.DisplayName);
				BuildGroup(manifestGroup, group);
				manifestCategory.Groups.Add(manifestGroup);
			}
			manifest.Categories.Add(manifestCategory);
			return manifest;
		}
		
		
		private static bool HasConflicts(IEnumerable<RelkeyGroupItem> list)
		{
			// Only the first item's mutual flag decides for the whole group.
			var groupItems = list as RelkeyGroupItem[] ?? list.ToArray();
			return list != null && groupItems.Any() && groupItems.ElementAt(0).Constraints.IsMutualOption;
		}
		
		
		/// <summary>
		/// Adds a reference in manifestGroup for each item, recursing into subgroups. Features and
		/// rules are created only the first time a feature id is seen, so an item shared by several
		/// groups yields one feature but several references.
		/// </summary>
		private void BuildGroup(ProductManifestGroup manifestGroup, RelkeyGroup relkeyGroup)
		{
			foreach (var item in relkeyGroup.Items)
			{
				// A plain feature that opens no subgroup.
				if ((item.IsFeature) && (!item.HasSubGroup))
				{		
					manifestGroup.Features.Add(new ProductManifestFeatureReferenceWithSubGroup(item.GetFeatureId()));
					if (!FeatureExists(manifest.Features, item.GetFeatureId()))
					{
						// An item is default-selected only when it is the first item of a group
						// that no item opens. It is locked only when, in addition, it is mutual,
						// requires a licence and is its group's only item.
						var manifestFeature = new ProductManifestFeature
						{
							DisplayName = item.DisplayName,
							Identity = item.GetFeatureId(),
							RequiresLicense = !item.Constraints.IsFreeOption,
							IsDefaultSelected = (item.Constraints.IsDefaultSelected && relkeyGroup.Items.IndexOf(item) == 0 && !relkeyGroup.HasParentItems()),
							IsSelectionLocked = (item.Constraints.IsDefaultSelected && item.Constraints.IsMutualOption && !item.Constraints.IsFreeOption && relkeyGroup.Items.Count == 1 && !relkeyGroup.HasParentItems())
						};
						
						// Each key/value pair from the item's dat file becomes feature data; a
						// missing file adds nothing.
						foreach (var keyValue in GetDatFileContents(Path.Combine(datFileDirectory, item.DatFilename)))
						{
							manifestFeature.FeatureData.Add(keyValue);
						}
						
						manifest.Features.Add(manifestFeature);
						
						// The parents are the items that open this item's group. One parent gives
						// an all-of dependency; several give an any-of dependency on them.
						if (item.ParentGroup.ParentItems.Count > 0)
						{
							var manifestDependency = new ProductManifestDependency(manifestFeature.Identity);
							if (item.ParentGroup.ParentItems.Count == 1)
							{
								manifestDependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(item.ParentGroup.ParentItems[0].GetFeatureId()));
							}
							else
							{
								foreach (var parentItem in item.ParentGroup.ParentItems)
								{
									manifestDependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(parentItem.GetFeatureId()));
								}
							}
							
							manifest.Rules.Dependencies.Add(manifestDependency);
						}
					}
				}
				else if ((item.IsFeature && item.HasSubGroup) || (item.IsGroup && item.HasSubGroup))
				{
					// Items that open a subgroup, whether features or pure groupings with a "void"
					// dat file. The subgroup is built recursively and nested under this item's
					// reference.
					var featureReferenceGroup = new ProductManifestFeatureReferenceWithSubGroup(item.GetFeatureId());
					var subRelkeyGroup = FindSubGroup(item.SubGroupReferenceId);
					var subManifestGroup = new ProductManifestGroup(subRelkeyGroup.DisplayName);
					BuildGroup(subManifestGroup, subRelkeyGroup);
					featureReferenceGroup.Groups.Add(subManifestGroup);
					manifestGroup.Features.Add(featureReferenceGroup);
					if (!FeatureExists(manifest.Features, item.GetFeatureId()))
					{
						var manifestFeature = new ProductManifestFeature
						{
							DisplayName = item.DisplayName,
							Identity = item.GetFeatureId(),
							RequiresLicense = !item.Constraints.IsFreeOption,
							IsDefaultSelected = (item.Constraints.IsDefaultSelected && relkeyGroup.Items.IndexOf(item) == 0 && !relkeyGroup.HasParentItems()),
							IsSelectionLocked = (item.Constraints.IsDefaultSelected && item.Constraints.IsMutualOption && !item.Constraints.IsFreeOption && relkeyGroup.Items.Count == 1 && !relkeyGroup.HasParentItems())
						};
						// Grouping items have no dat file, so their feature gets no data.
						if (item.IsFeature)
						{
							foreach (var keyValue in GetDatFileContents(Path.Combine(datFileDirectory, item.DatFilename)))
							{
								manifestFeature.FeatureData.Add(keyValue);
							}
						}
						manifest.Features.Add(manifestFeature);
						
						if (item.ParentGroup.ParentItems.Count > 0)
						{
							var manifestDependency = new ProductManifestDependency(manifestFeature.Identity);
							if (item.ParentGroup.ParentItems.Count == 1)
							{
								manifestDependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(item.ParentGroup.ParentItems[0].GetFeatureId()));
							}
							else
							{
								foreach (var parentItem in item.ParentGroup.ParentItems)
								{
									manifestDependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(parentItem.GetFeatureId()));
								}
							}
							
							manifest.Rules.Dependencies.Add(manifestDependency);
						}
						
						if (item.HasSubGroup)
						{
							var subGroup = FindSubGroup(item.SubGroupReferenceId);
							// When the subgroup's first item is default-selected, this feature
							// requires the subgroup: all-of its single item, or any-of its several
							// items.
							if (subGroup.HasItems && subGroup.Items[0].Constraints.IsDefaultSelected)
							{
								var manifestDependency = new ProductManifestDependency(manifestFeature.Identity);
								if (subGroup.Items.Count == 1)
								{
									manifestDependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(subGroup.Items[0].GetFeatureId()));
								}
								else
								{
									foreach (var subGroupItem in subGroup.Items)
									{
										manifestDependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(subGroupItem.GetFeatureId()));
									}
								}
								manifest.Rules.Dependencies.Add(manifestDependency);
							}
						}
					}
				}
				else
				{
					// Reached for a "void" item that opens no subgroup.
					throw new InvalidOperationException();
				}
			}
			
			// Applies to a group of two or more items whose first item is mutual, once per
			// GroupName. Every item, including subgroup openers, is listed in the conflict.
			if (HasConflicts(relkeyGroup.Items) && relkeyGroup.Items.Count() > 1 && !addedConflictGroupNamesList.Contains(relkeyGroup.GroupName))
			{
				var manifestConflict = new ProductManifestConflict();
				foreach (var item in relkeyGroup.Items)
				{
					manifestConflict.FeaturesReferencies.Add(new ProductManifestFeatureReference(item.GetFeatureId()));
				}
				manifest.Rules.Conflicts.Add(manifestConflict);
				addedConflictGroupNamesList.Add(relkeyGroup.GroupName);
			}
		}
		
		
		/// <summary>
		/// Returns the first group whose SubGroupId matches, or null if none does.
		/// </summary>
		private RelkeyGroup FindSubGroup(string groupRef)
		{
			return relkey.Groups.FirstOrDefault(group => group.SubGroupId == groupRef);
		}
		
		
		/// <summary>
		/// Runs lazily, so the file is opened only when the result is enumerated. Lines of the form
		/// "-id KEY -key VALUE" yield KEY mapped to VALUE; other lines yield nothing.
		/// </summary>
		private static IEnumerable<ProductManifestFeatureKeyValue> GetDatFileContents(string path)
		{
			if (File.Exists(path))
			{
				using (var fileStream = File.OpenRead(path))
				using (var streamReader = new StreamReader(fileStream))
				{
					while (streamReader.Peek() >= 0)
					{
						var line = streamReader.ReadLine();
						// Blank lines and lines starting with '#' are skipped.
						if ((line != null && line.Length == 0) || (line != null && line.StartsWith("#")))
						{
							continue;
						}
						var result = RelkeyReader.ExtractLine(line);
						
						// For example, -id Speed -key -path "a b" splits into [-id, Speed, -key,
						// -path, a b] and yields Speed mapped to -path "a b".
						if ((result[0] == "-id") && (result[2] == "-key"))
						{
							if (result[3].Trim(' ') == "-id")
							{
								yield return new ProductManifestFeatureKeyValue(result[1], String.Format("-id \"{0}\"", result[4]));
							} 
							else if (result[3].Trim(' ') == "-path")
							{
								yield return new ProductManifestFeatureKeyValue(result[1], String.Format("-path \"{0}\"", result[4]));
							}
							else
							{
								// Any other value after -key is kept bare, without quotes or a
								// prefix.
								yield return new ProductManifestFeatureKeyValue(result[1], String.Format("{0}", result[3]));
							}
						}
					}
				}
			}
		}

		
		private bool FeatureExists(IEnumerable<ProductManifestFeature> features, string featureId)
		{
			return features.Any(feature => feature.Identity == featureId);
		}
	}
}

/*
 * Parses a relkey text file, read as ISO-8859-1, into a Relkey. Header lines set the title, owner
 * and type. A line starting with & sets the subgroup id for the groups that follow. Other lines
 * are split by ExtractLine; each either starts a new group or adds an item to the current one,
 * depending on whether its first field repeats the previous group name. After parsing,
 * SetParentRelations walks from every main group through subgroup references and records each
 * group's parents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AddOptConverterLib
{
    public static class RelkeyReader
    {
        public static Relkey ReadRelkey(Stream stream)
        {
            var relkey = new Relkey { Info = new RelkeyInfo() };

            var reader = new StreamReader(stream, Encoding.GetEncoding("iso-8859-1"));

            var previousGroupName = "";

            // This value persists: every group after an & line takes this id until the next &
            // line. Groups before any & line get an empty id and so become main groups.
            string subGroupId = "";

            var group = new RelkeyGroup();

            try
            {
                while (reader.Peek() >= 0)
                {
                    var line = reader.ReadLine();
					// Matching is by prefix, so any line beginning with "end" or "#" is skipped.
					if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("end"))
					{
						continue;
					}
                    if (line.StartsWith("title"))
                    {
                        // For example, "title Spot Weld" gives the title "Spot Weld".
                        relkey.Info.Title = line.Substring(5).Trim();
                        continue;
                    }

                    if (line.StartsWith("owner"))
                    {
                        relkey.Info.Owner = line.Substring(5).Trim();
                        continue;
                    }

                    if (line.StartsWith("type"))
                    {
                        relkey.Info.Type = line.Substring(4).Trim();
                        continue;
                    }

                    if (line.StartsWith("&"))
                    {
                        // For example, "&sub1" sets the id "sub1".
                        var lineAsArray = ExtractLine(line.TrimStart('&'));
                        subGroupId = lineAsArray[0];
                        continue;
                    }
                    
                    // Data fields are: 0 group name, 1 constraint string (or the display name on a
                    // group header), 2 item display name, 3 dat file, and 4 an optional subgroup
                    // reference.
                    var result = ExtractLine(line);

                    // Only consecutive lines join a group; a name that returns after another group
                    // starts a new group.
                    if (result[0] == previousGroupName)
                    {
                        var item = new RelkeyGroupItem(result[2], group) { DatFilename = result[3] };

                        if (result.Length >= 5)
                        {
                            // The reference drops its first character. For example, "xsub1" gives
                            // "sub1", while a field whose second character is '/' gives no
                            // subgroup.
                            item.SubGroupReferenceId = result[4].Substring(1)[0] != '/' ? result[4].Substring(1) : string.Empty;
                        }

                        item.Constraints = new RelkeyGroupItemConstraints(result[1]);
						
						group.AddItem(item);
                    }
                    else
                    {
                        // A line with fewer than five fields is a group header: field 1 is the
                        // display name, and fields 2 and 3 may give a category. A longer line
                        // starts a group and is also its first item.
                        if (result.Length < 5)
                        {
                            group = new RelkeyGroup { DisplayName = result[1], 
                                                      Category = ExtractCategory(result), 
                                                      SubGroupId = subGroupId, 
                                                      GroupName = result[0] };

                            relkey.AddGroup(group);
							
							previousGroupName = result[0];
                        }
                        else
                        {
                            
                            // The group's own name is unknown here, so a placeholder display name
                            // is used.
                            group = new RelkeyGroup { DisplayName = "[Error parsing group name]",
                                                      Category = "",
                                                      SubGroupId = subGroupId,
                                                      GroupName = result[0] };
                            relkey.AddGroup(group);
							
							previousGroupName = result[0];
							
							var item = new RelkeyGroupItem(result[2], group) { DatFilename = result[3] };
							
                            if (result.Length >= 5)
                            {
                                item.SubGroupReferenceId = result[4].Substring(1)[0] != '/' ? result[4].Substring(1) : string.Empty;
                            }
							
                            item.Constraints = new RelkeyGroupItemConstraints(result[1]);

							group.AddItem(item);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any parse failure, including index errors on short lines, surfaces as this
                // exception; the original is not attached.
                throw new InvalidOperationException("Cannot read relkey file. It may be encrypted.");
            }

            // This runs after all groups are loaded, because items may reference subgroups defined
            // later in the file.
            var relkeyGroups = relkey.Groups.Where(g => g.IsMainGroup);
            foreach (var relkeyGroup in relkeyGroups)
            {
                // Roots pass a null parent, which AddParent ignores.
                SetParentRelations(relkey, relkeyGroup, null);
            }

            return relkey;
        }

        /// <summary>
        /// Walks down from a group, recording each item as parent of the subgroup it opens. An item
        /// whose subgroup the file does not define opens nothing.
        /// </summary>
        private static void SetParentRelations(Relkey relkey, RelkeyGroup relkeyGroup, RelkeyGroupItem relkeyGroupItem)
        {
            if (relkeyGroup == null)
            {
                return;
            }
            relkeyGroup.AddParent(relkeyGroupItem);
            foreach (var groupItem in relkeyGroup.Items)
            {
                if (groupItem.HasSubGroup)
                {
                    SetParentRelations(relkey, FindSubGroup(relkey, groupItem.SubGroupReferenceId), groupItem);
                }
            }
        }

        private static RelkeyGroup FindSubGroup(Relkey relkey, string groupReferenceId)
        {
            // Groups that follow one & line share its id, so only the first of them is found.
            return relkey.Groups.FirstOrDefault(group => group.SubGroupId == groupReferenceId);
        }

        /// <summary>
        /// For example, the fields [G01, Name, Category, Tools] give "tools."; a category is read
        /// only when field 2 is exactly "Category".
        /// </summary>
        private static string ExtractCategory(string[] line)
        {
            if (line.Length >= 4 && line[2] == "Category")
            {
                return line[3].ToLower() + ".";
            }
            return "";
        }


        /// <summary>
        /// Splits on spaces, tabs, '=' and newlines outside quotes, skipping runs of separators; a
        /// quoted span becomes one field without its quotes. For example, G01 = "Arc Tools"
        /// Category Weld gives [G01, Arc Tools, Category, Weld].
        /// </summary>
        public static string[] ExtractLine(string line)
        {
            var result = new List<string>();
            var builder = new StringBuilder();
            var quote = false;
            foreach (var c in line)
            {
                if (!quote && (c == ' ' || c == '\t' || c == '=' || c == '\n'))
                {
                    if (builder.Length == 0)
                    {
                        continue;
                    }
                    result.Add(builder.ToString());
                    builder.Clear();
                    continue;
                }

                builder.Append(c);

                // A closing quote ends the field at once, even with no separator after it.
                if (c == '\"')
                {
                    if (quote)
                    {
                        result.Add(builder.ToString().TrimStart('\"').TrimEnd('\"'));
                        builder.Clear();
                        quote = false;
                    }
                    else
                    {
                        quote = true;
                    }
                }
            }
            // Text left at the end becomes the last field; an unterminated quote keeps its leading
            // quote.
            if (builder.Length != 0)
            {
                result.Add(builder.ToString());
            }
            return result.ToArray();
        }
    }
}

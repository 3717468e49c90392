/*
 * Parses a product manifest's XML into dependency and conflict rules between features and answers
 * per-feature queries on them. Either public factory reads the XML from a path or a stream and
 * hands it to one private builder. The builder first collects the known feature names, then walks
 * the Dependency and Conflict rule nodes, expanding trailing-star patterns against those names by
 * substring match. Dependencies are merged into one entry per feature id, compared without regard
 * to case, while conflicts are kept one per rule node. GetDependency looks up one entry, and
 * GetConflicts gathers every rule touching a feature, directly, in reverse or by pattern, which
 * Calculate then folds into one result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace OptionManager
{
    /// <summary>
    /// Holds the parsed rules; instances come only from the static factories, since the constructor
    /// is private.
    /// </summary>
    public class RulesInformation
    {
        /// <summary>
        /// When built by the factories, there is one entry per feature id, ignoring case. Its AND
        /// list is filled from LogicalExpression nodes and its OR list from the Not nodes inside
        /// them.
        /// </summary>
        public List<Dependency> dependenciesDB = new List<Dependency>();

        /// <summary>
        /// One entry per Conflict node, in document order; entries with the same left side are not
        /// merged here but only when GetConflicts passes them to Calculate.
        /// </summary>
        public List<Conflict> conflictsDB = new List<Conflict>();

        /// <summary>
        /// Every feature name from the manifest's Feature nodes. Wildcard patterns in both rule
        /// kinds are expanded against it, and GetConflicts reads it again later.
        /// </summary>
        internal IEnumerable<string> featureNames;

        private RulesInformation()
        {
        }

        /// <summary>
        /// Any failure, from reading or from a rule that breaks the star rule, resurfaces as an
        /// OptionManagerException carrying only the original message; the inner exception is not
        /// attached.
        /// </summary>
        public static RulesInformation GetConstraintsInformation(string productManifestFilePath)
        {
            try
            {
                IXPathNavigable productManifest = Utility.ReadXmlFile(productManifestFilePath);
                return RulesInformation.GetConstraintsInformation(productManifest);
            }
            catch (Exception exc)
            {
                throw new OptionManagerException(exc.Message);
            }
        }

        /// <summary>
        /// Order matters: featureNames is filled first because every wildcard expansion below
        /// matches against it.
        /// </summary>
        private static RulesInformation GetConstraintsInformation(IXPathNavigable productManifest)
        {
            try
            {
                RulesInformation rulesInfo = new RulesInformation();

                List<string> featureIdCollection = new List<string>(FeatureInformation.GetFeatures(productManifest.CreateNavigator().Select("FeatureModel/Features/GenericLayout/Group/Feature")));
                rulesInfo.featureNames = featureIdCollection;

                XPathNodeIterator dependenciesCollection = productManifest.CreateNavigator().Select("FeatureModel/Rules/Dependency");

                foreach (XPathNavigator dependencyNode in dependenciesCollection)
                {
                    // A Dependency node without a features attribute is skipped entirely, along
                    // with its expressions.
                    string features = dependencyNode.GetAttribute("features", "");

                    if (string.IsNullOrEmpty(features))
                    {
                        continue;
                    }

                    // Both queries are relative to this node. Not nodes lie inside
                    // LogicalExpression nodes, and GetDependency turns the Not nodes into the OR
                    // list and the enclosing expressions into the AND list.
                    XPathNodeIterator dependencyAndFeatures = dependencyNode.Select("LogicalExpression");
                    XPathNodeIterator dependencyNotFeatures = dependencyNode.Select("LogicalExpression/Not");

                    List<string> detailedFeaturesForWildCard = new List<string>();

                    if (features.Contains("*"))
                    {
                        int end = features.Length;

                        // A star is accepted only as the last character: "Net*" passes and "N*et"
                        // throws. The text before the first star is matched with a case-sensitive
                        // Contains, not StartsWith, so "Net*" expands to both "NetFx" and
                        // "DotNet".
                        if (features.Substring(end - 1) != "*")
                        {
                            throw new OptionManagerException("Invalid featureid = " + features);
                        }

                        string[] featureArr = features.Split(new char[] { '*' });

                        foreach (string feature in rulesInfo.featureNames)
                        {
                            if (feature.Contains(featureArr[0]))
                            {
                                detailedFeaturesForWildCard.Add(feature);
                            }
                        }
                    }
                    else
                    {
                        // Without a star, the id is used as written, even if it names no known
                        // feature.
                        detailedFeaturesForWildCard.Add(features);
                    }

                    foreach (string featureItem in detailedFeaturesForWildCard)
                    {
                        if (dependencyAndFeatures.Count > 0)
                        {
                            // The search below compares ids ignoring case, so rules for "Net" and
                            // "net" end up in one entry. index is that entry's position in
                            // dependenciesDB and is used only when a match was found.
                            Dependency dependencyTemp = RulesInformation.GetDependency(featureItem, dependencyAndFeatures, rulesInfo, rulesInfo.featureNames, true);
                            bool isPreviousEntryExists = false;
                            int index = 0;

                            foreach (Dependency dependency in rulesInfo.dependenciesDB)
                            {
                                if (dependency.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureItem.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    isPreviousEntryExists = true;
                                    break;
                                }

                                index = index + 1;
                            }

                            if (isPreviousEntryExists)
                            {
                                // Items are appended without a duplicate check, so a feature named
                                // by two rules for the same id appears twice.
                                foreach (string featureAndItem in dependencyTemp.DependencyAndFeatures)
                                {
                                    rulesInfo.dependenciesDB[index].DependencyAndFeatures.Add(featureAndItem);
                                }

                                foreach (string featureOrItem in dependencyTemp.DependencyORFeatures)
                                {
                                    rulesInfo.dependenciesDB[index].DependencyORFeatures.Add(featureOrItem);
                                }
                            }
                            else
                            {
                                // The first rule for an id stores the object built by
                                // GetDependency itself, and later rules for that id append into
                                // its lists.
                                rulesInfo.dependenciesDB.Add(dependencyTemp);
                            }
                        }

                        // Same merge as above, but here the new Dependency is built from the Not
                        // expressions, so its items go to the OR list.
                        if (dependencyNotFeatures.Count > 0)
                        {
                            Dependency dependencyTemp = RulesInformation.GetDependency(featureItem, dependencyNotFeatures, rulesInfo, rulesInfo.featureNames, false);
                            bool isPreviousEntryExists = false;
                            int index = 0;

                            foreach (Dependency dependency in rulesInfo.dependenciesDB)
                            {
                                if (dependency.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureItem.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    isPreviousEntryExists = true;
                                    break;
                                }

                                index = index + 1;
                            }

                            if (isPreviousEntryExists)
                            {
                                foreach (string featureAndItem in dependencyTemp.DependencyAndFeatures)
                                {
                                    rulesInfo.dependenciesDB[index].DependencyAndFeatures.Add(featureAndItem);
                                }

                                foreach (string featureOrItem in dependencyTemp.DependencyORFeatures)
                                {
                                    rulesInfo.dependenciesDB[index].DependencyORFeatures.Add(featureOrItem);
                                }
                            }
                            else
                            {
                                rulesInfo.dependenciesDB.Add(dependencyTemp);
                            }
                        }
                    }
                }

                XPathNodeIterator conflictsCollection = productManifest.CreateNavigator().Select("FeatureModel/Rules/Conflict");

                foreach (XPathNavigator conflictNode in conflictsCollection)
                {
                    Conflict conflict = new Conflict();
                    // A Conflict node without a features attribute gets Constants.ANY as its left
                    // side. GetConflicts gives that value special handling when a right-side entry
                    // holds a star.
                    string featureId = conflictNode.GetAttribute("features", "");

                    if (string.IsNullOrEmpty(featureId))
                    {
                        conflict.FeatureId = Constants.ANY;
                    }
                    else
                    {
                        conflict.FeatureId = featureId;
                    }

                    XPathNodeIterator constraintNodeCollection = conflictNode.Select("LogicalExpression");

                    foreach (XPathNavigator constraintNode in constraintNodeCollection)
                    {
                        // Right-side patterns follow the same trailing-star rule as dependencies.
                        string featureIdOnRight = constraintNode.GetAttribute("features", "");
                        int end = featureIdOnRight.Length;
                        if (featureIdOnRight.Contains("*"))
                        {
                            if (featureIdOnRight.Substring(end - 1) != "*")
                            {
                                throw new OptionManagerException("Invalid featureid = " + featureIdOnRight);
                            }

                            string[] featureArr = featureIdOnRight.Split(new char[] { '*' });

                            // Matching names are added once each. For each name that does not
                            // match, the pattern text itself is added once. So with names
                            // ["NetFx", "Core"] and pattern "Net*", the list becomes ["NetFx",
                            // "Net*"], and GetConflicts can later match that kept pattern.
                            foreach (string feature in rulesInfo.featureNames)
                            {
                                if (feature.Contains(featureArr[0]))
                                {
                                    if (!conflict.ConflictFeatures.Contains(feature))
                                    {
                                        conflict.ConflictFeatures.Add(feature);
                                    }
                                }
                                else if (!conflict.ConflictFeatures.Contains(featureIdOnRight))
                                {
                                    conflict.ConflictFeatures.Add(featureIdOnRight);
                                }
                            }
                        }
                        else
                        {
                            // Plain ids are added without a duplicate check; Calculate removes
                            // repeats when a query merges them.
                            conflict.ConflictFeatures.Add(featureIdOnRight);
                        }
                    }

                    rulesInfo.conflictsDB.Add(conflict);
                }

                return rulesInfo;
            }
            catch (Exception exc)
            {
                throw new OptionManagerException(exc.Message);
            }
        }

        /// <summary>
        /// Builds a Dependency for featureId from the features attribute of each given node,
        /// expanding each trailing-star pattern into every known name that contains its prefix.
        /// isAndOperator chooses whether the list becomes DependencyAndFeatures or
        /// DependencyORFeatures; the other list is left as a new Dependency sets it.
        /// </summary>
        private static Dependency GetDependency(string featureId, XPathNodeIterator featuresCollection, RulesInformation rulesInfo, IEnumerable<string> featureNames, bool isAndOperator)
        {
            List<string> features = new List<string>();

            foreach (XPathNavigator featureNode in featuresCollection)
            {
                string featureIdToBeValidated = featureNode.GetAttribute("features", "");
                if (featureIdToBeValidated.Contains("*"))
                {
                    int end = featureIdToBeValidated.Length;

                    if (featureIdToBeValidated.Substring(end - 1) != "*")
                    {
                        throw new OptionManagerException("Invalid featureid = " + featureIdToBeValidated);
                    }

                    string[] featureArr = featureIdToBeValidated.Split(new char[] { '*' });
                    List<string> finalFeatures = new List<string>();

                    foreach (string feature in featureNames)
                    {
                        if (feature.Contains(featureArr[0]))
                        {
                            finalFeatures.Add(feature);
                        }
                    }

                    foreach (string feature in finalFeatures)
                    {
                        features.Add(feature);
                    }
                }
                else
                {
                    features.Add(featureIdToBeValidated);
                }
            }

            Dependency dependency = new Dependency();
            dependency.FeatureId = featureId;
            if (isAndOperator)
            {
                dependency.DependencyAndFeatures = features;
            }
            else
            {
                dependency.DependencyORFeatures = features;
            }

            return dependency;
        }

        /// <summary>
        /// Stream counterpart of the path overload, with the same builder and the same exception
        /// wrapping.
        /// </summary>
        public static RulesInformation GetConstraintsInformation(MemoryStream productManifest)
        {
            try
            {
                IXPathNavigable productManifestNav = Utility.ReadXmlFile(productManifest);

                return RulesInformation.GetConstraintsInformation(productManifestNav);
            }
            catch (Exception exc)
            {
                throw new OptionManagerException(exc.Message);
            }
        }

        /// <summary>
        /// Reports whether any entry's id equals featureId, comparing lowercase forms under the
        /// invariant culture.
        /// </summary>
        private static bool IsAnyConstraintExist(ICollection<Dependency> dependencies, string featureId)
        {
            foreach (Dependency dependency in dependencies)
            {
                if (dependency.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or empty ids throw. Otherwise it returns the first entry whose id matches ignoring
        /// case, or null. The builder merges rules by id, so there is one such entry unless
        /// dependenciesDB was changed from outside.
        /// </summary>
        public Dependency GetDependency(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("The parameter featureId cannot be null");
            }

            foreach (Dependency dependency in dependenciesDB)
            {
                if (dependency.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    return dependency;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every conflict rule involving featureId, then merges them through Calculate, or
        /// returns null when none applies. Each rule is tried three ways, and the first hit moves
        /// on to the next rule. The ways are: its left side equals featureId ignoring case; its
        /// left side is a star pattern whose prefix featureId contains; or featureId appears on its
        /// right side, directly or through a pattern.
        /// </summary>
        public Conflict GetConflicts(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("The parameter featureId cannot be null");
            }

            List<Conflict> conflicts = new List<Conflict>();

            foreach (var con in conflictsDB)
            {
                if (con.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    conflicts.Add(con);
                    continue;
                }

                // Example: rule "Net*" → ["X"] queried with "DotNet4" yields a copy with left side
                // "DotNet4" and list ["X"]. This prefix check is case-sensitive. When the prefix
                // does not match, the rule falls through to the right-side scan below.
                if (con.FeatureId.Contains("*"))
                {
                    string[] temp = con.FeatureId.Split(new char[] { '*' });
                    if (featureId.Contains(temp[0]))
                    {
                        Conflict conflict = new Conflict();
                        conflict.FeatureId = featureId;

                        foreach (string feature in con.ConflictFeatures)
                        {
                            conflict.ConflictFeatures.Add(feature);
                        }

                        conflicts.Add(conflict);
                        continue;
                    }
                }

                foreach (string feature in con.ConflictFeatures)
                {
                    if (feature.Contains("*"))
                    {
                        // A starred right-side entry is honoured only for rules whose left side is
                        // ANY. For any other rule, the scan stops at its first starred entry, so
                        // plain entries after it are never checked.
                        if (con.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) != Constants.ANY.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                        {
                            break;
                        }

                        string[] temp = feature.Split(new char[] { '*' });
                        if (!featureId.Contains(temp[0]))
                        {
                            continue;
                        }

                        // The whole rule is added, so every other feature on its right side ends
                        // up in the result.
                        conflicts.Add(con);
                        break;
                    }
                    else if (feature.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // Here the left side is a star pattern whose prefix featureId did not
                        // contain. Every known name containing that prefix yields a new ANY
                        // conflict, and all of them share one list. That list starts as a copy of
                        // the rule's features and gains each matching name. The scan then goes on
                        // through the rule's remaining features.
                        if (con.FeatureId.Contains("*"))
                        {
                            List<string> conflictFeatures = new List<string>();

                            foreach (string conflictFeature in con.ConflictFeatures)
                            {
                                conflictFeatures.Add(conflictFeature);
                            }

                            string[] temp = con.FeatureId.Split(new char[] { '*' });

                            foreach (string featureName in featureNames)
                            {
                                if (featureName.Contains(temp[0]))
                                {
                                    Conflict conflict = new Conflict();
                                    conflict.FeatureId = Constants.ANY;
                                    conflict.ConflictFeatures = conflictFeatures;
                                    conflict.ConflictFeatures.Add(featureName);
                                    conflicts.Add(conflict);
                                }
                            }
                        }
                        else
                        {
                            // Example: rule "A" → ["B"] queried with "B" adds this rule and the
                            // reverse rule "B" → ["A"]. Calculate drops "B" itself and returns "B"
                            // → ["A"]. The ANY check below is case-sensitive, unlike the matches
                            // above.
                            conflicts.Add(con);
                            // A named left side conflicts with featureId as well.
                            if (con.FeatureId != Constants.ANY)
                            {
                                Conflict conflict = new Conflict();
                                conflict.FeatureId = featureId;
                                conflict.ConflictFeatures.Add(con.FeatureId);
                                conflicts.Add(conflict);
                            }

                            break;
                        }
                    }
                }
            }

            if (conflicts.Count > 0)
            {
                return this.Calculate(conflicts, featureId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Merges the collected conflicts into one result for featureId. The feature itself is
        /// dropped from its own list, whatever its letter case, as GetConflicts matches it; repeated names are
        /// kept once, in the order first seen.
        /// </summary>
        private Conflict Calculate(IEnumerable<Conflict> conflicts, string featureId)
        {
            Conflict conflict = new Conflict();
            conflict.FeatureId = featureId;

            foreach (Conflict con in conflicts)
            {
                foreach (string feature in con.ConflictFeatures)
                {
                    if (featureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == feature.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        continue;
                    }

                    // List.Contains compares strings ordinally and with case, so "Foo" and "foo"
                    // both survive, unlike the self-check above.
                    if (!conflict.ConflictFeatures.Contains(feature))
                    {
                        conflict.ConflictFeatures.Add(feature);
                    }
                }
            }

            return conflict;
        }
    }
}

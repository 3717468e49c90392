/*
 * Turns a feature's dependency rules into the lists of feature sets that satisfy them, and finds
 * which already-set features depend on a given feature. GetDependencySelection builds first
 * candidates from the rule's AND chain through GenerateAllORDependency. It then moves them out and
 * re-expands each through the string-based GetDependencyAndORSelection, which hands OR branches on
 * to the stack-based overload. Every finished candidate becomes a DependencySelection and is kept
 * only if info.HasLicense accepts it. GetFeature decides the robot each feature is bound to, while
 * GetAllDependentFeatures and GetSelectedDependents walk the rules the other way, from a feature
 * to its dependents; the walks stop at fixed depths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OptionManager
{
    /// <summary>
    /// Static helpers with no fields of their own; all state they read or change lives in the
    /// RoboticsOption passed in and in the SelectionItems passed by ref.
    /// </summary>
    static class ExtensionMethods
    {
        /// <summary>
        /// Produces the Dependency Selection.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="dependency">The dependency.</param>
        /// <param name="robotSelection">The robot selection.</param>
        internal static SelectionItems GetDependencySelection(this RoboticsOption info, Dependency dependency, int robotSelection)
        {
            // Status is set to Successful here and not changed anywhere in these methods, even
            // when no candidate passes the licence check; callers then see an empty
            // DependencySelections list.
            SelectionItems selection = new SelectionItems() { Status = SelectionStatus.Successful };
            int andFeatureCount = dependency.DependencyAndFeatures.Count;

            // The do/while(false) runs its body exactly once and only groups the steps.
            do
            {

                if (andFeatureCount != 0)
                {
                    // Each queue returned is one combination of the rule's AND chain plus one
                    // choice per OR list met on the way, and begins with the rule's own feature
                    // id.
                    List<Queue<String>> csPermute = GenerateAllORDependency(info, dependency, robotSelection);

                    // At this point we have a permutation. Generate statement with every permutation
                    foreach (Queue<string> orFeat in csPermute)
                    {
                        // Features are pushed in queue order, so the last id of the queue ends up
                        // on top of the stack.
                        Stack<Feature> permutedSelection = new Stack<Feature>();
                        foreach (string f in orFeat)
                        {
                            permutedSelection.Push(GetFeature(info, f, robotSelection));
                        }
                        DependencySelection finalPermutation = new DependencySelection(permutedSelection);

                        // Combinations without a licence are dropped silently.
                        if (info.HasLicense(finalPermutation)) selection.DependencySelections.Add(finalPermutation);
                    }
                }

                // The candidates just built are moved out and the list is cleared, so they are not
                // returned as they stand; only their re-expansions below end up in the result.
                List<DependencySelection> removeList = new List<DependencySelection>();

                foreach (DependencySelection ds in selection.DependencySelections) removeList.Add(ds);

                selection.DependencySelections.Clear();

                if (removeList.Count > 0)
                {
                    // featureID and andStack are reset for each candidate inside the loop, so
                    // nothing carries over from one candidate to the next.
                    string featureID = "";
                    Stack<string> andStack;

                    foreach (DependencySelection temp in removeList)
                    {
                        do
                        {
                            featureID = "";
                            andStack = new Stack<string>();

                            // The first item met with a non-empty FeatureId becomes the feature to
                            // expand again and all later ones are pushed as the features that must
                            // come with it; which item is first depends on how temp.Selection
                            // enumerates.
                            foreach (var item in temp.Selection)
                            {
                                if (String.IsNullOrEmpty(featureID))
                                    featureID = item.FeatureId;
                                else
                                    andStack.Push(item.FeatureId);
                            }

                            // Results are appended to the same selection passed by ref; removeList
                            // still holds the originals, so this loop is not disturbed by those
                            // additions.
                            GetDependencyAndORSelection(featureID, info, andStack, robotSelection, ref selection);
                        } while(false);
                    }
                }
                

                // Each top-level OR choice is expanded with the rule's own feature carried along,
                // e.g. a rule for A with OR list X, Y leads to expanding X together with A and Y
                // together with A.
                if (dependency.DependencyORFeatures.Count != 0)
                {
                    foreach (string item in dependency.DependencyORFeatures)
                    {
                        Stack<string> orStack = new Stack<string>();
                        orStack.Push(dependency.FeatureId);
                        GetDependencyAndORSelection(item, info, orStack, robotSelection, ref selection);
                       
                    }
                }

               
            } while (false);

           
          
           
            return selection;

        }



        /// <summary>
        /// Expands one feature id, given the ids that must accompany it, and appends each licensed
        /// result to selection. Without a rule for id the result is just the companions plus id;
        /// with a rule, its AND chain is permuted here and each OR choice is handed to the
        /// stack-based overload.
        /// </summary>
        private static void GetDependencyAndORSelection(String id, RoboticsOption info, Stack<string> andFeatures, int robotSelection, ref SelectionItems selection) 
        {
            Dependency dependency = info.GetDependency(id, robotSelection);
            
            do 
            {

                if (dependency == null)
                {
                    // Enumerating a Stack yields its top first, so pushing andFeatures one by one
                    // leaves them in reverse order; id is then placed on top of them.
                    Stack<Feature> andStack = new Stack<Feature>();


                    // Add Our current feature in
                    foreach (string item in andFeatures)
                    {
                        andStack.Push(GetFeature(info, item, robotSelection));
                    }

                    andStack.Push(GetFeature(info, id, robotSelection));

                    DependencySelection selectionAND = new DependencySelection(andStack);
                    if (info.HasLicense(selectionAND))
                        selection.DependencySelections.Add(selectionAND);
                    // break leaves the do/while, so no rule handling runs for a feature without a
                    // rule.
                    break;
                }

                // Check the Dependency And.
                if (dependency.DependencyAndFeatures.Count != 0)
                {
                    // Companions go in first, then the permutation; the rule's own feature arrives
                    // as the first element of each permutation rather than being pushed
                    // separately.
                    List<Queue<string>> csPermute = GenerateAllORDependency(info, dependency, robotSelection);

                    // At this point we have a permutation. Generate statement with every permutation
                    foreach (Queue<string> orFeat in csPermute)
                    {
                        Stack<Feature> andStack = new Stack<Feature>();

                        // Add Our current feature in
                        foreach (string item in andFeatures)
                        {
                            andStack.Push(GetFeature(info, item, robotSelection));
                        }

                        foreach (string f in orFeat)
                        {
                            andStack.Push(GetFeature(info, f, robotSelection));
                        }
                        DependencySelection finalPermutation = new DependencySelection(andStack);

                        if (info.HasLicense(finalPermutation)) selection.DependencySelections.Add(finalPermutation);
                    }
                }

                // Check the Dependency OR
                if (dependency.DependencyORFeatures.Count != 0)
                {
                    // The OR ids are converted to Features once, before the loop, but every branch
                    // still gets a fresh stack, since the overload may store the stack it is
                    // given.
                    List<Feature> orList = new List<Feature>();

                    // Convert the OR string dependency to Featrues.
                    foreach (string item in dependency.DependencyORFeatures)
                        orList.Add(GetFeature(info, item, robotSelection));


                    for (int index = 0; index < orList.Count; index++)
                    {
                        Stack<Feature> andStack = new Stack<Feature>();

                        //add all of the and features
                        foreach (string item in andFeatures)
                        {
                            andStack.Push(GetFeature(info, item, robotSelection));
                        }

                        // Stack order is companions, then the rule's feature, then one OR choice
                        // on top; the overload looks up the rule for the top element, so the
                        // choice is what gets expanded next.
                        andStack.Push(GetFeature(info, dependency.FeatureId, robotSelection));
                        andStack.Push(orList[index]);
                        GetDependencyAndORSelection(ref selection, info, andStack, robotSelection);
                    }
                }


            } while (false);

        }

        // This version of the function is for when we have the combination of AND and OR dependency.
        // For an example : A, B & C, D 
        private static void GetDependencyAndORSelection(ref SelectionItems selection, RoboticsOption info, Stack<Feature> andFeatures, int robotSelection)
        {
            // The top of andFeatures picks the rule to follow, so the stack must not be empty:
            // Peek throws InvalidOperationException on an empty stack.
            Dependency toDependency = info.GetDependency(andFeatures.Peek().FeatureId, robotSelection);

            // isFinished is set true at the end of the first pass, so the loop body runs once.
            bool isFinished = false;

            do
            {
                
                if (toDependency == null)
                {
                    // With no rule for the top feature the given stack itself is stored, not a
                    // copy, which is why callers build a fresh stack for every call.
                    DependencySelection selectionAND = new DependencySelection(andFeatures);
                    if (info.HasLicense(selectionAND))
                        selection.DependencySelections.Add(selectionAND);
                    return;
                }

                if (toDependency.DependencyAndFeatures.Count != 0)
                {
                    // Each permutation replaces the top feature, on a copy, with the ids of one
                    // AND/OR combination of that feature's rule.
                    List<Queue<string>> csPermute =
                        GenerateAllORDependency(info, toDependency, robotSelection);

                    foreach (Queue<string> orFeat in csPermute)
                    {
                        // Each pass works on its own copy of the caller's stack, so every selection
                        // holds its own features; the pop drops the top feature, which is the one
                        // whose rule is being expanded.
                        Stack<Feature> andStack = new Stack<Feature>(andFeatures.Reverse());
                        andStack.Pop();

                        foreach (string item in orFeat)
                        {
                            andStack.Push(GetFeature(info, item, robotSelection));
                        }

                        DependencySelection finalPermutation = new DependencySelection(andStack);

                        if (info.HasLicense(finalPermutation)) selection.DependencySelections.Add(finalPermutation);
                    }

                }

                // Check the Dependency OR
                if (toDependency.DependencyORFeatures.Count != 0)
                {
                    foreach (string item in toDependency.DependencyORFeatures)
                    {
                        // Each OR choice of the top feature's rule is looked up once more; this
                        // overload does not call itself, so rules below this level are not
                        // followed.
                        Dependency right = info.GetDependency(item, robotSelection);
                        if (right == null)
                        {
                            // Each OR item is pushed onto its own copy of the caller's stack.
                            Stack<Feature> andStack = new Stack<Feature>(andFeatures.Reverse());

                            // Unlike the AND branch nothing is popped here: the expanded top
                            // feature stays and the choice is added above it.
                            andStack.Push(GetFeature(info, item, robotSelection));
                            DependencySelection finalPermutation = new DependencySelection(andStack);

                            if (info.HasLicense(finalPermutation)) selection.DependencySelections.Add(finalPermutation);

                        }
                        else
                        {   
                            // Check for And dependency
                            if (right.DependencyAndFeatures.Count != 0)
                            {
                                // Permutations of the choice's AND chain are added on top of the
                                // unchanged caller stack; the choice's own rule supplies its
                                // feature as the first element of each queue.
                                List<Queue<string>> csPermute =
                                                        GenerateAllORDependency(info, right, robotSelection);

                                foreach (Queue<string> orFeat in csPermute)
                                {
                                    // Each permutation is pushed onto its own copy of the caller's stack.
                                    Stack<Feature> andStack = new Stack<Feature>(andFeatures.Reverse());

                                    foreach (string newStrings in orFeat)
                                    {
                                        andStack.Push(GetFeature(info, newStrings, robotSelection));
                                    }

                                    DependencySelection finalPermutation = new DependencySelection(andStack);
                                    if (info.HasLicense(finalPermutation)) selection.DependencySelections.Add(finalPermutation);
                                }

                            }

                            // Check the Dependency OR
                            if (right.DependencyORFeatures.Count != 0)
                            {
                                // Each nested OR choice goes onto the caller's features by itself,
                                // without item, and the nested choice's own rule is not looked up.
                                List<Feature> orList = new List<Feature>();

                                foreach (string item2 in right.DependencyORFeatures)
                                    orList.Add(GetFeature(info, item2, robotSelection));


                                for (int index = 0; index < orList.Count; index++)
                                {
                                    // Each OR choice is pushed onto its own copy of the caller's stack.
                                    Stack<Feature> andStack = new Stack<Feature>(andFeatures.Reverse());

                                    andStack.Push(orList[index]);
                                    DependencySelection finalPermutation = new DependencySelection(andStack);
                                    if (info.HasLicense(finalPermutation))
                                        selection.DependencySelections.Add(finalPermutation);
                                }
                            }
                        }
                    }
                }
                isFinished = true;
            } while (!isFinished);
        }

        /// <summary>
        /// Maps an id to a Feature bound to a robot: base features always get robot 0; with
        /// robotSelection 0 the robot of an earlier selection of the same id is reused, or robot 1
        /// if none; any other robotSelection is used as given. E.g. id X already selected on robot
        /// 2 gives Feature(X, 2) for robotSelection 0 and Feature(X, 3) for robotSelection 3.
        /// </summary>
        internal static Feature GetFeature(RoboticsOption info, string id, int robotSelection)
        {
            // Always check if the current selection is the right feature .
            FeatureInformation fi = info.GetFeatureInformation(id);

            if (fi.Classification == FeatureType.Base)
            {
                Feature f = new Feature(id, 0);
                return f;
            }

            Feature selected;
            if (robotSelection == 0)
            {
                // Lower-casing both sides with the invariant culture makes the match ignore case
                // without depending on the current culture.
                selected = info.SelectedFeatures.FirstOrDefault(x => x.FeatureId.ToLower(CultureInfo.InvariantCulture) == id.ToLower(CultureInfo.InvariantCulture));
                                
                if (selected != null)
                {
                    Feature previousSelected = new Feature(id, selected.RobotNumber);
                    return previousSelected;
                }
                else
                {
                    // Robot 1 is the fallback when the feature has not been selected before.
                    Feature newFeatre = new Feature(id, 1);
                    return newFeatre;
                }



            }


            // For a non-base feature, a non-zero robotSelection is used as given, whatever is
            // already selected.
            Feature tempFeature = new Feature(id, robotSelection);
            return tempFeature;
        }

        // Follows the AND dependencies up to four levels deep and expands every OR dependency found on the way.
        private static List<Queue<string>> GenerateAllORDependency(RoboticsOption info, Dependency dependency, int robotSelection)
        {
            // Example: a rule for A with AND list B, where the rule found for B has OR list C, D
            // and nothing deeper: andQueue becomes A, B; firstLevel becomes A, B, C and A, B, D,
            // unless conflicts or the licence check reject them; the result is A, B followed by
            // those two queues.
            List<Queue<string>> permutations = new List<Queue<string>>();
            List<Queue<string>> firstLevel = new List<Queue<string>>();
            List<Queue<string>> secondLevel = new List<Queue<string>>();
            List<Queue<string>> thirdLevel = new List<Queue<string>>();
            // Each flag records whether any OR list was found at its level; once set it stays set,
            // so a later OR list at the level above is combined with every deeper result found so
            // far, even from another branch.
            bool hasTopOR = false;
            bool hasFirstOR = false;
            bool hasSecondOR = false;
            bool hasThirdOR = false;

            // andQueue collects the rule's own id and every AND id met, in walk order; it can hold
            // the same id twice when two branches share a prerequisite.
            Queue<string> andQueue = new Queue<string>();
            andQueue.Enqueue(dependency.FeatureId);

            foreach (string first in dependency.DependencyAndFeatures)
            {
                andQueue.Enqueue(first);
                Dependency firstDependency = info.GetDependency(first, robotSelection);
                // A prerequisite without a rule ends that branch but stays in andQueue.
                if (firstDependency == null) continue;

                foreach (string second in firstDependency.DependencyAndFeatures)
                {
                    andQueue.Enqueue(second);
                    Dependency secondDependency = info.GetDependency(second, robotSelection);
                    if (secondDependency == null) continue;

                    foreach (string third in secondDependency.DependencyAndFeatures)
                    {
                        andQueue.Enqueue(third);
                        Dependency thirdDependency = info.GetDependency(third, robotSelection);
                        if (thirdDependency == null) continue;

                        foreach (string fourth in thirdDependency.DependencyAndFeatures)
                            andQueue.Enqueue(fourth);

                        if (thirdDependency.DependencyORFeatures.Count != 0)
                        {
                            hasThirdOR = true;
                            // Third-level OR lists are permuted against andQueue as it stands at
                            // this point; AND ids met later are added by the fill pass after the
                            // walk.
                            thirdLevel.AddRange(GenerateORPermutations(info, thirdDependency, andQueue));
                        }
                    }

                    if (secondDependency.DependencyORFeatures.Count != 0)
                    {
                        hasSecondOR = true;
                        // Deeper OR results are each extended with this level's choices, a cross
                        // product: two third-level queues and an OR list of three give up to six
                        // queues.
                        if (hasThirdOR)
                        {
                            foreach (Queue<string> queue in thirdLevel)
                                secondLevel.AddRange(GenerateORPermutations(info, secondDependency, queue));
                        }
                        else
                        {
                            secondLevel.AddRange(GenerateORPermutations(info, secondDependency, andQueue));
                        }
                    }
                }

                if (firstDependency.DependencyORFeatures.Count != 0)
                {
                    hasFirstOR = true;
                    // Same cross product as the level below, built on the second-level queues when
                    // any exist.
                    if (hasSecondOR)
                    {
                        foreach (Queue<string> queue in secondLevel)
                            firstLevel.AddRange(GenerateORPermutations(info, firstDependency, queue));
                    }
                    else
                    {
                        firstLevel.AddRange(GenerateORPermutations(info, firstDependency, andQueue));
                    }
                }
            }

            // The OR permutations were cloned during the walk, so each gets the AND prerequisites
            // found after its clone was taken.
            foreach (Queue<string> queue in firstLevel.Concat(secondLevel).Concat(thirdLevel))
                foreach (string item in andQueue.Where(a => !queue.Contains(a)).ToList())
                    queue.Enqueue(item);

            // With first-level results the top OR list multiplies them; otherwise it is permuted
            // against andQueue alone, and second- and third-level results are then left out of the
            // returned list.
            if (dependency.DependencyORFeatures.Count != 0)
            {
                hasTopOR = true;
                if (hasFirstOR)
                {
                    foreach (Queue<string> queue in firstLevel)
                        permutations.AddRange(GenerateORPermutations(info, dependency, queue));
                }
                else
                {
                    permutations = GenerateORPermutations(info, dependency, andQueue);
                }
            }

            // With no OR list anywhere the only result is the plain AND queue.
            if (!hasTopOR && !hasFirstOR && !hasSecondOR && !hasThirdOR)
                permutations.Add(andQueue);

            // The checks run from the top level down and the first match returns, so only the
            // highest level with OR results contributes, together with the plain AND queue.
            if (hasTopOR)
            {
                if (andQueue.Count() != 0) permutations.Add(andQueue);
                return permutations;
            }

            if (hasFirstOR)
            {
                if (andQueue.Count() != 0) permutations.Add(andQueue);
                permutations.AddRange(firstLevel);
                return permutations;
            }

            if (hasSecondOR)
            {
                if (andQueue.Count() != 0) permutations.Add(andQueue);
                permutations.AddRange(secondLevel);
                return permutations;
            }

            if (hasThirdOR)
            {
                if (andQueue.Count() != 0) permutations.Add(andQueue);
                permutations.AddRange(thirdLevel);
            }

            return permutations;
        }

        // Adds each OR feature to a copy of the AND features, skipping those that conflict with the copy.
        private static List<Queue<string>> GenerateORPermutations(RoboticsOption info, Dependency dependency, Queue<string> andFeatures)
        {
            // Each OR choice yields at most one queue: the AND features followed by that choice.
            List<Queue<string>> permutations = new List<Queue<string>>();

            foreach (string orFeature in dependency.DependencyORFeatures)
            {
                // Each choice starts from its own clone, so no two choices end up in the same
                // queue.
                Queue<string> permutation = Utility.Clone<Queue<string>>(andFeatures);
                bool hasConflict = false;

                foreach (string conflict in info.GetAllConflictFeatures(orFeature))
                {
                    if (permutation.Contains(conflict))
                    {
                        hasConflict = true;
                        break;
                    }
                }

                // A conflict is ignored when the OR feature is already in the queue; it is then
                // enqueued again and the queue holds it twice.
                if (hasConflict && !permutation.Contains(orFeature)) continue;

                permutation.Enqueue(orFeature);
                // Choices whose queue has no licence yield no queue, so the list can come back
                // empty.
                if (info.HasLicense(permutation)) permutations.Add(permutation);
            }

            return permutations;
        }

        // Adds the feature and the selected features depending on it, up to four levels deep.
        internal static void GetAllDependentFeatures(string id, RoboticsOption info, List<string> features, int robotSelection)
        {
            // features is appended to, never cleared, and has no duplicate check: a dependent
            // reached along two paths is listed twice.
            features.Add(id);

            List<string> dependents = GetSelectedDependents(id, info, robotSelection);
            if (dependents.Count == 0) return;

            foreach (string first in dependents)
            {
                features.Add(first);
                List<string> secondDependents = GetSelectedDependents(first, info, robotSelection);
                if (secondDependents.Count == 0) continue;

                foreach (string second in secondDependents)
                {
                    features.Add(second);
                    List<string> thirdDependents = GetSelectedDependents(second, info, robotSelection);
                    if (thirdDependents.Count == 0) continue;

                    foreach (string third in thirdDependents)
                    {
                        features.Add(third);
                        List<string> fourthDependents = GetSelectedDependents(third, info, robotSelection);
                        // Fourth-level dependents are added without looking further.
                        if (fourthDependents.Count != 0) features.AddRange(fourthDependents);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the features whose rule names id in its AND or OR list and that are already set,
        /// checked for robot 0 for base features and for robotSelection otherwise; each is listed
        /// once even when it matches both lists or several manifests.
        /// </summary>
        private static List<string> GetSelectedDependents(string id, RoboticsOption info, int robotSelection)
        {
            List<string> dependents = new List<string>();

            foreach (ProductManifestReader reader in info.ProductManifestReaders)
            {
                foreach (Dependency dependency in reader.RulesInfo.dependenciesDB)
                {
                    // The classification decides which robot number the already-set check below
                    // uses.
                    FeatureInformation fi = info.GetFeatureInformation(dependency.FeatureId);

                    if (dependency.DependencyAndFeatures.Contains(id) && !dependents.Contains(dependency.FeatureId)
                        && info.isFeatureAlreadySetted(dependency.FeatureId, fi.Classification == FeatureType.Base ? 0 : robotSelection))
                    {
                        dependents.Add(dependency.FeatureId);
                    }

                    if (dependency.DependencyORFeatures.Contains(id) && !dependents.Contains(dependency.FeatureId)
                        && info.isFeatureAlreadySetted(dependency.FeatureId, fi.Classification == FeatureType.Base ? 0 : robotSelection))
                    {
                        dependents.Add(dependency.FeatureId);
                    }
                }
            }

            return dependents;
        }

        /// <summary>
        /// Returns the first rule, across manifests in order, whose own feature is id or whose AND
        /// or OR list contains id, with exact case-sensitive comparison; a rule that merely lists
        /// id can be returned ahead of id's own rule if it comes first.
        /// </summary>
        internal static Dependency FindDependency(string id, RoboticsOption info, int robotSelection)
        {
            foreach (ProductManifestReader reader in info.ProductManifestReaders)
            {
                foreach (Dependency dependency in reader.RulesInfo.dependenciesDB)
                {
                    info.GetFeatureInformation(dependency.FeatureId);

                    if (dependency.FeatureId == id) return dependency;

                    if (dependency.DependencyAndFeatures.Count > 0)
                    {
                        foreach (string item in dependency.DependencyAndFeatures)
                        {
                            if (item == id) return dependency;
                        }
                    }

                    if (dependency.DependencyORFeatures.Count > 0)
                    {
                        foreach (string item in dependency.DependencyORFeatures)
                        {
                            if (item == id) return dependency;
                        }
                    }
                }
            }

            // null means no manifest has a rule that mentions id.
            return null;
        }

    }
}

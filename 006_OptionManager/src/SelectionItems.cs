/*
 * Carries a selection outcome: a status, the conflicting features, and a list of
 * DependencySelection objects, each wrapping one stack of features. The constructor starts both
 * collections as empty lists, so readers see null only if assembly code replaces them through the
 * internal setters.
 */
namespace OptionManager
{
  using System.Collections.Generic;

  public sealed class SelectionItems
  {
    private SelectionStatus statusOfSelection;
    private ICollection<Feature> conflictFeatures;
    private ICollection<DependencySelection> dependencySelectionList;

    public SelectionItems()
    {
      this.ConflictFeatures = new List<Feature>();
      this.DependencySelections = new List<DependencySelection>();
    }

    public SelectionStatus Status
    {
      get
      {
        return this.statusOfSelection;
      }

      internal set
      {
        this.statusOfSelection = value;
      }
    }

    public ICollection<Feature> ConflictFeatures
    {
      get
      {
        return this.conflictFeatures;
      }

      internal set
      {
        this.conflictFeatures = value;
      }
    }

    /// <summary>
    /// Each entry wraps one feature stack, and the collection can be modified by any caller.
    /// </summary>
    public ICollection<DependencySelection> DependencySelections
    {
      get
      {
        return this.dependencySelectionList;
      }

      internal set
      {
        this.dependencySelectionList = value;
      }
    }

  }
}

/*
 * Reports the result of a selection check: feature id lists for the And dependencies, the Or
 * dependencies and the conflicts, plus a status. The lists are internal fields that assembly code
 * must assign, and they are null until then.
 */
namespace OptionManager
{
  using System.Collections.Generic;

  public sealed class OptionSelectionResult
  {
    internal List<string> andFeatureList;
    internal List<string> orFeatureList;
    internal List<string> conflictFeatures;
    private SelectionStatus statusOfSelection;

    public IEnumerable<string> AndFeatures
    {
      get
      {
        return this.andFeatureList;
      }
    }

    public IEnumerable<string> OrFeatures
    {
      get
      {
        return this.orFeatureList;
      }
    }

    /// <summary>
    /// Exposed as ICollection rather than IEnumerable, so callers can add to or remove from the
    /// conflict list directly.
    /// </summary>
    public ICollection<string> ConflictFeatures
    {
      get
      {
        return this.conflictFeatures;
      }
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
  }
}

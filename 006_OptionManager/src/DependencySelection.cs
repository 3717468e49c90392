/*
 * Wraps one stack of features supplied by the caller and exposes that same stack instance through
 * Selection.
 */
namespace OptionManager
{
  using System.Collections.Generic;

  public sealed class DependencySelection
  {
    private Stack<Feature> selection;

    public Stack<Feature> Selection 
    {
      get 
      {
        return this.selection;
      }
    }

    public DependencySelection(Stack<Feature> stack)
    {
      this.selection = stack;
    }
  }
}

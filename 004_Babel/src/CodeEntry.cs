/// <summary>
/// A symbol and its code length; ReadTrees sets only Length before passing the arrays to
/// DeflateTables.mc.
/// </summary>
internal struct CodeEntry
{
	public int Symbol;

	public int Length;
}

/// <summary>
/// The roots of the literal/length and distance trees that Decode walks for one block.
/// </summary>
internal sealed class TreePair
{
	internal HuffmanNode LengthRoot;

	internal HuffmanNode DistanceRoot;
}

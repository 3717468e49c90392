/*
 * The tags used by TaggedValue.Kind; the default value is Empty, which is zero.
 */
namespace Babel.Stub.Msil
{
	internal enum ValueKind
	{
		Empty,
		Integer,
		Text,
		Reference
	}
}

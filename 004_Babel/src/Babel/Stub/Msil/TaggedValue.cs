/*
 * Pairs an object payload with a ValueKind tag.
 */
namespace Babel.Stub.Msil
{
	internal struct TaggedValue
	{
		public ValueKind Kind;

		public object Payload;
	}
}

/*
 * Five choices, numbered 0 to 4 in declaration order.
 */
namespace Babel.Stub.Msil
{
	internal enum Selector
	{
		Choice0,
		Choice1,
		Choice2,
		Choice3,
		Choice4
	}
}

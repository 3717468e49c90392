/*
 * Power-of-two access bits that can be combined with OR; None is zero.
 */
namespace Babel.Stub.Msil
{
	internal enum Permission
	{
		None = 0,
		Read = 1,
		Write = 2,
		Execute = 4
	}
}

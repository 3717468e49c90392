/*
 * A two-valued direction, numbered from 1, so the default value 0 matches neither member.
 */
namespace Babel.Stub.Msil
{
	internal enum Direction
	{
		Input = 1,
		Output
	}
}

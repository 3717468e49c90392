/*
 * The low three bits (KindMask) hold a kind from 0 to 6, and the higher bits are independent
 * flags.
 */
using System;

namespace Babel.Stub.Msil
{
	[Flags]
	internal enum AttributeFlags
	{
		KindMask = 7,
		None = 0,
		Primary = 1,
		Secondary = 2,
		Tertiary = 3,
		Quaternary = 4,
		Quinary = 5,
		Senary = 6,
		Hidden = 16,
		ReadOnly = 32,
		Internal = 64,
		Special = 128
	}
}

/*
 * Parser states; the values 4 and 6 are skipped, so Stored is 5, Copy is 7, Done is 8 and Error is
 * 9.
 */
namespace SoldeVex
{
	internal enum ParseState
	{
		Start,
		Header,
		Tables,
		Body,
		Stored = 5,
		Copy = 7,
		Done,
		Error
	}
}

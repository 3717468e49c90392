/*
 * Two file kinds; Encoded is the default value, zero.
 */
namespace SoldeVex
{
	public enum FileType
	{
		Encoded,
		Plain
	}
}

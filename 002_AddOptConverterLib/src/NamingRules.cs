/*
 * Turns free text into a lowercase, dot-separated identity. Dots, slashes, brackets and
 * parentheses are dropped, while spaces, dashes, commas and ampersands become dots; for example
 * "Arc Welder (HD)" becomes "arc.welder.hd".
 */
using System;

namespace AddOptConverterLib
{
	public static class NamingRules
	{
		public static string GenerateIdentity(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return "ERROR";
			}
			string tmp;
			tmp = str.Trim(' ');
			tmp = tmp.Replace(".", "");
			tmp = tmp.Replace(" ", ".");
			tmp = tmp.Replace("/", "");
			tmp = tmp.Replace("[", "");
			tmp = tmp.Replace("]", "");
			tmp = tmp.Replace("(", "");
			tmp = tmp.Replace(")", "");
			tmp = tmp.Replace("-", ".");
			tmp = tmp.Replace(",", ".");
			tmp = tmp.Replace("&", ".");
			tmp = tmp.ToLower();
			// This is a single non-overlapping pass, so longer runs survive. For example, " - "
			// inside a name becomes "..." and then "..", not ".".
			tmp = tmp.Replace("..", ".");
			return tmp;
		}
	}
}

/*
 * Reads flags from a comma-separated constraint string by position: field 0 "1" means
 * default-selected, field 1 "1" means mutual option and field 2 "f" means free option. For
 * example, "1,1,f" sets all three flags, while "1" sets only the first.
 */
namespace AddOptConverterLib
{
	public class RelkeyGroupItemConstraints
	{
		private readonly string constraintString;

		public RelkeyGroupItemConstraints(string constraintString)
	    {
			this.constraintString = constraintString;
	    }

		public bool IsDefaultSelected
		{
			get
			{
			    if (string.IsNullOrEmpty(constraintString))
			    {
			        return false;
			    }
				string[] split = constraintString.Split(',');
				if (split.Length >= 1)
				{
					return split[0] == "1";
				}
				return false;
			}
		}

		public bool IsMutualOption
		{
			get
			{
			    if (string.IsNullOrEmpty(constraintString))
			    {
			        return false;
			    }
			    string[] split = constraintString.Split(',');
				if (split.Length >= 2)
				{
					return split[1] == "1";
				}
				return false;
			}
		}

		public bool IsFreeOption
		{
			get
			{
				string[] split = constraintString.Split(',');
				if (split.Length >= 3)
				{
					return split[2] == "f";
				}
				return false;
			}
		}
	}
}

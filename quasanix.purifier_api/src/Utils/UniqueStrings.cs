using System.Collections.Generic;
using System.Linq;

using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.Utils
{
	public class UniqueStrings
		: IEnumerable<string>
	{
		public int Count
		{
			get { return list_.Count; }
		}
		public string this[int index]
		{
			get { return list_[index]; }
		}

		public UniqueStrings()
		{
			list_ = new List<string>();
		}

		public void Add(string str)
		{
			// A match equal to null, empty or whitespace counts as absent, so such strings can be
			// added again and again.
			if (list_.Where(s => s == str).FirstOrDefault().IsNullOrWhiteSpace())
			{
				list_.Add(str);
			}
		}

		/// <summary>
		/// Builds every ordering of the characters, e.g. "abc" gives 6 strings; repeated characters
		/// are not merged, so "aab" also gives 6.
		/// </summary>
		public static UniqueStrings CreateCombinations(string str)
		{
			UniqueStrings combinations = new UniqueStrings();

			// CreateCombinations() is called recursively on the remaining characters, e.g. for "abc" on "bc", "ac" and "ab", to create a list that contains "abc", "acb", "bac", "bca", "cab" and "cba"

			// see if string is just one character, a tiny bit redundant, but should save cycles on tiny feat
			if (str.IsNullOrWhiteSpace())
			{
				// nothing to do
			}
			else if (str.Length == 1)
			{
				// Written straight into list_, bypassing the duplicate check in Add.
				combinations.list_.Add(str);
			}
			else
			{
				// get the length once cause it won't change in the loop
				int imax = str.Length;

				// begins to split the sequence tag into individual characters in all possible combinations
				for (int i = 0; i < imax; i++)
				{
					// the string without the character at the current position
					string temp = str.Left(i) + str.Substring(i + 1);

					// the character at the current position
					string subchar = str.Substring(i, 1);

					// Recurses on one character fewer each time, so the cost grows with the
					// factorial of the length.
					UniqueStrings subCombinations = CreateCombinations(temp);

					foreach (string str1 in subCombinations)
					{
						// with the already existing list of sub combinations, just add the current character in front
						combinations.list_.Add(subchar + str1);
					}
				}
			}
			return combinations;
		}

		public IEnumerator<string> GetEnumerator()
		{
			return list_.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return list_.GetEnumerator();
		}

		private List<string> list_;
	}
}

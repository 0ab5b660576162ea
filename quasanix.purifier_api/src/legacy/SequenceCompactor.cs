/*
 * Repeatedly merges pairs of candidate sequences with one compaction rule until no pair merges or
 * only one sequence remains. It works on a new list, so the caller's list itself is unchanged.
 */
using System.Collections.Generic;

namespace quasanix.purifier_api.legacy
{
	public class SequenceCompactor
	{
		public SequenceCompactor()
		{
		}

		public List<PurifierAminoAcids> Compact(List<PurifierAminoAcids> sequence, ICompactRule rule)
		{
			List<PurifierAminoAcids> resultSequence = new List<PurifierAminoAcids>();
			
			resultSequence.AddRange(sequence);

			CompactInternal(ref resultSequence, rule);

			return resultSequence;
		}


		public void CompactInternal(ref List<PurifierAminoAcids> sequence, ICompactRule rule)
		{
			if (sequence.Count == 1)
			{
				return;
			}
			for (int i = 0; i < sequence.Count; i++)
				for (int j = 0; j < sequence.Count; j++)
					if (j != i)
					{
						PurifierAminoAcids aa = rule.Compact(sequence[i], sequence[j]);
						if (aa != null && aa.Count > 0)
						{
							// Removing the higher index first keeps the lower index valid; the
							// merged list is then appended, and the search restarts over the
							// shorter list.
							if (j > i)
							{
								sequence.RemoveAt(j);
								sequence.RemoveAt(i);
							}
							else
							{
								sequence.RemoveAt(i);
								sequence.RemoveAt(j);
							}
							sequence.Add(aa);
							CompactInternal(ref sequence, rule);
							return;
						}
					}


		}
	}
}

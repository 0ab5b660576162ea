/*
 * Merges two candidate amino-acid lists that differ only where one holds one residue and the other
 * holds its partner. The result is a single list carrying an ambiguous pseudo residue in place of
 * the pair. Split pulls the first matching residue out of each list and leaves the rest in a
 * remainder. RemoveAmb then requires the remainders to agree through CompareSequences, allowing
 * for ambiguity letters, and appends a pseudo residue built by MakeAmbiguous to one remainder. The
 * subclasses fix the residue pair: Q/K as q, I/L as i, a configured pair, and F against oxidised M
 * as f.
 */
using System;
namespace quasanix.purifier_api.legacy
{
	public abstract class CompactRule : ICompactRule
	{
		public abstract PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2);

		/// <summary>
		/// Takes out the first unmodified residue whose terminal flag equals resTerminal and whose
		/// name is residue or the ambiguous name, so a list already holding the pseudo residue can
		/// be merged again. Every other residue, including later matches, goes to remain in order.
		/// Returns null when none qualifies, and remain then holds the whole list.
		/// </summary>
		public PurifierAminoAcid Split(string residue, string ambResidue, ref PurifierAminoAcids remain, PurifierAminoAcids aas, bool resTerminal)
		{
			int count = aas.Count;

			PurifierAminoAcid splitAA = null;

			for (int i = 0; i < count; ++i)
			{
				PurifierAminoAcid aa = aas[i];
				String residueAA = aa.Residue != null ? aa.Residue : "";
				bool isModified = aa.IsModified;
				bool isTerminal = aa.IsTerminal;

				if (splitAA == null && !isModified && isTerminal == resTerminal)
				{
					if (residue.Equals(residueAA) || ambResidue.Equals(residueAA))
					{
						splitAA = aa;
						continue;
					}
				}
				remain.Add(aa);
			}

			return splitAA;
		}


		/// <summary>
		/// Takes out the first residue that either has the ambiguous name or is residue carrying
		/// the modification named modStr; unlike Split, it ignores the terminal flag.
		/// </summary>
		public PurifierAminoAcid SplitModified(string residue, string modStr, string ambResidue, ref PurifierAminoAcids remain, PurifierAminoAcids aas)
		{
			int count = aas.Count;

			PurifierAminoAcid splitAA = null;

			for (int i = 0; i < count; ++i)
			{
				PurifierAminoAcid aa = aas[i];
				String residueAA = aa.Residue != null ? aa.Residue : "";
				bool added = false;
				if (splitAA == null)
				{
					if (ambResidue.Equals(residueAA))
					{
						splitAA = aa;
						added = true;
					}
					else if (residue.Equals(residueAA) && aa.IsModified && aa.ModifiedName.Equals(modStr))
					{
						splitAA = aa;
						added = true;
					}
				}

				if (!added)
				{
					remain.Add(aa);
				}
			}

			return splitAA;
		}

		/// <summary>
		/// Returns the merged list, or an empty list when either split fails, the terminal series
		/// names differ or the remainders do not match; callers treat an empty result as no merge.
		/// </summary>
		protected PurifierAminoAcids RemoveAmb(string residue1, string residue2, string newResName, PurifierAminoAcids aa1, PurifierAminoAcids aa2, bool resTerminal)
		{
			string aa1Sequence = aa1.Sequence;
			string aa2Sequence = aa2.Sequence;

			PurifierAminoAcids aa = new PurifierAminoAcids();
			PurifierAminoAcids remain1 = new PurifierAminoAcids();
			PurifierAminoAcids remain2 = null;

			PurifierAminoAcid splitAA = Split(residue1, newResName, ref remain1, aa1, resTerminal);
			if (splitAA != null)
			{
				remain2 = new PurifierAminoAcids(); 
				PurifierAminoAcid splitAA2 = Split(residue2, newResName, ref remain2, aa2, resTerminal);
				if (splitAA2 != null)
				{
					bool seriesMatches = true;
					if( resTerminal)
					{
						// For terminal rules, both residues must belong to the same series.
						seriesMatches = splitAA.SeriesName.Equals( splitAA2.SeriesName);
					}
					String remAASequence = remain1.Sequence;
					String remAASequence2 = remain2.Sequence;

					bool useFirst = true;

					if (seriesMatches && CompareSequences(remAASequence, remAASequence2, ref useFirst))
					{
						PurifierAminoAcid pseudoAA = new PurifierAminoAcid(); 
						pseudoAA.Residue = newResName;
						pseudoAA.MakeAmbiguous(splitAA, splitAA2);

						// The pseudo residue goes onto the remainder that CompareSequences chose,
						// which keeps that list's ambiguity letters.
						if (useFirst)
						{
							remain1.Add(pseudoAA);
							aa = remain1;
						}
						else
						{
							remain2.Add(pseudoAA);
							aa = remain2;
						}
					}
				}
			}

			return aa;
		}

				
		protected bool CompareSequences(string seq1, string seq2, ref bool useFirst)
		{
			// Equal strings match outright, and strings of different lengths never match.
			// Otherwise the lowercase letters q, i and f may stand for their pair at any position.
			// useFirst ends as the choice made at the last such position: true when seq1 holds the
			// ambiguity letter there, false when seq2 does, and unchanged for f against F. For
			// example, KqA against KQA matches with useFirst true.
			useFirst = true;
			if (seq1.Equals(seq2))
			{
				return true;
			}

			if (seq1.Length != seq2.Length)
			{
				return false;
			}

			// sequences differ... will they evenutally match!
			// Inputs sequences mapping ambiguous to different alphabet... it should resolve into the same sequences if they match!
			
			// First assume that we can do a literal comparison!
			// essentially this compare will resolve xi, Xi, xb, Xb, fx, Fx and qj sequences!
			bool matches = true;
			int sequenceLength = seq1.Length;

			for (int i = 0; i < sequenceLength; ++i)
			{
				char chI = seq1[i];
				char chJ = seq2[i];
				if ( (chI == 'q' && (chJ == 'q' || chJ == 'K' || chJ == 'Q' )) )
				{
					useFirst = true;
					continue;
				}
				else if (chI =='K' && chJ == 'q')
				{
					useFirst = false;
					continue;
				}
				else if (chI =='Q' && chJ == 'q')
				{
					useFirst = false;
					continue;
				}
				else if ((chI == 'i' && (chJ == 'i' || chJ == 'I' || chJ== 'L')))
				{
					useFirst = true;
					continue;
				}
				else if (chI =='I' && chJ == 'i')
				{
					useFirst = false;
					continue;
				}
				else if (chI =='L' && chJ == 'i')
				{
					useFirst = false;
					continue;
				}
				else if (chI == 'F' && chJ == 'f' )
				{
					useFirst = false;
					continue;
				}
				else if (chI == 'f' && chJ == 'F')
				{
					continue;
				}
				// Any other position must match exactly; the loop continues after a mismatch, but
				// the result stays false.
				matches &= chI == chJ;
			}

			return matches;
		}
	}

	public class CompactRuleQK : CompactRule
	{
		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			return RemoveAmb("Q", "K", "q", aa1, aa2, false);
		}
	}

	/// <summary>
	/// The terminal variants differ only in passing true, so only residues flagged terminal are
	/// split, and their series names must agree.
	/// </summary>
	public class CompactRuleQKTerminal : CompactRule
	{
		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			return RemoveAmb("Q", "K", "q", aa1, aa2, true);
		}
	}

	public class CompactRuleIL : CompactRule
	{
		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			return RemoveAmb("I", "L", "i", aa1, aa2, false);
		}
	}

	public class CompactRuleILTerminal : CompactRule
	{
		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			return RemoveAmb("I", "L", "i", aa1, aa2, true);
		}
	}

	public class CompactRuleString : CompactRule
	{
		private string aa1_;
		private string aa2_;
		private string replace_;

		public CompactRuleString(string aa1, string aa2, string replace)
		{
			aa1_ = aa1;
			aa2_ = aa2;
			replace_ = replace;
		}

		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			return RemoveAmb(aa1_, aa2_, replace_, aa1, aa2, false);
		}
	}

	public class CompactRuleMoxF : CompactRule
	{
		/// <summary>
		/// Takes an unmodified non-terminal F from aa1 and an oxidised M, or an existing f, from
		/// aa2. The remainders must be identical strings. Unlike RemoveAmb, this returns null
		/// rather than an empty list when there is no merge.
		/// </summary>
		public override PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2)
		{
			PurifierAminoAcids aa = null;
			PurifierAminoAcids remain1 = new PurifierAminoAcids();
			PurifierAminoAcids remain2 = new PurifierAminoAcids();

			PurifierAminoAcid splitAA = Split("F", "f", ref remain1, aa1, false);
			PurifierAminoAcid oxSplit = SplitModified("M", "Oxidation", "f", ref remain2, aa2);

			if (splitAA != null && oxSplit != null)
			{
				String remAASequence = remain1.Sequence;
				String remAASequence2 = remain2.Sequence;

				if(remAASequence.Equals(remAASequence2))
				{
					PurifierAminoAcid pseudoAA = new PurifierAminoAcid(); 
					pseudoAA.Residue = "f";
					pseudoAA.MakeAmbiguous(oxSplit, splitAA);
					remain1.Add(pseudoAA);
					aa = remain1;
				}
			}

			return aa;
		}
	}
}

/*
 * Formats peptide matches for tree nodes and titles, including the special notation for intact
 * cross-links. GetTreeDisplayText switches to GetCrossLinkDisplaySequence for intact cross-links.
 * That method rebuilds the sequence around each inter-link site, using the mod name from the
 * Mascot search parameters.
 */
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Results;
using PurifierApiExtensionMethods;
using System;
using System.Text;

namespace quasanix.purifier.gui.Lib
{
	public static class IPurifierPeptideGUIExtensionMethods
	{
		public static string GetTitle(this IPurifierPeptide peptide)
		{
			// A zero charge gives "Mr" in place of the charge magnitude and an empty sign. Nonzero
			// charges give the absolute value and then "+" or "-".
			return string.Format(resources.Trees.IDS_PEPTIDE_MATCH_NODE_TEXT,
								 peptide.Sequence,
								peptide.Charge != null && peptide.Charge != 0 ? $"{Math.Abs(peptide.Charge.Value)}" : "Mr",
								peptide.Charge != 0 ? (peptide.Charge < 0 ? "-" : "+") : "",
								peptide.IonScore,
								 peptide.ComponentStr.IsNullOrWhiteSpace() ? "" : string.Format("[{0}]", peptide.ComponentStr));
		}

		public static string GetTreeDisplayText(this IPurifierPeptide peptide)
		{
			var sb = new StringBuilder();
			int? ionScore = peptide.IonScore;

			// Each "&" is replaced by the literal two characters backslash and u before display.
			string sequence = ((peptide is ICrossLinkMatch) && (peptide as ICrossLinkMatch).IsIntactCrosslink ?
				(peptide as ICrossLinkMatch).GetCrossLinkDisplaySequence().Replace("&", "\\u") : peptide.DecoratedSequence.Replace("&", "\\u"));

			if (peptide.Charge != null && peptide.Charge != 0)
			{
				// Example: charge -2, ion score 45 and component "A" give "SEQ(2-), 45 [A]".
				sb.AppendFormat("{0}({1})", sequence, string.Format("{0}{1}", Math.Abs((int)peptide.Charge), peptide.Charge < 0 ? "-" : "+"));
			}
			else
			{
				sb.Append(sequence);
			}

			if (ionScore != null)
			{
				sb.AppendFormat(", {0}", ionScore);
			}

			if (peptide.ComponentStr.IsNullOrWhiteSpace() == false)
			{
				sb.AppendFormat(" [{0}]", peptide.ComponentStr);
			}

			return sb.ToString();
		}
	
		internal static string GetCrossLinkDisplaySequence(this ICrossLinkMatch peptide, bool useDecoratedSequence = true)
		{
			if (peptide != null && peptide.IsIntactCrosslink == true)
			{
				string sequence = useDecoratedSequence ? (peptide as IPurifierPeptide).DecoratedSequence : (peptide as IPurifierPeptide).Sequence;

				//split
				var peps = peptide.InterLinkSites;
				if (peps.size() > 0)
				{
					// The sequence is expected to hold "][" between the two peptides. For
					// "ABC][DEF" the chunks are "ABC" and "[DEF", and the Substring(1) below keeps
					// "DEF".
					var chunks = sequence.Split(']');
					var sb = new StringBuilder();
					sb.Append(chunks[0]);

					for (int i = 0; i < peps.size(); i++)
					{
						var site = peps.get(i);

						var varModName = (peptide as PurifierPeptideMascot).SearchResult.SearchParams.getVarModsName(site.getVarModIdxFrom()).Trim();
						var lastClose = varModName.LastIndexOf(")");
						var lastOpen = varModName.LastIndexOf("(");
						// A trailing parenthesised suffix is removed only when ")" is the last
						// character and "(" lies past index 1, so "DSS (K)" becomes "DSS".
						if (lastClose == varModName.Length - 1 && lastOpen > 1)
						{
							varModName = varModName.Substring(0, lastOpen);
							varModName = varModName.Trim();
						}
						sb.AppendFormat(" {0}{1}<-{4}->{2}{3}", peptide.GetLinkerSiteFromResidue(site), site.getSiteFrom(), peptide.GetLinkerSiteToResidue(site), site.getSiteTo(), varModName);
					}

					sb.AppendFormat(" {0}", chunks[1].Substring(1));
					sequence = sb.ToString();
				}
				else
				{
					sequence = sequence.Replace("][", " <- -> ");
				}
				return sequence;
			}
			return string.Empty;
		}
	}
}

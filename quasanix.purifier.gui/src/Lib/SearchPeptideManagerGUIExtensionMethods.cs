/*
 * Builds the display text for one peptide match of a search, most of it as RTF.
 * GetPeptideRTFDecoratedSequence turns the peptide string into RTF, underlining modified residues
 * and adding flanking residues. GetToolTipText assembles an RTF document with query details, score
 * thresholds, masses and modifications. It adds a table with one row per rank of the query and MS1
 * quantitation status. Each table row gets its sequence cell from GetPeptideRTFDecoratedSequence.
 * All three methods return an empty string when the manager has no peptide for the query and rank.
 */
using System;
using System.Linq;
using System.Text;
using quasanix;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Results;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.tasks;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
	public static class SearchPeptideManagerGUIExtensionMethods
	{
        public static string GetPeptideRTFDecoratedSequence(this SearchPeptideManager manager, int query, int rank)
        {
            IPurifierPeptide purifierPeptide;
            if (manager.GetPurifierPeptide(query, rank, out purifierPeptide))
            {
                ms_peptide peptide = (purifierPeptide as PurifierPeptideMascot).MascotPeptide;
                string pep = peptide.getPeptideStr(true);
                StringBuilder seq = new StringBuilder();
                string vs = peptide.getVarModsStr();
                string ms = peptide.getSummedModsStr();
                string ls = peptide.getLocalModsStr();
                for (int i = 1; i <= pep.Length; i++)
                {
                    // ms and ls may be empty and are checked for length first; vs is indexed
                    // without a check.
                    if (vs[i] != '0'
                        || (ms.Length > 0 && ms[i] != '0')
                        || (ls.Length > 0 && ls[i] != '0'))
                    {
                        seq.Append(@"\ul ");
                        seq.Append(pep[i - 1]);
                        seq.Append(@"\ul0 ");
                    }
                    else
                    {
                        seq.Append(pep[i - 1]);
                    }
                }
                // For intact crosslinks, the first ']' and the character after it are replaced by
                // the display sequence's text from its first space to its last space, both spaces
                // included.
                if (purifierPeptide is ICrossLinkMatch)
                {
                    if ((purifierPeptide as ICrossLinkMatch).IsIntactCrosslink)
                    {
                        string crossLinkDisplaySequence = (purifierPeptide as ICrossLinkMatch).GetCrossLinkDisplaySequence(false);
                        int posFirstSpace = crossLinkDisplaySequence.IndexOf(" ");
                        int posLastSPace = crossLinkDisplaySequence.LastIndexOf(" ");
                        crossLinkDisplaySequence = crossLinkDisplaySequence.Substring(posFirstSpace, posLastSPace - posFirstSpace + 1);
                        string[] parts = seq.ToString().Split(']');
                        seq.Clear();
                        seq.AppendFormat("{0}{1}{2}", parts[0], crossLinkDisplaySequence, parts[1].Substring(1));
                    }
                }
                // The string holds one flanking-residue entry per protein, separated by ':';
                // flanks are shown only when every entry is the same, e.g. "K,A:K,A" gives "K,A"
                // and "K,A:R,G" gives none.
                string terminalResiduesString = manager.Search.PeptideSummary.getTerminalResiduesString(query, rank);
                if (!string.IsNullOrWhiteSpace(terminalResiduesString))
                {
                    string[] termParts = terminalResiduesString.Split(':');
                    string termRes = termParts[0];
                    if (termParts.Length > 1)
                    {
                        for (int i = 1; i < termParts.Length; i++)
                        {
                            if (termParts[i] != termRes)
                            {
                                termRes = string.Empty;
                                break;
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(termRes))
                    {
                        string[] res = termRes.Split(',');
                        // N-term mod
                        if (vs[0] != '0'
                            || (ms.Length > 0 && ms[0] != '0')
                            || (ls.Length > 0 && ls[0] != '0'))
                        {
                            seq.Insert(0, string.Format(@"{0}\ul .\ul0 ", res[0]));
                        }
                        else
                        {
                            seq.Insert(0, string.Format(@"{0}.", res[0]));
                        }
                        // C-term mod
                        if (vs[vs.Length - 1] != '0'
                            || (ms.Length > 0 && ms[ms.Length - 1] != '0')
                            || (ls.Length > 0 && ls[ls.Length - 1] != '0'))
                        {
                            seq.AppendFormat(@"\ul .\ul0 {0}", res[1]);
                        }
                        else
                        {
                            seq.AppendFormat(@".{0}", res[1]);
                        }
                    }
                }
                return seq.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Delegates to the peptide's own tree text, with no RTF added here.
        /// </summary>
        public static string GetPeptideTreeDisplayText(this SearchPeptideManager manager, int query, int rank)
        {
            IPurifierPeptide purifierPeptide;
            if (manager.GetPurifierPeptide(query, rank, out purifierPeptide))
            {
                return purifierPeptide.GetTreeDisplayText();
            }
            return string.Empty;
        }

        /// <summary>
        /// The whole RTF document is built inside a try block, so any exception is reported and
        /// gives an empty string, not a partial tooltip.
        /// </summary>
        public static string GetToolTipText(this SearchPeptideManager manager, int query, int rank)
		{
			try
			{
				// showSource adds a Source column to the table below.
				bool showSource = manager.Search.AnyPeptideSummarySpectralLibrary == true && manager.Search.HasMultipleDatabaseTypes == true;
				// Both formats take the decimal count from preferences: with 4, fmt is "{0:F4}"
				// and fmt2 is "{0:+#.####;-#.####;0.####}", so a delta of 15.9949 reads "+15.9949"
				// and a negative delta keeps its minus sign.
				string fmt = "{0:F" + manager.Search.ProjectManager.DistillerData.GeneralPrefs.NumDeciScan + "}";
				StringBuilder sb1 = new StringBuilder();
				for (int i = 0; i < manager.Search.ProjectManager.DistillerData.GeneralPrefs.NumDeciScan; i++)
				{
					sb1.Append("#");
				}
				string fmt2 = "{0:+#." + sb1.ToString() + ";-#." + sb1.ToString() + ";0." + sb1.ToString() + "}";
				StringBuilder tooltipText = new StringBuilder();
				tooltipText.Append("{\\rtf1");
				tooltipText.Append("\n");
				tooltipText.Append(@"\fs18 ");
				// The query is disposed after its header lines are written; a null query leaves
				// those lines out.
				using (ms_inputquery q = manager.Search.GetQuery(query))
				{
					if (q != null)
					{
						tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_QUERY, query);
						tooltipText.Append(@"\line ");
						// The title is unescaped first and then RTF-escaped, so its characters
						// print as text and not as RTF commands.
						string qTitle = q.getStringTitle(false).URLUnescape().GetRtfUnicodeEscapedString();
						tooltipText.Append(qTitle);
						tooltipText.Append(@"\line ");
						if (!string.IsNullOrWhiteSpace(q.getPepTolString()))
						{
							tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_PEPTOL, q.getPepTolString());
							tooltipText.Append(@"\line ");
						}
						if (!string.IsNullOrWhiteSpace(q.getINSTRUMENT(true)))
						{
							tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_INSTR, (q.getINSTRUMENT(true)));
							tooltipText.Append(@"\line ");
						}
						if (!string.IsNullOrWhiteSpace(q.getIT_MODS(true)))
						{
							tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_ITMODS, (q.getIT_MODS(true)));
							tooltipText.Append(@"\line ");
						}
					}
				}
				IPurifierPeptide purifierPeptide;
				if (manager.GetPurifierPeptide(query, rank, out purifierPeptide))
				{
					ms_peptide peptide = (purifierPeptide as PurifierPeptideMascot).MascotPeptide;
					// Thresholds appear only for matches that are not error-tolerant.
					if (!peptide.getIsFromErrorTolerant())
					{
						// The probability threshold is inverted before use, e.g. 0.05 becomes 20.
						double threshold = manager.Search.PeptideSummary.getProbabilityThreshold();
						// Homology and identity thresholds are skipped when the display shows
						// spectral library results only, and each one appears only when it is
						// above zero.
						if (!(manager.Search.AnyPeptideSummarySpectralLibrary == true && manager.Search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SpectralLibraryOnly))
						{
							int homology = manager.Search.PeptideSummary.getHomologyThreshold(query, 1.0 / threshold, rank);
							if (homology > 0)
							{
								string hmglyStr = manager.Search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SpectralLibrarySearch ? resources.Trees.IDS_TT_MASCOT_PEPTIDE_HOMOLOGY : resources.Trees.IDS_PEPTIDE_TT_HOMOLOGY;
								tooltipText.AppendFormat(hmglyStr, homology);
								tooltipText.Append(@"\line ");
							}
							int identity = manager.Search.PeptideSummary.getPeptideIdentityThreshold(query, 1.0 / threshold, ms_mascotresults.DB_MATCH_TYPE.DB_MATCH_TYPE_PRIMARY);
							if (identity > 0)
							{
								string idtyStr = manager.Search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SpectralLibrarySearch ? resources.Trees.IDS_TT_MASCOT_PEPTIDE_IDENTITY : resources.Trees.IDS_PEPTIDE_TT_IDENTITY;
								tooltipText.AppendFormat(idtyStr, identity);
								tooltipText.Append(@"\line ");
							}
						}
						// The library identity threshold comes from the special match type and is
						// shown even when zero; its label depends on whether library results are
						// shown alone.
						if (manager.Search.AnyPeptideSummarySpectralLibrary == true && manager.Search.SpectralLibraryDisplaySettings != MascotSearchDisplaySettings.SpectralLibrary_e.MascotOnly)
						{
							string slIdtyStr = manager.Search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SpectralLibraryOnly ? resources.Trees.IDS_PEPTIDE_TT_IDENTITY : resources.Trees.IDS_TT_LIBRARY_PEPTIDE_IDENTITY;
							int identity = manager.Search.PeptideSummary.getPeptideIdentityThreshold(query, 1.0 / threshold, ms_mascotresults.DB_MATCH_TYPE.DB_MATCH_TYPE_SPECIAL);
							tooltipText.AppendFormat(slIdtyStr, identity);
							tooltipText.Append(@"\line ");
						}
					}
					tooltipText.Append(@"\line ");
					tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_MZ, string.Format(fmt, peptide.getObserved()), peptide.getCharge().FormatChargeState());
					tooltipText.Append(@"\line ");
					tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_MREXP_CALC, string.Format(fmt, peptide.getMrExperimental()), string.Format(fmt, peptide.getMrCalc()));
					tooltipText.Append(@"\line ");

					if (!peptide.getIsFromErrorTolerant())
					{
						string varmods = manager.Search.PeptideSummary.getReadableVarMods(query, rank);
						if (!string.IsNullOrWhiteSpace(varmods))
						{
							tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_VARMODS, varmods);
							tooltipText.Append(@"\line ");
						}
					}
					else
					{
						// Upper-casing lets a lowercase 'x' count as an error-tolerant position as
						// well.
						string vs = peptide.getVarModsStr().ToUpper();
						string pStr = peptide.getPeptideStr();
						if (vs.Contains('X'))
						{
							for (int i = 0; i < vs.Length; i++)
							{
								if (vs[i] != '0')
								{
									StringBuilder sb = new StringBuilder();
									string secter = string.Empty;
									char? res = null;
									// Index 0 is labelled N-term and the last index C-term; other
									// positions get the residue letter and its position, e.g. "M3:
									// ".
									if (i == 0)
									{
										sb.Append("N-term: ");
										secter = "N-term";
									}
									else if (i == vs.Length - 1)
									{
										sb.Append("C-term: ");
										secter = "C-term";
									}
									else
									{
										res = pStr[i - 1];
										sb.AppendFormat("{0}{1}: ", res, i);
									}
									if (vs[i] == 'X')
									{
										// The offset is as wide as the label, so each listed
										// assignment lines up under it.
										string offset = new string(' ', sb.Length);
										string name = null;
										double delta = 0;
										ms_modvector mv = manager.FindErrorTolerantAssignments(query, rank, secter, res, out name, out delta);
										sb.Append(resources.Purifier.IDS_POSSIBLE_ASSIGNMENTS);
										sb.Append(@"\line ");
										// When no modification list comes back, the single name
										// and delta from FindErrorTolerantAssignments are shown.
										if (mv.getNumberOfModifications() > 0)
										{
											for (int j = 0; j < mv.getNumberOfModifications(); j++)
											{
												ms_modification mod = mv.getModificationByNumber(j);
												sb.AppendFormat("{0}{1} [{2}]", offset, mod.getTitle(), string.Format(fmt2, mod.getDelta(MASS_TYPE.MASS_TYPE_MONO)));
												sb.Append(@"\line ");
											}
										}
										else
										{
											sb.AppendFormat(" {0} [{1}]", name, string.Format(fmt2, delta));
											sb.Append(@"\line ");
										}
									}
									else
									{
										// Maps the position character to a variable modification
										// number: '1' to '9' give 1 to 9 and 'A' to 'W' give 10 to
										// 32, so 'C' gives 12; any other character gives 0.
										int cm = 0;
										if (vs[i] >= '1' && vs[i] <= '9') cm = vs[i] - '1' + 1;
										else if (vs[i] >= 'A' && vs[i] <= 'W') cm = vs[i] - 'A' + 10;
										sb.Append(manager.Search.SearchParams.getVarModsName(cm));
									}
									if (sb.Length > 0)
									{
										tooltipText.Append(sb);
										// Assignment lists already end with a line break, so
										// another is added only when missing.
										if (!sb.ToString().EndsWith(@"\line "))
										{
											tooltipText.Append(@"\line ");
										}
									}
								}
							}
						}
						else
						{
							string varmods = manager.Search.PeptideSummary.getReadableVarMods(query, rank);
							if (!string.IsNullOrWhiteSpace(varmods))
							{
								tooltipText.AppendFormat(resources.Trees.IDS_PEPTIDE_TT_VARMODS, varmods);
								tooltipText.Append(@"\line ");
							}
						}
					}

					tooltipText.AppendLine(@"\par ");

					#region Table
					// One table row is written for each rank from 1 to the maximum rank, with the
					// header row written once before rank 1.
					int nHits = manager.Search.PeptideSummary.getMaxRankValue();

					var tol = manager.Search.GetTol();
					for (int i = 1; i <= nHits; i++)
					{
						if (i == 1)
						{
							tooltipText.Append(@"\trowd ");
							if (showSource)
							{
								// Each \cellx sets a cell's right edge in twips; the Source column
								// adds one boundary.
								tooltipText.Append(@"\cellx1000 ");
								tooltipText.Append(@"\cellx2000 ");
								tooltipText.Append(@"\cellx3000 ");
								tooltipText.Append(@"\cellx3500 ");
								tooltipText.Append(@"\cellx4000 ");
								tooltipText.Append(@"\cellx5000 ");
								tooltipText.Append(@"\cellx7000 ");
							}
							else
							{
								tooltipText.Append(@"\cellx1000 ");
								tooltipText.Append(@"\cellx2000 ");
								tooltipText.Append(@"\cellx3000 ");
								tooltipText.Append(@"\cellx3500 ");
								tooltipText.Append(@"\cellx5000 ");
								tooltipText.Append(@"\cellx7000 ");
							}
							tooltipText.AppendLine(@"\intbl ");
							tooltipText.AppendFormat("{0}{1}", resources.Purifier.IDS_SCORE, @"\cell ");
							tooltipText.AppendFormat("{0}{1}", resources.Purifier.IDS_EXPECT, @"\cell ");
							if (showSource)
							{
								tooltipText.AppendFormat("{0}{1}", "Source", @"\cell ");
							}
							tooltipText.AppendFormat("{0}{1}", string.Format(resources.Purifier.IDS_DELTA, tol.Unit), @"\cell ");
							tooltipText.AppendFormat("{0}{1}", resources.Purifier.IDS_HIT, @"\cell ");
							tooltipText.AppendFormat("{0}{1}", resources.Purifier.IDS_PROTEIN, @"\cell ");
							tooltipText.AppendFormat("{0}{1}", resources.Purifier.IDS_PEPTIDE, @"\cell ");
							tooltipText.AppendLine(@"\row ");
						}
						ms_peptide p = null;
						// Ranks with no peptide get no row, but the header is still written at
						// rank 1.
						if (manager.GetPeptide(query, i, out p))
						{
							// The open and close codes wrap every cell of the row, making the
							// tooltip's own rank bold and error-tolerant rows italic.
							bool boldIt = (i == rank);
							bool isETAssignment = p.getIsFromErrorTolerant();
							StringBuilder sblB = new StringBuilder();
							StringBuilder sblE = new StringBuilder();
							if (boldIt)
							{
								sblB.Append(@"\b ");
								sblE.Append(@"\b0 ");
							}
							if (isETAssignment)
							{
								sblB.Append(@"\i ");
								sblE.Append(@"\i0 ");
							}

							tooltipText.Append(@"\trowd ");
							if (showSource)
							{
								tooltipText.Append(@"\cellx1000 ");
								tooltipText.Append(@"\cellx2000 ");
								tooltipText.Append(@"\cellx3000 ");
								tooltipText.Append(@"\cellx3500 ");
								tooltipText.Append(@"\cellx4000 ");
								tooltipText.Append(@"\cellx5000 ");
								tooltipText.Append(@"\cellx7000 ");
							}
							else
							{
								tooltipText.Append(@"\cellx1000 ");
								tooltipText.Append(@"\cellx2000 ");
								tooltipText.Append(@"\cellx3000 ");
								tooltipText.Append(@"\cellx3500 ");
								tooltipText.Append(@"\cellx5000 ");
								tooltipText.Append(@"\cellx10000 ");
							}
							tooltipText.AppendLine(@"\intbl ");
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, string.Format("{0:0.#}", p.getIonsScore()), sblE, "\\cell ");
							var expect = manager.Search.PeptideSummary.getPeptideExpectationValue(p.getIonsScore(), query, p.getRank());
							// Very large or small expectation values use scientific notation, e.g.
							// 0.0034 gives "3.4E-03" and 12.345 gives "12.35"; error-tolerant rows
							// leave the cell empty.
							string scf = expect >= 1000 || expect < 0.01 ? "{0:0.##E+00}" : "{0:0.##}";
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, p.getIsFromErrorTolerant() ? string.Empty : string.Format(scf, expect), sblE, "\\cell ");
							if (showSource)
							{
								if (p.getIsFromLibrary())
								{
									tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, "SL", sblE, "\\cell ");
								}
								else
								{
									// Library matches show "SL". Otherwise the code defaults to
									// "AA", becomes "XA" when both accession counts are positive,
									// and becomes "NA" when only numbers[1] is. Family reports
									// count the first protein's family.
									string db = "AA";
									vectori numbers = null;
									if (manager.Search.Mascotresfile.isDatabaseTypeAvailable())
									{
										if (manager.Search.IsFamilyReport == true && p.getNumProteins() > 0)
										{
											numbers = manager.Search.PeptideSummary.getNumberOfFamilyAccessionDBTypes(p.getProtein(1).getHitNumber(), p.getQuery(), p.getRank());
										}
										else
										{
											numbers = manager.Search.PeptideSummary.getNumberOfAccessionDBTypes(p.getQuery(), p.getRank());
										}
										if (numbers[1] > 0)
										{
											if (numbers[0] > 0) db = "XA";
											else db = "NA";
										}
									}
									tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, db, sblE, "\\cell ");
								}
							}
							// The mass error is converted to the tolerance's unit using the
							// calculated mass, matching the unit named in the header.
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, string.Format("{0:0.##}", tol.Err2Tol(p.getDelta(), p.getMrCalc())), sblE, "\\cell ");
							string hit = string.Empty;
							string acc = string.Empty;
							// Shows the first protein's hit number and accession, with "+" added
							// when more proteins share the peptide, e.g. "3+".
							if (p.getNumProteins() > 0)
							{
								ms_protein prot = p.getProtein(1);
								hit = string.Format("{0}", prot.getHitNumber());
								if (p.getNumProteins() > 1) hit += @"+";
								acc = prot.getAccession();
							}
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, hit, sblE, "\\cell ");
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, acc, sblE, "\\cell ");
							// Each row's sequence cell comes from GetPeptideRTFDecoratedSequence
							// for that rank, so every row's sequence cell shows underlined
							// modifications.
							tooltipText.AppendFormat("{0}{1}{2}{3}", sblB, GetPeptideRTFDecoratedSequence(manager, query, i), sblE, "\\cell ");
							tooltipText.AppendLine(@"\row ");
						}
					}
					tooltipText.Append(@"\pard ");
					#endregion

					#region MS1 Quant
					// The peptide's component is replaced by the quantitation status component
					// when that is not blank. The status message is shown unless it reads "ok" in
					// any case.
					string component = peptide.getComponentStr();
					string msgs = string.Empty;
					ms_ms1quant_peptide_status status = null;
					if (manager.GetPeptideMS1QuantStatus(query, rank, out status))
					{
						if (!string.IsNullOrWhiteSpace(status.getComponent()))
						{
							component = status.getComponent();
						}
						msgs = status.getStatus().ToResourceString();
					}
					if (!string.IsNullOrWhiteSpace(component))
					{
						tooltipText.Append(@"\line ");
						tooltipText.AppendFormat(resources.Purifier.IDS_PEPTIDE_TT_QUANTITATION, component);
					}
					if (!string.IsNullOrWhiteSpace(msgs) && !msgs.EqualsIgnoreCase("ok"))
					{
						tooltipText.Append(@"\line ");
						tooltipText.Append(msgs);
					}
					#endregion
				}
				// Closes the group opened by "{\rtf1", so the tooltip ends as one complete RTF
				// group.
				tooltipText.Append("\n}");
				return tooltipText.ToString();
			}
			catch (Exception excp)
			{
				excp.ReportException();
				return string.Empty;
			}
		}
	}
}

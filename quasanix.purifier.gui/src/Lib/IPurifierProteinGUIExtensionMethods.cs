/*
 * Supplies protein text for trees and tooltips, and fetches protein sequences with busy indicators
 * shown. Mascot proteins get detailed formatting from resource strings: score, mass, peptide
 * count, database, emPAI and PMF expectation values. Any other protein falls back to its
 * accession. The two tooltip methods use different rules for when to add the database line.
 */
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Protein;
using quasanix.purifier.gui.settings;
using PurifierApiExtensionMethods;
using System;
using System.Linq;
using System.Text;
using quasanix.purifier_api;

namespace quasanix.purifier.gui.Lib
{
	public static class IPurifierProteinGUIExtensionMethods
	{
		public static bool GetSequenceGUISafe(this IPurifierProtein protein, IPurifierGUIApplication application, bool reportError = false)
		{
			if(application != null)
			{
				// Both helpers are disposed when the using blocks exit, so the wait state ends
				// once the sequence call returns.
				using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
				using (new WaitCursor())
				{
					var result = protein.GetSequence();

					// Errors are reported only when the caller asks for it and the protein is a
					// Mascot protein, because the message needs the search result's last error
					// string.
					if (result == false
						&& reportError == true
						&& protein is PurifierProteinMascot)
					{
						GUIUtils.ReportError(
						   string.Format(ErrorMessagesGUI.ERR_GETTING_PROTEIN_SEQUENCE, protein.Accession, (protein as PurifierProteinMascot).SearchResult.getLastErrorString()), true);
					}
				
					return result;
				}
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		public static string GetTitle(this IPurifierProtein protein)
		{
			if (protein is PurifierProteinMascot)
			{
				return string.Format(resources.Trees.IDS_TT_PROTEIN, protein.Accession, (protein as PurifierProteinMascot).Score, (protein as PurifierProteinMascot).Mass, (protein as PurifierProteinMascot).MascotProtein.getNumDisplayPeptides());
			}

			return protein.Accession;
		}

		public static string GetProteinsTreeTooltip(this IPurifierProtein protein)
		{
			if (protein is PurifierProteinMascot)
			{
				StringBuilder sb = new StringBuilder();

				PurifierProteinMascot mascotProtein = (protein as PurifierProteinMascot);

				if (mascotProtein.Description.IsNullOrWhiteSpace() == false)
				{
					// Long descriptions are cut to 60 characters. A blank description falls back
					// to the accession.
					sb.Append(mascotProtein.Description.Truncate(60));
				}
				else
				{
					sb.Append(mascotProtein.Accession);
				}

				if (mascotProtein.SearchResult.SearchParams.getNumberOfDatabases() >= 1)
				{
					// A protein database index above the configured database count takes the
					// spectral-library index when one exists, and otherwise keeps DB.
					if (mascotProtein.MascotProtein.getDB() > mascotProtein.SearchResult.SearchParams.getNumberOfDatabases())
					{
						var db = mascotProtein.SpectralLibraryDBIndex == null ? mascotProtein.DB : mascotProtein.SpectralLibraryDBIndex.Value;
						sb.AppendFormat("\n{0}", string.Format(resources.Trees.IDS_TT_DATABASE, mascotProtein.SearchResult.SearchParams.getDB(db)));
					}
					else
					{
						sb.AppendFormat("\n{0}", string.Format(resources.Trees.IDS_TT_DATABASE, mascotProtein.SearchResult.SearchParams.getDB(mascotProtein.DB)));
					}
				}

				var pai = mascotProtein.EmPAI;
				if (pai != null)
				{
					sb.AppendFormat("\n{0}", string.Format(resources.Trees.IDS_TT_EMPAI, pai));
				}

				return sb.ToString();
			}

			return protein.Accession; 
		}

		public static string GetPeakListTreeTooltip(this IPurifierProtein protein)
		{
			if (protein is PurifierProteinMascot)
			{
				StringBuilder sb = new StringBuilder();

				PurifierProteinMascot mascotProtein = (protein as PurifierProteinMascot);

				if (mascotProtein.IsPMFMixture == true)
				{
					var components = mascotProtein.GetPMFMixtureComponents();
					// The mixture protein is placed first, so its line leads, followed by one line
					// per component.
					components.Insert(0, mascotProtein);
					for (int i = 0; i < components.Count; i++)
					{
						if (i > 0)
						{
							sb.Append("\n");
						}
						sb.AppendFormat(resources.Trees.IDS_TT_PROTEIN, components[i].Accession, components[i].Score, components[i].Mass, components[i].MascotProtein.getNumDisplayPeptides());

						var expect = components[i].Expect;
						if (expect != null && expect != 0.0)
						{
							// Expect values below 0.001 or at 1000 and above use scientific
							// notation: 0.0005 gives "5.000E-004". Others use up to three
							// decimals: 12.34567 gives "12.346". Null or zero values are omitted.
							sb.AppendFormat(resources.Trees.IDS_TT_PMFEXPECT, (expect < 0.001 || expect >= 1000) ? expect.Value.ToString("E3") : string.Format("{0:#.###}", expect.Value));
						}
					}
				}
				else
				{
					string accession = string.Format("({0})", mascotProtein.Accession);
					if (mascotProtein.Description.IsNullOrWhiteSpace() == false)
					{
						accession = string.Format("{0} {1}\n", accession, mascotProtein.Description);
					}
					sb.AppendFormat(resources.Trees.IDS_TT_PROTEIN, accession, mascotProtein.Score, mascotProtein.Mass, mascotProtein.MascotProtein.getNumDisplayPeptides());

					var expect = mascotProtein.Expect;
					if(expect != null && expect != 0.0)
					{
						sb.AppendFormat(resources.Trees.IDS_TT_PMFEXPECT, (expect < 0.001 || expect >= 1000) ? expect.Value.ToString("E3"): string.Format("{0:#.###}", expect.Value));
					}

					// Unlike the proteins-tree tooltip, the database line appears here only when
					// the search has more than one database.
					if (mascotProtein.SearchResult.SearchParams.getNumberOfDatabases() > 1)
					{
						sb.AppendFormat("\n{0}", string.Format(resources.Trees.IDS_TT_DATABASE, mascotProtein.SearchResult.SearchParams.getDB(mascotProtein.MascotProtein.getDB())));
					}
				}

				return sb.ToString();
			}

			return protein.Accession;
		}
	}
}

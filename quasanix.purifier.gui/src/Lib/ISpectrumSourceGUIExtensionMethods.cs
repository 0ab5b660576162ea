/*
 * Produces a display title for any spectrum source by testing its runtime type in a fixed order,
 * so the first matching branch wins for types that match several. Scan titles can gain the current
 * MS1 quantitation match from the project's active scan viewer pane. Summed-scan tree nodes reuse
 * the summed scan's title. Peptide, protein, sequence-tag and de novo sources prefix the source's
 * window title to their own text. Anything else uses the spectrum source's title.
 */
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Toolkits;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
	public static class ISpectrumSourceGUIExtensionMethods
	{
		public static string GetTitle(this ISpectrumSource spectrumSource)
		{
			if (spectrumSource is Scan || spectrumSource is DppSppScan)
			{
				var scan = spectrumSource is Scan ? spectrumSource as Scan : (spectrumSource as DppSppScan).Scan;

				// Only MS and zoom scans can pick up a quantitation match. This needs an open scan
				// viewer for the scan's project and a current match on its active pane's manager.
				if (scan.IsTypeMs || scan.IsTypeZoom)
				{
					ScanView.ScanViewerPane scanViewer = null;
					PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(scan.Source.Project.ProjectManager, out scanViewer);
					if (scanViewer != null)
					{
						var manager = scanViewer.GetRoverLibManagersForPane(scanViewer.ScanViewer.ActivePane);

						if (manager != null && manager.CurrentMS1QuantMatch != null)
						{
							var match = manager.CurrentMS1QuantMatch;

							if (spectrumSource is DppSppScan)
							{
								// The ion mobility range is added only for DppSppScan sources
								// whose quantitation method supports it and whose match yields a
								// range. Both bounds use four decimals with thousands separators.
								if(match.Search.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering())
								{
									double? lower = null, upper = null;
									if (match.TryGetIonMobilityFilteringRange(out lower, out upper))
									{ 
										return $"{scan.GetWindowTitle()} - {string.Format("{0}({1}, Ion Mobility range: {2:#,0.0000}-{3:#,0.0000})", match.Sequence, match.Charge, lower.Value, upper.Value)}";
									}
								}
							}

							return $"{scan.GetWindowTitle()} - {string.Format("{0}({1})", match.Sequence, match.Charge)}";
						}
					}
				}

				return scan.GetWindowTitle();
			}

			if (spectrumSource is SummedScan)
			{
				// The second field is "Grouped" when the summed scan has a peak list and "Summed"
				// otherwise, followed by the range as "Start - End".
				return string.Format(resources.ScanView.SUMMED_SCAN_TITLE_FORMAT,
					Path.GetFileName((spectrumSource as SummedScan).Source.Path),
					(spectrumSource as SummedScan).HasPeakList == true ? "Grouped" : "Summed",
					string.Format("{0} - {1}", (spectrumSource as SummedScan).Start, (spectrumSource as SummedScan).End));
			}

			if (spectrumSource is PeakListTreeSummedScanNode || spectrumSource is SourceTreeSummedScanNode || spectrumSource is ProteinsTreeEmptyQueryNode)
			{
				// Each tree node delegates to its summed scan, so these titles match the
				// summed-scan branch above.
				return (spectrumSource as PeakListTreeSummedScanNode == null
					? spectrumSource as SourceTreeSummedScanNode == null
					? ((spectrumSource as ProteinsTreeEmptyQueryNode).SummedScan) : (spectrumSource as SourceTreeSummedScanNode).SummedScan
					: (spectrumSource as PeakListTreeSummedScanNode).SummedScan).GetTitle();
			}

			if (spectrumSource is IPeptideSource)
			{
				var peptide = (spectrumSource as IPeptideSource).ToPeptide();
				return string.Format("{0} - {1}", spectrumSource.GetSource().GetWindowTitle(), peptide.GetTitle());
			}

			if (spectrumSource is IProteinSource)
			{
				var protein = (spectrumSource as IProteinSource).ToProtein();
				return string.Format("{0} - {1}", spectrumSource.GetSource().GetWindowTitle(), protein.GetTitle());
			}

			if (spectrumSource is ISequenceTagProvider)
			{
				ISequenceTagProvider sequenceTag = spectrumSource as ISequenceTagProvider;

				// The precursor mass is formatted through the project's general preferences. The
				// charge is formatted by GUIUtils.
				return string.Format("{0} - {1}", spectrumSource.GetSource().GetWindowTitle(), string.Format(resources.Trees.IDS_SEQUENCETAGTREE, sequenceTag.GetProjectDocument().ProjectManager.DistillerData.GeneralPrefs.FormatTableNumber(sequenceTag.ToSequenceTag().PrecursorMass), GUIUtils.FormatChargeState(sequenceTag.ToSequenceTag().PrecursorCharge)));
			}

			if (spectrumSource is IDeNovoSolutionProvider)
			{
				return string.Format("{0} - {1}", spectrumSource.GetSource().GetWindowTitle(), (spectrumSource as IDeNovoSolutionProvider).DeNovoSolution.GetFullSeq());
			}

			if (spectrumSource is DppSppScan)
			{
				return (spectrumSource as DppSppScan).Scan.GetWindowTitle();
			}

			// The fallback converts the source to a spectrum and returns its source's title.
			return spectrumSource.ToSpectrum().Source.Title;
		}
	}
}

/*
 * Turns an MS1 quantitation match into text and display data for the GUI: ratio status messages,
 * distiller and SPP m/z ranges, and colored mass markers over a peak list. CalculateSPPMarkers
 * asks CalculateBuckets for one tolerance window per calculated isotope m/z, sums the areas of the
 * peaks inside each window, and colors each marker by whether any peak fell in it. The two
 * CalcDPPRange overloads and GetDPPInterval all derive their values from
 * QuantlibUtils.getDistillerPeakPickingRange. LoadQuantMatchSource disables the application and
 * shows a wait cursor while loading, and restores both in a finally block.
 */
namespace quasanix.purifier.gui.Lib
{
	using System;
	using System.Collections.Generic;
	using quasanix.purifier_api.distillerdata;
	using DevExpress.Xpf.Charts;
	using quasanix.msparser;
	using quasanix.msquantlib;
	using quasanix.purifier_api.Rover;
	using mdroapi;
	using quasanix.purifier_api.Results;
	using quasanix.purifier.gui.Utilities;
	using quasanix.purifier_api;
	using quasanix.purifier.gui.settings;
	using quasanix.purifier.gui.resources;
	using System.Windows.Media;
	using quasanix.purifier_api.Protein;
	using PurifierApiExtensionMethods;

	public static class MS1QuantMatchExtensionMethods 
	{
		/// <summary>
		/// Yields nothing when quantMatch is null or no peptide ratio exists for ratioName.
		/// Otherwise the outlier message comes first. A ratio whose status is UNKNOWN or SUCCESS
		/// and that is not an outlier yields only the OK text. Every other case goes on to the
		/// per-flag messages below.
		/// </summary>
		public static IEnumerable<string> GetRatioStatuses(this MS1QuantMatch quantMatch, string ratioName, ms_quant_method method)
		{
			if ( quantMatch != null )
			{
				bool outlier = false;
				if ( quantMatch.Protein != null )
				{
					// When the protein has no hit or member number, 0 is passed in its place.
					int? hitNumber = quantMatch.Protein.GetHitNumber();
					int? membernumber = quantMatch.Protein.GetMemberNumber();
					outlier = quantMatch.QuantMatch.isHitRatioOutlier(ratioName, hitNumber ?? 0, membernumber ?? 0);
				}
					

				ms_ms1quant_match_ratio ratio = quantMatch.QuantMatch.getPeptideRatio(ratioName);
				if ( ratio == null )
					yield break;
				
				int ratioStatus = ratio.getStatus();

				if ( outlier )
				{
					yield return Purifier.IDS_RSOUTLIER;
				}

				if ( ratioStatus == (int)ms_ms1quant_match_ratio.ratioStatusCode.UNKNOWN || ratioStatus == (int)ms_ms1quant_match_ratio.ratioStatusCode.SUCCESS )
				{
					if ( ! outlier )
					{
						yield return Purifier.TXT_OK;
						yield break;
					}
				}
				
				// Treats ratioStatus as a bit set and reports each enum value whose bit is set.
				// TOTAL_INTENSITY_TOO_LOW is suppressed unless the method's quality settings
				// enable the total intensity test. Messages that carry a threshold format the
				// method's configured value into the resource string.
				foreach ( ms_ms1quant_match_ratio.ratioStatusCode status in EnumExtensions.GetEnumerator<ms_ms1quant_match_ratio.ratioStatusCode>(default(ms_ms1quant_match_ratio.ratioStatusCode)) )
				{
					if ( ! ((ratioStatus & (int)status) > 0 && !((int)status == (int)ms_ms1quant_match_ratio.ratioStatusCode.TOTAL_INTENSITY_TOO_LOW && ! method.getQuality().isTotalIntensity()) ))
						continue;

					switch ( status )
					{
						case ms_ms1quant_match_ratio.ratioStatusCode.SIGMA:
							yield return string.Format(Purifier.IDS_RSFITEXYSIGMA, method.getIntegration().getElutionProfileCorrelationThreshold().ToDouble());
							break;
						
						case ms_ms1quant_match_ratio.ratioStatusCode.INFINITE_RATIO:
							yield return Purifier.IDS_RSINFINITERATIO;
							break;
						
						case ms_ms1quant_match_ratio.ratioStatusCode.UNMATCHED_PEAKS:
							yield return string.Format(Purifier.IDS_RSINTERFERENCEFAILED, method.getIntegration().getMatchedRho().ToDouble());
							break;
						
						case ms_ms1quant_match_ratio.ratioStatusCode.ISOLATED_PRECURSOR:
						{
							// A set ISOLATED_PRECURSOR bit is reported only when the method
							// enables the isolated precursor test.
							if ( ! method.getQuality().isIsolatedPrecursor() )
								break;
							yield return string.Format(Purifier.IDS_RSISOLATEDPRECURSORFAILED, method.getQuality().getIsolatedPrecursorThreshold().ToDouble());
							break;
						}

						case ms_ms1quant_match_ratio.ratioStatusCode.NEGATIVE_RATIO:
							yield return Purifier.IDS_RSNEGATIVERATIO;
							break;

						case ms_ms1quant_match_ratio.ratioStatusCode.NODATA:
							yield return Purifier.IDS_RSNODATA;
							break;

						case ms_ms1quant_match_ratio.ratioStatusCode.ZERO_RATIO:
							yield return Purifier.IDS_RSZERORATIO;
							break;
						
						case ms_ms1quant_match_ratio.ratioStatusCode.TOTAL_INTENSITY_TOO_LOW:
							yield return string.Format(Purifier.IDS_RS_TOTALINTENSITYFAILED, method.getQuality().getTotalIntensityThreshold().ToDouble());
							break;
					}
				}	

			}
			
		}

		public static void LoadQuantMatchSource(this IQuantitationPeptideMatch quantMatch)
		{
			// Returning early for an already loaded source avoids disabling the UI for no work.
			if ( quantMatch == null || quantMatch.IsSourceLoaded )
				return;

			try
			{
				// These calls come before the try body, and the finally block restores the enabled
				// state and standard cursor even if loading throws.
				PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
				PurifierGUISettings.PurifierApplication.UseWaitCursor();
				using ( new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication) )
				{
					// Only the first source entry is marked as loaded. The assignment runs inside
					// the long-wait helper's scope, so any work it causes happens while the helper
					// is active.
					quantMatch.GetSource()[0].IsLoaded = true;
				}
			}
			finally
			{
				PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
				PurifierGUISettings.PurifierApplication.UseStandardCursor();
			}
		}

		/// <summary>
		/// Returns half the width of the distiller peak-picking range. For example, a range of
		/// 500.0 to 501.0 gives 0.5. A null match gives 0.
		/// </summary>
		public static double GetDPPInterval(this MS1QuantMatch quantMatch)
		{
			if ( quantMatch != null )
			{
				double startRangeMz0;
				double endRangeMz;
				QuantlibUtils.getDistillerPeakPickingRange(quantMatch.LightComponent.Component.getMoverz(), quantMatch.QuantMatch.getChargeState(), quantMatch.Search.SearchParams.getTOL(), quantMatch.Search.SearchParams.getTOLU(), out startRangeMz0, out endRangeMz);
				return (endRangeMz - startRangeMz0) / 2;
			}
			return 0;
		}

		/// <summary>
		/// Delegates to the component overload with the match's charge state and search parameters.
		/// A null match sets all outputs to 0 and returns false.
		/// </summary>
		public static bool CalcDPPRange(this MS1QuantMatch quantMatch, out double startRange, out double endRange, out double interval)
		{
			if (quantMatch != null)
				return CalcDPPRange(quantMatch.LightComponent, quantMatch.QuantMatch.getChargeState(), quantMatch.Search.SearchParams, out startRange, out endRange, out interval);
			startRange = 0;
			endRange = 0;
			interval = 0;
			return false;
		}

		/// <summary>
		/// Only component is null-checked, so srchParams must be non-null. The end is pushed out by
		/// 0.65 times the half-width: a range of 500 to 501 gives interval 0.5 and end 501.325,
		/// while start stays at 500.
		/// </summary>
		public static bool CalcDPPRange(this QuantMatchComponent component, int chargeState, ms_searchparams srchParams, out double startRange, out double endRange, out double interval)
		{
			if (component != null)
			{
				QuantlibUtils.getDistillerPeakPickingRange(component.Component.getMoverz(), chargeState, srchParams.getTOL(), srchParams.getTOLU(), 
					out startRange, out endRange);
				interval = (endRange - startRange) / 2;
				endRange = endRange + 0.65 * interval;
				return true;
			}
			startRange = 0;
			endRange = 0;
			interval = 0;
			return false;
		}
		
		/// <summary>
		/// The range spans from the light component m/z by the correction matrix column count
		/// divided by the charge. For example, m/z 600 with 4 columns at charge 2 gives 600 to 602,
		/// padded to 599 to 603. With satellites, the end becomes the last calculated m/z plus 1,
		/// replacing the padded end. quantMatch is not null-checked.
		/// </summary>
		public static void GetSPPMassRange(this MS1QuantMatch quantMatch, out double startMzRange, out double endMzRange, bool inclSatellite)
		{
			startMzRange = 0;
			endMzRange = 0;
			var component = quantMatch.LightComponent;
			startMzRange = component.Component.getMoverz();
			endMzRange = component.Component.getMoverz() + quantMatch.QuantMatch.getCorrectionMatrix().GetColumns() / (double)quantMatch.QuantMatch.getChargeState();

			// The one-unit padding is skipped when the start m/z is 0.
			if (startMzRange != 0)
			{
				startMzRange -= 1;
				endMzRange += 1;
			}
			var marks = quantMatch.QuantMatch.getChargeStateData().getCalcMz();
			if ( inclSatellite && quantMatch.Search.QuantitationMethod.HaveSatellites() )
			{	
				endMzRange = marks[marks.Count -1] + 1;
			}
		}

		/// <summary>
		/// Clears markers and adds one marker per bucket: blue when a peak was found in it, green
		/// when not. If selected is given, it is resized to peaks.Count + 1 entries set to false.
		/// The extra slot is there because peaks are indexed from 1, so index 0 is never set.
		/// </summary>
		public static void CalculateSPPMarkers(this MS1QuantMatch quantMatch, IPeakListCollection2 peakCol, List<MassMark> markers, List<bool> selected) 
		{
			var foundLayout = new MassMarkLayout() { BarHeight = 0, BarHeightMode = 2, Bar = 0, ShapeHeightMode = 2, ShapeHeight = 1, ShapeColour = new Color() { R = 0x00, G = 0x00, B = 0xff }.ToColorRef(), Shape = 1 };
			var notFoundLayout = new MassMarkLayout() { BarHeight = 0, BarHeightMode = 2, Bar = 0, ShapeHeightMode = 2, ShapeHeight = 1, ShapeColour = new Color() { R = 0x00, G = 0xff, B = 0x00 }.ToColorRef(), Shape = 1 };
			markers.Clear();
			QuantMatchComponent component = quantMatch.LightComponent;
			ms_ms1quant_charge_state chargeState = quantMatch.QuantMatch.getChargeStateData();
			int c = quantMatch.QuantMatch.getChargeState();
			double alignment = chargeState.getMaxAlignment();
			double bucketWidth = chargeState.getBucketWidth();

			List<Tuple<double, double>> buckets = CalculateBuckets(quantMatch, alignment, bucketWidth);

			// Calculate peak markers
			IPeakCollection peaks = peakCol.Count > 0 ? peakCol[1].Peaks : null;

			if (peaks == null)
				return;
			{
				if (selected != null)
				{
					selected.Clear();
					selected.Resize(peaks.Count + 1, false);
				}

				for (int i = 0; i < buckets.Count; i++)
				{
					double start = buckets[i].Item1;
					double end = buckets[i].Item2;
					double area = 0;
					bool found = false;
					// A (0, 0) bucket, which comes from a zero calculated m/z, never collects
					// peaks and yields a not-found marker.
					if (start != 0 && end != 0 && peaks != null)
					{ 
						for (int j = 1; j <= peaks.Count; j++)
						{
							IPeak peak = peaks[j];
							double mz = peak.MZRatio;
							// Each peak is logged only when client notification-level logging is
							// enabled.
							if (quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.NOTIFICATION, ms_loggingmonitor.Source_e.CLIENT))
								quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.NOTIFICATION, ms_loggingmonitor.Source_e.CLIENT, 0x40325, String.Format("mz={0} area={1}", mz, peak.Area));
							// Both bounds are inclusive, and every peak is tested against every
							// bucket, so a peak inside overlapping buckets adds its area to each
							// of them.
							if ( mz >= start && mz <= end )
							{
								area = area + peak.Area;
								if (selected != null)
									selected[j] = true;
								found = true;
							}
						}
					}

					// Index i of the buckets matches index i of getCalcMz, so the marker sits at
					// the bucket's center.
					double idealPeak = chargeState.getCalcMz()[i] + alignment;
					MassMark mark = new MassMark();
					mark.Show = true;
					if ( found )
					{
						mark.SetMassMarkOptions(foundLayout);
						mark.MoverZ = idealPeak;
						mark.Tooltip = String.Format ("area={0:F4}, m/z={1:F4}", area, idealPeak);
					}
					else
					{
						mark.SetMassMarkOptions(notFoundLayout);
						mark.MoverZ = idealPeak;
						mark.Tooltip = String.Format ("m/z={0:F4}", idealPeak);
					}
					markers.Add(mark);
				}

			}
		}

		/// <summary>
		/// Builds one window of width bucketWidth per calculated m/z, centered on the m/z plus
		/// alignment. For example, 500.0 with alignment 0.01 and width 0.02 gives (500.0, 500.02).
		/// A zero m/z gets (0, 0) so that bucket indices stay aligned with getCalcMz.
		/// </summary>
		public static List<Tuple<double, double>> CalculateBuckets(this MS1QuantMatch quantMatch, double alignment, double bucketWidth)
		{
			List<Tuple<double, double>> buckets = new List<Tuple<double, double>>();
			vectord idealPeaks = quantMatch.QuantMatch.getChargeStateData().getCalcMz();

			for (int i = 0; i < idealPeaks.Count; i++)
			{
				double idealPeak = idealPeaks[i];

				if (idealPeak != 0)
				{
					buckets.Add(new Tuple<double, double>(idealPeak + alignment - bucketWidth / 2,
						idealPeak + alignment + bucketWidth / 2));
				}
				else
				{
					buckets.Add(new Tuple<double, double>(0, 0));
				}
			}
			return buckets;
		}
	}
}

/*
 * Adapts stored preference objects to the GUI. Integer Win32 colour values become System.Drawing
 * colours, stored integers are cast to ScanViewLib enums, and enum values map to localized display
 * strings. Decimal-place counts become numeric format strings. The file also keeps the TIC spot
 * list and the paired unit fields consistent, and copies Mascot search display settings into
 * import options. It checks search modifications against a mod file and converts the document's
 * stored tree and window-position integers to and from GUI values.
 */
using quasanix.msparser;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;
using quasanix.purifier_api;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.xic;
using quasanix.msquantlib;
using quasanix.denovo;
using quasanix.purifier.gui.Utilities;
using mdroapi;

namespace quasanix.purifier.gui.Lib
{
    public static class PreferencesGUIExtensionMethods
    {
        #region MassMarkLayout

        /// <summary>
        /// FromWin32 reads the integer as a COLORREF, with red in the low byte, then green, then
        /// blue. For example, 0x0000FF gives red and 0xFF0000 gives blue. The other colour getters
        /// below use the same conversion.
        /// </summary>
        public static Color GetBarColour(this MassMarkLayout mm)
        {
            return ColorTranslator.FromWin32(mm.BarColour);
        }

        public static Color GetShapeColour(this MassMarkLayout mm)
        {
            return ColorTranslator.FromWin32(mm.ShapeColour);
        }

        /// <summary>
        /// Values outside the six listed patterns get the generic unknown text. The solid label
        /// comes from the Purifier resources, not ScanView.
        /// </summary>
        public static string ToDisplayString(this MassMarkLayout.MassMarkBars_e pattern)
        {
            switch (pattern)
            {
                case MassMarkLayout.MassMarkBars_e.BARS_DASH:
                    return resources.ScanView.IDS_DASH;
                case MassMarkLayout.MassMarkBars_e.BARS_DASH_DOT:
                    return resources.ScanView.IDS_DASH_DOT;
                case MassMarkLayout.MassMarkBars_e.BARS_DASH_DOT_DOT:
                    return resources.ScanView.IDS_DASH_DOT_DOT;
                case MassMarkLayout.MassMarkBars_e.BARS_DOT:
                    return resources.ScanView.IDS_DOT;
                case MassMarkLayout.MassMarkBars_e.BARS_NONE:
                    return resources.ScanView.IDS_NONE;
                case MassMarkLayout.MassMarkBars_e.BARS_SOLID:
                    return resources.Purifier.IDS_SOLID;
                default:
                    return resources.Purifier.TXT_UNKNOWN;
            }
        }

        /// <summary>
        /// Any shape other than the three listed, including out-of-range values, shows the "none"
        /// text rather than an unknown marker.
        /// </summary>
        public static string ToDisplayString(this MassMarkLayout.MassMarkShape_e shape)
        {
            switch (shape)
            {
                case MassMarkLayout.MassMarkShape_e.BOX:
                    return resources.Purifier.TXT_BOX;
                case MassMarkLayout.MassMarkShape_e.CIRCLE:
                    return resources.Purifier.TXT_CIRCLE;
                case MassMarkLayout.MassMarkShape_e.CROSS:
                    return resources.Purifier.TXT_CROSS;
                default:
                    return resources.Purifier.IDS_NONE;
            }
        }

        #endregion

        #region ScanChartRendering

        /// <summary>
        /// The stored integer is cast without a range check, so a value matching no member comes
        /// back as an undefined enum value.
        /// </summary>
        public static ScanViewLib.DrawMethods GetDrawMethod(this TicOptions prefs)
        {
            return (ScanViewLib.DrawMethods)prefs.DrawMethod;
        }

        public static ScanViewLib.DrawMethods GetDrawMethod(this ScanOptions prefs)
        {
            return (ScanViewLib.DrawMethods)prefs.DrawMethod;
        }

        #endregion

        #region ScanChartColoursandFonts

        public static Color GetBackgroundColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrBackground);
        }

        public static Color GetGridColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrGrid);
        }

        public static Color GetScanColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrScan);
        }

        public static Color GetTextColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrText);
        }

        public static Color GetDistanceColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrDistance);
        }

        public static Color GetChargeStateColour(this ScanOptions prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrChargeState);
        }

        #endregion

        #region GeneralSettings

        /// <summary>
        /// The point size is formatted as "&lt;n&gt;pt" and FontSizeConverter turns points into WPF
        /// device-independent units at 96 per inch. For example, 12 gives 16.0.
        /// </summary>
        public static double WpfFontSize(this GeneralPreferences prefs)
        {
            return (double)new FontSizeConverter().ConvertFrom(string.Format("{0}pt", prefs.FontSize));
        }

        /// <summary>
        /// The inner Format builds a pattern such as "{0:F3}" when NumDeciScan is 3. The outer
        /// Format then applies it, so 1.23456 becomes "1.235" with the current culture's decimal
        /// separator.
        /// </summary>
        public static string FormatScanViewNumber(this GeneralPreferences prefs, double number)
        {
            return string.Format(string.Format("{0}{1}{2}", "{0:F", prefs.NumDeciScan, "}"), number);
        }

        /// <summary>
        /// Returns the pattern itself, so FormatTableNumber and other callers share one definition
        /// of table precision.
        /// </summary>
        public static string GetTableFloatingPointFormat(this GeneralPreferences prefs)
        {
            return string.Format("{0}{1}{2}", "{0:F", prefs.NumDeciTable, "}");
        }

        public static string FormatTableNumber(this GeneralPreferences prefs, double number)
        {
            return string.Format(prefs.GetTableFloatingPointFormat(), number);
        }

        public static Color GetResidueColour(this GeneralPreferences prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrResidues);
        }

        public static Color GetModifiedResidueColour(this GeneralPreferences prefs)
        {
            return ColorTranslator.FromWin32(prefs.ClrModResidues);
        }
        #endregion

        #region ScanTICMarkers
        /// <summary>
        /// Spots is indexed by the spot type's integer value, and each entry holds a COLORREF
        /// colour (Item1) and a marker style (Item2). A null list, or a spot type beyond its end,
        /// reads as no marker.
        /// </summary>
        public static ScanViewLib.MarkerStyles GetSpotMarkerStyle(this TicOptions prefs, ScanViewLib.SpotTypes spotType)
        {
            var spots = prefs.Spots;
            int index = (int)spotType;
            if (spots != null && (index < spots.Count))
            {
                return (ScanViewLib.MarkerStyles)spots[index].Item2;
            }
            return ScanViewLib.MarkerStyles.None;
        }

        /// <summary>
        /// Returns the raw COLORREF integer, or 0 when the spot has no entry.
        /// </summary>
        public static int GetSpotMarkerClr(this TicOptions prefs, ScanViewLib.SpotTypes spotType)
        {
            var spots = prefs.Spots;
            int index = (int)spotType;
            if (spots != null && (index < spots.Count))
            {
                return spots[index].Item1;
            }
            return 0;
        }

        /// <summary>
        /// The list returned by Spots is padded until the index exists. For example, Count 2 and
        /// index 4 adds three placeholder entries. The colour is then packed as a COLORREF beside
        /// the style, and the result is whatever the options' own SetSpotStyle reports.
        /// </summary>
        public static bool SetSpotStyle(this TicOptions prefs, ScanViewLib.SpotTypes spotType, ScanViewLib.MarkerStyles style, System.Windows.Media.Color colour)
        {
            var spots = prefs.Spots;
            int index = (int)spotType;
            while (spots.Count <= index)
            {
                // Default style for each spot type is "None"...
                spots.Add(new Tuple<int, int>(0, 0));
            }
            return prefs.SetSpotStyle(new Tuple<int, int>(colour.ToColorRef(), (int)style), index);
        }

        #endregion

        /// <summary>
        /// Both fields are written together: Units2 holds the ScanViewLib value and Units the
        /// equivalent mdro value. Readers of either field therefore see the same unit.
        /// </summary>
        public static void SetUnits(this TicOptions prefs, ScanViewLib.UnitTypes unit)
        {
            mdroUnits_e mdroUnit = ScanViewLibExtensionMethods.ToMdroUnits(unit);

            prefs.Units2 = (int)unit;
            prefs.Units = (int)mdroUnit;
        }

        /// <summary>
        /// Units2 is authoritative. When it is None and Units is also unknown, None is returned and
        /// nothing is written back.
        /// </summary>
        public static ScanViewLib.UnitTypes GetUnits(this TicOptions prefs)
        {
            ScanViewLib.UnitTypes unit = (ScanViewLib.UnitTypes)prefs.Units2;
            mdroUnits_e mdroUnit = (mdroUnits_e)prefs.Units;

            if (unit == ScanViewLib.UnitTypes.None && mdroUnit != mdroUnits_e.mdroUnitsUnknown)
            {
                //TicOptions have been serialized with old value. Convert to the new one
                // and store in the TicOptions. We only need to do this once...
                unit = MDROExtensionMethods.ToScanViewUnitType(mdroUnit);
                prefs.SetUnits(unit);
            }

            return unit;
        }

        /// <summary>
        /// The wait cursor is restored when the using block ends, including when Load throws.
        /// </summary>
        public static bool LoadWithWaitCursor(this MassDeltaOptions options, string path)
        {
            using (new Utilities.WaitCursor())
            {
                return options.Load(path);
            }
        }

        /// <summary>
        /// Nothing happens unless both arguments are non-null. Grouping and scoring values other
        /// than the three listed leave the corresponding option unchanged.
        /// </summary>
        public static void UpdateSearchImportOptions(this MascotImportOptions options, MascotSearchDisplaySettings settings)
        {
            if (options != null && (settings != null))
            {
                if (settings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO)
                {
                    options.ProteinGrouping = "auto";
                }
                else if (settings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY)
                {
                    options.ProteinGrouping = "family";
                }
                else if (settings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.STANDARD)
                {
                    options.ProteinGrouping = "standard";
                }

                if (settings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.AUTO)
                {
                    options.ScoringType = "auto";
                }
                else if (settings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT)
                {
                    options.ScoringType = "mudpit";
                }
                else if (settings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.STANDARD)
                {
                    options.ScoringType = "standard";
                }

                options.ShowSubset = settings.ShowSubsets;
                options.RequireBoldRed = settings.IsRequireBoldRed;
                options.ShowSameset = settings.IsShowSamesets;
                options.ScoreExpectCutOff = settings.IgnoreIonsBelow;
                options.ErrTolPeptide = settings.IsDisplayErrorTolPeptides;
                options.ShowSubsetFamily = settings.IsFamilyShowSubsets;
                options.Percolator = settings.IsPercolator;
                options.ReportTop = settings.ReportNumberHits;
                options.SignificanceThreshold = settings.SignificanceThreshold;
                options.LoadUnassignedList = settings.IsLoadUnassigned;
                options.ShowSamesetFamily = settings.IsFamilyShowSamesets;
                options.SpectralLibraryDisplayOption = settings.SpectralLibraryMatchOptions;
                // With no target FDR in the settings, UseTargetFDR and TargetFDR keep whatever
                // values the options already held; they are not reset.
                if (settings.TargetFDR != null)
                {
                    options.UseTargetFDR = true;
                    options.TargetFDR = new TargetFDR(settings.TargetFDR.FDRTarget, settings.TargetFDR.FDRType);
                }
            }
        }


        /// <summary>
        /// Compare list of modifications to the modifications available in given modfile.
        /// </summary>
        /// <param name="modfile">File to use for comparison</param>
        /// <returns>True if any modifications in the modification list are hidden</returns>
        public static bool AnyHiddenModifications(this MascotSearchPreferences preferences, ms_modfile modfile)
        {
            try
            {
                // A null or empty modification list, missing search options or a null mod file all
                // return false. Only each modification's name (Item1) is compared; the boolean in
                // Item2 is ignored.
                if ((preferences != null) && (preferences.SearchOptions != null) && (preferences.SearchOptions.Modifications != null) && (preferences.SearchOptions.Modifications.Count > 0) && (modfile != null))
                {
                    System.Collections.Generic.List<string> mods = new System.Collections.Generic.List<string>();
                    foreach (Tuple<string, bool> Modification in preferences.SearchOptions.Modifications)
                    {
                        mods.Add(Modification.Item1);
                    }
                    return modfile.AnyHiddenModifications(mods);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers here, the stack trace is always logged. After
                // reporting the exception, the method returns false.
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.LOGGING_GUI, true);
                Utilities.GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.LOGGING_GUI, true);
            }
            return false;
        }

        #region Document

        /// <summary>
        /// Only integers from PeptideTree to HistoryTree inclusive are accepted, so a corrupt or
        /// out-of-range stored value reads back as Unknown.
        /// </summary>
        public static TreeType_e GetCurrentTree(this DistillerDocument document)
        {
            if (document.CurrentTree >= (int)TreeType_e.PeptideTree && document.CurrentTree <= (int)TreeType_e.HistoryTree)
            {
                return (TreeType_e)document.CurrentTree;
            }
            return TreeType_e.Unknown;
        }

        public static void SetCurrentTree(this DistillerDocument document, TreeType_e currentTree)
        {
            document.CurrentTree = (int)currentTree;
        }

        /// <summary>
        /// Same range rule as GetCurrentTree, applied to ItemTree.
        /// </summary>
        public static TreeType_e GetItemTree(this DistillerDocument document)
        {
            if (document.ItemTree >= (int)TreeType_e.PeptideTree && document.ItemTree <= (int)TreeType_e.HistoryTree)
            {
                return (TreeType_e)document.ItemTree;
            }
            return TreeType_e.Unknown;
        }

        public static void SetItemTree(this DistillerDocument document, TreeType_e itemTree)
        {
            document.ItemTree = (int)itemTree;
        }

        /// <summary>
        /// Looks up the docking panel for the view in the application and applies the saved
        /// position to it.
        /// </summary>
        public static void SetViewPosition(this DistillerDocument document, IPurifierGUIApplication application, DistillerDocument.ROVERVIEWS_e view)
        {
            document.SetViewPosition(view, application.GetPanel(view));
        }

        /// <summary>
        /// The saved position is applied only when it exists, is marked set and a panel was found.
        /// Edges are converted to location and size: left 10, top 20, right 410 and bottom 320 give
        /// location (10,20) and size 400×300.
        /// </summary>
        internal static void SetViewPosition(this DistillerDocument document, DistillerDocument.ROVERVIEWS_e view, DevExpress.Xpf.Docking.DocumentPanel panel)
        {
            WinPos windowPosition = document.GetWinPos(view);
            if (windowPosition != null && (windowPosition.IsSet && (panel != null)))
            {
                double width = (double)windowPosition.Right - (double)windowPosition.Left;
                double height = (double)windowPosition.Bottom - (double)windowPosition.Top;
                panel.MDILocation = new System.Windows.Point(windowPosition.Left, windowPosition.Top);
                panel.MDISize = new System.Windows.Size(width, height);
            }
        }

        #endregion
    }

}

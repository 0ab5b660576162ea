/*
 * Extension methods that turn the processing library's enum values and option objects into what
 * the GUI shows or needs: tree icon indices, file types, resource strings, file-dialog filters,
 * binding property names and scan-view units. Several helpers build names for processing-options
 * files from GetDataFormatAsString, so the resource text for a format becomes part of each .opt
 * filename and search pattern. Other helpers show modal dialogs. One shows the options sheet under
 * an ApplicationBusyLock, and two show warnings about charge-state settings and ion-mobility
 * quantitation after testing processing options, peak-list format and server version.
 * PrepareSPPOptions derives a modified options object from an existing one.
 */
using System.Windows;

using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.resources;
using PurifierApiExtensionMethods;
using ScanViewLib;
using mdroapi;
using ProcessingOptions = mdroapi.ProcessingOptions;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier.gui.Utilities;
using static quasanix.purifier.gui.settings.FileTypes;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Holds only static extension methods and keeps no state of its own, so each result depends on
    /// the arguments and on the static settings, environment and resources the methods read.
    /// </summary>
    public static class MDROExtensionMethods
    {
        /// <summary>
        /// Shows the options sheet as a modal dialog for opts and returns true only when
        /// ShowStdModalDialogEx returns 1; every other result gives false. opts must implement
        /// IProcessingOptionsHelper, or the cast throws InvalidCastException before any dialog
        /// appears.
        /// </summary>
        public static bool DoShowStdModalDialogEx(this mdroprops.ProcOptsSheet sheet, string title, IProcessingOptions opts)
        {
            // Leaves HideHelp true in every case, so the sheet is always shown with that flag set,
            // and the flag stays set on opts after the call returns.
            if (!((IProcessingOptionsHelper)opts).HideHelp)
            {
                ((IProcessingOptionsHelper)opts).HideHelp = true;
            }
            // The busy lock is held for as long as the modal dialog is open and is disposed by the
            // using block even if showing the dialog throws.
            using (new ApplicationBusyLock())
            {
                return sheet.ShowStdModalDialogEx(title, opts) == 1;
            }
        }

        /// <summary>
        /// Maps a data source format to an index in the 16-pixel tree icon set. Several formats
        /// share one index, for example the four values grouped just before "return 37". Any value
        /// without a case gets the default 0.
        /// </summary>
        public static int GetTree16IconIndex(this mdroDataSourceFormat_e dataType)
        {
            switch (dataType)
            {
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return 38;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return (30);

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return 37;

                case mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return 29;

                case mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return 31;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return 33;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return 32;

                case mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return 35;

                case mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return 36;

                case mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return 34;

                // mdroDataSourceFormatMzML has no case in this switch, so it gets 0 like an
                // unknown value, although the other format switches in this class do list it.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts a data source format to the GUI's FileType_e, one value to one value; the pair
        /// whose names differ most is Voyager, which maps to DataExplorer. Values not listed give
        /// FileType_e.None.
        /// </summary>
        public static FileType_e GetFileType(this mdroDataSourceFormat_e dataType)
        {
            switch (dataType)
            {
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return FileType_e.AgilentQtof;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                    return FileType_e.AgilentTrap;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return FileType_e.Analyst;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                    return FileType_e.BrukerBaf;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                    return FileType_e.BrukerTof;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                    return FileType_e.BrukerTrap;

                case mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return FileType_e.Kratos;

                case mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return FileType_e.LCMSSolution;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                    return FileType_e.Masslynx;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return FileType_e.MasslynxMSE;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return FileType_e.MzXML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return FileType_e.Text;

                case mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return FileType_e.DataExplorer;

                case mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return FileType_e.XCalibur;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return FileType_e.MzML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return FileType_e.BrukerTIMS;

                default:
                    return FileType_e.None;
            }
        }

        /// <summary>
        /// Builds a per-format settings field name from the enum member name via ToString, so
        /// mdroDataSourceFormatText gives "OptDirectory_mdroDataSourceFormatText". It does not use
        /// the localized resource text, so the name does not change when resources change.
        /// </summary>
        internal static string GetOptFileLastDirectoryFieldName(this mdroDataSourceFormat_e format)
        {
            return "OptDirectory_" + format;
        }

        /// <summary>
        /// Returns a file-dialog filter by putting the per-format extension into the
        /// TXT_LOAD_MD_PROC_OPTS resource at its {0} placeholder; if GetDataFormatAsString gives
        /// "Fmt", the inserted text is "Fmt.opt".
        /// </summary>
        public static string GetOptFileFilter(this mdroDataSourceFormat_e format)
        {
            var ext = string.Format("{0}.opt", format.GetDataFormatAsString());
            return string.Format(gui.resources.Purifier.TXT_LOAD_MD_PROC_OPTS, ext);
        }

        /// <summary>
        /// Gives the extension without a leading dot, e.g. "Fmt.opt". GetOptFiles adds the dot
        /// itself, so the two must be changed together if they are to keep matching the same files.
        /// </summary>
        public static string GetOptFileExtension(this mdroDataSourceFormat_e format)
        {
            return string.Format("{0}.opt", format.GetDataFormatAsString());
        }

        /// <summary>
        /// Lists files in the processing-options directory whose names end in the per-format
        /// extension. For "Fmt" the pattern is "*.Fmt.opt", which matches "default.Fmt.opt" from
        /// GetDefaultOptFileName. Because the resource text is part of the pattern, files saved
        /// under different resource text are not found.
        /// </summary>
        public static string[] GetOptFiles(this mdroDataSourceFormat_e format)
        {
            var dir = PurifierApiEnvironment.ProcessingOptionsFileDirectory;
            var extension = string.Format(".{0}.opt", format.GetDataFormatAsString());
            return Directory.GetFiles(dir, string.Format("*{0}", extension));
        }

        /// <summary>
        /// The default options filename for a format is "default." followed by the same extension
        /// that GetOptFileExtension builds.
        /// </summary>
        public static string GetDefaultOptFileName(this mdroDataSourceFormat_e format)
        {
            var ext = string.Format("{0}.opt", format.GetDataFormatAsString());
            return string.Format("default.{0}", ext);
        }

        /// <summary>
        /// Chooses a display string for a scan type from its Class and, for MS scans, from its
        /// MSLevel. diaExperiment only changes the text for levels 1 and 2; any other level falls
        /// through to a built string even in a DIA experiment.
        /// </summary>
        public static string GetScanClassStr(this ScanType scanType, bool diaExperiment = false)
        {
            switch (scanType.Class)
            {
                case mdroScanClass_e.mdroScanClassSIM:
                    return resources.Trees.IDS_SCANCLASS_SIM;

                case mdroScanClass_e.mdroScanClassZoom:
                    return resources.Trees.IDS_SCANCLASS_ZOOM;

                case mdroScanClass_e.mdroScanClassMS:
                    // ms_level is tested for the DIA case first, so a DIA level 1 scan gets
                    // IDS_SCANCLASS_DIA_MS rather than IDS_SCANCLASS_MS.
                    short ms_level = scanType.MSLevel;

                    if (diaExperiment)
                    {
                        if (ms_level == 1)
                        {
                            return resources.Trees.IDS_SCANCLASS_DIA_MS;
                        }
                        else if (ms_level == 2)
                        {
                            return resources.Trees.IDS_SCANCLASS_DIA_MSMS;
                        }
                    }

                    if (ms_level == 1)
                    {
                        return resources.Trees.IDS_SCANCLASS_MS;
                    }
                    else if (ms_level == 2)
                    {
                        return resources.Trees.IDS_SCANCLASS_MSMS;
                    }
                    // Levels other than 1 and 2 are not localized: level 3 gives "MS3", and level
                    // 0 or a negative value is formatted in the same way.
                    return string.Format("MS{0}", ms_level);

                case mdroScanClass_e.mdroScanClassNL:
                    return resources.Trees.IDS_SCANCLASS_NL;

                case mdroScanClass_e.mdroScanClassSRM:
                    return resources.Trees.IDS_SCANCLASS_SRM;

                case mdroScanClass_e.mdroScanClassNG:
                    return resources.Trees.IDS_SCANCLASS_NG;

                case mdroScanClass_e.mdroScanClassCalib:
                    return resources.Trees.IDS_SCANCLASS_CALIB;

                // Every class value without a case ends here, not only mdroScanClassUnknown.
                default: // mdroScanClassUnknown
                    return resources.Trees.IDS_SCANCLASS_UNKNOWN;
            }
        }

        /// <summary>
        /// Returns a filter string made of pipe-separated description|pattern pairs that always
        /// ends with an all-files pair. Formats without a case get only the all-files pair.
        /// </summary>
        public static string GetPeakListFormatFileFilter(this mdroPeakListFormat_e format)
        {
            switch (format)
            {
                case mdroPeakListFormat_e.mdroPeakListFormatComprehensive:
                    return "Comprehensive (*.txt)|*.txt|All files (*.*)|*.*";

                case mdroPeakListFormat_e.mdroPeakListFormatDTA:
                    return "LCQ(DTA) (*.dta)|*.dta|All files (*.*)|*.*";

                case mdroPeakListFormat_e.mdroPeakListFormatMGF:
                    return "Mascot Generic (*.mgf)|*.mgf|All files (*.*)|*.*";

                case mdroPeakListFormat_e.mdroPeakListFormatMZData:
                    return "mzData (*.mzData)|*.mzData|All files (*.*)|*.*";
            }
            // Reached for every format not in the switch, since each case returns.
            return "All files (*.*)|*.*";
        }

        /// <summary>
        /// Gives the extension, including its leading dot, for a peak-list format. Formats without
        /// a case default to ".txt", the same as Comprehensive, while GetPeakListFormatFileFilter
        /// gives those formats only the all-files filter.
        /// </summary>
        public static string GetDefaultPeakListFormatExtension(this mdroPeakListFormat_e format)
        {
            switch (format)
            {
                case mdroPeakListFormat_e.mdroPeakListFormatComprehensive:
                    return ".txt";

                case mdroPeakListFormat_e.mdroPeakListFormatDTA:
                    return ".dta";

                case mdroPeakListFormat_e.mdroPeakListFormatMGF:
                    return ".mgf";

                case mdroPeakListFormat_e.mdroPeakListFormatMZData:
                    return ".mzData";
            }
            return ".txt";
        }

        /// <summary>
        /// Returns the localized provider text for a format from the Purifier resources. The .opt
        /// helpers above use this text unchanged inside filenames and search patterns. Formats
        /// without a case give string.Empty.
        /// </summary>
        internal static string GetDataFormatAsString(this mdroDataSourceFormat_e dataType)
        {
            switch (dataType)
            {
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return Purifier.IDS_PROVIDER_AGILENT_QTOF;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                    return Purifier.IDS_PROVIDER_AGILENT_TRAP;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return Purifier.IDS_PROVIDER_SCIEX_ANAYLYST;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                    return Purifier.IDS_PROVIDER_BRUKER_BAF;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                    return Purifier.IDS_PROVIDER_BRUKER_XMASS;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                    return Purifier.IDS_PROVIDER_BRUKER_YEP;

                case mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return Purifier.IDS_PROVIDER_SHIMADZU_AXIMA;

                case mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return Purifier.IDS_PROVIDER_SHIMADZU_LCMS;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                    return Purifier.IDS_PROVIDER_WATERS_MASSLYNX;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return Purifier.IDS_PROVIDER_WATERS_MS2E;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return Purifier.IDS_PROVIDER_MZXML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return Purifier.IDS_PROVIDER_TEXT;

                case mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return Purifier.IDS_PROVIDER_SCIEX_DATAEXPLORER;

                case mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return Purifier.IDS_PROVIDER_THERMO_XCALIBUR;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return Purifier.IDS_PROVIDER_MZML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return Purifier.IDS_PROVIDER_BRUKER_TIMS;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the name of a boolean property as a plain string, so nothing at compile time
        /// ties it to the property it names, and a rename must be matched here by hand. The MzXML,
        /// Text and MzML entries have no "New" in their names.
        /// </summary>
        internal static string GetDataFormatNewProjectBindingProperty(this mdroDataSourceFormat_e dataType)
        {
            switch (dataType)
            {
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return "IsNewAgilentQtofProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                    return "IsNewAgilentTrapProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return "IsNewSciexAnalystProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                    return "IsNewBrukerBafProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                    return "IsNewBrukerTofProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                    return "IsNewBrukerTrapProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return "IsNewShimadzuAximaProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return "IsNewShimadzuLCMSProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                    return "IsNewMassLynxProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return "IsNewMassLynxMSEProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return "IsMzXMLProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return "IsTextProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return "IsNewSciexDataExplorerProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return "IsNewThermoXCaliburProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return "IsMzMLProjectEnabled";

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return "IsNewBrukerTIMSProjectEnabled";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the resource text for each format's new-project menu entry. The resource keys do
        /// not always follow the enum member names, so check each pairing in the switch. Formats
        /// without a case give string.Empty.
        /// </summary>
        internal static string GetDataFormatNewProjectMenuText(this mdroDataSourceFormat_e dataType)
        {
            switch (dataType)
            {
                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return Purifier.IDM_NEWP_AGILENTQTOF;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                    return Purifier.IDM_NEWP_LCMSDTRAP;

                case mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return Purifier.IDM_NEWP_SCIEX_ANALYST;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                    return Purifier.IDM_NEWP_BRUKER_APEX;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                    return Purifier.IDM_NEWP_BRUKER_TOF;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                    return Purifier.IDM_NEWP_BRUKER_TRAP;

                case mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return Purifier.IDM_NEWP_SHIMADZU_AXIMA;

                case mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return Purifier.IDM_NEWP_SHIMADZU_LCMS;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                    return Purifier.IDM_NEWP_WATERS_MASSLYNX;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return Purifier.IDM_NEWP_WATERS_MASSLYNX_MSE;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return Purifier.IDM_NEWP_MZXML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return Purifier.IDM_NEWP_TEXT;

                case mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return Purifier.IDM_NEWP_SCIEX_DATAEXPLORER;

                case mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return Purifier.IDM_NEWP_THERMO_XCALIBUR;

                case mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return Purifier.IDM_NEWP_MZML;

                case mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return Purifier.IDM_NEWP_BRUKER_TIMS;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Shows the charge-state warning and returns true only when it was shown; the dialog's own
        /// result is not used. Returns false when procOpts or its MSMS options are null, when the
        /// server check below applies, or when the charge settings stay within the tested limits.
        /// </summary>
        public static bool DisplayChargeStateWarning(this ProcessingOptions procOpts, mdroMassType_e masstype, IPeakListFormatOptions7 format,
            MascotServer server = null)
        {
            if (procOpts != null && procOpts.MSMS != null)
            {
                // msms is the MSMS options object seen through IMSMSProcessingOptions5, and it is
                // read only in the second half of the charge test.
                IMSMSProcessingOptions5 msms = procOpts.MSMS as IMSMSProcessingOptions5;

                // When a server is given, it skips the warning and returns false if the server is
                // version 2.7 or newer and the peak list is Comprehensive, or MGF with fragment
                // ion charges emitted. Without a server this check is skipped and the charge test
                // always runs.
                if (server != null)
                {
                    if (format.Format == mdroPeakListFormat_e.mdroPeakListFormatComprehensive || (format.Format == mdroPeakListFormat_e.mdroPeakListFormatMGF && format.EmitFragmentIonsCharge))
                    {
                        if (server.IsNewerThanOrSame(2, 7))
                        {
                            return false;
                        }
                    }
                }

                // The charge test applies only when MS/MS peak selection fits profile peaks and
                // the mass type is not mdroMassTypeMHPlusNeg.
                if (procOpts.PeakSelectionMSMS.PeakFitMethod == mdroPeakFitMethod_e.mdroPeakFitMethodProfile && masstype != mdroMassType_e.mdroMassTypeMHPlusNeg)
                {
                    // Either condition triggers the warning. An MS MaxPeakCharge of 5 triggers it
                    // alone. An MS MaxPeakCharge of 3 with an MSMS MaxPeakCharge of 3,
                    // UsePrecursorAsMaxCharge false and AlwaysUncentroid false triggers it through
                    // the second condition, and setting AlwaysUncentroid to true then suppresses
                    // it.
                    if ((procOpts.MS.MaxPeakCharge > 4)
                        || (!msms.UsePrecursorAsMaxCharge && (msms.MaxPeakCharge > 2) && !msms.AlwaysUncentroid))
                    {
                        // The dialog gets the name of the DontDisplayChargeStateWarning setting
                        // and is centred on the application's main window, which it uses as its
                        // owner.
                        new DismissableDlg(nameof(gui.settings.PurifierGUISettings.DontDisplayChargeStateWarning), DismissableDlg.DismissableDlgMode_e.Ok)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                            Message = Purifier.IDS_WRN_CHARGE
                        }.DoShowDialog();

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Yes/No dialog's result in only one path. That path needs all of these:
        /// quantMethod set and not "none" (case ignored), a format with ion mobility, an existing
        /// MS1 quantitation method with that name, a server at 2.7 or newer, and a peak-list format
        /// that does not add the MGF ion-mobility parameter. Every other path returns null,
        /// including the one that shows an Ok warning.
        /// </summary>
        public static bool? DisplayIonMobilitySearchWarning(this mdroDataSourceFormat_e format, IPeakListFormatOptions7 pklFormat, string quantMethod, MascotServer server)
        {
            if (!quantMethod.IsNullOrWhiteSpace() && !quantMethod.EqualsIgnoreCase("none") && format.DoesFormatHaveIonMobility())
            {
                // server is dereferenced only after the first test passes, so it is not reached
                // for blank or "none" methods or for formats without ion mobility.
                var method = server.ConfigFiles.QuantConfigFile.getMethodByName(quantMethod);

                if (method != null && method.IsMS1QuantMethod())
                {
                    // Newer servers only need the peak list to carry the ion-mobility parameter;
                    // if it already does, nothing is shown and null is returned.
                    if (server.IsNewerThanOrSame(2, 7))
                    {
                        if (!pklFormat.AddMGFIonMobilityParameter)
                        {
                            return new DismissableDlg(nameof(gui.settings.PurifierGUISettings.DontDisplayIMServerPklWarning), DismissableDlg.DismissableDlgMode_e.YesNo)
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                                Message = Purifier.IDS_WARN_IM_MISSING_FROM_PEAKLIST
                            }.DoShowDialog();
                        }
                    }
                    else
                    {
                        // Servers older than 2.7 get an informational Ok dialog, and null is
                        // returned however it was closed, so callers cannot tell this path from
                        // the no-warning paths by the return value.
                        new DismissableDlg(nameof(gui.settings.PurifierGUISettings.DontDisplayIMServerVersionWarning), DismissableDlg.DismissableDlgMode_e.Ok)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                            Message = Purifier.IDS_WARN_IM_MASCOT_2_7
                        }.DoShowDialog();

                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the options used for SPP from procOpts. The thresholds, peak fit method and
        /// charge range are set on the object that Copy() returns, not through procOpts. The MS
        /// property of that object must also implement IMSProcessingOptions2, because the charge
        /// range is set through that cast.
        /// </summary>
        public static IProcessingOptions3 PrepareSPPOptions(this IProcessingOptions3 procOpts)
        {
            var sppOpts = procOpts.Copy() as IProcessingOptions3;
            // The minimum S/N ratio and the filtering threshold both become 0.1, single-peak
            // fitting is used, and the MS peak charge range is narrowed to exactly 1 to 1.
            sppOpts.PeakSelectionMS.FilteringMinSNRatio = 0.1;
            sppOpts.PeakSelectionMS.FilteringThreshold = 0.1;
            sppOpts.PeakSelectionMS.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodSingle;
            (sppOpts.MS as IMSProcessingOptions2).SetPeakChargeRange(1, 1);

            return sppOpts;
        }

        /// <summary>
        /// Converts library units to the scan-view UnitTypes; any unit not in the switch gives
        /// UnitTypes.stNone.
        /// </summary>
        public static UnitTypes ToScanViewUnitType(this mdroUnits_e unit)
        {
            switch (unit)
            {
                case mdroUnits_e.mdroUnitsSeconds:
                    return UnitTypes.stVORTimeInSec;

                case mdroUnits_e.mdroUnitsMinutes:
                    return UnitTypes.stVORTimeInMin;

                case mdroUnits_e.mdroUnitsScanNumber:
                    return UnitTypes.stVORScanNumber;

                case mdroUnits_e.mdroUnitsMZRatio:
                    return UnitTypes.stVORMassToChargeRatio;

                case mdroUnits_e.mdroUnitsIntensity:
                    return UnitTypes.stVORIntensity;

                default:
                    return UnitTypes.stNone;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using quasanix.msparser;
using quasanix.purifier.gui.Utilities;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Utils;
using mdroapi;
using ProcessingOptions = mdroapi.ProcessingOptions;
using Peak = quasanix.purifier_api.Peak;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Menus
{
    /// <summary>
    /// Class to help in updating the GUI menu items based on context
    /// </summary>
    public class MenuHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Check items that this class itself added to the Windows menu, kept so that
        /// updateMDIWindowMenuItems can unhook and remove exactly these and no other menu entries
        /// before adding a fresh set; the list is created lazily on the first rebuild.
        /// </summary>
        private List<BarCheckItem> mdiWindowDxMenuItems_;

        #region Properties

        #region General Properties

        /// <summary>
        /// The main GUI host
        /// </summary>
        private IPurifierGUIApplication parentWindow
        {
            get
            {
                // Read from the global settings on every access rather than cached, so the class
                // follows whatever application instance PurifierGUISettings holds at the time; the
                // constructor dereferences it at once, so it must be set before a MenuHelper is
                // created.
                return PurifierGUISettings.PurifierApplication;
            }
        }

        private System.Drawing.Color magenta
        {
            get
            {
                // The cast assumes the host is a PurifierMainWindow; the colour is passed with an
                // image index to GetWpfImage when the New Project menu's own glyphs are fetched.
                return (parentWindow as PurifierMainWindow).Magenta;
            }
        }

        private WpfImageStrip tree16Images
        {
            get
            {
                // Same cast as magenta; supplies the per-format glyphs placed on each data-source
                // button in SetupNewProjectDXMenu.
                return (parentWindow as PurifierMainWindow).Tree16Images;
            }
        }

        #region General Menu Items

        /// <summary>
        /// Header for the new multifile project menu item
        /// </summary>
        public string NewMultiFileProjHeader
        {
            // Each header property here just returns a resource string each time it is read; none
            // of them raises PropertyChanged, except PreferencesMenuHeader further down, so a
            // bound menu shows the text read when the binding was first evaluated.
            get
            {
                return Purifier.IDM_NEW_MULTIFILE_PROJ;
            }
        }

        /// <summary>
        /// Header for the manage multifile project menu item
        /// </summary>
        public string ManageMultiFileProjHeader
        {
            get
            {
                return Purifier.IDM_MANAGE_MULTFILE_PROJ;
            }
        }

        /// <summary>
        /// Header for the collapse all feature
        /// </summary>
        public string CollapseAllHeader
        {
            get
            {
                return Purifier.IDM_COLLAPSE_ALL;
            }
        }

        /// <summary>
        /// Header for the expand all feature
        /// </summary>
        public string ExpandAllHeader
        {
            get
            {
                return Purifier.IDM_EXPAND_ALL;
            }
        }

        /// <summary>
        /// Header for the save peaklist feature
        /// </summary>
        public string SavePeakCollectionAsHeader
        {
            get
            {
                return Purifier.IDM_SAVE_PEAK_COLLECTION_AS;
            }
        }

        /// <summary>
        /// Header for the peakview toolbar
        /// </summary>
        public string PeakviewToolbarHeader
        {
            get
            {
                return Purifier.IDS_PEAKVIEW;
            }
        }

        /// <summary>
        /// Header for the scan toolbar
        /// </summary>
        public string ScanToolbarHeader
        {
            get
            {
                return Purifier.IDS_SCAN;
            }
        }

        /// <summary>
        /// Header for the toolbars submenu
        /// </summary>
        public string ToolbarsHeader
        {
            get
            {
                return Purifier.IDM_TOOLBARS;
            }
        }

        /// <summary>
        /// Header for the toolbar icons sub menu
        /// </summary>
        public string ToolbarIconsHeader
        {
            get
            {
                return Purifier.IDM_LARGE_TOOLBAR_ICONS;
            }
        }

        /// <summary>
        /// Header for the paste menu item
        /// </summary>
        public string PasteHeader
        {
            get
            {
                return Purifier.IDM_PASTE;
            }
        }

        /// <summary>
        /// Header for the cut menu item
        /// </summary>
        public string CutHeader
        {
            get
            {
                return Purifier.IDM_CUT;
            }
        }

        /// <summary>
        /// Header for the open project menu item
        /// </summary>
        public string OpenProjectHeader
        {
            get
            {
                return Purifier.IDM_OPEN_PROJECT;
            }
        }

        /// <summary>
        /// Header for the close project menu item
        /// </summary>
        public string CloseProjectHeader
        {
            get
            {
                return Purifier.IDM_CLOSE_PROJECT;
            }
        }

        /// <summary>
        /// Header for the save project menu item
        /// </summary>
        public string SaveProjectHeader
        {
            get
            {
                return Purifier.IDM_SAVE_PROJECT;
            }
        }

        /// <summary>
        /// Header for the save project as menu item
        /// </summary>
        public string SaveProjectAsHeader
        {
            get
            {
                return Purifier.IDM_SAVE_PROJECT_AS;
            }
        }

        /// <summary>
        /// Header for the save peak list menu item
        /// </summary>
        public string SavePeakListHeader
        {
            get
            {
                return Purifier.IDM_SAVE_PEAKLIST;
            }
        }

        /// <summary>
        /// Header for the save comp peak collection menu item
        /// </summary>
        public string SaveComprehensiveHeader
        {
            get
            {
                return Purifier.IDM_COMPREHENSIVE;
            }
        }

        /// <summary>
        /// Header for the save mgf menu item
        /// </summary>
        public string SaveMGFHeader
        {
            get
            {
                return Purifier.IDM_MGF;
            }
        }

        /// <summary>
        /// Header for the save dta menu item
        /// </summary>
        public string SaveDTAHeader
        {
            get
            {
                return Purifier.IDM_DTA;
            }
        }

        /// <summary>
        /// Header for the save mzdata menu item
        /// </summary>
        public string SaveMzDataHeader
        {
            get
            {
                return Purifier.IDM_MZDATA;
            }
        }

        /// <summary>
        /// Header for the save collection menu item
        /// </summary>
        public string SaveCollectionHeader
        {
            get
            {
                return Purifier.IDM_SAVE_COLLECTION_AS;
            }
        }

        /// <summary>
        /// Header for the save sub project menu item
        /// </summary>
        public string SaveSubProjectHeader
        {
            get
            {
                return Purifier.IDM_SAVE_SUBPROJECT_AS;
            }
        }

        /// <summary>
        /// Header for the export profile data menu item
        /// </summary>
        public string ExportProfileDataHeader
        {
            get
            {
                return Purifier.IDM_EXPORT_PROFILE;
            }
        }

        /// <summary>
        /// Header for export all Denovo data header
        /// </summary>
        public string ExportAllDenovoHeader
        {
            get
            {
                return Purifier.IDM_FILE_EXPORT_ALL_DENOVO;
            }
        }

        /// <summary>
        /// The header for the print header menu item
        /// </summary>
        public string PrintHeader
        {
            get
            {
                return Purifier.IDM_PRINT;
            }
        }

        /// <summary>
        /// Header for the print preview menu item
        /// </summary>
        public string PrintPreviewHeader
        {
            get
            {
                return Purifier.IDM_PRINT_PREVIEW;
            }
        }

        /// <summary>
        /// Header for the copy peak collection to the clipboard menu item
        /// </summary>
        public string CopyHeader
        {
            get
            {
                return Purifier.IDM_COPY;
            }
        }

        /// <summary>
        /// Delete peak menu item header
        /// </summary>
        public string DeletePeakHeader
        {
            get
            {
                return Purifier.IDM_DELETE_PEAK;
            }
        }

        /// <summary>
        /// Copy peak menu item header
        /// </summary>
        public string CopyPeakHeader
        {
            get
            {
                return Purifier.IDM_COPY_PEAK;
            }
        }

        /// <summary>
        /// New peak menu item header
        /// </summary>
        public string NewPeakHeader
        {
            get
            {
                return Purifier.IDM_NEW_PEAK;
            }
        }

        /// <summary>
        /// Header for the Find menu item
        /// </summary>
        public string FindHeader
        {
            get
            {
                return Purifier.IDM_FIND;
            }
        }

        /// <summary>
        /// Header for the find next menu item
        /// </summary>
        public string FindNextHeader
        {
            get
            {
                return Purifier.IDM_FINDNEXT;
            }
        }

        /// <summary>
        /// Header for the view menu
        /// </summary>
        public string ViewHeader
        {
            get
            {
                // The leading underscore marks the next character as the access key in WPF text
                // content, giving the top-level menu an Alt shortcut; the Processing, Analysis,
                // Tools, Windows and Help headers are built the same way, while submenu items are
                // not.
                return "_" + Purifier.IDM_VIEW;
            }
        }

        /// <summary>
        /// The header for the explorer submenu item
        /// </summary>
        public string ExplorerHeader
        {
            get
            {
                return Purifier.IDM_EXPLORER;
            }
        }

        /// <summary>
        /// The header for the acquisition tree explorer menu item
        /// </summary>
        public string ShowAcquisitionHeader
        {
            get
            {
                // The explorer item headers are read from the Trees resource set rather than the
                // Purifier one, so each item shares its text with the matching tree tab title
                // string.
                return resources.Trees.TITLE_SOURCE_TAB;
            }
        }

        /// <summary>
        /// The header for the precursors tree explorer menu item
        /// </summary>
        public string ShowPrecursorsHeader
        {
            get
            {
                return resources.Trees.TITLE_PRECURSORS_TAB;
            }
        }

        /// <summary>
        /// The header for the peak lists tree explorer menu item
        /// </summary>
        public string ShowPeakListsHeader
        {
            get
            {
                return resources.Trees.TITLE_PEAKLISTS_TAB;
            }
        }

        /// <summary>
        /// The header for the proteins tree explorer menu item
        /// </summary>
        public string ShowProteinsHeader
        {
            get
            {
                return resources.Trees.TITLE_PROTEINS_TAB;
            }
        }

        /// <summary>
        /// The header for the searches tree explorer menu item
        /// </summary>
        public string ShowSearchesHeader
        {
            get
            {
                return resources.Trees.TITLE_SEARCHES_TAB;
            }
        }

        /// <summary>
        /// The header for the results calculator explorer menu item
        /// </summary>
        public string ShowCalculatorHeader
        {
            get
            {
                return resources.Trees.TITLE_CALCULATOR_TAB;
            }
        }

        /// <summary>
        /// The header for the log menu item
        /// </summary>
        public string ShowLogHeader
        {
            get
            {
                return Purifier.IDM_LOG;
            }
        }

        /// <summary>
        /// The header for the status bar menu item
        /// </summary>
        public string ShowStatusBarHeader
        {
            get
            {
                return Purifier.IDM_STATUS_BAR;
            }
        }

        /// <summary>
        /// Header for the home spectrum menu item
        /// </summary>
        public string HomeSpectrumHeader
        {
            get
            {
                return Purifier.IDM_HOME_SPECTRUM;
            }
        }

        /// <summary>
        /// Header for the y scale up menu item
        /// </summary>
        public string YScaleUpHeader
        {
            get
            {
                return Purifier.IDM_Y_SCALE_UP;
            }
        }

        /// <summary>
        /// Header for the Y scale down menu item
        /// </summary>
        public string YScaleDownHeader
        {
            get
            {
                return Purifier.IDM_Y_SCALE_DOWN;
            }
        }

        /// <summary>
        /// Header for the auto range Y menu item
        /// </summary>
        public string AutoRangeYHeader
        {
            get
            {
                return Purifier.IDM_AUTO_RANGE_Y;
            }
        }

        /// <summary>
        /// Draw as header
        /// </summary>
        public string DrawAsHeader
        {
            get
            {
                return Purifier.IDM_DRAW_AS;
            }
        }

        /// <summary>
        /// Header for the draw as solid menu item
        /// </summary>
        public string SolidHeader
        {
            get
            {
                return Purifier.IDM_SOLID;
            }
        }

        /// <summary>
        /// Header for the draw as line menu item
        /// </summary>
        public string LineHeader
        {
            get
            {
                return Purifier.IDM_LINE;
            }
        }

        /// <summary>
        /// Header for the zoom back menu item
        /// </summary>
        public string ZoomBackHeader
        {
            get
            {
                return Purifier.IDM_ZOOM_BACK;
            }
        }

        /// <summary>
        /// Header for the lock displayed mass range menu item
        /// </summary>
        public string LockDisplayedMassRangeHeader
        {
            get
            {
                return Purifier.IDM_LOCK_DISPLAYED_MASS_RANGE;
            }
        }

        /// <summary>
        /// Header for the range menu item
        /// </summary>
        public string RangeHeader
        {
            get
            {
                return Purifier.IDM_RANGE;
            }
        }

        /// <summary>
        /// Sort peak collection menu header
        /// </summary>
        public string SortPeakCollectionHeader
        {
            get
            {
                return Purifier.IDM_SORT_PEAK_COLLECTION;
            }
        }

        /// <summary>
        /// Sort peak collection by scan id menu header
        /// </summary>
        public string SortPeakCollectionScanIDHeader
        {
            get
            {
                return Purifier.IDM_SORT_PEAK_COLLECTION_SCANID;
            }
        }

        /// <summary>
        /// Sort peak collection by mz menu header
        /// </summary>
        public string SortPeakCollectionMzHeader
        {
            get
            {
                return Purifier.IDM_SORT_PEAK_COLLECTION_MZ;
            }
        }

        /// <summary>
        /// Sort peak collection by mr menu header
        /// </summary>
        public string SortPeakCollectionMrHeader
        {
            get
            {
                return Purifier.IDM_SORT_PEAK_COLLECTION_MR;
            }
        }

        /// <summary>
        /// The header for the processing menu
        /// </summary>
        public string ProcessingHeader
        {
            get
            {
                return "_" + Purifier.IDM_PROCESSING;
            }
        }

        /// <summary>
        /// The header for the process all scans menu item
        /// </summary>
        public string ProcessAllScansHeader
        {
            get
            {
                return Purifier.IDM_PROCESS_ALL_SCANS;
            }
        }

        /// <summary>
        /// The header for the process scan menu item
        /// </summary>
        public string ProcessScanHeader
        {
            get
            {
                return Purifier.IDM_PROCESS_SCAN;
            }
        }

        /// <summary>
        /// The header for the process range menu item
        /// </summary>
        public string ProcessRangeHeader
        {
            get
            {
                return Purifier.IDM_PROCESS_RANGE;
            }
        }

        /// <summary>
        /// The header for the process and search menu item
        /// </summary>
        public string ProcessAndSearchHeader
        {
            get
            {
                return Purifier.IDM_PROCESS_AND_SEARCH;
            }
        }

        /// <summary>
        /// The header for the Delete peak list collection menu item
        /// </summary>
        public string DeletePeakListsCollectionHeader
        {
            get
            {
                return Purifier.IDM_DELETE_PEAK_LIST_COLLECTION;
            }
        }

        /// <summary>
        /// Header for the create summed spectrum menu
        /// </summary>
        public string CreateSummedSpectrumHeader
        {
            get
            {
                return Purifier.IDM_CREATE_SUMMED_SPECTRUM;
            }
        }

        /// <summary>
        /// The header for the processing options menu
        /// </summary>
        public string ProcessingOptionsHeader
        {
            get
            {
                return Purifier.IDM_PROCESSING_OPTIONS;
            }
        }

        /// <summary>
        /// The header for the load proccessing options menu item
        /// </summary>
        public string LoadProcessingOptionsHeader
        {
            get
            {
                return Purifier.IDM_LOAD_PROCESSING_OPTIONS;
            }
        }

        /// <summary>
        /// The text for the edit processing options which will be edit or view depending on the license
        /// </summary>
        public string EditProcessingOptionsHeader
        {
            get
            {
                // The choice between the view and edit wording is made on every read from the
                // viewer-mode setting, but no notification is raised for this header, so a mode
                // change shows only once the binding re-reads.
                return (PurifierGUISettings.IsViewerMode) ? Purifier.IDM_VIEW_PROCESSING_OPTIONS : Purifier.IDM_EDIT_PROCESSING_OPTIONS;
            }
        }

        /// <summary>
        /// The header for the save processing options menu item
        /// </summary>
        public string SaveProcessingOptionsHeader
        {
            get
            {
                return Purifier.IDM_SAVE_PROCESSING_OPTIONS;
            }
        }

        /// <summary>
        /// The header for the calibration menu item
        /// </summary>
        public string CalibrationHeader
        {
            get
            {
                return Purifier.IDM_CALIBRATION;
            }
        }

        /// <summary>
        /// The header for the run mascot search menu item
        /// </summary>
        public string MascotSearchHeader
        {
            get
            {
                return Purifier.IDM_MASCOT_SEARCH;
            }
        }

        /// <summary>
        /// Header for search with all peak lists
        /// </summary>
        public string MascotSearchAllPeaklistsHeader
        {
            get
            {
                return Purifier.IDM_MASCOT_ALL_PEAK_LISTS;
            }
        }

        /// <summary>
        /// Header for search with current peaklist
        /// </summary>
        public string MascotSearchCurrentPeaklistHeader
        {
            get
            {
                return Purifier.IDM_MASCOT_SEARCH_CURRENT_PEAKLIST;
            }
        }

        /// <summary>
        /// The header for the analysis menu
        /// </summary>
        public string AnalysisHeader
        {
            get
            {
                return "_" + Purifier.IDM_ANALYSIS;
            }
        }

        /// <summary>
        /// The header for the tools menu
        /// </summary>
        public string ToolsHeader
        {
            get
            {
                return "_" + Purifier.IDM_TOOLS_MENU;
            }
        }

        /// <summary>
        /// The header for the Dataset Information menu item
        /// </summary>
        public string DatasetInfoHeader
        {
            get
            {
                return Purifier.IDM_DATASET_INFO;
            }
        }

        /// <summary>
        /// The text for the preferences menuitem
        /// </summary>
        public string PreferencesHeader
        {
            get
            {
                return Purifier.IDM_PREFERENCES;
            }
        }

        /// <summary>
        /// The text for the preferences menuitem when there are no documents
        /// </summary>
        public string DefaultPreferencesHeader
        {
            get
            {
                return Purifier.IDM_DEFAULT_PREFERENCES;
            }
        }

        /// <summary>
        /// Menu item text for preferences
        /// </summary>
        public string PreferencesMenuHeader
        {
            get
            {
                // Chooses between the project and default preferences labels;
                // parentWindow_PropertyChanged raises PreferencesMenuHeader on every
                // ActiveProjectManager change, so the menu text follows whether a project is
                // active.
                return (parentWindow.ActiveProjectDocument != null) ? PreferencesHeader : DefaultPreferencesHeader;
            }
        }

        /// <summary>
        /// The header for the log menu menu
        /// </summary>
        public string LogMenuHeader
        {
            get
            {
                return Purifier.IDM_LOG;
            }
        }

        /// <summary>
        /// The header for the reset log file menu item
        /// </summary>
        public string ClearLogWindowHeader
        {
            get
            {
                return Purifier.IDM_CLEAR_LOG_WINDOW;
            }
        }

        /// <summary>
        /// The header for the open log file menu item
        /// </summary>
        public string OpenLogFileHeader
        {
            get
            {
                return Purifier.IDM_OPEN_LOG_FILE;
            }
        }

        /// <summary>
        /// The header for the delete log file menu item
        /// </summary>
        public string DeleteLogFileHeader
        {
            get
            {
                return Purifier.IDM_DELETE_LOG_FILE;
            }
        }

        /// <summary>
        /// The header for the external servers menu item
        /// </summary>
        public string ExternalServersHeader
        {
            get
            {
                return Purifier.IDM_EXTERNAL_SERVERS;
            }
        }

        /// <summary>
        /// The header for the clear caches menu item
        /// </summary>
        public string ClearCachesHeader
        {
            get
            {
                return Purifier.IDH_CLEAN_CACHE;
            }
        }

        /// <summary>
        /// The header for the Windows menu item
        /// </summary>
        public string WindowsHeader
        {
            get
            {
                return "_" + Purifier.TXT_WINDOWS;
            }
        }

        /// <summary>
        /// The header for the Cascasde menu item
        /// </summary>
        public string CascadeHeader
        {
            get
            {
                return Purifier.IDM_CASCADE;
            }
        }

        /// <summary>
        /// The header for the Tile Horizontally menu item
        /// </summary>
        public string TileHorizontallyHeader
        {
            get
            {
                return Purifier.IDM_TILE_HORIZONTALLY;
            }
        }

        /// <summary>
        /// The header for the Tile Vertically menu item
        /// </summary>
        public string TileVerticallyHeader
        {
            get
            {
                return Purifier.IDM_TILE_VERTICALLY;
            }
        }

        /// <summary>
        /// The header for the Arrange Icons menu item
        /// </summary>
        public string ArrangeIconsHeader
        {
            get
            {
                return Purifier.IDM_ARRANGE_ICONS;
            }
        }

        /// <summary>
        /// The header for the Auto Arrange menu item
        /// </summary>
        public string AutoArrangeHeader
        {
            get
            {
                return Purifier.IDM_AUTO_ARRANGE;
            }
        }

        /// <summary>
        /// The header for the Help menu item
        /// </summary>
        public string HelpHeader
        {
            get
            {
                return "_" + Purifier.IDM_HELP;
            }
        }

        /// <summary>
        /// The header for the launch help menu item
        /// </summary>
        public string LaunchHelpHeader
        {
            get
            {
                return Purifier.IDM_HELP_CHM;
            }
        }

        /// <summary>
        /// The header for the update serial number menu item
        /// </summary>
        public string EnterSerialHeader
        {
            get
            {
                return Purifier.IDM_ENTER_SERIAL_NUMBER;
            }
        }

        /// <summary>
        /// The header for the enter licence data menu item
        /// </summary>
        public string EnterLicenceDataHeader
        {
            get
            {
                return Purifier.IDM_ENTER_LIC_DATA;
            }
        }

        /// <summary>
        /// The header for check for updated menu item
        /// </summary>
        public string CheckForUpdatedHeader
        {
            get
            {
                return Purifier.IDM_CHECKFORUPDATES;
            }
        }

        /// <summary>
        /// The header for about menu item
        /// </summary>
        public string AboutHeader
        {
            get
            {
                return Purifier.IDM_ABOUT;
            }
        }

        /// <summary>
        /// The header for the digest protein menuitem
        /// </summary>
        public string DigestProteinHeader
        {
            get
            {
                return Purifier.IDM_DIGEST_PROTEIN;
            }
        }

        /// <summary>
        /// The header for the fragment pepide menu item
        /// </summary>
        public string FragmentPeptideHeader
        {
            get
            {
                return Purifier.IDM_FRAGMENT_PEPTIDE;
            }
        }

        /// <summary>
        /// Header for the format options menuitem
        /// </summary>
        public string FormatOptionsHeader
        {
            get
            {
                return Purifier.IDM_FORMAT_OPTIONS;
            }
        }

        /// <summary>
        /// Header for the reporting options menuitem
        /// </summary>
        public string ReportingOptionsHeader
        {
            get
            {
                return Purifier.IDM_REPORTING_OPTIONS;
            }
        }
        #endregion

        #endregion

        #region Search Tracking Properties

        /// <summary>
        /// Guards the read-modify-write of noSearchesSubmitted_ in the IsSearchSubmitted setter, so
        /// that submit and finish calls made on different threads cannot lose an increment or a
        /// decrement.
        /// </summary>
        private object searchSubmittedLock_ = new Object();
        /// <summary>
        /// How many searches are we coordinating?  If > 0, deactivate various GUI elements.
        /// </summary>
        private int noSearchesSubmitted_;
        /// <summary>
        /// How many searches are we coordinating?  If > 0, deactivate various GUI elements.
        /// </summary>
        public bool IsSearchSubmitted
        {
            get
            {
                // Any positive count reads as true; zero reads as false.
                return noSearchesSubmitted_ > 0;
            }
            set
            {
                // The setter works as a counter, not a flag: writing true increments and writing
                // false decrements. Example: two submits take the count 0→1→2 and raise one
                // notification (false→true); the first completion gives 1 and raises nothing; the
                // second gives 0 and raises again (true→false).
                lock (searchSubmittedLock_)
                {
                    // Captured before the change so that a notification is raised only when the
                    // count crosses between zero and non-zero, not on every increment.
                    bool origIsSearchSubmitted = IsSearchSubmitted;

                    if (value)
                    {
                        noSearchesSubmitted_++;
                    }
                    else
                    {
                        noSearchesSubmitted_--;
                        // A completion with no matching submit would otherwise leave the count at
                        // -1, and the next submit would bring it only to 0, leaving
                        // IsSearchSubmitted false while a search is running.
                        if (noSearchesSubmitted_ < 0)
                        {
                            noSearchesSubmitted_ = 0; //just to prevent any odd errors
                        }
                    }

                    if (origIsSearchSubmitted != IsSearchSubmitted)
                    {
                        RaisePropertyChanged("IsSearchSubmitted");
                    }
                }
            }
        }

        #endregion

        #region Busy Dependency Properties

        /// <summary>
        /// Mirrors the main window's IsEnabled; it starts true so that the menus are usable before
        /// the first IsEnabledChanged event arrives.
        /// </summary>
        private bool parentEnabled_ = true;

        /// <summary>
        /// Is the parent window enabled? Set by on is enabled changed method
        /// </summary>
        internal bool IsParentEnabled
        {
            get
            {
                // Also requires parentWindow.IsValid, which is read live and not tracked, so a
                // change in validity alone reaches the bindings only when some other notification
                // makes them re-read.
                return parentEnabled_ && parentWindow.IsValid;
            }
            // Only mainWindow_IsEnabledChanged assigns this, passing the window's IsEnabled.
            private set
            {
                if (parentEnabled_ != value)
                {
                    parentEnabled_ = value;
                    // Every property whose value depends on window enablement is re-raised here. A
                    // new property gated on IsParentEnabled must be added to this list, or its
                    // binding will not update when the window is disabled during busy work or
                    // enabled again.
                    RaisePropertyChanged("IsSavePeakListMenuItemsEnabled");
                    RaisePropertyChanged("IsSaveCollectionMenuItemsEnabled");
                    RaisePropertyChanged("IsSaveCollectionMzDataEnabled");
                    RaisePropertyChanged("IsSaveSubProjectMenuItemsEnabled");
                    RaisePropertyChanged("IsExportProfileMenuItemEnabled");
                    RaisePropertyChanged("IsDeletePeakMenuItemEnabled");
                    RaisePropertyChanged("IsCopyPeakMenuItemEnabled");
                    RaisePropertyChanged("IsNewPeakMenuItemEnabled");
                    RaisePropertyChanged("IsFindEnabled");
                    RaisePropertyChanged("IsViewLogEnabled");
                    RaisePropertyChanged("IsShowStatusBarEnabled");
                    RaisePropertyChanged("IsHomeSpectrumEnabled");
                    RaisePropertyChanged("IsAutoRangeYEnabled");
                    RaisePropertyChanged("IsLockMassRangeEnabled");
                    RaisePropertyChanged("IsQuantitationTableFormatEnabled");
                    RaisePropertyChanged("IsSearchResultsTabEnabled");
                    RaisePropertyChanged("IsZoomBackEnabled");
                }
            }
        }

        /// <summary>
        /// True while the active document is open; it is one of the conditions in IsFindEnabled,
        /// which is the only name this setter raises.
        /// </summary>
        private bool parentHasActiveProject_ = false;

        /// <summary>
        /// Does a GUIProjectDocument have an active project
        /// </summary>
        private bool isParentActiveProject
        {
            get
            {
                return parentHasActiveProject_;
            }
            set
            {
                if (parentHasActiveProject_ != value)
                {
                    parentHasActiveProject_ = value;
                    RaisePropertyChanged("IsFindEnabled");
                }
            }
        }

        /// <summary>
        /// Is profile data available
        /// </summary>
        private bool profileDataAvailable_ = false;

        /// <summary>
        /// Derived from MayHaveProfileData on the active document's last selected tree node; only
        /// the export-profile item depends on it, so only that name is raised.
        /// </summary>
        private bool isProfileDataAvailable
        {
            get
            {
                return profileDataAvailable_;
            }
            set
            {
                if (profileDataAvailable_ != value)
                {
                    profileDataAvailable_ = value;
                    RaisePropertyChanged("IsExportProfileMenuItemEnabled");
                }
            }
        }

        /// <summary>
        /// Export of profile data is enabled if the parent is enabled and profile data is available
        /// </summary>
        public bool IsExportProfileMenuItemEnabled
        {
            get
            {
                // All three conditions must hold: the window is enabled, the selected node may
                // carry profile data, and the application is not in viewer mode. Viewer mode is
                // read live and is not itself notified.
                return IsParentEnabled && isProfileDataAvailable && !PurifierGUISettings.IsViewerMode;
            }
        }

        /// <summary>
        /// Is a peak list selected boolean
        /// </summary>
        private bool peakListSelected_ = false;

        /// <summary>
        /// Set by peakListsTree_TreeNodeSelection to whether the peak lists tree's selection is a
        /// peak-list node; only the save-peak-list items need it.
        /// </summary>
        private bool isPeakListSelected
        {
            get
            {
                return peakListSelected_;
            }
            set
            {
                if (peakListSelected_ != value)
                {
                    peakListSelected_ = value;
                    RaisePropertyChanged("IsSavePeakListMenuItemsEnabled");
                }
            }
        }

        /// <summary>
        /// Is a peak list collection available Boolean
        /// </summary>
        private bool peakListCollectionAvailable_ = false;

        /// <summary>
        /// Whether the active project, or for an independent multifile project the selected
        /// sub-project, has peak lists; four composite properties read it, hence four notifications
        /// on change.
        /// </summary>
        private bool isPeakListCollectionAvailable
        {
            get
            {
                return peakListCollectionAvailable_;
            }
            set
            {
                if (peakListCollectionAvailable_ != value)
                {
                    peakListCollectionAvailable_ = value;
                    RaisePropertyChanged("IsSavePeakListMenuItemsEnabled");
                    RaisePropertyChanged("IsSaveCollectionMenuItemsEnabled");
                    RaisePropertyChanged("IsSaveCollectionMzDataEnabled");
                    RaisePropertyChanged("IsSaveSubProjectMenuItemsEnabled");
                }
            }
        }

        /// <summary>
        /// Is the active project an independant multi file project
        /// </summary>
        private bool multifileIndiProject_ = false;
        /// <summary>
        /// Follows IsIndependentMultifile of the active manager, or of the manager that just
        /// finished peak detection; it gates saving a sub project.
        /// </summary>
        private bool isIndiMultifileProject
        {
            get
            {
                return multifileIndiProject_;
            }
            set
            {
                if (multifileIndiProject_ != value)
                {
                    multifileIndiProject_ = value;
                    RaisePropertyChanged("IsSaveSubProjectMenuItemsEnabled");
                }
            }
        }

        /// <summary>
        /// Are the save peak list menu items enabled
        /// </summary>
        public bool IsSavePeakListMenuItemsEnabled
        {
            get
            {
                // Example: the window is enabled and a collection is available, but the tree
                // selection is a non-peak-list node, so this is false; saving a single list is
                // blocked while saving the whole collection below stays enabled.
                return IsParentEnabled && isPeakListCollectionAvailable && isPeakListSelected;
            }
        }

        /// <summary>
        /// Are the save peak collection menu items enabled
        /// </summary>
        public bool IsSaveCollectionMenuItemsEnabled
        {
            get
            {
                return IsParentEnabled && isPeakListCollectionAvailable;
            }
        }

        /// <summary>
        /// Is the mzdata format enabled
        /// </summary>
        public bool IsSaveCollectionMzDataEnabled
        {
            get
            {
                // mzData export also needs an active manager that is not an independent multifile
                // project. ActiveProjectManager is read live here, and this name is re-raised
                // through IsParentEnabled and peak-list availability changes.
                return IsSaveCollectionMenuItemsEnabled && parentWindow.ActiveProjectManager != null && !parentWindow.ActiveProjectManager.IsIndependentMultifile;
            }
        }

        /// <summary>
        /// Are the save sub project menu items enabled
        /// </summary>
        public bool IsSaveSubProjectMenuItemsEnabled
        {
            get
            {
                // Sub projects exist only in independent multifile projects, so all three flags
                // are required together.
                return IsParentEnabled && isIndiMultifileProject && isPeakListCollectionAvailable;
            }
        }

        /// <summary>
        /// Is the delete peak menu item enabled
        /// </summary>
        private bool deletePeakMenuItemEnabled_ = false;
        public bool IsDeletePeakMenuItemEnabled
        {
            get
            {
                // The stored flag reflects the peak table selection; the getter also masks it with
                // window enablement and PurifierApiEnvironment.IsCoreGUI, so the item stays
                // disabled outside the core GUI whatever is selected.
                return deletePeakMenuItemEnabled_ && IsParentEnabled && PurifierApiEnvironment.IsCoreGUI;
            }
            set
            {
                // Raises only when the stored flag changes; changes to IsParentEnabled are
                // notified separately by that setter.
                if (deletePeakMenuItemEnabled_ != value)
                {
                    deletePeakMenuItemEnabled_ = value;
                    RaisePropertyChanged("IsDeletePeakMenuItemEnabled");
                }
            }
        }

        /// <summary>
        /// Is the copy peak menu item enabled
        /// </summary>
        private bool copyPeakMenuItemEnabled_ = false;
        public bool IsCopyPeakMenuItemEnabled
        {
            get
            {
                // Same masking as delete: the selection-driven flag, the enabled window and the
                // core GUI check are all required.
                return copyPeakMenuItemEnabled_ && IsParentEnabled && PurifierApiEnvironment.IsCoreGUI;
            }
            set
            {
                if (copyPeakMenuItemEnabled_ != value)
                {
                    copyPeakMenuItemEnabled_ = value;
                    RaisePropertyChanged("IsCopyPeakMenuItemEnabled");
                }
            }
        }

        /// <summary>
        /// Is the new peak menu item enabled?
        /// </summary>
        private bool newPeakMenuItemEnabled_ = false;
        public bool IsNewPeakMenuItemEnabled
        {
            get
            {
                // Set from the peak table's visibility rather than its selection, then masked the
                // same way as delete and copy.
                return newPeakMenuItemEnabled_ && IsParentEnabled && PurifierApiEnvironment.IsCoreGUI;
            }
            set
            {
                if (newPeakMenuItemEnabled_ != value)
                {
                    newPeakMenuItemEnabled_ = value;
                    RaisePropertyChanged("IsNewPeakMenuItemEnabled");
                }
            }
        }

        private bool findEnabled_ = false;
        /// <summary>
        /// The last non-null active tree reported through ActiveTree; it is kept when the active
        /// tree becomes null, and find is then turned off through the find flag instead.
        /// </summary>
        private IPurifierTree activeTree_ = null;

        public bool IsFindEnabled
        {
            get
            {
                // Find needs an enabled window, an open active project, the stored find flag and a
                // known active tree. With a peak-list tree active, the result becomes peak-list
                // availability; other tree types keep true. If no tree has ever been reported, the
                // result is false.
                bool isFindEnabled = IsParentEnabled && isParentActiveProject && findEnabled_;
                if (isFindEnabled && activeTree_ != null)
                {
                    if (activeTree_.TreeType == TreeType_e.PeakList)
                    {
                        isFindEnabled = isPeakListCollectionAvailable;
                    }
                }
                else
                {
                    isFindEnabled = false;
                }
                return isFindEnabled;
            }
            set
            {
                // Compares with the computed value rather than findEnabled_. Example: no project
                // is open, so the value reads false; writing true still stores true in
                // findEnabled_, and once a project opens the getter can return true without
                // another write.
                if (IsFindEnabled != value)
                {
                    findEnabled_ = value;
                    RaisePropertyChanged("IsFindEnabled");
                }
            }
        }

        public bool IsQuantitationTableFormatEnabled
        {
            get
            {
                // Walks application, active document, project manager and loaded search, stopping
                // at the first null, and requires the search to be loaded with quantitation
                // results. It is re-raised on ActiveProjectManager changes and through the
                // IsParentEnabled list.
                return PurifierGUISettings.PurifierApplication != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.LoadedSearch != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.LoadedSearch.Loaded && PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.LoadedSearch.QuantitationResults != null;
            }
        }

        public bool IsQuantTableIndented
        {
            get
            {
                // Indented and Linked are two views of the one QuantitationTableFormat value, so
                // the pair behaves like radio items; both read false when no document is active.
                return PurifierGUISettings.PurifierApplication != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat == GUIProjectDocument.QuantitationTableType_e.Indented;
            }
            set
            {
                // With no active document the write is dropped without a notification; otherwise
                // writing false selects Linked, and both names are raised so the partner check
                // item updates too.
                if (PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null)
                {
                    PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat = value ? GUIProjectDocument.QuantitationTableType_e.Indented : GUIProjectDocument.QuantitationTableType_e.Linked;
                    RaisePropertyChanged("IsQuantTableIndented");
                    RaisePropertyChanged("IsQuantTableLinked");
                }
            }
        }

        public bool IsQuantTableLinked
        {
            get
            {
                return PurifierGUISettings.PurifierApplication != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null && PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat == GUIProjectDocument.QuantitationTableType_e.Linked;
            }
            set
            {
                if (PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null)
                {
                    // Mirror of the IsQuantTableIndented setter: writing false here selects
                    // Indented.
                    PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat = value ? GUIProjectDocument.QuantitationTableType_e.Linked : GUIProjectDocument.QuantitationTableType_e.Indented;
                    RaisePropertyChanged("IsQuantTableIndented");
                    RaisePropertyChanged("IsQuantTableLinked");
                }
            }
        }

        private bool searchesTabEnabled_ = false;
        public bool IsSearchResultsTabEnabled
        {
            get
            {
                // The stored flag is masked by window enablement; the setter compares with this
                // masked value when deciding whether to store.
                return searchesTabEnabled_ && IsParentEnabled;
            }
            set
            {
                if (value != IsSearchResultsTabEnabled)
                {
                    searchesTabEnabled_ = value;
                    RaisePropertyChanged("IsSearchResultsTabEnabled");
                }
            }
        }

        public bool IsViewLogEnabled
        {
            get
            {
                // Viewing the log and showing the status bar depend only on window enablement;
                // both names are in the IsParentEnabled notification list.
                return IsParentEnabled;
            }
        }

        public bool IsShowStatusBarEnabled
        {
            get
            {
                return IsParentEnabled;
            }
        }

        private bool homeSpectrumEnabled_ = false;
        public bool IsHomeSpectrumEnabled
        {
            get
            {
                return homeSpectrumEnabled_ && IsParentEnabled;
            }
            set
            {
                // Unlike the other flag setters, this one stores and raises on every write, even
                // when the value is unchanged; it is assigned on each ActiveMDIItem change.
                homeSpectrumEnabled_ = value;
                RaisePropertyChanged("IsHomeSpectrumEnabled");
            }
        }

        /// <summary>
        /// The scan view control inside the active MDI item, or null when the active item has none;
        /// every scan-view-related property reads through it.
        /// </summary>
        private ScanViewAx.ScanViewAxControl currentScanView_ = null;
        private ScanViewAx.ScanViewAxControl currentScanViewControl
        {
            get
            {
                return currentScanView_;
            }
            set
            {
                // Assigning a different control re-raises the six properties whose values come
                // from the control or from its host wrapper, so the View menu's range, draw and
                // lock items reflect the newly active pane.
                if (currentScanView_ != value)
                {
                    currentScanView_ = value;
                    RaisePropertyChanged("IsAutoRangeYEnabled");
                    RaisePropertyChanged("IsAutoRangeYChecked");
                    RaisePropertyChanged("IsDrawAsLineChecked");
                    RaisePropertyChanged("IsDrawAsSolidChecked");
                    RaisePropertyChanged("IsZoomBackEnabled");
                    RaisePropertyChanged("IsLockMassRangeEnabled");
                }
            }
        }

        public bool IsAutoRangeYEnabled
        {
            get
            {
                // Enabled while any scan view control is active and the window is enabled; the
                // check state itself comes from IsAutoRangeYChecked.
                return IsParentEnabled && currentScanViewControl != null;
            }
            set
            {
                // The written value is ignored; the setter only raises a notification, which lets
                // callers force bindings to re-read the computed value.
                RaisePropertyChanged("IsAutoRangeYEnabled");
            }
        }

        public bool IsAutoRangeYChecked
        {
            get
            {
                if (currentScanViewControl!=null)
                {
                    // GetScanViewWrapper maps the control to the pane that hosts it. Spectrum
                    // panes read ScanPrefs and TIC views read TicPrefs, so the check reflects the
                    // preference of whichever kind of pane is active.
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument;
                        // The wrapper may have no document of its own, in which case the active
                        // project's preferences are read instead. The setters below use the
                        // same fallback.
                        if (doc == null)
                        {
                            doc = parentWindow.ActiveProjectDocument;
                        }
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            return doc.ProjectManager.DistillerData.ScanPrefs.AutoArrange;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            return doc.ProjectManager.DistillerData.TicPrefs.AutoArrange;
                        }
                    }

                    // Reached when the host is not a ScanViewAxWrapper, or is a wrapper of neither
                    // kind; the control's own AutoArrangeY value then decides.
                    return currentScanViewControl.axScanViewer1.AutoArrangeY;
                }

                return false;
            }
            set
            {
                if (currentScanViewControl != null)
                {
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        // The ?? gives the same document fallback as the getter; only the stored
                        // preference for the matching pane kind is written, and nothing is pushed
                        // to the control here.
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument ?? parentWindow.ActiveProjectDocument;
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            doc.ProjectManager.DistillerData.ScanPrefs.AutoArrange = value;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            doc.ProjectManager.DistillerData.TicPrefs.AutoArrange = value;
                        }
                    }
                    // Raised for any active control, whether or not a preference was written.
                    RaisePropertyChanged("IsAutoRangeYChecked");
                }
            }
        }

        public bool IsDrawAsLineChecked
        {
            get
            {
                if (currentScanViewControl != null)
                {
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument;
                        if (doc == null)
                        {
                            doc = parentWindow.ActiveProjectDocument;
                        }
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            // Line and Solid are each compared for equality, so a stored draw
                            // method that is neither leaves both the line and the solid items
                            // unchecked.
                            return doc.ProjectManager.DistillerData.ScanPrefs.GetDrawMethod() == ScanViewLib.DrawMethods.Line;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            return doc.ProjectManager.DistillerData.TicPrefs.GetDrawMethod() == ScanViewLib.DrawMethods.Line;
                        }
                    }
                }

                return false;
            }
            set
            {
                if (currentScanViewControl != null)
                {
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument ?? parentWindow.ActiveProjectDocument;
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            // DrawMethod is stored as a short; writing true selects Line and
                            // writing false selects Solid, so unchecking Line turns Solid on.
                            doc.ProjectManager.DistillerData.ScanPrefs.DrawMethod = (value) ? (short)ScanViewLib.DrawMethods.Line : (short)ScanViewLib.DrawMethods.Solid;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            doc.ProjectManager.DistillerData.TicPrefs.DrawMethod = (value) ? (short)ScanViewLib.DrawMethods.Line : (short)ScanViewLib.DrawMethods.Solid;
                        }
                    }
                    else
                    {
                        // A control without a ScanViewAxWrapper host cannot be mapped to a
                        // preference set, so the failure is logged to the default monitor and the
                        // written value is dropped.
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Gui, (int)ErrorCodes_e.ERR_FATAL, "Failed to find host for current scan view control", 0);
                    }
                }

                // Both names are raised even when nothing was written, so the two radio-like check
                // items always re-read together.
                RaisePropertyChanged("IsDrawAsLineChecked");
                RaisePropertyChanged("IsDrawAsSolidChecked");
            }
        }

        public bool IsDrawAsSolidChecked
        {
            get
            {
                if (currentScanViewControl != null)
                {
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument;
                        if (doc == null)
                        {
                            doc = parentWindow.ActiveProjectDocument;
                        }
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            return doc.ProjectManager.DistillerData.ScanPrefs.GetDrawMethod() == ScanViewLib.DrawMethods.Solid;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            return doc.ProjectManager.DistillerData.TicPrefs.GetDrawMethod() == ScanViewLib.DrawMethods.Solid;
                        }
                    }
                }

                return false;
            }
            set
            {
                if (currentScanViewControl != null)
                {
                    if (parentWindow.GetScanViewWrapper(currentScanViewControl) is ScanViewAxWrapper scanAxWrapper)
                    {
                        GUIProjectDocument doc = scanAxWrapper.ProjectDocument ?? parentWindow.ActiveProjectDocument;
                        if (scanAxWrapper is ScanViewerPane)
                        {
                            // Inverse of the IsDrawAsLineChecked mapping: writing true selects
                            // Solid, and writing false selects Line.
                            doc.ProjectManager.DistillerData.ScanPrefs.DrawMethod = (value) ? (short)ScanViewLib.DrawMethods.Solid : (short)ScanViewLib.DrawMethods.Line;
                        }
                        else if (scanAxWrapper is PurifierTICView)
                        {
                            doc.ProjectManager.DistillerData.TicPrefs.DrawMethod = (value) ? (short)ScanViewLib.DrawMethods.Solid : (short)ScanViewLib.DrawMethods.Line;
                        }
                    }
                    else
                    {
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Gui, (int)ErrorCodes_e.ERR_FATAL, "Failed to find host for current scan view control", 0);
                    }
                }

                RaisePropertyChanged("IsDrawAsSolidChecked");
                RaisePropertyChanged("IsDrawAsLineChecked");
            }            
        }

        public bool IsZoomBackEnabled
        {
            get
            {
                try
                {
                    // Going back needs a zoom history longer than one entry; a length of 0 or 1
                    // leaves the item disabled. Any exception while the control is queried is
                    // treated as disabled.
                    return IsParentEnabled && currentScanViewControl != null && currentScanViewControl.axScanViewer1.ZoomHistoryLength > 1;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                RaisePropertyChanged("IsZoomBackEnabled");
            }
        }

        public bool IsLockMassRangeEnabled
        {
            get
            {
                // When a ScanViewManager exists, the lock item follows the visibility of the
                // active project's own scan viewer pane; without a manager it follows the single
                // RawScanViewer pane.
                if (parentWindow.ScanViewManager != null)
                {
                    if (parentWindow.ActiveProjectManager != null && parentWindow.ScanViewManager.DoesProjectManagerHaveScanViewer(parentWindow.ActiveProjectManager))
                    {
                        parentWindow.ScanViewManager.GetScanViewer(parentWindow.ActiveProjectManager, out ScanViewerPane pane);
                        if (pane != null)
                        {
                            return pane.LayoutPanel.Visibility == Visibility.Visible && IsParentEnabled;
                        }
                    }

                    // No active manager, no viewer registered for it, or a null pane all give
                    // false.
                    return false;
                }

                return parentWindow.RawScanViewer.LayoutPanel.Visibility == Visibility.Visible && IsParentEnabled;
            }
        }

        /// <summary>
        /// To enable the Save As menu, there must be at least one active peak list
        /// </summary>
        public bool IsSavePeakListAsEnabled
        {
            get
            {
                // HasPeakLists is read live; this name is re-raised on ActiveProjectManager
                // changes and on the active document's PeakLists notification.
                if (parentWindow.ActiveProjectManager != null && parentWindow.ActiveProjectManager.HasPeakLists)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Is the status bar showing?
        /// </summary>
        public bool IsShowStatusBar
        {
            get
            {
                if (parentWindow != null)
                {
                    // Preferences come from the active project when it is open, otherwise from the
                    // application defaults; every toolbar and status-bar property below uses the
                    // same rule, so a toggle is stored in the project's DistillerData while a
                    // project is open.
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;
                    return globalDD.GlobalPrefs.StatusBar;
                }

                // With no host, the status bar reads as hidden.
                return false;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    // Writes and notifies only on a real change; the notification reaches
                    // menuHelper_PropertyChanged, which applies the new visibility to the status
                    // bar.
                    if (globalDD != null && globalDD.GlobalPrefs.StatusBar != value)
                    {
                        globalDD.GlobalPrefs.StatusBar = value;
                        RaisePropertyChanged("IsShowStatusBar");
                    }
                }
            }
        }

        /// <summary>
        /// Are we using large toolbar icons
        /// </summary>
        public bool IsLargeToolbarIcons
        {
            get
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;
                    // Large or small icons are stored as one boolean in the same global
                    // preferences as the bars.
                    return globalDD.GlobalPrefs.LargeIcons;
                }

                return false;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    if (globalDD != null && globalDD.GlobalPrefs.LargeIcons != value)
                    {
                        globalDD.GlobalPrefs.LargeIcons = value;
                        // This name makes menuHelper_PropertyChanged switch the toolbar glyph size
                        // between large and small.
                        RaisePropertyChanged("IsLargeToolbarIcons");
                    }
                }
            }
        }

        /// <summary>
        /// Is the standard toolbar showing?
        /// </summary>
        public bool IsShowStandardToolbar
        {
            get
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;
                    return globalDD.GlobalPrefs.ToolBar;
                }

                // With no host, the toolbars read as shown, while the status bar and large icons
                // read as false.
                return true;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    if (globalDD != null && globalDD.GlobalPrefs.ToolBar != value)
                    {
                        // Raising this makes menuHelper_PropertyChanged copy the value to the
                        // toolbar's Visible; the toolbar's VisibleChanged then writes the same
                        // value back here, and this equality check ends that round trip.
                        globalDD.GlobalPrefs.ToolBar = value;
                        RaisePropertyChanged("IsShowStandardToolbar");
                    }
                }
            }
        }

        /// <summary>
        /// Is the scan toolbar showing?
        /// </summary>
        public bool IsShowScanToolbar
        {
            get
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;
                    return globalDD.GlobalPrefs.SpectrumBar;
                }

                return true;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    if (globalDD != null && globalDD.GlobalPrefs.SpectrumBar != value)
                    {
                        globalDD.GlobalPrefs.SpectrumBar = value;
                        // Same round trip as the standard toolbar, through the scan toolbar's
                        // VisibleChanged handler.
                        RaisePropertyChanged("IsShowScanToolbar");
                    }
                }
            }
        }

        /// <summary>
        /// Is the peaklist/peakview toolbar showing?
        /// </summary>
        public bool IsShowPeakviewToolbar
        {
            get
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;
                    return globalDD.GlobalPrefs.PeaklistBar;
                }

                return true;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    if (globalDD != null && globalDD.GlobalPrefs.PeaklistBar != value)
                    {
                        globalDD.GlobalPrefs.PeaklistBar = value;
                        // Same round trip again, for the peak view toolbar.
                        RaisePropertyChanged("IsShowPeakviewToolbar");
                    }
                }
            }
        }

        /// <summary>
        /// Is auto arrange checked
        /// </summary>
        public bool IsAutoArrangeChecked
        {
            get
            {
                if (parentWindow != null)
                {
                    // Same project-or-defaults rule as the toolbar properties, written as two
                    // branches; it reads GeneralPrefs instead of GlobalPrefs.
                    if (parentWindow.ActiveProjectDocument == null || parentWindow.ActiveProjectDocument.IsClosed)
                    {
                        return parentWindow.DefaultPreferences.GeneralPrefs.AutoArrange;
                    }

                    return parentWindow.ActiveProjectManager.DistillerData.GeneralPrefs.AutoArrange;
                }

                return false;
            }
            set
            {
                if (parentWindow != null)
                {
                    DistillerData2 globalDD = (parentWindow.ActiveProjectDocument != null && !parentWindow.ActiveProjectDocument.IsClosed) ? parentWindow.ActiveProjectManager.DistillerData : parentWindow.DefaultPreferences;

                    if (globalDD != null && globalDD.GeneralPrefs.AutoArrange != value)
                    {
                        globalDD.GeneralPrefs.AutoArrange = value;
                        // If the main window is suppressing its arrange event, changing auto
                        // arrange clears that suppression flag.
                        if (PurifierGUISettings.PurifierApplication is PurifierMainWindow && (PurifierGUISettings.PurifierApplication as PurifierMainWindow).SuppressArrangeMDIWindowsEvent)
                        {
                            (PurifierGUISettings.PurifierApplication as PurifierMainWindow).SuppressArrangeMDIWindowsEvent = false;
                        }

                        RaisePropertyChanged("IsAutoArrangeChecked");
                    }
                }
            }
        }

        /// <summary>
        /// Is auto arrange enabled
        /// </summary>
        public bool IsAutoArrangeEnabled
        {
            get
            {
                // Auto arrange can be toggled only with an active project manager, even though its
                // checked state falls back to the defaults.
                return parentWindow != null && parentWindow.ActiveProjectManager != null;
            }
        }

        #endregion

        #endregion

        #region PublicMethods

        /// <summary>
        /// Needs PurifierGUISettings.PurifierApplication to be set, with its MDI group, dock layout
        /// manager and three toolbars already created, since every subscription here dereferences
        /// them. The Items cast expects the MDI group to expose an ObservableCollection of layout
        /// items.
        /// </summary>
        public MenuHelper()
        {
            //Add event handlers to aspects of main interface which concern menu items
            parentWindow.PropertyChanged += parentWindow_PropertyChanged;

            //MDI Items
            (parentWindow.MdiGroup.Items as ObservableCollection<BaseLayoutItem>).CollectionChanged += mdiItems_CollectionChanged;
            // The Windows menu is rebuilt on MDI collection changes, on activation and on
            // visibility changes, so both its list and its checked entry stay current.
            LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiGroup).MDIItemActivated += menuHelper_MDIItemActivated;
            LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiGroup).ItemIsVisibleChanged += menuHelper_ItemIsVisibleChanged;

            // Self-subscription, so that preference properties raised by this class are applied to
            // the real toolbars, icons and status bar.
            this.PropertyChanged += menuHelper_PropertyChanged;

            // Toolbar visibility changed directly on a toolbar is written back into the stored
            // preferences through these three handlers.
            parentWindow.StandardToolBar.VisibleChanged += dxStandardToolBar__VisibleChanged;
            parentWindow.ScanToolBar.VisibleChanged += dxScanToolBar__VisibleChanged;
            parentWindow.PeakviewToolbar.VisibleChanged += dxPeakviewToolbar__VisibleChanged;
        }


        /// <summary>
        /// Fills a New Project menu with one submenu per vendor value, then one button per data
        /// source format, placed in its vendor's submenu or directly on the menu when the vendor
        /// has no submenu. Each button carries a (multiselect, sender) tuple as CommandParameter,
        /// which doOpenNewProjectDialog reads back to decide where the chosen files go. Items are
        /// only added and never cleared, so each call appends a full set to the holder.
        /// </summary>
        internal void SetupNewProjectDXMenu(ILinksHolder dxNewProjectMenu, object sender, bool multiselect = false)
        {
            // Only a BarSubItem gets small and large glyphs; any other link holder receives the
            // items without a glyph.
            if (dxNewProjectMenu is BarSubItem)
            {
                (dxNewProjectMenu as BarSubItem).Glyph = parentWindow.Standard16Images.GetWpfImage((short)Standard16ImageIndexs.NewDocument, magenta).Source;
                (dxNewProjectMenu as BarSubItem).LargeGlyph = parentWindow.Standard24Images.GetWpfImage((short)Standard24ImageIndexs.NewDocument, magenta).Source;
            }

            // One tuple instance is shared by every button created in this call.
            System.Tuple<bool, object> tuple = new System.Tuple<bool, object>(multiselect, sender);

            // Passed as the colour argument when each format's tree glyph is fetched, instead of
            // the magenta used for the menu's own glyphs.
            Color matrixWhite = Color.FromKnownColor(KnownColor.White);

            // Maps each vendor to its submenu so that the format loop below can place each button.
            Dictionary<Vendor_e, BarSubItem> subMenus = new Dictionary<Vendor_e, BarSubItem>();
            //add vendors menu items
            foreach (Vendor_e vendor in (Vendor_e[])typeof(Vendor_e).GetEnumValues())
            {
                if (vendor == Vendor_e.None)
                    continue;

                BarSubItem subItem = new BarSubItem();
                // A vendor value with no case here still gets a submenu added, with no content or
                // name set.
                switch (vendor)
                {
                    case Vendor_e.Agilent:
                        subItem.Content = Purifier.IDM_NEWP_AGILENT;
                        subItem.Name = "dxNewAgilent_";
                        break;
                    case Vendor_e.Bruker:
                        subItem.Content = Purifier.IDM_NEWP_BRUKER;
                        subItem.Name = "dxNewBruker_";
                        break;
                    case Vendor_e.Sciex:
                        subItem.Content = Purifier.IDM_NEWP_SCIEX;
                        subItem.Name = "dxNewSciex_";
                        break;
                    case Vendor_e.Shimadzu:
                        subItem.Content = Purifier.IDM_NEWP_SHIMADZU;
                        subItem.Name = "dxNewShimadze_";
                        break;
                    case Vendor_e.Thermo:
                        subItem.Content = Purifier.IDM_NEWP_THERMO;
                        subItem.Name = "dxNewThermo_";
                        break;
                    case Vendor_e.Waters:
                        subItem.Content = Purifier.IDM_NEWP_WATERS;
                        subItem.Name = "dxNewWaters_";
                        break;
                }

                // Submenus are added in enum order, before any format buttons, so all vendor
                // submenus come first on the menu.
                subMenus[vendor] = subItem;
                dxNewProjectMenu.Items.Add(subItem);
            }

            //Find file sources and add them to menu
            foreach (mdroDataSourceFormat_e format in (mdroDataSourceFormat_e[])Enum.GetValues(typeof(mdroDataSourceFormat_e)))
            {
                //create dx menu items
                BarButtonItem dxItem = new BarButtonItem()
                {
                    Content = format.GetDataFormatNewProjectMenuText(),
                    CommandParameter = tuple,
                    Glyph = tree16Images.GetWpfImage(format.GetTree16IconIndex(), matrixWhite).Source
                };

                // The lambda captures this iteration's format, so each button opens the dialog for
                // its own format; the clicked button is passed on as sender so that its tuple can
                // be read back.
                dxItem.ItemClick += (s, e) =>
                {
                    doOpenNewProjectDialog(format, s);
                };

                // IsEnabled is bound to a property of the host window whose name each format
                // supplies, so the window decides when each format can be chosen.
                dxItem.SetBinding(BarButtonItem.IsEnabledProperty, new System.Windows.Data.Binding(format.GetDataFormatNewProjectBindingProperty())
                {
                    Source = this.parentWindow,                   
                });

                // Formats whose vendor has no submenu, such as None, go straight onto the
                // top-level menu.
                if (subMenus.ContainsKey(format.GetFormatVendor()))
                {
                    subMenus[format.GetFormatVendor()].Items.Add(dxItem);
                }
                else
                {
                    dxNewProjectMenu.Items.Add(dxItem);
                }
            }
        }

        /// <summary>
        /// Runs the open-datasource dialog for one format and hands the result to whoever built the
        /// menu. The application gets a new project holding one raw file definition, and the
        /// manage-multifile dialog gets the selected files added as sources. Viewer mode returns at
        /// once, and any exception is both logged and reported.
        /// </summary>
        private void doOpenNewProjectDialog(mdroDataSourceFormat_e format, object sender)
        {
            if (PurifierApiEnvironment.IsViewerMode)
            {
                return;
            }

            try
            {
                // sender is the clicked button; with no tuple parameter the source falls back to
                // the main window and multiselect to false.
                var parameterValue = getCommandParameterValue<System.Tuple<bool, object>>(sender);

                var sourceObject = parameterValue?.Item2 ?? parentWindow;
                var editMultiple = parameterValue?.Item1 ?? false;

                // Set only on OK, so cancelling the dialog skips the hand-off below.
                bool foundFileAndSampleIndex = false;

                //initialise to avoid compiler warnings
                string fileName = string.Empty;
                string[] filenames = null;

                int sampleIndex = 1;
                string selectedProcOpts = string.Empty;
                string settingsRovFile = string.Empty;

                // The dialog and its help hook are disposed when this block ends, before the
                // results are used, so every needed value is copied into locals inside the block.
                using (OpenDatasourceDlg dlg = new OpenDatasourceDlg(format, parentWindow.Settings, editMultiple, sourceObject is ManageMultiFileProjectDlg))
                using (new WinFormsHelpHelper(dlg, "Documents/Overview/Projects.htm"))
                {
                    if (sourceObject is ManageMultiFileProjectDlg)
                    {
                        dlg.EnableSelectProcessingOptions = false;
                    }

                    if (sourceObject is IPurifierGUIApplication)
                    {
                        // Shown modal to the application's main window; on OK the single file
                        // name, sample index, chosen processing options file and settings file are
                        // copied out.
                        if (dlg.ShowDialog((sourceObject as IPurifierGUIApplication).ApplicationMainWindow) == DialogResult.OK)
                        {

                            //Must wait a significant time as DataGridCell Lists take a while to update
                            System.Threading.Tasks.Task.Delay(200).Wait();

                            foundFileAndSampleIndex = true;
                            fileName = dlg.MSDialog.FileName;
                            sampleIndex = dlg.SelectedSampleIndex;
                            selectedProcOpts = dlg.SelectedProcessingFile;
                            settingsRovFile = dlg.SettingsRovFilePath;
                        }
                    }
                    else if (sourceObject is ManageMultiFileProjectDlg)
                    {
                        // Shown modal to the multifile dialog; this branch collects a possibly
                        // multiple set of file names and a sample index, but no options paths.
                        if (dlg.ShowDialog(sourceObject as ManageMultiFileProjectDlg) == DialogResult.OK)
                        {

                            //Must wait a significant time as DataGridCell Lists take a while to update
                            System.Threading.Tasks.Task.Delay(200).Wait();

                            foundFileAndSampleIndex = true;

                            if (format.IsFileFolder())
                            {
                                //When we have a file folder data source format, we need to select all the wiff files
                                //not just the wiff.scan file which is all the customer sees in the file browser
                                filenames = dlg.GetSelectedFiles();
                            }
                            else
                            {
                                filenames = dlg.FileDlgFileNames; 
                            }

                            sampleIndex = dlg.SelectedSampleIndex;
                        }
                    }
                    else
                    {
                        // An unrecognised source type is reported as a warning and the method
                        // returns before any hand-off.
                        parentWindow.DisplayWarningMessage("ERROR: Unrecognised source type " + sourceObject.GetType());
                        return;
                    }
                }

                if (foundFileAndSampleIndex)
                {
                    if (sourceObject is IPurifierGUIApplication)
                    {
                        // The definition carries the options path, the schema path, the settings
                        // file and one raw file definition, and AddNewProject creates the project
                        // from it.
                        NewProjectDefinition newProjectDefinition = new NewProjectDefinition();
                        newProjectDefinition.ProcessingOptionsPath = selectedProcOpts;
                        newProjectDefinition.XmlSchemaPath = parentWindow.XmlSchemaPath;
                        newProjectDefinition.RovFileForSettingsPath = settingsRovFile;
                        newProjectDefinition.Add(IProjectManagerFactory.CreateRawFileDefinition(format, fileName, sampleIndex));
                        (sourceObject as IPurifierGUIApplication).AddNewProject(newProjectDefinition);
                    }
                    else if (sourceObject is ManageMultiFileProjectDlg)
                    {
                        (sourceObject as ManageMultiFileProjectDlg).AddSourceFiles(filenames, format, sampleIndex);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged to the application log first, then converted to the purifier exception
                // type and reported through the GUI.
                parentWindow.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.Application, true);

                parentWindow.ReportException(e.ToPurifierException(), ms_loggingmonitor.Source_e.Gui);
            }

        }

        /// <summary>
        /// Copies the toolbar's actual visibility into the preference; the property's equality
        /// check stops the echo that comes back through menuHelper_PropertyChanged.
        /// </summary>
        private void dxPeakviewToolbar__VisibleChanged(object sender, BarVisibileChangedEventArgs e)
        {
            IsShowPeakviewToolbar = parentWindow.PeakviewToolbar.Visible;
        }

        private void dxScanToolBar__VisibleChanged(object sender, BarVisibileChangedEventArgs e)
        {
            IsShowScanToolbar = parentWindow.ScanToolBar.Visible;
        }

        private void dxStandardToolBar__VisibleChanged(object sender, BarVisibileChangedEventArgs e)
        {
            IsShowStandardToolbar = parentWindow.StandardToolBar.Visible;
        }

        /// <summary>
        /// Applies preference changes to the window: glyph size, status bar visibility and the
        /// three toolbars; any other property name is ignored.
        /// </summary>
        private void menuHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsLargeToolbarIcons"))
            {
                parentWindow.MenuAndToolbarManager.ToolbarGlyphSize = (IsLargeToolbarIcons) ? GlyphSize.Large : GlyphSize.Small;
            }
            else if (e.PropertyName.Equals("IsShowStatusBar"))
            {
                parentWindow.StatusBar.Visibility = (IsShowStatusBar) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (e.PropertyName.Equals("IsShowStandardToolbar"))
            {
                parentWindow.StandardToolBar.Visible = IsShowStandardToolbar;
            }
            else if (e.PropertyName.Equals("IsShowScanToolbar"))
            {
                parentWindow.ScanToolBar.Visible = IsShowScanToolbar;
            }
            else if (e.PropertyName.Equals("IsShowPeakviewToolbar"))
            {
                parentWindow.PeakviewToolbar.Visible = IsShowPeakviewToolbar;
            }
        }

        /// <summary>
        /// When the active project manager changes, every property that reads the active project's
        /// preferences or state is re-raised, since each one may now read a different
        /// DistillerData.
        /// </summary>
        private void parentWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActiveProjectManager"))
            {
                RaisePropertyChanged("PreferencesMenuHeader");
                RaisePropertyChanged("IsAutoArrangeChecked");
                RaisePropertyChanged("IsAutoArrangeEnabled");
                RaisePropertyChanged("IsLargeToolbarIcons");
                RaisePropertyChanged("IsShowStatusBar");
                RaisePropertyChanged("IsShowStandardToolbar");
                RaisePropertyChanged("IsShowScanToolbar");
                RaisePropertyChanged("IsShowPeakviewToolbar");
                RaisePropertyChanged("IsSavePeakListAsEnabled");
                RaisePropertyChanged("IsQuantitationTableFormatEnabled");
                RaisePropertyChanged("IsQuantTableIndented");
                RaisePropertyChanged("IsQuantTableLinked");

                if (parentWindow.ActiveProjectManager != null)
                {
                    // Removing before adding keeps a single subscription when the same document
                    // becomes active again; this expects ActiveProjectDocument to be set whenever
                    // ActiveProjectManager is.
                    parentWindow.ActiveProjectDocument.PropertyChanged -= activeProjectDocument_PropertyChanged;
                    parentWindow.ActiveProjectDocument.PropertyChanged += activeProjectDocument_PropertyChanged;
                }
            }
        }

        private void activeProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in the document's peak lists can make the Save As item available or
            // unavailable.
            if (e.PropertyName.Equals("PeakLists"))
            {
                RaisePropertyChanged("IsSavePeakListAsEnabled");
            }
        }

        /// <summary>
        /// Any other node type, or no node at all, clears the selection flag.
        /// </summary>
        internal void peakListsTree_TreeNodeSelection(object sender, NodeEventArgs args)
        {
            if (args.SourceNode != null && args.SourceNode is PeakListTreePeakListNode)
            {
                isPeakListSelected = true;
            }
            else
            {
                isPeakListSelected = false;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises with the given name; callers pass names as string literals, so renaming a
        /// property requires every matching string to be changed as well.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }


        #endregion

        #region InternalMethods

        /// <summary>
        /// Filters to the IsEnabled property and feeds IsParentEnabled, which fans out to every
        /// enablement that depends on the window being enabled.
        /// </summary>
        internal void mainWindow_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == UIElement.IsEnabledProperty)
            {
                IsParentEnabled = (sender as Window).IsEnabled;
            }
        }

        internal void mainWindow_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // ActiveProjectManager is matched ignoring case, while the other names in this handler
            // are matched exactly.
            if (e.PropertyName.EqualsIgnoreCase("ActiveProjectManager") && sender is IPurifierGUIApplication)
            {
                if ((sender as IPurifierGUIApplication).ActiveProjectManager != null && !(sender as IPurifierGUIApplication).ActiveProjectDocument.IsClosed)
                {
                    // With an open active project, peak-list availability, multifile state, find
                    // and profile data are all recomputed from it.
                    isPeakListCollectionAvailable = (sender as IPurifierGUIApplication).ActiveProjectManager.HasPeakLists;

                    if ((sender as IPurifierGUIApplication).ActiveProjectManager.IsIndependentMultifile)
                    {
                        isIndiMultifileProject = true;
                        // For independent multifile projects the document's active sub-project
                        // decides availability, but only for an index from 1 to count minus 1.
                        // Example: with 3 projects, index 2 uses GetProject(2).HasPeaklists, while
                        // index 0 keeps the manager-level HasPeakLists.
                        int currentIndex = (sender as IPurifierGUIApplication).ActiveProjectDocument.ActiveProjectIndex;
                        if (currentIndex > 0 && currentIndex < (sender as IPurifierGUIApplication).ActiveProjectManager.GetNumberOfProjects())
                        {
                            isPeakListCollectionAvailable = (sender as IPurifierGUIApplication).ActiveProjectManager.GetProject(currentIndex).HasPeaklists;
                        }
                    }
                    else
                    {
                        isIndiMultifileProject = false;
                    }

                    isParentActiveProject = true;
                    // The find flag is switched on for every open project; IsFindEnabled's getter
                    // still applies the tree and peak-list conditions.
                    IsFindEnabled = true;
                    if ((sender as IPurifierGUIApplication).ActiveProjectDocument.LastSelectedTreeNode != null)
                    {
                        isProfileDataAvailable = (sender as IPurifierGUIApplication).ActiveProjectDocument.LastSelectedTreeNode.MayHaveProfileData();
                    }
                    else
                    {
                        isProfileDataAvailable = false;
                    }
                }
                else
                {
                    // No active project, or a closed one, clears every project-derived flag.
                    isPeakListCollectionAvailable = false;
                    isParentActiveProject = false;
                    IsFindEnabled = false;
                    isProfileDataAvailable = false;
                }
            }
            else if (e.PropertyName.Equals("ActiveTree") && sender is IPurifierGUIApplication)
            {
                if ((sender as IPurifierGUIApplication).ActiveTree != null)
                {
                    // A null ActiveTree leaves activeTree_ as it was and turns only the find flag
                    // off.
                    activeTree_ = (sender as IPurifierGUIApplication).ActiveTree;
                    IsFindEnabled = true;
                }
                else
                {
                    IsFindEnabled = false;
                }
            }
            else if (e.PropertyName.Equals("ActiveMDIItem") && sender is IPurifierGUIApplication)
            {
                IPurifierGUIApplication app = sender as IPurifierGUIApplication;
                if (app.ActiveMDIItem == null)
                {
                    IsHomeSpectrumEnabled = false;
                    currentScanViewControl = null;
                }
                else
                {
                    // TryGetScanViewAxControl decides both the home-spectrum item and which
                    // control the scan view properties read; a pane without a scan view turns both
                    // off.
                    IsHomeSpectrumEnabled = (app.ActiveMDIItem.TryGetScanViewAxControl(out ScanViewAx.ScanViewAxControl svc));
                    // Reads the backing field just stored, not the masked property, so a disabled
                    // window does not drop the control reference.
                    if (homeSpectrumEnabled_)
                    {
                        currentScanViewControl = svc;
                    }
                    else
                    {
                        currentScanViewControl = null;
                    }
                }
            }
            else if (e.PropertyName.Equals("CloseAll") && sender is IPurifierGUIApplication)
            {
                // CloseAll clears the project flags only when no document remains active
                // afterwards.
                if ((sender as IPurifierGUIApplication).ActiveProjectDocument == null)
                {
                    isPeakListCollectionAvailable = false;
                    isParentActiveProject = false;
                    IsFindEnabled = false;
                    isProfileDataAvailable = false;
                }
            }
        }

        /// <summary>
        /// After peak detection, availability and multifile state come from the manager that
        /// finished, which need not be the active one.
        /// </summary>
        internal void Purifier_PeakDetectionFinished(object sender, PeakDetectionCompletedEventArgs args)
        {
            isPeakListCollectionAvailable = args.Manager.HasPeakLists;

            if (args.Manager.IsIndependentMultifile)
            {
                isIndiMultifileProject = true;
            }
            else
            {
                isIndiMultifileProject = false;
            }
        }

        /// <summary>
        /// The project document raises LastSelectedTreeNode, AutoArrange, ToolBar and IsClosed. For
        /// any other sender only DrawMethod and AutoArrange are acted on, and there AutoArrange
        /// re-raises the auto-range-Y check rather than the window arrange items.
        /// </summary>
        internal void ActiveProjectDocument__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is GUIProjectDocument)
            {
                if (e.PropertyName.Equals("LastSelectedTreeNode"))
                {

                    IPurifierTreeNode node = (sender as GUIProjectDocument).LastSelectedTreeNode;
                    // No selected node means no profile data to export.
                    isProfileDataAvailable = (node != null) ? node.MayHaveProfileData() : false;
                }
                else if (e.PropertyName.Equals("AutoArrange"))
                {
                    RaisePropertyChanged("IsAutoArrangeChecked");
                    RaisePropertyChanged("IsAutoArrangeEnabled");
                }
                else if (e.PropertyName.Equals("ToolBar"))
                {
                    // A ToolBar change from the document re-raises the icon size, which
                    // menuHelper_PropertyChanged then applies.
                    RaisePropertyChanged("IsLargeToolbarIcons");
                }
                else if (e.PropertyName.Equals("IsClosed"))
                {
                    // Closing the document clears project and profile flags; reopening it restores
                    // only the project flag.
                    if ((sender as GUIProjectDocument).IsClosed)
                    {
                        isProfileDataAvailable = false;
                        isParentActiveProject = false;
                    }
                    else
                    {
                        isParentActiveProject = true;
                    }
                }
            }
            else
            {
                if (e.PropertyName.Equals("DrawMethod"))
                {
                    RaisePropertyChanged("IsDrawAsSolidChecked");
                    RaisePropertyChanged("IsDrawAsLineChecked");
                }
                else if (e.PropertyName.Equals("AutoArrange"))
                {
                    RaisePropertyChanged("IsAutoRangeYChecked");
                }
            }
        }

        /// <summary>
        /// An event with no added cells means cells were only removed; the items are disabled only
        /// if the grid now has no selected cells at all. Otherwise the first added cell's row
        /// decides: a Peak row enables copy, and delete unless the peak is ignored; any other row
        /// disables both.
        /// </summary>
        internal void PeakListTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {            
            if (e.AddedCells == null || e.AddedCells.Count == 0)
            {
                if (sender is System.Windows.Controls.DataGrid && ((sender as System.Windows.Controls.DataGrid).SelectedCells == null || (sender as System.Windows.Controls.DataGrid).SelectedCells.Count == 0))
                {
                    //User has click away from peak table
                    IsDeletePeakMenuItemEnabled = false;
                    IsCopyPeakMenuItemEnabled = false;
                }
            }
            else
            {
                if (e.AddedCells[0].Item is Peak)
                {
                    if ((e.AddedCells[0].Item as Peak).ignore)
                    {
                        IsDeletePeakMenuItemEnabled = false;
                    }
                    else
                    {
                        IsDeletePeakMenuItemEnabled = true;
                    }
                    IsCopyPeakMenuItemEnabled = true;
                }
                else
                {
                    IsDeletePeakMenuItemEnabled = false;
                    IsCopyPeakMenuItemEnabled = false;
                }
            }
        }

        /// <summary>
        /// A hidden table disables delete, copy and new. A shown table always enables new, and
        /// enables copy and delete from its selected peak; with no selected peak, delete and copy
        /// keep their current state.
        /// </summary>
        internal void PeakListTable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is PeakListTable)
            {
                if (!(sender as PeakListTable).IsVisible)
                {
                    IsDeletePeakMenuItemEnabled = false;
                    IsCopyPeakMenuItemEnabled = false;
                    IsNewPeakMenuItemEnabled = false;
                }
                else
                {
                    Peak p = (sender as PeakListTable).SelectedPeak;

                    if (p != null)
                    {
                        if (!p.ignore)
                        {
                            IsDeletePeakMenuItemEnabled = true;
                        }
                        IsCopyPeakMenuItemEnabled = true;
                    }
                    IsNewPeakMenuItemEnabled = true;
                }
            }
        }

        internal void PeakListTable_PeakIgnoredChanged(object source, PeakIgnoredEvent evt)
        {
            // Only a change to the currently selected peak matters: ignoring it disables delete,
            // and un-ignoring it enables delete again.
            if (source is PeakListTable && evt.Source == (source as PeakListTable).SelectedPeak)
            {
                IsDeletePeakMenuItemEnabled = !evt.IsIgnored;
            }
        }

        /// <summary>
        /// Rebuilds the Windows menu list from scratch. Previous check items are unhooked and
        /// removed, then one item is added per open, visible MDI item, and the active item is
        /// checked.
        /// </summary>
        private void updateMDIWindowMenuItems()
        {
            if (mdiWindowDxMenuItems_ == null)
            {
                mdiWindowDxMenuItems_ = new List<BarCheckItem>();
            }

            //clear the list and remove the items
            foreach (BarCheckItem dxMenuItem in mdiWindowDxMenuItems_)
            {
                dxMenuItem.CheckedChanged -= mdiWindowMenu_CheckedChanged;
                parentWindow.MenuWindows.Items.Remove(dxMenuItem);
            }
            mdiWindowDxMenuItems_.Clear();

            //Add menu items for the open and visible layout items
            foreach (BaseLayoutItem item in parentWindow.MdiGroup.Items as ObservableCollection<BaseLayoutItem>)
            {
                if (!item.IsClosed && item.IsVisible)
                {
                    // Content is set to the layout item's Caption object itself, which
                    // mdiWindowMenu_CheckedChanged later matches against.
                    BarCheckItem dxBarCheckItem = new BarCheckItem()
                    {
                        Content = item.Caption,                        
                        IsChecked = (item == LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiGroup).ActiveMDIItem) ? true : false
                    };

                    mdiWindowDxMenuItems_.Add(dxBarCheckItem);

                    dxBarCheckItem.CheckedChanged += mdiWindowMenu_CheckedChanged;
                    parentWindow.MenuWindows.Items.Add(dxBarCheckItem);
                }
            }
        }

        private void mdiItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.updateMDIWindowMenuItems();
        }

        private void menuHelper_MDIItemActivated(object sender, MDIItemActivatedEventArgs ea)
        {
            this.updateMDIWindowMenuItems();
        }

        internal void menuHelper_ItemIsVisibleChanged(object sender, ItemIsVisibleChangedEventArgs e)
        {
            updateMDIWindowMenuItems();
        }

        /// <summary>
        /// Activates the first open, visible MDI item whose caption matches the clicked menu item's
        /// content. Both values are typed object, so == compares references; this works because
        /// each item's Content was set from that Caption, and caption changes trigger a rebuild
        /// through ScanViewCaption_PropertyChanged.
        /// </summary>
        private void mdiWindowMenu_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarItem menuItem = e.Item;
            foreach (BaseLayoutItem item in (parentWindow.MdiGroup as LayoutGroup).Items as ObservableCollection<BaseLayoutItem>)
            {
                if (!item.IsClosed && item.IsVisible && item.Caption == menuItem.Content)
                {
                    LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiGroup).ActiveMDIItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// A caption change must rebuild the list so that menu contents and captions stay the same
        /// objects.
        /// </summary>
        internal void ScanViewCaption_PropertyChanged(object sender, EventArgs e)
        {
            updateMDIWindowMenuItems();
        }

        /// <summary>
        /// A peak list title change alters a window caption, so the Windows menu is rebuilt.
        /// </summary>
        internal void PeakListsTable_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            //change of peak list collection is caught by manager event handlers.  Change of other peaklist properties
            //need to be dealt with here
            if (e.PropertyName.Equals("PeakListTitle"))
            {
                updateMDIWindowMenuItems();
            }
        }

        /// <summary>
        /// Asks for a target file, prepares the manager's peak-list format options for the chosen
        /// format, and exports through the peak lists manager. A projectIndex of -1 means no
        /// specific sub-project, and peakListIndex selects the list. On failure the manager's
        /// errors are reported and then cleared; on success a saved message is shown.
        /// </summary>
        internal void DoSavePeakListCollection(mdroPeakListFormat_e format, IProjectManager manager, int projectIndex = -1, int peakListIndex = 0)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.HelpRequest += Help.HelpProvider.WinFormsHelp;
            dlg.ShowHelp = true;
            dlg.Filter = format.GetPeakListFormatFileFilter();

            //Find an initial file name

            if (manager.IsExistingProjectFile)
            {
                // The default name is the project file's base name plus the format's extension, in
                // the project's directory. Example: a file named sample.rov gives sample followed
                // by the format's default extension; a blank filename leaves the dialog without a
                // default name.
                string fileName = manager.Filename;
                if (!fileName.IsNullOrWhiteSpace())
                {
                    fileName = Path.GetFileNameWithoutExtension(fileName) + format.GetDefaultPeakListFormatExtension();
                    dlg.FileName = fileName;
                    dlg.InitialDirectory = manager.FileDirectoryPath;
                }
            }

            //Set up processing options for the peak list fragment ions
            ProcessingOptions procOpts = manager.GetProcessingOptions() as ProcessingOptions;

            // SetupPeakListFormatOptions runs before the dialog is shown, so the charge state
            // warning below sees the current settings.
            IPeakListFormatOptions dd = manager.DistillerData.PeakListFormatOptions;
            dd.SetupPeakListFormatOptions(manager.DistillerData, false);

            //Set up warning about peak lists with potentially multiple charge states
            if (procOpts != null)
            {
                // The warning uses the fragment ion mass type and further format options through
                // the same object cast to later option interfaces.
                procOpts.DisplayChargeStateWarning((dd as IPeakListFormatOptions2).FragmentIonsMassType, dd as IPeakListFormatOptions7, manager.MascotServer);
            }

            using (new WinFormsHelpHelper(dlg, "Documents/Reference/Toolbars.htm"))
            {
                // Proceeds only on OK with a non-blank file name; cancelling leaves the options
                // object's Format unchanged.
                if (dlg.BusyShowDialog(null) == DialogResult.OK && !dlg.FileName.IsNullOrWhiteSpace())
                {
                    //Potentially need to load the source for summed spectrum options
                    if (manager.IsIndependentMultifile && projectIndex > -1)
                    {
                        // An independent multifile sub-project has its first source loaded before
                        // export; First() expects the sub-project to have at least one source.
                        IProject indi = manager.Projects[projectIndex];
                        if (!indi.Sources.First().IsLoaded)
                        {
                            indi.Sources.First().IsLoaded = true;
                        }
                    }

                    //Get the document and prepare an export over in the peak list manager using the special options setup above
                    dd.Format = format;
                    GUIProjectDocument doc = parentWindow.GetProjectDocument(manager);
                    // The options object's Format is set to the chosen format just before the
                    // export, which runs against the document that belongs to this manager.
                    bool success = parentWindow.PeakListsManager.DoExportPeakLists(doc, dlg.FileName, dd as PeakListFormatOptions, projectIndex, peakListIndex);

                    //Now report if there's a failure
                    if (!success)
                    {
                        parentWindow.ReportError(manager, false);
                        // Errors are cleared after being reported, so they do not appear again in
                        // a later report for the same manager.
                        manager.clearAllErrors();
                        return;
                    }
                    else
                    {
                        GUIUtils.DisplayMessage(string.Format(Purifier.TXT_PEAKLIST_FILE_SAVED, Purifier.TXT_FILE, dlg.FileName), true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the button's CommandParameter when it is of type T, else default(T), which is
        /// null for the tuple used here; doOpenNewProjectDialog therefore reads it with ?. and ??.
        /// </summary>
        private static T getCommandParameterValue<T>(object sender)
        {
            if (sender is BarButtonItem && 
                (sender as BarButtonItem).CommandParameter != null &&
                (sender as BarButtonItem).CommandParameter is T)
            {
                return (T)(sender as BarButtonItem).CommandParameter;
            }

            return default(T);
        }

        #endregion

    }
}

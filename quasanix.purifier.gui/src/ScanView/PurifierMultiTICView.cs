/*
 * Displays TIC chromatograms for a project's sources. Depending on `displayIndex_` and on whether
 * the document has XICs, it shows one pane per source or a single source pane. `displayedSources_`
 * lists the project's sources in order and doubles as a rebuild flag: setting it to null makes the
 * next `doCreateView` delete and recreate the panes. When only a different source is needed,
 * `CreateView` and `FindScan` instead call `switchPaneZeroSource`, which replaces just the trace
 * in pane 0. Property changes from `TicOptions` either force a full `RefreshView` or are replayed
 * on every pane, and `ClearProjectDocument` must run before the document goes away so the change
 * handler is detached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ww = System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Properties;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.xic;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using Scan = quasanix.purifier_api.Scan;
using PurifierApiExtensionMethods;
using RoverLibLib;
using Features = ScanViewLib.Features;
using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;
using Level_e = quasanix.msparser.ms_loggingmonitor.Level_e;

namespace quasanix.purifier.gui.ScanView
{
    /// <summary>
    /// Extends the single TIC view so that panes, preferences and scan lookups cover several
    /// sources of the same project manager.
    /// </summary>
    public class PurifierMultiTICView : PurifierTICView
    {
        /// <summary>
        /// The project's sources in project order, or null when the panes must be rebuilt; every
        /// source is added even when it gets no pane, so indexes match the project's source order.
        /// </summary>
        private List<ISource> displayedSources_;
        /// <summary>
        /// Index into displayedSources_ of the one source to show, or -1 to show one pane per
        /// source (or one pane when XICs exist).
        /// </summary>
        private int displayIndex_;

        /// <summary>
        /// Backs ProjectDocument; set to null by ClearProjectDocument after its handler is removed.
        /// </summary>
        private GUIProjectDocument document_;
        internal override GUIProjectDocument ProjectDocument => document_;

        /// <summary>
        /// This assumes that DisplayedSources is not null i.e. must set CreateView at least once first!! 
        /// Should override the base.DisplayTicIndex setting more elegantly
        ///</summary>
        public int DisplayTICIndex
        {
            get => displayIndex_;
            set
            {
                // Setting the same value again does nothing, so no view is rebuilt.
                if (displayIndex_ != value)
                { 
                    displayIndex_ = value;
                    // Going back to -1 rebuilds all source panes only without XICs; with XICs the
                    // single source pane stays as it is.
                    if (displayIndex_ == -1)
                    {
                        if (!ProjectDocument.HasXICs)
                        {
                            displayedSources_ = null;
                            CreateView(CurrentSource, true);
                        }
                    }
                    else
                    {
                        // Throws if displayedSources_ is null or the value is out of range, hence
                        // the requirement that CreateView has run first.
                        ISource selectedSource = displayedSources_[displayIndex_];
                        if (ProjectDocument.HasXICs)
                            switchPaneZeroSource(selectedSource, ScanViewerTic.ActivePane);
                        else
                        {
                            displayedSources_ = null;
                            CreateView(selectedSource, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches to the document's PropertyChanged so TIC option changes reach this view, and
        /// starts in all-sources mode.
        /// </summary>
        public PurifierMultiTICView(GUIProjectDocument document)
        {
            document_ = document;
            ProjectManager = document.ProjectManager;

            // Just in case...
            ProjectDocument.PropertyChanged -= ProjectDocument_PropertyChanged;
            ProjectDocument.PropertyChanged += ProjectDocument_PropertyChanged;

            displayIndex_ = -1;
        }

        /// <summary>
        /// Rebuilds the panes from scratch while keeping the visible region, then refreshes XIC
        /// positions.
        /// </summary>
        internal override void RefreshView()
        {
            if (ProjectDocument != null)
            {
                // A closing or closed document is not redrawn.
                if (ProjectDocument.IsClosed || ProjectDocument.IsClosing)
                    return;
            }

            double rangeStart;
            double rangeEnd;

            // The region is read before the rebuild so it can be restored afterwards; an equal
            // start and end means there is nothing to restore.
            ScanViewerTic.GetViewRegion(out rangeStart, out rangeEnd);

            if (ShowTIC)
            {
                // With no current source, the first source of project 1 is shown; First throws if
                // that project has no sources.
                ISource sourceToView = CurrentSource ?? ProjectManager.GetProject(1).Sources.First();
                // Clearing both fields makes doCreateView see a new source (so InitMultiXIC runs)
                // and rebuild every pane.
                currentSource_ = null;
                displayedSources_ = null;
                CreateView(sourceToView, false);

            }
            else
            {
                // With the TIC hidden, all panes are removed and the pane count reset so
                // ApplyPrefs and the option loops touch none.
                numpanes_ = 0;
                ScanViewerTic.DeleteAllPanes();
            }

            // refresh the combined xic position data
            if (ProjectDocument.HasXICs)
            {
                // Runs after the panes are rebuilt so the XIC position data matches the new
                // layout.
                ProjectDocument.XICManager.RefreshXICs();
            }

            if (rangeStart != rangeEnd)
            {
                setViewRegion(rangeStart, rangeEnd);
            }

            // Forces a recalculation as well as a repaint, since traces and ranges may have
            // changed.
            ScanViewerTic.SetRecalc(true);
            ScanViewerTic.RequestRefresh();


        }

        /// <summary>
        /// Shows a source, reusing the existing panes when possible, under a wait cursor.
        /// </summary>
        public override void CreateView(ISource source, bool keepRange, bool keepPanes = false)
        {
            using (WaitCursor wc = new WaitCursor())
            {
                // Fast path: with XICs only pane 0 shows a source, so a source that is already
                // listed but not current only needs its trace swapped.
                if (ProjectDocument.HasXICs && displayedSources_ != null && displayedSources_.Contains(source) && currentSource_ != source)
                {
                    // Doesn't need a new view necessarily, just swap panel 0  scans
                    switchPaneZeroSource(source, ScanViewerTic.ActivePane);
                    // The field is set directly rather than through DisplayTICIndex, so the
                    // setter's own view change is not triggered again.
                    if (displayIndex_ != -1)
                        displayIndex_ = displayedSources_.IndexOf(source);
                    return;
                }

                // a full view refresh...xic data will be lost if not specifically rebuilding etc.
                doCreateView(source, keepRange, keepPanes);
                ScanViewerTic.RequestRefresh();
            }
        }

        /// <summary>
        /// Builds or reuses the TIC panes for source, sets view features and the active pane, and
        /// applies preferences.
        /// </summary>
        protected override void doCreateView(ISource source, bool keepRange, bool keepPanes = false)
        {
            // A source from another project manager is rejected with an exception before any state
            // changes.
            if (ProjectManager != source.Project.ProjectManager)
            {
                throw ErrorCodes_e.ERR_PROJECT_INVALID.GenerateException(source.Project.ProjectManager.Title);
            }

            // In single-source mode the panes are always rebuilt, because the source to show may
            // differ.
            if (displayIndex_ > -1)
            {
                // We're forcing view of only this one.
                if (displayedSources_ != null)
                    displayedSources_ = null;
            }

            // Panes are rebuilt only when the source list was cleared, by RefreshView, the option
            // handler, DisplayTICIndex or the line above.
            bool createNewPanes = displayedSources_ == null;

            // An empty layout, or one holding a Grid, gets the TIC host; other content is left in
            // place.
            if (LayoutPanel.Content == null || LayoutPanel.Content is System.Windows.Controls.Grid)
                LayoutPanel.Content = TICHost;

            // Multi-XIC ranges are reset only when the source actually changes.
            if (currentSource_ != source)
                ticRanges.InitMultiXIC(source.MdroScanCollection);

            currentSource_ = source;
            source.Project.ProjectManager.clearAllErrors();
            double rangeStart;
            double rangeEnd;

            ScanViewerTic.GetViewRegion(out rangeStart, out rangeEnd);


            {
                if (createNewPanes)
                {
                    // The list is refilled below from the project's sources, in their order.
                    displayedSources_ = new List<ISource>();
                    // A failure to read the current peak list is reported and logged, and the
                    // panes are still built with whatever ranges ticRanges then holds.
                    try
                    {
                        ticRanges.Init(ProjectDocument .GetDynamicFieldValue<PeakList>(DynamicFieldNames.CURRENTPEAKLIST));
                    }
                    catch (PurifierApiInternalException ex)
                    {
                        ProjectDocument.Application.ReportException(ex, Source_e.SRC_GUI);
                        ProjectDocument.Application.LoggingMonitor.LogException(ex, Source_e.SRC_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                    // Ranges are converted once and shared by every pane created in the loop.
                    PurifierRanges ranges = ticRanges.GetRanges(new RGB(200, 200, 200));
                    RoverRanges rovRanges = (RoverRanges)ranges.ToRoverLib();
                    bool first = true;
                    IEnumerable<ISource> sources = source.Project.Sources;
                    // In single-source mode the index is recomputed as the source's position in
                    // the project; if the source is not found it keeps its old value.
                    if (displayIndex_ > -1)
                    {
                        int index = 0;
                        foreach (ISource src in sources)
                        {
                            if (src == source)
                            {
                                displayIndex_ = index;
                                break;
                            }
                            index++;
                        }
                    }

                    foreach (ISource src in sources)
                    {
                        // Panes are deleted on the first source only, so a project with no sources
                        // keeps its old panes.
                        if (first)
                        {
                            numpanes_ = 0;
                            ScanViewerTic.DeleteAllPanes();
                            first = false;
                        }

                        // Added before the skip checks so that position i in the list stays the
                        // project's i-th source.
                        displayedSources_.Add(src);

                        // Single-source mode gives a pane only to the requested source.
                        if (displayIndex_ > -1 && src != source)
                            continue;

                        // With XICs in all-sources mode only the requested source gets a TIC pane,
                        // leaving the other panes to XICs.
                        if (displayIndex_ == -1 && ProjectDocument.HasXICs && src != source)
                        {
                            // We're switching the source in the MPAV panel that should be showing an XIC
                            continue;
                        }

                        // New panes are appended, so the active pane becomes numpanes_ - 1;
                        // without XICs in all-sources mode pane i then shows displayedSources_[i],
                        // which UpdateSelectedPane relies on.
                        createPane(1);

                        numpanes_++;

                        ScanViewerTic.ActivePane = numpanes_ - 1;

                        TIC purifierTIC = null;
                        // In MDRONTA mode the TIC is built on a task and waited for; otherwise it
                        // is built on the calling thread.
                        Action createPurifierTIC = () =>
                        {
                            purifierTIC = TIC.CreateTIC(src, null, null);
                        };
                        // Has a networking dependency so use .NET 4.0 threads instead
                        if (PurifierApiEnvironment.IsMDRONTA == true)
                            Task.Factory.StartNew(createPurifierTIC).WaitForCompleted();
                        else
                            createPurifierTIC();

                        // An invalid project manager after building the TIC stops the build; the
                        // panes made so far stay, and features, range and preferences below are
                        // skipped.
                        if (!source.Project.ProjectManager.IsValid)
                        {
                            parentWindow_.ReportError(source.Project.ProjectManager); // Failure to load the source should be enough
                            return;
                        }
                        // Pane 0 built here gets the shared ranges, whereas switchPaneZeroSource
                        // passes none.
                        ScanViewerTic.SetTIC(purifierTIC.MdroTIC, src.MdroDataSource.Scans, rovRanges);
                        // Titles per pane are set only when several sources can be shown.
                        if (DisplayTICIndex == -1)
                            ScanViewerTic.SetPaneTitle(src.GetWindowTitle());
                    }
                }
            }

            // Plain and group zoom are turned on, spectrum zoom and the variable ticker off, for
            // every pane set.
            ScanViewerTic.set_EnableFeature(Features.ZoomFeature, true);
            ScanViewerTic.set_EnableFeature(Features.SpectrumZoomFeature, false);
            ScanViewerTic.set_EnableFeature(Features.VariableTickerFeature, false);
            ScanViewerTic.set_EnableFeature(Features.GroupZoomFeature, true);
            ScanViewerTic.OverLay = IsOverlayed;
            // This gives -1 if the source is not listed. In single-source mode, or with XICs, the
            // source's pane is pane 0.
            ScanViewerTic.ActivePane = (displayIndex_ > -1 || ProjectDocument.HasXICs) ? 0 : displayedSources_.IndexOf(source);

            // The saved region is restored only when asked and when both ends are positive, so an
            // empty or zero-start view keeps the new default.
            if (keepRange && rangeStart > 0.0 && rangeEnd > 0.0)
            {
                setViewRegion(rangeStart, rangeEnd);
            }

            if (LayoutPanel != null)
            {
                LayoutPanel.Caption = source.GetWindowTitle();
            }

            // A closed layout panel is reopened so the new view can be seen.
            if (LayoutPanel != null && LayoutPanel.IsClosed)
            {
                LayoutPanel.Closed = false;
            }

            if (LayoutPanel != null && LayoutPanel.Visibility == System.Windows.Visibility.Hidden)
            {
                 // Showing the hidden panel is deferred until the dispatcher is idle, then the
                 // scan viewer is refreshed.
                 PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke((Action)(() =>
                {
                    LayoutPanel.Visibility = Visibility.Visible;
                    ScanViewer.Refresh();
                }), DispatcherPriority.ContextIdle);
            }

            // Runs after the panes exist so every pane gets the preferences.
            ApplyPrefs();

            // Removing before adding keeps repeated CreateView calls from attaching the handler
            // more than once.
            ScanViewerTic.MouseCaptureChanged -= ScanViewerTic_MouseCaptureChanged;
            ScanViewerTic.MouseCaptureChanged += ScanViewerTic_MouseCaptureChanged;

            ScanViewerTic.RequestRefresh();
        }

        /// <summary>
        /// Finds the scan with id iD for a pane; on an XIC pane it also works out which source the
        /// XIC point came from and may swap pane 0 to it.
        /// </summary>
        public override Scan FindScan(int iD, int pane)
        {
            // Selecting the pane first lets UpdateSelectedPane map it to its source.
            if (ScanViewerTic.ActivePane != pane)
                ScanViewerTic.ActivePane = pane;

            ms_loggingmonitor.getDefaultMonitor().LogMessage($"Looking for scan {iD} in pane {pane}", Source_e.SRC_GUI,
                                                              Level_e.LEV_HIGHDETAIL, (int)ErrorCodes_e.ERR_NO_LOGGING);
            UpdateSelectedPane();

            // XIC panes are resolved here; source panes go straight to the base lookup.
            if (!isSourcePane(pane))
            {
                // find the relevant xic
                int cursorPos = ScanViewerTic.CursorPos;
                // A pane with no XIC falls through to the base lookup.
                XIC xic = ProjectDocument.XICManager.GetXICForPane(pane);
                if (xic != null)
                {
                    // GetPoint reads the retention time and scan id at the cursor; the search
                    // continues only if that scan id equals iD, so a cursor on another point falls
                    // back to the base lookup.
                    double rt, intensity;
                    int scanId, index;

                    // Sanity check that we are on the right xic pane
                    if (xic.GetPoint(cursorPos, out rt, out intensity, out index, out scanId))
                    {
                        if (scanId == iD)
                        {
                           
                            // The current source is the first candidate unless the quantitation
                            // match below names a file for this component.
                            ISource source = CurrentSource;
                            // Start by checking if we stil have a current source in the correct matching rawfile,
                            // For PQ, if source has a 'matching file' then set the currentSource to it - then we always expect to find a matching RT
                            if (xic.XICType == XIC.XICType_e.XIC_REPLICATE && !xic.ComponentName.IsNullOrWhiteSpace() &&
                                ProjectDocument.LoadedSearch.QuantitationResults != null && ProjectDocument.LoadedSearch.QuantitationResults.IsReplicate)
                            {
                                // For replicate quantitation, the component matching the XIC's
                                // name gives the file index whose data source is searched first.
                                MS1QuantMatch quantMatch = ProjectDocument.GetCurrentMS1QuantMatch();
                                if (quantMatch != null)
                                {
                                    for (int i = 0; i < quantMatch.ComponentsCount; i++)
                                    {
                                        if (quantMatch.GetComponent(i).HaveFileIndex &&
                                            quantMatch.GetComponent(i).Component.getComponent().Equals(xic.ComponentName))
                                        {
                                            // A component can map to several files, one per
                                            // fraction; the one whose fraction equals the XIC's
                                            // fraction is chosen.
                                            int[] files = quantMatch.GetComponent(i).ComponentFileIndexes;

                                            int? fileId = null;
                                            // With files of 1 and 4 and an XIC fraction equal to
                                            // file 4's fraction, fileId becomes 4; with no
                                            // fraction match fileId stays null and the current
                                            // source is kept.
                                            if (files.Length > 1)
                                            {
                                                // Are there multiple fractions as components, pick the fraction that we need
                                                for (int j = 0; j < files.Length && fileId == null; j++)
                                                {
                                                    int fraction = ProjectDocument .LoadedSearch.QuantitationMethod.getComponentByName(xic.ComponentName).getFileIndex(files[j]).getFraction();

                                                    if (fraction == xic.ComponentFraction)
                                                    {
                                                        fileId = files[j];
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A single file is used without checking its
                                                // fraction.
                                                fileId = quantMatch.GetComponent(i).ComponentFileIndexes[0];
                                            }

                                            if (fileId != null)
                                            {
                                                // A file index with no data source leaves the
                                                // candidate unchanged and the search moves to the
                                                // next component.
                                                ISource fileSource = ProjectDocument.ProjectManager.GetDataSource((int)fileId);
                                                if (fileSource != null)
                                                {
                                                    source = fileSource;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The id lookup gates the retention-time lookup, so a source without
                            // that id is skipped.
                            if (source != null &&
                               source.FindScanById(iD) != null)
                            {
                                // Scan ids can repeat across runs, so the XIC point's retention
                                // time in seconds is matched too.
                                Scan result = source.FindScanByIdAndRt(iD, rt, mdroUnits_e.mdroUnitsSeconds);
                                if (result != null)
                                    return result;

                                // Nope not in this source check if there is a shift...
                                if (xic.ShiftValue != null)
                                {
                                    // A shifted XIC is mapped back by subtracting the shift: a
                                    // point at 600 s with a shift of 12 is looked up at 588 s.
                                    result = source.FindScanByIdAndRt(iD, rt - (double)xic.ShiftValue, mdroUnits_e.mdroUnitsSeconds);
                                    if (result != null)
                                        return result;
                                }
                            }

                            // The other listed sources are tried in project order with the same
                            // id, time and shift checks.
                            if (displayedSources_ != null)
                            {
                                // Not in this source check the other displayed sources
                                foreach (ISource src in displayedSources_)
                                {
                                    if (src != source && src.FindScanById(iD) != null)
                                    {
                                        Scan result = src.FindScanByIdAndRt(iD, rt, mdroUnits_e.mdroUnitsSeconds);
                                        // On a hit in all-sources mode, pane 0 is switched to that
                                        // source so the TIC matches the XIC point.
                                        if (result != null)
                                        {
                                            // Set to that source of the matching file
                                            if (displayIndex_ == -1)
                                                switchPaneZeroSource(src, pane);
                                            return result;
                                        }

                                        // Nope not in this source check if there is a shift...
                                        if (xic.ShiftValue != null)
                                        {
                                            result = src.FindScanByIdAndRt(iD, rt - (double)xic.ShiftValue, mdroUnits_e.mdroUnitsSeconds);
                                            if (result != null)
                                            {
                                                if (displayIndex_ == -1)
                                                    switchPaneZeroSource(src, pane);
                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }
            // NB This may land you on the scan requested which is NOT the same as
            // the scan in the XIC plot.
            Scan scan = base.FindScan(iD, pane);
            // If the base lookup fails, each other listed source is tried, accepting a scan only
            // where it lines up with the cursor.
            if (scan == null)
            {
                // Add this patch of code since, because in some projects, the first panel of TICs has an empty data set?!
                // Exposes a problem that scans may not be found if the displayedSource_ array is not 
                // in the same order or same indexes as what is laid out in the panels...
                foreach (ISource src in displayedSources_)
                {
                    if (src == CurrentSource)
                        continue;
                    Scan s = src.FindScanById(iD);
                    if (s != null)
                    {
                        int cursorPos = ScanViewerTic.CursorPos;
                        // The source's scan at CursorPos + 1 must be the found scan: with the
                        // cursor at 10, collection index 11 must hold it.
                        if (src.MdroScanCollection[cursorPos + 1] == s.MdroScan)
                        {
                            // The matching source becomes current, and the caption and pane follow
                            // it.
                            currentSource_ = src;
                            UpdateSelectedPane();
                            return s;
                        }
                    }
                }
            }
            // Only a failed search is logged; a scan found in the loop above returns before this.
            if (scan == null)
            {
                ms_loggingmonitor.getDefaultMonitor().LogMessage($"Failed to find scan {iD} in pane {pane}", Source_e.SRC_GUI,
                                                      Level_e.LEV_HIGHDETAIL, (int)ErrorCodes_e.ERR_NO_LOGGING);
            }
            return scan;
        }

        // we no longer need the TIC view panel multiple times
        // now, we want to switch a source in a single TIC view panel, so the MQ view (or overview view) sees the correct data - for a selected xic
        private async void switchPaneZeroSource(ISource source, int pane, bool reselectCursorPosition = false)
        {
            // The cursor is read before the trace is replaced, for the optional restore below.
            int index = ScanViewerTic.CursorPos;
            using (new WaitCursor())
            {
                // Set before the new TIC is built so lookups during the swap already see the new
                // source.
                currentSource_ = source; // try this to 'force' the TIC view to the new source item
                // Hidden while the trace is swapped so the pane is not drawn half updated.
                ScanViewerTic.Hide();

                double rangeStart;
                double rangeEnd;

                // The visible region is saved so the new trace keeps the user's zoom.
                ScanViewerTic.GetViewRegion(out rangeStart, out rangeEnd);

                // The source trace always lives in pane 0, whatever pane the caller is on.
                ScanViewerTic.ActivePane = 0;
                ScanViewerTic.DeleteTrace(-1);

                // Being async void, in MDRONTA mode the caller resumes at the await and continues
                // before the new trace is set; otherwise all of it runs synchronously.
                TIC purifierTIC = null;
                Action createPurifierTIC = () =>
                {
                    purifierTIC = TIC.CreateTIC(source, null, null);
                };
                // Has a networking dependency so use .NET 4.0 threads instead
                if (PurifierApiEnvironment.IsMDRONTA == true)
                    await Task.Factory.StartNew(createPurifierTIC);
                else
                    createPurifierTIC();

                // The new trace uses the source's scan collection and gets no range markers.
                ScanViewerTic.SetTIC(purifierTIC.MdroTIC, source.MdroScanCollection, null);
                ScanViewerTic.SetPaneTitle(source.GetWindowTitle());

                // The region is reapplied only if one was saved and setting the TIC changed it.
                if (rangeStart != rangeEnd)
                {
                    double s, e;
                    ScanViewerTic.GetViewRegion(out s, out e);
                    if (s != rangeStart || e != rangeEnd)
                    {
                        setViewRegion(rangeStart, rangeEnd);
                    }
                }

                // The caller's pane is reselected after work on pane 0.
                if (ScanViewerTic.ActivePane != pane)
                    ScanViewerTic.ActivePane = pane;
                 
                // The cursor is restored only when asked.
                if (reselectCursorPosition)
                    ScanViewerTic.CursorPos = index; // try this to 'force' the TIC view to the current xic?

                // Recalc plus refresh redraws the pane with the new trace.
                ScanViewerTic.Show();
                ScanViewerTic.SetRecalc(true);
                ScanViewerTic.RequestRefresh();
            }
        }


        /// <summary>
        /// Will update the "source" of the TIC view as selected...this is to make sure that tools and options apply to the
        /// correct source etc.
        /// This should be when the panel is clicked or the Source in the Projecttree is clicked on.
        /// </summary>
        internal void UpdateSelectedPane()
        {
            // Does nothing in single-source mode, where the current source is fixed by
            // DisplayTICIndex.
            if (DisplayTICIndex > -1) // forcing TIC overlays AND only showing one 
                return;

            // With XICs the active pane is not mapped to a source; without XICs every pane is a
            // source pane and pane i shows displayedSources_[i].
            if (!ProjectDocument.HasXICs && isSourcePane(ScanViewerTic.ActivePane))
            {
                // Nothing is redrawn when the active pane already shows the current source.
                if (CurrentSource != displayedSources_[ScanViewerTic.ActivePane])
                {
                    currentSource_ = displayedSources_[ScanViewerTic.ActivePane];

                    LayoutPanel.Caption = CurrentSource.GetWindowTitle();

                    // Overlaid traces share a pane, so its title names the raw file of the
                    // selected source.
                    if (IsOverlayed)
                        ScanViewerTic.SetPaneTitle(CurrentSource.GetRawFileName());

                    ScanViewerTic.RequestRefresh();
                }
            }
        }


        /// <summary>
        /// Runs the base preferences once for each pane, then restores the pane the user had
        /// active.
        /// </summary>
        protected override void ApplyPrefs()
        {
            // This has to apply to each of the panes.
            int originalPane = ScanViewerTic.ActivePane;
            // Counts panes, not sources; with XICs or in single-source mode only one pane is a
            // source pane.
            for (int i = 0; i < numpanes_; i++) // we mean numsources/displayedsources!
            {
                ScanViewerTic.ActivePane = i;
                base.ApplyPrefs();
            }
            ScanViewerTic.ActivePane = originalPane;
            ScanViewerTic.RequestRefresh();
        }

        /// <summary>
        /// Some TicOptions changes force a full rebuild, others are applied to each pane; changes
        /// from any other sender go to the base handler once.
        /// </summary>
        protected override void ProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraw everythig if these options change
            if (sender is TicOptions)
            {
                // Interpolation changes alter the TIC data itself, so the source list is cleared
                // to make RefreshView rebuild every pane.
                if (e.PropertyName.Equals("InterpolateDepScans") ||
                    e.PropertyName.Equals("InterpolateCalibScans"))
                {
                    displayedSources_ = null;
                     
                    // The cursor position is saved around the rebuild so the selected scan stays
                    // selected.
                    int currentIndex = ScanViewerTic.CursorPos;
                    RefreshView();
                    ScanViewerTic.CursorPos = currentIndex;
                    return;
                }
                // A scan colour change sets the new colour before rebuilding, so the new panes are
                // drawn with it.
                if (e.PropertyName.Equals("ClrScan"))
                {
                    displayedSources_ = null;
                    int currentIndex = ScanViewerTic.CursorPos;
                    ScanViewer.ScanColour = (sender as TicOptions).ClrScan.ToWinFormsColor();
                    RefreshView();
                    ScanViewerTic.CursorPos = currentIndex;

                    return;
                }
                // For all other options, do this for each pane
                int originalPane = ScanViewerTic.ActivePane;
                // Every other option change is replayed on each pane, and the original pane is
                // restored afterwards.
                for (int i = 0; i < numpanes_; i++)
                {
                    ScanViewerTic.ActivePane = i;
                    ScanViewerTic.RequestRefresh();
                    base.ProjectDocument_PropertyChanged(sender, e);
                }
                ScanViewerTic.ActivePane = originalPane;
                ScanViewerTic.RequestRefresh();
                return;
            }

            // Base class behaviour
            base.ProjectDocument_PropertyChanged(sender, e);
        }




        /// <summary>
        /// Detaches from the document before dropping it; ProjectDocument reads document_, so the
        /// handler must be removed before it is cleared.
        /// </summary>
        internal override void ClearProjectDocument(GUIProjectDocument document)
        {
            // remove the event handler
            ProjectDocument.PropertyChanged -= ProjectDocument_PropertyChanged;
            document_ = null;
            base.ClearProjectDocument(document);
        }

        /// <summary>
        /// Without XICs every pane is a source pane; with XICs a pane is one unless the XIC manager
        /// reports it as an XIC panel.
        /// </summary>
        private bool isSourcePane(int pane)
        {
            return (!ProjectDocument.HasXICs ||
                !ProjectDocument.XICManager.IsXICPanel(pane));
        }

    }
}

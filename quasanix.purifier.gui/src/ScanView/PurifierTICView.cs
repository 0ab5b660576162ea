/*
 * Shows a chromatogram trace for a data source in an ActiveX scan viewer hosted inside a docking
 * layout panel, and adds further panes for XICs managed by the project document. CreateView and
 * doCreateView build the main trace in pane group 1 from a source, AddXIC appends group 2 panes,
 * and RefreshView rebuilds both while keeping the visible region. Setting CurrentScan moves the
 * viewer cursor and scrolls the region so the cursor stays visible. Preference and document
 * property changes arrive through ProjectDocument_PropertyChanged, which either updates viewer
 * settings, rebuilds the trace, clears XICs, or rebuilds XIC panes for a new quant match via
 * ChangeQuantMatch. The methods share currentSource_, projectManager_, numpanes_ and currentTIC_,
 * and several of them rely on resetting those to force a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.Windows.Forms.Integration;
using Microsoft.DwayneNeed.Interop;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Utils;
using Dists = quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.xic;

using quasanix.msparser;
using Level_e = quasanix.msparser.ms_loggingmonitor.Level_e;
using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;

using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Toolkits;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using lib = quasanix.purifier.gui.Lib;
using props = quasanix.purifier.gui.Properties;
using dxdock = DevExpress.Xpf.Docking;

using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using ScanViewLib;
using System.Xml.Serialization;
using PurifierApiExtensionMethods;
using Scan = quasanix.purifier_api.Scan;

namespace quasanix.purifier.gui.ScanView
{
    public class PurifierTICView : ScanViewAxWrapper, IDisposable
    {
        /// <summary>
        /// Created on first use by the ticRanges property and set back to null on Dispose;
        /// doCreateView reinitialises it for multi-XIC use only when the source changes.
        /// </summary>
        private quasanix.purifier_api.xic.TICRanges ticRanges_;
        private IProjectManager projectManager_;
        /// <summary>
        /// Owned by this view: doCreateView disposes the previous instance once the new trace has
        /// been handed to the viewer, and Dispose releases the last one.
        /// </summary>
        private quasanix.purifier_api.TIC currentTIC_;
        private Scan currentScan_;
        /// <summary>
        /// Source whose trace is displayed. RefreshView and CreateView set it to null on purpose so
        /// that the following CreateView call sees a different source and runs doCreateView again.
        /// </summary>
        protected quasanix.purifier_api.ISource currentSource_;
        /// <summary>
        /// False until the first CreateView call; while false, CreateView assigns the host content
        /// and performs a second pass.
        /// </summary>
        protected bool beenSeen_       = false;
        protected bool preview_        = false;
        protected bool showTIC_;
        protected int activeTrace_     = 0;
        protected long currentDataSourceID_ = 0;

        protected bool overlayed_ = false;

        /// <summary>
        /// Starts true and is overwritten by ChangeQuantMatch from the quantitation method's
        /// integration settings, falling back to false when the method has none.
        /// </summary>
        protected bool elutionTimeShift_;


        /// <summary>
        /// Number of panes this class has created since the last DeleteAllPanes; every place that
        /// deletes all panes resets it to 0, and AddXIC returns it minus one as the new pane's
        /// index.
        /// </summary>
        protected int numpanes_;

        private bool disposedValue_;

        /// <summary>
        /// Reports disposed once this class's Dispose has run, even when the base wrapper still
        /// reports a live control.
        /// </summary>
        internal override bool IsDisposed
        {
            get
            {
                if (disposedValue_)
                    return true;
                return base.IsDisposed;
            }
        }

        /// <summary>
        /// Lazily creates the ranges object so callers never see null until Dispose clears the
        /// field.
        /// </summary>
        protected quasanix.purifier_api.xic.TICRanges ticRanges
        {
            get
            {
                if (ticRanges_ == null)
                    ticRanges_ = new quasanix.purifier_api.xic.TICRanges();
                return ticRanges_;
            }
        }

        /// <summary>
        /// Alias for the base class control field, so the constructor's assignment replaces the
        /// base control.
        /// </summary>
        private ScanViewAx.ScanViewAxControl scanViewAxTic_
        {
            get { return scanViewAx_; }
            set { scanViewAx_ = value; }
        }

        /// <summary>
        /// Computed on every access from the application by the current project manager rather than
        /// stored, so it changes as soon as projectManager_ changes and is null when there is no
        /// manager.
        /// </summary>
        internal override lib.GUIProjectDocument ProjectDocument
        {
            get
            {                
                return (ProjectManager != null ?
                    PurifierGUISettings.PurifierApplication.GetProjectDocument(ProjectManager) :
                    null);
            }
        }

        /// <summary>
        /// Assigning a different value rebuilds the panes through RefreshView; assigning the same
        /// value does nothing.
        /// </summary>
        internal bool ShowTIC
        {
            get { return showTIC_; }
            set
            {
                if (showTIC_ != value)
                {
                    showTIC_ = value;
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// A change is pushed to the viewer's OverLay flag and followed by SetRecalc so the traces
        /// are re-laid out; nothing happens while ScanViewerTic is null.
        /// </summary>
        public virtual bool IsOverlayed
        {
            get
            {
                return overlayed_;
            }
            set
            {
                if (overlayed_ != value)
                {
                    overlayed_ = value;
                    if (ScanViewerTic != null)
                    {                        
                        ScanViewerTic.OverLay = overlayed_;
                        ScanViewerTic.SetRecalc(true);                        
                    }
                }
            }
        }

        /// <summary>
        /// Any change of manager deletes every pane, moves the PropertyChanged subscription from
        /// the old document to the new one, and reapplies preferences only when the new manager is
        /// not null. Setting null therefore leaves an empty viewer with no document subscription.
        /// </summary>
        public IProjectManager ProjectManager
        {
            get { return projectManager_; }
            set
            {
                if (projectManager_ != value)
                {
                    // Must be read before projectManager_ changes, because ProjectDocument is
                    // computed from that field.
                    lib.GUIProjectDocument oldDoc = ProjectDocument;
                    projectManager_ = value;
                    numpanes_ = 0;
                    ScanViewerTic.DeleteAllPanes();
                    if (oldDoc != ProjectDocument)
                    {
                        if (oldDoc != null)
                            oldDoc.PropertyChanged -= ProjectDocument_PropertyChanged;
                        if (ProjectDocument != null)
                        {
                            // Removing before adding keeps the handler from being attached twice
                            // if it was already on this document.
                            ProjectDocument.PropertyChanged -= ProjectDocument_PropertyChanged;
                            ProjectDocument.PropertyChanged += ProjectDocument_PropertyChanged;
                        }
                    }
                    if (ProjectManager != null)
                    {
                        ApplyPrefs();
                    }
                }
            }
        }

        /// <summary>
        /// The setter only stores the reference; it does not rebuild the view, unlike CreateView.
        /// </summary>
        public quasanix.purifier_api.ISource CurrentSource
        {
            get { return currentSource_; }
            internal set
            {
                if (currentSource_ != value)
                    currentSource_ = value;
            }
        }

        public AirspaceDecorator TICHost
        {
            get { return ASDHost; }
        }

        public WindowsFormsHost WFHTICHost
        {
            get { return WFHHost; }
        }

        public AxScanViewLib.AxScanViewer ScanViewerTic
        {
            get { return ScanViewer; }
        }

        /// <summary>
        /// Assignments are ignored, with a warning, when no source is set or the value is null, and
        /// also when the new scan has the same Source and MdroScan as the current one. The finally
        /// block still requests a refresh on every path, early returns included.
        /// </summary>
        public Scan CurrentScan
        {
            get { return currentScan_; }
            set
            {
                try
                {

                    if (currentSource_ == null)
                    {
                        parentWindow_.LogMessage("Trying to set CurrentScan without currentSource_ being set first.  Operation will be ignored", Level_e.WARNING);
                        return;
                    }

                    if (value == null)
                    {
                        parentWindow_.LogMessage("Trying to set CurrentScan to null, ignoring operation", Level_e.WARNING);
                        return;
                    }

                    if (currentScan_ != null && currentScan_.Source == value.Source && currentScan_.MdroScan == value.MdroScan)
                    {
                        return;
                    }
                    currentScan_ = value;

                    // A scan from a different project switches the manager, and that setter
                    // deletes all panes.
                    if (currentScan_.GetSource().Project.ProjectManager != ProjectManager)
                        ProjectManager = currentScan_.GetSource().Project.ProjectManager;

                    ScanViewer.FontSize = ProjectManager.DistillerData.GeneralPrefs.FontSize;
                    ScanViewer.DrawMethod = ProjectManager.DistillerData.TicPrefs.GetDrawMethod();

                    if ((ScanViewerTic.CursorPos != CurrentScan.MdroScan.Id) && (currentSource_ != null))
                    {
                        int redisplay = 0;                        

                        double currentStart, currentEnd;
                        ScanViewerTic.GetViewRegion(out currentStart, out currentEnd);

                        // Cursor position in the units chosen by the TICUnit application setting,
                        // used to compare against the view region; the cursor itself is later set
                        // by scan Id.
                        double cursorPos = currentScan_.MdroScan[(mdroUnits_e)global::quasanix.purifier.gui.Properties.Settings.Default["TICUnit"]];

                        // XIC panes may be time-aligned, so when one is active its shift is added
                        // to put the cursor position on that pane's shifted axis before the region
                        // test.
                        if (ProjectDocument.XICManager.IsXICPanel(ScanViewer.ActivePane))
                        {
                            XIC xic = ProjectDocument.XICManager.GetXICForPane(ScanViewer.ActivePane);

                            // apply any offset introduced by time alignment
                            if (xic.ShiftValue != null)
                            {
                                if (ProjectManager.getLoggingMonitor().IsLogLevelSet(Level_e.DEBUG, Source_e.TASK))
                                    ProjectManager.getLoggingMonitor().LogMessage(string.Format(ErrorMessagesGUI.DBG_APPLYING_TIMESHIFT, xic.ShiftValue.Value), Source_e.GUI, Level_e.DEBUG);

                                cursorPos += xic.ShiftValue.Value;
                            }
                        }

                        // Recentres the view on the cursor while keeping its width. Example:
                        // region 100–200 and cursor 40 give diff 100 and start -10, which is
                        // clamped to 0, so the new region is 0–100.
                        if (cursorPos < currentStart)
                        {
                            double diff = currentEnd - currentStart;
                            currentStart = cursorPos - diff / 2.0;
                            if (currentStart <= 0)
                                currentStart = 0;
                            currentEnd = currentStart + diff;
                            setViewRegion(currentStart, currentEnd);
                        }
                        else if (cursorPos > currentEnd)
                        {
                            double diff = currentEnd - currentStart;
                            currentEnd = cursorPos + diff / 2.0;
                            currentStart = currentEnd - diff;
                            if (currentStart <= 0)
                                currentStart = 0;
                            setViewRegion(currentStart, currentEnd);
                        }

                        // The cursor is placed by scan Id, whereas the region test above used the
                        // unit position.
                        ScanViewerTic.CursorPos = CurrentScan.MdroScan.Id;

                        ScanViewerTic.Invalidate(false);

                        if (redisplay != 0)
                        {
                            DoDelayedLostFocus(100);
                        }
                    }
                }
                finally
                {
                    this.ScanViewerTic.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Builds the viewer control, enables its feature flags and applies preferences. With no
        /// ProjectManager yet, ApplyPrefs uses the parent window defaults when they are available
        /// and the application settings otherwise.
        /// </summary>
        public PurifierTICView()
            : base()
        {
            preview_ = false;

            showTIC_ = true;
            activeTrace_ = 0;
            currentDataSourceID_ = 0;
            overlayed_ = false;
            elutionTimeShift_ = true;
            scanViewAxTic_ = new ScanViewAx.ScanViewAxControl();

            // createPane reapplies these same four flags after each new pane is created.
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_CALIBRATION, true);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_FINXCURRUN, false);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_DEISOTOPED, false);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_MOBILOGRAM, true);

            ApplyPrefs();
        }

        protected void setViewRegion(double start, double end)
        {
            ScanViewerTic.ViewRegion(start, end);
        }

        /// <summary>
        /// Makes the newly created pane, the last index, the active one; AddXIC and doCreateView
        /// call SetTIC right after, with that pane active. Feature flags and preferences are then
        /// reapplied.
        /// </summary>
        protected override void createPane(int group)
        {
            base.createPane(group);
            ScanViewerTic.ActivePane = (ScanViewerTic.NumPanes - 1);
            ScanViewerTic.RequestRefresh();

            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_CALIBRATION, true);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_FINXCURRUN, false);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_DEISOTOPED, false);
            ScanViewerTic.set_EnableFeature(ScanViewLib.Features.F_MOBILOGRAM, true);

            ApplyPrefs();
        }

        /// <summary>
        /// Picks one of three preference sources: the project's TIC and general prefs, else the
        /// parent window's default preferences, else the application settings. The first two share
        /// one branch and set spot markers for every SpotTypes value. The settings fallback sets
        /// markers for four spot types only.
        /// </summary>
        protected virtual void ApplyPrefs()
        {
            if (ProjectManager != null || (parentWindow_ != null && parentWindow_.DefaultPreferences != null))
            {
                var prefs = ProjectManager != null ? ProjectManager.DistillerData.TicPrefs
                    : parentWindow_.DefaultPreferences.TicPrefs;

                // Same condition as above, so both prefs objects always come from the same place.
                var generalPrefs = ProjectManager != null ? projectManager_.DistillerData.GeneralPrefs
                    : parentWindow_.DefaultPreferences.GeneralPrefs;

                ScanViewer.AutoArrangeY = prefs.AutoArrange;

                ScanViewer.BackgroundColour = prefs.ClrBackground.ToWinFormsColor();
                ScanViewer.CursorColour = prefs.ClrCursor.ToWinFormsColor();

                ScanViewer.CursorStyle = (ScanViewLib.CursorStyles)prefs.CursorStyle;
                ScanViewer.DrawMethod = (ScanViewLib.DrawMethods)prefs.DrawMethod;

                ScanViewer.FontSize = generalPrefs.FontSize;
                ScanViewer.GridColour = prefs.ClrGrid.ToWinFormsColor();
                ScanViewer.ScanColour = prefs.ClrScan.ToWinFormsColor();
                ScanViewer.ShowSlider = prefs.OverView;
                ScanViewer.TextColour = prefs.ClrText.ToWinFormsColor();
                ScanViewer.XUnits = PreferencesGUIExtensionMethods.GetUnits(prefs);

                // Loops over the enum, so spot types added later get a marker without changes
                // here.
                foreach (SpotTypes type in Enum.GetValues(typeof(SpotTypes)))
                {
                    ScanViewer.SetSpotMarker(type, PreferencesGUIExtensionMethods.GetSpotMarkerStyle(prefs, type), (uint)(PreferencesGUIExtensionMethods.GetSpotMarkerClr(prefs, type)));
                }

                ScanViewer.RequestRefresh();
            }
            else
            {
                ScanViewerTic.CursorColour = props.Settings.Default.clrTICCursor;
                ScanViewerTic.BackgroundColour = props.Settings.Default.clrTICBackground;
                ScanViewerTic.ScanColour = props.Settings.Default.clrTICScan;
                ScanViewerTic.TextColour = props.Settings.Default.clrTICText;
                ScanViewerTic.FontSize = props.Settings.Default.FontSize;

                ScanViewerTic.SetSpotMarker(SpotTypes.SP_NORMALSURVEY,
                    ((SpotMarker)props.Settings.Default["stSurvey"]).style_,
                    ((SpotMarker)props.Settings.Default["stSurvey"]).colour_.toRGB());
                ScanViewerTic.SetSpotMarker(SpotTypes.SP_ZOOM,
                    ((SpotMarker)props.Settings.Default["stZoom"]).style_,
                    ((SpotMarker)props.Settings.Default["stZoom"]).colour_.toRGB());
                ScanViewerTic.SetSpotMarker(SpotTypes.SP_MSMS,
                    ((SpotMarker)props.Settings.Default["stMSMS"]).style_,
                    ((SpotMarker)props.Settings.Default["stMSMS"]).colour_.toRGB());
                ScanViewerTic.SetSpotMarker(SpotTypes.SP_CALIBRATION,
                    ((SpotMarker)props.Settings.Default["stCalibrate"]).style_,
                    ((SpotMarker)props.Settings.Default["stCalibrate"]).colour_.toRGB());

                ScanViewerTic.AutoArrangeY = props.Settings.Default.AutoRangeYTIC;
                ScanViewerTic.XUnits = PurifierProperties.getTICUnit();
                ScanViewerTic.CursorStyle = (ScanViewLib.CursorStyles)props.Settings.Default["csTICCursorStyle"];
                ScanViewerTic.DrawMethod = (ScanViewLib.DrawMethods)props.Settings.Default["dmTICDrawingMethod"];
                ScanViewerTic.ShowSlider = props.Settings.Default.TICShowOverView;
            }
            ScanViewerTic.RequestRefresh();
        }

        /// <summary>
        /// Rebuilds the whole view while keeping the visible region. The main trace is recreated,
        /// or all panes are dropped when the trace is hidden, and then the XICs are refreshed and
        /// the saved region is restored. Nothing happens while the document is closed or closing.
        /// </summary>
        internal virtual void RefreshView()
        {
            if (ProjectDocument != null)
            {
                if (ProjectDocument.IsClosed || ProjectDocument.IsClosing)
                    return;
            }
            double start, end;
            ScanViewerTic.GetViewRegion(out start, out end);

            bool showTIC = ShowTIC;

            // must show TIC if has no XICs
            if (!showTIC)
                if (ProjectDocument == null || !ProjectDocument.HasXICs)
                    showTIC = true;

            if (showTIC)
            {
                // When the viewer reports a negative region at both ends, the document's selected
                // source is pushed back to the explorer tree before the rebuild.
                if (start < 0 && end < 0 && ProjectDocument != null)
                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedSource = ProjectDocument.SelectedSource;

                var tempSource = currentSource_;

                if (tempSource != null)
                {
                    // Clearing the field makes CreateView see a different source, which forces
                    // doCreateView to run and reinitialise the ranges.
                    currentSource_ = null;
                    CreateView(tempSource, true);
                }
            }
            else
            {
                numpanes_ = 0;
                ScanViewerTic.DeleteAllPanes();
            }

            // XIC panes are rebuilt after the main trace so they sit after it in pane order.
            if (ProjectDocument != null && ProjectDocument.HasXICs)
                ProjectDocument.XICManager.RefreshXICs();

            setViewRegion(start, end);
            ScanViewerTic.SetRecalc(true);

            ScanViewerTic.RequestRefresh();
        }

        /// <summary>
        /// Adds one XIC in a new group 2 pane and returns that pane's index, or -1 when xic is null
        /// or building it throws. Example: with the main pane present numpanes_ is 1, so the first
        /// XIC makes it 2 and returns 1, and the next returns 2.
        /// </summary>
        internal virtual int AddXIC(quasanix.purifier_api.xic.XIC xic)
        {
            if (xic != null)
            {
                try
                {

                    double currentStart, currentEnd;
                    ScanViewerTic.GetViewRegion(out currentStart, out currentEnd);

                    createPane(2);
                    ++numpanes_;


                    mdroapi.IScanCollection scans = ProjectDocument.GetXICScanCollection();

                    // Ranges are passed only when the main trace is hidden; an empty RoverRanges
                    // is used then, and null otherwise.
                    RoverLibLib.RoverRanges rRanges = (ShowTIC ? null : new RoverLibLib.RoverRanges());

                    RoverLibLib.IRoverXIC roverXIC = xic.ToRoverLib();

                    ScanViewerTic.SetTIC(roverXIC, scans, rRanges);

                    // The earlier region is restored only when both bounds were positive, so an
                    // unset or negative region is left to the viewer.
                    if (currentStart > 0 && currentEnd > 0)
                    {
                        setViewRegion(currentStart, currentEnd);
                        ScanViewerTic.SetRecalc(true);
                    }

                    return (numpanes_ - 1);
                }
                catch (COMException ex)
                {
                    ProjectDocument.Application.ReportException(ex, Source_e.XICBUILDER);
                    ProjectDocument.Application.LoggingMonitor.LogException(ex, Source_e.XICBUILDER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                catch (Exception ex)
                {
                    ProjectDocument.Application.ReportException(ex, Source_e.SPECTRUM_HANDLING);
                    ProjectDocument.Application.LoggingMonitor.LogException(ex, Source_e.SPECTRUM_HANDLING, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    ScanViewerTic.RequestRefresh();
                }
            }
            return -1;
        }

        /// <summary>
        /// The first call, or any call after the panel's content changed, sets the host as content
        /// and then calls itself once more with currentSource_ cleared. That second pass finds
        /// needRecurse false, so the recursion stops there, and afterwards the document's scan
        /// viewers are activated. A repeat call for the same source skips the rebuild and only
        /// makes a hidden panel visible again.
        /// </summary>
        public virtual void CreateView(ISource source, bool keepRange, bool keepPanes = false)
        {
            bool needRecurse = false;
            bool needCreate = true;

            if (LayoutPanel.Content == null || LayoutPanel.Content != TICHost || !beenSeen_)
            {
                LayoutPanel.Content = TICHost;
                needRecurse = true;
                if (!beenSeen_)
                    beenSeen_ = true;
            }

            // The rebuild is skipped only when a ScanViewManager exists; without one every call
            // rebuilds.
            if(!needRecurse && CurrentSource == source && parentWindow_.ScanViewManager != null)
            {
                needCreate = false;
            }

            if (needCreate)
            {
                doCreateView(source, keepRange, keepPanes);
            }
            else if(LayoutPanel != null && LayoutPanel.Visibility == System.Windows.Visibility.Hidden)
            {
                // Deferred to ContextIdle so visibility changes after the current layout work, and
                // the viewer is repainted after that.
                PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke(
                    (Action)(() => { LayoutPanel.Visibility = System.Windows.Visibility.Visible; ScanViewer.Refresh(); }), DispatcherPriority.ContextIdle);
            }

            if (LayoutPanel != null && LayoutPanel.IsClosed)
            {
                // A closed panel is reopened through the dispatcher at the same idle priority.
                PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke(
                    (Action)(() => { LayoutPanel.Closed = false; }), DispatcherPriority.ContextIdle);
            }

            ScanViewer.RequestRefresh();

            if (needRecurse && parentWindow_.ScanViewManager != null)
            {
                // This is to fix the problem that some panes are not visualized correctly:
                currentSource_ = null;
                CreateView(source, keepRange, keepPanes);
                PurifierGUISettings.PurifierApplication.ScanViewManager.ActivateProjectDocumentScanViewers(
                    PurifierGUISettings.PurifierApplication.GetProjectDocument(source.Project.ProjectManager));
            }

            ScanViewer.RequestRefresh();
        }


        /// <summary>
        /// Builds the main trace for source under wait indicators. Steps: reinitialise multi-XIC
        /// ranges for a new source, drop or keep panes, refresh peak-list ranges, create the TIC
        /// and hand it to the viewer, restore the region, then reapply preferences and the caption.
        /// keepPanes replaces only the main pane's traces and keeps the XIC panes and the active
        /// pane.
        /// </summary>
        protected virtual void doCreateView(ISource source, bool keepRange, bool keepPanes = false)
        {
            int? keptActivePane = null;
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                using (new WaitCursor())
                {
                    if (currentSource_ != source)
                    {
                        ticRanges.InitMultiXIC(source.MdroScanCollection);
                    }
                    // Updated before the hidden-trace early return, so CurrentSource reflects
                    // source even when no trace is drawn.
                    currentSource_ = source;

                    bool showTIC = ShowTIC;

                    if (!showTIC)
                        if (ProjectDocument == null || !ProjectDocument.HasXICs)
                            showTIC = true;

                    if (!showTIC)
                    {
                        if (!keepPanes)
                        {
                            numpanes_ = 0;
                            ScanViewerTic.DeleteAllPanes();
                        }
                        return;
                    }

                    double currentStart, currentEnd;
                    ScanViewerTic.GetViewRegion(out currentStart, out currentEnd);

                    // If source belongs to another project, this setter deletes all panes,
                    // whatever keepPanes says.
                    ProjectManager = source.Project.ProjectManager;

                    if (!keepPanes)
                    {
                        numpanes_ = 0;
                        ScanViewerTic.DeleteAllPanes();

                        createPane(1);
                        ++numpanes_;
                        ScanViewer.RequestRefresh();
                    }

                    //if we are no-longer in the context of a quantitation match which used this currentpeaklist dynamic
                    //field, we need to delete it
                    if (ProjectDocument.IsDynamicFieldPresent(DynamicFieldNames.CURRENTPEAKLIST) &&
                        ProjectDocument.GetDynamicFieldValue<PeakList>(DynamicFieldNames.CURRENTPEAKLIST).PeakLists.Project.Sources.Contains(source) == false)
                    {
                        ProjectDocument.DeleteDynamicField(DynamicFieldNames.CURRENTPEAKLIST);
                    }

                    // A failed Init is reported and logged, and the view is still built with the
                    // ranges as they stand.
                    try
                    {
                        ticRanges.Init(ProjectDocument.GetDynamicFieldValue<PeakList>(
                            DynamicFieldNames.CURRENTPEAKLIST));
                    }
                    catch (PurifierApiInternalException ex)
                    {
                        ProjectDocument.Application.ReportException(ex, Source_e.TASK);
                        ProjectDocument.Application.LoggingMonitor.LogException(ex, Source_e.TASK, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                    // The ranges are drawn in a fixed light grey, RGB 200,200,200.
                    RoverLibLib.RoverRanges tempRanges = (RoverLibLib.RoverRanges)this.ticRanges.GetRanges(new RGB(200, 200, 200)).ToRoverLib();

                    quasanix.purifier_api.TIC purifierTIC = null;

                    // When PurifierApiEnvironment.IsMDRONTA is true, the TIC is created on a task
                    // and this thread waits for it through WaitForCompleted; otherwise it is
                    // created inline. Either way purifierTIC is set before SetTIC below.
                    Action action = delegate
                    {
                        purifierTIC = quasanix.purifier_api.TIC.CreateTIC(source);
                    };
                    if (PurifierApiEnvironment.IsMDRONTA == true)
                    {
                        Task.Factory.StartNew(action).WaitForCompleted();
                    }
                    else
                    {
                        action();
                    }

                    // An invalid project manager is reported without stopping the build.
                    if (!source.Project.ProjectManager.IsValid)
                        parentWindow_.ReportError(source.Project.ProjectManager, false);

                    ScanViewerTic.SuspendLayout();

                    // Switches to pane 0 and calls DeleteTrace(-1) so the new trace replaces what
                    // pane 0 held while the XIC panes stay; the previous active pane is restored
                    // near the end.
                    if (keepPanes)
                    {
                        keptActivePane = ScanViewerTic.ActivePane;
                        ScanViewerTic.ActivePane = 0;
                        ScanViewerTic.DeleteTrace(-1);
                    }

                    ScanViewerTic.SetTIC(purifierTIC.MdroTIC, source.MdroDataSource.Scans, tempRanges);
                    ScanViewerTic.ShowTrace(0, true);

                    ScanViewerTic.ResumeLayout();
                    ScanViewer.Update();
                    ScanViewer.RequestRefresh();

                    // The old TIC is disposed only after the viewer has been given the new one.
                    if (currentTIC_ != null)
                        currentTIC_.Dispose();
                    currentTIC_ = purifierTIC;

                    // The earlier region is kept only when asked and when both bounds are
                    // positive.
                    if (keepRange && currentStart > 0 && currentEnd > 0)
                    {
                        parentWindow_.LogMessage(string.Format("Retaining TIC range {0} - {1}", currentStart, currentEnd), Level_e.Extra1);
                        setViewRegion(currentStart, currentEnd);
                    }

                    ApplyPrefs();

                    parentLayoutPanel_.Caption = CurrentSource.GetWindowTitle();
                    if (LayoutPanel != null && LayoutPanel.Visibility == System.Windows.Visibility.Hidden)
                    {
                        PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke(
                            (Action)(() => { LayoutPanel.Visibility = System.Windows.Visibility.Visible; ScanViewer.Refresh(); }), DispatcherPriority.ContextIdle);

                        // Subscribed here, inside the branch for a hidden panel, so command state
                        // is rechecked when mouse capture ends, for example after a zoom.
                        ScanViewerTic.MouseCaptureChanged += new EventHandler(ScanViewerTic_MouseCaptureChanged);
                    }
                    if (keptActivePane != null)
                    {
                        if (ScanViewerTic.ActivePane != keptActivePane.Value)
                        {
                            ScanViewerTic.ActivePane = keptActivePane.Value;
                        }
                    }
                    ScanViewer.Update();
                    ScanViewer.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Revalidates commands only when the zoom history and the parent window's
        /// ShouldRevalidateCommands flag disagree: history present while the flag is false, or
        /// history empty while it is true.
        /// </summary>
        protected void ScanViewerTic_MouseCaptureChanged(object sender, EventArgs e)
        {
            bool validate = false;
            if (ScanViewerTic.ZoomHistoryLength > 0)
            {
                if (!parentWindow_.ShouldRevalidateCommands)
                    validate = true;
            }
            else
            {
                if (parentWindow_.ShouldRevalidateCommands)
                    validate = true;
            }
            if (validate)
            {
                GUIUtils.RevalidateCommandExecution();
            }
        }

        private void scanViewerTic_MouseRUp(object sender, AxScanViewLib._IScanViewerEvents_MouseRUpEvent e)
        {
            WFH.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Looks up a scan by Id in the current source, and returns null when there is none. For a
        /// memory-efficient replicate quant match, the XIC in the given pane can point to another
        /// replicate's source. In that case the view switches to that source, the XICs are
        /// realigned, the region is moved back by the XIC's earlier shift, and the scan is looked
        /// up again there.
        /// </summary>
        public virtual Scan FindScan(int iD, int pane)
        {
            if (currentSource_ != null)
            {
                Scan purifierScan = currentSource_.FindScanById(iD);

                if (currentSource_.Project.ProjectManager.GetProjectDocument().CurrentQuantMatch != null &&
                    currentSource_.Project.ProjectManager.GetProjectDocument().CurrentQuantMatch is MemoryEfficientReplicateQuantMatch)
                {
                    //source-filtered 'XIC' should be represented with a 'XIC' 
                    var xic = PurifierGUISettings.PurifierApplication.GetProjectDocument(
                        purifierScan.Source.Project.ProjectManager.GetProjectDocument().CurrentQuantMatch.Search.ProjectManager).XICManager.GetXICForPane(pane);

                    if (xic != null)
                    {
                        //XIC->ComponentFraction is the purifier index to the experiment the fraction is from
                        //XIC->ComponentName is the 'component' name used to match between replicates in the experiment

                        //we'll need to lookup the distiller component that has the component 'fraction' attribute
                        //with the value matching XIC->ComponentFraction
                        int? fractionIndex = null;

                        if (xic.ComponentFraction != null)
                        {
                            var comp = currentSource_.Project.ProjectManager.GetProjectDocument().CurrentQuantMatch.Search.QuantitationMethod.getComponentByName(xic.ComponentName);

                            int? fractionFileIndex = MsParserExtensionMethods.GetFileIndexFromFraction(comp, xic.ComponentFraction.Value);

                            if (fractionFileIndex != null)
                                fractionIndex = MsParserExtensionMethods.GetIndexFromFileIndex(comp, fractionFileIndex.Value);
                            //else fractionIndex remains null
                        }

                        ISource pointedToScanSource = null;
                        if (purifierScan.Source.Project.ProjectManager.LoadedSearch.QuantitationResults.TryGetReplicateComponentSource(
                            xic.ComponentName, fractionIndex, out pointedToScanSource))
                        {
                            if (pointedToScanSource != currentSource_)
                            {
                                // Read before the switch and realignment. Example: a region of
                                // 500–600 with a shift of 20 becomes 480–580 below.
                                var originalOffset = xic.ShiftValue;

                                pointedToScanSource.IsLoaded = true;
                                CreateView(pointedToScanSource, true);
                                pointedToScanSource.Project.ProjectManager.GetProjectDocument().XICManager.RefreshAndAlignXICs();
                                if (originalOffset != null)
                                {
                                    double currentStart, currentEnd;
                                    ScanViewerTic.GetViewRegion(out currentStart, out currentEnd);

                                    currentStart -= originalOffset.Value;
                                    currentEnd -= originalOffset.Value;

                                    setViewRegion(currentStart, currentEnd);
                                }

                                purifierScan = pointedToScanSource.FindScanById(iD);
                            }
                        }
                    }
                }
                return purifierScan;
            }
            return null;
        }

        /// <summary>
        /// Converts the viewer's visible scan Id range into scan indexes of the current source. It
        /// returns false, with -1 in the outputs that were not found, when the viewer or source is
        /// missing, the panel is hidden, or either end Id has no scan.
        /// </summary>
        public bool GetTICScanIndexRange(out int startIndex, out int endIndex)
        {
            int scanStartNum = -1;
            int scanEndNum = -1;
            startIndex = -1;
            endIndex = -1;

            if (ScanViewerTic == null || currentSource_ == null || !LayoutPanel.IsVisible)
                return false;

            ScanViewerTic.GetViewRange(ref scanStartNum, ref scanEndNum);
            var startScan = currentSource_.FindScanById(scanStartNum);
            var endScan = currentSource_.FindScanById(scanEndNum);
            if (startScan != null)
            {
                startIndex = startScan.Index;
            }
            if (endScan != null)
            {
                endIndex = endScan.Index;
            }
            return (startIndex > -1 && endIndex > -1);
        }

        private void parentDocumentPanel__MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }


        #region Purifier graph update

        /// <summary>
        /// TicOptions changes update only the viewer setting they name. InterpolateDepScans,
        /// InterpolateCalibScans and ClrScan rebuild the trace with the region kept, and Units2
        /// rebuilds everything when XICs exist so they follow the new units. Property names not
        /// listed here are ignored. A document SelectedSource change may clear the XICs.
        /// CurrentQuantMatch is handled here without calling the base; every other change goes to
        /// the base handler.
        /// </summary>
        protected override void ProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Dists.TicOptions)
            {
                if (e.PropertyName.Equals("DrawMethod"))
                {
                    scanViewAx_.axScanViewer1.DrawMethod = (sender as Dists.TicOptions).GetDrawMethod();
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("AutoArrange"))
                {
                    ScanViewer.AutoArrangeY = (sender as Dists.TicOptions).AutoArrange;
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("InterpolateDepScans") || e.PropertyName.Equals("InterpolateCalibScans"))
                {
                    doCreateView(CurrentSource, true);
                }
                else if (e.PropertyName.Equals("Spots"))
                {
                    ScanViewer.SuspendLayout();
                    foreach (SpotTypes type in Enum.GetValues(typeof(SpotTypes)))
                    {
                        ScanViewer.SetSpotMarker(type,
                            PreferencesGUIExtensionMethods.GetSpotMarkerStyle(sender as Dists.TicOptions, type),
                            (uint)(PreferencesGUIExtensionMethods.GetSpotMarkerClr(sender as Dists.TicOptions, type)));
                    }
                    ScanViewer.ResumeLayout();
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("Units2"))
                {
                    ScanViewer.XUnits = PreferencesGUIExtensionMethods.GetUnits(sender as Dists.TicOptions);
                    if (ProjectDocument.HasXICs)
                        RefreshView();
                    else
                        ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("OverView"))
                {
                    ScanViewer.ShowSlider = (sender as Dists.TicOptions).OverView;
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("CursorStyle"))
                {
                    ScanViewer.CursorStyle = (CursorStyles)(sender as Dists.TicOptions).CursorStyle;
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrGrid"))
                {
                    ScanViewer.GridColour = (sender as Dists.TicOptions).ClrGrid.ToWinFormsColor();
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrScan"))
                {
                    ScanViewer.ScanColour = (sender as Dists.TicOptions).ClrScan.ToWinFormsColor();
                    doCreateView(CurrentSource, true);
                }
                else if (e.PropertyName.Equals("ClrCursor"))
                {
                    ScanViewer.CursorColour = (sender as Dists.TicOptions).ClrCursor.ToWinFormsColor();
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrText"))
                {
                    ScanViewer.TextColour = (sender as Dists.TicOptions).ClrText.ToWinFormsColor();
                    ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrBackground"))
                {
                    ScanViewer.BackgroundColour = (sender as Dists.TicOptions).ClrBackground.ToWinFormsColor();
                    ScanViewer.RequestRefresh();
                }
            }
            else if (sender == ProjectDocument && e.PropertyName.Equals("SelectedSource"))
            {
                // In an independent multifile document, XICs are cleared on source change unless a
                // replicate quant match is current and includes the new source.
                if (ProjectDocument.HasXICs && ProjectDocument.IsMultifile && ProjectDocument.ProjectManager.IsIndependentMultifile)
                {
                    if (ProjectDocument.CurrentQuantMatch != null && ProjectDocument.LoadedSearch.QuantitationMethod.IsReplicate())
                    {
                        //then we can only see a XIC created for the selected source
                        if (!ProjectDocument.CurrentQuantMatch.GetSource().Contains(ProjectDocument.SelectedSource))
                            ProjectDocument.XICManager.Clear();
                    }
                    else
                    {
                        ProjectDocument.XICManager.Clear();
                    }
                }
            }
            else
            {
                if (sender == ProjectDocument && e.PropertyName.Equals("CurrentQuantMatch"))
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        using (new WaitCursor())
                        {
                            ChangeQuantMatch();
                            return;
                        }
                    }
                }
                base.ProjectDocument_PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// CurrentSpectrum notifications come from a ScanViewerPane. The setter ignores null with a
        /// warning and returns early for a scan equal to the current one, so the later assignment
        /// from the pane's CurrentScan takes effect only if it differs from what was set first.
        /// </summary>
        public void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ActiveProjectManager":
                    if (sender is IPurifierGUIApplication)
                    {
                        ProjectManager = (sender as IPurifierGUIApplication).ActiveProjectManager;
                    }
                    break;

                case "CurrentSpectrum":
                    if (sender is ScanViewerPane)
                    {
                        if ((sender as ScanViewerPane).CurrentSpectrum != null)
                        {
                            if ((sender as ScanViewerPane).CurrentSpectrum is Scan)
                            {
                                CurrentScan = (sender as ScanViewerPane).CurrentSpectrum as Scan;
                            }
                            else
                            {
                                CurrentScan = null;
                            }
                        }
                        else
                        {
                            CurrentScan = null;
                        }
                        CurrentScan = (sender as ScanViewerPane).CurrentScan;
                    }
                    break;
            }
        }

        #endregion

        // Used to suppress the XIC peak scan selection which is 
        // normally triggered by the selection of the quant peptide
        // in the quant match grid.
        // We do not wish for the selection of a new quant peptide
        // to trigger the selection of another scan.
        internal bool SuppressXICPeakScanSelection { get; set; }

        /// <summary>
        /// Rebuilds the XIC panes for the document's current MS1 quant match. It loads the match
        /// source, orders the components, collects their XICs and tracks their retention bounds,
        /// and picks a reference XIC. It time-aligns replicates when needed, adds the XICs,
        /// optionally jumps to the reference's most intense scan, and zooms to the bounds. Any
        /// exception is reported under GUI, and the finally block always repaints.
        /// </summary>
        protected virtual void ChangeQuantMatch()
        {
            try
            {
                int purifierScanId = 0;
                int mdroScanId = 0;

                if (ScanViewer == null || ScanViewer.IsDisposed || IsDisposed)
                    return;

                if (ProjectDocument.LoadedSearch.QuantitationResults.IsReplicate &&
                    ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_QUANTITATION)
                    ScanViewer.IsMemoryEfficientReplicate = true;
                else
                    ScanViewer.IsMemoryEfficientReplicate = false;

                // For a replicate quantitation project with pane 0 active, the pane to restore at
                // the end becomes the active project index. For a fractionated match it is the
                // loaded source's position plus one, never below 1.
                int paneNum = ScanViewer.ActivePane;
                if (paneNum == 0 && ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_QUANTITATION &&
                    ProjectDocument.LoadedSearch.QuantitationMethod.IsReplicate())
                {
                    int fileIndex = ProjectDocument.ActiveProjectIndex;
                    if (ProjectDocument.GetCurrentMS1QuantMatch() != null && ProjectDocument.GetCurrentMS1QuantMatch() is MemoryEfficientReplicateQuantMatch &&
                        (ProjectDocument.GetCurrentMS1QuantMatch() as MemoryEfficientReplicateQuantMatch).IsFractionated)
                    {
                        MemoryEfficientReplicateQuantMatch mereqm = ProjectDocument.GetCurrentMS1QuantMatch() as MemoryEfficientReplicateQuantMatch;
                        if (mereqm.IsSourceLoaded)
                        {
                            fileIndex = mereqm.GetSource().IndexOf(mereqm.GetLoadedSource()) + 1;
                        }
                        if (fileIndex == 0)
                            fileIndex = 1;
                    }
                    paneNum = fileIndex;
                }
                

                // Old XICs are cleared before any new ones are added, even if no match is current.
                if (ProjectDocument.HasXICs)
                    ProjectDocument.XICManager.Clear();

                if (ProjectDocument.GetCurrentMS1QuantMatch() != null)
                {
                    MS1QuantMatch match = ProjectDocument.GetCurrentMS1QuantMatch();

                    if (!match.IsSourceLoaded)
                        match.LoadQuantMatchSource();

                    //multiple sources in same mdro data set
				    ISource[] fractSources = match.GetSource();
                    // A single source is used directly; otherwise the first loaded one is used,
                    // falling back to the first source.
                    ISource loadSource = (fractSources.Length == 1 ? fractSources[0] : fractSources.Where(s => { return s.IsLoaded; }).FirstOrDefault());
                    if (loadSource == null)
                        loadSource = fractSources[0];
                    if (currentSource_ != loadSource)
                    {
                        currentSource_ = loadSource;
                    }

                    double valPrev = 0;
                    int uniqueMZs = 0;

                    var components = new List<Pair<double, int>>();
                    var fileIndexPairs = new List<Pair<int, int>>();

                    //'component' name for targeted referencing of the correct XIC data.
                    var componentNamePairs = new List<Pair<string, int>>();

                    // Counts distinct m/z values by comparing each value with the previous one,
                    // within a 0.001 tolerance; the first value always counts because valPrev
                    // starts at 0. Example: 500.25, 500.2505 and 612.30 give 2.
                    for (int i = 0; i < match.ComponentsCount; ++i)
                    {
                        QuantMatchComponent qmc = match.GetComponent(i);
                        double val = qmc.Component.getMoverz();
                        if (valPrev == 0 || Math.Abs(valPrev - val) > 0.001)
                            uniqueMZs++;
                        components.Add(new quasanix.purifier_api.Utils.Pair<double, int>(val, i));
                        componentNamePairs.Add(new quasanix.purifier_api.Utils.Pair<string, int>(qmc.Component.getComponent(), i));
                        fileIndexPairs.Add(new quasanix.purifier_api.Utils.Pair<int, int>(qmc.HaveFileIndex ? qmc.ComponentFileIndexes[0] : -1, i));
                        valPrev = val;
                    }

                    // With several m/z values, components are drawn in ascending m/z. With a
                    // single value, the component indexes are reordered by each component's first
                    // file index, or -1 when it has none, and the m/z entries in Item1 are left as
                    // they were.
                    if (uniqueMZs > 1)
                    {
                        components.Sort(doublePairCompare);
                    }
                    else
                    {
                        fileIndexPairs.Sort(intPairCompare);
                        for (int i = 0; i < fileIndexPairs.Count; ++i)
                            components[i].Item2 = fileIndexPairs[i].Item2;
                    }

                    var csdata = match.QuantMatch.getChargeStateData();

                    //don't notify user not available as it makes no sense with average ISF
                    //only notify for single when quantifying peptide has no ms_ms
                    double startRange = 0;
                    double endRange = 0;

                    // The charge-state m/z range is required only for quant results that are
                    // neither average nor replicate; without it a warning is shown and the method
                    // returns, with the finally block still repainting.
                    if (false == ProjectDocument.LoadedSearch.QuantitationResults.IsAverage &&
                        false == ProjectDocument.LoadedSearch.QuantitationResults.IsReplicate &&
                        csdata.GetMZRange(out startRange, out endRange) == false)
                    {
                        parentWindow_.DisplayWarningMessage("Unable to extract charge state m/z range");
                        return;
                    }

                    double left = 0;
                    double right = 0;

                    elutionTimeShift_ = match.Search.QuantitationMethod.haveIntegration() && match.Search.QuantitationMethod.getIntegration().haveAllowElutionShift()
                        ? match.Search.QuantitationMethod.getIntegration().isAllowElutionShift() : false;

                    List<XIC> pairXICs = new List<XIC>();

                    // left and right end up as the smallest first-point and largest last-point
                    // retention over all XICs; 0 is treated as not yet set.
                    for (int i = 0; i < components.Count; ++i)
                    {
                        int componentIndex = components[i].Item2;

                        QuantMatchComponent current = match.GetComponent(componentIndex);
                        bool precursor = current == match.LightComponent;
                        bool timeAlignId = ProjectDocument.XICManager.IsAlignMode;

                        using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                        {
                            using (new WaitCursor())
                            {
                                foreach (var xic in current.GetXICs(startRange, endRange, precursor, timeAlignId))
                                {
                                    if (xic != null)
                                    {
                                        pairXICs.Add(xic);

                                        int startScanIndex, startScanId;
                                        double retention, moverz;
                                        xic.GetPoint(0, out retention, out moverz, out startScanIndex, out startScanId);
                                        if (left == 0 || retention < left)
                                        {
                                            left = retention;
                                        }
                                        xic.GetPoint(xic.Count - 1, out retention, out moverz, out startScanIndex, out startScanId);
                                        if (right == 0 || retention > right)
                                        {
                                            right = retention;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //XIC drawing disabled or none creatable
                    if (pairXICs.Count > 0)
                    {
                        int mostIntenseXICIndex = 0;

                        // Picks the reference XIC. For replicate quantitation it is the loaded
                        // source's position or ActiveProjectIndex minus one, clamped to 0.
                        // Otherwise it is the XIC with the greatest TotalIntensity, where ties
                        // keep the earlier one.
                        if (ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_QUANTITATION)
                        {
                            //note - *different* experiments in different fractions will 'always' use this route
                            if (match.Search.QuantitationMethod.IsReplicate())
                            {
                                var memEfficMatch = match as MemoryEfficientReplicateQuantMatch;
                                if (memEfficMatch.IsFractionated)
                                {
                                    if (memEfficMatch.IsSourceLoaded)
                                        mostIntenseXICIndex = match.GetSource().IndexOf(memEfficMatch.GetLoadedSource());
                                    else
                                        mostIntenseXICIndex = 0;

                                    if (mostIntenseXICIndex < 0)
                                        mostIntenseXICIndex = 0;
                                }
                                else
                                {
                                    mostIntenseXICIndex = ProjectDocument.ActiveProjectIndex - 1;
                                    if (mostIntenseXICIndex < 0)
                                        mostIntenseXICIndex = 0;
                                }
                            }
                            else
                            {
                                int? mostIntenseXICIndexMemEffic = null;
                                double? maxIntensity = null;
                                for (int i = 0; i < pairXICs.Count; ++i)
                                {
                                    double intensity = pairXICs[i].TotalIntensity();
                                    if (mostIntenseXICIndexMemEffic == null || intensity > maxIntensity)
                                    {
                                        mostIntenseXICIndexMemEffic = i;
                                        maxIntensity = intensity;
                                    }
                                }

                                if (mostIntenseXICIndexMemEffic != null)
                                    mostIntenseXICIndex = mostIntenseXICIndexMemEffic.Value;
                            }
                        }
                        else
                        {
                            //find the xic that is the most intense
                            int? mostIntenseXICIndexHistol = null;
                            double? maxIntensity = null;
                            for (int i = 0; i < pairXICs.Count; ++i)
                            {
                                double intensity = pairXICs[i].TotalIntensity();
                                if (mostIntenseXICIndexHistol == null || intensity > maxIntensity)
                                {
                                    mostIntenseXICIndexHistol = i;
                                    maxIntensity = intensity;
                                }
                            }

                            if (mostIntenseXICIndexHistol != null)
                                mostIntenseXICIndex = mostIntenseXICIndexHistol.Value;
                        }

                        if (ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_QUANTITATION &&
                            match.Search.QuantitationMethod.IsReplicate())
                        {
                            // When the reference XIC has a non-zero shift, the XICs are
                            // time-aligned to it before being added, and the bounds are recomputed
                            // from the aligned points.
                            if (pairXICs[mostIntenseXICIndex].ShiftValue != null && pairXICs[mostIntenseXICIndex].ShiftValue != 0)
                            {
                                left = 0;
                                right = 0;

                                ProjectDocument.XICManager.TimeAlignXICs(pairXICs.ToArray(), mostIntenseXICIndex);
                                ProjectDocument.XICManager.AddXICs(pairXICs.ToArray());

                                foreach (var pairXIC in pairXICs)
                                {
                                    int startScanIndex, startScanId;
                                    double retention, moverz;
                                    pairXIC.GetPoint(0, out retention, out moverz, out startScanIndex, out startScanId);
                                    if (left == 0 || retention < left)
                                    {
                                        left = retention;
                                    }
                                    pairXIC.GetPoint(pairXIC.Count - 1, out retention, out moverz, out startScanIndex, out startScanId);
                                    if (right == 0 || retention > right)
                                    {
                                        right = retention;
                                    }
                                }
                            }
                            else
                            {
                                ProjectDocument.XICManager.AddXICs(pairXICs.ToArray());
                            }
                        }
                        else
                        {
                            ProjectDocument.XICManager.AddXICs(pairXICs.ToArray());
                        }

                        // Skipped while SuppressXICPeakScanSelection is set or no most intense
                        // scan is found in the reference XIC.
                        if (SuppressXICPeakScanSelection == false && pairXICs[mostIntenseXICIndex].FindMostIntenseScanId(true, out purifierScanId, out mdroScanId))
                        {
                            ISource source = null;
                            //in an isf project we want to ensure we "go to" a scan in the selected source therefore only if we are 
                            //regular ms we do this same check for the entire 'listmgr' ("result" is using that now)
                            if (ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_SINGLE_RUN)
                            {
                                // For single-run projects the scan's SourceId is treated as
                                // one-based into GetAllSources, so SourceId 1 picks the first
                                // source.
                                int sourceID = (ProjectDocument.ProjectManager.GetProject(1).ProjectScans.get_Scan(purifierScanId) as mdroapi.Scan).SourceId;
                                source = ProjectDocument.ProjectManager.GetAllSources()[sourceID - 1];
                            }
                            else
                            {
                                source = currentSource_;
                            }

                            if (source != null)
                            {
                                var scan = source.FindScanById(mdroScanId);
                                if (scan != null)
                                {
                                    ScanViewerPane quantMatchHitlist;
                                    PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(match.Search.ProjectManager, out quantMatchHitlist);

                                    // Centroid matching is on by default and is turned off for
                                    // ion-mobility formats when the quantitation method supports
                                    // ion-mobility filtering.
                                    bool centroidMatching = true;
                                    if (PurifierApiExtensionMethods.MdroExtensionMethods.DoesFormatHaveIonMobility(source.Format))
                                        centroidMatching = !match.Search.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering();

                                    if (quantMatchHitlist != null)
                                    {
                                        // Clearing currentScan_ keeps the CurrentScan setter's
                                        // same-scan early return from skipping this scan when it
                                        // is shown.
                                        if (currentScan_ == scan)
                                            currentScan_ = null;

                                        ProjectDocument.SetSuppressClearQuantXICs(true);
                                        var spectrum = new DppSppScan(scan, match, centroidMatching);

                                        if (ProjectDocument.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_QUANTITATION &&
                                            match.Search.QuantitationMethod.IsReplicate())
                                        {
                                            var memEfficMatch = match as MemoryEfficientReplicateQuantMatch;
                                            if (memEfficMatch.IsFractionated)
                                            {
                                                // IndexOf plus one maps the loaded source to its
                                                // fraction pane; -1 for a missing source becomes 0,
                                                // and then the pane is not changed.
                                                int? activeFractionIndex = memEfficMatch.GetSource().IndexOf(ProjectDocument.ProjectManager.GetLoadedSource()) + 1;
                                                if (activeFractionIndex > 0)
                                                {
                                                    ScanViewer.ActivePane = activeFractionIndex.Value;
                                                    ScanViewer.CursorPos = scan.MdroScanId;
                                                    ScanViewer.Invalidate();
                                                }
                                            }
                                            else
                                            {
                                                int? activeProjIndex = ProjectDocument.ProjectManager.GetActiveProjectIndex();
                                                if (activeProjIndex != null && ScanViewer.ActivePane != activeProjIndex.Value)
                                                {
                                                    ScanViewer.ActivePane = activeProjIndex.Value;
                                                    ScanViewer.CursorPos = scan.MdroScanId;
                                                    ScanViewer.Invalidate();
                                                }
                                            }
                                        }

                                        //set redrawing = false as inserting the new XIC forces a full view update
                                        quantMatchHitlist.ShowSpectrum(spectrum, false, false, false);

                                        match.Search.ProjectManager.GetProjectDocument().Application.ExplorerTreesManager.SelectedScan = scan;
                                    }
                                }
                            }
                        }

                        // Restores the pane chosen at the start, after the XIC panes were added.
                        ScanViewer.ActivePane = paneNum;
                    }

                    //After setting current scan so that view range is set afterwards
                    double offset = (right - left) * 0.05;
                    // 'safe' ~10s scan injection time
                    if (offset < 10)
                        offset = 10;
                    setViewRegion(left - offset, right + offset);

                    // The caption combines the source title with the match sequence and charge in
                    // brackets.
                    parentLayoutPanel_.Caption = String.Format("{0} - {1}", CurrentSource.GetWindowTitle(),
                        string.Format("{0}({1})", match.Sequence, match.Charge));
                }
            }
            catch (Exception ex)
            {
                PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.GUI);
            }
            finally
            {
                if (ScanViewerTic != null)
                {
                    ScanViewerTic.Invalidate();
                    ScanViewerTic.RequestRefresh();
                }
            }
        }


        /// <summary>
        /// Method that is called from the ScanViewManager when this particular application instance
        /// is requested to remove itself from being able to process any events from the 
        /// ScanViewManager and it's registered spectrum views.
        /// </summary>
        internal virtual void ClearProjectDocument(lib.GUIProjectDocument document)
        {
            // Acts only for the document belonging to this view's manager. Setting the manager to
            // null deletes all panes and unsubscribes from that document, and preferences are not
            // reapplied.
            if (document != null && document.ProjectManager == ProjectManager)
            {
                ProjectManager = null;

                if (ScanViewerTic != null && !ScanViewerTic.IsDisposed)
                    ScanViewerTic.RequestRefresh();
            }
        }

        /// <summary>
        /// Ascending order by the double key, used to sort components by m/z.
        /// </summary>
        private static int doublePairCompare(Pair<double, int> t1, Pair<double, int> t2)
        {
            return t1.Item1.CompareTo(t2.Item1);
        }

        /// <summary>
        /// Ascending order by the int key, used to sort components by file index.
        /// </summary>
        private static int intPairCompare(Pair<int, int> t1, Pair<int, int> t2)
        {
            return t1.Item1.CompareTo(t2.Item1);
        }


        #region IDisposable Support
        /// <summary>
        /// Runs the full disposal and tells the runtime no finaliser is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The viewer's panes are deleted and the viewer disposed only when the wrapper control
        /// still exists and is not disposed. References are released and the owned TIC is disposed.
        /// The flag is set last, so repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                if (disposing)
                {
                    if (scanViewAx_ != null && !scanViewAx_.IsDisposed)
                    {
                        ScanViewerTic.DeleteAllPanes();
                        ScanViewerTic.Dispose();
                    }
                }

                projectManager_ = null;
                currentSource_ = null;
                ticRanges_ = null;
                scanViewAx_ = null;

                if (currentTIC_ != null)
                    currentTIC_.Dispose();
                currentTIC_ = null;
                currentScan_ = null;
                currentSource_ = null;
                parentLayoutPanel_ = null;
                parentWindow_ = null;

                ClearDynamicFields();
                ClearDynamicPropertyChanged();

                // Note disposing has been done.
                disposedValue_ = true;
            }
        }
        #endregion
    }
}

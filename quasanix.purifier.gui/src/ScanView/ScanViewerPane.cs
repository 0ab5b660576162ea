/*
 * Shows mass spectra in a multi-pane viewer control, one spectrum per pane, with optional peak
 * lists and overlays for peptide, protein, sequence-tag, de novo and MS1 quantitation (SPP and
 * DPP) data. ShowSpectrum is the main entry point. It decides whether a request is really new,
 * then either reuses the active pane or appends a pane, loads the spectrum, and hands the overlays
 * to ShowPeakList, ShowPeptideMatch, ShowProteinMatch and the per-pane ScanPane objects. Three
 * dictionaries keyed by pane index (sources, peak lists, precursor indexes) and the ScanPane list
 * must stay in step with the control's pane numbering, and DeletePane shifts them down after a
 * deletion. Display preferences come from the project document of the current spectrum, or from
 * application settings when there is none, and later option changes arrive through
 * ProjectDocument_PropertyChanged. SPP and DPP data are cached in fields, cleared before each new
 * spectrum and refilled by updateQuantMatch.
 */
using ScanViewLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using quasanix.purifier_api;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.msparser;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using RoverLibLib;
using quasanix.purifier.gui.Trees;
using DevExpress.Xpf.LayoutControl;
using quasanix.purifier.gui.Toolkits;
using DevExpress.Xpf.Docking;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.xic;
using purifierapi = quasanix.purifier_api;
using System.Diagnostics.CodeAnalysis;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;
using Level_e = quasanix.msparser.ms_loggingmonitor.Level_e;

namespace quasanix.purifier.gui.ScanView
{
    /// <summary>
    /// We need additional variables and functionality for the xaml <see cref="DevExpress.Xpf.LayoutControl.LayoutPanel"/> code behind
    /// </summary>
    public class ScanViewerPane : ScanViewAxWrapper, INotifyPropertyChanged, System.IDisposable
    {
        /// <summary>
        /// Backing field for CurrentSpectrum, and the root from which ProjectDocument is derived.
        /// ShowSpectrum's inner finally block writes it directly, so it can change without passing
        /// the setter's comparison logic.
        /// </summary>
        ISpectrumSource currentSpectrum_;
        /// <summary>
        /// Maps each pane index to the spectrum source shown in that pane. It stays null until
        /// ShowSpectrum first shows a non-null spectrum, which is why most readers check it for
        /// null first. Its keys must match the control's pane indexes, and DeletePane renumbers
        /// them after a deletion. Dispose sets it back to null.
        /// </summary>
        Dictionary<int, purifierapi.ISpectrumSource> mMultiScanSources_;
        /// <summary>
        /// Maps each pane index to the native peak list attached to that pane. showMDROPeakList
        /// creates it and TryGetPanePeakLists reads it. ShowSpectrum drops the whole dictionary
        /// when it is given a null source.
        /// </summary>
        Dictionary<int, IPeakList> mMultiScanPeakLists_;
        /// <summary>
        /// Runs parallel to mMultiScanPeakLists_ and holds each attached peak list's PrecursorIndex
        /// under the same pane key. When a pane has a peak list but no entry here,
        /// TryGetPanePeakLists reports 1.
        /// </summary>
        Dictionary<int, int> mMultiScanPeakListPrecursorIndexes_;
        /// <summary>
        /// Holds one ScanPane per pane index. GetRoverLibManagersForPane creates them lazily and
        /// finds them by their Pane property rather than by list position, so the order of the list
        /// carries no meaning.
        /// </summary>
        List<ScanPane> mRoverLibManagers_;
        /// <summary>
        /// Watches the layout panel's Caption property and forwards each change to the main
        /// window's menu helper. ShowSpectrum creates it once, the first time it finds the panel
        /// hidden, and Dispose releases it.
        /// </summary>
        PropertyChangeNotifier captionChangeNotifier_;
        /// <summary>
        /// Cached SPP peak list for the current quant match. Null means "not loaded", and
        /// updateQuantMatch uses that as its signal to fetch SPP data while SPP display is on.
        /// </summary>
        IPeakList4 sppPeaks_;
        /// <summary>
        /// Mass marks that GetSPPPeak fills by reference. They are passed, together with sppPeaks_
        /// and selectedSPPPeaks_, to the active ScanPane when SPP information is shown.
        /// </summary>
        List<MassMark> sppMarks_;
        /// <summary>
        /// Runs parallel to the SPP peaks and holds one selection flag per peak.
        /// clearCurrentQuantMatch resets it to an empty list rather than null.
        /// </summary>
        List<bool> selectedSPPPeaks_;
        /// <summary>
        /// DPP traces for the current quant match. An empty list means "not loaded". The
        /// constructor creates it, clearCurrentQuantMatch empties it in place, and updateQuantMatch
        /// replaces it with a new list when DPP data is fetched. ShowSpectrum reads its Count
        /// without checking for null.
        /// </summary>
        List<IRoverXYTrace> dppTraces_;
        /// <summary>
        /// First DPP peak list returned with the DPP traces. It can stay null even when traces
        /// exist, because the peak collection may be empty.
        /// </summary>
        IPeakList4 dppPeaks_;
        /// <summary>
        /// Set only at the end of Dispose(bool). It turns any repeated disposal into a no-op and
        /// makes IsDisposed report true whatever the base class says.
        /// </summary>
        bool disposedValue_;

        /// <summary>
        /// Reports true once this pane has been disposed, otherwise defers to the base wrapper, so
        /// either level of teardown is visible to callers.
        /// </summary>
        internal override bool IsDisposed { 
            get
            {
                if (this.disposedValue_)
                {
                    return true;
                }
                else
                {
                    return base.IsDisposed;
                }
            }
        }

        /// <summary>
        /// Walks from the current spectrum to its source, project, project manager and document on
        /// every read, with nothing cached. The value therefore changes as soon as currentSpectrum_
        /// changes, and it is null when there is no current spectrum or the spectrum has no source.
        /// </summary>
        internal override GUIProjectDocument ProjectDocument
        {
            get
            {
                try
                {
                    // If any link in the Source, Project or ProjectManager chain is missing, the
                    // resulting NullReferenceException is treated as meaning there is no document.
                    if (CurrentSpectrum != null && CurrentSpectrum.GetSource() != null)
                    {
                        return CurrentSpectrum.GetSource().Project.ProjectManager.GetProjectDocument();
                    }
                }
                catch (NullReferenceException)
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Used by updateQuantMatch and ShowSpectrum to decide whether SPP data must be loaded and
        /// drawn. It is false when the active pane's ScanPane reports SPP display as off.
        /// </summary>
        internal bool DisplaySPP
        {
            get
            {
                // Both DisplaySPP and DisplayDPP reflect only the active pane's ScanPane.
                var mgr = this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane);
                if (mgr != null)
                {
                    return mgr.DisplaySPP;
                }
                return false;
            }
        }

        /// <summary>
        /// Like DisplaySPP, but reports the active pane's DPP display flag. When both are on,
        /// ShowSpectrum zooms to the DPP range.
        /// </summary>
        internal bool DisplayDPP
        {
            get
            {
                var mgr = this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane);
                if (mgr != null)
                {
                    return mgr.DisplayDPP;
                }
                return false;
            }
        }

        /// <summary>
        /// The setter stores a new value only when it counts as a real change, and raises
        /// PropertyChanged only in that case. That event drives the caption update in
        /// scanViewerPane_PropertyChanged. Assigning the instance that is already current changes
        /// nothing and raises nothing. A null value clears the spectrum only when one was set.
        /// </summary>
        public purifierapi.ISpectrumSource CurrentSpectrum
        {
            get { return this.currentSpectrum_; }
            set
            {
                // Stays false unless one of the branches below decides the value differs. Both the
                // assignment to currentSpectrum_ and the PropertyChanged call depend on it.
                bool change = false;
                // The document must be captured before currentSpectrum_ is replaced, because
                // ProjectDocument is derived from the current spectrum.
                var oldDoc = this.ProjectDocument;
                // A change is detected in several stages: null versus non-null, a different
                // runtime type, a different Scan source or MDRO scan, a different underlying
                // spectrum, and finally a different peptide, protein or quant match on the same
                // spectrum.
                if ((value == null && this.currentSpectrum_ != null) || (this.currentSpectrum_ == null && value != null))
                {
                    this.currentSpectrum_ = value;
                    change = true;
                }
                else if ((this.currentSpectrum_ != null && value != null) && this.currentSpectrum_.GetType() != value.GetType())
                {
                    this.currentSpectrum_ = value;
                    change = true;
                }
                else if ((this.currentSpectrum_ != null && value != null) && this.currentSpectrum_ is purifierapi.Scan)
                {
                    // Two Scan objects that share the same Source and MdroScan are treated as
                    // equal even when they are different instances, so currentSpectrum_ keeps the
                    // older object.
                    if ((this.currentSpectrum_ as purifierapi.Scan).Source != (value as purifierapi.Scan).Source ||
                        (this.currentSpectrum_ as purifierapi.Scan).MdroScan != (value as purifierapi.Scan).MdroScan)
                    {
                        this.currentSpectrum_ = value;
                        change = true;
                    }
                }
                else if ((this.currentSpectrum_ != null && value != null) && this.currentSpectrum_.ToSpectrum() != value.ToSpectrum()) 
                {
                    this.currentSpectrum_ = value;
                    change = true;
                }
                else if ((this.currentSpectrum_ != null && value != null) && this.currentSpectrum_.ToSpectrum() == value.ToSpectrum())
                {
                    // The spectrum is the same here, so only the attached match can differ. Mixed
                    // kinds, such as a peptide replaced by a plain scan, always count as a change.
                    if (this.currentSpectrum_ is IPeptideSource || this.currentSpectrum_ is IProteinSource || value is IPeptideSource || value is IProteinSource || value is DppSppScan)
                    {
                        if (this.currentSpectrum_ is IPeptideSource && value is IPeptideSource)
                        {
                            // Example: two peptide sources on the same spectrum whose ToPeptide
                            // results compare equal leave change false, so the older instance
                            // stays stored.
                            if ((this.currentSpectrum_ as IPeptideSource).ToPeptide() != (value as IPeptideSource).ToPeptide())
                            {
                                change = true;
                            }
                        }
                        else if (this.currentSpectrum_ is IProteinSource && value is IProteinSource)
                        {
                            if ((this.currentSpectrum_ as IProteinSource).ToProtein() != (value as IProteinSource).ToProtein())
                            {
                                change = true;
                            }
                        }
                        else if (this.currentSpectrum_ is DppSppScan && value is DppSppScan)
                        {
                            // Two DppSppScan values on the same spectrum differ only when their
                            // peptides carry different quant matches.
                            if ((this.currentSpectrum_ as DppSppScan).QuantitationPeptide.QuantMatch != (value as DppSppScan).QuantitationPeptide.QuantMatch)
                            {
                                change = true;
                            }
                        }
                        else
                        {
                            // Reached when at most one side is a peptide, protein or DppSppScan of
                            // a matching kind, for example a protein source replaced by a
                            // DppSppScan on the same spectrum.
                            change = true;
                        }
                        // The value is stored only after the kind-specific comparison, so an equal
                        // match keeps the earlier instance.
                        if (change)
                        {
                            this.currentSpectrum_ = value;
                        }
                    }
                }

                // Display preferences come from the owning project document. When the spectrum
                // moves to a different project, or to none, the colours and settings are reapplied
                // from that project or from the defaults.
                if (oldDoc != this.ProjectDocument)
                {
                	ApplyPrefs();
                	this.ScanViewer.RequestRefresh();
                }
                
                // The notification is raised after the preferences step, so the caption handler
                // sees the new spectrum with its document settings already applied.
                if(change)
                {
                    RaisePropertyChanged("CurrentSpectrum");
                }
            }
        }

        /// <summary>
        /// A DppSppScan yields its wrapped Scan, so code that asks for the current scan also sees
        /// quant views. Any other kind of source gives null.
        /// </summary>
        public purifierapi.Scan CurrentScan
        {
            get
            {
                if (this.currentSpectrum_ != null && this.currentSpectrum_ is purifierapi.Scan)
                {
                    return this.currentSpectrum_ as purifierapi.Scan;
                }
                else if (this.currentSpectrum_ != null && this.currentSpectrum_ is DppSppScan)
                {
                    return (this.currentSpectrum_ as DppSppScan).Scan;
                }
                else
                {
                    return null;
                }
            }
            // Routed through CurrentSpectrum, so the same change rules and notifications apply,
            // and assigning null clears the spectrum.
            set
            {
                this.CurrentSpectrum = value;
            }
        }

        /// <summary>
        /// Returns only a SummedScan itself. Any other kind of current spectrum gives null. The
        /// setter goes through CurrentSpectrum.
        /// </summary>
        public purifierapi.SummedScan CurrentSummedScans
        {
            get
            {
                if (this.currentSpectrum_ != null && this.currentSpectrum_ is purifierapi.SummedScan)
                {
                    return this.currentSpectrum_ as purifierapi.SummedScan;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.CurrentSpectrum = value;
            }
        }

        /// <summary>
        /// The own PropertyChanged handler is attached before the first pane exists, so every later
        /// CurrentSpectrum change updates the caption. dppTraces_ starts as an empty list so that
        /// ShowSpectrum can read its Count directly.
        /// </summary>
        public ScanViewerPane()
            : base()
        {
            // The control and its first pane must exist before anything touches ScanViewer.
            this.scanViewAx_ = new ScanViewAx.ScanViewAxControl();
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.scanViewerPane_PropertyChanged);
            this.createPane(1);
            (this.ScanViewer as System.ComponentModel.ISupportInitialize).BeginInit();
            // PaneChange keeps CurrentSpectrum in step with whichever pane the control reports as
            // active, by way of UpdateSelectedPane.
            this.ScanViewer.PaneChange += new AxScanViewLib._IScanViewerEvents_PaneChangeEventHandler(this.scanViewer_PaneChange);
            this.dppTraces_ = new List<IRoverXYTrace>();
        }

        /// <summary>
        /// After the base class creates the pane, region selection and region zoom are enabled,
        /// point selection and continuous zoom are disabled, and preferences are applied.
        /// ShowSpectrum's multiselect branch calls this before it makes the new pane active.
        /// </summary>
        protected override void createPane(int group)
        {
            base.createPane(group);

            this.ScanViewer.set_EnableFeature(Features.FEATURE_POINTSELECTION, false);
            this.ScanViewer.set_EnableFeature(Features.FEATURE_REGIONSELECTION, true);
            this.ScanViewer.set_EnableFeature(Features.FEATURE_REGIONZOOM, true);
            this.ScanViewer.set_EnableFeature(Features.FEATURE_CONTINUOUSZOOM, false);
            this.ApplyPrefs();
        }

        /// <summary>
        /// Copies the font, colours, drawing method, charge-state and distance setup, Y
        /// auto-arrange, number format and mass deltas to the control. Values come from the current
        /// document's DistillerData when there is a document, otherwise from application settings.
        /// The finally refresh runs even when reading a preference throws, and the exception still
        /// reaches the caller.
        /// </summary>
        private void ApplyPrefs()
        {
            try
            {
                if (this.ProjectDocument != null)
                {
                    // sopts is the project manager's DistillerData. GeneralPrefs supplies the
                    // font, residue colours and decimals, ScanPrefs the viewer colours and layout,
                    // and MassDeltaPrefs the deltas.
                    var sopts = this.ProjectDocument.ProjectManager.DistillerData;
                    this.ScanViewer.FontSize = sopts.GeneralPrefs.FontSize;
                    this.ScanViewer.BackgroundColour = sopts.ScanPrefs.GetBackgroundColour();
                    this.ScanViewer.TextColour = sopts.ScanPrefs.GetTextColour();
                    this.ScanViewer.GridColour = sopts.ScanPrefs.GetGridColour();
                    this.ScanViewer.ScanColour = sopts.ScanPrefs.GetScanColour();
                    this.ScanViewer.ShowSlider = sopts.ScanPrefs.OverView;
                    this.ScanViewer.DrawMethod = sopts.ScanPrefs.GetDrawMethod();
                    this.ScanViewer.ChargeStateColour = sopts.ScanPrefs.GetChargeStateColour();
                    this.ScanViewer.ChargeStateSetup(sopts.ScanPrefs.MaxCharge, sopts.ScanPrefs.ChargeTicks);
                    this.ScanViewer.DistanceSetup(sopts.ScanPrefs.ChargeDistance);
                    this.ScanViewer.ResidueColour = sopts.GeneralPrefs.GetResidueColour();
                    this.ScanViewer.ModifiedResidueColour = sopts.GeneralPrefs.GetModifiedResidueColour();
                    this.ScanViewer.AutoArrangeY = sopts.ScanPrefs.AutoArrange;
                    // The format string is printf-style, not .NET style. For example, with 4
                    // decimals it produces "%.4f".
                    this.ScanViewer.NumberAppearance(String.Format("%.{0}f", sopts.GeneralPrefs.NumDeciScan));
                    // SetMassDeltas visits every pane, whereas the property writes above go to the
                    // control once.
                    this.SetMassDeltas(sopts.MassDeltaPrefs);
                }
                else
                {
                    this.ScanViewer.FontSize = Properties.Settings.Default.FontSize;
                    this.ScanViewer.BackgroundColour = Properties.Settings.Default.clrScanBackground;
                    this.ScanViewer.TextColour = Properties.Settings.Default.clrScanText;
                    this.ScanViewer.GridColour = Properties.Settings.Default.clrScanGrid;
                    this.ScanViewer.ScanColour = Properties.Settings.Default.clrScanScan;
                    this.ScanViewer.ShowSlider = Properties.Settings.Default.ScanShowOverView;
                    // The drawing method is read through the settings indexer by key and cast to
                    // the control's DrawMethods enumeration.
                    this.ScanViewer.DrawMethod = (ScanViewLib.DrawMethods)Properties.Settings.Default["dmScanDrawingMethod"];
                    this.ScanViewer.ChargeStateColour = Properties.Settings.Default.clrChargeState;
                    this.ScanViewer.ChargeStateSetup(Properties.Settings.Default.MaxChargeState, Properties.Settings.Default.ChargeStateTicks);
                    this.ScanViewer.DistanceSetup(Properties.Settings.Default.ChargeStateDistance);
                    this.ScanViewer.ResidueColour = Properties.Settings.Default.clrResidues;
                    this.ScanViewer.ModifiedResidueColour = Properties.Settings.Default.clrModResidues;
                    this.ScanViewer.AutoArrangeY = Properties.Settings.Default.AutoRangeYScan;
                    this.ScanViewer.NumberAppearance(String.Format("%.{0}f", Properties.Settings.Default.NumDeciScan));
                    // With no project, any mass deltas are cleared by passing two empty arrays.
                    this.ScanViewer.SetMassDeltas(new object[0], new object[0]);
                }
            }
            finally
            {
                // Requested in finally so that a partly applied set of preferences is still
                // redrawn.
                this.ScanViewer.RequestRefresh();
            }
        }

        /// <summary>
        /// This function indirectly extends the ILists to include MDRO derived from a MassDeltaOption from the project (if there is one), and then applies a list of masses
        /// and a list of names to the ScanViewerControl
        /// </summary>
        public void SetMassDeltas(MassDeltaOptions opts)
        {
            // The control applies mass deltas to the active pane only. Each pane is therefore
            // activated in turn, and the original active pane is restored afterwards.
            int activePane = this.ScanViewer.ActivePane;
            // Example: with three panes and pane 1 active, the loop activates 0, 1 and 2 in turn,
            // then restores pane 1 after the loop.
            for (int pane = 0; pane < this.ScanViewer.NumPanes; pane++)
            {
                this.ScanViewer.ActivePane = pane;
                // Delta values and names are passed as parallel arrays of the same length and
                // order, with Item2 as the mass and Item1 as the name.
                var deltasVal = new object[opts.Deltas.Count];
                // An empty Deltas collection produces two arrays of length zero, which clears the
                // deltas in the same way ApplyPrefs does when there is no project.
                var deltaNames = new object[opts.Deltas.Count];
                int i = 0;
                foreach (var delta in opts.Deltas)
                {
                    //Add the new delta
                    deltasVal[i] = delta.Item2;
                    deltaNames[i] = delta.Item1;
                    i++;
                }
                this.ScanViewer.SetMassDeltas(deltasVal, deltaNames);
            }
            // ActivePane is written back only when it differs from the pane that was active on
            // entry, which is always true after the loop unless that pane was the last one
            // visited.
            if (this.ScanViewer.ActivePane != activePane)
            {
                this.ScanViewer.ActivePane = activePane;
            }
            // Recalculation is requested once, after every pane has received its deltas.
            this.ScanViewer.SetRecalc(true);
        }

        /// <summary>
        /// Returns true when the spectrum was displayed or a null source cleared the pane. Returns
        /// false when the request duplicates what is already shown or when display throws. The
        /// steps are: duplicate checks (skipped with forceUpdate), clearing the cached quant data
        /// and recomputing it, choosing or creating a pane, loading the spectrum, drawing the peak
        /// list and overlays, and finally making the source current and re-subscribing to its
        /// document. keepRange restores the previous zoom only in single-pane mode.
        /// </summary>
        public bool ShowSpectrum(purifierapi.ISpectrumSource spectrumSource, bool multiselect, bool keepRange, bool forceUpdate = false)
        {
            // Records whichever peak list was drawn, so that the outer finally block can publish
            // it as the document's current peak list.
            PeakList bcpPeakList = null;
            
            try
            {
                if (spectrumSource != null)
                {
                    // Unless forceUpdate is set, a request for a spectrum that is already shown,
                    // with the same peptide, protein, tag, de novo or quant match, is ignored and
                    // returns false.
                    if (!forceUpdate)
                    {
                        if (this.CurrentSpectrum != null)
                        {
                            // Either the same instance or the same underlying spectrum counts as
                            // "same spectrum". Whether the request is still new then depends on
                            // the kind of overlay compared below.
                            if (this.CurrentSpectrum == spectrumSource || this.CurrentSpectrum.ToSpectrum() == spectrumSource.ToSpectrum())
                            {
                                // Example: with peptide A on spectrum S shown, a request for
                                // peptide B on S continues and a request for A again returns
                                // false. A plain scan of S replaced by a peptide on S also
                                // continues, because only one side is a peptide.
                                if (spectrumSource is IPeptideSource || this.CurrentSpectrum is IPeptideSource)
                                {
                                    if (!(spectrumSource is IPeptideSource && this.CurrentSpectrum is IPeptideSource) ||
                                        (spectrumSource as IPeptideSource).ToPeptide() != (this.CurrentSpectrum as IPeptideSource).ToPeptide())
                                    {
                                        //we need to continue
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (spectrumSource is IProteinSource || this.CurrentSpectrum is IProteinSource)
                                {
                                    if (!(spectrumSource is IProteinSource && this.CurrentSpectrum is IProteinSource) ||
                                        (spectrumSource as IProteinSource).ToProtein() != (this.CurrentSpectrum as IProteinSource).ToProtein())
                                    {
                                        //we need to continue
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (spectrumSource is ISequenceTagProvider || this.CurrentSpectrum is ISequenceTagProvider)
                                {
                                    // Sequence tags and de novo solutions are compared by instance
                                    // only, so a different provider object on the same spectrum is
                                    // drawn again.
                                    if (spectrumSource != this.CurrentSpectrum)
                                    {
                                        //we need to continue
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (spectrumSource is IDeNovoSolutionProvider || this.CurrentSpectrum is IDeNovoSolutionProvider)
                                {
                                    if (spectrumSource != this.CurrentSpectrum)
                                    {
                                        //we need to continue
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (spectrumSource is DppSppScan)
                                {
                                    if (!(this.CurrentSpectrum is DppSppScan))
                                    {
                                        //we need to continue
                                    }
                                    else
                                    {
                                        var thisQuant = this.CurrentSpectrum as DppSppScan;
                                        var thatQuant = spectrumSource as DppSppScan;
                                        if (thisQuant.QuantitationPeptide.QuantMatch != thatQuant.QuantitationPeptide.QuantMatch)
                                        {
                                            //we need to continue
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    //same spectrum! we should not continue with the same spectrum
                                    return false;
                                }
                            }
                        }

                        //check the currentScan
                        if(this.CurrentScan != null && 
                           spectrumSource is purifierapi.Scan &&
                           this.CurrentScan.Source == (spectrumSource as purifierapi.Scan).Source &&
                           this.CurrentScan.MdroScan == (spectrumSource as purifierapi.Scan).MdroScan)
                        {
                            return false;
                        }
                    }
                    // The current peak list field is cleared up front. The outer finally block
                    // sets it again only if no display step has set it in the meantime.
                    if ((this.ProjectDocument != null) && this.ProjectDocument.IsDynamicFieldPresent(DynamicFieldNames.CURRENTPEAKLIST))
                    {
                        this.ProjectDocument.DeleteDynamicField(DynamicFieldNames.CURRENTPEAKLIST);
                    }
                    // In multiselect mode each new spectrum normally gets its own appended pane.
                    // The checks below prevent one spectrum, or one peptide or protein match, from
                    // occupying two panes.
                    if (multiselect)
                    {
                        // In multiselect mode, a spectrum that is already shown in a pane is not
                        // added again. That pane is activated instead.
                        if (this.mMultiScanSources_ != null && this.mMultiScanSources_.ContainsValue(spectrumSource))
                        {
                            // GetKeysForValue returns every pane key that holds this source. The
                            // first key returned is the pane that gets activated.
                            var panes = this.mMultiScanSources_.GetKeysForValue(spectrumSource);
                            if (panes != null && panes.Count() > 0)
                            {
                                // When the active pane already shows the spectrum, nothing is
                                // changed and the request still returns false.
                                if (!panes.Contains(this.ScanViewer.ActivePane))
                                {
                                    this.ScanViewer.ActivePane = panes.First();
                                    this.UpdateSelectedPane();
                                    this.ScanViewer.SetRecalc(true);
                                }
                                //let's not add this spectrum, it already exists
                                return false;
                            }
                        }
                        else if (this.mMultiScanSources_ != null)
                        {
                            // A peptide or protein that matches one shown in a pane counts as a
                            // duplicate even if it is a different source object. The lowest
                            // matching pane is chosen.
                            if (spectrumSource is IPeptideSource ||
                                spectrumSource is IProteinSource)
                            {
                                List<int> potentialPanes = new List<int>();
                                foreach (int pane in this.mMultiScanSources_.Keys)
                                {
                                    bool same = false;
                                    if (this.mMultiScanSources_[pane] is IPeptideSource &&
                                        spectrumSource is IPeptideSource)
                                    {
                                        same = (this.mMultiScanSources_[pane] as IPeptideSource).ToPeptide() == (spectrumSource as IPeptideSource).ToPeptide();
                                    }
                                    else if (this.mMultiScanSources_[pane] is IProteinSource &&
                                             spectrumSource is IProteinSource)
                                    {
                                        same = (this.mMultiScanSources_[pane] as IProteinSource).ToProtein() == (spectrumSource as IProteinSource).ToProtein();
                                    }
                                    if (same)
                                    {
                                        potentialPanes.Add(pane);
                                    }
                                }
                                if (potentialPanes.Count > 0)
                                {
                                    if (!potentialPanes.Contains(this.ScanViewer.ActivePane))
                                    {
                                        // Sorting makes the lowest matching pane index win. For
                                        // example, matches in panes 4 and 2 activate pane 2.
                                        potentialPanes.Sort();
                                        this.ScanViewer.ActivePane = potentialPanes[0];
                                        this.UpdateSelectedPane();
                                        this.ScanViewer.SetRecalc(true);
                                    }
                                    //let's not add this spectrum, it already exists
                                    return false;
                                }
                            }
                        }
                    }
                    // On a forced refresh, the pane's own quant match is pushed back to the
                    // document first, because updateQuantMatch below reads the document's current
                    // match.
                    if (forceUpdate)
                    {
                        var roverLibMgr = this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane);
                        if (roverLibMgr != null && roverLibMgr.CurrentMS1QuantMatch != null)
                        {
                            this.ProjectDocument.SilentlySetCurrentQuantMatch(roverLibMgr.CurrentMS1QuantMatch);
                        }
                    }
                    // Cached SPP and DPP data belongs to the previous spectrum, so it is discarded
                    // before quant data is recomputed for the new one.
                    this.clearCurrentQuantMatch();
                    // The document is taken from the new spectrum itself, because ProjectDocument
                    // still reflects the previous spectrum until the inner finally block replaces
                    // currentSpectrum_. In DPP mode updateQuantMatch may assign a summed scan to
                    // CurrentSpectrum, and that finally block then sets currentSpectrum_ back to
                    // spectrumSource.
                    this.updateQuantMatch(spectrumSource.GetSource().Project.ProjectManager.GetProjectDocument(), spectrumSource);
                    var projectDoc = this.ProjectDocument;
                    // The wait cursor is shown for the whole loading phase and is removed when the
                    // using block exits, including on the early returns and exceptions inside it.
                    using(new WaitCursor())
                    {
                        try
                        {
                            if (!multiselect)
                            {
                                if (this.mMultiScanSources_ == null)
                                {
                                    this.mMultiScanSources_ = new Dictionary<int, purifierapi.ISpectrumSource>();
                                }
                                // In single mode the active pane is reused: its spectrum entry is
                                // replaced, and its traces and peak-list lookups are dropped.
                                this.mMultiScanSources_[this.ScanViewer.ActivePane] = spectrumSource;

                                // Filled by GetViewRegion before the traces are deleted, and used
                                // only when keepRange is set.
                                double oldStart;
                                double oldEnd;

                                // The old range is read before the traces are deleted so it can be
                                // restored when keepRange is set. A start or end of 0 or less is
                                // taken to mean there was no usable range.
                                this.ScanViewer.GetViewRegion(out oldStart, out oldEnd);

                                this.ScanViewer.DeleteTrace(-1);
                                this.ScanViewer.AddPeaklist(null);
                                if (this.mMultiScanPeakLists_ != null && this.mMultiScanPeakLists_.ContainsKey(this.ScanViewer.ActivePane))
                                {
                                    this.mMultiScanPeakLists_.Remove(this.ScanViewer.ActivePane);
                                }
                                if (this.mMultiScanPeakListPrecursorIndexes_ != null && this.mMultiScanPeakListPrecursorIndexes_.ContainsKey(this.ScanViewer.ActivePane))
                                {
                                    this.mMultiScanPeakListPrecursorIndexes_.Remove(this.ScanViewer.ActivePane);
                                }
                                // The pane is given the native spectrum behind the source, so
                                // every source kind is drawn from the same spectrum object that
                                // its overlays refer to.
                                this.ScanViewer.SetSpectrum(spectrumSource.ToSpectrum().MdroSpectrum);
                                this.ScanViewer.ShowTrace(0, true);

                                // Example: a previous view of 400 to 800 with keepRange set is
                                // applied again to the new spectrum. If the previous start was 0,
                                // the new spectrum keeps the control's own range.
                                if (keepRange && oldStart > 0 && oldEnd > 0)
                                {
                                    this.ScanViewer.ViewRegion(oldStart, oldEnd);
                                }
                            }
                            else
                            {
                                if (this.mMultiScanSources_ == null)
                                {
                                    this.mMultiScanSources_ = new Dictionary<int, purifierapi.ISpectrumSource>();
                                }
                                // New panes are appended, so the new pane's index equals the old
                                // pane count.
                                int pane = this.ScanViewer.NumPanes;
                                // The index is passed to createPane before it becomes active, so
                                // the features and preferences that createPane sets are in place
                                // when the spectrum arrives.
                                this.createPane(pane);
                                this.ScanViewer.ActivePane = pane;
                                this.mMultiScanSources_[pane] = spectrumSource;
                                // Any stale lookups under the new index are removed, so
                                // TryGetPanePeakLists reports nothing for this pane until a peak
                                // list is attached.
                                if (this.mMultiScanPeakLists_ != null && this.mMultiScanPeakLists_.ContainsKey(this.ScanViewer.ActivePane))
                                {
                                    this.mMultiScanPeakLists_.Remove(this.ScanViewer.ActivePane);
                                }
                                if (this.mMultiScanPeakListPrecursorIndexes_ != null && this.mMultiScanPeakListPrecursorIndexes_.ContainsKey(this.ScanViewer.ActivePane))
                                {
                                    this.mMultiScanPeakListPrecursorIndexes_.Remove(this.ScanViewer.ActivePane);
                                }
                                this.ScanViewer.SetSpectrum(spectrumSource.ToSpectrum().MdroSpectrum);
                                this.ScanViewer.ShowTrace(0, true);
                            }

                            // The caption is set directly here and again through the
                            // CurrentSpectrum notification raised in finally, so the panel shows
                            // the new title as soon as the spectrum is loaded.
                            if (this.parentLayoutPanel_ != null)
                            {
                                this.parentLayoutPanel_.Caption = spectrumSource.GetTitle();
                            }

                            // Show ScanView if hidden
                            if (parentLayoutPanel_.Visibility == System.Windows.Visibility.Hidden)
                            {
                                // BeginInvoke because we need to exit this function to raise this event
                                PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke(new Action(() => { this.LayoutPanel.Visibility = System.Windows.Visibility.Visible; }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                                bool isQuant = spectrumSource.GetSource().ScanCount > 1;
                                // The notifier is created only once for this pane's lifetime, on
                                // the first call that finds the panel hidden.
                                if (this.captionChangeNotifier_ == null)
                                {
                                    this.captionChangeNotifier_ = new PropertyChangeNotifier(this.LayoutPanel, BaseLayoutItem.CaptionProperty);
                                    this.captionChangeNotifier_.ValueChanged += this.parentWindow_.MenuHelper.ScanViewCaption_PropertyChanged;
                                }
                            }
                            // A closed panel is reopened, and it is given the control's host when
                            // it has no content or only a placeholder Grid.
                            if (this.parentLayoutPanel_ != null)
                            {
                                if (this.parentLayoutPanel_.IsClosed)
                                {
                                    this.parentLayoutPanel_.Closed = false;
                                }
                                if (this.parentLayoutPanel_.Content == null || this.parentLayoutPanel_.Content is System.Windows.Controls.Grid)
                                {
                                    this.parentLayoutPanel_.Content = this.ASDHost;
                                }
                            }


                            // Peptide and protein sources set up their own fragments and matches
                            // below. Every other kind of source has stale matches cleared here and
                            // the calculator rebuilt.
                            if(!(spectrumSource is IPeptideSource) && !(spectrumSource is IProteinSource))
                            {
                                this.ScanViewer.SetRecalc(true);
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearFragments();
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearPeptideAndProteinMatch();
                                if (this.ProjectDocument != null)
                                {
                                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(this.ProjectDocument, false);
                                }
                                else
                                {
                                    // With no project document on this pane, the calculator is
                                    // built from the spectrum source's own project manager.
                                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(PurifierGUISettings.PurifierApplication.GetProjectDocument(spectrumSource.GetSource().Project.ProjectManager), true);
                                }
                            }

                            // Summed-scan nodes, empty-query nodes, sequence-tag nodes and de novo
                            // providers each carry their own peak list, which is drawn here. The
                            // branches are tried in order and the first that matches is used.
                            // Errors are reported but not rethrown, so tag, de novo and quant
                            // overlays are still applied afterwards.
                            if (spectrumSource is PeakListTreeSummedScanNode || spectrumSource is ProteinsTreeEmptyQueryNode || spectrumSource is PeakListTreeSequenceTagNode || spectrumSource is IDeNovoSolutionProvider)
                            {
                                this.ScanViewer.SetRecalc(true);
                                try
                                {
                                    if (spectrumSource is PeakListTreeSummedScanNode)
                                    {
                                        this.ShowPeakList((spectrumSource as PeakListTreeSummedScanNode).PeakList, spectrumSource);
                                        bcpPeakList = (spectrumSource as PeakListTreeSummedScanNode).PeakList;
                                    }
                                    else if (spectrumSource is ProteinsTreeEmptyQueryNode && (spectrumSource as ProteinsTreeEmptyQueryNode).PeakList != null)
                                    {
                                        this.ShowPeakList((spectrumSource as ProteinsTreeEmptyQueryNode).PeakList, spectrumSource);
                                        bcpPeakList = (spectrumSource as ProteinsTreeEmptyQueryNode).PeakList;
                                    }
                                    else if (spectrumSource is IPeakListSource && (spectrumSource as IPeakListSource).ToPeakList() != null)
                                    {
                                        this.ShowPeakList((spectrumSource as IPeakListSource).ToPeakList(), spectrumSource);
                                        bcpPeakList = (spectrumSource as IPeakListSource).ToPeakList();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.parentWindow_.ReportException(ex, Source_e.GUI);
                                }
                            }
                            else if (spectrumSource is IPeptideSource)
                            {
                                try
                                {
                                    try
                                    {
                                        // The peak list must be attached before the match is
                                        // drawn. showMDROPeakList only attaches lists to sources
                                        // that are stored in mMultiScanSources_, which was updated
                                        // for this pane above.
                                        this.ShowPeakList((spectrumSource as IPeptideSource).GetPeptidePeakList(), spectrumSource);
                                        this.ShowPeptideMatch((spectrumSource as IPeptideSource).ToPeptide(), (spectrumSource as IPeptideSource).GetPeptidePeakList());
                                        bcpPeakList = (spectrumSource as IPeptideSource).GetPeptidePeakList();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.parentWindow_.ReportException(ex, Source_e.GUI);
                                    }
                                }
                                finally
                                {
                                    // Recalculation is requested in finally so that the pane is
                                    // rebuilt even when the peptide peak list or match fails.
                                    this.ScanViewer.SetRecalc(true);
                                }
                            }
                            else if (spectrumSource is IProteinSource)
                            {
                                try
                                {
                                    try
                                    {
                                        // For a protein, the refresh between ShowPeakList and
                                        // ShowProteinMatch redraws the new peak list before the
                                        // protein overlay is laid over it.
                                        IPurifierProtein protein = (spectrumSource as IProteinSource).ToProtein();
                                        this.ShowPeakList(protein.PeakList, spectrumSource);
                                        bcpPeakList = protein.PeakList;
                                        this.scanViewAx_.RequestRefresh();
                                        this.ShowProteinMatch(protein);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.parentWindow_.ReportException(ex, Source_e.GUI);
                                    }
                                }
                                finally
                                {
                                    this.ScanViewer.SetRecalc(true);
                                }
                            }
                            // Every source either starts its sequence tag or clears the pane's
                            // tag, so a tag from the previous spectrum does not stay on screen
                            // when the new source has none.
                            if (spectrumSource is ISequenceTagProvider)
                            {
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).StartSequenceTag(spectrumSource as ISequenceTagProvider);
                            }
                            else
                            {
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearSequenceTag(true);
                            }

                            // De novo overlays follow the same rule: drawn for a provider, cleared
                            // for every other source.
                            if (spectrumSource is IDeNovoSolutionProvider)
                            {
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).DisplayDenovo(spectrumSource as IDeNovoSolutionProvider);
                            }
                            else
                            {
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearDenovo();
                            }

                            // MS1 quant overlays apply only to scans, summed scans and DppSppScan.
                            // They use the caches that updateQuantMatch filled earlier in this
                            // call.
                            if (spectrumSource is purifierapi.Scan || spectrumSource is purifierapi.SummedScan || spectrumSource is DppSppScan)
                            {
                                bool showMS1Quant = false;
                                var doc = spectrumSource.GetSource().Project.ProjectManager.GetProjectDocument();
                                // SPP information is drawn only when its peak list was actually
                                // loaded and the active pane has SPP display on.
                                if (this.sppPeaks_ != null && this.DisplaySPP)
                                {
                                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ShowMS1SPPQuantInformation(doc.GetCurrentMS1QuantMatch(), this.sppPeaks_, this.sppMarks_.ToRoverLib(), this.selectedSPPPeaks_);
                                    showMS1Quant = true;
                                }
                                if (this.dppTraces_.Count > 0 && this.DisplayDPP)
                                {
                                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ShowMS1DPPQuantInformation(doc.GetCurrentMS1QuantMatch(), this.dppTraces_, this.dppPeaks_);
                                    showMS1Quant = true;
                                }
                                // The MS1 quant view overrides the normal zoom. For DPP, the view
                                // spans all trace m/z values widened by the DPP interval on each
                                // side; for SPP, it spans the SPP mass range widened by 2.
                                this.ScanViewer.ShowTrace(0, true);
                                if (showMS1Quant)
                                {
                                    // When both display modes are on, DPP decides the zoom.
                                    if (this.DisplayDPP)
                                    {
                                        // Example: traces spanning 600.1–601.5 and 600.3–602.0
                                        // with a DPP interval of 0.5 give a view of 599.6 to
                                        // 602.5.
                                        double min = this.dppTraces_.Select(xy => xy.GetMinMZ()).Min() - doc.GetCurrentMS1QuantMatch().GetDPPInterval();
                                        double max = this.dppTraces_.Select(xy => xy.GetMaxMZ()).Max() + doc.GetCurrentMS1QuantMatch().GetDPPInterval();
                                        this.ScanViewer.ViewRegion(min, max);
                                    }
                                    else if (this.DisplaySPP)
                                    {
                                        double min2;
                                        double max2;
                                        doc.GetCurrentMS1QuantMatch().GetSPPMassRange(out min2, out max2, true);
                                        // For example, an SPP range of 500 to 504 is displayed as
                                        // 498 to 506.
                                        min2 -= 2;
                                        max2 += 2;
                                        this.ScanViewer.ViewRegion(min2, max2);
                                    }
                                    // The match is stored on the ScanPane, where DisplaySPP,
                                    // DisplayDPP and RefreshQuantMatch read it back later.
                                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).CurrentMS1QuantMatch = doc.GetCurrentMS1QuantMatch();
                                    if (this.parentLayoutPanel_ != null)
                                    {
                                        this.parentLayoutPanel_.Caption = spectrumSource.GetTitle();
                                    }
                                }
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // The error is both reported and logged. The inner finally block still
                            // makes this source current and raises PropertyChanged, even though
                            // false is returned.
                            this.parentWindow_.ReportException(ex, Source_e.GUI);
                            this.parentWindow_.LoggingMonitor.LogException(ex, Source_e.GUI, PurifierGlobals.LogExceptionStackTrace());
                            return false;
                        }
                        finally
                        {
                            // Captures the document of the previous spectrum before
                            // currentSpectrum_ is replaced, so its subscription can be removed
                            // when the document changes.
                            var gui = this.ProjectDocument;
                            // currentSpectrum_ is assigned directly, bypassing the CurrentSpectrum
                            // setter and its comparison logic. The document subscription is then
                            // moved from the old document to the new one.
                            this.currentSpectrum_ = spectrumSource;
                            if (gui != null && gui != this.ProjectDocument)
                            {
                                gui.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.ProjectDocument_PropertyChanged);
                            }
                            if (this.ProjectDocument != null)
                            {
                                // Unsubscribing before subscribing keeps the handler from being
                                // attached twice when the document has not changed.
                                this.ProjectDocument.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.ProjectDocument_PropertyChanged);
                                this.ProjectDocument.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.ProjectDocument_PropertyChanged);
                                // Preferences are reapplied from the new spectrum's document after
                                // each successful or failed display.
                                this.ApplyPrefs();
                            }
                            // Raised on every path that reaches this block, even when the
                            // CurrentSpectrum setter would have judged the source unchanged, so
                            // the caption always follows the newly shown source.
                            this.RaisePropertyChanged("CurrentSpectrum");
                        }
                    }
                }
                else
                {
                    // A null source clears the active pane's traces and drops all peak-list
                    // lookups, but leaves the spectrum lookup in place.
                    this.ScanViewer.DeleteTrace(-1);
                    this.ScanViewer.AddPeaklist(null);
                    this.mMultiScanPeakLists_ = null;
                    this.mMultiScanPeakListPrecursorIndexes_ = null;
                    return true;
                }
            }
            finally
            {
                // ProjectDocument now derives from the new spectrum, because the inner finally
                // block has already set currentSpectrum_. The peak list is published only when
                // that document has no current-peak-list field and a list was drawn, so early
                // returns publish nothing.
                if((this.ProjectDocument != null) && !this.ProjectDocument.IsDynamicFieldPresent(DynamicFieldNames.CURRENTPEAKLIST) && bcpPeakList != null)
                {
                    this.ProjectDocument.SetDynamicFieldValue(DynamicFieldNames.CURRENTPEAKLIST, bcpPeakList);
                }
                // Refreshes once more after all branches, including the duplicate-request returns.
                this.ScanViewer.RequestRefresh();
            }
        }

        /// <summary>
        /// Does nothing for a null or invalid peptide. Otherwise it rebuilds the active pane's
        /// calculator from the current document, or from the peak list's project when there is no
        /// document, and then draws the match against the peak list. The finally refresh also runs
        /// on the intact-crosslink early return.
        /// </summary>
        public void ShowPeptideMatch(IPurifierPeptide peptide, PeakList peaklist)
        {
            if (peptide != null && peptide.IsValid)
            {
                try
                {
                    // Intact crosslinks cannot be drawn unless the setting allows it. In that case
                    // the pane is cleared, and Mascot matches are opened in the browser instead.
                    if (peptide is ICrossLinkMatch && (peptide as ICrossLinkMatch).IsIntactCrosslink)
                    {
                        if (!PurifierGUISettings.CanScanViewShowIntactCrosslinks)
                        {
                            if (peptide is PurifierPeptideMascot)
                            {
                                // The active pane is stripped of fragments, de novo, quant, match
                                // and tag overlays so that no earlier annotation remains while the
                                // match is shown in the browser instead.
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearFragments();
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearDenovo();
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearMS1QuantInformation();
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearPeptideAndProteinMatch();
                                this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearSequenceTag(true);
                                this.ScanViewer.SetRecalc(true);
                                (peptide as PurifierPeptideMascot).SearchResult.ProjectManager.MascotServer.OpenPeptideViewInBrowser(peptide as PurifierPeptideMascot, "", 0, true);
                            }
                            return;
                        }
                    }
                    // The calculator is updated before DisplayPeptideMatch, so the fragments are
                    // computed with the document's current settings.
                    if (this.ProjectDocument != null)
                    {
                        this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(this.ProjectDocument, false);
                    }
                    else
                    {
                        // This fallback requires a non-null peaklist to find the project manager.
                        this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(PurifierGUISettings.PurifierApplication.GetProjectDocument(peaklist.GetProjectManager()), true);
                    }
                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).DisplayPeptideMatch(peptide, peaklist, false);
                    this.ScanViewer.SetRecalc(true);
                }
                finally
                {
                    this.ScanViewer.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Unlike ShowPeptideMatch, this draws the protein match before updating the calculator,
        /// then asks the pane to refresh. With neither a document nor a protein peak list, the
        /// calculator is left as it was.
        /// </summary>
        public void ShowProteinMatch(IPurifierProtein protein)
        {
            if (protein != null)
            {
                try
                {
                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).DisplayProteinMatch(protein, false);
                    if (this.ProjectDocument != null)
                    {
                        this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(this.ProjectDocument, false);
                    }
                    else if (protein.PeakList != null)
                    {
                        this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).UpdateCalculator(PurifierGUISettings.PurifierApplication.GetProjectDocument(protein.PeakList.GetProjectManager()), true);
                    }
                    this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).Refresh();
                }
                finally
                {
                    this.ScanViewer.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Rebuilds every pane's calculator from the given document and redraws its peptide,
        /// protein and tag overlays. Calls with any document other than the current spectrum's are
        /// ignored. Fragments are cleared first, and UpdateCalculator is told not to clear them
        /// again.
        /// </summary>
        public void RefreshPanels(GUIProjectDocument document)
        {
            //document should be the same
            if (document == this.ProjectDocument)
            {
                try
                {
                    // A pane whose ScanPane lookup fails is skipped, so the remaining panes are
                    // still refreshed.
                    int panes = this.ScanViewer.NumPanes;
                    for (int pane = 0; pane < panes; pane++)
                    {
                        try
                        {
                            var roverLibMgr = this.GetRoverLibManagersForPane(pane);
                            roverLibMgr.ClearFragments();
                            roverLibMgr.UpdateCalculator(document, false);
                            roverLibMgr.RedisplayPeptideMatch();
                            roverLibMgr.RedisplayProteinMatch();
                            roverLibMgr.RedisplayTag();
                            // Each ScanPane requests recalculation on its own viewer reference
                            // rather than on this pane's ScanViewer.
                            roverLibMgr.ScanView.ScanViewer.SetRecalc(true);
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }
                }
                finally
                {
                    this.ScanViewer.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Updates every pane's calculator without redrawing matches, and only when document is the
        /// current spectrum's document. clearFragments defaults to true. The final refresh is not
        /// in a finally block, so an exception other than IndexOutOfRangeException skips it.
        /// </summary>
        public void UpdateCalculator(GUIProjectDocument document, bool clearFragments = true)
        {
            if (document == this.ProjectDocument)
            {
                int panes = this.ScanViewer.NumPanes;
                for (int pane = 0; pane < panes; pane++)
                {
                    try
                    {
                        var roverLibMgr = this.GetRoverLibManagersForPane(pane);
                        roverLibMgr.UpdateCalculator(document, clearFragments);
                        roverLibMgr.ScanView.ScanViewer.SetRecalc(true);
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                }
                this.ScanViewer.RequestRefresh();
            }
        }

        /// <summary>
        /// Passes straight to ShowSpectrum without forceUpdate, and without the UI-thread check
        /// that ShowScan performs.
        /// </summary>
        public bool ShowSummedScan(purifierapi.SummedScan summedScans, bool multiselect, bool keepRange)
        {
            return this.ShowSpectrum(summedScans, multiselect, keepRange, false);
        }

        /// <summary>
        /// Can be called from any thread. From a background thread the call blocks until the UI
        /// thread has shown the scan, and the UI thread's result is returned.
        /// </summary>
        public bool ShowScan(purifierapi.Scan scan, bool multiselect, bool keepRange)
        {
            if(!GUIUtils.IsUIThread)
            {
                // The call is marshalled synchronously to the UI thread and returns its result.
                // runShowScan checks the thread again so it cannot recurse back across threads.
                return RunOnUIThread<bool>.Run(PurifierGUISettings.PurifierApplication, this.runShowScan, scan, multiselect, keepRange);
            }
            else
            {
                return this.ShowSpectrum(scan, multiselect, keepRange, false);
            }
        }

        /// <summary>
        /// Parameters are unpacked by position as scan, multiselect and keepRange, so RunOnUIThread
        /// must pass them in that order and with those types. Off the UI thread it returns false
        /// instead of dispatching again.
        /// </summary>
        bool runShowScan(params object[] parameters)
        {
            return GUIUtils.IsUIThread && this.ShowScan((parameters[0] as purifierapi.Scan), (bool) parameters[1],(bool) parameters[2]);
        }

        /// <summary>
        /// Publishes the peak list as the document's current peak list before attaching it to a
        /// pane. Within ShowSpectrum, ProjectDocument at this point still derives from the previous
        /// spectrum.
        /// </summary>
        public void ShowPeakList(PeakList peaklist, purifierapi.ISpectrumSource source)
        {
            if (this.ProjectDocument != null)
            {
                this.ProjectDocument.SetDynamicFieldValue<PeakList>(DynamicFieldNames.CURRENTPEAKLIST, peaklist);
            }
            this.showMDROPeakList(peaklist, source);
        }

        void showMDROPeakList(PeakList peaklist, purifierapi.ISpectrumSource source)
        {
            // Peak lists are only attached to spectra that are currently shown in some pane. If
            // the source is not shown, nothing happens.
            if (this.mMultiScanSources_.ContainsValue(source))
            {
                try
                {
                    if (this.mMultiScanPeakLists_ == null)
                    {
                        this.mMultiScanPeakLists_ = new Dictionary<int, IPeakList>();
                    }
                    if (this.mMultiScanPeakListPrecursorIndexes_ == null)
                    {
                        this.mMultiScanPeakListPrecursorIndexes_ = new Dictionary<int, int>();
                    }
                    // When the active pane holds the source, the list is attached there directly.
                    // The pane's precursor index is stored alongside it so that both lookups
                    // always gain entries together.
                    if (this.mMultiScanSources_.ContainsKey(this.ScanViewer.ActivePane) && this.mMultiScanSources_[this.ScanViewer.ActivePane] == source)
                    {
                        this.mMultiScanPeakLists_[this.ScanViewer.ActivePane] = peaklist.MdroPeakList;
                        this.mMultiScanPeakListPrecursorIndexes_[this.ScanViewer.ActivePane] = peaklist.PrecursorIndex;
                        this.ScanViewer.AddPeaklist(peaklist.MdroPeakList);
                        this.ScanViewer.SetRecalc(true);
                    }
                    else
                    {
                        // When the source is in another pane, that pane is briefly activated
                        // because AddPeaklist acts on the active pane. The original pane is
                        // restored afterwards.
                        int originalPane = this.ScanViewer.ActivePane;
                        // Example: with the source in panes 0 and 2 and pane 1 active, the list is
                        // attached to the first key returned, and pane 1 is made active again
                        // afterwards.
                        var panes = this.mMultiScanSources_.GetKeysForValue(source);
                        if (panes != null && panes.Count() > 0)
                        {
                            int pane = panes.First();
                            this.ScanViewer.ActivePane = pane;
                            this.ScanViewer.AddPeaklist(peaklist.MdroPeakList);
                            this.mMultiScanPeakLists_[this.ScanViewer.ActivePane] = peaklist.MdroPeakList;
                            this.mMultiScanPeakListPrecursorIndexes_[this.ScanViewer.ActivePane] = peaklist.PrecursorIndex;
                            this.ScanViewer.ActivePane = originalPane;
                            this.ScanViewer.SetRecalc(true);
                        }
                    }
                }
                finally
                {
                    this.ScanViewer.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Tries to get peaklists from multi-pane views. Returns false if pane does not contain any.
        /// </summary>
        public bool TryGetPanePeakLists(int pane, out IPeakList peaklist, out int precursorIndex)
        {
            // The out values are reset first, so a false result always comes with a null list and
            // index 0.
            peaklist = null;
            precursorIndex = 0;
            if (this.mMultiScanPeakLists_ != null && this.mMultiScanPeakLists_.ContainsKey(pane))
            {
                peaklist = this.mMultiScanPeakLists_[pane];
                if (this.mMultiScanPeakListPrecursorIndexes_ != null && this.mMultiScanPeakListPrecursorIndexes_.ContainsKey(pane))
                {
                    precursorIndex = this.mMultiScanPeakListPrecursorIndexes_[pane];
                }
                else
                {
                    // Example: pane 3 has a peak list but no stored index, so the method returns
                    // true with precursorIndex 1.
                    precursorIndex = 1;
                }
            }
            return peaklist != null;
        }

        /// <summary>
        /// Deletes one pane and keeps every lookup consistent. The control removes the pane first,
        /// then the deleted index's entries and ScanPane are dropped, the higher entries are
        /// shifted down, and CurrentSpectrum is synced to whatever the control now reports as
        /// active. Any exception is logged and reported, and false is returned. Out-of-range
        /// indexes also return false.
        /// </summary>
        public bool DeletePane(int pane)
        {
            try
            {
                // At least one pane must always remain, so deleting the last remaining pane is
                // refused and returns false.
                if (pane >= 0 && pane < this.ScanViewer.NumPanes && this.ScanViewer.NumPanes > 1)
                {
                    // The lookups are logged before and after the deletion so the index shift can
                    // be traced. This only happens when TRACE logging is enabled for the GUI
                    // source.
                    this.dumpMultiscanLookups();
                    int oldNumPanes = this.ScanViewer.NumPanes;
                    this.ScanViewer.DeletePane(pane);
                    if (this.mMultiScanPeakLists_ != null && this.mMultiScanPeakLists_.ContainsKey(pane))
                    {
                        this.mMultiScanPeakLists_.Remove(pane);
                    }
                    if (this.mMultiScanPeakListPrecursorIndexes_ != null && this.mMultiScanPeakListPrecursorIndexes_.ContainsKey(pane))
                    {
                        this.mMultiScanPeakListPrecursorIndexes_.Remove(pane);
                    }
                    // mMultiScanSources_ is used here without a null check, so a pane can only be
                    // deleted after ShowSpectrum has created the dictionary. Otherwise the catch
                    // block below reports the error.
                    if (this.mMultiScanSources_.ContainsKey(pane))
                    {
                        this.mMultiScanSources_.Remove(pane);
                    }
                    try
                    {
                        // The ScanPane for the deleted pane is looked up after the control has
                        // removed the pane. If the pane was the last one, it is now out of range,
                        // and the IndexOutOfRangeException is swallowed.
                        var roverLibMgr = this.GetRoverLibManagersForPane(pane);
                        if (roverLibMgr != null)
                        {
                            this.mRoverLibManagers_.Remove(roverLibMgr);
                        }
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                    // Once a pane is deleted, every higher pane index drops by one. The three
                    // lookups and each ScanPane's Pane number are shifted down one slot, so keys
                    // keep matching the control's pane numbering. For example, deleting pane 1 of
                    // 4 moves entries 2 to 1 and 3 to 2.
                    for (int newPane = pane; newPane < (oldNumPanes - 1); newPane++)
                    {
                        if (this.mMultiScanSources_.ContainsKey(newPane + 1))
                        {
                            this.mMultiScanSources_[newPane] = this.mMultiScanSources_[newPane + 1];
                            this.mMultiScanSources_.Remove(newPane + 1);
                        }
                        if (this.mMultiScanPeakLists_ != null && this.mMultiScanPeakLists_.ContainsKey(newPane + 1))
                        {
                            this.mMultiScanPeakLists_[newPane] = this.mMultiScanPeakLists_[newPane + 1];
                            this.mMultiScanPeakLists_.Remove(newPane + 1);
                        }
                        if (this.mMultiScanPeakListPrecursorIndexes_ != null && this.mMultiScanPeakListPrecursorIndexes_.ContainsKey(newPane + 1))
                        {
                            this.mMultiScanPeakListPrecursorIndexes_[newPane] = this.mMultiScanPeakListPrecursorIndexes_[newPane + 1];
                            this.mMultiScanPeakListPrecursorIndexes_.Remove(newPane + 1);
                        }
                        try
                        {
                            // ScanPane objects are matched by their Pane value, not their list
                            // position, so renumbering newPane + 1 to newPane keeps
                            // GetRoverLibManagersForPane finding the right object for the shifted
                            // index.
                            var roverLibMgr = this.mRoverLibManagers_ == null ? null : this.mRoverLibManagers_.Where(m => m.Pane == newPane + 1).FirstOrDefault<ScanPane>();
                            if (roverLibMgr != null)
                            {
                                roverLibMgr.Pane = newPane;
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }
                    // The recalculation covers the panes that moved, whose screen positions
                    // changed.
                    this.ScanViewer.SetRecalc(true);
                    // After the deletion the control's active pane may now refer to a different
                    // spectrum, so CurrentSpectrum is synced to it. If that pane has no entry in
                    // mMultiScanSources_, this throws, and the exception is caught and reported
                    // below.
                    this.CurrentSpectrum = this.mMultiScanSources_[ScanViewer.ActivePane];
                    this.dumpMultiscanLookups();
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.parentWindow_.LoggingMonitor.LogException(ex, Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                this.parentWindow_.ReportException(ex, Source_e.GUI);
            }
            finally
            {
                this.ScanViewer.RequestRefresh();
            }
            return false;
        }

        /// <summary>
        /// Keeps a single pane and deletes the rest. It returns false when the index is out of
        /// range or only one pane exists. It returns true once the loop finishes, whatever the
        /// individual DeletePane calls returned.
        /// </summary>
        public bool DeleteAllOtherPanes(int pane)
        {
            if (pane >= 0 && pane < this.ScanViewer.NumPanes && this.ScanViewer.NumPanes > 1)
            {
                this.dumpMultiscanLookups();
                int oldNumPanes = this.ScanViewer.NumPanes;
                int panesDeleted = 0;
                // Each deletion shifts the remaining panes down. So the loop keeps deleting at
                // index 0 until it reaches the kept pane, and after that deletes at index 1, where
                // the next pane slides in behind the kept one. For example, to keep pane 2 of 4 it
                // deletes at 0, 0, then 1.
                for (int i = 0; i < oldNumPanes; i++)
                {
                    if (i == pane)
                    {
                        // After the kept pane has been passed it sits at index 0, so every later
                        // deletion targets index 1, the slot just behind it.
                        panesDeleted = 1;
                    }
                    else
                    {
                        // Each DeletePane call shifts the lookups and ScanPane numbers itself, so
                        // the index used here is always a current one.
                        this.DeletePane(panesDeleted);
                    }
                }
                this.dumpMultiscanLookups();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an out-of-range index and for a pane that never received a
        /// spectrum. This differs from GetRoverLibManagersForPane, which throws for a bad index.
        /// </summary>
        public purifierapi.ISpectrumSource GetSpectrumSourceForPane(int pane)
        {
            if (pane >= 0 && pane < this.ScanViewer.NumPanes)
            {
                if (this.mMultiScanSources_ != null && this.mMultiScanSources_.ContainsKey(pane))
                {
                    return this.mMultiScanSources_[pane];
                }
            }
            return null;
        }

        internal ScanPane GetRoverLibManagersForPane(int pane)
        {
            if (pane >= 0 && pane < this.ScanViewer.NumPanes)
            {
                if (this.mRoverLibManagers_ == null)
                {
                    this.mRoverLibManagers_ = new List<ScanPane>();
                }
                // A ScanPane is created lazily the first time a pane index is requested. There is
                // at most one per Pane value in the list.
                var manager = this.mRoverLibManagers_.Where(m => m.Pane == pane).FirstOrDefault<ScanPane>();
                if(manager == null)
                {
                    // The new ScanPane is given this viewer and the pane index. DeletePane later
                    // renumbers it through its Pane property.
                    manager = new ScanPane(this, pane);
                    this.mRoverLibManagers_.Add(manager);
                }
                return manager;
            }
            else
            {
                // Out-of-range panes throw rather than return null. Callers that loop over panes
                // catch IndexOutOfRangeException for this reason.
                throw new System.IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Syncs CurrentSpectrum to the source stored for the control's active pane. The panel and
        /// the control receive focus only when that source differs from the current one. A pane
        /// with no stored source leaves CurrentSpectrum unchanged.
        /// </summary>
        internal void UpdateSelectedPane()
        {
            int pane = this.ScanViewer.ActivePane;
            if (this.mMultiScanSources_ != null && this.mMultiScanSources_.ContainsKey(pane))
            {
                if (this.CurrentSpectrum != this.mMultiScanSources_[pane])
                {
                    this.CurrentSpectrum = this.mMultiScanSources_[pane];
                    this.LayoutPanel.Focus();
                    this.scanViewAx_.Focus();
                }
            }
            this.ScanViewer.RequestRefresh();
        }

        /// <summary>
        /// Null parameters default to the current document, the current spectrum and the document's
        /// current quant match. Quant data applies only when the spectrum's first scan id lies
        /// inside the match's XIC scan range, the source is a scan, summed scan or DppSppScan, and
        /// the quantitation method has DPP or SPP information for the scan type. It then fills the
        /// SPP or DPP cache, if that cache is still empty.
        /// </summary>
        void updateQuantMatch(GUIProjectDocument document = null, purifierapi.ISpectrumSource spectrum = null, purifierapi.Results.MS1QuantMatch match = null)
        {
            // All quant work runs on the UI thread. Calls from other threads are re-posted there
            // and return immediately.
            if(!GUIUtils.IsUIThread)
            {
                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                    this.updateQuantMatch(document, spectrum, match);
                });
                return;
            }
            if (document == null)
            {
                document = this.ProjectDocument;
            }
            if (spectrum == null)
            {
                spectrum = this.CurrentSpectrum;
            }
            if (match == null)
            {
                // This runs before the null check below, so a null document here throws.
                match = document.GetCurrentMS1QuantMatch();
            }
            bool showMS1QuantInfo = false;
            if (document != null && match != null && spectrum != null)
            {
                var purSpec = spectrum.ToSpectrum();
                mdroapi.IScanCollection2 scans = purSpec.MdroSpectrum.Scans;
                // Both values are overwritten by GetXICScanRange on the next line.
                int firstScanNo, lastScanNo = -1;
                match.GetXICScanRange(out firstScanNo, out lastScanNo);
                // The scan collection is indexed from 1, so this is the first scan.
                int scanNum = scans[1].Id;
                // Example: an XIC scan range of 120 to 180 with a first scan id of 150 qualifies.
                // An id of 190 does not.
                if (scanNum >= firstScanNo && scanNum <= lastScanNo)
                {
                    if (spectrum is purifierapi.Scan ||
                        spectrum is purifierapi.SummedScan ||
                        spectrum is DppSppScan)
                    {
                        //Only here to prevent exceptions from being thrown when we ask for DPP/SPP info for an inappropriate scan.
                        if(match.Search.QuantitationMethod.HasMS1QuantDPP_SPPInfo(purSpec.ScanType2))
                        {
                            showMS1QuantInfo = true;
                        }
                    }
                }
                // doUpdate forces a load attempt whenever the selected display mode has nothing
                // cached, even when showMS1QuantInfo is false.
                bool doUpdate = false;
                if (this.DisplaySPP && this.sppPeaks_ == null)
                {
                    doUpdate = true;
                }
                if (this.DisplayDPP)
                {
                    if (this.dppTraces_ == null || this.dppTraces_.Count == 0)
                    {
                        doUpdate = true;
                    }
                }
                // Quant data is loaded when it is shown for this scan, or when a display mode is
                // on but its cache is empty.
                if (doUpdate || showMS1QuantInfo)
                {
                    // Scan alignment is looked up from the collection's minimum id, while the
                    // range checks above use the id of the first scan in the collection.
                    int scanNo = (purSpec.Scans as mdroapi.IScanCollection3).MinId;
                    if (this.DisplayDPP)
                    {
                        // Example: aligned scans 149, 150 and 152 produce a summed scan from 149
                        // to 152. Assigning it to CurrentSpectrum raises PropertyChanged when the
                        // setter counts it as a change.
                        var alignedScans = document.XICManager.GetQuantAlignedScans(scanNo);
                        // In DPP mode, aligned scans from several files replace the current
                        // spectrum with a summed scan spanning the lowest to highest aligned scan
                        // number.
                        if (alignedScans.Count > 1)
                        {
                            document.XICManager.IsAlignMode = true;
                            purifierapi.SummedScan summedScan = new purifierapi.SummedScan(purSpec.Source, alignedScans.Min(), alignedScans.Max());
                            this.CurrentSpectrum = summedScan;
                        }
                    }
                    else if (this.DisplaySPP)
                    {
                        // Alignment mode is switched on only for DPP display and off for SPP
                        // display. It is left as it was when neither mode is on.
                        document.XICManager.IsAlignMode = false;
                    }
                    if (match.Search.QuantitationMethod.HasMS1QuantDPP_SPPInfo(purSpec.ScanType2))
                    {
                        bool quantScan = false;
                        // For an independent multifile project or a single source, the XIC scan
                        // range decides. Otherwise, any XIC that contains the scan counts.
                        if(match.Search.ProjectManager.IsIndependentMultifile || match.Search.ProjectManager.Projects[0].Sources.Count() == 1)
                        {
                            quantScan = scanNum >= firstScanNo && scanNum <= lastScanNo;
                        }
                        else
                        {
                            var source = spectrum.GetSource();
                            if (source != null)
                            {
                                int msDataSearchId = source.MdroDataSourceId;
                                // The loop stops at the first XIC that contains the scan. With no
                                // XICs, quantScan stays false.
                                foreach (var xic in document.XICManager)
                                {
                                    quantScan = xic.Contains(scanNum);
                                    if (quantScan)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if(quantScan)
                        {
                            // SPP data is loaded only when it has not been cached yet. The DPP
                            // branch runs only when the SPP branch does not.
                            if (this.DisplaySPP && this.sppPeaks_ == null)
                            {
                                this.sppMarks_ = new List<MassMark>();
                                this.selectedSPPPeaks_ = new List<bool>();
                                // Fresh lists are passed by reference so that GetSPPPeak can fill
                                // or replace them. They stay set even when no SPP peaks come back.
                                IPeakListCollection2 spppks = document.GetSPPPeak(spectrum, ref this.sppMarks_, ref this.selectedSPPPeaks_);
                                if (spppks != null && spppks.Count > 0)
                                {
                                    // The peak list collection is indexed from 1. Only the first
                                    // SPP peak list is used.
                                    this.sppPeaks_ = spppks[1] as IPeakList4;
                                }
                            }
                            else if (this.DisplayDPP && this.dppTraces_.IsNullOrEmpty<IRoverXYTrace>())
                            {
                                if(this.dppTraces_ == null)
                                {
                                    this.dppTraces_ = new List<IRoverXYTrace>();
                                }
                                var quant = document.GetPerfectPeakDPP(spectrum);
                                if (quant != null)
                                {
                                    // The list created just above is replaced by the converted
                                    // traces whenever a DPP result exists.
                                    this.dppTraces_ = quant.Item1.Select(trace => trace.ToRoverLib()).ToList();
                                    if (quant.Item2 != null && quant.Item2.Count > 0)
                                    {
                                        // As with SPP, the DPP peak collection is indexed from 1,
                                        // and only its first list is kept.
                                        this.dppPeaks_ = quant.Item2[1] as IPeakList4;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.ScanViewer.RequestRefresh();
        }

        /// <summary>
        /// Recomputes quant data for the given pane using the quant match stored on its ScanPane,
        /// then redraws the pane's source with forceUpdate. updateQuantMatch takes the document and
        /// spectrum from the current spectrum, because they are passed as null. The match is
        /// written back to the ScanPane only when that pane has its MS1 quant display off.
        /// </summary>
        internal void RefreshQuantMatch(int pane)
        {
            if (this.ScanViewer.ActivePane != pane)
            {
                this.ScanViewer.ActivePane = pane;
            }
            var rlm = this.GetRoverLibManagersForPane(pane);
            var quantMatch = rlm.CurrentMS1QuantMatch;
            var isource = this.GetSpectrumSourceForPane(pane);
            this.updateQuantMatch(null, null, quantMatch);
            // The pane is activated first because ShowSpectrum and updateQuantMatch act on the
            // active pane. forceUpdate redraws even if the spectrum has not changed.
            this.ShowSpectrum(isource, false, true, true);
            if (quantMatch != null)
            {
                if (!rlm.DisplayMS1QuantInfo)
                {
                    rlm.CurrentMS1QuantMatch = quantMatch;
                }
            }
            this.ScanViewer.RequestRefresh();
        }

        /// <summary>
        /// Puts every quant cache back into its "not loaded" state (null peaks, empty lists,
        /// cleared traces) and removes the active pane's quant overlay. ShowSpectrum calls it right
        /// before updateQuantMatch, so stale data from the previous spectrum is never reused.
        /// </summary>
        void clearCurrentQuantMatch()
        {
            this.sppPeaks_ = null;
            this.sppMarks_ = new List<MassMark>();
            this.selectedSPPPeaks_ = new List<bool>();
            this.dppPeaks_ = null;
            if (this.dppTraces_ != null)
            {
                this.dppTraces_.Clear();
            }
            this.GetRoverLibManagersForPane(this.ScanViewer.ActivePane).ClearMS1QuantInformation();
            this.ScanViewer.RequestRefresh();
        }

        /// <summary>
        /// Routes option changes by sender type. ScanOptions properties map one to one onto control
        /// properties. A Deltas change reapplies the mass deltas to every pane. Fragmentation and
        /// de novo preferences reach only the panes whose own document owns the changed object.
        /// Anything else is passed to the base class, except CurrentQuantMatch. Property names are
        /// compared as exact strings, so they must match the names the options objects raise.
        /// </summary>
        protected override void ProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ScanOptions)
            {
                if (e.PropertyName.Equals("DrawMethod"))
                {
                    // DrawMethod and the background and grid colours are written to axScanViewer1
                    // on the wrapped control, while the other scan options are written through
                    // ScanViewer.
                    this.scanViewAx_.axScanViewer1.DrawMethod = (sender as ScanOptions).GetDrawMethod();
                }
                else if (e.PropertyName.Equals("ClrBackground"))
                {
                    this.scanViewAx_.axScanViewer1.BackgroundColour = (sender as ScanOptions).GetBackgroundColour();
                    this.scanViewAx_.axScanViewer1.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrGrid"))
                {
                    this.scanViewAx_.axScanViewer1.GridColour = (sender as ScanOptions).GetGridColour();
                    this.scanViewAx_.axScanViewer1.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrText"))
                {
                    this.ScanViewer.TextColour = (sender as ScanOptions).GetTextColour();
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrScan"))
                {
                    this.ScanViewer.ScanColour = (sender as ScanOptions).GetScanColour();
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrDistance"))
                {
                    this.ScanViewer.DistanceColour = (sender as ScanOptions).GetDistanceColour();
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ClrChargeState"))
                {
                    // Charge-state colour and ChargeDistance set no refresh of their own here and
                    // rely on the refresh at the end of this handler.
                    this.ScanViewer.ChargeStateColour = (sender as ScanOptions).GetChargeStateColour();
                }
                else if (e.PropertyName.Equals("OverView"))
                {
                    this.ScanViewer.ShowSlider = (sender as ScanOptions).OverView;
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("AutoArrange"))
                {
                    this.ScanViewer.AutoArrangeY = (sender as ScanOptions).AutoArrange;
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("MaxCharge") || e.PropertyName.Equals("ChargeTicks"))
                {
                    this.ScanViewer.ChargeStateSetup((sender as ScanOptions).MaxCharge, (sender as ScanOptions).ChargeTicks);
                    this.ScanViewer.RequestRefresh();
                }
                else if (e.PropertyName.Equals("ChargeDistance"))
                {
                    this.ScanViewer.DistanceSetup((sender as ScanOptions).ChargeDistance);
                }
            }
            else if (sender is MassDeltaOptions)
            {
                if (e.PropertyName.Equals("Deltas"))
                {
                    //Update the mdroMassDeltaOption
                    this.SetMassDeltas(sender as MassDeltaOptions);
                }
            }
            else if (sender is FragmentationPreferences)
            {
                for (int pane = 0; pane < this.ScanViewer.NumPanes; pane++)
                {
                    var rlm = this.GetRoverLibManagersForPane(pane);
                    // Only panes whose ScanPane document owns the changed preferences object are
                    // updated.
                    if (rlm.Document != null && rlm.Document.ProjectManager.DistillerData.FragmentationPrefs == sender)
                    {
                        rlm.SetMSMSFragmentationPreferences(sender as purifier_api.distillerdata.FragmentationPreferences, true);
                    }
                }
            }
            else if (sender is purifier_api.denovo.ms_denovo_params)
            {
                for (int pane = 0; pane < this.ScanViewer.NumPanes; pane++)
                {
                    var rlm = this.GetRoverLibManagersForPane(pane);
                    // The whole DenovoTagPrefs object of the owning document is applied, although
                    // the sender is only its Parameters object.
                    if (rlm.Document != null && rlm.Document.ProjectManager.DistillerData.DenovoTagPrefs.Parameters == sender)
                    {
                        rlm.SetSeqTagGluePreferences(rlm.Document.ProjectManager.DistillerData.DenovoTagPrefs, true);
                    }
                }
            }
            else if (e.PropertyName != "CurrentQuantMatch")
            {
                base.ProjectDocument_PropertyChanged(sender, e);
            }

            // Every handled or forwarded change ends with one refresh, which covers the branches
            // that set no refresh themselves.
            if (this.ScanViewer != null)
            {
                this.ScanViewer.RequestRefresh();
            }
        }

        private void RaisePropertyChanged(string p)
        {
            // The event is raised on the calling thread. The own subscriber,
            // scanViewerPane_PropertyChanged, moves itself to the UI thread when needed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// Raise to update the current panel if the user drags over it
        /// </summary>
    	private void scanViewer_PaneChange(object sender, AxScanViewLib._IScanViewerEvents_PaneChangeEvent e)
        {
            // Any pane switch in the control, for example a click or a drag over another pane,
            // makes that pane's stored source the current spectrum.
            this.UpdateSelectedPane();
        }

        /// <summary>
        /// Updates the caption of the layout panel when the current spectrum changes.
        /// </summary>
        private void scanViewerPane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Caption updates must run on the UI thread, so the handler re-posts itself there.
            if (!GUIUtils.IsUIThread)
            {
                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                    this.scanViewerPane_PropertyChanged(sender, e);
                });
                return;
            }
            // Exceptions are reported and logged rather than thrown, because this handler runs
            // inside the CurrentSpectrum setter and ShowSpectrum's finally block.
            try
            {
                if (e.PropertyName.Equals("CurrentSpectrum"))
                {
                    if (this.CurrentSpectrum != null)
                    {
                        this.LayoutPanel.Caption = this.CurrentSpectrum.GetTitle();
                    }
                    else
                    {
                        // A null current spectrum leaves the panel with an empty caption.
                        this.LayoutPanel.Caption = string.Empty;
                    }
                    this.LayoutPanel.RequestRefresh();
                }
            }
            catch (Exception ex)
            {
                PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.GUI);
                PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(ex, Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        private void dumpMultiscanLookups()
        {
            // The loop is skipped unless TRACE logging is on for the GUI source. Each logged line
            // holds a pane index and that pane's title, and panes without a stored source are left
            // out.
            if (this.parentWindow_.LoggingMonitor.IsLogLevelSet(Level_e.TRACE, Source_e.GUI))
            {
                for (int i = 0; i < this.ScanViewer.NumPanes; i++)
                {
                    if (this.mMultiScanSources_.ContainsKey(i))
                    {
                        this.parentWindow_.LogMessage(String.Format("{0} = '{1}' = {2}", i, this.mMultiScanSources_[i].GetTitle(), i), Level_e.DEBUG);
                    }
                }
            }
        }

        #region IDisposable

        /// <summary>
        /// Implements INotifyPropertyChanged. The constructor subscribes this class's own caption
        /// handler, and Dispose(bool) sets the event to null, which drops every subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization is standard once Dispose(true) has released everything.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue_)
            {
                if (disposing)
                {
                    // The document has to be unsubscribed here, before currentSpectrum_ is set to
                    // null below, because ProjectDocument derives from it and would return null
                    // afterwards.
                    var doc = this.ProjectDocument;
                    if (doc != null)
                    {
                        doc.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.ProjectDocument_PropertyChanged);
                    }
                    // The control's spectrum, digest and fragment managers are detached and its
                    // panes removed before it is disposed.
                    if (this.scanViewAx_ != null)
                    {
                        this.scanViewAx_.axScanViewer1.SetSpectrum(null);
                        this.scanViewAx_.axScanViewer1.SetDigestMgr(null);
                        this.scanViewAx_.axScanViewer1.SetFragmentMgr(null);
                        this.scanViewAx_.axScanViewer1.DeleteAllPanes();

                        // The wrapped control is disposed only after its managers and panes have
                        // been detached, so it releases no objects that other code still refers to
                        // through them.
                        this.scanViewAx_.Dispose();

                    }
                    if (this.captionChangeNotifier_ != null)
                    {
                        this.captionChangeNotifier_.Dispose();
                    }
                }
                // References are cleared whether or not disposing is true. disposedValue_ makes
                // any repeat call do nothing.
                this.currentSpectrum_ = null;
                this.mMultiScanSources_ = null;
                this.mMultiScanPeakLists_ = null;
                this.mMultiScanPeakListPrecursorIndexes_ = null;
                this.mRoverLibManagers_ = null;
                this.parentWindow_ = null;
                this.PropertyChanged = null;
                this.parentLayoutPanel_ = null;
                this.scanViewAx_ = null;
                this.ClearDynamicFields();
                this.ClearDynamicPropertyChanged();
                this.disposedValue_ = true;
            }
        }
        #endregion
    }
}

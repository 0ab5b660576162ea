/*
 * Manages what one pane of a scan viewer overlays on its spectrum: a peptide's MS/MS fragment
 * ladders, a protein's enzyme digest, the user's own digests and fragmentations, a sequence tag, a
 * de novo solution, and MS1 quantitation peaks and traces. Display methods build glue objects from
 * the purifier API and hand them to lazily created fragment, mass-mark and digest managers, or
 * straight to the viewer. The Clear methods remove these overlays again. Refresh clears fragments
 * and redisplays whatever is still held. Event handlers on the document, peak lists, sequence tags
 * and de novo searches clear the pane when its data is unloaded or deleted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.legacy;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;

using RoverLibLib;
using quasanix.purifier_api.Results;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;

namespace quasanix.purifier.gui.ScanView
{
    /// <summary>
    /// Keeps one pane's overlay state. Calls that act on the viewer first make this pane the
    /// viewer's active pane, so that the same viewer object can serve several panes.
    /// </summary>
    internal class ScanPane
    {
        /// <summary>
        /// The viewer wrapper this pane draws into. It is set once in the constructor and read
        /// through ScanView.
        /// </summary>
        private ScanViewAxWrapper scanView_;
        /// <summary>
        /// These managers are created on first use through their properties. ClearFragments checks
        /// the mass-mark and digest fields directly so that clearing does not create them.
        /// </summary>
        MassMarkerManagerWrapper massMarkMgr_;
        RoverFragmentMgr fragmentMgr_;
        DigestManagerWrapper digestMgr_;
        IRoverSequenceTagGlue seqTagGlue_;
        IRoverDenovoGlue denovoGlue_;
        FragmentationGlue fragmentationGlue_;
        /// <summary>
        /// Charge-state flags for the protein digest. DisplayProteinMatch keeps them across
        /// refreshes so that a refresh does not reset the user's choice to the digest default.
        /// </summary>
        private List<bool> proteinCharge_;
        /// <summary>
        /// The protein last passed to DisplayProteinMatch. RedisplayProteinMatch reads it back.
        /// </summary>
        private IPurifierProtein protein_;
        ISequenceTagProvider sequenceTagProvider_;
        IDeNovoSolutionProvider denovoSolProvider_;
        DigestGlue enzymeDigestGlue_;

        /// <summary>
        /// DPP display starts on. DisplaySPP and DisplayDPP keep at most one of the two true.
        /// </summary>
        bool displayDPP_ = true;

        /// <summary>
        /// Charge used for the N-terminal and C-terminal fragment ladders. DisplayPeptideMatch and
        /// DisplayDenovo write these fields directly when they clamp a value, which skips the
        /// property setters and the Refresh those setters trigger.
        /// </summary>
        int nTermLadder_;
        int cTermLadder_;
        bool displaySPP_;


        /// <summary>
        /// Both ladders start at charge 1. At this point no fragmentation or de novo provider is
        /// set, so the ladder setters do not call Refresh.
        /// </summary>
        internal ScanPane(ScanViewAxWrapper scanView, int pane)
        {
            scanView_ = scanView;
            Pane = pane;
            CTermLadder = 1;
            NTermLadder = 1;

            // Document is looked up from the scan view manager, so this subscribes to the document
            // that owns this viewer at construction time.
            Document.PropertyChanged +=
                new System.ComponentModel.PropertyChangedEventHandler(Document_PropertyChanged);
        }

        void Document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the PeakLists property resets the pane. The PeakList property
            // itself is left unchanged here.
            if (e.PropertyName == "PeakLists")
            {
                // The peak lists and therefore the spectrum has changed, so we need to
                // clear down the anything that was based on a spectrum in this pane
                ClearDenovo();
                ClearFragments();
                ClearPeptideAndProteinMatch();
                ClearSequenceTag(false);
                // The quantitation match belongs to the old spectrum, so it is dropped with
                // everything else.
                CurrentMS1QuantMatch = null;
            }
        }

        private PeakList peakList_;
        /// <summary>
        /// The peak list the current overlays were built against. Its setter moves the
        /// Loaded/IsDelete subscription from the old PeakLists collection to the new one.
        /// </summary>
        internal PeakList PeakList
        {
            get { return peakList_; }
            private set
            {
                // Skips the handler rewiring when the same peak list is assigned again.
                if (peakList_ != value)
                {
                    if (peakList_ != null && peakList_.PeakLists != null)
                    {
                        peakList_.PeakLists.PropertyChanged -= this.peakLists_PropertyChanged;
                    }

                    peakList_ = value;

                    if (peakList_ != null)
                    {
                        // Removing before adding keeps exactly one subscription, even if this
                        // handler was already attached to the collection.
                        peakList_.PeakLists.PropertyChanged -= peakLists_PropertyChanged;
                        peakList_.PeakLists.PropertyChanged += peakLists_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Single-pane-peak (SPP) display flag. Turning it on turns DisplayDPP off. Turning it off
        /// leaves DisplayDPP unchanged, so both can end up false.
        /// </summary>
        internal bool DisplaySPP
        {
            get
            {
                return displaySPP_;
            }
            set
            {
                if (displaySPP_ != value)
                {
                    displaySPP_ = value;
                    if (displaySPP_)
                    {
                        DisplayDPP = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DisplaySPP. Each setter only calls the other when setting true, so the two
        /// setters cannot recurse back and forth.
        /// </summary>
        internal bool DisplayDPP
        {
            get
            {
                return displayDPP_;
            }
            set
            {
                if (displayDPP_ != value)
                {
                    displayDPP_ = value;
                    if (displayDPP_)
                    {
                        DisplaySPP = false;
                    }
                }
            }
        }

        /// <summary>
        /// True when either quantitation display mode is selected.
        /// </summary>
        internal bool DisplayMS1QuantInfo
        {
            get
            {
                return this.DisplaySPP || this.DisplayDPP;
            }
        }

        /// <summary>
        /// The MS1 quantitation match shown in this pane, or null. When non-null, ClearFragments
        /// only removes the quantitation overlay and leaves the other overlays in place.
        /// </summary>
        internal MS1QuantMatch CurrentMS1QuantMatch
        {
            get;
            set;
        }

        IPeakList4 sppPeakList_;
        /// <summary>
        /// Quantitation peak list drawn on this pane. Assigning a new list draws its trace and adds
        /// its peaks. Assigning null removes the previously added list from the viewer.
        /// </summary>
        internal IPeakList4 SPPPeakList
        {
            get
            {
                return sppPeakList_;
            }
            set
            {
                if (sppPeakList_ != value)
                {
                    // The viewer calls below take no pane argument, so this pane is made active
                    // first.
                    if (ScanView.ScanViewer.ActivePane != Pane)
                    {
                        ScanView.ScanViewer.ActivePane = Pane;
                    }

                    if (value != null)
                    {
                        // The trace is drawn in a fixed blue, and the viewer's scan colour is then
                        // restored so that later spectra keep their usual colour.
                        Color originalColor = ScanView.ScanViewer.ScanColour;

                        ScanView.ScanViewer.ScanColour = new System.Windows.Media.Color
                        {
                            R = 0,
                            G = 100,
                            B = 255
                        }.ToSystemDrawingColor();

                        ScanView.ScanViewer.SetSpectrum(Document.ConvertPeaklistTrace(value));

                        ScanView.ScanViewer.ScanColour = originalColor;

                        // The peak list is added after the trace is drawn and after the colour is
                        // restored.
                        ScanView.ScanViewer.AddPeaklist(value);

                        sppPeakList_ = value;
                    }
                    else
                    {
                        // Removes the list that was added earlier before the field forgets it.
                        ScanView.ScanViewer.DeletePeaklist(sppPeakList_);
                        sppPeakList_ = value;
                    }
                }
            }
        }

        RoverMassMarks sppMarks_;
        /// <summary>
        /// Mass marks for the quantitation peaks. A new set replaces any earlier set in the
        /// mass-mark manager. Null deletes the current set and refreshes the viewer so that the
        /// marks disappear.
        /// </summary>
        internal RoverMassMarks SPPMarks
        {
            get
            {
                return sppMarks_;
            }
            set
            {
                if (sppMarks_ != value)
                {
                    if (value != null)
                    {
                        if (sppMarks_ != null)
                        {
                            // Deletes the old marks before adding the new ones, so the manager
                            // never holds two sets of quantitation marks.
                            this.MassMarkerManager.Delete(sppMarks_);
                        }
                        sppMarks_ = value;

                        this.MassMarkerManager.Add(sppMarks_);
                    }
                    else
                    {
                        this.MassMarkerManager.Delete(sppMarks_);
                        sppMarks_ = null;

                        this.ScanView.ScanViewer.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Selection flags for the SPP peaks, as passed to ShowMS1SPPQuantInformation.
        /// </summary>
        internal List<bool> SelectedSPPPeaks
        {
            get;
            set;
        }

        /// <summary>
        /// Traces and peak list from the last ShowMS1DPPQuantInformation call.
        /// </summary>
        internal List<IRoverXYTrace> DPPTraces
        {
            get;
            set;
        }

        internal IPeakList4 DPPPeakList
        {
            get;
            set;
        }

        internal ScanViewAxWrapper ScanView
        {
            get { return scanView_; }
        }

        internal int Pane
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved on every access rather than cached, so it follows whatever document the scan
        /// view manager currently maps to this viewer.
        /// </summary>
        internal GUIProjectDocument Document
        {
            get
            {
                return PurifierGUISettings.PurifierApplication.ScanViewManager.GetDocumentForScanViewer(ScanView);
            }
        }

        /// <summary>
        /// Created on first access and attached to the viewer while this pane is active. Later
        /// accesses return the same instance.
        /// </summary>
        internal MassMarkerManagerWrapper MassMarkerManager
        {
            get
            {
                if (massMarkMgr_ == null)
                {
                    massMarkMgr_ = new MassMarkerManagerWrapper();
                    if (ScanView.ScanViewer.ActivePane != Pane)
                    {
                        ScanView.ScanViewer.ActivePane = Pane;
                    }
                    ScanView.ScanViewer.SetMassMarkMgr(massMarkMgr_.RoverMassMarkMgr);
                }
                return massMarkMgr_;
            }
        }

        private MSMSFragmentation msmsFragmentation_;
        /// <summary>
        /// The peptide fragmentation currently shown. DisplayPeptideMatch sets it, and
        /// DisplayProteinMatch and ClearPeptideAndProteinMatch clear it. A non-null value makes
        /// ladder changes trigger Refresh.
        /// </summary>
        internal MSMSFragmentation MSMSFragmentation
        {
            get
            {
                return msmsFragmentation_;
            }
            set
            {
                if (msmsFragmentation_ != value)
                {
                    msmsFragmentation_ = value;
                }
            }
        }

        /// <summary>
        /// Lazily created fragment manager, attached to the viewer the same way as the mass-mark
        /// manager. Reading GetCount through this property, as ClearFragments does, creates it if
        /// needed.
        /// </summary>
        internal RoverFragmentMgr FragmentManager
        {
            get
            {
                if (fragmentMgr_ == null)
                {
                    fragmentMgr_ = new RoverFragmentMgr();
                    if (ScanView.ScanViewer.ActivePane != Pane)
                    {
                        ScanView.ScanViewer.ActivePane = Pane;
                    }
                    ScanView.ScanViewer.SetFragmentMgr(fragmentMgr_);
                }
                return fragmentMgr_;
            }
        }

        private EnzymeDigest enzymeDigest_;
        /// <summary>
        /// Digest for the protein currently shown. RedisplayProteinMatch only acts while it is
        /// non-null, and DisplayPeptideMatch sets it to null.
        /// </summary>
        internal EnzymeDigest EnzymeDigest
        {
            get
            {
                return enzymeDigest_;
            }
            set
            {
                if (enzymeDigest_ != value)
                {
                    enzymeDigest_ = value;
                }
            }
        }

        /// <summary>
        /// Result of the last protein digest calculation. It is also handed to DigestManager.
        /// </summary>
        internal DigestGlue DigestGlue
        {
            get
            {
                return enzymeDigestGlue_;
            }
            set
            {
                if (enzymeDigestGlue_ != value)
                {
                    enzymeDigestGlue_ = value;
                }
            }
        }

        /// <summary>
        /// Lazily created digest manager, attached to the viewer with this pane active.
        /// </summary>
        internal DigestManagerWrapper DigestManager
        {
            get
            {
                if (digestMgr_ == null)
                {
                    digestMgr_ = new DigestManagerWrapper();
                    if (ScanView.ScanViewer.ActivePane != Pane)
                    {
                        ScanView.ScanViewer.ActivePane = Pane;
                    }
                    ScanView.ScanViewer.SetDigestMgr(digestMgr_.RoverDigestManager);
                }
                return digestMgr_;
            }
        }

        /// <summary>
        /// Changing the C-terminal ladder charge redraws the pane, but only when a peptide
        /// fragmentation or a de novo solution is present to use it.
        /// </summary>
        internal int CTermLadder
        {
            get
            {
                return cTermLadder_;
            }
            set
            {
                if (cTermLadder_ != value)
                {
                    cTermLadder_ = value;
                    if (MSMSFragmentation != null || DenovoSolutionProvider != null)
                    {
                        if (scanView_.ScanViewer.ActivePane != Pane)
                        {
                            scanView_.ScanViewer.ActivePane = Pane;
                        }
                        // Refresh rebuilds all overlays, and the peptide or de novo display picks
                        // up the new ladder charge.
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// N-terminal counterpart of CTermLadder, with the same refresh rule.
        /// </summary>
        internal int NTermLadder
        {
            get
            {
                return nTermLadder_;
            }
            set
            {
                if (nTermLadder_ != value)
                {
                    nTermLadder_ = value;
                    if (MSMSFragmentation != null || DenovoSolutionProvider != null)
                    {
                        if (scanView_.ScanViewer.ActivePane != Pane)
                        {
                            scanView_.ScanViewer.ActivePane = Pane;
                        }
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Sequence tag being shown. The setter moves two subscriptions to the new provider: the
        /// tag's PropertyChanged and its spectrum source's PropertyChanged. It also sets PeakList
        /// to the provider's peak list.
        /// </summary>
        internal ISequenceTagProvider SequenceTagProvider
        {
            get
            {
                return sequenceTagProvider_;
            }
            private set
            {
                if (sequenceTagProvider_ != value)
                {
                    // remove old event handler
                    if (this.sequenceTagProvider_ != null && this.sequenceTagProvider_.ToSequenceTag() != null)
                    {
                        // The tag handler is removed outside the try block. The source handler is
                        // removed inside it, and any exception from reaching the source is
                        // swallowed.
                        this.sequenceTagProvider_.ToSequenceTag().PropertyChanged -= this.sequenceTag_PropertyChanged;
                        try
                        {
                            // Only reaches for the old source while the current peak list is
                            // loaded.
                            if (this.PeakList != null && this.PeakList.PeakLists.Loaded)
                            {
                                this.sequenceTagProvider_.ToPeakList().Spectrum.Source.PropertyChanged -= this.tagSource_PropertyChanged;
                            }
                        }
                        catch
                        {
                        }
                    }

                    sequenceTagProvider_ = value;

                    // add event handler for new object
                    if (sequenceTagProvider_ != null)
                    {
                        this.sequenceTagProvider_.ToSequenceTag().PropertyChanged -= this.sequenceTag_PropertyChanged;
                        this.sequenceTagProvider_.ToSequenceTag().PropertyChanged += this.sequenceTag_PropertyChanged;
                        try
                        {
                            // Setting PeakList here also hooks the pane to that peak list's load
                            // and delete events.
                            this.PeakList = this.SequenceTagProvider.ToPeakList();
                            this.sequenceTagProvider_.ToPeakList().Spectrum.Source.PropertyChanged -= this.tagSource_PropertyChanged;
                            this.sequenceTagProvider_.ToPeakList().Spectrum.Source.PropertyChanged += this.tagSource_PropertyChanged;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// De novo solution being shown. The setter moves the DeNovoSearch subscription to the new
        /// provider and takes the solution's peak list as PeakList.
        /// </summary>
        internal IDeNovoSolutionProvider DenovoSolutionProvider
        {
            get
            {
                return denovoSolProvider_;
            }
            private set
            {
                if (denovoSolProvider_ != value)
                {
                    if (denovoSolProvider_ != null)
                    {
                        // remove old event handler
                        try
                        {
                            // A null DeNovoSearch on the old provider is tolerated, so detaching
                            // never throws from here.
                            this.denovoSolProvider_.DeNovoSearch.PropertyChanged -= this.deNovoSearch_PropertyChanged;
                        }
                        catch (NullReferenceException)
                        {
                        }
                    }

                    denovoSolProvider_ = value;

                    if (denovoSolProvider_ != null)
                    {
                        denovoSolProvider_.DeNovoSearch.PropertyChanged +=
                            new System.ComponentModel.PropertyChangedEventHandler(this.deNovoSearch_PropertyChanged);

                        this.PeakList = this.denovoSolProvider_.SolutionPeakList;
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds every overlay: it clears fragments once, reapplies the user digests and
        /// fragmentations without clearing again, and then redraws whichever peptide, protein, tag
        /// or de novo state is still held.
        /// </summary>
        internal void Refresh()
        {
            this.ClearFragments();

            // Passing false avoids a second ClearFragments, since the clear was already done just
            // above.
            this.UpdateCalculator(Document, false);

            RedisplayPeptideMatch();
            RedisplayProteinMatch();
            RedisplayTag();
            RedisplayDeNovo();

            scanView_.ScanViewer.SetRecalc(true);
        }

        /// <summary>
        /// Redraws the held peptide with refreshing=true, which keeps the current fragments and the
        /// user's selected ion series.
        /// </summary>
        internal void RedisplayPeptideMatch()
        {
            if (this.MSMSFragmentation != null && this.MSMSFragmentation.Peptide != null && this.PeakList != null)
            {
                this.DisplayPeptideMatch(this.MSMSFragmentation.Peptide, this.PeakList, true);

                this.scanView_.ScanViewer.SetRecalc(true);

                this.CurrentMS1QuantMatch = null;
            }
        }

        /// <summary>
        /// Only runs when a protein digest is active. DisplayPeptideMatch nulls EnzymeDigest, so
        /// after a peptide has been shown this does nothing.
        /// </summary>
        internal void RedisplayProteinMatch()
        {
            if (this.EnzymeDigest != null && this.protein_ != null)
            {
                this.DisplayProteinMatch(this.protein_, true);

                this.scanView_.ScanViewer.SetRecalc(true);

                this.CurrentMS1QuantMatch = null;
            }
        }

        /// <summary>
        /// Rebuilds the sequence tag glue from the same provider, which picks up current
        /// preferences.
        /// </summary>
        internal void RedisplayTag()
        {
            if (this.SequenceTagProvider != null)
            {
                this.StartSequenceTag(this.SequenceTagProvider);

                this.CurrentMS1QuantMatch = null;
            }
        }

        /// <summary>
        /// DisplayDenovo clears peptide and protein state, so a de novo redisplay replaces any
        /// match drawn before it.
        /// </summary>
        internal void RedisplayDeNovo()
        {
            if (this.DenovoSolutionProvider != null)
            {
                this.DisplayDenovo(this.DenovoSolutionProvider);

                this.CurrentMS1QuantMatch = null;
            }
        }

        /// <summary>
        /// Shows the fragment ladders for a peptide match. When refreshing is false it starts from
        /// a clean pane, reapplies the user fragmentations and resets the selected ions. When
        /// refreshing is true it keeps the existing fragments. De novo overlays and any protein
        /// digest are always dropped.
        /// </summary>
        internal void DisplayPeptideMatch(IPurifierPeptide peptide, PeakList peakList, bool refreshing = false)
        {
            if (!refreshing)
            {
                this.ClearFragments();
            }
            this.ClearDenovo();
            this.EnzymeDigest = null;

            // An invalid or null peptide leaves the pane cleared, and PeakList is not changed.
            if (peptide == null || !peptide.IsValid)
            {
                return;
            }

            this.PeakList = peakList;

            if (peptide is ICrossLinkMatch && (peptide as ICrossLinkMatch).IsIntactCrosslink)
            {
                return; // we don't display fragmentations for intact crosslinks.
            }

            // When the same peptide is shown again, its selected ion series are copied before a
            // new fragmentation object may replace the old one. They are restored after
            // ApplyPreferences, so preferences do not overwrite the user's choice.
            PurifierIonSeriesCollection savedFragmentation =
                this.MSMSFragmentation != null && this.MSMSFragmentation.Peptide == peptide ? new PurifierIonSeriesCollection(this.MSMSFragmentation.SelectedIons) : null; 

            // A Mascot peptide gets a fresh fragmentation built from its search result. Other
            // peptide types keep the current MSMSFragmentation.
            if (peptide is PurifierPeptideMascot)
            {
                this.MSMSFragmentation = new GUIMSMSFragmentation((peptide as PurifierPeptideMascot).SearchResult);
            }

            if (!refreshing)
            {
                UpdateCalculator(Document, false);
            }

            // A fresh display drops any ion selection. The saved copy below is only non-null when
            // the peptide is unchanged.
            if (!refreshing && this.MSMSFragmentation.SelectedIons != null)
            {
                this.MSMSFragmentation.SelectedIons = null; // clear for any newly opened search.
            }

            // Clamps the C-terminal ladder charge. A value above 2 always drops to 1, and 2 is
            // kept only when the fragmentation is doubly charged. For example, 2 with
            // DoublyCharged false gives 1, and 2 with DoublyCharged true stays 2.
            if (this.CTermLadder > 1)
            {
                if (!this.MSMSFragmentation.DoublyCharged || this.CTermLadder > 2)
                {
                    // If we're currently doing dipeptide fragmentations OR we're requesting something
                    // illegal set it back to singlet.
                    cTermLadder_ = 1; // doesn't fire charge-state change event (which will refresh fragmentations)
                }
            }

            // Same clamping rule as above for the N-terminal ladder.
            if (this.NTermLadder > 1)
            {
                if (!this.MSMSFragmentation.DoublyCharged || this.NTermLadder > 2)
                {
                    // If we're currently doing dipeptide fragmentations OR we're requesting something
                    // illegal set it back to singlet.
                    nTermLadder_ = 1; // doesn't fire charge-state change event (which will refresh fragmentations)
                }
            }

            // The charges are copied before ApplyPreferences and before Calculate, so the ladders
            // are computed at the clamped values.
            this.MSMSFragmentation.CTermCharge = CTermLadder;
            this.MSMSFragmentation.NTermCharge = NTermLadder;
            this.MSMSFragmentation.ApplyPreferences();

            if (savedFragmentation != null)
            {
                this.MSMSFragmentation.SelectedIons = savedFragmentation;
            }

            // The peptide is assigned after the preferences and selections are in place and just
            // before Calculate uses them.
            this.MSMSFragmentation.Peptide = peptide;

            // A failed calculation is logged and clears fragmentationGlue_, so nothing is drawn
            // for this peptide.
            try
            {
                this.fragmentationGlue_ = this.MSMSFragmentation.Calculate(peakList);
            }
            catch (Exception ex)
            {
                this.fragmentationGlue_ = null;
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            // On success the glue is registered twice: with the fragment manager for the ladders,
            // and with the mass-mark manager for their marks.
            if (fragmentationGlue_ != null)
            {
                // Even when the calculation returned a glue, a specific last-error code on the
                // Mascot search result is reported to the user with its error text.
                if (peptide is PurifierPeptideMascot &&
                    (peptide as PurifierPeptideMascot).SearchResult.getLastError() == 263680 /* MSREZ_NULL_FRAGMENTATION */)
                {
                    PurifierGUISettings.PurifierApplication.ReportError((peptide as PurifierPeptideMascot).SearchResult.getLastErrorString());
                }

                this.FragmentManager.AddFragmentGlue(fragmentationGlue_.ToRoverLib());

                this.MassMarkerManager.Add(fragmentationGlue_.Fragmentation.MassMarks.ToRoverLib());
            }

            this.CurrentMS1QuantMatch = null;
        }

        /// <summary>
        /// Shows an enzyme digest for a protein. It drops any peptide fragmentation and remembers
        /// the protein for RedisplayProteinMatch. A null protein leaves the pane cleared.
        /// </summary>
        internal void DisplayProteinMatch(IPurifierProtein protein, bool refreshing = false)
        {
            if (!refreshing)
            {
                this.ClearFragments();
            }

            this.MSMSFragmentation = null;

            this.protein_ = protein;

            if (protein == null)
            {
                return;
            }

            this.PeakList = protein.PeakList;

            // Only Mascot proteins get a new digest object. Otherwise the current EnzymeDigest is
            // used.
            if (protein is PurifierProteinMascot)
            {
                this.EnzymeDigest = new EnzymeDigest(protein.ProjectManager);
            }

            // The digest is calculated only when the protein's sequence can be obtained. If it
            // cannot, the pane shows no digest for it.
            if ((protein.GetSequenceGUISafe(ScanView.LayoutPanel.FindPurifierApplication(), true)))
            {
                // On a fresh display, or when no charges were kept, the digest's own default
                // charges are taken. On a refresh the kept charges win.
                if (!refreshing || proteinCharge_ == null || proteinCharge_.Count == 0)
                {
                    proteinCharge_ = this.EnzymeDigest.DefaultCharge;
                }

                this.EnzymeDigest.DefaultCharge = proteinCharge_;

                this.EnzymeDigest.ApplyPreferences();

                this.EnzymeDigest.AddProtein(protein);

                // The digest is calculated against the protein's peak list, which was assigned to
                // PeakList above.
                this.DigestGlue = this.EnzymeDigest.Calculate(this.PeakList);
                this.DigestManager.AddDigestGlue(this.DigestGlue);
            }

            this.CurrentMS1QuantMatch = null;
        }

        /// <summary>
        /// Removes fragment ladders. If a quantitation match is showing, it clears only the
        /// quantitation overlay. Otherwise it also clears mass marks, digests, the tag and the de
        /// novo overlay. Failures inside the inner block are reported and logged without being
        /// rethrown.
        /// </summary>
        internal void ClearFragments()
        {
            try
            {
                // Accessing FragmentManager creates and attaches the manager if it does not exist
                // yet.
                if (this.FragmentManager.GetCount > 0)
                {
                    this.FragmentManager.RemoveAll();
                }
                if (this.CurrentMS1QuantMatch != null)
                {
                    this.ClearMS1QuantInformation();
                }
                else
                {
                    try
                    {
                        // The fields are checked instead of the properties so that clearing never
                        // creates a manager just to empty it.
                        if (massMarkMgr_ != null)
                        {
                            this.MassMarkerManager.DeleteAll();
                        }

                        if (digestMgr_ != null)
                        {
                            this.DigestManager.RemoveAll();
                        }

                        // Passing null to SequenceTag and DenovoSol clears those overlays in the
                        // viewer. This is skipped once the viewer is disposed.
                        if (!scanView_.IsDisposed)
                        {
                            this.ScanView.ScanViewer.SequenceTag(null);
                            this.ScanView.ScanViewer.DenovoSol(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.ls_GUI);

                        PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                }
            }
            catch (NullReferenceException ex) //occurs after this.ScanView has been disposed
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Forgets the peptide fragmentation and the protein digest. It does not touch what is
        /// already drawn, and null references raised while doing so are ignored.
        /// </summary>
        internal void ClearPeptideAndProteinMatch()
        {
            try
            {
                this.MSMSFragmentation = null;

                this.EnzymeDigest = null;
            }
            catch (NullReferenceException)
            {
                // Sometimes, ISpectrumSource is null
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// Draws the user's own digests or fragmentations for the pane's spectrum, chosen by scan
        /// type. The work always runs on the UI thread: a call from another thread re-posts itself
        /// there with the same arguments and returns at once.
        /// </summary>
        internal void UpdateCalculator(GUIProjectDocument document, bool clearFragments = true)
        {
            // Always do this processing on the UI thread as it writes directly to the OCX
            if (!GUIUtils.IsUIThread)
            {
                settings.PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
                    () => UpdateCalculator(document, clearFragments)
                );
                return;
            }

            // Only scan viewer panes can supply a spectrum source for a pane number. Other views
            // do nothing here.
            if (ScanView is ScanViewerPane)
            {
                if (clearFragments)
                {
                    ClearFragments();
                }

                ISpectrumSource spectrumSource = (ScanView as ScanViewerPane).GetSpectrumSourceForPane(Pane);

                if (spectrumSource != null)
                {
                    mdroapi.mdroScanType_e scanType = spectrumSource.ToSpectrum().ScanType;
                    mdroapi.ScanType scanType2 = spectrumSource.ToSpectrum().ScanType2;

                    // PMF and merged scans get the user's digests, and MS/MS and ICR scans get the
                    // user's fragmentations. Any other scan type returns before the quantitation
                    // match is cleared.
                    switch (scanType)
                    {
                        case mdroapi.mdroScanType_e.mdroScan_ExperimentalPMF:
                        case mdroapi.mdroScanType_e.mdroScan_Merged:
                            displayUserDigest(document, scanType2, spectrumSource as IPeakListSource);
                            break;
                        case mdroapi.mdroScanType_e.mdroScan_ExperimentalMSMS:
                        case mdroapi.mdroScanType_e.mdroScan_ICR:
                            displayUserFragmentation(document, scanType2, spectrumSource as IPeakListSource);
                            break;
                        default:
                            return;
                    }
                }
                this.CurrentMS1QuantMatch = null;
            }
        }

        /// <summary>
        /// Shows a de novo solution. It clears any earlier de novo overlay and peptide or protein
        /// state, clamps the ladder charges to the precursor charge, and hands a filled glue to the
        /// viewer. Any failure is logged and reported, not thrown.
        /// </summary>
        internal void DisplayDenovo(IDeNovoSolutionProvider denovoSol)
        {
            try
            {
                this.ClearDenovo();
                this.ClearPeptideAndProteinMatch();

                // A new glue is created on every call. ClearDenovo above has already released the
                // previous one.
                denovoGlue_ = new RoverDenovoGlue();

                this.DenovoSolutionProvider = denovoSol;

                // A ladder charge above 1 cannot exceed the absolute solution charge. For example,
                // NTermLadder 2 with charge 1 becomes 1, while charge -2 keeps 2. The field is
                // written directly so that Refresh is not triggered.
                if (this.NTermLadder > 1 && this.NTermLadder > Math.Abs(denovoSol.DeNovoSolution.GetCharge()))
                {
                    nTermLadder_ = 1;
                }
                if (this.CTermLadder > 1 && this.CTermLadder > Math.Abs(denovoSol.DeNovoSolution.GetCharge()))
                {
                    cTermLadder_ = 1;
                }

                RoverDenovoSolution rds;
                RoverDenovoDeltas rdd;
                
                // The viewer receives the glue only if the conversion succeeds. Otherwise the
                // provider stays set but nothing is drawn.
                if (denovoSol.ToRoverLib(this.NTermLadder, this.CTermLadder, denovoSol.SelectedSeries, out rds, out rdd))
                {
                    denovoGlue_.DenovoSolution = rds;
                    denovoGlue_.ParentMass = denovoSol.SolutionPeakList.PrecursorMZRatio;
                    denovoGlue_.PrecursorCharge = denovoSol.SolutionPeakList.PrecursorCharge; ;
                    denovoGlue_.FragTolerance = denovoSol.DeNovoParameters.GetFragmentTolerance().ToRoverLib() as RoverTolerance;
                    denovoGlue_.Deltas = rdd;
                    // Ladder colours come from the fragmentation preferences of the solution's own
                    // document.
                    denovoGlue_.CTermColor = (uint)denovoSol.Document.ProjectManager.DistillerData.FragmentationPrefs.ClrCTerm;
                    denovoGlue_.NTermColor = (uint)denovoSol.Document.ProjectManager.DistillerData.FragmentationPrefs.ClrNTerm;

                    scanView_.ScanViewer.SetRecalc(true);
                    scanView_.ScanViewer.DenovoSol(denovoGlue_);
                }

                this.CurrentMS1QuantMatch = null;
            }
            catch (Exception ex)
            {
                PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);

                settings.PurifierGUISettings.PurifierApplication.ReportException(ex.ToPurifierException(), ms_loggingmonitor.Source_e.ls_GUI);
            }
        }

        /// <summary>
        /// Drops the de novo overlay and its provider. Setting the provider to null also detaches
        /// its DeNovoSearch handler.
        /// </summary>
        internal void ClearDenovo()
        {
            try
            {
                if (denovoGlue_ != null || this.DenovoSolutionProvider != null)
                {
                    if (!scanView_.IsDisposed)
                    {
                        this.ScanView.ScanViewer.DenovoSol(null);
                    }
                    denovoGlue_ = null;
                    this.DenovoSolutionProvider = null;
                }
            }
            catch (NullReferenceException nullEx) //occurs after this.ScanView has been disposed
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(nullEx, ms_loggingmonitor.Source_e.ls_GUI, false);
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a sequence tag glue from the tag and the document's de novo/tag preferences, then
        /// draws it. One glue instance is reused across calls and only its fields are overwritten.
        /// </summary>
        internal void StartSequenceTag(ISequenceTagProvider seqTagProvider)
        {
            if (seqTagGlue_ == null)
            {
                seqTagGlue_ = new RoverSequenceTagGlue();
            }

            // The provider is assigned before the peak list check, so the tag subscriptions exist
            // even when this method returns early with a warning.
            this.SequenceTagProvider = seqTagProvider;

            GUIProjectDocument doc = seqTagProvider.GetProjectDocument();
            quasanix.purifier_api.sequencetags.ms_sequencetag seqTag = seqTagProvider.ToSequenceTag();

            // Modified and terminal residue sets and both tolerances come from the document's
            // default Mascot server configuration and its tag search parameters.
            ModdedResidues modResidues = new ModdedResidues(doc.ProjectManager.DistillerData.DefaultMascotServer.ConfigFiles, null);
            IRoverSequence moddedResidues = RoverLibHelper.MakeModdedResidues(modResidues, doc.ProjectManager.DistillerData.DenovoTagPrefs.Parameters);
            IRoverSequence terminalResidues = RoverLibHelper.MakeTerminalResidues(modResidues, doc.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.ToMascotSearchPreferences());
            IRoverTolerance peptideTol = doc.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.GetPeptideTolerance().ToRoverLib() as RoverTolerance;
            IRoverTolerance fragTol = doc.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.GetFragmentTolerance().ToRoverLib() as RoverTolerance;

            // The peak list is looked up through the document, not through the provider.
            PeakList peakList = doc.GetSequenceTagPeakList(seqTag);
            if (peakList == null)
            {
                PurifierGUISettings.PurifierApplication.DisplayWarningMessage("Failed to find peaklist for project tag");
                return;
            }
            seqTagGlue_.Tags = seqTagProvider.ToRoverLib() as RoverSequenceTags;
            seqTagGlue_.StartPeak = seqTag.StartPeakID;
            seqTagGlue_.AAs = moddedResidues as RoverSequence;
            seqTagGlue_.TerminalAAs = terminalResidues as RoverSequence;
            seqTagGlue_.ParentMass = peakList.PrecursorMZRatio;
            seqTagGlue_.ParentCharge = seqTag.PrecursorCharge;
            seqTagGlue_.PeptideTolerance = peptideTol as RoverTolerance;
            seqTagGlue_.FragTolerance = fragTol as RoverTolerance;
            seqTagGlue_.SequenceColor = (uint)doc.ProjectManager.DistillerData.FragmentationPrefs.ClrNTerm;
            seqTagGlue_.ComplementColor = (uint)doc.ProjectManager.DistillerData.FragmentationPrefs.ClrCTerm;
            seqTagGlue_.MissedPeaks = seqTag.MissedPeak.ToOneOrZero().ToInt(0); //We only support zero or one missed peak in just sequence tag in any case.
            seqTagGlue_.ErrorTag = seqTag.ErrorTag;
            seqTagGlue_.ShowComplementary = seqTag.ShowComp;

            // The suggestion colour is applied after the other fields and before the glue is
            // handed to the viewer.
            this.SetSeqTagGluePreferences(doc.ProjectManager.DistillerData.DenovoTagPrefs);

            scanView_.ScanViewer.SequenceTag(seqTagGlue_);
            scanView_.ScanViewer.UpdateSequenceTagLayout();

            // Validity is only known after the viewer has laid out the tag. An invalid tag is
            // marked on its provider and removed from the pane.
            if (!seqTagGlue_.SeqtagValid)
            {
                seqTagProvider.SetInvalid();
                this.ClearSequenceTag(false);
            }

            this.CurrentMS1QuantMatch = null;
        }

        /// <summary>
        /// Updates the suggested-sequence colour on the current tag glue, if any. With refresh set
        /// it also re-lays out the tag.
        /// </summary>
        internal void SetSeqTagGluePreferences(quasanix.purifier_api.distillerdata.DenovoTagPreferences preferences, bool refresh = false)
        {
            if (seqTagGlue_ != null)
            {
                seqTagGlue_.SugestColor = (uint)preferences.Parameters.ClrSuggestSeq;

                if (refresh)
                {
                    this.scanView_.ScanViewer.UpdateSequenceTagLayout();
                }
            }
        }

        /// <summary>
        /// Applies new N-terminal and C-terminal colours to every fragment glue in the manager, to
        /// the peptide fragmentation, to the tag glue and to the de novo glue. Only the first two
        /// kinds are redrawn when refresh is set. The de novo colours are stored without a redraw.
        /// </summary>
        internal void SetMSMSFragmentationPreferences(quasanix.purifier_api.distillerdata.FragmentationPreferences preferences, bool refresh = false)
        {
            if (this.MSMSFragmentation != null)
            {
                // Items are indexed from 0 to GetCount - 1.
                for (int ii = 0; ii < this.FragmentManager.GetCount; ++ii)
                {
                    this.FragmentManager.GetItem(ii).NTermColor = (uint)preferences.ClrNTerm;
                    this.FragmentManager.GetItem(ii).CTermColor = (uint)preferences.ClrCTerm;
                }
                (this.MSMSFragmentation as GUIMSMSFragmentation).NTermColour = preferences.ClrNTerm;
                (this.MSMSFragmentation as GUIMSMSFragmentation).CTermColour = preferences.ClrCTerm;

                if (refresh)
                {
                    this.scanView_.ScanViewer.SetRecalc(true);
                }
            }

            if (seqTagGlue_ != null)
            {
                seqTagGlue_.SequenceColor = (uint)preferences.ClrNTerm;
                seqTagGlue_.ComplementColor = (uint)preferences.ClrCTerm;

                if (refresh)
                {
                    this.scanView_.ScanViewer.UpdateSequenceTagLayout();
                }
            }

            if (denovoGlue_ != null)
            {
                denovoGlue_.NTermColor = (uint)preferences.ClrNTerm;
                denovoGlue_.CTermColor = (uint)preferences.ClrCTerm;
            }
        }

        /// <summary>
        /// Removes the sequence tag from the viewer and drops its provider. With update set, the
        /// glue's tags are synced first. Exceptions are logged and rethrown.
        /// </summary>
        internal void ClearSequenceTag(bool update = true)
        {
            try
            {
                if (update)
                {
                    // UpdateSequenceTag can itself call back here with update=false for a deleted
                    // tag. That inner call does not update again, so there is no recursion loop.
                    this.UpdateSequenceTag();
                }

                if (SequenceTagProvider != null)
                {
                    if (!scanView_.IsDisposed)
                    {
                        this.ScanView.ScanViewer.SequenceTag(null);
                    }

                    this.SequenceTagProvider = null;
                }

                if (!scanView_.IsDisposed)
                {
                    this.ScanView.ScanViewer.SetRecalc(true);
                }
            }
            catch (Exception ex)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.ls_GUI, true);
                throw ex;
            }
        }

        /// <summary>
        /// Pushes the provider's current tag data into the existing glue, or clears the tag if it
        /// has been marked deleted. It does nothing without both a provider and a glue.
        /// </summary>
        internal void UpdateSequenceTag()
        {
            if (this.SequenceTagProvider != null && this.seqTagGlue_ != null)
            {
                if (this.SequenceTagProvider.ToSequenceTag().IsDelete)
                {
                    this.ClearSequenceTag(false);
                    return;
                }

                this.seqTagGlue_.Tags.UpdateSequenceTag(this.SequenceTagProvider);
            }
        }

        /// <summary>
        /// Switches the pane to SPP quantitation display and shows the given peak list, marks and
        /// selections. The match is set before the peak list, so a ClearFragments call in between
        /// would treat the pane as showing quantitation.
        /// </summary>
        internal void ShowMS1SPPQuantInformation(
            MS1QuantMatch match,
            IPeakList4 sppPeakList,
            IRoverMassMarks sppMarks,
            List<bool> selected)
        {
            this.DisplaySPP = true;
            this.CurrentMS1QuantMatch = match;

            this.SPPPeakList = sppPeakList;
            this.SPPMarks = sppMarks as RoverMassMarks;
            this.SelectedSPPPeaks = selected;
        }

        /// <summary>
        /// Switches to DPP quantitation display. It draws each non-null trace in black, restores
        /// the scan colour, and adds the peak list if one is given.
        /// </summary>
        internal void ShowMS1DPPQuantInformation(MS1QuantMatch match, List<IRoverXYTrace> dppTraces, IPeakList4 dppPeaks)
        {
            this.DisplayDPP = true;
            this.CurrentMS1QuantMatch = match;

            Color originalColor = scanView_.ScanViewer.ScanColour;

            this.ScanView.ScanViewer.ScanColour = Color.Black;

            for (int ii = 0; ii < dppTraces.Count; ++ii)
            {
                if (dppTraces[ii] != null)
                {
                    this.ScanView.ScanViewer.SetSpectrum(dppTraces[ii]);
                }
            }
            this.ScanView.ScanViewer.ScanColour = originalColor;

            if (dppPeaks != null)
            {
                this.ScanView.ScanViewer.AddPeaklist(dppPeaks);
            }

            this.DPPTraces = dppTraces;
            this.DPPPeakList = dppPeaks;
        }

        /// <summary>
        /// Removes the SPP quantitation overlay and the match. Layout is suspended around the
        /// changes so the viewer does not redraw for each step.
        /// </summary>
        internal void ClearMS1QuantInformation()
        {
            if (!this.ScanView.IsDisposed)
            {
                this.ScanView.ScanViewer.SuspendLayout();
            }

            // Setting SPPMarks to null deletes the marks and refreshes the viewer. Setting
            // SPPPeakList to null deletes the peaklist it added.
            this.SPPMarks = null;
            this.SPPPeakList = null;
            this.SelectedSPPPeaks = null;
            this.CurrentMS1QuantMatch = null;

            if (!this.ScanView.IsDisposed)
            {
                this.ScanView.ScanViewer.ResumeLayout();
            }
        }

        /// <summary>
        /// For each digest in the document flagged Show, configures the document's digest object
        /// with its charges, scan type and protein, then registers the calculated result. Without a
        /// peak list source, Calculate receives null.
        /// </summary>
        private void displayUserDigest(GUIProjectDocument document, mdroapi.ScanType scanType2, IPeakListSource peakListSource = null)
        {
            if (document != null && document.ProjectManager.DistillerData.Digests != null)
            {
                foreach (quasanix.purifier_api.distillerdata.DigestT digest in document.ProjectManager.DistillerData.Digests)
                {
                    if (digest.Show)
                    {
                        EnzymeDigest ed = document.GetDigest(digest);
                        // Charges and scan type are set before ApplyPreferences and Calculate.
                        ed.DefaultCharge = digest.GetCharge();
                        ed.ScanType = scanType2;
                        ed.AddProtein(digest.Protein);
                        ed.ApplyPreferences();

                        DigestManager.AddDigestGlue(ed.Calculate(peakListSource != null ? peakListSource.ToPeakList() : null));
                    }
                }
            }

            this.CurrentMS1QuantMatch = null;
        }

        /// <summary>
        /// For each fragmentation in the document flagged Show, configures the document's
        /// fragmentation object and registers its ladders and mass marks. Its colours are set after
        /// ApplyPreferences, so the per-item colours are the ones that remain.
        /// </summary>
        private void displayUserFragmentation(GUIProjectDocument document, mdroapi.ScanType scanType2, IPeakListSource peakList = null)
        {
            foreach (quasanix.purifier_api.distillerdata.FragmentT fragmentation in document.ProjectManager.DistillerData.Fragmentations)
            {
                if (fragmentation.Show)
                {
                    GUIMSMSFragmentation guiFragmentation = document.GetFragmentation(fragmentation);
                    guiFragmentation.CTermCharge = fragmentation.CTermCharge;
                    guiFragmentation.NTermCharge = fragmentation.NTermCharge;
                    guiFragmentation.ScanType = scanType2;
                    guiFragmentation.ApplyPreferences();
                    guiFragmentation.NTermColour = fragmentation.NTermClr;
                    guiFragmentation.CTermColour = fragmentation.CTermClr;

                    FragmentationGlue fragmentationGlue = guiFragmentation.Calculate(peakList != null ? peakList.ToPeakList() : null);
                    this.FragmentManager.AddFragmentGlue(fragmentationGlue.ToRoverLib());

                    this.MassMarkerManager.Add(fragmentationGlue.Fragmentation.MassMarks.ToRoverLib());
                }
            }

            this.CurrentMS1QuantMatch = null;
        }

        /// <summary>
        /// Reacts to changes on the current sequence tag. Deletion clears it, and a ShowComp change
        /// updates the glue and layout in place. A MissedPeak change rebuilds the glue, because the
        /// missed-peak count is only read in StartSequenceTag.
        /// </summary>
        private void sequenceTag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDelete" && sender is quasanix.purifier_api.sequencetags.ms_sequencetag &&
                (sender as quasanix.purifier_api.sequencetags.ms_sequencetag).IsDelete)
            {
                this.ClearSequenceTag(false);
            }
            else if (e.PropertyName == "ShowComp" && sender is quasanix.purifier_api.sequencetags.ms_sequencetag)
            {
                this.seqTagGlue_.ShowComplementary = (sender as quasanix.purifier_api.sequencetags.ms_sequencetag).ShowComp;
                this.ScanView.ScanViewer.UpdateSequenceTagLayout();
            }
            else if (e.PropertyName == "MissedPeak" && sender is quasanix.purifier_api.sequencetags.ms_sequencetag)
            {
                this.UpdateSequenceTag();
                this.StartSequenceTag(this.SequenceTagProvider);
            }
        }

        /// <summary>
        /// A deleted de novo search clears its overlay and then redraws whatever remains through
        /// Refresh.
        /// </summary>
        private void deNovoSearch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is quasanix.purifier_api.denovo.DeNovoSearch && (sender as quasanix.purifier_api.denovo.DeNovoSearch).IsDelete)
            {
                this.ClearDenovo();
                this.Refresh();
            }
        }

        /// <summary>
        /// When the tag's spectrum source unloads, the provider is dropped and the tag cleared. The
        /// provider is nulled first, so ClearSequenceTag only requests a recalc.
        /// </summary>
        private void tagSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLoaded" &&
                !(sender as quasanix.purifier_api.ISource).IsLoaded
                )
            {
                // The setter only detaches this source handler while PeakList is loaded, so the
                // handler removes itself below as well.
                this.SequenceTagProvider = null;
                this.ClearSequenceTag(true);
                (sender as quasanix.purifier_api.ISource).PropertyChanged -=
                    new System.ComponentModel.PropertyChangedEventHandler(this.tagSource_PropertyChanged);
            }
        }

        /// <summary>
        /// When the peak lists unload or are deleted, every overlay is cleared, the viewer's peak
        /// list is blanked, and this pane stops listening to that collection.
        /// </summary>
        private void peakLists_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Loaded")
            {
                if (!(sender as quasanix.purifier_api.PeakLists).Loaded)
                {
                    this.ClearDenovo();
                    this.ClearFragments();
                    this.ClearPeptideAndProteinMatch();
                    this.ClearSequenceTag(false);

                    if (!this.ScanView.IsDisposed)
                    {
                        this.ScanView.ScanViewer.AddPeaklist(null);
                        this.ScanView.ScanViewer.SetRecalc(true);
                    }

                    (sender as quasanix.purifier_api.PeakLists).PropertyChanged -= peakLists_PropertyChanged;

                    // The providers are nulled after the clears, so their setters also detach the
                    // tag and de novo handlers.
                    this.SequenceTagProvider = null;
                    this.DenovoSolutionProvider = null;
                }
            }
            else if (e.PropertyName == "IsDelete" && (sender as quasanix.purifier_api.PeakLists).IsDelete)
            {
                this.ClearDenovo();
                this.ClearFragments();
                this.ClearPeptideAndProteinMatch();
                this.ClearSequenceTag(false);

                if (!this.ScanView.IsDisposed)
                {
                    this.ScanView.ScanViewer.AddPeaklist(null);
                    this.ScanView.ScanViewer.SetRecalc(true);
                }

                (sender as quasanix.purifier_api.PeakLists).PropertyChanged -= peakLists_PropertyChanged;

                this.SequenceTagProvider = null;
                this.DenovoSolutionProvider = null;
            }
        }
    }
}

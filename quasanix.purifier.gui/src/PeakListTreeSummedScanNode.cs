/*
 * Presents a peak list's summed scans as a tree node that can supply a spectrum, its source and
 * the peak list itself. The constructor reads the source's experiment type once: DIA sources get a
 * title built from the first and last scan ids and no children, and other sources get a
 * grouped-scans title and children. Expanding a non-DIA node walks the peak list's scans and adds
 * a child for each scan that the project's source tree manager can find. The SummedScan property
 * is built lazily from the peak list and source, and the spectrum and source members go through
 * it. Dispose drops the references to both parent nodes and the cached summed scan.
 */
using System;
using System.Linq;
using System.Text;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Node for the scans summed into a peak list; DIA sources show a scan range title and no
    /// children, others list the source scans.
    /// </summary>
    internal class PeakListTreeSummedScanNode : PurifierNode, ISpectrumSource, IPeakListSource
    {
        /// <summary>
        /// Supplies the source tree manager used when expanding; cleared on Dispose.
        /// </summary>
        private PeakListTreeProjectManagerNode projectManagerNode_;
        /// <summary>
        /// Source, PeakList and Project all read through this parent node, so they work only while
        /// it is set, that is, before Dispose.
        /// </summary>
        private PeakListTreePeakListNode peakListNode_;
        /// <summary>
        /// Cache behind SummedScan; null until the first read.
        /// </summary>
        private SummedScan summedScan_;
        private bool disposedValue_;

        public ISource Source { get { return peakListNode_.GetSource(); } }

        /// <summary>
        /// Built on first read and cached until Dispose.
        /// </summary>
        public SummedScan SummedScan
        {
            get
            {
                if (summedScan_ == null)
                {
                    // The scan collection is indexed from 1, so [1] is the first scan and [Count]
                    // the last.
                    int firstId = PeakList.Scans[1].Id;
                    int lastId = PeakList.Scans[PeakList.Scans.Count].Id;
                    // Not used by the constructor call below.
                    bool summing = Project.Sources.Count() > 1 && Project.ProjectManager.IsIndependentMultifile;
                    summedScan_ = new SummedScan(PeakList, Source);
                }

                return summedScan_;
            }
        }

        public PeakList PeakList { get { return peakListNode_.PeakList; } }

        public IProject Project { get { return peakListNode_.Project; } }

        public PeakListTreeSummedScanNode(PeakListTreeProjectManagerNode projectManagerNode, PeakListTreePeakListNode peakListNode)
        {
            projectManagerNode_ = projectManagerNode;
            peakListNode_ = peakListNode;

            ImageId = 5;
            // The experiment type is checked only here, so the title and HasChildren are fixed
            // when the node is built.
            if (peakListNode.Source.ExperimentType == mdroapi.mdroExperimentType_e.mdroExperimentTypeDIA)
            {
                StringBuilder title = new StringBuilder();
                title.AppendFormat("{0} ", resources.Trees.IDS_DECONVOLUTED);
                int firstScan = -1;
                int lastScan = -1;
                // With no scans both stay -1, leaving only the deconvoluted prefix.
                if (peakListNode_.PeakList.Scans != null && peakListNode_.PeakList.Scans.Count > 0)
                {
                    firstScan = peakListNode_.PeakList.Scans[1].Id;
                    lastScan = peakListNode_.PeakList.Scans[peakListNode_.PeakList.Scans.Count].Id;
                }
                // One scan, e.g. 42 to 42, replaces the title outright; a range such as 40 to 45
                // is appended to the prefix.
                if (firstScan == lastScan && firstScan != -1)
                {
                    title.Clear();
                    title.AppendFormat(resources.Trees.IDS_ONESCAN, firstScan);
                }
                else if (lastScan > firstScan)
                {
                    title.AppendFormat(resources.Trees.IDS_TWOSCANS, firstScan, lastScan);
                }
                this.Text = title.ToString();
                // With no children, expanding a DIA node adds nothing.
                HasChildren = false;
            }
            else
            {
                Text = resources.Trees.IDS_GROUPED_SCANS;
                // Lets the tree show an expander; the children are created on demand by
                // doExpandNodeImpl.
                HasChildren = true;
            }
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // Interface types compare by reference here, so only the very same manager instance
            // matches.
            return Project.ProjectManager == manager;
        }

        public override object GetTooltip()
        {
            StringBuilder buf = new StringBuilder();

            // A null scan type leaves the tooltip empty.
            mdroapi.ScanType scanType = (PeakList.MdroPeakList as mdroapi.PeakList).ScanType2;
            if (scanType != null)
            {
                // Any other polarity value adds no polarity line, but the class line below is
                // still added.
                switch (scanType.IonPolarity)
                {
                    case mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg:
                        buf.AppendFormat(resources.Trees.IDS_TT_SCAN_POLARITY, Purifier.TXT_NEGATIVE);
                        break;
                    case mdroapi.mdroIonPolarity_e.mdroIonPolarityPos:
                        buf.AppendFormat(resources.Trees.IDS_TT_SCAN_POLARITY, Purifier.TXT_POSITIVE);
                        break;
                    case mdroapi.mdroIonPolarity_e.mdroIonPolarityUnknown:
                        buf.AppendFormat(resources.Trees.IDS_TT_SCAN_POLARITY, Purifier.TXT_UNKNOWN);
                        break;
                }

                // The format resources pass through FormatControlCharacters before the values are
                // inserted.
                buf.AppendFormat(PurifierGlobals.FormatControlCharacters(resources.Trees.IDS_TT_SCAN_CLASS), scanType.GetScanClassStr(false));
                int msLevel = scanType.MSLevel;
                // MS level shows in the tooltip only above 2.
                if (msLevel > 2)
                {
                    buf.AppendFormat(PurifierGlobals.FormatControlCharacters(resources.Trees.IDS_TT_SCAN_MSLEVEL), msLevel);
                }
            }

            return buf.ToString();
        }

        public override string GetNodeId()
        {
            // Prefixing the parent's id keeps this node's id distinct from its peak list node's
            // id.
            return "Summed Scans: " + peakListNode_.GetNodeId();
        }

        public override void DoExpandNode(events.TreeNodeExpansionEventArgs args)
        {
            // Children are added only on the first expansion.
            if (NodesCount > 0) return;

            // doExpandNodeImpl is internal, so other code in the assembly can call it without this
            // guard, and then children are added again next to any already present.
            doExpandNodeImpl(args);
        }

        internal void doExpandNodeImpl(events.TreeNodeExpansionEventArgs args)
        {
            if (HasChildren)
            {
                // With a null manager no children are added, so NodesCount stays 0 and the next
                // expansion tries again.
                Trees.Managers.IProjectSourceTreeManager manager = GetProjectDocumentSourceManager();
                if (manager != null)
                {
                    mdroapi.IScanCollection scanCollection = PeakList.Scans;
                    // Indexes run from 1 to Count inclusive; scans with no node in the source tree
                    // are skipped.
                    for (int i = 1, iCount = scanCollection.Count; i <= iCount; i++)
                    {
                        mdroapi.IScan scan = scanCollection[i];
                        // Scans are matched to source tree nodes by a lookup id derived from the
                        // project, and each node found is wrapped in a new PeakListTreeScanNode.
                        SourceTreeScanNode scanNode = manager.FindScanNode(scan.GetScanLookupId(Project));
                        if (scanNode != null)
                        {
                            AddChildNode(new PeakListTreeScanNode(scanNode));
                        }
                    }
                }
            }
        }

        public override Trees.Managers.IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            return projectManagerNode_.SourceTreeProjectManagerNode;
        }

        #region ISpectrumSource, IPeakListSource Members
        /// <summary>
        /// The spectrum and the source both go through the lazy SummedScan, so the first call to
        /// either builds it.
        /// </summary>
        public Spectrum ToSpectrum() { return SummedScan.ToSpectrum(); }

        public ISource GetSource() { return SummedScan.Source; }

        /// <summary>
        /// Returns the peak list directly, without building the summed scan.
        /// </summary>
        public PeakList ToPeakList() { return PeakList; }
        #endregion

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                // Only the references are dropped; the parent nodes themselves are not disposed
                // here.
                projectManagerNode_ = null;
                peakListNode_ = null;
                summedScan_ = null;
            }

            // The base disposal runs whether or not the fields were cleared above.
            base.Dispose(disposing);
        }
        #endregion
    }
}

/*
 * Represents one peak list, and one precursor within it, as a node in the peak-lists explorer
 * tree. The node builds its children lazily on expansion: a summed-scan node, sequence tags, de
 * novo solutions and Mascot matches. It also takes later search results through
 * AddSearchPeptideNodes and AddSearchProteinsNode, and new tags through
 * SequenceTags_NewSequenceTag. The public constructor reads the peak list from the project by
 * index and adds the node to the tree's per-project node list. The internal constructor wraps a
 * given PeakList object instead. Node additions that may come from other threads are moved onto
 * the UI thread first.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using quasanix.msparser;
using quasanix.purifier;
using quasanix.purifier.gui;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using PurifierApiExtensionMethods;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using quasanix.purifier.gui.events;
using System.Text;
using System.Windows;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using quasanix.purifier_api.sequencetags;


using System.Windows.Threading;
using DevExpress.Xpf.LayoutControl;

namespace quasanix.purifier.gui
{
    internal class PeakListTreePeakListNode : PurifierNode, IPeakListSource
    {
        private IProject project_;
        private PeakList peaklist_;
        /// <summary>
        /// Peak list index, starting at 1; the internal constructor never sets it, so it stays 0
        /// and PeakList falls back to peaklist_.
        /// </summary>
        private int index_;
        private PeakListTreeProjectManagerNode pmNode_;
        /// <summary>
        /// Filled on the first read of PrecursorChargeList and returned unchanged afterwards.
        /// </summary>
        private int[] precursorCharges_;
        #region IDisposable Members

        /// <summary>
        /// Read by Dispose before it clears the object references.
        /// </summary>
        private bool disposedValue_;

        #endregion

        public IProject Project
        {
            get
            {
                return project_;
            }
        }

        public IProjectManager ProjectManager 
        {
            get { return this.Project.ProjectManager; }
        }
        /// <summary>
        /// With a positive index the peak list is read from the project's two-key indexer, e.g.
        /// index 3 and precursor 2 read Project.PeakLists[3, 2]; otherwise the wrapped peaklist_ is
        /// returned, or null when neither exists.
        /// </summary>
        public PeakList PeakList
        {
            get
            {
                if (this.PeakListIndex > 0)
                {
                    if (this.PrecursorIndex == 1)
                    {
                        return Project.PeakLists[this.PeakListIndex, 1];
                    }
                    else
                    {
                        return Project.PeakLists[this.PeakListIndex, this.PrecursorIndex];
                    }
                }
                else if (peaklist_ != null)
                {
                    return peaklist_;
                }
                return null;
            }
        }

        public int PeakListIndex
        {
            get
            {
                return index_;
            }
        }


        /// <summary>
        /// Precursor position within the peak list, starting at 1; the public constructor defaults
        /// it to 1.
        /// </summary>
        public int PrecursorIndex { get; private set; }

        /// <summary>
        /// M/Z ratio of the precursor
        /// </summary>
        public double MzRatio
        {
            // Precursor 1 takes the m/z stored on the peak list itself; higher precursor indexes
            // read it from the underlying precursor object.
            get
            {
                if (this.PrecursorIndex > 1)
                {
                    return this.Precursor.MZRatio;
                }
                return this.PeakList.PrecursorMZRatio;
            }
        }

        public int[] PrecursorChargeList
        {
            get
            {
                // First access copies the precursor's charges into an array sized by ChargeCount,
                // walking ChargeList as a non-generic enumeration; later calls return that same
                // array.
                if (this.precursorCharges_ == null)
                {
                    int[] charges = new int[this.Precursor.ChargeCount];
                    int i = 0;
                    foreach (int charge in (System.Collections.IEnumerable)this.Precursor.ChargeList)
                    {
                        charges[i] = charge;
                        ++i;
                    }
                    this.precursorCharges_ = charges;
                }
                return this.precursorCharges_;
            }
        }

        public mdroapi.IPrecursor Precursor
        {
            get
            {
                // The "as" cast gives null, and the member access then throws
                // NullReferenceException, if the underlying peak list is not an IPeakList5;
                // BuildDescription catches failures from this call.
                return ((this.PeakList.MdroPeakList as mdroapi.IPeakList5).Precursors)[this.PrecursorIndex];
            }
        }

        public Source Source
        {
            get
            {
                // A closed project document yields no source, before any peak list data is
                // touched.
                if (Application.GetProjectDocument(this.ProjectManager).IsClosed)
                {
                    return null;
                }
                // This is not ideal as it causes unnecessary peak list loading.
                // Better to return the (single) source and check the peak list's scans against the source's scans
                int sourceId = (PeakList.Scans[1] as mdroapi.IScan3).SourceId;
                // Only loaded sources are compared, against the source ID of the peak list's first
                // scan (scans are indexed from 1).
                foreach (Source source in this.Project.Sources)
                {
                    if (source.IsLoaded && source.MdroDataSource.Id == sourceId)
                    {
                        return source;
                    }
                }
                // If dealing with a peak list imported following addition of merged spectra data filters, we need to guess at the Source, by
                // hard-coding the assumption that the source ID applies to the first result.
                if (GetProjectDocumentNode().ProjectDocument.PeakListTreeProjectManagerNode != null && this.PeakList != null && this.PeakList.PeakLists.Loaded)
                {
                    return this.PeakList.PurifierScans.First().Source;
                }
                return null;
            }
        }

        /// <summary>
        /// PeakListTreePeakListNode
        /// </summary>
        public PeakListTreePeakListNode(IProject project, int iPeakListIndex, 
            int precursorIndex = 1, PeakListTreeProjectManagerNode projectManagerNode = null)
        {
            // Nodes built here read their peak list from the project by index, so peaklist_ stays
            // null.
            this.project_ = project;
            this.index_ = iPeakListIndex;
            this.PrecursorIndex = precursorIndex;
            
            // NumDecimalPlaces is set before the description wrapper is created, because
            // BuildDescription formats m/z and ion mobility with it.
            this.NumDecimalPlaces = project.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
            this.HasChildren = true;
            this.ImageId = (int)ImageId_e.knowncomponent;
            initialiseDescription();

            // pmNode_ is left null when no node is passed; DoExpandNode then finds one and caches
            // it.
            if (projectManagerNode != null)
            {
                this.pmNode_ = projectManagerNode;
            }
            var peakListsTree = PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree;
            // The first node built for a project creates its list and hooks the project's
            // peak-list and sequence-tag events. Each handler is removed before it is added, so it
            // is attached at most once.
            if (!peakListsTree.ProjectPeaklistNodes.ContainsKey(project))
            {
                peakListsTree.ProjectPeaklistNodes[project] = new List<PeakListTreePeakListNode>();
                project.PeakLists.PropertyChanged -= peakListsTree.PeakLists_PropertyChanged;
                project.PeakLists.PropertyChanged += peakListsTree.PeakLists_PropertyChanged;
                project.SequenceTags.NewSequenceTag -= peakListsTree.SequenceTags_NewSequenceTag;
                project.SequenceTags.NewSequenceTag += peakListsTree.SequenceTags_NewSequenceTag;
            }
            // The tree's per-project list gets every node built by this constructor, including
            // duplicates for the same index.
            peakListsTree.ProjectPeaklistNodes[project].Add(this);
        }

        internal PeakListTreePeakListNode(PeakList peaklist)
        {
            // This form is never added to the tree's per-project list, leaves pmNode_ null and
            // labels column 0 with a fixed string instead of the description wrapper.
            project_ = peaklist.GetProject();
            PrecursorIndex = peaklist.PrecursorIndex;
            this[0] = Purifier.IDS_PEAKLIST;
            peaklist_ = peaklist;
        }


        /// <summary>
        /// Builds text such as "m/z 523.2700, IM 0.8500, 2+,3+(2.40) 5: " followed by the
        /// scan-range text, here with NumDecimalPlaces 4. Any part whose data is missing is left
        /// out.
        /// </summary>
        internal string BuildDescription()
        {
            var peakListDescription = new StringBuilder();
            mdroapi.IPrecursor precursor = null;
            // If reading the precursor throws, m/z is left out and precursor stays null, so
            // charges are skipped too. If only MZRatio throws, precursor is already set and the
            // charges still appear.
            try
            {
                precursor = this.Precursor;
                double mz = precursor.MZRatio;
                string s = "m/z {0:F" + this.NumDecimalPlaces + "}";
                peakListDescription.AppendFormat(s, mz);
            }
            catch { }


            if (this.PeakList.PrecursorIonMobility.HasValue)
            {
                if (peakListDescription.Length > 0)
                    peakListDescription.Append(", ");
                string s = "IM {0:F" + this.NumDecimalPlaces + "}";
                peakListDescription.AppendFormat(s,
                        this.PeakList.PrecursorIonMobility.Value);
            }

            // Charges appear only when the precursor was read and the peak list reports a nonzero
            // charge count.
            if (precursor != null && this.PeakList.PrecursorChargeCount != 0)
            {
                if (peakListDescription.Length > 0)
                    peakListDescription.Append(", ");
                bool first = true;
                foreach (int charge in (System.Collections.IEnumerable)precursor.ChargeList)
                {
                    if (!first)
                    {
                        peakListDescription.Append(",");
                    }
                    // The three-section format writes 2 as "2+", -1 as "1-" and 0 as an empty
                    // string.
                    peakListDescription.AppendFormat("{0:#+;#-;#}", charge);
                    first = false;
                }
            }

            double averageCharge = this.PeakList.AverageCharge;
            if (averageCharge != 0)
            {
                // The average charge follows the charges with no separator, at two decimals, e.g.
                // "(2.40)".
                peakListDescription.AppendFormat("({0:F2})", averageCharge);
            }

            if (peakListDescription.Length > 0)
            {
                peakListDescription.Append(" ");
            }
            peakListDescription.AppendFormat("{0}: ", this.PeakListIndex);

            mdroapi.IScanCollection scans = this.PeakList.Scans;
            if (scans != null && scans.Count > 0)
            {
                // Scan positions run from 1 to Count, so these are the IDs of the first and last
                // scans.
                int firstIndex = scans[1].Id;
                int lastIndex = scans[scans.Count].Id;
                // (code periodically generates an exception if we had any single scan peak list, which will 
                // happen with e.g. Thermo MS2 files)
                if (firstIndex == lastIndex)
                {
                    // Equal IDs use the single-scan text; a first ID higher than the last adds no
                    // scan text at all.
                    peakListDescription.AppendFormat(resources.Trees.IDS_ONESCAN, firstIndex);
                }
                else if (lastIndex > firstIndex)
                {
                    peakListDescription.AppendFormat(resources.Trees.IDS_TWOSCANS, firstIndex, lastIndex);
                }
            }
            return peakListDescription.ToString();
        }

        private void initialiseDescription()
        {
            // Column 0 holds a wrapper around this node rather than a fixed string.
            this[0] = new PeakListNodeDescriptionWrapper(this);
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return this.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // Joins the project title, the peak list title and the project index, separated by
            // spaces.
            return (Project.Title + " " + PeakList.Title + " " + Project.Index.ToString());
        }

        public override object GetTooltip()
        {
            return PeakList.Title;    
        }



        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Expansion happens only once; a node that already has children keeps them.
            if (NodesCount > 0)
                return;
            GUIProjectDocument document = Application.GetProjectDocument(this.ProjectManager);

            PeakListTreeSummedScanNode scanNode = null;
            // The project manager node comes from the cached field, then from the document, then
            // from the nearest ancestor of that type; the result is cached for later calls.
            PeakListTreeProjectManagerNode projectManagerNode = pmNode_ ?? document.PeakListTreeProjectManagerNode;
            if (projectManagerNode == null)
            {
                projectManagerNode = this.FindFirstParentNodeOfType<PeakListTreeProjectManagerNode>();
            }
            // Summed-scan and sequence-tag children need a project manager node. De novo solutions
            // and Mascot matches below are added even without one.
            if (projectManagerNode != null)
            {
                this.pmNode_ = projectManagerNode;
                
                scanNode = new PeakListTreeSummedScanNode(projectManagerNode, this);
                this.AddChildNode(scanNode);

                // A sequence-tags child is added only when this peak list has at least one tag.
                if (Project.HasSequenceTags)
                {
                    ms_sequencetags tags = Project.SequenceTags.GetPeakListSequenceTags(PeakList);
                    if (tags.Count > 0)
                    {
                        AddChildNode(new PeakListTreeSequenceTagsNode(this, tags));
                    }
                }
            }
            if (Project.HasDenovoSearchResults && Project.DenovoSearch.DeNovoResults.HasSolutions(PeakList.Index, PeakList.PrecursorMZRatio))
            {
                AddChildNode(new PeakListTreeDeNovoSolutionsNode(this, null, null, null));
            }
            if (ProjectManager.LoadedSearch != null && ProjectManager.LoadedSearch.CanLoad
                  && ProjectManager.LoadedSearch.IsValid)
            {
                // The document adds the Mascot match children, and only for a loaded search that
                // can load and is valid.
                document.PopulatePeakListMascotMatches(this, ProjectManager.LoadedSearch);
            }
            // The summed-scan node is expanded last, after all sibling nodes are in place.
            if (scanNode != null)
                scanNode.SilentlyExpand();
        }

        internal void AddSearchPeptideNodes(Search search)
        {
            // Nothing is added unless the search reports peptide summary matches and has a
            // peptides manager.
            if (search.AnyPeptideSummaryMatches.HasValue && search.AnyPeptideSummaryMatches.Value
                && search.PeptidesManager != null)
            {
                // Gets the query numbers mapped to this peak list in this project; the action
                // below captures this list.
                var queries = search.PeptidesManager.GetPeakListQueries(PeakListIndex, project_.Index);
                if (Application.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DETAIL,
                    ms_loggingmonitor.Source_e.DISTILLER_GUI))
                {
                    Application.LoggingMonitor.LogMessage(
                        string.Format(Purifier.LOG_QUERIES_TO_PEAKLIST, queries.Count, PeakListIndex),
                        ms_loggingmonitor.Source_e.PurifierMonitor, ms_loggingmonitor.Level_e.DETAIL,
                        263068);
                }
                // For each query with a rank-1 peptide match, one search result node is added.
                // Queries already shown as children are skipped. On a peak list with several
                // precursors, queries are also skipped when the peak list does not come from them.
                if (queries.Count > 0)
                {
                    Action action = () =>
                    {
                        for (int i = 0; i < queries.Count; i++)
                        {
                            int query = queries[i];
                            if (search.PeptidesManager.AnyPeptideMatch(query, 1))
                            {
                                if (this.PeakList.PrecursorCount > 1)
                                {
                                    if (this.PeakList.IsFromQuery(query, search) && !isSearchQueryMatchPresent(search, query))
                                    {
                                        AddChildNode(new PeakListTreeSearchResultNode(search, query));
                                    }
                                }
                                else
                                {
                                    if (!isSearchQueryMatchPresent(search, query))
                                    {
                                        AddChildNode(new PeakListTreeSearchResultNode(search, query));
                                    }
                                }
                            }
                        }
                    };
                    // The nodes are added directly on the UI thread; from any other thread the
                    // action is run through the UI thread helper.
                    if (GUIUtils.IsUIThread)
                    {
                        action();
                    }
                    else
                    {
                        RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, action, false);
                    }
                }
            }
        }

        private bool isSearchQueryMatchPresent(Search search, int query)
        {
            // Walks the direct children and reports true for the first search result node with
            // this same Search and query.
            if (this.NodesCount > 0)
            {
                foreach (IPurifierTreeNode childNode in GetNodes())
                {
                    if (childNode is PeakListTreeSearchResultNode)
                    {
                        var child = childNode as PeakListTreeSearchResultNode;
                        if (child.Search == search && child.Query == query)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal bool AddSearchProteinsNode(Search search)
        {
            // Only a search with PMF matches and no peptide summary matches gets a proteins node
            // here; an unknown PMF result counts as none.
            bool? peptidesFound = search.AnyPeptideSummaryMatches;
            bool? proteinsFound = search.AnyPMFMatches;
            // Search must have PMF hits, but no peptide summary in order to
            // allow this node to appear.
            if (!proteinsFound.HasValue
                || !proteinsFound.Value
                || (peptidesFound.HasValue && peptidesFound.Value))
            {
                return false;
            }
            // A loaded search with no recorded peak list index is attached to peak list 1. For
            // example, such a PMF search adds its node only under the node whose PeakListIndex is
            // 1.
            int? pmfPkl = search.GetDistillerPeakListIndex();
            if (!pmfPkl.HasValue && search.Loaded)
            {
                pmfPkl = 1;
            }
            if (proteinsFound.HasValue && proteinsFound.Value
                && !(peptidesFound.HasValue && peptidesFound.Value)
                && pmfPkl.HasValue
                && pmfPkl.Value == this.PeakListIndex)
            {

                // The node is added on the UI thread, and the peak-lists tree is made the active
                // explorer tree.
                Application.InvokeOnUIThread(
                    () =>
                    {
                        AddChildNode(new PeakListTreeSearchResultNode(search));
                        Application.ExplorerTreesManager.ActiveTree = Application.ExplorerTreesManager.PeakListsTree;
                    }
                );
                return true;
            }
            return false;
        }

        internal void SequenceTags_NewSequenceTag(object sender,
            NewSequenceTagEventArgs args)
        {
            try
            {
                // A node with no project document node, e.g. after its lookup failed, ignores the
                // event.
                if (this.GetProjectDocumentNode() == null)
                {
                    return;
                }
                // The tag must name this peak list index. On a peak list with several precursors,
                // the tag's peak list must also have this node's precursor index.
                if (args.NewSequenceTag.PeakListID == this.PeakListIndex
                    && !(this.PeakList.PrecursorCount > 1 
                        && this.GetProjectDocumentNode().ProjectDocument.GetSequenceTagPeakList(args.NewSequenceTag).PrecursorIndex != this.PeakList.PrecursorIndex))
                {
                    // Tree layout is suspended while nodes are added, removed and selected, then
                    // recalculated and resumed at the end of this block.
                    Application.ExplorerTreesManager.PeakListsTree.SuspendLayout();

                    // Find any existing sequence tag nodes
                    PeakListTreeSequenceTagsNode seqTagsNode = null;
                    // Only the first sequence-tags child is used.
                    foreach (IPurifierTreeNode childNode in GetNodes())
                    {
                        if (childNode is PeakListTreeSequenceTagsNode)
                        {
                            seqTagsNode = childNode as PeakListTreeSequenceTagsNode;
                            break;
                        }
                    }
                    // If no existing sequence tags node found, create new one. This will
                    // automatically create the new sequence tag node.
                    if (seqTagsNode == null)
                    {
                        // The tags are read again from the project; the group node is created only
                        // when at least one tag exists for this peak list.
                        ms_sequencetags tags = Project.SequenceTags.GetPeakListSequenceTags(PeakList);
                        if (tags.Count > 0)
                        {
                            seqTagsNode = new PeakListTreeSequenceTagsNode(this, tags);
                            AddChildNode(seqTagsNode);

                            IPurifierTreeNode invalidNode = null;
                            // Searches the new group's children for the node matching the new tag.
                            // An invalid tag ends the search; a valid tag whose spectrum source is
                            // invalid is passed over; any other match is selected.
                            foreach (IPurifierTreeNode seqTagNode in seqTagsNode.GetNodes())
                            {
                                if (seqTagNode is ISequenceTagProvider
                                    && (seqTagNode as ISequenceTagProvider).ToSequenceTag() == args.NewSequenceTag)
                                {
                                    if (!(seqTagNode as ISequenceTagProvider).IsValid)
                                    {
                                        // The whole tags group is recorded here, not the single
                                        // tag node, so the group is what gets removed below.
                                        invalidNode = seqTagsNode;
                                        break;
                                    }
                                    else if ((seqTagNode is ISpectrumSource) && 
                                        !(seqTagNode as ISpectrumSource).IsValid())
                                    {
                                        // Not an intensive application, but on a big peak list with 10000 separate
                                        // sequence tags, one for each scan we could have quite a lot looping over
                                        // the nodes of the sequence tag without encountering the addded one. But
                                        // many will be invalid so they'll be skipped here 
                                    }
                                    else
                                    {
                                        Application.ExplorerTreesManager.PeakListsTree.SelectNode(seqTagNode);
                                        break;
                                    }
                                }
                            }
                            // remove invalid nodes, e.g. sequence tags to left of precursor
                            if (invalidNode != null)
                            {
                                invalidNode.ParentNode.RemoveChildNode(invalidNode);
                                // Each summed-scan child is selected in turn, so with several the
                                // last one stays selected.
                                foreach (IPurifierTreeNode candidateNode in this.GetNodes())
                                {
                                    if (candidateNode is PeakListTreeSummedScanNode)
                                    {
                                        Application.ExplorerTreesManager.PeakListsTree.SelectNode(candidateNode);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // We have an existing sequence tags node, so add the child to that
                        PeakListTreeSequenceTagNode newSeqTagNode = new PeakListTreeSequenceTagNode(seqTagsNode, args.NewSequenceTag);
                        seqTagsNode.AddChildNode(newSeqTagNode);
                        // The new tag node is added and selected first, then removed again if it
                        // turns out to be invalid.
                        Application.ExplorerTreesManager.PeakListsTree.SelectNode(newSeqTagNode);

                        if (!newSeqTagNode.IsValid)
                        {
                            seqTagsNode.RemoveChildNode(newSeqTagNode);
                            foreach (IPurifierTreeNode childNode in GetNodes())
                            {
                                if (childNode is PeakListTreeSummedScanNode)
                                {
                                    Application.ExplorerTreesManager.PeakListsTree.SelectNode(childNode);
                                }
                            }
                        }
                    }
                    Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
                    Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and logged as warnings rather than passed back to the
                // code that raised the event.
                Application.ReportException(e, ms_loggingmonitor.Source_e.WARNING);
                Application.LoggingMonitor.LogException(e,
                ms_loggingmonitor.Source_e.WARNING, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        public override IProjectDocumentNode GetProjectDocumentNode()
        {
            try
            {
                // With a project, the node is found through the tree manager for the peak-list
                // tree type. Without one, e.g. once Dispose has cleared project_, the base lookup
                // is used.
                if (Project != null)
                {
                    return Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, Application.GetProjectDocument(Project.ProjectManager));
                }
                else
                {
                    return base.GetProjectDocumentNode();
                }
            }
            catch (NullReferenceException e)
            {
                 // A NullReferenceException during the lookup is reported and turned into a null
                 // result, which callers such as SequenceTags_NewSequenceTag check for.
                 Application.ReportException(e, ms_loggingmonitor.Source_e.WARNING);
                 return null;
            }
        }

        #region IPeakListSource Members

        public PeakList ToPeakList()
        {
            // Returns the same value as the PeakList property, including null.
            return this.PeakList;
        }

        #endregion


        #region IDisposable Members


        protected override void Dispose(Boolean disposing)
        {
            if (!disposedValue_)
            {
                // The references are released; after this, Project is null and
                // GetProjectDocumentNode uses the base lookup.
                project_ = null;
                peaklist_ = null;
                pmNode_ = null;
            }
            base.Dispose(disposing);
        }

        #endregion


    }
}

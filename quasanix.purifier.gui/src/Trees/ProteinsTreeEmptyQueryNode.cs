/*
 * Represents one query of a search in the proteins tree and finds the peak list behind it, so the
 * node can act as a spectrum source and a peak-list source. The peak list is looked up through the
 * project at ProjectIndex, using PeakListIndex and a 1-based precursor number. When there are
 * several precursors, the one whose IsFromQuery matches Query is chosen. For merged searches, the
 * project's first source must be loaded, and the node follows that source's PropertyChanged to
 * update its icon and fill in a missing PeakListIndex. The summed scan built from the peak list is
 * cached in summed_, which both SummedScan and ToSpectrum use.
 */
using System;
using System.ComponentModel;
using System.Linq;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.events;
using quasanix.msparser;

using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees
{
    /// <include file='ProteinsTreeEmptyQueryNode.cs.xml' path='docs/class[@name="ProteinsTreeEmptyQueryNode"]/*'/>
    public class ProteinsTreeEmptyQueryNode : PurifierNode, ISpectrumSource, IPeakListSource
    {

        /// <value> The query. </value>
        public int Query { get; private set; }


        /// <value> The search. </value>
        public Search Search { get; private set; }


        /// <value> The zero-based index of the peak list. </value>
        public int PeakListIndex { get; private set; }


        /// <value> Zero-based index of the project. </value>
        public int ProjectIndex { get; private set; }


        private bool disposedValue_;
        /// <summary>
        /// Built once, from the first peak list that resolves, and then reused even if PeakList
        /// later resolves differently; only Dispose clears it.
        /// </summary>
        private SummedScan summed_;


        /// <value> The summed scan. </value>
        public SummedScan SummedScan
        {
            get
            {
                // While PeakList resolves to null (search not loaded, source not loaded or no
                // matching precursor), nothing is cached and the next read tries again.
                if ((null == summed_) && (null != PeakList))
                {
                    // GetSource reads PeakList again, so the project lookup runs a second time
                    // here.
                    summed_ = new SummedScan(PeakList, GetSource());
                }
                return summed_;
            }
        }

        /// <value> The peak list. </value>
        public PeakList PeakList
        {
            get
            {
                // An unloaded search gives null before any project or peak-list lookup is made.
                if (!Search.Loaded)
                {
                    return null;
                }

                // The using block releases the busy lock on every return path inside it, including
                // the early returns from the loops.
                using (new Utilities.ApplicationBusyLock())
                {
                    // On a merged search the lookup also needs the project's first source to be
                    // loaded, and any exception from the lookup is swallowed so the getter falls
                    // through to the final null.
                    if (Search.IsMergedSearch())
                    {
                        if (Search.ProjectManager.GetProject(ProjectIndex).Sources.First().IsLoaded)
                        {
                            try
                            {
                                // Precursors are numbered from 1, and entry 1 is read first to get
                                // the count. With a count of 3, entries 1, 2 and 3 are tested in
                                // that order and the first one for which IsFromQuery(Query,
                                // Search) is true is returned.
                                if (Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1].PrecursorCount > 1)
                                {
                                    for (int precursor = 1; precursor <= Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1].PrecursorCount; precursor++)
                                    {
                                        if (Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, precursor].IsFromQuery(Query, Search))
                                        {
                                            return Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, precursor];
                                        }
                                    }
                                }
                                else
                                {
                                    // With a single precursor, that entry is returned without
                                    // checking IsFromQuery.
                                    return Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1];
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // The non-merged path picks the precursor in the same way, but it has no
                        // source check and no try/catch, so lookup exceptions reach the caller.
                        if (Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1].PrecursorCount > 1)
                        {
                            for (int precursor = 1; precursor <= Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1].PrecursorCount; precursor++)
                            {
                                if (Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, precursor].IsFromQuery(Query, Search))
                                {
                                    return Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, precursor];
                                }
                            }
                        }
                        else
                        {
                            return Search.ProjectManager.GetProject(ProjectIndex).PeakLists[PeakListIndex, 1];
                        }
                    }
                    // Reached when no precursor matches the query, or when the merged lookup
                    // threw.
                    return null;
                }
            }
        }

        /// <value> Checks whether the <see cref="Search"/> is loaded. </value>
        public bool IsLoaded
        {
            get
            {
                // A non-merged search always counts as loaded; only merged searches depend on the
                // project's first source.
                return (!Search.IsMergedSearch() || Search.ProjectManager.GetProject(ProjectIndex).Sources.First().IsLoaded);
            }
            set
            {
                // Setting the value on a non-merged search has no effect.
                if (Search.IsMergedSearch())
                {
                    Search.ProjectManager.GetProject(ProjectIndex).Sources.First().IsLoaded = value;
                }
            }
        }


        /// <summary>
        /// Constructor for ProteinsTreeEmptyQueryNode.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="projectIndex">Zero-based index of the project.</param>
        /// <param name="peaklistIndex">Zero-based index of the peaklist.</param>
        /// <param name="search">The search.</param>
        public ProteinsTreeEmptyQueryNode(int query, int projectIndex, int peaklistIndex, Search search)
        {
            Query = query;
            Search = search;
            PeakListIndex = peaklistIndex;
            ProjectIndex = projectIndex;
            // The icon starts as 5 unless this is a merged search whose first source is not
            // loaded, in which case it is 40.
            if (search.IsMergedSearch())
            {
                if (search.ProjectManager.GetProject(projectIndex).Sources.First().IsLoaded)
                {
                    ImageId = 5;
                }
                else
                {
                    ImageId = 40;

                }
                // The subscription lets the icon and PeakListIndex follow later load changes, and
                // it makes the source hold a reference to this node.
                search.ProjectManager.GetProject(projectIndex).Sources.First().PropertyChanged +=
                    new PropertyChangedEventHandler(proteinsTreeEmptyQueryNode_PropertyChanged);
            }
            else
            {
                ImageId = 5;
            }
            // The '#' pattern shows at most four decimals and drops trailing zeros, so 1234.56789
            // gives "1234.5679", 1234.5 gives "1234.5" and 0.5 gives ".5".
            this[0] = string.Format("{0:#.####}", search.Mascotresfile.getObservedMass(Query));
        }


        /// <summary>
        /// Constructor for ProteinsTreeEmptyQueryNode.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="projectIndex">Zero-based index of the project.</param>
        /// <param name="search">The search.</param>
        public ProteinsTreeEmptyQueryNode(int query, int projectIndex, Search search)
        {
            // This overload leaves PeakListIndex at 0 and does not set the column text; on a
            // merged search the PropertyChanged handler can fill PeakListIndex once the source
            // loads.
            Query = query;
            Search = search;
            ProjectIndex = projectIndex;
            if (search.IsMergedSearch())
            {
                if (search.ProjectManager.GetProject(projectIndex).Sources.First().IsLoaded)
                {
                    ImageId = 5;
                }
                else
                {
                    ImageId = 40;
                }
                search.ProjectManager.GetProject(projectIndex).Sources.First().PropertyChanged +=
                    new PropertyChangedEventHandler(proteinsTreeEmptyQueryNode_PropertyChanged);

            }
            else
            {
                ImageId = 5;
            }
        }


        /// <summary>
        /// Runs on any property change of the source, not only IsLoaded, and logs exceptions
        /// instead of rethrowing them.
        /// </summary>
        private void proteinsTreeEmptyQueryNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Search is null after Dispose, so events arriving after disposal change nothing.
                if (Search != null)
                {
                    if (Search.ProjectManager.GetProject(ProjectIndex).Sources.First().IsLoaded)
                    {
                        ImageId = 5;
                        Tuple<int, int> peaklist_id;
                        // Only a PeakListIndex still at 0 is replaced, using Item2 of the id the
                        // peptides manager returns; for example, a returned (2, 7) sets
                        // PeakListIndex to 7.
                        if ((PeakListIndex == 0) && Search.PeptidesManager.GetQueryPeakListIndex(Query, out peaklist_id))
                        {
                            PeakListIndex = peaklist_id.Item2;
                        }
                    }
                    else
                    {
                        ImageId = 40;
                    }
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex,
                    ms_loggingmonitor.Source_e.SOURCE_PROJECT_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }


        #region ISpectrumSource Members



        /// <summary>
        /// Convert this object into a spectrum.
        /// </summary>
        /// <returns>
        /// A Spectrum.
        /// </returns>
        public Spectrum ToSpectrum()
        {
            // Formatting this message reads PeakList and GetSource, and each of those runs the
            // peak-list lookup again.
            Application.LogMessage(string.Format("PeakList={0}, GetSource()={1}", PeakList, GetSource()),
                    ms_loggingmonitor.Level_e.LOGMSG_DEBUG);
            if (PeakList != null)
            {
                // Shares the cache with the SummedScan property, so both give the same instance.
                if (summed_ == null)
                {
                    summed_ = new SummedScan(PeakList, GetSource());
                }
                return summed_.ToSpectrum();
            }
            else
                return null;
        }




        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <returns>The source.</returns>
        public ISource GetSource()
        {
            // The source is taken from the first scan in the resolved peak list's PurifierScans.
            if ((PeakList != null) && Search.Loaded)
            {
                return PeakList.PurifierScans.First().Source;
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Search.ProjectManager == manager;
        }



        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            // The id depends on the hash code of the Search instance, for example "12345_q17" for
            // query 17, so nodes for the same query in different Search objects get different ids.
            return string.Format("{0}_q{1}", Search.GetHashCode(), Query);
        }



        #endregion


        #region IPeakListSource Members



        /// <summary>
        /// Convert this object into a peak list.
        /// </summary>
        /// <returns>
        /// A Peak List.
        /// </returns>
        public PeakList ToPeakList()
        {
            return PeakList;
        }



        #endregion

        #region IDispose Support

        /// <summary>
        /// Releases the unmanaged resources used by the
        /// <see cref="T:quasanix.purifier.gui.Trees.ProteinsTreeEmptyQueryNode"/>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Drops the references to the search and to the cached scan before the base class
            // disposes the node.
            if (!disposedValue_)
            {
                Search = null;
                summed_ = null;
            }
            base.Dispose(disposing);
        }


        #endregion


    }
}

/*
 * Builds a Mascot search result node under a peak list. With Query -1 it is the PMF node that
 * lists protein hits; with a query number it lists ranked peptide matches for that query. Children
 * are built on the first expansion, ranking from 1 until no further match or hit exists. The
 * node's ID, search text and tooltip all draw on the search and query it holds.
 */
using System;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using Protein = quasanix.purifier_api.Protein;
using quasanix.msparser;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// The peak list node in the Mascot PMF search results, and used as a
    /// structural node for peptides when there are multiple search queries
    /// to a peak list.
    /// </summary>
    internal class PeakListTreeSearchResultNode : PurifierNode
    {
        #region IDisposable Members

        private bool disposedValue_;

        #endregion

        internal Search Search { get; private set; }

        internal int Query{ get; private set; }

        internal int ObservedCharge { get; private set; }

        #region Constructors

        /// <summary>
        /// Query -1 marks the PMF form. Children are offered only when the search reports PMF
        /// matches, and a loaded search is expanded at once.
        /// </summary>
        internal PeakListTreeSearchResultNode(Search search)
        {
            this.Search = search;
            this[0] = resources.Trees.IDS_MASCOT_SEARCH_RESULTS;
            this.ImageId = (int)ImageId_e.mascot;
            this.HasChildren = search.AnyPMFMatches.HasValue && search.AnyPMFMatches.Value;
            this.Query = -1;
            if (search.Loaded)
            {
                SilentlyExpand();
            }
        }

        internal PeakListTreeSearchResultNode(Search search, int query)
        {
            // An unknown observed charge leaves ObservedCharge at 0.
            int? observedCharge = search.GetObservedCharge(query);
            if (observedCharge.HasValue)
            {
                ObservedCharge = observedCharge.Value;
            }
            this.Search = search;
            this.Query = query;
            // A charge of 2 supplies "2" and "+" to the label text, while a charge of 0 supplies
            // an empty string and "Mr".
            this[0] = string.Format(resources.Trees.IDS_MASCOT_SEARCH_RESULT_PKL,
                ObservedCharge == 0 ? "" : "" + ObservedCharge,
                ObservedCharge == 0 ? "Mr" : (ObservedCharge < 0 ? "-" : "+")
            );
            this.ImageId = (int)ImageId_e.mascot;            
            this.HasChildren = true;
        }

        #endregion

        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Expansion happens only once; an unloaded or invalid search gets no children.
            if (NodesCount > 0)
                return;

            int rank = 1;
            bool finished = false;
            if (!Search.Loaded || !Search.IsValid)
            {
                finished = true;
            }
            bool? anyPeptidesFound = Search.AnyPeptideSummaryMatches;
            while (!finished)
            {
                // An unknown peptide-match result stops the loop without adding children.
                if (!anyPeptidesFound.HasValue)
                {
                    finished = true;
                }
                else
                {
                    if (anyPeptidesFound.Value)
                    {
                        // Rank 1 is always added. Each later rank is added only while the peptides
                        // manager still reports a match, so the first rank without one ends the
                        // loop.
                        if (rank == 1 || Search.PeptidesManager.AnyPeptideMatch(Query, rank))
                        {
                            AddChildNode(new PeakListTreeMascotPeptideNode(Query, rank, Search));
                        }
                        else
                        {
                            finished = true;
                        }
                        rank++;

                    }
                    else
                    {
                        // A missing proteins manager leaves the loop at once; an unknown hit count
                        // ends it with no proteins added.
                        if (Search.ProteinsManager == null)
                            break;
                        else if(!Search.ProteinsManager.NumberOfHits.HasValue) 
                        { 
                            finished = true;
                            continue;
                        }
                        else if (rank <= Search.ProteinsManager.NumberOfHits.Value)
                        {
                            // for each protein hit
                            int familiesCount = Search.ProteinsManager.GetNumberOfFamilyMembers(rank).Value;
                            for (int j = 1; j <= familiesCount; j++)
                            {
                                Protein.PurifierProteinMascot protein = Search.ProteinsManager.GetProtein(rank, j);
                                AddChildNode(new PeakListTreeProteinNode(protein, Search));
                            }
                            rank++;
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                }
            }
            // Called once, after all children have been added.
            ReselectHiddenSelectedNode();
        }

        #region PurifierTreeNode overrides

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Search.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The PMF form gives an ID with q-1, because its Query is -1.
            return string.Format("mascot_search_pkl_q{0}_charge{1}",
                Query, ObservedCharge);
        }

        public override string GetSearchableText()
        {
            // Lower-cases the label and the search's tooltip text together, so matching ignores
            // case.
            return string.Format("{0}\n{1}", this[0], Search.GetToolTipText())
                .ToLower();
        }

        public override object GetTooltip()
        {
            // The search's tooltip text is loaded as RTF into a light-yellow, borderless rich text
            // box that is 600 units wide.
            RichTextBox rtb = new RichTextBox
            {
                Background = Brushes.LightYellow,
                BorderThickness = new Thickness(0)
            };
            rtb.SetRtf(Search.GetToolTipText());

            rtb.Width = 600;
            return rtb;
        }
        #endregion

        #region IDisposable Members


        protected override void Dispose(Boolean disposing)
        {
            if (!disposedValue_)
            {
                // The Search reference is released before the base disposal runs.
                Search = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}

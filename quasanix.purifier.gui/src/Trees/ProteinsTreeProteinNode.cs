/*
 * Shows one protein from a search as a row in the Proteins tree. The constructor builds the row
 * text from the hit and family member numbers, the accession, the rounded mass, the score and the
 * displayed peptide count. Rows built with sameOrSubset set act as child rows for grouped
 * proteins: they have no hit number and no expander of their own, and AddChildProtein attaches
 * them to a parent row. Expanding asks the project document, found through the search's project
 * manager, to add the peptide matches.
 */
using System;
using System.Windows;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Utilities;

using quasanix.purifier_api.Protein;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// A node that appears in the Proteins Tree, and represents a Mascot (or Phenyx) protein that was found in a search
    /// </summary>
    public class ProteinsTreeProteinNode : PurifierNode,
        IProteinSource
    {
        /// <summary>
        /// The Search to which this protein belongs
        /// </summary>
        internal Search Search { get; private set; }

        /// <summary>
        /// This protein
        /// </summary>
        internal IPurifierProtein Protein { get; private set; }


        /// <summary>
        /// True only once children have actually been added.
        /// </summary>
        public override bool CanExpandAll
        {
            get
            {
                return NodesCount > 0;
            }
        }

        public ProteinsTreeProteinNode(IPurifierProtein protein, Search search, bool sameOrSubset = false)
        {
            Protein = protein;
            Search = search;

            this.ImageId = 14;
            int? hitnumber = protein.GetHitNumber();
            int? memberNumber = protein.GetMemberNumber();
            var molecularWeight = protein.GetMass();
            // Stays 0 when the protein has no mass. Otherwise the mass is rounded by adding 0.5
            // and truncating: 1234.5 gives 1235 and 1234.4 gives 1234.
            int kda = 0;
            if (molecularWeight.HasValue)
            {
                double rounding = 0.5;
                kda = (int)(rounding + molecularWeight);
            }
            if (!sameOrSubset)
            {
                // The hit column shows "hit.member" only when both numbers exist, the member is
                // above 0 and the hit's family has more than one member; hit 3, member 2 in a
                // family of 4 gives "3.2". Otherwise it shows the hit number, or nothing when
                // there is none. The peptide count is 0 when there is no Mascot protein.
                this[0] = string.Format(resources.Trees.IDS_PROTEIN_TREE_PROTEIN, (hitnumber.HasValue && memberNumber.HasValue && memberNumber.Value > 0 &&
                    search.ProteinsManager.GetNumberOfFamilyMembers(hitnumber.Value).HasValue && search.ProteinsManager.GetNumberOfFamilyMembers(hitnumber.Value).Value>1) ? string.Format("{0}.{1}", hitnumber.Value, memberNumber.Value) : (!hitnumber.HasValue) ? "" : string.Format("{0}", hitnumber.Value), 
                    protein.Accession, kda, protein.Score, protein.GetMascotProtein() != null ? protein.GetMascotProtein().getNumDisplayPeptides() : 0);
            }
            else
            {
                // Grouped child rows leave the hit column empty.
                this[0] = string.Format(resources.Trees.IDS_PROTEIN_TREE_PROTEIN, "", protein.Accession, kda, protein.Score, protein.GetMascotProtein() != null ? protein.GetMascotProtein().getNumDisplayPeptides() : 0);
            }

            // A top-level row is expandable only when it has peptides; a grouped row starts
            // without an expander.
            if (!sameOrSubset)
                HasChildren = Protein.GetNumPeptides().HasValue && Protein.GetNumPeptides().Value > 0;
            else
                HasChildren = false;
        }

        /// <summary>
        /// method used to add child proteins to add same or subset grouping
        /// </summary>
        /// <param name="child"></param>
        internal void AddChildProtein(IPurifierProtein child)
        {
            // The child row shares this row's Search. Adding it turns on the expander even for a
            // row that had no peptides.
            AddChildNode(new ProteinsTreeProteinNode(child, Search, true));

            if (!HasChildren)
                HasChildren = true;
        }

        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children already present are not filled in again.
            if (NodesCount > 0)
                return;
            try
            {
                Application.GetProjectDocument(ProjectManager).PopulateProteinsTreeProteinPeptideMatches(this);
            }
            catch (Exception ex)
            {
                // Errors are reported and logged, not rethrown, so the row stays as it was.
                Application.ReportException(ex, msparser.ms_loggingmonitor.Source_e.GUI);
                Application.LoggingMonitor.LogException(ex, msparser.ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        public override object GetTooltip()
        {
            return Protein.GetProteinsTreeTooltip();
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Search.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The id is built from the accession and the Mascot database value, with 0 used for
            // proteins that are not Mascot proteins.
            return string.Format("{0}_{1}_{2}", "mascot_search_protein", Protein.Accession, Protein is PurifierProteinMascot ? (Protein as PurifierProteinMascot).MascotProtein.getDB() : 0);
        }

        public IPurifierProtein ToProtein()
        {
            return Protein;
        }

        public IProjectManager ProjectManager
        {
            get
            {
                return Search.ProjectManager;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// The references are cleared only once, but base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                Search = null;
                Protein = null;
                disposedValue_ = true;
            }
            base.Dispose(disposing);
        }
        private bool disposedValue_ = false;        // To detect redundant calls
        #endregion
    }
}

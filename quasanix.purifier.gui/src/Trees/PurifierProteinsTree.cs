/*
 * Adds a proteins-specific layer to PurifierTree. It keeps at most one document node per project
 * document, finds those nodes, and clears their children. Before handing a search to the base tree
 * search, it expands the protein or unassigned nodes that hold a typed modification name, mass or
 * peptide sequence. It also selects protein and peptide nodes, trying the current selection and
 * focus before walking the tree. The code relies on PurifierGUISettings.PurifierApplication and
 * its active project manager and document. Node changes are wrapped in SuspendLayout, ResumeLayout
 * and RecalcLayout, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;

using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;

using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// Proteins tree. Under each ProteinsTreeProjectDocumentNode the code below expects
    /// ProteinsTreeProteinNode children and at most one ProteinsTreeUnassignedNode that it looks
    /// up.
    /// </summary>
    public class PurifierProteinsTree : PurifierTree
    {
        #region Variables
        #endregion

        #region Public API

        /// <summary>
        /// Shared tree code uses this value to tell this tree apart. Formatted into the search
        /// progress caption, it reads "Searching Proteins", because an enum formats as its member
        /// name.
        /// </summary>
        public override TreeType_e TreeType
        {
            get
            {
                return TreeType_e.Proteins;
            }
        }


        #endregion

        #region API

        /// <summary>
        /// Gets the specified project document node.
        /// </summary>
        /// <param name="document">The project document.</param>
        /// <returns>The project document node matching the specified project document, or null if no 
        /// project document node if found.</returns>
        internal ProteinsTreeProjectDocumentNode GetProjectDocumentNode(GUIProjectDocument document)
        {
            // Scans GetNodes() in order. The type filter runs before the document comparison, so
            // the cast in the second Where never yields null. Documents are compared with ==, and
            // the first match wins, so a duplicate document node would never be returned.
            return GetNodes()
                .Where(n => n is ProteinsTreeProjectDocumentNode)
                .Where(n => (n as ProteinsTreeProjectDocumentNode).ProjectDocument == document)
                .FirstOrDefault() as ProteinsTreeProjectDocumentNode;
        }

        /// <summary>
        /// Adds a new project document node.
        /// </summary>
        /// <param name="document">Project document for which to create the node.</param>
        internal void AddProjectDocumentNode(GUIProjectDocument document)
        {
            // Both guards must pass. A document that already has a node gets no second one, and a
            // document whose project manager has no searches gets no node at all. On either
            // failure the call does nothing.
            if ((GetProjectDocumentNode(document) == null) && (document.ProjectManager.HasSearches))
            {
                // Layout is suspended while the node is added and then resumed. RecalcLayout runs
                // only after ResumeLayout, so the tree re-measures once with the new node in
                // place.
                SuspendLayout();

                ProteinsTreeProjectDocumentNode node = new ProteinsTreeProjectDocumentNode(document);
                AddNode(node);

                ResumeLayout();

                RecalcLayout();
            }
        }
        /// <summary>
        /// Searches the tree for a specified item.
        /// </summary>
        /// <param name="searchString">Word or phrase to search for - a case-insensitive find is carried out.</param>
        /// <param name="matchingNode">The first node matching the specified string. Will be null if no such node can be found.</param>
        /// <param name="startNode">Node from which to start searching.</param>
        /// <param name="expand">True to expand the tree as necessary if a match (or potential matches) are found.</param>
        /// <returns>True if the specified string is found.</returns>
        public override bool? SearchTree(string searchString, out IPurifierTreeNode matchingNode, IPurifierTreeNode startNode = null, bool expand = false)
        {
            // The real match, and matchingNode, come from base.SearchTree at the end. This
            // override only expands protein or unassigned nodes for modification or sequence
            // searches first. The one exception is a cancel request, which returns null (the third
            // state of bool?) with matchingNode null and skips the base search.
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                // One-step progress wrapper whose cancel flag is polled once per protein in both
                // the modification and the sequence loops.
                using (PurifierRedirectingProgressWrapper progress = new PurifierRedirectingProgressWrapper(1, string.Format("Searching {0}", TreeType), true))
                {
                    // If there is a start node, search all its younger siblings first
                    bool notFound = true;
                    // Only a peptide start node triggers the sibling scan. The search string is
                    // lowercased before Matches is called. A match here skips every expansion step
                    // below and goes straight to the base search.
                    if (startNode != null && startNode is ProteinsTreePeptideNode)
                    {
                        IPurifierTreeNode node = startNode;
                        // The assignment inside the condition moves to the next younger sibling
                        // before it is tested. The loop ends at the first match or when no younger
                        // sibling is left.
                        while (notFound && ((node = node.YoungerSibling) != null))
                        {
                            if (node.Matches(searchString.ToLower()))
                                notFound = false;
                        }
                    }
                    // If we've found it, no need to go any further
                    if (notFound)
                    {
                        // Determine which project documents to search over
                        List<IProjectDocumentNode> docsToSearchInto = new List<IProjectDocumentNode>();

                        // With a start node, its own document comes first and only documents after
                        // it follow. Example: if GetNodes yields document nodes A, B and C of the
                        // active manager and the start node lies under B, the list becomes B, C
                        // and A is never searched.
                        if (startNode != null)
                        {
                            // Add first start node
                            docsToSearchInto.Add(startNode.GetProjectDocumentNode());
                            // Find all project document nodes below it:
                            bool afterFirst = false;
                            foreach (IPurifierTreeNode n in this.GetNodes())
                            {
                                // Only document nodes from the active project manager count, so
                                // documents of other project managers are never expanded here.
                                // afterFirst turns on when the start node's document is met, and
                                // every later one is appended.
                                if (n.IsNodeFromProjectManager(PurifierGUISettings.PurifierApplication.ActiveProjectManager) &&
                                    n is IProjectDocumentNode)
                                {

                                    if (afterFirst)
                                        docsToSearchInto.Add(n as IProjectDocumentNode);
                                    else if (docsToSearchInto.Contains(n as IProjectDocumentNode))
                                        afterFirst = true;
                                }
                            }
                        }
                        else
                        { // Or just search everything
                            // With no start node, every document node of the active project
                            // manager is searched, in GetNodes order.
                            foreach (IPurifierTreeNode n in this.GetNodes())
                            {
                                if (n.IsNodeFromProjectManager(PurifierGUISettings.PurifierApplication.ActiveProjectManager)
                                    && n is IProjectDocumentNode)
                                {
                                    docsToSearchInto.Add((n as IProjectDocumentNode));
                                }
                            }
                        }
                        // First, see if this is a modification name:
                        bool isMod = false;
                        // modificationName is the text used to find proteins by modification.
                        // modMassBySearchString is set by an exact configuration match or by
                        // numeric input, and stays null when the name came from a partial title
                        // match.
                        string modificationName = null;
                        // Three configuration sources are tried in order: the mod file by exact
                        // name, then the Unimod file, then the cross-linker Unimod file.
                        // getModificationByName is called twice on a hit, once to test and once to
                        // read the mass.
                        ms_modfile mdf = PurifierGUISettings.PurifierApplication.ActiveProjectManager.MascotConfigFiles.ModFile;
                        ms_umod_configfile mascotUnimodConf = PurifierGUISettings.PurifierApplication.ActiveProjectManager.MascotConfigFiles.UmodFile;
                        ms_umod_configfile cxUmod = PurifierGUISettings.PurifierApplication.ActiveProjectManager.MascotConfigFiles.UmodFileCrossLinkers;
                        double? modMassBySearchString = null;

                        // Is the search string a modification in the search?
                        if (mdf.getModificationByName(searchString) != null)
                        {
                            // An exact name in the mod file makes this a modification search, with
                            // its monoisotopic delta as the mass.
                            isMod = true;
                            modificationName = searchString;
                            modMassBySearchString = mdf.getModificationByName(searchString).getDelta(MASS_TYPE.MASS_TYPE_MONO);
                        }
                        else if (mascotUnimodConf != null)
                        {
                            // Reached only when the mod file lacks the name and the Unimod file is
                            // present. The cross-linker file is consulted only if the Unimod file
                            // also lacks the name.
                            ms_umod_modification unimodMod = mascotUnimodConf.getModificationByName(searchString);
                            if (unimodMod == null && cxUmod != null)
                                unimodMod = cxUmod.getModificationByName(searchString);
                            if (unimodMod != null)
                            {
                                // The Unimod hit supplies its monoisotopic delta, which the
                                // error-tolerant protein lookup uses later.
                                modMassBySearchString = unimodMod.getDelta().getMonoMass();
                                isMod = true;
                                modificationName = searchString;
                            }
                        }
                        // If not, is the modification name a subset of the modifications 
                        // in the search?
                        if (!isMod)
                        {
                            // Partial matching applies only to the active project document, and
                            // only when its loaded search reports AnyPeptideSummarySpectralLibrary
                            // as true. Titles are compared as lowercase substrings, so "abc" picks
                            // the first title containing "ABC" anywhere.
                            foreach (GUIProjectDocument doc in PurifierGUISettings.PurifierApplication.ProjectDocuments)
                            {
                                if (doc == PurifierGUISettings.PurifierApplication.ActiveProjectDocument &&
                                    doc.LoadedSearch != null)
                                {
                                    if (doc.LoadedSearch.AnyPeptideSummarySpectralLibrary == true)
                                    {
                                        int nMods = mdf.getNumberOfModifications();
                                        for (int i = 0; i < nMods; i++)
                                        {
                                            ms_modification m = mdf.getModificationByNumber(i);
                                            if (m.getTitle().ToLower().Contains(searchString.ToLower()))
                                            {
                                                isMod = true;
                                                modificationName = m.getTitle();
                                                // The first matching title becomes modificationName,
                                                // and the mass stays null.
                                                break;
                                            }
                                        }
                                        // This break leaves the document loop as soon as the
                                        // active document has been handled, whether or not a title
                                        // matched.
                                        break;
                                    }
                                }
                            }
                            if (!isMod)
                            {
                                // Numeric fallback. It applies only when the active document's
                                // search is error tolerant and the string is numeric. For example
                                // "42.5" sets the mass to 42.5 and keeps "42.5" as the name.
                                foreach (GUIProjectDocument pd in PurifierGUISettings.PurifierApplication.ProjectDocuments)
                                {
                                    if (pd == PurifierGUISettings.PurifierApplication.ActiveProjectDocument &&
                                        pd.LoadedSearch != null &&
                                        pd.LoadedSearch.IsErrorTolerant)
                                    {
                                        if (searchString.IsNumeric())
                                        {
                                            modMassBySearchString = searchString.ToDouble();
                                            modificationName = searchString;
                                            isMod = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // found is reset for each document. After the protein scan it decides
                        // whether the unassigned node should be tried.
                        bool found = false;
                        if (isMod)
                        {
                            // Shared across all documents. Once any node has been opened, the
                            // remaining documents are skipped at the top of the next pass.
                            bool isNodeOpened = false;
                            // ok, so it's a mod either in the *list* of mods in the search,
                            // or a modified peptide - either way, let's find the mod in question:
                            foreach (IProjectDocumentNode docNode in docsToSearchInto)
                            {
                                if (isNodeOpened)// means already found it, don't continue the search
                                    break;
                                bool searchOpenModifications = false, errorTolerant = false;
                                found = false;
                                // For a spectral-library search the variable-modification checks
                                // are skipped. found becomes true, but errorTolerant stays false,
                                // so proteins are looked up by name below.
                                if (docNode.ProjectDocument.LoadedSearch.AnyPeptideSummarySpectralLibrary == true)
                                {
                                    found = true;
                                }
                                else
                                {
                                    ms_modvector doc_variable_mods = docNode.ProjectDocument.LoadedSearch.VariableModifications;
                                    // The loop stops at the first variable modification that
                                    // matches. The match works in both directions and is
                                    // case-sensitive: name "Abc" matches title "Abc (X)", and name
                                    // "Abc (X) more" also matches title "Abc (X)".
                                    for (int i = 0; i < doc_variable_mods.getNumberOfModifications() && !searchOpenModifications; i++)
                                    {
                                        if (doc_variable_mods.getModificationByNumber(i).getTitle().Contains(modificationName) || modificationName.Contains(doc_variable_mods.getModificationByNumber(i).getTitle()))
                                        {
                                            searchOpenModifications = true;
                                            found = true;
                                        }
                                    }
                                    // If no variable modification matched, an error-tolerant
                                    // search still qualifies. The mass-based lookup then applies
                                    // when a mass is known.
                                    if (!searchOpenModifications && docNode.ProjectDocument.LoadedSearch.IsErrorTolerant)
                                    {
                                        searchOpenModifications = true;
                                        errorTolerant = true;
                                        found = true;

                                    }
                                    // A document that neither lists the modification nor is error
                                    // tolerant is skipped entirely, including its unassigned node.
                                    if (!searchOpenModifications)
                                        continue;
                                }



                                // The lookup is by mass only when the search is error tolerant and
                                // a mass exists. Otherwise it goes by name, which includes
                                // error-tolerant documents whose name came from a partial title
                                // match without a mass.
                                foreach (IPurifierProtein proteinThatHasModification in
                                    errorTolerant && (modMassBySearchString != null) ?
                                    docNode.ProjectDocument.ProjectManager.LoadedSearch.ProteinsManager.FindProteinsWithETMod((double)modMassBySearchString) :
                                    docNode.ProjectDocument.ProjectManager.LoadedSearch.ProteinsManager.FindProteinsWithVariableMod(modificationName)
                                    )
                                {

                                    // Checked once per protein, so a long protein list can be
                                    // abandoned between proteins.
                                    if (progress.IsCancelRequested())
                                    {
                                        matchingNode = null;
                                        return null;
                                    }
                                    foreach (IPurifierTreeNode protNodeFound in (docNode as IPurifierTreeNode).GetNodes())
                                    {
                                        if (protNodeFound is ProteinsTreeProteinNode)
                                        {
                                            ProteinsTreeProteinNode protNode = protNodeFound as ProteinsTreeProteinNode;
                                            // Accession and database index must both agree. Two
                                            // null indexes compare equal under nullable int rules.
                                            if (protNode.Protein.Accession == proteinThatHasModification.Accession)
                                            {
                                                int? pd = protNode.Protein.GetDatabaseIndex();
                                                int? pm = proteinThatHasModification.GetDatabaseIndex();
                                                // Protein nodes that are already expanded are passed
                                                // over, so an open node never counts as opened by
                                                // this search.
                                                if (pd == pm && !protNode.Expanded)
                                                {
                                                    // The loop body always opens the node and breaks on
                                                    // the first peptide match. In effect this only tests
                                                    // that the protein has at least one peptide match,
                                                    // and a protein with none stays collapsed.
                                                    foreach (IPurifierPeptide peptideMatch in proteinThatHasModification.GetProteinPeptideMatches())
                                                    {
                                                        if (!isNodeOpened)
                                                            isNodeOpened = true;
                                                        if (isNodeOpened)
                                                        {
                                                            // The finally block sets the flag even if setting
                                                            // Expanded throws, so the wait loop below cannot
                                                            // spin forever.
                                                            LockableValue<bool> finished = new LockableValue<bool>(false);
                                                            System.Action expandAct = new System.Action(() => { try { protNode.Expanded = true; } finally { finished.Value = true; } });
                                                            // On the UI thread the action runs inline, so the
                                                            // flag is already set when the wait loop starts.
                                                            // Elsewhere it is handed to InvokeOnUIThread.
                                                            if (GUIUtils.IsUIThread)
                                                            {
                                                                expandAct();
                                                            }
                                                            else
                                                            {
                                                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(expandAct);
                                                            }
                                                            // Polls every 200 ms until the expansion action has
                                                            // finished, so the search moves on only after the
                                                            // protein node is expanded.
                                                            while (!finished.Value)
                                                            {
                                                                System.Threading.Thread.Sleep(200);
                                                            }
                                                            break;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        // After an opening, found is cleared so the
                                        // unassigned-node step below is skipped, and the scan of
                                        // this document's nodes stops.
                                        if (isNodeOpened)
                                        {
                                            found = false;
                                            break;
                                        }
                                    }
                                }
                                // If protein was found but not open because its within the error tolerance of the mass, need to open the protein too
                                if (!isNodeOpened && errorTolerant)
                                    found = true;

                                // The unassigned fallback runs when a document qualified but no
                                // protein node was opened. That covers spectral-library documents,
                                // error-tolerant documents, and documents whose listed
                                // modification produced no openable protein node.
                                if (found && !isNodeOpened)
                                {
                                    //Finds the unassigned node and then walks down the tree to find the peptide node and expands it if needed
                                    ProteinsTreeUnassignedNode unassignedNode = null;
                                    // Takes the first unassigned node under the document node. If
                                    // there is none, unassignedNode stays null and nothing is
                                    // expanded.
                                    foreach (IPurifierTreeNode _node in (docNode as IPurifierTreeNode).GetNodes())
                                    {
                                        if (_node is ProteinsTreeUnassignedNode)
                                        {
                                            unassignedNode = _node as ProteinsTreeUnassignedNode;
                                            break;
                                        }
                                    }

                                    // Expansion needs unassigned peptides to be loaded for
                                    // display, the node to exist and the node to be collapsed.
                                    // Setting isNodeOpened first ends the document loop on the
                                    // next pass.
                                    if (docNode.ProjectDocument.LoadedSearch.SearchDisplaySettings.IsLoadUnassigned &&
                                        unassignedNode != null && !unassignedNode.Expanded)
                                    {
                                        isNodeOpened = true;

                                        LockableValue<bool> done = new LockableValue<bool>(false);
                                        System.Action unassignedInvoke = new System.Action(() =>
                                        {
                                            try
                                            {
                                                unassignedNode.Expanded = true;
                                            }
                                            finally
                                            {
                                                done.Value = true;
                                            }
                                        });
                                        // Unlike the protein expansion, this always goes through
                                        // InvokeOnUIThread, whatever the current thread.
                                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread(unassignedInvoke);

                                        // Same 200 ms polling wait as for protein nodes. The flag
                                        // is set in finally, so a failed expansion still ends the
                                        // wait.
                                        while (!done.Value)
                                        {
                                            System.Threading.Thread.Sleep(200);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Now see if it's a text string:
                            Regex lettersOnly = new Regex(@"^[a-zA-Z]+$");
                            // The pattern accepts only strings made entirely of
                            // ASCII letters, i.e. a possible peptide sequence. Digits, spaces or
                            // symbols skip this stage.
                            if (lettersOnly.IsMatch(searchString))
                            {
                                // Plain-sequence path. As in the modification path, the first
                                // opened node ends the search across documents.
                                bool isNodeOpened = false;
                                // ok, so it's a plain string.
                                foreach (IProjectDocumentNode docNode in docsToSearchInto)
                                {
                                    if (isNodeOpened)// means already found it, don't continue the search
                                        break;

                                    // The flag starts true and is set true again for each protein.
                                    // It becomes false only when a peptide opens a protein node,
                                    // so the unassigned check below effectively runs whenever no
                                    // protein node was opened.
                                    bool matchingPeptidesFound = true;
                                    // Proteins are taken from FindProteinsWithPeptideSequence for
                                    // the raw search string.
                                    foreach (IPurifierProtein proteinThatHasModification in
                                        docNode.ProjectDocument.ProjectManager.LoadedSearch.ProteinsManager.FindProteinsWithPeptideSequence(searchString))
                                    {
                                        matchingPeptidesFound = true;
                                        // Cancelling returns null with no match, as in the
                                        // modification path, and skips the base search.
                                        if (progress.IsCancelRequested())
                                        {
                                            matchingNode = null;
                                            return null;
                                        }
                                        foreach (IPurifierTreeNode protNodeFound in (docNode as IPurifierTreeNode).GetNodes())
                                        {
                                            if (protNodeFound is ProteinsTreeProteinNode)
                                            {
                                                ProteinsTreeProteinNode protNode = protNodeFound as ProteinsTreeProteinNode;
                                                if (protNode.Protein.Accession == proteinThatHasModification.Accession)
                                                {
                                                    // The same accession plus database index identity as
                                                    // in the modification path. Nodes that are already
                                                    // expanded are again ignored.
                                                    int? pm = protNode.Protein.GetDatabaseIndex();
                                                    int? pd = proteinThatHasModification.GetDatabaseIndex();
                                                    if (pm == pd && !protNode.Expanded)
                                                    {
                                                        foreach (IPurifierPeptide peptideMatch in proteinThatHasModification.GetProteinPeptideMatches())
                                                        {
                                                            // Unlike the modification path, a protein opens only
                                                            // if one of its peptide matches contains the string,
                                                            // ignoring case. For example, "pep" matches sequence
                                                            // "APEPTIDE".
                                                            if (peptideMatch.Sequence.ToLower().Contains(searchString.ToLower()))
                                                            {
                                                                isNodeOpened = true;
                                                                matchingPeptidesFound = false;
                                                                break;
                                                            }
                                                        }
                                                        if (isNodeOpened)
                                                        {
                                                            // Same expansion routine as the modification path:
                                                            // inline on the UI thread, otherwise invoked, then
                                                            // polled until the finally block sets the flag.
                                                            LockableValue<bool> finished = new LockableValue<bool>(false);
                                                            System.Action expandAct = new System.Action(() => { try { protNode.Expanded = true; } finally { finished.Value = true; } });
                                                            if (GUIUtils.IsUIThread)
                                                            {
                                                                expandAct();
                                                            }
                                                            else
                                                            {
                                                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(expandAct);
                                                            }
                                                            while (!finished.Value)
                                                            {
                                                                System.Threading.Thread.Sleep(200);
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            // Stops scanning this document's nodes once a protein
                                            // node has been opened.
                                            if (isNodeOpened)
                                                break;
                                        }
                                    }

                                    if (matchingPeptidesFound && !isNodeOpened)
                                    {
                                        // Only an explicit true triggers the fallback. A null or
                                        // false answer leaves the unassigned node untouched.
                                        bool? isInUnassigned = docNode.ProjectDocument.LoadedSearch.PeptidesManager.IsPeptideSequenceInUnassignedList(searchString);
                                        if (isInUnassigned == true)
                                        {
                                            //Finds the unassigned node and then walks down the tree to find the peptide node and expands it if needed
                                            ProteinsTreeUnassignedNode unassignedNode = null;
                                            foreach (IPurifierTreeNode _node in (docNode as IPurifierTreeNode).GetNodes())
                                            {
                                                if (_node is ProteinsTreeUnassignedNode)
                                                {
                                                    unassignedNode = _node as ProteinsTreeUnassignedNode;
                                                    break;
                                                }
                                            }

                                            // Same conditions as the modification path: unassigned
                                            // peptides loaded for display, the node present and
                                            // collapsed.
                                            if (docNode.ProjectDocument.LoadedSearch.SearchDisplaySettings.IsLoadUnassigned &&
                                                unassignedNode != null && !unassignedNode.Expanded)
                                            {
                                                isNodeOpened = true;

                                                LockableValue<bool> done = new LockableValue<bool>(false);
                                                System.Action unassignedInvoke = new System.Action(() =>
                                                {
                                                    try
                                                    {
                                                        unassignedNode.Expanded = true;
                                                    }
                                                    finally
                                                    {
                                                        done.Value = true;
                                                    }
                                                });
                                                // Always marshalled through InvokeOnUIThread, then
                                                // waited on with 200 ms polling.
                                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(unassignedInvoke);

                                                while (!done.Value)
                                                {
                                                    System.Threading.Thread.Sleep(200);
                                                }
                                            }
                                        }
                                    }
                                    // Any opening, protein or unassigned, ends the loop over
                                    // documents.
                                    if (isNodeOpened)
                                        break;
                                }


                            }
                        }
                    }
                    // We only want to search tree when clicking search button in protein tree.  Search tree search when
                    // clicking search button in the peptide tree will crash the application.
                    return base.SearchTree(searchString, out matchingNode, startNode, expand);
                }
            }
        }

        /// <summary>
        /// Selects a protein node in the tree.  If there are multiple nodes containing the specified
        /// protein, all are selected and the first is returned.
        /// </summary>
        /// <param name="protein">Protein to select.</param>
        /// <returns>The first protein node matching the specified protein, or null if no such node can be found.</returns>
        public IPurifierTreeNode SelectProteinNode(IPurifierProtein protein)
        {
            // A null protein returns null at once, without the wait helpers.
            if (protein == null)
                return null;
            // The document is resolved from the protein's project manager. With no open document,
            // or no document node in this tree, the method returns null.
            GUIProjectDocument doc = Application.GetProjectDocument(protein.ProjectManager);
            if (doc != null)
            {
                using (new WFHLongWaitHelper(Application))
                {
                    using (new WaitCursor())
                    {
                        ProteinsTreeProjectDocumentNode projectNode = GetProjectDocumentNode(doc);
                        if (projectNode != null)
                        {
                            // first, see if there's a selected node matching the protein in q:
                            if (SelectedNodes.Count > 0)
                            {
                                // First choice is an already selected node whose protein is the
                                // same object, or has the same accession under the same project
                                // manager. It is only made visible, and the selection and focus
                                // are left unchanged.
                                IPurifierTreeNode firstSelectedNode =
                                    SelectedNodes
                                    .Where(n => n is IProteinSource)
                                    .Where(n => (n as IProteinSource).ProjectManager == protein.ProjectManager)
                                    .Where(n => (n as IProteinSource).ToProtein() == protein ||
                                        (n as IProteinSource).ToProtein().Accession == protein.Accession)
                                    .FirstOrDefault();
                                if (firstSelectedNode != null)
                                {
                                    EnsureVisible(firstSelectedNode);
                                    return firstSelectedNode;
                                }
                            }
                            // then if the focused node is of relevance to the protein:
                            if (FocusedTreeNode != null && FocusedTreeNode is IProteinSource)
                            {
                                // Second choice is the focused node, accepted if its protein is
                                // the same object or shares both project manager and accession. A
                                // null ToProtein result skips this step.
                                IPurifierProtein f = (FocusedTreeNode as IProteinSource).ToProtein();
                                if (f != null)
                                {
                                    if (f == protein)
                                    {
                                        EnsureVisible(FocusedTreeNode);
                                        return FocusedTreeNode;
                                    }
                                    else if (f.ProjectManager == protein.ProjectManager && f.Accession == protein.Accession)
                                    {
                                        EnsureVisible(FocusedTreeNode);
                                        return FocusedTreeNode;
                                    }
                                }
                            }
                            // ok, last chance saloon:
                            IPurifierTreeNode firstFoundNode =
                                projectNode
                                .AsDepthFirst()
                                .Where(n => n is IProteinSource)
                                .Where(n => (n as IProteinSource).ProjectManager == protein.ProjectManager)
                                .Where(n => (n as IProteinSource).ToProtein() == protein ||
                                    (n as IProteinSource).ToProtein().Accession == protein.Accession)
                                .FirstOrDefault();
                            // Last resort is a depth-first walk under the document node. The hit
                            // is added to the existing selection rather than replacing it, focused
                            // only if it isn't already, and scrolled into view. If nothing
                            // matches, null is returned.
                            if (firstFoundNode != null)
                            {
                                SelectedNodes.Add(firstFoundNode);
                                if (FocusedTreeNode == null || !FocusedTreeNode.Equals(firstFoundNode))
                                    FocusedTreeNode = firstFoundNode;
                                EnsureVisible(firstFoundNode);
                            }
                            return firstFoundNode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to select the node in the tree matching the specified peptide.
        /// </summary>
        /// <param name="protein">Protein containing the peptide.</param>
        /// <param name="peptide">Peptide to select.</param>
        /// <param name="expand">True to expand the peptide if necessary.</param>
        /// <returns>The node matching the specified peptide, or null if it cannot be selected.</returns>
        public IPurifierTreeNode SelectProteinPeptideMatchNode(IPurifierProtein protein, IPurifierPeptide peptide,
                                                        bool expand = true)
        {
            // Both arguments set: the current focus or selection is tried first. Because of the
            // else-if, the selected nodes are consulted only when no node has focus.
            if ((peptide != null) && (protein != null))
            {
                // first, see if there's a selected node matching the peptide in q:
                IPurifierTreeNode node = null;

                if (FocusedTreeNode != null)
                {
                    // The focused node is accepted only if its peptide is the very same object.
                    // Equal sequences are not enough here.
                    if (FocusedTreeNode is IPeptideSource && (FocusedTreeNode as IPeptideSource).ToPeptide() == peptide)
                        node = FocusedTreeNode;
                }
                else if (SelectedNodes != null && SelectedNodes.Count > 0)
                {
                    // Selected nodes are checked in order, and the loop stops at the first match.
                    for (int i = 0; i < SelectedNodes.Count && node == null; i++)
                    {
                        if (SelectedNodes[i] is IPeptideSource && (SelectedNodes[i] as IPeptideSource).ToPeptide() == peptide)
                            node = SelectedNodes[i];
                    }
                }
                if (node != null)
                {
                    // The candidate must also sit under a protein node holding this same protein
                    // object, so a match found under a different protein is rejected.
                    ProteinsTreeProteinNode protNode =
                        node.FindFirstParentNodeOfType<ProteinsTreeProteinNode>();

                    if (protNode != null && protNode.Protein == protein)
                    {
                        EnsureVisible(node);
                        return node;
                    }
                }
            }
            else if (peptide == null)
            {
                // A null peptide returns null without touching the selection. A null protein with
                // a peptide falls through instead: SelectProteinNode(null) returns null, so the
                // selection is cleared below.
                return null;
            }
            // is the protein expanded?
            IPurifierTreeNode protNodeFound = SelectProteinNode(protein);


            // SelectProteinNode has already chosen, focused or revealed the protein node by this
            // point.
            if (protNodeFound != null)
            {
                // The node is expanded silently only when asked and still collapsed. With expand
                // false, only nodes already present below it can be found.
                if (!protNodeFound.Expanded && expand)
                    protNodeFound.SilentlyExpand();
                // find the peptide indirectly:
                // question is, does it exist? 
                // it may not, it may be a duplicate peptide node.

                IPurifierTreeNode innerNode =
                    protNodeFound
                    .AsDepthFirst()
                    .Where(n => n is ProteinsTreePeptideNode)
                    .Where(n => (n as ProteinsTreePeptideNode).ToPeptide() == peptide)
                    .FirstOrDefault();

                // A direct hit is a peptide node holding the same peptide object.
                if (innerNode != null)
                {
                    SelectNode(innerNode);
                    return innerNode;
                }
                // ok, hit the duplicate peptides

                // first, see if the node that has the match exists:
                IEnumerable<IPurifierTreeNode> innerNodeList =
                    protNodeFound
                    .AsDepthFirst()
                    .Where(n => n is IPeptideSource)
                    .Where(n => ((n as IPeptideSource).ToPeptide().Sequence.EqualsIgnoreCase(peptide.Sequence)))
                    .Where(n => (n as IPeptideSource).ToPeptide().GetPeptideGroupingKey() == peptide.GetPeptideGroupingKey());

                if (innerNodeList != null)
                {
                    // Candidates have the same sequence, ignoring case, and the same grouping key.
                    // They are visited depth-first, and the first duplicate that yields the
                    // peptide wins.
                    foreach (IPurifierTreeNode node in innerNodeList)
                    {
                        // The original state is recorded so that a candidate expanded only to look
                        // inside can be collapsed again.
                        bool originalState = node.Expanded;
                        ResumeLayout();
                        // Duplicate matches are filled in under the candidate before its nodes are
                        // examined. The candidate's nodes are then checked for the same peptide
                        // object or the same Query.
                        node.GetProjectDocumentNode().ProjectDocument.PopulateProteinsTreePeptideDuplicateMatches((node as ProteinsTreePeptideNode), false);
                        IPurifierTreeNode innerNode2 =
                            node
                            .GetNodes()
                            .Where(n => n is IPeptideSource)
                            .Where(n => (n as IPeptideSource).ToPeptide() == peptide || (n as IPeptideSource).ToPeptide().Query == peptide.Query)
                            .FirstOrDefault();

                        // Unlike the direct hit, this node is also scrolled into view, since it
                        // may sit inside a freshly populated branch.
                        if (innerNode2 != null)
                        {
                            SelectNode(innerNode2);
                            EnsureVisible(innerNode2);
                            return innerNode2;
                        }
                        else
                        {
                            // Revert the node expand state in the original state
                            if (node.Expanded && !originalState)
                                node.SilentlyCollapse();
                        }
                    }
                }
            }

            // Nothing matched, so the whole selection is cleared, including the protein node that
            // SelectProteinNode may have just selected.
            this.ClearNodesSelection();

            return null; // not much else we can do here boss
        }

        /// <summary>
        /// Logs that an update of the project document nodes was requested.
        /// </summary>
        /// <param name="document">
        /// <see cref="PurifierProject"/> document being updated.
        /// </param>
        public override void UpdateProjectDocumentNodes(GUIProjectDocument document)
        {
            // Only writes a debug log entry. The tree's nodes are not changed by this override.
            Application.LogMessage("PurifierProteinsTree - UpdateProjectDocumentNodes called", ms_loggingmonitor.Level_e.DEBUG_INFO);
        }

        #endregion

        #region Private methods

        #region Component handlers

        /// <summary>
        /// Handler for project document events.
        /// </summary>
        /// <param name="sender">Source of the action.</param>
        /// <param name="args">Event arguments.</param>
        internal void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            // Only two property names are handled, and any other change is ignored.
            switch (args.PropertyName)
            {
                case "ActiveProjectManager":
                    {
                        // When the active project manager changes, the tree's UI element is reset
                        // to AirspaceDecorator.
                        TreeUIElement = AirspaceDecorator;
                        break;
                    }
                case "LoadedSearch":
                    // Only logs, naming the runtime type of the sender.
                    Application.LogMessage("Property - Loaded, source " + sender.GetType().ToString(), ms_loggingmonitor.Level_e.DEBUG_INFO);
                    break;
            }
        }

        #endregion

        #region Managing Document Nodes
        /// <summary>
        /// Deletes the 'document nodes' (information available for display in tree nodes) 
        /// for the specified document.
        /// </summary>
        /// <param name="pd">Project document' whose document nodes are to be deleted.</param>
        internal void deleteProjectDocumentNodes(GUIProjectDocument pd)
        {
            // A null document does nothing. The lookup needs Application, and without it no node
            // is found.
            if (pd == null) return;
            ProteinsTreeProjectDocumentNode node = null;
            if (Application != null)
            {
                // The node is located through ExplorerTreesManager for the proteins tree type
                // rather than by scanning this tree. Only a ProteinsTreeProjectDocumentNode result
                // is acted on.
                IProjectDocumentNode pdn = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Proteins, pd);
                if (pdn != null && pdn is ProteinsTreeProjectDocumentNode)
                    node = pdn as ProteinsTreeProjectDocumentNode;
            }
            if (node != null)
            {
                SuspendLayout();
                // Children are cleared with layout suspended, then one recalculation follows. The
                // document node itself stays in the tree; only ClearChildNodes is called on it.
                node.ClearChildNodes(true);
                ResumeLayout();

                RecalcLayout();
            }
        }
        #endregion

        #endregion
    }
}

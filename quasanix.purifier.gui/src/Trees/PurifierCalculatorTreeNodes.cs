/*
 * Defines the calculator tree's node hierarchy, which runs from a project document node through a
 * Digests group and a Fragmentations group down to one check-box leaf per DigestT or FragmentT in
 * the project's distiller data. Expansion only adds nodes: existing children are matched to data
 * items by reference, missing ones are appended, and stale ones are left in place. The exception
 * is the document node, which clears its children when its document is not a calculator. Toggling
 * a leaf's check box writes the item's Show flag and asks the scan viewer for the project to
 * refresh its panels. The document node takes its caption, image, tooltip and id from the matching
 * node in the source tree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows; 
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// Top-level node for one calculator project document, holding up to two group children:
    /// Digests and Fragmentations.
    /// </summary>
    public class PurifierCalculatorTreeProjectDocumentNode : PurifierNode, IProjectDocumentNode
    {
        #region private fields

        /// <summary>
        /// Used by every expansion and identity check, and cleared on Dispose.
        /// </summary>
        private GUIProjectDocument document_;

        #endregion

        #region private properties

        private SourceTreeProjectManagerNode sourceTreeProjectManagerNode_;
        /// <summary>
        /// Looked up lazily through the explorer trees manager. Every access retries until a source
        /// node is found. The first successful lookup also copies the source node's caption (column
        /// 0) and ImageId onto this node. The result is null when no source node exists or when it
        /// is not a SourceTreeProjectManagerNode.
        /// </summary>
        private SourceTreeProjectManagerNode sourceTreeProjectManagerNode 
        { 
            get 
            {
                if (sourceTreeProjectManagerNode_ == null)
                {
                    IProjectDocumentNode sourceNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Source, document_);
                    if ( sourceNode != null ) 
                    {
                        sourceTreeProjectManagerNode_ = sourceNode as SourceTreeProjectManagerNode;
                        this[0] = sourceTreeProjectManagerNode_[0];
                        ImageId = sourceTreeProjectManagerNode_.ImageId;
                    }
                }
                return sourceTreeProjectManagerNode_; 
            } 
        }

        #endregion

        #region public constructors

        public PurifierCalculatorTreeProjectDocumentNode( GUIProjectDocument document )
        {
            document_ = document;

            // Reading the property here triggers the lookup, so the caption and image are set up
            // front when possible. A failed lookup is only logged at debug level.
            if ( sourceTreeProjectManagerNode == null )
            {
                Application.LogMessage("CALCULATOR TREE - SOURCETREEPROJECTNODE IS NULL", quasanix.msparser.ms_loggingmonitor.Level_e.Debug);
            }

            // Calculator documents are populated and expanded right away, so a newly added node
            // already shows its groups.
            if (document_.IsCalculator)
            {
                DoExpandNode(null);                
                Expand();
            }
        }

        #endregion

        #region public methods

        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Layout is suspended during the changes and resumed in finally, so a throwing data
            // access cannot leave the calculator tree suspended.
            Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Calculator);

            try
            {
                if (document_.IsCalculator)
                {
                    // Groups are considered only when the Digests list exists and at least one of
                    // the two lists is non-empty.
                    if (document_.ProjectManager.DistillerData.Digests != null  && 
                       (document_.ProjectManager.DistillerData.Digests.Count > 0 ||
                         document_.ProjectManager.DistillerData.Fragmentations.Count > 0)) 
                    {
                        bool addDigestNode = true;
                        bool addFragmentationNode = true;

                        // Each group type is added at most once. An existing group of that type
                        // blocks re-adding it.
                        foreach ( IPurifierTreeNode node in GetNodes() )
                        {
                            if ( node is PurifierCalculatorTreeDigestsNode )
                            {
                                addDigestNode = false;
                            }
                            else if ( node is PurifierCalculatorTreeFragmentationsNode )
                            {
                                addFragmentationNode = false;
                            }
                        }

                        // A group is also skipped when its list is empty. Example: 2 digests, 0
                        // fragmentations and no children gives only a Digests group.
                        addDigestNode &= document_.ProjectManager.DistillerData.Digests.Count > 0;
                        addFragmentationNode &= document_.ProjectManager.DistillerData.Fragmentations.Count > 0;

                        if ( addDigestNode ) { AddChildNode(new PurifierCalculatorTreeDigestsNode(document_)); }
                        if ( addFragmentationNode ) { AddChildNode(new PurifierCalculatorTreeFragmentationsNode(document_)); }
                    }
                }
                else
                {
                    // When the document is not a calculator, all children are cleared and the node
                    // is marked as having none.
                    ClearChildNodes(true);
                    HasChildren = false;
                }
            }
            finally
            {
                Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Calculator);
            }            
        }

        public override object GetTooltip()
        {
            // The source node's tooltip is used when one can be found, and the base tooltip
            // otherwise.
            SourceTreeProjectManagerNode sourceNode = sourceTreeProjectManagerNode;
            return sourceNode != null ? sourceNode.GetTooltip() : base.GetTooltip();
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // True only for the project manager that owns this node's document.
            return document_.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The ID depends on the source node, which is looked up here if needed. If it still
            // cannot be found, this throws NullReferenceException.
            return string.Format("{0}_{1}", "calculator", sourceTreeProjectManagerNode.GetNodeId());
        }

        #endregion

        #region public properties

        /// <summary>
        /// The identity that PurifierCalculatorTree matches against when it looks for a document's
        /// node.
        /// </summary>
        public GUIProjectDocument ProjectDocument { get { return document_; } }

        #endregion

        #region Dispose Pattern

        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            // Both references are dropped before base disposal, so this node stops holding the
            // document and the source node.
            if (!disposedValue_)
            {
                document_ = null;
                sourceTreeProjectManagerNode_ = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// Group node listing one leaf per digest in the project's distiller data. The constructor
    /// populates and expands it at once.
    /// </summary>
    public class PurifierCalculatorTreeDigestsNode : PurifierNode
    {
        private GUIProjectDocument document_;
        
        public PurifierCalculatorTreeDigestsNode(GUIProjectDocument document)
        {
            document_ = document;
            
            ImageId = 10;
            this[0] = resources.Trees.IDS_DIGEST;

            DoExpandNode(null);
            Expand();
        }

        /// <summary>
        /// Adds a leaf for each digest that no existing child refers to by reference. Re-running it
        /// after new digests appear adds only those. Digests removed from the list keep their
        /// nodes.
        /// </summary>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            List<PurifierCalculatorTreeDigestNode> existingDigestNodes = new List<PurifierCalculatorTreeDigestNode>();
            
            foreach ( IPurifierTreeNode node in GetNodes() )
            {
                if ( node is PurifierCalculatorTreeDigestNode )
                {
                    existingDigestNodes.Add(node as PurifierCalculatorTreeDigestNode);
                }
            }

            DigestsT digests = document_.ProjectManager.DistillerData.Digests;
            for ( int i = 0; i < digests.Count; ++i )
            {
                DigestT digest = digests[i];
                
                if ( existingDigestNodes.Where(n => n.Digest == digest).FirstOrDefault() == null ) 
                {
                    // A protein without a project manager gets this document's manager before its
                    // leaf is created. ToProtein warns when that link is missing.
                    if ( digest.Protein != null && digest.Protein.ProjectManager == null )
                    {
                        digest.Protein.ProjectManager = document_.ProjectManager;
                    }

                    AddChildNode( new PurifierCalculatorTreeDigestNode(digest) );
                }
            }
        }
                
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return document_.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The id is built from the parent's id, so it is only valid once this node is
            // attached.
            return string.Format("digests_{0}", Parent.GetId());
        }
    }

    /// <summary>
    /// Check-box leaf for a single digest. The check state mirrors Digest.Show, and the node also
    /// serves as a protein source.
    /// </summary>
    public class PurifierCalculatorTreeDigestNode : PurifierNode, IProteinSource
    {
        #region public properties

        public DigestT Digest { get; private set; }

        /// <summary>
        /// Resolved by walking up to the enclosing project document node. Any exception, for
        /// example when the node is detached, yields null.
        /// </summary>
        private GUIProjectDocument document
        {
            get
            {
                try
                {
                    return GetProjectDocumentNode().ProjectDocument;
                }
                catch ( Exception )
                {
                   return null;
                }
            }
        }

        #endregion

        #region public constructors

        public PurifierCalculatorTreeDigestNode( DigestT digest )
        {
            Digest = digest;
            
            this[0] = digest.Name;
            IsCheckBoxNode = true;
            // The initial check state is set before the handler is attached, so this assignment
            // cannot run checkBox_CheckedChanged.
            IsChecked = Digest.Show;
            CheckBox.CheckedChanged += new System.EventHandler(checkBox_CheckedChanged);   
        }

        #endregion
                
        #region private methods

        private void checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The check box is the source of truth: its state is written into Show, and the scan
            // viewer for this project is then refreshed.
            Digest.Show = CheckBox.Checked;
            
            ScanViewerPane spw = null;
            
            if ( Application.ScanViewManager.GetScanViewer( document.ProjectManager, out spw ) )
            {
                spw.RefreshPanels(document);
            }
            else
            {
                spw.RefreshPanels(document);
            }
        }

        #endregion
        
        #region internal methods

        /// <summary>
        /// Updates the caption from the digest's current name and re-lays out the tree. It then
        /// calls RemoveEnzymeDigest on the document for this digest. The scan viewer is refreshed
        /// only if the digest is shown.
        /// </summary>
        internal void RefreshNode()
        {
            this[0] = Digest.Name;
            Application.ExplorerTreesManager.CalculatorTree.RecalcLayout();
            
            document.RemoveEnzymeDigest( Digest );

            if ( Digest.Show )
            {
                ScanViewerPane spw = null;

                if ( Application.ScanViewManager.GetScanViewer( document.ProjectManager, out spw ) )
                {
                    spw.RefreshPanels(document);
                }
                else
                {
                    spw.RefreshPanels(document);
                }
            }
        }

        #endregion

        #region public methods
        
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // An attached node defers to its parent chain. A detached node checks whether the
            // manager's digest list contains this digest.
            if (ParentNode != null) { return ParentNode.IsNodeFromProjectManager(manager); }

            return manager.DistillerData.Digests != null && manager.DistillerData.Digests.Contains(Digest);
        }

        public override string GetNodeId()
        {
            // The id combines project title, the literal "Digest" and the digest name, so two
            // digests with the same name in one project produce the same id.
            return string.Format("{0}_{1}_{2}", GetProjectDocumentNode().ProjectDocument.ProjectManager.Title, "Digest", Digest.Name);            
        }

        public quasanix.purifier_api.Protein.IPurifierProtein ToProtein()
        {
            // A missing project manager only raises a warning. The protein is still returned.
            if ( Digest.Protein.ProjectManager == null )
            {
                 Application.DisplayWarningMessage("ProjectManager on the Protein is null..."); 
            }
            
            return Digest.Protein;
        }
        
        /// <summary>
        /// Resolved through the enclosing document node, so it depends on this node being attached.
        /// </summary>
        public IProjectManager ProjectManager { get { return GetProjectDocumentNode().ProjectDocument.ProjectManager; } }

        #endregion

        #region Dispose Pattern
        
        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                // Only the digest reference is released here. The check box handler stays attached
                // until base disposal, whatever that does.
                Digest = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
    
    /// <summary>
    /// Group node listing one leaf per fragmentation. Like the Digests group, it populates and
    /// expands in its constructor.
    /// </summary>
    public class PurifierCalculatorTreeFragmentationsNode : PurifierNode
    {
        private GUIProjectDocument document_;
        
        public PurifierCalculatorTreeFragmentationsNode( GUIProjectDocument document )
        {
            document_ = document;
            
            this[0] = resources.Trees.IDS_FRAGMENTATION;
            ImageId = 11;
            
            DoExpandNode(null);
            Expand();
        }

        /// <summary>
        /// Same additive pattern as the Digests group: a fragment gets a new leaf only when no
        /// existing child holds that same fragment reference.
        /// </summary>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            List<PurifierCalculatorTreeFragmentationNode> existingFragmentationNodes = new List<PurifierCalculatorTreeFragmentationNode>();
            
            foreach ( IPurifierTreeNode node in GetNodes() )
            {
                if ( node is PurifierCalculatorTreeFragmentationNode )
                {
                    existingFragmentationNodes.Add(node as PurifierCalculatorTreeFragmentationNode);
                }
            }

            FragmentsT fragmentations = document_.ProjectManager.DistillerData.Fragmentations;
            for ( int i = 0; i < fragmentations.Count; ++i )
            {
                FragmentT fragment = fragmentations[i];
                
                if ( existingFragmentationNodes.Where(f => f.Fragmentation == fragment).FirstOrDefault() == null )
                {
                    AddChildNode( new PurifierCalculatorTreeFragmentationNode(fragment, document_) );
                }
            }
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return manager == document_.ProjectManager;
        }

        public override string GetNodeId()
        {
            // The id uses the project title, so it does not depend on the parent node's id.
            return string.Format("{0}_fragmentations", document_.ProjectManager.Title);
        }
       
        #region Dispose Pattern

        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if ( !disposedValue_ ) { document_ = null; }    
            base.Dispose( disposing );
        }

        #endregion
    }

    /// <summary>
    /// Check-box leaf for one MS/MS fragmentation. It acts as a peptide source, resolving its
    /// peptide, mass and peak list through the owning document.
    /// </summary>
    public class PurifierCalculatorTreeFragmentationNode : PurifierNode, quasanix.purifier_api.Peptide.IPeptideSource
    {
        private GUIProjectDocument document_;

        public FragmentT Fragmentation { get; private set; }

        /// <summary>
        /// Looked up from the document on every access rather than cached, so it reflects the
        /// document's current fragmentation object.
        /// </summary>
        public GUIMSMSFragmentation GUIMSMSFragmentation { get { return document_.GetFragmentation(Fragmentation); } }

        internal PurifierCalculatorTreeFragmentationNode( FragmentT fragment, GUIProjectDocument document )
        {
            document_ = document;

            Fragmentation = fragment;
            this[0] = Fragmentation.Name;

            IsCheckBoxNode = true;
            // Set straight on the check box before the handler is attached, so construction never
            // writes back to Fragmentation.Show.
            CheckBox.Checked = Fragmentation.Show;
            CheckBox.CheckedChanged += new System.EventHandler(checkBox_CheckedChanged);
        }

        public override object GetTooltip()
        {
            double? mrCalc = GUIMSMSFragmentation.MrCalc;
            // Number of decimal places from the preferences
            int nMaxDecimal = document_.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
            // The decimal count is built into the format string. Example: NumDeciTable = 4 gives
            // "{1:F4}", so 1234.5 prints as "1234.5000". A missing calculated mass prints as 0
            // with the same precision.
            return string.Format( "{0}\nmr(calc): {1:F" + nMaxDecimal + "}", Fragmentation.Peptide.Sequence, mrCalc.HasValue ? mrCalc.Value : 0 );  
        }

        internal void RefreshNode()
        {
            this[0] = Fragmentation.Name;
            Application.ExplorerTreesManager.CalculatorTree.RecalcLayout();
            // Same order as the digest leaf: rename, re-layout, call RemoveMSMSFragmentation on
            // the document for this fragment, then refresh the scan viewer only when the fragment
            // is shown.
            document_.RemoveMSMSFragmentation( Fragmentation );

            if ( Fragmentation.Show )
            {
                ScanViewerPane spw = null;

                if ( Application.ScanViewManager.GetScanViewer( document_.ProjectManager, out spw ) )
                {
                    spw.RefreshPanels(document_);
                }
                else
                {
                    spw.RefreshPanels(document_);
                }
            }
        }

        private void checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            Fragmentation.Show = CheckBox.Checked;
            
            ScanViewerPane spw = null;
            
            if ( Application.ScanViewManager.GetScanViewer( document_.ProjectManager, out spw ) )
            {
                spw.RefreshPanels(document_);
            }
            else
            {
                spw.RefreshPanels(document_);
            }
        }
        
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // An attached node defers to its parent. A detached node checks membership of this
            // fragment in the manager's list.
            if (ParentNode != null) { return ParentNode.IsNodeFromProjectManager(manager); }

            return manager.DistillerData.Fragmentations != null && manager.DistillerData.Fragmentations.Contains(Fragmentation);
        }

        public override string GetNodeId()
        {
            // Unlike the digest leaf id, this omits the project title, so same-named
            // fragmentations in different projects share an id.
            return string.Format("{0}_{1}", "fragmentation", Fragmentation.Name);
        }


        // IPeptideSource specific implementation

        public string Accession { get { return Fragmentation.Name; } }

        /// <summary>
        /// Always 0, since a fragmentation is not tied to a database entry.
        /// </summary>
        public int DatabaseIndex { get { return 0; } }

        /// <summary>
        /// The peptide comes from the document's fragmentation wrapper, so it is looked up again on
        /// each call.
        /// </summary>
        public IPurifierPeptide ToPeptide() { return GUIMSMSFragmentation.Peptide; }

        public IProjectManager GetPeptideProjectManager() { return document_.ProjectManager; }

        public PeakList GetPeptidePeakList()
        {
            // Returns the peak list stored in the document's CURRENTPEAKLIST dynamic field. If the
            // field is absent, it logs at debug level and returns null.
            if (document_.IsDynamicFieldPresent(DynamicFieldNames.CURRENTPEAKLIST))
                return document_.GetDynamicFieldValue<PeakList>(DynamicFieldNames.CURRENTPEAKLIST);
            Application.LogMessage("CurrentPeakList is not set", ms_loggingmonitor.Level_e.Debug);
            return null;
        }

        #region Dispose Pattern

        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                document_ = null;
                Fragmentation = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }    
}

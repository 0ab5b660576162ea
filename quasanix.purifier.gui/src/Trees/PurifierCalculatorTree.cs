/*
 * Keeps the calculator explorer tree in step with calculator project documents, with at most one
 * document node for each document. AddProjectDocument ignores null, already-shown and
 * non-calculator documents, makes the calculator panel visible and appends a node.
 * UpdateProjectDocumentNodes re-runs expansion on an existing node and its group children so that
 * newly added digests and fragmentations show up, then puts the expansion flags back. If the
 * document has no node yet, it falls back to AddProjectDocument. Purifier_PropertyChangedHandler
 * sends "ActiveProjectManager" changes into UpdateProjectDocumentNodes, but only for calculator
 * documents.
 */
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.events;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Utils;


namespace quasanix.purifier.gui.Trees
{
    public class PurifierCalculatorTree : PurifierTree
    {       
        public override TreeType_e TreeType
        {
            get { return TreeType_e.Calculator; }
        }

        #region methods

        public void AddProjectDocument(GUIProjectDocument document)
        {
            if (document == null) return;
            
            // A document that already has a node returns here, so repeated calls never create a
            // second node for it.
            foreach ( IPurifierTreeNode node in GetNodes() )
            {
                if ( node is PurifierCalculatorTreeProjectDocumentNode && (node as PurifierCalculatorTreeProjectDocumentNode).ProjectDocument == document)
                {
                    return;
                }
            }
            // The panel is made visible before the node is added, so a calculator document
            // appearing while the panel is hidden brings the panel back.
            if ( document.IsCalculator && Application.ExplorerTreesManager.CalculatorTreeBindingHelper.PanelVisibility != Visibility.Visible )
            {
                Application.ExplorerTreesManager.CalculatorTreeBindingHelper.PanelVisibility = Visibility.Visible;
            }
            if (document.IsCalculator) 
            {
                AddNode( new PurifierCalculatorTreeProjectDocumentNode(document) );
                // Layout is recalculated only when a node was actually added.
                RecalcLayout(); 
            } 
        }
        
        public override void UpdateProjectDocumentNodes( GUIProjectDocument document ) 
        {
            if (document != null)
            {
                PurifierCalculatorTreeProjectDocumentNode projectNode = null;
                
                foreach ( IPurifierTreeNode node in GetNodes() )
                {
                    if ( node is PurifierCalculatorTreeProjectDocumentNode && (node as PurifierCalculatorTreeProjectDocumentNode).ProjectDocument == document)
                    {
                        projectNode = node as PurifierCalculatorTreeProjectDocumentNode;
                        break;
                    }
                }
                
                if (projectNode != null)
                {
                    // The current expansion state is saved, because DoExpandNode and the child
                    // loop change it, and it is written back at the end.
                    bool projectNodeCurrentState = projectNode.Expanded;
                    //Enforce child node evaluation for recalculations.
                    if ( !projectNode.HasChildren ) { projectNodeCurrentState = true; }
                    // This adds any missing Digests or Fragmentations group node. A node that had
                    // no children ends up expanded, because of the forced true above.
                    projectNode.DoExpandNode(null); 
                                    
                    // Each group node is re-expanded to add leaf nodes for new digests or
                    // fragmentations. Its own Expanded flag is then restored, so a group the user
                    // collapsed stays collapsed.
                    foreach ( IPurifierTreeNode pDocChildNode in projectNode.GetNodes() )
                    {
                        bool pDocChildState = pDocChildNode.Expanded;
                        pDocChildNode.DoExpandNode(null);
                        pDocChildNode.Expanded = pDocChildState;
                    }
                    
                    projectNode.Expanded = projectNodeCurrentState;
                }
                else
                {
                    // With no existing node, a calculator document is added as a new node, and a
                    // non-calculator document is ignored.
                    if ( document.IsCalculator )
                    {
                        AddProjectDocument(document);
                    }
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Only the "ActiveProjectManager" property is acted on, and the sender must be the GUI
        /// application. Every other property name falls through to the default case and is ignored.
        /// </summary>
        internal void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch ( e.PropertyName )
            {                
                case "ActiveProjectManager": 
                {
                    if ( sender is IPurifierGUIApplication )
                    {
                        // The active document is read from the sender and refreshed only when it
                        // is present and is a calculator document.
                        if ((sender as IPurifierGUIApplication).ActiveProjectDocument != null && 
                            (sender as IPurifierGUIApplication).ActiveProjectDocument.IsCalculator)    
                        {
                            UpdateProjectDocumentNodes((sender as IPurifierGUIApplication).ActiveProjectDocument);
                        }
                    }
                } 
                    break;

                default: break;
            }        
        }
        #endregion
    }
}

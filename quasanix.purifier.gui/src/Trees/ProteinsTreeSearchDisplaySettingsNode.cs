using System;

using quasanix.purifier_api;
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui.Trees
{
    /// <include file='ProteinsTreeSearchDisplaySettingsNode.cs.xml' path='docs/class[@name="ProteinsTreeSearchDisplaySettingsNode"]/*'/>
    public class ProteinsTreeSearchDisplaySettingsNode : PurifierNode, IDisposable
    {

        private GUIProjectDocument document_;

        /// <value> The document. </value>
        public GUIProjectDocument Document
        {
            get { return document_; }
        }

        private bool disposedValue;


        /// <summary>
        /// Constructor for ProteinsTreeSearchDisplaySettingsNode.
        /// </summary>
        /// <param name="document">The document.</param>
        public ProteinsTreeSearchDisplaySettingsNode(GUIProjectDocument document)
        {
            document_ = document;
            ImageId = 16;
            this[0] = resources.Trees.IDS_FORMAT_OPTIONS;
        }


        /// <summary>
        /// Gets the tooltip.
        /// </summary>
        /// <returns>The tooltip.</returns>
        public override object GetTooltip()
        {
            return resources.Trees.IDS_CHANGE_FORMAT_OPTIONS_TT;
        }


        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // Document is cleared on dispose, so calling this afterwards would throw.
            return document_.ProjectManager == manager;
        }


        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            return string.Format("displayoptions_{0}", document_.GetHashCode());
        }


        #region IDispose support

        /// <summary>
        /// Releases the unmanaged resources used by the
        /// <see cref="T:quasanix.purifier.gui.Trees.ProteinsTreeSearchDisplaySettingsNode"/>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only a disposing call clears the document; the flag is set either way, and the
                // base dispose is not called here.
                if (disposing)
                {
                    document_ = null;
                }
                disposedValue = true;
            }
        }


        #endregion
    }
}

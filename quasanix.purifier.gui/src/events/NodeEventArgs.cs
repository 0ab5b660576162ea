using System.Windows.Forms;

namespace quasanix.purifier.gui.events
{
    /// <summary>
    /// Base event args for events dealing with nodes
    /// </summary>
    public class NodeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Only the constructor and derived classes set these values, so the args stay read-only
        /// for handlers.
        /// </summary>
        private IPurifierTreeNode node_;
        private bool shift_; // whether the user held down the shift key when this event fired
        private bool ctrl_; //  whether the user held down the control (ctrl) key when this event fired

        /// <summary>
        /// Source node for this event
        /// <see cref="IPurifierTreeNode"/>
        /// </summary>
        public IPurifierTreeNode SourceNode
        {
            get { return node_; }
            protected set { node_ = value; }
        }

        /// <summary>
        /// Handlers can set this within the assembly to ask the raiser to stop the action.
        /// </summary>
        public bool Cancelled
         {get; protected internal set;    }

        /// <summary>
        /// Indicates if the user held down the shift key when this event fired.
        /// </summary>
        public bool ShiftDown { get { return shift_; } }

        /// <summary>
        /// Indicates if the user held down the control (ctrl) key when this event fired.
        /// </summary>
        public bool CtrlDown { get { return ctrl_; } }

        /// <summary>
        /// Constructor.  Records information about the state of the control and shift keys.
        /// </summary>
        /// <param name="node">Source node that raised the event</param>
        public NodeEventArgs(IPurifierTreeNode node)
        {
            this.node_ = node;

            // get the current state of the control and shift keys
            this.shift_ = (Control.ModifierKeys & Keys.Shift) != 0;
            // The modifier keys are sampled when the args are constructed, not when the user input
            // happened. Create the args right away so the values match the triggering action.
            this.ctrl_ = (Control.ModifierKeys & Keys.Control) != 0;
        }
    }
}

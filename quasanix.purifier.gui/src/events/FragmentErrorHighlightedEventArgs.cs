/*
 * Event arguments that either carry a highlighted fragment mass error or, when created without
 * one, signal that the highlight selection is being cleared.
 */
using System;
using quasanix.purifier.gui.Tables;

namespace quasanix.purifier.gui.Events
{
    class FragmentErrorHighlightedEventArgs : System.EventArgs
    {
        internal FragmentMassError FragmentMassError
        {
            get;
            private set;
        }

		internal bool ClearingSelection
		{
			get;
			private set;
		}

		/// <summary>
		/// Leaves FragmentMassError null. Handlers should check ClearingSelection first.
		/// </summary>
		internal FragmentErrorHighlightedEventArgs()
		{
			ClearingSelection = true;
		}

	    /// <summary>
	    /// Marks a new highlight rather than a clearing.
	    /// </summary>
	    internal FragmentErrorHighlightedEventArgs(FragmentMassError error)
        {
			ClearingSelection = false;
			FragmentMassError = error;
        }
    }
}

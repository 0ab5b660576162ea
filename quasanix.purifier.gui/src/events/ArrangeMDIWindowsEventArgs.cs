/*
 * Carries the view kind, the source object and a ChangeZOrder flag for an MDI rearrangement, all
 * set once in the constructor.
 */
using System;

namespace quasanix.purifier.gui.Events
{
	public class ArrangeMDIWindowsEventArgs : EventArgs
	{
		public object OriginalSource { get; private set; }
		public bool ChangeZOrder { get; private set; }
		public PurifierMDIView_e ViewType { get; private set; }

		public ArrangeMDIWindowsEventArgs(PurifierMDIView_e viewType, object source, bool changeZOrder)
		{
			this.ViewType = viewType;
			this.OriginalSource  = source;
			this.ChangeZOrder = changeZOrder;
		}
	}
}

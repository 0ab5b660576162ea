using System;

namespace quasanix.purifier_api.progress
{
	/// <summary>
	/// Raised by the pump once for each newly created item, never for one reused by name.
	/// </summary>
	public class PurifierProgressItemRaisedEventArgs : EventArgs
	{
		/// <summary>
		/// Unique identifier (non-negative) assigned to the ID represented by this progress event.
		/// </summary>
		public long Id { get; private set; }

		/// <summary>
		/// Flag to identify whether the progress item displayed can be cancelled.
		/// </summary>
		public bool ShowCancel { get; private set; }

		/// <summary>
		/// Flag to identify whether all tasks in the the progress item will take the same amount of time.
		/// </summary>
		/// <remarks>Some progress items like mascot search may have different numbers of search tasks per spectral file
		/// resulting in an inaccurate estimate of time remaining for user.
		/// </remarks>
		public bool ShowTotalProgress { get; private set; }

		/// <summary>
		/// Constructor method for PurifierProgressItemRaisedEventArgs
		/// </summary>
		/// <param name="id"><see cref="Id"/></param>
		/// <param name="showCancel"><see cref="ShowCancel"/></param>
		/// <param name="showTotalProgress"><see cref="ShowTotalProgress"/></param>
		/// <remarks>This constructor is internal as this class should not be instantiated outside of <see cref="PurifierProgressPump"/>,
		/// which should handle creating this constructor and invoking the event</remarks>
		internal PurifierProgressItemRaisedEventArgs(long id, bool showCancel = true, bool showTotalProgress = false)
		{
			// Defaults show the cancel button and hide total progress.
			Id = id;
			ShowCancel = showCancel;
			ShowTotalProgress = showTotalProgress;
		}
	}
}

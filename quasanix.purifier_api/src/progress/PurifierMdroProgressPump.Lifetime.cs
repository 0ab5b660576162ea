using quasanix.purifier_api.Events;

namespace quasanix.purifier_api.progress
{
	/// <summary>
	/// What a progress job of the raw-data engine counts in: its units of work.
	/// </summary>
	public enum IncrementType
	{
		WORK = 1
	}

	/// <summary>
	/// Relays the progress reports of a raw-data engine monitor to a progress item of the pump,
	/// for as long as the object lives (use it in a using block).
	/// </summary>
	public partial class PurifierMdroProgressPump
	{
		/// <param name="progress">the pump the progress item is shown on</param>
		/// <param name="monitor">the engine monitor whose reports are relayed; none relays nothing</param>
		/// <param name="taskName">name of the progress item</param>
		/// <param name="allowCancel">whether the item offers cancel</param>
		/// <param name="noJobs">number of sub-tasks the item starts with</param>
		/// <param name="hideCancel">show the item without its cancel button</param>
		/// <param name="allowTaskFinish">let the engine's "finished" report finish the item</param>
		/// <param name="createNewTaskIds">always make a new item, rather than carry on an active item of the same name</param>
		/// <param name="cleanUpTaskIds">the item is finished elsewhere: remove the item made here when done</param>
		/// <param name="silent">relay nothing</param>
		public PurifierMdroProgressPump(PurifierProgressPump progress, mdroapi.Monitor monitor, string taskName, bool allowCancel,
			int noJobs = 1, bool hideCancel = false, bool allowTaskFinish = true, bool createNewTaskIds = false, bool cleanUpTaskIds = false, bool silent = false)
		{
			progress_ = progress ?? PurifierProgressPump.GetDefaultProgressPump();
			monitor_ = monitor;
			taskName_ = taskName;
			allowCancel_ = allowCancel;
			initialNoJobs_ = noJobs < 1 ? 1 : noJobs;
			taskCount_ = initialNoJobs_;
			hideCancel_ = hideCancel;
			allowTaskFinish_ = allowTaskFinish;
			createNewTaskIds_ = createNewTaskIds;
			cleanUpTaskIds_ = cleanUpTaskIds;
			currentSubTaskId_ = 0;
			if (silent)
				Silent = () => true;

			setProgressTaskId(taskName_, initialNoJobs_);
			if (monitor_ != null)
				monitor_.OnProgressUpdate += monitor_OnProgressUpdate;
		}

		public PurifierMdroProgressPump(PurifierProgressPump progress, mdroapi.Monitor monitor, string taskName, bool allowCancel,
			IncrementType increment, bool hideCancel = false, bool allowTaskFinish = true, bool createNewTaskIds = false, bool cleanUpTaskIds = false, bool silent = false)
			: this(progress, monitor, taskName, allowCancel, (int)increment, hideCancel, allowTaskFinish, createNewTaskIds, cleanUpTaskIds, silent)
		{
		}

		/// <summary>
		/// Stops relaying; an item made here is removed when cleanUpTaskIds was asked for.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed_)
				return;
			disposed_ = true;
			if (disposing)
			{
				if (monitor_ != null)
					monitor_.OnProgressUpdate -= monitor_OnProgressUpdate;
				if (cleanUpTaskIds_ && !bFoundExistingTask_ && progress_.IsProgressIdValid(taskId_))
					progress_.RemoveProgressItem(taskId_);
			}
		}
	}
}

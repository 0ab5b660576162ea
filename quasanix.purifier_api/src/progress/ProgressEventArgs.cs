using quasanix.purifier_api.tasks;
using System;

namespace quasanix.purifier_api.progress
{
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Required. ID returned by <see cref="PurifierProgressPump.AddProgressItem(int, string, bool, bool, bool)"/>
		/// assigned to the process that is issuing the progress events.
		/// </summary>
		public long ProgressItemId { get; private set; }

		/// <summary>
		/// Required. The id to the sub task.
		/// </summary>
		public int TaskId { get; private set; }

		/// <summary>
		/// Required. The percentage that the subtask is complete between 0 and 100.
		/// </summary>
		public short TaskPercentageComplete { get; private set; }

		/// <summary>
		/// Required. The percentage that the whole process, composed of all subtasks,
		/// is complete between 0 and 100.
		/// </summary>
		public short TotalPercentageComplete { get; private set; }

		/// <summary>
		/// Required. If this is set to true then the progress is indeterminate and
		/// the percentage task and total should be ignored.
		/// </summary>
		public bool Indeterminate { get; private set; }

		/// <summary>
		/// Optional. The message to display next to the progress bar if any.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Required. Abnormal completion status.
		/// </summary>
		public ProgressStatus Status { get; private set; }

		/// <summary>
		/// Built only inside this library, so receivers cannot create progress events of their own.
		/// </summary>
		internal ProgressEventArgs(long progressItemId, int taskId, short taskPercentageCompleted, short totalPercentageCompleted, bool indeterminate, string message, ProgressStatus status)
		{
			ProgressItemId = progressItemId;
			TaskId = taskId;
			TaskPercentageComplete = taskPercentageCompleted;
			TotalPercentageComplete = totalPercentageCompleted;
			Indeterminate = indeterminate;
			// The message is stored as its display name, not as passed.
			Message = TaskNames.GetTaskDisplayName(message);
			Status = status;
		}
	}
}

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace quasanix.purifier_api.progress
{
	/// <summary>
	/// Information about a requested progress item.
	/// </summary>
	public class PurifierProgressItem : DynamicFields, INotifyPropertyChanged, IDisposable
	{
		#region Variable declarations

		/// <summary>
		/// Unique identifier (non-negative) assigned to this progress item.
		/// </summary>
		public long Id { get; private set; }

		/// <summary>
		/// Total number of subtasks to be performed, as passed to
		/// <see cref="PurifierProgressPump.AddProgressItem(int, string, bool, bool, bool)"/>.
		/// </summary>
		public int NumberOfTasks { get; internal set; }

		/// <summary>
		/// Human readable display name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// True if cancel request has been sent.
		/// </summary>
		private bool cancelled_;

		private Dictionary<int, string> subtaskNames_;
		private ProgressStatus status_;

		/// <summary>
		/// Latest progress event info, returned as event args.
		/// </summary>
		private ProgressEventArgs args_;

		private string jobInfo_;

		private string message_;

		/// <summary>
		/// True if the progress item has been flagged as silent, in which case no progress events are raised.
		/// </summary>
		public bool Silenced
		{
			get
			{
				// Silent only when the field is present and true; a missing field means events are
				// raised.
				return IsDynamicFieldPresent(DynamicFieldNames.SILENT) && GetDynamicFieldValue<bool>(DynamicFieldNames.SILENT);
			}
		}

		/// <summary>
		/// Client event to handle progress change notifications.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		#endregion

		public long? ParentProgressItemId { get; private set; }

		/// <summary>
		/// Task reference for the subtask on which work has been completed since the
		/// last progress update call.
		/// </summary>
		internal int CurrentTaskId { get; private set; }

		/// <summary>
		/// Percentage of the full process completed.
		/// </summary>
		internal short PercentageCompleted { get; private set; }

		/// <summary>
		/// Get/set flag to signal progress item should be cancelled.
		/// </summary>
		public bool CancelRequested
		{
			get
			{
				return cancelled_;
			}
			internal set
			{
				if (cancelled_ != value)
				{
					cancelled_ = value;

					// The log entry is written only on the change to true, and only when INFO
					// logging is on for this source.
					if (CancelRequested && PurifierApiExtensionMethods.MsParserExtensionMethods.IsLogLevelSet(PurifierApiEnvironment.LoggingMonitor, ms_loggingmonitor.Level_e.INFO, ms_loggingmonitor.Source_e.DB))
					{
						ErrorCodes_e.LOG_CANCEL_REQUESTED.LogMessage(ms_loggingmonitor.Source_e.DB, Name);
					}

					RaisePropertyChanged("CancelRequested");
				}
			}
		}

		/// <summary>
		/// Free form text information about the operation being performed?
		/// </summary>
		public string JobInfo
		{
			get
			{
				return jobInfo_;
			}
			set
			{
				//Avoid raising property changed events if no change to previous value.
				if (jobInfo_ != value)
				{
					jobInfo_ = value;
					RaisePropertyChanged("JobInfo");
				}
			}
		}

		/// <summary>
		/// True if the progress item has not been cancelled, and it is in a state 
		/// where working is still expected or in progress.
		/// </summary>
		internal bool IsActive
		{
			get
			{
				// Only Default, Waiting and the two running states count as active; a cancel
				// request makes the item inactive at once.
				return !CancelRequested && (status_ == ProgressStatus.Default || status_ == ProgressStatus.RunningNoCancel || status_ == ProgressStatus.Waiting || status_ == ProgressStatus.RunningHideCancel);
			}
		}

		private Dictionary<int, short> subtaskPercentageCompleted_ = new Dictionary<int, short>();

		/// <summary>
		/// Constructor method to create an instance of PurifierProgressItem
		/// </summary>
		/// <param name="id">Unique identifier assigned to this progress item</param>
		/// <param name="noTasks"><see cref="NumberOfTasks"/></param>
		/// <param name="name"><see cref="Name"/></param>
		internal PurifierProgressItem(long id, int noTasks, string name)
		{
			Id = id;
			NumberOfTasks = noTasks;
			Name = name;
			// Subtasks are numbered from 1.
			CurrentTaskId = 1;
			status_ = ProgressStatus.Waiting;
		}

		/// <summary>
		/// Make the progress item the parent of a child process
		/// </summary>
		/// <param name="child">The item to add as a child</param>
		/// <remarks>Possibly bad design, would be better to have separate classes to avoid setting when not needed
		/// the variable is passed through a dll barrier and needs to be an object, but need not be public.</remarks>
		internal void AddChildProgressItem(PurifierProgressItem child)
		{
			if (child != null)
					child.ParentProgressItemId = this.Id;
		}

		/// <summary>
		/// Updates the progress of the progress item and raises the progress event.
		/// </summary>
		/// <param name="task">The task id to the sub task.</param>
		/// <param name="taskCompleted">The percentage that the subtask is complete between 0 and 100.
		/// Where this is less than 0 or greater than 100 then will be set to 0.</param>
		/// <param name="totalCompleted">The percentage that the whole process, composed of all subtasks,
		/// is complete between 0 and 100. Where this is less than 0 or greater than 100 then is set to 0.
		/// Any other values are set as passed.</param>
		/// <param name="indeterminate">Specifies whether the progress is indeterminate. This should be set to 
		/// true (and the task and total values ignored) when the progress will be updated but the percentage
		/// complete is unknown.</param>
		/// <param name="message">The message to display next to the progress bar if any.</param>
		/// <param name="status">Abnormal completion status.</param>
		internal void UpdateProgress(int task, short taskCompleted, short totalCompleted, bool indeterminate, string message, ProgressStatus status)
		{
			bool sendUpdate = false;
			//Don't raise the changed event unless there was a change.
			if (CurrentTaskId != task)
			{
				CurrentTaskId = task;
				sendUpdate = true;
			}

			if (status_ != status)
			{
				status_ = status;
				sendUpdate = true;
			}

			// A pending cancel request turns any status except Cancelled, Finished or Error into
			// Cancelled.
			if (CancelRequested && status_ != ProgressStatus.Cancelled && status_ != ProgressStatus.Finished && status_ != ProgressStatus.Error)
			{
				status_ = ProgressStatus.Cancelled;
				sendUpdate = true;
			}

			// A Cancelled status from the caller also sets the cancel request, so the two stay in
			// step.
			if (!CancelRequested && status_ == ProgressStatus.Cancelled)
			{
				CancelRequested = true;
				sendUpdate = true;
			}

			if (message_ != message)
			{
				message_ = message;
				sendUpdate = true;
			}

			// Clamping and storing percentages only happen while someone listens; without handlers
			// only task, status and message are kept.
			if (ProgressChanged != null)
			{
				// Task ids below 1 are reported as 1; ids above the count raise NumberOfTasks to
				// that id.
				if (task < 1)
				{
					task = 1;
				}
				else if (task > NumberOfTasks)
				{
					//Increase total number of tasks if subtask goes out of scope.
					this.NumberOfTasks = task;
					sendUpdate = true;
				}

				// Out-of-range percentages become 0, not the nearest bound; 150 is reported as 0.
				if (taskCompleted > 100 || taskCompleted < 0)
				{
					taskCompleted = 0;
					sendUpdate = true;
				}

				if (totalCompleted > 100 || totalCompleted < 0)
				{
					totalCompleted = 0;
					sendUpdate = true;
				}

				if (PercentageCompleted != totalCompleted)
				{
					PercentageCompleted = totalCompleted;
					sendUpdate = true;
				}

				// A subtask with no recorded percentage gives null, which differs from any value,
				// so its first update always raises the event.
				if (GetSubtaskPercentageCompleted(task) != taskCompleted)
				{
					subtaskPercentageCompleted_[task] = taskCompleted;
					sendUpdate = true;
				}

				// The event is raised only when something changed, so repeated identical updates
				// are dropped.
				if (sendUpdate && !Silenced)
				{
					ProgressEventArgs newArgs = new ProgressEventArgs(Id, task, taskCompleted, totalCompleted, indeterminate, message, status_);
					args_ = newArgs;
					ProgressChanged(this, newArgs);
				}
			}
		}

		/// <summary>
		/// Update the progress with an indeterminate tast completion bar 
		/// </summary>
		/// <param name="message">Task description</param>
		/// <param name="status">Completion status, ie complete/incompete etc.</param>
		internal void UpdateProgressIndeterminate(string message, ProgressStatus status, short taskPercentageCompleted = -1)
		{
			// The status is stored even when no event is raised.
			status_ = status;
			if (ProgressChanged != null && !Silenced)
			{
				// With no earlier event the percentages start at -1, which stays in the event
				// unless a task percentage of 0 or more is passed.
				if (args_ == null)
					args_ = new ProgressEventArgs(Id, 1, -1, -1, false, "", status);

				ProgressEventArgs newArgs = new ProgressEventArgs(Id, args_.TaskId, taskPercentageCompleted > -1 ? taskPercentageCompleted : args_.TaskPercentageComplete, args_.TotalPercentageComplete, true, message, status);
				args_ = newArgs;
				ProgressChanged(this, newArgs);
			}
		}

		/// <summary>
		/// Add a progress message which retains the current progress bar state.
		/// </summary>
		/// <param name="message"></param>
		internal void AddProgressMessage(string message)
		{
			if (ProgressChanged != null && !Silenced)
			{
				if (args_ == null)
					args_ = new ProgressEventArgs(Id, 1, 0, 0, false, "", ProgressStatus.Running);

				ProgressEventArgs newArgs = new ProgressEventArgs(Id, args_.TaskId, args_.TaskPercentageComplete,
					args_.TotalPercentageComplete, args_.Indeterminate, message, args_.Status);
				args_ = newArgs;
				ProgressChanged(this, newArgs);
			}
		}

		/// <summary>
		/// Set the name of a sub task.
		/// </summary>
		/// <param name="subtask">The properties id of the sub task.</param>
		/// <param name="name">The new name of the sub task.</param>
		internal void SetSubtaskName(int subtask, string name)
		{
			if (subtaskNames_ == null)
				subtaskNames_ = new Dictionary<int, string>();

			subtaskNames_[subtask] = name;
		}

		/// <summary>
		/// Gets the name of a subtask.
		/// </summary>
		/// <param name="subtask">The progress items id of the sub task.</param>
		/// <returns>If the subtask name is in the progress item then this is returned otherwise
		/// "{PROGRESSITEM_NAME} {SUBTASK_INDEX}/{PROGRESSITEM_NUMTASKS}</returns>
		internal string GetSubtaskName(int subtask)
		{
			if (subtaskNames_ != null && subtaskNames_.ContainsKey(subtask))
				return subtaskNames_[subtask];

			// Without a set name, subtask 2 of 5 in item "Search" gives "Search 2/5".
			return Name + " " + subtask + "/" + NumberOfTasks;
		}

		/// <summary>
		/// Gets the percentage completed of a subtask.
		/// </summary>
		/// <param name="subtask">The progress items id of the sub task.</param>
		/// <returns>The recorded percentage completed of the subtask, or null if none has been recorded.</returns>
		internal short? GetSubtaskPercentageCompleted(int subtask)
		{
			if (subtaskPercentageCompleted_ != null && subtaskPercentageCompleted_.ContainsKey(subtask))
				return subtaskPercentageCompleted_[subtask];

			return null;
		}

		/// <summary>
		/// Complete the task.
		/// </summary>
		internal void CompleteTask()
		{
			// Only a running or default item is finished, so completing twice, or after cancel or
			// error, does nothing.
			if (status_ == ProgressStatus.Default || status_ == ProgressStatus.RunningNoCancel || status_ == ProgressStatus.RunningHideCancel)
			{
				PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.DB, (int)ErrorCodes_e.DB3_COMPLETING_PROGRESS_ITEM, ErrorCodes_e.DB3_COMPLETING_PROGRESS_ITEM.GetErrorString(Id));
				status_ = ProgressStatus.Finished;

				if (ProgressChanged != null)
				{
					// Completion always reports the last task at 100 percent.
					ProgressEventArgs newArgs = new ProgressEventArgs(Id, NumberOfTasks, 100, 100, false, "", status_);
					args_ = newArgs;
					ProgressChanged(this, newArgs);
				}
			}
		}

		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string p)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(p));
			}
		}

		/// <summary>
		/// PurifierProgressItem uses a PropertyChanged listener, which is a public member variable
		/// so the invocation list is specifically removed with each call to Dispose,
		/// events handlers are added to the lists in PurifierProgressPump or by users so need 
		/// to be explicitly unhooked.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			//Remove the event handlers.
			if (disposing)
			{
				if (PropertyChanged != null)
				{
					// Every handler is removed, so item events raise nothing after Dispose.
					foreach (var handler in PropertyChanged.GetInvocationList())
					{
						PropertyChanged -= (PropertyChangedEventHandler)handler;
					}
				}

				if (ProgressChanged != null)
				{
					foreach (var handler in ProgressChanged.GetInvocationList())
					{
						ProgressChanged -= (ProgressChangedEventHandler)handler;
					}
				}
			}
		}
		#endregion
	}
}

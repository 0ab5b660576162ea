using quasanix.purifier_api.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.tasks;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api.progress
{
	/// <summary>
	/// Class to manage a number of sequential progress items consisting
	/// of sub tasks. An instance of this class, either created by the user
	/// or using the default instance available statically, must be proivded
	/// to a class that implements IPurifierProgress. These classes can inform 
	/// this class to add a progress item or call it to update the progress
	/// or cancel a progress item. GUIs can monitor it by hooking to the 
	/// events of pump or of each progress item.
	/// </summary>
	public class PurifierProgressPump
	{
		private static PurifierProgressPump defaultProgressPump_;

		/// <summary>
		/// Pseudoconstant used for giant some functions in <see cref="IPurifierProgress"/>
		/// when no progress item is required.
		/// </summary>
		public const int NO_PROGRESS_ID = -1;

		/// <summary>
		/// A long value assigned to the progress id that gets incremented each time
		/// a new progress item is added. It wraps around when long.MaxValue is reached.
		/// </summary>
		private long index_;

		/// <summary>
		/// A collection of the current progress items.
		/// </summary>
		private Dictionary<long, PurifierProgressItem> mProgressItems_;

		/// <summary>
		/// A collection of the locks required for access to a progress object in the mProgressItems dictionary.
		/// </summary>
		private Dictionary<long, object> mProgressItemLocks_;

		/// <summary>
		/// A lock for index which is used when a new unique id needs to be determined. This is because two 
		/// progress items with the same id would obviously cause problems, and seeing as there may be 
		/// asynchronous requests form different threads this lock is required for generating the unique ID.
		/// </summary>
		private object indexLock_;

		private CancellationTokenSource taskCancellationSource_;
		public CancellationTokenSource CancellationSource
		{
			get
			{
				// Created on first use and kept, so every token handed out comes from the same
				// source.
				if (taskCancellationSource_ == null)
					taskCancellationSource_ = new CancellationTokenSource();
				return taskCancellationSource_;
			}
		}

		public CancellationToken CancellationToken
		{
			get
			{
				return CancellationSource.Token;
			}
		}

		/// <summary>
		/// Event clients should implement to handle a new progress item being raised/created.
		/// </summary>
		public event ProgressItemRaisedEventHandler ProgressItemRaised;

		public PurifierProgressPump()
		{
			// Ids start at long.MinValue, so the first items have negative ids.
			index_ = long.MinValue;
			indexLock_ = new Object();
			mProgressItems_ = new Dictionary<long, PurifierProgressItem>();
			mProgressItemLocks_ = new Dictionary<long, object>();
		}

		public CancellationTokenSource CreateLinkedCancellationTokenSource(CancellationToken secondaryToken)
		{
			return CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, secondaryToken);
		}

		/// <summary>
		/// Every scenario used in the pump generally assumes locks are in place to 
		/// prevent errors from dicions being modifies. This method gets all the 
		/// Ids of the progress tasks that are active to help with autoranging the active pipelines.
		/// </summary>
		/// <returns></returns>
		internal List<long> GetActiveProgressItemIds()
		{
			// Shares the lock used when items are added, so the key list is not changed during the
			// query.
			lock (indexLock_)
			{
				if (mProgressItems_ != null)
					return mProgressItems_.Keys.Where(k => mProgressItems_[k].IsActive).ToList();
			}

			return new List<long>();
		}

		/// <summary>
		/// Get the parent id to a child progress item
		/// </summary>
		/// <param name="id">THe child to find</param>
		/// <returns>the parent, or null if id does not have one</returns>
		public long? GetParentProgressItemId(long id)
		{
			long? progress = null;
			if (IsProgressIdValid(id))
			{
				lock (mProgressItemLocks_[id])
				{
					progress = mProgressItems_[id].ParentProgressItemId;
				}
			}
			else return null;

			return progress;
		}

		/// <summary>
		/// Check is there is a parent progress item, if so it should not be
		/// visible on the GUI.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool? HasParentProgressItem(long id)
		{
			long? progress = null;
			if (IsProgressIdValid(id))
			{
				lock (mProgressItemLocks_[id])
				{
					progress = mProgressItems_[id].ParentProgressItemId;
				}
			}
			else return null;

			return progress != null;
		}

		/// <summary>
		/// Set the parent id of a child progress item
		/// </summary>
		/// <param name="childId"></param>
		/// <param name="parentId"></param>
		public bool SetProgressItemParentId(long childId, long parentId)
		{
			if (IsProgressIdValid(childId) && IsProgressIdValid(parentId))
			{
				// Child lock is taken before parent lock; callers that lock the same pair the
				// other way round can deadlock.
				lock (mProgressItemLocks_[childId])
				{
					lock (mProgressItemLocks_[parentId])
					{
						mProgressItems_[parentId].AddChildProgressItem(mProgressItems_[childId]);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Set free form info
		/// </summary>
		/// <param name="id"></param>
		/// <param name="jobInfo"></param>
		/// <returns></returns>
		public bool SetJobInfo(long id, string jobInfo)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].JobInfo = jobInfo;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Request for a new progress lifetime to be added. This assigns a new unqiue identifier, stores
		/// the active progress item in a private dictionary held by the class and raises a corresponding event
		/// handled by the GUI by which the progress item can be monitored.
		/// </summary>
		/// <param name="noTasks">The number of sub tasks that comprise the whole process.</param>
		/// <param name="name">The human readable name for the progress task</param>
		/// <param name="showCancel">Whether to show the cancel button</param>
		/// <param name="useExistingIfAvailable">Return an active progress item with the same name if one exists.</param>
		/// <returns>An unique identifier to the progress task that can be used
		/// to update progress.</returns>
		public long AddProgressItem(int noTasks, string name, bool showCancel = true, bool showTotalProgress = false, bool useExistingIfAvailable = true)
		{
			PurifierProgressItem progress = null;

			lock (indexLock_)
			{
				//Create the collections on first use.
				if (mProgressItems_ == null)
				{
					mProgressItems_ = new Dictionary<long, PurifierProgressItem>();
					mProgressItemLocks_ = new Dictionary<long, object>();
				}

				if (useExistingIfAvailable)
				{
					// With reuse on, an active item of the same name is returned instead of a new
					// one, and its subtask count only ever grows to noTasks.
					List<long> currentProgressIds = mProgressItems_.Keys.Where(k => mProgressItems_[k].IsActive).ToList();

					if (currentProgressIds.Count > 0)
					{
						foreach (long currentProgressId in currentProgressIds)
						{
							if (mProgressItems_.ContainsKey(currentProgressId) && mProgressItems_[currentProgressId].Name == name)
							{
								PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LOW, ms_loggingmonitor.Source_e.DB, 0, "addProgressItem: Found existing progressitem " + GetProgressItemName(currentProgressId) + " id " + currentProgressId);

								if (GetProgressItemNumberOfSubTasks(currentProgressId) < noTasks)
									SetProgressItemNumberOfSubTasks(currentProgressId, noTasks);

								return currentProgressId;
							}
						}
					}
				}

				// index_ is read and advanced under indexLock_ so two concurrent callers never get
				// the same id.
				progress = new PurifierProgressItem(index_, noTasks, name);

				mProgressItems_.Add(index_, progress);
				mProgressItemLocks_.Add(index_, new Object());

				//Wrap around index if long.MaxValue reached.
				if (index_ == long.MaxValue)
					index_ = long.MinValue;
				else
					index_++;

				//-1 reserved for NO_PROGRESS_ID so skip this.
				if (index_ == PurifierProgressPump.NO_PROGRESS_ID)
					index_++;
			}

			if (PurifierApiExtensionMethods.MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.DB))
				PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.DB, (int)ErrorCodes_e.DB3_NEW_PROGRESS_ITEM_RAISED, ErrorCodes_e.DB3_NEW_PROGRESS_ITEM_RAISED.GetErrorString(name));

			//Invoke event in GUI to monitor the progress, need to do outwith lock so don't risk thread locks.
			if (ProgressItemRaised != null)
				ProgressItemRaised(this, new PurifierProgressItemRaisedEventArgs(progress.Id, showCancel, showTotalProgress));

			return progress.Id;
		}

		public bool IsProgressIdValid(long id)
		{
			return mProgressItems_.ContainsKey(id);
		}

		public bool IsProgressIdActive(long id)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					return mProgressItems_[id].IsActive;
				}
			}
			else
				return false;
		}

		public bool? IsCancelRequested(long id)
		{
			if (mProgressItemLocks_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					return mProgressItems_[id].CancelRequested;
				}
			}
			else
				return null;
		}

		/// <summary>
		/// Assign an event handler for the progress of a task.
		/// </summary>
		/// <param name="id">The unique id of the task.</param>
		/// <param name="handler">The event handler.</param>
		/// <exception cref="IndexOutOfRangeException">Where the task id is not 
		/// recognised.</exception>
		public void AddProgressChangedEventHandlerToTask(long id, ProgressChangedEventHandler handler)
		{
			//Throw if id is not known.
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].ProgressChanged += handler;
				}
			}
			else
				throw new IndexOutOfRangeException(String.Format(PurifierRes.UNRECOGNISED_PROGRESS_ITEM, id));
		}

		/// <summary>
		/// Updates the progress of a requested progress task by invoking the progress 
		/// handler of that task.
		/// </summary>
		/// <param name="id">Unique identifier of the progress task to update.</param>
		/// <param name="task">The task id to the sub task.</param>
		/// <param name="taskCompleted">The percentage that the subtask is complete between 0 and 100</param>
		/// <param name="totalCompleted">The percentage that the whole process, composed of all subtasks,
		/// is complete between 0 and 100</param>
		/// <param name="indeterminate">Specifies whether the progress is indeterminate. This should be set to 
		/// true (and the task and total values ignored) when the progress will be updated but the percentage
		/// complete is unknown.</param>
		/// <param name="message">The message to display next to the progress bar if any.</param>
		/// <param name="status">Abnormal completion status</param>
		/// <returns>False if the progress task is not recognised.</returns>
		public bool UpdateProgress(long id, int task, short taskCompleted, short totalCompleted)
		{
			return UpdateProgress(id, task, taskCompleted, totalCompleted, false, string.Empty, ProgressStatus.Running);
		}

		public bool UpdateProgress(long id, int task, short taskCompleted, short totalCompleted, bool indeterminate, string message, ProgressStatus status)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].UpdateProgress(task, taskCompleted, totalCompleted, indeterminate, message, status);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Update the progress with an indeterminate task completion bar
		/// </summary>
		/// <param name="id">The id to the progress item</param>
		/// <param name="message">The task description</param>
		/// <param name="status">The completion status of the task, ie complete/not complete etc.</param>
		/// <returns></returns>
		public bool UpdateProgressIndeterminate(long id, string message, ProgressStatus status, short taskPercentageCompleted = -1)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].UpdateProgressIndeterminate(message, status, taskPercentageCompleted);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Update progress message which retains the current progress bar state by dispatching the progress message event.
		/// </summary>
		/// <param name="id">The id of the progress item</param>
		/// <param name="message"></param>
		/// <returns></returns>
		public bool AddProgressMessage(long id, string message)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].AddProgressMessage(message);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the name of a progress item.
		/// </summary>
		/// <param name="id">The unique id of a progress item to query.</param>
		/// <returns>The name of the progress item.</returns>
		public string GetProgressItemName(long id)
		{
			//Throw if id is not known.
			if (mProgressItems_.ContainsKey(id))
			{
				return mProgressItems_[id].Name;
			}
			else
			{
				throw new IndexOutOfRangeException(String.Format(PurifierRes.UNRECOGNISED_PROGRESS_ITEM, id));
			}
		}

		public bool TryGetProgressItemName(long id, out string name)
		{
			name = string.Empty;
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					PurifierProgressItem progress = mProgressItems_[id];
					name = progress.Name;

					return true;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// Gets the name of a progress item correctly formatted for displaying
		/// </summary>
		/// <param name="id">The unique id of a progress item to query.</param>
		/// <returns>The name of the progress item.</returns>
		public string GetProgressItemDisplayName(long id)
		{
			return TaskNames.GetTaskDisplayName(GetProgressItemName(id));
		}

		/// <summary>
		/// Gets the name of a sub task of a progress item.
		/// </summary>
		/// <param name="id">The unique id of a progress item to query.</param>
		/// <param name="taskid">The unique id of the sub task.</param>
		/// <returns>The name of the sub task.</returns>
		public string GetProgressItemTaskName(long id, int taskid)
		{
			//Throw if id is not known.
			if (mProgressItems_.ContainsKey(id))
			{
				return mProgressItems_[id].GetSubtaskName(taskid);
			}
			else
			{
				throw new IndexOutOfRangeException(String.Format(PurifierRes.UNRECOGNISED_PROGRESS_ITEM, id));
			}
		}

		public bool TryGetProgressItemCurrentSubTask(long id, out int subtaskid)
		{
			subtaskid = 0;
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					PurifierProgressItem progress = mProgressItems_[id];
					subtaskid = progress.CurrentTaskId;

					return true;
				}
			}
			else
				return false;
		}

		public int GetProgressItemNumberOfSubTasks(long id)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					return mProgressItems_[id].NumberOfTasks;
				}
			}
			else
			{
				throw new IndexOutOfRangeException(String.Format(PurifierRes.UNRECOGNISED_PROGRESS_ITEM, id));
			}
		}

		public bool SetProgressItemNumberOfSubTasks(long id, int noSubTasks)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].NumberOfTasks = noSubTasks;
					return true;
				}
			}
			else
			{
				return false;
			}
		}

		public bool TryGetProgressItemPercentageCompleted(long id, out short percentageCompleted)
		{
			percentageCompleted = 0;
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					PurifierProgressItem progress = mProgressItems_[id];
					percentageCompleted = progress.PercentageCompleted;

					return true;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// Gets the percentage completion of the progress task
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public short? GetProgressItemPercentageCompleted(long id)
		{
			try
			{
				// Any exception, including one from a concurrent removal, gives null instead of
				// being thrown.
				if (IsProgressIdValid(id))
					lock (mProgressItemLocks_[id])
					{
						return mProgressItems_[id].PercentageCompleted;
					}
			}
			catch (Exception) { }

			return null;
		}

		/// <summary>
		/// Gets the name of a sub task of a progress item and
		/// converts it into the correct format for displaying.
		/// </summary>
		/// <param name="id">The unique id of a progress item to query.</param>
		/// <param name="taskid">The unique id of the sub task.</param>
		/// <returns>The name of the sub task.</returns>
		public string GetProgressItemTaskDisplayName(long id, int taskid)
		{
			return TaskNames.GetTaskDisplayName(GetProgressItemTaskName(id, taskid));
		}

		/// <summary>
		/// Set the name of a sub task for a given progress item.
		/// </summary>
		/// <param name="id">The unique id of a progress item to query.</param>
		/// <param name="taskid">The unique id of the sub task.</param>
		/// <param name="name">The new name of the sub task.</param>
		/// <returns>False if the progress id is not recognised.</returns>
		public bool SetProgressItemTaskName(long id, int taskid, string name)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				mProgressItems_[id].SetSubtaskName(taskid, name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes an existing requested progress task, preventing further progress
		/// updates.
		/// </summary>
		/// <param name="id"></param>
		public void RemoveProgressItem(long id)
		{
			PurifierProgressItem progress;
			object itemLock;
			// Both entries are taken out under indexLock_, which guards every change to the
			// dictionaries; it is released before the item's own lock is taken.
			lock (indexLock_)
			{
				if (!mProgressItems_.TryGetValue(id, out progress) || !mProgressItemLocks_.TryGetValue(id, out itemLock))
					return;
				mProgressItems_.Remove(id);
				mProgressItemLocks_.Remove(id);
			}
			lock (itemLock)
			{
				//Dereference event handlers assigned to this item.
				progress.Dispose();

				PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LOW, ms_loggingmonitor.Source_e.DB, (int)ErrorCodes_e.DB2_REMOVED_PROGRESS_ITEM, ErrorCodes_e.DB2_REMOVED_PROGRESS_ITEM.GetErrorString(id));
			}
		}

		/// <summary>
		/// Set flag to request cancel of long progress task.
		/// </summary>
		/// <param name="id">The unique if of the progress task to cancel.</param>
		/// <returns>False if the task id is not recognised.</returns>
		public bool SendCancelRequest(long id)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].CancelRequested = true;
				}

				return true;
			}

			return false;
		}

		public void CancelAllActiveProgressTasks()
		{
			foreach (long id in GetActiveProgressItemIds())
			{
				// Cancellation goes through a wrapper per id rather than setting the flag here
				// directly.
				PurifierProgressWrapper progress = new PurifierProgressWrapper(id);
				progress.RequestCancellation();
				progress.Dispose();
			}
		}

		/// <summary>
		/// Determine if a progress task has been cancelled.
		/// </summary>
		/// <param name="id">The unique id of the task.</param>
		/// <returns>True if a cancel request has been issued for the task, false if not or
		/// if the task id is not recognised.</returns>
		public bool WasCancelRequested(long id)
		{
			return (mProgressItems_.ContainsKey(id) && mProgressItems_[id].CancelRequested);
		}

		/// <summary>
		/// Complete the progress task.
		/// </summary>
		/// <param name="id">Unique id of the progress task to complete.</param>
		/// <returns>True if the progress task was able to be completed, false otherwise.</returns>
		public bool CompleteTask(long id)
		{
			try
			{
				if (mProgressItems_.ContainsKey(id))
				{
					//Need to lock this in case the above (false) case happened after you go into the if statement.
					lock (mProgressItemLocks_[id])
					{
						//Making the CompleteTask call that calls the PropertyChanged and ProgressChanged events 
						//inside the lock isn't ideal, but we need it to stay locked to avoid the item having been
						//removed from the mProgressItems dictionary.
						if (mProgressItems_.ContainsKey(id))
							mProgressItems_[id].CompleteTask();
					}
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false; //If the mProgressItems dictionary doesn't contain the id
		}

		/// <summary>
		/// Assign a property changed event handler which might want to be used in GUIs.
		/// </summary>
		/// <param name="id">The items id</param>
		/// <param name="handler">The event handler that should be assigned.</param>
		public void PropertyChanged(long id, System.ComponentModel.PropertyChangedEventHandler handler)
		{
			if (mProgressItems_.ContainsKey(id))
				mProgressItems_[id].PropertyChanged += handler;
		}

		/// <summary>
		/// *EXPERIMENTAL* Assign a value to a dynamic dynamic field name
		/// </summary>
		/// <param name="id">The progress id</param>
		/// <param name="fieldName">The field name, must be unique to the copy number for the progress id</param>
		/// <param name="fieldValue">The field value</param>
		/// <returns>True if successfull</returns>
		public bool SetProgressItemDynamicField(long id, string fieldName, string fieldValue)
		{
			return this.SetProgressItemDynamicField<string>(id, fieldName, fieldValue);
		}

		/// <summary>
		/// *EXPERIMENTAL* Assign a value to a dynamic dynamic field name
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="id">The progress id</param>
		/// <param name="fieldName">The field name, must be unique to the copy number for the progress id</param>
		/// <param name="fieldValue">The field value</param>
		/// <returns>True if successfull</returns>
		public bool SetProgressItemDynamicField<T>(long id, string fieldName, T fieldValue)
		{
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					mProgressItems_[id].SetDynamicFieldValue<T>(fieldName, fieldValue);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// *EXPERIMENTAL* Get string value for a defined dynamic field name.
		/// </summary>
		/// <param name="id">The progress item id (NB unqiue accross the instance)</param>
		/// <param name="fieldName">The specified ID</param>
		/// <returns></returns>
		public string GetProgressItemDynamicFieldValue(long id, string fieldName)
		{
			//Throw if id is not known.
			if (mProgressItems_.ContainsKey(id))
			{
				lock (mProgressItemLocks_[id])
				{
					return mProgressItems_[id].GetDynamicFieldValue<string>(fieldName);
				}
			}
			throw new IndexOutOfRangeException(String.Format(PurifierRes.UNRECOGNISED_PROGRESS_ITEM, id));
		}

		/// <summary>
		/// Gets the default progress pump instance from the assembly.
		/// </summary>
		/// <returns>The default ProgressPump instance that exists if none is requested</returns>
		public static PurifierProgressPump GetDefaultProgressPump()
		{
			// Created lazily without a lock, so first calls from two threads at once may each see
			// a different instance.
			if (defaultProgressPump_ == null)
				defaultProgressPump_ = new PurifierProgressPump();

			return defaultProgressPump_;
		}
	}

	public partial class PurifierMdroProgressPump : IDisposable
	{
		private PurifierProgressPump progress_;
		private long taskId_;
		private bool bFoundExistingTask_;

		private mdroapi.Monitor monitor_;

		private bool allowCancel_;

		public long TaskId
		{
			get
			{
				return taskId_;
			}
		}

		/// <summary>
		/// Variable to determine whether to silence execute process/search any progress.
		/// </summary>
		/// <returns></returns>
		public Events.SilenceMDROProgressHandler Silent { get; set; }

		private string currentSubTaskName_;
		private int currentSubTaskId_;
		private int taskCount_;
		private bool allowTaskFinish_;
		private bool hideCancel_;
		private bool cleanUpTaskIds_;

		private bool disposed_;

		private string taskName_;
		private int initialNoJobs_;
		private bool createNewTaskIds_;

		private void setProgressTaskId(string taskName, int iNoTasks)
		{
			bFoundExistingTask_ = false;

			if (!createNewTaskIds_)
			{
				// Reuses an active item with the same name and carries on from its current subtask
				// and task count instead of starting at subtask 1.
				foreach (long currentProgressId in progress_.GetActiveProgressItemIds())
				{
					if (progress_.GetProgressItemName(currentProgressId).Equals(taskName) && progress_.TryGetProgressItemCurrentSubTask(currentProgressId, out currentSubTaskId_))
					{
						taskId_ = currentProgressId;
						taskCount_ = progress_.GetProgressItemNumberOfSubTasks(taskId_);
						bFoundExistingTask_ = true;
						break;
					}
				}
			}

			if (!bFoundExistingTask_)
				taskId_ = progress_.AddProgressItem(iNoTasks, taskName, true, false, !createNewTaskIds_);
		}

		/// <summary>
		/// Callback function to relay progress reporting from the MDRO API to the standard
		/// progress reporting mechanism used by purifier within the process itself.
		/// </summary>
		/// <param name="sPercentComplete">Percentage complete</param>
		/// <param name="bFinished">True if this is the last message being passed</param>
		/// <param name="sMessage">A status message; each new message starts a new subtask.</param>
		/// <param name="lContextId">The MDRO job id.</param>
		private void monitor_OnProgressUpdate(short sPercentComplete, bool bFinished, string sMessage, int lContextId)
		{
			// Silence and disposal are checked first so that a late callback never recreates a
			// progress item.
			if (Silent != null && Silent())
				return;

			if (disposed_)
				return;

			// The item may have been removed since the last callback, so a new or matching active
			// item is found before relaying.
			if (!progress_.IsProgressIdValid(TaskId))
				setProgressTaskId(taskName_, initialNoJobs_);

			//When task ids are cleaned up elsewhere, don't mark a progress item created here as finished.
			if (cleanUpTaskIds_ && !bFoundExistingTask_ && bFinished && allowTaskFinish_)
				bFinished = false;

			try
			{
				//Subtasks can have multiple messages, only create a new subtask in the purifier pump
				//once the sub task has changed.
				if (currentSubTaskName_ == null || !currentSubTaskName_.Equals(sMessage))
				{
					currentSubTaskId_++;
					currentSubTaskName_ = sMessage;

					progress_.SetProgressItemTaskName(taskId_, currentSubTaskId_, currentSubTaskName_);

					if (currentSubTaskId_ > taskCount_)
					{
						taskCount_ = currentSubTaskId_;
					}
				}

				// A negative percentage cannot be placed on the bar, so the update is relayed as
				// indeterminate and keeps the last known percentages.
				if (sPercentComplete < 0)
				{
					//Negative percentage complete likely refers to search progress where results are being received
					//rather than a specific search subtask being compelte.
					progress_.UpdateProgressIndeterminate(taskId_, sMessage, (bFinished && !bFoundExistingTask_ && allowTaskFinish_) ? ProgressStatus.Finished : (allowCancel_ ? ProgressStatus.Default : ProgressStatus.RunningNoCancel));
				}
				else
				{
					//Share of the total progress for each subtask
					double subtaskShare = 100.0 / taskCount_;

					//Work out the total progress which is an increment of an increment plus the increment of the subtask
					double partialProgressValue = ((currentSubTaskId_ - 1) * subtaskShare) + ((subtaskShare / 100) * sPercentComplete);

					// Each subtask gets an equal share of 100 percent; with 4 subtasks and subtask
					// 3 at 50 percent the total is 2 * 25 + 0.25 * 50 = 62.5, cast down to 62.
					progress_.UpdateProgress(taskId_, currentSubTaskId_, sPercentComplete, (short)partialProgressValue, false, sMessage, (bFinished && !bFoundExistingTask_ && allowTaskFinish_) ? ProgressStatus.Finished : (allowCancel_ ? ProgressStatus.Default : hideCancel_ ? ProgressStatus.RunningHideCancel : ProgressStatus.RunningNoCancel));
				}
			}
			catch (IndexOutOfRangeException) { }
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}

	/// <summary>
	/// Used to link the progress item managed in PurifierProgressPump to a 
	/// task, identified by task id and a progress item, identified by progress id.
	/// This single object can then be passed back to the consumer to allow them to
	/// manage the progress item at a subtask level.
	/// </summary>
	public class PurifierProgressIdHolder
	{
		/// <summary>
		/// Id for a progress item - defined in <see cref="PurifierProgressPump"/>
		/// </summary>
		public long ProgressId { get; private set; }

		/// <summary>
		/// Defines the subtask out of the overall number of tasks
		/// that a particular target process is.
		/// </summary>
		public int TaskId { get; private set; }

		/// <summary>
		/// Simple constructor
		/// </summary>
		/// <param name="progressId">See <see cref="ProgressId"/></param>
		/// <param name="taskId">See <see cref="TaskId"/></param>
		public PurifierProgressIdHolder(long progressId, int taskId)
		{
			ProgressId = progressId;
			TaskId = taskId;
		}
	}
}

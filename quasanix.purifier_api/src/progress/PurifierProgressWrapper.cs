using System;
using quasanix.purifier_api.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.progress
{
    /// <summary>
    /// Owns one progress item on a pump and forwards updates to it; most calls swallow
    /// IndexOutOfRangeException, so updating an item that has already been removed is silently
    /// ignored.
    /// </summary>
    public class PurifierProgressWrapper : IDisposable
    {
        private PurifierProgressPump pump_;

        private bool disposed_;
        private bool disposeOfTask_;

        /// <summary>
        /// The id of the progress item used to track this task.
        /// </summary>
        public long ProgressID { get; private set; }

        /// <summary>
        /// Use the progress pump provided wen the wrapper is created or the default pump.
        /// </summary>
        public PurifierProgressPump Pump
        {
            get
            {
                // A null pump is resolved on every access rather than cached, so wrappers built
                // without a pump always follow whatever the default pump currently is.
                if (pump_ != null)
                {
                    return pump_;
                }
                return PurifierProgressPump.GetDefaultProgressPump();
            }
        }

        /// <summary>
        /// Message used if a task is cancelled.
        /// </summary>
        protected string CancelledMessage { get; set; }

        /// <summary>
        /// Constructor - creates a progress item which will be deactivated in
        /// Dispose.
        /// </summary>
        /// <param name="noTasks">the number of subtasks</param>
        /// <param name="name">the name of the progress item</param>
        /// <param name="showCancel">whether the cancel button should be available</param>
        /// <param name="showTotalProgress">whether total progress should be shown in addition to subtask progress</param>
        /// <param name="pump">progress pump to be used if not the default</param>
        /// <param name="useExistingIfAvailable">
        ///  Use existing progress item.  Set to true to tie a secondary task to
        ///  an already running progress item views keeping track of all tasks. i.e.
        ///  this allows the user to open a new window to view progress on an existing
        ///  task.
        /// </param>
        public PurifierProgressWrapper(int noTasks, string name, bool showCancel = true,
                                       bool showTotalProgress = false, PurifierProgressPump pump = null,
                                       bool useExistingIfAvailable = false)
        {
            pump_ = pump;

            // Pump must be reachable here, so pump_ is assigned first; with a null pump the item
            // is created on the default pump.
            ProgressID = Pump.AddProgressItem(noTasks, name, showCancel, showTotalProgress, useExistingIfAvailable);

            // Only a wrapper that created its item completes and removes it in Dispose.
            disposeOfTask_ = true;
        }

        /// <summary>
        /// Constructor that doesn't create a new progress item by
        /// tied to an exiting task.  Useful if you want to
        /// display the progress on more than on view or allow
        /// the user to open a second measured progress view.
        /// </summary>
        /// <param name="progressId">the progress item id to use</param>
        public PurifierProgressWrapper(long progressId)
        {
            ProgressID = progressId;
            // Tied to an item owned elsewhere, so Dispose leaves it alone; pump_ stays null and
            // the default pump is used.
            disposeOfTask_ = false;
        }

        /// <summary>
        /// Updates the progress item with the given message.
        /// </summary>
        /// <param name="jobInfo">the message to be associated with the task</param>
        public void SetJobInfo(string jobInfo)
        {
            try
            {
                Pump.SetJobInfo(ProgressID, jobInfo);
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Update the progress of the given progress item.
        /// </summary>
        /// <param name="task">the subtask within the progress item</param>
        /// <param name="taskCompleted">percentage completion of the task</param>
        /// <param name="totalCompleted">overall percentage completion of progress</param>
        /// <param name="indeterminate">whether to show indeterminate progress</param>
        /// <param name="message">optional message to be shown when updating</param>
        /// <param name="status">status for example: cancelled, running etc</param>
        /// <summary>
        /// Progress of a job with one task: the task's percentage is also the overall one (0 when
        /// not given, as at the start of the work).
        /// </summary>
        public void UpdateProgress(int task, short percentCompleted = 0)
        {
            UpdateProgress(task, percentCompleted, percentCompleted, false, string.Empty, ProgressStatus.Running);
        }

        public void UpdateProgress(int task, int taskCompleted, int totalCompleted, bool indeterminate = false, string message = "")
        {
            UpdateProgress(task, (short)taskCompleted, (short)totalCompleted, indeterminate, message, ProgressStatus.Running);
        }

        public void UpdateProgress(int task, short taskCompleted, short totalCompleted,
            bool indeterminate, string message, ProgressStatus status)
        {
            try
            {
                // Once cancelled, the first message is kept and reused for every later update, so
                // progress callbacks cannot overwrite the cancellation text; only a message
                // mentioning the cancel resource string may replace it.
                if (IsCancelRequested())
                {
                    // On the first cancelled update CancelledMessage is still empty, so it takes
                    // the incoming message.
                    if (CancelledMessage.IsNullOrWhiteSpace())
                    {
                        CancelledMessage = message;
                    }
                    else if (message != null && message.ToLower().Contains(PurifierRes.IDS_CANCEL.ToLower()))
                    {
                        CancelledMessage = message;
                    }

                    message = CancelledMessage;
                }

                Pump.UpdateProgress(ProgressID, task, taskCompleted, totalCompleted, indeterminate, message, status);
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Overload of the method above - adds the ability to supply the percentages as
        /// numerators and denominators rather than pre-calculating them.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskCompleted"></param>
        /// <param name="taskTotal"></param>
        /// <param name="totalCompleted"></param>
        /// <param name="totalTotal"></param>
        /// <param name="indeterminate"></param>
        /// <param name="message"></param>
        /// <param name="status"></param>
        public void UpdateProgress(int task, long taskCompleted, long taskTotal, long totalCompleted,
                                 long totalTotal, bool indeterminate = false, string message = "", ProgressStatus status = ProgressStatus.Running)
        {
            try
            {
                if (IsCancelRequested())
                {
                    if (CancelledMessage.IsNullOrWhiteSpace())
                    {
                        CancelledMessage = message;
                    }
                    else if (message.ToLower().Contains(PurifierRes.IDS_CANCEL.ToLower()))
                    {
                        CancelledMessage = message;
                    }

                    message = CancelledMessage;
                }


                // Swapping guards against reversed arguments so the ratio never exceeds 100; for
                // example 150 of 100 becomes 100 of 150, which shows 66.
                if (taskCompleted > taskTotal)
                {
                    long temp = taskCompleted;
                    taskCompleted = taskTotal;
                    taskTotal = temp;
                }

                if (totalCompleted > totalTotal)
                {
                    long temp = totalCompleted;
                    totalCompleted = totalTotal;
                    totalTotal = temp;
                }
                // A zero total gives NaN or infinity as a double, and the cast to short below then
                // yields an undefined percentage; callers should pass a non-zero total. 25 of 200
                // gives 12.5, which is truncated to 12.
                double taskCalc = ((double)taskCompleted / (double)taskTotal) * 100;
                double totalCalc = ((double)totalCompleted / (double)totalTotal) * 100;
                
                Pump.UpdateProgress(ProgressID, task, (short)taskCalc, (short)totalCalc, indeterminate, message, status);
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Update the progress indeterminately.  I.e. update the progress without specifying a 
        /// percentage.
        /// </summary>
        /// <param name="message">the progress message</param>
        /// <param name="status">the task status, for example, cancelled</param>
        /// <param name="taskPercentageCompleted">
        /// the percentage completion of the task, used internally for logging
        /// </param>
        public void UpdateProgressIndeterminate()
        {
            UpdateProgressIndeterminate(string.Empty, ProgressStatus.Running);
        }

        public void UpdateProgressIndeterminate(string message, ProgressStatus status = ProgressStatus.Running, short taskPercentageCompleted = -1)
        {
            try
            {
                Pump.UpdateProgressIndeterminate(ProgressID, message, status, taskPercentageCompleted);
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Add a message to the log associated with the progress item.
        /// </summary>
        /// <param name="message">the message to add</param>
        public void AddProgressMessage(string message)
        {
            try
            {
                Pump.AddProgressMessage(ProgressID, message);
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Get which subtask within the task is currently being run.
        /// </summary>
        /// <returns>the subtask number, nullable</returns>
        public int? GetProgressItemCurrentSubTask()
        {
            // Returns null when the pump does not know the item, so callers can fall back to
            // subtask 1.
            int currentTask = 0;
            if (Pump.TryGetProgressItemCurrentSubTask(ProgressID, out currentTask))
            {
                return currentTask;
            }

            return null;
        }

        /// <summary>
        /// Sets the number of subtasks for the progress item.
        /// </summary>
        /// <param name="noSubTasks">the new number of subtasks</param>
        /// <returns>whether the number of subtasks was able to be set</returns>
        public bool SetProgressItemNumberOfSubTasks(int noSubTasks)
        {
            try
            {
                return Pump.SetProgressItemNumberOfSubTasks(ProgressID, noSubTasks);
            }
            catch (IndexOutOfRangeException) { return false; }
        }

        /// <summary>
        /// Sets the name of a subtask within the progress item.
        /// </summary>
        /// <param name="taskid">which subtask is being set</param>
        /// <param name="name">the new name of the subtask</param>
        public void SetProgressItemTaskName(int taskid, string name)
        {
            // Unlike the other setters this one does not catch IndexOutOfRangeException, so a
            // removed item throws here.
            Pump.SetProgressItemTaskName(ProgressID, taskid, name);
        }

        /// <summary>
        /// Get the percentage completed for the progress item's current subtask.
        /// </summary>
        /// <returns>percentage completed</returns>
        public short GetPercentageCompleted()
        {
            short percentageCompleted = 0;
            // The result is ignored; an unknown item reports 0.
            Pump.TryGetProgressItemPercentageCompleted(ProgressID, out percentageCompleted);

            return percentageCompleted;
        }

        /// <summary>
        /// Checks if the task has been cancelled.
        /// </summary>
        /// <returns>whether the task was cancelled</returns>
        public virtual bool IsCancelRequested()
        {
            try
            {
                return Pump.WasCancelRequested(ProgressID);
            }
            catch (IndexOutOfRangeException)
            {
                // An item the pump no longer knows counts as cancelled, so running work stops
                // instead of reporting to nothing.
                return true;
            }
        }

        /// <summary>
        /// Request that the progress item be cancelled.
        /// </summary>
        public virtual void RequestCancellation()
        {
            if (Pump.IsProgressIdValid(ProgressID))
            {
                Pump.SendCancelRequest(ProgressID);
            }
        }

        /// <summary>
        /// Callback function for progress updates used by DLL progress callback functions.
        /// </summary>
        /// <param name="sPercentComplete">the task percentage complete</param>
        /// <param name="bFinished">has the task finished</param>
        /// <param name="sMessage">message to update the progress display</param>
        /// <param name="lContextId">
        /// The context id is ignored - this is whichever progress item would be updated,
        /// not the context of the task.
        /// </param>
        public virtual void MDRO_OnProgressUpdate(short sPercentComplete, bool bFinished, string sMessage, int lContextId)
        {
            // The overall percentage is re-read from the pump, so a native callback only moves the
            // subtask bar and leaves the total where it was.
            if (GetProgressItemCurrentSubTask().HasValue)
            {
                UpdateProgress(GetProgressItemCurrentSubTask().Value, sPercentComplete, GetPercentageCompleted(),
                               false,
                               sMessage,
                               ProgressStatus.RunningNoCancel);
            }
            else
            {
                // With no current subtask known, updates go to subtask 1.
                UpdateProgress(1, sPercentComplete, GetPercentageCompleted(), false, sMessage,
                               ProgressStatus.RunningNoCancel);
            }
        }

        #region IDisposable functions
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finishing steps use Pump, so the item is completed on the pump it was created on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                try
                {
                    // Marks the item finished at 100% before completing and removing it, so views
                    // see a final state rather than just a vanished item.
                    if (disposeOfTask_)
                    {
                        if (Pump.IsProgressIdValid(ProgressID))
                        {
                            int? currSubTask = GetProgressItemCurrentSubTask();

                            Pump.UpdateProgress(ProgressID,
                                (currSubTask.HasValue ? currSubTask.Value : 1), 100, 100, false, "", ProgressStatus.Finished);

                            Pump.CompleteTask(ProgressID);
                            Pump.RemoveProgressItem(ProgressID);
                        }
                    }
                }
                catch
                {
                    // Ignore any exceptions as probably a task thread has been aborted
                }

                // Set even if finishing threw, so a second Dispose does nothing.
                disposed_ = true;
            }
        }
        #endregion
    }
}

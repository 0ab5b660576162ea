using System;
using System.Threading.Tasks;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Unlike the Task wait, this refreshes on every 200 ms pass and lets handler exceptions reach
    /// the caller.
    /// </summary>
    public static class WorkerExtensionMethods
    {
        #region Worker
        /// <summary>
        /// Extension methods for refreshing the gui when the Worker finishes. This will also check for the application refresh handler.
        /// </summary>
        public static void WaitForCompleted(this Worker worker)
        {
            if (worker != null)
            {
                while (!(worker.IsCompleted || worker.IsCancelled))
                {
                    if (PurifierApiEnvironment.ApplicationRefreshHandler != null)
                    {
                        PurifierApiEnvironment.ApplicationRefreshHandler();
                    }
                    Task.Delay(200).Wait();
                }
            }
        }
        #endregion

        #region Progress
        /// <summary>
        /// Wrap this in a function so that if it does not exist, nothing happens.
        /// </summary>
        public static void SetProgressMetaData(this Worker worker, string fieldName, string fieldValue)
        {
            // A missing progress item raises IndexOutOfRangeException, which is treated as nothing
            // to set.
            try { worker.Progress.SetProgressItemDynamicField(worker.ProgressJobId, fieldName, fieldValue); }
            catch (IndexOutOfRangeException) { return; }
        }

        /// <summary>
        /// Return the progress pump number of subtasks assigned. 
        /// </summary>
        public static int? GetNumberOfSubTasks(this  Worker worker)
        {
            int? returnValue = null;
            if (worker != null && worker.IsProgressJobIdSet)
            {
                // The item may be removed between this check and the read, hence the catch below.
                if (PurifierProgressPump.GetDefaultProgressPump().IsProgressIdValid(worker.ProgressJobId))
                {
                    try
                    {
                        returnValue = PurifierProgressPump.GetDefaultProgressPump()
                                                               .GetProgressItemNumberOfSubTasks(worker.ProgressJobId);
                    }
                    catch (IndexOutOfRangeException) { }
                }
            }

            // Null means no worker, no progress job, or no such progress item.
            return returnValue;
        }
        #endregion
    }
}

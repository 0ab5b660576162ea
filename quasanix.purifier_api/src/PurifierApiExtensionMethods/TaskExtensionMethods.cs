/*
 * Blocks the calling thread until a task completes, is cancelled or faults, checking every 200 ms.
 * Each pass runs the optional action. When an application refresh handler is registered, it is
 * called on every tenth pass, about every two seconds. An AggregateException from that handler is
 * flattened and logged when fatal client logging is on, and any other exception is rethrown to the
 * caller.
 */
using System;
using System.Threading.Tasks;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extension methods for Task
    /// </summary>
    public static class TaskExtensionMethods
    {
        /// <summary>
        /// Extension method for caller to have it's gui refreshed.
        /// </summary>
        public static void WaitForCompleted(this Task task, Action action = null)
        {
            // A null task returns at once without waiting.
            if (task != null)
            {
                // Whether the handler is set is checked only once, before the loop starts.
                var sendRefreshRequests = PurifierApiEnvironment.ApplicationRefreshHandler != null;
                var count = 0;
                while (!(task.IsCompleted || task.IsCanceled || task.IsFaulted))
                {
                    // count reaches 10 after ten 200 ms delays, so the first refresh comes about
                    // two seconds in.
                    if (sendRefreshRequests && count == 10)
                    {
                        try
                        {
                            PurifierApiEnvironment.ApplicationRefreshHandler();
                        }
                        catch (Exception e)
                        {
                            if (e is AggregateException)
                            {
                                var aEx = (e as AggregateException).Flatten();
                                if (MsParserExtensionMethods.IsLogLevelSet(PurifierApiEnvironment.LoggingMonitor, ms_loggingmonitor.Level_e.LOG_FATAL, ms_loggingmonitor.Source_e.CLIENT_APPLICATION))
                                    EnumerationExtensions.LogMessage(ErrorCodes_e.DB1_AGGREGATION_EXCEPTION, ms_loggingmonitor.Source_e.CLIENT_APPLICATION, new object[] { aEx.Message });
                            }
                            else
                                throw e;
                        }
                        count = 0;
                    }
                    if (action != null)
                    {
                        action();
                    }
                    // Waits synchronously, so the caller's thread stays blocked between checks.
                    Task.Delay(200).Wait();
                    count++;
                }
            }
        }
    }
}

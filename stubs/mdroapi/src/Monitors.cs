// Stands in for the raw-data engine's progress and log monitors (coclasses Monitor and CompositeMonitor).
// A monitor hands every progress update and log message the engine reports on to whoever subscribed to it.
namespace mdroapi
{
    public class Monitor : IMonitor
    {
        public event _IMonitorEvents_OnProgressUpdateEventHandler OnProgressUpdate;
        public event _IMonitorEvents_OnLogMessageEventHandler OnLogMessage;

        /// <summary>The log levels (mdroLogLevel_e bits) passed on; all by default.</summary>
        public int LogMask { get; set; } = -1;

        internal void ReportProgress(short percentComplete, bool finished, string message, int contextId)
        {
            OnProgressUpdate?.Invoke(percentComplete, finished, message ?? string.Empty, contextId);
        }

        internal void ReportLog(mdroLogLevel_e severity, int messageId, string message, int contextId)
        {
            if ((LogMask & (int)severity) != 0)
            {
                OnLogMessage?.Invoke(severity, messageId, message ?? string.Empty, contextId);
            }
        }
    }

    public class CompositeMonitor : ICompositeMonitor
    {
        public Monitor LogMonitor { get; set; }
        public Monitor ProgressMonitor { get; set; }
    }

    /// <summary>
    /// The engine's calls take a monitor argument that may be a Monitor, a CompositeMonitor or null; this routes
    /// progress to the progress monitor and messages to the log monitor of whichever was given.
    /// </summary>
    internal static class MonitorRouting
    {
        internal static void Progress(object monitor, short percentComplete, bool finished, string message)
        {
            Monitor m = monitor as Monitor ?? (monitor as ICompositeMonitor)?.ProgressMonitor;
            m?.ReportProgress(percentComplete, finished, message, 0);
        }

        internal static void Log(object monitor, mdroLogLevel_e severity, int messageId, string message)
        {
            Monitor m = monitor as Monitor ?? (monitor as ICompositeMonitor)?.LogMonitor;
            m?.ReportLog(severity, messageId, message, 0);
        }
    }
}

/*
 * Sends parser log messages to the log panel as formatted entries. The constructor sets the output
 * columns from the environment setting. Both onLogMessage overloads end in the seven-argument one,
 * which drops some repeated messages on a background task before formatting and adding the entry.
 */
namespace quasanix.purifier.gui.Utilities
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using quasanix.msparser;
    using quasanix.purifier_api.internalclasses;

    public class LogWindowLogger : ms_logger
    {
        private LogPanel logPanel_;
        /// <summary>
        /// Id of the previous message, starting at -1 so the first message counts as new.
        /// </summary>
        private int iLastMsgId = -1;
        /// <summary>
        /// Set once the proxy auto-configuration failure with id 6677 has been logged; later copies
        /// are dropped for the life of this logger.
        /// </summary>
        private bool suppress6677_;

        public LogWindowLogger(LogPanel logPanel)
        {
            logPanel_ = logPanel;

            uint toOutput = PurifierApiEnvironment.LoggingColumns;
            setColsToOutput(toOutput);
        }

        /// <summary>
        /// CallerFilePath and CallerLineNumber supply the caller's file and line when these are
        /// omitted. The context id is passed as 0.
        /// </summary>
        public override void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, Int32 lMsgId, string text, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            onLogMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, 0);
        }

        public override void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, Int32 lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
            // The caller returns once the task is queued; filtering, formatting and adding the
            // entry happen on the thread pool.
            Task.Run(() =>
            {
                if (lMsgId == 6677 && text.Contains("The proxy auto-configuration script could not be downloaded"))
                {
                    if (suppress6677_)
                    {
                        return;
                    }

                    suppress6677_ = true;
                }

                // skip some duplicates
                if (iLastMsgId == lMsgId)
                {
                    // Only an XML library failure from input download that repeats the previous id
                    // is dropped; other repeats pass through. iLastMsgId changes only when the id
                    // differs.
                    if (lMsgId == 2049
                        && eSource == ms_loggingmonitor.Source_e.Input_download
                        && text.StartsWith("XML library failure"))
                    {
                        return;
                    }
                }
                else
                {
                    iLastMsgId = lMsgId;
                }

                // A null file name or null text becomes empty before formatting.
                if (srcFileName == null)
                {
                    srcFileName = string.Empty;
                }

                if (text == null)
                {
                    text = string.Empty;
                }

                string fmsg = formatMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, lContextId);

                logPanel_.AddLogEntry(fmsg);
            });
        }

    }
}

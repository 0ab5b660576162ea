/*
 * Keeps the most recent error-level message passed to the logging callbacks, along with its
 * source, its id and the stack at the moment it was logged. Messages at any other severity are
 * ignored.
 */
using quasanix.msparser;
using System.Runtime.CompilerServices;

namespace quasanix.purifier.gui.Utilities
{
    public class LastErrorMessageLogger : ms_logger
    {
        public string ErrorMessage { get; private set; }
        public ms_loggingmonitor.Source_e ErrorSource { get; private set; }
        public int ErrorMessageId { get; private set; }
        public string StackTrace { get; private set; }

        public LastErrorMessageLogger() : base()
        {
            ErrorMessage = string.Empty;
            ErrorSource = ms_loggingmonitor.Source_e.SRC_UNKNOWN;
            ErrorMessageId = 0;
        }

        public override void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            // This overload passes its caller information on to the full overload with context id
            // 1, so both entry points record errors the same way.
            onLogMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, 1);
        }

        public override void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
            if (eSeverity == ms_loggingmonitor.Level_e.LEV_ERROR)
            {
                // A repeat of the same id keeps the first text and stack trace. Because
                // ErrorMessageId starts at 0, an error with id 0 is not recorded until some other
                // id has been stored.
                if (ErrorMessageId != lMsgId)
                {
                    ErrorMessage = text;
                    ErrorSource = eSource;
                    ErrorMessageId = lMsgId;
                    StackTrace = System.Environment.StackTrace;
                }
            }
        }
    }
}

using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using mdroapi;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using Alphaleonis.Win32.Filesystem;

namespace quasanix.purifier_api
{
    /// <summary>
    /// A MsQuantLib Log message implementation which logs messages via
    /// MSParser's logging monitor.
    /// </summary>
    public class QuantLibLogMessagePumpImpl : LogMessagePump
    {

        ms_loggingmonitor loggingMonitor_;

        /// <summary>
        /// QuantLibLogMessagePumpImpl
        /// </summary>
        /// <param name="loggingMonitor">An MSParser logging monitor.</param>
        public QuantLibLogMessagePumpImpl(ms_loggingmonitor loggingMonitor)
        {
            loggingMonitor_ = loggingMonitor;
        }

        /// <summary>
        /// Logs a message with a context id of 0.
        /// </summary>
        /// <param name="lSeverity">Values: These control the verbosity.  Each level includes all the levels below it.
        /// 
        ///    LOGLEVEL_NONE = 0; // no running or usage information
        ///    LOGLEVEL_FATAL = 1; // should always be logged
        ///    LOGLEVEL_SYSTEM = 2; // fundamental errors such as anomolous system behaviours, memory leaks etc.
        ///    LOGLEVEL_ERROR = 3; // something has gone wrong, but the software can recover.  Log this.
        ///    LOGLEVEL_NORMAL = 4; // something of interest from the user perspective.
        ///    LOGLEVEL_WARNING = 5; // Something of interest from a system admin perspective.
        ///    LOGLEVEL_INFO = 6; // Something happening that may be of interest.
        ///    LOGLEVEL_TYPICAL = 7; // curiosity, debug messages used rarely.
        ///    LOGLEVEL_DETAILED = 8; // a bit more curiosity, debug messages used often.
        ///    LOGLEVEL_VERBOSE = 9; // for tracing messages.
        ///    LOGLEVEL_HYSTERICAL = 10; // insanity.
        /// </param>
        /// <param name="lSource">The source of the message.</param>
        /// <param name="lMsgId">The message id.</param>
        /// <param name="text">The log message text.</param>
        /// <param name="srcFileName">The source file name.</param>
        /// <param name="srcFileLineNum">The source file line number.</param>
        public override void
pumpLogMessage(int lSeverity, int lSource, int lMsgId, string text, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            // Forwards with context id 0; the caller-info attributes fill in the caller's file and
            // line when omitted.
            pumpLogMessage(lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum, 0);
        }

        public override void
pumpLogMessage(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
            // The integer severity and source are cast straight to the monitor's enums, so callers
            // must pass values that are valid members of those enums.
            loggingMonitor_.logMessage((ms_loggingmonitor.Level_e)lSeverity, 
                (ms_loggingmonitor.Source_e)lSource, lMsgId, text, lContextId, srcFileName, srcFileLineNum);
        }

        /// <summary>
        /// Extra overload so a context id can be given while still capturing caller file and line
        /// automatically.
        /// </summary>
        public void pumpLogMessage(int lSeverity, int lSource, int lMsgId, string text, int lContextId, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            this.pumpLogMessage(lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum, lContextId);
        }

        /// <summary>
        /// Forwards an mdro log message to the logging monitor.
        /// </summary>
        /// <param name="eSeverity">The severity.</param>
        /// <param name="lMsgId">The message id.</param>
        /// <param name="sMessage">The message text.</param>
        /// <param name="lContextId">The context id.</param>
        private void QuantLibLogMessagePumpImpl_OnLogMessage(mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            // The severity enum value is passed through as an integer, so its numbering must line
            // up with the monitor's level numbering.
            pumpLogMessage((int)eSeverity, (int)ms_loggingmonitor.Source_e.SCRAM_QUANT, lMsgId, sMessage, lContextId);
        }

    }
}

/*
 * Keeps a lock-guarded list of error entries and copies each one to a logging monitor. Every
 * addError call, and every error or warning the raw-data engine reports through mdro_OnLogMessage,
 * goes through add, which appends the entry under lock_ and then logs it. Other engine messages
 * are only logged. The readers take the same lock and look entries up by 1-based number through
 * get. The monitor is looked up again on each log call, so a monitor set later, or one set on
 * PurifierApiEnvironment, takes effect without building a new handler.
 */
using System;
using System.Collections.Generic;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.errors
{
    /// <summary>
    /// The usual <see cref="ErrorHandler"/>: a list of error entries (code, message, severity).
    /// isValid is false once an entry of fatal severity is held. With combine-repeats set, an
    /// entry equal to the last one is not added again. Every entry is also written to the
    /// logging monitor.
    /// </summary>
    public class ErrorHandlerImpl : ErrorHandler
    {
        private sealed class Entry
        {
            internal int Number;
            internal string Message;
            internal ms_loggingmonitor.Level_e Severity;
        }

        /// <summary>
        /// Severities are compared by their numeric value. Only these two values create an entry
        /// from an engine message (see mdro_OnLogMessage).
        /// </summary>
        private const ms_loggingmonitor.Level_e Fatal = (ms_loggingmonitor.Level_e)1;
        private const ms_loggingmonitor.Level_e Warning = (ms_loggingmonitor.Level_e)2;

        private readonly List<Entry> entries_ = new List<Entry>();
        private readonly object lock_ = new object();
        /// <summary>
        /// Null unless it is set. In that case getLoggingMonitor falls back to the environment's
        /// monitor and then to the default one.
        /// </summary>
        private ms_loggingmonitor monitor_;
        private bool combineRepeats_;

        public ErrorHandlerImpl()
        {
        }

        public ErrorHandlerImpl(ms_loggingmonitor monitor)
        {
            monitor_ = monitor;
        }

        public void setLoggingMonitor(ms_loggingmonitor monitor)
        {
            monitor_ = monitor;
        }

        public ms_loggingmonitor getLoggingMonitor()
        {
            // This is resolved on every call, so a change to PurifierApiEnvironment.LoggingMonitor
            // reaches a handler that has no monitor of its own.
            return monitor_ ?? PurifierApiEnvironment.LoggingMonitor ?? ms_loggingmonitor.getDefaultMonitor();
        }

        public bool isValid()
        {
            lock (lock_)
            {
                // The whole list is scanned, so after a fatal entry only clearAllErrors makes the
                // handler valid again.
                return !entries_.Exists(e => e.Severity == Fatal);
            }
        }

        public int getLastError()
        {
            lock (lock_)
            {
                // An empty list gives 0.
                return entries_.Count == 0 ? 0 : entries_[entries_.Count - 1].Number;
            }
        }

        public string getLastErrorString()
        {
            lock (lock_)
            {
                return entries_.Count == 0 ? string.Empty : entries_[entries_.Count - 1].Message;
            }
        }

        public int getNumberOfErrors()
        {
            lock (lock_)
            {
                return entries_.Count;
            }
        }

        /// <summary>num is 1-based; -1 (or any number out of range) selects the last entry.</summary>
        private Entry get(int num)
        {
            // Callers hold lock_, because get does not lock. Example with three entries: num 2
            // gives entries_[1], while num 0, -1 or 5 all give entries_[2].
            if (entries_.Count == 0)
                return null;
            if (num >= 1 && num <= entries_.Count)
                return entries_[num - 1];
            return entries_[entries_.Count - 1];
        }

        public ms_loggingmonitor.Level_e getErrorSeverity(int num = -1)
        {
            lock (lock_)
            {
                var e = get(num);
                // An empty list gives severity 0, which equals neither Fatal nor Warning.
                return e == null ? (ms_loggingmonitor.Level_e)0 : e.Severity;
            }
        }

        public void clearAllErrors()
        {
            lock (lock_)
            {
                entries_.Clear();
            }
        }

        public int getErrorNumber(int num = -1)
        {
            lock (lock_)
            {
                var e = get(num);
                return e == null ? 0 : e.Number;
            }
        }

        public string getErrorString(int num = -1)
        {
            lock (lock_)
            {
                var e = get(num);
                return e == null ? string.Empty : e.Message;
            }
        }

        public bool isCombineRepeats()
        {
            return combineRepeats_;
        }

        public void setCombineRepeats(bool flag)
        {
            combineRepeats_ = flag;
        }

        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            add((int)ec, ec.GetErrorString(substitutions), ec.GetSeverity());
        }

        public void addError(ErrorCodes_e ec, string message)
        {
            // A null message falls back to the code's standard text, with no substitutions.
            add((int)ec, message ?? ec.GetErrorString(), ec.GetSeverity());
        }

        /// <summary>
        /// A message of the raw-data engine: an error or warning becomes an entry (coded
        /// ERR_MDRO_FATAL_ERROR or ERR_MDRO_WARNING), every message is logged.
        /// </summary>
        public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            // The engine's level is carried over by number. An error or warning is stored under an
            // ERR_MDRO code, and the engine's lMsgId is kept only as the log number. Any other
            // level is logged without an entry, so it never affects isValid.
            var level = (ms_loggingmonitor.Level_e)(int)eSeverity;
            if (level == Fatal)
                add((int)ErrorCodes_e.ERR_MDRO_FATAL_ERROR, sMessage, level, lMsgId);
            else if (level == Warning)
                add((int)ErrorCodes_e.ERR_MDRO_WARNING, sMessage, level, lMsgId);
            else
                log(level, ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO, lMsgId, sMessage);
        }

        private void add(int number, string message, ms_loggingmonitor.Level_e severity, int? logNumber = null)
        {
            lock (lock_)
            {
                // Only the latest entry is compared, and severity is ignored. For example, A, A, B
                // is stored as A, B, but A, B, A keeps all three.
                var last = entries_.Count == 0 ? null : entries_[entries_.Count - 1];
                if (!(combineRepeats_ && last != null && last.Number == number && last.Message == message))
                    entries_.Add(new Entry { Number = number, Message = message, Severity = severity });
            }
            // Logging happens after the lock is released, so a monitor call does not hold up other
            // users of this handler. It also runs when a repeat was combined, so the log can hold
            // more lines than entries_. With a logNumber the message is tagged as coming from the
            // engine under that id; otherwise it is tagged as the API's own, under its error
            // number.
            log(severity, logNumber.HasValue ? ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO : ms_loggingmonitor.Source_e.PURIFIER_API, logNumber ?? number, message);
        }

        private void log(ms_loggingmonitor.Level_e level, ms_loggingmonitor.Source_e source, int number, string message)
        {
            var monitor = getLoggingMonitor();
            // The monitor's own filter decides, by level and source, whether the message is
            // written.
            if (monitor != null && monitor.IsLogLevelSet(level, source))
                monitor.logMessage(level, source, number, message);
        }
    }

    /// <summary>
    /// Creates the default <see cref="ErrorHandler"/>.
    /// </summary>
    public static class ErrorHandlerHelper
    {
        public static ErrorHandler CreateErrorHandler()
        {
            // No monitor is passed, so messages go to whatever getLoggingMonitor finds at the time
            // of each log call.
            return new ErrorHandlerImpl();
        }
    }
}

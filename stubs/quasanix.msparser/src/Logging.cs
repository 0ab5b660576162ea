// Stand-in for quasanix.msparser's logging: ms_loggingmonitor (the log masks per source and level, and the
// registered handlers each message goes to) and ms_logger (the handler base that callers subclass).
// The Level_e and Source_e members are in LoggingEnums.cs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace quasanix.msparser
{
    public partial class ms_loggingmonitor
    {
        private static readonly ms_loggingmonitor defaultMonitor_ = new ms_loggingmonitor();

        /// <summary>Mask of levels that every source starts with.</summary>
        private const int InitialMask = (int)(Level_e.LOGERROR | Level_e.LOGWARN | Level_e.LOGINFO);

        private readonly Dictionary<uint, int> masks_ = new Dictionary<uint, int>();
        private int allMask_ = InitialMask;
        private readonly List<ms_logger> handlers_ = new List<ms_logger>();

        public ms_loggingmonitor()
        {
            masks_[(uint)Source_e.SILENT] = 0;
        }

        public static ms_loggingmonitor getDefaultMonitor()
        {
            return defaultMonitor_;
        }

        /// <summary>Sets the level mask of one source, or of every source when source is LOGSRC_ALL.</summary>
        public void setLogMask(int mask, uint source = (uint)Source_e.LOGSRC_ALL)
        {
            lock (masks_)
            {
                if (source == (uint)Source_e.LOGSRC_ALL)
                {
                    allMask_ = mask;
                    masks_.Clear();
                    // messages from the silent source stay unlogged until its own mask is set
                    masks_[(uint)Source_e.SILENT] = 0;
                }
                else
                {
                    masks_[source] = mask;
                }
            }
        }

        /// <summary>The level mask of one source; for LOGSRC_ALL the mask that was set for every source.</summary>
        public int getLogMask(uint source = (uint)Source_e.LOGSRC_ALL)
        {
            lock (masks_)
            {
                int m;
                return source != (uint)Source_e.LOGSRC_ALL && masks_.TryGetValue(source, out m) ? m : allMask_;
            }
        }

        /// <summary>True when any of the given levels is in the mask of the source (of any source for LOGSRC_ALL).</summary>
        public bool IsLogLevelSet(Level_e level, Source_e source = Source_e.LOGSRC_ALL)
        {
            int m;
            if (source == Source_e.LOGSRC_ALL)
            {
                lock (masks_)
                {
                    m = allMask_;
                    foreach (var v in masks_.Values)
                    {
                        m |= v;
                    }
                }
            }
            else
            {
                m = getLogMask((uint)source);
            }
            return (m & (int)level) != 0;
        }

        /// <summary>Registers a handler; returns its index.</summary>
        public int addLogEventsHandler(ms_logger handler)
        {
            lock (handlers_)
            {
                int i = handlers_.IndexOf(null);
                if (i < 0)
                {
                    handlers_.Add(handler);
                    return handlers_.Count - 1;
                }
                handlers_[i] = handler;
                return i;
            }
        }

        public bool removeLogEventsHandler(int index)
        {
            lock (handlers_)
            {
                if (index < 0 || index >= handlers_.Count || handlers_[index] == null)
                {
                    return false;
                }
                handlers_[index] = null;
                return true;
            }
        }

        public ms_logger getLogEventsHandler(int index)
        {
            lock (handlers_)
            {
                return index >= 0 && index < handlers_.Count ? handlers_[index] : null;
            }
        }

        /// <summary>Hands the message to every registered handler when its level is set for its source.</summary>
        public void logMessage(Level_e level, Source_e source, int msgId, string text, int contextId = 0, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            logMessage(level, source, msgId, text, srcFileName, srcFileLineNum, contextId);
        }

        /// <summary>Hands the message to every registered handler when its level is set for its source.</summary>
        public void logMessage(Level_e level, Source_e source, uint msgId, string text, int contextId = 0, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            logMessage(level, source, (int)msgId, text, srcFileName, srcFileLineNum, contextId);
        }

        /// <summary>Hands the message to every registered handler when its level is set for its source.</summary>
        public void logMessage(Level_e level, Source_e source, int msgId, string text, string srcFileName, int srcFileLineNum, int contextId = 0)
        {
            if (!IsLogLevelSet(level, source))
            {
                return;
            }
            ms_logger[] hs;
            lock (handlers_)
            {
                hs = handlers_.ToArray();
            }
            foreach (var h in hs)
            {
                if (h != null)
                {
                    h.onLogMessage(level, source, msgId, text, srcFileName, srcFileLineNum, contextId);
                }
            }
        }
    }

    /// <summary>Handler of log messages; subclasses override onLogMessage.</summary>
    public partial class ms_logger : IDisposable
    {
        private uint colsToOutput_;

        public ms_logger()
        {
        }

        public virtual void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            onLogMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, 0);
        }

        public virtual void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
        }

        public virtual void Dispose()
        {
        }

        public void setColsToOutput(uint cols)
        {
            colsToOutput_ = cols;
        }

        public uint getColsToOutput()
        {
            return colsToOutput_;
        }

        /// <summary>The name of a level (the enum has several names for each value).</summary>
        internal static string LevelName(ms_loggingmonitor.Level_e level)
        {
            switch (level)
            {
                case ms_loggingmonitor.Level_e.LOGERROR: return "Error";
                case ms_loggingmonitor.Level_e.LOGWARN: return "Warning";
                case ms_loggingmonitor.Level_e.LOGINFO: return "Info";
                case ms_loggingmonitor.Level_e.LOGDEBUG1: return "Debug1";
                case ms_loggingmonitor.Level_e.LOGDEBUG2: return "Debug2";
                case ms_loggingmonitor.Level_e.LOGDEBUG3: return "Debug3";
                default: return ((int)level).ToString();
            }
        }

        /// <summary>The name of a source (the enum has several names for each value).</summary>
        internal static string SourceName(ms_loggingmonitor.Source_e source)
        {
            switch (source)
            {
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSPARSER: return "Parser";
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSQUANTLIB: return "QuantLib";
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO: return "RawData";
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER: return "Application";
                case ms_loggingmonitor.Source_e.MASCOT_SERVER: return "Server";
                case ms_loggingmonitor.Source_e.PURIFIER_API: return "API";
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI: return "GUI";
                case ms_loggingmonitor.Source_e.SILENT: return "Silent";
                default: return "Unknown";
            }
        }

        /// <summary>One line: time, level, source, message id, text, and the source file when known.</summary>
        public virtual string formatMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, LevelName(eSeverity), SourceName(eSource), lMsgId, text);
            if (!string.IsNullOrEmpty(srcFileName))
            {
                line += string.Format("\t{0}({1})", srcFileName, srcFileLineNum);
            }
            return line;
        }
    }
}

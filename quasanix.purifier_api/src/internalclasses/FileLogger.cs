using System;
using System.Collections.Generic;
using System.IO;
using quasanix.msparser;

namespace quasanix.purifier_api.internalclasses
{
    /// <summary>
    /// A log handler that appends each message it is given, one line each, to a text file.
    /// </summary>
    public class FileLogger : ms_logger
    {
        private readonly object lock_ = new object();

        public FileLogger(string logFile)
        {
            if (string.IsNullOrEmpty(logFile))
                throw new ArgumentNullException("logFile");
            LogFile = logFile;
            string dir = Path.GetDirectoryName(Path.GetFullPath(logFile));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>The path of the file written to.</summary>
        public string LogFile { get; private set; }

        public override void onLogMessage(ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId)
        {
            string line = formatMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, lContextId);
            lock (lock_)
            {
                try
                {
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped; logging must not stop the work.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>The lines written so far; none when the file does not exist.</summary>
        public IEnumerable<string> ReadLogFile()
        {
            lock (lock_)
            {
                if (!File.Exists(LogFile))
                    return new List<string>();
                using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    var lines = new List<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        lines.Add(line);
                    return lines;
                }
            }
        }

        public void DeleteLogFile()
        {
            lock (lock_)
            {
                if (File.Exists(LogFile))
                    File.Delete(LogFile);
            }
        }
    }
}

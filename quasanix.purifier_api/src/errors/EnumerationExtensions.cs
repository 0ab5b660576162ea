using System;
using System.Globalization;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;

namespace quasanix.purifier_api.errors
{
    /// <summary>
    /// Turns an <see cref="ErrorCodes_e"/> code into its message (the ErrorMessages resource of
    /// the same name, filled with the substitutions), its severity (ErrorSeverities_e of the
    /// same name), a log line or an exception.
    /// </summary>
    public static class EnumerationExtensions
    {
        /// <summary>
        /// The message of the code with the substitutions placed in it. A code without a message
        /// gives its name with the substitutions appended.
        /// </summary>
        public static string GetErrorString(this ErrorCodes_e code, params object[] substitutions)
        {
            string name = code.ToString();
            string format = null;
            try
            {
                format = ErrorMessages.ResourceManager.GetString(name, ErrorMessages.Culture);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
            }

            if (substitutions == null || substitutions.Length == 0)
                return string.IsNullOrEmpty(format) ? name : format;

            if (string.IsNullOrEmpty(format))
                return name + " " + string.Join(", ", substitutions.Select(s => s == null ? string.Empty : s.ToString()));

            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, substitutions);
            }
            catch (FormatException)
            {
                // Fewer substitutions than the message has places for: the missing ones are empty.
                var padded = substitutions.Concat(Enumerable.Repeat((object)string.Empty, 10)).ToArray();
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, format, padded);
                }
                catch (FormatException)
                {
                    return format + " " + string.Join(", ", substitutions.Select(s => s == null ? string.Empty : s.ToString()));
                }
            }
        }

        /// <summary>
        /// The severity of the code: its entry in ErrorSeverities_e, or for a code without one,
        /// the level its name prefix stands for (ERR_ fatal, WRN_ warning, LOG_ info, DBn_ debug n).
        /// </summary>
        public static ms_loggingmonitor.Level_e GetSeverity(this ErrorCodes_e code)
        {
            ErrorSeverities_e severity;
            string name = code.ToString();
            if (Enum.TryParse(name, false, out severity) && Enum.IsDefined(typeof(ErrorSeverities_e), name))
                return (ms_loggingmonitor.Level_e)(int)severity;

            if (name.StartsWith("WRN_") || name.StartsWith("WRN"))
                return (ms_loggingmonitor.Level_e)2;
            if (name.StartsWith("LOG_"))
                return (ms_loggingmonitor.Level_e)4;
            if (name.StartsWith("DB1_"))
                return (ms_loggingmonitor.Level_e)8;
            if (name.StartsWith("DB2_"))
                return (ms_loggingmonitor.Level_e)16;
            if (name.StartsWith("DB3_") || name.StartsWith("DEBUG_"))
                return (ms_loggingmonitor.Level_e)32;
            if (code == ErrorCodes_e.ERR_NO_ERROR)
                return (ms_loggingmonitor.Level_e)4;
            return (ms_loggingmonitor.Level_e)1;
        }

        /// <summary>
        /// The code's own entry in ErrorSeverities_e, if it has one; false, with the severity left
        /// as it was, for a code without one.
        /// </summary>
        public static bool TryGetErrorLevel(this ErrorCodes_e code, ref ErrorSeverities_e severity)
        {
            string name = code.ToString();
            if (!Enum.IsDefined(typeof(ErrorSeverities_e), name))
                return false;
            severity = (ErrorSeverities_e)Enum.Parse(typeof(ErrorSeverities_e), name);
            return true;
        }

        /// <summary>
        /// Writes the message of the code to the API's logging monitor at the code's severity.
        /// </summary>
        public static void LogMessage(this ErrorCodes_e code, ms_loggingmonitor.Source_e source, params object[] substitutions)
        {
            ms_loggingmonitor monitor = PurifierApiEnvironment.LoggingMonitor ?? ms_loggingmonitor.getDefaultMonitor();
            ms_loggingmonitor.Level_e level = code.GetSeverity();
            if (monitor.IsLogLevelSet(level, source))
                monitor.logMessage(level, source, (int)code, code.GetErrorString(substitutions));
        }

        /// <summary>
        /// Logs a message of the code through the monitor; the text is given by the caller.
        /// </summary>
        public static void logMessage(this ms_loggingmonitor monitor, ms_loggingmonitor.Level_e level, ms_loggingmonitor.Source_e source, ErrorCodes_e code, string text)
        {
            monitor.logMessage(level, source, (int)code, text);
        }

        /// <summary>
        /// An exception carrying the code and its message.
        /// </summary>
        public static PurifierApiInternalException GenerateException(this ErrorCodes_e code, params object[] substitutions)
        {
            return new PurifierApiInternalException(code.GetErrorString(substitutions), code);
        }

        /// <summary>
        /// The code as a number together with its message.
        /// </summary>
        public static Tuple<int, string> ToErrorTuple(this ErrorCodes_e code, params object[] substitutions)
        {
            return new Tuple<int, string>((int)code, code.GetErrorString(substitutions));
        }

        /// <summary>
        /// The exception as a <see cref="PurifierApiInternalException"/>: itself when it is one,
        /// else wrapped in one.
        /// </summary>
        public static PurifierApiInternalException ToPurifierException(this Exception exception)
        {
            var purifierException = exception as PurifierApiInternalException;
            if (purifierException != null)
                return purifierException;
            var aggregate = exception as AggregateException;
            if (aggregate != null && aggregate.InnerExceptions.Count == 1)
                return aggregate.InnerExceptions[0].ToPurifierException();
            return new PurifierApiInternalException(exception);
        }
    }
}

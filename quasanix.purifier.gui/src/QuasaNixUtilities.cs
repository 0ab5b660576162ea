/*
 * Timing and display helpers for the GUI. TaskTimer logs a start message when created and the
 * elapsed seconds when disposed, so a using block around some work yields a pair of messages with
 * the same code and severity. WaitAndTaskTimer pairs such a timer with a wait cursor and disposes
 * both together. The two value converters format numbers for WPF bindings: table numbers through
 * general preferences, and charge states as text such as "2+" and back again.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    public sealed class TaskTimer : IDisposable
    {
        private Stopwatch stopWatch_ = null;
        private String sTaskName_ = null;
        private ms_loggingmonitor loggingMonitor_ = null;
        /// <summary>
        /// Severity comes from the error code's level, falling back to INFORMATION; the start and
        /// end messages both use it.
        /// </summary>
        private ErrorCodes_e errorCode_;
        private ErrorSeverities_e severity_;

        /// <summary>
        /// The compiler fills in the caller's file and line, which are attached to the start
        /// message only; this overload logs to the default monitor.
        /// </summary>
        public TaskTimer(String sTaskName,
            ErrorCodes_e ec = ErrorCodes_e.PROFILING_TIME, 
            [CallerFilePath] string srcFileName = "",
            [CallerLineNumber] int srcFileLineNum = 0)
        {
            stopWatch_ = Stopwatch.StartNew();

            sTaskName_ = sTaskName;

            errorCode_ = ec;
            loggingMonitor_ = ms_loggingmonitor.getDefaultMonitor();
            if (!errorCode_.TryGetErrorLevel(ref severity_))
            {
                severity_ = ErrorSeverities_e.INFORMATION;
            }

            loggingMonitor_.logMessage(
                (ms_loggingmonitor.Level_e)severity_,
                ms_loggingmonitor.Source_e.DISTILLERGUI,
                (int)ec,
                String.Format(gui.resources.Purifier.IDS_STARTING_TASK,
                    sTaskName_),
                0,
                srcFileName, srcFileLineNum);
        }

        /// <summary>
        /// Same as the first constructor, but logs to the given monitor.
        /// </summary>
        public TaskTimer(String sTaskName,
            ms_loggingmonitor monitor,
            ErrorCodes_e ec = ErrorCodes_e.PROFILING_TIME,
            [CallerFilePath] string srcFileName = "", 
            [CallerLineNumber] int srcFileLineNum = 0)
        {
            stopWatch_ = Stopwatch.StartNew();

            sTaskName_ = sTaskName;

            errorCode_ = ec;
            if (!errorCode_.TryGetErrorLevel(ref severity_))
            {
                severity_ = ErrorSeverities_e.INFORMATION;
            }

            loggingMonitor_ = monitor;

            loggingMonitor_.logMessage(
                (ms_loggingmonitor.Level_e)severity_,
                ms_loggingmonitor.Source_e.DISTILLERGUI,
                (int)ec,
                String.Format(gui.resources.Purifier.IDS_STARTING_TASK,
                    sTaskName_),
                0,
                srcFileName, srcFileLineNum);
        }

        /// <summary>
        /// To log the amount of elapsed time occurred inside of the
        /// given using block.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // stopWatch_ is nulled after logging, so a second Dispose writes nothing.
                if (stopWatch_ != null)
                {
                    stopWatch_.Stop();
                    // Resolution is whole milliseconds: 1234 ms gives 1.234 and the message "name
                    // := 1.234 s". The format drops trailing zeros, so 2000 ms gives "name := 2
                    // s".
                    double timeInSeconds = stopWatch_.ElapsedMilliseconds / 1000.0;
                    String sLogMessage = 
                        String.Format("{0} := {1:#######0.######} s", sTaskName_, timeInSeconds);
                    loggingMonitor_.logMessage(
                        (ms_loggingmonitor.Level_e)severity_,
                        ms_loggingmonitor.Source_e.DISTILLERGUI,
                        (int)this.errorCode_, sLogMessage);
                    stopWatch_ = null;
                    sTaskName_ = null;
                }
            }
        }
    }

    public sealed class WaitAndTaskTimer : IDisposable
    {
        private TaskTimer timer_;
        private WaitCursor cursor_;

        internal WaitCursor Cursor { get { return cursor_; } }

        public WaitAndTaskTimer(String sTaskName,
            ms_loggingmonitor monitor,
            ErrorCodes_e ec = ErrorCodes_e.PROFILING_WAIT_TIME)
        {
            // File and line are not passed on, so the start message records this constructor's
            // location rather than its caller's.
            timer_ = new TaskTimer(sTaskName, monitor, ec);
            cursor_ = new WaitCursor();
        }

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is disposed first, so the logged time ends before the cursor is
                // disposed.
                timer_.Dispose();
                cursor_.Dispose();
            }
        }
    }

    class TableNumberValueConverter : IValueConverter
    {
        public GeneralPreferences Preferences
        {
            get;
            set;
        }

        /// <summary>
        /// Formats a double through Preferences.FormatTableNumber; null, non-double values or
        /// missing preferences give an empty string.
        /// </summary>
        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Preferences != null)
            {
                if (value != null && value is double)
                {
                    return Preferences.FormatTableNumber((double)value);
                }
                else if (value is double?)
                {
                    if ((value as double?).HasValue)
                    {
                        return Preferences.FormatTableNumber(
                            (value as double?).Value);
                    }
                }
                
                return String.Empty;
            }

            return String.Empty;
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString().ToDouble();
        }
    }

    class ChargeStateValueConverter : IValueConverter
    {
        /// <summary>
        /// Set once Convert has seen an int. Only then does ConvertBack turn strings back into
        /// ints; otherwise values pass through unchanged.
        /// </summary>
        private bool isInt_ = false;

        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                isInt_ = true;
                if ((int)value == 0)
                {
                    // A zero charge is shown as "Mr" instead of a signed number.
                    return "Mr";
                }
                // The sign follows the number, for example 2 becomes "2+" and -2 becomes "2-".
                return String.Format("{0}{1}", Math.Abs((int)value), ((int)value) > 0 ? "+" : "-");
            }

            return value;
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (isInt_)
            {
                if (value is int)
                {
                    return value;
                }
                else if (value is String && (value as String).Length > 0)
                {
                    // Drops the last character, the sign, and parses the rest. For example, "3-"
                    // gives 3, which is negated to -3 below, while "2+" stays 2.
                    int chargeState = (value as String).Substring(0, (value as String).Length - 1).ToInt();
                    if ((value as string).EndsWith("-") && chargeState > 0)
                    {
                        chargeState *= -1;
                    }
                    return chargeState;
                }
            }

            return value;
        }
    }
}

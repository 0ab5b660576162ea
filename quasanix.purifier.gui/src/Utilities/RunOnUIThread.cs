/*
 * Runs a delegate on the UI thread and hands its result back to a waiting caller. A ThreadBase
 * worker runs RunThread, which calls UIMethod directly when already on the UI thread and otherwise
 * passes it to the application's InvokeOnUIThread; setting Result also sets IsFinished. The static
 * Run and RunActionOnUIThread start such a worker and poll IsFinished every 100 ms, giving up with
 * a shutdown error when the environment is closing. Both skip the worker entirely when called on
 * the UI thread. Failures end as default(T) or false instead of reaching the caller.
 */
using quasanix.purifier_api.errors;
using System;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.Utils;
using System.Threading.Tasks;
using quasanix.purifier_api.internalclasses;
using Microsoft.DwayneNeed.Interop;
using quasanix.msparser;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui.Utilities
{
    public class RunOnUIThread<T> : ThreadBase
    {
        /// <summary>
        /// Each flag has its own lock, and Result's setter releases the result lock before taking
        /// the finished lock, so the two are never held together.
        /// </summary>
        private Object finishedLock_= new Object();
        private Object resultLock_=new Object();

        private bool finished_;

        private IPurifierGUIApplication application_;
        private T result_;

        private object[] methodParameters_;

        /// <summary>
        /// An optional error handler. If supplied, any exceptions in the background thread will be converted to a PurifierApiInternalException,
        /// and the error code/message added to the provided error handler.
        /// </summary>
        public ErrorHandler ErrorHandler { get; set; }

        public T Result
        {
            get
            {
                lock (resultLock_)
                {
                    return result_;
                }
            }
            // The job is marked finished only after the value is stored, so a poller that sees
            // IsFinished true reads the new result. Each branch of RunThread sets Result, directly
            // or in the dispatched delegate, and the catch sets it too.
            private set
            {

                lock (resultLock_)
                {
                    result_ = value;

                }

                IsFinished = true;

            }
        }

        public UIMethod<T> UIMethod { get; set; }

        public bool IsFinished
        {
            get
            {
                lock (finishedLock_)
                {
                    return finished_;
                }
            }
            private set
            {

                lock (finishedLock_)
                {
                    finished_ = value;
                }

            }
        }

        public RunOnUIThread(IPurifierGUIApplication application, UIMethod<T> method, params object[] parameters)
        {
            UIMethod = method;
            application_ = application;
            methodParameters_ = parameters;
        }

        /// <summary>
        /// Exceptions are caught here. With an ErrorHandler attached, they are converted and their
        /// code and message recorded; in every case the result falls back to default(T), for
        /// example 0 for int or false for bool.
        /// </summary>
        public override void RunThread()
        {
            try
            {
                if (UIMethod != null)
                {
                    if (GUIUtils.IsUIThread)  //already on the UI thread 
                    {
                        Result = UIMethod(methodParameters_);
                    }
                    else
                    {
                        //need to dispatch job to the UI thread
                        application_.InvokeOnUIThread(delegate
                        {
                            Result = UIMethod(methodParameters_);
                        });
                    }
                }
                else
                {
                    //just in case this is ever surfaced anywhere 
                    Result = default(T);

                }
            }
            catch (Exception ex)
            {
                if (ErrorHandler != null)
                {
                    var purifierException = ex.ToPurifierException();
                    ErrorHandler.addError(purifierException.ErrorCode, purifierException.Message);
                }
                Result = default(T);
            }
        }

        /// <summary>
        /// This method allows for the execution of a method, returning it's return type.It blocks the calling thread and returns the value.
        /// </summary>
        public static T Run(IPurifierGUIApplication application, UIMethod<T> method, params object[] parameters)
        {
            // On the UI thread the method runs at once, because polling there would hold the
            // thread the worker needs. Otherwise the caller waits in 100 ms steps until the worker
            // finishes, then joins it. A shutdown while waiting throws ERR_SHUTDOWN, which the
            // catch logs as a plain message; other exceptions are logged in full. Both cases
            // return default(T).
            try
            {
                var runOnUiThread = new RunOnUIThread<T>(application, method, parameters);
                if (GUIUtils.IsUIThread)
                {
                    runOnUiThread.Result = method(parameters);
                    return runOnUiThread.Result;
                }

                runOnUiThread.Start();
                while (!runOnUiThread.IsFinished)
                {
                    //this is to prevent hanging
                    if (PurifierApiEnvironment.IsShuttingDown)
                    {
                        throw ErrorCodes_e.ERR_SHUTDOWN.GenerateException();
                    }
                    Task.Delay(100).Wait();
                }
                runOnUiThread.Join();
                return runOnUiThread.Result;
            }
            catch (Exception ex)
            {

                if (ex is PurifierApiInternalException &&
                    (ex as PurifierApiInternalException).ErrorCode == ErrorCodes_e.ERR_SHUTDOWN)
                {
                    PurifierApiEnvironment.LoggingMonitor.LogMessage(ex.Message,
                       ms_loggingmonitor.Source_e.PURIFIERAPI, ms_loggingmonitor.Level_e.ERROR);
                }
                else
                {
                    PurifierApiEnvironment.LoggingMonitor.LogException( ex,ms_loggingmonitor.Source_e.PURIFIERAPI,PurifierApiEnvironment.IsLogExceptionStackTrace);
                }

                return default(T);
            }


        }


        /// <summary>
        /// This method allows for the execution of an action, on the UI thread. It will block the current thread until execution has finished.
        /// </summary>
        /// <param name="disableUI">Whether to disable the UI </param>
        public static bool RunActionOnUIThread(IPurifierGUIApplication application, Action action,
            bool disableUI = true)
        {
            // On the UI thread the action runs directly and the UI is not disabled. Otherwise the
            // action and the disableUI flag become runAction's parameters 0 and 1, and the caller
            // waits as in Run. Any exception, including the shutdown error, is logged through the
            // application and returns false.
            try
            {
                if (GUIUtils.IsUIThread)
                {
                    action();
                    return true;
                }

                var runOnUiThread = new RunOnUIThread<bool>(application, runAction, action, disableUI);
                runOnUiThread.Start();
                while (!runOnUiThread.IsFinished)
                {
                    //this is to prevent hanging
                    if (PurifierApiEnvironment.IsShuttingDown)
                    {
                        throw ErrorCodes_e.ERR_SHUTDOWN.GenerateException();
                    }
                    Task.Delay(100).Wait();
                }
                runOnUiThread.Join();
                return runOnUiThread.Result;
            }
            catch (Exception ex)
            {
                application.LoggingMonitor.LogException( ex,ms_loggingmonitor.Source_e.PURIFIERAPI,PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads parameters[1] as the disableUI flag. The main window is disabled only when that
        /// flag is set and the window is enabled now. It is re-enabled in finally under the same
        /// condition, so a window that was already disabled stays disabled. An exception from the
        /// action is logged and gives false.
        /// </summary>
        private static bool runAction(params object[] parameters)
        {
            var isActionThreaded = (bool)parameters[1];
            var isUIEnabled = PurifierGUISettings.PurifierApplication.ApplicationMainWindow.IsEnabled;

            //before executing one more action on the ui - we disable the UI
            if (isActionThreaded &&isUIEnabled)
            {
                PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
            }
            try
            {
                (parameters[0] as Action)();
                return true;
            }
            catch (Exception ex)
            {
                PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException( ex,ms_loggingmonitor.Source_e.PURIFIERAPI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
            finally
            {
                if (isActionThreaded && isUIEnabled)
                {
                    PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                }
            }

        }
    }
}

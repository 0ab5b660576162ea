using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.web;
using PurifierApiExtensionMethods;
using System;
using System.Reflection;
using System.Timers;

namespace quasanix.purifier_api.Settings
{    
    /// <summary>
    /// This class will periodically check the settings on the local machine to see if it is time to check
    /// the update server to see if there is an update available.
    /// </summary>
    public class UpdateServer : ErrorHandler, IDisposable

    {
        #region Enums
        /// <summary>
        /// Enum for update interval indexes (must order corectly with updateIntervals_).
        /// </summary>
        private enum UpdateIntervalIndexes_e
        {
            /// <summary>
            /// Values are indexes into updateIntervals_, so each member must keep the position of
            /// its matching text there; UpdateCheckIntervalDays casts the vocabulary index straight
            /// to this enum.
            /// </summary>
            OneDay = 0,
            ThreeDays = 1,
            TenDays = 2,
            OneMonth = 3,
            ThreeMonths = 4,
            Never = 5
        }
        #endregion

        #region Delegates & Events
        /// <summary>
        /// Delegate for the UpdateServer check event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public event EventHandler CheckUpdateServer;
        #endregion Delegates & Events

        #region Static and Constant Fields
        /// <summary>
        /// Controlled vocabulary for update server check intervals.
        /// </summary>
        private static ControlledVocabulary registryUpdatePeriodValues_;

        /// <summary>
        /// Updates are checked this often
        /// </summary>
        private static string[] updateIntervals_ = new string[]
        {
            "1 day",
            "3 days",
            "10 days",
            "1 month",
            "3 months",
            "Never"
        };
        #endregion

        #region Non Static Fields
        /// <summary>
        /// Kept at day precision in the registry as "dd-MM-yyyy", so the time of day is lost once
        /// the value is read back on the next start.
        /// </summary>
        private DateTime lastChecked_;
        private string checkFrequency_;
        private bool backgroundCheck_;
        private System.Timers.Timer timer_;
        private string updateURL_;
        private ErrorHandler errorHandler_;
        private bool updateAvailable_;
        #endregion

        #region PublicStaticProperties
        /// <summary>
        /// Static controlled vocabulary containing available update intervals.
        /// </summary>
        public static ControlledVocabulary UpdateIntervalCV
        {
            get
            {
                // Built lazily on first use and shared by every instance; the check is not locked,
                // so two threads arriving first could each build one.
                if (registryUpdatePeriodValues_ == null)
                {
                    registryUpdatePeriodValues_ = new ControlledVocabulary(updateIntervals_, "Update check periods");
                }

                return registryUpdatePeriodValues_;
            }
        }
        #endregion PubicStaticProperties

        #region PublicProperties
        /// <summary>
        /// The software product (e.g. distiller).
        /// </summary>
        public string Product { get; private set; }

        /// <summary>
        /// Is an update available
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                return updateAvailable_;
            }

            set
            {
                // Only the in-memory flag changes; unlike the other settings this value is never
                // written to the registry.
                if (updateAvailable_ != value)
                {
                    updateAvailable_ = value;
                }
            }
        }

        /// <summary>
        /// Whether the check to server has gone beyond the check frequency.
        /// </summary>
        public bool IsCheckNow
        {
            get
            {
                // Worked out again on every read from LastChecked and the interval, so it can
                // change between two reads with no setter being called.
                return CheckNow();
            }
        }

        /// <summary>
        /// Whether the application will check with the update server in the background and will notify the user
        /// if a new version is available.
        /// </summary>
        public bool IsBackgroundCheck
        {
            get
            {
                return backgroundCheck_;
            }

            private set
            {
                if (backgroundCheck_ != value)
                {
                    backgroundCheck_ = value;
                    // Reads the registry before writing so an unchanged value causes no write; the
                    // value is stored as 1 or 0.
                    if (RegistryHelper.ReadInt("Update", "BackGround", 0) !=
                        backgroundCheck_.ToOneOrZero().ToInt())
                    {
                        RegistryHelper.WriteInt("Update", "BackGround",
                            backgroundCheck_.ToOneOrZero().ToInt());
                    }
                }
            }
        }

        /// <summary>
        /// The local register stored value indicating when we will need to check for the next update.
        /// </summary>
        public string UpdateCheckInterval
        {
            get
            {
                return checkFrequency_;
            }

            private set
            {
                // A value that is not one of the vocabulary entries is dropped silently and the
                // previous interval is kept, including null on first use.
                if (checkFrequency_ != value)
                {
                    if (UpdateIntervalCV.IsAccessionInCV(value))      // Is it a valid value.                
                    {
                        checkFrequency_ = value;
                        // The registry is only written when it differs from the accepted value, so
                        // a stored valid value is never rewritten on start-up.
                        if (RegistryHelper.ReadString("Update", "Interval", "") != checkFrequency_)
                        {
                            RegistryHelper.WriteString("Update", "Interval", checkFrequency_);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The number of days on which to check for a new update.
        /// </summary>
        public int? UpdateCheckIntervalDays
        {
            get
            {
                // An unknown or null interval gives -1 here, and the method then returns null,
                // which means no check is ever due.
                int indexIntervalText = UpdateIntervalCV.IndexOf(UpdateCheckInterval);
                if (indexIntervalText > -1)
                {
                    switch ((UpdateIntervalIndexes_e)indexIntervalText)
                    {
                        case UpdateIntervalIndexes_e.OneDay:
                            return 1;
                        case UpdateIntervalIndexes_e.ThreeDays:
                            return 3;
                        case UpdateIntervalIndexes_e.TenDays:
                            return 10;
                        case UpdateIntervalIndexes_e.OneMonth:
                            // Months are treated as fixed day counts: "1 month" is 30 days and "3
                            // months" is 91 days, so the calendar month length is ignored.
                            return 30;
                        case UpdateIntervalIndexes_e.ThreeMonths:
                            return 91;
                        // "Never" lands here and gives null, which GetNextCheckDate and CheckNow
                        // read as never checking.
                        default:
                            break;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The date we last checked the update server.
        /// </summary>
        public DateTime LastChecked
        {
            get
            {
                return lastChecked_;
            }

            private set
            {
                // Setting the same DateTime again does nothing; a value that differs only in time
                // of day still rewrites the registry only when the day text differs.
                if (lastChecked_ != value)
                {
                    lastChecked_ = value;

                    string regValue = RegistryHelper.ReadString("Update", "LastCheck", "");
                    // Fixed day-month-year format so the constructor's ParseExact can read it back
                    // whatever the machine culture is.
                    string lastCheckedText = lastChecked_.ToString("dd-MM-yyyy");

                    if (regValue != lastCheckedText)
                    {
                        RegistryHelper.WriteString("Update", "LastCheck", lastCheckedText);
                    }
                }
            }
        }
        #endregion

        #region PublicConstructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="product"></param>
        private UpdateServer(string product = "Distiller")
        {
            Product = product;
            updateURL_ = PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.UpdatesURL);
            errorHandler_ = ErrorHandlerHelper.CreateErrorHandler();
            // The stored flag is read first; when no flag is stored yet, background checking is
            // turned on and 1 is written back.
            IsBackgroundCheck = (RegistryHelper.ReadInt("Update", "BackGround", 0) == 1);
            if (RegistryHelper.ReadInt("Update", "BackGround", -1) == -1)
            {
                IsBackgroundCheck = true;
            }

            // When no interval is stored the default is "3 months", taken by index so it stays in
            // step with the enum.
            UpdateCheckInterval = RegistryHelper.ReadString("Update", "Interval", updateIntervals_[(int)UpdateIntervalIndexes_e.ThreeMonths]);
            
            // On a first run with no stored date, the creation time of the running assembly stands
            // in as the last check, so the first check falls one interval after install.
            string lastCheckDateText = RegistryHelper.ReadString("Update", "LastCheck", File.GetCreationTime(Assembly.GetExecutingAssembly().Location).ToString("dd-MM-yyyy"));
            if (!lastCheckDateText.IsNullOrWhiteSpace())
            {
                // ParseExact throws if the stored text is not in "dd-MM-yyyy" form, so a
                // hand-edited registry value makes construction fail.
                LastChecked = DateTime.ParseExact(lastCheckDateText, "dd-MM-yyyy", null);
            }
        }
        #endregion

        #region PublicFunctions
        /// <summary>
        /// See if the current time has passed the next check date.
        /// </summary>
        /// <returns></returns>
        public bool CheckNow()
        {
            bool ret = false;
            DateTime? nextDate = GetNextCheckDate();
            if (nextDate != null)
            {
                // Strictly later than the next date: a check due exactly now is not run until the
                // next call.
                if (DateTime.Compare(DateTime.Now, (DateTime)nextDate) > 0)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Skip the check this time.
        /// </summary>
        public void SkipCheck()
        {
            // Moves the last check to today so the next check falls one full interval from now.
            LastChecked = DateTime.Now;
        }

        /// <summary>
        /// Calculates the next new check date.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetNextCheckDate()
        {
            DateTime? nextCheck = null;
            int? checkFrequency = UpdateCheckIntervalDays;
            if (checkFrequency != null)
            {
                // Example: last checked 1 March with "10 days" gives 11 March; with "Never" there
                // is no next date.
                nextCheck = LastChecked.AddDays((int)checkFrequency);
            }

            return nextCheck;
        }

        /// <summary>
        /// Asks the server if there is an update available, if there is it returns true as an out parameter productURL will be set 
        /// to the URI that can be used to download the update from this server.
        /// </summary>
        /// <param name="productURL"></param>
        /// <returns></returns>
        public bool UpdateAvailable(out string productURL)
        {
            // Errors from an earlier call are cleared first so that isValid after this call shows
            // only this attempt.
            if (!isValid())
            {
                clearAllErrors();
            }

            productURL = string.Empty;
            bool ret = false;

            UriBuilder updateServerUri = UrlHelper.BuildUri(string.Format(updateURL_, Product.ToLower(), PurifierApiEnvironment.Version.ToString(4)));
            ms_connection_settings settings = UrlHelper.GetConnectionSettings(updateServerUri.Uri);

            string productURLFromServer;

            ms_http_helper_return retValue = UrlHelper.DownloadTextPage(updateServerUri.Uri, "", settings, out productURLFromServer);
            if (retValue.isOk())
            {
                string inProductURL = productURLFromServer.ToLower();
                // Any successful reply that does not start with an http or https address counts as
                // no update, so an empty page or plain text means up to date.
                ret = inProductURL.StartsWith("http://") || inProductURL.StartsWith("https://");
                if (ret)
                {
                    productURL = productURLFromServer.Trim();
                }
                // Only a successful reply moves LastChecked; after a failed request the check
                // stays due and is tried again on the next tick.
                LastChecked = DateTime.Now;
            }
            else
            {
                // A failed request is recorded as an error and reported as no update.
                addError(ErrorCodes_e.ERR_HTTP_ERROR_CODE, updateServerUri.Host, retValue.getErrorText(), retValue.getHttpStatusCode());
            }

            // Set on every call, so a later failed or empty reply clears an earlier true.
            IsUpdateAvailable = ret;
            return ret;
        }

        /// <summary>
        /// Updates the user's settings.
        /// </summary>
        /// <param name="updateCheckFrequency"></param>
        /// <param name="checkInBackground"></param>
        public void UpdateServerSettings(string updateCheckFrequency, bool checkInBackground)
        {
            // An interval outside the vocabulary is ignored by the setter, but the background flag
            // is still applied.
            UpdateCheckInterval = updateCheckFrequency;
            IsBackgroundCheck = checkInBackground;
        }

        /// <summary>
        /// Returns a new update server object.
        /// </summary>
        /// <returns></returns>
        internal static UpdateServer CreateUpdateServer()
        {
            return (new UpdateServer("Distiller"));
        }
        #endregion

        #region Timer Handling
        /// <summary>
        /// Start the timer and check for update right away, if forceCheck is true we will check for updates right away.
        /// </summary>
        /// <param name="forceCheck"></param>
        public void StartTimer(bool forceCheck = false)
        {
            bool checkNow = false;
            if (timer_ == null)
            {
                timer_ = new System.Timers.Timer();

                // Ticks once a day (86,400,000 ms); whether the server is asked on a tick is
                // decided by the stored interval, not by the tick.
                timer_.Interval = 1000 * 3600 * 24;
                timer_.Elapsed += checkForUpdate_Background;
                timer_.Enabled = true;
                checkNow = true;
            }
            else
            {
                if (!timer_.Enabled)
                {
                    timer_.Enabled = true;
                    checkNow = true;
                }
            }

            //if we would not normally start a timer, but we are forcing a check then we will check now.
            if (!checkNow)
            {
                if (forceCheck)
                {
                    checkNow = true;
                }
            }

            //Force a check update now.
            if (forceCheck)
            {
                // Only the field is reset, not the registry, so a forced check is due right away
                // but the stored last date is kept until a reply arrives.
                lastChecked_ = DateTime.MinValue;
            }

            if (checkNow)
            {
                // Runs on the calling thread, so the first check and any network wait block
                // StartTimer; later ticks run on a thread pool thread.
                checkForUpdate_Background(timer_, null);
            }
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void StopTimer()
        {
            if (timer_ != null)
            {
                if (timer_.Enabled)
                {
                    // The timer is kept and only disabled, so StartTimer can restart it and check
                    // again at once.
                    timer_.Enabled = false;
                }
            }
        }
        #endregion Timer Handling

        #region DISTILLER_ERROR_HANDLING
        /// <summary>
        /// Associates a logging monitor with this object.
        /// </summary>
        /// <param name="monitor"></param>
        public void setLoggingMonitor(ms_loggingmonitor monitor)
        {
            errorHandler_.setLoggingMonitor(monitor);
        }

        /// <summary>
        /// Gets the logging monitor associated with this object.
        /// </summary>
        /// <returns></returns>
        public ms_loggingmonitor getLoggingMonitor()
        {
            return (errorHandler_.getLoggingMonitor());
        }

        /// <summary>
        /// Checks for error state.
        /// </summary>
        /// <returns></returns>
        public bool isValid()
        {
            return (errorHandler_.isValid());
        }

        /// <summary>
        /// Return alast error code.
        /// </summary>
        /// <returns></returns>
        public int getLastError()
        {
            return (errorHandler_.getLastError());
        }

        /// <summary>
        /// Return last error string.
        /// </summary>
        /// <returns></returns>
        public string getLastErrorString()
        {
            return (errorHandler_.getLastErrorString());
        }

        /// <summary>
        /// Number of errors held in error adaptor.
        /// </summary>
        /// <returns></returns>
        public int getNumberOfErrors()
        {
            return (errorHandler_.getNumberOfErrors());
        }

        /// <summary>
        /// Get severity for the specified error.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public ms_loggingmonitor.Level_e getErrorSeverity(int num = -1)
        {
            return (errorHandler_.getErrorSeverity(num));
        }

        /// <summary>
        /// Clears all the errors in the handler.
        /// </summary>
        public void clearAllErrors()
        {
            errorHandler_.clearAllErrors();
        }

        /// <summary>
        /// Returns an error code that corresponds to the given error.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public int getErrorNumber(int num = -1)
        {
            return (errorHandler_.getErrorNumber(num));
        }

        /// <summary>
        /// Returns the error string that corresponds to the given error state.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string getErrorString(int num = -1)
        {
            return (errorHandler_.getErrorString(num));
        }

        /// <summary>
        /// Get combine repeats of same error
        /// </summary>
        /// <returns></returns>
        public bool isCombineRepeats()
        {
            return (errorHandler_.isCombineRepeats());
        }

        /// <summary>
        /// Set to combine repeats of same error
        /// </summary>
        public void setCombineRepeats(bool flag)
        {
            errorHandler_.setCombineRepeats(flag);
        }

        /// <summary>
        /// Addd an error to this error handler.
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="substitutions"></param>
        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            errorHandler_.addError(ec, substitutions);
        }

        /// <summary>
        /// Adds an error with the specified error code and message.
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="message"></param>
        public void addError(ErrorCodes_e ec, string message)
        {
            errorHandler_.addError(ec, message);
        }

        /// <summary>
        /// Receives errors from mdro.
        /// </summary>
        /// <param name="eSeverity"></param>
        /// <param name="lMsgId"></param>
        /// <param name="sMessage"></param>
        /// <param name="lContextId"></param>
        public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
        }
        #endregion DISTILLER_ERROR_HANDLING

        #region Private Functions
        /// <summary>
        /// Event handler that checks the server for updates once the check interval has passed, 
        /// and raises the CheckUpdateServer event when the user should be notified.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkForUpdate_Background(Object sender, ElapsedEventArgs e)
        {
            // Read once so the due state cannot change partway through this handler.
            bool IsCheckingNow = IsCheckNow;
            bool runContinueCode = false;
            string productURL;
            if (IsCheckingNow)
            {
                // With background checking on, subscribers are told only when the server reports
                // an update; with it off they are told whenever a check is due, without asking the
                // server.
                if (IsBackgroundCheck)
                {
                    runContinueCode = UpdateAvailable(out productURL);
                }
                else
                {
                    runContinueCode = true;
                }
            }

            if (runContinueCode)
            {
                // The event is raised on whichever thread ran the handler, so subscribers that
                // touch UI must marshal it themselves.
                if (CheckUpdateServer != null)
                {
                    CheckUpdateServer.Invoke(this, new EventArgs());
                }
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing; the timer is stopped before disposal so no
            // further ticks are queued.
            if (!disposedValue)
            {
                if (disposing)
                {
                    //Stop the timer.
                    if (timer_ != null)
                    {
                        timer_.Stop();
                        timer_.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}

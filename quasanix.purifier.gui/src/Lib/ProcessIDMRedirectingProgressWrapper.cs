using quasanix.purifier_api.progress;
using System;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Specialized Purifier wrapper that accommodates the way IDM works.
    /// </summary>
    class ProcessIDMRedirectingProgressWrapper : PurifierRedirectingProgressWrapper
    {
        /// <summary>
        /// Never assigned in this class, so the two pump checks below stay inactive unless it gets
        /// a value.
        /// </summary>
        private long? lastDataSourceId_ = null;

        /// <summary>
        ///  Gets or sets the percentage contribution of progress per peak list
        /// </summary>
        internal double PercentagePerProject { get; set; }
        
        public ProcessIDMRedirectingProgressWrapper(int noTasks, string name, string secondaryName, bool showCancel = true, bool showTotalProgress = false, IPurifierGUIApplication application = null, params string[] secondaryNames) : 
            base(noTasks, name, secondaryName, showCancel, showTotalProgress, application, secondaryNames)
        {
        }

        /// <summary>
        /// Order matters: messages about opening data sources are dropped before anything else,
        /// then the secondary bar's visibility is settled, and only then does the base class route
        /// the update.
        /// </summary>
        protected override void childTask_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            // Ignore spawned progress calls from Open Data Source
            if (e.Message == "Opening data source(s)")
            {
                // Do nothing
                return;
            }

            // If the pump no longer tracks the last data source id, the secondary bar is switched
            // off, so stale secondary output stops once that work has ended.
            if (lastDataSourceId_.HasValue)
            {
                if (!PurifierProgressPump.GetDefaultProgressPump().IsProgressIdActive(lastDataSourceId_.Value))
                {
                    ShowSecondaryProgress = false;
                }
            }

            // Make sure we turn off the secondary progress if the total is complete (catches race conditions)
            if (isSecondary(e) == true)
            {
                // A Complete status on a secondary item hides the bar. Any other status shows it
                // again, which the base handler needs because it only routes to the secondary bar
                // while ShowSecondaryProgress is true.
                if (e.Status == ProgressStatus.Complete)
                {
                    ShowSecondaryProgress = false;
                }
                else
                {
                    ShowSecondaryProgress = true;
                }
            }

            // Pass on to the main handler
            base.childTask_ProgressUpdated(sender, e);
        }

        /// <summary>
        /// Handle progress updates from IDMDataRedirector
        /// </summary>
        /// <param name="sPercentComplete">Percentage complete</param>
        /// <param name="bFinished">Whether the task has finished</param>
        /// <param name="sMessage">Message for the task</param>
        /// <param name="lContextId">Context ID</param>
        public override void MDRO_OnProgressUpdate(short sPercentComplete, bool bFinished, String sMessage, Int32 lContextId)
        {
            // Saving messages are also reported as task 1 of the aggregate, with the total
            // percentage taken from AdjustChildTotalPercentageHandler. Every message, including
            // this one, is then passed to the base handler as well.
            if (sMessage == "Saving peak lists")
            {
                base.UpdateProgress(1, sPercentComplete, (short)AdjustChildTotalPercentageHandler(this, null, null), false, sMessage, ProgressStatus.InProgress);
            }
            base.MDRO_OnProgressUpdate(sPercentComplete, bFinished, sMessage, lContextId);
        }

        /// <summary>
        /// Runs the same pump check as childTask_ProgressUpdated before the base update, so direct
        /// updates also hide a finished secondary bar.
        /// </summary>
        protected override void UpdateProgress(object sender, purifier_api.progress.ProgressEventArgs e)
        {
            if (lastDataSourceId_.HasValue)
            {
                if (!PurifierProgressPump.GetDefaultProgressPump().IsProgressIdActive(lastDataSourceId_.Value))
                {
                    ShowSecondaryProgress = false;
                }
            }

            // Pass on to the main handler
            base.UpdateProgress(sender, e);
        }
    }
}

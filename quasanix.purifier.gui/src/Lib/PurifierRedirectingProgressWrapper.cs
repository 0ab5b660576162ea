using quasanix.purifier_api;
using quasanix.purifier_api.progress;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// A redirectable aggregate class. By default this will represent progress for calls to Purifier's primary progress bar,
    /// but it can be re-mapped for the purposes of separate progress bars, for example when  we use IDM to process input peak lists
    /// that can only process one file at a time (but we still want Purifier's progress bar to show the processing of a set
    /// of input peak List).
    /// </summary>
    public class PurifierRedirectingProgressWrapper : PurifierAggregatingProgressWrapper
    {
        /// <summary>
        /// Hashset containing names that should used the secondary progress
        /// </summary>
        private HashSet<string> secondaryNames_;
        /// <summary>
        /// Application
        /// </summary>
        private IPurifierGUIApplication application_;

        /// <summary>
        /// The setter only acts on a real change. Hiding also collapses the secondary grid in the
        /// dialog. Showing does not make it visible again; that happens in UpdateSecondaryProgress
        /// when the next secondary update arrives.
        /// </summary>
        internal bool ShowSecondaryProgress
        {
            get { return showSecondaryProgress_; }
            set
            {
                if (showSecondaryProgress_ != value)
                {
                    showSecondaryProgress_ = value;
                    // Display dims this when hidden, but we'll hide it too
                    if (!showSecondaryProgress_ && application_ != null && application_.ProgressDialog != null)
                    {
                        application_.ProgressDialog.SecondaryProgressGridVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="noTasks"></param>
        /// <param name="name"></param>
        /// <param name="showCancel"></param>
        /// <param name="showTotalProgress"></param>
        /// <param name="application">Purifier application</param>
        public PurifierRedirectingProgressWrapper(int noTasks, string name, bool showCancel = true, bool showTotalProgress = false, IPurifierGUIApplication application = null)
            : base(noTasks, name, showCancel, showTotalProgress)
        {
            application_ = application;
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="noTasks"></param>
        /// <param name="name"></param>
        /// <param name="secondaryName"></param>
        /// <param name="showCancel"></param>
        /// <param name="showTotalProgress"></param>
        /// <param name="application">Purifier application</param>
        /// <param name="secondaryNames">Secondary names to track</param>
        public PurifierRedirectingProgressWrapper(int noTasks, string name, string secondaryName,  bool showCancel = true, bool showTotalProgress = false, IPurifierGUIApplication application = null, params string[] secondaryNames)
            : base(noTasks, name, showCancel, showTotalProgress)
        {
            application_ = application;
            // The set is created even when no names are given, so a null secondaryNames_ marks a
            // wrapper built by another constructor.
            secondaryNames_ = new HashSet<string>();

            // Handle the first mandatory name
            if(!secondaryName.IsNullOrWhiteSpace())
            {
                secondaryNames_.Add(secondaryName);
            }

            // Handle the params in an array
            if (secondaryNames != null)
            {
                // Entries in the params array are added without the whitespace check used for the
                // first name, so blank strings can end up in the set. Duplicates are merged by the
                // HashSet.
                foreach (string parsedSecondaryName in secondaryNames)
                {
                    secondaryNames_.Add(parsedSecondaryName);
                }
            }

            // Only relevant if we actually have secondary names
            if(secondaryNames_.Count > 0)
            {
                // The bar starts enabled only when at least one name was given. With no names it
                // stays false and every update goes to the primary bar.
                ShowSecondaryProgress = true;
            }
        }

        /// <summary>
        /// Wrap an existing progress wrapper
        /// </summary>
        /// <param name="taskid">Parent ID</param>
        /// <param name="application">Purifier application</param>
        public PurifierRedirectingProgressWrapper(long taskid, IPurifierGUIApplication application = null)
            : base(taskid)
        {
            application_ = application;
        }

        /// <summary>
        /// Add a name which should be treated as secondary rather than primary progress
        /// </summary>
        /// <param name="name">Name to track</param>
        public void AddSecondaryProgressName(String name)
        {
            if(!name.IsNullOrWhiteSpace())
            {
                // The set is created on first use because the other constructors leave it null.
                if(secondaryNames_ == null)
                {
                    secondaryNames_ = new HashSet<string>();
                }

                secondaryNames_.Add(name);
            }
        }

        /// <summary>
        /// Remove any name which should be treated as secondary rather than primary progress
        /// </summary>
        public void ClearSecondaryNames()
        {
            // Clearing leaves ShowSecondaryProgress as it is, but with an empty set isSecondary
            // returns false, so later updates go to the primary bar.
            if(secondaryNames_ != null)
            {
                secondaryNames_.Clear();
            }
        }

        /// <summary>
        /// Handle progress updates, potentially redirected to the GUI secondary progress bar in IDMRedirectable cases
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Associated progress details</param>
        public void UpdateSecondaryProgress(object sender, ProgressEventArgs e)
        {
            // Catches an edge case when GUI has been unloaded
            try
            {
                // Visibility is set back to Visible on every secondary update because the
                // ShowSecondaryProgress setter may have collapsed the grid.
                if(application_ != null && application_.ProgressDialog != null)
                {
                    application_.ProgressDialog.SecondaryProgressGridVisibility = Visibility.Visible;
                    application_.ProgressDialog.Purifier_SecondaryOnProgressUpdate(sender, e);
                }
            }
            catch (IndexOutOfRangeException)
            {
                // The GUI may be about to unload
            }
        }

        /// <summary>
        /// Handle progress updates sent from child PurifierProgressWrapper objects
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">associated progress details</param>
        protected override void childTask_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            // Check whether this is a known project we should treat as our secondary progress, if it is, handle on a different progress 
            // bar in GUI
            bool isSecondaryProject = false;
            // Secondary routing needs both a name set and the bar switched on. When the bar is
            // hidden, even updates with matching names go to the primary aggregate.
            if (secondaryNames_ != null && ShowSecondaryProgress)
            {
                try
                {
                    // A null result from isSecondary, meaning the lookup failed, counts as not
                    // secondary, so the update falls through to the primary bar.
                    if (isSecondary(e) == true)
                    {
                        isSecondaryProject = true;
                    }
                }
                catch
                {
                    // Fail silently
                }
            }
            
            if(isSecondaryProject)
            {
                UpdateSecondaryProgress(sender, e);
            }
            else
            {
                base.childTask_ProgressUpdated(sender, e);
            }
        }

        /// <summary>
        /// Returns true or false according to whether the pump's name for the item is in the set,
        /// or null if the lookup or the Contains call throws. A null set makes Contains throw, so
        /// this returns null for wrappers that have no names.
        /// </summary>
        protected bool? isSecondary(ProgressEventArgs e)
        {
            try
            {
                return secondaryNames_.Contains(Pump.GetProgressItemName(e.ProgressItemId));
            }
            catch
            {
                // Fail silently
                return null;
            }
        }
    }
}

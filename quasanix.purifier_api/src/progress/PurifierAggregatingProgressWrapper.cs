using System;
using System.Collections.Generic;
using System.ComponentModel;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.progress
{
    /// <summary>
    /// A progress wrapper which aggregates progress from multiple tasks which it creates
    /// itself or which are supplied to it by other functions.  Used to update the
    /// progress window for multiple PurifierProgressItems which should all be shown as
    /// one overall total progress item.
    /// </summary>
    public class PurifierAggregatingProgressWrapper : PurifierProgressWrapper
    {
        /// <summary>
        /// A function that can calculate the overall percentage
        /// completed accounting for sub-subtasks (progress items
        /// inside progress items).
        /// </summary>
        public Events.AdjustTotalPercentageHandler AdjustChildTotalPercentageHandler { get; set; }

        /// <summary>
        /// the list of currently running progress items
        /// </summary>
        public List<long> ChildProgressIds
        {
            // Returns a snapshot taken under the lock so callers can iterate it while children are
            // added or removed.
            get
            {
                lock (lock_)
                {
                    var list = new List<long>();
                    if (childProgressIds_ != null)
                    {
                        list.AddRange(childProgressIds_);
                    }
                    return list;
                }
            }
        }

        protected HashSet<long> childProgressIds_;

        protected object lock_;

        /// <summary>
        /// Sticky flag: once set it is never cleared, and children raised later are cancelled as
        /// soon as they appear.
        /// </summary>
        protected LockableValue<bool> cancelRequested_ = new LockableValue<bool>(false);

        /// <summary>
        /// the details of all tasks which will be added
        /// </summary>
        protected List<Pair<string, StructPair<double, bool>>> subtaskDetails_ =
            new List<Pair<string, StructPair<double, bool>>>();

        /// <summary>
        /// the ids of the tasks to add - parallel to the
        /// contents of subtaskDetails_
        /// </summary>
        protected List<long?> subtaskIDs_ = new List<long?>();

        /// <summary>
        /// The name of the overall aggregated progress task.
        /// </summary>
        protected string name_;

        /// <summary>
        /// The child progress item whose progress is currently shown when running asynchronously.
        /// </summary>
        private LockableValue<long?> currentProgressId_ = new LockableValue<long?>(null);

        /// <summary>
        /// set to true if subtasks do async calcs - i.e. multiple subtasks can run simulteneously
        /// in different threads.
        /// </summary>
        public bool Asynchronous { get; set; }

        /// <summary>
        /// Whether to show the secondary progress items.
        /// </summary>
        protected bool showSecondaryProgress_;

        /// <summary>
        /// The current subtask being run.  If all subtask ids have been
        /// supplied then we can match them rather than by the fallback
        /// method of name.
        /// </summary>
        protected int currentSubtask_ = -1;

        /// <summary>
        /// Constructor - creates a new progress item to aggregate.
        /// </summary>
        /// <param name="noTasks">number of subtasks</param>
        /// <param name="name">name of the progress item</param>
        /// <param name="showCancel">whether to show the cancel button</param>
        /// <param name="showTotalProgress">whether to show the total progress</param>
        public PurifierAggregatingProgressWrapper(int noTasks, string name, bool showCancel = true,
            bool showTotalProgress = false)
            : base(noTasks, name, showCancel, showTotalProgress)
        {
            childProgressIds_ = new HashSet<long>();
            lock_ = new object();

            // Every item raised on the pump is offered to this wrapper, which adopts any item
            // without a parent as a child.
            Pump.ProgressItemRaised += purifierAggregatingProgressWrapper_ProgressItemRaised;

            // Listens to its own item so that a cancel on the aggregate is passed down to the
            // children.
            Pump.AddProgressChangedEventHandlerToTask(ProgressID, mainProgressItem_ProgressUpdated);

            name_ = name;
        }

        /// <summary>
        /// Constructor - creates an aggregator to handle an existing progress item.
        /// </summary>
        /// <param name="taskid">progress item id for the existing progress item</param>
        public PurifierAggregatingProgressWrapper(long taskid)
            : base(taskid)
        {
            childProgressIds_ = new HashSet<long>();
            lock_ = new object();

            Pump.ProgressItemRaised += purifierAggregatingProgressWrapper_ProgressItemRaised;

            Pump.AddProgressChangedEventHandlerToTask(ProgressID, mainProgressItem_ProgressUpdated);
        }

        /// <summary>
        /// Adds subtask details - the progress bars for the subtasks will not be shown until
        /// all subtask details have been added.
        /// </summary>
        /// <param name="progressItemName">the progress item name of the task</param>
        /// <param name="totalPercentage">what percentage of the overall progress it accounts for</param>
        public void AddChildProgressInformation(string progressItemName, double totalPercentage)
        {
            // StructPair is a value type, so the finished flag in this entry can only change by
            // writing the pair back into the list.
            subtaskDetails_.Add(new Pair<string, StructPair<double, bool>>(progressItemName,
                                                                           new StructPair<double, bool>(totalPercentage, false)));
            // Keeps subtaskIDs_ the same length as subtaskDetails_; the id is filled in when a
            // child with this name is raised.
            subtaskIDs_.Add(null);
        }

        /// <summary>
        /// Overrides the base version - as well as this progress wrapper being
        /// cancelled the wrapped child progress items should all be cancelled.
        /// </summary>
        public override void RequestCancellation()
        {
            // The cancel variable is so that cancellation flags are
            // only propagated once

            if (!cancelRequested_.Value)
                cancelRequested_.Value = true;

            // Children are copied first because SendCancelRequest raises events that can remove
            // children from the set during the loop.
            lock (lock_)
            {
                // copy list - cancel request triggers event
                foreach (var child in new List<long>(childProgressIds_))
                {
                    // Any progress items which are children of this
                    // progress item will be cancelled as well - useful
                    // if a chain of progress items have been called but
                    // one has been tied to this one instead (not recommended
                    // in general)

                    if (Pump.IsProgressIdValid(child))
                        Pump.SendCancelRequest(child);
                }
            }

            base.RequestCancellation();
        }

        /// <summary>
        /// Overrides base - determines whether the main progress item was cancelled.
        /// </summary>
        /// <returns>false - the task name was cancelled after RequestCancelation, or
        /// whether the main progress item was cancelled.</returns>
        public override bool IsCancelRequested()
        {
            // Check from the passed in progress first

            if (cancelRequested_.Value)
                return true;

            // If not cancelled check the pump

            return base.IsCancelRequested();
        }

        /// <summary>
        /// Completes the progress item, removes any event handlers and deletes itself
        /// from the pump's stored progress items.
        /// </summary>
        public void CompleteChildProgressItems()
        {
            // Unsubscribing first stops items raised while this runs from being adopted as new
            // children.
            lock (lock_)
            {
                Pump.ProgressItemRaised -= purifierAggregatingProgressWrapper_ProgressItemRaised;

                // Make a copy of the collection as completing it will result in the event
                // firing and then it would be changed after intialising the foreach loop

                foreach (var childId in new List<long>(childProgressIds_))
                {
                    try
                    {
                        // Every child is reported finished on subtask 1 whatever its real subtask.
                        Pump.UpdateProgress(childId, 1, 100, 100, false, "", ProgressStatus.Finished);

                        Pump.CompleteTask(childId);

                        Pump.RemoveProgressItem(childId);
                    }
                    catch
                    {
                        // Ignore any exceptions as the task may have been aborted
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for progress changed events for the main progress item - used to handle
        /// cancellation.
        /// </summary>
        /// <param name="sender">the progress item</param>
        /// <param name="e">the event arguments</param>
        protected void mainProgressItem_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            // It would be possible for the child tasks to update the
            // aggregated progress item to be cancelled but to propagate
            // it down here would be tricky - if we want the cancel button
            // to be part of the aggregated or main progress item vs the
            // child tasks - for now subtask cancelled aren't allowed to
            // cancel the overall progress item

            if (e.Status == ProgressStatus.Cancelled)
            {
                // The cancel variable is so that cancellation flags are
                // only propagated once

                if (!cancelRequested_.Value)
                    cancelRequested_.Value = true;

                lock (lock_)
                {
                    // copy list - cancel request triggers event
                    foreach (var child in new List<long>(childProgressIds_))
                    {
                        // Any progress items which are children of this
                        // progress item will be cancelled as well - useful
                        // if a chain of progress items have been called but
                        // one has been tied to this one instead (not recommended
                        // in general)

                        if(Pump.IsProgressIdValid(child))
                            Pump.SendCancelRequest(child);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for when a progress item is added to the pump - so that the new progress
        /// item can be added to the aggregated progress view.
        /// </summary>
        /// <param name="sender">the pump</param>
        /// <param name="e">the event arguments</param>
        protected void purifierAggregatingProgressWrapper_ProgressItemRaised(object sender,
            PurifierProgressItemRaisedEventArgs e)
        {
            try
            {
                // Skips this wrapper's own item and items that already have a parent, so nested
                // aggregators do not claim each other's children.
                if (e.Id != ProgressID && Pump.HasParentProgressItem(e.Id) != true)
                {
                    bool progressItemNameFound = false;

                    string childProgressItemName = Pump.GetProgressItemName(e.Id);

                    // Matches by name only after the last matched subtask, so repeated names are
                    // assigned in order.
                    for (int i = currentSubtask_ + 1; i < subtaskDetails_.Count; i++)
                    {
                        if (subtaskDetails_[i].Item1 == childProgressItemName)
                        {
                            progressItemNameFound = true;
                            currentSubtask_ = i;
                            break;
                        }
                    }

                    lock (lock_)
                    {
                        childProgressIds_.Add(e.Id);

                        if (progressItemNameFound)
                        {
                            // Assigns the id to the first unfilled slot with that name.
                            for (int i = 0; i < subtaskDetails_.Count; i++)
                            {
                                if (subtaskIDs_[i] == null && subtaskDetails_[i].Item1 == childProgressItemName)
                                {
                                    subtaskIDs_[i] = e.Id;
                                    break;
                                }
                            }
                        }
                    }

                    // Parenting the child means later aggregators skip it because of the parent
                    // check above.
                    Pump.SetProgressItemParentId(e.Id, ProgressID);

                    // Add a handler so as to propagate changes in progress

                    Pump.AddProgressChangedEventHandlerToTask(e.Id, childTask_ProgressUpdated);

                    // Add a listener so as to propagate changes in job info

                    Pump.PropertyChanged(e.Id, childProgressItem_PropertyChanged);

                    // Propagate any cancellation requests

                    if (cancelRequested_.Value)
                    {
                        Pump.SendCancelRequest(e.Id);
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Ignore any exceptions as probably a task thread has been aborted - or the
                // progress item removed.

                lock (lock_)
                {
                    // The item disappeared while being adopted, so it is dropped rather than
                    // tracked.
                    if (childProgressIds_.Contains(e.Id))
                    {
                        childProgressIds_.Remove(e.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for progress property changes, notices which properties changed and updates
        /// the JobInfo and determines whether the aggregating progress item has been cancelled.
        /// </summary>
        /// <param name="sender">the progress item</param>
        /// <param name="e">the event args</param>
        protected void childProgressItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            lock (lock_)
            {
                // Senders that are not PurifierProgressItem would throw here; only tracked
                // children are acted on.
                if (childProgressIds_.Contains((sender as PurifierProgressItem).Id))
                {
                    if (e.PropertyName == "JobInfo")
                    {
                        SetJobInfo((sender as PurifierProgressItem).JobInfo);
                    }
                    else if (e.PropertyName == "CancelRequested")
                    {
                        // If the aggregator is not cancelled then cancel it otherwise it will
                        // update itself
                        // Also pointless propagating cancel request down if the progress has
                        // been removed

                        if (Pump.IsProgressIdValid(ProgressID))
                        {
                            RequestCancellation();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for progress updates from the child tasks - updates progress counters and
        /// determines whether the overall progress item has been cancelled, or the child progress
        /// item itself.
        /// </summary>
        /// <param name="sender">the progress item</param>
        /// <param name="e">the event arguments</param>
        protected virtual void childTask_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            if (!(sender as PurifierProgressItem).JobInfo.IsNullOrWhiteSpace())
            {
                SetJobInfo((sender as PurifierProgressItem).JobInfo);
            }

            // A finished child is marked complete so that its full share counts, then it is
            // untracked and removed from the pump.
            if (e.Status == ProgressStatus.Finished)
            {
                lock (lock_)
                {
                    if (subtaskDetails_.Count > 0)
                    {
                        string progressItemName;

                        if (!Pump.TryGetProgressItemName(e.ProgressItemId, out progressItemName))
                        {
                            if (sender is PurifierProgressItem)
                            {
                                progressItemName = (sender as PurifierProgressItem).Name;
                            }
                            else
                            {
                                progressItemName = String.Empty;
                            }
                        }

                        for (int i = 0; i < subtaskDetails_.Count; i++)
                        {
                            if (subtaskDetails_[i].Item2.Item2 == false)
                            {
                                if (subtaskIDs_[i] == e.ProgressItemId)
                                {
                                    // StructPair is a value type, so the flag is set on a copy
                                    // which is then written back into subtaskDetails_.
                                    var structPair = subtaskDetails_[i].Item2;
                                    structPair.Item2 = true;
                                    subtaskDetails_[i] = new Pair<string, StructPair<double, bool>>(subtaskDetails_[i].Item1, structPair);
                                    break;
                                }
                            }
                        }
                    }

                    if (childProgressIds_.Contains(e.ProgressItemId))
                    {
                        childProgressIds_.Remove(e.ProgressItemId);

                        // Ignore any exceptions as the task _may_ have been aborted - in which case
                        // it already will have been removed.

                        try
                        {
                            Pump.RemoveProgressItem(e.ProgressItemId);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else if (e.Status == ProgressStatus.Cancelled)
            {
                // A cancel raised by a child spreads to the aggregate and its siblings; the check
                // stops it spreading again.
                if (IsCancelRequested() == false)
                {
                    // Handle cases where this was explicitly called in child progress items

                    RequestCancellation();
                }
            }
            else if (Pump.WasCancelRequested(e.ProgressItemId) == true)
            {
                RequestCancellation();
            }
            else
            {
                // Look up the appropriate percentage to use for the subtask bar based on whether the 
                // progress item name is one of the previously supplied subtasks

                UpdateProgress(sender, e);
            }
        }

        public override void MDRO_OnProgressUpdate(short sPercentComplete, bool bFinished, string sMessage, int lContextId)
        {
            // If asynchronous we only stop when we find a progress item which is active, this means
            // that if a task created two MDROs one after another we don't assume the other is
            // finished, this is important for the execute projects task

            if (Asynchronous == true)
            {
                if (currentProgressId_.Value.HasValue)
                {
                    if (Pump.IsProgressIdValid(currentProgressId_.Value.Value) != false)
                    {
                        if (Pump.IsProgressIdActive(currentProgressId_.Value.Value) == true)
                            return;
                    }
                }
            }

            // Otherwise fall back to the base class version

            base.MDRO_OnProgressUpdate(sPercentComplete, bFinished, sMessage, lContextId);
        }

        protected virtual void UpdateProgress(object sender, ProgressEventArgs e)
        {
            try
            {
                // If we've already had a finished reported for the progress item then ignore it
                // - otherwise we could end up showing incorrect overall progress. Should happen
                // very infrequently - pump thread can operate in a different thread

                for (int i = 0; i < subtaskDetails_.Count; i++)
                {
                    // Late updates from a child already marked finished are dropped so the total
                    // cannot move backwards.
                    if ((subtaskIDs_[i] == e.ProgressItemId) && subtaskDetails_[i].Item2.Item2 == true)
                    {
                        return;
                    }
                }

                // If we're doing async calcs, defer to the current progress item which
                // is the current MDRO.
                if (Asynchronous && e.ProgressItemId != ProgressID)
                {
                    // The first child to report becomes the one shown; another child takes over
                    // only once the current one is invalid or no longer active.
                    if (currentProgressId_.Value.HasValue == false)
                    {
                        // No current MDRO found - use this one
                        currentProgressId_.Value = e.ProgressItemId;
                    }

                    if (currentProgressId_.Value.HasValue && currentProgressId_.Value.Value != e.ProgressItemId)
                    {
                        // If the new MDRO is valid and active (two MDROs running for example) then
                        // ignore it, otherwise use this MDROs progress instead - keep it simple...
                        if (Pump.IsProgressIdValid(currentProgressId_.Value.Value) 
                            && Pump.IsProgressIdActive(currentProgressId_.Value.Value))
                            return;

                        currentProgressId_.Value = e.ProgressItemId;
                    }
                }

                if (e.Indeterminate == true)
                {
                    // If the task wants indefinite progress then set it - logging code uses the 
                    // task percentage completed rather than the progress of the task, this is
                    // so that we can know what the task was doing, e.g. when importing something
                    // with 90 percent increasing the 'total' progress to a true 10 percent would
                    // better reflect the ETA but we need to know how long the 90 percent took

                    UpdateProgressIndeterminate(e.Message, e.Status, e.TaskPercentageComplete);
                }
                else
                {
                    int? currentSubtask = GetProgressItemCurrentSubTask();

                    // Set up a callback to handle subtask progress, functionality is in
                    // PurifierRun
                    double percentComplete = 0.0;
                    // The default weighting is only installed once subtask details exist; before
                    // that the pump's total is reused.
                    if (AdjustChildTotalPercentageHandler == null)
                    {
                        // We need some kind of default we handle subtask progress by default

                        if (subtaskDetails_.Count > 0)
                        {
                            AdjustChildTotalPercentageHandler = AdjustTotalProgress;
                        }
                    }

                    if (AdjustChildTotalPercentageHandler != null)
                    {
                        percentComplete = AdjustChildTotalPercentageHandler(this, sender as PurifierProgressItem, e);
                    }
                    else
                    {
                        percentComplete = GetPercentageCompleted();
                    }

                    // If the task wants definite progress chose a subtask to use and update progress

                    UpdateProgress(currentSubtask.HasValue ? currentSubtask.Value : 1,
                                   e.TaskPercentageComplete, (short)percentComplete,
                                   false,
                                   e.Message,
                                   e.Status);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Ignore any exceptions as probably a task thread has been aborted

                PurifierApiEnvironment.LoggingMonitor.LogMessage("Unknown progress task id " + e.ProgressItemId + " (" + (sender as PurifierProgressItem).Name + ")", ms_loggingmonitor.Source_e.MS_LM_USER, ms_loggingmonitor.Level_e.MS_LL_TRACE, 263067);
                // The failed child's entry is marked finished; StructPair is a value type, so the
                // changed copy is written back.
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.MS_LM_EXCEPTION_HANDLER, true);

                for (int i = 0; i < subtaskDetails_.Count; i++)
                {
                    if (subtaskIDs_[i] == e.ProgressItemId)
                    {
                        var structPair = subtaskDetails_[i].Item2;
                        structPair.Item2 = true;
                        subtaskDetails_[i].Item2 = structPair;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates which percentage (for example: 50%) of a higher percentage (for example: 10%) which some of all percentages
        /// of the subtasks make up for the overall progress.  This is to avoid the issue where child tasks have
        /// child tasks.
        /// </summary>
        /// <param name="source">the progress bar wrapper</param>
        /// <param name="sender">the progress item</param>
        /// <param name="e">the arguments associated with updating the progress</param>
        /// <returns></returns>
        protected double AdjustTotalProgress(PurifierAggregatingProgressWrapper source, PurifierProgressItem sender,
                                      ProgressEventArgs e)
        {
            // Total = the sum of the finished shares plus share × child percent for the others;
            // for example 40 finished plus 60 at 50% gives 70. Only children with a known id
            // count.
            if (source == this && subtaskDetails_.Count > 0)
            {
                string progressItemName;
                short existingPercentageCompleted;

                // When the name lookup fails the child has been removed, so it is treated as
                // finished.
                if (!Pump.TryGetProgressItemName(e.ProgressItemId, out progressItemName))
                {
                    progressItemName = String.Empty;
                    for (int i = 0; i < subtaskDetails_.Count; i++)
                    {
                        if (subtaskIDs_[i] == e.ProgressItemId)
                        {
                            if (subtaskDetails_[i].Item2.Item2 == false)
                            {
                                var structPair = subtaskDetails_[i].Item2;
                                structPair.Item2 = true;
                                subtaskDetails_[i].Item2 = structPair;
                            }
                            break;
                        }
                    }
                }

                if(!Pump.TryGetProgressItemPercentageCompleted(ProgressID, out existingPercentageCompleted))
                {
                    existingPercentageCompleted = 0;
                }

                int? current = null;
                lock (lock_)
                {
                    for (int i = 0; i < subtaskIDs_.Count && current.HasValue == false; i++)
                    {
                        if (subtaskIDs_[i] != null && subtaskIDs_[i] == e.ProgressItemId)
                        {
                            current = i;
                        }
                    }
                }

                double newPercentageCompleted = 0;
                for (int i = 0; i < subtaskIDs_.Count; i++)
                {
                    if (subtaskIDs_[i] != null)
                    {
                        if (subtaskDetails_[i].Item2.Item2 == true)
                        {
                            newPercentageCompleted += subtaskDetails_[i].Item2.Item1;
                        }
                        else
                        {
                            double percentageToAdd = subtaskDetails_[i].Item2.Item1;

                            short percentageCompleted;
                            if (current != null && current == i)
                            {
                                // We cannot rely on the pump - updated after the modification of the child task but before
                                // this event handler, so we use the value passed in, though one check we leave is whether
                                // the task is used with a total progress view which uses the pump - whereas total is normally
                                // just using the progress bar

                                // The logic here tries to avoid showing zero percentage for an otherwise unknown task - the
                                // loss of a tiny amount of granularity under 1% task percentage is in the noise.

                                percentageCompleted = sender.PercentageCompleted;

                                // If the item still reads 0 but the event carries a value, the
                                // event's value is used, so a running task is not shown at zero.
                                if (percentageCompleted != 0 || e.TaskPercentageComplete == 0)
                                {
                                    // Pump is correct or zeros true
                                    // continue
                                }
                                else
                                {
                                    percentageCompleted = e.TaskPercentageComplete;
                                    // event passed in more current - could be 0 but is handled above unless passed in is wrong, use event
                                }
                            }
                            else if (!Pump.TryGetProgressItemPercentageCompleted((long)subtaskIDs_[i],
                                out percentageCompleted))
                            {
                                // A removed child counts as complete, while a child the pump knows
                                // but has no percentage for counts as 0.
                                if (Pump.IsProgressIdValid((long)subtaskIDs_[i]) == false)
                                {
                                    percentageCompleted = 100;
                                }
                                else
                                {
                                    percentageCompleted = 0;
                                }
                            }

                            percentageToAdd = (percentageToAdd / 100.0) * percentageCompleted;

                            newPercentageCompleted += percentageToAdd;
                        }
                    }
                }

                // The total is clamped so it never drops below what is already shown.
                if (newPercentageCompleted < existingPercentageCompleted)
                {
                    newPercentageCompleted = existingPercentageCompleted;
                }

                return newPercentageCompleted;
            }

            // For any other source, or when there are no subtask details, the child's own total is
            // passed through.
            return e.TotalPercentageComplete;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes before the base class removes the item, so the pump no longer calls
            // back into this wrapper.
            Pump.ProgressItemRaised -= purifierAggregatingProgressWrapper_ProgressItemRaised;
            base.Dispose(disposing);
        }
    }
}

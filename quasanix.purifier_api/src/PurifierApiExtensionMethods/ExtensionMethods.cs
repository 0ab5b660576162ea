/*
 * Extension methods for the quantitation project, de novo parameters, result options and licence
 * features. RunQuantitation runs the blocking quantitate call on the caller's thread. Meanwhile a
 * background poller forwards progress to a PurifierProgressWrapper and passes cancel requests on
 * to the project. For a master project with sub-projects, a second background loop saves each
 * finished sub-search's results. The three tasks coordinate only through shared
 * LockableValue<bool> flags, and the caller waits until the poller reports that it has finished.
 * The de novo helpers copy, convert and serialise parameters and solutions, reading modifications
 * by 1-based index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using quasanix.denovo;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.resources;
using SearchOptions = quasanix.purifier_api.distillerdata.SearchOptions;
using Alphaleonis.Win32.Filesystem;

using MakeableList = System.Collections.Generic.List<quasanix.msparser.ms_identtaskparams>;
using System.Text;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;
using vectori = quasanix.msquantlib.vectori;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Quantitation-side helpers: running and monitoring a quantitation, hashing result options and
    /// listing licensed features.
    /// </summary>
    public static class MsQuantLibExtensionMethods
    {
        /// <summary>
        /// Blocks until quantitate returns and the progress poller has signalled that it stopped.
        /// Cancellation is reported through the return value rather than an exception. An
        /// ERR_NOERROR result becomes ERR_USERCANCELLED when the user cancelled during the run. Any
        /// other error code is returned unchanged.
        /// </summary>
        public static QuantlibProject.QUANTITATE_RETURN_VAL RunQuantitation(this QuantlibProject project, PurifierNumberRanges proteinIndexes, Search search = null, IEnumerable<QuantlibProject> subProjects = null, ms_quant_configfile quantConfig = null)
        {
            // The converted index list lives until quantitate has returned, and is disposed when
            // the using block ends.
            using (vectori proteinIndexList = proteinIndexes.ToQuantLib(search))
            {
                // taskComplete is set only by this method, to stop the poller. monitoringComplete
                // is set by the poller when it exits, and this method waits on it. cancelRequested
                // is set by the poller when the progress wrapper reports a cancel.
                LockableValue<bool> taskComplete = new LockableValue<bool>(false);
                LockableValue<bool> monitoringComplete = new LockableValue<bool>(false);
                LockableValue<bool> cancelRequested = new LockableValue<bool>(false);
                // Keys are the step numbers handed to setProgressStepText. The texts go to the
                // library as they stand, placeholders included.
                Dictionary<int, string> stageProgressText = new Dictionary<int, string>();
                stageProgressText[6] = "Loading unassigned peptides (%p%)";
                stageProgressText[7] = "Preparing match %c %s %m";
                stageProgressText[8] = "Accessing raw scans (%p%)";
                stageProgressText[9] = "Calculating precursor peak statistics for scan %i";
                stageProgressText[10] = "Quantitation match: %c %s %m";
                stageProgressText[11] = "Calculating protein ratios";
                stageProgressText[12] = "Saving results (%p%)";
                stageProgressText[1003] = "Computing global time alignment";
                // A master project that skips time alignment gets different wording for step 1003.
                // The key is reused, so the step count is unchanged.
                if (project is QuantlibMasterProject && ((QuantlibMasterProject)project).isSkipLFQTimeAlignment())
                {
                    stageProgressText[1003] = "Loading raw data";
                }
                try
                {

                    QuantlibProject.QUANTITATE_RETURN_VAL retval;

                    // Every sub-project gets the same step texts as the master. The poller later
                    // shows sub-project text in place of the master's, so the wording matches.
                    foreach (int quantStage in stageProgressText.Keys)
                    {
                        project.setProgressStepText(quantStage, stageProgressText[quantStage]);
                        if (subProjects != null)
                        {
                            foreach (QuantlibProject subProject in subProjects)
                            {
                                subProject.setProgressStepText(quantStage, stageProgressText[quantStage]);
                            }
                        }
                    }

                    // The monitor is async void and returns at its first await. The polling
                    // therefore runs on a thread-pool thread while quantitate blocks this one.
                    // Because the call is fire-and-forget, nothing here can observe exceptions
                    // from it.
                    MonitorQuantLibProgress(project, taskComplete, monitoringComplete, cancelRequested, stageProgressText, search, subProjects, quantConfig);

                    // Blocks until the library finishes, fails or acknowledges a cancel.
                    retval = project.quantitate(proteinIndexList);

                    // Setting the flag ends the poller's loop within about one second. The wait
                    // that follows, at 200 ms per step, returns only once the poller has set
                    // monitoringComplete. The poller sets it at the end of its normal path and in
                    // its catch.
                    taskComplete.Value = true;
                    while (!monitoringComplete.Value) { Task.Delay(200).Wait(); }
                    if (cancelRequested.Value)
                    {
                        if (retval == QuantlibProject.QUANTITATE_RETURN_VAL.ERR_NOERROR)
                        {
                            retval = QuantlibProject.QUANTITATE_RETURN_VAL.ERR_USERCANCELLED;
                        }
                        // Reached only after a cancel; a call made with the default null search
                        // skips the merged-search wait.
                        if (search != null && search.IsMergedSearch())
                        {
                            // Extra pause after a cancelled merged search before returning.
                            // Nothing in this code waits on it otherwise.
                            Task.Delay(1000).Wait();
                        }
                    }
                    return retval;
                }
                finally
                {
                    // If quantitate throws, the completion flag is still raised so the poller's
                    // loop stops. The exception then propagates without waiting for
                    // monitoringComplete.
                    if (!taskComplete.Value)
                    {
                        taskComplete.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the synchronous polling onto the thread pool. Because this method is async void,
        /// callers cannot await it. PollQuantLibProgress catches its own exceptions.
        /// </summary>
        internal static async void MonitorQuantLibProgress(this QuantlibProject project, LockableValue<bool> completedSignal, LockableValue<bool> monitoringCompleted, LockableValue<bool> cancelRequested, Dictionary<int, string> stageProgressText, Search search = null, IEnumerable<QuantlibProject> subProjects = null, ms_quant_configfile quantConfig = null)
        {
            await Task.Run(() => { PollQuantLibProgress(project, completedSignal, monitoringCompleted, cancelRequested, stageProgressText, search, subProjects, quantConfig); });
        }


        /// <summary>
        /// Polls the project's status once a second until the status reaches a cancelling or
        /// terminal state, or until completedSignal is set. Progress text and percentage are sent
        /// to the wrapper only when they change. A cancel from the wrapper is passed to cancelTask,
        /// which is retried on later polls until it returns true. Afterwards, the method stops the
        /// sub-project monitor and waits for it before setting monitoringCompleted.
        /// </summary>
        internal static void PollQuantLibProgress(this QuantlibProject project, LockableValue<bool> completedSignal, LockableValue<bool> monitoringCompleted, LockableValue<bool> cancelRequested, Dictionary<int, string> stageProgressText, Search search = null, IEnumerable<QuantlibProject> subProjects = null, ms_quant_configfile quantConfig = null)
        {
            // cancelSignalSentToProject keeps cancel from being sent again once cancelTask has
            // accepted it. While cancelTask keeps returning false, the cancel is retried on each
            // poll.
            bool finished = false;
            bool cancelSignalSentToProject = false;
            // Passed to monitorSubProjects as its stop flag. Every exit path from this method sets
            // it to true.
            LockableValue<bool> subProjectMonitoringCompleted = new LockableValue<bool>(false);

            using (PurifierProgressWrapper progressWrapper = new PurifierProgressWrapper(1, TaskNames.TASK_QUANTITATE.ToResourceMessage()))
            {
                try
                {
                    // When no sub-project monitor is started, this flag begins as true, so the
                    // wait after the loop returns at once.
                    LockableValue<bool> monitorFinished = null;
                    // Sub-project saving needs the search, the sub-project list and a master
                    // project all at once. Otherwise only the master is polled.
                    if (search != null && subProjects != null && project is QuantlibMasterProject)
                    {
                        monitorFinished = new LockableValue<bool>(false);
                        monitorSubProjects(search, subProjects, subProjectMonitoringCompleted, quantConfig, monitorFinished);
                    }
                    else
                    {
                        monitorFinished = new LockableValue<bool>(true);
                    }

                    // Holds the last values sent to the wrapper, so that an unchanged poll is not
                    // reported again.
                    short previousPercentageComplete = -1;
                    string previousProgressText = String.Empty;

                    // Keyed by a sub-project's position in subProjects. Each entry holds the last
                    // text seen and the Unix-epoch seconds when that text first appeared.
                    Dictionary<int, Tuple<string, double>> subprojectProgressText = new Dictionary<int, Tuple<string, double>>();

                    while (!finished && !completedSignal.Value)
                    {
                        // The cancel also sets the sub-project stop flag and cancelRequested.
                        // RunQuantitation uses cancelRequested to rewrite its return value.
                        if (progressWrapper.IsCancelRequested() && !cancelSignalSentToProject)
                        {
                            if (!subProjectMonitoringCompleted.Value)
                            {
                                subProjectMonitoringCompleted.Value = true;
                            }

                            if (!cancelRequested.Value)
                            {
                                cancelRequested.Value = true;
                            }
                            if (project.cancelTask())
                            {
                                cancelSignalSentToProject = true;
                            }
                        }
                        // Checked again after the cancel handling, so a finished quantitate exits
                        // without reading the status once more.
                        if (completedSignal.Value)
                        {
                            subProjectMonitoringCompleted.Value = true;
                            break;
                        }
                        QuantlibProject.PROGRESS_STATUS quantStatus = project.getProgressStatus();
                        switch (quantStatus)
                        {
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_NOT_STARTED:
                                progressWrapper.UpdateProgressIndeterminate(project.getProgressText(), ProgressStatus.Running, -1);
                                break;
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_RUNNING:
                                short percentageComplete = (short)Math.Round(project.getProgressPercentComplete());
                                string progress = project.getProgressText();


                                // Shows the text of the sub-project that changed most recently.
                                // The first sub-project whose text is new on this poll wins,
                                // because bestLastStepTime then becomes 0 and later ones cannot
                                // beat it. Otherwise the smallest time since the last change wins.
                                // Example: sub-project 0 unchanged for 12 s and sub-project 1
                                // unchanged for 3 s gives index 1. If sub-project 2 changed on
                                // this poll, index 2 wins instead.
                                if (subProjects != null)
                                {
                                    int quantIndex = -1;
                                    int? normalisedQuantIndex = null;
                                    double bestLastStepTime = double.MaxValue;
                                    foreach (QuantlibProject subproject in subProjects)
                                    {
                                        // This tests the master's text, not the sub-project's.
                                        // During global time alignment the loop breaks before any
                                        // sub-project is read. normalisedQuantIndex then stays
                                        // null, so the text is read again from the master below
                                        // and reformatted there.
                                        if (progress.ToLower().Contains("global time alignment"))
                                        {
                                            int spaceIndex = progress.IndexOf(".... ");
                                            if (spaceIndex > -1)
                                            {
                                                progress = progress.Substring(spaceIndex + 5);
                                            }
                                            break;
                                        }
                                        // The index relies on subProjects enumerating in the same
                                        // order on every poll, since it keys the dictionary across
                                        // polls.
                                        quantIndex++;
                                        if (subproject.getProgressStatus() == QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_RUNNING)
                                        {
                                            progress = subproject.getProgressText();
                                            // The first sighting of a running sub-project counts
                                            // as a fresh change, like a change of text.
                                            if (!subprojectProgressText.ContainsKey(quantIndex))
                                            {
                                                //if we haven't recorded a time for this text then log the datetime (in case we need to keep track of it)
                                                subprojectProgressText.Add(quantIndex, new Tuple<string, double>(progress, (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds));
                                                if (bestLastStepTime > 0)
                                                {
                                                    bestLastStepTime = 0;
                                                    normalisedQuantIndex = quantIndex;
                                                }
                                            }
                                            else
                                            {
                                                // A change of text resets the timestamp, so this
                                                // sub-project counts as the most recently active
                                                // one.
                                                if (subprojectProgressText[quantIndex].Item1 != progress)
                                                {
                                                    double newTime = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                                                    //if the subproject progress text has changed then update the step dictionary to log that it's moved
                                                    subprojectProgressText[quantIndex] = new Tuple<string, double>(progress, newTime);

                                                    if (bestLastStepTime > 0)
                                                    {
                                                        bestLastStepTime = 0;
                                                        normalisedQuantIndex = quantIndex;
                                                    }
                                                }
                                                else
                                                {
                                                    // Unchanged text competes by how long ago it last
                                                    // changed. The smaller value wins.
                                                    double timeSinceLastStep = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - subprojectProgressText[quantIndex].Item2;
                                                    if (timeSinceLastStep < bestLastStepTime)
                                                    {
                                                        bestLastStepTime = timeSinceLastStep;
                                                        normalisedQuantIndex = quantIndex;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //the subproject is in a weird status and may cause this logic to break. Subprojects that haven't finished should be in running state
                                            if (subprojectProgressText.ContainsKey(quantIndex))
                                            {
                                                //remove the subproject from the dictionary so that it can't be used anymore
                                                subprojectProgressText.Remove(quantIndex);
                                            }
                                        }
                                    }
                                    // With no running sub-project tracked, the master's own text
                                    // is shown.
                                    if (normalisedQuantIndex != null)
                                    {
                                        progress = subprojectProgressText[normalisedQuantIndex.Value].Item1;
                                    }
                                    else
                                    {
                                        progress = project.getProgressText();
                                    }

                                    // Display formatting. Text after the first ".... " gets the
                                    // prefix "Quantitating ". Otherwise, text ending in "..." is
                                    // cut to its first word; for example, "Aligning runs ..."
                                    // becomes "Aligning".
                                    if (progress.IndexOf(".... ") > -1)
                                    {
                                        progress = "Quantitating " + progress.Substring(progress.IndexOf(".... ") + 5);
                                    }
                                    else if (progress.EndsWith("..."))
                                    {//truncate lfq time alignment output so it doesn't spill
                                        progress = progress.Split(' ')[0];
                                    }
                                }
                                // Sends an update only when the percentage or the text differs
                                // from the last one sent.
                                if (percentageComplete != previousPercentageComplete || !progress.Equals(previousProgressText))
                                {
                                    previousPercentageComplete = percentageComplete;
                                    previousProgressText = progress;
                                    progressWrapper.UpdateProgress(1, percentageComplete, percentageComplete, false, progress, ProgressStatus.Running);
                                }
                                break;
                            // Cancelling is shown as indeterminate progress and already ends the
                            // poll. The sub-project monitor is told to stop at the same time.
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING:
                                progressWrapper.UpdateProgressIndeterminate(quasanix.purifier_api.resources.PurifierRes.TXT_CANCEL_REQUESTED, ProgressStatus.Running, -1);
                                finished = true;
                                subProjectMonitoringCompleted.Value = true;
                                break;
                            // Every terminal status ends the loop the same way. The outcome is
                            // read from quantitate's return value, not from here.
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCEL:
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLED:
                            case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_DONE:
                                finished = true;
                                subProjectMonitoringCompleted.Value = true;
                                break;
                        }
                        // One-second poll interval. It also bounds how late the loop notices
                        // completedSignal.
                        Task.Delay(1000).Wait();
                    }
                    // Stops the sub-project monitor and waits for it in 500 ms steps. Any
                    // sub-search results are therefore saved before RunQuantitation is released.
                    subProjectMonitoringCompleted.Value = true;
                    while (!monitorFinished.Value)
                    {
                        Task.Delay(500).Wait();
                    }
                    monitoringCompleted.Value = true;
                }
                catch (Exception ex)
                {
                    // On failure the exception is logged and monitoringCompleted is still set, so
                    // RunQuantitation's wait ends. This path does not wait for monitorFinished.
                    MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, ex, ms_loggingmonitor.Source_e.Q_LIB, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    monitoringCompleted.Value = true;
                }
                finally
                {
                    // The sub-project monitor is told to stop on every exit, including after an
                    // exception.
                    subProjectMonitoringCompleted.Value = true;
                }
            }
        }

        /// <summary>
        /// The flag is cleared before the first await, so it is already false when the caller
        /// resumes. In the background, every 200 ms each unfinished sub-project is checked. One
        /// that reaches DONE has its results saved. Any cancel state ends the loop, and so does the
        /// stop flag. After a cancel, the loop waits until every unfinished sub-project has
        /// settled. Only then is monitorFinished set.
        /// </summary>
        private static async void monitorSubProjects(Search search, IEnumerable<QuantlibProject> subProjects, LockableValue<bool> cancelledOrFinished, ms_quant_configfile quantConfig, LockableValue<bool> monitorFinished)
        {
            if (monitorFinished.Value)
            {
                monitorFinished.Value = false;
            }
            // An existing List is reused and any other sequence is copied. Positions match the
            // poller's quantIndex only if the enumeration order is the same.
            List<QuantlibProject> projects = subProjects is List<QuantlibProject> ? subProjects as List<QuantlibProject> : new List<QuantlibProject>(subProjects);
            // completed[i] becomes true when sub-project i reaches DONE. After a cancel, it also
            // becomes true once the sub-project has settled.
            bool[] completed = new bool[projects.Count];
            await Task.Run(() =>
            {
                bool finishedOrCancelled = false;
                bool subProjectCancelled = false;
                while (!finishedOrCancelled)
                {
                    int numCompleted = 0;
                    // When the stop is requested, one pass checks whether any sub-project is in a
                    // cancel state. If one is, the settling wait below runs. Otherwise the task
                    // ends at once.
                    if (cancelledOrFinished.Value)
                    {
                        finishedOrCancelled = true;
                        if (!subProjectCancelled)
                        {
                            for (int completedIndex = 0; completedIndex < completed.Length; completedIndex++)
                            {
                                if (!subProjectCancelled)
                                {
                                    QuantlibProject.PROGRESS_STATUS subStatus = projects[completedIndex].getProgressStatus();
                                    if ((subStatus == QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLED) || (subStatus == QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCEL) || (subStatus == QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING))
                                    {
                                        subProjectCancelled = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The pass stops early once a cancel state is seen or the stop flag is
                        // raised.
                        for (int completedIndex = 0; completedIndex < completed.Length && !finishedOrCancelled; completedIndex++)
                        {
                            if (!completed[completedIndex])
                            {
                                QuantlibProject.PROGRESS_STATUS status = projects[completedIndex].getProgressStatus();
                                QuantlibProject proj = projects[completedIndex];
                                switch (status)
                                {
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_RUNNING:
                                        break;
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_NOT_STARTED:
                                        break;
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_DONE:
                                        completed[completedIndex] = true;
                                        string xmlPath;
                                        string strSameSetJsonPath;
                                        // Results are saved only when the sub-project count equals
                                        // the search's number of searches. Sub-project i maps to
                                        // sub-search i+1; for example, index 1 is saved under
                                        // sub-search 2 with GetTaskId(2). Saving also needs
                                        // getQuantResultsFilenames to succeed and the XML file to
                                        // exist.
                                        if (completed.Length == search.GetNumberOfSearches())
                                        {
                                            if (proj.getQuantResultsFilenames(out xmlPath, out strSameSetJsonPath))
                                            {
                                                if (File.Exists(xmlPath))
                                                {
                                                    search.ProjectManager.Multiproject.SetSubSearchQuantitationResults(completedIndex + 1, search.GetTaskId(completedIndex + 1), quantConfig, xmlPath, strSameSetJsonPath);
                                                    search.ProjectManager.Multiproject.AutoSaveSubProject(completedIndex + 1, true);
                                                }
                                            }
                                        }
                                        break;
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING:
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCEL:
                                    case QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLED:
                                        finishedOrCancelled = true;
                                        subProjectCancelled = true;
                                        break;
                                }
                            }
                            else
                            {
                                // Counts only sub-projects marked done on an earlier pass. One
                                // that reaches DONE during this pass is counted on the next.
                                numCompleted++;
                            }
                            if (cancelledOrFinished.Value)
                            {
                                finishedOrCancelled = true;
                            }
                        }
                    }
                    if (!finishedOrCancelled)
                    {
                        // The loop ends once every sub-project was already complete at the start
                        // of a pass.
                        if (numCompleted == completed.Length)
                        {
                            finishedOrCancelled = true;
                        }
                        else
                        {
                            Task.Delay(200).Wait();
                        }

                    }
                }
                // Waits until every unfinished sub-project has left the running, not-started and
                // cancelling states. The check repeats every 200 ms.
                if (subProjectCancelled)
                {
                    bool allSubProjectsInsideCancellation = false;
                    while (!allSubProjectsInsideCancellation)
                    {
                        int subProjectsInCancelState = 0;
                        for (int completedIndex = 0; completedIndex < completed.Length && !allSubProjectsInsideCancellation; completedIndex++)
                        {
                            if (!completed[completedIndex])
                            {
                                QuantlibProject.PROGRESS_STATUS status = projects[completedIndex].getProgressStatus();
                                // Any other status, such as done, cancel or cancelled, counts as
                                // settled.
                                if ((status != QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_RUNNING) && (status != QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_NOT_STARTED) && (status != QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING))
                                {
                                    completed[completedIndex] = true;
                                    subProjectsInCancelState++;
                                }
                                else if (status == QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING)
                                {
                                    //if it has been left in strange PROGRESS_STATUS_CANCELLING state then manually monitor it for a while to see when it moves to cancelled
                                    int maxCycles = 10;
                                    int i = 0;
                                    while (i < maxCycles)
                                    {
                                        status = projects[completedIndex].getProgressStatus();
                                        if (status != QuantlibProject.PROGRESS_STATUS.PROGRESS_STATUS_CANCELLING)
                                        {
                                            break;
                                        }
                                        i++;
                                        Task.Delay(500).Wait();
                                    }
                                    completed[completedIndex] = true;
                                    subProjectsInCancelState++;
                                }
                            }
                            else
                            {
                                subProjectsInCancelState++;
                            }
                            // Updated after each index. The for loop stops as soon as the count
                            // reaches the number of sub-projects.
                            allSubProjectsInsideCancellation = subProjectsInCancelState == completed.Length;
                        }
                        if (!allSubProjectsInsideCancellation)
                        {
                            Task.Delay(200).Wait();
                        }
                    }
                }
                // Keeps each project object reachable until the background work has finished with
                // it.
                foreach (QuantlibProject project in projects)
                {
                    System.GC.KeepAlive(project);
                }
            });
            // Set only after the background task ends. The poller waits on this flag.
            monitorFinished.Value = true;
        }

        /// <summary>
        /// Builds a string from the option values in a fixed order: booleans, doubles, ints,
        /// strings, then unsigned ints. Each value is followed by "_", and the method returns the
        /// string's hash. Options that give equal strings give equal hashes. A null options object
        /// hashes the empty string.
        /// </summary>
        public static int GetStaticHashCode(this MascotResultOptions mascotResultOptions)
        {
            StringBuilder retval = new StringBuilder();
            if (mascotResultOptions != null)
            {
                // The options visited are those that GetEnumerator yields from each FIRST member.
                foreach (MascotResultOptions.BoolOptions_e boolOption in MascotResultOptions.BoolOptions_e.BOOL_OPTION_FIRST.GetEnumerator<MascotResultOptions.BoolOptions_e>())
                {
                    // For this one option, the value is taken from bit 0x8 of the
                    // result-significance flags, not from getBoolValue.
                    if (boolOption == MascotResultOptions.BoolOptions_e.BOOL_OPTION_MUST_CONTAIN_VILLAINS)
                    {
                        bool composite = (mascotResultOptions.getUnsignedIntValue(MascotResultOptions.UnsignedIntOptions_e.UNSIGNED_INT_OPTION_RESULT_SIGNIFICANCE_FLAGS) & 0x8) != 0;
                        retval.AppendFormat("{0}_", composite.ToOneOrZero());
                    }
                    else
                    {
                        retval.AppendFormat("{0}_", mascotResultOptions.getBoolValue(boolOption).ToOneOrZero());
                    }
                }

                foreach (MascotResultOptions.DoubleOptions_e doubleOption in MascotResultOptions.DoubleOptions_e.DOUBLE_OPTION_FIRST.GetEnumerator<MascotResultOptions.DoubleOptions_e>())
                {
                    retval.AppendFormat("{0}_", mascotResultOptions.getDoubleValue(doubleOption));
                }

                foreach (MascotResultOptions.IntOptions_e intOption in MascotResultOptions.IntOptions_e.INT_OPTION_FIRST.GetEnumerator<MascotResultOptions.IntOptions_e>())
                {
                    retval.AppendFormat("{0}_", mascotResultOptions.getIntValue(intOption));
                }

                foreach (MascotResultOptions.StringOptions_e stringOption in MascotResultOptions.StringOptions_e.STRING_OPTION_FIRST.GetEnumerator<MascotResultOptions.StringOptions_e>())
                {
                    retval.AppendFormat("{0}_", mascotResultOptions.getStringValue(stringOption));
                }

                foreach (MascotResultOptions.UnsignedIntOptions_e unsignedIntOption in MascotResultOptions.UnsignedIntOptions_e.UNSIGNED_INT_OPTION_FIRST.GetEnumerator<MascotResultOptions.UnsignedIntOptions_e>())
                {
                    retval.AppendFormat("{0}_", mascotResultOptions.getUnsignedIntValue(unsignedIntOption));
                }
            }
            return retval.ToString().GetHashCode();
        }

        /// <summary>
        /// Checks every Feature_e value in enum order and returns the display text of each licensed
        /// one. Unmapped features show as the unknown text.
        /// </summary>
        internal static IEnumerable<string> GetLicFeatures(this ms_purifierlic lic)
        {
            List<string> features = new List<string>();

            foreach (var feature in Enum.GetValues(typeof(ms_purifierlic.Feature_e)))
            {
                if (lic.isFeatureLicensed((ms_purifierlic.Feature_e)feature))
                {
                    features.Add(((ms_purifierlic.Feature_e)feature).ToViewString());
                }
            }

            return features;
        }

        /// <summary>
        /// Maps each named feature to its resource string. Any other value gives IDS_UNKNOWN.
        /// </summary>
        internal static string ToViewString(this ms_purifierlic.Feature_e feature)
        {
            switch (feature)
            {
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_DENOVO:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_DENOVO_TBX;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_DEV:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_DEVELOPER_TBX;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_GUI_CORE:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_GUI_CORE;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_LIBRARY_CORE:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_LIBRARY_CORE;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_LIBRARY_MSMS:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_LIBRARY_MSMS;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_LIBRARY_MS:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_LIBRARY_MS;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_MASCOT:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_DAEMON_TBX;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_MASCOT_SRCH:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_MASCOT_SRCH_TBX;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_TBX_QUANT:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_QUANT_TBX;
                case quasanix.msquantlib.ms_purifierlic.Feature_e.FEATURE_VIEWER:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_VIEWER_MODE_ONLY;
                default:
                    return quasanix.purifier_api.resources.PurifierRes.IDS_UNKNOWN;
            }
        }
    }

    /// <summary>
    /// De novo helpers: reading and setting modifications, copying parameters, converting to search
    /// options and serialising solutions.
    /// </summary>
    public static class DenovoExtensionMethods
    {
        /// <summary>
        /// Modification names are read by 1-based index, sorted, and joined by ToDelimitedString
        /// with ",". For example, variable mods "Oxidation (M)" and "Acetyl (N-term)" give "Acetyl
        /// (N-term),Oxidation (M)". A null parameter object or zero mods gives an empty string.
        /// </summary>
        public static string GetModsStr(this ms_denovo_params param, bool variable)
        {
            if (param != null)
            {
                int numMods = variable ? param.GetNUMVARMODS() : param.GetNUMFIXEDMODS();
                if (numMods > 0)
                {
                    List<string> mods = new List<string>();
                    for (int i = 1; i <= numMods; i++)
                    {
                        mods.Add(variable ? param.GetVarModsName(i) : param.GetFixedModsName(i));
                    }
                    mods.Sort();
                    return mods.ToDelimitedString(",");
                }
            }
            return string.Empty;
        }

        public static void SetModifications(this ms_denovo_params denovoParams, IEnumerable<string> fixedMods, IEnumerable<string> varMods)
        {
            ms_denovo_modifications mods = new ms_denovo_modifications(false);
            // Pass 0 adds the fixed set (first argument true) and pass 1 the variable set. A null
            // set is skipped. The new container replaces the whole Modifications value, so earlier
            // modifications are not kept.
            for (int flags = 0; flags < 2; flags++)
            {
                IEnumerable<string> modSet = flags == 0 ? fixedMods : varMods;
                if (modSet != null)
                {
                    foreach (string s in modSet)
                    {
                        mods.AddModification(flags == 0, s);
                    }
                }
            }
            denovoParams.Modifications = mods;
        }

        /// <summary>
        /// Copies the listed scalar settings, then rebuilds the modifications. They are cleared
        /// first, so the target's previous mods do not survive. Indices are 1-based and run up to
        /// each count.
        /// </summary>
        public static void CopyFrom(this ms_denovo_params dvoParams, ms_denovo_params source)
        {
            dvoParams.ClrSuggestSeq = source.ClrSuggestSeq;
            dvoParams.Enzyme = source.Enzyme;
            dvoParams.EnzymeType = source.EnzymeType;
            dvoParams.ErrorTolTag = source.ErrorTolTag;
            dvoParams.Instrument = source.Instrument;
            dvoParams.Itol = source.Itol;
            dvoParams.ItolU = source.ItolU;
            dvoParams.MaxDenovoSolutions = source.MaxDenovoSolutions;
            dvoParams.MissOnePeak = source.MissOnePeak;
            dvoParams.PFA = source.PFA;
            dvoParams.ShowComplement = source.ShowComplement;
            dvoParams.Tol = source.Tol;
            dvoParams.TolU = source.TolU;

            dvoParams.ClearModifications();
            if (source.GetNUMFIXEDMODS() > 0)
            {
                for (int i = 1; i <= source.GetNUMFIXEDMODS(); i++)
                {
                    dvoParams.AddFixedModification(source.GetFixedModsName(i), true);
                }
            }

            if (source.GetNUMVARMODS() > 0)
            {
                for (int i = 1; i <= source.GetNUMVARMODS(); i++)
                {
                    dvoParams.AddVariableModification(source.GetVarModsName(i), true);
                }
            }
        }

        /// <summary>
        /// Returns null when either the solution or the peak list is null. Otherwise the query
        /// holds the solution as its single de novo tag.
        /// </summary>
        public static MGFSequenceTagsQuery ToMGFTagQuery(this ms_denovo_solution solution, PeakList peakList)
        {
            if (solution != null && peakList != null)
            {
                MGFSequenceTagsQuery query = new MGFSequenceTagsQuery(peakList);
                query.AddDenovoTag(solution);
                return query;
            }
            return null;
        }

        /// <summary>
        /// A null parameter object gives a default SearchOptions. PFA is copied into Missed. Fixed
        /// mods are added with true and variable mods with false, each by 1-based index.
        /// </summary>
        public static SearchOptions ToMascotSearchPreferences(this ms_denovo_params parameters)
        {
            SearchOptions searchPreferences = new SearchOptions();
            if (parameters != null)
            {
                searchPreferences.Enzyme = parameters.Enzyme;
                searchPreferences.FragmentTolerance = new Tolerance(parameters.GetFragmentTolerance());
                searchPreferences.Instrument = parameters.Instrument;
                searchPreferences.Missed = parameters.PFA;
                searchPreferences.PeptideTolerance = new Tolerance(parameters.GetPeptideTolerance());

                //set Modifications
                for (int i = 1; i <= parameters.GetNUMFIXEDMODS(); i++)
                {
                    searchPreferences.AddModification(parameters.GetFixedModsName(i), true);
                }
                for (int i = 1; i <= parameters.GetNUMVARMODS(); i++)
                {
                    searchPreferences.AddModification(parameters.GetVarModsName(i), false);
                }
            }
            return searchPreferences;
        }

        //Converts a de novo solution into a spec string
        public static string ConvertToSpecString(this DenovoSolution solution)
        {
            // For each peak after the first, the output gets 'S'. Then comes
            // "P<insertAfter>,<mergePeak>" for each merged entry whose peak is not -1. Then, for
            // each residue combination at index pkIndex-1, 'C' is followed by 'A' plus the first
            // character of each atom's name. If the atom's values differ from -1, -1, 0,
            // ",mod,terminusMod,nlIndex" is appended. Example: an atom "Met" with mod 2 gives
            // "AM,2,-1,0".
            StringBuilder retval = new StringBuilder();
            // Starting at 1 gives n-1 segments for n peaks. Zero or one peak gives an empty
            // string.
            for (int pkIndex = 1; pkIndex < solution.getNumberOfPeaks(); pkIndex++)
            {
                retval.Append('S');
                int resIndex = pkIndex - 1;
                VectorIntPair mergeVector = solution.getPeakMergedVector(pkIndex);
                for (int i = 0; i < mergeVector.Count; i++)
                {
                    int mergePeakNumber = mergeVector[i].first;
                    if (mergePeakNumber != -1)
                    {
                        int insertAfterPosition = mergeVector[i].second;
                        retval.AppendFormat("P{0},{1}", insertAfterPosition, mergePeakNumber);
                    }
                }
                // The KeepAlive calls keep each wrapper object reachable until its values have
                // been read.
                System.GC.KeepAlive(mergeVector);
                DenovoResidueCombinationVector rcVec = solution.getResidueCombinationVector(resIndex);
                for (int i = 0; i < rcVec.size(); i++)
                {
                    retval.Append('C');
                    DenovoResidueCombination rc = rcVec.getResidueCombination(i);
                    for (int j = 0; j < rc.size(); j++)
                    {
                        DenovoAtom atom = rc.getAtom(j);
                        retval.Append('A');
                        retval.Append(atom.getName()[0]);
                        if (atom.getIteratedMod() != -1 || atom.getIteratedTerminusMod() != -1 || atom.getNlIndex() != 0)
                        {
                            retval.AppendFormat(",{0},{1},{2}", atom.getIteratedMod(), atom.getIteratedTerminusMod(), atom.getNlIndex());
                        }
                        System.GC.KeepAlive(atom);
                    }
                    System.GC.KeepAlive(rc);
                }
                System.GC.KeepAlive(rcVec);
            }
            return retval.ToString();
        }

        /// <summary>
        /// Any unit not listed falls back to "Da".
        /// </summary>
        public static string ToDisplayString(this TOL_UNITS unit)
        {
            if (unit == TOL_UNITS.TOL_UNIT_DALTON)
            {
                return "Da";
            }
            if (unit == TOL_UNITS.TOL_UNIT_KDALTON)
            {
                return "KDa";
            }
            if (unit == TOL_UNITS.TOL_UNIT_MMU)
            {
                return "mmu";
            }
            if (unit == TOL_UNITS.TOL_UNIT_PERCENT)
            {
                return "%";
            }
            if (unit == TOL_UNITS.TOL_UNIT_PPM)
            {
                return "ppm";
            }
            return "Da";
        }
    }
}

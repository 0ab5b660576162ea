/*
 * Holds the main window's long-running commands: creating a project, generating sequence tags for
 * a search, and running a report script. Each one disables the window, does the heavy work with
 * progress wrappers around it, and re-enables the window in a finally block. Errors are reported
 * to the user rather than rethrown. Also holds a tooltip that remembers its owner, and a helper
 * that waits for the peak-detection-completed event of one project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using Microsoft.Win32;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;

using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.msparser;
using quasanix.msquantlib;
using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
    public partial class PurifierMainWindow : Window, System.IDisposable, System.ComponentModel.INotifyPropertyChanged, IDynamicFields, IPurifierGUIApplication
    {


        /// <summary>
        /// async void, so every failure must be caught inside; an exception escaping it would be
        /// raised on the dispatcher instead of reaching a caller.
        /// </summary>
        private async void addNewProject(NewProjectDefinition definition)
        {
            // Unless PurifierApiEnvironment.IsMDRONTA is true, the synchronous addNewProjectSTA
            // path handles the request and nothing below runs.
            if (PurifierApiEnvironment.IsMDRONTA != true)
            {
                addNewProjectSTA(definition);
                return;
            }

            // A busy application drops the request silently, before the window is disabled.
            if (this.IsBusy)
            {
                return;
            }
            this.SetIsEnabled(false);

            // Its token lets CreateNewProjectManagerAsync be cancelled; it is disposed only after
            // the whole operation.
            using (var cancellationHelper = new ServerLoginCancellationHelper())
            {
                // the usage of the application busy lock + the boolean mEnabled is
                // to cope with the application busy lock but instead of testing it directly
                // use the recursive lock test method
                using (var busyLock = new ApplicationBusyLock())
                {
                    try
                    {
                        using (var wfhDlg = new WFHLongWaitHelper(this))
                        {
                            // reset the file dialog path
                            foreach (var f in definition)
                            {
                                // For a file at C:\data\run1.raw, C:\data is stored as the last
                                // path for that file's format type.
                                if (f.IsRovProjectFile == false)
                                {
                                    // remember last file dialog path
                                    // take the directory name of the file not the path the user may have changed this path
                                    Settings.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(f.DataSourceFormat)
                                        , Alphaleonis.Win32.Filesystem.Directory.GetParent(f.Path).FullName);
                                }
                            }
                            IProjectManager tempManager = null;

                            // The timer label uses the first entry's path, so definition must hold
                            // at least one entry.
                            using (var t = new WaitAndTaskTimer("Creating new project for " + definition[0].Path, this.LoggingMonitor, ErrorCodes_e.MSPURIFIER_OPERATION_ABORTED_BY_USER))
                            {
                                using (var wfp = new PurifierAggregatingProgressWrapper(1, TaskNames.TASK_CREATENEWPROJECT, true))
                                {
                                    // Awaited on the UI thread, so the validity check and
                                    // handleValidNewManager below run back on that thread.
                                    tempManager = await IProjectManagerFactory.CreateNewProjectManagerAsync(definition, cancellationHelper.Token);
                                }
                            }

                            // A null manager results in no project and no error message.
                            if (tempManager != null)
                            {
                                if (!tempManager.IsValid)
                                {
                                    // An invalid manager carries its own errors, which are shown
                                    // by treating it as an ErrorHandler.
                                    this.ReportError((ErrorHandler)tempManager);
                                }
                                else
                                {
                                    handleValidNewManager(tempManager, definition);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is both shown and logged, and not rethrown.
                        ReportException(ex, (quasanix.msparser.ms_loggingmonitor.Source_e)7);
                        // eat exception, we can't do very much
                        ms_loggingmonitor.getDefaultMonitor().LogException(ex, (quasanix.msparser.ms_loggingmonitor.Source_e)7, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                    finally
                    {
                        this.SetIsEnabled(true);
                    }
                }
            }
        }

        /// <summary>
        /// Submits search tags.
        /// </summary>
        internal async void MascotSearchAllTags_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A command already handled elsewhere is ignored; marking it handled stops other
                // handlers running it again.
                if (e.Handled == false)
                {
                    e.Handled = true;

                    this.SetIsEnabled(false);

                    var tags = new List<MGFSequenceTagsQuery>();
                    // Shared between the background task, which sets it on cancel, and the UI code
                    // after the await, which reads it.
                    var wasCancelled = new LockableValue<bool>(false);

                    using (var wfhDlg = new WFHLongWaitHelper(this))
                    {
                        using (var waitCursor = new WaitCursor())
                        {
                            // Only the first project's peak lists are used; First() throws when
                            // there are no projects.
                            var peaklists = ActiveProjectManager.Projects.First().PeakLists;

                            // The loading and tag generation run on the thread pool. The tags list
                            // is written only by this task and read only after the await, so it is
                            // never touched by two threads at once.
                            await Task.Run(() =>
                            {
                                // Peak lists are loaded on demand, with progress pumped from the
                                // manager's MdroProgressMonitor.
                                if (!peaklists.Loaded)
                                {
                                    using (new PurifierAggregatingProgressWrapper(1, TaskNames.TASK_LOADPEAKLISTS, true))
                                    {
                                        using (var wfp = new PurifierMdroProgressPump(PurifierProgressPump.GetDefaultProgressPump(),
                                            ActiveProjectManager.MdroProgressMonitor, TaskNames.TASK_LOADPEAKLISTS, true))
                                        {
                                            peaklists.LoadPeaklists();
                                        }
                                    }
                                }

                                using (var wfp = new PurifierProgressWrapper(1, TaskNames.TASK_GENERATING_TAGS, true))
                                {
                                    // Indexing is 1-based. peaklists[i, 1] is read only for its
                                    // PrecursorCount, then one tag query is added per precursor.
                                    // Lists with 2, 1 and 4 precursors give 7 queries.
                                    for (int i = 1, size = peaklists.Count; i <= size; i++)
                                    {
                                        var peakList = peaklists[i, 1];

                                        for (int l = 1; l <= peakList.PrecursorCount; l++)
                                        {
                                            quasanix.purifier_api.PeakList pl = peaklists[i, l];
                                            tags.Add(pl.GetAllTags());
                                        }

                                        // Progress and cancellation are checked once per peak
                                        // list, not per precursor.
                                        wfp.UpdateProgress(1, i, size, i, size);
                                        if (wfp.IsCancelRequested())
                                        {
                                            // Cancelling drops the whole search, including any
                                            // tags already collected.
                                            wasCancelled.Value = true;
                                            return;
                                        }
                                    }
                                }
                            });

                            // Re-enabled before the search is submitted. The finally block covers
                            // exceptions and the cancelled path.
                            this.SetIsEnabled(true);
                            if (!wasCancelled.Value)
                            {
                                SubmitSequenceTagSearch(tags, ActiveProjectDocument);
                            }
                        }

                    }
                }
            }
            finally
            {
                // Only re-enables when still disabled, so the normal path does not toggle it
                // twice.
                if (this.GetIsEnabled() == false)
                {
                    this.SetIsEnabled(true);
                }
            }
        }

        /// <summary>
        /// Executes the report command.
        /// </summary>
        private async void RunReportCommand_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Set before the try, so the finally block also re-enables after a cancelled wizard or
            // a failed options step.
            this.SetIsEnabled(false);

            // the usage of the application busy lock + the boolean mEnabled is
            // to cope with the application busy lock but instead of testing it directly
            // use the recursive lock test method
            try
            {
                ReportScript report = e.Parameter as ReportScript;
                // e.Parameter must be a ReportScript; its details are reloaded from its Path
                // before use.
                report = ReportScript.LoadReportDetails(report.Path);
                int result = 0;

                if (report.IsWizard)
                {
                    ReportWizardDlg wizard = new ReportWizardDlg(report, new IProjectManager[] { ActiveProjectManager }) { Owner = this };
                    // A modal dialog; closing or cancelling it (null or false) runs no report.
                    bool? dlgResult = wizard.BusyShowDialog();

                    if (dlgResult is null || dlgResult == false)
                    {
                        return;     // user cancelled ?
                    }
                }

                // The busy lock is held only while options are written and the script runs, not
                // while the wizard is open.
                using (var busyLock = new ApplicationBusyLock())
                {
                    // Its FilePath receives the options from CreateReportOptions and is passed to
                    // RunReportAsync.
                    using (var tmp = new quasanix.purifier_api.TemporaryFile(".tmp"))
                    {
                        // Tick counts per known title. Any other title leaves count null, which
                        // also passes false as the wrapper's last argument.
                        int? count = null;       // # ticks in wait/ global progress
                        if (report.Title == "ANOVA")
                        {
                            count = 10;
                        }
                        else if (report.Title == "ANOVA plus clustering")
                        {
                            count = 13;
                        }
                        else if (report.Title == "Box plot")
                        {
                            count = 7;
                        }
                        else if (report.Title == "Hierarchical clustering")
                        {
                            count = 11;
                        }
                        else if (report.Title == "K-means clustering")
                        {
                            count = 12;
                        }
                        else if (report.Title == "PCA")
                        {
                            count = 13;
                        }
                        else if (report.Title == "Peptides")
                        {
                            count = 9;
                        }
                        else if (report.Title == "Proteins")
                        {
                            count = 8;
                        }
                        else if (report.Title == "Quality")
                        {
                            count = 9;
                        }
                        else if (report.Title == "Table-matches")
                        {
                            count = 9;
                        }
                        else if (report.Title == "Table-peptides")
                        {
                            count = 8;
                        }
                        else if (report.Title == "Table-peptides-int")
                        {
                            count = 8;
                        }
                        else if (report.Title == "Table-proteins")
                        {
                            count = 8;
                        }
                        else if (report.Title == "Volcano plot")
                        {
                            count = 10;
                        }

                        string reportExportFilePath = ReportingMethods.CreateReportExportFilePath(report);

                        using (var wfp = new PurifierAggregatingProgressWrapper(1, "Running report", true, count is not null))
                        {
                            bool res = ReportingMethods.CreateReportOptions(ActiveProjectManager,
                                ActiveProjectManager.LoadedSearch, report, reportExportFilePath, tmp.FilePath);
                            // The manager's errors are shown and then cleared, so they are not
                            // shown again by a later operation.
                            if (!res)
                            {
                                ReportError((ErrorHandler)ActiveProjectManager);
                                ((ErrorHandler)ActiveProjectManager).clearAllErrors();
                                return;
                            }

                            wfp.UpdateProgress(1, 0, 20, true);
                            // The same wrapper and count are passed in, so the script drives the
                            // progress shown here.
                            result = await report.RunReportAsync(tmp.FilePath, wfp, count);
                        }

                        // Zero means success, and the export file is handed to Process.Start. Any
                        // other value shows the report's own errors.
                        if (result == 0)
                        {
                            Process.Start(reportExportFilePath);
                        }
                        else
                        {
                            this.ReportError(report);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged first, then shown; the exception is not rethrown.
                LoggingController.LoggingMonitor.LogException(ex, (quasanix.msparser.ms_loggingmonitor.Source_e)6, PurifierApiEnvironment.IsLogExceptionStackTrace);
                this.ReportException(ex, (quasanix.msparser.ms_loggingmonitor.Source_e)6);
            } // anything goes wrong, just swallow it up
            finally
            {
                this.SetIsEnabled(true);
            }
        }

    }
    /// <summary>
    /// i.e. equivalent of a tooltip but this one stays up.
    /// </summary>
    public class ExtendedToolTip : ToolTip
    {
        /// <summary>
        /// Whatever created the tooltip; set only in the constructor.
        /// </summary>
        public object Owner { get; private set; }

        public ExtendedToolTip(object owner)
        {
            Owner = owner;
            // Fixed colours, so the look does not depend on the system tooltip theme.
            this.Background = Brushes.LightYellow;
            this.Foreground = Brushes.Black;
        }
    }

    /// <summary>
    /// Helper class to wait asynchronously for the peak detection to finish in a specific project (used in automatic analysis).
    /// </summary>
    internal partial class WaitForPeakDetectionCompleted
    {
        /// <summary>
        /// Only completion events whose Manager is this same instance count.
        /// </summary>
        private IProjectManager manager_;
        int projectIndex_;
        private bool _finished;
        /// <summary>
        /// Guards _finished, which the event handler sets and the waiting thread reads.
        /// </summary>
        readonly object lock_;
        internal bool IsFinished
        {
            get
            {
                lock (lock_)
                {
                    return _finished;
                }
            }
            private set
            {
                lock (lock_)
                {
                    if (_finished != value)
                    {
                        _finished = value;
                    }
                }
            }
        }

        internal WaitForPeakDetectionCompleted(IProjectManager manager, int projectIndex = 1)
        {
            lock_ = new();
            this.manager_ = manager;
            // An index outside 1..GetNumberOfProjects() throws for independent multifile managers
            // and otherwise falls back to 1. With 3 projects, index 5 becomes 1 unless the manager
            // is independent multifile.
            if (projectIndex < 1 || projectIndex > manager.GetNumberOfProjects())
            {
                if (manager.IsIndependentMultifile)
                {
                    throw new ArgumentOutOfRangeException("projectIndex");
                }
                projectIndex = 1;
            }
            this.projectIndex_ = projectIndex;
            IsFinished = false;
        }

        /// <summary>
        /// Meant as a handler for peak detection completed events; events for other managers or
        /// other project indexes are ignored.
        /// </summary>
        internal void PeakDetectionFinished(Object sender, PeakDetectionCompletedEventArgs args)
        {
            if (Object.ReferenceEquals(args.Manager, manager_) && args.ProjectIndex == this.projectIndex_)
            {
                IsFinished = true;
            }
        }
        /// <summary>
        /// Waits until finished - or timeout in secs - initially the full timeout period.
        /// </summary>
        /// <param name="timeOutInSeconds"></param>
        internal void WaitForCompletion(int timeOutInSeconds = 60)
        {
            // Blocks the calling thread, polling once per second for at most timeOutInSeconds
            // seconds, so 60 means up to 60 waits. Zero or less returns at once. A timeout is not
            // reported, so callers must check IsFinished afterwards.
            for (var i = 0; IsFinished == false && i < timeOutInSeconds; i++)
            {
                Task.Delay(1000).Wait();   // sync
            }
        }
    }
}

using quasanix.purifier_api.Events;
using quasanix.purifier_api.progress;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace quasanix.purifier_api.tasks
{
    public class WorkerJobQueue
    {
        /// <summary>
        /// The global worker job queue.
        /// </summary>
        static WorkerJobQueue globalQueue_ = null;

        /// <summary>
        /// Event that is triggered when something is placed on the queue.
        /// </summary>
        private EventHandler changed_;

        /// <summary>
        /// The collection of worker jobs that need to be processed.
        /// </summary>
        private  Queue<WorkerJob> jobs_;

        /// <summary>
        /// The collection of active worker jobs.
        /// </summary>
        private List<WorkerJob> activeJobs_;

        /// <summary>
        /// The collection of Running Jobs.
        /// </summary>
        private List<WorkerJob> runningJobs_;

        private object runningJobsLock_;

        /// <summary>
        /// Exclusive access to the queued jobs.
        /// </summary>
        private object jobsLock_;

        /// <summary>
        /// Exclusive access to the active jobs.
        /// </summary>
        private object activeJobsLock_;

        /// <summary>
        /// Trigger the changed_ event in a separate thread.
        /// </summary>
        private void onChanged()
        {
            if (changed_ != null)
            {
                Delegate[] invokedMethods = changed_.GetInvocationList();
                // Each handler is started asynchronously, so the caller of onChanged never blocks
                // on the queue logic and a handler that throws cannot stop the others from
                // running.
                for (int i = 0; i < invokedMethods.Count(); ++i)
                    ((EventHandler)invokedMethods[i]).BeginInvoke(this, EventArgs.Empty, endAsyncEvent, null);
            }
        }

        /// <summary>
        /// Called when the async onChanged event is complete.
        /// </summary>
        /// <param name="iar">The iar.</param>
        private void endAsyncEvent(IAsyncResult iar)
        {
            // The cast to AsyncResult holds because every call arriving here was started through
            // BeginInvoke in onChanged, which hands back that type.
            EventHandler del = (EventHandler)((System.Runtime.Remoting.Messaging.AsyncResult)iar).AsyncDelegate;
            try
            {
                // End the completed asynchronous call and get the results.
                del.EndInvoke(iar);
            }
            catch (Exception e)
            {
                // EndInvoke rethrows whatever the handler threw on its pool thread; logging it
                // here keeps the failure from being lost.
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.JOBQUEUE, e.HResult, e.Message);
            }
        }

        /// <summary>
        /// <para>Handler used to allow access to the UI by other threads using the Dispatch functionality</para>
        /// <para>See WorkerJob Constructor and RunWorkerOnUIThread</para>
        /// </summary>
        public RunWorkerOnUIThreadHandler RunWorkerOnUIThreadHandler { get; set; }

        /// <summary>
        /// Gets the default worker job queue.
        /// </summary>
        /// <returns></returns>
        public static WorkerJobQueue GetDefaultWorkerJobQueue()
        {
            // The check and the assignment are not locked, so two threads calling this at once for
            // the first time could each build their own queue.
            if (globalQueue_ == null)
            {
                globalQueue_ = new WorkerJobQueue();
            }
            return globalQueue_;
        }

        /// <summary>
        /// The maximum number of jobs that can be active at one time.
        /// </summary>
        public int MaxActiveJobs { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has active jobs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has active jobs; otherwise, <c>false</c>.
        /// </value>
        public bool HasActiveJobs
        {
            get
            {
                // A queue holding only finished or cancelled jobs does not count as active,
                // because HasQueuedJobs skips such entries.
                return activeJobs_.Count > 0 || HasQueuedJobs || runningJobs_.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has queued jobs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has queued jobs; otherwise, <c>false</c>.
        /// </value>
        public bool HasQueuedJobs
        {
            get
            {
                lock (jobsLock_)
                {
                    if (jobs_.Count == 0)
                        return false;
                    foreach (WorkerJob job in jobs_)
                    {
                        // Entries stay in the queue until do_OnChanged dequeues them, so completed or
                        // cancelled ones are still seen here and have to be ignored.
                        if (!job.Worker.IsCompleted && !job.Worker.CancellationPending)
                            return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerJobQueue"/> class.
        /// </summary>
        public WorkerJobQueue()
        {
            jobs_ = new Queue<WorkerJob>();
            // With the default of 1, queued jobs run strictly one after another.
            MaxActiveJobs = 1;
            activeJobs_ = new List<WorkerJob>();
            runningJobs_ = new List<WorkerJob>();
            jobsLock_ = new object();
            activeJobsLock_ = new object();
            runningJobsLock_ = new object();
            // The queue subscribes to its own changed event, so every enqueue and every finished
            // queued job leads to another attempt to start waiting jobs.
            changed_ += do_OnChanged;
        }

        /// <summary>
        /// Dos the on changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void do_OnChanged(object sender, EventArgs args)
        {
            // jobsLock_ is always taken before activeJobsLock_; worker_PropertyChanged takes only
            // activeJobsLock_, and QueueWorker and CancelAndClearQueue take one lock at a time, so
            // the ordering cannot deadlock.
            lock (jobsLock_)
            {
                lock (activeJobsLock_)
                {
                    bool doExit = false;
                    while (!doExit)
                    {
                        // Jobs keep being started until the active limit is reached or the queue
                        // is empty; when MaxActiveJobs is 0 or less, nothing is started.
                        if (activeJobs_.Count >= MaxActiveJobs)
                            doExit = true;
                        else if (jobs_.Count == 0)
                            doExit = true;
                        else
                        {
                            WorkerJob job = jobs_.Dequeue();
                            // A job without a worker, or whose worker has already completed, is
                            // dequeued and dropped without being started.
                            if (job.Worker != null && !job.Worker.IsCompleted)
                            {
                                if (job.ThreadRunType == WorkerJob.ThreadSettings.QUEUE_MTA_THREAD || job.ThreadRunType == WorkerJob.ThreadSettings.QUEUE_STA_THREAD)
                                {
                                    // The job is placed in the active list and its completion
                                    // handler attached before the thread starts, so a job that
                                    // finishes immediately is still found and removed.
                                    activeJobs_.Add(job);
                                    // The subscription is never removed, so a worker queued more
                                    // than once would get the handler more than once.
                                    job.Worker.PropertyChanged += new PropertyChangedEventHandler(worker_PropertyChanged);
                                    Thread thread = new Thread(() => job.RunJob());
                                    thread.SetApartmentState(job.ThreadRunType == WorkerJob.ThreadSettings.QUEUE_STA_THREAD ? ApartmentState.STA : ApartmentState.MTA);
                                    thread.Start();
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The Worker.IsCompleted property changed to true so remove this worker from the active list
        /// and signal a change to do the next worker job.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void worker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the completion of a worker tracked as active frees a slot; every other property
            // change is ignored.
            if (sender is Worker && e.PropertyName.Equals("IsCompleted"))
            {
                bool removed = false;
                lock (activeJobsLock_)
                {
                    WorkerJob masterJob = null;
                    foreach (WorkerJob job in activeJobs_)
                    {
                        if (job.Worker == sender)
                        {
                            masterJob = job;
                            break;
                        }
                    }
                    if (masterJob != null)
                    {
                        activeJobs_.Remove(masterJob);
                        removed = true;
                    }
                }
                // onChanged is called after activeJobsLock_ has been released, and it runs
                // asynchronously, so do_OnChanged takes its locks on a different thread.
                if (removed)
                    onChanged();
            }
        }


        /// <summary>
        /// The Worker.IsCompleted property changed to true so remove this worker from the running list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void runningWorker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This handler serves the jobs that run immediately; it only removes them from the
            // running list and never starts queued work.
            if (sender is Worker && (e.PropertyName == "IsCompleted"))
            {
                lock (runningJobsLock_)
                {
                    WorkerJob masterJob = null;
                    foreach (WorkerJob job in runningJobs_)
                    {
                        if (job.Worker == sender)
                        {
                            masterJob = job;
                            break;
                        }
                    }
                    if (masterJob != null)
                    {
                        runningJobs_.Remove(masterJob);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the worker.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns></returns>
        public bool QueueWorker(WorkerJob job)
        {
            // Jobs that run immediately skip MaxActiveJobs entirely; only the two QUEUE settings
            // go through the queue.
            switch (job.ThreadRunType)
            {
                case WorkerJob.ThreadSettings.RUN_IMMEDIATELY_CURRENT_THREAD:
                    lock (runningJobsLock_)
                    {
                        // The job is added and its handler attached under the lock before the run,
                        // so a job that completes at once still finds itself in the list.
                        runningJobs_.Add(job);
                        job.Worker.PropertyChanged += new PropertyChangedEventHandler(runningWorker_PropertyChanged);
                    }
                    // This runs synchronously on the caller's thread, so QueueWorker returns only
                    // after the job has finished.
                    job.RunJob();
                    break;
                case WorkerJob.ThreadSettings.RUN_IMMEDIATELY_MTA_THREAD:
                    lock (runningJobsLock_)
                    {
                        runningJobs_.Add(job);
                        job.Worker.PropertyChanged += new PropertyChangedEventHandler(runningWorker_PropertyChanged);
                    }
                    System.Threading.Thread thread = new System.Threading.Thread(() => job.RunJob());
                    thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                    thread.Start();
                    break;
                case WorkerJob.ThreadSettings.RUN_IMMEDIATELY_STA_THREAD:
                    lock (runningJobsLock_)
                    {
                        runningJobs_.Add(job);
                        job.Worker.PropertyChanged += new PropertyChangedEventHandler(runningWorker_PropertyChanged);
                    }
                    thread = new System.Threading.Thread(() => job.RunJob());
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                    break;
                case WorkerJob.ThreadSettings.QUEUE_MTA_THREAD:
                case WorkerJob.ThreadSettings.QUEUE_STA_THREAD:
                    lock (jobsLock_)
                    {
                        jobs_.Enqueue(job);
                    }
                    // Enqueueing alone starts nothing; onChanged triggers the asynchronous
                    // scheduling that dequeues the job.
                    onChanged();
                    break;
                default:
                    // An unrecognised setting returns false and neither runs nor tracks the job.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Cancels the and clear queue.
        /// </summary>
        public void CancelAndClearQueue()
        {
            lock (jobsLock_)
            {
                // Waiting jobs are simply discarded; they are never started, so their workers
                // never raise IsCompleted.
                jobs_.Clear();
            }

            lock (activeJobsLock_)
            {
                // Active and running jobs are only asked to cancel; they stay in their lists until
                // their workers report IsCompleted.
                foreach (WorkerJob job in activeJobs_)
                    job.Worker.RequestCancellation();
            }

            lock (runningJobsLock_)
            {
                foreach (WorkerJob job in runningJobs_)
                    job.Worker.RequestCancellation();
            }
        }

        /// <summary>
        /// Gets the active job titles.
        /// </summary>
        /// <returns></returns>
        public List<string> GetActiveJobTitles()
        {
            List<string> titles = new List<string>();
            // HasActiveJobs also counts queued jobs, but only active and running jobs add titles,
            // so queued ones never show up here.
            if (HasActiveJobs)
            {
                lock (activeJobsLock_)
                {
                    foreach (WorkerJob job in activeJobs_)
                    {
                        if (!job.Worker.IsCancelled && !job.Worker.IsCompleted)
                            titles.Add(job.JobTitle);
                    }
                }
                lock (runningJobsLock_)
                {
                    foreach (WorkerJob job in runningJobs_)
                    {
                        if (!job.Worker.IsCancelled && !job.Worker.IsCompleted)
                            titles.Add(job.JobTitle);
                    }
                }
            }
            return titles;
        }

    }

    /// <summary>
    /// Runs one DoWork handler on behalf of a job, keeps its progress item in the progress pump in
    /// step, stores the last exception and error, and always raises RunWorkerCompleted and then
    /// IsCompleted when CallRunDoWork finishes.
    /// </summary>
    public class Worker : INotifyPropertyChanged
    {
        /// <summary>
        /// Values of <see cref="Error"/>.
        /// </summary>
        public static class ErrorType
        {
            /// <summary>No error recorded.</summary>
            public const int OK = 0;
        }

        /// <summary>
        /// Gets or sets the e_.
        /// </summary>
        /// <value>
        /// The e_.
        /// </value>
        Exception e_;

        /// <summary>
        /// Exclusive access to the class variables.
        /// </summary>
        private object lock_ = null;

        /// <summary>
        /// Gets the lock.
        /// </summary>
        /// <value></value>
        private object Lock
        {
            get
            {
                // The lazy creation is not locked, so two threads that first reach it together
                // could each lock a different object.
                if (lock_ == null)
                {
                    lock_ = new object();
                }
                return lock_;
            }
        }

        /// <summary>
        /// The cancellation pending
        /// </summary>
        private bool cancellationPending_ = false;

        /// <summary>
        /// The progress pump.
        /// </summary>
        private PurifierProgressPump progressPump_ = null;

        /// <summary>
        /// The redirected progress job id.
        /// </summary>
        long redirectedProgressJobId_ = 0;

        /// <summary>
        /// The progress job id.
        /// </summary>
        long progressJobId_ = 0;

        /// <summary>
        /// The redirected pump.
        /// </summary>
        private PurifierProgressPump redirectedPump_ = null;

        /// <summary>
        /// The show cancel.
        /// </summary>
        private bool showCancel_;

        /// <summary>
        /// The show total progress.
        /// </summary>
        private bool showTotalProgress_;

        /// <summary>
        /// The completed.
        /// </summary>
        private bool completed_ = false;

        /// <summary>
        /// The last error.
        /// </summary>
        private Tuple<int, string> lastError_ = null;

        /// <summary>
        /// The work arguments.
        /// </summary>
        private DoWorkEventArgs args_;

        /// <summary>
        /// The parameters passed on to the RunWorkerCompleted event handler.
        /// </summary>
        private Dictionary<string, Object> mRunWorkerCompletedEventArgsParameters_;

        /// <summary>
        /// The message.
        /// </summary>
        private string message_;

        /// <summary>
        /// The do work.
        /// </summary>
        public DoWorkEventHandler DoWork;

        /// <summary>
        /// The run worker completed.
        /// </summary>
        public RunWorkerCompletedEventHandler RunWorkerCompleted;

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        protected DoWorkEventArgs Args
        {
            get
            {
                return args_;
            }
            set
            {
                if (args_ != value)
                {
                    args_ = value;
                    this.RaisePropertyChanged("Args");
                }
            }
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        protected Exception Exception
        {
            get
            {
                return e_;
            }
            set
            {
                if (e_ != value)
                {
                    e_ = value;
                    this.RaisePropertyChanged("Exception");
                }
            }
        }

        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <value>The last error.</value>
        protected Tuple<int, string> LastError
        {
            get
            {
                return lastError_;
            }
            set
            {
                if (lastError_ != value)
                {
                    lastError_ = value;
                    this.RaisePropertyChanged("LastError");
                }
            }
        }


        /// <summary>
        /// Gets the result.
        /// </summary>
        public Object Result
        {
            // Until CallRunDoWork or RunDoWork has created the arguments, there is no result and
            // null is returned.
            get { return this.Args != null ? this.Args.Result : null; }
        }
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                return message_;
            }
            private set
            {
                if (message_ != value)
                {
                    message_ = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }


        /// <summary>
        /// Gets a value indicating whether [cancellation pending].
        /// </summary>
        /// <value><c>true</c> if [cancellation pending]; otherwise, <c>false</c>.</value>
        public bool CancellationPending
        {
            get
            {
                lock (Lock)
                {
                    return this.cancellationPending_;
                }
            }
            protected internal set
            {
                lock (Lock)
                {
                    if (cancellationPending_ != value)
                    {
                        cancellationPending_ = value;
                        // The event is raised while the lock is still held, so handlers run under
                        // this worker's lock.
                        this.RaisePropertyChanged("CancellationPending");
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancelled
        {
            get
            {
                return this.CancellationPending;
            }
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public PurifierProgressPump Progress
        {
            get
            {
                // A worker with no pump of its own reports to the shared default pump.
                if (progressPump_ == null)
                    return PurifierProgressPump.GetDefaultProgressPump();
                else
                    return progressPump_;
            }
            set
            {
                progressPump_ = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is progress job id set.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is progress job id set; otherwise, <c>false</c>.
        /// </value>
        public bool IsProgressJobIdSet { get; private set; }

        /// <summary>
        /// Gets the progress job id.
        /// </summary>
        /// <value>The progress job id.</value>
        public long ProgressJobId
        {
            get
            {
                return this.progressJobId_;
            }
            private set
            {
                if (progressJobId_ != value)
                {
                    progressJobId_ = value;
                    // Once set, IsProgressJobIdSet stays true; assigning the same id again changes
                    // nothing.
                    IsProgressJobIdSet = true;
                    this.RaisePropertyChanged("ProgressJobId");
                }
            }
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>The error.</value>
        public int Error
        {
            get
            {
                if (lastError_ == null)
                {
                    // 0 stands for no recorded error, so an error code of 0 passed to SetError
                    // cannot be told apart from no error.
                    return 0;
                }
                else
                {
                    return lastError_.Item1;
                }
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                if (lastError_ == null)
                {
                    return null;
                }
                else
                {
                    return lastError_.Item2;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this work was completed.
        /// </summary>
        /// <value><c>true</c> if this work was completed; otherwise, <c>false</c>.</value>
        public bool IsCompleted
        {
            get
            {
                lock (completedLock_)
                {
                    return this.completed_;
                }
            }

            set
            {
                lock (completedLock_)
                {
                    this.completed_ = value;
                }
                // IsCompleted is raised on every assignment, even when the value does not change,
                // and the queues rely on it to drop finished jobs.
                this.RaisePropertyChanged("IsCompleted");
            }
        }

        /// <summary>
        /// Locks completed
        /// </summary>
        private Object completedLock_ = new Object();


        /// <summary>
        /// Initializes a new instance of the <see cref="Worker"/> class.
        /// </summary>
        /// <param name="showCancel">if set to <c>true</c> [show cancel].</param>
        /// <param name="showTotalProgress">if set to <c>true</c> [show total progress].</param>
        public Worker(bool showCancel = true, bool showTotalProgress = false)
        {
            showCancel_ = showCancel;
            showTotalProgress_ = showTotalProgress;
        }

        /// <summary>
        /// Arguments parameters are allowed in the RunWorkerCompleted event handler for
        /// post-processing purposes. Values which are added using this method will be added
        /// to the result argument as a parameter that can be accessed at run-time if needed.
        /// </summary>
        /// <param name="parameter">The name of the object parameter to add.</param>
        /// <param name="value">A valid object having <paramref name="parameter"/> as the name
        /// of the parameter.</param>
        /// 
        public void AddRunWorkerCompletedEventArgsParameters(string parameter, Object value)
        {
            if (this.mRunWorkerCompletedEventArgsParameters_ == null)
            {
                this.mRunWorkerCompletedEventArgsParameters_ = new Dictionary<string, Object>();
            }
            // A later value under the same name replaces the earlier one.
            this.mRunWorkerCompletedEventArgsParameters_[parameter] = value;
        }

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorMessage">The error message.</param>
        public void SetError(int errorCode, String errorMessage)
        {
            // This writes the field directly, so no LastError change notification is raised.
            lastError_ = new Tuple<int, string>(errorCode, errorMessage);
        }

        /// <summary>
        /// Runs the process.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="numberofTasks">The number of tasks.</param>
        /// <param name="jobTitle">The job title.</param>
        public void CallRunDoWork(object argument, int numberofTasks, string jobTitle)
        {
            try
            {
                // The arguments are created here so that Result and the completion event in the
                // finally block have something to read even when RunDoWork throws.
                args_ = new DoWorkEventArgs(argument);
                this.RunDoWork(argument, numberofTasks, jobTitle);
            }
            catch (AggregateException e)
            {
                this.e_ = e;
                e.Handle(x =>
                {
                    internalclasses.PurifierApiEnvironment.LoggingMonitor.LogException(x, ms_loggingmonitor.Source_e.JOBQUEUE, internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
                    // Returning false marks every inner exception as unhandled, so after each is
                    // logged Handle throws again and the exception leaves CallRunDoWork after the
                    // finally block has run.
                    return false;
                });
                this.lastError_ = new Tuple<int, string>(e.HResult, e.Message);
            }
            catch (Exception ex)
            {
                this.e_ = ex;
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.WORKER, 0, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.WORKER, 0, ex.StackTrace);
                this.lastError_ = new Tuple<int, string>(ex.HResult, ex.Message);
            }
            finally
            {
                //RunWorkerCompleted is raised in the finally block, so anyone waiting on events is told of completion.
                if (RunWorkerCompleted != null)
                {
                    // Cancelled carries CancellationPending, so a job that was only asked to
                    // cancel is reported as cancelled even when it ran to the end.
                    PurifierRunWorkerCompletedEventArgs eventArgs = new PurifierRunWorkerCompletedEventArgs(args_.Result, e_, this.CancellationPending, mRunWorkerCompletedEventArgsParameters_);
                    RunWorkerCompleted(this, eventArgs);
                }

                try
                {
                    // The progress item is completed and removed only after RunWorkerCompleted has
                    // run, so handlers still see it.
                    Progress.CompleteTask(progressJobId_);
                    Progress.RemoveProgressItem(progressJobId_);
                }
                catch (IndexOutOfRangeException)
                {
                    //Progress bar was not found.... continue on.....
                    ;
                }
                // IsCompleted is set last, which means the queues drop the job only after its
                // completion handlers and progress cleanup are done.
                if (!this.IsCompleted)
                {
                    this.IsCompleted = true;
                }

            }
        }

        /// <summary>
        /// The inner do work.
        /// </summary>
        /// <param name="argument">
        /// The argument.
        /// </param>
        public virtual void RunDoWork(object argument, int numberOfTasks, string jobTitle)
        {
            // The existing arguments are kept so that a call coming through CallRunDoWork writes
            // its result into the same object the completion event reads.
            if (args_ == null)
                args_ = new DoWorkEventArgs(argument);
            try
            {
                // The progress item is created before DoWork runs, so progressJobId_ is valid for
                // the UpdateProgress calls made inside DoWork.
                ProgressJobId = Progress.AddProgressItem(numberOfTasks, jobTitle, showCancel_, showTotalProgress_, true);

                Progress.PropertyChanged(progressJobId_, PropertyChangedHandler);
                if (DoWork != null)
                {
                    DoWork(this, args_);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught here and only recorded, so CallRunDoWork's own catch
                // blocks see only failures thrown from an override.
                this.e_ = ex;
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.WORKER, 0, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.WORKER, 0, ex.StackTrace);
                this.lastError_ = new Tuple<int, string>(ex.HResult, ex.Message);
            }
        }

        /// <summary>
        /// Sets the info.
        /// </summary>
        /// <param name="info">The info.</param>
        public void SetJobInfo(string info)
        {
            try
            {
                Progress.SetJobInfo(progressJobId_, info);
            }
            catch (Exception)
            {
                //Return without doing anything if the progress pump is not registered
            }
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="taskCompleted">The task completed.</param>
        /// <param name="totalCompleted">The total completed.</param>
        /// <param name="indeterminate">if set to <c>true</c> [indeterminate].</param>
        /// <param name="message">The message.</param>
        /// <param name="status">The status.</param>
        public void UpdateProgress(int task, short taskCompleted, short totalCompleted, bool indeterminate, string message, ProgressStatus status = ProgressStatus.Running)
        {
            try
            {
                // Message is set before the pump is updated, so it is kept even if the progress
                // item is missing.
                Message = message;
                Progress.UpdateProgress(progressJobId_, task, taskCompleted, totalCompleted, indeterminate, message, status);
            }
            catch (IndexOutOfRangeException)
            {
                //Progress bar was not found.... continue on.....
                ;
            }
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="status">The status.</param>
        public void UpdateProgressIndeterminate(string message, ProgressStatus status = ProgressStatus.Running)
        {
            try
            {
                Message = message;
                // This uses the pump's indeterminate update with -1 as the final argument.
                Progress.UpdateProgressIndeterminate(progressJobId_, message, status, -1);
            }
            catch (IndexOutOfRangeException)
            {
                //Progress bar was not found.... continue on.....
                ;
            }
        }


        /// <summary>
        /// Progresses the changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        public virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            if ((sender is PurifierProgressItem && (args.PropertyName.Equals("CancelRequested"))))
            {
                // A cancel from the progress item only sets the flag; DoWork has to poll
                // CancellationPending to stop.
                this.CancellationPending = true;

                //There could be a dependency, if so cancel it
                if (redirectedPump_ != null)
                {
                    // The cancel is passed on to the pump that this work was redirected to, so the
                    // dependent job is cancelled as well.
                    redirectedPump_.SendCancelRequest(redirectedProgressJobId_);
                }

                if (Progress != null)
                {
                    Progress.SendCancelRequest(ProgressJobId);
                }
            }
            else if (sender is PurifierProgressItem && args.PropertyName.Equals("JobInfo"))
            {
                // Only job info coming from the redirected item is copied to this worker's own
                // progress item.
                if ((sender as PurifierProgressItem).Id.Equals(redirectedProgressJobId_))
                    Progress.SetJobInfo(ProgressJobId, (sender as PurifierProgressItem).JobInfo);
            }
        }

        /// <summary>
        /// Redirects the work to a different progress bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PurifierProgressItemRaisedEventArgs"/> instance containing the event data.</param>
        public virtual void Redirecting_ProgressItemRaised(object sender, PurifierProgressItemRaisedEventArgs args)
        {
            redirectedPump_ = sender as PurifierProgressPump;
            redirectedProgressJobId_ = args.Id;
            (sender as PurifierProgressPump).AddProgressChangedEventHandlerToTask(args.Id, Redirecting_progressChanged);
            redirectedPump_.PropertyChanged(args.Id, PropertyChangedHandler);
        }

        /// <summary>
        /// Requests the cancellation.
        /// </summary>
        public void RequestCancellation()
        {
            CancellationPending = true;
        }

        /// <summary>
        /// Redirects the progress changed to forward events on to a different progress bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ProgressEventArgs" /> instance containing the event data.</param>
        protected internal virtual void Redirecting_progressChanged(object sender, ProgressEventArgs args)
        {
            if (sender is PurifierProgressItem)
            {
                // The subtask name is copied from the source item so the redirected progress shows
                // the same task labels.
                Progress.SetProgressItemTaskName(ProgressJobId, args.TaskId, (sender as PurifierProgressItem).GetSubtaskName(args.TaskId));
                if (args.Indeterminate)
                {
                    UpdateProgressIndeterminate(args.Message, args.Status);
                }
                else
                {
                    UpdateProgress(args.TaskId, args.TaskPercentageComplete, args.TotalPercentageComplete, args.Indeterminate, args.Message, args.Status);
                }
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
    }

    /// <summary>
    /// A worker that has not progress or cancel ability
    /// </summary>
    public class SilentWorker : Worker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SilentWorker" /> class.
        /// </summary>
        public SilentWorker()
            : base(true, false)
        {
        }

        /// <summary>
        /// Do the process
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="numberOfTasks">The number of tasks.</param>
        /// <param name="jobTitle">The job title.</param>
        public override void RunDoWork(object argument, int numberOfTasks, string jobTitle)
        {
            // Args is used rather than args_ so that setting it raises a change notification.
            if (Args == null)
            {
                Args = new DoWorkEventArgs(argument);
            }
            try
            {
                // No progress item is created, so UpdateProgress calls from DoWork go to progress
                // id 0.
                if (DoWork != null)
                {
                    DoWork(this, Args);
                }
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.WORKER, 0, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.DETAIL, ms_loggingmonitor.Source_e.WORKER, 0, ex.StackTrace);
                this.LastError = new Tuple<int, string>(ex.HResult, ex.Message);
            }
        }
    }


    /// <summary>
    /// Test worker
    /// </summary>
    public class TestWorker : Worker
    {
        int numberOfTasks_;
        public TestWorker()
            : base(true, false)
        {
            DoWork += doWork;
            RunWorkerCompleted += doFinished;
        }

        public override void RunDoWork(object argument, int numberOfTasks, string jobTitle)
        {
            numberOfTasks_ = numberOfTasks;
            base.RunDoWork(argument, numberOfTasks, jobTitle);
        }

        void doWork(Worker sender, DoWorkEventArgs args)
        {
            // Each task is given an equal share of the total. For example, with 4 tasks each is
            // 25%, and at i = 500 of task 2 the total is 25 + 12.5 = 37.5, which the short cast
            // turns into 37.
            double percentagePerTask = 100.0 / numberOfTasks_;
            long count = 0;

            for (int task = 1; task <= numberOfTasks_; ++task)
            {
                for (int i = 1; i <= 1000; ++i)
                {
                    Task.Delay(2).Wait();
                    double taskPercentage = percentagePerTask * (task - 1);
                    double subTaskPercentage = (i / 1000.0) * 100.0;
                    taskPercentage += percentagePerTask * (subTaskPercentage / 100.0);

                    UpdateProgress(task, (short)subTaskPercentage, (short)taskPercentage, false, "");
                    ++count;
                    // Checking after each step lets a cancel take effect within one delay of 2 ms;
                    // the outer check then ends the task loop.
                    if (CancellationPending)
                    {
                        break;
                    }
                }
                if (CancellationPending)
                    break;
            }
            args.Result = count;
        }

        void doFinished(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                Console.WriteLine("Error: {0} {1}", args.Error.HResult, args.Error.Message);
                return;
            }
            if (args.Cancelled)
            {
                Console.WriteLine("Cancelled");
                return;
            }
            Console.WriteLine("Finished: Count={0}", args.Result);
        }
    }

}

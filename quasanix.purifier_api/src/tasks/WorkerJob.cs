namespace quasanix.purifier_api.tasks
{
    /// <summary>
    /// Container class to store a worker object, an arguments object, and the number of subtasks in the worker
    /// </summary>
    public class WorkerJob
    {
        /// <summary>
        /// the worker object which will really be one of the derived classes from Worker
        /// e.g. MainWorker or DenovoWorker
        /// </summary>
        public Worker Worker
        {
            get;
            private set;
        }

        /// <summary>
        /// an object that gets passed through to DoWork, so every job may have different arguments
        /// Depending on your job, it might be best to create a class just for applying a pair of arguments for
        /// each thread to run.
        /// e.g. a Pair class or KeyValuePair may be best for arguments when getting PTMScore, so each job proces
        /// takes a scan (the first argument) and a peaklist (the second argument) along with its worker object.
        /// </summary>
        public object Arguments
        {
            get;
            private set;
        }

        /// <summary>
        /// The number of sub task in the Worker object.  If you know the job you're running
        /// is only dealing with one scan it might be best to make this two, 50% for processing
        /// the scan, and 50% for getting a new one from the job list.
        /// This number is used in the progress bar and helps give an indication of how
        /// far through the job list the process has reached.
        /// </summary>
        public int SubTaskCount
        {
            get;
            private set;
        }

        /// <summary>
        /// The title of a job as it will appear in the progress bar
        /// </summary>
        public string JobTitle
        {
            get;
            private set;
        }

        /// <summary>
        /// Describes the way the job will run.  
        /// </summary>
        public enum ThreadSettings
        {
            RUN_IMMEDIATELY_CURRENT_THREAD = 1,
            RUN_IMMEDIATELY_STA_THREAD = 2,
            RUN_IMMEDIATELY_MTA_THREAD = 3,
            QUEUE_STA_THREAD = 4,
            QUEUE_MTA_THREAD = 5,
            // The desktop program's names for the same ways of running.
            UI_THREAD = RUN_IMMEDIATELY_CURRENT_THREAD, USE_SYNC_UI_CONTEXT = RUN_IMMEDIATELY_CURRENT_THREAD,
            Foreground = RUN_IMMEDIATELY_STA_THREAD, Separate = RUN_IMMEDIATELY_MTA_THREAD,
            STA = QUEUE_STA_THREAD, STA_THREAD = QUEUE_STA_THREAD, STANummberAsCPUs = QUEUE_STA_THREAD, STANummberAsLogicalCPUs = QUEUE_STA_THREAD,
            MultiThread = QUEUE_MTA_THREAD, MultiThreaded = QUEUE_MTA_THREAD, MdroBackgroundThread = QUEUE_MTA_THREAD,
            NoLogging_ReportProgress_ShowUIWindow = QUEUE_MTA_THREAD,
            // Combined with | by their callers, so each pair must share one value: a queued background job.
            AllowSilentCancel = QUEUE_MTA_THREAD, ReadOnly = QUEUE_MTA_THREAD, BACKGROUND = QUEUE_MTA_THREAD, PAGEPROTECTED = QUEUE_MTA_THREAD
        };

        /// <summary>
        /// Chooses whether the job runs now on the current thread, now on a new STA or MTA thread,
        /// or goes on a queue.
        /// </summary>
        public ThreadSettings ThreadRunType
        {
            get;
            private set;
        }

        /// <summary>
        /// default Constructor
        /// </summary>
        /// <param name="worker">the worker object which will be called in RunDoWork, should be from a class derived from Worker</param>
        /// <param name="args">a single parameter which gets passed to the Worker object during DoWork</param>
        /// <param name="noSubTasks">the number of sub tasks within the worker object</param>
        /// <param name="jobTitle">the name applied to the above worker object</param>
        /// <param name="runType">the thread running behaviour that the job should take.</param>
        public WorkerJob(Worker worker, object args, int noSubTasks, string jobTitle, ThreadSettings runType)
        {
            Worker = worker;
            Arguments = args;
            SubTaskCount = noSubTasks;
            JobTitle = jobTitle;
            ThreadRunType = runType;
        }

        /// <summary>
        /// Passes the stored arguments, subtask count and title to the worker. The thread setting
        /// is not used here.
        /// </summary>
        public void RunJob()
        {
            Worker.CallRunDoWork(Arguments, SubTaskCount, JobTitle);
        }
    }
}

/*
 * Runs peak detection for one project on its own thread by calling the manager's ProcessScans, and
 * can start a following thread once this project has finished loading its data sources. The
 * constructor installs isPeakDetectionThreadReady as the project's CreatePeakListsFlowHandler. The
 * project calls it with whether it is still loading data sources. When loading is done, and a
 * NextThread exists that has not started, and this thread is still active, it starts NextThread. A
 * cancelled or failed worker makes the thread report itself finished and hides its result
 * filename.
 */
using System;
using System.Collections.Generic;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api;
using System.Windows.Forms;
using quasanix.purifier_api.progress;
using System.ComponentModel;
using Worker = quasanix.purifier_api.tasks.Worker;

namespace quasanix.purifier.gui.Lib
{
    public class PeakDetectionThread : quasanix.purifier_api.Utils.ThreadBase
    {
        private quasanix.purifier_api.Project project_;
		private PeakListsManager manager_;
		private Worker sender_;
		private int index_;
		private short percentPerProject_;
		private DoWorkEventArgs args_;
		Dictionary<string, object> mArgs_;

		/// <summary>
		/// lock_ guards finished_ and activeThread_, while startLock_ guards started_ on its own,
		/// so reading IsStarted never waits on the finished or active state.
		/// </summary>
		private object lock_ = new object();
		private object startLock_ = new object();

		private bool started_;
		public bool IsStarted
		{
			get
			{
				lock (startLock_)
				{
					return started_;
				}
			}
			set
			{
				lock (startLock_)
				{
					started_ = value;
				}
			}
		}

		private bool finished_;
		public bool IsFinished
		{
			get
			{
				// A cancelled or failed worker counts as finished even before RunThread reaches
				// its finally block, which makes IsActiveThread false at once.
				if (sender_.IsCancelled || sender_.Error != Worker.ErrorType.OK)
					return true;

				lock (lock_)
				{
					return finished_;
				}
			}
			set
			{
				lock(lock_)
				{
					// Only a real change is applied, so setting true repeatedly writes the finish
					// message to the log once.
					if (finished_ != value)
					{
						finished_ = value;

						if (finished_)
						{
							manager_.Application.LogMessage("Peak detection thread for " + project_.Title + " finished", msparser.ms_loggingmonitor.Level_e.INFORMATION);
						}
					}
				}
			}
		}

		private string filename_;
		public string Filename
		{
			get 
			{
				// After an error or cancellation callers get an empty string instead of whatever
				// ProcessScans returned.
				if (sender_.Error != Worker.ErrorType.OK || sender_.IsCancelled)
					return String.Empty;

				return filename_; 
			}
			private set { filename_ = value; }
		}

		private bool activeThread_;
		public bool IsActiveThread
		{
			get
			{
				lock (lock_)
				{
					// IsFinished takes lock_ again on this same thread; Monitor locks are
					// re-entrant, so this nested lock is allowed.
					return !IsFinished && IsStarted && activeThread_;
				}
			}
			set
			{
				lock (lock_)
				{
					if (activeThread_ != value)
					{
						activeThread_ = value;
					}
				}
			}
		}
		internal PeakDetectionThread NextThread { get; set; }

		public PeakDetectionThread(quasanix.purifier.gui.Lib.PeakListsManager manager, Worker sender, quasanix.purifier_api.Project project, int index, short percentPerProject, DoWorkEventArgs args, Dictionary<string, object> mArgs)
		{
			manager_ = manager;
			sender_ = sender;
			project_ = project;
			index_ = index;
			percentPerProject_ = percentPerProject;
			args_ = args;
			mArgs_ = mArgs;

			// From here on the project can call back into this thread, even before Start, so
			// IsActiveThread is false until Start runs.
			project_.CreatePeakListsFlowHandler = isPeakDetectionThreadReady;
		}

		public override void Start()
		{
			// Repeated Start calls, for example from several callbacks, launch the thread only
			// once.
			if (!IsStarted)
			{
				manager_.Application.LogMessage("Starting peak detection thread for " + project_.Title, msparser.ms_loggingmonitor.Level_e.INFORMATION);
				IsStarted = true;
				base.Start();
			}
		}

		private bool isPeakDetectionThreadReady(bool loadingDataSources)
		{
			if (!loadingDataSources) //is the other thread finished loading data sources?
			{
				if (NextThread != null) //is there another thread waiting?
				{
					if (!NextThread.IsStarted) //has the other thread started?
					{
						if (IsActiveThread) // are we still running the modifications?
						{
							if (sender_.Error == Worker.ErrorType.OK && !sender_.IsCancelled)
							{
								NextThread.Start();
							}
						}
					}
				}
			}
			// The project always receives whether this thread is still active, whether or not a
			// next thread was started.
			return IsActiveThread;
		}

		public override void RunThread()
		{
			started_ = true;
			try
			{
				Filename = manager_.ProcessScans(sender_, project_, index_, percentPerProject_, args_, mArgs_);
				using (var progress = new purifier_api.progress.PurifierProgressWrapper(1, TaskNames.TASK_PEAKDETECTION_PROJECT, true, false, null, false))
				{
					//there needs to be some progress here!
					progress.UpdateProgress(1, 100, 100, false, String.Empty, default(ProgressStatus));
				}
			}
			finally
			{
				// Running in finally means a throwing ProcessScans still detaches the callback and
				// marks the thread finished.
				project_.CreatePeakListsFlowHandler = null;
				IsFinished = true;
			}
		}
    }
}

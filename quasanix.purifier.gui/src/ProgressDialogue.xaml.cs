/*
 * Shows the progress of a background job that the default progress pump tracks, with a main bar,
 * an optional secondary bar, an optional total bar with elapsed and remaining time, and a Cancel
 * button. OpenDialog reads the owner's placement on its UI thread, then builds the window on a
 * separate STA thread that runs its own dispatcher. It waits until the window has loaded and only
 * then subscribes purifier_OnProgressUpdate to the job. Progress callbacks set bindable properties
 * that raise PropertyChanged, and the controls bind to the window itself once its content has
 * rendered. When a job completes or is cancelled, the dialogue switches to the next queued job
 * that is still active, or closes through RequestClose, which also removes the job from the pump.
 */
using quasanix.msparser;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using ProgressChangedEventHandler = quasanix.purifier_api.progress.ProgressChangedEventHandler;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace quasanix.purifier.gui
{
    public partial class ProgressDialogue : Window, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {

        #region Properties


        #region PropertyChanged
        //Custom event declaration
        private event PropertyChangedEventHandler propertyChanged_;

        /// <summary>
        /// Backing flag for isCloseRequested, which reads and writes it under closeLock_.
        /// </summary>
        internal bool bCloseRequested_ = false;


        /// <summary>
        /// Reports the close-requested flag, so it turns true as soon as RequestClose starts or the
        /// window has closed.
        /// </summary>
        public bool IsClosed { get { return isCloseRequested; } }

        /// <summary>
        /// The STA thread that OpenDialog creates to run this window's dispatcher; Dispose aborts
        /// it when no close was requested.
        /// </summary>
        private Thread thread_ = null;
        bool disposed_ = false;
        /// <summary>
        /// Set by window_Loaded; OpenDialog polls it before it subscribes the window to progress
        /// updates.
        /// </summary>
        bool ready_ = false;
        /// <summary>
        /// Jobs waiting to be shown after the current one ends; created on the first
        /// QueueProgressItem call, so it stays null when nothing was queued.
        /// </summary>
        private ConcurrentQueue<PurifierProgressItemRaisedEventArgs> queuedProgress_ = null;


        private string sProgressText_ = "";
        /// <summary>
        /// Created on demand by whichever path first needs elapsed time, and ticks timer_Tick once
        /// a second.
        /// </summary>
        private DispatcherTimer timer_ = null;
        /// <summary>
        /// Set when the timer is created; it is the base for the elapsed time and for the first
        /// interpolated timing gap.
        /// </summary>
        private DateTime progressStart_;
        /// <summary>
        /// When true, the elapsed-time text and its timer are used even while the total progress
        /// grid is collapsed.
        /// </summary>
        private bool displayEllapsedTimeForSingleTrack_ = false;

        readonly object closeLock_ = new object();
        readonly object readyLock_ = new object();
        /// <summary>
        /// Owner rectangle passed in by OpenDialog; the constructor centres the dialogue over it.
        /// </summary>
        private double ownerLeft_;
        private double ownerWidth_;
        private double ownerTop_;
        private double ownerHeight_;
        private long jid_;
        private string sJobInfo_;
        private int iProgress_ = 0;
        private int iSecondaryProgress_ = 0;
        private string secondaryProgressMessage_;
        private bool secondaryIndeterminate_;
        private int iTotalProgress_ = 0;
        /// <summary>
        /// One timestamp per whole percent of total progress. window_ContentRendered seeds it with
        /// one start entry, TotalProgress appends to it, and timer_Tick measures the gaps between
        /// consecutive entries.
        /// </summary>
        List<DateTime> progressTimings_ = new List<DateTime>(10);
        private bool bIndeterminate_ = false;
        private System.Windows.Visibility secondaryGridVisibility_ = Visibility.Collapsed;
        private string totalProgressMessage_ = string.Empty;
        private bool bCancelEnabled_ = true;
        private Visibility cancelVisibility_;
        private double timePerPercent_=0;
        private double lastPercentTickOver_=100;
        private int remaining_ = 100;

        /// <summary>
        /// True iff a close of this progress dialogue has been requested
        /// (under lock to protect from mutliple close requests)
        /// </summary>

        internal bool isCloseRequested
        {
            // Locked so that the window thread and other threads calling RequestClose or Dispose
            // see one consistent value.
            get { lock (closeLock_) { return bCloseRequested_; } }
            set
            {
                lock (closeLock_)
                {
                    if (bCloseRequested_ != value)
                    {
                        bCloseRequested_ = value;
                    }
                }
            }
        }

        internal long JobId
        {
            get { return jid_; }
            set
            {
                jid_ = value;
                // Each assignment registers progressItem_PropertyChanged with the pump for the new
                // id, so JobInfo changes on that progress item reach this window.
                PurifierProgressPump.GetDefaultProgressPump().PropertyChanged(jid_, new PropertyChangedEventHandler(progressItem_PropertyChanged));
            }
        }
        public string ProgressMessage
        {
            get { return sProgressText_; }
            set
            {
                // Null is ignored and an equal value raises nothing, so bindings refresh only on a
                // real change.
                if (value != null && !sProgressText_.Equals(value))
                {
                    sProgressText_ = value;
                    raisePropertyChanged("ProgressMessage");
                }
            }
        }

        public string JobInfo
        {
            get { return sJobInfo_; }
            set
            {
                // Compares against the current value, which starts as null; a null value is never
                // stored.
                if (value != null && !value.Equals(sJobInfo_))
                {
                    sJobInfo_ = value;
                    raisePropertyChanged("JobInfo");
                }
            }
        }

        public int Progress
        {
            get { return iProgress_; }
            set
            {
                if (iProgress_ != value)
                {
                    iProgress_ = value;
                    raisePropertyChanged("Progress");
                }
            }
        }

        public int SecondaryProgress
        {
            get { return iSecondaryProgress_; }
            set
            {
                if (iSecondaryProgress_ != value)
                {
                    iSecondaryProgress_ = value;
                    raisePropertyChanged("SecondaryProgress");
                }
            }
        }

        public string SecondaryProgressMessage
        {
            get { return secondaryProgressMessage_; }
            // Unlike the other setters, this raises PropertyChanged on every assignment, even when
            // the text is unchanged.
            set { secondaryProgressMessage_ = value; raisePropertyChanged("SecondaryProgressMessage"); }
        }


        public bool SecondaryIndeterminate
        {
            get { return secondaryIndeterminate_; }
            set
            {
                if (secondaryIndeterminate_ != value)
                {
                    secondaryIndeterminate_ = value;
                    raisePropertyChanged("SecondaryIndeterminate");
                }
            }
        }

        internal System.Windows.Visibility SecondaryProgressGridVisibility
        {
            get { return secondaryGridVisibility_; }
            set
            {
                if (secondaryGridVisibility_ != value)
                {
                    // The grid and Height belong to this window's dispatcher thread, so other
                    // threads queue the resize at Render priority. The backing field and the event
                    // are still updated at once on the calling thread, before the queued resize
                    // runs.
                    if (!GUIUtils.IsUIThread)
                    {
                        Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                {
                                    if (value == Visibility.Visible)
                                    {
                                        // Showing the grid adds 40 to the height and hiding it
                                        // takes 40 away; the inequality check above stops a
                                        // repeated set from resizing twice.
                                        Height += 40;
                                        secondaryProgressGrid_.Visibility = value;
                                    }
                                    else
                                    {
                                        Height -= 40;
                                        secondaryProgressGrid_.Visibility = value;
                                    }
                                    this.RequestRefresh();
                                }
                            ), DispatcherPriority.Render);
                    }
                    else
                    {
                        if (value == Visibility.Visible)
                        {
                            Height += 40;
                            secondaryProgressGrid_.Visibility = value;
                        }
                        else
                        {
                            Height -= 40;
                            secondaryProgressGrid_.Visibility = value;
                        }
                        this.RequestRefresh();
                    }
                    secondaryGridVisibility_ = value;
                    raisePropertyChanged("SecondaryProgressGridVisibility");
                }
            }
        }

        public int TotalProgress
        {
            get { return iTotalProgress_; }
            set
            {
                if (iTotalProgress_ != value)
                {
                    // When total progress jumps by more than one percent, the time since the last
                    // entry is split evenly over the missed steps so that each percent still gets
                    // an entry. For example, going from 40 to 43 thirty seconds after the last
                    // entry adds entries at +10, +20 and +30 seconds.
                    if ((value - iTotalProgress_) > 1)
                    {
                        int missed = Math.Abs(value - iTotalProgress_);
                        // With no entries recorded yet, the gap is measured from progressStart_.
                        DateTime last = progressTimings_.Count > 0 ? progressTimings_[progressTimings_.Count - 1] : progressStart_;
                        TimeSpan ts = DateTime.Now - last;
                        double avg = ts.TotalSeconds / missed;
                        for (int i = 1; i <= missed; i++)
                        {
                            progressTimings_.Add(last.AddSeconds(avg * i));
                        }
                    }
                    else
                    {
                        // A step of exactly one, or any decrease, records only the current time.
                        progressTimings_.Add(System.DateTime.Now);
                    }
                    iTotalProgress_ = value;
                    raisePropertyChanged("TotalProgress");
                }
            }
        }

        public string TotalProgressMessage
        {
            get { return totalProgressMessage_; }
            set
            {
                if (totalProgressMessage_ != value)
                {
                    totalProgressMessage_ = value;
                    raisePropertyChanged("TotalProgressMessage");
                }
            }
        }


        public bool Indeterminate
        {
            get { return bIndeterminate_; }
            set
            {
                if (bIndeterminate_ != value)
                {
                    bIndeterminate_ = value;
                    raisePropertyChanged("Indeterminate");
                }
            }
        }
        public bool CancelEnabled
        {
            get { return bCancelEnabled_; }
            set
            {
                if (bCancelEnabled_ != value)
                {
                    bCancelEnabled_ = value;
                    raisePropertyChanged("CancelEnabled");
                }
            }
        }

        public Visibility CancelVisibility
        {
            get { return cancelVisibility_; }
            set
            {
                if (cancelVisibility_ != value)
                {
                    cancelVisibility_ = value;
                    raisePropertyChanged("CancelVisibility");
                    // invokeOnRender is synchronous, so the caller waits while the arrange is
                    // invalidated on the window's thread.
                    invokeOnRender(() => { this.InvalidateArrange(); });
                }
            }
        }

        public Visibility TotalProgressVisibility
        {
            // Reads and writes totalStatusGrid_ directly, so this must run on the window's thread;
            // purifier_OnProgressUpdate calls it inside invokeOnRender.
            get { return totalStatusGrid_.Visibility; }
            set
            {
                if (totalStatusGrid_.Visibility != value)
                {
                    if (value == Visibility.Visible)
                    {
                        // Showing the total grid adds 60 to the height and starts the one-second
                        // timer if none exists yet. The per-track elapsed text is hidden because
                        // the total grid now carries the time.
                        Height += 60;
                        if (timer_ == null)
                        {
                            timer_ = new DispatcherTimer();
                            timer_.Interval = TimeSpan.FromSeconds(1);
                            timer_.Tick += new EventHandler(timer_Tick);
                            progressStart_ = System.DateTime.Now;
                            timer_.Start();
                        }
                        tbEllapsedTime_.Visibility = Visibility.Collapsed;
                    }
                    else if (value == Visibility.Collapsed)
                    {
                        // Hiding the total grid takes 60 away. The timer keeps running only when
                        // elapsed time is shown for a single track; otherwise an existing timer is
                        // stopped but kept.
                        Height -= 60;
                        if (displayEllapsedTimeForSingleTrack_)
                        {

                            if (timer_ == null)
                            {
                                timer_ = new DispatcherTimer();
                                timer_.Interval = TimeSpan.FromSeconds(1);
                                timer_.Tick += new EventHandler(timer_Tick);
                                progressStart_ = System.DateTime.Now;
                                timer_.Start();
                            }
                            tbEllapsedTime_.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (timer_ != null)
                            {
                                timer_.Stop();
                            }
                        }
                    }
                    totalStatusGrid_.Visibility = value;
                    this.RequestRefresh();
                }
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Nothing to update while neither time display is visible.
            if ((totalStatusGrid_.Visibility != Visibility.Visible) &&
                (tbEllapsedTime_.Visibility != Visibility.Visible))
            {
                return;
            }
            TimeSpan ts = DateTime.Now - progressStart_;
            int total = TotalProgress;
            DateTime n = DateTime.Now;
            // Below 30 percent only the elapsed time is shown, because too few steps exist for an
            // estimate.
            if (total >= 30) // minumum required to reliably estimate remaining time
            {
                List<double> ticks = new List<double>();
                // Uses the gaps between at most the last 17 timestamps, which gives up to 16 gaps.
                // The start is clamped to 1 because each gap reads the entry before it.
                int start = progressTimings_.Count - 16;
                if (start < 1)
                {
                    start = 1;
                }
                for (int i = start; i < progressTimings_.Count; i++)
                {
                    ticks.Add(progressTimings_[i].Subtract(progressTimings_[i - 1]).TotalSeconds);
                }

                // lastTick is the number of seconds spent so far on the current percent; current
                // adds the last completed gap to it.
                double lastTick = (n - progressTimings_[progressTimings_.Count - 1]).TotalSeconds;
                double current = lastTick + (ticks.Count > 0 ? ticks[ticks.Count - 1] : 0);
                // The median of the recent gaps, taken through the Median extension, is the
                // estimate of seconds per percent.
                double maxToIgnore = ticks.Count > 0 ? ticks.Median() : 0;
                bool missedTicks = false;
                // A stall is assumed when current exceeds three times the median, and never less
                // than 180 seconds because the median is floored at 60. The running wait is then
                // added as a gap and the mean replaces the median, which lengthens the estimate.
                // Example: median 20, last gap 25 and lastTick 170 give 195, which is over 180, so
                // the mean is used.
                if (current > (maxToIgnore < 60 ? 60 : maxToIgnore) * 3)
                {
                    ticks.Add(lastTick);
                    maxToIgnore = ticks.Average();
                    missedTicks = true;
                }

                // Remaining time is the percent left times the seconds per percent; at 40 percent
                // and 12 seconds per percent this is 720 seconds, or 12 minutes.
                TimeSpan remainingTime = TimeSpan.FromSeconds((100 - total) * maxToIgnore);
                // Hours come from TotalHours, so elapsed times longer than a day keep counting
                // hours instead of wrapping.
                string ellapsed = string.Format(Purifier.IDS_ELLAPSED_TIME, (int)ts.TotalHours, ts.Minutes, ts.Seconds);
                string rt = string.Empty;

                // With an hour or more left, the minutes are rounded to the nearest ten, and 60
                // rolls over into the next hour: 1 h 57 min gives 5.7, which rounds to 6, so the
                // result is 2 h. Math.Round rounds halves to even, so 25 minutes gives 20 and 35
                // gives 40.
                if ((int)remainingTime.TotalHours > 0)
                {
                    int hrs = (int)remainingTime.TotalHours;
                    int mins = 0;
                    string mstring = string.Empty;
                    double rounded = Math.Round(remainingTime.Minutes / 10d);
                    mins = 10 * (int)rounded;
                    if (mins == 60)
                    {
                        mins = 0;
                        hrs++;
                    }
                    // The hour word follows hrs, and the minute part is added only when it is not
                    // zero.
                    string hoursString = hrs > 1 ? Purifier.TXT_HOURS : Purifier.TXT_HOUR;
                    if (mins > 0)
                    {
                        mstring = string.Format("{0} {1} {2}",hoursString, mins, Purifier.TXT_MINUTES.ToLower());
                    }
                    else
                    {
                        mstring = string.Format("{0}",  hoursString);
                    }
                    rt = string.Format(Purifier.IDS_APPROX_REMAINING, hrs, mstring);
                }
                else if ((int)remainingTime.TotalHours > 0 || (remainingTime.Minutes > 55))
                {
                    int hrs = (int)remainingTime.TotalHours;
                    if (hrs > 0 && remainingTime.Minutes > 30 || hrs == 0 && remainingTime.Minutes > 55)
                    {
                        hrs++;
                    }
                    rt = string.Format(Purifier.IDS_APPROX_REMAINING, hrs, hrs > 1 ? Purifier.TXT_HOURS : Purifier.TXT_HOUR);
                }
                else if (remainingTime.Minutes > 0)
                {
                    // After a stall the minutes are rounded to the nearest five, with a minimum of
                    // one: 23 minutes gives 4.6, which rounds to 5, so 25 is shown; 2 minutes
                    // rounds to 0 and is raised to 1.
                    if (missedTicks)
                    {
                        int hrs = 0;
                        int mins = 0;
                        double rounded = Math.Round(remainingTime.Minutes / 5d);
                        mins = 5 * (int)rounded;
                        if (mins == 60)
                        {
                            mins = 0;
                            hrs++;

                        }
                        else if (mins < 1)
                        {
                            mins = 1;
                        }
                        if (hrs > 0)
                        {
                            rt = string.Format(Purifier.IDS_APPROX_REMAINING, 1, Purifier.TXT_HOUR);
                        }
                        else
                        {
                            if (mins == 1)
                            {
                                rt = string.Format(Purifier.IDS_APPROX_REMAINING, 1, Purifier.TXT_MINUTE);
                            }
                            else
                            {
                                rt = string.Format(Purifier.IDS_APPROX_REMAINING, mins, mins > 1 ? Purifier.TXT_MINUTES.ToLower() : Purifier.TXT_MINUTE);

                            }
                        }
                    }
                    else
                    {
                        // Without a stall, more than 30 extra seconds rounds up: 4 min 45 s is
                        // shown as 5 minutes.
                        int mins = remainingTime.Minutes;
                        if(remainingTime.Seconds > 30)
                        {
                            mins++;
                        }
                        rt = string.Format(Purifier.IDS_APPROX_REMAINING, mins, mins > 1 ? Purifier.TXT_MINUTES.ToLower() : Purifier.TXT_MINUTE);
                    }
                }
                else
                {
                    // Under a minute left is always shown as one minute.
                    rt = string.Format(Purifier.IDS_APPROX_REMAINING, 1, Purifier.TXT_MINUTE);
                }


                TotalProgressMessage = ellapsed + " " + rt;
            }
            else // display only ellapsed time
            {
                TotalProgressMessage = string.Format(Purifier.IDS_ELLAPSED_TIME, (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            }
        }

        /// <summary>
        /// Win32 calls used in progressDialogue_SourceInitialized to read and rewrite the window
        /// style bits.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// GWL_STYLE selects the window style and WS_SYSMENU is the system-menu style bit.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        #endregion
        #endregion

        public bool IsReady
        {
            get
            {
                // Locked because window_Loaded sets the flag on the dialogue thread while
                // OpenDialog polls it from the caller's thread.
                lock (readyLock_)
                {
                    return ready_;
                }
            }
            set
            {
                lock (readyLock_)
                {
                    if (ready_ != value)
                    {
                        ready_ = value;
                    }
                }
            }
        }

        public ProgressDialogue(double ownerLeft, double ownerWidth, double ownerTop, double ownerHeight)
        {
            // Subscribed before the window exists, so the style change runs as soon as the native
            // handle is created.
            SourceInitialized += progressDialogue_SourceInitialized;
            InitializeComponent();
            // Fixed base height; the visibility setters grow and shrink it from here by 40 and 60.
            Height = 195;
            // Both grids start collapsed, matching the initial values the visibility setters
            // compare against.
            totalStatusGrid_.Visibility = System.Windows.Visibility.Collapsed;
            secondaryProgressGrid_.Visibility = System.Windows.Visibility.Collapsed;
            ownerLeft_ = ownerLeft;
            ownerWidth_ = ownerWidth;
            ownerTop_ = ownerTop;
            ownerHeight_ = ownerHeight;
            // Centres the dialogue on the owner rectangle: owner left 100, owner width 1000 and
            // dialogue width 400 give a left edge of 400.
            this.Left = ownerLeft_ + (ownerWidth_ - Width) / 2;
            this.Top = ownerTop_ + (ownerHeight_ - Height) / 2;
            Closed += new EventHandler(progressDialogue_Closed);
            LocationChanged += new EventHandler(progressDialogue_LocationChanged);
        }

        private void progressDialogue_SourceInitialized(object sender, EventArgs e)
        {
            // The native handle exists at this point. Clearing WS_SYSMENU removes the system menu
            // and the title-bar close button, so closing goes through Cancel or through code.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            int val = GetWindowLong(helper.Handle, GWL_STYLE);
            SetWindowLong(helper.Handle, GWL_STYLE, val & ~WS_SYSMENU);
        }

        public void QueueProgressItem(PurifierProgressItemRaisedEventArgs args)
        {
            // Queued jobs are read only when the current job reports Completed or Cancelled.
            if (queuedProgress_ == null)
            {
                queuedProgress_ = new ConcurrentQueue<PurifierProgressItemRaisedEventArgs>();
            }
            queuedProgress_.Enqueue(args);
        }

        #region Event Handling Methods
        private void progressDialogue_LocationChanged(object sender, EventArgs e)
        {
            // Moving the dialogue activates it again, which keeps it in front of the owner.
            Activate();
        }

        private void progressDialogue_Closed(object sender, EventArgs e)
        {
            // Marks the dialogue as closed whichever way it closed, so a later RequestClose does
            // nothing.
            if (!isCloseRequested)
            {
                isCloseRequested = true;
            }
        }

        private void progressItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only JobInfo is mirrored; the sender is used as a PurifierProgressItem.
            if (e.PropertyName == "JobInfo")
            {
                JobInfo = (sender as PurifierProgressItem).JobInfo;
            }
        }

        private void window_ContentRendered(object sender, EventArgs e)
        {
            // Bindings are attached only after the first render, and every bound control uses the
            // window itself as its DataContext.
            tbProgressStatus.DataContext = this;
            tbJobInfo.DataContext = this;
            pbStatus_.DataContext = this;
            totalStatus_.DataContext = this;
            Cancel.DataContext = this;
            pbSecondaryStatus_.DataContext = this;
            tbSecondaryStatus_.DataContext = this;
            secondaryProgressGrid_.DataContext = this;
            tbTotalStatus_.DataContext = this;
            tbEllapsedTime_.DataContext = this;
            // Starts the elapsed timer for a single track when the total grid did not already
            // start one.
            if (displayEllapsedTimeForSingleTrack_ && timer_ == null)
            {
                timer_ = new DispatcherTimer();
                timer_.Interval = TimeSpan.FromSeconds(1);
                timer_.Tick += new EventHandler(timer_Tick);
                progressStart_ = System.DateTime.Now;
                timer_.Start();
            }
            // The timing list is reset and seeded with the render time, which becomes the base for
            // the first percent gap.
            progressTimings_.Clear();
            progressTimings_.Add(System.DateTime.Now);
        }

        internal void ActivateDlg()
        {
            // Queued asynchronously at Render priority. Topmost brings the dialogue to the front,
            // and window_Activated clears it again so the dialogue does not stay above other
            // windows.
            runOnUIThread(
                new Action(
                    () =>
                    {
                        if (!disposed_ && this.Visibility == Visibility.Visible)
                        {
                            this.Topmost = true;
                            Activate();
                        }
                    }
                )
            );
        }

        private void invokeOnRender(Action a)
        {
            // Dispatcher.Invoke blocks the calling thread until the action has run on this
            // window's thread.
            this.Dispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// The method we call back on to update the UI
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="args">The progress details to display</param>
        public void purifier_OnProgressUpdate(object sender, ProgressEventArgs args)
        {



            try
            {
                // A finished or cancelled job either hands the dialogue to the next queued job or
                // closes it.
                if (args.Status == ProgressStatus.Completed || args.Status == ProgressStatus.Cancelled)
                {
                    // With nothing queued, the dialogue closes.
                    if (queuedProgress_ == null || queuedProgress_.Count == 0)
                    {
                        RequestClose();
                    }
                    else
                    {
                        bool bWhile = true;
                        PurifierProgressItemRaisedEventArgs nextProgress = null;
                        // Dequeues until it finds a job the pump still reports as active; inactive
                        // jobs are dropped, and an empty queue ends the loop with no job.
                        while (bWhile)
                        {
                            PurifierProgressItemRaisedEventArgs possibleProgress = null;
                            nextProgress = null;
                            if (queuedProgress_.TryDequeue(out possibleProgress))
                            {
                                if (PurifierProgressPump.GetDefaultProgressPump().IsProgressIdActive(possibleProgress.Id))
                                {
                                    nextProgress = possibleProgress;
                                    bWhile = false;
                                }
                                else
                                {
                                    nextProgress = null;
                                }
                            }
                            else
                            {
                                bWhile = false;
                                nextProgress = null;
                            }
                        }
                        if (nextProgress != null)
                        {
                            try
                            {
                                // The finished job is removed from the pump first; failures are
                                // ignored so that the switch can go ahead.
                                PurifierProgressPump.GetDefaultProgressPump().RemoveProgressItem(this.JobId);
                            }
                            catch (Exception)
                            {

                            }
                            try
                            {
                                // The JobId setter registers the JobInfo handler, and the next
                                // line subscribes this method to the new job's progress.
                                JobId = nextProgress.Id;
                                PurifierProgressPump.GetDefaultProgressPump().AddProgressChangedEventHandlerToTask(JobId, new ProgressChangedEventHandler(purifier_OnProgressUpdate));

                                // Title, Cancel and total-grid visibility are changed
                                // synchronously on the window's thread; any failure there closes
                                // the dialogue.
                                invokeOnRender(
                                    new Action(
                                        () =>
                                        {
                                            try
                                            {
                                                Title = PurifierProgressPump.GetDefaultProgressPump().GetProgressItemDisplayName(JobId);
                                                if (nextProgress.ShowCancel)
                                                {
                                                    CancelVisibility = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    CancelVisibility = Visibility.Collapsed;
                                                }
                                                if (nextProgress.ShowTotalProgress)
                                                {
                                                    TotalProgressVisibility = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    TotalProgressVisibility = Visibility.Collapsed;
                                                }
                                                this.InvalidateArrange();
                                            }
                                            catch (Exception)
                                            {
                                                RequestClose();
                                            }
                                        }
                                    )
                               );

                            }
                            catch (IndexOutOfRangeException)
                            {
                                RequestClose();
                            }
                        }
                        else
                        {
                            // No queued job was still active, so the dialogue closes.
                            RequestClose();
                        }
                    }
                }
                else if (sender is PurifierProgressItem)
                {
                    // While a cancel is in progress the button is disabled; any other status
                    // enables it again.
                    if (args.Status == ProgressStatus.Cancelling)
                    {
                        CancelEnabled = false;
                    }
                    else
                    {
                        CancelEnabled = true;
                    }
                    // The button is hidden while the job waits for a process slot.
                    if (args.Status == ProgressStatus.WaitingProcessSlot)
                    {
                        CancelVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        CancelVisibility = Visibility.Visible;
                    }


                    // Both branches set the same values in a different order, so the bar switches
                    // mode before or after the new percentage arrives.
                    if (args.Indeterminate)
                    {
                        Progress = args.TaskPercentageComplete;
                        Indeterminate = true;
                    }
                    else
                    {
                        Indeterminate = false;
                        Progress = args.TaskPercentageComplete;
                    }
                    // The grid's visibility is read on the window's thread, so total progress and
                    // its timing entries advance only while the total grid is shown.
                    if (Dispatcher.Invoke(new Func<bool>(() => totalStatusGrid_.Visibility == Visibility.Visible)))
                    {
                        TotalProgress = args.TotalPercentageComplete;
                    }

                    ProgressMessage = args.Message;
                    JobInfo = (sender as PurifierProgressItem).JobInfo;
                }
            }
            catch (Exception ex)
            {
                // Any error while handling an update is logged and the dialogue is closed.
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PurifierDialogs, PurifierApiEnvironment.IsLogExceptionStackTrace);
                RequestClose();
            }
        }




        internal void Purifier_SecondaryOnProgressUpdate(object sender, ProgressEventArgs args)
        {
            // Updates the secondary values only; showing the secondary grid is left to
            // SecondaryProgressGridVisibility.
            if (sender is PurifierProgressItem)
            {
                SecondaryProgress = args.TaskPercentageComplete;
                SecondaryIndeterminate = args.Indeterminate;
                SecondaryProgressMessage = args.Message;
            }
        }

        private void runOnUIThread(Action action)
        {
            // Asynchronous: returns at once and the action runs later on the window's thread.
            Dispatcher.BeginInvoke(action, DispatcherPriority.Render);
        }

        /// <summary>
        /// Our event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribers are stored in the private event that raisePropertyChanged invokes.
            add
            {
                propertyChanged_ += value;
            }
            remove
            {
                propertyChanged_ -= value;
            }
        }

        private void raisePropertyChanged(string p)
        {
            // Raised on whichever thread set the property.
            if (propertyChanged_ != null)
            {
                propertyChanged_(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion
        /// <summary>
        /// Request that this progress dialogue be closed - sets flag a message is on its way
        /// </summary>

        public void RequestClose()
        {
            // Runs once only, and not at all after Dispose.
            if (!isCloseRequested && !disposed_)
            {
                try
                {
                    // The flag is set before Close so that window_Closing lets the close through
                    // without asking the user.
                    isCloseRequested = true;
                    try
                    {
                        // Close throws when called off the window's thread, so the same call is
                        // then queued on that thread.
                        Close();
                    }
                    catch (Exception)
                    {
                        runOnUIThread(new Action(() => { Close(); }));
                    }
                }
                catch (Exception ex)
                {
                    ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.PurifierDialogs, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    // The job is removed from the pump whatever happened during the close attempt,
                    // and failures are ignored.
                    try
                    {
                        PurifierProgressPump.GetDefaultProgressPump().RemoveProgressItem(this.JobId);
                    }
                    catch (Exception)
                    {

                    }
                }

            }

        }

        internal void RequestHide()
        {
            // Both hide and unhide are queued asynchronously on the window's thread.
            runOnUIThread(new Action(() => { this.Visibility = Visibility.Hidden; }));
        }

        internal void RequestUnhide()
        {
            runOnUIThread(new Action(() => { this.Visibility = Visibility.Visible; }));
        }

        public static ProgressDialogue OpenDialog(Window owner, string title, long progressJobId, bool showCancel = true, bool showTotalProgress = false)
        {
            ProgressDialogue progressDialogue = null;

            // Order is left, width, top, height, which matches the constructor's parameters.
            double[] aDimensions = new double[4];
            bool bPrimaryScreen = true;
            try
            {
                Action screenSizeAction = new Action(
                    () =>
                    {
                        // Finds the screen that holds the owner from its native handle.
                        var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(owner).Handle);
                        bPrimaryScreen = screen.Primary;
                        // A maximised or minimised owner is replaced by the working area of its
                        // screen, so the dialogue centres on the screen instead.
                        if (owner.WindowState != WindowState.Normal)
                        {
                            aDimensions = new double[] 
                            {
                                screen.WorkingArea.Left, 
                                screen.WorkingArea.Width,
                                screen.WorkingArea.Top, 
                                screen.WorkingArea.Height
                            };
                        }
                        else
                        {
                            aDimensions = new double[] 
                            {
                                owner.Left, 
                                owner.Width,
                                owner.Top, 
                                owner.Height
                            };
                        }
                    }
                );
                // The owner's properties must be read on its own thread, so calls from other
                // threads go through RunOnUIThread.
                if (!GUIUtils.IsUIThread)
                {
                    RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, screenSizeAction, false);
                }
                else
                {
                    screenSizeAction();
                }
            }


            catch
            {
                // Any failure falls back to the primary work area starting at the origin.
                aDimensions = new double[]
                    {
                        0,
                        SystemParameters.WorkArea.Width,
                        0,
                        SystemParameters.WorkArea.Height
                    };

            }

            bool bUsedScreen = true;
            // A negative width or height also falls back to the primary work area.
            if (aDimensions[1] < 0 || aDimensions[3] < 0)
            {
                bUsedScreen = false;
            }

            if (!bUsedScreen)
            {
                aDimensions = new double[]
                    {
                        0,
                        SystemParameters.WorkArea.Width,
                        0,
                        SystemParameters.WorkArea.Height
                    };
            }
            // Whether the owner is active is read on its thread; off that thread the result is
            // polled every 100 ms until it is ready.
            bool bringToFront = true;
            if (GUIUtils.IsUIThread)
            {
                bringToFront = owner.IsActive;
            }
            else
            {
                RunOnUIThread<bool> rou = new RunOnUIThread<bool>(owner as IPurifierGUIApplication, isParentWindowActive, new object[] { owner });

                rou.Start();
                while (!rou.IsFinished)
                {
                    System.Threading.Tasks.Task.Delay(100).Wait();
                }
                bringToFront = rou.Result;

            }

            // Signals the caller once construction on the dialogue thread has ended, with or
            // without an error.
            LockableValue<bool> finished = new LockableValue<bool>(false);

            Thread thread = new Thread(() =>
            {
                try
                {

                    // Gives the new thread a synchronization context bound to its own dispatcher,
                    // so work posted from the window returns to this thread.
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                    progressDialogue = new ProgressDialogue(aDimensions[0], aDimensions[1], aDimensions[2], aDimensions[3]);
                    progressDialogue.JobId = progressJobId;

                    progressDialogue.Title = title;
                    if (showTotalProgress)
                    {
                        progressDialogue.TotalProgressVisibility = Visibility.Visible;
                    }
                    // Closing the window shuts this thread's dispatcher down, which ends
                    // Dispatcher.Run below and lets the thread finish.
                    progressDialogue.Closed += (sender2, e2) =>
                        {
                            progressDialogue.Dispatcher.InvokeShutdown();
                        };
                    progressDialogue.Show();
                    // Set after Show so the caller waits until the window exists; the finally
                    // block sets it again so that an exception cannot leave the caller waiting.
                    finished.Value = true;
                    if (!showCancel)
                    {
                        progressDialogue.Cancel.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.PurifierDialogs, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    finished.Value = true;
                    // Blocks and pumps this thread's messages until the dispatcher is shut down
                    // when the window closes.
                    Dispatcher.Run();
                    if (bringToFront)
                    {
                        progressDialogue.BringIntoView();
                    }
                }
            });
            // WPF windows need a single-threaded apartment; a background thread does not keep the
            // process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            // The caller polls every 100 ms until the dialogue has been constructed and shown.
            while (!finished.Value)
            {
                System.Threading.Tasks.Task.Delay(100).Wait();
            }
            // Stored so that Dispose can abort the dialogue thread.
            progressDialogue.thread_ = thread;
            // Waits for window_Loaded before hooking progress, so updates reach a loaded window.
            while (!progressDialogue.IsReady)
            {
                System.Threading.Tasks.Task.Delay(100).Wait();
            }
            // Subscribing last means the first progress update arrives only after the window is
            // ready.
            PurifierProgressPump.GetDefaultProgressPump().AddProgressChangedEventHandlerToTask(progressJobId, new ProgressChangedEventHandler(progressDialogue.purifier_OnProgressUpdate));
            return progressDialogue;
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When Cancel is hidden, collapsed or disabled, the user cannot close the dialogue;
            // only a close requested by code goes through.
            if ((Cancel.Visibility == System.Windows.Visibility.Hidden) || (Cancel.Visibility == System.Windows.Visibility.Collapsed) || !Cancel.IsEnabled)
            {
                if (!isCloseRequested)
                {
                    e.Cancel = true;
                }
            }
            else if (!isCloseRequested)
            {
                //Ask user to confirm close
                try
                {

                    // Otherwise the user confirms. Yes lets the window close and sends a cancel
                    // request for the job; No or any other answer keeps it open.
                    string s = PurifierProgressPump.GetDefaultProgressPump().GetProgressItemName(JobId);


                    MessageBoxButton b = MessageBoxButton.YesNo;
                    MessageBoxImage i = MessageBoxImage.Question;
                    string caption = this.Title;
                    MessageBoxResult r = MessageBox.Show(string.Format(Purifier.TXT_CANCEL_JOB, s), caption, b, i);

                    switch (r)
                    {
                        case MessageBoxResult.Yes:
                            e.Cancel = false;
                            break;
                        case MessageBoxResult.No:
                        default:
                            e.Cancel = true;
                            break;
                    }

                    if (!e.Cancel)
                    {
                        PurifierProgressPump.GetDefaultProgressPump().SendCancelRequest(JobId);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                }
            } // else done

        }

        public bool? CallCancelClick()
        {
            // Once disposed, this reports true without asking.
            if (disposed_)
            {
                return true;
            }
            else
            {
                bool? rv = null;
                // Shows the same confirmation as the button: Yes maps to true, No to false, and
                // None, returned after a caught error, maps to null.
                var z = doCancelClicked(null, null);
                if (z == MessageBoxResult.OK || z == MessageBoxResult.Yes)
                {
                    rv = true;
                }
                else if (z == MessageBoxResult.Cancel || z == MessageBoxResult.No)
                {
                    rv = false;
                }

                return rv;
            }

        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            doCancelClicked(sender, e);
        }

        private MessageBoxResult doCancelClicked(object sender, RoutedEventArgs args)
        {
            try
            {
                // The job name for the question comes from the pump; an IndexOutOfRangeException
                // from it is swallowed below.
                string s = PurifierProgressPump.GetDefaultProgressPump().GetProgressItemName(JobId);


                MessageBoxButton b = MessageBoxButton.YesNo;
                MessageBoxImage i = MessageBoxImage.Question;
                string caption = string.Empty;
                // Reading Title can throw when called off the window's thread, so a fallback
                // caption resource is used instead.
                try
                {
                    caption = Title;
                }
                catch
                {
                    caption = Purifier.IDH_MASCOT_DISTILLER;
                }
                MessageBoxResult r = MessageBox.Show(string.Format(Purifier.TXT_CANCEL_JOB, s), caption, b, i);

                switch (r)
                {
                    case MessageBoxResult.Yes:
                        try
                        {
                            // Disabling the button can also throw off-thread, so the same change
                            // is then queued on the window's thread.
                            Cancel.IsEnabled = false;
                        }
                        catch
                        {
                            runOnUIThread(new Action(() => { Cancel.IsEnabled = false; }));
                        }
                        // Shows the pending text and asks the pump to cancel; the window stays
                        // open until the job reports Cancelled.
                        ProgressMessage = Purifier.TXT_CANCEL_PENDING;
                        PurifierProgressPump.GetDefaultProgressPump().SendCancelRequest(JobId);

                        break;
                    case MessageBoxResult.No:
                    default:
                        break;
                }
                return r;
            }
            catch (IndexOutOfRangeException)
            {
            }
            catch (Exception ex)
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.PurifierDialogs, 0, ex.Message);
            }
            // Reached only when an exception was caught.
            return MessageBoxResult.None;
        }


        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Releases OpenDialog's wait so it can subscribe to progress.
            IsReady = true;
        }

        private void window_Activated(object sender, EventArgs e)
        {
            // Clears the Topmost flag that ActivateDlg sets to bring the dialogue forward.
            this.Topmost = false;
        }


        private static bool isParentWindowActive(params object[] args)
        {
            // Run through RunOnUIThread on the owner's thread; args[0] is the owner window.
            Window owner = args[0] as Window;

            return owner.IsActive;
        }

        #region IDisposable members
        public void Dispose()
        {
            // The disposed_ check makes repeated calls do nothing.
            if (!disposed_)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Stops the timer, marks the dialogue closed and aborts the dialogue thread, but only when
        /// the thread exists and no close was requested; errors from the abort are logged.
        /// disposed_ is set in every case, so RequestClose and CallCancelClick stop acting
        /// afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (thread_ != null)
                {
                    if (!isCloseRequested)
                    {

                        if (timer_ != null)
                        {
                            timer_.Stop();
                            timer_ = null;
                        }
                        isCloseRequested = true;
                        try
                        {
                            thread_.Abort();
                        }
                        catch (Exception ex)
                        {
                            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.PurifierDialogs, 0, ex.Message);
                        }
                    }
                }
                disposed_ = true;
            }
        }
        #endregion








    }
}

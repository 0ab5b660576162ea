/*
 * Runs de novo sequencing searches over a project's peaklists with two engine instances: one
 * applies the selected enzyme and one applies no enzyme. setupDenovoEngines writes the chosen
 * modifications, masses, instrument and enzyme to temporary files and passes their paths to each
 * engine's setSearchParams. Any change to the shared search parameters deletes those files,
 * discards accumulated results and rebuilds the engines. DeNovoAllPeakListsAsync queues (peaklist,
 * precursor) index pairs, DoDeNovoPeakListsQueue drains them on worker tasks through a
 * caller-supplied query handler, and doDeNovoPeakList runs each query and stores solutions in
 * DenovoResults. Errors are recorded rather than thrown, and outcomes are reported as a nullable
 * bool: true finished, false failed, null cancelled or shutting down.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using Alphaleonis.Win32.Filesystem;

using quasanix.denovo;
using quasanix.msparser;

using quasanix.purifier_api.config;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;

using PurifierApiExtensionMethods;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api.denovo
{
 
  #region DeNovoManager
  /// <summary>
  /// Runs de novo searches over the peaklists of a project.
  /// </summary>
  public class DenovoManager : ErrorHandler, IDisposable
  {
  /// <summary>
    /// Wrapped instance of <see cref="DenovoEngine"/> that is set to specifc enzyme. <see cref="DenovoEngine#setSearchParams DenovoEngine.setSearchParams()"/>.
    /// </summary>
    private KeepAliveWrapper<DenovoEngine> enzymeSpecificWrapper_;
    /// <summary>
    /// Gets or sets an instance of <see cref="DenovoEngine"/> that is set to specifc enzyme. <see cref="DenovoEngine#setSearchParams DenovoEngine.setSearchParams()"/>.
    /// </summary>
    /// <value>An instance of <see cref="DenovoEngine"/></value>
    private DenovoEngine enzymeSpecific_ { get { return enzymeSpecificWrapper_ != null ? enzymeSpecificWrapper_.Value : null; } set { if (enzymeSpecificWrapper_ != null) enzymeSpecificWrapper_.Dispose(); enzymeSpecificWrapper_ = new KeepAliveWrapper<DenovoEngine>(value); } }

    /// <summary>
    /// Wrapped instance of <see cref="DenovoEngine"/> that is set to non-specifc.
    /// <see href= "DenovoEngine#setSearchParams DenovoEngine.setSearchParams()"/>.
    /// </summary>
    private KeepAliveWrapper<DenovoEngine> nonSpecificWrapper_;
    /// <summary>
    /// Gets or sets an instance of <see cref="DenovoEngine"/> that is
    /// set to non-specifc. <see href="DenovoEngine#setSearchParams DenovoEngine.setSearchParams()"/>.
    /// </summary>
    private DenovoEngine nonSpecific_ { get { return nonSpecificWrapper_ != null ? nonSpecificWrapper_.Value : null; } set { if (nonSpecificWrapper_ != null) nonSpecificWrapper_.Dispose(); nonSpecificWrapper_ = new KeepAliveWrapper<DenovoEngine>(value); } }

    /// <summary>
    /// Paths of the temporary config files handed to both engines. They stay empty until
    /// setupDenovoEngines first writes them, and each is rewritten only when its path is blank or
    /// the file no longer exists, so cleanTempFiles alone is enough to force regeneration.
    /// </summary>
    private string fixedModsFile_ = string.Empty;
    private string varModsFile_ = string.Empty;
    private string massesFile_ = string.Empty;
    private string instrumentFile_ = string.Empty;
    private string enzymeFile_ = string.Empty;
    /// <summary>
    /// Project that supplies the peaklists, the project manager with its config files and search
    /// parameters, and the temporary file names.
    /// </summary>
    private Project owner_;
    /// <summary>
    /// Accumulated solutions; once IsDelete is set on it by a parameter change, the search entry
    /// points replace it with a fresh DeNovoSearch before searching.
    /// </summary>
    private DeNovoSearch denovoSearchResults_;
    /// <summary>
    /// Holds errors raised here and copied from engines and config objects; isValid reads it, and
    /// the search entry points consult it to decide whether to stop.
    /// </summary>
    private ErrorHandlerImpl errors_;
    /// <summary>
    /// Serializes removal of items from the peaklist index queue and from the query queue, since
    /// several worker tasks may dequeue at once.
    /// </summary>
    private Object lock_;
    /// <summary>
    /// Denovo search results accumulated by running <see cref="DeNovoAllPeakListsAsync"/> method.
    /// </summary>
    /// <value>An instance of <see cref="DeNovoSearch"/></value>
    public DeNovoSearch DenovoResults { get { return denovoSearchResults_; } internal set { denovoSearchResults_ = value; } }

    /// <summary>
    /// Get global denovo search parameters.
    /// </summary>
    /// <value>denovo parameters <seealso cref="quasanix.purifier_api.config.PurifierPreferencesManager#DenovoTagPrefs"/></value>
    public ms_denovo_params DenovoSearchParameters
    {
        get
        {
            // Read through the project manager on every access, so all callers see the same shared
            // object whose PropertyChanged event the constructor subscribes to.
            return owner_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters;
        }
    }
    /// <summary>
    /// Gets or sets denovo search queue finished event helper <see cref="DeNovoQueueFinishedHandler"/>
    /// </summary>
    /// <value>A <see cref="DeNovoQueueFinishedHandler"/></value>
    public DeNovoQueueFinishedHandler DeNovoQueueFinishedHelper { private get; set; }

    /// <summary>
    /// Engines are not created here; they are built on the first search call, and every later
    /// parameter edit triggers a rebuild through searchParametersPropertyChanged.
    /// </summary>
    public DenovoManager(Project owner)
    {
      owner_ = owner;
      // Reading DenovoSearchParameters already needs owner_.ProjectManager, so owner_ must be
      // assigned before this subscription.
      DenovoSearchParameters.PropertyChanged += new PropertyChangedEventHandler(searchParametersPropertyChanged);
      errors_ = new ErrorHandlerImpl();
      lock_ = new object();
    }

    /// <summary>
    /// Runs denovo search on every precursor of every peaklist in the project.
    /// </summary>
    /// <param name="queueHandler">The de novo queue handler. <seealso cref="EnqueDenovoQueriesHandler"/></param>
    /// <param name="allFinishedHandler">Delegate executed once all peaklists are run through DeNovoSearch <seealso cref="PeakListsDeNovoFinished"/></param>
    /// <param name="pklFinishedHandler">Delegate on each "per peaklist" finish <seealso cref="PeakListDeNovoFinished"/></param>
    /// <param name="progress">Progress handler <seealso cref="PurifierProgressWrapper"/></param>
    /// <param name="project">Currently loaded project <seealso cref="IProject"/></param>
    public async void DeNovoAllPeakListsAsync(EnqueDenovoQueriesHandler queueHandler, PeakListsDeNovoFinished allFinishedHandler, PeakListDeNovoFinished pklFinishedHandler, PurifierProgressWrapper progress = null, IProject project = null)
    {
      // Rebuilds both engines so they match the current parameters before the index queue is
      // built; DoDeNovoPeakListsQueue rebuilds them again on the worker side.
      setupDenovoEngines();
      // Results are kept across runs, so peaklists that already have solutions are skipped later,
      // unless a parameter change has marked them deleted.
      if (DenovoResults == null || DenovoResults.IsDelete)
      {
        DenovoResults = new DeNovoSearch(owner_);
      }
      QueueWrapper<Tuple<int, int>> peaklistIndexes = null;
      // A concurrent queue is used only in this environment; DoDeNovoPeakListsQueue drops to a
      // single worker for a plain queue, and CalculateMaxThreadsForDenovo returns 1 here anyway in
      // the other case.
      if (PurifierApiEnvironment.IsMDRONTA == true)
      {
        peaklistIndexes = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
      }
      else
      {
        peaklistIndexes = new QueueWrapper<Tuple<int, int>>(new Queue<Tuple<int, int>>());
      }
      int i, j;
      // Indexes are 1-based, and the precursor count comes from entry [i, 1]. For example, two
      // peaklists with 3 and 2 precursors enqueue (1,1), (1,2), (1,3), (2,1), (2,2).
      for (i = 1; i <= owner_.PeakLists.MdroPeakListCollection.Count; i++)
      {
        for (j = 1; j <= owner_.PeakLists[i, 1].PrecursorCount; j++)
          peaklistIndexes.Enqueue(new Tuple<int, int>(i, j));
      }
      bool? ok = null;
      // Being async void, this method cannot be awaited by its caller; allFinishedHandler, run
      // after the queue is fully drained, is the only completion signal.
      await Task.Run(() => DoDeNovoPeakListsQueue(peaklistIndexes, queueHandler, pklFinishedHandler, out ok, progress));
      if (allFinishedHandler != null)
        allFinishedHandler(owner_.PeakLists, ok);
      // Only a fully successful run auto-saves the sub project. The saved index is 1-based, so the
      // third sub project, at list index 2, is saved as 3.
      if (ok == true && project != null && project.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PRJ_MULTI)
      {
          int sp_index = project.ProjectManager.Projects.IndexOf(project) + 1;
          project.ProjectManager.Multiproject.AutoSaveSubProject(sp_index, false);
      }
      //keep alive in case procedure above exits early so we must wait for our floating denovo engines to finish current queries
      GC.KeepAlive(enzymeSpecific_);
      GC.KeepAlive(nonSpecific_);
    }

    /// <summary>
    /// Determine the number of max concurrent denovo tasks.
    /// </summary>
    /// <returns>The max number of task threads</returns>
    public int CalculateMaxThreadsForDenovo()
    {
      // Returns MaxThreads only when IsMDRONTA is exactly true, otherwise 1;
      // DoDeNovoPeakListsQueue further caps this by the queue length.
      var isMdro = PurifierApiEnvironment.IsMDRONTA;
      var numThreads = 1;
      if (isMdro == true)
        numThreads = PurifierApiEnvironment.MaxThreads;
      return numThreads;
    }


    /// <summary>
    /// method doing the actual denovo over <see cref="PeakList"/> queue.
    /// </summary>
    /// <param name="peaklistIndexes">The peaklist index queue <see cref="QueueWrapper"/></param>
    /// <param name="queueHandler">Queue handler e.g. spectra tree node or Add PL dialog. <see cref="EnqueDenovoQueriesHandler"/></param>
    /// <param name="pklFinishedHandler">Finished handler for each peaklist <see cref="doDeNovoPeakList"/></param>
    /// <param name="ok">whether run was completed properly or not.</param>
    /// <param name="passedProgress">Any passed progress <see cref="PurifierProgressWrapper"/></param>
    public void DoDeNovoPeakListsQueue(QueueWrapper<Tuple<int, int>> peaklistIndexes, EnqueDenovoQueriesHandler queueHandler, PeakListDeNovoFinished pklFinishedHandler, out bool? ok, PurifierProgressWrapper passedProgress = null)
    {

      // Every exit must assign the out ok: it is set to true before the work starts and to false
      // in the outer catch, and the workers' combined state replaces it at the end.
      try
      {
        if (DenovoResults == null || DenovoResults.IsDelete)
        {
          DenovoResults = new DeNovoSearch(owner_);
        }
        setupDenovoEngines();
        ok = true;
        int jobs = peaklistIndexes.Count;
        //Adjust progress to consider DeNovo per peaklist.
        using (PurifierProgressWrapper progress = (passedProgress == null) ? new PurifierProgressWrapper(jobs, TaskNames.TASK_DENOVO_PEAKLISTS.ToResourceMessage(), true, true, null) : passedProgress)
        {
          int jobsDone = 0;
          // An empty queue reports 100 percent and returns with ok still true;
          // DeNovoQueueFinishedHelper is not invoked on this path.
          if (jobs == 0)
          {
            progress.UpdateProgress(jobsDone, 100, 100, false, "", ProgressStatus.Running);
            return;
          }
          if (passedProgress == null)
            progress.SetJobInfo("Peaklists: " + jobs);
          // Percent of the overall bar per queue entry, for example 100.0 / 4 = 25.0 for four
          // index pairs.
          var percentPerJob = 100.0 / jobs;
          // Outcome shared by all workers; a failing worker writes false and a cancelling one
          // writes null, and the last write is what ok receives.
          var isOk = new LockableValue<bool?>(true);
          // For example, 3 index pairs with MaxThreads 8 give 3 workers on a concurrent queue but
          // only 1 on a plain queue, because a plain queue is not safe to share.
          int numTasksThreads = Math.Min(peaklistIndexes.Count, CalculateMaxThreadsForDenovo());
          if (numTasksThreads > 1)
            if (peaklistIndexes.IsConcurrentQueue == false)
              numTasksThreads = 1;
          numTasksThreads = Math.Min(peaklistIndexes.Count, numTasksThreads);
          var tasks = new Task[numTasksThreads];
          for (int i = 0; i < numTasksThreads; i++)
          {
            // Only the first worker updates the progress bar, so parallel workers do not overwrite
            // each other's percentages.
            bool updateProgress = i == 0;
            tasks[i] = Task.Factory.StartNew(() =>
            {
              // This unlocked count check is only a hint; the locked re-check below stops a worker
              // from dequeuing the last item that another worker already took.
              while (peaklistIndexes.Count > 0)
              {
                try
                {
                  if (progress.IsCancelRequested())
                  {
                    isOk.Value = null;
                    break;
                  }
                  // Tracks this peaklist's own result: true while it can proceed, false when it
                  // cannot be prepared or searched, and doDeNovoPeakList overwrites it with the
                  // search result.
                  bool? unfinished = true;
                  var queries = new QueueWrapper<KeepAliveWrapper<DenovoQuery>>(new Queue<KeepAliveWrapper<DenovoQuery>>());
                  Tuple<int, int> indexes;
                  lock (lock_)
                  {
                    if (peaklistIndexes.Count == 0)
                      break;
                    indexes = peaklistIndexes.Dequeue();
                  }
                  PeakList pl = null;
                  DenovoEngine[] engines = null;
                  // Chooses which engine instances the handler prepares queries with; if
                  // EnzymeType matches none of the three cases, engines stays null.
                  if (DenovoSearchParameters.EnzymeType == ms_denovo_params.EnzymeType_e.NON_SPECIFIC)
                  {
                    engines = new DenovoEngine[] { nonSpecific_ };
                  }
                  else if (DenovoSearchParameters.EnzymeType == ms_denovo_params.EnzymeType_e.SPECIFIC)
                  {
                    engines = new DenovoEngine[] { enzymeSpecific_ };
                  }
                  else if (DenovoSearchParameters.EnzymeType == ms_denovo_params.EnzymeType_e.NON_SPECIFIC_AND_SPECIFIC)
                  {
                    engines = new DenovoEngine[] { enzymeSpecific_, nonSpecific_ };
                  }
                  if (progress.IsCancelRequested())
                  {
                    isOk.Value = null;
                    break;
                  }
                  // The handler fills queries in the order dequeueQueries expects (enzyme query
                  // before non-enzyme query for each charge) and returns the peaklist, or null if
                  // it cannot prepare it.
                  pl = queueHandler(owner_, indexes.Item1, indexes.Item2, ref queries, engines);
                  if (pl == null || !owner_.DenovoManager.isValid())
                  {
                    unfinished = false;
                  }
                  //Only search peaklists that have no solutions yet
                  if (pl == null || !DenovoResults.DeNovoResults.HasSolutions(pl.Index, pl.PrecursorMZRatio))
                  {
                    // A valid peaklist with no queued queries skips the search but still reaches
                    // the handler with unfinished true.
                    if (unfinished == true && queries.Count > 0)
                    {
                      doDeNovoPeakList(pl, queries, out unfinished, updateProgress);
                    }
                    if (pklFinishedHandler != null)
                      pklFinishedHandler(pl, unfinished);
                    // A false result ends only this worker's loop; other workers keep draining the
                    // queue until their own checks stop them.
                    if (unfinished.HasValue && !unfinished.Value)
                    {
                      isOk.Value = unfinished;
                      break;
                    }
                  }
                  if (progress.IsCancelRequested())
                  {
                    isOk.Value = null;
                    break;
                  }
                  //check for cancellation on the default pump
                  if (PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token.IsCancellationRequested)
                  {
                    isOk.Value = null;
                    break;
                  }
                  jobsDone++;
                  if (updateProgress)
                  {
                    // Progress is taken from how many entries have left the queue. With 4 jobs and
                    // 1 still queued, 25.0 × 3 = 75.
                    var progValue = percentPerJob * (jobs - peaklistIndexes.Count);
                    progress.UpdateProgress(jobsDone, 100, (short)progValue, false, " \r\n ", ProgressStatus.Running);
                  }
                  GC.KeepAlive(queries);
                }
                catch (COMException ce)
                {

                  // An exception marks the run failed but does not break the loop, so this worker
                  // moves on to the next index pair. Errors are ignored entirely while the
                  // application shuts down.
                  if (!PurifierApiEnvironment.IsShuttingDown)
                  {
                    isOk.Value = false;
                    var exc = ce.ToPurifierException();
                    addError(exc.ErrorCode, exc.Message);
                    // Logging requires a live project manager; during teardown the error is
                    // recorded without being logged.
                    if (owner_ != null && owner_.ProjectManager !=  null && owner_.ProjectManager.IsValid)
                      ms_loggingmonitor.getDefaultMonitor().LogException(ce, ms_loggingmonitor.Source_e.SOURCE_PAT, PurifierApiEnvironment.IsLogExceptionStackTrace);
                  }
                }
                catch (Exception e)
                {
                  //check for shutdown
                  if (!PurifierApiEnvironment.IsShuttingDown)
                  {
                    isOk.Value = false;
                    var exc = e.ToPurifierException();
                    addError(exc.ErrorCode, exc.Message);
                    if (owner_ != null && owner_.ProjectManager != null && owner_.ProjectManager.IsValid)
                      ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
                  }
                }
              }
            }, PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token);
          }
          // Blocks until every worker exits. If the pump's token is already cancelled before a
          // worker starts, that task ends cancelled, WaitAll throws, and the outer catch reports
          // false.
          Task.WaitAll(tasks);
          ok = isOk.Value;
        }
        // Invoked only after the workers finish normally; the empty-queue return and the outer
        // catch both bypass it.
        if (DeNovoQueueFinishedHelper != null)
          DeNovoQueueFinishedHelper(ok);
      }
      catch (Exception ex)
      {
        var exc = ex.ToPurifierException();
        ok = false;
        ms_loggingmonitor.getDefaultMonitor().LogException(exc, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
        addError(exc.ErrorCode, exc.Message);
      }
    }

    /// <summary>
    /// method executing denovo search on just <see cref="PeakList"/>
    /// </summary>
    /// <param name="peaklist">The peaklist to do de novo search on.</param>
    /// <param name="finishedHandler">Finished handler <see cref="doDeNovoPeakList"/></param>
    public async void DeNovoPeakListAsync(PeakList peaklist, PeakListDeNovoFinished finishedHandler)
    {
      // Engines are rebuilt first so that any setup error is already recorded when isValid is
      // checked; on failure the last error is logged and the peaklist is reported as failed.
      setupDenovoEngines();
      if (!isValid())
      {
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_WARN, ms_loggingmonitor.Source_e.SOURCE_GENERIC, getLastError(), getLastErrorString());
        finishedHandler(peaklist, false);
        return;
      }
      if (DenovoResults == null || DenovoResults.IsDelete)
      {
        DenovoResults = new DeNovoSearch(owner_);
      }
      // Unlike the queue run, which skips peaklists that already have solutions, this path deletes
      // existing solutions so the peaklist is searched again from scratch.
      if (DenovoResults.DeNovoResults.HasSolutions(peaklist.Index, peaklist.PrecursorMZRatio))
        DenovoResults.DeletePeaklistSolutions(peaklist.Index, peaklist.PrecursorMZRatio);
      var queries = new QueueWrapper<KeepAliveWrapper<DenovoQuery>>(new Queue<KeepAliveWrapper<DenovoQuery>>());
      var charges = peaklist.PrecursorChargeList;
      // Builds one query per engine for each charge, enzyme query first. With
      // NON_SPECIFIC_AND_SPECIFIC and two charges, the queue is enzyme/charge 1, none/charge 1,
      // enzyme/charge 2, none/charge 2, which matches the pairing in dequeueQueries.
      for (int chargeIndex = 0; chargeIndex < charges.Length; chargeIndex++)
      {
        DenovoQuery enzymeQuery = DenovoSearchParameters.EnzymeType != ms_denovo_params.EnzymeType_e.NON_SPECIFIC ? peaklist.PreparePeakListForDenovo(enzymeSpecific_, chargeIndex, errors_) : null;
        DenovoQuery noEnzQuery = DenovoSearchParameters.EnzymeType != ms_denovo_params.EnzymeType_e.SPECIFIC ? peaklist.PreparePeakListForDenovo(nonSpecific_, chargeIndex, errors_) : null;
        // If any charge cannot be prepared, the whole peaklist is reported as failed and none of
        // its queued queries run.
        if ((enzymeQuery == null && noEnzQuery == null) || !isValid())
        {
          finishedHandler(peaklist, false);
          return;
        }
        if (enzymeQuery != null)
        {
          queries.Enqueue(new KeepAliveWrapper<DenovoQuery>(enzymeQuery));
        }
        if (noEnzQuery != null)
        {
          queries.Enqueue(new KeepAliveWrapper<DenovoQuery>(noEnzQuery));
        }
      }
      bool? ok = null;

      await Task.Run(() => doDeNovoPeakList(peaklist, queries, out ok));
      if (finishedHandler != null)
      {
        finishedHandler(peaklist, ok);
      }
    }

    /// <summary>
    /// method executing denovo search on queue of <see cref="DenovoQuery"/>
    /// </summary>
    /// <param name="peaklist">The peaklist to do de novo search on.</param>
    /// <param name="queries">Queue of <see cref="DenovoQuery"/></param>
    /// <param name="finishedHandler">Finished handler <see cref="doDeNovoPeakList"/></param>
    public async void DeNovoPeakListAsync(PeakList peaklist, QueueWrapper<KeepAliveWrapper<DenovoQuery>> queries, PeakListDeNovoFinished finishedHandler)
    {
      // Takes queries that are already prepared: it does not rebuild the engines, check validity
      // or delete existing solutions before searching.
      bool? ok = null;

      await Task.Run(() => doDeNovoPeakList(peaklist, queries, out ok));
      if (finishedHandler != null)
      {
        finishedHandler(peaklist, ok);
      }
    }

    /// <summary>
    /// method doing denovo search on the queued queries of one peaklist.
    /// </summary>
    /// <param name="peaklist">The peaklist to do de novo search on</param>
    /// <param name="queries">Queue of <see cref="DenovoQuery"/></param>
    /// <param name="ok">whether run was completed properly or not.</param>
    /// <param name="outputProgress">Whether to output progress at all</param>
    private void doDeNovoPeakList(PeakList peaklist, QueueWrapper<KeepAliveWrapper<DenovoQuery>> queries, out bool? ok, bool outputProgress = true)
    {
      // Without the search toolbox license, no query runs and the call fails with a license error.
      if (!PurifierApiEnvironment.IsSearchToolbox)
      {
        ok = false;
        addError(ErrorCodes_e.ERR_SEARCH_TOOLBOX_NOT_LICENSED, ErrorCodes_e.ERR_SEARCH_TOOLBOX_NOT_LICENSED.GetErrorString());
        return;
      }
      ok = true;
      try
      {
        // percentPerJob uses integer division, so 3 queries give 33 each and the bar ends at 99
        // rather than 100.
        int jobs = queries.Count;
        int jobsDone = 0;
        int percentPerJob = (int)(100d / jobs);
        var progressIndex = 1;
        // No progress wrapper exists when outputProgress is false; every use below is guarded by
        // that flag or by a null check.
        using (PurifierProgressWrapper progress = (outputProgress == true) ? new PurifierProgressWrapper(jobs, TaskNames.TASK_DENOVO_QUERY.ToResourceMessage(), true, jobs > 1, null) : null)
        {
          if (outputProgress)
            progress.UpdateProgress(progressIndex, 0, (short)jobsDone, false, string.Format("{0}\r\n{1}", peaklist.Title, ""), ProgressStatus.Running);
          while (queries.Count > 0)
          {
            if (progress != null && progress.IsCancelRequested())
            {
              ok = null;
              return;
            }
            DenovoEngine enzymeSpecificEngine = null;
            DenovoEngine nonSpecificEngine = null;
            // Each pair of queries runs on a newly built engine pair that reuses the existing
            // config files. Both engines are created before any early return inside setup, so they
            // are never null here.
            setupDenovoEngines(out enzymeSpecificEngine, out nonSpecificEngine);
            KeepAliveWrapper<DenovoEngine> enzymeSpecificEngineWrapper = enzymeSpecificEngine != null ? new KeepAliveWrapper<DenovoEngine>(enzymeSpecificEngine): null;
            KeepAliveWrapper<DenovoEngine> nonSpecificEngineWrapper = nonSpecificEngine != null ? new KeepAliveWrapper<DenovoEngine>(nonSpecificEngine) : null;
            KeepAliveWrapper<DenovoQuery> enzymeQuery;
            KeepAliveWrapper<DenovoQuery> noenzQuery;
            // Removes one or two queries according to EnzymeType, under the same lock as the
            // peaklist index queue.
            dequeueQueries(queries, out enzymeQuery, out noenzQuery);
            var enzymeQueryValue = enzymeQuery != null ? enzymeQuery.Value : null;
            var noenzQueryValue = noenzQuery != null ? noenzQuery.Value : null;
            var message = string.Empty;
            foreach (var dnQuery in new DenovoQuery[] { enzymeQueryValue, noenzQueryValue })
            {
              if (dnQuery != null)
              {
                // The engine is chosen by reference comparison with the enzyme query, so the
                // enzyme query runs on the enzyme-specific engine and the other query runs on the
                // non-specific one.
                var currEngine = dnQuery == enzymeQueryValue ? enzymeSpecificEngine : nonSpecificEngine;
                var queryTask = putQueryTask(dnQuery, currEngine);
                // Polling also stops once the query task has ended, since putQueryTask records
                // failures through addError and the engine may then never finish.
                while (!queryTask.IsCompleted && !currEngine.isFinished())
                {
                  if (outputProgress)
                  {
                    // Shows the title, the charge as magnitude plus sign (a charge of -2 becomes
                    // "2-"), and either the enzyme name or the no-enzyme label.
                    message = string.Format("{0}\r\n{1} {2}",
                                            peaklist.Title,
                                            string.Format("{0}{1}",
                                                          Math.Abs(dnQuery.getCharge()),
                                                          dnQuery.getCharge() > 0 ? "+" : "-"),
                                            dnQuery == enzymeQueryValue ? DenovoSearchParameters.Enzyme : PurifierRes.IDS_NO_ENZYME);
                    if (outputProgress)
                      progress.UpdateProgress(progressIndex, (short)currEngine.getProgress(), (short)jobsDone, false, message, ProgressStatus.Running);
                  }
                  // Polls every 20 ms while putQuery runs on a pool thread, reporting the engine's
                  // own progress as the inner percentage.
                  System.Threading.Thread.Sleep(20);
                }
                // Solutions are stored under the peaklist index and the query's own m/z, so each
                // charge state gets a separate entry.
                if (currEngine.getNumberOfSolutions() > 0)
                {
                  DenovoResults.AddNewSolutions(currEngine, dnQuery, peaklist.Index, dnQuery.getMoverZ());
                }
                // Counts percent rather than queries and feeds the outer percentage of the
                // progress display.
                jobsDone += percentPerJob;
                if (outputProgress)
                  progress.UpdateProgress(progressIndex, 0, (short)jobsDone, false, message, ProgressStatus.Running);
                progressIndex++;
              }
            }
            //dispose
            if (enzymeQuery != null)
              enzymeQuery.Dispose();
            if (noenzQuery != null)
              noenzQuery.Dispose();
            if (enzymeSpecificEngineWrapper != null)
              enzymeSpecificEngineWrapper.Dispose();
            if (nonSpecificEngineWrapper != null)
              nonSpecificEngineWrapper.Dispose();
          }
        }
      }
      catch (Exception e)
      {
        // During shutdown the exception is neither logged nor recorded, and the result is null as
        // for a cancellation.
        if (!PurifierApiEnvironment.IsShuttingDown)
        {
          var exc = e.ToPurifierException();
          ok = false;
          ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
          addError(exc.ErrorCode, exc.Message);
        }
        else
        {
          ok = null;
        }
      }
    }

    /// <summary>
    /// Expects the queue to alternate exactly as it was filled. NON_SPECIFIC takes one non-enzyme
    /// query, SPECIFIC takes one enzyme query, and the combined type takes an enzyme query followed
    /// by a non-enzyme query.
    /// </summary>
    private void dequeueQueries(QueueWrapper<KeepAliveWrapper<DenovoQuery>> queries, out KeepAliveWrapper<DenovoQuery> enzymeQuery, out KeepAliveWrapper<DenovoQuery> noEnzymeQuery)
    {
      lock(lock_)
      {
        enzymeQuery = null;
        noEnzymeQuery = null;
        if (DenovoSearchParameters.EnzymeType != ms_denovo_params.EnzymeType_e.NON_SPECIFIC)
        {
          enzymeQuery = queries.Dequeue();
        }
        if (DenovoSearchParameters.EnzymeType != ms_denovo_params.EnzymeType_e.SPECIFIC)
        {
          noEnzymeQuery = queries.Dequeue();
        }
      }
    }

    private async void putQueryAsync(DenovoQuery query, DenovoEngine engine)
    {
      await putQueryTask(query, engine);
    }

    /// <summary>
    /// Exceptions are caught inside the task, so it always completes normally; the converted
    /// exception and the engine's last error are both recorded, which the caller sees only through
    /// the error handler.
    /// </summary>
    private Task putQueryTask(DenovoQuery query, DenovoEngine engine)
    {
      return Task.Run(() =>
                         {
                           try
                           {
                             engine.putQuery(query);
                           }
                           catch (Exception exc)
                           {
                             var purifierExc = exc.ToPurifierException();
                             ms_loggingmonitor.getDefaultMonitor().LogException(exc, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
                             addError(purifierExc.ErrorCode, purifierExc.Message);
                             addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, engine.getLastErrorString(), engine.getLastError());
                           }
                         });
    }

    /// <summary>
    /// ClrSuggestSeq is ignored. ErrorTolTag only switches error-tolerant tags on the existing
    /// results and keeps them; when there are no results it falls through to a reset. Any other
    /// property, EnzymeType included, marks the old results deleted, starts new ones, deletes the
    /// config files and rebuilds the engines from the current parameters.
    /// </summary>
    private void searchParametersPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!e.PropertyName.Equals("ClrSuggestSeq"))
      {
        if (e.PropertyName.Equals("ErrorTolTag"))
        {
          if (DenovoResults != null)
          {
            DenovoResults.DeNovoResults.SetUseETags((sender as ms_denovo_params).ErrorTolTag);
            return;
          }
        }
        else if (e.PropertyName.Equals("EnzymeType"))
        {
          if (DenovoResults != null)
            denovoSearchResults_.IsDelete = true;
          denovoSearchResults_ = new DeNovoSearch(owner_);
          cleanTempFiles();
          setupDenovoEngines();
          return;
        }
        if (DenovoResults != null)
          denovoSearchResults_.IsDelete = true;
        denovoSearchResults_ = new DeNovoSearch(owner_);
        cleanTempFiles();
        setupDenovoEngines();
      }
    }

    /// <summary>
    /// Creates and configures the enzyme specific and non-specific denovo engines.
    /// </summary>
    private void setupDenovoEngines()
    {
      DenovoEngine enzymeSpecific;
      DenovoEngine nonSpecific;
      setupDenovoEngines(out enzymeSpecific, out nonSpecific);
      // Assigning through the properties disposes the previous wrapper before the new engine is
      // wrapped.
      enzymeSpecific_ = enzymeSpecific;
      nonSpecific_ = nonSpecific;
    }

    /// <summary>
    /// Both engines are created before any step that can return early, so the out parameters are
    /// always assigned. A failure in a later step leaves them without search parameters and records
    /// an error instead of throwing.
    /// </summary>
    private void setupDenovoEngines(out DenovoEngine enzymeSpecific, out DenovoEngine nonSpecific)
    {
      enzymeSpecific = new DenovoEngine();
      nonSpecific = new DenovoEngine();

      //Set CIM connections
      try
      {
        // Each engine receives a response computed from its own primer. A nonzero last error
        // afterwards is recorded, but setup continues.
        var response = enzymeSpecific.getCIMResponse(enzymeSpecific.getCIMPrimer(), "{00000000-0000-0000-0000-000000000000}");
        
        if (response != "")
        {
          enzymeSpecific.putCIM(response);
        }
        if (enzymeSpecific.getLastError() != 0)
        {
          //potential problem but might still be usable (?)...
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, enzymeSpecific.getLastErrorString(), enzymeSpecific.getLastError());
        }
        response = nonSpecific.getCIMResponse(nonSpecific.getCIMPrimer(), "{00000000-0000-0000-0000-000000000000}");
        if (response != "")
        {
          nonSpecific.putCIM(response);
        }
        if (nonSpecific.getLastError() != 0)
        {
          //potential problem but might still be usable (?)...
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, nonSpecific.getLastErrorString(), nonSpecific.getLastError());
        }
      }
      catch (Exception e)
      {
        var exc = e.ToPurifierException();
        ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
        addError(exc.ErrorCode, exc.Message);
      }
      // Both modification files are rebuilt together if either is missing. Each listed name, taken
      // by 1-based index, must exist in the project's modification file, and the first missing
      // name aborts setup.
      if (string.IsNullOrWhiteSpace(fixedModsFile_) || string.IsNullOrWhiteSpace(varModsFile_) ||
          !File.Exists(fixedModsFile_) || !File.Exists(varModsFile_))
      {
        ms_modfile modfile = owner_.ProjectManager.MascotConfigFiles.ModFile;
        if (modfile == null || !modfile.isValid())
        {
          if (modfile != null)
          {
            addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, modfile.getLastErrorString(), modfile.getLastError());
          }
          else
          {
            addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "modfile", owner_.ProjectManager.getLastErrorString(), owner_.ProjectManager.getLastError());
          }
          return;
        }
        ms_modfile fixedmodsfile = new ms_modfile();
        ms_modfile varmodsfile = new ms_modfile();
        for (int i = 1; i <= DenovoSearchParameters.GetNUMFIXEDMODS(); i++)
        {
          ms_modification mod = modfile.getModificationByName(DenovoSearchParameters.GetFixedModsName(i));
          if (mod == null)
          {
            addError(ErrorCodes_e.ERR_MODIFICATION_MISSING, DenovoSearchParameters.GetFixedModsName(i));
            return;
          }
          fixedmodsfile.appendModification(mod);
        }
        for (int i = 1; i <= DenovoSearchParameters.GetNUMVARMODS(); i++)
        {
          ms_modification mod = modfile.getModificationByName(DenovoSearchParameters.GetVarModsName(i));
          if (mod == null)
          {
            addError(ErrorCodes_e.ERR_MODIFICATION_MISSING, DenovoSearchParameters.GetVarModsName(i));
            return;
          }
          varmodsfile.appendModification(mod);
        }
        fixedModsFile_ = owner_.GetTempFileName();
        fixedmodsfile.setFileName(fixedModsFile_);
        fixedmodsfile.save_file();
        varModsFile_ = owner_.GetTempFileName();
        varmodsfile.setFileName(varModsFile_);
        varmodsfile.save_file();
      }
      if (string.IsNullOrWhiteSpace(massesFile_) || !File.Exists(massesFile_))
      {
        ms_masses masses = null;
        var isDisposeMass = false;
        // Masses come from UmodFile when one is loaded, otherwise from the masses config.
        if (owner_.ProjectManager.MascotConfigFiles.UmodFile != null)
        {
          masses = new ms_masses(owner_.ProjectManager.MascotConfigFiles.UmodFile, false);
          isDisposeMass = true;
        }
        else
        {
          masses = new ms_masses(owner_.ProjectManager.MascotConfigFiles.Masses);
          isDisposeMass = true;
        }
        // build new masses file
        if (!DenovoSearchParameters.IsUseJCode)
        {
          masses.setResidueMasses('J', 0.0, 0.0);
        }
        if (!DenovoSearchParameters.IsUseOCode)
        {
          masses.setResidueMasses('O', 0.0, 0.0);
        }
        if (!DenovoSearchParameters.IsUseUCode)
        {
          masses.setResidueMasses('U', 0.0, 0.0);
        }
        massesFile_ = owner_.GetTempFileName();
        masses.setFileName(massesFile_);
        masses.save_file();

        if (isDisposeMass == true)
          GC.KeepAlive(masses);
      }
      // Writes a rules file holding only the selected instrument; an unknown instrument name
      // aborts setup.
      if (string.IsNullOrWhiteSpace(instrumentFile_) || !File.Exists(instrumentFile_))
      {
        ms_fragrulesfile rulesfile = owner_.ProjectManager.MascotConfigFiles.FragRulesFile;
        ms_fragrulesfile oneInstrumentFile = new ms_fragrulesfile();
        ms_fragmentationrules instrument = rulesfile.getInstrumentByName(DenovoSearchParameters.Instrument);
        if (instrument == null)
        {
          addError(ErrorCodes_e.ERR_MISSING_INSTRUMENT, DenovoSearchParameters.Instrument);
          return;
        }
        oneInstrumentFile.appendInstrument(instrument);
        instrumentFile_ = owner_.GetTempFileName();
        oneInstrumentFile.setFileName(instrumentFile_);
        oneInstrumentFile.save_file();
      }
      if (string.IsNullOrWhiteSpace(enzymeFile_) || !File.Exists(enzymeFile_))
      {
        ms_enzymefile onenzymefile = new ms_enzymefile();
        ms_enzyme enzyme = owner_.ProjectManager.MascotConfigFiles.EnzymeFile.getEnzymeByName(DenovoSearchParameters.Enzyme);
        if (enzyme == null)
        {
          // When the named enzyme is not found, the name equals the no-enzyme title and
          // isNoneFound is true, the enzyme is looked up by title instead. Finding it forces
          // EnzymeType to NON_SPECIFIC. Any other missing name aborts setup.
          if (DenovoSearchParameters.Enzyme.EqualsIgnoreCase(MascotConfigFiles.NO_ENZYME) && owner_.ProjectManager.MascotConfigFiles.EnzymeFile.isNoneFound())
          {
            var enzymefile = owner_.ProjectManager.MascotConfigFiles.EnzymeFile;
            // The enzyme == null condition stops the scan at the first title match.
            for (var i = 0; i < enzymefile.getNumberOfEnzymes() && enzyme == null; i++)
            {
              var currenzyme = enzymefile.getEnzymeByNumber(i);
              if (currenzyme.getTitle().EqualsIgnoreCase(MascotConfigFiles.NO_ENZYME))
              {
                enzyme = currenzyme;
                if (DenovoSearchParameters.EnzymeType != ms_denovo_params.EnzymeType_e.NON_SPECIFIC)
                {
                  DenovoSearchParameters.EnzymeType = ms_denovo_params.EnzymeType_e.NON_SPECIFIC;
                  if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOG_DEBUG, ms_loggingmonitor.Source_e.SOURCE_GENERIC))
                    ErrorCodes_e.LOG_NOENZYME_DROP_SPECIFIC.LogMessage(ms_loggingmonitor.Source_e.SOURCE_GENERIC);
                }
              }
            }
          }
          else
          {
            addError(ErrorCodes_e.ERR_MISSING_ENZYME, ErrorCodes_e.ERR_MISSING_ENZYME.GetErrorString(DenovoSearchParameters.Enzyme));
            return;
          }
        }
        onenzymefile.appendEnzyme(enzyme);
        enzymeFile_ = owner_.GetTempFileName();
        onenzymefile.setFileName(enzymeFile_);
        onenzymefile.save_file();
      }
      try
      {
        // Both engines receive the same tolerances and files and differ only in enzyme
        // application: ONE here and NONE for the non-specific engine. If this call fails, setup
        // returns and the non-specific engine never receives parameters.
        if (!enzymeSpecific.setSearchParams(0, DenovoSearchParameters.Tol, DenovoSearchParameters.TolU,
          DenovoSearchParameters.Itol, DenovoSearchParameters.ItolU, massesFile_, fixedModsFile_, varModsFile_,
          instrumentFile_, enzymeFile_, ENZYME_APPLY_TYPE.ENZYME_APPLY_ONE, DenovoSearchParameters.PFA))
        {
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, enzymeSpecific.getLastErrorString(), enzymeSpecific.getLastError());
          return;
        }
      }
      catch (Exception e)
      {
        var exc = e.ToPurifierException();
        ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
        addError(exc.ErrorCode, exc.Message);
        // SEHException errors are recorded with their message and HResult; other exceptions record
        // the engine's last error.
        if (e is SEHException)
        {
          //potentially wrong param (i.e. fragmentation rule)
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, (e as SEHException).Message + " " + (e as SEHException).HResult, (e as SEHException).ErrorCode);
        }
        else
        {
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, enzymeSpecific.getLastErrorString(), enzymeSpecific.getLastError());
        }
        return;
      }
      try
      {
        // A failure here is recorded but does not affect the enzyme-specific engine, which is
        // already configured.
        if (!nonSpecific.setSearchParams(0, DenovoSearchParameters.Tol, DenovoSearchParameters.TolU,
          DenovoSearchParameters.Itol, DenovoSearchParameters.ItolU, massesFile_, fixedModsFile_, varModsFile_,
          instrumentFile_, enzymeFile_, ENZYME_APPLY_TYPE.ENZYME_APPLY_NONE, DenovoSearchParameters.PFA))
          addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, nonSpecific.getLastErrorString(), nonSpecific.getLastError());
      }
      catch (Exception e)
      {
        var exc = e.ToPurifierException();
        ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_GENERIC, PurifierApiEnvironment.IsLogExceptionStackTrace);
        addError(exc.ErrorCode, exc.Message);
        addError(ErrorCodes_e.ERR_DENOVO_FATAL_ERROR, nonSpecific.getLastErrorString(), nonSpecific.getLastError());
      }
    }

    private void cleanTempFiles()
    {
      // Only the files are deleted; the path fields keep their values, and the File.Exists checks
      // in setupDenovoEngines then regenerate each file.
      if (!string.IsNullOrWhiteSpace(fixedModsFile_) && File.Exists(fixedModsFile_))
      {
        File.Delete(fixedModsFile_);
      }
      if (!string.IsNullOrWhiteSpace(varModsFile_) && File.Exists(varModsFile_))
      {
        File.Delete(varModsFile_);
      }
      if (!string.IsNullOrWhiteSpace(massesFile_) && File.Exists(massesFile_))
      {
        File.Delete(massesFile_);
      }
      if (!string.IsNullOrWhiteSpace(instrumentFile_) && File.Exists(instrumentFile_))
      {
        File.Delete(instrumentFile_);
      }
      if (!string.IsNullOrWhiteSpace(enzymeFile_) && File.Exists(enzymeFile_))
      {
        File.Delete(enzymeFile_);
      }
    }

    #region IErrorHandlerMethods

    /// <summary>
    /// Set this component's logging monitor
    /// </summary>
    /// <param name="monitor"></param>
    public void setLoggingMonitor(ms_loggingmonitor monitor)
    {
      // Each error-handler member from here on forwards to errors_.
      errors_.setLoggingMonitor(monitor);
    }

    /// <summary>
    /// Returns the current logging monitor
    /// </summary>
    /// <returns>Current logging monitor</returns>
    public ms_loggingmonitor getLoggingMonitor()
    {
      return errors_.getLoggingMonitor();
    }

    /// <summary>
    /// Is this component valid(i.e., was created ok)?
    /// </summary>
    /// <returns>component ok</returns>
    public bool isValid()
    {
      return errors_.isValid();
    }

    /// <summary>
    /// getLastError - returns the error number of the last error that occurred
    /// </summary>
    /// <returns>Last error number</returns>
    public int getLastError()
    {
      return errors_.getLastError();
    }

    /// <summary>
    /// getLastErrorString - returns last error message as a string
    /// </summary>
    /// <returns>Last error message as a string.</returns>
    public string getLastErrorString()
    {
      return errors_.getLastErrorString();
    }

    /// <summary>
    /// getNumberOfErrors - returns the number of error currently pending
    /// </summary>
    /// <returns>Number of error currently pending</returns>
    public int getNumberOfErrors()
    {
      return errors_.getNumberOfErrors();
    }

    /// <summary>
    /// getErrorSeverity - returns the severity of the requested error
    /// </summary>
    /// <param name="num">The error index</param>
    /// <returns>Error severity</returns>
    public ms_loggingmonitor.Level_e getErrorSeverity(int num = -1)
    {
      return errors_.getErrorSeverity(num);
    }

    /// <summary>
    /// Clear all errors
    /// </summary>
    public void clearAllErrors()
    {
      errors_.clearAllErrors();
    }

    /// <summary>
    /// getErrorNumber - returns the number of the requested error
    /// </summary>
    /// <param name="num">The error index</param>
    /// <returns>Error number</returns>
    public int getErrorNumber(int num = -1)
    {
      return errors_.getErrorNumber(num);
    }

    /// <summary>
    /// getErrorString - returns description of the requested error
    /// </summary>
    /// <param name="num">The error index</param>
    /// <returns>Error description</returns>
    public string getErrorString(int num = -1)
    {
      return errors_.getErrorString(num);
    }

    /// <summary>
    /// isCombineRepeats - gets whether error messages are coalesced or not
    /// </summary>
    /// <returns>Coalesced or not</returns>
    public bool isCombineRepeats()
    {
      return errors_.isCombineRepeats();
    }

    /// <summary>
    /// setCombineRepeats - sets whether error messages are coalesced or not
    /// </summary>
    /// <param name="flag">Sets coalesced or not</param>
    public void setCombineRepeats(bool flag)
    {
      errors_.setCombineRepeats(flag);
    }

    /// <summary>
    /// Clears all errors messages (if isCombineRepeats() yields false) and sets last error message from this component.
    /// </summary>
    /// <param name="ec">Error code</param>
    /// <param name="substitutions">Substitution for error message</param>
    public void addError(ErrorCodes_e ec, params object[] substitutions)
    {
      errors_.addError(ec, substitutions);
    }

    /// <summary>
    /// Clears all errors messages (if isCombineRepeats() yields false) and sets last error message from this component.
    /// </summary>
    /// <param name="ec">Error code</param>
    /// <param name="message">Error message</param>
    public void addError(quasanix.purifier_api.errors.ErrorCodes_e ec, string message)
    {
      errors_.addError(ec, message);
    }

    public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
    {
      errors_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
    }

    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      // SuppressFinalize is called together with Dispose(true), following the standard dispose
      // pattern.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposing removes the temporary config files and releases both engine wrappers. The handler
    /// added to the shared search parameters in the constructor is removed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Dispose managed resources.
        DenovoSearchParameters.PropertyChanged -= new PropertyChangedEventHandler(searchParametersPropertyChanged);
        // The temporary files are deleted before the engines are released.
        cleanTempFiles();
        if (errors_ != null)
          errors_ = null;
        if (enzymeSpecificWrapper_ != null)
          enzymeSpecificWrapper_.Dispose();
        if (nonSpecificWrapper_ != null)
          nonSpecificWrapper_.Dispose();
        if (denovoSearchResults_ != null)
          denovoSearchResults_ = null;
      }

      // There are no unmanaged resources to release, but
      // if we add them, they need to be released here.
    }
    #endregion
  }

    #endregion
}

/*
 * Runs peak detection over a project's scans and stores the resulting peak lists on the project.
 * processScans does the work: it orders the scan range, picks what to hand the distiller, runs it
 * under a progress pump, and reports the outcome through an out status. processScansOld calls it
 * on the calling thread without a token. doProcessScansNTA runs it on a task, polls it, and turns
 * a worker cancel or a progress-pump cancel into a Cancelled status with a null result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mdroapi;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.xml;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Peak detection of a project: the raw-data engine makes the peak lists of the project's
    /// scans (all of them, or those between the given scan numbers) with the project's processing
    /// options, and they become the project's peak lists.
    /// </summary>
    public partial class Project
    {
        /// <summary>The schema namespace of the project's distiller data document.</summary>
        internal const string NameSpaceUrl = XmlSchemaStrings.DistillerData1_NS;

        /// <summary>Peak detection on the calling thread.</summary>
        private PeakLists processScansOld(out mdroProcessingStatus_e status, int minScanNumber, int maxScanNumber, Worker sender, bool updateProjectSettingsRange)
        {
            // With CancellationToken.None the token checks never throw, so only the worker's
            // CancellationPending, checked after the distiller returns, yields Cancelled here.
            return processScans(out status, minScanNumber, maxScanNumber, sender, updateProjectSettingsRange, CancellationToken.None);
        }

        /// <summary>
        /// Peak detection on a task of its own (the engine is not tied to a thread in this mode);
        /// the caller waits, and a cancel request of the worker or of the progress pump stops it.
        /// </summary>
        private PeakLists doProcessScansNTA(out mdroProcessingStatus_e status, int minScanNumber, int maxScanNumber, Worker sender, bool updateProjectSettingsRange)
        {
            // A linked source lets the worker's cancel stop this run without cancelling the shared
            // pump token, while a pump cancel still reaches the task.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(PurifierProgressPump.GetDefaultProgressPump().CancellationToken))
            {
                // A lambda cannot write an out parameter, so the task writes this local; it stays
                // Unknown if the task never runs.
                mdroProcessingStatus_e taskStatus = mdroProcessingStatus_e.mdroProcessingStatusUnknown;
                // Passing the token to StartNew means a cancel before the task starts leaves it
                // cancelled without running processScans.
                Task<PeakLists> task = Task.Factory.StartNew(() =>
                    processScans(out taskStatus, minScanNumber, maxScanNumber, sender, updateProjectSettingsRange, cts.Token), cts.Token);
                try
                {
                    // Polls every 100 ms; Wait throws an AggregateException once the task ends
                    // cancelled or faulted.
                    while (!task.Wait(100))
                    {
                        if (sender != null && sender.CancellationPending)
                        {
                            // The cancel only takes effect at processScans' token checks before
                            // and after the distiller call, since the distiller gets no token.
                            cts.Cancel();
                        }
                    }
                    status = taskStatus;
                    return task.Result;
                }
                catch (AggregateException ae) when (ae.InnerException is OperationCanceledException)
                {
                    // Reached both when processScans rethrows its cancellation and when the task
                    // was cancelled before starting.
                    status = mdroProcessingStatus_e.mdroProcessingStatusCancelled;
                    return null;
                }
            }
        }

        private PeakLists processScans(out mdroProcessingStatus_e status, int minScanNumber, int maxScanNumber, Worker sender, bool updateProjectSettingsRange, CancellationToken token)
        {
            status = mdroProcessingStatus_e.mdroProcessingStatusInProgress;
            // For example 50 and 10 become 10 and 50; a maximum of -1 is left as is, so no swap
            // happens.
            if (minScanNumber > maxScanNumber && maxScanNumber != -1)
            {
                int t = minScanNumber;
                minScanNumber = maxScanNumber;
                maxScanNumber = t;
            }

            try
            {
                // A null Sources is treated as empty and reported as an empty scan pool.
                var sources = Sources == null ? new ISource[0] : Sources.ToArray();
                if (sources.Length == 0)
                {
                    errorHandler_.addError(ErrorCodes_e.ERR_MDRO_SCAN_POOL_EMPTY);
                    status = mdroProcessingStatus_e.mdroProcessingStatusError;
                    return null;
                }

                token.ThrowIfCancellationRequested();
                Distiller distiller = Distiller;
                if (ProjectProcessingOptions != null)
                {
                    distiller.ProcessingOptions = ProjectProcessingOptions;
                }

                // One source gives its own scans (only the asked range of them); several sources
                // are processed together through the project's data source collection.
                object scans;
                // Only when both bounds are non-negative is a range used; (10, -1) or (-1, -1)
                // processes every scan and records -1 for both bounds.
                bool ranged = minScanNumber >= 0 && maxScanNumber >= 0;
                if (sources.Length == 1)
                {
                    scans = ranged ? (object)sources[0].MdroScanCollection.Subset(minScanNumber, maxScanNumber) : sources[0].MdroScanCollection;
                }
                else
                {
                    // With several sources the range is not applied to the scans, though PeakLists
                    // below still records it.
                    scans = MdroDataSourceCollection;
                }

                PeakListCollection collection;
                using (new PurifierMdroProgressPump(ProjectManager.ProgressPump, ProjectManager.MdroProgressMonitor, TaskNames.TASK_PROCESSSCANS, true, 1, false, false, true, false, false))
                {
                    // The as cast turns a result of any other type into null, which becomes Error
                    // below without an added error code.
                    collection = distiller.CreatePeakLists(scans, ProjectManager.MdroProgressMonitor) as PeakListCollection;
                }
                token.ThrowIfCancellationRequested();
                // A worker cancel discards a finished result and leaves the project's PeakLists
                // unchanged.
                if (sender != null && sender.CancellationPending)
                {
                    status = mdroProcessingStatus_e.mdroProcessingStatusCancelled;
                    return null;
                }
                if (collection == null)
                {
                    status = mdroProcessingStatus_e.mdroProcessingStatusError;
                    return null;
                }

                PeakLists = new PeakLists(this, collection, null, ranged ? minScanNumber : -1, ranged ? maxScanNumber : -1);
                if (updateProjectSettingsRange && ProjectSettings != null)
                {
                    // A run without a range clears the stored range to null.
                    ProjectSettings.ProcessedScanRange = ranged ? new ProcessedScanRange(minScanNumber, maxScanNumber) : (ProcessedScanRange?)null;
                }
                status = mdroProcessingStatus_e.mdroProcessingStatusCompleted;
                return PeakLists;
            }
            catch (OperationCanceledException)
            {
                status = mdroProcessingStatus_e.mdroProcessingStatusCancelled;
                // Rethrown so the task in doProcessScansNTA ends cancelled and is mapped there.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is converted, recorded in the error handler, and returned as
                // null with Error.
                PurifierApiInternalException pex = ex.ToPurifierException();
                errorHandler_.addError(pex.ErrorCode, pex.Message);
                status = mdroProcessingStatus_e.mdroProcessingStatusError;
                return null;
            }
        }
    }
}

/*
 * Rewrites each extracted result file of a Search so that every "Ions1=" line also carries the MS2
 * peaks of its peak list, limited to the quantitation m/z window. ProcessResultFiles queues
 * doWork_ProcessResultFiles on a Worker through the default job queue and blocks until it
 * finishes. It then reads back the error and cancellation state that runWorkerCompleted recorded.
 * The worker writes each file to a ".tmp" sibling and, unless cancelled, replaces the originals
 * with them. A static set of rewritten paths, shared by all instances, stops a file being
 * rewritten twice until SearchDisposed removes that search's paths.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.IO;

using Alphaleonis.Win32.Filesystem;

using quasanix.msparser;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;
#endregion

namespace quasanix.purifier_api
{
    using PurifierApiExtensionMethods;

    internal class MS2PeakListHelper : IDisposable
    {
        #region Internal Properties

        /// <summary>
        /// Set only by runWorkerCompleted when the worker reports cancellation; ProcessResultFiles
        /// returns false whenever it is set.
        /// </summary>
        internal bool Cancelled { get; private set; }

        /// <summary>
        /// Holds ERR_UNABLE_TO_QUEUE_WORKER when queuing fails, or the worker's code copied after
        /// it completes; it is left unchanged on success.
        /// </summary>
        internal int ErrorCode { get; private set; }

        internal string ErrorMessage { get; private set; }
        #endregion

        #region Internal Methods

        internal MS2PeakListHelper(Search search)
        {
            search_ = search;
        }

        /// <summary>
        /// Process the result files, extracting out the MS2 peak lists.  
        /// The extraction of peaks is MDRO specific and therefore
        /// does not involve the driver.
        /// </summary>
        internal bool ProcessResultFiles()
        {
            // First, setup the necessary parameters for the proccessing.
            Worker worker = new Worker(true, false);
            // Both handlers are attached before the job is queued, so no event can be raised
            // without them.
            worker.DoWork += doWork_ProcessResultFiles;
            worker.RunWorkerCompleted += runWorkerCompleted;

            // Queue the work with the task manager.
            WorkerJob job = new WorkerJob(worker, null, 1, TaskNames.TASK_EXTRACTMS2QUANTPEAKLISTS, WorkerJob.ThreadSettings.RUN_IMMEDIATELY_MTA_THREAD);
            // When queuing fails nothing runs, so the method returns false without waiting.
            if (!WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(job))
            {
                ErrorCode = ERR_UNABLE_TO_QUEUE_WORKER;
                ErrorMessage = "Unable to queue worker";
                return false;
            }
            // Wait for extraction to complete.
            worker.WaitForCompleted();
            // Worker errors include exceptions that runWorkerCompleted has turned into a numeric
            // code and message.
            if (worker.Error != 0)
            {
                ErrorCode = worker.Error;
                ErrorMessage = worker.ErrorMessage;
            }
            // Cancellation returns false even when no error was recorded; the worker has then
            // deleted its temp files and left the originals as they were.
            if (Cancelled)
            {
                return false;
            }

            // Everything seemed to go OK!
            return worker.Error == 0;
        }

        /// <summary>
        /// Runs once the work ends. An exception from the work is wrapped in
        /// PurifierApiInternalException to get a numeric code, which is stored on the worker for
        /// ProcessResultFiles to read. A cancellation only sets Cancelled.
        /// </summary>
        private void runWorkerCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                PurifierApiInternalException ex = new PurifierApiInternalException(args.Error);
                sender.SetError((int)ex.ErrorCode, ex.Message);
            }
            else if (args.Cancelled)
            {
                Cancelled = true;
            }
        }

        private void doWork_ProcessResultFiles(Worker sender, DoWorkEventArgs args)
        {
            // Multiplexing ranges require the precursor peak in the reporter ion
            // extraction window.  Therefore, there is no MZ range for filtering.
            double mzMin;
            double mzMax;
            if (search_.QuantitationMethod.getProtocol().getMultiplex() != null)
            {
                mzMin = double.MinValue;
                mzMax = double.MaxValue;
            }
            else if (!search_.QuantitationMethod.GetComponentMZRange(out mzMin, out mzMax))
            {
                mzMin = 110;
                mzMax = 150;
            }

            sender.UpdateProgressIndeterminate("", ProgressStatus.Running);

            // Spin through ALL result files transforming them
            List<string> resultFiles = search_.ExtractedResultFilePaths;
            List<string> tempFiles = new List<string>();
            // fileSize is not a byte count but the total number of peak lists in files still to
            // process, counted with separate multi-precursor charges when index correction is on;
            // it is the progress denominator.
            long fileSize = 0;
            for (int i = 0; i < resultFiles.Count; i++)
            {
                if (processedResultFiles_.Contains(resultFiles[i]))
                {
                    continue;
                }
                fileSize += search_.IsPeakListIndexCorrectionRequired ? search_.ProjectManager.Projects[i].PeakLists.CountSeparateMultiPrecursorCharges : search_.ProjectManager.Projects[i].PeakLists.Count;
            }

            int ip = search_.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().getIntensitySigFigs();
            int fp = 6;
            // With fp = 6 and, say, ip = 4, the escaped braces produce "{0:F6}:{1:F4}", so each
            // peak prints its m/z with six decimals and its intensity with four.
            string format = string.Format("{{0:F{0}}}:{{1:F{1}}}", fp, ip);

            // Counts Ions1= lines handled, not bytes.
            long bytesRead = 0;
            short percentageComplete = -1;
            // The peak list for the query being copied; -1 means none, and it is set back to -1
            // after an Ions1= line uses it.
            int currentIndex = -1;
            for (int i = 0; i < resultFiles.Count; i++)
            {
                // Reset for each file: it stays null until an index= line parses, and after that
                // title= lines no longer set currentIndex.
                bool? hasTaskOptionsBeenChanged = null;

                // Update the UI with progress
                sender.UpdateProgress(1, 0, 0, false, "", ProgressStatus.Running);
                if (sender.CancellationPending)
                {
                    break;
                }
                string resultFile = resultFiles[i];
                string tempFile = resultFile + ".tmp";
                IProject proj = search_.ProjectManager.Projects[i];
                mdroapi.PeakListCollection peakListCollection = proj.PeakLists.MdroPeakListCollection;
                // A temp file left from an earlier run is removed first.
                if (Alphaleonis.Win32.Filesystem.File.Exists(tempFile))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(tempFile);
                }

                // Already rewritten files are skipped, but the temp path is still added so that
                // tempFiles stays index-aligned with resultFiles for the replace loop.
                if (processedResultFiles_.Contains(resultFile))
                {
                    tempFiles.Add(tempFile);
                    continue;
                }

                bool hasAlreadyBeenProcessed = false;

                using (TextWriter file = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Open(tempFile, FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    using (TextReader dataFile = new StreamReader(Alphaleonis.Win32.Filesystem.File.OpenRead(resultFile)))
                    {
                        string line;
                        // The condition also stops reading right after the line that set
                        // hasAlreadyBeenProcessed, since that temp file is discarded anyway.
                        while ((line = dataFile.ReadLine()) != null && !hasAlreadyBeenProcessed)
                        {
                            try
                            {
                                if (sender.CancellationPending)
                                {
                                    break;
                                }
                                if (line.StartsWith("index="))
                                {
                                    if (!Int32.TryParse(line.Substring("index=".Length), out currentIndex))
                                    {
                                        currentIndex = -1;
                                    }
                                    else
                                    {
                                        if (!hasTaskOptionsBeenChanged.HasValue || !hasTaskOptionsBeenChanged.Value)
                                        {
                                            hasTaskOptionsBeenChanged = true;
                                        }
                                        // The parsed value is incremented, so index=0 selects peak
                                        // list 1, and it is then mapped through the
                                        // multi-precursor correction when required.
                                        ++currentIndex;
                                        if (search_.IsPeakListIndexCorrectionRequired)
                                        {
                                            currentIndex = proj.PeakLists.CorrectPeakListIndexForSeparateMultiPrecursorCharges(currentIndex);
                                        }
                                    }
                                    file.Write(String.Format("{0}\n", line));
                                }
                                else
                                {
                                    if (line.StartsWith("title="))
                                    {
                                        if (!hasTaskOptionsBeenChanged.HasValue || !hasTaskOptionsBeenChanged.Value)
                                        {
                                            // When no index= line has been seen, the number before
                                            // ": " in the unescaped title is used; a title "12:
                                            // scan 5" gives 12, and a non-numeric prefix gives 0,
                                            // which the Ions1= check then skips.
                                            string lineSubString = line.Replace("title=", "").URLUnescape();
                                            if (!lineSubString.IsNullOrWhiteSpace() && lineSubString.Contains(": "))
                                            {
                                                currentIndex = lineSubString.Substring(0, lineSubString.IndexOf(": ")).ToInt(0);
                                            }
                                        }
                                        file.Write(String.Format("{0}\n", line));
                                    }
                                    else if (line.StartsWith("Ions1="))
                                    {
                                        // A non-empty Ions1= value means peaks were written into
                                        // this file before; the line is still handled, but the
                                        // temp file is discarded after reading.
                                        if (!line.Substring("Ions1=".Length).IsNullOrWhiteSpace())
                                        {
                                            hasAlreadyBeenProcessed = true;
                                            MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "Result file has already been proccessed for MS2 quantitation", ms_loggingmonitor.Source_e.SOURCE_PARSER, ms_loggingmonitor.Level_e.LEVEL_INFO, LOG_MESSAGE_CODE);
                                        }

                                        // Only a positive index exports peaks; 0 or -1 copies the
                                        // line unchanged.
                                        if (currentIndex > 0)
                                        {
                                            // Finite bounds are widened by 1 on each side, so
                                            // 110–150 exports 109 to 151, while the unbounded
                                            // multiplex limits are passed unchanged.
                                            string data = peakListCollection[currentIndex].Peaks.ExportToIons1Format(
                                                format,
                                                proj.PeakLists.PeakListFormatOptions,
                                                (mzMin == double.MinValue ? mzMin : (mzMin - 1)),
                                                (mzMax == double.MaxValue ? mzMax : (mzMax + 1))
                                                );
                                            file.Write(String.Format("{0}{1}\n", line, data));
                                            // Resetting stops the same peak list being appended to
                                            // a later Ions1= line that has no new index.
                                            currentIndex = -1;
                                        }
                                        else
                                        {
                                            file.Write(String.Format("{0}\n", line));
                                        }

                                        // Report progress
                                        bytesRead += 1;
                                        // With 50 Ions1= lines done and a fileSize of 200, this
                                        // gives 25; the UI is updated only when the whole percent
                                        // changes.
                                        short currentProgress = (short)(((double)bytesRead / fileSize) * 100);
                                        if (currentProgress != percentageComplete)
                                        {
                                            sender.UpdateProgress(1, currentProgress, currentProgress, false, "", ProgressStatus.Running);
                                            percentageComplete = currentProgress;
                                        }
                                    }
                                    else
                                    {
                                        file.Write(String.Format("{0}\n", line));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one line is logged and the line is still copied, so
                                // the rest of the file keeps processing.
                                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.SOURCE_PARSER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                                file.WriteLine("{0}\n", line);
                            }
                        }
                    }
                }

                // If the result file has already had reporter ion peaks extracted we remove the new temp file.
                // This is to ensure the original peaks are not reduced on future extraction runs.
                if (hasAlreadyBeenProcessed)
                {
                    // The original path takes the temp slot. The cancel cleanup skips paths found
                    // in resultFiles, so it will not delete it, and the replace loop skips it as
                    // already processed.
                    System.IO.File.Delete(tempFile);
                    tempFiles.Add(resultFiles[i]);
                    processedResultFiles_.Add(resultFiles[i]);
                }
                else
                {
                    tempFiles.Add(tempFile);
                }
            }
            // Entries that are themselves result paths are kept, so originals of already rewritten
            // files survive the cleanup.
            if (sender.CancellationPending) // remove temp files if cancel
            {
                foreach (string tempFile in tempFiles)
                {
                    if (!resultFiles.Contains(tempFile))
                    {
                        Alphaleonis.Win32.Filesystem.File.Delete(tempFile);
                    }
                }
            }
            else
            {
                // Cancellation is switched off while originals are swapped for their temp files.
                sender.UpdateProgressIndeterminate("", ProgressStatus.RunningNoCancel);
                for (int i = 0; i < tempFiles.Count; i++)
                {
                    string resultFile = resultFiles[i];
                    if (!processedResultFiles_.Contains(resultFile))
                    {
                        string tempFile = tempFiles[i];
                        
                        // The original is deleted before the temp file takes its name, and the
                        // path is then marked so later runs skip it.
                        Alphaleonis.Win32.Filesystem.File.Delete(resultFile);
                        Alphaleonis.Win32.Filesystem.File.Move(tempFile, resultFile);
                        processedResultFiles_.Add(resultFile);
                    }
                }
            }
        }
        #endregion

        #region Static

        /// <summary>
        /// Removes a search's result paths from the shared set so that a later search over the same
        /// files rewrites them again; empty entries are only removed if present.
        /// </summary>
        internal static void SearchDisposed(Search search)
        {
            if (processedResultFiles_ != null && (processedResultFiles_.Count > 0) && search.ExtractedResultFilePaths != null)
            {
                foreach (string str in search.ExtractedResultFilePaths) // may contain empty strings if error
                {
                    if (processedResultFiles_.Contains(str))
                    {
                        processedResultFiles_.Remove(str);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every instance and every search; holds the full paths already rewritten,
        /// matched by exact string.
        /// </summary>
        static readonly HashSet<string> processedResultFiles_ = new HashSet<string>();
        #endregion

        #region IDisposable Methods
        /// <summary>
        /// The helper holds no resources, so Dispose has nothing to release.
        /// </summary>
        public void Dispose()
        {
            // nothing to do yet
        }
        #endregion

        #region Fields

        private const int ERR_UNABLE_TO_QUEUE_WORKER = 263066;
        private const int LOG_MESSAGE_CODE = 263068;

        private Search search_;
        #endregion
    }
}

/*
 * Copies a temporary MGF peak list into a target file while rewriting selected lines. Optional
 * index and custom-parameter lines are written before the copied content. Comment lines become
 * underscore parameters. For multi-file exports, spectrum fields are tagged with the project
 * index, and the raw-file marker expands to one entry per project. The static entry point creates
 * the helper, which opens and truncates the output in its constructor. It then runs
 * ProcessTemporaryFile and calls QuitExport on failure to remove the partial output. Dispose
 * closes the writer. Progress is reported in proportion to the bytes read, and the temporary file
 * is deleted once processing ends.
 */
using System;
using System.IO;
using System.Text;

using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using PurifierApiExtensionMethods;

using mdroapi;
using quasanix.msparser;
using Alphaleonis.Win32.Filesystem;

namespace quasanix.purifier_api
{
    public static class PeakListsHelper
    {

        /// <summary>
        /// Returns the result of ProcessTemporaryFile. A cancelled export also returns true, with
        /// its output already removed by QuitExport.
        /// </summary>
        public static bool ProcessAndMovePeakListsFile(IProjectManager projectManager, String filename, String tempFile, 
            bool multifile, int projectIndex, PeakListFormatOptions options, long progressId, bool outputAsParams = true,
            bool updateProgress = true)
        {
      
            // Constructing the helper creates or truncates the output file at once. Leaving the
            // using block disposes the helper, which flushes and closes the writer if it is still
            // open.
            using (PeakListExportHelper helper = new PeakListExportHelper(projectManager, filename, multifile, outputAsParams))
            {            
                bool success = helper.ProcessTemporaryFile(tempFile, projectIndex, options, progressId, updateProgress);
                if (!success)
                {
                    helper.QuitExport();
                }
                return success;
            }
        }


    }

    internal class PeakListExportHelper : IDisposable
    {
        private String filename_;
        /// <summary>
        /// Set to null by QuitExport, which Dispose relies on to skip a second close.
        /// </summary>
        private TextWriter out_;

        private IProjectManager projectManager_;
        private bool multifile_;
        private bool outputAsParams_;
        /// <summary>
        /// The static entry point never passes this argument, so it stays 0 on that path and the
        /// index line is not written.
        /// </summary>
        private int peakListIndex_;

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None blocks other opens until
        /// the writer is closed.
        /// </summary>
        internal PeakListExportHelper(IProjectManager projectManager, String filename, bool multifile, bool outputAsParams = true, int peakListIndex = 0)
        {    
            this.filename_ = filename;
            this.projectManager_ = projectManager;
            this.multifile_ = multifile;
            this.outputAsParams_ = outputAsParams;
            this.peakListIndex_ = peakListIndex;
            out_ = new StreamWriter(System.IO.File.Open(filename_, FileMode.Create,FileAccess.Write,FileShare.None));
        }

        internal bool ProcessTemporaryFile(String tempFile, int projectIndex, PeakListFormatOptions options, long progressId, bool updateProgress = true)
        {
            try
            {
                // The peak-list index line is written only for a positive index in single-file
                // mode.
                if (peakListIndex_ > 0)
                {
                    if (!multifile_)
                    {
                        out_.WriteLine("_distillerpeaklistindex={0}", peakListIndex_);
                    }                
                }

                // Custom parameters are written once, before any line of the temporary file.
                if (projectManager_.DistillerData.PeakListPrefs.OutputCustomParameters &&
                    !(projectManager_.DistillerData.PeakListPrefs.CustomParameters).IsNullOrWhiteSpace())
                {
                    out_.WriteLine(projectManager_.DistillerData.PeakListPrefs.CustomParameters);
                }

                long progress = 0;

                // MGF files are ASCII formatted files, where 1 char has value != 1 byte because of new lines...
                long totalBytes = new System.IO.FileInfo(tempFile).Length;

                // ReadLine strips line endings, so each line's byte count adds this length. It is
                // 2 where NewLine is CRLF.
                long nlBytes = Encoding.ASCII.GetByteCount(Environment.NewLine);

                // An unknown progress id falls back to the default pump, so the progress calls
                // below still have a target.
                PurifierProgressPump pump = (projectManager_.ProgressPump.IsProgressIdValid(progressId)) ?
                    projectManager_.ProgressPump : PurifierProgressPump.GetDefaultProgressPump();

                int subTaskId;
                pump.TryGetProgressItemCurrentSubTask(progressId, out subTaskId);

                short startingPercentage;      
                pump.TryGetProgressItemPercentageCompleted(progressId, out startingPercentage);

                int numberOfSubTasks = pump.GetProgressItemNumberOfSubTasks(progressId);                          

                // This is the share of overall progress that this subtask covers. For example, 4
                // subtasks give 25.0 points each.
                double percentageProportion = (100.0 / numberOfSubTasks);

                bool assign = false;

                bool begin = false;

                short percent = 0;

                using (TextReader input = new StreamReader(System.IO.File.OpenRead(tempFile)))
                {
                    String line;
                    while ((line = input.ReadLine()) != null)
                    {                     
                        // Cancellation is checked before each line. It discards the output and
                        // stops, but the temporary file is still deleted below.
                        if (pump.WasCancelRequested(progressId))
                        {
                            QuitExport();                          
                            break;
                        }

                        // If the file ends lines with a bare LF while NewLine is CRLF, the running
                        // total overshoots, and the clamp below caps it at the file length.
                        long lineBytes = (updateProgress) ? Encoding.ASCII.GetByteCount(line) + nlBytes : 0;

                        // In single-file mode, begin becomes true at the first BEGIN IONS, so
                        // every later line is copied unchanged. In multi-file mode begin is never
                        // set, so every line is inspected.
                        if (!begin && line.Length > 0)
                        {                          
                            switch (line[0])
                            {
                                // Output the fake parameter, this is what the viewer uses to show 'Raw file' conditionally.
                                case '#':
                                    // When outputAsParams_ is set, "# name=value" becomes
                                    // "_name=value". A line of "#" alone, or "#" not followed by a
                                    // space, is left as is.
                                    if (outputAsParams_ && line.Length > 2 && line[1] == ' ')
                                    {
                                        line = String.Format("_{0}",line.Substring(2));
                                    }                                    
                                    break;
                                    
                                // Include fake raw file intersection for projects
                                case '_':
                                    // The original marker line is replaced by one line per
                                    // project. The prefix is "_" or "#", and each line is joined
                                    // to the next with "\n". For two projects this gives X
                                    // DISTILLER_RAWFILE[0]={sample}path, then X
                                    // DISTILLER_RAWFILE[1]={sample}path, where X is the prefix.
                                    if (multifile_ && line.StartsWith("_DISTILLER_RAWFILE"))
                                    {
                                        StringBuilder builder = new StringBuilder();
                                        for (int idx = 1; idx <= projectManager_.Projects.Count; idx++)
                                        {
                                            builder.Append(String.Format("{0}DISTILLER_RAWFILE[{1}]={{{2}}}{3}{4}",
                                                outputAsParams_ ? "_" : "#", idx-1, 
                                                    projectManager_.Projects[idx-1].MdroDataSourceSpecCollection[1].Sample,
                                                    projectManager_.Projects[idx-1].MdroDataSourceSpecCollection[1].Path, (idx < projectManager_.Projects.Count) ? "\n" : ""));
                                        }
                                        line = builder.ToString();
                                    }                                    
                                    break;
                                case 'B':
                                    if (!multifile_ && line.StartsWith("BEGIN IONS"))
                                    {
                                        begin = true;
                                    }                                                                 
                                    break;
                                case 'T':
                                    if (multifile_ && line.StartsWith("TITLE"))
                                    {                                                                
                                        // For project index 3, "TITLE=abc" becomes "TITLE=abc from
                                        // file [3]".
                                        line = String.Format("{0} from file [{1}]", line, projectIndex);
                                    }                                    
                                    break;
                                case 'S':
                                    if (multifile_ && line.StartsWith("SCANS") && line.Length > "SCANS".Length)
                                    {
                                        // The index is inserted right after the keyword. For
                                        // example, "SCANS=100" becomes "SCANS[3]=100". The length
                                        // check skips a bare keyword.
                                        line = line.Insert("SCANS".Length, String.Format("[{0}]", projectIndex));
                                    }
                                    break;
                                case 'R':
                                    if (multifile_)
                                    {
                                        if (line.StartsWith("RAWSCANS") && line.Length > "RAWSCANS".Length)
                                        {
                                            // RAWSCANS is tested before RTINSECONDS, and both get
                                            // the same insertion as SCANS.
                                            line = line.Insert("RAWSCANS".Length, String.Format("[{0}]", projectIndex));
                                        }
                                        else if (line.StartsWith("RTINSECONDS") && line.Length > "RTINSECONDS".Length)
                                        {
                                            line = line.Insert("RTINSECONDS".Length, String.Format("[{0}]", projectIndex));
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Every output line ends in "\n" whatever the platform's NewLine is.
                        out_.Write(String.Format("{0}\n",line));                      

                        if (updateProgress)
                        {
                            // The assign flag alternates, so after an update one line passes
                            // before the percentage is computed again. Reaching the full byte
                            // count forces a computation, so the final value is reported.
                            progress += lineBytes;
                            if (progress > totalBytes)
                            {
                                progress = totalBytes;
                            }
                            if (progress == totalBytes && !assign)
                            {
                                assign = true;
                            }
                            if (assign)
                            {
                                short p = (short)(((double)progress / (double)totalBytes) * 100);
                                // The overall value scales this subtask's share by its completion.
                                // For example, a start of 50 with a 25-point share and p = 40
                                // gives 60.
                                short overallCompletion = (short)(startingPercentage + (percentageProportion * (p / 100.0)));
                                // An update is sent only when the truncated percentage changes,
                                // which avoids one pump call per line.
                                if (p != percent)
                                {
                                    pump.UpdateProgress(progressId, subTaskId,p, overallCompletion, false, "", ProgressStatus.RunningHideCancel);
                                    percent = p;
                                    assign = false;
                                }
                            }
                            else
                            {
                                assign = true;
                            }
                        }
                    }
                }
                // The temporary file is deleted after a completed copy and after a cancelled one.
                System.IO.File.Delete(tempFile);
                return true;
            }
            catch (Exception e)
            {
                // The error is recorded on the project manager and its stack trace is logged. Both
                // the partial output and the temporary file are then deleted.
                projectManager_.addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult); 
                projectManager_.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOGLEVEL_FATAL, ms_loggingmonitor.Source_e.SCRAM_SEARCH, 0, e.StackTrace, 0);
                QuitExport();
                System.IO.File.Delete(tempFile);
                return false;
            }
        }

        /// <summary>
        /// Closes the writer and deletes the output file. A second call skips the close because
        /// out_ is already null.
        /// </summary>
        internal void QuitExport()
        {
            if (out_ != null)
            {
                out_.Close();
                out_ = null;
            }
            if (System.IO.File.Exists(filename_))
            {
                System.IO.File.Delete(filename_);
            }
        }

        #region IDisposable Members

        private bool disposedValue_ = false;

        /// <summary>
        /// The writer is flushed and closed only when it is still open. After QuitExport there is
        /// nothing left to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue_)
            {
                if (disposing)
                {
                    if (out_ != null)
                    {
                        out_.Flush();
                        out_.Close();
                        out_.Dispose();
                        out_ = null;
                    }
                }
            }
            disposedValue_ = true;
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Only Dispose(true) is ever called here, since the class has no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

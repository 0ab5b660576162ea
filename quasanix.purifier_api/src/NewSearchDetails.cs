#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Alphaleonis.Win32.Filesystem;

using quasanix.msparser;
using quasanix.purifier_api.errors;
using System.ComponentModel;
using static quasanix.msparser.ms_loggingmonitor;

using LoggingMonitor = quasanix.msparser.ms_loggingmonitor;
#endregion

namespace quasanix.purifier_api
{
    using PurifierApiExtensionMethods;

    #region NewSearchDetails
    public class NewSearchDetails : INotifyPropertyChanged
    {
        #region Public Properties

        /// <internal_only />
        public string TaskId
        {
            get
            {
                if (taskIds_ != null && taskIds_.Count > 0)
                {
                    return taskIds_[0];
                }
                return "";
            }
        }

        public bool WasReconnected { get; internal set; }


        public IProjectManager ProjectManager
        {
            get
            {
                return manager_;
            }
        }


        #endregion

        #region Private Methods

        #region Ctor

        internal NewSearchDetails(IProjectManager manager, params Search[] searches)
        {
            manager_ = manager;
            taskIds_ = new List<string>();
            foreach (Search search in searches)
            {
                taskIds_.Add(search.TaskId);
            }

            decompressedFiles_ = new List<string>();

            foreach (Search search in searches)
            {
                // Only the first result file of each search is used, so the list is already set
                // and no decompression happens for this instance.
                decompressedFiles_.Add(search.GetResultFile(1));
            }

            SubmittedSearchOptions = new Dictionary<string, string>();
        }

        public NewSearchDetails(IProjectManager manager, List<string> taskIds, List<string> compressedResultFiles = null, List<string> percolatorFiles = null, Dictionary<string, string> searchSettings = null)
        {
            // we will have a list of multiple IDs and result files only when the search uses automatic fractions grouping
            taskIds_ = taskIds;
            // Empty lists are treated as absent and leave the field null.
            if (percolatorFiles != null && percolatorFiles.Count > 0)
            {
                this.percolatorFiles_ = percolatorFiles;
            }

            if (compressedResultFiles != null && compressedResultFiles.Count > 0)
            {
                // do not decompress results file yet as we must wait for the search to finish first
                // decompression will happen when SINEData provides us with the result files via CacheFiles() command
                this.compressedResultFiles_ = compressedResultFiles;
            }

            manager_ = manager;
            SubmittedSearchOptions = searchSettings;
        }

        public NewSearchDetails(IProjectManager manager, string taskId, string resultFile, int searchId, string percolatorFile = null)
        {
            manager_ = manager;
            
            taskIds_ = new List<string>();
            taskIds_.Add(taskId);

            decompressedFiles_ = new List<string>();
            decompressedFiles_.Add(resultFile);

            searchId_ = searchId;

            if (!percolatorFile.IsNullOrWhiteSpace())
            {
                percolatorFiles_ = new List<string>();
                percolatorFiles_.Add(percolatorFile);
            }
        }


        #endregion

        #endregion

        #region Result Files Handling

        private object decompressedFilesLock_ = new object();

        public List<string> ResultFiles
        {
            get
            {
                lock (decompressedFilesLock_)
                {
                    // Files are decompressed lazily on first access, under the lock, so concurrent
                    // readers decompress only once.
                    if (decompressedFiles_ == null)
                    {
                        doDecompressFiles();
                    }
                    return decompressedFiles_;
                }
            }
        }
            
        #endregion
       
        private void doDecompressFiles()
        {
            try
            {
                ///
                /// Project subscribers will be notified and will get the result files since Search::Loaded is changed;
                /// we must set cache files here so that the correct result file to load is found by the project.
                /// 
                long dataTimestamp = ms_distiller_data.getDistillerResfileTimestamp(); // we have to preserve this between two calls for getting the file
                List<string> decompressedResultFiles = new List<string>();
                // Outside Search Toolbox, or with no compressed files, the list ends up empty but
                // not null, so decompression is not tried again.
                if (compressedResultFiles_ != null && internalclasses.PurifierApiEnvironment.IsSearchToolbox)
                {
                    foreach (string path in compressedResultFiles_)
                    {
                        // An empty entry stands in for a skipped peak list file and keeps its
                        // place, so the list stays aligned with the task ids.
                        if (path.IsNullOrWhiteSpace())
                        {
                            decompressedResultFiles.Add(string.Empty);
                            continue;
                        }
                        // The output name is the input file name without its last extension,
                        // placed in the project cache folder.
                        string resultFile = Alphaleonis.Win32.Filesystem.Path.Combine(new string[] { manager_.ProjectCachePath, Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(path) });

                        if (internalclasses.PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LEVEL_DETAIL, ms_loggingmonitor.Source_e.SOURCE_PARSER))
                        {
                            MsParserExtensionMethods.LogMessage(internalclasses.PurifierApiEnvironment.LoggingMonitor, String.Format(quasanix.purifier_api.resources.ErrorMessages.DB1_DECOMPRESSING_FILE, path, resultFile), 
                                ms_loggingmonitor.Source_e.SOURCE_PARSER, ms_loggingmonitor.Level_e.LEVEL_DETAIL, LOG_MESSAGE_CODE);
                        }

                        // IsArchiveType(file, checkMimeVersion=true) will crash if path contains unicode characters (e.g. 2425-2029 for ろ–› Japanese chars)
                        // so we will now rely on file extension check
                        if (FileUtils.IsArchiveType(path, FileUtils.ArchiveType_e.GZIP))
                        {
                            FileUtils.DecompressGZipFile(path, resultFile);
                        }
                        else
                        {
                            ErrorCodes_e.ERR_INFO.LogMessage(LoggingMonitor.Source_e.SOURCE_PARSER, path + " is not a gzip file.  Testing if already uncompressed.", LoggingMonitor.Source_e.SOURCE_PARSER);

                            // We will assume it is an uncompressed DAT file by default if we cannot decompress.
                            bool isAlreadyDecompressed = true;

                            // We can only check if its a DAT file via checking the beginning of the file.
                            using (FileStream fileStream = Alphaleonis.Win32.Filesystem.File.OpenRead(path))
                            {
                                using (StreamReader stream = new StreamReader(fileStream))
                                {
                                    string firstLine = stream.ReadLine();
                                    if (!firstLine.IsNullOrWhiteSpace() && firstLine.StartsWith("MIME-Version"))
                                    {
                                        isAlreadyDecompressed = true;
                                    }
                                }
                            }

                            // If its compressed decompress it else just use the original path.
                            if (!isAlreadyDecompressed)
                            {
                                FileUtils.DecompressGZipFile(path, resultFile);
                            }
                            else
                            {
                                // Use the uncompressed result file where it is, so that the original file
                                // stays available for later use (e.g. peak search)
                                resultFile = path;
                            }
                        }
                        decompressedResultFiles.Add(resultFile);
                        // The file may be missing if called while the search is still running, so
                        // the timestamp is only set when it exists.
                        if (Alphaleonis.Win32.Filesystem.File.Exists(resultFile)) // may not exist if monitor calls this in the middle of search
                        {
                            ms_fileutilities.setLastModificationTime(resultFile, dataTimestamp);
                        }
                    }
                }
                decompressedFiles_ = decompressedResultFiles;
            }
            catch (PurifierApiInternalException exception)
            {
                // In the event of a failure to decompress, properly handle the removal and
                // of the files and folders created so far and set the state back.
                if (decompressedFiles_ != null)
                {
                    decompressedFiles_.Clear();
                }
                ProjectManager.addError(exception.ErrorCode, exception.Message);
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), exception, ms_loggingmonitor.Source_e.SOURCE_PARSER, internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            catch (Exception exception)
            {
                // In the event of a failure to decompress, properly handle the removal and
                // of the files and folders created so far and set the state back.
                if (decompressedFiles_ != null)
                {
                    decompressedFiles_.Clear();
                }
                PurifierApiInternalException exAsPurifierException = new PurifierApiInternalException(exception);
                ProjectManager.addError(exAsPurifierException.ErrorCode, exAsPurifierException.Message);
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), exAsPurifierException, ms_loggingmonitor.Source_e.SOURCE_PARSER, internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// bug in SINE, SearchId is not the same as submitted due to invalid chars in the config file - we set it when CacheFiles is received
        /// </summary>
        public int SearchId
        {
            get
            {
                return searchId_;
            }
            internal set
            {
                searchId_ = value;
                RaisePropertyChanged("SearchId");
            }
        }

        /// <summary>
        /// Returns the first percolator file only if it exists on disk, otherwise null.
        /// </summary>
        public string PercolatorCacheFile
        {
            get
            {
                if (percolatorFiles_ != null && percolatorFiles_.Count > 0)
                {
                    string percolatorCacheFile = percolatorFiles_[0];
                    if (Alphaleonis.Win32.Filesystem.File.Exists(percolatorCacheFile))
                    {
                        return percolatorCacheFile;
                    }
                }
                return null;
            }
        }


        public Dictionary<string, string> SubmittedSearchOptions{get; internal set;}

        #region Fields

        private const int LOG_MESSAGE_CODE = 263068;

        private List<string> taskIds_;

        private List<string> compressedResultFiles_;
        private List<string> percolatorFiles_;
        private IProjectManager manager_;
        private int searchId_;
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region Private Methods

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        private List<string> decompressedFiles_;
        private List<Tuple<string, string>> quantitationCdbFiles_;        

        #endregion

        #region PurifierApi Methods

        /// <summary>
        /// Add dat file and multiple cdb files - one for each main result file
        /// </summary>
        /// <param name="resultFile">main result file</param>
        /// <param name="cacheFile">cached mdro results file </param>
        public void AddQuantitationCdbFiles(string resultFile, string cacheFile)
        {
            // Pairs are kept in insertion order; duplicates are not filtered.
            if (this.quantitationCdbFiles_ == null)
            {
                quantitationCdbFiles_ = new List<Tuple<string, string>>();
            }
            this.quantitationCdbFiles_.Add(new Tuple<string, string>(resultFile, cacheFile));
        }

        /// <summary>
        /// Get main result files saved by cslsearch.exe in its temp folder
        /// There could be more than one if automatic fraction grouping is used
        /// </summary>
        public List<string> GetQuantitationResultCdbFiles()
        {
            // Returns a new empty list instead of null when no pairs were added.
            return quantitationCdbFiles_ == null || quantitationCdbFiles_.Count == 0 ? new List<string>() : quantitationCdbFiles_.Select(t => t.Item1).ToList();
        }

        /// <summary>
        /// Get mdro cache files saved by cslsearch.exe in its temp folder
        /// There could be more than one if automatic fraction grouping is used
        /// </summary>
        public List<string> GetQuantitationResultCacheFiles()
        {
            return quantitationCdbFiles_ == null || quantitationCdbFiles_.Count == 0 ? new List<string>() : quantitationCdbFiles_.Select(t => t.Item2).ToList();
        }

        /// <summary>
        /// Get tasks for this search. Single ID if one search was performed, multiple IDs if automatic fraction grouping happened.
        /// </summary>
        public List<string> GetTaskIds()
        {
            // The caller gets the internal list itself, so changes to it also change TaskId.
            return this.taskIds_;
        }

        public List<string> GetPercolatorFiles()
        {
            // May be null when no percolator files were supplied.
            return this.percolatorFiles_;
        }
        #endregion
    }
    #endregion
}

/*
 * Holds the inputs for a Mascot search: the peak list file paths, search options as key/value
 * pairs, and the project manager that receives errors. WriteMGFHeaders prepends the search options
 * as KEY=VALUE lines to each MGF file. Each file is rewritten through a temporary file and then
 * moved over the original. Failures are recorded on the project manager and not thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;
using File = Alphaleonis.Win32.Filesystem.File;

using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;

using quasanix.purifier_api;

using quasanix.msparser;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Simple class to hold Mascot Search parameters.
    /// </summary>
    public class MascotSearchArguments
    {
        /// <summary>
        /// Backing field for ErrorHandler; stays null until the property is first read.
        /// </summary>
        private ErrorHandler errorHandler_;

        public List<string> PeakListFiles { get; private set; }
        public Dictionary<string, string> SearchOptions { get; private set; }
        public IProjectManager ProjectManager { get; private set; }
        /// <summary>
        /// Creates an ErrorHandlerImpl on the first read and returns that same instance on every
        /// later read.
        /// </summary>
        public ErrorHandler ErrorHandler
        {
            get
            {
                if (errorHandler_ == null)
                {
                    errorHandler_ = new ErrorHandlerImpl();
                }
                return errorHandler_;
            }
        }

        /// <summary>
        /// Wraps the single path in a new one-element list so that both constructors expose a list.
        /// </summary>
        public MascotSearchArguments(string peaklistsFile, Dictionary<string, string> options, IProjectManager manager)
        {
            SearchOptions = options;
            PeakListFiles = new List<string> { peaklistsFile };
            ProjectManager = manager;
        }
        /// <summary>
        /// The caller's list and dictionary are stored by reference, so later changes the caller
        /// makes to them are visible here.
        /// </summary>
        public MascotSearchArguments(List<string> peaklistFiles, Dictionary<string, string> options, IProjectManager manager)
        {
            SearchOptions = options;
            PeakListFiles = peaklistFiles;
            ProjectManager = manager;
        }
        /// <summary>
        /// Stores the "taskId" in the SearchOptions dictionary.
        /// </summary>
        public MascotSearchArguments(string taskid, IProjectManager manager)
        {
            // This constructor leaves PeakListFiles null.
            SearchOptions = new Dictionary<string, string>();
            SearchOptions.Add("taskId", taskid);
            this.ProjectManager = manager;
        }


        /// <summary>
        /// Writes the header into a temporary file and then appends the original MGF content to it.
        /// It then moves the temporary file over the original, so the original is replaced only
        /// after the full copy has succeeded.
        /// </summary>
        internal bool WriteMGFHeader(string mgfFilePath)
        {
            try
            {
                using (TemporaryFile tmpfile = new TemporaryFile(".tmp"))
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (string key in SearchOptions.Keys)
                    {
                        // The FILE option is never written into the header.
                        if (key == "FILE")
                        {
                            continue;
                        }
                        string value = SearchOptions[key];
                        if (key == "IT_MODS" || key == "MODS")
                        {
                            // Double quotes are stripped only from modification lists. For
                            // example, MODS="Oxidation (M)" is written as MODS=Oxidation (M).
                            value = value.Replace("\"", "");
                        }
                        // Lines appear in the order the dictionary enumerates its keys.
                        builder.AppendFormat("{0}={1}", key, value);
                        builder.AppendLine();
                    }
                    File.WriteAllText(tmpfile.FilePath, builder.ToString(), Encoding.UTF8);

                    // OpenWrite starts at offset 0, so the header bytes land at the start of the
                    // temporary file, followed by the copied MGF content.
                    using (Stream writeStream = File.OpenWrite(tmpfile.FilePath))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
                        writeStream.Write(bytes, 0, bytes.Length);

                        using (Stream input = File.OpenRead(mgfFilePath))
                        {
                            input.CopyTo(writeStream);
                        }
                    }
                    File.Move(tmpfile.FilePath, mgfFilePath, MoveOptions.ReplaceExisting);
                  
                    PurifierApiEnvironment.LoggingMonitor.LogMessage("--->" + mgfFilePath, ms_loggingmonitor.Source_e.SCRAM_SEARCH,
                        ms_loggingmonitor.Level_e.LOGLEVEL_NORMAL, 263068, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\MascotHttpClient.cs", 1542);
                  
                }
            }
            catch (System.Exception e)
            {
                // Any exception is converted and recorded on the project manager and then logged.
                // It is not rethrown.
                PurifierApiInternalException err = e.ToPurifierException();
                ProjectManager.addError(err.ErrorCode, err.Message);
                PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.SCRAM_SEARCH, false, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\MascotHttpClient.cs", 1548);
            }
            // The result comes from ProjectManager.IsValid, not from whether this call threw.
            return ProjectManager.IsValid;
        }

        internal bool WriteMGFHeaders(List<string> peaklistFiles)
        {
            bool allOk = true;
            foreach (string file in peaklistFiles)
            {
                // The non-short-circuiting &= still processes every file after a failure. An empty
                // list returns true.
                allOk &= WriteMGFHeader(file);
            }
            return allOk;
        }

    }

}

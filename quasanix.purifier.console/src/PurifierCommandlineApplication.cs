/*
 * Runs the batch command-line front end for a project (.rov) file. Main and run parse the options
 * and either launch the GUI executable, answer an info-only switch (help, version, report list,
 * features), or build a PurifierCommandlineApplication. The constructor sets up logging and finds
 * the distiller_data_1.xsd schema folder. It then either creates a merged multi-file project or
 * opens an existing one, and applies any server credentials given on the command line. doWork then
 * runs the requested steps in a fixed order, each one gated on no earlier error. Every failure
 * lands in lastErrorMessage_, which ErrorCode and ErrorMessage expose and which becomes the
 * process exit code.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Xsl;
using System.Xml;
using System.Text;

using Microsoft.Win32;

using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.denovo;

using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.Results;
using PurifierApiExtensionMethods;

using Alphaleonis.Win32.Filesystem;
using System.Linq;
using System.Security.Principal;
using System.Runtime.CompilerServices;

using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DoWorkEventHandler = quasanix.purifier_api.tasks.DoWorkEventHandler;
using RunWorkerCompletedEventHandler = quasanix.purifier_api.tasks.RunWorkerCompletedEventHandler;
using XmlExportResponse_e = quasanix.purifier_api.QuantitationData.XmlExportResponse_e;

namespace quasanix.purifier.console
{
	/// <summary>
	/// Holds the state for one batch run: the parsed options, the opened project manager, the
	/// optional file logger and the last recorded error. Setup and each step record failures in
	/// lastErrorMessage_ instead of throwing where they can, so callers check ErrorCode after
	/// construction and after doWork.
	/// </summary>
	public class PurifierCommandlineApplication : IDisposable
	{
        #region Member Variables

        /// <summary>
        /// Options parsed from the command line; read by every step to decide what runs and with
        /// which paths and credentials.
        /// </summary>
        PurifierCommandlineOptions cmd_;

        /// <summary>
        /// Stays -1 until a file logger is registered with the default monitor; Dispose passes it
        /// back to remove that handler.
        /// </summary>
        int iLoggerIndex_ = -1;
        /// <summary>
        /// Null means no error so far; Item1 is the error code and Item2 its message. Every step in
        /// doWork after the task step runs only while this is unset, so the first failure stops the
        /// later steps.
        /// </summary>
        Tuple<int, string> lastErrorMessage_;

		/// <summary>
		/// Created only when a log file option is given; released in Dispose on both the explicit
		/// and finalizer paths.
		/// </summary>
		FileLogger fileLogger_;

		/// <summary>
		/// Null until initialise opens or creates a project, and reset to null by closeProject and
		/// Dispose.
		/// </summary>
		IProjectManager purifierManager_;
		/// <summary>
		/// Set only when a project file is given: from the preferences option if present, else from
		/// the default settings' RstFileLocation.
		/// </summary>
		string preferencesFile_;
        /// <summary>
        /// Created on first use by shutdownTempfileCleaner; each entry is disposed in
        /// Dispose(true).
        /// </summary>
        List<TemporaryFile> tempFiles_;

        #endregion

        #region Properties

        /// <summary>
        /// Checked again on every read against the current Windows identity; gates the registry
        /// write in doSetMGFIonMobilityParam and is printed at the end of the help text.
        /// </summary>
        private static bool isElevated
        {
            get
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Exposes the logger created from the log file option; null when no log file was
        /// requested.
        /// </summary>
        public FileLogger FileLogger
        {
            get { return fileLogger_; }
        }

        /// <summary>
        /// Null while no project manager is open. run uses it to decide whether to close and
        /// dispose the application.
        /// </summary>
        public string CacheDirectory
        {
            get
            {
                return purifierManager_ != null ? purifierManager_.ProjectCachePath : null;
            }
        }

        /// <summary>
        /// Derived entirely from lastErrorMessage_: with no recorded error it reports NO_ERROR.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                if (lastErrorMessage_ != null)
                    return lastErrorMessage_.Item1;

                return (int)ErrorCodes_e.NO_ERROR;
            }
        }

        /// <summary>
        /// Returns null whenever ErrorCode is NO_ERROR, including when a tuple carrying the
        /// NO_ERROR code was stored.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (ErrorCode != (int)ErrorCodes_e.NO_ERROR)
                    return lastErrorMessage_.Item2;

                return null;
            }
        }
        #endregion

        /// <summary>
        /// All setup happens here. Problems that initialise detects are stored as the last error
        /// rather than thrown, so the caller must check ErrorCode before calling doWork.
        /// </summary>
        public PurifierCommandlineApplication(PurifierCommandlineOptions options)
        {
            cmd_ = options;
            initialise();
        }

        /// <summary>
        /// Runs only when Dispose was never called; with disposing false, only the file logger is
        /// released.
        /// </summary>
        ~PurifierCommandlineApplication()
        {
            Dispose(false);
        }

        /// <summary>
        /// The order matters. The invalid-options check returns before any logger or project work.
        /// The cache directory is set before it is logged. The schema folder is resolved before a
        /// project is opened or created, because that folder is passed to both.
        /// </summary>
        private void initialise()
        {
            // Set first, before the preference and settings reads below touch the API environment.
            PurifierApiEnvironment.IsSuppressConfigFileDownload = true;

            // The RST preferences may be invalid.
            // The api will default to using distiller_data_1.xsd, but, hereafter, the console application will use XmlSchemaDirectory to locate distiller_data_1.xsd
            {
                var prefs = PurifierApiEnvironment.RSTPreferences;
                // Invalid stored preferences are logged as critical but do not stop setup.
                if (prefs != null && !prefs.IsValid())
                {
                    PurifierApiEnvironment.LoggingMonitor.LogMessage(prefs.getLastErrorString(), ms_loggingmonitor.Source_e.purifier_api, ms_loggingmonitor.Level_e.critical, prefs.getLastError());
                }
            }

			// Returns with the option error recorded and written to the error file, leaving no
			// project manager. run then sees IsValid false and exits with the option error code.
			if (!cmd_.IsValid)
			{
				lastErrorMessage_ = new Tuple<int, string>(cmd_.ErrorCode, cmd_.ErrorMessage);
				writeLastErrorToFile();
                return;
			}

			// Applied before the cache directory is logged a few lines below, so the log shows the
			// override.
			if (cmd_.IsMSParserCacheFileDirectory)
				PurifierApiEnvironment.CacheDirectory = cmd_.MSParserCacheFileDirectory;

			// An existing log file is deleted so each run starts with an empty log. The new logger
			// is registered on the default monitor, and its index is kept for removal in Dispose.
			if (cmd_.IsLogFile)
			{
				if (File.Exists(cmd_.LogFile)) {
					File.Delete(cmd_.LogFile);
				}

				fileLogger_ = new FileLogger(cmd_.LogFile);
				iLoggerIndex_ = ms_loggingmonitor.getDefaultMonitor().addLogEventsHandler(FileLogger);
			}

			// The mask from LogLevel applies to every handler on the default monitor, including
			// the file logger just added.
			ms_loggingmonitor.getDefaultMonitor().setLogMask(cmd_.LogLevel);

			// The API hands its temporary files to shutdownTempfileCleaner, which keeps them until
			// this object is disposed.
			PurifierApiEnvironment.TemporaryFileForCleanupHelper = shutdownTempfileCleaner;

			ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, (int)ErrorCodes_e.CONSOLE_INITIALISE_SETTING, EnumerationExtensions.GetErrorString(ErrorCodes_e.CONSOLE_INITIALISE_SETTING,"Cache directory",PurifierApiEnvironment.CacheDirectory));

			// The schema is looked for in XmlSchemaDirectory, preferring its "schema" subfolder
			// when that exists. For example, with XmlSchemaDirectory at C:\X and C:\X\schema
			// present, C:\X\schema\distiller_data_1.xsd is tried first.
			string cacheXmlDir = PurifierApiEnvironment.XmlSchemaDirectory;
			if (Directory.Exists(Path.Combine(cacheXmlDir, "schema")))
			{
				cacheXmlDir = Path.Combine(cacheXmlDir, "schema");
			}

			string xsdFile = Path.Combine(cacheXmlDir, "distiller_data_1.xsd");
			ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, 0, xsdFile);
			// Falls back first to the CommonProgramFiles folder, then to CommonProgramFilesX86,
			// logging each candidate path. cacheXmlDir ends as the folder where the file was found
			// and is then passed to project creation or opening.
			if (!File.Exists(xsdFile))
			{
				// Try Program Files
				cacheXmlDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
				xsdFile = Path.Combine(cacheXmlDir, "distiller_data_1.xsd");
				ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, 0, xsdFile);
				if (!File.Exists(xsdFile))
				{
					cacheXmlDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
					xsdFile = Path.Combine(cacheXmlDir, "distiller_data_1.xsd");
					ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, 0, xsdFile);
					if (!File.Exists(xsdFile))
					{
						// All three locations lack the schema, so setup stops before any project
						// is opened. doWork then logs the error and run writes it to the error
						// file.
						lastErrorMessage_ = new Tuple<int, string>(
							(int)ErrorCodes_e.CONSOLE_XSDFILE_MISSING,
							"Unable to locate xml schema directory"
							);
						return;
					}
				}
			}

			ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.purifier_api_libraries, 0, "IsProjectFile=" + cmd_.IsProjectFile);
			// Additional settings and the preferences file are only prepared when a project file
			// option is present.
			if (cmd_.IsProjectFile)
			{
                PurifierApiEnvironment.AdditionalSettings = this.GetAdditionalSettings();

				if (cmd_.IsPreferencesFile)
				{
					preferencesFile_ = cmd_.PreferencesFile;
				}
				else
				{
					preferencesFile_ = PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.RstFileLocation);
				}
			}

			// The multi-file branch is taken only when the target project path is not an existing
			// directory; otherwise the open-project branch below runs.
			if (cmd_.IsCreateMultifile && !Directory.Exists(cmd_.ProjectFile))
			{
				// Every .rov file in the source directory becomes a project file definition. The
				// first one found is also passed separately to the new project definition,
				// together with the schema folder resolved above.
				string[] filenames = Directory.GetFiles(cmd_.MemoryEfficientMultifileSourceProjectsDirectory, "*.rov");
				var projects = new IProjectFileDefinition[filenames.Length];
				for (int i = 0; i < filenames.Length; i++)
				{
					projects[i] = IProjectManagerFactory.CreateProjectFileDefinition(filenames[i]);
				}

				var projectDefinition = IProjectManagerFactory.CreateNewProjectDefinition(cmd_.ProjectFile, cacheXmlDir, 
                    "", true, 1, filenames[0], projects);

				purifierManager_ = IProjectManagerFactory.CreateNewProjectManager(projectDefinition);

				// Creation can succeed with an invalid manager; the else branch below then takes
				// its error code and message.
				if (purifierManager_.IsValid)
				{
					// A username is stored in the password manager under the server address
					// without its CGI part, together with the password, and is also set on the
					// server itself.
					if (!string.IsNullOrWhiteSpace(cmd_.UserName) && purifierManager_.MascotServer != null)
					{
						PurifierPasswordManager.GetPasswordManager()
							.AddPassword(PasswordType_e.MASCOT_SECURITY,
										 purifierManager_.MascotServer.ServerWithoutCGI(),
										 cmd_.UserName, cmd_.Password);

						purifierManager_.MascotServer.Username = cmd_.UserName;
					}

					// The password is applied on its own, so a password with no username still
					// reaches the server.
					if (!string.IsNullOrWhiteSpace(cmd_.Password) && purifierManager_.MascotServer != null)
						purifierManager_.MascotServer.SetPassword(cmd_.Password);
                        
                    // HTTP authentication for the web server is registered separately; a blank web
                    // server password is stored as an empty string.
                    if (!cmd_.WebserverUsername.IsNullOrWhiteSpace() && purifierManager_.MascotServer != null)
                        {
                        quasanix.purifier_api.settings.PurifierPasswordManager.GetPasswordManager().AddPassword(quasanix.purifier_api.settings.PasswordType_e.HTTP_AUTHENTICATION,purifierManager_.MascotServer.ServerWithoutCGI(),cmd_.WebserverUsername,!cmd_.WebserverPassword.IsNullOrWhiteSpace() ? cmd_.WebserverPassword : string.Empty);
                        }
                        
					// A session id from the command line is handed to the server connection.
					if (!cmd_.SessionId.IsNullOrWhiteSpace())
					{
						purifierManager_.MascotServer.Connection.SetSessionID(cmd_.SessionId);
					}

                    // Begin check for same search parameters
                    //
                    using (SilentProgressWrapper wrapper = new SilentProgressWrapper(1, TaskNames.TASK_MERGE_MASCOT_RESULTS))
                    {
                        List<Search> searches = new List<Search>();
                        Dictionary<string, string> commonSearchParameters = null;

                        // Project indices here are 1-based, running from 1 to GetNumberOfProjects
                        // inclusive.
                        for (int i = 1; i <= purifierManager_.GetNumberOfProjects(); i++)
                        {
                            var project = purifierManager_.GetProject(i);
                            if (project.HasSubSearches)
                            {
                                if (commonSearchParameters == null)
                                {
                                    // Both 0 and -1 from getLoadedSearchIndex fall back to
                                    // sub-search 1.
                                    int subsearchIndex = project.ProjectSettings.getLoadedSearchIndex();
                                    if (subsearchIndex == 0)
                                        subsearchIndex = 1;

                                    if (subsearchIndex == -1)
                                        subsearchIndex = 1;

                                    var search = project.GetSubSearch(subsearchIndex);

                                    commonSearchParameters = search.GetSearchParameters();
                                    searches.Add(search);
                                }
                                else
                                {
                                    Search matchingSearch;
                                    if (project.TryFindMatchingSearch(commonSearchParameters, out matchingSearch, wrapper))
                                    {
                                        searches.Add(matchingSearch);
                                    }
                                    else
                                    {
                                        commonSearchParameters = null;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                commonSearchParameters = null;
                                break;
                            }
                        }

                        // AddNewMergedSearch is only called when every project contributed a
                        // search. For example, with three projects where the second has no match,
                        // searches holds 1 entry, the count test fails and nothing is merged.
                        if (searches.Count == purifierManager_.GetNumberOfProjects() &&
                            purifierManager_.Multiproject.AddNewMergedSearch(searches, commonSearchParameters, wrapper, out Search mergedSearch, 1, false))
                        {
                            // The merged search becomes the loaded search only when it reports
                            // itself as not yet loaded.
                            if (!mergedSearch.Loaded)
                                purifierManager_.LoadedSearch = mergedSearch;
                        }
                    }
                    // End check for same search parameters


					purifierManager_.SaveAs(cmd_.ProjectFile);
				}
				else
				{
					// The manager was created but reported itself invalid, so its own error
					// becomes the run's error and no project is saved.
					lastErrorMessage_ = new Tuple<int, string>(purifierManager_.getLastError(), purifierManager_.getLastErrorString());
				}
			}
			else
			{
				if (cmd_.IsProjectFile)
				{
					// Opens the existing project using the schema folder resolved above.
					purifierManager_ = IProjectManagerFactory.OpenProjectFile(cmd_.ProjectFile, cacheXmlDir, true);
					// The preferences file is applied only when it names an existing file, and
					// only to projects that lack the Rover stream at index 0.
					if (!string.IsNullOrWhiteSpace(preferencesFile_))
					{
						if (File.Exists(preferencesFile_))
						{
							// For an independent multi-file project, each project without the
							// stream gets the preferences. The shared distiller data gets them
							// only when it has no search servers configured.
							if (purifierManager_.IsIndependentMultifile)
							{
								foreach (IProject project in purifierManager_.Projects)
								{
									// The cast to the concrete Project gives access to MdroProject
									// for the stream check.
									var p = (Project)project;
									if (!p.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0))
									{
										p.ProjectSettings.UpdatePreferencesSection(preferencesFile_);
									}
								}

								if (purifierManager_.DistillerData.MascotServers.Count() == 0)
								{
									purifierManager_.DistillerData.UpdatePreferencesSection(preferencesFile_);
								}
							}
							else if (!purifierManager_.Projects[0].MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0))
							{
								purifierManager_.DistillerData.UpdatePreferencesSection(preferencesFile_);
							}
						}
					}

					// Same credential handling as the multi-file branch: the username is set on
					// the server and stored in the password manager with the password.
					if (!string.IsNullOrWhiteSpace(cmd_.UserName) && purifierManager_.MascotServer != null)
					{
						purifierManager_.MascotServer.Username = cmd_.UserName;

						PurifierPasswordManager.GetPasswordManager()
							.AddPassword(PasswordType_e.MASCOT_SECURITY,
										 purifierManager_.MascotServer.ServerWithoutCGI(),
										 cmd_.UserName, cmd_.Password);
					}

					if (!string.IsNullOrWhiteSpace(cmd_.Password) && purifierManager_.MascotServer != null)
						purifierManager_.MascotServer.SetPassword(cmd_.Password);
                        
                    if (!cmd_.WebserverUsername.IsNullOrWhiteSpace() && purifierManager_.MascotServer != null)
                        {
                        quasanix.purifier_api.settings.PurifierPasswordManager.GetPasswordManager().AddPassword(quasanix.purifier_api.settings.PasswordType_e.HTTP_AUTHENTICATION,purifierManager_.MascotServer.ServerWithoutCGI(),cmd_.WebserverUsername,!cmd_.WebserverPassword.IsNullOrWhiteSpace() ? cmd_.WebserverPassword : string.Empty);
                        quasanix.purifier_api.settings.PurifierPasswordManager.GetPasswordManager().GetPassword(quasanix.purifier_api.settings.PasswordType_e.HTTP_AUTHENTICATION,purifierManager_.MascotServer.ServerWithoutCGI(),"",true); // Apply to COM password manager
                        }
                        
					if (!cmd_.SessionId.IsNullOrWhiteSpace())
					{
						purifierManager_.MascotServer.Connection.SetSessionID(cmd_.SessionId);
					}

					// A project without a server has no login to refresh.
					if (purifierManager_.MascotServer != null && purifierManager_.MascotServer.LastKnownStatus != MascotServer.ServerStatus_e.msStatusReady)
					{
						// Connection errors and the cached server status are cleared before
						// LoginToServer, so the new login attempt does not start from an earlier
						// failure state.
						if (purifierManager_.MascotServer != null && purifierManager_.MascotServer.Connection != null)
						{
							purifierManager_.MascotServer.Connection.ClearErrors();
						}

						purifierManager_.MascotServer.ClearServerStatus();
						purifierManager_.MascotServer.LoginToServer();
					}
				}
			}
        }

        // Release the purifier manager's reference to mdro .rov file
        public void closeProject()
        {
            // A second call finds the field null and does nothing, and a later Dispose skips the
            // manager for the same reason.
            if (purifierManager_ != null)
            {
                purifierManager_.Dispose();
                purifierManager_ = null;
            }
        }

		/// <summary>
		/// Runs the requested steps in a fixed order: load or download the task's search, registry
		/// setting, quantitation, de novo, de novo CSV export, then either XML export or report.
		/// Any exception becomes a PURIFIERMANAGER_GENERAL_FAILURE built from the exception's
		/// message, type and HResult, and it is logged with the stack trace when the environment
		/// asks for it.
		/// </summary>
		private void doWork()
		{
            try
            {
                // A setup error from the constructor stops everything here; it is only logged, and
                // run writes it to the error file afterwards.
                if (ErrorCode != (int)ErrorCodes_e.NO_ERROR)
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api_libraries, ErrorCode, "invalid: " + ErrorMessage);
                    return;
                }

                if (cmd_.IsShowFeatures)
                {
                    Console.WriteLine(PurifierApiEnvironment.LicensedFeatures);
                }

                // The command-line username and password are reapplied to the current server
                // before any task lookup or download.
                if (!string.IsNullOrWhiteSpace(cmd_.UserName) && purifierManager_.MascotServer != null)
                {
                    purifierManager_.MascotServer.Username = cmd_.UserName;
                }

                if (!string.IsNullOrWhiteSpace(cmd_.Password) && purifierManager_.MascotServer != null)
                {
                    purifierManager_.MascotServer.SetPassword(cmd_.Password);
                }

                // A positive task id selects a search. First the already loaded search is tried
                // when its task id matches and its result file is downloaded. Next a search with
                // that id already in the project is tried. Last, the result is downloaded from its
                // server.
                if (cmd_.TaskId > 0)
                {
                    bool searchLoaded = false;

                    if (purifierManager_.LoadedSearch != null && purifierManager_.LoadedSearch.TaskId.EqualsIgnoreCase(cmd_.TaskId.ToString()) && purifierManager_.LoadedSearch.IsResultFileDownloaded)
                    {
                        if (!purifierManager_.LoadedSearch.Loaded)
                        {
                            purifierManager_.LoadedSearch.Load();
                        }

                        if (purifierManager_.LoadedSearch.Loaded)
                            searchLoaded = true;

                        // After loading the matching search, the project is saved only when the
                        // distiller data is an RST file.
                        if (searchLoaded && purifierManager_.DistillerData.IsRSTFile)
                            purifierManager_.SaveAs(cmd_.ProjectFile);
                    }

                    if (!searchLoaded)
                    {
                        // Looks the task up among the project's searches; it is loaded only when
                        // its result file is already downloaded.
                        var search = purifierManager_.GetSearch(cmd_.TaskId.ToString());
                        if (search != null && search.IsResultFileDownloaded)
                        {
                            search.Load();
                        }

                        if (search != null && search.Loaded)
                        {
                            purifierManager_.LoadedSearch = search;

                            if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api))
                            {
                                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api, 0, string.Format("Search task id {0} is already present in the project file", cmd_.TaskId));
                            }

                            purifierManager_.SaveAs(cmd_.ProjectFile);
                        }
                        else
                        {
                            // Download path: earlier errors on the search and manager are cleared
                            // first. The task's server address is taken from the first project's
                            // search status list.
                            if (search != null)
                                search.clearAllErrors();
                            purifierManager_.clearAllErrors();

                            var taskWebServer = purifierManager_.Projects[0].PurifierSearchStatusList.getSearch(cmd_.TaskId.ToString()).getServer();

                            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api, 0, purifierManager_.DistillerData.MascotServers.ToString());

                            // A configured server with that address is reused. Otherwise a new one
                            // is built whose URL is the task's server, with fixed protocol, proxy
                            // and timeout values.
                            var existingServer = purifierManager_.DistillerData.MascotServers.GetMascotServer(taskWebServer);
                            if (existingServer == null)
                            {
                                if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api))
                                {
                                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, 0, string.Format("Mascot server {0} not found, adding new Mascot Server", taskWebServer));
                                }

                                existingServer = new MascotServer();

                                existingServer.Protocol = 2;
                                existingServer.Proxy = 1;
                                existingServer.Timeout = 60;
                                existingServer.Server = "";
                                existingServer.URL = taskWebServer;
                            }

                            // Command-line credentials override the server's stored ones only when
                            // non-blank; otherwise the existing username and password are kept.
                            existingServer.Username = cmd_.UserName.IsNullOrWhiteSpace() ? existingServer.Username : cmd_.UserName;
                            existingServer.SetPassword(cmd_.Password.IsNullOrWhiteSpace() ? existingServer.GetPassword() : cmd_.Password);

                            if (!cmd_.WebserverUsername.IsNullOrWhiteSpace())
                            {
                                PurifierPasswordManager.GetPasswordManager().AddPassword(PasswordType_e.HTTP_AUTHENTICATION,existingServer.ServerWithoutCGI(),cmd_.WebserverUsername,!cmd_.WebserverPassword.IsNullOrWhiteSpace() ? cmd_.WebserverPassword : string.Empty);
                            }

                            // Made the default server before the search client below is built from
                            // purifierManager_.MascotServer.
                            purifierManager_.DistillerData.MascotServers.SetDefaultServer(existingServer);

                            MascotSearchClient msclient = new MascotSearchClient(purifierManager_.MascotServer);
                            // The task id and the project manager travel to
                            // DoWork_DownloadExistingResult in this dictionary as the worker's
                            // argument.
                            var senderArgs = new Dictionary<string, object>();
                            senderArgs["taskId"] = cmd_.TaskId.ToString();
                            senderArgs["projectmanager"] = purifierManager_;
                            Worker mascotSearchTask = new Worker(true, false);
                            mascotSearchTask.DoWork += new DoWorkEventHandler(msclient.DoWork_DownloadExistingResult);
                            WorkerJob searchLookupJob = new WorkerJob(mascotSearchTask, senderArgs, 1, TaskNames.TASK_SUBMITMASCOTSEARCH, WorkerJob.ThreadSettings.QUEUE_MTA_THREAD);
                            WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchLookupJob);

                            // Blocks this thread, polling once a second with no timeout, until the
                            // queued download finishes.
                            while (!mascotSearchTask.IsCompleted) { Thread.Sleep(1000); }

                            // A download failure is logged as critical and recorded, and doWork
                            // returns without running any later step.
                            if (mascotSearchTask.Error != (int)ErrorCodes_e.NO_ERROR)
                            {
                                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api, mascotSearchTask.Error, mascotSearchTask.ErrorMessage);
                                lastErrorMessage_ = new Tuple<int, string>(mascotSearchTask.Error, mascotSearchTask.ErrorMessage);
                                return;
                            }

                            // When the search was absent before the download, it is looked up
                            // again by task id, loaded if needed, made the loaded search and
                            // saved.
                            if (search == null)
                                search = purifierManager_.GetSearch(cmd_.TaskId.ToString());

                            if (!search.Loaded)
                            {
                                search.Load();
                            }

                            purifierManager_.LoadedSearch = search;
                            purifierManager_.SaveAs(cmd_.ProjectFile);
                        }
                    }
                }

                // Each later step runs only while no error has been recorded, so a failure in one
                // step skips all the steps after it.
                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsSetDaemonMGFIonMobilityParam)
                    doSetMGFIonMobilityParam();

                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsQuantitate)
                    doQuantitation();

                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsDenovo)
                    doDenovo();

                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsDenovoOut)
                {
                    // The de novo results are written as CSV; a false return takes the manager's
                    // error and ends doWork.
                    if (!purifierManager_.ExportDeNovoCSV(cmd_.DenovoExportFile, 0))
                    {
                        lastErrorMessage_ = new Tuple<int, string>(purifierManager_.getLastError(), purifierManager_.getLastErrorString());
                        return;
                    }
                }

                // An export filename without a report name writes the quantitation XML directly;
                // with a report name, doRunReport runs the report instead.
                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsQuantitationExportFilename && !cmd_.IsQuantitationReport)
                    doExportReport();

                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.IsQuantitationExportFilename && cmd_.IsQuantitationReport)
                    doRunReport();

                if (ErrorCode == (int)ErrorCodes_e.NO_ERROR && cmd_.HasUndocumentedFeatureRequests)
                    doUndocumentedFeatures();

                // Logged at the end even when a step recorded an error; the recorded error still
                // decides the exit code.
                ms_loggingmonitor.getDefaultMonitor().LogMessage("Done!", ms_loggingmonitor.Source_e.purifier_api, ms_loggingmonitor.Level_e.information, (int)ErrorCodes_e.INITIALISATION_SUCCEEDED);
            }
            catch (Exception e)
            {
                // The error text is built from the exception's message, its type name and its
                // HResult.
                lastErrorMessage_ = new Tuple<int, string>(
                    (int)ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE, 
                    EnumerationExtensions.GetErrorString(ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE, e.Message, e.GetType().ToString(), e.HResult)
                );
                PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.purifier_api_libraries, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
		}

        private void doUndocumentedFeatures()
        {
        }

		/// <summary>
		/// Writes the MGFIonMobilityParam DWORD value under a chain of HKEY_LOCAL_MACHINE\Software
		/// subkeys ending in MascotDaemonEngine.exe. Any missing subkeys are created on the way.
		/// This needs an elevated process; otherwise a general failure is recorded.
		/// </summary>
		private void doSetMGFIonMobilityParam()
		{
            try
            {
                if (isElevated)
                {
                    // Software is opened writable so that CreateSubKey can open or create each
                    // subkey beneath it; every key is closed when the using block ends.
                    using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software", true))
                    using (RegistryKey msKey = softwareKey.CreateSubKey("QuasaNix"))
                    using (RegistryKey mdroKey = msKey.CreateSubKey("MDRO"))
                    using (RegistryKey clientsKey = mdroKey.CreateSubKey("Clients"))
                    using (RegistryKey mdroEngineKey = clientsKey.CreateSubKey("MascotDaemonEngine.exe"))
                    {
                        // The nullable option value is converted with ToOneOrZero and stored as a
                        // DWord; the same converted value is then logged.
                        mdroEngineKey.SetValue("MGFIonMobilityParam", cmd_.DaemonMGFIonMobilityParam.Value.ToOneOrZero(), RegistryValueKind.DWord);

                        PurifierApiEnvironment.LoggingMonitor.LogMessage("Set MGFIonMobilityParam to " + cmd_.DaemonMGFIonMobilityParam.Value.ToOneOrZero(),
                            quasanix.msparser.ms_loggingmonitor.Source_e.purifier_api_libraries,
                            quasanix.msparser.ms_loggingmonitor.Level_e.information,
                            (int)ErrorCodes_e.INITIALISATION_SUCCEEDED);
                    }
                }
                else
                {
                    // Without elevation nothing is written, and the recorded error stops the later
                    // steps in doWork.
                    PurifierApiEnvironment.LoggingMonitor.LogMessage("Unable to set MGFIonMobilityParam.  Reason: Not running from an elevated command prompt.",
                        quasanix.msparser.ms_loggingmonitor.Source_e.purifier_api_libraries,
                        quasanix.msparser.ms_loggingmonitor.Level_e.critical,
                        (int)ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE
                    );
                    lastErrorMessage_ = new Tuple<int, string>(
                        (int)ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE,
                        "Unable to set MGFIonMobilityParam.  Reason: Not running from an elevated command prompt."
                    );
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as registry access failures are mapped through
                // ToPurifierException to get an error code and message.
                var purifierException = ex.ToPurifierException();
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.purifier_api_libraries, false);
                lastErrorMessage_ = new Tuple<int, string>((int)purifierException.ErrorCode, purifierException.Message);
            }
		}

		/// <summary>
		/// Runs de novo on every project, which needs the search toolbox licence. Each project's
		/// peak lists are processed either all at once or through a queue built from a scan range
		/// or from the unassigned queries. The run stops at the first project whose de novo manager
		/// reports an error, and the project is saved only if no error was recorded.
		/// </summary>
		private void doDenovo()
        {
            if (!PurifierApiEnvironment.IsSearchToolbox)
            {
                lastErrorMessage_ = new Tuple<int, string>(
                    (int)ErrorCodes_e.DENOVO_TOOLBOX_ONLY,
                    EnumerationExtensions.GetErrorString(ErrorCodes_e.DENOVO_TOOLBOX_ONLY));
                return;
            }

            foreach (var project in purifierManager_.Projects)
            {
                // The first source of each project is marked loaded before its peak lists are
                // loaded.
                if (project.Sources.First().IsLoaded == false)
                {
                    project.Sources.First().IsLoaded = true;
                }

                if (project.PeakLists != null)
                {
                    project.PeakLists.LoadPeaklists();
                    QueueWrapper<Tuple<int, int>> peaklistQueue = null;
                    // A queue is only built for Range and Unassigned; for All it stays null and
                    // the asynchronous all-peak-lists path is used instead.
                    if (cmd_.DenovoRange != PurifierCommandlineOptions.DenovoRange_e.All)
                    {
                        peaklistQueue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
                    }

                    if (cmd_.DenovoRange == PurifierCommandlineOptions.DenovoRange_e.Unassigned)
                    {
                        // For Unassigned, the loaded search is loaded and its unassigned list read
                        // only when it is not loaded yet. QueueProjectUnassignedList then fills
                        // the queue for this project.
                        if (!purifierManager_.LoadedSearch.Loaded)
                        {
                            purifierManager_.LoadedSearch.Load(false);
                            purifierManager_.LoadedSearch.LoadUnassigned();
                        }

                        if (!purifierManager_.LoadedSearch.QueueProjectUnassignedList(project, ref peaklistQueue))
                        {
                            lastErrorMessage_ = new Tuple<int, string>(
                                (int)ErrorCodes_e.ERROR_DENOVO_UNASSIGNEDRANGE_FAILURE,
                                EnumerationExtensions.GetErrorString(ErrorCodes_e.ERROR_DENOVO_UNASSIGNEDRANGE_FAILURE, "project"));
                        }					
                    }
                    else if (cmd_.DenovoRange == PurifierCommandlineOptions.DenovoRange_e.Range)
                    {
                        // The scan bounds are reordered, so start 500 and end 200 become start 200
                        // and end 500.
                        int start = Math.Min(cmd_.DenovoStartScan, cmd_.DenovoEndScan);
                        int end = Math.Max(cmd_.DenovoStartScan, cmd_.DenovoEndScan);

                        foreach (var peaklist in project.PeakLists.GetScanRangePeakLists(start, end))
                        {
                            // Precursor indices are 1-based. A peak list with Index 7 and
                            // PrecursorCount 2 queues (7,1) and (7,2).
                            for (int precursorIndex = 1; precursorIndex <= peaklist.PrecursorCount; ++precursorIndex)
                            {
                                peaklistQueue.Enqueue(new Tuple<int, int>(peaklist.Index, precursorIndex));
                            }
                        }
                    }

                    // Adapter handed to both de novo paths. It asks the owning project's peak
                    // lists to prepare one precursor of one peak list for the engines.
                    EnqueDenovoQueriesHandler getPeaklist =
                        (Project owner, int index, int precursorIndex, ref QueueWrapper<KeepAliveWrapper<DenovoQuery>> queue, DenovoEngine[] engines) =>
                            owner.PeakLists.PreparePeakListForDenovo(index, precursorIndex, queue, engines);

                    // Shared between the task below and the polling loop, which waits for it to
                    // become true.
                    LockableValue<bool> finished = new LockableValue<bool>(false);

                    var doDeNovoProjectTask = new Task(
                        () =>
                        {
                            if (cmd_.DenovoRange == PurifierCommandlineOptions.DenovoRange_e.All)
                            {
                                // For All, the task only starts the asynchronous run. The
                                // completion callback sets finished and ignores the success flag.
                                PeakListsDeNovoFinished deNovoFinished =
                                    (PeakLists peaklists, bool? success) =>
                                    {
                                        finished.Value = true;
                                    };

                                project.DenovoManager.DeNovoAllPeakListsAsync(getPeaklist, deNovoFinished, null, null, project);
                            }
                            else
                            {
                                // The queue path runs synchronously inside the task, and finished
                                // is set once it returns; the success value is not inspected.
                                bool? success = null;
                                project.DeNovoPeakListsQueue(peaklistQueue, getPeaklist, null, out success);
                                finished.Value = true;
                            }
                        });

                    doDeNovoProjectTask.Start();

                    // Polls every 100 ms with no timeout, until the task signals completion or
                    // fails; a failure goes on to the general catch.
                    while (!finished.Value && !doDeNovoProjectTask.IsFaulted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // The inner exception is rethrown so doWork's catch reports the original
                    // exception type and message rather than the AggregateException.
                    if (doDeNovoProjectTask.IsFaulted)
                        throw doDeNovoProjectTask.Exception.InnerException;

                    // The first project whose de novo manager reports an error stops the loop, so
                    // any later projects are not processed.
                    if (project.DenovoManager.getLastError() != (int)ErrorCodes_e.NO_ERROR)
                    {
                        lastErrorMessage_ = new Tuple<int, string>(
                            project.DenovoManager.getLastError(),
                            project.DenovoManager.getLastErrorString());
                        break;
                    }
                }
            }

            // Saved only when no error was recorded for any project, including an error from
            // queueing unassigned queries.
            if (ErrorCode == (int)ErrorCodes_e.NO_ERROR)
                purifierManager_.SaveAs(cmd_.ProjectFile);
        }

        /// <summary>
        /// Runs a report script against the loaded search; with no loaded search it does nothing
        /// and records no error. A valid script is run through a temporary options file. A script
        /// that loads but is invalid records its own error, and a name that loads no script is
        /// tried as an XSLT stylesheet.
        /// </summary>
        private void doRunReport()
        {
            Search activeSearch = purifierManager_.LoadedSearch;
            if (activeSearch != null)
            {
                ReportScript report = ReportScript.LoadReportDetails(cmd_.QuantitationReport);
                if (report != null && report.isValid())
                {
                    if (!activeSearch.Loaded)
                    {
                        activeSearch.Load();
                    }

                    if (activeSearch.QuantitationMethod != null)
                    {
                        // For precursor, average and replicate reports, MS1 quantitation results
                        // are loaded if the method is MS1 and they are not loaded yet.
                        if (report.IsPrecursor || report.IsAverage || report.IsReplicate)
                        {
                            if (!activeSearch.QuantitationResults.Loaded && activeSearch.QuantitationMethod.IsMS1QuantMethod())
                                activeSearch.QuantitationResults.LoadMS1QuantResults();
                        }
                    }

                    // Action options from the command line take precedence; otherwise the report
                    // supplies them through GetActionOptions.
                    uint actionOptions =
                        cmd_.QuantitationReportActionOptions.HasValue ? (uint)cmd_.QuantitationReportActionOptions : report.GetActionOptions(9u);

                    // The requested feature tokens are grouped by parameter. A token that names a
                    // report parameter starts a group, and the tokens after it, up to the next
                    // parameter name, become its values. For example, with p1 and p2 as
                    // parameters, [p1, a, b, p2, c] sets p1 to [a, b] and p2 to [c]. A parameter
                    // followed directly by another parameter gets nothing set.
                    if (cmd_.HasUndocumentedFeatureRequests)
                    {
                        List<string> parameters = cmd_.RequestedUndocumentedFeatures;
                        for (int parameterIndex = 0; parameterIndex < parameters.Count; ++parameterIndex)
                        {
                            if (report.IsParameterPresent(parameters[parameterIndex]))
                            {
                                List<string> values = new List<string>();
                                for (int valueIndex = parameterIndex + 1; valueIndex < parameters.Count; ++valueIndex)
                                {
                                    if (report.IsParameterPresent(parameters[valueIndex]))
                                        break;

                                    values.Add(parameters[valueIndex]);
                                }

                                if (values.Count > 0)
                                    report.SetParameterValue(parameters[parameterIndex], values.ToArray());
                            }
                        }
                    }

                    // The report options are written to a temporary .tmp file that the report
                    // reads. A nonzero return from RunReport records the report's own error.
                    using (TemporaryFile tempFile = new TemporaryFile(".tmp"))
                    {
                        ReportingMethods.CreateReportOptions(purifierManager_, activeSearch, report, cmd_.QuantitationExportFilename, tempFile.FilePath);
                        int errorCode = report.RunReport(tempFile.FilePath);
                        if (errorCode != 0)
                            lastErrorMessage_ = new Tuple<int, string>(report.getLastError(), report.getLastErrorString());
                    }
                }
                else
                {
                    if (report != null)
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api, report.getLastError(), report.getLastErrorString());
                        lastErrorMessage_ = new Tuple<int, string>(report.getLastError(), report.getLastErrorString());
                    }
                    else
                    {
                        // runXSLT returns false only when the file is missing or has no stylesheet
                        // marker; that case becomes the missing-script error naming the report.
                        if (!runXSLT())
                        {
                            ms_loggingmonitor.getDefaultMonitor().LogMessage("Failed to find " + cmd_.QuantitationReport, ms_loggingmonitor.Source_e.purifier_api, ms_loggingmonitor.Level_e.information, (int)ErrorCodes_e.INITIALISATION_SUCCEEDED);
                            lastErrorMessage_ = ErrorCodes_e.QUAN_REPORT_XLW_SCRIPT_MISSING.ToErrorTuple(cmd_.QuantitationReport);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the report file line by line for three text markers, then transforms the search's
        /// quantitation XML when it finds a stylesheet. The return value only says whether the file
        /// was treated as XSLT. Failures inside are recorded in lastErrorMessage_, so a true result
        /// can still carry an error.
        /// </summary>
        private bool runXSLT()
        {
            bool isXsltFile = false;
            bool completeXml = false;
            string stringProtocol = string.Empty;

            if (File.Exists(cmd_.QuantitationReport))
            {
                using (var fileStream = File.OpenRead(cmd_.QuantitationReport))
                using (var streamReader = new StreamReader(fileStream, true))
                {
                    string fileLine;

                    while ((fileLine = streamReader.ReadLine()) != null)
                    {
                        // ":stylesheet" matches a prefixed stylesheet element on any line. The
                        // "xml: complete" comment selects the complete XML export. The last line
                        // containing "supported protocols:" is kept, lowercased.
                        if (fileLine.Contains(":stylesheet"))
                        {
                            isXsltFile = true;
                        }

                        if (fileLine.Contains("<!-- xml: complete -->"))
                        {
                            completeXml = true;
                        }

                        if (fileLine.ToLower().Contains("supported protocols:"))
                        {
                            stringProtocol = fileLine.ToLower();
                        }

                    }
                }

                if (isXsltFile)
                {
                    using (TemporaryFile tempFile = new TemporaryFile(".xml"))
                    {
                        Search search = purifierManager_.LoadedSearch;
                        if (!search.Loaded)
                        {
                            search.Load();
                        }

                        // A search that still fails to load records a general failure with the
                        // search's own error text and code.
                        if (!search.Loaded)
                        {
                            lastErrorMessage_ = ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE.ToErrorTuple("Unable to load search", search.getLastErrorString(), search.getLastError());
                        }
                        else if (search.QuantitationResults == null)
                        {
                            lastErrorMessage_ = ErrorCodes_e.QUAN_NORESULTS.ToErrorTuple(search.Title);
                        }
                        else
                        {
                            // The protocol check is a substring test of the quantitation
                            // protocol's type, lowercased, against the whole protocol line. For
                            // example, the line "supported protocols: silac, 15n" accepts type
                            // "SILAC". A mismatch records the error and returns true, so
                            // doRunReport does not also report a missing script.
                            if (!stringProtocol.IsNullOrWhiteSpace())                        
                            {
                                if (!stringProtocol.Contains(purifierManager_.LoadedSearch.QuantitationResults.GetQuantitationMethod().getProtocol().getType().ToLower()))
                                {
                                lastErrorMessage_ = ErrorCodes_e.UNSUPPORTED_QUANTITATION_PROTOCOL.ToErrorTuple(search.QuantitationResults.GetQuantitationMethod().getProtocol().getType());
                                return true;
                                }
                            }
                            // The quantitation results are exported to a temporary XML file first;
                            // completeXml comes from the marker found above.
                            XmlExportResponse_e response = search.QuantitationResults.SaveXmlReport(tempFile.FilePath, completeXml, true);
                            if (response == XmlExportResponse_e.OK)
                            {
                                try
                                {
                                    // Script blocks and the document() function are enabled, and
                                    // XmlUrlResolver resolves included and imported files. The
                                    // transform writes straight to the export filename.
                                    XsltSettings settings = new XsltSettings();

                                    settings.EnableScript = true;
                                    settings.EnableDocumentFunction = true;

                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(cmd_.QuantitationReport, settings, new XmlUrlResolver());
                                    transform.Transform(tempFile.FilePath, cmd_.QuantitationExportFilename);
                                }
                                catch (Exception ex)
                                {
                                    // Only the error code from the converted exception is kept;
                                    // the message comes from ToErrorTuple.
                                    lastErrorMessage_ = ex.ToPurifierException().ErrorCode.ToErrorTuple();
                                }

                            }
                            else
                            {
                                // Any non-OK export response is recorded with the response name as
                                // its detail.
                                lastErrorMessage_ = ErrorCodes_e.ERROR_RESULTFILE_EXPORT.ToErrorTuple(response.ToString());
                            }
                        }
                    }
                }
            }

            return isXsltFile;
        }

        /// <summary>
        /// Exports quantitation results as XML, always in the complete form. The search comes from
        /// the task id when one is given, otherwise from the loaded search. Each failed export
        /// response is mapped to its own error code.
        /// </summary>
        private void doExportReport()
        {
            Search activeSearch = cmd_.TaskId > 0 ? purifierManager_.GetSearch(cmd_.TaskId.ToString()) : purifierManager_.LoadedSearch;
            if (activeSearch != null)
            {
                if (activeSearch.QuantitationMethod != null)
                {
                    // The search is loaded on demand, and a search that still is not loaded
                    // records a general failure with its own error text.
                    if (!activeSearch.Loaded)
                    {
                        activeSearch.Load();
                    }

                    if (!activeSearch.Loaded)
                    {
                        lastErrorMessage_ = ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE.ToErrorTuple("Unable to load search", activeSearch.getLastErrorString(), activeSearch.getLastError());
                    }
                    else if (activeSearch.QuantitationResults != null)
                    {
                        XmlExportResponse_e response =
                            activeSearch.QuantitationResults.SaveXmlReport(cmd_.QuantitationExportFilename,
                            true,//ALWAYS
                            true);

                        if (response != XmlExportResponse_e.OK)
                        {
                            // FAILED_NO_QUANTITATION_DATA maps to QUAN_NORESULTS and
                            // FAILED_NOT_MS1_QUANTITATION_DATA maps to
                            // QUAN_XML_TYPE_NOT_SUPPORTED. FAILED_ERROR passes on the search's own
                            // error.
                            if (response == XmlExportResponse_e.FAILED_NO_QUANTITATION_DATA)
                            {
                                lastErrorMessage_ = ErrorCodes_e.QUAN_NORESULTS.ToErrorTuple();
                            }
                            else if (response == XmlExportResponse_e.FAILED_NOT_MS1_QUANTITATION_DATA)
                            {
                                lastErrorMessage_ = ErrorCodes_e.QUAN_XML_TYPE_NOT_SUPPORTED.ToErrorTuple();
                            }
                            else if (response == XmlExportResponse_e.FAILED_ERROR)
                            {
                                //_msp error code and string used
                                lastErrorMessage_ = new Tuple<int, string>(activeSearch.getLastError(), activeSearch.getLastErrorString());
                            }
                        }
                    }
                    else
                    {
                        // The search loaded but has no quantitation results object, so a general
                        // failure is recorded.
                        lastErrorMessage_ = ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE.ToErrorTuple("Unable to load quantitation results", activeSearch.getLastErrorString(), activeSearch.getLastError());
                    }
                }
                else if (activeSearch.QuantitationMethod == null)
                {
                    // A search with no quantitation method has nothing to export.
                    lastErrorMessage_ = ErrorCodes_e.QUAN_NORESULTS.ToErrorTuple();
                }
                else if (!activeSearch.QuantitationMethod.IsMS1QuantMethod())
                {
                    lastErrorMessage_ = ErrorCodes_e.QUAN_XML_TYPE_NOT_SUPPORTED.ToErrorTuple();
                }
            }
            else
            {
                // With a task id, the missing search is reported as task-not-found; otherwise no
                // search was selected.
                if (cmd_.TaskId > 0)
                    lastErrorMessage_ = new Tuple<int, string>((int)ErrorCodes_e.PURIFIERMANAGER_TASK_NOT_FOUND, EnumerationExtensions.GetErrorString(ErrorCodes_e.PURIFIERMANAGER_TASK_NOT_FOUND, cmd_.TaskId));
                else
                    lastErrorMessage_ = new Tuple<int, string>((int)ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE, "No search result has been selected");

            }
        }

        /// <summary>
        /// Runs quantitation on a worker thread and waits for it. Both the quantitation and the
        /// search toolbox licences are required, and each missing one records an error code and
        /// returns. The project is saved only when the worker reports no error.
        /// </summary>
        private void doQuantitation()
        {
            if (!PurifierApiEnvironment.IsQuantitationToolbox)
            {
                lastErrorMessage_ = new Tuple<int, string>(
                    (int)ErrorCodes_e.QUANTITATION_TOOLBOX_ONLY, 
                    EnumerationExtensions.GetErrorString(ErrorCodes_e.QUANTITATION_TOOLBOX_ONLY));
                return;
            }

            if (!PurifierApiEnvironment.IsSearchToolbox)
            {
                lastErrorMessage_ = new Tuple<int, string>(
                    (int)ErrorCodes_e.DENOVO_TOOLBOX_ONLY, 
                    EnumerationExtensions.GetErrorString(ErrorCodes_e.DENOVO_TOOLBOX_ONLY));
                return;
            }

            var origTaskId = purifierManager_.LoadedSearch.TaskId.ToLong(0);

            // doWork_Quantitation does the work and doWork_QuantitationCompleted attaches or
            // rejects its result. The job goes to the MTA queue when IsMDRONTA is true, and
            // otherwise runs at once on an STA thread; a null IsMDRONTA counts as false.
            Worker quantitationTask = new Worker(true, false);
            quantitationTask.DoWork += new DoWorkEventHandler(this.doWork_Quantitation);
            quantitationTask.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.doWork_QuantitationCompleted);
            WorkerJob quantitationJob = new WorkerJob(
                quantitationTask, 
                null, 
                4, 
                "Quantitation", 
                PurifierApiEnvironment.IsMDRONTA.GetValueOrDefault() == true ? WorkerJob.ThreadSettings.QUEUE_MTA_THREAD : WorkerJob.ThreadSettings.RUN_IMMEDIATELY_STA_THREAD);

            WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(quantitationJob);

            // Polls every 100 ms with no timeout until the worker reports completion.
            while (!quantitationTask.IsCompleted) { Thread.Sleep(100); }

            // An error already recorded, for example by the completion handler, takes precedence
            // over the worker's error.
            if (((quantitationTask.Error != (int)ErrorCodes_e.NO_ERROR)) && (ErrorCode == (int)ErrorCodes_e.NO_ERROR))
            {
                lastErrorMessage_ = new Tuple<int, string>(quantitationTask.Error, quantitationTask.ErrorMessage);
            }

            //Worker has no external quantitation data to save so we can save the rov file.
            if (quantitationTask.Error == (int)ErrorCodes_e.NO_ERROR)
            {
                purifierManager_.SaveAs(cmd_.ProjectFile);
            }
            else
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api_libraries, quantitationTask.Error, string.Format("Quantitation failed.  Reason {0} (ec={1})", quantitationTask.ErrorMessage, quantitationTask.Error));
            }
        }

        /// <summary>
        /// Worker body. It loads the search and chooses the protein ranges, then calls Quantitate.
        /// The resulting data, or null, is returned through args.Result.
        /// </summary>
        private void doWork_Quantitation(Worker sender, DoWorkEventArgs args)
        {
            if (!purifierManager_.LoadedSearch.Loaded)
            {
                purifierManager_.LoadedSearch.Load();
            }

            PurifierNumberRanges proteinRanges = new PurifierNumberRanges(1, purifierManager_.LoadedSearch.PeptideSummary.getNumberOfHits());
            try
            {
                // Existing MS1 quantitation details are stored before requantitating; any
                // exception from this is ignored.
                if ((purifierManager_.LoadedSearch.QuantitationResults != null) && !purifierManager_.LoadedSearch.QuantitationResults.IsDelete && purifierManager_.LoadedSearch.QuantitationResults.IsMS1Quantitation)
                {
                    purifierManager_.LoadedSearch.StoreExistingQuantDetails(purifierManager_.LoadedSearch.QuantitationResults.GetQuantitationMethod(), false);
                }
            }
            catch { }

            // A blank range takes hits 1 through the hit count. A value equal to one of the
            // search's database names takes that database's protein ranges. Anything else is
            // appended as range text.
            if (cmd_.QuantitationRange.IsNullOrWhiteSpace())
            {
                proteinRanges.AppendRange(1, purifierManager_.LoadedSearch.PeptideSummary.getNumberOfHits());
            }
            else if (purifierManager_.LoadedSearch.DatabaseNames.Contains(cmd_.QuantitationRange))
            {
                if (!purifierManager_.LoadedSearch.GetProteinRangesForDatabase(cmd_.QuantitationRange, out proteinRanges))
                    args.Result = null;
            }
            else
            {
                proteinRanges.AppendRange(cmd_.QuantitationRange);
            }

            QuantitationData data;

            // Success passes the data on. Failed also sets the worker's error from the manager.
            // Other non-success values give a null result with no error set.
            QuantlibProject.QUANTITATE_RETURN_VAL response = purifierManager_.Quantitate(proteinRanges, out data);

            if (response == QuantlibProject.QUANTITATE_RETURN_VAL.Success)
            {
                args.Result = data;
            }
            else
            {
                args.Result = null;

                if (response == QuantlibProject.QUANTITATE_RETURN_VAL.Failed)
                {
                    sender.SetError(purifierManager_.getLastError(), purifierManager_.getLastErrorString());
                }
            }
        }

        /// <summary>
        /// Runs after the worker finishes. A thrown exception is recorded by its HResult and
        /// message. Valid data is attached to its own search's QuantitationResults, which is what
        /// the later SaveAs writes out. Invalid data with parser results records
        /// ERROR_RESULTFILE_EXPORT.
        /// </summary>
        private void doWork_QuantitationCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                lastErrorMessage_ = new Tuple<int, string>(args.Error.HResult, args.Error.Message);
            }
            else if (args.Result != null)
            {
                var quanData = args.Result as QuantitationData;
                if (quanData.IsValid)
                {
                    if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api))
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.information, ms_loggingmonitor.Source_e.purifier_api_libraries, (int)ErrorCodes_e.NO_ERROR, "Adding quantitation generated quantitation results to search task id " + quanData.Search.TaskId);

                    quanData.Search.QuantitationResults = quanData;
                }
                else if (quanData.MsParserQuantitationResults != null)
                {
                    lastErrorMessage_ = new Tuple<int, string>((int)ErrorCodes_e.ERROR_RESULTFILE_EXPORT,
                        EnumerationExtensions.GetErrorString(ErrorCodes_e.ERROR_RESULTFILE_EXPORT,
                                 quanData.MsParserQuantitationResults.getLastErrorString(),
                                 quanData.MsParserQuantitationResults.getLastError()));
                }
            }
            else if (sender.Error != (int)ErrorCodes_e.NO_ERROR)
            {
                // With no result and a worker error, the worker's error is replaced by a general
                // failure carrying the manager's last error text.
                sender.SetError((int)ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE, purifierManager_.getLastErrorString());
            }
        }

        /// <summary>
        /// The error file is written only when the option is set, the file does not already exist,
        /// and the log mask has the critical bit. An existing file is never overwritten, so the
        /// first writer wins. The critical log line is written every time, even when there is no
        /// error.
        /// </summary>
        private void writeLastErrorToFile()
        {
            if (ErrorCode != (int)ErrorCodes_e.NO_ERROR)
            {
                if (cmd_.IsErrorFile && !File.Exists(cmd_.ErrorFile)
                && (cmd_.LogLevel & (int)ms_loggingmonitor.Level_e.critical) > 0)
                {
                    File.WriteAllText(cmd_.ErrorFile, ErrorMessage);
                }
            }

            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api_libraries, ErrorCode, ErrorMessage);
        }

        /// <summary>
        /// Registered in run for the whole process. It creates a minidump and prints the name
        /// filled in by CreateMiniDump to both standard error and standard output.
        /// </summary>
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string appname = string.Empty;
            MiniDumpHelper.CreateMiniDump(ref appname);
            Console.Error.WriteLine(appname);
            Console.WriteLine(appname);
        }

		/// <summary>
		/// Prints the usage text followed by whether the process is currently elevated.
		/// </summary>
		private static void showHelp()
		{
			var cmdmsg = new StringBuilder();
			cmdmsg.AppendLine("Mascot Distiller commandline");
			cmdmsg.AppendLine("");
			cmdmsg.AppendLine("MascotDistiller.exe /Options <rov file>");
			cmdmsg.AppendLine("");
			cmdmsg.AppendLine("/Options can be a combination of");
			cmdmsg.AppendLine("");
			cmdmsg.AppendLine("</s preferences> Full path to Mascot Distiller preferences");
			cmdmsg.AppendLine("</batch> Mascot Distiller will run in batch mode");
			cmdmsg.AppendLine("</task_id> Search results for specified Mascot Server task ID will be loaded");
			cmdmsg.AppendLine("</quantitate <range> > specify range for quantitation (empty=all)");
			cmdmsg.AppendLine("</denovo> [0=All (default), 1=Specified Range, 2=Unassigned] (<denovo_start_scan <start scan id>> <denovo_end_scan <end scan id> 'Specified Range only')");
			cmdmsg.AppendLine("</denovoout path> Export denovo results to the specified path in CSV format");
			cmdmsg.AppendLine("</logfile path> Full path to logfile in batch mode");
			cmdmsg.AppendLine("</loglevel level> Log level to use in batch mode");
			cmdmsg.AppendLine("</e path> Full path to return status from batch mode (must be a new file)");
			cmdmsg.AppendLine("</features> Returns a list of licenced features (Internal)");
			cmdmsg.AppendLine("</username name> Username for Mascot server");
			cmdmsg.AppendLine("</password pwd> Password for Mascot server");
			cmdmsg.AppendLine("</daemonMGFIonMobilityParam value> Default setting for including ion mobility values in the MGF exported from Mascot Daemon. Valid values are 1=include 0=exclude.  Must be run from an elevated command prompt by a user account with administrator privileges.");
			cmdmsg.AppendLine("</?> Display this message");
			cmdmsg.AppendLine("");
			cmdmsg.AppendLine("See help for further details");
			cmdmsg.AppendLine("Elevated? " + isElevated);
			Console.WriteLine(cmdmsg);
		}

        /// <summary>
        /// Prints the version of the assembly that contains ProjectManager.
        /// </summary>
        public static void showVersion()
        {
            Console.WriteLine(Assembly.GetAssembly(typeof(ProjectManager)).GetName().Version);
        }

		[MTAThread]
		public static int Main(string[] args)
		{
            // Off Windows only the low byte of the exit code reaches the shell: an error code whose low
            // byte is 0 (0x40100, 0x80131500, ...) would read as success there, so it exits 1 instead.
            int exitCode = run(args);
            // For example, exit code 0x105 has low byte 5 and is returned unchanged on every
            // platform, and 0 always stays 0.
            return exitCode != 0 && (exitCode & 0xFF) == 0 && Environment.OSVersion.Platform == PlatformID.Unix ? 1 : exitCode;
		}

		/// <summary>
		/// Returns the process exit code: NO_ERROR for the GUI hand-off and for info switches, the
		/// option error code, the application's last error, or an exception's HResult.
		/// </summary>
		private static int run(string[] args)
		{
            // Registered first so that a crash anywhere after this point produces a minidump.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			var commandLineOptions = new PurifierCommandlineOptions(args);

            // Without batch mode or an info switch, the GUI executable in the application
            // directory is started. The project path is quoted so that a path with spaces stays
            // one argument. This returns at once without waiting for the GUI.
            if (!commandLineOptions.IsShowFeatures
                && !commandLineOptions.IsShowHelp
                && !commandLineOptions.IsGetReportList
                && !commandLineOptions.IsShowVersion
                && !commandLineOptions.IsBatch)
            {
                Process.Start(
                    Path.Combine(PurifierApiEnvironment.ApplicationDirectory, "DistillerGUIApplication.exe"),
                    commandLineOptions.IsProjectFile ? "\"" + commandLineOptions.ProjectFile + "\"" : "");

                return (int)ErrorCodes_e.NO_ERROR;
            }

			// The info options are checked in this order: help, version, report list, then
			// features. Only the first of these that is given runs, whatever the order on the line.
			if (commandLineOptions.IsShowHelp)
			{
				showHelp();
                return (int)ErrorCodes_e.NO_ERROR;
			}

            if (commandLineOptions.IsShowVersion)
            {
                showVersion();
                return (int)ErrorCodes_e.NO_ERROR;
            }

			if (commandLineOptions.IsGetReportList)
			{
				// Report scripts with duplicate names are dropped. The rest are filtered by the
				// lowercased, trimmed protocol when one is given, and printed as one
				// comma-separated line of file names, such as "A,B".
				List<ReportScript> reportScripts = ReportScript.GetAllReportScripts(RemoveDuplicateNames: true);
				StringBuilder list = new StringBuilder();
                string lcProtocol = string.IsNullOrWhiteSpace(commandLineOptions.ReportListProtocol) ? string.Empty : commandLineOptions.ReportListProtocol.ToLower().Trim();

				foreach (ReportScript report in reportScripts)
				{
                    bool isListed = false;
                    if (string.IsNullOrWhiteSpace(lcProtocol))
                    {
                        isListed = true;
                    }
                    else
                    {
                        isListed = report.IsProtocolSupported(lcProtocol);
                    }

                    if (isListed)
					{
						list.AppendFormat("{0}{1}", list.Length > 0 ? "," : "", Path.GetFileName(report.Path));
					}
				}

				Console.WriteLine(list.ToString());
                return (int)ErrorCodes_e.NO_ERROR;
			}

            if (commandLineOptions.IsShowFeatures)
            {
                Console.WriteLine(PurifierApiEnvironment.LicensedFeatures);
                return (int)ErrorCodes_e.NO_ERROR;
            }

            PurifierCommandlineApplication application = null;
			try
			{
				// Set before construction so that opening or creating the project can use this
				// callback when MDRO verification fails.
				PurifierApiEnvironment.MDROVerifiyFailedHelper = MDROVerifyFailed;

				application = new PurifierCommandlineApplication(commandLineOptions);

				// The constructor already tried to write the error file. This second call cannot
				// overwrite it, because the error file is only written when it does not exist.
				if (!commandLineOptions.IsValid)
				{
					ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api_libraries, commandLineOptions.ErrorCode, commandLineOptions.ErrorMessage);
					application.writeLastErrorToFile();
					return commandLineOptions.ErrorCode;
				}

				application.doWork();

				if (application.ErrorCode != (int)ErrorCodes_e.NO_ERROR)
				{
					application.writeLastErrorToFile();
				}

				return application.ErrorCode;
			}
			catch (Exception ex)
			{
                // A RuntimeWrappedException wraps a thrown object that is not an Exception. Its
                // string payload, if any, and its stack are printed, and its HResult is returned
                // without the error file or logging.
                if (ex is RuntimeWrappedException)
                {
                    var re = ex as RuntimeWrappedException;
                    var message = re.WrappedException as string;
                    if (message != null)
                    {
                        Console.WriteLine(message);
                    }
                    Console.WriteLine(re.StackTrace);
                    return re.HResult;
                }

                Console.WriteLine(ex.StackTrace);

                // The same error file rule as writeLastErrorToFile, but holding the exception
                // message; the message and stack trace are then logged as critical.
                if (commandLineOptions.IsErrorFile && !File.Exists(commandLineOptions.ErrorFile)
                && (commandLineOptions.LogLevel & (int)ms_loggingmonitor.Level_e.critical) > 0)
                {
                    File.WriteAllText(commandLineOptions.ErrorFile, ex.Message);
                }

                ms_loggingmonitor.getDefaultMonitor().logMessage(quasanix.msparser.ms_loggingmonitor.Level_e.critical, quasanix.msparser.ms_loggingmonitor.Source_e.purifier_api_libraries, ex.HResult, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(quasanix.msparser.ms_loggingmonitor.Level_e.critical, quasanix.msparser.ms_loggingmonitor.Source_e.purifier_api_libraries, ex.HResult, ex.StackTrace);
                return ex.HResult;
			}
			finally
			{
				if (application != null)
				{
					// Cleanup happens only when the project cache directory is set and exists;
					// otherwise only the finalizer's file logger release remains. closeProject
					// runs first, so Dispose finds no manager left to dispose.
					if (!string.IsNullOrWhiteSpace(application.CacheDirectory) && Directory.Exists(application.CacheDirectory))
					{
                        application.closeProject();
						application.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Callback given to the API. It keeps each temporary file it is handed, creating the list
		/// on first use, until Dispose(true) disposes them.
		/// </summary>
		private void shutdownTempfileCleaner(TemporaryFile tempFile)
		{
            if (tempFiles_ == null)
            {
                tempFiles_ = new List<TemporaryFile>();
            }

			tempFiles_.Add(tempFile);
		}

		/// <summary>
		/// Callback for a failed MDRO verification of a path. When the
		/// CMDAppRawVerificationFailWarning setting is on, it logs a MDROVERIFICATIONFAILED_SKIP
		/// warning for the path and returns true; otherwise it returns false and never null.
		/// </summary>
		internal static bool? MDROVerifyFailed(string path)
		{
            if (PurifierSettings.GetDefaultSettings().GetBoolValue(PurifierSettings.SettingsNames_e.CMDAppRawVerificationFailWarning))
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(quasanix.msparser.ms_loggingmonitor.Level_e.warning, quasanix.msparser.ms_loggingmonitor.Source_e.os_win32,
                    (int)ErrorCodes_e.MDROVERIFICATIONFAILED_SKIP, EnumerationExtensions.GetErrorString(ErrorCodes_e.MDROVERIFICATIONFAILED_SKIP, path));

                return true;
            }
            else
            {
                return false;
            }
		}

		public void Dispose()
		{
            // The finalizer is suppressed because the full cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
		}

        /// <summary>
        /// With disposing true, it releases the project manager and every collected temporary file.
        /// A failure disposing one temporary file is ignored, so the rest are still disposed. The
        /// file logger is released on both the explicit and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (purifierManager_ != null)
                {
                    purifierManager_.Dispose();
                    purifierManager_ = null;
                }

                if (tempFiles_ != null)
                {
                    foreach (var temporaryFile in tempFiles_)
                    {
                        try
                        {
                            temporaryFile.Dispose();
                        }
                        catch { }
                    }
                }
            }

            //All we do here is dispose of the file logger on the console application thread
            //then we dump whatever we end up left with.

            if (fileLogger_ != null)
            {
                // The handler is removed from the default monitor by its saved index before the
                // logger is disposed, so the monitor no longer holds it.
                quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().removeLogEventsHandler(iLoggerIndex_);
                fileLogger_.Dispose();
                fileLogger_ = null;
            }
        }
	}
}

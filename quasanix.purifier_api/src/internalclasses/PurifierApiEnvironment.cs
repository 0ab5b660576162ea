/*
 * Holds process-wide static state for the purifier API: callback delegates supplied by the host,
 * data folders that are created on demand and re-created when missing, feature flags derived from
 * the licence, and cached remote-session and virtual-machine detection. The host assigns the
 * delegate properties at startup, and helpers such as RegisterTemporaryFileForDeletion and
 * CheckClipboardForLic return false when their delegate is unset. Folder getters create their
 * directory when it is missing or not writable, so callers can use the returned path directly. The
 * four feature flags are nullable fields filled together by readLic on the first flag read, and
 * SaveLicence clears them when a licence is reloaded without a restart.
 */
using System;
using Alphaleonis.Win32.Filesystem;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Schema;

using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier_api.internalclasses
{
    using PurifierApiExtensionMethods;

    public static partial class PurifierApiEnvironment
    {

        /// <summary>
        /// Host-supplied refresh callback; this class stores it but does not call it itself.
        /// </summary>
        public delegate void RefreshApplicationHandler();
        public static RefreshApplicationHandler ApplicationRefreshHandler { get; set; }

        public delegate bool DownloadMissingResultFileHandler(IProjectManager projectManager, string taskId, string path);
        public static DownloadMissingResultFileHandler DownloadMissingResultFileHelper
        {
            // Recomputed on every read rather than stored, so it follows the current
            // search-toolbox licence state. The first read may trigger readLic.
            get
            {
                // With the search toolbox licensed, callers get the search client's
                // DownloadResultFile. Otherwise they get null and must check for it before
                // invoking.
                if (IsSearchToolbox)
                    return MascotSearchClient.DownloadResultFile;
                return null;
            }
        }

        public delegate void TemporaryFileForCleanupHandler(TemporaryFile tempFile);
        public static TemporaryFileForCleanupHandler TemporaryFileForCleanupHelper { get; set; }
        public delegate void DisplayInformationMessageHandler(string message);
        public static DisplayInformationMessageHandler DisplayMessageToUserHelper { get; set; }
        /// <summary>
        /// SaveLicence calls this delegate twice: once with no argument to read the text, and once
        /// with true after a successful save.
        /// </summary>
        public delegate string FetchClipboardStringHandler(bool emptyClipboard = false);
        public static FetchClipboardStringHandler GetClipboardStringContentsHelper { get; set; }

        /// <returns>true if yes, false if no, null if cancel</returns>
        public delegate bool? QuestionClientHandler(string question);
        /// <summary>
        /// SaveLicence accepts only an explicit true, so an answer of no and a cancel both decline
        /// the save.
        /// </summary>
        public static QuestionClientHandler QuestionClient { get; set; }

        public delegate bool MissingRawDataFileHandler(string problemFilePath, mdroapi.mdroDataSourceFormat_e format, string failReason, out string updatedPath, out int sample);
        public static MissingRawDataFileHandler MissingRawDataFileHelper { get; set; }
        public delegate bool? MDROVerifyFailedHandler(string path);
        public static MDROVerifyFailedHandler MDROVerifiyFailedHelper { get; set; }
        public delegate Version ApplicationVersionHandler();
        public static ApplicationVersionHandler ApplicationVersionHelper { get; set; }

        public delegate IAdditionalDataSourceParameters MissingDataSourceParametersHandler(string filename, out bool? haveParameters);
        public static MissingDataSourceParametersHandler MissingTextParametersHelper { get; set; }

        public delegate bool? InconsistentProcessingParametersHandler(List<IProject> inconsistentFiles, bool existingIMP);
        public static InconsistentProcessingParametersHandler InconsistentIMProjectParametersHandler { get; set; }
        public delegate bool? InconsistentProcessingParametersHandler2(List<IProjectFileDefinition> inconsistentFiles);
        public static InconsistentProcessingParametersHandler2 InconsistentIMAddProjectHandler { get; set; }

        /// <summary>
        /// Backing store for IsShuttingDown. The getter and setter both go through the
        /// LockableValue wrapper rather than a plain field.
        /// </summary>
        private static LockableValue<bool> shuttingDown_ = new LockableValue<bool>(false);
        public static ms_loggingmonitor LoggingMonitor { get { return ms_loggingmonitor.getDefaultMonitor(); } }
        public static uint LoggingColumns { get { return 24522U; } }

        public static bool IsShuttingDown { get { return shuttingDown_.Value; } set { shuttingDown_.Value = value; } }

        private static LockableValue<bool> creatingRst_ = new LockableValue<bool>(false);
        /// <summary>
        /// These four paths are built once during type initialisation from the special folders.
        /// Their directories are created only when the matching property getter runs; for licdb
        /// that happens only in SaveLicence.
        /// </summary>
        private static string licdbDirectory_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaNix", "licdb");
        private static string programDataDirectory_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaNix", "Mascot Distiller");
        private static string localApplicationDataDirectory_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaNix", "Mascot Distiller");
        private static string applicationDataDirectory_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuasaNix", "Mascot Distiller");
        /// <summary>
        /// The registry can override the parser cache folder, and the default is the Temp folder
        /// under ProgramDataDirectory. Reading that property here creates the program data folder
        /// during static initialisation. This works only because programDataDirectory_ is declared
        /// above, since static initialisers run in textual order.
        /// </summary>
        private static string cacheDirectory_ = RegistryHelper.ReadString("Settings", "ParserCacheFolder", Path.Combine(ProgramDataDirectory, "Temp"), RegistryHelper.RegistryKey_e.Distiller);
        /// <summary>
        /// Set by the first CacheDirectory read, so the fallback check for a custom cache folder
        /// runs only once per process.
        /// </summary>
        private static bool userCacheDirectoryChecked_ = false;
        /// <summary>
        /// Depends on ProgramDataDirectory in the same way as cacheDirectory_, so it must stay
        /// below programDataDirectory_.
        /// </summary>
        private static string xmlSchemaDirectory_ = Path.Combine(ProgramDataDirectory, "schema");
        /// <summary>
        /// Uses the location of the assembly holding this class, which need not be the entry
        /// executable's folder.
        /// </summary>
        private static string applicationDirectory_ = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static bool UsePurifierMDRODelegateForQuantlib { get; set; }=true;
        private static DistillerData2 rstFile_;
        public static DistillerData2 RSTPreferences
        {
            // Builds the preferences lazily on first access. The RST data is parsed before the
            // password manager is initialised, and that order is kept.
            get
            {
                if (rstFile_ == null)
                {
                    rstFile_ = new DistillerData2();
                    rstFile_.ParseRSTFile(null);
                    rstFile_.InitialisePasswordManager();
                }

                return rstFile_;
            }
            // Null assignments are ignored, so once a value exists the getter never returns null.
            // Assigning null also cannot force a fresh parse.
            set
            {
                if (rstFile_ != value && value != null)
                {
                    rstFile_ = value;
                }
            }
        }

        public static int MaxThreads
        {
            // Computes the thread count from the MaxThread preference on every read.
            get
            {
                try
                {
                    int maxThread = RSTPreferences.GeneralPrefs.MaxThread;
                    // A stored -1 means one thread per processor.
                    if (maxThread == -1)
                        maxThread = Environment.ProcessorCount;
                    // Clamps the value to the range 1..ProcessorCount. With 8 processors, a
                    // setting of 16 gives 8, 0 gives 1 and -1 gives 8.
                    maxThread = Math.Max(1, Math.Min(maxThread, Environment.ProcessorCount));
                    return maxThread;
                }
                catch
                {
                    // Any failure while reading the preferences, including the lazy RST parse,
                    // falls back to a single thread.
                    return 1;
                }
            }
        }
        
        public static string ProgramDataDirectory
        {
          // Touches the disk on every access. If CreateDirectory throws, the exception reaches the
          // caller.
          get
          {
            if(!Directory.Exists(programDataDirectory_) || !FileUtils.HaveWriteAccessToFolder(programDataDirectory_))
            {
              FileUtils.CreateDirectory(programDataDirectory_);
            }
            return programDataDirectory_;
          }
        }

        public static string LicDBDirectory
        {
            // Returned as is, without being created. SaveLicence creates this folder when it needs
            // it.
            get
            {
                return licdbDirectory_;
            }
        }

        /// <summary>
        /// Directory for storage of application data (that does not roam with user)
        /// </summary>
        public static string LocalApplicationDataDirectory
        {
            get
            {
                if (!Directory.Exists(localApplicationDataDirectory_) || !FileUtils.HaveWriteAccessToFolder(localApplicationDataDirectory_))
                {
                    FileUtils.CreateDirectory(localApplicationDataDirectory_);
                }
                return localApplicationDataDirectory_;
            }
        }

        public static string RoamingApplicationDataDirectory
        {
            get
            {
                if (!Directory.Exists(applicationDataDirectory_) || !FileUtils.HaveWriteAccessToFolder(applicationDataDirectory_))
                {
                    FileUtils.CreateDirectory(applicationDataDirectory_);
                }
                return applicationDataDirectory_;
            }
        }
        
        /// <summary>
        /// Local folder used to read and write (large) temporary cache files.
        /// </summary>
        public static string CacheDirectory
        {
            // The configured folder is validated only on the first read. Every read after that
            // only makes sure the chosen folder exists and is writable.
            get
            {
                if (!userCacheDirectoryChecked_)
                {
                    userCacheDirectoryChecked_ = true;
                    var programDataTempFolder = Path.Combine(ProgramDataDirectory, "Temp");

                    // Full paths are compared case-insensitively, so a registry value that only
                    // differs in case or relative form from the default Temp folder skips the
                    // fallback logic.
                    if (!ExtensionMethods.EqualsIgnoreCase(Path.GetFullPath(cacheDirectory_), Path.GetFullPath(programDataTempFolder)))
                    {
                        if (!Directory.Exists(cacheDirectory_) || !FileUtils.HaveWriteAccessToFolder(cacheDirectory_))
                        {
                            // Errors are swallowed here so that a bad custom path, such as one on
                            // a drive that is no longer present, falls through to the default Temp
                            // folder instead of failing.
                            try
                            {
                                FileUtils.CreateDirectory(cacheDirectory_);
                            }
                            catch
                            {

                            }
                        }

                        if (!Directory.Exists(cacheDirectory_))
                        {
                            cacheDirectory_ = programDataTempFolder;
                        }
                    }
                }
                // Unlike the first-read block, a failure to create the folder here is not caught
                // and reaches the caller.
                if (!Directory.Exists(cacheDirectory_) || !FileUtils.HaveWriteAccessToFolder(cacheDirectory_))
                {
                    FileUtils.CreateDirectory(cacheDirectory_);
                }
                return cacheDirectory_;
            }
            // The first-read flag is not reset. A path set after the first read is therefore used
            // without the fallback to Temp, while a path set before it is still validated.
            set
            {
                cacheDirectory_ = value;
            }
        }

        public static string ReportCacheDirectory
        {
            // Goes through CacheDirectory, so report caches follow the same fallback, and the
            // reports subfolder is created or repaired on each read.
            get
            {
                var folder = Path.Combine(CacheDirectory, "reports");
                if (!Directory.Exists(folder) || !FileUtils.HaveWriteAccessToFolder(folder))
                {
                    FileUtils.CreateDirectory(folder);
                }
                return folder;
            }
        }

        public static string XmlSchemaDirectory
        {
            // Seeds the folder only when it does not exist. An existing schema folder gets no new
            // files from this getter.
            get
            {
                if (!Directory.Exists(xmlSchemaDirectory_))
                {
                    FileUtils.CreateDirectory(xmlSchemaDirectory_);

                    // The extension test is case-insensitive. Only the top level of the
                    // application folder is searched.
                    foreach (string file in Directory.EnumerateFiles(ApplicationDirectory).Where(file => file.ToLower().EndsWith(".xsd")))
                    {
                        string newPathOfFile = Path.Combine(xmlSchemaDirectory_, Path.GetFileName(file));
                        // File.Copy is called without overwrite. The directory was just created,
                        // though, so the target files are new.
                        File.Copy(file, newPathOfFile);
                    }
                    FileUtils.SetPermissionsOnFilesInDirectory(xmlSchemaDirectory_);
                }
                return xmlSchemaDirectory_;
            }
            
            // A path assigned here is seeded with the application's schema files on the next read
            // only if it does not exist yet.
            set
            {
                xmlSchemaDirectory_ = value;
            }
        }
        public static string ApplicationDirectory
        {
            get
            {
                return applicationDirectory_;
            }
        }
        
        public static string ProcessingOptionsFileDirectory
        {
            // Only the path is returned; this folder is not created here.
            get
            {
                return Path.Combine(ProgramDataDirectory, "processing options");
            }
        }
        
        public static string PythonExecutablePath
        {
            // Passes straight through to ReportingSettings, which holds the value for both this
            // getter and the setter.
            get
            {
                return ReportingSettings.PythonExecutablePath;
            }
            set
            {
                ReportingSettings.PythonExecutablePath = value;
            }
        }
        
        public static string RExecutablePath
        {
        	get
        	{
		        return ReportingSettings.RExecutablePath;
	        }
	        set
	        {
	        	ReportingSettings.RExecutablePath = value;
	        }
        }
        
        public static string ReportsDirectory
        {
        	// Bundled reports live under the application folder and are not created or checked.
        	get
        	{
            	return Path.Combine(ApplicationDirectory, "reports");
        	}
        }
        
        public static string UserReportsDirectory
        {
        	// Reports added by users go under the program data folder, which is created or
        	// repaired on each read, unlike ReportsDirectory.
        	get
        	{
		        var reportsDir = Path.Combine(ProgramDataDirectory, "reports");
		        if (!Directory.Exists(reportsDir) || !FileUtils.HaveWriteAccessToFolder(reportsDir))
                {
                    FileUtils.CreateDirectory(reportsDir);
                }
		        return reportsDir;
        	}
        }
        
        /// <summary>
        /// All four version properties read through to Settings.Versions on every access.
        /// </summary>
        public static Version Version { get { return Settings.Versions.PurifierApiVersion; } }
        public static Version MdroVersion { get { return Settings.Versions.MdroVersion; } }
        public static Version ParserVersion { get { return Settings.Versions.ParserVersion; } }
        public static Version MSQuantLibVersion { get { return Settings.Versions.MSQuantLibVersion; } }

        private static Settings.UpdateServer updateServer_;
        public static Settings.UpdateServer UpdateServer
        {
            // Created once on first access and then cached for the rest of the process.
            get
            {
                if (updateServer_ == null)
                {
                    updateServer_ = Settings.UpdateServer.CreateUpdateServer();
                }
                return updateServer_;
            }
        }

        public static bool? IsMDRONTA
        {
            // If the registry value under the entry executable's file name is 0, the result is
            // false. With the value missing, the default is 1 and the version check decides.
            get
            {
                try
                {
                    if (RegistryHelper.ReadInt(Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location), "FreeThreadedMarshaler", 1,  RegistryHelper.RegistryKey_e.MDRO) == 0)
                        return false;
                }
                catch(Exception e)
                {
                    // Read failures are logged silently, such as an exception or an entry assembly
                    // that is unavailable in some hosts, and the version check still runs.
                    LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.SILENT, false);
                }

                // For any other registry value, the result depends only on whether the loaded MDRO
                // version is at or above the threshold in this call.
                return MdroVersion.IsNewerThanOrTheSame(2, 7, 101);
            }
        }



        /// <summary>
        /// Holds the wmic model line that matched the VM model list. IsVMWare reads it.
        /// </summary>
        private static string virtualMachine_;
        /// <summary>
        /// Public setter, internal getter. The AdditionalSettingsHelper delegate reads this value
        /// each time it runs.
        /// </summary>
        public static string B6
        {
            internal get;
            set;
        }
        private static IDynamicFields additionalSettings_;
        public static IDynamicFields AdditionalSettings
        {
            internal get
            {
                return additionalSettings_;
            }
            // XmlSchemaUtils.UpdateSchemaFiles runs on every assignment made while the field is
            // still null, even an assignment of null.
            set
            {
                if (additionalSettings_ == null) {
                    XmlSchemaUtils.UpdateSchemaFiles();
                }
                if (additionalSettings_ != value)
                {
                    additionalSettings_ = value;
                    // The helper is installed only once. It reads AdditionalSettings when called
                    // rather than capturing it, so later assignments still take effect.
                    if (additionalSettings_ != null && AdditionalSettingsHelper == null)
                    {
                        AdditionalSettingsHelper = () =>
                        {
                            try
                            {
                                // A blank B6 becomes an empty string, and then the transformation
                                // loop is skipped.
                                string b6 = !string.IsNullOrWhiteSpace(B6) ? B6 : string.Empty;
                                if (AdditionalSettings != null && !b6.IsNullOrWhiteSpace())
                                {
                                    // Dynamic fields are read in numbered pairs (1,2), (3,4) and
                                    // so on. The odd field names a type and the even field names a
                                    // static method on it.
                                    int propIndex = 1;
                                    for (bool reachedEnd = false; !reachedEnd; propIndex += 2)
                                    {
                                        // The loop stops at the first pair with a missing member.
                                        // For example, with fields 1, 2 and 3 only, pair (1,2) is
                                        // applied and the loop ends at 3 because 4 is absent.
                                        if (AdditionalSettings.IsDynamicFieldPresent(propIndex.ToString()))
                                        {
                                            int propIndex2 = propIndex + 1;
                                            if (AdditionalSettings.IsDynamicFieldPresent(propIndex2.ToString()))
                                            {
                                                var typeString = AdditionalSettings.GetDynamicFieldValue<string>(propIndex.ToString());
                                                var methodName = AdditionalSettings.GetDynamicFieldValue<string>(propIndex2.ToString());
                                                // Each method gets the current string, and its
                                                // result's ToString replaces it. Pairs therefore
                                                // chain in order: the output of pair (1,2) is the
                                                // input of pair (3,4).
                                                b6 = Type.GetType(typeString).GetMethod(methodName,
                                                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, new object[] { b6 }).ToString();
                                            }
                                            else
                                            {
                                                reachedEnd = true;
                                            }
                                        }
                                        else
                                        {
                                            reachedEnd = true;
                                        }
                                    }
                                }

                                return b6;
                            }
                            catch (Exception e)
                            {
                                // Any failure anywhere in the chain gives an empty string, not a
                                // partial result. That includes an unresolvable type or method
                                // name, a method that throws, or a null result.
                                LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.SILENT, true);
                                return string.Empty;
                            }
                        };
                    }
                }
            }
        }

        internal delegate string AdditionalSettingsHander();
        /// <summary>
        /// Stays null until AdditionalSettings is first set to a non-null value.
        /// </summary>
        internal static AdditionalSettingsHander AdditionalSettingsHelper { get; set; }
        public static bool IsSuppressConfigFileDownload { get; set; } = false;

        /// <summary>
        /// Tri-state caches: null means not determined yet, and each property fills its cache on
        /// first success.
        /// </summary>
        private static LockableValue<bool?> vm_ = new LockableValue<bool?>(null);
        private static LockableValue<bool?> vmWare_ = new LockableValue<bool?>(null);
        private static LockableValue<bool?> remoteSession_ = new LockableValue<bool?>(null);

        public static bool IsViewerMode
        {
            get
            {
                // The daemon toolbox is not part of this test. A licence with only the daemon
                // feature still counts as viewer mode.
                return !IsCoreGUI && !IsSearchToolbox && !IsQuantitationToolbox;
            }
        }

        public static bool IsCoreGUI
        {
            get
            {
                // readLic fills all four flags at once. The first read of any flag therefore loads
                // them all, and later reads are field lookups.
                if (!gui_.HasValue)
                {
                    readLic();
                }
                return gui_.Value;
            }
        }


        public static bool IsSearchToolbox
        {
            get
            {
                if (!stb_.HasValue)
                {
                    readLic();
                }
                return stb_.Value;
            }
        }


        public static bool IsQuantitationToolbox
        {
            get
            {
                if (!qtb_.HasValue)
                {
                    readLic();
                }
                return qtb_.Value;
            }
        }

        public static bool IsDaemonToolbox
        {
            get
            {
                if (!dtb_.HasValue)
                {
                    readLic();
                }
                return dtb_.Value;
            }
        }

        public static bool IsLogExceptionStackTrace { get { return true; } }

        public static bool IsRemoteSession
        {
            get
            {
                // If cmdline or reg key forced rdp mode, don't even try looking for a virtual machine
                if (PurifierSettings.GetDefaultSettings().GetBoolValue(PurifierSettings.SettingsNames_e.ForceRDPMode))
                {
                    // When the setting is on, this check runs and logs a warning on every call,
                    // before any cached value is consulted.
                    PurifierApiEnvironment.LoggingMonitor.LogMessage("RDP Model forced by settings",
                        ms_loggingmonitor.Source_e.SILENT, ms_loggingmonitor.Level_e.Warning, 263068);
                    return true;
                }

                if (!remoteSession_.Value.HasValue)
                {
                    // The system's terminal-server flag is read once and cached. After that, only
                    // the VM check can turn the result to true.
                    remoteSession_.Value = SystemInformation.TerminalServerSession;
                }
                var isRemote = remoteSession_.Value.Value;

                // Handle the cases like 2012 Remote Desktop where the VM claims not to be a TerminalServerSession. 
                if (!isRemote && IsVirtualMachine)
                {
                    isRemote = true;
                }
                return isRemote;
            }
        }

        /// <summary>
        /// The VMModelIDText setting is read as a CSV list of model names. The machine
        /// counts as a VM when a wmic output line matches one of them exactly after trimming. If
        /// wmic fails before a result is cached, the call returns false without caching, so the
        /// next call tries again.
        /// </summary>
        public static bool IsVirtualMachine
        {
            get
            {
                if (!vm_.Value.HasValue)
                {
                    // Model names come from the VMModelIDText setting. Duplicates in the CSV are
                    // removed by the HashSet.
                    HashSet<string> rdpModels = new HashSet<string>();
                    rdpModels.AddAll(PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.VMModelIDText).SplitCSV());
                    try
                    {
                        Process p = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = "wmic",
                                Arguments = "COMPUTERSYSTEM GET MODEL",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            }
                        };
                        p.Start();

                        // Read all the model info
                        while (!p.StandardOutput.EndOfStream)
                        {
                            // Every output line is trimmed and compared, including the header
                            // line. If several lines match, the last one becomes virtualMachine_.
                            string line = p.StandardOutput.ReadLine().Trim();
                            if (rdpModels.Contains(line))
                            {
                                vm_.Value = true;
                                virtualMachine_ = line;
                            }
                        }

                        // Reaching the end of the output without a match caches false, so wmic is
                        // not run again.
                        if (!vm_.Value.HasValue)
                        {
                            vm_.Value = false;
                        }
                    }
                    catch (Exception)
                    {
                        // If a match was cached before the exception, the method falls through and
                        // returns that cached true.
                        if (!vm_.Value.HasValue)
                        {
                            return false;
                        }
                    }
                }
                return vm_.Value.Value;
            }
        }

        public static bool IsVMWare
        {
            get
            {
                if (!vmWare_.Value.HasValue)
                {
                    if (IsVirtualMachine)
                    {
                        // The model name must match this string exactly. A wmic failure makes
                        // IsVirtualMachine return false, and that false is cached here
                        // permanently.
                        vmWare_.Value = (virtualMachine_ == "VMware Virtual Platform");
                    }
                    else
                    {
                        vmWare_.Value = false;
                    }
                }
                return vmWare_.Value.Value;
            }
        }
        
        public static XmlSchemaSet GetAvailableXMLSchema(string filter = "")
        {
            // An empty filter selects every .xsd file. Otherwise the filter is a case-insensitive
            // substring of the full path, so it can also match directory names. Reading
            // XmlSchemaDirectory may seed that folder first.
            var xsdFiles = Directory.EnumerateFiles(XmlSchemaDirectory).Where(file => file.ToLower().EndsWith(".xsd") &&
            (filter.IsNullOrWhiteSpace() || file.ToLower().Contains(filter.ToLower())));
            var xmlSchemaSet = new XmlSchemaSet();
            if (xsdFiles != null)
            {
                foreach (string xsd in xsdFiles)
                {
                    // With a null namespace, XmlSchemaSet takes each schema's own targetNamespace.
                    xmlSchemaSet.Add(null, xsd);
                }
            }
            return xmlSchemaSet;
        }

        public static bool IsRunningInCompatibilityMode(out RegistryHelper.RegistryKey_e? registryLocation)
        {
            // The current-user compatibility key is checked first. The local-machine key is read
            // only when the current-user value is blank.
            RegistryHelper.RegistryKey_e key = RegistryHelper.RegistryKey_e.AppCompatibilityCurrentUser;
            var layers = RegistryHelper.ReadString("Layers", System.Reflection.Assembly.GetEntryAssembly().Location, "", RegistryHelper.RegistryKey_e.AppCompatibilityCurrentUser);
            if(layers.IsNullOrWhiteSpace())
            {
                layers = RegistryHelper.ReadString("Layers", System.Reflection.Assembly.GetEntryAssembly().Location, "", RegistryHelper.RegistryKey_e.AppCompatibilityLocalMachine);
                key = RegistryHelper.RegistryKey_e.AppCompatibilityLocalMachine;
            }

            // A token counts only when a space comes before it. For example, "~ WIN7RTM" contains
            // " WIN" and gives true. A current-user value holding only other flags still stops the
            // local-machine lookup.
            bool inCompatibilityMode = layers.Contains(" WIN") || layers.Contains(" VISTA");
            if(inCompatibilityMode)
            {
                // registryLocation reports the hive where the matching layers string was found, so
                // a caller can tell which key applied. It is null when no compatibility mode is
                // active.
                registryLocation = key;
                return inCompatibilityMode;
            }
            registryLocation = null;
            return inCompatibilityMode;
        }

        /// <summary>
        /// These stay null until readLic runs, and SaveLicence resets them to null when the licence
        /// is reloaded without a restart.
        /// </summary>
        private static Nullable<bool> gui_;
        private static Nullable<bool> stb_;
        private static Nullable<bool> qtb_;
        private static Nullable<bool> dtb_;
        private static string licenceFeaturesIdString_;

        public static string LicensedFeatures
        {
            get
            {
                // The check is for blank rather than null. If no mapped feature is licensed, the
                // string stays empty and readLic runs again on each read.
                if (licenceFeaturesIdString_.IsNullOrWhiteSpace())
                {
                    readLic();
                }
                return licenceFeaturesIdString_;
            }
        }

        public static bool RegisterTemporaryFileForDeletion(TemporaryFile tempFile)
        {
            // The host delegate takes over the file. A false result means nothing was registered
            // and the caller keeps responsibility for the file.
            if (TemporaryFileForCleanupHelper != null)
            {
                TemporaryFileForCleanupHelper(tempFile);
                return true;
            }
            return false;
        }
        
        internal  static bool RegisterTemporaryFileForDeletion(string path)
        {
            if (TemporaryFileForCleanupHelper != null)
            {
                // Wraps the existing path in a TemporaryFile before passing it to the host
                // delegate.
                TemporaryFileForCleanupHelper(TemporaryFile.WrapExistingFile(path));
                return true;
            }
            return false;
        }

        public static bool CheckClipboardForLic(out string licenceText)
        {
            bool isLicenceKey = false;
            licenceText = string.Empty;
            if (GetClipboardStringContentsHelper != null)
            {
                string clipboardText = GetClipboardStringContentsHelper();
                if (!clipboardText.IsNullOrWhiteSpace())
                {
                    // Both markers must be present. The whole clipboard text is returned,
                    // including anything outside the markers.
                    isLicenceKey = clipboardText.Contains("BeginLicence") && clipboardText.Contains("EndLicence");
                    if (isLicenceKey)
                    {
                        licenceText = clipboardText;
                    }
                }
            }
            return isLicenceKey;
        }

        public static bool SaveLicence(bool askBefore, bool warnRestart)
        {
            bool success = true;
            string licenceText;
            if (CheckClipboardForLic(out licenceText))
            {
                bool save = true;
                if (askBefore)
                {
                    // If confirmation is requested but no host question delegate exists, the save
                    // is declined instead of going ahead without asking.
                    if (QuestionClient != null)
                    {
                        save = QuestionClient(PurifierRes.IDS_SAVELICENCE) == true;
                    }
                    else
                    {
                        save = false;
                    }
                }
                if (save)
                {
                    // The folder is created when missing or not writable. The following check
                    // decides whether the save can continue.
                    if (!Directory.Exists(licdbDirectory_)
                        || !FileUtils.HaveWriteAccessToFolder(licdbDirectory_))
                    {
                        FileUtils.CreateDirectory(licdbDirectory_);
                    }
                    if( Directory.Exists(licdbDirectory_) )
                    {
                        int uniqueId = 0;
                        bool uniqueIdFound = false;
                        string path = string.Empty;
                        // Picks the first unused name in the sequence Distiller.lic,
                        // Distiller1.lic, Distiller2.lic, and so on. If the first two exist, the
                        // text goes to Distiller2.lic.
                        while(!uniqueIdFound)
                        {
                            string fileName = string.Format("Distiller{0}.lic", (uniqueId==0)?"":uniqueId.ToString());
                            path = Path.Combine(licdbDirectory_,fileName);
                            if( File.Exists(path) )
                            {
                                ++uniqueId;
                            }
                            else
                                uniqueIdFound = true;
                        }
                        try
                        {
                            File.WriteAllText(path, licenceText);
                        }
                        catch (Exception )
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        // Returns directly, so the clipboard is not cleared and the feature flags
                        // are not reset.
                        return false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            // The clipboard is emptied only after a successful write, so a failed save leaves the
            // licence text available to retry.
            if (success && GetClipboardStringContentsHelper != null)
            {
                GetClipboardStringContentsHelper(true);
            }

            // With warnRestart set, the cached flags are kept and the user is asked to restart. If
            // warnRestart is set but no display delegate exists, neither the message nor the reset
            // happens.
            if (success && (warnRestart && DisplayMessageToUserHelper != null))
            {
                DisplayMessageToUserHelper(PurifierRes.IDS_RESTART);
            }
            else if (success && !warnRestart)
            {
                // The library's feature cache is reset, and then the four flags are cleared so the
                // next flag read calls readLic against the new licence.
                ms_purifierlic.getLicensedFeatures().reset();
                stb_ = null;
                gui_ = null;
                dtb_ = null;
                qtb_ = null;
            }
            return success;
        }
        /// <summary>
        /// Refreshes all four feature flags and rebuilds the comma-separated id list of the licensed
        /// features. UNKNOWN is skipped, and unmapped licensed values are still listed with a text
        /// label so they stay visible.
        /// </summary>
        private static void readLic()
        {
            gui_ = ms_purifierlic.getLicensedFeatures().isFeatureLicensed(ms_purifierlic.Feature_e.CoreGUI);
            stb_ = ms_purifierlic.getLicensedFeatures().isFeatureLicensed(ms_purifierlic.Feature_e.SearchToolbox);
            qtb_ = ms_purifierlic.getLicensedFeatures().isFeatureLicensed(ms_purifierlic.Feature_e.QuantitationToolbox);
            dtb_ = ms_purifierlic.getLicensedFeatures().isFeatureLicensed(ms_purifierlic.Feature_e.DistillerDaemon);
            // Distinct removes the repeated entries that Enum.GetValues returns for aliased enum
            // members. Features appear in the order of the enum's values.
            var licFeatures = Enum.GetValues(typeof(ms_purifierlic.Feature_e)).Cast<ms_purifierlic.Feature_e>().Distinct().Where(f => ms_purifierlic.getLicensedFeatures().isFeatureLicensed(f));
            var licFeatureBuilder = new StringBuilder();
            var stringFormat = "{0}{1}";
            foreach (var feature in licFeatures)
            {
                switch(feature)
                {
                    case ms_purifierlic.Feature_e.DMAFilesProcessing:
                        // A comma is added only when the builder already holds text. For example,
                        // CoreGUI and SearchToolbox licensed give "2.2.0,2.2.1".
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length>0?",":"","2.2.2");
                        break;
                    case ms_purifierlic.Feature_e.FLEX:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.4.0");
                        break;
                    case ms_purifierlic.Feature_e.CoreGUI:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.2.0");
                        break;
                    case ms_purifierlic.Feature_e.WIFFFilesProcessing:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.1.0");
                        break;
                    case ms_purifierlic.Feature_e.MGFWriting:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.1.2");
                        break;
                    case ms_purifierlic.Feature_e.MSNWriting:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.1.1");
                        break;
                    case ms_purifierlic.Feature_e.DistillerDaemon:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.3.0");
                        break;
                    case ms_purifierlic.Feature_e.SearchToolbox:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.2.1");
                        break;
                    case ms_purifierlic.Feature_e.QuantitationToolbox:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "2.2.3");
                        break;
                        
                    case ms_purifierlic.Feature_e.UNKNOWN:
                        break;
                    default:
                        licFeatureBuilder.AppendFormat(stringFormat, licFeatureBuilder.Length > 0 ? "," : "", "Unrecognised feature " + feature.ToString());
                        break;

                }
            }
            licenceFeaturesIdString_ = licFeatureBuilder.ToString();
        }

        public static bool CheckLicence(out string message, out bool viewer, out bool invalidCombination)
        {
            message = string.Empty;
            viewer = false;
            invalidCombination = false;

            bool valid = true;

            // Only viewer mode makes the result invalid. A bad feature combination is reported
            // through invalidCombination while valid stays true.
            if (ms_purifierlic.getLicensedFeatures().getReasonForViewerMode() != ms_purifierlic.ViewerModeReason_e.NONE)
            {
                viewer = true;
                valid = false;
                switch (ms_purifierlic.getLicensedFeatures().getReasonForViewerMode())
                {
                    case ms_purifierlic.ViewerModeReason_e.KEY:
                        message = PurifierRes.IDS_MUSTBEREGISTERED;
                        break;
                    case ms_purifierlic.ViewerModeReason_e.EXPIRED:
                        message = PurifierRes.IDS_LICENCEEXPIRED;
                        break;
                    case ms_purifierlic.ViewerModeReason_e.NETWORK:
                        message = PurifierRes.IDS_CANTVERIFYLICENCE;
                        break;
                    // No message is set for these reasons. The final text then begins with a
                    // newline followed by the viewer-mode notice.
                    case ms_purifierlic.ViewerModeReason_e.OTHER:
                    case ms_purifierlic.ViewerModeReason_e.INI:
                        break;
                }
            }
            if (viewer)
            {
                message = string.Format("{0}\n{1}", message, PurifierRes.IDS_LICENCE_VIEWER_MODE);
            }
            else
            {
                // Check for QTB without SB
                string licString = ms_purifierlic.getLicensedFeatures().getViewLicInfo();

                bool inFeatures = false;
                bool anySTB = false;
                bool anyQTB = false;
                // Splitting on both separators handles CRLF and LF text, and empty lines are
                // dropped.
                foreach (string line in licString.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Toolbox names count only between an "Active:" line and the next "Inactive:"
                    // line. Toolboxes listed as inactive therefore do not raise the
                    // invalid-combination flag.
                    if (line.StartsWith("Active:"))
                    {
                        inFeatures = true;
                    }
                    else if (line.StartsWith("Inactive:"))
                    {
                        inFeatures = false;
                    }
                    else if (inFeatures)
                    {
                        if (line.Contains("Mascot search toolbox"))
                        {
                            anySTB = true;
                        }
                        else if (line.Contains("Quantitation toolbox"))
                        {
                            anyQTB = true;
                        }

                    }
                }
                // For example, an active quantitation toolbox line with no active search toolbox
                // line gives the QTB-requires-STB message.
                if (anyQTB && (!anySTB))
                {
                    message = PurifierRes.IDS_QTB_REQUIRES_STB;
                    invalidCombination = true;
                }
            }
            return valid;
        }

        public static string GetRegistrationXML(bool makeHTMLSafe = false)
        {
            // A new licence object builds the registration XML on each call.
            ms_purifierlic licFile = new ms_purifierlic();
            string xml = licFile.createProductRegistrationXML();
            if (makeHTMLSafe)
            {
                StringBuilder sb = new StringBuilder();
                // Escapes the four characters that would break the double-quoted value attribute
                // GetRegistrationHTML places the XML in. Apostrophes and other characters are
                // copied unchanged.
                for (int i = 0; i < xml.Length; i++)
                {
                    switch (xml[i])
                    {
                        case '<':
                            sb.Append("&lt;");
                            break;
                        case '>':
                            sb.Append("&gt;");
                            break;
                        case '"':
                            sb.Append("&quot;");
                            break;
                        case '&':
                            sb.Append("&amp;");
                            break;
                        default:
                            sb.Append(xml[i]);
                            break;
                    }
                }
                xml = sb.ToString();
            }
            return xml;
        }

        public static string GetRegistrationHTML()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<html>");
            // The page submits form1 as soon as it loads. The visible submit button is there in
            // case that does not happen.
            sb.AppendLine(@"<body onload=""document.form1.submit()"">");
            sb.AppendLine("<p>You will be transferred to the QuasaNix licensing website to register a new project key.</p>");
            sb.AppendLine("<p>If this does not happen automatically, please click on the button below.</p>");
            // The form action comes from the LicensingURL setting and is inserted unescaped inside
            // single quotes.
            sb.AppendLine(@"<form name='form1' action='" + PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.LicensingURL) + @"' enctype=""multipart/form-data"" accept-charset=""UTF-8"" method=""POST"">");
            string htmlSafeXML = GetRegistrationXML(true);
            // The escaped registration XML is posted as the hidden field prod_reg_xml.
            sb.AppendLine(@"<input type=""hidden"" name=""prod_reg_xml"" value="""+htmlSafeXML+@"""/>");

            sb.AppendLine(@"<input type=""submit"">");
            sb.AppendLine(@"</form>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }

    }
}

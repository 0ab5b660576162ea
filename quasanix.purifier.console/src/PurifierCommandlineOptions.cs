/*
 * Turns a command-line argument array into typed settings for the purifier console. The
 * constructor makes a single pass: a switch starting with "/" or "-" either sets a flag or becomes
 * the current token, and each later plain argument is stored as that token's value. Arguments
 * ending in .rov become the project file wherever they appear. The first parse failure is kept in
 * lastError_, where IsValid, ErrorCode and ErrorMessage read it, and the Is* properties combine
 * the stored fields to pick the mode and test paths on disk.
 */
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;
using System;
using System.Linq;
using System.Collections.Generic;

namespace quasanix.purifier.console
{
    public class PurifierCommandlineOptions
    {
        /// <summary>
        /// Switch names are matched after one leading "/" or "-" is removed. Help, version,
        /// features and batch match in any case. Most value switches must match exactly as written
        /// here.
        /// </summary>
        public const string VERSION = @"version";
        public const string HELP_1 = @"?";
        public const string HELP_2 = @"help";
        public const string FEATURES = @"features";
        public const string BATCH = @"batch";
        public const string XSLTLIST = @"getXsltList";
        public const string REPORTLIST = @"getReportList";
        public const string QUANTITATE = @"quantitate";
        public const string TASKID = @"task_id";
        public const string DENOVO = @"denovo";
        public const string DENOVOSTART = @"denovo_start_scan";
        public const string DENOVOEND = @"denovo_end_scan";
        public const string DENOVOEXPORT = @"denovoout";
        public const string LOGFILE = @"logfile";
        public const string LOGLEVEL = @"loglevel";
        public const string PREFSFILE = @"s";
        public const string ERRORPATH = @"e";
        public const string USERNAME = @"username";
        public const string PASSWORD = @"password";
        public const string QUANTOUT = @"quantout";
        public const string QUANTREPORT = @"quantreport";
        public const string MULTIFILEPROJECTDIRECTORY = @"multifileDirectory";
        public const string SESSIONID = @"sessionID";
        public const string MSPARSERCACHEDIRECTORY = @"cacheFileDirectory";
        public const string WEBSERVER_USERNAME = @"webServerUsername";
        public const string WEBSERVER_PASSWORD = @"webServerPassword";
        public const string DAEMON_MGF_ION_MOBILITY = @"daemonMGFIonMobilityParam";

        /// <summary>
        /// Parsed from the denovo value with Enum.TryParse, so these member names are the accepted
        /// spellings. Renaming a member changes the command line.
        /// </summary>
        public enum DenovoRange_e
        {
            All,
            Range,
            Unassigned
        }

        /// <summary>
        /// Each string setting stays null until a plain argument follows its switch, so callers
        /// should test the matching Is* property before using the value.
        /// </summary>
        private string logfile_ = null;
        private string preferencesFile_ = null;
        private string errorMessagePath_ = null;
        private string username_ = null;
        private string password_ = null;
        private string quantout_ = null;
        private string quantreport_ = null;
        private string projectfile_ = null;
        private string reportListProtocol_ = null;
        private string multifileDirectory_ = null;
        private string sessionId_ = null;
        private string cacheFileDirectory_ = null;

        /// <summary>
        /// A value of -1 means no task_id was given.
        /// </summary>
        private long task_id_ = -1;
        /// <summary>
        /// Stays 1 unless a loglevel value is given.
        /// </summary>
        private int loglevel_ = 1;
        /// <summary>
        /// Both scan bounds stay -1 unless their switches receive values. They are not checked
        /// against each other or against DenovoRange.
        /// </summary>
        private int denovoStart_ = -1;
        private int denovoEnd_ = -1;
        /// <summary>
        /// Starts as an empty string rather than null, so QuantitationRange never returns null
        /// unless a caller sets it to null.
        /// </summary>
        private string quantRange_ = string.Empty;

        private bool showHelp_ = false;
        private bool showVersion_ = false;
        private bool showFeatures_ = false;
        private bool batch_ = false;
        private bool getReportList_ = false;
        private bool quantitate_ = false;
        private bool denovo_ = false;
        private DenovoRange_e denovoRange_ = DenovoRange_e.All;
        private string denovoOut_ = null;

        /// <summary>
        /// Holds the error code and its message. Only the parse steps that record an error set it,
        /// and each new error replaces the one before.
        /// </summary>
        private Tuple<int, string> lastError_ = null;

        /// <summary>
        /// Stays null until the parser meets a switch it does not handle itself. Each such switch
        /// name is stored, followed by any values that came after it.
        /// </summary>
        private List<string> undocumentedRequests_ = null;

        /// <summary>
        /// With no error recorded the options count as valid. Only a non-noError code makes them
        /// invalid.
        /// </summary>
        public bool IsValid { get => lastError_ == null || lastError_.Item1 == (int)ErrorCodes_e.noError; }
        /// <summary>
        /// With no error recorded, ErrorCode is -1 and ErrorMessage is null.
        /// </summary>
        public int ErrorCode { get => lastError_ != null ? lastError_.Item1 : -1; }
        public string ErrorMessage { get => lastError_ != null ? lastError_.Item2 : null; }
        public bool IsShowHelp { get => showHelp_; }
        public bool IsShowVersion { get => showVersion_; }
        /// <summary>
        /// When several modes are requested, version beats features, features beats the report
        /// list, and the report list beats quantitate and denovo.
        /// </summary>
        public bool IsShowFeatures { get => !showVersion_ && showFeatures_; }
        /// <summary>
        /// IsQuantitate and IsDenovo do not exclude each other, so both can be true after one
        /// parse.
        /// </summary>
        public bool IsGetReportList { get => !showFeatures_ && getReportList_; }
        public bool IsQuantitate { get => !showFeatures_ && !getReportList_ && quantitate_; }
        public string QuantitationRange { get => quantRange_; set => quantRange_ = value; }
        public bool IsDenovo { get => !showFeatures_ && !getReportList_ && denovo_; }
        public DenovoRange_e DenovoRange { get => denovoRange_; }
        public int DenovoStartScan { get => denovoStart_; }
        public int DenovoEndScan { get => denovoEnd_; }
        /// <summary>
        /// True only when a non-blank value followed denovoout.
        /// </summary>
        public bool IsDenovoOut { get => !denovoOut_.IsNullOrWhiteSpace(); }
        public string DenovoExportFile { get => denovoOut_; }
        public bool IsBatch { get => batch_; }
        /// <summary>
        /// Only a .rov argument sets the project file, so this is true once one appears.
        /// </summary>
        public bool IsProjectFile { get => !string.IsNullOrWhiteSpace(ProjectFile); }
        public string ProjectFile { get => projectfile_; }
        public long TaskId { get => task_id_; }
        public string LogFile { get => logfile_; }
        public bool IsLogFile { get => !string.IsNullOrWhiteSpace(LogFile); }
        public int LogLevel { get => loglevel_; set => loglevel_ = value; }
        public string PreferencesFile { get => preferencesFile_; }
        public bool IsPreferencesFile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PreferencesFile))
                    return false;

                // The preferences file only counts if it exists, is not a directory and can be
                // read.
                if (!Alphaleonis.Win32.Filesystem.File.Exists(PreferencesFile)
                    || msparser.ms_fileutilities.isDirectory(PreferencesFile)
                    || !FileUtils.CanRead(PreferencesFile))
                    return false;

                return true;
            }
        }
        public bool IsMSParserCacheFileDirectory { get => !cacheFileDirectory_.IsNullOrWhiteSpace(); }
        public string MSParserCacheFileDirectory { get => cacheFileDirectory_; set => cacheFileDirectory_ = value; }
        public string ErrorFile { get => errorMessagePath_; }
        public bool IsErrorFile
        {
            get
            {
                // The error path only counts when no file exists there yet, so an existing file is
                // never reused.
                if (string.IsNullOrWhiteSpace(ErrorFile) || Alphaleonis.Win32.Filesystem.File.Exists(ErrorFile))
                    return false;

                return true;
            }

        }
        public string UserName { get => username_; }
        public string Password { get => password_; }
        /// <summary>
        /// The web server credentials are set only by their value switches and stay null otherwise.
        /// </summary>
        public string WebserverUsername { get; private set; }
        public string WebserverPassword { get; private set; }

        public string QuantitationExportFilename { get => quantout_; }

        public bool IsQuantitationExportFilename
        {
            get
            {
                if (string.IsNullOrWhiteSpace(QuantitationExportFilename))
                    return false;

                return true;
            }
        }

        public string QuantitationReport { get => quantreport_; }

        public bool IsQuantitationReport
        {
            get
            {
                if (string.IsNullOrWhiteSpace(QuantitationReport))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Null unless a non-negative number comes right after the quantreport value.
        /// </summary>
        public uint? QuantitationReportActionOptions { get; private set; }
        public string ReportListProtocol { get => reportListProtocol_; }
        public string SessionId { get => sessionId_; }
        /// <summary>
        /// Set from the value after the daemon ion mobility switch. This property is true once any
        /// such value has been read.
        /// </summary>
        public bool IsSetDaemonMGFIonMobilityParam { get => DaemonMGFIonMobilityParam.HasValue; }
        public bool? DaemonMGFIonMobilityParam { get; private set; }

        public string MemoryEfficientMultifileSourceProjectsDirectory { get => multifileDirectory_; }
        /// <summary>
        /// A multifile project is created only when both the multifile directory and a project file
        /// are given.
        /// </summary>
        public bool IsCreateMultifile { get => !multifileDirectory_.IsNullOrWhiteSpace() && !projectfile_.IsNullOrWhiteSpace(); }

        /// <summary>
        /// May be null. HasUndocumentedFeatureRequests checks for that before the count.
        /// </summary>
        public List<string> RequestedUndocumentedFeatures { get => undocumentedRequests_; }
        public bool HasUndocumentedFeatureRequests { get => undocumentedRequests_ != null && undocumentedRequests_.Count > 0; }


        /// <param name="args">The command line arguments to parse</param>
        public PurifierCommandlineOptions(string[] args)
        {
            // Starts empty, so a plain argument before any switch is reported as a bad pair.
            string token = "";
            // token keeps the most recent switch, so each plain argument is the value of the last
            // switch seen. Repeating a value after the same switch overwrites the earlier one.
            for (int i = 0; i < args.Count(); i++)
            {
                // This test runs before switch detection. A .rov argument, in any case, is always
                // taken as the project file and never as a switch value, and it leaves token
                // unchanged.
                if (args[i].ToLower().EndsWith(@".rov"))               // is it a file?
                {
                    projectfile_ = args[i];
                }
                else if (args[i].StartsWith(@"/") || args[i].StartsWith(@"-"))
                {
                    // Only one leading character is stripped, so "--help" becomes "-help" and
                    // matches nothing.
                    token = args[i].Substring(1);
                    if (token.EqualsIgnoreCase(HELP_1) || token.EqualsIgnoreCase(HELP_2))
                    {
                        showHelp_ = true;
                        // Help, version and features stop parsing at once. Later arguments,
                        // including bad ones, are ignored and no error is recorded.
                        return;
                    }
                    else if (token.EqualsIgnoreCase(VERSION))
                    {
                        showVersion_ = true;
                        return;
                    }
                    else if (token.EqualsIgnoreCase(FEATURES))
                    {
                        showFeatures_ = true;
                        return;
                    }
                    else if (token.EqualsIgnoreCase(BATCH))
                    {
                        batch_ = true;
                    }
                    else if (token.Equals(XSLTLIST) || token.Equals(REPORTLIST))
                    {
                        // Both report-list switches set the same flag, and a value after either
                        // becomes the protocol.
                        getReportList_ = true;
                    }
                    else if (token.Equals(QUANTITATE))
                    {
                        // The token stays "quantitate", so a following plain argument becomes
                        // QuantitationRange.
                        quantitate_ = true;
                    }
                    else if (token.Equals(DENOVO))
                    {
                        denovo_ = true;
                    }
                    else if (!token.Equals(DENOVOEXPORT)
                             && !token.EqualsIgnoreCase(MULTIFILEPROJECTDIRECTORY)
                             && !token.EqualsIgnoreCase(SESSIONID)
                             && !token.EqualsIgnoreCase(MSPARSERCACHEDIRECTORY))
                    /* need to exclude this to prevent false otherconfig collection */
                    {
                        // The list is created on the first unhandled switch, which is why
                        // RequestedUndocumentedFeatures can be null.
                        if (undocumentedRequests_ == null)
                            undocumentedRequests_ = new List<string>();

                        undocumentedRequests_.Add(token);
                    }
                }
                else
                {
                    // A value with no switch before it is a bad pair and stops parsing.
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        // The message is built from the stray value itself.
                        lastError_ = new Tuple<int, string>((int)ErrorCodes_e.badParameterPair, ErrorCodes_e.badParameterPair.GetErrorString(args[i]));
                        return;
                    }

                    // Value switches compare case-sensitively with the token as typed.
                    if (token.Equals(TASKID))
                    {
                        // A bad task_id stops parsing at once. Errors for loglevel and the denovo
                        // values let parsing go on.
                        if (!long.TryParse(args[i], out task_id_))
                        {
                            lastError_ = new Tuple<int, string>((int)ErrorCodes_e.invalidParameter, ErrorCodes_e.invalidParameter.GetErrorString(args[i], token));
                            return;
                        }
                    }
                    else if (token.Equals(QUANTITATE))
                    {
                        // Going through the property setter has the same effect as writing the
                        // field. A second value overwrites the first.
                        QuantitationRange = args[i];
                    }
                    else if (token.Equals(LOGFILE))
                    {
                        logfile_ = args[i];
                    }
                    else if (token.Equals(LOGLEVEL))
                    {
                        // On failure TryParse leaves loglevel_ at 0. The error is recorded, but
                        // parsing goes on, and a later error replaces it.
                        if (!int.TryParse(args[i], out loglevel_))
                        {
                            lastError_ = new Tuple<int, string>((int)ErrorCodes_e.invalidParameter, ErrorCodes_e.invalidParameter.GetErrorString(args[i], token));
                        }
                    }
                    else if (token.Equals(PREFSFILE))
                    {
                        preferencesFile_ = args[i];
                    }
                    else if (token.Equals(ERRORPATH))
                    {
                        errorMessagePath_ = args[i];
                    }
                    else if (token.Equals(USERNAME))
                    {
                        username_ = args[i];
                    }
                    else if (token.Equals(PASSWORD))
                    {
                        password_ = args[i];
                    }
                    else if (token.Equals(QUANTOUT))
                    {
                        quantout_ = args[i];
                    }
                    else if (token.Equals(QUANTREPORT) && !IsQuantitationReport)
                    {
                        quantreport_ = args[i];
                        // Check it is valid
                        if (i < args.Length - 1 && args[i + 1].IsNumeric())
                        {
                            int optionByte = args[i + 1].ToInt(0);

                            // Only non-negative values are stored, so the uint cast never wraps; a
                            // negative number leaves the options null.
                            if (optionByte == Math.Abs(optionByte))
                            {
                                this.QuantitationReportActionOptions = (uint)optionByte;
                            }
                        }
                    }
                    else if (token.Equals(XSLTLIST) || token.Equals(REPORTLIST))
                    {
                        // Whichever of the two report-list switches came last, its value is the
                        // protocol.
                        reportListProtocol_ = args[i];
                    }
                    else if (token.Equals(DENOVO))
                    {
                        // Enum.TryParse is case-sensitive here and also accepts numbers, so "1"
                        // gives Range.
                        if (!Enum.TryParse(args[i], out denovoRange_))
                        {
                            lastError_ = new Tuple<int, string>((int)ErrorCodes_e.invalidParameter, ErrorCodes_e.invalidParameter.GetErrorString(args[i], token));
                        }
                    }
                    else if (token.Equals(DENOVOSTART))
                    {
                        // As with loglevel, a failed parse leaves the scan bound at 0, not -1.
                        if (!int.TryParse(args[i], out denovoStart_))
                        {
                            lastError_ = new Tuple<int, string>((int)ErrorCodes_e.invalidParameter, ErrorCodes_e.invalidParameter.GetErrorString(args[i], token));
                        }
                    }
                    else if (token.Equals(DENOVOEND))
                    {
                        // A failed parse leaves the end scan at 0, the same as for the start scan.
                        if (!int.TryParse(args[i], out denovoEnd_))
                        {
                            lastError_ = new Tuple<int, string>((int)ErrorCodes_e.invalidParameter, ErrorCodes_e.invalidParameter.GetErrorString(args[i], token));
                        }
                    }
                    else if (token.Equals(DENOVOEXPORT))
                    {
                        // An empty or blank value is stored, but IsDenovoOut then stays false.
                        denovoOut_ = args[i];
                    }
                    else if (token.Equals(MULTIFILEPROJECTDIRECTORY))
                    {
                        // IsCreateMultifile also needs a .rov project file before this directory
                        // is used.
                        multifileDirectory_ = args[i];
                    }
                    else if (token.Equals(SESSIONID))
                    {
                        sessionId_ = args[i];
                    }
                    else if (token.Equals(MSPARSERCACHEDIRECTORY))
                    {
                        // Set through the public property, which callers may also overwrite after
                        // parsing.
                        MSParserCacheFileDirectory = args[i];
                    }
                    else if (token.Equals(WEBSERVER_USERNAME))
                    {
                        WebserverUsername = args[i];
                    }
                    else if (token.Equals(WEBSERVER_PASSWORD))
                    {
                        WebserverPassword = args[i];
                    }
                    else if (token.Equals(DAEMON_MGF_ION_MOBILITY))
                    {
                        // The nullable keeps whatever ToBool returns, so
                        // IsSetDaemonMGFIonMobilityParam is true even for a value read as false.
                        DaemonMGFIonMobilityParam = args[i].ToBool();
                    }
                    else if (RequestedUndocumentedFeatures != null && RequestedUndocumentedFeatures.Last().EqualsIgnoreCase(token))
                    {
                        RequestedUndocumentedFeatures.Add(args[i]);
                    }
                }
            }
        }
    }
}

/*
 * Declares the shared vocabulary of the purifier API rather than behaviour: numeric codes for
 * errors and log messages, a second enum giving each code a severity, an error-handler interface
 * that stores coded messages, HRESULT constants for MDRO failures, progress states, password
 * kinds, background-work delegates and the attribute names used in the settings XML. A message
 * enters as an ErrorCodes_e value passed to addError, and that value's enum name is the key into
 * ErrorSeverities_e. Stored entries are read back by index through getErrorNumber, getErrorString
 * and getErrorSeverity. The MDRO constants are meant to be compared with the HRESULT an exception
 * carries.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;


using System.ComponentModel;



using System.Web;

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.legacy;
using System.Resources;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.xml;
using static quasanix.purifier_api.errors.MDROExceptionErrorCodes;
using quasanix.purifier_api.progress;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using System.ComponentModel.Design;
using mdroapi;
using quasanix.purifier_api.sequencetags;
using sdb = quasanix.msquantlib;
using Microsoft.Win32;

namespace quasanix.purifier_api
{
    namespace errors
    {
        /// <summary>
        /// Numeric codes for every error and log message. Each name here has a matching entry in
        /// ErrorSeverities_e, and the value of a code must stay fixed once it is used, because
        /// callers compare the numbers.
        /// </summary>
        public enum ErrorCodes_e
        {
            /// <summary>
            /// Zero means no error; the severity table maps it to 0 as well.
            /// </summary>
            ERR_NO_ERROR = 0,

            /*********************************** Fatal and Non-fatal *********************************/

            ERR_MSPARSER_FATAL_ERROR = 0x40000,
            /// <summary>
            /// Each library gets a consecutive pair of codes, the even one fatal and the odd one a
            /// warning: 0x40000 and 0x40001 for the parser, 0x40002 and 0x40003 for the quant
            /// library, and so on up to 0x40006 and 0x40007. In ErrorSeverities_e every even code
            /// of these pairs maps to 1 and every odd one to 2.
            /// </summary>
            ERR_MSPARSER_WARNING = 0x40001,

            ERR_MSQUANTLIB_FATAL_ERROR = 0x40002,
            ERR_MSQUANTLIB_WARNING = 0x40003,

            ERR_MDRO_FATAL_ERROR = 0x40004,
            ERR_MDRO_WARNING = 0x40005,

            ERR_DENOVO_FATAL_ERROR = 0x40006,
            ERR_DENOVO_WARNING = 0x40007,

            /// <summary>
            /// Placed right after the four pairs at 0x40008, and fatal (severity 1) like the even
            /// codes of the pairs.
            /// </summary>
            ERR_INCORRECT_LIBRARY_VERSION = 0x40008,

            /*********************************** License errors **************************************/

            ERR_CORE_NOT_LICENSED = 0x40100,
            /// <summary>
            /// Each section starts at a step of 0x100 above 0x40000 (licence 0x40100, general API
            /// 0x40200, API warnings 0x40300, and so on), so the third hex digit from the right
            /// gives the section. All five licence codes have severity 1.
            /// </summary>
            ERR_PMF_PROCESSING_NOT_LICENSED = 0x40101,
            ERR_MSMS_PROCESSING_NOT_LICENSED = 0x40102,
            ERR_SEARCH_TOOLBOX_NOT_LICENSED = 0x40103,
            ERR_QUANT_TOOLBOX_NOT_LICENSED = 0x40104,

            /*********************************** General API errors **********************************/

            ERR_RAWFILE_MISSING = 0x40200,
            /// <summary>
            /// Most codes in the 0x402 block are fatal; ERR_SUBSEARCH_NOT_FOUND,
            /// ERR_MDRO_MISSING_STREAM, ERR_OLD_SEARCH_DELETED, ERR_PRIMARY_MISSING_CONFIG and
            /// ERR_RESETTING_PROC_OPTS are the warnings (2).
            /// </summary>
            ERR_SUBPROJECT_MISSING = 0x40201,
            ERR_INCORRECT_PROJECT = 0x40202,
            ERR_TASKID_NOT_FOUND = 0x40203,
            ERR_SELECTED_SEARCH_INVALID = 0x40204,
            ERR_INVALID_PEAKLIST_INDEX = 0x40205,
            ERR_RAWFILE_SAMPLE_IDX_MISMATCH = 0x40206,
            ERR_SUBSEARCH_NOT_FOUND = 0x40207,
            ERR_MISMATCH_RAW_DATA_FORMAT = 0x40208,
            ERR_MDRO_PROJECT_NOT_OPEN = 0x40209,
            ERR_MDRO_MISSING_STREAM = 0x4020A,
            ERR_TASKID_NOT_ASSOCIATED = 0x4020B,
            ERR_PROJECT_MISMATCH = 0x4020C,
            ERR_INCONSISTENT_PROJECT_SETTINGS = 0x4020D,
            ERR_STREAM_SAVE_FAILED = 0x4020E,
            /// <summary>
            /// Not every code here is an error: the LOG_ and DBn_ prefixes mark log lines whose
            /// severity comes from ErrorSeverities_e, not from the section they appear in.
            /// </summary>
            LOG_EXTRACTING_FILE = 0X4020F,
            /// <summary>
            /// Maps to 32, the deepest debug level, in line with its DB3 prefix.
            /// </summary>
            DB3_SUBPROJECT_PATH = 0X40210,
            ERR_OLD_SEARCH_DELETED = 0x40211,
            ERR_PRIMARY_MISSING_CONFIG = 0x40212,
            ERR_RESETTING_PROC_OPTS = 0x40213,
            DB1_RECOVERING_SEARCH_RESULT = 0x40214,
            /// <summary>
            /// Still inside the 0x402 block at 0x40215, one past DB1_RECOVERING_SEARCH_RESULT; a
            /// new code for a section goes after the section's last value so no existing number has
            /// to move.
            /// </summary>
            LOG_TASKID_ALREADY_PRESENT = 0x40215,
            /*********************************** General API warnings **********************************/

            ERR_FILE_MISSING = 0x40300,
            /// <summary>
            /// Under the warnings heading, yet ERR_FILE_MISSING, both XML codes,
            /// ERR_INVALID_PARAMETER and most of the rest of this block have severity 1; only
            /// ERR_UNKNOWN_PARAMETER, ERR_CORRUPT_CACHE_FILE and ERR_UNKNOWN_UNIT_USING_DEFAULT are
            /// 2.
            /// </summary>
            ERR_MISSING_XML_ELEMENT = 0x40301,
            ERR_MISSING_XML_ATTRIBUTE = 0x40302,
            ERR_UNKNOWN_PARAMETER = 0x40303,
            ERR_INVALID_PARAMETER = 0x40304,
            ERR_INVALID_PARAMETER_VALUE = 0x40305,
            ERR_CANNOT_OPEN_FILE = 0x40306,
            ERR_CORRUPT_CDB_CACHE_FILE = 0x40307,
            /// <summary>
            /// The DBn prefix matches the debug level throughout the enum: DB1 names map to 8, DB2
            /// to 16 and DB3 to 32. DB3_REGISTRY_VALUE is the one DB3 name mapped to 4 instead.
            /// </summary>
            DB1_LOADING = 0x40308,
            DB2_LOADING = 0x40309,
            DB3_LOADING = 0x4030A,
            DB3_DISPOSING = 0x4030B,
            DB2_CALLING = 0x4030C,
            ERR_MISSING_PARAMETER = 0x4030D,
            ERR_VALUE_TOO_LONG = 0x4030E,
            /// <summary>
            /// Fatal (1), as are the neighbouring ERR_MISSING_PARAMETER and ERR_VALUE_TOO_LONG.
            /// </summary>
            ERR_FAILED_TO_ACQUIRE_MUTEX = 0x4030F,
            DB2_UPDATING_PATH = 0x40310,
            ERR_UNKNOWN_CV_ACCESSION = 0x40311,
            /// <summary>
            /// LOG_ names mostly map to 4, the info level; the exceptions are LOG_XIC_ONE_SCAN and
            /// LOG_XIC_SKIP_SCAN at 16 and LOG_MSPARSER_FLAGS_1 and LOG_MSPARSER_FLAGS_2 at 8.
            /// </summary>
            LOG_LOADING = 0x40312,
            DB2_FETCHING_PASSWORD = 0x40313,
            LOG_API = 0x40314,
            LOG_APPLICATION = 0x40315,
            DB1_DECOMPRESSING_FILE = 0x40316,
            ERR_CORRUPT_CACHE_FILE = 0x40317,
            LOG_CREATING_CACHE_FILE = 0x40318,
            ERR_OPEATION_FAILED = 0x40319,
            DB1_BUILDING_INDEX = 0x4031A,
            DB1_LOGGING_OUT = 0x4031B,
            LOG_EXPORTING_FILE = 0x4031C,
            ERR_INCORRECT_VERSION = 0x4031D,
            ERR_INCORRECT_EXECUTABLE = 0x4031E,
            DB1_CREATING_LOOKUP = 0x4031F,
            ERR_INCORRECT_FILE_FORMAT = 0x40320,
            ERR_WRONG_CONSTRUCTOR = 0x40321,
            ERR_UNKNOWN_UNIT_USING_DEFAULT = 0x40322,
            ERR_XML_SCHEMA_VALIDATION_FAILED = 0x40323,
            DB1_AGGREGATION_EXCEPTION = 0x40324,
            DB2_SAVING_PEAKLISTS_FROM_TEMP = 0x40325,
            /// <summary>
            /// Both peak-list saving codes map to 16, debug level 2.
            /// </summary>
            DB2_SAVING_PEAKLISTS_FROM_COLL = 0x40326,
            /// <summary>
            /// Generic severity codes, spaced apart from the numbered sequence above so that new
            /// specific codes can be added before them without a clash.
            /// </summary>
            ERR_FATAL = 0x4039A,
            /// <summary>
            /// Their severities run 1, 2, 4, 8, 16 and 32 in order, one code per level, so a
            /// message with no specific code of its own can still carry any level by choosing among
            /// these six.
            /// </summary>
            ERR_WARNING = 0x4039B,
            ERR_INFO = 0x4039C,
            ERR_DEBUG1 = 0x4039D,
            ERR_DEBUG2 = 0x4039E,
            ERR_DEBUG3 = 0x4039F,
            /*********************************** MasterDaemon ******************************************/
            ERR_CANT_DOWNLOAD_CONFIG = 0x40400,
            /// <summary>
            /// The MasterDaemon block runs from 0x40400 to 0x4041F. ERR_CANT_DOWNLOAD_CONFIG just
            /// above is a warning (2), while this code next to it is fatal (1).
            /// </summary>
            ERR_FAILED_TO_LOAD_CONFIG_FILE = 0x40401,
            ERR_MODIFICATION_MISSING = 0x40402,
            ERR_CANNOT_CALL_GETSTATUS = 0x40403,
            ERR_SEARCH_ERROR = 0x40404,
            ERR_SEARCH_CONTROL_ERROR = 0x40405,
            ERR_CANNOT_GET_RESULT_FILENAME = 0x40406,
            ERR_SEARCH_NOT_COMPLETED = 0x40407,
            ERR_CANNOT_DOWNLOAD_SEARCH = 0x40408,
            ERR_SERVER_LOGIN_FAILED = 0x40409,
            ERR_MISSING_INSTRUMENT = 0x4040A,
            ERR_MISSING_ENZYME = 0x4040B,
            ERR_NOT_LOGGED_IN = 0x4040C,
            /// <summary>
            /// Maps to 4, so falling back to a cached status is reported at the info level.
            /// </summary>
            LOG_USING_CACHED_SERVER_STATUS = 0x4040D,
            DB1_FETCHING_MASCOT_PARAMETERS = 0x4040E,
            DB1_LOGGED_IN = 0x4040F,
            LOG_GETTING_CONFIG_FILE = 0x40410,
            LOG_SUBMITTED_SEARCH = 0x40411,
            LOG_TASKID = 0x40412,
            LOG_ABORTING_SEARCH = 0x40413,
            LOG_COMPLETED_ALL_SUBTASKS = 0x40414,
            /// <summary>
            /// A warning (2), unlike ERR_CANNOT_CALL_GETSTATUS in the same block, which is fatal
            /// (1).
            /// </summary>
            ERR_FAILED_TO_GET_STATUS = 0x40415,
            LOG_DOWNLOADING_SEARCH = 0x40416,
            /// <summary>
            /// ERR_PERCOLATOR_NOT_AVAILABLE, ERR_SET_SRCH_PRIORITY_FAILED and ERR_KILL_SRCH_FAILED
            /// are all warnings (2).
            /// </summary>
            ERR_PERCOLATOR_NOT_AVAILABLE = 0x40417,
            ERR_SET_SRCH_PRIORITY_FAILED = 0x40418,
            ERR_KILL_SRCH_FAILED = 0x40419,
            /// <summary>
            /// Fatal (1) and a separate number from ERR_TASKID_NOT_FOUND (0x40203), so a caller
            /// comparing numbers can tell the two apart.
            /// </summary>
            ERR_UNKNOWN_TASKID = 0x4041A,
            /// <summary>
            /// Both quant-method count codes are fatal (1).
            /// </summary>
            ERR_TOO_MANY_QUANT_METHODS = 0x4041B,
            ERR_TOO_FEW_QUANT_METHODS = 0x4041C,
            ERR_CONFIG_FILES_UNAVAILABLE = 0x4041D,
            LOG_UPDATED_SCHEMA_FILE = 0x4041E,
            LOG_DISABLING_IM_EXPORT = 0x4041F,
            /*********************************** MSQuant.cpp *******************************************/

            ERR_QUANT_SOURCES_MISMATCH = 0x40500,
            /// <summary>
            /// The 0x405 block mixes levels: ERR_QUANT_SOURCES_MISMATCH and
            /// ERR_QUANT_NO_RESULT_SELECTED are fatal (1), while ERR_NOT_QUANT_RESULT and
            /// ERR_NOT_MS1_QUANT_RESULT are warnings (2).
            /// </summary>
            ERR_QUANT_NO_RESULT_SELECTED = 0x40501,
            ERR_NOT_QUANT_RESULT = 0x40502,
            ERR_NOT_MS1_QUANT_RESULT = 0x40503,
            LOG_EXTRACTING_MS2_QUANT_PKL = 0x40504,
            LOG_EXISTING_MS1_QUANT_FILES = 0x40505,
            /// <summary>
            /// A warning (2), while ERR_LOAD_QUANT_FAILED two entries below is fatal (1).
            /// </summary>
            ERR_LOAD_REPLICATE_SUBPROJECT = 0x40506,
            DB1_RATIO_NORMALISATION_BASE = 0x40507,
            ERR_LOAD_QUANT_FAILED = 0x40508,
            DB1_QUANT_SETTING_USED = 0x40509,
            LOG_QUANT_METHODS_NOT_COMPATIBLE = 0x4050A,
            DB1_QUANT_SETTINGS_CHANGED = 0x4050B,
            LOG_SETTING_EXISTING_RESULTS = 0x4050C,
            ERR_PROTOCOL_NOT_SUPPORTED = 0x4050D,
            ERR_REPLICATE_COMPONENTS_ERROR = 0x4050E,
            /*********************************** MSResult.cpp ******************************************/

            ERR_LIBRARY_MOD_UNAVAILABLE = 0x40600,
            /// <summary>
            /// In the 0x406 block, ERR_LIBRARY_MOD_UNAVAILABLE and ERR_NO_PROTEIN are both warnings
            /// (2).
            /// </summary>
            ERR_NO_PROTEIN = 0x40601,
            DB1_CREATING_RESFILE = 0x40602,
            DB3_SEARCH_DISPLAY_SETTINGS = 0x40603,
            /// <summary>
            /// ERR_CANNOT_MERGE_SEARCHES is a warning (2), while ERR_SEARCH_ALREADY_LOADING below
            /// it is fatal (1).
            /// </summary>
            ERR_CANNOT_MERGE_SEARCHES = 0x40604,
            ERR_SEARCH_ALREADY_LOADING = 0x40605,
            /// <summary>
            /// Both flag codes map to 8, debug level 1, even though they carry the LOG_ prefix.
            /// </summary>
            LOG_MSPARSER_FLAGS_1 = 0x40606,
            LOG_MSPARSER_FLAGS_2 = 0x40607,
            DB1_SRCH_DISPLAY_PARAM_CHANGED = 0x40608,
            /*********************************** network.cpp *******************************************/

            ERR_HTTP_ERROR_CODE = 0x40700,
            /// <summary>
            /// In the 0x407 block, ERR_HTTP_ERROR_CODE and ERR_DOWNLOAD_FAILED are fatal, the DB1
            /// and DB2 codes are 8 and 16, and LOG_ENABLING_REMOTE_DOWNLOAD is 4.
            /// </summary>
            ERR_DOWNLOAD_FAILED = 0x40701,
            DB1_DOWNLOADING_REMOTE_FILE = 0x40702,
            DB1_PROXY_SERVER = 0x40703,
            DB2_SERVER_RESPONSE_TEXT = 0x40704,
            LOG_ENABLING_REMOTE_DOWNLOAD = 0x40705,
            /*********************************** Miscellaneous *****************************************/

            ERR_MISMATCH_DENOVO_QUERY_PKLST = 0x40800,
            ERR_INVALID_PRECURSOR_INDEX = 0x40801,
            ERR_INCORRECT_COM_THREAD = 0x40802,
            ERR_PEAKLIST_EXPORT_FAILED = 0x40803,
            ERR_MDRO_REQUIRED_PARAMETER_MISSING = 0x40804,
            ERR_COM_EXCEPTION = 0x40805,
            /// <summary>
            /// Fatal (1).
            /// </summary>
            ERR_MDRO_SCAN_POOL_EMPTY = 0x40806,
            ERR_PROC_OPTS_MISSING = 0x40807,
            ERR_DS_COULDNOTBEVERIFIED = 0x40808,
            /// <summary>
            /// ERR_MDRO_INFO through ERR_MDRO_DEBUG3 map to 4, 8, 16 and 32, the same levels as
            /// ERR_INFO through ERR_DEBUG3, so each non-error level also has a code of its own in
            /// the MDRO range.
            /// </summary>
            ERR_MDRO_INFO = 0x40809,
            ERR_MDRO_DEBUG1 = 0x4080A,
            ERR_MDRO_DEBUG2 = 0x4080B,
            ERR_MDRO_DEBUG3 = 0x4080C,
            LOG_PROC_OPTS_DIFFER = 0x4080D,
            ERR_MDRO_DATA_NOT_MSE = 0x4080E,
            DB3_RELEASING_MDRO_OBJECT = 0x4080F,
            DB1_NO_PERCOLATOR_RESULTS = 0x40810,
            LOG_UPDATE_DATASOURCE_COLL_SPEC = 0x40811,
            ERR_INSUFFICIENT_PKL_INFORMATION = 0x40812,
            /// <summary>
            /// Fatal (1).
            /// </summary>
            ERR_MDRO_OPEN_PERMISSION_DENIED = 0x40813,
            DB2_BYTES_WRITTEN_TO_STREAM = 0x40814,
            /// <summary>
            /// The only WRN_ name in this block; it maps to 2, a warning.
            /// </summary>
            WRN_LOCKSPRAY_MISMATCH = 0x40815,
            /*********************************** masterdenovo.cpp ***************************************/

            ERR_DENOVO_MISSING_CHARGE_STATE = 0x40900,
            /// <summary>
            /// DB3_LOG_DENOVO_PEAK maps to 32 and DB1_LOG_DENOVO_RESULT to 8.
            /// </summary>
            DB3_LOG_DENOVO_PEAK = 0x40901,
            DB1_LOG_DENOVO_RESULT = 0x40902,
            LOG_NOENZYME_DROP_SPECIFIC = 0x40903,
            /*********************************** xicdataset.cpp ****************************************/

            LOG_XIC_INIT = 0x41000,
            /// <summary>
            /// After the 0x409 block the numbering steps to 0x41000 rather than 0x40A00, so 0x40A00
            /// to 0x40FFF stay unused, and the later blocks (0x41100, 0x41200, 0x41300, 0x41400)
            /// keep the 0x100 step from there.
            /// </summary>
            LOG_XIC_ONE_SCAN = 0x41001,
            LOG_XIC_SKIP_SCAN = 0x41002,
            DB1_XIC_CENTROID = 0x41003,
            /*********************************** masterdaemon.cpp ***************************************/

            ERR_FAILED_TO_REMOVE_LOGGER = 0x41100,
            /// <summary>
            /// Separate from the MasterDaemon block at 0x404. ERR_FAILED_TO_REMOVE_LOGGER is a
            /// warning (2), whereas ERR_REMOVE_LOGGER_FAILED (0x41423) is another number with
            /// severity 1.
            /// </summary>
            LOG_ADDED_FILE_LOGGER = 0x41101,
            DB3_COMPLETING_PROGRESS_ITEM = 0x41102,
            DB3_NEW_PROGRESS_ITEM_RAISED = 0x41103,
            DB2_REMOVED_PROGRESS_ITEM = 0x41104,
            LOG_CANCEL_REQUESTED = 0x41105,
            /*********************************** msapp.cpp **********************************************/

            ERR_UNIMOD_SCHEMA_MISSING = 0x41200,
            /// <summary>
            /// ERR_UNIMOD_SCHEMA_MISSING is a warning (2), while ERR_MISSING_XML_SCHEMA_DIRECTORY
            /// is fatal (1).
            /// </summary>
            ERR_MISSING_XML_SCHEMA_DIRECTORY = 0x41201,
            ERR_RST_FILE_MISSING = 0x41202,
            LOG_STARTING_UP = 0x41203,
            LOG_ENVIRONMENT_SETTING = 0x41204,
            /// <summary>
            /// Fatal (1); the LOG_ codes around it are 4.
            /// </summary>
            ERR_STARTUP_FAILED = 0x41205,
            DB3_REGISTRY_VALUE = 0x41206,
            /// <summary>
            /// A warning (2).
            /// </summary>
            ERR_REGISTRY_KEY_NOT_AVAILABLE = 0x41207,
            /*********************************** child_process.cpp **************************************/

            ERR_CRASH = 0x41208,
            /// <summary>
            /// These child-process codes have no block of their own; they continue at 0x41208
            /// inside the 0x412 block. C# accepts duplicate enum values without complaint, so a new
            /// msapp code given 0x41208 would silently become another name for ERR_CRASH. All four
            /// codes here are fatal (1).
            /// </summary>
            ERR_DUMPFILE_CREATE_FAILED = 0x41209,
            ERR_PROCESS_START_FAILED = 0x4120A,
            ERR_SHUTDOWN = 0x4120B,
            /*********************************** reportsctrip.cpp ***************************************/

            DEBUG_REPORTSCRIPT_STDOUT = 0x41300,
            /// <summary>
            /// In the 0x413 block, ERR_REPORSCRIPT_ERROR and ERR_REPORT_XML_INVALID are fatal (1);
            /// DEBUG_REPORTSCRIPT_STDOUT and both DB3 codes are 32.
            /// </summary>
            ERR_REPORSCRIPT_ERROR = 0x41301,
            DB3_REPORTSCIPT_DETAILS = 0x41302,
            ERR_REPORT_XML_INVALID = 0x41303,
            DB3_REPORT_OPTS = 0x41304,

            /*********************************** mascotutil.cpp *****************************************/

            /*********************************** Codes named by the callers ***************************/
            /// <summary>
            /// Other names the callers give to "no error".
            /// </summary>
            ERR_NONE = ERR_NO_ERROR,
            /// <summary>
            /// These five names and ERR_NO_ERROR are one value, 0. Formatting 0 with ToString
            /// returns one of these names, and which one is not specified, so code that shows a
            /// zero code or looks it up by name has to accept any of them; ErrorSeverities_e gives
            /// all six names 0, so the lookup result is the same whichever name comes back.
            /// </summary>
            NO_ERROR = ERR_NO_ERROR,
            NO_ERROR_CODE = ERR_NO_ERROR,
            SUCCESS = ERR_NO_ERROR,
            noError = ERR_NO_ERROR,
            /// <summary>
            /// From here the values run one after another from 0x41400 to 0x4145D. The names keep
            /// the callers' own spellings and casings, and each has a severity of the same name in
            /// ErrorSeverities_e.
            /// </summary>
            ADD_NEW_PROJECT_FROM_EXTERNAL = 0x41400,
            APPLICATION_ERROR = 0x41401,
            APPLICATION_MISC_MESSAGES = 0x41402,
            CONSOLE_INITIALISE_SETTING = 0x41403,
            CONSOLE_XSDFILE_MISSING = 0x41404,
            DB1_CREATING_RESFILE_CACHE = 0x41405,
            DB1_EXTRACT_RESFILE_CACHE = 0x41406,
            DB1_STREAM_ALREADY_EXISTS = 0x41407,
            DB3_LOG_PROJECT_STREAM_LOAD = 0x41408,
            DENOVO_TOOLBOX_ONLY = 0x41409,
            DSTILL_FORMATOPTIONS_DISPLAY_CHANGED = 0x4140A,
            ERROR_DENOVO_UNASSIGNEDRANGE_FAILURE = 0x4140B,
            ERROR_M_FORMATOPT_CANCELLED = 0x4140C,
            ERROR_M_SETTINGS_CHANGE_QUANT_NEEDS_RELOAD = 0x4140D,
            ERROR_RESULTFILE_EXPORT = 0x4140E,
            ERRS_FRACTION_VALUES_MUST_BE_NUMERIC = 0x4140F,
            ERR_CANNOT_RECONNECT_TASKID = 0x41410,
            ERR_CORRUPT_QUANT_RESULT_FILE = 0x41411,
            ERR_DATAFILE_PARSE_FAILED = 0x41412,
            ERR_DENOVO_ENZYME_NOT_FOUND = 0x41413,
            ERR_DENOVO_MISSING_CHARGES = 0x41414,
            ERR_DENOVO_NO_INSTRUMENT = 0x41415,
            ERR_FAILED_LOGIN_TO_MASCOT = 0x41416,
            ERR_INVALID_QUANT_COMPONENT_SETTINGS = 0x41417,
            ERR_LOGGING_TO_FILE = 0x41418,
            ERR_MDRO_OPENING_PROJECT_FILE = 0x41419,
            ERR_MDRO_OPEN_PROJECT = 0x4141A,
            ERR_MDRO_PROJECT_LOST_MUTEX = 0x4141B,
            ERR_MSPARSER_ERROR = 0x4141C,
            ERR_NO_LOGGING = 0x4141D,
            ERR_NO_RADAR_DATA = 0x4141E,
            ERR_OPENING_DATAFILE = 0x4141F,
            ERR_OPENING_FILE = 0x41420,
            ERR_OPERATION_NOT_SUPPORTED = 0x41421,
            ERR_PROJECT_INVALID = 0x41422,
            ERR_REMOVE_LOGGER_FAILED = 0x41423,
            ERR_UNKNOWN = 0x41424,
            ERR_WFH_TREE = 0x41425,
            E_INVALID_VALUE_FOR_MODIFICATION = 0x41426,
            E_PRODUCT_NOT_REGISTERED_ERROR = 0x41427,
            FOUND_REGISTRY_SETTING = 0x41428,
            /// <summary>
            /// Fatal (1), like ERR_UNKNOWN.
            /// </summary>
            Failure = 0x41429,
            GENERAL_APP_STARTUP = 0x4142A,
            GENERAL_KEY_VALUE = 0x4142B,
            GUI_SEARCH_TREE = 0x4142C,
            IDS_ERROR_DISTILLERAPI_TABLES_POPULATETABLEDATA = 0x4142D,
            IDS_ERR_PURIFIERTABLE_BADCOLUMNNAME = 0x4142E,
            IDS_HARVESTEREXPORTPEAKLISTS = 0x4142F,
            IDS_PEAKS_LACK_1OVERK0_NEW_MASCOT = 0x41430,
            IDS_SETSEARCHPRIORITYNOTONSERVER = 0x41431,
            INITIALISATION_SUCCEEDED = 0x41432,
            INVALID_DATA_SOURCE = 0x41433,
            JerichoFilenameNotPresent = 0x41434,
            LOG_INTERNAL_MESSAGE = 0x41435,
            MASCOT_APPLICATION = 0x41436,
            MASCOT_CONFIG_MISSING = 0x41437,
            MASCOT_SERVER_CONFIG_FILES_UNAVAILABLE = 0x41438,
            MASPURIFIER_UNCLASSIFIED_ERROR = 0x41439,
            MDROVERIFICATIONFAILED_SKIP = 0x4143A,
            MISSING_REGISTRY_SETTING = 0x4143B,
            MSMS_QUANT_DEBUG = 0x4143C,
            MSMS_QUANT_FAILURE = 0x4143D,
            MSMS_QUANT_PROGRESS = 0x4143E,
            /// <summary>
            /// Maps to 4, so a user abort is reported at the info level, not as an error.
            /// </summary>
            MSPURIFIER_OPERATION_ABORTED_BY_USER = 0x4143F,
            NODE_REQUIRED_ATTRIBUTE_MISSING = 0x41440,
            NO_WRITE_PERMISSION = 0x41441,
            OPERATION_QUEUED = 0x41442,
            PEPTIDE_SELECT = 0x41443,
            PF_GENERIC_APP_CLOSE = 0x41444,
            PROFILING_TIME = 0x41445,
            PROFILING_WAIT_TIME = 0x41446,
            PROG_EXPLORERTREESEARCH = 0x41447,
            PURIFIERERROR_XIC_CALC = 0x41448,
            PURIFIERMANAGER_GENERAL_FAILURE = 0x41449,
            PURIFIERMANAGER_TASK_NOT_FOUND = 0x4144A,
            PURIFIER_CHILD_NODE_SORT_IGNORED = 0x4144B,
            PeakDetectionCheckingpeaklists = 0x4144C,
            PeakDetectionMgfIonMobilityExportUnavailable = 0x4144D,
            PrintingPage = 0x4144E,
            Purifier_UTRACE_MODULE_AUTO = 0x4144F,
            QUANTITATION_TOOLBOX_ONLY = 0x41450,
            QUAN_NORESULTS = 0x41451,
            QUAN_REPORT_XLW_SCRIPT_MISSING = 0x41452,
            QUAN_XML_TYPE_NOT_SUPPORTED = 0x41453,
            RawFilenameNotPresent = 0x41454,
            TREE_SEARCH = 0x41455,
            UNABLE_TO_OPEN_PROJECT_FILE = 0x41456,
            UNSUPPORTED_QUANTITATION_PROTOCOL = 0x41457,
            USER_NO_PREFERENCES = 0x41458,
            USER_SYSTEM_CONFIGURATION_WIN7COMPAT = 0x41459,
            WRAPPER_MS_2arg_RES_QUANT_READ = 0x4145A,
            WRN_CANT_READ = 0x4145B,
            badParameterPair = 0x4145C,
            /// <summary>
            /// Severity 1, but a different number (0x4145D) from ERR_INVALID_PARAMETER (0x40304),
            /// so the two do not compare equal.
            /// </summary>
            invalidParameter = 0x4145D,

            /// <summary>
            /// 0x7FFFffff equals int.MaxValue, 2147483647, the largest value of the enum's int base
            /// type, so every other code lies below it. Hex digits are case-insensitive, so the
            /// mixed case does not change the value.
            /// </summary>
            ERR_MSP_LASTONE = 0x7FFFffff,
        }

        /// <summary>
        /// Interface combining <see cref="ErrorHandler"/> and <see cref="MDROEventHandler"/>
        /// </summary>
        public interface ErrorHandler
        {
            #region loggingmonitor
            // Required by Percolator
            void setLoggingMonitor(ms_loggingmonitor monitor);
            /// <summary>
            /// The read side of setLoggingMonitor. The same monitor type supplies the Level_e
            /// values that getErrorSeverity returns.
            /// </summary>
            ms_loggingmonitor getLoggingMonitor();
            #endregion

            #region errorhandler

            bool isValid();
            /// <summary>
            /// Returns an int, so compare it against a code by casting; for example
            /// (int)ErrorCodes_e.ERR_FILE_MISSING is 0x40300, which is 262912. A result of 0 is
            /// ERR_NO_ERROR.
            /// </summary>
            int getLastError();
            string getLastErrorString();
            /// <summary>
            /// The count of stored entries; use it with the num argument of the indexed getters
            /// below.
            /// </summary>
            int getNumberOfErrors();
            /// <summary>
            /// A num of -1 selects the default entry, and getErrorNumber and getErrorString read
            /// the same entry in the same way.
            /// </summary>
            ms_loggingmonitor.Level_e getErrorSeverity(int num = -1);
            /// <summary>
            /// Clear all errors contained in the message list.
            /// </summary>
            void clearAllErrors();
            /// <summary>
            /// getErrorNumber returns the int code of an entry and getErrorString returns that
            /// entry's text, selected by the same num.
            /// </summary>
            int getErrorNumber(int num = -1);
            string getErrorString(int num = -1);
            /// <summary>
            /// When combine-repeats is set, repeated identical messages may be merged into one
            /// entry.
            /// </summary>
            bool isCombineRepeats();
            void setCombineRepeats(bool flag);

            /// <summary>
            /// The substitutions are placed into the text of the message that belongs to the code;
            /// the string overload supplies the text directly instead.
            /// </summary>
            void addError(ErrorCodes_e ec, params object[] substitutions);
            /// <summary>
            /// A call with one string argument binds to this overload rather than to the params
            /// one, because C# prefers the non-expanded form. To pass a single string as a
            /// substitution, wrap it in an object[].
            /// </summary>
            void addError(ErrorCodes_e ec, string message);
            #endregion

            #region mdroeventhandler
            /// <summary>
            /// The message and context ids are plain Int32 values, not ErrorCodes_e members, and
            /// the level comes from mdroapi's own mdroLogLevel_e enum rather than
            /// ErrorSeverities_e.
            /// </summary>
            void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity,
                               Int32 lMsgId,
                               String sMessage,
                               Int32 lContextId);
            #endregion
        }

        /// <summary>
        /// Severity for each code, matched by name with ErrorCodes_e. 1 = fatal, 2 = warning, 4 =
        /// info, 8/16/32 = debug levels 1 to 3. Because the enum holds duplicate values, converting
        /// a number back to a name is ambiguous, so look up by name only.
        /// </summary>
        public enum ErrorSeverities_e
        {
            /// <summary>
            /// The entries are not in the order of ErrorCodes_e, and many share a value. Every
            /// non-zero level is a single bit: 1, 2, 4, 8, 16 or 32. Example: ERR_MDRO_WARNING is
            /// 0x40005 in ErrorCodes_e, and its name here gives 2, a warning.
            /// </summary>
            ERR_NO_ERROR = 0,
            ERR_MSPARSER_FATAL_ERROR = 1,
            ERR_MSPARSER_WARNING = 2,
            ERR_MSQUANTLIB_FATAL_ERROR = 1,
            ERR_MSQUANTLIB_WARNING = 2,
            ERR_MDRO_FATAL_ERROR = 1,
            ERR_MDRO_WARNING = 2,
            ERR_DENOVO_FATAL_ERROR = 1,
            ERR_DENOVO_WARNING = 2,
            ERR_QUANT_SOURCES_MISMATCH = 1,
            ERR_QUANT_NO_RESULT_SELECTED = 1,
            ERR_TASKID_NOT_FOUND = 1,
            ERR_RAWFILE_MISSING = 1,
            ERR_SUBPROJECT_MISSING = 1,
            ERR_UNIMOD_SCHEMA_MISSING = 2,
            ERR_SELECTED_SEARCH_INVALID = 1,
            ERR_INCORRECT_PROJECT = 1,
            ERR_FILE_MISSING = 1,
            ERR_CANT_DOWNLOAD_CONFIG = 2,
            ERR_FAILED_TO_LOAD_CONFIG_FILE = 1,
            ERR_MODIFICATION_MISSING = 1,
            ERR_INVALID_PEAKLIST_INDEX = 1,
            ERR_QUANT_TOOLBOX_NOT_LICENSED = 1,
            ERR_MSMS_PROCESSING_NOT_LICENSED = 1,
            ERR_PMF_PROCESSING_NOT_LICENSED = 1,
            ERR_CANNOT_CALL_GETSTATUS = 1,
            ERR_SEARCH_ERROR = 1,
            ERR_SEARCH_CONTROL_ERROR = 1,
            ERR_CANNOT_GET_RESULT_FILENAME = 1,
            ERR_SEARCH_NOT_COMPLETED = 1,
            ERR_CANNOT_DOWNLOAD_SEARCH = 1,
            ERR_RAWFILE_SAMPLE_IDX_MISMATCH = 1,
            ERR_CORE_NOT_LICENSED = 1,
            ERR_MISSING_XML_ELEMENT = 1,
            ERR_MISSING_XML_ATTRIBUTE = 1,
            /// <summary>
            /// A warning (2), unlike the other lookup failures around it, which are fatal.
            /// </summary>
            ERR_SUBSEARCH_NOT_FOUND = 2,
            ERR_WRONG_CONSTRUCTOR = 1,
            ERR_MISMATCH_RAW_DATA_FORMAT = 1,
            ERR_MDRO_PROJECT_NOT_OPEN = 1,
            ERR_MDRO_MISSING_STREAM = 2,
            ERR_UNKNOWN_PARAMETER = 2,
            ERR_INVALID_PARAMETER = 1,
            ERR_INVALID_PARAMETER_VALUE = 1,
            ERR_MISSING_XML_SCHEMA_DIRECTORY = 1,
            ERR_TASKID_NOT_ASSOCIATED = 1,
            ERR_SERVER_LOGIN_FAILED = 1,
            ERR_NOT_QUANT_RESULT = 2,
            ERR_NOT_MS1_QUANT_RESULT = 2,
            ERR_MISSING_INSTRUMENT = 1,
            ERR_MISSING_ENZYME = 1,
            ERR_MISMATCH_DENOVO_QUERY_PKLST = 1,
            ERR_SEARCH_TOOLBOX_NOT_LICENSED = 1,
            ERR_INVALID_PRECURSOR_INDEX = 1,
            ERR_HTTP_ERROR_CODE = 1,
            ERR_PROJECT_MISMATCH = 1,
            ERR_INCORRECT_COM_THREAD = 1,
            ERR_MISSING_PARAMETER = 1,
            ERR_PEAKLIST_EXPORT_FAILED = 1,
            ERR_MDRO_REQUIRED_PARAMETER_MISSING = 1,
            ERR_INCONSISTENT_PROJECT_SETTINGS = 1,
            ERR_CANNOT_OPEN_FILE = 1,
            ERR_CORRUPT_CDB_CACHE_FILE = 1,
            ERR_NO_PROTEIN = 2,
            ERR_NOT_LOGGED_IN = 1,
            ERR_DOWNLOAD_FAILED = 1,
            ERR_COM_EXCEPTION = 1,
            ERR_DENOVO_MISSING_CHARGE_STATE = 1,
            ERR_LIBRARY_MOD_UNAVAILABLE = 2,
            /// <summary>
            /// The XIC per-scan messages are given debug level 2 (16) even though their names carry
            /// LOG_; this is to keep them out of normal log output.
            /// </summary>
            LOG_XIC_INIT = 4,
            /// <summary>
            /// Fatal (1), placed among the XIC entries; its position does not matter because the
            /// lookup is by name.
            /// </summary>
            ERR_MDRO_SCAN_POOL_EMPTY = 1,
            LOG_XIC_ONE_SCAN = 16,
            LOG_XIC_SKIP_SCAN = 16,
            ERR_UNKNOWN_UNIT_USING_DEFAULT = 2,
            ERR_PROC_OPTS_MISSING = 1,
            ERR_DS_COULDNOTBEVERIFIED = 1,
            ERR_RST_FILE_MISSING = 2,
            ERR_UNKNOWN_CV_ACCESSION = 1,
            /// <summary>
            /// 4, the info level, and not the 32 that the other DB3 names get.
            /// </summary>
            DB3_REGISTRY_VALUE = 4,
            ERR_FAILED_TO_REMOVE_LOGGER = 2,
            LOG_ADDED_FILE_LOGGER = 4,
            LOG_STARTING_UP = 4,
            LOG_ENVIRONMENT_SETTING = 4,
            ERR_STARTUP_FAILED = 1,
            LOG_LOADING = 4,
            /// <summary>
            /// The same four values as ERR_INFO through ERR_DEBUG3 further down.
            /// </summary>
            ERR_MDRO_INFO = 4,
            ERR_MDRO_DEBUG1 = 8,
            ERR_MDRO_DEBUG2 = 16,
            ERR_MDRO_DEBUG3 = 32,
            DB3_COMPLETING_PROGRESS_ITEM = 32,
            DB2_FETCHING_PASSWORD = 16,
            DB3_NEW_PROGRESS_ITEM_RAISED = 32,
            DB2_REMOVED_PROGRESS_ITEM = 16,
            LOG_USING_CACHED_SERVER_STATUS = 4,
            DB1_FETCHING_MASCOT_PARAMETERS = 8,
            DB1_LOGGED_IN = 8,
            LOG_GETTING_CONFIG_FILE = 4,
            LOG_EXTRACTING_FILE = 4,
            DB1_CREATING_RESFILE = 8,
            DB3_SEARCH_DISPLAY_SETTINGS = 32,
            DB1_LOADING = 8,
            DB2_LOADING = 16,
            DB3_LOADING = 32,
            DB3_DISPOSING = 32,
            DB2_CALLING = 16,
            LOG_API = 4,
            LOG_APPLICATION = 4,
            DB3_LOG_DENOVO_PEAK = 32,
            DB1_LOG_DENOVO_RESULT = 8,
            LOG_SUBMITTED_SEARCH = 4,
            LOG_TASKID = 4,
            LOG_ABORTING_SEARCH = 4,
            LOG_COMPLETED_ALL_SUBTASKS = 4,
            ERR_FAILED_TO_GET_STATUS = 2,
            LOG_DOWNLOADING_SEARCH = 4,
            DB1_DOWNLOADING_REMOTE_FILE = 8,
            ERR_PERCOLATOR_NOT_AVAILABLE = 2,
            DB1_DECOMPRESSING_FILE = 8,
            ERR_CANNOT_MERGE_SEARCHES = 2,
            LOG_EXTRACTING_MS2_QUANT_PKL = 4,
            ERR_CORRUPT_CACHE_FILE = 2,
            ERR_STREAM_SAVE_FAILED = 1,
            ERR_UNKNOWN_TASKID = 1,
            LOG_CREATING_CACHE_FILE = 4,
            ERR_OPEATION_FAILED = 1,
            DB2_UPDATING_PATH = 16,
            DB3_SUBPROJECT_PATH = 32,
            ERR_OLD_SEARCH_DELETED = 2,
            ERR_PRIMARY_MISSING_CONFIG = 2,
            ERR_RESETTING_PROC_OPTS = 2,
            DB1_BUILDING_INDEX = 8,
            DB1_PROXY_SERVER = 8,
            DB2_SERVER_RESPONSE_TEXT = 16,
            DB1_LOGGING_OUT = 8,
            LOG_EXPORTING_FILE = 4,
            ERR_SET_SRCH_PRIORITY_FAILED = 2,
            ERR_KILL_SRCH_FAILED = 2,
            LOG_PROC_OPTS_DIFFER = 4,
            LOG_CANCEL_REQUESTED = 4,
            ERR_REGISTRY_KEY_NOT_AVAILABLE = 2,
            ERR_CRASH = 1,
            ERR_DUMPFILE_CREATE_FAILED = 1,
            ERR_PROCESS_START_FAILED = 1,
            DEBUG_REPORTSCRIPT_STDOUT = 32,
            ERR_REPORSCRIPT_ERROR = 1,
            DB3_REPORTSCIPT_DETAILS = 32,
            ERR_XML_SCHEMA_VALIDATION_FAILED = 1,
            ERR_REPORT_XML_INVALID = 1,
            DB3_REPORT_OPTS = 32,
            ERR_FAILED_TO_ACQUIRE_MUTEX = 1,
            ERR_VALUE_TOO_LONG = 1,
            ERR_SEARCH_ALREADY_LOADING = 1,
            ERR_INCORRECT_VERSION = 1,
            ERR_INCORRECT_EXECUTABLE = 1,
            ERR_TOO_MANY_QUANT_METHODS = 1,
            ERR_TOO_FEW_QUANT_METHODS = 1,
            DB1_CREATING_LOOKUP = 8,
            ERR_SHUTDOWN = 1,
            ERR_INCORRECT_FILE_FORMAT = 1,
            ERR_CONFIG_FILES_UNAVAILABLE = 1,
            DB1_RECOVERING_SEARCH_RESULT = 8,
            LOG_EXISTING_MS1_QUANT_FILES = 4,
            ERR_MDRO_DATA_NOT_MSE = 1,
            DB3_RELEASING_MDRO_OBJECT = 32,
            DB1_AGGREGATION_EXCEPTION = 8,
            /// <summary>
            /// 8, debug level 1, despite the LOG_ prefix.
            /// </summary>
            LOG_MSPARSER_FLAGS_1 = 8,
            LOG_MSPARSER_FLAGS_2 = 8,
            ERR_LOAD_REPLICATE_SUBPROJECT = 2,
            LOG_UPDATED_SCHEMA_FILE = 4,
            LOG_ENABLING_REMOTE_DOWNLOAD = 4,
            DB1_RATIO_NORMALISATION_BASE = 8,
            DB1_NO_PERCOLATOR_RESULTS = 8,
            LOG_TASKID_ALREADY_PRESENT = 4,
            DB2_SAVING_PEAKLISTS_FROM_TEMP = 16,
            DB2_SAVING_PEAKLISTS_FROM_COLL = 16,
            LOG_UPDATE_DATASOURCE_COLL_SPEC = 4,
            LOG_DISABLING_IM_EXPORT = 4,
            ERR_INSUFFICIENT_PKL_INFORMATION = 1,
            ERR_MDRO_OPEN_PERMISSION_DENIED = 1,
            ERR_INCORRECT_LIBRARY_VERSION = 1,
            ERR_LOAD_QUANT_FAILED = 1,
            DB2_BYTES_WRITTEN_TO_STREAM = 16,
            DB1_QUANT_SETTING_USED = 8,
            LOG_QUANT_METHODS_NOT_COMPATIBLE = 4,
            DB1_QUANT_SETTINGS_CHANGED = 8,
            DB1_SRCH_DISPLAY_PARAM_CHANGED = 8,
            WRN_LOCKSPRAY_MISMATCH = 2,
            LOG_SETTING_EXISTING_RESULTS = 4,
            ERR_PROTOCOL_NOT_SUPPORTED = 1,
            ERR_REPLICATE_COMPONENTS_ERROR = 1,
            LOG_NOENZYME_DROP_SPECIFIC = 4,
            DB1_XIC_CENTROID = 8,
            /// <summary>
            /// One entry for each level in ascending bit order; with ERR_NO_ERROR at 0, these cover
            /// every value used in this enum.
            /// </summary>
            ERR_FATAL = 1,
            ERR_WARNING = 2,
            ERR_INFO = 4,
            ERR_DEBUG1 = 8,
            ERR_DEBUG2 = 16,
            ERR_DEBUG3 = 32,
            /// <summary>
            /// The callers' codes start here, matching ErrorCodes_e from 0x41400 onward.
            /// </summary>
            ADD_NEW_PROJECT_FROM_EXTERNAL = 4,
            APPLICATION_ERROR = 1,
            APPLICATION_MISC_MESSAGES = 4,
            CONSOLE_INITIALISE_SETTING = 4,
            CONSOLE_XSDFILE_MISSING = 1,
            DB1_CREATING_RESFILE_CACHE = 8,
            DB1_EXTRACT_RESFILE_CACHE = 8,
            DB1_STREAM_ALREADY_EXISTS = 8,
            DB3_LOG_PROJECT_STREAM_LOAD = 32,
            DENOVO_TOOLBOX_ONLY = 2,
            DSTILL_FORMATOPTIONS_DISPLAY_CHANGED = 4,
            ERROR_DENOVO_UNASSIGNEDRANGE_FAILURE = 1,
            ERROR_M_FORMATOPT_CANCELLED = 2,
            ERROR_M_SETTINGS_CHANGE_QUANT_NEEDS_RELOAD = 2,
            ERROR_RESULTFILE_EXPORT = 1,
            ERRS_FRACTION_VALUES_MUST_BE_NUMERIC = 1,
            ERR_CANNOT_RECONNECT_TASKID = 1,
            ERR_CORRUPT_QUANT_RESULT_FILE = 1,
            ERR_DATAFILE_PARSE_FAILED = 1,
            ERR_DENOVO_ENZYME_NOT_FOUND = 1,
            ERR_DENOVO_MISSING_CHARGES = 1,
            ERR_DENOVO_NO_INSTRUMENT = 1,
            ERR_FAILED_LOGIN_TO_MASCOT = 1,
            ERR_INVALID_QUANT_COMPONENT_SETTINGS = 1,
            ERR_LOGGING_TO_FILE = 1,
            ERR_MDRO_OPENING_PROJECT_FILE = 1,
            ERR_MDRO_OPEN_PROJECT = 1,
            ERR_MDRO_PROJECT_LOST_MUTEX = 1,
            ERR_MSPARSER_ERROR = 1,
            ERR_NO_LOGGING = 2,
            ERR_NO_RADAR_DATA = 2,
            ERR_OPENING_DATAFILE = 1,
            ERR_OPENING_FILE = 1,
            ERR_OPERATION_NOT_SUPPORTED = 1,
            ERR_PROJECT_INVALID = 1,
            ERR_REMOVE_LOGGER_FAILED = 1,
            ERR_UNKNOWN = 1,
            ERR_WFH_TREE = 1,
            E_INVALID_VALUE_FOR_MODIFICATION = 1,
            E_PRODUCT_NOT_REGISTERED_ERROR = 1,
            FOUND_REGISTRY_SETTING = 4,
            Failure = 1,
            GENERAL_APP_STARTUP = 4,
            GENERAL_KEY_VALUE = 4,
            GUI_SEARCH_TREE = 4,
            IDS_ERROR_DISTILLERAPI_TABLES_POPULATETABLEDATA = 1,
            IDS_ERR_PURIFIERTABLE_BADCOLUMNNAME = 1,
            IDS_HARVESTEREXPORTPEAKLISTS = 4,
            IDS_PEAKS_LACK_1OVERK0_NEW_MASCOT = 2,
            IDS_SETSEARCHPRIORITYNOTONSERVER = 2,
            INITIALISATION_SUCCEEDED = 4,
            INVALID_DATA_SOURCE = 1,
            JerichoFilenameNotPresent = 1,
            LOG_INTERNAL_MESSAGE = 4,
            MASCOT_APPLICATION = 4,
            MASCOT_CONFIG_MISSING = 1,
            MASCOT_SERVER_CONFIG_FILES_UNAVAILABLE = 1,
            MASPURIFIER_UNCLASSIFIED_ERROR = 1,
            MDROVERIFICATIONFAILED_SKIP = 2,
            MISSING_REGISTRY_SETTING = 2,
            MSMS_QUANT_DEBUG = 8,
            MSMS_QUANT_FAILURE = 1,
            MSMS_QUANT_PROGRESS = 4,
            /// <summary>
            /// 4, so a user abort reads as information rather than as a failure.
            /// </summary>
            MSPURIFIER_OPERATION_ABORTED_BY_USER = 4,
            NODE_REQUIRED_ATTRIBUTE_MISSING = 1,
            NO_WRITE_PERMISSION = 1,
            OPERATION_QUEUED = 4,
            PEPTIDE_SELECT = 4,
            PF_GENERIC_APP_CLOSE = 4,
            PROFILING_TIME = 4,
            PROFILING_WAIT_TIME = 4,
            PROG_EXPLORERTREESEARCH = 4,
            PURIFIERERROR_XIC_CALC = 1,
            PURIFIERMANAGER_GENERAL_FAILURE = 1,
            PURIFIERMANAGER_TASK_NOT_FOUND = 1,
            PURIFIER_CHILD_NODE_SORT_IGNORED = 4,
            PeakDetectionCheckingpeaklists = 4,
            PeakDetectionMgfIonMobilityExportUnavailable = 2,
            PrintingPage = 4,
            Purifier_UTRACE_MODULE_AUTO = 4,
            QUANTITATION_TOOLBOX_ONLY = 2,
            QUAN_NORESULTS = 1,
            QUAN_REPORT_XLW_SCRIPT_MISSING = 1,
            QUAN_XML_TYPE_NOT_SUPPORTED = 1,
            RawFilenameNotPresent = 1,
            TREE_SEARCH = 4,
            UNABLE_TO_OPEN_PROJECT_FILE = 1,
            UNSUPPORTED_QUANTITATION_PROTOCOL = 1,
            USER_NO_PREFERENCES = 2,
            USER_SYSTEM_CONFIGURATION_WIN7COMPAT = 2,
            WRAPPER_MS_2arg_RES_QUANT_READ = 1,
            WRN_CANT_READ = 2,
            badParameterPair = 1,
            invalidParameter = 1,
            /// <summary>
            /// All five alternative names for no error map to 0, like ERR_NO_ERROR.
            /// </summary>
            ERR_NONE = 0,
            NO_ERROR = 0,
            NO_ERROR_CODE = 0,
            SUCCESS = 0,
            noError = 0,
            /// <summary>
            /// The end marker has a fatal severity.
            /// </summary>
            ERR_MSP_LASTONE = 1,
            // The information level (ms_loggingmonitor LOGINFO), for codes with no severity of their own.
            INFORMATION = 4
        }

        /// <summary>
        /// MDRO failures reported as negative 32-bit HRESULT values, used so they can be compared
        /// directly with the HRESULT of an exception.
        /// </summary>
        internal enum MDROErrorCodes_e
        {
            /// <summary>
            /// Negative int values, so they compare directly with Exception.HResult, which is an
            /// int. For example, -2147219346 is the signed form of 2147747950, since 4294967296 -
            /// 2147219346 = 2147747950. Being internal, this enum can be used only inside this
            /// assembly.
            /// </summary>
            PeakChargeStateNotDefined = -2147219346,
            StreamMissing = -2147220426,
            UnableToOpenStream = -2147220443,
            InsufficientPeakInformation = -2147219368,
        }

        /// <summary>
        /// The same kind of HRESULT values, but stored as unsigned longs; compare them against the
        /// code as an unsigned value, except E_ITF_MDRO_PERMISSION_DENIED, which is kept in
        /// negative signed form.
        /// </summary>
        public static class MDROExceptionErrorCodes
        {
            /// <summary>
            /// These long constants are above int.MaxValue, so an int HResult never equals them
            /// unchanged; convert it first, for example with (long)(uint)hr. For example,
            /// E_ITF_MDRO_SCAN_TYPE_PARAM_REQD, 2147747850, matches an HResult of -2147219446,
            /// because -2147219446 + 4294967296 = 2147747850.
            /// </summary>
            public const long E_ITF_MDRO_SCAN_TYPE_PARAM_REQD = 2147747850L;
            public const long E_ITF_MDRO_PRE_MZRATIO_PARAM_REQD = 2147747852L;
            public const long E_ITF_MDRO_CENTROIDED_PARAM_REQD = 2147747855L;
            public const long E_ITF_MDRO_DS_PARAMS_NOT_USED = 2147747867L;
            public const long E_ITF_MDRO_DATA_ACQ_IN_PROGRESS = 2147747873L;
            public const long E_ITF_MDRO_DS_SPEC_INCOMPLETE = 2147747891L;
            public const long E_ITF_MDRO_CANT_LOAD_DS_PROVIDER = 2147747845L;
            public const long E_ITF_MDRO_INVALID_SAMPLE = 2147747844L;
            public const long E_ITF_MDRO_CANT_GET_SCAN_DATA = 2147747866L;
            public const long E_ITF_MDRO_DS_COLLN_ALREADY_OPEN = 2147747925L;
            public const long E_ITF_MDRO_DATA_NOT_MSE = 2147747949L;
            public const long E_ITF_MDRO_DS_CONTENT_VERIFY_FAILED = 2147747895L;
            public const long E_ITF_MDRO_CANT_OPEN_DS = 2147747842L;
            public const long E_ITF_MDRO_PROJECT_NOT_OPEN = 2147747897L;
            public const long E_ITF_MDRO_PROJECT_OPEN_READ_ONLY = 2147747908L;
            public const long E_ITF_MDRO_PROJECT_CANT_TAKE_CONTROL = 2147747905L;
            /// <summary>
            /// Signed negative, unlike the other constants in this class; -2147219396 and
            /// 2147747900 stand for the same 32-bit pattern.
            /// </summary>
            public const long E_ITF_MDRO_PERMISSION_DENIED = -2147219396L;
        }
    }

    namespace legacy
    {
        /// <summary>
        /// Combines and splits residues when amino-acid sequences are compacted; remain is passed
        /// by ref and returns whatever residues are left over after a split.
        /// </summary>
        public interface ICompactRule
        {
            /// <summary>
            /// Takes two residue collections and returns the combined result as one
            /// PurifierAminoAcids.
            /// </summary>
            PurifierAminoAcids Compact(PurifierAminoAcids aa1, PurifierAminoAcids aa2);
            /// <summary>
            /// Because remain is a ref parameter, the implementation can replace the caller's
            /// variable with a different collection, not only change its contents. The result is a
            /// single PurifierAminoAcid, and resTerminal is passed in by the caller.
            /// </summary>
            PurifierAminoAcid Split(string residue, string ambResidue, ref PurifierAminoAcids remain, PurifierAminoAcids aas, bool resTerminal);
            /// <summary>
            /// Like Split, but it also takes a modification string (modStr) and has no resTerminal
            /// argument.
            /// </summary>
            PurifierAminoAcid SplitModified(string residue, string modStr, string ambResidue, ref PurifierAminoAcids remain, PurifierAminoAcids aas);
        }
    }

    namespace progress
    {

        /// <summary> Defines the status of the work item</summary>
        public enum ProgressStatus
        {
            /// <summary>The work is running</summary>
            Running,
            /// <summary>The work is running and can have disabled cancel </summary>
            RunningNoCancel,
            /// <summary>The work finished normally</summary>
            Finished,
            /// <summary>The work was cancelled</summary>
            Cancelled,
            /// <summary>An error occurred</summary>
            Error,
            /// <summary>The work is not running (yet) </summary>
            Waiting,
            /// <summary>The work is running - without "cancel" button </summary>
            RunningHideCancel,
            /// <summary>The usual state of running work, with cancel: the same as Running</summary>
            Default = Running,
            // The desktop program's names for the same states.
            RUNNING = Running, StatusRunning = Running, InProgress = Running, Continue = Running, Started = Running, StepStart = Running,
            /// <summary>
            /// The seven primary states have no explicit values, so they number 0 to 6 by position
            /// (Running 0 up to RunningHideCancel 6); inserting a new state before the end would
            /// shift the later numbers, while these aliases use = and stay fixed. Because aliases
            /// share values, a switch cannot have case labels for both Running and RUNNING, and
            /// ToString on 0 may return any of these names.
            /// </summary>
            UPDATE = Running, UPDATE_UNSPECIFIED = Running, PROGRESS_STANDARD = Running, OK = Running, NONE = Running,
            /// <summary>
            /// OPEN, POPULATING and CLOSE all equal Running (0), so a status of CLOSE reads as
            /// running work, not finished work.
            /// </summary>
            Indeterminate = Running, INDETERMINATE = Running, Age = Running, OPEN = Running, POPULATING = Running, CLOSE = Running,
            /// <summary>
            /// All four of these names equal Finished (2).
            /// </summary>
            Done = Finished, Complete = Finished, Completed = Finished, FINISHED = Finished,
            // A cancel was asked for and the work is winding down: cancel can no longer be pressed.
            Cancelling = RunningNoCancel,
            /// <summary>
            /// WaitingProcessSlot equals Waiting (5) and SEVERE_ERROR equals Error (4); Cancelled
            /// and RunningHideCancel have no aliases.
            /// </summary>
            WaitingProcessSlot = Waiting,
            SEVERE_ERROR = Error
        }

        /// <summary>
        /// Progress events raised while work items run; the ProgressStatus values shown above
        /// describe the state each item is in.
        /// </summary>
        public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);
        /// <summary>
        /// Has the same sender shape as ProgressChangedEventHandler but carries
        /// PurifierProgressItemRaisedEventArgs instead of ProgressEventArgs.
        /// </summary>
        public delegate void ProgressItemRaisedEventHandler(object sender, PurifierProgressItemRaisedEventArgs e);
    }

    namespace sequencetags
    {
        /// <summary>
        /// Handler to relate an MSParser sequencing tag to a list of Purifier sequence tags
        /// </summary>
        internal delegate List<PurifierSequenceTag> CalculateSequenceTagHandler(ms_sequencetag tag, PeakList peaks);
        /// <summary>
        /// Handler to create a sequencing tag string
        /// </summary>
        internal delegate string GenerateMGFSequenceTagHandler(ms_sequencetag tag, PeakList peaks);
    }

    namespace settings
    {
        /// <summary>
        /// Identifies which stored credential a password belongs to.
        /// </summary>
        public enum PasswordType_e
        {
            /// <summary>Not a stored password of any kind; it is not saved.</summary>
            Undefined = -1,
            /// <summary>
            /// Implicit numbering continues from Undefined = -1, so MASCOT_SECURITY is 0,
            /// PROXY_SERVER is 1 and HTTP_AUTHENTICATION is 2.
            /// </summary>
            MASCOT_SECURITY,
            PROXY_SERVER,
            HTTP_AUTHENTICATION,
            // The desktop program's names for the same kinds.
            PASSWORD = MASCOT_SECURITY, Mascot = MASCOT_SECURITY, MASCOT_ACCESS_PASSWD_TYPE = MASCOT_SECURITY,
            /// <summary>
            /// HTTPPASSWORD and NT both equal HTTP_AUTHENTICATION (2), so formatting the value 2
            /// may give any of the three names; compare values rather than names.
            /// </summary>
            HTTPPROXYPASSWORD = PROXY_SERVER, HTTPPASSWORD = HTTP_AUTHENTICATION, NT = HTTP_AUTHENTICATION
        }
    }

    namespace tasks
    {
        /// <summary>
        /// Handler for work to be run in the background
        /// </summary>
        public delegate void DoWorkEventHandler(Worker sender, DoWorkEventArgs args);
        /// <summary>
        /// Handler signalling completion of the work item
        /// </summary>
        public delegate void RunWorkerCompletedEventHandler(Worker sender, RunWorkerCompletedEventArgs args);
        /// <summary>
        /// Handler to run a work on the UI thread.  It is run normally as a background thread expecting to be run <b>in a non-UI thread</b>; when this is called - a job which functions on the UI thread is expected 
        /// - for example, creation of a <see cref="ProgressIndicatiorForm"/>.
        /// </summary>
        public delegate void RunWorkerOnUIThreadHandler(WorkerJob sender);
    }

    namespace xml
    {
        /// <summary>
        /// Attribute names read from and written to the settings XML. The string values are part of
        /// the saved file format and are case-sensitive, so renaming one breaks files that already
        /// exist.
        /// </summary>
        internal static class BlastServerAttributes
        {
            /// <summary>
            /// One const declaration defines all three names, separated by commas; in this class
            /// each string is spelled exactly like its member name.
            /// </summary>
            internal const string
                Server = "Server",
                Peptide = "Peptide",
                Protein = "Protein";
        }

        /// <summary>
        /// Differs from BlastServerAttributes by one letter and holds only Default; the two are
        /// separate classes, so take care to pick the right one.
        /// </summary>
        internal static class BlastServersAttributes
        {
            internal const string
                Default = "Default";
        }

        /// <summary>
        /// Member names and strings do not always match: MinPeptideLenInPeptideSummary writes
        /// "minPepLenInPepSummary". When searching saved files, look for the string, not the member
        /// name.
        /// </summary>
        internal static class BlueOptionsAttributes
        {
            /// <summary>
            /// The casing is mixed: ErrTolPeptide and ScoreExpectCutOff start with an upper-case
            /// letter while the others do not; each value must match the saved files exactly.
            /// </summary>
            internal const string
                RequireBoldRed = "requireBoldRed",
                ShowSameset = "showSameset",
                ShowSubset = "showSubset",
                LoadUnassignedList = "loadUnassignedList",
                SignificanceThreshold = "significanceThreshold",
                ScoringType = "scoringType",
                ReportTop = "reportTop",
                IonScoreCutOff = "ionScoreCutOff",
                ErrTolPeptide = "ErrTolPeptide",
                ProteinGrouping = "proteinGrouping",
                Percolator = "percolator",
                ScoreExpectCutOff = "ScoreExpectCutOff",
                ShowSamesetFamily = "showSamesetFamily",
                ShowSubsetFamily = "showSubsetFamily",
                SignificanceThresholdStr = "significanceThresholdStr",
                MinPeptideLenInPeptideSummary = "minPepLenInPepSummary",
                PercolatorUseProteins = "percolatorUseProteins",
                PercolatorUseRT = "percolatorUseRT",
                SpectralLibraryDisplayOption = "spectralLibraryDisplayOption",
                Integrated = "integrated",
                Fasta = "fasta",
                Library = "library";
        }
        
        internal static class DatasourceParametersAttributes
        {
            /// <summary>
            /// All five values here are lower camel case.
            /// </summary>
            internal const string
                Centroid = "centroid",
                PrecursorCharge = "precursorCharge",
                PrecursorMz = "precursorMz",
                ScanType = "scanType",
                IonPolarity = "ionPolarity";
        }

        internal static class DenovoResultAttributes
        {
            /// <summary>
            /// Segment is the only attribute name in this class.
            /// </summary>
            internal const string
                Segment = "Segment";
        }

        /// <summary>
        /// The value for DenovoSpec, "denovoSpec", also starts lower case, while NTerm, CTerm and
        /// UseEtag keep the same spelling as their member names.
        /// </summary>
        internal static class DenovoSolutionAttributes
        {
            /// <summary>
            /// Casing varies here too: fullSeq and shortSeq are lower camel case while the other
            /// names start with an upper-case letter.
            /// </summary>
            internal const string
                Charge = "Charge",
                AllTags = "AllTags",
                Score = "Score",
                Enzyme = "Enzyme",
                FullSeq = "fullSeq",
                ShortSeq = "shortSeq",
                DenovoSpec = "denovoSpec",
                NTerm = "NTerm",
                CTerm = "CTerm",
                UseEtag = "UseEtag";
        }
    }
}

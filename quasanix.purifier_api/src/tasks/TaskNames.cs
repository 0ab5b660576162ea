/*
 * Holds the fixed keys that name long-running tasks and turns such a key into the text shown for
 * it. Each key is a public static string field. GetTaskDisplayName looks the key up in the
 * TaskNames resource table and falls back to the key itself, so a caller always gets some text
 * back for a non-null key.
 */
using System;

namespace quasanix.purifier_api.tasks
{
    public class TaskNames
    {
        /// <summary>
        /// GetTaskDisplayName uses the string values, not these field names, as resource keys.
        /// Changing a value without changing the matching resource entry makes that task show its
        /// raw key.
        /// </summary>
        public static string TASK_LOADPEAKLISTS = "LoadingPeaklists";
        public static string TASK_SAVEPEAKLISTS = "SavingPeaklists";
        public static string TASK_OPENINGDATASOURCES = "OpeningDatasources";
        public static string TASK_POPULATEPRECURSORS = "PopulatingPrecursors";
        public static string TASK_POPULATETIC = "PopulatingTIC";
        public static string TASK_GROUPPEPTIDES = "GroupingPeptides";
        public static string TASK_CALCULATEXICS = "CalculateXICs";
        public static string TASK_CREATEPEPTIDESUMMARY = "CreatePeptideSummary";
        public static string TASK_MAKEPEAKINDEXLUT = "MakingPeakIndexLookupTable";
        public static string TASK_PROCESSSCANS = "ProcessScans";
        public static string TASK_OPENCONFIGFILES = "OpeningConfigFiles";
        public static string TASK_EXPORTPEAKLISTS = "ExportPeakLists";
        public static string TASK_EXPORTDENOVO = "ExportDeNovo";
        public static string TASK_EXPORTPROFILE = "ExportProfile";
        public static string TASK_EXTRACTMS2QUANTPEAKLISTS = "ExtractMS2QuantPeaklists";
        public static string TASK_SUBMITMASCOTSEARCH = "SubmitMascotSearch";
        public static string TASK_MERGEMS1QUANTITATION = "MergeMS1QuantResults";
        public static string TASK_SAVEPROJECT = "SaveProjectFile";
        public static string TASK_SAVEIDMPROJECT = "SaveMultifileProject";
        public static string TASK_DOWNLOADRESULTFILE = "DownloadingResultFile";
        public static string TASK_PEAKDETECTION = "PeakDetection";
        public static string TASK_VERIFYINGPROJECTSETTINGS = "VerifyingProjectSettings";
        public static string TASK_PROCESSANDSEARCH = "ProcessAndSearch";
        public static string TASK_CREATENEWPROJECT = "CreateNewProject";
        public static string TASK_OPENINGFILESET = "OpeningFileset";
        public static string TASK_OPENSEARCHRESULT = "OpeningSearchResult";
        public static string TASK_BUILDQUERYINDEXES = "BuildingQueryIndexes";
        public static string TASK_POPULATING_PROTEIN_PEPTIDE_MATCHES = "PopulatingProteinPeptideMatches";
        public static string TASK_POPULATE_PEPTIDE_DUPLICATE_MATCHES = "PopulatingPeptideDuplicateMatches";
        /// <summary>
        /// This key and the next differ only by a trailing "s", so they are separate resource
        /// entries and can have different display texts.
        /// </summary>
        public static string TASK_DENOVO_QUERY = "DenovoPeaklist";
        public static string TASK_DENOVO_PEAKLISTS = "DenovoPeaklists";
        public static string TASK_LOAD_QUANTITATION_DATA = "LoadQuantitationData";
        public static string TASK_OPEN_EXISTING_PROJECT = "OpenExistingProject";
        public static string TASK_OPENING_SUBPROJECTS = "OpeningSubProjects";
        public static string TASK_SAVE_PROJECT_STREAM = "SaveProjectStream";
        public static string TASK_MERGE_MASCOT_RESULTS = "MergingMascotResults";
        public static string TASK_EXPORT_QUANT_RESULTS = "ExportingQuantResults";
        public static string TASK_QUANTITATE = "RunQuantitation";
        public static string TASK_EXTRACT_QUANT_FILES = "ExtractingQuantFiles";
        public static string TASK_SAVE_DENOVO = "SaveDenovoResults";
        public static string TASK_SAVE_SEARCH_RESULT = "SaveMascotResult";
        public static string TASK_SAVE_PROJECTCONFIG = "SaveDistillerDataToProject";
        public static string TASK_PEAKDETECTION_PROJECT = "PeakdetectProject";
        public static string TASK_EXTRACTING_RESULT_FILE = "ExtractingResultFile";
        public static string TASK_GENERATING_TAGS = "GeneratingTags";

        /// <summary>
        /// Returns the resource display name for taskName, or taskName.
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public static string GetTaskDisplayName(string taskName)
        {
            // The lookup sits in a try block so that any failure from the resource manager returns
            // taskName unchanged. For example, a null taskName makes GetString throw
            // ArgumentNullException, and the method then returns null.
            try
            {
                // GetString looks the key up for the current UI culture and falls back to the
                // neutral resources when that culture has no entry.
                string displayName = resources.TaskNames.ResourceManager.GetString(taskName);

                // A key with no entry gives null, and an entry that is empty or only white space
                // is treated the same way. For example, "ExportDeNovo" with no entry is shown as
                // "ExportDeNovo".
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    return taskName;
                }

                return displayName;
            }
            catch (Exception)
            {
                return  taskName;
            }
        }
    }
}

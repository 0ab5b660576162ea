/*
 * Builds the text of a report options file as quoted, comma-separated rows, most of them led by a
 * header label taken from the resource strings. The entry point is CreateReportOptions. For each
 * search it calls CreateStandardReportOptions, which collects rows from the Create*Row helpers in
 * a fixed order. It then appends one row per report-specific script parameter, and rebuilds the
 * whole text if any row is wider than the column count declared in the identifier row. The public
 * overloads write that text to disk, recording any exception as an error on the manager, and
 * CreateReportExportFilePath reserves a unique empty output file in the report cache. Several
 * helpers have side effects: CreateANOVAInputsRow sets script.IsProducesMultipleFiles, and
 * CreateResultsRow may load quantitation results and writes temporary files registered for
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using Alphaleonis.Win32.Filesystem;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// A static class containing helper methods for creating standard purifier ds=XX files.
    /// </summary>
	public static class ReportingMethods
	{
        /// <summary>
        /// Members are listed in the same order as the labels in StandardReportOptions, so each
        /// enum value matches the position of its header string in that vocabulary.
        /// </summary>
        public enum StandardOptions_e
        {
            /// <summary>
            /// Csv identifier header
            /// </summary>
            Indentifier = 0,
            /// <summary>
            /// Path options header
            /// </summary>
            PathOptions,
            /// <summary>
            /// Action options header
            /// </summary>
            ActionOptions,
            /// <summary>
            /// Logging options header
            /// </summary>
            LoggingOptions,
            /// <summary>
            /// Schema header
            /// </summary>
            Schema,
            /// <summary>
            /// Results header
            /// </summary>
            Results,
            /// <summary>
            /// Multidat header
            /// </summary>
            MultiDats,
            /// <summary>
            /// Summary inputs header
            /// </summary>
            SummaryInputs,
            /// <summary>
            /// Report header
            /// </summary>
            ReportHeader,
            /// <summary>
            /// Raw file info header
            /// </summary>
            RawFile,
            /// <summary>
            /// Instrument method header
            /// </summary>
            Instrument,
            /// <summary>
            /// Report output file type header
            /// </summary>
            ExportFileType,
            /// <summary>
            /// Header of the analysis inputs row written by CreateAnalysisInputsRow.
            /// </summary>
            AnalysisInputs
        }

        /// <summary>
        /// Vocabulary of every standard row label, in the same order as StandardOptions_e,
        /// registered under the name "StandardReportOptions".
        /// </summary>
        public static ControlledVocabulary StandardReportOptions { get; private set; } = new ControlledVocabulary(new string[] {
            PurifierRes.IDS_IDENTIFIER,
            PurifierRes.IDS_PATH_OPTIONS,
            PurifierRes.IDS_ACTION_OPTIONS,
            PurifierRes.IDS_LOGGINGOPTIONS,
            PurifierRes.IDS_SCHEMA,
            PurifierRes.IDS_RESULTS,
            PurifierRes.IDS_MULTIDATS,
            PurifierRes.IDS_SUMMARY_INPUTS,
            PurifierRes.IDS_REPORT_HEADER,
            PurifierRes.IDS_RAW_FILE,
            PurifierRes.IDS_INSTRUMENT,
            PurifierRes.IDS_EXPORTFILETYPE,
            PurifierRes.IDS_ANALYSIS_INPUTS
        } ,"StandardReportOptions");


        /// <summary>
        /// ByData and ByReportInput are aliases of auto and manual, so they share the values 1 and
        /// 2 rather than adding new members.
        /// </summary>
        public enum RatioAnalysisGrouping_e
        {
            none = 0,
            auto = 1,
            manual = 2,
            ByData = auto, ByReportInput = manual
        }

        /// <summary>
        /// Bit flags that callers OR together into the uint read by CreateActionOptionsRow;
        /// Undefined means no bit is set. The default used by CreateReportOptions is
        /// ReformatDataframe | UsePlotly, which is 0x05.
        /// </summary>
        public enum ActionOptions_e
        {
            Undefined = 0x00,
            ReformatDataframe = 0x01,
            ReduceDataframe = 0x02,
            UsePlotly = 0x04,
            UseSVG = 0x08,
            WriteLog2 = 0x10,
            UsePNG = 0x20
        }

        #region Reporting Options

        /// <summary>
        /// Writes the identifier label followed by IDS_INPUT suffixed with 1 through colCount, so
        /// colCount 3 yields four quoted fields and colCount 0 yields the label alone.
        /// CreateReportOptions widens colCount until no row in the file has more inputs than this
        /// row declares.
        /// </summary>
        internal static string CreateIdentifierRow(int colCount)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_IDENTIFIER);
            for (int i = 1; i <= colCount; i++)
            {
                rowBuilder.AppendFormat(",\"{0}{1}\"", PurifierRes.IDS_INPUT, i);
            }
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Always emitted when a script is given, unlike the optional analysis rows. It writes five
        /// quoted values in a fixed order, each the first value of its parameter or a default:
        /// signifThreshold 0.05, filterSignif FALSE, maxRatio 1000, useProtein TRUE and
        /// excludeDatabase empty. The two boolean values are passed through ToBool and upper-cased,
        /// so they always come out as TRUE or FALSE.
        /// </summary>
        internal static string CreateAnalysisInputsRow(ReportScript script)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_ANALYSIS_INPUTS);
            rowBuilder.AppendFormat(",\"{0}\"", script.IsParameterPresent("signifThreshold") ? script.GetParameterValues("signifThreshold").First() : "0.05");
            rowBuilder.AppendFormat(",\"{0}\"", script.IsParameterPresent("filterSignif") ? script.GetParameterValues("filterSignif").First().ToBool().ToString().ToUpper() : "FALSE");
            rowBuilder.AppendFormat(",\"{0}\"", script.IsParameterPresent("maxRatio") ? script.GetParameterValues("maxRatio").First() : "1000");
            rowBuilder.AppendFormat(",\"{0}\"", script.IsParameterPresent("useProtein") ? script.GetParameterValues("useProtein").First().ToBool().ToString().ToUpper() : "TRUE");
            rowBuilder.AppendFormat(",\"{0}\"", script.IsParameterPresent("excludeDatabase") ? script.GetParameterValues("excludeDatabase").First() : "");
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Returns an empty string when the script has no "Cluster" parameter, and the caller then
        /// skips the row. Otherwise the fields are the literal Cluster, values from
        /// clusteringDistance and clusteringMetric (empty when absent), and writeTable normalised
        /// to TRUE or FALSE with TRUE as the default. Fields are joined unquoted.
        /// </summary>
        internal static string CreateClusterInputsRow(ReportScript script)
        {
            if (script.IsParameterPresent("Cluster"))
            {
                var list = new List<String>() { "Cluster" };
                list.Add(script.IsParameterPresent("clusteringDistance") ? script.GetParameterValues("clusteringDistance").First() : String.Empty);
                list.Add(script.IsParameterPresent("clusteringMetric") ? script.GetParameterValues("clusteringMetric").First() : String.Empty);
                list.Add(script.IsParameterPresent("clusteringDistance") ? script.GetParameterValues("clusteringDistance").First() : String.Empty);
                list.Add(script.IsParameterPresent("clusteringMetric") ? script.GetParameterValues("clusteringMetric").First() : String.Empty);
                list.Add(script.IsParameterPresent("writeTable") ? script.GetParameterValues("writeTable").First().ToBool().ToString().ToUpper() : "TRUE");
                return list.ToDelimitedString(",");
            }
            return String.Empty;
        }

        /// <summary>
        /// Written only when "Kmeans" is present. The fields are clusterProteins as given (default
        /// TRUE), numClusters (default 2), a fixed TRUE, exportFormat (default HTML) and a graphics
        /// flag.
        /// </summary>
        internal static string CreateKMeansInputsRow(ReportScript script)
        {
            if (script.IsParameterPresent("Kmeans"))
            {
                var list = new List<String>() { "Kmeans" };
                list.Add(script.IsParameterPresent("clusterProteins") ? script.GetParameterValues("clusterProteins").First() : "TRUE");
                list.Add(script.IsParameterPresent("numClusters") ? script.GetParameterValues("numClusters").First() : "2");
                list.Add("TRUE");
                list.Add(script.IsParameterPresent("exportFormat") ? script.GetParameterValues("exportFormat").First() : "HTML");
                // The graphics flag is TRUE only when graphFormat exists and its ToInt(0) value is
                // above zero; for example "2" gives TRUE, while "0" or a missing parameter gives
                // FALSE.
                var useGraphics = script.IsParameterPresent("graphFormat") && script.GetParameterValues("graphFormat").First().ToInt(0) > 0;
                list.Add(useGraphics.ToString().ToUpper());
                return list.ToDelimitedString(",");
            }
            return String.Empty;
        }

        /// <summary>
        /// Besides building the row, this method sets script.IsProducesMultipleFiles, which
        /// CreateReportExportFilePath reads to choose a .zip name. When "ANOVA" is absent, the flag
        /// is left at whatever value it already had.
        /// </summary>
        internal static string CreateANOVAInputsRow(ReportScript script)
        {
            if (script.IsParameterPresent("ANOVA"))
            {
                var list = new List<String>() { "ANOVA" };
                bool producesMultipleFiles = false;
                String doPostHoc = script.IsParameterPresent("doPostHoc") ? script.GetParameterValues("doPostHoc").First() : String.Empty;
                list.Add(doPostHoc);
                list.Add(script.IsParameterPresent("pThreshold") ? script.GetParameterValues("pThreshold").First() : "0.05");
                list.Add(script.IsParameterPresent("pAdjustMethod") ? script.GetParameterValues("pAdjustMethod").First() : String.Empty);
                bool producesDendrogramReport = script.IsParameterPresent("doCluster") ? script.GetParameterValues("doCluster").First().ToBool() : false;
                list.Add(producesDendrogramReport.ToString().ToUpper());
                // Multiple files are expected only when doPostHoc holds any non-blank text and
                // doCluster is false. For example, doPostHoc "TRUE" with no doCluster gives true,
                // while doCluster "TRUE" gives false whatever doPostHoc says.
                producesMultipleFiles = (producesDendrogramReport || doPostHoc.IsNullOrWhiteSpace()) ? false : true;
                script.IsProducesMultipleFiles = producesMultipleFiles;
                return list.ToDelimitedString(",");
            }
            return String.Empty;
        }

        /// <summary>
        /// Written only when "PCA" is present. The fields are pcaProteins (default 1), the number
        /// of labelled points, a fixed TRUE, exportFormat (default HTML) and the same
        /// graphFormat-based graphics flag as the k-means row.
        /// </summary>
        internal static string CreatePCAInputsRow(ReportScript script, Search search)
        {
            if (script.IsParameterPresent("PCA"))
            {
                var list = new List<String>() { "PCA" };
                list.Add(script.IsParameterPresent("pcaProteins") ? script.GetParameterValues("pcaProteins").First() : "1");
                int numLabelPts = script.IsParameterPresent("numLabelPts") ? script.GetParameterValues("numLabelPts").First().ToInt(0) : 1;
                // Caps the label count at the number of proteins with ratios; for example, a
                // requested 50 with 12 such proteins writes 12. Because the count is nullable, a
                // null count makes the comparison false and leaves the requested value unchanged.
                if (numLabelPts > search.QuantitationResults.GetNumberOfProteinsWithRatios())
                    numLabelPts = search.QuantitationResults.GetNumberOfProteinsWithRatios().Value;
                list.Add(numLabelPts.ToString());
                list.Add("TRUE");
                list.Add(script.IsParameterPresent("exportFormat") ? script.GetParameterValues("exportFormat").First() : "HTML");
                var useGraphics = script.IsParameterPresent("graphFormat") && script.GetParameterValues("graphFormat").First().ToInt(0) > 0;
                list.Add(useGraphics.ToString().ToUpper());
                return list.ToDelimitedString(",");
            }
            return String.Empty;
        }

        /// <summary>
        /// Written only when "Imputation" is present, using the resource label rather than a
        /// literal. The fields are imputType and numMissing (empty by default), imputationParameter
        /// (default 1) and useWeightedMean normalised to TRUE or FALSE (default TRUE).
        /// </summary>
        internal static string CreateImputationInputsRow(ReportScript script)
        {
            if (script.IsParameterPresent("Imputation"))
            {
                return
                    new List<String>()
                    {
                        PurifierRes.IDS_IMPUTATION,
                        script.IsParameterPresent("imputType") ? script.GetParameterValues("imputType").First() : String.Empty,
                        script.IsParameterPresent("numMissing") ? script.GetParameterValues("numMissing").First() : String.Empty,
                        script.IsParameterPresent("imputationParameter") ? script.GetParameterValues("imputationParameter").First() : "1",
                        script.IsParameterPresent("useWeightedMean") ? script.GetParameterValues("useWeightedMean").First().ToBool().ToString().ToUpper() : "TRUE"
                    }.ToDelimitedString(",");
            }
            return String.Empty;
        }

        /// <summary>
        /// The field order is label, working directory, report save path and then the dat file
        /// path; the working directory defaults to "./".
        /// </summary>
        internal static string CreatePathOptionsRow(string reportSavePath, string datfilePath, string workingDirectory = "./")
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\",\"{1}\",\"{2}\",\"{3}\""
                                    , PurifierRes.IDS_PATH_OPTIONS, workingDirectory, reportSavePath, datfilePath);
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Writes five upper-cased booleans in this order: reformat, reduce, plotly, svg and log2.
        /// PNG has no column of its own.
        /// </summary>
        internal static string CreateActionOptionsRow(uint options)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_ACTION_OPTIONS);
            rowBuilder.AppendFormat(",\"{0}\"", ((options & (uint)ActionOptions_e.ReformatDataframe) != 0x00).ToString().ToUpper());
            rowBuilder.AppendFormat(",\"{0}\"", ((options & (uint)ActionOptions_e.ReduceDataframe) != 0x00).ToString().ToUpper());
            var plotly = (options & (uint)ActionOptions_e.UsePlotly) != 0x00;
            var svg = (options & (uint)ActionOptions_e.UseSVG) != 0x00;
            var png = (options & (uint)ActionOptions_e.UsePNG) != 0x00;

            // The graphics choices are exclusive, with PNG over SVG over Plotly. For example,
            // options 0x2D (Reformat, Plotly, SVG and PNG) writes TRUE, FALSE, FALSE, FALSE,
            // FALSE.
            if (svg)
                plotly = false;

            // With PNG set, both the plotly and svg columns read FALSE, and that is the only way
            // the PNG bit shows in the row.
            if (png)
            {
                plotly = false;
                svg = false;
            }
            rowBuilder.AppendFormat(",\"{0}\"", plotly.ToString().ToUpper());
            rowBuilder.AppendFormat(",\"{0}\"", svg.ToString().ToUpper());
            rowBuilder.AppendFormat(",\"{0}\"", ((options & (uint)ActionOptions_e.WriteLog2) != 0x00).ToString().ToUpper());
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Lists four paths: the two quantitation schema files inside XmlSchemaPath, the Unimod
        /// schema file, and then the schema directory itself.
        /// </summary>
        internal static string CreateSchemaRow(this IProjectManager manager)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_SCHEMA);
            foreach (var schema in new[] { Path.Combine(manager.XmlSchemaPath, "quantitation_1.xsd"),
                Path.Combine(manager.XmlSchemaPath, "quantitation_2.xsd"),
                manager.UnimodSchemaFile,
                manager.XmlSchemaPath})
            {
                rowBuilder.AppendFormat(",\"{0}\"", schema);
            }
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Returns more than one line. First comes the results row, then a MultiDats row for merged
        /// searches, and then the summary inputs row, so the caller's AppendLine only ends the last
        /// of these. ExtractedResultFilePaths must hold at least one path, because First throws on
        /// an empty list.
        /// </summary>
        internal static string CreateResultsRow(this Search search, params RatioSampleInfo[] ratioInfo)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_RESULTS);
            // Loads the quantitation results on demand when a method exists but nothing is loaded
            // yet. If they are still not loaded afterwards, the results row stops after the first
            // path and the empty field.
            if (search.QuantitationMethod != null && search.QuantitationResults != null && !search.QuantitationResults.Loaded)
                search.LoadQuantitationResults(null);

            List<String> resultFilePaths = search.ExtractedResultFilePaths;

            // The first result file is followed by an empty quoted field.
            rowBuilder.AppendFormat(",\"{0}\",\"\"", resultFilePaths.First());

            if (search.QuantitationResults != null && search.QuantitationResults.Loaded)
            {
                if (search.QuantitationResults.IsMS1Quantitation)
                {
                    // MS1 quantitation reuses cached method and results files where they exist,
                    // which avoids exporting the same data again. Otherwise it asks the project
                    // manager for two temporary names and saves the report into them.
                    using (new PurifierProgressWrapper(1, quasanix.purifier_api.resources.PurifierRes.IDS_EXTRACTING_QUANTITATION_FILES))
                    {
                        //Retrieve cache files to avoid duplicate search/export operations
                        string methodCacheFilepath = string.Empty;
                        string resultsCacheFilepath = string.Empty;
                        if (!search.QuantitationResults.TryGetMethodCacheFiles(out methodCacheFilepath, out resultsCacheFilepath))
                        {
                            //Save Quantitation Method
                            methodCacheFilepath = search.ProjectManager.GetTempFileName();
                            resultsCacheFilepath = search.ProjectManager.GetTempFileName();
                            bool isEmpty, hasError;
                            search.QuantitationResults.TrySaveCdbReport(methodCacheFilepath, resultsCacheFilepath, out isEmpty, out hasError);
                        }

                        // A null or blank results path is written as an empty field, so the row
                        // keeps the same number of columns.
                        rowBuilder.AppendFormat(",\"{0}\",\"{1}\"", methodCacheFilepath, resultsCacheFilepath.IsNullOrWhiteSpace() ? "" : resultsCacheFilepath);
                    }
                }
                else
                {
                    // MS2 quantitation saves its method file to a temporary file registered for
                    // deletion, and leaves the second field empty.
                    TemporaryFile quantitationMethodFile = new TemporaryFile(search.ProjectManager, ".tmp");
                    PurifierApiEnvironment.RegisterTemporaryFileForDeletion(quantitationMethodFile);
                    search.QuantitationResults.MS2QuantitationResults.saveCdbFile(quantitationMethodFile.FilePath);

                    rowBuilder.AppendFormat(",\"{0}\",\"\"", quantitationMethodFile.FilePath);
                }

                String[] ratioNames = search.QuantitationResults.GetRatioNames();
                StringBuilder sampleRow = new StringBuilder();
                StringBuilder replicateRow = new StringBuilder();
                StringBuilder ratioRow = new StringBuilder();

                // Maps ratio names to the caller-supplied sample details. Dictionary.Add throws if
                // two entries share a RatioName.
                Dictionary<String, RatioSampleInfo> ratioSampleMap = new Dictionary<string, RatioSampleInfo>();
                if (ratioInfo != null && ratioInfo.Length > 0)
                {
                    foreach (var info in ratioInfo)
                    {
                        ratioSampleMap.Add(info.RatioName, info);
                    }
                }

                // Builds three parallel comma-separated lists, one entry per ratio. A ratio
                // without supplied info falls back to the search title, a single space and the
                // ratio name. For example, ratios A/B and C/B with info only for A/B (S1, R1,
                // "A:B") give the lists "S1,<title>", "R1, " and "A:B,C/B".
                foreach (String ratioId in ratioNames)
                {
                    // A separator is added only from the second ratio onwards, and the three lists
                    // always grow together.
                    if (sampleRow.Length > 0)
                    {
                        sampleRow.Append(",");
                        replicateRow.Append(",");
                        ratioRow.Append(",");
                    }

                    // NOTE: Temporarily using ratio names instead of ratio internal ids
                    // Internal ids are currently generated or specified based on whether
                    // results are being analysed in a merged or independent project. Ideally
                    // sample inputs would be generated for the entire results set regardless
                    // of "type" of project.
                    if (ratioSampleMap.ContainsKey(ratioId))
                    {
                        sampleRow.AppendFormat("{0}", ratioSampleMap[ratioId].SampleName);
                        replicateRow.AppendFormat("{0}", ratioSampleMap[ratioId].ReplicateName);
                        ratioRow.AppendFormat("{0}", ratioSampleMap[ratioId].RatioDisplayName);
                    }
                    else
                    {
                        sampleRow.AppendFormat("{0}", search.Title);
                        replicateRow.AppendFormat("{0}", " ");
                        ratioRow.AppendFormat("{0}", ratioId);
                    }
                }

                // Each list is quoted as a single field, so its internal commas do not add CSV
                // columns.
                rowBuilder.AppendFormat(",\"{0}\",\"{1}\",\"{2}\"", sampleRow, replicateRow, ratioRow);

                // Also saves the quantitation method as XML to a temporary file registered for
                // deletion, then writes the project cache path after it.
                TemporaryFile tempAcqFile2 = new TemporaryFile(search.ProjectManager, ".tmp");
                PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempAcqFile2);
                search.QuantitationResults.GetQuantitationMethod().SaveToXMLFile(tempAcqFile2.FilePath);

                rowBuilder.AppendFormat(",\"{0}\",\"{1}\"", tempAcqFile2.FilePath, search.ProjectManager.ProjectCachePath);
            }

            // Merged searches get a MultiDats row that lists every result file path, including the
            // first one already written above.
            if (search.IsMergedSearch())
            {
                rowBuilder.AppendLine();
                rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_MULTIDATS);
                foreach (String path in resultFilePaths)
                {
                    rowBuilder.AppendFormat(",\"{0}\"", path);
                }
            }

            // Summary inputs come from the search display settings. The peptide-summary field is
            // the negation of IsProteinSummary, written through bool.ToString without
            // upper-casing, so it reads True or False.
            rowBuilder.AppendLine();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_SUMMARY_INPUTS);
            MascotSearchDisplaySettings settings = search.SearchDisplaySettings;
            rowBuilder.AppendFormat(",\"{0}\"", settings.getPeptideSummaryFlags1(true));
            rowBuilder.AppendFormat(",\"{0}\"", settings.SignificanceThreshold);
            rowBuilder.AppendFormat(",\"{0}\"", settings.ReportNumberHits);
            rowBuilder.AppendFormat(",\"{0}\"", settings.IgnoreIonsBelow);
            rowBuilder.AppendFormat(",\"{0}\"", settings.MinPeptideLenInPeptideSummary);
            rowBuilder.AppendFormat(",\"{0}\"", !settings.IsProteinSummary);
            uint isErrorMsg1opt1 = settings.GetPeptideSummaryFlags2(true);
            // Clears the IsErrorMsg1opt1 bit from the second flag set before writing it, and
            // leaves every other bit as it is.
            if ((isErrorMsg1opt1 & (uint)MascotSearchDisplaySettings.PeptideSummaryFlags2_e.IsErrorMsg1opt1) > 0)
            {
                //note: the report task will internally figure out the right value to use for -1,+2,+3 options
                isErrorMsg1opt1 &= ~(uint)MascotSearchDisplaySettings.PeptideSummaryFlags2_e.IsErrorMsg1opt1;
            }
            rowBuilder.AppendFormat(",\"{0}\"", isErrorMsg1opt1);
            return rowBuilder.ToString();
        }

        /// <summary>
        /// The title is the project title when the project is independent multifile or has more
        /// than one source; otherwise it is the sample name of the first source of project 1. The
        /// title is followed by the project path and the result URL field.
        /// </summary>
        internal static string CreateReportHeaderRow(IProjectManager manager, Search search)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\"", PurifierRes.IDS_REPORT_HEADER);
            String title = (manager.IsIndependentMultifile || manager.GetAllSources().Count > 1) ? manager.Title : manager.GetProject(1).Sources.First().SampleName;
            rowBuilder.AppendFormat(",\"{0}\"", title);
            rowBuilder.AppendFormat(",\"{0}\"", manager.GetProjectPath());
            String resultURL = String.Empty;
            // For a merged search, the URLs of each non-null subsearch (numbered from 1) are
            // joined with commas into one quoted field, using the merged search's display
            // settings. A single search uses null settings instead.
            if (search.IsMergedSearch())
            {
                StringBuilder merged_results_url = new StringBuilder();
                int search_count = search.GetNumberOfSearches();
                for (int i = 1; i <= search_count; i++)
                {
                    Search subsearch = search.GetSubsearch(i);
                    if (subsearch != null)
                    {
                        if (i > 1)
                            merged_results_url.Append(",");
                        merged_results_url.Append(manager.MascotServer.GetResultURL(subsearch, false, search.SearchDisplaySettings));
                    }
                }
                resultURL = merged_results_url.ToString();
            }
            else
            {
                resultURL = manager.MascotServer.GetResultURL(search, false, null);
            }
            rowBuilder.AppendFormat(",\"{0}\"", resultURL);
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Writes two lines per source: a RawFile line with the source path and project filename,
        /// then an Instrument line with its instrument method. No newline follows the last line,
        /// because the caller appends one. No sources gives an empty string.
        /// </summary>
        internal static string CreateRawFileRows(this IProjectManager manager)
        {
            StringBuilder rowBuilder = new StringBuilder();
            List<ISource> sources = manager.GetAllSources();
            for (int sources_indx = 0; sources_indx < sources.Count; sources_indx++)
            {
                ISource source = sources[sources_indx];
                rowBuilder.AppendFormat("\"{0}\",\"{1}\",\"{2}\"", PurifierRes.IDS_RAW_FILE, source.Path, manager.ProjectFilename);
                rowBuilder.AppendLine();
                rowBuilder.AppendFormat("\"{0}\",\"{1}\"", PurifierRes.IDS_INSTRUMENT, source.InstrumentMethod);
                if (sources_indx < (sources.Count - 1))
                    rowBuilder.AppendLine();
            }
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Writes the log mask for all sources and the output columns of the WL_LOGGER events
        /// handler.
        /// </summary>
        internal static string CreateLoggingOptionsRow(this IProjectManager manager)
        {
            StringBuilder rowBuilder = new StringBuilder();
            rowBuilder.AppendFormat("\"{0}\",\"{1}\",\"{2}\"",
                PurifierRes.IDS_LOGGINGOPTIONS, manager.getLoggingMonitor().getLogMask((uint)ms_loggingmonitor.Source_e.ALL_SOURCE),
                manager.getLoggingMonitor().getLogEventsHandler((int)ms_loggingmonitor.Source_e.WL_LOGGER).getColsToOutput());
            return rowBuilder.ToString();
        }

        /// <summary>
        /// Assembles one search's section in this order: optional global rows, analysis rows,
        /// results and summary, report header, raw files, and finally the export type. The ANOVA
        /// row is built first, whether or not a script follows, and this also updates the script's
        /// multiple-files flag.
        /// </summary>
        internal static string CreateStandardReportOptions(this IProjectManager manager, Search search, int colCount,
                                       string reportOutputPath, string workingDirectory, uint actionOptions,
                                       string exportFileType, bool exportAllRows, ReportScript script, params RatioSampleInfo[] ratioInfo)
        {
            StringBuilder reportBuilder = new StringBuilder();
            var ANOVA_Row = script != null ? CreateANOVAInputsRow(script) : string.Empty;

            // The comparison ignores case, so "CSV" also strips the Plotly and SVG bits; the PNG
            // bit is kept.
            if (exportFileType.EqualsIgnoreCase("csv"))
            { 
                // Can't display static html stuff in a csv
                actionOptions &= ~(uint)ReportingMethods.ActionOptions_e.UsePlotly;
                actionOptions &= ~(uint)ReportingMethods.ActionOptions_e.UseSVG;
            }

            // Only the first search written by CreateReportOptions passes true here. This keeps
            // the identifier, path, action, logging and schema rows from being repeated for later
            // searches.
            if (exportAllRows)
            {
                reportBuilder.AppendLine(CreateIdentifierRow(colCount));
                // Saves a copy of the configured dat file to a temporary file registered for
                // deletion, and points the path options row at that copy.
                TemporaryFile datFile = new TemporaryFile(manager, ".tmp");
                PurifierApiEnvironment.RegisterTemporaryFileForDeletion(datFile);
                ms_datfile entireDatFile = new ms_datfile(manager.MascotConfigFiles.DatFile);
                entireDatFile.setFileName(datFile.FilePath);
                entireDatFile.save_file();
                reportBuilder.AppendLine(CreatePathOptionsRow(reportOutputPath, datFile.FilePath, workingDirectory));
                reportBuilder.AppendLine(CreateActionOptionsRow(actionOptions));
                reportBuilder.AppendLine(CreateLoggingOptionsRow(manager));
                reportBuilder.AppendLine(CreateSchemaRow(manager));
            }

            // Row for each additional analysis
            if (script != null)
            {
                // Id, Signif value, filter non-significant, maximum Ratio, require proteinID
                // add excludeDatabase option
                reportBuilder.AppendLine(CreateAnalysisInputsRow(script));
                // All optional rows are computed first, then appended in a fixed order: ANOVA,
                // cluster, k-means, PCA, imputation. Empty rows are left out.
                var clusterRow = CreateClusterInputsRow(script);
                var imputationRow = CreateImputationInputsRow(script);
                var kmeansRow = CreateKMeansInputsRow(script);
                var pcaRow = CreatePCAInputsRow(script, search);

                // Write analysis headers
                if (!ANOVA_Row.IsNullOrWhiteSpace())
                    reportBuilder.AppendLine(ANOVA_Row);

                if (!clusterRow.IsNullOrWhiteSpace())
                    reportBuilder.AppendLine(clusterRow);

                if (!kmeansRow.IsNullOrWhiteSpace())
                    reportBuilder.AppendLine(kmeansRow);

                if (!pcaRow.IsNullOrWhiteSpace())
                    reportBuilder.AppendLine(pcaRow);

                if (!imputationRow.IsNullOrWhiteSpace())
                    reportBuilder.AppendLine(imputationRow);
            }

            // CreateResultsRow may return several lines, including the MultiDats and summary rows.
            reportBuilder.AppendLine(CreateResultsRow(search, ratioInfo));
            reportBuilder.AppendLine(CreateReportHeaderRow(manager, search));
            reportBuilder.AppendLine(CreateRawFileRows(manager));

            // The export type row is written only alongside the other global rows, and only when a
            // type is given.
            if (exportAllRows && !exportFileType.IsNullOrWhiteSpace())
            {
                reportBuilder.AppendLine(String.Format("\"{0}\",\"{1}\"", PurifierRes.IDS_EXPORTFILETYPE, exportFileType));
            }
            return reportBuilder.ToString();
        }

        /// <summary>
        /// Same as the full overload, with the working directory fixed to "./".
        /// </summary>
        internal static string CreateStandardReportOptions(this IProjectManager manager, Search search, int colCount,
                                                            string reportOutputPath,
                                                            uint actionOptions, string exportFileType,
                                                            bool exportAllRows, ReportScript script,
                                                            params RatioSampleInfo[] ratioInfo)
{
            return CreateStandardReportOptions(manager, search, colCount, reportOutputPath, "./", actionOptions, exportFileType, exportAllRows, script, ratioInfo);
        }

        /// <summary>
        /// Wraps a single search in an array for the multi-search overload.
        /// </summary>
        internal static string CreateReportOptions(this IProjectManager manager, Search search, ReportScript script, string reportOutputPath)
        {
            return manager.CreateReportOptions(script, reportOutputPath, new []{ search });
        }

        /// <summary>
        /// Starts by declaring 9 input columns and builds the whole text. It then measures the
        /// widest line in CSV fields, minus its label. If that width exceeds the declared count, it
        /// rebuilds with the larger count, and every pass recreates its temporary files. For
        /// example, a multiSelect parameter with 11 selected options gives 12 fields, so the text
        /// is rebuilt with 11 columns.
        /// </summary>
        internal static string CreateReportOptions(this IProjectManager manager, ReportScript script, string reportOutputPath, params Search[] searches)
        {
            bool validOptions = false;
            StringBuilder optfileBuilder = new StringBuilder();
            int numberOfColumns = 9;
            while (!validOptions)
            {
                optfileBuilder.Clear();
                // When the script sets no action options, 0x05 (ReformatDataframe and UsePlotly)
                // is passed as the default.
                uint actionOptions = script.GetActionOptions((uint)(ActionOptions_e.ReformatDataframe | ActionOptions_e.UsePlotly));
                String exportFileType = script.GetExportFileType("HTM");
                var ratioInfo = script.RatioSampleInfo;
                // The offset moves through script.RatioSampleInfo across all searches in order.
                // For example, a first search with 3 ratios takes entries 0–2 and a second search
                // with 2 ratios takes entries 3–4. The list must be at least that long, or
                // indexing fails.
                int offset = 0;

                foreach (Search search in searches)
                {
                    // A search without loaded ratios, or a script with no ratio info, gets an
                    // empty array, so CreateResultsRow falls back to the search title and ratio
                    // names.
                    RatioSampleInfo[] ratioSampleArray = new RatioSampleInfo[0] { };
                    if (search.QuantitationResults != null && search.QuantitationResults.Loaded && search.QuantitationResults.GetRatioNames().Length > 0 && ratioInfo != null)
                    {
                        ratioSampleArray = new RatioSampleInfo[search.QuantitationResults.GetRatioNames().Length];
                        for (int j = 0; j < ratioSampleArray.Length; j++)
                        {
                            ratioSampleArray[j] = ratioInfo[offset];
                            offset++;
                        }
                    }

                    // The builder is empty only on the first search, which therefore gets the
                    // global rows. Each search uses its own ProjectManager, not the manager
                    // argument.
                    optfileBuilder.AppendLine(CreateStandardReportOptions(search.ProjectManager, search, numberOfColumns, reportOutputPath,
                                                                            actionOptions, exportFileType, optfileBuilder.Length == 0 ? true : false, script, ratioSampleArray));
                }

                // Makes sure the script parameter rows start on a new line.
                if (!optfileBuilder.ToString().EndsWith(Environment.NewLine)
                    && !optfileBuilder.ToString().EndsWith("\n")
                    && !optfileBuilder.ToString().EndsWith("\r"))
                    optfileBuilder.AppendLine();

                // Writes one row per report-specific parameter. A multiSelect parameter gives its
                // name followed by each selected option value as its own quoted field, so it can
                // have no values at all; any other type gives its name and a single value.
                foreach (var scriptInput in script.ReportSpecificParameters())
                {
                    if (scriptInput.Type == ReportInputParameter.ParameterTypes_e.multiSelect)
                    {
                        StringBuilder valuesBuilder = new StringBuilder();
                        foreach (var option in scriptInput)
                        {
                            if (option.IsSelected)
                            {
                                valuesBuilder.AppendFormat(",\"{0}\"", option.Value);
                            }
                        }
                        optfileBuilder.AppendFormat("\"{0}\"{1}", scriptInput.Name, valuesBuilder.ToString());
                    }
                    else
                    {
                        optfileBuilder.AppendFormat("\"{0}\",\"{1}\"", scriptInput.Name, scriptInput.Value);
                    }
                    optfileBuilder.AppendLine();
                }
                validOptions = true;
                // Lines are split on Environment.NewLine with empty ones dropped, and one is
                // subtracted for the label column, so the identifier row itself measures exactly
                // numberOfColumns.
                int optionColumns = optfileBuilder.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                                                    .Select(line => line.SplitCSV().Count()).Max() - 1;
                if (optionColumns > numberOfColumns)
                {
                    numberOfColumns = optionColumns;
                    validOptions = false;
                }
            }
            return optfileBuilder.ToString();
        }

        /// <summary>
        /// Writes a .opt file to specified path that adheres to Mascot predefined formatting guidelines.
        /// </summary>
        /// <param name="reportOutputPath">The absolute file path of the desired exported report.</param>
        /// <param name="optfilePath">Absolute path to where the '.opt' should be written to.</param>
        public static bool CreateReportOptions(this IProjectManager manager, Search search, ReportScript script, string reportOutputPath, string optfilePath)
        {
            // Wraps a single search and returns true only if the file was written.
            return manager.CreateReportOptions(script, reportOutputPath, optfilePath, new[] { search });
        }

        /// <summary>
        /// Builds the text, logs it in full when debug logging is enabled, and writes it to
        /// optfilePath. Any exception is converted, added to the manager's errors, and reported by
        /// returning false.
        /// </summary>
        public static bool CreateReportOptions(this IProjectManager manager, ReportScript script, string reportOutputPath, string optfilePath, params Search[] searches)
        {
            try
            {
                string optfileText = manager.CreateReportOptions(script, reportOutputPath, searches);
                if (manager.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG_LEVEL, ms_loggingmonitor.Source_e.ALL_SOURCE))
                {
                    manager.getLoggingMonitor().LogMessage(optfileText,
                                    ms_loggingmonitor.Source_e.ALL_SOURCE,
                                    ms_loggingmonitor.Level_e.DEBUG_LEVEL, 263069);
                }
                File.WriteAllText(optfilePath, optfileText);
                return true;
            }
            catch (Exception ex)
            {
                var purifierException = ex.ToPurifierException();
                manager.addError(purifierException.ErrorCode, purifierException.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates an empty file with a randomized name in the system temporary file CACHE directory (not working directory) including the correct file extension
        /// specified in the first parameter.
        /// </summary>
        public static string CreateReportExportFilePath(this ReportScript script)
        {
            // Calls CreateANOVAInputsRow only for its side effect on IsProducesMultipleFiles, and
            // discards the row. It then picks random names in the report cache until one does not
            // exist. The extension is .zip for multiple files; otherwise it is the export file
            // type with a dot added if missing, so "csv" becomes ".csv" and the default is ".htm".
            string exportOutputPath = null;
            bool isUniquePath = false;
            // Utilized later in opt construction to determine if a zip archive would be built
            CreateANOVAInputsRow(script);
            while (!isUniquePath)
            {
                if (script.IsProducesMultipleFiles)
                {
                    exportOutputPath = Path.Combine(PurifierApiEnvironment.ReportCacheDirectory, System.IO.Path.GetRandomFileName() + ".zip");
                }
                else
                {
                    exportOutputPath = Path.Combine(PurifierApiEnvironment.ReportCacheDirectory, System.IO.Path.GetRandomFileName() +
                                                    (!script.GetExportFileType(".htm").StartsWith(".") ? "." + script.GetExportFileType(".htm") : script.GetExportFileType(".htm")));
                }

                if (!File.Exists(exportOutputPath))
                {
                    isUniquePath = true;
                }
            }
            // Creates the file empty and closes the returned stream, which reserves the name and
            // releases the handle before the path is returned.
            File.Create(exportOutputPath).Close();
            return exportOutputPath;
        }
	    #endregion
	}
}

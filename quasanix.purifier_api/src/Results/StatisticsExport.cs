using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Utils;
using quasanix.denovo;
using PurifierApiExtensionMethods;
using TextWriter = System.IO.TextWriter;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// Contains functions to generate an export of search based statistics
    /// for 2 or more loaded results.
    /// This export may be used to import into a downstream statistical analysis
    /// package such as Stata.
    /// </summary>
    public static class StatisticsExport
    {
        /// <summary>
        /// Cell separator for every header and data row in all four files; lists packed into a
        /// single cell (charges, proteins, flanking residues, modifications) are joined with ";"
        /// instead, so they never split a cell.
        /// </summary>
        public static string DELIMINATOR = "\t";
        /// <summary>
        /// Written in place of any absent value so that each row still carries one cell per header
        /// column; the same text also stands in for missing sequences and protein lists in the
        /// peptides step.
        /// </summary>
        public static string MISSINGVALUE = string.Empty;

        /// <summary>
        /// Each statistical export file produced will have the form header information
        /// included at the top of the file.  This is used by many statistics packages
        /// to load these files directly.
        /// </summary>
        /// <param name="proteinsGroupingFile">This is output containing the file name, on a temporary file that lists the different log files with their assoiciated groups</param>
        /// <param name="matchesFile">This is output containing the file name, on a temporary file that lists all of the matches from all of the provided searches</param>
        /// <param name="peptidesFile">This is output containing the file name, on a temporary file that lists all the peptides formed from the provided searches</param>
        /// <param name="proteinsFile">This is output containing the file name, on a temporary file that lists the proteins which are loaded within the provided searches, as well as statistics for each of these proteins</param>
        /// <param name="errors">If errors are encountered during running of this function then any errors found are output using the pass in statistics export</param>
        /// <param name="searches">A number of searches which are to form part of this statistics export</param>
        /// <returns>True if successful, otherwise return false</returns>
        public static bool GenerateStatisticsExport(out string proteinsGroupingFile, out string matchesFile, 
            out string peptidesFile, out string proteinsFile, ErrorHandler errors, params Search[] searches)
        {
            // Single success flag threaded through every step: once it turns false, each later
            // step is skipped and the method returns false.
            bool succesful = true;
            // All four paths start as null so a caller can tell which files were never started; a
            // step assigns its path as soon as it creates its temporary file, so after a failure
            // the earlier paths, and the path of the step that failed, may already be set.
            proteinsGroupingFile = null;
            matchesFile = null;
            peptidesFile = null;
            proteinsFile = null;
            // These hold the outputs of generateMergedProteinList and stay null until it runs; the
            // peptides step reads the merged list and ratio names, and the proteins step reads all
            // five.
            List<Pair<string, double>> mergedList = null;
            List<string> ratioNames = null;
            List<Tuple<string, string, string, double?, bool>> proteinDetails = null;
            List<ProteinRatio> proteinRatios = null;
            List<ProteinPeptideCounts> proteinPSMDetails = null;

            try
            {
                // A null or empty search array is reported as a missing "searches" parameter and
                // no file is created; a single search is accepted by this check.
                if (searches == null || searches.Length == 0)
                {
                    succesful = false;
                    errors.addError(ErrorCodes_e.ERR_MISSING_PARAMETER, "searches");
                }

                // Everything below runs only when the parameter check passed.
                if (succesful == true)
                {
                    // Only the first step adds to this counter (25); later steps take their base
                    // percentage from the progress wrapper itself.
                    short currentProgresPercentage = 0;
                    //The overall intention is to get to the user more quickly for higher level 
                    //summaries of information, and producer smaller output files before larger
                    //and this is reflected in the execution order of the following functions
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(4, "ExportStatsReport".ToResourceMessage(), true, true))
                    {
                        //[0 - 25 %] - Generate the file that tells the user which search file was 
                        //given to which number.
                        progress.SetJobInfo("GeneratingGroupingFile".ToResourceMessage());
                        // The group file comes first; its path is returned as proteinsGroupingFile
                        // and the file object is passed to RegisterTemporaryFileForDeletion, so
                        // only the path leaves this method.
                        TemporaryFile searchGroupsFile = new TemporaryFile(".tmp");
                        PurifierApiEnvironment.RegisterTemporaryFileForDeletion(searchGroupsFile);
                        proteinsGroupingFile = searchGroupsFile.FilePath;
                        // Group numbers are the 1-based positions in the searches array, e.g. the
                        // third search becomes group 3; if the same Search object is passed twice,
                        // the later position overwrites the earlier one in this dictionary while
                        // the group file still gets two rows.
                        Dictionary<Search, int> searchToGroup = new Dictionary<Search, int>();
                        // File.CreateText here is the long-path-aware file API imported at the
                        // top; the writer is closed at the end of this block before the next step
                        // starts.
                        using (TextWriter writer = File.CreateText(proteinsGroupingFile))
                        {
                            // Header row of the group file: "Group", "Search" and "Description"
                            // joined by the delimiter; unlike the other files it has no type-code
                            // row.
                            writer.WriteLine(string.Format("Group{0}Search{0}Description", DELIMINATOR));
                            for (int index = 0; index < searches.Length; index++)
                            {
                                // One row per search, e.g. "1", the value of GetServerDatFile(1)
                                // and the search title, tab-separated; the group number written
                                // here matches the dictionary entry on the next line.
                                writer.WriteLine("{0}{1}{2}{1}{3}", index + 1, DELIMINATOR, searches[index].GetServerDatFile(1), searches[index].Title);
                                searchToGroup[searches[index]] = (index+1);
                            }
                        }
                        // The group file counts as the first quarter of the overall progress.
                        currentProgresPercentage += 25;
                        progress.UpdateProgress(1, 100, currentProgresPercentage);

                        // Cancellation is checked between every step; a cancel here leaves the
                        // group file written but stops everything else.
                        if (progress.IsCancelRequested())
                        {
                            succesful = false;
                        }

                        if (succesful)
                        {
                            // The merged list is built before the matches file even though the
                            // matches step does not use it; it returns an empty list if a search
                            // load is cancelled and null if a cancel is requested while proteins
                            // are being processed.
                            mergedList = generateMergedProteinList(searches, progress, searchToGroup, out ratioNames, out proteinDetails, out proteinRatios, out proteinPSMDetails);

                            //[25 - 50 %] - Generate a file containing the matches we have observed.
                            if (progress.IsCancelRequested())
                            {
                                succesful = false;
                            }
                            else
                            {
                                // The matches file depends only on the searches; it returns false
                                // on cancel, and its path is set even when it fails part way.
                                succesful = generateMatchesFile(searches, progress, out matchesFile);
                            }
                        }

                        //[50 - 75 %] - Generate a file containing the unique peptides we have observed.
                        if (succesful)
                        {
                            // Each step repeats the cancel check so a cancel between steps is
                            // honoured before the next file is created.
                            if (progress.IsCancelRequested())
                            {
                                succesful = false;
                            }
                            else
                            {
                                // The peptides file walks the merged protein list in its stored
                                // order and uses the collected ratio names for its ratio columns.
                                succesful = generatePeptidesFile(searches, progress, mergedList, ratioNames, out peptidesFile);
                            }
                        }

                        //[75 - 100 %] - Generate a file containing the proteins we have observed.
                        if (succesful)
                        {
                            // Last and largest step; it needs every list collected by the merge
                            // plus the group numbers.
                            if (progress.IsCancelRequested())
                            {
                                succesful = false;
                            }
                            else
                            {
                                // Column layout depends on the search order and ratio names, and
                                // each row is filled by looking up the details, counts and ratios
                                // gathered during the merge.
                                succesful = generateProteinsFile(searches, progress, mergedList, ratioNames, searchToGroup, 
                                    proteinDetails, proteinRatios, proteinPSMDetails, out proteinsFile);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from any step ends up here: it is converted to the API's exception
                // type, its code and message are added to the error handler, and it is logged, so
                // the caller sees false plus an error rather than an exception.
                PurifierApiInternalException purifierException = ex.ToPurifierException();
                errors.addError(purifierException.ErrorCode, purifierException.Message);
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, (ms_loggingmonitor.Source_e)6, PurifierApiEnvironment.IsLogExceptionStackTrace);
                succesful = false;
            }

            // True only when every step finished without cancellation, failed load or exception.
            return succesful;
        }

        /// <summary>
        /// Outputs a file in the format of:
        /// Primary key	#!{Type}N
        /// Accession	T
        /// Description	T
        /// Database	C
        /// Mol. Weight [kDa]	N
        /// Match counts (all) group_1	N
        /// Match counts (sig all) group_1	N
        /// Sequence count (sig all) group_1	N
        /// Sequence count (sig unique) group_1	N
        /// Match counts (all) group_2	N
        /// Match counts (sig all) group_2	N
        /// Sequence count (sig all) group_2	N
        /// Sequence count (sig unique) group_2	N
        /// Decoy	C
        /// Ratio 1 group_1 [N]	N
        /// Ratio 1 group_2 [N]	N
        /// Ratio 1 group_1 [SD]	N
        /// Ratio 1 group_2 [SD]	N
        /// Ratio 2 group_1 [p]	N
        /// Ratio 2 group_2 [p]	N
        /// Ratio 1 group_1	E
        /// Ratio 1 group_2	E
        /// 
        /// </summary>
        private static bool generateProteinsFile(Search[] searches, PurifierProgressWrapper progress, 
            List<Pair<string, double>> proteinHitList, List<string> ratioNames, Dictionary<Search, int> searchToGroup, 
            List<Tuple<string, string, string, double?, bool>> proteinDetails, List<ProteinRatio> proteinRatios, 
            List<ProteinPeptideCounts> proteinPSMDetails, out string proteinsFile)
        {
            // Creates the proteins file and returns its path before writing, so the path is set
            // even if writing later fails.
            progress.SetJobInfo("GeneratingProteinsFile".ToResourceMessage());
            TemporaryFile proteinMatchesFile = new TemporaryFile(".tmp");
            proteinsFile = proteinMatchesFile.FilePath;
            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(proteinMatchesFile);
            bool succesful = true;
            // The writer is disposed when the block ends, including on the early return after a
            // cancel.
            using (TextWriter writer = File.CreateText(proteinsFile))
            {
                // In this method headerType collects the column names and headerComment the type
                // codes; the names row is still written first, matching the other files.
                StringBuilder headerType = new StringBuilder();
                StringBuilder headerComment = new StringBuilder();

                // The first column is the row counter; its type cell carries the "#!{Type}" prefix
                // ahead of the code N, as in the other two data files.
                appendHeaderInfo(headerType, "Primary key");
                appendHeaderInfo(headerComment, "#!{Type}N");
                appendHeaderInfo(headerType, "Accession");
                appendHeaderInfo(headerComment, "T");
                appendHeaderInfo(headerType, "Description");
                appendHeaderInfo(headerComment, "T");
                appendHeaderInfo(headerType, "Database");
                appendHeaderInfo(headerComment, "C");
                appendHeaderInfo(headerType, "Mol. Weight [kDa]");
                appendHeaderInfo(headerComment, "N");

                // Four count columns per search, in search order; e.g. two searches give all four
                // group_1 columns followed by all four group_2 columns, eight in total.
                foreach (Search search in searches)
                {
                    // The group number comes from the dictionary built at the start, so the column
                    // suffix matches the number in the group file.
                    int groupNo = searchToGroup[search];
                    appendHeaderInfo(headerType, String.Format("Match counts (all) group_{0}", groupNo));
                    appendHeaderInfo(headerComment, "N");
                    appendHeaderInfo(headerType, String.Format("Match counts (sig all) group_{0}", groupNo));
                    appendHeaderInfo(headerComment, "N");
                    appendHeaderInfo(headerType, String.Format("Sequence count (sig all) group_{0}", groupNo));
                    appendHeaderInfo(headerComment, "N");
                    appendHeaderInfo(headerType, String.Format("Sequence count (sig unique) group_{0}", groupNo));
                    appendHeaderInfo(headerComment, "N");
                }

                // The decoy decision is taken from the first search that is loaded at this point;
                // searches loaded by earlier steps have already been unloaded again, so only
                // searches the caller loaded count here.
                Search searchSample = searches.Where(s => s.Loaded == true).FirstOrDefault();
                bool containsDecoyProteins = true;
                // The Decoy column is dropped only when that sample search reports a DECOY
                // parameter of 1; when no search is loaded the column is kept.
                if (searchSample != null && searchSample.Mascotresfile._params().getDECOY() == 1)
                {
                    containsDecoyProteins = false;
                }

                // Whatever is decided here must match the decoy cell written in each data row
                // below, which tests the same flag.
                if (containsDecoyProteins == true)
                {
                    appendHeaderInfo(headerType, "Decoy");
                    appendHeaderInfo(headerComment, "C");
                }

                //Ratio 1 group_1 [N]  N
                //Ratio 1 group_2 [N]  N
                //Ratio 1 group_1 [SD] N
                //Ratio 1 group_2 [SD] N
                //Ratio 2 group_1 [p]  N 
                //Ratio 2 group_2 [p]  N
                //Ratio 1 group_1      E 
                //Ratio 1 group_2      E
                foreach (string ratioName in ratioNames)
                {
                    // The ratio columns come in four blocks, N, SD, p and then the ratio value,
                    // and each block is ordered by ratio first and group second; e.g. ratios R1
                    // and R2 with two searches give R1 group_1, R1 group_2, R2 group_1, R2 group_2
                    // in every block, sixteen columns in all.
                    foreach (Search search in searches)
                    {
                        short groupId = (short)searchToGroup[search];
                        appendHeaderInfo(headerType, String.Format("{0} group_{1} [N]", ratioName, groupId));
                        appendHeaderInfo(headerComment, "N");
                    }
                }
                // Second block: standard deviation columns, in the same ratio-then-group order as
                // the first.
                foreach (string ratioName in ratioNames)
                {
                    foreach (Search search in searches)
                    {
                        short groupId = (short)searchToGroup[search];
                        appendHeaderInfo(headerType, String.Format("{0} group_{1} [SD]", ratioName, groupId));
                        appendHeaderInfo(headerComment, "N");
                    }
                }
                // Third block: the [p] columns, again ratio then group.
                foreach (string ratioName in ratioNames)
                {
                    foreach (Search search in searches)
                    {
                        short groupId = (short)searchToGroup[search];
                        appendHeaderInfo(headerType, String.Format("{0} group_{1} [p]", ratioName, groupId));
                        appendHeaderInfo(headerComment, "N");
                    }
                }
                // Final block: the ratio values themselves, with type code E instead of N.
                foreach (string ratioName in ratioNames)
                {
                    foreach (Search search in searches)
                    {
                        short groupId = (short)searchToGroup[search];
                        appendHeaderInfo(headerType, String.Format("{0} group_{1}", ratioName, groupId));
                        appendHeaderInfo(headerComment, "E");
                    }
                }
                // Names row first, type-code row second, each a single delimiter-joined line.
                writer.WriteLine(headerType);
                writer.WriteLine(headerComment);

                // Progress share per protein; e.g. 200 proteins give 0.5 each. With an empty list
                // the division yields infinity rather than throwing, and the loop below never uses
                // it.
                double percentComplete = 100.0 / proteinHitList.Count;
                int completedProteinsCount = 0;
                // Rows follow the merged list order, which is ascending by best score when more
                // than one search was merged.
                foreach (Pair<string, double> accession in proteinHitList)
                {
                    // The primary key is the running row number starting at 0, not the accession,
                    // so the first protein row has key 0.
                    writer.Write(completedProteinsCount);
                    writer.Write(DELIMINATOR);
                    writer.Write(accession.Item1);
                    writer.Write(DELIMINATOR);

                    // The merge adds exactly one details entry whenever it first adds an accession
                    // to the hit list, so this lookup finds an entry for every accession; it scans
                    // the whole details list for each row.
                    Tuple<string, string, string, double?, bool> protDetails =
                        proteinDetails.Where(prot => prot.Item1 == accession.Item1).FirstOrDefault();
                    writer.Write(protDetails.Item2);
                    writer.Write(DELIMINATOR);
                    writer.Write(protDetails.Item3);
                    writer.Write(DELIMINATOR);
                    // Molecular weight is written only when the mass is known; otherwise the cell
                    // is left as the missing value.
                    if (protDetails.Item4 != null)
                    {
                        //Moleculwe weight
                        writer.Write(protDetails.Item4.Value);
                    }
                    else
                    {
                        writer.Write(MISSINGVALUE);
                    }
                    writer.Write(DELIMINATOR);

                    // Count cells follow the same search order as the header, four per search.
                    foreach (Search search in searches)
                    {
                        short groupId = (short)searchToGroup[search];
                        // The merge added one counts entry per protein per search, so at most one
                        // entry matches an accession and group; when the protein was not found in
                        // a search, the Accession check below sees null and four missing cells are
                        // written instead.
                        ProteinPeptideCounts proteinGroupCounts = proteinPSMDetails.Where(p => p.Accession == accession.Item1).Where(p => p.Group == groupId).FirstOrDefault();
                        if (proteinGroupCounts.Accession != null)
                        {
                            writer.Write(proteinGroupCounts.NumPeptides);
                            writer.Write(DELIMINATOR);
                            writer.Write(proteinGroupCounts.NumSigPeptides);
                            writer.Write(DELIMINATOR);
                            writer.Write(proteinGroupCounts.NumSigSequences);
                            writer.Write(DELIMINATOR);
                            writer.Write(proteinGroupCounts.NumUniqueSigSequences);
                            writer.Write(DELIMINATOR);
                        }
                        else
                        {
                            writer.Write(MISSINGVALUE);
                            writer.Write(DELIMINATOR);
                            writer.Write(MISSINGVALUE);
                            writer.Write(DELIMINATOR);
                            writer.Write(MISSINGVALUE);
                            writer.Write(DELIMINATOR);
                            writer.Write(MISSINGVALUE);
                            writer.Write(DELIMINATOR);
                        }
                    }

                    // The decoy cell is "+" for a concatenated decoy match and missing otherwise,
                    // and is written only when the header has the Decoy column.
                    if (containsDecoyProteins == true)
                    {
                        writer.Write(((protDetails.Item5 == true ? "+" : MISSINGVALUE)));
                        writer.Write(DELIMINATOR);
                    }

                    //Ratio 1 group_1 [N]  N
                    foreach (string ratio in ratioNames)
                    {
                        // Each cell filters the full ratio list by accession, group and ratio
                        // name, so the work grows with proteins times ratio names times searches,
                        // repeated for each of the four blocks.
                        foreach (Search search in searches)
                        {
                            short groupId = (short)searchToGroup[search];
                            ProteinRatio proteinRatio = proteinRatios.Where(r => r.Accession == accession.Item1).Where(r => r.Group == groupId).Where(r => r.RatioName == ratio).FirstOrDefault();
                            // A missing ratio entry and an entry with a null value both produce an
                            // empty cell, keeping the column count the same either way.
                            if (proteinRatio.Accession != null)
                            {
                                // N holds the sample size that the merge read from the protein
                                // ratio.
                                writer.Write(proteinRatio.N != null ? (proteinRatio.N.Value.ToString()) : (MISSINGVALUE));
                                writer.Write(DELIMINATOR);
                            }
                            else
                            {
                                writer.Write(MISSINGVALUE);
                                writer.Write(DELIMINATOR);
                            }
                        }
                    }

                    //Ratio 1 group_1 [SD] N
                    foreach (string ratio in ratioNames)
                    {
                        // Second block, standard deviation; null when the merge found the value
                        // -1.
                        foreach (Search search in searches)
                        {
                            short groupId = (short)searchToGroup[search];
                            ProteinRatio proteinRatio = proteinRatios.Where(r => r.Accession == accession.Item1).Where(r => r.Group == groupId).Where(r => r.RatioName == ratio).FirstOrDefault();
                            if (proteinRatio.Accession != null)
                            {
                                writer.Write(proteinRatio.SD != null ? (proteinRatio.SD.Value.ToString()) : (MISSINGVALUE));
                                writer.Write(DELIMINATOR);
                            }
                            else
                            {
                                writer.Write(MISSINGVALUE);
                                writer.Write(DELIMINATOR);
                            }
                        }
                    }
                    // Third block writes RatioProbability for the [p] columns, in the same
                    // ratio-then-group order.
                    foreach (string ratio in ratioNames)
                    {
                        foreach (Search search in searches)
                        {
                            short groupId = (short)searchToGroup[search];
                            ProteinRatio proteinRatio = proteinRatios.Where(r => r.Accession == accession.Item1).Where(r => r.Group == groupId).Where(r => r.RatioName == ratio).FirstOrDefault();
                            if (proteinRatio.Accession != null)
                            {
                                writer.Write(proteinRatio.RatioProbability != null ? (proteinRatio.RatioProbability.Value.ToString()) : (MISSINGVALUE));
                                writer.Write(DELIMINATOR);
                            }
                            else
                            {
                                writer.Write(MISSINGVALUE);
                                writer.Write(DELIMINATOR);
                            }
                        }
                    }
                    // Last block writes the ratio value itself, null when the merge found a value
                    // of 0.
                    foreach (string ratio in ratioNames)
                    {
                        foreach (Search search in searches)
                        {
                            short groupId = (short)searchToGroup[search];
                            ProteinRatio proteinRatio = proteinRatios.Where(r => r.Accession == accession.Item1).Where(r => r.Group == groupId).Where(r => r.RatioName == ratio).FirstOrDefault();
                            if (proteinRatio.Accession != null)
                            {
                                writer.Write(proteinRatio.RatioValue != null ? (proteinRatio.RatioValue.Value.ToString()) : (MISSINGVALUE));
                                writer.Write(DELIMINATOR);
                            }
                            else
                            {
                                writer.Write(MISSINGVALUE);
                                writer.Write(DELIMINATOR);
                            }
                        }
                    }

                    // Every cell above is followed by a delimiter, so each protein row ends with a
                    // trailing tab before the line break.
                    writer.WriteLine();

                    // Cancellation is checked only after a full row is written, so the file never
                    // ends on a half row; the loop stops and the method returns false.
                    if (progress.IsCancelRequested())
                    {
                        succesful = false;
                        break;
                    }
                    ++completedProteinsCount;
                    // Truncated to whole percent; e.g. 0.5 per protein after 3 proteins gives 1.5,
                    // written as 1.
                    short overallCompletionPercentage = (short)(percentComplete * completedProteinsCount);
                    progress.UpdateProgress(4, overallCompletionPercentage, progress.GetPercentageCompleted(), false, 
                                            "OutputProteinData".ToResourceMessage(accession.Item1));
                }
            }
            return succesful;
        }

        /// <summary>
        /// Outputs a file in the format of:
        /// Primary key	#!{Type}N
        /// Sequence	T
        /// Charge	M
        /// Modifications	T
        /// Proteins	T
        /// Search ID	T
        /// Ratio 1	C
        /// Ratio 2	C
        /// Ratio 1 group_1 [Std. Error]	N
        /// Ratio 1 group_2 [Std. Error]	N
        /// Ratio 2 group_1 [Std. Error]	N
        /// Ratio 2 group_2 [Std. Error]	N
        /// Score	N
        /// Missed cleavages	N
        /// NumProteins	N
        /// matchType	C
        /// </summary>
        private static bool generatePeptidesFile(Search[] searches, PurifierProgressWrapper progress, List<Pair<string, double>> proteinHitList, List<string> ratioNames, out string peptidesFile)
        {
            // Creates the peptides file and returns its path before any rows are written.
            progress.SetJobInfo("GeneratingPeptidesFile".ToResourceMessage());
            TemporaryFile peptideDataFile = new TemporaryFile(".tmp");
            peptidesFile = peptideDataFile.FilePath;
            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(peptideDataFile);

            bool succesful = true;
            using (TextWriter writer = File.CreateText(peptidesFile))
            {
                StringBuilder headerType = new StringBuilder();
                StringBuilder headerComment = new StringBuilder();
                // These caches live for the whole call, across all searches, so the first search
                // that resolves a sequence decides its Proteins and missed-cleavage cells for the
                // same sequence in later searches.
                MultiMap<string, string> sequenceToProteins = new MultiMap<string, string>();
                Dictionary<string, int> sequenceToMissedCleavage = new Dictionary<string, int>();

                // Here headerComment holds the column names and headerType the type codes, the
                // reverse of the proteins step; the names row is still written first.
                appendHeaderInfo(headerComment, "Primary key");
                appendHeaderInfo(headerType, "#!{Type}N");
                appendHeaderInfo(headerComment, "Sequence");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Charge");
                appendHeaderInfo(headerType, "M");
                appendHeaderInfo(headerComment, "Modifications");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Proteins");
                appendHeaderInfo(headerType, "T");

                // The component columns depend only on the first search's quantitation method; the
                // caller has already ensured that the array is not empty.
                if (MsParserExtensionMethods.IsMS1QuantMethod(searches[0].QuantitationMethod))
                {
                    IEnumerable<string> components = MsParserExtensionMethods.GetComponentNames(searches[0].QuantitationMethod);
                    foreach (string componentName in components)
                    {
                        // One "<component> Observed" column per component; data rows write True or
                        // False into it for MS1 quantitation matches.
                        appendHeaderInfo(headerComment, String.Format("{0} Observed", componentName));
                        appendHeaderInfo(headerType, "T");
                    }
                }

                appendHeaderInfo(headerComment, "Search ID");
                appendHeaderInfo(headerType, "T");

                // One "Selected" column per ratio, filled with True or False depending on whether
                // the peptide ratio is excluded.
                foreach (string ratioName in ratioNames)
                {
                    appendHeaderInfo(headerComment, String.Format("{0} Selected", ratioName));
                    appendHeaderInfo(headerType, "C");
                }

                appendHeaderInfo(headerComment, "Missed cleavages");
                appendHeaderInfo(headerType, "N");
                // For MS1 quantitation the score, expect and Mr(calc) columns repeat per
                // component, followed by Fraction, Correlation, Intensity and one standard-error
                // column per ratio; other methods get a single Score and Expect pair.
                if (MsParserExtensionMethods.IsMS1QuantMethod(searches[0].QuantitationMethod))
                {
                    //Generate headers for the joint scores (per component if MS1Quant)
                    IEnumerable<string> components = MsParserExtensionMethods.GetComponentNames(searches[0].QuantitationMethod);
                    foreach (string componentName in components)
                    {
                        appendHeaderInfo(headerComment, String.Format("{0} Score", componentName));
                        appendHeaderInfo(headerType, "N");
                    }

                    //Generate headers for the joint expect's (per component if MS1Quant)
                    foreach (string componentName in components)
                    {
                        appendHeaderInfo(headerComment, String.Format("{0} Expect", componentName));
                        appendHeaderInfo(headerType, "N");
                    }

                    //Generate headers for the joint Mr(calc) (per component if MS1Quant)
                    foreach (string componentName in components)
                    {
                        appendHeaderInfo(headerComment, String.Format("{0} Mr(calc)", componentName));
                        appendHeaderInfo(headerType, "N");
                    }

                    appendHeaderInfo(headerComment, "Fraction");
                    appendHeaderInfo(headerType, "N");

                    appendHeaderInfo(headerComment, "Correlation");
                    appendHeaderInfo(headerType, "N");

                    appendHeaderInfo(headerComment, "Intensity");
                    appendHeaderInfo(headerType, "N");

                    foreach (string ratioName in ratioNames)
                    {
                        appendHeaderInfo(headerComment, String.Format("{0} [Std. Error]", ratioName));
                        appendHeaderInfo(headerType, "N");
                    }
                }
                else
                {
                    appendHeaderInfo(headerComment, "Score");
                    appendHeaderInfo(headerType, "N");
                    appendHeaderInfo(headerComment, "Expect");
                    appendHeaderInfo(headerType, "N");
                }

                // The ratio value columns come last, so the row can end on the final ratio without
                // a trailing delimiter.
                foreach (string ratioName in ratioNames)
                {
                    appendHeaderInfo(headerComment, ratioName);
                    appendHeaderInfo(headerType, "E");
                }

                // Names row, then the type-code row.
                writer.WriteLine(headerComment);
                writer.WriteLine(headerType);

                //We cannot assume there is only a single search, thus using the
                //first search as a sample is risky, and has lead to an error report.
                //We need to only call the getNumPeptides once, thusinsetad we
                //track a unique set of peptides.
                long globalAutoPeptideLink = 0;

                // Each search gets an equal, truncated share of this 25 % step; e.g. 3 searches
                // give 8 each, so the step totals 24.
                short percentageIncrement = (short)(25.0 / searches.Length);
                // Base percentage taken from the progress already reported by earlier steps.
                short globalCompletionCount = progress.GetPercentageCompleted();
                //Iterate through each search that has been provided in the order it has been given to us.
                foreach (Search search in searches)
                {
                    // A cancel in the previous search stops the remaining searches; the current
                    // search still finished its progress update and unload.
                    if (succesful == false)
                    {
                        break;
                    }

                    // Remembers whether the caller had loaded the search, so only searches loaded
                    // here are unloaded at the end.
                    bool alreadyLoaded = search.Loaded;
                    bool isCancelled = false;
                    if (!alreadyLoaded)
                    {
                        search.Load(out isCancelled);
                        if (isCancelled == true ||
                            search.Loaded == false || 
                            search.IsValid == false)
                        {
                            // A cancelled, failed or invalid load ends the whole export; returning
                            // from inside the using block still closes the writer.
                            return false;
                        }
                    }
                    progress.UpdateProgress(3, 0, globalCompletionCount, false, "OutputPeptidesData".ToResourceMessage(search.Title));
                    // Keys seen are reset per search: within one search a peptide found under
                    // several proteins is written once, under the first protein in hit-list order,
                    // while another search may write the same key again.
                    HashSet<ms_peptide_quant_key> peptidesSeen = new HashSet<ms_peptide_quant_key>();
                    // Loops over the merged accessions and stops as soon as the success flag turns
                    // false.
                    for (int index = 0; index < proteinHitList.Count && succesful; index++)                    
                    {
                        string accession = proteinHitList[index].Item1;
                        // The protein is looked up through the proteins manager first and then
                        // among the anchor proteins by accession; a protein found in neither, or
                        // one that is not a QuantitationProtein, contributes no rows.
                        IPurifierProtein protein = search.ProteinsManager.GetProtein(accession);
                        if (protein == null)
                        {
                            protein = search.AnchorProteins().Where(prot => prot.Accession == accession).FirstOrDefault();
                        }
                        if (protein != null && protein is QuantitationProtein)
                        {
                            QuantitationProtein qp = (protein as QuantitationProtein);
                            foreach (IQuantitationPeptideMatch match in qp.QuantitationPeptides)
                            {
                                if (!peptidesSeen.Contains(match.Key))
                                {
                                    peptidesSeen.Add(match.Key);
                                    // The primary key is a running counter shared by all searches
                                    // in this call, starting at 0.
                                    writer.Write(globalAutoPeptideLink);
                                    writer.Write(DELIMINATOR);

                                    // The sequence comes from the MS1 match when it is one,
                                    // otherwise from its first peptide, and falls back to the
                                    // missing value when it has no peptides.
                                    string sequence = String.Empty;
                                    if (match is MS1QuantMatch)
                                    {
                                        sequence = (match as MS1QuantMatch).Sequence;
                                    }
                                    else if(match.HasPeptides)
                                    {
                                        sequence = match.Peptides.First().Sequence;
                                    }
                                    else
                                    {
                                        sequence = MISSINGVALUE;
                                    }
                                    writer.Write(sequence);
                                    writer.Write(DELIMINATOR);
                                    // Charge follows the same order of sources as the sequence.
                                    if (match is MS1QuantMatch)
                                    {
                                        writer.Write((match as MS1QuantMatch).QuantMatch.getChargeState());
                                    }
                                    else if (match.HasPeptides)
                                    {
                                        writer.Write(match.Peptides.First().Charge);
                                    }
                                    else
                                    {
                                        writer.Write(MISSINGVALUE);
                                    }
                                    writer.Write(DELIMINATOR);
                                    writer.Write(match.Modifications);
                                    writer.Write(DELIMINATOR);

                                    // A sequence already resolved, in this or an earlier search,
                                    // reuses its cached protein list joined with ";".
                                    if (sequenceToProteins.ContainsKey(sequence))
                                    {
                                        writer.Write(sequenceToProteins[sequence].ToDelimitedString(";"));
                                    }
                                    else
                                    {
                                        //we do not have a protein for this one.
                                        IQuantitationPeptideMatch pepMatch = null;
                                        // Uses the match itself when it has peptides, otherwise
                                        // the first other match on the same protein whose first
                                        // peptide has the same sequence.
                                        if (match.HasPeptides)
                                        {
                                            pepMatch = match;
                                        }
                                        else
                                        {
                                            pepMatch = qp.QuantitationPeptides.Where(p => p.HasPeptides && p.Peptides.First().Sequence == sequence).FirstOrDefault();
                                        }

                                        // The protein list comes from the first peptide's query
                                        // and rank; the extra vectors receive other outputs of the
                                        // call and are not read afterwards.
                                        if (pepMatch != null)
                                        {
                                            vectori ArraySearchIndex = new vectori();
                                            vectori Header_index = new vectori();
                                            VectorString ProteinAccessions = new VectorString();
                                            VectorString ProteinDescriptions = new VectorString();
                                            vectori NoOfMemberProts = new vectori();
                                            vectori NoOfMembers = new vectori();
                                            vectori NoPeptideHits = new vectori();

                                            VectorString PrimaryProts = search.Summary.getAllProteinsWithThisPepMatch(pepMatch.Peptides.First().Query, pepMatch.Peptides.First().Rank, ArraySearchIndex, Header_index, ProteinAccessions, ProteinDescriptions, NoOfMemberProts, NoOfMembers, NoPeptideHits);

                                            // Caches the list so later matches with this sequence
                                            // skip the lookup.
                                            sequenceToProteins[sequence] = new List<string>();
                                            sequenceToProteins[sequence].AddRange(PrimaryProts);

                                            writer.Write(PrimaryProts.ToDelimitedString(";"));

                                            // The missed-cleavage cache is filled only in this
                                            // branch, together with the protein cache, so a
                                            // sequence is never added to it twice.
                                            sequenceToMissedCleavage.Add(sequence, (pepMatch.Peptides.First() as PurifierPeptideMascot).MascotPeptide.getMissedCleavages());
                                        }
                                        else
                                        {
                                            // A sequence with no usable peptide is still recorded
                                            // in the protein cache, so later matches with it skip
                                            // the lookup.
                                            sequenceToProteins.Add(sequence, MISSINGVALUE);
                                            writer.Write(MISSINGVALUE);
                                        }
                                    }
                                    writer.Write(DELIMINATOR);

                                    // scanPerComponent gathers the peptides behind each component,
                                    // and componentEmpty stores, per component, the identified
                                    // flag computed below.
                                    MultiMap<string, IPurifierPeptide> scanPerComponent = new MultiMap<string, IPurifierPeptide>();
                                    Dictionary<string, bool> componentEmpty = new Dictionary<string, bool>();                                    
                                    // Components are written only for MS1 quantitation matches,
                                    // one Observed cell each, in the order GetComponentNames
                                    // returns them.
                                    if (match is MS1QuantMatch)
                                    {
                                        //Generate headers for the joint scores (per component if MS1Quant)
                                        IEnumerable<string> components = MsParserExtensionMethods.GetComponentNames(search.QuantitationMethod);
                                        MS1QuantMatch matchMS1 = (match as MS1QuantMatch);
                                        foreach (string componentName in components)
                                        {
                                            ms_ms1quant_match_component component = matchMS1.QuantMatch.getComponent(componentName);
                                            bool isIdentified = component.isComponentIdentified();
                                            // For replicate methods a component not identified
                                            // overall is retried per project, from 1 up to the
                                            // project count, stopping at the first project where
                                            // it is identified.
                                            if (isIdentified == false && MsParserExtensionMethods.IsReplicate(search.QuantitationMethod))
                                            {
                                                for (int projectId = 1; projectId <= search.ProjectManager.Projects.Count && isIdentified == false; projectId++)
                                                {
                                                    isIdentified = component.isComponentIdentified(projectId);
                                                }
                                            }
                                            // The value stored is the identified flag, so true
                                            // means the component was identified.
                                            componentEmpty[componentName] = isIdentified;
                                            if (component != null && isIdentified == true)
                                            {
                                                if (MsParserExtensionMethods.IsReplicate(search.QuantitationMethod))
                                                {
                                                    // Picks the first of the match's components whose
                                                    // name equals this component name; without one, no
                                                    // peptides are collected for it.
                                                    QuantMatchComponent amalgamatedComponent = null;
                                                    for (int even = 0; even < matchMS1.ComponentsCount && amalgamatedComponent == null; even++)
                                                    {
                                                        if (matchMS1.GetComponent(even).Component.getComponent() == componentName)
                                                        {
                                                            amalgamatedComponent = matchMS1.GetComponent(even);
                                                        }
                                                    }
                                                    if (amalgamatedComponent != null)
                                                    {
                                                        // Peptide keys are 1-based; a peptide is kept only
                                                        // when its query's project index is among the
                                                        // component's file indexes.
                                                        for (int pepCtr = 1; pepCtr <= component.getNumPeptides(); pepCtr++)
                                                        {
                                                            int queryNo = 0, rank = 0;
                                                            component.getPeptideKey(pepCtr, ref queryNo, ref rank);

                                                            int? projectArrayIndex = search.GetQueryProjectIndex(queryNo);

                                                            if (projectArrayIndex != null && amalgamatedComponent.ComponentFileIndexes.Contains(projectArrayIndex.Value))
                                                            {
                                                                IPurifierPeptide peptide;
                                                                if(search.PeptidesManager.GetPurifierPeptide(
                                                                    queryNo, rank, out peptide))
                                                                {
                                                                    scanPerComponent.Add(componentName, peptide);
                                                                }
                                                            }
                                                        }
                                                        // The fallback keeps the match's peptides whose
                                                        // project index belongs to this component's files.
                                                        if(!scanPerComponent.ContainsKey(componentName))
                                                        {
                                                            //This is a workaround for datasets where some
                                                            //queries with zero intensity exist and hence the
                                                            //correspondeng search index was not getting included
                                                            //in the isReplicate.getComponent().getPeptideQueryIndex
                                                            //call.
                                                            foreach (IPurifierPeptide peptide in matchMS1.Peptides)
                                                            {
                                                                if (peptide.ProjectIndex != null)
                                                                {
                                                                    if (amalgamatedComponent.ComponentFileIndexes.Contains(peptide.ProjectIndex.Value))
                                                                    {
                                                                        scanPerComponent.Add(componentName, peptide);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Non-replicate methods keep every peptide key of
                                                    // the component that the peptides manager can
                                                    // resolve.
                                                    for (int pepCtr = 1; pepCtr <= component.getNumPeptides(); pepCtr++)
                                                    {
                                                        int queryNo = 0, rank = 0;
                                                        component.getPeptideKey(pepCtr, ref queryNo, ref rank);
                                                        IPurifierPeptide peptide;
                                                        if (search.PeptidesManager.GetPurifierPeptide(queryNo, rank, out peptide))
                                                        {
                                                            scanPerComponent.Add(componentName, peptide);
                                                        }
                                                    }
                                                }
                                                // TextWriter writes the bool as "True" or "False" in
                                                // the Observed cell.
                                                writer.Write(true);
                                            }
                                            else
                                            {
                                                writer.Write(false);
                                            }
                                            writer.Write(DELIMINATOR);
                                        }
                                    }

                                    // Search ID column, the same value the group and matches files
                                    // use for this search.
                                    writer.Write(search.GetServerDatFile(1));
                                    writer.Write(DELIMINATOR);

                                    //write Ratio 1  C - Including/Excluding
                                    foreach (string ratioName in ratioNames)
                                    {
                                        // The Selected cell is True when the peptide ratio is not
                                        // excluded for the protein the key was first met under,
                                        // identified by its accession and database.
                                        ms_peptide_quant_ratio peptideRatio = match.GetRatio(ratioName);
                                        bool result = !search.QuantitationResults.IsPeptideRatioExcluded(
                                            peptideRatio.getKey(), ratioName, qp.Accession, qp.DB);
                                        writer.Write(result);
                                        writer.Write(DELIMINATOR);
                                    }

                                    int missedCleavages;
                                    // Missed cleavages are known only for sequences whose protein
                                    // lookup found a peptide; others get a missing cell.
                                    if (sequenceToMissedCleavage.TryGetValue(sequence, out missedCleavages))
                                    {
                                        writer.Write(missedCleavages);
                                    }
                                    else
                                    {
                                        writer.Write(MISSINGVALUE);
                                    }
                                    writer.Write(DELIMINATOR);
                                    if (match is MS1QuantMatch)
                                    {
                                        //Generate headers for the joint scores (per component if MS1Quant)
                                        IEnumerable<string> components = MsParserExtensionMethods.GetComponentNames(search.QuantitationMethod);
                                        // For each component, keeps the collected peptide with the
                                        // highest ion score, which then feeds the score, expect
                                        // and Mr(calc) cells.
                                        Dictionary<string, quasanix.purifier_api.Peptide.IPurifierPeptide> 
                                            highestScorePerComponent = new Dictionary<string,IPurifierPeptide>();
                                        foreach (string componentName in components)
                                        {
                                            if(scanPerComponent.ContainsKey(componentName))
                                            {
                                                IPurifierPeptide peptide = scanPerComponent[componentName].OrderByDescending(pep => pep.IonScore.Value).FirstOrDefault();
                                                if (peptide != null)
                                                {
                                                    highestScorePerComponent.Add(componentName, peptide);
                                                }
                                            }
                                        }

                                        //Generate headers for the joint scores (per component if MS1Quant)
                                        foreach (string componentName in components)
                                        {
                                            // Score cell: the top peptide's ion score when there
                                            // is one; an identified component without a top
                                            // peptide writes whether any peptide was collected for
                                            // it; otherwise the cell is empty.
                                            IPurifierPeptide peptide = highestScorePerComponent.ContainsKey(componentName) ? highestScorePerComponent[componentName] : null;
                                            if (peptide != null)
                                            {
                                                writer.Write(peptide.IonScore);
                                                writer.Write(DELIMINATOR);
                                            }
                                            else if (componentEmpty[componentName] == true)
                                            {
                                                writer.Write(scanPerComponent.ContainsKey(componentName));
                                                writer.Write(DELIMINATOR);
                                            }
                                            else
                                            {
                                                writer.Write(MISSINGVALUE);
                                                writer.Write(DELIMINATOR);
                                            }
                                        }

                                        // Expect cell per component from the same top peptide,
                                        // empty when there is none.
                                        foreach (string componentName in components)
                                        {
                                            IPurifierPeptide peptide = highestScorePerComponent.ContainsKey(componentName) ? highestScorePerComponent[componentName] : null;
                                            if (peptide != null)
                                            {
                                                writer.Write(peptide.Expect);
                                                writer.Write(DELIMINATOR);
                                            }
                                            else
                                            {
                                                writer.Write(MISSINGVALUE);
                                                writer.Write(DELIMINATOR);
                                            }
                                        }

                                        //Generate headers for the joint Mr(calc) (per component if MS1Quant)
                                        foreach (string componentName in components)
                                        {
                                            
                                            // Mr(calc) per component from the same top peptide,
                                            // empty when there is none.
                                            IPurifierPeptide peptide = highestScorePerComponent.ContainsKey(componentName) ? highestScorePerComponent[componentName] : null;
                                            if (peptide != null)
                                            {
                                                writer.Write(peptide.MrCalc);
                                                writer.Write(DELIMINATOR);
                                            }
                                            else
                                            {
                                                writer.Write(MISSINGVALUE);
                                                writer.Write(DELIMINATOR);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Peptide 1 score
                                        writer.Write(match.Peptides.First().IonScore);
                                        writer.Write(DELIMINATOR);
                                        
                                        // peptide 1 expect
                                        writer.Write(match.Peptides.First().Expect);
                                        writer.Write(DELIMINATOR);
                                    }

                                    // Fraction, Correlation and Intensity are written only for MS1
                                    // quantitation matches, matching the header columns added for
                                    // that method.
                                    if (match is MS1QuantMatch)
                                    {
                                        MS1QuantMatch MS1match = (match as MS1QuantMatch);
                                        writer.Write((MS1match).Fraction);
                                        writer.Write(DELIMINATOR);

                                        writer.Write((MS1match).Correlation);
                                        writer.Write(DELIMINATOR);

                                        writer.Write((MS1match).Intensity);
                                        writer.Write(DELIMINATOR);
                                    }

                                    // Standard-error cells follow when the first search uses MS1
                                    // quantitation; an infinite or missing ratio gives an empty
                                    // cell, otherwise the quality of the match's peptide ratio is
                                    // written.
                                    if (MsParserExtensionMethods.IsMS1QuantMethod(searches[0].QuantitationMethod))
                                    {
                                        //Peptide 1 Ratio 1 [Std. Error]
                                        //Peptide 1 Ratio 2 [Std. Error]
                                        for (int idx = 0; idx < ratioNames.Count; idx++)
                                        {
                                            string ratio = ratioNames[idx];
                                            ms_peptide_quant_ratio quantRatio = match.GetRatio(ratio);
                                            if (quantRatio.isInfinite() || quantRatio.isMissing())
                                            {
                                                writer.Write(MISSINGVALUE);
                                                writer.Write(DELIMINATOR);
                                            }
                                            else
                                            {
                                                writer.Write((match as MS1QuantMatch).QuantMatch.getPeptideRatio(ratio).getQuality());
                                                writer.Write(DELIMINATOR);
                                            }
                                        }
                                    }
                                    // Ratio values close the row with no delimiter after the last
                                    // one; e.g. two ratios end the row as value, tab, value. With
                                    // no ratios the row ends on the delimiter left by the previous
                                    // cell.
                                    for (int idx = 0; idx < ratioNames.Count; idx++)
                                    {
                                        //Peptide 1 Ratio 1
                                        //Peptide 1 Ratio 2
                                        string ratio = ratioNames[idx];
                                        ms_peptide_quant_ratio quantRatio = match.GetRatio(ratio);
                                        if (quantRatio.isInfinite() || quantRatio.isMissing())
                                        {
                                            writer.Write(MISSINGVALUE);

                                            //write delimiter - if value is not last
                                            if(idx != ratioNames.Count - 1)
                                            {
                                                writer.Write(DELIMINATOR);
                                            }                                            
                                        }
                                        else
                                        {
                                            writer.Write(quantRatio.getValue());

                                            //write delimiter - if value is not last
                                            if(idx != ratioNames.Count - 1)
                                            {
                                                writer.Write(DELIMINATOR);
                                            }
                                        }
                                    }

                                    // One row per distinct key; the shared counter advances only
                                    // when a row is written.
                                    writer.WriteLine();
                                    globalAutoPeptideLink++;
                                }
                            }
                            //The output of the data is contained above...
                        }

                        // Cancellation is checked after each protein; the success flag stops this
                        // loop and, through the check at the top, the remaining searches.
                        if (progress.IsCancelRequested())
                        {
                            succesful = false;
                        }
                        //Enable the percentage of the progress to be set to 100. 
                        //Next itiration, should only update the progressb or if a problem occus - will 
                        //set it to 100
                        {
                            // Per-search progress through the hit list; e.g. after the 50th of 200
                            // proteins this is 25.
                            short localCompletionCount = (short)(((double)(index + 1) / proteinHitList.Count) * 100);
                            progress.UpdateProgress(3, localCompletionCount, globalCompletionCount, false, "OutputPeptidesData".ToResourceMessage(search.Title));
                        }
                    }

                    //Finished going over each protiens peptides..
                    globalCompletionCount += percentageIncrement;
                    // Marks the search as done and moves the base percentage on by this search's
                    // share.
                    progress.UpdateProgress(3, 100, globalCompletionCount);

                    // Searches the caller had loaded stay loaded.
                    if (!alreadyLoaded)
                    {
                        search.Unload();
                    }
                }
        
                // False only after a cancel; a failed load has already returned.
                return succesful;
            }
        }

        /// <summary>
        /// Outputs a file in the format of:
        /// Primary key	#!{Type}N
        /// Search ID	T
        /// Query number	N
        /// Rank	N
        /// Significant	C
        /// Charge	M
        /// Modification sites	M
        /// Missed cleavages	N
        /// Score	N
        /// Expect	N
        /// Mr (observed)	N
        /// Mr (calculated)	N
        /// Delta	N
        /// m/z (observed)	N
        /// Homology threshold	N
        /// Identity threshold	N
        /// Pretty rank	N
        /// N-term flanking residue	T
        /// Sequence	T
        /// C-term flanking residue	T
        /// Proteins	T
        /// Modifications	T
        /// Query title	T
        /// </summary>
        private static bool generateMatchesFile(Search[] searches, PurifierProgressWrapper progress, out string matchesFile)
        {
            // Creates the matches file and returns its path before any rows are written.
            progress.SetJobInfo("GeneratingMatchesFile".ToResourceMessage());
            TemporaryFile pepMatchesFile = new TemporaryFile(".tmp");
            matchesFile = pepMatchesFile.FilePath;
            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(pepMatchesFile);
            bool succesful = true;
            // Maps the letters 'A' to 'W' to 10 through 32 (e.g. 'C' is 12); outputMatchesRow uses
            // it when a character of a modification string is not a digit.
            Dictionary<char, int> hmLetterLookup = new Dictionary<char, int>();
            int count = 10;
            for (char c = 'A'; c <= 'W'; c++)
            {
                hmLetterLookup.Add(c, count);
                count++;
            }
            using (TextWriter writer = File.CreateText(matchesFile))
            {
                StringBuilder headerType = new StringBuilder();
                StringBuilder headerComment = new StringBuilder();

                // Column names go in headerComment and type codes in headerType, written names
                // first.
                appendHeaderInfo(headerComment, "Primary key");
                appendHeaderInfo(headerType, "#!{Type}N");
                appendHeaderInfo(headerComment, "Search ID");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Query number");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Rank");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Significant");
                appendHeaderInfo(headerType, "C");
                appendHeaderInfo(headerComment, "Charge");
                appendHeaderInfo(headerType, "M");
                appendHeaderInfo(headerComment, "Modification sites");
                appendHeaderInfo(headerType, "M");
                appendHeaderInfo(headerComment, "Missed cleavages");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Score");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Expect");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Mr (observed)");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Mr (calculated)");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Delta");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "m/z (observed)");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Homology threshold");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Identity threshold");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "Pretty rank");
                appendHeaderInfo(headerType, "N");
                appendHeaderInfo(headerComment, "N-term flanking residue");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Sequence");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "C-term flanking residue");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Proteins");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Modifications");
                appendHeaderInfo(headerType, "T");
                appendHeaderInfo(headerComment, "Query title");
                appendHeaderInfo(headerType, "T");

                writer.WriteLine(headerComment);
                writer.WriteLine(headerType);

                //We cannot assume there is only a single search, thus using the
                //first search as a sample is risky, and has lead to an error report.
                //We need to only call the getNumPeptides once, thusinsetad we
                //track a unique set of peptides.
                long globalAutoPeptideLink = 0;

                // Equal truncated share of progress per search, as in the peptides step.
                short percentageIncrement = (short)(25.0 / searches.Length);
                short globalCompletionCount = progress.GetPercentageCompleted();
                //Iterate through each search that has been provided in the order it has been given to us.
                foreach (Search search in searches)
                {
                    // Only a cancelled load ends this step early; the search's Loaded and IsValid
                    // flags are not checked here.
                    bool alreadyLoaded = search.Loaded;
                    if (!alreadyLoaded)
                    {
                        bool cancelled = false;
                        search.Load(out cancelled);
                        if (cancelled == true)
                        {
                            return false;
                        }
                    }
                    short localCompletionCount = 0;
                    // Query numbers run from 1 up to the count reported by the search's results
                    // file.
                    int queryNumberMax = search.Mascotresfile.getNumQueries();
                    for (int queryNumber = 1; queryNumber <= queryNumberMax && succesful; queryNumber++)
                    {
                        bool outputAtLeastOne = false;
                        // The query object supplies the index, charge and title for every row
                        // written for this query number.
                        ms_inputquery query = new ms_inputquery(search.Mascotresfile, queryNumber);
                        // Up to 10 ranks per query are examined, or 20 for error-tolerant
                        // searches.
                        int rankCounter = search.IsErrorTolerant == false ? 10 : 20;
                        for (int i = 1; i <= rankCounter; ++i)
                        {
                            IPurifierPeptide peptide = null;
                            // Stops at the first rank with no peptide, so the ranks written for a
                            // query are always contiguous from 1.
                            if (search.PeptidesManager.GetPurifierPeptide(queryNumber, i, out peptide) == false)
                            {
                                break;
                            }
                            outputAtLeastOne = true;
                            // One row per peptide, each with its own primary key from the counter
                            // shared across all searches.
                            outputMatchesRow(writer, globalAutoPeptideLink, hmLetterLookup, search, query, peptide);
                            globalAutoPeptideLink++;
                        }

                        //Output a query row if we did not output a peptide above...
                        if (outputAtLeastOne == false)
                        {
                            // A query with no peptide at any rank still gets one row, with its
                            // peptide cells left empty.
                            outputMatchesRow(writer, globalAutoPeptideLink, hmLetterLookup, search, query);
                            globalAutoPeptideLink++;
                        }

                        // A cancel stops the query loop; the progress update and unload below
                        // still run for this search.
                        if (progress.IsCancelRequested())
                        {
                            succesful = false;
                        }
                        //Enable the percentage of the progress to be set to 100. 
                        //Next itiration, should only update the progressb or if a problem occus - will 
                        //set it to 100
                        localCompletionCount = (short)(((double)queryNumber / queryNumberMax) * 100);
                        // Per-search progress as a share of queries; e.g. query 50 of 200 gives
                        // 25.
                        progress.UpdateProgress(2, localCompletionCount, globalCompletionCount, false, "OutputMatchesData".ToResourceMessage(search.Title));
                    }

                    //Finished going over each protiens peptides..
                    globalCompletionCount += percentageIncrement;
                    // Marks this search done and adds its share to the base percentage.
                    progress.UpdateProgress(2, 100, globalCompletionCount);

                    // Unloads only searches this step loaded.
                    if (!alreadyLoaded)
                    {
                        search.Unload();
                    }
                }
                // False only when cancelled during a query loop.
                return succesful;
            }
        }

        /// <summary>
        /// This function outputs a single row of matches into a file
        ///
        /// Attributes contained in rows:
        /// Primary_Key - peptide->id (LONG) - Locate the peptide in the summary page
        /// Search_Key - search->id (LONG) - Locate the search that was performed
        /// Query_No - query->get_number() (LONG) - Locate which spectra the search is in...
        /// Rank - peptide->get_match_rank() (INT) - Locate peptide N from the summary page
        /// Significant - peptide->SigInfo()->Significance() (BOOL) - Determine if the match is significant
        /// Charge - query->get_charge() (STRING) - Output the input queries charge
        /// Mod_Sites - Go to the 10th no. location on summary page and output details of the modifications - calculate using the integers to getNumVariableMods(jndex1(i)), and the summary_file->getVarModsDelta(i, temp_index). Using the getVarModsName to find a name, the find the location on the summary page.
        /// Missed_Cleavages - peptide->getMissedCleavages() (INT) 
        /// Score - peptide->getPvalue()- output as is. (DOUBLE)
        /// Expect - peptide->getIonEvalue() (DOUBLE)
        /// Mr(exp) - peptide->getExperimentalMass() (DOUBLE)
        /// Mr(calc) - peptide->getCalculatedMass() (DOUBLE)
        /// delta - peptide_mr_minus_mz (DOUBLE)
        /// m/z - query->get_observed() (DOUBLE)
        /// thresholds - search->gethHomologyThreshold() & search->peptide_identity_threshold() (INT)
        /// Pretty_Rank - peptideRankPmMod->pretty_rank_string() (STRING)
        /// N-term_flank - the residue before the peptide in each of its proteins, from getTerminalResiduesString (STRING)
        /// Peptide - peptide->getPeptideStr() (STRING)
        /// C-term_flank - the residue after the peptide in each of its proteins, from getTerminalResiduesString (STRING)
        /// Protein_Hits - getall_proteins() (LIST(STRING))
        /// Peptide_Modifications - full list of getTotalNumModifications mods, using getModifiedSequence to show the modifications on each amino acid
        /// Query_title - query->get_string_title('1', '0') (STRING)
        /// </summary>
        private static void outputMatchesRow(TextWriter _out, long primaryKey, Dictionary<char, int> hmLetterLookup, Search search, ms_inputquery query, IPurifierPeptide peptide = null)
        {
            // These vectors receive the extra outputs of getAllProteinsWithThisPepMatch; only its
            // returned protein list is used.
            vectori ArraySearchIndex = new vectori();
            vectori Header_index = new vectori();
            VectorString ProteinAccessions = new VectorString();
            VectorString ProteinDescriptions = new VectorString();
            vectori NoOfMemberProts = new vectori();
            vectori NoOfMembers = new vectori();
            vectori NoPeptideHits = new vectori();


            // Without a peptide the protein list is empty, which later gives a missing Proteins
            // cell; varMods gathers modification names for the Modifications cell near the end of
            // the row.
            VectorString PrimaryProts = (peptide != null) ? search.Summary.getAllProteinsWithThisPepMatch(peptide.Query, peptide.Rank, ArraySearchIndex, Header_index, ProteinAccessions, ProteinDescriptions, NoOfMemberProts, NoOfMembers, NoPeptideHits) : new VectorString();            StringBuilder varMods = new StringBuilder();
            // Cells are written in the order documented above; each one after the first is
            // preceded by the delimiter.
            _out.Write(primaryKey);

            _out.Write(DELIMINATOR);
            // Same search identifier as in the group file.
            _out.Write(search.GetServerDatFile(1));

            _out.Write(DELIMINATOR);
            // The query's index goes in the Query number cell.
            _out.Write(query.getIndex());

            _out.Write(DELIMINATOR);
            // Rank, and below the significance cell, are left as missing values on query-only
            // rows.
            _out.Write(peptide != null ? peptide.Rank.ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // Significant peptides get "+", everything else the missing value.
            _out.Write(peptide != null && peptide.IsSignificant() ? "+" : MISSINGVALUE);

            // Handle the charge field a little better
            _out.Write(DELIMINATOR);
            // A peptide's own charge is written as is; otherwise the query's charge string is
            // reformatted.
            if (peptide != null)
            {
                _out.Write(peptide.Charge);
            }
            else
            {
                // The query charge text is split on commas, each part trimmed and stripped of "
                // and ", then "+" is dropped and "-" moved in front; e.g. "2+, 3+" becomes "2;3"
                // and "1-" becomes "-1".
                string[] charges = query.getCharge().Split(',');
                StringBuilder charge = new StringBuilder();
                foreach (string ch in charges)
                {
                    // remove any trailing ' and '+1 or something
                    string localCharge = ch.Trim().Replace(" and ", "");
                    if (charge.Length > 0)
                    {
                        // Charges inside one cell are joined with ";" so the tab delimiter still
                        // marks cell boundaries.
                        charge.Append(";");    // assumes not TSV
                    }
                    if (localCharge.Contains("+"))
                    {
                        localCharge = localCharge.Replace("+", "");
                    }
                    else if (localCharge.Contains("-"))
                    {
                        // The minus sign is kept in front of the charge value.
                        charge.Append("-");
                        localCharge = localCharge.Replace("-", "");
                    }
                    charge.Append(localCharge);
                }
                _out.Write(charge);
            }


            _out.Write(DELIMINATOR);
            // Modification sites are read only from the peptide subtype that exposes the
            // underlying peptide object; other peptides and query-only rows get a missing cell.
            if (peptide != null)
            {
                if (peptide is PurifierPeptideMascot)
                {
                    ms_peptide mPeptide = (peptide as PurifierPeptideMascot).MascotPeptide;
                    //Acquire the modifications on the peptides...
                    char[] varModStr = mPeptide.getVarModsStr().ToCharArray();
                    // Both strings hold one character per position; '0' means no modification
                    // there.
                    char[] summedModStr = mPeptide.getSummedModsStr().ToCharArray();
                    StringBuilder InsideMods_flat = new StringBuilder();
                    // Positions run over the variable-mods string only, so any extra characters of
                    // the summed string are ignored.
                    for (int j = 0; j < varModStr.Length; j++)
                    {
                        // A position counts as a site when either string has a non-'0' character
                        // there; e.g. "00100" gives the single site 2.
                        if (varModStr[j] != '0' || (summedModStr.Length > j && summedModStr[j] != '0'))
                        {
                            if (InsideMods_flat.Length > 0)
                            {
                                InsideMods_flat.Append(";");
                            }
                            
                            // The site written is the 0-based position in the string; several
                            // sites are joined with ";".
                            InsideMods_flat.Append(j);                           
                            // For each site the variable-mods character is handled first, then the
                            // summed one, so a site can add two names.
                            for (int i = 0; i < 2; i++)//Search through both varModStr and summedModStr arrays
                            {
                                char[] toLoopThrough = i == 0 ? varModStr : summedModStr;//Alternates between both arrays - start with varModStr
                                if (toLoopThrough.Length > j && toLoopThrough[j] != '0')
                                {
                                    // 'X' stands for an error-tolerant modification, whose name
                                    // comes from the summary for this query and rank.
                                    if (toLoopThrough[j] == 'X')
                                    {
                                        if (varMods.Length > 0)
                                        {
                                            varMods.Append(";");//No TSV support
                                        }
                                        varMods.Append(search.Summary.getErrTolModName(peptide.Query, peptide.Rank));
                                    }
                                    else
                                    {
                                        // -1 is taken to mean the character is not a digit, so it
                                        // is looked up in the letter table; a character outside
                                        // 'A' to 'W' makes the dictionary indexer throw.
                                        int index = toLoopThrough[j].ToString().ToInt(-1);//Convert the number to an index
                                        if (index == -1)//Do HM stuff - A-V
                                        {
                                            index = hmLetterLookup[toLoopThrough[j]];
                                        }
                                        // Only positive indexes are looked up by name.
                                        if (index > 0)
                                        {
                                            if (varMods.Length > 0)
                                            {
                                                varMods.Append(";");//No TSV support
                                            }
                                            // The name comes from the search parameters for that
                                            // modification index.
                                            varMods.Append(search.SearchParams.getVarModsName(index));//Find details of the mod (name)                                         
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Only the sites are written here; the names in varMods go into the
                    // Modifications cell further along.
                    _out.Write(InsideMods_flat);
                }
                else
                {
                    _out.Write(MISSINGVALUE);
                }
            }
            else
            {
                _out.Write(MISSINGVALUE);
            }

            _out.Write(DELIMINATOR);
            // Missed cleavages need the underlying peptide object, so other peptide types and
            // query-only rows get an empty cell.
            _out.Write(peptide != null && peptide is PurifierPeptideMascot ? (peptide as PurifierPeptideMascot).MascotPeptide.getMissedCleavages().ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // Score, Expect, Mr observed, Mr calculated and Delta all come straight from the
            // peptide, and are empty on query-only rows.
            _out.Write(peptide != null ? peptide.IonScore.ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            _out.Write(peptide != null ? peptide.Expect.ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            _out.Write(peptide != null ? peptide.MrExp.ToString() : MISSINGVALUE); 

            _out.Write(DELIMINATOR);
            _out.Write(peptide != null ? peptide.MrCalc.ToString() : MISSINGVALUE); 

            _out.Write(DELIMINATOR);
            _out.Write(peptide != null ? peptide.Delta.ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // The observed mass comes from the results file by query index, so query-only rows
            // have it too.
            _out.Write(search.Mascotresfile.getObservedMass(query.getIndex()));

            _out.Write(DELIMINATOR);
            // The homology threshold is requested with 1 divided by the display significance
            // threshold; a value of zero or less is written as missing.
            int threshold = search.Summary.getHomologyThreshold(query.getIndex(), 1 / search.SearchDisplaySettings.SignificanceThreshold);
            if (threshold > 0)
            {
                _out.Write(threshold);
            } 
            else
            {
                _out.Write(MISSINGVALUE);
            }

            _out.Write(DELIMINATOR);
            // The identity threshold follows the same rule: positive values are written, anything
            // else is missing.
            int identityThreshold = search.Summary.getPeptideIdentityThreshold(query.getIndex(), 1 / search.SearchDisplaySettings.SignificanceThreshold);
            _out.Write(identityThreshold > 0 ? identityThreshold.ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // Pretty rank is empty on query-only rows.
            _out.Write(peptide != null ? peptide.GetPrettyRank().ToString() : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // With a peptide, the three cells after Pretty rank are the N-term flanking residues,
            // sequence and C-term flanking residues, with '-' when the peptide summary gives no
            // flanks. Proteins and Modifications follow.
            if (peptide != null)
            {
                // One "before,after" pair for each protein the peptide is in, colon separated.
                string[] flanks = search.PeptideSummary != null ? search.PeptideSummary.getTerminalResiduesString(peptide.Query, peptide.Rank).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                // Each "before,after" pair contributes its first part to the N-term cell,
                // duplicates removed; e.g. "K,A:R,-" gives "K;R" here and "A;-" in the C-term
                // cell.
                if (flanks.Length > 0)
                {
                    _out.Write(flanks.Select(f => f.Split(',').First()).Distinct().ToDelimitedString(";"));// No TSV support
                }
                else
                {
                    // With no flanking data, or no peptide summary, the cell is a single '-'.
                    _out.Write('-');
                }
                _out.Write(DELIMINATOR);
                // The peptide sequence sits between the two flanking cells.
                _out.Write(peptide.Sequence);

                _out.Write(DELIMINATOR);
                // The C-term cell takes the last part of each pair, again without duplicates.
                if (flanks.Length > 0)
                {
                    _out.Write(flanks.Select(f => f.Split(',').Last()).Distinct().ToDelimitedString(";"));// No TSV support
                }
                else
                {
                    _out.Write('-');
                }

                _out.Write(DELIMINATOR);
            } else
            {
                // Query-only rows leave all three cells empty but keep their delimiters, so later
                // columns stay aligned.
                _out.Write(MISSINGVALUE);

                _out.Write(DELIMINATOR);
                _out.Write(MISSINGVALUE);

                _out.Write(DELIMINATOR);
                _out.Write(MISSINGVALUE);

                _out.Write(DELIMINATOR);
            }

            // Protein accessions are deduplicated and joined with ";"; an empty list gives a
            // missing cell.
            _out.Write(PrimaryProts.Count > 0 ? PrimaryProts.Distinct().ToDelimitedString(";") : MISSINGVALUE);

            _out.Write(DELIMINATOR);
            // Modification names collected above, joined with ";", or the missing value on
            // query-only rows.
            _out.Write(peptide != null ? varMods : new StringBuilder(MISSINGVALUE));

            _out.Write(DELIMINATOR);
            // The query title ends the row and carries the line break, so no trailing delimiter is
            // written.
            _out.WriteLine(query.getStringTitle(true));
        }

        /// <summary>
        /// A utility method that appends information to the header information whilst
        /// ensuring that any white space is inserted in between all of the string
        /// information consistent.
        /// </summary>
        private static void appendHeaderInfo(this StringBuilder sb, string info)
        {
            // The delimiter is added only between entries, so a header row never starts or ends
            // with one; e.g. appending "A" then "B" gives "A", tab, "B".
            if (sb.Length > 0)
            {
                sb.Append(DELIMINATOR);
            }
            sb.Append(info);
        }

        /// <summary>
        /// This function returns the list of unique proteins.  Proteins with the
        /// same accession are merged together, and only the highest score is kept.
        /// </summary>
        /// <param name="ratioNames">Output all of the ratio names that are contained within each of the ratios in the provided samples</param>
        /// <returns>Return the a mapping between each of the protein accessions and the highest score it received</returns>
        private static List<Pair<string,double>> generateMergedProteinList(Search[] searches, PurifierProgressWrapper progress, 
            Dictionary<Search,int> searchToGroup, out List<string> ratioNames, 
            out List<Tuple<string,string,string,double?,bool>> proteinDetails, out List<ProteinRatio> proteinRatios,
            out List<ProteinPeptideCounts> proteinPSMDetails)
        {
            // Base percentage captured once; per-protein progress is reported against it for every
            // search.
            short overallPercentageCompleted = progress.GetPercentageCompleted();
            // All outputs are created up front, so each is non-null whenever the method returns,
            // even early.
            ratioNames = new List<string>();
            proteinDetails = new List<Tuple<string, string, string, double?, bool>>();
            List<Pair<string, double>> hitList = new List<Pair<string, double>>();
            proteinPSMDetails = new List<ProteinPeptideCounts>();
            proteinRatios = new List<ProteinRatio>();
            //Iterate over all of the searches and build a list of identified proteins.
            //If a protein has been identified in multiple searches it may have
            //multiple scores - we keep the highest score overall.
            foreach (Search search in searches)
            {
                // Searches already loaded by the caller are left loaded at the end.
                bool alreadyLoaded = search.Loaded;
                if (!alreadyLoaded)
                {
                    bool cancelled = false;
                    search.Load(out cancelled);
                    if (cancelled)
                    {
                        // A cancelled load empties the hit list, while ratio names, details,
                        // counts and ratios gathered so far are kept.
                        hitList.Clear();
                        return hitList;
                    }
                }
                
                // Ratio names are merged in first-seen order without duplicates; e.g. R1, R2 from
                // one search and R2, R3 from the next give R1, R2, R3.
                foreach (string ratioName in MsParserExtensionMethods.GetRatioNames(search.QuantitationMethod))
                {
                    if (!ratioNames.Contains(ratioName))
                    {
                        ratioNames.Add(ratioName);
                    }
                }

                // The anchor proteins are enumerated twice, once for the progress total and once
                // for the loop.
                int proteinCount = search.AnchorProteins().Count();
                int proteinCounter = 0;
                // The foreach casts each anchor protein to PurifierProteinMascot.
                foreach (PurifierProteinMascot protein in search.AnchorProteins())
                {
                    // Linear search by accession: a protein seen before keeps only its highest
                    // score, e.g. 80 in one search and 95 in another leave 95.
                    Pair<string, double> currentPair = hitList.Where(p => p.Item1 == protein.Accession).FirstOrDefault();
                    if (currentPair != null)
                    {
                        // The pair is a reference stored in the hit list, so raising its score
                        // here updates the list entry directly.
                        if (currentPair.Item2 < protein.Score)
                        {
                            currentPair.Item2 = protein.Score.Value;
                        }
                    }
                    else
                    {                        
                        // New accessions add both a hit-list entry and a details entry, so the two
                        // lists always have the same accessions.
                        hitList.Add(new Pair<string,double>(protein.Accession, protein.Score.Value));
                        
                        // Details are taken from the first search in which the accession appears:
                        // accession, description, database, mass and decoy flag.
                        Tuple<string, string, string, double?, bool> details = 
                            new Tuple<string,string,string,double?,bool>(
                                protein.Accession,
                                protein.Description,
                                protein.Database, 
                                protein.GetMass(),
                                protein.IsConcatenatedDecoyMatch());

                        proteinDetails.Add(details);
                    }

                    // Counts are recorded once per protein per search, even for an accession
                    // already merged, so the proteins file can show each group separately.
                    int groupId = searchToGroup[search];
                    proteinPSMDetails.Add(
                        new ProteinPeptideCounts(protein.Accession,groupId,protein.GetNumPeptides().Value,
                            protein.GetNumSignificantPeptides().Value, 
                            protein.GetNumSignificantPeptideSequences().Value,
                            protein.GetNumUniqueSignificantPeptideSequences().Value));
                    
                    //Output the key protein metrics...
                    foreach (string ratioName in search.QuantitationResults.GetRatioNames())
                    {
                        // Ratios are read for every ratio name the search's quantitation results
                        // report, one entry per protein, search and ratio.
                        ms_protein_quant_ratio proteinRatio = search.QuantitationResults.GetProteinRatio(protein, ratioName);
                        // A standard deviation or p-value of -1 and a ratio value of 0 are stored
                        // as null, and these become empty cells in the proteins file.
                        double? stdDev = null;
                        double? pval = null;
                        double? ratioVal = null;
                        //A protein ratio will have a value, a hypothesis P-Value and standard deviation 
                        //if it is present, otherwise it will not have a derived ratio in the output file.
                        if (proteinRatio.getStandardDeviation() != -1)
                        {
                            stdDev = proteinRatio.getStandardDeviation();
                        }
                        if (proteinRatio.getHypothesisPvalue() != -1)
                        {
                            pval = proteinRatio.getHypothesisPvalue();
                        }
                        if (proteinRatio.getValue() != 0)
                        {
                            ratioVal = proteinRatio.getValue();
                        }

                        // Stores the group, accession, sample size as an int, the three nullable
                        // values and the ratio name for the lookups in generateProteinsFile.
                        proteinRatios.Add(new ProteinRatio(groupId, protein.Accession, (int)proteinRatio.getSampleSize(), stdDev, ratioName, ratioVal, pval));
                    }

                    ++proteinCounter;

                    // Per-search progress through the anchor proteins; e.g. 50 of 200 gives 25.
                    short localCompletionCount = (short)(((double)proteinCounter / proteinCount) * 100);
                    progress.UpdateProgress(2, localCompletionCount, overallPercentageCompleted, false, String.Format("Processing {0}", search.Title));
                    
                    // A cancel returns null at once, before the unload below runs for this search.
                    if (progress.IsCancelRequested())
                    {
                        return null;
                    }
                }  
    
                //Sort the hits according to their scores...
                if (searches.Length > 1)
                {
                    // With more than one search the whole list is re-sorted ascending by score
                    // after each search; a single search keeps the anchor protein order.
                    hitList.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                }

                // Unloads only searches loaded here.
                if (!alreadyLoaded)
                {
                    search.Unload();
                }
            }            

            // Each accession appears once, paired with the highest score it received across the
            // searches processed.
            return hitList;
        }
    }
}

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// Object used to manage peptide matches which have been loaded from a Search.
    /// </summary>
    public
    #region public class SearchPeptideManager : IDisposable
    class SearchPeptideManager : IDisposable
    {
        /// <summary>
        /// Maps each query number to a (source file index, result index) pair. Each query has one
        /// entry; queries with a negative index property are left out.
        /// </summary>
        private Dictionary<int, StructPair<int, int>> queryToIndex { get; set; }
        /// <summary>
        /// Reverse of queryToIndex: one (source file index, result index) pair can map to several
        /// queries, so lookups return every query for that spectrum.
        /// </summary>
        private MultiMap<StructPair<int, int>, int> indexToQuery { get; set; }
        /// <summary>
        /// Cache of fetched matches keyed by (query, rank). A null value records a miss, so the
        /// same query and rank is not fetched again.
        /// </summary>
        private Dictionary<StructPair<int, int>, ms_peptide> targetPeptideLookup { get; set; }
        /// <summary>
        /// Cache of wrapped peptides keyed by (query, rank). A null value records that no match
        /// exists.
        /// </summary>
        private Dictionary<StructPair<int, int>, IPurifierPeptide> purifierPeptideLookup { get; set; }
        private bool disposed_ = false;
        private Search parent_ = null;
        private bool isPeptideSummary { get; set; }
        private UnimodHelper unimodHelper_;
        private bool resultHasNoIndexes_;
        /// <summary>
        /// Key format for a match line in a results section, for example query 5 rank 2 gives
        /// "q5_p2".
        /// </summary>
        private const string peptidesSectionKey_ = "q{0}_p{1}";
        /// <summary>
        /// Value stored in a results section when a query and rank has no match.
        /// </summary>
        private const string noPeptideMatch_ = "-1";

        private ms_mascotresfile mascotResfile { get { return parent_.Mascotresfile; } }

        /// <summary>
        /// The parent Mascot Search of the peptide manager.
        /// </summary>
        public Search Search { get { return parent_; } }

        /// <summary>
        /// Helper class for Unimod operations.
        /// </summary>
        public UnimodHelper UnimodHelper
        {
            get
            {
                // Built on first use only. It stays null if no Unimod file is configured, so
                // callers must allow for a null helper.
                if (unimodHelper_ == null)
                {
                    if (Search.ProjectManager.MascotConfigFiles.UmodFile != null)
                    {
                        unimodHelper_ = new UnimodHelper(Search.ProjectManager.MascotConfigFiles.UmodFile);
                    }
                }

                return unimodHelper_;
            }
        }

        /// <summary>
        /// Get the number of unassigned peptide matches.
        /// </summary>
        public Nullable<int> NumberOfUnassigned
        {
            get
            {
                // Only known when the search is loaded with unassigned matches enabled and a
                // peptide summary exists. Otherwise the result is null.
                if (Search.Loaded && Search.SearchDisplaySettings.IsLoadUnassigned && Search.PeptideSummary != null)
                {
                    return Search.PeptideSummary.getNumberOfUnassigned();
                }

                return default(Nullable<int>);
            }
        }

        /// <summary>
        /// Create a new Peptide Manager
        /// </summary>
        /// <param name="parent">Parent Search object</param>
        public SearchPeptideManager(Search parent)
        {
            parent_ = parent;
            // initialise runs before the handler is attached, so a later change to Loaded rebuilds
            // or clears the caches this call set up.
            initialise();
            Search.PropertyChanged += new PropertyChangedEventHandler(search_PropertyChanged);
        }

        #region "Public Methods"
        /// <summary>
        /// Gets the Unimod modification(s) require to account for an ET peptide
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank</param>
        /// <param name="terminus">Terminus (n or c only if known)</param>
        /// <param name="residue">Residue (if known)</param>
        /// <param name="modName">Name of modification</param>
        /// <param name="modDelta">Massd difference for the modification</param>
        public ms_modvector FindErrorTolerantAssignments(int query, int rank, string terminus, char? residue, out string modName, out double modDelta)
        {
            modName = Search.PeptideSummary.getErrTolModName(query, rank);
            modDelta = Search.PeptideSummary.getErrTolModDelta(query, rank);

            ms_modvector mods = new ms_modvector();

            ms_peptide peptide;
            // Unimod assignments are looked up only for matches that came from the error-tolerant
            // search. In every other case the vector returned is empty.
            if (this.GetPeptide(query, rank, out peptide) && peptide.getIsFromErrorTolerant() && UnimodHelper != null)
            {
                // A null residue is passed on as the character '0'.
                mods = UnimodHelper.FindMods(modName, terminus, modDelta, residue == null ? '0' : (char)residue, peptide, Search.SearchParams);
            }

            return mods;
        }

        /// <summary>
        /// Get a Mascot PurifierPeptide for a given query/rank combination as an IPurifierPeptide.
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank</param>
        /// <param name="peptide">Output variable containing the required Purifier peptide.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool GetPurifierPeptide(int query, int rank, out IPurifierPeptide peptide)
        {
            peptide = null;
            if (purifierPeptideLookup == null)
            {
                purifierPeptideLookup = new Dictionary<StructPair<int, int>, IPurifierPeptide>();
            }

            StructPair<int, int> key = new StructPair<int, int>(query, rank);
            // A cached null counts as a known miss and gives false without calling GetPeptide
            // again.
            if (purifierPeptideLookup.ContainsKey(key))
            {
                peptide = purifierPeptideLookup[key];
                return peptide != null;
            }

            ms_peptide mascotPeptide;
            if (GetPeptide(query, rank, out mascotPeptide))
            {
                peptide = new PurifierPeptideMascot(query, rank, parent_);
                // The peptide is cached before its project index is set, so the cached instance is
                // the one that gets the index.
                purifierPeptideLookup[key] = peptide;

                //get the appropriate project index for the peptide
                if (this.Search.ProjectManager.GetNumberOfProjects() == 1)
                {
                    ((PurifierPeptideMascot)peptide).ProjectIndex = 1;
                }
                else
                {
                    IProject project;
                    if (this.Search.GetSearchQueryProject(query, out project))
                    {
                        for (int index = 1; index <= this.Search.ProjectManager.GetNumberOfProjects(); index++)
                        {
                            if (this.Search.ProjectManager.GetProject(index) == project)
                            {
                                ((PurifierPeptideMascot)peptide).ProjectIndex = index;
                                break;
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                // Caches the miss so later calls return false at once.
                purifierPeptideLookup[key] = null;
            }

            return false;
        }

        /// <summary>
        /// Used for quicker lookup of identifications against a source spectrum.
        /// </summary>
        /// <param name="peakListIndex">The peak list index of spectrum 1 in the original MGF file.</param>
        /// <param name="sourceIndex">The index of the source search if all input files were converted and combined.</param>
        public List<int> GetPeakListQueries(int peakListIndex, int sourceIndex = 1)
        {
            //Sanitise the sourceIndex parameter if out of bounds because it can be -1 and other odd things
            if (parent_.IsMergedSearch() && sourceIndex < 0)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("sourceIndex", 0);
            }

            // Any sourceIndex other than 1 is checked only for merged searches. Unmerged searches
            // always use source 1.
            if (sourceIndex != 1)
            {
                if (parent_.IsMergedSearch() && sourceIndex > parent_.GetNumberOfSearches())
                {
                    throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("sourceIndex", sourceIndex);
                }
                else if (!parent_.IsMergedSearch())
                {
                    sourceIndex = 1;
                }
            }

            // The lookups may have been cleared by ClearQueryIndexLookups, so they are rebuilt
            // before use.
            if (queryToIndex == null || queryToIndex.Count == 0)
            {
                this.initialise();
            }

            List<int> queries = new List<int>();
            List<int> resultIndexes = new List<int>();
            
            // When correction is needed, one peak list index can map to several result indexes,
            // and the queries for all of them are collected.
            if (parent_.IsPeakListIndexCorrectionRequired)
            {
                resultIndexes = parent_.ProjectManager.GetProject(sourceIndex).PeakLists.GetResultIndexesForPeakListIndex(peakListIndex);
            }
            else
            {
                resultIndexes.Add(peakListIndex);
            }

            for (int i = 0; resultIndexes != null && i < resultIndexes.Count; i++)
            {
                StructPair<int, int> key = new StructPair<int, int>(sourceIndex, resultIndexes[i]);
                if (indexToQuery != null && indexToQuery.ContainsKey(key))
                {
                    queries.AddRange(indexToQuery[key]);
                }
            }
          
            return queries;
        }

        /// <summary>
        /// This gets the default matches for a query, ie the best scoring peptides
        /// </summary>
        /// <param name="query">Query to get the peptide matches for.</param>
        /// <param name="rank">Rank to get the peptide matches for.</param>
        /// <param name="peptide"></param>
        /// <returns>True if matches added successfully.</returns>
        public bool GetPeptide(int query, int rank, out ms_peptide peptide)
        {
            peptide = null;
            // Query numbers are 1-based. Zero, negative numbers and values past the query count
            // give false.
            if (query <= 0 || query > Search.Mascotresfile.getNumQueries())
            {
                return false;
            }

            //Check the rank
            if (Search.AnyPeptideSummaryMatches == true && rank > 20)
            {
                return false;
            }

            StructPair<int, int> key = new StructPair<int, int>(query, rank);
            if (targetPeptideLookup.ContainsKey(key))
            {
                peptide = targetPeptideLookup[key];
                return peptide != null;
            }
        
            // Reads from whichever summary was loaded; isPeptideSummary is set in initialise.
            peptide = isPeptideSummary ? parent_.PeptideSummary.getPeptide(query, rank) : parent_.ProteinSummary.getPeptide(query, rank);

            // A match with a blank sequence counts as no match and is cached as null.
            if (peptide != null && !peptide.getPeptideStr().IsNullOrWhiteSpace())
            {
                targetPeptideLookup.Add(key, peptide);
                return true;
            }
            else
            {
                targetPeptideLookup.Add(key, null);
            }
            return false;
        }

        /// <summary>
        /// Gets whether or not any peptide matches are present for a given query and rank.
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank</param>
        public bool AnyPeptideMatch(int query, int rank)
        {
            ms_peptide peptide;
            try
            {
                if (isPeptideSummary)
                {
                    // Error-tolerant and intact cross-link results are checked through the full
                    // match lookup instead of the raw results sections.
                    if (Search.IsErrorTolerant || Search.HasIntactCrossLinkResults == true)
                    {
                        return GetPeptide(query, rank, out peptide);
                    }
                    else
                    {
                        string key = string.Empty;
                        //If we want spectral library then check for SL hit then if not use the normal matches
                        if (parent_.AnyPeptideSummarySpectralLibrary == true)
                        {
                            if (parent_.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED || parent_.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY)
                            {
                                if (parent_.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED)
                                {
                                    /*
                                     * Integrated query
                                     *
                                     * This is done by assuming that SL hits go into section 19 and native MS/MS hits
                                     * go into section 5.
                                     *
                                     * Go through the number of SL hits stored for the query till we find an actual one 
                                     * then do the same again with section 5.
                                     */
                                    int numSL = 10;
                                    int numMSMS = 10;
                                    key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM_SL, string.Format(peptidesSectionKey_, query, numSL));
                                    // If no rank has a match, the loop ends at 0, and the key for
                                    // rank 0 is read and not used.
                                    while ((key.IsNullOrWhiteSpace() || key.Equals(noPeptideMatch_)) && numSL > 0)
                                    {
                                        numSL--;
                                        key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM_SL, string.Format(peptidesSectionKey_, query, numSL));
                                    }
                                    key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM, string.Format(peptidesSectionKey_, query, numMSMS));
                                    while ((key.IsNullOrWhiteSpace() || key.Equals(noPeptideMatch_)) && numMSMS > 0)
                                    {
                                        numMSMS--;
                                        key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM, string.Format(peptidesSectionKey_, query, numMSMS));
                                    }
                                    
                                    int numMatches = numSL + numMSMS;
                                    return rank <= numMatches;
                                }
                                else
                                {
                                    // Library-only display checks only the spectral library
                                    // section at this rank.
                                    key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM_SL, string.Format(peptidesSectionKey_, query, rank));
                                }
                            }
                            else
                            {
                                key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM, string.Format(peptidesSectionKey_, query, rank));
                            }
                        }
                        else
                        {
                            key = parent_.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.resultsM, string.Format(peptidesSectionKey_, query, rank));
                        }
                        
                        // A rank counts as matched only when its entry is present, not blank and
                        // not "-1".
                        return !key.IsNullOrWhiteSpace() && !key.Equals(noPeptideMatch_);
                    }
                }
                else
                {
                    return GetPeptide(query, rank, out peptide);
                }
            }
            catch (Exception ex)
            {
                parent_.ProjectManager.getLoggingMonitor().LogException(ex, ms_loggingmonitor.Source_e.PEPTIDE, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }


        /// <summary>
        /// Gets the list of target peptides that match this query.
        /// </summary>
        /// <param name="peakListIndex">The peak list index (1 based)</param>
        /// <param name="sourceIndex">The index of the source search if results were created with convert and combine.</param>
        public IList<ms_peptide> GetTargetPeptides(int peakListIndex, int sourceIndex = 1)
        {
            //Sanitise the sourceIndex parameter if out of bounds because it can be -1 and other odd things
            if (parent_.IsMergedSearch() && sourceIndex < 0)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("sourceIndex", 0);
            }

            if (sourceIndex != 1)
            {
                if (parent_.IsMergedSearch() && sourceIndex > parent_.GetNumberOfSearches())
                {
                    throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("sourceIndex", sourceIndex);
                }
                else if (!parent_.IsMergedSearch())
                {
                    sourceIndex = 1;
                }
            }

            IList<ms_peptide> peptides = new List<ms_peptide>();
            List<int> resultIndexes = new List<int>();

            if (parent_.IsPeakListIndexCorrectionRequired)
            {
                resultIndexes = parent_.ProjectManager.GetProject(sourceIndex).PeakLists.GetResultIndexesForPeakListIndex(peakListIndex);
            }
            else
            {
                resultIndexes.Add(peakListIndex);
            }

            // resultIndexes can be null here when the correction lookup returns null. In that case
            // the list comes back empty.
            if (resultIndexes != null)
            {
                if (queryToIndex == null || queryToIndex.Count == 0)
                {
                    this.initialise();
                }
                List<int> queries = new List<int>();
                
                for (int i = 0; i < resultIndexes.Count; i++)
                {
                    StructPair<int, int> key = new StructPair<int, int>(sourceIndex, resultIndexes[i]);
                    if (indexToQuery != null && indexToQuery.ContainsKey(key))
                    {
                        queries.AddRange(indexToQuery[key]);
                    }
                }

                for (int queryIndex = 0; queryIndex < queries.Count; queryIndex++)
                {
                    int rank = 1;
                    bool noMorePeptides = false;
                    // Ranks are read in order from 1 and stop at the first missing rank, so
                    // matches after a gap are not returned.
                    while (!noMorePeptides)
                    {
                        ms_peptide peptide;
                        if (GetPeptide(queries[queryIndex], rank, out peptide))
                        {
                            peptides.Add(peptide);
                        }
                        else
                        {
                            noMorePeptides = true;
                        }
                        rank++;
                    }
                }
            }

            return peptides;
        }

        /// <summary>
        /// Gets the quan component for this rank 1 match
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank of peptide assignment (1 based)</param>
        public string GetPeptideComponent(int query, int rank)
        {
            ms_peptide peptide;
            string componentStr = string.Empty;

            if (GetPeptide(query, rank, out peptide))
            {
                // The MS1 quantitation status is tried first. After that the order is the "_comp"
                // results value, then the peptide's own component, then the precursor protocol
                // method.
                if (Search.QuantitationResults != null && Search.QuantitationResults.IsMS1Quantitation && Search.QuantitationResults.Loaded)
                {
                    ms_ms1quant_peptide_status peptideStatus = new ms_ms1quant_peptide_status();
                    if ( Search.QuantitationResults.MS1QuantitationResults.findPeptideStatus(query, rank, peptideStatus) )
                    {
                        componentStr = peptideStatus.getComponent();
                    }
                }

                if (componentStr.IsNullOrWhiteSpace())
                {
                    if (Search.Loaded)
                    {
                        // Key format is like "q5_p2_comp" for query 5, rank 2.
                        componentStr = mascotResfile.getSectionValueStr(ms_mascotresfile.section.resultsM, "q" + query + "_p" + rank + "_comp");
                    }

                    if (componentStr.IsNullOrWhiteSpace())
                    {
                        componentStr = peptide.getComponentStr();

                        if (componentStr.IsNullOrWhiteSpace())
                        {
                            // For 2.3 not just Precursor
                            if (Search.QuantitationMethod != null)
                            {
                                if (Search.QuantitationMethod.IsMS1QuantMethod() && Search.QuantitationMethod.getProtocol().getType().EqualsIgnoreCase("precursor"))
                                {
                                    ms_quant_component comp = new ms_quant_component();
                                    if (Search.PeptideSummary.getQuantitationComponentForPeptide(peptide, comp, Search.QuantitationMethod) == ms_mascotresults.QUANT_COMPONENT_STATUS.QCS_OK)
                                    {
                                        componentStr = comp.getName();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Never returns null, so callers can test for an empty string.
            if (componentStr == null)
                return string.Empty;

            return componentStr;
        }

        /// <summary>
        /// Get peptide MS1 quantitation status.
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank</param>
        /// <returns>MS1 quant status for peptide or null.</returns>
        public bool GetPeptideMS1QuantStatus(int query, int rank, out ms_ms1quant_peptide_status status)
        {
            status = new ms_ms1quant_peptide_status();

            ms_peptide peptide;
            // QuantitationMethod is checked for null here, as in GetPeptideComponent.
            if (Search.QuantitationMethod != null && Search.QuantitationMethod.IsMS1QuantMethod() && Search.QuantitationResults != null && Search.QuantitationResults.Loaded 
                && GetPeptide(query, rank, out peptide) && Search.QuantitationResults.MS1QuantitationResults.findPeptideStatus(query, rank, status))
            {
                return true;
            }
 
            return false;
        }

        /// <summary>
        /// Get the project index and result index of a query
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="index">Outputs a Tuple object containing the project index and result index</param>
        /// <returns>True if query has match, false otherwise.</returns>
        public bool GetQueryPeakListIndex(int query, out Tuple<int, int> index)
        {
            index = null;
            try
            {
                // Builds the lookups if they are missing or empty; otherwise the existing ones are
                // used.
                makeQueryIndexLookups();
                if (queryToIndex.ContainsKey(query))
                {
                    var results = queryToIndex[query];

                    int? projectIndex = Search.GetQueryProjectIndex(query);
                    if (projectIndex != null)
                    {
                        int peakIndex = results.Item2;
                        // The stored value is a result index. Where correction is required, it is
                        // converted back to the peak list index, and a failed conversion gives
                        // false.
                        if (Search.IsPeakListIndexCorrectionRequired)
                        {
                            int? peakListIndex = Search.ProjectManager.GetProject((int)projectIndex).PeakLists.GetPeakListIndexForResultIndex(peakIndex);
                            if (peakListIndex != null)
                            {
                                peakIndex = (int)peakListIndex;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        index = new Tuple<int, int>((int)projectIndex, peakIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and leave index null, so the method returns false.
                ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.PEPTIDE, false);
            }

            return index != null;
        }

        /// <summary>
        /// Gets the unassigned peptide match for an index.
        /// </summary>
        /// <param name="num">Num</param>
        /// <param name="query">Query</param>
        /// <param name="rank">Rank</param>
        public bool GetUnassigned(int num, out int query, out int rank)
        {
            query = 0;
            rank = 0;

            // num is 1-based and must lie in 1..NumberOfUnassigned.
            if (NumberOfUnassigned != null && num > 0 && num <= NumberOfUnassigned.Value)
            {
                // The native peptide is disposed once its query and rank have been copied out.
                using (ms_peptide peptide = Search.PeptideSummary.getUnassigned(num))
                {
                    query = peptide.getQuery();
                    rank = peptide.getRank();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save everything the peptide manager needs to save so that when the
        /// Search is reloaded (from the run cache), it is in it's original state.
        /// </summary>
        internal void PrepareForReload()
        {
            // Stores the lookups on the Search so makeQueryIndexLookups can restore them after a
            // reload and skip the rebuild.
            this.Search.SetDynamicFieldValue<Dictionary<int, StructPair<int,int>>>(DynamicFieldNames.QUERYTOINDEX, queryToIndex);
            this.Search.SetDynamicFieldValue<MultiMap<StructPair<int, int>,int>>(DynamicFieldNames.INDEXTOQUERY, indexToQuery);
        }

        /// <summary>
        /// Is the unassigned peptide in bold?
        /// </summary>
        /// <param name="num">Num</param>
        public Nullable<bool> IsUnassignedBold(int num)
        {
            // num is passed on without a range check, unlike in GetUnassigned.
            if (NumberOfUnassigned != null)
            {
                return Search.PeptideSummary.getUnassignedIsBold(num);
            }
            return default(Nullable<bool>);
        }

        /// <summary>
        /// Checks whether or not the supplied peptide sequence is in the unassigned list of the the search.
        /// </summary>
        /// <param name="peptideSequence">Peptide sequence to check.</param>
        /// <returns>True if peptide sequence is present in the unassigned list for this search, false if not. Null if unknown.</returns>
        public Nullable<bool> IsPeptideSequenceInUnassignedList(string peptideSequence)
        {
            // Returns null for protein summaries, and when there is no unassigned list or it is
            // empty.
            if (isPeptideSummary)
            {
                if (NumberOfUnassigned != null && NumberOfUnassigned > 0)
                {
                    vectori firstMatchArray = new vectori();
                    vectori lastMatchArray = new vectori();

                    int findReturn = Search.PeptideSummary.findPeptides(0, peptideSequence, ms_mascotresults.FIND_FLAGS.FIND_SEQUENCE, ms_mascotresults.FIND_COMPARE_FLAGS.COMP_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.COMP_UNASSIGNED, firstMatchArray, lastMatchArray);

                    // A positive return value is taken to mean the sequence was found.
                    if (findReturn > 0)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds queries and ranks containing a sequence match to a supplied peptide sequence.
        /// </summary>
        /// <param name="peptideSequence">Peptide sequence to match</param>
        public IEnumerable<int> FindQueriesWithSequenceMatch(string peptideSequence)
        {
            ms_mascotresults.FIND_FLAGS find = ms_mascotresults.FIND_FLAGS.FIND_SEQUENCE;
            ms_mascotresults.FIND_COMPARE_FLAGS compare = ms_mascotresults.FIND_COMPARE_FLAGS.COMP_MASK;

            if (Search.Loaded)
            {
                return yieldMatchingQueries(peptideSequence, find, compare);
            }
            else
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// Finds queries containing a certain variable modification.
        /// </summary>
        /// <param name="modificationName">Modification to search for.</param>
        /// <returns></returns>
        public IEnumerable<int> FindQueriesWithVariableMod(string modificationName)
        {
            if (Search.Loaded)
            {
                ms_mascotresults.FIND_FLAGS find = ms_mascotresults.FIND_FLAGS.FIND_MODIFICATION;
                ms_mascotresults.FIND_COMPARE_FLAGS compare = ms_mascotresults.FIND_COMPARE_FLAGS.COMP_MASK;

                return yieldMatchingQueries(modificationName, find, compare);
            }
            else
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// Finds queries containing a certain error tolerant modification.
        /// </summary>
        /// <param name="delta">Delta of mod to find.</param>
        public IEnumerable<int> FindQueriesWithETMod(double delta)
        {
            if (Search.Loaded && Search.IsErrorTolerant)
            {
                ms_mascotresults.FIND_FLAGS find = ms_mascotresults.FIND_FLAGS.FIND_EOM;
                ms_mascotresults.FIND_COMPARE_FLAGS compare = ms_mascotresults.FIND_COMPARE_FLAGS.COMP_MASK;

                // The delta is passed as text, so it is formatted with the invariant culture's
                // number format.
                return yieldMatchingQueries(delta.ToString(CultureInfo.InvariantCulture), find, compare);
            }
            else
            {
                return new List<int>();
            }
        }


        /// <summary>
        /// Finds queries containing a certain spectral library modification.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> FindQueriesWithLibraryMod(string searchString)
        {
            if (Search.Loaded && Search.AnyPeptideSummarySpectralLibrary == true)
            {
                ms_mascotresults.FIND_FLAGS find = ms_mascotresults.FIND_FLAGS.FIND_SPECTRAL_LIBRARY;
                ms_mascotresults.FIND_COMPARE_FLAGS compare = ms_mascotresults.FIND_COMPARE_FLAGS.COMP_MASK;

                return yieldMatchingQueries(searchString, find, compare);
            }
            else
            {
                return new List<int>();
            }
        }
        #endregion
        #region "Private Methods"

        /// <summary>
        /// A lazy iterator: the search runs only as the caller enumerates, and each query is
        /// yielded once even if it matches at several ranks.
        /// </summary>
        private IEnumerable<int> yieldMatchingQueries(string queryString, ms_mascotresults.FIND_FLAGS find, ms_mascotresults.FIND_COMPARE_FLAGS compare)
        {
            if (Search.Loaded)
            {
                // Non-MS/MS searches only have a protein summary, so that summary is searched
                // instead.
                ms_mascotresults results = !Search.IsMSMS ? (ms_mascotresults)Search.ProteinSummary : Search.PeptideSummary;

                int index = 1;
                int lastIndex = 1;

                bool done = false;

                vectori firstMatchArray = new vectori();
                vectori lastMatchArray = new vectori();

                // Add all found matches to this hashset to remove duplicates as we find them (as its a union not an intersect)
                HashSet<int> queriesSeen = new HashSet<int>();

                while (!done)
                {
                    index = results.findPeptides(index, queryString, find, compare, firstMatchArray, lastMatchArray);

                    // Index returned should always increase so start searching at the next record
                    // When index is 0 we finished
                    if (index > 0)
                    {
                        // Starts the next search one past the returned index. A return of 0 ends
                        // the loop.
                        index++;
                    }
                    else
                    {
                        done = true;
                    }

                    // Prevent any infinite loops just in case
                    if (lastIndex == index)
                    {
                        done = true;
                    }
                    else
                    {
                        lastIndex = index;
                    }

                    // The matches from the last call are still processed after done is set.
                    for (int i = 0; i < firstMatchArray.Count; i++)
                    {
                        // Query not found yet so add it and yield it
                        if (!queriesSeen.Contains(firstMatchArray[i]))
                        {
                            queriesSeen.Add(firstMatchArray[i]);
                            yield return firstMatchArray[i];
                        }
                    }
                }
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// Clean up query to result index lookup tables.
        /// </summary>
        internal void ClearQueryIndexLookups()
        {
            if (Search.IsDynamicFieldPresent(DynamicFieldNames.QUERYTOINDEX))
            {
                Search.DeleteDynamicField(DynamicFieldNames.QUERYTOINDEX);
            }
            if (Search.IsDynamicFieldPresent(DynamicFieldNames.INDEXTOQUERY))
            {
                Search.DeleteDynamicField(DynamicFieldNames.INDEXTOQUERY);
            }
            
            // Setting both to null makes the next makeQueryIndexLookups rebuild the lookups
            // instead of reading the cached fields.
            queryToIndex = null;
            indexToQuery = null;
        }

        /// <summary>
        /// Build a query to result index lookup.
        /// </summary>
        private void makeQueryIndexLookups()
        {
            // Values restored from the run cache are used only when both lookups are unset. The
            // dynamic fields are deleted once read, so each cached copy is used only once.
            if (queryToIndex == null && indexToQuery == null)
            {
                // Possibility that run has been loaded from cache so...
                if (Search.IsDynamicFieldPresent(DynamicFieldNames.QUERYTOINDEX) && Search.IsDynamicFieldPresent(DynamicFieldNames.INDEXTOQUERY))
                {
                    try
                    {
                        // If false something has gone wrong with the loaded data
                        // so just throw it away and work out the index lookups
                        queryToIndex = Search.GetDynamicFieldValue<Dictionary<int, StructPair<int, int>>>(DynamicFieldNames.QUERYTOINDEX);
                        indexToQuery = Search.GetDynamicFieldValue<MultiMap<StructPair<int, int>, int>>(DynamicFieldNames.INDEXTOQUERY);

                        //We can get rid of them now we have the objects.
                        Search.DeleteDynamicField(DynamicFieldNames.QUERYTOINDEX);
                        Search.DeleteDynamicField(DynamicFieldNames.INDEXTOQUERY);
                    }
                    catch
                    {
 
                    }
                }
            }

            if (queryToIndex == null || indexToQuery == null || queryToIndex.Count <= 0 || indexToQuery.Count <= 0)
            {
                Version searchVersion;
                if (Version.TryParse(mascotResfile.getMascotVer(), out searchVersion))
                {
                    // Results before major version 3 with minor version below 3, and SQ results,
                    // are read as having no index property, so the index is taken from the query title.
                    if (searchVersion.Major < 3 && searchVersion.Minor < 3)
                    {
                        resultHasNoIndexes_ = true;
                    }
                }
                if (mascotResfile.isSQ())
                {
                    resultHasNoIndexes_ = true;
                }

                queryToIndex = new Dictionary<int, StructPair<int, int>>();
                indexToQuery = new MultiMap<StructPair<int, int>, int>();

                bool isMultiFile = parent_.IsMergedSearch();

                int num = mascotResfile.getNumQueries();
                // For a single query, the header fields are tried first, then the title. A match
                // returns early, so the lookups are not stored as dynamic fields.
                if (num == 1)
                {
                    //Distiller has added their own section with the peaklist index in it.
                    string data = mascotResfile.getSectionValueStr(ms_mascotresfile.section.header, "_distillerpeaklistindex");
                    if (!data.IsNullOrWhiteSpace() && data.ToInt(-1) > -1)
                    {
                        int value = data.ToInt();
                        queryToIndex[1] = new StructPair<int, int>(1, value);
                        indexToQuery.Add(queryToIndex[1], 1);

                        return;
                    }

                    //Mascot Distiller data file (.dat file)
                    data = mascotResfile.getSectionValueStr(ms_mascotresfile.section.header, "COM").ExtractFromEnd("\\", ":");
                    if (!data.IsNullOrWhiteSpace() && data.IsNumeric())
                    {
                        int value = data.ToInt();
                        queryToIndex[1] = new StructPair<int, int>(1, value);
                        indexToQuery.Add(queryToIndex[1], 1);

                        return;
                    }
                    else
                    {
                        data = mascotResfile.getQuerySectionValueStr(1, "title");
                        if (!data.IsNullOrWhiteSpace() && data.URLUnescape().Contains(": "))
                        {
                            data = data.URLUnescape();

                            // Takes the number before the first ": " in the title. A title without
                            // ": " is left to the general indexing below.
                            data = data.Substring(0, data.IndexOf(": "));

                            int value = data.ToInt();

                            int fileIndex = 1;
                            if (isMultiFile)
                            {
                                int querySrcIndex;
                                mascotResfile.getSrcQueryAndFileIdForMultiFile(1, out querySrcIndex, out fileIndex);
                            }
                            queryToIndex[1] = new StructPair<int, int>(fileIndex, value);
                            indexToQuery.Add(queryToIndex[1], 1);

                            return;
                        }
                    }
                }
                
                // When no single-query path returned, every query is indexed here with progress
                // reporting.
                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_BUILDQUERYINDEXES, false, false, null, false))
                {
                    progress.SetJobInfo(TaskNames.TASK_BUILDQUERYINDEXES.ToResourceMessage());
                    double f = 0;
                    short nextUpdate = 0;
                    for (int i = 1; i <= num; i++)
                    {
                        if (resultHasNoIndexes_)
                        {
                            // The results have no index property, so take the index from the title instead
                            string title = mascotResfile.getQuerySectionValueStr(i, "title");
                            if (!title.IsNullOrWhiteSpace())
                            {
                                title = title.URLUnescape();
                                if (title.Contains(": "))
                                {
                                    // Same title rule as the single-query case, for example "12:
                                    // scan" gives 12.
                                    int value = title.Substring(0, title.IndexOf(": ")).ToInt();
                                    int fileIndex = 1;
                                    if (isMultiFile)
                                    {
                                        int querySrcIndex;
                                        mascotResfile.getSrcQueryAndFileIdForMultiFile(i, out querySrcIndex, out fileIndex);
                                    }
                                    queryToIndex[i] = new StructPair<int, int>(fileIndex, value);
                                    indexToQuery.Add(queryToIndex[i], i);
                                }
                            }
                        }
                        else
                        {
                            int index = mascotResfile.getQuerySectionValueInt(i, "index");
                            if (index < 0)
                            {
                                //Just in case of bad data (seems to occur on merged <3.3)
                                this.Search.addError(ErrorCodes_e.ERR_WARNING, string.Format("Query {0} missing index property", i));
                                // Queries with a negative index are skipped with a warning and get
                                // no lookup entries.
                                continue;
                            }

                            if (index == 0)
                            {
                                // A zero integer index is checked again by parsing the text value,
                                // and a positive parse replaces it.
                                int prec = mascotResfile.getQuerySectionValueStr(i, "index").ToInt(-1);
                                if (prec > 0)
                                {
                                    index = prec;
                                }
                            }
                            // The stored index is 0-based, so it is shifted to 1-based; for
                            // example index 0 becomes 1.
                            index++;

                            int fileIndex = 1;
                            if (isMultiFile)
                            {
                                int querySrcIndex;
                                mascotResfile.getSrcQueryAndFileIdForMultiFile(i, out querySrcIndex, out fileIndex);
                            }
                            queryToIndex[i] = new StructPair<int, int>(fileIndex, index);
                            indexToQuery.Add(queryToIndex[i], i);
                        }
                        // Percentage truncated to a whole number. Progress is reported only when
                        // it changes, for example at most 101 updates for any num.
                        f = (short)(((double)i / (double)num) * 100);

                        if ((short)f != nextUpdate)
                        {
                            nextUpdate = (short)f;
                            progress.UpdateProgress(1, (short)f, (short)f, false, string.Format("{0} / {1}", i, num), ProgressStatus.RunningHideCancel);
                        }
                    }
                    progress.SetJobInfo("");
                }
                // Try to store the lookups for next time
                if (queryToIndex != null && queryToIndex.Count > 0)
                {
                    Search.SetDynamicFieldValue<Dictionary<int, StructPair<int, int>>>(DynamicFieldNames.QUERYTOINDEX, queryToIndex);
                }
                if (indexToQuery != null && indexToQuery.Count > 0)
                {
                    Search.SetDynamicFieldValue<MultiMap<StructPair<int, int>, int>>(DynamicFieldNames.INDEXTOQUERY, indexToQuery);
                }
            }
        }

        //Helper method to define certain variables at the beginning
        private void initialise()
        {
            if (Search.Loaded)
            {
                // Caches are created only when the search is loaded. Until then,
                // targetPeptideLookup stays null.
                isPeptideSummary = parent_.PeptideSummary != null;
                //Init peptide match lookup
                targetPeptideLookup = new Dictionary<StructPair<int, int>, ms_peptide>();

                makeQueryIndexLookups();
            }
        }

        /// <summary>
        /// This is used to lazily load peptide matches when they are needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void search_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Search)
            {
                if (e.PropertyName == "Loaded")
                {
                    // Unloading drops the match caches. Reloading creates them again through
                    // initialise.
                    if (!Search.Loaded)
                    {
                        if (targetPeptideLookup != null)
                        {
                            targetPeptideLookup.Clear();
                            targetPeptideLookup = null;
                        }
                        if (purifierPeptideLookup != null)
                        {
                            purifierPeptideLookup = null;
                        }
                    }
                    else
                    {
                        initialise();
                    }
                }
            }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        /// <param name="disposing">Is disposing, not auto no finalize</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed_)
            {
                if (disposing)
                {
                    // Dispose managed resources if needed
                    if (targetPeptideLookup != null)
                    {
                        targetPeptideLookup.Clear();
                        targetPeptideLookup = null;
                    }
                    if (purifierPeptideLookup != null)
                    {
                        purifierPeptideLookup = null;
                    }
                    if (unimodHelper_ != null)
                    {
                        unimodHelper_.Dispose();
                        unimodHelper_ = null;
                    }
                }
                // Runs even when disposing is false. It clears the peak list index lookups on
                // every project.
                if (parent_.IsPeakListIndexCorrectionRequired)
                {
                    foreach (IProject project in parent_.ProjectManager.Projects)
                    {
                        if (project.PeakLists != null)
                        {
                            project.PeakLists.clearPeakListIndexLookups();
                        }
                    }
                }

                // Now toss this...
                if (this.queryToIndex != null)
                {
                    this.queryToIndex = null;
                }
                if (indexToQuery != null)
                {
                    indexToQuery = null;
                }

                // Remove manager's subscription to the events
                parent_.PropertyChanged -= new PropertyChangedEventHandler(search_PropertyChanged);

                disposed_ = true;
            }
        }
        #endregion
    }
    #endregion
}

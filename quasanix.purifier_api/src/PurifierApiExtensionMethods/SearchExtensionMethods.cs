/*
 * Extension methods on Search that answer questions about a search result. They find unassigned
 * queries and the peak lists and projects behind them, build tolerances, locate subsearches and
 * the on-disk result file of merged searches, check and fetch percolator output, and assemble a
 * key/value header summary with target/decoy or sensitivity counts. Whether a search counts as
 * merged is decided throughout by IsMergedSearch, which depends on GetNumberOfSearches and so on
 * MasterSearch. Subsearch and project indices are 1-based, and the index-taking lookups throw
 * IndexOutOfRangeException outside 1..GetNumberOfSearches(). Unassigned queries flow through a
 * chain: GetUnassignedQueries feeds GetProjectUnassignedList through GetQueryPeakList, which in
 * turn feeds QueueProjectUnassignedList. Most other methods first test Loaded or CanLoad and
 * return null, false or an empty value instead of throwing.
 */
namespace PurifierApiExtensionMethods
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Alphaleonis.Win32.Filesystem;

    using quasanix.msparser;

    using quasanix.purifier_api;
    using quasanix.purifier_api.errors;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier_api.progress;
    using quasanix.purifier_api.Rover;
    using quasanix.purifier_api.tasks;
    using quasanix.purifier_api.Utils;

    using mdroapi;
    using PeakList = quasanix.purifier_api.PeakList;

    using quasanix.purifier_api.resources;

    /// <summary>
    /// Search extension methods.
    /// </summary>
    public static class SearchExtensionMethods
    {
        /// <summary>
        /// Loads the unassigned queries.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <returns>Whether unassigned queries have been loaded successfully or not.</returns>
        public static bool LoadUnassigned(this Search search)
        {
            // Starts false so that any path that does not reach createUnassignedList falls through
            // to the reset below and reports failure.
            bool loaded = false;
            // A search that only CanLoad still passes this test, but the list is built only when
            // it is already Loaded and has a PeptideSummary.
            if (search.CanLoad || search.Loaded)
            {
                if (!search.SearchDisplaySettings.IsLoadUnassigned)
                {
                    // The display flag is raised before building; the block below lowers it again
                    // if no list was created.
                    search.SearchDisplaySettings.IsLoadUnassigned = true;
                }

                if (search.Loaded && search.PeptideSummary != null)
                {
                    loaded = search.PeptideSummary.createUnassignedList(search.SearchDisplaySettings.SortUnassigned);
                }
            }

            // On return IsLoadUnassigned is true exactly when createUnassignedList returned true,
            // so a search that merely CanLoad ends up with the flag false.
            if (!loaded)
            {
                search.SearchDisplaySettings.IsLoadUnassigned = false;
            }

            return loaded;
        }

        /// <summary>
        /// Gets the unassigned queries.
        /// </summary>
        /// <returns>List of unassigned queries.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not required.")]
        public static List<int> GetUnassignedQueries(this Search search, int projectIndex = 0)
        {
            var p = new List<int>();
            // A null or zero count skips the loop and yields an empty list rather than null.
            int? n = search.PeptidesManager.NumberOfUnassigned;
            if (n != null && n > 0)
            {
                // i is a 1-based position in the unassigned list; the actual query number comes
                // back through q and may differ from i.
                for (int i = 1; i <= n; i++)
                {
                    int q;
                    int idx;
                    // Positions for which GetUnassigned fails are skipped, so the result can hold
                    // fewer than n entries.
                    if (search.PeptidesManager.GetUnassigned(i, out q, out idx))
                    {
                        bool addQuery = true;

                        // Filtering applies only when a project index is given and the search is
                        // an independent multifile. A query is dropped only if its project can be
                        // resolved and differs from the requested one. For example, with
                        // projectIndex 2 a query resolved to project 1 is dropped, and a query
                        // whose project cannot be resolved is kept.
                        if (projectIndex != 0 && search.ProjectManager.IsIndependentMultifile && search.GetSearchQueryProject(q, out IProject queryPrj) && queryPrj != search.ProjectManager.GetProject(projectIndex))
                        {
                            addQuery = false;
                        }

                        if (addQuery)
                        {
                            p.Add(q);
                        }
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Builds a Tolerance from the ITOLU unit string and the ITOL value. Units are matched
        /// case-insensitively against four spellings; any other unit leaves the units a new
        /// Tolerance starts with, while Value is still assigned.
        /// </summary>
        public static Tolerance GetITol(this Search search)
        {
            var itol = new Tolerance();

            string unit = search.SearchParams.getITOLU();

            if (unit.EqualsIgnoreCase("%"))
            {
                itol.SetToleranceUnits(Tolerance.TOLERANCE.eTolPercent);
            }
            else if (unit.EqualsIgnoreCase("ppm"))
            {
                itol.SetToleranceUnits(Tolerance.TOLERANCE.eTolPpm);
            }
            else if (unit.EqualsIgnoreCase("mmu"))
            {
                itol.SetToleranceUnits(Tolerance.TOLERANCE.eTolMmu);
            }
            else if (unit.EqualsIgnoreCase("Da"))
            {
                itol.SetToleranceUnits(Tolerance.TOLERANCE.eTolDalton);
            }

            // Value is set after the units, and the same number is used whichever unit branch was
            // taken.
            itol.Value = search.SearchParams.getITOL();
            return itol;
        }

        /// <summary>
        /// Determines whether there are quantitation results in the search collection
        /// </summary>
        /// <param name="searches">search collection</param>
        /// <returns>true if there are quantitation results, otherwise false</returns>
        public static bool AnyQuantitationResults(this IEnumerable<Search> searches)
        {
            // A null collection yields false; otherwise the loop stops at the first search whose
            // QuantitationResults is non-null.
            if (searches != null)
            {
                foreach (Search search in searches)
                {
                    if (search.QuantitationResults != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to access hidden methods of the master search object
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>A modified master search object</returns>
        public static PurifierMasterSearch GetMasterSearch(this Search result)
        {
            // Returns null both when MasterSearch is absent and when it is some other type, so
            // callers that dereference the result on a merged search rely on it being a
            // PurifierMasterSearch.
            return result.MasterSearch != null && result.MasterSearch is PurifierMasterSearch ? result.MasterSearch as PurifierMasterSearch : null;
        }

        /// <summary>
        /// Gets the number of searches. If MasterSearch is present it returns the number of subsearches, otherwise returns 1
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Number of searches</returns>
        public static int GetNumberOfSearches(this Search result)
        {
            // Any search with a MasterSearch reports the master's subsearch count, even when that
            // count is 1; IsMergedSearch therefore tests for more than one.
            if (result.MasterSearch != null)
            {
                return result.MasterSearch.getNumSubsearches();
            }

            return 1;
        }

        /// <summary>
        /// Gets the subsearch result file (merged search only)
        /// </summary>
        /// <param name="result">merged search</param>
        /// <param name="index">subsearch index</param>
        /// <returns>Subsearch</returns>
        public static Search GetSubsearch(this Search result, int index)
        {
            // Valid indices are 1..GetNumberOfSearches(); for a non-merged search only 1 passes
            // and the search itself is returned below.
            if (index < 1 || index > result.GetNumberOfSearches())
            {
                throw new IndexOutOfRangeException();
            }

            if (result.IsMergedSearch())
            {
                // The subsearch is identified by the master search's task id at this index, and is
                // looked up first in the project at the same position.
                string guid = result.GetTaskId(index);
                IProject project = result.ProjectManager.GetProject(index);
                if (project.HasSubSearches && project is Project)
                {
                    Search search = (project as Project).GetSubSearch(guid);
                    if (search != null)
                    {
                        return search;
                    }
                }

                // Fallback scan over every other Project in ProjectManager order; the first
                // project holding a subsearch with that task id wins.
                foreach (IProject anyProject in result.ProjectManager.Projects)
                {
                    if (anyProject != project && anyProject is Project)
                    {
                        Search search = (anyProject as Project).GetSubSearch(guid);
                        if (search != null)
                        {
                            return search;
                        }
                    }
                }
            }
            else
            {
                return result;
            }

            // Reached only for a merged search when no project holds a subsearch with the task id.
            return null;
        }

        /// <summary>
        /// Gets the percolator file.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Percolator output file path</returns>
        public static string GetPercolatorFile(this Search result)
        {
            // Merged searches report an empty string, as does a search with no cached path, so
            // callers test with IsNullOrWhiteSpace rather than for null.
            if (result.IsMergedSearch())
            {
                return string.Empty;
            }

            if (result.PercolatorCacheFile == null)
            {
                return string.Empty;
            }

            return result.PercolatorCacheFile;
        }

        /// <summary>
        /// Determines whether percolator output file is available.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Whether the percolator file is available or not</returns>
        public static bool? IsPercolatorAvailable(this Search result)
        {
            // Three-valued result: true when a cached file or a stored stream exists, and false
            // when the search cannot load, is not downloaded, or has neither. Null comes back for
            // a null result, a merged search, missing params, a DECOY value other than 1, or any
            // exception.
            try
            {
                if (result != null)
                {
                    if (!result.CanLoad)
                    {
                        return false;
                    }

                    if (!result.IsResultFileDownloaded)
                    {
                        return false;
                    }

                    // Only a non-merged search whose SearchParams are present and whose getDECOY()
                    // equals 1 goes on to the availability checks; every other case falls through
                    // to null.
                    if (!result.IsMergedSearch() && result.SearchParams != null && (result.SearchParams == null || result.SearchParams.getDECOY() == 1))
                    {
                        // A percolator cache file already set on the search is enough.
                        if (!GetPercolatorFile(result).IsNullOrWhiteSpace())
                        {
                            return true;
                        }

                        // The stream is looked up in project 1's MdroProject under the id
                        // PERCOLATOR_CACHE_OFFSET plus SearchId, so each search has its own stream
                        // id within the Rover streams.
                        MDROProject mdroProject = result.ProjectManager.GetProject(1).MdroProject;
                        long percolatorTaskId = RovFileStreamNamesAndOffsets.PERCOLATOR_CACHE_OFFSET + result.SearchId;
                        if (mdroProject.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, percolatorTaskId))
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and the method then returns null.
                PurifierApiEnvironment.LoggingMonitor.LogException(
                    ex,
                    ms_loggingmonitor.Source_e.Extensions,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            return null;
        }

        /// <summary>
        /// Downloads the percolator files for current search from remote server.
        /// Unlike the non-static versions this method doesn't update the internal flags and doesn't lock objects.
        /// Use this method only for independed search instances
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="errorHandler">The error handler.</param>
        /// <returns>Whether percolator files have been downloaded successfully or not</returns>
        public static bool DownloadPercolatorFiles(this Search result, out ErrorHandler errorHandler)
        {
            // The handler is created before any check, so the out parameter is never null, even
            // when the search is null.
            errorHandler = ErrorHandlerHelper.CreateErrorHandler();

            if (result != null)
            {
                var serv = new MascotSearchClient(result.ProjectManager.MascotServer);
                // The download goes to a new .tmp file tied to project 1, and that file is
                // registered for deletion whether or not the download succeeds.
                var tmpFile = new TemporaryFile(result.ProjectManager.GetProject(1), ".tmp");
                PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tmpFile);
                bool downloaded = serv.DownloadPercolatorFiles(tmpFile.FilePath, result.TaskId, errorHandler, true);

                if (downloaded)
                {
                    // Only a successful download records the path, after which GetPercolatorFile
                    // returns it.
                    result.SetPercolatorCacheFile(tmpFile.FilePath);
                }

                return downloaded;
            }

            // A null search is reported through the handler as an invalid parameter value and
            // yields false.
            errorHandler.addError(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, new object[] { "null", "errorHandler" });
            return false;
        }

        /// <summary>
        /// Gets the PeakList for a query, takes peaklists from project argument.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="query">The query no.</param>
        /// <param name="peaklists">The peak list w/ the queries</param>
        /// <returns>The peak list for the query if any, null otherwise</returns>
        public static PeakList GetQueryPeakList(this Search search, int query, PeakLists peaklists)
        {
            // Item1 of the indices is the 1-based project index and Item2 the peak-list index
            // within that project.
            Tuple<int, int> indices;
            if (search.PeptidesManager.GetQueryPeakListIndex(query, out indices))
            {
                IProject project = search.ProjectManager.GetProject(indices.Item1);
                // The peak lists searched are those of the project resolved from Item1, and they
                // must already be loaded.
                if (project.HasPeaklists && project.PeakLists.Loaded)
                {
                    // The precursor count is read from the entry for precursor 1. Precursors
                    // 1..count are then scanned, and the first one that IsFromQuery for this query
                    // and search is returned.
                    int nrOfPrecursors = project.PeakLists[indices.Item2, 1].PrecursorCount;
                    for (int i = 1; i <= nrOfPrecursors; i++)
                    {
                        PeakList peakList = project.PeakLists[indices.Item2, i];
                        if (peakList.IsFromQuery(query, search))
                        {
                            return peakList;
                        }
                    }
                }
            }

            // Null when the query has no peak-list index, the project has no loaded peak lists, or
            // no precursor matches.
            return null;
        }

        public static bool GetProjectUnassignedList(this Search search, IProject project, out List<PeakList> unassignedList)
        {
            unassignedList = null;
            // The project must be known to its ProjectManager with an index above zero; otherwise
            // the out list stays null and false is returned.
            int prjIndex = project.ProjectManager.GetProjectIndex(project);
            if (prjIndex > 0)
            {
                // Passing the project index makes GetUnassignedQueries drop queries of other
                // projects when the search is an independent multifile.
                List<int> unassignedQueries = search.GetUnassignedQueries(prjIndex);
                unassignedList = new List<PeakList>();
                for (int i = 0; i < unassignedQueries.Count; i++)
                {
                    // Queries without a matching peak list are skipped, so the list can be shorter
                    // than the query list and can be empty while still returning true.
                    PeakList peakList = search.GetQueryPeakList(unassignedQueries[i], project.PeakLists);
                    if (peakList != null)
                    {
                        unassignedList.Add(peakList);
                    }
                }
            }

            return unassignedList != null;
        }

        public static bool QueueProjectUnassignedList(this Search search, IProject project, ref QueueWrapper<Tuple<int, int>> queue)
        {
            // The queue is created lazily and handed back through ref, so a caller can pass the
            // same variable for several projects and collect all their entries in one queue.
            if (queue == null)
            {
                // A ConcurrentQueue is chosen when IsMDRONTA is true, and a plain Queue otherwise;
                // the queue is created even if the method then returns false.
                if (PurifierApiEnvironment.IsMDRONTA.Value)
                {
                    queue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
                }
                else
                {
                    queue = new QueueWrapper<Tuple<int, int>>(new Queue<Tuple<int, int>>());
                }
            }

            List<PeakList> unassignedList = null;
            if (search.GetProjectUnassignedList(project, out unassignedList))
            {
                for (int i = 0; i < unassignedList.Count; i++)
                {
                    PeakList peakList = unassignedList[i];
                    // Each entry is the pair (Index, PrecursorIndex) of an unassigned peak list,
                    // in the order GetProjectUnassignedList produced them.
                    queue.Enqueue(new Tuple<int, int>(peakList.Index, peakList.PrecursorIndex));
                }

                return true;
            }

            return false;
        }

        [SuppressMessage("DevDept.StyleCop", "SA1313", Justification = "StyleCop doesn't support c# 7.0")]
        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "Not required.")]
        public static bool GetSearchProject(this Search search, out IProject project, int subsearchIndex = 1)
        {
            project = null;
            // An unloaded search returns false with project null.
            if (search.Loaded)
            {
                // Outside an independent multifile every subsearch index maps to project 1.
                if (!search.ProjectManager.IsIndependentMultifile)
                {
                    project = search.ProjectManager.GetProject(1);
                    return true;
                }
                else if (subsearchIndex >= 1 && subsearchIndex <= search.Mascotresfile.getNumberOfResfiles())
                {
                    // A job number of 0 skips the scan and resolves the project by position in the
                    // else branch below.
                    int jobNumber = search.Mascotresfile.getJobNumber(subsearchIndex);
                    if (jobNumber != 0)
                    {
                        // The pattern matches every non-digit character, so removing those from a
                        // file name leaves only its digits. For example, "F012345" becomes
                        // "012345", which ToInt turns into 12345.
                        var regex = new Regex(@"[^\d]");
                        foreach (IProject anyProject in search.ProjectManager.Projects)
                        {
                            // Only Project instances that have subsearches are scanned, and their
                            // subsearches are visited 1..count in project order.
                            if (anyProject is Project project1 && project1.GetSubSearchesCount() > 0)
                            {
                                for (int j = 1; j <= (anyProject as Project).GetSubSearchesCount(); j++)
                                {
                                    Search anySubSearch = (anyProject as Project).GetSubSearch(j);

                                    // The first subsearch met without a server dat path ends the
                                    // scan, and the project is then taken by position at
                                    // subsearchIndex.
                                    if (anySubSearch.GetServerDatFile().IsNullOrWhiteSpace())
                                    {
                                        project = search.ProjectManager.GetProject(subsearchIndex);
                                        return project != null;
                                    }

                                    int jobNumberAnySearch = regex.Replace(Path.GetFileNameWithoutExtension(anySubSearch.GetServerDatFile()), "").ToInt();

                                    // A match needs both the digits of the dat file name to equal
                                    // the job number and the task ids to agree; the first match
                                    // wins.
                                    if (jobNumberAnySearch == jobNumber && anySubSearch.GetTaskId() == search.GetTaskId(subsearchIndex))
                                    {
                                        project = anyProject;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        project = search.ProjectManager.GetProject(subsearchIndex);
                        return project != null;
                    }
                }
            }

            // Also reached when no subsearch matched, so a loaded multifile search can return
            // false with project null.
            return false;
        }

        [SuppressMessage("DevDept.StyleCop", "SA1313", Justification = "StyleCop doesn't support c# 7.0")]
        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "Not required.")]
        public static bool GetSearchQueryProject(this Search search, int queryNo, out IProject project)
        {
            project = null;
            if (search.Loaded)
            {
                // Without independent multifile every query belongs to project 1.
                if (!search.ProjectManager.IsIndependentMultifile)
                {
                    project = search.ProjectManager.GetProject(1);
                    return true;
                }

                int resfileQueryNo;
                int resfileFileId;
                // The merged query number is mapped to its source file id, which is then used as
                // the subsearch index for the project lookup.
                if (search.Mascotresfile.getSrcQueryAndFileIdForMultiFile(queryNo, out resfileQueryNo, out resfileFileId))
                {
                    return search.GetSearchProject(out project, resfileFileId);
                }
            }

            return false;
        }

        public static int? GetQueryProjectIndex(this Search search, int queryNo)
        {
            if (search != null && search.Loaded)
            {
                // A merged search maps the query to its source file and returns that project's
                // position in Projects plus one, making the result 1-based.
                if (search.IsMergedSearch())
                {
                    int resfileQueryNo;
                    int resfileFileId;
                    if (search.Mascotresfile.getSrcQueryAndFileIdForMultiFile(queryNo, out resfileQueryNo, out resfileFileId))
                    {
                        if (search.GetSearchProject(out IProject project, resfileFileId))
                        {
                            return search.ProjectManager.Projects.IndexOf(project) + 1;
                        }
                    }
                }
                else
                {
                    // Any loaded non-merged search reports project 1 for every query.
                    return 1;
                }
            }

            // Null for a null or unloaded search, or when a merged query cannot be mapped to a
            // file or project.
            return null;
        }

        public static int? GetProjectMergedFileIndex(this Search search, IProject project)
        {
            // The project must be one of this search's projects; otherwise the result is null.
            if (search != null && search.Loaded && search.ProjectManager.Projects.Contains(project))
            {
                if (search.IsMergedSearch())
                {
                    if (project.HasSubSearches)
                    {
                        // Each subsearch of the project is compared by task id against every
                        // subsearch of the merged search. The 1-based position of the first match
                        // is returned, so the work grows with the product of both counts.
                        for (int i = 1; i <= project.GetSubSearchesCount(); i++)
                        {
                            Search queriesSearch = project.GetSubSearch(i);
                            for (int j = 1; j <= search.GetNumberOfSearches(); j++)
                            {
                                if (search.GetSubsearch(j).GetTaskId() == queriesSearch.GetTaskId())
                                {
                                    return j;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A non-merged search has a single file, so any of its projects maps to 1.
                    return 1;
                }
            }

            return null;
        }

        public static int? GetDistillerPeakListIndex(this Search result)
        {
            if (result.Loaded)
            {
                // An explicit parameter value takes priority over parsing the title.
                string idx = result.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, "_distillerpeaklistindex");
                if (!idx.IsNullOrWhiteSpace())
                {
                    return idx.ToInt();
                }

                string title = result.Title;
                // Otherwise the index is taken as the text between the first backslash and the
                // first colon of the title. For example, a title of "run\12:name" gives "12",
                // which becomes 12.
                int index = title.IndexOf("\\");
                if (index > -1)
                {
                    int indexOfColon = title.IndexOf(":");
                    if (indexOfColon > -1)
                    {
                        // Any exception here, such as the negative length produced when the colon
                        // comes before the backslash, is swallowed and null is returned.
                        try
                        {
                            return title.Substring(index + 1, indexOfColon - (index + 1)).ToInt();
                        }
                        catch
                        {
                            // Ignore any errors and return null
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same unit mapping as GetITol, but reading the TOLU unit and TOL value; an unmatched unit
        /// string again leaves the default units of the new Tolerance.
        /// </summary>
        public static Tolerance GetTol(this Search search)
        {
            var tol = new Tolerance();

            string unit = search.SearchParams.getTOLU();

            if (unit.EqualsIgnoreCase("%"))
            {
                tol.SetToleranceUnits(Tolerance.TOLERANCE.eTolPercent);
            }
            else if (unit.EqualsIgnoreCase("ppm"))
            {
                tol.SetToleranceUnits(Tolerance.TOLERANCE.eTolPpm);
            }
            else if (unit.EqualsIgnoreCase("mmu"))
            {
                tol.SetToleranceUnits(Tolerance.TOLERANCE.eTolMmu);
            }
            else if (unit.EqualsIgnoreCase("Da"))
            {
                tol.SetToleranceUnits(Tolerance.TOLERANCE.eTolDalton);
            }

            tol.Value = search.SearchParams.getTOL();
            return tol;
        }

        /// <summary>
        /// Determines whether the specified result is merged search.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>
        ///   <c>true</c> if the specified result is merged search; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMergedSearch(this Search result)
        {
            // Mergedness depends on the master search's subsearch count, not on how many projects
            // the ProjectManager holds.
            return result.GetNumberOfSearches() > 1;
        }

        /// <summary>
        /// Gets the task id of the search or one of its subsearches (merged search only)
        /// </summary>
        /// <param name="result">The result file</param>
        /// <param name="index">subsearch index</param>
        /// <returns>Task id</returns>
        public static string GetTaskId(this Search result, int index = 1)
        {
            // The range check matches GetSubsearch, so index 1 is the only valid value for a
            // non-merged search.
            if (index < 1 || index > result.GetNumberOfSearches())
            {
                throw new IndexOutOfRangeException();
            }

            // Merged searches read the task id from the master search's subsearch at this index,
            // while a single search returns its own TaskId.
            return result.IsMergedSearch() ? result.GetMasterSearch().getSubsearch(index).getTaskId() : result.TaskId;
        }

        /// <summary>
        /// Gets the .dat result files from server.
        /// </summary>
        /// <param name="result">The search.</param>
        /// <param name="index">The index of merged search.</param>
        /// <returns>.dat file path</returns>
        [SuppressMessage("DevDept.StyleCop", "SA1313", Justification = "StyleCop doesn't support c# 7.0")]
        public static string GetResultFile(this Search result, int index = 1)
        {
            // Sources are tried in a fixed order: existing extracted paths, the per-index dynamic
            // field, NewSearchDetails for new searches, extraction from the project cache, and
            // finally a download. The first usable path wins.
            if (index < 1 || index > result.GetNumberOfSearches())
            {
                throw new IndexOutOfRangeException();
            }

            // If file path is in dynamic fields use that
            if (result.ExtractedResultFilePaths != null && result.ExtractedResultFilePaths.Count >= index && File.Exists(result.ExtractedResultFilePaths[index - 1]))
            {
                return result.ExtractedResultFilePaths[index - 1];
            }
            else if (result.IsDynamicFieldPresent(string.Format(DynamicFieldNames.RESULTFILEPATH_X, index)))
            {
                // The dynamic field name is RESULTFILEPATH_X formatted with the 1-based index, the
                // same key the download branch writes below.
                string resultFilePath = result.GetDynamicFieldValue<string>(string.Format(DynamicFieldNames.RESULTFILEPATH_X, index));
                if (File.Exists(resultFilePath))
                {
                    return resultFilePath;
                }
            }

            // If it is a new search use the path from NewSearchDetails
            if (result.IsNewSearch && result.NewSearchDetails.ResultFiles != null && result.NewSearchDetails.ResultFiles.Count >= index)
            {
                string resultFile = result.NewSearchDetails.ResultFiles[index - 1];
                if (File.Exists(resultFile))
                {
                    return resultFile;
                }
            }

            // If it is into project cache, ask it from there
            if (!result.IsNewSearch)
            {
                if (result.IsMergedSearch())
                {
                    // For a merged search an already extracted path is returned here without the
                    // File.Exists check applied in the first branch.
                    if (result.ExtractedResultFilePaths != null && result.ExtractedResultFilePaths.Count >= index)
                    {
                        return result.ExtractedResultFilePaths[index - 1];
                    }
                    else if (result.GetSubsearch(index).ExtractResultFiles(false))
                    {
                        return result.GetSubsearch(index).ExtractedResultFilePaths[0];
                    }
                }
                else if (result.ExtractResultFiles(false) && result.ExtractedResultFilePaths.Count >= index)
                {
                    return result.ExtractedResultFilePaths[index - 1];
                }
            }

            // The download fallback runs only in the search toolbox environment and only when a
            // download helper delegate has been set.
            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                using (new PurifierProgressWrapper(1, quasanix.purifier_api.tasks.TaskNames.TASK_DOWNLOADRESULTFILE, true))
                {
                    if (PurifierApiEnvironment.DownloadMissingResultFileHelper != null)
                    {
                        string taskId = result.IsMergedSearch() ? result.GetMasterSearch().getSubsearch(index).getTaskId() : result.TaskId;
                        // The download target is "{taskId}.dat" inside the cache folder of the
                        // project at this index.
                        string originalPath = Path.Combine(result.ProjectManager.GetProject(index).ProjectCachePath, string.Format("{0}.dat", taskId));
                        if (PurifierApiEnvironment.DownloadMissingResultFileHelper(result.ProjectManager, taskId, originalPath))
                        {
                            // The path is stored in both the dynamic field and the extracted list,
                            // so the next call returns it from the earlier branches without
                            // downloading again.
                            result.SetDynamicFieldValue(string.Format(DynamicFieldNames.RESULTFILEPATH_X, index), originalPath);
                            result.ExtractedResultFilePaths.Add(originalPath);
                            return originalPath;
                        }
                    }
                }
            }

            // Null when no source produced a path.
            return null;
        }

        /// <summary>
        /// Get the header part of Search Summary
        /// </summary>
        /// <param name="search">Search object</param>
        /// <param name="hideFDRProgress">Hide progress from any long running task like FDR reporting</param>
        /// <returns>List of Header data</returns>
        public static List<Tuple<string, string>> GetSearchHeader(this Search search, bool hideFDRProgress = true)
        {
            // Null, disposed or deleted searches yield an empty list rather than null, as do
            // missing params and any exception below.
            if (search == null || search.Disposed || search.IsDelete)
            {
                return new List<Tuple<string, string>>();
            }

            try
            {
                ms_searchparams searchParams = search.SearchParams;
                if (searchParams == null)
                {
                    return new List<Tuple<string, string>>();
                }

                var headerStrs = new List<Tuple<string, string>>();
                // Most entries go through addEntry, which splits each formatted resource string on
                // " : " into a key and a value.
                if (!searchParams.getUSERNAME().IsNullOrWhiteSpace())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_USERNAME, searchParams.getUSERNAME()));
                }

                if (!searchParams.getUSEREMAIL().IsNullOrWhiteSpace())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_USEREMAIL, searchParams.getUSEREMAIL()));
                }

                // A merged search shows its own Title, while a single search uses the COM
                // parameter only when it is non-blank.
                if (search.IsMergedSearch())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_SEARCHTITLE, search.Title));
                }
                else if (!searchParams.getCOM().IsNullOrWhiteSpace())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_SEARCHTITLE, searchParams.getCOM()));
                }

                DateTime dt = search.Mascotresfile.getDate().FromMascotTimestamp();
                // The timestamp is formatted as year-month-day and 24-hour time with the literal
                // text GMT appended.
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_TIMESTAMP, dt.ToString("yyyy-MM-dd HH:mm:ss \"GMT\"")));

                // Databases are numbered from 1. Spectral library databases report their library
                // entry count, and all other databases report sequence and residue counts.
                for (int i = 1; i <= searchParams.getNumberOfDatabases(); i++)
                {
                    var dbIndex = string.Format("{0}", i);
                    if (search.Mascotresfile.isDatabaseTypeAvailable() && search.Mascotresfile.getDatabaseType(i) == DATABASE_TYPE.SpectraDB)
                    {
                        headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_SLDATABASE, dbIndex, searchParams.getDB(i), search.Mascotresfile.getFastaVer(i).Extract("_", ".fasta"), search.Mascotresfile.getNumLibraryEntries(i)));
                    }
                    else
                    {
                        headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_DATABASE, dbIndex, searchParams.getDB(i), search.Mascotresfile.getFastaVer(i).Extract("_", ".fasta"), search.Mascotresfile.getNumSeqs(i), search.Mascotresfile.getNumResidues(i)));

                        // taxonomy
                        if (!searchParams.getTAXONOMY().IsNullOrWhiteSpace() && !searchParams.getTAXONOMY().EqualsIgnoreCase("All entries") && search.Mascotresfile.getNumSeqs(i) != search.Mascotresfile.getNumSeqsAfterTax(i))
                        {
                            string tax = searchParams.getTAXONOMY();
                            // Leading dots and spaces are trimmed one character at a time, so "..
                            // Mammals" becomes "Mammals"; an all-dot value becomes empty.
                            while (tax.Length > 0 && (tax[0] == '.' || tax[0] == ' '))
                            {
                                tax = tax.Substring(1);
                            }

                            headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_TAXONOMY, dbIndex, tax, search.Mascotresfile.getNumSeqsAfterTax(i)));
                        }
                    }
                }

                if (search.IsErrorTolerant)
                {
                    string accFilter = searchParams.getACCESSION();
                    if (!accFilter.IsNullOrWhiteSpace())
                    {
                        // These entries are added directly as tuples with an empty value,
                        // bypassing addEntry's split. The first one reports how many
                        // comma-separated accessions the filter holds.
                        headerStrs.Add(new Tuple<string, string>(string.Format(PurifierRes.IDS_SEARCHHEADER_ERRTOL1, accFilter.SplitCSV().Count()), string.Empty));
                    }
                    else if (search.Mascotresfile.doesSectionExist(ms_mascotresfile.section.SEC_ERRTOLPEPTIDES))
                    {
                        headerStrs.Add(new Tuple<string, string>(PurifierRes.IDS_SEARCHHEADER_ERRTOL2, string.Empty));
                    }
                    else
                    {
                        headerStrs.Add(new Tuple<string, string>(PurifierRes.IDS_SEARCHHEADER_ERRTOL3, string.Empty));
                    }
                }

                // quantitation
                if (!searchParams.getQUANTITATION().IsNullOrWhiteSpace() && search.QuantitationMethod != null)
                {
                    // The quantitation description is wrapped in parentheses only when the method
                    // has one.
                    string qDescription = search.QuantitationMethod.haveDescription() ? string.Format("({0})", search.QuantitationMethod.getDescription()) : string.Empty;
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_QUANTITAION, search.QuantitationMethod.getName(), qDescription));
                }

                // cross-linking
                if (!searchParams.getCROSSLINKING().IsNullOrWhiteSpace() && search.IsCrossLinking)
                {
                    // The cross-linking description is used only when it exists and is non-blank,
                    // and it gets a leading space before the parentheses.
                    string crlDescription = search.CrossLinkingMethod.haveDescription() && !search.CrossLinkingMethod.getDescription().IsNullOrWhiteSpace() ? string.Format(" ({0})", search.CrossLinkingMethod.getDescription()) : string.Empty;
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_CROSSLINKING, search.CrossLinkingMethod.getName(), crlDescription));
                }

                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_ENZYME, searchParams.getCLE())); //// Digest Cleavage
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_FIXEDMOD, searchParams.getMODS()));
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_VARMODS, searchParams.getIT_MODS()));
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_MASSTYPE, searchParams.getMASS()));
                // A SEG value of zero or less is shown as unrestricted, and any other value as
                // that number followed by KDa.
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_PROTEINMASS, searchParams.getSEG() <= 0 ? PurifierRes.IDS_UNRESTRICTED : string.Format("{0} KDa", searchParams.getSEG())));

                var approx = '±';
                // The peptide tolerance carries a "#13C" suffix only when the isotope error is
                // positive and the result file is not PMF.
                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_PEPTIDE_TOL, approx, searchParams.getTOL(), searchParams.getTOLU(), (searchParams.getPEP_ISOTOPE_ERROR() > 0 && !(search.Mascotresfile.isPMF())) ? string.Format("(#13C = {0})", searchParams.getPEP_ISOTOPE_ERROR()) : string.Empty));

                // PMF searches show the peptide charge; all others show the fragment tolerance
                // built from ITOL and ITOLU.
                if (search.IsPMF)
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_PEPTIDE_CHARGE, searchParams.getCHARGE()));
                }
                else
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_FRAGMENT_TOL, approx, searchParams.getITOL(), searchParams.getITOLU()));
                }

                headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_PFA, searchParams.getPFA()));

                if (!searchParams.getINSTRUMENT().IsNullOrWhiteSpace())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_INSTRUMENT, searchParams.getINSTRUMENT()));
                }

                if (!search.Mascotresfile.GetMDROVersionUsed().IsNullOrWhiteSpace())
                {
                    headerStrs.addEntry(string.Format(PurifierRes.IDS_SEARCHHEADER_MDRO_VERSION, search.Mascotresfile.GetMDROVersionUsed()));
                }

                // Decoy searches with a peptide summary get four FDR lines; otherwise
                // non-error-tolerant searches get the sensitivity lines in the else branch.
                if (searchParams.getDECOY() > 0 && (search.PeptideSummary != null) && (search.PeptideSummary != null))
                {
                    // With more than one database the label is "Target"; with one it is that
                    // database's name.
                    string database = searchParams.getNumberOfDatabases() > 1 ? "Target" : searchParams.getDB();
                    double sigThreshold = search.PeptideSummary.getProbabilityThreshold();

                    int fourteenIdentityForward;
                    int fourteenIdentityDecoy;
                    int fourteenHomologyForward;
                    int fourteenHomologyDecoy;

                    int nineteenIdentityForward;
                    int nineteenIdentityDecoy;
                    int nineteenHomologyForward;
                    int nineteenHomologyDecoy;

                    // When hideFDRProgress is true the counts run with no progress wrapper, and
                    // otherwise one wrapper reports progress across both passes.
                    if (hideFDRProgress)
                    {
                        search.PeptideSummary.calculateTargetDecoyCounts(sigThreshold, out fourteenIdentityForward, out fourteenIdentityDecoy, out fourteenHomologyForward, out fourteenHomologyDecoy, null, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence);
                        search.PeptideSummary.calculateTargetDecoyCounts(sigThreshold, out nineteenIdentityForward, out nineteenIdentityDecoy, out nineteenHomologyForward, out nineteenHomologyDecoy, null, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch);
                    }
                    else
                    {
                        using (var p = new PurifierProgressWrapper(1, quasanix.purifier_api.resources.TaskNames.CalculatingTargetDecoyStats, false))
                        {
                            search.PeptideSummary.calculateTargetDecoyCounts(sigThreshold, out fourteenIdentityForward, out fourteenIdentityDecoy, out fourteenHomologyForward, out fourteenHomologyDecoy, p, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence);
                            search.PeptideSummary.calculateTargetDecoyCounts(sigThreshold, out nineteenIdentityForward, out nineteenIdentityDecoy, out nineteenHomologyForward, out nineteenHomologyDecoy, p, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch);
                        }
                    }

                    var templateHomology = PurifierRes.IDH_FDR_HOMOLOGY;
                    var templateIdentity = PurifierRes.IDH_FDR_IDENTITY;

                    // FDR is decoy times 100 divided by forward, formatted with up to two
                    // decimals, or "N/A" when forward is 0. For example, 5 decoys against 200
                    // forward hits gives "2.5". Counts from the eDistinctSequence pass carry the
                    // "PSMs" label and those from the eDistinctMatch pass carry "Sequences".
                    headerStrs.addEntry(string.Format(templateHomology, "[FDR]", "PSMs", fourteenHomologyForward > 0 ? string.Format("{0:0.##}", (fourteenHomologyDecoy * 100d) / fourteenHomologyForward) : "N/A", database, fourteenHomologyForward, fourteenHomologyDecoy));
                    headerStrs.addEntry(string.Format(templateHomology, "[FDR]", "Sequences", nineteenHomologyForward > 0 ? string.Format("{0:0.##}", (nineteenHomologyDecoy * 100d) / nineteenHomologyForward) : "N/A", database, nineteenHomologyForward, nineteenHomologyDecoy));
                    headerStrs.addEntry(string.Format(templateIdentity, "[FDR]", "PSMs", fourteenIdentityForward > 0 ? string.Format("{0:0.##}", (fourteenIdentityDecoy * 100d) / fourteenIdentityForward) : "N/A", database, fourteenIdentityForward, fourteenIdentityDecoy));
                    headerStrs.addEntry(string.Format(templateIdentity, "[FDR]", "Sequences", nineteenIdentityForward > 0 ? string.Format("{0:0.##}", (nineteenIdentityDecoy * 100d) / nineteenIdentityForward) : "N/A", database, nineteenIdentityForward, nineteenIdentityDecoy));
                }
                else if (search.PeptideSummary != null && !search.IsErrorTolerant)
                {
                    // hasFasta holds when the summary has no spectral library or shows it as
                    // INTEGRATED or NONE. hasSL holds only with a library shown as INTEGRATED or
                    // SL_ONLY. A null AnyPeptideSummarySpectralLibrary makes both false.
                    bool hasFasta = (search.AnyPeptideSummarySpectralLibrary == true && (search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED || search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.NONE)) || search.AnyPeptideSummarySpectralLibrary == false;
                    bool hasSL = search.AnyPeptideSummarySpectralLibrary == true && (search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED || search.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY);
                	var databaseFastaName = search.GetFASTASensitivityDisplayTitle();
                    if (hasFasta)
                    {
                        // The significance threshold is inverted before the count calls; a
                        // threshold of 0.05 is passed as 20.
                        int hfh = search.PeptideSummary.getNumHitsAboveHomology(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE.incFASTA);
                        int hfdh = search.PeptideSummary.getNumHitsAboveHomology(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch, ms_mascotresults.DB_MATCH_TYPE.incFASTA);
                        int hfi = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE.incFASTA);
                        int hfdi = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch, ms_mascotresults.DB_MATCH_TYPE.incFASTA);
                        headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_PSM_HOMOLOGY, "[Sensitivity]", databaseFastaName, hfh));
                        // A negative distinct-match count suppresses its line, while the PSM lines
                        // are always added in this branch.
                        if (hfdh > -1)
                        {
                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_SEQ_HOMOLOGY, "[Sensitivity]", databaseFastaName, hfdh));
                        }

                        headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_PSM_IDENTITY, "[Sensitivity]", databaseFastaName, hfi));
                        if (hfdi > -1)
                        {
                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_SEQ_IDENTITY, "[Sensitivity]", databaseFastaName, hfdi));
                        }
                    }

                    if (hasSL)
                    {
                        int hli = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE.incSL);
                        int hldi = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch, ms_mascotresults.DB_MATCH_TYPE.incSL);
                        headerStrs.addEntry(string.Format(PurifierRes.IDH_SL_PSM_IDENTITY, "[Sensitivity]", hli));
                        headerStrs.addEntry(string.Format(PurifierRes.IDH_SL_SEQ_IDENTITY, "[Sensitivity]", hldi));

                        // When both FASTA and library results are shown, four more lines give the
                        // combined counts, labelled with the FASTA title plus "+Library".
                        if (hasFasta)
                        {
                            int hfslh = search.PeptideSummary.getNumHitsAboveHomology(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE.incSLFASTA);
                            int hfsldh = search.PeptideSummary.getNumHitsAboveHomology(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch, ms_mascotresults.DB_MATCH_TYPE.incSLFASTA);


                            int hfsli = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE.incSLFASTA);
                            int hfsldi = search.PeptideSummary.getNumHitsAboveIdentity(1 / search.SearchDisplaySettings.SignificanceThreshold, ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctMatch, ms_mascotresults.DB_MATCH_TYPE.incSLFASTA);

                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_PSM_HOMOLOGY, "[Sensitivity]", databaseFastaName + "+" + "Library", hfslh));
                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_SEQ_HOMOLOGY, "[Sensitivity]", databaseFastaName + "+" + "Library", hfsldh));
                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_PSM_IDENTITY, "[Sensitivity]", databaseFastaName + "+" + "Library", hfsli));
                            headerStrs.addEntry(string.Format(PurifierRes.IDH_FASTA_SEQ_IDENTITY, "[Sensitivity]", databaseFastaName + "+" + "Library", hfsldi));

                        }
                    }
                }

                // Keeps searchParams reachable until the header is complete, so the garbage
                // collector cannot reclaim it while its values are still being read.
                GC.KeepAlive(searchParams);
                return headerStrs;
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.Searches, PurifierApiEnvironment.IsLogExceptionStackTrace);
                // Errors are logged under the Searches source, and the caller receives an empty
                // header instead of a partial one.
                return new List<Tuple<string, string>>();
            }
        }

        private static string GetFASTASensitivityDisplayTitle(this Search search)
        {
            // When FASTA results are present and exactly one database is of ProtDB or FastaDB
            // type, that database's name is the title; any other count gives "FASTA".
            if (search.AnyPeptideSummaryFASTA == true)
            {
                int count = 0;
                string firstFasta = string.Empty;
                for (int i = 1; i <= search.SearchParams.getNumberOfDatabases(); i++)
                {
                    if (search.Mascotresfile.getDatabaseType(i) == DATABASE_TYPE.ProtDB || search.Mascotresfile.getDatabaseType(i) == DATABASE_TYPE.FastaDB)
                    {
                        count++;
                        firstFasta = search.SearchParams.getDB(i);
                    }
                }

                if (count == 1)
                {
                    return firstFasta;
                }
            }

            return "FASTA";
        }

        /// <summary>
        /// Fills the four out values in a fixed order: identity target, identity decoy, homology
        /// target, homology decoy. Each uses 1/sigThreshold and the same count type. When a
        /// progress wrapper is given, it reports 25, 50, 75 and finally 100 after each step.
        /// </summary>
        private static void calculateTargetDecoyCounts(this ms_peptidesummary peptideSummary, double sigThreshold, out int iF, out int iD, out int hF, out int hD, PurifierProgressWrapper progress = null, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType = ms_mascotresults.DECOY_STATS_COUNT_TYPE.eDistinctSequence)
        {
            if (progress != null)
            {
                progress.UpdateProgressIndeterminate();
            }

            iF = peptideSummary.getNumHitsAboveIdentity(1 / sigThreshold, fdrType);

            if (progress != null)
            {
                progress.UpdateProgress(1, 25, 25);
            }

            iD = peptideSummary.getNumDecoyHitsAboveIdentity(1 / sigThreshold, fdrType);

            if (progress != null)
            {
                progress.UpdateProgress(1, 50, 50);
            }

            hF = peptideSummary.getNumHitsAboveHomology(1 / sigThreshold, fdrType);

            if (progress != null)
            {
                progress.UpdateProgress(1, 75, 75);
            }

            hD = peptideSummary.getNumDecoyHitsAboveHomology(1 / sigThreshold, fdrType);

            if (progress != null)
            {
                progress.UpdateProgress(1, 100, 99);
            }
        }

        private static void addEntry(this List<Tuple<string, string>> keysValues, string header)
        {
            // Splits only on the exact " : " separator and keeps the first two parts. "Enzyme :
            // Trypsin" becomes ("Enzyme", "Trypsin"), any third part is dropped, and text without
            // the separator becomes (text, "").
            string[] splittedHeader = header.Split(new[] { " : " }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedHeader.Length > 1)
            {
                keysValues.Add(new Tuple<string, string>(splittedHeader[0], splittedHeader[1]));
            }
            else
            {
                keysValues.Add(new Tuple<string, string>(header, string.Empty));
            }
        }

        /// <summary>
        /// Compare a search parameters with the specified parameters set.
        /// </summary>
        /// <param name="result">Search result</param>
        /// <param name="mParams">Dictionary with case-insensitive keys representing search parameters to be compared. Keys are tokens of the search parameters.</param>
        /// <returns>True if all specified parameters are equal with those in a result, otherwise false.</returns>
        public static bool CompareSearchParameters(this Search result, Dictionary<string, string> mParams)
        {
            // A result file already loaded on the search is used directly; otherwise the result
            // file path is resolved through GetResultFile, which may extract or download it.
            ms_mascotresfile mascotresfile = result.Mascotresfile != null ? result.Mascotresfile : null;
            if (mascotresfile != null)
            {
                return mascotresfile.CompareSearchParams(mParams);
            }
            else
            {
                string dat = result.GetResultFile();
                if (!dat.IsNullOrWhiteSpace())
                {
                    bool equals = false;
                    mascotresfile = new ms_mascotresfile(dat);
                    equals = mascotresfile.CompareSearchParams(mParams);
                    // Keeps the temporary result file object alive until the comparison has
                    // finished.
                    GC.KeepAlive(mascotresfile);
                    return equals;
                }
            }

            // False when no result file path can be found.
            return false;
        }

        /// <summary>
        /// Checks whether search result was error tolerant. Search/results cannot be error tolerant in merged search.
        /// </summary>
        /// <param name="result">Search Result</param>
        /// <returns>Error tolerant info</returns>
        public static bool? IsErrorTolerant(this Search result)
        {
            ms_mascotresfile mascotresfile = result.Mascotresfile != null ? result.Mascotresfile : null;
            if (mascotresfile == null)
            {
                // Extraction is attempted only when no paths are known yet.
                if (result.ExtractedResultFilePaths.Count == 0)
                {
                    result.ExtractResultFiles(false);
                }

                if (result.ExtractedResultFilePaths.Count > 0)
                {
                    // Only the first extracted file is opened, and it is disposed as soon as the
                    // flag has been read.
                    using (mascotresfile = new ms_mascotresfile(result.ExtractedResultFilePaths[0]))
                    {
                        return mascotresfile.isErrorTolerant();
                    }
                }

                // Null signals that no result file could be opened, which is different from false.
                return null;
            }
            else
            {
                return mascotresfile.isErrorTolerant();
            }
        }

        /// <summary>
        /// Get search parameters mapped to a dictionary
        /// </summary>
        /// <param name="result">Search result</param>
        /// <returns>Dictionary with search parameters</returns>
        public static Dictionary<string, string> GetSearchParameters(this Search result)
        {
            // Uses the loaded result file when present; otherwise it opens the path from
            // GetResultFile and returns null when none is found.
            ms_mascotresfile mascotresfile = result.Mascotresfile != null ? result.Mascotresfile : null;
            if (mascotresfile != null)
            {
                return mascotresfile.GetSearchParameters();
            }
            else
            {
                string dat = result.GetResultFile();
                if (!dat.IsNullOrWhiteSpace())
                {
                    mascotresfile = new ms_mascotresfile(dat);
                    return mascotresfile.GetSearchParameters();
                }
            }

            return null;
        }
    }
}

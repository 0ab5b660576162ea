using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using quasanix.denovo;
using quasanix.msparser;
using System.Text.RegularExpressions;
using System.Collections;
using System.Reflection;

using System.Web;
using Microsoft.CSharp.RuntimeBinder;
using Alphaleonis.Win32.Filesystem;
using System.Net;
using quasanix.purifier_api.errors;
using quasanix.msquantlib;
using System.Threading.Tasks;
using System.Threading;
using quasanix.purifier_api;
using quasanix.purifier_api.progress;

using mdroapi;
using quasanix.purifier_api.xic;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.config;
using quasanix.purifier_api.Calibration;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.legacy;
using static quasanix.purifier_api.Rover.Tolerance;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.denovo;

using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Scan = quasanix.purifier_api.Scan;
using ProcessingOptions = mdroapi.ProcessingOptions;
using VectorString = quasanix.msparser.VectorString;
using vectori = quasanix.msparser.vectori;
using PeakList = quasanix.purifier_api.PeakList;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;


namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extension methods of other classes that are used internally by the library
    /// for convenience but which not form part of the public API of the library
    /// </summary>
    public static class PurifierApiExtensionMethods
    {
        /// <summary>
        /// Tries to find a component source for this replicate quantitation component name
        /// </summary>
        /// <param name="quantData">quantitation data</param>
        /// <param name="componentName">component name to search for</param>
        /// <param name="fileIndex">index of file to match for the given component (can be null)</param>
        /// <param name="componentSource">component's source on success, else null</param>
        /// <returns>true if found a component source, false if could not or not replicate</returns>
        public static bool TryGetReplicateComponentSource(this QuantitationData quantData, string componentName, int? fileIndex, out ISource componentSource)
        {
            componentSource = null;

            //we need replicate rel quantitation data
            if (quantData != null && !componentName.IsNullOrWhiteSpace() && quantData.GetQuantitationMethod().IsReplicate())
            {
                //find the components source, which can be different from the length of its
                //identified file indexes (with filter).  We want the most intense component
                //source, by combining all the identification intensities
                ms_quant_component quantComponent = quantData.GetQuantitationMethod().getComponentByName(componentName);
                if (quantComponent != null && quantComponent.haveFileIndex())
                {
                    //now find this match's source
                    int nSrcIndx = fileIndex.HasValue && fileIndex.Value > -1 && fileIndex.Value < quantComponent.getNumberOfFileIndexes() ? quantComponent.getFileIndex(fileIndex.Value).getContent() : quantComponent.getFileIndex();
                    // The component's stored file index is one based, so 0 means no source and a
                    // value past the source count is ignored; index n maps to GetAllSources()[n -
                    // 1].
                    if ((nSrcIndx > 0) && nSrcIndx <= quantData.Search.ProjectManager.GetAllSources().Count)
                    {
                        Debug.Assert(quantData.Search.ProjectManager.GetAllSources()[nSrcIndx - 1].IsLoaded, "We already loaded the dats sources so this should not be null!");
                        componentSource = quantData.Search.ProjectManager.GetAllSources()[nSrcIndx - 1];
                    }
                }
            }

            // Success is judged only by whether a source was assigned, so every rejected path
            // leaves componentSource null and returns false.
            return componentSource != null;
        }

        /// <summary>
        /// Returns the quant ratios available for a given method.
        /// </summary>
        /// <param name="quantData">quantitation data</param>
        /// <returns>ratio definitions according to method</returns>
        public static IEnumerable<ms_quant_ratio> GetRatioDefinitions(this QuantitationData quantData)
        {
            if (quantData != null)
            {
                //internal ratios
                int iNoRatios = quantData.GetQuantitationMethod().getNumberOfReportRatios();
                // This array is sized to the ratio count but nothing is written to it.
                string[] ratChannelDescs = new string[iNoRatios];

                // Ratios are enumerated lazily by zero based number, so the method is re-read on
                // each step and a null quantData yields an empty sequence.
                for (uint iRatInd = 0; iRatInd < iNoRatios; iRatInd++)
                {
                    yield return quantData.GetQuantitationMethod().getReportRatioByNumber((int)iRatInd);
                }
            }
        }

        /// <summary>
        /// MS1 results do not compensate for same sets. This method allows use to find how many
        /// actual proteins (similar proteins in MS1 results are not removed)
        /// </summary>
        /// <param name="quantitationData">quantitation data</param>
        /// <returns>number proteins, and null if our quantitation method is not loaded</returns>
        public static int? GetNumberOfProteinsWithRatios(this QuantitationData quantitationData)
        {
            if (quantitationData != null)
            {
                // MS1 results keep similar proteins as separate hits, so their own hit count is
                // used; other methods use the search summary count.
                if (quantitationData.IsMS1Quantitation)
                {
                    return quantitationData.MS1QuantitationResults.getNumHits();
                }
                else
                {
                    return quantitationData.Search.Summary.getNumberOfHits();
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the quantataion method for an average quantitation and then sets the average reference accordingly
        /// </summary>
        /// <param name="quantData"></param>
        internal static void InitialiseAverageQuant(this QuantitationData quantData)
        {
            if (quantData != null && quantData.Loaded)
            {
                if (quantData.GetQuantitationMethod().IsAverage())
                {
                    //get the reference entry from the master file if it is not already set
                    IPurifierProtein defaultAverageReferenceProtein = quantData.AverageReferenceProtein;
                    if (defaultAverageReferenceProtein != null)
                    {
                        // The library reports the user-selected flag as an integer, where 1 means
                        // selected.
                        bool bUserSelected = quantData.MS1QuantitationResults.getAverageResults().isReferenceUserSelected() == 1;
                        string refAcc = quantData.GetQuantitationMethod().getProtocol().getAverage().getReferenceAccession();

                        //if the reference accession in results does not match the first protein accession
                        if (!refAcc.IsNullOrWhiteSpace() && !refAcc.Equals(quantData.AverageReferenceProtein.Accession))
                        {
                            Debug.Assert(quantData.Search.ProteinsManager.GetReportedProteins("").Count == quantData.MS1QuantitationResults.getNumHits());
                            IPurifierProtein customReferenceProtein = null;
                            // With several databases the accession alone is ambiguous, so the
                            // database is taken from the protocol when named, otherwise the first
                            // database holding the accession wins.
                            if (quantData.Search.DatabaseNames.Count > 1)
                            {
                                if (quantData.GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase().IsNullOrWhiteSpace())
                                {
                                    //find the first DB that matches this entry
                                    for (int dbInd = 1; dbInd <= quantData.Search.DatabaseNames.Count && customReferenceProtein == null; dbInd++)
                                    {
                                        customReferenceProtein = quantData.Search.ProteinsManager.GetProtein(refAcc, dbInd);
                                    }
                                }
                                else
                                {
                                    //use this databse
                                    int dbInd = quantData.Search.DatabaseNames.Contains(quantData.GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase()) ? quantData.Search.DatabaseNames.IndexOf(quantData.GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase()) + 1 : 1;
                                    customReferenceProtein = quantData.Search.ProteinsManager.GetProtein(refAcc, dbInd);
                                }
                            }
                            else
                            {
                                customReferenceProtein = quantData.Search.ProteinsManager.GetProtein(refAcc, 1);
                            }

                            // If the stored accession cannot be resolved, the default reference
                            // and the library's own selected flag are kept.
                            if (customReferenceProtein != null)
                            {
                                //we have previously user selected a new reference protein that was not the most intense protein
                                //so we need to take the users selection
                                defaultAverageReferenceProtein = customReferenceProtein;
                                bUserSelected = true;
                            }
                        }

                        // A reference amount that cannot be parsed defaults to 1.
                        double refAmount = quantData.GetQuantitationMethod().getProtocol().getAverage().getReferenceAmount().ToDouble(1);
                            quantData.SetAverageReferenceProtein(defaultAverageReferenceProtein, true, refAmount, bUserSelected);
                    }
                }
            }
        }

        /// <summary>
        /// If an IM spectra source, then extracts the limits from MS1Quant match
        /// </summary>
        /// <param name="quantMatch">MS1 quant match</param>
        /// <param name="startIMRange">start of ion mobility range</param>
        /// <param name="endIMRange">end of ion mobility range</param>
        /// <returns>true if the ion mobility ranges are populated</returns>
        public static bool TryGetIonMobilityFilteringRange(this MS1QuantMatch quantMatch, out double? startIMRange, out double? endIMRange)
        {
            startIMRange = null;
            endIMRange = null;

            // Without peptides there are no ion mobility values, so both outputs stay null and the
            // method returns false.
            if (quantMatch.HasPeptides)
            {
                // The first loaded source decides whether the format carries ion mobility at all.
                ISource orderedsource = quantMatch.Search.ProjectManager.GetAllSources().Where(s => s.IsLoaded).FirstOrDefault();

                if (orderedsource != null && orderedsource.Format.DoesFormatHaveIonMobility())
                {
                    List<double> ionMobilityVals = null;

                    //DIA Search have removed replicate peptides so we just need one
                    //multi-file/multi-search non-replict all sources will contain identifications
                    if (quantMatch.Search.IsMergedSearch() && !quantMatch.Search.QuantitationMethod.IsReplicate())
                    {
                        int loadedIndex = quantMatch.Search.ProjectManager.GetAllSources().IndexOf(orderedsource) + 1;
                        ionMobilityVals = quantMatch.Peptides.Where(p => p.ProjectIndex == loadedIndex && p.GetPeptideIonMobility(quantMatch.Search.ProjectManager, true).HasValue).Select(p => p.GetPeptideIonMobility(quantMatch.Search.ProjectManager, true).Value).ToList();
                    }
                    else
                    {
                        ionMobilityVals = quantMatch.Peptides.Where(p => p.GetPeptideIonMobility(quantMatch.Search.ProjectManager, true).HasValue).Select(p => p.GetPeptideIonMobility(quantMatch.Search.ProjectManager, true).Value).ToList();
                    }

                    if (ionMobilityVals != null && ionMobilityVals.Count > 0)
                    {
                        int nVals = ionMobilityVals.Count;

                        // Outlier removal is always on here; it needs more than two values and a
                        // spread wider than the grouping tolerance.
                        int rmOutliers = 1;
                        double groupingTol = ((quantMatch.Search.ProjectManager.GetProcessingOptions() as IProcessingOptions3).TimeDomain as ITimeDomainOptions4).PrecursorIonMobilityGroupTol;
                        if (rmOutliers > 0 && ionMobilityVals.Count > 2)
                        {
                            ionMobilityVals.Sort();
                            if (ionMobilityVals.Last() - ionMobilityVals.First() > groupingTol)
                            {
                                uint low, high;
                                vectord vecVals = new vectord(ionMobilityVals);
                                // detectOutliers reports how many sorted values to drop at the low
                                // and high ends; the kept values are the middle slice of the
                                // sorted vector.
                                ms_quant_stats.detectOutliers(vecVals, "auto", out low, out high);
                                if (low > 0 || high > 0)
                                {
                                    ionMobilityVals.Clear();
                                    // For example 10 sorted values with low 1 and high 2 keep
                                    // indexes 1 to 7.
                                    for (int i = (int)low; i < vecVals.Count - (int)high; i++)
                                        ionMobilityVals.Add(vecVals[i]);
                                }
                            }
                        }

                        double minRange = ionMobilityVals.Min();
                        double maxRange = ionMobilityVals.Max();

                        //Always draw the range outside of the deviations by 2 * imGT.
                        //This is needed because the correction is done at data analysis and the current data might be displayed wrongly
                        //The range cannot be larger than 4 * imGT.
                        if (maxRange - minRange < 4 * groupingTol)
                        {
                            double average = ionMobilityVals.Average();
                            double diff = 2 * groupingTol;

                            if (average + diff > maxRange)
                                maxRange = average + diff;
                            if (average - diff < minRange)
                                minRange = average - diff;
                            // The clamps apply only inside the widening branch, so an already wide
                            // range can fall outside 0.01..5.
                            if (maxRange > 5)
                                maxRange = 5;
                            if (minRange < 0.01)
                                minRange = 0.01;
                        }


                        startIMRange = minRange;
                        endIMRange = maxRange;
                    }
                }
            }

            return startIMRange.HasValue && endIMRange.HasValue;
        }

        /// <summary>
        /// Returns the search tolerance for the given quant match in mmu
        /// </summary>
        /// <returns>value inn mmu</returns>
        public static double GetSearchTolMZ(this MS1QuantMatch quantMatch)
        {
            if (quantMatch != null)
            {
                //now convert to mmu
                double nCharge = Math.Abs(quantMatch.QuantMatch.getChargeState());
                // The search tolerance at the light Mr is divided by the absolute charge to give
                // an m/z width; a zero charge would divide by zero.
                return quantMatch.Search.SearchParams.tolValue(quantMatch.LightMrCalc) / nCharge;
            }

            return 0;
        }

        /// <summary>
        /// Returns the ion mobility of a given query
        /// </summary>
        /// <param name="search">search we are extracting the information from</param>
        /// <param name="query">query number we need the ion mobility for</param>
        /// <returns>null or the ion mobility</returns>
        public static double? GetQueryIonMobility(this Search search, int query)
        {
            if (search != null)
            {
                if (search.ResultHasIonMobility == true)
                {
                    using (ms_inputquery inputQuery = new ms_inputquery(search.Mascotresfile, query))
                    {
                        double ionMobility = inputQuery.getIonMobility();
                        // A non-positive ion mobility is treated as absent and returns null.
                        if (ionMobility > 0)
                        {
                            return ionMobility;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the retention time range of a given query
        /// </summary>
        /// <param name="search">search we are extracting the information from</param>
        /// <param name="query">query number we need the retention time for</param>
        /// <returns>range of retention time in seconds</returns>
        public static bool GetQueryRTRange(this Search search, int query, out double startRT, out double endRT)
        {
            startRT = 0;
            endRT = 0;

            if (search != null)
            {
                using (ms_inputquery inputQuery = new ms_inputquery(search.Mascotresfile, query))
                {
                    // DIA files can have multiple retention times
                    vectori filenumbers = new vectori();
                    VectorString retentiontimes = new VectorString();
                    inputQuery.getRetentionTimes(filenumbers, retentiontimes);

                    // Retention times may come as one value per file or as "start-end" ranges; the
                    // overall minimum start and maximum end are kept.
                    if (retentiontimes.Count > 0)
                    {
                        for (int rtIndx = 0; rtIndx < retentiontimes.Count; rtIndx++)
                        {
                            double rt = retentiontimes[rtIndx].ToDouble(0);

                            // A value that does not parse as a single number is taken as a
                            // "start-end" range; a string without '-' gives an end of 0.
                            if (rt == 0)
                            {
                                string[] rtrange = retentiontimes[rtIndx].Split('-');
                                double rtstart = rtrange[0].ToDouble(0);
                                double rtend = rtrange.Length > 1 ? rtrange[1].ToDouble(0) : 0;

                                // Zero is used as "not yet set", so a start of 0 is never kept as
                                // the minimum.
                                if (startRT == 0 || rtstart < startRT && rtstart > 0)
                                    startRT = rtstart;
                                if (endRT == 0 || rtend > endRT)
                                    endRT = rtend;
                            }
                            else
                            {
                                if (startRT == 0 || startRT > rt)
                                    startRT = rt;
                                if (endRT == 0 || rt > endRT)
                                    endRT = rt;
                            }
                        }
                    }
                    else
                    {
                        // With no retention time records the title is searched for an rt= token as
                        // a fallback.
                        string title = inputQuery.getStringTitle(true);
                        if (title.IndexOf("rt=") > -1)
                        {
                            //rt=88.7776  BUT this could have intensity attached such as rt=88.7776|Intensity=2883.72
                            Regex matchRT = new Regex(@"\brt=([\d\.]+)");
                            Match matchResult = matchRT.Match(title);

                            if (matchResult.Success)
                            {
                                //use the first group, since this is still 88.7776 above
                                for (int groupIndex = 1; groupIndex <= matchResult.Groups.Count; groupIndex++)
                                {
                                    double? rt = matchResult.Groups[groupIndex].Value.ToNullableDouble();
                                    if (rt.HasValue)
                                    {
                                        if (startRT == 0 || rt.Value < startRT)
                                            startRT = rt.Value;
                                        if (endRT == 0 || rt.Value > endRT)
                                            endRT = rt.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Success means a non-zero start time was found; a genuine retention time of 0 reports
            // failure.
            return startRT != 0;
        }

        /// <summary>
        /// The protein ranges that a specific database spans.
        /// NOK for a merged result since we might have multiple.
        /// </summary>
        /// <param name="search">the search</param>
        /// <param name="databaseName">name of database</param>
        /// <param name="databaseFamilies">ranges found</param>
        /// <returns>true if found any entries</returns>
        public static bool GetProteinRangesForDatabase(this Search search, string databaseName, out PurifierNumberRanges databaseFamilies)
        {
            if (search != null && search.DatabaseNames.Contains(databaseName))
            {
                // The range set is created spanning all hits and single hit ranges are appended
                // for this database's proteins.
                databaseFamilies = new PurifierNumberRanges(1, search.Summary.getNumberOfHits());
                int? nPrevDBNumber = null;
                foreach (PurifierProteinMascot proteinPrototype in search.AnchorProteins())
                {
                    if (proteinPrototype.Database.Equals(databaseName))
                    {
                        int? hitNumber = proteinPrototype.GetHitNumber();
                        if (hitNumber.HasValue)
                        {
                            // Consecutive proteins of one hit share a hit number, so the same hit
                            // is only appended once.
                            if (!nPrevDBNumber.HasValue || nPrevDBNumber.Value != hitNumber.Value)
                            {
                                nPrevDBNumber = hitNumber.Value;
                                databaseFamilies.AppendRange(hitNumber.Value, hitNumber.Value);
                            }
                        }
                    }
                }
                return nPrevDBNumber.HasValue;
            }
            databaseFamilies = null;
            return false;
        }

        /// <summary>
        /// Returns all the peptide assigned at least once to proteins, since Ms quant matches can include identified
        /// peptides that are not assigned e.g. second pass
        /// </summary>
        /// <param name="search">search whose peptides we want</param>
        /// <returns>peptides assigned to proteins</returns>
        public static IEnumerable<IPurifierPeptide> AssignedPeptides(this Search search)
        {
            if (search != null)
            {
                // A peptide can match several proteins, so duplicates are removed.
                return search.AnchorProteins().SelectMany(p => p.GetProteinPeptideMatches(), (p, pep) => pep).Distinct();
            }

            return new List<IPurifierPeptide>();
        }

        /// <summary>
        /// Returns the corresponding query for the passed in query number.
        /// </summary>
        /// <param name="queryNo">query number</param>
        /// <returns>query</returns>
        public static ms_inputquery GetQuery(this Search search, int queryNo)
        {
            if (search != null && search.Loaded)
            {
                // Query numbers are one based and limited to the result file's query count;
                // anything else returns null.
                if (queryNo >= 1 && queryNo <= search.Mascotresfile.getNumQueries())
                {
                    return new ms_inputquery(search.Mascotresfile, queryNo);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the number ranges of hits in this search
        /// </summary>
        /// <returns></returns>
        public static PurifierNumberRanges GetProteinHitRange(this Search search)
        {
            if (search != null && search.Loaded)
            {
                return new PurifierNumberRanges(1, search.Summary.getNumberOfHits());
            }
            return null;
        }

        /// <summary>
        /// Stores the passed ms_quant_method to this search to persistent storage
        /// </summary>
        /// <param name="search"></param>
        /// <param name="method"></param>
        public static void StoreUpdatedQuantitationMethod(this Search search, ms_quant_method method)
        {
            Debug.Assert(search != null, "lose the currect test on the callers of this method to enable this!");
            if (search != null && method != null)
            {
                //serialise to xml, compress and then encrypt content (will encrypt on DynamicField serialise)
                search.SetDynamicFieldValue<string>(DynamicFieldNames.UPDATEDQUANTMETHOD, method.ToXmlString().CompressString());
                search.QuantitationMethod = method;
            }
        }

        /// <summary>
        /// Save the original quantitation results paths and current quant method to the passed in search so that
        /// further peaklists can added and newly processed and the old peak list charges values can be checked for update
        /// </summary>
        /// <param name="search">search to save details to</param>
        /// <param name="oldMethod">the old quantitation method</param>
        /// <param name="skipLFQTimeAlign">If true, then LFQ time alignment is not used</param>
        public static void StoreExistingQuantDetails(this Search search, ms_quant_method oldMethod, bool skipLFQTimeAlign = false)
        {
            // Only MS1 methods have result and cache files to keep, so other methods store
            // nothing.
            if (search != null && oldMethod != null && oldMethod.IsMS1QuantMethod())
            {
                try
                {
                    string cdbFile;
                    string cacheFile;
                    // The old method and paths are saved only when both result files can be
                    // obtained.
                    if (search.QuantitationResults.GetQuantitationResultFiles(out cdbFile, out cacheFile))
                    {
                        search.SetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTMETHOD, oldMethod.ToXmlString().CompressString());
                        search.SetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTCDB, cdbFile);
                        search.SetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTCACHE, cacheFile);
                        search.SetDynamicFieldValue<bool>(DynamicFieldNames.SKIPLFQTIMEALIGN, skipLFQTimeAlign);
                    }
                }
                catch (Exception e)
                {
                    search.ProjectManager.getLoggingMonitor().LogException(e);
                }
            }
        }

        /// <summary>
        /// Reset the original quantitation results paths and current quant method from the passed in search
        /// </summary>
        /// <param name="search">search to fetch details from</param>
        /// <param name="cdbFile">Gets the path to the existing cdb cache file if the search has a previous quantitation</param>
        /// <param name="cacheFile">Gets the path to the existing cdb cache file if the search has a previous quantitation</param>
        /// <param name="oldQuantMethod">Gets the previously used quantitation method</param>
        /// <param name="skipLFQTimeAlign">Gets whether LFQ time alignment should be skipped</param>
        public static bool GetExistingQuantDetails(this Search search, out string cdbFile, out string cacheFile, out string oldQuantMethod, out bool skipLFQTimeAlign)
        {
            cdbFile = null;
            cacheFile = null;
            oldQuantMethod = null;
            // Skipping time alignment is the default when no details are stored.
            skipLFQTimeAlign = true;

            if (search != null)
            {
                // Each stored value is read and then deleted, so the details can be consumed only
                // once.
                cdbFile = search.GetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTCDB);
                search.DeleteDynamicField(DynamicFieldNames.OLDQUANTCDB);
                cacheFile = search.GetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTCACHE);
                search.DeleteDynamicField(DynamicFieldNames.OLDQUANTCACHE);
                oldQuantMethod = search.GetDynamicFieldValue<string>(DynamicFieldNames.OLDQUANTMETHOD).DecompressString();
                search.DeleteDynamicField(DynamicFieldNames.OLDQUANTMETHOD);
                skipLFQTimeAlign = search.GetDynamicFieldValue<bool>(DynamicFieldNames.SKIPLFQTIMEALIGN);
                search.DeleteDynamicField(DynamicFieldNames.SKIPLFQTIMEALIGN);
            }

            // All three of cdb path, cache path and old method must be present for the details to
            // count.
            return !cdbFile.IsNullOrWhiteSpace() && !cacheFile.IsNullOrWhiteSpace() && !oldQuantMethod.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Tries to load the Quantitation method that was updated for this search.  The method is stored against the project
        /// and not this search, that is this search just contains a bookmark to he Quant method stored at the project
        /// this is done to reduce the burden of updating Quant method against each search, we seem to do this a lot on
        /// congealment, when we add "missed" match and massauth update the Quant methods stored at the slave searches.  Seems
        /// wasteful when there is only one physical Quant method etc.
        /// </summary>
        /// <param name="search">search we wish to load external Quantitation method for</param>
        /// <param name="method">successfully just back method, else null</param>
        /// <returns>true if successful, else false</returns>
        public static bool TryGetStoredUpdatedQuantitationMethod(this Search search, out ms_quant_method method)
        {
            method = null;
            if (search != null && search.IsDynamicFieldPresent(DynamicFieldNames.UPDATEDQUANTMETHOD))
            {
                using (ms_quant_configfile tempConfigFile = new ms_quant_configfile())
                {
                    //get the Quant method as XML and decompress
                    tempConfigFile.setSchemaDirectory(search.ProjectManager.XmlSchemaPath);
                    // The schema directory must be set before reading the buffer so the XML can be
                    // validated.
                    tempConfigFile.read_buffer(search.GetDynamicFieldValue<string>(DynamicFieldNames.UPDATEDQUANTMETHOD).DecompressString());
                    if (tempConfigFile != null && tempConfigFile.isValid())
                    {
                        method = new ms_quant_method();
                        // Only the first method in the stored file is used.
                        method.copyFrom(tempConfigFile.getMethodByNumber(0));
                    }
                    else
                    {
                        search.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GetErrorString(tempConfigFile.getLastErrorString(), tempConfigFile.getLastError()));
                    }
                }
            }
            return method != null;
        }

        #region QUANTMETHOD INITIALISATION

        /// <summary>
        /// Loads the quantitation methods stored some where in a Mascot search.  Use to reset the quant method after
        /// we have e.g saved it out with peaklists and this object is used again successively e.g. project manager
        /// </summary>
        /// <param name="configfile">the config file populated with the quantitation method</param>
        /// <returns>true if successful</returns>
        public static bool TryGetStoredMS1QuantitationSettings(this Search search, out ms_quant_configfile configfile)
        {
            configfile = null;

            //we have a quant method, using XML so see whether this is a MS1 quant method
            //with an MS1 quant method we also need to load the XML from it
            //1) check for STP format stored
            //2) MS1 quants must also have the OLD_QUANT_CDB and OLD_QUANT_METHOD set
            //3) Submitted as a process searches request option - set real quant method
            //this code relies on the fact that the STP decompress only runs AFTER the distiller search completes!

            //new searches ALWAYS just have MASTER search quant setting in m_quantSettings, which contains the definitions
            if (search == null || !search.IsNewSearch)
            {
                if (search != null && search.DataSearch != null && !search.DataSearch.getQuantMethodXml().IsNullOrWhiteSpace())
                {
                    //must ensure that the string does not start with <method/> but does contain <method>
                    //this is due to a bug in an early version of MDRO that created empty method files (prior to maintainence 1.7.8 b7760)
                    if (!search.DataSearch.getQuantMethodXml().ToLower().Contains("<method/>") || search.DataSearch.getQuantMethodXml().ToLower().Contains("<method>"))
                    {
                        configfile = new ms_quant_configfile();
                        configfile.setSchemaFileName(search.ProjectManager.QuantitationSchemaFile);
                        configfile.read_buffer(search.DataSearch.getQuantMethodXml().RoverURLUnescape());

                        // If the unescaped XML fails to validate, the raw XML is read again after
                        // clearing errors.
                        if (!configfile.isValid())
                        {
                            //backwards compatible!  Some versions erroneously stored the method xml without URL escaping
                            configfile.clearAllErrors();
                            configfile.read_buffer(search.DataSearch.getQuantMethodXml());
                        }
                    }
                }
            }
            // The result is valid only with at least one method in the file.
            return configfile != null && configfile.isValid() && configfile.getNumberOfMethods() > 0;
        }

        #endregion //QUANT METHOD INITIALISATION

        /// <summary>
        /// Get the charge states as an ordered list of booleans. The boolean indicates if the
        /// charge state is set. Always returns 10 boolean in increasing charge order.
        /// </summary>
        /// <param name="digest">the digest</param>
        /// <returns>Ordered list of charges, empty list if digest is null</returns>
        public static List<bool> GetCharge(this DigestT digest)
        {
            List<bool> chargeStates = new List<bool>();

            if (digest != null)
            {
                string charges = digest.Charge;
                // Each character of the charge string maps to one flag; only '1' counts as set.
                for (int count = 0; count < charges.Length; count++)
                {
                    chargeStates.Add(charges[count] == '1');
                }
            }

            return chargeStates;
        }

        /// <summary>
        /// Get the charge states as an ordered list of booleans. The boolean indicates if the
        /// charge state is set. Always returns 10 boolean in increasing charge order.
        /// </summary>
        /// <param name="digest">the digest</param>
        /// <returns>Ordered list of charges, empty list if digest is null</returns>
        public static List<bool> GetCharge(this DigestPreferences digest)
        {
            List<bool> chargeStates = new List<bool>();

            if (digest != null)
            {
                string charges = digest.Charges;
                for (int count = 0; count < charges.Length; count++)
                {
                    chargeStates.Add(charges[count] == '1');
                }
            }

            return chargeStates;
        }


        /// <summary>
        /// Loads the processing options from a project file
        /// </summary>
        /// <param name="project">Project from which to load preferences</param>
        /// <returns>IProcessingOptions or null if failure</returns>
        /// <remarks> we have reworked this creator instead of using the mdro's because this way we
        /// don't need any other mdro/rover producs installed! </remarks>
        public static IProcessingOptions GetProjectProcessingOptions(this IProjectFileDefinition project)
        {
            #region MDRO PROJECT OPEN
            if (project.IsRovProjectFile)
            {
                MDROProject mdroProject = null;
                string projectPathName = project.Path;
                // A missing project file returns null instead of throwing.
                if (File.Exists(projectPathName))
                {
                    MDROProjectManager mgr = new MDROProjectManager();

                    //Open the specified mdro project file
                    try
                    {
                        // The project is opened read only since options are only read here.
                        mdroProject = mgr.Open(projectPathName, (int)MDROProjectFlags.MDROPROJECT_FLAG_OPEN_READ_ONLY, System.Type.Missing);

                        if (mdroProject.IsOpen)
                        {
                            ProcessingOptions procsoptions = new ProcessingOptions();

                            //Read the ms/ms processing options from the opened mdro project file
                            if (mdroProject.LoadProcessingOptions(out procsoptions))
                            {
                                return procsoptions;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            throw ErrorCodes_e.ERR_MDRO_OPENING_PROJECT_FILE.GenerateException(projectPathName);
                        }
                    }
                    finally
                    {
                        //Close the mdro project
                        if (mdroProject != null) mdroProject.Close();
                    }
                }
            }

            //Is not a readable project file
            return null;
            #endregion
        }

        /// <summary>
        /// Open in R/W mode since we need to save e.g. add peaklists etc.
        /// </summary>
        /// <param name="project">the project file definition</param>
        /// <param name="mdroProject">the project object</param>
        /// <param name="flags">see mdroapi::MDROProjectFlags-- default is read only</param>
        /// <returns></returns>
        internal static bool OpenMDROProject(this IProjectFileDefinition project, out MDROProject mdroProject, int flags = (int)MDROProjectFlags.MDROPROJECT_FLAG_OPEN_READ_ONLY)
        {
            mdroProject = null;

            //if we have a project file (not from pipeline application)
            if (project.IsRovProjectFile)
            {
                MDROProjectManager mdroProjectManager = MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();

                // The project is returned open; the caller is responsible for closing it.
                mdroProject = mdroProjectManager.Open(project.Path, flags, Type.Missing);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Make an independent copy of this parameters interface
        /// </summary>
        /// <param name="parameters">parameters to copy</param>
        /// <returns>new parameters</returns>
        public static IAdditionalDataSourceParameters CopyParameters(this IAdditionalDataSourceParameters parameters)
        {
            return new AdditionalDataSourceParametersImpl
            {
                IsMSMS = parameters.IsMSMS(),
                IsPositive = parameters.IsPositive(),
                IsProfile = parameters.IsProfile(),
                PrecursorCharge = parameters.GetPrecursorCharge(),
                PrecursorMZ = parameters.GetPrecursorMoverZ()
            };
        }

        /// <summary>
        /// A temporary file special instance (not optomised for speed) for this project manager.  Dispose when done.
        /// The director name will be deleted once the project is closed.
        /// </summary>
        /// <param name="manager">owner of this temporary file</param>
        /// <returns>File object that will deleted once it is disposed</returns>
        public static TemporaryFile CreateTempFile(this IProjectManager manager, string filename = "")
        {
            TemporaryFile tempFile = new TemporaryFile(manager, ".tmp");
            if (!filename.IsNullOrWhiteSpace())
            {
                // Renaming is skipped for an empty name so the generated temporary name is kept.
                tempFile.Rename(filename);
            }
            return tempFile;
        }

        /// <summary>
        /// Returns the first loaded source found in this manager
        /// </summary>
        /// <returns></returns>
        public static ISource GetLoadedSource(this IProjectManager manager)
        {
            if (manager != null)
            {
                List<ISource> sources = manager.GetAllSources();
                if (sources != null && sources.Count > 0)
                {
                    foreach (ISource source in sources)
                    {
                        if (source.IsLoaded)
                        {
                            return source;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the currently active project
        /// </summary>
        /// <param name="manager">the manager whose active project must be returned</param>
        /// <returns>First project for single search, currently loaded project for multifile.  If no loaded project returns null</returns>
        public static IProject GetActiveProject(this IProjectManager manager)
        {
            //we need return the project with the loaded source
            if (manager != null)
            {
                if (manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2)
                {
                    ISource loadedSource = manager.GetLoadedSource();
                    foreach (IProject project in manager.Projects)
                    {
                        // In a multifile manager each project owns one source, so the project is
                        // matched by its first source.
                        if (project.Sources.First() == loadedSource)
                        {
                            return project;
                        }
                    }
                }
                else
                {
                    // Non multifile managers always report their first project as active.
                    return manager.Projects.First();
                }
            }

            return null;
        }

        /// <summary>
        /// The index of the active project
        /// </summary>
        /// <param name="manager">the manager whose active project must be returns</param>
        /// <returns>1 for non-multifile, index for multifile of null if not found</returns>
        public static int? GetActiveProjectIndex(this IProjectManager manager)
        {
            //we need return the project with the loaded source
            if (manager != null)
            {
                if (manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2)
                {
                    ISource loadedSource = manager.GetLoadedSource();
                    for (int projectIndex = 1; projectIndex <= manager.GetNumberOfProjects(); projectIndex++)
                    {
                        if (manager.GetProject(projectIndex).Sources.First() == loadedSource)
                        {
                            return projectIndex;
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates an aggregating progress wrapper which can be shared amongst the Open project operation.  Only those
        /// tasks with a CreateChildProgressWrapper are presented to the end user, see the add child progress statements.
        /// Those that do not have an equivalent on the MDRO side are merged into another progress wrapper for presentation.
        /// </summary>
        /// <param name="manager">the project manager to use for this Save operation - needed for the child node count</param>
        /// <param name="showCancel">Determines whether the owner of this object must display cancel</param>
        /// <param name="showTotalProgress">Determines whether the owner of this object must display total progress of children</param>
        /// <returns>wrapper to share amongst all child progresses operations</returns>
        public static PurifierAggregatingProgressWrapper CreateSaveProgressWrapper(this IProjectManager manager, bool showCancel, bool showTotalProgress)
        {
            PurifierAggregatingProgressWrapper wrapper = new PurifierAggregatingProgressWrapper(1, "SavingProjectManager", showCancel, showTotalProgress);

            #region STARTUP TASK PERCENTAGES
            if (manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2)
            {
                int nNoProjects = manager.GetNumberOfProjects();
                // Each sub project gets an equal share of 85 percent; for example 5 projects give
                // 0.17, so peak list saving weighs 9.35.
                double nPct = (double)85 / (double)nNoProjects / (double)100;
                // The remaining 15 percent is split as 10 before the projects and 5 for the master
                // configuration.
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVEIDMPROJECT, 10);

                for (int projectIndex = 0; projectIndex < nNoProjects; projectIndex++)
                {
                    wrapper.AddChildProgressInformation(TaskNames.TASK_SAVEPROJECT, 0);
                    wrapper.AddChildProgressInformation(TaskNames.TASK_SAVEPEAKLISTS, 55 * nPct);
                    wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_SEARCH_RESULT, 25 * nPct);
                    wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_DENOVO, 20 * nPct);
                    wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_PROJECTCONFIG, 0);
                }

                wrapper.AddChildProgressInformation("SaveMasterProjectConfiguration", 5);
            }
            else
            {
                // A single project splits the whole 100 percent as 55, 25 and 20, with the other
                // steps weighted zero.
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVEPROJECT, 0);
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVEPEAKLISTS, 55);
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_SEARCH_RESULT, 25);
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_DENOVO, 20);
                wrapper.AddChildProgressInformation(TaskNames.TASK_SAVE_PROJECTCONFIG, 0);
            }

            #endregion //STARTUP TASK PERCENTAGES

            return wrapper;
        }

        /// <summary>
        /// Creates a static instance of a distiller object from the first project in this manager.
        /// </summary>
        /// <returns>distiller object or null if error</returns>
        public static Distiller CreateDistillerInstance(this IProjectManager pm)
        {
            Distiller distiller = MdroEnvironment.GetMdroEnvironment().CreateDistiller();
            if (pm != null && pm.Projects.Count > 0)
            {
                // Processing options are read from stream 1 of the first project.
                IMDROProjectIOStream processingoptions = ((IMDROProject)pm.Projects[0].MdroProject).OpenStream(1, mdroProjectStm_e.mdroProjectStmProcOpts, Type.Missing);

                ProcessingOptions procs = new ProcessingOptions();
                ((IProcessingOptions3)procs).LoadFromStream(processingoptions, Type.Missing);
                // An ion mobility grouping tolerance of 0.026 is applied when the loaded options
                // do not already ensure one.
                procs.EnsureIonMobilityGroupingTol(0.026);

                processingoptions.Close();

                distiller.ProcessingOptions = procs;
            }
            return distiller;
        }

        /// <summary>
        /// Does the manager contain a merged result search object
        /// </summary>
        /// <param name="pm">the manager</param>
        /// <returns>true if contains a merged result</returns>
        public static bool HasMergedSearchResults(this IProjectManager pm)
        {
            // Searches only marked for deletion do not count as merged results.
            return pm.IsIndependentMultifile && pm.HasSearches && pm.Searches != null && pm.Searches.Where(s => !s.IsDelete).Count() > 0;
        }

        /// <summary>
        /// Returns the search that owns the passed in result object
        /// </summary>
        /// <param name="pm">project manager</param>
        /// <param name="search">search result object</param>
        /// <returns>search object or null if not found</returns>
        public static Search GetMergedSearchResult(this IProjectManager pm, PurifierMasterSearch search)
        {
            //copy of a ReadOnlyCollection array might be expensive - so get raw container
            ReadOnlyCollection<Search> searches = pm.Searches;
            if (searches != null && searches.Count > 0)
            {
                return searches.Where(s => s.MasterSearch == search).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns the loaded part of this search
        /// </summary>
        /// <param name="search">search</param>
        /// <returns>subsearch if this is a single file view, otherwise null</returns>
        public static ms_distiller_data_search GetSubSearchDetails(this IProjectManager pm, PurifierSubsearch search)
        {
            if (pm.IsIndependentMultifile)
            {
                //this needs walking as we do not know which project this subsearch belongs to
                foreach (IProject project in pm.Projects)
                {
                    if (project.HasSubSearches)
                    {
                        ms_distiller_data_search subsearch = project.ProjectSettings.GetSearch(search.getTaskId());
                        // A found subsearch is accepted only if its task id is non-empty and
                        // equals the requested one.
                        if (!subsearch.getTaskId().IsNullOrWhiteSpace() && subsearch.getTaskId() == search.getTaskId())
                        {
                            return subsearch;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the one based index of the project in this manager
        /// </summary>
        /// <param name="pm">manager</param>
        /// <param name="project">project to check</param>
        /// <returns>1 based index or 0 if not found</returns>
        public static int GetProjectIndex(this IProjectManager pm, IProject project)
        {
            if (pm != null && pm.Projects.Contains(project))
            {
                // The index is one based to match GetProject numbering.
                return pm.Projects.IndexOf(project) + 1;
            }
            return 0;
        }

        /// <summary>
        /// True if this project saved correctly and the new project was added
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        internal static bool ExtendIndependentMultifileProject(this IProjectManager pm, IProjectFileDefinition file)
        {
            if (!pm.IsIndependentMultifile)
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, pm.Title + " is not an independent multifile project");
                return false;
            }
            else if (pm is ProjectManager)
            {
                return (pm as ProjectManager).AddNewProject(file, true);
            }
            else
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, "Unrecognised ProjectManager implementation");
                return false;
            }
        }

        /// <summary>
        /// Shorten this project to remove this project
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static bool RemoveProjectFromIndependentMultifile(this IProjectManager pm, IProject project)
        {
            if (!pm.IsIndependentMultifile)
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, pm.Title + " is not an independent multifile project");
                return false;
            }
            else if (pm is ProjectManager)
            {
                return (pm as ProjectManager).RemoveProject(project);
            }
            else
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, "Unrecognised ProjectManager implementation");
                return false;
            }
        }

        /// <summary>
        /// Restore this project removed by remove project (it is be required if the remove operation fails)
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static bool RestoreProjectToIndependentMultifile(this IProjectManager pm, Project project)
        {
            if (!pm.IsIndependentMultifile)
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, pm.Title + " is not an independent multifile project");
                return false;
            }
            else if (pm is ProjectManager)
            {
                return (pm as ProjectManager).InsertProject(project);
            }
            else
            {
                pm.addError(ErrorCodes_e.ERR_FATAL, "Unrecognised ProjectManager implementation");
                return false;
            }
        }

        /// <summary>
        /// Just delete (mark for deletion)
        /// </summary>
        /// <param name="pm"></param>
        public static void DeleteProjectManagerSearches(this IProjectManager pm)
        {
            if (pm.IsIndependentMultifile)
            {
                //delete all of the search objects and search membership
                bool bRaiseSearchChanged = false;
                bool bRaiseQuantitationChange = false;
                foreach (Search search in pm.Searches)
                {
                    if (search.QuantitationResults != null)
                    {
                        // Only MS1 quantitation results are flagged for deletion; every
                        // quantitation result is unloaded.
                        if (search.QuantitationResults.IsMS1Quantitation)
                        {
                            search.QuantitationResults.IsDelete = true;
                            bRaiseQuantitationChange = true;
                        }

                        search.QuantitationResults.Unload(true);
                    }

                    search.IsDelete = true;
                    search.Unload(false);

                    bRaiseSearchChanged = true;
                }

                //delete all merged search records memberships hierarchy
                if (pm.Multiproject.DistillerMasterProject.getNumSearches() > 0)
                {
                    (pm.Multiproject.DistillerMasterProject as PurifierMasterProject).DeleteSearches();
                }

                // Property change events are raised once each after all searches are flagged, not
                // per search.
                if (bRaiseSearchChanged | bRaiseQuantitationChange)
                {
                    if (bRaiseSearchChanged)
                    {
                        pm.RequestRaisePropertyChanged("Searches");
                    }
                    if (bRaiseQuantitationChange)
                    {
                        pm.RequestRaisePropertyChanged("Quantitation");
                    }
                }
            }
            else
            {
                //delete all search objects and search membership
                //the above will delete all searches and all quantitation objects on all projects, which is OK because there is only one quantitation method general so if one search has
                //quantitation all must have been calcualted (except for merged not yet supported)
                pm.DeleteSearches(true);
            }
        }

        /// <summary>
        /// Request a raise property change on this object
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="propertyName"></param>
        internal static void RequestRaisePropertyChanged(this IProjectManager pm, string propertyName)
        {
            // Only the concrete ProjectManager can raise events; any other non-null implementation
            // throws.
            if (pm != null && pm is ProjectManager)
            {
                (pm as ProjectManager).RaisePropertyChanged(propertyName);
            }
            else if (pm != null)
            {
                throw ErrorCodes_e.ERR_FATAL.GenerateException("Unknown IProjectManager implementation");
            }
        }

        /// <summary>
        /// Checks the MDRO projects of this search and see whether the passed in file options match.  If so returns a match.
        /// This method uses the synchronous PURGE and STOP task calls and thus cannot be run from a GUI nor directly within
        /// the appliccation, it must always be encapsulated within a task for separate execution or Thread!
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="options"></param>
        /// <param name="matchingSearch"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static bool TryFindMatchingSearchResult(this IProjectManager pm, Dictionary<string, string> options, out Search matchingSearch, PurifierProgressWrapper progress = null)
        {
            matchingSearch = null;

            if (pm == null || !pm.HasSearches)
            {
                return false;
            }

            // Each search advances progress by an equal integer share; with 3 searches that is 33,
            // so the total reaches 99.
            short nPerProject = (short)(100 / pm.Searches.Count);
            short nProgress = 0;

            //Find search with matching parameters
            foreach (Search search in pm.Searches)
            {
                if (progress != null && nProgress == 0)
                {
                    progress.UpdateProgress(1, nProgress, progress.GetPercentageCompleted(), false, PurifierRes.IDS_COMPARING_SEARCHES, ProgressStatus.Running);
                }

                if (progress != null && progress.IsCancelRequested())
                {
                    return false;
                }

                if (!search.IsDelete && search.CompareSearchParameters(options))
                {
                    //Pick latest submitted search
                    if (matchingSearch != null)
                    {
                        try
                        {
                            // Between matching searches, one with an earlier first submit time
                            // replaces the current choice; if either time fails to parse the later
                            // search in the list is taken.
                            DateTime firstSubmitted = DateTime.Parse(matchingSearch.Statuses.First().getSubmitTime());
                            DateTime comparingSearchSubmitted = DateTime.Parse(search.Statuses.First().getSubmitTime());
                            if (DateTime.Compare(firstSubmitted, comparingSearchSubmitted) > 0)
                            {
                                matchingSearch = search;
                            }
                        }
                        catch
                        {
                            matchingSearch = search;
                        }
                    }
                    else
                    {
                        matchingSearch = search;
                    }
                }

                if (progress != null)
                {
                    nProgress += nPerProject;
                    progress.UpdateProgress(1, nProgress, progress.GetPercentageCompleted(), false, PurifierRes.IDS_COMPARING_SEARCHES, ProgressStatus.Running);
                }
            }

            return matchingSearch != null;
        }

        /// <summary>
        /// Returns the master project for this multifile manager
        /// </summary>
        /// <param name="pm"></param>
        /// <returns></returns>
        public static PurifierMasterProject GetMasterProject(this IProjectManager pm)
        {
            if (pm.IsIndependentMultifile && pm.Multiproject != null && pm.Multiproject.DistillerMasterProject != null && pm.Multiproject.DistillerMasterProject is PurifierMasterProject)
            {
                return pm.Multiproject.DistillerMasterProject as PurifierMasterProject;
            }
            return null;
        }

        /// <summary>
        /// Returns the related search matching the passed details
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="details">the details that we want to find a Search for</param>
        /// <returns>the matching search or null if not found</returns>
        public static Search GetNewSearchResult(this IProjectManager pm, NewSearchDetails details)
        {
            //copy of a ReadOnlyCollection array might be expensive - so get raw container
            ReadOnlyCollection<Search> searches = pm.Searches;
            if (searches != null && searches.Count > 0)
            {
                // Details are compared by reference, so only the same NewSearchDetails instance
                // matches.
                return searches.Where(s => s.IsNewSearch).Where(new Func<Search, bool>(s => s.NewSearchDetails == details)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns the processing options field based upon
        /// what is present
        /// </summary>
        /// <param name="manager">the manager - must not be null</param>
        /// <returns>non null options</returns>
        public static IProcessingOptions GetProcessingOptions(this IProjectManager manager)
        {
            // The distiller's options take priority; otherwise the current multifile project's or
            // the first project's options are used.
            if (manager.Distiller != null && manager.Distiller.ProcessingOptions != null)
            {
                return manager.Distiller.ProcessingOptions;
            }
            else if (manager.IsIndependentMultifile)
            {
                return manager.Projects[manager.Multiproject.CurrentProjectIndex].ProjectProcessingOptions;
            }
            return manager.Projects[0].ProjectProcessingOptions;
        }

        /// <summary>
        /// Sets the processing options field based upon
        /// what is present
        /// </summary>
        /// <param name="manager">the manager - must not be null</param>
        /// <param name="options">the processing options - can be null</param>
        public static void SetProcessingOptions(this IProjectManager manager, IProcessingOptions options)
        {
            if (manager.Distiller != null)
            {
                manager.Distiller.ProcessingOptions = options;
            }
            // Every project receives the options; a value that is not the concrete
            // ProcessingOptions type sets null.
            foreach (IProject project in manager.Projects)
            {
                project.ProjectProcessingOptions = options as ProcessingOptions;
            }
        }

        /// <summary>
        /// Returns the vendor options that should be persisted.
        /// </summary>
        /// <param name="options">processing options to lookup</param>
        /// <returns>k,v pairs of mdroPeakVendorOption_e and the values of these options</returns>
        public static Dictionary<int, string> GetActiveVendorOptions(this IProcessingOptions options)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();

            try
            {
                if (options.PeakSelection != null && options.PeakSelection is IPeakSelectionOptions3)
                {
                    IPeakSelectionOptions3 currentoptions = (options as IProcessingOptions3).PeakSelectionMSMS as IPeakSelectionOptions3;
                    // Vendor options only exist for peak fit methods other than none and single.
                    if (currentoptions.PeakFitMethod != mdroPeakFitMethod_e.mdroPeakFitMethodNone &&
                        currentoptions.PeakFitMethod != mdroPeakFitMethod_e.mdroPeakFitMethodSingle)
                    {
                        uint optioncount = currentoptions.GetVendorOptionCount(currentoptions.PeakFitMethod);
                        for (uint count = 0; count < optioncount; count++)
                        {
                            mdroPeakVendorOption_e peakoption;
                            string value;

                            currentoptions.GetVendorOption(currentoptions.PeakFitMethod, count, out peakoption, out value);
                            // A repeated option id keeps the last value read.
                            result[(int)peakoption] = value;
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Checks whether the project manager has a lock spray
        /// misconfiguration with the processing options
        /// </summary>
        /// <param name="manager">project manager</param>
        /// <param name="options">processng options to check</param>
        /// <param name="warning">any warning found</param>
        /// <returns>true if a warning was returned</returns>
        public static bool AnyLocksprayWarning(this IProjectManager manager, IProcessingOptions options, out string warning)
        {
            warning = string.Empty;
            if (options.PeakSelection != null && options.PeakSelection is IPeakSelectionOptions3)
            {
                IPeakSelectionOptions3 currentoptions = (options as IProcessingOptions3).PeakSelectionMSMS as IPeakSelectionOptions3;
                if (currentoptions.PeakFitMethod == mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE)
                {
                    LockSpraySettings lockspraysetting = new LockSpraySettings();
                    lockspraysetting.Load();
                    uint optioncount = currentoptions.GetVendorOptionCount(currentoptions.PeakFitMethod);
                    for (uint count = 0; count < optioncount; count++)
                    {
                        mdroPeakVendorOption_e peakoption;
                        string value;

                        currentoptions.GetVendorOption(currentoptions.PeakFitMethod, count, out peakoption, out value);
                        // Only the lock mass option for MassLynx MSE is compared with the
                        // calibration settings.
                        if (peakoption == mdroPeakVendorOption_e.mdroPeakVendorOptionLockmassZ2)
                        {
                            if (!value.IsNullOrWhiteSpace())
                            {
                                                                     if (lockspraysetting.Disable)
                                    {
                                        warning = ErrorCodes_e.WRN_LOCKSPRAY_MISMATCH.GetErrorString(string.Format(PurifierRes.TXT_MISMATCH_CALIBRATION_ENABLE, "processing options", "calibration settings"));
                                    }
                                    else
                                    {
                                        double val;
                                        val = value.ToDouble(0);
                                        // The processing option value is compared against the
                                        // first stored lock spray mass.
                                        if (lockspraysetting.Masses.First() != val)
                                        {
                                            warning = ErrorCodes_e.WRN_LOCKSPRAY_MISMATCH.GetErrorString(string.Format(PurifierRes.TXT_CALIBRATION_MASS_INCORRECT, val));
                                        }
                                    }                                

                            }
                            else
                            {
                                if (!lockspraysetting.Disable)
                                {
                                    warning = ErrorCodes_e.WRN_LOCKSPRAY_MISMATCH.GetErrorString(string.Format(PurifierRes.TXT_MISMATCH_CALIBRATION_ENABLE, "calibration settings", "processing options"));
                                }
                            }
                        }
                    }
                }
            }

            if (!warning.IsNullOrWhiteSpace())
            {
                PurifierApiEnvironment.LoggingMonitor.LogMessage(warning, ms_loggingmonitor.Source_e.MONSOURCE_ERR_USER);
            }

            return !warning.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Returns all the sources in the specified manager
        /// </summary>
        /// <param name="manager">Manager</param>
        /// <returns>List of sources</returns>
        public static List<ISource> GetAllSources(this IProjectManager manager)
        {
            List<ISource> sources = new List<ISource>();

            if (manager != null && manager.Projects != null)
            {
                foreach (IProject project in manager.Projects)
                {
                    if (project.Sources != null)
                    {
                        sources.AddRange(project.Sources);
                    }
                }
            }

            return sources;
        }

        /// <summary>
        /// Finds an existing, not deleted search that covers exactly the given task ids
        /// </summary>
        /// <param name="manager">project manager</param>
        /// <param name="result">the matching search</param>
        /// <param name="taskid">task ids to match</param>
        /// <returns>True if a search was found</returns>
        public static bool TryFindExistingSearch(this IProjectManager manager, out Search result, params string[] taskid)
        {
            result = null;
            int nTasks = taskid.Length;

            if (nTasks == 0)
            {
                return false;
            }

            // Several task ids can only match in an independent multifile manager.
            if (nTasks > 1 && !manager.IsIndependentMultifile)
            {
                return false;
            }

            // Searches are scanned from newest to oldest so the latest matching search wins.
            for (int i = manager.Searches.Count - 1; i >= 0; i--)
            {
                Search search = manager.Searches[i];
                if (!search.IsDelete)
                {
                    // The task count must match exactly so a search covering extra tasks is not
                    // returned.
                    if (search.GetNumberOfSearches() == nTasks)// ensure this search has 1 or more submitted tasks
                    {
                        if (manager.IsIndependentMultifile)
                        {
                            bool bPresent = true;
                            foreach (string t in taskid)
                            {
                                // Every requested task id must be part of the master search.
                                bPresent = search.GetMasterSearch().IncludesTaskid(t);
                                if (!bPresent)
                                {
                                    break;
                                }
                            }

                            if (bPresent)
                            {
                                result = search;
                                return true;
                            }
                        }
                        else
                        {
                            //again, we know caller is calling the underlying tasks so we can pass in the MASTER task
                            if (search.TaskId == taskid[0])
                            {
                                result = search;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the 1 based corresponding data source
        /// </summary>
        /// <param name="manager">project manager</param>
        /// <param name="dataSourceId">data source id</param>
        /// <returns>corresponding data source</returns>
        public static ISource GetDataSource(this IProjectManager manager, int dataSourceId)
        {
            if (manager != null)
            {
                //for an diap project each data source is presented in a different project so DataSourceID must be stored against projects not sources
                if (manager.IsIndependentMultifile)
                {
                    // In a multifile manager the data source id is a one based project index.
                    if (dataSourceId >= 1 && dataSourceId <= manager.GetNumberOfProjects())
                    {
                        return manager.GetProject(dataSourceId).Sources.First();
                    }
                    return null;
                }
                //could be IDA or DIA single file with multiple read only sources e.g. LCT, we need a linear search
                foreach (IProject project in manager.Projects)
                {
                    foreach (ISource source in project.Sources)
                    {
                        if (source.MdroDataSourceId == dataSourceId)
                        {
                            return source;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Saves any created result or cache files as new temp files if either are GDBM databases.  We do not need to call this if the formats are Purifier, and do not need to call if they are GDBM and
        /// we have saved as a stream (which is mandatory), but may need to extract them as files if we want to use them as standalone GDBM files. 
        /// </summary>
        /// <param name="manager">the project manager</param>
        /// <param name="taskId">task id of the search</param>
        /// <param name="resultFile">the result file.  We would need this file if we wanted to copy it as a GDBM File</param>
        /// <param name="cacheFile">the cache file We would need this file if we wanted to copy it as a GDBM File</param>
        /// <returns>true is successfully extracted files</returns>
        public static bool TryExtractQuantitationFiles(this IProjectManager manager, string taskId, out string resultFile, out string cacheFile)
        {
            resultFile = null;
            cacheFile = null;

            try
            {
                if (manager.HasSearches)
                {
                    Search search = manager.GetSearch(taskId);
                    if (search != null)
                    {
                        if (search.QuantitationMethod.IsMS1QuantMethod())
                        {
                            if (search.QuantitationResults != null)
                            {
                                return search.QuantitationResults.GetQuantitationResultFiles(out resultFile, out cacheFile);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            string cdbFile = manager.GetTempFileName();
                            // Non-MS1 results live in the rover stream at segment 50000 plus the
                            // search id.
                            if (search.MDROProject.ExtractStreamToFile(cdbFile, mdroProjectStm_e.mdroProjectStmRover, 50000 + search.SearchId))
                            {
                                cacheFile = cdbFile;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e);
                // Any failure is logged, recorded on the manager and reported as false.
                PurifierApiInternalException ee = e.ToPurifierException();
                manager.addError(ee.ErrorCode, ee.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the path for the project of the Project manager.  Generally this is the only project with valid path, multifiles return the uber project
        /// </summary>
        /// <param name="manager">manager</param>
        /// <returns>path</returns>
        public static string GetProjectPath(this IProjectManager manager)
        {
            if (manager != null)
            {
                if (manager.IsIndependentMultifile)
                {
                    return manager.Multiproject.MdroProject.Path;
                }
                return manager.GetProject(1).MdroProject.Path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens another project file, and retrieves the distiller data 2 saved configuration in it.  Useful for loading settings from a different file to the manager is actively using.
        /// </summary>
        /// <param name="manager">just need this for the schema path</param>
        /// <param name="path">path of project to load saved configuration from</param>
        /// <param name="settings">the settings found in the path project or null if a problem , file does not exist etc.</param>
        /// <returns>true if a valid configuration was loaded</returns>
        public static bool TryLoadConfigurationFromDifferentProject(this IProjectManager manager, string path, out DistillerData2 settings)
        {
            settings = null;

            if (ProjectManager.IsProjectFile(path))
            {
                MDROProjectManager pm = MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();
                MDROProject temporary = null;
                try
                {
                    //read this project's DistillerData2, but do not commit
                    temporary = pm.Open(path, (int)MDROProjectFlags.MDROPROJECT_FLAG_OPEN_READ_ONLY);

                    // A configuration that fails to load leaves settings null.
                    if (!temporary.LoadProjectConfiguration(manager, out settings))
                    {
                        settings = null;
                    }
                }
                finally
                {
                    if (temporary != null)
                    {
                        temporary.Close();
                    }
                }
            }

            return settings != null;
        }

        /// <summary>
        /// Returns a properly formatted clean source name to be displayed in the navigation table
        /// </summary>
        /// <param name="project">project to use</param>
        /// <param name="sourceIndex">the source we want to get the clean name for</param>
        /// <returns>the clean name</returns>
        public static string GetProjectSourceDisplayName(this IProject project, int sourceIndex = 1)
        {
            if (project != null)
            {
                // An out of range source index falls back to the first source.
                if (sourceIndex < 1)
                {
                    sourceIndex = 1;
                }
                else if (sourceIndex > project.Sources.Count())
                {
                    sourceIndex = 1;
                }

                IEnumerable<ISource> sources = project.Sources;

                ISource requestedSource = null;

                if (sourceIndex == 1)
                {
                    requestedSource = sources.First();
                }
                else if (sources is List<ISource>)
                {
                    requestedSource = (sources as List<ISource>)[sourceIndex - 1];
                }
                else
                {
                    int i = 0;
                    foreach (ISource source in sources)
                    {
                        i++;
                        if (i == sourceIndex)
                        {
                            requestedSource = source;
                            break;
                        }
                    }
                }

                if (requestedSource != null)
                {
                    //first atempt to use raw file name
                    string projectName = requestedSource.GetCleanRawFileName();
                    // The sample name is used when the raw file name is empty.
                    if (projectName.IsNullOrWhiteSpace())
                    {
                        //use hard-coded sample name
                        projectName = requestedSource.SampleName;
                    }
                    return projectName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// De novo sequences the queued peak lists of this project
        /// </summary>
        /// <param name="project">the project</param>
        /// <param name="peaklistIndexes">the queue of peak list indexes to process</param>
        /// <param name="queueHandler">handler that enqueues the de novo queries</param>
        /// <param name="pklFinishedHandler">handler called when a peak list is finished</param>
        /// <param name="ok">result of the operation</param>
        /// <param name="passedProgress">progress to use - for custom progress dialogs</param>
        public static void DeNovoPeakListsQueue(this IProject project, QueueWrapper<Tuple<int, int>> peaklistIndexes, EnqueDenovoQueriesHandler queueHandler, PeakListDeNovoFinished pklFinishedHandler, out bool? ok, PurifierProgressWrapper passedProgress = null)
        {
            project.DenovoManager.DoDeNovoPeakListsQueue(peaklistIndexes, queueHandler, pklFinishedHandler, out ok, passedProgress);

            //must wait until the end of this block on the caller thread when all IPC is done and all changes are persisted
            if (project.ProjectManager.IsIndependentMultifile && ok.HasValue && ok.Value == true)
            {
                int projectIndex = project.ProjectManager.Projects.IndexOf(project) + 1;
                project.ProjectManager.Multiproject.AutoSaveSubProject(projectIndex, false);
            }
        }

        /// <summary>
        /// Do mgf intermediate peaklist files match?
        /// </summary>
        /// <param name="project"></param>
        /// <param name="datFile"></param>
        /// <returns></returns>
        internal static bool IsDatFileFromPeakLists(this IProject project, string datFile)
        {
            //01.01.01.fe19f54c05497374A0A8B62B6324AE37.mgf
            //_DISTILLER_INTERMEDIATE_FILE="configFile1.pklconfig=fe19f54c05497374A0A8B62B6324AE37.mgf"

            bool bIsDataFileOfCurrentPeakLists = false;
            if (project != null && !datFile.IsNullOrWhiteSpace() && File.Exists(datFile) && project.PeakLists != null)
            {
                string peakListCacheName = project.PeakLists.GetCacheFileName();
                using (FileStream fileStream = File.Open(datFile, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        bool bValidLine = false;
                        bool bWaitingForInitial = false;
                        string line;
                        // The file is scanned for the parameters section and stops at the next
                        // Content-Type header or at a matching intermediate file line.
                        while ((line = reader.ReadLine()) != null && !bValidLine)
                        {
                            if (!bWaitingForInitial && line.StartsWith("Content-Type") && line.Contains("\"parameters\""))
                            {
                                bWaitingForInitial = true;
                            }
                            else if (bWaitingForInitial)
                            {
                                if (line.StartsWith("Content-Type"))
                                {
                                    bWaitingForInitial = false;
                                    bValidLine = true;
                                    //peak list cache file name not found
                                }
                                else if (line.StartsWith("_DISTILLER_INTERMEDIATE_FILE") && line.EndsWith("=" + peakListCacheName))//pipeline may not have '\n'
                                {
                                    //we have found out correct symbolic resources
                                    bValidLine = true;
                                    bIsDataFileOfCurrentPeakLists = true;
                                }
                            }
                        }
                    }
                }
            }

            return bIsDataFileOfCurrentPeakLists;
        }

        /// <summary>
        /// Adds a new search object and membership table entries to the transaction table. NOTE: must protect against multiple delete hits, in MC3 these needed removing
        /// </summary>
        internal static bool AddExistingSearchDetails(this IProject project, PurifierSearchStatus search, string datFile)
        {
            bool bResult = false;
            //external tasks can add searches
            if (project != null && search != null && project.IsDatFileFromPeakLists(datFile) && project.ProjectManager.MascotServer.URL.EqualsIgnoreCase(search.getServer()))
            {
                if (project.PurifierSearchStatusList.AddSearchStatus(search.getTaskId(), search.getTitle(), search.getServer(), DateTime.Parse(search.getSubmitTime()), search.getId()))// update the project status
                {
                    PurifierSearchStatus s = project.PurifierSearchStatusList.getSearch(search.getTaskId());
                    // s is used before its null check, so a missing status would throw here.
                    s.SetResultsFile(search.getResultsFile());
                    if (s != null)
                    {
                        NewSearchDetails details = new NewSearchDetails(project.ProjectManager, s.getTaskId(), datFile, s.getId(), null);

                        //Added in v2 so that if a search is done on a single pkl file, and it is submitted to distiller, the single pkl file streams
                        //are not overwritten... instead a new multiproject project is created (in AddNewMergedSearch) using pkl files from the previous search
                        //ie all the processing happens first before the search
                        if (project.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2)
                        {
                            // In a multi project manager the search is attached as a subsearch and
                            // only this path sets the result to true.
                            Search subsearch = new Search(project.ProjectManager, details, false); //no save really still just adding details for this search
                            if (project is Project)
                            {
                                (project as Project).AddSubSearch(subsearch);
                                bResult = true;
                            }
                        }
                        else
                        {
                            project.ProjectManager.AddNewSearch(details, false);
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// A temporary file special instance (not optomised for speed) for this project.  Dispose when done.
        /// The director name will be deleted once the project is closed.
        /// </summary>
        /// <param name="project">project to use</param>
        /// <returns>File object that will deleted once it is disposed</returns>
        public static TemporaryFile CreateTempFile(this IProject project, string filename = "")
        {
            TemporaryFile tempFile = new TemporaryFile(project, ".tmp");
            if (!filename.IsNullOrWhiteSpace())
            {
                tempFile.Rename(filename);
            }
            return tempFile;
        }

        /// <summary>
        /// Processes the scans of this project into peak lists
        /// </summary>
        /// <param name="project">this project</param>
        /// <param name="ok">true if processing completed</param>
        /// <param name="minScanNumber">first scan to process, -1 for all</param>
        /// <param name="maxScanNumber">last scan to process, -1 for all</param>
        /// <param name="updateProjectSettingsRange">true to store the processed range in the project settings</param>
        public static PeakLists ProcessScans(this IProject project, out bool ok, int minScanNumber = -1, int maxScanNumber = -1, bool updateProjectSettingsRange = true)
        {
            mdroProcessingStatus_e res;
            PeakLists result = project.ProcessScans(out res, minScanNumber, maxScanNumber, null, updateProjectSettingsRange);
            // Only a completed processing status counts as success.
            ok = (res == mdroProcessingStatus_e.mdroProcessingStatusCompleted);
            return result;
        }

        /// <summary>
        /// Gets the details of this project according to its maintenance subproject data, otherwise
        /// it creates an artificial instance based upon the data2 settings
        /// </summary>
        /// <param name="subproject">the resulting subproject</param>
        /// <returns>true if DistillerMasterProject contains actual details, else a faked interface constructed from column data2</returns>
        public static bool GetDistillerSubProjectDetails(this IProject project, out PurifierSubproject subproject)
        {
            subproject = null;

            if (project.ProjectManager.IsIndependentMultifile)
            {
                ms_distiller_sub_project sub =
                (project.ProjectManager.Multiproject.DistillerMasterProject as PurifierMasterProject).getSubproject(project.Index);
                if (sub != null && sub is PurifierSubproject)
                {
                    subproject = sub as PurifierSubproject;

                    // The subproject counts as real only when its id equals the project index.
                    return subproject.getId() == project.Index;
                }
            }

            return false;
        }

        /// <summary>
        /// Just sets a delete flag against m/z List, File path, File name. We need to do this to
        /// make sure that the peak list tasks and the de novo tasks are removed appropriately, because they will be rerun if the old tasks are still present
        /// </summary>
        /// <param name="project">project whose peak lists and de novo peak lists we need to delete</param>
        public static void DeletePeakLists(this IProject project)
        {
            if (project.HasPeaklists)
            {
                project.PeakLists.Unload(true);
                // Peak lists are unloaded before being flagged, so the flag is what persists the
                // deletion on save.
                project.PeakLists.IsDelete = true;
            }

            if (project.HasDenovoSearchResults)
            {
                project.DenovoSearch.Unload();
                project.DenovoSearch.IsDelete = true;
            }

            //remove any cached tags
            if (project.HasSequenceTags)
            {
                project.SequenceTags.Clear();
            }

            //delete subsearches for multifile only
            if (project.HasSubSearches && project is Project)
            {
                //Search object will delete their quantitation result objects
                foreach (string subsearchTaskIds in (project as Project).GetSubSearchTaskIds())
                {
                    (project as Project).GetSubSearch(subsearchTaskIds).IsDelete = true;
                    (project as Project).GetSubSearch(subsearchTaskIds).Unload(false);
                }
            }

            //reset the processed scan range
            ProcessedScanRange? range = project.ProjectSettings.ProcessedScanRange;
            // Clearing the scan range lets the next processing run cover all scans.
            if (range != null)
            {
                project.ProjectSettings.ProcessedScanRange = null;
            }
        }

        /// <summary>
        /// Does this project has subsearches to get from this project?
        /// </summary>
        /// <param name="project">project to get subsearches for</param>
        /// <returns>the number of subsearches</returns>
        public static int GetSubSearchesCount(this IProject project)
        {
            if (project.HasSubSearches && project is Project)
            {
                return (project as Project).GetNumberOfSubSearches();
            }

            return 0;
        }

        /// <summary>
        /// Returns a subsearch for the given project
        /// </summary>
        /// <param name="project">parent project</param>
        /// <param name="index">1 based index</param>
        /// <returns>subsearch</returns>
        public static Search GetSubSearch(this IProject project, int index)
        {
            if (project.HasSubSearches && project is Project)
            {
                //project manager knows about its searches
                Project projectImpl = project as Project;

                if (index >= 1 && index <= projectImpl.GetNumberOfSubSearches())
                {
                    // The index is one based into the ordered list of subsearch task ids.
                    List<string> searches = projectImpl.GetSubSearchTaskIds();
                    return projectImpl.GetSubSearch(searches[index - 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the latest submitted subsearch of this project whose parameters match the given options
        /// </summary>
        /// <param name="project">project to search</param>
        /// <param name="options">search options to compare</param>
        /// <param name="matchingSearch">the matching search</param>
        /// <param name="progress">optional progress</param>
        /// <returns>True if a matching search was found</returns>
        public static bool TryFindMatchingSearch(this IProject project, Dictionary<string, string> options, out Search matchingSearch, PurifierProgressWrapper progress = null)
        {
            matchingSearch = null;
            // Multi project searches are repaired before being compared.
            if (project != null && project.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2 && project is Project)
            {
                (project as Project).CrashedSubProjectSearchDisasterRecovery();
            }

            if (project == null || !project.HasSubSearches)
            {
                return false;
            }

            short nProgress = 0;
            // The progress share is an integer, so totals may fall short of 100.
            short nPerSearch = (short)(100 / project.GetSubSearchesCount());

            // Subsearches are visited from last to first.
            for (int i = project.GetSubSearchesCount(); i > 0; i--)
            {
                if (progress != null && i == project.GetSubSearchesCount())
                {
                    progress.UpdateProgress(1, nProgress, progress.GetPercentageCompleted(), false, PurifierRes.IDS_COMPARING_SEARCHES, ProgressStatus.Running);
                }

                if (progress != null && progress.IsCancelRequested())
                {
                    return false;
                }

                Search search = project.GetSubSearch(i);
                // search is used before its null check, so a missing subsearch would throw.
                if (!search.IsDelete)
                {
                    if (search != null && search.CompareSearchParameters(options))
                    {
                        //Pick latest submitted search
                        if (matchingSearch != null)
                        {
                            // A search with an earlier first submit time replaces the choice;
                            // unlike the manager version a parse failure throws here.
                            DateTime firstSubmitted = DateTime.Parse(matchingSearch.Statuses.First().getSubmitTime());
                            DateTime comparingSearchSubmitted = DateTime.Parse(search.Statuses.First().getSubmitTime());
                            if (DateTime.Compare(firstSubmitted, comparingSearchSubmitted) > 0)
                            {
                                matchingSearch = search;
                            }
                        }
                        else
                        {
                            matchingSearch = search;
                        }
                    }

                    if (progress != null)
                    {
                        nProgress += nPerSearch;
                        progress.UpdateProgress(1, nProgress, progress.GetPercentageCompleted(), false, PurifierRes.IDS_COMPARING_SEARCHES, ProgressStatus.Running);
                    }
                }
            }

            return matchingSearch != null;
        }

        /// <summary>
        /// Overrides the peak list creation flow handler in this project with a null method that simply returns and avoids this, which is used to determine whether we should create a new peaklist after loading sources
        /// </summary>
        /// <param name="project">project to use</param>
        /// <returns>true if this project previously had a pfh, false otherwise</returns>
        public static bool SilencePeakdetectionDatasourceLoad(this IProject project)
        {
            // Returns true only when a handler exists and it returns false when called with true.
            if (project.CreatePeakListsFlowHandler != null && !project.CreatePeakListsFlowHandler(true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the cache file name for the xml file created by combining the distiller settings
        /// ProcessingOptions, the quantitation settings and the mascot results settings
        /// </summary>
        /// <param name="quantConfig">the quantitation confgifile</param>
        /// <param name="mascotResultSettings">the mascot result settings</param>
        /// <returns>the file name</returns>
        internal static string GetMS1QuantitationFilesBaseName(this IProject project, Search search, MascotResultOptions mascotResultSettings, ms_quant_configfile quantConfig, PurifierNumberRanges proteinIndexes)
        {
            //File = taskid_hash1_hash2_proteinfilter.results/cache
            //hash1 = hash of the Mascot results settings
            //hash2 = hash of the quantitation file we use to combine the distiller settings of the ProcessingOptions & Quantitation settings
            StringBuilder filenameBuilder = new StringBuilder();
            // Merged searches take the task id of this project's index; single searches use index
            // 1.
            int projectIndex = search.IsMergedSearch() ? project.Index : 1;//again get the task from the root sub search objects

            filenameBuilder.Append(search.GetTaskId(projectIndex));
            filenameBuilder.AppendFormat("_{0}", mascotResultSettings.GetStaticHashCode());
            filenameBuilder.AppendFormat("_{0}", quantConfig.save_buffer().Trim().ToLower());
            filenameBuilder.AppendFormat("_{0}", proteinIndexes.ToRangeString());

            filenameBuilder.AppendFormat("_{0}", project.PeakLists.GetCacheFileName());

            // The full key, which includes the quant config XML, is hashed and dashes removed to
            // give a compact file name.
            return filenameBuilder.ToString().Hash().Replace("-", "");
        }

        /// <summary>
        /// Is this server(assumed valid) newer than Mascot 2.3?
        /// </summary>
        /// <param name="server">server to check</param>
        /// <returns>true if greater than 2.3</returns>
        public static bool IsMascot2Point3OrLater(this MascotServer server)
        {
            // Versions at or after 2.2.100 count as 2.3 or later.
            return server.IsNewerThanOrSame(2, 2, 100);
        }

        /// <summary>
        /// Is this server(assumed valid) newer than Mascot 2.6?
        /// </summary>
        /// <param name="server">server to check</param>
        /// <returns>true if greater than 2.6</returns>
        public static bool IsMascot2Point6OrLater(this MascotServer server)
        {
            // Versions at or after 2.5.100 count as 2.6 or later.
            return server.IsNewerThanOrSame(2, 5, 100);
        }

        /// <summary>
        /// Does this server have usernames and / or passwords stored in the registry?
        /// </summary>
        /// <param name="server">server to query</param>
        /// <returns>true of server has ?? Proxy or HttpAccess passwords defined</returns>
        public static bool HasRegistryPasswords(this MascotServer server)
        {
            string nrProxyUser = RegistryHelper.ReadString("Proxy", server.ServerWithoutCGI() + "_user", "", RegistryHelper.RegistryKey_e.Distiller);
            string nrProxyPass = RegistryHelper.ReadCryptString("Proxy", server.ServerWithoutCGI() + "_pass", "", RegistryHelper.RegistryKey_e.Distiller);
            string nrHttpAccessUser = RegistryHelper.ReadString("HttpAccess", server.ServerWithoutCGI() + "_user", "", RegistryHelper.RegistryKey_e.Distiller);
            string nrHttpAccessPass = RegistryHelper.ReadCryptString("HttpAccess", server.ServerWithoutCGI() + "_pass", "", RegistryHelper.RegistryKey_e.Distiller);

            // Any one non-empty proxy or HTTP access user or password counts.
            return !nrProxyUser.IsNullOrWhiteSpace() || !nrProxyPass.IsNullOrWhiteSpace() || !nrHttpAccessUser.IsNullOrWhiteSpace() || !nrHttpAccessPass.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Sets the parameters of this server INCLUDING password from the source
        /// </summary>
        /// <param name="server">server to set values for</param>
        /// <param name="source">parameters for the server</param>
        public static bool CopySettings(this MascotServer server, MascotServer source)
        {
            // Copying onto itself is skipped and reported as false.
            if (server != source)
            {
                server.Protocol = source.Protocol;
                server.Proxy = source.Proxy;
                server.Server = source.Server;
                server.Timeout = source.Timeout;
                server.URL = source.URL;
                server.Username = source.Username;
                // The password goes through SetPassword so the password manager entry is updated
                // too.
                server.SetPassword(source.GetPassword());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the server's host resolves to this machine
        /// </summary>
        /// <param name="server">server to query</param>
        /// <returns>true if the server this server is local</returns>
        public static bool AreYouLocal(this MascotServer server)
        {
            try
            {
                IPAddress[] serverAddresses = Dns.GetHostAddresses(server.Host);
                IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (IPAddress sAdd in serverAddresses)
                {
                    // A loopback address, or any address shared with this host, counts as local;
                    // lookup failures return false.
                    if (IPAddress.IsLoopback(sAdd))
                        return true;

                    foreach (IPAddress lAdd in localAddresses)
                    {
                        if (sAdd.Equals(lAdd))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Alter this server's encrypted password.  Also removest any previous stored versions
        /// </summary>
        /// <param name="server">server to set password for</param>
        /// <param name="password">new password</param>
        public static void SetPassword(this MascotServer server, string password)
        {
            if (!password.IsNullOrWhiteSpace())
            {
                // A value starting with a space and carrying surrounding whitespace is stored as
                // is; others are encrypted first.
                if (password.StartsWith(" ") && password.Trim().Length != password.Length)
                {
                    //convenience manner for guis, however when using distiller they will still do they the encoding. However, this method must store in fields
                    server.Password = password;
                }
                else
                {
                    server.Password = ms_purifierlic.getLicensedFeatures().Encrypt(password);
                }

                // The old stored entry is removed before adding the new one so only one password
                // stays per server.
                PurifierPasswordManager.GetPasswordManager().RemovePassword(PasswordType_e.MASCOT_SECURITY, server.ServerWithoutCGI());
                PurifierPasswordManager.GetPasswordManager().AddPassword(PasswordType_e.MASCOT_SECURITY, server.ServerWithoutCGI(), server.Username, server.GetPassword());
            }
            else
            {
                //just clear the passwords
                server.Password = string.Empty;
                PurifierPasswordManager.GetPasswordManager().RemovePassword(PasswordType_e.MASCOT_SECURITY, server.ServerWithoutCGI());
                // With no password but a username, the username is kept linked to an empty
                // password.
                if (!server.Username.IsNullOrWhiteSpace())//link the username with an empty password - important fall back case only for logged in user anyway
                    PurifierPasswordManager.GetPasswordManager().AddPassword(PasswordType_e.MASCOT_SECURITY, server.ServerWithoutCGI(), server.Username, "");
            }
        }

        /// <summary>
        /// Is the password stored by the manager used or is it server set at worker level
        /// </summary>
        /// <returns></returns>
        public static string GetPassword(this MascotServer server)
        {
            // A password held by the manager takes priority over the field on the server.
            PurifierPasswordManager.PurifierPassword storedPassword = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.MASCOT_SECURITY, server.ServerWithoutCGI(), server.Username, true);
            if (storedPassword != null)
            {
                return storedPassword.Password;
            }

            // A field starting with a space and carrying whitespace is treated as encrypted and
            // decrypted.
            if (server.Password.Trim().Length != server.Password.Length && server.Password.StartsWith(" "))
            {
                return server.DecryptPassword();
            }

            return server.Password;
        }

        /// <summary>
        /// Platform encryption is added after a String comes out of Decode08 as Ansi string, not unicode so check whether this
        /// password is unicode or ansi
        /// </summary>
        /// <returns></returns>
        internal static string DecryptPassword(this MascotServer server)
        {
            quasanix.msquantlib.VectorString encryptedPassword = new quasanix.msquantlib.VectorString();
            if (!server.Password.IsNullOrWhiteSpace())
            {
                // The encrypted form is a space separated list of parts; empty parts are dropped.
                string[] splitLine = server.Password.Split(' ');
                foreach (string passwordBit in splitLine)
                {
                    if (!passwordBit.IsNullOrWhiteSpace())
                    {
                        encryptedPassword.Add(passwordBit);
                    }
                }

                return ms_purifierlic.getLicensedFeatures().Decrypt(encryptedPassword);
            }
            return string.Empty;
        }

        /// <summary>
        /// The maximum system missed cleavages for this server
        /// </summary>
        /// <returns></returns>
        public static int GetSystemMaxMissedCleavages(this MascotServer server)
        {
            return 9;
        }

        /// <summary>
        /// The possible peptide tolerance units depending upon the version of the
        /// associated server.
        /// </summary>
        /// <returns>supported units</returns>
        public static List<TOLERANCE> GetPeptideToleranceUnits(this MascotServer server)
        {
            List<TOLERANCE> result = new List<TOLERANCE>();

            result.Add(TOLERANCE.eTolDalton);
            result.Add(TOLERANCE.eTolMmu);
            result.Add(TOLERANCE.eTolPpm);
            result.Add(TOLERANCE.eTolPercent);

            return result;
        }

        /// <summary>
        /// The possible fragment tolerance units depending upon the version of the
        /// associated server.
        /// </summary>
        /// <returns>supported units</returns>
        public static List<TOLERANCE> GetFragmentToleranceUnits(this MascotServer server)
        {
            List<TOLERANCE> result = new List<TOLERANCE>();

            result.Add(TOLERANCE.eTolDalton);
            result.Add(TOLERANCE.eTolMmu);
            // Fragment ppm is only offered for servers at or after 2.4.100.
            if (server.IsNewerThanOrSame(2, 4, 100))
            {
                result.Add(TOLERANCE.eTolPpm);
            }

            return result;
        }

        /// <summary>
        /// Returns the minimum peptide tolerance value possible
        /// </summary>
        /// <param name="units">units</param>
        /// <returns>value in requested units</returns>
        public static double GetMinPeptideTolerance(this MascotServer server, TOLERANCE units)
        {
            switch (units)
            {
                case TOLERANCE.eTolDalton:
                    return 0.000001;

                case TOLERANCE.eTolMmu:
                    return 0.001;

                case TOLERANCE.eTolPercent:
                    return 0.01;

                case TOLERANCE.eTolPpm:
                    return 0.000001;
            }
            // Units not listed give 0 as minimum and maximum.
            return 0;
        }

        /// <summary>
        /// Returns the maximum peptide tolerance value possible
        /// </summary>
        /// <param name="units">units</param>
        /// <returns>value in requested units</returns>
        public static double GetMaxPeptideTolerance(this MascotServer server, TOLERANCE units)
        {
            switch (units)
            {
                case TOLERANCE.eTolDalton:
                    return 10;

                case TOLERANCE.eTolMmu:
                    return 10000;

                case TOLERANCE.eTolPercent:
                    return 1;

                case TOLERANCE.eTolPpm:
                    return 10000;
            }
            return 0;
        }

        /// <summary>
        /// Returns the minimum fragment tolerance value possible
        /// </summary>
        /// <param name="units">units</param>
        /// <returns>value in requested units</returns>
        public static double GetMinFragmentTolerance(this MascotServer server, TOLERANCE units)
        {
            switch (units)
            {
                case TOLERANCE.eTolDalton:
                    return 0.000001;

                case TOLERANCE.eTolMmu:
                    return 0.001;

                case TOLERANCE.eTolPpm:
                    if (server.IsNewerThanOrSame(2, 4, 100))
                    {
                        return 0.000001;
                    }
                    // Older servers give 0 for ppm, so only a value of exactly 0 passes
                    // validation.
                    return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the maximum fragment tolerance value possible
        /// </summary>
        /// <param name="units">units</param>
        /// <returns>value in requested units</returns>
        public static double GetMaxFragmentTolerance(this MascotServer server, TOLERANCE units)
        {
            switch (units)
            {
                case TOLERANCE.eTolDalton:
                    return 10;

                case TOLERANCE.eTolMmu:
                    return 10000;

                case TOLERANCE.eTolPpm:
                    if (server.IsNewerThanOrSame(2, 4, 100))
                    {
                        return 10000;
                    }
                    return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the minimum peptide tolerance value possible
        /// </summary>
        /// <param name="value">value to examine</param>
        /// <param name="units">units of value</param>
        /// <returns>true if value is within ranges</returns>
        public static bool IsPeptideToleranceValid(this MascotServer server, double value, TOLERANCE units)
        {
            return
                (value >= server.GetMinPeptideTolerance(units)) &&
                (value <= server.GetMaxPeptideTolerance(units));
        }

        /// <summary>
        /// Returns the minimum peptide tolerance value possible
        /// </summary>
        /// <param name="units">units</param>
        /// <returns>true if value is within range</returns>
        public static bool IsFragmentToleranceValid(this MascotServer server, double value, TOLERANCE units)
        {
            return
                (value >= server.GetMinFragmentTolerance(units)) &&
                (value <= server.GetMaxFragmentTolerance(units));
        }

        /// <summary>
        /// Returns the display name of this Data Source.  There are many rules to applying this naming convention which
        /// are baed upon what is registered through MSMDRO26
        /// </summary>
        /// <param name="source">a valid source</param>
        /// <returns>raw file iff acquisition data else sample name</returns>
        public static string GetRawFileName(this ISource source)
        {
            return Path.GetFileName(source.Path);
        }

        /// <summary>
        /// Returns the display name of this Data Source.  There are many rules to applying this naming convention which
        /// are baed upon what is registered through MSMDRO26
        /// </summary>
        /// <param name="source">a valid source</param>
        /// <returns>raw file iff acquisition data else sample name</returns>
        public static string GetCleanRawFileName(this ISource source)
        {
            return Path.GetFileNameWithoutExtension(source.Path);
        }

        /// <summary>
        /// Returns the headers extended info withing this source
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ObservableCollection<DataSourceHeaderRow> GetHeaderExtendedInformation(this ISource source)
        {
            ObservableCollection<DataSourceHeaderRow> result = new ObservableCollection<DataSourceHeaderRow>();
            if (source.MdroDataSourceHeader != null)
            {
                dynamic extendedInfoArray = source.MdroDataSourceHeader.ExtendedInfo;//careful this is a value copy - NOT REMOTING OBJECT!
                // A bitwise & is used, so both sides are always evaluated.
                if (extendedInfoArray != null & extendedInfoArray is object[,])
                {
                    string headerRowTitle = String.Empty;
                    string headerRowValue = String.Empty;
                    int headingsequence = 0;

                    var rowLower = ((object[,])extendedInfoArray).GetLowerBound(0);
                    var rowUpper = ((object[,])extendedInfoArray).GetUpperBound(0);
                    // Cells are read in row order and paired as title then value, so an odd cell
                    // count drops the last cell.
                    for (int row = rowLower; row <= rowUpper; row++)
                    {
                        var colLower = ((object[,])extendedInfoArray).GetLowerBound(1);
                        var colUpper = ((object[,])extendedInfoArray).GetUpperBound(1);
                        for (int cell = colLower; cell <= colUpper; cell++)
                        {
                            object subelement = ((object[,])extendedInfoArray)[row, cell];
                            if (headingsequence == 0)
                                headerRowTitle = subelement.ToString();
                            else if (headingsequence == 1)
                                headerRowValue = subelement.ToString();
                            headingsequence++;
                            if (headingsequence == 2)
                            {
                                result.Add(new DataSourceHeaderRow(headerRowTitle, headerRowValue));
                                headingsequence = 0;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Find the scan in this source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="rt"></param>
        /// <param name="rtUnits"></param>
        /// <returns></returns>
        public static Scan FindScanByIdAndRt(this ISource source, int id, double rt, mdroapi.mdroUnits_e rtUnits)
        {
            if (source != null)
            {
                Scan byId = source.FindScanById(id);
                // A scan is returned only if its retention time in the given units matches rt to 2
                // decimals.
                if (byId != null && byId.MdroScan[rtUnits].IsEqual(rt, 2))
                {
                    return byId;
                }
            }
            return null;
        }


        public static void CacheScans(this ISource source, Worker worker = null)
        {
            if (!PurifierApiEnvironment.IsMDRONTA == true)
            {
                //its ok, we used to never cache these scans anyway
                return;
            }

            // Nothing is done when every scan is already cached.
            if (source is Source && (source as Source).CachedScansCount == source.ScanCount)
            {
                return;
            }

            //At this point it is worth assuming that NTA is not enabled (except for Mascot Server)
            //else do it ourselfs.  Futhermore we have hardware we can use to do this, so lets roll our own
            if (PurifierApiEnvironment.MaxThreads > 1)
            {
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    ParallelOptions po = new ParallelOptions();
                    po.CancellationToken = cts.Token;
                    po.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;
                    LockableValue<bool> finished = new LockableValue<bool>(false);

                    ConcurrentBag<int> completedIndexes = new ConcurrentBag<int>();
                    // The scan count is read once so the loop bounds stay fixed.
                    int nScans = source.ScanCount;   //when disposed then no longer valid

                    //give some feedback - with the API passed in worker instance - const static provided for if
                    Task displayProgress = Task.Factory.StartNew(() =>
                    {
                        short percentage = 0;
                        while (!finished.Value)
                        {
                            if (worker != null)
                            {
                                if (worker.CancellationPending)
                                {
                                    cts.Cancel();
                                    return;
                                }
                                else
                                {
                                    // Progress is reported only when the whole percentage
                                    // increases.
                                    short percent = (short)(((double)completedIndexes.Count / (double)nScans) * 100);
                                    if (percent > percentage)
                                    {
                                        percentage = percent;
                                        worker.UpdateProgress(1, percent, percent, false, worker.Message, ProgressStatus.Running);
                                    }
                                }
                            }

                            Task.Delay(500).Wait();
                        }
                    });

                    try
                    {
                        // Scans are one based, hence 1 to nScans inclusive.
                        Parallel.For(1, nScans + 1, po, index =>
                        {
                            Scan scan = source.Scan(index);
                            scan.CacheType2Values();
                            int? precursorIndex = scan.PrecursorId;
                            po.CancellationToken.ThrowIfCancellationRequested();

                            completedIndexes.Add(index);
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        // worker is dereferenced here although it may be null.
                        if (!worker.CancellationPending)
                        {
                            worker.CancellationPending = true;
                        }
                        return; //this task is run directly, so this is really necessary
                    }
                    finished.Value = true;
                    // The progress task is waited on for at most 1.5 seconds.
                    displayProgress.Wait(1500);//wait no longer than 1.5s if it is running can't cancel it
                }
            }
            else
            {
                //original algorithm - messy, no cancellation and %completion so better to use TPL libary
                int threads = PurifierApiEnvironment.MaxThreads;
                Task[] allTasks = new Task[threads];
                SynchronisedRange range = new SynchronisedRange(1, source.ScanCount);
                SynchronisedRange threadIndices = new SynchronisedRange(1, threads);
                int max = source.ScanCount;

                for (int count = 0; count < threads; count++)
                {
                    allTasks[count] = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            //worker thread count so we can alert the progress status of this thread!
                            double lastKnownPct = 0;

                            int threadCount;
                            if (!threadIndices.TryGetNextIndex(out threadCount))
                            {
                                //error getting a valid index
                                threadCount = -1;
                            }

                            int index;
                            while (range.TryGetNextIndex(out index))
                            {
                                //faster to check with property than invoke method
                                if (worker != null && (worker.CancellationPending || worker.IsCancelled))
                                {
                                    break;
                                }

                                Scan scan = source.Scan(index);
                                int? precursorIndex = scan.PrecursorId;

                                scan.CacheType2Values();

                                // Only the thread that took index 1 reports progress, about once
                                // per percent.
                                if (worker != null && threadCount == 1)
                                {
                                    double pctProgress = ((double)index / (double)max) * 100.0;
                                    //calling worker.ReportProgress for every increment takes too much time, lets try
                                    //to report progress every 1 % change
                                    if (Math.Floor(pctProgress) > Math.Floor(lastKnownPct))
                                    {
                                        lastKnownPct = pctProgress;
                                        worker.UpdateProgress(1, (short)lastKnownPct, (short)lastKnownPct, false, worker.Message, ProgressStatus.Running);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogException(e);
                        }

                    });
                }

                Task parentTask = Task.Factory.StartNew(() =>
                {
                    Task.WaitAll(allTasks);
                });

                //use our standard WaitForCompleted to process high priority Messages e.g. WM_PAINT
                parentTask.WaitForCompleted();
            }
        }

        /// <summary>
        /// Internal convenience method to get the value for enabling NTA for DIA files
        /// </summary>
        /// <returns>true if should enable it</returns>
        internal static bool EnableSrmPrecursorWorkaround(this Scan scan)
        {
            //Cache the workaround if it is already available
            if (scan != null)
            {
                // A stored decision is reused so the scan check runs once per source.
                if (scan.Source.IsDynamicFieldPresent(Scan.SrmPrecursorWorkaround))
                {
                    bool bVal = false;
                    scan.Source.GetDynamicFieldValue<bool>(Scan.SrmPrecursorWorkaround, ref bVal);//doing the workaround is a value of SrmPrecursorWorkaround
                    return bVal; //bug is present in this version of mdro, do the workaround
                }

                //if not Xcalibur source stop here
                if (scan.Source.MdroDataSource.Format != mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur)
                {
                    return false;
                }

                //else get the SRM present property for whole source
                bool bHasSRM = false;
                if (scan.Source.IsDynamicFieldPresent(DynamicFieldNames.SRMPRESENT))
                {
                    scan.Source.GetDynamicFieldValue<bool>(DynamicFieldNames.SRMPRESENT, ref bHasSRM);
                }
                else
                {
                    //lets test the first n Scans
                    if (scan.TypeClass == mdroScanClass_e.mdroScanClassSRM)
                    {
                        bHasSRM = true;
                    }
                    else
                    {
                        // At most the first 1000 scans are checked for SRM, and the answer is
                        // cached on the source.
                        int nScans = scan.Source.ScanCount > 1000 ? 1000 : scan.Source.ScanCount;
                        for (int nIndex = 1; nIndex <= nScans && !bHasSRM; nIndex++)
                        {
                            bHasSRM |= ((mdroapi.Scan)scan.Source.MdroScanCollection[nIndex]).Type2.Class == mdroScanClass_e.mdroScanClassSRM;
                        }
                    }
                    scan.Source.SetDynamicFieldValue<bool>(DynamicFieldNames.SRMPRESENT, bHasSRM);
                }

                //handle not a workaround required
                if (scan.Source.MdroDataSource.Format != mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur ||
                    scan.Source.ExperimentType == mdroExperimentType_e.mdroExperimentTypeDIA ||
                    !bHasSRM)
                {

                    if (!scan.Source.IsDynamicFieldPresent(Scan.SrmPrecursorWorkaround))
                    {
                        scan.Source.SetDynamicFieldValue<bool>(Scan.SrmPrecursorWorkaround, false); //one shot check so for IDA (NTA) the SIM and SRM scans types will count as SIM and not SRM
                    }

                    return false;
                }
                else
                {
                    //do the workaround if it is applicable to this scan
                    if (scan.TypeClass == mdroScanClass_e.mdroScanClassFTMS)
                    {
                        // Within such sources it applies to FTMS scans above MS level 1 and to SRM
                        // scans.
                        if (scan.TypeMsLevel > 1)
                        {
                            return true;
                        }
                    }
                    else if (scan.TypeClass == mdroScanClass_e.mdroScanClassSRM)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Work out the GUI compatible spot type for a given scan
        /// </summary>
        /// <param name="scan">scan</param>
        /// <returns></returns>
        public static Scan.SpotTypes_e SpotType(this Scan scan)
        {
            if (scan.TypeClass == mdroapi.mdroScanClass_e.mdroScanClassFTMS)
            {
                switch (scan.MdroScan.Type)
                {
                    case mdroScanType_e.mdroScanTypeSurvey: return Scan.SpotTypes_e.stSurvey;
                    case mdroScanType_e.mdroScanTypeSAPrecursor: return Scan.SpotTypes_e.stMSMS;
                    case mdroScanType_e.mdroScanTypeSAFragment: return Scan.SpotTypes_e.stMSMS;
                    default:break;
                }
                return Scan.SpotTypes_e.stNone;
            }
            else if (scan.TypeClass == mdroScanClass_e.mdroScanClassZoom)
            {
                return Scan.SpotTypes_e.stZoom;
            }
            else if (scan.TypeClass == mdroScanClass_e.mdroScanClassCalib)
            {
                return Scan.SpotTypes_e.stCalibrate;
            }
            else
            {
                return Scan.SpotTypes_e.stNone;
            }
        }

        /// <summary>
        /// A lookup by ID, checks every scans external int ID on available scans
        /// </summary>
        /// <param name="scan"></param>
        /// <returns></returns>
        public static string GetScanLookupId(this Scan scan)
        {
            // The lookup id is cached on the scan after its first computation.
            if (scan.IsDynamicFieldPresent(DynamicFieldNames.SCANLOOKUPID))
            {
                return scan.GetDynamicFieldValue<string>(DynamicFieldNames.SCANLOOKUPID);
            }
            else
            {
                string result = scan.MdroScan.GetScanLookupId(scan.Source.Project);
                scan.SetDynamicFieldValue<string>(DynamicFieldNames.SCANLOOKUPID, result);
                return result;
            }
        }

        /// <summary>
        /// Returns the project relative path of this PurifierSubproject, but in windows path form
        /// </summary>
        public static string GetDistillerCompatibleProjectRelativePath(this PurifierSubproject project)
        {
            return project.getProjectRelativePath().Replace("/", "\\");
        }

        /// <summary>
        /// Returns the raw file relative path of this PurifierSubproject, but in windows path form
        /// </summary>
        public static string GetDistillerCompatibleRawRelativePath(this PurifierSubproject project)
        {
            return project.getRawRelativePath().Replace("/", "\\");
        }

        /// <summary>
        /// Returns the raw file absolute path of this PurifierSubproject, but in windows path form
        /// </summary>
        public static string GetDistillerCompatibleRawAbsolutePath(this PurifierSubproject project)
        {
            return project.getRawAbsolutePath().Replace("/", "\\");
        }

        /// <summary>
        /// Prepares the de novo queries of a peak list for each charge and engine and adds them to the queue
        /// </summary>
        /// <returns>the peak list, or null if a query could not be created</returns>
        public static PeakList PreparePeakListForDenovo(this PeakLists peaklists, int peaklistIndex, int precursorIndex, QueueWrapper<KeepAliveWrapper<DenovoQuery>> queue, DenovoEngine[] engines)
        {
            IProject project = peaklists.Project;
            PeakList peaklist = project.PeakLists[peaklistIndex, precursorIndex];

            if (project.HasDenovoSearchResults)
            {
                // skip this peak's precursor if we already have DeNovo Results
                if (project.DenovoSearch.DeNovoResults.HasSolutions(peaklist.Index, peaklist.PrecursorMZRatio))
                {
                    Debug.WriteLine("*SKIPPED* Already have de novo solutions for PeakList {0} Precursor charge(s) {1}",
                        peaklist.Index, peaklist.PrecursorChargeStr);
                    return peaklist;
                }
            }

            int[] charges = peaklist.PrecursorChargeList;

            //API was designed to handle multiple de novo engines
            for (int chargeIndex = 0; chargeIndex < charges.Length; chargeIndex++)
            {
                foreach (DenovoEngine engine in engines)
                {
                    DenovoQuery dQuery = peaklist.PreparePeakListForDenovo(engine, chargeIndex, project.DenovoManager);
                    if (dQuery == null || !project.DenovoManager.isValid())
                    {
                        return null; //ok to abort this process mgf file cannot be created
                    }
                    else
                    {
                        queue.Enqueue(new KeepAliveWrapper<DenovoQuery>(dQuery));
                    }
                }
            }

            return peaklist;
        }

        /// <summary>
        /// Convert for API
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static PeakListFormattingOptions.PeakListFormat_e ToPurifierAPI(this mdroPeakListFormat_e format)
        {
            // The two enums are cast directly, so their values must line up.
            return (PeakListFormattingOptions.PeakListFormat_e)format;
        }

        /// <summary>
        /// Call this to set scan ranges against the peaklist - this will be persisted on save
        /// </summary>
        /// <param name="peaklists">the peak lists</param>
        /// <param name="startScan">start (can be -1)</param>
        /// <param name="endScan">end (can be -1)</param>
        public static void SetProcessedScanRange(this PeakLists peaklists, int startScan, int endScan)
        {
            if (peaklists != null)
            {
                peaklists.SetDynamicFieldValue<int>(DynamicFieldNames.STARTSCAN, startScan);
                peaklists.SetDynamicFieldValue<int>(DynamicFieldNames.ENDSCAN, endScan);
            }
        }

        /// <summary>
        /// Extracts a start scan from a peak lists if it contains a mass limiting range
        /// </summary>
        /// <param name="peaklists">peak lists to lookup the information from</param>
        /// <returns>-1 or start scan</returns>
        public static int GetProcessedStartScan(this PeakLists peaklists)
        {
            if (peaklists != null && peaklists.IsDynamicFieldPresent(DynamicFieldNames.STARTSCAN))
            {
                return peaklists.GetDynamicFieldValue<int>(DynamicFieldNames.STARTSCAN);
            }
            return -1;
        }

        /// <summary>
        /// Extracts a end scan from a peak lists if it contains a mass limiting range
        /// </summary>
        /// <param name="peaklists">peak lists to lookup the information from</param>
        /// <returns>-1 or end scan</returns>
        public static int GetProcessedEndScan(this PeakLists peaklists)
        {
            if (peaklists != null && peaklists.IsDynamicFieldPresent(DynamicFieldNames.ENDSCAN))
            {
                return peaklists.GetDynamicFieldValue<int>(DynamicFieldNames.ENDSCAN);
            }
            return -1;
        }

        /// <summary>
        /// Returns the cache name for this peaklist
        /// </summary>
        /// <returns></returns>
        public static string GetCacheFileName(this PeakLists peaklists, mdroPeakListFormat_e format = mdroPeakListFormat_e.mdroPeakListFormatMGF)
        {
            // The name combines both options hashes and the scan range, so changing any of them
            // gives a new cache file.
            StringBuilder filenameBuilder = new StringBuilder();

            //hash of whole file
            filenameBuilder.Append(peaklists.Project.ProjectProcessingOptions.GetStaticHashCode());

            //second half hash defines peak list symbology
            filenameBuilder.Append("_" + peaklists.PeakListFormatOptions.GetStaticHashCode());

            //add the scan ranges to the cache name!
            filenameBuilder.Append("_" + peaklists.GetProcessedStartScan());
            filenameBuilder.Append("_" + peaklists.GetProcessedEndScan());


            //Finally the peak list's persisted cache format is appended, and is
            //used to write files of the user requested format.
            filenameBuilder.Append("." + (
                format == mdroPeakListFormat_e.mdroPeakListFormatDTA ? "dta" :
                format == mdroPeakListFormat_e.mdroPeakListFormatComprehensive ? "txt" :
                format == mdroPeakListFormat_e.mdroPeakListFormatMGF ? "mgf" :
                "mzData"));

            return filenameBuilder.ToString();
        }

        /// <summary>
        /// Returns a peak list enumeration set that overlaps the ranges presented.  To include the +1 range for concatenated decog project
        /// </summary>
        /// <param name="peaklists">the ranges we are querying</param>
        /// <param name="startScanId"></param>
        /// <param name="endScanId"></param>
        /// <returns>enumeration set of peak lists that overlap the ranges presented</returns>
        public static IEnumerable<PeakList> GetScanRangePeakLists(this PeakLists peaklists, int startScanId = -1, int endScanId = -1)
        {
            if (peaklists != null)
            {
                //project index = peaklist index = 1 based
                for (int projectIndex = 1; projectIndex <= peaklists.Count; projectIndex++)
                {
                    PeakList peaklist = peaklists[projectIndex, 1];

                    // Both limits at -1 mean every peak list is returned.
                    bool bInScanRange = startScanId == -1 && endScanId == -1; //default no search ranges
                    if (!bInScanRange)
                    {
                        //or any one scan is in the range specified (note extraint project ranges is now handled on the UI end
                        IScanCollection scans = peaklist.Scans;
                        int n = scans.Count;
                        for (int i = 1; i <= n && !bInScanRange; i++)
                        {
                            int scanId = scans[i].Id;

                            // A peak list is kept when any of its scans lies inside the range; a
                            // -1 limit is open.
                            if (startScanId == -1 || scanId >= startScanId)
                            {
                                if (endScanId == -1 || scanId <= endScanId)
                                {
                                    bInScanRange = true;
                                }
                            }
                        }
                    }

                    if (bInScanRange)
                    {
                        yield return peaklist;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the manager associated with this peaklist
        /// </summary>
        /// <param name="peaklist">object asking to resolve</param>
        /// <returns>manager</returns>
        public static IProjectManager GetProjectManager(this PeakList peaklist)
        {
            return peaklist.PeakLists.Project.ProjectManager;
        }

        /// <summary>
        /// Returns the owning project for this peak list
        /// </summary>
        /// <param name="peaklist">peak list</param>
        /// <returns></returns>
        public static IProject GetProject(this PeakList peaklist)
        {
            return peaklist.PeakLists.Project;
        }

        public static bool AnyTags(this PeakList peaklist)
        {
            if (peaklist.PeakLists != null && peaklist.PeakLists.Project != null)
            {
                if (peaklist.GetProject().HasSequenceTags)
                {
                    ms_sequencetags sTags = peaklist.GetProject().SequenceTags.GetPeakListSequenceTags(peaklist);
                    if (sTags != null && sTags.Count > 0)
                        return true;
                }

                if (peaklist.GetProject().HasDenovoSearchResults)
                {
                    ms_denovo_solutions solutions = peaklist.GetProject().DenovoSearch.DeNovoResults.GetSolutionsForPeakList(
                        peaklist.Index, peaklist.PrecursorMZRatio);

                    if (solutions != null && solutions.GetNumberOfSolutions() > 0)
                    {
                        foreach (ms_denovo_solution solution in solutions)
                        {
                            if (solution.GetAllTags() != null && solution.GetAllTags().Count > 0)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns all of the tags grouped at the highest score for a given peak list
        /// </summary>
        /// <param name="peaklist">Peak list</param>
        /// <returns>Tag Blast Query</returns>
        public static MGFSequenceTagsQuery GetAllTags(this PeakList peaklist)
        {
            MGFSequenceTagsQuery result = new MGFSequenceTagsQuery(peaklist);

            // A null peak list is passed to the query constructor before this check.
            if (peaklist != null && peaklist.AnyTags())
            {
                //present all manually generated tags before the de novo ones
                if (peaklist.GetProject().HasSequenceTags)
                {
                    ms_sequencetags sTags = peaklist.GetProject().SequenceTags.GetPeakListSequenceTags(peaklist);
                    if (sTags != null && sTags.Count > 0)
                    {
                        foreach (ms_sequencetag t in sTags)
                        {
                            if (!t.IsDelete)
                            {
                                List<PurifierSequenceTag> results = t.CalculateSequenceTag(peaklist);
                                if (results.Count > 0)
                                {
                                    foreach (PurifierSequenceTag seqtag in results)
                                    {
                                        result.AddSequenceTag(seqtag, t.PrecursorCharge);
                                    }
                                }
                            }
                        }
                    }
                }

                //de novo results
                if (peaklist.GetProject().HasDenovoSearchResults)
                {
                    ms_denovo_solutions solutions = peaklist.GetProject().DenovoSearch.DeNovoResults.GetSolutionsForPeakList(
                        peaklist.Index, peaklist.PrecursorMZRatio);

                    if (solutions != null && solutions.GetNumberOfSolutions() > 0)
                    {
                        foreach (ms_denovo_solution solution in solutions)
                        {
                            if (solution.GetAllTags() != null && solution.GetAllTags().Count > 0)
                            {
                                // Only the first de novo solution that has tags is added.
                                result.AddDenovoTag(solution);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the mascot ion number of this series
        /// </summary>
        /// <param name="series">The</param>
        /// <returns>1,2,4 or 8</returns>
        public static int GetMascotIonNumber(this PurifierIonSeries series)
        {
            return (int)series.MascotIonSeries;
        }

        /// <summary>
        /// Returns a master search for this index
        /// </summary>
        /// <param name="master">the master project</param>
        /// <param name="searchIndex">index of a master search to retrieve</param>
        /// <returns>the master search referred to by this index</returns>
        public static PurifierMasterSearch GetMasterSearch(this PurifierMasterProject master, int searchIndex)
        {
            ms_distiller_master_search mSearch = master.getSearch(searchIndex);
            if (mSearch is PurifierMasterSearch)
            {
                return mSearch as PurifierMasterSearch;
            }
            return null;
        }

        /// <summary>
        /// Marks all the merged search results as to be deleted.  Will be persisted when the project is next saved successfully.
        /// </summary>
        /// <param name="master">master project</param>
        public static void DeleteSearches(this PurifierMasterProject master)
        {
            for (int curMergedSearchIndex = 1; curMergedSearchIndex <= master.getNumSearches(); curMergedSearchIndex++)
            {
                PurifierMasterSearch search = master.GetMasterSearch(curMergedSearchIndex);
                if (search != null)
                {
                    search.IsDelete = true;
                }
            }
        }

        /// <summary>
        /// Returns a sub search for the passed in indx
        /// </summary>
        /// <param name="master">the master search</param>
        /// <param name="index">index of a sub search to retrieve</param>
        /// <returns>the sub search referred to by this index</returns>
        public static PurifierSubsearch GetSubSearch(this PurifierMasterSearch master, int index)
        {
            ms_distiller_subsearch sub = master.getSubsearch(index);
            if (sub is PurifierSubsearch)
            {
                return sub as PurifierSubsearch;
            }
            return null;
        }

        /// <summary>
        /// Adds a new merged search with the passed in parameters
        /// </summary>
        /// <param name="merged">the added merged search</param>
        /// <param name="searches">the searches to include in the merger</param>
        /// <param name="searchOptions">the submission options if headless</param>
        /// <param name="progress">plain caller progress</param>
        /// <param name="primaryIndex">the one based index of the primary master search</param>
        /// <param name="unload">if we did not selected it, should we unload it's source etc.</param>
        /// <returns>true on completion phew!</returns>
        public static bool AddNewMergedSearch(this Multiproject multi, List<Search> searches, Dictionary<string, string> searchOptions, PurifierProgressWrapper progress, out Search merged, int primaryIndex = 1, bool unload = false)
        {
            Task task = null;
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;
            // Progress pump cancellation is linked to this operation's token.
            PurifierProgressPump.GetDefaultProgressPump().CreateLinkedCancellationTokenSource(ct);//don't need the result which can be getted anyway

            bool exception = false;
            Action addMergedResults = delegate()
            {
                try
                {
                    //can be cancelled
                    ct.ThrowIfCancellationRequested();
                    if (ct.IsCancellationRequested)
                    {
                        return; //blocking call cancelled between add and refresh
                    }

                    //we must call one at a time
                    multi.AddNewMasterSearch(primaryIndex, searchOptions, unload, ct, searches.ToArray());

                    if (ct.IsCancellationRequested)
                    {
                        return; //nothing more to do
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e)
                {
                    PurifierApiEnvironment.LoggingMonitor.LogException(e);
                    PurifierApiInternalException pe = e.ToPurifierException();
                    multi.ProjectManager.addError(pe.ErrorCode, pe.Message);
                    exception = true;
                }
            };

            // With NTA the work runs on a task and a progress cancel request cancels the token
            // once.
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                task = Task.Factory.StartNew(addMergedResults, ct);

                bool cancelRequested = false;
                task.WaitForCompleted(delegate()
                {
                    if (!cancelRequested && progress.IsCancelRequested())
                    {
                        cts.Cancel();
                        cancelRequested = true;
                        return; // still let caller process the progress message
                    }
                });
                if (task.IsCanceled)
                {
                    merged = null;
                    return false;
                }
            }
            else
            {
                //execute on caller task with progress updates
                addMergedResults.Invoke();
            }

            if (exception)
            {
                merged = null;
                return false;
            }

            string[] taskids = (from search in searches select search.TaskId).ToArray();
            bool bResult = multi.ProjectManager.TryFindExistingSearch(out merged, taskids);

            //just check that a found merged search is complete
            if (bResult && merged.IsDelete)
            {
                bResult = false;
            }

            #region LOAD THE NEW MERGED SEARCH

            //unload the search if we did not select it
            if (bResult && !unload && merged.Loaded && multi.ProjectManager.LoadedSearch != merged && multi.ProjectManager.LoadedSearch.Loaded)
            {
                multi.ProjectManager.LoadedSearch.Unload(false);
            }

            #endregion //LOAD THE NEW MERGED SEARCH

            return bResult;
        }

        #region TOLERANCE EXTENSIONS

        /// <summary>
        /// Get the string name of the tolerance units
        /// </summary>
        /// <param name="units">tolerance units to get sting value for</param>
        /// <returns>string name</returns>
        public static string GetToleranceUnitsStr(this TOLERANCE units)
        {
            switch (units)
            {
                case TOLERANCE.eTolDalton: return "Da";
                case TOLERANCE.eTolMmu: return "mmu";
                case TOLERANCE.eTolPercent: return "%";
                case TOLERANCE.eTolPpm: return "ppm";
                default: return String.Empty;
            }
        }

        #endregion //TOLERANCE EXTENSIONS

        /// <summary>
        /// Does this protein the result of a PMF Mixture validation?
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static bool IsPMFMixture(this IPurifierProtein protein)
        {
            return (protein is PurifierProteinMascot) && ((protein as PurifierProteinMascot).IsPMFMixture);
        }

        /// <summary>
        /// Returns the underlying mascot object 
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static ms_protein GetMascotProtein(this IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein;
            }
            return null;
        }

        /// <summary>
        /// Does this protein have a sameset
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static bool DoesProteinHaveSamesets(this IPurifierProtein protein)
        {
            return (protein is PurifierProteinMascot) && (protein as PurifierProteinMascot).SearchResult.ProteinsManager.GetNextSimilarProteinOf(protein as PurifierProteinMascot, 1) != null;
        }

        /// <summary>
        /// Does this protein have a subset
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static bool DoesProteinHaveSubsets(this IPurifierProtein protein)
        {
            return (protein is PurifierProteinMascot) && (protein as PurifierProteinMascot).SearchResult.ProteinsManager.GetNextSubsetProteinOf(protein as PurifierProteinMascot, 1) != null;
        }

        /// <summary>
        /// Refreshes the quantitation amount if this protein has average quantitation
        /// </summary>
        /// <param name="protein"></param>
        public static void RefreshAverageQuantAmount(this IPurifierProtein protein)
        {
            if (protein != null && protein is QuantitationProtein && (protein as QuantitationProtein).Quantitation.IsAverage)
            {
                (protein as QuantitationProtein).RefreshQuantitationData();
            }
        }

        /// <summary>
        /// Returns the 1 based peptide number or null
        /// </summary>
        /// <param name="protein"></param>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static int? GetPeptideNumber(this IPurifierProtein protein, IPurifierPeptide peptide)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                // Peptide numbers below 1 mean the peptide is not in the protein.
                int result = (protein as PurifierProteinMascot).MascotProtein.getPepNumber(peptide.Query, peptide.Rank);
                if (result >= 1)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the duplicate status of this peptide within this protein.
        /// </summary>
        /// <param name="protein">the protein</param>
        /// <param name="peptide">the peptide to examine</param>
        /// <param name="status">duplicate status</param>
        /// <returns>true if the result is valid</returns>
        public static bool GetPeptideDuplicate(this IPurifierProtein protein, IPurifierPeptide peptide, out ms_protein.DUPLICATE status)
        {
            status = default(ms_protein.DUPLICATE);

            return protein != null && protein is PurifierProteinMascot && protein.GetPeptideDuplicate((protein as PurifierProteinMascot).MascotProtein.getPepNumber(peptide.Query, peptide.Rank), out status);
        }

        /// <summary>
        /// Gets the duplicate status of this peptide within this protein.
        /// </summary>
        /// <param name="protein">the protein</param>
        /// <param name="pepNum">peptide number</param>
        /// <param name="status">duplicate status</param>
        /// <returns>true if the result is valid</returns>
        public static bool GetPeptideDuplicate(this IPurifierProtein protein, int pepNum, out ms_protein.DUPLICATE status)
        {
            status = default(ms_protein.DUPLICATE);
            if (protein != null && protein.GetNumPeptides().HasValue &&
                pepNum <= protein.GetNumPeptides().Value && pepNum > 0 &&
                protein is PurifierProteinMascot)
            {
                status = (protein as PurifierProteinMascot).MascotProtein.getPeptideDuplicate(pepNum);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the peptide given a significance number
        /// </summary>
        /// <param name="protein">the protein</param>
        /// <param name="pepNum">the significance(one based) number</param>
        /// <param name="peptide">the specific peptide match</param>
        /// <returns>true if able to lookup the query/rank (the status), false if out of range, non-mascot etc.</returns>
        public static bool GetPeptide(this IPurifierProtein protein, int pepNum, out IPurifierPeptide peptide)
        {
            peptide = null;
            if (protein != null)
            {
                int? num = protein.GetNumPeptides();
                // Peptide numbers are one based up to the protein's peptide count.
                if (num.HasValue && num.Value >= pepNum && pepNum > 0 &&
                    protein is PurifierProteinMascot)
                {
                    PurifierProteinMascot mascotProtein = protein as PurifierProteinMascot;
                    int query = mascotProtein.MascotProtein.getPeptideQuery(pepNum);
                    int p = mascotProtein.MascotProtein.getPeptideP(pepNum);
                    return mascotProtein.SearchResult.PeptidesManager.GetPurifierPeptide(query, p, out peptide);
                }
            }
            return false;
        }

        /// <summary>
        /// Wrapper class to present an enumeration of peptides that identify the protein
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static IEnumerable<IPurifierPeptide> GetProteinPeptideMatches(this IPurifierProtein protein)
        {
            if (protein != null)
            {
                int? end = protein.GetNumPeptides();
                if (end.HasValue)
                {
                    for (int proteinPeptide = 1; proteinPeptide <= end; proteinPeptide++)
                    {
                        IPurifierPeptide peptide;
                        if (protein.GetPeptide(proteinPeptide, out peptide))
                        {
                            yield return peptide;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of peptides, in common with the significance-- again a trade off
        /// of space for O(1), than space for an O(n) - well its you can default both functions to O(x) or O(x) if they are required
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static int? GetNumPeptides(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getNumPeptides();
            }
            return null;
        }

        /// <summary>
        /// Returns the number of peptides, in common with the significance-- again a trade off
        /// of space for O(1), than space for an O(n) - well its you can default both functions to O(x) or O(x) if they are required
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static int? GetNumSignificantPeptides(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getNumDisplayPeptides(true);
            }
            return null;
        }

        /// <summary>
        /// Determines the distinct $unique word in common with the query-- note high levels of ties in
        /// Proteins DB means this is best ranked with high-density hardware, but users will NOT like the
        /// performance hit
        /// </summary>
        /// <param name="protein"></param>
        /// <returns>count</returns>
        public static int? GetNumSignificantPeptideSequences(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getNumDistinctPeptides(true);
            }
            return null;
        }

        /// <summary>
        /// Determines the distinct $unique word in common with the query-- note high levels of ties in
        /// Proteins DB means this is best ranked with high-density hardware, but users will NOT like the
        /// performance hit
        /// </summary>
        /// <param name="protein"></param>
        /// <returns>count</returns>
        public static int? GetNumUniqueSignificantPeptideSequences(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getNumDistinctPeptides(true, ms_protein.DISTINCT_PEPTIDE_FLAGS.DP_REPORTED | ms_protein.DISTINCT_PEPTIDE_FLAGS.DP_DUPLICATES);
            }
            return null;
        }

        /// <summary>
        /// Determines weather this match is a concatenated decoy search (match). NOTE parameterise this
        /// via the Distiller config file
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static bool IsConcatenatedDecoyMatch(this IPurifierProtein protein)
        {
            if (protein != null)
            {
                // Any configured decoy tag found within the accession marks the protein as a
                // decoy.
                foreach (string tag in PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.ConcatenatedDecoyTags).SplitCSV())
                {
                    if (protein.Accession.Contains(tag))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the protein mass according to score
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static double? GetMass(this IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot)
            {
                PurifierProteinMascot mascotProtein = protein as PurifierProteinMascot;
                double value;
                if (!mascotProtein.SearchResult.ProteinsManager.TryGetProteinMass(mascotProtein, out value))
                {
                    return null;
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Returns the one based index of this protein-- as hit in the protein results
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static int? GetHitNumber(this IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getHitNumber();
            }
            return null;
        }

        /// <summary>
        /// Returns the one based member number of this protein within its hit
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static int? GetMemberNumber(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot && (protein as PurifierProteinMascot).MascotProtein != null)
            {
                return (protein as PurifierProteinMascot).MascotProtein.getMemberNumber();
            }
            return null;
        }

        /// <summary>
        /// Returns the database for this protein
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static string GetDatabase(this IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).Database;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the database index for this protein
        /// </summary>
        /// <param name="protein"></param>
        /// <returns></returns>
        public static int? GetDatabaseIndex(this IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot)
            {
                return (protein as PurifierProteinMascot).DB;
            }
            return null;
        }

        /// <summary>
        /// Fetches the proteins sequence
        /// </summary>
        /// <returns>true if the sequence is available</returns>
        public static bool GetSequence(this IPurifierProtein protein)
        {
            //if the sequence is not loaded, load it
            if (protein is PurifierProteinMascot)
            {
                List<PurifierProteinMascot> components = null;
                if ((protein as PurifierProteinMascot).IsPMFMixture)
                {
                    // A PMF mixture fetches sequences for all its components.
                    components = GetPMFMixtureComponents(protein as PurifierProteinMascot);
                }
                else
                {
                    components = new List<PurifierProteinMascot>();
                    components.Add(protein as PurifierProteinMascot);
                }

                bool bSuccess = true;

                MultiMap<string, string> dbProteins = new MultiMap<string, string>();
                MultiMap<string, int> proteinFrames = new MultiMap<string, int>();

                for (int i = 0; i < components.Count; i++)
                {
                    PurifierProteinMascot component = components[i];
                    // Only components lacking a sequence are fetched, grouped by database.
                    if (component.Sequence.IsNullOrWhiteSpace())
                    {
                        dbProteins.Add(component.Database, component.Accession);
                        foreach (int frame in component.Frames)
                        {
                            proteinFrames.Add(component.Accession, frame);
                        }
                    }
                }

                foreach (string dbName in dbProteins.Keys)
                {
                    VectorString acc = new VectorString();
                    vectori frames = new vectori();

                    for (int i = 0; i < dbProteins[dbName].Count; i++)
                    {
                        string accession = dbProteins[dbName][i];
                        acc.Add(accession);
                        if (proteinFrames.ContainsKey(accession))
                        {
                            // Only the first frame per accession is sent.
                            frames.Add(proteinFrames[accession][0]);
                        }
                    }

                    using (TemporaryFile tempFile = new TemporaryFile((protein as PurifierProteinMascot).SearchResult.ProjectManager, ".tmp"))
                    {
                        // get the sequences for the proteins.
                        bSuccess &= (protein as PurifierProteinMascot).SearchResult.ProjectManager.MascotServer.CallGetSeq(dbName,
                             acc, frames,
                             tempFile.FilePath,
                             (protein as PurifierProteinMascot).SearchResult);

                        // A failed fetch stops further databases.
                        if (!bSuccess)
                        {
                            break;
                        }

                        foreach (GetSeqProtein gsp in GetSeqXMLParser.ParseXmlFile(tempFile.FilePath))
                        {
                            PurifierProteinMascot p = components.Where(o => o.Accession.EqualsIgnoreCase(gsp.Accession)).Where(o => o.Database.EqualsIgnoreCase(gsp.Database)).FirstOrDefault();
                            if (p != null)
                            {
                                p.ProteinSequenceInformation = gsp;
                            }
                            else
                            {
                                // A returned protein that matches no component marks the whole
                                // fetch as failed.
                                bSuccess = false;
                                break;
                            }
                        }
                    }
                }

                return bSuccess;
            }

            // Non-Mascot proteins report whether they already hold a sequence.
            return !protein.Sequence.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Quantitation values are also cached against proteins (not shared in results manager), this allows us to clear it
        /// to aid search on results mode
        /// </summary>
        /// <param name="protein">the protein that we need to clear any cached value for</param>
        /// <param name="refresh">if we should refresh immediately</param>
        public static void ClearAnyCachedQuantitationValues(this IPurifierProtein protein, bool refresh = false)
        {
            if (protein != null && protein is QuantitationProtein)
            {
                (protein as QuantitationProtein).ClearQuantitationData(false);
                if (refresh)
                {
                    (protein as QuantitationProtein).RefreshQuantitationData();
                }
            }
        }

        public static List<PurifierProteinMascot> GetPMFMixtureComponents(this PurifierProteinMascot mixture)
        {
            List<PurifierProteinMascot> ps = new List<PurifierProteinMascot>();

            if (mixture.IsPMFMixture)
            {
                for (int componentIndex = 1; componentIndex <= mixture.MascotProtein.getNumComponents(); componentIndex++)
                {
                    PurifierProteinMascot component = mixture.SearchResult.ProteinsManager.GetProtein(mixture.MascotProtein.getComponent(componentIndex));
                    if (component != null)
                    {
                        ps.Add(component);
                    }
                    else
                    {
                        mixture.SearchResult.addError(ErrorCodes_e.ERR_NO_PROTEIN, mixture.MascotProtein.getComponent(componentIndex).getAccession());
                    }
                }
            }

            return ps;
        }

        /// <summary>
        /// Determines if there is mw peptide quant matches for a given impl of IPurifierProtein for quantitation, if it is a quantitation protein
        /// </summary>
        /// <param name="protein">the mascot protein match</param>
        /// <returns></returns>
        public static bool HasPeptideQuantitationMatches(this IPurifierProtein protein)
        {
            if (protein != null && protein is PurifierProteinMascot)
            {
                Search search = (protein as PurifierProteinMascot).SearchResult;

                if (search.QuantitationMethod != null)
                {
                    QuantitationProtein quantProtein = protein is QuantitationProtein ? protein as QuantitationProtein : new QuantitationProtein((protein as PurifierProteinMascot).MascotProtein, search);
                    if (quantProtein != null)
                    {
                        //must be as simple as does it have peptide matches
                        if (search.QuantitationMethod.getProtocol().getAverage() != null)
                        {
                            return true;
                        }
                        else
                        {
                            string[] ratioNames = search.QuantitationResults.GetRatioNames();
                            bool bHasHits = false;
                            // The check does not depend on the ratio index, so the loop only runs
                            // it once per ratio until a hit is found.
                            for (int nRatioNumebr = 0; nRatioNumebr < ratioNames.Length && !bHasHits; nRatioNumebr++)
                            {
                                if (quantProtein.IsMS1Quantitation)
                                {
                                    int nHitNumber = quantProtein.MascotProtein.getHitNumber();
                                    int nMemberNumber = quantProtein.MascotProtein.getMemberNumber();

                                    //1 based
                                    if (search.Ms1Quantitation.getNumMatchesForHit(nHitNumber, nMemberNumber) > 0)
                                    {
                                        bHasHits = true;
                                    }
                                }
                                else
                                {
                                    if (search.Ms2Quantitation.getPeptideQuantKeys(quantProtein.Accession, quantProtein.DB).size() > 0)
                                    {
                                        bHasHits = true;
                                    }
                                }
                            }
                            return bHasHits;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Obtains the ion mobility for a given peptide
        /// </summary>
        /// <param name="peptide">peptide</param>
        /// <param name="manager">the project manager</param>
        /// <param name="takeFromResults">true to take from results, false to take from experiment</param>
        /// <returns>an ion mobility value or null</returns>
        public static double? GetPeptideIonMobility(this IPurifierPeptide peptide, IProjectManager manager, bool takeFromResults = true)
        {
            if (takeFromResults)
            {
                // LoadedSearch is dereferenced before manager is checked for null.
                if (manager.LoadedSearch.ResultHasIonMobility == true)
                {
                    //we need to get the ion mobility from the search results
                    return manager.LoadedSearch.GetQueryIonMobility(peptide.Query);
                }
            }
            else
            {
                if (peptide != null)
                {
                    if (peptide.PeakListId.HasValue && manager != null)
                    {
                        //is this the IMS search?
                        if (manager.GetAllSources().Where(s => s.Format.DoesFormatHaveIonMobility()).Count() > 0)
                        {
                            //find the source
                            IProject project = null;
                            if (manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULTI2)
                            {
                                if (peptide.ProjectIndex.HasValue)
                                {
                                    project = manager.GetProject(peptide.ProjectIndex.Value);
                                }
                            }
                            else
                            {
                                project = manager.Projects.First();
                            }

                            if (project != null && project.HasPeaklists)
                            {
                                PeakLists peaklists = project.PeakLists;
                                if (!peaklists.Loaded)
                                {
                                    peaklists.LoadPeaklists();
                                }

                                // The peptide's peak list id indexes its project's peak lists,
                                // with precursor 1.
                                return peaklists[peptide.PeakListId.Value, 1].PrecursorIonMobility;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns any variable mods in a readable string with mod and residue information
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static string GetReadableVariableModsString(this IPurifierPeptide peptide)
        {
            if (peptide != null && peptide is PurifierPeptideMascot)
            {
                return (peptide as PurifierPeptideMascot).SearchResult.Summary.getReadableVarMods((peptide as PurifierPeptideMascot).Query, (peptide as PurifierPeptideMascot).Rank);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the significance threshold for this peptide
        /// </summary>
        /// <param name="peptide">peptide to get threshold for</param>
        /// <param name="thresholdType">the type of the threshold</param>
        /// <returns>threshold</returns>
        public static double? GetPeptideThreshold(this IPurifierPeptide peptide, ms_mascotresults.THRESHOLD_TYPE thresholdType = ms_mascotresults.THRESHOLD_TYPE.REPORT)
        {
            if (peptide is PurifierPeptideMascot)
            {
                PurifierPeptideMascot mPeptide = (peptide as PurifierPeptideMascot);
                if (mPeptide.SearchResult.Loaded && !(mPeptide.SearchResult.Summary is ms_proteinsummary))
                {
                    // The significance setting is inverted; for example 0.05 becomes 20.
                    double sigSetting = 1.0F / mPeptide.SearchResult.SearchDisplaySettings.SignificanceThreshold;

                    //spectral library searches use non-dynamic thresholds
                    if (peptide.IsSpectralLibraryMatch)
                    {
                        return mPeptide.SearchResult.Summary.getPeptideIdentityThreshold(mPeptide.Query, sigSetting);
                    }
                    else
                    {
                        return mPeptide.SearchResult.Summary.getPeptideThreshold(mPeptide.Query, sigSetting, mPeptide.Rank, thresholdType);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Is this peptide assigned to a project, and if so is it significant in that project
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static bool IsSignificant(this IPurifierPeptide peptide)
        {
            if (peptide != null)
            {
                double? threshold = peptide.GetPeptideThreshold();
                // The ion score must strictly exceed the threshold.
                if (threshold.HasValue && peptide.IonScore != null && peptide.IonScore.Value > threshold.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a string pattern that will uniquely identify the sequence of this peptide, and if it is a mascot peptide any variable modifications will also be included in this pattern
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static string GetPeptideGroupingKey(this IPurifierPeptide peptide)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(peptide.Sequence);
            if (peptide is PurifierPeptideMascot)
            {
                ms_peptide p = ((PurifierPeptideMascot)peptide).MascotPeptide;
                // Mod strings are added so the same sequence with different mods groups apart.
                builder.AppendFormat(":{0}:{1}:{2}", p.getVarModsStr(), p.getSummedModsStr(), p.getComponentStr());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the rank that should be used to display to the user
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static int? GetPrettyRank(this IPurifierPeptide peptide)
        {
            if (peptide is PurifierPeptideMascot)
            {
                return (peptide as PurifierPeptideMascot).MascotPeptide.getPrettyRank();
            }
            return null;
        }

        /// <summary>
        /// Is the given residue of this peptide modified?
        /// </summary>
        /// <param name="peptide">peptide to check</param>
        /// <param name="residue">residue index</param>
        /// <returns>true if the given residue is modified</returns>
        public static bool IsResidueIT_Modified(this IPurifierPeptide peptide, int residue)
        {
            if (peptide is PurifierPeptideMascot)
            {
                string summedMod = (peptide as PurifierPeptideMascot).MascotPeptide.getVarModsStr();
                string localModStr = (peptide as PurifierPeptideMascot).MascotPeptide.getLocalModsStr();
                if (localModStr.IsNullOrWhiteSpace())
                {
                    localModStr = summedMod;
                }
                // The residue index includes the terminal positions around the sequence.
                if (residue >= 0 && residue < summedMod.Length)
                {
                    return summedMod[residue] != '0' || localModStr[residue] != '0';
                }
            }
            else if (peptide is PurifierPeptideInternal)
            {
                PurifierPeptideInternal internalPeptide = peptide as PurifierPeptideInternal;
                // Internal peptides use 0 for the N-terminus and length plus 1 for the C-terminus.
                int length = internalPeptide.Sequence.Length; //residue + 2
                if (residue >= 0 && residue <= length + 1)
                {
                    if (residue == 0)
                    {
                        //N-Term
                        return !internalPeptide.InternalPeptide.NTermModification.IsNullOrWhiteSpace();
                    }
                    else if (residue == length + 1)
                    {
                        //C-Term
                        return !internalPeptide.InternalPeptide.CTermModification.IsNullOrWhiteSpace();
                    }
                    else
                    {
                        return internalPeptide.InternalPeptide.ModMap.IsResidueModified(residue);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a readable name of the loop link modification, at the given 1 based residue
        /// </summary>
        /// <param name="match">the match</param>
        /// <param name="residue">a residue</param>
        /// <returns></returns>
        public static string GetReadableLoopLinkModification(this ICrossLinkMatch match, int residue)
        {
            StringBuilder builder = new StringBuilder();
            if (match != null)
            {
                if (match.IsLooplink)
                {
                    if (match.IsResidueLoopLinkStart(residue) || match.IsResidueLoopLinkEnd(residue))
                    {
                        ms_linker_site linkerSite = match.GetLoopLinkSite(residue);
                        if (linkerSite != null)
                        {
                            ms_modification mod = null;
                            if (match.IsResidueLoopLinkStart(residue))
                            {
                                mod = match.GetMonoLinkModification(residue);
                            }
                            else
                            {
                                //we can look up from end
                                mod = match.GetMonoLinkModification(residue == linkerSite.getSiteFrom() ? linkerSite.getSiteTo() : linkerSite.getSiteFrom());
                            }
                            if (mod != null)
                            {
                                char residueBefore = '_';
                                char residueAfter = '_';
                                if (match is IPurifierPeptide)
                                {
                                    string seq = (match as IPurifierPeptide).Sequence;
                                    // Sites are one based; a site outside the sequence leaves '_'.
                                    if (linkerSite.getSiteFrom() > 0)
                                    {
                                        residueBefore = seq[linkerSite.getSiteFrom() - 1];
                                    }
                                    if (linkerSite.getSiteTo() <= seq.Length)
                                    {
                                        residueAfter = seq[linkerSite.getSiteTo() - 1];
                                    }
                                }
                                builder.AppendFormat("{0}{1} <-{2}-> {3}{4}", residueBefore, linkerSite.getSiteFrom(), mod.getTitle(), residueAfter, linkerSite.getSiteTo());
                            }
                        }
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts a PurifierResidue into the legacy PurifierAminoAcid
        /// </summary>
        /// <param name="residue">the residue to convert</param>
        /// <returns>converted PurifierAminoAcid or null</returns>
        public static PurifierAminoAcid ToPurifierAminoAcid(this PurifierResidue residue)
        {
            if (residue != null)
            {
                return new PurifierAminoAcid
                {
                    MonoMass = residue.MassMono,
                    AvgMass = residue.MassAvg,
                    LongName = residue.Title,
                    Residue = residue.Residue,
                };
            }
            return null;
        }

        /// <summary>
        /// Is the passed in residue IS not undefined, i.e. IL or QK
        /// </summary>
        /// <param name="residue">residue</param>
        /// <returns>tru if IS not in IL|QK</returns>
        public static bool IsAmbiguous(this PurifierResidue residue)
        {
            // A null residue counts as ambiguous.
            return residue == null || ResidueResources.IDS_AMBIGUITY_RESIDUES.Contains(residue.Residue);
        }

        /// <summary>
        /// Is the passed in residue IS defined and IS not undefined, i.e. IL or QK
        /// </summary>
        /// <param name="residue">residue</param>
        /// <returns>true if IS defined and IS not in IL|QK</returns>
        public static bool IsValidAndUnambiguousResidue(this PurifierResidues residues, char residue)
        {
            //non-sequence tags pass in anything
            if (residues != null)
            {
                var residueObj = residues.GetResidue(residue.ToString());
                return residueObj != null && !residueObj.IsAmbiguous();
            }

            //sequence tags are guaranted one of RESIDUES
            return false;
        }

        /// <summary>
        /// Converts a PurifierAminoAcid into the PurifierResidue
        /// </summary>
        /// <param name="aa">the residue to convert</param>
        /// <returns>converted PurifierResidue or null</returns>
        public static PurifierResidue ToPurifierResidue(this PurifierAminoAcid aa)
        {
            if (aa != null)
            {
                return new PurifierResidue(aa.Residue, aa.LongName, aa.MonoMass, aa.AvgMass);
            }
            return null;
        }

        /// <summary>
        /// Compact and change hte sequence tag into a MSBlast compatible
        /// query string
        /// </summary>
        /// <param name="tag">tag to convert</param>
        /// <returns>query string or empty</returns>
        public static string ToMSBlastQueryString(this PurifierSequenceTag tag)
        {
            return DoToMSBlastQueryString(tag, null);
        }

        /// <summary>
        /// Compact and change hte sequence tag into a MSBlast compatible
        /// query string
        /// </summary>
        /// <param name="combs">combinations to convert</param>
        /// <returns>query string or empty</returns>
        public static string ToMSBlastQueryString(this PurifierDenovoCombs combs)
        {
            return DoToMSBlastQueryString(null, combs);
        }

        /// <summary>
        /// Compact and change hte sequence tag into a MSBlast compatible
        /// query string
        /// </summary>
        /// <param name="tag">tag to convert</param>
        /// <param name="combs">combinations to convert</param>
        /// <returns>query string or empty</returns>
        private static string DoToMSBlastQueryString(PurifierSequenceTag tag, PurifierDenovoCombs combs)
        {
            //47,I2L2
            //61,I2L2
            //58,oxidation_I2L2
            //74,oxidation_I2L2
            //90,oxidation_I2L2
            //106,oxidation_I2L2

            int count = 0;
            if (tag != null)
            {
                count = tag.Count;
            }
            else if (combs != null)
            {
                count = combs.Count;
            }

            //no query strings in this tag at this charge
            if (count == 0)
            {
                return string.Empty;
            }

            UniqueStrings[] us = new UniqueStrings[count];

            //we have an identified tag, so get the query string
            for (int tagIndex = 0; tagIndex < count; tagIndex++)
            {
                if (us[tagIndex] == null)
                {
                    //lazy allocation
                    us[tagIndex] = new UniqueStrings();
                }

                PurifierSequence seq = null;
                if (tag != null)
                {
                    seq = tag[tagIndex];
                }
                else
                {
                    seq = combs.GetItem(tagIndex).Sequence;
                }

                seq.ApplyCompactRule("Q", "K", "Z").ApplyCompactRule("I", "L", "L").ConvertSequenceToStringList(us[tagIndex]);
            }

            return us.ToString(count);
        }

        /// <summary>
        /// Convert a tag string into a full string
        /// </summary>
        /// <param name="strings">the array of hashes</param>
        /// <param name="count">the size of this array</param>
        /// <returns>the big query string</returns>
        private static string ToString(this UniqueStrings[] strings, int count)
        {
            UniqueStrings tagStrings = new UniqueStrings();
            GenerateCombinations(strings, count, tagStrings);

            // Each combination is written forwards and reversed, each followed by '-', after a
            // leading '-'.
            StringBuilder builder = new StringBuilder("-");
            for (int tagIndex = 0; tagIndex < tagStrings.Count; tagIndex++)
            {
                string tagString = tagStrings[tagIndex];

                builder.AppendFormat("{0}-", tagString);
                //11122212-21122211-
                builder.AppendFormat("{0}-", tagString.Reverse());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Checks a modified and unmodified tag for any shared residues
        /// </summary>
        /// <param name="modification"></param>
        /// <param name="modification2">the unmodified</param>
        /// <returns>true if any shared residues</returns>
        public static bool HaveSharedResidues(this PurifierModification modification, PurifierModification modification2)
        {
            List<char> residues = modification.ModifiedResidues;
            List<char> residues2 = modification2.ModifiedResidues;

            foreach (char residue in residues)
            {
                if (residues2.Contains(residue))
                {
                    return true;
                }
            }
            return false;
        }

        #region DistillerApi specific extensions

        /// <summary>
        /// Converts the passed in PurifierSequence into a string list of it as unique method
        /// </summary>
        /// <param name="seq">sequence to convert</param>
        /// <param name="list">list that this sequence should be converted to</param>
        public static void ConvertSequenceToStringList(this PurifierSequence seq, UniqueStrings list)
        {
            int nSequences = seq.Count;

            #region Calculate Number Of Possibilities
            int nIL = 0;
            // Each sequence adds its length factorial; for example lengths 2 and 2 give 4.
            for (int nQIndex = 0; nQIndex < nSequences; nQIndex++)
            {
                string pureSeq = seq[nQIndex].Sequence;
                int nLocalIL = 1;
                for (int I = 1; I <= pureSeq.Length; I++)
                {
                    nLocalIL = I * nLocalIL;
                }
                nIL += nLocalIL;
            }
            #endregion //Calculate Number Of Possibilities

            // Above 4 possibilities, sequences longer than one residue are replaced by 'x'
            // repeated to their length.
            if (nIL > 4)
            {
                //way to many - not sure why this happens, no charges 6,7,8 data with IL test sequnce
                //behaviour is probably incorrect, should we create two lists out in the query later?
                for (int nQIndex = 0; nQIndex < nSequences; nQIndex++)
                {
                    string pureSeq = seq[nQIndex].Sequence;
                    if (pureSeq.Length == 1)
                    {
                        list.Add(pureSeq);
                    }
                    else
                    {
                        string bulk = new string('x', pureSeq.Length);
                        list.Add(bulk);
                    }
                }
                return;
            }

            for (int nQIndex = 0; nQIndex < nSequences; nQIndex++)
            {
                list.Add(seq[nQIndex].Sequence);
            }
        }

        /// <summary>
        /// Generate all the combnations for a UniqueStrings array
        /// </summary>
        /// <param name="strings"></param>
        /// <param name="count"></param>
        /// <param name="allCombinations"></param>
        /// <param name="index"></param>
        /// <param name="seq"></param>
        internal static void GenerateCombinations(this UniqueStrings[] strings, int count, UniqueStrings allCombinations, int index = 0, string seq = "")
        {
            UniqueStrings item = strings[index];
            for (int i = 0; i < item.Count; i++)
            {
                UniqueStrings list = UniqueStrings.CreateCombinations(item[i]);
                for (int j = 0; j < list.Count; j++)
                {
                    string s1s1 = list[j];
                    // At the last position the built string is stored; otherwise recursion appends
                    // the next position's choices.
                    if (index == count - 1)
                    {
                        allCombinations.Add(seq + s1s1);
                    }
                    else
                    {
                        GenerateCombinations(strings, count, allCombinations, index + 1, seq + s1s1);
                    }
                }
            }
        }

        /// <summary>
        /// Creates and initialises a MDRO Project Manager from this environment, or null if this environment is null
        /// Remember dispose the result after using it
        /// </summary>
        /// <param name="environment"></param>
        /// <returns>initialised MDRO Project Manager or null</returns>
        public static MDROProjectManager CreateMDROProjectManager(this MdroEnvironment environment)
        {
            if (environment != null)
            {
                MDROProjectManager newManager = new MDROProjectManager();
                newManager.Session = environment.GetAgent();
                return newManager;
            }

            return null;
        }

        /// <summary>
        /// Creates and initialises a MDRO Data Source Manager from this environment, or null if this environment is null
        /// Remember dispose the result after using it
        /// </summary>
        /// <param name="environment"></param>
        /// <returns>initialised Data Source Manager or null</returns>
        public static DataSourceCollection CreateMDRODataSourceCollection(this MdroEnvironment environment)
        {
            if (environment != null)
            {
                DataSourceCollection newManager = new DataSourceCollection();
                newManager.Session = environment.GetAgent();
                return newManager;
            }

            return null;
        }

        /// <summary>
        /// Initialises a MDRO Distiller from this environment, or null if this environment is null
        /// Remember dispose the result after using it
        /// </summary>
        /// <param name="environment"></param>
        /// <returns>initialised Distiller or null</returns>
        public static Distiller CreateDistiller(this MdroEnvironment environment)
        {
            if (environment != null)
            {
                Distiller managerAgent = new Distiller();
                managerAgent.Session = environment.GetAgent();

                return managerAgent;
            }
            return null;
        }

        /// <summary>
        /// Creates a standard DNGT Purifier sequence.  For dislaying purposes
        /// we omit JOU
        /// </summary>
        /// <param name="config">the config from the results should be used</param>
        /// <returns>the sequence or null</returns>
        public static PurifierSequence CreateStandard(this MascotConfigFiles config)
        {
            PurifierSequence result = new PurifierSequence();

            bool bUseUmod = config.UmodFile != null && config.UmodFile.isValid();

            StringBuilder removes = new StringBuilder();

            //if we are disabling amino acids due to options, please do so here, IS does not make sense as a DNgT code
            removes.Append("XBZ");
            if (config.DistillerData != null)
            {
                if (!config.DistillerData.DenovoTagPrefs.Parameters.IsUseJCode)
                {
                    removes.Append("J");
                }

                if (!config.DistillerData.DenovoTagPrefs.Parameters.IsUseOCode)
                {
                    removes.Append("O");
                }

                if (!config.DistillerData.DenovoTagPrefs.Parameters.IsUseUCode)
                {
                    removes.Append("U");
                }
            }

            string removeString = removes.ToString();

            //lookup for single amino acid full names when not using umod.xml - mascot's generated DAT files do not have
            Dictionary<char, string> longNames = new Dictionary<char, string>
            {
                {'G', "Glycine"},
                {'A', "Alanine"},
                {'S', "Serine"},
                {'P', "Proline"},
                {'V', "Valine"},
                {'T', "Threonine"},
                {'C', "Cysteine"},
                {'I', "Isoleucine"},
                {'L', "Leucine"},
                {'N', "Asparagine"},
                {'D', "Aspartic Acid"},
                {'Q', "Glutamine"},
                {'K', "Lysine"},
                {'E', "Glutamic Acid"},
                {'M', "Methionine"},
                {'H', "Histidine"},
                {'F', "Phenylalanine"},
                {'R', "Arginine"},
                {'Y', "Tyrosine"},
                {'W', "Tryptophan"}
            };

            if (bUseUmod)
            {
                for (int aa = 0; aa < config.UmodFile.getNumberOfAminoAcids(); aa++)
                {
                    ms_umod_aminoacid residue = config.UmodFile.getAminoAcidByNumber(aa);

                    //must be residue and not N- or C-Term etc.?
                    if (residue.getTitle()[0] >= 'A' && residue.getTitle()[0] <= 'Z' &&
                        residue.getTitle().Length == 1 &&
                        !removeString.Contains(residue.getTitle()[0]))
                    {
                        PurifierAminoAcids aaChars = new PurifierAminoAcids();

                        //need to recreate something of an AminoAcid structure with its
                        //name and masses
                        PurifierAminoAcid mascotAminoAcid = new PurifierAminoAcid();
                        mascotAminoAcid.MonoMass = residue.getMonoMass();
                        mascotAminoAcid.AvgMass = residue.getAvgeMass();
                        mascotAminoAcid.Residue = residue.getTitle();
                        mascotAminoAcid.LongName = residue.getFullName();

                        aaChars.Add(mascotAminoAcid);
                        result.AddToBack(aaChars);
                    }
                }
            }
            else
            {
                for (char aa = 'A'; aa <= 'Z'; aa++)
                {
                    if (!removeString.Contains(aa))
                    {
                        PurifierAminoAcids aaChars = new PurifierAminoAcids();

                        //need to recreate something of an AminoAcid structure with its
                        //name and masses
                        PurifierAminoAcid mascotAminoAcid = new PurifierAminoAcid();
                        mascotAminoAcid.MonoMass = config.Masses.getResidueMass(MASS_TYPE.MONOISOTOPIC, aa);
                        mascotAminoAcid.AvgMass = config.Masses.getResidueMass(MASS_TYPE.AVERAGE, aa);
                        // Letters without an entry use the letter itself as their long name.
                        mascotAminoAcid.LongName = longNames.ContainsKey(aa) ? longNames[aa] : aa.ToString();
                        mascotAminoAcid.Residue = aa.ToString();

                        aaChars.Add(mascotAminoAcid);
                        result.AddToBack(aaChars);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts the source from a any quantitation match
        /// </summary>
        /// <param name="quantMatch">quant match</param>
        /// <returns>source or null</returns>
        public static ISource[] GetSource(this IQuantitationPeptideMatch quantMatch)
        {
            if (quantMatch != null)
            {
                //Memory efficientness is downgraded for those results that require contextual information
                if (quantMatch is MemoryEfficientReplicateQuantMatch)
                {
                    MemoryEfficientReplicateQuantMatch reduced = (MemoryEfficientReplicateQuantMatch)quantMatch;
                    // The array is sized to the files matched; slots stay null when a source
                    // cannot be resolved.
                    ISource[] sources = new ISource[reduced.NumberOfFilesMatched];

                    //extract out the file ids
                    int sourceIndex = 0;
                    for (int componentIndex = 0; componentIndex < reduced.ComponentsCount; componentIndex++)
                    {
                        ms_quant_component quantComponent = quantMatch.Search.QuantitationMethod.getComponentByName((quantMatch as MS1QuantMatch).GetComponent(componentIndex).Component.getComponent());

                        foreach (int fIndex in (quantMatch as MS1QuantMatch).GetComponent(componentIndex).IdentifiedFileIndexes)
                        {
                            //note we need to lookup the source index in the ms_quat_method managed object not locally
                            if (quantMatch.Search.QuantitationResults.TryGetReplicateComponentSource((quantMatch as MS1QuantMatch).GetComponent(componentIndex).Component.getComponent(), quantComponent.GetIndexFromFileIndex(fIndex), out sources[sourceIndex]))
                            {
                                sourceIndex++;
                            }
                        }
                    }
                    return sources;
                }
                else if (quantMatch is MS1QuantMatch)
                {
                    return new ISource[] { quantMatch.Search.ProjectManager.GetDataSource((quantMatch as MS1QuantMatch).QuantMatch.getDataSourceId()) };
                }
                else if (quantMatch is PurifierPeptideMascot)
                {
                    //we need to use special project indexes for 3D (1 project) and for auto diap (multiple projects)
                    if ((quantMatch as PurifierPeptideMascot).ProjectIndex != null)
                    {
                        PurifierPeptideMascot mPeptide = (quantMatch as PurifierPeptideMascot);
                        return new ISource[] 
                        { 
                            mPeptide.SearchResult.ProjectManager.GetProject(mPeptide.ProjectIndex.Value).Sources.First() 
                        };
                    }
                    else
                    {
                        return new ISource[] { 
                            quantMatch.Search.GetPeakListForPeptide((quantMatch as PurifierPeptideMascot).MascotPeptide).PurifierScans[0].Source
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the source from a any quantitation match
        /// </summary>
        /// <param name="quantMatch">quant match</param>
        /// <returns>source or null</returns>
        public static ISource GetLoadedSource(this MemoryEfficientReplicateQuantMatch quantMatch)
        {
            if (quantMatch != null && quantMatch.IsSourceLoaded)
            {
                foreach (ISource source in quantMatch.GetSource())
                {
                    if (source.IsLoaded)
                    {
                        return source; //done-- the first loaded file
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the active tags
        /// </summary>
        /// <param name="tags">the tags</param>
        /// <returns>convenience count</returns>
        public static int GetActiveCount(this ms_sequencetags tags)
        {
            if (tags != null)
            {
                return tags.Where(t => !t.IsDelete).Count();
            }

            return 0;
        }

        /// <summary>
        /// Returns the blast query built from only this tag
        /// </summary>
        /// <param name="tag">the tag</param>
        /// <param name="peakList">the peak list</param>
        /// <returns>the query</returns>
        public static MGFSequenceTagsQuery ToMGFTagQuery(this ms_sequencetag tag, PeakList peakList)
        {
            if (tag != null && peakList != null)
            {
                MGFSequenceTagsQuery result = new MGFSequenceTagsQuery(peakList);

                List<PurifierSequenceTag> results = tag.CalculateSequenceTag(peakList);
                if (results.Count > 0)
                {
                    foreach (PurifierSequenceTag seqtag in results)
                    {
                        result.AddSequenceTag(seqtag, tag.PrecursorCharge);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Determines if this spectrum is valid by running construction logic
        /// </summary>
        /// <param name="spectrumSource">spectra to use</param>
        /// <returns>true iff can construct valid</returns>
        public static bool IsValid(this ISpectrumSource spectrumSource)
        {
            try
            {
                if (spectrumSource.ToSpectrum() != null)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compare two mass mark layouts to determine whether they are equal
        /// </summary>
        /// <param name="layout">first instance</param>
        /// <param name="source">second instance</param>
        /// <returns>true iff they are equal</returns>
        public static bool CheckEquality(this MassMarkLayout layout, MassMarkLayout source)
        {
            //probably match the methods as they implicitly copy one set of preferences to another
            int i = 1;
            // Each mismatch clears the bit, so the result is true only if all fields are equal.
            i &= (layout.Bar == source.Bar) ? 1 : 0;
            i &= (layout.BarColour == source.BarColour) ? 1 : 0;
            i &= (layout.BarHeight == source.BarHeight) ? 1 : 0;
            i &= (layout.BarHeightMode == source.BarHeightMode) ? 1 : 0;
            i &= (layout.Orientation == source.Orientation) ? 1 : 0;
            i &= (layout.Shape == source.Shape) ? 1 : 0;
            i &= (layout.ShapeColour == source.ShapeColour) ? 1 : 0;
            i &= (layout.ShapeHeight == source.ShapeHeight) ? 1 : 0;
            i &= (layout.ShapeHeightMode == source.ShapeHeightMode) ? 1 : 0;

            return (i & 1) == 1;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">object destination</param>
        /// <param name="source">source object with ClrScan settings</param>
        public static void CopyFrom(this ScanOptions prefs, ScanOptions source)
        {
            prefs.AutoArrange = source.AutoArrange;
            prefs.ChargeDistance = source.ChargeDistance;
            prefs.ChargeTicks = source.ChargeTicks;
            prefs.ClrBackground = source.ClrBackground;
            prefs.ClrChargeState = source.ClrChargeState;
            prefs.ClrDistance = source.ClrDistance;
            prefs.ClrGrid = source.ClrGrid;
            prefs.ClrScan = source.ClrScan;
            prefs.ClrText = source.ClrText;
            prefs.DrawMethod = source.DrawMethod;
            prefs.MaxCharge = source.MaxCharge;
            prefs.OverView = source.OverView;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">object destination</param>
        /// <param name="source">source object with ClrScan settings</param>
        public static void CopyFrom(this GeneralPreferences prefs, GeneralPreferences source)
        {
            prefs.AutoArrange = source.AutoArrange;
            prefs.ClrModResidues = source.ClrModResidues;
            prefs.ClrResidues = source.ClrResidues;
            prefs.FontSize = source.FontSize;
            prefs.MaxThread = source.MaxThread;
            prefs.NumDeciScan = source.NumDeciScan;
            prefs.NumDeciTable = source.NumDeciTable;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">object destination</param>
        /// <param name="source">source object with ClrTic settings</param>
        public static void CopyFrom(this TicOptions prefs, TicOptions source)
        {
            prefs.AutoArrange = source.AutoArrange;
            prefs.ClrBackground = source.ClrBackground;
            prefs.ClrCursor = source.ClrCursor;
            prefs.ClrGrid = source.ClrGrid;
            prefs.ClrScan = source.ClrScan;
            prefs.ClrText = source.ClrText;
            prefs.CursorStyle = source.CursorStyle;
            prefs.DrawMethod = source.DrawMethod;
            prefs.InterpolateCalibScans = source.InterpolateCalibScans;
            prefs.InterpolateDepScans = source.InterpolateDepScans;
            prefs.OverView = source.OverView;
            prefs.Spots = source.Spots;
            prefs.Units = source.Units;
            prefs.Units2 = source.Units2;
        }

        /// <summary>
        /// Retrieve the selected database names from this search options.  The Database property
        /// is a csv list of enteries.
        /// </summary>
        /// <param name="options"></param>
        /// <returns>List of database names, or an empty list if only Null DB is configured</returns>
        public static List<string> GetSelectedDatabases(this SearchOptions options)
        {
            return options.Database.SplitCSV().ToList();
        }

        /// <summary>
        /// Stores the selected database names within this options object.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="selectedDatabases"></param>
        public static void SetSelectedDatabases(this SearchOptions options, List<string> selectedDatabases)
        {
            options.Database = selectedDatabases.ToDelimitedString(",");
        }

        /// <summary>
        /// Sets the Fixed and Variable Modifications to be searched for
        /// </summary>
        /// <param name="options"></param>
        /// <param name="fixedMods"></param>
        /// <param name="varMods"></param>
        public static void SetSelectedModifications(this SearchOptions options, List<string> fixedMods, List<string> varMods)
        {
            options.Modifications.Clear();

            if (fixedMods != null)
            {
                foreach (string mod in fixedMods)
                {
                    options.Modifications.Add(new Tuple<string, bool>(mod, true));
                }
            }

            if (varMods != null)
            {
                foreach (string mod in varMods)
                {
                    options.Modifications.Add(new Tuple<string, bool>(mod, false));
                }
            }
        }

        /// <summary>
        /// Returns the DB Mascot URL argument (a comma separated list)
        /// </summary>
        /// <param name="preferences"></param>
        /// <returns></returns>
        public static string GetDatabaseURLArgument(this MascotSearchPreferences preferences)
        {
            if (preferences != null && preferences.SearchOptions != null && !preferences.SearchOptions.Database.IsNullOrWhiteSpace())
            {
                return string.Format("DB={0}", preferences.SearchOptions.Database);
            }

            return string.Empty;
        }

        /// <summary>
        /// Return Mascot URL argument for fixed modifications
        /// </summary>
        /// <param name="preferences"></param>
        /// <returns></returns>
        public static string GetFixedModsURLArgument(this MascotSearchPreferences preferences)
        {
            if (preferences != null && preferences.SearchOptions != null)
            {
                var fixedMods = preferences.SearchOptions.GetFixedModifications();
                if (fixedMods != null && fixedMods.Count > 0)
                {
                    string modsString = String.Join(",", fixedMods);
                    if (!modsString.IsNullOrWhiteSpace())
                    {
                        return string.Format("MODS={0}", modsString);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Return Mascot URL argument for variable modifications
        /// </summary>
        /// <param name="preferences"></param>
        /// <returns></returns>
        public static string GetVariableModsURLArgument(this MascotSearchPreferences preferences)
        {
            if (preferences != null && preferences.SearchOptions != null)
            {
                var variableMods = preferences.SearchOptions.GetVariableModifications();
                if (variableMods != null && variableMods.Count > 0)
                {
                    string modsString = String.Join(",", variableMods);
                    if (!modsString.IsNullOrWhiteSpace())
                    {
                        return string.Format("IT_MODS={0}", modsString);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">the destination preferences</param>
        /// <param name="source">the source to copy from</param>
        public static void CopyFrom(this MascotSearchPreferences prefs, MascotSearchPreferences source)
        {
            prefs.ReportTop = source.ReportTop;

            if (prefs.ImportOptions == null)
            {
                prefs.ImportOptions = new MascotImportOptions();
            }

            prefs.ImportOptions.AllChargeStatesThreshold = source.ImportOptions.AllChargeStatesThreshold;
            prefs.ImportOptions.ErrTolPeptide = source.ImportOptions.ErrTolPeptide;
            prefs.ImportOptions.FirstTime = source.ImportOptions.FirstTime;
            prefs.ImportOptions.IonScoreCutOff = source.ImportOptions.IonScoreCutOff;
            prefs.ImportOptions.IsolatedPrecursorThreshold = source.ImportOptions.IsolatedPrecursorThreshold;
            prefs.ImportOptions.LoadUnassignedList = source.ImportOptions.LoadUnassignedList;
            prefs.ImportOptions.MatchedRho = source.ImportOptions.MatchedRho;
            prefs.ImportOptions.MaxXICWidthThreshold = source.ImportOptions.MaxXICWidthThreshold;
            prefs.ImportOptions.Percolator = source.ImportOptions.Percolator;
            prefs.ImportOptions.ProteinGrouping = source.ImportOptions.ProteinGrouping;
            prefs.ImportOptions.QuantMethod = source.ImportOptions.QuantMethod;
            prefs.ImportOptions.ReportTop = source.ImportOptions.ReportTop;
            prefs.ImportOptions.RequireBoldRed = source.ImportOptions.RequireBoldRed;
            prefs.ImportOptions.ScoreExpectCutOff = source.ImportOptions.ScoreExpectCutOff;
            prefs.ImportOptions.ScoringType = source.ImportOptions.ScoringType;
            prefs.ImportOptions.ShowSameset = source.ImportOptions.ShowSameset;
            prefs.ImportOptions.ShowSamesetFamily = source.ImportOptions.ShowSamesetFamily;
            prefs.ImportOptions.ShowSubset = source.ImportOptions.ShowSubset;
            prefs.ImportOptions.ShowSubsetFamily = source.ImportOptions.ShowSubsetFamily;
            prefs.ImportOptions.SignificanceThreshold = source.ImportOptions.SignificanceThreshold;
            prefs.ImportOptions.SimpleRatio = source.ImportOptions.SimpleRatio;
            prefs.ImportOptions.XICSmooth = source.ImportOptions.XICSmooth;
            prefs.ImportOptions.XICThreshold = source.ImportOptions.XICThreshold;

            if (prefs.SearchOptions == null)
            {
                prefs.SearchOptions = new SearchOptions();
            }

            prefs.SearchOptions.CopyFrom(source.SearchOptions);
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this MassDeltaOptions prefs, MassDeltaOptions source)
        {
            prefs.Deltas = new List<Tuple<string, double>>();
            if (source.Deltas != null)
            {
                foreach (Tuple<string, double> m in source.Deltas)
                {
                    prefs.AddMassDelta(m.Item2, (m.Item1.IsNullOrWhiteSpace() ? "" : m.Item1));
                }
            }
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this PeakListFormatPreferences prefs, PeakListFormatPreferences source)
        {
            prefs.IncScanLabel = source.IncScanLabel;
            prefs.IncScanName = source.IncScanName;
            prefs.MassTypeFragment = source.MassTypeFragment;
            prefs.MassTypePMF = source.MassTypePMF;
            prefs.MGFUserParams = source.MGFUserParams;
            prefs.MultiplePrecursors = source.MultiplePrecursors;
            prefs.OutputInstrument = source.OutputInstrument;
            prefs.OutputInstrumentChoice = source.OutputInstrumentChoice;
            prefs.OutputInstrumentDissType = source.OutputInstrumentDissType;
            prefs.ProcOptHeader = source.ProcOptHeader;
            prefs.SinglePeakList = source.SinglePeakList;
            prefs.TitleIncludePSICSV = source.TitleIncludePSICSV;
            prefs.UseSNRatioAsIntensity = source.UseSNRatioAsIntensity;
            prefs.OutputIonMobility = source.OutputIonMobility;
            prefs.OutputFragmentCharge = source.OutputFragmentCharge;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this DenovoTagPreferences prefs, DenovoTagPreferences source)
        {
            prefs.Parameters.CopyFrom(source.Parameters);
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this DigestPreferences prefs, DigestPreferences source)
        {
            prefs.Charges = source.Charges;
            prefs.ClrLine = source.ClrLine;
            prefs.ClrPeak = source.ClrPeak;
            prefs.SearchOptions.CopyFrom(source.SearchOptions);
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this FragmentationPreferences prefs, FragmentationPreferences source)
        {
            prefs.ClrCTerm = source.ClrCTerm;
            prefs.ClrNTerm = source.ClrNTerm;
            prefs.FragmentationOptions.CopyFrom(source.FragmentationOptions);
            prefs.Label = source.Label;
            prefs.MMLayout.Bar = source.MMLayout.Bar;
            prefs.MMLayout.BarColour = source.MMLayout.BarColour;
            prefs.MMLayout.BarHeight = source.MMLayout.BarHeight;
            prefs.MMLayout.BarHeightMode = source.MMLayout.BarHeightMode;
            prefs.MMLayout.Orientation = source.MMLayout.Orientation;
            prefs.MMLayout.Shape = source.MMLayout.Shape;
            prefs.MMLayout.ShapeColour = source.MMLayout.ShapeColour;
            prefs.MMLayout.ShapeHeight = source.MMLayout.ShapeHeight;
            prefs.MMLayout.ShapeHeightMode = source.MMLayout.ShapeHeightMode;
            prefs.Tooltip = source.Tooltip;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this GlobalOptions prefs, GlobalOptions source)
        {
            prefs.AnalysisBar = source.AnalysisBar;
            prefs.Calculator = source.Calculator;
            prefs.DatasetExp = source.DatasetExp;
            prefs.LargeIcons = source.LargeIcons;
            prefs.PeaklistBar = source.PeaklistBar;
            prefs.SpectrumBar = source.SpectrumBar;
            prefs.StatusBar = source.StatusBar;
            prefs.ToolBar = source.ToolBar;
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this QuantitationTableOptions prefs, QuantitationTableOptions source)
        {
            prefs.Columns = new List<bool>();
            foreach (bool c in source.Columns)
            {
                prefs.Columns.Add(c);
            }
        }

        /// <summary>
        /// Copy settings from source into this object, overriding existing ones
        /// </summary>
        /// <param name="prefs">destination</param>
        /// <param name="source">source object</param>
        public static void CopyFrom(this quasanix.purifier_api.distillerdata.ProcessingOptions prefs, quasanix.purifier_api.distillerdata.ProcessingOptions source)
        {
            prefs.Associations = new List<ProcOptList>();

            foreach (ProcOptList m in source.Associations)
            {
                ProcOptList n = new ProcOptList();
                prefs.Associations.Add(n);

                n.MDROtype = m.MDROtype;
                foreach (ProcOptEntry e in m)
                {
                    ProcOptEntry value = new ProcOptEntry();
                    value.Default = e.Default;
                    value.File = e.File;
                    value.UserName = e.UserName;
                    n.Add(value);
                }
            }
        }

        /// <summary>
        /// Copy settings from source into this class, overriding any existing ones
        /// </summary>
        /// <param name="servers">destination</param>
        /// <param name="source">source servers</param>
        public static void CopyFrom(this BlastServerOptions servers, BlastServerOptions source)
        {
            //first clear this options
            servers.Clear();

            //then add new ones
            foreach (BlastServer m in source)
            {
                if (m != null)
                {
                    BlastServer t = new BlastServer(m);
                    servers.Add(t);
                    if (m == source.DefaultServer)
                    {
                        servers.DefaultServer = t;
                    }
                }
            }
        }

        /// <summary>
        /// Copy settings from source into this class, overriding any existing ones
        /// </summary>
        /// <param name="servers">destination</param>
        /// <param name="source">source servers</param>
        public static void CopyFrom(this MSBlastServerOptions servers, MSBlastServerOptions source)
        {
            //first clear this options
            servers.Clear();

            //then add new ones
            foreach (MSBlastServer m in source)
            {
                if (m != null)
                {
                    MSBlastServer t = new MSBlastServer(m);
                    servers.Add(t);
                    if (m == source.DefaultServer)
                    {
                        servers.DefaultServer = t;
                    }
                }
            }
        }

        /// <summary>
        /// Copy settings from source into this class, overriding any existing ones
        /// </summary>
        /// <param name="servers">destination</param>
        /// <param name="source">source servers</param>
        public static void CopyFrom(this MascotServers servers, MascotServers source)
        {
            //first clear this options
            servers.Clear();

            //then add new ones
            foreach (MascotServer m in source)
            {
                if (m != null)
                {
                    MascotServer t = new MascotServer(m);
                    servers.Add(t);
                    if (m == source.DefaultServer)
                    {
                        servers.SetDefaultServer(t);
                    }
                }
            }
        }

        #endregion DistillerApi specific extensions

        #region Silverlight compatible extensions

        /// <summary>
        /// Bins the mover Z values of this spectrum given the boundaries calculated by the bin size
        /// </summary>
        /// <param name="spectrum">spectrum containing data to bin</param>
        /// <param name="binSize">the size of the bins</param>
        /// <returns>pseudo-histogram - list of values with ordinates going up in binSize</returns>
        public static List<double> BinMoverZ(this quasanix.purifier_api.Spectrum spectrum, double binSize)
        {
            List<double> results = new List<double>();

            //code assumes output compatible with R/VB, not sure whether this assumption is correct
            if (spectrum != null)
            {
                double minX = 0;
                int i = 0;
                // The array is read once to avoid repeated remote access.
                double[,] values = spectrum.MdroSpectrum._XYValues;//careful of the ref remoting object - as i am accessing the array i do not want to remoting!
                int low = values.GetLowerBound(0);
                // high is the element count of the first dimension.
                int high = values.GetUpperBound(0) - low + 1;

                bool finished = false;
                while (!finished)
                {
                    double binValue = 0;
                    double binBoundary = minX + binSize;

                    // Bins are half open (min, min+size]; values at or below the first lower
                    // bound, such as 0, never enter a bin and would stop the loop.
                    while (i < high && values[i, 0] > minX && values[i, 0] <= binBoundary)
                    {
                        binValue += values[i, 1];
                        i++;
                    }

                    results.Add(binValue);

                    minX = binBoundary;
                    if (i >= high)
                    {
                        break;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Just calls SAVE stream for you.  This difference is that it deletes any existing stream first
        /// </summary>
        /// <param name="streamHelper">The project manager that the peak lists belong to</param>
        /// <param name="collection"></param>
        /// <param name="progressMonitor"></param>
        public static void SavePeakListCollection(this IMDROProjectStreamHelper streamHelper, IPeakListCollection4 collection, mdroapi.Monitor progressMonitor = null)
        {
            // An existing peak list stream is deleted before writing.
            if (streamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmPeakLists))
            {
                streamHelper.DeleteStream(mdroProjectStm_e.mdroProjectStmPeakLists);  //delete the old streams
            }

            //collections can be very large and they are not committed so do not cache the stream because we need to dispose it as soon as possible
            IMDROProjectIOStream peakListStream = null;
            try
            {
                peakListStream = streamHelper.OpenStream(mdroProjectStm_e.mdroProjectStmPeakLists, (int)mdroProjectStmOpenMode_e.mdroProjectStmOpenModeWrite);
                collection.SaveToStream(peakListStream, progressMonitor);
            }
            finally
            {
                if (peakListStream != null)
                {
                    peakListStream.Close();//do not cache the stream
                    peakListStream = null;
                }
            }
        }

        /// <summary>
        /// Returns the stream interface to a rover stream
        /// </summary>
        /// <param name="segment">the segment to check, default 0</param>
        /// <returns>true if there is an existing stream</returns>
        public static bool DoesRoverStreamExist(this IMDROProjectStreamHelper streamHelper, long segment = 0)
        {
            return streamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, segment);
        }

        /// <summary>
        /// Deletes the stream specified for the passed segment
        /// </summary>
        /// <param name="segment">the segment to delete, default 0</param>
        public static bool DeleteRoverStream(this IMDROProjectStreamHelper streamHelper, long segment = 0)
        {
            return streamHelper.DeleteStream(mdroProjectStm_e.mdroProjectStmRover, segment);
        }

        /// <summary>
        /// Saves the passed in file to the stream passed in.  Deleting any previous stream
        /// </summary>
        /// <param name="path">path of file to save</param>
        /// <param name="segment">the segment to save for, default 0</param>
        public static bool SaveFileToRoverStream(this IMDROProjectStreamHelper streamHelper, string path, long segment = 0, bool showProgress = true, string progressMessage = "")
        {
            return streamHelper.SaveFileToStream(path, mdroProjectStm_e.mdroProjectStmRover, segment, showProgress, progressMessage);
        }

        /// <summary>
        /// Extracts the stream to the working directory this project is part of
        /// </summary>
        /// <param name="path">path to extract stream to</param>
        /// <param name="segment">the segment to extract content for, default 0</param>
        public static bool ExtractRoverStreamToFile(this IMDROProjectStreamHelper streamHelper, string path, long segment = 0)
        {
            return streamHelper.ExtractStreamToFile(path, mdroProjectStm_e.mdroProjectStmRover, segment);
        }

        /// <summary>
        /// Compute the total intensity of this xic
        /// </summary>
        /// <param name="xic">xic to integrate</param>
        /// <returns></returns>
        public static double TotalIntensity(this XIC xic)
        {
            double totalIntensity = 0;
            if (xic != null)
            {
                ParallelOptions parallelism = new ParallelOptions();
                parallelism.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;

                //master-slave searches save loaded blue ranges with the xic and we will only count,
                //the integration results in the blue ranges where it loaded selected region
                double? fromTo = null;
                double? toTo = null;
                // When a selected region range exists only points inside it are summed.
                if (xic.Ranges != null && xic.Ranges.Count > 0)
                {
                    PurifierRange prev = xic.Ranges.Where(r => r.Colour.R == PurifierRange.SelectedRegionBackground.R &&
                        r.Colour.G == PurifierRange.SelectedRegionBackground.G &&
                        r.Colour.B == PurifierRange.SelectedRegionBackground.B).FirstOrDefault();
                    if (prev != null)
                    {
                        fromTo = prev.Start;
                        toTo = prev.End;
                    }
                }

                for (int i = 0; i < xic.Count; i++)
                {
                    if (fromTo == null || (fromTo != null && (fromTo <= xic[i].Seconds && toTo >= xic[i].Seconds)))
                    {
                        totalIntensity += xic[i].Intensity;
                    }

                    // Points are in time order, so summing stops at the end of the region.
                    if (toTo != null && toTo <= xic[i].Seconds)
                    {
                        break;
                    }
                }
            }
            return totalIntensity;
        }

        /// <summary>
        /// Will find the scan id of the most intense scan, if both source and display scan id are the same it will return the scan id, else it will return
        /// the primary with a message to user
        /// </summary>
        /// <param name="xic">xic to find most intense scan for</param>
        /// <param name="limitToSelectedRegion">true to limit calculation to selected region</param>
        /// <param name="sourceScanId">source scan id</param>
        /// <param name="displayScanId">display scan id</param>
        /// <returns>true if found a result else false</returns>
        public static bool FindMostIntenseScanId(this XIC xic, bool limitToSelectedRegion, out int displayScanId, out int sourceScanId)
        {
            bool result = false;
            displayScanId = 0;
            sourceScanId = 0;

            if (xic != null)
            {
                if (limitToSelectedRegion)
                {
                    // Without ranges no selected region is found, so no scan is reported.
                    if (xic.Ranges == null || xic.Ranges.Count == 0)
                    {
                        limitToSelectedRegion = false;
                    }

                    PurifierRange prev = xic.Ranges == null ? null : xic.Ranges.Where(r => r.Colour.R == PurifierRange.SelectedRegionBackground.R &&
                        r.Colour.G == PurifierRange.SelectedRegionBackground.G &&
                        r.Colour.B == PurifierRange.SelectedRegionBackground.B).FirstOrDefault();
                    if (prev != null)
                    {
                        double fromTo = prev.Start;
                        double toTo = prev.End;

                        XICPoint max = null;
                        for (int i = 0; i < xic.Count; i++)
                        {
                            // Points after the region end are not scanned.
                            if (xic[i].Seconds > toTo)
                            {
                                break;
                            }

                            if (xic[i].Seconds >= fromTo && xic[i].Seconds <= toTo)
                            {
                                if (max == null || xic[i].Intensity > max.Intensity)
                                    max = xic[i];
                            }
                        }

                        if (max != null)
                        {
                            result = true;
                            displayScanId = max.DisplayScanId;
                            sourceScanId = max.SourceScanId;
                        }
                    }
                    else
                    {
                        limitToSelectedRegion = false;
                    }
                }
                else
                {
                    return xic.FindMostIntenseScanId(out displayScanId, out sourceScanId);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the centroid of the XIC, or null if the xic is null or its peak state is None
        ///
        /// Method allows for area centroid
        /// </summary>
        /// <param name="xic">xic</param>
        /// <returns>centroid value in seconds or null if none</returns>
        public static double? Centroid(this XIC xic)
        {
            double? centroid = null;
            if (xic != null)
            {
                if (xic.PeakState.HasValue && xic.PeakState != ms_xic.peakState.PS_NONE)
                {
                    if (xic.PeakStartScanId.HasValue && xic.PeakEndScanId.HasValue)
                    {
                        //lets try area centroid of all peaks in the identified range
                        double totalArea = 0;
                        double showTimes = 0;
                        for (int i = 0; i < xic.Count; i++)
                        {
                            XICPoint point = xic.GetXICPoint(i);

                            if (point.SourceScanId < xic.PeakStartScanId.Value)
                            {
                                continue;
                            }

                            if (point.SourceScanId > xic.PeakEndScanId.Value)
                            {
                                break;
                            }

                            //area is x* y
                            double time = point.Seconds;
                            double intensity = point.Intensity;

                            // Intensity is the weight, so the centroid is the intensity weighted
                            // mean time; for example intensities 1 and 3 at 10 s and 20 s give
                            // 17.5 s.
                            totalArea += intensity;
                            showTimes += time * intensity;
                        }

                        if (totalArea > 0)
                        {
                            centroid = showTimes / totalArea;
                        }

                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LL_DEBUG1, ms_loggingmonitor.Source_e.MONSOURCE_ERR_USER))
                        {
                            string fraction = xic.ComponentFraction.HasValue ? "fraction " + xic.ComponentFraction : string.Empty;
                            ErrorCodes_e.DB1_XIC_CENTROID.LogMessage(ms_loggingmonitor.Source_e.MONSOURCE_ERR_USER, xic.ComponentName, fraction, centroid);
                        }
                    }
                }
            }

            return centroid;
        }

        #endregion //Silverlight compatible extensions

    }//PurifierApiExtensionMethods
}//PurifierApiExtensionMethods

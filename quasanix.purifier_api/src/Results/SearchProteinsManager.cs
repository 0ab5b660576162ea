/*
 * Builds and keeps, for one search, an index of its protein hits and their family members, and
 * hands out cached protein wrappers from it. On construction, and whenever the search's Loaded
 * property becomes true, doInitialise walks every hit in the search summary. It fills a hit-number
 * map (anchor first, then family members) and an (accession, database) map of raw ms_protein
 * objects. When Loaded becomes false, those maps are emptied and their objects disposed.
 * Wrapper-returning lookups by hit, accession, similarity or subset, and the find methods, go
 * through GetProtein(ms_protein), which keeps one wrapper per (accession, database) pair; mass and
 * description queries fall back to maps that cacheMissingDBMassAndDescriptions fills from a GetSeq
 * download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.tasks;
using PurifierApiExtensionMethods;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// Manages the protein hits and family members.
    /// </summary>
    public class SearchProteinsManager : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Guards Dispose so the cleanup and event unsubscription run once.
        /// </summary>
        private bool disposed_ = false;
        /// <summary>
        /// Set at the end of doInitialise and reset to false when the search unloads, so the next
        /// Loaded=true event rebuilds the maps instead of skipping the work.
        /// </summary>
        private bool initialised_ = false;
        /// <summary>
        /// Gates the download phase of doInitialise; cacheMissingDBMassAndDescriptions is called
        /// for each database only while this is true.
        /// </summary>
        private bool downloadMissingProteinMasses_ = false;
        /// <summary>
        /// Key is the 1-based hit number; the value list holds the anchor protein at position 0,
        /// then family members in the order getNextFamilyProtein returned them, e.g. hit 2 with two
        /// family members gives [anchor, member1, member2].
        /// </summary>
        private MultiMap<int, ms_protein> anchorProteins_ = null;
        /// <summary>
        /// Raw proteins per (accession, database). It holds every protein added during doInitialise
        /// plus ones fetched later by accession, similarity or subset; its objects are disposed and
        /// the property set to null on unload, then recreated by doInitialise.
        /// </summary>
        private Dictionary<Tuple<string, int>, ms_protein> proteinsLookup
        {
            get;
            set;
        }
        
        /// <summary>
        /// Filled by cacheMissingDBMassAndDescriptions and read by TryGetProteinMass when the
        /// summary reports a mass of 0; cleared, not nulled, on unload.
        /// </summary>
        private Dictionary<Tuple<string, int>, double> missingProteinMassMap_ = null;
        /// <summary>
        /// Filled alongside the mass map and read by TryGetProteinDescription when the summary
        /// description is null or whitespace.
        /// </summary>
        private Dictionary<Tuple<string, int>, string> missingProteinDescriptionMap_ = null;

        /// <summary>
        /// Acts as a cache of the PurifierProteins
        /// </summary>
        private Dictionary<Tuple<string, int>, PurifierProteinMascot> internalProteinsLookup_ = null;
        #endregion // Private fields

        #region Public properties

        /// <summary>
        /// Null until doInitialise has created the map; after an unload the map is cleared but
        /// kept, so this then returns 0 rather than null.
        /// </summary>
        public int? NumberOfHits
        {
            get
            {
                if (anchorProteins_ != null)
                {
                    return anchorProteins_.Count;
                }
                return null;
            }
        }
        
        /// <summary>
        /// If the report is a protein family report, then return the total number of protein hits and family
        /// members, otherwise just return the number of hits.
        /// </summary>
        public int? NumberOfFamilyMembers
        {
            get
            {
                // Comparing with true sends a null (search not loaded) to NumberOfHits as well.
                // The sum counts each anchor too, e.g. three hits with lists of 1, 3 and 2
                // proteins give 6.
                if (IsProteinFamilyReport == true)
                {
                    var result = 0;
                    
                    foreach (var i in anchorProteins_.Values)
                    {
                        result += i.Count;
                    }

                    return result;
                }
                else
                {
                    return NumberOfHits;
                }
            }
        }
        
        #endregion // Public properties
        
        #region Public fields
        
        /// <summary>
        /// Search object
        /// </summary>
        public Search Search { get; private set; }

        /// <summary>
        /// Null while the search is not loaded; otherwise true exactly when a peptide summary
        /// exists.
        /// </summary>
        public bool? IsPeptideSummary
        {
            get
            {
                if (Search.Loaded)
                {
                    return Search.PeptideSummary != null;
                }

                return null;
            }
        }

        /// <summary>
        /// Three-way result: null when not loaded, false when there is no peptide summary,
        /// otherwise whether the display settings group proteins by family.
        /// </summary>
        public bool? IsProteinFamilyReport
        {
            get
            {
                var isPeptideSummary = IsPeptideSummary;

                if (isPeptideSummary.HasValue)
                {
                    if (isPeptideSummary.Value)
                    {
                        return Search.SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Family;
                    }
                    else
                    {
                        return false;
                    }
                }

                return null;
            }
        }
        #endregion // Public fields

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Search object.</param>
        public SearchProteinsManager(Search parent)
        {
            Search = parent;
            // Subscribed before the first initialise so later Loaded changes clear or rebuild the
            // maps; Dispose removes this handler.
            Search.PropertyChanged += search_PropertyChanged;

            // Builds the maps at once if the search is already loaded; otherwise doInitialise does
            // nothing and the build waits for the Loaded event.
            initialise();
        }

        #endregion // Constructor

        #region Public methods

        /// <summary>
        /// Get the number of family members at hit number hit.
        /// </summary>
        /// <param name="hit">Hit number.</param>
        /// <returns>Number of family memebers for hit number hit.</returns>
        public int? GetNumberOfFamilyMembers(int hit)
        {
            // The count includes the anchor, so it is at least 1 for a built hit. Null when not
            // loaded; a hit outside 1..NumberOfHits throws.
            if (Search.Loaded)
            {
                if ((hit < 1) || (hit > anchorProteins_.Count))
                {
                    throw new IndexOutOfRangeException();
                }
                return anchorProteins_[hit].Count;
            }

            return null;
        }

        /// <summary>
        /// Get the protein from the hit.  familyMember provides access to the protein summary (a single call to get hit would not give access to protein level product ions).
        /// </summary>
        /// <param name="hit">Hit number.</param>
        /// <param name="familyMember">Optional number to indicate which family member is required.</param>
        /// <returns>A PurifierProtein object.</returns>
        public PurifierProteinMascot GetProtein(int hit, int familyMember = 1)
        {
            // The raw protein comes from the hit map and the wrapper from the wrapper cache, so
            // repeated calls for the same hit return the same object.
            ms_protein protein = null;

            try
            {
                if (Search.Loaded)
                {
                    protein = GetMascotProtein(hit, familyMember);

                    return GetProtein(protein);
                }
            }
            finally
            {
                // GC.KeepAlive keeps the raw protein reachable until the wrapper call has
                // returned.
                if (protein != null)
                {
                    GC.KeepAlive(protein);
                }
            }

            return null;
        }

        /// <summary>
        /// Get the protein - IPurifierProtein object by accession and database
        /// </summary>
        /// <param name="accession">Protein accession.</param>
        /// <param name="db">Database number (1-based).</param>
        /// <returns>IPurifierProtein object.</returns>
        /// <summary>
        /// The proteins reported as hits of the search (the anchor protein of each hit), only those
        /// of the named database unless the name is empty.
        /// </summary>
        public List<IPurifierProtein> GetReportedProteins(string database)
        {
            // The name filter compares against each protein's Database string; a null or empty
            // name lets every anchor protein through.
            return Search.AnchorProteins()
                .Where(p => string.IsNullOrEmpty(database) || p.Database == database)
                .Cast<IPurifierProtein>()
                .ToList();
        }

        /// <summary>
        /// Asks the summary directly rather than proteinsLookup, then hands the result to
        /// GetProtein(ms_protein) for the cached wrapper; null when not loaded or the summary has
        /// no such protein. The database number defaults to the first one.
        /// </summary>
        public IPurifierProtein GetProtein(string accession, int db = 1)
        {
            ms_protein protein = null;

            try
            {
                if (Search.Loaded)
                {
                    protein = Search.Summary.getProtein(accession, db);

                    if (protein != null)
                    {
                        return GetProtein(protein);
                    }
                }
            }
            finally
            {
                if (protein != null)
                {
                    GC.KeepAlive(protein);
                }
            }

            return null;
        }

        public ms_protein GetMascotProtein(string accession, int db = 1)
        {
            if (Search.Loaded)
            {
                var tuple = new Tuple<string, int>(accession, db);
                
                // A cached entry wins, so every caller gets the same ms_protein instance for a
                // key.
                if (proteinsLookup.ContainsKey(tuple))
                {
                    return proteinsLookup[tuple];
                }
            
                // Only found proteins are cached; a miss is not remembered, so repeated misses
                // query the summary again.
                var protein = Search.Summary.getProtein(accession, db);
                 
                if (protein != null)
                {
                    proteinsLookup[tuple] = protein;
                    return protein;
                }
            }

            return null;
        }
        
        /// <summary>
        /// familyMember is 1-based with 1 meaning the anchor, e.g. hit 3 with familyMember 2 reads
        /// anchorProteins_[3][1], the first family member after the anchor.
        /// </summary>
        public ms_protein GetMascotProtein(int hit, int familyMember = 1)
        {
            if (Search.Loaded)
            {
                var index = familyMember - 1;
                
                if ((hit < 1) || (hit > anchorProteins_.Count))
                {
                    throw new IndexOutOfRangeException();
                }

                // Checked after the hit range, since GetNumberOfFamilyMembers itself throws for a
                // bad hit.
                if ((familyMember < 1) || (familyMember > GetNumberOfFamilyMembers(hit)))
                {
                    throw new IndexOutOfRangeException();
                }

                return anchorProteins_[hit][index];
            }

            return null;
        }
        
        /// <summary>
        /// The cache key is taken from the argument, but the wrapper is built around the instance
        /// stored in proteinsLookup under that key, which may be a different object from the
        /// argument.
        /// </summary>
        public PurifierProteinMascot GetProtein(ms_protein protein)
        {
            if (Search.Loaded)
            {
                var tuple = new Tuple<string, int>(protein.getAccession(), protein.getDB());
                
                if (internalProteinsLookup_.ContainsKey(tuple))
                {
                    return internalProteinsLookup_[tuple];
                }
                
                // Besides checking that the summary knows the protein, this call puts the key into
                // proteinsLookup, which the indexer below relies on.
                var item = GetMascotProtein(protein.getAccession(), protein.getDB());
                
                if (item == null)
                {
                    return null;
                }

                PurifierProteinMascot purifierProtein;

                // A search with a quantitation method gets the QuantitationProtein subtype; both
                // are cached the same way.
                if (Search.QuantitationMethod != null)
                {
                    purifierProtein = new QuantitationProtein(proteinsLookup[tuple], Search);
                }
                else
                {
                    purifierProtein = new PurifierProteinMascot(proteinsLookup[tuple], Search);
                }

                // Cached wrappers are disposed and dropped when the search unloads or this manager
                // is disposed.
                internalProteinsLookup_[tuple] = purifierProtein;

                return purifierProtein;
            }

            return null;
        }

        public ms_protein GetNextSimilarProteinOf(ms_protein protein, int id)
        {
            if (Search.Loaded)
            {
                // The id is passed through to the summary unchanged; null is returned when nothing
                // further is found.
                var result = Search.Summary.getNextSimilarProteinOf(protein.getAccession(), protein.getDB(), id);

                if (result != null)
                {
                    var tuple = new Tuple<string, int>(result.getAccession(), result.getDB());
                    
                    // When the key is already known, the cached instance is returned and the one
                    // just fetched from the summary is not kept, so callers share one object per
                    // key.
                    if (proteinsLookup.ContainsKey(tuple))
                    {
                        return proteinsLookup[tuple];
                    }
                    
                    proteinsLookup[tuple] = result;
                    return result;
                }
            }

            return null;
        }
        
        public PurifierProteinMascot GetNextSimilarProteinOf(PurifierProteinMascot protein, int id)
        {
            if (Search.Loaded)
            {
                // Resolves the raw protein first, then wraps it through the cache, so the wrapper
                // is the same one GetProtein returns for that key.
                var result = GetNextSimilarProteinOf(protein.MascotProtein, id);

                if (result != null)
                {
                    return GetProtein(result);
                }
            }

            return null;
        }

        public ms_protein GetNextSubsetProteinOf(ms_protein protein, int id)
        {
            if (Search.Loaded)
            {
                // Same pattern as GetNextSimilarProteinOf, but for subset proteins: the result is
                // canonicalised against proteinsLookup or stored in it.
                var result = Search.Summary.getNextSubsetProteinOf(protein.getAccession(), protein.getDB(), id);

                if (result != null)
                {
                    var tuple = new Tuple<string, int>(result.getAccession(), result.getDB());
                    
                    if (proteinsLookup.ContainsKey(tuple))
                    {
                        return proteinsLookup[tuple];
                    }
                    
                    proteinsLookup[tuple] = result;
                    return result;
                }
            }

            return null;
        }
        
        public PurifierProteinMascot GetNextSubsetProteinOf(PurifierProteinMascot protein, int id)
        {
            if (Search.Loaded)
            {
                // Wraps the raw subset protein through the shared wrapper cache.
                var result = GetNextSubsetProteinOf(protein.MascotProtein, id);

                if (result != null)
                {
                    return GetProtein(result);
                }
            }

            return null;
        }

        /// <summary>
        /// To be used for proteins found through peptide summary that are not shown by get hit and get family member.
        /// </summary>
        /// <param name="accession">Accession number.</param>
        /// <param name="protein">IPurifierProtein object returned after successfull call.</param>
        /// <returns>True - success, otherwise false.</returns>
        public bool TryGetProtein(string accession, out IPurifierProtein protein)
        {
            protein = null;

            // All three search states must hold, otherwise the out value stays null and false is
            // returned.
            if (Search.Loaded && Search.IsValid && !Search.Disposed)
            {
                // Tries database 1 first through the default argument.
                protein = GetProtein(accession);

                if ((protein == null) && (Search.SearchParams.getNumberOfDatabases() > 1))
                {
                    // Databases 2 onward are tried in order until one returns a protein, e.g. with
                    // three databases and a match in database 2, the loop stops after i=2.
                    for (var i = 2; (i <= Search.SearchParams.getNumberOfDatabases()) && (protein == null); ++i)
                    {
                        protein = GetProtein(accession, i);
                    }
                }
            }

            return protein != null;
        }

        /// <summary>
        /// Get the protein mass. If the protein does not have a mass in the DAT file then the value
        /// cached from downloading the database at startup is used, if there is one. Otherwise the value is 0.
        /// </summary>
        /// <param name="protein">PurifierProtein object.</param>
        /// <param name="mass">Out parameter for the protein mass.</param>
        /// <returns>True if success, otherwise false.</returns>
        public bool TryGetProteinMass(PurifierProteinMascot protein, out double mass)
        {
            // The result is true only for a non-zero mass, so a mass of 0 doubles as "not found".
            mass = 0;

            if (Search.Loaded && Search.IsValid && !Search.Disposed && (protein != null) && (protein.MascotProtein != null))
            {
                try
                {
                    // Reads through the protein's own search result summary, keyed by its
                    // accession and database.
                    mass = protein.SearchResult.Summary.getProteinMass(protein.Accession, protein.MascotProtein.getDB());

                    // A zero mass from the summary is looked up in the downloaded map, if that map
                    // has been created.
                    if ((mass == 0) && (missingProteinMassMap_ != null))
                    {
                        var tuple = new Tuple<string, int>(protein.Accession, protein.MascotProtein.getDB());

                        if (missingProteinMassMap_.ContainsKey(tuple))
                        {
                            mass = missingProteinMassMap_[tuple];
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Exceptions are logged and swallowed; the return value then depends on
                    // whatever mass was set before the failure.
                    ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.SourceFile, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }

            return mass != 0;
        }

        /// <summary>
        /// Get the protein description.
        /// If we do not have this in the DAT file, then we pull it from our missingProteinDescriptionMap_ if we have previously
        /// pulled a set of missing protein descriptions.
        /// </summary>
        /// <param name="protein">PurifierProtein object.</param>
        /// <param name="description">Out parameter for the protein description.</param>
        /// <returns>True - success, otherwise false.</returns>
        public bool TryGetProteinDescription(PurifierProteinMascot protein, out string description)
        {
            // An unloaded, invalid or disposed search yields an empty description and false.
            if (!Search.Loaded || !Search.IsValid || Search.Disposed)
            {
                description = String.Empty;
            }
            else
            {
                description = Search.Summary.getProteinDescription(protein.Accession, protein.MascotProtein.getDB());
            
                // A null or whitespace-only description counts as missing and is looked up in the
                // downloaded map.
                if (description.IsNullOrWhiteSpace())
                {
                    var tuple = new Tuple<string, int>(protein.Accession, protein.MascotProtein.getDB());
                    if ((missingProteinDescriptionMap_ != null) && missingProteinDescriptionMap_.ContainsKey(tuple))
                    {
                        description = missingProteinDescriptionMap_[tuple];
                    }
                }
            }

            // True only when a non-blank description was found in the summary or the map.
            return !description.IsNullOrWhiteSpace();
        }

        #region Find Proteins

        /// <summary>
        /// Lazy: matching runs only as the caller enumerates. The compare flags ask for approximate
        /// matching that ignores modification positions and takes termini into account.
        /// </summary>
        public IEnumerable<IPurifierProtein> FindProteinsWithPeptideSequence(string peptideSequence)
        {
            return yieldMatchingProteins(peptideSequence, ms_mascotresults.FIND_FLAGS.FIND_PEPTIDE_SEQ, ms_mascotresults.FIND_COMPARE_FLAGS.FIND_APPROX | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_TERMINI);
        }
        
        public IEnumerable<IPurifierProtein> FindProteinsWithVariableMod(string modName)
        {
            bool hasResultsFromFasta = false;
            bool hasResultsFromSpectralLibrary = false;
            
            // A PMF search is treated as having FASTA results even when the peptide-summary flag
            // is not true.
            var value = Search.AnyPeptideSummaryFASTA;
            if ((value == true) || Search.IsPMF)
            {
                hasResultsFromFasta = true;
            }
            
            value = Search.AnyPeptideSummarySpectralLibrary;
            if (value == true)
            {
                hasResultsFromSpectralLibrary = true;
            }

            if (hasResultsFromFasta && hasResultsFromSpectralLibrary)
            {
                // Both sequences are lazy and are only run when the ordered result is enumerated.
                var fastaResults = yieldMatchingProteins(modName, ms_mascotresults.FIND_FLAGS.FIND_VARIABLE_MODS, ms_mascotresults.FIND_COMPARE_FLAGS.FIND_APPROX | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_TERMINI);
                var spectralLibraryResults = yieldMatchingProteins(modName, ms_mascotresults.FIND_FLAGS.FIND_VARIABLE_MODS_LIBRARY, ms_mascotresults.FIND_COMPARE_FLAGS.FIND_APPROX | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_TERMINI);
                // Union drops equal items; both sequences take wrappers from the same cache, so a
                // protein found by both searches comes back as the same object.
                var results = fastaResults.Union(spectralLibraryResults);
            
                // Sorted back into report order: by hit number, then by family member number.
                return results.OrderBy(p => p.GetHitNumber())
                              .ThenBy(p => p.GetMemberNumber());
            }
            
            // With only library results the library flag is used; in every other case, including
            // neither kind of result, the plain variable-mod flag is used.
            ms_mascotresults.FIND_FLAGS findFlag = hasResultsFromSpectralLibrary ? ms_mascotresults.FIND_FLAGS.FIND_VARIABLE_MODS_LIBRARY : ms_mascotresults.FIND_FLAGS.FIND_VARIABLE_MODS;
            return yieldMatchingProteins(modName, findFlag, ms_mascotresults.FIND_COMPARE_FLAGS.FIND_APPROX | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_TERMINI);
        }
        
        public IEnumerable<IPurifierProtein> FindProteinsWithETMod(double modDelta)
        {
            // Error tolerant search is only applicable to fasta results has nothing to match against in spectral library results.
            if (Search.IsErrorTolerant)
            {
                // The delta is formatted with the invariant culture, so 15.9949 becomes "15.9949"
                // whatever the local decimal separator. FIND_CONTAINS is added here, unlike the
                // other searches.
                return yieldMatchingProteins(modDelta.ToString(CultureInfo.InvariantCulture), ms_mascotresults.FIND_FLAGS.FIND_ERRORTOLERANT_MODS, ms_mascotresults.FIND_COMPARE_FLAGS.FIND_APPROX | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_CONTAINS | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE | ms_mascotresults.FIND_COMPARE_FLAGS.FIND_TERMINI);
            }
            
            // A search that is not error tolerant yields an empty list.
            return new List<IPurifierProtein>();    
        }
        
        /// <summary>
        /// An iterator, so the Loaded check and every summary call happen during enumeration, not
        /// when the method is called.
        /// </summary>
        private IEnumerable<IPurifierProtein> yieldMatchingProteins(string searchString, ms_mascotresults.FIND_FLAGS findFlag, ms_mascotresults.FIND_COMPARE_FLAGS compareFlags)
        {
            if (Search.Loaded)
            {
                var accessions = new VectorString();
                var dbIndexes = new vectori();

                // MS/MS searches are searched through the peptide summary, others through the
                // protein summary.
                var results = Search.IsMSMS ? Search.PeptideSummary : Search.ProteinSummary;

                // Each call searches from index onward and returns a position, or -1 to stop. The
                // next call starts one past the returned position, so the same match is not
                // returned twice.
                for (var index = 1;
                     (index = results.findProteins(index, searchString, -1, findFlag, compareFlags, accessions, dbIndexes)) != -1;
                     ++index)
                {
                    // Accessions and database numbers are read pairwise by position from the two
                    // vectors filled by findProteins.
                    for (var i = 0; i < accessions.Count; ++i)
                    {
                        var accession = accessions[i];
                        var database = dbIndexes[i];

                        yield return GetProtein(accession, database);
                    }
                }
            }
        }

        #endregion // Find Proteins

        #endregion // Public methods

        #region Private methods
        /// <summary>
        /// Cache into Dictionaries the protein description and masses for a database.
        /// Use this to retrieve missing values when it is not possible to get them from the DAT file itself.
        /// </summary>
        /// <param name="database">The database number (1-based).</param>
        private void cacheMissingDBMassAndDescriptions(int database)
        {
            // Any exception is logged and swallowed, so the maps keep whatever entries were added
            // before the failure.
            try
            {
                if (missingProteinDescriptionMap_ == null)
                {
                    missingProteinDescriptionMap_ = new Dictionary<Tuple<string, int>, string>();
                }

                if (missingProteinMassMap_ == null)
                {
                    missingProteinMassMap_ = new Dictionary<Tuple<string, int>, double>();
                }

                // Genome databases are skipped after the maps exist, so callers can still read the
                // empty maps.
                if ((Search.Mascotresfile.isDatabaseTypeAvailable()) && (Search.Mascotresfile.getDatabaseType(database) == DATABASE_TYPE._GENOME))
                {
                    return; // Cannot do GetSeq for a genome DB.
                }

                // Hit counts come from the hit map, so this must run after doInitialise has built
                // it; a null here throws and is caught below.
                var proteinHits = NumberOfHits.Value;

                using (var progressWrapper = new PurifierProgressWrapper(1, TaskNames.TASK_DOWNLOADRESULTFILE))
                {
                    using (var accessions = new VectorString())
                    {
                        using (var frames = new vectori())
                        {
                            for (var hit = 1; hit <= proteinHits; ++hit)
                            {
                                var familyMembers = GetNumberOfFamilyMembers(hit).Value;

                                progressWrapper.UpdateProgressIndeterminate(String.Empty, ProgressStatus.RunningNoCancel);
                                
                                for (var i = 1; i <= familyMembers; ++i)
                                {
                                    // GetProtein(hit, i) also creates and caches the wrapper for
                                    // every protein visited.
                                    var protein = GetProtein(hit, i);

                                    if (protein.MascotProtein.getDB() == database)
                                    {
                                        var tuple = new Tuple<string, int>(protein.Accession, database);
                                        
                                        // Proteins already described by an earlier download are
                                        // not requested again.
                                        if (!missingProteinDescriptionMap_.ContainsKey(tuple))
                                        {
                                            accessions.Add(protein.Accession);

                                            // A frame of 0 adds nothing to frames; -1 takes the
                                            // frame of the protein's first peptide, any other
                                            // value is used as is.
                                            if (protein.MascotProtein.getFrame() != 0)
                                            {
                                                if (protein.MascotProtein.getFrame() == -1)
                                                {
                                                    frames.Add(protein.MascotProtein.getPeptideFrame(1));
                                                }
                                                else
                                                {
                                                    frames.Add(protein.MascotProtein.getFrame());
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // GetSeq is called once per database, with all collected accessions,
                            // and only when there is at least one.
                            if (accessions.Count > 0)
                            {
                                var errorHandler = ErrorHandlerHelper.CreateErrorHandler();
                                // The GetSeq reply is written to a temporary file and parsed from
                                // there.
                                using (var tempFile = new TemporaryFile(Search.ProjectManager))
                                {
                                    if (Search.ProjectManager.MascotServer.CallGetSeq(Search.SearchParams.getDB(database), accessions, frames, tempFile.FilePath, errorHandler))
                                    {
                                        var result = GetSeqXMLParser.ParseXmlFile(tempFile.FilePath);
                                                                    
                                        // A reply that parses to no entries is logged together
                                        // with the raw file text for diagnosis.
                                        if (result.Count == 0)
                                        {
                                            ms_loggingmonitor.getDefaultMonitor().LogMessage("GetSeq call failed", ms_loggingmonitor.Source_e.SourceFile, ms_loggingmonitor.Level_e.Output, 263068);
                                            ms_loggingmonitor.getDefaultMonitor().LogMessage(Alphaleonis.Win32.Filesystem.File.ReadAllText(tempFile.FilePath), ms_loggingmonitor.Source_e.SourceFile, ms_loggingmonitor.Level_e.Output, 263068);
                                        }
                                                                    
                                        foreach (var item in result)
                                        {
                                            var tuple = new Tuple<string, int>(item.Accession, database);
                                            // The mass is computed by the summary from the
                                            // downloaded sequence; entries are keyed by the
                                            // returned accession and this database number.
                                            missingProteinMassMap_[tuple] = Search.Summary.getSequenceMass(item.Sequence);
                                            missingProteinDescriptionMap_[tuple] = item.Description;
                                        }
                                    }
                                    else
                                    {
                                        // On a failed call, the error code and text recorded by
                                        // the error handler are logged.
                                        ms_loggingmonitor.getDefaultMonitor().LogMessage("GetSeq call failed", ms_loggingmonitor.Source_e.SourceFile, ms_loggingmonitor.Level_e.Output, 263068);
                                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.API, errorHandler.getLastError(), errorHandler.getLastErrorString(), 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.SourceFile, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }
        
        private void initialise()
        {
            // With an application refresh handler, doInitialise runs on a task tied to the
            // progress pump's cancellation token, and this thread waits for it; otherwise it runs
            // inline.
            if (PurifierApiEnvironment.ApplicationRefreshHandler != null)
            {
                Task.Factory.StartNew(() => doInitialise(), 
                                      PurifierProgressPump.GetDefaultProgressPump().CancellationToken)
                            .WaitForCompleted();
            }
            else // ConsoleRefresh
            {
                doInitialise();
            }
        }
        
        private void doInitialise()
        {
            // initialised_ is reset when the search is unloaded, so a later reload rebuilds the
            // maps here.
            if (Search.Loaded && !initialised_)
            {
                // Fresh maps replace any left over, so a reload starts from an empty state.
                proteinsLookup = new Dictionary<Tuple<string, int>, ms_protein>();
                anchorProteins_ = new MultiMap<int, ms_protein>();
                internalProteinsLookup_ = new Dictionary<Tuple<string, int>, PurifierProteinMascot>();

                using (var progressWrapper = new PurifierProgressWrapper(1, "ProteinIndexes"))
                {
                    // Each hit advances the bar by 100/hits percent, e.g. 8 hits give 12.5 per
                    // hit. With zero hits the step is infinite but the loop never runs.
                    var progressIndicatorStep = 100.0 / Search.Summary.getNumberOfHits();
                    double progressIndicator = 0;
                    
                    var isFamilyReport = IsProteinFamilyReport;
                    var databases = new HashSet<int>();
                    
                    // Hit numbers run from 1 to this count, matching the keys used by
                    // GetMascotProtein.
                    var hits = Search.Summary.getNumberOfHits();

                    progressWrapper.SetJobInfo(ErrorCodes_e.LOG_LOADING.GetErrorString("protein hits"));
                    
                    var progress = -1;
                    for (var index = 1;
                         index <= hits;
                         ++index)
                    {
                        var protein = Search.Summary.getHit(index);
                        var accession = protein.getAccession();
                        var database = protein.getDB();

                        // Each anchor is stored in both maps; unload disposes it through
                        // proteinsLookup.
                        proteinsLookup[new Tuple<string, int>(accession, database)] = protein;
                        anchorProteins_.Add(index, protein);
                        
                        if (!databases.Contains(database))
                        {
                            databases.Add(database);
                        }

                        // If a protein family report, then get the family members
                        if (isFamilyReport.Value)
                        {
                            // getNextFamilyProtein is called with member numbers 1, 2, ... until
                            // it returns null; each member found is appended after the anchor
                            // under the same hit number.
                            var familyMember = 1;
                            var finished = false;

                            while (!finished)
                            {
                                protein = Search.Summary.getNextFamilyProtein(index, familyMember);
                                
                                if (protein != null)
                                {
                                    if (!databases.Contains(protein.getDB()))
                                    {
                                        databases.Add(protein.getDB());
                                    }

                                    proteinsLookup[new Tuple<string, int>(protein.getAccession(), protein.getDB())] = protein;
                                    anchorProteins_.Add(index, protein);

                                    ++familyMember;
                                }
                                else
                                {
                                    finished = true;
                                }
                            }
                        }

                        progressIndicator += progressIndicatorStep;
                        
                        // Progress is only reported when its whole-number part changes, e.g. with
                        // a 12.5 step: 12, 25, 37, 50 and so on.
                        if (progress != (int)progressIndicator)
                        {
                            progressWrapper.UpdateProgress(1, (short)progressIndicator, (short)progressIndicator, false);
                            progress = (int)progressIndicator;
                        }
                    }

                    // Runs only when at least one database was seen and the download gate is on.
                    if ((databases.Count > 0) && downloadMissingProteinMasses_)
                    {
                        double progressPercent = 0;
                        // The step is added twice per database, before and after its download,
                        // e.g. two databases give a step of 25: the first reports 25, reaches 50
                        // after its download, and the second reports 75.
                        double progressPercentStep = 100.0 / (databases.Count * 2);

                        progressWrapper.SetJobInfo(PurifierRes.IDS_DOWNLOADING_PROTEIN_INFO);
                        progress = -1;
                        
                        // Get any missing protein masses and descriptions in the databases used in the search.
                        foreach (var database in databases)
                        {
                            progressPercent += progressPercentStep;
                            
                            if (progress != (int)progressPercent)
                            {
                                progressWrapper.UpdateProgress(1, (short)progressPercent, (short)progressPercent, false, PurifierRes.IDS_DOWNLOADING_PROTEIN_INFO, ProgressStatus.Running);
                                progress = (int)progressPercent;
                            }

                            // Cancellation is checked both on the progress wrapper and on the
                            // pump's token; either one stops before the next database is
                            // downloaded.
                            if (progressWrapper.IsCancelRequested())
                            {
                                break;
                            }
                            
                            if (PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            // Downloads run one database at a time, each issuing its own GetSeq
                            // call.
                            cacheMissingDBMassAndDescriptions(database);
                            
                            progressPercent += progressPercentStep;
                        }
                    }
                }
                
                // Set even when the download loop stopped early, so a later call does not rerun
                // it.
                initialised_ = true;
            }
        }

        /// <summary>
        /// Only Loaded changes from the owning search are handled; other properties and senders are
        /// ignored.
        /// </summary>
        private void search_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If search loaded is set to false, clear all the results data.
            if (sender == Search)
            {
                if (e.PropertyName == "Loaded")
                {
                    if (!Search.Loaded)
                    {
                        // Reset first so the next load rebuilds the maps.
                        initialised_ = false;
                        if (anchorProteins_ != null)
                        {
                            // The anchor map is only cleared; its proteins were also stored in
                            // proteinsLookup and are disposed there.
                            anchorProteins_.Clear();
                        }

                        if (proteinsLookup != null)
                        {
                            foreach (var item in proteinsLookup.Values)
                            {
                                item.Dispose();
                            }

                            // Set to null rather than cleared; doInitialise creates a new
                            // dictionary on the next load.
                            proteinsLookup = null;
                        }

                        if (internalProteinsLookup_ != null)
                        {
                            foreach(var item in internalProteinsLookup_)
                            {
                                item.Value.Dispose();
                            }
                            
                            // Wrappers are disposed, then the cache emptied, so later lookups
                            // build new wrappers.
                            internalProteinsLookup_.Clear();
                        }

                        if (missingProteinDescriptionMap_ != null)
                        {
                            missingProteinDescriptionMap_.Clear();
                        }

                        if (missingProteinMassMap_ != null)
                        {
                            missingProteinMassMap_.Clear();
                        }
                    }
                    else
                    {
                        // A new load rebuilds the maps, as in the constructor.
                        initialise();
                    }
                }
            }
        }

        #endregion // Private methods

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; SuppressFinalize is called once the managed cleanup has run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposed_ makes repeated Dispose calls do nothing.
            if (!disposed_)
            {
                if (disposing)
                {
                    if (anchorProteins_ != null)
                    {
                        // Disposes every protein in each hit's list, anchors and family members
                        // alike.
                        foreach (var key in anchorProteins_.Keys)
                        {
                            foreach (var protein in anchorProteins_[key])
                            {
                                protein.Dispose();
                            }
                        }

                        anchorProteins_.Clear();
                    }

                    if (internalProteinsLookup_ != null)
                    {
                        foreach (var item in internalProteinsLookup_)
                        {
                            item.Value.Dispose();
                        }

                        internalProteinsLookup_.Clear();
                    }
                    
                    // Also disposes raw proteins fetched later by accession, similarity or subset,
                    // which only this map holds.
                    if (proteinsLookup != null)
                    {
                        foreach (var item in proteinsLookup.Values)
                        {
                            item.Dispose();
                        }

                        proteinsLookup = null;
                    }
                }

                // The handler is removed whether or not disposing is true, so the search no longer
                // calls back into this manager.
                Search.PropertyChanged -= search_PropertyChanged;

                disposed_ = true;
            }
        }

        #endregion // IDisposable Members
    }
}

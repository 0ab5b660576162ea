/*
 * Holds de novo sequencing solutions for peak lists. They are keyed by peak list id, and one id
 * can carry several solution sets that differ by precursor mass. The public constructor streams a
 * saved XML results file into the map and also reads any enzyme, fragmentation rule, mass,
 * modification and unimod configuration embedded in it. When no file name is given, the object
 * starts empty and counts as new results. Engine output is added later through AddDenovoSolutions,
 * which converts each solution with ms_denovo_converter. For new results, the Masses, ModFile,
 * Enzymes and Instrument properties are built lazily from the shared MascotConfigFiles and the
 * search parameters, and every error-reporting member forwards to one private ErrorHandlerImpl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;
using quasanix.denovo;
using quasanix.msparser;
using quasanix.purifier_api.config;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.legacy;

namespace quasanix.purifier_api.denovo
{
    /// <summary>
    /// Satisfies ErrorHandler by delegation; the DelegateMethods region at the end passes each call
    /// on to errorHandler_.
    /// </summary>
    public class ms_denovo_results : ErrorHandler
    {
        /// <summary>
        /// Path of the saved results file. Null or blank means nothing is loaded and the results
        /// count as new; the internal constructor leaves it null.
        /// </summary>
        private readonly string fileName_;
        /// <summary>
        /// Folder in which parseDeNovoFile looks for the result schema file.
        /// </summary>
        private readonly string schemaDirectory_;

        private ErrorHandler             errorHandler_;
        /// <summary>
        /// Peak list id mapped to every solution set stored for it. Sets under one id are told
        /// apart by precursor mass, and a lookup with no exact match falls back to the nearest one.
        /// </summary>
        private MultiMap<int,ms_denovo_solutions>         solutions_;
        private ms_denovo_params         params_;
        private ms_denovo_converter      denovoConverter_;

        /// <summary>
        /// Shared configuration that the lazy getters build from while IsNewResults is true; also
        /// supplies the unimod schema file during loading.
        /// </summary>
        private MascotConfigFiles        configFiles_;

        private ms_umod_configfile unimod_;
        private ms_masses masses_;
        private ms_modfile modfile_;
        private ms_enzymefile enzymes_;
        private ms_fragrulesfile instruments_;

        /// <summary>
        /// Guards solutions_ in the get, clear, set and insert paths; it is re-entrant on one
        /// thread, so those methods can call each other while holding it.
        /// </summary>
        private object lock_ = new object();
        /// <summary>
        /// Both bounds start at the opposite extreme so the first id seen sets both; until then
        /// GetMinPeakListId returns a value above GetMaxPeakListId.
        /// </summary>
        private int minPeakListId_ = int.MaxValue;
        private int maxPeakListId_ = int.MinValue;
        /// <summary>
        /// True when no file was loaded, or once AddDenovoSolutions has added solutions to loaded
        /// results; the lazy getters only build from configFiles_ while it is true.
        /// </summary>
        public bool IsNewResults { get; private set; }

        public ms_masses Masses
        {
            get
            {
                // After a file load, masses_ holds what the file carried (or null) and is returned
                // as is. For new results it is built once from the shared masses on first access
                // and then reused.
                if ((object)masses_ == null && IsNewResults 
                    && (object)configFiles_ != null && (object)configFiles_.Masses != null)
                {
                    masses_ = new ms_masses(configFiles_.Masses) {};
                }

                return masses_;
            }
        }

        public ms_modfile ModFile
        {
            get
            {
                // Builds a mod file with one entry per search modification, each found by name in
                // the shared mod file. If any name is missing, the whole result drops back to
                // null, so the next access starts again from scratch.
                if ((object)modfile_ == null && IsNewResults)
                {
                    modfile_ = new ms_modfile();
                    // search through all currently defined mods. If the mod is known to us, we will replicate the mod, but with new masses
                    foreach (ms_denovo_modification curMod in params_.Modifications)
                    {
                        ms_modification mod = configFiles_.ModFile.getModificationByName(curMod.GetName());
                        if ((object)mod != null)
                        {
                            modfile_.appendModification(new ms_modification(mod));
                        }
                        else
                        {
                            modfile_ = null;
                            break;
                        }
                    }
                }

                return modfile_;
            }
        }

        public ms_enzymefile Enzymes
        {
            get
            {
                // Only the enzyme named in the search parameters goes into the new enzyme file. If
                // that name is not found, an error is logged and enzymes_ stays null, so every
                // later access repeats the lookup and the log message.
                if ((object)enzymes_ == null && (object)configFiles_.EnzymeFile != null && IsNewResults)
                {
                    ms_enzyme enzyme = configFiles_.EnzymeFile.getEnzymeByName(params_.Enzyme);
                    if ((object)enzyme != null)
                    {
                        enzymes_ = new ms_enzymefile();
                        enzymes_.appendEnzyme(new ms_enzyme(enzyme));
                    }
                    else
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_ERROR,
                                                                         ms_loggingmonitor.Source_e.SOURCE_DECOY,
                                                                         ErrorCodes_e.ERR_DENOVO_ENZYME_NOT_FOUND,
                                                                         params_.Enzyme);
                    }
                }

                return enzymes_;
            }
        }

        public ms_fragrulesfile Instrument
        {
            get
            {
                // Same pattern as Enzymes, for the instrument named in the parameters: a one-entry
                // file on success; otherwise a logged error and a retry on each later access.
                if ((object)instruments_ == null && (object)configFiles_.FragRulesFile != null && IsNewResults)
                {
                    ms_fragmentationrules rule = configFiles_.FragRulesFile.getInstrumentByName(params_.Instrument);
                    if ((object)rule != null)
                    {
                        instruments_ = new ms_fragrulesfile();
                        instruments_.appendInstrument(new ms_fragmentationrules(rule));
                    }
                    else
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_ERROR,
                                                                         ms_loggingmonitor.Source_e.SOURCE_DECOY,
                                                                         ErrorCodes_e.ERR_DENOVO_NO_INSTRUMENT, 
                                                                         params_.Instrument);
                    }
                }

                return instruments_;
            }
        }

        /// <summary>
        /// IsNewResults is set before parseDeNovoFile because the Masses getter, consulted while
        /// the mod_file entry is read, must return the masses just read from the file rather than
        /// build them from configFiles_. parseDeNovoFile runs while params_ is still unset and does
        /// not read it.
        /// </summary>
        public ms_denovo_results(string fileName, string settingsXml, string schemaDirectory, ms_denovo_params parameters, MascotConfigFiles config)
        {
            configFiles_ = config;
            IsNewResults = fileName.IsNullOrWhiteSpace();
            fileName_ = fileName;
            schemaDirectory_ = schemaDirectory;
            errorHandler_ = new ErrorHandlerImpl();
            solutions_ = new MultiMap<int, ms_denovo_solutions>();
            parseDeNovoFile();
            parseSettings(settingsXml);
            params_ = parameters;
            // just create the converter, lazy load other mod file and enzyme files in 
            denovoConverter_ = new ms_denovo_converter(config, parameters);
        }

        /// <summary>
        /// Starts an empty result set for a fresh search. No file is read, fileName_ stays null and
        /// IsNewResults is true, so the lazy getters build from config.
        /// </summary>
        internal ms_denovo_results(ms_denovo_params parameters, string schemaDirectory, MascotConfigFiles config)
        {
            configFiles_ = config;
            IsNewResults = true;
            schemaDirectory_ = schemaDirectory;
            errorHandler_ = new ErrorHandlerImpl();
            solutions_ = new MultiMap<int, ms_denovo_solutions>();
            params_ = parameters;
            denovoConverter_ = new ms_denovo_converter(config, parameters);
        }

        /// <summary>
        /// Converts up to GetMAXSOLUTIONS() of the engine's solutions for one query and files them
        /// under peaklistID. Returns true whenever at least one index was attempted (max &gt; 0),
        /// even if getSolution failed for each. Returns false when the engine had no solutions or
        /// no converter exists.
        /// </summary>
        internal bool AddDenovoSolutions(DenovoEngine denovo, DenovoQuery query, int peaklistID, double? precursorMass = null)
        {
            if (denovoConverter_ == null)
            {
                return false;
            }

            // HasSolutions can say true for a set whose precursor only came nearest, so the next
            // check decides whether the set returned really belongs to this precursor.
            bool isnew = !HasSolutions(peaklistID,precursorMass);
            ms_denovo_solutions peaklistSolution = GetSolutionsForPeakList(peaklistID, precursorMass);
            // Example: stored sets at 500.2 and 650.0, and precursorMass 612.4. The nearest set is
            // 650.0, which differs, so a fresh set for 612.4 is made and inserted below. A stored
            // set without a precursor is reused instead, because this check needs a value on both
            // sides.
            if (!isnew && precursorMass.HasValue && peaklistSolution.PrecursorMass.HasValue
                && peaklistSolution.PrecursorMass.Value != precursorMass.Value)
            {
                isnew = true;
                peaklistSolution = new ms_denovo_solutions(peaklistID, precursorMass);
            }
            if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LEVEL_TRACE, ms_loggingmonitor.Source_e.SOURCE_DECOY))
            {
                ErrorCodes_e.DB1_LOG_DENOVO_RESULT.LogMessage(ms_loggingmonitor.Source_e.SOURCE_DECOY, peaklistID,
                                                              precursorMass, query.getCharge(),
                                                              denovo.getNumberOfSolutions(),
                                                              denovo.isEnzyme() ? "specific" : "non-specific");
            }

            // Example: 12 engine solutions and MAXSOLUTIONS 5 give max 5; 3 solutions and
            // MAXSOLUTIONS 5 give max 3.
            int max = (denovo.getNumberOfSolutions() < GetParams().GetMAXSOLUTIONS() ? denovo.getNumberOfSolutions() : GetParams().GetMAXSOLUTIONS());
            for (int count = 0; (count < max) && (denovo.getNumberOfSolutions() > count); count++)
            {
                // One DenovoSolution per index, disposed as soon as its conversion is done.
                using (DenovoSolution sol = new DenovoSolution())
                {
                    if (denovo.getSolution(count, sol))
                    {
                        peaklistSolution.AddSolution(denovoConverter_.ConvertToPurifier(denovo, count, query, peaklistID, sol));
                    }
                    else
                    {
                        // A failed index only adds a warning; the loop goes on with the next
                        // index.
                        addError(ErrorCodes_e.ERR_DENOVO_WARNING, string.Format("Index {0} was outside the bounds of the array {1}", count, denovo.getNumberOfSolutions()));
                    }
                }
            }

            // A reused set is already in the map and was filled in place, so only a new set is
            // inserted. That happens after all conversion is done, under lock_.
            if (isnew)
            {
                lock (lock_)
                {
                    int index = peaklistSolution.GetPeakListId();
                    solutions_.Add(index, peaklistSolution);
                }
            }

            // The id bounds move only when solutions were attempted, so calls that find nothing
            // leave GetMinPeakListId and GetMaxPeakListId alone.
            if(max > 0)
            {
                if (peaklistID < this.minPeakListId_)
                {
                    this.minPeakListId_ = peaklistID;
                }
                if (peaklistID > this.maxPeakListId_)
                {
                    this.maxPeakListId_ = peaklistID;
                }

                // Adding to results loaded from a file turns them into new results. From then on,
                // the lazy getters build from configFiles_ wherever the file left a field null.
                if (!IsNewResults)
                {
                    if (quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(quasanix.msparser.ms_loggingmonitor.Level_e.LEVEL_WARNING, quasanix.msparser.ms_loggingmonitor.Source_e.SOURCE_DECOY))
                    {
                        quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().logMessage(quasanix.msparser.ms_loggingmonitor.Level_e.LEVEL_WARNING, quasanix.msparser.ms_loggingmonitor.Source_e.SOURCE_DECOY, ErrorCodes_e.ERR_DENOVO_WARNING, "New denovo solution(s) added to the result, setting IsNewResults to true");
                    }
                    IsNewResults = true;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// settingsXml may be the path of an existing file, whose text then replaces it, or the XML
        /// itself. Blank input leaves params_ as it is. Any exception from reading or parsing
        /// becomes an ERR_FATAL entry instead of escaping.
        /// </summary>
        private void parseSettings(string settingsXml)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(settingsXml) && File.Exists(settingsXml))
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(settingsXml))
                    {
                        settingsXml = reader.ReadToEnd();
                    }
                }

                if (!string.IsNullOrWhiteSpace(settingsXml))
                {
                    params_ = new ms_denovo_params(settingsXml);
                }
            }
            catch (Exception e)
            {
                addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
            }
        }

        public string GetFileName()
        {
            return fileName_;
        }

        public string GetSchemaDirectory()
        {
            return schemaDirectory_;
        }

        public ms_denovo_params GetParams()
        {
            return params_;
        }

        /// <summary>
        /// Picks one stored set for the id. With no precursor, it returns the first set stored.
        /// With a precursor, it returns an exact match, else the nearest one; sets without a
        /// precursor are used only if none has one. An unknown or empty id gives a new set that is
        /// not put into the map, so anything added to it is lost unless the caller stores it.
        /// </summary>
        public ms_denovo_solutions GetSolutionsForPeakList(int peakListId, double? precursorMass = null)
        {
            lock (lock_)
            {
                if (solutions_.ContainsKey(peakListId) && solutions_[peakListId].Count > 0)
                {
                    List<ms_denovo_solutions> peaklist = solutions_[peakListId];
                    if (precursorMass != null)
                    {
                        // Exact double equality: a precursor that differs only in its last digit
                        // falls through to the nearest search.
                        ms_denovo_solutions tmpSol = peaklist.Where(s => s.PrecursorMass.HasValue && s.PrecursorMass.Value == precursorMass.Value).FirstOrDefault();
                        if (tmpSol != null)
                        {
                            return tmpSol;
                        }
                        else
                        {
                            // Example: stored precursors none, 500.0 and 510.0, query 508.0. The
                            // first set is only a placeholder, then differences 8.0 and 2.0 pick
                            // 510.0. On a tie the earlier set stays, because the test is strict.
                            double minDiff = double.MaxValue;
                            ms_denovo_solutions minclosest = null;
                            for(int i = 0; i < peaklist.Count; i++)
                            {
                                if(peaklist[i].PrecursorMass.HasValue)
                                {
                                    double diff = Math.Abs(peaklist[i].PrecursorMass.Value - precursorMass.Value);
                                    if (diff < minDiff)
                                    {
                                        minDiff = diff;
                                        minclosest = peaklist[i];
                                    }
                                }
                                if(minclosest == null)
                                {
                                    minclosest = peaklist[i];
                                }
                            }
                            return minclosest;
                        }

                    }
                    else
                    {
                        return solutions_[peakListId].ElementAt(0);
                    }
                }
                else
                {
                    return new ms_denovo_solutions(peakListId,precursorMass);
                }
            }
        }

        /// <summary>
        /// Iterator: lock_ is taken on the first MoveNext and held until the sequence ends or the
        /// enumerator is disposed, so other threads wait on lock_ for that whole time. An unknown
        /// id gives an empty sequence.
        /// </summary>
        public IEnumerable<ms_denovo_solutions> GetAllSolutionsForPeakList(int peakListId)
        {
            lock (lock_)
            {
                if (solutions_.ContainsKey(peakListId))
                {
                    var solutions = solutions_[peakListId];
                    for (int i = 0; i < solutions.Count; i++)
                    {
                        yield return solutions[i];
                    }
                }
                else
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Removes only the set GetSolutionsForPeakList would return for the same arguments, so
        /// without an exact precursor match the nearest set goes. Returns false when the id has
        /// nothing stored or RemoveValue reports no removal.
        /// </summary>
        public bool ClearSolutionsForPeakList(int peakListId, double? precursorMass = null)
        {
            lock (lock_)
            {
                bool removed = false;
                // if the specific solutions are returned, remove their data.
                if (solutions_.ContainsKey(peakListId) && solutions_[peakListId].Count > 0)
                {
                    ms_denovo_solutions specificsols = GetSolutionsForPeakList(peakListId, precursorMass);
                    removed = solutions_.RemoveValue(peakListId, specificsols);
                }
                return removed;
            }
        }

        /// <summary>
        /// Counts the solutions in the set GetSolutionsForPeakList picks. With a precursor, that
        /// can be the nearest set for a different precursor; for an unknown id it is a fresh set
        /// that is not stored.
        /// </summary>
        public bool HasSolutions(int peakListId, double? precursorMass = null)
        {
            return GetSolutionsForPeakList(peakListId, precursorMass).Count() > 0;
        }

        /// <summary>
        /// Lowest id seen in the file or in AddDenovoSolutions calls that attempted solutions;
        /// int.MaxValue if there were none.
        /// </summary>
        public int GetMinPeakListId()
        {
            return this.minPeakListId_;
        }

        /// <summary>
        /// Highest id from the same sources; int.MinValue if there were none.
        /// </summary>
        public int GetMaxPeakListId()
        {
            return this.maxPeakListId_;
        }

        internal void SetSolutionsForPeakList(PeakList peaklist, IEnumerable<ms_denovo_solutions> solutions)
        {
            // Only the set of this precursor, or one that names none, is replaced; a set stored
            // for another precursor of the peak list stays beside the new ones.
            ms_denovo_solutions stored = GetSolutionsForPeakList(peaklist.Index, peaklist.PrecursorMZRatio);
            if (!stored.PrecursorMass.HasValue || stored.PrecursorMass.Value == peaklist.PrecursorMZRatio)
            {
                ClearSolutionsForPeakList(peaklist.Index, peaklist.PrecursorMZRatio);
            }
            // The new sets are filed under peaklist.Index whatever ids they carry themselves, and
            // the min and max peak list ids are not changed here.
            lock (lock_)
            {
                solutions_.AddRange(peaklist.Index, solutions);
            }
        }

        /// <summary>
        /// Pushes the flag down to every solution of every stored set, whether it was loaded from
        /// the file or added later.
        /// </summary>
        internal void SetUseETags(bool etag)
        {
            if (solutions_ != null)
            {
                foreach (int key in solutions_.Keys)
                {
                    foreach (ms_denovo_solutions solutions in solutions_[key])
                    {
                        foreach (ms_denovo_solution sol in solutions)
                        {
                            sol.SetUseEtags(etag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams the results file once. It is called only from the public constructor, before the
        /// object is handed out, so solutions_ is filled here without lock_. A failure is logged
        /// and stored as ERR_FATAL, and sets read before it stay in the map.
        /// </summary>
        private void parseDeNovoFile()
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Async = false;
                settings.IgnoreComments = true;
                settings.ValidationType = ValidationType.None; // RAW mascot result files are not valid against their XSDs, so we do not do validation
                settings.Schemas.Add(null, Alphaleonis.Win32.Filesystem.Path.Combine(GetSchemaDirectory(), "distiller_denovo_result_1.xsd"));
                settings.ValidationEventHandler += settings_ValidationEventHandler;

                // No file: the map stays empty and no config is read from a file, so the lazy
                // getters supply the configuration instead.
                if (GetFileName().IsNullOrWhiteSpace())
                {
                    settings.ValidationEventHandler += settings_ValidationEventHandler;
                    ErrorCodes_e.LOG_API.LogMessage(ms_loggingmonitor.Source_e.SOURCE_DECOY, "Project does not contain existing DeNovo results");
                    return;
                }

                ErrorCodes_e.LOG_LOADING.LogMessage(ms_loggingmonitor.Source_e.SOURCE_DECOY, string.Format("denovo results file {0}", GetFileName()));

                // startedreading switches the loop from visiting every node to jumping from one
                // DenovoSolutions element to the next. A SearchConfigurationFiles block is
                // therefore only seen if it comes before the first DenovoSolutions.
                bool startedreading = false;

                using (XmlReader reader = XmlReader.Create(GetFileName(), settings))
                {
                    while ((!startedreading && reader.Read()) || (startedreading && reader.ReadToFollowing("DenovoSolutions")))
                    {
                        if (reader.Name == "SearchConfigurationFiles")
                        {
                            using (XmlReader confreader = reader.ReadSubtree())
                            {
                                while (confreader.Read())
                                {
                                    // Each Val attribute holds URL-escaped XML for one config
                                    // file. The subtree reader also stops on end tags, where
                                    // GetAttribute gives null, so the blank check skips them. A
                                    // file that parses but is not valid logs its errors and is
                                    // still kept.
                                    if (confreader.Name == "enzymes")
                                    {
                                        string xml = confreader.GetAttribute("Val");
                                        if (!xml.IsNullOrWhiteSpace())
                                        {
                                            xml = xml.RoverURLUnescape();
                                            enzymes_ = new ms_enzymefile();
                                            enzymes_.read_buffer(xml);
                                            if (!enzymes_.isValid())
                                            {
                                                enzymes_.LogAllErrors(false);
                                            }
                                        }
                                    }
                                    else if (confreader.Name == "fragmentation_rules")
                                    {
                                        string xml = confreader.GetAttribute("Val");
                                        if (!xml.IsNullOrWhiteSpace())
                                        {
                                            xml = xml.RoverURLUnescape();
                                            instruments_ = new ms_fragrulesfile();
                                            instruments_.read_buffer(xml);
                                            if (!instruments_.isValid())
                                            {
                                                instruments_.LogAllErrors(false);
                                            }
                                        }
                                    }
                                    else if (confreader.Name == "masses")
                                    {
                                        string xml = confreader.GetAttribute("Val");
                                        if (!xml.IsNullOrWhiteSpace())
                                        {
                                            masses_ = new ms_masses();
                                            masses_.ReadBuffer(xml.RoverURLUnescape());
                                            if (!masses_.isValid())
                                            {
                                                masses_.LogAllErrors(false);
                                            }
                                        }
                                    }
                                    else if (confreader.Name == "mod_file")
                                    {
                                        string xml = confreader.GetAttribute("Val");
                                        // The mod file needs a valid mass file, so it is read only
                                        // when a masses entry came earlier in this block. Masses
                                        // returns masses_ directly here because IsNewResults is
                                        // false while a file is loaded.
                                        if (!xml.IsNullOrWhiteSpace() && Masses != null && Masses.isValid())
                                        {
                                            xml = xml.RoverURLUnescape();
                                            modfile_ = new ms_modfile();
                                            modfile_.setMassFile(Masses);
                                            modfile_.ReadBuffer(xml);
                                            if (!modfile_.isValid())
                                            {
                                                modfile_.LogAllErrors(false);
                                            }
                                        }
                                    }
                                    else if (confreader.Name == "unimod")
                                    {
                                        string xml = confreader.GetAttribute("Val");
                                        if (!xml.IsNullOrWhiteSpace())
                                        {
                                            unimod_ = new ms_umod_configfile();

                                            // The unimod schema file is set only when a project
                                            // manager is available; otherwise read_buffer runs
                                            // without one being set.
                                            if (configFiles_ != null
                                                && (object) configFiles_.ProjectManager != null)
                                            {
                                                unimod_.setSchemaFileName(configFiles_.ProjectManager.UnimodSchemaFile);
                                            }

                                            unimod_.read_buffer(xml.RoverURLUnescape());
                                        }
                                    }
                                }
                            }
                        }

                        if (reader.Name == "DenovoSolutions")
                        {
                            startedreading = true;
                            int PeakListID;
                            // A DenovoSolutions element whose PeakListID is missing or not an int
                            // is skipped whole, with all its solutions.
                            if (int.TryParse(reader.GetAttribute("PeakListID"), out PeakListID))
                            {
                                if(PeakListID > this.maxPeakListId_)
                                {
                                    this.maxPeakListId_ = PeakListID;
                                }
                                if (PeakListID < this.minPeakListId_)
                                {
                                    this.minPeakListId_ = PeakListID;
                                }
                                double? precursorMass = null;

                                // A missing or blank Precursor leaves the set without a precursor
                                // mass. GetSolutionsForPeakList then picks it only by position, or
                                // when no set for that id has a precursor.
                                if (!reader.GetAttribute("Precursor").IsNullOrWhiteSpace())
                                {
                                    precursorMass = reader.GetAttribute("Precursor").ToDouble();
                                }

                                ms_denovo_solutions solutions = new ms_denovo_solutions(PeakListID, precursorMass);

                                using (XmlReader solreader = reader.ReadSubtree())
                                {
                                    while (solreader.Read())
                                    {
                                        if (solreader.Name == "DenovoSolution")
                                        {
                                            // Solutions are added from the raw attribute strings,
                                            // and any attribute absent from the element arrives as
                                            // null.
                                            solutions.AddSolution(solreader.GetAttribute("Charge"),    // Peak charge state
                                                                  solreader.GetAttribute("AllTags"),   // All tags for the peak.
                                                                  solreader.GetAttribute("Score"),     // Combined score for all tags.
                                                                  solreader.GetAttribute("Enzyme"),    // Enzyme status.
                                                                  solreader.GetAttribute("shortSeq"),  // Short URLEncoded version of the sequence.
                                                                  solreader.GetAttribute("fullSeq"),   // URLEncoded version of the Sequence with modifications added.
                                                                  solreader.GetAttribute("denovoSpec"),// De Novo format specification.
                                                                  solreader.GetAttribute("NTerm"),     // Mass of the N-Terminal modification.
                                                                  solreader.GetAttribute("CTerm"),     // Mass of the C-Terminal modification.
                                                                  solreader.GetAttribute("UseEtag"));  // Use ETag flag
                                        }
                                    }
                                }
                                // Several DenovoSolutions elements with the same PeakListID each
                                // become their own set under that id.
                                solutions_.Add(solutions.GetPeakListId(), solutions);
                            }
                        }
                    }
                }
                if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LEVEL_DEBUG, ms_loggingmonitor.Source_e.SOURCE_DECOY))
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_DEBUG, ms_loggingmonitor.Source_e.SOURCE_DECOY, ErrorCodes_e.NO_ERROR_CODE, string.Format("Finished parsing denovo results file {0}", GetFileName()));
                }
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SOURCE_DECOY, true);
                errorHandler_.addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
            }
        }

        /// <summary>
        /// Maps schema warnings to ERR_WARNING and schema errors to ERR_FATAL in this object's
        /// error list.
        /// </summary>
        private void settings_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (e.Severity == System.Xml.Schema.XmlSeverityType.Warning)
            {
                addError(ErrorCodes_e.ERR_WARNING, e.Message, e.Exception.GetType().Name, e.Exception.HResult);
            }
            else if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                addError(ErrorCodes_e.ERR_FATAL, e.Message, e.Exception.GetType().Name, e.Exception.HResult);
            }
        }

        #region DelegateMethods

        /// <summary>
        /// Every member in this region forwards to errorHandler_. Errors from file parsing,
        /// settings parsing, AddDenovoSolutions and the validation handler therefore all land in
        /// that one ErrorHandlerImpl.
        /// </summary>
        public void setLoggingMonitor(ms_loggingmonitor monitor)
        {
            errorHandler_.setLoggingMonitor(monitor);
        }

        public ms_loggingmonitor getLoggingMonitor()
        {
            return errorHandler_.getLoggingMonitor();
        }

        /// <summary>
        /// Answered by errorHandler_ from the errors recorded there, including any ERR_FATAL from a
        /// failed file load or settings parse.
        /// </summary>
        public bool isValid()
        {
            return errorHandler_.isValid();
        }

        public int getLastError()
        {
            return errorHandler_.getLastError();
        }

        public string getLastErrorString()
        {
            return errorHandler_.getLastErrorString();
        }

        public int getNumberOfErrors()
        {
            return errorHandler_.getNumberOfErrors();
        }

        public ms_loggingmonitor.Level_e getErrorSeverity(int num = -1)
        {
            return errorHandler_.getErrorSeverity(num);
        }

        public void clearAllErrors()
        {
            errorHandler_.clearAllErrors();
        }

        public int getErrorNumber(int num = -1)
        {
            return errorHandler_.getErrorNumber(num);
        }

        public string getErrorString(int num = -1)
        {
            return errorHandler_.getErrorString(num);
        }

        public bool isCombineRepeats()
        {
            return errorHandler_.isCombineRepeats();
        }

        public void setCombineRepeats(bool flag)
        {
            errorHandler_.setCombineRepeats(flag);
        }

        /// <summary>
        /// Both overloads store into errorHandler_, the same list that parseDeNovoFile writes to
        /// directly in its catch block.
        /// </summary>
        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            errorHandler_.addError(ec, substitutions);
        }

        public void addError(ErrorCodes_e ec, string message)
        {
            errorHandler_.addError(ec, message);
        }

        public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
        }

        #endregion
    }
}

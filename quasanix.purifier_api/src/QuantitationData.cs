using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Alphaleonis.Win32.Filesystem;
using mdroapi;
using quasanix.msquantlib;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.xic;
using PurifierApiExtensionMethods;
using PurifierApiUtils = PurifierApiExtensionMethods.PurifierApiExtensionMethods;
using VectorString = quasanix.msparser.VectorString;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    public class QuantitationData : IDisposable, INotifyPropertyChanged
    {
        #region Types
        public enum ProteinRatioType_e
        {
            unknown = -1,
            median = 0,
            average = 1,
            weighted = 2
        }
        public enum ProteinScoreType_e
        {
            standard = 0,
            mudpit = 1,
            /// <summary>A type not recognised.</summary>
            Unknown = -1
        }
        public enum PeptideThresholdType_e
        {
            minimum_score = 0,
            maximum_expect = 1,
            identity = 2,
            homology = 3,
            // The desktop program's names (PValue and Sigma are the types that carry a significance value).
            None = minimum_score, Identity = identity, PValue = maximum_expect, Sigma = identity
        }
        public enum NormalisationMethod_e
        {
            none = 0,
            sum = 1,
            average = 2,
            median = 3,
            /// <summary>Normalisation offered for reporter protocols only.</summary>
            protein = 4
        }
        public enum OutlierRemovalMethod_e
        {
            none = 0,
            auto = 1,
            dixons = 2,
            grubbs = 3,
            rosners = 4,
            /// <summary>A method not recognised.</summary>
            Unknown = -1
        }
        public enum IntegrationMethod_e
        {
            none = 0,
            simpsons = 1,
            trapezium = 2,
            /// <summary>A method not recognised.</summary>
            Unknown = -1
        }
        public enum IntegrationSource_e
        {
            survey = 0,
            zoom = 1,
            header = 2,
            fragments = 3,
            mrm = 4,
            /// <summary>A source not recognised.</summary>
            Unknown = -1
        }
        public enum PeptideSelectionMethod_e
        {
            unique_sequence = 0,
            unique_mr = 1,
            unique_mz = 2,
            /// <summary>A method not recognised.</summary>
            Unknown = -1
        }
        public enum XmlExportResponse_e
        {
            OK = 0,
            FAILED_NO_QUANTITATION_DATA = 1,
            FAILED_NOT_MS1_QUANTITATION_DATA = 2,
            FAILED_ERROR = 3
        }
        #endregion

        #region Fields
        
        /// <summary>
        /// The msparser quantitation results object backing the quantResults_ property
        /// </summary>
        private ms_quantitation quantObj_;

        /// <summary>
        /// Handles initialisation and setting user include/excludes of peptide ratios
        /// </summary>
        /// <remarks>Once initialised, the dictionaries of user exclude and include peptide ratios are kept up to date as the user performs actions on the 
        ///          quantitation details</remarks>
        private bool initialised_ = false;
        /// <summary>
        /// If the current quantitation results have been acted upon by the user since loading/creation.  Implicit by the user being changed, meaning the project needs saving
        /// </summary>
        private bool changed_ = false;

        private Dictionary<string, KeepAliveWrapper<ms_ms1quantitation>> replicateSubProjectResults_ = null;

        bool isDelete_ = false;
        bool? wasLoaded_ = null;

        private int projectStreamId_ = -1;

        //Stores the id of the rov task that the quantitation relates to.  If an RTEntry is not known pass in one with a task id and a -1 stream id only and we will
        // look up the id from the DistillerData2 object, which we get from the project.
        //This functionality is for non docked purifier, where we can pass around task ids as if they were a project id, but still need to load the quantitation results
        //from the results rov file using another object that is not aware of the task id, for example distillerdata2.
        // So to get the quant results first set this stream id (DistillerDataQuant) and then call the 'GetQuantitationsFiles' so the quantresults object stores the files
        //on the class local variables.
        private string taskId_;

        //Whether these results were newly created rather than loaded from a project
        private bool newReport_ = false;

        /// <summary>
        /// Stores the user selected included peptide ratios for all proteins
        /// </summary>
        private Dictionary<string, ms_peptide_quant_key_vector> mUserIncludedPeptideRatios_ = null;
        /// <summary>
        /// Stores the user selected excluded peptide ratios for all proteins
        /// </summary>
        private Dictionary<string, ms_peptide_quant_key_vector> mUserExcludedPeptideRatios_ = null;
        /// <summary>
        /// Store ms1 level results separately as we may need this more often, as it is cheaper to store, load and serialise.  We load the actual results lazily
        /// these are the results files that must be loaded from/written to disk.  And the relevant quantitation method object in the msparser for loading/saving this data
        /// </summary>
        private VectorString ms1QuantResultFiles_;
        private VectorString ms1QuantCacheFiles_;

        private string ms2QuantCDBFile_;

        private bool disposed_;


        public bool IsChanged
        {
            get { return changed_; }
            set
            {
                // The event is raised only on an actual change.
                if (changed_ != value)
                {
                    changed_ = value;
                    RaisePropertyChanged("IsChanged");
                }
            }
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Holds the msparser erroring quantitation results object
        /// </summary>
        private ms_quantitation quantResults_
        {
            get { return quantObj_; }
            set
            {
                if (quantObj_ != value)
                {
                    // Replacing the results drops the cached range, so it is rebuilt on the next
                    // access.
                    quantObj_ = value;
                    //Get rid of the cached quantitation range, forcing it to recalc next access
                    if (quantRange_ != null)
                    {
                        quantRange_ = null;
                    }
                }
            }
        }
        /// <summary>
        /// Access to the underlying msparser quantitation calculations
        /// </summary>
        public ms_quantitation MsParserQuantitationResults
        {
            get { return quantResults_; }
        }
        /// <summary>
        /// Access to ms1 level msparser quantitation calculations or null
        /// </summary>
        public ms_ms1quantitation MS1QuantitationResults
        {
            get
            {
                if (quantResults_ != null && quantResults_ is ms_ms1quantitation)
                {
                    return quantResults_ as ms_ms1quantitation;
                }

                return null;
            }
        }
        /// <summary>
        /// Access to ms2 level msparser quantitation calculations or null
        /// </summary>
        public ms_ms2quantitation MS2QuantitationResults
        {
            get
            {
                if (quantResults_ != null && quantResults_ is ms_ms2quantitation)
                {
                    return quantResults_ as ms_ms2quantitation;
                }

                return null;
            }
        }
        /// <summary>
        /// Stores the protein hit range numbers that have been quantified (all ranks are quantified for each), or the Multifile corresponding ranges for multiple search (all ranks for all protein hits over all source searches)
        /// </summary>
        /// <remarks>If internalised is set then the range is that as quantified without padding to the overall protein ranges of the search</remarks>
        private PurifierNumberRanges quantRange_ = null;
        /// <summary>
        /// Getter for the internal localised quantified range
        /// </summary>
        public PurifierNumberRanges QuantifiedRange
        {
            get
            {
                if (quantRange_ == null)
                {
                    // MS1 ranges start as 1..hits and then add each quantified hit number. MS2
                    // results cover every hit.
                    if (IsMS1Quantitation == true && MS1QuantitationResults != null)
                    {
                        //The new protein hit ids and the associated ranges
                        //These may be padded by holes, but for back compatibility with previous purifier version we set this to 1->maxhitid
                        quantRange_ = new PurifierNumberRanges(1, Search.Summary.getNumberOfHits());
                        for (int i = 1; i <= MS1QuantitationResults.getNumHits(); ++i)
                        {
                            int hitId = MS1QuantitationResults.getHit(i).getHitNumber();
                            quantRange_.AppendRange(hitId, hitId);
                        }
                    }
                    else if (IsMS1Quantitation == false && MS2QuantitationResults != null)
                    {
                        // Contains all hits
                        quantRange_ = new PurifierNumberRanges(1, Search.Summary.getNumberOfHits());
                        quantRange_.AppendRange(1, Search.Summary.getNumberOfHits());
                    }
                }
                return quantRange_;
            }
            internal set
            {
                quantRange_ = value;
            }
        }
        /// <summary>
        /// The search object that this quantitation relates to
        /// </summary>
        public Search Search { get; private set; }

        /// <summary>
        /// Returns whether the owning search has been marked for deletion or this has been
        /// </summary>
        public bool IsDelete
        {
            get
            {
                if (this.Search != null && this.Search.IsDelete)
                {
                    return true;
                }

                return isDelete_;
            }
            set
            {
                if (isDelete_ != value)
                {
                    isDelete_ = value;
                    //If we are marking this object for deletion the unload cleanly to free resources
                    if (IsDelete == true)
                    {
                        this.WasLoaded = Loaded;
                        this.Unload(false);
                    }
                    RaisePropertyChanged("IsDelete");
                }
            }
        }

        /// <summary>
        /// Local property used while a search is marked for deleted to rememeber its original state
        /// </summary>
        internal bool? WasLoaded
        {
            get
            {
                return wasLoaded_;
            }
            set
            {
                wasLoaded_ = value;
            }
        }

        /// <summary>
        /// Whether the msparser quantitation results object is instantiated aka valid constructure
        /// </summary>
        public bool Loaded
        {
            get
            {
                return this.MsParserQuantitationResults != null;
            }
        }
        MultipleXIC multiXIC_;
        /// <summary>
        /// Lazy creation of xic data.  CACHE THIS OBJECT OR RISK REDOING WORK.  NEVER RUN IT ON THE UI THREAD
        /// </summary>
        public MultipleXIC MultiXIC
        {
            get
            {
                if (this.IsMS1Quantitation)
                {
                    if (multiXIC_ == null)
                    {
                        this.multiXIC_ = new MultipleXIC();
                        ms_quant_method qm = GetQuantitationMethod();
                        //Use the old way of looking at things if either is average or replicate
                        if ((qm.getProtocol().getAverage() != null) || (qm.getProtocol().getReplicate() != null))
                        {
                            this.multiXIC_.Init(xic.MultipleXIC.XICSource_e.survey);
                        }
                        else if ((qm.getProtocol().getPrecursor() != null))
                        {
                            //Double-check as Domain menu states "Integration from survey scan"
                            this.multiXIC_.Init(qm.getIntegration().getSource().EqualsIgnoreCase("survey") ? xic.MultipleXIC.XICSource_e.survey : xic.MultipleXIC.XICSource_e.zoom);
                        }
                    }
                    return multiXIC_;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Whether the quantitation results relate to ms1 based quantitation, that is the results have been merged (if any) and loaded into the cdb format
        /// </summary>
        public bool IsMS1Quantitation
        {
            get
            {
                // The data counts as MS1 when MS1 results are loaded, or when a stream entry
                // exists with no MS2 results, or when the method is an MS1 method.
                return MS1QuantitationResults != null || (DistillerDataQuant != null && MS2QuantitationResults == null) || GetQuantitationMethod() != null && GetQuantitationMethod().IsMS1QuantMethod();
            }
        }
        /// <summary>
        /// Convenience method to avoid having to retrieve the quant method and query it
        /// </summary>
        public bool IsAverage
        {
            get
            {
                return IsMS1Quantitation && GetQuantitationMethod().getProtocol().getAverage() != null;
            }
        }

        /// <summary>
        /// Convenience method to avoid having to retrieve the quant method and query it
        /// </summary>
        public bool IsPrecursor
        {
            get
            {
                return (IsMS1Quantitation && GetQuantitationMethod().getProtocol().getPrecursor() != null);
            }
        }
        /// <summary>
        /// Convenience method to avoid having to retrieve the quant method and query it
        /// </summary>
        public bool IsReplicate
        {
            get
            {
                return (IsMS1Quantitation && GetQuantitationMethod().getProtocol().getReplicate() != null);
            }
        }
        /// <summary>
        /// The reference protein for an average quantitation experiment, or null if not an average quantitation or not loaded
        /// </summary>
        public IPurifierProtein AverageReferenceProtein
        {
            get
            {
                if (IsAverage && this.Loaded == true)
                {
                    int hitId = MS1QuantitationResults.getAverageResults().getReferenceHitId();

                    //0 means we have the protein, but no hit number to match up with protein hits, which would indicate the protein is not in this result, so return null protein
                    //By returning null we will indicate to the user that the protein is not in the results
                    int memberNumber = MS1QuantitationResults.getAverageResults().getReferenceMemberNumber();
                    // A member number of 0 or less is treated as member 1.
                    if (memberNumber <= 0)
                    {
                        memberNumber = 1;
                    }
                    return this.Search.ProteinsManager.GetProtein(hitId, memberNumber);
                }
                else if (IsAverage == true && GetQuantitationMethod().getProtocol().getAverage().getReferenceAccession().IsNullOrWhiteSpace() == false)
                {
                    string referenceAccession = GetQuantitationMethod().getProtocol().getAverage().getReferenceAccession();
                    string database = GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase();
                    IPurifierProtein protein = null;
                    // With several databases and no stored database name, each database is
                    // searched in turn. An unknown stored name falls back to database 1.
                    if (this.Search.DatabaseNames.Count > 1)
                    {
                        if (GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase().IsNullOrWhiteSpace())
                        {
                            //Do this the slow way
                            for (int d = 1; d <= this.Search.DatabaseNames.Count && protein == null; ++d)
                            {
                                protein = this.Search.ProteinsManager.GetProtein(referenceAccession, d);
                            }
                        }
                        else
                        {
                            int databaseIndex = this.Search.DatabaseNames.Contains(GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase()) ? this.Search.DatabaseNames.IndexOf(GetQuantitationMethod().getProtocol().getAverage().getReferenceDatabase()) + 1 : 1;
                            protein = this.Search.ProteinsManager.GetProtein(referenceAccession, databaseIndex);
                        }
                    }
                    else
                    {
                        protein = this.Search.ProteinsManager.GetProtein(referenceAccession, 1);
                    }
                    return protein;
                }                
                return null;
            }
        }
        /// <summary>
        /// Whether the underlying msparser object is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.MsParserQuantitationResults == null)
                {
                    return false;
                }
                return MsParserQuantitationResults.isValid();
            }
        }
        /// <summary>
        /// Pseudo stream object to store and retrieve the Task id and stream number of the mdro stream for the results associated with this quantitation results
        /// </summary>
        public ms_distiller_data_quant DistillerDataQuant
        {
            get
            {
                // A stream entry exists only when both a task id and a non-negative stream number
                // are set.
                if (taskId_.IsNullOrWhiteSpace() == false && projectStreamId_ > -1)
                {
                    return new ms_distiller_data_quant(taskId_, projectStreamId_);
                }
                return null;
            }
            internal set
            {
                if (value != null)
                {
                    if (projectStreamId_ != value.getStreamNumber())
                    {
                        projectStreamId_ = value.getStreamNumber();
                    }
                    if (taskId_ != value.getTaskId())
                    {
                        taskId_ = value.getTaskId();
                    }
                }
                else
                {
                    projectStreamId_ = -1;
                    taskId_ = null;
                }
            }
        }
        /// <summary>
        /// Number of this quantitation within the associated search, or -1 if this is obtained from an /x4d project
        /// </summary>
        public int ProjectStreamId
        {
            get
            {
                // A negative id is refreshed from the stream entry, but only for MS1 data.
                if (projectStreamId_ < 0 && DistillerDataQuant != null && this.IsMS1Quantitation)
                {
                    projectStreamId_ = DistillerDataQuant.getStreamNumber();
                }
                return projectStreamId_;
            }
        }
        public bool IsNewReport
        {
            get
            {
                return newReport_;
            }
        }
        #endregion Properties



        #region Constructor/Factory methods

        public QuantitationData()
        {

        }
        
        /// <summary>
        /// Internal constructor used by the bulk creation methods, which retrieve the stream number and relevant quantitation objects without doing a full load as this takes time and resource
        /// </summary>
        /// <param name="search"></param>
        /// <param name="rovFileDetails">Provides the task id and mdro project stream number</param>
        internal QuantitationData(Search search, ms_distiller_data_quant rovFileDetails)
        {
            this.Search = search;
            this.DistillerDataQuant = rovFileDetails;
        }

        internal QuantitationData(Search search, ms_quantitation quantitationResults, ms_distiller_data_quant rovFileDetails = null, ms_quant_method updatedMethod = null)
        {
            this.quantResults_ = quantitationResults;
            this.Search = search;
            this.DistillerDataQuant = rovFileDetails;

            if (quantitationResults is ms_ms2quantitation)
            {
                ms_ms2quantitation msQuantRes = this.quantResults_ as ms_ms2quantitation;
                // Need to update the report ratios if we are editing them
                if (updatedMethod != null)
                {
                    int idx;
                    // remove existing report ratios in each rov file
                    for (idx = 0; idx < this.Search.Mascotresfile.getNumberOfResfiles(); ++idx)
                    {
                        VectorString ratios = msQuantRes.getReportRatioNamesInFile((uint)(idx + 1));
                        for (int jdx = 0; jdx < ratios.Count; ++jdx)
                        {
                            msQuantRes.removeReportRatioInFile((uint)(idx + 1), ratios[jdx]);
                        }
                    }
                    for (idx = 0; idx < this.Search.Mascotresfile.getNumberOfResfiles(); ++idx)
                    {
                        for (int jdx = 0; jdx < updatedMethod.getNumberOfReportRatios(); ++jdx)
                        {
                            msQuantRes.setReportRatioInFile((uint)(idx + 1), updatedMethod.getReportRatioByNumber(jdx).getName(), updatedMethod.getReportRatioByNumber(jdx));
                        }
                    }
                }

                // Intensities are normalised before peptide ratios, the same order as the calls
                // here.
                msQuantRes.normaliseIntensities();
                msQuantRes.normalisePeptideRatios();
                uint progress = 0;
                // The progress total counts family members for family reports and hits otherwise.
                // It is one step per anchor protein.
                uint done = (uint)(this.Search.IsFamilyReport == true ? this.Search.PeptideSummary.getNumberOfFamilyMembers() : this.Search.PeptideSummary.getNumberOfHits());

                using (var progressWrapper = new PurifierProgressWrapper(1, TaskNames.TASK_LOAD_QUANTITATION_DATA, false, false))
                {
                    foreach (PurifierProteinMascot proteinHit in search.AnchorProteins())
                    {
                        foreach (string ratioName in this.GetRatioNames())
                        {
                            // For MS2 results loaded from a project, user edits are rebuilt by
                            // comparing the protein statistics with the per-peptide flags. A key
                            // listed as excluded but not flagged is recorded as an exclusion. An
                            // active key that is flagged is recorded as an inclusion.
                            ms_protein_quant_ratio proteinQuantRatio = this.quantResults_.getProteinRatio(proteinHit.Accession, proteinHit.DB, ratioName);
                            ms_peptide_quant_key_vector excluded_keys = proteinQuantRatio.getExcludedKeys();
                            ms_peptide_quant_key_vector active_keys = proteinQuantRatio.getActiveKeys();
                            for (int idx = 0; idx < excluded_keys.size(); ++idx)
                            {
                                ms_peptide_quant_key key = excluded_keys.get(idx);
                                if (!quantResults_.isPeptideRatioExcluded(key, ratioName))
                                {
                                    this.ExcludePeptideRatio(proteinHit.Accession, proteinHit.DB, ratioName, key);
                                }
                            }
                            for (int idx = 0; idx < active_keys.size(); ++idx)
                            {
                                ms_peptide_quant_key key = active_keys.get(idx);
                                if (quantResults_.isPeptideRatioExcluded(key, ratioName))
                                {
                                    this.IncludePeptideRatio(proteinHit.Accession, proteinHit.DB, ratioName, key);
                                }
                            }
                        }
                        ++progress;
                        short perc = (short)ExtensionMethods.ExpressAsPercentage(progress, done);
                        progressWrapper.UpdateProgress(1, perc, perc, false, progress + " / " + done, ProgressStatus.RunningNoCancel);
                    }
                }
            }
            else
            {
                loadPurifierMS1Cache();
            }
            // An invalid parser object is only logged, and construction still completes. Callers
            // check IsValid or Loaded.
            if (!quantResults_.isValid())
            {
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Interface, this.quantResults_.getLastError(), this.quantResults_.getLastErrorString());                
            }
        }

        internal QuantitationData(Search search, ms_quant_configfile quantitationSettings, VectorString ms1QuantResultFiles,
                                     VectorString ms1QuantCacheFiles = null, ms_distiller_data_quant rovFileDetails = null, bool newResult = true, string mergedResultCDB = null, string mergedResultCache = null)
        {            
            this.Search = search;
            this.ms1QuantResultFiles_ = ms1QuantResultFiles;
            this.ms1QuantCacheFiles_ = ms1QuantCacheFiles;
            this.DistillerDataQuant = rovFileDetails;
            this.newReport_ = newResult;
            // More than one result file means a multifile dataset. Each file is registered against
            // its subsearch by position, so the file list must match the resfile order.
            if (ms1QuantResultFiles_.Count > 1)
            {
                if (search.IsSubSearch == true)
                {
                    PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Warning, ms_loggingmonitor.Source_e.Database, 263067, "New QuantitationData is from a multifile dataset, but the passed search has been tagged as a subsearch of a merged search.  Results may be invalid");
                }
                else
                {
                    for (int i = 0, count = search.Mascotresfile.getNumberOfResfiles(); i < count; ++i)
                    {
                        string sourceResfileTaskId = search.Mascotresfile.getResfile(i + 1).getUniqueTaskID();
                        string cdbFile = ms1QuantResultFiles[i];
                        string cacheFile = null;
                        // Cache files are used only when there is exactly one per result file.
                        // Otherwise the subsearches are registered without caches.
                        if (ms1QuantCacheFiles != null && ms1QuantCacheFiles.Count == ms1QuantResultFiles.Count)
                        {
                            cacheFile = ms1QuantCacheFiles[i];
                        }
                        if (!this.Search.ProjectManager.Multiproject.SetSubSearchQuantitationResults(i + 1, sourceResfileTaskId, quantitationSettings, cdbFile, cacheFile))
                        {
                            this.Search.addError(ErrorCodes_e.ERR_OPEATION_FAILED, "SetSubSearchQuantitationResults", ErrorCodes_e.ERR_UNKNOWN_TASKID.GetErrorString(sourceResfileTaskId));
                        }                        
                    }
                }

                if (this.Search.Loaded == true)
                {
                    //We may have the results from a merged cdb and loaded search, then create a new quant results object line we can set the quant range on
                    if (mergedResultCDB.IsNullOrWhiteSpace() == false && mergedResultCache.IsNullOrWhiteSpace() == false && File.Exists(mergedResultCDB) && File.Exists(mergedResultCache))
                    {
                        this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0));
                        (quantResults_ as ms_ms1quantitation).LoadMS1QuantitationCdbFiles(quantitationSettings.getMethodByNumber(0), mergedResultCDB, mergedResultCache, null);
                    }
                    else
                    {
                        long progressId = search.ProjectManager.ProgressPump.AddProgressItem(ms1QuantResultFiles_.Count, TaskNames.TASK_MERGEMS1QUANTITATION, true, false, true);
                        search.ProjectManager.ProgressPump.UpdateProgressIndeterminate(progressId, TaskNames.TASK_MERGEMS1QUANTITATION, ProgressStatus.RunningNoCancel, -1);
                        try
                        {
                            if (this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count > 0)
                            {
                                this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0));
                                (quantResults_ as ms_ms1quantitation).LoadMergedReport(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0), ms1QuantResultFiles_, ms1QuantCacheFiles_, new CancellationToken(), null);
                            }
                            else
                            {
                                this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0));
                                (quantResults_ as ms_ms1quantitation).mergeQuantitationResults(ms1QuantResultFiles_, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS.KEEP_NOTHING);
                            }
                            // The merged result is written to temp files and reloaded from them,
                            // so the object is backed by a single cdb and cache pair. The merge
                            // object is disposed first.
                            string mergedCDB = search.ProjectManager.GetTempFileName();
                            string mergedCache = search.ProjectManager.GetTempFileName();
                            (quantResults_ as ms_ms1quantitation).saveCdbFile(mergedCDB, mergedCache);
                            this.quantResults_.Dispose();
                            this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0));
                            (quantResults_ as ms_ms1quantitation).LoadMS1QuantitationCdbFiles(quantitationSettings.getMethodByNumber(0), mergedCDB, mergedCache, null, false);
                        }
                        finally
                        {
                            search.ProjectManager.ProgressPump.CompleteTask(progressId);
                        }
                    }
                }
            }
            else
            {
                // A single file is loaded as cdb and cache when a cache exists, and parsed as XML
                // otherwise. Nothing is loaded when the search itself is not loaded.
                if (this.Search.Loaded == true)
                {
                    if (ms1QuantCacheFiles_ != null && ms1QuantCacheFiles_.Count > 0)
                    {
                        this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0));
                        (quantResults_ as ms_ms1quantitation).LoadMS1QuantitationCdbFiles(quantitationSettings.getMethodByNumber(0), ms1QuantResultFiles_[0], ms1QuantCacheFiles_[0], null);
                    }
                    else
                    {
                        this.quantResults_ = ms_ms1quantitation.openQuantitationXmlResults(this.Search.PeptideSummary, quantitationSettings.getMethodByNumber(0), ms1QuantResultFiles_[0], this.Search.ProjectManager.XmlSchemaPath);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the quantitation result from the given project.  It assumes that we want all the quantitation data in one object
        /// The linking between distiller data 2 and the project, and the and single search and multifile master project is abstracted
        /// by the IProject and Search relationship
        /// </summary>
        /// <param name="search">The owning search</param>
        /// <param name="quantitationSettings">The quantitation method settings constructed from the distiller data</param>
        /// <param name="quantitationProject">The project to load the qunatitation results from (either master or a sub project, master should be the one where quant data is created)</param>
        /// <param name="allNew">Force the quantitation details obejct to load the data from the given project file, otherwise attempts to uses mdro project streams if available</param>        
        /// <returns>The loaded quantitation results or null</returns>
        internal static QuantitationData LoadMS1QuantitationResults(Search search, ms_quant_configfile quantitationSettings, QuantlibProject quantitationProject, bool allNew, PurifierNumberRanges quantRange, params QuantlibProject[] subProjects)
        {
            QuantitationData data = null;
            VectorString resultFiles = new VectorString();
            VectorString cacheFiles = new VectorString();
            string mergedCDB = string.Empty, mergedCache = string.Empty;
            bool ok = true;
            if (search.IsMergedSearch() == true && quantitationProject is QuantlibMasterProject && subProjects != null && subProjects.Length != 0)
            {
                // Mode 1 (allNew) saves the master project's current results as the merged pair
                // and collects the subproject files. Mode 2 rebuilds the merged pair from the
                // subproject files.
                int mode = allNew == true ? 1 : 2;//change this if different scenarios call this method, or add as a method arg
                switch (mode)
                {
                    case 1:
                        mergedCDB = search.ProjectManager.GetTempFileName();
                        mergedCache = search.ProjectManager.GetTempFileName();
                        if (quantitationProject.saveMs1QuantitationCdbFiles(mergedCDB, mergedCache))
                        {
                            for (int i = 0; i < subProjects.Length && ok == true; ++i)
                            {
                                string cdbFile, cacheFile;
                                if (subProjects[i].getQuantResultsFilenames(out cdbFile, out cacheFile))
                                {
                                    resultFiles.Add(cdbFile);
                                    cacheFiles.Add(cacheFile);
                                    // Extracted subproject files are registered as temporary, so
                                    // the project manager can delete them.
                                    if (search.ProjectManager is ProjectManager)
                                    {
                                        ((search.ProjectManager as ProjectManager).TemporaryFiles).Add(cdbFile);
                                        ((search.ProjectManager as ProjectManager).TemporaryFiles).Add(cacheFile);
                                    }
                                }
                                else
                                {
                                    ok = false;
                                }
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                        break;
                    case 2:
                        mergedCDB = search.ProjectManager.GetTempFileName();
                        mergedCache = search.ProjectManager.GetTempFileName();
                        // Any subproject that fails to supply files stops the loop and leaves ok
                        // false, so no data object is created.
                        for (int i = 0; i < subProjects.Length && ok == true; ++i)
                        {
                            string cdbFile, cacheFile;
                            if (subProjects[i].getQuantResultsFilenames(out cdbFile, out cacheFile))
                            {
                                resultFiles.Add(cdbFile);
                                cacheFiles.Add(cacheFile);
                                if (search.ProjectManager is ProjectManager)
                                {
                                    ((search.ProjectManager as ProjectManager).TemporaryFiles).Add(cdbFile);
                                    ((search.ProjectManager as ProjectManager).TemporaryFiles).Add(cacheFile);
                                }
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                        if (ok == true)
                        {
                            using (ms_ms1quantitation masterResults = new ms_ms1quantitation(search.PeptideSummary, quantitationSettings.getMethodByNumber(0)))
                            {
                                if (masterResults.LoadMergedReport(search.PeptideSummary, quantitationSettings.getMethodByNumber(0), resultFiles, cacheFiles, new CancellationToken(), null))
                                {
                                    ok = masterResults.saveCdbFile(mergedCDB, mergedCache);
                                }
                                else
                                {
                                    ok = false;
                                }
                            }
                        }
                        break;
                }
            }
            else if (allNew == true)
            {
                string cdbFile, cacheFile;
                // When the project has no stored file names, temp names are used for the export.
                if (quantitationProject.getQuantResultsFilenames(out cdbFile, out cacheFile) == false)
                {
                    cdbFile = search.ProjectManager.GetTempFileName();
                    cacheFile = search.ProjectManager.GetTempFileName();
                }
                if (quantitationProject.saveMs1QuantitationCdbFiles(cdbFile, cacheFile))
                {
                    resultFiles.Add(cdbFile);
                    cacheFiles.Add(cacheFile);
                }
                else
                {
                    ok = false;
                }
            }
            else
            {
                string cdbFile, cacheFile;
                if (quantitationProject.getQuantResultsFilenames(out cdbFile, out cacheFile, false))
                {
                    resultFiles.Add(cdbFile);
                    cacheFiles.Add(cacheFile);
                }
                else
                {
                    ok = false;
                }
            }
            if (ok == true)
            {
                data = new QuantitationData(search, quantitationSettings, resultFiles, cacheFiles, null, true, mergedCDB, mergedCache);
                PurifierApiUtils.InitialiseAverageQuant(data);
            }
            if (data != null && quantRange != null)
            {
                // A caller-supplied range replaces whatever the constructor derived.
                data.quantRange_ = quantRange;
            }
            return data;
        }

        /// <summary>
        /// Loads the ms1 1st pass quantitation file for the search from the project streams
        /// </summary>
        /// <returns>If Loaded at the end of the function (true if already loaded or just loaded successfully, false if IsDelete is true or no quantitation adata to load or failed to load)</returns>
        public bool LoadMS1QuantResults()
        {
            try
            {
                // Replicate quantitations cannot be loaded from a DAT-type project, so an error is
                // recorded instead.
                if (this.Search.QuantitationMethod.IsReplicate() == true && this.Search.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.DAT)
                {
                    this.Search.addError(ErrorCodes_e.ERR_LOAD_REPLICATE_SUBPROJECT, ErrorCodes_e.ERR_LOAD_REPLICATE_SUBPROJECT.GetErrorString());
                    return false;
                }
                if (this.Loaded == false)
                {
                    if (this.IsDelete == true)
                    {
                        return false;
                    }

                    string cdbFile, cacheFile;
                    if (GetQuantitationResultFiles(out cdbFile, out cacheFile) == true)
                    {
                        // The cached lists are reset only when they do not hold exactly one file,
                        // so a single-file list is kept as it is.
                        if (ms1QuantResultFiles_ == null || ms1QuantResultFiles_.Count != 1)
                        {
                            ms1QuantResultFiles_ = new VectorString();
                            ms1QuantResultFiles_.Add(cdbFile == null ? "" : cdbFile);
                        }
                        if (ms1QuantCacheFiles_ == null || ms1QuantCacheFiles_.Count != 1)
                        {
                            ms1QuantCacheFiles_ = new VectorString();
                            ms1QuantCacheFiles_.Add(cacheFile == null ? "" : cacheFile);
                        }
                        // The method from the results is preferred. The search's method is the
                        // fallback when nothing is loaded.
                        ms_quant_method qm = this.GetQuantitationMethod() != null ? this.GetQuantitationMethod() : this.Search.QuantitationMethod;
                        this.quantResults_ = new ms_ms1quantitation(this.Search.PeptideSummary, qm);
                        ((this.quantResults_) as ms_ms1quantitation).LoadMS1QuantitationCdbFiles(qm, cdbFile, cacheFile, null);
                        if (MS1QuantitationResults == null || MS1QuantitationResults.isValid() == false)
                        {
                            if (MS1QuantitationResults != null)
                            {
                                this.Search.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, String.Format("Failed to load quantitation results.  Reason: {0}", MS1QuantitationResults.getLastErrorString()));
                            }
                            return false;
                        }

                        // The range is restored from the internal cache only when no range has
                        // already been set.
                        if (this.quantRange_ == null)
                        {
                            loadPurifierMS1Cache();
                        }
                    }
                    else
                    {
                        ErrorCodes_e.ERR_OPEATION_FAILED.LogMessage(ms_loggingmonitor.Source_e.Database, "GetQuantitationResultFiles", this.IsMS1Quantitation == false ? this.Search.getLastErrorString() : "Not MS1 quantitation data");
                        return false;
                    }

                    // Average quantitations need their reference protein initialised after every
                    // load.
                    if (this.GetQuantitationMethod().IsAverage())
                    {
                        PurifierApiUtils.InitialiseAverageQuant(this);
                    }

                    this.RaisePropertyChanged("Loaded");
                }
                return true;
            }
            catch (Exception e)
            {
                var e2 = new PurifierApiInternalException(e);
                Search.addError(e2.ErrorCode, e2.Message);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Database, (int)e2.ErrorCode, e.Message);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Database, (int)e2.ErrorCode, e.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Tries to get the subproject quantification results that match the given project index.  If it cannot find the project index in the current search object
        /// project manager or the quantitation is not a replicate, it returns false and subprojectReplicateData is null
        /// </summary>
        /// <param name="projectIndex"></param>
        /// <param name="subprojectReplicateData"></param>
        /// <returns></returns>
        internal bool TryGetSubprojectReplicateResults(int projectIndex, out ms_ms1quantitation subprojectReplicateData)
        {
            subprojectReplicateData = null;

            if (replicateSubProjectResults_ == null)
            {
                replicateSubProjectResults_ = new Dictionary<string, KeepAliveWrapper<ms_ms1quantitation>>();
            }

            // Subproject results exist only for replicate quantitations of merged searches. The
            // project index is 1-based, from 1 to the number of projects.
            if (this.Search.QuantitationMethod.IsReplicate() && this.Search.IsMergedSearch() && projectIndex >= 1 && projectIndex <= this.Search.ProjectManager.GetNumberOfProjects())
            {
                //Retrieve the task id of the project/sub search with the given index.  Use this to get the full Search object
                string taskId = this.Search.GetTaskId(projectIndex);

                // Loaded subproject results are cached by task id. A failed load is not cached, so
                // it is retried on the next call.
                if (replicateSubProjectResults_.ContainsKey(taskId) == false)
                {
                    //Find the subproject load the quantitation results.
                    IProject subProject = this.Search.ProjectManager.GetProject(projectIndex);

                    //The project we are returning data from
                    string replicateFile = string.Empty, cacheFile = string.Empty;
                    if (subProject != null && (subProject as Project).GetSubSearch(taskId).QuantitationResults.GetQuantitationResultFiles(out replicateFile, out cacheFile))
                    {
                        //Ok so subprojects of a merged project do contain a .rov project file with quantitation set
                        //and we have the rov file task id from this subproject/search (not the project anchor rov task id)
                        ms_ms1quantitation replicateData = new ms_ms1quantitation(Search.PeptideSummary, this.Search.QuantitationMethod);
                        if(replicateData.LoadMS1QuantitationCdbFiles(this.Search.QuantitationMethod, replicateFile, cacheFile, null, false) == false)
                        {
                            replicateData = null;
                        }
                        else
                        {
                            replicateSubProjectResults_.Add(taskId, new KeepAliveWrapper<ms_ms1quantitation>(replicateData));
                        }
                    }
                }
                if (replicateSubProjectResults_.ContainsKey(taskId) == true)
                {
                    subprojectReplicateData = replicateSubProjectResults_[taskId].Value;
                }
            }

            return subprojectReplicateData != null;
        }

        /// <summary>
        /// Prepares the quantitation part of this for being garbage cleaned.  This does not unset the multifile mergedCDB
        /// </summary>
        public void Unload(bool cacheFiles = true)
        {
            // Unload on an unloaded object is a no-op.
            if (!Loaded)
            {
                return;
            }

            //Fudge to allow for old functionality of load to recalc initial include/exclude lists then require these to be different to the actuals before saving project file
            //Unless the user has previously been doing stuff and not saved since constructing the object, it should be empty and then recalced
            if (initialised_)
            {
                this.initialised_ = false;
            }

            // The MS1 file lists are reset here before the checks below. Those checks therefore
            // always find them empty, and a fresh cache pair is saved when cacheFiles is true.
            if (IsMS1Quantitation)
            {
                this.ms1QuantResultFiles_ = new VectorString();
                this.ms1QuantCacheFiles_ = new VectorString();
            }



            if (Loaded)//already loaded
            {
                if (IsMS1Quantitation)
                {
                    if (this.ms1QuantResultFiles_ == null || this.ms1QuantResultFiles_.Count == 0)
                    {
                        if (cacheFiles == true)
                        {
                            ErrorCodes_e.LOG_CREATING_CACHE_FILE.LogMessage(ms_loggingmonitor.Source_e.Database, "ms1 quantitation");

                            string resultsFile = Search.GetTempFilename();
                            string cacheFile = Search.GetTempFilename();
                            if (this.MS1QuantitationResults != null && this.MS1QuantitationResults.saveCdbFile(resultsFile, cacheFile) == true)
                            {
                                if (this.ms1QuantResultFiles_ == null)
                                {
                                    this.ms1QuantResultFiles_ = new VectorString();
                                }
                                if (this.ms1QuantCacheFiles_ == null)
                                {
                                    this.ms1QuantCacheFiles_ = new VectorString();
                                }
                                this.ms1QuantResultFiles_.Add(resultsFile);
                                this.ms1QuantCacheFiles_.Add(cacheFile);
                            }
                            else
                            {
                                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Interface, this.MS1QuantitationResults.getLastError(), string.Format("Failed to cache quantitation result files.  Reason: {0}", this.MS1QuantitationResults.getLastErrorString()));
                            }
                        }
                    }
                }
                else if (!IsMS1Quantitation && !IsDelete)
                {
                    // Deleted MS2 results are not cached. The old temp cdb is removed before a new
                    // one is written.
                    if (cacheFiles == true)
                    {
                        ErrorCodes_e.LOG_CREATING_CACHE_FILE.LogMessage(ms_loggingmonitor.Source_e.Database, "ms2 quantitation");
                        if (!this.ms2QuantCDBFile_.IsNullOrWhiteSpace() && File.Exists(this.ms2QuantCDBFile_))
                        {
                            File.Delete(this.ms2QuantCDBFile_);
                        }
                        this.ms2QuantCDBFile_ = this.Search.ProjectManager.GetTempFileName();
                        (MS2QuantitationResults as ms_ms2quantitation).saveCdbFile(ms2QuantCDBFile_);
                    }
                }

                if (mUserExcludedPeptideRatios_ != null)
                {
                    mUserExcludedPeptideRatios_.Clear();
                }
                if (mUserIncludedPeptideRatios_ != null)
                {
                    mUserIncludedPeptideRatios_.Clear();
                }
                if (replicateSubProjectResults_ != null)
                {
                    foreach(KeepAliveWrapper<ms_ms1quantitation> k in replicateSubProjectResults_.Values)
                    {
                        try
                        {
                            k.Dispose();
                        }
                        catch { }
                    }
                    replicateSubProjectResults_ = null;
                }
                // The parser object is disposed last. The cache saves above still need it.
                quantResults_.Dispose();
                quantResults_ = null;

                this.RaisePropertyChanged("Loaded");
            }
        }
        #endregion

        #region Public helper methods
        #region Setters
        /// <summary>
        /// Excludes a given peptide ratio in the quantitation results for the given protein hit and ratio name.
        /// The given key must be in the list of active keys, in order to move from active to excluded
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        /// <param name="peptideKey"></param>
        public void ExcludePeptideRatio(string accession, int dbIdx, string ratioName, ms_peptide_quant_key peptideKey)
        {
            if (peptideKey != null)
            {
                try
                {
                    string key = makeRatioKey(accession, dbIdx, ratioName);
                    if (mUserIncludedPeptideRatios_ != null && mUserIncludedPeptideRatios_.ContainsKey(key))
                    {
                        if (mUserIncludedPeptideRatios_[key].Contains(peptideKey) == true)
                        {
                            mUserIncludedPeptideRatios_[key].Remove(peptideKey);
                        }
                    }
                    // An inclusion is cleared first, even when the parser already excludes the
                    // key. The early return then only skips recording a redundant exclusion.
                    if (MsParserQuantitationResults.isPeptideRatioExcluded(peptideKey, ratioName))
                    {
                        return;
                    }
                    if (mUserExcludedPeptideRatios_ == null)
                    {
                        mUserExcludedPeptideRatios_ = new Dictionary<string, ms_peptide_quant_key_vector>();
                    }
                    if (mUserExcludedPeptideRatios_.ContainsKey(key) == false)
                    {
                        mUserExcludedPeptideRatios_[key] = new ms_peptide_quant_key_vector();
                    }
                    if (mUserExcludedPeptideRatios_[key].Contains(peptideKey) == false)
                    {
                        mUserExcludedPeptideRatios_[key].push(peptideKey);
                    }
                }
                finally
                {
                    //The results files will be out of date so clear them, and some other member should be able to update them now
                    if (IsMS1Quantitation == true && ms1QuantResultFiles_ != null && ms1QuantResultFiles_.Count > 0)
                    {
                        ms1QuantCacheFiles_ = new VectorString();
                        ms1QuantResultFiles_ = new VectorString();
                    }
                    IsChanged = true;
                }
            }
        }
        /// <summary>
        /// Removes any indication that the user has toggles the selection status of any peptides in the given protein hit and ratio name
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        public void ClearExcludedPeptideRatios(string accession, int dbIdx, string ratioName)
        {
            string key = makeRatioKey(accession, dbIdx, ratioName);
            if (mUserExcludedPeptideRatios_ != null && mUserExcludedPeptideRatios_.ContainsKey(key))
            {
                mUserExcludedPeptideRatios_.Remove(key);
                // MS1 results take the lists as arguments on each ratio call, so only the MS2
                // parser state needs resetting.
                if(IsMS1Quantitation == false)
                {
                    (MsParserQuantitationResults as ms_ms2quantitation).excludeProteinPeptideRatioKeys(accession, dbIdx, ratioName, new ms_peptide_quant_key_vector());
                }
            }
            if (IsMS1Quantitation == true && ms1QuantResultFiles_ != null && ms1QuantResultFiles_.Count > 0)
            {
                ms1QuantCacheFiles_ = new VectorString();
                ms1QuantResultFiles_ = new VectorString();
            }
            IsChanged = true;
        }

        /// <summary>
        /// Includes a given peptide ratio in the quantitation results for the given protein hit and ratio name.
        /// The given key must be in the list of excluded keys, in order to move from excluded to active
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        /// <param name="peptideKey"></param>
        public void IncludePeptideRatio(string accession, int dbIdx, string ratioName, ms_peptide_quant_key peptideKey)
        {
            if (peptideKey != null)
            {
                try
                {
                    string key = makeRatioKey(accession, dbIdx, ratioName);
                    if (mUserExcludedPeptideRatios_ != null && mUserExcludedPeptideRatios_.ContainsKey(key))
                    {
                        if (mUserExcludedPeptideRatios_[key].Contains(peptideKey) == true)
                        {
                            mUserExcludedPeptideRatios_[key].Remove(peptideKey);
                        }
                    }
                    if (mUserIncludedPeptideRatios_ == null)
                    {
                        mUserIncludedPeptideRatios_ = new Dictionary<string, ms_peptide_quant_key_vector>();
                    }
                    // This mirrors the exclude path: a key the parser already includes needs no
                    // user inclusion record. Any user exclusion has already been removed above.
                    if (MsParserQuantitationResults.isPeptideRatioExcluded(peptideKey, ratioName) == false)
                    {
                        return;
                    }
                    if (mUserIncludedPeptideRatios_.ContainsKey(key) == false)
                    {
                        mUserIncludedPeptideRatios_[key] = new ms_peptide_quant_key_vector();
                    }
                    if (mUserIncludedPeptideRatios_[key].Contains(peptideKey) == false)
                    {
                        mUserIncludedPeptideRatios_[key].push(peptideKey);
                    }
                }
                finally
                {
                    //The results files will be out of date so clear them, and some other member should be able to update them now
                    if (IsMS1Quantitation == true && ms1QuantResultFiles_ != null && ms1QuantResultFiles_.Count > 0)
                    {
                        ms1QuantCacheFiles_ = new VectorString();
                        ms1QuantResultFiles_ = new VectorString();
                    }
                    IsChanged = true;
                }
            }
        }
        /// <summary>
        /// Removes any indication that the user has toggles the selection status of any peptides in the given protein hit and ratio name
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        public void ClearIncludedPeptideRatios(string accession, int dbIdx, string ratioName)
        {
            string key = makeRatioKey(accession, dbIdx, ratioName);
            if (mUserIncludedPeptideRatios_ != null && mUserIncludedPeptideRatios_.ContainsKey(key))
            {
                mUserIncludedPeptideRatios_.Remove(key);
                if (IsMS1Quantitation == false)
                {
                    (MsParserQuantitationResults as ms_ms2quantitation).includeProteinPeptideRatioKeys(accession, dbIdx, ratioName, new ms_peptide_quant_key_vector());
                }
            }
            if (IsMS1Quantitation == true && ms1QuantResultFiles_ != null && ms1QuantResultFiles_.Count > 0)
            {
                ms1QuantCacheFiles_ = new VectorString();
                ms1QuantResultFiles_ = new VectorString();
            }
            IsChanged = true;
        }

        /// <summary>
        /// Clears the user selection status for all peptides in all proteins in this search
        /// </summary>
        public void ClearAllUserPeptideSelections()
        {
            foreach (PurifierProteinMascot hit in this.Search.AnchorProteins())
            {
                foreach (string ratio in this.GetRatioNames())
                {
                    this.ClearExcludedPeptideRatios(hit.Accession, hit.DB, ratio);
                    this.ClearIncludedPeptideRatios(hit.Accession, hit.DB, ratio);
                }
            }
            IsChanged = true;
        }
        #endregion setters
        #region Getters
        /// <summary>
        /// Returns the protein ratio.  If not yet loaded this will return a null ms_protein_quant_ratio or throw an exception
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        /// <returns></returns>
        public ms_protein_quant_ratio GetProteinRatio(string accession, int dbIdx, string ratioName)
        {
            // When not loaded, an empty ratio object is returned, so callers get an object and not
            // a null.
            if (!this.Loaded)
            {
                return new ms_protein_quant_ratio(accession, dbIdx, ratioName);
            }
            // The user dictionaries are built lazily on the first ratio request after loading, or
            // again after Unload resets the flag.
            if (initialised_ == false)
            {
                initialiseProteinRatios();
            }

            ms_peptide_quant_key_vector included = null, excluded = null;
            string key = makeRatioKey(accession, dbIdx, ratioName);
            if (mUserIncludedPeptideRatios_ != null && mUserIncludedPeptideRatios_.ContainsKey(key))
            {
                included = mUserIncludedPeptideRatios_[key];
            }
            if (mUserExcludedPeptideRatios_ != null && mUserExcludedPeptideRatios_.ContainsKey(key))
            {
                excluded = mUserExcludedPeptideRatios_[key];
            }
            // When the user has choices for this protein and ratio, the missing list is replaced
            // with an empty vector, because the parser call needs both lists. MS2 results also
            // need the lists pushed into the parser object before the ratio is computed.
            if (included != null || excluded != null)
            {
                if (included == null)
                {
                    included = new ms_peptide_quant_key_vector();
                }
                if (excluded == null)
                {
                    excluded = new ms_peptide_quant_key_vector();
                }
                if (!this.IsMS1Quantitation)
                {
                    (MsParserQuantitationResults as ms_ms2quantitation).includeProteinPeptideRatioKeys(accession, dbIdx, ratioName, included);
                    (MsParserQuantitationResults as ms_ms2quantitation).excludeProteinPeptideRatioKeys(accession, dbIdx, ratioName, excluded);
                }
                return MsParserQuantitationResults.getProteinRatio(accession, dbIdx, ratioName, included, excluded);
            }

            return MsParserQuantitationResults.getProteinRatio(accession, dbIdx, ratioName, new ms_peptide_quant_key_vector(), new ms_peptide_quant_key_vector());
        }

        public ms_protein_quant_ratio GetProteinRatio(IPurifierProtein protein, string ratioName)
        {
            return GetProteinRatio(protein.Accession, protein is PurifierProteinMascot ? (protein as PurifierProteinMascot).DB : 1, ratioName);
        }

        /// <summary>
        /// Marks the given peptide key for a given ratio as included in the msparser results
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        public void SetPeptideRatioIncluded(ms_peptide_quant_key key, string ratioName)
        {
            MsParserQuantitationResults.setPeptideRatioIncluded(key, ratioName);
        }
        /// <summary>
        /// Marks the given peptide key for a given ratio as excluded in the msparser results
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        public void SetPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            MsParserQuantitationResults.setPeptideRatioExcluded(key, ratioName);
        }
        /// <summary>
        /// Returns the peptide keys for the given protein
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <returns></returns>
        public ms_peptide_quant_key_vector GetPeptideQuantKeys(string accession, int dbIdx)
        {
            return MsParserQuantitationResults.getPeptideQuantKeys(accession, dbIdx);
        }
        /// <summary>
        /// Returns the peptide ratio for the given key and ratio name
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        /// <returns></returns>
        public ms_peptide_quant_ratio GetPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return MsParserQuantitationResults.getPeptideRatio(key, ratioName);
        }
        /// <summary>
        /// Returns the normalisation base of the given ratio
        /// </summary>
        /// <param name="ratioName"></param>
        /// <returns></returns>
        public double GetPeptideRatioNormalisationBase(string ratioName)
        {
            return MsParserQuantitationResults.getPeptideRatioNormalisationBase(ratioName);
        }
        /// <summary>
        /// Returns the quantitation method from the underlaying msparser results or if not loaded the cached from he Search
        /// </summary>
        /// <returns></returns>
        public ms_quant_method GetQuantitationMethod()
        {
            if (Loaded == false)
            {
                if (Search != null)
                {
                    return this.Search.QuantitationMethod;
                }
                return null;
            }
            return MsParserQuantitationResults.getQuantitationMethod();
        }
        /// <summary>
        /// Returns whether a ratio is set for the given key and ratio name
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        /// <returns></returns>
        public bool HasPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return MsParserQuantitationResults.hasPeptideRatio(key, ratioName);
        }
        /// <summary>
        /// Returns if any ratio is set for the given peptide
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public bool AnyPeptideRatio(IPurifierPeptide peptide)
        {
            using (ms_peptide_quant_key key = new ms_peptide_quant_key(peptide.Query, peptide.Rank))
            {
                foreach (string reportRatio in GetRatioNames())
                {
                    if (HasPeptideRatio(key, reportRatio))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether the given key and ratio name has been marked as excluded.  It takes the user selections as a higher authority than the msparser results
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="protRatio"></param>
        /// <returns></returns>
        public bool IsPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName, string accession = null, int dbIdx = 1, ms_protein_quant_ratio protRatio = null)
        {
            bool excluded = false;
            try
            {
                // With no accession, no protein key can be formed, so only the parser's global
                // flag is consulted.
                if (accession.IsNullOrWhiteSpace() == true)
                {
                    return MsParserQuantitationResults.isPeptideRatioExcluded(key, ratioName);
                }
                string ratioDbKey = makeRatioKey(accession, dbIdx, ratioName);
                // User choices take priority: an explicit exclusion wins first, then an explicit
                // inclusion. Only when neither is set does the code fall through to the parser
                // results.
                if (mUserExcludedPeptideRatios_ != null && mUserExcludedPeptideRatios_.ContainsKey(ratioDbKey))
                {
                    if (mUserExcludedPeptideRatios_[ratioDbKey].Contains(key) == true)
                    {
                        return true;
                    }
                }
                if (mUserIncludedPeptideRatios_ != null && mUserIncludedPeptideRatios_.ContainsKey(ratioDbKey))
                {
                    if (mUserIncludedPeptideRatios_[ratioDbKey].Contains(key) == true)
                    {
                        return false;
                    }
                }

                if (!accession.IsNullOrWhiteSpace())
                {
                    IPurifierProtein protein = Search.ProteinsManager.GetProtein(accession, dbIdx);
                    // The protein is dereferenced here before the null checks below. A lookup that
                    // finds no protein therefore throws, and the catch returns false.
                    int? proteinHitId = protein.GetHitNumber();
                    int? memberNumber = protein.GetMemberNumber();
                    if (this.MS1QuantitationResults != null)
                    {
                        if (protein != null && proteinHitId != null)
                        {
                            //Ok so check if the peptide is excluded in the quantitation results and then check if we have to include (only IF this is already false)
                            bool excludedByUser = MS1QuantitationResults.getMatch(key).isHitRatioExcluded(ratioName, (int)proteinHitId, (int)(memberNumber == null ? 1 : memberNumber));
                            // The per-hit flag can differ from the global flag because one peptide
                            // can be shared by several hits. Syncing records this hit's choice
                            // under its own protein key.
                            if(excludedByUser != MsParserQuantitationResults.isPeptideRatioExcluded(key, ratioName))
                            {
                                if (excludedByUser == true)
                                {
                                    ExcludePeptideRatio(accession, dbIdx, ratioName, key);
                                }
                                else
                                {
                                    IncludePeptideRatio(accession, dbIdx, ratioName, key);
                                }
                            }
                            return excludedByUser;
                        }
                    }
                    else if (this.MS2QuantitationResults != null)
                    {
                        if (protein != null && proteinHitId != null)
                        {
                            //Ok so check if the peptide is excluded in the quantitation results and then check if we have to include (only IF this is already false)
                            bool excludedByUser = MS2QuantitationResults.isPeptideRatioExcluded(key, ratioName);

                            ms_protein_quant_ratio proteinOutlierRatio = protRatio != null ? protRatio : MsParserQuantitationResults.getProteinRatio(accession, protein.GetDatabaseIndex().Value, ratioName);
                            ms_peptide_quant_key_vector excludedPeptidesFromStats = proteinOutlierRatio.getExcludedKeys();
                            ms_peptide_quant_key_vector activePeptidesFromStats = proteinOutlierRatio.getActiveKeys();
                            ms_peptide_quant_key_vector outlierPeptidesFromStats = proteinOutlierRatio.getOutlierKeys();
                            ms_peptide_quant_key_vector skippedPeptidesFromStats = proteinOutlierRatio.getSkippedKeys();
                            if (excludedByUser)
                            {
                                //If the peptide is active in the stats lists and not excluded or skipped, include it and return false
                                if (activePeptidesFromStats.Contains(key, true) && !excludedPeptidesFromStats.Contains(key, true) && !skippedPeptidesFromStats.Contains(key, true) && !initialised_)
                                {
                                    IncludePeptideRatio(accession, dbIdx, ratioName, key);
                                    return false;
                                }
                            }
                            else
                            {
                                //If the peptide key is not part in active, outlier, excluded or skipped stats lists, then exclude it and return true
                                if (!activePeptidesFromStats.Contains(key, true) && !excludedPeptidesFromStats.Contains(key, true) && !outlierPeptidesFromStats.Contains(key, true) && !skippedPeptidesFromStats.Contains(key, true) && !initialised_)
                                {
                                    ExcludePeptideRatio(accession, dbIdx, ratioName, key);
                                    return true;
                                }

                                // Skipped and excluded keys report as excluded even when the
                                // parser's own flag says otherwise.
                                if (skippedPeptidesFromStats.Contains(key, true) || excludedPeptidesFromStats.Contains(key, true))
                                {
                                    return true;
                                }
                            }
                            
                        }
                        return MS2QuantitationResults.isPeptideRatioExcluded(key, ratioName);
                    }
                }
                return MsParserQuantitationResults.isPeptideRatioExcluded(key, ratioName);//protein doesnt exist after all
            }
            catch
            {
                excluded = false;
            }
            return excluded;
        }
        /// <summary>
        /// Returns whether the user set the given peptide key for teh given protein and ratio to be included.  (Not whether it is included according to the quant results)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <returns></returns>
        public bool IsPeptideRatioUserIncluded(ms_peptide_quant_key key, string ratioName, string accession, int dbIdx)
        {
            string ratioDbKey = makeRatioKey(accession, dbIdx, ratioName);
            if (mUserIncludedPeptideRatios_ != null && mUserIncludedPeptideRatios_.ContainsKey(ratioDbKey))
            {
                return mUserIncludedPeptideRatios_[ratioDbKey].Contains(key);
            }
            return false;
        }
        /// <summary>
        /// Returns whether the user set the given peptide key for teh given protein and ratio to be excluded.  (Not whether it is excluded according to the quant results)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ratioName"></param>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <returns></returns>
        public bool IsPeptideRatioUserExcluded(ms_peptide_quant_key key, string ratioName, string accession, int dbIdx)
        {
            string ratioDbKey = makeRatioKey(accession, dbIdx, ratioName);
            if (mUserExcludedPeptideRatios_ != null && mUserExcludedPeptideRatios_.ContainsKey(ratioDbKey))
            {
                return mUserExcludedPeptideRatios_[ratioDbKey].Contains(key);
            }
            return false;
        }
        /// <summary>
        /// Gets the names of the ratios that are available in this quantitation results
        /// </summary>
        /// <returns></returns>
        public string[] GetRatioNames()
        {
            // Report ratios are numbered from 0, unlike the 1-based hit and file numbering used
            // elsewhere here.
            int numRatios = GetQuantitationMethod().getNumberOfReportRatios();
            string[] names = new string[numRatios];
            for (int i = 0; i < numRatios; ++i)
            {
                //Note for once on all search lists in purifier (or possibly all of mascot), every other list is 0 based...[sorry, i mean facepalm]
                names[i] = GetQuantitationMethod().getReportRatioByNumber(i).getName();
            }
            return names;
        }

        /// <summary>
        /// Checks and reports if the ratio is a valid (ie one reported on) ratio name
        /// </summary>
        /// <param name="ratioName"></param>
        /// <returns></returns>
        public bool IsRatioName(string ratioName)
        {
            int numRatios = this.GetQuantitationMethod().getNumberOfReportRatios();

            for (int i = 0; i < numRatios; ++i)
            {
                //Note for once on all search lists in purifier (or possibly all of mascot), every other list is 0 based...[sorry, i mean facepalm]
                if (this.GetQuantitationMethod().getReportRatioByNumber(i).getName() == ratioName)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion getters
        /// <summary>
        /// Sets the number of peptides required in the quantitation of a protein - when less than this number are available, no ratio is reported for the protein.
        /// This isnt user settable in GUI, it is more for a param to be settable at the cl
        /// </summary>
        /// <param name="value"></param>
        public void SetMinNumPeptides(int value)
        {
            MsParserQuantitationResults.setMinNumPeptides(value);
            IsChanged = true;
        }
        /// <summary>
        /// Sets the base for the normalisation of all ratios
        /// </summary>
        /// <param name="ratioName"></param>
        /// <param name="b"></param>
        public void SetPeptideNormalisationBase(string ratioName, double b)
        {
            MsParserQuantitationResults.setPeptideRatioNormalisationBase(ratioName, b);
            IsChanged = true;
        }
        /// <summary>
        /// Sets the protein ratio type, note this only works for ms2quantitation at this point in time.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>If the method has been set to the given method, as an MS1 search does not support this setting change</returns>
        public bool SetProteinRatioType(QuantitationData.ProteinRatioType_e value)
        {
            if (value == ProteinRatioType_e.unknown)
            {
                return false;
            }
            // The enum name is passed as the method's string value, for example "median". Unknown
            // is rejected because it is not a valid method value.
            string valueStr = System.Enum.GetName(typeof(QuantitationData.ProteinRatioType_e), value);
            if (GetQuantitationMethod() != null)
            {
                GetQuantitationMethod().setProteinRatioType(valueStr);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the type described by the quantitation results
        /// </summary>
        /// <returns></returns>
        public ProteinRatioType_e GetProteinRatioType()
        {
            if (this.GetQuantitationMethod() != null)
            {
                return this.GetQuantitationMethod().GetProteinRatioType();
            }
            return ProteinRatioType_e.unknown;
        }

        /// <summary>
        /// Sets the quantitation outlier function within the msparser object
        /// </summary>
        /// <param name="qo"></param>
        public void SetQuantOutliers(ms_quant_outliers qo)
        {
            MsParserQuantitationResults.setQuantOutliers(qo);
            IsChanged = true;
        }

        /// <summary>
        /// Sets the average reference protein to be the given protein.  This tells msparser to normalise ratios by the active peptides in that protein
        /// </summary>
        /// <param name="protein"></param>
        public void SetAverageReferenceProtein(IPurifierProtein protein, double amount = 1.0, bool selectedByUser = true)
        {
            SetAverageReferenceProtein(protein, false, amount, selectedByUser);
        }
        internal void SetAverageReferenceProtein(IPurifierProtein protein, bool forceUpdate, double amount, bool selectedByUser)
        {
            // The update happens only when the reference actually changes, unless forced. The
            // search's stored method is updated only when it already names a reference.
            if ((IsAverage && Loaded && AverageReferenceProtein != protein) || forceUpdate)
            {
                this.MS1QuantitationResults.setAverageReferenceProtein(protein.Accession, protein is PurifierProteinMascot ? (protein as PurifierProteinMascot).DB : 1, selectedByUser);
                this.GetQuantitationMethod().getProtocol().getAverage().setReferenceAccession(protein.Accession);
                this.GetQuantitationMethod().getProtocol().getAverage().setReferenceAmount(String.Format("{0}", amount));
                this.GetQuantitationMethod().getProtocol().getAverage().setReferenceDatabase(protein.GetDatabase());
                
                if (this.Loaded && this.Search.QuantitationMethod.getProtocol().getAverage().getReferenceAccession().IsNullOrWhiteSpace() == false)
                {
                    this.Search.QuantitationMethod.getProtocol().getAverage().setReferenceAccession(protein.Accession);
                    this.Search.QuantitationMethod.getProtocol().getAverage().setReferenceAmount(String.Format("{0}", amount));
                    this.Search.QuantitationMethod.getProtocol().getAverage().setReferenceDatabase(protein.GetDatabase());
                }
                this.RaisePropertyChanged("AverageReferenceProtein");
                // Only a forced update marks the data changed.
                IsChanged = IsChanged || forceUpdate;
            }
        }
        #endregion Public helper methods


        #region File loading, saving, creation
        /// <summary>
        /// Using all the quantitation results, this method will write them to a complete Xml file that can then be parsed by the MSParser quantitation parser
        /// </summary>
        /// <param name="xmlFilename"></param>
        /// <param name="completeReport"></param>
        /// <returns></returns>
        public XmlExportResponse_e SaveXmlReport(string xmlFilename, bool completeReport = true, bool setHeader = true)
        {
            try
            {
                // MS1 export loads the results on demand. MS2 export needs the results already in
                // memory.
                if (this.IsMS1Quantitation == true)
                {
                    //Load quantitation data if not loaded
                    if (!Loaded && !LoadMS1QuantResults())
                    {
                        return XmlExportResponse_e.FAILED_NO_QUANTITATION_DATA;
                    }
                    if (setHeader == true)
                    {
                        this.MS1QuantitationResults.AddQuantReportHeader(this.Search, null);
                    }
                    if (this.MS1QuantitationResults.saveXmlFile(xmlFilename, completeReport))
                    {
                        return XmlExportResponse_e.OK;
                    }
                    return XmlExportResponse_e.FAILED_ERROR;
                }
                else if (quantResults_ == null)
                {
                    return XmlExportResponse_e.FAILED_NO_QUANTITATION_DATA;
                }
                if (setHeader == true)
                {
                    this.MS2QuantitationResults.AddQuantReportHeader(this.Search, null);
                }

                if (this.MS2QuantitationResults.saveXmlFile(xmlFilename, completeReport))
                {
                    return XmlExportResponse_e.OK;
                }
                return XmlExportResponse_e.FAILED_ERROR;
            }
            catch (Exception e)
            {
                var buddy = e.ToPurifierException();
                this.Search.addError(buddy.ErrorCode, buddy.Message);
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.Database, true);
                return XmlExportResponse_e.FAILED_ERROR;
            }
        }
        /// <summary>
        /// Using all the quantitation results, this method will write them to a cdb and cache file format that can then be read be parsed by the MSParser quantitation results object
        /// </summary>
        /// <param name="cdbFile"></param>
        /// <param name="cacheFile"></param>
        /// <param name="cdbSaved"></param>
        /// <param name="cacheSaved"></param>
        public void TrySaveCdbReport(string cdbFile, string cacheFile, out bool cdbSaved, out bool cacheSaved)
        {
            cdbSaved = false;
            cacheSaved = false;
            try
            {
                if (this.IsMS1Quantitation == true)
                {
                    //Load quantitation data if not loaded
                    if (!Loaded && !LoadMS1QuantResults())
                    {
                        return;
                    }
                    MS1QuantitationResults.SaveCDBAndCacheFiles(cdbFile, cacheFile, out cdbSaved, out cacheSaved);
                    // The files are registered for reuse only when both were written.
                    if (cdbSaved && cacheSaved)
                    {
                        this.RegisterExportedCacheFiles(cdbFile, cacheFile);
                    }
                }
                else
                {
                    cacheSaved = false;
                    // MS2 results have no cache file, so only the cdb is saved.
                    cdbSaved = ((ms_ms2quantitation)this.MS2QuantitationResults).saveCdbFile(cdbFile);
                }

            }
            catch (Exception e)
            {
                PurifierApiInternalException buddy = e.ToPurifierException();
                this.Search.ProjectManager.addError(buddy.ErrorCode, buddy.Message);
                this.Search.ProjectManager.getLoggingMonitor().LogException(buddy, ms_loggingmonitor.Source_e.Database, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }
        /// <summary>
        /// Gets a set of two strings containing the location of the saved quantitation results cdb file and the coresponding cache.  Tries to do this efficiently, first trying to get a previously saved file name, but if
        /// it cannot find one will create files from the quantitation results.  If the quantitation results of for a merged search, it will return one cdb and one cache file that contains data for the entire search
        /// </summary>
        /// <param name="resultFile"></param>
        /// <param name="cacheFile"></param>
        /// <returns></returns>
        internal bool GetQuantitationResultFiles(out string resultFile, out string cacheFile)
        {
            resultFile = null;
            cacheFile = null;

            try
            {
                if (IsMS1Quantitation == true)
                {
                    if (DistillerDataQuant != null)
                    {

                        // Existing single files are reused, and temp names are generated
                        // otherwise.
                        string u = (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1) ? this.ms1QuantResultFiles_[0] : this.Search.GetTempFilename();
                        string v = (this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1) ? this.ms1QuantCacheFiles_[0] : this.Search.GetTempFilename();
                        resultFile = u;
                        cacheFile = v;
                        // Both files already on disk are returned as they are.
                        if (File.Exists(u) && File.Exists(v))//global c style cdb/cache file
                        {
                            return true;
                        }
                        if (Loaded == true)
                        {
                            bool w, x;
                            TrySaveCdbReport(u, v, out w, out x);

                            bool z = w && x;
                            if (z)
                            {
                                if (File.Exists(resultFile))
                                {
                                    if (this.ms1QuantResultFiles_ == null)
                                    {
                                        this.ms1QuantResultFiles_ = new VectorString();
                                    }
                                    this.ms1QuantResultFiles_.Clear();
                                    this.ms1QuantResultFiles_.Add(resultFile == null ? "" : resultFile);
                                }
                                if (File.Exists(cacheFile))
                                {
                                    if (this.ms1QuantCacheFiles_ == null)
                                    {
                                        this.ms1QuantCacheFiles_ = new VectorString();
                                    }
                                    this.ms1QuantCacheFiles_.Clear();
                                    this.ms1QuantCacheFiles_.Add(cacheFile == null ? "" : cacheFile);
                                }                            
                            }
                            return z;
                        }
                        MDROProject mdroProject = this.Search.MDROProject;
                        IMDROProjectStreamHelper streamHelper = this.Search.MDROProjectStreamHelper;
                        if (mdroProject != null && mdroProject.IsOpen == true)
                        {
                            if (streamHelper == null)
                            {
                                streamHelper = new MDROProjectStreamHelper(mdroProject);
                            }

                            // When the files are not on disk and nothing is loaded, the result and
                            // cache streams are extracted from the open project.
                            int streamID = this.ProjectStreamId;
                            if (streamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamID) == true)
                            {
                                IMDROProjectIOStream outStream = mdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamID);
                                outStream.SaveToFile(u, true);
                                outStream.Close();
                            }
                            else
                            {
                                ErrorCodes_e.ERR_MDRO_MISSING_STREAM.LogMessage(ms_loggingmonitor.Source_e.Database, "mdroProjectStmRover", RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamID, this.Search.MDROProject.Path);
                            }

                            if (streamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_CACHE_OFFSET + streamID) == true)
                            {
                                IMDROProjectIOStream outStream = mdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_CACHE_OFFSET + streamID);
                                outStream.SaveToFile(v, true);
                                outStream.Close();
                            }

                            // Older projects can lack a cache stream. An empty cache path still
                            // counts as success in the final check.
                            if (File.Exists(resultFile) && !File.Exists(cacheFile))
                            {//Cache is only present from purifier 2.6/7
                                cacheFile = string.Empty;
                            }
                            if (File.Exists(resultFile))
                            {
                                if (this.ms1QuantResultFiles_ == null)
                                {
                                    this.ms1QuantResultFiles_ = new VectorString();
                                }
                                this.ms1QuantResultFiles_.Clear();
                                this.ms1QuantResultFiles_.Add(resultFile == null ? "" : resultFile);
                            }
                            if (File.Exists(cacheFile))
                            {
                                if (this.ms1QuantCacheFiles_ == null)
                                {
                                    this.ms1QuantCacheFiles_ = new VectorString();
                                }
                                this.ms1QuantCacheFiles_.Clear();
                                this.ms1QuantCacheFiles_.Add(cacheFile == null ? "" : cacheFile);
                            }
                        }
                        else
                        {
                            //Attempt the load from files if we todo have an open project file, for example a mdro project has been saved, but the quant results have not yet been saved to it and it has been closed and file added to merged search.
                            if (this.Search.IsMergedSearch() == true && this.Search.ProjectManager.IsExistingProjectFile == false)
                            {
                                if (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1 && this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1)
                                {
                                    resultFile = this.ms1QuantResultFiles_[0];
                                    cacheFile = this.ms1QuantCacheFiles_[0];
                                    if (File.Exists(resultFile) && File.Exists(cacheFile))
                                    {
                                        return true;
                                    }
                                }
                            }

                            this.Search.addError(ErrorCodes_e.ERR_MDRO_PROJECT_NOT_OPEN, ErrorCodes_e.ERR_MDRO_PROJECT_NOT_OPEN.GetErrorString(this.Search.IsSubSearch ? this.Search.ProjectManager.GetProject(this.Search.ProjectIndex).Title : this.Search.ProjectManager.Title));
                        }

                        // Success needs the result file, plus the cache file unless the cache path
                        // is empty.
                        return File.Exists(resultFile) && (cacheFile.IsNullOrWhiteSpace() || File.Exists(cacheFile));
                    }
                    else if (Loaded == true)
                    {
                        if (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1 && this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1)
                        {
                            resultFile = this.ms1QuantResultFiles_[0];
                            cacheFile = this.ms1QuantCacheFiles_[0];
                            if (File.Exists(resultFile) && File.Exists(cacheFile))
                            {
                                return true;
                            }
                        }
                        resultFile = this.Search.ProjectManager.GetTempFileName();
                        cacheFile = this.Search.ProjectManager.GetTempFileName();
                        bool s, t;
                        this.TrySaveCdbReport(resultFile, cacheFile, out s, out t);
                        if (File.Exists(resultFile))
                        {
                            if (this.ms1QuantResultFiles_ == null)
                            {
                                this.ms1QuantResultFiles_ = new VectorString();
                            }
                            this.ms1QuantResultFiles_.Clear();
                            this.ms1QuantResultFiles_.Add(resultFile);
                        }
                        if (File.Exists(cacheFile))
                        {
                            if (this.ms1QuantCacheFiles_ == null)
                            {
                                this.ms1QuantCacheFiles_ = new VectorString();
                            }
                            this.ms1QuantCacheFiles_.Clear();
                            this.ms1QuantCacheFiles_.Add(cacheFile);
                        }
                        return (File.Exists(resultFile) && File.Exists(cacheFile));
                    }
                    else
                    {
                        //if loaded or from project then write back out.  otherwise get back from cached files
                        if (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1 && this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1)
                        {
                            resultFile = this.ms1QuantResultFiles_[0];
                            cacheFile = this.ms1QuantCacheFiles_[0];
                            if (File.Exists(resultFile) && File.Exists(cacheFile))
                            {
                                return true;
                            }
                        }

                        //Load (and merge if needed) and save the quantitation results
                        ms_ms1quantitation quantRes = new ms_ms1quantitation(this.Search.PeptideSummary, this.Search.QuantitationMethod);
                        if (this.Search.ProjectManager.IsIndependentMultifile == true && this.Search.IsSubSearch == false)
                        {
                            if (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count > 0)
                            {
                                if (this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == this.ms1QuantResultFiles_.Count)
                                {
                                    quantRes.mergeQuantitationResults(this.ms1QuantResultFiles_, this.ms1QuantCacheFiles_, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS.KEEP_NOTHING);
                                }
                                else
                                {
                                    quantRes.mergeQuantitationResults(this.ms1QuantResultFiles_, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS.KEEP_NOTHING);
                                }
                            }

                        }
                        else if (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1)
                        {
                            if (this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1)
                            {
                                quantRes = ms_ms1quantitation.openQuantitationCdbResults(this.Search.PeptideSummary, this.Search.QuantitationMethod, this.ms1QuantResultFiles_[0], this.ms1QuantCacheFiles_[0]);
                            }
                            else
                            {
                                quantRes = ms_ms1quantitation.openQuantitationXmlResults(this.Search.PeptideSummary, this.Search.QuantitationMethod, this.ms1QuantResultFiles_[0]);
                            }
                        }
                        if (quantRes != null)
                        {
                            resultFile = this.Search.GetTempFilename();
                            cacheFile = this.Search.GetTempFilename();
                            bool y, z;
                            quantRes.SaveCDBAndCacheFiles(resultFile, cacheFile, out y, out z);
                            if (y == false || z == false)
                            {
                                this.Search.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, quantRes.getLastError(), quantRes.getLastErrorString());
                                return false;
                            }
                            this.RegisterExportedCacheFiles(resultFile, cacheFile);

                        }
                        if (File.Exists(resultFile))
                        {
                            if (this.ms1QuantResultFiles_ == null)
                            {
                                this.ms1QuantResultFiles_ = new VectorString();
                            }
                            this.ms1QuantResultFiles_.Clear();
                            this.ms1QuantResultFiles_.Add(resultFile == null ? "" : resultFile);
                        }
                        if (File.Exists(cacheFile))
                        {
                            if (this.ms1QuantCacheFiles_ == null)
                            {
                                this.ms1QuantCacheFiles_ = new VectorString();
                            }
                            this.ms1QuantCacheFiles_.Clear();
                            this.ms1QuantCacheFiles_.Add(cacheFile == null ? "" : cacheFile);
                        }
                        return (File.Exists(resultFile) && File.Exists(cacheFile));
                    }
                }
                else if (this.IsMS1Quantitation == false && this.Loaded == true)
                {
                    //This saves as a child element of ProteinQuantitation not a document, so not possible to load like batch
                    string tempResultFilename = this.Search.GetTempFilename();
                    bool s, t;
                    // MS2 results are saved only as a cdb child element. Success depends on the
                    // cdb alone.
                    TrySaveCdbReport(tempResultFilename, "", out s, out t);
                    return s;
                }
                return false;
            }
            catch (COMException ce)
            {
                this.Search.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, ce.Message, ce.HResult);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Api, Search.getLastError(), ce.StackTrace);
                return false;
            }
            catch (Exception ex)
            {
                PurifierApiInternalException buddy = new PurifierApiInternalException(ex);
                Search.addError(buddy.ErrorCode, buddy.InnerExceptionMessage, buddy.InnerExceptionType, buddy.InnerExceptionHResult);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Database, Search.getLastError(), buddy.InnerExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Makes the call to MDR RAW to either save the quantitation settings or results to project.
        /// </summary>
        /// <param name="project">The project handle to access the project</param>
        /// <returns></returns>
        internal bool UpdateProjectFile(mdroapi.MDROProject project, DistillerData2 dd = null, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            if (!this.IsMS1Quantitation)
            {
                return doUpdateMS2QuantitationInRovFile(project, dd, saveAs, progressId);
            }
            return doUpdateMS1QuantitationInRovFile(project, dd, saveAs, progressId);
        }

        /// <summary>
        /// Registers the given cdb and cache files against the current method settings, so that later requests for the result files can reuse them.
        /// </summary>
        /// <param name="resultFile"></param>
        /// <param name="cacheFile"></param>
        internal void RegisterExportedCacheFiles(string resultFile, string cacheFile)
        {
            if (GetQuantitationMethod() != null)
            {
                string[] files = new string[] { resultFile, cacheFile };
                // The key is a checksum of the display settings, range, method and user choices. A
                // later lookup finds the files only while all of these are unchanged.
                string key = generateCacheString();
                Search.SetDynamicFieldValue<string[]>(key, files);
            }
        }

        /// <summary>
        /// Tries to return the quantitation null resultFile and cacheFile if the method has had RegisterExportedCacheFiles called when stored using a the  method settings which come from the properties and thresholds of 
        /// this objects method object or search.  If this has not been calledthen null is returned in teh dynami cfields of resultFile and cacheFile
        /// </summary>
        /// <param name="resultFile"></param>
        /// <param name="cacheFile"></param>
        /// <returns></returns>
        internal bool TryGetMethodCacheFiles(out string resultFile, out string cacheFile)
        {
            resultFile = String.Empty;
            cacheFile = String.Empty;
            if (GetQuantitationMethod() != null)
            {
                string key = generateCacheString();
                if (Search.IsDynamicFieldPresent(key) == true)
                {
                    string[] files = Search.GetDynamicFieldValue<string[]>(key);

                    if (files != null && files.Length == 2)
                    {
                        resultFile = files[0];
                        cacheFile = files[1];
                    }

                }
            }
            // Success needs both registered files to still exist on disk. Otherwise the caller
            // must regenerate them.
            return File.Exists(resultFile) && File.Exists(cacheFile);
        }


        private string generateCacheString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0},{1},{2}", this.Search.SearchDisplaySettings.ToCSV(), this.QuantifiedRange.ToRangeString(), this.GetQuantitationMethod().ToXmlString());
            if (this.mUserExcludedPeptideRatios_ != null && this.mUserExcludedPeptideRatios_.Count > 0)
            {
                // Keys are sorted, so identical choices give the same checksum whatever their
                // insertion order.
                foreach (string key in this.mUserExcludedPeptideRatios_.Keys.OrderBy(str => str))
                {
                    sb.AppendFormat(",{0}", key);
                    foreach (ms_peptide_quant_key pep in this.mUserExcludedPeptideRatios_[key].GetEnumerator())
                    {
                        sb.AppendFormat(",{0}", getKeyString(pep));
                    }
                }

            }
            if (this.mUserIncludedPeptideRatios_ != null && this.mUserIncludedPeptideRatios_ != null)
            {
                foreach (string key in this.mUserIncludedPeptideRatios_.Keys.OrderBy(str => str))
                {
                    sb.AppendFormat(",{0}", key);
                    foreach (ms_peptide_quant_key pep in this.mUserIncludedPeptideRatios_[key].GetEnumerator())
                    {
                        sb.AppendFormat(",{0}", getKeyString(pep));
                    }
                }
            }
            return sb.ToString().MD5Checksum();
        }

        private string getKeyString(ms_peptide_quant_key key)
        {
            StringBuilder sb = new StringBuilder();
            // The most specific identity set on the key is used, checked in this order: opaque
            // string and id, string, id, query/rank/charge, then query/rank.
            if (key.AreOpaqueStringAndIdSet())
            {
                string opaqueString;
                int id;
                key.getOpaqueStringAndID(out opaqueString, out id);
                sb.AppendFormat("{0},{1}", opaqueString, id);
            }
            else if (key.IsOpaqueStringSet())
            {
                string opaqueString;
                key.getOpaqueString(out opaqueString);
                sb.Append(opaqueString);
            }
            else if (key.IsIdSet())
            {
                int id;
                key.getID(out id);
                sb.Append(id);
            }
            else if (key.AreQueryRankAndChargeSet())
            {
                int q, rank;
                key.getQueryAndRank(out q, out rank);

                int charge;
                key.getCharge(out charge);

                sb.AppendFormat("{0},{1},{2}", q, rank, charge);
            }
            else if (key.AreQueryAndRankSet())
            {
                int q, rank;
                key.getQueryAndRank(out q, out rank);
                sb.AppendFormat("{0},{1}", q, rank);
            }
            return sb.ToString();
        }

        public static QuantitationData LoadMS1QuantitationResults(Search search, ms_distiller_data_quant quant, string qcdbFilename, string qcacheFilename, out ms_ms1quantitation parserQuantResults, bool revalidateQualityThresholds = true)
        {
            parserQuantResults = null;

            try
            {

                ms_ms1quantitation quantRes = new ms_ms1quantitation(search.PeptideSummary, search.QuantitationMethod);
                parserQuantResults = quantRes;
                // revalidateQualityThresholds is passed through to the cdb load.
                bool sucess = quantRes.LoadMS1QuantitationCdbFiles(search.QuantitationMethod, qcdbFilename, qcacheFilename, null, revalidateQualityThresholds);
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(search.ProjectManager.getLoggingMonitor(), "Created ms_ms1quantitation result object", ms_loggingmonitor.Source_e.Database, ms_loggingmonitor.Level_e.Normal, 263068);
                if (sucess)
                {
                    QuantitationData qd = new QuantitationData(search, quantRes, quant);
                    qd.ms1QuantResultFiles_ = new VectorString();
                    qd.ms1QuantCacheFiles_ = new VectorString();
                    qd.ms1QuantResultFiles_.Add(qcdbFilename);
                    qd.ms1QuantCacheFiles_.Add(qcacheFilename);
                    if (qd.quantRange_ == null)
                    {
                        qd.loadPurifierMS1Cache();
                    }
                    PurifierApiUtils.InitialiseAverageQuant(qd);
                    return qd;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e.ToPurifierException();
            }
        }

        public static QuantitationData LoadMS1QuantitationResults(Search search, ms_distiller_data_quant quant, string xmlFilename, out ms_ms1quantitation parserQuantResults)
        {            
            parserQuantResults = null;
            try
            {
                if (search.ProjectManager.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.Debug, ms_loggingmonitor.Source_e.Database))
                {
                    ErrorCodes_e.DB1_LOADING.LogMessage(ms_loggingmonitor.Source_e.Database, "XML quantitation results");                    
                }

                //Run as a worker task, and wait, because the load quant blocks (which is what we want, but can hang the ui thread).
                ms_ms1quantitation quantRes = new ms_ms1quantitation(search.PeptideSummary, search.QuantitationMethod);
                parserQuantResults = quantRes;
                // The XML parse runs on a worker task, so the wait loop can report progress and
                // pass a cancel request to the parser.
                Task<bool> runLoadQuant = Task<bool>.Factory.StartNew(() => { return quantRes.loadXmlFile(xmlFilename, search.ProjectManager.XmlSchemaPath); });
                WaitForRunLoadQuant(runLoadQuant, quantRes);

                if (search.ProjectManager.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.Debug, ms_loggingmonitor.Source_e.Database))
                {
                    PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(search.ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.Debug, ms_loggingmonitor.Source_e.Database, 263069, "Created ms_ms1quantitation result object");                   
                }
                if (runLoadQuant.Result == true && quantRes.isValid())
                {
                    QuantitationData qd = new QuantitationData(search, quantRes, quant);
                    PurifierApiUtils.InitialiseAverageQuant(qd);
                    return qd;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e.ToPurifierException();
            }
        }

        public static QuantitationData LoadMS2QuantitationResults(Search search, ms_quant_method qm, out ms_ms2quantitation parserQuantResults)
        {
            parserQuantResults = null;
            try
            {
                string cacheFile = null;
                bool ok = false;
                VectorString cdbFiles = null;
                //Ok so if TryExtractQuantitationFiles returns the following files the first is a cdb, as the x4d has not been saved from 2.7 software version
                //from ms2 level, and the ms1 version of this returns a stream file for a ms1 quantitation.
                if (cacheFile.IsNullOrWhiteSpace() == true)
                {
                    string streamFile;
                    if (PurifierApiUtils.TryExtractQuantitationFiles(search.ProjectManager, search.TaskId, out streamFile, out cacheFile) == false)
                    {
                        cacheFile = null;
                    }
                    else
                    {
                        PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "Extracted MS2 quantitation cache file to " + cacheFile, ms_loggingmonitor.Source_e.Database, ms_loggingmonitor.Level_e.Normal, 263068);
                    }
                }
                if (cacheFile.IsNullOrWhiteSpace() == false && search.IsMergedSearch() == true)
                {
                    PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "Merged cdb file loaded from multifile .rov project master file", ms_loggingmonitor.Source_e.Database, ms_loggingmonitor.Level_e.Normal, 263068);
                }
                // Merged searches with no master file collect one cdb per subproject from each
                // stream keyed by 50000 + the subsearch's SearchId.
                if (cacheFile.IsNullOrWhiteSpace() == true && search.IsMergedSearch())
                {
                    cdbFiles = new VectorString();
                    for (int p = 1; p <= search.ProjectManager.GetNumberOfProjects(); ++p)
                    {
                        IProject prj = search.ProjectManager.GetProject(p);
                        string tempFile = search.ProjectManager.GetTempFileName();
                        if (PurifierApiExtensionMethods.MdroExtensionMethods.ExtractStreamToFile(prj.MdroProject, tempFile, mdroapi.mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + search.GetSubsearch(p).SearchId))
                        {
                            cdbFiles.Add(tempFile);                           
                            if (PurifierApiExtensionMethods.MsParserExtensionMethods.IsLogLevelSet(search.ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.Debug, ms_loggingmonitor.Source_e.Database))
                            {
                                PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "Extracted subsearch cdbfile from " + prj.Title + ", subsearch SearchId=" + search.GetSubsearch(p).SearchId, ms_loggingmonitor.Source_e.Database, ms_loggingmonitor.Level_e.Debug, 263069);
                            }
                        }
                    }
                }
                parserQuantResults = new ms_ms2quantitation(search.PeptideSummary, qm);
                if (cdbFiles != null)
                {
                    parserQuantResults.loadCdbFiles(cdbFiles);
                }
                else if (cacheFile.IsNullOrWhiteSpace() == false)
                {
                    parserQuantResults.loadCdbFile(cacheFile);
                }
                ok = parserQuantResults.isValid();

                if (ok == false)
                {
                    // On this init error, a fresh object with no files loaded is created. If it is
                    // valid, loading continues with a warning and not a failure.
                    if (parserQuantResults.getLastError() == ms_errs.ERR_MSP_MS2QUANTITATION_FAILEDINIT)
                    {
                        //Hmm.. so this is a bit confusing.  I thing there was an error loading the newer stream version of MS2InternalQuantCache, so try the old version
                        string error = parserQuantResults.getLastErrorString();//probably not needed, but assume the following constructor may clear the error, so get a copy
                        parserQuantResults = new ms_ms2quantitation(search.PeptideSummary, qm);
                        ok = parserQuantResults.isValid();
                        if (ok == true)
                        {
                            search.addError(ErrorCodes_e.ERR_MSPARSER_WARNING, error, ms_errs.ERR_MSP_MS2QUANTITATION_FAILEDINIT);
                        }
                    }
                }

                if (ok == true)
                {
                    // The method is passed in, so the report ratios of qm replace those stored in
                    // each file.
                    QuantitationData data = new QuantitationData(search, parserQuantResults, null, qm);
                    PurifierApiUtils.InitialiseAverageQuant(data);
                    data.ms2QuantCDBFile_ = cacheFile;
                    return data;
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw e.ToPurifierException();
            }
        }

        /// <summary>
        /// Uses a task with a cancelation token, to allow the UI to keep alive and the user to cancel loading of the search.  When the token is requested
        /// we can get the ms_progress_info object of the quantitation results to break the parsing of the cdb format.
        /// </summary>
        /// <param name="runLoadQuant"></param>
        /// <param name="quantRes"></param>
        internal static void WaitForRunLoadQuant(Task<bool> runLoadQuant, ms_ms1quantitation quantRes)
        {
            using (PurifierProgressWrapper progressWrapper = new PurifierProgressWrapper(1, "LoadQuantitationData", true, false))
            {
                progressWrapper.UpdateProgressIndeterminate(PurifierRes.IDS_PARSING_QUANTITATION_RESULT, ProgressStatus.RunningNoCancel, -1);
                while (!runLoadQuant.IsCompleted && !runLoadQuant.IsCanceled)
                {
                    ms_progress_info info = null;
                    // Progress is taken from the first subtask with ok status. Subtasks are
                    // numbered from 1.
                    if (quantRes.getProgressInfo() != null && quantRes.getProgressInfo().getNumberOfSubtasks() > 0)
                    {
                        for (int i = 1; i <= quantRes.getProgressInfo().getNumberOfSubtasks() && info == null; ++i)
                        {
                            if (quantRes.getProgressInfo().getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.ok)
                            {
                                info = quantRes.getProgressInfo().getSubtaskProgress(i);
                            }
                        }
                    }
                    if (info != null)
                    {
                        // The percentage is progress / total × 100. For example, 25 of 200 gives
                        // 12.5, shown as 12.
                        double perc = (double)info.getProgress() / (double)info.getTotal() * 100;
                        progressWrapper.UpdateProgress(1, (short)perc, (short)perc, false, info.getDescription(), ProgressStatus.Running);
                    }

                    if (progressWrapper.IsCancelRequested())
                    {
                        // setBreak asks the parser to stop. The loop keeps polling every 100 ms
                        // until the task ends.
                        quantRes.getProgressInfo().setBreak();
                    }
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Attempts to update the rov file resident in the given MDROProject with the calculated quantitation results in the object.  This 
        /// method is only applicable for ms1 quantitation results.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private bool doUpdateMS1QuantitationInRovFile(MDROProject project, DistillerData2 dd = null, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            if (!IsMS1Quantitation)
            {
                return false;
            }
            if (project == null)
            {
                project = this.Search.MDROProject;
            }

            // A deleted quantitation removes both rover streams from the project, unless this is a
            // save-as. Reopening the project then cannot load stale results. A save-as leaves the
            // source project untouched.
            if (this.IsDelete == true)
            {
                if (!saveAs)
                {
                    //delete the existing stream from the project, so when purifier is reopened on the .rov project file
                    //it doesnt try and load previous quantitation details from that invalid file
                    int streamId = this.ProjectStreamId;
                    if (streamId > -1)
                    {
                        using (MDROProjectStreamHelper streamHelper = new MDROProjectStreamHelper(project))
                        {
                            if (PurifierApiUtils.DoesRoverStreamExist(streamHelper, RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamId) == true)
                            {
                                PurifierApiUtils.DeleteRoverStream(streamHelper, RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamId);
                            }
                            if (PurifierApiUtils.DoesRoverStreamExist(streamHelper, RovFileStreamNamesAndOffsets.QUANTRESULT_CACHE_OFFSET + streamId) == true)
                            {
                                PurifierApiUtils.DeleteRoverStream(streamHelper, RovFileStreamNamesAndOffsets.QUANTRESULT_CACHE_OFFSET + streamId);
                            }
                        }
                    }
                }
                return true;
            }
            
            if (dd == null)
            {
                dd = this.Search.ProjectConfigurationSettings;
            }

            try
            {

                //Saving the quantitation results to file once after ProjectStreamId is known to ensure we are saving it
                //under the results stream rather than the qunatitation settings stream below.
                if (MS1InternalQuantCache.SaveCacheToProject(project, this) == false)
                {
                    PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(PurifierApiEnvironment.LoggingMonitor, "Failed to save MS1InternalQuantCache", ms_loggingmonitor.Source_e.Database, ms_loggingmonitor.Level_e.Warning, 263067);
                }

                using (MDROProjectStreamHelper streamHelp = new MDROProjectStreamHelper(project))
                {
                    int streamNum = this.ProjectStreamId;
                    // A stream number of -1 means no stream has been assigned yet. An existing
                    // entry for this search's task id is reused before a new one is added, so
                    // repeated saves never create duplicate streams.
                    if (streamNum == -1)//create a new result entry
                    {
                        //the rov task id wont save to this object if it is read in via a multisearch object
                        //here we should see if there is an existing stream which we can replace results into, if there is a matching rov task id already in the mdro project
                        ms_distiller_data_quant distillerDataQuant = dd.getQuantForSearch(this.Search.TaskId);
                        if (distillerDataQuant != null && this.Search.TaskId.Equals(distillerDataQuant.getTaskId()))
                        {
                            this.DistillerDataQuant = distillerDataQuant;
                            streamNum = distillerDataQuant.getStreamNumber();
                        }
                        else
                        {
                            streamNum = dd.addQuant(this.Search.TaskId);
                            this.DistillerDataQuant = dd.getQuantForSearch(this.Search.TaskId);
                        }
                    }
                    if (streamNum >= 0)
                    {

                        // The search's own project is the source for reading streams. It can be
                        // null in the multifile case, so the target project is used in its place.
                        MDROProject toRead = this.Search.MDROProject;
                        if (toRead == null)//is possible for multifile case, but these should be accessible via the projectlocation in the method object.
                        {
                            toRead = project;
                        }

                        // Each quantitation has two rover streams, both offset by the stream
                        // number: the results at 3000 + n and the cache at 8000 + n. For example,
                        // stream number 2 uses streams 3002 and 8002.
                        long roverStreamid = RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamNum;
                        long roverCacheStreamid = RovFileStreamNamesAndOffsets.QUANTRESULT_CACHE_OFFSET + streamNum;

                        //Ok so if the quant results have not been changed by the user, and there is no update to ms1 thresholds, those results are already in the mdro project (not the same as the search mdro project mind)
                        //so copy them straight to the temp cdb/cache file without fetching the data out of the cache.
                        if (!saveAs)
                        {
                            // The early exit is allowed only when the project streams already hold
                            // current data. An average quantitation with no reference accession on
                            // the search method always drops the cached file lists, so the results
                            // are written out again.
                            if (this.GetQuantitationMethod().IsAverage() == false || this.Search.QuantitationMethod.getProtocol().getAverage().getReferenceAccession().IsNullOrWhiteSpace() == false)
                            {
                                bool existsStreamResult = PurifierApiUtils.DoesRoverStreamExist(streamHelp, roverStreamid);
                                bool existsStreamCache = PurifierApiUtils.DoesRoverStreamExist(streamHelp, roverCacheStreamid);

                                //No need to update the stream if we know the quantitation has not changed!
                                if (IsNewReport == true || IsChanged == true)
                                {
                                    if (IsChanged == true && (ms1QuantResultFiles_ == null || ms1QuantResultFiles_.Count == 1))//for merged projecs we store the result and cache files once irrespective of change (which we won't allow in this case)
                                    {
                                        ms1QuantResultFiles_ = null;
                                        ms1QuantCacheFiles_ = null;
                                    }
                                }
                                else if (existsStreamResult == true)
                                {
                                    if (existsStreamCache == true)
                                    {
                                        return true;
                                    }
                                    else if (Loaded == false)
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                ms1QuantResultFiles_ = null;
                                ms1QuantCacheFiles_ = null;
                            }
                        }

                        // A full revalidation is needed only when the stored MS1 quantitation
                        // thresholds differ from those of the current search display settings. It
                        // then forces the result and cache files to be regenerated from the loaded
                        // results, not reused from disk.
                        bool fullRevalidate = false;
                        ms_quant_configfile quantConfig;
                        if (PurifierApiUtils.TryGetStoredMS1QuantitationSettings(this.Search, out quantConfig))
                        {
                            MascotSearchDisplaySettings storedSettings = this.Search.SearchDisplaySettings;
                            MascotSearchDisplaySettings sourceSettings = (this.Search.DataSearch != null) ? new MascotSearchDisplaySettings(this.Search.DataSearch) : new MascotSearchDisplaySettings(this.Search.ProjectManager.DefaultSearchDisplaySettings);
                            fullRevalidate = quantConfig.getMethodByNumber(0).HaveMS1QuantThresholdsChanged(this.Search.QuantitationMethod, sourceSettings, storedSettings);
                            GC.KeepAlive(quantConfig);//Keep it alive until we are done with any pointers the results object as the method object is shared, also KeepAlive is added as the method is not a complete wrapper
                        }
           
                        // Replicate subsearches are not owned by a merged master project, so their
                        // thresholds always compare as changed. Revalidating there would always
                        // discard valid files.
                        if(fullRevalidate == true && this.IsReplicate == true && this.Search.IsSubSearch == true)
                        {
                            fullRevalidate = false;//Replicate subprojects dont belong to a merged master project, so are always going to be invalid
                        }

                        string resultsFile = (this.ms1QuantResultFiles_ != null && this.ms1QuantResultFiles_.Count == 1) ? this.ms1QuantResultFiles_[0] : this.Search.GetTempFilename();
                        string cacheFile = (this.ms1QuantCacheFiles_ != null && this.ms1QuantCacheFiles_.Count == 1) ? this.ms1QuantCacheFiles_[0] : this.Search.GetTempFilename();

                        // Temp file names are swapped in and the cached lists are cleared, so the
                        // stale files on disk are never written back to the project. Other holders
                        // of this object also see the cleared lists and regenerate on their next
                        // request.
                        if (fullRevalidate == true && File.Exists(resultsFile) && Loaded == true)
                        {
                            //Set the files stored in this object to default so they are refereshed when asked for
                            resultsFile = Search.GetTempFilename();
                            cacheFile = Search.GetTempFilename();
                            this.ms1QuantResultFiles_.Clear();//Other objects pointing at this object can access the result and (conddg) cache file
                            this.ms1QuantCacheFiles_.Clear();
                        }

                        // When no results file is on disk, a loaded object writes one from memory.
                        // An unloaded object must extract it from the source project's stream
                        // instead. If neither works, the save fails.
                        if (!File.Exists(resultsFile))
                        {
                            if (Loaded == true)
                            {
                                using (PurifierProgressWrapper progressWrapper = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_PROJECT_STREAM, false, false))
                                {
                                    progressWrapper.UpdateProgressIndeterminate("", ProgressStatus.RunningNoCancel, -1);
                                    if (!MS1QuantitationResults.saveCdbFile(resultsFile, cacheFile))
                                    {
                                        Search.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, MS1QuantitationResults.getLastErrorString(), MS1QuantitationResults.getLastError());
                                        return false;
                                    }
                                    if (this.ms1QuantResultFiles_ == null)
                                    {
                                        this.ms1QuantResultFiles_ = new VectorString();
                                    }
                                    this.ms1QuantResultFiles_.Add(resultsFile);
                                    if (this.ms1QuantCacheFiles_ == null)
                                    {
                                        this.ms1QuantCacheFiles_ = new VectorString();
                                    }
                                    this.ms1QuantCacheFiles_.Add(cacheFile);
                                }
                            }
                            else
                            {
                                //Get from stream
                                using (MDROProjectStreamHelper quantStreamHelper = new MDROProjectStreamHelper(toRead))
                                {
                                    if (PurifierApiUtils.DoesRoverStreamExist(quantStreamHelper, roverStreamid) == true)
                                    {
                                        PurifierApiUtils.ExtractRoverStreamToFile(quantStreamHelper, resultsFile, roverStreamid);
                                        if (this.ms1QuantResultFiles_ == null)
                                        {
                                            this.ms1QuantResultFiles_ = new VectorString();
                                        }
                                        this.ms1QuantResultFiles_.Add(resultsFile);
                                    }
                                    else
                                    {
                                        this.Search.addError(ErrorCodes_e.ERR_MDRO_MISSING_STREAM, "mdroProjectStmRover", (RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamNum), project.Path);
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this.ms1QuantResultFiles_ == null)
                            {
                                this.ms1QuantResultFiles_ = new VectorString();
                            }
                            if (!this.ms1QuantResultFiles_.Contains(resultsFile))
                            {
                                this.ms1QuantResultFiles_.Add(resultsFile);
                            }
                        }
                        // The cache is optional. It is extracted from the source stream only if
                        // that stream exists, and a missing cache does not fail the save.
                        if (!File.Exists(cacheFile))
                        {
                            using (MDROProjectStreamHelper quantStreamHelper = new MDROProjectStreamHelper(toRead))
                            {
                                //8000 is the base constant value for the cache fom quickXIC.h
                                if (PurifierApiUtils.DoesRoverStreamExist(quantStreamHelper, roverCacheStreamid) == true)
                                {
                                    PurifierApiUtils.ExtractRoverStreamToFile(quantStreamHelper, cacheFile, roverCacheStreamid);
                                    if (this.ms1QuantCacheFiles_ == null)
                                    {
                                        this.ms1QuantCacheFiles_ = new VectorString();
                                    }
                                    this.ms1QuantCacheFiles_.Add(cacheFile);
                                }
                            }
                        }
                        else
                        {
                            if (this.ms1QuantCacheFiles_ == null)
                            {
                                this.ms1QuantCacheFiles_ = new VectorString();
                            }
                            if (!this.ms1QuantCacheFiles_.Contains(cacheFile))
                            {
                                this.ms1QuantCacheFiles_.Add(cacheFile);
                            }
                        }
                        
                        // The old results stream is deleted before the save, so the stream always
                        // holds exactly the file written below.
                        if (File.Exists(resultsFile))
                        {
                            if (PurifierApiUtils.DoesRoverStreamExist(streamHelp, roverStreamid) == true)
                            {
                                PurifierApiUtils.DeleteRoverStream(streamHelp, roverStreamid);
                            }
                            // When the settings ask for XML, a temporary XML export replaces the
                            // cdb file, and the cache path is blanked. The blank path makes the
                            // next step delete any existing cache stream instead of pairing an XML
                            // result with a cdb cache.
                            if (PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.MS1Quantitation_Save_Format).EqualsIgnoreCase("xml"))
                            {
                                cacheFile = string.Empty;
                                TemporaryFile tempXmlFile = new TemporaryFile(".tmp");
                                PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempXmlFile);
                                MS1QuantitationResults.saveXmlFile(tempXmlFile.FilePath, true);
                                resultsFile = tempXmlFile.FilePath;
                            }
                            PurifierApiUtils.SaveFileToRoverStream(streamHelp, resultsFile, roverStreamid, true);
                            if (!cacheFile.IsNullOrWhiteSpace() && File.Exists(cacheFile))
                            {
                                PurifierApiUtils.SaveFileToRoverStream(streamHelp, cacheFile, roverCacheStreamid, true);
                            }
                            else if (PurifierApiUtils.DoesRoverStreamExist(streamHelp, roverCacheStreamid))
                            {//If there is an invalid cache file, delete it or MDQuant will apply it if it thinks this is a valid stream.
                                PurifierApiUtils.DeleteRoverStream(streamHelp, roverCacheStreamid);
                            }
                        }
                        else
                        {
                            this.Search.addError(ErrorCodes_e.ERR_MDRO_MISSING_STREAM, "mdroProjectStmRover", (RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + streamNum), project.Path);
                            return false;
                        }
                    }
                    else
                    {
                        this.Search.addError(ErrorCodes_e.ERR_FILE_MISSING, "No quantitation results file available");
                        return false;
                    }
                    return true;
                }
            }
            catch (COMException ce)
            {
                this.Search.ProjectManager.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, ce.Message, ce.HResult);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Api, this.Search.ProjectManager.getLastError(), ce.StackTrace);
                return false;
            }
            catch (Exception ex)
            {
                PurifierApiInternalException buddy = new PurifierApiInternalException(ex);
                this.Search.ProjectManager.addError(buddy.ErrorCode, buddy.InnerExceptionMessage, buddy.InnerExceptionType, buddy.InnerExceptionHResult);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Database, this.Search.ProjectManager.getLastError(), buddy.InnerExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Looks into the project file, or elbse into the quantitation results if loaded, for the MS2 quantitation cdb file, which it saves out if loaded.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="dd"></param>
        /// <returns></returns>
        private bool doUpdateMS2QuantitationInRovFile(MDROProject project, DistillerData2 dd = null, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            if (IsMS1Quantitation)
            {
                return false;
            }

            try
            {
                using (MDROProjectStreamHelper ProjectStreamHelper = new MDROProjectStreamHelper(project))
                {
                    MDROProject localSrcProject = this.Search.MDROProject;

                    if (this.IsDelete == true)
                    {
                        // MS2 results live in one rover stream keyed by 50000 + SearchId, with no
                        // separate cache stream. For example, SearchId 7 uses stream 50007.
                        long streamNum = RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId;
                        if (PurifierApiUtils.DoesRoverStreamExist(ProjectStreamHelper, streamNum))
                        {
                            PurifierApiUtils.DeleteRoverStream(ProjectStreamHelper, streamNum);
                        }
                        return true;
                    }
                    // When loaded, the in-memory results are always written to a fresh temp cdb,
                    // and the previous temp file is deleted first. Any user include or exclude
                    // edits therefore reach the project.
                    if (Loaded == true)
                    {
                        if (this.ms2QuantCDBFile_.IsNullOrWhiteSpace() == false && File.Exists(this.ms2QuantCDBFile_))
                        {
                            File.Delete(this.ms2QuantCDBFile_);
                        }
                        this.ms2QuantCDBFile_ = this.Search.ProjectManager.GetTempFileName();
                        this.MS2QuantitationResults.saveCdbFile(this.ms2QuantCDBFile_);
                    }
                    else
                    {
                        // When not loaded, an existing temp cdb is reused. Otherwise the cdb is
                        // pulled from the source project's stream. The target project is used when
                        // the search has no project of its own.
                        if (this.ms2QuantCDBFile_.IsNullOrWhiteSpace() || !File.Exists(this.ms2QuantCDBFile_))
                        {
                            //Ok so we need the MDROProject of the owning search, if it is null we have overriden with project so use this directly the if we dont have another one assigned
                            MDROProject srcMDROProject = this.Search.MDROProject;
                            if (srcMDROProject == null)
                            {
                                srcMDROProject = project;
                            }
                            if (srcMDROProject != null && srcMDROProject.IsOpen == true)
                            {
                                using (MDROProjectStreamHelper ProjectStreamHelperSrc = new MDROProjectStreamHelper(srcMDROProject))
                                {
                                    if (PurifierApiUtils.DoesRoverStreamExist(ProjectStreamHelperSrc, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId))
                                    {
                                        if (this.ms2QuantCDBFile_.IsNullOrWhiteSpace())
                                        {
                                            this.ms2QuantCDBFile_ = this.Search.ProjectManager.GetTempFileName();
                                        }
                                        PurifierApiUtils.ExtractRoverStreamToFile(ProjectStreamHelperSrc, this.ms2QuantCDBFile_, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId);
                                    }
                                }
                            }
                        }
                    }
                    // The stream is replaced only when a cdb file actually exists. Otherwise
                    // whatever the project already holds is left as it is.
                    if (this.ms2QuantCDBFile_.IsNullOrWhiteSpace() == false && File.Exists(this.ms2QuantCDBFile_))
                    {
                        //Only overwrite the previous if this exists as the user hasnt gone in and outlier excluded/restored (all of which load the search results and thus write the stream back to project)
                        if (PurifierApiUtils.DoesRoverStreamExist(ProjectStreamHelper, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId))
                        {
                            PurifierApiUtils.DeleteRoverStream(ProjectStreamHelper, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId);
                        }
                        PurifierApiUtils.SaveFileToRoverStream(ProjectStreamHelper, this.ms2QuantCDBFile_, RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + this.Search.SearchId, true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                PurifierApiInternalException buddy = new PurifierApiInternalException(ex);
                this.Search.ProjectManager.addError(buddy.ErrorCode,  buddy.InnerExceptionMessage, buddy.InnerExceptionType, buddy.InnerExceptionHResult);
                PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Database, this.Search.ProjectManager.getLastError(), buddy.InnerExceptionStackTrace);
                return false;
            }
        }
        #endregion File Loading, saving, creation

        
        
        #region PrivateMethods
        private string makeRatioKey(string accession, int dbIdx, string ratioName)
        {
            // The parts are joined with no separator. For example, "P12345", 1 and "L/H" give
            // "P123451L/H".
            return String.Format("{0}{1}{2}", accession, dbIdx, ratioName);
        }

        /// <summary>
        /// Lazy initialise list of excluded and included peptides by reverse analysing the msparser results.
        /// This gives us an editable included/excluded set of peptides to work with
        /// </summary>
        private void initialiseProteinRatios()
        {
            if (!initialised_)
            {
                bool isMs1 = IsMS1Quantitation;
                foreach (PurifierProteinMascot proteinHit in this.Search.AnchorProteins())
                {
                    string accession = proteinHit.Accession;
                    int db = proteinHit.DB;
                    foreach (string ratioName in GetRatioNames())
                    {
                        // Each key is checked with IsPeptideRatioExcluded for its side effects,
                        // which record user include and exclude choices before initialised_ is
                        // set. The MS2 protein ratio is fetched once per ratio and reused, not
                        // fetched per peptide.
                        ms_peptide_quant_key_vector peptideKeys = MsParserQuantitationResults.getPeptideQuantKeys(accession, db);
                        ms_protein_quant_ratio proteinRatio = (isMs1 == false) ? MsParserQuantitationResults.getProteinRatio(accession, db, ratioName) : null;
                        for (int i = 0; i < peptideKeys.size(); ++i)
                        {
                            ms_peptide_quant_key key = peptideKeys.get(i);
                            //The protein ratio parameter is passed because it was really slow to call off repeatedly for what could be 100s of proteins when defaulting values to the msparser settings
                            if (IsPeptideRatioExcluded(key, ratioName, accession, db, proteinRatio))
                            {
                                if (this.mUserExcludedPeptideRatios_ == null)
                                {
                                    this.mUserExcludedPeptideRatios_ = new Dictionary<string, ms_peptide_quant_key_vector>();
                                }
                                if (this.mUserIncludedPeptideRatios_ == null)
                                {
                                    this.mUserIncludedPeptideRatios_ = new Dictionary<string, ms_peptide_quant_key_vector>();
                                }
                            }
                        }
                    }
                }
                initialised_ = true;
            }
        }

        /// <summary>
        /// Rebinds the vectors stored here with the msparser ms2 quantitation results object
        /// </summary>
        /// <param name="accession"></param>
        /// <param name="dbIdx"></param>
        /// <param name="ratioName"></param>
        private void setMS2ProteinPeptideIncludeExclude(string accession, int dbIdx, string ratioName)
        {
            if (this.MS2QuantitationResults != null)
            {
                string key = makeRatioKey(accession, dbIdx, ratioName);
                MS2QuantitationResults.includeProteinPeptideRatioKeys(accession, dbIdx, ratioName, mUserIncludedPeptideRatios_.ContainsKey(key) ? mUserIncludedPeptideRatios_[key] : new ms_peptide_quant_key_vector());
                MS2QuantitationResults.excludeProteinPeptideRatioKeys(accession, dbIdx, ratioName, mUserExcludedPeptideRatios_.ContainsKey(key) ? mUserExcludedPeptideRatios_[key] : new ms_peptide_quant_key_vector());
            }
        }

        /// <summary>
        /// Loads the quantitation range, and if possible the action status of all peptides from the cdb format cache file V6 or later of purifier
        /// </summary>
        private void loadPurifierMS1Cache()
        {
            MS1InternalQuantCache cache;
            if (MS1InternalQuantCache.LoadCache(this, out cache))
            {
                // Cache version 6 or later stores the quantified range directly.
                quantRange_ = new PurifierNumberRanges(cache.GetCachedValue<int>(MS1InternalQuantCache.MS1QuantInternalCacheKeys_e.RANGE_MIN), cache.GetCachedValue<int>(MS1InternalQuantCache.MS1QuantInternalCacheKeys_e.RANGE_MAX));
                quantRange_.SetRange(cache.GetCachedValue<string>(MS1InternalQuantCache.MS1QuantInternalCacheKeys_e.PROTEIN_RANGE_STR));
                return;
            }

            //Backup if we dont have cache V6+ files.  Relies on the cdb parser in msparser themselves to tell us this is an MS1 search
            int version, numProtsInFile, min, max;
            if (ms1QuantResultFiles_ != null && ms1QuantResultFiles_.Count == 1 && ms_ms1quantitation.readResultCounters(ms1QuantResultFiles_[0], out version, out numProtsInFile, out min, out max))
            {
                // Without that cache, a full 1..hits range is used only when the protein count in
                // the file matches the search's hits or family members.
                if (numProtsInFile == this.Search.ProteinsManager.NumberOfHits || numProtsInFile == this.Search.ProteinsManager.NumberOfFamilyMembers)
                {
                    //From the 1st of februrary 2014 we are moving to a model that mirrors the msparser in terms of ms1 quantitation internal quantitation numbering (ie it doesnt pad ranges for quantitation results over the independent masterlist of all protein hits within a multifile search)
                    //This wont work for revalidation etc, as we includede hole holding protein hits
                    quantRange_ = new PurifierNumberRanges(1, this.Search.Summary.getNumberOfHits());
                    quantRange_.SetRange(string.Empty);
                }
            }
        }

        private void RaisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion PrivateMethods
        #region IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Native parser objects and cached subproject results are released only on explicit
            // disposal. There is no finalizer path.
            if (disposing)
            {
                if (!disposed_)
                {
                    if(MsParserQuantitationResults != null)
                    {
                        MsParserQuantitationResults.Dispose();
                    }
                    Search = null;
                    multiXIC_ = null;
                    if (ms1QuantResultFiles_ != null)
                    {
                        ms1QuantResultFiles_ = null;
                    }
                    if (ms1QuantCacheFiles_ != null)
                    {
                        ms1QuantCacheFiles_ = null;
                    }
                    if (mUserIncludedPeptideRatios_ != null)
                    {
                        mUserIncludedPeptideRatios_.Clear();
                        mUserIncludedPeptideRatios_ = null;
                    }
                    if (mUserExcludedPeptideRatios_ != null)
                    {
                        mUserExcludedPeptideRatios_.Clear();
                        mUserExcludedPeptideRatios_ = null;
                    }
                    ms2QuantCDBFile_ = null;

                    PropertyChanged = null;
                    DistillerDataQuant = null;
                    if (replicateSubProjectResults_ != null)
                    {
                        foreach (KeepAliveWrapper<ms_ms1quantitation> k in replicateSubProjectResults_.Values)
                        {
                            try
                            {
                                k.Dispose();
                            }
                            catch { }
                        }
                        replicateSubProjectResults_ = null;
                    }
                }
            }
            disposed_ = true;
        }
        #endregion IDisposable
    }
}

/*
 * Loads one Mascot search result that is stored in a Distiller project and keeps it open for
 * display, quantitation and saving. The result can be a single search, a merged search behind a
 * master search, or a search started in this session through NewSearchDetails. Load is the main
 * path. It checks CanLoad and unloads any other search the project manager has loaded. It then
 * extracts the .dat files with ExtractResultFiles and opens them in loadResFiles, reads unimod,
 * masses and modifications in loadSearchConfigSettings, and builds either a peptide summary
 * through doPeptideSummaryLoad or a protein summary. Finally it creates the peptide and protein
 * managers and loads quantitation. Many nullable fields cache facts about the open result file,
 * which Unload and Dispose reset. A private ErrorHandler collects errors for the whole object, and
 * SaveToProjectFile later writes the result file, its caches and quantitation back into project
 * streams, or removes them when the search is flagged for deletion.
 */
using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    using PurifierApiExtensionMethods;

    /// <summary>
    /// Class <code>Search</code> encapsulates a search that has been performed using the
    /// Distiller software.
    /// </summary>
    public class Search : DynamicFields, IDisposable, ErrorHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for MasterSearch; it is non-null only for a merged search. Assigning it
        /// through the property also copies the master id into SearchId.
        /// </summary>
        private ms_distiller_master_search masterSearch_;

        /// <summary>
        /// Nullable caches for the search-type flags. Null means not yet read, and the getters then
        /// ask Mascotresfile directly. loadResFiles fills these four each time it opens a result
        /// file.
        /// </summary>
        private bool? isErrorTolerant_;
        private bool? isPMF_;
        private bool? isMSMS_;
        private bool? isSQ_;
        /// <summary>
        /// Filled together by cacheAnyFields in one pass over all queries. Once that pass finishes
        /// none of the four is null, so a value here means the scan has run.
        /// </summary>
        private bool? anyMSMS_;
        private bool? anySQ_;
        private bool? anyTag_;
        private bool? anyPMF_;
        /// <summary>
        /// Cached answer of AnyPeptideSummarySpectralLibrary; it stays null while no result file is
        /// open, so it is retried on the next read.
        /// </summary>
        private bool? isSpectralLibrary_;
        /// <summary>
        /// Cached answer of AnyPeptideSummaryFASTA, with the same null-until-open rule as the
        /// spectral library flag.
        /// </summary>
        private bool? isFASTA_;
        /// <summary>
        /// Cache file name of the last result file released by Unload. It is kept so
        /// SaveToProjectFile can still store that cache after the ms_mascotresfile object has been
        /// disposed.
        /// </summary>
        private string resfileCache_;
        /// <summary>
        /// Cached answer of HasIntactCrossLinkResults. It is only computed once a result file is
        /// open.
        /// </summary>
        private bool? intactCrosslinks_;

        /// <summary>
        /// Load and loadFromNewSearchDetails build the protein summary only when the result has no
        /// peptide summary matches, and the peptide summary otherwise.
        /// </summary>
        private ms_proteinsummary proteinSummary_;
        private ms_peptidesummary peptideSummary_;
        /// <summary>
        /// Whether the matches or identity section holds peptide matches. Load fills it directly,
        /// because the property getter refuses to compute it while Loaded is still false.
        /// </summary>
        private bool? anyPeptideSummaryMatches_;
        /// <summary>
        /// Cached by ResultHasIonMobility from query 1; null until the search is loaded.
        /// </summary>
        private bool? hasIonMobility_;
        /// <summary>
        /// Backing field for Title. The Title getter may fill it lazily for new searches.
        /// </summary>
        private string title_;
        /// <summary>
        /// Backing fields for the managers. The property setters dispose the previous manager when
        /// a different one is assigned.
        /// </summary>
        private SearchPeptideManager peptidesManager_;
        private SearchProteinsManager proteinsManager_;
        /// <summary>
        /// delete_ holds the deletion flag for searches that are not sub-searches. Sub-searches
        /// read the flag from their project's search status list instead.
        /// </summary>
        private bool loaded_ = false;
        private bool delete_ = false;

        /// <summary>
        /// Backing field for QuantitationResults. Dispose clears it through the field, which
        /// bypasses the setter.
        /// </summary>
        private QuantitationData quantitationResults_;

        /// <summary>
        /// Lazily built by QuantitationMethod. When the method comes from stored settings or from
        /// extractQuantMethod, quantConfigFile_ holds the config it was taken from, and Dispose
        /// releases both.
        /// </summary>
        private ms_quant_method quantMethod_;
        private ms_quant_configfile quantConfigFile_;
        /// <summary>
        /// Re-entrancy guard for Load. IsLoading reads it, and a second Load while it is true
        /// throws instead of waiting.
        /// </summary>
        private LockableValue<bool> loading_ = new LockableValue<bool>(false);
        private object loadingLock_ = new object();

        /// <summary>
        /// Built once from SearchParams by DatabaseNames and never refreshed afterwards.
        /// </summary>
        private List<string> databaseNames_;

        /// <summary>
        /// Local paths of result files extracted from the project or named by a new search.
        /// ExtractResultFiles clears them when extraction fails, and Dispose deletes the files
        /// unless the KeepTempFile registry setting is 1.
        /// </summary>
        private List<string> extractedResultFilePaths_;
        /// <summary>
        /// Display settings for this search. Several paths test this field through
        /// isDisplaySettingsSet so that reading it does not create settings as a side effect.
        /// </summary>
        private MascotSearchDisplaySettings displaySettings_;

        /// <summary>
        /// Receives every error of this object; all ErrorHandler interface members forward to it.
        /// </summary>
        private ErrorHandler errorHandler_;

        /// <summary>
        /// Non-null only for a search started in this session. IsNewSearch tests it, and many load
        /// and save paths branch on it.
        /// </summary>
        private NewSearchDetails newSearchDetails_;

        /// <summary>
        /// Percolator cache file extracted from the project, and the target and decoy files that
        /// handlePercolator splits out of it.
        /// </summary>
        private string percolatorCacheFile_;
        private string percolatorTargetFile_;
        private string percolatorDecoyFile_;

        /// <summary>
        /// Progress object passed to each new ms_mascotresfile. Later opens clear and reuse it
        /// rather than creating a new one, and Dispose releases it.
        /// </summary>
        private ms_progress_info resfileProgress_;
        /// <summary>
        /// Returns a flag indicating whether the search is an error tolerant search.
        /// </summary>
        public Boolean IsErrorTolerant
        {
            get
            {
                // Prefers the value cached by loadResFiles. Without it the open result file is
                // asked, so this is only safe to read once a result file is open or the flag has
                // been cached.
                if (isErrorTolerant_ != null)
                {
                    return isErrorTolerant_.Value;
                }


                return Mascotresfile.isErrorTolerant();
            }
            private set
            {
                isErrorTolerant_ = value;
            }
        }

        /// <summary>
        /// Same caching rule as IsErrorTolerant: the value stored by loadResFiles wins, otherwise
        /// the open result file answers.
        /// </summary>
        public bool IsPMF
        {
            get
            {
                if (isPMF_ != null)
                {
                    return isPMF_.Value;
                }
                return Mascotresfile.isPMF();
            }
            private set
            {
                isPMF_ = value;
            }
        }

        /// <summary>
        /// Same caching rule as IsErrorTolerant, set from Mascotresfile.isMSMS when the files are
        /// opened.
        /// </summary>
        public Boolean IsMSMS
        {
            get
            {
                if (isMSMS_ != null)
                {
                    return isMSMS_.Value;
                }
                return Mascotresfile.isMSMS();
            }
            private set
            {
                isMSMS_ = value;
            }
        }

        /// <summary>
        /// Same caching rule as IsErrorTolerant, set from Mascotresfile.isSQ when the files are
        /// opened.
        /// </summary>
        public Boolean IsSQ
        {
            get
            {
                if (isSQ_ != null)
                {
                    return isSQ_.Value;
                }
                return Mascotresfile.isSQ();
            }
            private set
            {
                isSQ_ = value;
            }
        }

        /// <summary>
        /// True when at least one query carries MS/MS mass values, as found by the query scan in
        /// cacheAnyFields.
        /// </summary>
        public bool AnyMSMS
        {
            get
            {
                // The first read of any of the four Any* properties runs the full query scan under
                // a one-task progress wrapper. The scan reads Mascotresfile, so a result file must
                // be open.
                if (!anyMSMS_.HasValue)
                {
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, string.Empty, false))
                    {
                        cacheAnyFields(progress);
                    }
                }
                // After the scan this field is non-null, so the fallback to Mascotresfile is only
                // reached if the scan left it unset.
                if (anyMSMS_ != null)
                {
                    return anyMSMS_.Value;
                }
                return Mascotresfile.anyMSMS();
            }
            private set
            {
                anyMSMS_ = value;
            }
        }

        /// <summary>
        /// True when some query has a Seq1 or Comp1 entry, as found by cacheAnyFields.
        /// </summary>
        public bool AnySQ
        {
            get
            {
                // The scan is keyed on anyMSMS_ because cacheAnyFields assigns all four fields at
                // its end. A value in anyMSMS_ therefore means the other three are filled too.
                if (!anyMSMS_.HasValue)
                {
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, string.Empty, false))
                    {
                        cacheAnyFields(progress);
                    }
                }
                if (anySQ_ != null)
                {
                    return anySQ_.Value;
                }
                return Mascotresfile.anySQ();
            }
            private set
            {
                anySQ_ = value;
            }
        }

        /// <summary>
        /// True when some query has a Tag1 or Etag1 entry, as found by cacheAnyFields.
        /// </summary>
        public bool AnyTag
        {
            get
            {
                if (!anyMSMS_.HasValue)
                {
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, string.Empty, false))
                    {
                        cacheAnyFields(progress);
                    }
                }
                if (anyTag_ != null)
                {
                    return anyTag_.Value;
                }
                return Mascotresfile.anyTag();
            }
            private set
            {
                anyTag_ = value;
            }
        }

        /// <summary>
        /// True when some query has no mass values and no sequence, composition or tag entries.
        /// Assigning a protein summary also sets it to true.
        /// </summary>
        public bool AnyPMF
        {
            get
            {
                // anyPMF_ may already be true from the ProteinSummary setter while anyMSMS_ is
                // still null; in that case the scan still runs, and because the scan only ever
                // raises flags to true it leaves that true value in place.
                if (!anyMSMS_.HasValue)
                {
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, string.Empty, false))
                    {
                        cacheAnyFields(progress);
                    }
                }
                if (anyPMF_ != null)
                {
                    return anyPMF_.Value;
                }
                return Mascotresfile.anyPMF();
            }
            private set
            {
                anyPMF_ = value;
            }
        }

        /// <summary>
        /// Three-state: null before the search is loaded, then fixed by the first loaded read.
        /// </summary>
        public bool? ResultHasIonMobility
        {
            get
            {
                if (!hasIonMobility_.HasValue)
                {
                    if (Loaded)
                    {
                        // Only query 1 is inspected. A nonzero ion mobility there is taken to mean
                        // the whole result carries ion mobility, and zero means it does not.
                        ms_inputquery iq = new ms_inputquery(Mascotresfile, 1);
                        hasIonMobility_ = (iq.getIonMobility() == 0) ? false : true;
                    }
                }

                return hasIonMobility_;
            }
        }

        /// <summary>
        /// Whether the identity peptide section has matches. The flag name refers to spectral
        /// libraries, but the test itself only checks that section.
        /// </summary>
        public bool? AnyPeptideSummarySpectralLibrary
        {
            get
            {
                // The lookup is retried on every read until a result file is open, then cached for
                // good, even across later unloads.
                if (isSpectralLibrary_ == null)
                {
                    if (Mascotresfile != null)
                    {
                        isSpectralLibrary_ = Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_IDENTITY);
                    }
                }

                return isSpectralLibrary_;
            }
        }

        /// <summary>
        /// Whether the default peptide section of the open result file has matches; null and
        /// retried until a result file is open.
        /// </summary>
        public bool? AnyPeptideSummaryFASTA
        {
            get
            {
                if (isFASTA_ == null)
                {
                    if (Mascotresfile != null)
                    {
                        isFASTA_ = Mascotresfile.anyPeptideSummaryMatches();
                    }
                }

                return isFASTA_;
            }
        }

        /// <summary>
        /// Three-state. When loaded, family grouping counts only if there are peptide summary
        /// matches. Before load the display settings alone decide, and null is returned when
        /// neither source applies.
        /// </summary>
        public bool? IsFamilyReport
        {
            get
            {
                if (Loaded)
                {
                    if (AnyPeptideSummaryMatches == true)
                    {
                        return (this.SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Family);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (this.SearchDisplaySettings != null)
                {
                    return (this.SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Family);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the user's spectral library display choice or a default derived from the
        /// search's database types.
        /// </summary>
        public MascotSearchDisplaySettings.SpectralLibrary_e SpectralLibraryDisplaySettings
        {
            get
            {
                if (!SearchDisplaySettings.SpectralLibraryMatchOptions.HasValue)
                {
                    // Default choice. A spectral library database combined with a nucleic-acid or
                    // protein database gives INTEGRATED, anything else FASTA_ONLY. Example: SP_LIB
                    // plus PROT gives INTEGRATED, SP_LIB alone gives FASTA_ONLY. Before load the
                    // Has* properties are null, so the result is FASTA_ONLY.
                    if (HasSLDatabase == true && (HasNADatabase == true || HasAADatabase == true))
                    {
                        return MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED;
                    }
                    return MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY;
                }
                else
                {
                    return SearchDisplaySettings.SpectralLibraryMatchOptions.Value;
                }
            }

            set
            {
                // Compares with the stored option, not the derived default. While nothing is
                // stored, assigning the default value still counts as a change and raises
                // PropertyChanged.
                if (SearchDisplaySettings.SpectralLibraryMatchOptions != value)
                {
                    SearchDisplaySettings.SpectralLibraryMatchOptions = value;
                    RaisePropertyChanged("SpectralLibraryDisplaySettings");
                }
            }
        }

        public TargetFDR TargetFDR
        {
            get
            {
                // Tests the field rather than SearchDisplaySettings, so reading TargetFDR never
                // builds display settings; it is null until settings exist.
                if (displaySettings_ != null)
                {
                    return SearchDisplaySettings.TargetFDR;
                }
                else
                {
                    return null;
                }
            }
        }

        public SearchPeptideManager PeptidesManager
        {
            get
            {
                return peptidesManager_;
            }

            // Replacing the manager disposes the old one. Assigning null also disposes it, which
            // is how Dispose and Unload drop managers.
            private set
            {
                if (peptidesManager_ != value)
                {
                    if (peptidesManager_ != null)
                    {
                        peptidesManager_.Dispose();
                    }
                    peptidesManager_ = value;
                }
            }
        }

        public SearchProteinsManager ProteinsManager
        {
            get
            {
                return proteinsManager_;
            }

            // Public setter with the same replace-and-dispose rule as PeptidesManager.
            set
            {
                if (proteinsManager_ != value)
                {
                    if (proteinsManager_ != null)
                    {
                        proteinsManager_.Dispose();
                    }
                    proteinsManager_ = value;
                }
            }
        }

        /// <summary>
        /// Set by Dispose() after the first call so repeated calls do nothing.
        /// </summary>
        public bool Disposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Owning project manager. Dispose sets it to null, so members that use it must not be
        /// called after disposal.
        /// </summary>
        public IProjectManager ProjectManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Return the search ID.
        /// </summary>
        public Int32 SearchId
        {
            get;
            private set;
        }

        /// <summary>
        /// Task id of the search on the server; used to find this search's status, quant entry and
        /// downloads in the project.
        /// </summary>
        public System.String TaskId
        {
            get;
            private set;
        }

        /// <summary>
        /// Return the title of the search.
        /// </summary>
        public System.String Title
        {
            get
            {
                // For a new search with no title yet, a merged search gets the formatted
                // master-search title built from SearchId. Setting through Title raises
                // PropertyChanged from inside this getter.
                if (title_.IsNullOrWhiteSpace() && this.IsNewSearch && MasterSearch != null)
                {
                    Title = string.Format(PurifierRes.IDS_MASTER_SEARCH, SearchId);
                }
                else if (
                        title_.IsNullOrWhiteSpace() &&
                        this.IsNewSearch &&
                        MasterSearch == null)
                {
                    // A new non-merged search takes its title from the project's search status,
                    // falling back to the results file name when that title is blank. If no status
                    // is found, title_ stays empty.
                    PurifierSearchStatus ss = ProjectManager.GetSearchStatus(TaskId);

                    if (ss != null)
                    {
                        Title = ss.getTitle().IsNullOrWhiteSpace() ? ss.getResultsFile() : ss.getTitle();
                    }
                }

                return title_;
            }
            private set
            {
                // PropertyChanged is raised only for a real change, so the getter's lazy fill
                // notifies once.
                if (title_ != value)
                {
                    title_ = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Flags whether or not the search has been successfully loaded.
        /// </summary>
        public Boolean Loaded
        {
            get
            {
                // Loaded is forced false whenever no result file is open. Disposing and nulling
                // Mascotresfile anywhere therefore makes the search read as unloaded, and this
                // path does not raise PropertyChanged.
                if (Mascotresfile == null)
                {
                    loaded_ = false;
                }
                return loaded_;
            }
            private set
            {
                loaded_ = value;
                RaisePropertyChanged("Loaded");
            }
        }

        /// <summary>
        /// Flags whether or not the search is free of errors.
        /// </summary>
        public Boolean IsValid
        {
            // Reflects only the main error list; quantitation load errors live in
            // LoadQuantitationErrorHandler and do not affect it.
            get
            {
                return errorHandler_.isValid();
            }
        }

        /// <summary>
        /// Returns a flag indicating that the search can be loaded.
        /// </summary>
        public Boolean CanLoad
        {
            get
            {
                // Under the search toolbox every search is reported loadable without touching the
                // project streams.
                if (PurifierApiEnvironment.IsSearchToolbox)
                {
                    return true;
                }
                else
                {
                    // Dummy mode of ExtractResultFiles checks that the search-status streams exist
                    // instead of writing files. It still refreshes Statuses, and it can add
                    // ERR_SUBSEARCH_NOT_FOUND errors.
                    return ExtractResultFiles(true);
                }
            }
        }

        public Boolean IsResultFileDownloaded
        {
            get
            {
                // Same dummy check as CanLoad, but made even under the search toolbox.
                return ExtractResultFiles(true);
            }
        }

        /// <summary>
        /// Set/get the flag that indicates that the search has been marked as being should
        /// be deleted (from the project on save).  If set to true the search will be removed
        /// from the project the next time the parent project is saved.
        /// </summary>
        public Boolean IsDelete
        {
            get
            {
                // For a sub-search the flag lives in the sub-project's search status list. An
                // unlisted search is first added through AddSubSearch. Exceptions on either path
                // are swallowed and the local delete_ flag is returned instead.
                if (IsSubSearch)
                {
                    if (this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId) != null)
                    {
                        try
                        {
                            return this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId).isDelete();
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        // AddSubSearch registers this search in its sub-project so the status
                        // lookup below can succeed.
                        try
                        {
                            (this.ProjectManager.GetProject(ProjectIndex) as Project).AddSubSearch(this);
                            return this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId).isDelete();
                        }
                        catch (Exception)
                        { }
                    }
                }
                return delete_;
            }

            set
            {
                // Sub-search: the flag is written into the sub-project's status entry, adding the
                // search there first if it is not yet listed.
                if (IsSubSearch)
                {
                    if (this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId) != null)
                    {
                        this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId).SetDelete(value);
                    }
                    else
                    {
                        (this.ProjectManager.GetProject(ProjectIndex) as Project).AddSubSearch(this);
                        this.ProjectManager.GetProject(ProjectIndex).PurifierSearchStatusList.getSearch(TaskId).SetDelete(value);
                    }

                    if (delete_ && Loaded)
                    {
                        Unload();
                    }
                }
                else
                {
                    // Top-level search: the flag goes into the project's search status so it
                    // survives a save, and delete_ is kept in step.
                    var search = ProjectManager.GetSearchStatus(TaskId);

                    if (search != null)
                    {
                        search.SetDelete(value);
                    }
                    delete_ = value;

                    // A PurifierMasterSearch parent is given IsDelete = true here; the value
                    // passed in is not forwarded to it.
                    if (MasterSearch != null && MasterSearch is PurifierMasterSearch)
                    {
                        (MasterSearch as PurifierMasterSearch).IsDelete = true;
                    }

                    // A top-level search that is now flagged for deletion and still loaded is
                    // unloaded at once, which frees its result file and summaries.
                    if (delete_ && Loaded)
                    {
                        Unload();
                    }
                }
                RaisePropertyChanged("IsDelete");
            }
        }

        /// <summary>
        /// Set by ExtractResultFiles to the PurifierSearchStatus entries matched for this search.
        /// Unload clears it unless called with reloading true.
        /// </summary>
        public IEnumerable<PurifierSearchStatus> Statuses { get; private set; }
        /// <summary>
        /// Return the object used to flag this a Distiller search.
        /// </summary>
        public ms_distiller_data_search DataSearch { get; private set; }
        /// <summary>
        /// Return the object used to flag this a Distiller search.
        /// </summary>
        public ms_distiller_master_search MasterSearch
        {
            get
            {
                return masterSearch_;
            }
            internal set
            {
                // The id is read through MasterSearch after assignment, so value must be non-null.
                // For a new search title_ is cleared so the Title getter rebuilds it from the new
                // id.
                if (masterSearch_ != value)
                {
                    masterSearch_ = value;
                    SearchId = MasterSearch.getId();
                    if (this.IsNewSearch)
                    {
                        title_ = null;
                    }
                }
            }
        }

        /// <summary>
        /// Return the ms_mascotresfile object for this search - the underlying Mascot .dat
        /// file object
        /// object represents the underlying Mascot results file.
        /// </summary>
        public ms_mascotresfile Mascotresfile { get; private set; }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_searchparams object, representing the search parameters.
        /// </summary>
        public ms_searchparams SearchParams
        {
            get
            {
                try
                {
                    // Reading SearchParams opens the result files lazily through loadResFiles
                    // (cache on, no progress) when none is open. Null is returned if that was
                    // cancelled or left no result file.
                    if (Mascotresfile == null)
                    {
                        Boolean dummy;
                        Boolean cancelled;

                        dummy = loadResFiles(out cancelled);

                        if (cancelled)
                        {
                            return null;
                        }
                    }
                    if (Mascotresfile != null)
                    {
                        return Mascotresfile._params();
                    }
                }
                catch (Exception e)
                {
                    // Any exception while opening or reading parameters is logged, optionally with
                    // its stack, and null is returned rather than thrown.
                    MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), e, ms_loggingmonitor.Source_e.CONTEXT_API, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }

                return null;
            }
        }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_umod_configfile object, representing the unimod.xml 
        /// file.
        /// </summary>
        public ms_umod_configfile UmodConfigFile { get; private set; }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_masses object, representing the mono- or 
        /// average-isotopic masses.
        /// </summary>
        public ms_masses Masses { get; private set; }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_enzymefile object.
        /// represents the enzyme in the search of the results file.
        /// </summary>
        public ms_enzymefile EnzymeFile { get; private set; }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_taxonomyfile object.
        /// represents the taxonomy list used to restrict the protein database.
        /// </summary>
        public ms_taxonomyfile TaxonomyFile { get; private set; }

        /// <summary>
        /// Both are set in loadSearchConfigSettings; IsCrossLinking records whether the result file
        /// supplied a cross-linking method.
        /// </summary>
        public ms_crosslinking_method CrossLinkingMethod { get; private set; }
        public bool IsCrossLinking { get; private set; }
        public bool? HasIntactCrossLinkResults
        {
            get
            {
                // Computed once per result file opening and then cached, even across later
                // unloads.
                if (!intactCrosslinks_.HasValue && Mascotresfile != null)
                {
                    // False without cross-linking or without inter-linking; otherwise true only
                    // when the crosslink peptides section has matches. Example: cross-linking on,
                    // inter-linking off gives false without reading that section.
                    if (IsCrossLinking == false || CrossLinkingMethod.IsInterLinkingEnabled() == false)
                    {
                        intactCrosslinks_ = false;
                    }
                    else
                    {
                        intactCrosslinks_ = Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_CROSSLINK_PEPTIDES);
                    }
                }

                return intactCrosslinks_;
            }
        }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_proteinsummary object, represents the 
        /// protein summary of the search.  This object provides access to the hit summary,
        /// protein list, and protein families.
        /// </summary>
        public ms_proteinsummary ProteinSummary
        {
            get
            {
                return proteinSummary_;
            }

            private set
            {
                // Assigning a non-null protein summary also sets AnyPMF to true. In this class a
                // protein summary is only built for results without peptide summary matches.
                proteinSummary_ = value;
                if (proteinSummary_ != null)
                {
                    AnyPMF = true;
                }
                RaisePropertyChanged("ProteinSummary");
            }
        }
        /// <summary>
        /// Return the underlying Mascot/high-level ms_peptidesummary object, represents the 
        /// peptide summary of the search.  This object provides access to the hit summary,
        /// protein list and protein families.
        /// </summary>
        public ms_peptidesummary PeptideSummary
        {
            get
            {
                return peptideSummary_;
            }

            private set
            {
                peptideSummary_ = value;
                RaisePropertyChanged("PeptideSummary");
            }
        }

        public bool? AnyPeptideSummaryMatches
        {
            get
            {
                // True when either the matches section or the identity section has peptide
                // matches. It stays null until loaded, so an early read does not freeze a value.
                if (!anyPeptideSummaryMatches_.HasValue)
                {
                    if (Loaded)
                    {
                        anyPeptideSummaryMatches_ = Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_MATCHES) ||
                            Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_IDENTITY);
                    }
                }
                return anyPeptideSummaryMatches_;
            }
        }

        /// <summary>
        /// Wraps AnyPMF, so reading it can trigger the query scan in cacheAnyFields.
        /// </summary>
        public bool? AnyPMFMatches
        {
            get
            {
                return AnyPMF;
            }
        }

        public ms_mascotresults Summary
        {
            get
            {
                // Returns whichever summary was built, preferring the protein summary; null when
                // neither exists.
                if (ProteinSummary != null)
                {
                    return (ProteinSummary as ms_mascotresults);
                }
                return (PeptideSummary as ms_mascotresults);
            }
        }

        public QuantitationData QuantitationResults
        {
            get
            {
                return quantitationResults_;
            }

            set
            {
                // Only null or quantitation data that belongs to this search is accepted; any
                // other value is ignored without error. The previous data is unloaded before it is
                // replaced.
                if (value == null || value.Search == this)
                {
                    if (quantitationResults_ != null)
                    {
                        quantitationResults_.Unload(true);
                    }
                    if (value != null)
                    {
                        if (value.IsMS1Quantitation)
                        {
                            // New MS1 data without a project stream (ProjectStreamId below zero)
                            // is registered in the quant list of either the sub-project
                            // preferences or the project's DistillerData. It then receives the
                            // ms_distiller_data_quant entry created for this TaskId.
                            if (value.ProjectStreamId < 0)
                            {
                                if (IsSubSearch)
                                {
                                    this.ProjectManager.Multiproject.GetSubProjectPreferences(ProjectIndex).addQuant(TaskId);
                                    value.DistillerDataQuant = this.ProjectManager.Multiproject.GetSubProjectPreferences(ProjectIndex).getQuantForSearch(TaskId);
                                }
                                else
                                {
                                    this.ProjectManager.DistillerData.addQuant(TaskId);
                                    value.DistillerDataQuant = this.ProjectManager.DistillerData.getQuantForSearch(TaskId);
                                }
                            }
                        }
                    }

                    quantitationResults_ = value;
                    RaisePropertyChanged("QuantitationResults");
                }
            }
        }

        public ms_quant_method QuantitationMethod
        {
            get
            {
                // The method is built on first read and cached; it is kept only if it has a
                // protocol.
                if (quantMethod_ == null)
                {
                    ms_quant_method qm = new ms_quant_method();
                    // New searches read the method from their result files through
                    // extractQuantMethod, which also replaces quantConfigFile_.
                    if (IsNewSearch)
                    {
                        bool isOk = extractQuantMethod(out qm);
                        if (!isOk)
                        {
                            qm = null;
                        }
                    }
                    else if (DataSearch != null && !DataSearch.getQuantMethodXml().IsNullOrWhiteSpace())
                    {
                        // A stored search with quant method XML uses method 0 of the stored MS1
                        // settings. If loading those settings fails but a config object exists,
                        // its last error is logged instead.
                        if (this.TryGetStoredMS1QuantitationSettings(out quantConfigFile_))
                        {
                            qm = quantConfigFile_.getMethodByNumber(0);
                        }
                        else if (quantConfigFile_ != null)
                        {
                            MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                            ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, (int)ErrorCodes_e.ERR_MSPARSER_ERROR,
                            string.Format("{0} (ec={1}", quantConfigFile_.getLastErrorString(), quantConfigFile_.getLastError()));
                        }
                    }
                    else
                    {
                        // Stored searches without quant XML also read the method from their
                        // extracted result files.
                        bool isOk = extractQuantMethod(out qm);
                        if (!isOk)
                        {
                            qm = null;
                        }
                    }

                    // A method without a protocol is treated as no method, leaving quantMethod_
                    // null unless an updated method is stored.
                    if (qm != null && qm.getProtocol() != null)
                    {
                        quantMethod_ = qm;
                    }

                    ms_quant_method updatedQm = new ms_quant_method();
                    // A method stored as updated by the client overrides the base method entirely.
                    if (this.TryGetStoredUpdatedQuantitationMethod(out updatedQm))
                    {
                        quantMethod_ = updatedQm;
                    }
                    else
                    {
                        // Replicate methods in a multi-file project are reconciled with the
                        // project count. Any change is stored back, so later reads and saves see
                        // the same adjusted method.
                        if (quantMethod_ != null && quantMethod_.IsReplicate())
                        {
                            if (ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.TYPE_MULTIPLE)
                            {
                                bool isModified = false;
                                // The quick check compares the component count with the project
                                // count. When that differs, file indexes are summed across
                                // components. Example: 2 components with 2 file indexes each match
                                // a 4-project multi-file, so nothing changes; 5 projects would
                                // trigger SetAutomaticReplicateComponents.
                                if (quantMethod_.getNumberOfComponents() != ProjectManager.GetNumberOfProjects())
                                {
                                    int components = 0;
                                    foreach (ms_quant_component component in quantMethod_.GetComponents())
                                    {
                                        components += component.getNumberOfFileIndexes();
                                    }
                                    if (components != ProjectManager.GetNumberOfProjects())
                                    {
                                        quantMethod_.SetAutomaticReplicateComponents(ProjectManager);
                                        if (!isModified)
                                        {
                                            isModified = true;
                                        }
                                    }
                                }

                                // A replicate method with no report ratios gets the default set.
                                if (quantMethod_.getNumberOfReportRatios() == 0)
                                {
                                    quantMethod_.SetupDefaultRatios();
                                    if (!isModified)
                                    {
                                        isModified = true;
                                    }
                                }

                                // Only a modified method is written back as the stored updated
                                // method.
                                if (isModified)
                                {
                                    this.StoreUpdatedQuantitationMethod(quantMethod_);
                                }
                            }

                        }
                    }
                }
                return quantMethod_;
            }
            set
            {
                // Same-reference assignments are ignored.
                if (quantMethod_ != value)
                {
                    bool propertyChanged = true;
                    // When both old and new methods exist, PropertyChanged fires only if their XML
                    // differs. Swapping in an equal copy is therefore silent, while assigning null
                    // or a first method always notifies.
                    if (quantMethod_ != null && value != null)
                    {
                        propertyChanged = quantMethod_.ToXmlString() != value.ToXmlString();
                    }

                    quantMethod_ = value;
                    if (propertyChanged)
                    {
                        RaisePropertyChanged("QuantitationMethod");
                    }
                }
            }
        }

        public bool? HasMultipleDatabaseTypes
        {
            get
            {
                // Null unless the search is loaded and the result file records database types.
                if (Loaded && Mascotresfile.isDatabaseTypeAvailable())
                {
                    bool multiple = false;
                    if (SearchParams.getNumberOfDatabases() > 1)
                    {
                        HashSet<int> dbTypes = new HashSet<int>();

                        // Database indexes are 1-based. The loop stops as soon as two distinct
                        // types have been seen. Example: types PROT, PROT, DNA give true at the
                        // third database; a single database gives false without the loop.
                        for (int db = 1; db <= SearchParams.getNumberOfDatabases(); db++)
                        {
                            int type = (int)Mascotresfile.getDatabaseType(db);

                            if (!dbTypes.Contains(type))
                            {
                                dbTypes.Add(type);
                            }
                            //wont continue enumerating if already has 2 as multiple
                            if (dbTypes.Count > 1)
                            {
                                break;
                            }
                        }

                        multiple = dbTypes.Count > 1 ? true : false;
                    }
                    return multiple;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool? HasNADatabase
        {
            get
            {
                // Same null rule as HasMultipleDatabaseTypes; true as soon as any database is DNA,
                // false if none is.
                if (Loaded && Mascotresfile.isDatabaseTypeAvailable())
                {
                    for (int db = 1; db <= SearchParams.getNumberOfDatabases(); db++)
                    {
                        DATABASE_TYPE type = Mascotresfile.getDatabaseType(db);

                        if (type == DATABASE_TYPE.DBTYPE_DNA)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool? HasSLDatabase
        {
            get
            {
                // Same null rule; true as soon as any database is a spectral library.
                if (Loaded && Mascotresfile.isDatabaseTypeAvailable())
                {
                    for (int db = 1; db <= SearchParams.getNumberOfDatabases(); db++)
                    {
                        DATABASE_TYPE type = Mascotresfile.getDatabaseType(db);

                        if (type == DATABASE_TYPE.DBTYPE_SP_LIB)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool? HasAADatabase
        {
            get
            {
                // Same null rule; true as soon as any database is a protein database.
                if (Loaded && Mascotresfile.isDatabaseTypeAvailable())
                {
                    for (int db = 1; db <= SearchParams.getNumberOfDatabases(); db++)
                    {
                        DATABASE_TYPE type = Mascotresfile.getDatabaseType(db);

                        if (type == DATABASE_TYPE.DBTYPE_PROT)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        public List<string> DatabaseNames
        {
            get
            {
                // Built on first read from the 1-based database list. Reading SearchParams here
                // can open the result file, and the list is never rebuilt after a different load.
                if (databaseNames_ == null)
                {
                    databaseNames_ = new List<string>();
                    for (int db = 1; db <= SearchParams.getNumberOfDatabases(); db++)
                    {
                        databaseNames_.Add(SearchParams.getDB(db));
                    }
                }

                return databaseNames_;
            }
        }

        public Boolean IsLoading
        {
            get
            {
                // Backed by a LockableValue, so reads and writes of the flag go through that
                // wrapper.
                return loading_.Value;
            }

            private set
            {
                if (loading_.Value != value)
                {
                    loading_.Value = value;
                }
            }
        }

        /// <summary>
        /// Set during every load by determineIfPeaklistsNeedOffset and read by GetPeakListForQuery
        /// to correct peak list indexes.
        /// </summary>
        public bool IsPeakListIndexCorrectionRequired
        {
            get;
            private set;
        }

        public bool IsMultiplePrecursors
        {
            get;
            private set;
        }

        /// <summary>
        /// Convenience access to the MS1 part of the loaded quantitation; null when no quantitation
        /// data is attached.
        /// </summary>
        public ms_ms1quantitation Ms1Quantitation
        {
            get
            {
                if (QuantitationResults != null)
                {
                    return QuantitationResults.MS1QuantitationResults;
                }
                return null;
            }
        }

        public ms_ms2quantitation Ms2Quantitation
        {
            get
            {
                if (QuantitationResults != null)
                {
                    return QuantitationResults.MS2QuantitationResults;
                }
                return null;
            }
        }
        /// <summary>
        /// Return any variable modifications used in the analysis.
        /// </summary>
        public ms_modvector VariableModifications { get; private set; }
        /// <summary>
        /// Return any fixed modifications used in the analysis.
        /// </summary>
        public ms_modvector FixedModifications { get; private set; }

        public List<string> ExtractedResultFilePaths
        {
            get
            {
                // Never returns null: a missing list is created empty on read. The null checks on
                // this property elsewhere in the class therefore never take their null branch.
                if (extractedResultFilePaths_ == null)
                {
                    extractedResultFilePaths_ = new List<string>();
                }
                return extractedResultFilePaths_;
            }
            private set
            {
                extractedResultFilePaths_ = value;
            }
        }
        /// <summary>
        /// Class <code>MascotSearchDisplaySettings</code> encapsulates the current
        /// Mascot search display settings related to result file display in search toolbox.
        /// </summary>
        public MascotSearchDisplaySettings SearchDisplaySettings
        {
            get
            {
                // Built once on first read. A new search starts from the configured dat file plus
                // import options and, if a result file is open, its values. A stored search starts
                // from DataSearch, and anything else from the project defaults.
                if (displaySettings_ == null)
                {
                    if (IsNewSearch)
                    {
                        displaySettings_ = new MascotSearchDisplaySettings(this.ProjectManager.MascotConfigFiles.DatFile);
                        displaySettings_.UpdateSettings(ProjectManager.DistillerData.MascotSearchPrefs.ImportOptions);
                        if (Mascotresfile != null)
                        {
                            displaySettings_.UpdateSettings(Mascotresfile, true);
                            displaySettings_.UpdateChimericDupes(this);
                        }
                    }
                    else if (DataSearch != null)
                    {
                        // Stored searches take their saved display settings from the data search
                        // record.
                        displaySettings_ = new MascotSearchDisplaySettings(DataSearch);
                    }
                    else
                    {
                        displaySettings_ = new MascotSearchDisplaySettings(ProjectManager.DefaultSearchDisplaySettings);
                    }

                    // The open result file and then DataSearch refine whichever starting settings
                    // were chosen, and chimeric duplicate handling is updated last.
                    if (Mascotresfile != null)
                    {
                        displaySettings_.UpdateSettings(Mascotresfile, false);
                    }

                    if (DataSearch != null)
                    {
                        displaySettings_.UpdateSettings(DataSearch);
                    }
                    displaySettings_.UpdateChimericDupes(this);
                }
                return displaySettings_;
            }
            set
            {
                // Plain assignment without change notification. isDisplaySettingsSet reports true
                // once anything non-null is assigned.
                displaySettings_ = value;
            }
        }

        private bool isDisplaySettingsSet
        {
            get
            {
                // Tests the field, not the property, so it reports whether settings exist without
                // creating them. Load, willCreateCache and the cache-name code use it to choose
                // between display settings and values stored in DataSearch.
                return displaySettings_ != null;
            }
        }

        internal NewSearchDetails NewSearchDetails
        {
            get
            {
                return newSearchDetails_;
            }
            set
            {
                // Replacing the details empties the extracted path list so the next extraction
                // uses the new search's result files.
                newSearchDetails_ = value;
                // The list is emptied in place, so any holder of the same list object sees the
                // change.
                if (extractedResultFilePaths_ != null && extractedResultFilePaths_.Count > 0)
                {
                    extractedResultFilePaths_.Clear();
                }
            }
        }

        public Boolean IsNewSearch
        {
            get
            {
                return newSearchDetails_ != null;
            }
        }

        /// <summary>
        /// 1-based index of the sub-project that owns this search; 0 means the search belongs to
        /// the top-level project.
        /// </summary>
        internal int ProjectIndex { get; set; }

        public Boolean IsSubSearch
        {
            get
            {
                return ProjectIndex > 0;
            }
        }

        internal string PercolatorCacheFile
        {
            get { return percolatorCacheFile_; }
            private set { percolatorCacheFile_ = value; }
        }

        /// <summary>
        /// Filled by handlePercolator from the names msparser reports, and cleared when splitting
        /// the cache fails.
        /// </summary>
        internal string PercolatorTargetFile { get { return percolatorTargetFile_; } }

        internal string PercolatorDecoyFile { get { return percolatorDecoyFile_; } }

        /// <summary>
        /// Set during load when an MS2 quant method is found but the project has no MS2 quant
        /// stream for this search. The stored peptide summary cache is then not reused, and it is
        /// rewritten on the next save, which clears the flag.
        /// </summary>
        private bool IsDeleteRovPepSumCache { get; set; }

        /// <summary>
        /// Return the filename of the ms_peptidesummary cache file, needed for Export Score Graph.
        /// </summary>
        public String CacheFile
        {
            get
            {
                // Uses the live peptide summary's cache name when one exists; otherwise computes
                // the name current settings would give, which is empty when no result file is
                // open.
                if (PeptideSummary != null)
                {
                    return PeptideSummary.getCacheFileName();
                }
                return getPeptideSummaryCacheFilename();
            }
        }

        /// <summary>
        /// Set by the load paths from willCreateCache or forced true for new searches.
        /// SaveToProjectFile uses it to force saving the peptide cache.
        /// </summary>
        internal bool CachingRequired { get; set; }

        public string ProjectCachePath
        {
            get
            {
                // Sub-searches keep their cache files in their sub-project's folder; others use
                // the project manager's folder.
                if (IsSubSearch)
                {
                    return ProjectManager.GetProject(ProjectIndex).ProjectCachePath;
                }
                else
                {
                    return ProjectManager.ProjectCachePath;
                }
            }
        }

        public DistillerData2 ProjectConfigurationSettings
        {
            get
            {
                if (IsSubSearch)
                {
                    return ProjectManager.GetProject(ProjectIndex).ProjectSettings;
                }
                else
                {
                    return this.ProjectManager.DistillerData;
                }
            }
        }

        internal mdroapi.MDROProject MDROProject
        {
            get
            {
                // Picks the project container that holds this search's streams: the sub-project
                // for a sub-search, the multi-project container for an independent multi-file
                // project, else the first project.
                mdroapi.MDROProject proj = null;
                if (IsSubSearch)
                {
                    proj = ProjectManager.GetProject(ProjectIndex).MdroProject;
                }
                else if (ProjectManager.IsIndependentMultifile)
                {
                    proj = ProjectManager.Multiproject.MdroProject;
                }
                else
                {
                    proj = ProjectManager.Projects.First().MdroProject;
                }

                return proj;
            }
        }

        internal IMDROProjectStreamHelper MDROProjectStreamHelper
        {
            get
            {
                // Same idea as MDROProject, but the multi-project container is chosen by project
                // type and whether the search is merged.
                if (this.IsSubSearch)
                {
                    return this.ProjectManager.GetProject(this.ProjectIndex);
                }
                if (ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.TYPE_MULTIPLE &&
                    this.IsMergedSearch())
                {
                    return this.ProjectManager.Multiproject;
                }
                return this.ProjectManager.Projects.First();
            }
        }

        /// <summary>
        /// Separate error list for quantitation loading. A quant failure can be recorded here
        /// without invalidating the search, and Load inspects it to decide whether a failed quant
        /// load can be ignored.
        /// </summary>
        public ErrorHandler LoadQuantitationErrorHandler { get; private set; } = ErrorHandlerHelper.CreateErrorHandler();

        /// <summary>
        /// Constructor for a loaded search.
        /// </summary>
        /// <param name="projectManager">the project to which this search should belong.</param>
        /// <param name="dataSearch">the result of reading the data file for this search.</param>
        public Search(IProjectManager projectManager, ms_distiller_data_search dataSearch,
            PurifierSearchStatus searchStatus, Boolean load = true)
        {
            // Builds a search from a stored search status. The error handler is created first
            // because the error replay below and Load both write to it.
            ProjectManager = projectManager;
            errorHandler_ = new ErrorHandlerImpl();
            errorHandler_.setCombineRepeats(projectManager.isCombineRepeats());
            errorHandler_.setLoggingMonitor(projectManager.getLoggingMonitor());
            DataSearch = dataSearch;
            SearchId = searchStatus.getId();
            TaskId = searchStatus.getTaskId();
            Title = searchStatus.getTitle();
            Loaded = false;
            // A nonzero stored error code is replayed with its stored message so the earlier
            // failure shows in this search's error list.
            if (searchStatus.getError() != 0)
            {
                // Every enum value after ERR_NO_ERROR is compared with the stored number; each
                // equal value adds one error.
                foreach (ErrorCodes_e errorCode in EnumExtensions.GetEnumerator<ErrorCodes_e>(ErrorCodes_e.ERR_NO_ERROR))
                {
                    if ((int)errorCode == searchStatus.getError())
                    {
                        addError(errorCode, searchStatus.getStatusMessage());
                    }
                }
            }

            Boolean cancelled = false;
            // Loading here runs the full Load path, including extraction and progress reporting.
            if (load)
            {
                Load(out cancelled);
            }
            else
            {
                //need to store the quantfiels for the proper preferences
                if (projectManager.IsIndependentMultifile)
                {
                    // Without loading, the constructor still works out which sub-project lists
                    // this status, counting projects from 1, so ProjectIndex is right for later
                    // calls. Example: a match in the second project gives ProjectIndex 2; no match
                    // leaves 0.
                    bool isMatchFound = false;
                    int index = 0;
                    foreach (Project proj in projectManager.Projects)
                    {
                        index++;
                        foreach (PurifierSearchStatus s in proj.PurifierSearchStatusList)
                        {
                            if (s.Equals(searchStatus))
                            {
                                isMatchFound = true;
                                // Stored quantitation is attached only when its result stream
                                // exists; the stream number is QUANTRESULT_OFFSET plus the quant
                                // entry's stream number.
                                if (proj.ProjectSettings.getQuantForSearch(TaskId) != null && proj.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + proj.ProjectSettings.getQuantForSearch(TaskId).getStreamNumber())))
                                {
                                    QuantitationResults = new QuantitationData(this, proj.ProjectSettings.getQuantForSearch(TaskId));
                                }
                                break;
                            }
                        }
                        if (isMatchFound)
                        {
                            break;
                        }
                    }
                    if (isMatchFound)
                    {
                        ProjectIndex = index;
                    }
                }
                else
                {
                    // Single-project layout: the quant entry comes from DistillerData, and its
                    // stream is looked up in project 1.
                    if (projectManager.DistillerData.getQuantForSearch(TaskId) != null && ProjectManager.GetProject(1).DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET + ProjectManager.GetProject(1).ProjectSettings.getQuantForSearch(TaskId).getStreamNumber())))
                    {
                        this.QuantitationResults = new QuantitationData(this, projectManager.DistillerData.getQuantForSearch(TaskId));
                    }
                }
            }
        }

        /// <summary>
        /// Constructor for a loaded search.
        /// </summary>
        /// <param name="projectManager">the project to which this search should belong.</param>
        /// <param name="dataSearch">the result of reading the data file for this search.</param>
        public Search(IProjectManager projectManager, ms_distiller_data_search dataSearch,
            ms_distiller_master_search masterSearch, Boolean load = true)
        {
            // Builds a merged search from a master search. The error handler is set up before
            // anything can add errors.
            ProjectManager = projectManager;
            errorHandler_ = new ErrorHandlerImpl();
            errorHandler_.setCombineRepeats(projectManager.isCombineRepeats());
            errorHandler_.setLoggingMonitor(projectManager.getLoggingMonitor());
            DataSearch = dataSearch;
            // Assigning MasterSearch first also sets SearchId; the explicit assignment below
            // repeats it from the same master.
            MasterSearch = masterSearch;
            TaskId = dataSearch.getTaskId();
            SearchId = masterSearch.getId();
            // A nonzero master id gives the formatted master-search title; an id of 0 leaves the
            // title unset.
            if (SearchId != 0)
            {
                Title = string.Format(PurifierRes.IDS_MASTER_SEARCH, SearchId);
            }
            Loaded = false;
            Boolean cancelled = false;
            if (load)
            {
                Load(out cancelled);
            }
            else
            {
                //not loading still need to create the qunatData for later loading
                if (projectManager.DistillerData.getQuantForSearch(TaskId) != null &&
                    projectManager.Multiproject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.QUANTRESULT_OFFSET +
                    projectManager.DistillerData.getQuantForSearch(TaskId).getStreamNumber())))
                {
                    // Without loading, quant data for a merged search is still attached for later
                    // use. The entry comes from DistillerData and its stream is looked up in the
                    // multi-project container.
                    this.QuantitationResults = new QuantitationData(this, projectManager.DistillerData.getQuantForSearch(TaskId));
                }
            }
        }

        /// <summary>
        /// Constructor for a new search.
        /// </summary>
        /// <param name="projectManager">the project to which this search should belong.</param>
        /// <param name="searchDetails">The details of the newly started search.</param>
        internal Search(IProjectManager projectManager, NewSearchDetails searchDetails, Boolean load = true)
        {
            // Builds a search for a run started in this session. The percolator cache path is
            // taken from the details straight away.
            ProjectManager = projectManager;
            errorHandler_ = new ErrorHandlerImpl();
            errorHandler_.setCombineRepeats(projectManager.isCombineRepeats());
            errorHandler_.setLoggingMonitor(projectManager.getLoggingMonitor());
            newSearchDetails_ = searchDetails;
            PercolatorCacheFile = newSearchDetails_.PercolatorCacheFile;
            TaskId = searchDetails.TaskId;
            // For an independent multi-file run with several task ids the search id is not known
            // yet. The constructor subscribes to the details and takes SearchId when it is
            // published.
            if (ProjectManager.IsIndependentMultifile && searchDetails.GetTaskIds().Count > 1)
            {
                newSearchDetails_.PropertyChanged += newSearchDetails__PropertyChanged;
            }
            else
            {
                SearchId = searchDetails.SearchId;
            }
            if (load)
            {
                Boolean cancelled;
                Load(out cancelled);
            }
        }

        /// <summary>
        /// Assigns the field directly, so unlike the NewSearchDetails setter it leaves
        /// ExtractedResultFilePaths as they are.
        /// </summary>
        internal void SetNewSearchDetails(NewSearchDetails searchDetails)
        {
            newSearchDetails_ = searchDetails;
            PercolatorCacheFile = newSearchDetails_.PercolatorCacheFile;
            // Same deferred-id rule as the new-search constructor.
            if (ProjectManager.IsIndependentMultifile && searchDetails.GetTaskIds().Count > 1)
            {
                newSearchDetails_.PropertyChanged += newSearchDetails__PropertyChanged;
            }
            else
            {
                SearchId = searchDetails.SearchId;
            }
        }

        private void newSearchDetails__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SearchId is copied once and the handler unsubscribes, so later SearchId changes on
            // the details are not followed.
            if (sender is NewSearchDetails && e.PropertyName.Equals("SearchId"))
            {
                this.SearchId = (sender as NewSearchDetails).SearchId;
                (sender as NewSearchDetails).PropertyChanged -= newSearchDetails__PropertyChanged;
            }
        }

        /// <summary>
        /// Disposes of the object, freeing any database resources etc.
        /// <remarks>
        /// <para>Clients <b>MUST</b> call this method when finished with the object or unmanaged resource leaks may occur.</para> 
        /// <para>This method is implemented because the Search object contains and uses types built in unmanaged code. The unmanaged resources
        /// need to be destroyed explicitly by the using client.</para>
        /// </remarks>
        /// </summary>
        public void Dispose()
        {
            // The Disposed flag makes repeated calls do nothing.
            if (!Disposed)
            {
                Dispose(true /*disposing*/);
                Disposed = true;
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Releases the peak-list helper registration, managers, config objects, summaries,
            // quantitation, method and config file, then the result file and its progress object.
            // The result file goes after the summaries built on it.
            if (disposing)
            {
                // Free any unmanaged objects here. 
                MS2PeakListHelper.SearchDisposed(this);

                if (PeptidesManager != null)
                {
                    PeptidesManager.Dispose();
                    PeptidesManager = null;
                }

                if (ProteinsManager != null)
                {
                    ProteinsManager.Dispose();
                    ProteinsManager = null;
                }

                if (UmodConfigFile != null)
                {
                    UmodConfigFile.Dispose();
                    UmodConfigFile = null;
                }

                if (Masses != null)
                {
                    Masses.Dispose();
                    Masses = null;
                }

                if (EnzymeFile != null)
                {
                    EnzymeFile.Dispose();
                    EnzymeFile = null;
                }
                if (TaxonomyFile != null)
                {
                    TaxonomyFile.Dispose();
                    TaxonomyFile = null;
                }

                if (ProteinSummary != null)
                {
                    ProteinSummary.Dispose();
                    ProteinSummary = null;
                }
                if (PeptideSummary != null)
                {
                    PeptideSummary.Dispose();
                    PeptideSummary = null;
                }

                // The field is cleared directly, which skips the setter's Unload call and its
                // quant registration.
                if (QuantitationResults != null)
                {
                    QuantitationResults.Dispose();
                    quantitationResults_ = null;
                }

                if (quantMethod_ != null)
                {
                    quantMethod_.Dispose();
                    quantMethod_ = null;
                }

                if (quantConfigFile_ != null)
                {
                    quantConfigFile_.Dispose();
                    quantConfigFile_ = null;
                }

                // The result file is released after everything that was created from it.
                if (Mascotresfile != null)
                {
                    Mascotresfile.Dispose();
                    Mascotresfile = null;
                }

                if (resfileProgress_ != null)
                {
                    resfileProgress_.Dispose();
                    resfileProgress_ = null;
                }

                // Temporary files are deleted unless the KeepTempFile value under Settings is 1.
                // Failed deletions are ignored, so files in use stay on disk.
                if (RegistryHelper.ReadInt("Settings", "KeepTempFile", 0, RegistryHelper.RegistryKey_e.Distiller) != 1)
                {
                    if (ExtractedResultFilePaths != null && ExtractedResultFilePaths.Count > 0)
                    {
                        foreach (string path in ExtractedResultFilePaths)
                        {
                            if (File.Exists(path))
                            {
                                try
                                {
                                    File.Delete(path);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // while not intended for extraction we still need to remove the percolator cache file if exists
                    if (!PercolatorCacheFile.IsNullOrWhiteSpace() && File.Exists(PercolatorCacheFile))
                    {
                        // The percolator cache file is removed under the same registry rule, even
                        // though it is not listed among the extracted paths.
                        try
                        {
                            File.Delete(PercolatorCacheFile);
                        }
                        catch
                        {
                        }
                    }
                }

                // Drops settings, the project manager, dynamic fields and every PropertyChanged
                // subscriber, so the object no longer references the project.
                displaySettings_ = null;
                ProjectManager = null;
                ClearDynamicFields();
                ClearDynamicPropertyChanged();
                PropertyChanged = null;
            }
        }

        public string GetServerDatFile(int index = 1)
        {
            // index is 1-based and must not exceed GetNumberOfSearches, otherwise
            // IndexOutOfRangeException is thrown.
            if (index < 1 || index > this.GetNumberOfSearches())
            {
                throw new System.IndexOutOfRangeException();
            }

            // A merged search returns the result file of sub-search index; any other search
            // returns the single results file of its TaskId status.
            if (this.IsMergedSearch())
            {
                return this.GetMasterSearch().getSubsearch(index).getResultsFile();
            }
            else
            {
                return ProjectManager.GetSearchStatus(TaskId).getResultsFile();
            }

        }
        /// <summary>
        /// This method is just used to wrap the method that has an out variable. This method
        /// is needed because lambda function can't take out parameters.
        /// </summary>
        /// <param name="loadQuantitationData"></param>
        public void Load(Boolean loadQuantitationData = true)
        {
            Boolean cancelled;
            Load(out cancelled, loadQuantitationData);
        }

        /// <summary>
        /// Attempts to pump all the underlying Mascot search data into the CDB in-memory structures. If this 
        /// succeeds the search is flagged as loaded.
        /// </summary>
        public void Load(out Boolean cancelled, Boolean loadQuantitationData = true)
        {
            // The out flag starts false and is only set by the opening and summary steps.
            cancelled = false;
            // Quant loading is skipped when the existing quant data is marked for deletion.
            if (loadQuantitationData && QuantitationResults != null && QuantitationResults.IsDelete)
            {
                loadQuantitationData = false;
            }
            else if (ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.TYPE_SINGLE
                && QuantitationMethod.IsReplicate() == true)
            {
                // A single-file project cannot load a replicate method. Quant loading is skipped
                // with an error, although the search itself still loads. Reading
                // QuantitationMethod here can extract the result files to build the method.
                loadQuantitationData = false;
                addError(ErrorCodes_e.ERR_LOAD_REPLICATE_SUBPROJECT, ErrorCodes_e.ERR_LOAD_REPLICATE_SUBPROJECT.GetErrorString());
            }

            // CanLoad is checked before IsLoading is set, so an unloadable search returns without
            // changing any state.
            if (!CanLoad)
            {
                return;
            }

            // A second Load while one is running throws ERR_SEARCH_ALREADY_LOADING rather than
            // waiting for it.
            if (IsLoading)
            {
                throw new PurifierApiInternalException(ErrorCodes_e.ERR_SEARCH_ALREADY_LOADING.GetErrorString(), ErrorCodes_e.ERR_SEARCH_ALREADY_LOADING);
            }

            // An already loaded search is left as it is; Unload must run first to force a reload.
            if (Loaded)
            {
                return;
            }

            // From here IsLoading is true; the finally block at the end of the try resets it.
            IsLoading = true;
            // Errors from an earlier failed load are cleared and the old result file dropped, so
            // the extracted files and cache are read afresh.
            if(!IsValid)
            {
                clearAllErrors();
                // The usual pattern is to unload after load so extracted Mascotresfile cache gets deleted 
                // and need to be extracted again. This will ensure everything is up to date.
                if(Mascotresfile != null) 
                {
                    Mascotresfile.Dispose();
                    Mascotresfile = null;
                }
            }

            // unload previous loaded other search
            if (ProjectManager.LoadedSearch != null && ProjectManager.LoadedSearch != this)
            {
                // A project manager keeps one search loaded at a time, so another loaded search is
                // unloaded first.
                ProjectManager.LoadedSearch.Unload();
            }

            // Records the first project whose peak lists were already loaded. If none was, peak
            // lists loaded as a side effect of this load are unloaded again in the finally block.
            int wasPeakListsLoadedForProjectIndex = -1;
            for (int index = 0; index < ProjectManager.Projects.Count; index++)
            {
                if (ProjectManager.Projects[index].PeakLists.Loaded)
                {
                    wasPeakListsLoadedForProjectIndex = index;
                    break;
                }
            }

            try
            {
                // Loaded is cleared up front so any early return below leaves the search unloaded.
                this.Loaded = false;
                // Errors left after clearing, such as from earlier steps, stop the load before any
                // file work.
                Boolean now = isValid();
                if (!now)
                {
                    return;
                }


                // Old summaries are disposed before the result file they were built on.
                if (this.PeptideSummary != null)
                {
                    this.PeptideSummary.Dispose();
                    this.PeptideSummary = null;
                }
                if (this.ProteinSummary != null)
                {
                    this.ProteinSummary.Dispose();
                    this.ProteinSummary = null;
                }

                if (Mascotresfile != null)
                {
                    Mascotresfile.Dispose();
                    Mascotresfile = null;
                }
                // New searches take their own path, loadFromNewSearchDetails. A merged result has
                // its title cleared so the Title getter recomputes it.
                if (IsNewSearch)
                {
                    loadFromNewSearchDetails(loadQuantitationData);
                    if (this.IsMergedSearch())
                    {
                        Title = null;
                    }

                    // The finally block still runs after this return. When Loaded is true it
                    // recreates the managers and loads quantitation again, as for stored searches.
                    return;
                }

                List<string> resultFilePaths = null;

                if (ExtractedResultFilePaths != null)
                {
                    resultFilePaths = ExtractedResultFilePaths;
                }
                else
                {
                    resultFilePaths = new List<string>();
                    ExtractedResultFilePaths = resultFilePaths;
                }
                // CachingRequired starts false and is recomputed once the result file is open and
                // display settings are known.
                CachingRequired = false;
                // Extracts the .dat files from project streams into the cache folder; failure
                // leaves the search unloaded with the extraction errors recorded.
                now = ExtractResultFiles();
                if (!now)
                {
                    return;
                }

                // Opens the files with cache and progress. A cancelled open counts as failure even
                // if the result file was created.
                now = loadResFiles(out cancelled, true, true);

                if (cancelled && now)
                {
                    now = false;
                }

                if (!now)
                {
                    return;
                }

                // A stored search with no display settings yet gets them from DataSearch and the
                // project's dat file, refined by the open result file.
                if (!isDisplaySettingsSet)
                {
                    this.SearchDisplaySettings = new MascotSearchDisplaySettings(DataSearch,
                        ProjectManager.DistillerData != null ? ProjectManager.DistillerData.getDatfile() : ProjectManager.MascotConfigFiles.DatFile);
                    SearchDisplaySettings.UpdateSettings(Mascotresfile, false);
                    SearchDisplaySettings.UpdateChimericDupes(this);
                }

                // Must run while Mascotresfile is open because it reads the MDRO version and, for
                // older results, every query.
                IsPeakListIndexCorrectionRequired = determineIfPeaklistsNeedOffset();

                // Filled directly because the AnyPeptideSummaryMatches getter refuses to compute
                // while Loaded is still false.
                if (!anyPeptideSummaryMatches_.HasValue)
                {
                    anyPeptideSummaryMatches_ = Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_MATCHES) ||
                        Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_IDENTITY);
                }

                // Only peptide summary results can carry an MS2 quantitation method that needs
                // peak lists.
                if (now && AnyPeptideSummaryMatches == true)
                {
                    using (ms_quant_method qm = new ms_quant_method())
                    {
                        // The method read here is temporary and disposed by the using block;
                        // QuantitationMethod is built separately.
                        Boolean ok = Mascotresfile.getQuantitationMethod(qm);

                        if (ok && qm != null && qm.getProtocol() != null)
                        {
                            if (qm.IsMS2QuantMethod())
                            {
                                // The stored peptide summary cache is reused only when the MS2
                                // quant stream (MS2_QUANT_CDB_OFFSET plus SearchId) also exists.
                                // Otherwise IsDeleteRovPepSumCache marks the stored cache as
                                // stale.
                                if (MDROProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.MS2_QUANT_CDB_OFFSET + SearchId)))
                                {
                                    MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "PepSum cache file contains MS2 quantitation information.",
                                        ms_loggingmonitor.Source_e.CONTEXT_API, ms_loggingmonitor.Level_e.DETAIL);
                                }
                                else
                                {
                                    IsDeleteRovPepSumCache = true;
                                }

                                // Processes the result files with MS2PeakListHelper and reopens
                                // them; its result replaces now.
                                now = extractMS2QuantPeakLists();
                            }
                        }
                    }
                }

                Version loadedVersion;

                // Search configuration is read only when the Mascot version parses and is 2.2 or
                // newer. Example: "2.1" skips it and leaves UmodConfigFile, Masses and the
                // modification lists unset.
                if (now && Version.TryParse(Mascotresfile.getMascotVer(), out loadedVersion) &&
                    loadedVersion.IsNewerThanOrTheSame(2, 2) == true)
                {
                    now = loadSearchConfigSettings();
                }

                if (now && isValid() && Mascotresfile != null)
                {

                    // Peptide summary branch: settings are marked as not a protein summary, caches
                    // are prepared, and the summary is built.
                    if (AnyPeptideSummaryMatches == true)
                    {

                        // Protein family reports don't have separate display settings - i.e. we
                        // don't need to generate different display reports so make sure the
                        // displaySettings object is correctly initialised so we get 
                        // protein only reports.
                        this.SearchDisplaySettings.IsProteinSummary = false;

                        // The percolator cache stream is extracted before the peptide summary is
                        // created, so handlePercolator can find the file.
                        extractPercolatorCacheFile();

                        // look to see if we have a peptide summary cache the mascot server may have created and we can then use
                        // We are doing this because we can't do this on Switch (don't have sufficient access rights) and the mascot
                        // server can be very slow serving up the ~200MB file so caching it speeds up subsequest operations.
                        String pepSumCachePath = getPeptideSummaryCacheFilename();

                        // pepSumCachePath is the name built from current display settings;
                        // pepSumRovCachePath is the name recorded with the stored search.
                        String pepSumRovCachePath = DataSearch.getCacheFileName();

                        Boolean isPepSumMatch = false;

                        // With no recorded name, the stored cache is reused only if the current
                        // settings give the same name as the settings stored in DataSearch, and
                        // the MS2 check above did not mark it stale.
                        if (pepSumRovCachePath.IsNullOrWhiteSpace())
                        {
                            isPepSumMatch = pepSumCachePath.Equals(getPeptideSummaryCacheFilename(false)) && !IsDeleteRovPepSumCache;
                        }
                        else
                        {
                            // With a recorded name, both names must end in .cdb, and everything
                            // from their second-to-last dot onward is compared.
                            pepSumRovCachePath = pepSumRovCachePath.RoverURLUnescape();
                            // search cache is still a guid where result file path is different
                            string fileName = Path.GetFileName(pepSumCachePath);

                            if (pepSumRovCachePath.EndsWith(".cdb") && fileName.EndsWith(".cdb"))
                            {
                                // Scanning starts at Length - 5 to skip the dot of ".cdb".
                                // Example: "run.ab12.cdb" (length 12) starts at index 7 and stops
                                // at the dot at index 3, giving ".ab12.cdb".
                                int pepSumTrimCache = pepSumRovCachePath.Length - 5;
                                int localPeptRewriteCache = fileName.Length - 5;

                                for (; pepSumTrimCache >= 0; pepSumTrimCache--)
                                {
                                    if (pepSumRovCachePath[pepSumTrimCache] == '.')
                                    {
                                        break;
                                    }
                                }

                                for (; localPeptRewriteCache >= 0; localPeptRewriteCache--)
                                {
                                    if (fileName[localPeptRewriteCache] == '.')
                                    {
                                        break;
                                    }
                                }

                                // A name with no earlier dot is compared whole.
                                if (localPeptRewriteCache < 0)
                                {
                                    localPeptRewriteCache = 0;
                                }

                                if (pepSumTrimCache < 0)
                                {
                                    pepSumTrimCache = 0;
                                }

                                // Example: a recorded "x/run1.ab12.cdb" and a local
                                // "other.ab12.cdb" both reduce to ".ab12.cdb" and match.
                                isPepSumMatch = pepSumRovCachePath.Substring(pepSumTrimCache) == fileName.Substring(localPeptRewriteCache);
                            }
                        }

                        // On a match the stored cache is copied out so msparser can reuse it
                        // instead of building a new one.
                        if (isPepSumMatch)
                        {
                            // The cache stream is read from the multi-project container when there
                            // is one, else from the first project.
                            mdroapi.MDROProject proj = null;
                            if (this.ProjectManager.Multiproject != null)
                            {
                                proj = ProjectManager.Multiproject.MdroProject;
                            }
                            else
                            {
                                proj = ProjectManager.Projects.First().MdroProject;
                            }

                            if (proj != null) // this should already be the case but check for safety sake.
                            {
                                try
                                {
                                    MsParserExtensionMethods.logMessage(PurifierApiEnvironment.LoggingMonitor, ms_loggingmonitor.Level_e.DETAIL,
                                        ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.LOG_EXTRACTING_FILE,
                                        ErrorCodes_e.LOG_EXTRACTING_FILE.GetErrorString("peptide summary cache file", pepSumCachePath));

                                    // Rover stream 51904 plus SearchId is written to the cache
                                    // path, overwriting any file there.
                                    mdroapi.IMDROProjectIOStream iopstm = proj.OpenStream(1,
                                                        mdroapi.mdroProjectStm_e.mdroProjectStmRover, 51904 + SearchId);

                                    iopstm.SaveToFile(pepSumCachePath, true);
                                    iopstm.Close();
                                }
                                catch (System.Runtime.InteropServices.COMException)
                                {
                                    // A missing stream is logged at detail level only, and the
                                    // load carries on and builds the cache itself.
                                    MsParserExtensionMethods.LogMessage(PurifierApiEnvironment.LoggingMonitor, "Stream " + (51904 + SearchId) + " is missing",
                                        ms_loggingmonitor.Source_e.CONTEXT_API, ms_loggingmonitor.Level_e.DETAIL);
                                }
                            }
                        }

                        // A stale cache file is deleted so the peptide summary is rebuilt from
                        // scratch.
                        if (IsDeleteRovPepSumCache && File.Exists(pepSumCachePath))
                        {
                            File.Delete(pepSumCachePath);
                        }

                        // Asks msparser whether building the summary will create a cache.
                        // doPeptideSummaryLoad uses the answer to decide whether to reopen the
                        // result file before and after the build.
                        this.CachingRequired = this.willCreateCache();

                        // With an application refresh handler the summary is built on a pool task
                        // while this thread waits in WaitForCompleted. The result is used only if
                        // the task completed.
                        if (PurifierApiEnvironment.ApplicationRefreshHandler != null)
                        {
                            // The cancel flag comes back through this captured local because the
                            // lambda cannot assign the out parameter.
                            Boolean wasCancelled = false;
                            Task<Boolean> peptideSummaryLoadTask = Task<Boolean>.Factory.StartNew(() =>
                            {
                                return doPeptideSummaryLoad(CachingRequired, out wasCancelled);
                            });

                            peptideSummaryLoadTask.WaitForCompleted();

                            cancelled = wasCancelled;
                            now = peptideSummaryLoadTask.IsCompleted ? peptideSummaryLoadTask.Result : false;
                        }
                        else
                        {
                            now = doPeptideSummaryLoad(CachingRequired, out cancelled);
                        }
                        // A cancelled build counts as failure even if it returned true.
                        if (cancelled && now)
                        {
                            now = false;
                        }
                    }
                    else
                    {
                        // Results without peptide summary matches get a protein summary built from
                        // the display settings parameters. An invalid result file after that adds
                        // a fatal msparser error.
                        this.SearchDisplaySettings.IsProteinSummary = true;
                        ms_mascotresults_params prms = SearchDisplaySettings.Parameters;
                        ProteinSummary = new ms_proteinsummary(Mascotresfile, prms);
                        if (!Mascotresfile.isValid())
                        {
                            now = false;
                            addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                        }
                    }
                }

                if (now)
                {
                    // When the settings ask for it, the unassigned list is built in the configured
                    // sort order under an indeterminate progress item.
                    if (SearchDisplaySettings.IsLoadUnassigned && PeptideSummary != null)
                    {
                        using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, "CreateUnassigned", false))
                        {
                            progress.UpdateProgressIndeterminate("", ProgressStatus.RunningNoCancel);
                            PeptideSummary.createUnassignedList(SearchDisplaySettings.SortUnassigned);
                        }
                    }
                }

                // Loaded also requires an empty error list, so warnings added on the way block
                // loading.
                Loaded = now && isValid();
            }
            catch (Exception ex)
            {
                // Any exception is wrapped to obtain an error code, recorded, logged once as a
                // message and once with its stack, and the search is marked unloaded.
                var pait = new PurifierApiInternalException(ex);
                addError(pait.ErrorCode, pait.Message);
                MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                                            ms_loggingmonitor.Source_e.CONTEXT_API, (int)pait.ErrorCode,
                                            pait.Message);

                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.CONTEXT_API, PurifierApiEnvironment.IsLogExceptionStackTrace);

                Loaded = false;
            }
            finally
            {
                // A cancelled load disposes the partly built summaries and result file, so the
                // next Load starts clean.
                if (cancelled)
                {
                    if (this.PeptideSummary != null)
                    {
                        this.PeptideSummary.Dispose();
                        this.PeptideSummary = null;
                    }
                    if (this.ProteinSummary != null)
                    {
                        this.ProteinSummary.Dispose();
                        this.ProteinSummary = null;
                    }

                    if (Mascotresfile != null)
                    {
                        Mascotresfile.Dispose();
                        Mascotresfile = null;
                    }
                }
                // Managers exist only for a loaded search; the setters dispose any previous ones.
                if (Loaded)
                {
                    PeptidesManager = new SearchPeptideManager(this);
                    ProteinsManager = new SearchProteinsManager(this);
                }

                if (Loaded && loadQuantitationData)
                {
                    bool ok = true;
                    // MS1 quantitation loads on a task tied to the default progress pump's
                    // cancellation token, and this thread waits for it; other methods load inline.
                    if (QuantitationMethod.IsMS1QuantMethod())
                    {
                        Task.Factory.StartNew(() =>
                        {
                            ok = this.loadQuantitationData();
                        }, PurifierProgressPump.GetDefaultProgressPump().CancellationToken).WaitForCompleted();
                    }
                    else
                    {
                        ok = this.loadQuantitationData();
                    }

                    // A failed quant load is ignored when the error is a corrupt quant result
                    // file, or when the search is valid and only the quant error list holds
                    // errors. The search's error list is then cleared and the search stays loaded.
                    if (!ok)
                    {
                        if (getErrorNumber() == (int)ErrorCodes_e.ERR_CORRUPT_QUANT_RESULT_FILE ||
                            (isValid() && !LoadQuantitationErrorHandler.isValid()))
                        {
                            ok = true;
                            clearAllErrors();
                        }
                    }
                    Loaded = ok && isValid();
                }

                // Cleared here so a later Load is accepted whether this one succeeded or not.
                IsLoading = false;

                // No project had peak lists loaded before this call, so any loaded now are
                // released again without saving.
                if (wasPeakListsLoadedForProjectIndex == -1)
                {
                    foreach (Project proj in ProjectManager.Projects.Where(p => p.PeakLists.Loaded))
                    {
                        proj.PeakLists.Unload(false);
                    }
                }

                // Registers this as the loaded search, which the next Load of another search will
                // unload.
                if (Loaded && IsValid)
                {
                    ProjectManager.LoadedSearch = this;
                }

                // A result file that became invalid without raising a search error adds a fatal
                // msparser error after the fact, leaving Loaded as it was.
                if (Mascotresfile != null && IsValid && !Mascotresfile.isValid())
                {
                    addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GetErrorString(Mascotresfile.getLastErrorString(), Mascotresfile.getLastError()));
                }
            }
        }

        public bool CanMergeSearches(Search other)
        {
            // Searches can be merged only if both are valid and their parameters agree. The first
            // difference found, in the fixed order below, becomes the reason. Reading SearchParams
            // may open either result file.
            bool ok = IsValid && other.IsValid;
            if (ok)
            {
                string errorString = null;

                if (other.SearchParams.getITOL() != SearchParams.getITOL())
                {
                    errorString = "ITOL";
                }
                else if (other.SearchParams.getITOLU() != SearchParams.getITOLU())
                {
                    errorString = "ITOLU";
                }
                else if (other.SearchParams.getCLE() != SearchParams.getCLE())
                {
                    errorString = "Enzyme";
                }
                else if (other.SearchParams.getPFA() != SearchParams.getPFA())
                {
                    errorString = "number of missed cleavages";
                }
                else if (other.SearchParams.getMASS() != SearchParams.getMASS())
                {
                    errorString = "Mass type";
                }
                else if (other.SearchParams.getMODS() != SearchParams.getMODS())
                {
                    errorString = "Static modifications";
                }
                else if (other.SearchParams.getDECOY() != SearchParams.getDECOY())
                {
                    errorString = "DECOY";
                }
                else if (other.SearchParams.getLIBRARY_SEARCH() != SearchParams.getLIBRARY_SEARCH())
                {
                    errorString = "LIBRARY_SEARCH";
                }
                else if (other.SearchParams.getTAXONOMY() != SearchParams.getTAXONOMY())
                {
                    errorString = "TAXONOMY";
                }
                else if (other.SearchParams.getPEP_ISOTOPE_ERROR() != SearchParams.getPEP_ISOTOPE_ERROR())
                {
                    errorString = "peptide isotope error";
                }
                else if (other.Mascotresfile.isErrorTolerant() != Mascotresfile.isErrorTolerant())
                {
                    // Both result files must be open here because they are read directly rather
                    // than through SearchParams.
                    errorString = "error tolerant search";
                }
                else if (other.SearchParams.getNumberOfDatabases() != SearchParams.getNumberOfDatabases())
                {
                    errorString = "different number of databases";
                }
                else
                {
                    //compare database names
                    for (int db = 1; errorString.IsNullOrWhiteSpace() && db <= SearchParams.getNumberOfDatabases();
                        db++)
                    {
                        // Database names are compared by 1-based index, and the loop stops at the
                        // first difference. The message names both databases.
                        if (other.SearchParams.getDB(db) != SearchParams.getDB(db))
                        {
                            errorString = "different database (";
                            errorString += other.SearchParams.getDB(db);
                            errorString += "),(";
                            errorString += SearchParams.getDB(db);
                            errorString += ")";
                        }
                    }
                    if (errorString.IsNullOrWhiteSpace())
                    {
                        // Variable modification names are compared for indexes 1 to 31. A mismatch
                        // at any of them gives the same reason.
                        for (int i = 1; i < 32; i++)
                        {
                            if (other.SearchParams.getVarModsName(i) != SearchParams.getVarModsName(i))
                            {
                                errorString = "Variable modifications";
                            }
                        }

                        ms_masses masses = new ms_masses();
                        ms_masses masses2 = new ms_masses();

                        // Residue and terminus masses are compared, using the other search's mass
                        // type, only when both result files supply masses.
                        if (other.Mascotresfile.getMasses(masses2) &&
                            Mascotresfile.getMasses(masses) &&
                            !masses.isSame(masses2, other.SearchParams.getMassType()))
                        {
                            errorString = "residue or terminus masses";
                        }
                    }
                }
                // Quantitation must be present in both searches or in neither. When both have a
                // method, isMethodCompatible must report no error, and its localized text becomes
                // the reason.
                if (errorString.IsNullOrWhiteSpace())
                {
                    bool thisIsQuant = QuantitationMethod != null;
                    bool otherIsQuant = other.QuantitationMethod != null;

                    //verify the quntitation methods of the searches
                    if (thisIsQuant != otherIsQuant)
                    {
                        errorString = "quantitation method just used for one search";
                    }
                    else
                    {
                        string localizedString;
                        ms_quant_method.QuantitationProtocolCompatibility errorValue;
                        if (thisIsQuant && (errorValue = QuantitationMethod.isMethodCompatible(other.QuantitationMethod, out localizedString)) != ms_quant_method.QuantitationProtocolCompatibility.MP_ERROR_NO_ERROR)
                        {
                            errorString = "Quantitation " + localizedString;
                        }
                    }
                }
                // ok is true only when no reason was found. A refusal is logged with both titles
                // and the reason.
                ok = errorString.IsNullOrWhiteSpace();

                if (!ok)
                {
                    ErrorCodes_e.ERR_CANNOT_MERGE_SEARCHES.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, Title, other.Title, errorString);
                }
            }

            return ok;
        }

        public void PrepareForReload(bool percolatorChanged)
        {
            // Prepares the peptide manager for a reload, then computes the target FDR threshold if
            // it is still missing.
            if (PeptidesManager != null)
            {
                PeptidesManager.PrepareForReload();
            }

            // A fresh token source is linked into the default progress pump so the threshold task
            // below can be cancelled through it.
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;

            ct.ThrowIfCancellationRequested();
            PurifierProgressPump.GetDefaultProgressPump().CreateLinkedCancellationTokenSource(ct);


            if (this.TargetFDR != null)
            {
                // The threshold is computed only when no p value exists yet, a peptide summary is
                // loaded, and the percolator setting did not change. An OperationCanceledException
                // is swallowed only when this token reports cancellation.
                if ((!this.TargetFDR.CalculatedPValue.HasValue) && PeptideSummary != null && !percolatorChanged)
                {
                    using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, resources.TaskNames.CalculatingTargetDecoyStats))
                    {
                        progress.UpdateProgressIndeterminate("", ProgressStatus.RunningNoCancel);
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                this.TargetFDR.CalculateThreshold(this);
                            }
                            catch (OperationCanceledException) when (ct.IsCancellationRequested)
                            {
                                // expected exception as we will need to cancel task manually at some point
                            }
                        }, ct).WaitForCompleted();
                    }
                }
            }
        }

        private void loadFromNewSearchDetails(Boolean loadQuantitationData = true)
        {
            // Load path for a search run in this session. CachingRequired is forced true, and the
            // result files come straight from NewSearchDetails.
            this.CachingRequired = true;
            Boolean cancelled;
            this.ExtractedResultFilePaths = this.newSearchDetails_.ResultFiles;
            // Opens the files with cache but without a progress item. Cancellation counts as
            // failure.
            Boolean ok = loadResFiles(out cancelled, true);

            if (cancelled && ok)
            {
                ok = false;
            }

            MascotSearchDisplaySettings.ProteinGrouping_e savedGroupingSetting;

            if (ok)
            {
                // Display settings are rebuilt when missing or when grouping is NoSelection. The
                // grouping from the result file is saved before import options are applied and
                // restored if they leave NoSelection. Example: the file gives Family and the
                // import options give NoSelection, so Family is kept.
                if (!this.isDisplaySettingsSet || SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.NoSelection)
                {
                    this.SearchDisplaySettings = new MascotSearchDisplaySettings(this.ProjectManager.MascotConfigFiles.DatFile);
                    SearchDisplaySettings.UpdateSettings(Mascotresfile, true);
                    savedGroupingSetting = SearchDisplaySettings.ProteinGrouping;
                    SearchDisplaySettings.UpdateSettings(ProjectManager.DistillerData.MascotSearchPrefs.ImportOptions);
                    if (SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.NoSelection)
                    {
                        SearchDisplaySettings.ProteinGrouping = savedGroupingSetting;
                    }
                    SearchDisplaySettings.UpdateChimericDupes(this);
                }
            }

            // Runs regardless of ok and reads Mascotresfile, so it relies on the open above having
            // produced a result file.
            IsPeakListIndexCorrectionRequired = determineIfPeaklistsNeedOffset();

            // Filled directly for the same reason as in Load: the property getter returns null
            // while Loaded is false.
            if (!anyPeptideSummaryMatches_.HasValue)
            {
                anyPeptideSummaryMatches_ = Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_MATCHES) ||
                    Mascotresfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SECTION_PEPTIDES_IDENTITY);
            }

            if (ok && AnyPeptideSummaryMatches == true)
            {
                ms_quant_method qm = new ms_quant_method();
                // This quant method object is used only to detect an MS2 method needing peak
                // lists.
                Boolean cont = Mascotresfile.getQuantitationMethod(qm);

                if (cont && qm != null && qm.getProtocol() != null)
                {
                    if (qm.IsMS2QuantMethod())
                    {
                        ok = extractMS2QuantPeakLists();
                    }
                }
            }

            Version resfileVersion;

            // Same 2.2 version rule as in Load for reading search configuration.
            if (ok && Version.TryParse(Mascotresfile.getMascotVer(), out resfileVersion) &&
                resfileVersion.IsNewerThanOrTheSame(2, 2) == true)
            {
                ok = loadSearchConfigSettings();
            }

            if (ok && isValid() && Mascotresfile != null)
            {
                if (AnyPeptideSummaryMatches == true)
                {
                    // The refresh-handler path passes CachingRequired, which is true here, while
                    // the direct path asks willCreateCache.
                    if (PurifierApiEnvironment.ApplicationRefreshHandler != null)
                    {
                        Task<Boolean> peptideSummaryLoadTask = Task<Boolean>.Factory.StartNew(() =>
                        {
                            return doPeptideSummaryLoad(this.CachingRequired, out cancelled);
                        });

                        peptideSummaryLoadTask.WaitForCompleted();
                        ok = peptideSummaryLoadTask.IsCompleted ? peptideSummaryLoadTask.Result : false;
                    }
                    else
                    {
                        ok = doPeptideSummaryLoad(willCreateCache(), out cancelled);
                    }
                }
                else
                {
                    // Protein summary branch, as in Load.
                    this.SearchDisplaySettings.IsProteinSummary = true;
                    ms_mascotresults_params prms = SearchDisplaySettings.Parameters;
                    ProteinSummary = new ms_proteinsummary(Mascotresfile, prms);
                    if (!Mascotresfile.isValid())
                    {
                        ok = false;
                        addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                    }
                }

                if (cancelled && ok)
                {
                    ok = false;
                }
            }

            // Managers are created here, and the finally block of Load creates them again when
            // Loaded is true.
            if (ok)
            {
                PeptidesManager = new SearchPeptideManager(this);
                ProteinsManager = new SearchProteinsManager(this);

            }

            // Same rule as in Load for ignoring a failed quant load.
            if (ok && loadQuantitationData)
            {
                ok = this.loadQuantitationData();
                if (!ok)
                {
                    if (getErrorNumber() == (int)ErrorCodes_e.ERR_CORRUPT_QUANT_RESULT_FILE ||
                        (isValid() && !LoadQuantitationErrorHandler.isValid()))
                    {
                        clearAllErrors();
                        ok = true;
                    }
                }
            }

            // The unassigned list here uses the default sort, unlike Load, which passes the
            // configured sort order.
            if (ok)
            {
                if (SearchDisplaySettings.IsLoadUnassigned && PeptideSummary != null)
                {
                    PeptideSummary.createUnassignedList();
                }
            }

            Loaded = ok && isValid();
        }

        internal bool ExtractResultFiles(Boolean dummy = false)
        {
            // useTemp is a constant false, so no ".tmp" suffix is added to extracted names.
            const Boolean useTemp = false;
            String tmp = useTemp ? ".tmp" : "";

            // A new search's files come from its details; the existing-file check below then
            // applies to those paths.
            if (IsNewSearch)
            {
                ExtractedResultFilePaths = NewSearchDetails.ResultFiles;
            }

            Boolean ok = true;

            List<PurifierSearchStatus> searches = new List<PurifierSearchStatus>();

            if (ExtractedResultFilePaths == null)
            {
                ExtractedResultFilePaths = new List<string>();
            }
            else if (ExtractedResultFilePaths.Count > 0 && ExtractedResultFilePaths.Count == this.GetNumberOfSearches())
            {
                Boolean ok2 = true;
                foreach (String path in ExtractedResultFilePaths)
                {
                    if (!File.Exists(path))
                    {
                        ok2 = false;
                        break;
                    }
                }

                if (!ok2)
                {
                    ExtractedResultFilePaths.Clear();
                }
                else
                {
                    // All result files already extracted
                    return true;
                }
            }

            // Sub-search: only the sub-project's status list is scanned, and statuses are matched
            // on SearchId.
            if (IsSubSearch)
            {
                IProject work = ProjectManager.GetProject(ProjectIndex);
                PurifierSearchStatusList searchList = work.PurifierSearchStatusList;

                // Statuses are 1-based, and the count is read once before the loop.
                for (int num = searchList.getNumSearches(), i = 1; i <= num; i++)
                {
                    PurifierSearchStatus searchStatus = searchList.getSearch(i);

                    if (searchStatus.getId() == SearchId)
                    {
                        searches.Add(searchStatus);
                        // A matched status with a nonzero error fails the whole extraction.
                        if (searchStatus.getError() == 0)
                        {
                            Int64 id = searchStatus.getId();
                            // Each file is named after the status's results file and placed in the
                            // sub-project's cache folder.
                            string tempFilePath = System.IO.Path.Combine(work.ProjectCachePath, Path.GetFileName(searchStatus.getResultsFile()) + tmp);
                            // An existing file is deleted so a fresh copy is written. If deletion
                            // fails with IOException, the existing file is kept and used as it is.
                            if (!dummy && File.Exists(tempFilePath))
                            {
                                try
                                {
                                    File.Delete(tempFilePath);
                                }
                                catch (IOException)
                                {
                                    // this can occur in multiuser environment
                                    ExtractedResultFilePaths.Add(tempFilePath);
                                    continue;
                                }
                            }

                            // Dummy mode only checks that the search-status stream exists and
                            // writes nothing.
                            if (dummy)
                            {
                                ok &= work.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, id);
                            }
                            else
                            {
                                ok &= extractResultFile(tempFilePath, work, id);
                            }
                            // Only successful extractions are listed here; one failure stops later
                            // files from being added.
                            if (ok && !dummy)
                            {
                                ExtractedResultFilePaths.Add(tempFilePath);
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                }
            }
            else
            {
                // A progress item is shown only for real extraction.
                PurifierProgressWrapper progress = dummy ? null : new PurifierProgressWrapper(1, TaskNames.TASK_EXTRACTING_RESULT_FILE, true);

                try
                {
                    // Each extracted file advances progress by 100 divided by the project count.
                    // Example: 4 projects give 25% per file.
                    double percent = 100.0 / (this.ProjectManager.Projects.Count());
                    double totalPercent = 0.0;

                    foreach (Project proj in this.ProjectManager.Projects)
                    {
                        var searchList = proj.PurifierSearchStatusList;
                        // In a merged search, a project with no statuses gets a status built from
                        // the master's sub-search at the project's 1-based position, including its
                        // results file, so the loop below can find it.
                        if (searchList == null || searchList.Count() == 0)
                        {
                            if (MasterSearch != null)
                            {
                                int subsearch = 1 + this.ProjectManager.Projects.IndexOf(proj);
                                if (MasterSearch.getNumSubsearches() >= subsearch)
                                {
                                    var editsubsearch = MasterSearch.getSubsearch(subsearch);

                                    searchList.AddSearchStatus(editsubsearch.getTaskId(), editsubsearch.getTitle(),
                                        this.ProjectManager.MascotServer.URL, System.DateTime.Now, 0);
                                    searchList.getSearch(editsubsearch.getTaskId()).SetResultsFile(editsubsearch.getResultsFile());
                                }
                            }
                        }
                        int num = searchList.getNumSearches();
                        Boolean found = false;
                        // Each project is searched until its first match.
                        for (int i = 1; i <= num && !found; i++)
                        {
                            PurifierSearchStatus searchStatus = searchList.getSearch(i);
                            // Statuses without a results file name are never matched.
                            if (!searchStatus.getResultsFile().IsNullOrWhiteSpace())
                            {
                                // A merged search matches through MasterSearch.IsSubSearch; a
                                // single search matches by id.
                                if (MasterSearch != null)
                                {
                                    found = MasterSearch.IsSubSearch(searchStatus);
                                }
                                else
                                {
                                    found = searchStatus.getId() == SearchId;
                                }
                            }

                            if (found)
                            {
                                searches.Add(searchStatus);
                                if (searchStatus.getError() == 0)
                                {
                                    Int64 id = searchStatus.getId();
                                    // The file goes into the matched project's own cache folder.
                                    string tempFilePath = System.IO.Path.Combine(proj.ProjectCachePath, Path.GetFileName(searchStatus.getResultsFile()) + tmp);
                                    if (!dummy && File.Exists(tempFilePath))
                                    {
                                        try
                                        {
                                            File.Delete(tempFilePath);
                                        }
                                        catch (IOException)
                                        {
                                            // this can occur in multiuser environment
                                            ExtractedResultFilePaths.Add(tempFilePath);
                                            continue;
                                        }
                                    }

                                    if (dummy)
                                    {
                                        ok &= proj.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, id);
                                    }
                                    else
                                    {
                                        if (progress != null)
                                        {
                                            progress.SetJobInfo(string.Format(PurifierRes.IDS_EXTRACTING, Path.GetFileName(searchStatus.getResultsFile())));
                                        }

                                        // Before extracting check if stream exist or if download helper is specified
                                        if (ok && !proj.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, id) &&
                                            PurifierApiEnvironment.DownloadMissingResultFileHelper != null)
                                        {
                                            ok &= PurifierApiEnvironment.DownloadMissingResultFileHelper(ProjectManager, searchStatus.getTaskId(), tempFilePath);
                                            if (!ok)
                                            {
                                                addError((ErrorCodes_e)ProjectManager.getLastError(),
                                                    ProjectManager.getLastErrorString());
                                                ProjectManager.clearAllErrors();
                                                ExtractedResultFilePaths.Clear();
                                            }
                                        }

                                        // Extraction is skipped once an earlier step has failed.
                                        if (ok)
                                        {
                                            ok &= extractResultFile(tempFilePath, proj, id);
                                        }
                                        
                                        if (ok && progress != null)
                                        {
                                            totalPercent += percent;

                                            progress.UpdateProgress(1, (short)totalPercent, (short)totalPercent, false,
                                                string.Format(PurifierRes.IDS_EXTRACTING, Path.GetFileName(searchStatus.getResultsFile())), ProgressStatus.RunningNoCancel);
                                        }
                                    }
                                    // Unlike the sub-search branch, the path is listed even when
                                    // extraction failed; the final failure check then clears the
                                    // whole list.
                                    if (!dummy)
                                    {
                                        ExtractedResultFilePaths.Add(tempFilePath);
                                    }
                                }
                                else
                                {
                                    ok = false;
                                }
                            }
                        }
                        // Every project is expected to hold this search. A project without a match
                        // adds ERR_SUBSEARCH_NOT_FOUND, also in dummy mode, without changing ok.
                        if (!found)
                        {
                            addError(ErrorCodes_e.ERR_SUBSEARCH_NOT_FOUND, TaskId, proj.Title);
                        }
                    }
                    if (progress != null)
                    {
                        progress.SetJobInfo("");
                        progress.UpdateProgressIndeterminate(string.Empty, ProgressStatus.RunningNoCancel);
                    }
                }
                finally
                {
                    // The progress item is released even if extraction throws.
                    if (progress != null)
                    {
                        progress.Dispose();
                        progress = null;
                    }
                }
            }

            // Extracted files get their modification time set to the Distiller result file
            // timestamp. Errors from that step are logged only.
            if (!dummy & ok)
            {
                foreach (String path in ExtractedResultFilePaths)
                {
                    ms_errs err = new ms_errs();
                    ms_fileutilities.setLastModificationTime(path, ms_distiller_data.getDistillerResfileTimestamp(), err);
                    if (err.getLastError() != 0)
                    {
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                          ms_loggingmonitor.Level_e.ERROR,
                          ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, err.getLastError(), err.getLastErrorString());
                    }
                }
            }

            // Statuses lists every matched entry, including failed ones.
            Statuses = searches;

            // On failure no partial path list is left behind, so the next call extracts everything
            // again.
            if (!ok)
            {
                extractedResultFilePaths_.Clear();
            }

            return ok;
        }

        private Boolean extractResultFile(String resfilePathname, IProject project, Int64 id)
        {
            // The stream is written only when the file is missing and the stream exists; an
            // existing file is kept as it is.
            if (!File.Exists(resfilePathname) && project.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, id))
            {
                mdroapi.IMDROProjectIOStream iopstm = project.MdroProject.OpenStream(1, mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, id);
                MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.DETAIL,
                                    ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.LOG_EXTRACTING_FILE,
                                    ErrorCodes_e.LOG_EXTRACTING_FILE.GetErrorString(".dat result file", resfilePathname));

                iopstm.SaveToFile(resfilePathname, true);
                iopstm.Close();
            }

            // The result file cache is extracted whether or not the .dat file was written just
            // now. Its outcome does not affect the return value.
            extractResfileCache(resfilePathname, project, id);

            // Success means the .dat file exists afterwards, whatever its source.
            return File.Exists(resfilePathname);
        }

        /// <summary>
        /// Cache file can be created when the Distiller server saves a result. If this exists it is extracted from the project
        /// as caching can be a very slow operation. If it doesnt exist it will be recreated as before.
        /// </summary>
        /// <param name="resfilePathname"></param>
        /// <param name="project"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private Boolean extractResfileCache(String resfilePathname, IProject project, Int64 id)
        {
            // Does nothing and returns false when the project has no result-file cache stream
            // (RESFILE_CACHE_OFFSET plus id).
            if (project.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.RESFILE_CACHE_OFFSET + id)))
            {
                string cache = null;
                // if the result file was from a "properly" derived stream then it will own the actual results file creation timestamp (seconds since epoch)
                // this date is needed for creating the cache file name so we have one if Mascot Server generated it
                // we thus reset the created date of the ones we extract to the simulated derived date as well to make sure it can be found in future
                Int64 timestamp = ms_distiller_data.getDistillerResfileTimestamp();
                // The Distiller timestamp is in seconds from 1 January 1970 and is applied as UTC
                // to the result file's last write time.
                DateTime date = new DateTime(1970, 1, 1).AddSeconds(timestamp);
                System.IO.File.SetLastWriteTimeUtc(resfilePathname, date);
                if (project.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.RESFILE_CACHE_OFFSET + id)))
                {
                    // msparser is asked for the cache name it would use under the project cache
                    // path. The stream is extracted there only if that name is non-empty and no
                    // file exists yet.
                    if(ms_mascotresfile.willCreateCache(resfilePathname, 1, project.ProjectManager.ProjectCachePath, ref cache))
                    {
                        if(!cache.IsNullOrWhiteSpace() && !File.Exists(cache))
                        {
                            project.MdroProject.ExtractStreamToFile(cache, mdroapi.mdroProjectStm_e.mdroProjectStmRover, (RovFileStreamNamesAndOffsets.RESFILE_CACHE_OFFSET + id));
                            MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                ms_loggingmonitor.Level_e.INT3,
                                ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.DB1_EXTRACT_RESFILE_CACHE,
                                $"Extracted ms_mascotresfile cache to '{cache}'");
                        }
                    }
                }

                // Reports whether the cache file exists now, whether it was extracted or was
                // already present.
                return (!cache.IsNullOrWhiteSpace() && File.Exists(cache));
            }

            return false;
        }

        /// <summary>
        /// Attempts to load the quantitation data for this search.  If the search has only
        /// just been run then new reports are generated.  Otherwise if available, the
        /// previously generated report is loaded.
        /// </summary>
        /// <returns>true if the load completed ok.  Otherwise check for errors.</returns>
        public Boolean LoadQuantitationResults(PurifierNumberRanges quantRange = null)
        {
            // An unloaded search runs a full Load with quantitation. Success then means not
            // cancelled and valid, and quant errors alone do not fail it.
            if (!Loaded)
            {
                Boolean cancelled;
                Load(out cancelled, true);

                // quantRange is applied to whatever quantitation data resulted, also when the load
                // failed.
                if (quantRange != null && QuantitationResults != null)
                {
                    QuantitationResults.QuantifiedRange = quantRange;
                }

                return !cancelled && IsValid;
            }

            // A loaded search only reloads its quantitation.
            Boolean ok = loadQuantitationData();
            if (quantRange != null && QuantitationResults != null)
            {
                QuantitationResults.QuantifiedRange = quantRange;
            }

            return ok;
        }

        /// <summary>
        /// Loads up the quantitation results for this search. 
        /// </summary>
        /// <returns>true if the load completed ok.  Otherwise check for errors.</returns>
        private Boolean loadQuantitationData()
        {
            try
            {
                // Quant errors go to LoadQuantitationErrorHandler, which is cleared at the start
                // of each attempt.
                LoadQuantitationErrorHandler.clearAllErrors();

                Boolean ok = true;

                // New searches need the quantitation toolbox licence. Without it an error is added
                // to the main list.
                if (!PurifierApiEnvironment.IsQuantitationToolbox && IsNewSearch)
                {
                    addError(ErrorCodes_e.ERR_QUANT_TOOLBOX_NOT_LICENSED);
                    return false;
                }
                // Nothing is loaded without a peptide summary, and ok stays true in that case.
                if (PeptideSummary != null)
                {
                    ms_quant_method meth = QuantitationMethod;
                    //Restore any modified quantitation results that may have been created by the client
                    ms_quant_method modifiedQual = null;
                    bool isUpdated = false;
                    // A method stored as updated by the client replaces the current one. isUpdated
                    // marks the quant data changed at the end, but only when the updated-method
                    // dynamic field is present.
                    if (this.TryGetStoredUpdatedQuantitationMethod(out modifiedQual))
                    {
                        meth = modifiedQual;
                        if (IsDynamicFieldPresent(DynamicFieldNames.UPDATEDQUANTMETHOD))
                        {
                            isUpdated = true;
                        }
                    }

                    // Fallback chain when no method is known: the result file for new searches;
                    // otherwise stored MS1 settings, then the project's default method.
                    if (meth == null)
                    {
                        meth = new ms_quant_method();
                        if (IsNewSearch)
                        {
                            Mascotresfile.getQuantitationMethod(meth);
                        }
                        else
                        {
                            Boolean gotMethodFromConfig = false;
                            if (DataSearch != null && !DataSearch.getQuantMethodXml().IsNullOrWhiteSpace() && this.TryGetStoredMS1QuantitationSettings(out quantConfigFile_))
                            {
                                meth = quantConfigFile_.getMethodByNumber(0);
                                gotMethodFromConfig = true;
                            }

                            if (!gotMethodFromConfig)
                            {
                                meth = ProjectManager.DistillerData.getQuantMethod();
                            }
                        }

                        // Only a method with a protocol is kept as QuantitationMethod.
                        if (meth != null && meth.getProtocol() != null)
                        {
                            QuantitationMethod = meth;
                        }
                    }

                    if (meth != null && meth.getProtocol() != null)
                    {
                        // MS2 quantitation is loaded from the peptide summary.
                        if (meth.IsMS2QuantMethod())
                        {
                            QuantitationMethod = meth;
                            ms_ms2quantitation errorCode = null;

                            QuantitationResults = QuantitationData.LoadMS2QuantitationResults(this, meth, out errorCode);

                            // When the MS2 data is valid, the method stored with the results is
                            // copied into QuantitationMethod; otherwise the method used for
                            // loading stays.
                            if (QuantitationResults != null && QuantitationResults.IsValid)
                            {
                                QuantitationMethod.copyFrom(QuantitationResults.GetQuantitationMethod());
                            }
                            else
                            {
                                QuantitationMethod = meth;
                            }

                            if (QuantitationResults == null &&
                                errorCode != null && !errorCode.isValid())
                            {
                                // An MS2 load that returned nothing and left a msparser error is
                                // recorded in the quant error list.
                                LoadQuantitationErrorHandler.addError(ErrorCodes_e.ERR_LOAD_QUANT_FAILED, ErrorCodes_e.ERR_LOAD_QUANT_FAILED.GetErrorString(errorCode.getLastErrorString()));
                            }
                        }
                        else
                        {
                            QuantitationMethod = meth;
                            Boolean isNewReport = false;
                            // A new search always generates a new report; otherwise the existing
                            // quant data decides.
                            if (IsNewSearch)
                            {
                                isNewReport = true;
                            }
                            else if (QuantitationResults != null)
                            {
                                isNewReport = QuantitationResults.IsNewReport;
                            }

                            if (isNewReport) //Generate new report.
                            {
                                // Existing quant data that is not loaded yet loads its MS1
                                // results.
                                if (QuantitationResults != null)
                                {
                                    if (!QuantitationResults.Loaded)
                                    {
                                        ok = QuantitationResults.LoadMS1QuantResults();
                                    }
                                }
                                else
                                {
                                    // Without existing quant data, the CDB and cache files written
                                    // by the new search are used.
                                    List<String> cdbPaths = newSearchDetails_.GetQuantitationResultCdbFiles();
                                    List<String> cachePaths = newSearchDetails_.GetQuantitationResultCacheFiles();
                                    if (cdbPaths.Count > 0)
                                    {
                                        // One CDB file is loaded as a single report; several are
                                        // loaded as one merged report over the whole peptide
                                        // summary.
                                        if (cdbPaths.Count == 1)
                                        {
                                            ms_ms1quantitation result = new ms_ms1quantitation(
                                                PeptideSummary, meth);
                                            // The first cache path is paired with the single CDB
                                            // path.
                                            ok = result.LoadMS1QuantitationCdbFiles(meth, cdbPaths[0], cachePaths[0], null, true);
                                            QuantitationResults = new QuantitationData(this, result, null, null);
                                            if (!ok)
                                            {
                                                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, result.getLastError(),
                                                "Failed to load quantitation data.  Reason: " + result.getLastErrorString());
                                            }
                                        }
                                        else
                                        {
                                            VectorString vecCdbPath = new VectorString(), vecCachePath = new VectorString()
                                                , resFilenames = new VectorString();
                                            foreach (var path in cdbPaths)
                                            {
                                                vecCdbPath.Add(path);
                                            }
                                            foreach (var path in cachePaths)
                                            {
                                                vecCachePath.Add(path);
                                            }
                                            {
                                                //look for guid files basically results files already
                                                int guidResfiles = PeptideSummary.getResfile().getNumberOfResfiles();
                                                for (int resfile = 1; resfile <= guidResfiles; resfile++)
                                                {
                                                    resFilenames.Add(PeptideSummary.getResfile().getFileName(resfile));
                                                }
                                            }
                                            ms_ms1quantitation result = new ms_ms1quantitation(PeptideSummary, meth);
                                            // The merged report is built with a token that cannot
                                            // be cancelled. ok also requires the result object to
                                            // be valid.
                                            ok = result.LoadMergedReport(PeptideSummary,
                                                meth, vecCdbPath, vecCachePath, new System.Threading.CancellationToken());
                                            ok &= result.isValid();

                                            QuantitationResults = new QuantitationData(this, result, null, null);
                                            if (!ok)
                                            {
                                                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, result.getLastError(),
                                                "Failed to load quantitation data.  Reason: " + result.getLastErrorString());
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Stored search: existing quant data that is not marked deleted
                                // and has results is reused, loading it if needed.
                                if (QuantitationResults != null && !QuantitationResults.IsDelete &&
                                   QuantitationResults.MsParserQuantitationResults != null)
                                {
                                    if (!QuantitationResults.Loaded)
                                    {
                                        ok = QuantitationResults.LoadMS1QuantResults();
                                    }
                                }
                                else
                                {
                                    // Otherwise the quant files recorded for TaskId are extracted
                                    // and loaded into new quantitation data.
                                    ms_distiller_data_quant detail = ProjectManager.DistillerData.getQuantForSearch(TaskId);

                                    if (detail != null)
                                    {
                                        ms_ms1quantitation errorResult = null;
                                        QuantitationData temp = new QuantitationData(this, detail);

                                        string cdbPathname, cachePathname;

                                        bool canContinue = false;
                                        using (PurifierProgressWrapper pw = new PurifierProgressWrapper(1, TaskNames.TASK_EXTRACT_QUANT_FILES))
                                        {
                                            pw.UpdateProgressIndeterminate(PurifierRes.IDS_EXTRACTING_QUANTITATION_FILES, ProgressStatus.RunningNoCancel);
                                            // Extraction of the CDB and cache paths runs under its
                                            // own indeterminate progress item.
                                            canContinue = temp.GetQuantitationResultFiles(out cdbPathname, out cachePathname);
                                        }

                                        if (canContinue)
                                        {
                                            // A non-empty cache file allows loading from both
                                            // files.
                                            if (!cachePathname.IsNullOrWhiteSpace() && File.Exists(cachePathname)
                                                && File.GetSize(cachePathname) > 0)
                                            {
                                                Boolean checkSequenceTags = true;
                                                ms_quant_configfile qconfig = null;
                                                if (this.TryGetStoredMS1QuantitationSettings(out qconfig))
                                                {
                                                    MascotSearchDisplaySettings cur = SearchDisplaySettings;
                                                    MascotSearchDisplaySettings def = DataSearch != null ? new MascotSearchDisplaySettings(DataSearch) : new MascotSearchDisplaySettings(ProjectManager.DefaultSearchDisplaySettings);

                                                    // checkSequenceTags follows
                                                    // HaveMS1QuantThresholdsChanged between the stored
                                                    // and the current display settings. Unchanged
                                                    // thresholds turn the check off.
                                                    checkSequenceTags = qconfig.getMethodByNumber(0).HaveMS1QuantThresholdsChanged(QuantitationMethod, def, cur);
                                                    // Keeps qconfig reachable until after the method
                                                    // taken from it has been used.
                                                    GC.KeepAlive(qconfig);
                                                }
                                                // The new data replaces QuantitationResults only if
                                                // it is valid; otherwise the reason is logged.
                                                temp = QuantitationData.LoadMS1QuantitationResults(this, detail, cdbPathname, cachePathname, out errorResult, checkSequenceTags);
                                                ok = temp != null;
                                                if (ok)
                                                {
                                                    ok = temp.IsValid;
                                                    if (ok)
                                                    {
                                                        QuantitationResults = temp;
                                                    }
                                                    else
                                                    {
                                                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                        ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, temp.MsParserQuantitationResults.getLastError(),
                                                        "Failed to load quantitation data.  Reason: " + temp.MsParserQuantitationResults.getLastErrorString());
                                                    }
                                                }
                                                else if (errorResult != null)
                                                {
                                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, errorResult.getLastError(),
                                                    "Failed to load quantitation data.  Reason: " + errorResult.getLastErrorString());
                                                }
                                                else
                                                {
                                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, (int)ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR,
                                                    "Failed to load quantitation data.");
                                                }

                                            }
                                            else
                                            {
                                                // Without a usable cache file only the CDB file is
                                                // loaded.
                                                temp = QuantitationData.LoadMS1QuantitationResults(this, detail,
                                                    cdbPathname, out errorResult);
                                                ok = temp != null;
                                                if (ok)
                                                {
                                                    ok = temp.IsValid;
                                                    if (ok)
                                                    {
                                                        QuantitationResults = temp;
                                                    }
                                                    else
                                                    {
                                                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                        ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, temp.MsParserQuantitationResults.getLastError(),
                                                        "Failed to load quantitation data.  Reason: " + temp.MsParserQuantitationResults.getLastErrorString());
                                                    }
                                                }
                                                else if (errorResult != null)
                                                {
                                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, errorResult.getLastError(),
                                                    "Failed to load quantitation data.  Reason: " + errorResult.getLastErrorString());
                                                }
                                                else
                                                {
                                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_MSPARSER, (int)ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR,
                                                    "Failed to load quantitation data.");
                                                }
                                            }
                                        }

                                        // Failures other than cancellation that carry a nonzero
                                        // msparser error are recorded in the quant error list.
                                        if (!ok && errorResult != null && errorResult.getProgressInfo().getStatus() != ms_progress_info.STATUS.CANCELLED &&
                                            errorResult.getLastError() != 0)
                                        {
                                            LoadQuantitationErrorHandler.addError(ErrorCodes_e.ERR_LOAD_QUANT_FAILED, ErrorCodes_e.ERR_LOAD_QUANT_FAILED.GetErrorString(errorResult.getLastErrorString()));
                                        }
                                        // Keeps the peptide summary reachable until the quant
                                        // loading above has finished with it.
                                        GC.KeepAlive(PeptideSummary);
                                    }
                                }
                            }

                            // Quant data loaded under a client-updated method is marked changed so
                            // it is saved.
                            if (QuantitationResults != null && !QuantitationResults.IsChanged && isUpdated)
                            {
                                QuantitationResults.IsChanged = true;
                            }
                        }
                    }
                }
                // Only ok is returned; the caller decides from the error lists whether the failure
                // matters.
                return ok;
            }
            catch (PurifierApiInternalException pait)
            {
                // Only PurifierApiInternalException is caught. It is logged with its inner
                // exception, if any, and recorded as a quant error.
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), pait.InnerException != null ? pait.InnerException : pait, ms_loggingmonitor.Source_e.CONTEXT_API, PurifierApiEnvironment.IsLogExceptionStackTrace);
                LoadQuantitationErrorHandler.addError(pait.ErrorCode, pait.Message);
                return false;
            }
            finally
            {
                // At INT1 log level, for loaded valid MS1 data that has a normalisation method and
                // passes the isDataCached check, the normalisation base of each ratio is logged.
                if (QuantitationResults != null && QuantitationResults.Loaded &&
                    QuantitationResults.IsValid && QuantitationResults.IsMS1Quantitation &&
                    QuantitationResults.MS1QuantitationResults.isDataCached(ms_ms1quantitation.MS1QUANT_BUGFIX_NUM.BUGFIX_12409) && 
                    QuantitationResults.MS1QuantitationResults.getQuantitationMethod().HaveNormalisationMethod() && 
                    MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.INT1, ms_loggingmonitor.Source_e.CONTEXT_API))
                {
                    foreach (var ratioName in QuantitationResults.GetRatioNames())
                    {
                        ErrorCodes_e.DB1_RATIO_NORMALISATION_BASE.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, ratioName, QuantitationResults.MS1QuantitationResults.getPeptideRatioNormalisationBase(ratioName));
                    }
                }
            }
        }

        private Boolean willCreateCache()
        {
            int reportTop;

            // Asks msparser whether building the peptide summary will create a new cache file.
            // Display settings supply the values when set, otherwise DataSearch does.
            if (isDisplaySettingsSet)
            {
                reportTop = SearchDisplaySettings.ReportNumberHits;
            }
            else
            {
                reportTop = DataSearch.getReporttop();
            }

            // A negative report count means "use REPORT from the search parameters". Example: -1
            // with REPORT 50 gives 50.
            if (reportTop < 0)
            {
                reportTop = Mascotresfile._params().getREPORT();
            }

            // These arguments mirror those in getPeptideSummaryCacheFilename, so the prediction
            // and the cache name agree.
            if (isDisplaySettingsSet)
            {
                return ms_peptidesummary.willCreateCache(Mascotresfile,
                                               SearchDisplaySettings.getPeptideSummaryFlags1(true),
                                               SearchDisplaySettings.SignificanceThreshold,
                                               reportTop,
                                               useGrouping: "",
                                               ignoreIonScore: SearchDisplaySettings.IgnoreIonsBelow,
                                               minPepLenInPepSummary: SearchDisplaySettings.MinPeptideLenInPeptideSummary,
                                               showPepTitle: "",
                                               flags2: SearchDisplaySettings.GetPeptideSummaryFlags2(true));
            }
            else
            {
                return ms_peptidesummary.willCreateCache(Mascotresfile,
                                               DataSearch.getPeptideSummaryFlags(),
                                               DataSearch.getSignificanceThreshold(),
                                               reportTop,
                                               useGrouping: "",
                                               ignoreIonScore: DataSearch.getScoreExpectCutOff(),
                                               minPepLenInPepSummary: DataSearch.getMinPepLenInPepSummary(),
                                               showPepTitle: "",
                                               flags2: DataSearch.getPeptideSummaryFlags2());
            }
        }

        /// <summary>
        /// Returns "" if no result file is loaded.
        /// </summary>
        /// <returns></returns>
        private String getPeptideSummaryCacheFilename(bool useDisplaySettingsIfAvailable = true)
        {

            if (Mascotresfile == null)
            {
                return "";
            }

            // With display settings the name is derived from the same values willCreateCache uses.
            // Passing false skips them and uses the DataSearch settings instead.
            if (isDisplaySettingsSet && useDisplaySettingsIfAvailable)
            {
                int reportTop = SearchDisplaySettings.ReportNumberHits;

                if (reportTop < 0)
                {
                    reportTop = Mascotresfile._params().getREPORT();
                }

                return ms_peptidesummary.getCacheFilename(Mascotresfile,
                                               SearchDisplaySettings.getPeptideSummaryFlags1(true),
                                               SearchDisplaySettings.SignificanceThreshold,
                                               reportTop,
                                               useGrouping: "",
                                               ignoreIonScore: SearchDisplaySettings.IgnoreIonsBelow,
                                               minPepLenInPepSummary: SearchDisplaySettings.MinPeptideLenInPeptideSummary,
                                               showPepTitle: "",
                                               flags2: SearchDisplaySettings.GetPeptideSummaryFlags2(true));
            }
            else
            {
                // A new search with no DataSearch uses the lazily built display settings; every
                // other case builds settings from DataSearch.
                if (DataSearch == null && IsNewSearch)
                {
                    return ms_peptidesummary.getCacheFilename(Mascotresfile, SearchDisplaySettings.Parameters);
                }
                return ms_peptidesummary.getCacheFilename(Mascotresfile,
                    new MascotSearchDisplaySettings(DataSearch).Parameters);
            }
        }

        private Boolean extractMS2QuantPeakLists()
        {
            // Rebuilds the result file after the MS2 peak-list helper has processed the result
            // files.
            Boolean ok = true;
            // The open result file is disposed first; a result file must be open when this is
            // called.
            Mascotresfile.Dispose();
            Mascotresfile = null;
            Boolean cancelled = false;
            ErrorCodes_e.LOG_EXTRACTING_MS2_QUANT_PKL.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API);
            using (MS2PeakListHelper peakListHelper = new MS2PeakListHelper(this))
            {
                // A helper failure adds its error and returns at once, leaving no result file
                // open.
                ok = peakListHelper.ProcessResultFiles();
                if (!ok)
                {
                    addError((ErrorCodes_e)peakListHelper.ErrorCode, peakListHelper.ErrorMessage);
                    return ok;
                }

                // Reopens the result files with cache and without progress.
                ok = loadResFiles(out cancelled);
            }

            // Cancellation counts as failure.
            if (cancelled && ok)
            {
                ok = false;
            }
            return ok;
        }

        private Boolean loadSearchConfigSettings()
        {
            Boolean ok = true;

            // Reads search configuration from the open result file: unimod definitions, masses,
            // enzyme, taxonomy and cross-linking. Then it resolves the variable and fixed
            // modifications by title.
            UmodConfigFile = new ms_umod_configfile();

            string schemaFilePathname = ProjectManager.XmlSchemaPath + "unimod_2.xsd";
            if (System.IO.File.Exists(schemaFilePathname.URLUnescape().Replace("file:///", "")))
            {
                UmodConfigFile.setSchemaFileName(schemaFilePathname);
            }
            else
            {
                addError(ErrorCodes_e.ERR_UNIMOD_SCHEMA_MISSING, schemaFilePathname);
            }

            // The first getUnimod call passes true. If it fails while both objects are still
            // valid, it is retried once with false.
            Boolean ok2 = Mascotresfile.getUnimod(UmodConfigFile, true);
            if (!ok2 && UmodConfigFile.isValid() && Mascotresfile.isValid())
            {
                // Try.
                ok2 = Mascotresfile.getUnimod(UmodConfigFile, false);
            }

            // The error is taken from whichever object became invalid, the unimod config first.
            if (!ok2)
            {
                if (!UmodConfigFile.isValid())
                {
                    addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { UmodConfigFile.getLastErrorString(), UmodConfigFile.getLastError() });
                }
                else
                {
                    addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                }

                return false;
            }

            // The result file is told where the unimod schema is for later XML reads.
            this.Mascotresfile.setXMLschemaFilePath(ms_mascotresfile.XML_SCHEMA.SCHEMA_UNIMOD, schemaFilePathname);

            Masses = new ms_masses();

            // Masses are copied from the unimod definitions; invalid masses stop the method with
            // false.
            Masses.copyFrom(UmodConfigFile);

            ok = Masses.isValid();
            if (!ok)
            {
                addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Masses.getLastErrorString(), Masses.getLastError() });
                return false;
            }

            // Enzyme and taxonomy are read without checking the result.
            EnzymeFile = new ms_enzymefile();

            Mascotresfile.getEnzyme(EnzymeFile);

            TaxonomyFile = new ms_taxonomyfile();

            Mascotresfile.getTaxonomy(TaxonomyFile);

            CrossLinkingMethod = new ms_crosslinking_method();

            // IsCrossLinking records whether the result file supplied a cross-linking method.
            IsCrossLinking = Mascotresfile.getCrosslinkingMethod(CrossLinkingMethod);

            // Local modification definitions from the quantitation components are appended to the
            // unimod config so that titles used only by the quant method can be matched below.
            if (ok) //add any modifications used by the ms quant method to the list of modifications
            {

                if (UmodConfigFile != null && UmodConfigFile.isValid())
                {
                    ms_quant_method qm = new ms_quant_method();
                    if (Mascotresfile.getQuantitationMethod(qm))
                    {
                        Boolean containModificationGroup = false;
                        // A first pass only detects whether any component has modification groups.
                        for (int i = 0; i < qm.getNumberOfComponents() && !containModificationGroup; i++)
                        {
                            if (qm.getComponentByNumber(i).getNumberOfModificationGroups() > 0)
                            {
                                containModificationGroup = true;
                            }
                        }

                        if (containModificationGroup)
                        {
                            for (int i = 0; i < qm.getNumberOfComponents(); i++)
                            {
                                ms_quant_component comp = qm.getComponentByNumber(i);

                                for (int j = 0; j < comp.getNumberOfModificationGroups(); j++)
                                {
                                    ms_quant_modgroup modgrp = comp.getModificationGroupByNumber(j);

                                    for (int k = 0; k < modgrp.getNumberOfLocalDefinitions(); k++)
                                    {
                                        ms_umod_modification umod = new ms_umod_modification(modgrp.getLocalDefinition(k), UmodConfigFile);
                                        UmodConfigFile.appendModification(umod);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Try to get hold of the modification object that was used in this search (if it's in the umod.xml).
            Dictionary<string, KeepAliveWrapper<ms_modification>> umodModifications = new Dictionary<string, KeepAliveWrapper<ms_modification>>();

            // Builds a title-to-modification map from every unimod entry. Dictionary.Add throws
            // ArgumentException if two entries share a title.
            int numModifications = UmodConfigFile.getNumberOfModifications();
            for (int i = 0; i < numModifications; i++)
            {
                ms_umod_modification umodModification = UmodConfigFile.getModificationByNumber(i);
                ms_composition comp = umodModification.getDelta();
                string composition = comp.getCompositionString();

                ms_modvector modVector = new ms_modvector();
                modVector.copyFrom(umodModification, UmodConfigFile);

                for (int j = 0; j < modVector.getNumberOfModifications(); j++)
                {
                    ms_modification m = modVector.getModificationByNumber(j);

                    umodModifications.Add(m.getTitle(), new KeepAliveWrapper<ms_modification>(m));
                }
            }
            VariableModifications = new ms_modvector();

            // Reads delta1, delta2 and so on from the masses section until the first empty value.
            // The second comma-separated field is the title looked up in the map, and unknown
            // titles are skipped. Example: a value "x,Title" looks up "Title".
            int iIndex = 0;
            while (true)
            {
                string sIndex = string.Format("delta{0}", ++iIndex);
                string s = Mascotresfile.getSectionValueStr(ms_mascotresfile.section.SECTION_MASSES, sIndex);
                if (s.Length == 0)
                {
                    break;
                }

                string[] fields = s.Split(',');
                string description = fields[1];

                if (umodModifications.ContainsKey(description))
                {
                    VariableModifications.appendModification(umodModifications[description].Value);
                }
            }

            // Fixed modifications are read the same way from FixedMod1, FixedMod2 and so on.
            FixedModifications = new ms_modvector();

            iIndex = 0;
            while (true)
            {
                string sIndex = string.Format("FixedMod{0}", ++iIndex);
                string s = Mascotresfile.getSectionValueStr(ms_mascotresfile.section.SECTION_MASSES, sIndex);
                if (s.Length == 0)
                {
                    break;
                }

                string[] fields = s.Split(',');
                string description = fields[1];

                if (umodModifications.ContainsKey(description))
                {
                    FixedModifications.appendModification(umodModifications[description].Value);
                }
            }

            return ok;

        }



        private Boolean determineIfPeaklistsNeedOffset()
        {
            // Decides whether query peak-list indexes must be corrected for separate per-charge
            // peak lists. SQ searches need no correction.
            if (this.IsSQ)
            {
                return false;
            }

            Boolean ok = true;
            // A merged search checks each sub-file (1-based). The first file of MDRO version 2.6
            // or newer with one peak list per precursor charge answers true at once.
            if (this.IsMergedSearch())
            {
                for (int i = 1; i <= Mascotresfile.getNumberOfResfiles(); i++)
                {
                    bool? isNewVersion = Mascotresfile.getResfile(i).IsMDROVersionNewThanOrTheSame(2, 6);
                    ok &= isNewVersion == true;
                    if (isNewVersion == true
                        && Mascotresfile.getResfile(i).IsSinglePeakListPerPrecursorCharge() == true)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // A single file answers from the same two facts.
                ok = Mascotresfile.IsMDROVersionNewThanOrTheSame(2, 6) == true;
                if (ok && Mascotresfile.IsSinglePeakListPerPrecursorCharge() == true)
                {
                    return true;
                }
            }
            // If every file is 2.6 or newer but none has one peak list per charge, no correction
            // is needed.
            if (ok)
            {
                return false;
            }

            // Older results are scanned query by query under a progress item titled with the
            // search title, or a generic label.
            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1,
                string.Format(PurifierRes.IDS_OPENING,
                    (Title.IsNullOrWhiteSpace() ? "Mascot Search Result" : Title))))
            {
                int numQueries = Mascotresfile.getNumQueries();
                short percentageold = 0;
                short percentage = 0;

                // Progress is updated only when the integer percentage changes. Example: 400
                // queries give 0.25 per query, so the bar moves every fourth query.
                double percent = 100.0 / numQueries;

                for (int i = 1; i <= numQueries; i += 1)
                {
                    // A query without a peak-list index means no correction.
                    if (new ms_inputquery(Mascotresfile, i).getIndex() == -1)
                    {
                        return false;
                    }

                    string charge = Mascotresfile.getQuerySectionValueStr(i, "charge").ToLower();
                    if (!charge.IsNullOrWhiteSpace())
                    {
                        // A charge listing several values (a comma, "and" or "or") means no
                        // correction. If every query passes, correction is required.
                        if (charge.Contains(",") || charge.Contains("and") || charge.Contains("or"))
                        {
                            progress.UpdateProgress(1, 100, 100, false, "", ProgressStatus.RunningNoCancel);
                            return false;
                        }
                    }
                    percentage = (short)(percent * i);
                    if (percentage != percentageold)
                    {
                        percentageold = percentage;
                        progress.UpdateProgress(1, percentage, percentage, false, "", ProgressStatus.RunningNoCancel);
                    }
                }
            }
            return true;
        }

        public IEnumerable<PurifierProteinMascot> AnchorProteins()
        {
            // Lazily yields every family member of every hit, with hits and members counted from
            // 1. Nothing is yielded when the search is not loaded or the hit count is unknown.
            if (this.Loaded && this.ProteinsManager.NumberOfHits != null)
            {

                for (int p = 1, end = this.ProteinsManager.NumberOfHits.Value; p <= end; p++)
                {
                    var familyCount = ProteinsManager.GetNumberOfFamilyMembers(p);
                    for (int f = 1; f <= familyCount.Value; f++)
                    {
                        yield return ProteinsManager.GetProtein(p, f);
                    }
                }
            }
        }

        public void Unload(Boolean reloading = false)
        {
            // Releases quantitation, summaries, config objects, managers and the result file, then
            // resets the load state.
            if (QuantitationResults != null)
            {
                QuantitationResults.Unload(true);
            }

            if (ProteinSummary != null)
            {
                ProteinSummary.Dispose();
            }
            if (PeptideSummary != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "PeptideSummary");
                PeptideSummary.Dispose();
            }
            if (UmodConfigFile != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "UmodConfigFile");
                UmodConfigFile.Dispose();
            }
            if (Masses != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "Masses");
                Masses.Dispose();
            }
            if (EnzymeFile != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "EnzymeFile");
                EnzymeFile.Dispose();
            }

            if (TaxonomyFile != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "TaxonomyFile");
                TaxonomyFile.Dispose();
            }

            // Unlike Dispose, the managers are disposed once and the field is then cleared
            // directly, skipping the setter's own dispose.
            if (peptidesManager_ != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "PeptidesManager");
                PeptidesManager.Dispose();
                PeptidesManager = null;
            }

            if (proteinsManager_ != null)
            {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "ProteinsManager");
                proteinsManager_.Dispose();
                proteinsManager_ = null;
            }

            if (Mascotresfile != null)
            {
                // The cache name is kept before disposal so SaveToProjectFile can still store that
                // cache.
                resfileCache_ = Mascotresfile.getCacheFileName();

                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "Mascotresfile");
                Mascotresfile.Dispose();
            }

            // Setting null goes through the setter and raises PropertyChanged, but the method
            // object itself is not disposed here.
            if (quantMethod_ != null)
            {
                QuantitationMethod = null;
            }

            // The cached type flags and Any* fields are not reset, so they keep describing the
            // last opened result.
            this.Loaded = false;
            IsLoading = false;
            this.Mascotresfile = null;
            this.UmodConfigFile = null;
            this.Masses = null;
            this.EnzymeFile = null;
            this.TaxonomyFile = null;
            this.ProteinSummary = null;
            this.PeptideSummary = null;
            // A reload keeps Statuses from the last extraction.
            if (!reloading)
            {
                this.Statuses = null;
            }
            // The error handler is recreated if missing and then cleared, so an unloaded search
            // reads as valid.
            if (errorHandler_ == null)
            {
                errorHandler_ = new ErrorHandlerImpl();
            }

            errorHandler_.clearAllErrors();
        }

        /// <summary>
        /// Convenience method for getting the observed charge for a query.
        /// </summary>
        /// <param name="query">the index number of the mass/query to check.</param>
        /// <returns>Returns the observed charge if successful, otherwise null.</returns>
        public int? GetObservedCharge(int query)
        {
            if (Loaded)
            {
                // Values of -100 or lower are treated as failure. The result file's errors are
                // then cleared and null is returned.
                int charge = Mascotresfile.getObservedCharge(query);
                if (charge > -100)
                {
                    return charge;
                }
                else
                {
                    Mascotresfile.clearAllErrors();
                }
            }
            return null;
        }
        /// <summary>
        /// Convenience method for getting the observed Mr value for a query.
        /// </summary>
        /// <param name="query">the index number of the mass/query to check.</param>
        /// <returns>Returns the observed Mr if successful, otherwise null.</returns>
        public double? GetObserverMass(int query)
        {
            // Queries are 1-based and checked against the query count. Non-positive masses are
            // treated as failure, and the result file's errors are cleared.
            if (Loaded && query >= 1 && query <= Mascotresfile.getNumQueries())
            {
                double result = Mascotresfile.getObservedMass(query);
                if (result > 0)
                {
                    return result;
                }
                else
                {
                    Mascotresfile.clearAllErrors();
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience method for getting the observed mass value for a query.
        /// </summary>
        /// <param name="query">the index number of the mass/query to check.</param>
        /// <returns>Returns the observed mass value if successful, otherwise null.</returns>
        public double? GetObservedMrValue(int query)
        {
            // Same rules as GetObserverMass, using msparser's observed Mr value.
            if (Loaded && query >= 1 && query <= Mascotresfile.getNumQueries())
            {
                double result = Mascotresfile.getObservedMrValue(query);
                if (result > 0)
                {
                    return result;
                }
                else
                {
                    Mascotresfile.clearAllErrors();
                }
            }
            return null;
        }

        public PeakList GetPeakListForPeptide(ms_peptide peptide)
        {
            // The peak list is found through the peptide's query number.
            if (Loaded)
            {
                int query = peptide.getQuery();
                return GetPeakListForQuery(query);
            }
            return null;
        }
        /// <summary>
        /// This method now returns the ms spectra data as it can be used for peak aquisition as well, and
        /// should provide the same behaviour.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public PeakList GetPeakListForQuery(int query)
        {

            try
            {
                // First the peptide manager is asked for a (project, peak list) index pair.
                // Otherwise the index is rebuilt from the result file.
                PeakList peakList = null;

                {

                    Tuple<int, int> projectPeaklistIndex;
                    if (PeptidesManager.GetQueryPeakListIndex(query, out projectPeaklistIndex))
                    {
                        // Peak lists are read with second index 1.
                        peakList = ProjectManager.GetProject(projectPeaklistIndex.Item1).PeakLists[projectPeaklistIndex.Item2, 1];
                    }
                }

                //Need to build the peaklist using the available Mascot parameters
                if (peakList == null && Mascotresfile != null)
                {
                    string tempStr = Mascotresfile.getQuerySectionValueStr(query, "index");
                    int index = -1;
                    // The query's index field is used when present.
                    if (!String.IsNullOrWhiteSpace(tempStr))
                    {
                        index = Mascotresfile.getQuerySectionValueInt(query, "index");
                    }
                    else
                    {
                        // Otherwise the number before ": " in the URL-unescaped title is used. A
                        // title without ": " makes Substring throw, which is rethrown below.
                        tempStr = Mascotresfile.getQuerySectionValueStr(query, "title");
                        if (!String.IsNullOrWhiteSpace(tempStr))
                        {
                            tempStr = tempStr.URLUnescape();
                            // Example: a title beginning "12: " gives 11 here and 12 after the
                            // increment below, the same as an index field of 11.
                            index = tempStr.Substring(0, tempStr.IndexOf(": ")).ToInt(0);
                            index--;
                        }
                    }

                    if (index >= 0)
                    {
                        index++; //peaklist index is 1 based unlike title index
                        IProject searchProject = null;
                        // In an independent multi-file project the source file id of the query,
                        // counted from 1, picks the project; otherwise the first project is used.
                        if (ProjectManager.IsIndependentMultifile)
                        {
                            int srcQuery;
                            int srcFileId;
                            Mascotresfile.getSrcQueryAndFileIdForMultiFile(query, out srcQuery, out srcFileId);
                            searchProject = ProjectManager.Projects[srcFileId - 1];
                        }
                        else
                        {
                            searchProject = ProjectManager.Projects[0];
                        }
                        // Results that store one peak list per precursor charge have their index
                        // corrected by the project's peak lists.
                        if (IsPeakListIndexCorrectionRequired)
                        {
                            index = searchProject.PeakLists.CorrectPeakListIndexForSeparateMultiPrecursorCharges(index);
                        }
                        peakList = searchProject.PeakLists[index, 1];
                    }
                }

                return peakList;
            }
            catch (Exception e)
            {
                // Any exception is rethrown as a purifier exception.
                throw e.ToPurifierException();
            }
        }

        internal String GetTempFilename()
        {
            // Sub-searches take temporary file names from their sub-project, others from the
            // project manager.
            if (IsSubSearch)
            {
                return ProjectManager.GetProject(ProjectIndex).GetTempFileName();
            }
            else
            {
                return ProjectManager.GetTempFileName();
            }
        }

        private bool doPeptideSummaryLoad(Boolean cachingRequired, out Boolean cancelled)
        {
            // Builds the peptide summary and retries in three cases: after a corrupt cache, after
            // a changed FDR threshold, and once more when a cache had to be created.
            Boolean ok = true;
            cancelled = false;

            // If caching is required or no result file is open, the file is reopened without its
            // cache and with progress before the summary is built.
            if (cachingRequired || Mascotresfile == null)
            {
                if (Mascotresfile != null)
                {
                    Mascotresfile.Dispose();
                }
                Mascotresfile = null;
                ok = loadResFiles(out cancelled, false, true);

                if (cancelled)
                {
                    return false;
                }
            }

            if (ok)
            {
                // A cancelled build returns false at once.
                if (!loadPeptideSummary(out cancelled))
                {
                    if (cancelled)
                    {
                        return false;
                    }
                    // A corrupt CDB cache, when no caching was expected, is recovered by deleting
                    // the cache file and calling this method again with caching required. This
                    // happens only if the cache file exists.
                    if (getLastError() == (int)ErrorCodes_e.ERR_CORRUPT_CDB_CACHE_FILE &&
                        cachingRequired == false)
                    {
                        // Try to recover.  Delete the cache file and re-do
                        // Sometime mascot server reports big nr and fails to generate peptide summary cache even
                        // it was requested as being returned as was required. Ideally it shouldnt of been returned in the
                        // XML if it failed to create it, but it was creating a full XML file before it started sending
                        // so blames the serverside code so after a previous clean up job or high server load when requested it
                        // was missing/couldnt be created hence correctly returned as empty.
                        String cache = getPeptideSummaryCacheFilename();
                        if (File.Exists(cache))
                        {
                            ErrorCodes_e.ERR_CORRUPT_CACHE_FILE.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, cache);
                            PeptideSummary.Dispose();
                            Mascotresfile.Dispose();
                            File.Delete(cache);
                            clearAllErrors();
                            // The disposed summary and result file are replaced by the recursive
                            // call, which reopens the file.
                            return doPeptideSummaryLoad(true, out cancelled);
                        }
                    }
                    return false;
                }
                // When the FDR threshold has not been calculated yet, it is computed from the
                // summary just built.
                if (TargetFDR != null)
                {
                    if (!TargetFDR.CalculatedPValue.HasValue)
                    {
                        ////This value is computed using the existing peptide summary.
                        var origSignificanceThreshold = SearchDisplaySettings.SignificanceThreshold;
                        // If the calculated p value differs from the threshold the summary was
                        // built with, the summary is rebuilt with a fresh cache decision.
                        if (TargetFDR.CalculateThreshold(this))
                        {
                            //need to reload if the p value changes
                            if (origSignificanceThreshold != TargetFDR.CalculatedPValue)
                            {
                                Boolean cachingRequired2 = willCreateCache();
                                return doPeptideSummaryLoad(cachingRequired2, out cancelled);
                            }
                        }
                    }
                }

                // After a cache-building pass, the summary and result file are disposed and
                // reopened with cache enabled, and the summary is built again from the new cache.
                if (cachingRequired)
                {
                    PeptideSummary.Dispose();
                    Mascotresfile.Dispose();
                    PeptideSummary = null;
                    Mascotresfile = null;

                    ok = loadResFiles(out cancelled);

                    if (cancelled)
                    {
                        return false;
                    }

                    if (ok)
                    {
                        if (!loadPeptideSummary(out cancelled))
                        {
                            ok = false;
                        }
                        if (cancelled)
                        {
                            return false;
                        }
                    }

                }
            }
            // A missing result file at this point counts as failure.
            if (Mascotresfile == null & ok)
            {
                ok = false;
            }

            // An invalid result file adds a fatal msparser error unless the load was cancelled.
            if (!cancelled && Mascotresfile != null)
            {
                if (!Mascotresfile.isValid())
                {
                    ok = false;
                    addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                }
            }

            if (cancelled && ok)
            {
                ok = false;
            }

            return ok;
        }

        private Boolean loadPeptideSummary(out Boolean cancelled)
        {
            ms_mascotresults_params mascotResultsParams = null;

            cancelled = false;

            // Creates an ms_peptidesummary and runs createSummary on a BackgroundWorker while this
            // thread waits in MSUtils.WaitForPeptideSummary, which also reports cancellation.
            if (isDisplaySettingsSet)
            {
                // Percolator needs a percolator cache file. Without one, percolator is switched
                // off in the display settings.
                if (SearchDisplaySettings.IsPercolator)
                {
                    handlePercolator();
                    if (string.IsNullOrEmpty(PercolatorCacheFile))
                    {
                        SearchDisplaySettings.IsPercolator = false;
                    }
                }

                // Intact cross-link results force integrated cross-link display and family
                // grouping in the display settings.
                if (HasIntactCrossLinkResults == true && !SearchDisplaySettings.IsCrosslinkingIntegrated)
                {
                    SearchDisplaySettings.IsCrosslinkingIntegrated = true;
                    if (SearchDisplaySettings.ProteinGrouping != MascotSearchDisplaySettings.ProteinGrouping_e.Family)
                    {
                        SearchDisplaySettings.ProteinGrouping = MascotSearchDisplaySettings.ProteinGrouping_e.Family;
                    }
                }

                var prms = SearchDisplaySettings.Parameters;
                mascotResultsParams = prms;

                // A negative maximum hit count is replaced by REPORT from the search parameters.
                if (prms.getMaxHitsToReport() < 0)
                {
                    prms.setMaxHitsToReport(Mascotresfile._params().getREPORT());
                }

                // At INT5 log level the summary flags and thresholds are logged before the summary
                // is built.
                if (MsParserExtensionMethods.IsLogLevelSet(this.ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.INT5, ms_loggingmonitor.Source_e.CONTEXT_API))
                {
                    StringBuilder str = new StringBuilder();

                    str.Append("Flags1=" + prms.getFlags() + ",");
                    str.Append(",Flags2=" + prms.getFlags2());
                    str.Append(",Ignore Ions Score Below=" + prms.getIgnoreIonsScoreBelow());
                    str.Append(",Max Hits=" + prms.getMaxHitsToReport());
                    str.Append(",Min Len in Peptide Summary=" + prms.getMinPepLenInPeptideSummary());
                    str.Append(",Min probability=" + prms.getMinProbability());
                    str.Append(",IsPercolator=" + SearchDisplaySettings.IsPercolator);
                    str.Append(",Error tol?=" + SearchDisplaySettings.IsDisplayErrorTolPeptides);
                    MsParserExtensionMethods.logMessage(this.ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.INT5,
                        ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.DB3_SEARCH_DISPLAY_SETTINGS,
                        ErrorCodes_e.DB3_SEARCH_DISPLAY_SETTINGS.GetErrorString(str.ToString()));
                }
                // Any previous summary is disposed before a new one is created.
                if (PeptideSummary != null)
                {
                    PeptideSummary.Dispose();
                    PeptideSummary = null;
                }

                PeptideSummary = new ms_peptidesummary(Mascotresfile, prms);

            }
            else
            {
                // Without display settings, the settings stored in DataSearch are used. Cross-link
                // integration is switched on there when intact cross-link results exist.
                if (PeptideSummary != null)
                {
                    PeptideSummary.Dispose();
                    PeptideSummary = null;
                }

                var settings = new MascotSearchDisplaySettings(DataSearch);

                if (HasIntactCrossLinkResults == true && !settings.IsCrosslinkingIntegrated)
                {
                    settings.IsCrosslinkingIntegrated = true;
                }

                mascotResultsParams = settings.Parameters;

                PeptideSummary = new ms_peptidesummary(Mascotresfile, mascotResultsParams);
            }

            // An invalid result file after construction stops here, before the background build.
            if (Mascotresfile == null || !Mascotresfile.isValid())
            {
                return false;
            }

            // Catch the CDB error due to cache file generation failure which is most
            // likely due to one or more of the Mascot services being suspended.
            for (int i = 1; i <= Mascotresfile.getNumberOfErrors(); i += 1)
            {
                // Error number 40 in the result file's 1-based error list is treated as a CDB
                // cache failure. It ends the load with ERR_CORRUPT_CDB_CACHE_FILE, which
                // doPeptideSummaryLoad can recover from.
                if (Mascotresfile.getErrorNumber(i) == 40) //CDB Error
                {
                    addError(ErrorCodes_e.ERR_CORRUPT_CDB_CACHE_FILE, Mascotresfile.getErrorString(i));
                    return false;
                }
            }

            // start a background thread to create the peptide summary

            BackgroundWorker bw = new BackgroundWorker();
            // what to do in the background thread
            bw.DoWork -= bw_CreatePeptideSummary;
            // Removing the handler before adding it leaves exactly one subscription on this
            // worker.
            bw.DoWork += bw_CreatePeptideSummary;

            // The worker sets threadCompleted once createSummary returns, and the wait below
            // watches it together with the progress pump.
            LockableValue<bool> threadCompleted = new LockableValue<bool>(false);

            bw.RunWorkerAsync(threadCompleted);

            cancelled = false;

            // we don't really know how long a mascot search for huge database would take, tests suggest 18 mins for one with 170 Mio proteins! so need to be able to support that.

            MSUtils.WaitForPeptideSummary(PeptideSummary, threadCompleted, out cancelled, ProjectManager.ProgressPump);

            if (cancelled)
            {
                return false;
            }

            // Keeps the parameters object reachable until the summary build has finished with it.
            GC.KeepAlive(mascotResultsParams);

            // Success also requires the result file to be still open and valid after the build.
            return Mascotresfile != null && Mascotresfile.isValid();
        }
        private void bw_CreatePeptideSummary(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. createSummary is skipped if the summary or result file is
            // missing or invalid.
            if (PeptideSummary != null && Mascotresfile != null && Mascotresfile.isValid())
            {
                PeptideSummary.createSummary();
            }

            // Completion is signalled in every case so the waiting thread can move on.
            if (e.Argument != null && e.Argument is LockableValue<bool>)
            {
                (e.Argument as LockableValue<bool>).Value = true;
            }
        }

        private void handlePercolator()
        {
            // Percolator is configured only for a single result file. Features and the
            // retention-time option come from the configured dat file, or from DistillerData when
            // none is configured.
            if (SearchDisplaySettings.IsPercolator && Mascotresfile.getNumberOfResfiles() == 1)
            {
                ms_datfile df = ProjectManager.MascotConfigFiles.DatFile != null ? ProjectManager.MascotConfigFiles.DatFile : ProjectManager.DistillerData.getDatfile();
                Mascotresfile.setPercolatorFeatures(df.getMascotOptions().getPercolatorFeatures(), "",
                    df.getMascotOptions().isPercolatorUseRT());

                // The cache is split into target and decoy files once: only when the cache file
                // exists and no target or decoy name is known yet.
                if (!string.IsNullOrEmpty(PercolatorCacheFile) && File.Exists(PercolatorCacheFile) &&
                    string.IsNullOrEmpty(percolatorDecoyFile_) && string.IsNullOrEmpty(percolatorTargetFile_))
                {
                    VectorString fileNames = Mascotresfile.getPercolatorFileNames();
                    if (fileNames.Count > 0)
                    {
                        // Entries 1 and 2 of the reported names are used as the target and decoy
                        // file names.
                        percolatorTargetFile_ = fileNames[1];
                        percolatorDecoyFile_ = fileNames[2];

                        extractPercolatorTargetAndDecoy();
                    }
                }
            }
        }

        private void extractPercolatorTargetAndDecoy()
        {
            try
            {
                // Old target and decoy files are deleted first, because OpenWrite does not
                // truncate an existing file.
                if (File.Exists(percolatorDecoyFile_))
                {
                    File.Delete(percolatorDecoyFile_);
                }

                if (File.Exists(percolatorTargetFile_))
                {
                    File.Delete(percolatorTargetFile_);
                }

                using (TextReader reader = new StreamReader(File.OpenRead(this.PercolatorCacheFile)))
                {
                    // The first line is kept as a marker, and any later line equal to it is
                    // dropped.
                    string sXml = reader.ReadLine();

                    const string targetXmlTag = "name=\"target.pop\"";
                    const string decoyXmlTag = "name=\"decoy.pop\"";

                    TextWriter writer = null;

                    using (TextWriter targetWriter = new StreamWriter(File.OpenWrite(percolatorTargetFile_)))
                    {
                        using (TextWriter decoyWriter = new StreamWriter(File.OpenWrite(percolatorDecoyFile_)))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (!string.IsNullOrEmpty(line) && !line.Equals(sXml))
                                {
                                    // A line containing the target.pop or decoy.pop name switches
                                    // the output file. Other non-empty lines go to the current
                                    // file with "\n" appended. Example: lines H, target marker, a,
                                    // decoy marker, b put a in the target file and b in the decoy
                                    // file.
                                    if (line.Contains(targetXmlTag))
                                    {
                                        writer = targetWriter;
                                    }
                                    else if (line.Contains(decoyXmlTag))
                                    {
                                        writer = decoyWriter;
                                    }
                                    else
                                    {
                                        writer.Write(string.Format("{0}\n", line));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged twice (message, then stack), and the percolator file names
                // are cleared so loadPeptideSummary switches percolator off.
                var pait = new PurifierApiInternalException(e);
                MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                                                    ms_loggingmonitor.Source_e.CONTEXT_API, (int)pait.ErrorCode,
                                                    pait.Message);
                MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                                                    ms_loggingmonitor.Source_e.CONTEXT_API, (int)pait.ErrorCode,
                                                    pait.StackTrace);
                percolatorTargetFile_ = null;
                percolatorDecoyFile_ = null;
                PercolatorCacheFile = null;
                if (File.Exists(percolatorDecoyFile_))
                {
                    File.Delete(percolatorDecoyFile_);
                }

                if (File.Exists(percolatorTargetFile_))
                {
                    File.Delete(percolatorTargetFile_);
                }
            }
        }

        private void extractPercolatorCacheFile()
        {
            try
            {
                // Merged searches have no percolator cache extracted.
                if (this.IsMergedSearch())
                {
                    //will not extract percolator cache file from merged search stream.
                    return;
                }
                else
                {
                    // Rover stream 40960 plus SearchId of the first project is copied to a .pcl
                    // file named after the first extracted result path under the project cache
                    // path.
                    var ioStream = ProjectManager.Projects[0].MdroProject.OpenStream(1,
                        mdroapi.mdroProjectStm_e.mdroProjectStmRover,
                        (40960 + SearchId));
                    string percolatorCacheFilepath = Path.Combine(ProjectCachePath, ExtractedResultFilePaths[0] + ".pcl");
                    ioStream.SaveToFile(percolatorCacheFilepath, true);
                    ioStream.Close();
                    // PercolatorCacheFile is set only after a successful copy.
                    PercolatorCacheFile = percolatorCacheFilepath;
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // A missing stream is expected. It is logged only at INT1 detail level; other COM
                // errors are logged as errors.
                if (e.HResult == (int)mdroapi.MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND)
                {
                    if (MsParserExtensionMethods.IsLogLevelSet(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.INT1, ms_loggingmonitor.Source_e.CONTEXT_PARSER))
                    {
                        //Don't show an error if we know percolator stream doesnt exist
                        ErrorCodes_e.DB1_NO_PERCOLATOR_RESULTS.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_PARSER);
                    }
                }
                else
                {

                    MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                                                        ms_loggingmonitor.Source_e.CONTEXT_PARSER, e.HResult, e.Message);
                }
            }
            catch (Exception ex)
            {
                // Other failures are logged, and the load carries on without percolator data.
                var pait = new PurifierApiInternalException(ex);
                MsParserExtensionMethods.logMessage(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.ERROR,
                                                    ms_loggingmonitor.Source_e.CONTEXT_API, (int)pait.ErrorCode,
                                                    pait.Message);
            }
        }

        private Boolean loadResFiles(out Boolean cancelled, Boolean useCache = true, Boolean showProgress = false)
        {
            // Opens the extracted result files as one ms_mascotresfile: the first file creates it
            // and the rest are appended. The cached search-type flags are then set.
            cancelled = false;

            if (MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.INT1, ms_loggingmonitor.Source_e.CONTEXT_API))
            {
                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.INT1,
                    ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.DB1_CREATING_RESFILE,
                    ErrorCodes_e.DB1_CREATING_RESFILE.GetErrorString(Title, useCache ? " Using cache file." : string.Empty));
            }
            Boolean ok = true;
            // An empty path list is filled first, from NewSearchDetails for a new search or by
            // extraction otherwise.
            if (IsNewSearch)
            {
                if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                {
                    ExtractedResultFilePaths = NewSearchDetails.ResultFiles;
                }
            }
            else
            {
                if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                {
                    ok = ExtractResultFiles() && ExtractedResultFilePaths.Count > 0 && File.Exists(ExtractedResultFilePaths[0]);
                }
            }

            if (ok)
            {
                // With showProgress the work is reported in up to three tasks, and the user may
                // cancel.
                PurifierProgressWrapper progress = showProgress ? new PurifierProgressWrapper(1, TaskNames.TASK_OPENSEARCHRESULT, true) : null;

                try
                {
                    // A single file shows indeterminate progress; several files show per-file
                    // progress.
                    if (progress != null && ExtractedResultFilePaths.Count == 1)
                    {
                        progress.UpdateProgressIndeterminate("", ProgressStatus.RunningNoCancel);
                    }

                    short percentage = 0;
                    int index = 0;
                    foreach (String path in ExtractedResultFilePaths)
                    {

                        if (progress != null && ExtractedResultFilePaths.Count > 1)
                        {
                            progress.SetJobInfo(string.Format(PurifierRes.IDS_APPENDING_RESULT_FILE, Path.GetFileNameWithoutExtension(path)));
                        }

                        // A missing file stops the loop. The error is recorded only under the
                        // search toolbox, but ok becomes false in every case.
                        if (!System.IO.File.Exists(path))
                        {
                            if (PurifierApiEnvironment.IsSearchToolbox)
                            {
                                addError(ErrorCodes_e.ERR_FILE_MISSING, path);
                            }
                            ok = false;
                            break;
                        }

                        // Only the first file creates the result file; later ones are appended.
                        if (Mascotresfile == null)
                        {
                            //We now derive create timestamp from Rover derived date. Appending other result files did not require the same diff fix

                            Int64 timestampSecondsUTC = ms_distiller_data.getDistillerResfileTimestamp();
                            // The first file's write time is set to the Distiller timestamp before
                            // opening. This matches extractResfileCache, so the cache name
                            // msparser derives matches an extracted cache.
                            DateTime deriveDateTime = new DateTime(1970, 1, 1).AddSeconds(timestampSecondsUTC);

                            System.IO.File.SetLastWriteTimeUtc(path, deriveDateTime);

                            // At INT3 log level with a single cached file, the cache file that
                            // will be created is logged.
                            if (MsParserExtensionMethods.IsLogLevelSet(ProjectManager.getLoggingMonitor(), ms_loggingmonitor.Level_e.INT3, ms_loggingmonitor.Source_e.CONTEXT_API) && useCache && ExtractedResultFilePaths.Count == 1)
                            {
                                string cacheFilename = null;
                                if (ms_mascotresfile.willCreateCache(path, 1, ProjectManager.ProjectCachePath, ref cacheFilename))
                                {
                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.INT3,
                                ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.DB1_CREATING_RESFILE_CACHE,
                                $"ms_mascotresfile cache '{cacheFilename}' will be created");
                                }
                            }

                            // The progress object is created once and cleared on later opens.
                            if (this.resfileProgress_ == null)
                            {
                                this.resfileProgress_ = new ms_progress_info();
                            }
                            else
                            {
                                this.resfileProgress_.clear();
                            }

                            LockableValue<bool> createResfileCompleted = new LockableValue<bool>(false);
                            // For single projects a background task reports progress from
                            // resfileProgress_ until createResfileCompleted is set.
                            if (ProjectManager.ProjectType != quasanix.msquantlib.QuantlibProject.PRJ_TYPE.TYPE_MULTIPLE)//Can't do progress report for multiple projects as the inner work is done by mp tasks
                            {
                                Task.Factory.StartNew(() =>
                                    this.resfileProgress_.MonitorProgressInfo(createResfileCompleted, true, PurifierRes.IDS_OPENING_RESULT_FILE, TaskNames.TASK_OPENSEARCHRESULT));
                            }

                            try
                            {
                                // useCache maps to the cache flag 1 or 0.
                                Mascotresfile = new ms_mascotresfile(path, 0, "<!-- %d seconds -->\n",
                                    ((useCache) ? 1U : 0U), ProjectManager.ProjectCachePath, ProjectManager.XmlSchemaPath,
                                    this.resfileProgress_);
                            }
                            finally
                            {
                                // Set in finally so the progress monitor stops even if
                                // construction throws.
                                createResfileCompleted.Value = true;
                            }
                            // An invalid result file adds a fatal msparser error and stops the
                            // loop.
                            ok = Mascotresfile.isValid();
                            if (!ok)
                            {
                                addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                                break;
                            }
                        }
                        else
                        {
                            var check = Mascotresfile.appendResfile(path);
                            // appendResfile returning 0 is treated as failure.
                            if (ok && check == 0)
                            {
                                ok = false;
                                addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                                break;
                            }
                        }
                        index++;

                        if (progress != null && ExtractedResultFilePaths.Count > 1)
                        {
                            // Example: 4 files give 25, 50, 75 and 100 percent.
                            percentage = (short)((100.0 / ExtractedResultFilePaths.Count) * index);

                            progress.UpdateProgress(1, percentage, percentage, false, "", ProgressStatus.RunningHideCancel);
                        }

                        // Cancellation is checked after each file. The result file is disposed and
                        // false returned, and the finally block sets cancelled.
                        if (progress != null && progress.IsCancelRequested())
                        {
                            Mascotresfile.Dispose();
                            Mascotresfile = null;
                            return false;
                        }
                    }

                    if (progress != null && ExtractedResultFilePaths.Count > 1)
                    {
                        progress.SetJobInfo(string.Empty);
                    }

                    // An invalid combined result file is disposed and reported as a fatal error.
                    if (Mascotresfile != null && !Mascotresfile.isValid())
                    {
                        addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, new object[] { Mascotresfile.getLastErrorString(), Mascotresfile.getLastError() });
                        ok = false;
                        Mascotresfile.Dispose();
                        Mascotresfile = null;
                    }
                    else
                    {
                        if (progress != null)
                        {
                            // The four type flags are cached as steps of task 2, with cancellation
                            // checked between them.
                            progress.UpdateProgress(2, 00, 0, false, "", ProgressStatus.Running);
                        }

                        IsErrorTolerant = Mascotresfile.isErrorTolerant();

                        if (progress != null)
                        {
                            progress.UpdateProgress(2, 25, 0, false, "", ProgressStatus.Running);

                            if (progress.IsCancelRequested())
                            {
                                Mascotresfile.Dispose();
                                Mascotresfile = null;
                                return false;
                            }
                        }
                        IsMSMS = Mascotresfile.isMSMS();

                        if (progress != null)
                        {
                            progress.UpdateProgress(2, 50, 0, false, "", ProgressStatus.Running);

                            if (progress.IsCancelRequested())
                            {
                                Mascotresfile.Dispose();
                                Mascotresfile = null;
                                return false;
                            }
                        }

                        IsPMF = Mascotresfile.isPMF();

                        if (progress != null)
                        {
                            progress.UpdateProgress(2, 75, 0, false, "", ProgressStatus.Running);

                            if (progress.IsCancelRequested())
                            {
                                Mascotresfile.Dispose();
                                Mascotresfile = null;
                                return false;
                            }
                        }
                        IsSQ = Mascotresfile.isSQ();

                        if (progress != null)
                        {
                            progress.UpdateProgress(2, 100, 0, false, "", ProgressStatus.Running);

                            if (progress.IsCancelRequested())
                            {
                                Mascotresfile.Dispose();
                                Mascotresfile = null;
                                return false;
                            }
                        }

                        if (progress != null)
                        {
                            progress.UpdateProgress(3, 00, 0, false, "", ProgressStatus.Running);
                        }
                    }
                    // A last cancellation check after the flags also disposes the result file.
                    if (progress != null && progress.IsCancelRequested())
                    {
                        Mascotresfile.Dispose();
                        Mascotresfile = null;
                        return false;
                    }
                }
                finally
                {
                    // cancelled is set from the progress item before it is released, so every
                    // cancel path reports it.
                    if (progress != null && progress.IsCancelRequested())
                    {
                        cancelled = true;
                    }
                    if (progress != null)
                    {
                        progress.Dispose();
                        progress = null;
                    }
                }
            }

            return ok;
        }

        private void cacheAnyFields(PurifierProgressWrapper progress = null)
        {
            // Scans queries 1 to n once to set the four Any* flags. The loop only ever sets a flag
            // to true; flags still null at the end become false.
            int numQueries = Mascotresfile.getNumQueries();
            short percentageold = 0;
            short percentage = 0;

            for (int q = 1; q <= numQueries; q += 1)
            {
                // If we find one with mass values we know MSMS search
                if (anyMSMS_ != true && Mascotresfile.getQuerySectionValueInt(q, "num_vals") > 0)
                {
                    // A query with mass values (num_vals above 0) marks MS/MS.
                    AnyMSMS = true;
                }

                // A query with no values and no seq1, comp1, Tag1 or Etag1 entry marks PMF.
                if (anyPMF_ != true && Mascotresfile.getQuerySectionValueInt(q, "num_vals") == 0 &&
                    Mascotresfile.getQuerySectionValueStr(q, "seq1").IsNullOrWhiteSpace() &&
                    Mascotresfile.getQuerySectionValueStr(q, "comp1").IsNullOrWhiteSpace() &&
                    Mascotresfile.getQuerySectionValueStr(q, "Tag1").IsNullOrWhiteSpace() &&
                    Mascotresfile.getQuerySectionValueStr(q, "Etag1").IsNullOrWhiteSpace())
                {
                    AnyPMF = true;
                }

                // A Seq1 or Comp1 entry marks SQ.
                if (anySQ_ != true)
                {
                    // If we have sequence used we know SQ search.
                    const string seqKey = "Seq1";
                    const string compKey = "Comp1";
                    if ((!Mascotresfile.getQuerySectionValueStr(q, seqKey).IsNullOrWhiteSpace()) ||
                        (!Mascotresfile.getQuerySectionValueStr(q, compKey).IsNullOrWhiteSpace()))
                    {
                        AnySQ = true;
                    }
                }

                // A Tag1 or Etag1 entry marks a tag search.
                if (anyTag_ != true)
                {
                    const string tagKey = "Tag1";
                    const string etagKey = "Etag1";
                    if ((!Mascotresfile.getQuerySectionValueStr(q, tagKey).IsNullOrWhiteSpace()) ||
                        (!Mascotresfile.getQuerySectionValueStr(q, etagKey).IsNullOrWhiteSpace()))
                    {
                        AnyTag = true;
                    }
                }
                // The scan stops early only when all four flags already have values.
                if (anyMSMS_ != null && anyPMF_ != null && anySQ_ != null && anyTag_ != null)
                {
                    break;
                }
                if (progress != null)
                {
                    if (progress.IsCancelRequested())
                    {
                        break;
                    }
                    // Example: 200 queries move progress by 1% every second query.
                    percentage = (short)((q / (double)numQueries) * 100);
                    if (percentage != percentageold)
                    {
                        percentageold = percentage;
                        progress.UpdateProgress(3, percentage, percentage, false, "", ProgressStatus.Running);
                    }
                }
            }

            // Flags never found true default to false, so the getters stop rescanning.
            if (!anyMSMS_.HasValue)
            {
                anyMSMS_ = false;
            }
            if (!anySQ_.HasValue)
            {
                anySQ_ = false;
            }
            if (!anyPMF_.HasValue)
            {
                anyPMF_ = false;
            }
            if (!anyTag_.HasValue)
            {
                anyTag_ = false;
            }
        }

        private bool extractQuantMethod(out ms_quant_method qm)
        {
            // Reads the quantitation method from the first result file in a temporary
            // ms_mascotresfile opened with cache. It reports success when the method has a
            // protocol.
            qm = new ms_quant_method();
            Boolean ok = true;
            // A new search takes its files from its details; a stored search extracts them if the
            // list is empty.
            if (IsNewSearch)
            {
                if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                {
                    ExtractedResultFilePaths = NewSearchDetails.ResultFiles;
                    ok = ExtractedResultFilePaths != null && ExtractedResultFilePaths.Count > 0;
                }
            }
            else
            {
                if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                {
                    ok = ExtractResultFiles() && ExtractedResultFilePaths.Count > 0 && File.Exists(ExtractedResultFilePaths[0]);
                }
            }

            if (ok)
            {
                ok = ExtractedResultFilePaths.Count > 0 && File.Exists(ExtractedResultFilePaths[0]);
            }

            if (ok)
            {
                // The temporary result file is disposed by the using block; only the method and
                // config survive it.
                using (ms_mascotresfile mascotresfile = new ms_mascotresfile(ExtractedResultFilePaths[0], 0, "<!-- %d seconds -->\n", 1,
                    ProjectManager.ProjectCachePath, ProjectManager.XmlSchemaPath))
                {
                    mascotresfile.getQuantitationMethod(qm);
                    ms_quant_configfile config = new ms_quant_configfile();
                    config.appendMethod(qm);
                    // The method is wrapped in a new config file that replaces quantConfigFile_,
                    // and Dispose later releases it.
                    quantConfigFile_ = config;
                }
            }

            return qm != null && qm.getProtocol() != null;
        }
        internal bool SaveToProjectFile(mdroapi.MDROProject project, Boolean saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID, int task = 1, short taskPercentage = 100)
        {
            // Writes this search into the given project container. Progress moves from the item's
            // current percentage to that plus taskPercentage.
            short startPercent = 0;
            if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
            {
                ProjectManager.ProgressPump.TryGetProgressItemPercentageCompleted(progressId, out startPercent);
            }

            if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
            {
                // The progress message says whether the search is being removed or saved.
                ProjectManager.ProgressPump.UpdateProgress(progressId, task, 0, startPercent, false, IsDelete ? "RemovingSearchFromProject".ToResourceMessage(Title) : "SavingSearchToProject".ToResourceMessage(Title), ProgressStatus.RunningNoCancel);
                ProjectManager.ProgressPump.SetJobInfo(progressId, Title);
            }
            {
                try
                {
                    using (MDROProjectStreamHelper mdroStream = new MDROProjectStreamHelper(project))
                    {
                        // A search flagged for deletion has its streams removed on a normal save.
                        // Save-as leaves the streams and only updates quantitation, then reports
                        // success.
                        if (IsDelete)
                        {
                            if (!saveAs) //don't delete the stream when doing save as
                            {
                                // The search-status stream and the Rover streams at 51904, 53248
                                // and 50000 plus SearchId are deleted when present.
                                if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId))
                                {
                                    mdroStream.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId);
                                }

                                if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (51904 + SearchId)))
                                {
                                    mdroStream.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (51904 + SearchId));
                                }

                                if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (53248 + SearchId)))
                                {
                                    mdroStream.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (53248 + SearchId));
                                }

                                if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (50000 + SearchId)))
                                {
                                    mdroStream.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmRover, (50000 + SearchId));
                                }
                                // Quantitation is updated in the sub-project preferences or in
                                // DistillerData; a failure there fails the save.
                                if (QuantitationResults != null)
                                {
                                    if (IsSubSearch)
                                    {
                                        if (!QuantitationResults.UpdateProjectFile(project, ProjectManager.Multiproject.GetSubProjectPreferences(ProjectIndex), saveAs, progressId))
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        if (!QuantitationResults.UpdateProjectFile(project, ProjectManager.DistillerData, saveAs, progressId))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            return true;
                        }
                        else if (!CanLoad) //not able to extract search or deleted from project - no change must have occurred.
                        {
                            // A search that cannot be extracted has nothing new to save, so the
                            // save succeeds without writing.
                            return true;
                        }
                        // originalSettings are the current display settings. searchPrefs rebuilds
                        // the settings as stored, so the two can be compared below.
                        MascotSearchDisplaySettings originalSettings = SearchDisplaySettings;
                        MascotSearchDisplaySettings searchPrefs = null;
                        if (!IsNewSearch)
                        {
                            if (DataSearch != null)
                            {
                                searchPrefs = new MascotSearchDisplaySettings(DataSearch);
                            }
                            else
                            {
                                searchPrefs = new MascotSearchDisplaySettings(ProjectManager.DefaultSearchDisplaySettings);
                            }
                            searchPrefs.UpdateChimericDupes(this);
                        }

                        // Each stream is saved unless one of the checks below turns it off.
                        Boolean saveResultsFile = true, savePeptideCache = true, savePercolatorCache = true,
                        saveMascotResfileCache = true;

                        // we may not always need to save streams particularly if this is a save as and a quant export and/or project is read only

                        long resfileCacheStreamNum = RovFileStreamNamesAndOffsets.RESFILE_CACHE_OFFSET + SearchId;
                        // Stream numbers are the fixed offsets plus SearchId.
                        long peptideCacheStreamNum = RovFileStreamNamesAndOffsets.PEPTIDE_SUMMARY_CACHE_OFFSET + SearchId;
                        long percolatorCacheStreamNum = RovFileStreamNamesAndOffsets.PERCOLATOR_CACHE_OFFSET + SearchId;

                        // For a plain save of a stored search, existing streams are kept: the
                        // result file and result-file cache whenever their streams exist.
                        if (!saveAs && !IsNewSearch)
                        {
                            if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId))
                            {
                                saveResultsFile = false;
                                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                        ms_loggingmonitor.Level_e.INT1,
                                        ms_loggingmonitor.Source_e.CONTEXT_API, (int)ErrorCodes_e.DB1_STREAM_ALREADY_EXISTS,
                                        ErrorCodes_e.DB1_STREAM_ALREADY_EXISTS.GetErrorString(SearchId));
                            }
                            if (saveMascotResfileCache && mdroStream.DoesRoverStreamExist(resfileCacheStreamNum))
                            {
                                saveMascotResfileCache = false;
                            }

                            // An existing stored peptide cache that is not marked stale is kept
                            // when the current display settings match the stored ones.
                            if (!IsDeleteRovPepSumCache && mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, peptideCacheStreamNum))
                            {
                                if (originalSettings.AreDisplaySettingsIdentical(searchPrefs))
                                {
                                    savePeptideCache = false;
                                }
                            }
                            else
                            {
                                savePeptideCache = false;
                                // Otherwise a peptide cache is saved only if a local cache file
                                // exists and there is a peptide summary or MS/MS data.
                                if (PeptideSummary != null || anyMSMS_ == true)
                                {
                                    if (!CacheFile.IsNullOrWhiteSpace() && File.Exists(CacheFile))
                                    {
                                        savePeptideCache = true;
                                    }
                                }
                            }

                            // CachingRequired forces the peptide cache to be saved.
                            if (!savePeptideCache && CachingRequired)
                            {
                                savePeptideCache = true;
                            }

                            // The percolator cache is saved only if no stream exists yet and a
                            // local file exists.
                            if (mdroStream.DoesRoverStreamExist(percolatorCacheStreamNum))
                            {
                                savePercolatorCache = false;
                            }
                            else if (!System.IO.File.Exists(PercolatorCacheFile))
                            {
                                savePercolatorCache = false;
                            }
                        }

                        // For merged searches only the peptide cache and quantitation are saved
                        // here.
                        if (this.IsMergedSearch())
                        {
                            saveResultsFile = false;
                            savePercolatorCache = false;
                            saveMascotResfileCache = false;
                        }

                        if (saveResultsFile)
                        {
                            // An unloaded search extracts its files first. With still no files the
                            // save reports success without writing the result file.
                            if (!Loaded)
                            {
                                if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                                {
                                    if (IsNewSearch)
                                    {
                                        ExtractedResultFilePaths = newSearchDetails_.ResultFiles;
                                    }
                                    else
                                    {
                                        ExtractResultFiles();
                                    }
                                }
                            }

                            if (ExtractedResultFilePaths == null || ExtractedResultFilePaths.Count == 0)
                            {
                                return true; // could not extract results file, but might still be ok
                            }

                            // Any old stream is replaced.
                            if (mdroStream.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId))
                            {
                                mdroStream.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId);
                            }

                            MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), string.Format("Save search {0}", SearchId),
                                    ms_loggingmonitor.Source_e.CONTEXT_API, ms_loggingmonitor.Level_e.DETAIL);

                            // Only the first extracted file is stored, under stream SearchId.
                            mdroStream.SaveFileToStream(ExtractedResultFilePaths[0], mdroapi.mdroProjectStm_e.mdroProjectStmSearchStatus, SearchId, true, "");
                        }

                        // extract mascotresfile cache file if that was loaded
                        if (saveMascotResfileCache)
                        {
                            // The cache name kept by Unload is preferred, then the open result
                            // file's cache. On save-as with neither, the stream is copied out of
                            // the old project through a temporary file registered for deletion.
                            string cachePath = null;

                            if (resfileCache_ != null && !resfileCache_.IsNullOrWhiteSpace() && File.Exists(resfileCache_))
                            {
                                cachePath = resfileCache_;
                            }
                            else if (Mascotresfile != null)
                            {
                                if (File.Exists(Mascotresfile.getCacheFileName()))
                                {
                                    if (mdroStream.DoesRoverStreamExist(resfileCacheStreamNum))
                                    {
                                        mdroStream.DeleteRoverStream(resfileCacheStreamNum);
                                    }
                                    cachePath = Mascotresfile.getCacheFileName();
                                }
                            }
                            else if (saveAs)
                            {
                                using (MDROProjectStreamHelper oldStreams = new MDROProjectStreamHelper(MDROProject))
                                {
                                    if (oldStreams.DoesRoverStreamExist(resfileCacheStreamNum))
                                    {
                                        TemporaryFile tempFile = new TemporaryFile(ProjectManager, ".tmp");
                                        PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempFile);
                                        cachePath = tempFile.FilePath;
                                        oldStreams.ExtractRoverStreamToFile(cachePath, resfileCacheStreamNum);
                                    }
                                }
                            }

                            // Stream write failures are ignored, and the save continues.
                            if (!cachePath.IsNullOrWhiteSpace() && File.Exists(cachePath))
                            {
                                try
                                {
                                    mdroStream.SaveFileToRoverStream(cachePath, resfileCacheStreamNum, true, "");
                                }
                                catch { }
                            }
                        }

                        if (savePeptideCache)
                        {
                            // Peptide cache: on save-as with no local file, the old project's
                            // stream is extracted to the cache path, or to a temporary file when
                            // no path is known.
                            string cachePath = CacheFile;

                            if (saveAs && !File.Exists(cachePath))
                            {
                                using (MDROProjectStreamHelper oldStreams = new MDROProjectStreamHelper(MDROProject))
                                {
                                    if (oldStreams.DoesRoverStreamExist(peptideCacheStreamNum))
                                    {
                                        if (cachePath.IsNullOrWhiteSpace())
                                        {
                                            TemporaryFile tempFile = new TemporaryFile(ProjectManager, ".tmp");
                                            cachePath = tempFile.FilePath;
                                            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempFile);
                                        }

                                        if (!cachePath.IsNullOrWhiteSpace())
                                        {
                                            oldStreams.ExtractRoverStreamToFile(cachePath, peptideCacheStreamNum);
                                        }
                                    }
                                }
                            }

                            // The old stream is deleted before writing. If the local file is
                            // missing, the stream stays deleted.
                            if (mdroStream.DoesRoverStreamExist(peptideCacheStreamNum))
                            {
                                mdroStream.DeleteRoverStream(peptideCacheStreamNum);
                            }

                            if (File.Exists(cachePath))
                            {
                                try
                                {
                                    mdroStream.SaveFileToRoverStream(cachePath, peptideCacheStreamNum, true, "");
                                }
                                catch { }
                            }

                            // A stale cache flag is cleared once the peptide cache has been
                            // written.
                            if (IsDeleteRovPepSumCache)
                            {
                                IsDeleteRovPepSumCache = false;
                            }
                        }

                        if (savePercolatorCache)
                        {
                            // Percolator cache follows the same save-as, delete and write steps as
                            // the peptide cache. A temporary file becomes PercolatorCacheFile when
                            // no path is known.
                            if (saveAs && !File.Exists(PercolatorCacheFile))
                            {
                                using (MDROProjectStreamHelper oldStreams = new MDROProjectStreamHelper(MDROProject))
                                {
                                    if (oldStreams.DoesRoverStreamExist(percolatorCacheStreamNum))
                                    {
                                        if (PercolatorCacheFile.IsNullOrWhiteSpace())
                                        {
                                            TemporaryFile tempFile = new TemporaryFile(ProjectManager, ".tmp");
                                            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempFile);
                                            PercolatorCacheFile = tempFile.FilePath;
                                        }

                                        oldStreams.ExtractRoverStreamToFile(PercolatorCacheFile, percolatorCacheStreamNum);
                                    }
                                }
                            }

                            if (mdroStream.DoesRoverStreamExist(percolatorCacheStreamNum))
                            {
                                mdroStream.DeleteRoverStream(percolatorCacheStreamNum);
                            }

                            if (!PercolatorCacheFile.IsNullOrWhiteSpace() && File.Exists(PercolatorCacheFile))
                            {
                                try
                                {
                                    mdroStream.SaveFileToRoverStream(PercolatorCacheFile, percolatorCacheStreamNum, true, "");
                                }
                                catch { }
                            }
                        }


                        // Quantitation is saved last. A failure is logged with the search's last
                        // error and fails the save.
                        if (QuantitationResults != null)
                        {
                            Boolean ok = true;
                            if (IsSubSearch)
                            {
                                ok = QuantitationResults.UpdateProjectFile(project, ProjectManager.Multiproject.GetSubProjectPreferences(ProjectIndex), saveAs, progressId);
                            }
                            else
                            {
                                ok = QuantitationResults.UpdateProjectFile(project, ProjectManager.DistillerData, saveAs, progressId);
                            }
                            if (!ok)
                            {
                                ErrorCodes_e.ERR_STREAM_SAVE_FAILED.LogMessage(ms_loggingmonitor.Source_e.CONTEXT_API, "quantitation", project.Path);
                                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                    ms_loggingmonitor.Level_e.ERROR,
                                    ms_loggingmonitor.Source_e.CONTEXT_API, getLastError(),
                                    getLastErrorString());
                                return false;
                            }
                        }

                        return true;
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // COM errors from the project container are recorded as ERR_MDRO_FATAL_ERROR
                    // and logged with their stack.
                    errorHandler_.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, new object[] { e.Message, e.HResult });
                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_PARSER, errorHandler_.getLastError(),
                                    e.StackTrace);
                    return false;
                }
                catch (Exception ex)
                {
                    // Other exceptions are recorded with the inner exception's message, type and
                    // HRESULT.
                    var pait = new PurifierApiInternalException(ex);
                    errorHandler_.addError(pait.ErrorCode, new object[] { pait.InnerExceptionMessage, pait.InnerExceptionType, pait.InnerExceptionHResult });
                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.CONTEXT_API, errorHandler_.getLastError(),
                                pait.InnerExceptionStackTrace);
                    return false;
                }
                finally
                {
                    // Progress is completed to startPercent plus taskPercentage on every exit.
                    if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
                    {
                        ProjectManager.ProgressPump.SetJobInfo(progressId, string.Empty);
                        ProjectManager.ProgressPump.UpdateProgress(progressId, task, 100, (short)(startPercent + taskPercentage), false, IsDelete ? "RemovingSearchFromProject".ToResourceMessage(Title) : "SavingSearchToProject".ToResourceMessage(Title),
                            ProgressStatus.RunningNoCancel);
                    }
                }
            }
        }

        /// <summary>
        /// The path is accepted only if the file exists; otherwise the current value is kept.
        /// </summary>
        internal bool SetPercolatorCacheFile(string path)
        {
            if (File.Exists(path))
            {
                PercolatorCacheFile = path;

                return true;
            }

            return false;
        }

        /// <summary>
        /// The ErrorHandler members below forward to the private handler, so this Search can be
        /// passed wherever an error handler is expected.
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
        /// Same value as IsValid; both read the main error list only.
        /// </summary>
        public Boolean isValid()
        {
            return errorHandler_.isValid();
        }

        public Int32 getLastError()
        {
            return errorHandler_.getLastError();
        }

        public String getLastErrorString()
        {
            return errorHandler_.getLastErrorString();
        }

        public Int32 getNumberOfErrors()
        {
            return errorHandler_.getNumberOfErrors();
        }

        public ms_loggingmonitor.Level_e getErrorSeverity(Int32 num = -1)
        {
            return errorHandler_.getErrorSeverity(num);
        }

        public void clearAllErrors()
        {
            errorHandler_.clearAllErrors();
        }

        public int getErrorNumber(Int32 num = -1)
        {
            return errorHandler_.getErrorNumber(num);
        }

        public string getErrorString(Int32 num = -1)
        {
            return errorHandler_.getErrorString(num);
        }

        public bool isCombineRepeats()
        {
            return errorHandler_.isCombineRepeats();
        }

        public void setCombineRepeats(Boolean flag)
        {
            errorHandler_.setCombineRepeats(flag);
        }

        /// <summary>
        /// Substitutions fill the message of the error code.
        /// </summary>
        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            errorHandler_.addError(ec, substitutions);
        }

        public void addError(ErrorCodes_e ec, string message)
        {
            errorHandler_.addError(ec, message);
        }

        /// <summary>
        /// MDRO log messages are handed to the same error handler.
        /// </summary>
        public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on the calling thread. Dispose sets PropertyChanged to null, so no handlers
        /// remain after disposal.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}

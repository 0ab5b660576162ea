// Stand-in for quasanix.msparser: the results-file classes (Mascot results file, peptide/protein summaries, search parameters).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_aahelper : ms_errors
    {
        public ms_aahelper() { }

        public ms_aahelper(ms_peptidesummary peptideSummary, string filePath, string quantitationSchemaFile, string arg3)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.filePath", filePath);
            Bag.Set("ctor.quantitationSchemaFile", quantitationSchemaFile);
            Bag.Set("ctor.arg3", arg3);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        public void calcFragmentsEx(ms_peptide peptide, int sID, int charge, int arg3, double arg4, object mASS_TYPE_MONO, ms_fragmentvector fv, ms_errs mserrs) { }

        public void setMasses(ms_masses masses)
        {
            Bag.Set("masse", masses);
        }

        public void setAvailableModifications(ms_modvector nTermModVec, ms_modvector cTermModVec)
        {
            Bag.Set("availablemodification", nTermModVec, cTermModVec);
        }

        public ms_peptide createPeptide(string sequenceStr, int sLen, int arg2, int sLen2, vectori peptideModVec, vectori modpos, vectori peptideSummedVec, vectori summpos, int arg8, MASS_TYPE mASS_TYPE_MONO, ms_errs mserrs)
        {
            return default(ms_peptide);
        }

        public ms_peptide createPeptide(string sequence, int peptideLen, int start, int peptideLen2, vectori peptideModVec, vectori summedPos, int chargeState, MASS_TYPE mASS_TYPE_MONO, ms_errs mserrs)
        {
            return default(ms_peptide);
        }

        public void setEnzyme(object arg0)
        {
            Bag.Set("enzyme", arg0);
        }

        public void startIteratePeptides(string sequence, int sequenceLength, int missed) { }

        public bool getNextPeptide()
        {
            return Bag.Get<bool>("nextpeptide");
        }

        public int getPepStart()
        {
            return Bag.Get<int>("pepstart");
        }

        public int getPepEnd()
        {
            return Bag.Get<int>("pepend");
        }

        public ms_modvector getVarMods()
        {
            return Bag.GetOrNew<ms_modvector>("varmod");
        }

        public double calcPeptideMZ(string sequence, int sequenceLength, int start, int end, vectori numThatmustbeModded, int chargeState, MASS_TYPE mASS_TYPE_MONO, ms_errs errors)
        {
            return default(double);
        }

        public int getMissed()
        {
            return Bag.Get<int>("missed");
        }
    }

    public partial class ms_inputquery : ms_errors
    {
        public ms_inputquery() { }

        public ms_inputquery(ms_mascotresfile mascotresfile, int queryNumber)
        {
            Bag.Set("ctor.mascotresfile", mascotresfile);
            Bag.Set("ctor.queryNumber", queryNumber);
            if (mascotresfile == null || !mascotresfile.isValid())
            {
                addError(mascotresfile == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : mascotresfile.getLastError(), mascotresfile == null ? "No results file" : mascotresfile.getLastErrorString());
            }
        }

        public double getIonMobility()
        {
            return Bag.Get<double>("ionmobility");
        }

        public char getIndex()
        {
            return Bag.Get<char>("index");
        }

        public string getCharge()
        {
            return Bag.Get<string>("charge") ?? "";
        }

        public string getStringTitle(bool arg0)
        {
            return Bag.Get<string>("stringtitle", arg0) ?? "";
        }

        public void getRetentionTimes(vectori filenumbers, VectorString retentiontimes) { }
    }

    public partial class ms_mascotoptions : ms_errors
    {
        public ms_mascotoptions() { }

        public bool isPercolatorUseProteins()
        {
            return Bag.Get<bool>("percolatoruseprotein");
        }

        public bool isPercolatorUseRT()
        {
            return Bag.Get<bool>("percolatorusert");
        }

        public double getMudpitSwitch()
        {
            return Bag.Get<double>("mudpitswitch");
        }

        public int getMinPepLenInPepSummary()
        {
            return Bag.Get<int>("minpepleninpepsummary");
        }

        public int getProteinFamilySwitch()
        {
            return Bag.Get<int>("proteinfamilyswitch");
        }

        public double getIgnoreIonsScoreBelow()
        {
            return Bag.Get<double>("ignoreionsscorebelow");
        }

        public int getSelectSwitch()
        {
            return Bag.Get<int>("selectswitch");
        }

        public double getSigThreshold()
        {
            return Bag.Get<double>("sigthreshold");
        }

        public bool isRequireBoldRed()
        {
            return Bag.Get<bool>("requireboldred");
        }

        public double getShowSubsets()
        {
            return Bag.Get<double>("showsubset");
        }

        public int getIntensitySigFigs()
        {
            return Bag.Get<int>("intensitysigfig");
        }

        public int getPercolatorFeatures()
        {
            return Bag.Get<int>("percolatorfeature");
        }
    }

    public partial class ms_mascotresfile : ms_errors
    {
        public enum KA_TASK
        {
            KA_IDLE = 0,
        }

        public enum XML_SCHEMA
        {
            SCHEMA_UNIMOD = 0,
        }

        public enum section
        {
            SEC_LIBRARYSUMMARY = 0,
            SEC_CROSSLINKSUMMARY = 1,
            SECTION_PEPTIDES_IDENTITY = 2,
            SECTION_CROSSLINK_PEPTIDES = 3,
            SECTION_PEPTIDES_MATCHES = 4,
            SECTION_MASSES = 5,
            resultsM_SL = 6,
            resultsM = 7,
            header = 8,
            SEC_PARAMETERS = 9,
            SEC_ERRTOLPEPTIDES = 10,
            MSSECTION_ALLPEPTIDES = 11,
        }

        public ms_mascotresfile() { }

        public int getNumberOfResfiles()
        {
            return (int)Bag.Count("resfile");
        }

        public string getResfile(int arg0)
        {
            return Bag.Get<string>("resfile", arg0) ?? "";
        }

        public int getNumQueries()
        {
            return (int)Bag.Count("query");
        }

        public double getNumSeqsAfterTax()
        {
            return Bag.Get<double>("seqsaftertax");
        }

        public bool isErrorTolerant()
        {
            return Bag.Get<bool>("errortolerant");
        }

        public string getMascotVer()
        {
            return Bag.Get<string>("mascotver") ?? "";
        }

        public bool getQuantitationMethod(ms_quant_method quantmethod)
        {
            return Bag.Get<bool>("quantitationmethod", quantmethod);
        }

        public bool anyPeptideSummaryMatches(object sEC_LIBRARYSUMMARY)
        {
            return default(bool);
        }

        public bool isDatabaseTypeAvailable()
        {
            return Bag.Get<bool>("databasetypeavailable");
        }

        public DATABASE_TYPE getDatabaseType(int db)
        {
            return Bag.Get<DATABASE_TYPE>("databasetype", db);
        }

        public bool isPMF()
        {
            return Bag.Get<bool>("pmf");
        }

        public bool isMSMS()
        {
            return Bag.Get<bool>("msms");
        }

        public bool isSQ()
        {
            return Bag.Get<bool>("sq");
        }

        public bool anyMSMS()
        {
            return default(bool);
        }

        public bool anySQ()
        {
            return default(bool);
        }

        public bool anyTag()
        {
            return default(bool);
        }

        public bool anyPMF()
        {
            return default(bool);
        }

        public bool? anyPeptideSummaryMatches()
        {
            return default(bool?);
        }

        public ms_searchparams _params()
        {
            return default(ms_searchparams);
        }

        public bool getMasses(ms_masses masses2)
        {
            return Bag.Get<bool>("masse", masses2);
        }

        public static bool willCreateCache(string resfilePathname, int arg1, string projectCachePath, ref string cache)
        {
            return default(bool);
        }

        public bool getUnimod(ms_umod_configfile umodConfigFile, bool arg1)
        {
            return Bag.Get<bool>("unimod", umodConfigFile, arg1);
        }

        public void setXMLschemaFilePath(object sCHEMA_UNIMOD, string schemaFilePathname)
        {
            Bag.Set("xmlschemafilepath", sCHEMA_UNIMOD, schemaFilePathname);
        }

        public void getEnzyme(ms_enzymefile enzymeFile) { }

        public void getTaxonomy(ms_taxonomyfile taxonomyFile) { }

        public bool getCrosslinkingMethod(ms_crosslinking_method crossLinkingMethod)
        {
            return Bag.Get<bool>("crosslinkingmethod", crossLinkingMethod);
        }

        public string getSectionValueStr(object sECTION_MASSES, string sIndex)
        {
            return Bag.Get<string>("sectionvaluestr", sECTION_MASSES, sIndex) ?? "";
        }

        public string getQuerySectionValueStr(int query, string seqKey)
        {
            return Bag.Get<string>("querysectionvaluestr", query, seqKey) ?? "";
        }

        public string getCacheFileName()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public int getObservedCharge(int query)
        {
            return Bag.Get<int>("observedcharge", query);
        }

        public double getObservedMass(int query)
        {
            return Bag.Get<double>("observedmass", query);
        }

        public double getObservedMrValue(int query)
        {
            return Bag.Get<double>("observedmrvalue", query);
        }

        public int getQuerySectionValueInt(int query, string arg1)
        {
            return Bag.Get<int>("querysectionvalueint", query, arg1);
        }

        public bool getSrcQueryAndFileIdForMultiFile(int query, out int srcQuery, out int srcFileId)
        {
            srcQuery = default(int);
            srcFileId = default(int);
            return Bag.Get<bool>("srcqueryandfileidformultifile", query);
        }

        public int getNumberOfErrors()
        {
            return (int)Bag.Count("error");
        }

        public int getErrorNumber(int arg0)
        {
            return Bag.Get<int>("errornumber", arg0);
        }

        public string getErrorString(int arg0)
        {
            return Bag.Get<string>("errorstring", arg0) ?? "";
        }

        public void setPercolatorFeatures(object arg0, string arg1, object arg2)
        {
            Bag.Set("percolatorfeature", arg0, arg1, arg2);
        }

        public VectorString getPercolatorFileNames()
        {
            return Bag.GetOrNew<VectorString>("percolatorfilename");
        }

        public ms_mascotresfile(string path, int arg1, string arg2, uint arg3, string projectCachePath, string xmlSchemaPath, ms_progress_info resfileProgress)
        {
            Bag.Set("ctor.path", path);
            Bag.Set("ctor.arg1", arg1);
            Bag.Set("ctor.arg2", arg2);
            Bag.Set("ctor.arg3", arg3);
            Bag.Set("ctor.projectCachePath", projectCachePath);
            Bag.Set("ctor.xmlSchemaPath", xmlSchemaPath);
            Bag.Set("ctor.resfileProgress", resfileProgress);
            CannotRead(path);
        }

        public int appendResfile(string path)
        {
            Bag.Add("resfile", path);
            return (int)(Bag.Count("resfile") - 1);
        }

        public ms_mascotresfile(string arg0, int arg1, string arg2, int arg3, string projectCachePath, string xmlSchemaPath)
        {
            Bag.Set("ctor.arg0", arg0);
            Bag.Set("ctor.arg1", arg1);
            Bag.Set("ctor.arg2", arg2);
            Bag.Set("ctor.arg3", arg3);
            Bag.Set("ctor.projectCachePath", projectCachePath);
            Bag.Set("ctor.xmlSchemaPath", xmlSchemaPath);
            CannotRead(arg0);
        }

        public ms_modification getMonoLinkModification(int arg0, int arg1)
        {
            return Bag.Get<ms_modification>("monolinkmodification", arg0, arg1);
        }

        public int getJobNumber(int subsearchIndex)
        {
            return Bag.Get<int>("jobnumber", subsearchIndex);
        }

        public long getDate()
        {
            return Bag.Get<long>("date");
        }

        public string getFastaVer(int arg0)
        {
            return Bag.Get<string>("fastaver", arg0) ?? "";
        }

        public int getNumLibraryEntries(int arg0)
        {
            return Bag.Get<int>("libraryentry", arg0);
        }

        public int getNumSeqs(int arg0)
        {
            return Bag.Get<int>("seq", arg0);
        }

        public int getNumResidues(int arg0)
        {
            return Bag.Get<int>("residue", arg0);
        }

        public int getNumSeqsAfterTax(int arg0)
        {
            return Bag.Get<int>("seqsaftertax", arg0);
        }

        public bool doesSectionExist(object sEC_ERRTOLPEPTIDES)
        {
            return default(bool);
        }

        public ms_mascotresfile(string dat)
        {
            Bag.Set("ctor.dat", dat);
            CannotRead(dat);
        }

        public bool getUnimodXL(ms_umod_configfile umodConfig)
        {
            return Bag.Get<bool>("unimodxl", umodConfig);
        }
    }

    public partial class ms_mascotresults : ms_errors
    {
        public enum DB_MATCH_TYPE
        {
            incFASTA = 0,
            incSL = 1,
            incSLFASTA = 2,
        }

        public enum DECOY_STATS_COUNT_TYPE
        {
            PSMS = 0,
            PROTEIN_SEQUENCES = 1,
            eDistinctSequence = 2,
            eDistinctMatch = 3,
        }

        public enum FIND_COMPARE_FLAGS
        {
            FIND_APPROX = 0,
            FIND_IGNORE_MOD_POSITIONS_PEPTIDE_SEQUENCE = 1,
            FIND_TERMINI = 2,
            FIND_CONTAINS = 3,
            COMP_SEQUENCE = 4,
            COMP_UNASSIGNED = 5,
            COMP_MASK = 6,
        }

        public enum FIND_FLAGS
        {
            FIND_PEPTIDE_SEQ = 0,
            FIND_VARIABLE_MODS = 1,
            FIND_VARIABLE_MODS_LIBRARY = 2,
            FIND_ERRORTOLERANT_MODS = 3,
            FIND_SEQUENCE = 4,
            FIND_MODIFICATION = 5,
            FIND_EOM = 6,
            FIND_SPECTRAL_LIBRARY = 7,
        }

        public enum QUANT_COMPONENT_STATUS
        {
            QCS_OK = 0,
        }

        public enum THRESHOLD_TYPE
        {
            REPORT = 0,
        }

        public enum sortBy
        {
            sortByQueryAsc = 0,
        }

        public ms_mascotresults() { }

        public int getNumberOfHits()
        {
            return (int)Bag.Count("hit");
        }

        public string getReadableVarMods(int query, int rank)
        {
            return Bag.Get<string>("readablevarmod", query, rank) ?? "";
        }

        public ms_protein getProtein(string accession, int db)
        {
            return Bag.Get<ms_protein>("protein", accession, db);
        }

        public ms_protein getNextSimilarProteinOf(object arg0, object arg1, int id)
        {
            return Bag.Get<ms_protein>("nextsimilarproteinof", arg0, arg1, id);
        }

        public ms_protein getNextSubsetProteinOf(object arg0, object arg1, int id)
        {
            return Bag.Get<ms_protein>("nextsubsetproteinof", arg0, arg1, id);
        }

        public double getProteinMass(string accession, object arg1)
        {
            return Bag.Get<double>("proteinmass", accession, arg1);
        }

        public string getProteinDescription(string accession, object arg1)
        {
            return Bag.Get<string>("proteindescription", accession, arg1) ?? "";
        }

        public double getSequenceMass(string sequence)
        {
            return Bag.Get<double>("sequencemass", sequence);
        }

        public ms_protein getHit(int index)
        {
            return Bag.Get<ms_protein>("hit", index);
        }

        public ms_protein getNextFamilyProtein(int index, int familyMember)
        {
            return Bag.Get<ms_protein>("nextfamilyprotein", index, familyMember);
        }

        public VectorString getAllProteinsWithThisPepMatch(int query, int rank, vectori arraySearchIndex, vectori header_index, VectorString proteinAccessions, VectorString proteinDescriptions, vectori noOfMemberProts, vectori noOfMembers, vectori noPeptideHits)
        {
            return Bag.Get<VectorString>("allproteinswiththispepmatch", query, rank, arraySearchIndex, header_index, proteinAccessions, proteinDescriptions, noOfMemberProts, noOfMembers, noPeptideHits);
        }

        public char getErrTolModName(int query, int rank)
        {
            return Bag.Get<char>("errtolmodname", query, rank);
        }

        public int getHomologyThreshold(object arg0, double arg1)
        {
            return Bag.Get<int>("homologythreshold", arg0, arg1);
        }

        public int getPeptideIdentityThreshold(int query, double sigSetting)
        {
            return Bag.Get<int>("peptideidentitythreshold", query, sigSetting);
        }

        public int findPeptides(int index, string queryString, ms_mascotresults.FIND_FLAGS find, ms_mascotresults.FIND_COMPARE_FLAGS compare, vectori firstMatchArray, vectori lastMatchArray)
        {
            return default(int);
        }

        public int getAvePeptideIdentityThreshold(double arg0)
        {
            return Bag.Get<int>("avepeptideidentitythreshold", arg0);
        }

        public double getPeptideExpectationValue(object arg0, int query, int rank)
        {
            return Bag.Get<double>("peptideexpectationvalue", arg0, query, rank);
        }

        public double? getPeptideThreshold(int query, double sigSetting, int rank, object thresholdType)
        {
            return Bag.Get<double?>("peptidethreshold", query, sigSetting, rank, thresholdType);
        }

        public double? getProteinExpectationValue(object arg0)
        {
            return Bag.Get<double?>("proteinexpectationvalue", arg0);
        }
    }

    public partial class ms_mascotresults_params : ms_errors
    {
        public ms_mascotresults_params() { }

        public void setFlags(uint arg0)
        {
            Bag.Set("flag", arg0);
        }

        public void setFlags2(uint arg0)
        {
            Bag.Set("flags2", arg0);
        }

        public void setIgnoreIonsScoreBelow(double ignoreIonsBelow)
        {
            Bag.Set("ignoreionsscorebelow", ignoreIonsBelow);
        }

        public void setMaxHitsToReport(int reportNumberHits)
        {
            Bag.Set("maxhitstoreport", reportNumberHits);
        }

        public void setMinPepLenInPeptideSummary(int minPeptideLenInPeptideSummary)
        {
            Bag.Set("minpepleninpeptidesummary", minPeptideLenInPeptideSummary);
        }

        public void setMinProbability(double significanceThreshold)
        {
            Bag.Set("minprobability", significanceThreshold);
        }

        public void setSingleHit(string arg0)
        {
            Bag.Set("singlehit", arg0);
        }

        public void setUnigeneIndexFile(string arg0)
        {
            Bag.Set("unigeneindexfile", arg0);
        }

        public uint getFlags()
        {
            return Bag.Get<uint>("flag");
        }

        public double getIgnoreIonsScoreBelow()
        {
            return Bag.Get<double>("ignoreionsscorebelow");
        }

        public int getFlags2()
        {
            return Bag.Get<int>("flags2");
        }

        public int getMinPepLenInPeptideSummary()
        {
            return Bag.Get<int>("minpepleninpeptidesummary");
        }

        public int getMaxHitsToReport()
        {
            return Bag.Get<int>("maxhitstoreport");
        }

        public double getMinProbability()
        {
            return Bag.Get<double>("minprobability");
        }
    }

    public partial class ms_peptide : ms_errors
    {
        public enum PSM
        {
            PSM_COMPLETE = 0,
        }

        public ms_peptide() { }

        public int getQuery()
        {
            return Bag.Get<int>("query");
        }

        public int getMissedCleavages()
        {
            return Bag.Get<int>("missedcleavage");
        }

        public string getVarModsStr()
        {
            return Bag.Get<string>("varmodsstr") ?? "";
        }

        public string getSummedModsStr()
        {
            return Bag.Get<string>("summedmodsstr") ?? "";
        }

        public bool getIsFromErrorTolerant()
        {
            return Bag.Get<bool>("isfromerrortolerant");
        }

        public string getPeptideStr()
        {
            return Bag.Get<string>("peptidestr") ?? "";
        }

        public string getComponentStr()
        {
            return Bag.Get<string>("componentstr") ?? "";
        }

        public int getRank()
        {
            return Bag.Get<int>("rank");
        }

        public bool getAnyMatch()
        {
            return Bag.Get<bool>("anymatch");
        }

        public string getLocalModsStr()
        {
            return Bag.Get<string>("localmodsstr") ?? "";
        }

        public double getDelta()
        {
            return Bag.Get<double>("delta");
        }

        public double getMrCalc()
        {
            return Bag.Get<double>("mrcalc");
        }

        public ms_peptide(ms_peptide mascotPeptide)
        {
            if (mascotPeptide != null)
            {
                Bag.CopyFrom(mascotPeptide.Bag);
            }
        }

        public int getNumberOfLinkedPeptides()
        {
            return (int)Bag.Count("linkedpeptide");
        }

        public ms_linker_site_vector getLoopLinks(object pSM_COMPLETE)
        {
            return Bag.Get<ms_linker_site_vector>("looplink", pSM_COMPLETE);
        }

        public string getMonoLinkStr()
        {
            return Bag.Get<string>("monolinkstr") ?? "";
        }

        public ms_linker_site_vector getIntactLinks()
        {
            return Bag.GetOrNew<ms_linker_site_vector>("intactlink");
        }

        public string getPeptideStr(bool arg0, object arg1)
        {
            return Bag.Get<string>("peptidestr", arg0, arg1) ?? "";
        }

        public double getMrExperimental()
        {
            return Bag.Get<double>("mrexperimental");
        }

        public double getObserved()
        {
            return Bag.Get<double>("observed");
        }

        public double getIonsScore()
        {
            return Bag.Get<double>("ionsscore");
        }

        public int? getCharge()
        {
            return Bag.Get<int?>("charge");
        }

        public string getPrimaryNlStr()
        {
            return Bag.Get<string>("primarynlstr") ?? "";
        }

        public bool getIsFromLibrary()
        {
            return Bag.Get<bool>("isfromlibrary");
        }

        public int? getPrettyRank()
        {
            return Bag.Get<int?>("prettyrank");
        }
    }

    public partial class ms_peptidesummary : ms_proteinsummary
    {
        public ms_peptidesummary() { }

        public uint getNumberOfFamilyMembers()
        {
            return (uint)Bag.Count("familymember");
        }

        public uint getNumberOfHits()
        {
            return (uint)Bag.Count("hit");
        }

        public string getCacheFileName()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public bool createUnassignedList(object sortUnassigned)
        {
            return default(bool);
        }

        public void createUnassignedList() { }

        public string getResfile()
        {
            return Bag.Get<string>("resfile") ?? "";
        }

        public static bool willCreateCache(ms_mascotresfile mascotresfile, uint arg1, double significanceThreshold, int reportTop, string useGrouping, double ignoreIonScore, int minPepLenInPepSummary, string showPepTitle, uint flags2)
        {
            return default(bool);
        }

        public static string getCacheFilename(ms_mascotresfile mascotresfile, uint arg1, double significanceThreshold, int reportTop, string useGrouping, double ignoreIonScore, int minPepLenInPepSummary, string showPepTitle, uint flags2)
        {
            return ms_errors.StaticBag(typeof(ms_peptidesummary)).Get<string>("cachefilename", mascotresfile, arg1, significanceThreshold, reportTop, useGrouping, ignoreIonScore, minPepLenInPepSummary, showPepTitle, flags2) ?? "";
        }

        public static string getCacheFilename(ms_mascotresfile mascotresfile, ms_mascotresults_params parameters)
        {
            return ms_errors.StaticBag(typeof(ms_peptidesummary)).Get<string>("cachefilename", mascotresfile, parameters) ?? "";
        }

        public ms_peptidesummary(ms_mascotresfile mascotresfile, ms_mascotresults_params prms)
        {
            Bag.Set("ctor.mascotresfile", mascotresfile);
            Bag.Set("ctor.prms", prms);
            if (mascotresfile == null || !mascotresfile.isValid())
            {
                addError(mascotresfile == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : mascotresfile.getLastError(), mascotresfile == null ? "No results file" : mascotresfile.getLastErrorString());
            }
        }

        public void createSummary()
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
        }

        public bool getThresholdForFDRAboveHomology(double fDRTarget, object fDRType, object arg2, out double fdr, out double threshold, out int matches, out int decoyMatches)
        {
            fdr = default(double);
            threshold = default(double);
            matches = default(int);
            decoyMatches = default(int);
            return Bag.Get<bool>("thresholdforfdrabovehomology", fDRTarget, fDRType, arg2);
        }

        public void cancelCreateSummary() { }

        public bool getCreateSummaryProgress(ref int progressPercent, ref uint task, ref int id, ref string obj, ref int cancel, ref int param1, ref string param2)
        {
            return Bag.Get<bool>("createsummaryprogress");
        }

        public int? getNumberOfUnassigned()
        {
            return Bag.Get<int?>("unassigned");
        }

        public string getErrTolModName(int query, int rank)
        {
            return Bag.Get<string>("errtolmodname", query, rank) ?? "";
        }

        public double getErrTolModDelta(int query, int rank)
        {
            return Bag.Get<double>("errtolmoddelta", query, rank);
        }

        public ms_peptide getPeptide(int query, int rank)
        {
            return Bag.Get<ms_peptide>("peptide", query, rank);
        }

        public ms_mascotresults.QUANT_COMPONENT_STATUS getQuantitationComponentForPeptide(ms_peptide peptide, ms_quant_component comp, ms_quant_method quantitationMethod)
        {
            return Bag.Get<ms_mascotresults.QUANT_COMPONENT_STATUS>("quantitationcomponentforpeptide", peptide, comp, quantitationMethod);
        }

        public ms_peptide getUnassigned(int num)
        {
            return Bag.Get<ms_peptide>("unassigned", num);
        }

        public bool? getUnassignedIsBold(int num)
        {
            return Bag.Get<bool?>("unassignedisbold", num);
        }

        public int findPeptides(int arg0, string peptideSequence, ms_mascotresults.FIND_FLAGS fIND_SEQUENCE, ms_mascotresults.FIND_COMPARE_FLAGS arg3, vectori firstMatchArray, vectori lastMatchArray)
        {
            return default(int);
        }

        public int getSrcRank(int query, int rank)
        {
            return Bag.Get<int>("srcrank", query, rank);
        }

        public int getSrcSection(int query, int rank)
        {
            return Bag.Get<int>("srcsection", query, rank);
        }

        public int getAvePeptideIdentityThreshold(double arg0)
        {
            return Bag.Get<int>("avepeptideidentitythreshold", arg0);
        }

        public string getLibraryModString(int query, int rank)
        {
            return Bag.Get<string>("librarymodstring", query, rank) ?? "";
        }

        public double getProbabilityThreshold()
        {
            return Bag.Get<double>("probabilitythreshold");
        }

        public int getNumHitsAboveHomology(double arg0, object eDistinctSequence, object incFASTA)
        {
            return Bag.Get<int>("hitsabovehomology", arg0, eDistinctSequence, incFASTA);
        }

        public int getNumHitsAboveIdentity(double arg0, object eDistinctSequence, object incFASTA)
        {
            return Bag.Get<int>("hitsaboveidentity", arg0, eDistinctSequence, incFASTA);
        }

        public int getNumHitsAboveIdentity(double arg0, object fdrType)
        {
            return Bag.Get<int>("hitsaboveidentity", arg0, fdrType);
        }

        public int getNumDecoyHitsAboveIdentity(double arg0, object fdrType)
        {
            return Bag.Get<int>("decoyhitsaboveidentity", arg0, fdrType);
        }

        public int getNumHitsAboveHomology(double arg0, object fdrType)
        {
            return Bag.Get<int>("hitsabovehomology", arg0, fdrType);
        }

        public int getNumDecoyHitsAboveHomology(double arg0, object fdrType)
        {
            return Bag.Get<int>("decoyhitsabovehomology", arg0, fdrType);
        }

        public bool anyEmPAI()
        {
            return default(bool);
        }

        public double? getProteinEmPAI(string accession, int dB, int length)
        {
            return Bag.Get<double?>("proteinempai", accession, dB, length);
        }

        public double? getProteinEmPAI(string accession, int dB)
        {
            return Bag.Get<double?>("proteinempai", accession, dB);
        }
    }

    public partial class ms_protein : ms_errors
    {
        public enum DISTINCT_PEPTIDE_FLAGS
        {
            DP_REPORTED = 0,
            DP_DUPLICATES = 1,
        }

        public enum DUPLICATE
        {
            DUPLICATE_IGNORE = 0,
        }

        public ms_protein() { }

        public int getHitNumber()
        {
            return Bag.Get<int>("hitnumber");
        }

        public int getMemberNumber()
        {
            return Bag.Get<int>("membernumber");
        }

        public double getScore()
        {
            return Bag.Get<double>("score");
        }

        public string getAccession()
        {
            return Bag.Get<string>("accession") ?? "";
        }

        public int getDB()
        {
            return Bag.Get<int>("db");
        }

        public int getFrame()
        {
            return Bag.Get<int>("frame");
        }

        public int getPeptideFrame(int arg0)
        {
            return Bag.Get<int>("peptideframe", arg0);
        }

        public int getPepNumber(int query, int rank)
        {
            return Bag.Get<int>("pepnumber", query, rank);
        }

        public ms_protein.DUPLICATE getPeptideDuplicate(int pepNum)
        {
            return Bag.Get<ms_protein.DUPLICATE>("peptideduplicate", pepNum);
        }

        public int getPeptideQuery(int pepNum)
        {
            return Bag.Get<int>("peptidequery", pepNum);
        }

        public int getPeptideP(int pepNum)
        {
            return Bag.Get<int>("peptidep", pepNum);
        }

        public int? getNumPeptides()
        {
            return Bag.Get<int?>("peptide");
        }

        public int? getNumDisplayPeptides(bool arg0)
        {
            return Bag.Get<int?>("displaypeptide", arg0);
        }

        public int? getNumDistinctPeptides(bool arg0)
        {
            return Bag.Get<int?>("distinctpeptide", arg0);
        }

        public int? getNumDistinctPeptides(bool arg0, object arg1)
        {
            return Bag.Get<int?>("distinctpeptide", arg0, arg1);
        }

        public int getNumComponents()
        {
            return (int)Bag.Count("component");
        }

        public int getComponent(int componentIndex)
        {
            return Bag.Get<int>("component", componentIndex);
        }

        public bool isPMFMixture()
        {
            return Bag.Get<bool>("pmfmixture");
        }

        public int getPeptideStart(int arg0)
        {
            return Bag.Get<int>("peptidestart", arg0);
        }

        public int getPeptideEnd(int arg0)
        {
            return Bag.Get<int>("peptideend", arg0);
        }
    }

    public partial class ms_proteinsummary : ms_mascotresults
    {
        public ms_proteinsummary() { }

        public ms_proteinsummary(ms_mascotresfile mascotresfile, ms_mascotresults_params prms)
        {
            Bag.Set("ctor.mascotresfile", mascotresfile);
            Bag.Set("ctor.prms", prms);
            if (mascotresfile == null || !mascotresfile.isValid())
            {
                addError(mascotresfile == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : mascotresfile.getLastError(), mascotresfile == null ? "No results file" : mascotresfile.getLastErrorString());
            }
        }

        public ms_peptide getPeptide(int query, int rank)
        {
            return Bag.Get<ms_peptide>("peptide", query, rank);
        }

        public int findProteins(int index, string searchString, int arg2, ms_mascotresults.FIND_FLAGS findFlag, ms_mascotresults.FIND_COMPARE_FLAGS compareFlags, VectorString accessions, vectori dbIndexes)
        {
            return default(int);
        }
    }

    public partial class ms_searchparams : ms_errors
    {
        public ms_searchparams() { }

        public ms_searchparams(ms_mascotresfile resfile)
        {
            Bag.Set("ctor.resfile", resfile);
            if (resfile == null || !resfile.isValid())
            {
                addError(resfile == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : resfile.getLastError(), resfile == null ? "No results file" : resfile.getLastErrorString());
            }
        }

        public int getNumberOfDatabases()
        {
            return (int)Bag.Count("database");
        }

        public string getDB(int db)
        {
            return Bag.Get<string>("db", db) ?? "";
        }

        public double getITOL()
        {
            return Bag.Get<double>("itol");
        }

        public string getITOLU()
        {
            return Bag.Get<string>("itolu") ?? "";
        }

        public string getCLE()
        {
            return Bag.Get<string>("cle") ?? "";
        }

        public int getPFA()
        {
            return Bag.Get<int>("pfa");
        }

        public double getMASS()
        {
            return Bag.Get<double>("mass");
        }

        public string getMODS()
        {
            return Bag.Get<string>("mods") ?? "";
        }

        public int getDECOY()
        {
            return Bag.Get<int>("decoy");
        }

        public string getLIBRARY_SEARCH()
        {
            return Bag.Get<string>("library_search") ?? "";
        }

        public string getTAXONOMY()
        {
            return Bag.Get<string>("taxonomy") ?? "";
        }

        public int getPEP_ISOTOPE_ERROR()
        {
            return Bag.Get<int>("pep_isotope_error");
        }

        public string getVarModsName(int index)
        {
            return Bag.Get<string>("varmodsname", index) ?? "";
        }

        public MASS_TYPE getMassType()
        {
            return Bag.Get<MASS_TYPE>("masstype");
        }

        public string getRULES()
        {
            return Bag.Get<string>("rules") ?? "";
        }

        public string getFixedModsName(int modIndex)
        {
            return Bag.Get<string>("fixedmodsname", modIndex) ?? "";
        }

        public string getTOLU()
        {
            return Bag.Get<string>("tolu") ?? "";
        }

        public string getDB()
        {
            return Bag.Get<string>("db") ?? "";
        }

        public double getTOL()
        {
            return Bag.Get<double>("tol");
        }

        public double getSEG()
        {
            return Bag.Get<double>("seg");
        }

        public string getINSTRUMENT()
        {
            return Bag.Get<string>("instrument") ?? "";
        }

        public string getQUANTITATION()
        {
            return Bag.Get<string>("quantitation") ?? "";
        }

        public bool getERRORTOLERANT()
        {
            return Bag.Get<bool>("errortolerant");
        }

        public bool getICAT()
        {
            return Bag.Get<bool>("icat");
        }

        public string getCROSSLINKING()
        {
            return Bag.Get<string>("crosslinking") ?? "";
        }

        public string getLibraryModName(int libraryModIndex)
        {
            return Bag.Get<string>("librarymodname", libraryModIndex) ?? "";
        }

        public string getUSERNAME()
        {
            return Bag.Get<string>("username") ?? "";
        }

        public string getUSEREMAIL()
        {
            return Bag.Get<string>("useremail") ?? "";
        }

        public string getCOM()
        {
            return Bag.Get<string>("com") ?? "";
        }

        public string getACCESSION()
        {
            return Bag.Get<string>("accession") ?? "";
        }

        public string getIT_MODS()
        {
            return Bag.Get<string>("it_mods") ?? "";
        }

        public string getCHARGE()
        {
            return Bag.Get<string>("charge") ?? "";
        }

        public int getREPORT()
        {
            return Bag.Get<int>("report");
        }
    }

    public partial class ms_tinycdb : ms_errors
    {
        public ms_tinycdb() { }

        public ms_tinycdb(string filePath, string arg1, string empty)
        {
            Bag.Set("ctor.filePath", filePath);
            Bag.Set("ctor.arg1", arg1);
            Bag.Set("ctor.empty", empty);
            CannotRead(filePath);
        }

        public bool openIndexFile(bool arg0)
        {
            CannotRead(Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public int getIntFromKey(string arg0)
        {
            return Bag.Get<int>("intfromkey", arg0);
        }

        public string getValueFromKey(string arg0)
        {
            return Bag.Get<string>("valuefromkey", arg0) ?? "";
        }

        public bool prepareToCreate()
        {
            CannotWrite(Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public void saveIntForKey(string arg0, int arg1)
        {
            CannotWrite(arg0);
        }

        public bool saveValueForKey(string streamName, string arg1)
        {
            CannotWrite(streamName);
            return default(bool);
        }

        public bool finishCreate()
        {
            CannotWrite(Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public void closeIndexFile() { }
    }
}

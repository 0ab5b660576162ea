// Stand-in for quasanix.msparser: the quantitation classes (quantitation method configuration, MS1/MS2 quantitation results, ratios, XICs).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    [System.Flags]
    public enum StatusType_s
    {
        PEAK_USED_IN_MULTIPLE_MATCHES = 0x1,
    }

    public partial class ms_matrix : ms_errors
    {
        public ms_matrix() { }

        public uint sizej()
        {
            return default(uint);
        }

        public uint sizei()
        {
            return default(uint);
        }

        public double getCR(uint column, uint row)
        {
            return Bag.Get<double>("cr", column, row);
        }
    }

    public partial class ms_ms1quant_charge_state : ms_errors
    {
        public ms_ms1quant_charge_state() { }

        public double getCalcMz()
        {
            return Bag.Get<double>("calcmz");
        }

        public int getNumberOfBuckets(int value)
        {
            return Bag.Get<int>("bucket", value);
        }

        public int getNumberOfBuckets()
        {
            return (int)Bag.Count("bucket");
        }

        public bool getBucket(int value, int arg1, out uint scanId, out double area)
        {
            scanId = default(uint);
            area = default(double);
            return Bag.Get<bool>("bucket", value, arg1);
        }

        public bool getBucket(int arg0, out uint scanId, out double area)
        {
            scanId = default(uint);
            area = default(double);
            return Bag.Get<bool>("bucket", arg0);
        }

        public double getMatchedFraction()
        {
            return Bag.Get<double>("matchedfraction");
        }

        public double getMatchedRho()
        {
            return Bag.Get<double>("matchedrho");
        }

        public double getTotalIntensity()
        {
            return Bag.Get<double>("totalintensity");
        }
    }

    public partial class ms_ms1quant_match : ms_errors
    {
        public ms_ms1quant_match() { }

        public ms_peptide_quant_key getKey()
        {
            return Bag.GetOrNew<ms_peptide_quant_key>("key");
        }

        public int getChargeState()
        {
            return Bag.Get<int>("chargestate");
        }

        public int getDataSourceId()
        {
            return Bag.Get<int>("datasourceid");
        }

        public int getNumComponents()
        {
            return (int)Bag.Count("component");
        }

        public string getPeptideString()
        {
            return Bag.Get<string>("peptidestring") ?? "";
        }

        public ms_ms1quant_charge_state getChargeStateData()
        {
            return Bag.GetOrNew<ms_ms1quant_charge_state>("chargestatedata");
        }

        public double getPeptideRatio(int arg0)
        {
            return Bag.Get<double>("peptideratio", arg0);
        }

        public string getConciseLabelFreeVarMods()
        {
            return Bag.Get<string>("conciselabelfreevarmod") ?? "";
        }

        public ms_ms1quant_match_component getComponent(int iC)
        {
            return Bag.Get<ms_ms1quant_match_component>("component", iC);
        }

        public void clearHitRatioExcluded(string arg0, int value, int value2) { }

        public void setHitRatioExcluded(string arg0, int value, int value2)
        {
            Bag.Set("hitratioexcluded", arg0, value, value2);
        }

        public ms_ms1quant_match_component getComponent(string componentName)
        {
            return Bag.Get<ms_ms1quant_match_component>("component", componentName);
        }

        public double getPeptideRatio(string ratio)
        {
            return Bag.Get<double>("peptideratio", ratio);
        }

        public bool isHitRatioExcluded(string ratioName, int arg1, int arg2)
        {
            return Bag.Get<bool>("hitratioexcluded", ratioName, arg1, arg2);
        }
    }

    public partial class ms_ms1quant_match_component : ms_errors
    {
        public ms_ms1quant_match_component() { }

        public double getRelativeMass()
        {
            return Bag.Get<double>("relativemass");
        }

        public string getComponent()
        {
            return Bag.Get<string>("component") ?? "";
        }

        public int getNumFileIndexesMatched()
        {
            return (int)Bag.Count("fileindexesmatched");
        }

        public int getFileIndex(int arg0)
        {
            return Bag.Get<int>("fileindex", arg0);
        }

        public ms_xic getXic(int fileIndex)
        {
            return Bag.Get<ms_xic>("xic", fileIndex);
        }

        public int getNumPeptides(int fileIndex)
        {
            return Bag.Get<int>("peptide", fileIndex);
        }

        public void getPeptideKey(int fileIndex, int iPep, ref int query, ref int rank) { }

        public int getNumPeptides()
        {
            return (int)Bag.Count("peptide");
        }

        public void getPeptideKey(int iPep, ref int query, ref int rank) { }

        public int getNumRanges(int fileIndex)
        {
            return Bag.Get<int>("range", fileIndex);
        }

        public bool isComponentIdentified(int fileIndex)
        {
            return Bag.Get<bool>("componentidentified", fileIndex);
        }

        public ms_xic getRange(int fileIndex, int arg1)
        {
            return Bag.Get<ms_xic>("range", fileIndex, arg1);
        }

        public ms_xic getXic()
        {
            return Bag.GetOrNew<ms_xic>("xic");
        }

        public bool isComponentIdentified()
        {
            return Bag.Get<bool>("componentidentified");
        }
    }

    public partial class ms_ms1quant_peptide_status : ms_errors
    {
        public enum peptideStatus
        {
        }

        public ms_ms1quant_peptide_status() { }

        public string getComponent()
        {
            return Bag.Get<string>("component") ?? "";
        }
    }

    public partial class ms_ms1quantitation : ms_quantitation
    {
        public enum MERGE_QUANT_RESULTS_FLAGS
        {
            KEEP_NOTHING = 0,
            MS1_QUANT_IGNORE_FILE_SEGMENTATION = 1,
        }

        public enum MS1QUANT_BUGFIX_NUM
        {
            MS1QUANT_BUGFIX_REPLICATE_HIGH_MS1_ERRORS = 0,
            BUGFIX_12409 = 1,
            BUGFIX_MSQUANT_12409 = 2,
        }

        public ms_ms1quantitation() { }

        public int getNumHits()
        {
            return (int)Bag.Count("hit");
        }

        public ms_protein getHit(int arg0)
        {
            return Bag.Get<ms_protein>("hit", arg0);
        }

        public ms_quant_average getAverageResults()
        {
            return Bag.GetOrNew<ms_quant_average>("averageresult");
        }

        public ms_ms1quantitation(ms_peptidesummary peptideSummary, ms_quant_method qm)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.qm", qm);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        public static ms_quantitation openQuantitationXmlResults(ms_peptidesummary peptideSummary, object arg1, object arg2, string xmlSchemaPath)
        {
            return default(ms_quantitation);
        }

        public bool saveCdbFile(string mergedCDB, string mergedCache)
        {
            CannotWrite(mergedCDB);
            return default(bool);
        }

        public ms_ms1quant_match getMatch(ms_peptide_quant_key key)
        {
            return Bag.Get<ms_ms1quant_match>("match", key);
        }

        public void setAverageReferenceProtein(string accession, int arg1, bool selectedByUser)
        {
            Bag.Set("averagereferenceprotein", accession, arg1, selectedByUser);
        }

        public bool saveXmlFile(string xmlFilename, bool completeReport)
        {
            CannotWrite(xmlFilename);
            return default(bool);
        }

        public void mergeQuantitationResults(VectorString ms1QuantResultFiles, VectorString ms1QuantCacheFiles, object kEEP_NOTHING)
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
        }

        public void mergeQuantitationResults(VectorString ms1QuantResultFiles, object kEEP_NOTHING)
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
        }

        public static ms_ms1quantitation openQuantitationCdbResults(ms_peptidesummary peptideSummary, ms_quant_method quantitationMethod, object arg2, object arg3)
        {
            return default(ms_ms1quantitation);
        }

        public static ms_ms1quantitation openQuantitationXmlResults(ms_peptidesummary peptideSummary, ms_quant_method quantitationMethod, object arg2)
        {
            return default(ms_ms1quantitation);
        }

        public bool loadXmlFile(string xmlFilename, string xmlSchemaPath)
        {
            CannotRead(xmlFilename);
            return default(bool);
        }

        public ms_progress_info getProgressInfo()
        {
            return Bag.GetOrNew<ms_progress_info>("progressinfo");
        }

        public static bool readResultCounters(object arg0, out int version, out int numProtsInFile, out int min, out int max)
        {
            version = default(int);
            numProtsInFile = default(int);
            min = default(int);
            max = default(int);
            return default(bool);
        }

        public int getNumMatches()
        {
            return (int)Bag.Count("matche");
        }

        public bool isDataCached(object mS1QUANT_BUGFIX_REPLICATE_HIGH_MS1_ERRORS)
        {
            return Bag.Get<bool>("datacached", mS1QUANT_BUGFIX_REPLICATE_HIGH_MS1_ERRORS);
        }

        public ms_quant_method getQuantitationMethod()
        {
            return Bag.GetOrNew<ms_quant_method>("quantitationmethod");
        }

        public string getPeptideRatioNormalisationBase(string ratiosName)
        {
            return Bag.Get<string>("peptiderationormalisationbase", ratiosName) ?? "";
        }

        public bool getAveragePeptideIntensity(string accession, int dB, ref double avgIntsity, ref int numUsed, ms_peptide_quant_key_vector activeKeys, ms_peptide_quant_key_vector inactiveKeys)
        {
            return Bag.Get<bool>("averagepeptideintensity", accession, dB, activeKeys, inactiveKeys);
        }

        public ms_protein_quant_ratio getProteinRatio(string accession, int dB, string arg2)
        {
            return Bag.Get<ms_protein_quant_ratio>("proteinratio", accession, dB, arg2);
        }

        public int getNumMatchesForHit(int query, int memberNumber)
        {
            return Bag.Get<int>("matchesforhit", query, memberNumber);
        }

        public ms_ms1quant_match getMatchForHit(int arg0, int query, int memberNumber)
        {
            return Bag.Get<ms_ms1quant_match>("matchforhit", arg0, query, memberNumber);
        }

        public int? countDistinctPeptides(object arg0)
        {
            return default(int?);
        }

        public bool findPeptideStatus(int query, int rank, ms_ms1quant_peptide_status peptideStatus)
        {
            return default(bool);
        }

        public ms_ms1quant_match getMatch(int arg0)
        {
            return Bag.Get<ms_ms1quant_match>("match", arg0);
        }

        public bool loadCdbFile(string cdbFilename, string cacheFilename, bool revalidateQualityThresholds)
        {
            CannotRead(cdbFilename);
            return default(bool);
        }

        public bool mergeQuantitationResults(VectorString cdbFilenames, VectorString cacheFilenames, object mS1_QUANT_IGNORE_FILE_SEGMENTATION, ms_quant_method originalMethod)
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
            return default(bool);
        }

        public void loadCdbFile(string filePath, string filePath2)
        {
            CannotRead(filePath);
        }
    }

    public partial class ms_ms2quantitation : ms_quantitation
    {
        public ms_ms2quantitation() { }

        public VectorString getReportRatioNamesInFile(uint arg0)
        {
            return Bag.Get<VectorString>("reportrationamesinfile", arg0);
        }

        public void removeReportRatioInFile(uint arg0, object arg1) { }

        public void setReportRatioInFile(uint arg0, object arg1, object arg2)
        {
            Bag.Set("reportratioinfile", arg0, arg1, arg2);
        }

        public void normaliseIntensities() { }

        public void normalisePeptideRatios() { }

        public bool saveCdbFile(string ms2QuantCDBFile)
        {
            CannotWrite(ms2QuantCDBFile);
            return default(bool);
        }

        public bool isPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<bool>("peptideratioexcluded", key, ratioName);
        }

        public bool saveXmlFile(string xmlFilename, bool completeReport)
        {
            CannotWrite(xmlFilename);
            return default(bool);
        }

        public ms_ms2quantitation(ms_peptidesummary peptideSummary, ms_quant_method qm)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.qm", qm);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        public void loadCdbFiles(VectorString cdbFiles)
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
        }

        public void loadCdbFile(string cacheFile)
        {
            CannotRead(cacheFile);
        }

        public void includeProteinPeptideRatioKeys(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector arg3) { }

        public void excludeProteinPeptideRatioKeys(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector arg3) { }

        public ms_peptide_quant_key_vector getPeptideQuantKeys(string accession, int dB)
        {
            return Bag.Get<ms_peptide_quant_key_vector>("peptidequantkey", accession, dB);
        }
    }

    public partial class ms_peptide_quant_key : ms_errors
    {
        public ms_peptide_quant_key() { }

        public ms_peptide_quant_key(int query, int rank)
        {
            Bag.Set("ctor.query", query);
            Bag.Set("ctor.rank", rank);
        }

        public bool getOpaqueStringAndID(out string opaqueString, out int id)
        {
            opaqueString = "";
            id = default(int);
            return Bag.Get<bool>("opaquestringandid");
        }

        public bool getOpaqueString(out string opaqueString)
        {
            opaqueString = "";
            return Bag.Get<bool>("opaquestring");
        }

        public bool getID(out int id)
        {
            id = default(int);
            return Bag.Get<bool>("id");
        }

        public bool getQueryAndRank(out int query, out int rank)
        {
            query = default(int);
            rank = default(int);
            return Bag.Get<bool>("queryandrank");
        }

        public bool getCharge(out int charge)
        {
            charge = default(int);
            return Bag.Get<bool>("charge");
        }
    }

    public partial class ms_peptide_quant_key_vector : ms_errors
    {
        public ms_peptide_quant_key_vector() { }

        public int size()
        {
            return (int)Bag.Count("item");
        }

        public ms_peptide_quant_key get(int idx)
        {
            return default(ms_peptide_quant_key);
        }

        public void push(ms_peptide_quant_key peptideKey)
        {
            Bag.Add("item", peptideKey);
        }

        public void swap(ms_peptide_quant_key_vector newVec)
        {
            var mine = Bag.List("item");
            var theirs = newVec.Bag.List("item");
            Bag.Clear("item");
            newVec.Bag.Clear("item");
            foreach (var x in theirs) Bag.Add("item", x);
            foreach (var x in mine) newVec.Bag.Add("item", x);
        }

        public ms_peptide_quant_key this[int index]
        {
            get { return get(index); }
        }
    }

    public partial class ms_peptide_quant_ratio : ms_errors
    {
        public ms_peptide_quant_ratio() { }

        public bool isInfinite()
        {
            return Bag.Get<bool>("infinite");
        }

        public bool isMissing()
        {
            return Bag.Get<bool>("missing");
        }

        public char getValue()
        {
            return Bag.Get<char>("value");
        }

        public ms_peptide_quant_key getKey()
        {
            return Bag.GetOrNew<ms_peptide_quant_key>("key");
        }
    }

    public partial class ms_protein_quant_ratio : ms_errors
    {
        public ms_protein_quant_ratio() { }

        public ms_peptide_quant_key_vector getExcludedKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("excludedkey");
        }

        public ms_peptide_quant_key_vector getActiveKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("activekey");
        }

        public ms_protein_quant_ratio(string accession, int dbIdx, string ratioName)
        {
            Bag.Set("ctor.accession", accession);
            Bag.Set("ctor.dbIdx", dbIdx);
            Bag.Set("ctor.ratioName", ratioName);
        }

        public ms_peptide_quant_key_vector getOutlierKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("outlierkey");
        }

        public ms_peptide_quant_key_vector getSkippedKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("skippedkey");
        }

        public int getValue()
        {
            return Bag.Get<int>("value");
        }

        public int getSampleSize()
        {
            return Bag.Get<int>("samplesize");
        }

        public bool isMissing()
        {
            return Bag.Get<bool>("missing");
        }

        public double? getStandardDeviation()
        {
            return Bag.Get<double?>("standarddeviation");
        }

        public bool isLogNormal()
        {
            return Bag.Get<bool>("lognormal");
        }

        public bool isSignificant()
        {
            return Bag.Get<bool>("significant");
        }

        public double getHypothesisPvalue()
        {
            return Bag.Get<double>("hypothesispvalue");
        }
    }

    public partial class ms_quant_average : ms_errors
    {
        public ms_quant_average() { }

        public string getSelection()
        {
            return Bag.Get<string>("selection") ?? "";
        }

        public void setSelection(string arg0)
        {
            Bag.Set("selection", arg0);
        }

        public int getReferenceHitId()
        {
            return Bag.Get<int>("referencehitid");
        }

        public int getReferenceMemberNumber()
        {
            return Bag.Get<int>("referencemembernumber");
        }

        public int isReferenceUserSelected()
        {
            return Bag.Get<int>("referenceuserselected");
        }

        public string getReferenceAccession()
        {
            return Bag.Get<string>("referenceaccession") ?? "";
        }

        public string getReferenceDatabase()
        {
            return Bag.Get<string>("referencedatabase") ?? "";
        }

        public void setReferenceAccession(string accession)
        {
            Bag.Set("referenceaccession", accession);
        }

        public void setReferenceAmount(string arg0)
        {
            Bag.Set("referenceamount", arg0);
        }

        public void setReferenceDatabase(string arg0)
        {
            Bag.Set("referencedatabase", arg0);
        }

        public object getReferenceAmount()
        {
            return Bag.Get<object>("referenceamount");
        }
    }

    public partial class ms_quant_component : ms_errors
    {
        public ms_quant_component() { }

        public int getNumberOfFileIndexes()
        {
            return (int)Bag.Count("fileindexe");
        }

        public int getNumberOfModificationGroups()
        {
            return (int)Bag.Count("modificationgroup");
        }

        public ms_quant_modgroup getModificationGroupByNumber(int arg0)
        {
            return Bag.Get<ms_quant_modgroup>("modificationgroup", arg0);
        }

        public bool haveFileIndex()
        {
            return Bag.Has("fileindex");
        }

        public int getFileIndex()
        {
            return Bag.Get<int>("fileindex");
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public int getNumberOfIsotopes()
        {
            return (int)Bag.Count("isotope");
        }

        public ms_quant_isotope getIsotope(int arg0)
        {
            return Bag.Get<ms_quant_isotope>("isotope", arg0);
        }

        public void setFileIndex(int arg0)
        {
            Bag.Set("fileindex", arg0);
        }

        public void setName(string arg0)
        {
            Bag.Set("name", arg0);
        }

        public ms_quant_component_file_index getFileIndex(int value)
        {
            return Bag.Get<ms_quant_component_file_index>("fileindex", value);
        }

        public ms_quant_moverz getMoverz()
        {
            return Bag.GetOrNew<ms_quant_moverz>("moverz");
        }

        public int getNumberOfCorrections()
        {
            return (int)Bag.Count("correction");
        }

        public ms_quant_correction getCorrection(int arg0)
        {
            return Bag.Get<ms_quant_correction>("correction", arg0);
        }

        public bool haveSatellite()
        {
            return Bag.Has("satellite");
        }
    }

    public partial class ms_quant_component_file_index : ms_quant_file_index
    {
        public ms_quant_component_file_index() { }

        public bool haveFraction()
        {
            return Bag.Has("fraction");
        }

        public int? getFraction()
        {
            return Bag.Get<int?>("fraction");
        }

        public int getContent()
        {
            return Bag.Get<int>("content");
        }
    }

    public partial class ms_quant_configfile : ms_errors
    {
        public ms_quant_configfile() { }

        public ms_quant_method getMethodByNumber(int arg0)
        {
            return Bag.Get<ms_quant_method>("method", arg0);
        }

        public void setSchemaDirectory(string xmlSchemaPath)
        {
            Bag.Set("schemadirectory", xmlSchemaPath);
        }

        public void appendMethod(ms_quant_method searchMethod)
        {
            Bag.Add("method", searchMethod);
        }

        public string save_buffer()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
            return "";
        }

        public ms_quant_configfile(ms_quant_configfile quantConfigFile)
        {
            if (quantConfigFile != null)
            {
                Bag.CopyFrom(quantConfigFile.Bag);
            }
        }

        public ms_quant_configfile(string configFile, string quantitationSchemaFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.quantitationSchemaFile", quantitationSchemaFile);
            Bag.Set("ctor.settings", settings);
            CannotRead(configFile);
        }

        public void setFileName(string absoluteName)
        {
            Bag.Set("filename", absoluteName);
        }

        public void save_file()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
        }

        public void read_buffer(string xml)
        {
            CannotRead(xml);
        }

        public void setSchemaFileName(string quantitationSchemaFile)
        {
            Bag.Set("schemafilename", quantitationSchemaFile);
        }

        public int getNumberOfMethods()
        {
            return (int)Bag.Count("method");
        }
    }

    public partial class ms_quant_correction : ms_errors
    {
        public ms_quant_correction() { }

        public bool haveElement()
        {
            return Bag.Has("element");
        }

        public string getElement()
        {
            return Bag.Get<string>("element") ?? "";
        }

        public object getContent()
        {
            return Bag.Get<object>("content");
        }
    }

    public partial class ms_quant_file_index : ms_errors
    {
        public ms_quant_file_index() { }

        public bool haveFraction()
        {
            return Bag.Has("fraction");
        }

        public int getContent()
        {
            return Bag.Get<int>("content");
        }

        public int? getFraction()
        {
            return Bag.Get<int?>("fraction");
        }
    }

    public partial class ms_quant_integration : ms_errors
    {
        public ms_quant_integration() { }

        public string getMethod()
        {
            return Bag.Get<string>("method") ?? "";
        }

        public string getSource()
        {
            return Bag.Get<string>("source") ?? "";
        }

        public void setMethod(string arg0)
        {
            Bag.Set("method", arg0);
        }

        public void setSource(string arg0)
        {
            Bag.Set("source", arg0);
        }

        public string getMatchedRho()
        {
            return Bag.Get<string>("matchedrho") ?? "";
        }

        public string getAllChargeStatesThreshold()
        {
            return Bag.Get<string>("allchargestatesthreshold") ?? "";
        }

        public string getXicThreshold()
        {
            return Bag.Get<string>("xicthreshold") ?? "";
        }

        public object getXicMaxWidth()
        {
            return Bag.Get<object>("xicmaxwidth");
        }

        public object getXicSmoothing()
        {
            return Bag.Get<object>("xicsmoothing");
        }

        public bool isSimpleRatio()
        {
            return Bag.Get<bool>("simpleratio");
        }

        public bool isAllChargeStates()
        {
            return Bag.Get<bool>("allchargestate");
        }

        public bool isAllowElutionShift()
        {
            return Bag.Get<bool>("allowelutionshift");
        }

        public object getElutionTimeDelta()
        {
            return Bag.Get<object>("elutiontimedelta");
        }

        public object getElutionTimeDeltaUnit()
        {
            return Bag.Get<object>("elutiontimedeltaunit");
        }

        public bool haveXicSmoothing()
        {
            return Bag.Has("xicsmoothing");
        }

        public bool haveXicMaxWidth()
        {
            return Bag.Has("xicmaxwidth");
        }

        public bool haveMatchedRho()
        {
            return Bag.Has("matchedrho");
        }

        public bool haveElutionProfileCorrelationThreshold()
        {
            return Bag.Has("elutionprofilecorrelationthreshold");
        }

        public object getElutionProfileCorrelationThreshold()
        {
            return Bag.Get<object>("elutionprofilecorrelationthreshold");
        }
    }

    public partial class ms_quant_isotope : ms_errors
    {
        public ms_quant_isotope() { }

        public bool haveNew()
        {
            return Bag.Has("new");
        }

        public bool haveOld()
        {
            return Bag.Has("old");
        }

        public string getOld()
        {
            return Bag.Get<string>("old") ?? "";
        }

        public string getNew()
        {
            return Bag.Get<string>("new") ?? "";
        }
    }

    public partial class ms_quant_localdef : ms_errors
    {
        public ms_quant_localdef() { }
    }

    public partial class ms_quant_method : ms_errors
    {
        public enum QuantitationProtocolCompatibility
        {
            MP_ERROR_NO_ERROR = 0,
        }

        public enum incompatibleMethodInfo
        {
            METHODS_INFO_COMPATIBLE = 0,
        }

        public ms_quant_method() { }

        public ms_quant_protocol getProtocol()
        {
            return Bag.GetOrNew<ms_quant_protocol>("protocol");
        }

        public ms_quant_integration getIntegration()
        {
            return Bag.GetOrNew<ms_quant_integration>("integration");
        }

        public int getNumberOfReportRatios()
        {
            return (int)Bag.Count("reportratio");
        }

        public ms_quant_ratio getReportRatioByNumber(int jdx)
        {
            return Bag.Get<ms_quant_ratio>("reportratio", jdx);
        }

        public void setProteinRatioType(string valueStr)
        {
            Bag.Set("proteinratiotype", valueStr);
        }

        public bool haveProtScoreType()
        {
            return Bag.Has("protscoretype");
        }

        public string getProtScoreType()
        {
            return Bag.Get<string>("protscoretype") ?? "";
        }

        public bool haveShowSubSets()
        {
            return Bag.Has("showsubset");
        }

        public string getShowSubSets()
        {
            return Bag.Get<string>("showsubset") ?? "";
        }

        public bool haveRequireBoldRed()
        {
            return Bag.Has("requireboldred");
        }

        public bool isRequireBoldRed()
        {
            return Bag.Get<bool>("requireboldred");
        }

        public bool haveSigThresholdValue()
        {
            return Bag.Has("sigthresholdvalue");
        }

        public string getSigThresholdValue()
        {
            return Bag.Get<string>("sigthresholdvalue") ?? "";
        }

        public bool haveName()
        {
            return Bag.Has("name");
        }

        public int getNumberOfComponents()
        {
            return (int)Bag.Count("component");
        }

        public ms_quant_method.QuantitationProtocolCompatibility isMethodCompatible(ms_quant_method quantitationMethod, out string localizedString)
        {
            localizedString = "";
            return Bag.Get<ms_quant_method.QuantitationProtocolCompatibility>("methodcompatible", quantitationMethod);
        }

        public void copyFrom(ms_quant_method arg0)
        {
            Bag.CopyFrom(arg0.Bag);
        }

        public ms_quant_component getComponentByNumber(int arg0)
        {
            return Bag.Get<ms_quant_component>("component", arg0);
        }

        public string getProteinRatioType()
        {
            return Bag.Get<string>("proteinratiotype") ?? "";
        }

        public ms_quant_component getComponentByName(string component)
        {
            return Bag.Get<ms_quant_component>("componentbyname", component);
        }

        public bool haveIntegration()
        {
            return Bag.Has("integration");
        }

        public bool haveQuality()
        {
            return Bag.Has("quality");
        }

        public ms_quant_quality getQuality()
        {
            return Bag.GetOrNew<ms_quant_quality>("quality");
        }

        public void clearComponents()
        {
            Bag.Clear("component");
        }

        public void clearReportRatios()
        {
            Bag.Clear("reportratio");
        }

        public void appendComponent(ms_quant_component component)
        {
            Bag.Add("component", component);
        }

        public void appendReportRatio(ms_quant_ratio ratio)
        {
            Bag.Add("reportratio", ratio);
        }

        public ms_quant_method(ms_quant_method method)
        {
            if (method != null)
            {
                Bag.CopyFrom(method.Bag);
            }
        }

        public void setProtScoreType(string newScoreType)
        {
            Bag.Set("protscoretype", newScoreType);
        }

        public bool haveNormalisation()
        {
            return Bag.Has("normalisation");
        }

        public ms_quant_normalisation getNormalisation()
        {
            return Bag.GetOrNew<ms_quant_normalisation>("normalisation");
        }

        public void setNormalisation(ms_quant_normalisation arg0)
        {
            Bag.Set("normalisation", arg0);
        }

        public ms_quant_outliers getOutliers()
        {
            return Bag.GetOrNew<ms_quant_outliers>("outlier");
        }

        public void setOutliers(ms_quant_outliers arg0)
        {
            Bag.Set("outlier", arg0);
        }

        public bool haveProtocol()
        {
            return Bag.Has("protocol");
        }

        public bool isConstrainSearch()
        {
            return Bag.Get<bool>("constrainsearch");
        }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public int getMinNumPeptides()
        {
            return Bag.Get<int>("minnumpeptide");
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public bool isReportDetail()
        {
            return Bag.Get<bool>("reportdetail");
        }

        public bool haveDescription()
        {
            return Bag.Has("description");
        }
    }

    public partial class ms_quant_modgroup : ms_errors
    {
        public ms_quant_modgroup() { }

        public int getNumberOfLocalDefinitions()
        {
            return (int)Bag.Count("localdefinition");
        }

        public ms_quant_localdef getLocalDefinition(int arg0)
        {
            return Bag.Get<ms_quant_localdef>("localdefinition", arg0);
        }

        public int getNumberOfModFiles()
        {
            return (int)Bag.Count("modfile");
        }

        public string getModFile(int arg0)
        {
            return Bag.Get<string>("modfile", arg0) ?? "";
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public string getMode()
        {
            return Bag.Get<string>("mode") ?? "";
        }

        public bool isRequired()
        {
            return Bag.Get<bool>("required");
        }
    }

    public partial class ms_quant_moverz : ms_errors
    {
        public ms_quant_moverz() { }

        public object getMonoisotopic()
        {
            return Bag.Get<object>("monoisotopic");
        }
    }

    public partial class ms_quant_normalisation : ms_errors
    {
        public ms_quant_normalisation() { }

        public string getMethod()
        {
            return Bag.Get<string>("method") ?? "";
        }

        public void setMethod(string arg0)
        {
            Bag.Set("method", arg0);
        }

        public object getProteins()
        {
            return Bag.Get<object>("protein");
        }

        public object getPeptides()
        {
            return Bag.Get<object>("peptide");
        }

        public int getNumberOfParameters()
        {
            return (int)Bag.Count("parameter");
        }

        public int getParameterByNumber(int arg0)
        {
            return Bag.Get<int>("parameter", arg0);
        }

        public bool haveMethod()
        {
            return Bag.Has("method");
        }
    }

    public partial class ms_quant_numerator : ms_errors
    {
        public ms_quant_numerator() { }

        public void setCoefficient(string arg0)
        {
            Bag.Set("coefficient", arg0);
        }

        public void setName(object arg0)
        {
            Bag.Set("name", arg0);
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public string getCoefficient()
        {
            return Bag.Get<string>("coefficient") ?? "";
        }
    }

    public partial class ms_quant_outliers : ms_errors
    {
        public ms_quant_outliers() { }

        public string getMethod()
        {
            return Bag.Get<string>("method") ?? "";
        }

        public void setMethod(string outliersString)
        {
            Bag.Set("method", outliersString);
        }
    }

    public partial class ms_quant_protocol : ms_errors
    {
        public ms_quant_protocol() { }

        public ms_quant_average getAverage()
        {
            return Bag.GetOrNew<ms_quant_average>("average");
        }

        public object getReplicate()
        {
            return Bag.Get<object>("replicate");
        }

        public object getPrecursor()
        {
            return Bag.Get<object>("precursor");
        }

        public object getMultiplex()
        {
            return Bag.Get<object>("multiplex");
        }

        public object getType()
        {
            return Bag.Get<object>("type");
        }

        public object getReporter()
        {
            return Bag.Get<object>("reporter");
        }
    }

    public partial class ms_quant_quality : ms_errors
    {
        public ms_quant_quality() { }

        public string getIsolatedPrecursorThreshold()
        {
            return Bag.Get<string>("isolatedprecursorthreshold") ?? "";
        }

        public string getPepThresholdType()
        {
            return Bag.Get<string>("pepthresholdtype") ?? "";
        }

        public double getPepThresholdValue()
        {
            return Bag.Get<double>("pepthresholdvalue");
        }

        public void setPepThresholdType(string arg0)
        {
            Bag.Set("pepthresholdtype", arg0);
        }

        public void setPepThresholdValue(string arg0)
        {
            Bag.Set("pepthresholdvalue", arg0);
        }

        public bool havePepThresholdType()
        {
            return Bag.Has("pepthresholdtype");
        }

        public bool isUniquePepseq()
        {
            return Bag.Get<bool>("uniquepepseq");
        }

        public object getMinPrecursorCharge()
        {
            return Bag.Get<object>("minprecursorcharge");
        }

        public object haveIsolatedPrecursor()
        {
            return default(object);
        }

        public bool isIsolatedPrecursor()
        {
            return Bag.Get<bool>("isolatedprecursor");
        }

        public object haveTotalIntensity()
        {
            return default(object);
        }

        public bool isTotalIntensity()
        {
            return Bag.Get<bool>("totalintensity");
        }

        public object getTotalIntensityThreshold()
        {
            return Bag.Get<object>("totalintensitythreshold");
        }
    }

    public partial class ms_quant_ratio : ms_errors
    {
        public ms_quant_ratio() { }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public void appendNumerator(ms_quant_numerator numerator)
        {
            Bag.Add("erator", numerator);
        }

        public void appendDenominator(ms_quant_numerator denominator)
        {
            Bag.Add("denominator", denominator);
        }

        public void setName(object arg0)
        {
            Bag.Set("name", arg0);
        }

        public int getNumberOfNumerators()
        {
            return (int)Bag.Count("numerator");
        }

        public ms_quant_numerator getNumeratorByNumber(int arg0)
        {
            return Bag.Get<ms_quant_numerator>("erator", arg0);
        }

        public int getNumberOfDenominators()
        {
            return (int)Bag.Count("denominator");
        }

        public ms_quant_numerator getDenominatorByNumber(int arg0)
        {
            return Bag.Get<ms_quant_numerator>("denominator", arg0);
        }
    }

    public partial class ms_quant_stats : ms_errors
    {
        public ms_quant_stats() { }

        public static void detectOutliers(vectord vecVals, string arg1, out uint low, out uint high)
        {
            low = default(uint);
            high = default(uint);
        }
    }

    public partial class ms_quantitation : ms_errors
    {
        public ms_quantitation() { }

        public ms_protein_quant_ratio getProteinRatio(string accession, int dB, string ratioName)
        {
            return Bag.Get<ms_protein_quant_ratio>("proteinratio", accession, dB, ratioName);
        }

        public bool isPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<bool>("peptideratioexcluded", key, ratioName);
        }

        public ms_protein_quant_ratio getProteinRatio(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector included, ms_peptide_quant_key_vector excluded)
        {
            return Bag.Get<ms_protein_quant_ratio>("proteinratio", accession, dbIdx, ratioName, included, excluded);
        }

        public void setPeptideRatioIncluded(ms_peptide_quant_key key, string ratioName)
        {
            Bag.Set("peptideratioincluded", key, ratioName);
        }

        public void setPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            Bag.Set("peptideratioexcluded", key, ratioName);
        }

        public ms_peptide_quant_key_vector getPeptideQuantKeys(string accession, int dbIdx)
        {
            return Bag.Get<ms_peptide_quant_key_vector>("peptidequantkey", accession, dbIdx);
        }

        public ms_peptide_quant_ratio getPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<ms_peptide_quant_ratio>("peptideratio", key, ratioName);
        }

        public double getPeptideRatioNormalisationBase(string ratioName)
        {
            return Bag.Get<double>("peptiderationormalisationbase", ratioName);
        }

        public ms_quant_method getQuantitationMethod()
        {
            return Bag.GetOrNew<ms_quant_method>("quantitationmethod");
        }

        public bool hasPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<bool>("peptideratio", key, ratioName);
        }

        public void setMinNumPeptides(int value)
        {
            Bag.Set("minnumpeptide", value);
        }

        public void setPeptideRatioNormalisationBase(string ratioName, double arg1)
        {
            Bag.Set("peptiderationormalisationbase", ratioName, arg1);
        }

        public void setQuantOutliers(ms_quant_outliers qo)
        {
            Bag.Set("quantoutlier", qo);
        }

        public void clearHeaderFields()
        {
            Bag.Clear("headerfield");
        }

        public void clearRawFileFields()
        {
            Bag.Clear("rawfilefield");
        }

        public void addRawFileField(uint ff, string arg1, string arg2)
        {
            Bag.Add("rawfilefield", new object[] { ff, arg1, arg2 });
        }

        public void addHeaderField(string key, string value)
        {
            Bag.Add("headerfield", new object[] { key, value });
        }
    }

    public partial class ms_xic : ms_errors
    {
        public enum peakState
        {
            ms_xic_state_peak = 0,
            PS_NONE = 1,
        }

        public ms_xic() { }

        public global::quasanix.msparser.ms_xic.peakState? getPeakState()
        {
            return Bag.Get<global::quasanix.msparser.ms_xic.peakState?>("peakstate");
        }

        public int getPeakStartIndex()
        {
            return Bag.Get<int>("peakstartindex");
        }

        public int? getPeakStartScanId()
        {
            return Bag.Get<int?>("peakstartscanid");
        }

        public int getPeakEndIndex()
        {
            return Bag.Get<int>("peakendindex");
        }

        public int? getPeakEndScanId()
        {
            return Bag.Get<int?>("peakendscanid");
        }

        public int getRegionStartIndex()
        {
            return Bag.Get<int>("regionstartindex");
        }

        public int? getRegionStartScanId()
        {
            return Bag.Get<int?>("regionstartscanid");
        }

        public int getRegionEndIndex()
        {
            return Bag.Get<int>("regionendindex");
        }

        public int? getRegionEndScanId()
        {
            return Bag.Get<int?>("regionendscanid");
        }

        public double getElutionTimeShift()
        {
            return Bag.Get<double>("elutiontimeshift");
        }

        public int getStartScanId()
        {
            return Bag.Get<int>("startscanid");
        }

        public int getEndScanId()
        {
            return Bag.Get<int>("endscanid");
        }

        public int getNumPoints()
        {
            return (int)Bag.Count("point");
        }

        public void getPoint(int scan, ref double rt, ref int id, ref double ic) { }

        public int getStartIndex()
        {
            return Bag.Get<int>("startindex");
        }

        public bool getUseTimeShift()
        {
            return Bag.Get<bool>("usetimeshift");
        }

        public double getRtPeakStart()
        {
            return Bag.Get<double>("rtpeakstart");
        }

        public double getRtPeakEnd()
        {
            return Bag.Get<double>("rtpeakend");
        }

        public double getRtRegionEnd()
        {
            return Bag.Get<double>("rtregionend");
        }

        public void getRt(ref double rangeStartRT, ref double rangeEndRT) { }
    }
}

// Stand-in for quasanix.msparser: the quantitation classes (quantitation method configuration, MS1/MS2 quantitation results, ratios, XICs).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_matrix : ms_errors
    {
        public ms_matrix() { }

        public double getCR(uint column, uint row)
        {
            return Bag.Get<double>("cr", column, row);
        }

        /// <summary>
        /// Always returns 0, as sizej does, however many values getCR holds, so loops bounded by
        /// sizei or sizej run no times in this stub; the library returns the matrix's dimensions.
        /// </summary>
        public uint sizei()
        {
            return default(uint);
        }

        public uint sizej()
        {
            return default(uint);
        }
    }

    public partial class ms_ms1quant_charge_state : ms_errors
    {
        public ms_ms1quant_charge_state() { }

        /// <summary>
        /// Both overloads always set scanId and area to 0, and only the bool result comes from
        /// stored values; the library fills scanId and area for the requested bucket.
        /// </summary>
        public bool getBucket(int number, out uint scanId, out double area)
        {
            scanId = default(uint);
            area = default(double);
            return Bag.Get<bool>("bucket", number);
        }

        public bool getBucket(int value, int number, out uint scanId, out double area)
        {
            scanId = default(uint);
            area = default(double);
            return Bag.Get<bool>("bucket", value, number);
        }

        public double getBucketWidth()
        {
            return Bag.Get<double>("bucketwidth");
        }

        public vectord getCalcMz()
        {
            return Bag.GetOrNew<vectord>("calcmz");
        }

        public double getCorrectedMaxSPPwidth()
        {
            return Bag.Get<double>("correctedmaxsppwidth");
        }

        public double getCorrectedMinSPPwidth()
        {
            return Bag.Get<double>("correctedminsppwidth");
        }

        public double getCorrectedSPPwidth()
        {
            return Bag.Get<double>("correctedsppwidth");
        }

        public vectori getIdx2Comp()
        {
            return Bag.GetOrNew<vectori>("idx2comp");
        }

        public double getMatchedFraction()
        {
            return Bag.Get<double>("matchedfraction");
        }

        public double getMatchedRho()
        {
            return Bag.Get<double>("matchedrho");
        }

        public double getMaxAlignment()
        {
            return Bag.Get<double>("maxalignment");
        }

        public int getNumberOfBuckets()
        {
            return (int)Bag.Count("bucket");
        }

        public int getNumberOfBuckets(int value)
        {
            return Bag.Get<int>("bucket", value);
        }

        public double getTotalIntensity()
        {
            return Bag.Get<double>("totalintensity");
        }
    }

    public partial class ms_ms1quant_match : ms_errors
    {
        public ms_ms1quant_match() { }

        /// <summary>
        /// Does nothing in this stub, so a flag stored by setHitRatioExcluded stays and
        /// isHitRatioExcluded keeps reporting it; the library clears that exclusion.
        /// </summary>
        public void clearHitRatioExcluded(string text, int value, int value2) { }

        public int getChargeState()
        {
            return Bag.Get<int>("chargestate");
        }

        public ms_ms1quant_charge_state getChargeStateData()
        {
            return Bag.GetOrNew<ms_ms1quant_charge_state>("chargestatedata");
        }

        public ms_ms1quant_match_component getComponent(int ic)
        {
            return Bag.Get<ms_ms1quant_match_component>("component", ic);
        }

        public ms_ms1quant_match_component getComponent(string componentName)
        {
            return Bag.Get<ms_ms1quant_match_component>("component", componentName);
        }

        public string getConciseLabelFreeVarMods()
        {
            return Bag.Get<string>("conciselabelfreevarmod") ?? "";
        }

        public ms_matrix getCorrectionMatrix()
        {
            return Bag.GetOrNew<ms_matrix>("correctionmatrix");
        }

        public int getDataSourceId()
        {
            return Bag.Get<int>("datasourceid");
        }

        public ms_peptide_quant_key getKey()
        {
            return Bag.GetOrNew<ms_peptide_quant_key>("key");
        }

        public string getLabelFreeVarMods()
        {
            return Bag.Get<string>("labelfreevarmod") ?? "";
        }

        public int getNumComponents()
        {
            return (int)Bag.Count("component");
        }

        public ms_ms1quant_match_ratio getPeptideRatio(int number)
        {
            return Bag.Get<ms_ms1quant_match_ratio>("peptideratio", number);
        }

        public ms_ms1quant_match_ratio getPeptideRatio(string ratio)
        {
            return Bag.Get<ms_ms1quant_match_ratio>("peptideratio", ratio);
        }

        public string getPeptideString()
        {
            return Bag.Get<string>("peptidestring") ?? "";
        }

        public ms_matrix getPerfectObservedMatrix()
        {
            return Bag.GetOrNew<ms_matrix>("perfectobservedmatrix");
        }

        public bool isHitRatioExcluded(string ratioName, int number, int number2)
        {
            return Bag.Get<bool>("hitratioexcluded", ratioName, number, number2);
        }

        public bool isHitRatioOutlier(string ratioName, int number, int number2)
        {
            return Bag.Get<bool>("hitratiooutlier", ratioName, number, number2);
        }

        public void setHitRatioExcluded(string text, int value, int value2)
        {
            Bag.Set("hitratioexcluded", text, value, value2);
        }
    }

    public partial class ms_ms1quant_match_component : ms_errors
    {
        public ms_ms1quant_match_component() { }

        public string getComponent()
        {
            return Bag.Get<string>("component") ?? "";
        }

        public int getFileIndex(int number)
        {
            return Bag.Get<int>("fileindex", number);
        }

        public double getMoverz()
        {
            return Bag.Get<double>("moverz");
        }

        public int getNumFileIndexesMatched()
        {
            return (int)Bag.Count("fileindexesmatched");
        }

        public int getNumPeptides()
        {
            return (int)Bag.Count("peptide");
        }

        public int getNumPeptides(int fileIndex)
        {
            return Bag.Get<int>("peptide", fileIndex);
        }

        public int getNumRanges(int fileIndex)
        {
            return Bag.Get<int>("range", fileIndex);
        }

        /// <summary>
        /// Both overloads leave query and rank exactly as the caller passed them; the library
        /// writes the peptide's query and rank into them.
        /// </summary>
        public void getPeptideKey(int iPep, ref int query, ref int rank) { }

        public void getPeptideKey(int fileIndex, int iPep, ref int query, ref int rank) { }

        public ms_xic getRange(int fileIndex, int number)
        {
            return Bag.Get<ms_xic>("range", fileIndex, number);
        }

        public double getRelativeMass()
        {
            return Bag.Get<double>("relativemass");
        }

        public ms_xic getXic()
        {
            return Bag.GetOrNew<ms_xic>("xic");
        }

        public ms_xic getXic(int fileIndex)
        {
            return Bag.Get<ms_xic>("xic", fileIndex);
        }

        public bool isComponentIdentified()
        {
            return Bag.Get<bool>("componentidentified");
        }

        public bool isComponentIdentified(int fileIndex)
        {
            return Bag.Get<bool>("componentidentified", fileIndex);
        }
    }

    public partial class ms_ms1quant_match_ratio : ms_errors
    {
        public enum ratioStatusCode
        {
            UNKNOWN = 0,
            SUCCESS = 1,
            TOTAL_INTENSITY_TOO_LOW = 2,
            SIGMA = 3,
            INFINITE_RATIO = 4,
            UNMATCHED_PEAKS = 5,
            ISOLATED_PRECURSOR = 6,
            NEGATIVE_RATIO = 7,
            NODATA = 8,
            ZERO_RATIO = 9,
        }

        public ms_ms1quant_match_ratio() { }

        public double getQuality()
        {
            return Bag.Get<double>("quality");
        }

        public string getRatioName()
        {
            return Bag.Get<string>("rationame") ?? "";
        }

        public int getStatus()
        {
            return Bag.Get<int>("statu");
        }

        public double getValue()
        {
            return Bag.Get<double>("value");
        }

        public bool isSet()
        {
            return Bag.Get<bool>("set");
        }
    }

    public partial class ms_ms1quant_peptide_status : ms_errors
    {
        public enum peptideStatus
        {
            PS_OK,
            PS_NOTUNIQUE,
            PS_DUPLICATESAMEQUERY,
            PS_EXCLUDE_LOCALDEF,
            PS_EXCLUDE_MODFILE,
            PS_EXCLUDE_UNMODIFIED,
            PS_EXPECTGREATERTHAN,
            PS_LESSTHANIDENTITY,
            PS_MINCHARGE,
            PS_NOTPARTOFQUANTITATION,
            PS_SCORELESSHOMOLOGY,
            PS_SCORELESSIDENTITY_NOHOMO,
            PS_SCORELESSTHRESHOLD
        }

        public ms_ms1quant_peptide_status() { }

        public string getComponent()
        {
            return Bag.Get<string>("component") ?? "";
        }

        public ms_ms1quant_peptide_status.peptideStatus getStatus()
        {
            return Bag.Get<ms_ms1quant_peptide_status.peptideStatus>("statu");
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
            BUGFIX_MSQUANT_12409 = BUGFIX_12409,
        }

        public ms_ms1quantitation() { }

        public ms_ms1quantitation(ms_peptidesummary peptideSummary, ms_quant_method qm)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.qm", qm);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        /// <summary>
        /// Always returns 0, whatever the vector holds; the library counts the distinct peptides
        /// among the given keys.
        /// </summary>
        public int countDistinctPeptides(ms_peptide_quant_key_vector peptideQuantKeyVector)
        {
            return default(int);
        }

        /// <summary>
        /// Always returns false and never fills peptideStatus; the library looks up the status for
        /// the given query and rank.
        /// </summary>
        public bool findPeptideStatus(int query, int rank, ms_ms1quant_peptide_status peptideStatus)
        {
            return default(bool);
        }

        /// <summary>
        /// Never writes avgIntsity or numUsed, so they keep the caller's values, and only the bool
        /// result comes from stored values; the library returns the average intensity and the
        /// number of peptides used.
        /// </summary>
        public bool getAveragePeptideIntensity(string accession, int db, ref double avgIntsity, ref int numUsed, ms_peptide_quant_key_vector activeKeys, ms_peptide_quant_key_vector inactiveKeys)
        {
            return Bag.Get<bool>("averagepeptideintensity", accession, db, activeKeys, inactiveKeys);
        }

        public ms_quant_average getAverageResults()
        {
            return Bag.GetOrNew<ms_quant_average>("averageresult");
        }

        public ms_protein getHit(int number)
        {
            return Bag.Get<ms_protein>("hit", number);
        }

        public ms_ms1quant_match getMatch(ms_peptide_quant_key key)
        {
            return Bag.Get<ms_ms1quant_match>("match", key);
        }

        public ms_ms1quant_match getMatch(int number)
        {
            return Bag.Get<ms_ms1quant_match>("match", number);
        }

        public ms_ms1quant_match getMatchForHit(int number, int query, int memberNumber)
        {
            return Bag.Get<ms_ms1quant_match>("matchforhit", number, query, memberNumber);
        }

        public int getNumHits()
        {
            return (int)Bag.Count("hit");
        }

        public int getNumMatches()
        {
            return (int)Bag.Count("match");
        }

        public int getNumMatchesForHit(int query, int memberNumber)
        {
            return Bag.Get<int>("matchesforhit", query, memberNumber);
        }

        public bool isDataCached(ms_ms1quantitation.MS1QUANT_BUGFIX_NUM ms1quantBugfixNum)
        {
            return Bag.Get<bool>("datacached", ms1quantBugfixNum);
        }

        public void loadCdbFile(string filePath, string filePath2)
        {
            CannotRead(filePath);
        }

        public bool loadCdbFile(string cdbFilename, string cacheFilename, bool revalidateQualityThresholds)
        {
            CannotRead(cdbFilename);
            return default(bool);
        }

        public bool loadXmlFile(string xmlFilename, string xmlSchemaPath)
        {
            CannotRead(xmlFilename);
            return default(bool);
        }

        public void mergeQuantitationResults(VectorString ms1QuantResultFiles, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS mergeQuantResultsFlags)
        {
            CannotRead(string.Join(", ", ms1QuantResultFiles));
        }

        public void mergeQuantitationResults(VectorString ms1QuantResultFiles, VectorString ms1QuantCacheFiles, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS mergeQuantResultsFlags)
        {
            CannotRead(string.Join(", ", ms1QuantResultFiles));
        }

        public bool mergeQuantitationResults(VectorString cdbFilenames, VectorString cacheFilenames, ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS mergeQuantResultsFlags, ms_quant_method originalMethod)
        {
            CannotRead(string.Join(", ", cdbFilenames));
            return default(bool);
        }

        /// <summary>
        /// Both open methods return null without adding an error, so a caller cannot tell this from
        /// a failed open; the library opens the given results and returns an object holding them.
        /// </summary>
        public static ms_ms1quantitation openQuantitationCdbResults(ms_peptidesummary peptideSummary, ms_quant_method quantitationMethod, string text, string text2)
        {
            return default(ms_ms1quantitation);
        }

        public static ms_ms1quantitation openQuantitationXmlResults(ms_peptidesummary peptideSummary, ms_quant_method quantitationMethod, string text)
        {
            return default(ms_ms1quantitation);
        }

        /// <summary>
        /// Returns null without adding an error; the library returns an object for the opened
        /// results.
        /// </summary>
        public static ms_quantitation openQuantitationXmlResults(ms_peptidesummary peptideSummary, ms_quant_method quantMethod, string text, string xmlSchemaPath)
        {
            return default(ms_quantitation);
        }

        /// <summary>
        /// Never reads the file named by text, always returns false and sets all four counters to
        /// 0; the library reads these counters from the file.
        /// </summary>
        public static bool readResultCounters(string text, out int version, out int numProtsInFile, out int min, out int max)
        {
            version = default(int);
            numProtsInFile = default(int);
            min = default(int);
            max = default(int);
            return default(bool);
        }

        public bool saveCdbFile(string mergedCDB, string mergedCache)
        {
            CannotWrite(mergedCDB);
            return default(bool);
        }

        public bool saveXmlFile(string xmlFilename, bool completeReport)
        {
            CannotWrite(xmlFilename);
            return default(bool);
        }

        /// <summary>Sets the reference protein of the average results.</summary>
        public void setAverageReferenceProtein(string accession, int number, bool selectedByUser)
        {
            getAverageResults().setReferenceAccession(accession);
            getAverageResults().Bag.Set("referenceuserselected", selectedByUser ? 1 : 0);
        }
    }

    public partial class ms_ms2quantitation : ms_quantitation
    {
        public ms_ms2quantitation() { }

        public ms_ms2quantitation(ms_peptidesummary peptideSummary, ms_quant_method qm)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.qm", qm);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        public void excludeProteinPeptideRatioKeys(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector peptideQuantKeyVector)
        {
            CannotCalculate("the ratio " + ratioName + " of protein " + accession);
        }

        /// <summary>The names of the ratios set for the results file (numbered from 1) by setReportRatioInFile.</summary>
        public VectorString getReportRatioNamesInFile(uint number)
        {
            var names = new VectorString();
            foreach (string name in Bag.List("reportratioinfile#" + number))
            {
                names.Add(name);
            }
            return names;
        }

        public void includeProteinPeptideRatioKeys(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector peptideQuantKeyVector)
        {
            CannotCalculate("the ratio " + ratioName + " of protein " + accession);
        }

        public void loadCdbFile(string cacheFile)
        {
            CannotRead(cacheFile);
        }

        public void loadCdbFiles(VectorString cdbFiles)
        {
            CannotRead(string.Join(", ", cdbFiles));
        }

        public void normaliseIntensities()
        {
            CannotCalculate("normalised intensities");
        }

        public void normalisePeptideRatios()
        {
            CannotCalculate("normalised peptide ratios");
        }

        /// <summary>Records that the results needed are not held (this stand-in reads no results or cache files).</summary>
        private void CannotCalculate(string what)
        {
            addError(ms_errs.ERR_MSP_CANNOT_CALCULATE, "Cannot calculate " + what + ": this build holds no quantitation results");
        }

        public void removeReportRatioInFile(uint number, string text)
        {
            Bag.Remove("reportratioinfile#" + number, text);
            Bag.Clear("reportratioinfile#" + number + "#" + text);
        }

        public bool saveCdbFile(string ms2QuantCDBFile)
        {
            CannotWrite(ms2QuantCDBFile);
            return default(bool);
        }

        public bool saveXmlFile(string xmlFilename, bool completeReport)
        {
            CannotWrite(xmlFilename);
            return default(bool);
        }

        public void setReportRatioInFile(uint number, string text, ms_quant_ratio quantRatio)
        {
            if (!Bag.Has("reportratioinfile", number, text))
            {
                Bag.Add("reportratioinfile#" + number, text);
            }
            Bag.Set("reportratioinfile", number, text, quantRatio);
        }
    }

    public partial class ms_peptide_quant_key : ms_errors
    {
        public ms_peptide_quant_key() { }

        public ms_peptide_quant_key(int number)
        {
            Bag.Set("id", number);
        }

        public ms_peptide_quant_key(int query, int rank)
        {
            Bag.Set("query", query);
            Bag.Set("rank", rank);
        }

        /// <summary>
        /// Always sets charge to 0, and only the bool result comes from stored values; the library
        /// returns the key's charge.
        /// </summary>
        public bool getCharge(out int charge)
        {
            charge = default(int);
            return Bag.Get<bool>("charge");
        }

        public bool getID(out int id)
        {
            id = Bag.Get<int>("id");
            return Bag.Has("id");
        }

        /// <summary>
        /// Always sets opaqueString to empty, and only the bool result comes from stored values;
        /// the library returns the string held in the key.
        /// </summary>
        public bool getOpaqueString(out string opaqueString)
        {
            opaqueString = "";
            return Bag.Get<bool>("opaquestring");
        }

        /// <summary>
        /// Always sets opaqueString to empty and id to 0, whatever the key holds, for example after
        /// the constructor that takes an id; the library returns the key's values.
        /// </summary>
        public bool getOpaqueStringAndID(out string opaqueString, out int id)
        {
            opaqueString = "";
            id = default(int);
            return Bag.Get<bool>("opaquestringandid");
        }

        public bool getQueryAndRank(out int query, out int rank)
        {
            query = Bag.Get<int>("query");
            rank = Bag.Get<int>("rank");
            return Bag.Has("query");
        }

        /// <summary>The key's values, so that two keys made from the same values name the same stored value.</summary>
        public override string ToString()
        {
            return Bag.Has("id") ? "id" + Bag.Get<int>("id") : "q" + Bag.Get<int>("query") + "r" + Bag.Get<int>("rank");
        }
    }

    public partial class ms_peptide_quant_key_vector : ms_errors
    {
        public ms_peptide_quant_key_vector() { }

        public ms_peptide_quant_key get(int idx)
        {
            return Bag.Get<ms_peptide_quant_key>("item", idx);
        }

        public void push(ms_peptide_quant_key peptideKey)
        {
            Bag.Add("item", peptideKey);
        }

        public int size()
        {
            return (int)Bag.Count("item");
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

        public ms_peptide_quant_key getKey()
        {
            return Bag.GetOrNew<ms_peptide_quant_key>("key");
        }

        public double getValue()
        {
            return Bag.Get<double>("value");
        }

        public bool isInfinite()
        {
            return Bag.Get<bool>("infinite");
        }

        public bool isMissing()
        {
            return Bag.Get<bool>("missing");
        }
    }

    public partial class ms_protein_quant_ratio : ms_errors
    {
        public ms_protein_quant_ratio() { }

        public ms_protein_quant_ratio(string accession, int dbIdx, string ratioName)
        {
            Bag.Set("ctor.accession", accession);
            Bag.Set("ctor.dbIdx", dbIdx);
            Bag.Set("rationame", ratioName);
        }

        public ms_peptide_quant_key_vector getActiveKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("activekey");
        }

        public ms_peptide_quant_key_vector getExcludedKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("excludedkey");
        }

        public double getHypothesisPvalue()
        {
            return Bag.Get<double>("hypothesispvalue");
        }

        public double getHypothesisPvalue(out string p_err)
        {
            p_err = "";
            return Bag.Get<double>("hypothesispvalue");
        }

        public ms_peptide_quant_key_vector getOutlierKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("outlierkey");
        }

        public string getRatioName()
        {
            return Bag.Get<string>("rationame") ?? "";
        }

        public int getSampleSize()
        {
            return Bag.Get<int>("samplesize");
        }

        public ms_peptide_quant_key_vector getSkippedKeys()
        {
            return Bag.GetOrNew<ms_peptide_quant_key_vector>("skippedkey");
        }

        public double getStandardDeviation()
        {
            return Bag.Get<double>("standarddeviation");
        }

        public int getValue()
        {
            return Bag.Get<int>("value");
        }

        public bool isLogNormal()
        {
            return Bag.Get<bool>("lognormal");
        }

        public bool isMissing()
        {
            return Bag.Get<bool>("missing");
        }

        public bool isSignificant()
        {
            return Bag.Get<bool>("significant");
        }
    }

    public partial class ms_quant_average : ms_errors
    {
        public ms_quant_average() { }

        public string getNumPeptides()
        {
            return Bag.Get<string>("peptide") ?? "";
        }

        public string getReferenceAccession()
        {
            return Bag.Get<string>("referenceaccession") ?? "";
        }

        public string getReferenceAmount()
        {
            return Bag.Get<string>("referenceamount") ?? "";
        }

        public string getReferenceDatabase()
        {
            return Bag.Get<string>("referencedatabase") ?? "";
        }

        public int getReferenceHitId()
        {
            return Bag.Get<int>("referencehitid");
        }

        public int getReferenceMemberNumber()
        {
            return Bag.Get<int>("referencemembernumber");
        }

        public string getSelection()
        {
            return Bag.Get<string>("selection") ?? "";
        }

        public int isReferenceUserSelected()
        {
            return Bag.Get<int>("referenceuserselected");
        }

        public void setReferenceAccession(string accession)
        {
            Bag.Set("referenceaccession", accession);
        }

        public void setReferenceAmount(string text)
        {
            Bag.Set("referenceamount", text);
        }

        public void setReferenceDatabase(string text)
        {
            Bag.Set("referencedatabase", text);
        }

        public void setSelection(string text)
        {
            Bag.Set("selection", text);
        }
    }

    public partial class ms_quant_component : ms_errors
    {
        public ms_quant_component() { }

        public ms_quant_component(ms_quant_component quantComponent)
        {
            if (quantComponent != null)
            {
                Bag.CopyFrom(quantComponent.Bag);
            }
        }

        public void appendFileIndex(ms_quant_file_index fileIndex)
        {
            Bag.Add("fileindex", fileIndex);
        }

        public ms_quant_correction getCorrection(int number)
        {
            return Bag.Get<ms_quant_correction>("correction", number);
        }

        public int getFileIndex()
        {
            return Bag.Get<int>("fileindex");
        }

        public ms_quant_component_file_index getFileIndex(int value)
        {
            return Bag.Get<ms_quant_component_file_index>("fileindex", value);
        }

        public ms_quant_isotope getIsotope(int number)
        {
            return Bag.Get<ms_quant_isotope>("isotope", number);
        }

        public ms_quant_modgroup getModificationGroupByNumber(int number)
        {
            return Bag.Get<ms_quant_modgroup>("modificationgroup", number);
        }

        public ms_quant_moverz getMoverz()
        {
            return Bag.GetOrNew<ms_quant_moverz>("moverz");
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public int getNumberOfCorrections()
        {
            return (int)Bag.Count("correction");
        }

        public int getNumberOfFileIndexes()
        {
            return (int)Bag.Count("fileindex");
        }

        public int getNumberOfIsotopes()
        {
            return (int)Bag.Count("isotope");
        }

        public int getNumberOfModificationGroups()
        {
            return (int)Bag.Count("modificationgroup");
        }

        public ms_quant_satellite getSatellite()
        {
            return Bag.GetOrNew<ms_quant_satellite>("satellite");
        }

        public bool haveFileIndex()
        {
            return Bag.Has("fileindex");
        }

        public bool haveSatellite()
        {
            return Bag.Has("satellite");
        }

        public void setFileIndex(int number)
        {
            Bag.Set("fileindex", number);
        }

        public void setName(string text)
        {
            Bag.Set("name", text);
        }
    }

    public partial class ms_quant_component_file_index : ms_quant_file_index
    {
        public ms_quant_component_file_index() { }
    }

    public partial class ms_quant_composition : ms_errors
    {
        public ms_quant_composition() { }

        public ms_quant_element getElement(int iElem)
        {
            return Bag.Get<ms_quant_element>("element", iElem);
        }

        public int getNumberOfElements()
        {
            return (int)Bag.Count("element");
        }
    }

    public partial class ms_quant_configfile : ms_configfile_base
    {
        public ms_quant_configfile() { }

        public ms_quant_configfile(ms_quant_configfile quantConfigFile) : base(quantConfigFile) { }

        public ms_quant_configfile(string configFile, string quantitationSchemaFile, ms_connection_settings settings) : base(configFile, settings)
        {
            Bag.Set("ctor.quantitationSchemaFile", quantitationSchemaFile);
        }

        public void appendMethod(ms_quant_method searchMethod)
        {
            Bag.Add("method", searchMethod);
        }

        public ms_quant_method getMethodByName(string quantMethod)
        {
            return Bag.Find<ms_quant_method>("method", m => m.getName() == quantMethod);
        }

        public ms_quant_method getMethodByNumber(int number)
        {
            return Bag.Get<ms_quant_method>("method", number);
        }

        public ms_quant_method getMethodByNumber(uint number)
        {
            return getMethodByNumber((int)number);
        }

        public int getNumberOfMethods()
        {
            return (int)Bag.Count("method");
        }

        public void read_buffer(string xml)
        {
            CannotRead("the given text");
        }

        public string save_buffer()
        {
            CannotWrite("the given text");
            return "";
        }

        public void setSchemaDirectory(string xmlSchemaPath)
        {
            Bag.Set("schemadirectory", xmlSchemaPath);
        }

        public void setSchemaFileName(string quantitationSchemaFile)
        {
            Bag.Set("schemafilename", quantitationSchemaFile);
        }
    }

    public partial class ms_quant_correction : ms_errors
    {
        public ms_quant_correction() { }

        public string getContent()
        {
            return Bag.Get<string>("content") ?? "";
        }

        public string getElement()
        {
            return Bag.Get<string>("element") ?? "";
        }

        public double getShift()
        {
            return Bag.Get<double>("shift");
        }

        public string getType()
        {
            return Bag.Get<string>("type") ?? "";
        }

        public bool haveElement()
        {
            return Bag.Has("element");
        }

        public bool haveShift()
        {
            return Bag.Has("shift");
        }

        public bool haveType()
        {
            return Bag.Has("type");
        }
    }

    public partial class ms_quant_element : ms_errors
    {
        public ms_quant_element() { }

        public int getNumber()
        {
            return Bag.Get<int>("ber");
        }

        public string getSymbol()
        {
            return Bag.Get<string>("symbol") ?? "";
        }
    }

    public partial class ms_quant_file_index : ms_errors
    {
        public ms_quant_file_index() { }

        public int getContent()
        {
            return Bag.Get<int>("content");
        }

        public int getFraction()
        {
            return Bag.Get<int>("fraction");
        }

        public bool haveFraction()
        {
            return Bag.Has("fraction");
        }

        public void setContent(int number)
        {
            Bag.Set("content", number);
        }

        public void setFraction(int number)
        {
            Bag.Set("fraction", number);
        }
    }

    public partial class ms_quant_integration : ms_errors
    {
        public ms_quant_integration() { }

        public string getAllChargeStatesThreshold()
        {
            return Bag.Get<string>("allchargestatesthreshold") ?? "";
        }

        public string getElutionProfileCorrelationThreshold()
        {
            return Bag.Get<string>("elutionprofilecorrelationthreshold") ?? "";
        }

        public string getElutionTimeDelta()
        {
            return Bag.Get<string>("elutiontimedelta") ?? "";
        }

        public bool getElutionTimeDeltaUnit()
        {
            return Bag.Get<bool>("elutiontimedeltaunit");
        }

        public string getMatchedRho()
        {
            return Bag.Get<string>("matchedrho") ?? "";
        }

        public string getMethod()
        {
            return Bag.Get<string>("method") ?? "";
        }

        public string getSource()
        {
            return Bag.Get<string>("source") ?? "";
        }

        public int getXicMaxWidth()
        {
            return Bag.Get<int>("xicmaxwidth");
        }

        public int getXicSmoothing()
        {
            return Bag.Get<int>("xicsmoothing");
        }

        public string getXicThreshold()
        {
            return Bag.Get<string>("xicthreshold") ?? "";
        }

        public bool haveAllowElutionShift()
        {
            return Bag.Has("allowelutionshift");
        }

        public bool haveElutionProfileCorrelationThreshold()
        {
            return Bag.Has("elutionprofilecorrelationthreshold");
        }

        public bool haveMatchedRho()
        {
            return Bag.Has("matchedrho");
        }

        public bool haveXicMaxWidth()
        {
            return Bag.Has("xicmaxwidth");
        }

        public bool haveXicSmoothing()
        {
            return Bag.Has("xicsmoothing");
        }

        public bool isAllChargeStates()
        {
            return Bag.Get<bool>("allchargestate");
        }

        public bool isAllowElutionShift()
        {
            return Bag.Get<bool>("allowelutionshift");
        }

        public bool isSimpleRatio()
        {
            return Bag.Get<bool>("simpleratio");
        }

        public void setElutionProfileCorrelationThreshold(string text)
        {
            Bag.Set("elutionprofilecorrelationthreshold", text);
        }

        public void setMatchedRho(string text)
        {
            Bag.Set("matchedrho", text);
        }

        public void setMethod(string text)
        {
            Bag.Set("method", text);
        }

        public void setSource(string text)
        {
            Bag.Set("source", text);
        }
    }

    public partial class ms_quant_isotope : ms_errors
    {
        public ms_quant_isotope() { }

        public string getNew()
        {
            return Bag.Get<string>("new") ?? "";
        }

        public string getOld()
        {
            return Bag.Get<string>("old") ?? "";
        }

        public bool haveNew()
        {
            return Bag.Has("new");
        }

        public bool haveOld()
        {
            return Bag.Has("old");
        }
    }

    public partial class ms_quant_localdef : ms_errors
    {
        public ms_quant_localdef() { }

        public ms_quant_localdef getDelta()
        {
            return Bag.GetOrNew<ms_quant_localdef>("delta");
        }

        public ms_quant_localdef getIgnore(int iIgnore)
        {
            return Bag.Get<ms_quant_localdef>("ignore", iIgnore);
        }

        public int getNumberOfIgnores()
        {
            return (int)Bag.Count("ignore");
        }

        public int getNumberOfSpecificities()
        {
            return (int)Bag.Count("specificity");
        }

        public ms_quant_specificity getSpecificity(int iSpec)
        {
            return Bag.Get<ms_quant_specificity>("specificity", iSpec);
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }
    }

    public partial class ms_quant_method : ms_errors
    {
        public enum QuantitationProtocolCompatibility
        {
            MP_ERROR_NO_ERROR = 0,
        }

        public ms_quant_method() { }

        public ms_quant_method(ms_quant_method method)
        {
            if (method != null)
            {
                Bag.CopyFrom(method.Bag);
            }
        }

        /// <summary>
        /// Always returns false, whatever the method holds; the library judges this from the
        /// method's settings.
        /// </summary>
        public bool IsCompatibleWithIonMobilityFiltering()
        {
            return default(bool);
        }

        public void appendComponent(ms_quant_component component)
        {
            Bag.Add("component", component);
        }

        public void appendReportRatio(ms_quant_ratio ratio)
        {
            Bag.Add("reportratio", ratio);
        }

        public void clearComponents()
        {
            Bag.Clear("component");
        }

        public void clearReportRatios()
        {
            Bag.Clear("reportratio");
        }

        public void copyFrom(ms_quant_method quantMethod)
        {
            Bag.CopyFrom(quantMethod.Bag);
        }

        public void deleteReportRatioByName(string name)
        {
            Bag.Remove("reportratio", getReportRatioByName(name));
        }

        public void deleteReportRatioByNumber(int number)
        {
            bool removed = Bag.Remove("reportratio", number);
        }

        public string getComp()
        {
            return Bag.Get<string>("comp") ?? "";
        }

        public ms_quant_component getComponentByName(string component)
        {
            return Bag.Find<ms_quant_component>("component", c => c.getName() == component);
        }

        public ms_quant_component getComponentByNumber(int number)
        {
            return Bag.Get<ms_quant_component>("component", number);
        }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public string getExclusion(int number)
        {
            return Bag.Get<string>("exclusion", number) ?? "";
        }

        public ms_quant_integration getIntegration()
        {
            return Bag.GetOrNew<ms_quant_integration>("integration");
        }

        public int getMinNumPeptides()
        {
            return Bag.Get<int>("minnumpeptide");
        }

        public ms_quant_modgroup getModificationGroupByNumber(int iModGroup)
        {
            return Bag.Get<ms_quant_modgroup>("modificationgroup", iModGroup);
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public ms_quant_normalisation getNormalisation()
        {
            return Bag.GetOrNew<ms_quant_normalisation>("normalisation");
        }

        public int getNumberOfComponents()
        {
            return (int)Bag.Count("component");
        }

        public int getNumberOfExclusions()
        {
            return (int)Bag.Count("exclusion");
        }

        public int getNumberOfModificationGroups()
        {
            return (int)Bag.Count("modificationgroup");
        }

        public int getNumberOfReportRatios()
        {
            return (int)Bag.Count("reportratio");
        }

        public int getNumberOfSeqs()
        {
            return (int)Bag.Count("seq");
        }

        public ms_quant_outliers getOutliers()
        {
            return Bag.GetOrNew<ms_quant_outliers>("outlier");
        }

        public string getProtScoreType()
        {
            return Bag.Get<string>("protscoretype") ?? "";
        }

        public string getProteinRatioType()
        {
            return Bag.Get<string>("proteinratiotype") ?? "";
        }

        public ms_quant_protocol getProtocol()
        {
            return Bag.GetOrNew<ms_quant_protocol>("protocol");
        }

        public ms_quant_quality getQuality()
        {
            return Bag.GetOrNew<ms_quant_quality>("quality");
        }

        public ms_quant_ratio getReportRatioByName(string ratioName)
        {
            return Bag.Find<ms_quant_ratio>("reportratio", r => r.getName() == ratioName);
        }

        public ms_quant_ratio getReportRatioByNumber(int jdx)
        {
            return Bag.Get<ms_quant_ratio>("reportratio", jdx);
        }

        public string getSeq(int iqual)
        {
            return Bag.Get<string>("seq", iqual) ?? "";
        }

        public string getShowSubSets()
        {
            return Bag.Get<string>("showsubset") ?? "";
        }

        public string getSigThresholdValue()
        {
            return Bag.Get<string>("sigthresholdvalue") ?? "";
        }

        public bool haveDescription()
        {
            return Bag.Has("description");
        }

        public bool haveIntegration()
        {
            return Bag.Has("integration");
        }

        public bool haveName()
        {
            return Bag.Has("name");
        }

        public bool haveNormalisation()
        {
            return Bag.Has("normalisation");
        }

        public bool haveProtScoreType()
        {
            return Bag.Has("protscoretype");
        }

        public bool haveProtocol()
        {
            return Bag.Has("protocol");
        }

        public bool haveQuality()
        {
            return Bag.Has("quality");
        }

        public bool haveRequireBoldRed()
        {
            return Bag.Has("requireboldred");
        }

        public bool haveShowSubSets()
        {
            return Bag.Has("showsubset");
        }

        public bool haveSigThresholdValue()
        {
            return Bag.Has("sigthresholdvalue");
        }

        public bool isAllowElutionShift()
        {
            return Bag.Get<bool>("allowelutionshift");
        }

        public bool isAllowMassTimeMatch()
        {
            return Bag.Get<bool>("allowmasstimematch");
        }

        public bool isConstrainSearch()
        {
            return Bag.Get<bool>("constrainsearch");
        }

        public ms_quant_method.QuantitationProtocolCompatibility isMethodCompatible(ms_quant_method quantitationMethod, out string localizedString)
        {
            localizedString = "";
            return Bag.Get<ms_quant_method.QuantitationProtocolCompatibility>("methodcompatible", quantitationMethod);
        }

        public bool isReportDetail()
        {
            return Bag.Get<bool>("reportdetail");
        }

        public bool isRequireBoldRed()
        {
            return Bag.Get<bool>("requireboldred");
        }

        public void setNormalisation(ms_quant_normalisation quantNormalisation)
        {
            Bag.Set("normalisation", quantNormalisation);
        }

        public void setOutliers(ms_quant_outliers quantOutliers)
        {
            Bag.Set("outlier", quantOutliers);
        }

        public void setProtScoreType(string newScoreType)
        {
            Bag.Set("protscoretype", newScoreType);
        }

        public void setProteinRatioType(string valueStr)
        {
            Bag.Set("proteinratiotype", valueStr);
        }
    }

    public partial class ms_quant_modgroup : ms_errors
    {
        public ms_quant_modgroup() { }

        public ms_quant_localdef getLocalDefinition(int number)
        {
            return Bag.Get<ms_quant_localdef>("localdefinition", number);
        }

        public string getModFile(int number)
        {
            return Bag.Get<string>("modfile", number) ?? "";
        }

        public string getMode()
        {
            return Bag.Get<string>("mode") ?? "";
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public int getNumberOfLocalDefinitions()
        {
            return (int)Bag.Count("localdefinition");
        }

        public int getNumberOfModFiles()
        {
            return (int)Bag.Count("modfile");
        }

        public int getNumberOfUnmodified()
        {
            return (int)Bag.Count("unmodified");
        }

        public ms_quant_unmodified getUnmodified(int iUnmod)
        {
            return Bag.Get<ms_quant_unmodified>("unmodified", iUnmod);
        }

        public bool isRequired()
        {
            return Bag.Get<bool>("required");
        }
    }

    public partial class ms_quant_moverz : ms_errors
    {
        public ms_quant_moverz() { }

        public string getAverage()
        {
            return Bag.Get<string>("average") ?? "";
        }

        public string getMonoisotopic()
        {
            return Bag.Get<string>("monoisotopic") ?? "";
        }
    }

    public partial class ms_quant_multiplex : ms_errors
    {
        public ms_quant_multiplex() { }

        public string getIonIntensityThreshold()
        {
            return Bag.Get<string>("ionintensitythreshold") ?? "";
        }

        public string getIonSeries(int number)
        {
            return Bag.Get<string>("ionsery", number) ?? "";
        }

        public string getMinIonPairs()
        {
            return Bag.Get<string>("minionpair") ?? "";
        }

        public int getNumberOfIonSeries()
        {
            return (int)Bag.Count("ionsery");
        }

        public bool isExcludeInternalLabel()
        {
            return Bag.Get<bool>("excludeinternallabel");
        }

        public bool isExcludeIsobaricFragments()
        {
            return Bag.Get<bool>("excludeisobaricfragment");
        }
    }

    public partial class ms_quant_normalisation : ms_errors
    {
        public ms_quant_normalisation() { }

        /// <summary>
        /// dropPeptides and dropProteins do nothing here, so havePeptides and haveProteins stay
        /// true after them; the library removes those elements.
        /// </summary>
        public void dropPeptides() { }

        public void dropProteins() { }

        public string getMethod()
        {
            return Bag.Get<string>("method") ?? "";
        }

        public int getNumberOfParameters()
        {
            return (int)Bag.Count("parameter");
        }

        public ms_quant_parameter getParameterByNumber(int number)
        {
            return Bag.Get<ms_quant_parameter>("parameter", number);
        }

        public ms_quant_normalisation_peptides getPeptides()
        {
            return Bag.GetOrNew<ms_quant_normalisation_peptides>("peptide");
        }

        public ms_quant_normalisation_proteins getProteins()
        {
            return Bag.GetOrNew<ms_quant_normalisation_proteins>("protein");
        }

        public bool haveMethod()
        {
            return Bag.Has("method");
        }

        public bool havePeptides()
        {
            return Bag.Has("peptide");
        }

        public bool haveProteins()
        {
            return Bag.Has("protein");
        }

        public void setMethod(string text)
        {
            Bag.Set("method", text);
        }

        public void setPeptides(ms_quant_normalisation_peptides quantNormalisationPeptides)
        {
            Bag.Set("peptide", quantNormalisationPeptides);
        }

        public void setProteins(ms_quant_normalisation_proteins quantNormalisationProteins)
        {
            Bag.Set("protein", quantNormalisationProteins);
        }
    }

    public partial class ms_quant_normalisation_peptide : ms_errors
    {
        public ms_quant_normalisation_peptide() { }

        public string getSequence()
        {
            return Bag.Get<string>("sequence") ?? "";
        }
    }

    public partial class ms_quant_normalisation_peptides : ms_errors
    {
        public ms_quant_normalisation_peptides() { }

        public void appendPeptide(ms_quant_normalisation_peptide quantNormalisationPeptide)
        {
            Bag.Add("peptide", quantNormalisationPeptide);
        }

        public void deletePeptide(int peptidenumber)
        {
            bool removed = Bag.Remove("peptide", peptidenumber);
        }

        public int getNumberOfPeptides()
        {
            return (int)Bag.Count("peptide");
        }

        public ms_quant_normalisation_peptide getPeptide(int number)
        {
            return Bag.Get<ms_quant_normalisation_peptide>("peptide", number);
        }
    }

    public partial class ms_quant_normalisation_protein : ms_errors
    {
        public ms_quant_normalisation_protein() { }

        public string getAccession()
        {
            return Bag.Get<string>("accession") ?? "";
        }
    }

    public partial class ms_quant_normalisation_proteins : ms_errors
    {
        public ms_quant_normalisation_proteins() { }

        public void appendProtein(ms_quant_normalisation_protein quantNormalisationProtein)
        {
            Bag.Add("protein", quantNormalisationProtein);
        }

        public void deleteProtein(int protnumber)
        {
            bool removed = Bag.Remove("protein", protnumber);
        }

        public int getNumberOfProteins()
        {
            return (int)Bag.Count("protein");
        }

        public ms_quant_normalisation_protein getProtein(int number)
        {
            return Bag.Get<ms_quant_normalisation_protein>("protein", number);
        }
    }

    public partial class ms_quant_numerator : ms_errors
    {
        public ms_quant_numerator() { }

        public string getCoefficient()
        {
            return Bag.Get<string>("coefficient") ?? "";
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public void setCoefficient(string text)
        {
            Bag.Set("coefficient", text);
        }

        public void setName(string text)
        {
            Bag.Set("name", text);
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

    public partial class ms_quant_parameter : ms_errors
    {
        public ms_quant_parameter() { }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public double getValue()
        {
            return Bag.Get<double>("value");
        }
    }

    public partial class ms_quant_precursor : ms_errors
    {
        public ms_quant_precursor() { }

        public bool isAllowMassTimeMatch()
        {
            return Bag.Get<bool>("allowmasstimematch");
        }
    }

    public partial class ms_quant_protocol : ms_errors
    {
        public ms_quant_protocol() { }

        public ms_quant_average getAverage()
        {
            return Bag.GetOrNew<ms_quant_average>("average");
        }

        public ms_quant_method getMultiplex()
        {
            return Bag.GetOrNew<ms_quant_method>("multiplex");
        }

        public ms_quant_method getPrecursor()
        {
            return Bag.GetOrNew<ms_quant_method>("precursor");
        }

        public ms_quant_replicate getReplicate()
        {
            return Bag.GetOrNew<ms_quant_replicate>("replicate");
        }

        public ms_quant_method getReporter()
        {
            return Bag.GetOrNew<ms_quant_method>("reporter");
        }

        public string getType()
        {
            return Bag.Get<string>("type") ?? "";
        }
    }

    public partial class ms_quant_quality : ms_errors
    {
        public ms_quant_quality() { }

        public string getIsolatedPrecursorThreshold()
        {
            return Bag.Get<string>("isolatedprecursorthreshold") ?? "";
        }

        public int getMinPrecursorCharge()
        {
            return Bag.Get<int>("minprecursorcharge");
        }

        public string getMinimumA1()
        {
            return Bag.Get<string>("minimuma1") ?? "";
        }

        public string getPepThresholdType()
        {
            return Bag.Get<string>("pepthresholdtype") ?? "";
        }

        public string getPepThresholdValue()
        {
            return Bag.Get<string>("pepthresholdvalue") ?? "";
        }

        public string getTotalIntensityThreshold()
        {
            return Bag.Get<string>("totalintensitythreshold") ?? "";
        }

        public bool haveIsolatedPrecursor()
        {
            return Bag.Has("isolatedprecursor");
        }

        public bool havePepThresholdType()
        {
            return Bag.Has("pepthresholdtype");
        }

        public bool haveTotalIntensity()
        {
            return Bag.Has("totalintensity");
        }

        public bool isIsolatedPrecursor()
        {
            return Bag.Get<bool>("isolatedprecursor");
        }

        public bool isTotalIntensity()
        {
            return Bag.Get<bool>("totalintensity");
        }

        public bool isUniquePepseq()
        {
            return Bag.Get<bool>("uniquepepseq");
        }

        public void setIsolatedPrecursor(bool isFractionThreshold)
        {
            Bag.Set("isolatedprecursor", isFractionThreshold);
        }

        public void setIsolatedPrecursorThreshold(string text)
        {
            Bag.Set("isolatedprecursorthreshold", text);
        }

        public void setPepThresholdType(string text)
        {
            Bag.Set("pepthresholdtype", text);
        }

        public void setPepThresholdValue(string text)
        {
            Bag.Set("pepthresholdvalue", text);
        }

        public void setTotalIntensity(bool isIntensityThreshold)
        {
            Bag.Set("totalintensity", isIntensityThreshold);
        }

        public void setTotalIntensityThreshold(string text)
        {
            Bag.Set("totalintensitythreshold", text);
        }
    }

    public partial class ms_quant_ratio : ms_errors
    {
        public ms_quant_ratio() { }

        public ms_quant_ratio(ms_quant_ratio quantRatio)
        {
            if (quantRatio != null)
            {
                Bag.CopyFrom(quantRatio.Bag);
            }
        }

        public void appendDenominator(ms_quant_numerator denominator)
        {
            Bag.Add("denominator", denominator);
        }

        public void appendNumerator(ms_quant_numerator numerator)
        {
            Bag.Add("numerator", numerator);
        }

        public void deleteDenominatorByNumber(int index)
        {
            bool removed = Bag.Remove("denominator", index);
        }

        public void deleteNumeratorByNumber(int index)
        {
            bool removed = Bag.Remove("numerator", index);
        }

        public ms_quant_numerator getDenominatorByNumber(int number)
        {
            return Bag.Get<ms_quant_numerator>("denominator", number);
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public int getNumberOfDenominators()
        {
            return (int)Bag.Count("denominator");
        }

        public int getNumberOfNumerators()
        {
            return (int)Bag.Count("numerator");
        }

        public ms_quant_numerator getNumeratorByNumber(int number)
        {
            return Bag.Get<ms_quant_numerator>("numerator", number);
        }

        public void setName(string text)
        {
            Bag.Set("name", text);
        }
    }

    public partial class ms_quant_replicate : ms_errors
    {
        public ms_quant_replicate() { }
    }

    public partial class ms_quant_reporter : ms_errors
    {
        public ms_quant_reporter() { }

        public string getReporterTol()
        {
            return Bag.Get<string>("reportertol") ?? "";
        }

        public bool getReporterTolUnit()
        {
            return Bag.Get<bool>("reportertolunit");
        }

        public bool haveReporterTol()
        {
            return Bag.Has("reportertol");
        }

        public bool haveReporterTolUnit()
        {
            return Bag.Has("reportertolunit");
        }
    }

    public partial class ms_quant_satellite : ms_errors
    {
        public ms_quant_satellite() { }

        public ms_quant_method getModifications()
        {
            return Bag.GetOrNew<ms_quant_method>("modification");
        }
    }

    public partial class ms_quant_specificity : ms_errors
    {
        public ms_quant_specificity() { }

        public ms_quant_composition getNeutralLoss(int iLoss)
        {
            return Bag.Get<ms_quant_composition>("neutralloss", iLoss);
        }

        public int getNumberOfNeutralLosses()
        {
            return (int)Bag.Count("neutralloss");
        }

        public int getNumberOfPepNeutralLosses()
        {
            return (int)Bag.Count("pepneutralloss");
        }

        public ms_quant_composition getPepNeutralLoss(int iLoss)
        {
            return Bag.Get<ms_quant_composition>("pepneutralloss", iLoss);
        }

        public string getPosition()
        {
            return Bag.Get<string>("position") ?? "";
        }

        public string getSite()
        {
            return Bag.Get<string>("site") ?? "";
        }
    }

    public partial class ms_quant_stats : ms_errors
    {
        public ms_quant_stats() { }

        /// <summary>
        /// Ignores vecVals and text and always sets low and high to 0; the library derives both
        /// from the given values.
        /// </summary>
        public static void detectOutliers(vectord vecVals, string text, out uint low, out uint high)
        {
            low = default(uint);
            high = default(uint);
        }
    }

    public partial class ms_quant_unmodified : ms_errors
    {
        public ms_quant_unmodified() { }

        public string getPosition()
        {
            return Bag.Get<string>("position") ?? "";
        }

        public string getSite()
        {
            return Bag.Get<string>("site") ?? "";
        }
    }

    public partial class ms_quantitation : ms_errors
    {
        public ms_quantitation() { }

        public void addHeaderField(string key, string value)
        {
            Bag.Add("headerfield", new object[] { key, value });
        }

        public void addRawFileField(uint ff, string text, string text2)
        {
            Bag.Add("rawfilefield", new object[] { ff, text, text2 });
        }

        public void clearHeaderFields()
        {
            Bag.Clear("headerfield");
        }

        public void clearRawFileFields()
        {
            Bag.Clear("rawfilefield");
        }

        public ms_peptide_quant_key_vector getPeptideQuantKeys(string accession, int dbIdx)
        {
            return Bag.Get<ms_peptide_quant_key_vector>("peptidequantkey", accession, dbIdx) ?? new ms_peptide_quant_key_vector();
        }

        public ms_peptide_quant_ratio getPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<ms_peptide_quant_ratio>("peptideratio", key, ratioName);
        }

        public double getPeptideRatioNormalisationBase(string ratioName)
        {
            return Bag.Get<double>("peptiderationormalisationbase", ratioName);
        }

        public ms_progress_info getProgressInfo()
        {
            return Bag.GetOrNew<ms_progress_info>("progressinfo");
        }

        public ms_protein_quant_ratio getProteinRatio(string accession, int db, string ratioName)
        {
            return Bag.Get<ms_protein_quant_ratio>("proteinratio", accession, db, ratioName);
        }

        public ms_protein_quant_ratio getProteinRatio(string accession, int dbIdx, string ratioName, ms_peptide_quant_key_vector included, ms_peptide_quant_key_vector excluded)
        {
            return Bag.Get<ms_protein_quant_ratio>("proteinratio", accession, dbIdx, ratioName, included, excluded);
        }

        public ms_quant_method getQuantitationMethod()
        {
            return Bag.GetOrNew<ms_quant_method>("quantitationmethod");
        }

        public bool hasPeptideRatio(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<bool>("peptideratio", key, ratioName);
        }

        public bool isPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            return Bag.Get<bool>("peptideratioexcluded", key, ratioName);
        }

        public void setMinNumPeptides(int value)
        {
            Bag.Set("minnumpeptide", value);
        }

        public void setPeptideRatioExcluded(ms_peptide_quant_key key, string ratioName)
        {
            Bag.Set("peptideratioexcluded", key, ratioName, true);
        }

        public void setPeptideRatioIncluded(ms_peptide_quant_key key, string ratioName)
        {
            Bag.Set("peptideratioexcluded", key, ratioName, false);
        }

        public void setPeptideRatioNormalisationBase(string ratioName, double value)
        {
            Bag.Set("peptiderationormalisationbase", ratioName, value);
        }

        public void setQuantOutliers(ms_quant_outliers qo)
        {
            Bag.Set("quantoutlier", qo);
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

        public double getElutionTimeShift()
        {
            return Bag.Get<double>("elutiontimeshift");
        }

        public int getEndScanId()
        {
            return Bag.Get<int>("endscanid");
        }

        public int getNumPoints()
        {
            return (int)Bag.Count("point");
        }

        public int getPeakEndIndex()
        {
            return Bag.Get<int>("peakendindex");
        }

        public int getPeakEndScanId()
        {
            return Bag.Get<int>("peakendscanid");
        }

        public int getPeakStartIndex()
        {
            return Bag.Get<int>("peakstartindex");
        }

        public int getPeakStartScanId()
        {
            return Bag.Get<int>("peakstartscanid");
        }

        public global::quasanix.msparser.ms_xic.peakState? getPeakState()
        {
            return Bag.Get<global::quasanix.msparser.ms_xic.peakState?>("peakstate");
        }

        /// <summary>
        /// Leaves rt, id and ic as the caller passed them; the library fills them from the point at
        /// the given index.
        /// </summary>
        public void getPoint(int scan, ref double rt, ref int id, ref double ic) { }

        public int getRegionEndIndex()
        {
            return Bag.Get<int>("regionendindex");
        }

        public int getRegionEndScanId()
        {
            return Bag.Get<int>("regionendscanid");
        }

        public int getRegionStartIndex()
        {
            return Bag.Get<int>("regionstartindex");
        }

        public int getRegionStartScanId()
        {
            return Bag.Get<int>("regionstartscanid");
        }

        /// <summary>
        /// Leaves rangeStartRT and rangeEndRT unchanged; the library fills them with the range's
        /// retention times.
        /// </summary>
        public void getRt(ref double rangeStartRT, ref double rangeEndRT) { }

        public double getRtPeakEnd()
        {
            return Bag.Get<double>("rtpeakend");
        }

        public double getRtPeakStart()
        {
            return Bag.Get<double>("rtpeakstart");
        }

        public double getRtRegionEnd()
        {
            return Bag.Get<double>("rtregionend");
        }

        public int getStartIndex()
        {
            return Bag.Get<int>("startindex");
        }

        public int getStartScanId()
        {
            return Bag.Get<int>("startscanid");
        }

        public bool getUseTimeShift()
        {
            return Bag.Get<bool>("usetimeshift");
        }
    }
}

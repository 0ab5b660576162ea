// Stand-in for quasanix.msparser: the results-file classes (search results file, peptide/protein summaries, search parameters).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; peptides are made and their fragment ions computed from the masses object;
// reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_aahelper : ms_errors
    {
        public ms_aahelper() { }

        public ms_aahelper(ms_peptidesummary peptideSummary, string filePath, string quantitationSchemaFile, string text)
        {
            Bag.Set("ctor.peptideSummary", peptideSummary);
            Bag.Set("ctor.filePath", filePath);
            Bag.Set("ctor.quantitationSchemaFile", quantitationSchemaFile);
            Bag.Set("ctor.text", text);
            if (peptideSummary == null || !peptideSummary.isValid())
            {
                addError(peptideSummary == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : peptideSummary.getLastError(), peptideSummary == null ? "No results file" : peptideSummary.getLastErrorString());
            }
        }

        /// <summary>
        /// Adds to fv the ions of one series of the peptide at the charge (negative for negative ions):
        /// the neutral fragment mass M from the residue masses of the masses object, as m/z (M + z * proton) / z.
        /// Series this stand-in does not calculate are reported as a warning. Fragments heavier than maxMass are left out.
        /// </summary>
        public void calcFragmentsEx(ms_peptide peptide, int sid, int charge, int number, double maxMass, MASS_TYPE massType, ms_fragmentvector fv, ms_errs mserrs)
        {
            var masses = Bag.Get<ms_masses>("masses");
            var r = peptide == null || masses == null ? null : ResidueMasses(peptide, masses, massType, mserrs);
            if (r == null)
            {
                mserrs.addError(ms_errs.ERR_MSP_CANNOT_CALCULATE, peptide == null ? "No peptide to fragment" : "No masses to fragment the peptide with");
                return;
            }
            string seq = peptide.getPeptideStr();
            int len = seq.Length, z = System.Math.Max(1, System.Math.Abs(charge));
            double h = masses.getHydrogenMass(massType), o = masses.getOxygenMass(massType), co = masses.getCarbonMass(massType) + o;
            double water = 2 * h + o, nh3 = masses.getNitrogenMass(massType) + 3 * h, proton = h - masses.getElectronMass();
            var series = (ms_fragmentationrules.FRAG_SERIES_TYPE)sid;
            for (int n = 1; n <= len; n++)
            {
                // prefix: the first n residues with the N-terminus; suffix: the last n with the C-terminus
                string covered = seq.Substring(0, n);
                double prefix = r[0], suffix = r[len + 1];
                for (int i = 1; i <= n; i++)
                {
                    prefix += r[i];
                    suffix += r[len + 1 - i];
                }
                double? mass = null;
                bool nterm = true, immonium = series == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_IMMONIUM;
                if (immonium)
                {
                    mass = r[n] - co;
                    covered = seq.Substring(n - 1, 1);
                }
                else if (series == ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)
                {
                    mass = n == len ? prefix + r[len + 1] + water : (double?)null;
                }
                else if (n < len)
                {
                    bool lossNH3 = false, lossH2O = false;
                    switch (series)
                    {
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_SERIES: mass = prefix - co; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_MINUS_NH3: mass = prefix - co - nh3; lossNH3 = true; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_MINUS_H2O: mass = prefix - co - water; lossH2O = true; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES: mass = prefix; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_MINUS_NH3: mass = prefix - nh3; lossNH3 = true; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_MINUS_H2O: mass = prefix - water; lossH2O = true; break;
                        case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_SERIES: mass = prefix + nh3; break;
                        default: nterm = false; break;
                    }
                    if (!nterm)
                    {
                        covered = seq.Substring(len - n);
                        switch (series)
                        {
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_SERIES: mass = suffix + water + co - 2 * h; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES: mass = suffix + water; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_MINUS_NH3: mass = suffix + water - nh3; lossNH3 = true; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_MINUS_H2O: mass = suffix; lossH2O = true; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_SERIES: mass = suffix + water - nh3; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_1: mass = suffix + water - nh3 + h; break;
                            case ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_2: mass = suffix + water - nh3 + 2 * h; break;
                            default:
                                mserrs.addError(ms_errs.ERR_MSP_CANNOT_CALCULATE, "Ion series " + sid + " is not calculated by this build", ms_log.msg_sev.msg_warning);
                                return;
                        }
                    }
                    // ammonia is lost only from a fragment holding R, K, N or Q, water only from one holding S, T, E or D
                    if ((lossNH3 && covered.IndexOfAny("RKNQ".ToCharArray()) < 0) || (lossH2O && covered.IndexOfAny("STED".ToCharArray()) < 0))
                    {
                        mass = null;
                    }
                }
                if (mass == null || mass.Value > maxMass)
                {
                    continue;
                }
                var fragment = new ms_fragment();
                fragment.Bag.Set("mass", (mass.Value + System.Math.Sign(charge == 0 ? 1 : charge) * z * proton) / z);
                fragment.Bag.Set("charge", charge);
                fragment.Bag.Set("column", n);
                fragment.Bag.Set("start", immonium ? n : nterm ? 1 : len - n + 1);
                fragment.Bag.Set("end", immonium || nterm ? n : len);
                fragment.Bag.Set("label", ms_fragmentationrules.getSeriesName(sid) + (immonium ? "(" + covered + ")" : n.ToString()) + (z > 1 ? new string('+', z) : ""));
                fragment.Bag.Set(immonium ? "immonium" : "regular", true);
                fv.Bag.Add("fragment", fragment);
            }
        }

        /// <summary>
        /// The masses of the peptide's termini and residues (index 0 the N-terminus, then each residue, then the
        /// C-terminus) with their modifications; null, with the error recorded, when a residue has no mass.
        /// </summary>
        private double[] ResidueMasses(ms_peptide peptide, ms_masses masses, MASS_TYPE massType, ms_errs mserrs)
        {
            string seq = peptide.getPeptideStr();
            var mods = peptide.Bag.Get<ms_modification[]>("mods");
            var fixedMods = Bag.Get<ms_modvector>("fixedmods");
            var r = new double[seq.Length + 2];
            for (int i = 0; i < r.Length; i++)
            {
                bool residue = i > 0 && i <= seq.Length;
                if (residue)
                {
                    r[i] = masses.getResidueMass(massType, seq[i - 1]);
                    if (r[i] == 0)
                    {
                        mserrs.addError(ms_errs.ERR_MSP_CANNOT_CALCULATE, "Residue '" + seq[i - 1] + "' has no mass");
                        return null;
                    }
                }
                for (int m = 0; fixedMods != null && m < fixedMods.getNumberOfModifications(); m++)
                {
                    var mod = fixedMods.getModificationByNumber(m);
                    var type = mod.getModificationType();
                    if (residue ? mod.isResidueModified(seq[i - 1]) : type == (i == 0 ? MOD_TYPES.MOD_TYPE_N_TERM : MOD_TYPES.MOD_TYPE_C_TERM))
                    {
                        r[i] += mod.getDelta(massType);
                    }
                }
                if (mods[i] != null)
                {
                    r[i] += mods[i].getDelta(massType);
                }
            }
            return r;
        }

        /// <summary>
        /// The peptide of sequence[start..end] (from 1) with the variable modifications that modVec numbers (from 1,
        /// one entry for the N-terminus, each residue and the C-terminus) and its calculated Mr.
        /// </summary>
        private ms_peptide CreatePeptide(string sequence, int start, int end, vectori modVec, int chargeState, MASS_TYPE massType, ms_errs mserrs)
        {
            var masses = Bag.Get<ms_masses>("masses");
            if (masses == null || sequence == null || start < 1 || end > sequence.Length || start > end)
            {
                mserrs.addError(ms_errs.ERR_MSP_CANNOT_CALCULATE, masses == null ? "No masses to make the peptide with" : "No peptide in '" + sequence + "' from " + start + " to " + end);
                return null;
            }
            string seq = sequence.Substring(start - 1, end - start + 1);
            var varMods = Bag.Get<ms_modvector>("varmods");
            var mods = new ms_modification[seq.Length + 2];
            for (int i = 0; modVec != null && i < mods.Length && i < modVec.Count; i++)
            {
                mods[i] = modVec[i] > 0 && varMods != null ? varMods.getModificationByNumber(modVec[i] - 1) : null;
            }
            var peptide = new ms_peptide();
            peptide.Bag.Set("peptidestr", seq);
            peptide.Bag.Set("charge", chargeState);
            peptide.Bag.Set("mods", (object)mods);
            var r = ResidueMasses(peptide, masses, massType, mserrs);
            if (r == null)
            {
                return null;
            }
            double mr = 2 * masses.getHydrogenMass(massType) + masses.getOxygenMass(massType);
            foreach (var m in r)
            {
                mr += m;
            }
            peptide.Bag.Set("mrcalc", mr);
            return peptide;
        }

        /// <summary>
        /// In this stub this always returns 0, whatever the sequence, modifications or charge,
        /// where the library calculates the peptide's m/z at the given charge state.
        /// </summary>
        public double calcPeptideMZ(string sequence, int sequenceLength, int start, int end, vectori numThatmustbeModded, int chargeState, MASS_TYPE massType, ms_errs errors)
        {
            return default(double);
        }

        public ms_peptide createPeptide(string sequence, int peptideLen, int start, int end, vectori peptideModVec, vectori summedPos, int chargeState, MASS_TYPE massType, ms_errs mserrs)
        {
            return CreatePeptide(sequence, start, end, peptideModVec, chargeState, massType, mserrs);
        }

        public ms_peptide createPeptide(string sequenceStr, int sLen, int start, int end, vectori peptideModVec, vectori modpos, vectori peptideSummedVec, vectori summpos, int chargeState, MASS_TYPE massType, ms_errs mserrs)
        {
            return CreatePeptide(sequenceStr, start, end, peptideModVec, chargeState, massType, mserrs);
        }

        public int getMissed()
        {
            return Bag.Get<int>("missed");
        }

        /// <summary>
        /// In this stub this returns only the stored "nextpeptide" flag and never moves on, so
        /// getPepStart, getPepEnd and getMissed give the same values on every call. The library
        /// steps to the next peptide of the digested sequence and returns false after the last one.
        /// </summary>
        public bool getNextPeptide()
        {
            return Bag.Get<bool>("nextpeptide");
        }

        public int getPepEnd()
        {
            return Bag.Get<int>("pepend");
        }

        public int getPepStart()
        {
            return Bag.Get<int>("pepstart");
        }

        public ms_modvector getVarMods()
        {
            return Bag.GetOrNew<ms_modvector>("varmod");
        }

        /// <summary>The fixed modifications and the variable ones that createPeptide's modification vector numbers.</summary>
        public void setAvailableModifications(ms_modvector fixedMods, ms_modvector varMods)
        {
            Bag.Set("fixedmods", fixedMods);
            Bag.Set("varmods", varMods);
        }

        public void setEnzyme(ms_enzyme enzyme)
        {
            Bag.Set("enzyme", enzyme);
        }

        public void setMasses(ms_masses masses)
        {
            Bag.Set("masses", masses);
        }

        /// <summary>
        /// The body is empty in this stub, so the sequence and missed-cleavage count are ignored
        /// and no iteration is set up for getNextPeptide. The library starts iterating over the
        /// enzyme's peptides of the sequence.
        /// </summary>
        public void startIteratePeptides(string sequence, int sequenceLength, int missed) { }
    }

    public partial class ms_databases : ms_errors
    {
        public ms_databases() { }

        public ms_databaseoptions getDatabase(int number)
        {
            return Bag.Get<ms_databaseoptions>("database", number);
        }

        public int getNumberOfDatabases()
        {
            return (int)Bag.Count("database");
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

        public string getCharge()
        {
            return Bag.Get<string>("charge") ?? "";
        }

        public string getINSTRUMENT(bool flag)
        {
            return Bag.Get<string>("instrument", flag) ?? "";
        }

        public string getIT_MODS(bool flag)
        {
            return Bag.Get<string>("it_mods", flag) ?? "";
        }

        public int getIndex()
        {
            return Bag.Get<int>("index");
        }

        public double getIonMobility()
        {
            return Bag.Get<double>("ionmobility");
        }

        public string getPepTolString()
        {
            return Bag.Get<string>("peptolstring") ?? "";
        }

        /// <summary>
        /// The body is empty in this stub, so both vectors come back as they were passed in, where
        /// the library fills them with the query's file numbers and retention times.
        /// </summary>
        public void getRetentionTimes(vectori filenumbers, VectorString retentiontimes) { }

        public string getStringTitle(bool flag)
        {
            return Bag.Get<string>("stringtitle", flag) ?? "";
        }
    }

    public partial class ms_mascotoptions : ms_errors
    {
        public ms_mascotoptions() { }

        public double getIgnoreIonsScoreBelow()
        {
            return Bag.Get<double>("ignoreionsscorebelow");
        }

        public int getIntensitySigFigs()
        {
            return Bag.Get<int>("intensitysigfig");
        }

        public int getMaxVarMods()
        {
            return Bag.Get<int>("maxvarmod");
        }

        public int getMinPepLenInPepSummary()
        {
            return Bag.Get<int>("minpepleninpepsummary");
        }

        public double getMudpitSwitch()
        {
            return Bag.Get<double>("mudpitswitch");
        }

        public int getNumberOfTargetFDRPercentages()
        {
            return (int)Bag.Count("targetfdrpercentage");
        }

        public int getPercolatorFeatures()
        {
            return Bag.Get<int>("percolatorfeature");
        }

        public int getProteinFamilySwitch()
        {
            return Bag.Get<int>("proteinfamilyswitch");
        }

        public int getSelectSwitch()
        {
            return Bag.Get<int>("selectswitch");
        }

        public double getShowSubsets()
        {
            return Bag.Get<double>("showsubset");
        }

        public double getSigThreshold()
        {
            return Bag.Get<double>("sigthreshold");
        }

        public double getTargetFDRPercentage(int number)
        {
            return Bag.Get<double>("targetfdrpercentage", number);
        }

        public bool isDefaultTargetFDRPercentage(int number)
        {
            return Bag.Get<bool>("defaulttargetfdrpercentage", number);
        }

        public bool isPercolatorUseProteins()
        {
            return Bag.Get<bool>("percolatoruseprotein");
        }

        public bool isPercolatorUseRT()
        {
            return Bag.Get<bool>("percolatorusert");
        }

        public bool isRequireBoldRed()
        {
            return Bag.Get<bool>("requireboldred");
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

        public ms_mascotresfile(string dat)
        {
            Bag.Set("ctor.dat", dat);
            Bag.Set("filename", dat);
            CannotRead(dat);
        }

        public ms_mascotresfile(string text, int number, string text2, int number2, string projectCachePath, string xmlSchemaPath)
        {
            Bag.Set("ctor.text", text);
            Bag.Set("ctor.number", number);
            Bag.Set("ctor.text2", text2);
            Bag.Set("ctor.number2", number2);
            Bag.Set("ctor.projectCachePath", projectCachePath);
            Bag.Set("ctor.xmlSchemaPath", xmlSchemaPath);
            Bag.Set("filename", text);
            CannotRead(text);
        }

        public ms_mascotresfile(string path, int number, string text, uint number2, string projectCachePath, string xmlSchemaPath, ms_progress_info resfileProgress)
        {
            Bag.Set("ctor.path", path);
            Bag.Set("ctor.number", number);
            Bag.Set("ctor.text", text);
            Bag.Set("ctor.number2", number2);
            Bag.Set("ctor.projectCachePath", projectCachePath);
            Bag.Set("ctor.xmlSchemaPath", xmlSchemaPath);
            Bag.Set("ctor.resfileProgress", resfileProgress);
            Bag.Set("filename", path);
            CannotRead(path);
        }

        /// <summary>
        /// In this stub this always returns null, where the library returns the search parameters
        /// object of the results file. Callers that chain a getter onto it fail here.
        /// </summary>
        public ms_searchparams _params()
        {
            return default(ms_searchparams);
        }

        /// <summary>
        /// This and the other "any" checks below always return false in this stub, whatever the
        /// file holds, where the library reports whether the results contain that kind of search or
        /// match.
        /// </summary>
        public bool anyMSMS()
        {
            return default(bool);
        }

        public bool anyPMF()
        {
            return default(bool);
        }

        public bool anyPeptideSummaryMatches()
        {
            return default(bool);
        }

        public bool anyPeptideSummaryMatches(ms_mascotresfile.section section)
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

        /// <summary>Reports that the results file can't be read (this stand-in reads none) and returns 0, the callers' failure value.</summary>
        public int appendResfile(string path)
        {
            CannotRead(path);
            return 0;
        }

        public bool doesSectionExist(ms_mascotresfile.section section)
        {
            return default(bool);
        }

        public string getCacheFileName()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public bool getCrosslinkingMethod(ms_crosslinking_method crossLinkingMethod)
        {
            return Bag.Get<bool>("crosslinkingmethod", crossLinkingMethod);
        }

        public DATABASE_TYPE getDatabaseType(int db)
        {
            return Bag.Get<DATABASE_TYPE>("databasetype", db);
        }

        public long getDate()
        {
            return Bag.Get<long>("date");
        }

        /// <summary>
        /// The body is empty in this stub, so the enzyme file object passed in gets nothing, where
        /// the library fills it from the results file. getTaxonomy below is the same.
        /// </summary>
        public void getEnzyme(ms_enzymefile enzymeFile) { }

        public string getFastaVer(int number)
        {
            return Bag.Get<string>("fastaver", number) ?? "";
        }

        public string getFileName(int resfile)
        {
            return Bag.Get<string>("filename", resfile) ?? "";
        }

        public int getJobNumber(int subsearchIndex)
        {
            return Bag.Get<int>("jobnumber", subsearchIndex);
        }

        public string getMascotVer()
        {
            return Bag.Get<string>("mascotver") ?? "";
        }

        public bool getMasses(ms_masses masses2)
        {
            return Bag.Get<bool>("masse", masses2);
        }

        public ms_modification getMonoLinkModification(int number, int number2)
        {
            return Bag.Get<ms_modification>("monolinkmodification", number, number2);
        }

        public int getNumLibraryEntries(int number)
        {
            return Bag.Get<int>("libraryentry", number);
        }

        public int getNumQueries()
        {
            return (int)Bag.Count("query");
        }

        public int getNumResidues(int number)
        {
            return Bag.Get<int>("residue", number);
        }

        public int getNumSeqs(int number)
        {
            return Bag.Get<int>("seq", number);
        }

        public double getNumSeqsAfterTax()
        {
            return Bag.Get<double>("seqsaftertax");
        }

        public int getNumSeqsAfterTax(int number)
        {
            return Bag.Get<int>("seqsaftertax", number);
        }

        public int getNumberOfResfiles()
        {
            return (int)Bag.Count("resfile");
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

        public VectorString getPercolatorFileNames()
        {
            return Bag.GetOrNew<VectorString>("percolatorfilename");
        }

        public bool getQuantitationMethod(ms_quant_method quantmethod)
        {
            return Bag.Get<bool>("quantitationmethod", quantmethod);
        }

        public int getQuerySectionValueInt(int query, string text)
        {
            return Bag.Get<int>("querysectionvalueint", query, text);
        }

        public string getQuerySectionValueStr(int query, string seqKey)
        {
            return Bag.Get<string>("querysectionvaluestr", query, seqKey) ?? "";
        }

        /// <summary>Numbered from 1, as the callers count the results files.</summary>
        public ms_mascotresfile getResfile(int number)
        {
            return Bag.Get<ms_mascotresfile>("resfile", number - 1);
        }

        public string getSectionValueStr(ms_mascotresfile.section section, string sIndex)
        {
            return Bag.Get<string>("sectionvaluestr", section, sIndex) ?? "";
        }

        /// <summary>
        /// Both out values are always 0 in this stub, and only the returned flag comes from stored
        /// values. The library sets them to the query number and file index in the source results
        /// file.
        /// </summary>
        public bool getSrcQueryAndFileIdForMultiFile(int query, out int srcQuery, out int srcFileId)
        {
            srcQuery = default(int);
            srcFileId = default(int);
            return Bag.Get<bool>("srcqueryandfileidformultifile", query);
        }

        public void getTaxonomy(ms_taxonomyfile taxonomyFile) { }

        public bool getUnimod(ms_umod_configfile umodConfigFile, bool flag)
        {
            return Bag.Get<bool>("unimod", umodConfigFile, flag);
        }

        public bool getUnimodXL(ms_umod_configfile umodConfig)
        {
            return Bag.Get<bool>("unimodxl", umodConfig);
        }

        public string getUniqueTaskID()
        {
            return Bag.Get<string>("uniquetaskid") ?? "";
        }

        public bool isDatabaseTypeAvailable()
        {
            return Bag.Get<bool>("databasetypeavailable");
        }

        public bool isErrorTolerant()
        {
            return Bag.Get<bool>("errortolerant");
        }

        public bool isMSMS()
        {
            return Bag.Get<bool>("msms");
        }

        public bool isPMF()
        {
            return Bag.Get<bool>("pmf");
        }

        public bool isSQ()
        {
            return Bag.Get<bool>("sq");
        }

        public void setPercolatorFeatures(int number, string text, bool flag)
        {
            Bag.Set("percolatorfeature", number, text, flag);
        }

        public void setXMLschemaFilePath(ms_mascotresfile.XML_SCHEMA xmlSchema, string schemaFilePathname)
        {
            Bag.Set("xmlschemafilepath", xmlSchema, schemaFilePathname);
        }

        /// <summary>
        /// In this stub this always returns false and leaves cache as passed. The library reports
        /// whether opening the results file would create a cache file. The static willCreateCache
        /// of the peptide summary behaves the same way here.
        /// </summary>
        public static bool willCreateCache(string resfilePathname, int number, string projectCachePath, ref string cache)
        {
            return default(bool);
        }
    }

    public partial class ms_mascotresults : ms_errors
    {
        public enum DB_MATCH_TYPE
        {
            incFASTA = 0,
            incSL = 1,
            incSLFASTA = 2,
            DB_MATCH_TYPE_PRIMARY = 3,
            DB_MATCH_TYPE_SPECIAL = 4,
        }

        public enum DECOY_STATS_COUNT_TYPE
        {
            PSMS = 0,
            SEQUENCES = 1,
            PROTEIN_SEQUENCES = SEQUENCES,
            eDistinctSequence = SEQUENCES,
            eDistinctMatch = PSMS,
            PSM = PSMS,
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
            THRESHOLD_TYPE_STANDARD = 1,
        }

        public enum sortBy
        {
            sortByQueryAsc = 0,
            IDS_SORTBYPEAK_ASCEND = 1,
            IDS_SORTBYPEAKS_2ND_ASCEND = 2,
            IDS_SORTBYPEAK_INCREASING = IDS_SORTBYPEAK_ASCEND,
        }

        public ms_mascotresults() { }

        public int findPeptides(int index, string queryString, ms_mascotresults.FIND_FLAGS find, ms_mascotresults.FIND_COMPARE_FLAGS compare, vectori firstMatchArray, vectori lastMatchArray)
        {
            return default(int);
        }

        public VectorString getAllProteinsWithThisPepMatch(int query, int rank, vectori arraySearchIndex, vectori header_index, VectorString proteinAccessions, VectorString proteinDescriptions, vectori noOfMemberProts, vectori noOfMembers, vectori noPeptideHits)
        {
            return Bag.Get<VectorString>("allproteinswiththispepmatch", query, rank, arraySearchIndex, header_index, proteinAccessions, proteinDescriptions, noOfMemberProts, noOfMembers, noPeptideHits) ?? new VectorString();
        }

        public int getAvePeptideIdentityThreshold(double value)
        {
            return Bag.Get<int>("avepeptideidentitythreshold", value);
        }

        public double getErrTolModDelta(int query, int rank)
        {
            return Bag.Get<double>("errtolmoddelta", query, rank);
        }

        public string getErrTolModName(int query, int rank)
        {
            return Bag.Get<string>("errtolmodname", query, rank) ?? "";
        }

        public ms_protein getHit(int index)
        {
            return Bag.Get<ms_protein>("hit", index);
        }

        public int getHomologyThreshold(int number, double value)
        {
            return Bag.Get<int>("homologythreshold", number, value);
        }

        public int getHomologyThreshold(int query, double value, int rank)
        {
            return Bag.Get<int>("homologythreshold", query, value, rank);
        }

        public ms_protein getNextFamilyProtein(int index, int familyMember)
        {
            return Bag.Get<ms_protein>("nextfamilyprotein", index, familyMember);
        }

        public ms_protein getNextSimilarProteinOf(string text, int number, int id)
        {
            return Bag.Get<ms_protein>("nextsimilarproteinof", text, number, id);
        }

        public ms_protein getNextSubsetProteinOf(string text, int number, int id)
        {
            return Bag.Get<ms_protein>("nextsubsetproteinof", text, number, id);
        }

        public int getNumberOfHits()
        {
            return (int)Bag.Count("hit");
        }

        public double getPeptideExpectationValue(double value, int query, int rank)
        {
            return Bag.Get<double>("peptideexpectationvalue", value, query, rank);
        }

        public int getPeptideIdentityThreshold(int query, double sigSetting)
        {
            return Bag.Get<int>("peptideidentitythreshold", query, sigSetting);
        }

        public int getPeptideIdentityThreshold(int query, double value, ms_mascotresults.DB_MATCH_TYPE dbMatchType)
        {
            return Bag.Get<int>("peptideidentitythreshold", query, value, dbMatchType);
        }

        public double getPeptideThreshold(int query, double sigSetting, int rank, ms_mascotresults.THRESHOLD_TYPE thresholdType)
        {
            return Bag.Get<double>("peptidethreshold", query, sigSetting, rank, thresholdType);
        }

        public ms_protein getProtein(string accession, int db)
        {
            return Bag.Get<ms_protein>("protein", accession, db);
        }

        public string getProteinDescription(string accession, int number)
        {
            return Bag.Get<string>("proteindescription", accession, number) ?? "";
        }

        public double getProteinExpectationValue(double value)
        {
            return Bag.Get<double>("proteinexpectationvalue", value);
        }

        public double getProteinMass(string accession, int number)
        {
            return Bag.Get<double>("proteinmass", accession, number);
        }

        public string getReadableVarMods(int query, int rank)
        {
            return Bag.Get<string>("readablevarmod", query, rank) ?? "";
        }

        public double getSequenceMass(string sequence)
        {
            return Bag.Get<double>("sequencemass", sequence);
        }
    }

    public partial class ms_mascotresults_params : ms_errors
    {
        public ms_mascotresults_params() { }

        public uint getFlags()
        {
            return Bag.Get<uint>("flag");
        }

        public int getFlags2()
        {
            return Bag.Get<int>("flags2");
        }

        public double getIgnoreIonsScoreBelow()
        {
            return Bag.Get<double>("ignoreionsscorebelow");
        }

        public int getMaxHitsToReport()
        {
            return Bag.Get<int>("maxhitstoreport");
        }

        public int getMinPepLenInPeptideSummary()
        {
            return Bag.Get<int>("minpepleninpeptidesummary");
        }

        public double getMinProbability()
        {
            return Bag.Get<double>("minprobability");
        }

        public void setFlags(uint number)
        {
            Bag.Set("flag", number);
        }

        public void setFlags2(uint number)
        {
            Bag.Set("flags2", number);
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

        public void setSingleHit(string text)
        {
            Bag.Set("singlehit", text);
        }

        public void setUnigeneIndexFile(string text)
        {
            Bag.Set("unigeneindexfile", text);
        }
    }

    public partial class ms_peptide : ms_errors
    {
        public enum PSM
        {
            PSM_COMPLETE = 0,
        }

        public ms_peptide() { }

        public ms_peptide(ms_peptide mascotPeptide)
        {
            if (mascotPeptide != null)
            {
                Bag.CopyFrom(mascotPeptide.Bag);
            }
        }

        public bool getAnyMatch()
        {
            return Bag.Get<bool>("anymatch");
        }

        public int getCharge()
        {
            return Bag.Get<int>("charge");
        }

        public string getComponentStr()
        {
            return Bag.Get<string>("componentstr") ?? "";
        }

        public double getDelta()
        {
            return Bag.Get<double>("delta");
        }

        public ms_linker_site_vector getIntactLinks()
        {
            return Bag.GetOrNew<ms_linker_site_vector>("intactlink");
        }

        public double getIonsScore()
        {
            return Bag.Get<double>("ionsscore");
        }

        public bool getIsFromErrorTolerant()
        {
            return Bag.Get<bool>("isfromerrortolerant");
        }

        public bool getIsFromLibrary()
        {
            return Bag.Get<bool>("isfromlibrary");
        }

        public string getLocalModsStr()
        {
            return Bag.Get<string>("localmodsstr") ?? "";
        }

        public ms_linker_site_vector getLoopLinks(ms_peptide.PSM psm)
        {
            return Bag.Get<ms_linker_site_vector>("looplink", psm) ?? new ms_linker_site_vector();
        }

        public int getMissedCleavages()
        {
            return Bag.Get<int>("missedcleavage");
        }

        public string getMonoLinkStr()
        {
            return Bag.Get<string>("monolinkstr") ?? "";
        }

        public double getMrCalc()
        {
            return Bag.Get<double>("mrcalc");
        }

        public double getMrExperimental()
        {
            return Bag.Get<double>("mrexperimental");
        }

        public int getNumProteins()
        {
            return (int)Bag.Count("protein");
        }

        public int getNumberOfLinkedPeptides()
        {
            return (int)Bag.Count("linkedpeptide");
        }

        public double getObserved()
        {
            return Bag.Get<double>("observed");
        }

        public string getPeptideStr()
        {
            return Bag.Get<string>("peptidestr") ?? "";
        }

        public string getPeptideStr(bool substituteAmbiguous)
        {
            return Bag.Get<string>("peptidestr", substituteAmbiguous) ?? "";
        }

        public string getPeptideStr(bool flag, ms_peptide.PSM psm)
        {
            return Bag.Get<string>("peptidestr", flag, psm) ?? "";
        }

        public int getPrettyRank()
        {
            return Bag.Get<int>("prettyrank");
        }

        public string getPrimaryNlStr()
        {
            return Bag.Get<string>("primarynlstr") ?? "";
        }

        public ms_protein getProtein(int number)
        {
            return Bag.Get<ms_protein>("protein", number);
        }

        public int getQuery()
        {
            return Bag.Get<int>("query");
        }

        public int getRank()
        {
            return Bag.Get<int>("rank");
        }

        public string getSummedModsStr()
        {
            return Bag.Get<string>("summedmodsstr") ?? "";
        }

        public string getVarModsStr()
        {
            return Bag.Get<string>("varmodsstr") ?? "";
        }
    }

    public partial class ms_peptidesummary : ms_proteinsummary
    {
        public ms_peptidesummary() { }

        public ms_peptidesummary(ms_mascotresfile mascotresfile, ms_mascotresults_params prms)
        {
            Bag.Set("ctor.mascotresfile", mascotresfile);
            Bag.Set("ctor.prms", prms);
            if (mascotresfile == null || !mascotresfile.isValid())
            {
                addError(mascotresfile == null ? ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE : mascotresfile.getLastError(), mascotresfile == null ? "No results file" : mascotresfile.getLastErrorString());
            }
        }

        public bool anyEmPAI()
        {
            return default(bool);
        }

        public void cancelCreateSummary() { }

        public void createSummary()
        {
            CannotRead(Bag.Get<string>("filename") ?? Bag.Get<string>("ctor.configFile"));
        }

        public void createUnassignedList() { }

        public bool createUnassignedList(ms_mascotresults.sortBy sortUnassigned)
        {
            return default(bool);
        }

        public string getCacheFileName()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public static string getCacheFilename(ms_mascotresfile mascotresfile, ms_mascotresults_params parameters)
        {
            return ms_errors.StaticBag(typeof(ms_peptidesummary)).Get<string>("cachefilename", mascotresfile, parameters) ?? "";
        }

        public static string getCacheFilename(ms_mascotresfile mascotresfile, uint number, double significanceThreshold, int reportTop, string useGrouping, double ignoreIonScore, int minPepLenInPepSummary, string showPepTitle, uint flags2)
        {
            return ms_errors.StaticBag(typeof(ms_peptidesummary)).Get<string>("cachefilename", mascotresfile, number, significanceThreshold, reportTop, useGrouping, ignoreIonScore, minPepLenInPepSummary, showPepTitle, flags2) ?? "";
        }

        /// <summary>
        /// In this stub all the ref arguments come back unchanged, and only the stored
        /// "createsummaryprogress" flag is returned, where the library fills them with the current
        /// progress of createSummary.
        /// </summary>
        public bool getCreateSummaryProgress(ref int progressPercent, ref uint task, ref int id, ref string obj, ref int cancel, ref int param1, ref string param2)
        {
            return Bag.Get<bool>("createsummaryprogress");
        }

        public string getLibraryModString(int query, int rank)
        {
            return Bag.Get<string>("librarymodstring", query, rank) ?? "";
        }

        public int getMaxRankValue()
        {
            return Bag.Get<int>("maxrankvalue");
        }

        public int getNumDecoyHitsAboveHomology(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType)
        {
            return Bag.Get<int>("decoyhitsabovehomology", value, fdrType);
        }

        public int getNumDecoyHitsAboveIdentity(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType)
        {
            return Bag.Get<int>("decoyhitsaboveidentity", value, fdrType);
        }

        public int getNumHitsAboveHomology(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType)
        {
            return Bag.Get<int>("hitsabovehomology", value, fdrType);
        }

        public int getNumHitsAboveHomology(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE incFASTA)
        {
            return Bag.Get<int>("hitsabovehomology", value, eDistinctSequence, incFASTA);
        }

        public int getNumHitsAboveIdentity(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType)
        {
            return Bag.Get<int>("hitsaboveidentity", value, fdrType);
        }

        public int getNumHitsAboveIdentity(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE eDistinctSequence, ms_mascotresults.DB_MATCH_TYPE incFASTA)
        {
            return Bag.Get<int>("hitsaboveidentity", value, eDistinctSequence, incFASTA);
        }

        public vectori getNumberOfAccessionDBTypes(int number, int number2)
        {
            return Bag.Get<vectori>("accessiondbtype", number, number2) ?? new vectori();
        }

        public vectori getNumberOfFamilyAccessionDBTypes(int number, int number2, int number3)
        {
            return Bag.Get<vectori>("familyaccessiondbtype", number, number2, number3) ?? new vectori();
        }

        public int getNumberOfFamilyMembers()
        {
            return (int)Bag.Count("familymember");
        }

        public int getNumberOfUnassigned()
        {
            return (int)Bag.Count("unassigned");
        }

        public double getProbabilityThreshold()
        {
            return Bag.Get<double>("probabilitythreshold");
        }

        public double getProteinEmPAI(string accession, int db)
        {
            return Bag.Get<double>("proteinempai", accession, db);
        }

        public double getProteinEmPAI(string accession, int db, int length)
        {
            return Bag.Get<double>("proteinempai", accession, db, length);
        }

        public ms_mascotresults.QUANT_COMPONENT_STATUS getQuantitationComponentForPeptide(ms_peptide peptide, ms_quant_component comp, ms_quant_method quantitationMethod)
        {
            return Bag.Get<ms_mascotresults.QUANT_COMPONENT_STATUS>("quantitationcomponentforpeptide", peptide, comp, quantitationMethod);
        }

        public ms_mascotresfile getResfile()
        {
            return Bag.GetOrNew<ms_mascotresfile>("resfile");
        }

        public int getSrcRank(int query, int rank)
        {
            return Bag.Get<int>("srcrank", query, rank);
        }

        public int getSrcSection(int query, int rank)
        {
            return Bag.Get<int>("srcsection", query, rank);
        }

        public string getTerminalResiduesString(int query, int rank)
        {
            return Bag.Get<string>("terminalresiduesstring", query, rank) ?? "";
        }

        public bool getThresholdForFDRAboveHomology(double value, ms_mascotresults.DECOY_STATS_COUNT_TYPE decoyStatsCountType, ms_mascotresults.DB_MATCH_TYPE dbMatchType, out double fdr, out double threshold, out int matches, out int decoyMatches)
        {
            fdr = default(double);
            threshold = default(double);
            matches = default(int);
            decoyMatches = default(int);
            return Bag.Get<bool>("thresholdforfdrabovehomology", value, decoyStatsCountType, dbMatchType);
        }

        public ms_peptide getUnassigned(int num)
        {
            return Bag.Get<ms_peptide>("unassigned", num);
        }

        public bool getUnassignedIsBold(int num)
        {
            return Bag.Get<bool>("unassignedisbold", num);
        }

        public static bool willCreateCache(ms_mascotresfile mascotresfile, uint number, double significanceThreshold, int reportTop, string useGrouping, double ignoreIonScore, int minPepLenInPepSummary, string showPepTitle, uint flags2)
        {
            return default(bool);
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
            SUBSET_DUPLICATE = 1,
            DUPE_Duplicate = 2,
            DUPE_DuplicateSameQuery = 3,
        }

        public ms_protein() { }

        public string getAccession()
        {
            return Bag.Get<string>("accession") ?? "";
        }

        public ms_protein getComponent(int componentIndex)
        {
            return Bag.Get<ms_protein>("component", componentIndex);
        }

        public int getDB()
        {
            return Bag.Get<int>("db");
        }

        public int getFrame()
        {
            return Bag.Get<int>("frame");
        }

        public int getHitNumber()
        {
            return Bag.Get<int>("hitnumber");
        }

        public int getMemberNumber()
        {
            return Bag.Get<int>("membernumber");
        }

        public int getNumComponents()
        {
            return (int)Bag.Count("component");
        }

        public int getNumDisplayPeptides()
        {
            return (int)Bag.Count("displaypeptide");
        }

        public int getNumDisplayPeptides(bool flag)
        {
            return Bag.Get<int>("displaypeptide", flag);
        }

        public int getNumDistinctPeptides(bool flag)
        {
            return Bag.Get<int>("distinctpeptide", flag);
        }

        public int getNumDistinctPeptides(bool flag, ms_protein.DISTINCT_PEPTIDE_FLAGS distinctPeptideFlags)
        {
            return Bag.Get<int>("distinctpeptide", flag, distinctPeptideFlags);
        }

        public int getNumPeptides()
        {
            return (int)Bag.Count("peptide");
        }

        public int getPepNumber(int query, int rank)
        {
            return Bag.Get<int>("pepnumber", query, rank);
        }

        public ms_protein.DUPLICATE getPeptideDuplicate(int pepNum)
        {
            return Bag.Get<ms_protein.DUPLICATE>("peptideduplicate", pepNum);
        }

        public int getPeptideEnd(int number)
        {
            return Bag.Get<int>("peptideend", number);
        }

        public int getPeptideFrame(int number)
        {
            return Bag.Get<int>("peptideframe", number);
        }

        public bool getPeptideIsBold(int value)
        {
            return Bag.Get<bool>("peptideisbold", value);
        }

        public int getPeptideP(int pepNum)
        {
            return Bag.Get<int>("peptidep", pepNum);
        }

        public int getPeptideQuery(int pepNum)
        {
            return Bag.Get<int>("peptidequery", pepNum);
        }

        public int getPeptideStart(int number)
        {
            return Bag.Get<int>("peptidestart", number);
        }

        public double getScore()
        {
            return Bag.Get<double>("score");
        }

        public bool isPMFMixture()
        {
            return Bag.Get<bool>("pmfmixture");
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

        public int findProteins(int index, string searchString, int number, ms_mascotresults.FIND_FLAGS findFlag, ms_mascotresults.FIND_COMPARE_FLAGS compareFlags, VectorString accessions, vectori dbIndexes)
        {
            return default(int);
        }

        public ms_peptide getPeptide(int query, int rank)
        {
            return Bag.Get<ms_peptide>("peptide", query, rank);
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

        public string getACCESSION()
        {
            return Bag.Get<string>("accession") ?? "";
        }

        public string getCHARGE()
        {
            return Bag.Get<string>("charge") ?? "";
        }

        public string getCLE()
        {
            return Bag.Get<string>("cle") ?? "";
        }

        public string getCOM()
        {
            return Bag.Get<string>("com") ?? "";
        }

        public string getCROSSLINKING()
        {
            return Bag.Get<string>("crosslinking") ?? "";
        }

        public string getDB()
        {
            return Bag.Get<string>("db") ?? "";
        }

        public string getDB(int db)
        {
            return Bag.Get<string>("db", db) ?? "";
        }

        public int getDECOY()
        {
            return Bag.Get<int>("decoy");
        }

        public bool getERRORTOLERANT()
        {
            return Bag.Get<bool>("errortolerant");
        }

        public string getFixedModsName(int modIndex)
        {
            return Bag.Get<string>("fixedmodsname", modIndex) ?? "";
        }

        public bool getICAT()
        {
            return Bag.Get<bool>("icat");
        }

        public string getINSTRUMENT()
        {
            return Bag.Get<string>("instrument") ?? "";
        }

        public double getITOL()
        {
            return Bag.Get<double>("itol");
        }

        public string getITOLU()
        {
            return Bag.Get<string>("itolu") ?? "";
        }

        public string getIT_MODS()
        {
            return Bag.Get<string>("it_mods") ?? "";
        }

        public string getLIBRARY_SEARCH()
        {
            return Bag.Get<string>("library_search") ?? "";
        }

        public string getLibraryModName(int libraryModIndex)
        {
            return Bag.Get<string>("librarymodname", libraryModIndex) ?? "";
        }

        public double getMASS()
        {
            return Bag.Get<double>("mass");
        }

        public string getMODS()
        {
            return Bag.Get<string>("mods") ?? "";
        }

        public MASS_TYPE getMassType()
        {
            return Bag.Get<MASS_TYPE>("masstype");
        }

        public int getNumberOfDatabases()
        {
            return (int)Bag.Count("database");
        }

        public int getPEP_ISOTOPE_ERROR()
        {
            return Bag.Get<int>("pep_isotope_error");
        }

        public int getPFA()
        {
            return Bag.Get<int>("pfa");
        }

        public string getQUANTITATION()
        {
            return Bag.Get<string>("quantitation") ?? "";
        }

        public int getREPORT()
        {
            return Bag.Get<int>("report");
        }

        public string getRULES()
        {
            return Bag.Get<string>("rules") ?? "";
        }

        public double getSEG()
        {
            return Bag.Get<double>("seg");
        }

        public string getTAXONOMY()
        {
            return Bag.Get<string>("taxonomy") ?? "";
        }

        public double getTOL()
        {
            return Bag.Get<double>("tol");
        }

        public string getTOLU()
        {
            return Bag.Get<string>("tolu") ?? "";
        }

        public string getUSEREMAIL()
        {
            return Bag.Get<string>("useremail") ?? "";
        }

        public string getUSERNAME()
        {
            return Bag.Get<string>("username") ?? "";
        }

        public string getVarModsName(int index)
        {
            return Bag.Get<string>("varmodsname", index) ?? "";
        }
    }

    public partial class ms_tinycdb : ms_errors
    {
        public ms_tinycdb() { }

        public ms_tinycdb(string filePath, string text, string empty)
        {
            Bag.Set("ctor.filePath", filePath);
            Bag.Set("ctor.text", text);
            Bag.Set("ctor.empty", empty);
            Bag.Set("filename", filePath);
            CannotRead(filePath);
        }

        public void closeIndexFile() { }

        public bool finishCreate()
        {
            CannotWrite(Bag.Get<string>("filename") ?? Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public int getIntFromKey(string text)
        {
            return Bag.Get<int>("intfromkey", text);
        }

        public string getValueFromKey(string text)
        {
            return Bag.Get<string>("valuefromkey", text) ?? "";
        }

        public bool openIndexFile(bool flag)
        {
            CannotRead(Bag.Get<string>("filename") ?? Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public bool prepareToCreate()
        {
            CannotWrite(Bag.Get<string>("filename") ?? Bag.Get<string>("ctor.filePath"));
            return default(bool);
        }

        public void saveIntForKey(string text, int number)
        {
            CannotWrite(text);
        }

        public bool saveValueForKey(string streamName, string text)
        {
            CannotWrite(streamName);
            return default(bool);
        }
    }
}

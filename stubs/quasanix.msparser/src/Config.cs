// Stand-in for quasanix.msparser: the configuration-file classes (mascot.dat, enzymes, modifications, masses, fragmentation rules, taxonomy, unimod, cross-linking).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; a masses object made without a file holds the standard element and residue
// masses; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_composition : ms_errors
    {
        public ms_composition() { }

        public string getCompositionString()
        {
            return Bag.Get<string>("compositionstring") ?? "";
        }

        public double getMonoMass()
        {
            return Bag.Get<double>("monomass");
        }
    }

    /// <summary>Holds what the stand-in's configuration-file classes share.</summary>
    public partial class ms_configfile_base : ms_errors
    {
        protected ms_configfile_base() { }

        protected ms_configfile_base(ms_configfile_base file)
        {
            if (file != null)
            {
                Bag.CopyFrom(file.Bag);
            }
        }

        protected ms_configfile_base(string configFile)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("filename", configFile);
            // This stub never opens the file. Every object made from a file name therefore starts
            // with a read failure recorded in ms_errors and holds none of the file's contents,
            // whereas the library reads and parses the file.
            CannotRead(configFile);
        }

        protected ms_configfile_base(string configFile, ms_connection_settings settings) : this(configFile)
        {
            Bag.Set("ctor.settings", settings);
        }

        /// <summary>The file name set, else the file the object was made from.</summary>
        internal string FilePath
        {
            get { return Bag.Get<string>("filename") ?? Bag.Get<string>("ctor.configFile"); }
        }

        public void save_file()
        {
            CannotWrite(FilePath);
        }

        public void setFileName(string absoluteName)
        {
            Bag.Set("filename", absoluteName);
        }
    }

    public partial class ms_crosslinking_configfile : ms_configfile_base
    {
        public ms_crosslinking_configfile() { }

        public ms_crosslinking_configfile(ms_crosslinking_configfile crosslinkingFile) : base(crosslinkingFile) { }

        public ms_crosslinking_configfile(string configFile, string crosslinkingSchemaFile, ms_connection_settings settings) : base(configFile, settings)
        {
            Bag.Set("ctor.crosslinkingSchemaFile", crosslinkingSchemaFile);
        }

        public ms_crosslinking_method getMethodByNumber(int number)
        {
            return Bag.Get<ms_crosslinking_method>("method", number);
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

        public void setSchemaFileName(string text)
        {
            Bag.Set("schemafilename", text);
        }
    }

    public partial class ms_crosslinking_linker : ms_errors
    {
        public ms_crosslinking_linker() { }

        public string getModFileName()
        {
            return Bag.Get<string>("modfilename") ?? "";
        }
    }

    public partial class ms_crosslinking_linkers : ms_errors
    {
        public ms_crosslinking_linkers() { }

        public ms_crosslinking_linker getLinkerByNumber(int number)
        {
            return Bag.Get<ms_crosslinking_linker>("linker", number);
        }

        public int getNumberOfLinkers()
        {
            return (int)Bag.Count("linker");
        }
    }

    public partial class ms_crosslinking_method : ms_errors
    {
        public ms_crosslinking_method() { }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public ms_crosslinking_linkers getLinkers()
        {
            return Bag.GetOrNew<ms_crosslinking_linkers>("linker");
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public ms_crosslinking_parameter getParameterByName(string parameterName)
        {
            return Bag.Get<ms_crosslinking_parameter>("parameterbyname", parameterName);
        }

        public ms_crosslinking_method getScope()
        {
            return Bag.GetOrNew<ms_crosslinking_method>("scope");
        }

        public bool haveDescription()
        {
            return Bag.Has("description");
        }

        public bool haveScope()
        {
            return Bag.Has("scope");
        }
    }

    public partial class ms_crosslinking_parameter : ms_errors
    {
        public ms_crosslinking_parameter() { }

        public string getValue()
        {
            return Bag.Get<string>("value") ?? "";
        }
    }

    public partial class ms_databaseoptions : ms_errors
    {
        public ms_databaseoptions() { }

        public DATABASE_TYPE getDBType()
        {
            return Bag.Get<DATABASE_TYPE>("dbtype");
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public bool isActive()
        {
            return Bag.Get<bool>("active");
        }
    }

    public partial class ms_datfile : ms_configfile_base
    {
        public ms_datfile() { }

        public ms_datfile(ms_datfile datFile) : base(datFile) { }

        public ms_datfile(string configFile, int number, ms_connection_settings settings) : base(configFile, settings)
        {
            Bag.Set("ctor.number", number);
        }

        public ms_databases getDatabases()
        {
            return Bag.GetOrNew<ms_databases>("database");
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public ms_mascotoptions getMascotOptions()
        {
            return Bag.GetOrNew<ms_mascotoptions>("mascotoption");
        }
    }

    public partial class ms_enzyme : ms_errors
    {
        public enum cuttertype
        {
            NTERM_CUTTER = 0,
            CTERM_CUTTER = 1,
        }

        public ms_enzyme() { }

        public ms_enzyme(ms_enzyme enzyme)
        {
            if (enzyme != null)
            {
                Bag.CopyFrom(enzyme.Bag);
            }
        }

        public string getCleave(int cutter)
        {
            return Bag.Get<string>("cleave", cutter) ?? "";
        }

        public ms_enzyme.cuttertype getCutterType(int cutter)
        {
            return Bag.Get<ms_enzyme.cuttertype>("cuttertype", cutter);
        }

        public int getNumberOfCutters()
        {
            return (int)Bag.Count("cutter");
        }

        public string getRestrict(int number)
        {
            return Bag.Get<string>("restrict", number) ?? "";
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public bool isIndependent()
        {
            return Bag.Get<bool>("independent");
        }

        public bool isSemiSpecific()
        {
            return Bag.Get<bool>("semispecific");
        }
    }

    public partial class ms_enzymefile : ms_configfile_base
    {
        public ms_enzymefile() { }

        public ms_enzymefile(ms_enzymefile enzymeFile) : base(enzymeFile) { }

        public ms_enzymefile(string configFile, ms_connection_settings settings) : base(configFile, settings) { }

        public void appendEnzyme(ms_enzyme enzyme)
        {
            Bag.Add("enzyme", enzyme);
        }

        public ms_enzyme getEnzymeByName(string enzyme)
        {
            return Bag.Find<ms_enzyme>("enzyme", e => e.getTitle() == enzyme);
        }

        public ms_enzyme getEnzymeByNumber(int number)
        {
            return Bag.Get<ms_enzyme>("enzyme", number);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public int getNumberOfEnzymes()
        {
            return (int)Bag.Count("enzyme");
        }

        public bool isNoneFound()
        {
            return Bag.Get<bool>("nonefound");
        }

        public void read_buffer(string xml)
        {
            CannotRead("the given text");
        }
    }

    public partial class ms_fragment : ms_errors
    {
        public ms_fragment() { }

        public int getCharge()
        {
            return Bag.Get<int>("charge");
        }

        public int getColumn()
        {
            return Bag.Get<int>("column");
        }

        public int getEnd()
        {
            return Bag.Get<int>("end");
        }

        public string getLabel()
        {
            return Bag.Get<string>("label") ?? "";
        }

        public double getMass()
        {
            return Bag.Get<double>("mass");
        }

        public int getStart()
        {
            return Bag.Get<int>("start");
        }

        public bool isImmonium()
        {
            return Bag.Get<bool>("immonium");
        }

        public bool isInternal()
        {
            return Bag.Get<bool>("internal");
        }

        public bool isRegular()
        {
            return Bag.Get<bool>("regular");
        }
    }

    public partial class ms_fragmentationrules : ms_errors
    {
        public enum FRAG_SERIES_TYPE
        {
            FRAG_IMMONIUM = 1,
            FRAG_A_SERIES = 2,
            FRAG_A_MINUS_NH3 = 3,
            FRAG_A_MINUS_H2O = 4,
            FRAG_B_SERIES = 5,
            FRAG_B_MINUS_NH3 = 6,
            FRAG_B_MINUS_H2O = 7,
            FRAG_C_SERIES = 8,
            FRAG_X_SERIES = 9,
            FRAG_Y_SERIES = 10,
            FRAG_Y_MINUS_NH3 = 11,
            FRAG_Y_MINUS_H2O = 12,
            FRAG_Z_SERIES = 13,
            FRAG_INTERNAL_YB = 14,
            FRAG_INTERNAL_YA = 15,
            FRAG_Z_PLUS_1 = 16,
            FRAG_D_SERIES = 17,
            FRAG_V_SERIES = 18,
            FRAG_W_SERIES = 19,
            FRAG_Z_PLUS_2 = 20,
            PRECURSOR = 21,
            FRAG_SERIES_eno_prot = 22,
            FRAG_SERIES_e_prot = 23,
            FRAG_SERIES_INTERNAL_IMMON = 24,
            FRAG_SIDE = 25,
            FRAG_UINT32 = 26,
            FRAG_A_ION = FRAG_A_SERIES,
            FRAG_AMINUSH2O_ION = FRAG_A_MINUS_H2O,
            FRAG_AMINUSNH3_ION = FRAG_A_MINUS_NH3,
            FRAG_B_ION = FRAG_B_SERIES,
            FRAG_BMINUSH2O_ION = FRAG_B_MINUS_H2O,
            FRAG_BMINUSNH3_ION = FRAG_B_MINUS_NH3,
            FRAG_C_ION = FRAG_C_SERIES,
            FRAG_Y_ION = FRAG_Y_SERIES,
            FRAG_YMINUSH2O_ION = FRAG_Y_MINUS_H2O,
            FRAG_YMINUSNH3_ION = FRAG_Y_MINUS_NH3,
            FRAG_X_ION = FRAG_X_SERIES,
            FRAG_Z_ION = FRAG_Z_SERIES,
            FRAG_Z1_ION = FRAG_Z_PLUS_1,
            FRAG_Z2_ION = FRAG_Z_PLUS_2,
            a_ms_h2o = FRAG_A_MINUS_H2O,
            a_ms_nh3 = FRAG_A_MINUS_NH3,
            a_series_ion = FRAG_A_SERIES,
            b_ms_h2o = FRAG_B_MINUS_H2O,
            b_ms_nh3 = FRAG_B_MINUS_NH3,
            b_series_ion = FRAG_B_SERIES,
            c_series_ion = FRAG_C_SERIES,
            d_series_ion = FRAG_D_SERIES,
            immonium = FRAG_IMMONIUM,
            internal_ya_series = FRAG_INTERNAL_YA,
            internal_yb_series = FRAG_INTERNAL_YB,
            v_series_ion = FRAG_V_SERIES,
            w_series_ion = FRAG_W_SERIES,
            x_series_ion = FRAG_X_SERIES,
            y_ms_h2o = FRAG_Y_MINUS_H2O,
            y_ms_nh3 = FRAG_Y_MINUS_NH3,
            y_series_ion = FRAG_Y_SERIES,
            z_ms_1_series_ion = FRAG_Z_PLUS_1,
            z_ms_2_series_ion = FRAG_Z_PLUS_2,
            z_series_ion = FRAG_Z_SERIES,
        }

        public ms_fragmentationrules() { }

        public ms_fragmentationrules(ms_fragmentationrules rule)
        {
            if (rule != null)
            {
                Bag.CopyFrom(rule.Bag);
            }
        }

        public static int getFirstSeries()
        {
            return (int)FRAG_SERIES_TYPE.FRAG_IMMONIUM;
        }

        public static int getLastSeries()
        {
            return (int)FRAG_SERIES_TYPE.FRAG_UINT32;
        }

        public static string getSeriesDescription(int number)
        {
            // the series names by number (the enum has several names for most numbers)
            string[] names = { "FRAG_IMMONIUM", "FRAG_A_SERIES", "FRAG_A_MINUS_NH3", "FRAG_A_MINUS_H2O", "FRAG_B_SERIES", "FRAG_B_MINUS_NH3", "FRAG_B_MINUS_H2O", "FRAG_C_SERIES", "FRAG_X_SERIES", "FRAG_Y_SERIES", "FRAG_Y_MINUS_NH3", "FRAG_Y_MINUS_H2O", "FRAG_Z_SERIES", "FRAG_INTERNAL_YB", "FRAG_INTERNAL_YA", "FRAG_Z_PLUS_1", "FRAG_D_SERIES", "FRAG_V_SERIES", "FRAG_W_SERIES", "FRAG_Z_PLUS_2", "PRECURSOR", "FRAG_SERIES_eno_prot", "FRAG_SERIES_e_prot", "FRAG_SERIES_INTERNAL_IMMON", "FRAG_SIDE", "FRAG_UINT32" };
            return number >= 1 && number <= names.Length ? names[number - 1] : "";
        }

        public static string getSeriesName(int number)
        {
            // the short label of each series by number (* = loss of NH3, ° = loss of H2O)
            string[] names = { "immonium", "a", "a*", "a°", "b", "b*", "b°", "c", "x", "y", "y*", "y°", "z", "yb", "ya", "z+1", "d", "v", "w", "z+2", "precursor", "eno", "e", "internal immonium", "side", "" };
            return number >= 1 && number <= names.Length ? names[number - 1] : "";
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public bool isSeriesUsed(int number)
        {
            return Bag.Get<bool>("seriesused", number);
        }
    }

    public partial class ms_fragmentvector : ms_errors
    {
        public ms_fragmentvector() { }

        public ms_fragment getFragmentByNumber(uint number)
        {
            return Bag.Get<ms_fragment>("fragment", (int)number);
        }

        public int getNumberOfFragments()
        {
            return (int)Bag.Count("fragment");
        }
    }

    public partial class ms_fragrulesfile : ms_configfile_base
    {
        public ms_fragrulesfile() { }

        public ms_fragrulesfile(ms_fragrulesfile fragRulesFile) : base(fragRulesFile) { }

        public ms_fragrulesfile(string configFile, ms_connection_settings settings) : base(configFile, settings) { }

        public void appendInstrument(ms_fragmentationrules instrument)
        {
            Bag.Add("instrument", instrument);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public ms_fragmentationrules getInstrumentByName(string instrument)
        {
            return Bag.Find<ms_fragmentationrules>("instrument", i => i.getTitle() == instrument);
        }

        public ms_fragmentationrules getInstrumentByNumber(int number)
        {
            return Bag.Get<ms_fragmentationrules>("instrument", number);
        }

        public string getInstrumentName(int number)
        {
            var instrument = getInstrumentByNumber(number);
            return instrument == null ? "" : instrument.getTitle();
        }

        public int getNumberOfInstruments()
        {
            return (int)Bag.Count("instrument");
        }

        public void read_buffer(string xml)
        {
            CannotRead("the given text");
        }
    }

    public partial class ms_linker_site : ms_errors
    {
        public ms_linker_site() { }

        public ms_peptide.PSM getLinkFrom()
        {
            return Bag.Get<ms_peptide.PSM>("linkfrom");
        }

        public ms_peptide.PSM getLinkTo()
        {
            return Bag.Get<ms_peptide.PSM>("linkto");
        }

        public int getSiteFrom()
        {
            return Bag.Get<int>("sitefrom");
        }

        public int getSiteTo()
        {
            return Bag.Get<int>("siteto");
        }

        public int getVarModIdxFrom()
        {
            return Bag.Get<int>("varmodidxfrom");
        }
    }

    public partial class ms_linker_site_vector : ms_errors
    {
        public ms_linker_site_vector() { }

        public ms_linker_site get(int number)
        {
            // This stub ignores the index and always returns null, while the library's vector
            // returns the linker site at that position. So callers here never get a site, even
            // when size() is above zero.
            return default(ms_linker_site);
        }

        public int getVarModIdxOfLinkedSite(ms_peptide.PSM psm, int residue)
        {
            return Bag.Get<int>("varmodidxoflinkedsite", psm, residue);
        }

        public int size()
        {
            return (int)Bag.Count("item");
        }
    }

    public partial class ms_masses : ms_configfile_base
    {
        /// <summary>Monoisotopic and average masses of H, C, N, O, S and the electron mass (standard atomic values).</summary>
        private static readonly double[,] Elements = { { 1.00782503207, 1.00794 }, { 12.0, 12.0107 }, { 14.0030740048, 14.0067 }, { 15.99491461956, 15.9994 }, { 31.97207100, 32.065 } };
        private const double Electron = 0.000548579909;

        /// <summary>Each standard amino acid residue: its letter, then its numbers of C, H, N, O and S atoms in hexadecimal.</summary>
        private static readonly string Residues = "G23110 A35110 S35120 P57110 V59110 T47120 C35111 L6B110 I6B110 N46220 D45130 Q58220 K6C210 E57130 M59111 H67310 F99110 R6C410 Y99120 WBA210";

        /// <summary>A masses object holding the standard element masses and the residue masses made from them.</summary>
        public ms_masses()
        {
            for (int t = 0; t < 2; t++)
            {
                var massType = (MASS_TYPE)t;
                Bag.Set("hydrogenmass", massType, Elements[0, t]);
                Bag.Set("carbonmass", massType, Elements[1, t]);
                Bag.Set("nitrogenmass", massType, Elements[2, t]);
                Bag.Set("oxygenmass", massType, Elements[3, t]);
                foreach (var r in Residues.Split(' '))
                {
                    double mass = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        mass += System.Convert.ToInt32(r[i + 1].ToString(), 16) * Elements[i == 0 ? 1 : i == 1 ? 0 : i, t];
                    }
                    Bag.Set("residuemass", massType, r[0], mass);
                }
            }
            Bag.Set("electronmass", Electron);
        }

        public ms_masses(ms_umod_configfile umodFile) : this()
        {
            Bag.Set("ctor.umodFile", umodFile);
        }

        public ms_masses(ms_masses masses) : base(masses) { }

        public ms_masses(string filename)
        {
            Bag.Set("ctor.filename", filename);
            Bag.Set("filename", filename);
            CannotRead(filename);
        }

        public ms_masses(string configFile, ms_connection_settings settings) : base(configFile, settings) { }

        public ms_masses(ms_umod_configfile umodFile, bool flag) : this()
        {
            Bag.Set("ctor.umodFile", umodFile);
            Bag.Set("ctor.flag", flag);
        }

        public void copyFrom(ms_umod_configfile umodConfigFile)
        {
            Bag.CopyFrom(umodConfigFile.Bag);
        }

        public double getCarbonMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("carbonmass", massType);
        }

        public double getElectronMass()
        {
            return Bag.Get<double>("electronmass");
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public double getHydrogenMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("hydrogenmass", massType);
        }

        public double getNitrogenMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("nitrogenmass", massType);
        }

        public double getOxygenMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("oxygenmass", massType);
        }

        public double getResidueMass(MASS_TYPE massType, char aa)
        {
            return Bag.Get<double>("residuemass", massType, aa);
        }

        /// <summary>True when both hold the same element and residue masses of the mass type.</summary>
        public bool isSame(ms_masses masses2, MASS_TYPE massType)
        {
            for (char aa = 'A'; aa <= 'Z'; aa++)
            {
                if (getResidueMass(massType, aa) != masses2.getResidueMass(massType, aa))
                {
                    return false;
                }
            }
            return getHydrogenMass(massType) == masses2.getHydrogenMass(massType) && getCarbonMass(massType) == masses2.getCarbonMass(massType)
                && getNitrogenMass(massType) == masses2.getNitrogenMass(massType) && getOxygenMass(massType) == masses2.getOxygenMass(massType)
                && getElectronMass() == masses2.getElectronMass();
        }

        public void read_file()
        {
            CannotRead(FilePath);
        }

        /// <summary>Sets a residue's monoisotopic and average mass.</summary>
        public void setResidueMasses(char character, double value, double value2)
        {
            Bag.Set("residuemass", MASS_TYPE.MASS_TYPE_MONO, character, value);
            Bag.Set("residuemass", MASS_TYPE.MASS_TYPE_AVE, character, value2);
        }
    }

    public partial class ms_modfile : ms_configfile_base
    {
        public ms_modfile() { }

        public ms_modfile(ms_modfile modFile) : base(modFile) { }

        public ms_modfile(ms_umod_configfile umodFile)
        {
            Bag.Set("ctor.umodFile", umodFile);
        }

        public ms_modfile(string filename, ms_masses masses)
        {
            Bag.Set("ctor.filename", filename);
            Bag.Set("ctor.masses", masses);
            Bag.Set("filename", filename);
            CannotRead(filename);
        }

        public ms_modfile(ms_umod_configfile umodfile, int maxValue)
        {
            Bag.Set("ctor.umodfile", umodfile);
            Bag.Set("ctor.maxValue", maxValue);
        }

        public ms_modfile(string configFile, ms_masses masses, bool flag, ms_connection_settings settings) : base(configFile, settings)
        {
            Bag.Set("ctor.masses", masses);
            Bag.Set("ctor.flag", flag);
        }

        public void appendModification(ms_modification mod)
        {
            Bag.Add("modification", mod);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public ms_modification getModificationByName(string varModification)
        {
            return Bag.Find<ms_modification>("modification", m => m.getTitle() == varModification);
        }

        public ms_modification getModificationByNumber(int number)
        {
            return Bag.Get<ms_modification>("modification", number);
        }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }

        public void read_file()
        {
            CannotRead(FilePath);
        }

        public void setMassFile(ms_masses masses)
        {
            Bag.Set("massfile", masses);
        }
    }

    public partial class ms_modification : ms_errors
    {
        public ms_modification() { }

        public ms_modification(ms_modification mod)
        {
            if (mod != null)
            {
                Bag.CopyFrom(mod.Bag);
            }
        }

        public double getCTerminusMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("cterminusmass", massType);
        }

        public double getDelta(MASS_TYPE massType)
        {
            return Bag.Get<double>("delta", massType);
        }

        public MOD_TYPES getModificationType()
        {
            return Bag.Get<MOD_TYPES>("modificationtype");
        }

        public char getModifiedResidue(int number)
        {
            return Bag.Get<char>("modifiedresidue", number);
        }

        public double getNTerminusMass(MASS_TYPE massType)
        {
            return Bag.Get<double>("nterminusmass", massType);
        }

        public vectord getNeutralLoss(MASS_TYPE massType)
        {
            return Bag.Get<vectord>("neutralloss", massType) ?? new vectord();
        }

        public global::System.Collections.Generic.List<bool> getNeutralLossRequired()
        {
            return Bag.Get<global::System.Collections.Generic.List<bool>>("neutrallossrequired");
        }

        public int getNumberOfModifiedResidues()
        {
            return (int)Bag.Count("modifiedresidue");
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public bool isHidden()
        {
            return Bag.Get<bool>("hidden");
        }

        public bool isResidueModified(char residue)
        {
            return Bag.Get<bool>("residuemodified", residue);
        }
    }

    public partial class ms_modvector : ms_errors
    {
        public ms_modvector() { }

        public void appendModification(ms_modification value)
        {
            Bag.Add("modification", value);
        }

        public void clearModifications()
        {
            Bag.Clear("modification");
        }

        public void copyFrom(ms_umod_modification modification, ms_umod_configfile umod)
        {
            Bag.CopyFrom(modification.Bag);
        }

        public string getModificationByName(string mod)
        {
            var found = Bag.Find<ms_modification>("modification", m => m.getTitle() == mod);
            return found == null ? null : found.getTitle();
        }

        public ms_modification getModificationByNumber(int number)
        {
            return Bag.Get<ms_modification>("modification", number);
        }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }
    }

    public partial class ms_taxonomy_entry : ms_errors
    {
        public ms_taxonomy_entry() { }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }
    }

    public partial class ms_taxonomyfile : ms_configfile_base
    {
        public ms_taxonomyfile() { }

        public ms_taxonomyfile(ms_taxonomyfile taxonomyFile) : base(taxonomyFile) { }

        public ms_taxonomyfile(string configFile, ms_connection_settings settings) : base(configFile, settings) { }

        public ms_taxonomy_entry getEntryByNumber(int number)
        {
            return Bag.Get<ms_taxonomy_entry>("entry", number);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public int getNumberOfEntries()
        {
            return (int)Bag.Count("entry");
        }

        public void read_buffer(string value)
        {
            CannotRead("the given text");
        }
    }

    public partial class ms_umod_aminoacid : ms_errors
    {
        public ms_umod_aminoacid() { }

        public void copyFrom(ms_umod_aminoacid aa)
        {
            Bag.CopyFrom(aa.Bag);
        }

        public double getAvgeMass()
        {
            return Bag.Get<double>("avgemass");
        }

        public ms_umod_elemref getElemRef(int number)
        {
            return Bag.Get<ms_umod_elemref>("elemref", number);
        }

        public string getFullName()
        {
            return Bag.Get<string>("fullname") ?? "";
        }

        public double getMonoMass()
        {
            return Bag.Get<double>("monomass");
        }

        public int getNumberOfElemRefs()
        {
            return (int)Bag.Count("elemref");
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public void setMonoMass(double aamass)
        {
            Bag.Set("monomass", aamass);
        }
    }

    public partial class ms_umod_composition : ms_composition
    {
        public ms_umod_composition() { }

        public void copyFrom(ms_umod_composition delta)
        {
            Bag.CopyFrom(delta.Bag);
        }

        public ms_umod_elemref getElemRef(int number)
        {
            return Bag.Get<ms_umod_elemref>("elemref", number);
        }

        public int getNumberOfElemRefs()
        {
            return (int)Bag.Count("elemref");
        }

        public void setMonoMass(double value)
        {
            Bag.Set("monomass", value);
        }
    }

    public partial class ms_umod_configfile : ms_configfile_base
    {
        public ms_umod_configfile() { }

        public ms_umod_configfile(ms_umod_configfile umodFile) : base(umodFile) { }

        public ms_umod_configfile(string configFile, string unimodSchemaFile) : base(configFile)
        {
            Bag.Set("ctor.unimodSchemaFile", unimodSchemaFile);
        }

        public void appendModification(ms_umod_modification umod)
        {
            Bag.Add("modification", umod);
        }

        public int findModFileName(string fn)
        {
            return default(int);
        }

        public ms_umod_aminoacid getAminoAcidByNumber(int aa)
        {
            return Bag.Get<ms_umod_aminoacid>("aminoacid", aa);
        }

        public ms_umod_element getElementByName(string text)
        {
            return Bag.Find<ms_umod_element>("element", e => e.getTitle() == text);
        }

        public ms_umod_element getElementByNumber(int number)
        {
            return Bag.Get<ms_umod_element>("element", number);
        }

        public string getModBrickByName(string modName)
        {
            return Bag.Get<string>("modbrickbyname", modName);
        }

        public ms_umod_modification getModificationByName(string libraryModName)
        {
            return Bag.Find<ms_umod_modification>("modification", m => m.getTitle() == libraryModName);
        }

        public ms_umod_modification getModificationByNumber(int number)
        {
            return Bag.Get<ms_umod_modification>("modification", number);
        }

        public int getNumberOfAminoAcids()
        {
            return (int)Bag.Count("aminoacid");
        }

        public int getNumberOfElements()
        {
            return (int)Bag.Count("element");
        }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }

        public void read_buffer(string output)
        {
            CannotRead("the given text");
        }

        public void read_file()
        {
            CannotRead(FilePath);
        }

        public string save_buffer()
        {
            CannotWrite("the given text");
            return "";
        }

        public void setConnectionSettings(ms_connection_settings connection)
        {
            Bag.Set("connectionsetting", connection);
        }

        public void setSchemaFileName(string schemaFilePathname)
        {
            Bag.Set("schemafilename", schemaFilePathname);
        }

        /// <summary>
        /// These three update methods have empty bodies in this stub, so the amino acid, element or
        /// modification held is never replaced. The library's update methods replace the entry.
        /// </summary>
        public void updateAminoAcidByNumber(int number, ms_umod_aminoacid newaa) { }

        public void updateElementByNumber(int number, ms_umod_element newelement) { }

        public void updateModificationByName(string fn, ms_umod_modification umod2) { }
    }

    public partial class ms_umod_element : ms_errors
    {
        public ms_umod_element() { }

        public void copyFrom(ms_umod_element element)
        {
            Bag.CopyFrom(element.Bag);
        }

        public string getAvgeMass()
        {
            return Bag.Get<string>("avgemass") ?? "";
        }

        public string getFullName()
        {
            return Bag.Get<string>("fullname") ?? "";
        }

        public string getMonoMass()
        {
            return Bag.Get<string>("monomass") ?? "";
        }

        public int getMonoMassAsNumber()
        {
            return Bag.Get<int>("monomassasnumber");
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public void setMonoMass(string text)
        {
            Bag.Set("monomass", text);
        }
    }

    public partial class ms_umod_elemref : ms_errors
    {
        public ms_umod_elemref() { }

        public int getNumber()
        {
            return Bag.Get<int>("ber");
        }

        public string getSymbol()
        {
            return Bag.Get<string>("symbol") ?? "";
        }

        public bool haveNumber()
        {
            return Bag.Has("ber");
        }

        public bool haveSymbol()
        {
            return Bag.Has("symbol");
        }
    }

    public partial class ms_umod_modification : ms_errors
    {
        public ms_umod_modification() { }

        public ms_umod_modification(ms_quant_localdef localDefinition, ms_umod_configfile umodConfigFile)
        {
            Bag.Set("ctor.localDefinition", localDefinition);
            Bag.Set("ctor.umodConfigFile", umodConfigFile);
        }

        public void copyFrom(ms_umod_modification umod1)
        {
            Bag.CopyFrom(umod1.Bag);
        }

        public ms_umod_composition getDelta()
        {
            return Bag.GetOrNew<ms_umod_composition>("delta");
        }

        public VectorString getModFileList()
        {
            return Bag.GetOrNew<VectorString>("modfilelist");
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public bool haveDelta()
        {
            return Bag.Has("delta");
        }

        public void setDelta(ms_umod_composition composition)
        {
            Bag.Set("delta", composition);
        }
    }
}

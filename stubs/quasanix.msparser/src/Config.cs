// Stand-in for quasanix.msparser: the configuration-file classes (mascot.dat, enzymes, modifications, masses, fragmentation rules, taxonomy, unimod, cross-linking).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public enum DATABASE_TYPE
    {
        DBTYPE_5FRAMETRANS_FASTA = 0,
        DBTYPE_FASTA = 1,
        DBTYPE_SPECTRAL_LIBRARY = 2,
        DBTYPE_DNA = 3,
        DBTYPE_SP_LIB = 4,
        DBTYPE_PROT = 5,
        _GENOME = 6,
        SpectraDB = 7,
        ProtDB = 8,
        FastaDB = 9,
        SEQ_FILE_SPECLIB = 10,
    }

    public enum MASS_TYPE
    {
        MASS_TYPE_MONO = 0,
        MASS_TYPE_AVE = 1,
        MONOISOTOPIC = 2,
        AVERAGE = 3,
    }

    public enum MOD_TYPES
    {
        MOD_TYPE_C_PROTEIN = 0,
        MOD_TYPE_N_PROTEIN = 1,
        MOD_TYPE_C_TERM_RESIDUE = 2,
        MOD_TYPE_C_PROTEIN_RESIDUE = 3,
        MOD_TYPE_N_PROTEIN_RESIDUE = 4,
        MOD_TYPE_N_TERM = 5,
        MOD_TYPE_N_TERM_RESIDUE = 6,
        MOD_TYPE_C_TERM = 7,
        MOD_TYPE_RESIDUE = 8,
    }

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

    public partial class ms_crosslinking_configfile : ms_errors
    {
        public ms_crosslinking_configfile() { }

        public ms_crosslinking_configfile(ms_crosslinking_configfile crosslinkingFile)
        {
            if (crosslinkingFile != null)
            {
                Bag.CopyFrom(crosslinkingFile.Bag);
            }
        }

        public ms_crosslinking_configfile(string configFile, string crosslinkingSchemaFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.crosslinkingSchemaFile", crosslinkingSchemaFile);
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

        public void setSchemaFileName(string arg0)
        {
            Bag.Set("schemafilename", arg0);
        }

        public void read_buffer(string xml)
        {
            CannotRead(xml);
        }

        public bool save_buffer()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
            return default(bool);
        }
    }

    public partial class ms_crosslinking_linkers : ms_errors
    {
        public ms_crosslinking_linkers() { }

        public int getNumberOfLinkers()
        {
            return (int)Bag.Count("linker");
        }

        public int getLinkerByNumber(int arg0)
        {
            return Bag.Get<int>("linker", arg0);
        }
    }

    public partial class ms_crosslinking_method : ms_errors
    {
        public ms_crosslinking_method() { }

        public bool haveScope()
        {
            return Bag.Has("scope");
        }

        public ms_crosslinking_method getScope()
        {
            return Bag.GetOrNew<ms_crosslinking_method>("scope");
        }

        public bool haveDescription()
        {
            return Bag.Has("description");
        }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public ms_crosslinking_linkers getLinkers()
        {
            return Bag.GetOrNew<ms_crosslinking_linkers>("linker");
        }

        public string getParameterByName(string parameterName)
        {
            return Bag.Get<string>("parameterbyname", parameterName) ?? "";
        }
    }

    public partial class ms_datfile : ms_errors
    {
        public ms_datfile() { }

        public ms_mascotoptions getMascotOptions()
        {
            return Bag.GetOrNew<ms_mascotoptions>("mascotoption");
        }

        public ms_datfile(ms_datfile datFile)
        {
            if (datFile != null)
            {
                Bag.CopyFrom(datFile.Bag);
            }
        }

        public void setFileName(string filePath)
        {
            Bag.Set("filename", filePath);
        }

        public void save_file()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
        }

        public ms_datfile(string configFile, int arg1, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.arg1", arg1);
            Bag.Set("ctor.settings", settings);
            CannotRead(configFile);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }
    }

    public partial class ms_enzyme : ms_errors
    {
        public ms_enzyme() { }

        public ms_enzyme(ms_enzyme enzyme)
        {
            if (enzyme != null)
            {
                Bag.CopyFrom(enzyme.Bag);
            }
        }

        public int getNumberOfCutters()
        {
            return (int)Bag.Count("cutter");
        }

        public string getRestrict(int arg0)
        {
            return Bag.Get<string>("restrict", arg0) ?? "";
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }
    }

    public partial class ms_enzymefile : ms_errors
    {
        public ms_enzymefile() { }

        public ms_enzymefile(ms_enzymefile enzymeFile)
        {
            if (enzymeFile != null)
            {
                Bag.CopyFrom(enzymeFile.Bag);
            }
        }

        public ms_enzymefile(string configFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.settings", settings);
            CannotRead(configFile);
        }

        public int getNumberOfEnzymes()
        {
            return (int)Bag.Count("enzyme");
        }

        public void setFileName(string absoluteName)
        {
            Bag.Set("filename", absoluteName);
        }

        public void save_file()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
        }

        public ms_enzyme getEnzymeByName(string enzyme)
        {
            return Bag.Get<ms_enzyme>("enzymebyname", enzyme);
        }

        public void appendEnzyme(ms_enzyme enzyme)
        {
            Bag.Add("enzyme", enzyme);
        }

        public void read_buffer(string xml)
        {
            CannotRead(xml);
        }

        public bool isNoneFound()
        {
            return Bag.Get<bool>("nonefound");
        }

        public ms_enzyme getEnzymeByNumber(int arg0)
        {
            return Bag.Get<ms_enzyme>("enzyme", arg0);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }
    }

    public partial class ms_fragment : ms_errors
    {
        public ms_fragment() { }

        public double getMass()
        {
            return Bag.Get<double>("mass");
        }

        public int getColumn()
        {
            return Bag.Get<int>("column");
        }

        public int getCharge()
        {
            return Bag.Get<int>("charge");
        }

        public bool isRegular()
        {
            return Bag.Get<bool>("regular");
        }

        public bool isInternal()
        {
            return Bag.Get<bool>("internal");
        }

        public int getStart()
        {
            return Bag.Get<int>("start");
        }

        public int getEnd()
        {
            return Bag.Get<int>("end");
        }

        public bool isImmonium()
        {
            return Bag.Get<bool>("immonium");
        }

        public string getLabel()
        {
            return Bag.Get<string>("label") ?? "";
        }
    }

    public partial class ms_fragmentationrules : ms_errors
    {
        public enum FRAG_SERIES_TYPE
        {
            FRAG_A_ION = 0,
            FRAG_AMINUSH2O_ION = 1,
            FRAG_AMINUSNH3_ION = 2,
            FRAG_B_ION = 3,
            FRAG_BMINUSH2O_ION = 4,
            FRAG_BMINUSNH3_ION = 5,
            FRAG_C_ION = 6,
            FRAG_Y_ION = 7,
            FRAG_YMINUSH2O_ION = 8,
            FRAG_YMINUSNH3_ION = 9,
            FRAG_X_ION = 10,
            FRAG_Z_ION = 11,
            FRAG_Z1_ION = 12,
            FRAG_Z2_ION = 13,
            FRAG_IMMONIUM = 14,
            FRAG_A_SERIES = 15,
            FRAG_A_MINUS_NH3 = 16,
            FRAG_A_MINUS_H2O = 17,
            FRAG_B_SERIES = 18,
            FRAG_B_MINUS_NH3 = 19,
            FRAG_B_MINUS_H2O = 20,
            FRAG_C_SERIES = 21,
            FRAG_X_SERIES = 22,
            FRAG_Y_SERIES = 23,
            FRAG_Y_MINUS_NH3 = 24,
            FRAG_Y_MINUS_H2O = 25,
            FRAG_Z_SERIES = 26,
            FRAG_INTERNAL_YB = 27,
            FRAG_INTERNAL_YA = 28,
            FRAG_Z_PLUS_1 = 29,
            FRAG_D_SERIES = 30,
            FRAG_V_SERIES = 31,
            FRAG_W_SERIES = 32,
            FRAG_Z_PLUS_2 = 33,
        }

        public ms_fragmentationrules() { }

        public static int getFirstSeries()
        {
            return ms_errors.StaticBag(typeof(ms_fragmentationrules)).Get<int>("firstsery");
        }

        public static int getLastSeries()
        {
            return ms_errors.StaticBag(typeof(ms_fragmentationrules)).Get<int>("lastsery");
        }

        public bool isSeriesUsed(int arg0)
        {
            return Bag.Get<bool>("seriesused", arg0);
        }

        public ms_fragmentationrules(ms_fragmentationrules rule)
        {
            if (rule != null)
            {
                Bag.CopyFrom(rule.Bag);
            }
        }

        public static string getSeriesDescription(int arg0)
        {
            return ms_errors.StaticBag(typeof(ms_fragmentationrules)).Get<string>("seriesdescription", arg0) ?? "";
        }
    }

    public partial class ms_fragmentvector : ms_errors
    {
        public ms_fragmentvector() { }

        public int getNumberOfFragments()
        {
            return (int)Bag.Count("fragment");
        }

        public ms_fragment getFragmentByNumber(uint arg0)
        {
            return Bag.Get<ms_fragment>("fragment", arg0);
        }
    }

    public partial class ms_fragrulesfile : ms_errors
    {
        public ms_fragrulesfile() { }

        public ms_fragrulesfile(ms_fragrulesfile fragRulesFile)
        {
            if (fragRulesFile != null)
            {
                Bag.CopyFrom(fragRulesFile.Bag);
            }
        }

        public ms_fragrulesfile(string configFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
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

        public ms_fragmentationrules getInstrumentByName(string instrument)
        {
            return Bag.Get<ms_fragmentationrules>("instrumentbyname", instrument);
        }

        public void appendInstrument(ms_fragmentationrules instrument)
        {
            Bag.Add("instrument", instrument);
        }

        public void read_buffer(string xml)
        {
            CannotRead(xml);
        }

        public int getNumberOfInstruments()
        {
            return (int)Bag.Count("instrument");
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }

        public string getInstrumentName(int arg0)
        {
            return Bag.Get<string>("instrumentname", arg0) ?? "";
        }
    }

    public partial class ms_linker_site : ms_errors
    {
        public ms_linker_site() { }

        public int getSiteFrom()
        {
            return Bag.Get<int>("sitefrom");
        }

        public int getSiteTo()
        {
            return Bag.Get<int>("siteto");
        }

        public ms_peptide.PSM getLinkFrom()
        {
            return Bag.Get<ms_peptide.PSM>("linkfrom");
        }

        public ms_peptide.PSM getLinkTo()
        {
            return Bag.Get<ms_peptide.PSM>("linkto");
        }
    }

    public partial class ms_linker_site_vector : ms_errors
    {
        public ms_linker_site_vector() { }

        public int getVarModIdxOfLinkedSite(object pSM_COMPLETE, int residue)
        {
            return Bag.Get<int>("varmodidxoflinkedsite", pSM_COMPLETE, residue);
        }

        public int size()
        {
            return (int)Bag.Count("item");
        }

        public ms_linker_site get(int arg0)
        {
            return default(ms_linker_site);
        }
    }

    public partial class ms_masses : ms_errors
    {
        public ms_masses() { }

        public bool isSame(ms_masses masses2, object arg1)
        {
            return Bag.Get<bool>("same", masses2, arg1);
        }

        public void copyFrom(ms_umod_configfile umodConfigFile)
        {
            Bag.CopyFrom(umodConfigFile.Bag);
        }

        public ms_masses(string configFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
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

        public ms_masses(ms_umod_configfile umodFile)
        {
            Bag.Set("ctor.umodFile", umodFile);
        }

        public double getResidueMass(object mASS_TYPE_MONO, char aa)
        {
            return Bag.Get<double>("residuemass", mASS_TYPE_MONO, aa);
        }

        public double getHydrogenMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("hydrogenmass", mASS_TYPE_MONO);
        }

        public double getCarbonMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("carbonmass", mASS_TYPE_MONO);
        }

        public double getNitrogenMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("nitrogenmass", mASS_TYPE_MONO);
        }

        public double getOxygenMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("oxygenmass", mASS_TYPE_MONO);
        }

        public double getElectronMass()
        {
            return Bag.Get<double>("electronmass");
        }

        public ms_masses(ms_masses masses)
        {
            if (masses != null)
            {
                Bag.CopyFrom(masses.Bag);
            }
        }

        public ms_masses(ms_umod_configfile umodFile, bool arg1)
        {
            Bag.Set("ctor.umodFile", umodFile);
            Bag.Set("ctor.arg1", arg1);
        }

        public void setResidueMasses(char arg0, double arg1, double arg2)
        {
            Bag.Set("residuemasse", arg0, arg1, arg2);
        }

        public ms_masses(string filename)
        {
            Bag.Set("ctor.filename", filename);
            CannotRead(filename);
        }

        public void read_file()
        {
            CannotRead(Bag.Get<string>("ctor.filename"));
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }
    }

    public partial class ms_modfile : ms_errors
    {
        public ms_modfile() { }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }

        public ms_modification getModificationByNumber(int arg0)
        {
            return Bag.Get<ms_modification>("modification", arg0);
        }

        public ms_modfile(string configFile, ms_masses masses, bool arg2, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.masses", masses);
            Bag.Set("ctor.arg2", arg2);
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

        public ms_modfile(ms_umod_configfile umodFile)
        {
            Bag.Set("ctor.umodFile", umodFile);
        }

        public ms_modification getModificationByName(string varModification)
        {
            return Bag.Get<ms_modification>("modificationbyname", varModification);
        }

        public void appendModification(ms_modification mod)
        {
            Bag.Add("modification", mod);
        }

        public void setMassFile(ms_masses masses)
        {
            Bag.Set("massfile", masses);
        }

        public ms_modfile(string filename, ms_masses masses)
        {
            Bag.Set("ctor.filename", filename);
            Bag.Set("ctor.masses", masses);
            CannotRead(filename);
        }

        public void read_file()
        {
            CannotRead(Bag.Get<string>("ctor.filename"));
        }

        public ms_modfile(ms_umod_configfile umodfile, int maxValue)
        {
            Bag.Set("ctor.umodfile", umodfile);
            Bag.Set("ctor.maxValue", maxValue);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }
    }

    public partial class ms_modification : ms_errors
    {
        public ms_modification() { }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public bool isHidden()
        {
            return Bag.Get<bool>("hidden");
        }

        public int getNumberOfModifiedResidues()
        {
            return (int)Bag.Count("modifiedresidue");
        }

        public char getModifiedResidue(int arg0)
        {
            return Bag.Get<char>("modifiedresidue", arg0);
        }

        public vectord getNeutralLoss(object mASS_TYPE_MONO)
        {
            return Bag.Get<vectord>("neutralloss", mASS_TYPE_MONO);
        }

        public MOD_TYPES getModificationType()
        {
            return Bag.Get<MOD_TYPES>("modificationtype");
        }

        public global::System.Collections.Generic.List<bool> getNeutralLossRequired()
        {
            return Bag.Get<global::System.Collections.Generic.List<bool>>("neutrallossrequired");
        }

        public ms_modification(ms_modification mod)
        {
            if (mod != null)
            {
                Bag.CopyFrom(mod.Bag);
            }
        }

        public double getDelta(MASS_TYPE mASS_TYPE_MONO)
        {
            return Bag.Get<double>("delta", mASS_TYPE_MONO);
        }

        public bool isResidueModified(char residue)
        {
            return Bag.Get<bool>("residuemodified", residue);
        }

        public double getNTerminusMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("nterminusmass", mASS_TYPE_MONO);
        }

        public double getCTerminusMass(object mASS_TYPE_MONO)
        {
            return Bag.Get<double>("cterminusmass", mASS_TYPE_MONO);
        }
    }

    public partial class ms_modvector : ms_errors
    {
        public ms_modvector() { }

        public void copyFrom(ms_umod_modification modification, ms_umod_configfile umod)
        {
            Bag.CopyFrom(modification.Bag);
        }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }

        public ms_modification getModificationByNumber(int arg0)
        {
            return Bag.Get<ms_modification>("modification", arg0);
        }

        public void appendModification(ms_modification value)
        {
            Bag.Add("modification", value);
        }

        public void clearModifications()
        {
            Bag.Clear("modification");
        }

        public string getModificationByName(string mod)
        {
            return Bag.Get<string>("modificationbyname", mod) ?? "";
        }
    }

    public partial class ms_taxonomyfile : ms_errors
    {
        public ms_taxonomyfile() { }

        public ms_taxonomyfile(ms_taxonomyfile taxonomyFile)
        {
            if (taxonomyFile != null)
            {
                Bag.CopyFrom(taxonomyFile.Bag);
            }
        }

        public ms_taxonomyfile(string configFile, ms_connection_settings settings)
        {
            Bag.Set("ctor.configFile", configFile);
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

        public void read_buffer(string value)
        {
            CannotRead(value);
        }

        public string getFileName()
        {
            return Bag.Get<string>("filename") ?? "";
        }
    }

    public partial class ms_umod_aminoacid : ms_errors
    {
        public ms_umod_aminoacid() { }

        public double getMonoMass()
        {
            return Bag.Get<double>("monomass");
        }

        public int getNumberOfElemRefs()
        {
            return (int)Bag.Count("elemref");
        }

        public ms_umod_elemref getElemRef(int arg0)
        {
            return Bag.Get<ms_umod_elemref>("elemref", arg0);
        }

        public void copyFrom(ms_umod_aminoacid aa)
        {
            Bag.CopyFrom(aa.Bag);
        }

        public void setMonoMass(double aamass)
        {
            Bag.Set("monomass", aamass);
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public double getAvgeMass()
        {
            return Bag.Get<double>("avgemass");
        }

        public string getFullName()
        {
            return Bag.Get<string>("fullname") ?? "";
        }
    }

    public partial class ms_umod_composition : ms_composition
    {
        public ms_umod_composition() { }

        public string getCompositionString()
        {
            return Bag.Get<string>("compositionstring") ?? "";
        }

        public int getNumberOfElemRefs()
        {
            return (int)Bag.Count("elemref");
        }

        public ms_umod_elemref getElemRef(int arg0)
        {
            return Bag.Get<ms_umod_elemref>("elemref", arg0);
        }

        public void copyFrom(ms_umod_composition delta)
        {
            Bag.CopyFrom(delta.Bag);
        }

        public double getMonoMass()
        {
            return Bag.Get<double>("monomass");
        }

        public void setMonoMass(object arg0)
        {
            Bag.Set("monomass", arg0);
        }
    }

    public partial class ms_umod_configfile : ms_errors
    {
        public ms_umod_configfile() { }

        public int getNumberOfModifications()
        {
            return (int)Bag.Count("modification");
        }

        public ms_umod_modification getModificationByNumber(int number)
        {
            return Bag.Get<ms_umod_modification>("modification", number);
        }

        public void setSchemaFileName(string schemaFilePathname)
        {
            Bag.Set("schemafilename", schemaFilePathname);
        }

        public void appendModification(ms_umod_modification umod)
        {
            Bag.Add("modification", umod);
        }

        public ms_umod_configfile(ms_umod_configfile umodFile)
        {
            if (umodFile != null)
            {
                Bag.CopyFrom(umodFile.Bag);
            }
        }

        public ms_umod_configfile(string configFile, string unimodSchemaFile)
        {
            Bag.Set("ctor.configFile", configFile);
            Bag.Set("ctor.unimodSchemaFile", unimodSchemaFile);
            CannotRead(configFile);
        }

        public void read_buffer(string output)
        {
            CannotRead(output);
        }

        public void setFileName(string configFile)
        {
            Bag.Set("filename", configFile);
        }

        public void read_file()
        {
            CannotRead(Bag.Get<string>("ctor.configFile"));
        }

        public void save_file()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
        }

        public int getNumberOfAminoAcids()
        {
            return (int)Bag.Count("aminoacid");
        }

        public ms_umod_aminoacid getAminoAcidByNumber(int aa)
        {
            return Bag.Get<ms_umod_aminoacid>("aminoacid", aa);
        }

        public int getNumberOfElements()
        {
            return (int)Bag.Count("element");
        }

        public ms_umod_element getElementByNumber(int arg0)
        {
            return Bag.Get<ms_umod_element>("element", arg0);
        }

        public bool save_buffer()
        {
            CannotWrite(Bag.Get<string>("ctor.configFile"));
            return default(bool);
        }

        public ms_umod_element getElementByName(object arg0)
        {
            return Bag.Get<ms_umod_element>("elementbyname", arg0);
        }

        public void updateElementByNumber(int arg0, ms_umod_element newelement) { }

        public void updateAminoAcidByNumber(int arg0, ms_umod_aminoacid newaa) { }

        public int findModFileName(string fn)
        {
            return default(int);
        }

        public void updateModificationByName(string fn, ms_umod_modification umod2) { }

        public ms_umod_modification getModificationByName(string libraryModName)
        {
            return Bag.Get<ms_umod_modification>("modificationbyname", libraryModName);
        }

        public string getModBrickByName(string modName)
        {
            return Bag.Get<string>("modbrickbyname", modName) ?? "";
        }

        public void setConnectionSettings(ms_connection_settings connection)
        {
            Bag.Set("connectionsetting", connection);
        }
    }

    public partial class ms_umod_element : ms_errors
    {
        public ms_umod_element() { }

        public string getFullName()
        {
            return Bag.Get<string>("fullname") ?? "";
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public string getMonoMass()
        {
            return Bag.Get<string>("monomass") ?? "";
        }

        public double getAvgeMass()
        {
            return Bag.Get<double>("avgemass");
        }

        public int getMonoMassAsNumber()
        {
            return Bag.Get<int>("monomassasnumber");
        }

        public void copyFrom(ms_umod_element element)
        {
            Bag.CopyFrom(element.Bag);
        }

        public void setMonoMass(string arg0)
        {
            Bag.Set("monomass", arg0);
        }
    }

    public partial class ms_umod_elemref : ms_errors
    {
        public ms_umod_elemref() { }

        public char getSymbol()
        {
            return Bag.Get<char>("symbol");
        }

        public int getNumber()
        {
            return Bag.Get<int>("ber");
        }

        public bool haveSymbol()
        {
            return Bag.Has("symbol");
        }

        public bool haveNumber()
        {
            return Bag.Has("ber");
        }
    }

    public partial class ms_umod_modification : ms_errors
    {
        public ms_umod_modification() { }

        public ms_umod_composition getDelta()
        {
            return Bag.GetOrNew<ms_umod_composition>("delta");
        }

        public ms_umod_modification(object arg0, ms_umod_configfile umodConfigFile)
        {
            Bag.Set("ctor.arg0", arg0);
            Bag.Set("ctor.umodConfigFile", umodConfigFile);
        }

        public void copyFrom(ms_umod_modification umod1)
        {
            Bag.CopyFrom(umod1.Bag);
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }

        public void setDelta(ms_umod_composition composition)
        {
            Bag.Set("delta", composition);
        }

        public VectorString getModFileList()
        {
            return Bag.GetOrNew<VectorString>("modfilelist");
        }
    }
}

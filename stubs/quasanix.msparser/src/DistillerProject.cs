// Stand-in for quasanix.msparser: the project XML classes (project data, searches, quantitation, sub-projects, search status) and the string input stream.
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_distiller_data : ms_errors
    {
        public ms_distiller_data() { }

        public virtual int addQuant(string taskId)
        {
            Bag.Add("quant", taskId);
            return (int)(Bag.Count("quant") - 1);
        }

        public virtual ms_datfile getDatfile()
        {
            return Bag.GetOrNew<ms_datfile>("datfile");
        }

        public static long getDistillerResfileTimestamp()
        {
            // The one fixed time (seconds since 1970) given to every extracted results file.
            return 0;
        }

        public string getDistillerVersion()
        {
            return Bag.Get<string>("distillerversion") ?? "";
        }

        public virtual ms_fragrulesfile getFragRulesFile()
        {
            return Bag.GetOrNew<ms_fragrulesfile>("fragrulesfile");
        }

        public virtual int getLoadedSearchIndex()
        {
            return Bag.Get<int>("loadedsearchindex");
        }

        public int getQuantCount()
        {
            return Bag.Count("quant");
        }

        /// <summary>The quantitation added by addQuant, numbered from 1; null outside 1..getQuantCount().</summary>
        public ms_distiller_data_quant getQuant(int number)
        {
            return number >= 1 && number <= Bag.Count("quant") ? new ms_distiller_data_quant((string)Bag.List("quant")[number - 1], number - 1) : null;
        }

        public ms_distiller_data_quant getQuantForSearch(string taskId)
        {
            return Bag.Get<ms_distiller_data_quant>("quantforsearch", taskId);
        }

        public virtual ms_quant_method getQuantMethod()
        {
            return Bag.GetOrNew<ms_quant_method>("quantmethod");
        }

        public ms_distiller_data_search getSearch(int number)
        {
            return Bag.Get<ms_distiller_data_search>("search", number);
        }

        public int getSearchCount()
        {
            return (int)Bag.Count("search");
        }

        public virtual bool loadXml(string xmlSchemaPath, string xmlText)
        {
            return ReadXml(xmlText, false);
        }

        public virtual bool loadXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            return ReadXml(xmlFilename, true);
        }

        public virtual bool loadXmlStream(string xmlSchemaPath, ms_input_string_stream xmlStream)
        {
            return ReadXml(ReadAll(xmlStream), false);
        }

        public virtual bool saveXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            CannotWrite(xmlSchemaPath);
            return default(bool);
        }
    }

    public partial class ms_distiller_data_quant : ms_errors
    {
        public ms_distiller_data_quant() { }

        public ms_distiller_data_quant(string taskId, int projectStreamId)
        {
            Bag.Set("ctor.taskId", taskId);
            Bag.Set("ctor.projectStreamId", projectStreamId);
        }

        public int getStreamNumber()
        {
            return Bag.Get<int>("streamnumber");
        }

        public string getTaskId()
        {
            return Bag.Get<string>("taskid") ?? "";
        }
    }

    public partial class ms_distiller_data_search : ms_errors
    {
        public enum eGrouping
        {
            eGDef = 0,
            eGProtein = 1,
            eGSimple = 2,
        }

        public enum eScoring
        {
            eScDef = 0,
            eScMudpit = 1,
            eScStandard = 2,
        }

        public enum eSpectralLibrary
        {
            eSpecLibFASTAOnly = 0,
            eSpecLibSLOnly = 1,
            eSpecLibIntegrated = 2,
            eSpecLibNotDef = 3,
        }

        public ms_distiller_data_search() { }

        public ms_distiller_data_search(string taskid, bool loaded, string cacheFileName, string quantMethodXML, string url, string version, uint flags, uint flags2, bool isRequireBoldRed, bool isShowSamesets, double showSubsets, bool isLoadUnassigned, double significanceThreshold, ms_distiller_data_search.eScoring scoring, int reportNumberHits, bool isDisplayErrorTolPeptides, ms_distiller_data_search.eGrouping grouping, bool isPercolator, double ignoreIonsBelow, bool isFamilyShowSamesets, bool isFamilyShowSubsets, ms_distiller_data_search.eSpectralLibrary spectralLibrary, bool recalcPercolator, bool recalcRT, int minPeptideLenInPeptideSummary)
        {
            Bag.Set("ctor.taskid", taskid);
            Bag.Set("ctor.loaded", loaded);
            Bag.Set("ctor.cacheFileName", cacheFileName);
            Bag.Set("ctor.quantMethodXML", quantMethodXML);
            Bag.Set("ctor.url", url);
            Bag.Set("ctor.version", version);
            Bag.Set("ctor.flags", flags);
            Bag.Set("ctor.flags2", flags2);
            Bag.Set("ctor.isRequireBoldRed", isRequireBoldRed);
            Bag.Set("ctor.isShowSamesets", isShowSamesets);
            Bag.Set("ctor.showSubsets", showSubsets);
            Bag.Set("ctor.isLoadUnassigned", isLoadUnassigned);
            Bag.Set("ctor.significanceThreshold", significanceThreshold);
            Bag.Set("ctor.scoring", scoring);
            Bag.Set("ctor.reportNumberHits", reportNumberHits);
            Bag.Set("ctor.isDisplayErrorTolPeptides", isDisplayErrorTolPeptides);
            Bag.Set("ctor.grouping", grouping);
            Bag.Set("ctor.isPercolator", isPercolator);
            Bag.Set("ctor.ignoreIonsBelow", ignoreIonsBelow);
            Bag.Set("ctor.isFamilyShowSamesets", isFamilyShowSamesets);
            Bag.Set("ctor.isFamilyShowSubsets", isFamilyShowSubsets);
            Bag.Set("ctor.spectralLibrary", spectralLibrary);
            Bag.Set("ctor.recalcPercolator", recalcPercolator);
            Bag.Set("ctor.recalcRT", recalcRT);
            Bag.Set("ctor.minPeptideLenInPeptideSummary", minPeptideLenInPeptideSummary);
        }

        public string getCacheFileName()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public bool getErrTolPeptide()
        {
            return Bag.Get<bool>("errtolpeptide");
        }

        public bool getLoadUnassigned()
        {
            return Bag.Get<bool>("loadunassigned");
        }

        public string getMascotSearchURL(string serverDatfile)
        {
            return Bag.Get<string>("mascotsearchurl", serverDatfile) ?? "";
        }

        public string getMascotServerURL()
        {
            return Bag.Get<string>("mascotserverurl") ?? "";
        }

        public int getMinPepLenInPepSummary()
        {
            return Bag.Get<int>("minpepleninpepsummary");
        }

        public uint getPeptideSummaryFlags()
        {
            return Bag.Get<uint>("peptidesummaryflag");
        }

        public uint getPeptideSummaryFlags2()
        {
            return Bag.Get<uint>("peptidesummaryflags2");
        }

        public bool getPercolator()
        {
            return Bag.Get<bool>("percolator");
        }

        public bool getPercolatorUseProteins()
        {
            return Bag.Get<bool>("percolatoruseprotein");
        }

        public bool getPercolatorUseRT()
        {
            return Bag.Get<bool>("percolatorusert");
        }

        public ms_distiller_data_search.eGrouping getProteinGrouping()
        {
            return Bag.Get<ms_distiller_data_search.eGrouping>("proteingrouping");
        }

        public string getQuantMethodXml()
        {
            return Bag.Get<string>("quantmethodxml") ?? "";
        }

        public int getReporttop()
        {
            return Bag.Get<int>("reporttop");
        }

        public bool getRequireBoldRed()
        {
            return Bag.Get<bool>("requireboldred");
        }

        public double getScoreExpectCutOff()
        {
            return Bag.Get<double>("scoreexpectcutoff");
        }

        public ms_distiller_data_search.eScoring getScoring()
        {
            return Bag.Get<ms_distiller_data_search.eScoring>("scoring");
        }

        public bool getShowSamesets()
        {
            return Bag.Get<bool>("showsameset");
        }

        public bool getShowSamesetsFamily()
        {
            return Bag.Get<bool>("showsamesetsfamily");
        }

        public double getShowSubset()
        {
            return Bag.Get<double>("showsubset");
        }

        public bool getShowSubsetFamily()
        {
            return Bag.Get<bool>("showsubsetfamily");
        }

        public double getSignificanceThreshold()
        {
            return Bag.Get<double>("significancethreshold");
        }

        public ms_distiller_data_search.eSpectralLibrary getSpectralLibraryDisplayOption()
        {
            return Bag.Get<ms_distiller_data_search.eSpectralLibrary>("spectrallibrarydisplayoption");
        }

        public string getTaskId()
        {
            return Bag.Get<string>("taskid") ?? "";
        }
    }

    public partial class ms_distiller_master_project : ms_errors
    {
        public ms_distiller_master_project() { }

        public virtual int getNumSearches()
        {
            return (int)Bag.Count("searche");
        }

        public virtual int getNumSubprojects()
        {
            return (int)Bag.Count("subproject");
        }

        public virtual ms_distiller_master_search getSearch(int index)
        {
            return Bag.Get<ms_distiller_master_search>("search", index);
        }

        public virtual ms_distiller_sub_project getSubproject(int index)
        {
            return Bag.Get<ms_distiller_sub_project>("subproject", index);
        }

        public virtual bool loadXml(string xmlSchemaPath, string xmlText)
        {
            return ReadXml(xmlText, false);
        }

        public virtual bool loadXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            return ReadXml(xmlFilename, true);
        }

        public virtual bool loadXmlStream(string xmlSchemaPath, ms_input_string_stream xmlStream)
        {
            return ReadXml(ReadAll(xmlStream), false);
        }
    }

    public partial class ms_distiller_master_search : ms_errors
    {
        public ms_distiller_master_search() { }

        public virtual string getCacheFilename()
        {
            return Bag.Get<string>("cachefilename") ?? "";
        }

        public virtual string getCombinedPeptideSummaryCacheStreamName()
        {
            return Bag.Get<string>("combinedpeptidesummarycachestreamname") ?? "";
        }

        public virtual int getId()
        {
            return Bag.Get<int>("id");
        }

        public virtual int getNumSubsearches()
        {
            return (int)Bag.Count("subsearche");
        }

        public virtual ms_distiller_subsearch getSubsearch(int index)
        {
            return Bag.Get<ms_distiller_subsearch>("subsearch", index);
        }
    }

    public partial class ms_distiller_search_status : ms_errors
    {
        public ms_distiller_search_status() { }

        public int getError()
        {
            return Bag.Get<int>("error");
        }

        public int getId()
        {
            return Bag.Get<int>("id");
        }

        public string getResultsFile()
        {
            return Bag.Get<string>("resultsfile") ?? "";
        }

        public string getServer()
        {
            return Bag.Get<string>("server") ?? "";
        }

        public string getStatusMsg()
        {
            return Bag.Get<string>("statusmsg") ?? "";
        }

        public string getSubmitTime()
        {
            return Bag.Get<string>("submittime") ?? "";
        }

        public string getTaskId()
        {
            return Bag.Get<string>("taskid") ?? "";
        }

        public string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }
    }

    public partial class ms_distiller_search_status_list : ms_errors
    {
        public ms_distiller_search_status_list() { }

        public int getNumSearches()
        {
            return (int)Bag.Count("searche");
        }

        public ms_distiller_search_status getSearch(int number)
        {
            return Bag.Get<ms_distiller_search_status>("search", number);
        }

        public bool loadXmlFile(string xmlSchemaPath, string srchStatusFile)
        {
            return ReadXml(srchStatusFile, true);
        }
    }

    public partial class ms_distiller_sub_project : ms_errors
    {
        public ms_distiller_sub_project() { }

        public virtual bool getHavePeakList()
        {
            return Bag.Get<bool>("havepeaklist");
        }

        public virtual int getId()
        {
            return Bag.Get<int>("id");
        }

        public virtual string getName()
        {
            return Bag.Get<string>("name") ?? "";
        }

        public virtual string getProjectRelativePath()
        {
            return Bag.Get<string>("projectrelativepath") ?? "";
        }

        public virtual string getRawAbsolutePath()
        {
            return Bag.Get<string>("rawabsolutepath") ?? "";
        }

        public virtual int getRawFormat()
        {
            return Bag.Get<int>("rawformat");
        }

        public virtual string getRawRelativePath()
        {
            return Bag.Get<string>("rawrelativepath") ?? "";
        }

        public virtual int getRawSampleNumber()
        {
            return Bag.Get<int>("rawsamplenumber");
        }

        public virtual string getType()
        {
            return Bag.Get<string>("type") ?? "";
        }
    }

    public partial class ms_distiller_subsearch : ms_errors
    {
        public ms_distiller_subsearch() { }

        public virtual string getResultsFile()
        {
            return Bag.Get<string>("resultsfile") ?? "";
        }

        public virtual string getTaskId()
        {
            return Bag.Get<string>("taskid") ?? "";
        }

        public virtual string getTitle()
        {
            return Bag.Get<string>("title") ?? "";
        }
    }

    public partial class ms_fileutilities : ms_errors
    {
        public ms_fileutilities() { }

        public static bool compareXmlFiles(string filePath, string filePath2, string xmlSchemaLocation, int number, VectorString vectorstring, VectorString vectorstring2, ms_errs errors, out string outPath1, out string outPath2, out string outPath3)
        {
            outPath1 = "";
            outPath2 = "";
            outPath3 = "";
            errors.addError(ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE, "Cannot compare '" + filePath + "' and '" + filePath2 + "': this build has no XML comparer");
            return false;
        }

        public static bool isDirectory(string preferencesFile)
        {
            return System.IO.Directory.Exists(preferencesFile);
        }

        public static void setLastModificationTime(string resultFile, long dataTimestamp)
        {
            SetModificationTime(resultFile, dataTimestamp, null);
        }

        public static void setLastModificationTime(string path, long number, ms_errs err)
        {
            SetModificationTime(path, number, err);
        }

        /// <summary>Sets a file's modification time to the given seconds since 1970 (UTC); a failure goes to errs.</summary>
        private static void SetModificationTime(string path, long secondsSince1970, ms_errs errs)
        {
            try
            {
                System.IO.File.SetLastWriteTimeUtc(path, new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(secondsSince1970));
            }
            catch (System.Exception e)
            {
                if (errs != null)
                {
                    errs.addError(ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE, "Cannot set the time of '" + path + "': " + e.Message);
                }
            }
        }
    }

    public partial class ms_input_string_stream : ms_errors
    {
        public ms_input_string_stream() { }

        public virtual void beginRead() { }

        public virtual void endRead() { }

        public virtual string read(uint maxToRead)
        {
            return "";
        }
    }
}

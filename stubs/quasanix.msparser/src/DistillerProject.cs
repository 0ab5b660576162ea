// Stand-in for quasanix.msparser: the project XML classes (project data, searches, quantitation, sub-projects, search status) and the string input stream.
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; the project-data, master-project and search-status XML the program writes is
// loaded back; reading any other file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_distiller_data : ms_errors
    {
        public ms_distiller_data() { }

        /// <summary>Adds a quantitation for the search under the next free stream number, and returns that number.</summary>
        public virtual int addQuant(string taskId)
        {
            int stream = 0;
            foreach (ms_distiller_data_quant q in Bag.List("quant"))
            {
                stream = System.Math.Max(stream, q.getStreamNumber() + 1);
            }
            Bag.Add("quant", new ms_distiller_data_quant(taskId, stream));
            return stream;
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

        /// <summary>The quantitation added by addQuant or loaded, numbered from 1; null outside 1..getQuantCount().</summary>
        public ms_distiller_data_quant getQuant(int number)
        {
            return Bag.Get<ms_distiller_data_quant>("quant", number - 1);
        }

        /// <summary>The quantitation of the search with this task id; null when it has none.</summary>
        public ms_distiller_data_quant getQuantForSearch(string taskId)
        {
            foreach (ms_distiller_data_quant q in Bag.List("quant"))
            {
                if (q.getTaskId() == taskId)
                {
                    return q;
                }
            }
            return null;
        }

        public virtual ms_quant_method getQuantMethod()
        {
            return Bag.GetOrNew<ms_quant_method>("quantmethod");
        }

        /// <summary>The search loaded from the project XML, numbered from 1; null outside 1..getSearchCount().</summary>
        public ms_distiller_data_search getSearch(int number)
        {
            return Bag.Get<ms_distiller_data_search>("search", number - 1);
        }

        public int getSearchCount()
        {
            return (int)Bag.Count("search");
        }

        public virtual bool loadXml(string xmlSchemaPath, string xmlText)
        {
            return Load(ReadXml(xmlText, false));
        }

        public virtual bool loadXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            return Load(ReadXml(xmlFilename, true));
        }

        public virtual bool loadXmlStream(string xmlSchemaPath, ms_input_string_stream xmlStream)
        {
            return Load(ReadXml(ReadAll(xmlStream), false));
        }

        public virtual bool saveXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            CannotWrite(xmlFilename);
            return default(bool);
        }

        /// <summary>
        /// Takes the version, the searches (each search element with its import and display options)
        /// and the quantitation results out of project data XML; the search marked Loaded is the
        /// loaded search.
        /// </summary>
        private bool Load(System.Xml.XmlDocument doc)
        {
            if (doc == null)
            {
                return false;
            }
            Bag.Clear("search");
            Bag.Clear("quant");
            Bag.Set("distillerversion", doc.DocumentElement.GetAttribute("distillerVersion"));
            Bag.Set("loadedsearchindex", 0);
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("MascotSearch", "*"))
            {
                var search = new ms_distiller_data_search();
                search.Load(e);
                Bag.Add("search", search);
                if (e.GetAttribute("Loaded") == "1")
                {
                    Bag.Set("loadedsearchindex", Bag.Count("search"));
                }
            }
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("QuantResult", "*"))
            {
                Bag.Add("quant", new ms_distiller_data_quant(e.GetAttribute("TaskID"), XmlInt(e.GetAttribute("projectStream"))));
            }
            return true;
        }
    }

    public partial class ms_distiller_data_quant : ms_errors
    {
        public ms_distiller_data_quant() { }

        public ms_distiller_data_quant(string taskId, int projectStreamId)
        {
            Bag.Set("taskid", taskId);
            Bag.Set("streamnumber", projectStreamId);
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
            Bag.Set("taskid", taskid);
            Bag.Set("loaded", loaded);
            Bag.Set("cachefilename", cacheFileName);
            Bag.Set("quantmethodxml", quantMethodXML);
            Bag.Set("mascotserverurl", url);
            Bag.Set("version", version);
            Bag.Set("peptidesummaryflags", flags);
            Bag.Set("peptidesummaryflags2", flags2);
            Bag.Set("requireboldred", isRequireBoldRed);
            Bag.Set("showsamesets", isShowSamesets);
            Bag.Set("showsubset", showSubsets);
            Bag.Set("loadunassigned", isLoadUnassigned);
            Bag.Set("significancethreshold", significanceThreshold);
            Bag.Set("scoring", scoring);
            Bag.Set("reporttop", reportNumberHits);
            Bag.Set("errtolpeptide", isDisplayErrorTolPeptides);
            Bag.Set("proteingrouping", grouping);
            Bag.Set("percolator", isPercolator);
            Bag.Set("scoreexpectcutoff", ignoreIonsBelow);
            Bag.Set("showsamesetsfamily", isFamilyShowSamesets);
            Bag.Set("showsubsetfamily", isFamilyShowSubsets);
            Bag.Set("spectrallibrarydisplayoption", spectralLibrary);
            Bag.Set("percolatoruseproteins", recalcPercolator);
            Bag.Set("percolatorusert", recalcRT);
            Bag.Set("minpepleninpepsummary", minPeptideLenInPeptideSummary);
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
            return Bag.Get<uint>("peptidesummaryflags");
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
            return Bag.Get<bool>("percolatoruseproteins");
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
            return Bag.Get<bool>("showsamesets");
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

        /// <summary>Takes the values of a search element of project data XML.</summary>
        internal void Load(System.Xml.XmlElement e)
        {
            Bag.Set("taskid", e.GetAttribute("TaskID"));
            Bag.Set("loaded", e.GetAttribute("Loaded") == "1");
            Bag.Set("cachefilename", e.GetAttribute("cacheFileName"));
            var options = XmlChild(e, "MascotImportOptions");
            var blue = options == null ? null : XmlChild(options, "blueoptions");
            if (options == null || blue == null)
            {
                return;
            }
            Bag.Set("quantmethodxml", options.GetAttribute("quantMethod"));
            Bag.Set("requireboldred", blue.GetAttribute("requireBoldRed") == "1");
            Bag.Set("showsamesets", blue.GetAttribute("showSameset") == "1");
            Bag.Set("showsubset", XmlDouble(blue.GetAttribute("showSubset")));
            Bag.Set("loadunassigned", blue.GetAttribute("loadUnassignedList") == "1");
            var scoring = blue.GetAttribute("scoringType");
            Bag.Set("scoring", scoring == "mudpit" ? eScoring.eScMudpit : scoring == "standard" ? eScoring.eScStandard : eScoring.eScDef);
            Bag.Set("reporttop", XmlInt(blue.GetAttribute("reportTop")));
            Bag.Set("errtolpeptide", blue.GetAttribute("ErrTolPeptide") == "1");
            var grouping = blue.GetAttribute("proteinGrouping");
            Bag.Set("proteingrouping", grouping == "family" ? eGrouping.eGProtein : grouping == "standard" ? eGrouping.eGSimple : eGrouping.eGDef);
            Bag.Set("percolator", blue.GetAttribute("percolator") == "1");
            Bag.Set("scoreexpectcutoff", XmlDouble(blue.GetAttribute("ScoreExpectCutOff")));
            Bag.Set("showsamesetsfamily", blue.GetAttribute("showSamesetFamily") == "1");
            Bag.Set("showsubsetfamily", blue.GetAttribute("showSubsetFamily") == "1");
            Bag.Set("significancethreshold", XmlDouble(blue.GetAttribute("significanceThresholdStr")));
            Bag.Set("minpepleninpepsummary", XmlInt(blue.GetAttribute("minPepLenInPepSummary")));
            Bag.Set("percolatoruseproteins", blue.GetAttribute("percolatorUseProteins") == "1");
            Bag.Set("percolatorusert", blue.GetAttribute("percolatorUseRT") == "1");
            var library = blue.GetAttribute("spectralLibraryDisplayOption");
            Bag.Set("spectrallibrarydisplayoption", library == "fasta" ? eSpectralLibrary.eSpecLibFASTAOnly : library == "library" ? eSpectralLibrary.eSpecLibSLOnly
                : library == "integrated" ? eSpectralLibrary.eSpecLibIntegrated : eSpectralLibrary.eSpecLibNotDef);
        }
    }

    public partial class ms_distiller_master_project : ms_errors
    {
        public ms_distiller_master_project() { }

        public virtual int getNumSearches()
        {
            return (int)Bag.Count("search");
        }

        public virtual int getNumSubprojects()
        {
            return (int)Bag.Count("subproject");
        }

        /// <summary>Numbered from 1; null outside 1..getNumSearches().</summary>
        public virtual ms_distiller_master_search getSearch(int index)
        {
            return Bag.Get<ms_distiller_master_search>("search", index - 1);
        }

        /// <summary>Numbered from 1; null outside 1..getNumSubprojects().</summary>
        public virtual ms_distiller_sub_project getSubproject(int index)
        {
            return Bag.Get<ms_distiller_sub_project>("subproject", index - 1);
        }

        public virtual bool loadXml(string xmlSchemaPath, string xmlText)
        {
            return Load(ReadXml(xmlText, false));
        }

        public virtual bool loadXmlFile(string xmlSchemaPath, string xmlFilename)
        {
            return Load(ReadXml(xmlFilename, true));
        }

        public virtual bool loadXmlStream(string xmlSchemaPath, ms_input_string_stream xmlStream)
        {
            return Load(ReadXml(ReadAll(xmlStream), false));
        }

        /// <summary>Takes the sub-projects and the master searches (with their sub-searches) out of master project XML.</summary>
        private bool Load(System.Xml.XmlDocument doc)
        {
            if (doc == null)
            {
                return false;
            }
            Bag.Clear("subproject");
            Bag.Clear("search");
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("SubProject", "*"))
            {
                var sub = new ms_distiller_sub_project();
                sub.Bag.Set("id", XmlInt(e.GetAttribute("id")));
                sub.Bag.Set("name", e.GetAttribute("subProjectName"));
                sub.Bag.Set("type", e.GetAttribute("type"));
                sub.Bag.Set("rawformat", XmlInt(e.GetAttribute("RawFormat")));
                sub.Bag.Set("havepeaklist", e.GetAttribute("havePeaklist") == "1");
                sub.Bag.Set("rawsamplenumber", XmlInt(e.GetAttribute("RawSampleNumber")));
                sub.Bag.Set("projectrelativepath", XmlUnescape(e.GetAttribute("ProjectPathRel")));
                sub.Bag.Set("rawrelativepath", XmlUnescape(e.GetAttribute("RawPathRel")));
                sub.Bag.Set("rawabsolutepath", XmlUnescape(e.GetAttribute("RawPathAbs")));
                Bag.Add("subproject", sub);
            }
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("Search", "*"))
            {
                var search = new ms_distiller_master_search();
                search.Bag.Set("id", XmlInt(e.GetAttribute("id")));
                search.Bag.Set("cachefilename", e.GetAttribute("parserCache"));
                foreach (System.Xml.XmlElement s in e.GetElementsByTagName("SubSearch", "*"))
                {
                    var sub = new ms_distiller_subsearch();
                    sub.Bag.Set("taskid", s.GetAttribute("taskID"));
                    sub.Bag.Set("title", s.GetAttribute("title"));
                    sub.Bag.Set("resultsfile", s.GetAttribute("resultFile"));
                    search.Bag.Add("subsearch", sub);
                }
                Bag.Add("search", search);
            }
            return true;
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
            return (int)Bag.Count("subsearch");
        }

        /// <summary>Numbered from 1; null outside 1..getNumSubsearches().</summary>
        public virtual ms_distiller_subsearch getSubsearch(int index)
        {
            return Bag.Get<ms_distiller_subsearch>("subsearch", index - 1);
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
            return (int)Bag.Count("search");
        }

        /// <summary>Numbered from 1; null outside 1..getNumSearches().</summary>
        public ms_distiller_search_status getSearch(int number)
        {
            return Bag.Get<ms_distiller_search_status>("search", number - 1);
        }

        /// <summary>Takes each searchStatus element (id, task id, title, server, submit time, results file, message, error) out of the file.</summary>
        public bool loadXmlFile(string xmlSchemaPath, string srchStatusFile)
        {
            var doc = ReadXml(srchStatusFile, true);
            if (doc == null)
            {
                return false;
            }
            Bag.Clear("search");
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("searchStatus", "*"))
            {
                var status = new ms_distiller_search_status();
                status.Bag.Set("id", XmlInt(e.GetAttribute("id")));
                foreach (var name in new[] { "taskId", "title", "server", "submitTime", "resultsFile", "statusMsg" })
                {
                    var child = XmlChild(e, name);
                    status.Bag.Set(name.ToLowerInvariant(), child == null ? "" : child.InnerText);
                }
                var error = XmlChild(e, "error");
                status.Bag.Set("error", XmlInt(error == null ? "" : error.InnerText));
                Bag.Add("search", status);
            }
            return true;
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

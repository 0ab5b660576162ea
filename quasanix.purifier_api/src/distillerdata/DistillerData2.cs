/*
 * Holds the settings and data of a project or RST preference file on top of ms_distiller_data, and
 * moves them between XML, disk and a project store. Every load path ends in parseXml, which walks
 * the XML once, hands the summed scans, calculator and document sections to their own objects,
 * keeps the preference and config-file sections as compressed text, then rebuilds
 * internalPreferences_ from that text. Config files are parsed lazily on the first Get*File call,
 * either from the stored XML or from the ProjectManager's server-loaded files. Saving goes back
 * through GenerateXML or GenerateRSTXML, and RST file reads and writes hold
 * PurifierSettings.RstFileMutex.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using quasanix.purifier_api.config;
using quasanix.msparser;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
   /// <summary>
   /// The base class keeps its own copy of the loaded XML and its own error state. The load
   /// overrides here call the base first and only re-read the text into this class's members when
   /// the base accepts it. IsValid, GetLastError and GetLastErrorString combine the base state with
   /// errorHandler_.
   /// </summary>
   public class DistillerData2 : ms_distiller_data
   {
      //this version is set in two places for two reasons
      //when the RST file is parsd or distiller_data_gee xml project file is loaded the version is set from that
      //this is better than going to the file itself as if there are any problem loading the file we get the version number of the file and not the actual version of the program which opened it first

      //when writing a new file...what version number do we use?  we use distiller API version or the version of the file leaded if that fails
      private Version distillerVersion_;

      /// <summary>
      /// Resolved once and cached. The first read uses the string from getDistillerVersion() when
      /// it is not blank, otherwise PurifierApiEnvironment.Version. For example, a stored "2.1.0"
      /// gives Version 2.1.0, while a blank one gives the API version. GenerateXML and
      /// GenerateRSTXML overwrite the cache with the API version. Dispose sets it back to null, so
      /// the next read resolves it again. A stored string that Version cannot parse makes this
      /// getter throw.
      /// </summary>
      public System.Version DistillerVersion
      {
         get
         {
            if (distillerVersion_ == null)
            {
               //attempt to read the version number stored in the xml file
               if (!string.IsNullOrWhiteSpace(getDistillerVersion()))
               {
                  distillerVersion_ = new Version(getDistillerVersion());
               }

               //else use the API version number which is always available
               else
               {
                  distillerVersion_ = PurifierApiEnvironment.Version;
               }
               
            }

            return distillerVersion_;
         }
         private set
         {
            distillerVersion_ = value;
         }
      }

      /// <summary>
      /// Collects errors raised by this class itself, such as RST and XML parsing, config-file
      /// loading and saving without a ProjectManager. It is separate from the base object's error
      /// state and is set to null by dispose.
      /// </summary>
      private ErrorHandlerImpl errorHandler_;
      //keeps track of any errors that happen during parsing
      public ErrorHandler PurifierErrorHandler
      {
         get { return errorHandler_; }
      }

      /// <summary>
      /// Null for instances built from an RST file or by the internal bool constructor. In that
      /// case errors go to errorHandler_, GenerateXML writes only the RST preference layout, and
      /// parseMascotConfig cannot fetch config files from a server.
      /// </summary>
      public IProjectManager ProjectManager { get; private set; }
      /// <summary>
      /// Set only by the project constructor when the manager is an independent multifile one, or
      /// copied from another instance. UpdateSubProject acts only while it is set.
      /// </summary>
      internal IProject SubProject { get; set; }

      public bool IsFromSubProject { get { return SubProject != null; } }

      /// <summary>
      /// Owns the summed scans, the calculator (digests and fragmentations) and the processed scan
      /// range. parseXml writes into it, and GenerateXML writes it out first under the root
      /// element.
      /// </summary>
      private DistillerProjectDataSet internalDataset_;

      private DistillerPreferences internalPreferences_;

      private DistillerDocument internalDocument_;

      /// <summary>
      /// Reads and writes the list inside the current preferences object rather than a field of its
      /// own, so replacing internalPreferences_ in UpdatePreferencesSection or UpdateSubProject
      /// also swaps the server list. A null list is replaced by an empty one on read, so the getter
      /// does not return null while internalPreferences_ is set.
      /// </summary>
      public MascotServers MascotServers
      {
         get
         {
            if (internalPreferences_.Preferences.MascotServers == null)
            {
               internalPreferences_.Preferences.MascotServers = new MascotServers();
            }

            return internalPreferences_.Preferences.MascotServers;
         }
         private set
         {
            internalPreferences_.Preferences.MascotServers = value;
         }
      }
      /// <summary>
      /// Returns null when the list is empty; otherwise it returns whatever the collection reports
      /// as its default.
      /// </summary>
      public MascotServer DefaultMascotServer
      {
         get
         {
            if (MascotServers != null && MascotServers.Count() > 0)
            {
               return MascotServers.GetDefaultServer();
            }

            return null;

         }
      }
      /// <summary>
      /// These pass-throughs read the current preferences object on every call, so they follow any
      /// replacement of internalPreferences_. Unlike BlastPrefs and MSBlastPrefs, they do not
      /// create a missing section.
      /// </summary>
      public GeneralPreferences GeneralPrefs { get { return internalPreferences_.Preferences.GeneralPrefs; } }
      public LoggingPreferences LoggingPrefs { get { return internalPreferences_.Preferences.LoggingPrefs; } }
      public DenovoTagPreferences DenovoTagPrefs { get { return internalPreferences_.Preferences.DenovoTagPrefs; } }
      public FragmentationPreferences FragmentationPrefs { get { return internalPreferences_.Preferences.FragmentationPrefs; } }
      public DigestPreferences DigestPrefs { get { return internalPreferences_.Preferences.DigestPrefs; } }
      public PeakListFormatPreferences PeakListPrefs { get { return internalPreferences_.Preferences.PeakListPrefs; } }
      public MascotSearchPreferences MascotSearchPrefs { get { return internalPreferences_.Preferences.MascotSearchPrefs; } }
      public ProcessingOptions ProcessingOptionsPrefs { get { return internalPreferences_.Preferences.ProcessingOptionsPrefs; } }
      public MassDeltaOptions MassDeltaPrefs { get { return internalPreferences_.Preferences.MassDeltaPrefs; } }
      public TicOptions TicPrefs { get { return internalPreferences_.Preferences.TicPrefs; } }
      public ScanOptions ScanPrefs { get { return internalPreferences_.Preferences.ScanPrefs; } }
      /// <summary>
      /// A missing section is created empty and stored back into the preferences on first read, so
      /// this property and MSBlastPrefs always hand back an object.
      /// </summary>
      public BlastServerOptions BlastPrefs
      {
         get
         {
            if (internalPreferences_.Preferences.BlastPrefs == null)
            {
               internalPreferences_.Preferences.BlastPrefs = new BlastServerOptions();
            }

            return internalPreferences_.Preferences.BlastPrefs;
         }
      }
      public MSBlastServerOptions MSBlastPrefs
      {
         get
         {
            if (internalPreferences_.Preferences.MSBlastPrefs == null)
            {
               internalPreferences_.Preferences.MSBlastPrefs = new MSBlastServerOptions();
            }

            return internalPreferences_.Preferences.MSBlastPrefs;
         }
      }
      public GlobalOptions GlobalPrefs { get { return internalPreferences_.Preferences.GlobalPrefs; } }
      public QuantitationTableOptions QuantTablePrefs { get { return internalPreferences_.Preferences.QuantTablePrefs; } }


      public DistillerDocument Document { get { return internalDocument_; } }

      /// <summary>
      /// Each constructor creates the dataset, so the null check here and in Fragmentations and
      /// SummedScans is a fallback that builds one bound to this instance.
      /// </summary>
      public DigestsT Digests
      {
         get
         {
            if (internalDataset_ == null)
            {
               internalDataset_ = new DistillerProjectDataSet(this);
            }

            return internalDataset_.Calculator.Digests;
         }
      }

      public FragmentsT Fragmentations
      {
         get
         {
            if (internalDataset_ == null)
            {
               internalDataset_ = new DistillerProjectDataSet(this);
            }

            return internalDataset_.Calculator.Fragments;
         }
      }

      internal SummedScansT SummedScans
      {
         get
         {
            if (internalDataset_ == null)
            {
               internalDataset_ = new DistillerProjectDataSet(this);
            }

            return internalDataset_.SummedScans;
         }
      }

      /// <summary>
      /// Reads as null and ignores writes while there is no dataset. The setter is internal and is
      /// fed by parseXml and SetProcessedScanRange.
      /// </summary>
      public ProcessedScanRange? ProcessedScanRange
      {
         get
         {
            if (internalDataset_ != null)
            {
               return internalDataset_.ProcessedScanRange;
            }

            return null;
         }

         internal set
         {
            if (internalDataset_ != null)
            {
               internalDataset_.ProcessedScanRange = value;
            }
         }
      }

      /// <summary>
      /// -1 means no index was set through SetLoadedSearchIndex, and getLoadedSearchIndex then
      /// defers to the base.
      /// </summary>
      private int loadedSearchIndex_ = -1;

      /// <summary>
      /// Defaults to 1 and is replaced by the Segment attribute of a DenovoResult element during
      /// parseXml. An absent or non-integer attribute sets it back to 1.
      /// </summary>
      private int denovoStreamId_ = 1;
      public int DenovoStreamId {  get { return denovoStreamId_; } }

      private int tagsStreamId_ = 3;
      public int SequenceTagsStreamId {  get { return tagsStreamId_; } }

      /// <summary>
      /// Kept compressed, so every read of ConfigFileXml decompresses it again. Setting it clears
      /// bParsedConfigFiles_, so the next Get*File call parses the new config text instead of
      /// returning files built from the old one.
      /// </summary>
      private string sConfigFileXml_ = "";
      internal string ConfigFileXml
      {
         get { return StringCompressor.DecompressString(sConfigFileXml_); }
         private set
         {
            bParsedConfigFiles_ = false;
            sConfigFileXml_ = StringCompressor.CompressString(value);
         }
      }

      /// <summary>
      /// Also stored compressed; GetPreferencesXml tests this raw field for blank before
      /// decompressing. Only parseXml sets it, from the distillerPreferences element, and only
      /// dispose clears it. It therefore keeps the last loaded text even after
      /// UpdatePreferencesSection replaces the parsed preferences.
      /// </summary>
      private string preferencesXml_;
      internal string PreferencesXml
      {
         get { return StringCompressor.DecompressString(preferencesXml_); }
         set
         {
            preferencesXml_ = StringCompressor.CompressString(value);
         }
      }

      /// <summary>
      /// Set by ParseRSTFile before it checks that the file exists, and also by SaveRSTFile.
      /// IsRSTFile is therefore true whenever a path was chosen, even for a file that had to be
      /// created.
      /// </summary>
      public string RSTFilePath { get; private set; }
      public bool IsRSTFile
      {
         get
         {
            return !string.IsNullOrWhiteSpace(RSTFilePath);
         }
      }

      /// <summary>
      /// Schema folder for quantitation and unimod config parsing. doParseUnimodXml fills it from
      /// PurifierApiEnvironment.XmlSchemaDirectory when it is blank, while parseQuantitationXml
      /// uses it as it is.
      /// </summary>
      private string xmlSchemaDirectory_;

      /// <summary>
      /// Selects what GetPreferencesXml returns. ALL gives the whole preference text, and each
      /// other value maps to one element name in its switch; for example, MASCOTSERVER_TAB maps to
      /// mascotserverTab.
      /// </summary>
      public enum DistillerPreferencesSection_e
      {
         ALL = 0,
         GENERAL_TAB = 1,
         LOGGING_TAB = 2,
         DENOVOTAG_TAB = 3,
         FRAGMENT_TAB = 4,
         DIGEST_TAB = 5,
         PEAKLISTFORMAT_TAB = 6,
         MASCOTSEARCH_TAB = 7,
         MASCOTSERVER_TAB = 8,
         PROCESSOPTION_TAB = 9,
         MASSDELTA_TAB = 10,
         TIC_TAB = 11,
         SCAN_TAB = 12,
         BLASTSERVER_TAB = 13,
         MSBLASTSERVER_TAB = 14,
         GLOBALPREFS = 15,
         QUANTTABLE_TAB = 16
      }

      /// <summary>
      /// True unless the internal bool constructor sets it false. In that case this instance is
      /// registered as PurifierPasswordManager.RSTPreferences until InitialisePasswordManager runs
      /// and clears it again.
      /// </summary>
      internal bool initialisePasswordManagerInConstructor_ = true;

      //the RST file is optional, but strongly recommended
      //if the file specified does not exist a default RST file is copied to that location
      public DistillerData2(string rstFile = null)
      {
         // The order matters here and in the other constructors. internalPreferences_ must exist
         // before MascotServers is assigned, because that setter writes into it. The dataset and
         // document must exist before ParseRSTFile, because parseXml writes into them.
         errorHandler_ = new ErrorHandlerImpl();
         internalPreferences_ = new DistillerPreferences();
         MascotServers = new MascotServers();
         internalDataset_ = new DistillerProjectDataSet(this);
         internalDocument_ = new DistillerDocument();

         // A null or blank rstFile makes ParseRSTFile use the settings location, and a missing
         // file gets a default server and is written out. The result is not returned; failures
         // show up through IsValid and GetLastError.
         ParseRSTFile(rstFile);
      }

      internal DistillerData2(bool initialisePasswordManager)
      {
         // Builds an empty instance without reading any RST file; data is loaded later through the
         // load methods.
         initialisePasswordManagerInConstructor_ = initialisePasswordManager;

         errorHandler_ = new ErrorHandlerImpl();
         internalPreferences_ = new DistillerPreferences();
         MascotServers = new MascotServers();
         internalDataset_ = new DistillerProjectDataSet(this);
         internalDocument_ = new DistillerDocument();

         if (!initialisePasswordManagerInConstructor_)
         {
            // With the flag false, this instance becomes the password manager's RST source until
            // InitialisePasswordManager is called.
            PurifierPasswordManager.RSTPreferences = this;
         }
      }

      /// <summary>
      /// Copies another instance by round-tripping it through XML: the source's GenerateXML output
      /// is written to a temporary file and loaded back here. Only state that GenerateXML writes is
      /// carried over, and it carries the full project layout only when the source has a
      /// ProjectManager. ProjectManager and SubProject are taken from the source directly.
      /// </summary>
      public DistillerData2(DistillerData2 source, string xmlSchemaPath)
      {
         errorHandler_ = new ErrorHandlerImpl();
         internalPreferences_ = new DistillerPreferences();
         MascotServers = new MascotServers();
         internalDataset_ = new DistillerProjectDataSet(this);
         internalDocument_ = new DistillerDocument();

         ProjectManager = source.ProjectManager;
         SubProject = source.SubProject;

         using (var xmlTempFile = new TemporaryFile(".tmp"))
         {
            //write the source file to disk so it can be loaded again
            source.saveXmlFile(xmlSchemaPath, xmlTempFile.FilePath);
            // The return values of both calls are ignored, so a failure is left only in the error
            // state of the source or of this instance.
            loadXmlFile(xmlSchemaPath, xmlTempFile.FilePath);
         }
      }

      /// <summary>
      /// No RST file is read here. The subProject argument is kept only when it is non-null and the
      /// manager reports IsIndependentMultifile; otherwise IsFromSubProject stays false.
      /// </summary>
      public DistillerData2(IProjectManager projectManager, IProject subProject = null)
      {
         errorHandler_ = new ErrorHandlerImpl();

         ProjectManager = projectManager;
         internalPreferences_ = new DistillerPreferences();
         MascotServers = new MascotServers();
         internalDataset_ = new DistillerProjectDataSet(this);
         internalDocument_ = new DistillerDocument();

         if (subProject != null && projectManager.IsIndependentMultifile)
         {
            SubProject = subProject;
         }


      }

      /// <summary>
      /// Valid only when both the base object and errorHandler_ report no error.
      /// </summary>
      public bool IsValid()
      {
         return isValid() && PurifierErrorHandler.isValid();
      }

      /// <summary>
      /// The handler's error wins when it has one; otherwise the base object's last error is
      /// returned. For example, after a failed config-file load is recorded in errorHandler_, that
      /// code is returned even if the base reports none. GetLastErrorString follows the same rule.
      /// </summary>
      public int GetLastError()
      {
         if (PurifierErrorHandler.isValid())
         {
            return getLastError();
         }
         else
         {
            return PurifierErrorHandler.getLastError();
         }
      }

      public string GetLastErrorString()
      {
         if (PurifierErrorHandler.isValid())
         {
            return getLastErrorString();
         }
         else
         {
            return PurifierErrorHandler.getLastErrorString();
         }
      }

      /// <summary>
      /// Reuses the stream number of an existing quantitation for the same task id instead of
      /// adding a second one; only a task id without one reaches base.addQuant. The debug message
      /// is written only when a ProjectManager exists and that log level is enabled.
      /// </summary>
      public override int addQuant(string taskId)
      {
         var quant = getQuantForSearch(taskId);
         if (quant != null)
         {
            //quant already exists: update this quantitations streamID
            if (ProjectManager != null
               && ProjectManager.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LOG_DEBUG,
                  ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION))
            {
               ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_DEBUG,
                  ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, 263070,
                  "Replacing existing quantitation streamid " + quant.getStreamNumber() + " for taskid " + taskId, 0);
            }
            return quant.getStreamNumber();
         }
         else
         {
            //new quant
            return base.addQuant(taskId);
         }
      }


      public bool LoadFromProjectFile(string rovFilePath)
      {
         try
         {
            // Opens the project store and its rover stream 1 through the MDRO project manager. The
            // stream is wrapped so that loadXmlStream can read it as text.
            var mdroStore = (mdroapi.IMDROProject)((mdroapi.IMDROProjectManager)PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateMDROProjectManager(MdroEnvironment.GetMdroEnvironment())).Open(rovFilePath, 1);
            var mdroTextStream = new MdroTextStream(mdroStore.OpenStream(1, mdroapi.mdroProjectStm_e.mdroProjectStmRover));

            var xmlSchemaPath = PurifierApiEnvironment.XmlSchemaDirectory;
            // The schema path gets a trailing separator, so "C:\Schemas" becomes "C:\Schemas\". A
            // path containing a space is then passed through FileUtils.ToXercesSafePath before it
            // reaches the base parser.
            if (!xmlSchemaPath.EndsWith("/") && !xmlSchemaPath.EndsWith("\\")) xmlSchemaPath += "\\";
            if (xmlSchemaPath.Contains(" ")) xmlSchemaPath = FileUtils.ToXercesSafePath(xmlSchemaPath);

            loadXmlStream(xmlSchemaPath, mdroTextStream);

            mdroStore.Close();
         }
         catch (Exception ex)
         {
            // Any failure, including one while opening the store, is converted, added to
            // errorHandler_ and logged. The method then reports through IsValid instead of
            // throwing.
            var newEx = ex.ToPurifierException();

            PurifierErrorHandler.addError(newEx.ErrorCode, newEx.Message);
            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, PurifierApiEnvironment.IsLogExceptionStackTrace);
         }

         return IsValid();

      }


      /// <summary>
      /// The base load runs first. Only if it succeeds is the same text parsed again by parseXml,
      /// so a rejected document leaves this class's members unchanged.
      /// </summary>
      public override bool loadXml(string xmlSchemaPath, string xmlText)
      {
         bool bRet = base.loadXml(xmlSchemaPath, xmlText);

         if (bRet)
         {
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlText)))
            {
               bRet = parseXml(xmlReader);
            }
         }

         return bRet;
      }


      public override bool loadXmlFile(string xmlSchemaPath, string xmlFilename)
      {
         bool bRet = base.loadXmlFile(xmlSchemaPath, xmlFilename);

         if (bRet)
         {
            // The file is read twice, once by the base and once here. CloseInput makes disposing
            // the reader also close the FileStream.
            using (var xmlReader = XmlReader.Create(new FileStream(xmlFilename, FileMode.Open), new XmlReaderSettings { CloseInput = true }))
            {
               bRet = parseXml(xmlReader);
            }
         }

         return bRet;
      }



      /// <summary>
      /// Gathers the whole stream into one string first, because both the base and parseXml need
      /// the full text. It reads up to 1024 characters per call until a null or empty chunk marks
      /// the end. A base failure is copied into errorHandler_ as ERR_MSPARSER_FATAL_ERROR with the
      /// base message; other exceptions become ERR_FATAL and return false.
      /// </summary>
      public override bool loadXmlStream(string xmlSchemaPath, ms_input_string_stream xmlStream)
      {
         try
         {
            var strb = new StringBuilder();

            xmlStream.beginRead();
            bool eos = false;
            string tmpString;
            while (!eos)
            {
               tmpString = xmlStream.read(1024);
               if (string.IsNullOrEmpty(tmpString))
               {
                  eos = true;
               }
               else
               {
                  strb.Append(tmpString);
               }
            }
            xmlStream.endRead();

            bool bRet = base.loadXml(xmlSchemaPath, strb.ToString());

            if (bRet)
            {
               using (XmlReader xmlReader = XmlReader.Create(new StringReader(strb.ToString())))
               {
                  bRet = parseXml(xmlReader);
               }

            }
            else
            {
               PurifierErrorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, base.getLastErrorString());
            }

            return bRet;
         }
         catch (Exception ex)
         {
            //some other type of error (outside of msparser)
            PurifierErrorHandler.addError(ErrorCodes_e.ERR_FATAL, ex.Message, ex.GetType().Name, ex.HResult);
            ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, PurifierApiEnvironment.IsLogExceptionStackTrace);
            return false;
         }
      }
      /// <summary>
      /// Config files fetched from the server by parseMascotConfig take precedence over the base
      /// object's. getFragRulesFile and getQuantMethod follow the same rule, with quantMethod_ set
      /// only through SetQuantMethod.
      /// </summary>
      public override ms_datfile getDatfile()
      {
         if (datFile_ != null)
         {
            return datFile_;
         }

         return base.getDatfile();
      }

      public override int getLoadedSearchIndex()
      {
         if (loadedSearchIndex_ != -1)
         {
            return loadedSearchIndex_;
         }

         return base.getLoadedSearchIndex();
      }
      internal void SetLoadedSearchIndex(int index) { loadedSearchIndex_ = index; }

      public override ms_fragrulesfile getFragRulesFile()
      {
         if (fragRules_ != null)
         {
            return fragRules_;
         }

         return base.getFragRulesFile();
      }

      public override ms_quant_method getQuantMethod()
      {
         if (quantMethod_ != null)
         {
            return quantMethod_;
         }

         return base.getQuantMethod();
      }

      /// <summary>
      /// The schema path is not used; the file is whatever GenerateXML builds. With a
      /// ProjectManager, the error text carries the inner exception's message and stack trace.
      /// Without one, the error goes to errorHandler_ and is logged with its stack trace.
      /// </summary>
      public override bool saveXmlFile(string xmlSchemaPath, string xmlFilename)
      {
         try
         {
            GenerateXML().SaveXmlFile(xmlFilename);
            return true;
         }
         catch (Exception ex)
         {
            PurifierApiInternalException pEx = new PurifierApiInternalException(ex);
            if (ProjectManager != null)
            {
               ProjectManager.addError(pEx.ErrorCode, pEx.InnerException.Message + "\n" + pEx.InnerException.StackTrace, pEx.InnerException.GetType().Name, pEx.InnerException.HResult);
            }
            else
            {
               errorHandler_.addError(pEx.ErrorCode, pEx.Message);
               ms_loggingmonitor.getDefaultMonitor().LogException(pEx, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, true);
            }

            return false;
         }
      }

      /// <summary>
      /// Only acts when the instance was built with the password manager flag false. Each server
      /// held by the preferences has InitialisePasswordManager called, and RSTPreferences is then
      /// cleared so the manager no longer refers to this instance.
      /// </summary>
      internal void InitialisePasswordManager()
      {
         //initialise the password manager with RST passwords from this instance
         if (!initialisePasswordManagerInConstructor_)
         {
            foreach (MascotServer mascotServer in MascotServers)
            {
               mascotServer.InitialisePasswordManager();
            }
            foreach (MascotServer mascotServer in internalPreferences_.Preferences.MascotServers)
            {
               mascotServer.InitialisePasswordManager();
            }

            PurifierPasswordManager.RSTPreferences = null;
         }
      }


      //if the user passes in a null value for rstFile the RST file comes from the PurifierSettings
      public bool ParseRSTFile(string rstFile = null)
      {
         // Fills this instance from an RST file. An existing file is parsed; a missing one gets a
         // default server and is created by SaveRSTFile. Exceptions are caught and turned into a
         // false result.
         try
         {
            // Serialises RST file access with UpdatePreferencesSection and SaveRSTFile. The
            // release in finally runs on every return and exception path.
            PurifierSettings.RstFileMutex.WaitOne();
            bool ret = true;

            // A blank argument falls back to the RstFileLocation setting, and the chosen path is
            // recorded before its existence is checked.
            var path = string.IsNullOrWhiteSpace(rstFile) ? PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.RstFileLocation) : rstFile;
            RSTFilePath = path;

            //log loading FILE
            ErrorCodes_e.LOG_LOADING.LogMessage(ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, path);

            if (File.Exists(path))
            {
               // The RST file is parsed by parseXml alone, not by the base loader, so only this
               // class's members are filled from it.
               using (var sr = new StringReader(Alphaleonis.Win32.Filesystem.File.ReadAllText(path)))
               {
                  using (XmlReader xmlReader = XmlReader.Create(sr))
                  {
                     ret = parseXml(xmlReader);
                  }
               }
            }
            //no RST file: load our default public server and save
            else
            {


               // A missing file gets the single default server only if the list is empty; servers
               // already present are kept.
               if (MascotServers == null || MascotServers.Count == 0)
               {
                  if (MascotServers == null)
                  {
                     MascotServers = new MascotServers();
                  }

                  //hard code the default URL here as this is being use before the MascotServerSection singleton has been loaded
                  var defaultServer = new MascotServer()
                  {
                     URL = "http://www.search-server.example/cgi/",
                     Timeout = 0,
                     Proxy = 1,
                     Protocol = 2
                     //accepty the defaults for other values
                  };

                  MascotServers.Add(defaultServer);

               }

               // ret reflects errors recorded so far, not the outcome of the save. SaveRSTFile
               // then writes to the path just recorded, since its null argument falls back to
               // RSTFilePath. It takes RstFileMutex again on this thread, which a
               // System.Threading.Mutex allows as long as each WaitOne has its own ReleaseMutex.
               ret = IsValid();
               ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_WARNING, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, 266754, ErrorMessages.ERR_RST_FILE_MISSING, 0);
               SaveRSTFile();
            }
            return ret;
         }
         catch (Exception ex)
         {
            // Errors go to the ProjectManager when there is one, otherwise to errorHandler_. The
            // stack trace is logged only when IsLogExceptionStackTrace is set.
            PurifierApiInternalException pEx = new PurifierApiInternalException(ex);
            if (ProjectManager != null)
            {
               ProjectManager.addError(pEx.ErrorCode, pEx.Message);
            }
            else
            {
               errorHandler_.addError(pEx.ErrorCode, pEx.Message);
            }

            if (PurifierApiEnvironment.IsLogExceptionStackTrace)
            {
               ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, true);
            }
            return false;
         }
         finally
         {
            PurifierSettings.RstFileMutex.ReleaseMutex();
         }



      }

      /// <summary>
      /// Replaces the whole preferences object with one parsed from the given file, so every tab,
      /// including the server list, now comes from that file. The stored PreferencesXml text is not
      /// changed. Exceptions from reading or parsing are not caught here and reach the caller after
      /// the mutex is released.
      /// </summary>
      public bool UpdatePreferencesSection(string rstFile)
      {
         try
         {
            PurifierSettings.RstFileMutex.WaitOne();
            if (Alphaleonis.Win32.Filesystem.File.Exists(rstFile))
            {
               if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LOG_INFO, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION))
               {
                  ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_INFO, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, 262932, string.Format("Taking project preferences from {0}", rstFile), 0);
               }

               internalPreferences_ = new DistillerPreferences();
               string preferences = Alphaleonis.Win32.Filesystem.File.ReadAllText(rstFile);
               internalPreferences_.ParseXML(preferences);
               // Re-attaches the PeakListPrefs change handler, this time to the new preferences
               // object.
               postParsingActions();
               return true;
            }
            else
            {
               // A missing file is logged as an error and reported to a ProjectManager as a
               // warning when there is one. It returns false without touching the current
               // preferences.
               ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, 262912, ErrorCodes_e.ERR_FILE_MISSING.GetErrorString(rstFile), 0);

               if (ProjectManager != null)
               {
                  ProjectManager.addError(ErrorCodes_e.ERR_WARNING, string.Format("updatePreferencesSection call failed.  Reason: File {0} not found", rstFile));
               }

               return false;
            }
         }
         finally
         {
            PurifierSettings.RstFileMutex.ReleaseMutex();
         }

      }

      //in the case of null this will default with whatever was parsed in before...only if that is null too will
      //it save to the hard coded default
      public bool SaveRSTFile(string rstFile = null)
      {
         // Path precedence is the argument, then RSTFilePath, then the RstFileLocation setting,
         // and the chosen path becomes RSTFilePath. Only preferences are written, and
         // GenerateRSTXML stamps DistillerVersion with the API version. Failures go only to
         // errorHandler_, even when a ProjectManager exists.
         try
         {
            PurifierSettings.RstFileMutex.WaitOne();

            if (string.IsNullOrWhiteSpace(rstFile))
            {
               rstFile = string.IsNullOrWhiteSpace(RSTFilePath) ? PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.RstFileLocation) : RSTFilePath;
            }
            RSTFilePath = rstFile;

            //log exporting FILE
            ErrorCodes_e.LOG_EXPORTING_FILE.LogMessage(ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, "preferences", rstFile);

            GenerateRSTXML().SaveXmlFile(rstFile);
            return true;
         }
         catch (Exception ex)
         {
            PurifierApiInternalException pEx = new PurifierApiInternalException(ex);
            errorHandler_.addError(pEx.ErrorCode, pEx.Message);
            return false;
         }
         finally
         {
            PurifierSettings.RstFileMutex.ReleaseMutex();
         }
      }

      internal void SetProcessedScanRange(PeakLists peaklists)
      {
         // Goes through the ProcessedScanRange property, so the range is dropped when there is no
         // dataset.
         ProcessedScanRange = new ProcessedScanRange(peaklists.GetProcessedStartScan(), peaklists.GetProcessedEndScan());
      }

      public void SetQuantMethod(ms_quant_method qm)
      {
         quantMethod_ = qm;
      }

      /// <summary>
      /// Search indices run from 1 to getSearchCount inclusive, and the first task id match wins.
      /// With no match, an empty ms_distiller_data_search is returned instead of null, so a caller
      /// cannot test for null to detect a miss.
      /// </summary>
      public ms_distiller_data_search GetSearch(string taskId)
      {
         for (int i = 1; i <= getSearchCount(); i++)
         {
            ms_distiller_data_search search = getSearch(i);
            if (taskId.Equals(search.getTaskId()))
            {
               return search;
            }
         }

         return new ms_distiller_data_search();
      }


      /// <summary>
      /// Needs a ProjectManager for the temporary name, the schema path and error reporting. The
      /// XML is written to a temporary file, and the existing rover stream 0 is deleted unless
      /// saveAs is set. The file is then copied into the stream, and success means the stream
      /// exists afterwards. The temporary file is deleted in finally on every path.
      /// </summary>
      internal bool SaveToProjectFile(mdroapi.MDROProject project, bool saveAs = false, long progressId = -1)
      {
         var tempFileName = ProjectManager.GetTempFileName();
         try
         {
            using (var mdroStreamHelper = new MDROProjectStreamHelper(project))
            {

               if (!saveXmlFile(ProjectManager.XmlSchemaPath, tempFileName))
               {
                  return false;
               }

               if (saveAs == false && mdroStreamHelper.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0))
               {
                  mdroStreamHelper.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0);
               }

               mdroStreamHelper.SaveFileToStream(tempFileName, mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0, true);
               return mdroStreamHelper.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, 0);
            }
         }
         catch (Exception e)
         {
            PurifierApiInternalException ex = new PurifierApiInternalException(e);
            ProjectManager.addError(ex.ErrorCode, ex.InnerException.Message + "\n" + ex.InnerException.StackTrace, ex.InnerException.GetType().Name, ex.InnerException.HResult);
            return false;
         }
         finally
         {
            if (Alphaleonis.Win32.Filesystem.File.Exists(tempFileName))
            {
               Alphaleonis.Win32.Filesystem.File.Delete(tempFileName);
            }
         }
      }

      /// <summary>
      /// Read by parseQuantitationXml and the unimod parsing, so it must be set before a Get*File
      /// call triggers the lazy config parse.
      /// </summary>
      public void SetXmlSchemaDirectory(string directory)
      {
         xmlSchemaDirectory_ = directory;
      }


      /// <summary>
      /// Config files from MascotConfigFile
      /// </summary>
      private ms_enzymefile enzymeFile_;

      /// <summary>
      /// These config fields are filled by parseMascotConfig and its helpers and read by the Get*
      /// methods. datFile_ and fragRules_ are filled only from server-loaded files, and
      /// quantMethod_ only through SetQuantMethod.
      /// </summary>
      private ms_umod_configfile unimodFile_;

      private ms_masses masses_;

      private ms_modfile modFile_;

      private ms_taxonomyfile taxonomy_;

      private ms_quant_configfile quantConfigFile_;

      private ms_crosslinking_configfile xlFile_;

      private ms_umod_configfile unimodXLFile_;

      private ms_datfile datFile_;

      private ms_fragrulesfile fragRules_;

      private ms_quant_method quantMethod_;

      /// <summary>
      /// False at start and whenever ConfigFileXml is set. It takes parseMascotConfig's result, so
      /// after a failed parse each later getter call tries again. When no config XML is stored,
      /// each retry also makes another server login.
      /// </summary>
      private bool bParsedConfigFiles_;


      /// <summary>
      /// Each getter parses all config files together on first use and then returns its one field.
      /// That field may be null if its file was absent or failed to parse. The other getters below
      /// follow the same pattern.
      /// </summary>
      public ms_enzymefile GetEnzymeFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return enzymeFile_;
      }
      public ms_umod_configfile GetUnimodConfigFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return unimodFile_;
      }
      public ms_taxonomyfile GetTaxonomyFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return taxonomy_;
      }
      public ms_quant_configfile GetQuantConfigFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return quantConfigFile_;
      }
      public ms_umod_configfile GetCrossLinkingUnimodFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return unimodXLFile_;
      }
      public ms_crosslinking_configfile GetCrossLinkingConfigFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return xlFile_;
      }
      public ms_masses GetMasses()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }
         return masses_;
      }

      /// <summary>
      /// After parsing, a missing mod file is replaced by one built from the unimod config. That
      /// fallback is kept in modFile_ for later calls.
      /// </summary>
      public ms_modfile GetModFile()
      {
         if (!bParsedConfigFiles_)
         {
            bParsedConfigFiles_ = parseMascotConfig(ConfigFileXml);
         }

         if (modFile_ == null)
         {
            //create a minimal modFile to avoid crashes from calls to GetModFile within shared msparser/denovo code
            modFile_ = new ms_modfile(this.GetUnimodConfigFile());
         }

         return modFile_;
      }


      /// <summary>
      /// A null list is first replaced with an empty one. With defaultServer set, the server is
      /// passed to SetDefaultServer instead of Add.
      /// </summary>
      public void AddMascotServer(MascotServer server, bool defaultServer = false)
      {
         if (MascotServers == null)
         {
            MascotServers = new MascotServers();
         }

         if (defaultServer)
         {
            MascotServers.SetDefaultServer(server);
         }
         else
         {
            MascotServers.Add(server);
         }
      }

      /// <summary>
      /// Walks every node of the document once, in reading order. Elements read with ReadOuterXml
      /// are consumed whole, so this loop never sees their children. DenovoResult and
      /// ProcessedScanRange only read attributes, so the loop carries on into their content. Names
      /// are matched against the reader's qualified Name, so a prefixed element such as p:document
      /// would not match.
      /// </summary>
      private bool parseXml(XmlReader xmlReader)
      {
         bool bRet = true;
         try
         {
            // ReadOuterXml leaves the reader on the node after the element, which may be the next
            // element, so no further Read is made before that node is looked at.
            bool onNext = false;
            while (onNext || xmlReader.Read())
            {
               onNext = false;
               if (xmlReader.Name.Equals("SummedScans"))
               {
                  string summedScansXml = xmlReader.ReadOuterXml();
                  onNext = true;
                  // The summed scans and calculator sections parse into the dataset created by the
                  // constructor.
                  internalDataset_.SummedScans.ParseXML(summedScansXml);
               }
               else if (xmlReader.Name.Equals("Calculator"))
               {
                  string calculatorXml = xmlReader.ReadOuterXml();
                  onNext = true;
                  internalDataset_.Calculator.ParseXML(calculatorXml);
               }
               else if (xmlReader.Name.Equals("SequenceTags"))
               {
                  // Nothing is taken from SequenceTags; the next Read moves into its content.
                  continue;
               }
               else if (xmlReader.Name.Equals("DenovoResult"))
               {
                  int id;
                  // For example, Segment="2" sets the stream id to 2, while a missing or
                  // non-numeric Segment resets it to 1.
                  if (int.TryParse(xmlReader.GetAttribute("Segment"), out id)) {
                     denovoStreamId_ = id;
                  } else {
                     denovoStreamId_ = 1;
                  }
               }
               else if (xmlReader.Name == "ProcessedScanRange")
               {
                  // A missing or unreadable attribute is given -1 through ToInt's default
                  // argument.
                  var minScanNumber = (xmlReader.GetAttribute("minScanNumber")).ToInt(-1);
                  var maxScanNumber = (xmlReader.GetAttribute("maxScanNumber")).ToInt(-1);

                  ProcessedScanRange = new ProcessedScanRange(minScanNumber, maxScanNumber);
               }
               //main settings file namespace
               else if (xmlReader.Name.Equals("distillerPreferences"))
               {
                  // The whole preference section is stored for GetPreferencesXml and for the full
                  // parse after the loop. Only the server tab is parsed straight away.
                  PreferencesXml = xmlReader.ReadOuterXml();
                  onNext = true;

                  using (XmlReader innerReader = XmlReader.Create(new StringReader(PreferencesXml)))
                  {
                     //right now all we want is the mascot server, because this causes the webrequest object to update
                     //the authentication cache (PasswordManager) and this is needed before constructing the connection string
                     //which follows after this call to parseRSTFile
                     if (innerReader.ReadToFollowing("mascotserverTab"))
                     {
                        string tab = innerReader.ReadOuterXml();
                        MascotServers = MascotServers.ParseXml(tab, this);
                     }
                  }
               }
               else if (xmlReader.Name.Equals("mascotserverTab"))
               {
                  // A mascotserverTab outside distillerPreferences is parsed the same way. One
                  // inside that element never reaches this branch, because the ReadOuterXml above
                  // already consumed it.
                  var server = xmlReader.ReadOuterXml();
                  onNext = true;
                  MascotServers = MascotServers.ParseXml(server, this);
               }
               else if (xmlReader.Name.Equals("mascotConfig"))
               {
                  // Setting ConfigFileXml clears bParsedConfigFiles_, so the config files are
                  // parsed lazily from this text on the next getter call.
                  ConfigFileXml = xmlReader.ReadOuterXml();
                  onNext = true;
               }
               else if (xmlReader.Name.Equals("document"))
               {
                  internalDocument_.ParseXML(xmlReader.ReadOuterXml());
                  onNext = true;
               }
            }
            // Runs after the loop and parses the complete stored preference text. A document
            // without a distillerPreferences element leaves PreferencesXml as it was, so text kept
            // from an earlier load is parsed again.
            internalPreferences_.ParseXML(GetPreferencesXml(DistillerPreferencesSection_e.ALL));
            return bRet;
         }
         catch (Exception ex)
         {
            // Exceptions during the walk are recorded as ERR_FATAL and logged with the stack trace
            // as the message. postParsingActions still runs from finally, so the PeakListPrefs
            // handler is attached on failure too.
            PurifierErrorHandler.addError(ErrorCodes_e.ERR_FATAL, ex.Message, ex.GetType().Name, ex.HResult);

            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, PurifierErrorHandler.getLastError(), ex.StackTrace, 0);

            bRet = false;
            return bRet;
         }
         finally
         {
            //perform some post parsing actions
            postParsingActions();
         }

      }

      /// <summary>
      /// Config files come from one of two sources. With stored config XML, the element parsers run
      /// in the fixed order of searchNodes, and the first failure stops the rest. masses must run
      /// before mod_file, since parseModFile passes masses_ to ms_modfile. Without stored XML, the
      /// files come from the ProjectManager. Exceptions are recorded as ERR_FATAL and return false.
      /// </summary>
      private bool parseMascotConfig(string xml)
      {
         bool bRet = true;

         // try/catch block required as part of the changes for CR=16411 in purifier_api_change_log.txt
         try
         {
            if (!string.IsNullOrWhiteSpace(xml))
            {
               //go node by node to be more efficient.  The ordering is irrelvant here though as the reading normally stops at the configfile name which is not ordered itself.  The enzyme file is the most imporant and should be first in the list anyway

               var searchNodes = new[] { "enzymes", "masses", "mod_file", "taxonomy", "file" };
               // Missing elements are treated differently. A missing enzymes, masses or mod_file
               // element counts as success. A missing or empty taxonomy element returns false,
               // which also stops the file elements from being read.
               foreach (var searchType in searchNodes)
               {
                  if (searchType.Equals("enzymes"))
                  {
                     if (!parseEnzymesFile(xml))
                     {
                        bRet = false;
                        break;
                     }
                  }
                  else if (searchType.Equals("masses"))
                  {
                     if (!parseMasses(xml))
                     {
                        bRet = false;
                        break;

                     }
                  }
                  else if (searchType.Equals("mod_file"))
                  {
                     if (!parseModFile(xml))
                     {
                        bRet = false;
                        break;
                     }
                  }
                  else if (searchType.Equals("taxonomy"))
                  {
                     if (!parseTaxonomy(xml))
                     {
                        bRet = false;
                        break;
                     }
                  }
                  else if (searchType.Equals("file"))
                  {
                     using (var innerReader = XmlReader.Create(new StringReader(xml)))
                     {
                        // Visits each file element in turn. Those whose configfile name is not
                        // listed here are skipped, and a failed parse stops reading further file
                        // elements. The names matched are the ones GenerateXML writes into the
                        // configfile attribute.
                        while (innerReader.ReadToFollowing(searchType) || innerReader.ReadToNextSibling(searchType))
                        {
                           if (innerReader.HasAttributes && innerReader.GetAttribute("configfile") != null)
                           {
                              //unimod file content
                              if (innerReader.GetAttribute("configfile").Equals(MascotConfigFiles.unimodFileName))
                              {
                                 // The cross-linking unimod file below goes through the same
                                 // parser, with the flag choosing which field is filled.
                                 if (!parseUnimodXml(innerReader.GetAttribute("content")))
                                 {
                                    //problem parsing.
                                    bRet = false;
                                    break;
                                 }
                              }
                              else if (innerReader.GetAttribute("configfile").Equals(MascotConfigFiles.quantitationFileName))
                              {
                                 if (!parseQuantitationXml(innerReader.GetAttribute("content")))
                                 {
                                    //problem parsing.
                                    bRet = false;
                                    break;
                                 }
                              }
                              else if (innerReader.GetAttribute("configfile").Equals(MascotConfigFiles.unimodXLFileName))
                              {
                                 if (!parseUnimodXml(innerReader.GetAttribute("content"), true))
                                 {
                                    //problem parsing.
                                    bRet = false;
                                    break;
                                 }
                              }
                              else if (innerReader.GetAttribute("configfile").Equals(MascotConfigFiles.xlFileName))
                              {
                                 if (!parseCrosslinkingXML(innerReader.GetAttribute("content")))
                                 {
                                    //problem parsing.
                                    bRet = false;
                                    break;
                                 }
                              }
                              else
                              {
                                 continue;
                              }

                           }
                        }
                     }
                  }
               }
            }
            else
            {
               // Without stored XML, the files can only come from a server. A missing default
               // server or a missing ProjectManager returns false.
               if (DefaultMascotServer != null && ProjectManager != null)
               {
                  MascotConfigFiles configFiles = null;

                  // Files already set on the ProjectManager are reused without a login. A
                  // successful fetch is stored there, so later calls and other instances sharing
                  // that manager can reuse it.
                  if (ProjectManager.IsMascotConfigFilesSet)
                  {
                     configFiles = ProjectManager.MascotConfigFiles;
                  }
                  else
                  {
                     ProjectManager.LoginToMascotServer();
                     configFiles = new MascotConfigFiles(ProjectManager);
                     var loadedFrom = configFiles.GetParams(3, false, true, null);

                     // When GetParams reports Unavailable, nothing is copied and the existing
                     // fields stay as they were.
                     if (loadedFrom == MascotConfigFiles.ConfigFileSources_e.Unavailable)
                     {
                        bRet = false;
                     }
                     else
                     {
                        ProjectManager.MascotConfigFiles = configFiles;
                     }

                  }

                  if (bRet)
                  {

                     datFile_ = configFiles.DatFile;
                     fragRules_ = configFiles.FragRulesFile;
                     enzymeFile_ = configFiles.EnzymeFile;
                     unimodFile_ = configFiles.UmodFile;
                     taxonomy_ = configFiles.TaxonomyFile;
                     quantConfigFile_ = configFiles.QuantConfigFile;
                     masses_ = configFiles.Masses;
                     // The mod file, cross-linking file and cross-linking unimod file are optional
                     // on the source. A null value there keeps whatever the field already held.
                     if (configFiles.ModFile != null) modFile_ = configFiles.ModFile;
                     if (configFiles.CrosslinkingFile != null) xlFile_ = configFiles.CrosslinkingFile;
                     if (configFiles.UmodFileCrossLinkers != null) unimodXLFile_ = configFiles.UmodFileCrossLinkers;
                  }
               }
               else
               {
                  bRet = false;
               }
            }
         }
         catch (Exception ex)
         {
            PurifierErrorHandler.addError(ErrorCodes_e.ERR_FATAL, ex.Message, ex.GetType().Name, ex.HResult);
            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PARSER_SRC_MODIFICATIONINTERPRETATION, PurifierApiEnvironment.IsLogExceptionStackTrace);
            bRet = false;
         }



         return bRet;
      }

      /// <summary>
      /// Decodes with Uri.UnescapeDataString first. If that result fails validation against
      /// xmlSchemaDirectory_, it retries on a fresh object from the undecoded original with
      /// RoverURLUnescape. Blank content returns false without recording an error, while a second
      /// validation failure records ERR_FAILED_TO_LOAD_CONFIG_FILE.
      /// </summary>
      private bool parseQuantitationXml(string xml)
      {
         //parse for ms_quant_configfile
         //exceptions thrown back may not be caught, this is up to the caller to handle
         string original = xml;

         if (!string.IsNullOrWhiteSpace(xml))
         {
            // 4.0.23+ uses UnescapeDataString to read rov files because it handles odd characters and allows
            // XML schema validation, and 4.0.22 and lower use RoverURLUnescape. No need to decode odd 
            // characters of 4.0.22 and below since no validation is performed.
            xml = Uri.UnescapeDataString(xml);

            quantConfigFile_ = new ms_quant_configfile();
            quantConfigFile_.setSchemaDirectory(xmlSchemaDirectory_);
            quantConfigFile_.read_buffer(xml);

            if (!quantConfigFile_.isValid())
            {
               // 4.0.22 and below rov file
               quantConfigFile_ = new ms_quant_configfile();
               quantConfigFile_.setSchemaDirectory(xmlSchemaDirectory_);

               xml = original.RoverURLUnescape();
               quantConfigFile_.read_buffer(xml);
            }

            if (!quantConfigFile_.isValid())
            {
               PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "quantitation.xml", quantConfigFile_.getLastErrorString(), quantConfigFile_.getLastError());
               return false;
            }

            return true;

         }
         return false;
      }

      /// <summary>
      /// Reads the Val attribute of the first taxonomy element and decodes it with
      /// Uri.UnescapeDataString only, with no fallback decoder. A missing element or blank value
      /// returns false with no error recorded; an invalid file records one.
      /// </summary>
      private bool parseTaxonomy(string xml)
      {
         bool bRet = true;

         using (var innerReader = XmlReader.Create(new StringReader(xml)))
         {
            if (innerReader.ReadToFollowing("taxonomy"))
            {
               string value = innerReader.GetAttribute("Val");
               if (!string.IsNullOrWhiteSpace(value))
               {
                  value = Uri.UnescapeDataString(value);

                  taxonomy_ = new ms_taxonomyfile();
                  taxonomy_.read_buffer(value);

                  if (!taxonomy_.isValid())
                  {
                     bRet = false;
                     PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "taxonomy", taxonomy_.getLastErrorString(), taxonomy_.getLastError());
                  }
               }
               else
               {
                  bRet = false;
               }
            }
            else
            {
               bRet = false;
            }
         }

         return bRet;
      }

      //MascotConfigFiles handles this typw directly with a call to ms_modfile::ms_file()
      //keep the descendant as it preserves backwards compatability
      private bool parseModFile(string xml)
      {
         // Starts false, and a missing mod_file element turns it true. A blank Val stays false
         // without recording an error. ms_modfile reads from a path, so the decoded text is
         // written to a temporary file, read, and the file deleted before validity is checked.
         bool bRet = false;

         using (var innerReader = XmlReader.Create(new StringReader(xml)))
         {
            if (innerReader.ReadToFollowing("mod_file"))
            {
               string value = innerReader.GetAttribute("Val");
               if (!string.IsNullOrWhiteSpace(value))
               {
                  value = Uri.UnescapeDataString(value);

                  var filename = Path.GetTempFileName();
                  cacheFile(value, filename);

                  modFile_ = new ms_modfile(filename, masses_);
                  modFile_.read_file();

                  File.Delete(filename);

                  if (modFile_.isValid())
                  {
                     bRet = true;
                  }
                  else
                  {
                     PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "mod_file", modFile_.getLastErrorString(), modFile_.getLastError());
                  }
               }

            }
            else
            {
               bRet = true;
            }
         }

         return bRet;


      }

      //MascotConfigFiles handles this typw directly with a call to ms_masses::ms_file()
      //keep the descendant as it preserves backwards compatability
      private bool parseMasses(string xml)
      {
         // Same shape as parseModFile: an absent element succeeds, and a blank Val fails without
         // an error. The decoded text goes through a temporary file because ms_masses is built
         // from a filename.
         bool bRet = false;

         using (var innerReader = XmlReader.Create(new StringReader(xml)))
         {
            if (innerReader.ReadToFollowing("masses"))
            {
               string value = innerReader.GetAttribute("Val");
               if (!string.IsNullOrWhiteSpace(value))
               {
                  value = Uri.UnescapeDataString(value);

                  var filename = Path.GetTempFileName();
                  cacheFile(value, filename);

                  masses_ = new ms_masses(filename);
                  masses_.read_file();

                  File.Delete(filename);
                  if (masses_.isValid())
                  {
                     bRet = true;
                  }
                  else
                  {
                     PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "masses", masses_.getLastErrorString(), masses_.getLastError());
                  }
               }

            }
            else
            {
               bRet = true;
            }
         }

         return bRet;
      }

      /// <summary>
      /// Blank content returns false with no error recorded. The schema comes from the
      /// ProjectManager when there is one, otherwise from crosslinking_1.xsd in the environment
      /// schema folder converted by ToXercesSafePath. Only Uri.UnescapeDataString is applied.
      /// </summary>
      private bool parseCrosslinkingXML(string xml)
      {
         //parse ms_crosslinking_configfile, exceptions are left to the caller
         if (!string.IsNullOrWhiteSpace(xml))
         {
            xml = Uri.UnescapeDataString(xml);

            xlFile_ = new ms_crosslinking_configfile();
            xlFile_.setSchemaFileName(ProjectManager != null ? ProjectManager.CrosslinkingSchemaFile : Path.Combine(FileUtils.ToXercesSafePath(PurifierApiEnvironment.XmlSchemaDirectory), "crosslinking_1.xsd"));
            xlFile_.read_buffer(xml);

            if (!xlFile_.isValid())
            {
               PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, MascotConfigFiles.xlFileName, xlFile_.getLastErrorString(), xlFile_.getLastError());
               return false;
            }
            return true;
         }
         return false;
      }

      /// <summary>
      /// The doParseUnimodXml result is disposed at the end of the using block, after the stored
      /// unimod object has been built from it. Validity and error text are read from that parsed
      /// object.
      /// </summary>
      private bool parseUnimodXml(string xml, bool unimodXL = false)
      {
         using (var parser = doParseUnimodXml(xml))
         {
            //parse ms_umod_configfile, exceptions are left to the caller
            if (unimodXL)
            {
               unimodXLFile_ = new ms_umod_configfile(parser);
            }
            else
            {
               unimodFile_ = new ms_umod_configfile(parser);
            }

            if (!parser.isValid())
            {
               PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, unimodXL ? MascotConfigFiles.unimodXLFileName : MascotConfigFiles.unimodFileName, parser.getLastErrorString(), parser.getLastError());
            }

            return parser.isValid();
         }
      }

      /// <summary>
      /// Tries up to three decodings: RoverURLUnescape first, then Uri.UnescapeDataString, then the
      /// raw text. Each is written to its own temporary file and read against the unimod schema.
      /// Each failed object is disposed before the next attempt. The last object is returned
      /// whether valid or not, so the caller decides. Blank content returns null.
      /// </summary>
      private ms_umod_configfile doParseUnimodXml(string xml)
      {
         // The schema folder is filled from the environment when unset and stays set for later
         // parses.
         if (string.IsNullOrWhiteSpace(xmlSchemaDirectory_))
         {
            SetXmlSchemaDirectory(PurifierApiEnvironment.XmlSchemaDirectory);
         }

         if (!string.IsNullOrWhiteSpace(xml))
         {
            // 4.0.23+ uses UnescapeDataString to read eos_001.dat files because it handles odd characters and allows
            // XML schema validation, and 4.0.22 and lower use RoverURLUnescape. There seems to be a bug in
            // RoverURLUnescape caused by its manual replacement of '+' characters.

            var schemaFile = ProjectManager != null ? ProjectManager.UnimodSchemaFile : Path.Combine(xmlSchemaDirectory_, "unimod_2.xsd");
            var original = xml;
            xml = original.RoverURLUnescape();

            var umod = new ms_umod_configfile();
            if (ProjectManager != null)
            {
               umod.setSchemaFileName(ProjectManager.UnimodSchemaFile);
            }
            else
            {
               umod.setSchemaFileName(Path.Combine(xmlSchemaDirectory_, "unimod_2.xsd"));
            }

            using (var xmlTempFile = new TemporaryFile(".tmp"))
            {
               Alphaleonis.Win32.Filesystem.File.WriteAllText(xmlTempFile.FilePath, xml);

               umod = new ms_umod_configfile();
               umod.ReadFile(xmlTempFile.FilePath, schemaFile);
            }

            // For example, a value that fails after RoverURLUnescape is decoded again from the
            // saved original with UnescapeDataString. Only if that also fails is the undecoded
            // text tried.
            if (!umod.isValid())
            {
               xml = Uri.UnescapeDataString(original);
               umod.Dispose();

               using (var xmlTempFile = new TemporaryFile(".tmp"))
               {
                  Alphaleonis.Win32.Filesystem.File.WriteAllText(xmlTempFile.FilePath, xml);

                  umod = new ms_umod_configfile();
                  umod.ReadFile(xmlTempFile.FilePath, schemaFile);
               }

               if (!umod.isValid())
               {
                  xml = original;
                  umod.Dispose();

                  using (var xmlTempFile = new TemporaryFile(".tmp"))
                  {
                     Alphaleonis.Win32.Filesystem.File.WriteAllText(xmlTempFile.FilePath, xml);

                     umod = new ms_umod_configfile();
                     umod.ReadFile(xmlTempFile.FilePath, schemaFile);
                  }
               }
            }

            return umod;
         }

         return null;
      }

      private bool parseEnzymesFile(string xml)
      {
         //parse ms_enzymefile, exceptions are left to the caller
         bool bRet = true;

         // A missing enzymes element or blank Val returns true and leaves enzymeFile_ as it was.
         // Otherwise Uri.UnescapeDataString is tried first, and RoverURLUnescape on the original
         // only if that result is invalid. An error is recorded only when both attempts fail.
         using (var innerReader = XmlReader.Create(new StringReader(xml)))
         {
            if (innerReader.ReadToFollowing("enzymes"))
            {
               string value = innerReader.GetAttribute("Val");

               var original = value;

               //missing RST config file falls back to using mascot default
               if (!string.IsNullOrWhiteSpace(value))
               {
                  // 4.0.23+ uses UnescapeDataString to read .mscf files because it handles odd characters and allows
                  // XML schema validation, and 4.0.22 and lower use RoverURLUnescape.  There seems to be a bug in 
                  // RoverURLUnescape caused be its manual replacement of '+' characters.

                  // If a validation issue is found with Unicode, fallback to Rover unescaping to open 4.0.22 and below.
                  value = Uri.UnescapeDataString(value);
                  enzymeFile_ = new ms_enzymefile();
                  enzymeFile_.read_buffer(value);

                  if (!enzymeFile_.isValid())
                  {
                     value = original.RoverURLUnescape();
                     enzymeFile_ = new ms_enzymefile();
                     enzymeFile_.read_buffer(value);
                     if (!enzymeFile_.isValid())
                     {
                        PurifierErrorHandler.addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "enzymes", enzymeFile_.getLastErrorString(), enzymeFile_.getLastError());

                        return false;
                     }
                  }
               }
            }
         }

         return bRet;
      }

      //unfortunately we have to write a file before we can parse it with msparser, this function is a convenience function for that
      private void cacheFile(string contents, string filename)
      {
         // Any existing file at the path is removed first, then the contents are written as text.
         // Callers pass a path from Path.GetTempFileName and delete it after reading.
         Alphaleonis.Win32.Filesystem.File.Delete(filename);
         using (var fileWriter = Alphaleonis.Win32.Filesystem.File.CreateText(filename))
         {
            fileWriter.Write(contents);
         }
      }

      /// <summary>
      /// Called after every parseXml and after UpdatePreferencesSection. Removing the handler
      /// before adding it keeps at most one subscription of it on the current PeakListPrefs object,
      /// however often this runs.
      /// </summary>
      private void postParsingActions()
      {
         if (internalPreferences_ != null && internalPreferences_.Preferences.PeakListPrefs != null)
         {
            //hook into the PeakListPrefs PropertyChanged to over-write the peakListOptions_ member
            internalPreferences_.Preferences.PeakListPrefs.PropertyChanged -= PeakListPrefs_PropertyChanged;
            internalPreferences_.Preferences.PeakListPrefs.PropertyChanged += PeakListPrefs_PropertyChanged;
         }

      }


      /// <summary>
      /// Any property change on a PeakListFormatPreferences drops the cached options, so the next
      /// PeakListFormatOptions read rebuilds them from the current preferences.
      /// </summary>
      private void PeakListPrefs_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (sender is PeakListFormatPreferences)
         {
            peakListOptions_ = null;
         }
      }


      private mdroapi.IPeakListFormatOptions peakListOptions_;

      /// <summary>
      /// An engine object is created on first use and set up from this instance.
      /// It is rebuilt after PeakListPrefs changes.
      /// </summary>
      public mdroapi.IPeakListFormatOptions PeakListFormatOptions
      {
         get
         {
            if (peakListOptions_ == null)
            {
               peakListOptions_ = new mdroapi.PeakListFormatOptions();
               peakListOptions_.SetupPeakListFormatOptions(this, true);
            }
            return peakListOptions_;
         }
      }

      private bool disposed_ = false;

      /// <summary>
      /// Returns "" when nothing is stored and the whole text for ALL. Otherwise it returns the
      /// outer XML of the first element with the mapped name anywhere in the document, since
      /// ReadToFollowing searches all following nodes. For example, DIGEST_TAB looks for digestTab,
      /// and a section missing from the text gives "".
      /// </summary>
      public string GetPreferencesXml(DistillerPreferencesSection_e section)
      {
         if (string.IsNullOrWhiteSpace(preferencesXml_))
         {
            return "";
         }

         if (section == DistillerPreferencesSection_e.ALL)
         {
            return PreferencesXml;
         }

         using (XmlReader innerReader = XmlReader.Create(new StringReader(PreferencesXml)))
         {
            string nodeName = "";
            switch (section)
            {
               case DistillerPreferencesSection_e.BLASTSERVER_TAB: nodeName = "blastserverTab"; break;
               case DistillerPreferencesSection_e.DENOVOTAG_TAB: nodeName = "denovotagTab"; break;
               case DistillerPreferencesSection_e.DIGEST_TAB: nodeName = "digestTab"; break;
               case DistillerPreferencesSection_e.FRAGMENT_TAB: nodeName = "fragmentTab"; break;
               case DistillerPreferencesSection_e.GENERAL_TAB: nodeName = "generalTab"; break;
               case DistillerPreferencesSection_e.GLOBALPREFS: nodeName = "globalPrefs"; break;
               case DistillerPreferencesSection_e.LOGGING_TAB: nodeName = "loggingTab"; break;
               case DistillerPreferencesSection_e.MASCOTSEARCH_TAB: nodeName = "mascotSearchTab"; break;
               case DistillerPreferencesSection_e.MASCOTSERVER_TAB: nodeName = "mascotserverTab"; break;
               case DistillerPreferencesSection_e.MASSDELTA_TAB: nodeName = "massDeltaTab"; break;
               case DistillerPreferencesSection_e.MSBLASTSERVER_TAB: nodeName = "msBlastserverTab"; break;
               case DistillerPreferencesSection_e.PEAKLISTFORMAT_TAB: nodeName = "peaklistformatTab"; break;
               case DistillerPreferencesSection_e.PROCESSOPTION_TAB: nodeName = "processingOptionsTab"; break;
               case DistillerPreferencesSection_e.QUANTTABLE_TAB: nodeName = "quantTableTab"; break;
               case DistillerPreferencesSection_e.SCAN_TAB: nodeName = "scanTab"; break;
               case DistillerPreferencesSection_e.TIC_TAB: nodeName = "ticTab"; break;
               default: nodeName = ""; break;
            }

            if (!string.IsNullOrWhiteSpace(nodeName) && innerReader.ReadToFollowing(nodeName))
            {
               return innerReader.ReadOuterXml();
            }
         }

         //return empty string
         return "";

      }


      /// <summary>
      /// Writes GenerateXML's document with each element on its own line, using the platform
      /// newline. There is no indentation because IndentChars is empty.
      /// </summary>
      public string ToXML()
      {
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.Indent = true;
         settings.IndentChars = "";
         settings.NewLineChars = Environment.NewLine;

         var doc = GenerateXML();
         StringWriter sw;
         using (XmlWriter xw = XmlWriter.Create(sw = new StringWriter(), settings))
         {
            doc.WriteTo(xw);
            xw.Flush();
            return sw.GetStringBuilder().ToString();
         }
      }


      /// <summary>
      /// Holds only the XML declaration and the preferences. It is also what GenerateXML returns
      /// when there is no ProjectManager. Building it resets DistillerVersion to the API version.
      /// </summary>
      public XmlDocument GenerateRSTXML()
      {
         XmlDocument doc = new XmlDocument();

         //Create the XML Declaration, and append it to XML document
         XmlNode declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
         doc.AppendChild(declaration);

         internalPreferences_.ToXML(doc);

         //reset the version of distiller_data_gee if it was copied from an action file from an old version of distiller
         //now always being written by this version of distiller
         DistillerVersion = PurifierApiEnvironment.Version;

         return doc;
      }

      public XmlDocument GenerateXML()
      {
         // Without a ProjectManager only the preferences are written, so a save or copy of such an
         // instance carries no dataset, config files or document.
         if (ProjectManager == null)
         {
            return GenerateRSTXML();
         }

         // ExportPasswords is switched off on the shared server collection before the project
         // document is built, and it is not switched back afterwards.
         if (MascotServers != null && MascotServers.ExportPasswords)
         {
            MascotServers.ExportPasswords = false;
         }

         //create the distiller_data_gee xml structure
         var doc = new XmlDocument();

         //Create the XML Declaration, and append it to XML document
         XmlNode declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
         doc.AppendChild(declaration);

         // The root carries the running API version, which also becomes DistillerVersion, so a
         // saved project reports the version that wrote it.
         var root = doc.CreateElement("distillerProject", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
         root.SetAttribute("distillerVersion", PurifierApiEnvironment.Version.ToString());
         DistillerVersion = PurifierApiEnvironment.Version;

         root.SetAttribute("majorVersion", "1");
         root.SetAttribute("minorVersion", "5");
         root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
         root.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.quasanix.com/xmlns/schema/distiller_data_1 http://www.quasanix.com/xmlns/schema/distiller_data_1/distiller_data_1.xsd");
         doc.AppendChild(root);


         // Sections go under the root in this order: dataset, preferences, mascotConfig, then
         // document.
         internalDataset_.ToXML(doc, root);
         internalPreferences_.ToXML(doc, root);

         //config files section - always written to xml even if all non-standard files
         //3 reasons: possible future changes, metadata projects based on this, also this keeps the xml valid without changing
         //the xml schema
         var mascotConfigSection = doc.CreateElement("mascotConfig", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
         root.AppendChild(mascotConfigSection);


         // The ProjectManager's config files are used when valid, otherwise those of the default
         // server. When the chosen set is null or invalid, the mascotConfig element stays empty.
         MascotConfigFiles mcf = ProjectManager != null && ProjectManager.MascotConfigFiles.isValid() ? ProjectManager.MascotConfigFiles : DefaultMascotServer.ConfigFiles;

         if (mcf != null && mcf.isValid())
         {
            //<enzymes dtd_version="1" noncleavage_override="X" Val=".."/>
            var enzymeFileNode = doc.CreateElement("enzymes", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            // #536: Need encoding escape list, as some proteomes could contain some of these characters
            enzymeFileNode.SetAttribute("Val", mcf.EnzymeFile.ToString(ProjectManager).RoverURLEscape());
            // Every Val and content attribute is escaped with RoverURLEscape. On reload, the parse
            // helpers try RoverURLUnescape and Uri.UnescapeDataString to read them back.
            mascotConfigSection.AppendChild(enzymeFileNode);

            //can be null when loading from distiller_project_gee.xsd to load old mods
            if (ProjectManager.MascotConfigFiles.UmodFile == null && mcf.Masses != null)
            {
               //<masses dtd_version="1" Val=".."/>
               var massesFileNode = doc.CreateElement("masses", "http://www.quasanix.com/xmlns/schema/distiller_data_1");

               //<mod_file  dtd_version="1" Val=".."/>
               var modFileNode = doc.CreateElement("mod_file", "http://www.quasanix.com/xmlns/schema/distiller_data_1");

               // masses and mod_file are written only when the ProjectManager's config set has no
               // unimod file and mcf has masses. On reload, parseMasses and parseModFile treat
               // their absence as success.
               massesFileNode.SetAttribute("Val", mcf.Masses.SaveBuffer(ProjectManager).RoverURLEscape());
               modFileNode.SetAttribute("Val", mcf.ModFile.SaveBuffer(ProjectManager).RoverURLEscape());
               mascotConfigSection.AppendChild(massesFileNode);
               mascotConfigSection.AppendChild(modFileNode);
            }

            //<taxonomy dtd_version="1" Val=".."/>
            var taxFileNode = doc.CreateElement("taxonomy", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            taxFileNode.SetAttribute("Val", mcf.TaxonomyFile.SaveBuffer(ProjectManager).RoverURLEscape());
            mascotConfigSection.AppendChild(taxFileNode);

            //<fragmentation_rules dtd_version="1" Val=".."/>
            var fragRulesFileNode = doc.CreateElement("fragmentation_rules", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            fragRulesFileNode.SetAttribute("Val", mcf.FragRulesFile.SaveBuffer(ProjectManager).RoverURLEscape());
            mascotConfigSection.AppendChild(fragRulesFileNode);

            //<mascotdat dtd_version="1" Val=".."/>
            var mascotDatFileNode = doc.CreateElement("mascotdat", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            mascotDatFileNode.SetAttribute("Val", mcf.DatFile.SaveBuffer(ProjectManager).RoverURLEscape());
            mascotConfigSection.AppendChild(mascotDatFileNode);


            // Each optional config file becomes a file element whose configfile attribute holds
            // the name parseMascotConfig matches on reload. A null file writes no element.
            if (mcf.UmodFile != null)
            {
               var unimodNode = doc.CreateElement("file", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
               mascotConfigSection.AppendChild(unimodNode);
               unimodNode.SetAttribute("configfile", MascotConfigFiles.unimodFileName);
               unimodNode.SetAttribute("content", mcf.UmodFile.save_buffer().RoverURLEscape());
            }
            if (mcf.QuantConfigFile != null)
            {
               var quantNode = doc.CreateElement("file", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
               mascotConfigSection.AppendChild(quantNode);
               quantNode.SetAttribute("configfile", MascotConfigFiles.quantitationFileName);
               quantNode.SetAttribute("content", mcf.QuantConfigFile.save_buffer().RoverURLEscape());
            }
            if (mcf.CrosslinkingFile != null)
            {
               var crosslinkingNode = doc.CreateElement("file", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
               mascotConfigSection.AppendChild(crosslinkingNode);
               crosslinkingNode.SetAttribute("configfile", MascotConfigFiles.xlFileName);
               crosslinkingNode.SetAttribute("content", mcf.CrosslinkingFile.save_buffer().RoverURLEscape());
            }
            if (mcf.UmodFileCrossLinkers != null)
            {
               var unimodXLNode = doc.CreateElement("file", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
               mascotConfigSection.AppendChild(unimodXLNode);
               unimodXLNode.SetAttribute("configfile", MascotConfigFiles.unimodXLFileName);
               unimodXLNode.SetAttribute("content", mcf.UmodFileCrossLinkers.save_buffer().RoverURLEscape());
            }




         }

         //document section
         if (internalDocument_ != null)
         {
            internalDocument_.ToXML(doc, root);
         }

         return doc;
      }

      /// <summary>
      /// Only acts on sub-project instances. With bNew, the preferences object, and with it the
      /// server list, becomes the main DistillerData's own object, so later changes on either side
      /// are seen by both.
      /// </summary>
      internal void UpdateSubProject(bool bNew = true)
      {

         if (this.IsFromSubProject)
         {
            if (bNew == true)
            {

               //overwrite, Mascot Servers must all onto this object from the rst file for password cache purposes
               this.internalPreferences_ = this.ProjectManager.DistillerData.internalPreferences_;
               this.MascotServers = this.ProjectManager.DistillerData.MascotServers;
            }
            else
            {
               // Otherwise the main project's default server is looked up here by Host and URL. If
               // it is absent, it is added. In both cases, the main project's server object
               // becomes the default, not the matching local entry.
               MascotServer mascotServer = this.ProjectManager.DistillerData.MascotServers.GetDefaultServer();
               bool found = false;

               foreach (MascotServer server in this.MascotServers)
               {
                  if (server.Host.Equals(mascotServer.Host) && server.URL.Equals(mascotServer.URL))
                  {
                     found = true;
                     break;
                  }
               }

               //new
               if (!found)
               {
                  this.MascotServers.Add(mascotServer);
                  this.MascotServers.SetDefaultServer(mascotServer);
               }

                  //change settings, not the ones from this file
                  else
               {
                  this.MascotServers.SetDefaultServer(mascotServer);
               }
            }
         }
      }


      #region IDisposable Members

      /// <summary>
      /// The base is disposed first, then this class's references are released.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();
         dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// disposed_ makes a second call do nothing. The PeakListPrefs handler is removed while
      /// internalPreferences_ still exists, because the PeakListPrefs property reads through it.
      /// </summary>
      private void dispose(bool disposing)
      {
         // If you need thread safety, use a lock around these  
         // operations, as well as in your methods that use the resource. 
         if (!disposed_)
         {
            // If disposing equals true, dispose all managed  
            // and unmanaged resources. 
            if (disposing)
            {
               if (ProjectManager != null) ProjectManager = null;
               if (SubProject != null) SubProject = null;
               DistillerVersion = null;

               errorHandler_ = null;
               sConfigFileXml_ = null;
               preferencesXml_ = null;
               peakListOptions_ = null;
               if (internalPreferences_ != null && PeakListPrefs != null)
               {
                  PeakListPrefs.PropertyChanged -= PeakListPrefs_PropertyChanged;
               }

               internalPreferences_ = null;
               internalDocument_ = null;

               disposed_ = true;
            }
         }
      }

      #endregion
   }
}

/*
 * Loads the Mascot configuration files (enzymes, fragmentation rules, mascot.dat, taxonomy,
 * quantitation, unimod, cross-linking, and masses/mod_file as a fallback) from one of three
 * sources and serves them through lazy properties. GetParams serialises loading under a lock and
 * hands off to getParams2, which tries the Mascot server, then the per-host cache directory, then
 * the project file, limited by a bit mask. Each attempt runs doGetParams over a fixed file list
 * and stops at the first failure. A complete server load is written back to the cache by
 * SaveCache. Errors go onto a delegated error stack, and while that stack is not empty, loading
 * and cache saving refuse to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Text;
using System.Threading.Tasks;

using quasanix.msparser;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.web;
using quasanix.purifier_api.tasks;
using PurifierApiExtensionMethods;
using mdroapi;

namespace quasanix.purifier_api.config {

  // class MascotConfigFiles
  // manages all the configuration files used by Mascot
  // including: enzymes, fragmentation rules, masses, modifications, quantitation, taxonomy, unimod files
  // the files can be loaded from a connected Mascot server, a cached copy or from a project archive
  // save the cached copy for warm start
  public class MascotConfigFiles : ErrorHandler, IDisposable, IConfigFilesSource {

    /// <summary>
    /// Flag values for the sources. GetParams takes an int mask built from them, and the code tests
    /// each bit with &amp;. The aliases share the four underlying values, so FROM_FILE and RovFile
    /// compare equal. A mask of 7 sets all three bits; a mask of 3 tries the server and then the
    /// cache, without the project file.
    /// </summary>
    public enum ConfigFileSources_e {
      Unavailable = 0,
      MascotServer = 1,
      CacheDirectory = 2,
      RovFile = 4,
      // No files were loaded: the server is not used for them.
      NONE = Unavailable,
      ServerNotUsed = Unavailable,
      // The desktop program's names for the same values.
      UNDEF = Unavailable, NOT_AVAILABLE = Unavailable, Failure = Unavailable, None = Unavailable, DEFAULT = Unavailable,
      SERVER = MascotServer, FROM_SERVER = MascotServer,
      CACHED = CacheDirectory, LocalCacheDirectory = CacheDirectory,
      FILE = RovFile, FROM_FILE = RovFile,
      // Every source, tried in the order above (the GetParams default of 7).
      SCAFFOLD = MascotServer | CacheDirectory | RovFile
    };

    /// <summary>
    /// Records the source of the last successful load, or Unavailable after most failed attempts;
    /// the clone constructor copies it.
    /// </summary>
    private ConfigFileSources_e loadedSource_;
    public ConfigFileSources_e ConfigFileSource {
      get { return loadedSource_; }
      private set { loadedSource_ = value; }
    }

    /// <summary>
    /// These names serve twice: as file names inside the cache directory, and as the keys
    /// doGetParams compares against to choose how each file is read.
    /// </summary>
    internal static readonly string enzymesFileName = "enzymes";
    internal static readonly string fragRulesFileName = "fragmentation_rules";
    internal static readonly string mascotDatFileName = "mascot.dat";
    internal static readonly string quantitationFileName = "quantitation.xml";
    internal static readonly string taxonomyFileName = "taxonomy";
    internal static readonly string unimodFileName = "unimod.xml"; //legacy - mascot < 2.2
    internal static readonly string xlFileName = "crosslinking.xml";
    internal static readonly string unimodXLFileName = "unimod_xl.xml";
    /// <summary>
    /// masses and mod_file are not in configFileNames. They are read only as the fallback when
    /// unimod.xml is not loaded, and SaveCache writes them to the cache.
    /// </summary>
    internal static readonly string massesFileName = "masses";
    internal static readonly string modFileName = "mod_file";

    public static readonly string NO_ENZYME = "None";

    /// <summary>
    /// The order of this array is the load order in doGetParams and the divisor for its progress:
    /// with eight names, step 1 reports 12% and step 8 reports 100%. The cache completeness check
    /// in getParams2 walks the same list.
    /// </summary>
    private static readonly string[] configFileNames = new string[]{ enzymesFileName, fragRulesFileName, mascotDatFileName, quantitationFileName, 
        taxonomyFileName, unimodFileName, xlFileName, unimodXLFileName};

    /// <summary>
    /// Serves as DistillerData only while no project manager is set.
    /// </summary>
    private quasanix.purifier_api.distillerdata.DistillerData2 defaultPreferences_;
    private ms_enzymefile enzymeFile_ = null;
    private ms_masses masses_ = null;
    private ms_taxonomyfile taxonomyFile_ = null;
    private ms_modfile modFile_ = null;
    private ms_datfile datFile_ = null;
    private ms_fragrulesfile fragFile_ = null;
    private ms_quant_configfile quantFile_ = null;
    private ms_umod_configfile umodFile_ = null;
    private ms_umod_configfile umodXLFile_ = null;
    private ms_crosslinking_configfile xlFile_ = null;

    /// <summary>
    /// Built on the first access to AllIonsSeries and kept for the lifetime of this object.
    /// </summary>
    private PurifierIonSeriesCollection allIonsSeries_ = null;
    // Lets be explicit
    private object lock_ = new object();

    /// <summary>
    /// Every error method of this class forwards here; isValid on this handler gates getParams2 and
    /// SaveCache.
    /// </summary>
    private ErrorHandler errorHandler_;
    /// <summary>
    /// Explicit schema directory. When it is empty or whitespace, XmlSchemaDirectory falls back to
    /// the environment or to the project manager.
    /// </summary>
    private string xmlSchemaDirectory_;


    /// <summary>
    /// Registers this instance on the default server. MascotServer resolves through DistillerData,
    /// which for this constructor comes only from the manager, so the manager must be set for that
    /// line to reach a server.
    /// </summary>
    public MascotConfigFiles(IProjectManager manager) {
      manager_ = manager;
      errorHandler_ = new ErrorHandlerImpl();
      MascotServer.ConfigFiles = this;
    }

    // sets the default schema directory
    public MascotConfigFiles(DistillerData2 defaultPreferences, String xsdDirectory) {
      // With no manager, DistillerData returns these preferences, so the default server used for
      // registration below is looked up in them.
      defaultPreferences_ = defaultPreferences;
      errorHandler_ = new ErrorHandlerImpl();
      XmlSchemaDirectory = xsdDirectory;
      MascotServer.ConfigFiles = this;
    } // MascotConfigFiles


    // used for cloning. 'source' is typically default
    //copy everything except last error
    public MascotConfigFiles(DistillerData2 preferences, MascotConfigFiles source) {
      defaultPreferences_ = preferences;
      errorHandler_ = new ErrorHandlerImpl();
      ConfigFileSource = source.ConfigFileSource;

      // Reading a source property can make the source run GetParams first if it has not loaded
      // yet. Each non-null file then gets its own wrapper, built with new from the source's
      // object.
      if (source.DatFile != null) datFile_ = new ms_datfile(source.DatFile);
      if (source.EnzymeFile != null) enzymeFile_ = new ms_enzymefile(source.EnzymeFile);
      if (source.FragRulesFile != null) fragFile_ = new ms_fragrulesfile(source.FragRulesFile);
      manager_ = source.ProjectManager;
      if (source.QuantConfigFile != null) quantFile_ = new ms_quant_configfile(source.QuantConfigFile);
      if (source.TaxonomyFile != null) taxonomyFile_ = new ms_taxonomyfile(source.TaxonomyFile);

      if (source.UmodFile != null) umodFile_ = new ms_umod_configfile(source.UmodFile);
      // masses_ and modFile_ are read as fields, not through Masses and ModFile, so the source
      // does not build them from its unimod file just for this copy.
      if (source.masses_ != null) masses_ = new ms_masses(source.masses_);
      if (source.modFile_ != null) modFile_ = new ms_modfile(source.modFile_);
      if (source.UmodFileCrossLinkers != null) umodXLFile_ = new ms_umod_configfile(source.UmodFileCrossLinkers);
      if (source.CrosslinkingFile != null) xlFile_ = new ms_crosslinking_configfile(source.CrosslinkingFile);

      // Registration comes after every copy exists, so the server's ConfigFiles refers to a
      // populated clone.
      MascotServer.ConfigFiles = this;
    } // MascotConfigFiles



    /// <summary>
    /// Drops references so that a later property access finds enzymeFile_ null and calls GetParams
    /// again. It is called after each failed attempt, so a partial load from one source does not
    /// mix with the next. Nothing is disposed here.
    /// </summary>
    private void clear() {
      enzymeFile_ = null;
      masses_ = null;
      taxonomyFile_ = null;
      modFile_ = null;
      datFile_ = null;
      fragFile_ = null;
      quantFile_ = null;
      umodFile_ = null;
    } // clear

    // returns Unavailable (0) when cancelled or on error
    public ConfigFileSources_e GetParams(int sourceFilesFrom = 7, bool silent = false, bool refresh = true, CancellationToken? token = null)
    {
      // The lock serialises loads across threads. Monitor locks are reentrant, and the server-only
      // retry below depends on that when it calls GetParams recursively on the same thread.
      lock (lock_)
      {
        // Without a caller token, the default progress pump's token is used, so cancelling through
        // that pump also stops loading.
        CancellationToken tokenToTheCleaners = token.HasValue ? token.Value : PurifierProgressPump.GetDefaultProgressPump().CancellationToken;
        if (tokenToTheCleaners.IsCancellationRequested)
        {
          ConfigFileSource = ConfigFileSources_e.Unavailable;
          return ConfigFileSource;
        }
        ConfigFileSources_e? retVal = null;
        // Super annoying hack to get around the fact that we cant easily abort a web connection
        if (refresh)
        {
          // Use a thread just in case we actually want to hang here
          Task<ConfigFileSources_e> work = Task.Factory.StartNew(() =>
          {
            try
            {
              return getParams2(tokenToTheCleaners, sourceFilesFrom, silent);
            }
            catch (OperationCanceledException) when (tokenToTheCleaners.IsCancellationRequested)
            {
              // Cancellation through the token is reported as Unavailable without logging; other
              // exceptions are logged first and then give the same result.
              ConfigFileSource = ConfigFileSources_e.Unavailable;
              return ConfigFileSource;
            }
            catch (Exception ex)
            {
              // Just keep going for now
              PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.MASCOT_SERVER, PurifierApiEnvironment.IsLogExceptionStackTrace);
              ConfigFileSource = ConfigFileSources_e.Unavailable;
              return ConfigFileSource;
            }
          }, tokenToTheCleaners);

          // count goes up once for each WaitForCompleted callback made while the environment is
          // shutting down. On the 60th such callback the wait throws ERR_SHUTDOWN, and the
          // exception leaves GetParams and releases the lock. This code does not cancel the
          // background task itself.
          int count = 0;
          work.WaitForCompleted(() =>
          {
            if (PurifierApiEnvironment.IsShuttingDown)
            {
              count++;
            }
            if (count >= 60)
            {
              throw ErrorCodes_e.ERR_SHUTDOWN.GenerateException();
            }
          });
          // Result is read only after the wait has returned.
          retVal = work.Result;
        }
        else
        {
          try
          {
            // Without refresh, the load runs on the calling thread with no shutdown guard.
            retVal = getParams2(tokenToTheCleaners, sourceFilesFrom, silent);
          }
          catch (Exception ex)
          {
            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.MASCOT_SERVER, PurifierApiEnvironment.IsLogExceptionStackTrace);
            ConfigFileSource = ConfigFileSources_e.Unavailable;
            retVal = ConfigFileSource;
          }
        }

        // If nothing loaded, the server was requested and remote download is suppressed, this
        // retries once with the server alone and suppression lifted. Example: mask 7 with
        // suppression on skips the server; if the cache and project file also fail, this calls
        // GetParams with 1 with the flag off, then turns the flag back on. Errors from the first
        // pass are cleared first, because getParams2 returns at once while the stack is not empty.
        if (retVal == ConfigFileSources_e.Unavailable
            && (sourceFilesFrom & (int)ConfigFileSources_e.MascotServer) > 0
            && PurifierApiEnvironment.IsSuppressConfigFileDownload)
        {
          ErrorCodes_e.LOG_ENABLING_REMOTE_DOWNLOAD.LogMessage(ms_loggingmonitor.Source_e.MASCOT_SERVER, MascotServer.URL);
          clearAllErrors();
          PurifierApiEnvironment.IsSuppressConfigFileDownload = false;
          retVal = GetParams((int)ConfigFileSources_e.MascotServer, silent, refresh, token);
          PurifierApiEnvironment.IsSuppressConfigFileDownload = true;
        }
        return retVal.HasValue ? retVal.Value : 0;
      }
    }

    /// <summary>
    /// The default mask here is 7 as well. Server, cache and project file are tried in that order,
    /// and the method returns at the first source that loads fully. Cancellation checks between the
    /// stages return Unavailable. Any exception, including the one thrown for RST projects, is
    /// caught, recorded and turned into Unavailable.
    /// </summary>
    private ConfigFileSources_e getParams2(CancellationToken token, int sourceFilesFrom = (int)ConfigFileSources_e.MascotServer | (int)ConfigFileSources_e.CacheDirectory | (int)ConfigFileSources_e.RovFile, bool silent = false)
    {
      try
      {
        // A leftover error means an earlier problem has not been cleared, and loading refuses to
        // run rather than mix with it.
        if (!isValid())
        {
          ConfigFileSource = ConfigFileSources_e.Unavailable;
          return ConfigFileSources_e.Unavailable;
        }

        // A cancelled login removes only the server bit. Example: mask 1 becomes 0 and returns
        // Unavailable; mask 3 becomes 2 and goes on to the cache.
        if (MascotServer.LoginCancellationToken != null && MascotServer.LoginCancellationToken.IsCancelRequested && ((sourceFilesFrom & (int)ConfigFileSources_e.MascotServer) > 0))
        {
          sourceFilesFrom &= ~(int)ConfigFileSources_e.MascotServer;
          if (sourceFilesFrom == 0)
          {
            ConfigFileSource = ConfigFileSources_e.Unavailable;
            return ConfigFileSource;
          }
        }

        bool success = false;
        bool success2 = false;
        // Here success means "try the server". It is turned off by suppression, a cancelled login,
        // an invalid connection or a failed login below.
        success = (sourceFilesFrom & (int)ConfigFileSources_e.MascotServer) > 0 //needs MascotServer
          && !PurifierApiEnvironment.IsSuppressConfigFileDownload;              //remote configFileDownload is not suppressed
        if (success && MascotServer.LoginCancellationToken != null && MascotServer.LoginCancellationToken.IsCancelRequested)
        {
          success = false;
        }

        // An existing invalid connection records its own code and message, so the caller sees why
        // the server was skipped.
        if (success && MascotServer.Connection != null && !MascotServer.Connection.IsValid)
        {
          success = false;
          addError((ErrorCodes_e)MascotServer.Connection.ErrorCode, MascotServer.Connection.ErrorMessage);
        }
        if (success)
        {//try to download from the mascot server
          if (token.IsCancellationRequested)
          {
            return ConfigFileSources_e.Unavailable;
          }
          // An existing connection's last login result is reused; only when there is no connection
          // does this log in now.
          if (!MascotConnection.Success(MascotServer.Connection != null ? MascotServer.Connection.LastLoginResultCode : MascotServer.LoginToServer()))
          {
            success = false;
            // Any mask above 1 includes a fallback source, so a generic message carrying the URL
            // is recorded; for a server-only mask, the connection's own error is recorded.
            // Example: mask 3 gives ERR_CANT_DOWNLOAD_CONFIG.
            if (sourceFilesFrom > (int)ConfigFileSources_e.MascotServer)
            {
              addError(ErrorCodes_e.ERR_CANT_DOWNLOAD_CONFIG, new object[] { MascotServer.URL });
            }
            else
            {
              addError((ErrorCodes_e)MascotServer.Connection.ErrorCode, MascotServer.Connection.ErrorMessage);
            }
          }
          if (token.IsCancellationRequested || (MascotServer.LoginCancellationToken != null && MascotServer.LoginCancellationToken.IsCancelRequested))
          {
            success = false;
          }
        }
        if ((MascotServer.LoginCancellationToken != null && MascotServer.LoginCancellationToken.IsCancelRequested) || token.IsCancellationRequested)
        {
          success = false;
        }
        if (success)
        {
          if (token.IsCancellationRequested)
          {
            return ConfigFileSources_e.Unavailable;
          }
          // Only a complete server load is cached. SaveCache writes what was just downloaded into
          // the per-host cache directory.
          if (doGetParams(ConfigFileSources_e.MascotServer, token, silent))
          {//reading from Mascot Server has saved all the files - write a copy to cache dir
            SaveCache();
            ConfigFileSource = ConfigFileSources_e.MascotServer;
            return ConfigFileSource;
          }
          // Partial server results are discarded before falling back.
          clear();
          //no fallback
          if (sourceFilesFrom == (int)ConfigFileSources_e.MascotServer)
          {
            ConfigFileSource = ConfigFileSources_e.Unavailable;
            return ConfigFileSource;
          }
        }
        else
        {
          clear();
          if (sourceFilesFrom == (int)ConfigFileSources_e.MascotServer)
          {
            ConfigFileSource = ConfigFileSources_e.Unavailable;
            return ConfigFileSource;
          }
        }
        // Errors left by the server stage are dropped, so the stack reflects only the fallback
        // stages.
        if (!isValid())
        {
          clearAllErrors();
        }
        // The cache is used only when its directory exists and holds every file the server version
        // needs. Quantitation and unimod are required only for servers at 2.1.117 or later, and
        // the two cross-linking files only for 2.7 or later; the rest are always required.
        // Example: for a 2.1.100 server, enzymes, fragmentation_rules, mascot.dat and taxonomy are
        // enough.
        success2 = (sourceFilesFrom & (int)ConfigFileSources_e.CacheDirectory) > 0;
        if (success2)
        {
          if (!System.IO.Directory.Exists(CacheFileDirectory)) success2 = false;
          else
          {
            foreach (string filename in configFileNames)
            {
              if ((!filename.Equals(quantitationFileName) && !filename.Equals(unimodFileName)) || File.Exists(Path.Combine(CacheFileDirectory, filename)) || MascotServer.IsNewerThanOrSame(2, 1, 117))
                if ((!filename.Equals(xlFileName)) || MascotServer.IsNewerThanOrSame(2, 7))
                  if ((!filename.Equals(unimodXLFileName)) || MascotServer.IsNewerThanOrSame(2, 7))
                    if (!File.Exists(Path.Combine(CacheFileDirectory, filename)))
                    {
                      success2 = false;
                      break;
                    }
            }
          }
        }
        if (token.IsCancellationRequested)
        {
          return ConfigFileSources_e.Unavailable;
        }
        // doGetParams reads the same files from disk; a missing unimod.xml there falls back to
        // masses and mod_file.
        if (success2 && doGetParams(ConfigFileSources_e.CacheDirectory, token, silent))
        {
          ConfigFileSource = ConfigFileSources_e.CacheDirectory;
          return ConfigFileSource;
        }
        clear();

        if (!isValid())
        {
          clearAllErrors();
        }
        if ((sourceFilesFrom & (int)ConfigFileSources_e.RovFile) > 0)
        {
          // A project flagged as an RST file cannot supply config files. The exception is caught
          // below and ends as an ERR_NO_RADAR_DATA error with Unavailable.
          if (DistillerData.IsRSTFile)
          {
            throw ErrorCodes_e.ERR_NO_RADAR_DATA.GenerateException(MascotServer != null ? MascotServer.Host : string.Empty);
          }
          // For the project file, the objects come from DistillerData rather than from paths.
          if (doGetParams(ConfigFileSources_e.RovFile, token, silent))
          {
            ConfigFileSource = ConfigFileSources_e.RovFile;
            return ConfigFileSource;
          }
          clear();
        }
      }
      catch (Exception ex)
      {
        // Exceptions are converted to the API's exception type, so their error code as well as
        // their message reaches the stack. The stack trace is logged and any partial load is
        // discarded.
        PurifierApiInternalException purEx = ex.ToPurifierException();
        addError(purEx.ErrorCode, purEx.Message);
        getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.ERR, ms_loggingmonitor.Source_e.MASCOT_SERVER, 0, ex.StackTrace);
        clear();
      }
      // Reached when no requested source succeeded.
      ConfigFileSource = ConfigFileSources_e.Unavailable;
      return ConfigFileSource;
    }// getParams2

    //*********
    // private methods
    private bool doGetParams(ConfigFileSources_e source, CancellationToken token, bool silent = false)
    {
      // The debug string is built only when that log level is enabled.
      if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.DBG, ms_loggingmonitor.Source_e.MASCOT_SERVER))
      {
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.DBG, ms_loggingmonitor.Source_e.MASCOT_SERVER, (int)ErrorCodes_e.DB1_FETCHING_MASCOT_PARAMETERS, ErrorCodes_e.DB1_FETCHING_MASCOT_PARAMETERS.GetErrorString(MascotServer.URL, source.GetFieldName()));
      }
      // In silent mode no progress wrapper exists; every use of progress below sits behind
      // !silent.
      using (PurifierProgressWrapper progress = silent ? null : new PurifierProgressWrapper(1, TaskNames.TASK_OPENCONFIGFILES))
      {
        try
        {
          // Clearing first makes the stack describe only this attempt, which the isValid checks in
          // getParams2 depend on.
          clearAllErrors();
          bool fromServer = source == ConfigFileSources_e.MascotServer;
          bool fromRov = source == ConfigFileSources_e.RovFile;
          // For the server, each ms_* object is given the server URL itself, with the session in
          // settings; for the cache and the project file this is the cache directory. The
          // project-file path uses it only in the log line.
          string serverAddress = fromServer ? MascotServer.URL : CacheFileDirectory;
          ms_connection_settings settings = fromServer ? MascotServer.Connection.ConnectionSettings : new ms_connection_settings();

          int index = 0;
          foreach (string mascotServerConfigFile in configFileNames)
          {
            index++;
            if (!silent)
            {
              // Example: with eight names, index 3 gives 3/8*100 = 37.5, which truncates to 37.
              short progressPercentage = (short)((double)index / (double)configFileNames.Count() * 100);
              progress.UpdateProgress(1, progressPercentage, progressPercentage);
              if (progress.IsCancelRequested())
              {
                return false;
              }
            }
            if (token.IsCancellationRequested)
            {
              return false;
            }
            // quantitation.xml is skipped for any source when the default server is older than
            // 2.1.117, so quantFile_ keeps whatever it held.
            if (!mascotServerConfigFile.Equals(quantitationFileName) || MascotServer.IsNewerThanOrSame(2, 1, 117))
            {
              string configFile = fromServer ? serverAddress : Alphaleonis.Win32.Filesystem.Path.Combine(serverAddress, mascotServerConfigFile);
              getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.INF, ms_loggingmonitor.Source_e.MASCOT_SERVER, (int)ErrorCodes_e.LOG_GETTING_CONFIG_FILE, ErrorCodes_e.LOG_GETTING_CONFIG_FILE.GetErrorString(mascotServerConfigFile, fromRov ? "Cached project file copy" : configFile));

              if (mascotServerConfigFile.Equals(enzymesFileName))
              {
                if (fromRov)
                {
                  // For the project file, each object comes from DistillerData, and a failure
                  // reports DistillerData's last error rather than the object's.
                  enzymeFile_ = DistillerData.GetEnzymeFile();
                  if (enzymeFile_ == null || !enzymeFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  enzymeFile_ = new ms_enzymefile(configFile, settings);
                  if (!enzymeFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, enzymeFile_.getLastErrorString(), enzymeFile_.getLastError());
                    return false;
                  }
                  // An empty enzyme list from the server counts as a failure. If the connection is
                  // invalid, or its last login was SSL_LOGIN_FAILED, the recorded error carries
                  // the connection's message; otherwise it carries the parser's.
                  if (enzymeFile_.getNumberOfEnzymes() == 0 && fromServer)
                  {
                    if (!MascotServer.Connection.IsValid || MascotServer.Connection.LastLoginResultCode == ms_http_client.LoginResultCode.SSL_LOGIN_FAILED)
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, "Failed to connect", MascotServer.Connection.ErrorMessage, MascotServer.Connection.ErrorCode);
                    }
                    else
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, enzymeFile_.getLastErrorString(), enzymeFile_.getLastError());
                    }
                    return false;
                  }

                }
              }
              else if (mascotServerConfigFile.Equals(fragRulesFileName))
              {
                if (fromRov)
                {
                  fragFile_ = DistillerData.getFragRulesFile();
                  if (fragFile_ == null || !fragFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  fragFile_ = new ms_fragrulesfile(configFile, settings);
                  if (!fragFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, fragFile_.getLastErrorString(), fragFile_.getLastError());
                    return false;
                  }

                }
              }
              else if (mascotServerConfigFile.Equals(mascotDatFileName))
              {
                if (fromRov)
                {
                  datFile_ = DistillerData.getDatfile();
                  if (datFile_ == null || !datFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  datFile_ = new ms_datfile(configFile, 0, settings);
                  if (!datFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, datFile_.getLastErrorString(), datFile_.getLastError());
                    return false;
                  }
                }
              }
              else if (mascotServerConfigFile.Equals(unimodFileName))
              {
                if (fromRov)
                {
                  // From the project file, unimod is optional. Without it, the project's masses
                  // and mod files are used, and both must be present and valid.
                  umodFile_ = DistillerData.GetUnimodConfigFile();
                  if (umodFile_ == null)
                  {// 'local' Umod and mod files
                    if (DistillerData.GetMasses() != null && DistillerData.GetModFile() != null
                      && DistillerData.GetMasses().isValid() && DistillerData.GetModFile().isValid())
                    {
                      masses_ = DistillerData.GetMasses();
                      modFile_ = DistillerData.GetModFile();
                    }
                    else
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                      return false;
                    }
                  }
                  else if (!umodFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, umodFile_.getLastErrorString(), umodFile_.getLastError());
                    return false;
                  }
                }
                else
                {
                  // fallBackTomodMassFiles turns true once unimod.xml has loaded, and the masses
                  // and mod_file reads below run only while it is still false.
                  bool fallBackTomodMassFiles = false;
                  // Unimod is tried when a new enough server is the source or the file exists
                  // locally. A local file is opened by path with the schema; otherwise ReadFile
                  // fetches it using the connection settings.
                  if ((fromServer && MascotServer.IsNewerThanOrSame(2, 1, 117)) || File.Exists(configFile))
                  {
                    if (File.Exists(configFile))
                    {
                      umodFile_ = new ms_umod_configfile(configFile, UnimodSchemaFile);
                    }
                    else
                    {
                      umodFile_ = new ms_umod_configfile();
                      umodFile_.ReadFile(configFile, UnimodSchemaFile, settings);
                    }
                    if (!umodFile_.isValid())
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, umodFile_.getLastErrorString(), umodFile_.getLastError());
                      return false;
                    }
                    fallBackTomodMassFiles = true;
                  }
                  if (!fallBackTomodMassFiles)
                  { //if unimod file not there fallback to masses 
                    // Order matters in this fallback: mod_file is parsed against masses_, so
                    // masses must load first.
                    configFile = fromServer ? serverAddress : Path.Combine(serverAddress, massesFileName);
                    masses_ = new ms_masses(configFile, settings);
                    if (!masses_.isValid())
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, massesFileName, masses_.getLastErrorString(), masses_.getLastError());
                      return false;
                    }
                    configFile = fromServer ? serverAddress : Path.Combine(serverAddress, modFileName);
                    modFile_ = new ms_modfile(configFile, masses_, false, settings);
                    if (!modFile_.isValid())
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, modFileName, modFile_.getLastErrorString(), modFile_.getLastError());
                      return false;
                    }
                  }
                }
              }
              else if (mascotServerConfigFile.Equals(taxonomyFileName))
              {
                if (fromRov)
                {
                  taxonomyFile_ = DistillerData.GetTaxonomyFile();
                  if (taxonomyFile_ == null || !taxonomyFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  taxonomyFile_ = new ms_taxonomyfile(configFile, settings);
                  if (!taxonomyFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, taxonomyFile_.getLastErrorString(), taxonomyFile_.getLastError());
                    return false;
                  }
                }
              }
              else if (mascotServerConfigFile.Equals(quantitationFileName))
              {
                if (fromRov)
                {
                  quantFile_ = DistillerData.GetQuantConfigFile();
                  if (quantFile_ == null || !quantFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  // The schema argument is the namespace and location list built by
                  // QuantitationSchemaFile.
                  quantFile_ = new ms_quant_configfile(configFile, QuantitationSchemaFile, settings);
                  if (!quantFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, quantFile_.getLastErrorString(), quantFile_.getLastError());
                    return false;
                  }
                }
              }
              else if (mascotServerConfigFile.Equals(unimodXLFileName)) //unimod cross-linking
              {
                if (fromRov)
                {
                  // From the project file, unimod_xl is optional; only a non-null invalid object
                  // counts as a failure.
                  umodXLFile_ = DistillerData.GetCrossLinkingUnimodFile();
                  if (umodXLFile_ != null && !umodXLFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  // For servers at 2.6.100 or later, the cross-linking unimod is fetched as text
                  // from get_params.pl with Show=MS_UNIMOD_XL_XML, with the session ID added when
                  // there is one, and then parsed from the buffer.
                  if (fromServer && MascotServer.IsNewerThanOrSame(2, 6, 100))
                  {
                    // Have to get it this way, since we cant save it straight to txt file, and we cant download straight to the msparser with a cookie file like everyone else
                    Dictionary<string, string> @params = new Dictionary<string, string>();
                    @params["Show"] = "MS_UNIMOD_XL_XML";

                    string arguments = "?Show=MS_UNIMOD_XL_XML";
                    if (!settings.getSessionID().IsNullOrWhiteSpace())
                    {
                      arguments += "&sessionID=" + settings.getSessionID();
                    }

                    string output;
                    quasanix.msparser.ms_http_helper_return returnVar = UrlHelper.DownloadTextPage(UrlHelper.BuildUri(MascotServer.URL, new string[] { "get_params.pl" }, null, null).Uri, arguments, settings, out output);

                    // continue moves on to the next config file once a buffer parses.
                    if (returnVar.isOk()) { // Yay - we got something - lets see if its any good

                      umodXLFile_ = new ms_umod_configfile();
                      umodXLFile_.setSchemaFileName(UnimodSchemaFile);
                      umodXLFile_.read_buffer(output);

                      if (umodXLFile_.isValid())
                      {
                        // Sweet done
                        continue;
                      }

                      // Crap - had a go but it didnt work - time to convert the unicode in the download to utf8...
                      var uniBytes = System.Text.Encoding.Default.GetBytes(output);
                      // Second try: the text is turned into bytes with Encoding.Default, decoded
                      // again as UTF-8 and parsed once more. An error is recorded only if this try
                      // also fails.
                      output = System.Text.Encoding.UTF8.GetString(uniBytes);

                      umodXLFile_ = new ms_umod_configfile();
                      umodXLFile_.setSchemaFileName(UnimodSchemaFile);
                      umodXLFile_.read_buffer(output);

                      // yay - that yucky hack worked - back to normal apparently
                      if (umodXLFile_.isValid())
                      {
                        continue;
                      }

                      // Ah well - we tried
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, umodXLFile_.getLastErrorString(), umodXLFile_.getLastError());
                      return false;
                    }

                    // Didnt get and good return
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, returnVar.getErrorText(), returnVar.getSystemError());
                    return false;
                  }


                  // Otherwise a local file is read when it is present. A missing unimod_xl is not
                  // an error, and an older server as the source leaves this file unloaded.
                  if (File.Exists(configFile))
                  {
                    umodXLFile_ = new ms_umod_configfile();
                    umodXLFile_.setSchemaFileName(UnimodSchemaFile);
                    umodXLFile_.setFileName(configFile);
                    umodXLFile_.read_file();

                    if (!umodXLFile_.isValid())
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, umodXLFile_.getLastErrorString(), umodXLFile_.getLastError());
                      return false;
                    }
                  }
                }
              }
              else if (mascotServerConfigFile.Equals(xlFileName))
              {
                if (fromRov)
                {
                  xlFile_ = DistillerData.GetCrossLinkingConfigFile();
                  if (xlFile_ != null && !xlFile_.isValid())
                  {
                    addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, DistillerData.PurifierErrorHandler.getLastErrorString(), DistillerData.PurifierErrorHandler.getLastError());
                    return false;
                  }
                }
                else
                {
                  // crosslinking.xml follows the same rule: it is loaded from a server at 2.6.100
                  // or later or from an existing local file, and otherwise skipped without error.
                  if ((fromServer && MascotServer.IsNewerThanOrSame(2, 6, 100)) || File.Exists(configFile))
                  {
                    xlFile_ = new ms_crosslinking_configfile(configFile, CrosslinkingSchemaFile, settings);

                    if (!xlFile_.isValid())
                    {
                      addError(ErrorCodes_e.ERR_FAILED_TO_LOAD_CONFIG_FILE, mascotServerConfigFile, xlFile_.getLastErrorString(), xlFile_.getLastError());
                      return false;
                    }
                  }
                }
              }
            }

          } // foreach
        }
        catch (Exception ex)
        {
          // Exceptions from the parsers or the download become a recorded error and false, which
          // getParams2 treats like any other failed source.
          PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.MASCOT_SERVER, PurifierApiEnvironment.IsLogExceptionStackTrace);
          PurifierApiInternalException purEx = ex.ToPurifierException();
          addError(purEx.ErrorCode, purEx.Message);
          return false;
        }
        finally
        {
          // The finally block runs on every exit, including the early returns above.
          PurifierApiEnvironment.LoggingMonitor.LogMessage("doGetParams() finished", ms_loggingmonitor.Source_e.MASCOT_SERVER, ms_loggingmonitor.Level_e.DBG, (int)ErrorCodes_e.LOG_INTERNAL_MESSAGE);
        }
      }
      // Reached only when every file in the list loaded or was skipped by its version or presence
      // rule.
      return true;
    } // doGetParams


    // append file if it doesn't exist
    public bool SaveCache()
    {
      // Writes each loaded, valid file into the per-host cache directory under its standard name.
      // A failure on one file is recorded and makes the result false, but the remaining files are
      // still written. Nothing is written while the error stack is not empty.
      bool success = true;

      if (!isValid()) return false;

      string dir = CacheFileDirectory;
      // The directory is created when it is missing or not writable.
      if (!Directory.Exists(dir) || !dir.HaveWriteAccessToFolder()) dir.CreateDirectory();

      if (DatFile != null && DatFile.isValid())
      {
        string filename = System.IO.Path.Combine(dir, mascotDatFileName);
        // setFileName repoints the object held here at the cache path, so from now on the
        // in-memory object names that file.
        DatFile.setFileName(filename);
        DatFile.save_file();
        // mascot.dat gets one retry: if opening failed, its errors are cleared, permissions are
        // set on the files in the directory and the save runs again.
        if (!DatFile.isValid() && DatFile.getLastError() == (int)ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE)
        {
          DatFile.clearAllErrors();
          dir.SetPermissionsOnFilesInDirectory();
          DatFile.save_file();
        }
        success &= logMsError(DatFile);
      }

      if (EnzymeFile != null && EnzymeFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, enzymesFileName);
        EnzymeFile.setFileName(absoluteName);
        EnzymeFile.save_file();
        success &= logMsError(EnzymeFile);
      }

      if (FragRulesFile != null && FragRulesFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, fragRulesFileName);
        FragRulesFile.setFileName(absoluteName);
        FragRulesFile.save_file();
        success &= logMsError(FragRulesFile);
      }

      // Masses and ModFile are read through their properties, which build them from the unimod
      // file when they were not read directly. A unimod-based load therefore still writes masses
      // and mod_file to the cache.
      if (Masses != null && Masses.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, massesFileName);
        Masses.setFileName(absoluteName);
        Masses.save_file();
        success &= logMsError(Masses);
      }

      if (ModFile != null && ModFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, modFileName);
        ModFile.setFileName(absoluteName);
        ModFile.save_file();
        success &= logMsError(ModFile);
      }

      if (QuantConfigFile != null && QuantConfigFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, quantitationFileName);
        QuantConfigFile.setFileName(absoluteName);
        QuantConfigFile.save_file();
        success &= logMsError(QuantConfigFile);
      }

      if (TaxonomyFile != null && TaxonomyFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, taxonomyFileName);
        TaxonomyFile.setFileName(absoluteName);
        TaxonomyFile.save_file();
        success &= logMsError(TaxonomyFile);
      }

      if (UmodFile != null && UmodFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, unimodFileName);
        UmodFile.setFileName(absoluteName);
        UmodFile.save_file();
        success &= logMsError(UmodFile);
      }

      if (UmodFileCrossLinkers != null && UmodFileCrossLinkers.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, unimodXLFileName);
        UmodFileCrossLinkers.setFileName(absoluteName);
        UmodFileCrossLinkers.save_file();
        success &= logMsError(UmodFileCrossLinkers);
      }

      if (CrosslinkingFile != null && CrosslinkingFile.isValid())
      {
        string absoluteName = System.IO.Path.Combine(dir, xlFileName);
        CrosslinkingFile.setFileName(absoluteName);
        CrosslinkingFile.save_file();
        success &= logMsError(CrosslinkingFile);
      }
      return success;
    }

    /// <summary>
    /// Copies an msparser object's last error onto this stack as ERR_MSPARSER_FATAL_ERROR and
    /// returns false; a valid object leaves the stack untouched and returns true.
    /// </summary>
    private bool logMsError(ms_errors errs)
    {
      if (errs.isValid()) return true;
      addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, errs.getLastErrorString(), errs.getLastError());
      return false;
    }

    public ms_fragmentationrules GetFragRules(string instrument)
    {
      // Reading FragRulesFile may trigger a load; a blank instrument name or a missing rules file
      // gives null.
      if (FragRulesFile != null && !instrument.IsNullOrWhiteSpace())
      {
        return FragRulesFile.getInstrumentByName(instrument);
      }
      return null;
    }

    public PurifierIonSeriesCollection GetIonsForInstrument(string instrument)
    {
      ms_fragmentationrules rules = GetFragRules(instrument);
      PurifierIonSeriesCollection ions = new PurifierIonSeriesCollection();

      if (rules != null)
      {
        // Series numbers run from getFirstSeries to getLastSeries inclusive. Each series the
        // instrument uses is looked up by number in the shared AllIonsSeries. With no rules the
        // result is an empty collection, not null.
        for (int i = ms_fragmentationrules.getFirstSeries(), n = ms_fragmentationrules.getLastSeries(); i <= n; i++)
        {
          if (rules.isSeriesUsed(i))
          {
            ions.AppendIon(AllIonsSeries.GetFromNumber(i));
          }
        }
      }
      return ions;
    }

    //************* properties

    public quasanix.purifier_api.distillerdata.MascotServer MascotServer {
      // Resolved through DistillerData on each access, so changing the project manager changes the
      // server.
      get { return this.DistillerData.MascotServers.GetDefaultServer(); }
    }

    /// <summary>
    /// A null enzymeFile_ is the "not loaded" test for every file property, so the first access to
    /// any of them runs GetParams with all sources and refresh. After a failed load it stays null,
    /// and each later access tries again.
    /// </summary>
    public ms_enzymefile EnzymeFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return enzymeFile_;
      }
    }

    public ms_masses Masses {
      get {
        if (enzymeFile_ == null) GetParams();
        // When the load came from unimod, masses are built from it on first request and kept.
        if (masses_ == null && UmodFile != null) masses_ = new ms_masses(UmodFile);
        return masses_;
      }
    }

    public ms_taxonomyfile TaxonomyFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return taxonomyFile_;
      }
    }

    //mod
    public ms_modfile ModFile {
      get {
        if (enzymeFile_ == null) GetParams();
        // As with Masses, a mod file is built from the unimod file when none was read.
        if (modFile_ == null && UmodFile != null) modFile_ = new ms_modfile(UmodFile);
        return modFile_;
      }
    }

    //dat
    public ms_datfile DatFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return datFile_;
      }
    }

    public ms_fragrulesfile FragRulesFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return fragFile_;
      }
    }

    public ms_quant_configfile QuantConfigFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return quantFile_;
      }
    }

    public ms_umod_configfile UmodFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return umodFile_;
      }
    }

    public ms_umod_configfile UmodFileCrossLinkers {
      get {
        if (enzymeFile_ == null) GetParams();
        return umodXLFile_;
      }
    }

    public ms_crosslinking_configfile CrosslinkingFile {
      get {
        if (enzymeFile_ == null) GetParams();
        return xlFile_;
      }
    }

    /// <summary>
    /// Built once on first use; GetIonsForInstrument relies on it to look up series by number.
    /// </summary>
    public PurifierIonSeriesCollection AllIonsSeries {
      get {
        if (allIonsSeries_ == null) {
          allIonsSeries_ = new PurifierIonSeriesCollection();
          allIonsSeries_.InitFromFragRules();
        }
        return allIonsSeries_;
      }
    }
    // file locations

    private string CacheFileDirectory {
      // One cache per server host, under the program data directory, so each server keeps a
      // separate set of cached files.
      get { return Path.Combine(PurifierApiEnvironment.ProgramDataDirectory, this.MascotServer.Host); }
    }

    private string XmlSchemaDirectory {
      get {
        // Order of precedence: the explicit directory, made Xerces-safe; then, with no manager,
        // the environment's directory, made Xerces-safe; otherwise the manager's path as given.
        return !string.IsNullOrWhiteSpace(xmlSchemaDirectory_) ? FileUtils.ToXercesSafePath(xmlSchemaDirectory_) :
          ProjectManager == null ? FileUtils.ToXercesSafePath(PurifierApiEnvironment.XmlSchemaDirectory) :
            ProjectManager.XmlSchemaPath;
      }
      set { xmlSchemaDirectory_ = value; }
    }

    // the 2.1 xsd files do not contain the element Order in <aa specificity
    // e.g., Mascot 2.4.0\schema\unimod_2.xsd L2470
    private string UnimodSchemaFile {
      // With a manager, the manager's path is used and the schema directory is not consulted.
      get { return ProjectManager == null ? Path.Combine(XmlSchemaDirectory, "unimod_2.xsd") : ProjectManager.UnimodSchemaFile; }
    }

    private string QuantitationSchemaFile {
      get {
        if(ProjectManager != null) {
          return ProjectManager.QuantitationSchemaFile;
        }
        // Without a manager, this builds a space-separated list of namespace and .xsd location
        // pairs, one pair for each of the two quantitation schema versions, in the form XML
        // schemaLocation uses.
        StringBuilder quant = new StringBuilder();
        quant.Append("http://www.quasanix.com/xmlns/schema/quantitation_1 ");
        quant.Append(Path.Combine(XmlSchemaDirectory, "quantitation_1.xsd"));
        quant.Append(" http://www.quasanix.com/xmlns/schema/quantitation_2 ");
        quant.Append(Path.Combine(XmlSchemaDirectory, "quantitation_2.xsd"));
        return quant.ToString();
      }
    }

    private string CrosslinkingSchemaFile {
      get { return ProjectManager == null ? Path.Combine(XmlSchemaDirectory, "crosslinking_1.xsd") : ProjectManager.CrosslinkingSchemaFile; }
    }

    private IProjectManager manager_;
    public IProjectManager ProjectManager {
      get { return manager_; }
      internal set {
        // The inequality test only skips assigning an equal value, so the result matches a plain
        // assignment.
        if (manager_ != value) manager_ = value;
      }
    }

    public DistillerData2 DistillerData {
      // The manager's data wins; defaultPreferences_ is used only while no manager is set.
      get { return ProjectManager != null ? ProjectManager.DistillerData : defaultPreferences_; }
    }

    #region propagating ms_error
    // error handling has been moved into a separate PurifierErrorHandler class
    // It is encapsulated in this managed class rather than subclassing to allow the other derived managed classes (ValidationParams, QuantParams)
    // to propagate errors out to this result file which becomes the Purifier wrapper for mascot.dat
    // No protected methods or properties have been defined on the managed classes.

    public void setLoggingMonitor(ms_loggingmonitor monitor)
    {
      errorHandler_.setLoggingMonitor(monitor);
    }

    public ms_loggingmonitor getLoggingMonitor()
    {
      return errorHandler_.getLoggingMonitor();
    }

    /**
       * Request error status
       * @return Return true if no error has been found
       */
    public bool isValid()
    {
      // True when the stack holds no errors; getParams2 and SaveCache check this before doing any
      // work.
      return errorHandler_.isValid();
    }

    /**
     * Get last error
     * @return Returns last error
     * @sa getLastErrorString
     */
    public int getLastError()
    {
      return errorHandler_.getLastError();
    }

    /**
     * Get last error code and text
     * @return Returns "code - text" of the last occured error
     * @sa getLastError
     */
    public string getLastErrorString()
    {
      return errorHandler_.getLastErrorString();
    }

    /**
     * Number of errors
     * @return Returns number of errors
     * @sa getErrorString(),
     */
    public int getNumberOfErrors()
    {
      return errorHandler_.getNumberOfErrors();
    }

    /**
     * Error code severity level
     * @param num Error number for which the error string is returned.
     * If num is -1 the severity level for the last error is returned.
     * @return Returns severity level for the given error number.
     * @sa getLastError
     * @sa getErrorString
     */
    public ms_loggingmonitor.Level_e getErrorSeverity(int num = -1)
    { return errorHandler_.getErrorSeverity(num); }

    /**
     * Clear all errors
     */
    public void clearAllErrors()
    {
      // GetParams calls this before its server-only retry, and doGetParams calls it at the start
      // of each source.
      errorHandler_.clearAllErrors();
    }

    /**
     * Get error code
     * @param num Position in error stack. If -1 top entry is returned
     * @return Returns error code
     */
    public int getErrorNumber(int num = -1)
    {
      return errorHandler_.getErrorNumber(num);
    }

    /**
     * Get error message
     * @param num Position in error stack. If -1 top entry is returned
     * @return Returns error message
     */
    public string getErrorString(int num = -1)
    {
      return errorHandler_.getErrorString(num);
    }

    /**
    * Request error combining status
    * @return Return true if combining repeated errors is on.
    */
    public bool isCombineRepeats()
    {
      return errorHandler_.isCombineRepeats();
    }

    /**
     * Enable combining repeated errors
     * @param flag True enables combining of repeating errors
     */
    public void setCombineRepeats(bool flag)
    {
      errorHandler_.setCombineRepeats(flag);
    }

    /**
       * Add enum error message to the error stack.
       * @param ec Error code to be added to the error stack.
       * @param substitutions Error substitutions
       * @sa addError
       */
    public void addError(ErrorCodes_e ec, params object[] substitutions)
    {
      // Calls with several trailing values, or with an explicit object array, bind here. A call
      // with a single string argument binds to the string overload below, because C# prefers the
      // non-params form.
      errorHandler_.addError(ec, substitutions);
    }

    /**
    * Add error message to the error stack.
    * @param ec Error code to be added to the error stack.
    * @param message Custom message to add
    * @sa addError
    */
    public void addError(ErrorCodes_e ec, string message)
    {
      errorHandler_.addError(ec, message);
    }


    /**
     * MDR report hook.
     */
    public void mdro_OnLogMessage(mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
    {
      // Forwards messages from the mdroapi log hook to the handler.
      errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
    }

    #endregion
    #region IDisposable implementation
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed path does any work. Each loaded wrapper is disposed and its field nulled,
    /// so a second Dispose finds nothing left to release.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Free other state (managed objects).

        // Having to cleanup the related errorHandler to stop it holding onto a reference of this
        if (errorHandler_ != null)
        {
          errorHandler_ = null;
        }

        if (enzymeFile_ != null)
        {
          this.enzymeFile_.Dispose();
          this.enzymeFile_ = null;
        }

        if (masses_ != null)
        {
          this.masses_.Dispose();
          this.masses_ = null;
        }

        if (taxonomyFile_ != null)
        {
          this.taxonomyFile_.Dispose();
          this.taxonomyFile_ = null;
        }

        if (modFile_ != null)
        {
          this.modFile_.Dispose();
          this.modFile_ = null;
        }

        if (datFile_ != null)
        {
          this.datFile_.Dispose();
          this.datFile_ = null;
        }

        if (fragFile_ != null)
        {
          this.fragFile_.Dispose();
          this.fragFile_ = null;
        }

        if (quantFile_ != null)
        {
          this.quantFile_.Dispose();
          this.quantFile_ = null;
        }

        if (umodFile_ != null)
        {
          this.umodFile_.Dispose();
          this.umodFile_ = null;
        }

        if (umodXLFile_ != null)
        {
          this.umodXLFile_.Dispose();
          this.umodXLFile_ = null;
        }

        if (xlFile_ != null)
        {
          this.xlFile_.Dispose();
          this.xlFile_ = null;
        }
      }
    }
    #endregion
  }

}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PurifierApiExtensionMethods;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using mdroapi;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.config;
using quasanix.purifier_api.IndependentMultifile;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.Fragment;
using Monitor = mdroapi.Monitor;
using ProcessingOptions = mdroapi.ProcessingOptions;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
  /// <summary>
  /// <para>ProjectManager provides methods to operate on a Mascot Distiller project.</para>
  /// <para>You should use this class if you want to automate the processing of Distiller projects,
  /// create new projects, open/save project files, correct Mascot search results, export Distiller peak
  /// lists in various formats and filter peak lists - essentially everything you can do by using the
  /// Distiller user interface.</para>
  /// <para>The ProjectManager is used to initiate all other classes required for conducting a Mascot
  /// search, and so is the only PurifierApi class you need to create manually. For instance, typical
  /// usage would involve:</para>
  /// <para>- Using an instance of the 
  /// <a href="quasanix.purifier_api.errors.PurifierApiException.html">PurifierApiException</a>
  /// class to catch exceptions;</para>
  /// <para>- Create a
  /// <a href="quasanix.purifier_api.projectmanager.html">ProjectManager</a> instance;</para>
  /// <para>- Create a
  /// <a href="quasanix.purifier_api.newprojectdefinition.html">NewProjectDefinition</a> object and 
  /// configure it;</para>
  /// <para>- Use the New Project Definition to initialise the current project;</para>
  /// <para>- Initialise a 
  /// <a href="quasanix.purifier_api.configfiles.html">MascotConfigFiles</a> instance via 
  /// Purifier's <a href="quasanix.purifier_api.projectmanager.html">ProjectManager</a>;</para>
  /// </summary>
  public partial class ProjectManager : IProjectManager, ErrorHandler, INotifyPropertyChanged, IDisposable
  {
    #region Internal members
    /// <summary>
    /// List of files which will be deleted once all operations complete
    /// </summary>
    /// <value>
    /// The temporary files.
    /// </value>
    /// <exclude />
    internal HashSet<string> TemporaryFiles
    {
      get
      {
        if (tempFiles_ == null)
        {
          tempFiles_ = new HashSet<string>();
        }

        return tempFiles_;
      }
    }
    #endregion

    #region Public members
    /// <summary>
    /// Gets the type of the Purifier project
    /// </summary>
    /// <value>
    /// The type of the project.
    /// </value>
    public QuantlibProject.PRJ_TYPE ProjectType
    {
      get
      {
        if (Multiproject != null)
        {
          return QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE;
        }
        else if (this.GetAllSources().Count > 1)
        {
          return QuantlibProject.PRJ_TYPE.PRJ_MULT_INPUT;
        }
        else
        {
          return QuantlibProject.PRJ_TYPE.PRJ_SIMPLE;
        }
      }
    }

    /// <summary>
    /// Gets the definition of the new Purifier project.
    /// </summary>
    /// <value>
    /// The new project definition.
    /// </value>
    public NewProjectDefinition NewProjectDefinition { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this Purifier project is of project type Independent Multifile
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is multifile project; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsIndependentMultifile
    {
      get
      {
        return ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this Purifier project contains one or more results from a Mascot search is loaded
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has searches; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsLoaded { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this Purifier project is based on an existing project file
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is an existing project file; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsExistingProjectFile { get; internal set; }

    /// <summary>
    /// A value which indicates whether or not the <see cref="quasanix.purifier_api.ProjectManager" />
    /// has encountered errors that will cause the currently loaded project to be invalid
    /// </summary>
    /// <remarks>
    /// <para>
    /// An instance of <see cref="quasanix.purifier_api.ProjectManager"/> can be valid while other methods, such as
    /// <see cref="quasanix.purifier_api.ProjectManager.Quantitate(PurifierNumberRanges,out QuantitationData,long)"/>,
    /// may have run into an issue that might not impact the loaded Purifier project. A new project file can then be opened and
    /// analysed without any further action.
    /// </para>
    /// </remarks>
    public Boolean IsValid
    {
      // Returns the error handler's state only while the cached flag is still true. Once the flag
      // is cleared it stays false until clearAllErrors resets it, even if the handler reports no
      // errors.
      get { return valid_ ? isValid() : valid_; }
      private set { valid_ = value; }
    }

    /// <summary>
    /// Gets the title of the Mascot Distiller project
    /// </summary>
    /// <value>
    /// The title of the loaded Mascot Distiller project.
    /// </value>
    public String Title { get; private set; }

    /// <summary>
    /// <para>Gets the path to XML schema definitions used by the calling program.</para>
    /// </summary>
    /// <value>
    /// The XML schema path.
    /// </value>
    /// <remarks>
    /// <para>By default (i.e. on construction of <see cref="quasanix.purifier_api.ProjectManager"/>
    /// the path is set to the subdirectory <code>xmlschema</code> 
    /// in the calling executable's current directory.</para>
    /// <para>No trailing <code>"\"</code> is expected on the path provided.</para>
    /// <para>If any problems are encountered locating this directory, all work done with the
    /// <see cref="quasanix.purifier_api.ProjectManager"/> object will fail.</para>
    ///<para>If you do not provide your own XML schema directory, Purifier will copy the schema files from the Distiller distribution into the Purifier cache and use that as the schema directory</para>
    /// </remarks>
    public String XmlSchemaPath
    {
      get { return xmlSchemaPath_; }
      private set
      {
        xmlSchemaPath_ = value;

        if (!xmlSchemaPath_.IsNullOrWhiteSpace())
        {
          // A trailing backslash is added because the schema paths are built by joining a file
          // name onto this value.
          if (!xmlSchemaPath_.EndsWith("/") && !xmlSchemaPath_.EndsWith(@"\"))
          {
            xmlSchemaPath_ += @"\";
          }

          // Xerces can't handle spaces in file paths
          if (xmlSchemaPath_.Contains(" "))
          {
            xmlSchemaPath_ = FileUtils.ToXercesSafePath(xmlSchemaPath_);
          }
        }
      }
    }

    /// <summary>
    /// The full path to the unimod XML schema file
    /// </summary>
    /// <value>
    /// The unimod schema file.
    /// </value>
    public String UnimodSchemaFile
    {
      get { return Path.Combine(XmlSchemaPath, @"unimod_2.xsd"); }
    }

    /// <summary>
    /// The full path to the crosslinking XML schema file
    /// </summary>
    /// <value>
    /// The crosslinking schema file.
    /// </value>
    public String CrosslinkingSchemaFile
    {
      get { return Path.Combine(XmlSchemaPath, @"crosslinking_1.xsd"); }
    }

    /// <summary>
    /// The full paths to the quantification XML schema files
    /// </summary>
    /// <value>
    /// The quantitation schema files.
    /// </value>
    public String QuantitationSchemaFile
    {
      get
      {
        var str = new StringBuilder();
        str.Append(@"http://www.quasanix.com/xmlns/schema/quantitation_1 ");
        str.Append(Path.Combine(XmlSchemaPath, @"quantitation_1.xsd"));
        str.Append(@" http://www.quasanix.com/xmlns/schema/quantitation_2 ");
        str.Append(Path.Combine(XmlSchemaPath, @"quantitation_2.xsd"));

        return str.ToString();
      }
    }

    /// <summary>
    /// Whether the project has any peak lists loaded
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has peak lists; otherwise, <c>false</c>.
    /// </value>
    public Boolean HasPeakLists
    {
      get
      {
        if (Projects != null)
        {
          foreach (IProject project in Projects)
          {
            if (((Project)project).HasPeaklists)
            {
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// The File name of the Distiller Project
    /// </summary>
    /// <value>
    /// The filename.
    /// </value>
    public String Filename
    {
      get
      {
        if (IsIndependentMultifile)
        {
          return Multiproject.MasterProjectPath.IsNullOrWhiteSpace() ? String.Empty : Path.GetFileName(Multiproject.MasterProjectPath);
        }
        else
        {
          // Projects[0] is read with no check that the list exists or is non-empty.
          return Projects[0].MdroProject == null || Projects[0].MdroProject.Path.IsNullOrWhiteSpace() ? String.Empty : Path.GetFileName(Projects[0].MdroProject.Path);
        }
      }
    }

    /// <summary>
    /// The File directory path of the Distiller Project
    /// </summary>
    /// <value>
    /// The file directory path.
    /// </value>
    public String FileDirectoryPath
    {
      get
      {
        if (IsIndependentMultifile)
        {
          return Multiproject.MasterProjectPath.IsNullOrWhiteSpace() ? String.Empty : Directory.GetParent(Multiproject.MasterProjectPath).FullName;
        }
        else
        {
          return Projects[0].MdroProject == null || Projects[0].MdroProject.Path.IsNullOrWhiteSpace() ? String.Empty : Directory.GetParent(Projects[0].MdroProject.Path).FullName;
        }
      }
    }

    /// <summary>
    /// The absolute path of the Distiller Project
    /// </summary>
    /// <value>
    /// The project filename.
    /// </value>
    public String ProjectFilename
    {
      get
      {
        return Path.Combine(FileDirectoryPath, Filename);
      }
    }

    /// <summary>
    /// The path of the Purifier cache directory
    /// </summary>
    /// <value>
    /// The cache file directory.
    /// </value>
    public String CacheFileDirectory
    {
      get { return PurifierApiEnvironment.CacheDirectory; }
    }

    /// <summary>
    /// The path of the cache directory where files generated by Purifier for this Distiller project are stored
    /// </summary>
    /// <value>
    /// The project cache path.
    /// </value>
    public String ProjectCachePath
    {
      get { return projectCachePath_; }
      private set
      {
        projectCachePath_ = value;
        // The directory is also created again when it exists but cannot be written to.
        if (!Directory.Exists(projectCachePath_) || !FileUtils.HaveWriteAccessToFolder(projectCachePath_))
        {
          FileUtils.CreateDirectory(projectCachePath_);
        }
      }
    }

    /// <summary>
    /// The Multiproject container for the Distiller Project
    /// Independent Multiproject Distiller project files are structured as
    /// Multiproject -> Project -> Search
    /// </summary>
    /// <value>
    /// The multiproject.
    /// </value>
    public Multiproject Multiproject
    {
      get { return multiproject_; }
      private set { multiproject_ = value; }
    }

    /// <summary>
    /// The MudPit Projects for the Distiller project
    /// MudPit Distiller project files are structured as
    /// Project -> Search
    /// </summary>
    /// <value>
    /// The projects.
    /// </value>
    public ReadOnlyCollection<IProject> Projects
    {
      get
      {
        if (projects_ == null)
        {
          return null;
        }
        return projects_.AsReadOnly();
      }
    }

    /// <summary>
    /// The Mascot Search results contained in the current Distiller project
    /// </summary>
    /// <value>
    /// The searches.
    /// </value>
    public ReadOnlyCollection<Search> Searches
    {
      get
      {
        if (searchList_ != null)
        {
          return searchList_.AsReadOnly();
        }
        return new List<Search>().AsReadOnly();
      }
    }

    /// <summary>
    /// Gets a value indicating whether this Distiller project has Mascot Search results loaded
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has searches; otherwise, <c>false</c>.
    /// </value>
    public Boolean HasSearches
    {
      get
      {
        if (searchList_ != null && searchList_.Count > 0)
        {
          foreach (Search s in searchList_)
          {
            if (!s.IsDelete)
            {
              return true;
            }
          }
        }
        // When no searches are kept in memory, DistillerData is checked next, then the master
        // project, then the project status lists, then the subsearches.
        if (DistillerData == null)
        {
          if (getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.dbg3, ms_loggingmonitor.Source_e.purifier_api))
          {
            getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.dbg3, ms_loggingmonitor.Source_e.purifier_api, 262925, "DistillerData property has not been set");
          }
          return false;
        }
        if (!IsIndependentMultifile && DistillerData.getSearchCount() > 0)
        {
          for (int i = 1; i <= DistillerData.getSearchCount(); i++)
          {
            Search search = GetSearch(DistillerData.getSearch(i).getTaskId());
            if (search != null && !search.IsDelete)
            {
              return true;
            }
          }
        }
        else if (IsIndependentMultifile)
        {
          PurifierMasterProject masterProject = Multiproject.DistillerMasterProject as PurifierMasterProject;
          if (masterProject.getNumActiveSearches() > 0)
          {
            return true;
          }
        }
        foreach (Project project in Projects)
        {
          if (project.PurifierSearchStatusList != null)
          {
            foreach (PurifierSearchStatus search in project.PurifierSearchStatusList)
            {
              if (!search.IsDelete)
              {
                // In a multifile project, status entries that carry an error do not count as
                // searches.
                if (ProjectType != QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE || search.getError() == 0)
                {
                  return true;
                }
              }
            }
          }
        }
        foreach (Project project in Projects)
        {
          if (project.HasSubSearches)
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// The last loaded Mascot Search from Distiller project
    /// </summary>
    /// <value>
    /// The loaded search.
    /// </value>
    public Search LoadedSearch
    {
      get
      {
        if (loadedSearch_ == null && searchList_ != null)
        {
          // DistillerData stores a 1-based loaded index. If that index is out of range, the last
          // search is chosen and the stored index is updated to match.
          if (DistillerData != null && DistillerData.getLoadedSearchIndex() > 0 && DistillerData.getLoadedSearchIndex() <= searchList_.Count)
          {
            loadedSearch_ = searchList_[DistillerData.getLoadedSearchIndex() - 1];
          }
          else if (searchList_.Count > 0)
          {
            // DistillerData is dereferenced here even when the check above found it null.
            DistillerData.SetLoadedSearchIndex(searchList_.Count);
            loadedSearch_ = searchList_[searchList_.Count - 1];
          }
        }
        return loadedSearch_;
      }
      set
      {
        // The previous search is unloaded when another one takes its place.
        if (loadedSearch_ != null && loadedSearch_ != value)
        {
          loadedSearch_.Unload(false);
        }
        loadedSearch_ = value;
        if (loadedSearch_ != null)
        {
          if (searchList_ == null)
          {
            searchList_ = new List<Search>();
          }
          // IndexOf returns -1 for a search that is not in the list, which stores index 0.
          DistillerData.SetLoadedSearchIndex(searchList_.IndexOf(loadedSearch_) + 1);
        }
        RaisePropertyChanged("LoadedSearch");
      }
    }

    /// <summary>
    /// Sets a value indicating whether ProjectManager is read-only.
    /// If read-only, a project can't be saved to the original project file, though it can still be saved to a different .rov file
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsReadOnly
    {
      get { return readonly_; }
      set
      {
        if (readonly_ != value)
        {
          readonly_ = value;
          RaisePropertyChanged("IsReadOnly");
        }
      }
    }

    /// <summary>
    /// The ProjectManager has an instance of DistillerData, containing details of the settings with which the Mascot search was done, and the location of important files on the Mascot server
    /// </summary>
    /// <value>
    /// The distiller data.
    /// </value>
    public DistillerData2 DistillerData
    {
      get { return distillerData_; }
      set
      {
        if (distillerData_ != value)
        {
          distillerData_ = value;
          // Each new DistillerData takes the current schema directory. A null value would throw
          // here.
          distillerData_.SetXmlSchemaDirectory(XmlSchemaPath);
          RaisePropertyChanged("DistillerData");
        }
      }
    }

    /// <summary>
    /// The ProjectManager has an instance of MascotSearchDisplaySettings, containing details of the default display settings if search results are imported; this is based on the instance of MascotConfigFiles.
    /// </summary>
    /// <value>
    /// The default search display settings.
    /// </value>
    public MascotSearchDisplaySettings DefaultSearchDisplaySettings
    {
      get
      {
        if (searchDisplaySettings_ == null)
        {
          if (DistillerData != null)
          {
            // The import options take priority, then the loaded search, then the dat files from
            // DistillerData and the configuration files, and finally the defaults.
            if (DistillerData.MascotSearchPrefs.ImportOptions != null)
            {
              searchDisplaySettings_ = null;
              if (DistillerData.getDatfile() != null)
              {
                searchDisplaySettings_ = new MascotSearchDisplaySettings(DistillerData.getDatfile());
              }
              else
              {
                searchDisplaySettings_ = new MascotSearchDisplaySettings();
              }
              searchDisplaySettings_.UpdateSettings(DistillerData.MascotSearchPrefs.ImportOptions);
            }
            else if (DistillerData.getSearch(DistillerData.getLoadedSearchIndex()) != null)
            {
              searchDisplaySettings_ = new MascotSearchDisplaySettings(DistillerData.getSearch(DistillerData.getLoadedSearchIndex()), DistillerData.getDatfile());
            }
            else if (DistillerData.getDatfile() != null)
            {
              searchDisplaySettings_ = new MascotSearchDisplaySettings(DistillerData.getDatfile());
            }
            else if (MascotConfigFiles != null && MascotConfigFiles.DatFile != null)
            {
              searchDisplaySettings_ = new MascotSearchDisplaySettings(MascotConfigFiles.DatFile);
            }
            else
            {
              searchDisplaySettings_ = new MascotSearchDisplaySettings();
            }
          }
          else if (MascotConfigFiles != null && MascotConfigFiles.DatFile != null)
          {
            searchDisplaySettings_ = new MascotSearchDisplaySettings(MascotConfigFiles.DatFile);
          }
          else
          {
            searchDisplaySettings_ = new MascotSearchDisplaySettings();
          }
        }
        return searchDisplaySettings_;
      }
      set { searchDisplaySettings_ = value; }
    }

    /// <summary>
    /// The Mascot server to use when retrieving server files and if they are not already in the cache
    /// </summary>
    /// <value>
    /// The mascot server.
    /// </value>
    public MascotServer MascotServer
    {
      get { return DistillerData.DefaultMascotServer; }
      set
      {
        if (value != null)
        {
          DistillerData.MascotServers.SetDefaultServer(value);
        }
      }
    }

    /// <summary>
    /// The Mascot configuration files - the datfile and taxonomy files used to interpret the loaded Mascot results, and, if necessary, to automatically add settings to LFQ quantifaction instances
    /// </summary>
    /// <value>
    /// The mascot configuration files.
    /// </value>
    public MascotConfigFiles MascotConfigFiles
    {
      get
      {
        if (mascotConfigurationFiles_ == null)
        {
          // The preference configuration files are reused only when the preference server matches
          // the current server, ignoring the CGI part, and is set to use a server.
          if (MascotServer != null && PurifierApiEnvironment.RSTPreferences != null && PurifierApiEnvironment.RSTPreferences.DefaultMascotServer != null && PurifierApiEnvironment.RSTPreferences.DefaultMascotServer.ServerWithoutCGI().EqualsIgnoreCase(MascotServer.ServerWithoutCGI()) && PurifierApiEnvironment.RSTPreferences.DefaultMascotServer.ConfigFiles != null && PurifierApiEnvironment.RSTPreferences.DefaultMascotServer.ConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.ServerNotUsed)
          {
            mascotConfigurationFiles_ = new MascotConfigFiles(DistillerData, PurifierApiEnvironment.RSTPreferences.DefaultMascotServer.ConfigFiles);
            mascotConfigurationFiles_.ProjectManager = this;
            MascotServer.ConfigFiles = mascotConfigurationFiles_;
          }
          else
          {
            mascotConfigurationFiles_ = new MascotConfigFiles(this);
          }
          mascotConfigurationFiles_.setLoggingMonitor(getLoggingMonitor());
          try
          {
            // Login failures are ignored, so that the configuration files are still returned
            // offline.
            LoginToMascotServer();
          }
          catch (Exception)
          {
          }
        }
        return mascotConfigurationFiles_;
      }
      set
      {
        mascotConfigurationFiles_ = value;
      }
    }

    /// <summary>
    /// Whether there is any data in the DistillerData property
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is mascot configuration files set; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsMascotConfigFilesSet
    {
      get
      {
        return mascotConfigurationFiles_ != null;
      }
    }

    /// <summary>
    /// The ProjectManager progress pump to update with progress for any calls on this ProjectManager instance
    /// </summary>
    /// <value>
    /// The progress pump.
    /// </value>
    public PurifierProgressPump ProgressPump
    {
      get
      {
        if (progressPump_ == null)
        {
          return PurifierProgressPump.GetDefaultProgressPump();
        }
        return progressPump_;
      }
      set { progressPump_ = value; }
    }

    /// <summary>
    /// The custom Progress Monitor, if one has been created; otherwise, null
    /// </summary>
    /// <value>
    /// The MDRO progress monitor.
    /// </value>
    public Monitor MdroProgressMonitor
    {
      get
      {
        return MdroCompositeMonitor.ProgressMonitor;
      }
    }

    /// <summary>
    /// The custom Log Monitor, if one has been created; otherwise, null
    /// </summary>
    /// <value>
    /// The MDRO log monitor.
    /// </value>
    public Monitor MdroLogMonitor
    {
      get
      {
        if (MdroCompositeMonitor.LogMonitor != null)
        {
          // The log mask is refreshed from the environment each time this property is read.
          MdroCompositeMonitor.LogMonitor.LogMask = PurifierApiEnvironment.LoggingMonitor.getLogMask((uint)ms_loggingmonitor.Level_e.progress);
        }
        return MdroCompositeMonitor.LogMonitor;
      }
    }

    /// <summary>
    /// The MDRO project manager (for ISource MDRO wrapping purpose)
    /// </summary>
    internal MDROProjectManager MDROProjectManager
    {
      get { return mdroProjectManager_; }
    }

    /// <summary>
    /// The Distiller instance that can be used for searching Mascot, importing spectra and filtering peak lists
    /// </summary>
    /// <value>
    /// The Distiller.
    /// </value>
    public Distiller Distiller
    {
      get
      {
        if (distiller_ == null)
        {
          distiller_ = MdroEnvironment.GetMdroEnvironment().CreateDistiller();
          if (MdroCompositeMonitor != null)
          {
            if (MdroCompositeMonitor.LogMonitor != null)
            {
              distiller_.LogMonitor = MdroCompositeMonitor.LogMonitor;
            }
            if (MdroCompositeMonitor.ProgressMonitor != null)
            {
              distiller_.ProgressMonitor = MdroCompositeMonitor.ProgressMonitor;
            }
          }
          // The Distiller takes processing options from the multiproject if there is one,
          // otherwise from the first subproject that has an MDRO project.
          if (Projects.Count > 0)
          {
            if (Multiproject != null && Multiproject.MdroProject != null)
            {
              IMDROProjectIOStream stream = Multiproject.MdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmProcOpts, Type.Missing);
              ProcessingOptions options = new ProcessingOptions();
              options.LoadFromStream(stream, Type.Missing);
              // modify copy of processing options
              options.EnsureIonMobilityGroupingTol(0.026);
              stream.Close();
              distiller_.ProcessingOptions = options;
              PurifierApiEnvironment.LoggingMonitor.LogMessage("Taken proc opts from Multiproject", ms_loggingmonitor.Source_e.purifier_api, ms_loggingmonitor.Level_e.progress, 263068);
            }
            else
            {
              for (Int32 i = 0; i < Projects.Count; i++)
              {
                if (Projects[i].MdroProject != null)
                {
                  IMDROProjectIOStream stream = Projects[i].MdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmProcOpts, Type.Missing);
                  ProcessingOptions options = new ProcessingOptions();
                  options.LoadFromStream(stream, Type.Missing);
                  // modify copy of processing options
                  options.EnsureIonMobilityGroupingTol(0.026);
                  stream.Close();
                  distiller_.ProcessingOptions = options;
                  break;
                }
              }
            }
          }
        }
        return distiller_;
      }
    }

    /// <summary>
    /// The digest manager used by Purifier when decoy searching
    /// </summary>
    /// <value>
    /// The digest manager.
    /// </value>
    public DigestManager DigestManager
    {
      get
      {
        if (digestManager_ == null)
        {
          digestManager_ = new DigestManager();
        }
        return digestManager_;
      }
      private set { digestManager_ = value; }
    }

    /// <summary>
    /// The fragmentation manager used by Purifier when performing QA on results
    /// </summary>
    /// <value>
    /// The fragmentation manager.
    /// </value>
    public FragmentationManager FragmentationManager
    {
      get
      {
        if (fragManager_ == null)
        {
          fragManager_ = new FragmentationManager();
        }
        return fragManager_;
      }
    }

    /// <summary>
    /// Gets the DeNovo searches contained in the current Distiller project
    /// </summary>
    /// <value>
    /// The de novo searches.
    /// </value>
    public ReadOnlyCollection<DeNovoSearch> DenovoSearches
    {
      get
      {
        List<DeNovoSearch> searches = new List<DeNovoSearch>();
        foreach (Project project in Projects)
        {
          if (project.HasDenovoSearchResults)
          {
            searches.Add(project.DenovoSearch);
          }
        }
        return new ReadOnlyCollection<DeNovoSearch>(searches);
      }
    }

    /// <summary>
    /// Clears the mascot configuration files.
    /// </summary>
    /// <exclude />
    public void ClearMascotConfigFiles()
    {
      if (IsMascotConfigFilesSet)
      {
        MascotConfigFiles = null;
      }
    }

    /// <summary>
    /// Resumptions the project manager after a new project pair has been defined in GUI. Searches and project subprojects are now read from the specified existing project file.
    /// </summary>
    /// <returns></returns>
    public Boolean ContinueLoading()
    {
      if (!IsLoaded)
      {
        // Searches are loaded only once, and only for an existing file that has not been fully
        // loaded and has no errors.
        if (IsExistingProjectFile && !bExistingProjectFullyLoaded_ && IsValid)
        {
          loadSearches();
        }
        IsLoaded = true;
      }
      return IsValid;
    }

    /// <summary>
    /// Unloads the project manager.
    /// </summary>
    public void Unload()
    {
      if (IsLoaded)
      {
        foreach (Project project in projects_)
        {
          project.Unload();
        }
        foreach (Search search in Searches)
        {
          if (search.QuantitationResults != null)
          {
            search.QuantitationResults.Unload(false);
          }
          search.Unload(false);
        }
        if (masterProjectStream_ != null)
        {
          try
          {
            masterProjectStream_.Close();
          }
          catch (Exception)
          { }
        }
        if (Multiproject != null && Multiproject.MdroProject != null)
        {
          Multiproject.MdroProject.Close();
        }
        IsLoaded = false;
      }
    }

    /// <summary>
    /// Marks the selected peaklists for deletion (see SaveAs method)
    /// </summary>
    /// <param name="deleteSequenceTags">if set to <c>true</c> [delete sequence tags].</param>
    public void DeleteSearches(Boolean deleteSequenceTags = true)
    {
      Boolean searchChanged = false;
      Boolean tagChanged = false;
      Boolean denovoChanged = false;
      Boolean ms1QuantitationCleared = false;

      foreach (Project project in Projects)
      {
        if (project.HasDenovoSearchResults)
        {
          project.DenovoSearch.IsDelete = true;
          project.DenovoSearch.Unload();
          denovoChanged = true;
        }
        // The non-short-circuit & evaluates both flags, with the same result as &&.
        if (project.HasSequenceTags & deleteSequenceTags)
        {
          project.SequenceTags.Clear();
          tagChanged = true;
        }
        if (project.HasSubSearches)
        {
          foreach (string taskid in project.GetSubSearchTaskIds())
          {
            project.GetSubSearch(taskid).IsDelete = true;
            project.GetSubSearch(taskid).Unload(false);
            searchChanged = true;
          }
        }
        // DeleteAllSearches is called on every project, including those that have no subsearches.
        project.PurifierSearchStatusList.DeleteAllSearches();
      }

      foreach (Search search in Searches)
      {
        if (search.QuantitationResults != null)
        {
          if (search.QuantitationResults.IsMS1Quantitation)
          {
            search.QuantitationResults.IsDelete = true;
            ms1QuantitationCleared = true;
          }
          search.QuantitationResults.Unload(true);
        }
        search.IsDelete = true;
        search.Unload(false);
        searchChanged = true;
      }
      if (IsIndependentMultifile && Multiproject.DistillerMasterProject.getNumSearches() > 0)
      {
        (Multiproject.DistillerMasterProject as PurifierMasterProject).DeleteSearches();
      }

      if (searchChanged)
      {
        RaisePropertyChanged("Searches");
      }
      if (tagChanged)
      {
        RaisePropertyChanged("Tags");
      }
      if (denovoChanged)
      {
        RaisePropertyChanged("Denovo");
      }
      if (ms1QuantitationCleared)
      {
        RaisePropertyChanged("Quantitation");
      }
    }

    /// <summary>
    /// Marks the peak lists for deletion when the project is saved
    /// </summary>
    /// <remarks>
    /// Also unloads and removes any MS1 quantitation results, since deleting
    /// peak lists without deleting the quantitation results will cause problems later on.
    /// 'Normal' Mascot search results are unloaded but kept.
    /// As described elsewhere, deletion is deferred until the project is saved, but the
    /// peaklists no longer exist within the Purifier object after this call.
    /// </remarks>
    public void DeletePeakLists()
    {
      if (HasPeakLists)
      {
        foreach (Project project in Projects)
        {
          project.DeletePeakLists();
        }
        foreach (Search search in Searches)
        {
          if (search.QuantitationResults != null)
          {
            if (search.QuantitationResults.IsMS1Quantitation)
            {
              search.QuantitationResults.IsDelete = true;
            }
            search.QuantitationResults.Unload(true);
          }
          search.IsDelete = true;
          search.Unload(false);
        }
        if (IsIndependentMultifile)
        {
          PurifierMasterProject masterProject = this.GetMasterProject();
          if (masterProject != null && masterProject.getNumActiveSearches() > 0)
          {
            // Master searches are numbered 1..getNumSearches.
            for (Int32 i = 1; i <= masterProject.getNumSearches(); i++)
            {
              PurifierMasterSearch masterSearch = masterProject.GetMasterSearch(i);
              if (masterSearch != null && !masterSearch.IsDelete)
              {
                masterSearch.IsDelete = true;
              }
            }
          }
        }
        RaisePropertyChanged("PeakLists");
      }
    }

    /// <summary>
    /// Sets the DistillerData instance for this ProjectManager
    /// </summary>
    /// <param name="dd">The dd.</param>
    public void SetDistillerData(DistillerData2 dd)
    {
      DistillerData = dd;
    }

    /// <summary>
    /// Logs in to the default Mascot server.
    /// </summary>
    /// <returns></returns>
    public ms_http_client.LoginResultCode LoginToMascotServer()
    {
      return DistillerData.MascotServers.GetDefaultServer().LoginToServer();
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(Boolean disposing)
    {
      try
      {
        // Errors from Unload are ignored so that disposal still goes ahead.
        if (IsLoaded)
        {
          Unload();
        }
      }
      catch
      {
      }
      try
      {
        if (disposing)
        {
          foreach (Search search in Searches)
          {
            if (search != null)
            {
              ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, String.Format("search {0}", search.Title));
              search.Dispose();
            }
          }
          if (multiproject_ != null)
          {
            ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, "Multiproject");
            multiproject_.Dispose();
            multiproject_ = null;
          }
          if (Projects != null)
          {
            foreach (Project project in Projects)
            {
              if (project != null)
              {
                ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, String.Format("project {0}", project.Title));
                project.Dispose();
              }
            }
            projects_ = null;
          }
          if (distillerData_ != null)
          {
            ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, "DistillerData");
            distillerData_.Dispose();
            distillerData_ = null;
          }
          if (mascotConfigurationFiles_ != null)
          {
            ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, "Mascot Configuration Files");
            mascotConfigurationFiles_.Dispose();
            mascotConfigurationFiles_ = null;
          }
          if (TemporaryFiles.Count > 0)
          {
            ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, "Temporary files");

            foreach (String filename in TemporaryFiles)
            {
              if (File.Exists(filename))
              {
                try
                {
                  File.Delete(filename);
                }
                catch (Exception ex)
                {
                  PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.purifier_api, false);
                  // A file that cannot be deleted is passed to the environment to be removed
                  // later.
                  PurifierApiEnvironment.RegisterTemporaryFileForDeletion(filename);
                }
              }
            }
          }
        }
        if (masterProjectStream_ != null)
        {
          ErrorCodes_e.DB3_DISPOSING.LogMessage(ms_loggingmonitor.Source_e.purifier_api, "MasterProjectStream");

          masterProjectStream_.Close();
          masterProjectStream_ = null;
        }
        if (MDROProjectManager != null)
        {
          mdroProjectManager_ = null;
        }
        SaveAsHandler = null;
        PropertyChanged = null;
      }
      catch (Exception ex)
      {
        PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.purifier_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
      }
    }
    #endregion

    /// <summary>
    /// Gets the search with the corresponding task ID
    /// </summary>
    /// <param name="taskid">The taskid.</param>
    /// <returns></returns>
    public Search GetSearch(String taskid)
    {
      if (searchList_ == null)
      {
        searchList_ = new List<Search>();
      }
      // The task id comparison is exact and case-sensitive. The first match is returned, or null.
      return searchList_.Where(s => s.TaskId.Equals(taskid)).FirstOrDefault();
    }

    /// <summary>
    /// Deleting this search will mark it for removal, and remove all the corresponding subsearch entries
    /// </summary>
    /// <param name="search">The search.</param>
    /// <returns></returns>
    public Boolean DeleteSearch(PurifierMasterSearch search)
    {
      // This returns false if the search is not the master project's own entry for its id, or is
      // already marked for deletion.
      if (IsIndependentMultifile && !search.IsDelete)
      {
        PurifierMasterProject project = Multiproject.DistillerMasterProject as PurifierMasterProject;
        if (project.getSearchById(search.getId()) != search)
        {
          return false;
        }
        search.IsDelete = true;
        // Subsearches are 1-based.
        for (Int32 i = 1; i <= search.getNumSubsearches(); i++)
        {
          DeleteSearch(search.getSubsearch(i).getTaskId());
        }
        foreach (Search s in Searches)
        {
          if (s.MasterSearch == search)
          {
            s.Unload(false);
            s.IsDelete = true;
            break;
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Deletes the search.
    /// </summary>
    /// <param name="search">The search.</param>
    public void DeleteSearch(PurifierSearchStatus search)
    {
      DeleteSearch(search.getTaskId());
      search.SetDelete(true);
    }

    /// <summary>
    /// Deletes the search.
    /// </summary>
    /// <param name="taskid">The taskid.</param>
    public void DeleteSearch(String taskid)
    {
      Search search = GetSearch(taskid);
      if (search != null)
      {
        search.IsDelete = true;
        search.Unload(false);
      }
      if (IsIndependentMultifile)
      {
        foreach (Project project in Projects)
        {
          Search subsearch = project.GetSubSearch(taskid);
          if (subsearch != null)
          {
            subsearch.IsDelete = true;
            subsearch.Unload(false);
          }
        }
      }
    }

    /// <summary>
    /// Calculates MS1 quantitation results if possible
    /// </summary>
    /// <param name="proteinIndexes">The protein indexes.</param>
    /// <param name="quantitationResults">The quantitation results e.g different variation for TMTPro</param>
    /// <param name="taskid">The Task id of the search to use for quantitation</param>
    /// <returns>
    /// QuantlibProject.OK = success, or the loaded search uses an MS2 quantitation method
    /// QuantlibProject.USER_ACTION = not possible in this environment, or cancelled
    /// QuantlibProject.WARNING = failed; see the errors for details
    /// </returns>
    public QuantlibProject.QUANTITATE_RETURN_VAL Quantitate(PurifierNumberRanges proteinIndexes, out QuantitationData quantitationResults, long taskid = -1)
    {
      clearAllErrors();
      quantitationResults = null;

      // The comparison is with true rather than a plain test, so a null IsMDRONTA is handled the
      // same way as false.
      if (PurifierApiEnvironment.IsMDRONTA != true)
      {
        return QuantlibProject.QUANTITATE_RETURN_VAL.USER_ACTION;
      }

      // Built by plain concatenation onto the project cache path. A Title that is null or empty
      // still produces a path, ending in ".opt".
      String sOptFileName = ProjectCachePath + @"\" + Title + ".opt";
      Search search = LoadedSearch;

      // MS2 methods get their values from the search results themselves, so the call reports OK
      // without building any quantitation projects.
      if (search != null && search.QuantitationMethod != null && search.QuantitationMethod.IsMS2QuantMethod())
      {
        return QuantlibProject.QUANTITATE_RETURN_VAL.OK;
      }

      if (!PurifierApiEnvironment.IsQuantitationToolbox)
      {
        addError(ErrorCodes_e.ERR_QUANT_TOOLBOX_NOT_LICENSED);
        return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
      }

      QuantlibManager idmQuantManager;
      MascotResultOptions idmResultOptions = null;
      QuantLibLogMessagePumpImpl messagePump = new QuantLibLogMessagePumpImpl(PurifierApiEnvironment.LoggingMonitor);
      String schemaLocation = XmlSchemaPath;
      if (schemaLocation.ToLower().StartsWith("file:"))
      {
        schemaLocation = new Uri(schemaLocation).LocalPath;
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.verbose, ms_loggingmonitor.Source_e.purifier_api, 263069, "Converted XML schema path back from '" + XmlSchemaPath + "' to '" + schemaLocation + "'");
      }
      // The quantitation library is given a saved copy of the dat file at a temporary path, so it
      // never reads the original configuration file.
      TemporaryFile datFileCopy = new TemporaryFile(".tmp");
      ms_datfile datFile = new ms_datfile(MascotConfigFiles.DatFile); // Create a new, modified version of the original with the name of our temp file.
      datFile.setFileName(datFileCopy.FilePath);
      datFile.save_file();
      // This is created outside the try block. An exception thrown before the try is entered skips
      // the finally cleanup, so the manager, pump and temporary files are not released.
      idmQuantManager = new QuantlibManager(schemaLocation, ProjectCachePath);
      idmQuantManager.setLogMessagePump(messagePump);
      idmQuantManager.setLogMask((UInt32)getLoggingMonitor().getLogMask());
      idmQuantManager.setLogMask((UInt32)getLoggingMonitor().getLogMask(5u), QuantlibManager.Source_e.mascot_quant);
      idmQuantManager.setLogMask((UInt32)getLoggingMonitor().getLogMask(3u), QuantlibManager.Source_e.points_stats);
      idmQuantManager.setLogMask((UInt32)getLoggingMonitor().getLogMask(4u), QuantlibManager.Source_e.file_progress);
      try
      {
        // The stored setting is cast straight to the debug enum. If reading or converting it
        // throws, an invalid-value message is logged and quantitation continues without debug
        // options.
        idmQuantManager.setDebugOptions((QuantlibManager.DebugOptions_e)PurifierSettings.GetDefaultSettings().GetIntValue(PurifierSettings.SettingsNames_e.QuantLibFileDebugOptions, 0));
      }
      catch
      {
        try
        {
          ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.LogMessage(ms_loggingmonitor.Source_e.purifier_api, PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.QuantLibFileDebugOptions), 179);
        }
        catch
        {
        }
      }

      Int32 maxThreads = PurifierApiEnvironment.MaxThreads;
      if (IsIndependentMultifile)
      {
        // Subprojects run concurrently, so the thread budget is split between them. For example,
        // with MaxThreads = 8 and 2 concurrent subprojects, each gets 8 / 2 = 4 threads. Integer
        // division can give 0, so the result is raised to at least 1.
        Int32 numConcurrent = (Int32)idmQuantManager.getNumSubProjectsQuantitatedConcurrently();
        if (numConcurrent > maxThreads)
        {
          // This caps the concurrency at the thread budget. The else-if means the cap at the
          // project count applies only when the thread limit was not exceeded.
          idmQuantManager.setNumSubProjectsQuantitatedConcurrently((UInt32)maxThreads);
        }
        else if (numConcurrent > GetNumberOfProjects())
        {
          idmQuantManager.setNumSubProjectsQuantitatedConcurrently((UInt32)GetNumberOfProjects());
        }
        UInt32 threads = (UInt32)maxThreads / idmQuantManager.getNumSubProjectsQuantitatedConcurrently();
        if (threads < 1)
        {
          threads = 1;
        }
        idmQuantManager.setNumThreadsPerProject(threads);
      }
      else
      {
        idmQuantManager.setNumThreadsPerProject((UInt32)maxThreads);
      }

      // Only independent multifile projects get a master project. Every other project type
      // quantitates its single quantitation project directly.
      QuantlibMasterProject idmMasterProject = ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE ? new QuantlibMasterProject(idmQuantManager, QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE) : null;
      List<KeepAliveWrapper<QuantlibProject>> quantitationProjects = new List<KeepAliveWrapper<QuantlibProject>>();
      ms_quant_configfile quantSettings = new ms_quant_configfile();
      quantSettings.setSchemaDirectory(XmlSchemaPath);

      try
      {
        using (PurifierProgressWrapper updater = new PurifierProgressWrapper(1, "ExtractingRequiredFilesForQuantitation", true, false, ProgressPump))
        {
          updater.UpdateProgressIndeterminate(String.Empty, ProgressStatus.Running);
          if (File.Exists(sOptFileName))
          {
            File.Delete(sOptFileName);
          }

          // Create temporary options file which subsequent quantitation project information will reference
          Distiller.ProcessingOptions.SaveToFile(sOptFileName);

          // An explicit taskid replaces the loaded search only when it differs from the loaded
          // search. In a multifile project, a taskid that already belongs to the loaded master
          // search's subsearches keeps the loaded search.
          if (taskid != -1 && LoadedSearch.TaskId.ToLong(0) != taskid)
          {
            if ((ProjectType != QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE) || !LoadedSearch.GetMasterSearch().IncludesTaskid(taskid.ToString()))
            {
              foreach (Search s in Searches)
              {
                // In a multifile project the second clause depends on LoadedSearch rather than s.
                // Once it is true it matches the first search in the list.
                if (s.TaskId.ToLong(0) == taskid || (ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE && LoadedSearch.GetMasterSearch().IncludesTaskid(taskid.ToString())))
                {
                  search = s;
                  break;
                }
              }
            }
          }

          if (search != null)
          {
            if (!search.IsValid)
            {
              addError(ErrorCodes_e.ERR_SELECTED_SEARCH_INVALID, search.getLastErrorString());
              return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
            }

            // Setup quantitation result options
            idmResultOptions = new MascotResultOptionsImpl(search.SearchDisplaySettings, MascotConfigFiles.DatFile.getMascotOptions(), MascotServer);

            // Setup quantitation settings
            ms_mascotresfile resultFile = search.Mascotresfile;
            ms_quant_method searchMethod = null;
            // Updated quantitation methods can be tacked on to the result file, but need to behave slightly differently, so check the result file contains one.
            // Then select the appropriate one
            if (search.TryGetStoredUpdatedQuantitationMethod(out searchMethod))
            {
                quantSettings.appendMethod(searchMethod);
            }
            else
            {
                quantSettings.appendMethod(DistillerData.getQuantMethod() != null && DistillerData.getQuantMethod().haveName() ? DistillerData.getQuantMethod() : search.QuantitationMethod);
            }
            if (!quantSettings.isValid())
            {
              addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, resultFile.getLastErrorString(), resultFile.getLastError());
              return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
            }
            if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.verbose, ms_loggingmonitor.Source_e.purifier_api))
            {
              string selectionString = quantSettings.getMethodByNumber(0).ToXmlString();
              ErrorCodes_e.DB1_QUANT_SETTING_USED.LogMessage(ms_loggingmonitor.Source_e.purifier_api, proteinIndexes.ToDelimitedString(","), selectionString);
            }
            if (idmMasterProject != null)
            {
              idmMasterProject.setQuantitationSettings(quantSettings.save_buffer());
              idmMasterProject.setResultOptions(idmResultOptions);
              idmMasterProject.setMascotDotDat(datFileCopy.FilePath);
            }

            // A range that covers all proteins is not checked. Any other range is validated
            // against the chosen search before use.
            if (!proteinIndexes.IsAll)
            {
              proteinIndexes.ValidateRange(search);
            }

            Int32? myrimatchQuantProject = null;
            // For replicate or average protocols in a multifile project, the active project index
            // is saved. That project's first source is reloaded after the per-project setup loop.
            if (ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE && (quantSettings.getMethodByNumber(0).IsReplicate() || quantSettings.getMethodByNumber(0).IsAverage()))
            {
              myrimatchQuantProject = this.GetActiveProjectIndex();
            }

            for (Int32 i = 0; i < Projects.Count; i++)
            {
              QuantlibQuantitationProject idmQuantitationProject = null;
              if (ProjectType == QuantlibProject.PRJ_TYPE.PRJ_SIMPLE || ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MULT_INPUT)
              {
                idmQuantitationProject = new QuantlibQuantitationProject(idmQuantManager, ProjectType);
              }
              else if (ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE)
              {
                // Each subproject is quantitated as a standalone multifile project with no
                // knowledge of later subprojects. Normalisation across subprojects is left to the
                // master project run.
                idmQuantitationProject = new QuantlibQuantitationProject(idmQuantManager, QuantlibProject.PRJ_TYPE.PRJ_MULTIFILE);        // Quantitated as a separate subproject, so it does not know about later projects and will not normalise.
                // Normalisation for the master project happens at the end, when the master project quantitation is run.
              }
              idmQuantitationProject.setMdroProcessingOptions(sOptFileName);
              idmQuantitationProject.setMascotDotDat(datFileCopy.FilePath);

              foreach (ISource source in Projects[i].Sources)
              {
                String strPath = source.Path;
                Int32 iSampleNumber = source.SampleNumber;
                Int32 iFormat = (Int32)source.Format;
                idmQuantitationProject.addRawFile(strPath, iFormat, iSampleNumber);
              }
              // ExtractedResultFilePaths is indexed by project position, so it must have one entry
              // for each project, in the same order as Projects.
              idmQuantitationProject.setSearchResultsFile(search.ExtractedResultFilePaths[i]);

              if (quantSettings.getMethodByNumber(0).IsReplicate() || quantSettings.getMethodByNumber(0).IsAverage())
              {
                IPeakListCollection5 m_idmPeakListsMetaData = null;
                // Both monitors are cleared before peak-list metadata is read for alignment.
                Projects[i].MdroDataSourceCollection.ProgressMonitor = null;
                Projects[i].MdroDataSourceCollection.LogMonitor = null;
                Boolean attemptToAlignMasterPeakList = true;
                if (quantSettings.getMethodByNumber(0).IsReplicate() && LoadedSearch.IsDynamicFieldPresent(DynamicFieldNames.SKIPLFQTIMEALIGN) && LoadedSearch.GetDynamicFieldValue<Boolean>(DynamicFieldNames.SKIPLFQTIMEALIGN))
                {
                  attemptToAlignMasterPeakList = false;
                }
                else if (IsIndependentMultifile && Projects.Count > PurifierSettings.GetDefaultSettings().GetIntValue(PurifierSettings.SettingsNames_e.LFQQuantMaxProjectsToSetPeakListsMetaData, 12))
                {
                  attemptToAlignMasterPeakList = false;
                }
                if (attemptToAlignMasterPeakList)
                {
                  // Each project gets an equal share of 100 percent, using integer division. For
                  // example, with 3 projects each share is 33, so the bar reaches 66 before the
                  // last project.
                  Int32 weightForAll = 100 / Projects.Count;
                  Int16 totalPercent = (Int16)(i * weightForAll);
                  updater.UpdateProgress(1, totalPercent, totalPercent, false, $"Preparing peaklists for {Projects[i].GetProjectSourceDisplayName(1)}", ProgressStatus.Running);
                  if (Projects[i].PeakLists.GetPeakListsMetaData(out m_idmPeakListsMetaData))
                  {
                    try
                    {
                      // The library takes the metadata as a COM IUnknown pointer. If setting it
                      // fails, the error is logged and quantitation continues without alignment
                      // metadata.
                      idmQuantitationProject.setPeakListsMetaDataCollection(Marshal.GetIUnknownForObject(m_idmPeakListsMetaData));
                    }
                    catch (Exception ex)
                    {
                      PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.purifier_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                  }
                  if (updater.IsCancelRequested())
                  {
                    return QuantlibProject.QUANTITATE_RETURN_VAL.USER_ACTION;
                  }
                }
              }
              // The wrapper keeps each COM-backed project alive until the finally block disposes
              // the list.
              quantitationProjects.Add(new KeepAliveWrapper<QuantlibProject>(idmQuantitationProject));
              if (updater.IsCancelRequested())
              {
                return QuantlibProject.QUANTITATE_RETURN_VAL.USER_ACTION;
              }
            }

            if (myrimatchQuantProject != null)
            {
              GetProject(myrimatchQuantProject.Value).Sources.First().IsLoaded = true;
            }
          }
          else
          {
            if (taskid != -1)
            {
              addError(ErrorCodes_e.ERR_TASKID_NOT_FOUND, taskid);
            }
            else
            {
              addError(ErrorCodes_e.ERR_QUANT_NO_RESULT_SELECTED);
            }
            return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
          }
        }
        // iProject is 1-based and advances in step with i. Projects[iProject - 1] and Projects[i]
        // therefore refer to the same project.
        Int32 iProject = 1;
        Int32 quantitationFilesRequired = 0;

        QuantlibProject masterQuantitationProject = idmMasterProject != null ? idmMasterProject : null;
        using (PurifierProgressWrapper updater = new PurifierProgressWrapper(1, "Preparing settings"))
        {
          Int16 percent = 0;
          // Each project adds (Int16)weight percent, with the fraction cut off. For example, with
          // 3 projects weight = 33.0, so the bar ends at 99.
          Double weight = 99.0 / quantitationProjects.Count;
          for (Int32 i = 0; i < quantitationProjects.Count; i++)
          {
            String ms1QuantitationBaseName = Projects[iProject - 1].GetMS1QuantitationFilesBaseName(search, idmResultOptions, quantSettings, proteinIndexes);
            QuantlibProject idmQuantitationProject = quantitationProjects[i].Value;
            updater.UpdateProgress(1, percent, percent, false, "Preparing settings " + Projects[i].Title, ProgressStatus.Running);
            idmQuantitationProject.setResultOptions(idmResultOptions);
            idmQuantitationProject.setQuantitationSettings(quantSettings.save_buffer());
            String cacheFilePath = Path.Combine(Projects[iProject - 1].ProjectCachePath, ms1QuantitationBaseName + ".cdb");
            String quantCacheFilePath = Path.Combine(Projects[iProject - 1].ProjectCachePath, ms1QuantitationBaseName + ".cdb.cache");
            // The .cdb and .cdb.cache files are registered as temporary files, so they are deleted
            // when this manager is disposed.
            TemporaryFiles.Add(cacheFilePath);
            TemporaryFiles.Add(quantCacheFilePath);
            idmQuantitationProject.setQuantResultsFilenames(cacheFilePath, quantCacheFilePath);
            if (idmMasterProject != null)
            {
              // In a multifile project, a subproject whose two cache files both exist is left out
              // of the master project and reused, unless the protocol is replicate. Replicate
              // subprojects are always quantitated again.
              if (File.Exists(cacheFilePath) && File.Exists(quantCacheFilePath) && quantSettings.getMethodByNumber((UInt32)0).getProtocol().getReplicate() == null)
              {
                if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.progress, ms_loggingmonitor.Source_e.purifier_api))
                {
                  ErrorCodes_e.LOG_EXISTING_MS1_QUANT_FILES.LogMessage(ms_loggingmonitor.Source_e.purifier_api, Projects[iProject - 1].Title);
                }
              }
              else
              {
                if (idmMasterProject.addSubproject((QuantlibQuantitationProject)idmQuantitationProject) == false)
                {
                  addError(ErrorCodes_e.ERR_MSQUANTLIB_FATAL_ERROR, idmQuantManager.getLastErrorString(), idmQuantManager.getLastError());
                  return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
                }
                quantitationFilesRequired++;
              }
            }
            else
            {
              if (File.Exists(cacheFilePath) && File.Exists(quantCacheFilePath))
              {
                ErrorCodes_e.LOG_EXISTING_MS1_QUANT_FILES.LogMessage(ms_loggingmonitor.Source_e.purifier_api, Projects[iProject - 1].Title);
              }
              else
              {
                quantitationFilesRequired++;
              }
            }

            // When there is no master project, the first quantitation project serves as the
            // master. Only that project is run.
            if (masterQuantitationProject == null)
            {
              masterQuantitationProject = idmQuantitationProject;
            }

            iProject++;

            if (updater.IsCancelRequested())
            {
              return QuantlibProject.QUANTITATE_RETURN_VAL.USER_ACTION;
            }
            percent += (Int16)weight;
            updater.UpdateProgress(1, percent, percent, false, $"Preparing settings for {Projects[i].Title}", ProgressStatus.Running);
          }
        }

        QuantlibProject.QUANTITATE_RETURN_VAL retVal = QuantlibProject.QUANTITATE_RETURN_VAL.OK;
        // When every cache file already exists, the run is skipped and the results are loaded from
        // the existing files.
        if (quantitationFilesRequired > 0)
        {
          String existingResultsFilePath, existingResultsCacheFilePath, modifiedExclusions;
          Boolean modifiedSkipLFQMetadataAlignment;
          if (LoadedSearch.GetExistingQuantDetails(out existingResultsFilePath, out existingResultsCacheFilePath, out modifiedExclusions, out modifiedSkipLFQMetadataAlignment))
          {
            // check if search had quantitation cached; if so, write quantitation results details
            if (idmMasterProject != null)
            {
              idmMasterProject.setSkipLFQTimeAlignment(modifiedSkipLFQMetadataAlignment);
            }
            // Existing result details are passed on unless the loaded search has quantitation
            // results with WasLoaded equal to false.
            if (LoadedSearch.QuantitationResults == null || LoadedSearch.QuantitationResults.WasLoaded != false)
            {
              if (quantitationProjects.Count > 1)
              {
                for (Int32 i = 0; i < quantitationProjects.Count; i++)
                {
                  // Subsearch task ids and GetProject are 1-based, so i + 1 lines up with the
                  // 0-based project list.
                  String subSearchTaskId = LoadedSearch.GetTaskId(i + 1);
                  QuantlibProject qp = quantitationProjects[i].Value;
                  String existingCDBFilePath, existingCDBCacheFilePath;
                  if ((GetProject(i + 1) as Project).GetSubSearch(subSearchTaskId).QuantitationResults.GetQuantitationResultFiles(out existingCDBFilePath, out existingCDBCacheFilePath))
                  {
                    ErrorCodes_e.LOG_SETTING_EXISTING_RESULTS.LogMessage(ms_loggingmonitor.Source_e.purifier_api, existingCDBFilePath, existingCDBCacheFilePath, Projects[i].Title);
                    qp.setExistingResultsDetails(existingCDBFilePath, existingCDBCacheFilePath, modifiedExclusions);
                  }
                }
              }
              else
              {
                ErrorCodes_e.LOG_SETTING_EXISTING_RESULTS.LogMessage(ms_loggingmonitor.Source_e.purifier_api, existingResultsFilePath, existingResultsCacheFilePath, Title);
                masterQuantitationProject.setExistingResultsDetails(existingResultsFilePath, existingResultsCacheFilePath, modifiedExclusions);
              }
            }
          }

          if (retVal != QuantlibProject.QUANTITATE_RETURN_VAL.WARNING)
          {
            if (ProjectType == QuantlibProject.PRJ_TYPE.PRJ_3PROJFILE)
            {
              IEnumerable<QuantlibProject> projects = quantitationProjects.Where(p => p.Value != idmMasterProject).Select(p => p.Value);
              retVal = masterQuantitationProject.RunQuantitation(proteinIndexes, search, projects, quantSettings);
            }
            else
            {
              retVal = masterQuantitationProject.RunQuantitation(proteinIndexes, search, null, null);
            }
          }
        }

        if (retVal == QuantlibProject.QUANTITATE_RETURN_VAL.USER_ACTION)
        {
          idmQuantManager.removeLogMessagePump();
          return retVal;
        }
        else if (retVal == QuantlibProject.QUANTITATE_RETURN_VAL.WARNING)
        {
          addError(ErrorCodes_e.ERR_MSQUANTLIB_FATAL_ERROR, idmQuantManager.getLastErrorString(), idmQuantManager.getLastError());
          idmQuantManager.removeLogMessagePump();
          return retVal;
        }

        // The boolean argument is true only when every project was quantitated again, not partly
        // read back from cache.
        quantitationResults = QuantitationData.LoadMS1QuantitationResults(LoadedSearch, quantSettings, masterQuantitationProject, quantitationFilesRequired == quantitationProjects.Count, proteinIndexes, quantitationProjects.Select(w => w.Value).ToArray());

        // quantitationResults is dereferenced here before the null test that follows.
        if (quantitationResults.MS1QuantitationResults.getNumMatches() == 0)
        {
          addError(ErrorCodes_e.ERR_MSQUANTLIB_WARNING, idmQuantManager.getLastErrorString());
        }

        if (quantitationResults != null && quantitationResults.Loaded && quantitationResults.IsValid && quantitationResults.IsMS1Quantitation && quantitationResults.MS1QuantitationResults.isDataCached(ms_ms1quantitation.MS1QUANT_BUGFIX_NUM.MS1QUANT_BUGFIX_REPLICATE_HIGH_MS1_ERRORS) && quantitationResults.MS1QuantitationResults.getQuantitationMethod().HaveNormalisationMethod() && ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.verbose, ms_loggingmonitor.Source_e.purifier_api))
        {
          foreach (String ratiosName in quantitationResults.GetRatioNames())
          {
            ErrorCodes_e.DB1_RATIO_NORMALISATION_BASE.LogMessage(ms_loggingmonitor.Source_e.purifier_api, ratiosName, quantitationResults.MS1QuantitationResults.getPeptideRatioNormalisationBase(ratiosName));
          }
        }

        if (idmMasterProject != null)
        {
          // The master project is added to the keep-alive list only after loading, which stops it
          // being collected while the results still refer to it.
          GC.KeepAlive(idmMasterProject);
          quantitationProjects.Add(new KeepAliveWrapper<QuantlibProject>(idmMasterProject));
        }
        GC.KeepAlive(idmResultOptions);
        GC.KeepAlive(messagePump);
        GC.KeepAlive(idmQuantManager);
        // If there is no master project, this disposes the first quantitation project. The finally
        // block later disposes it again through its wrapper.
        masterQuantitationProject.Dispose();
        masterQuantitationProject = null;
        return QuantlibProject.QUANTITATE_RETURN_VAL.OK;
      }
      catch (Exception e)
      {
        // Any unexpected exception marks the whole manager invalid, not only this quantitation
        // call.
        IsValid = false;
        addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
        getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.purifier_api, e.HResult, e.StackTrace);
        return QuantlibProject.QUANTITATE_RETURN_VAL.WARNING;
      }
      finally
      {
        if (idmQuantManager != null)
        {
          idmQuantManager.removeLogMessagePump();
          GC.KeepAlive(idmQuantManager);
        }
        if (messagePump != null)
        {
          GC.KeepAlive(messagePump);
        }
        foreach (KeepAliveWrapper<QuantlibProject> item in quantitationProjects)
        {
          item.Dispose();
        }
        if (!sOptFileName.IsNullOrWhiteSpace())
        {
          // The .opt file is registered for deletion by the environment rather than deleted
          // immediately.
          PurifierApiEnvironment.RegisterTemporaryFileForDeletion(sOptFileName);
        }
        if (idmMasterProject != null)
        {
          idmMasterProject.Dispose();
          idmMasterProject = null;
        }
        if (idmQuantManager != null)
        {
          idmQuantManager.Dispose();
          idmQuantManager = null;
        }
        if (idmResultOptions != null)
        {
          idmResultOptions.Dispose();
          idmResultOptions = null;
        }
        if (messagePump != null)
        {
          messagePump.Dispose();
          messagePump = null;
        }
      }
    }

    /// <summary>
    /// Exports all MDRO De Novo search results to a CSV for a project
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="projectIndex">Index of the project.</param>
    /// <returns></returns>
    public Boolean ExportDeNovoCSV(String file, Int32 projectIndex = 0)
    {
      using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
      {
        return ExportDeNovoCSV(sw, projectIndex);
      }
    }

    /// <summary>
    /// Exports all De Novo search results to a stream writer
    /// </summary>
    /// <param name="csv">The CSV.</param>
    /// <param name="projectIndex">Index of the project.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentOutOfRangeException">projectIndex</exception>
    public Boolean ExportDeNovoCSV(System.IO.StreamWriter csv, Int32 projectIndex = 0)
    {
      Int32 numSearches = 0;
      // projectIndex is 1-based, and only independent multifile projects check it. In other
      // project types a nonzero value is ignored and every project is exported.
      if (IsIndependentMultifile && projectIndex != 0)
      {
        if (projectIndex < 1 || projectIndex > GetNumberOfProjects())
        {
          throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("projectIndex", projectIndex);
        }
      }
      for (Int32 i = 1; i <= GetNumberOfProjects(); i++)
      {
        if (projectIndex == 0 || !IsIndependentMultifile || i == projectIndex)
        {
          if (GetProject(i).HasDenovoSearchResults)
          {
            numSearches++;
          }
        }
      }
      if (numSearches == 0)
      {
        //Nothing to do
        return false;
      }
      try
      {
        Boolean allSuccessful = true;
        Boolean includeHeader = true;
        Int32 alreadyLoaded = 0;
        ISource firstSource = null;
        if (IsIndependentMultifile)
        {
          // Only one multifile source stays loaded. The first loaded source found is remembered so
          // it can be restored after the export. It is unloaded now unless it is the first project
          // or the requested one.
          for (Int32 i = 0; i < Projects.Count; i++)
          {
            if (Projects[i].Sources.First().IsLoaded)
            {
              firstSource = Projects[i].Sources.First();
              if (i == 0 || i + 1 == projectIndex)
              {
                break;
              }
              (firstSource as Source).SilentUnload();
              break;
            }
          }
        }
        for (Int32 i = 0; i < Projects.Count; i++)
        {
          if (projectIndex == 0 || !IsIndependentMultifile || i + 1 == projectIndex)
          {
            if (Projects[i].DenovoSearch != null && Projects[i].DenovoSearch.IsValid)
            {
              // Sources other than the remembered one are loaded silently only for their own
              // export and unloaded straight afterwards, which keeps memory down to one extra
              // source.
              if (IsIndependentMultifile && !Projects[i].Sources.First().IsLoaded && Projects[i].Sources.First() is Source)
              {
                (Projects[i].Sources.First() as Source).SilentLoad();
              }
              // The header is written only for the first exported search. The last argument asks
              // for per-project identification when more than one project is exported.
              allSuccessful = Projects[i].DenovoSearch.ExportToCSV(csv, includeHeader, (numSearches > 1));
              if (IsIndependentMultifile && Projects[i].Sources.First() != firstSource && Projects[i].Sources.First() is Source)
              {
                (Projects[i].Sources.First() as Source).SilentUnload();
              }
              if (includeHeader)
              {
                includeHeader = false;
              }
              if (!allSuccessful)
              {
                break;
              }
            }
            else
            {
              // This counts the projects in scope that have no valid de novo search. If no project
              // in the manager has one, the result is false.
              ++alreadyLoaded;
            }
          }
        }
        if (firstSource != null && !firstSource.IsLoaded)
        {
          firstSource.IsLoaded = true;
        }
        if (alreadyLoaded == Projects.Count)
        {
          allSuccessful = false;
        }
        return allSuccessful;
      }
      catch (Exception e)
      {
        addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
        return false;
      }
    }

    /// <summary>
    /// Exports the current peak lists to a file.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="options">The peak list format options.</param>
    /// <param name="projectIndex">
    /// Index of the project: 
    /// -1 to export all projects to the same peak list file.
    /// Any number greater than -1 is the index of the specific project to export.
    /// Only applicable to an Independent Multifile but esSE this will always
    /// behave as -1 even if supplied.
    /// </param>
    /// <param name="peakListIndex">
    /// Index of the peak list: 
    /// 0 to export all peak lists in the project.
    /// -1 to export merged peak list.
    /// Any number greater than 0 is the index of the specific peak list in the project to export
    /// </param>
    /// <returns></returns>
    public Boolean ExportPeakLists(String filename, PeakListFormatOptions options, Int32 projectIndex = -1, Int32 peakListIndex = 0)
    {
      long? taskId = null;
      try
      {
        Boolean mgfUserParams = false;
        Int32 numParts = 0;
        // Progress counts two parts for each exported project: writing the temporary file and
        // merging it into the target.
        if (projectIndex > -1)
        {
          numParts = 2;
        }
        else
        {
          foreach (Project project in Projects)
          {
            if (project.PeakLists != null)
            {
              numParts += 2;
            }
          }
        }
        taskId = ProgressPump.AddProgressItem(numParts, TaskNames.TASK_EXPORTPEAKLISTS, true, false, true);
        ProgressPump.UpdateProgressIndeterminate(taskId.Value, String.Empty, ProgressStatus.RunningHideCancel);
        // numPartsCompleted starts at 1, so the first update already reports 100 / numParts times
        // 1 percent.
        Int32 numPartsCompleted = 1;
        using (PeakListExportHelper helper = new PeakListExportHelper(this, filename, IsIndependentMultifile && projectIndex < 0, true, peakListIndex))
        {
          // For a combined multifile export, the current project is remembered so that its source
          // and peak lists can be reloaded once every project has been exported.
          Int32 currentProject = IsIndependentMultifile && projectIndex == -1 ? Multiproject.CurrentProjectIndex : -1;
          Boolean currentWasLoaded = IsIndependentMultifile && projectIndex == -1 && currentProject > -1 && GetProject(currentProject).PeakLists.Loaded;
          for (Int32 i = 0; i < Projects.Count; i++)
          {
            if (projectIndex > -1 && i != projectIndex)
            {
              continue;
            }
            if (!Projects[i].HasPeaklists)
            {
              numPartsCompleted += 2;
              continue;
            }
            {
              String tempFilename = GetTempFileName();
              // In a multifile export the options are copied so that per-project changes never
              // reach the caller's object.
              PeakListFormatOptions tempOptions = (IsIndependentMultifile ? (PeakListFormatOptions)options.Copy() : options);
              if (IsIndependentMultifile)
              {
                tempOptions.TitleIncludeDataSourceName = false;
                // mgfUserParams doubles as the success flag. After the first successful project,
                // the processing-options header and MGF user parameters are turned off so they are
                // not repeated in the merged file.
                if (mgfUserParams)
                {
                  tempOptions.ProcessingOptionsHeader = false;
                  tempOptions.MGFUserParams = false;
                }
                if (!Projects[i].Sources.First().IsLoaded)
                {
                  if (Projects[i].MdroDataSourceCollection.ProgressMonitor == null)
                  {
                    Projects[i].MdroDataSourceCollection.ProgressMonitor = MdroProgressMonitor;
                  }
                  using (PurifierMdroProgressPump pump = new PurifierMdroProgressPump(ProgressPump, Projects[i].MdroDataSourceCollection.ProgressMonitor, TaskNames.TASK_EXPORTPEAKLISTS, true, 1, true, false, false, false, false))
                  {
                    if (Projects[i].Sources.First() is Source)
                    {
                      (Projects[i].Sources.First() as Source).SilentLoad();
                    }
                  }
                  if (ProgressPump.WasCancelRequested(taskId.Value))
                  {
                    mgfUserParams = false;
                    break;
                  }
                }
              }
              if (!Projects[i].PeakLists.ExportPeakListFile(tempFilename, tempOptions, peakListIndex))
              {
                mgfUserParams = false;
                break;
              }
              {
                Int16 percentage = (Int16)(100.0 / numParts * numPartsCompleted);
                ++numPartsCompleted;
                ProgressPump.UpdateProgress(taskId.Value, numPartsCompleted, 0, percentage, false, "", ProgressStatus.RunningHideCancel);
              }
              if (!helper.ProcessTemporaryFile(tempFilename, i, options, taskId.Value))
              {
                mgfUserParams = false;
                break;
              }
              if (ProgressPump.WasCancelRequested(taskId.Value))
              {
                mgfUserParams = false;
                break;
              }
              if (IsIndependentMultifile && projectIndex == -1 && currentProject > -1)
              {
                // In a combined export, each project's peak lists are unloaded after merging to
                // limit memory. The current project's peak lists are restored below.
                Projects[i].PeakLists.Unload(false);
              }
              ++numPartsCompleted;
              if (!mgfUserParams)
              {
                mgfUserParams = true;
              }
            }
          }
          if (IsIndependentMultifile && currentProject > -1)
          {
            if (GetProject(currentProject).MdroDataSourceCollection.ProgressMonitor == null)
            {
              GetProject(currentProject).MdroDataSourceCollection.ProgressMonitor = MdroProgressMonitor;
            }
            if (!GetProject(currentProject).Sources.First().IsLoaded)
            {
              using (PurifierMdroProgressPump pump = new PurifierMdroProgressPump(ProgressPump, MdroProgressMonitor, TaskNames.TASK_EXPORTPEAKLISTS, true, 1, false, false, true, false, false))
              {
                GetProject(currentProject).Sources.First().IsLoaded = true;
              }
            }
            if (currentWasLoaded && !GetProject(currentProject).PeakLists.Loaded)
            {
              using (PurifierMdroProgressPump pump = new PurifierMdroProgressPump(ProgressPump, MdroProgressMonitor, TaskNames.TASK_EXPORTPEAKLISTS, true, 1, false, false, true, false, false))
              {
                GetProject(currentProject).PeakLists.LoadPeaklists();
              }
            }
          }
          ProgressPump.UpdateProgress(taskId.Value, numParts, 100, 100, false, "", ProgressStatus.Finished);
          // A false result tells the helper to stop the export. The method then returns false.
          if (!mgfUserParams)
          {
            helper.QuitExport();
          }
        }
        return mgfUserParams;
      }
      catch (Exception e)
      {
        if (taskId.HasValue)
        {
          ProgressPump.UpdateProgress(taskId.Value, 0, 0, 0, false, "", ProgressStatus.Error);
        }
        addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
        getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.purifier_ui, true);
        return false;
      }
    }

    /// <summary>
    /// Exports the current peak lists to a file using the MDRO options of the supplied formatting options.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="options">The peak list formatting options.</param>
    /// <param name="projectIndex">
    /// Index of the project: 
    /// -1 to export all projects to the same peak list file.
    /// Any number greater than -1 is the index of the specific project to export.
    /// </param>
    /// <param name="peakListIndex">
    /// Index of the peak list: 
    /// 0 to export all peak lists in the project.
    /// -1 to export merged peak list.
    /// Any number greater than 0 is the index of the specific peak list in the project to export
    /// </param>
    /// <returns></returns>
    public Boolean ExportPeakLists(String filename, PeakListFormattingOptions options, Int32 projectIndex = -1, Int32 peakListIndex = 0)
    {
      return ExportPeakLists(filename, options.MDROOptions, projectIndex, peakListIndex);
    }

    /// <summary>
    /// Exports the project peaklists to temporary files
    /// </summary>
    /// <returns>
    /// The paths of the exported temporary files; empty if any export failed.
    /// </returns>
    /// <remarks>
    /// Temporary files are exported to the project cache directory
    /// </remarks>
    /// <exclude />
    public List<String> ExportProjectPeaklists(PeakListFormatOptions options)
    {
      List<String> temporaryFiles = new List<String>();

      if (IsIndependentMultifile)
      {
        Int32 projectCount = 0;

        foreach (Project project in Projects)
        {
          String temporaryFile = GetTempFileName();

          // projectCount is the 0-based index that ExportPeakLists expects. If any project fails,
          // all files created so far are deleted and an empty list is returned.
          if (ExportPeakLists(temporaryFile, options, projectCount))
          {
            temporaryFiles.Add(temporaryFile);
          }
          else
          {
            foreach (String f in temporaryFiles)
            {
              File.Delete(f);
            }
            temporaryFiles.Clear();
            break;
          }

          projectCount++;
        }
      }
      else
      {
        // MudPit
        String temporaryFile = GetTempFileName();

        if (ExportPeakLists(temporaryFile, options))
        {
          temporaryFiles.Add(temporaryFile);
        }
      }

      return temporaryFiles;
    }

    /// <summary>
    /// Gets a reference to a temporary file.
    /// </summary>
    /// <returns>
    /// Full path to the temporary file which has been registered with the temporary files registry
    /// </returns>
    /// <exclude />
    public String GetTempFileName()
    {
      String fileName = null;
      Boolean complete = false;
      do
      {
        // Random names are tried until one is not already present in the project cache. Every name
        // returned is registered for deletion on dispose.
        fileName = Path.Combine(ProjectCachePath, Path.GetRandomFileName());
        if (!File.Exists(fileName))
        {
          complete = true;
        }
      } while (!complete);

      TemporaryFiles.Add(fileName);
      return fileName;
    }

    /// <summary>
    /// Returns the number of projects in the Purifier Project.
    /// </summary>
    /// <returns></returns>
    public Int32 GetNumberOfProjects()
    {
      if (projects_ == null)
      {
        return 0;
      }
      return projects_.Count;
    }

    /// <summary>
    /// Gets the project with a specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    public IProject GetProject(Int32 index)
    {
      // index is 1-based. Any value outside 1 to GetNumberOfProjects returns null.
      if (index >= 1 && index <= GetNumberOfProjects())
      {
        return projects_[index - 1];
      }
      return null;
    }

    /// <summary>
    /// <para>Saves the ProjectManager to a new Distiller project file.</para>
    /// </summary>
    /// <param name="targetFile">The target file.</param>
    /// <returns></returns>
    public Boolean SaveAs(String targetFile)
    {
      // Saving depends entirely on the handler that was set. If none is set, the call always fails
      // with an error.
      if (SaveAsHandler != null)
      {
        return SaveAsHandler(this, targetFile);
      }
      else
      {
        addError(ErrorCodes_e.ERR_FATAL, "Failed to save project");
        return false;
      }
    }

    /// <summary>
    /// Saves the project to a .rov file.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <param name="targetFile">The target file.</param>
    /// <returns></returns>
    internal Boolean DoSaveAsToRov(IProjectManager manager, String targetFile)
    {
      Boolean saved = false;
      try
      {
        if (PurifierApiEnvironment.IsViewerMode)
        {
          addError(ErrorCodes_e.ERR_CORE_NOT_LICENSED);
          return false;
        }
        if (IsIndependentMultifile)
        {
          saved = Multiproject.SaveAs(targetFile);
          if (!saved && IsValid)
          {
            addError(ErrorCodes_e.ERR_FATAL, "Failed to save project");
          }
        }
        else
        {
          saved = Projects[0].SaveAs(targetFile);
        }
        if (IsReadOnly && saved)
        {
          IsReadOnly = false;
        }
        return saved;
      }
      catch (Exception exc)
      {
        PurifierApiInternalException ePurifierEx = new PurifierApiInternalException(exc);
        errorHandler_.addError(ePurifierEx.ErrorCode, ePurifierEx.InnerException.Message, ePurifierEx.InnerException.GetType().Name, ePurifierEx.InnerException.HResult);
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.purifier_internal, errorHandler_.getLastError(), exc.StackTrace);
        return false;
      }
      finally
      {
        // These updates run in finally, so they happen whenever the save reports success, even
        // when the method returns early.
        if (!IsExistingProjectFile && saved)
        {
          IsExistingProjectFile = true;
        }
        if (saved)
        {
          String newTitle = Path.GetFileNameWithoutExtension(targetFile);
          if (newTitle != Title)
          {
            Title = newTitle;
            // The cache path is first set to the shared cache directory and then to a subfolder
            // named from the hash of the new file name. Each setter creates the folder if it is
            // missing or not writable.
            ProjectCachePath = Path.Combine(CacheFileDirectory, @"cache");
            if (!Directory.Exists(ProjectCachePath) || !FileUtils.HaveWriteAccessToFolder(ProjectCachePath))
            {
              FileUtils.CreateDirectory(ProjectCachePath);
            }
            ProjectCachePath = Path.Combine(ProjectCachePath, Path.GetFileName(targetFile).StringHashCode().ToString());
            RaisePropertyChanged("Title");
          }
        }
      }
    }

    /// <summary>
    /// Determines whether the specified path is a Distiller project file.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="error">The error.</param>
    /// <returns></returns>
    public static Boolean IsProjectFile(String path, ErrorHandler error = null)
    {
      return MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager().IsRovProjectFile(path, error);
    }

    /// <summary>
    /// Loads the project processing options.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static ProcessingOptions LoadProjectProcessingOptions(string path)
    {
      if (IsProjectFile(path))
      {
        return MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager().LoadProcessingOptionsFromProjectFile(path);
      }
      else return null;
    }

    /// <exclude />
    public void setLoggingMonitor(ms_loggingmonitor monitor)
    {
      errorHandler_.setLoggingMonitor(monitor);
    }

    /// <exclude />
    public ms_loggingmonitor getLoggingMonitor()
    {
      return errorHandler_.getLoggingMonitor();
    }

    /// <exclude />
    public Boolean isValid()
    {
      return errorHandler_.isValid();
    }

    /// <exclude />
    public Int32 getLastError()
    {
      return errorHandler_.getLastError();
    }

    /// <exclude />
    public String getLastErrorString()
    {
      return errorHandler_.getLastErrorString();
    }

    /// <exclude />
    public Int32 getNumberOfErrors()
    {
      return errorHandler_.getNumberOfErrors();
    }

    /// <exclude />
    public ms_loggingmonitor.Level_e getErrorSeverity(Int32 num = -1)
    {
      return errorHandler_.getErrorSeverity(num);
    }

    /// <exclude />
    public void clearAllErrors()
    {
      errorHandler_.clearAllErrors();
      valid_ = true;
    }

    /// <exclude />
    public Int32 getErrorNumber(Int32 num = -1)
    {
      return errorHandler_.getErrorNumber(num);
    }

    /// <exclude />
    public String getErrorString(Int32 num = -1)
    {
      return errorHandler_.getErrorString(num);
    }

    /// <exclude />
    public bool isCombineRepeats()
    {
      return errorHandler_.isCombineRepeats();
    }

    /// <exclude />
    public void setCombineRepeats(bool flag)
    {
      errorHandler_.setCombineRepeats(flag);
    }

    /// <exclude />
    public void addError(ErrorCodes_e ec, params object[] substitutions)
    {
      errorHandler_.addError(ec, substitutions);
    }

    /// <exclude />
    public void addError(ErrorCodes_e ec, string message)
    {
      errorHandler_.addError(ec, message);
    }

    /// <exclude />
    public void mdro_OnLogMessage(mdroLogLevel_e eSeverity, Int32 lMsgId, string sMessage, Int32 lContextId)
    {
      errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the PropertyChanged event.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <exclude />
    internal void RaisePropertyChanged(String property)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }

    /// <summary>
    /// Adds the new project.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="addToMultiproject">if set to <c>true</c> [add to multiproject].</param>
    /// <returns></returns>
    /// <exclude />
    internal Boolean AddNewProject(IProjectFileDefinition file, Boolean addToMultiproject = true)
    {
      try
      {
        if (IsIndependentMultifile)
        {
          if (projects_ == null)
          {
            projects_ = new List<IProject>();
          }
          if (file.IsRovProjectFile)
          {
            MDROProject mdroProject;
            if (file.OpenMDROProject(out mdroProject, 1))
            {
              if (!mdroProject.IsOpen)
              {
                addError(ErrorCodes_e.ERR_MDRO_OPEN_PROJECT, new String[] { file.Path });
                return false;
              }
              // The new project's index is 1-based and equals its position after it is appended.
              Int32 index = projects_.Count + 1;
              IProject project = loadSingleproject(index, mdroProject);
              if (project.IsValid)
              {
                ProcessingOptions opts;
                if (project.MdroProject.LoadProcessingOptions(out opts))
                {
                  project.ProjectProcessingOptions = opts;
                }

                // A subproject whose processing options are missing or differ from the manager's
                // takes the manager's options, so all subprojects share one set.
                if (project.ProjectProcessingOptions == null || !project.ProjectProcessingOptions.AreProcessingOptionsIdentical(this.GetProcessingOptions()))
                {
                  project.ProjectProcessingOptions = this.GetProcessingOptions() as ProcessingOptions;
                }

                projects_.Add(project);
                if (addToMultiproject)
                {
                  if (Multiproject != null)
                  {
                    Multiproject.AddNewProject(project, false);
                  }
                }
                else
                {
                  // This object is being added during opening the project to the project manager
                  // Set the sub project entity for later processing (see Multiproject.Open)
                  if (Multiproject != null && Multiproject.DistillerMasterProject != null)
                  {
                    ms_distiller_sub_project subProject = Multiproject.DistillerMasterProject.getSubproject(index);
                    if (subProject != null && subProject is PurifierSubproject)
                    {
                      (subProject as PurifierSubproject).Project = project;
                    }
                  }
                }
                return true;
              }
              else
              {
                return false;
              }
            }
            else
            {
              addError(ErrorCodes_e.ERR_MDRO_OPEN_PROJECT, new String[] { file.Path });
              return false;
            }
          }
          else
          {
            //read raw data
            List<String> dataSources = new List<string>();
            List<Int32> sampleIndexes = null;

            dataSources.Add(file.Path);
            if (file.SampleIndex.HasValue)
            {
              sampleIndexes = new List<Int32>();
              sampleIndexes.Add(file.SampleIndex.Value);
            }
            Int32 index = projects_.Count + 1;
            Project project = new Project(this, index, file.DataSourceFormat, dataSources, sampleIndexes);
            projects_.Add(project);
            if (addToMultiproject)
            {
              if (Multiproject != null)
              {
                Multiproject.AddNewProject(project);
              }
            }
            else
            {
              // This object is being added during opening the project to the project manager
              // Set the sub project entity for later processing (see Multiproject.Open)
              if (Multiproject != null && Multiproject.DistillerMasterProject != null)
              {
                ms_distiller_sub_project subProject = Multiproject.DistillerMasterProject.getSubproject(index);
                if (subProject != null && subProject is PurifierSubproject)
                {
                  (subProject as PurifierSubproject).Project = project;
                }
              }
            }
            return true;
          }
        }
        else
        {
          return false;
        }
      }
      catch (Exception exc)
      {
        PurifierApiEnvironment.LoggingMonitor.LogException(exc, ms_loggingmonitor.Source_e.purifier_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
        PurifierApiInternalException purEx = exc.ToPurifierException();
        addError(purEx.ErrorCode, purEx.Message);
        return false;
      }
    }

    /// <summary>
    /// Inserts the project.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <returns></returns>
    /// <exclude />
    /// <exception cref="System.NotImplementedException"></exception>
    internal Boolean InsertProject(IProject project)
    {
      if (IsIndependentMultifile)
      {
        if (!projects_.Contains(project))
        {
          // project.Index is 1-based. Projects after the inserted one are renumbered only when
          // their index has fallen behind their position.
          projects_.Insert(project.Index - 1, project);
          for (Int32 i = 0; i < projects_.Count; i++)
          {
            if (projects_[i].Index < i + 1)
            {
              if (projects_[i] is Project)
              {
                (projects_[i] as Project).Index = i + 1;
              }
              else
              {
                throw new NotImplementedException(String.Format("Unknown IProject implementation {0}", projects_[i].GetType().ToString()));
              }
            }
          }
          Multiproject.RestoreProject(project, project.MdroProject == null);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes the project.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <returns></returns>
    /// <exclude />
    internal Boolean RemoveProject(IProject project)
    {
      if (IsIndependentMultifile)
      {
        if (projects_.Contains(project))
        {
          // The project is removed from the multiproject first, then from the list, and the
          // remaining projects are renumbered 1..n.
          Multiproject.RemoveProject(project);
          projects_.Remove(project);
          for (Int32 i = 1; i <= projects_.Count; i++)
          {
            if (projects_[i - 1].Index != i)
            {
              (projects_[i - 1] as Project).Index = i;
            }
          }
          return true;
        }
        addError(ErrorCodes_e.ERR_FATAL, project.Title + " is not part of " + Title);
        return false;
      }
      else
      {
        addError(ErrorCodes_e.ERR_FATAL, Title + " is not an independent multifile project");
        return false;
      }
    }

    private IProject loadSingleproject(Int32 iProject, MDROProject mdroProject)
    {
      return new Project(this, iProject, mdroProject);
    }

    /// <summary>
    /// Load any subprojects defined in the MasterProject .rov file
    /// </summary>
    /// <param name="mdroProjectManager">An instance of the MDRO project manager from which .rov files will be opened</param>
    /// <returns>A list of all the subprojects open in this project manager; otherwise, null</returns>
    private List<IProject> loadProjects(MDROProjectManager mdroProjectManager)
    {
      List<IProject> projects = new List<IProject>();
      // The field is assigned before loading, so AddNewProject, called for raw subprojects,
      // appends to this same list.
      projects_ = projects;
      try
      {
        String rovFilesFolder = Path.ChangeExtension(Multiproject.MdroProject.Path, ".files");
        // Each subproject gets an equal share of 99 percent. For example, with 4 subprojects each
        // share is (Int16)24.75 = 24. If there are no subprojects, the division gives Infinity
        // before the cast.
        Int16 weightForAll = (Int16)(99.0 / Multiproject.DistillerMasterProject.getNumSubprojects());
        Int16 totalPercent = 0;
        using (PurifierProgressWrapper updater = new PurifierProgressWrapper(1, TaskNames.TASK_OPENING_SUBPROJECTS))
        {
          for (Int32 i = 1; i <= Multiproject.DistillerMasterProject.getNumSubprojects(); i++)
          {
            if (updater.IsCancelRequested())
            {
              // On cancel, every project opened so far is disposed and the method returns null.
              // The field still refers to the list that was disposed.
              foreach (IProject p in projects)
              {
                if (p is IDisposable)
                {
                  (p as IDisposable).Dispose();
                }
              }
              return null;
            }
            ms_distiller_sub_project subProject = Multiproject.DistillerMasterProject.getSubproject(i);
            if (subProject.getType() == "raw")
            {
              if (subProject is PurifierSubproject)
              {
                String path = subProject.getRawAbsolutePath();
                mdroDataSourceFormat_e format = (subProject as PurifierSubproject).RawFileFormat;
                String defdir = Directory.GetParent(this.GetProjectPath()).FullName;

                // A raw path that is missing is looked up again next to the project: first by its
                // relative path, then by its bare name, and for folder formats by its parent path.
                if (format.IsFileFolder())
                {
                  // When working with a folder we need a folder path.
                  // Sometimes paths to folders don't exist correctly (file path to a folder)
                  if (!Directory.Exists(path))
                  {
                    String newPath = Path.Combine(defdir, subProject.getRawRelativePath());
                    if (Directory.Exists(newPath))
                    {
                      path = newPath;
                    }
                    else
                    {
                      // try with just the file[folder] name.
                      newPath = Path.Combine(defdir, Path.GetFileName(path));
                      if (Directory.Exists(newPath))
                      {
                        path = newPath;
                      }
                      else
                      {
                        // try with other path
                        newPath = Path.Combine(defdir, Directory.GetParent(path).FullName);
                        if (Directory.Exists(newPath))
                        {
                          path = newPath;
                        }
                      }
                    }
                  }
                }
                else
                {
                  if (!File.Exists(path))
                  {
                    String newPath = Path.Combine(defdir, subProject.getRawRelativePath());
                    if (File.Exists(newPath))
                    {
                      path = newPath;
                    }
                    else
                    {
                      // try with just the file[folder] name.
                      newPath = Path.Combine(defdir, Path.GetFileName(path));
                      if (File.Exists(newPath))
                      {
                        path = newPath;
                      }
                    }
                  }
                }
                IProjectFileDefinition definition = IProjectManagerFactory.CreateRawFileDefinition(format, path, subProject.getRawSampleNumber());
                AddNewProject(definition, false);
              }
              totalPercent += weightForAll;
              updater.UpdateProgress(1, totalPercent, totalPercent, false, String.Empty, ProgressStatus.Running);
              continue;
            }
            // A .rov subproject is looked for first in the "<master>.files" folder, then relative
            // to the master project's folder, and finally by its bare file name in the .files
            // folder.
            String rovfile = Path.Combine(rovFilesFolder, subProject.getProjectRelativePath());
            if (getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.purifier_api))
            {
              ErrorCodes_e.DB3_SUBPROJECT_PATH.LogMessage(ms_loggingmonitor.Source_e.purifier_api, i, rovfile);
            }
            //Only fallback to multiproject path in ROV if there is an existing multiproject path in ROV
            if (!File.Exists(rovfile))
            {
              DirectoryInfo projectDir = Directory.GetParent(Multiproject.MdroProject.Path);
              rovfile = Path.Combine(projectDir.FullName, subProject.getProjectRelativePath());
              if (getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.purifier_api))
              {
                ErrorCodes_e.DB3_SUBPROJECT_PATH.LogMessage(ms_loggingmonitor.Source_e.purifier_api, i, rovfile);
              }
            }
            if (!File.Exists(rovfile))
            {
              String filename = Path.GetFileName(rovfile);
              rovfile = Path.Combine(rovFilesFolder, filename);
            }
            updater.UpdateProgress(1, totalPercent, totalPercent, false, String.Format(PurifierRes.IDS_OPENING_SUBPROJECT, Path.GetFileName(rovfile)), ProgressStatus.Running);
            if (getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.purifier_api))
            {
              ErrorCodes_e.DB3_SUBPROJECT_PATH.LogMessage(ms_loggingmonitor.Source_e.purifier_api, i, rovfile);
            }
            try
            {
              Int32 readOnly;
              // Viewer mode or a read-only manager opens every subproject read-only (1). Otherwise
              // subprojects are opened writable (0).
              if (PurifierApiEnvironment.IsViewerMode || IsReadOnly)
              {
                readOnly = 1;
              }
              else
              {
                readOnly = 0;
              }
              MDROProject mdroProject = mdroProjectManager.Open(rovfile, readOnly);
              projects.Add(loadSingleproject(i, mdroProject));

              if (subProject is PurifierSubproject)
              {
                (subProject as PurifierSubproject).Project = projects[projects.Count - 1];
                (subProject as PurifierSubproject).LoadDistillerData(mdroProject, projects[projects.Count - 1], true);
              }
              totalPercent += weightForAll;
              updater.UpdateProgress(1, totalPercent, totalPercent, false, String.Empty, ProgressStatus.Running);
            }
            catch (COMException cex)
            {
              PurifierApiInternalException exception = null;
              // This HRESULT is read as a lost project mutex when the file exists. When the file
              // is missing it is also reported as a missing subproject. Either way, loading stops
              // at this subproject.
              if (cex.HResult == -2147219396 && File.Exists(rovfile))
              {
                exception = ErrorCodes_e.ERR_MDRO_PROJECT_LOST_MUTEX.GenerateException(Path.GetFileName(rovfile));
              }
              else
              {
                exception = cex.ToPurifierException();
              }
              addError(exception.ErrorCode, exception.Message);
              getLoggingMonitor().LogException(exception, ms_loggingmonitor.Source_e.purifier_internal, true);
              if (cex.HResult == -2147219396 && !File.Exists(rovfile))
              {
                addError(ErrorCodes_e.ERR_SUBPROJECT_MISSING, rovfile, cex.Message);
              }
              break;
            }
          }
        }
      }
      catch (Exception exc)
      {
        addError(ErrorCodes_e.ERR_FATAL, exc.Message, exc.GetType().Name, exc.HResult);
      }
      return projects;
    }

    /// <summary>
    /// Load any Mascot searches contained in the .rov file
    /// </summary>
    private void loadSearches()
    {
      searches_ = new Dictionary<Int32, Search>();
      if (Multiproject != null)
      {
        PurifierMasterProject masterProject = this.GetMasterProject();
        Int32 numSearches = masterProject.getNumSearches();

        for (Int32 i = 1; i <= numSearches; i++)
        {
          ms_distiller_master_search masterSearch = masterProject.getSearch(i);
          // The master searches and the DistillerData searches are paired by the same 1-based
          // position. Duplicate master search ids keep the first search only.
          ms_distiller_data_search distillerDataSearch = DistillerData.getSearch(i);
          Int32 searchID = masterSearch.getId();
          if (!searches_.Keys.Contains(searchID))
          {
            searches_.Add(searchID, new Search(this, distillerDataSearch, masterSearch));
          }
        }
        for (Int32 i = 1; i <= masterProject.getNumSearches(); i++)
        {
          PurifierMasterSearch masterSearch = masterProject.GetMasterSearch(i);
          if (masterSearch != null)
          {
            // Subsearches are 1-based, one per project. Any subsearch missing from a project's
            // status list is added there together with a new Search.
            for (Int32 j = 1; j <= projects_.Count; j++)
            {
              PurifierSubsearch subsearch = masterSearch.GetSubSearch(j);
              if (subsearch != null && projects_[j - 1] is Project)
              {
                Project purifierProject = projects_[j - 1] as Project;
                HashSet<String> taskids = new HashSet<string>(purifierProject.GetSubSearchTaskIds());
                if (!taskids.Contains(subsearch.getTaskId()))
                {
                  purifierProject.PurifierSearchStatusList.AddSearchStatus(subsearch.getTaskId(), subsearch.getTitle(), MascotServer.URL, DateTime.Now);
                  purifierProject.PurifierSearchStatusList.getSearch(subsearch.getTaskId()).SetResultsFile(subsearch.getResultsFile());
                  MascotSearchDisplaySettings settings = new MascotSearchDisplaySettings();
                  ms_distiller_data_search ddSearch = settings.ToDistillerDataSearch(MascotServer, subsearch.getTaskId());
                  purifierProject.AddSubSearch(new Search(this, ddSearch, purifierProject.PurifierSearchStatusList.getSearch(subsearch.getTaskId())));
                }
              }
            }
          }
        }
      }
      else
      {
        // MudPit
        // No master searches, so match subsearches to master project search
        PurifierSearchStatusList statusList = Projects.First().PurifierSearchStatusList;
        Int32 numSearches = statusList.getNumSearches();
        for (Int32 i = 1; i <= numSearches; i++)
        {
          PurifierSearchStatus item = statusList.getSearch(i);
          String server1 = item.getServer();
          String server2 = MascotServer.URL;
          // The server URLs are compared case-insensitively with a trailing slash added to both. A
          // search from a different server is marked for deletion and not loaded.
          if (!server1.EndsWith(@"/"))
          {
            server1 += @"/";
          }
          if (!server2.EndsWith(@"/"))
          {
            server2 += @"/";
          }
          if (!server1.EqualsIgnoreCase(server2))
          {
            ErrorCodes_e.ERR_OLD_SEARCH_DELETED.LogMessage(ms_loggingmonitor.Source_e.purifier_api, item.getTitle(), server1, server2);
            item.SetDelete(true);
            continue;
          }
          Int32 taskNum = item.getId();
          if (!searches_.Keys.Contains(taskNum))
          {
            ms_distiller_data_search searchInfo = DistillerData.GetSearch(item.getTaskId());
            if (searchInfo != null)
            {
              searches_.Add(taskNum, new Search(this, searchInfo, item));
            }
          }
        }
      }
      // The list is rebuilt from the dictionary values, so searches added earlier through
      // AddNewSearch are replaced.
      searchList_ = new List<Search>(searches_.Values);
    }

    /// <summary>
    /// Attach event handlers for projects and searches, to propagate changes
    /// </summary>
    private void AttachPropertyChangedListeners()
    {
      if (Projects != null)
      {
        foreach (IProject project in Projects)
        {
          ((Project)project).PropertyChanged += project_PropertyChanged;
        }
      }
    }

    private void project_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("PeakLists"))
      {
        RaisePropertyChanged("PeakLists");
      }
    }

    private Task createConnectToMascotTask(CancellationToken token)
    {
      Task task = Task.Factory.StartNew(() =>
        {
          ms_http_client.LoginResultCode result = MascotServer.LoginToServer();
          if (!MascotConfigFiles.isValid())
          {
            MascotConfigFiles.clearAllErrors();
          }
        }, token);
      return task;
    }

    /// <summary>
    /// Gets the search status with the corresponding task ID
    /// </summary>
    /// <param name="taskId">The task id.</param>
    /// <returns></returns>
    public PurifierSearchStatus GetSearchStatus(String taskId)
    {
      foreach (IProject project in Projects)
      {
        PurifierSearchStatus search = (project as Project).PurifierSearchStatusList.getSearch(taskId);
        if (search != null && !search.getTaskId().IsNullOrWhiteSpace() && search.getTaskId().Equals(taskId))
        {
          return search;
        }
      }
      return null;
    }

    /// <summary>
    /// If not already marked for deletion, update the search status from response
    /// </summary>
    /// <param name="search">The search.</param>
    /// <returns></returns>
    /// <exclude />
    internal Boolean UpdateSearchStatus(ms_http_client_search search)
    {
      String taskId = search.getSearchTaskID();
      foreach (Project project in Projects)
      {
        PurifierSearchStatus status = project.PurifierSearchStatusList.getSearch(taskId);
        if (status != null && !status.getTaskId().IsNullOrWhiteSpace() && status.getTaskId().Equals(taskId))
        {
          return project.PurifierSearchStatusList.UpdateSearchStatus(search, MascotServer);
        }
      }
      return false;
    }

    /// <summary>
    /// Adds a new search.
    /// </summary>
    /// <param name="srch">The search.</param>
    /// <param name="loadSearch">if set to <c>true</c> [load search].</param>
    /// <exception cref="System.ArgumentException">srch</exception>
    public void AddNewSearch(NewSearchDetails srch, Boolean loadSearch = true)
    {
      if (!Object.ReferenceEquals(srch.ProjectManager, this))
      {
        throw new ArgumentException(ErrorCodes_e.ERR_PROJECT_MISMATCH.GetErrorString("NewSearchDetails"), "srch");
      }
      // A reconnected search with a single task id reuses the existing entry if that entry's
      // result file has not yet been downloaded. No new search is added in that case.
      if (srch.WasReconnected && this.Searches != null && this.Searches.Count > 0 && srch.GetTaskIds().Count == 1)
      {
        for (Int32 i = 0; i < this.Searches.Count; i++)
        {
          if (this.Searches[i].TaskId == srch.TaskId && !this.Searches[i].IsResultFileDownloaded)
          {
            this.Searches[i].SetNewSearchDetails(srch);
            // The non-short-circuit & still evaluates both sides. The handler is only called when
            // it is set and loading was requested.
            if (LoadNewSearchResult != null & loadSearch)
            {
              this.LoadNewSearchResult(searchList_[i]);
            }
            if (this.Searches[i].Loaded)
            {
              LoadedSearch = this.Searches[i];
            }
            RaisePropertyChanged("Searches");
            return;
          }
        }
      }
      if (newSearches_ == null)
      {
        newSearches_ = new List<NewSearchDetails>();
      }
      newSearches_.Add(srch);
      Search search = new Search(this, srch);
      if (searches_ == null)
      {
        searches_ = new Dictionary<int, Search>();
      }
      // The indexer overwrites any search with the same SearchId in the dictionary. The list,
      // however, still gains a second entry.
      searches_[search.SearchId] = search;
      if (searchList_ == null)
      {
        searchList_ = new List<Search>();
      }
      searchList_.Add(search);
      if (IsIndependentMultifile)
      {
        Multiproject.AddNewMasterSearch(search);
        // In a multifile project the master project is saved straight away so the new master
        // search is kept.
        Multiproject.AutoSaveMasterProject();
      }
      if (LoadNewSearchResult != null & loadSearch)
      {
        LoadNewSearchResult(search);
      }
      if (search.Loaded)
      {
        LoadedSearch = search;
      }
      RaisePropertyChanged("Searches");
    }

    /// <summary>
    /// Adds a new search.
    /// </summary>
    /// <param name="srch">The search.</param>
    public void AddNewSearch(Search srch)
    {
      if (srch.IsNewSearch)
      {
        if (newSearches_ == null)
        {
          newSearches_ = new List<NewSearchDetails>();
        }

        newSearches_.Add(srch.NewSearchDetails);
        if (searches_ == null)
        {
          searches_ = new Dictionary<int, Search>();
        }

        searches_[srch.SearchId] = srch;
        if (searchList_ == null)
        {
          searchList_ = new List<Search>();
        }

        searchList_.Add(srch);
      }
    }

    /// <summary>
    /// The handler for when the peaklists are loaded at the start of a major operation to guarantee they are in-memory
    /// </summary>
    /// <exclude />
    public LoadPeakListsHandler LoadPeakLists { get; set; }
    /// <summary>
    /// The handler for when a new search result is loaded, for match details to be applied to the results the Mascot server has created
    /// </summary>
    /// <exclude />
    public LoadNewSearchHandler LoadNewSearchResult { get; set; }
    #region Private and Protected members
    private HashSet<String> tempFiles_;
    /// <summary>
    /// Action to take when the Save As method is called
    /// </summary>
    /// <exclude />
    public ProjectManagerSaveAsHandler SaveAsHandler;
    private Boolean bExistingProjectFullyLoaded_;
    private Boolean valid_;
    private String xmlSchemaPath_;
    private String projectCachePath_;
    private Multiproject multiproject_;
    private Search loadedSearch_;
    private Boolean readonly_;
    private DistillerData2 distillerData_;
    private MascotSearchDisplaySettings searchDisplaySettings_;
    private MascotConfigFiles mascotConfigurationFiles_;
    private IMDROProjectIOStream masterProjectStream_;
    private MDROProjectManager mdroProjectManager_;
    private Distiller distiller_;
    private List<IProject> projects_;
    private Dictionary<Int32, Search> searches_;
    private List<Search> searchList_;
    private PurifierProgressPump progressPump_;
    private CompositeMonitor mdroCompositeMonitor_;
    private ErrorHandler errorHandler_;
    private DigestManager digestManager_;
    private FragmentationManager fragManager_;
    private List<NewSearchDetails> newSearches_;
    #endregion
  }
}

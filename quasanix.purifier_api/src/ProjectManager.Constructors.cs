using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PurifierApiExtensionMethods;
using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using mdroapi;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api.settings;

namespace quasanix.purifier_api
{
  /// <summary>
  /// The constructors of the project manager: a new project from a definition of its input files,
  /// or an existing project file opened.
  /// </summary>
  public partial class ProjectManager
  {
    /// <summary>
    /// Creates a project manager for a new project made of the files of the definition: one
    /// project holding all of them, or for an independent multifile definition one subproject per
    /// file under a master project. The preferences come from the user's settings file.
    /// </summary>
    public ProjectManager(NewProjectDefinition definition, ServerLoginCancellationToken mascotConnectCancelToken = null)
    {
      if (definition == null)
      {
        throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("definition");
      }
      initialiseMembers(definition.XmlSchemaPath, definition.Monitor);
      NewProjectDefinition = definition;
      IsExistingProjectFile = false;
      Title = definition.ProjectFilename.IsNullOrWhiteSpace() ? "Untitled" : Path.GetFileNameWithoutExtension(definition.ProjectFilename);
      initialiseProjectCachePath(definition.ProjectFilename.IsNullOrWhiteSpace() ? Title : Path.GetFileName(definition.ProjectFilename));

      DistillerData = new DistillerData2(this);
      DistillerData.ParseRSTFile(null);
      setLoginCancellationToken(mascotConnectCancelToken);

      projects_ = new List<IProject>();
      if (definition.Independent)
      {
        Multiproject = new Multiproject();
        Multiproject.LoadNewMultiproject(this);
        foreach (IProjectFileDefinition file in definition)
        {
          if (!AddNewProject(file, true))
          {
            IsValid = false;
            break;
          }
        }
      }
      else if (definition.Count == 1 && definition[0].IsRovProjectFile)
      {
        MDROProject mdroProject;
        if (definition[0].OpenMDROProject(out mdroProject, 1) && mdroProject.IsOpen)
        {
          projects_.Add(loadSingleproject(1, mdroProject));
        }
        else
        {
          addError(ErrorCodes_e.ERR_MDRO_OPEN_PROJECT, definition[0].Path);
          IsValid = false;
        }
      }
      else if (definition.Count > 0)
      {
        var formats = new List<mdroDataSourceFormat_e>();
        var rawFiles = new List<String>();
        List<Int32> sampleIndexes = definition.AnySampleIndexes ? new List<Int32>() : null;
        foreach (IProjectFileDefinition file in definition)
        {
          formats.Add(file.DataSourceFormat);
          rawFiles.Add(file.Path);
          if (sampleIndexes != null)
          {
            sampleIndexes.Add(file.SampleIndex ?? 0);
          }
        }
        projects_.Add(new Project(this, 1, formats, rawFiles, sampleIndexes));
      }

      if (Projects.Count > 0 && definition.ProcessingOptions != null)
      {
        foreach (IProject project in Projects)
        {
          project.ProjectProcessingOptions = definition.ProcessingOptions;
        }
      }

      searches_ = new Dictionary<Int32, Search>();
      searchList_ = new List<Search>();
      AttachPropertyChangedListeners();
      IsLoaded = true;
    }

    /// <summary>
    /// Opens an existing project file. A file holding a master project opens its subprojects
    /// too. With fullLoad the searches are read at once; otherwise ContinueLoading reads them.
    /// The file is opened read-only when asked or in viewer mode.
    /// </summary>
    public ProjectManager(String path, String xmlSchemaPath, CompositeMonitor monitor, Boolean fullLoad, ServerLoginCancellationToken mascotConnectCancelToken = null, Boolean readOnly = false)
    {
      if (path.IsNullOrWhiteSpace() || !File.Exists(path))
      {
        throw ErrorCodes_e.ERR_FILE_MISSING.GenerateException(path);
      }
      initialiseMembers(xmlSchemaPath, monitor);
      IsExistingProjectFile = true;
      readonly_ = readOnly;
      Title = Path.GetFileNameWithoutExtension(path);
      initialiseProjectCachePath(Path.GetFileName(path));

      Int32 flags = (readOnly || PurifierApiEnvironment.IsViewerMode) ? 1 : 0;
      mdroProjectManager_ = MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();
      MDROProject mdroProject = mdroProjectManager_.Open(path, flags);
      if (mdroProject == null || !mdroProject.IsOpen)
      {
        throw ErrorCodes_e.ERR_MDRO_OPEN_PROJECT.GenerateException(path);
      }

      DistillerData = new DistillerData2(this);
      try
      {
        masterProjectStream_ = mdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmRover);
        if (!DistillerData.loadXmlStream(XmlSchemaPath, new MdroTextStream(masterProjectStream_)))
        {
          addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, DistillerData.GetLastErrorString(), DistillerData.GetLastError());
        }
      }
      catch (COMException)
      {
        // A project without its settings stream takes the user's preferences.
        masterProjectStream_ = null;
        DistillerData.ParseRSTFile(null);
      }
      setLoginCancellationToken(mascotConnectCancelToken);

      Multiproject = Multiproject.Load(this, mdroProject);
      if (Multiproject != null && Multiproject.IsValid)
      {
        if (loadProjects(mdroProjectManager_) == null)
        {
          IsValid = false;
        }
      }
      else
      {
        Multiproject = null;
        projects_ = new List<IProject> { loadSingleproject(1, mdroProject) };
      }

      AttachPropertyChangedListeners();
      if (fullLoad && IsValid)
      {
        loadSearches();
        bExistingProjectFullyLoaded_ = true;
        IsLoaded = true;
      }
    }

    /// <summary>
    /// The raw-data engine monitors (progress and log) handed to long engine operations; made
    /// on first use when none was given at construction.
    /// </summary>
    public CompositeMonitor MdroCompositeMonitor
    {
      get
      {
        if (mdroCompositeMonitor_ == null)
        {
          mdroCompositeMonitor_ = new CompositeMonitor();
          mdroCompositeMonitor_.LogMonitor = new Monitor();
          mdroCompositeMonitor_.ProgressMonitor = new Monitor();
        }
        return mdroCompositeMonitor_;
      }
    }

    private void initialiseMembers(String xmlSchemaPath, CompositeMonitor monitor)
    {
      errorHandler_ = ErrorHandlerHelper.CreateErrorHandler();
      errorHandler_.setLoggingMonitor(PurifierApiEnvironment.LoggingMonitor);
      valid_ = true;
      XmlSchemaPath = xmlSchemaPath.IsNullOrWhiteSpace() ? PurifierApiEnvironment.XmlSchemaDirectory : xmlSchemaPath;
      mdroCompositeMonitor_ = monitor;
    }

    /// <summary>
    /// The cache folder of this project: under the shared cache directory, named from the hash of
    /// the project file name (as SaveAs names it).
    /// </summary>
    private void initialiseProjectCachePath(String fileName)
    {
      ProjectCachePath = Path.Combine(CacheFileDirectory, @"cache");
      ProjectCachePath = Path.Combine(ProjectCachePath, fileName.StringHashCode().ToString());
    }

    private void setLoginCancellationToken(ServerLoginCancellationToken token)
    {
      if (token != null && DistillerData != null && DistillerData.DefaultMascotServer != null)
      {
        DistillerData.DefaultMascotServer.LoginCancellationToken = token;
      }
    }
  }
}

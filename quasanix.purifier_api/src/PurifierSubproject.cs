  /*
   * Mirrors one opened project as a SubProject entry of a master project. The entry is filled
   * either from a live IProject (constructor, Project setter) or from a SubProject XML element
   * (ParseXML), and ToXML writes it back under the master element. Handlers on the project and on
   * the owning PurifierMasterProject keep the id, name, raw data details, peak-list flag and paths
   * current. Whenever the master project path changes, the raw and project paths are recomputed
   * relative to the master project file. LoadDistillerData reads the project's stored stream into
   * a DistillerData2 and attaches the project's searches. DatasourceParameters carries the values
   * of the SubProject's parameters element.
   */
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Xml;
  using Alphaleonis.Win32.Filesystem;
  using quasanix.msparser;
  using mdroapi;
  using PurifierApiExtensionMethods;
  using quasanix.purifier_api.distillerdata;
  using quasanix.purifier_api.errors;
  using quasanix.purifier_api.internalclasses;
  using System;
  using System.ComponentModel;
  using System.Linq;
  using quasanix.purifier_api;
  using Path = Alphaleonis.Win32.Filesystem.Path;

  namespace quasanix.purifier_api
  {
      /// <summary>
      /// Class that encapsulates the multiflex 'SubProject' object.
      /// </summary>
      public class PurifierSubproject : ms_distiller_sub_project
      {
          /// <summary>
          /// The id.
          /// </summary>
          private int id_;
          /// <summary>
          /// The type.
          /// </summary>
          private string type_;
          /// <summary>
          /// The name.
          /// </summary>
          private string name_;
          /// <summary>
          /// The raw sample number.
          /// </summary>
          private int rawSampleNumber_;
          /// <summary>
          /// The raw format.
          /// </summary>
          private int rawFormat_;
          /// <summary>
          /// The raw absolute path.
          /// </summary>
          private string rawAbsolutePath_;
          /// <summary>
          /// The raw relative path.
          /// </summary>
          private string rawRelativePath_;
          /// <summary>
          /// The project relative path.
          /// </summary>
          private string projectRelativePath_;
          /// <summary>
          /// The have peak list.
          /// </summary>
          private bool havePeakList_;
          /// <summary>
          /// The master project path.
          /// </summary>
          private string masterProjectPath_;
          /// <summary>
          /// The parameters.
          /// </summary>
          private DatasourceParameters parameters_;

          /// <summary>
          /// Replaced on each LoadDistillerData call or through DistillerPreferences, and cleared
          /// by dispose. updatePaths reads its ProjectManager to look up the project's own path.
          /// </summary>
          private DistillerData2 distillerData_;

          /// <summary>
          /// Set only by ParseXML, and only for "project" entries: it takes the file name part of
          /// ProjectPathRel so that later path updates reuse the stored file name.
          /// </summary>
          private string projectFileName_;

          /// <summary>
          /// Private, so it changes only through initialise, the master project's ProjectPath
          /// notification and MasterProjectPath itself.
          /// </summary>
          private string MasterProjectPath
          {
              get { return masterProjectPath_; }
              // Paths are recomputed only when the new value differs ignoring case, so
              // "C:\Work\m.xml" replaced by "c:\work\M.XML" keeps the current relative paths.
              set {
                  bool changed = !masterProjectPath_.EqualsIgnoreCase(value);
                  masterProjectPath_ = value;
                  if (changed)
                      updatePaths();
              }
          }

          /// <summary>
          /// Gets the project file name, falling back to the sub-project name.
          /// </summary>
          private string ProjectFileName
          {
              get
              {
                  // Falls back to the sub-project name when no file name came from XML, so a live
                  // project named "run1" yields the file "run1.rov" in updatePaths.
                  if (!projectFileName_.IsNullOrWhiteSpace())
                      return projectFileName_;
                  return getName();
              }
          }

          /// <summary>
          /// Initializes a new instance of the <see cref="PurifierSubproject"/> class.
          /// </summary>
          public PurifierSubproject() { }

          /// <summary>
          /// Initializes a new instance of the <see cref="PurifierSubproject"/> class.
          /// </summary>
          /// <param name="project">
          /// The project.
          /// </param>
          /// <param name="raw">
          /// raw file.
          /// </param>
          public PurifierSubproject(IProject project, bool raw)
          {
              // The type is set before initialise and decides whether ToXML writes ProjectPathRel
              // and subProjectName, which are written only for "project".
              type_ = raw ? @"raw" : @"project";

              initialise(project);
          }

          internal IProject Project
          {
              // A null project is ignored. Any other project re-reads every field from it, just as
              // the constructor does.
              set
              {
                  if (value != null)
                      initialise(value);
              }
          }

          /// <summary>
          /// Gets the parameters.
          /// </summary>
          public DatasourceParameters Parameters { get { return parameters_; } }

          /// <summary>
          /// Gets or sets the distiller interface.
          /// </summary>
          public DistillerData2 DistillerPreferences {
              get { return distillerData_; }
              internal set {
                  distillerData_ = value;
              }
          }
          /// <summary>
          /// Gets or sets the raw file format, mdro data source type.
          /// </summary>
          public mdroDataSourceFormat_e RawFileFormat
          {
              // Casts the stored integer back to the enum. The value originally came from the
              // first data source spec's Format, or from the RawFormat attribute.
              get { return (mdroDataSourceFormat_e)getRawFormat(); }
          }

          /// <summary>
          /// The release unmanaged resources.
          /// </summary>
          public override void Dispose()
          {
              // Drops the parameters and distiller data references after the base class has
              // released its own resources.
              base.Dispose();
              dispose(true);
          }

          /// <summary>
          /// Gets whether peak list is present.
          /// </summary>
          /// <returns></returns>
          public override bool getHavePeakList() { return havePeakList_; }

          /// <summary>
          /// Gets the Id.
          /// </summary>
          /// <returns></returns>
          public override int getId() { return id_; }

          /// <summary>
          /// Gets the name.
          /// </summary>
          /// <returns></returns>
          public override string getName() { return name_; }

          /// <summary>
          /// Gets the project relative path.
          /// </summary>
          /// <returns></returns>
          public override string getProjectRelativePath() { return projectRelativePath_; }

          /// <summary>
          /// Gets the raw absolute path.
          /// </summary>
          /// <returns></returns>
          public override string getRawAbsolutePath() { return rawAbsolutePath_; }

          /// <summary>
          /// Gets the raw sample format.
          /// </summary>
          /// <returns></returns>
          public override int getRawFormat() { return rawFormat_; }

          /// <summary>
          /// Gets the raw file path relative to project file.
          /// </summary>
          /// <returns></returns>
          public override string getRawRelativePath() { return rawRelativePath_; }

          /// <summary>
          /// Gets the raw sample number.
          /// </summary>
          /// <returns></returns>
          public override int getRawSampleNumber() { return rawSampleNumber_; }

          /// <summary>
          /// Returns "raw" or "project" as set by the constructor or UpdateType. ParseXML stores
          /// whatever the type attribute holds, and a peak-list change can promote "raw" to
          /// "project".
          /// </summary>
          public override string getType() { return type_; }

          /// <summary>
          /// Populates the member variables from the opened project and listens for its changes.
          /// </summary>
          /// <param name="project"> opened project </param>
          private void initialise(IProject project)
          {
              // Subscribes to the master project first, so a later change to its ProjectPath
              // reaches this instance.
              SetMasterProjectListeners(project);

              // The handler is removed before it is added, so calling initialise more than once on
              // the same project leaves a single subscription.
              if (project is INotifyPropertyChanged)
              {
                  (project as INotifyPropertyChanged).PropertyChanged -= project_PropertyChanged;
                  (project as INotifyPropertyChanged).PropertyChanged += project_PropertyChanged;
              }

              // The sub-project id follows the project's Index. The Index and MdroProject
              // notifications keep it in step afterwards.
              id_ = project.Index;
              name_ = project.Title.IsNullOrWhiteSpace() ? "" : project.Title;
              // With no title, the name comes from the file name of the first source without its
              // extension, so "C:\data\run1.raw" gives "run1".
              if (project.Title.IsNullOrWhiteSpace())
              {
                  name_ = Path.GetFileNameWithoutExtension(project.Sources.First().Path);
              }

              // The data source spec collection is indexed from 1 here, and only its first spec
              // feeds the raw sample, format and path.
              rawSampleNumber_ = project.MdroDataSourceSpecCollection[1].Sample;
              rawFormat_ = (int)project.MdroDataSourceSpecCollection[1].Format;
              // ActivePath wins over Path when it is set, and the result is made absolute because
              // updatePaths builds an absolute Uri from it.
              rawAbsolutePath_ = Path.GetFullPath(project.MdroDataSourceSpecCollection[1].ActivePath.IsNullOrWhiteSpace() ? project.MdroDataSourceSpecCollection[1].Path : project.MdroDataSourceSpecCollection[1].ActivePath);
              // Runs after rawAbsolutePath_ is filled, because a changed master path calls
              // updatePaths, and that reads the raw path.
              MasterProjectPath = project.ProjectManager.Multiproject.MasterProjectPath;
              havePeakList_ = project.HasPeaklists;
          }

          internal void SetMasterProjectListeners(IProject project)
          {
              // Listeners are attached only when the multiproject's master project is a
              // PurifierMasterProject. Remove-then-add keeps one subscription per master project.
              if (project.ProjectManager.Multiproject.DistillerMasterProject is PurifierMasterProject)
              {
                  (project.ProjectManager.Multiproject.DistillerMasterProject as PurifierMasterProject).PropertyChanged -= PurifierSubproject_PropertyChanged;
                  (project.ProjectManager.Multiproject.DistillerMasterProject as PurifierMasterProject).PropertyChanged += PurifierSubproject_PropertyChanged;
              }
          }

          private void PurifierSubproject_PropertyChanged(object sender, PropertyChangedEventArgs e)
          {
              // Only the master project's ProjectPath notification matters. Passing it through
              // MasterProjectPath recomputes both relative paths when the path really changed.
              if (sender is PurifierMasterProject && e.PropertyName.Equals("ProjectPath"))
              {
                  MasterProjectPath = (sender as PurifierMasterProject).ProjectPath;
              }
          }

          #region Private

          /// <summary>
          /// Recomputes rawRelativePath_ and projectRelativePath_ relative to the master project
          /// file. Example: master "C:\work\m.xml" with raw "C:\data\run1.raw" gives
          /// "../data/run1.raw". The default project file "C:\work\m.files\run1.rov" gives
          /// "m.files/run1.rov", which is then prefixed to "../m.files/run1.rov".
          /// </summary>
          private void updatePaths(bool useProjectPath = false)
          {
              // The message is logged on every call, even when the master path is empty.
              errors.EnumerationExtensions.LogMessage(ErrorCodes_e.DB2_UPDATING_PATH,
                                                      ms_loggingmonitor.Source_e.APPLICATION,
                                                      "master project",
                                                      MasterProjectPath);

              if (!string.IsNullOrWhiteSpace(MasterProjectPath))
              {
                  // Relative URIs are resolved against the master file itself, not its folder, so
                  // the file name is dropped when the relative path is built.
                  var masterPath = new Uri(Path.GetFullPath(MasterProjectPath), UriKind.Absolute);
                  var rawPath = new Uri(rawAbsolutePath_, UriKind.Absolute);
                  // MakeRelativeUri yields escaped URI text, which goes through RoverURLUnescape
                  // before it is stored.
                  rawRelativePath_ = masterPath.MakeRelativeUri(rawPath).ToString().RoverURLUnescape();

                  // The default folder is the master file name without extension plus ".files",
                  // beside the master file: "m.xml" gives "m.files".
                  string projFilesFolder = Path.GetFileNameWithoutExtension(MasterProjectPath) + @".files";
                  string projFileName = ProjectFileName;
                  // The suffix test is case-sensitive, so a name ending in ".ROV" still has ".rov"
                  // appended.
                  if (!projFileName.EndsWith(".rov"))
                  {
                      projFileName = projFileName + ".rov";
                  }
                  string pathStr = Path.GetFullPath(Path.Combine(
                      Path.GetDirectoryName(MasterProjectPath),
                      projFilesFolder,
                      projFileName));

                  
                  // Only "project" entries look up their real path, and only when the caller asks
                  // for it (ToXML passes !saveAs) and a project manager is reachable.
                  if (type_ == "project" & useProjectPath && DistillerPreferences != null && DistillerPreferences.ProjectManager != null)
                  {
                      foreach (var proj in DistillerPreferences.ProjectManager.Projects)
                      {
                          PurifierSubproject subproj;
                          // Picks the managed project whose sub-project details resolve to this
                          // very instance and which has a non-empty ProjectPath. That path
                          // replaces the default location under the ".files" folder.
                          if (proj.GetDistillerSubProjectDetails(out subproj) && subproj == this && !string.IsNullOrWhiteSpace(proj.ProjectPath))
                          {
                              pathStr = proj.ProjectPath;
                              break;
                          }
                      }
                  }

                  var projectPath = new Uri(pathStr, UriKind.Absolute);

                  projectRelativePath_ = masterPath.MakeRelativeUri(projectPath).ToString().RoverURLUnescape();

                  // Any relative path that does not already climb out with ".." is given a leading
                  // "../", so "m.files/run1.rov" is stored as "../m.files/run1.rov".
                  if (!projectRelativePath_.StartsWith("../") && !projectRelativePath_.StartsWith("..\\"))
                  {
                      projectRelativePath_ = "../" + projectRelativePath_;
                  }
              }
              else
              {
                  // With no master path there is nothing to be relative to, so both relative paths
                  // are emptied.
                  rawRelativePath_ = "";
                  projectRelativePath_ = "";
              }
          }
          #endregion

          /// <summary>
          /// Releases unmanaged and - optionally - managed resources.
          /// </summary>
          /// <param name="v">
          /// The v.
          /// </param>
          private void dispose(bool v)
          {
              // Only drops references. The distiller data is not disposed here.
              if (v)
              {
                  parameters_ = null;
                  distillerData_ = null;
              }
          }

          /// <summary>
          /// The load distiller data.
          /// </summary>
          /// <param name="mdroProject">
          /// The mdro project.
          /// </param>
          /// <param name="project">
          /// The project.
          /// </param>
          /// <returns>
          /// The get rst file.
          /// </returns>
          /// <exception cref="PurifierApiInternalException">Throws general exception
          /// </exception>
          [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times"),
          SuppressMessage("Gendarme.Rules.Correctness", "DisposableFieldsShouldBeDisposedRule",
              Justification = "False warning")]
          internal bool LoadDistillerData(MDROProject mdroProject, IProject project, bool loadSearches = true)
          {
              // Kept outside the try block so that finally can close the stream if an exception is
              // thrown before the normal close.
              IMDROProjectIOStream stream = null;

              try
              {
                  // The sub-project must describe the same project. On a mismatch an error is
                  // recorded on the project manager and no distiller data is created.
                  if (project.Index != getId())
                  {
                      ErrorHandler eH = project.ProjectManager;
                      eH.addError(ErrorCodes_e.ERR_INCORRECT_PROJECT, "loadDistillerData: project '" + project.Title + "'");
                      return false;
                  }

                  // A fresh DistillerData2 replaces any earlier one on every successful id check.
                  distillerData_ = new DistillerData2(project.ProjectManager, project);
                  bool valid = true;
                  if (mdroProject.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, 0L))
                  {
                      // The stream is wrapped as a text stream so DistillerData2 can read its XML
                      // through loadXmlStream.
                      stream = mdroProject.OpenStream(1, mdroProjectStm_e.mdroProjectStmRover);
                      MdroTextStream p_stm = new MdroTextStream(stream);

                      bool parsed = distillerData_.loadXmlStream(project.ProjectManager.XmlSchemaPath, p_stm);
                      valid = parsed && distillerData_.IsValid();
                      // Closed and nulled right away on the normal path, so the finally block does
                      // not close it a second time.
                      stream.Close();
                      stream = null;
                  }
                  else
                  {
                      // With no stored stream the data is built from ParseRSTFile(null). An error
                      // is recorded and logged, but valid stays true.
                      distillerData_.ParseRSTFile(null);
                      project.ProjectManager.addError(ErrorCodes_e.ERR_MDRO_MISSING_STREAM, new object[]
                      {
                          @"mdroProjectStmRover", 0,
                          project.Title
                      });
                      errors.EnumerationExtensions.LogMessage(ErrorCodes_e.ERR_MDRO_MISSING_STREAM,
                                                              ms_loggingmonitor.Source_e.APPLICATION,
                                                              @"mdroProjectStmRover",
                                                              0,
                                                              project.ProjectPath);
                  }


                  // The search status list is 1-based. Passing loadSearches as false skips
                  // attaching searches altogether.
                  if (loadSearches && project.PurifierSearchStatusList.getNumSearches() > 0)
                  {
                      for (int i = 1; i <= project.PurifierSearchStatusList.getNumSearches(); i++)
                      {
                          PurifierSearchStatus taskStatus = project.PurifierSearchStatusList.getSearch(i);
                          // Statuses without a task id have nothing to look up in the distiller
                          // data and are skipped.
                          if (!string.IsNullOrWhiteSpace(taskStatus.getTaskId()))
                          {
                              ms_distiller_data_search dbSearch = distillerData_.GetSearch(taskStatus.getTaskId());
                              Search search = new Search(project.ProjectManager, dbSearch, taskStatus, false);

                              // Only a concrete Project can take the sub-search. Other IProject
                              // implementations build the Search but do not keep it.
                              if (project is Project)
                                  (project as Project).AddSubSearch(search);                              
                          }
                      }
                  }

                  // Searches load either way; a stored stream that fails to parse or validate
                  // makes the load report failure.
                  return valid;
              }
              catch (System.Runtime.InteropServices.COMException mdroEx)
              {
                  // COM failures are recorded as a fatal MDRO error with their HResult and logged
                  // under the ID_DB source.
                  project.ProjectManager.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, mdroEx.Message, mdroEx.HResult);
                  ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR,
                                                                   ms_loggingmonitor.Source_e.ID_DB,
                                                                   project.ProjectManager.getLastError(),
                                                                   mdroEx.StackTrace);
                  return false;
              }
              catch (Exception e)
              {
                  // Any other exception is wrapped so that its code, message, type and HResult can
                  // be recorded on the project manager.
                  PurifierApiInternalException ex = new PurifierApiInternalException(e);
                  project.ProjectManager.addError(ex.ErrorCode,
                                                  ex.InnerExceptionMessage,
                                                  ex.InnerExceptionType,
                                                  ex.InnerExceptionHResult);
                  ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.ERROR,
                                                                   ms_loggingmonitor.Source_e.APPLICATION,
                                                                   project.ProjectManager.getLastError(),
                                                                   ex.InnerExceptionStackTrace);

                  return false;
              }
              finally
              {
                  if (stream != null)
                  {
                      stream.Close();
                      stream = null;
                  }
              }
          }

          /// <summary>
          /// Fills this instance from the first SubProject element of the given XML and always
          /// returns true. Integer attributes pass the current field value to ToInt as their
          /// fallback.
          /// </summary>
          internal bool ParseXML(string xml)
          {

              // Empty or whitespace input changes nothing and still reports success.
              if (!string.IsNullOrWhiteSpace(xml))
              {
                  using (XmlReader rd = XmlReader.Create(new StringReader(xml)))
                  {
                      if (rd.ReadToFollowing("SubProject"))
                      {
                          rawFormat_ = (rd.GetAttribute("RawFormat").ToInt(rawFormat_));
                          havePeakList_ = (rd.GetAttribute("havePeaklist").ToBool());
                          projectRelativePath_ = (rd.GetAttribute("ProjectPathRel").RoverURLUnescape());
                          rawRelativePath_ = (rd.GetAttribute("RawPathRel").RoverURLUnescape());
                          name_ = (rd.GetAttribute("subProjectName"));
                          type_ = (rd.GetAttribute("type"));

                          // For "project" entries the stored project file name comes from the file
                          // name part of ProjectPathRel. ProjectFileName then returns it instead
                          // of the sub-project name.
                          if (getType() == "project")
                          {
                              projectFileName_ = Path.GetFileName(projectRelativePath_);
                          }

                          id_ = (rd.GetAttribute("id").ToInt(id_));
                          rawSampleNumber_ = (rd.GetAttribute("RawSampleNumber").ToInt(rawSampleNumber_));
                          rawAbsolutePath_ = (rd.GetAttribute("RawPathAbs").RoverURLUnescape());
                      }

                      // If ReadToFollowing finds no parameters element, ReadToDescendant is tried
                      // next. A parameters element replaces the whole DatasourceParameters object.
                      if (rd.ReadToFollowing("parameters") || rd.ReadToDescendant("parameters"))
                      {
                          parameters_ = new DatasourceParameters();
                          parameters_.Centroid = rd.GetAttribute("centroid").ToBool();
                          parameters_.IonPolarity = rd.GetAttribute("ionPolarity").ToInt(0);
                          parameters_.PrecusorCharge = rd.GetAttribute("precursorCharge").ToInt(0);
                          double precursorMz;
                          // PrecursorMZ is assigned only when the Base64 text converts; otherwise
                          // it keeps the new object's default of 0.
                          if (MSUtils.ConvertBase64ToDouble(rd.GetAttribute("precursorMz"), out precursorMz))
                              parameters_.PrecursorMZ = precursorMz;
                          parameters_.ScanType = rd.GetAttribute("scanType").ToInt(0);
                      }
                  }
              }


              return true;
          }

          /// <summary>
          /// Appends one SubProject element under the master element; the caller walks the
          /// sub-projects in order. saveAs controls the project path: false reuses the managed
          /// project's own ProjectPath, true uses the default
          /// "&lt;master&gt;.files/&lt;name&gt;.rov" location.
          /// </summary>
          internal void ToXML(XmlDocument doc, XmlElement masterProject, bool saveAs)
          {
              XmlElement subProject = doc.CreateElement("SubProject", "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");

              masterProject.AppendChild(subProject);

              subProject.SetAttribute("RawFormat", getRawFormat().ToString());
              subProject.SetAttribute("havePeaklist", getHavePeakList().ToOneOrZero());

              if (getType().Equals("project"))
              {
                  // Paths are refreshed right before they are written, so they reflect the current
                  // master path and, when not saving as, the project's real location.
                  updatePaths(!saveAs);

                  subProject.SetAttribute("ProjectPathRel",
                    PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetDistillerCompatibleProjectRelativePath(this).RoverURLEscape());

                  subProject.SetAttribute("subProjectName", getName());
              }

              // The raw paths and the attributes after them are written for every type.
              subProject.SetAttribute("RawPathRel", PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetDistillerCompatibleRawRelativePath(this).RoverURLEscape());

              subProject.SetAttribute("type", getType());
              subProject.SetAttribute("id", getId().ToString());
              subProject.SetAttribute("RawSampleNumber", getRawSampleNumber().ToString());
              subProject.SetAttribute("RawPathAbs",
                  PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetDistillerCompatibleRawAbsolutePath(this).RoverURLEscape());

              // The parameters element is always appended, even when it ends up with no
              // attributes.
              XmlElement parameterX = doc.CreateElement("parameters", "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");

              subProject.AppendChild(parameterX);

              if (Parameters != null)
              {
                  // Attributes are written only if ion polarity, precursor charge or precursor m/z
                  // is non-zero. Centroid or scan type alone does not cause a write. Example:
                  // IonPolarity 1 with everything else 0 writes all five attributes.
                  if (Parameters.IonPolarity != 0
                      || Parameters.PrecusorCharge != 0
                      || Parameters.PrecursorMZ != 0.0)
                  {
                      parameterX.SetAttribute("centroid", Parameters.Centroid.ToOneOrZero());
                      parameterX.SetAttribute("ionPolarity", Parameters.IonPolarity.ToString());

                      parameterX.SetAttribute("precursorCharge", Parameters.PrecusorCharge.ToString());
                      // Written as Base64, the form ParseXML expects when it calls
                      // ConvertBase64ToDouble.
                      parameterX.SetAttribute("precursorMz", Parameters.PrecursorMZ.ToBase64());

                      parameterX.SetAttribute("scanType", Parameters.ScanType.ToString());
                  }
              }
          }

          void project_PropertyChanged(object sender, PropertyChangedEventArgs e)
          {
              // Only a concrete Project sender updates this instance. The property name decides
              // which fields are refreshed.
              if (sender is Project)
              {
                  if (e.PropertyName.Equals("Title"))
                  {
                      name_ = (sender as Project).Title;
                  }
                  else if (e.PropertyName.Equals("PeakLists"))
                  {
                      havePeakList_ = (sender as Project).HasPeaklists;
                      // When HasPeaklists is false but a peak list object exists, is not deleted
                      // and has its stream stored, the flag is still set.
                      if (!havePeakList_ && (sender as IProject).PeakLists != null && !(sender as IProject).PeakLists.IsDelete)
                      {
                          if ((sender as IProject).DoesStreamExist(mdroProjectStm_e.mdroProjectStmPeakLists, 0L))
                              havePeakList_ = true;
                      }
                      // Having peak lists turns a "raw" entry into "project". This handler never
                      // turns it back.
                      if (havePeakList_ && type_ == "raw")
                          type_ = "project";
                  }
                  else if (e.PropertyName.Equals("MdroProject"))
                  {
                      IProject proj = sender as IProject;
                      // Everything is re-read from the project once its MdroProject is set, the
                      // same way initialise reads it.
                      if (proj.MdroProject != null)
                      {
                          if (id_ != proj.Index)
                          {
                              id_ = proj.Index;
                          }

                          var projTitle = proj.Title.IsNullOrWhiteSpace() ? "" : proj.Title;
                          if (name_ != projTitle)
                          {
                              name_ = projTitle;
                          }

                          if (rawSampleNumber_ != proj.MdroDataSourceSpecCollection[1].Sample)
                          {
                              rawSampleNumber_ = proj.MdroDataSourceSpecCollection[1].Sample;
                          }

                          if (rawFormat_ != (int)proj.MdroDataSourceSpecCollection[1].Format)
                          {
                              rawFormat_ = (int)proj.MdroDataSourceSpecCollection[1].Format;
                          }

                          var rawAbsolutePath = Path.GetFullPath(proj.MdroDataSourceSpecCollection[1].ActivePath.IsNullOrWhiteSpace() ? proj.MdroDataSourceSpecCollection[1].Path : proj.MdroDataSourceSpecCollection[1].ActivePath);
                          // Only a change of the raw absolute path recomputes relative paths here,
                          // and always with the default project file location.
                          if (rawAbsolutePath_ != rawAbsolutePath)
                          {
                              rawAbsolutePath_ = rawAbsolutePath;
                              updatePaths(false);
                          }
                      }
                  }
                  else if (e.PropertyName.Equals("Index"))
                  {
                      id_ = (sender as Project).Index;
                  }
              }
          }


          internal void UpdateType(bool raw)
          {
              // Sets the same "raw" or "project" values that the constructor uses.
              type_ = raw ? "raw" : "project";
          }
      }

      /// <summary>
      /// A class to encapsulate the parameter portion of a sub-project element
      /// </summary>
      [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Ok")]
      public class DatasourceParameters
      {
          /// <summary>
          /// Gets or sets whether data is centroided.
          /// </summary>
          [SuppressMessage("Gendarme.Rules.Portability", "ExternalAssembliesShouldHavePropertyLinkDemandRule",
              Justification = "These are human-friendly, C-like names")]
          public bool Centroid
          {
              get;
              internal set;
          }

          /// <summary>
          /// Gets or sets the precursor charge.
          /// </summary>
          [SuppressMessage("Gendarme.Rules.Portability", "ExternalAssembliesShouldHavePropertyLinkDemandRule",
                  Justification = "These are human-friendly, C-like names")]
          public int PrecusorCharge
          {
              get;
              internal set;
          }

          /// <summary>
          /// Gets or sets the precursor m/z.
          /// </summary>
          [SuppressMessage("Gendarme.Rules.Portability", "ExternalAssembliesShouldHavePropertyLinkDemandRule",
              Justification = "These are human-friendly, C-like names")]
          public double PrecursorMZ
          {
              // ToXML writes it as Base64 text, and ParseXML reads it back only when that text
              // converts.
              get;
              internal set;
          }

          /// <summary>
          /// Gets or sets the scan type: 0 - MSMS; 1 - MS.
          /// </summary>
          [SuppressMessage("Gendarme.Rules.Portability", "ExternalAssembliesShouldHavePropertyLinkDemandRule",
              Justification = "These are human-friendly, C-like names")]
          public int ScanType
          {
              get;
              internal set;
          }

          /// <summary>
          /// Gets or sets the ion polarity. 1 - positive, -1 - negative, 15 - unrecognised or diffrent ion mode.
          /// </summary>
          [SuppressMessage("Gendarme.Rules.Portability", "ExternalAssembliesShouldHavePropertyLinkDemandRule",
              Justification = "These are human-friendly, C-like names")]
          public int IonPolarity
          {
              // Like PrecusorCharge and PrecursorMZ, a value of 0 counts as unset, and ToXML then
              // writes none of the parameter attributes.
              get;
              internal set;
          }
      }
  }

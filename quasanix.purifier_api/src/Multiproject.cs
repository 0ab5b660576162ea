/*
 * Multiproject keeps a master project document (DistillerMasterProject, normally a
 * PurifierMasterProject) in step with the subprojects of its owning ProjectManager and with the
 * MDRO project database that stores it. Loading reads the master XML from a stream of an MDRO
 * project, or builds a new master from the subprojects already held by the ProjectManager. Saving
 * writes, in order, the processing options, the first project's search status list, the distiller
 * data, each master search, the master XML, and then each subproject that has peak lists,
 * advancing one progress item as it goes. Master searches are registered under a shared lock, so
 * the master description and the matching sub-searches are added together. Handlers on the
 * ProjectManager and on each project's first source move CurrentProjectIndex to the project whose
 * first source was last loaded, and the stream-helper calls are forwarded to a helper that is
 * rebuilt whenever the MDRO project changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using mdroapi;
using PurifierApiExtensionMethods;
using ProcessingOptions = mdroapi.ProcessingOptions;

namespace quasanix.purifier_api
{
    /// <summary>
    /// A collection of projects that are managed together.
    /// </summary>
    public class Multiproject : IDisposable, IMDROProjectStreamHelper
    {
        #region Member variables

        /// <summary>
        /// The MDRO project that holds the master streams. Replace it only through the MdroProject
        /// setter, which closes the previous project and drops the cached stream helper.
        /// </summary>
        private MDROProject mdroProject_;
        /// <summary>
        /// Cached stream helper. It is built on demand by the projectStreamHelper property and is
        /// set back to null when the MDRO project changes and at the end of every save.
        /// </summary>
        private MDROProjectStreamHelper projectStreamHelper_;

        #endregion

        #region Properties

        /// <summary>
        /// Parent ProjectManager object that owns this Multiproject
        /// </summary>
        public IProjectManager ProjectManager { get; internal set; }

        /// <summary>
        /// Returns true if the project was loaded successfully
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Lazily binds the helper to the current MDRO project. Because &amp;&amp; binds tighter
        /// than ||, a new helper is built in two cases: none is cached and a project exists, or the
        /// cached helper was built for a different project object. When neither a helper nor a
        /// project exists, it returns null, and the forwarding methods at the end of the class rely
        /// on that.
        /// </summary>
        private MDROProjectStreamHelper projectStreamHelper
        {
            get
            {
                if (projectStreamHelper_ == null && mdroProject_ != null || 
                    (projectStreamHelper_ != null && !ReferenceEquals(projectStreamHelper_.MDROProject, mdroProject_)))
                {
                    projectStreamHelper_ = new MDROProjectStreamHelper(mdroProject_);
                }
                return projectStreamHelper_;
            }
        }

        internal MDROProject MdroProject
        {
            get { return mdroProject_; }
            // Compares by reference, so assigning the object already held does nothing and does
            // not close it. Otherwise the old project is closed only if IsOpen reports true, and
            // the cached helper is dropped so the next stream access binds to the new value.
            private set
            {
                if (!ReferenceEquals(value, mdroProject_))
                {
                    if (mdroProject_ != null && mdroProject_.IsOpen)
                    {
                        mdroProject_.Close();
                    }

                    if (projectStreamHelper_ != null)
                    {
                        projectStreamHelper_ = null;
                    }
                    
                    mdroProject_ = value;
                }
            }
        }

        /// <summary>
        /// The Mascot Distiller master project. 
        /// </summary>
        public ms_distiller_master_project DistillerMasterProject { get; private set; }

        /// <summary>
        /// The subproject with config settings with which to identify peptide matches. 
        /// </summary>
        public int CurrentProjectIndex
        {
            // Index is 1-based. When the master is not a PurifierMasterProject, including when it
            // is null (null fails the 'is' test), the index reads as 1.
            get
            {
                if (DistillerMasterProject is PurifierMasterProject)
                {
                    return (DistillerMasterProject as PurifierMasterProject).GetCurrent();
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // Forwards only a changed value. When the master is not a PurifierMasterProject,
                // the assignment is silently ignored and the getter keeps returning 1.
                if ((value != CurrentProjectIndex) && (DistillerMasterProject is PurifierMasterProject))
                {
                    (DistillerMasterProject as PurifierMasterProject).SetCurrent(value);
                }
            }
        }

        /// <summary>
        /// Returns the expected path of this Multiproject file. If it has not
        /// yet been saved to disk, it returns the temporary file that will eventually
        /// be used, given the Project manager's TempDir setting.
        /// </summary>
        public string MasterProjectPath
        {
            get
            {
                // Resolution order: the master's own ProjectPath first, then the MDRO project's
                // path, and null when neither exists. SaveAs and saveAsImpl both depend on this
                // order.
                if ((DistillerMasterProject != null) && (DistillerMasterProject is PurifierMasterProject))
                {
                    return (DistillerMasterProject as PurifierMasterProject).ProjectPath;
                }
                else if (MdroProject != null)
                {
                    return MdroProject.Path;
                }
                return null;
            }
        }
        
        #endregion

        #region Basic project management.

        /// <summary>
        /// Close the database and free mdroProject, gc.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only the disposing path releases anything. It closes the database first, then disposes
        /// the master document, and finally unhooks every event handler this object added, so the
        /// ProjectManager and its sources stop calling back into a disposed instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close the MDROProject (database) explicitly here, rather than relying on the MDROProject
                // destructor at some unspecific GC time later on.
                // Otherwise connections are still being held up with pooling.
                if (MdroProject != null)
                {
                    // Exceptions from Close are swallowed so that the master disposal and the
                    // event unhooking below still run. Assigning null then goes through the
                    // setter, which closes again only if the project still reports IsOpen.
                    try { MdroProject.Close(); } catch { }
                    MdroProject = null;
                }

                if (DistillerMasterProject != null)
                {
                    DistillerMasterProject.Dispose();
                    DistillerMasterProject = null;
                }

                if (ProjectManager != null)
                {
                    ProjectManager.PropertyChanged -= ProjectManager_PropertyChanged;
                    if (ProjectManager.Projects != null)
                    {
                        // Mirrors the subscriptions made in LoadNewMultiproject and
                        // ProjectManager_PropertyChanged, which attach only to the first source of
                        // each project.
                        foreach (IProject project in ProjectManager.Projects)
                        {
                            if (project.Sources != null && project.Sources.Count() > 0)
                            {
                                project.Sources.First().PropertyChanged -= Source_PropertyChanged;
                            }
                        }
                    }
                    ProjectManager = null;
                }
            }
        }

        /// <summary>
        /// Work out a rough estimate of how many items will be saved when this
        /// multiproject is saved again.
        /// </summary>
        private int calculateSaveJobCount()
        {
            // Example: with 3 searches and two projects that have peak lists, each estimating 5
            // jobs, the count is 4 + 3 + 5 + 5 = 17. The count sizes the progress wrapper, and
            // saveAsImpl divides 100 by the resulting sub-task count to get its step.
            int jobs = 4; // Multiproject save, master project save, processing options save, distiller data save
            jobs += ProjectManager.Searches.Count; // All master project searches
            foreach (Project project in ProjectManager.Projects)
            {
                if (project.HasPeaklists)
                {
                    jobs += project.EstimateSaveJobCount();
                }
            }

            return jobs;
        }
        #endregion

        #region Save

        /// <summary>
        /// Save project without changing the location of any file.
        /// </summary>
        /// <returns>Whether the project ws saved successfully.</returns>
        public bool AutoSaveSubProject(int projectIndex, bool suppressProgress = false)
        {
            return true;
        }

        public bool AutoSaveMasterProject()
        {
            return true;
        }

        public bool AutoSaveSubSearch(int projectIndex, NewSearchDetails details, bool suppressProgress = false)
        { 
            return true;
        }

        /// <summary>
        /// Saves the multiproject including all projects it references to the specified file, taking
        /// the whole thing as the new baseline for future saves.
        /// </summary>
        /// <param name="targetfile">The path and filename of the target file.</param>
        /// <returns>Whether the project was saved successfully.</returns>
        public bool SaveAs(string targetfile)
        {
            // Saving needs the core GUI environment. Otherwise a licensing error is recorded on
            // the ProjectManager through its ErrorHandler side and nothing is written.
            if (!PurifierApiEnvironment.IsCoreGUI)
            {
                ((ErrorHandler)ProjectManager).addError(ErrorCodes_e.ERR_CORE_NOT_LICENSED);
                return false;
            }

            // Decides between an overwrite and a save-as. With no MDRO project it is always a
            // save-as; otherwise it is a save-as only when the full paths differ, ignoring case,
            // so "D:\p\one" and "D:\P\ONE" count as an overwrite.
            bool saveAs = MdroProject == null;
            if (!saveAs)
            {
                string currentPath = Path.GetFullPath(MdroProject.Path);
                string newPath = Path.GetFullPath(targetfile);
                saveAs = !currentPath.EqualsIgnoreCase(newPath);
            }

            // The second check can turn a save-as back into an overwrite. A target equal to
            // MasterProjectPath is treated as the same file even when the MDRO project path
            // differs.
            if (saveAs && !MasterProjectPath.IsNullOrWhiteSpace())
            {
                string currentMultiProjectPath = Path.GetFullPath(MasterProjectPath);
                string targetFile = Path.GetFullPath(targetfile);
                saveAs = !currentMultiProjectPath.EqualsIgnoreCase(targetFile);
            }
            bool result;

            //Estimates the number of jobs will be performed when saving a multiproject
            int jobs = calculateSaveJobCount();


        // The wrapper is sized from the job estimate and is disposed as soon as the save returns,
        // whether it succeeded or failed.
        using (PurifierProgressWrapper progress = new PurifierProgressWrapper(jobs, tasks.TaskNames.TASK_SAVEIDMPROJECT, true))
        {
            result = saveAsImpl(targetfile, saveAs, progress);
        }

        return result;
    }

        /// <summary>
        /// Saves the multiproject including all projects it references to the specified file, taking
        /// the whole thing as the new baseline for future saves. The change is not reported, allowing it to be used for the save aside.
        /// </summary>
        /// <param name="targetfile">The path and filename of the target file.</param>
        /// <param name="saveAs">SaveAs if true, otherwise overwrite if it already exists</param>
        /// <param name="progress">To report progress to, this PurifierProgressWrapper must be panned out to host for its internal lifetime.</param>
        /// <param name="saveSubProjects">Whether to save the sub projects too.</param>
        /// <returns>Whether the project was saved successfully.</returns>
        private bool saveAsImpl(string targetfile, bool saveAs, PurifierProgressWrapper progress, bool saveSubProjects = true)
        {
            // Steps run in a fixed order, each reported as one sub-task: processing options with
            // search status, distiller data, each master search, the master XML, the subprojects,
            // and finally the commit. Any step that fails marks the progress item as an error and
            // returns false without committing, and the finally block still runs.
            progress.SetJobInfo(String.Format(resources.TaskNames.SavingMasterProject, Path.GetFileName(targetfile)));

            PurifierProgressPump pump = progress.Pump;
            // Continues from the sub-task and percentage the progress item already holds instead
            // of starting at zero. Each completed step adds 100 / sub-task count, truncated to a
            // short; for example 20 sub-tasks give 5 per step and 3 give 33.
            int numBaseJobs = pump.GetProgressItemNumberOfSubTasks(progress.ProgressID);
            int subtask;
            pump.TryGetProgressItemCurrentSubTask(progress.ProgressID, out subtask); // Starts on 0
            short percentage;
            pump.TryGetProgressItemPercentageCompleted(progress.ProgressID, out percentage);
            short percentageStep = (short)(100.0 / numBaseJobs);
            // Captured before any source is loaded here, so the finally block can restore the
            // loaded state of this source afterwards.
            ISource firstSource = ProjectManager.GetAllSources().Where(s => s.IsLoaded).FirstOrDefault();
            try
            {
                MDROProject newProject = null;
                bool result = true;

                MDROProjectManager pmanager = MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();

                // Ensure the first project is loaded as its settings determine the settings of the whole things
				IProject firstProject = ProjectManager.GetProject(1);

                // Both branches end with project 1's first source loaded. The first branch sets it
                // without checking, and the second sets it only when it is not already loaded. If
                // the source raises PropertyChanged for IsLoaded, Source_PropertyChanged then
                // makes project 1 current.
                if (CurrentProjectIndex != 1)
                {
                    (ProjectManager.GetProject(1).Sources.First() as Source).IsLoaded = true;
                }
                else if (!firstProject.Sources.First().IsLoaded)
                {
                    firstProject.Sources.First().IsLoaded = true;
                }
                // An overwrite writes into the open MDRO project. A save-as, or an overwrite with
                // no project open, creates a new project at the target built from the first
                // project's data sources.
                if (!saveAs)
                {
                    newProject = MdroProject;
                }

                if (newProject == null)
                {
                    newProject = pmanager.Create(targetfile,
                        4,
                        firstProject.MdroDataSourceCollection,
                        ProjectManager.MdroCompositeMonitor);
                }
                // The project is taken under control before anything is written to it, here and
                // again on the retry below.
                newProject.TakeControl();
                progress.UpdateProgress(subtask, 0, percentage, false, resources.TaskNames.SavingProcessingOptions);
                // Uses the manager's processing options unless the active project's options
                // differ, in which case the active project's options are saved instead. Any
                // exception during the comparison is ignored and the manager's options are kept.
                IProcessingOptions options = ProjectManager.GetProcessingOptions();
                try
                {
                    if (!options.AreProcessingOptionsIdentical(ProjectManager.GetActiveProject().ProjectProcessingOptions))
                    {
                        options = ProjectManager.GetActiveProject().ProjectProcessingOptions;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    result = (options as ProcessingOptions).SaveToProject(newProject);
                }
                catch (System.Runtime.InteropServices.COMException exc)
                {
                    // File locked by another user
                    if (exc.HResult == -2147220443 && !saveAs)
                    {
                        PurifierApiEnvironment.LoggingMonitor.LogException(exc, ms_loggingmonitor.Source_e.source_mdtestapp, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        // Case where we got a pooled connection to the MDRO file and the save has already
                        // been written once within this session
                        newProject.Close();

                        newProject = pmanager.Create(targetfile,
                            4,
                            firstProject.MdroDataSourceCollection,
                            ProjectManager.MdroCompositeMonitor);
                                
                        // Stream based projects dont support the non-stream  based "keep" call
                        // setting the in-memory copy to use the connection that's had this error.
                        // Closing and reopening is a convoluted compromise
                        MdroProject = newProject;
                        // The in-memory MdroProject now points at the recreated project, which
                        // the retry writes through.
                        newProject.TakeControl();
                        result = (options as ProcessingOptions).SaveToProject(newProject);
                    }
                    else
                    {
                        throw exc;
                    }
                }

                if (result)
                {
                    // Runs only if the options were saved. The search status list of the first
                    // project is the one written into the master project.
                    result = firstProject.PurifierSearchStatusList.saveToProjectFile(
                        newProject, ProjectManager, saveAs, progress.ProgressID);
                }

                // Same failure pattern as the later steps: the current sub-task is marked complete
                // with an error status and a SaveAsFailed message naming the target, and the
                // method returns false.
                if (!result)
                {
                    progress.UpdateProgress(
                        subtask, 100, percentage, false,
                        PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveAsFailed", targetfile),
                        ProgressStatus.Error);
                    return false;
                }
                // The step counts as complete only after it has succeeded, so a failure leaves the
                // percentage where the failed step began.
                percentage += percentageStep;
                progress.UpdateProgress(
                    subtask, 100, percentage, false,
                    resources.TaskNames.SavingProcessingOptions);

                subtask++;
                progress.UpdateProgress(subtask, 0, percentage, false, resources.TaskNames.SaveDistillerDataToMasterProject);
                // Distiller data goes into the same target project. On a save-as it is written as
                // a new baseline.
                result = ProjectManager.DistillerData.SaveToProjectFile(newProject, saveAs, progress.ProgressID);
                if (!result)
                {
                    progress.UpdateProgress(
                        subtask, 100, percentage, false,
                        PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveAsFailed", targetfile),
                        ProgressStatus.Error);
                    return false;
                }
                percentage += percentageStep;
                progress.UpdateProgress(subtask, 100, percentage, false, "SaveDistillerDataToMasterProject");
                subtask++;

                // Save all QPD searches.
                if (ProjectManager.Searches != null)
                {
                    // The loop stops at the first search that fails to save. searchNumber is
                    // 1-based and is used only in the progress messages.
                    for (int searchIndex = 0; searchIndex < ProjectManager.Searches.Count && result; ++searchIndex)
                    {
                        int searchNumber = searchIndex + 1;
                        Search search = ProjectManager.Searches[searchIndex];
                        // Deleted searches are skipped when doing a save as. 
                        if (!(search.IsDelete && saveAs))
                        {
                            progress.UpdateProgress(
                                subtask, 0, percentage, false,
                                search.IsDelete
                                ? PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("RemoveMasterSearch", searchNumber + "")
                                : PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveMasterSearch", searchNumber + ""));
                            // The search receives the current sub-task and the step size so it can
                            // report its own progress inside this sub-task.
                            result = search.SaveToProjectFile(newProject, saveAs, progress.ProgressID, subtask, percentageStep);
                            percentage += percentageStep;

                            progress.UpdateProgress(
                            subtask, 100, percentage, false,
                            search.IsDelete
                            ? PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("RemoveMasterSearch", searchNumber + "")
                            : PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveMasterSearch", searchNumber + ""));
                            subtask++;
                        }
                    }

                    if (!result)
                    {
                        progress.UpdateProgress(
                            subtask, 100, percentage, false,
                            PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveAsFailed", targetfile),
                            ProgressStatus.Error);
                        return false;
                    }
                }
                progress.UpdateProgress(subtask, 0, percentage, false, resources.TaskNames.SaveMasterProjectConfiguration);
                
                // ProjectPath is set to the full target path before the master XML is serialised.
                // From here on MasterProjectPath reports the target, even if a later step fails.
                if (DistillerMasterProject is PurifierMasterProject)
                {
                    (DistillerMasterProject as PurifierMasterProject).ProjectPath = Path.GetFullPath(targetfile);
                }

                result = SaveToProjectFile(newProject, saveAs, progress.ProgressID);
                if (!result)
                {
                    progress.UpdateProgress(
                        subtask, 100, percentage, false,
                        PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveAsFailed", targetfile),
                        ProgressStatus.Error);
                    return false;
                }
                percentage += percentageStep;
                subtask++;
                // Subprojects are stored in a sibling folder named after the target. For example,
                // a target of D:\data\run.x gives D:\data\run.files.
                string masterproject_dir_path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(targetfile), Path.GetFileNameWithoutExtension(targetfile) + ".files"));

                if (saveSubProjects)
                {
                    PurifierMasterProject master = DistillerMasterProject as PurifierMasterProject;
                    // Subproject indices are 1-based. Only subprojects that the master records as
                    // having a peak list are saved, and the loop stops after the first failed
                    // save.
                    for (int index = 1; index <= master.getNumSubprojects() && result; ++index)
                    {
                        if (master.getSubproject(index).getHavePeakList())
                        {
                            progress.SetJobInfo(PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveSubproject", ProjectManager.GetProject(index).Title));

                            // A save-as keeps only the file name of the recorded relative path, so
                            // all subprojects land directly in the .files folder. An overwrite
                            // keeps the relative path, so "sub\a" becomes run.files\sub\a.
                            string fullSubprojPath = saveAs
                                ? Path.GetFullPath(Path.Combine(masterproject_dir_path, Path.GetFileName(master.getSubproject(index).getProjectRelativePath())))
                                : Path.GetFullPath(Path.Combine(masterproject_dir_path, master.getSubproject(index).getProjectRelativePath()));

                            // If we're not doing a save as, we should simply re-use the path that the individual project has, as 
                            // the original source  / cache are sometimes located elsewhere
                            if (!saveAs && 
                                !ProjectManager.GetProject(index).ProjectPath.IsNullOrWhiteSpace() &&
                                File.Exists(ProjectManager.GetProject(index).ProjectPath) )
                            {
                                fullSubprojPath = ProjectManager.GetProject(index).ProjectPath;
                            }

                            if (saveAs)
                            { 
                                // The folder is created when it is missing or when FileUtils
                                // reports no write access to it.
                                if (!Directory.Exists(Path.GetDirectoryName(fullSubprojPath)) || !FileUtils.HaveWriteAccessToFolder(Path.GetDirectoryName(fullSubprojPath)))
                                {
                                    FileUtils.CreateDirectory(Path.GetDirectoryName(fullSubprojPath));
                                }
                            }

                            IProject subProject = ProjectManager.GetProject(index);
                            
                            // Peak lists that were not loaded before the subproject save are
                            // unloaded afterwards, returning them to the state the save found.
                            bool peaklistsLoaded = subProject.PeakLists.Loaded;
                            result = subProject.SaveAs(fullSubprojPath);
                            if (!peaklistsLoaded)
                            {
                                subProject.PeakLists.Unload();
                            }
                        }
                    }
                }

                if (!result)
                {
                    progress.UpdateProgress(
                        subtask, 100, percentage, false,
                        PurifierApiExtensionMethods.ExtensionMethods.ToResourceMessage("SaveAsFailed", targetfile),
                        ProgressStatus.Error);
                    return false;
                }

                // Take the current sub task from the pump, defaulting to 1
                subtask = progress.GetProgressItemCurrentSubTask() ?? 1;

                subtask++;
                progress.UpdateProgress(subtask, 0, percentage, false, resources.TaskNames.SaveMasterProjectConfiguration);
                // The percentage is also read back so the final report matches what the sub-saves
                // left behind.
                percentage = progress.GetPercentageCompleted();
                if (result)
                {
                    // The commit to disk comes last, after every part has been written into the
                    // project.
                    newProject.Save();
                }
                // After a save-as, the new project becomes current; the setter closes the old one
                // and drops its helper.
                if (MdroProject != newProject)
                {
                    MdroProject = newProject;
                }
                return result;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                // COM failures are recorded as a fatal MDRO error carrying the HResult, then
                // logged at critical level along with the stack trace.
                ProjectManager.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, exc.Message, exc.HResult);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.loggingLevel_Critical, ms_loggingmonitor.Source_e.source_mdtestapp, ProjectManager.getLastError(), exc.StackTrace, 0);
                return false;
            }
            catch (Exception exc)
            {
                // Any other exception is wrapped to obtain an error code, and the inner
                // exception's message, type name and HResult are recorded on the ProjectManager.
                PurifierApiInternalException e = new PurifierApiInternalException(exc);
                ProjectManager.addError(e.ErrorCode, e.InnerException.Message, e.InnerException.GetType().Name, e.InnerException.HResult);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.loggingLevel_Critical, ms_loggingmonitor.Source_e.source_mdtestapp, ProjectManager.getLastError(), exc.StackTrace, 0);
                return false;
            }
            finally
            {
                // Reset items that have been altered locally.
                if (firstSource != null && !firstSource.IsLoaded)
                {
                    firstSource.IsLoaded = true;
                }

                if (projectStreamHelper_ != null)
                {
                    projectStreamHelper_ = null;
                }
            }
        }
        #endregion

        #region streamSave

        /// <summary>
        /// Serialises the master to a temporary XML file and copies it into segment 2 of the rover
        /// stream of the given project. Success means the stream exists after the write. The
        /// temporary file is deleted on every exit, and failures are recorded with the stack trace
        /// appended to the message.
        /// </summary>
        internal bool SaveToProjectFile(MDROProject project, bool saveAs = false, long progressId = -1L)
        {
            string tempGeneratedMasterProjectXMLFileLocation = ProjectManager.GetTempFileName();
            try
            {
                // Uses its own helper bound to the target project rather than the cached one,
                // because during a save-as the target is not yet MdroProject.
                using (MDROProjectStreamHelper projectStreamHelper = new MDROProjectStreamHelper(project))
                {
                    // During an overwrite, any existing master stream is deleted before the new
                    // one is written. A save-as writes straight into the new project.
                    if (!saveAs && projectStreamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, 2))
                    {
                        projectStreamHelper.DeleteStream(mdroProjectStm_e.mdroProjectStmRover, 2);
                    }

                    (DistillerMasterProject as PurifierMasterProject).GenerateXML(saveAs).SaveXmlFile(tempGeneratedMasterProjectXMLFileLocation);
                    projectStreamHelper.SaveFileToStream(tempGeneratedMasterProjectXMLFileLocation, mdroProjectStm_e.mdroProjectStmRover, 2, true, "");
                    return projectStreamHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, 2);
                }
            }
            catch (Exception exc)
            {
                PurifierApiInternalException exception = new PurifierApiInternalException(exc);
                ProjectManager.addError(exception.ErrorCode, exception.InnerException.Message + "\n" + exception.InnerException.StackTrace, exception.InnerException.GetType().Name, exception.InnerException.HResult);
                PurifierApiEnvironment.LoggingMonitor.LogException(exception, ms_loggingmonitor.Source_e.source_purifierapi, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
            finally
            {
                if (File.Exists(tempGeneratedMasterProjectXMLFileLocation)) { File.Delete(tempGeneratedMasterProjectXMLFileLocation); }
            }
        }
        #endregion

        /// <summary>
        /// Get the distiller preferences for the specified projectIndex (from 1). Will
        /// return null if there are no preferences for a project at the index.
        /// </summary>
        public DistillerData2 GetSubProjectPreferences(int index)
        {
            // Valid indices run from 1 to the subproject count; anything else returns null.
            // Preferences already cached on the subproject are refreshed with
            // UpdateSubProject(false). Otherwise new ones are built, refreshed with true, and
            // cached, and null is returned when the ProjectManager has no project at that index.
            if (index >= 1 && index <= DistillerMasterProject.getNumSubprojects())
            {
                // Do we already have DistillerData?
                DistillerData2 prefs = (DistillerMasterProject.getSubproject(index) as PurifierSubproject).DistillerPreferences;
                if (prefs != null)
                {
                    prefs.UpdateSubProject(false);
                }
                else
                {
                    IProject project = ProjectManager.GetProject(index);
                    if (project != null)
                    {
                        prefs = new DistillerData2(ProjectManager, project);                       
                        prefs.UpdateSubProject(true);
                        (DistillerMasterProject.getSubproject(index) as PurifierSubproject).DistillerPreferences = prefs;
                    }
                }
                return prefs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Load quantitation results into a search in a subproject. This does
        /// not update the master project. 
        /// </summary>
        internal bool SetSubSearchQuantitationResults(int projectIndex, string searchTaskId,
            ms_quant_configfile quantitationSettings, string quantResultCdbFile, string quantCacheCdbFile = null)
        {
            // Only a Project that has sub-searches qualifies. The search is looked up by task id,
            // and false is returned when either the project or the search is missing.
            IProject project = ProjectManager.GetProject(projectIndex);
            if (project != null && project.HasSubSearches && project is Project)
            {
                Search search = (project as Project).GetSubSearch(searchTaskId);
                if (search != null)
                {
                    VectorString resultFiles = new VectorString();
                    // The result file is always passed as a one-item list. The cache list stays
                    // null when the cache path is blank, so QuantitationData receives either one
                    // cache file or none.
                    VectorString cacheFiles = string.IsNullOrWhiteSpace(quantCacheCdbFile) ? null : new VectorString();
                    resultFiles.Add(quantResultCdbFile);
                    
                    if (cacheFiles != null) 
                    {
                        cacheFiles.Add(quantCacheCdbFile); 
                    }

                    QuantitationData qd = new QuantitationData(search, quantitationSettings, resultFiles, cacheFiles, null, true);
                    // Replaces any quantitation results already on the sub-search. As the summary
                    // says, the master project is not touched.
                    search.QuantitationResults = qd;
                    return true;
                }
            }

            return false;
        }

        public bool GetSubSearchReplicateQuantitationResults(
            int projectIndex, 
            out ms_ms1quantitation quantResults)
        {
            quantResults = null;
            // Reads from the ProjectManager's currently loaded search, not from the project at
            // projectIndex; the index only selects that subproject's replicate inside the loaded
            // results. quantResults starts as null and returns false when there is no loaded
            // search or it has no quantitation results.
            if (ProjectManager.LoadedSearch != null && 
                ProjectManager.LoadedSearch.QuantitationResults != null &&
                ProjectManager.LoadedSearch.QuantitationResults.TryGetSubprojectReplicateResults(
                    projectIndex, out quantResults))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add a new master search. The set of new searches must have an equal number of searches to 
        /// the number of projects. Optionally add a search boundary and set 'search options'.
        /// </summary>
        internal void AddNewMasterSearch(
            int primarySearchIndex,
            Dictionary<string, string> searchOptions,
            bool unload,
            CancellationToken token,
            params Search[] searches)
        {
            // Does nothing unless exactly one search is given per project. An out-of-range primary
            // index falls back to 1; for example 0, or 5 with three searches, both become 1.
            if (searches.Length == ProjectManager.GetNumberOfProjects())
            {
                if (primarySearchIndex < 1 || primarySearchIndex > searches.Length)
                {
                    primarySearchIndex = 1;
                }
                // Shares masterSearchLock_ with the other overload, so master ids are handed out
                // and master searches added one at a time.
                lock (masterSearchLock_)
                {
                    // Create a set of searchdetails now
                    NewSearchDetails details = new NewSearchDetails(ProjectManager, searches);
                    details.SubmittedSearchOptions = searchOptions;

                    PurifierMasterProject master = DistillerMasterProject as PurifierMasterProject;
                    Search master_search = searches[primarySearchIndex - 1];
                    PurifierMasterSearch search_desc = new PurifierMasterSearch();
                    search_desc.SetBoundary(PurifierRes.MASCOT_SEARCH_BOUNDARY);

                    // Submitted options, when present, are copied onto the master search
                    // description as search parameters.
                    if (details.SubmittedSearchOptions != null)
                    {
                        foreach (string key in details.SubmittedSearchOptions.Keys)
                        {
                            search_desc.AddSearchParameter(key, details.SubmittedSearchOptions[key]);
                        }
                    }

                    // Task ids are matched to projects by position: the id at position i belongs
                    // to project i + 1, and its title and results file come from that project's
                    // search status list.
                    List<string> task_ids = details.GetTaskIds();
                    for (int task_index = 0; task_index < task_ids.Count; ++task_index)
                    {
                        string task_id = task_ids[task_index];
                        PurifierSearchStatus search_stat = ProjectManager.GetProject(task_index + 1).PurifierSearchStatusList.getSearch(task_id);
                        search_desc.AddSubSearch(
                            task_id,
                            search_stat.getTitle(),
                            search_stat.getResultsFile());
                    }

                    // The id comes from the master before the Search is constructed, so the new
                    // search's details already carry it.
                    search_desc.SetId(master.GetNextMasterSearchId());
                    details.SearchId = search_desc.getId();
                    
                    Search new_search = new Search(ProjectManager, details, true)
                    {
                        MasterSearch = search_desc
                    };

                    VectorString cacheFiles = new VectorString();
                    VectorString resultFiles = new VectorString();
                    bool quantMethodsMatch = true;

                    // Go through all searches making sure that the quant is also valid before merging the reports
                    foreach (Search search in searches)
                    {
                        if (search.QuantitationMethod != null && search.QuantitationMethod.IsMS1QuantMethod())
                        {
                            string cacheFile, resultFile;
                            if (search.QuantitationResults != null &&
                                search.QuantitationResults.GetQuantitationResultFiles(out cacheFile, out resultFile))
                            {
                                cacheFiles.Add(cacheFile);
                                resultFiles.Add(resultFile);
                            }
                            else
                            {
                                quantMethodsMatch = false;
                                break;
                            }
                        }
                        else
                        {
                            quantMethodsMatch = false;
                            break;
                        }
                    }

                    if (quantMethodsMatch)
                    {
                        bool mergeFailed = false;
                        // A merged MS1 result can be built only once the new search is loaded,
                        // because it is created from the new search's peptide summary and the
                        // primary search's method.
                        if (new_search.Loaded && !mergeFailed)
                        {
                            // The new ms1 results can only be created once the master search exists
                            // and we've merged all the reports
                            ms_ms1quantitation ms1Results = new ms_ms1quantitation(new_search.PeptideSummary, master_search.QuantitationMethod);

                            if (!ms1Results.LoadMergedReport(new_search.PeptideSummary, master_search.QuantitationMethod, cacheFiles, resultFiles, token)) 
                            {
                                // If the merge load fails and the result object is invalid, the
                                // failure is logged and the search is still kept, without
                                // quantitation results. If it fails while the object is still
                                // valid, the merge is treated as cancelled and the search is
                                // discarded.
                                if (!ms1Results.isValid())
                                {
                                    ms_loggingmonitor.getDefaultMonitor().LogMessage(ms1Results.getLastErrorString(),
                                        ms_loggingmonitor.Source_e.source_mdropurifierdll,
                                        ms_loggingmonitor.Level_e.loggingLevel_Critical,
                                        262144);
                                }
                                else // Cancelled
                                {
                                    mergeFailed = true;
                                }
                            }
                            else
                            {
                                new_search.QuantitationResults = new QuantitationData(new_search, ms1Results, null, null); //quantMethod IDed from ms1Results
                            }
                        }
                        if (mergeFailed)
                        {
                            unload = true;
                        }
                        // A discarded search is cleared and unloaded and is never added to the
                        // master or the ProjectManager. Returning here also releases the lock.
                        if (unload)
                        {
                            new_search.PeptidesManager.ClearQueryIndexLookups();
                            new_search.Unload();
                            new_search = null;
                            return;
                        }
                        else
                        {
                            // Master description first, then the ProjectManager, then the query
                            // index lookups are cleared, now that the merge no longer needs them.
                            master.AddMasterSearch(search_desc);
                            ProjectManager.AddNewSearch(new_search);
                            new_search.PeptidesManager.ClearQueryIndexLookups();
                        }
                    }
                    else if (new_search.IsValid)
                    {
                        master.AddMasterSearch(search_desc);
                        ProjectManager.AddNewSearch(new_search);
                    }
                }
            }
        }


        /// <summary>
        /// Lock shared by both AddNewMasterSearch overloads.
        /// </summary>
        object masterSearchLock_ = new object();

        /// <summary>
        /// Add a new master search when one project already has the search. This just updates the
        /// master definitions, sets the master search id and adds the sub results to the relevant
        /// projects.
        /// </summary>
        /// <param name="newSearch"></param>
        internal void AddNewMasterSearch(Search newSearch)
        {
            lock (masterSearchLock_)
            {
                // Only a search flagged as new is registered. Here the master assigns the id when
                // the search is added, and details and MasterSearch read it back afterwards.
                if (newSearch.IsNewSearch)
                {
                    NewSearchDetails details = newSearch.NewSearchDetails;
                    PurifierMasterProject master = DistillerMasterProject as PurifierMasterProject;
                    PurifierMasterSearch search = new PurifierMasterSearch();
                    search.SetBoundary(PurifierRes.MASCOT_SEARCH_BOUNDARY);
                    Dictionary<string, string> options = details.SubmittedSearchOptions;
                    foreach (string key in options.Keys)
                    {
                        search.AddSearchParameter(key, options[key]);
                    }
                    if (!string.IsNullOrWhiteSpace(newSearch.CacheFile))
                    {
                        // Only the escaped file name of the cache is stored, not its full path.
                        string cacheFile = PurifierApiExtensionMethods.ExtensionMethods.RoverURLEscape(Path.GetFileName(newSearch.CacheFile));
                        search.SetCacheFilename(cacheFile);
                    }

                    List<string> task_ids = details.GetTaskIds();
                    for (int task_index = 0; task_index < task_ids.Count; ++task_index)
                    {
                        string task_id = task_ids[task_index];
                        PurifierSearchStatus search_stat = ProjectManager.GetProject(task_index + 1).PurifierSearchStatusList.getSearch(task_id);
                        search.AddSubSearch(
                            task_id,
                            search_stat.getTitle(),
                            search_stat.getResultsFile());
                    }

                    master.AddMasterSearch(search);
                    details.SearchId = search.getId();
                    newSearch.MasterSearch = search;

                    // Add this search onto the rest of the searches in progress
                    List<string> resultFiles = details.ResultFiles;
                    List<string> task_ids2 = details.GetTaskIds();
                    List<string> percolatorFilesList = details.GetPercolatorFiles();

                    // Result and percolator files are matched to projects by position, and become
                    // empty strings when their lists are null or shorter than the task list.
                    for (int task_index = 0; task_index < task_ids2.Count; ++task_index)
                    {
                        string task_id = task_ids2[task_index];
                        string result_file = resultFiles != null && task_index < resultFiles.Count ? resultFiles[task_index] : "";
                        IProject project = newSearch.ProjectManager.GetProject(task_index + 1);
                        string percolatorFile = percolatorFilesList != null && task_index < percolatorFilesList.Count ? percolatorFilesList[task_index] : "";

                        PurifierSearchStatus search_stat = project.PurifierSearchStatusList.getSearch(task_id);

                        // If the subproject is also a purifier project, its search details have already been loaded, so
                        // we shoudln't try and reload them from the master project file.
                        if (search_stat != null && search_stat.getTaskId().Equals(task_id))
                        {
                            NewSearchDetails sub_details = new NewSearchDetails(newSearch.ProjectManager, task_id, result_file, search_stat.getId(), percolatorFile);
                            if (project is Project)
                            {
                                Project purproj = project as Project;

                                // Reuses the sub-search the Project already holds for this task id
                                // and creates one only if it has none. Projects that are not
                                // Project instances get nothing added.
                                Search sub_search = purproj.GetSubSearch(task_id) == null ?
                                   new Search(newSearch.ProjectManager, sub_details, false) :
                                   purproj.GetSubSearch(task_id);
                                purproj.AddSubSearch(sub_search);
                            }
                        }
                        else
                        {
                            newSearch.addError(ErrorCodes_e.ERR_SUBSEARCH_NOT_FOUND, task_id, project.Title);
                        }
                    }
                }
            }
        }

        #region load
        /// <summary>
        /// Convenvience function to hide messyness from unit tests
        /// </summary>
        /// <param name="projectManager"></param>
        /// <param name="masterproject"></param>
        /// <returns></returns>
        internal static Multiproject Load(IProjectManager projectManager, MDROProject masterproject)
        {
            // Returns null when the master stream cannot be opened, for any reason. The stream is
            // closed once the constructor has read it, and the returned object may still report
            // IsValid false.
            IMDROProjectIOStream stream;
            try
            {
                stream = masterproject.OpenStream(1, mdroProjectStm_e.mdroProjectStmRover, 2);
            }
            catch
            {
                return null;
            }
            Multiproject multiProject = new Multiproject(projectManager, masterproject, stream);
            stream.Close();
            return multiProject;
        }

        /// <summary>
        /// Convenvience function to hide messyness from unit tests (takes a multiproject that is assembled outside of the projects in memeory)
        /// </summary>
        /// <param name="projectManager"></param>
        /// <returns></returns>
        internal static Multiproject Load(IProjectManager projectManager)
        {
            // Returns null when the ProjectManager has no projects, since the new master is built
            // from them.
            if (projectManager.Projects == null || projectManager.Projects.Count == 0)
            {
                return null;
            }
            return new Multiproject(projectManager);
        }

        /// <summary>
        /// Load multiproject.
        /// </summary>
        /// <param name="projectManager"></param>
        /// <param name="masterproject"></param>
        /// <param name="masterStream"></param>
        private Multiproject(
            IProjectManager projectManager,
            MDROProject masterproject,
            IMDROProjectIOStream masterStream)
        {
            // Goes through the MdroProject setter, so the project is owned from here on and closed
            // when it is replaced or disposed.
            ProjectManager = projectManager;
            MdroProject = masterproject;
            DistillerMasterProject = new PurifierMasterProject();
            MdroTextStream stream = new MdroTextStream(masterStream);
            // Valid only if the XML loads against the ProjectManager's schema and the master then
            // reports itself valid. On failure the parser's error text and code are recorded, and
            // the ProjectPath is set only on success.
            IsValid = (DistillerMasterProject.loadXmlStream(projectManager.XmlSchemaPath, stream) && DistillerMasterProject.isValid());
            if (!IsValid)
            {
                projectManager.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, DistillerMasterProject.getLastErrorString(), DistillerMasterProject.getLastError());
            }
            else if (DistillerMasterProject is PurifierMasterProject)
            {
                (DistillerMasterProject as PurifierMasterProject).ProjectPath = MdroProject.Path;
            }
            // Subscribed in both outcomes, so Dispose can unhook it either way.
            ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
        }

        /// <summary>
        /// Multiproject loading is done in PurifierProject as 
        /// the individual project properties need to be set.
        /// </summary>
        internal Multiproject()
        { 
        }

       /// <summary>
       /// When there are no multiproject (master project) streams to distill into matrix objects, 
       /// use the sub projects as the base for a new multiproject.
       /// </summary>
        private Multiproject(IProjectManager projectManager)
        {
            LoadNewMultiproject(projectManager);
        }

        /// <summary>
        /// Function for generating Purifier config settings when there are no multiproject (master project) streams
        /// to distill into matrix objects, use the sub projects as the base for a new multiproject.
        /// </summary>
        internal void LoadNewMultiproject(IProjectManager projectManager, int configIndex = 0)
        {
            // Removing the handler before adding it keeps a single subscription when this is
            // called again on the same instance.
            ProjectManager = projectManager;
            // Hook this up incase it is the first time run with no session file
            ProjectManager.PropertyChanged -= ProjectManager_PropertyChanged;
            ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
                                              
            PurifierMasterProject master = new PurifierMasterProject();
            DistillerMasterProject = master;
            if (ProjectManager != null && ProjectManager.Projects != null)
            {
                foreach (Project project in ProjectManager.Projects)
                {
                    // See if raw file
                    bool isRawFile = !project.HasPeaklists && configIndex <= 0;

                    (DistillerMasterProject as PurifierMasterProject).AddSubproject(project, isRawFile);

                    // Only the first source of each project is watched; Source_PropertyChanged
                    // uses it to pick the current project.
                    if (project.Sources != null && project.Sources.Count() > 0)
                    {
                        project.Sources.First().PropertyChanged += Source_PropertyChanged;
                    }
                }

                // Need to load the distiller data and processing options (for annotation check if there were > 1 configs before) for each subproj. Not
                // done in the constructor of each subproj because of mass spec citual temporal dependencies.
                if (configIndex > 0)
                {
                    // The loop runs over 0-based positions while projects and subprojects use
                    // 1-based indices, hence i + 1. Distiller data is loaded twice, with false and
                    // then true, for each project that has an MDRO project.
                    for (int i = 0; i < ProjectManager.Projects.Count; ++i)
                    {
                        if (ProjectManager.GetProject(i + 1).MdroProject != null)
                        {
                            (DistillerMasterProject.getSubproject(i + 1) as PurifierSubproject).LoadDistillerData(ProjectManager.Projects[i].MdroProject, ProjectManager.Projects[i], false);
                            (DistillerMasterProject.getSubproject(i + 1) as PurifierSubproject).LoadDistillerData(ProjectManager.Projects[i].MdroProject, ProjectManager.Projects[i], true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a new project, loaded or not to the multiproject for future searches.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="rawFile"></param>
        /// <summary>
        /// Add a new project made from a raw data file.
        /// </summary>
        internal void AddNewProject(IProject project)
        {
            // Projects added through this overload are always registered as raw files.
            AddNewProject(project, true);
        }

        internal void AddNewProject(IProject project, bool rawFile)
        {
            (DistillerMasterProject as PurifierMasterProject).AddSubproject(project, rawFile);
            // The subproject is looked up by project.Index right after being added, so
            // AddSubproject must place it at that index. The two LoadDistillerData calls match
            // those in LoadNewMultiproject.
            if (project.MdroProject != null)
            {
                (DistillerMasterProject.getSubproject(project.Index) as PurifierSubproject).LoadDistillerData(project.MdroProject, project, false);
                (DistillerMasterProject.getSubproject(project.Index) as PurifierSubproject).LoadDistillerData(project.MdroProject, project, true);
            }
        }

        /// <summary>
        /// Restore a project to the multiproject full stop.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="rawFile"></param>
        internal void RestoreProject(IProject project, bool rawFile)
        {
            (DistillerMasterProject as PurifierMasterProject).InsertSubproject(project, rawFile);
            // Same as AddNewProject, except that InsertSubproject places the restored project at
            // its index instead of appending it.
            if (project.MdroProject != null)
            {
                (DistillerMasterProject.getSubproject(project.Index) as PurifierSubproject).LoadDistillerData(project.MdroProject, project, false);
                (DistillerMasterProject.getSubproject(project.Index) as PurifierSubproject).LoadDistillerData(project.MdroProject, project, true);
            }
        }

        /// <summary>
        /// Remove a project from the multiproject.
        /// </summary>
        /// <param name="project"></param>
        internal void RemoveProject(IProject project)
        {
            // The current index is adjusted only when the master actually removed the subproject.
            // Removing the current project resets it to 1, and removing an earlier one shifts it
            // down; for example, current 3 with 2 removed becomes 2, while removing 4 leaves it at
            // 3.
            if ((DistillerMasterProject as PurifierMasterProject).RemoveSubproject(project))
            {
                if (CurrentProjectIndex == project.Index)
                {
                    CurrentProjectIndex = 1;
                }
                else if (CurrentProjectIndex > project.Index)
                {
                    --CurrentProjectIndex;
                }
            }
        }

        public bool CheckConsistency(bool newProject, out List<IProject> inconsistentProjects)
        {
            // Projects without an MDRO project are skipped. Missing options are first loaded from
            // the project's MDRO project, falling back to the manager's options. A project is
            // inconsistent when its options differ from the manager's, or, for an existing
            // multiproject, when it has no peak lists but the master records one. Returns true
            // when no project was listed.
            inconsistentProjects = new List<IProject>();
            IProcessingOptions proc_bucket = ProjectManager.GetProcessingOptions();
            foreach (IProject iproj in ProjectManager.Projects)
            {
                // Saved emworks and imported (msf grouping) results are exempt from these next conditional.
                if (iproj.MdroProject != null)
                {
                    if (iproj.ProjectProcessingOptions == null)
                    {
                        ProcessingOptions proc_options;
                        if (iproj.MdroProject.LoadProcessingOptions(out proc_options) == false)
                        {
                            iproj.ProjectProcessingOptions = proc_bucket as ProcessingOptions;
                        }
                        else
                        {
                            iproj.ProjectProcessingOptions = proc_options;
                        }
                    }

                    if (proc_bucket.AreProcessingOptionsIdentical(iproj.ProjectProcessingOptions))
                    {
                        if (!newProject && !iproj.HasPeaklists && DistillerMasterProject.getSubproject(iproj.Index).getHavePeakList())
                        {
                            inconsistentProjects.Add(iproj);
                        }
                    }
                    else
                    {
                        inconsistentProjects.Add(iproj);
                    }
                }
            }
            return (inconsistentProjects.Count == 0);
        }

        public bool CheckConsistency(IEnumerable<IProjectFileDefinition> newFiles, out List<IProjectFileDefinition> inconsistentProjects)
        {
            // Only project files carrying their own processing options are compared; a file with
            // no options never counts as inconsistent.
            inconsistentProjects = new List<IProjectFileDefinition>();
            IProcessingOptions proc_bucket = ProjectManager.GetProcessingOptions();

            foreach (IProjectFileDefinition file in newFiles)
            {
                // Saved emworks and imported (msf grouping) results are exempt from these next conditional.
                if (file.IsRovProjectFile)
                {
                    IProcessingOptions newProcOpts = file.GetProjectProcessingOptions();
                    if (newProcOpts != null && !proc_bucket.AreProcessingOptionsIdentical(newProcOpts))
                    {
                        inconsistentProjects.Add(file);
                    }
                }
            }
            return (inconsistentProjects.Count == 0);
        }


        #endregion

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Source source = sender as Source;
            // Reacts only when IsLoaded becomes true. The first project whose first source is the
            // sender becomes current, and sources that are not any project's first source are
            // ignored.
            if (e.PropertyName == "IsLoaded" && source.IsLoaded)
            {            
                // Set the current project index if the loaded source is the first source of a project. 
                for (int i = 1; i <= ProjectManager.GetNumberOfProjects(); ++i)
                {
                    IProject project = ProjectManager.GetProject(i);
                    if (project.Sources != null && project.Sources.Count() > 0 &&                        
                        project.Sources.First() == source)
                    {
                        CurrentProjectIndex = i;
                        break;
                    }
                }
            }
        }

        private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the project list changes, each project's first source handler is removed and
            // then re-added, so new projects get wired and projects already wired are not
            // subscribed twice.
            if (sender == ProjectManager && e.PropertyName == "Projects")
            {
                foreach (IProject project in ProjectManager.Projects)
                {
                    if (project.Sources != null && project.Sources.Count() > 0)
                    {
                        project.Sources.First().PropertyChanged -= Source_PropertyChanged;
                        project.Sources.First().PropertyChanged += Source_PropertyChanged;
                    }
                }
            }
        }

        #region MDROProjectStreamHelper - internal
        /// <summary>
        /// Each forwarding call returns false, or null for OpenStream, when there is no helper,
        /// which happens when no MDRO project is set.
        /// </summary>
        public bool DoesStreamExist(mdroProjectStm_e streamId, long segment = 0)
        {
            return projectStreamHelper != null && projectStreamHelper.DoesStreamExist(streamId, segment);
        }

        public bool ExtractStreamToFile(string path, mdroProjectStm_e streamId, long segment = 0)
        {
            return projectStreamHelper != null && projectStreamHelper.ExtractStreamToFile(path, streamId, segment);
        }

        public bool SaveFileToStream(string path, mdroProjectStm_e streamId, long segment = 0, 
            bool showProgress = true, string progressMessage = "")
        {
            return projectStreamHelper != null && projectStreamHelper.SaveFileToStream(path, streamId, segment, showProgress, progressMessage);
        }

        public bool DeleteStream(mdroProjectStm_e streamId, long segment = 0)
        {
            return projectStreamHelper != null && projectStreamHelper.DeleteStream(streamId, segment);
        }

        /// <summary>
        /// The stream comes from the helper bound to the current MdroProject, which is rebuilt
        /// first if the project has changed.
        /// </summary>
        public IMDROProjectIOStream OpenStream(mdroProjectStm_e streamId, int openFlags, long segmentId = 0)
        {
            return projectStreamHelper != null ? projectStreamHelper.OpenStream(streamId, openFlags, segmentId) : null;
        }
    #endregion

    }
}

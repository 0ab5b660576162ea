/*
 * Builds and opens project managers, wiring each one's SaveAsHandler according to viewer mode, and
 * edits independent multi-file projects as a batch with rollback. Definitions for new projects,
 * raw data files and existing project files are assembled here and passed to ProjectManager
 * constructors; the async variants run the synchronous ones on the thread pool.
 * ManageIndependentMultifile removes projects first, then adds new ones, undoing completed steps
 * if a step fails, and only after success disposes removed projects and flags every search for
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.internalclasses;
using mdroapi;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Utils
{
    public static class IProjectManagerFactory
    {
        /// <summary>
        /// Does the same as CreateNewProjectManager but asynchronously
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static async Task<IProjectManager> CreateNewProjectManagerAsync(NewProjectDefinition definition, ServerLoginCancellationToken mascotConnectCancelToken = null)
        {
            // Runs the synchronous path on a thread-pool thread; its exceptions surface when the
            // task is awaited.
            return await Task.Run(() => { return CreateNewProjectManager(definition, mascotConnectCancelToken); });
        }

        public static IProjectManager CreateNewProjectManager(NewProjectDefinition definition, ServerLoginCancellationToken mascotConnectCancelToken = null)
        {
            ProjectManager projectManager = new ProjectManager(definition, mascotConnectCancelToken);
            // In viewer mode save-as is routed to a handler that records a licensing error and
            // returns false instead of writing the project.
            if(!PurifierApiEnvironment.IsViewerMode)
                projectManager.SaveAsHandler += projectManager.DoSaveAsToRov;
            else
                projectManager.SaveAsHandler += coreNotLicencedSaveAsHandler;
            return projectManager;
        }


        public static IProjectManager CreateNewProjectManager(string projectFile, string xmlSchemaPath, string optFile, bool independent=false, int primaryProjectIndex=1, string settingsRovFilePath="", ServerLoginCancellationToken mascotConnectCancelToken = null, params IProjectFileDefinition[] files)
        {
            // Builds the definition and forwards it, so both overloads wire the save handler the
            // same way.
            NewProjectDefinition definition = CreateNewProjectDefinition(projectFile,xmlSchemaPath,optFile,independent,primaryProjectIndex,settingsRovFilePath,files);
            return CreateNewProjectManager(definition, mascotConnectCancelToken);
        }

        public static NewProjectDefinition CreateNewProjectDefinition(string projectFile, string xmlSchemaPath, string optFile, bool independent=false, int primaryProjectIndex=1, string settingsRovFilePath="", params IProjectFileDefinition[] files)
        {
            NewProjectDefinition definition = new NewProjectDefinition();
            definition.ProjectFilename = projectFile;
            definition.Independent = independent;
            definition.XmlSchemaPath = xmlSchemaPath;
            definition.PrimaryProjectIndex = primaryProjectIndex;
            // Blank or whitespace paths leave the definition's own values for processing options
            // and settings source.
            if(!optFile.IsNullOrWhiteSpace()) definition.ProcessingOptionsPath = optFile;
            if (!settingsRovFilePath.IsNullOrWhiteSpace()) definition.RovFileForSettingsPath = settingsRovFilePath;
            // Files are added in argument order; an empty params list gives a definition with no
            // files.
            foreach (IProjectFileDefinition file in files)
            {
                definition.Add(file);
            }
        
            return definition;
        }

        /// <summary>
        /// Does the same as OpenProjectFile but asynchronously
        /// </summary>
        /// <param name="existingProjectFileDetails"></param>
        /// <param name="xmlSchemaPath"></param>
        /// <param name="fullLoad"></param>
        /// <returns></returns>
        public static async Task<IProjectManager> OpenProjectFileAsync(IProjectFileDefinition existingProjectFileDetails, string xmlSchemaPath, bool fullLoad = true, ServerLoginCancellationToken mascotConnectCancelToken = null, bool readOnly = false)
        {
            return await Task.Run(() => { return OpenProjectFile(existingProjectFileDetails, xmlSchemaPath, fullLoad, mascotConnectCancelToken, readOnly);});

        }

        public static IProjectManager OpenProjectFile(IProjectFileDefinition existingProjectFileDetails, string xmlSchemaPath, bool fullLoad=true, ServerLoginCancellationToken mascotConnectCancelToken = null, bool readOnly = false)
        {
            // Only definitions flagged as project files can be opened here; raw data definitions
            // are rejected with an invalid-parameter error.
            if (!existingProjectFileDetails.IsRovProjectFile) 
                throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, "existingProjectFileDetails.IsRovProjectFile"); 
        
            try
            {
                // Passes no progress monitor; fullLoad and readOnly go straight to the
                // constructor.
                ProjectManager projectManager = new ProjectManager(existingProjectFileDetails.Path, xmlSchemaPath, (CompositeMonitor)null, fullLoad, mascotConnectCancelToken, readOnly);
                if(!PurifierApiEnvironment.IsViewerMode)
                    projectManager.SaveAsHandler += projectManager.DoSaveAsToRov;
                else
                    projectManager.SaveAsHandler += coreNotLicencedSaveAsHandler;
                return projectManager;
            }
            catch (Exception e)
            {
                // The original exception is logged with full detail, while the converted one is
                // what callers receive.
                PurifierApiInternalException e2 = e.ToPurifierException();
                
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.PURIFIER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                throw e2;
            }
        }

        public static IProjectManager OpenProjectFile(string rovFilePath, string xmlSchemaPath, bool fullLoad = true, ServerLoginCancellationToken mascotConnectCancelToken = null)
        {
            return OpenProjectFile(CreateProjectFileDefinition(rovFilePath), xmlSchemaPath,fullLoad, mascotConnectCancelToken, false);
        }

        public static IProjectFileDefinition CreateRawFileDefinition(mdroDataSourceFormat_e format, string path, int sampleIndex=0)
        {
            ProjectFileDefinitionImpl def = new ProjectFileDefinitionImpl();
            def.IsRovProjectFile = false;
            def.DataSourceFormat = format;
            def.Path = path;
            // Zero or negative indexes leave SampleIndex at its default, so 0 means not set.
            if (sampleIndex > 0)
                def.SampleIndex = sampleIndex;
            return def;
        }

        public static IProjectFileDefinition CreateProjectFileDefinition(string path)
        {
            return new ProjectFileDefinitionImpl() { IsRovProjectFile = true, Path = path };
        }


        /// <summary>
        /// Returns true after a completed update, false when a remove or add fails (after undoing
        /// the finished steps), and null when an inconsistency is rejected or an exception is
        /// thrown.
        /// </summary>
        public static bool? ManageIndependentMultifile(IProjectManager manager, IEnumerable<IProject> toRemove, IEnumerable<IProjectFileDefinition> toAdd)
        {
            bool betweenOperationsSuccess = false;
            List<IProject> addedCorrectlyProjects = new List<IProject>();
            List<IProject> removedCorrectlyProjects = new List<IProject>();
            try
            {

                List<IProjectFileDefinition> inconsistantDefinitions = null;
                // Consistency is checked only when there is something to add; inconsistent
                // definitions go to the environment's handler, and without a handler the operation
                // continues anyway.
                if (toAdd != null && toAdd.Count() > 0 && !manager.Multiproject.CheckConsistency(toAdd, out inconsistantDefinitions))
                {
                    var errorHandlingDelegate = PurifierApiEnvironment.InconsistentIMAddProjectHandler;
                    if (errorHandlingDelegate != null)
                    {
                        bool? invokeResult = errorHandlingDelegate(inconsistantDefinitions);
                        // A handler answer of null or false aborts before anything has changed.
                        if (invokeResult == null || !invokeResult.Value)
                            return null;
                    }
                }
                

                // first remove, to liberate indexes
                foreach (IProject p in toRemove)
                {
                  // Removals run before additions so freed indexes can be reused; each successful
                  // removal is recorded for rollback.
                  if (manager.RemoveProjectFromIndependentMultifile(p))
                  {
                        removedCorrectlyProjects.Add(p);
                      betweenOperationsSuccess = true;
                  }
                  else
                  {
                        // betweenOperationsSuccess is true only if an earlier removal in this call
                        // succeeded, so a failure on the first removal leaves nothing to restore.
                        if (betweenOperationsSuccess)
                        {
                            foreach (Project proj in removedCorrectlyProjects)
                            {
                                manager.RestoreProjectToIndependentMultifile(proj);
                            }
                        }

                      return false;
                  }
                }
                  

                foreach (IProjectFileDefinition def in toAdd ?? Enumerable.Empty<IProjectFileDefinition>())
                {
                    if (manager.ExtendIndependentMultifileProject(def))
                    {
                        betweenOperationsSuccess = true;
                        // Takes the last entry of Projects as the one just added, which relies on
                        // the extension appending it.
                        addedCorrectlyProjects.Add(manager.Projects.Last());
                    }
                    else
                    {
                        // Rollback undoes additions first and then restores removed projects,
                        // returning the manager to its state before the call.
                        if(betweenOperationsSuccess)
                        {
                            // everything - upto addedCorrectlyProjects.Count
                            // being done succesfully, so remove/restore procedures
                            // do not lead to exception
                            foreach (Project p in addedCorrectlyProjects)
                            {
                                manager.RemoveProjectFromIndependentMultifile(p);
                            }

                            foreach (Project p in removedCorrectlyProjects)
                            {
                                manager.RestoreProjectToIndependentMultifile(p);
                            }
                        }

                        return false;
                    }
                }
            
                // False only when nothing was removed or added, for example with both lists empty;
                // cleanup is then skipped but the change notification still fires.
                if (betweenOperationsSuccess)
                {
                    foreach (IProject p in toRemove)
                    {
                        // Disposal errors are swallowed so one project cannot fail an update that
                        // has already been applied.
                        if (p is IDisposable)
                        {
                            try
                            {
                                (p as IDisposable).Dispose();
                            }
                            catch { }
                        }
                    }
                    
                    
                    // Every existing search is flagged for deletion once the project set has
                    // changed.
                    foreach (Search sr in manager.Searches)
                    {
                        sr.IsDelete = true;
                    }

                    // Ensures the current project's first source is marked loaded; First throws if
                    // that project has no sources.
                    if (!manager.GetProject(manager.Multiproject.CurrentProjectIndex).Sources.First().IsLoaded)
                        manager.GetProject(manager.Multiproject.CurrentProjectIndex).Sources.First().IsLoaded = true;
                }

                manager.RequestRaisePropertyChanged("Projects");
                return true;
            }
            catch(Exception e)
            {
                // Wraps the error, records it on the manager and logs it, then applies the same
                // rollback as a failed step before returning null.
                PurifierApiInternalException e2 = new PurifierApiInternalException(e);
                manager.addError(e2.ErrorCode, e2.Message);

                manager.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.PURIFIER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                
                if (betweenOperationsSuccess)
                {
                    // everything - upto addedCorrectlyProjects.Count
                    // being done succesfully, so remove/restore procedures
                    // do not lead to exception
                    foreach (Project p in addedCorrectlyProjects)
                    {
                        manager.RemoveProjectFromIndependentMultifile(p);
                    }

                    foreach (Project p in removedCorrectlyProjects)
                    {
                        manager.RestoreProjectToIndependentMultifile(p);
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// Casts the manager to ErrorHandler to record the not-licensed error; returning false
        /// reports that nothing was saved.
        /// </summary>
        private static bool coreNotLicencedSaveAsHandler(IProjectManager manager, string filename)
        {
            ((ErrorHandler)manager).addError(ErrorCodes_e.ERR_CORE_NOT_LICENSED);
            return false;
        }
    }       
}

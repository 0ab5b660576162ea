using System;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.Peptide;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.denovo;
using quasanix.purifier_api;

namespace quasanix.purifier_api.IndependentMultifile
{
  ///<summary>
  ///  Represents a source of mass spectrometry information in IndependentMultifile.dat format
  ///  </summary>
  public class IndependentMultifileSource : Source
  {
    private bool beenOpened_;
    private bool closing_;

    /// <summary>
    /// Readonly property.
    /// </summary>
    public override bool IsLoaded
    {
      get
      {
        return base.IsLoaded;
      }
    }

    /// <summary>
    /// The constructor only runs when the project manager is in IndependentMultifile mode;
    /// otherwise it throws before any state is set. When loaded is true the header read is skipped.
    /// </summary>
    internal IndependentMultifileSource(Project project, int index, bool loaded = false)
    {
      try
      {
        if (!project.ProjectManager.IsIndependentMultifile)
        {
          // throw exception, trying to construct an IndependentMultifile source with the wrong constructor
          throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_WRONG_CONSTRUCTOR, "Source");
        }
        Project = project;
        Index = index;
        if (loaded)
        {
          IsLoaded = true;
        }
        else
        {
          loadPurifierHeader();
        }
      }
      catch(Exception ex)
      {
        // Log and rethrow the exception
        project.ProjectManager.getLoggingMonitor().LogException(ex, ms_loggingmonitor.Source_e.DEBUG_SOURCE, PurifierApiEnvironment.IsLogExceptionStackTrace);
        // Rethrowing with "throw ex" resets the stack trace, so the logged exception is the only
        // record of where the failure began.
        throw ex;
      }
    }

    /// <summary>
    /// Checks all other independentMultifile sources to see if they are loaded, if they are, the source is unloaded and then removes the project from mdro.
    /// Calls doOpen on the project to load this source and then the SilentLoad implementation from the Source class is called.
    /// </summary>
    public override void SilentLoad()
    {
      // Only one project's source stays loaded at a time, so the first source of every other
      // project is unloaded before this one opens. Sources that are not Source instances are left
      // loaded.
      foreach (IProject project in Project.ProjectManager.Projects)
      {
        if (project != Project && project.Sources.First().IsLoaded)
        {
          ISource source = project.Sources.First();
          if (source is Source)
          {
            (source as Source).SilentUnload();
          }
        }
      }
      Project.MdroDataSourceCollection.LogMonitor = Project.ProjectManager.MdroLogMonitor;
      // DoOpen2 is skipped once beenOpened_ is true; Close resets that flag so a later load
      // reopens the data source.
      if (!beenOpened_)
      {
        Project.MdroDataSourceCollection.DoOpen2(Project.MdroDataSourceSpecCollection[Index], AdditionalDSSpecParameters);
        beenOpened_ = true;
      }
      Load();
      // The log and progress monitors are cleared after loading so the shared collection does not
      // keep reporting to them.
      Project.MdroDataSourceCollection.LogMonitor = null;
      Project.MdroDataSourceCollection.ProgressMonitor = null;
    }

    /// <summary>
    /// Same as SilentLoad but leaves other projects' sources loaded, so more than one can be
    /// resident at once.
    /// </summary>
    public void LoadWithoutUnloading()
    {
      Project.MdroDataSourceCollection.LogMonitor = Project.ProjectManager.MdroLogMonitor;
      if (!beenOpened_)
      {
        Project.MdroDataSourceCollection.DoOpen2(Project.MdroDataSourceSpecCollection[Index], AdditionalDSSpecParameters);
        beenOpened_ = true;
      }
      Load();
      Project.MdroDataSourceCollection.LogMonitor = null;
      Project.MdroDataSourceCollection.ProgressMonitor = null;
    }

    protected override void Load()
    {
      base.Load();
      // The current project index changes only when the base load actually succeeded.
      if (IsLoaded)
      {
        Project.ProjectManager.Multiproject.CurrentProjectIndex = Project.Index;
      }
    }


    /// <summary>
    /// closing_ is set only for the duration of SilentUnload, so Unload also drops the scan cache
    /// and closes the data source collection.
    /// </summary>
    internal void Close()
    {
      closing_ = true;
      SilentUnload();
      beenOpened_ = false;
      closing_ = false;
    }

    protected override void Unload()
    {
      try
      {
        // Spectra are always released, but the scan dictionary itself is cleared only on Close, so
        // a plain unload can keep the scan objects for reuse.
        lock (unloadLock_)
        {
          if (scans_ != null)
          {
            foreach (Scan scan in scans_.Values)
            {
              scan.DeleteSpectrum();
            }
          }

          if (SummedScans != null && SummedScans.Count > 0)
          {
            foreach (SummedScan scan in SummedScans)
            {
              scan.Dispose();
            }
            SummedScans.Clear();
          }

          if (closing_ && scans_ != null)
          {
            scans_.Clear();
            scans_ = null;
          }

          // Clearing these references can fail once the underlying instance has already gone;
          // those two exception types are swallowed so the unload still finishes.
          try
          {
            MdroScanCollection = null; //Won't be needed until it gets reloaded again
            MdroDataSource = null; //Should no longer be used when unloaded
            MdroDataSourceHeader = null; //Should no longer be used when unloaded

            if (closing_)
            {
              Project.MdroDataSourceCollection.CloseAll();
            }
          }
          catch (NullReferenceException)
          {
            // the MDRO instance has been unloaded
          }
          catch (System.Runtime.InteropServices.COMException)
          {
            // the MDRO instance has been unloaded
          }
        }
      }
      finally
      {
        // loaded_ is reset in finally so the source reports unloaded even if releasing scans
        // throws.
        loaded_ = false;
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using quasanix.msparser;
using quasanix.denovo;
using quasanix.purifier_api;
using mdroapi;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api
{
  /// <summary>
  /// Represents a set of peaks from a PeakLists object.
  /// </summary>
  public class PeakList : Utils.DynamicFields, IPeakListSource, IEnumerable<Peak>
  {
    #region Private variables

    /// <summary>
    /// The index of this peak list in the PeakLists collection.
    /// </summary>
    private int index_;

    /// <summary>
    /// A list of scans in the PeakList
    /// </summary>
    private List<Scan> scans_;

    /// <summary>
    ///  The number of precursors in the PeakList
    /// </summary>
    private int? precursorsCount_;

    /// <summary>
    /// The IPeakList object that this object represents.
    /// </summary>
    private IPeakList mdroPeakList_;
    
    /// <summary>
    /// The spectrum object referencing all the peaks in this PeakList object.
    /// </summary>
    private Spectrum spectrum_;

    #endregion

    #region Public properties

    /// <summary>
    /// The collection of PeakList objects that this object belongs to.
    /// </summary>
    public PeakLists PeakLists { get; private set; }

    /// <summary>
    /// The global polarity of the fragments in the PeakList
    /// </summary>
    public mdroIonPolarity_e FragmentPolarity
    {
      get
      {
        if (MdroPeakList != null)
        {
          try
          {
            // Any COM failure or a peak list that is not an IPeakList2 falls through to Unknown
            // rather than propagating.
            return ((MdroPeakList as IPeakList2).ScanType2).IonPolarity;
          }
          catch (COMException)
          {
          }
          catch (NullReferenceException)
          {
          }
        }

        return mdroIonPolarity_e.mdroIonPolarityUnknown;
      }
    }

    /// <summary>
    /// The number of precursors in the PeakList
    /// </summary>
    public int PrecursorCount
    {
      get
      {
        // The precursor count is cached on first read and never refreshed, so later changes to the
        // wrapped precursors are not seen here.
        if (!precursorsCount_.HasValue)
        {
          // A peak list that is not an IPeakList5 makes this throw a NullReferenceException, so
          // the cache stays empty and the next read tries again.
          precursorsCount_ = ((MdroPeakList as IPeakList5).Precursors).Count;
        }

        return precursorsCount_.Value;
      }
    }

    /// <summary>
    /// The average charge of the first Precursor (for instance, 2.5).
    /// </summary>
    public double AverageCharge
    {
      get
      {
        if (PrecursorCount > 0)
        {
          // The precursor collection is 1-based, so index 1 is the first precursor.
          return ((((MdroPeakList as IPeakList5).Precursors)[1]) as IPrecursor2).AverageCharge;
        }
        else
        {
          return 0;
        }
      }
    }

    /// <summary>
    /// The IPeakList object that this object represents.
    /// </summary>
    public IPeakList MdroPeakList
    {
      get
      {
        // A peak list passed to the constructor takes priority over a lookup by index in the
        // parent collection.
        if (mdroPeakList_ != null)
        {
          return mdroPeakList_;
        }
        else
        {
          try
          {
            // With no parent PeakLists this throws NullReferenceException and yields null; an
            // out-of-range index is not caught here.
            return PeakLists.MdroPeakListCollection[index_];
          }
          catch (NullReferenceException)
          {
            return null;
          }
        }
      }
    }

    /// <summary>
    /// The precursor referred to by the [PrecursorIndex]
    /// </summary>
    public IPrecursor Precursor 
    { 
      get 
      {
        try
        {
          // Any failure, including a bad PrecursorIndex or a non-IPeakList5 list, returns null
          // instead of throwing.
          return (MdroPeakList as IPeakList5).Precursors[PrecursorIndex];
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// The title of this PeakList object
    /// </summary>
    public String Title 
    {
      get
      {
        return MdroPeakList.Title;
      }
    }

    /// <summary>
    /// The number of charge states that this peaklist has
    /// </summary>
    public int PrecursorChargeCount
    {
      get
      {
        try
        {
          // Precursor may be null, in which case the dereference throws and the count reads as 0.
          return Precursor.ChargeCount;
        }
        catch(Exception)
        {
          return 0;
        }
      }
    }

    /// <summary>
    /// The ion mobility drift time of this peaklist
    /// </summary>
    public double? PrecursorIonMobility
    {
      get
      {
        try
        {
          // The drift time is only reported when the first source's format carries ion mobility;
          // otherwise null is returned even if the precursor exposes a value.
          if (Precursor != null && Precursor is IPrecursor3 && PurifierApiExtensionMethods.MdroExtensionMethods.DoesFormatHaveIonMobility(PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetProject(this).Sources.First().Format))
          {
            return (Precursor as IPrecursor3).IonMobility;
          }
        }
        catch (COMException)
        { }
        return null;
      }
    }

    /// <summary>
    /// The active scans collection, ie
    /// those that have been combined
    /// </summary>
    public IScanCollection Scans
    {
      get
      {
        return MdroPeakList.Scans;
      }
    }

    /// <summary>
    /// A collection of the scans that this peaklist represents,
    /// using PurifierAPI Scan objects
    /// </summary>
    public List<Scan> PurifierScans
    {
      get
      {
        if (scans_ == null)
        {
          // The list is created before the parent check, so without a parent an empty list is
          // cached and returned from then on.
          scans_ = new List<Scan>();
          if(PeakLists != null)
          {
            IScanCollection mdroScans = Scans;
            // The scan collection is 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= mdroScans.Count; i++)
            {
              IScan mdroScan = mdroScans[i];
              Scan scan;
              // Scans that the project cannot resolve are silently left out, so this list may be
              // shorter than Scans.
              if (PeakLists.Project.GetScan((mdroScan as mdroapi.Scan).SourceId, mdroScan.Id, out scan))
              {
                scans_.Add(scan);
              }
            }
          }
          else
          {
            PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.warning, ms_loggingmonitor.Source_e.purifier, 263067, "Trying to access PurifierScans property on PeakLists object which has not been constructed from a PurifierApi PeakLists object", 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1186);
          }
        }

        return scans_;
      }
    }

    /// <summary>
    /// Returns the m/z ratio of the precursor of this PeakList
    /// </summary>
    public double PrecursorMZRatio
    {
      get
      {
        // This falls back to the peak list's own precursor m/z when no active precursor can be
        // resolved.
        if (Precursor != null)
        {
          return Precursor.MZRatio;
        }
        else
        {
          return MdroPeakList.PrecursorMZRatio;
        }
      }
    }

    /// <summary>
    /// The charge of the active Precursor
    /// </summary>
    public int PrecursorCharge
    {
      get
      {
        // For the default precursor the peak list's own charge is used; for any other precursor
        // the first entry of its charge list is used.
        if (PrecursorIndex == 1)
        {
          return MdroPeakList.PrecursorCharge;
        }
        else
        {
          return PrecursorChargeList[0];
        }
      }
    }
    
    /// <summary>
    /// The possible charge states of the precursor as text, e.g. "2+,3+".
    /// </summary>
    public string PrecursorChargeStr
    {
      get
      {
        return string.Join(",", PrecursorChargeList.Select(c => string.Format("{0}{1}", Math.Abs(c), c < 0 ? "-" : "+")));
      }
    }

    /// <summary>
    /// The raw-data scans the peak list was made from.
    /// </summary>
    public IScanCollection MDROScans
    {
      get { return MdroPeakList == null ? null : MdroPeakList.Scans; }
    }

    /// <summary>
    /// Returns an array with all the possible charge states that the Precursor can have
    /// </summary>
    public int[] PrecursorChargeList
    {
      get
      {
        // The array is sized from ChargeCount, so a ChargeList holding more entries would overflow
        // it; a null Precursor throws here.
        int[] array = new int[Precursor.ChargeCount];
        int i = 0;

        dynamic chargeList = Precursor.ChargeList;
        foreach (int item in chargeList)
        {
          array[i] = item;
          i++;
        }

        return array;
      }
    }

    /// <summary>
    /// Returns the collection of Peaks present in this PeakList
    /// </summary>
    public mdroapi.PeakCollection Peaks
    {
      get
      {
        return MdroPeakList.Peaks;
      }
    }

    /// <summary>
    /// The spectrum object which describes all the peaks in this PeakList object.
    /// </summary>
    public Spectrum Spectrum
    {
      get
      {
        if (spectrum_ == null)
        {
          if(PeakLists != null)
          {
            // The spectrum is created once and cached, and it uses the project's composite
            // monitor.
            spectrum_ = new Spectrum((ISpectrum)(MdroPeakList as IPeakList5).CreateSpectrum(PeakLists != null ? PeakLists.Project.ProjectManager.MdroCompositeMonitor : null));
          }
          else
          {
            PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.warning, ms_loggingmonitor.Source_e.purifier, 263067, "Trying to access Spectrum property on PeakLists object which has not been constructed from a PurifierApi PeakLists object", 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1248);
          }
        }

        return spectrum_;
      }
    }

    /// <summary>
    /// The active precursor index into the collection of precursors stored in IPeakList.
    /// The active precursor is used, for example, when exporting to MGF format from Distiller.
    /// </summary>
    public int PrecursorIndex { get; private set; }

    /// <summary>
    /// Index of this PeakList object into the wrapped peaklist object
    /// </summary>
    public int Index
    {
      get
      {
        return index_;
      }
    }

    /// <summary>
    /// Number of peaks in the PeakList
    /// </summary>
    public int Count
    {
      get
      {
        return MdroPeakList.Peaks.Count;
      }
    }

    #endregion
    
    #region Public operators

    /// <summary>
    /// Returns the Peak at the specified index.
    /// </summary>
    public Peak this[int index]
    {
      get
      {
        // Peak indices are 1-based: valid values are 1 through Count, and 0 is rejected.
        if (index > 0 && index <= Count)
        {
          // Every access wraps the COM peak in a new Peak, so two reads of the same index give
          // distinct but equal objects.
          return new Peak(MdroPeakList.Peaks[index]);
        }
        else
        {
          throw new IndexOutOfRangeException();
        }
      }
    }
   
    #endregion

    #region PeakLists constructor methods

    /// <summary>
    /// With this constructor the IPeakList is resolved lazily from source by index on each access.
    /// </summary>
    public PeakList(PeakLists source, int index, int precursorIndex=1)
    {
      index_ = index;
      PrecursorIndex = precursorIndex;
      PeakLists = source;
    }

    /// <summary>
    /// Constructor for independent PurifierApi class
    /// </summary>
    /// <param name="peaklist">IPeakList object which the new object will refer to</param>
    /// <param name="index">Optional index of this peaklist in the IPeakList object</param>
    /// <param name="precursorIndex">Optional index of the precursor to be associated with this peaklist</param>
    public PeakList(IPeakList peaklist, int index = -1, int precursorIndex = 1, PeakLists parent = null)
    {
      index_ = index;
      PrecursorIndex = precursorIndex;
      mdroPeakList_ = peaklist;
      PeakLists = parent;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Prepares a peak list object for a denovo search
    /// </summary>
    /// <param name="denovo">A DenovoEngine object used to identify which peak selectors should be used.</param>
    /// <param name="chargeStateIndex">Which precursor charge is to be used in the query</param>
    /// <returns>A query object containing the passed in peak list, ready for denovo analysis</returns>
    public quasanix.denovo.DenovoQuery PreparePeakListForDenovo(quasanix.denovo.DenovoEngine denovo, int chargeStateIndex = -1, ErrorHandler errors = null)
    {
      try
      {
        if (!PurifierApiEnvironment.IsSearchToolbox)
        {
          PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.purifier, 262403, EnumerationExtensions.GetErrorString(ErrorCodes_e.ERR_SEARCH_TOOLBOX_NOT_LICENSED), 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1341);
          return null;
        }

        // A chargeStateIndex of -1 selects the active charge; any other value is a 0-based index
        // into PrecursorChargeList.
        DenovoQuery query = new DenovoQuery(PrecursorMZRatio, chargeStateIndex == -1 ? PrecursorCharge : PrecursorChargeList[chargeStateIndex], denovo);
        PurifierApiExtensionMethods.MdroExtensionMethods.PrepareDenovoQuery(this, denovo, ref query);
        return query;
      }
      catch (Exception e)
      {
        PurifierApiInternalException pae = new PurifierApiInternalException(e);
        PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.purifier, ((int)pae.ErrorCode), "preparePeakListForDenovo call failed", 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1350);
        PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.purifier, ((int)pae.ErrorCode), pae.Message, 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1351);
        if (errors != null)
        {
          // This HRESULT is mapped to a missing-charge-state error; every other failure is
          // reported with the wrapped exception's own code.
          if (e is COMException && (e as COMException).HResult == -2147219346)
          {
            errors.addError(ErrorCodes_e.ERR_DENOVO_MISSING_CHARGE_STATE, resources.ErrorMessages.ERR_DENOVO_MISSING_CHARGE_STATE);
          }
          else
          {
            errors.addError(pae.ErrorCode, pae.Message);
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Produces an IONS1 formatted string of this peak list.
    /// </summary>
    /// <param name="massSigFig">The number of significant figures to appear after the decimal place for mass.</param>
    /// <param name="intensitySigFig">The number of significant figures to appear after the decimal place for intensity.</param>
    /// <param name="dMinMass">The minimum mass of the peaks to be included.</param>
    /// <param name="dMaxMass">The maximum mass of the peaks to be included.</param>
    public string ExportToIons1Format(int massSigFig, int intensitySigFig, double dMinMass = 110.0, double dMaxMass = 150.0)
    {
      // PeakLists must be set, or this throws NullReferenceException.
      PeakListFormatOptions options = PeakLists.PeakListFormatOptions;
      // For example, massSigFig 4 and intensitySigFig 1 give "{0:F4}:{1:F1}", so a peak prints as
      // "123.4567:890.1".
      String template = "{0:F" + massSigFig + "}:{1:F" + intensitySigFig + "}";
      return PurifierApiExtensionMethods.MdroExtensionMethods.ExportToIons1Format(Peaks, template, options, dMinMass, dMaxMass);
    }

    public bool IsFromQuery(int query, Search search)
    {
      SearchPeptideManager m = search.PeptidesManager;
      int index = Index;
      // .Value throws when the search has no merged file index for this project.
      List<int> queries = m.GetPeakListQueries(index, PurifierApiExtensionMethods.SearchExtensionMethods.GetProjectMergedFileIndex(search, PeakLists.Project).Value);
      bool found = false;
      for (int i = 0; i < queries.Count; i++ )
      {
        if (queries[i] == query)
        {
          found = true;
          break;
        }
      }
      if (!found)
      {
        return false;
      }
      // With one precursor, a matching query needs no further charge or mass checks.
      if (PrecursorCount == 1)
      {
        return true;
      }
      
      int? observedCharge = search.GetObservedCharge(query);
      if (observedCharge.HasValue)
      {
        int[] charges = PrecursorChargeList;
        bool found1 = false;
        foreach (int i in charges)
        {
          if (i == observedCharge)
          {
            found1 = true;
            break;
          }
        }
        if (!found1)
        {
          return false;
        }
      }
      else
      {
        // With several precursors, a query that has no observed charge cannot be attributed, so it
        // does not match.
        return false;
      }

      double? observedMass = search.GetObserverMass(query);
      if (!observedMass.HasValue)
      {
        return false;
      }

      // The active precursor claims the query only when it is strictly closer to the observed mass
      // than every other precursor; a tie returns false.
      double thisMZ = Math.Abs(PrecursorMZRatio - observedMass.Value);
      IPrecursorCollection precursors = (MdroPeakList as IPeakList5).Precursors;
      int count = precursors.Count;
      // If no other precursor exists, minDiff stays at MaxValue and any finite distance wins.
      double minDiff = Double.MaxValue;
      for( int i = 1; i <= count; i++)
      {
        if (i != PrecursorIndex)
        {
          double iMZ = Math.Abs(precursors[i].MZRatio - observedMass.Value);
          if (iMZ < minDiff)
          {
            minDiff = iMZ;
          }
        }
      }

      return thisMZ < minDiff;
    }

    #endregion

    #region IPeakListSource implementation

    /// <summary>
    /// A PeakList is already its own source, so no conversion is done.
    /// </summary>
    PeakList IPeakListSource.ToPeakList()
    {
      return this;
    }

    #endregion

    #region Exposing all other properties from IPeakList

    public string ToPeakListString()
    {
      stmobjapi.StringVectorIOStream ios = new stmobjapi.StringVectorIOStream();
      (MdroPeakList as IPeakList5).ExportPeakList(ios, PeakLists.Project.ProjectManager.DistillerData.PeakListFormatOptions);
      // The exported vector is read as an object array, and each element is written as one line of
      // text.
      object[] s = ios.Vector as object[];
      System.Text.StringBuilder outputData = new System.Text.StringBuilder();
      foreach (object o in s)
      {
        outputData.AppendLine(o as string);
      }
      return outputData.ToString();
    }

    /// <summary>
    /// Enumeration re-reads Count on every step and yields fresh Peak wrappers in 1-based order.
    /// </summary>
    public IEnumerator<Peak> GetEnumerator()
    {
      for (int i = 1; i <= Count; i++)
      {
        yield return this[i];
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion
  }
}

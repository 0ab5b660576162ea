using System;
using System.Collections.Generic;
using BellaVia.CxT.Lc.UntU2.Interfaces;

namespace BellaVia.CxT.Lc.UntU2
{
  /// <summary>
  /// This class Wrapps the C-Interface of the the u2 data access dll paying attention for correct
  /// destructor and Finalize calls for both, the managed and unmanaged resources, withn .Net. For more 
  /// details read "Understanding finalization", Microsoft Corporation , Sept 2005 http://msdn2.microsoft.com/en-us/library/ms973837.aspx
  /// </summary> 
  public unsafe partial class UvDataWrapper : IDisposable
  {
    #region Members
    // ----  Members  ----
    private Read2DPtr* m_ppRead2D;
    private int m_Version;
    private double m_DeltaRT;
    private double m_StartRT;
    private bool m_IgnoreFirstSpectrum;
    private uint m_RefCount;
    #endregion

    #region Methods
    // ----  Methods  ----
    public void AddRef()
    {
      // Each holder that calls AddRef must call ReleaseRef exactly once, or the file stays open or
      // is closed while still in use.
      m_RefCount++;
    }

    /// <summary>
    /// Reference count shared by the Analysis and by every SpectrumCollection and Spectrum built on
    /// this wrapper. The native file is closed only when the last holder releases it. A release
    /// when the count is already zero does nothing, so an extra release can never make the count
    /// wrap around.
    /// </summary>
    public void ReleaseRef()
    {
      if (0 < m_RefCount)
      {
        m_RefCount--;
        if (0 == m_RefCount) Close();
      }
    }

    /// <summary>
    /// Count seen by callers. When the first stored spectrum is ignored, one is taken off: 10
    /// stored spectra give 9.
    /// </summary>
    public Int32 GetNumOfSpectra()
    {
      int retVal = GetNumOfSpectraNonSkipping();
      if (m_IgnoreFirstSpectrum) retVal--;
      return retVal;
    }

    public Double[] GetSpectrumData(Int32 index)
    {
      // Maps a caller index onto the stored index so the ignored first spectrum is skipped: caller
      // index 0 reads stored spectrum 1. GetSpectrumTime applies the same shift, so the data and
      // time for one index always match.
      if (m_IgnoreFirstSpectrum) index++;      
      return GetSpectrumDataNonSkipping(index);      
    }

    public Double GetSpectrumTime(Int32 index)
    {
      // Applies the same shift as GetSpectrumData, so a spectrum's time matches its data.
      if (m_IgnoreFirstSpectrum) index++;      
      return GetSpectrumTimeNonSkipping(index);      
    }
    #endregion

    #region Unmanaged Code
  // ----  Unmanaged Code  ----
    private double GetSpectrumTimeNonSkipping( Int32 index)
    {
      CheckOpen();      
      double retValue = 0.0;

      // version 256 ... no time per spectrum available, calculate it
      if( m_Version == 256 )
      {
        // Here the index is the stored index, already shifted past an ignored first spectrum.
        // Example: start 100, delta 50, index 3 gives 100 + 50 * 3 = 250.
        retValue = m_StartRT + m_DeltaRT * index;
      }
      else
      {
        // Every other version reads the time of each spectrum from the native reader.
        retValue = NativeMethods.Read2DGetSpectrumTime( NativeMethods.Read2DPtrGet( m_ppRead2D ), index);
      }

      return retValue;
    }
    #endregion
    #region Private Methods
    // ----  Private Methods  ----
    private void CheckOpen()
    {
      // A null native pointer marks a closed file. Every native access must check it first, so a
      // call after Close throws instead of passing a null pointer to native code.
      if ((IntPtr)m_ppRead2D == IntPtr.Zero)
      {
        throw new System.InvalidOperationException( "check open failed: u2 file is already closed");
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///Call Close() which should hold the unmanaged code to free unmanaged resources.
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
      //Actually it doesn't matter how we call dispose, we always clean up
      //do not clean up managed objects in both cases, just call close
      if (disposing)
      {
        //Dispose unmanaged resources
        this.Close();

      }
      else
      {        
        //Pay attention doing things in the finalizer. Look into finalizers in .NET! 
        this.Close();        
      }
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);            
      GC.SuppressFinalize(this);
    }

    #endregion
  }

  public unsafe partial class TraceDataWrapper : IDisposable
  {
    #region Members
    // ----  Members  ----
    private HsTracePtr* m_ppHsTrace;
    #endregion

    #region Unmanaged Code
    private void CheckOpen()
    {
      // A null native pointer marks a closed trace file. Checking it first makes a call after
      // Close throw instead of reaching native code.
      if ((IntPtr)m_ppHsTrace == IntPtr.Zero)
      {
        throw new System.InvalidOperationException( "check open failed: unt file is already closed");
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///Call Close() which should hold the unmanaged code to free unmanaged resources.
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
      //Actually it doesn't matter how we call dispose, we always clean up
      //do not clean up managed objects in both cases, just call close
      if (disposing)
      {
        //Dispose unmanaged resources
        this.Close();

      }
      else
      {
        //Pay attention doing things in the finalizer. Look into finalizers in .NET! 
        this.Close();
      }
    }
    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);      
      GC.SuppressFinalize(this);
    }

    #endregion
  }

  public partial class Analysis : IAnalysis
  {

    #region Members
    // ----  Members  ----
    private static String s_U2 = ".u2";
    private static String s_AnalogOnly = "analog only";
    private static String s_UvTraceFormat = "UV ({0}nm)";
    private static String s_DadTraceFormat = "DAD ({0})";
    private static String s_MsTraceFormat = "MS ({0})";

    private static String s_SampleInfoFilename = "sampleinfo.xml";
    private static String s_HssSearchPattern = "*.hss";
    private static String s_HssNodeSystemTimeInfo = "SystemTimeInfo";
    private static String s_HssNodeOffsetLC2 = "Offset_LC2";
    private static String s_HssNodeOffsetMS = "Offset_MS";
    private static String s_HssAttrValue = "Value";

    private TraceDataWrapper m_pTraceDataWrapper;
    private UvDataWrapper m_pUvDataWrapper;
    private System.Collections.Generic.List<ITraceDeclaration> m_pListTraceDecl;
    /// <summary>
    /// One entry per trace id. If Key is short.MinValue, the time axis comes from
    /// GetTimeTraceFor(Value). Otherwise Key is the trace that holds the times and Value is the
    /// trace that holds the values.
    /// </summary>
    private System.Collections.Generic.List<KeyValuePair<short, short>> m_pListHSIndex;
    private double m_dTimeOffsetLc1;
    private double m_dTimeOffsetLc2;
    private double m_dTimeOffsetMs;
    /// <summary>
    /// Current slot in the eight per-procedure trace-info entries. It is shared across successive
    /// GetTraceDeclChrom calls, so each chromatogram trace takes the next slot that is not cleared.
    /// Its value must be correct before the chromatogram traces are listed.
    /// </summary>
    private int m_iOffset;
    /// <summary>
    /// Index into m_pListTraceDecl of the DAD trace; -1 means there is none.
    /// </summary>
    private int m_DadIndex;
    private string m_SampleInfoPath;
    private string m_HssPath;
    #endregion

    #region Methods
    // ----  Methods  ----
    public virtual  ISpectrumCollection GetSpectrumCollection(int spectrumCollectionId)
    {
      ISpectrumCollection retVal = null;

      CheckOpen();

      retVal = null;

      if (null != m_pUvDataWrapper)
      {
        // Only one spectrum collection exists, so any id other than 0 is rejected. The check is
        // made only when a UV file is open; without one, null is returned for any id.
        if (0 != spectrumCollectionId)
          throw new ArgumentOutOfRangeException(
              string.Format("invalid index for spectrum collection: {0}", spectrumCollectionId));

        // The collection takes its own reference on the wrapper, so it stays usable until it is
        // disposed, even if the Analysis releases its own reference first.
        retVal = new SpectrumCollection(m_pUvDataWrapper);
      }

      return retVal;
    }

    public virtual  ISpectrumSourceDeclaration[] GetSpectrumSourceDeclarations()
    {
      ISpectrumSourceDeclaration[] retVal = null;
      ITraceDeclaration pDecl;
      string description;
      double[] xAxis = null;

      description = null;
      pDecl = null;

      CheckOpen();

      retVal = null;

      // With no UV file open, an empty array is returned rather than null, so callers can always
      // iterate the result.
      if (null != m_pUvDataWrapper)
      {
        xAxis = CalculateUvXAxis();

        Unit uOutUnit = Unit.U_NM;
        description = string.Empty;

        // A DAD trace lends its instrument and time offset to the spectra. Without one, empty
        // names and a zero offset are used.
        if (-1 < m_DadIndex)
        {
          pDecl = m_pListTraceDecl[m_DadIndex];
          retVal = new ISpectrumSourceDeclaration[]{ new SpectrumSourceDeclaration(xAxis, uOutUnit, description,
              pDecl.Instrument, pDecl.InstrumentId, 0, pDecl.TimeOffset )};
        }
        else
        {
          retVal = new ISpectrumSourceDeclaration[] { new SpectrumSourceDeclaration(xAxis, uOutUnit, description, "", "",
              0, 0.0)};
        }
      }
      else
      {
        retVal = new ISpectrumSourceDeclaration[0];
      }

      return retVal;
    }

    public virtual ITraceDataCollection GetTraceDataCollection(int traceId)
    {
      ITraceDataCollection retVal = null;

      CheckOpen();

      // Valid ids run from 0 to Count - 1. They are checked here before the list is indexed, so
      // the caller gets the trace count in the message.
      if (0 > traceId || m_pListHSIndex.Count <= traceId)
      {
        throw new IndexOutOfRangeException(
            string.Format("Index for trace collection is out of range: index is {0}, number of traces is {1}",
                            traceId, m_pListHSIndex.Count));
      }

      KeyValuePair<short, short> pIndex = m_pListHSIndex[traceId];

      retVal = null;
      // short.MinValue is the marker for a trace that has no time trace of its own, so its times
      // are fetched for the value trace itself.
      if (short.MinValue == pIndex.Key)
      {
        retVal = new TraceDataCollection(m_pTraceDataWrapper.GetTimeTraceFor(pIndex.Value),
                                         m_pTraceDataWrapper.GetTraceData(pIndex.Value));
      }
      else
      {
        // Both halves are plain trace indices here: Key gives the times and Value gives the
        // values.
        retVal = new TraceDataCollection(m_pTraceDataWrapper.GetTraceData(pIndex.Key),
                                         m_pTraceDataWrapper.GetTraceData(pIndex.Value));
      }

      return retVal;
    }

    public virtual ITraceDeclaration[] GetTraceDeclarations()
    {
      CheckOpen();
      // Returns a copy of the list, so callers cannot change the stored declarations.
      return m_pListTraceDecl.ToArray();
    }

    public virtual void Refresh()
    {
      CheckOpen();
      // Refresh is not supported; it still throws the closed-state error first if the analysis is
      // closed.
      throw new System.NotSupportedException("Analysis::Refresh");
    }

    public virtual byte[] SampleInfo
    {
      get
      {
        System.IO.FileStream stream = null;
        byte[] data = null;

        CheckOpen();

        byte[] retVal;
        // No sampleinfo.xml was found next to the trace file, so an empty array is returned rather
        // than null.
        if (null == m_SampleInfoPath)
        {
          retVal = new byte[0];
        }
        else
        {
          // The file is shared for reading so other readers are not blocked. It is opened again on
          // each access, so later edits to the file are picked up.
          using (stream = new System.IO.FileStream(m_SampleInfoPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
          {
            data = new byte[stream.Length];

            stream.Read(data, 0, (int)stream.Length);
          }
          retVal = data;
        }

        return retVal;
      }
    }

    public virtual void Close()
    {
      // Close is allowed only once. After this call the trace wrapper is null, so a second Close
      // or any other call throws.
      CheckOpen();
      if (null != m_pTraceDataWrapper)
      {
        m_pTraceDataWrapper.Close();
        // Disposes the wrapper and clears the field in one step. The null field is what CheckOpen
        // uses to detect a closed analysis.
        using (m_pTraceDataWrapper as IDisposable) { m_pTraceDataWrapper = null; }
      }

      if (null != m_pUvDataWrapper)
      {
        m_pUvDataWrapper.Close();
        // The UV wrapper is closed directly here, whatever its reference count; spectra still held
        // by callers can no longer read from it.
        using (m_pUvDataWrapper as IDisposable) { m_pUvDataWrapper = null; }
      }
    }
    #endregion

    #region Private Methods
    // ----  Private Methods  ----
    private void DestructorHelper()
    {
      if (null != m_pTraceDataWrapper)
      {
        using (m_pTraceDataWrapper as IDisposable) { }
      }

      if (null != m_pUvDataWrapper)
      {
        // Releases only this object's reference instead of closing the wrapper, so spectrum
        // collections that still hold a reference keep the UV file open.
        m_pUvDataWrapper.ReleaseRef();
      }
    }

    private void CheckFiles(string sPath)
    {
      string u2Path = null;
      string[] pHssFiles;
      string sSampleInfoPath;
      string dir;

      System.IO.FileInfo u2Info = null;

      sSampleInfoPath = null;
      dir = null;
      pHssFiles = null;

      // The existence check comes first, so a missing path gives a clear message instead of a
      // native error.
      if (!System.IO.File.Exists(sPath))
      {
        throw new ArgumentException(string.Format( "The file {0} does not exist.", sPath));
      }

      // check whether we access a valid unt file
      CheckFileVersion(sPath, 512, "Unt");

      // try to create the tracedata wrapper ... in case of failure Dispose() does "nothing" (bad style hack).
      m_pTraceDataWrapper = new TraceDataWrapper(sPath);

      // The UV spectrum file is found by swapping the extension on the trace file path in the same
      // folder, for example run.unt becomes run.u2.
      u2Path = System.IO.Path.ChangeExtension(sPath, s_U2);
      if (System.IO.File.Exists(u2Path))
      {
        u2Info = new System.IO.FileInfo(u2Path);
        // process u2 file ONLY if it has any data
        if (u2Info.Length != 7168)
        {
          // The version read here is handed on to the wrapper, which needs it to choose how
          // spectrum times are obtained.
          uint u2Version = CheckFileVersion(u2Path, 256, "U2");
          m_pUvDataWrapper = new UvDataWrapper(u2Path, u2Version);
        }
      }

      // search for sampleinfo.xml
      dir = System.IO.Path.GetDirectoryName(sPath);
      // sampleinfo.xml is looked up only in the folder of the trace file. The path is stored only
      // if the file exists; otherwise it stays null.
      sSampleInfoPath = System.IO.Path.Combine(dir, s_SampleInfoFilename);
      if (System.IO.File.Exists(sSampleInfoPath))
      {
        m_SampleInfoPath = sSampleInfoPath;
      }

      // search for *.hss .... if we find one, we'll store the path
      pHssFiles = System.IO.Directory.GetFiles(dir, s_HssSearchPattern);
      // More than one .hss file is an error. With none, m_HssPath keeps its earlier value.
      if (1 < pHssFiles.Length)
      {
        throw (new System.ArgumentException(
                           string.Format("the directory {0} contains more than one .hss file", dir)));
      }
      else if (1 == pHssFiles.Length)
      {
        m_HssPath = pHssFiles[0];
      }
    }

    private unsafe ITraceDeclaration GetTraceDecl( short hsTraceType, PROCEDURESTRUCT* info, int traceId)
    {
      ITraceDeclaration retVal = null;
      retVal = null;

      // Types not listed here fall through and return null, so callers must allow for a missing
      // declaration.
      switch (hsTraceType)
      {
        // Type 8 is refused outright, so listing the traces fails for any file that contains it.
        case 8:
          throw (new System.ArgumentException("Unsupported trace type: TRACETYPE_CHROM_DUMMY"));

        // chromatogram traces
        case 1:
        case 2:
        case 4:
        case 128:
          retVal = GetTraceDeclChrom(hsTraceType, info, traceId);
          break;

        // pump traces
        case 258:
        case 259:
        case 260:
        case 261:
        case 262:
        case 263:
        case 264:
        case 265:
          retVal = GetTraceDeclMisc(hsTraceType, info, traceId);
          break;

      }
      return retVal;
    }
    
    /// <summary>
    /// Collects data for chromatogramms of type TRACETYPE_CHROM, TRACETYPE_CHROM_AUX1, TRACETYPE_CHROM_AUX2 and TRACETYPE_CHROM_CV
    /// info should point to the structure returned by hsTraceGetProcedureInfo
    /// </summary>
    /// <param name="hsTraceType">type of the trace</param>
    /// <param name="info">PROCEDURESTRUCT of the analysis</param>
    /// <param name="traceId">Running id of the trace</param>
    /// <returns></returns>
    private unsafe ITraceDeclaration GetTraceDeclChrom(short hsTraceType, PROCEDURESTRUCT* info, int traceId)
    {
      int entry;
      string description = null;
      string deviceName = null;
      string instrumentId = null;

      ITraceDeclaration retVal;
      TraceType uTraceType = NativeMethods.ToTraceType(hsTraceType);
      // U_MAXUNIT marks a trace with no unit. It stays so only when no slot was found or the trace
      // is analog only.
      Unit uOutUnit = Unit.U_MAXUNIT;          // used to indicate dimension AFTER BinAbs baseline correction is appliead
      string entryString;
      string entryLower;

      entryString = string.Empty;

      instrumentId = null;
      deviceName = null;
      description = string.Empty;
      deviceName = string.Empty;
      instrumentId = string.Empty;
      double timeOffset = 0.0;

      // find valid entry in trace info, skipping cleared entries
      m_iOffset++;
      // Advances past cleared slots, where the trace type is 0. Only slots 0 to 7 are valid; past
      // 7 the loop stops and no slot is used.
      while (0 <= m_iOffset && m_iOffset < 8 && info->pTraceInfoAt(m_iOffset).dwTraceType == 0)
      {
        m_iOffset++;
      }

      // If every remaining slot was cleared, the declaration is built with empty names, zero
      // offset and U_MAXUNIT.
      if (0 <= m_iOffset && 8 > m_iOffset)
      {
        entry = (int)info->pTraceInfoAt(m_iOffset).dwTraceType;

        // True only for entry 1 to 4, which selects sub-type name 0 to 3. Example: entry 3 reads
        // name index 2.
        if (4 > entry - 1 && 0 < entry)
        {
          entryString = new string(info->pszSubTypeNameAt(entry - 1));
        }

        // DAD 1 or DAD 2
        if (1 == entry || 2 == entry)
        {
          // Type 2 is labelled by its device name as a DAD trace. The other chromatogram types are
          // labelled by their high acquisition wavelength as a UV trace.
          if (2 == hsTraceType)
          {
            deviceName = new string(info->pTraceInfoAt(m_iOffset).m_pszDeviceName);
            description = string.Format(s_DadTraceFormat, deviceName);
          }
          else
          {
            description = string.Format(s_UvTraceFormat, info->pTraceInfoAt(m_iOffset).dAcquisitionWavelengthHi);
          }

          // LC1 and LC2 detectors use their own time offsets, so each trace lines up with its own
          // source.
          if (1 == entry) timeOffset = m_dTimeOffsetLc1;
          else if (2 == entry) timeOffset = m_dTimeOffsetLc2;
        }
        // MSD 1 or MSD 2
        else if (3 == entry || 4 == entry)
        {
          deviceName = new string(info->pTraceInfoAt(m_iOffset).m_pszDeviceName);
          description = string.Format(s_MsTraceFormat, deviceName);
          // Both MS entries share a single MS time offset.
          timeOffset = m_dTimeOffsetMs;
        }
        
        
        // check analog only
        uOutUnit = Unit.U_MAU;

        // Compared in lower case so "Analog Only" and "ANALOG ONLY" match too. Analog traces then
        // lose their unit and get fixed labels.
        entryLower = entryString.ToLower();
        if (s_AnalogOnly == entryLower)
        {
          entryString = "Analog Input";
          description = "Analog Only";
          uOutUnit = Unit.U_MAXUNIT;
        }

      }
      retVal = new TraceDeclaration(description, entryString, instrumentId, timeOffset, traceId, uTraceType, uOutUnit);
      return retVal;
    }


    /// <summary>
    /// Collects data for chromatogramms of type TRACETYPE_PUMP_PRESSURE1, TRACETYPE_PUMP_PRESSURE2, TRACETYPE_PUMP_PRESSURE_COLUMN, TRACETYPE_FLOW, TRACETYPE_PUMP_SOLVENTA,
    ///	TRACETYPE_PUMP_SOLVENTB, TRACETYPE_PUMP_SOLVENTC, TRACETYPE_PUMP_SOLVENTD
    /// </summary>
    /// <param name="hsTraceType">type of the trace</param>
    /// <param name="info">PROCEDURESTRUCT of the analysis</param>
    /// <param name="traceId">Running id of the trace</param>
    private unsafe ITraceDeclaration GetTraceDeclMisc(short hsTraceType, PROCEDURESTRUCT* info, int traceId)
    {
      ITraceDeclaration retVal = null;
      retVal = null;    

      TraceType uTraceType = NativeMethods.ToTraceType(hsTraceType);

      // Pump, flow and solvent traces always get a zero time offset.
      double timeOffset = 0.0;

      switch (hsTraceType)
      {
        // pressure 1
        case 258: // TRACETYPE_PUMP_PRESSURE1:
          {
            string description = "LC Pump 1 Pressure";
            string empty = string.Empty;
            // The last argument is the pump number: 1 for pressure 1, 2 for pressure 2.
            retVal = new TraceDeclarationPump( description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_BAR, 1);
            break;
          }
        // pressure 2
        case 259: // TRACETYPE_PUMP_PRESSURE2:
          {
            string description = "LC Pump 2 Pressure";
            string empty = string.Empty;
            retVal = new TraceDeclarationPump(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_BAR, 2);
            break;
          }
        // column pressure
        case 260: // TRACETYPE_PUMP_PRESSURE_COLUMN:        
          {
            string description = "LC Column Pressure";
            string empty = string.Empty;
            retVal = new TraceDeclarationColumn(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_BAR, 1);
            break;
          }

        // flow
        case 261:// TRACETYPE_PUMP_FLOW:
          {
            string description = "Flow";
            string empty = string.Empty;
            retVal = new TraceDeclaration(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_ML_MIN);
            break;
          }
        // solvent A
        case 262:// TRACETYPE_PUMP_SOLVENTA:
          {
            string description = "Solvent A";
            string empty = string.Empty;
            // The last two arguments are pump and solvent. All solvent traces are on pump 1, with
            // solvent numbers 1 to 4 for A to D.
            retVal = new TraceDeclarationPumpSolvent(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_VOLPERCENT, 1, 1);
            break;
          }
        // solvent B
        case 263:// TRACETYPE_PUMP_SOLVENTB:
          {
            string description = "Solvent B";
            string empty = string.Empty;
            retVal = new TraceDeclarationPumpSolvent(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_VOLPERCENT, 1,2);
            break;
          }
        // solvent C
        case 264:// TRACETYPE_PUMP_SOLVENTC:
          {
            string description = "Solvent C";
            string empty = string.Empty;
            retVal = new TraceDeclarationPumpSolvent(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_VOLPERCENT, 1,3);
            break;
          }
        // solvent D
        case 265:// TRACETYPE_PUMP_SOLVENTD:
          {
            string description = "Solvent D";
            string empty = string.Empty;
            retVal = new TraceDeclarationPumpSolvent(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_VOLPERCENT, 1,4);
            break;
          }
          
        default:
          {
            string description = "Unknown trace";
            string empty = string.Empty;
            // Not reachable from GetTraceDecl, which passes only the listed pump types; it is kept
            // for any other caller.
            retVal = new TraceDeclaration(description, empty, empty, timeOffset, traceId, uTraceType, Unit.U_MAXUNIT);
            break;
          }
      }

      return retVal;
    }


    private void CheckOpen()
    {
      if (null == m_pTraceDataWrapper)
      {
        throw  new System.InvalidOperationException("Invalid operation: The analysis has already been closed");
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///Call DestructorHelper() which releases the data access wrappers.
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
      // The wrappers are released only on an explicit Dispose. From a finalizer nothing is done,
      // since the wrappers may already have been finalized.
      if (disposing)
      {
        //Dispose unmanaged resources
        DestructorHelper();

      }
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);      
      GC.SuppressFinalize(this);
    }

    #endregion
  }

  #region SpectrumCollection
  public class SpectrumCollection : ISpectrumCollection
  {
    #region Members

    // ----  Members  ----
    //smart pointer to control reference count for data access wrapper object
    private UvDataWrapper m_pUvDataWrapper;
    private int m_NumberOfSpectra;
    private bool m_Disposed;
    #endregion

    public virtual int NumberOfSpectra
    {
      get
      {
        return m_NumberOfSpectra;
      }
    }

    public virtual ISpectrum this[int index]
    {
      get
      {
        // Each access builds a new Spectrum that holds its own reference; the caller must dispose
        // it, or the UV file stays open.
        return new Spectrum(index, m_pUvDataWrapper);
      }
    }

    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public SpectrumCollection(UvDataWrapper pUvDataWrapper)
    {
      m_pUvDataWrapper = pUvDataWrapper;
      m_NumberOfSpectra = 0;

      m_NumberOfSpectra = m_pUvDataWrapper.GetNumOfSpectra();
      // The count is read before AddRef, so a wrapper that has already been closed throws here
      // without taking a reference.
      m_pUvDataWrapper.AddRef();
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
      //do not clean up managed objects, just call release ref
      if (disposing && !m_Disposed)
      {
         //Dispose unmanaged resources
          m_Disposed = true;
          m_pUvDataWrapper.ReleaseRef();
      }
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region SpectrumSourceDeclartion
  public partial class SpectrumSourceDeclaration : ISpectrumSourceDeclaration, IDisposable
  {
    #region Non trivial propertys
    // ----  Non trivial propertys  ----
    public virtual double[] XAxis
    {
      get
      {
        return m_pXAxis;
      }
    }
    public virtual string Description
    {
      get
      {
        return m_pDescription;
      }
    }
    public virtual string Instrument
    {
      get
      {
        return m_pInstrument;
      }
    }
    public virtual string InstrumentId
    {
      get
      {
        return m_pInstrumentId;
      }
    }
    #endregion
    #region Trivial Property Delegate
    // ----  Trivial Property Delegate  ----
    public virtual int SpectrumCollectionId
    {
      get
      {
        return m_SpecCollId;
      }
    }

    public virtual double TimeOffset
    {
      get
      {
        return m_TimeOffset;
      }
    }
    #endregion
    #region Members
    // ----  Members  ----
    private double[] m_pXAxis;
    private Unit m_uXAxisUnit;
    private string m_pDescription;
    private string m_pInstrument;
    private string m_pInstrumentId;
    private int m_SpecCollId;
    private double m_TimeOffset;
    #endregion
    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public SpectrumSourceDeclaration(double[] pXAxis, Unit uXAxisUnit, string description, string instrument,
        string instrumentId, int specCollId, double timeOffset)
    {
      m_pXAxis = pXAxis;
      m_uXAxisUnit = uXAxisUnit;
      m_pDescription = description;
      m_pInstrument = instrument;
      m_pInstrumentId = instrumentId;
      m_SpecCollId = specCollId;
      m_TimeOffset = timeOffset;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
  #endregion

  #region TraceDataCollection
  public class TraceDataCollection : ITraceDataCollection, IDisposable
  {
    #region Non trivial propertys
    // ----  Non trivial propertys  ----
    public virtual  double [] Times
    {
      get
      {
        return m_arrTimes;
      }
    }

    public virtual double [] Values
    {
      get
      {
        return m_arrValues;
      }
    }
    #endregion

    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public TraceDataCollection(double[] arrTimes, double[] arrValues)
   {
     m_arrTimes = arrTimes;
     m_arrValues = arrValues;

     // If the first time is later than the second, the first sample is dropped from both arrays.
     // Example: times {5, 1, 2} with values {a, b, c} become {1, 2} and {b, c}. Both arrays must
     // hold at least as many entries as the times.
     if (m_arrTimes.Length > 1 && m_arrTimes[0] > m_arrTimes[1])
     {
       uint size = (uint)(m_arrTimes.Length - 1);

       double[] pTimes = new double[size];
       double[] pValues = new double[size];

       Array.Copy(m_arrTimes, 1, pTimes, 0, (int)size);
       Array.Copy(m_arrValues, 1, pValues, 0, (int)size);

       m_arrTimes = pTimes;
       m_arrValues = pValues;
     }
   }
    #endregion

    #region Members
    // ----  Members  ----
    private double[] m_arrTimes;
    private double[] m_arrValues;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region TraceDeclaration
  public partial class TraceDeclaration : ITraceDeclaration, IDisposable
  {
    #region Non trivial properties
    // ----  Non trivial properties  ----
    public virtual string Description
    {
      get
      {
        return m_Description;
      }
    }

    public virtual string Instrument
    {
      get
      {
        return m_Instrument;
      }
    }

    public virtual string InstrumentId
    {
      get
      {
        return m_InstrumentId;
      }
    }
    #endregion
    #region Trivial properties Delegate
    // ----  Trivial properties Delegate  ----

    public virtual double TimeOffset
    {
      get
      {
        return m_TimeOffset;
      }
    }

    public virtual int TraceId
    {
      get
      {
        return m_TraceId;
      }
    }
    #endregion
    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public TraceDeclaration(string description,string instrument,string instrumentId, double timeOffset, int traceId, TraceType traceType, Unit unit)
    {
      m_Description = description;
      m_TimeOffset = timeOffset;
      m_TraceId = traceId;
      m_TraceType = traceType;
      m_Unit = unit;
      m_Instrument = instrument;
      m_InstrumentId = instrumentId;
    }
    #endregion

    #region Members
    // ----  Members  ----
    private string m_Description;
    private double m_TimeOffset;
    private int m_TraceId;
    private TraceType m_TraceType;
    private Unit m_Unit;
    private string m_Instrument;
    private string m_InstrumentId;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region TraceDeclarationColumn
  public partial class TraceDeclarationColumn : ITraceDeclarationColumn, IDisposable
  {
    #region Non trivial properties
    // ----  Non trivial properties  ----
    public virtual int Column
    {
      get
      {
        return m_Column;
      }
    }
    public virtual string Description
    {
      get
      {
        return m_Description;
      }
    }
    public virtual string Instrument
    {
      get
      {
        return m_Instrument;
      }
    }

    public virtual string InstrumentId
    {
      get
      {
        return m_InstrumentId;
      }
    }
    #endregion
    #region Trivial Property Delegate
    // ----  Trivial Property Delegate  ----

    public virtual double TimeOffset
    {
      get
      {
        return m_TimeOffset;
      }
    }

    public virtual int TraceId
    {
      get
      {
        return m_TraceId;
      }
    }
    #endregion
    #region Constructor Delegate
    // ----  Constructor Delegate  ----

    public TraceDeclarationColumn(string description, string instrument, string instrumentId, double timeOffset, int traceId, TraceType traceType, Unit unit, int column)
    {
      m_Description = description;
      m_TimeOffset = timeOffset;
      m_TraceId = traceId;
      m_TraceType = traceType;
      m_Unit = unit;
      m_Instrument = instrument;
      m_InstrumentId = instrumentId;
      m_Column = column;
    }

    #endregion
    #region Members
    // ----  Members  ----
    private string m_Description;
    private double m_TimeOffset;
    private int m_TraceId;
    private TraceType m_TraceType;
    private Unit m_Unit;
    private string m_Instrument;
    private string m_InstrumentId;
    private int m_Column;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region TraceDeclarationPump
  public partial class TraceDeclarationPump : ITraceDeclarationPump, IDisposable
  {
    #region Non trivial properties
    // ----  Non trivial properties  ----
    public virtual int Pump
    {
      get
      {
        return m_Pump;
      }
    }
    public virtual string Description
    {
      get
      {
        return m_Description;
      }
    }
    public virtual string Instrument
    {
      get
      {
        return m_Instrument;
      }
    }

    public virtual string InstrumentId
    {
      get
      {
        return m_InstrumentId;
      }
    }
    #endregion

    #region Trivial Property Delegate
    // ----  Trivial Property Delegate  ----

    public virtual double TimeOffset
    {
      get
      {
        return m_TimeOffset;
      }
    }

    public virtual int TraceId
    {
      get
      {
        return m_TraceId;
      }
    }
    #endregion
    #region Constructor Delegate
    // ----  Constructor Delegate  ----

    public TraceDeclarationPump(string description, string instrument, string instrumentId, double timeOffset, int traceId, TraceType traceType, Unit unit, int pump)
    {
      m_Description = description;
      m_TimeOffset = timeOffset;
      m_TraceId = traceId;
      m_TraceType = traceType;
      m_Unit = unit;
      m_Instrument = instrument;
      m_InstrumentId = instrumentId;
      m_Pump = pump;
    }

    #endregion
    #region Members
    // ----  Members  ----
    private string m_Description;
    private double m_TimeOffset;
    private int m_TraceId;
    private TraceType m_TraceType;
    private Unit m_Unit;
    private string m_Instrument;
    private string m_InstrumentId;
    private int m_Pump;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region TraceDeclarationPumpSolvent
  public partial class TraceDeclarationPumpSolvent : ITraceDeclarationPumpSolvent, IDisposable
  {
    #region Non trivial properties
    // ----  Non trivial properties  ----

    public virtual int Solvent
    {
      get
      {
        return m_Solvent;
      }
    }

    public virtual int Pump
    {
      get
      {
        return m_Pump;
      }
    }
    public virtual string Description
    {
      get
      {
        return m_Description;
      }
    }
    public virtual string Instrument
    {
      get
      {
        return m_Instrument;
      }
    }

    public virtual string InstrumentId
    {
      get
      {
        return m_InstrumentId;
      }
    }
    #endregion

    #region Trivial Property Delegate
    // ----  Trivial Property Delegate  ----

    public virtual double TimeOffset
    {
      get
      {
        return m_TimeOffset;
      }
    }

    public virtual int TraceId
    {
      get
      {
        return m_TraceId;
      }
    }
    #endregion
    #region Constructor Delegate
    // ----  Constructor Delegate  ----

    public TraceDeclarationPumpSolvent(string description, string instrument, string instrumentId, double timeOffset, int traceId, TraceType traceType, Unit unit, int pump, int solvent)
    {
      m_Description = description;
      m_TimeOffset = timeOffset;
      m_TraceId = traceId;
      m_TraceType = traceType;
      m_Unit = unit;
      m_Instrument = instrument;
      m_InstrumentId = instrumentId;
      m_Pump = pump;
      m_Solvent = solvent;
    }

    #endregion
    #region Members
    // ----  Members  ----
    private string m_Description;
    private double m_TimeOffset;
    private int m_TraceId;
    private TraceType m_TraceType;
    private Unit m_Unit;
    private string m_Instrument;
    private string m_InstrumentId;
    private int m_Pump;
    private int m_Solvent;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
    /// </summary>
    /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
    ///</param>
    ///      
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
      // and prevent finalization code for this object from executing a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion 
}

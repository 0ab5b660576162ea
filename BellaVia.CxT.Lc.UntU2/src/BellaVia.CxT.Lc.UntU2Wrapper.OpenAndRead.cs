using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using BellaVia.CxT.Lc.UntU2.Interfaces;

namespace BellaVia.CxT.Lc.UntU2
{
  public unsafe partial class UvDataWrapper
  {
    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public UvDataWrapper(string u2Path, uint version)
    {
      m_ppRead2D = NativeMethods.Read2DOpen(u2Path);
      m_Version = (int)version;

      U2HEADER header = NativeMethods.Read2DGetHeader(NativeMethods.Read2DPtrGet(m_ppRead2D));
      m_StartRT = header.dStartRT;
      m_DeltaRT = header.dDeltaRT;
      m_IgnoreFirstSpectrum = 0 != header.bIgnoreFirstSpectrum;

      // The Analysis that creates the wrapper holds the first reference.
      m_RefCount = 1;
    }

    ~UvDataWrapper()
    {
      Dispose(false);
    }
    #endregion

    #region Unmanaged Code
    // ----  Unmanaged Code  ----
    public void Close()
    {
      // Close may be called again (Close, then Dispose); only the first call closes the file.
      if ((IntPtr)m_ppRead2D != IntPtr.Zero)
      {
        NativeMethods.Read2DClose(m_ppRead2D);
        m_ppRead2D = null;
      }
    }

    public Int32 GetNumOfSpectraNonSkipping()
    {
      CheckOpen();
      return NativeMethods.Read2DGetNumOfSpectra(NativeMethods.Read2DPtrGet(m_ppRead2D));
    }

    public Double[] GetSpectrumDataNonSkipping(Int32 index)
    {
      CheckOpen();
      return NativeMethods.Read2DGetSpectrum(NativeMethods.Read2DPtrGet(m_ppRead2D), index);
    }

    internal U2HEADER GetHeader()
    {
      CheckOpen();
      return NativeMethods.Read2DGetHeader(NativeMethods.Read2DPtrGet(m_ppRead2D));
    }
    #endregion
  }

  public unsafe partial class TraceDataWrapper
  {
    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    public TraceDataWrapper(string untPath)
    {
      m_ppHsTrace = NativeMethods.hsTraceOpen(untPath);
    }

    ~TraceDataWrapper()
    {
      Dispose(false);
    }
    #endregion

    #region Unmanaged Code
    // ----  Unmanaged Code  ----
    public void Close()
    {
      // Close may be called again (Close, then Dispose); only the first call closes the file.
      if ((IntPtr)m_ppHsTrace != IntPtr.Zero)
      {
        NativeMethods.hsTraceClose(m_ppHsTrace);
        m_ppHsTrace = null;
      }
    }

    public double[] GetTraceData(short index)
    {
      CheckOpen();
      return NativeMethods.hsTraceGetTraceData(m_ppHsTrace, index);
    }

    public double[] GetTimeTraceFor(short index)
    {
      CheckOpen();
      return NativeMethods.hsTraceGetTimeTrace(m_ppHsTrace, index);
    }

    internal PROCEDURESTRUCT* GetProcedureInfo()
    {
      CheckOpen();
      return NativeMethods.hsTraceGetProcedureInfo(m_ppHsTrace);
    }

    internal short GetNumOfTraces()
    {
      CheckOpen();
      return NativeMethods.hsTraceGetNumOfTraces(m_ppHsTrace);
    }

    internal short GetTraceType(short index)
    {
      CheckOpen();
      return NativeMethods.hsTraceGetTraceType(m_ppHsTrace, index);
    }

    /// <summary>The trace that holds the times of trace index, or -1 if its times are evenly spaced.</summary>
    internal short GetTimeTraceIndex(short index)
    {
      CheckOpen();
      return NativeMethods.hsTraceGetTimeTraceIndex(m_ppHsTrace, index);
    }
    #endregion
  }

  public partial class Analysis
  {
    #region Constructor Delegate
    // ----  Constructor Delegate  ----
    /// <summary>
    /// Opens the .unt trace file sPath with the .u2, sampleinfo.xml and *.hss files beside it.
    /// </summary>
    public Analysis(string sPath)
    {
      m_pListTraceDecl = new List<ITraceDeclaration>();
      m_pListHSIndex = new List<KeyValuePair<short, short>>();
      m_DadIndex = -1;
      m_iOffset = -1;

      CheckFiles(sPath);
      // the offsets are read first, as the chromatogram declarations take them
      ReadTimeOffsets();
      ReadTraceDeclarations();
    }
    #endregion

    #region Private Methods
    // ----  Private Methods  ----
    /// <summary>
    /// Reads the first line of the file, "tag version", and returns the version. Throws if the tag
    /// differs or the version is older than expectedVersion.
    /// </summary>
    private uint CheckFileVersion(string sPath, int expectedVersion, string tag)
    {
      string line;
      using (System.IO.StreamReader reader = new System.IO.StreamReader(sPath))
      {
        line = reader.ReadLine() ?? string.Empty;
      }

      string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      uint version;
      if (2 > fields.Length || tag != fields[0] || !uint.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out version)
          || version < expectedVersion)
      {
        throw new ArgumentException(
            string.Format("The file {0} is no {1} file of version {2} or later.", sPath, tag, expectedVersion));
      }
      return version;
    }

    /// <summary>
    /// Wavelengths in nm of the points of each UV spectrum.
    /// </summary>
    private double[] CalculateUvXAxis()
    {
      U2HEADER header = m_pUvDataWrapper.GetHeader();
      double[] retVal = new double[header.nPoints];
      for (int i = 0; i < retVal.Length; i++)
      {
        retVal[i] = header.dStartWavelength + header.dWavelengthStep * i;
      }
      return retVal;
    }

    /// <summary>
    /// Reads the LC 2 and MS time offsets from the .hss file; LC 1 is the reference and keeps 0.
    /// </summary>
    private void ReadTimeOffsets()
    {
      if (null == m_HssPath) return;

      XmlDocument doc = new XmlDocument();
      doc.Load(m_HssPath);
      XmlElement timeInfo = doc.GetElementsByTagName(s_HssNodeSystemTimeInfo)[0] as XmlElement;
      if (null == timeInfo) return;

      m_dTimeOffsetLc2 = ReadHssValue(timeInfo[s_HssNodeOffsetLC2]);
      m_dTimeOffsetMs = ReadHssValue(timeInfo[s_HssNodeOffsetMS]);
    }

    private static double ReadHssValue(XmlElement node)
    {
      if (null == node || !node.HasAttribute(s_HssAttrValue)) return 0.0;
      return double.Parse(node.GetAttribute(s_HssAttrValue), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Lists one declaration per trace of a known type. Its trace id is its place in the list;
    /// m_pListHSIndex keeps, at the same place, where its times and values are read.
    /// </summary>
    private unsafe void ReadTraceDeclarations()
    {
      PROCEDURESTRUCT* info = m_pTraceDataWrapper.GetProcedureInfo();
      short count = m_pTraceDataWrapper.GetNumOfTraces();

      for (short i = 0; i < count; i++)
      {
        short hsTraceType = m_pTraceDataWrapper.GetTraceType(i);
        ITraceDeclaration decl = GetTraceDecl(hsTraceType, info, m_pListTraceDecl.Count);
        // time traces and unknown types have no declaration
        if (null == decl) continue;

        if (2 == hsTraceType && -1 == m_DadIndex) m_DadIndex = m_pListTraceDecl.Count;
        m_pListTraceDecl.Add(decl);

        short timeIndex = m_pTraceDataWrapper.GetTimeTraceIndex(i);
        m_pListHSIndex.Add(new KeyValuePair<short, short>(0 > timeIndex ? short.MinValue : timeIndex, i));
      }
    }
    #endregion
  }

  public partial class SpectrumSourceDeclaration
  {
    public virtual Unit XAxisUnit
    {
      get
      {
        return m_uXAxisUnit;
      }
    }
  }

  public partial class TraceDeclaration
  {
    public virtual TraceType Type
    {
      get
      {
        return m_TraceType;
      }
    }

    public virtual Unit TraceUnit
    {
      get
      {
        return m_Unit;
      }
    }
  }

  public partial class TraceDeclarationColumn
  {
    public virtual TraceType Type
    {
      get
      {
        return m_TraceType;
      }
    }

    public virtual Unit TraceUnit
    {
      get
      {
        return m_Unit;
      }
    }
  }

  public partial class TraceDeclarationPump
  {
    public virtual TraceType Type
    {
      get
      {
        return m_TraceType;
      }
    }

    public virtual Unit TraceUnit
    {
      get
      {
        return m_Unit;
      }
    }
  }

  public partial class TraceDeclarationPumpSolvent
  {
    public virtual TraceType Type
    {
      get
      {
        return m_TraceType;
      }
    }

    public virtual Unit TraceUnit
    {
      get
      {
        return m_Unit;
      }
    }
  }
}

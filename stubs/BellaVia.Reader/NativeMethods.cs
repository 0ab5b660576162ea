// Stand-in for the native data access library that 011 (BellaVia.CxT.Lc.UntU2) calls: the .unt trace
// reader (hsTrace* calls, HsTracePtr, PROCEDURESTRUCT) and the .u2 spectrum reader (Read2D* calls,
// Read2DPtr). The vendor's binary formats cannot be had, so this managed code reads a plain text
// layout of both files, described here. Numbers use '.' as decimal point; fields are separated by
// blanks; empty lines and lines starting with '#' are ignored.
//
// <name>.unt (the analysis file that is opened):
//   Unt 512                               first line: tag and version (checked by 011, 512 or later)
//   slot <i> <entry> <wavelength> <device name>
//                                         trace-info slot i (0..7) of the procedure. entry 1/2 is the
//                                         DAD/UV of LC 1/2, 3/4 the MSD 1/2, 0 (or a slot not listed)
//                                         a cleared slot; wavelength is the high acquisition
//                                         wavelength in nm; the device name is the rest of the line.
//   subtype <i> <name>                    sub-type name i (0..3), read for entry i+1 ("analog only"
//                                         marks an analog input).
//   trace <type> step <start> <interval> <v0> <v1> ...
//                                         a trace of hs trace type <type> whose times are
//                                         start + interval * n.
//   trace <type> times <k> <v0> <v1> ...  a trace whose times are the values of trace k (traces are
//                                         counted from 0 in the order of their lines).
//   Trace types: 1, 2, 4, 128 chromatograms (2 is the DAD trace), 8 dummy chromatogram, 258..265
//   pump pressure 1, pressure 2, column pressure, flow, solvent A..D. A trace of type 0 lists no
//   trace of its own; it only holds the times of other traces. Times and values are handed on as
//   written.
//
// <name>.u2 (optional, beside the .unt): bytes 0..7167 are the header, text lines padded to exactly
// 7168 bytes with NUL bytes or blanks; a file of only the header holds no spectra.
//   U2 <version>                          first line: tag and version (checked by 011, 256 or later)
//   StartRT <ms>                          time of the first spectrum (version 256)
//   DeltaRT <ms>                          time between two spectra (version 256)
//   Wavelength <first nm> <step nm> <number of points>
//   IgnoreFirstSpectrum <0 or 1>
// From byte 7168 on, one spectrum per line: for version 256 its intensities, for later versions its
// time in ms followed by its intensities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using BellaVia.CxT.Lc;

namespace BellaVia.CxT.Lc.UntU2.Interfaces
{
  /// <summary>Handle of an open .unt file.</summary>
  public struct HsTracePtr
  {
    public IntPtr m_pTrace;
  }

  /// <summary>Handle of an open .u2 file.</summary>
  public struct Read2DPtr
  {
    public IntPtr m_pRead2D;
  }

  /// <summary>One trace-info slot of the procedure.</summary>
  public unsafe struct TRACEINFO
  {
    public uint dwTraceType;
    public double dAcquisitionWavelengthHi;
    public char* m_pszDeviceName;
  }

  /// <summary>Procedure of a .unt file: 8 trace-info slots and 4 sub-type names.</summary>
  public unsafe struct PROCEDURESTRUCT
  {
    public TRACEINFO* m_pTraceInfo;
    public char** m_ppszSubTypeName;

    public TRACEINFO pTraceInfoAt(int i)
    {
      return m_pTraceInfo[i];
    }

    public char* pszSubTypeNameAt(int i)
    {
      return m_ppszSubTypeName[i];
    }
  }

  /// <summary>Header of a .u2 file.</summary>
  public struct U2HEADER
  {
    public uint dwVersion;
    public double dStartRT;
    public double dDeltaRT;
    public double dStartWavelength;
    public double dWavelengthStep;
    public int nPoints;
    public int bIgnoreFirstSpectrum;
  }

  public static unsafe class NativeMethods
  {
    public const int U2HeaderSize = 7168;
    private const int s_NumTraceInfo = 8;
    private const int s_NumSubTypeNames = 4;

    #region .unt
    private class UntTrace
    {
      public short Type;
      public short TimeTrace = -1;
      public double Start;
      public double Interval;
      public double[] Values;
    }

    private class UntFile
    {
      public List<UntTrace> Traces = new List<UntTrace>();
      public PROCEDURESTRUCT* Procedure;
      public List<IntPtr> Allocations = new List<IntPtr>();
    }

    public static HsTracePtr* hsTraceOpen(string path)
    {
      UntFile file = new UntFile();
      uint[] entries = new uint[s_NumTraceInfo];
      double[] wavelengths = new double[s_NumTraceInfo];
      string[] deviceNames = new string[s_NumTraceInfo];
      string[] subTypeNames = new string[s_NumSubTypeNames];

      string[] lines = File.ReadAllLines(path);
      // line 0 is the tag and version
      for (int n = 1; n < lines.Length; n++)
      {
        string[] f = lines[n].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (0 == f.Length || f[0].StartsWith("#")) continue;
        try
        {
          switch (f[0])
          {
            case "slot":
              {
                int i = int.Parse(f[1], CultureInfo.InvariantCulture);
                entries[i] = uint.Parse(f[2], CultureInfo.InvariantCulture);
                wavelengths[i] = ParseDouble(f[3]);
                deviceNames[i] = string.Join(" ", f, 4, f.Length - 4);
                break;
              }
            case "subtype":
              subTypeNames[int.Parse(f[1], CultureInfo.InvariantCulture)] = string.Join(" ", f, 2, f.Length - 2);
              break;
            case "trace":
              {
                UntTrace trace = new UntTrace();
                trace.Type = short.Parse(f[1], CultureInfo.InvariantCulture);
                int first;
                if ("step" == f[2])
                {
                  trace.Start = ParseDouble(f[3]);
                  trace.Interval = ParseDouble(f[4]);
                  first = 5;
                }
                else if ("times" == f[2])
                {
                  trace.TimeTrace = short.Parse(f[3], CultureInfo.InvariantCulture);
                  first = 4;
                }
                else throw new FormatException("expected 'step' or 'times'");
                trace.Values = new double[f.Length - first];
                for (int v = first; v < f.Length; v++) trace.Values[v - first] = ParseDouble(f[v]);
                file.Traces.Add(trace);
                break;
              }
            default:
              throw new FormatException("unknown record '" + f[0] + "'");
          }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
          throw new FormatException(string.Format("{0}, line {1}: {2}", path, n + 1, e.Message), e);
        }
      }
      foreach (UntTrace trace in file.Traces)
      {
        if (trace.TimeTrace >= file.Traces.Count)
          throw new FormatException(string.Format("{0}: no trace {1} holds times", path, trace.TimeTrace));
      }

      // the procedure lives in unmanaged memory, as the callers read it through pointers
      file.Procedure = (PROCEDURESTRUCT*)Alloc(file, sizeof(PROCEDURESTRUCT));
      file.Procedure->m_pTraceInfo = (TRACEINFO*)Alloc(file, s_NumTraceInfo * sizeof(TRACEINFO));
      file.Procedure->m_ppszSubTypeName = (char**)Alloc(file, s_NumSubTypeNames * sizeof(char*));
      for (int i = 0; i < s_NumTraceInfo; i++)
      {
        file.Procedure->m_pTraceInfo[i].dwTraceType = entries[i];
        file.Procedure->m_pTraceInfo[i].dAcquisitionWavelengthHi = wavelengths[i];
        file.Procedure->m_pTraceInfo[i].m_pszDeviceName = AllocString(file, deviceNames[i]);
      }
      for (int i = 0; i < s_NumSubTypeNames; i++)
      {
        file.Procedure->m_ppszSubTypeName[i] = AllocString(file, subTypeNames[i]);
      }

      HsTracePtr* ppTrace = (HsTracePtr*)Marshal.AllocHGlobal(sizeof(HsTracePtr));
      ppTrace->m_pTrace = GCHandle.ToIntPtr(GCHandle.Alloc(file));
      return ppTrace;
    }

    public static void hsTraceClose(HsTracePtr* ppTrace)
    {
      GCHandle handle = GCHandle.FromIntPtr(ppTrace->m_pTrace);
      foreach (IntPtr p in ((UntFile)handle.Target).Allocations) Marshal.FreeHGlobal(p);
      handle.Free();
      Marshal.FreeHGlobal((IntPtr)ppTrace);
    }

    public static PROCEDURESTRUCT* hsTraceGetProcedureInfo(HsTracePtr* ppTrace)
    {
      return Unt(ppTrace).Procedure;
    }

    public static short hsTraceGetNumOfTraces(HsTracePtr* ppTrace)
    {
      return (short)Unt(ppTrace).Traces.Count;
    }

    public static short hsTraceGetTraceType(HsTracePtr* ppTrace, short index)
    {
      return Unt(ppTrace).Traces[index].Type;
    }

    /// <summary>The trace holding the times of trace index, or -1 for evenly spaced times.</summary>
    public static short hsTraceGetTimeTraceIndex(HsTracePtr* ppTrace, short index)
    {
      return Unt(ppTrace).Traces[index].TimeTrace;
    }

    public static double[] hsTraceGetTraceData(HsTracePtr* ppTrace, short index)
    {
      return (double[])Unt(ppTrace).Traces[index].Values.Clone();
    }

    /// <summary>The times of trace index, one per value.</summary>
    public static double[] hsTraceGetTimeTrace(HsTracePtr* ppTrace, short index)
    {
      UntTrace trace = Unt(ppTrace).Traces[index];
      if (0 <= trace.TimeTrace) return hsTraceGetTraceData(ppTrace, trace.TimeTrace);
      double[] times = new double[trace.Values.Length];
      for (int i = 0; i < times.Length; i++) times[i] = trace.Start + trace.Interval * i;
      return times;
    }

    /// <summary>
    /// Chromatogram type 128 (CV) is a calculated trace; every other trace is recorded data.
    /// </summary>
    public static TraceType ToTraceType(short hsTraceType)
    {
      return 128 == hsTraceType ? TraceType.CalculatedTrace : TraceType.RawDataTrace;
    }

    private static UntFile Unt(HsTracePtr* ppTrace)
    {
      return (UntFile)GCHandle.FromIntPtr(ppTrace->m_pTrace).Target;
    }

    private static IntPtr Alloc(UntFile file, int size)
    {
      IntPtr p = Marshal.AllocHGlobal(size);
      file.Allocations.Add(p);
      return p;
    }

    private static char* AllocString(UntFile file, string s)
    {
      IntPtr p = Marshal.StringToHGlobalUni(s ?? string.Empty);
      file.Allocations.Add(p);
      return (char*)p;
    }
    #endregion

    #region .u2
    private class U2File
    {
      public U2HEADER Header;
      public List<double> Times = new List<double>();
      public List<double[]> Spectra = new List<double[]>();
    }

    public static Read2DPtr* Read2DOpen(string path)
    {
      U2File file = new U2File();
      byte[] data = File.ReadAllBytes(path);
      int headerSize = Math.Min(U2HeaderSize, data.Length);
      string[] header = Encoding.ASCII.GetString(data, 0, headerSize).Split('\n');
      string[] body = Encoding.ASCII.GetString(data, headerSize, data.Length - headerSize).Split('\n');

      for (int n = 0; n < header.Length; n++)
      {
        string[] f = header[n].Trim('\0', '\r', ' ', '\t').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (0 == f.Length || f[0].StartsWith("#")) continue;
        switch (f[0])
        {
          case "U2": file.Header.dwVersion = uint.Parse(f[1], CultureInfo.InvariantCulture); break;
          case "StartRT": file.Header.dStartRT = ParseDouble(f[1]); break;
          case "DeltaRT": file.Header.dDeltaRT = ParseDouble(f[1]); break;
          case "Wavelength":
            file.Header.dStartWavelength = ParseDouble(f[1]);
            file.Header.dWavelengthStep = ParseDouble(f[2]);
            file.Header.nPoints = int.Parse(f[3], CultureInfo.InvariantCulture);
            break;
          case "IgnoreFirstSpectrum": file.Header.bIgnoreFirstSpectrum = int.Parse(f[1], CultureInfo.InvariantCulture); break;
          default: throw new FormatException(string.Format("{0}: unknown header entry '{1}'", path, f[0]));
        }
      }

      // version 256 stores no time per spectrum
      bool withTime = 256 != file.Header.dwVersion;
      foreach (string line in body)
      {
        string[] f = line.Trim('\0', '\r', ' ', '\t').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (0 == f.Length || f[0].StartsWith("#")) continue;
        int first = withTime ? 1 : 0;
        if (withTime) file.Times.Add(ParseDouble(f[0]));
        double[] intensities = new double[f.Length - first];
        for (int i = first; i < f.Length; i++) intensities[i - first] = ParseDouble(f[i]);
        file.Spectra.Add(intensities);
      }

      Read2DPtr* ppRead2D = (Read2DPtr*)Marshal.AllocHGlobal(sizeof(Read2DPtr));
      ppRead2D->m_pRead2D = GCHandle.ToIntPtr(GCHandle.Alloc(file));
      return ppRead2D;
    }

    public static void Read2DClose(Read2DPtr* ppRead2D)
    {
      GCHandle.FromIntPtr(ppRead2D->m_pRead2D).Free();
      Marshal.FreeHGlobal((IntPtr)ppRead2D);
    }

    /// <summary>The reader behind the handle.</summary>
    public static IntPtr Read2DPtrGet(Read2DPtr* ppRead2D)
    {
      return ppRead2D->m_pRead2D;
    }

    public static U2HEADER Read2DGetHeader(IntPtr pRead2D)
    {
      return U2(pRead2D).Header;
    }

    public static int Read2DGetNumOfSpectra(IntPtr pRead2D)
    {
      return U2(pRead2D).Spectra.Count;
    }

    public static double[] Read2DGetSpectrum(IntPtr pRead2D, int index)
    {
      return (double[])U2(pRead2D).Spectra[index].Clone();
    }

    /// <summary>Time of spectrum index in ms, as stored from version 257 on.</summary>
    public static double Read2DGetSpectrumTime(IntPtr pRead2D, int index)
    {
      U2File file = U2(pRead2D);
      if (256 == file.Header.dwVersion)
        throw new InvalidOperationException("a version 256 .u2 file stores no spectrum times");
      return file.Times[index];
    }

    private static U2File U2(IntPtr pRead2D)
    {
      return (U2File)GCHandle.FromIntPtr(pRead2D).Target;
    }
    #endregion

    private static double ParseDouble(string s)
    {
      return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
  }
}

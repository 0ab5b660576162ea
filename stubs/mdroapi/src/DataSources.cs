// Stands in for the raw-data engine's data-source objects (DataSourceCollection, DataSourceSpec(Collection),
// DataSourceObj, DataSourceHeader). The vendor readers behind them are not to be had: the stand-in reads no raw
// data format. Opening a data source fails the way the engine reports it: the open throws a COMException, and
// each spec's GetOpenError raises that spec's own error (a missing file, or a format the stand-in cannot read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace mdroapi
{
    /// <summary>Extra description of a data source whose file does not carry it (text formats).</summary>
    public class DataSourceParams
    {
        public mdroScanType_e ScanType { get; set; }
        public ScanType ScanType2 { get; set; }
        public double PrecursorMZRatio { get; set; }
        public short PrecursorCharge { get; set; }
        public bool IsCentroided { get; set; }
    }

    public class DataSourceSpec : IDataSourceSpec
    {
        private readonly DataSourceParams params_ = new DataSourceParams();
        internal COMException OpenError;

        public string Path { get; set; }

        /// <summary>The path the source was last opened from; the given path until then.</summary>
        public string ActivePath { get { return Path; } }

        public mdroDataSourceFormat_e Format { get; set; }

        public int Sample { get; set; }

        public DataSourceParams Params { get { return params_; } }

        /// <summary>Raises the error of the last failed open of this spec, if any.</summary>
        public void GetOpenError()
        {
            if (OpenError != null)
            {
                throw OpenError;
            }
        }

        public void ResetVerifyHash()
        {
        }
    }

    public class DataSourceSpecCollection : IDataSourceSpecCollection
    {
        private readonly List<DataSourceSpec> specs_ = new List<DataSourceSpec>();

        public int Count { get { return specs_.Count; } }

        public DataSourceSpec this[int lIndex] { get { return specs_[lIndex - 1]; } }

        IDataSourceSpec IDataSourceSpecCollection.this[int lIndex] { get { return this[lIndex]; } }

        public void Add(DataSourceSpec spec)
        {
            specs_.Add(spec);
        }

        public IEnumerator GetEnumerator()
        {
            return specs_.GetEnumerator();
        }

        internal void Clear()
        {
            specs_.Clear();
        }

        internal string WriteTo()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataSourceSpec spec in specs_)
            {
                sb.Append((int)spec.Format).Append('\t').Append(spec.Sample).Append('\t').Append(spec.Path).Append('\n');
            }
            return sb.ToString();
        }

        internal void ReadFrom(string text)
        {
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(new[] { '\t' }, 3);
                specs_.Add(new DataSourceSpec
                {
                    Format = (mdroDataSourceFormat_e)int.Parse(fields[0]),
                    Sample = int.Parse(fields[1]),
                    Path = fields[2]
                });
            }
        }
    }

    public class DataSourceHeader : IDataSourceHeader2
    {
        public string SampleName { get; internal set; }
        public string SampleId { get; internal set; }
        public string Comment { get; internal set; }
        public string CreationDate { get; internal set; }
        public string Operator { get; internal set; }
        public string Version { get; internal set; }
        public string Instrument { get; internal set; }
        public string InstrumentMethod { get; internal set; }
        public object ExtendedInfo { get; internal set; }
    }

    public class DataSourceObj : IDataSourceObj
    {
        public int Id { get; private set; }
        public string Path { get; private set; }
        public int Sample { get; private set; }
        public mdroDataSourceFormat_e Format { get; private set; }
        public mdroExperimentType_e ExperimentType { get; private set; }
        public object Header { get; private set; }
        public IScanCollection Scans { get; private set; }
    }

    public class DataSourceCollection : IDataSourceCollection2
    {
        private readonly List<DataSourceObj> sources_ = new List<DataSourceObj>();

        public AgentMgr Session { get; set; }
        public Monitor LogMonitor { get; set; }
        public Monitor ProgressMonitor { get; set; }

        /// <summary>An open data source, numbered from 1; an index with none open is reported as the engine's error.</summary>
        public IDataSourceObj this[int lIndex]
        {
            get
            {
                if (lIndex < 1 || lIndex > sources_.Count)
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "No data source {0} is open: no raw-data reader is installed.", lIndex);
                }
                return sources_[lIndex - 1];
            }
        }

        public int Count { get { return sources_.Count; } }

        /// <summary>The scans of every open data source.</summary>
        public ScanCollection Scans
        {
            get { return new ScanCollection(sources_.SelectMany(s => ((ScanCollection)s.Scans).Items)); }
        }

        public bool ProjectUpdateRequired { get { return false; } }

        /// <summary>The data formats a reader is installed for: the stand-in has none.</summary>
        public mdroDataSourceFormat_e[] FormatsSupported { get { return new mdroDataSourceFormat_e[0]; } }

        /// <summary>Specs of the open data sources, as a project records them.</summary>
        internal IEnumerable<DataSourceSpec> OpenedSpecs
        {
            get { return sources_.Select(s => new DataSourceSpec { Path = s.Path, Format = s.Format, Sample = s.Sample }); }
        }

        public string GetFormatLabel(mdroDataSourceFormat_e eFormat)
        {
            string name = eFormat.ToString();
            const string prefix = "mdroDataSourceFormat";
            return name.StartsWith(prefix, StringComparison.Ordinal) ? name.Substring(prefix.Length) : name;
        }

        public int GetSampleCount(mdroDataSourceFormat_e eFormat, string sPath)
        {
            throw openError(eFormat, sPath);
        }

        public IDataSourceHeader GetSampleInfo(mdroDataSourceFormat_e eFormat, string sPath, int lSample)
        {
            throw openError(eFormat, sPath);
        }

        public IDataSourceObj Open2(DataSourceSpec piDSSpec)
        {
            piDSSpec.OpenError = openError(piDSSpec.Format, piDSSpec.Path);
            MonitorRouting.Log(LogMonitor, mdroLogLevel_e.mdroLogLevelError, piDSSpec.OpenError.ErrorCode, piDSSpec.OpenError.Message);
            throw piDSSpec.OpenError;
        }

        public void OpenColln(DataSourceSpecCollection piDSSpecColln)
        {
            COMException first = null;
            for (int i = 1; i <= piDSSpecColln.Count; ++i)
            {
                MonitorRouting.Progress(ProgressMonitor, (short)(100 * (i - 1) / piDSSpecColln.Count), false, piDSSpecColln[i].Path);
                try
                {
                    Open2(piDSSpecColln[i]);
                }
                catch (COMException e)
                {
                    first = first ?? e;
                }
            }
            MonitorRouting.Progress(ProgressMonitor, 100, true, string.Empty);
            if (first != null)
            {
                throw first;
            }
        }

        public void CloseAll()
        {
            sources_.Clear();
        }

        private static COMException openError(mdroDataSourceFormat_e format, string path)
        {
            if (string.IsNullOrEmpty(path) || !(File.Exists(path) || Directory.Exists(path)))
            {
                return EngineErrors.Error(MDROObjectError.MDRO_ERR_DS_UNKNOWN_FILE, "The data file {0} was not found.", path);
            }
            try
            {
                if (File.Exists(path))
                {
                    File.OpenRead(path).Dispose();
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return EngineErrors.Error(MDROObjectError.MDRO_ERR_DS_ACCESS_DENIED, "The data file {0} cannot be read: {1}", path, e.Message);
            }
            return EngineErrors.Error(MDROObjectError.MDRO_ERR_FORMAT_NOT_SUPPORTED, "No reader for {0} data is installed, so {1} cannot be opened.", format, path);
        }
    }
}

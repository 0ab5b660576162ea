// Stands in for the raw-data engine's scan objects (ScanCollection, Scan, ScanType(Collection), ScanLabel,
// ScanExtInfo), its spectra and traces (Spectrum, XYTrace, the TIC). The stand-in reads no raw data, so it makes
// scans only from what it is given; the collections, subsets and lookups work on whatever they hold.
// Collections are indexed from 1; scan times are kept in seconds and converted to the unit asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace mdroapi
{
    public class ScanType : IScanType
    {
        public mdroScanClass_e Class { get; private set; }
        public short MSLevel { get; private set; }
        public mdroIonPolarity_e IonPolarity { get; private set; }

        public void Set(mdroScanClass_e eClass, short sMSLevel, mdroIonPolarity_e ePolarity)
        {
            Class = eClass;
            MSLevel = sMSLevel;
            IonPolarity = ePolarity;
        }

        internal bool Matches(IScanType other)
        {
            return other != null && other.Class == Class && other.MSLevel == MSLevel && other.IonPolarity == IonPolarity;
        }
    }

    public class ScanTypeCollection : IEnumerable
    {
        private readonly List<ScanType> types_ = new List<ScanType>();

        public int Count { get { return types_.Count; } }

        public ScanType this[int lIndex] { get { return types_[lIndex - 1]; } }

        public void Add(ScanType scanType)
        {
            types_.Add(scanType);
        }

        public IEnumerator GetEnumerator()
        {
            return types_.GetEnumerator();
        }

        internal bool Contains(IScanType scanType)
        {
            return types_.Any(t => t.Matches(scanType));
        }
    }

    public class ScanLabel : IScanLabel4
    {
        public int Period { get; internal set; }
        public int Cycle { get; internal set; }
        public int Experiment { get; internal set; }
        public int Function { get; internal set; }
        public int Index { get; internal set; }
        public int Event { get; internal set; }
        public int Segment { get; internal set; }
        public string Well { get; internal set; }
        public int ScanNumber { get; internal set; }
        public int Frame { get; internal set; }
        public int Precursor { get; internal set; }
    }

    public class ScanExtInfo : IScanExtInfo
    {
        private readonly List<KeyValuePair<object, object>> other_ = new List<KeyValuePair<object, object>>();

        public mdroMSCVDissociationTypes_e DissociationType { get; internal set; }

        public int OtherInfoCount { get { return other_.Count; } }

        public void OtherInfoItem(int lIndex, out object pLabel, out object pValue)
        {
            pLabel = other_[lIndex - 1].Key;
            pValue = other_[lIndex - 1].Value;
        }

        /// <summary>The readable name of a dissociation type, e.g. "Collision Induced Dissociation".</summary>
        public string this[mdroMSCVDissociationTypes_e eDissType]
        {
            get
            {
                string name = eDissType.ToString();
                if (name.StartsWith("mdro", StringComparison.Ordinal))
                {
                    name = name.Substring(4);
                }
                return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
            }
        }
    }

    /// <summary>The extended information of a scan, by kind of detail (Scan.ExtendedInfo[kind]).</summary>
    public class ScanExtendedInfo
    {
        private readonly ScanExtInfo info_;

        internal ScanExtendedInfo(ScanExtInfo info)
        {
            info_ = info;
        }

        public ScanExtInfo this[mdroScanExtendedInfoType_e eType] { get { return info_; } }
    }

    public class Scan : IScan5
    {
        private readonly ScanExtInfo extInfo_ = new ScanExtInfo();

        internal Scan(int id, int sourceId, double timeSeconds, ScanType type, mdroScanType_e scanType)
        {
            Id = id;
            Index = id;
            SourceId = sourceId;
            TimeSeconds = timeSeconds;
            Type2 = type;
            Type = scanType;
            Label = new ScanLabel { ScanNumber = id, Index = id };
        }

        public int Id { get; private set; }
        public int Index { get; private set; }
        public int SourceId { get; private set; }
        public mdroScanType_e Type { get; private set; }
        public ScanType Type2 { get; private set; }
        public ScanLabel Label { get; private set; }
        public short PrecursorCharge { get; internal set; }
        public int PrecursorId { get; internal set; }
        public double PrecursorMZRatio { get; internal set; }
        internal double TimeSeconds { get; private set; }
        internal double TotalIonCurrent { get; set; }

        public ScanExtendedInfo ExtendedInfo { get { return new ScanExtendedInfo(extInfo_); } }

        /// <summary>The scan's time in the unit asked for (its number for mdroUnitsScanNumber).</summary>
        public double this[mdroUnits_e eUnits] { get { return Units.FromSeconds(TimeSeconds, Id, eUnits); } }
    }

    internal static class Units
    {
        internal static double FromSeconds(double seconds, int scanNumber, mdroUnits_e units)
        {
            switch (units)
            {
                case mdroUnits_e.mdroUnitsScanNumber: return scanNumber;
                case mdroUnits_e.mdroUnitsMicroseconds: return seconds * 1e6;
                case mdroUnits_e.mdroUnitsMilliseconds: return seconds * 1e3;
                case mdroUnits_e.mdroUnitsMinutes: return seconds / 60.0;
                case mdroUnits_e.mdroUnitsHours: return seconds / 3600.0;
                case mdroUnits_e.mdroUnitsDays: return seconds / 86400.0;
                default: return seconds;
            }
        }
    }

    public class ScanCollection : IScanCollection3
    {
        private readonly List<Scan> scans_;

        internal ScanCollection(IEnumerable<Scan> scans)
        {
            scans_ = scans.ToList();
        }

        internal IEnumerable<Scan> Items { get { return scans_; } }

        public IScan this[int lIndex] { get { return scans_[lIndex - 1]; } }

        public int Count { get { return scans_.Count; } }

        public int MinId { get { return scans_.Count == 0 ? 0 : scans_.Min(s => s.Id); } }

        public int MaxId { get { return scans_.Count == 0 ? 0 : scans_.Max(s => s.Id); } }

        /// <summary>The scan with this scan number (not a position).</summary>
        public IScan get_Scan(int lScanNum)
        {
            Scan scan = scans_.FirstOrDefault(s => s.Id == lScanNum);
            if (scan == null)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "No scan {0}.", lScanNum);
            }
            return scan;
        }

        public IScanCollection Subset(int lMinScanNum, int lMaxScanNum)
        {
            return new ScanCollection(scans_.Where(s => s.Id >= lMinScanNum && s.Id <= lMaxScanNum));
        }

        public IScanCollection2 SubsetByScanType(ScanTypeCollection piSTColln)
        {
            return new ScanCollection(scans_.Where(s => piSTColln.Contains(s.Type2)));
        }

        public double get_MinTime(mdroUnits_e eUnits)
        {
            return scans_.Count == 0 ? 0 : scans_.Min(s => s[eUnits]);
        }

        public double get_MaxTime(mdroUnits_e eUnits)
        {
            return scans_.Count == 0 ? 0 : scans_.Max(s => s[eUnits]);
        }

        public ScanCollection SubsetByTime(double fMinRT, double fMaxRT, mdroUnits_e eUnits)
        {
            return new ScanCollection(scans_.Where(s => s[eUnits] >= fMinRT && s[eUnits] <= fMaxRT));
        }

        public IEnumerator GetEnumerator()
        {
            return scans_.GetEnumerator();
        }
    }

    /// <summary>An x/y trace, e.g. a fitted peak shape.</summary>
    public class XYTrace : IXYTrace
    {
        private readonly double[,] values_;

        internal XYTrace(double[,] values)
        {
            values_ = values;
        }

        public int Count { get { return values_.GetLength(0); } }
        public double XMin { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Min(i => values_[i, 0]); } }
        public double XMax { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Max(i => values_[i, 0]); } }
        public double[,] _XYValues { get { return (double[,])values_.Clone(); } }
        dynamic IXYTrace._XYValues { get { return _XYValues; } }
    }

    public class Spectrum : ISpectrum3
    {
        private readonly double[,] values_;

        internal Spectrum(double[,] values, ScanCollection scans, ScanType scanType, mdroScanType_e type, bool centroided)
        {
            values_ = values;
            Scans = scans;
            ScanType2 = scanType;
            ScanType = type;
            IsCentroided = centroided;
        }

        public int Count { get { return values_.GetLength(0); } }
        public double XMin { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Min(i => values_[i, 0]); } }
        public double XMax { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Max(i => values_[i, 0]); } }
        public double YMin { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Min(i => values_[i, 1]); } }
        public double YMax { get { return Count == 0 ? 0 : Enumerable.Range(0, Count).Max(i => values_[i, 1]); } }
        public mdroUnits_e XUnits { get { return mdroUnits_e.mdroUnitsMZRatio; } }
        public mdroUnits_e YUnits { get { return mdroUnits_e.mdroUnitsIntensity; } }
        public bool IsCentroided { get; private set; }
        public mdroScanType_e ScanType { get; private set; }
        public ScanType ScanType2 { get; private set; }
        public IScanCollection2 Scans { get; private set; }
        public double[,] _XYValues { get { return (double[,])values_.Clone(); } }
        dynamic ISpectrum._XYValues { get { return _XYValues; } }

        public void GetXY(int lIndex, out object pXVal, out object pYVal)
        {
            pXVal = values_[lIndex, 0];
            pYVal = values_[lIndex, 1];
        }
    }

    /// <summary>A total-ion chromatogram over a scan collection: one point per scan, summed intensity.</summary>
    internal class EngineTIC : ITIC2
    {
        private readonly List<Tuple<double, double, int>> points_ = new List<Tuple<double, double, int>>();

        internal EngineTIC(ScanCollection scans, TICOptions options)
        {
            Options = options;
            foreach (Scan scan in scans.Items)
            {
                points_.Add(Tuple.Create(scan[options.XUnits], scan.TotalIonCurrent, scan.Id));
            }
        }

        public int Count { get { return points_.Count; } }
        public double XMin { get { return points_.Count == 0 ? 0 : points_.Min(p => p.Item1); } }
        public double XMax { get { return points_.Count == 0 ? 0 : points_.Max(p => p.Item1); } }
        public double YMin { get { return points_.Count == 0 ? 0 : points_.Min(p => p.Item2); } }
        public double YMax { get { return points_.Count == 0 ? 0 : points_.Max(p => p.Item2); } }
        public TICOptions Options { get; private set; }

        public void GetXYId(int lIndex, out object pXVal, out object pYVal, out object pIdVal)
        {
            pXVal = points_[lIndex].Item1;
            pYVal = points_[lIndex].Item2;
            pIdVal = points_[lIndex].Item3;
        }
    }
}

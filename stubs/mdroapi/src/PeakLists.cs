// Stands in for the raw-data engine's peaks and peak lists (Peak, PeakCollection, PeakList, PeakListCollection,
// Precursor(Collection)). Peak lists hold what is added to them; a collection saves to and loads from a stream in
// the stand-in's own text form, and exports its lists as MGF text. Making peak lists from raw data is the engine's
// work and is not done here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace mdroapi
{
    public class Peak : IPeak3
    {
        private const double ProtonMass = 1.007276466812;
        private double? mz_, area_, width_, snRatio_, rho_;
        private int? rank_;
        private short? charge_;

        public double MZRatio { get { return value(mz_, "MZRatio"); } set { mz_ = value; } }
        public double Area { get { return value(area_, "Area"); } set { area_ = value; } }
        public double Width { get { return value(width_, "Width"); } set { width_ = value; } }
        public double SNRatio { get { return value(snRatio_, "SNRatio"); } set { snRatio_ = value; } }
        public double Rho { get { return value(rho_, "Rho"); } set { rho_ = value; } }
        public int Rank { get { return value(rank_, "Rank"); } set { rank_ = value; } }
        public short Charge { get { return value(charge_, "Charge"); } set { charge_ = value; } }
        public bool Ignore { get; set; }
        public mdroPeakSelector_e Selector { get; internal set; } = mdroPeakSelector_e.mdroPeakSelectorUnknown;
        public XYTrace FitTrace { get; internal set; }

        /// <summary>Neutral mass, from m/z and a known, non-zero charge.</summary>
        public double Mr
        {
            get
            {
                short z = charge_.GetValueOrDefault();
                if (!mz_.HasValue || z == 0)
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "The peak has no charge, so it has no mass.");
                }
                return (mz_.Value - Math.Sign(z) * ProtonMass) * Math.Abs(z);
            }
        }

        public double MHPlus { get { return Mr + ProtonMass; } }

        private static T value<T>(T? v, string name) where T : struct
        {
            if (!v.HasValue)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "The peak has no {0}.", name);
            }
            return v.Value;
        }

        internal bool Has(string name)
        {
            switch (name)
            {
                case "Area": return area_.HasValue;
                case "Charge": return charge_.HasValue;
                default: return mz_.HasValue;
            }
        }
    }

    public class PeakCollection : IPeakCollection
    {
        private readonly List<IPeak> peaks_ = new List<IPeak>();

        public IPeak this[int lIndex] { get { return peaks_[lIndex - 1]; } }

        public int Count { get { return peaks_.Count; } }

        public void Add(IPeak pIPeak)
        {
            peaks_.Add(pIPeak);
        }

        public IEnumerator GetEnumerator()
        {
            return peaks_.GetEnumerator();
        }
    }

    public class Precursor : IPrecursor3
    {
        public double MZRatio { get; internal set; }
        public object ChargeList { get { return ChargeArray.Cast<object>().ToArray(); } }
        public int ChargeCount { get { return ChargeArray.Length; } }
        public double IonMobility { get; internal set; }
        public double AverageCharge { get { return ChargeArray.Length == 0 ? 0 : ChargeArray.Average(z => (double)z); } }
        internal short[] ChargeArray { get; set; } = new short[0];
    }

    public class PrecursorCollection : IPrecursorCollection
    {
        private readonly List<Precursor> precursors_ = new List<Precursor>();

        public int Count { get { return precursors_.Count; } }

        public IPrecursor this[int lIndex] { get { return precursors_[lIndex - 1]; } }

        internal void Add(Precursor precursor)
        {
            precursors_.Add(precursor);
        }

        public IEnumerator GetEnumerator()
        {
            return precursors_.GetEnumerator();
        }
    }

    public class PeakList : IPeakList5
    {
        private readonly PeakCollection peaks_ = new PeakCollection();
        private readonly PrecursorCollection precursors_ = new PrecursorCollection();

        internal PeakList(string title, ScanCollection scans, ScanType scanType, mdroScanType_e type)
        {
            Title = title ?? string.Empty;
            Scans = scans;
            ScanType2 = scanType;
            ScanType = type;
        }

        public PeakCollection Peaks { get { return peaks_; } }
        public string Title { get; private set; }
        public IScanCollection Scans { get; private set; }
        public mdroScanType_e ScanType { get; private set; }
        public ScanType ScanType2 { get; private set; }
        public PrecursorCollection Precursors { get { return precursors_; } }
        public XYTrace CompactSummedFitTrace { get; internal set; }

        public double PrecursorMZRatio { get { return precursors_.Count > 0 ? precursors_[1].MZRatio : 0; } }

        public short PrecursorCharge { get { return PrecursorList.FirstOrDefault(); } }

        public short[] PrecursorList
        {
            get { return precursors_.Count > 0 ? ((Precursor)precursors_[1]).ChargeArray : new short[0]; }
        }

        public object PrecursorChargeList { get { return PrecursorList.Cast<object>().ToArray(); } }

        public int PrecursorChargeCount { get { return PrecursorList.Length; } }

        internal void AddPrecursor(double mz, short[] charges)
        {
            precursors_.Add(new Precursor { MZRatio = mz, ChargeArray = charges ?? new short[0] });
        }

        public object CreateSpectrum(object monitor)
        {
            double[,] values = new double[peaks_.Count, 2];
            for (int i = 1; i <= peaks_.Count; ++i)
            {
                values[i - 1, 0] = peaks_[i].MZRatio;
                values[i - 1, 1] = ((Peak)peaks_[i]).Has("Area") ? peaks_[i].Area : 0;
            }
            return new Spectrum(values, Scans as ScanCollection ?? new ScanCollection(new Scan[0]), ScanType2, ScanType, true);
        }

        /// <summary>Writes this peak list to the stream as MGF text.</summary>
        public void ExportPeakList(object stream, IPeakListFormatOptions options, object monitor = null)
        {
            EngineStreams.WriteText(stream, PeakListText.ToMgf(new[] { this }, options));
        }
    }

    public class PeakListCollection : IPeakListCollection5
    {
        private readonly List<PeakList> lists_ = new List<PeakList>();

        public int Count { get { return lists_.Count; } }

        public PeakList this[int lIndex] { get { return lists_[lIndex - 1]; } }

        IPeakList IPeakListCollection.this[int lIndex] { get { return this[lIndex]; } }

        IPeakList IPeakListCollection2.this[int lIndex] { get { return this[lIndex]; } }

        public mdroProcessingStatus_e Status { get; internal set; } = mdroProcessingStatus_e.mdroProcessingStatusCompleted;

        public int ContextId { get; internal set; }

        public IProcessingOptions ProcessingOptions { get; internal set; }

        public IEnumerator GetEnumerator()
        {
            return lists_.GetEnumerator();
        }

        public void ExportPeakLists(object stream, IPeakListFormatOptions options, object monitor = null)
        {
            MonitorRouting.Progress(monitor, 0, false, string.Empty);
            EngineStreams.WriteText(stream, PeakListText.ToMgf(lists_, options));
            MonitorRouting.Progress(monitor, 100, true, string.Empty);
        }

        public void SaveToStream(object stream, object monitor = null)
        {
            MonitorRouting.Progress(monitor, 0, false, string.Empty);
            EngineStreams.WriteText(stream, PeakListText.Save(lists_));
            MonitorRouting.Progress(monitor, 100, true, string.Empty);
        }

        public void LoadFromStream(object stream, DataSourceCollection dataSources, object monitor = null)
        {
            MonitorRouting.Progress(monitor, 0, false, string.Empty);
            lists_.Clear();
            lists_.AddRange(PeakListText.Load(EngineStreams.ReadText(stream)));
            Status = mdroProcessingStatus_e.mdroProcessingStatusCompleted;
            MonitorRouting.Progress(monitor, 100, true, string.Empty);
        }

        /// <summary>The stand-in keeps no metadata beyond the lists themselves.</summary>
        public void LoadMetadataFromProject(MDROProject project, DataSourceCollection dataSources, object monitor = null)
        {
        }

        public void LoadMetadataFromStream(object stream, DataSourceCollection dataSources)
        {
        }

        public void SaveMetadataToProject(MDROProject project)
        {
        }
    }

    /// <summary>The stand-in's text forms of peak lists: its own save format and MGF export.</summary>
    internal static class PeakListText
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string ToMgf(IEnumerable<PeakList> lists, IPeakListFormatOptions formatOptions)
        {
            IPeakListFormatOptions4 options = formatOptions as IPeakListFormatOptions4;
            StringBuilder sb = new StringBuilder();
            int number = 0;
            foreach (PeakList list in lists)
            {
                ++number;
                sb.Append("BEGIN IONS\n");
                string title = options != null && options.TitlePrefixPeakListNumber ? number + ": " + list.Title : list.Title;
                sb.Append("TITLE=").Append(title).Append('\n');
                if (list.Precursors.Count > 0)
                {
                    sb.Append("PEPMASS=").Append(list.PrecursorMZRatio.ToString("R", Inv)).Append('\n');
                    if (list.PrecursorList.Length > 0)
                    {
                        sb.Append("CHARGE=").Append(string.Join(" and ", list.PrecursorList.Select(z => Math.Abs(z) + (z < 0 ? "-" : "+")))).Append('\n');
                    }
                }
                for (int i = 1; i <= list.Peaks.Count; ++i)
                {
                    Peak peak = (Peak)list.Peaks[i];
                    if (peak.Ignore)
                    {
                        continue;
                    }
                    double intensity = options != null && options.UseSNRatioAsIntensity ? peak.SNRatio : (peak.Has("Area") ? peak.Area : 0);
                    sb.Append(peak.MZRatio.ToString("R", Inv)).Append(' ').Append(intensity.ToString("R", Inv)).Append('\n');
                }
                sb.Append("END IONS\n");
            }
            return sb.ToString();
        }

        internal static string Save(IEnumerable<PeakList> lists)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PeakList list in lists)
            {
                sb.Append("LIST\t").Append((int)list.ScanType).Append('\t').Append(list.Title).Append('\n');
                for (int i = 1; i <= list.Precursors.Count; ++i)
                {
                    Precursor p = (Precursor)list.Precursors[i];
                    sb.Append("PRECURSOR\t").Append(p.MZRatio.ToString("R", Inv)).Append('\t').Append(string.Join(",", p.ChargeArray)).Append('\n');
                }
                for (int i = 1; i <= list.Peaks.Count; ++i)
                {
                    Peak peak = (Peak)list.Peaks[i];
                    sb.Append("PEAK\t").Append(peak.MZRatio.ToString("R", Inv)).Append('\t')
                      .Append(peak.Has("Area") ? peak.Area.ToString("R", Inv) : string.Empty).Append('\t')
                      .Append(peak.Has("Charge") ? peak.Charge.ToString(Inv) : string.Empty).Append('\t')
                      .Append(peak.Ignore ? "1" : "0").Append('\n');
                }
            }
            return sb.ToString();
        }

        internal static List<PeakList> Load(string text)
        {
            List<PeakList> lists = new List<PeakList>();
            PeakList current = null;
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = line.Split('\t');
                switch (f[0])
                {
                    case "LIST":
                        current = new PeakList(f[2], new ScanCollection(new Scan[0]), null, (mdroScanType_e)int.Parse(f[1], Inv));
                        lists.Add(current);
                        break;
                    case "PRECURSOR":
                        current.AddPrecursor(double.Parse(f[1], Inv), f[2].Length == 0 ? new short[0] : f[2].Split(',').Select(z => short.Parse(z, Inv)).ToArray());
                        break;
                    case "PEAK":
                        Peak peak = new Peak { MZRatio = double.Parse(f[1], Inv), Ignore = f[4] == "1", Selector = mdroPeakSelector_e.mdroPeakSelectorSource };
                        if (f[2].Length > 0) peak.Area = double.Parse(f[2], Inv);
                        if (f[3].Length > 0) peak.Charge = short.Parse(f[3], Inv);
                        current.Peaks.Add(peak);
                        break;
                    default:
                        throw EngineErrors.Error(MDROObjectError.MDRO_ERR_FORMAT_NOT_SUPPORTED, "The peak lists are not in a form the raw-data engine stand-in can read.");
                }
            }
            return lists;
        }
    }
}

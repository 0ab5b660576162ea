// Stands in for the raw-data engine's option objects (ProcessingOptions with its MS, MS/MS, peak-selection and
// time-domain parts, TICOptions, PeakListFormatOptions, DistillerFeatures).
// Each object keeps what is set on it; unset values read as zero/false. Processing options save to and load from
// a project stream or a file as "Part.Name=value" lines; a file in any other form is reported as unreadable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace mdroapi
{
    /// <summary>The values set on an option object, by property name.</summary>
    public abstract class OptionValues
    {
        private readonly SortedDictionary<string, object> values_ = new SortedDictionary<string, object>(StringComparer.Ordinal);

        protected T Get<T>(string name, T defaultValue = default(T))
        {
            object value;
            if (!values_.TryGetValue(name, out value) || value == null)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            // Values loaded from text are kept as strings until first read.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            T parsed = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            values_[name] = parsed;
            return parsed;
        }

        protected void Set<T>(string name, T value)
        {
            values_[name] = value;
        }

        internal void CopyValuesFrom(OptionValues other)
        {
            values_.Clear();
            foreach (KeyValuePair<string, object> pair in other.values_)
            {
                values_[pair.Key] = pair.Value;
            }
        }

        internal void WriteValues(string part, List<string> lines)
        {
            foreach (KeyValuePair<string, object> pair in values_)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}.{1}={2}", part, pair.Key, pair.Value));
            }
        }

        internal void ReadValue(string name, string value)
        {
            values_[name] = value;
        }
    }

    public class MSProcessingOptions : OptionValues, IMSProcessingOptions3
    {
        public mdroAggregationMethod_e AggregationMethod { get { return Get<mdroAggregationMethod_e>("AggregationMethod"); } set { Set("AggregationMethod", value); } }
        public bool AlwaysUncentroid { get { return Get<bool>("AlwaysUncentroid"); } set { Set("AlwaysUncentroid", value); } }
        public short MinPeakCharge { get { return Get<short>("MinPeakCharge"); } }
        public short MaxPeakCharge { get { return Get<short>("MaxPeakCharge"); } set { Set("MaxPeakCharge", value); } }
        public int MinPeakCount { get { return Get<int>("MinPeakCount"); } set { Set("MinPeakCount", value); } }
        public mdroSpectrumFmtPref_e PreferredSpectrumFormat { get { return Get<mdroSpectrumFmtPref_e>("PreferredSpectrumFormat"); } set { Set("PreferredSpectrumFormat", value); } }
        public double UncentroidingHalfWidth { get { return Get<double>("UncentroidingHalfWidth"); } set { Set("UncentroidingHalfWidth", value); } }
        public int UncentroidingPointsPerDa { get { return Get<int>("UncentroidingPointsPerDa"); } set { Set("UncentroidingPointsPerDa", value); } }
        public double MinSpectrumIonMobility { get { return Get<double>("MinSpectrumIonMobility"); } }
        public double MaxSpectrumIonMobility { get { return Get<double>("MaxSpectrumIonMobility"); } }

        public void SetPeakChargeRange(short sMin, short sMax)
        {
            Set("MinPeakCharge", sMin);
            Set("MaxPeakCharge", sMax);
        }

        public void SetSpectrumIonMobilityRange(double fMin, double fMax)
        {
            Set("MinSpectrumIonMobility", fMin);
            Set("MaxSpectrumIonMobility", fMax);
        }
    }

    public class MSMSProcessingOptions : MSProcessingOptions, IMSMSProcessingOptions5
    {
        public bool IgnoreSingleChargedPrecursor { get { return Get<bool>("IgnoreSingleChargedPrecursor"); } set { Set("IgnoreSingleChargedPrecursor", value); } }
        public short MinPrecursorDefaultCharge { get { return Get<short>("MinPrecursorDefaultCharge"); } }
        public short MaxPrecursorDefaultCharge { get { return Get<short>("MaxPrecursorDefaultCharge"); } }
        public int MinPrecursorPeakCount { get { return Get<int>("MinPrecursorPeakCount"); } }
        public int MaxPrecursorPeakCount { get { return Get<int>("MaxPrecursorPeakCount"); } }
        public object PrecursorChargeSources { get { return Get<object>("PrecursorChargeSources"); } set { Set("PrecursorChargeSources", value); } }
        public double PrecursorMZTolerance { get { return Get<double>("PrecursorMZTolerance"); } set { Set("PrecursorMZTolerance", value); } }

        /// <summary>The default precursor charge range as an array { min, max }.</summary>
        public object PrecursorDefaultCharges
        {
            get { return new object[] { MinPrecursorDefaultCharge, MaxPrecursorDefaultCharge }; }
            set
            {
                object[] range = (object[])value;
                SetPrecursorDefaultChargeRange(Convert.ToInt16(range[0]), Convert.ToInt16(range[range.Length - 1]));
            }
        }
        public bool RedeterminePrecursorMZ { get { return Get<bool>("RedeterminePrecursorMZ"); } set { Set("RedeterminePrecursorMZ", value); } }
        public bool UsePrecursorAsMaxCharge { get { return Get<bool>("UsePrecursorAsMaxCharge"); } set { Set("UsePrecursorAsMaxCharge", value); } }

        public void SetPrecursorDefaultChargeRange(short sMin, short sMax)
        {
            Set("MinPrecursorDefaultCharge", sMin);
            Set("MaxPrecursorDefaultCharge", sMax);
        }

        public void SetPrecursorPeakCountRange(int lMin, int lMax)
        {
            Set("MinPrecursorPeakCount", lMin);
            Set("MaxPrecursorPeakCount", lMax);
        }
    }

    public class PeakSelectionOptions : OptionValues, IPeakSelectionOptions3
    {
        private readonly Dictionary<mdroPeakFitMethod_e, List<KeyValuePair<mdroPeakVendorOption_e, string>>> vendorOptions_ =
            new Dictionary<mdroPeakFitMethod_e, List<KeyValuePair<mdroPeakVendorOption_e, string>>>();

        public double FilteringThreshold { get { return Get<double>("FilteringThreshold"); } set { Set("FilteringThreshold", value); } }
        public double FilteringMinSNRatio { get { return Get<double>("FilteringMinSNRatio"); } set { Set("FilteringMinSNRatio", value); } }
        public double MinPeakWidth { get { return Get<double>("MinPeakWidth"); } }
        public double ExpectedPeakWidth { get { return Get<double>("ExpectedPeakWidth"); } }
        public double MaxPeakWidth { get { return Get<double>("MaxPeakWidth"); } }
        public int MaxIterations { get { return Get<int>("MaxIterations"); } set { Set("MaxIterations", value); } }
        public bool RejectWidthOutliers { get { return Get<bool>("RejectWidthOutliers"); } set { Set("RejectWidthOutliers", value); } }
        public bool BaselineCorrection { get { return Get<bool>("BaselineCorrection"); } set { Set("BaselineCorrection", value); } }
        public double MinFilteringPeakMZ { get { return Get<double>("MinFilteringPeakMZ"); } }
        public double MaxFilteringPeakMZ { get { return Get<double>("MaxFilteringPeakMZ"); } }
        public mdroPeakFitMethod_e PeakFitMethod { get { return Get<mdroPeakFitMethod_e>("PeakFitMethod"); } set { Set("PeakFitMethod", value); } }
        public mdroIsotopeEnvelope_e IsotopeEnvelopeMode { get { return Get<mdroIsotopeEnvelope_e>("IsotopeEnvelopeMode"); } set { Set("IsotopeEnvelopeMode", value); } }
        public bool SinglePeakWindow { get { return Get<bool>("SinglePeakWindow"); } set { Set("SinglePeakWindow", value); } }
        public double MinSglPeakWindowMZ { get { return Get<double>("MinSglPeakWindowMZ"); } }
        public double MaxSglPeakWindowMZ { get { return Get<double>("MaxSglPeakWindowMZ"); } }
        public mdroBaselineSubtract_e BaselineSubtractMethod { get { return Get<mdroBaselineSubtract_e>("BaselineSubtractMethod"); } set { Set("BaselineSubtractMethod", value); } }
        public short SinglePeakCharge { get { return Get<short>("SinglePeakCharge"); } set { Set("SinglePeakCharge", value); } }

        public void SetPeakWidthRange(double fMin, double fExpected, double fMax)
        {
            Set("MinPeakWidth", fMin);
            Set("ExpectedPeakWidth", fExpected);
            Set("MaxPeakWidth", fMax);
        }

        public void SetFilteringPeakMZRange(double fMin, double fMax)
        {
            Set("MinFilteringPeakMZ", fMin);
            Set("MaxFilteringPeakMZ", fMax);
        }

        public void SetSglPeakWindowMZRange(double fMin, double fMax)
        {
            Set("MinSglPeakWindowMZ", fMin);
            Set("MaxSglPeakWindowMZ", fMax);
        }

        public uint GetVendorOptionCount(mdroPeakFitMethod_e method)
        {
            List<KeyValuePair<mdroPeakVendorOption_e, string>> list;
            return vendorOptions_.TryGetValue(method, out list) ? (uint)list.Count : 0u;
        }

        public void GetVendorOption(mdroPeakFitMethod_e method, uint Index, out mdroPeakVendorOption_e pvType, out string pValue)
        {
            List<KeyValuePair<mdroPeakVendorOption_e, string>> list;
            if (!vendorOptions_.TryGetValue(method, out list) || Index >= list.Count)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "No vendor option {0} for {1}.", Index, method);
            }
            pvType = list[(int)Index].Key;
            pValue = list[(int)Index].Value;
        }

        public void SetVendorOption(mdroPeakFitMethod_e method, mdroPeakVendorOption_e vType, string strValue)
        {
            List<KeyValuePair<mdroPeakVendorOption_e, string>> list;
            if (!vendorOptions_.TryGetValue(method, out list))
            {
                vendorOptions_[method] = list = new List<KeyValuePair<mdroPeakVendorOption_e, string>>();
            }
            list.RemoveAll(o => o.Key == vType);
            list.Add(new KeyValuePair<mdroPeakVendorOption_e, string>(vType, strValue));
            Set("VendorOption_" + method + "_" + vType, strValue);
        }

        internal void ReadVendorOption(string name, string value)
        {
            string[] parts = name.Split('_');
            if (parts.Length == 3 && parts[0] == "VendorOption")
            {
                SetVendorOption((mdroPeakFitMethod_e)Enum.Parse(typeof(mdroPeakFitMethod_e), parts[1]), (mdroPeakVendorOption_e)Enum.Parse(typeof(mdroPeakVendorOption_e), parts[2]), value);
            }
            else
            {
                ReadValue(name, value);
            }
        }
    }

    public class TimeDomainOptions : OptionValues, ITimeDomainOptions4
    {
        public double MinPrecursorMass { get { return Get<double>("MinPrecursorMass"); } }
        public double MaxPrecursorMass { get { return Get<double>("MaxPrecursorMass"); } }
        public double PrecursorGroupingTolerance { get { return Get<double>("PrecursorGroupingTolerance"); } set { Set("PrecursorGroupingTolerance", value); } }
        public int MaxIntermediateScans { get { return Get<int>("MaxIntermediateScans"); } set { Set("MaxIntermediateScans", value); } }
        public int MinScansInGroup { get { return Get<int>("MinScansInGroup"); } set { Set("MinScansInGroup", value); } }
        public double MaxIntermediateTime { get { return Get<double>("MaxIntermediateTime"); } set { Set("MaxIntermediateTime", value); } }
        public bool UseIntermediateScanCount { get { return Get<bool>("UseIntermediateScanCount"); } set { Set("UseIntermediateScanCount", value); } }
        public mdroTimeDomainSumming_e Summing { get { return Get<mdroTimeDomainSumming_e>("Summing"); } set { Set("Summing", value); } }
        public bool SummingNormaliseIntensities { get { return Get<bool>("SummingNormaliseIntensities"); } set { Set("SummingNormaliseIntensities", value); } }
        public mdroMSCVDissociationTypes_e SummingFirstDissType { get { return Get<mdroMSCVDissociationTypes_e>("SummingFirstDissType"); } set { Set("SummingFirstDissType", value); } }
        public mdroMSCVDissociationTypes_e SummingSecondDissType { get { return Get<mdroMSCVDissociationTypes_e>("SummingSecondDissType"); } set { Set("SummingSecondDissType", value); } }
        public bool MoveReporterPeaks { get { return Get<bool>("MoveReporterPeaks"); } set { Set("MoveReporterPeaks", value); } }
        public bool MoveReporterPeaksMS3 { get { return Get<bool>("MoveReporterPeaksMS3"); } set { Set("MoveReporterPeaksMS3", value); } }
        public mdroMSCVDissociationTypes_e MoveReporterPeaksFromDissType { get { return Get<mdroMSCVDissociationTypes_e>("MoveReporterPeaksFromDissType"); } set { Set("MoveReporterPeaksFromDissType", value); } }
        public mdroMSCVDissociationTypes_e MoveReporterPeaksIntoDissType { get { return Get<mdroMSCVDissociationTypes_e>("MoveReporterPeaksIntoDissType"); } set { Set("MoveReporterPeaksIntoDissType", value); } }
        public double PrecursorIonMobilityGroupTol { get { return Get<double>("PrecursorIonMobilityGroupTol"); } set { Set("PrecursorIonMobilityGroupTol", value); } }

        public void SetPrecursorMassRange(double fMin, double fMax)
        {
            Set("MinPrecursorMass", fMin);
            Set("MaxPrecursorMass", fMax);
        }
    }

    public class ProcessingOptions : OptionValues, IProcessingOptions3, IProcessingOptionsHelper
    {
        private readonly MSProcessingOptions ms_ = new MSProcessingOptions();
        private readonly MSMSProcessingOptions msms_ = new MSMSProcessingOptions();
        private readonly TimeDomainOptions timeDomain_ = new TimeDomainOptions();
        private readonly PeakSelectionOptions peakSelectionMS_ = new PeakSelectionOptions();
        private readonly PeakSelectionOptions peakSelectionMSMS_ = new PeakSelectionOptions();

        public IMSProcessingOptions MS { get { return ms_; } }
        public IMSMSProcessingOptions MSMS { get { return msms_; } }
        public ITimeDomainOptions TimeDomain { get { return timeDomain_; } }
        public IPeakSelectionOptions2 PeakSelectionMS { get { return peakSelectionMS_; } }

        /// <summary>While the two are kept in step (SyncedPeakSelectOpts), the MS/MS options are the MS ones.</summary>
        public IPeakSelectionOptions2 PeakSelectionMSMS { get { return SyncedPeakSelectOpts ? peakSelectionMS_ : peakSelectionMSMS_; } }

        /// <summary>The peak selection options of the older single-part interface: the MS ones.</summary>
        public object PeakSelection { get { return peakSelectionMS_; } }

        public bool SyncedPeakSelectOpts { get { return Get<bool>("SyncedPeakSelectOpts"); } set { Set("SyncedPeakSelectOpts", value); } }
        public bool HideHelp { get { return Get<bool>("HideHelp"); } set { Set("HideHelp", value); } }

        public IProcessingOptions2 Copy()
        {
            ProcessingOptions copy = new ProcessingOptions();
            copy.readLines(writeLines());
            return copy;
        }

        /// <summary>The options as lines of text, one value a line.</summary>
        public object FormatAsText()
        {
            return writeLines().Cast<object>().ToArray();
        }

        public void LoadFromFile(string sPath)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(sPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "The processing options file {0} cannot be read: {1}", sPath, e.Message);
            }
            readLines(lines, sPath);
        }

        public void SaveToFile(string sPath)
        {
            File.WriteAllLines(sPath, writeLines());
        }

        public void LoadFromStream(object stream, object reserved = null)
        {
            readLines(EngineStreams.ReadText(stream).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries), "stream");
        }

        public void SaveToStream(object stream)
        {
            EngineStreams.WriteText(stream, string.Join("\n", writeLines()));
        }

        private List<string> writeLines()
        {
            List<string> lines = new List<string>();
            WriteValues("Options", lines);
            ms_.WriteValues("MS", lines);
            msms_.WriteValues("MSMS", lines);
            timeDomain_.WriteValues("TimeDomain", lines);
            peakSelectionMS_.WriteValues("PeakSelectionMS", lines);
            peakSelectionMSMS_.WriteValues("PeakSelectionMSMS", lines);
            return lines;
        }

        private void readLines(IEnumerable<string> lines, string source = null)
        {
            Dictionary<string, OptionValues> parts = new Dictionary<string, OptionValues>
            {
                { "Options", this }, { "MS", ms_ }, { "MSMS", msms_ }, { "TimeDomain", timeDomain_ },
                { "PeakSelectionMS", peakSelectionMS_ }, { "PeakSelectionMSMS", peakSelectionMSMS_ }
            };
            foreach (string line in lines)
            {
                int dot = line.IndexOf('.');
                int eq = line.IndexOf('=');
                OptionValues part;
                if (dot < 0 || eq < dot || !parts.TryGetValue(line.Substring(0, dot), out part))
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_FORMAT_NOT_SUPPORTED, "The processing options in {0} are not in a form the raw-data engine stand-in can read.", source);
                }
                string name = line.Substring(dot + 1, eq - dot - 1);
                string value = line.Substring(eq + 1);
                if (part is PeakSelectionOptions)
                {
                    ((PeakSelectionOptions)part).ReadVendorOption(name, value);
                }
                else
                {
                    part.ReadValue(name, value);
                }
            }
        }
    }

    public class TICOptions : OptionValues
    {
        public bool AlwaysInterpolateCalibScans { get { return Get<bool>("AlwaysInterpolateCalibScans"); } set { Set("AlwaysInterpolateCalibScans", value); } }
        public mdroTICStyle_e Style { get { return Get<mdroTICStyle_e>("Style"); } set { Set("Style", value); } }
        public mdroUnits_e XUnits { get { return Get("XUnits", mdroUnits_e.mdroUnitsSeconds); } set { Set("XUnits", value); } }
    }

    public class DistillerFeatures : OptionValues, IDistillerFeatures2
    {
        public bool RetainFitData { get { return Get<bool>("RetainFitData"); } set { Set("RetainFitData", value); } }
    }

    public class PeakListFormatOptions : OptionValues, IPeakListFormatOptions7
    {
        public mdroPeakListFormat_e Format { get { return Get<mdroPeakListFormat_e>("Format"); } set { Set("Format", value); } }
        public mdroMassType_e FragmentIonsMassType { get { return Get<mdroMassType_e>("FragmentIonsMassType"); } set { Set("FragmentIonsMassType", value); } }
        public mdroMassType_e PeptideIonsMassType { get { return Get<mdroMassType_e>("PeptideIonsMassType"); } set { Set("PeptideIonsMassType", value); } }
        public mdroUnits_e TitleTimeUnits { get { return Get<mdroUnits_e>("TitleTimeUnits"); } set { Set("TitleTimeUnits", value); } }
        public bool AddMGFScansParameter { get { return Get<bool>("AddMGFScansParameter"); } set { Set("AddMGFScansParameter", value); } }
        public bool AddMGFRawScansParameter { get { return Get<bool>("AddMGFRawScansParameter"); } set { Set("AddMGFRawScansParameter", value); } }
        public bool AddMGFIonMobilityParameter { get { return Get<bool>("AddMGFIonMobilityParameter"); } set { Set("AddMGFIonMobilityParameter", value); } }
        public bool EmitFragmentIonsCharge { get { return Get<bool>("EmitFragmentIonsCharge"); } set { Set("EmitFragmentIonsCharge", value); } }
        public bool SeparateMultiPrecursorCharges { get { return Get<bool>("SeparateMultiPrecursorCharges"); } set { Set("SeparateMultiPrecursorCharges", value); } }
        public bool ProcessingOptionsHeader { get { return Get<bool>("ProcessingOptionsHeader"); } set { Set("ProcessingOptionsHeader", value); } }
        public bool TitleIncludeDataSourceName { get { return Get<bool>("TitleIncludeDataSourceName"); } set { Set("TitleIncludeDataSourceName", value); } }
        public bool TitleIncludeScanLabel { get { return Get<bool>("TitleIncludeScanLabel"); } set { Set("TitleIncludeScanLabel", value); } }
        public bool TitlePrefixPeakListNumber { get { return Get<bool>("TitlePrefixPeakListNumber"); } set { Set("TitlePrefixPeakListNumber", value); } }
        public bool TitleSimplifiedStyle { get { return Get<bool>("TitleSimplifiedStyle"); } set { Set("TitleSimplifiedStyle", value); } }
        public bool TitleIncludePSICV { get { return Get<bool>("TitleIncludePSICV"); } set { Set("TitleIncludePSICV", value); } }
        public bool UseSNRatioAsIntensity { get { return Get<bool>("UseSNRatioAsIntensity"); } set { Set("UseSNRatioAsIntensity", value); } }
        public bool MGFSeparateRawFileParams { get { return Get<bool>("MGFSeparateRawFileParams"); } set { Set("MGFSeparateRawFileParams", value); } }
        public bool MGFUserParams { get { return Get<bool>("MGFUserParams"); } set { Set("MGFUserParams", value); } }
        public short MaxPrecursorCharge { get { return Get<short>("MaxPrecursorCharge"); } set { Set("MaxPrecursorCharge", value); } }
        public short MaxPrecision { get { return Get<short>("MaxPrecision"); } set { Set("MaxPrecision", value); } }
        public bool DechargeFragmentIons { get { return Get<bool>("DechargeFragmentIons"); } set { Set("DechargeFragmentIons", value); } }
        public bool OutputInstrument { get { return Get<bool>("OutputInstrument"); } set { Set("OutputInstrument", value); } }
        public string OutputInstrumentChoice { get { return Get<string>("OutputInstrumentChoice"); } set { Set("OutputInstrumentChoice", value); } }
        public mdroMSCVDissociationTypes_e OutputInstrumentDissType { get { return Get<mdroMSCVDissociationTypes_e>("OutputInstrumentDissType"); } set { Set("OutputInstrumentDissType", value); } }
        public bool SinglePrecursorMZ { get { return Get<bool>("SinglePrecursorMZ"); } set { Set("SinglePrecursorMZ", value); } }

        public object Copy()
        {
            PeakListFormatOptions copy = new PeakListFormatOptions();
            copy.CopyValuesFrom(this);
            return copy;
        }
    }
}

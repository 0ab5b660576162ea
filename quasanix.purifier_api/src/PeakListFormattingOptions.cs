/*
 * Adapts the engine's peak-list format settings to the purifier API. The wrapper owns one
 * PeakListFormatOptions instance, created in the constructor, and every property reads and writes
 * straight through to it, so the wrapper keeps no state of its own. Enum-typed properties
 * translate between the two libraries' enums with the ToPurifierAPI and ToMDRO extension methods
 * on each get and set. Copy produces a second wrapper around the result of the inner object's own
 * Copy, and MDROOptions hands the inner object to code that talks to the engine directly.
 */
using System;
using quasanix.msparser;
using mdroapi;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
    public class PeakListFormattingOptions
    {
        /// <summary>
        /// Values start at 1, and comprehensive is an alias with the same value as mgf. Once
        /// stored, the two cannot be told apart: after setting Format to comprehensive, reading it
        /// back gives a value equal to mgf, and a switch cannot list both as separate cases.
        /// </summary>
        public enum PeakListFormat_e
        {
            mgf = 1, dta = 2,
            comprehensive = PeakListFormat_e.mgf,
            mzData = 3
        };

        /// <summary>
        /// Holds every setting. It is assigned in the constructor and replaced only inside Copy,
        /// which is why no property checks it for null.
        /// </summary>
        private PeakListFormatOptions mdroOptions_;

        public bool DechargeFragmentIons
        {
            get { return mdroOptions_.DechargeFragmentIons; }
            set { mdroOptions_.DechargeFragmentIons = value; }
        }

        public PeakListFormat_e Format
        {
            // The value is converted on every access rather than cached, so a change made through
            // MDROOptions shows up here at once.
            get { return mdroOptions_.Format.ToPurifierAPI(); }
            set { mdroOptions_.Format = value.ToMDRO(); }
        }

        /// <summary>
        /// There is no range check here; the short goes unchanged to the engine object, which
        /// decides what it accepts.
        /// </summary>
        public short MaxPrecision
        {
            get { return mdroOptions_.MaxPrecision; }
            set { mdroOptions_.MaxPrecision = value; }
        }

        public bool ProcessingOptionsHeader
        {
            get { return mdroOptions_.ProcessingOptionsHeader; }
            set { mdroOptions_.ProcessingOptionsHeader = value; }
        }

        public bool TitleIncludeDataSourceName
        {
            get { return mdroOptions_.TitleIncludeDataSourceName; }
            set { mdroOptions_.TitleIncludeDataSourceName = value; }
        }

        public bool TitleIncludeScanLabel
        {
            get { return mdroOptions_.TitleIncludeScanLabel; }
            set { mdroOptions_.TitleIncludeScanLabel = value; }
        }

        public TimeUnits_e TitleTimeUnits
        {
            get { return mdroOptions_.TitleTimeUnits.ToPurifierAPI(); }
            set { mdroOptions_.TitleTimeUnits = value.ToMDRO(); }
        }

        public bool AddMGFScansParameter
        {
            get { return mdroOptions_.AddMGFScansParameter; }
            set { mdroOptions_.AddMGFScansParameter = value; }
        }

        public MassType_e FragmentIonMassType
        {
            get { return mdroOptions_.FragmentIonsMassType.ToPurifierAPI(); }
            set { mdroOptions_.FragmentIonsMassType = value.ToMDRO(); }
        }

        public MassType_e PeptideIonMassType
        {
            get { return mdroOptions_.PeptideIonsMassType.ToPurifierAPI(); }
            set { mdroOptions_.PeptideIonsMassType = value.ToMDRO(); }
        }


        public bool SeparateMultiPrecursorCharges
        {
            get { return mdroOptions_.SeparateMultiPrecursorCharges; }
            set { mdroOptions_.SeparateMultiPrecursorCharges = value; }
        }

        public bool TitlePrefixPeakListNumber
        {
            get { return mdroOptions_.TitlePrefixPeakListNumber; }
            set { mdroOptions_.TitlePrefixPeakListNumber = value; }
        }

        /// <summary>
        /// Like MaxPrecision, the value is passed through unchecked, so zero or negative charges
        /// reach the engine as given.
        /// </summary>
        public short MaxPrecursorCharge
        {
            get { return mdroOptions_.MaxPrecursorCharge; }
            set { mdroOptions_.MaxPrecursorCharge = value; }
        }


        public bool AddMGFRawScansParameter
        {
            get { return mdroOptions_.AddMGFRawScansParameter; }
            set { mdroOptions_.AddMGFRawScansParameter = value; }
        }

        public bool MGFSeparateRawFileParams
        {
            get { return mdroOptions_.MGFSeparateRawFileParams; }
            set { mdroOptions_.MGFSeparateRawFileParams = value; }
        }

        public bool MGFUserParams
        {
            get { return mdroOptions_.MGFUserParams; }
            set { mdroOptions_.MGFUserParams = value; }
        }

        public bool TitleSimplifiedStyle
        {
            get { return mdroOptions_.TitleSimplifiedStyle; }
            set { mdroOptions_.TitleSimplifiedStyle = value; }
        }


        public bool SinglePrecursorMZ
        {
            get { return mdroOptions_.SinglePrecursorMZ; }
            set { mdroOptions_.SinglePrecursorMZ = value; }
        }

        public bool UseSNRatioAsIntensity
        {
            get { return mdroOptions_.UseSNRatioAsIntensity; }
            set { mdroOptions_.UseSNRatioAsIntensity = value; }
        }


        public bool OutputInstrument
        {
            get { return mdroOptions_.OutputInstrument; }
            set { mdroOptions_.OutputInstrument = value; }
        }

        /// <summary>
        /// The string is stored and returned as given, with no trimming or validation in this
        /// wrapper.
        /// </summary>
        public string OutputInstrumentChoice
        {
            get { return mdroOptions_.OutputInstrumentChoice; }
            set { mdroOptions_.OutputInstrumentChoice = value; }
        }

        public MSCVDissociationTypes_e OutputInstrumentDissType
        {
            get { return mdroOptions_.OutputInstrumentDissType.ToPurifierAPI(); }
            set { mdroOptions_.OutputInstrumentDissType = value.ToMDRO(); }
        }

        public bool TitleIncludePSICV
        {
            get { return mdroOptions_.TitleIncludePSICV; }
            set { mdroOptions_.TitleIncludePSICV = value; }
        }



        /// <summary>
        /// Returns the live inner object, not a copy, so settings changed through it are the same
        /// ones this wrapper's properties read and write.
        /// </summary>
        public PeakListFormatOptions MDROOptions { get { return mdroOptions_; } }

        public PeakListFormattingOptions()
        {
            // The engine's options object is created directly (no COM activation).
            mdroOptions_ = new PeakListFormatOptions();
        }

        /// <summary>
        /// Builds a new wrapper, whose constructor first makes a default inner object. It then
        /// replaces that object with the result of this inner object's Copy, rather than assigning
        /// this wrapper's own reference.
        /// </summary>
        public PeakListFormattingOptions Copy()
        {
            PeakListFormattingOptions plop = new PeakListFormattingOptions();
            plop.mdroOptions_ = (mdroOptions_.Copy() as PeakListFormatOptions);
            return plop;
        }
    }
}

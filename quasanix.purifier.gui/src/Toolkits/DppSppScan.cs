using PurifierApiExtensionMethods;
using quasanix.purifier_api;
using quasanix.purifier_api.Results;

namespace quasanix.purifier.gui.Toolkits
{
    internal partial class DppSppScan : ISpectrumSource
    {
        public MS1QuantMatch QuantitationPeptide { get; private set; }
        public Scan Scan { get; private set; }
        private bool suppressIonMobility_;

        /// <summary>
        /// Ion mobility is kept unless the caller asks to suppress it.
        /// </summary>
        public DppSppScan(Scan scan, MS1QuantMatch match, bool suppressIonMobility = false)
        {
            Scan = scan;
            QuantitationPeptide = match;

            suppressIonMobility_ = suppressIonMobility;
        }

        /// <summary>
        /// Unless ion mobility is suppressed, the spectrum keeps only the match's ion mobility range, where it has one
        /// (the callers ask for suppression where the data or the quantitation method has no ion mobility filtering).
        /// </summary>
        public Spectrum ToSpectrum()
        {
            double? minIM, maxIM;
            if (!suppressIonMobility_ && QuantitationPeptide != null && QuantitationPeptide.TryGetIonMobilityFilteringRange(out minIM, out maxIM))
                return new IMFilteredSpectrum(Scan.MdroScan.Id, Scan.MdroScan.Id, Scan.Source, minIM.Value, maxIM.Value);
            return Scan.ToSpectrum();
        }

        public ISource GetSource()
        {
            // Delegates to the wrapped scan, so a null scan passed to the constructor fails here
            // rather than at construction.
            return Scan.GetSource();
        }
    }
}

using mdroapi;
namespace quasanix.purifier_api
{
    /// <summary>
    /// Spectrum restricted to an ion-mobility range, applied when the spectrum is built.
    /// </summary>
    public class IMFilteredSpectrum : Spectrum
    {
        #region properties
        public double MinimumIonMobility
        {
            get; private set;
        }

        public double MaximumIonMobility
        {
            get; private set;
        }

        #endregion

        public override mdroapi.Spectrum MdroSpectrum
        {

            get
            {
                if (spectrum_ == null)
                {
                    // Builds the spectrum with a copy of the processing options narrowed to this
                    // mobility range, then restores the original options. If CreateSpectrum
                    // throws, the original options are still restored. Other users of the same Distiller see the
                    // narrowed options while this runs.
                    ProcessingOptions poptions = Source.Distiller.ProcessingOptions as ProcessingOptions;
                    ProcessingOptions temp = poptions.Copy() as ProcessingOptions;
                    (temp.MS as IMSProcessingOptions3).SetSpectrumIonMobilityRange(MinimumIonMobility, MaximumIonMobility);
                    Source.Distiller.ProcessingOptions = temp;
                    try
                    {
                        spectrum_ = Source.Distiller.CreateSpectrum(Source.MdroScanCollection.Subset(MinScanNumber, MaxScanNumber));
                    }
                    finally
                    {
                        Source.Distiller.ProcessingOptions = poptions;
                    }
                }
                return spectrum_;
            }
        }
        /// <summary>
        /// Wraps an existing spectrum, so the mobility bounds stay 0 and are not used.
        /// </summary>
        public IMFilteredSpectrum(ISpectrum spectrum) : base(spectrum)
        {
        }

        public IMFilteredSpectrum(int minScanNumber, int maxScanNumber, Source source,
            double minIM, double maxIM) : base(minScanNumber, maxScanNumber, source)
        {
            MinimumIonMobility = minIM;
            MaximumIonMobility = maxIM;
        }
    }
}

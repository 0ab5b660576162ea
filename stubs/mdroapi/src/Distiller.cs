// Stands in for the raw-data engine's processing object (Distiller). Turning scans into spectra, peak lists and
// chromatograms needs the engine and the vendor readers, which are not to be had: over scans the stand-in holds
// it does the plain summing work (a TIC, an empty peak-list collection when there are no scans), and otherwise
// reports that the processing is not available.
using System.Runtime.InteropServices;

namespace mdroapi
{
    public class Distiller : IDistiller4
    {
        public AgentMgr Session { get; set; }
        public Monitor LogMonitor { get; set; }
        public Monitor ProgressMonitor { get; set; }
        public IProcessingOptions ProcessingOptions { get; set; } = new ProcessingOptions();
        public IDistillerFeatures2 Features { get; set; } = new DistillerFeatures();

        /// <summary>The engine's version parts; the stand-in is no engine and reports none.</summary>
        public object Version { get { return null; } }

        public Spectrum CreateSpectrum(IScanCollection scans, object monitor = null)
        {
            throw notAvailable("a spectrum", scans);
        }

        public object CreatePeakLists(object scans, object monitor = null)
        {
            IScanCollection collection = scans as IScanCollection;
            if (collection == null || collection.Count == 0)
            {
                return new PeakListCollection { ProcessingOptions = ProcessingOptions };
            }
            throw notAvailable("peak lists", collection);
        }

        public ITIC2 CreateTIC2(IScanCollection scans, TICOptions options, object monitor = null)
        {
            MonitorRouting.Progress(monitor ?? ProgressMonitor, 0, false, string.Empty);
            EngineTIC tic = new EngineTIC(scans as ScanCollection ?? new ScanCollection(new Scan[0]), options ?? new TICOptions());
            MonitorRouting.Progress(monitor ?? ProgressMonitor, 100, true, string.Empty);
            return tic;
        }

        private COMException notAvailable(string what, IScanCollection scans)
        {
            COMException e = EngineErrors.Error(MDROObjectError.MDRO_ERR_FORMAT_NOT_SUPPORTED,
                "The raw-data engine is not available, so {0} cannot be made from {1} scans.", what, scans == null ? 0 : scans.Count);
            MonitorRouting.Log(LogMonitor, mdroLogLevel_e.mdroLogLevelError, e.ErrorCode, e.Message);
            return e;
        }
    }
}

using quasanix.purifier_api;
using mdroapi;
using Peak = quasanix.purifier_api.Peak;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Display-side peak; all three constructors hand their arguments to the Peak base unchanged.
    /// </summary>
    public class GUIPeak : Peak
    {
        public GUIPeak(Peak peak) : base(peak)
        {
        }
        public GUIPeak(IPeak peak) : base(peak)
        {
        }

        public GUIPeak(IPeak peak, Peak previousPeak)
            : base(peak, previousPeak)
        {

        }
        public static string PeakListSPPSelectedString = "PeakListSPPSelectedString";

        /// <summary>
        /// Whether the peak is selected for the single-peak (SPP) quantitation; the peak list keeps
        /// these flags under PeakListSPPSelectedString.
        /// </summary>
        public bool SPPSelected { get; set; }
    }
}

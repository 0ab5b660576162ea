using quasanix.purifier_api;
using mdroapi;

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
    }
}

using quasanix.purifier_api.progress;

namespace quasanix.purifier_api
{
    /// <summary>
    /// A profile trace (spectrum, TIC or XIC): its points, and export of the points
    /// as tab-separated text.
    /// </summary>
    public interface IProfileData
    {
        int Count { get; }
        bool GetPointXY(int index, out double x, out double y);
        void ExportProfileData(string filename, int numDecimalPlaces, PurifierProgressPump progress = null);
        void ExportProfileData(System.IO.TextWriter swOut, int numDecimalPlaces, PurifierProgressPump progress = null);
    }
}

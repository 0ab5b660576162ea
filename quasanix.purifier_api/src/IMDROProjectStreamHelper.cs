namespace quasanix.purifier_api
{
    /// <summary>
    /// Reads and writes the named streams of an open raw-data project file.
    /// </summary>
    public interface IMDROProjectStreamHelper
    {
        bool DoesStreamExist(mdroapi.mdroProjectStm_e streamId, long segment = 0);
        bool ExtractStreamToFile(string path, mdroapi.mdroProjectStm_e streamId, long segment = 0);
        bool SaveFileToStream(string path, mdroapi.mdroProjectStm_e streamId, long segment = 0, bool showProgress = true, string progressMessage = "");
        bool DeleteStream(mdroapi.mdroProjectStm_e streamId, long segment = 0);
        mdroapi.IMDROProjectIOStream OpenStream(mdroapi.mdroProjectStm_e streamId, int openFlags, long segmentId = 0);
    }
}

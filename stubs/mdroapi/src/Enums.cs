// Stands in for the raw-data engine's enums that no interop copy in the tree carries (PRJ_TYPE, project flags,
// stream open modes, time-domain summing, spectrum format preference, the engine's error codes).
// Numbers the callers pass as plain integers follow how they are passed: 1 opens a project stream for reading
// (OpenStream(1, ...)), 2 opens it for writing.
namespace mdroapi
{
    /// <summary>Kind of acquisition a project was made from.</summary>
    public enum PRJ_TYPE
    {
        PRJ_TYPE_STANDARD = 0,
        PRJ_TYPE_FTICR_ESI = 1,
        PRJ_TYPE_FTICR_MALDI = 2
    }

    public enum MDROProjectFlags
    {
        MDROPROJECT_FLAG_OPEN_READ_WRITE = 0,
        MDROPROJECT_FLAG_OPEN_READ_ONLY = 1
    }

    public enum mdroProjectCreate_e
    {
        mdroProjectCreateNew = 0,
        mdroProjectOverwriteExisting = 4
    }

    public enum mdroProjectMode_e
    {
        mdroProjectModeRover = 1,
        mdroProjectModeEdit = 2
    }

    public enum mdroProjectStmOpenMode_e
    {
        mdroProjectStmOpenModeRead = 1,
        mdroProjectStmOpenModeWrite = 2
    }

    public enum mdroOpenFileFlag_e
    {
        mdroOpenFileFlag_Read = 1,
        mdroOpenFileFlag_Write = 2
    }

    public enum mdroTimeDomainSumming_e
    {
        mdroTimeDomainSummingDisabled = 0,
        mdroTimeDomainSummingIdenticalTypes = 1,
        mdroTimeDomainSummingDifferentTypes = 2,
        mdroTimeDomainSummingMSnIntoPrecursor = 3
    }

    public enum mdroSpectrumFmtPref_e
    {
        mdroSpectrumFmtPrefCentroided = 0,
        mdroSpectrumFmtPrefProfile = 1
    }

    /// <summary>
    /// HRESULTs the stand-in raises in its COMExceptions. MDRO_ERR_PROJECT_OPEN is the code the callers read as
    /// "project cannot be opened" (a lost mutex when the file exists, a missing subproject when it does not),
    /// MDRO_ERR_ENTRY_NOT_FOUND the one they read as a missing stream;
    /// the two data-source codes are the ones the callers' recovery for a missing or inaccessible raw file
    /// looks for.
    /// </summary>
    public enum MDROObjectError
    {
        MDRO_ERR_ENTRY_NOT_FOUND = unchecked((int)0x80040236),
        MDRO_ERR_FORMAT_NOT_SUPPORTED = unchecked((int)0x80040A02),
        MDRO_ERR_DS_UNKNOWN_FILE = unchecked((int)0x80041101),
        MDRO_ERR_DS_ACCESS_DENIED = unchecked((int)0x80041102),
        MDRO_ERR_STREAM_MODE = unchecked((int)0x80040A04),
        MDRO_ERR_NOT_LICENSED = unchecked((int)0x80040A05),
        MDRO_ERR_PROJECT_OPEN = unchecked((int)0x8004083C)
    }
}

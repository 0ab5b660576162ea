namespace quasanix.purifier_api.errors
{
    /// <summary>
    /// Failure codes (HRESULTs) the raw-data engine gives when a data source or a project cannot
    /// be opened or controlled; compared with COMException.ErrorCode read as unsigned.
    /// </summary>
    public enum ReturnCodePCDE : uint
    {
        MSSP_E_DS_UNKNOWN_FILE = 0x80041101,
        MSSP_E_NEED_ACCESS_TO_RAWDATA_FILE = 0x80041102,
        MSSP_E_DS_MISSING_FIND_TEXT = 0x80041103,
        MSSP_E_SPEC_NOT_FOUND = 0x80041104,
        MSSP_E_SPEC_OR_TYPE_UNSPECIFIED = 0x80041105,
        MSSP_E_SPEC_ALREADY_OPEN = 0x80041106,
        MSSP_E_DS_VERIFY_WRONG = 0x80041107,
        MSSP_E_DS_CONTROLLER = 0x80041108,
        MSSP_E_DS_HOST_ACCESS_DENIED = 0x80041109,
        MSSP_E_DS_NOT_CONTROLLER = 0x8004110A
    }
}

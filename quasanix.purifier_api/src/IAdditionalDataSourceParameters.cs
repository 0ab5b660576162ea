namespace quasanix.purifier_api
{
    /// <summary>
    /// Details of a data source that its file does not carry (for example a text peak list):
    /// whether it is MS/MS, the precursor m/z and charge, the polarity and whether it is profile
    /// data. Passed on when the data source is opened.
    /// </summary>
    public interface IAdditionalDataSourceParameters
    {
        bool IsMSMS();
        double GetPrecursorMoverZ();
        int GetPrecursorCharge();
        bool IsPositive();
        bool IsProfile();
    }
}

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// The cells kept for each report ratio of a quantitation protein, by position.
    /// </summary>
    public enum RatioColumnType
    {
        EnumRatio = 0,
        EnumStDev = 1,
        EnumPeptideCount = 2,
        EnumHSig = 3,
        EnumLog = 4
    }

    /// <summary>
    /// The quantitation values a peptide match can be asked for.
    /// </summary>
    public enum PurifierMatchProperty_s
    {
        PM_Quant_PeptideIntensity,
        PM_Quant_PeptideQuality,
        PM_Quant_PeptideIncluded
    }
}

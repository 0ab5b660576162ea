namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Used to persist a range of scans that were processed from a file.
    /// </summary>
    public struct ProcessedScanRange
    {
        #region Public Properties
        /// <value>The minimum number of the scan in the range.</value>
        /// <remarks>Will default to -1 if an invalid value is assigned</remarks>
        public int MinScanNumber { get; internal set; }

        /// <value>The maximum number of the scan in the range.</value>
        /// <remarks>Will default to -1 if an invalid value is assigned</remarks>
        public int MaxScanNumber { get; internal set; }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="minScan">Minimum scan</param>
        /// <param name="maxScan">maximum scan</param>
        public ProcessedScanRange(int minScan, int maxScan)
        {
            // Any value below -1 is clamped to -1, so -1 is the single marker for an unset or
            // invalid scan; for example (-5, 20) is stored as (-1, 20).
            this.MinScanNumber = (minScan >= -1 ? minScan : -1);
            this.MaxScanNumber = (maxScan >= -1 ? maxScan : -1);
        }
        #endregion 
    } // struct ProcessedScanRange
}

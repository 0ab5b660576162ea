/*
 * Holds a target false discovery rate and asks a search's peptide summary for the significance
 * threshold that reaches that rate above homology. The result is stored as CalculatedPValue and
 * copied to the search's display settings, along with the FDR actually reached. Changing FDRTarget
 * clears the stored threshold.
 */
#region Using Directives


using Alphaleonis.Win32.Filesystem;

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
#endregion

namespace quasanix.purifier_api
{
    public class TargetFDR
    {
        #region Public Properties

        public double FDRTarget
        {
            get
            {
                return targetFdr_;
            }

            // Only a real change clears CalculatedPValue, so assigning the same target again keeps
            // a computed threshold.
            set
            {
                if (targetFdr_ != value)
                {
                    targetFdr_ = value;
                    CalculatedPValue = null;
                }
            }
        }

        public double? CalculatedPValue
        {
            get
            {
                return calculatedPValue_;
            }

            set
            {
                if (calculatedPValue_ != value)
                {
                    calculatedPValue_ = value;
                }
            }
        }

        public double? ClosestFDR { get; private set; }

        public ms_mascotresults.DECOY_STATS_COUNT_TYPE FDRType { get; set; }

        #endregion

        #region Ctor

        public TargetFDR(double target, ms_mascotresults.DECOY_STATS_COUNT_TYPE fdrType = default(ms_mascotresults.DECOY_STATS_COUNT_TYPE))
        {
            FDRTarget = target;
            FDRType = fdrType;
        }

        #endregion

        #region Methods

        public bool CalculateThreshold(Search search)
        {
            bool success = false;

            if (search.PeptideSummary != null)
            {
                int matches, decoyMatches;
                double fdr;
                double threshold;

                success = search.PeptideSummary.getThresholdForFDRAboveHomology(FDRTarget, FDRType, default(ms_mascotresults.DB_MATCH_TYPE), out fdr, out threshold, out matches, out decoyMatches);
                // A threshold of -1.0 leaves the stored values and display settings untouched; the
                // returned flag comes from the library call alone.
                if (threshold != -1.0)
                {
                    CalculatedPValue = threshold;
                    search.SearchDisplaySettings.SignificanceThreshold = threshold;
                    ClosestFDR = fdr;
                }
            }
            // False when the search has no peptide summary.
            return success;
        }

        #endregion

        #region Fields

        private double targetFdr_;

        private double? calculatedPValue_ = null;
        #endregion
    }
}

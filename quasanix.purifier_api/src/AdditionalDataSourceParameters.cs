/*
 * Holds the optional precursor and acquisition-mode settings of a data source. Each value sits in
 * a nullable field, and the getters turn an unset field into 0, 0.0 or false. One constructor
 * takes explicit values; the other copies any IAdditionalDataSourceParameters through its getters.
 */
using System;

namespace quasanix.purifier_api
{
    class AdditionalDataSourceParameters : IAdditionalDataSourceParameters
    {
        /// <summary>
        /// Null means unset; every getter below reports null as 0, 0.0 or false rather than
        /// throwing.
        /// </summary>
        private Nullable<bool> isMSMS_;
        private Nullable<double> precursorMZ_;
        private Nullable<Int32> precursorCharge_;
        private Nullable<bool> isPositive_;
        private Nullable<bool> isProfile_;

        /// <summary>
        /// Charge and m/z are stored only when isMSMS is true; otherwise they stay null, so (2,
        /// 500.3, false, true, false) reports charge 0 and m/z 0.0.
        /// </summary>
        internal AdditionalDataSourceParameters(int precursorCharge, 
                                              double precursorMZ, 
                                              bool isMSMS, 
                                              bool isPositive, 
                                              bool isProfile)
        {
            if (isMSMS)
            {
                isMSMS_ = true;
                precursorCharge_ = precursorCharge;
                precursorMZ_ = precursorMZ;
            }
            else
            {
                isMSMS_ = false;
            }
           
            isPositive_ = isPositive;
            isProfile_ = isProfile;
        }

        /// <summary>
        /// Reading through the source's getters leaves every field set here, so a source's unset
        /// values become stored 0, 0.0 or false.
        /// </summary>
        internal AdditionalDataSourceParameters(IAdditionalDataSourceParameters source)
        {
            isMSMS_ = source.IsMSMS();
            precursorMZ_ = source.GetPrecursorMoverZ();
            precursorCharge_ = source.GetPrecursorCharge();
            isPositive_ = source.IsPositive();
            isProfile_ = source.IsProfile();
        }

        public Int32 GetPrecursorCharge()
        {
            if (precursorCharge_.HasValue)
            {
                return precursorCharge_.Value;
            }

            return 0;
        }

        public double GetPrecursorMoverZ()
        {
            if (precursorMZ_.HasValue)
            {
                return precursorMZ_.Value;
            }

            return 0.0;
        }

        public bool IsMSMS()
        {
            if (isMSMS_.HasValue)
            {
                return isMSMS_.Value;
            }

            return false;
        }

        public bool IsPositive()
        {
            if (isPositive_.HasValue)
            {
                return isPositive_.Value;
            }

            return false;
        }

        public bool IsProfile()
        {
            if (isProfile_.HasValue)
            {
                return isProfile_.Value;
            }

            return false;
        }
    }//class
}//ns

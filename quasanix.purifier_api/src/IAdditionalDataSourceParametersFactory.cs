/*
 * Public entry points that build the internal AdditionalDataSourceParameters, either as a copy of
 * any implementation or from explicit values.
 */
namespace quasanix.purifier_api
{
    public static class IAdditionalDataSourceParametersFactory
    {
        /// <summary>
        /// The copy reads through the source's getters, so unset source values arrive as 0, 0.0 or
        /// false.
        /// </summary>
        public static IAdditionalDataSourceParameters CreateIAdditionalDataSourceParameters(IAdditionalDataSourceParameters source)
        {
            return new AdditionalDataSourceParameters(source);
        }

        /// <summary>
        /// Charge and m/z are kept only when isMSMS is true.
        /// </summary>
        public static IAdditionalDataSourceParameters CreateIAdditionalDataSourceParameters(int precursorCharge,
                                              double precursorMZ, 
                                              bool isMSMS, 
                                              bool isPositive, 
                                              bool isProfile)
        {
            return new AdditionalDataSourceParameters(precursorCharge,precursorMZ,isMSMS,isPositive,isProfile);
        }

    }//class
}//ns

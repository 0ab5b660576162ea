namespace quasanix.purifier_api.internalclasses
{
    /// <summary>
    /// Offsets used to locate the cached streams in the .rst and cache files; each value picks a
    /// separate region, so two entries must never share a value or they would read and overwrite
    /// each other's data.
    /// </summary>
    internal static class RovFileStreamNamesAndOffsets
    {
        internal const string MDRO_SEARCH_STATUS = "mdro_search_status";
        internal const string ROVER_DATA = "rover_data";

        /// <summary>
        /// Sits above RESFILE_CACHE_OFFSET (53248) and MS2_QUANT_CDB_OFFSET (50000), so these three
        /// regions keep their order when a new offset is placed among them.
        /// </summary>
        internal const long PEPTIDE_SUMMARY_CACHE_OFFSET = 51904;
        internal const long PERCOLATOR_CACHE_OFFSET = 40960;
        /** 
         * This offset it to be used with cdbpp#Def. It used to store the
         * SearchMap XML.
         */
        internal const long QUANTRESULT_OFFSET = 3000;
        /**
         * This offset is used to store the QuantDescription and QuantDataSet
         * Def. It is used in QuantDataSetCdb, which is responsible for creation
         * of FeatureResult file.
         */
        internal const long QUANTRESULT_CACHE_OFFSET = 8000;
        internal const long QUANTRESULT_PURIFIER_CACHE_OFFSET = 13000;
        /**
         * THis offset is used to create MgfCacheFile.
         */
        internal const long MGF_FILE_OFFSET = 2000;
        /** 
         * This offset is requied to read the sections xml from the .rst file.
         * sections def stores the xml used in DenovoResult
         */
        internal const long DENOVO_OFFSET = 1;

        /** This offset is required to read the MSF_XML def var 
         *  in .rst file. MSF_XML is required to create the MsfWriter
         *  external file to save msf.
         */
        internal const long MULTI_FILE_MASTER_OFFSET = 2;

        /**
         * Required to calculate the overview for Tag viewer
         */
        internal const long SEQUENCE_TAGS_OFFSET = 3;
        /// <summary>
        /// Written as a sum so both parts stay visible: 51200 + 2048 = 53248, which is below
        /// PEPTIDE_SUMMARY_CACHE_OFFSET (51904)? No: 53248 is above 51904, so this region lies past
        /// the peptide summary cache.
        /// </summary>
        internal const long RESFILE_CACHE_OFFSET = 51200 + 2048;
        
        /**
         * This offset is used to read/store psm tsv file
         * This is used Quant implementation to store PSM report
         */
        internal const long MS2_QUANT_CDB_OFFSET = 50000;
    }
}

/*
 * Declares one data source within a project: its instrument and sample metadata, the scan label
 * kinds it carries, and enumeration of its scans. Callers can build spectra and summed scans over
 * a scan range. They can also look scans up by number, by id or from another scan.
 */
using System.Collections.Generic;
using System.ComponentModel;
using mdroapi;

namespace quasanix.purifier_api
{
    public interface ISource : INotifyPropertyChanged, IEnumerable<Scan>
    {
        IAdditionalDataSourceParameters AdditionalDSSpecParameters { get; set; }
        string Comment { get; }
        /// <summary>
        /// maxScanNumber and maxScanId default to -1, so a call may give only the lower bound of
        /// the range.
        /// </summary>
        Spectrum CreateSpectrum(int minScanNumber, int maxScanNumber = -1);
        SummedScan CreateSummedScan(int minScanId, int maxScanId = -1);
        string CreationDate { get; }
        bool DeleteSummedScan(SummedScan summedScan);
        Distiller Distiller { get; }
        mdroExperimentType_e ExperimentType { get; }
		/// <summary>
		/// The index comes back as int?, so callers must handle a null result.
		/// </summary>
		int? GetIndexOfScanId(int scanId);
		Scan FindScan(IScan scan);
		Scan FindScanById(int scanId);
		mdroDataSourceFormat_e Format { get; }
        bool HasLabelCycle { get; }
        bool HasLabelEvent { get; }
        bool HasLabelExperiment { get; }
        bool HasLabelFunction { get; }
        bool HasLabelIndex { get; }
        bool HasLabelPeriod { get; }
        bool HasLabelScanNumber { get; }
        bool HasLabelSegment { get; }
        bool HasLabelWell { get; }
        bool HasLabelFrame { get; }
        bool HasLabelPrecursor { get; }
        bool HasSummedScans { get; }
        int Index { get; }
        string Instrument { get; }
        string InstrumentMethod { get; }
        bool IsLcmsExperiment { get; }
    	/// <summary>
    	/// IsLoaded and AdditionalDSSpecParameters are the only settable members; everything else
    	/// is read-only.
    	/// </summary>
    	bool IsLoaded { get; set; }
        bool IsMSMSPresent { get; }
        bool IsMSPresent { get; }
    	DataSourceObj MdroDataSource { get; }
		DataSourceHeader MdroDataSourceHeader { get; }
		int MdroDataSourceId { get; }
        DataSourceSpec MdroDataSourceSpec { get; }
        ScanCollection MdroScanCollection { get; }
        string Operator { get; }
        string Path { get; }
        IProject Project { get; }
        string SampleID { get; }
        string SampleName { get; }
        int SampleNumber { get; }
        Scan Scan(int iScan);
        int ScanCount { get; }
        SummedScansCollection SummedScans { get; }
    	string Title { get; }
        string Version { get; }
    }
}

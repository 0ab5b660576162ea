// Stands in for the raw-data engine's type-library interfaces that no interop copy in the tree carries, and adds
// to the interop copies (marked partial there) the members the callers use that those embedded copies dropped.
// Only members the callers use. Collections are indexed from 1, as the callers index them.
using System.Collections;

namespace mdroapi
{
    #region monitors

    /// <summary>
    /// Declares engine interfaces as member signatures only, with nothing that runs: projects and
    /// their streams, data-source specs, scans and spectra, peaks and peak lists, processing and
    /// peak-list export options, and the peak-list-creating engine. Numbered versions such as
    /// IPeakListFormatOptions3 through 6 each extend the one before, so a caller holding a higher
    /// version also sees every lower version's members.
    /// </summary>
    public interface IMonitor
    {
    }

    #endregion

    #region project

    public interface IMDROProjectManager
    {
        MDROProject Open(string sPath, int lFlags = 0, object reserved = null);
        MDROProject Create(string sPath, int lFlags, DataSourceCollection dataSources, object monitor);
    }

    public interface IMDROProject
    {
        string Path { get; }
        bool IsOpen { get; }
        mdroProjectCtlrId_e ControllerId { get; }
        DataSourceSpecCollection DataSourceSpecColln { get; }
        IMDROProjectIOStream OpenStream(int lMode, mdroProjectStm_e eStream, object segment = null);
        IMDROProjectIOStream OpenStream(mdroProjectMode_e eMode, mdroProjectStm_e eStream, object segment = null);
        void Close();
    }

    public interface IMDROProjectIOStream
    {
        void Close();
    }

    #endregion

    #region data sources

    public interface IDataSourceSpec
    {
        string Path { get; set; }
        string ActivePath { get; }
        mdroDataSourceFormat_e Format { get; set; }
        int Sample { get; set; }
        DataSourceParams Params { get; }
        void GetOpenError();
        void ResetVerifyHash();
    }

    public interface IDataSourceSpecCollection : IEnumerable
    {
        int Count { get; }
        IDataSourceSpec this[int lIndex] { get; }
    }

    public interface IDataSourceObj
    {
    }

    public interface IDataSourceCollection
    {
    }

    public interface IDataSourceHeader2 : IDataSourceHeader
    {
        object ExtendedInfo { get; }
    }

    #endregion

    #region scans and spectra

    public partial interface IScan
    {
        int Index { get; }
        mdroScanType_e Type { get; }
    }

    public interface IScan2 : IScan
    {
    }

    public partial interface IScan3
    {
        ScanType Type2 { get; }
    }

    public interface IScan5 : IScan3
    {

    }

    public partial interface ISpectrum
    {
        double XMin { get; }
        double XMax { get; }
    }

    public interface ITIC
    {
    }

    #endregion

    #region peaks and peak lists

    public interface IPeak
    {
        double MZRatio { get; set; }
        double Mr { get; }
        double MHPlus { get; }
        double Area { get; set; }
        double Width { get; set; }
        double SNRatio { get; set; }
        double Rho { get; set; }
        int Rank { get; set; }
        short Charge { get; set; }
        bool Ignore { get; set; }
        mdroPeakSelector_e Selector { get; }
    }

    public interface IPeak2 : IPeak
    {
    }

    public partial interface IPeakList
    {
        string Title { get; }
        IScanCollection Scans { get; }
        short PrecursorCharge { get; }
        short[] PrecursorList { get; }
    }

    public partial interface IPeakList2
    {
        mdroScanType_e ScanType { get; }
        object PrecursorChargeList { get; }
    }

    public interface IPeakList3 : IPeakList2
    {
    }

    public partial interface IPeakList5
    {
        int PrecursorChargeCount { get; }
        object CreateSpectrum(object monitor);
        void ExportPeakList(object stream, IPeakListFormatOptions options, object monitor = null);
    }

    public interface IPrecursor2 : IPrecursor
    {
        double AverageCharge { get; }
    }

    public interface IPrecursor3 : IPrecursor2
    {
        double IonMobility { get; }
    }

    public interface IPrecursorCollection : IEnumerable
    {
        int Count { get; }
        IPrecursor this[int lIndex] { get; }
    }

    public interface IPeakListCollection : IEnumerable
    {
        int Count { get; }
        IPeakList this[int lIndex] { get; }
    }

    public interface IPeakListCollection3 : IPeakListCollection2
    {
    }

    public interface IPeakListCollection4 : IPeakListCollection3
    {
        void SaveToStream(object stream, object monitor = null);
    }

    public interface IPeakListCollection5 : IPeakListCollection4
    {
        void LoadMetadataFromProject(MDROProject project, DataSourceCollection dataSources, object monitor = null);
        void LoadMetadataFromStream(object stream, DataSourceCollection dataSources);
        void SaveMetadataToProject(MDROProject project);
    }

    public partial interface IPeakListFormatOptions
    {
        mdroUnits_e TitleTimeUnits { get; set; }
    }

    public partial interface IPeakListFormatOptions2
    {
        bool AddMGFScansParameter { get; set; }
        bool SeparateMultiPrecursorCharges { get; set; }
    }

    public interface IPeakListFormatOptions3 : IPeakListFormatOptions2
    {
        bool ProcessingOptionsHeader { get; set; }
        bool TitleIncludeDataSourceName { get; set; }
        bool TitleIncludeScanLabel { get; set; }
        bool TitlePrefixPeakListNumber { get; set; }
    }

    public interface IPeakListFormatOptions4 : IPeakListFormatOptions3
    {
        bool UseSNRatioAsIntensity { get; set; }
    }

    public interface IPeakListFormatOptions5 : IPeakListFormatOptions4
    {
        bool AddMGFRawScansParameter { get; set; }
        bool MGFSeparateRawFileParams { get; set; }
        bool MGFUserParams { get; set; }
        short MaxPrecursorCharge { get; set; }
        mdroMassType_e PeptideIonsMassType { get; set; }
    }

    public interface IPeakListFormatOptions6 : IPeakListFormatOptions5
    {
        bool OutputInstrument { get; set; }
        string OutputInstrumentChoice { get; set; }
        mdroMSCVDissociationTypes_e OutputInstrumentDissType { get; set; }
        bool SinglePrecursorMZ { get; set; }
        bool TitleIncludePSICV { get; set; }
    }

    public interface IPeakSelectionOptions
    {
    }

    #endregion

    #region processing options

    public partial interface IProcessingOptions
    {
        object PeakSelection { get; }
        object FormatAsText();
    }

    public partial interface IProcessingOptions3
    {
        void LoadFromStream(object stream, object reserved = null);
    }

    public interface IMSProcessingOptions
    {
        short MaxPeakCharge { get; set; }
        int MinPeakCount { get; set; }
        double UncentroidingHalfWidth { get; set; }
        int UncentroidingPointsPerDa { get; set; }
    }

    public interface IMSProcessingOptions2 : IMSProcessingOptions
    {
        bool AlwaysUncentroid { get; set; }
        void SetPeakChargeRange(short sMin, short sMax);
    }

    public interface IMSProcessingOptions3 : IMSProcessingOptions2
    {
        void SetSpectrumIonMobilityRange(double fMin, double fMax);
    }

    public interface IMSMSProcessingOptions
    {
        short MaxPeakCharge { get; set; }
        int MinPeakCount { get; set; }
        double UncentroidingHalfWidth { get; set; }
        int UncentroidingPointsPerDa { get; set; }
        double PrecursorMZTolerance { get; set; }
        object PrecursorDefaultCharges { get; set; }
    }

    public interface IMSMSProcessingOptions4 : IMSMSProcessingOptions
    {
        void SetPrecursorPeakCountRange(int lMin, int lMax);
    }

    public interface IMSMSProcessingOptions5 : IMSMSProcessingOptions4
    {
        bool AlwaysUncentroid { get; set; }
        bool UsePrecursorAsMaxCharge { get; set; }
    }

    public interface ITimeDomainOptions2 : ITimeDomainOptions
    {
    }

    #endregion

    #region distiller

    public interface IDistiller
    {
        object CreatePeakLists(object scans, object monitor = null);
    }

    public interface IDistiller4 : IDistiller
    {
        ITIC2 CreateTIC2(IScanCollection scans, TICOptions options, object monitor = null);
    }

    public interface IDistillerFeatures2
    {
        bool RetainFitData { get; set; }
    }

    #endregion
}

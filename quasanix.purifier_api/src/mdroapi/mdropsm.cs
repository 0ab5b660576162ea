/*
 * Declares the managed view of a COM automation library that exposes scan collections, scan
 * labels, scan types, traces, spectra and option objects, plus the enumerations and callback
 * signatures they exchange. Each interface is a ComImport type whose members carry InternalCall,
 * so the runtime forwards every call to the underlying COM object and no managed body exists.
 * Versioned interfaces such as IScanLabel4 inherit the earlier versions, so one cast exposes every
 * older member too. The GUIDs, TypeIdentifier keys, DispIds, declared member order and enum values
 * must match the COM type library, because type equivalence, dispatch and vtable slot layout all
 * depend on them.
 */
namespace mdroapi
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Read-only scan collection. DispId 0 marks the indexer as the default member, so late-bound
    /// callers reach it without naming it. Declaration order fixes each member's vtable slot, so
    /// reordering or removing members sends calls to the wrong COM method.
    /// </summary>
    [ComImport, Guid("BD1C5086-C51B-4A38-A86E-D010EC7D17EE"),
     TypeIdentifier]
    public interface IScanCollection : System.Collections.IEnumerable
    {
        [DispId(0)]
        IScan this[[In] int lIndex] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }

        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        /// <summary>
        /// SpecialName keeps this as a plain method shaped like a parameterised getter; it takes
        /// lScanNum through its own DispId 2, separate from the positional indexer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName, DispId(2)]
        IScan get_Scan([In] int lScanNum);
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper, so each subset
        /// is a separate COM object held by the caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        IScanCollection Subset([In] int lMinScanNum, [In] int lMaxScanNum);
    }

    /// <summary>
    /// The members marked new hide those inherited from IScanCollection2 and redeclare them with
    /// the same DispIds, so late-bound calls resolve the same way through either interface.
    /// </summary>
    [ComImport, TypeIdentifier,
     Guid("A7059506-F251-4442-A203-F87497CB00C5")]
    public interface IScanCollection3 : mdroapi.IScanCollection2
    {
        [DispId(0)]
        IScan this[[In] int lIndex] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }

        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        new IScanCollection Subset([In] int lMinScanNum, [In] int lMaxScanNum);
        /// <summary>
        /// The filter collection is passed as an interface pointer, and the result comes back typed
        /// as IScanCollection2, not as this interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        new IScanCollection2 SubsetByScanType([In, MarshalAs(UnmanagedType.Interface)] ScanTypeCollection piSTColln);

        [DispId(8)]
        new int MinId { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] get; }

        [DispId(9)]
        new int MaxId { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; }

        /// <summary>
        /// The time bound is returned in the unit chosen by eUnits, so the same collection can
        /// report in different units without the caller converting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10), SpecialName]
        new double get_MinTime([In] mdroUnits_e eUnits);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11), SpecialName]
        new double get_MaxTime([In] mdroUnits_e eUnits);
        /// <summary>
        /// fMinRT and fMaxRT are read in eUnits. The result is typed as the ScanCollection coclass
        /// rather than an interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        new ScanCollection SubsetByTime([In] double fMinRT, [In] double fMaxRT, [In] mdroUnits_e eUnits);
    }

    [ComImport, Guid("9D4DD557-5B3C-442D-A394-4EF641FC008E"),
     TypeIdentifier]
    public interface IScanExtInfo
    {
        [DispId(3)]
        mdroMSCVDissociationTypes_e DissociationType { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }

        /// <summary>
        /// Bounds the lIndex accepted by OtherInfoItem, which returns each label and value as a
        /// VARIANT boxed into object, so callers must check the runtime type before casting.
        /// </summary>
        [DispId(4)]
        int OtherInfoCount { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }

        // Methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OtherInfoItem([In] int lIndex, [MarshalAs(UnmanagedType.Struct)] out object pLabel, [MarshalAs(UnmanagedType.Struct)] out object pValue);

        /// <summary>
        /// IndexerName gives the indexer the member name DissociationNameFromType for languages
        /// without indexers. It maps a dissociation enum value to a BSTR that is marshalled to a
        /// string.
        /// </summary>
        [IndexerName("DissociationNameFromType"), DispId(7)]
        string this[[In] mdroMSCVDissociationTypes_e eDissType] { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; }
    }

    [ComImport, Guid("61859F42-3013-483B-9DE7-44744B41DD77"),
     TypeIdentifier]
    public interface IScanLabel
    {
        [DispId(1)]
        int Period { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(2)]
        int Cycle { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }

        [DispId(3)]
        int Experiment { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }

        [DispId(4)]
        int Function { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }

        [DispId(5)]
        int Index { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; }

        [DispId(6)]
        int Event { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; }

        [DispId(7)]
        int Segment { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; }
    }

    /// <summary>
    /// Each label version continues the DispId numbering: 8 here, then 9, then 10 and 11, so
    /// IScanLabel4 exposes all eleven. Casting the wrapper to a version the COM object does not
    /// implement throws InvalidCastException.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("D7299DCD-4A7A-40DF-9F3D-FDB9B4A3F889")]
    public interface IScanLabel2 : mdroapi.IScanLabel
    {
        [DispId(8)]
        string Well { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] get; }
    }

    [ComImport, TypeIdentifier, Guid("71FC3E25-92A8-4180-8953-14216A7BD638")]
    public interface IScanLabel3 : mdroapi.IScanLabel2
    {
        [DispId(9)]
        int ScanNumber { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; }
    }

    [ComImport, TypeIdentifier, Guid("581C9642-DA99-4525-B7B6-C93033B5F2CB")]
    public interface IScanLabel4 : mdroapi.IScanLabel3
    {
        [DispId(10)]
        int Frame { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] get; }

        [DispId(11)]
        int Precursor { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get; }
    }

    /// <summary>
    /// All three properties are read-only; Set writes class, MS level and polarity together in one
    /// call.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("DD4384A7-200D-4B4B-A77A-6AE86DC9FA4C")]
    public interface IScanType
    {
        [DispId(1)]
        mdroScanClass_e Class { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(2)]
        short MSLevel { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }

        [DispId(3)]
        mdroIonPolarity_e IonPolarity { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void Set([In] mdroScanClass_e eClass, [In] short sMSLevel, [In] mdroIonPolarity_e ePolarity);
    }

    [ComImport, TypeIdentifier, Guid("E2707C3B-6AA1-4F00-A441-0F355C1774E1")]
    public partial interface ISpectrum
    {
        /// <summary>
        /// The VARIANT result is typed dynamic, so member access on it is bound at run time and
        /// mismatches surface as RuntimeBinderException, not compile errors.
        /// </summary>
        [DispId(9)]
        dynamic _XYValues { [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; }
    }

    /// <summary>
    /// Redeclares the ITIC members with new and the same DispIds, so both interface versions
    /// dispatch identically.
    /// </summary>
    [ComImport, Guid("431A2E94-CA77-42EA-A0AC-9711D5A95F87"),
     TypeIdentifier]
    public interface ITIC2 : mdroapi.ITIC
    {
        [DispId(1)]
        new int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(3)]
        new double XMin { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }

        [DispId(4)]
        new double XMax { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }

        [DispId(6)]
        new double YMin { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; }

        [DispId(7)]
        new double YMax { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; }

        /// <summary>
        /// Returns the x value, y value and id of point lIndex as three VARIANT out parameters;
        /// Count bounds the index.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        new void GetXYId([In] int lIndex, [MarshalAs(UnmanagedType.Struct)] out object pXVal, [MarshalAs(UnmanagedType.Struct)] out object pYVal, [MarshalAs(UnmanagedType.Struct)] out object pIdVal);
        
        [DispId(11)]
        new TICOptions Options { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get; }
    }

    [ComImport, Guid("CD902B64-6E49-4F96-B502-1BF46806D76B"),
     TypeIdentifier]
    public interface ITimeDomainOptions4 : mdroapi.ITimeDomainOptions3
    {
        /// <summary>
        /// Both accessors share DispId 18; the setter's value is marked In, so it is passed one way
        /// to the COM object.
        /// </summary>
        [DispId(18)]
        double PrecursorIonMobilityGroupTol { [MethodImpl(MethodImplOptions.InternalCall), DispId(18)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(18)] set; }
    }

    [ComImport, TypeIdentifier,
     Guid("99F85394-EE25-4ACC-9571-B7502FDD03DD")]
    public interface IXYTrace
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(3)]
        double XMin { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }

        [DispId(4)]
        double XMax { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }

        /// <summary>
        /// Like ISpectrum._XYValues, this is a VARIANT exposed as dynamic and bound at run time.
        /// </summary>
        [DispId(9)]
        dynamic _XYValues { [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; }
    }

    /// <summary>
    /// The TypeIdentifier scope and name let enums embedded in other assemblies count as this same
    /// type. Members are declared out of numeric order, but Enum.GetValues returns them sorted by
    /// value.
    /// </summary>
    [Guid("659E27B3-33A1-4A55-B1A4-3067512F5BE2")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroDataSourceFormat_e")]
    public enum mdroDataSourceFormat_e
    {
        mdroDataSourceFormatAnalyst = 1,
        mdroDataSourceFormatAgilentTrap = 9,
        mdroDataSourceFormatAgilentQTof = 13,
        mdroDataSourceFormatBrukerBAF = 12,
        mdroDataSourceFormatBrukerTIMS = 0x10,
        mdroDataSourceFormatBrukerTof = 5,
        mdroDataSourceFormatBrukerTrap = 6,
        mdroDataSourceFormatKratos = 7,
        mdroDataSourceFormatLCMSSolution = 8,
        mdroDataSourceFormatMasslynx = 2,
        mdroDataSourceFormatMasslynxMSE = 15,
        mdroDataSourceFormatMzML = 14,
        mdroDataSourceFormatMzXML = 10,
        mdroDataSourceFormatText = 0,
        mdroDataSourceFormatVoyager = 3,
        mdroDataSourceFormatXcalibur = 4
    }

    [Guid("C09BAEB2-D808-4B67-8B88-0AC0F90B647E")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroExperimentType_e")]
    public enum mdroExperimentType_e
    {
        /// <summary>
        /// LCMSMS and DDA share the value 5, so ToString on 5 may yield either name, and a switch
        /// cannot have case labels for both. Enum.GetValues sorts by unsigned value, so Unknown
        /// (-1) comes last.
        /// </summary>
        mdroExperimentTypeComplex = 6,
        mdroExperimentTypeDDA = 5,
        mdroExperimentTypeDIA = 7,
        mdroExperimentTypeLCMSMS = 5,
        mdroExperimentTypeMS = 0,
        mdroExperimentTypeMSMS = 2,
        mdroExperimentTypeMultipleMS = 1,
        mdroExperimentTypeMultipleMSMS = 3,
        mdroExperimentTypeTriplePlay = 4,
        mdroExperimentTypeUnknown = -1
    }

    [Guid("3DC95521-6E19-466F-BA38-1B69C64BF6F2")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroIonPolarity_e")]
    public enum mdroIonPolarity_e
    {
        /// <summary>
        /// Positive and Negative are aliases of Pos and Neg, so comparing either name of a pair
        /// gives the same result.
        /// </summary>
        mdroIonPolarityNeg = 1,
        mdroIonPolarityPos = 0,
        mdroIonPolarityPositive = mdroIonPolarityPos,
        mdroIonPolarityNegative = mdroIonPolarityNeg,
        mdroIonPolarityUnknown = -1
    }

    [Guid("1D306616-F3B9-47C2-8C12-45EBFED20833")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroLogLevel_e")]
    public enum mdroLogLevel_e
    {
        /// <summary>
        /// Each level is a distinct single bit (1, 2, 4, 8, 0x10, 0x20), so a combined mask can be
        /// tested with a bitwise AND, although the enum has no Flags attribute.
        /// </summary>
        mdroLogLevelDebug1 = 8,
        mdroLogLevelDebug2 = 0x10,
        mdroLogLevelDebug3 = 0x20,
        mdroLogLevelError = 1,
        mdroLogLevelInfo = 4,
        mdroLogLevelWarning = 2
    }

    [Guid("69F21CA9-C13A-4BBE-BB6B-156C24556C3D")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroMSCVDissociationTypes_e")]
    public enum mdroMSCVDissociationTypes_e
    {
        /// <summary>
        /// 0xf4240 equals 1000000, which is distinct from every other member. NoDissociationValue
        /// (-1) and UnknownDissociation (0) are separate values, and a zero-initialised field reads
        /// as UnknownDissociation.
        /// </summary>
        mdroAnyDissociationValue = 0xf4240,
        mdroBeamTypeCID = 1000422,
        mdroBlackbodyInfraredRadiativeDissociation = 1000242,
        mdroCollisionInducedDissociation = 1000133,
        mdroElectronCaptureDissociation = 1000250,
        mdroElectronTransferDissociation = 1000598,
        mdroHigherEnergyBeamTypeCID = 1002481,
        mdroInfraredMultiphotonDissociation = 1000262,
        mdroInSourceCollisionInducedDissociation = 1001880,
        mdroLIFT = 1002000,
        mdroLowEnergyCollisionInducedDissociation = 1000433,
        mdroNoDissociationValue = -1,
        mdroPhotoDissociation = 1000435,
        mdroPlasmaDesorption = 1000134,
        mdroPostSourceDecay = 1000135,
        mdroPulsedQDissociation = 1000599,
        mdroSurfaceInducedDissociation = 1000136,
        mdroSustainedOffResonanceIrradiation = 1000281,
        mdroTrapTypeCID = 1002472,
        mdroUnknownDissociation = 0
    }

    [Guid("E8AD8BAE-3F61-466C-91C4-EB01414552C5")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroMassType_e")]
    public enum mdroMassType_e
    {
        mdroMassTypeMHPlusNeg = 1,
        mdroMassTypeMr = 2,
        mdroMassTypeMZ = 0
    }

    [Guid("4215894E-7BC7-46A0-A5F1-564A9A5D5412")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakFitMethod_e")]
    public enum mdroPeakFitMethod_e
    {
        /// <summary>
        /// IsotopeDistribution aliases Isotope (0) and Profile aliases Single (1), so either name
        /// of a pair passes the same value. None is -1.
        /// </summary>
        mdroPeakFitMethodIsotope = 0,
        mdroPeakFitMethodSingle = 1,
        mdroPeakFitMethodVendorAnalystWiff = 2,
        mdroPeakFitMethodVendorMassLynxMSE = 3,
        mdroPeakFitMethodNone = -1,
        mdroPeakFitMethodIsotopeDistribution = mdroPeakFitMethodIsotope,
        mdroPeakFitMethodProfile = mdroPeakFitMethodSingle
    }

    [Guid("A1A44C83-8B3C-45D8-A79F-ECF215F9CF05")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakListFormat_e")]
    public enum mdroPeakListFormat_e
    {
        mdroPeakListFormatComprehensive = 1,
        mdroPeakListFormatDTA = 2,
        mdroPeakListFormatMGF = 0,
        mdroPeakListFormatMZData = 3
    }

    [Guid("E290A1B9-06CA-4F0E-ABDF-0887D1F026A1")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakSelector_e")]
    public enum mdroPeakSelector_e
    {
        /// <summary>
        /// A zero-initialised field reads as MDRO, not Unknown, because Unknown is -1.
        /// </summary>
        mdroPeakSelectorMDRO = 0,
        mdroPeakSelectorMDROSingle = 1,
        mdroPeakSelectorSource = 2,
        mdroPeakSelectorUnknown = -1,
        mdroPeakSelectorVendor = 3
    }

    [Guid("A1AFCDEF-846A-4697-AEC5-EFF47F2A3D40")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakVendorOption_e")]
    public enum mdroPeakVendorOption_e
    {
        /// <summary>
        /// Unknown is 0, so an unset option field defaults to it.
        /// </summary>
        mdroPeakVendorOptionEnableCuda = 1,
        mdroPeakVendorOptionFWHMMin = 3,
        mdroPeakVendorOptionHeThreshold = 4,
        mdroPeakVendorOptionIntenThreshold = 2,
        mdroPeakVendorOptionLeThreshold = 5,
        mdroPeakVendorOptionLockmassToleranceAMU = 6,
        mdroPeakVendorOptionLockmassZ1 = 7,
        mdroPeakVendorOptionLockmassZ2 = 8,
        mdroPeakVendorOptionMaxPeaks = 10,
        mdroPeakVendorOptionMsResolution = 9,
        mdroPeakVendorOptionUnknown = 0
    }

    [Guid("4B00205C-8E3D-43FE-B7D2-B184435BFF5B")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProcessingStatus_e")]
    public enum mdroProcessingStatus_e
    {
        /// <summary>
        /// A zero-initialised status reads as InProgress rather than Unknown (-1), so code that
        /// must detect an unset status needs an explicit initial value.
        /// </summary>
        mdroProcessingStatusCancelled = 2,
        mdroProcessingStatusCompleted = 1,
        mdroProcessingStatusError = 3,
        mdroProcessingStatusInProgress = 0,
        mdroProcessingStatusUnknown = -1,
        mdroProcessingStatusWaiting = 4
    }

    [Guid("97C2F863-A916-48A1-A5F8-27968990E4FA")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProjectCtlrId_e")]
    public enum mdroProjectCtlrId_e
    {
        /// <summary>
        /// None is 0, the value an unassigned field holds.
        /// </summary>
        mdroProjectCtlrIdDaemon = 1,
        mdroProjectCtlrIdNone = 0,
        mdroProjectCtlrIdRover = 2
    }

    [Guid("9DBD0624-B2D2-42BF-BF9E-D79C7C135990")]
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProjectStm_e")]
    public enum mdroProjectStm_e
    {
        mdroProjectStmPeakLists = 1,
        mdroProjectStmPeakListsMetadata = 5,
        mdroProjectStmProcOpts = 0,
        mdroProjectStmRover = 4,
        mdroProjectStmRoverBeta = 3,
        mdroProjectStmSearchStatus = 2
    }

    /// <summary>
    /// Handler signature for log callbacks. The severity uses mdroLogLevel_e, the message arrives
    /// as a BSTR marshalled to a string, and lContextId accompanies every call.
    /// </summary>
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi._IMonitorEvents_OnLogMessageEventHandler")]
    public delegate void _IMonitorEvents_OnLogMessageEventHandler([In] mdroLogLevel_e eSeverity, [In] int lMsgId, [MarshalAs(UnmanagedType.BStr), In] string sMessage, [In] int lContextId);

    /// <summary>
    /// Handler signature for progress callbacks. The percentage is a 16-bit short, and bFinished is
    /// reported separately from it.
    /// </summary>
    [TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi._IMonitorEvents_OnProgressUpdateEventHandler")]
    public delegate void _IMonitorEvents_OnProgressUpdateEventHandler([In] short sPercentComplete, [In] bool bFinished, [In, MarshalAs(UnmanagedType.BStr)] string sMessage, [In] int lContextId);
}

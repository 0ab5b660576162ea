namespace mdroapi {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

#if false // repeat: built from quasanix.purifier_api/src/mdroapi/mdropsm.cs (the fuller copy)
    /// <summary>
    /// Signature of the engine's progress callback. sPercentComplete is a short, and bFinished is
    /// passed on its own, so the callback can't treat 100 percent as the end. lContextId is the
    /// only link back to the call that started the work, so keep it to route the events when
    /// several jobs run at once.
    /// </summary>
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi._IMonitorEvents_OnProgressUpdateEventHandler")]
    public delegate void _IMonitorEvents_OnProgressUpdateEventHandler([In] short sPercentComplete, [In] bool bFinished, [In] [MarshalAs(UnmanagedType.BStr)] string sMessage, [In] int lContextId);
#endif

    /// <summary>
    /// TypeIdentifier marks this as an embedded interop type, matched to the engine's type library
    /// by the scope GUID and this name. Renaming the enum or changing its values breaks the match
    /// with the engine.
    /// </summary>
    [GuidAttribute("E525E0FE-D4BE-4084-8655-9DC7622685C7")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroAggregationMethod_e")]
    public enum mdroAggregationMethod_e {
        mdroAggregationMethodNone = 0, 
        mdroAggregationMethodSum = 1, 
        mdroAggregationMethodTimeDomain = 2, 
    }

    [GuidAttribute("7D8C63BF-9C27-4B35-80E0-352EDAF51940")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroBaselineSubtract_e")]
    public enum mdroBaselineSubtract_e {
        mdroBaselineSubtractMedianFilter = 0, 
        mdroBaselineSubtractMinIntensity = 1, 
    }

    [GuidAttribute("46056BDA-0BD3-4382-A955-7DBC5EBDAEAE")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroChargeSource_e")]
    public enum mdroChargeSource_e {
        mdroChargeSourceFile = 0, 
        mdroChargeSourceSurveyScan = 1, 
    }

#if false // repeat: built from quasanix.purifier_api/src/mdroapi/mdropsm.cs (the fuller copy)
    [GuidAttribute("659E27B3-33A1-4A55-B1A4-3067512F5BE2")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroDataSourceFormat_e")]
    public enum mdroDataSourceFormat_e {
        mdroDataSourceFormatText = 0, 
        mdroDataSourceFormatAnalyst = 1, 
        mdroDataSourceFormatMasslynx = 2, 
        mdroDataSourceFormatVoyager = 3, 
        mdroDataSourceFormatXcalibur = 4, 
        mdroDataSourceFormatBrukerTof = 5, 
        mdroDataSourceFormatBrukerTrap = 6, 
        mdroDataSourceFormatKratos = 7, 
        mdroDataSourceFormatLCMSSolution = 8, 
        mdroDataSourceFormatAgilentTrap = 9, 
        mdroDataSourceFormatMzXML = 10, 
        /// <summary>
        /// The value 11 is skipped, so a cast from an int in 0..16 is not always a defined member.
        /// Check with Enum.IsDefined before trusting a value that came from a file or from
        /// settings.
        /// </summary>
        mdroDataSourceFormatBrukerBAF = 12, 
        mdroDataSourceFormatAgilentQTof = 13, 
        mdroDataSourceFormatMzML = 14, 
        mdroDataSourceFormatMasslynxMSE = 15, 
        mdroDataSourceFormatBrukerTIMS = 16, 
    }

    [GuidAttribute("C09BAEB2-D808-4B67-8B88-0AC0F90B647E")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroExperimentType_e")]
    public enum mdroExperimentType_e {
        mdroExperimentTypeUnknown = -1, 
        mdroExperimentTypeMS = 0, 
        mdroExperimentTypeMultipleMS = 1, 
        mdroExperimentTypeMSMS = 2, 
        mdroExperimentTypeMultipleMSMS = 3, 
        mdroExperimentTypeTriplePlay = 4, 
        mdroExperimentTypeLCMSMS = 5, 
        mdroExperimentTypeComplex = 6, 
        /// <summary>
        /// Shares the value 5 with mdroExperimentTypeLCMSMS, so the two names are the same value at
        /// run time. A switch can't list both as cases, and ToString on either may give either
        /// name.
        /// </summary>
        mdroExperimentTypeDDA = 5, 
        mdroExperimentTypeDIA = 7, 
    }

    [GuidAttribute("3DC95521-6E19-466F-BA38-1B69C64BF6F2")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroIonPolarity_e")]
    public enum mdroIonPolarity_e {
        mdroIonPolarityUnknown = -1, 
        mdroIonPolarityPos = 0, 
        mdroIonPolarityNeg = 1, 
    }
#endif

    [GuidAttribute("D13CC726-6BD2-4A25-927F-FE75833BC800")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroIsotopeEnvelope_e")]
    public enum mdroIsotopeEnvelope_e {
        mdroIsotopeEnvelopeAveragine = 0, 
        mdroIsotopeEnvelopeFixedRelIntensity = 1, 
    }

#if false // repeat: built from quasanix.purifier_api/src/mdroapi/mdropsm.cs (the fuller copy)
    [GuidAttribute("69F21CA9-C13A-4BBE-BB6B-156C24556C3D")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroMSCVDissociationTypes_e")]
    public enum mdroMSCVDissociationTypes_e {
        mdroNoDissociationValue = -1, 
        mdroUnknownDissociation = 0, 
        /// <summary>
        /// The negative and small members are sentinels ("none", "unknown", "any"), while the rest
        /// are large codes that are not contiguous. Don't iterate over a numeric range; use
        /// Enum.GetValues, or test the sentinels by name.
        /// </summary>
        mdroAnyDissociationValue = 1000000, 
        mdroCollisionInducedDissociation = 1000133, 
        mdroBeamTypeCID = 1000422, 
        mdroHigherEnergyBeamTypeCID = 1002481, 
        /// <summary>
        /// Declared after mdroHigherEnergyBeamTypeCID but smaller in value, so declaration order is
        /// not numeric order. Sort by value where order matters.
        /// </summary>
        mdroTrapTypeCID = 1002472, 
        mdroPlasmaDesorption = 1000134, 
        mdroPostSourceDecay = 1000135, 
        mdroSurfaceInducedDissociation = 1000136, 
        mdroBlackbodyInfraredRadiativeDissociation = 1000242, 
        mdroElectronCaptureDissociation = 1000250, 
        mdroInfraredMultiphotonDissociation = 1000262, 
        mdroSustainedOffResonanceIrradiation = 1000281, 
        mdroLowEnergyCollisionInducedDissociation = 1000433, 
        mdroPhotoDissociation = 1000435, 
        mdroElectronTransferDissociation = 1000598, 
        mdroPulsedQDissociation = 1000599, 
        mdroInSourceCollisionInducedDissociation = 1001880, 
        mdroLIFT = 1002000, 
    }

    [GuidAttribute("E8AD8BAE-3F61-466C-91C4-EB01414552C5")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroMassType_e")]
    public enum mdroMassType_e {
        mdroMassTypeMZ = 0, 
        mdroMassTypeMHPlusNeg = 1, 
        mdroMassTypeMr = 2, 
    }

    [GuidAttribute("4215894E-7BC7-46A0-A5F1-564A9A5D5412")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakFitMethod_e")]
    public enum mdroPeakFitMethod_e {
        mdroPeakFitMethodIsotope = 0, 
        mdroPeakFitMethodSingle = 1, 
        mdroPeakFitMethodVendorAnalystWiff = 2, 
        mdroPeakFitMethodVendorMassLynxMSE = 3, 
    }

    [GuidAttribute("A1A44C83-8B3C-45D8-A79F-ECF215F9CF05")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakListFormat_e")]
    public enum mdroPeakListFormat_e {
        mdroPeakListFormatMGF = 0, 
        mdroPeakListFormatComprehensive = 1, 
        mdroPeakListFormatDTA = 2, 
        mdroPeakListFormatMZData = 3, 
    }

    [GuidAttribute("A1AFCDEF-846A-4697-AEC5-EFF47F2A3D40")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroPeakVendorOption_e")]
    public enum mdroPeakVendorOption_e {
        mdroPeakVendorOptionUnknown = 0, 
        mdroPeakVendorOptionEnableCuda = 1, 
        mdroPeakVendorOptionIntenThreshold = 2, 
        mdroPeakVendorOptionFWHMMin = 3, 
        mdroPeakVendorOptionHeThreshold = 4, 
        mdroPeakVendorOptionLeThreshold = 5, 
        mdroPeakVendorOptionLockmassToleranceAMU = 6, 
        mdroPeakVendorOptionLockmassZ1 = 7, 
        mdroPeakVendorOptionLockmassZ2 = 8, 
        mdroPeakVendorOptionMsResolution = 9, 
        mdroPeakVendorOptionMaxPeaks = 10, 
    }

    [GuidAttribute("4B00205C-8E3D-43FE-B7D2-B184435BFF5B")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProcessingStatus_e")]
    public enum mdroProcessingStatus_e {
        mdroProcessingStatusUnknown = -1, 
        mdroProcessingStatusInProgress = 0, 
        mdroProcessingStatusCompleted = 1, 
        mdroProcessingStatusCancelled = 2, 
        mdroProcessingStatusError = 3, 
    }

    [GuidAttribute("97C2F863-A916-48A1-A5F8-27968990E4FA")]
    [TypeIdentifierAttribute("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProjectCtlrId_e")]
    public enum mdroProjectCtlrId_e {
        mdroProjectCtlrIdNone = 0, 
        mdroProjectCtlrIdDaemon = 1, 
        mdroProjectCtlrIdRover = 2, 
    }
#endif

    /// <summary>
    /// Embedded COM interface. Members are called through the vtable in declaration order, so never
    /// reorder, insert or remove members. The DispId values must match the engine's type library.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("4B151D2B-8878-4C6F-BBB3-B86D7D12DC34")]
    [TypeIdentifierAttribute()]
    public interface IProcessingOptions2 : IProcessingOptions {
        
        [DispId(1)]
        IMSProcessingOptions MS {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        IMSMSProcessingOptions MSMS {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(5)]
        ITimeDomainOptions TimeDomain {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Copy is declared to return IProcessingOptions2 even on later interfaces. To reach
        /// IProcessingOptions3 members on the copy, cast it, which does a QueryInterface.
        /// </summary>
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        IProcessingOptions2 Copy();
    }

    [ComImportAttribute()]
    [GuidAttribute("254F8099-9DD2-452B-9D07-C46137C6935F")]
    [TypeIdentifierAttribute()]
    public partial interface IProcessingOptions3 : IProcessingOptions2 {
        
        /// <summary>
        /// Redeclared with "new" so the slot keeps its place in this interface's vtable layout. It
        /// is the same DispId as in the base, not a different property.
        /// </summary>
        [DispId(1)]
        new IMSProcessingOptions MS {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        new IMSMSProcessingOptions MSMS {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The path travels as a BSTR. What happens when the file is missing or can't be read is
        /// decided by the engine and shows up as a COMException.
        /// </summary>
        [DispId(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadFromFile([In] [MarshalAs(UnmanagedType.BStr)] string sPath);
        
        [DispId(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SaveToFile([In] [MarshalAs(UnmanagedType.BStr)] string sPath);
        
        /// <summary>
        /// Redeclared for the vtable layout only. It still returns IProcessingOptions2, and the
        /// DispId is the same as the base Copy.
        /// </summary>
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        new IProcessingOptions2 Copy();
        
        [DispId(11)]
        IPeakSelectionOptions2 PeakSelectionMS {
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(12)]
        IPeakSelectionOptions2 PeakSelectionMSMS {
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// When set, the MS and MSMS peak selection options are meant to be kept in step, so change
        /// one and read the other back instead of assuming they differ.
        /// </summary>
        [DispId(13)]
        bool SyncedPeakSelectOpts {
            [DispId(13)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(13)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("D055DD2C-BF82-438F-A9C1-A97F463224C9")]
    [TypeIdentifierAttribute()]
    public interface IProcessingOptionsHelper {
        
        [DispId(15)]
        bool HideHelp {
            [DispId(15)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(15)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("7A7D2EFF-1EC4-4726-847B-A0D71528D941")]
    [TypeIdentifierAttribute()]
    public partial interface IScan {
        
        [DispId(1)]
        int Id {
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IndexerName makes this indexer compile as the member "Time" (get_Time), which is what
        /// the COM binding expects. Don't remove the attribute. The value returned depends on the
        /// units passed.
        /// </summary>
        [DispId(3)]
        [IndexerName("Time")]
        double this[[In] mdroUnits_e eUnits] {
            [DispId(3)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("695905B4-1817-4AD2-8FE8-5E60530F61F6")]
    [TypeIdentifierAttribute()]
    public partial interface IScan3 : IScan2 {
        
        [DispId(11)]
        int SourceId {
            [DispId(11)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

#if false // repeat: built from quasanix.purifier_api/src/mdroapi/mdropsm.cs (the fuller copy)
    [ComImportAttribute()]
    [GuidAttribute("BD1C5086-C51B-4A38-A86E-D010EC7D17EE")]
    [TypeIdentifierAttribute()]
    public interface IScanCollection : System.Collections.IEnumerable {
        
        /// <summary>
        /// DispId 0 makes this the collection's default member. The index base is set by the
        /// engine, so use MinId on IScanCollection3, not 0.
        /// </summary>
        [DispId(0)]
        IScan this[[In] int lIndex] {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(1)]
        int Count {
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// SpecialName with an explicit get_ method exposes a parameterised COM property that C#
        /// can't declare. It looks up by scan number, unlike the positional indexer with DispId 0.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [SpecialName]
        IScan get_Scan([In] int lScanNum);
    }
#endif

    [ComImportAttribute()]
    [GuidAttribute("E450D7F1-6393-4F0C-9C1F-0137DA431987")]
    [TypeIdentifierAttribute()]
    public interface IScanCollection2 : IScanCollection {
        
        /// <summary>
        /// Redeclared with "new" only to keep the vtable slots. It still returns IScan, so cast to
        /// IScan2 or IScan3 for the newer members.
        /// </summary>
        [DispId(0)]
        new IScan this[[In] int lIndex] {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(1)]
        new int Count {
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

#if false // repeat: built from quasanix.purifier_api/src/mdroapi/mdropsm.cs (the fuller copy)
    [ComImportAttribute()]
    [GuidAttribute("A7059506-F251-4442-A203-F87497CB00C5")]
    [TypeIdentifierAttribute()]
    public interface IScanCollection3 : IScanCollection2 {
        
        [DispId(0)]
        new IScan this[[In] int lIndex] {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Lowest scan Id in the collection. Use it together with Count when mapping Ids to
        /// positions, because Ids need not start at 0.
        /// </summary>
        [DispId(8)]
        int MinId {
            [DispId(8)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("9D4DD557-5B3C-442D-A394-4EF641FC008E")]
    [TypeIdentifierAttribute()]
    public interface IScanExtInfo {
        
        /// <summary>
        /// IndexerName exposes this as DissociationNameFromType. Sentinel members such as
        /// mdroNoDissociationValue may have no meaningful name.
        /// </summary>
        [DispId(7)]
        [IndexerName("DissociationNameFromType")]
        string this[[In] mdroMSCVDissociationTypes_e eDissType] {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("DD4384A7-200D-4B4B-A77A-6AE86DC9FA4C")]
    [TypeIdentifierAttribute()]
    public interface IScanType {
        
        [DispId(1)]
        mdroScanClass_e Class {
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// MSLevel is a short, matching the COM signature. Widen it before arithmetic with int.
        /// </summary>
        [DispId(2)]
        short MSLevel {
            [DispId(2)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(3)]
        mdroIonPolarity_e IonPolarity {
            [DispId(3)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("E2707C3B-6AA1-4F00-A441-0F355C1774E1")]
    [TypeIdentifierAttribute()]
    public interface ISpectrum {
        
        [DispId(3)]
        double XMin {
            [DispId(3)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(4)]
        double XMax {
            [DispId(4)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }
#endif

    [ComImportAttribute()]
    [GuidAttribute("F3B905B5-91B8-4D4D-80AD-9CD09597C236")]
    [TypeIdentifierAttribute()]
    public interface ISpectrum2 : ISpectrum {
        
        [DispId(10)]
        IScanCollection2 Scans {
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("9A3C0E63-C201-4733-9DEE-84E440EB6F20")]
    [TypeIdentifierAttribute()]
    public interface ISpectrum3 : ISpectrum2 {
        
        /// <summary>
        /// Same DispId 10 as ISpectrum2.Scans. It is redeclared only for the vtable layout and
        /// still returns IScanCollection2.
        /// </summary>
        [DispId(10)]
        new IScanCollection2 Scans {
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImportAttribute()]
    [GuidAttribute("00960283-2208-461E-B26D-17CFE0188BD2")]
    [TypeIdentifierAttribute()]
    public interface ITimeDomainOptions {
        
        /// <summary>
        /// Min and max are passed as a pair in one call. Whether fMin greater than fMax is rejected
        /// is up to the engine.
        /// </summary>
        [DispId(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetPrecursorMassRange([In] double fMin, [In] double fMax);
    }

    [ComImportAttribute()]
    [GuidAttribute("DEF4FC1B-CAC5-4F4C-A304-1C494641621A")]
    [TypeIdentifierAttribute()]
    public interface ITimeDomainOptions3 : ITimeDomainOptions2 {
        
        /// <summary>
        /// Members are declared in vtable order, not DispId order (DispId 6 is missing here), so
        /// keep the sequence exactly as it stands.
        /// </summary>
        [DispId(3)]
        double PrecursorGroupingTolerance {
            [DispId(3)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(3)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        
        [DispId(4)]
        int MaxIntermediateScans {
            [DispId(4)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(4)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        
        [DispId(5)]
        int MinScansInGroup {
            [DispId(5)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(5)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        
        [DispId(7)]
        double MaxIntermediateTime {
            [DispId(7)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(7)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        
        /// <summary>
        /// Two dissociation types are given for summing. Besides specific codes, the sentinels
        /// mdroAnyDissociationValue and mdroNoDissociationValue can be assigned.
        /// </summary>
        [DispId(11)]
        mdroMSCVDissociationTypes_e SummingFirstDissType {
            [DispId(11)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(11)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        
        [DispId(12)]
        mdroMSCVDissociationTypes_e SummingSecondDissType {
            [DispId(12)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
            [DispId(12)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
}

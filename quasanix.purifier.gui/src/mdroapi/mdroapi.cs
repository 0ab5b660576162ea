/*
 * Declares COM interfaces for reading and setting peak selection, peak-list format and processing
 * options, and for walking peak lists, peaks, precursors and their collections held by a COM
 * object. No member has a managed body: ComImport with InternalCall hands each call to the
 * runtime, which QueryInterfaces the wrapped COM object for the declaring interface's Guid,
 * forwards the call and throws an exception when the returned HRESULT reports failure. Numbered
 * interfaces extend lower-numbered ones, and several redeclare members with the same name and
 * DispId. A late-bound call therefore uses that shared ID, while an early-bound call goes through
 * whichever interface the variable is typed as. Object-valued members come back as further wrapped
 * interfaces, so callers move from options or collections down to single peaks and precursors.
 */
namespace mdroapi
{
    /// <summary>
    /// TypeIdentifier together with the Guid marks this as an equivalence-checked interop type, so
    /// its identity is keyed by the Guid rather than by the declaring assembly. Casting a COM
    /// object to it sends a QueryInterface for this Guid, and a refusal surfaces as
    /// InvalidCastException.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("0448BC00-6D3F-46B2-BCEF-415544E1C8B3")]
    public interface IPeakSelectionOptions2 : mdroapi.IPeakSelectionOptions
    {
        /// <summary>
        /// DispId 1 is the ID an IDispatch (late-bound) caller uses for this property. The getter
        /// and setter repeat it because a COM property's get and put share one dispatch ID.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        double FilteringThreshold
        {
            // The getter returns the value the COM method writes to its retval slot; when the
            // HRESULT reports failure, an exception is thrown and no value is returned.
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // [In] marshals the double only from caller to COM object, and the 8-byte value
            // crosses unchanged.
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// Same get/put shape as FilteringThreshold. Any range the ratio must lie in is enforced,
        /// if at all, by the COM object, since nothing here checks it.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        double FilteringMinSNRatio
        {
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// MinPeakWidth, ExpectedPeakWidth and MaxPeakWidth have getters only in this declaration.
        /// SetPeakWidthRange is the only member here that takes width values, and it takes all
        /// three in one call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        double MinPeakWidth
        {
            [System.Runtime.InteropServices.DispId(3)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispId(4)]
        double ExpectedPeakWidth
        {
            [System.Runtime.InteropServices.DispId(4)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispId(5)]
        double MaxPeakWidth
        {
            [System.Runtime.InteropServices.DispId(5)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// MaxIterations crosses as a 32-bit signed integer. Zero or negative values are not
        /// rejected on the managed side.
        /// </summary>
        [System.Runtime.InteropServices.DispId(6)]
        int MaxIterations
        {
            [System.Runtime.InteropServices.DispId(6)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(6)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// bool on a COM interface marshals as VARIANT_BOOL by default, so true crosses as -1 and
        /// false as 0.
        /// </summary>
        [System.Runtime.InteropServices.DispId(7)]
        bool RejectWidthOutliers
        {
            [System.Runtime.InteropServices.DispId(7)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(7)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// All three arguments are doubles in fMin, fExpected, fMax order. Swapped arguments still
        /// compile, so the order must be kept by hand to match the three width getters.
        /// </summary>
        [System.Runtime.InteropServices.DispId(9)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetPeakWidthRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fExpected, [System.Runtime.InteropServices.In()] double fMax);

        /// <summary>
        /// MinFilteringPeakMZ and MaxFilteringPeakMZ are readable one by one, but the only member
        /// here that accepts them is SetFilteringPeakMZRange, which takes both bounds together.
        /// </summary>
        [System.Runtime.InteropServices.DispId(10)]
        double MinFilteringPeakMZ
        {
            [System.Runtime.InteropServices.DispId(10)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispId(11)]
        double MaxFilteringPeakMZ
        {
            [System.Runtime.InteropServices.DispId(11)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Takes both m/z bounds in one call, in fMin, fMax order.
        /// </summary>
        [System.Runtime.InteropServices.DispId(12)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetFilteringPeakMZRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fMax);

        /// <summary>
        /// An enum crosses as its underlying integer, so a value cast from an int that matches no
        /// named member is passed unchanged for the COM object to accept or reject.
        /// </summary>
        [System.Runtime.InteropServices.DispId(13)]
        mdroapi.mdroPeakFitMethod_e PeakFitMethod
        {
            [System.Runtime.InteropServices.DispId(13)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(13)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        [System.Runtime.InteropServices.DispId(14)]
        mdroapi.mdroIsotopeEnvelope_e IsotopeEnvelopeMode
        {
            [System.Runtime.InteropServices.DispId(14)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(14)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// VARIANT_BOOL flag, like RejectWidthOutliers. The window bounds it relates to are read
        /// through MinSglPeakWindowMZ and MaxSglPeakWindowMZ and passed in through
        /// SetSglPeakWindowMZRange.
        /// </summary>
        [System.Runtime.InteropServices.DispId(16)]
        bool SinglePeakWindow
        {
            [System.Runtime.InteropServices.DispId(16)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(16)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// Read-only here. Like the filtering range, its value goes in only through the paired
        /// Set...Range call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(17)]
        double MinSglPeakWindowMZ
        {
            [System.Runtime.InteropServices.DispId(17)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispId(18)]
        double MaxSglPeakWindowMZ
        {
            [System.Runtime.InteropServices.DispId(18)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Takes both window bounds together, in fMin, fMax order.
        /// </summary>
        [System.Runtime.InteropServices.DispId(19)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetSglPeakWindowMZRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fMax);

        /// <summary>
        /// Enum-valued like PeakFitMethod and marshaled as its underlying integer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(20)]
        mdroapi.mdroBaselineSubtract_e BaselineSubtractMethod
        {
            [System.Runtime.InteropServices.DispId(20)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(20)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// short crosses as a 16-bit integer, so only -32768 to 32767 fit. In an unchecked context,
        /// casting a wider value wraps silently: (short)40000 becomes -25536.
        /// </summary>
        [System.Runtime.InteropServices.DispId(21)]
        short SinglePeakCharge
        {
            [System.Runtime.InteropServices.DispId(21)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(21)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("9B73410D-55EE-47E8-AEC9-EC94ADDEB92C")]
    public partial interface IPeakListFormatOptions
    {
        /// <summary>
        /// The only member of this base format interface is Format, at DispId 1.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        mdroapi.mdroPeakListFormat_e Format
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("E0DA15E1-42C2-4B22-A635-E1CAEE1C46E0")]
    public partial interface IPeakListFormatOptions2 : mdroapi.IPeakListFormatOptions
    {
        /// <summary>
        /// DispId 10 on the extended format interface, with the same enum-as-integer marshaling as
        /// Format.
        /// </summary>
        [System.Runtime.InteropServices.DispId(10)]
        mdroapi.mdroMassType_e FragmentIonsMassType
        {
            [System.Runtime.InteropServices.DispId(10)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(10)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }

    /// <summary>
    /// Extends IPeakListFormatOptions6 and declares Format again along with two VARIANT_BOOL flags.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F64D9177-A2DF-4C81-840F-AB49F1D3B9FB")]
    public interface IPeakListFormatOptions7 : mdroapi.IPeakListFormatOptions6
    {
        /// <summary>
        /// Declared again with DispId 1, the same ID Format has on IPeakListFormatOptions. A
        /// variable typed as this interface binds to this declaration and sends the call through
        /// this interface's Guid.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        mdroapi.mdroPeakListFormat_e Format
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// VARIANT_BOOL flag at DispId 25, read and written as [In] like the other flags.
        /// </summary>
        [System.Runtime.InteropServices.DispId(25)]
        bool AddMGFIonMobilityParameter
        {
            [System.Runtime.InteropServices.DispId(25)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(25)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// VARIANT_BOOL flag at DispId 26.
        /// </summary>
        [System.Runtime.InteropServices.DispId(26)]
        bool EmitFragmentIonsCharge
        {
            [System.Runtime.InteropServices.DispId(26)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(26)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

    }

    /// <summary>
    /// Extends IPeakSelectionOptions2 and declares most of its settable members again with the same
    /// DispIds, then adds BaselineCorrection and the vendor option calls. The read-only width and
    /// m/z getters, IsotopeEnvelopeMode, BaselineSubtractMethod and SinglePeakCharge are not
    /// declared again. Reading them from a variable of this type resolves to the
    /// IPeakSelectionOptions2 declarations and uses that interface's Guid.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("2AF3EC8F-EE27-463E-8FE3-9B796F70A89D")]
    public interface IPeakSelectionOptions3 : mdroapi.IPeakSelectionOptions2
    {
        /// <summary>
        /// Same name and DispId 1 as in IPeakSelectionOptions2. Without a new modifier C# still
        /// treats it as hiding the inherited member, so an early-bound call through this type goes
        /// through this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        double FilteringThreshold
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        [System.Runtime.InteropServices.DispId(2)]
        double FilteringMinSNRatio
        {
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// Same 32-bit signed integer as the inherited MaxIterations, declared again under this
        /// interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(6)]
        int MaxIterations
        {
            [System.Runtime.InteropServices.DispId(6)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(6)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        [System.Runtime.InteropServices.DispId(7)]
        bool RejectWidthOutliers
        {
            [System.Runtime.InteropServices.DispId(7)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(7)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// DispId 8 is declared only on this interface. It is a separate VARIANT_BOOL from
        /// BaselineSubtractMethod, which is reached only through the inherited declaration.
        /// </summary>
        [System.Runtime.InteropServices.DispId(8)]
        bool BaselineCorrection
        {
            [System.Runtime.InteropServices.DispId(8)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(8)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// Same three-double order as the inherited SetPeakWidthRange, called here through this
        /// interface's Guid.
        /// </summary>
        [System.Runtime.InteropServices.DispId(9)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetPeakWidthRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fExpected, [System.Runtime.InteropServices.In()] double fMax);

        [System.Runtime.InteropServices.DispId(12)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetFilteringPeakMZRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fMax);

        /// <summary>
        /// Declared again with DispId 13. It names the fit method, and the vendor option calls
        /// below take the same enum to select whose options they address.
        /// </summary>
        [System.Runtime.InteropServices.DispId(13)]
        mdroapi.mdroPeakFitMethod_e PeakFitMethod
        {
            [System.Runtime.InteropServices.DispId(13)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(13)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        [System.Runtime.InteropServices.DispId(16)]
        bool SinglePeakWindow
        {
            [System.Runtime.InteropServices.DispId(16)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispId(16)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        [System.Runtime.InteropServices.DispId(19)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetSglPeakWindowMZRange([System.Runtime.InteropServices.In()] double fMin, [System.Runtime.InteropServices.In()] double fMax);

        /// <summary>
        /// Returns an unsigned count for one fit method. GetVendorOption takes the same method plus
        /// an Index, so reading options means pairing the two calls with the same method value.
        /// </summary>
        [System.Runtime.InteropServices.DispId(22)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        uint GetVendorOptionCount([System.Runtime.InteropServices.In()] mdroapi.mdroPeakFitMethod_e method);

        /// <summary>
        /// Both results come back through out parameters: pvType receives the option's enum kind,
        /// and pValue receives a BSTR that the marshaler copies into a managed string and frees.
        /// Index is not range-checked on the managed side, so what an out-of-range index does is up
        /// to the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispId(23)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetVendorOption([System.Runtime.InteropServices.In()] mdroapi.mdroPeakFitMethod_e method, [System.Runtime.InteropServices.In()] uint Index, out mdroapi.mdroPeakVendorOption_e pvType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pValue);

        /// <summary>
        /// strValue is allocated as a BSTR for the call and freed after it returns. Every option
        /// value travels as text, so a numeric value must be formatted by the caller before the
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(24)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetVendorOption([System.Runtime.InteropServices.In()] mdroapi.mdroPeakFitMethod_e method, [System.Runtime.InteropServices.In()] mdroapi.mdroPeakVendorOption_e vType, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strValue);
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("8417B7CD-DCD3-42C4-B764-77CC2E2F6DEA")]
    public partial interface IPeakList
    {
        /// <summary>
        /// Returned as a COM interface pointer and wrapped in a runtime callable wrapper. Peaks are
        /// then read through that collection's members.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        mdroapi.PeakCollection Peaks
        {
            [System.Runtime.InteropServices.DispId(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Read-only double with no setter on this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(6)]
        double PrecursorMZRatio
        {
            [System.Runtime.InteropServices.DispId(6)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("3A7CFBCD-6EE5-4312-AD38-3A6136FE6C4C")]
    public partial interface IPeakList2 : mdroapi.IPeakList
    {
        /// <summary>
        /// Declared again with DispId 1, as on IPeakList. Through a variable of this type the call
        /// uses this interface's Guid.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        mdroapi.PeakCollection Peaks
        {
            [System.Runtime.InteropServices.DispId(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// DispId 13 returns the scan type as a wrapped interface pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(13)]
        mdroapi.ScanType ScanType2
        {
            [System.Runtime.InteropServices.DispId(13)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F4580FE4-1F97-4880-BF6A-33BF78522CAF")]
    public partial interface IPeakList5 : mdroapi.IPeakList4
    {
        /// <summary>
        /// Declared again with DispId 13, matching IPeakList2.
        /// </summary>
        [System.Runtime.InteropServices.DispId(13)]
        mdroapi.ScanType ScanType2
        {
            [System.Runtime.InteropServices.DispId(13)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Returns the precursor collection as a wrapped interface. Each precursor's m/z and
        /// charges are read through IPrecursor.
        /// </summary>
        [System.Runtime.InteropServices.DispId(19)]
        mdroapi.PrecursorCollection Precursors
        {
            [System.Runtime.InteropServices.DispId(19)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Extends IPeak2 with one trace-valued property.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("5736F6D0-B71A-49C1-B806-297C3AB50969")]
    public interface IPeak3 : mdroapi.IPeak2
    {
        /// <summary>
        /// Returns an XYTrace as a wrapped interface pointer, with DispId 13 on this peak
        /// interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(13)]
        mdroapi.XYTrace FitTrace
        {
            [System.Runtime.InteropServices.DispId(13)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Inheriting IEnumerable lets foreach and LINQ's non-generic operators work over the COM
    /// collection.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("54F5C859-411C-4FA3-8340-AF19EF70837E")]
    public interface IPeakCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM. The custom marshaler wraps the IEnumVARIANT the object
        /// returns in a managed IEnumerator. The new modifier puts this marshaled version in place
        /// of IEnumerable.GetEnumerator. Items arrive as object, so a foreach variable typed IPeak
        /// casts each one, and an item that refuses the IPeak QueryInterface throws
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 is DISPID_VALUE, which makes this indexer the default member for late-bound
        /// callers. The valid index range and base are set by the COM object and are not checked
        /// here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        mdroapi.IPeak this[[System.Runtime.InteropServices.In()] int lIndex]
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(0)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Signed 32-bit count, read fresh from the COM object on each access.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        int Count
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// The peak is passed as a COM interface pointer. A managed object implementing IPeak would
        /// be exposed through a COM callable wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Add([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] mdroapi.IPeak pIPeak);
    }

    /// <summary>
    /// Extends IPeakList3 with a single trace property.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("646E5781-0654-4F89-BB26-E011E0DA48F6")]
    public interface IPeakList4 : mdroapi.IPeakList3
    {
        /// <summary>
        /// DispId 17 returns an XYTrace as a wrapped interface pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(17)]
        mdroapi.XYTrace CompactSummedFitTrace
        {
            [System.Runtime.InteropServices.DispId(17)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Read-only view of a precursor: an m/z value, a charge list and a charge count, all getters
    /// only.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("9CD560CE-00E9-4307-BB4C-9CBD722DB20E")]
    public interface IPrecursor
    {
        [System.Runtime.InteropServices.DispId(1)]
        double MZRatio
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// UnmanagedType.Struct marshals a VARIANT into object. The runtime type therefore depends
        /// on what the COM object puts in the VARIANT, and callers must test or cast it.
        /// ChargeCount is read separately and is not derived from this value on the managed side.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        object ChargeList
        {
            [System.Runtime.InteropServices.DispId(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Signed 32-bit count read directly from the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        int ChargeCount
        {
            [System.Runtime.InteropServices.DispId(3)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Its indexer and Count carry the new modifier, marking them as hiding same-named
    /// IPeakListCollection members. A variable of this type calls these declarations through this
    /// interface's Guid.
    /// </summary>
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("FD8C03DA-B449-4400-B91F-6389CAE627B1")]
    public interface IPeakListCollection2 : mdroapi.IPeakListCollection
    {
        /// <summary>
        /// DispId 0 makes this the default member. Each element comes back as a wrapped IPeakList,
        /// and indexes are not range-checked here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        new mdroapi.IPeakList this[[System.Runtime.InteropServices.In()] int lIndex]
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(0)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispId(1)]
        new int Count
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Processing status as an enum, read-only and marshaled as its underlying integer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        mdroapi.mdroProcessingStatus_e Status
        {
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }

    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("B377FD40-16BB-4B36-9C1F-D4C8BE4A2A2F")]
    public partial interface IProcessingOptions
    {
        /// <summary>
        /// Getter only, so the MS option object cannot be replaced through this interface; it can
        /// only be obtained and then used through its own interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        mdroapi.IMSProcessingOptions MS
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Same getter-only shape as MS, for the MS/MS option object.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        mdroapi.IMSMSProcessingOptions MSMS
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Getter-only access to the time-domain option object, at DispId 5.
        /// </summary>
        [System.Runtime.InteropServices.DispId(5)]
        mdroapi.ITimeDomainOptions TimeDomain
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(5)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// sPath crosses as a BSTR, and no managed check is made on it. If the COM object reports
        /// failure through its HRESULT, the call throws.
        /// </summary>
        [System.Runtime.InteropServices.DispId(6)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LoadFromFile([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sPath);

        /// <summary>
        /// Same BSTR path marshaling as LoadFromFile. A failing HRESULT from the save becomes an
        /// exception in the caller.
        /// </summary>
        [System.Runtime.InteropServices.DispId(7)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SaveToFile([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sPath);
    }
}

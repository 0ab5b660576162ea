/*
 * Declares the managed view of a COM scan-viewer control. IScanViewer is the dual interface that
 * callers use to set colours, panes, traces and data objects. ScanViewerClass is the creatable
 * coclass whose extern methods the runtime forwards to the COM object. _IScanViewerEvents is the
 * dispatch interface the control calls back on. The enums hold the integer codes that cross the
 * boundary, often with several alias names per value. Data objects go across as IUnknown pointers,
 * colours as OLE_COLOR values held in a uint, and strings as BSTRs.
 */
namespace ScanViewLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeLibType 0x1040 combines the TypeLibTypeFlags values FDual (0x40) and FDispatchable
    /// (0x1000). With no InterfaceType attribute, a ComImport interface is treated as dual, so
    /// early-bound calls go through vtable slots in the order the members are declared here, with a
    /// property's get slot before its set slot. Reordering, inserting or removing a member shifts
    /// every later slot and makes calls land on the wrong native method.
    /// </summary>
    [Guid("E5DF48DD-A8F5-443A-B881-3E72F7FAE1EB"), TypeLibType((short) 0x1040), ComImport]
    public interface IScanViewer
    {
        /// <summary>
        /// ComAliasName only records the OLE_COLOR type for tools; the value crosses as a plain
        /// 32-bit uint in COLORREF byte order 0x00BBGGRR, so pure red is 0x000000FF, as produced by
        /// ColorTranslator.ToOle(Color.Red).
        /// </summary>
        [DispId(1), ComAliasName("stdole.OLE_COLOR")]
        uint GridColour { get; set; }
        [DispId(2), ComAliasName("stdole.OLE_COLOR")]
        uint ScanColour { get; set; }
        [DispId(3), ComAliasName("stdole.OLE_COLOR")]
        uint TextColour { get; set; }
        [DispId(4), ComAliasName("stdole.OLE_COLOR")]
        uint BackgroundColour { get; set; }
        [DispId(5)]
        bool ShowSlider { get; set; }
        /// <summary>
        /// InternalCall with MethodCodeType.Runtime means there is no managed body; the runtime
        /// marshals the arguments and invokes the native slot. Both doubles are passed by value,
        /// start first.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ViewRegion(double ViewStart, double ViewEnd);
        /// <summary>
        /// Enum-typed properties such as this one cross as their underlying integer value.
        /// </summary>
        [DispId(7)]
        DrawMethods DrawMethod { get; set; }
        /// <summary>
        /// RenderTypes has no member for 0, so only 1 or 2 name a defined render method.
        /// </summary>
        [DispId(8)]
        RenderTypes RenderMethod { get; set; }
        [DispId(9)]
        double YRangeFactor { get; set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        void SetControlFocus();
        /// <summary>
        /// Both enums travel as integers: SpotTypes.Zoom sends 2 and MarkerStyles.msCircle sends 2.
        /// The colour uses the same OLE_COLOR layout as the colour properties.
        /// </summary>
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetSpotMarker(SpotTypes Spot, MarkerStyles Marker, [ComAliasName("stdole.OLE_COLOR")] uint Colour);
        [DispId(12)]
        bool ShowXUnits { get; set; }
        [DispId(13)]
        bool ShowXTicks { get; set; }
        /// <summary>
        /// This property declares only a getter, so the interface has a single slot here. Adding a
        /// setter would move every following member's slot.
        /// </summary>
        [DispId(14)]
        bool ShowYUnits { get; }
        [DispId(15)]
        bool ShowYTicks { get; set; }
        [DispId(16), ComAliasName("stdole.OLE_COLOR")]
        uint CursorColour { get; set; }
        [DispId(17)]
        CursorStyles CursorStyle { get; set; }
        /// <summary>
        /// EnableFeature is a property indexed by Features. C# cannot declare such a property, so
        /// it appears as SpecialName accessor methods that share DispId 18. Read it with
        /// get_EnableFeature(f) and write it with set_EnableFeature(f, true).
        /// </summary>
        [DispId(18), SpecialName]
        bool get_EnableFeature([In] Features feature);
        [DispId(18), SpecialName]
        void set_EnableFeature([In] Features feature, [In] bool pEnabled);
        /// <summary>
        /// DispIds here mix hexadecimal and decimal notation: 0x13 is 19, and later 0x1b is 27 and
        /// 0x2f is 47.
        /// </summary>
        [DispId(0x13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ChargeStateSetup(int MaxChargeState, int MaxChargeStateTicks);
        /// <summary>
        /// MarshalAs Struct on an object parameter makes the marshaller wrap whatever is passed in
        /// a VARIANT: an int becomes VT_I4, a string VT_BSTR and a managed array a SAFEARRAY. The
        /// argument order is Delta, then Names.
        /// </summary>
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetMassDeltas([MarshalAs(UnmanagedType.Struct), In] object Delta, [In, MarshalAs(UnmanagedType.Struct)] object Names);
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DistanceSetup(int MaxChargeState);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17)]
        void ChangeYFactor(FactorTypes Direction);
        /// <summary>
        /// CursorPos is an int, while the MouseMove and CursorMove events report x positions as
        /// doubles.
        /// </summary>
        [DispId(25)]
        int CursorPos { get; set; }
        /// <summary>
        /// This property is read-only; ZoomBack takes a count as a plain int.
        /// </summary>
        [DispId(26)]
        int ZoomHistoryLength { get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
        void ZoomBack(int Count);
        [DispId(28), ComAliasName("stdole.OLE_COLOR")]
        uint ChargeStateColour { get; set; }
        [DispId(29), ComAliasName("stdole.OLE_COLOR")]
        uint DistanceColour { get; set; }
        /// <summary>
        /// MarshalAs IUnknown passes the object's IUnknown pointer rather than an IDispatch or
        /// VARIANT, so the object must be a COM object or a COM-visible managed object.
        /// </summary>
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetSpectrum([MarshalAs(UnmanagedType.IUnknown)] object ISpec);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1f)]
        void AddPeaklist([MarshalAs(UnmanagedType.IUnknown)] object IPeaks);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        void DeletePeaklist([MarshalAs(UnmanagedType.IUnknown)] object IPeaks);
        /// <summary>
        /// The three objects are passed as separate IUnknown pointers in this order: ITICScan,
        /// IScanColl, IRanges.
        /// </summary>
        [DispId(0x21), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetTIC([MarshalAs(UnmanagedType.IUnknown)] object ITICScan, [MarshalAs(UnmanagedType.IUnknown)] object IScanColl, [MarshalAs(UnmanagedType.IUnknown)] object IRanges);
        /// <summary>
        /// In COM interop a bool parameter marshals by default as VARIANT_BOOL, so true crosses as
        /// -1 and false as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
        void SetRecalc([In] bool recalc);
        /// <summary>
        /// The format string is converted to a BSTR for the call and released after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x23)]
        void NumberAppearance([MarshalAs(UnmanagedType.BStr)] string numberFormat);
        /// <summary>
        /// These parameters are ref, not out: C# requires both variables to be assigned before the
        /// call, their current values are sent in, and whatever the control writes is copied back.
        /// Example: int first = 0, last = 0; viewer.GetViewRange(ref first, ref last);
        /// </summary>
        [DispId(0x24), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetViewRange(ref int ScanFirst, ref int ScanLast);
        [DispId(37)]
        bool AutoArrangeY { get; set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x26)]
        void SequenceTag([MarshalAs(UnmanagedType.IUnknown)] object IGlue);
        [DispId(0x27), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UpdateSeqSegment([MarshalAs(UnmanagedType.IUnknown)] object ISegSagUpd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        void UpdateSequenceTagLayout();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x29)]
        void DenovoSol([MarshalAs(UnmanagedType.IUnknown)] object IDenovoGlue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2a)]
        void SetMassMarkMgr([MarshalAs(UnmanagedType.IUnknown), In] object mmMgr);
        /// <summary>
        /// Unlike GetViewRange, these are out parameters, so the caller need not initialise them
        /// and the values are only copied back.
        /// </summary>
        [DispId(0x2b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetViewRegion(out double RangeStart, out double RangeEnd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2c)]
        void PeakListChanged();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2d)]
        void SetFragmentMgr([MarshalAs(UnmanagedType.IUnknown), In] object fragMgr);
        /// <summary>
        /// This property is read-only.
        /// </summary>
        [DispId(46)]
        bool YRangeLocked { get; }
        [DispId(0x2f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetDigestMgr([MarshalAs(UnmanagedType.IUnknown), In] object digestGlue);
        [DispId(48), ComAliasName("stdole.OLE_COLOR")]
        uint ResidueColour { get; set; }
        [DispId(49), ComAliasName("stdole.OLE_COLOR")]
        uint ModifiedResidueColour { get; set; }
        [DispId(50)]
        int FontSize { get; set; }
        /// <summary>
        /// The group argument is passed in, and the int result is the method's return value rather
        /// than an out parameter.
        /// </summary>
        [DispId(0x33), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int CreatePane([In] int group);
        [DispId(52)]
        int ActivePane { get; set; }
        [DispId(0x35), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeletePane([In] int pane);
        [DispId(54)]
        bool OverLay { get; set; }
        /// <summary>
        /// NumPanes is read-only; the pane count changes only through CreatePane, DeletePane and
        /// DeleteAllPanes calls.
        /// </summary>
        [DispId(55)]
        int NumPanes { get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)]
        void ShowTrace([In] int trace, [In] bool Show);
        [DispId(0x39), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeleteTrace([In] int trace);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3a)]
        void ResetPane();
        /// <summary>
        /// TraceColor is a write-only property indexed by trace number, so it is exposed only as a
        /// SpecialName set_ method taking the trace index and then the OLE_COLOR value.
        /// </summary>
        [DispId(0x3b), SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void set_TraceColor([In] int trace, [In, ComAliasName("stdole.OLE_COLOR")] uint p1);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(60)]
        void DeleteAllPanes();
        [DispId(61)]
        UnitTypes XUnits { get; set; }
        [DispId(0x3e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetPaneTitle([In, MarshalAs(UnmanagedType.BStr)] string Title);
        [DispId(0x3f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetMouseLeftDown([In] int xPos, [In] int yPos, [In] bool shiftDown, [In] bool ctrlDown);
        /// <summary>
        /// A plain bool property that crosses as VARIANT_BOOL like the other bool members.
        /// </summary>
        [DispId(64)]
        bool IsWPF { get; set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x41)]
        void InitialiseTooltip();
        [DispId(66)]
        bool IsMemoryEfficientReplicate { get; set; }
        /// <summary>
        /// The four version numbers are read-only ints at the end of the vtable. Members appended
        /// after them keep every existing slot in place.
        /// </summary>
        [DispId(67)]
        int MajorVersion { get; }
        [DispId(68)]
        int MinorVersion { get; }
        [DispId(69)]
        int BuildVersion { get; }
        [DispId(70)]
        int BuildQFEVersion { get; }
    }

    /// <summary>
    /// The five style names map to 0 through 4 by declaration order, and the members after them are
    /// aliases or explicitly numbered styles 5 to 10. Because several names share a value,
    /// Enum.ToString and Enum.GetName may return any of the matching names, so compare values
    /// rather than formatted text.
    /// </summary>
    public enum MarkerStyles
    {
        MarkerStyleNone,
        MarkerStyleSquare,
        MarkerStyleCircle,
        MarkerStyleCross,
        MarkerStyleDiamond,
        // Names the callers use for the values above.
        None = MarkerStyleNone,
        ms_MarkerSquare = MarkerStyleSquare,
        ms_MarkerCircle = MarkerStyleCircle, msCircle = MarkerStyleCircle,
        ms_MarkerCross = MarkerStyleCross, CrossMarker = MarkerStyleCross,
        ms_MarkerDiamond = MarkerStyleDiamond,
        // Styles the callers name that have no value above.
        msUpTriangle = 5, msLine = 6, DotMarker = 7, PlusMarker = 8, NormalMarker = 9, X_small = 10
    }

    /// <summary>
    /// RenderTypes starts at 1, so default(RenderTypes) and an uninitialised field hold 0, which
    /// formats as "0" and matches no member.
    /// </summary>
    public enum RenderTypes
    {
        RenderMaximum = 1,
        RenderSum = 2
    }

    [Guid("7DAAFFA4-550D-4DE8-8396-B19DC6FDDBB5"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("ScanViewLib._IScanViewerEvents\0\0"), ComImport]
    public partial class ScanViewerClass : IScanViewer, ScanViewer, _IScanViewerEvents_Event
    {
        /// <summary>
        /// Every member of this coclass is extern with InternalCall, so the runtime forwards each
        /// call to the COM object. Constructing ScanViewerClass with new asks COM to create the
        /// object registered under the class's Guid. ComSourceInterfaces names _IScanViewerEvents
        /// in a list terminated by two null characters, and ClassInterfaceType.None means no extra
        /// class interface is generated.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ViewRegion(double ViewStart, double ViewEnd);
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetControlFocus();
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetSpotMarker(SpotTypes Spot, MarkerStyles Marker, [ComAliasName("stdole.OLE_COLOR")] uint Colour);
        /// <summary>
        /// DispId 0x13 matches the value the interface gives ChargeStateSetup, as the other DispIds
        /// in this class match theirs, so late-bound calls reach the same member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13)]
        public virtual extern void ChargeStateSetup(int MaxChargeState, int MaxChargeStateTicks);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        public virtual extern void SetMassDeltas([In, MarshalAs(UnmanagedType.Struct)] object Delta, [In, MarshalAs(UnmanagedType.Struct)] object Names);
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DistanceSetup(int MaxChargeState);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17)]
        public virtual extern void ChangeYFactor(FactorTypes Direction);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
        public virtual extern void ZoomBack(int Count);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30)]
        public virtual extern void SetSpectrum([MarshalAs(UnmanagedType.IUnknown)] object ISpec);
        [DispId(0x1f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AddPeaklist([MarshalAs(UnmanagedType.IUnknown)] object IPeaks);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        public virtual extern void DeletePeaklist([MarshalAs(UnmanagedType.IUnknown)] object IPeaks);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x21)]
        public virtual extern void SetTIC([MarshalAs(UnmanagedType.IUnknown)] object ITICScan, [MarshalAs(UnmanagedType.IUnknown)] object IScanColl, [MarshalAs(UnmanagedType.IUnknown)] object IRanges);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
        public virtual extern void SetRecalc([In] bool recalc);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x23)]
        public virtual extern void NumberAppearance([MarshalAs(UnmanagedType.BStr)] string numberFormat);
        /// <summary>
        /// This uses the same ref-parameter contract as the interface declaration: the caller must
        /// assign both ints first, and the control's values overwrite them.
        /// </summary>
        [DispId(0x24), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetViewRange(ref int ScanFirst, ref int ScanLast);
        [DispId(0x26), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SequenceTag([MarshalAs(UnmanagedType.IUnknown)] object IGlue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x27)]
        public virtual extern void UpdateSeqSegment([MarshalAs(UnmanagedType.IUnknown)] object ISegSagUpd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        public virtual extern void UpdateSequenceTagLayout();
        [DispId(0x29), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DenovoSol([MarshalAs(UnmanagedType.IUnknown)] object IDenovoGlue);
        [DispId(0x2a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetMassMarkMgr([MarshalAs(UnmanagedType.IUnknown), In] object mmMgr);
        /// <summary>
        /// Out parameters come back from the control; the caller's previous values are not sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2b)]
        public virtual extern void GetViewRegion(out double RangeStart, out double RangeEnd);
        [DispId(0x2c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void PeakListChanged();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2d)]
        public virtual extern void SetFragmentMgr([MarshalAs(UnmanagedType.IUnknown), In] object fragMgr);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f)]
        public virtual extern void SetDigestMgr([MarshalAs(UnmanagedType.IUnknown), In] object digestGlue);
        /// <summary>
        /// Returns the int result of the native CreatePane; the group is passed by value.
        /// </summary>
        [DispId(0x33), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int CreatePane([In] int group);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x35)]
        public virtual extern void DeletePane([In] int pane);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)]
        public virtual extern void ShowTrace([In] int trace, [In] bool Show);
        [DispId(0x39), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DeleteTrace([In] int trace);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3a)]
        public virtual extern void ResetPane();
        /// <summary>
        /// This is the write-only indexed TraceColor property in accessor form; the trace index
        /// comes first, then the OLE_COLOR.
        /// </summary>
        [DispId(0x3b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        public virtual extern void set_TraceColor([In] int trace, [ComAliasName("stdole.OLE_COLOR"), In] uint p1);
        [DispId(60), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DeleteAllPanes();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e)]
        public virtual extern void SetPaneTitle([MarshalAs(UnmanagedType.BStr), In] string Title);
        /// <summary>
        /// The pixel position is passed as two ints, followed by the shift and ctrl states, each as
        /// a VARIANT_BOOL.
        /// </summary>
        [DispId(0x3f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetMouseLeftDown([In] int xPos, [In] int yPos, [In] bool shiftDown, [In] bool ctrlDown);
        [DispId(0x41), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InitialiseTooltip();
    }

    /// <summary>
    /// The five spot types map to 0 through 4 by declaration order; every later member is an alias
    /// of one of them.
    /// </summary>
    public enum SpotTypes
    {
        stNone,
        stSurvey,
        stZoom,
        stMSMS,
        stCalibrate,
        // Names the callers use for the values above.
        None = stNone,
        /// <summary>
        /// Each line groups the aliases of one value: ms_SpotZoom, SP_ZOOM, Zoom and stZoom all
        /// equal 2, so any of them sends the same spot to SetSpotMarker.
        /// </summary>
        ms_SpotSurvey = stSurvey, SP_NORMALSURVEY = stSurvey, Survey = stSurvey,
        ms_SpotZoom = stZoom, SP_ZOOM = stZoom, Zoom = stZoom,
        ms_SpotMSMS = stMSMS, SP_MSMS = stMSMS, Msms = stMSMS,
        ms_SpotCalibration = stCalibrate, SP_CALIBRATION = stCalibrate, Calibrate = stCalibrate
    }

    /// <summary>
    /// The Guid attribute gives the enum a fixed identity in type libraries. utUnknown through
    /// utIntensity map to 0 through 6, and the three units declared last are numbered 7, 8 and 9
    /// explicitly so they follow on without colliding.
    /// </summary>
    [Guid("9A66714D-6A88-48B4-99F9-1D2743F647ED")]
    public enum UnitTypes
    {
        utUnknown,
        utSeconds,
        utMinutes,
        utMinutesSeconds,
        utScanNumber,
        utMoverZ,
        utIntensity,
        // Names the callers use for the values above.
        None = utUnknown, utNone = utUnknown, stNone = utUnknown,
        /// <summary>
        /// All these names equal utSeconds (1); for example, UnitTypes.Time == UnitTypes.Secs is
        /// true.
        /// </summary>
        ms_UnitSeconds = utSeconds, utSecs = utSeconds, utTime_secs = utSeconds, UNITS_SECONDS = utSeconds, stVORTimeInSec = utSeconds, Secs = utSeconds, Time = utSeconds,
        ms_UnitMinutes = utMinutes, utMins = utMinutes, utTime_mins = utMinutes, UNITS_MINUTES = utMinutes, stVORTimeInMin = utMinutes, Min = utMinutes,
        ms_UnitMinutesSeconds = utMinutesSeconds, utMinsSecs = utMinutesSeconds, Msecs = utMinutesSeconds,
        /// <summary>
        /// Seven aliases share utScanNumber (4), so formatting a value of 4 may print any of them.
        /// </summary>
        ms_UnitScanNumber = utScanNumber, utSpot = utScanNumber, utTimeMeasure = utScanNumber, UNITS_NSCANS = utScanNumber, stVORScanNumber = utScanNumber, Pts = utScanNumber, ScanNum = utScanNumber,
        ms_UnitMZ = utMoverZ, utMOverZ = utMoverZ, utMZ = utMoverZ, stVORMassToChargeRatio = utMoverZ,
        ms_UnitIntensity = utIntensity, stVORIntensity = utIntensity, Counts = utIntensity,
        // Units the callers name that have no value above.
        utMinutesWithMsPrecision = 7, UNITS_SCANS = 8, DutyCycle = 9
    }

    /// <summary>
    /// InterfaceIsIDispatch makes this a dispinterface, and TypeLibType 0x1000 is FDispatchable.
    /// The control calls a sink through IDispatch::Invoke using the DispId, so member order does
    /// not matter here, but each DispId and parameter list must match what the control sends.
    /// </summary>
    [Guid("D4766DCD-D024-409B-9E08-0DBE3A452611"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType((short) 0x1000), ComImport]
    public interface _IScanViewerEvents
    {
        /// <summary>
        /// MouseMove reports the position as data-space doubles plus a Spot integer, while the
        /// click events below report integer x and y.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MouseMove(int pane, double xVal, double yVal, int Spot);
        /// <summary>
        /// The hit object arrives as an IUnknown pointer, with its HitTypes code and an integer ID
        /// alongside.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ItemHit(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, HitTypes type, int ID);
        /// <summary>
        /// ItemRClick and ItemLClick carry the same arguments in the same order, adding x and y
        /// between the object and the hit type.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ItemRClick(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, int x, int y, HitTypes type, int ID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void ItemLClick(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, int x, int y, HitTypes type, int ID);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MouseLUp(int pane, int x, int y);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void MouseLeave();
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MouseRUp(int pane, int x, int y);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        void DblLClick(int pane, int x, int y);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
        void DblRClick(int pane, int x, int y);
        /// <summary>
        /// Scan positions in these events are integer indices paired with the pane number.
        /// </summary>
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ScanClick(int pane, int ScanIdx);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)]
        void ScanRange(int pane, int ScanStartIdx, int ScanEndIdx);
        /// <summary>
        /// This event shares its name with IScanViewer.ChangeYFactor but not its signature: it
        /// receives a pane and a double factor rather than sending a FactorTypes direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)]
        void ChangeYFactor(int pane, double Yfactor);
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CursorMove(int pane, double xVal, int ScanIdx);
        /// <summary>
        /// 0x10 is DispId 16.
        /// </summary>
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PaneChange(int pane);
    }

    /// <summary>
    /// ComVisible(false) keeps these delegate types out of COM export. Each one repeats the
    /// parameters of the event method with the same name, in the same order; this one matches
    /// ChangeYFactor(int pane, double Yfactor).
    /// </summary>
    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ChangeYFactorEventHandler(int pane, double Yfactor);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_CursorMoveEventHandler(int pane, double xVal, int ScanIdx);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_DblLClickEventHandler(int pane, int x, int y);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_DblRClickEventHandler(int pane, int x, int y);

    /// <summary>
    /// The MarshalAs IUnknown on the object parameter mirrors the event declaration, so the hit
    /// object keeps the same marshalling type on both sides.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ItemHitEventHandler(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, HitTypes type, int ID);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ItemLClickEventHandler(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, int x, int y, HitTypes type, int ID);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ItemRClickEventHandler(int pane, [MarshalAs(UnmanagedType.IUnknown)] object IUnk, int x, int y, HitTypes type, int ID);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_MouseLUpEventHandler(int pane, int x, int y);

    /// <summary>
    /// MouseLeave carries no arguments, so its delegate has none.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IScanViewerEvents_MouseLeaveEventHandler();

    /// <summary>
    /// The xVal and yVal doubles and the Spot int arrive unchanged from the MouseMove event.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IScanViewerEvents_MouseMoveEventHandler(int pane, double xVal, double yVal, int Spot);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_MouseRUpEventHandler(int pane, int x, int y);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_PaneChangeEventHandler(int pane);

    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ScanClickEventHandler(int pane, int ScanIdx);

    /// <summary>
    /// The start and end scan indices follow the pane number, as in the ScanRange event method.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IScanViewerEvents_ScanRangeEventHandler(int pane, int ScanStartIdx, int ScanEndIdx);
}

/*
 * Declares the managed face of the ScanViewer COM control: its event interface, its coclass
 * interface, the property and event members of ScanViewerClass, and the teardown of the event
 * provider. The properties are extern declarations without a managed body, each tagged with its
 * dispatch id. Event subscriptions end in _IScanViewerEvents_EventProvider, whose connection point
 * and sink helpers are shared state guarded by the provider's own monitor. Finalize empties that
 * state, unadvising every sink before it releases the connection point.
 */
namespace ScanViewLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The event interface of the viewer: one add_/remove_ pair per _IScanViewerEvents method. The
    /// runtime hands these calls to _IScanViewerEvents_EventProvider, which advises one sink per
    /// handler on the viewer's connection point.
    /// </summary>
    [ComEventInterface(typeof(_IScanViewerEvents), typeof(_IScanViewerEvents_EventProvider)), TypeLibType((short) 0x10), ComVisible(false)]
    public interface _IScanViewerEvents_Event
    {
        /// <summary>
        /// Every event has its own delegate type, so each add_ and remove_ accepts only handlers
        /// for that event; a MouseMove handler cannot be passed to add_ItemHit.
        /// </summary>
        void add_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler);
        void remove_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler);
        void add_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler);
        void remove_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler);
        void add_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler);
        void remove_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler);
        void add_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler);
        void remove_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler);
        void add_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler);
        void remove_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler);
        void add_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler);
        void remove_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler);
        void add_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler);
        void remove_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler);
        void add_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler);
        void remove_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler);
        void add_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler);
        void remove_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler);
        void add_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler);
        void remove_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler);
        void add_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler);
        void remove_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler);
        void add_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler);
        void remove_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler);
        void add_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler);
        void remove_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler);
        void add_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler);
        void remove_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler);
    }

    /// <summary>
    /// The coclass interface: IScanViewer with the viewer's events, created as ScanViewerClass.
    /// </summary>
    [Guid("E5DF48DD-A8F5-443A-B881-3E72F7FAE1EB"), CoClass(typeof(ScanViewerClass)), ComImport]
    public interface ScanViewer : IScanViewer, _IScanViewerEvents_Event
    {
    }

    /// <summary>
    /// The rest of ScanViewerClass: the IScanViewer properties and the event accessors.
    /// </summary>
    public partial class ScanViewerClass
    {
        /// <summary>
        /// ComAliasName keeps the type library's stdole.OLE_COLOR name on a plain uint. In an RGB
        /// colour, red sits in the low byte, then green, then blue, so 0x0000FF00 is pure green and
        /// 0x00FFFFFF is white. A high byte of 0x80 marks a system colour index instead, and every
        /// colour property here uses this encoding.
        /// </summary>
        [DispId(1), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint GridColour { get; set; }
        [DispId(2), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint ScanColour { get; set; }
        [DispId(3), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint TextColour { get; set; }
        [DispId(4), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint BackgroundColour { get; set; }
        /// <summary>
        /// The getter and setter of a property share one DispId. The ids are matched against the
        /// control's own, so renumbering one breaks the binding.
        /// </summary>
        [DispId(5)]
        public virtual extern bool ShowSlider { get; set; }
        [DispId(7)]
        public virtual extern DrawMethods DrawMethod { get; set; }
        [DispId(8)]
        public virtual extern RenderTypes RenderMethod { get; set; }
        [DispId(9)]
        public virtual extern double YRangeFactor { get; set; }
        [DispId(12)]
        public virtual extern bool ShowXUnits { get; set; }
        [DispId(13)]
        public virtual extern bool ShowXTicks { get; set; }
        /// <summary>
        /// ShowYUnits has only a getter, so managed code can read it but not set it. The same holds
        /// for ZoomHistoryLength, YRangeLocked, NumPanes and the four version numbers.
        /// </summary>
        [DispId(14)]
        public virtual extern bool ShowYUnits { get; }
        [DispId(15)]
        public virtual extern bool ShowYTicks { get; set; }
        [DispId(16), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint CursorColour { get; set; }
        [DispId(17)]
        public virtual extern CursorStyles CursorStyle { get; set; }
        [DispId(25)]
        public virtual extern int CursorPos { get; set; }
        [DispId(26)]
        public virtual extern int ZoomHistoryLength { get; }
        [DispId(28), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint ChargeStateColour { get; set; }
        [DispId(29), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint DistanceColour { get; set; }
        [DispId(37)]
        public virtual extern bool AutoArrangeY { get; set; }
        [DispId(46)]
        public virtual extern bool YRangeLocked { get; }
        [DispId(48), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint ResidueColour { get; set; }
        [DispId(49), ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint ModifiedResidueColour { get; set; }
        [DispId(50)]
        public virtual extern int FontSize { get; set; }
        [DispId(52)]
        public virtual extern int ActivePane { get; set; }
        [DispId(54)]
        public virtual extern bool OverLay { get; set; }
        [DispId(55)]
        public virtual extern int NumPanes { get; }
        [DispId(61)]
        public virtual extern UnitTypes XUnits { get; set; }
        [DispId(64)]
        public virtual extern bool IsWPF { get; set; }
        [DispId(66)]
        public virtual extern bool IsMemoryEfficientReplicate { get; set; }
        [DispId(67)]
        public virtual extern int MajorVersion { get; }
        [DispId(68)]
        public virtual extern int MinorVersion { get; }
        [DispId(69)]
        public virtual extern int BuildVersion { get; }
        [DispId(70)]
        public virtual extern int BuildQFEVersion { get; }
        /// <summary>
        /// EnableFeature is a property that takes a Features argument. C# cannot declare such a
        /// named parameterised property, so it appears as the SpecialName pair get_EnableFeature
        /// and set_EnableFeature, both on dispatch id 18, and callers invoke them as plain methods.
        /// </summary>
        [DispId(18), SpecialName]
        public virtual extern bool get_EnableFeature([In] Features feature);
        /// <summary>
        /// The feature comes first and the value last, the order COM property-put accessors use for
        /// indexed properties.
        /// </summary>
        [DispId(18), SpecialName]
        public virtual extern void set_EnableFeature([In] Features feature, [In] bool pEnabled);
        /// <summary>
        /// Fourteen add_/remove_ pairs, one for one with _IScanViewerEvents_Event, in the same
        /// order and with the same delegate types.
        /// </summary>
        public virtual extern void add_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler);
        public virtual extern void remove_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler);
        public virtual extern void add_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler);
        public virtual extern void remove_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler);
        public virtual extern void add_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler);
        public virtual extern void remove_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler);
        public virtual extern void add_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler);
        public virtual extern void remove_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler);
        public virtual extern void add_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler);
        public virtual extern void remove_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler);
        public virtual extern void add_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler);
        public virtual extern void remove_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler);
        public virtual extern void add_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler);
        public virtual extern void remove_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler);
        public virtual extern void add_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler);
        public virtual extern void remove_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler);
        public virtual extern void add_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler);
        public virtual extern void remove_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler);
        public virtual extern void add_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler);
        public virtual extern void remove_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler);
        public virtual extern void add_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler);
        public virtual extern void remove_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler);
        public virtual extern void add_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler);
        public virtual extern void remove_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler);
        public virtual extern void add_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler);
        public virtual extern void remove_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler);
        public virtual extern void add_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler);
        public virtual extern void remove_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler);
    }

    internal sealed partial class _IScanViewerEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink still registered and releases the connection point, leaving the
        /// provider as it was before the first add_. C# lets no destructor be called by name, so
        /// this is a plain method that Dispose runs; the garbage collector does not run it.
        /// </summary>
        public void Finalize()
        {
            // Starts false, so the finally block exits the monitor only if Enter really took it.
            bool lockTaken = false;
            try
            {
                // Locks the provider object itself, so Finalize cannot run at the same time as
                // other code holding that monitor. This Enter overload sets lockTaken even if an
                // exception arrives right after the lock is taken.
                System.Threading.Monitor.Enter(this, ref lockTaken);
                // Null after a completed Finalize, so calling it again right away does nothing.
                if (m_ConnectionPoint != null)
                {
                    foreach (_IScanViewerEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        // Each sink helper keeps the cookie its Advise call returned, and Unadvise
                        // detaches exactly that sink. If one Unadvise throws, the loop stops, the
                        // remaining sinks stay advised and both fields keep their values, while
                        // the finally block still frees the lock.
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Drops this wrapper's reference on the connection point. The field is cleared
                    // next, so no later call reaches the released object.
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    // Lets the sink helpers be collected once nothing else refers to them.
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                // Exit on a monitor this thread does not hold would throw
                // SynchronizationLockException.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
    }
}

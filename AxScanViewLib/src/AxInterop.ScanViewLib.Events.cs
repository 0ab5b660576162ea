/*
 * Wraps the scan viewer's COM event callbacks as .NET events. A sink object implementing
 * ScanViewLib._IScanViewerEvents receives each callback, copies its arguments into a small
 * argument class, and passes that object to a matching Raise method on the owning AxScanViewer,
 * with the AxScanViewer itself as sender. Each argument class is a plain holder whose constructor
 * copies its parameters, in order, into public fields of the same names, without checks or
 * conversion. The delegate types give handlers the (sender, e) shape for each argument class. The
 * sink's only state is its parent reference, and MouseLeave, which carries no data, uses a bare
 * System.EventArgs.
 */
#pragma warning disable 1591

namespace AxScanViewLib
{

    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.MouseMove event.
    /// </summary>
    public class _IScanViewerEvents_MouseMoveEvent
    {
        /// <summary>
        /// Copies the four callback values as given. For example, a MouseMove callback with pane 1,
        /// xVal 2.5, yVal 40.0 and spot 3 yields an object whose fields hold exactly those four
        /// values.
        /// </summary>
        public _IScanViewerEvents_MouseMoveEvent(int pane, double xVal, double yVal, int spot)
        {
            this.pane = pane;
            this.xVal = xVal;
            this.yVal = yVal;
            this.spot = spot;
        }
    
        /// <summary>
        /// The fields are public and writable, but the sink does not read them back after raising,
        /// so a handler that changes them affects only its own copy of the event data.
        /// </summary>
        public int pane;
    
        public double xVal;
    
        public double yVal;
    
        public int spot;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ItemHit event.
    /// </summary>
    public class _IScanViewerEvents_ItemHitEvent
    {
        /// <summary>
        /// iUnk is kept as a plain object reference and passed through unchanged. Nothing here
        /// inspects it or casts it to another type.
        /// </summary>
        public _IScanViewerEvents_ItemHitEvent(int pane, object iUnk, ScanViewLib.HitTypes type, int iD)
        {
            this.pane = pane;
            this.iUnk = iUnk;
            this.type = type;
            this.iD = iD;
        }
    
        public int pane;
    
        public object iUnk;
    
        public ScanViewLib.HitTypes type;
    
        public int iD;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ItemRClick event.
    /// </summary>
    public class _IScanViewerEvents_ItemRClickEvent
    {
        /// <summary>
        /// Has the same parameters as the ItemLClick class but is a separate type. A handler for
        /// one of the two events therefore cannot be attached to the other.
        /// </summary>
        public _IScanViewerEvents_ItemRClickEvent(int pane, object iUnk, int x, int y, ScanViewLib.HitTypes type, int iD)
        {
            this.pane = pane;
            this.iUnk = iUnk;
            this.x = x;
            this.y = y;
            this.type = type;
            this.iD = iD;
        }
    
        public int pane;
    
        public object iUnk;
    
        public int x;
    
        public int y;
    
        public ScanViewLib.HitTypes type;
    
        public int iD;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ItemLClick event.
    /// </summary>
    public class _IScanViewerEvents_ItemLClickEvent
    {
        /// <summary>
        /// Mirrors the ItemRClick holder field for field. The two differ only by which event they
        /// belong to.
        /// </summary>
        public _IScanViewerEvents_ItemLClickEvent(int pane, object iUnk, int x, int y, ScanViewLib.HitTypes type, int iD)
        {
            this.pane = pane;
            this.iUnk = iUnk;
            this.x = x;
            this.y = y;
            this.type = type;
            this.iD = iD;
        }
    
        public int pane;
    
        public object iUnk;
    
        public int x;
    
        public int y;
    
        public ScanViewLib.HitTypes type;
    
        public int iD;
    }

    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.MouseLUp event.
    /// </summary>
    public class _IScanViewerEvents_MouseLUpEvent
    {
        /// <summary>
        /// MouseLUp, MouseRUp, DblLClick and DblRClick all carry the same pane, x and y triple.
        /// Each still gets its own class so that their handler delegates stay distinct.
        /// </summary>
        public _IScanViewerEvents_MouseLUpEvent(int pane, int x, int y)
        {
            this.pane = pane;
            this.x = x;
            this.y = y;
        }
    
        public int pane;
    
        public int x;
    
        public int y;
    } 
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.MouseRUp event.
    /// </summary>
    public class _IScanViewerEvents_MouseRUpEvent
    {
        public _IScanViewerEvents_MouseRUpEvent(int pane, int x, int y)
        {
            this.pane = pane;
            this.x = x;
            this.y = y;
        }
    
        public int pane;
    
        public int x;
    
        public int y;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.DblLClick event.
    /// </summary>
    public class _IScanViewerEvents_DblLClickEvent
    {
        /// <summary>
        /// x and y are stored as the callback's integers, unlike MouseMove, which carries double
        /// values named xVal and yVal.
        /// </summary>
        public _IScanViewerEvents_DblLClickEvent(int pane, int x, int y)
        {
            this.pane = pane;
            this.x = x;
            this.y = y;
        }
    
        public int pane;
    
        public int x;
    
        public int y;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.DblRClick event.
    /// </summary>
    public class _IScanViewerEvents_DblRClickEvent
    {
        public _IScanViewerEvents_DblRClickEvent(int pane, int x, int y)
        {
            this.pane = pane;
            this.x = x;
            this.y = y;
        }
    
        public int pane;
    
        public int x;
    
        public int y;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ScanClick event.
    /// </summary>
    public class _IScanViewerEvents_ScanClickEvent
    {
        /// <summary>
        /// scanIdx is stored as received. It is not checked against any scan count here.
        /// </summary>
        public _IScanViewerEvents_ScanClickEvent(int pane, int scanIdx)
        {
            this.pane = pane;
            this.scanIdx = scanIdx;
        }
    
        public int pane;
    
        public int scanIdx;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ScanRange event.
    /// </summary>
    public class _IScanViewerEvents_ScanRangeEvent
    {
        /// <summary>
        /// Start and end are kept in the order the callback supplies them. Nothing here swaps them
        /// or checks that start is not greater than end.
        /// </summary>
        public _IScanViewerEvents_ScanRangeEvent(int pane, int scanStartIdx, int scanEndIdx)
        {
            this.pane = pane;
            this.scanStartIdx = scanStartIdx;
            this.scanEndIdx = scanEndIdx;
        }
    
        public int pane;
    
        public int scanStartIdx;
    
        public int scanEndIdx;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.ChangeYFactor event.
    /// </summary>
    public class _IScanViewerEvents_ChangeYFactorEvent
    {
        /// <summary>
        /// yfactor is passed through unvalidated, so zero or negative values reach handlers
        /// unchanged.
        /// </summary>
        public _IScanViewerEvents_ChangeYFactorEvent(int pane, double yfactor)
        {
            this.pane = pane;
            this.yfactor = yfactor;
        }
    
        public int pane;
    
        public double yfactor;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.CursorMove event.
    /// </summary>
    public class _IScanViewerEvents_CursorMoveEvent
    {
        /// <summary>
        /// Combines a double position and an integer scan index. Neither value is derived from the
        /// other here.
        /// </summary>
        public _IScanViewerEvents_CursorMoveEvent(int pane, double xVal, int scanIdx)
        {
            this.pane = pane;
            this.xVal = xVal;
            this.scanIdx = scanIdx;
        }
    
        public int pane;
    
        public double xVal;
    
        public int scanIdx;
    }
    
    /// <summary>
    /// Support class for the _IScanViewerEvents_Event.PaneChange event.
    /// </summary>
    public class _IScanViewerEvents_PaneChangeEvent
    {
        /// <summary>
        /// Carries only the pane number, which is the one value every other holder in this set also
        /// includes.
        /// </summary>
        public _IScanViewerEvents_PaneChangeEvent(int pane)
        {
            this.pane = pane;
        }
    
        public int pane;
    }
    
    
    /// <summary>
    /// These handler types take the holder classes directly as e, rather than types derived from
    /// System.EventArgs. A handler written for the standard EventHandler signature therefore will
    /// not match them.
    /// </summary>
    public delegate void _IScanViewerEvents_MouseMoveEventHandler(object sender, _IScanViewerEvents_MouseMoveEvent e);
    public delegate void _IScanViewerEvents_ItemHitEventHandler(object sender, _IScanViewerEvents_ItemHitEvent e);
    public delegate void _IScanViewerEvents_ItemRClickEventHandler(object sender, _IScanViewerEvents_ItemRClickEvent e);
    public delegate void _IScanViewerEvents_ItemLClickEventHandler(object sender, _IScanViewerEvents_ItemLClickEvent e);
    public delegate void _IScanViewerEvents_MouseLUpEventHandler(object sender, _IScanViewerEvents_MouseLUpEvent e);
    public delegate void _IScanViewerEvents_MouseRUpEventHandler(object sender, _IScanViewerEvents_MouseRUpEvent e);
    public delegate void _IScanViewerEvents_DblLClickEventHandler(object sender, _IScanViewerEvents_DblLClickEvent e);
    public delegate void _IScanViewerEvents_DblRClickEventHandler(object sender, _IScanViewerEvents_DblRClickEvent e);
    public delegate void _IScanViewerEvents_ScanClickEventHandler(object sender, _IScanViewerEvents_ScanClickEvent e);
    public delegate void _IScanViewerEvents_ScanRangeEventHandler(object sender, _IScanViewerEvents_ScanRangeEvent e);
    /// <summary>
    /// The parameter list is split across lines, but the signature has the same (sender, e) shape
    /// as the delegates above it.
    /// </summary>
    public delegate void _IScanViewerEvents_ChangeYFactorEventHandler(object sender
                                                                    , _IScanViewerEvents_ChangeYFactorEvent e);
    public delegate void _IScanViewerEvents_CursorMoveEventHandler(object sender
                                                                    , _IScanViewerEvents_CursorMoveEvent e);
    public delegate void _IScanViewerEvents_PaneChangeEventHandler(object sender
                                                                    , _IScanViewerEvents_PaneChangeEvent e);
    
    
    /// <summary>
    /// ClassInterfaceType.None tells COM interop not to generate a class interface, so COM sees
    /// this object only through the _IScanViewerEvents interface it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxScanViewerEventMulticaster : ScanViewLib._IScanViewerEvents
    {
        /// <summary>
        /// Target of every forwarded event. Each callback dereferences it, so it must be non-null
        /// before the COM source calls any method on this sink.
        /// </summary>
        private AxScanViewer parent;
    
        /// <summary>
        /// Stores the control the sink belongs to. The sink keeps no other state, so one sink
        /// serves exactly one AxScanViewer.
        /// </summary>
        public AxScanViewerEventMulticaster(AxScanViewer parent)
        {
            this.parent = parent;
        }
    
        /// <summary>
        /// Every callback method is virtual, so a subclass can intercept or alter an event before
        /// it is raised on the parent.
        /// </summary>
        public virtual void MouseMove(int pane, double xVal, double yVal, int spot)
        {
            _IScanViewerEvents_MouseMoveEvent e = new _IScanViewerEvents_MouseMoveEvent(pane, xVal, yVal, spot);
            // Passing parent as sender means handlers receive the AxScanViewer, never this sink
            // object.
            parent.RaiseOnMouseMoveEvent(parent, e);
        }
    
        /// <summary>
        /// Follows the same build-then-raise pattern as MouseMove. The Raise method names vary in
        /// suffix, some ending in Event and some not, and each call must match the name on
        /// AxScanViewer.
        /// </summary>
        public virtual void ItemHit(int pane, object iUnk, ScanViewLib.HitTypes type, int iD)
        {
            _IScanViewerEvents_ItemHitEvent e = new _IScanViewerEvents_ItemHitEvent(pane, iUnk, type, iD);
            parent.RaiseOnItemHit(parent, e);
        }
    
        public virtual void ItemRClick(int pane, object iUnk, int x, int y, ScanViewLib.HitTypes type, int iD)
        {
            _IScanViewerEvents_ItemRClickEvent e = new _IScanViewerEvents_ItemRClickEvent(pane, iUnk, x, y, type, iD);
            parent.RaiseOnItemRClick(parent, e);
        }
    
        public virtual void ItemLClick(int pane, object iUnk, int x, int y, ScanViewLib.HitTypes type, int iD)
        {
            _IScanViewerEvents_ItemLClickEvent e = new _IScanViewerEvents_ItemLClickEvent(pane, iUnk, x, y, type, iD);
            parent.RaiseOnItemLClick(parent, e);
        }
    
        public virtual void MouseLUp(int pane, int x, int y)
        {
            _IScanViewerEvents_MouseLUpEvent e = new _IScanViewerEvents_MouseLUpEvent(pane, x, y);
            parent.RaiseOnMouseLUp(parent, e);
        }
    
        /// <summary>
        /// Takes no parameters, so no pane or position reaches handlers for this event.
        /// </summary>
        public virtual void MouseLeave()
        {
            // A fresh EventArgs is created on each call rather than reusing a shared instance.
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnMouseLeaveEvent(parent, e);
        }
    
        public virtual void MouseRUp(int pane, int x, int y)
        {
            _IScanViewerEvents_MouseRUpEvent e = new _IScanViewerEvents_MouseRUpEvent(pane, x, y);
            parent.RaiseOnMouseRUp(parent, e);
        }
    
        public virtual void DblLClick(int pane, int x, int y)
        {
            _IScanViewerEvents_DblLClickEvent e = new _IScanViewerEvents_DblLClickEvent(pane, x, y);
            parent.RaiseOnDblLClick(parent, e);
        }
    
        public virtual void DblRClick(int pane, int x, int y)
        {
            _IScanViewerEvents_DblRClickEvent e = new _IScanViewerEvents_DblRClickEvent(pane, x, y);
            parent.RaiseOnDblRClick(parent, e);
        }
    
        public virtual void ScanClick(int pane, int scanIdx)
        {
            _IScanViewerEvents_ScanClickEvent e = new _IScanViewerEvents_ScanClickEvent(pane, scanIdx);
            parent.RaiseOnScanClick(parent, e);
        }
    
        /// <summary>
        /// Forwards the range exactly as received. Any ordering or bounds rules are left to the
        /// handlers.
        /// </summary>
        public virtual void ScanRange(int pane, int scanStartIdx, int scanEndIdx)
        {
            _IScanViewerEvents_ScanRangeEvent e = new _IScanViewerEvents_ScanRangeEvent(pane, scanStartIdx, scanEndIdx);
            parent.RaiseOnScanRange(parent, e);
        }
    
        /// <summary>
        /// Builds the holder and raises it in the same way as the other callbacks, with no clamping
        /// of the factor.
        /// </summary>
        public virtual void ChangeYFactor(int pane, double yfactor)
        {
            _IScanViewerEvents_ChangeYFactorEvent e = new _IScanViewerEvents_ChangeYFactorEvent(pane, yfactor);
            parent.RaiseOnChangeYFactorEvent(parent, e);
        }
    
        public virtual void CursorMove(int pane, double xVal, int scanIdx)
        {
            _IScanViewerEvents_CursorMoveEvent e = new _IScanViewerEvents_CursorMoveEvent(pane, xVal, scanIdx);
            parent.RaiseOnCursorMove(parent, e);
        }
    
        /// <summary>
        /// The last callback follows the same pattern. Adding a new member to _IScanViewerEvents
        /// needs a matching method here, and usually a holder class, a delegate and a Raise method
        /// on AxScanViewer.
        /// </summary>
        public virtual void PaneChange(int pane)
        {
            _IScanViewerEvents_PaneChangeEvent e = new _IScanViewerEvents_PaneChangeEvent(pane);
            parent.RaiseOnPaneChange(parent, e);
        }
    }
}

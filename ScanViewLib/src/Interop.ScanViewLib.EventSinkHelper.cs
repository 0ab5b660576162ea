/*
 * Receives events from a COM scan viewer through the _IScanViewerEvents interface and passes each
 * one on to a .NET delegate. Each event method reads its own public delegate field and, when a
 * delegate is set, calls it with the arguments unchanged. When the field is null, the event is
 * dropped with no error and no return value. Code in the same assembly creates the helper through
 * its internal constructor, assigns the delegate fields it needs and can keep an int in
 * m_dwCookie.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ScanViewLib
{
    /// <summary>
    /// ClassInterfaceType.None stops a class interface from being generated, so COM callers reach
    /// this object only through _IScanViewerEvents. FHidden marks the type as hidden in the type
    /// library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IScanViewerEvents_SinkHelper :
        _IScanViewerEvents
    {
        /// <summary>
        /// The delegate fields are public and are read at event time, so they can be set or
        /// replaced after construction. A field left null turns its event into a no-op.
        /// </summary>
        public _IScanViewerEvents_MouseMoveEventHandler m_MouseMoveDelegate;
        public _IScanViewerEvents_ItemHitEventHandler m_ItemHitDelegate;
        public _IScanViewerEvents_ItemRClickEventHandler m_ItemRClickDelegate;
        public _IScanViewerEvents_ItemLClickEventHandler m_ItemLClickDelegate;
        public _IScanViewerEvents_MouseLUpEventHandler m_MouseLUpDelegate;
        public _IScanViewerEvents_MouseLeaveEventHandler m_MouseLeaveDelegate;
        public _IScanViewerEvents_MouseRUpEventHandler m_MouseRUpDelegate;
        public _IScanViewerEvents_DblLClickEventHandler m_DblLClickDelegate;
        public _IScanViewerEvents_DblRClickEventHandler m_DblRClickDelegate;
        public _IScanViewerEvents_ScanClickEventHandler m_ScanClickDelegate;
        public _IScanViewerEvents_ScanRangeEventHandler m_ScanRangeDelegate;
        public _IScanViewerEvents_ChangeYFactorEventHandler m_ChangeYFactorDelegate;
        public _IScanViewerEvents_CursorMoveEventHandler m_CursorMoveDelegate;
        public _IScanViewerEvents_PaneChangeEventHandler m_PaneChangeDelegate;

        /// <summary>
        /// Set to zero by the constructor and not read or written by any other member of this
        /// class.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The pane index, the two double coordinates and the button state reach the delegate
        /// exactly as COM passed them.
        /// </summary>
        public void MouseMove(int Pane, double XPos, double YPos, int MouseButtons)
        {
            if (m_MouseMoveDelegate != null)
            {
                m_MouseMoveDelegate(Pane, XPos, YPos, MouseButtons);
                return;
            }
        }

        /// <summary>
        /// Item arrives as an IDispatch COM object and is handed to the delegate as a plain object
        /// reference. No type check is made on it.
        /// </summary>
        public void ItemHit([In] int Pane, [In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In] HitTypes HitWhat, [In] int CodeFld)
        {
            if (m_ItemHitDelegate != null)
            {
                m_ItemHitDelegate(Pane, Item, HitWhat, CodeFld);
                return;
            }
        }

        /// <summary>
        /// Unlike ItemHit, this event and ItemLClick also carry integer X and Y positions along
        /// with the hit type and field code.
        /// </summary>
        public void ItemRClick([In] int Pane, [In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In] int XPos, [In] int YPos, [In] HitTypes HitWhat, [In] int CodeFld)
        {
            if (m_ItemRClickDelegate != null)
            {
                m_ItemRClickDelegate(Pane, Item, XPos, YPos, HitWhat, CodeFld);
                return;
            }
        }

        public void ItemLClick([In] int Pane, [In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In] int XPos, [In] int YPos, [In] HitTypes HitWhat, [In] int CodeFld)
        {
            if (m_ItemLClickDelegate != null)
            {
                m_ItemLClickDelegate(Pane, Item, XPos, YPos, HitWhat, CodeFld);
                return;
            }
        }

        /// <summary>
        /// MouseLUp, MouseRUp, DblLClick and DblRClick all share the same pane, X and Y integer
        /// signature, and each one forwards to its own delegate field.
        /// </summary>
        public void MouseLUp([In] int Pane, [In] int XPos, [In] int YPos)
        {
            if (m_MouseLUpDelegate != null)
            {
                m_MouseLUpDelegate(Pane, XPos, YPos);
                return;
            }
        }

        /// <summary>
        /// This event has no arguments, so the delegate receives nothing about which pane the
        /// pointer left.
        /// </summary>
        public void MouseLeave()
        {
            if (m_MouseLeaveDelegate != null)
            {
                m_MouseLeaveDelegate();
                return;
            }
        }

        public void MouseRUp([In] int Pane, [In] int XPos, [In] int YPos)
        {
            if (m_MouseRUpDelegate != null)
            {
                m_MouseRUpDelegate(Pane, XPos, YPos);
                return;
            }
        }

        public void DblLClick([In] int Pane, [In] int XPos, [In] int YPos)
        {
            if (m_DblLClickDelegate != null)
            {
                m_DblLClickDelegate(Pane, XPos, YPos);
                return;
            }
        }

        public void DblRClick([In] int Pane, [In] int XPos, [In] int YPos)
        {
            if (m_DblRClickDelegate != null)
            {
                m_DblRClickDelegate(Pane, XPos, YPos);
                return;
            }
        }

        /// <summary>
        /// The iPane and iScan values are forwarded without any range check, so the handler must
        /// validate them against the viewer's contents.
        /// </summary>
        public void ScanClick([In] int iPane, [In] int iScan)
        {
            if (m_ScanClickDelegate != null)
            {
                m_ScanClickDelegate(iPane, iScan);
                return;
            }
        }

        /// <summary>
        /// iFrom and iTo are passed on as given. Nothing here checks that iFrom is less than or
        /// equal to iTo.
        /// </summary>
        public void ScanRange([In] int iPane, [In] int iFrom, [In] int iTo)
        {
            if (m_ScanRangeDelegate != null)
            {
                m_ScanRangeDelegate(iPane, iFrom, iTo);
                return;
            }
        }

        /// <summary>
        /// The double factor is forwarded unchanged to the handler.
        /// </summary>
        public void ChangeYFactor([In] int Pane, [In] double AdjYFactor)
        {
            if (m_ChangeYFactorDelegate != null)
            {
                m_ChangeYFactorDelegate(Pane, AdjYFactor);
                return;
            }
        }

        /// <summary>
        /// The position is a double here, while Key is an int that is passed through unchanged.
        /// </summary>
        public void CursorMove([In] int Pane, [In] double XPos, [In] int Key)
        {
            if (m_CursorMoveDelegate != null)
            {
                m_CursorMoveDelegate(Pane, XPos, Key);
                return;
            }
        }

        /// <summary>
        /// Only the pane index is forwarded.
        /// </summary>
        public void PaneChange([In] int Pane)
        {
            if (m_PaneChangeDelegate != null)
            {
                m_PaneChangeDelegate(Pane);
                return;
            }
        }

        /// <summary>
        /// Every field is reset explicitly, so a new helper starts with a zero cookie and delivers
        /// no events until its delegates are assigned.
        /// </summary>
        internal _IScanViewerEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_MouseMoveDelegate = null;
            m_ItemHitDelegate = null;
            m_ItemRClickDelegate = null;
            m_ItemLClickDelegate = null;
            m_MouseLUpDelegate = null;
            m_MouseLeaveDelegate = null;
            m_MouseRUpDelegate = null;
            m_DblLClickDelegate = null;
            m_DblRClickDelegate = null;
            m_ScanClickDelegate = null;
            m_ScanRangeDelegate = null;
            m_ChangeYFactorDelegate = null;
            m_CursorMoveDelegate = null;
            m_PaneChangeDelegate = null;
        }
    }
}

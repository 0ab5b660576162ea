/*
 * Hosts a COM scan viewer control on a Windows Forms surface and exposes it as ordinary .NET
 * properties, methods and events. AxHost creates the COM object from the class id, and
 * AttachInterfaces stores its IScanViewer interface in ocx. Every property and method then checks
 * ocx, throws InvalidActiveXStateException if it is null, and otherwise forwards the call,
 * converting OLE colour values to and from Color where a property carries one. Events flow the
 * other way: CreateSink connects an event multicaster to the control's _IScanViewerEvents
 * connection point, and the internal RaiseOn methods pass each event to handlers kept in private
 * delegate fields, which the event accessors update with lock-free compare-and-swap loops.
 */
namespace AxScanViewLib
{
    using ScanViewLib;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    using System.Runtime.InteropServices;

    /// <summary>
    /// AxHost reads the class id attribute to know which COM class to instantiate, and it must
    /// match the string given to the base constructor below. DesignTimeVisible lets the control
    /// appear on the Windows Forms designer surface. DefaultEvent makes MouseMoveEvent the event
    /// the designer wires up when the control is double-clicked.
    /// </summary>
    [DefaultEvent("MouseMoveEvent"), AxHost.ClsidAttribute("{7daaffa4-550d-4de8-8396-b19dc6fddbb5}"), DesignTimeVisible(true)]
    public class AxScanViewer : AxHost
    {
        /// <summary>
        /// The live COM interface of the hosted control. It is null until AttachInterfaces
        /// succeeds, and every wrapper member treats null as "control not ready" and throws instead
        /// of calling through.
        /// </summary>
        private ScanViewLib.IScanViewer ocx = null;
        /// <summary>
        /// The sink object handed to the control's connection point in CreateSink. It is built with
        /// a reference back to this wrapper, and it is kept in a field so it stays reachable for as
        /// long as the connection exists.
        /// </summary>
        private AxScanViewerEventMulticaster eventMulticaster = null;
        /// <summary>
        /// Handle to the connection made in CreateSink. DetachSink uses it to break that link, so
        /// it must be the same cookie that CreateSink produced.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Backing delegates for the public events, one field per event. Each starts null, which
        /// means no subscribers. Only the event accessors change them, and the RaiseOn methods
        /// invoke them. A field name differs from its event's name where the event name already
        /// ends in "Event", as with MouseMoveEvent and MouseMoveEventEvent.
        /// </summary>
        private _IScanViewerEvents_MouseMoveEventHandler MouseMoveEventEvent;
        private _IScanViewerEvents_ItemHitEventHandler ItemHitEvent;
        private _IScanViewerEvents_ItemRClickEventHandler ItemRClickEvent;
        private _IScanViewerEvents_ItemLClickEventHandler ItemLClickEvent;
        private _IScanViewerEvents_MouseLUpEventHandler MouseLUpEvent;
        /// <summary>
        /// The one event that carries no custom argument type, so it uses the plain
        /// System.EventHandler signature with EventArgs.
        /// </summary>
        private System.EventHandler MouseLeaveEventEvent;
        private _IScanViewerEvents_MouseRUpEventHandler MouseRUpEvent;
        private _IScanViewerEvents_DblLClickEventHandler DblLClickEvent;
        private _IScanViewerEvents_DblRClickEventHandler DblRClickEvent;
        private _IScanViewerEvents_ScanClickEventHandler ScanClickEvent;
        private _IScanViewerEvents_ScanRangeEventHandler ScanRangeEvent;
        private _IScanViewerEvents_ChangeYFactorEventHandler ChangeYFactorEventEvent;
        private _IScanViewerEvents_CursorMoveEventHandler CursorMoveEvent;
        private _IScanViewerEvents_PaneChangeEventHandler PaneChangeEvent;

        /// <summary>
        /// Passes the class id to AxHost, which creates the COM object from it later, when the
        /// control is realised. AxHost requires a single-threaded apartment, so constructing this
        /// wrapper on a multithreaded-apartment thread throws ThreadStateException.
        /// </summary>
        public AxScanViewer() : base("7daaffa4-550d-4de8-8396-b19dc6fddbb5")
        {
        }

        /// <summary>
        /// The COM side stores this colour as a 32-bit OLE colour, as the alias attribute records,
        /// while .NET callers see a System.Drawing.Color. DesignerSerializationVisibility.Hidden
        /// keeps the designer from writing this property into form initialisation code. DispId
        /// gives the dispatch id the control uses for it.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(1)]
        public virtual System.Drawing.Color GridColour
        {
            // Reads the colour live from the control on every call, so nothing is cached on the
            // .NET side.
            get
            {
                // A null ocx means AttachInterfaces has not run yet or its cast failed. The same
                // guard opens every member of this class, so no call ever reaches a null
                // interface.
                if ((this.ocx == null))
                {
                    // The exception records the member name and whether a get, a set or a method
                    // call was attempted, so the caller can see exactly which access came too
                    // early.
                    throw new AxHost.InvalidActiveXStateException("GridColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // An OLE colour is laid out 0x00BBGGRR, so a stored value of 0x000000FF converts
                // to pure red (R 255, G 0, B 0).
                return AxHost.GetColorFromOleColor(this.ocx.GridColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("GridColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Converts in the other direction before the call. Color.Blue becomes 0x00FF0000,
                // with blue in the third byte, and that number is what the control receives.
                this.ocx.GridColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Same conversion and guard as GridColour, bound to the control's colour at dispatch id 2.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(2)]
        public virtual System.Drawing.Color ScanColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ScanColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The control's value is converted on every read, so a colour set through another
                // route into the control shows up here at once.
                return AxHost.GetColorFromOleColor(this.ocx.ScanColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ScanColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ScanColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Text colour pair, converted to and from OLE colour exactly as the grid colour is.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(3)]
        public virtual System.Drawing.Color TextColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("TextColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.TextColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("TextColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.TextColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Background colour pair. The getter and setter each make one COM call, with nothing held
        /// in the wrapper between them.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(4)]
        public virtual System.Drawing.Color BackgroundColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("BackgroundColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.BackgroundColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("BackgroundColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.BackgroundColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// A plain bool pass-through. Unlike the colour properties there is no conversion step, so
        /// the value goes to the control as given.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(5)]
        public virtual bool ShowSlider
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowSlider", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowSlider;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowSlider", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowSlider = value;
            }
        }

        /// <summary>
        /// Takes the control's own DrawMethods enum directly. The wrapper does not check that the
        /// value is a defined member, so any integer cast to the enum type is forwarded unchanged.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(7)]
        public virtual ScanViewLib.DrawMethods DrawMethod
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("DrawMethod", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DrawMethod;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("DrawMethod", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DrawMethod = value;
            }
        }

        /// <summary>
        /// RenderTypes is forwarded the same way, with no validation in the wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(8)]
        public virtual ScanViewLib.RenderTypes RenderMethod
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("RenderMethod", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RenderMethod;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("RenderMethod", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RenderMethod = value;
            }
        }

        /// <summary>
        /// A double passed through unchanged in both directions. The wrapper applies no range
        /// check, so zero, negative or NaN values all reach the control as they are.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(9)]
        public virtual double YRangeFactor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("YRangeFactor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.YRangeFactor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("YRangeFactor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.YRangeFactor = value;
            }
        }

        /// <summary>
        /// Bool flag forwarded directly, with dispatch id 12.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(12)]
        public virtual bool ShowXUnits
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowXUnits", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowXUnits;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowXUnits", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowXUnits = value;
            }
        }

        /// <summary>
        /// Bool flag forwarded directly, with dispatch id 13.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(13)]
        public virtual bool ShowXTicks
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowXTicks", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowXTicks;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowXTicks", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowXTicks = value;
            }
        }

        /// <summary>
        /// Exposes only a getter, so from .NET this property can be read but not assigned through
        /// this wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(14)]
        public virtual bool ShowYUnits
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowYUnits", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowYUnits;
            }
        }

        /// <summary>
        /// Unlike ShowYUnits above, this flag has both a getter and a setter.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(15)]
        public virtual bool ShowYTicks
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowYTicks", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowYTicks;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowYTicks", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowYTicks = value;
            }
        }

        /// <summary>
        /// Cursor colour pair, converted between Color and OLE colour like the other colour
        /// properties.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(16)]
        public virtual System.Drawing.Color CursorColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.CursorColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CursorColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Enum pass-through for the cursor's style, with no validation on the .NET side.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(17)]
        public virtual ScanViewLib.CursorStyles CursorStyle
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CursorStyle;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorStyle", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CursorStyle = value;
            }
        }

        /// <summary>
        /// An int position, read from and written to the control as is. Bounds are not checked
        /// here, so any limit on the position is left to the control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(25)]
        public virtual int CursorPos
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CursorPos;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("CursorPos", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CursorPos = value;
            }
        }

        /// <summary>
        /// Read-only count supplied by the control, with dispatch id 26.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(26)]
        public virtual int ZoomHistoryLength
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ZoomHistoryLength", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ZoomHistoryLength;
            }
        }

        /// <summary>
        /// Colour pair for charge state drawing, converted like GridColour.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(28)]
        public virtual System.Drawing.Color ChargeStateColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ChargeStateColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.ChargeStateColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ChargeStateColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ChargeStateColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Colour pair for distance drawing, converted like GridColour.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(29)]
        public virtual System.Drawing.Color DistanceColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("DistanceColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.DistanceColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("DistanceColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DistanceColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Bool pass-through, readable and writable.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(37)]
        public virtual bool AutoArrangeY
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("AutoArrangeY", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.AutoArrangeY;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("AutoArrangeY", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.AutoArrangeY = value;
            }
        }

        /// <summary>
        /// Read-only here, so the locked state can be queried but not changed through this
        /// property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(46)]
        public virtual bool YRangeLocked
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("YRangeLocked", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.YRangeLocked;
            }
        }

        /// <summary>
        /// Colour pair for residues, converted like GridColour.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(48)]
        public virtual System.Drawing.Color ResidueColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ResidueColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.ResidueColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ResidueColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ResidueColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// A second residue colour, kept separate from ResidueColour and converted the same way.
        /// </summary>
        [ComAliasNameAttribute("System.UInt32"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(49)]
        public virtual System.Drawing.Color ModifiedResidueColour
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ModifiedResidueColour", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(this.ocx.ModifiedResidueColour);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ModifiedResidueColour", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ModifiedResidueColour = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// An int forwarded unchanged. Zero or negative sizes are not rejected by the wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(50)]
        public virtual int FontSize
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("FontSize", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.FontSize;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("FontSize", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.FontSize = value;
            }
        }

        /// <summary>
        /// Index of the active pane, read and written as a raw int. Its relation to the values
        /// CreatePane returns and to NumPanes is left to the control, since the wrapper checks
        /// neither.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(52)]
        public virtual int ActivePane
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ActivePane", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ActivePane;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ActivePane", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ActivePane = value;
            }
        }

        /// <summary>
        /// Bool pass-through, readable and writable.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(54)]
        public virtual bool OverLay
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("OverLay", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.OverLay;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("OverLay", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.OverLay = value;
            }
        }

        /// <summary>
        /// Read-only pane count, fetched from the control on each access.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(55)]
        public virtual int NumPanes
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("NumPanes", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.NumPanes;
            }
        }

        /// <summary>
        /// Enum pass-through using the control's UnitTypes.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(61)]
        public virtual ScanViewLib.UnitTypes XUnits
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XUnits", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XUnits;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XUnits", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XUnits = value;
            }
        }

        /// <summary>
        /// Bool flag forwarded directly, readable and writable.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(64)]
        public virtual bool IsWPF
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("IsWPF", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsWPF;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("IsWPF", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.IsWPF = value;
            }
        }

        /// <summary>
        /// Bool flag forwarded directly. The argument to the exception constructor wraps onto a
        /// second line only because of the long name.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(66)]
        public virtual bool IsMemoryEfficientReplicate
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("IsMemoryEfficientReplicate",
                                                                  AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsMemoryEfficientReplicate;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("IsMemoryEfficientReplicate",
                                                                  AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.IsMemoryEfficientReplicate = value;
            }
        }

        /// <summary>
        /// The first of four read-only version numbers. Each is a separate call into the control,
        /// so reading all four makes four COM calls.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(67)]
        public virtual int MajorVersion
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("MajorVersion", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MajorVersion;
            }
        }

        /// <summary>
        /// Second of the four version parts.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(68)]
        public virtual int MinorVersion
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("MinorVersion", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MinorVersion;
            }
        }

        /// <summary>
        /// Third of the four version parts.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(69)]
        public virtual int BuildVersion
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("BuildVersion", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.BuildVersion;
            }
        }

        /// <summary>
        /// Fourth of the four version parts.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(70)]
        public virtual int BuildQFEVersion
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("BuildQFEVersion", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.BuildQFEVersion;
            }
        }

        /// <summary>
        /// Custom add and remove accessors keep the backing delegate consistent when several
        /// threads subscribe at once, without taking a lock. Every event below uses the same
        /// pattern.
        /// </summary>
        public event _IScanViewerEvents_MouseMoveEventHandler MouseMoveEvent
        {
            add
            {
                // A snapshot of the current delegate chain. The loop builds its new chain from
                // this snapshot and publishes it only if no other thread changed the field in the
                // meantime.
                _IScanViewerEvents_MouseMoveEventHandler handler = MouseMoveEventEvent;
                _IScanViewerEvents_MouseMoveEventHandler handler2;
                do
                {
                    handler2 = handler;
                    // Delegate.Combine with a null first argument returns value itself, so the
                    // first subscriber becomes the whole chain. Later subscribers are appended and
                    // run after earlier ones.
                    _IScanViewerEvents_MouseMoveEventHandler handler3 =
                        ((_IScanViewerEvents_MouseMoveEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    // CompareExchange writes the new chain only if the field still equals the
                    // snapshot, and it returns what the field held. Example: thread A reads chain
                    // X and builds X+a. Meanwhile thread B publishes X+b. A's exchange then
                    // returns X+b, which is not X, so A loops, rebuilds X+b+a and publishes that.
                    // Neither subscription is lost.
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseMoveEventHandler>(ref MouseMoveEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            // Removal uses the same retry loop with Delegate.Remove in place of Combine.
            remove
            {
                _IScanViewerEvents_MouseMoveEventHandler handler = MouseMoveEventEvent;
                _IScanViewerEvents_MouseMoveEventHandler handler2;
                do
                {
                    handler2 = handler;
                    // Remove takes out the last matching occurrence of value. If value is not in
                    // the chain, the chain comes back unchanged. Removing the only subscriber
                    // yields null, which the RaiseOn methods treat as having no subscribers.
                    _IScanViewerEvents_MouseMoveEventHandler handler3 =
                        ((_IScanViewerEvents_MouseMoveEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseMoveEventHandler>(ref MouseMoveEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }
        
         /// <summary>
         /// Same compare-and-swap pattern, backed by ItemHitEvent.
         /// </summary>
         public event _IScanViewerEvents_ItemHitEventHandler ItemHit
        {
            add
            {
                // Snapshot read. It is refreshed from CompareExchange's return value on every
                // retry.
                _IScanViewerEvents_ItemHitEventHandler handler = ItemHitEvent;
                _IScanViewerEvents_ItemHitEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemHitEventHandler handler3 =
                        ((_IScanViewerEvents_ItemHitEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    // If the exchange returns something other than handler2, another thread won
                    // the race and the loop retries on the newer chain.
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemHitEventHandler>(ref ItemHitEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ItemHitEventHandler handler = ItemHitEvent;
                _IScanViewerEvents_ItemHitEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemHitEventHandler handler3 =
                        ((_IScanViewerEvents_ItemHitEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemHitEventHandler>(ref ItemHitEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by ItemRClickEvent.
        /// </summary>
        public event _IScanViewerEvents_ItemRClickEventHandler ItemRClick
        {
            add
            {
                _IScanViewerEvents_ItemRClickEventHandler handler = ItemRClickEvent;
                _IScanViewerEvents_ItemRClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemRClickEventHandler handler3 =
                        ((_IScanViewerEvents_ItemRClickEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemRClickEventHandler>(ref ItemRClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ItemRClickEventHandler handler = ItemRClickEvent;
                _IScanViewerEvents_ItemRClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemRClickEventHandler handler3 =
                        ((_IScanViewerEvents_ItemRClickEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemRClickEventHandler>(ref ItemRClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by ItemLClickEvent.
        /// </summary>
        public event _IScanViewerEvents_ItemLClickEventHandler ItemLClick
        {
            add
            {
                _IScanViewerEvents_ItemLClickEventHandler handler = ItemLClickEvent;
                _IScanViewerEvents_ItemLClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemLClickEventHandler handler3 =
                        ((_IScanViewerEvents_ItemLClickEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemLClickEventHandler>(ref ItemLClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ItemLClickEventHandler handler = ItemLClickEvent;
                _IScanViewerEvents_ItemLClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ItemLClickEventHandler handler3 =
                        ((_IScanViewerEvents_ItemLClickEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ItemLClickEventHandler>(ref ItemLClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by MouseLUpEvent.
        /// </summary>
        public event _IScanViewerEvents_MouseLUpEventHandler MouseLUp
        {
            add
            {
                _IScanViewerEvents_MouseLUpEventHandler handler = MouseLUpEvent;
                _IScanViewerEvents_MouseLUpEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_MouseLUpEventHandler handler3 =
                        ((_IScanViewerEvents_MouseLUpEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseLUpEventHandler>(ref MouseLUpEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_MouseLUpEventHandler handler = MouseLUpEvent;
                _IScanViewerEvents_MouseLUpEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_MouseLUpEventHandler handler3 =
                        ((_IScanViewerEvents_MouseLUpEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseLUpEventHandler>(ref MouseLUpEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Typed as plain EventHandler, so subscribers receive EventArgs and no event-specific
        /// data.
        /// </summary>
        public event System.EventHandler MouseLeaveEvent
        {
            add
            {
                System.EventHandler handler = MouseLeaveEventEvent;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    // Combine followed by a cast back to EventHandler. The cast always holds,
                    // because both inputs are EventHandler or null.
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<System.EventHandler>(ref MouseLeaveEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                System.EventHandler handler = MouseLeaveEventEvent;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<System.EventHandler>(ref MouseLeaveEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by MouseRUpEvent.
        /// </summary>
        public event _IScanViewerEvents_MouseRUpEventHandler MouseRUp
        {
            add
            {
                _IScanViewerEvents_MouseRUpEventHandler handler = MouseRUpEvent;
                _IScanViewerEvents_MouseRUpEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_MouseRUpEventHandler handler3 =
                        ((_IScanViewerEvents_MouseRUpEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseRUpEventHandler>(ref MouseRUpEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_MouseRUpEventHandler handler = MouseRUpEvent;
                _IScanViewerEvents_MouseRUpEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_MouseRUpEventHandler handler3 =
                        ((_IScanViewerEvents_MouseRUpEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_MouseRUpEventHandler>(ref MouseRUpEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by DblLClickEvent.
        /// </summary>
        public event _IScanViewerEvents_DblLClickEventHandler DblLClick
        {
            add
            {
                _IScanViewerEvents_DblLClickEventHandler handler = DblLClickEvent;
                _IScanViewerEvents_DblLClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_DblLClickEventHandler handler3 =
                        ((_IScanViewerEvents_DblLClickEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_DblLClickEventHandler>(ref DblLClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_DblLClickEventHandler handler = DblLClickEvent;
                _IScanViewerEvents_DblLClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_DblLClickEventHandler handler3 =
                        ((_IScanViewerEvents_DblLClickEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_DblLClickEventHandler>(ref DblLClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by DblRClickEvent.
        /// </summary>
        public event _IScanViewerEvents_DblRClickEventHandler DblRClick
        {
            add
            {
                _IScanViewerEvents_DblRClickEventHandler handler = DblRClickEvent;
                _IScanViewerEvents_DblRClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_DblRClickEventHandler handler3 =
                        ((_IScanViewerEvents_DblRClickEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_DblRClickEventHandler>(ref DblRClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_DblRClickEventHandler handler = DblRClickEvent;
                _IScanViewerEvents_DblRClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_DblRClickEventHandler handler3 =
                        ((_IScanViewerEvents_DblRClickEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_DblRClickEventHandler>(ref DblRClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by ScanClickEvent.
        /// </summary>
        public event _IScanViewerEvents_ScanClickEventHandler ScanClick
        {
            add
            {
                _IScanViewerEvents_ScanClickEventHandler handler = ScanClickEvent;
                _IScanViewerEvents_ScanClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ScanClickEventHandler handler3 =
                        ((_IScanViewerEvents_ScanClickEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ScanClickEventHandler>(ref ScanClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ScanClickEventHandler handler = ScanClickEvent;
                _IScanViewerEvents_ScanClickEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ScanClickEventHandler handler3 =
                        ((_IScanViewerEvents_ScanClickEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ScanClickEventHandler>(ref ScanClickEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by ScanRangeEvent.
        /// </summary>
        public event _IScanViewerEvents_ScanRangeEventHandler ScanRange
        {
            add
            {
                _IScanViewerEvents_ScanRangeEventHandler handler = ScanRangeEvent;
                _IScanViewerEvents_ScanRangeEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ScanRangeEventHandler handler3 =
                        ((_IScanViewerEvents_ScanRangeEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ScanRangeEventHandler>(ref ScanRangeEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ScanRangeEventHandler handler = ScanRangeEvent;
                _IScanViewerEvents_ScanRangeEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ScanRangeEventHandler handler3 =
                        ((_IScanViewerEvents_ScanRangeEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ScanRangeEventHandler>(ref ScanRangeEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// This event and the ChangeYFactor method share a stem but are separate members. Calling
        /// the method does not invoke these handlers from wrapper code. Only
        /// RaiseOnChangeYFactorEvent does.
        /// </summary>
        public event _IScanViewerEvents_ChangeYFactorEventHandler ChangeYFactorEvent
        {
            add
            {
                _IScanViewerEvents_ChangeYFactorEventHandler handler = ChangeYFactorEventEvent;
                _IScanViewerEvents_ChangeYFactorEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ChangeYFactorEventHandler handler3 =
                        ((_IScanViewerEvents_ChangeYFactorEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ChangeYFactorEventHandler>(ref ChangeYFactorEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_ChangeYFactorEventHandler handler = ChangeYFactorEventEvent;
                _IScanViewerEvents_ChangeYFactorEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_ChangeYFactorEventHandler handler3 =
                        ((_IScanViewerEvents_ChangeYFactorEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_ChangeYFactorEventHandler>(ref ChangeYFactorEventEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by CursorMoveEvent.
        /// </summary>
        public event _IScanViewerEvents_CursorMoveEventHandler CursorMove
        {
            add
            {
                _IScanViewerEvents_CursorMoveEventHandler handler = CursorMoveEvent;
                _IScanViewerEvents_CursorMoveEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_CursorMoveEventHandler handler3 =
                        ((_IScanViewerEvents_CursorMoveEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_CursorMoveEventHandler>(ref CursorMoveEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_CursorMoveEventHandler handler = CursorMoveEvent;
                _IScanViewerEvents_CursorMoveEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_CursorMoveEventHandler handler3 =
                        ((_IScanViewerEvents_CursorMoveEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_CursorMoveEventHandler>(ref CursorMoveEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, backed by PaneChangeEvent, the last of the fourteen
        /// events.
        /// </summary>
        public event _IScanViewerEvents_PaneChangeEventHandler PaneChange
        {
            add
            {
                _IScanViewerEvents_PaneChangeEventHandler handler = PaneChangeEvent;
                _IScanViewerEvents_PaneChangeEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_PaneChangeEventHandler handler3 =
                        ((_IScanViewerEvents_PaneChangeEventHandler)
                         (System.Delegate.Combine(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_PaneChangeEventHandler>(ref PaneChangeEvent, handler3, handler2);
                } while ((handler != handler2));
            }
            remove
            {
                _IScanViewerEvents_PaneChangeEventHandler handler = PaneChangeEvent;
                _IScanViewerEvents_PaneChangeEventHandler handler2;
                do
                {
                    handler2 = handler;
                    _IScanViewerEvents_PaneChangeEventHandler handler3 =
                        ((_IScanViewerEvents_PaneChangeEventHandler)
                         (System.Delegate.Remove(handler2, value)));
                    handler = Interlocked.CompareExchange<_IScanViewerEvents_PaneChangeEventHandler>(ref PaneChangeEvent, handler3, handler2);
                } while ((handler != handler2));
            }
        }

        /// <summary>
        /// Forwards both bounds unchanged. The wrapper neither orders nor clamps them, so a start
        /// greater than the end reaches the control as given. GetViewRegion reads back a region in
        /// the same two-double form.
        /// </summary>
        public virtual void ViewRegion(double viewStart, double viewEnd)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ViewRegion", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ViewRegion(viewStart, viewEnd);
        }

        /// <summary>
        /// Asks the control itself to take focus. This is a separate call from the Windows Forms
        /// Focus method on the host.
        /// </summary>
        public virtual void SetControlFocus()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetControlFocus", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetControlFocus();
        }

        /// <summary>
        /// The colour here is a raw uint rather than a Color, so callers must convert it
        /// themselves, for example with AxHost.GetOleColorFromColor(Color.Red), which gives
        /// 0x000000FF.
        /// </summary>
        public virtual void SetSpotMarker(ScanViewLib.SpotTypes spot, ScanViewLib.MarkerStyles marker, uint colour)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetSpotMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSpotMarker(spot, marker, colour);
        }

        /// <summary>
        /// Both ints are passed through without checks, so zero or negative limits go to the
        /// control unchanged.
        /// </summary>
        public virtual void ChargeStateSetup(int maxChargeState, int maxChargeStateTicks)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ChargeStateSetup", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ChargeStateSetup(maxChargeState, maxChargeStateTicks);
        }

        /// <summary>
        /// A feature flag that takes an argument cannot be a plain .NET property, so the read side
        /// appears as this get_ method, paired with set_EnableFeature below.
        /// </summary>
        public virtual bool get_EnableFeature(ScanViewLib.Features feature)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("get_EnableFeature", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The result is returned exactly as the control reports it.
            bool returnValue = this.ocx.get_EnableFeature(feature);
            return returnValue;
        }

        /// <summary>
        /// Write side of the per-feature flag, taking the feature and the new state.
        /// </summary>
        public virtual void set_EnableFeature(ScanViewLib.Features feature, bool pEnabled)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("set_EnableFeature", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.set_EnableFeature(feature, pEnabled);
        }

        /// <summary>
        /// Both arguments are typed object and handed over without inspection. What shapes of data
        /// the control accepts, and how the two are matched, is decided inside the control.
        /// </summary>
        public virtual void SetMassDeltas(object delta, object names)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetMassDeltas", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMassDeltas(delta, names);
        }

        /// <summary>
        /// A single int forwarded unchanged.
        /// </summary>
        public virtual void DistanceSetup(int maxChargeState)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DistanceSetup", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DistanceSetup(maxChargeState);
        }

        /// <summary>
        /// The direction comes from the control's own FactorTypes enum and is not validated here.
        /// </summary>
        public virtual void ChangeYFactor(ScanViewLib.FactorTypes direction)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ChangeYFactor", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ChangeYFactor(direction);
        }

        /// <summary>
        /// The count goes to the control unchanged. The wrapper does not compare it with
        /// ZoomHistoryLength, and it does not reject zero or negative values.
        /// </summary>
        public virtual void ZoomBack(int count)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ZoomBack", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ZoomBack(count);
        }

        /// <summary>
        /// Hands the spectrum object straight to the control. Any type or null check happens on the
        /// COM side, if at all.
        /// </summary>
        public virtual void SetSpectrum(object iSpec)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetSpectrum", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSpectrum(iSpec);
        }

        /// <summary>
        /// Adds a peak list object, passed through without inspection.
        /// </summary>
        public virtual void AddPeaklist(object iPeaks)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("AddPeaklist", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AddPeaklist(iPeaks);
        }

        /// <summary>
        /// Removal takes an object rather than an index, so how an object is matched to an earlier
        /// AddPeaklist argument is decided by the control.
        /// </summary>
        public virtual void DeletePeaklist(object iPeaks)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DeletePeaklist", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DeletePeaklist(iPeaks);
        }

        /// <summary>
        /// Three independent object arguments forwarded in the same order they are received.
        /// </summary>
        public virtual void SetTIC(object iTICScan, object iScanColl, object iRanges)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetTIC", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetTIC(iTICScan, iScanColl, iRanges);
        }

        /// <summary>
        /// A bool switch forwarded directly.
        /// </summary>
        public virtual void SetRecalc(bool recalc)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetRecalc", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetRecalc(recalc);
        }

        /// <summary>
        /// The format string is passed as is. Null or empty strings are not filtered here.
        /// </summary>
        public virtual void NumberAppearance(string numberFormat)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("NumberAppearance", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.NumberAppearance(numberFormat);
        }

        /// <summary>
        /// Both values are passed by reference, so the caller's current values go in and the
        /// control may overwrite them. This differs from GetViewRegion, whose parameters are out.
        /// </summary>
        public virtual void GetViewRange(ref int scanFirst, ref int scanLast)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetViewRange", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetViewRange(ref scanFirst, ref scanLast);
        }

        /// <summary>
        /// Object forwarded without inspection.
        /// </summary>
        public virtual void SequenceTag(object iGlue)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SequenceTag", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SequenceTag(iGlue);
        }

        /// <summary>
        /// Object forwarded without inspection.
        /// </summary>
        public virtual void UpdateSeqSegment(object iSegSagUpd)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("UpdateSeqSegment", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.UpdateSeqSegment(iSegSagUpd);
        }

        /// <summary>
        /// Takes no arguments, so it only tells the control to recompute something it already
        /// holds.
        /// </summary>
        public virtual void UpdateSequenceTagLayout()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("UpdateSequenceTagLayout",
                                                              AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.UpdateSequenceTagLayout();
        }

        /// <summary>
        /// Object forwarded without inspection.
        /// </summary>
        public virtual void DenovoSol(object iDenovoGlue)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DenovoSol", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DenovoSol(iDenovoGlue);
        }

        /// <summary>
        /// Stores nothing in the wrapper. The object is handed to the control, which holds whatever
        /// reference it keeps.
        /// </summary>
        public virtual void SetMassMarkMgr(object mmMgr)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetMassMarkMgr", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMassMarkMgr(mmMgr);
        }

        /// <summary>
        /// This exposes out parameters to .NET, as the COM signature does.
        /// </summary>
        public virtual void GetViewRegion(out double rangeStart, out double rangeEnd)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetViewRegion", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Both start at zero, and the control then overwrites them.
            rangeStart = 0;
            rangeEnd = 0;
            // The control writes both values through the out parameters. If it throws, the
            // exception propagates and the caller's variables keep the zeros assigned just above.
            this.ocx.GetViewRegion(out rangeStart, out rangeEnd);
        }

        /// <summary>
        /// A notification with no arguments, forwarded directly.
        /// </summary>
        public virtual void PeakListChanged()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("PeakListChanged", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.PeakListChanged();
        }

        /// <summary>
        /// Object forwarded without inspection.
        /// </summary>
        public virtual void SetFragmentMgr(object fragMgr)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetFragmentMgr", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetFragmentMgr(fragMgr);
        }

        /// <summary>
        /// Object forwarded without inspection.
        /// </summary>
        public virtual void SetDigestMgr(object digestGlue)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetDigestMgr", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetDigestMgr(digestGlue);
        }

        /// <summary>
        /// Returns the control's int result unchanged. The group argument is not checked by the
        /// wrapper.
        /// </summary>
        public virtual int CreatePane(int group)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("CreatePane", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.CreatePane(group);
            return returnValue;
        }

        /// <summary>
        /// The pane number goes through as is. An invalid number is handled, or not, by the
        /// control.
        /// </summary>
        public virtual void DeletePane(int pane)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DeletePane", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DeletePane(pane);
        }

        /// <summary>
        /// The trace number and visibility flag are forwarded together in one call.
        /// </summary>
        public virtual void ShowTrace(int trace, bool show)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ShowTrace", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ShowTrace(trace, show);
        }

        /// <summary>
        /// The trace number is forwarded unchanged.
        /// </summary>
        public virtual void DeleteTrace(int trace)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DeleteTrace", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DeleteTrace(trace);
        }

        /// <summary>
        /// Acts on whichever pane the control considers current, since it takes no pane argument.
        /// </summary>
        public virtual void ResetPane()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ResetPane", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ResetPane();
        }

        /// <summary>
        /// A setter taking an argument, exposed as a method. Like SetSpotMarker it takes a raw uint
        /// colour in 0x00BBGGRR layout instead of a Color.
        /// </summary>
        public virtual void set_TraceColor(int trace, uint param0)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("set_TraceColor", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.set_TraceColor(trace, param0);
        }

        /// <summary>
        /// A single call with no arguments, forwarded directly.
        /// </summary>
        public virtual void DeleteAllPanes()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DeleteAllPanes", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DeleteAllPanes();
        }

        /// <summary>
        /// The title string is forwarded unchanged, including null.
        /// </summary>
        public virtual void SetPaneTitle(string title)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetPaneTitle", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetPaneTitle(title);
        }

        /// <summary>
        /// Passes coordinates and modifier-key state into the control as if the left button had
        /// gone down there. The wrapper forwards the values without checking them against the
        /// control's size.
        /// </summary>
        public virtual void SetMouseLeftDown(int xPos, int yPos, bool shiftDown, bool ctrlDown)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetMouseLeftDown", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMouseLeftDown(xPos, yPos, shiftDown, ctrlDown);
        }

        /// <summary>
        /// No arguments. The control sets up its own tooltip.
        /// </summary>
        public virtual void InitialiseTooltip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("InitialiseTooltip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.InitialiseTooltip();
        }

        /// <summary>
        /// AxHost calls this to hook up events. It reads ocx, so it depends on AttachInterfaces
        /// having stored the interface first.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // The multicaster gets a reference to this wrapper, which links events arriving
                // from the control to this wrapper.
                this.eventMulticaster = new AxScanViewerEventMulticaster(this);
                // Connects the multicaster to the control's _IScanViewerEvents connection point.
                // If the control does not offer that point, the constructor throws.
                this.cookie =
                    new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(ScanViewLib._IScanViewerEvents));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// AxHost calls this when the control is being torn down, to undo the connection made in
        /// CreateSink.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // If CreateSink failed, cookie is still null, this line throws, and the catch
                // below swallows that exception along with any other.
                this.cookie.Disconnect();
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// AxHost calls this once the COM object exists. It is the only place ocx is assigned.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the underlying COM object, and the cast queries it for
                // IScanViewer. If the cast throws, the catch below drops the exception, ocx stays
                // null, and every member of this class then throws InvalidActiveXStateException.
                this.ocx = ((ScanViewLib.IScanViewer)(this.GetOcx()));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can raise the event. Handlers run synchronously
        /// on the calling thread, in subscription order, and an exception from a handler propagates
        /// back to the caller.
        /// </summary>
        internal void RaiseOnMouseMoveEvent(object sender, _IScanViewerEvents_MouseMoveEvent e)
        {
            // With no subscribers the field is null and the event is simply dropped.
            if ((MouseMoveEventEvent != null))
            {
                // Invokes every handler in the chain with the sender and arguments as received.
                // Nothing is substituted or changed.
                MouseMoveEventEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for ItemHit.
        /// </summary>
        internal void RaiseOnItemHit(object sender, _IScanViewerEvents_ItemHitEvent e)
        {
            if ((ItemHitEvent != null))
            {
                ItemHitEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for ItemRClick.
        /// </summary>
        internal void RaiseOnItemRClick(object sender, _IScanViewerEvents_ItemRClickEvent e)
        {
            if ((ItemRClickEvent != null))
            {
                ItemRClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for ItemLClick.
        /// </summary>
        internal void RaiseOnItemLClick(object sender, _IScanViewerEvents_ItemLClickEvent e)
        {
            if ((ItemLClickEvent != null))
            {
                ItemLClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for MouseLUp.
        /// </summary>
        internal void RaiseOnMouseLUp(object sender, _IScanViewerEvents_MouseLUpEvent e)
        {
            if ((MouseLUpEvent != null))
            {
                MouseLUpEvent(sender, e);
            }
        }

        /// <summary>
        /// The only raise method taking plain EventArgs, matching the EventHandler type of its
        /// event.
        /// </summary>
        internal void RaiseOnMouseLeaveEvent(object sender, System.EventArgs e)
        {
            if ((MouseLeaveEventEvent != null))
            {
                MouseLeaveEventEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for MouseRUp.
        /// </summary>
        internal void RaiseOnMouseRUp(object sender, _IScanViewerEvents_MouseRUpEvent e)
        {
            if ((MouseRUpEvent != null))
            {
                MouseRUpEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for DblLClick.
        /// </summary>
        internal void RaiseOnDblLClick(object sender, _IScanViewerEvents_DblLClickEvent e)
        {
            if ((DblLClickEvent != null))
            {
                DblLClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for DblRClick.
        /// </summary>
        internal void RaiseOnDblRClick(object sender, _IScanViewerEvents_DblRClickEvent e)
        {
            if ((DblRClickEvent != null))
            {
                DblRClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for ScanClick.
        /// </summary>
        internal void RaiseOnScanClick(object sender, _IScanViewerEvents_ScanClickEvent e)
        {
            if ((ScanClickEvent != null))
            {
                ScanClickEvent(sender, e);
            }

        }

        /// <summary>
        /// Same null check and synchronous invoke, for ScanRange.
        /// </summary>
        internal void RaiseOnScanRange(object sender, _IScanViewerEvents_ScanRangeEvent e)
        {
            if ((ScanRangeEvent != null))
            {
                ScanRangeEvent(sender, e);
            }
        }

        /// <summary>
        /// Raises ChangeYFactorEvent. Wrapper code reaches this handler chain only through this
        /// method.
        /// </summary>
        internal void RaiseOnChangeYFactorEvent(object sender, _IScanViewerEvents_ChangeYFactorEvent e)
        {
            if ((ChangeYFactorEventEvent != null))
            {
                ChangeYFactorEventEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for CursorMove.
        /// </summary>
        internal void RaiseOnCursorMove(object sender, _IScanViewerEvents_CursorMoveEvent e)
        {
            if ((CursorMoveEvent != null))
            {
                CursorMoveEvent(sender, e);
            }
        }

        /// <summary>
        /// Same null check and synchronous invoke, for PaneChange.
        /// </summary>
        internal void RaiseOnPaneChange(object sender, _IScanViewerEvents_PaneChangeEvent e)
        {
            if ((PaneChangeEvent != null))
            {
                PaneChangeEvent(sender, e);
            }
        }
    }
}

/*
 * Wraps an ActiveX scan viewer in a WinForms user control and records, as seconds since the Unix
 * epoch, when the viewer was last clicked, moved over or repainted. Each viewer event handler, the
 * wrapper's MouseDown handler and OnPaint write the time through the LastDrawnTimeStamp setter,
 * which raises PropertyChanged so a binding host can react. Mouse-move events at unchanged
 * coordinates clear MouseMoved and leave the time alone. Left mouse-downs on the wrapper are
 * forwarded to the viewer together with the Shift and Control state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AxScanViewLib;
using System.ComponentModel;

namespace ScanViewAx {
    public class ScanViewAxControl : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Seconds since 1970-01-01 UTC; stays 0 until the first event or paint.
        /// </summary>
        private double lastDrawnTimeStamp_ = 0;
        /// <summary>
        /// Kept so the next move can be compared with it; null until the first move arrives.
        /// </summary>
        private _IScanViewerEvents_MouseMoveEvent lastMouseMoveEvent_ = null;
        private IContainer components = null;
        public AxScanViewer axScanViewer1;
        public event PropertyChangedEventHandler PropertyChanged;
        public double LastDrawnTimeStamp {
            get {
                return lastDrawnTimeStamp_;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            private set {
                lastDrawnTimeStamp_ = value;
                if (PropertyChanged != null) {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("LastDrawnTimeStamp"));
                }
            }
        }
        /// <summary>
        /// Starts true, so it reads as moved before any mouse-move event has arrived.
        /// </summary>
        public bool MouseMoved { get; private set; } = true;
        public ScanViewAxControl() {
            InitializeComponent();
            // InitializeComponent must run first, because it creates axScanViewer1 before the
            // handlers below are attached.
            axScanViewer1.IsWPF = true;
            MouseDown += ScanViewAxControl_MouseDown;
            axScanViewer1.MouseMoveEvent += AxScanViewer1_MouseMoveEvent;
            axScanViewer1.MouseRUp += AxScanViewer1_MouseRUp;
            axScanViewer1.ScanClick += AxScanViewer1_ScanClick;
            axScanViewer1.ItemLClick += AxScanViewer1_ItemLClick;
            axScanViewer1.ItemRClick += AxScanViewer1_ItemRClick;
        }

        private void AxScanViewer1_ItemRClick(object sender, _IScanViewerEvents_ItemRClickEvent e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private void AxScanViewer1_ItemLClick(object sender, _IScanViewerEvents_ItemLClickEvent e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private void AxScanViewer1_MouseRUp(object sender, _IScanViewerEvents_MouseRUpEvent e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private void AxScanViewer1_ScanClick(object sender, _IScanViewerEvents_ScanClickEvent e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private void AxScanViewer1_MouseMoveEvent(object sender, _IScanViewerEvents_MouseMoveEvent e) {
            // Two events at (40, 12) in a row: the second clears MouseMoved and returns without
            // touching the timestamp or the stored event.
            if (lastMouseMoveEvent_ != null && e.xVal == lastMouseMoveEvent_.xVal && e.yVal == lastMouseMoveEvent_.yVal) {
                MouseMoved = false;
                return;
            }
            MouseMoved = true;
            lastMouseMoveEvent_ = e;
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private void ScanViewAxControl_MouseDown(object sender, MouseEventArgs e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (e.Button == MouseButtons.Left) {
                // The wrapper's coordinates are passed unchanged; the viewer fills the control
                // from (0, 0), so they line up with the viewer's own.
                axScanViewer1.SetMouseLeftDown(e.X, e.Y, ModifierKeys.HasFlag(Keys.Shift), ModifierKeys.HasFlag(Keys.Control));
            }
        }
        public void ProgrammaticClick(MouseEventArgs e) {
            axScanViewer1.Capture = true;
            axScanViewer1.Focus();
            axScanViewer1.SetControlFocus();
            // Raises the wrapper's MouseDown, which runs ScanViewAxControl_MouseDown, so a
            // left-button e is forwarded to the viewer after capture and focus are set.
            base.OnMouseDown(e);
        }
        protected override void OnPaint(PaintEventArgs e) {
            LastDrawnTimeStamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OcxState is restored from the resources before EndInit, and Dock Fill overrides the
        /// 150x150 size.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScanViewAxControl));
            axScanViewer1 = new AxScanViewer();
            ((ISupportInitialize)axScanViewer1).BeginInit();
            SuspendLayout();
            axScanViewer1.Dock = DockStyle.Fill;
            axScanViewer1.Enabled = true;
            axScanViewer1.Location = new Point(0, 0);
            axScanViewer1.Name = "axScanViewer1";
            axScanViewer1.OcxState = (AxHost.State)resources.GetObject("axScanViewer1.OcxState");
            axScanViewer1.Size = new Size(150, 150);
            axScanViewer1.TabIndex = 0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(axScanViewer1);
            Name = "ScanViewAxControl";
            ((ISupportInitialize)axScanViewer1).EndInit();
            ResumeLayout(false);
        }
    }
}

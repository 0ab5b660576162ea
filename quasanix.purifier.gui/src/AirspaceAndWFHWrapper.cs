/*
 * Keeps a WindowsFormsHost, the AirspaceDecorator that wraps it and the docking LayoutPanel that
 * displays one of them, and switches the panel's content between the decorator and a static Image
 * snapshot. ReplaceWithStaticImage captures the hosted control into an Image, puts it in the panel
 * and turns redirection off. RestoreWFH builds the decorator the first time it is called, loading
 * remote-desktop redraw settings into AsdGlobals, and puts the decorator back. Both methods read
 * parentLayoutPanel_.Content before anything else, so the panel must be set first; within this
 * class only EnableRemoteDesktopMode sets it. Activation and resize of the panel reach the empty
 * DoGotFocus and DoLostFocus hooks that subclasses override.
 */
using System;
using DevExpress.Xpf.Layout.Core;
using Microsoft.DwayneNeed.Interop;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Abstract base class for datastructures that hold the various controls that are affected by
    /// airspace issues.
    /// </summary>
    public abstract class AirspaceAndWFHWrapper : quasanix.purifier_api.Utils.DynamicFields, WinFormsHostAirspaceAware
    {
        /// <summary>
        /// Created lazily by RestoreWFH with wfh_ as its content; it is reused on every later call.
        /// </summary>
        protected AirspaceDecorator asd_;
        protected System.Windows.Forms.Integration.WindowsFormsHost wfh_;
        protected DevExpress.Xpf.Docking.LayoutPanel parentLayoutPanel_;

        protected bool bRemoteDesktopMode_;
        /// <summary>
        /// Snapshot shown in the panel instead of asd_ between ReplaceWithStaticImage and
        /// RestoreWFH.
        /// </summary>
        protected System.Windows.Controls.Image airspaceImage_;
        protected System.Threading.Thread t;
        public System.Windows.Forms.Integration.WindowsFormsHost WFH
        {
            get { return wfh_; }
        }
        public DevExpress.Xpf.Docking.LayoutPanel LayoutPanel
        {
            get { return parentLayoutPanel_; }
        }

        public virtual void SetActive(bool bActive)
        {
            // Writes only on a real change, so asking for the current state leaves the panel
            // untouched.
            if (LayoutPanel.IsActive != bActive)
            {
                LayoutPanel.IsActive = bActive;
            }
        }

        public virtual void EnableRemoteDesktopMode(bool enable, DevExpress.Xpf.Docking.LayoutPanel parent)
        {
            bRemoteDesktopMode_ = enable;
            parentLayoutPanel_ = parent;
        }

        /// <summary>
        /// / Explicitly redraw the winforms control.
        /// </summary>
        public void DoWinformsRedraw()
        {
            // Control.Update repaints the invalidated areas of the hosted child synchronously; it
            // does nothing when the host or its child is missing.
            if (wfh_ != null && wfh_.Child != null)
                wfh_.Child.Update();
        }

        /// <summary>
        /// Treats a size change like a focus gain, so subclasses refresh through the same
        /// DoGotFocus path.
        /// </summary>
        private void parentLayoutPanel__SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            DoGotFocus();
        }
        /// <summary>
        /// Used to substitute the airspace decorator with a static image to allow resizing of dcoking panels. Usually used with
        /// Scan View control
        /// </summary>
        public virtual void ReplaceWithStaticImage()
        {
            // Acts only while the decorator is what the panel shows, so a second call after the
            // swap finds the image and does nothing.
            if(this.parentLayoutPanel_.Content == asd_)
            {
                if(airspaceImage_ != null)
                {
                    airspaceImage_ = null;
                }
                // Both are refreshed before capture so the snapshot holds the control's current
                // drawing rather than a stale frame.
                asd_.RequestRefresh();
                wfh_.Child.Refresh();
                airspaceImage_ = new System.Windows.Controls.Image();
                // The image matches the hosted control's client area; for example, an 800 by 600
                // client gives an 800 by 600 image.
                airspaceImage_.Height = wfh_.Child.ClientRectangle.Height;
                airspaceImage_.Width = wfh_.Child.ClientRectangle.Width;
                airspaceImage_.Source = wfh_.GetScreenInt();
                if(parentLayoutPanel_ != null)
                {
                    this.parentLayoutPanel_.Content = airspaceImage_;
                    airspaceImage_.Visibility = System.Windows.Visibility.Visible;
                }

                // Channel 9 suggested that it can be helpful to explicitly collect garbage here.
                asd_.RedirectionVisibility = RedirectionVisibility.RedirectionOff;
                GC.Collect();
            }
        }
        public virtual void RestoreWFH()
        {
            if(this.asd_ == null)
            {
                // First call only: wrap wfh_ in a new decorator that redirects both input and
                // output natively.
                asd_ = new AirspaceDecorator();
                asd_.AirspaceMode = AirspaceMode.Native;
                asd_.IsOutputRedirectionEnabled = true;
                asd_.IsInputRedirectionEnabled = true;
                // Output is visible only in a remote session whose airspace mode is None; in every
                // other case it is hidden.
                asd_.RedirectionVisibility = (PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.None) ? 
                    RedirectionVisibility.RedirectionVisible : RedirectionVisibility.RedirectionHidden;
                // A 30 ms period gives about 33 redirection updates per second (1000 / 30).
                asd_.OutputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                asd_.InputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                asd_.Content = wfh_;
                // Any exception from the settings reads is swallowed; globals assigned before the
                // failing read keep their new values, and the rest keep their old ones.
                try
                {
                    AsdGlobals.IsRDPRedrawMitigationEnabled = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetBoolValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPRedrawMitigationEnabled);
                    AsdGlobals.RDPMouseNotOverInputRedirectionPeriod = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetDoubleValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPMouseNotOverInputRedirectionPeriod, 500);
                    AsdGlobals.RDPMouseNotOverOutputRedirectionPeriod = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetDoubleValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPMouseNotOverOutputRedirectionPeriod, 500);
                    AsdGlobals.RDPMouseOverInputRedirectionPeriod = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetDoubleValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPMouseOverInputRedirectionPeriod, 30);
                    AsdGlobals.RDPMouseOverOutputRedirectionPeriod = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetDoubleValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPMouseOverOutputRedirectionPeriod, 75);
                    AsdGlobals.RDPRedrawSuppressionThresholdInSeconds = quasanix.purifier_api.internalclasses.PurifierSettings.GetDefaultSettings().GetDoubleValue(quasanix.purifier_api.internalclasses.PurifierSettings.SettingsNames_e.RDPRedrawSuppressionThresholdInSeconds, 2);
                }
                catch { }
            }
            else
            {
                // Re-evaluated on every later call, so a change in remote-session state takes
                // effect when the panel is restored.
                asd_.RedirectionVisibility = (PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.None) ?
                    RedirectionVisibility.RedirectionVisible : RedirectionVisibility.RedirectionHidden;
            }
            // Reinstates the decorator whenever the panel shows anything else, usually the
            // snapshot, and resets its mode to Native first.
            if(this.parentLayoutPanel_.Content != asd_)
            {
                this.asd_.AirspaceMode = AirspaceMode.Native;
                if(parentLayoutPanel_ != null)
                {
                    parentLayoutPanel_.Content = asd_;
                }
            }
            // Drops the snapshot reference once the decorator is back in place.
            if(airspaceImage_ != null)
            {
                airspaceImage_ = null;
            }
        }
        virtual public void DoGotFocus()
        {

        }
        virtual public void DoLostFocus()
        {

        }

        /// <summary>
        /// Called when we detect that the user has de-selected the WindowsHostForm before it has been closed.
        /// </summary>
        virtual public void DoDelayedLostFocus(int millisecondsDelay)
        {
            // The delay argument is ignored here; the base version loses focus immediately.
            DoLostFocus();
        }

        private void parentPanel__IsActiveChanged(object sender, System.EventArgs e)
        {
            // A null panel counts as inactive, so DoLostFocus runs in that case.
            if (parentLayoutPanel_ != null && parentLayoutPanel_.IsActive == true)
            {
                this.DoGotFocus();
            }
            else
            {
                this.DoLostFocus();
            }
        }

    }
}

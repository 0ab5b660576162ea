/*
 * Keeps a docking log panel, its show-log menu check item and the log text in step. The
 * constructor takes the panel and menu from the application window. initialise sets the caption,
 * subscribes to the menu and enabled events, and adds notifiers on the panel's closed state, its
 * visibility and the log text box; it then opens the panel if the menu starts checked. Menu
 * changes call showLogWindow or hideLogWindow, which record or restore whether the panel was
 * docked. Closing the panel clears the log and unchecks the menu. Dispose detaches the notifiers.
 */
namespace quasanix.purifier.gui.Utilities
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.Layout.Core;

    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier_api.Utils;

    public class LogPanelBindingHelper : IDisposable
    {
        private LogPanel log_;
        private LayoutPanel panel_;
        private Visibility panelVisibility_;
        private BarCheckItem dxMenuShowLog_;
        private PropertyChangeNotifier panelClosedNotifier_;
        /// <summary>
        /// Whether the panel sat in a group other than a FloatGroup when last hidden or closed;
        /// showLogWindow uses it to dock or float the panel again. Starts true.
        /// </summary>
        private bool docked_;
        private PropertyChangeNotifier panelVisibilityNotifier_;
        private long logTextLength_;
        private PropertyChangeNotifier logTextNotifier_;
        /// <summary>
        /// Copied in by the closed notifier and read by IsLogPanelVisible.
        /// </summary>
        private LockableValue<bool> isClosed_ = new LockableValue<bool>(false);
        /// <summary>
        /// Set just before the closed handler unchecks the menu, so the next CheckedChanged is
        /// skipped once instead of running hideLogWindow.
        /// </summary>
        private bool ignoreIsChecked_;

        private IPurifierGUIApplication window_
        {
            get;
            set;

        }

        public string LogPanelCaption
        {
            get
            {
                return Purifier.IDS_LOG;
            }
        }

        public bool IsLogPanelVisible
        {
            // Built from values cached by the closed and visibility notifiers rather than read
            // from the panel itself.
            get
            {
                return
                    panel_ != null &&
                        !isClosed_.Value &&
                        panelVisibility_ != Visibility.Hidden;
            }
        }

        public bool IsPanelEnabled
        {
            get;
            set;
        }

        public long LogTextLength
        {
            get
            {
                return logTextLength_;
            }
        }

        /// <summary>
        /// window.PaneLog must not be null, because its visibility and enabled state are read at
        /// once.
        /// </summary>
        public LogPanelBindingHelper(IPurifierGUIApplication window, LogPanel logPanel)
        {
            window_ = window;
            log_ = logPanel;

            panel_ = window_.PaneLog;
            panelVisibility_ = panel_.Visibility;
            dxMenuShowLog_ = window_.MenuShowLog;
            docked_ = true;
            IsPanelEnabled = panel_.IsEnabled;

            initialise();
        }

        private void initialise()
        {
            // Gives the log panel a reference back to this helper.
            log_.Helper = this;

            if (dxMenuShowLog_ != null)
            {
                dxMenuShowLog_.CheckedChanged += dxMenuShowLog__CheckedChanged;
            }

            panel_.Caption = LogPanelCaption;
            panel_.IsEnabledChanged += panel__IsEnabledChanged;

            panelClosedNotifier_ = new PropertyChangeNotifier(panel_, BaseLayoutItem.IsClosedProperty);
            panelClosedNotifier_.ValueChanged += panelClosedNotifier__ValueChanged;

            panelVisibilityNotifier_ = new PropertyChangeNotifier(panel_, LayoutPanel.VisibilityProperty);
            panelVisibilityNotifier_.ValueChanged += panelVisibilityNotifier__ValueChanged;

            logTextNotifier_ = new PropertyChangeNotifier(log_.logText_, TextBox.TextProperty);
            logTextNotifier_.ValueChanged += logTextNotifier__ValueChanged;

            // Matches the panel to a menu that is already checked when the helper is created,
            // because the CheckedChanged handler only reacts to later changes.
            if (dxMenuShowLog_ != null && dxMenuShowLog_.IsChecked.HasValue && dxMenuShowLog_.IsChecked.Value)
            {
                showLogWindow();
            }
        }

        private void logTextNotifier__ValueChanged(object sender, EventArgs e)
        {
            // Reads the length from the text box itself, so LogTextLength follows the box's
            // current text.
            logTextLength_ = log_.logText_.Text.Length;
        }

        private void panelVisibilityNotifier__ValueChanged(object sender, EventArgs e)
        {
            panelVisibility_ = panel_.Visibility;
        }

        private void panel__IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsPanelEnabled = panel_.IsEnabled;
            if (IsPanelEnabled)
            {
                // When the panel becomes enabled, an empty entry is added on the UI thread.
                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                    log_.AddLogEntry("");
                });
            }
        }

        void dxMenuShowLog__CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if (ignoreIsChecked_)
            {
                ignoreIsChecked_ = false;
                return;
            }

            // Only a handler that finds the event unhandled acts on it, and marking it handled
            // stops a second pass. A null IsChecked does nothing.
            if (e.Handled == false)
            {
                e.Handled = true;

                if (dxMenuShowLog_.IsChecked.HasValue)
                {
                    if (dxMenuShowLog_.IsChecked.Value)
                    {
                        showLogWindow();
                    }
                    else
                    {
                        hideLogWindow();
                    }
                }
            }
        }

        private void hideLogWindow()
        {
            // docked_ is updated before an open, shown panel is collapsed, and also for a closed
            // panel. An open panel that is already Hidden keeps its earlier docked_ value.
            if (panel_.IsClosed == false)
            {
                if (panel_.Visibility != Visibility.Hidden)
                {
                    if (panel_.Parent == null || panel_.Parent is FloatGroup)
                    {
                        docked_ = false;
                    }
                    else
                    {
                        docked_ = true;
                    }

                    panel_.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (panel_.Parent == null || panel_.Parent is FloatGroup)
                {
                    docked_ = false;
                }
                else
                {
                    docked_ = true;
                }
            }

            // The log text is cleared on every hide; showLogWindow reloads it from the log file.
            log_.ClearLog();
        }

        private void showLogWindow()
        {
            // Does nothing when the panel is already open and visible, so repeated show requests
            // do not reread the log file.
            if (panel_.Visibility == Visibility.Hidden ||
                        panel_.Visibility == Visibility.Collapsed ||
                        panel_.IsClosed)
            {
                if (panel_.IsClosed)
                {
                    panel_.Closed = false;
                }

                if (docked_)
                {
                    // A docked panel that was moved into an auto-hide group is docked back at the
                    // bottom of the MDI layout group. A panel with no parent floats again if it
                    // was floating before.
                    if (panel_.Parent != null && panel_.Parent is AutoHideGroup)
                    {
                        window_.DockLayoutManager.DockController.Dock(panel_, window_.MdiLayoutGroup, DockType.Bottom);
                    }
                }
                else
                {
                    if (panel_.Parent == null)
                    {
                        window_.DockLayoutManager.DockController.Float(panel_);
                    }
                }

                // The wait helpers are disposed when the block ends, even if reading the log file
                // throws.
                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    using (new WaitCursor())
                    {
                        panel_.Visibility = Visibility.Visible;
                        log_.ReadLogFile();
                    }
                }
            }
        }

        private void panelClosedNotifier__ValueChanged(object sender, EventArgs e)
        {
            // The closed state is mirrored first, so IsLogPanelVisible reflects the close before
            // the log is cleared and the menu updated.
            isClosed_.Value = panel_.IsClosed;
            if (panel_.IsClosed)
            {
                log_.ClearLog();
            }

            if (panel_.IsClosed && dxMenuShowLog_ != null && dxMenuShowLog_.IsChecked == true)
            {
                // The flag makes the CheckedChanged caused by the next line return early, so
                // hideLogWindow does not run again for a panel that is already closed.
                ignoreIsChecked_ = true;
                dxMenuShowLog_.IsChecked = false;
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup happens only when disposing is true. Each notifier is unsubscribed and then
        /// disposed, and the null checks cover notifiers that were never created.
        /// </summary>
        protected  virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (panelClosedNotifier_ != null)
                {
                    panelClosedNotifier_.ValueChanged -= panelClosedNotifier__ValueChanged;
                    panelClosedNotifier_.Dispose();
                }

                if (panelVisibilityNotifier_ != null)
                {
                    panelVisibilityNotifier_.ValueChanged -= panelVisibilityNotifier__ValueChanged;
                    panelVisibilityNotifier_.Dispose();
                }

                if (logTextNotifier_ != null)
                {
                    logTextNotifier_.ValueChanged -= logTextNotifier__ValueChanged;
                    logTextNotifier_.Dispose();
                }
            }
        }
    }
}

/*
 * Shows a wait cursor from construction until Dispose, and PauseWait and UnpauseWait temporarily
 * restore or reapply it in between. Without an application only Mouse.OverrideCursor is changed.
 * With one, the main window's cursor is also set, and its previous cursor is remembered and put
 * back. Mouse can only be touched on the UI or an STA thread, so each public call runs its *STA
 * worker directly, marshals it to the application's UI thread, or starts a dedicated STA thread.
 * After Dispose, every public method returns at once.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// Intended for a using block around long-running work, since the cursor is set in the
    /// constructor and restored in Dispose.
    /// </summary>
    internal class WaitCursor : IDisposable
    {
        /// <summary>
        /// Null selects the override-only mode, and it also decides which thread route each public
        /// method takes.
        /// </summary>
        private IPurifierGUIApplication application_;
        /// <summary>
        /// Captured in initialiseSTA. It is written back to the main window only in application
        /// mode. In the other mode the restore steps set the override to null instead.
        /// </summary>
        private System.Windows.Input.Cursor previousCursor_;
        /// <summary>
        /// Set at the end of Dispose. Later Dispose, PauseWait and UnpauseWait calls return without
        /// doing anything.
        /// </summary>
        private bool disposed_ = false;

        /// <summary>
        ///     Initializes a new WaitCursor instance which can be disposed on any thread
        /// </summary>
        public WaitCursor()
        {
            // Off the UI thread, the setup runs on a new STA thread, and Join makes the
            // constructor wait until the cursor is set.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA && GUIUtils.IsUIThread)
            {
                initialiseSTA(false);
            }
            else
            {
                //can't call InvokeMouseMethod on in-process thread as it interacts with the UI

                ThreadBase thread = new RunOnThread<bool>(initialiseSTA, false);
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
        }

        /// <summary>
        ///     Initializes a new WaitCursor instance which can be disposed on any thread
        /// </summary>
        /// <param name="application"> the application whose UI thread is used</param>
        public WaitCursor(IPurifierGUIApplication application)
        {
            application_ = application;

            // With an application, any non-UI caller is marshalled to that application's UI thread
            // instead of a new thread.
            if (GUIUtils.IsUIThread)
            {
                initialiseSTA(false);
            }
            else
            {
                RunOnUIThread<bool>.Run(application_, new UIMethod<bool>(initialiseSTA), false);
            }
        }

        public void PauseWait()
        {
            if (disposed_)
            {
                return;
            }

            // Unlike the constructor, any STA thread is taken as a valid caller here when no application is given.
            if (GUIUtils.IsUIThread || (application_ == null && System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA))
            {
                pauseWaitSTA();
            }
            else if (application_ != null)
            {
                RunOnUIThread<bool>.Run(application_, new UIMethod<bool>(pauseWaitSTA));
            }
            else
            {
                //can't call InvokeMouseMethod on in-process thread as it interacts with the UI
                ThreadBase thread = new RunOnThread<bool>(pauseWaitSTA);
                // This thread is started but not joined, so PauseWait can return before the cursor
                // changes.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
            }
        }

        public void UnpauseWait()
        {
            if (disposed_)
            {
                return;
            }

            if (GUIUtils.IsUIThread || (application_ == null && System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA))
            {
                unpauseWaitSTA();
            }
            else if (application_ != null)
            {
                RunOnUIThread<bool>.Run(application_, new UIMethod<bool>(unpauseWaitSTA));
            }
            else
            {
                //can't call InvokeMouseMethod on in-process thread as it interacts with the UI
                ThreadBase thread = new RunOnThread<bool>(unpauseWaitSTA);
                // As in PauseWait, the thread is not joined, so the cursor may change after
                // UnpauseWait returns.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
            }
        }

        private bool initialiseSTA(params object[] args)
        {
            // Off a UI or STA thread this does nothing and still returns true, so previousCursor_
            // stays unset.
            if (GUIUtils.IsUIThread || System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                //can only access System.Windows.Input.Mouse when on correct thread
                bool leave_cursor = (bool)args[0];
                previousCursor_ = application_ == null ? Mouse.OverrideCursor : application_.ApplicationMainWindow.Cursor;

                if (!leave_cursor)
                {
                    if (application_ == null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                    else
                    {
                        application_.ApplicationMainWindow.Cursor = Cursors.Wait;
                        // The override is set to the window's new cursor, so the wait cursor also
                        // shows outside the main window.
                        Mouse.OverrideCursor = application_.ApplicationMainWindow.Cursor;
                    }
                }
            }

            return true;
        }

        private bool pauseWaitSTA(params object[] args)
        {
            if (GUIUtils.IsUIThread || System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                if (application_ != null)
                {
                    // Pausing puts back the window cursor saved at construction and clears the
                    // override, which is the same state Dispose leaves.
                    application_.ApplicationMainWindow.Cursor = previousCursor_;
                }

                Mouse.OverrideCursor = null;
            }

            return true;
        }

        /// <summary>
        /// Reapplies the wait cursor in the same way as initialiseSTA, but leaves previousCursor_
        /// unchanged, so the original cursor is still restored on Dispose.
        /// </summary>
        private bool unpauseWaitSTA(params object[] args)
        {
            if (GUIUtils.IsUIThread || System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                if (application_ == null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    application_.ApplicationMainWindow.Cursor = Cursors.Wait;
                    Mouse.OverrideCursor = application_.ApplicationMainWindow.Cursor;
                }
            }

            return true;
        }

        private bool disposeSTA(params object[] args)
        {
            if (GUIUtils.IsUIThread || System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                //can only access System.Windows.Input.Mouse when on correct thread
                if (application_ != null)
                {
                    application_.ApplicationMainWindow.Cursor = previousCursor_;
                }

                Mouse.OverrideCursor = null;

                return true;
            }
            else
            {
                // Off an STA thread this returns false without touching the cursor. Dispose does
                // not check the result.
                return false;
            }
        }

        public void Dispose()
        {
            if (disposed_)
            {
                return;
            }

            // The condition matches PauseWait's, so in application mode only the real UI thread
            // disposes directly.
            if (GUIUtils.IsUIThread || (application_ == null && System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA))
            {
                disposeSTA();
            }
            else
            {
                if (application_ != null)
                {
                    RunOnUIThread<bool>.Run(application_, new UIMethod<bool>(disposeSTA));
                }
                else
                {
                    //can't call InvokeMouseMethod on in-process thread as it interacts with the UI
                    ThreadBase thread = new RunOnThread<bool>(disposeSTA);
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                    // Unlike PauseWait, the fallback thread is joined, so the cursor is restored
                    // before Dispose returns.
                    thread.Join();
                }
            }

            // Set on every path, including when the marshalled or threaded call did not change the
            // cursor.
            disposed_ = true;
        }
    }
}

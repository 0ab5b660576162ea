/*
 * Holds the application's IsBusy flag at true for as long as any instance is alive; it is meant to
 * be used in a using block. The constructor sets the flag and subscribes to property changes.
 * While subscribed, any change to IsBusy is answered by setting it back to true, and Dispose
 * removes the subscription before clearing the flag.
 */
using System;
using System.ComponentModel;
using quasanix.purifier.gui.settings;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// Resets the internal state to allow multiple BusyLocks to manage the application's IsBusy property.
    /// </summary>
    class ApplicationBusyLock : IDisposable
    {
        #region Fields
        private IPurifierGUIApplication application_ = null;
        #endregion

        #region Properties
        #endregion

        #region Constructor
        /// <summary>
        /// This form uses the globally configured application. If the application is null, the lock
        /// has no effect.
        /// </summary>
        internal ApplicationBusyLock()
        {
            application_ = PurifierGUISettings.PurifierApplication;
            initialise();
        }

        internal ApplicationBusyLock(IPurifierGUIApplication application)
        {
            application_ = application;
            initialise();
        }

        private void initialise()
        {
            if (application_ != null)
            {
                application_.IsBusy = true;
                application_.PropertyChanged +=
                     new PropertyChangedEventHandler(application__PropertyChanged);
            }
        }

        /// <summary>
        /// With two locks alive, disposing one sets IsBusy to false. The other lock's handler sees
        /// that change and sets it back to true, so the flag only stays false once the last lock is
        /// disposed.
        /// </summary>
        private void application__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                application_.IsBusy = true;
            }
        }
        #endregion

        #region Public Methods
        #endregion

        #region Private Methods
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && application_ != null)
                {
                    // The subscription must be removed first; otherwise this lock's own handler
                    // would reset IsBusy to true straight away. A new delegate for the same method
                    // and instance removes the earlier subscription.
                    application_.PropertyChanged -=
                        new PropertyChangedEventHandler(application__PropertyChanged);
                    application_.IsBusy = false;
                }

                // Because of this flag, later Dispose calls do nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}

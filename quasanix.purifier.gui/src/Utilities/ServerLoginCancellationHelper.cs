/*
 * Lets the Escape key cancel a server connection tracked by a cancellation token. Assigning Token
 * subscribes the helper to the application's key events and to the token's property changes. While
 * the token reports IsConnecting, the main status bar shows a cancel hint naming the server, and
 * Escape sets IsCancelRequested. Dispose removes both subscriptions and resets the token.
 */
using quasanix.purifier_api.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.distillerdata;
using System.ComponentModel;

namespace quasanix.purifier.gui.Utilities
{
    internal class ServerLoginCancellationHelper : IDisposable
    {
        ServerLoginCancellationToken token_;
        /// <summary>
        /// The getter creates a token when none is held, for example after construction with a null
        /// token. The setter subscribes only when the value actually changes, so assigning the same
        /// token again adds no second set of handlers.
        /// </summary>
        internal ServerLoginCancellationToken Token {

            get
            {
                if (token_ == null)
                {
                    Token = new ServerLoginCancellationToken();
                }
                return token_;
            }

            private set
            {
                if (token_ != value)
                {
                    token_ = value;
                    addEventDelegates();
                }
            }

        }

        internal ServerLoginCancellationHelper()
        {
            Token = new ServerLoginCancellationToken();
        }

        /// <summary>
        /// Uses the server's own token instead of making a new one.
        /// </summary>
        internal ServerLoginCancellationHelper(MascotServer server)
        {
            Token = server.LoginCancellationToken;
        }

        internal ServerLoginCancellationHelper(ServerLoginCancellationToken token)
        {
            Token = token;
        }

        private void addEventDelegates()
        {
            (Application.Current as App).KeyEventHandler += escapeKeyHandler;
            Token.PropertyChanged += token_PropertyChanged;
        }

        private void token_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cancel hint is shown while connecting and cleared as soon as connecting ends.
            // Both updates go through InvokeOnUIThread.
            if (e.PropertyName == "IsConnecting")
            {
                if (Token.IsConnecting)
                {
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(delegate
                        {
                            PurifierGUISettings.PurifierApplication.MainStatusBarText = String.Format(Purifier.IDS_ESC_CANCEL, Token.Server); ;
                        }
                        );
                }
                else
                {
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(delegate
                    {
                        PurifierGUISettings.PurifierApplication.MainStatusBarText = String.Empty;
                    }
                      );
                }
            }
        }

        /// <summary>
        /// Only Escape requests cancellation; other keys pass through unhandled.
        /// </summary>
        private void escapeKeyHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Token.IsCancelRequested = true;
                e.Handled = true; // stop processing this
            }
        }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Handlers are removed and the token reset only on the first call made with disposing
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    (Application.Current as App).KeyEventHandler -= escapeKeyHandler;
                    Token.PropertyChanged-= token_PropertyChanged;
                    Token.Reset();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }
}

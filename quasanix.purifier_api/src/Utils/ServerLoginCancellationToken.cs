using System.ComponentModel;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Shared between a search server login and the user interface: the login sets IsConnecting
    /// and Server while it is trying, and the user can ask for the attempt to stop through
    /// IsCancelRequested.
    /// </summary>
    public class ServerLoginCancellationToken : INotifyPropertyChanged
    {
        private bool isCancelRequested_;
        private bool isConnecting_;
        private string server_;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCancelRequested
        {
            get { return isCancelRequested_; }
            set
            {
                if (isCancelRequested_ != value)
                {
                    isCancelRequested_ = value;
                    raisePropertyChanged("IsCancelRequested");
                }
            }
        }

        public bool IsConnecting
        {
            get { return isConnecting_; }
            set
            {
                if (isConnecting_ != value)
                {
                    isConnecting_ = value;
                    raisePropertyChanged("IsConnecting");
                }
            }
        }

        public string Server
        {
            get { return server_; }
            set
            {
                if (server_ != value)
                {
                    server_ = value;
                    raisePropertyChanged("Server");
                }
            }
        }

        /// <summary>Clears the cancel request and the connecting state.</summary>
        public void Reset()
        {
            IsCancelRequested = false;
            IsConnecting = false;
        }

        private void raisePropertyChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}

namespace quasanix.purifier.gui.Dialogs
{
    using quasanix.purifier.gui.resources;
    using quasanix.purifier_api;
    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.settings;
    using PurifierApiExtensionMethods;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows.Markup;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for AuthenticationDlg.xaml
    /// </summary>
    public partial class AuthenticationDlg : Window, INotifyPropertyChanged
    {
        #region Fields (5) 

        private PasswordType_e pwType_;
        private MascotServer server_;
        private string username_;
        private string password_;
        private bool save_;

        #endregion Fields 

        #region Properties (10) 

        /// <summary>
        /// Gets the title of the dialog based on <see cref="AuthenticationDlg.pwType_"/>.
        /// </summary>
        /// <value>The title of the dialog.</value>
        public string DlgTitle
        {
            get
            {
                if (this.pwType_ == PasswordType_e.HTTPPASSWORD)
                    return Purifier.TXT_DLG_WEB_AUTHENTICATION;
                else if (this.pwType_ == PasswordType_e.HTTPPROXYPASSWORD)
                    return Purifier.TXT_DLG_PROXY_AUTHENTICATION;
                else if (this.pwType_ == PasswordType_e.PASSWORD)
                    return string.Format(Purifier.TXT_DLG_MASCOT_LOGIN_HEADER, this.server_.Host);

                // Any other password type gives an empty title.
                return string.Empty;
            }
        }

        public string TopLabelText
        {
            get
            {
                // The server URL is shown only for web and proxy prompts; the search-server login
                // names the host in the title instead.
                if (this.pwType_ == PasswordType_e.PASSWORD)
                    return string.Empty;
                return this.server_.URL;
            }
        }

        public string UsernameLabel
        {
            get { return Purifier.TXT_USER_NAME; }
        }

        public string PasswordLabel
        {
            get { return Purifier.TXT_PASSWORD; }
        }

        public string SavePasswordLabel
        {
            get { return Purifier.TXT_SAVE_USERNAME_AND_PASSWORD; }
        }

        public string OkLabelText
        {
            get
            {
                if (this.pwType_ == PasswordType_e.PASSWORD)
                    return Purifier.TXT_LOGIN;
                return Purifier.TXT_OK;
            }
        }

        public string CancelLabelText
        {
            get { return Purifier.TXT_CANCEL; }
        }

        public Visibility LabelVisibility
        {
            get
            {
                if (this.pwType_ == PasswordType_e.PASSWORD)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string Username
        {
            get { return this.username_; }
            set
            {
                if (this.username_ != value)
                {
                    this.username_ = value;
                    this.raisePropertyChanged();
                }
            }
        }

        public string Password
        {
            // Never returns null, so callers and the PasswordBox always get a string even before
            // any password is set.
            get { return this.password_ == null ? string.Empty : this.password_; }
            set
            {
                if (this.password_ != value)
                {
                    this.password_ = value;
                    this.raisePropertyChanged();
                }
            }
        }

        public bool IsSavePassword
        {
            get { return this.save_; }
            set
            {
                if (this.save_ != value)
                {
                    this.save_ = value;
                    this.raisePropertyChanged();
                }
            }
        }

        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationDlg"/> class.
        /// </summary>
        /// <param name="pwType">Type of the pw.</param>
        /// <param name="server">The server.</param>
        public AuthenticationDlg( PasswordType_e pwType, MascotServer server )
        {
            this.pwType_ = pwType;
            this.server_ = server;

            InitializeComponent();

            // Need to handle this event manually as cannot use any sort of MVVM
            // data-binding for the PasswordBox as it cannot be encrypted.
            this.pbPassword_.PasswordChanged += new RoutedEventHandler( password__PasswordChanged );

            // Get previous user name and password.
            var p = PurifierPasswordManager.GetPasswordManager().GetPassword( pwType, server.ServerWithoutCGI(), "", true );
            if ( p != null )
            {
                this.Username = p.Username;
                this.Password = p.Password;
            }
            // The PasswordBox has no bindable password, so the stored value is pushed into it by
            // hand after InitializeComponent has created it.
            this.pbPassword_.Password = this.Password;
        }
        #endregion Constructors 

        #region Event Handlers (3) 

        /// <summary>
        /// Handles the PasswordChanged event of the password_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void password__PasswordChanged( object sender, RoutedEventArgs e )
        {
            this.Password = this.pbPassword_.Password;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="property">The property.</param>
        private void raisePropertyChanged( [CallerMemberName] string property = "" )
        {
            if ( this.PropertyChanged != null )
                this.PropertyChanged( this, new PropertyChangedEventArgs( property ) );
        }

        /// <summary>
        /// Handles the Click event of the ok_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ok__Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes the dialog once this handler returns; the stored
            // credentials are still updated first.
            this.DialogResult = true;

            // Any earlier entry for this server is dropped first, so clearing the user name and
            // pressing OK leaves no stored credentials behind.
            PurifierPasswordManager.GetPasswordManager().RemovePassword( this.pwType_, this.server_.ServerWithoutCGI() );

            // The username isn't null or whitespace.
            if ( this.Username.IsNullOrWhiteSpace() == false )
            {
                // Update the GUI password.
                if ( this.pwType_ == PasswordType_e.PASSWORD )
                {
                    server_.Username = Username;
                    this.server_.SetPassword(this.Password);
                }
                else
                {
                    PurifierPasswordManager.GetPasswordManager().AddPassword( this.pwType_, this.server_.ServerWithoutCGI(), this.Username, this.Password );
                }

                // The user wants to save the username and password.
                if ( this.IsSavePassword && this.pwType_ != PasswordType_e.PASSWORD )
                {
                    // The entry just added is looked up again by user name so that it is the one
                    // saved.
                    PurifierPasswordManager.GetPasswordManager().GetPassword( this.pwType_, this.server_.ServerWithoutCGI(), this.Username, true ).SaveToRegistry();
                }
            }
        }

        #endregion Event Handlers 
    }
}

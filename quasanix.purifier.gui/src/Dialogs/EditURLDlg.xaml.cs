using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using PurifierApiExtensionMethods;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for EditURLDlg.xaml
    /// </summary>
    public partial class EditURLDlg : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each constructor sets just one of these three fields. The one that is set decides the
        /// title, the info text and the clear-passwords button.
        /// </summary>
        private MascotServer server_;
        private BlastServer blastServer_;
        private MSBlastServer msblastServer_;

        /// <summary>
        /// The command object is static and shared by all instances. Each dialog adds its own
        /// binding, so the handlers run on that instance.
        /// </summary>
        public static RoutedCommand OkCommand = new RoutedCommand();

        /// <summary>
        /// Constructs a EditURLDlg class initialized by the MascotServer
        /// </summary>
        /// <param name="server"></param>
        public EditURLDlg(MascotServer server)
        {
            server_ = server;
            // URL is set before InitializeComponent, so the text box shows the server's address as
            // soon as the window is built.
            URL = server_.URL;

            InitializeComponent();

            //attach the communication commands to the dialog
            CommandBindings.Add(new CommandBinding(OkCommand, okCommand_Executed, canExecute_Ok));
            // The button gets the command in code. Its enabled state then follows canExecute_Ok.
            okButton_.Command = OkCommand;

            HelpProvider.SetHelpString(this, "Documents/External_Servers.htm");
        }

        /// <summary>
        /// Constructs a EditURLDlg class initialized by the BlastServer
        /// </summary>
        /// <param name="server"></param> 
        public EditURLDlg(BlastServer server)
        {
            blastServer_ = server;
            URL = server.Server;

            InitializeComponent();

            //attach the communication commands to the dialog
            CommandBindings.Add(new CommandBinding(OkCommand, okCommand_Executed, canExecute_Ok));
            okButton_.Command = OkCommand;

            HelpProvider.SetHelpString(this, "Documents/External_Servers.htm");
        }

        /// <summary>
        /// Constructs a EditURLDlg class initialized by the MSBlastServer
        /// </summary>
        /// <param name="server"></param>
        public EditURLDlg(MSBlastServer server)
        {
            msblastServer_ = server;
            URL = server.Server;

            InitializeComponent();

            //attach the communication commands to the dialog
            CommandBindings.Add(new CommandBinding(OkCommand, okCommand_Executed, canExecute_Ok));
            okButton_.Command = OkCommand;

            HelpProvider.SetHelpString(this, "Documents/External_Servers.htm");
        }

        /// <summary>
        /// Command Invokable when attempting to Execute the OkCommand.
        /// Can the OkCommand be executed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void canExecute_Ok(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reads the text box directly. Because URL updates on every keystroke, this matches
            // URL.
            e.CanExecute = !tbUrl_.Text.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Executed when the OkCommand is executed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void okCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This only closes the dialog with true. URL is not copied to the server object here.
            DialogResult = true;
        }


        #region Standard Localized members

        /// <summary>
        /// returns the localized string for the Header
        /// </summary>
        public string DlgTitle
        {
            get
            {
                // Blast is checked first, then MSBlast. With neither set, the Mascot text is used.
                if(blastServer_ != null)
                {
                    return Purifier.IDS_CHANGEBLASTSERVER;
                }
                if(msblastServer_ != null)
                {
                    return Purifier.IDS_CHANGEMSBLASTSERVER;
                }
                return Purifier.IDS_CHANGEMASCOTSERVER;
            }
        }
        public string InfoTxt
        {
            get
            {
                if (blastServer_ != null)
                {
                    return Purifier.IDS_CHANGEBLASTURL;
                }
                if (msblastServer_ != null)
                {
                    return Purifier.IDS_CHANGEMSBLASTURL;
                }
                return Purifier.IDS_CHANGEURL;
            }
        }

        /// <summary>
        /// returns the localized string for the Clear Passwords text button
        /// </summary>
        public string ClearPasswordsTxt
        {
            get
            {
                return Purifier.IDS_CLEARPASSWORDS;
            }
        }

        /// <summary>
        /// returns the localized string for the Ok text button
        /// </summary>
        public string OkTxt
        {
            get
            {
                return Purifier.TXT_OK;
            }
        }

        /// <summary>
        /// returns the localized string for the Cancel text button
        /// </summary>
        public string CancelTxt
        {
            get
            {
                return Purifier.TXT_CANCEL;
            }
        }
        private void butClearPasswords__Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Information shown and modified via the dlg
        /// </summary>
        public string URL
        {
            get
            {
                return url_;
            }
            set
            {
                if (url_ != value)
                {
                    url_ = value;

                    raisePropertyChanged();
                }
            }
        }

        private string url_;


        /// <summary>
        /// Returns the visibility of the button based on the server
        /// </summary>
        public Visibility ClearPasswordsVisibility
        {
            get
            {
                // The button is only shown for Mascot servers.
                if (server_ != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns whether the button is enable
        /// </summary>
        public bool IsClearPasswordsEnabled
        {
            get
            {
                // Enabled only for a Mascot server that reports passwords stored in the registry.
                return server_ != null && server_.HasRegistryPasswords();
            }
        }
        #region Events INotify events

        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}

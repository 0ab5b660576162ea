using DevExpress.Xpf.Core;
using FileDlgExtenders;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for MascotServersPanel.xaml
    /// </summary>
    public partial class MascotServersPanel : UserControl, INotifyPropertyChanged
    {
        #region Command definitions

        public static RoutedCommand AddURLCommand = new RoutedCommand();
        public static RoutedCommand EditURLCommand = new RoutedCommand();
        public static RoutedCommand RemoveURLCommand = new RoutedCommand();
        public static RoutedCommand TestServerCommand = new RoutedCommand();

        public string AddURLHeader { get { return Purifier.TXT_ADD_URL; } }
        public string EditURLHeader { get { return Purifier.TXT_EDIT_URL; } }
        public string RemoveURLHeader { get { return Purifier.TXT_REMOVE_URL; } }
        public string TestServerHeader { get { return Purifier.TXT_TEST_SERVER; } }
        public string HTTPSettingsHeader { get { return Purifier.TXT_HTTP_SETTINGS; } }
        public string MascotSecurityHeader { get { return Purifier.TXT_MASCOT_SECURITY; } }
        public string UserNameHeader { get { return Purifier.TXT_USER_NAME; } }
        public string PasswordHeader { get { return Purifier.TXT_PASSWORD; } }
        public string TimeoutHeader { get { return Purifier.TXT_TIMEOUT; } }
        public string ProxyHeader { get { return Purifier.TXT_PROXY; } }
        public string ProxyServerHeader { get { return Purifier.TXT_PROXY_SERVER; } }
        public string ProtocolHeader { get { return Purifier.TXT_PROTOCOL; } }

        #endregion

        #region Private members

        /// <summary>
        /// Private field backing the <see cref="Servers">Servers</see> property.
        /// Holds a local copy of Mascot Servers that can be restored or applied
        /// on request.
        /// </summary>
        private MascotServers servers_ = null;
        /// <summary>
        /// Private field backing the <see cref="Servers">Servers</see> property.
        /// This holds a handle to the originally loaded Mascot Servers. Keeping
        /// such a handle provides for the ability to restore current changes to
        /// what was originally loaded.
        /// </summary>
        private MascotServers originalServers_ = null;
        /// <summary>
        /// Private field backing the <see cref="SelectedServer">SelectedServer</see> property.
        ///  Tracks the currently selected MascotServer.
        /// </summary>
        private MascotServer selectedServer_ = null;
        /// <summary>
        /// A dictionary that maps local copies of <see cref="MascotServer">MascotServer</see> and
        /// their original counter parts. This is used as a form of LUT when applying changes.
        /// </summary>
        private Dictionary<MascotServer, MascotServer> mCopyToOriginal_;
        /// <summary>
        /// Private field backing <see cref="Username">Username</see> property.
        /// </summary>
        private string username_;
        /// <summary>
        /// Private field backing <see cref="Password">Password</see> property.
        /// </summary>
        private string password_;
        /// <summary>
        /// Private field backing <see cref="Timeout">Timeout</see> property.
        /// </summary>
        private Int32 timeout_;
        /// <summary>
        /// Private field backing <see cref="ProxyOptions">ProxyOptions</see> property.
        /// </summary>
        private List<Tuple<string, ms_connection_settings.PROXY_TYPE>> proxyOptions_;
        /// <summary>
        ///  Private field backing the <see cref="Proxy">Proxy</see> property.
        /// </summary>
        private Tuple<string, ms_connection_settings.PROXY_TYPE> proxy_;
        /// <summary>
        ///  Private field backing the <see cref="ProxyServer">ProxyServer</see> property.
        /// </summary>
        private string proxyServer_;
        /// <summary>
        /// Private field backing the <see cref="ProtocolOptions">ProtocolOptions</see> property.
        /// </summary>
        private List<Tuple<string, ms_connection_settings.HTTP_PROTOCOL>> protocolOptions_;
        /// <summary>
        /// Private field backing the <see cref="Protocol">Protocol</see> property.
        /// </summary>
        private Tuple<string, ms_connection_settings.HTTP_PROTOCOL> protocol_;
        #endregion

        #region Public members properties

        /// <summary>
        /// Store the MascotServers object locally. E.g. add or delete a URL.
        /// </summary>
        public MascotServers Servers
        {
            get { return servers_; }
            set
            {
                if (servers_ != value)
                {
                    originalServers_ = value;
                    // Work on a copy so that edits stay local until ApplyChanges; originalServers_
                    // keeps the loaded object so it can be updated in place later.
                    servers_ = new MascotServers(value);
                    mCopyToOriginal_ = new Dictionary<MascotServer, MascotServer>();
                    for (int i = 0; i < originalServers_.Count(); ++i)
                    {
                        // The lookup is built by position: copy at index i maps to original at
                        // index i. This assumes the copy constructor keeps the same count and
                        // order as the source.
                        mCopyToOriginal_[Servers[i]] = originalServers_[i];
                    }
                    raisePropertyChanged("Servers");
                    raisePropertyChanged("ObservableServers");
                    // Setting SelectedServer also runs msInitialise, so the panel fields are
                    // loaded from the default server of the new list.
                    SelectedServer = Servers.DefaultServer;
                }
            }
        }

        /// <summary>
        /// Wrap a list of all Mascot servers in a ObservableCollection that notifies bound ui elements of changes.
        /// </summary>
        public ObservableCollection<MascotServer> ObservableServers
        {
            get
            {
                if (Servers == null || Servers.Servers == null)
                {
                    // When there are no servers, a fresh empty collection is returned so the combo
                    // box has a non-null source.
                    return new ObservableCollection<MascotServer>();
                }
                return Servers.Servers;
            }
        }

        /// <summary>
        /// Track which of the available 'Mascot Servers' is currently selected
        /// as the default option.
        /// </summary>
        public MascotServer SelectedServer
        {
            get { return selectedServer_; }
            set
            {
                try
                {
                    if (selectedServer_ != value)
                    {
                        // If we pick a new selected server we need to store any changes made to the old one.
                        if (selectedServer_ != null)
                        {
                            // At this point selectedServer_ still points to the old server, so the
                            // edits in the panel fields are written back to it before the fields
                            // are reloaded for the new one.
                            UpdateServerValues();
                        }
                        selectedServer_ = value;
                        if (SelectedServer != null)
                        {
                            // Selecting a server also makes it the default. A selection change
                            // therefore shows up in ApplyChanges as a default server change.
                            if (Servers.DefaultServer != SelectedServer)
                            {
                                // The newly selected server becomes the default server.
                                Servers.SetDefaultServer(SelectedServer);
                            }
                        }
                        raisePropertyChanged("SelectedServer");
                        // Load the fields only after selectedServer_ has changed; otherwise they
                        // would show the previous server's values.
                        msInitialise();
                        serversCombo_.RequestRefresh();
                    }
                }
                catch (Exception ex)
                {
                    // The setter is driven by the combo box binding, so any failure is reported to
                    // the user here instead of being thrown back into WPF.
                    this.FindParentWindow().ReportException(ex, quasanix.msparser.ms_loggingmonitor.Source_e.PURIFIER);
                }
            }
        }

        /// <summary>
        /// A field that is bound to the 'Username' UI text field.
        /// </summary>
        public string Username
        {
            get { return username_; }
            set
            {
                if (username_ != value)
                {
                    username_ = value;
                    raisePropertyChanged("Username");
                }
            }
        }

        /// <summary>
        /// A field that is bound to the 'Password' UI text field.
        /// </summary>
        public string Password
        {
            get { return password_; }
            set
            {
                if (password_ != value)
                {
                    password_ = value;
                    raisePropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// A field that is bound to the 'Timeout' UI text field.
        /// </summary>
        public Int32 Timeout
        {
            get { return timeout_; }
            set
            {
                if (timeout_ != value)
                {
                    timeout_ = value;
                    raisePropertyChanged("Timeout");
                }
            }
        }

        /// <summary>
        /// Holds the user selectable Proxy options.
        /// </summary>
        public List<Tuple<string, ms_connection_settings.PROXY_TYPE>> ProxyOptions
        {
            get
            {
                if (proxyOptions_ == null)
                {
                    proxyOptions_ = new List<Tuple<string, ms_connection_settings.PROXY_TYPE>>();
                    // The option lists are built once, on first use. The Proxy and Protocol
                    // selections must be items from these lists so the combo box can match them.
                    proxyOptions_.Add(new Tuple<string, ms_connection_settings.PROXY_TYPE>(Purifier.IDS_PROXY_DEFAULT, ms_connection_settings.PROXY_TYPE.PROXY_DEFAULT));
                    proxyOptions_.Add(new Tuple<string, ms_connection_settings.PROXY_TYPE>(Purifier.IDS_PROXY_NO, ms_connection_settings.PROXY_TYPE.PROXY_NOPROXY));
                    proxyOptions_.Add(new Tuple<string, ms_connection_settings.PROXY_TYPE>(Purifier.IDS_PROXY_SPECIFY, ms_connection_settings.PROXY_TYPE.PROXY_NAMED));
                }
                return proxyOptions_;
            }

        }

        /// <summary>
        /// This field holds the selected Proxy option from the list of possible options, and is linked to by
        /// the corresponding 'cbProxyOptions' combo box in the layout.
        /// </summary>
        public Tuple<string, ms_connection_settings.PROXY_TYPE> Proxy
        {
            get { return proxy_; }
            set
            {
                if (proxy_ != value)
                {
                    proxy_ = value;
                    raisePropertyChanged("Proxy");
                    // IsProxyServerEnabled depends on Proxy, so its change is raised as well.
                    raisePropertyChanged("IsProxyServerEnabled");
                }
            }
        }

        /// <summary>
        /// This specifies whether the corresponding text box in the UX can be updated, and shall be Enabled or grayed out.
        /// </summary>
        public Boolean IsProxyServerEnabled
        {
            get
            {
                // Only a named proxy enables the proxy server box; the default and no-proxy
                // options do not.
                return Proxy != null && (Proxy.Item2 == ms_connection_settings.PROXY_TYPE.PROXY_NAMED);
            }
        }

        /// <summary>
        /// This field holds the specified proxy server path/url assuming a custom choice, and is linked
        /// to by the corresponding proxy server text box in the layout.
        /// </summary>
        public string ProxyServer
        {
            get { return proxyServer_; }
            set
            {
                if (proxyServer_ != value)
                {
                    proxyServer_ = value;
                    raisePropertyChanged("ProxyServer");
                }
            }
        }

        /// <summary>
        /// Holds the user selectable Http options.
        /// </summary>
        public List<Tuple<string, ms_connection_settings.HTTP_PROTOCOL>> ProtocolOptions
        {
            get
            {
                if (protocolOptions_ == null)
                {
                    protocolOptions_ = new List<Tuple<string, ms_connection_settings.HTTP_PROTOCOL>>();
                    protocolOptions_.Add(new Tuple<string, ms_connection_settings.HTTP_PROTOCOL>(Purifier.IDS_PROTOCOL_DEFAULT, ms_connection_settings.HTTP_PROTOCOL.HTTP_DEFAULT));
                    protocolOptions_.Add(new Tuple<string, ms_connection_settings.HTTP_PROTOCOL>(Purifier.IDS_PROTOCOL_HTTP_1_0, ms_connection_settings.HTTP_PROTOCOL.HTTP_1_0));
                    protocolOptions_.Add(new Tuple<string, ms_connection_settings.HTTP_PROTOCOL>(Purifier.IDS_PROTOCOL_HTTP_1_1, ms_connection_settings.HTTP_PROTOCOL.HTTP_1_1));
                }
                return protocolOptions_;
            }
        }

        /// <summary>
        /// This field holds the selected Http option from the list of possible options, and is linked to by
        /// the corresponding protocol combo box in the layout.
        /// </summary>
        public Tuple<string, ms_connection_settings.HTTP_PROTOCOL> Protocol
        {
            get { return protocol_; }
            set
            {
                if (protocol_ != value)
                {
                    protocol_ = value;
                    raisePropertyChanged("Protocol");
                }
            }
        }

        #endregion

        #region construction

        /// <summary>
        /// This class's constructor.
        /// </summary>
        public MascotServersPanel()
        {
            InitializeComponent();

            // Each command's can-execute handler controls whether its button is enabled. Edit,
            // remove and test also need a selected server.
            CommandBindings.Add(new CommandBinding(AddURLCommand, addURL_CommandExecuted, canExecute_AddURL));
            CommandBindings.Add(new CommandBinding(EditURLCommand, editURL_CommandExecuted, canExecute_EditURL));
            CommandBindings.Add(new CommandBinding(RemoveURLCommand, removeURL_CommandExecuted, canExecute_RemoveURL));
            CommandBindings.Add(new CommandBinding(TestServerCommand, testServer_CommandExecuted, canExecute_TestServer));
            addUrlBtn_.Command = AddURLCommand;
            editUrlBtn_.Command = EditURLCommand;
            removeUrlBtn_.Command = RemoveURLCommand;
            testUrlBtn_.Command = TestServerCommand;
        }

        #endregion
        #region public functions

        /// <summary>
        /// This function resets the mascot servers to the default preferences values.
        /// </summary>
        internal void RestoreDefaults()
        {
            // Defaults are copied into the local list only; the originals stay untouched until
            // ApplyChanges.
            Servers.CopyFrom(this.FindParentWindow().DefaultPreferences.MascotServers);
            raisePropertyChanged("RestoreDefaults");
            raisePropertyChanged("ObservableServers");
            // Reselecting the default reloads the panel fields from the restored list.
            SelectedServer = Servers.DefaultServer;
        }

        /// <summary>
        /// Apply any changes to the consolidated list of External Mascot servers.
        /// </summary>
        /// <param name="defaultServerChanged">An output flag to indicate if the default mascot server changed</param>
        /// <param name="defaultServerURLChanged">An output flag to indicate if the default server URL changed.</param>
        /// <returns>True if there are any changes made to servers that need to be preserved, false otherwise.</returns>
        internal bool ApplyChanges(out bool defaultServerChanged, out bool defaultServerURLChanged)
        {
            defaultServerChanged = false;
            defaultServerURLChanged = false;

            // Was this actually changed. If not no need to do anything.
            Boolean changedOccurred = Servers.Count() != originalServers_.Count();
            if (!changedOccurred)
            {
                // Have any of the settings been changed even with the same count.
                // Use the mCopyToOriginal_ to compare the non copy (original).
                foreach (MascotServer server in Servers)
                {
                    if (!mCopyToOriginal_.ContainsKey(server))
                    {
                        changedOccurred = true;
                        break;
                    }
                    else
                    {
                        MascotServer originalServer = mCopyToOriginal_[server];
                        // Compare the copy with its original using MascotServer's != operator. Any
                        // difference means the list must be written back.
                        if (server != originalServer)
                        {
                            changedOccurred = true;
                            break;
                        }
                    }
                }
            }
            // The same servers with unchanged settings still need applying if only the default was
            // switched.
            if (!changedOccurred && (originalServers_.DefaultServer != Servers.DefaultServer))
            {
                changedOccurred = true;
            }
            if (changedOccurred)
            {
                // The default server has changed
                defaultServerChanged = originalServers_.DefaultServer != Servers.DefaultServer;
                // The default server urls have changed
                if (defaultServerChanged)
                {
                    defaultServerURLChanged = !originalServers_.DefaultServer.URL.EqualsIgnoreCase(Servers.DefaultServer.URL);
                }
                // Holds the originals that still have a surviving copy. Any original not in this
                // set was removed in the panel.
                HashSet<MascotServer> isChanged = new HashSet<MascotServer>();
                List<MascotServer> doAdd = new List<MascotServer>();
                foreach (MascotServer server in Servers)
                {
                    if (!mCopyToOriginal_.ContainsKey(server))
                    {
                        doAdd.Add(server);
                    }
                    else
                    {
                        // A copy that is in the lookup keeps its original's identity, so the
                        // original is updated rather than replaced.
                        isChanged.Add(mCopyToOriginal_[server]);
                    }
                }
                List<MascotServer> doRemove = new List<MascotServer>();
                foreach (MascotServer server in originalServers_)
                {
                    if (!isChanged.Contains(server))
                    {
                        doRemove.Add(server);
                    }
                }
                // Removals come first, then the settings are copied, then new servers are added.
                // After this, originalServers_ holds the kept originals plus the new objects from
                // the copy.
                foreach (MascotServer server in doRemove)
                {
                    originalServers_.Remove(server);
                }
                foreach (MascotServer server in Servers)
                {
                    if (mCopyToOriginal_.ContainsKey(server))
                    {
                        // Copy the settings into the existing original object, so anything holding
                        // the original still sees the same instance.
                        mCopyToOriginal_[server].CopySettings(server);
                    }
                }
                foreach (MascotServer server in doAdd)
                {
                    // New servers are added as the same objects that sit in the local copy, not as
                    // clones.
                    originalServers_.Add(server);
                }
                if (defaultServerChanged || originalServers_.DefaultServer.URL != Servers.DefaultServer.URL)
                {
                    // The default is looked up by URL in the original list. This depends on the
                    // copy's default URL being present there after the adds and removals.
                    originalServers_.SetDefaultServer(originalServers_.GetMascotServer(Servers.DefaultServer.URL));
                }

                // True tells the caller there is something to save. defaultServerChanged and
                // defaultServerURLChanged describe only the default server.
                return true;
            }
            return false;
        }
        #endregion

        #region private functions

        private void msInitialise()
        {
            if (SelectedServer != null)
            {
                Timeout = SelectedServer.Timeout;
                // FirstOrDefault gives null if the server's proxy type is not one of the three
                // options.
                Proxy = ProxyOptions.Where(proxy => proxy.Item2 == SelectedServer.ProxyType).FirstOrDefault();
            }
            // A null proxy server becomes an empty string, so the text box never binds to null.
            ProxyServer = SelectedServer != null && SelectedServer.Server != null ? SelectedServer.Server : string.Empty;
            if (SelectedServer != null)
            {
                Protocol = ProtocolOptions.Where(protocol => protocol.Item2 == SelectedServer.HTTPProtocol).FirstOrDefault();
            }
            // A blank user name is shown as empty rather than as whitespace.
            if ((SelectedServer != null && !SelectedServer.Username.IsNullOrWhiteSpace()))
            {
                Username = SelectedServer.Username;
            }
            else
            {
                Username = string.Empty;
            }
            if (SelectedServer != null && !SelectedServer.GetPassword().IsNullOrWhiteSpace())
            {
                Password = SelectedServer.GetPassword();
                // PasswordBox.Password is not a dependency property and cannot be bound, so it is
                // set by hand and read back in pbPassword__PasswordChanged.
                pbPassword_.Password = Password;
            }
            else
            {
                Password = string.Empty;
                pbPassword_.Password = Password;
            }
            pbPassword_.PasswordChanged += pbPassword__PasswordChanged;
        }

        internal void UpdateServerValues()
        {
            if (SelectedServer != null)
            {
                SelectedServer.Timeout = Timeout;
                // Proxy and Protocol must be non-null here; msInitialise sets them from the option
                // lists.
                SelectedServer.ProxyType = Proxy.Item2;
                SelectedServer.HTTPProtocol = Protocol.Item2;
                SelectedServer.Server = ProxyServer;
                SelectedServer.Username = Username;
                // The password comes from the Password property, which the PasswordChanged handler
                // keeps in step with the box.
                SelectedServer.SetPassword(Password);
            }
        }

        private void pbPassword__PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the PasswordBox into Password so UpdateServerValues can store it.
            Password = pbPassword_.Password;
        }
        #endregion

        #region event handling

        /// <summary>
        /// Implement requisite interface to support setting bound values
        /// in our class from the user interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Function to invoke the INotifyPropertyChanged's <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">The name of the property that has changed.</param>
        private void raisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void canExecute_TestServer(object sender, CanExecuteRoutedEventArgs e)
        {
            // Testing needs a selected server, because TestMascotServer uses SelectedServer
            // directly.
            e.CanExecute = SelectedServer != null;
        }

        private void testServer_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TestMascotServer();
        }

        private void canExecute_RemoveURL(object sender, CanExecuteRoutedEventArgs e)
        {
            // The public website entry can be neither removed nor edited.
            e.CanExecute = SelectedServer != null && !SelectedServer.IsPublicWebsite;
        }

        // Remove URL dialog and handler
        private void removeURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DXDialog dlg = new DXDialog(PurifierGlobals.ApplicationTitle, DialogButtons.YesNo, true);
            Border b = new Border() { Padding = new Thickness(5.0) };
            b.Child = new Label() { Content = string.Format(Purifier.IDS_DELETEURL, SelectedServer.URL) };
            dlg.Content = b;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;
            dlg.Owner = this.FindParent<Window>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ResizeMode = ResizeMode.NoResize;
            HelpProvider.SetHelpString(dlg, "Documents/External_Servers.htm");
            bool? result = dlg.BusyShowDialog();

            if (result.HasValue && result.Value)
            {
                MascotServer server = SelectedServer;
                // We need to move onto the next server (if there is one) before removing the current one.
                if (Servers.Count() > 1)
                {
                    // Move the selection off the server before removing it. The switch stores the
                    // panel edits and moves the default to another server. The first server is
                    // used unless it is the one being removed; in that case the second is used.
                    SelectedServer = Servers[0] != server ? Servers[0] : Servers[1];
                }
                // With only one server the selection is not moved, so the removed server stays
                // selected.
                if (Servers.Remove(server))
                {
                    raisePropertyChanged("Servers");
                    this.FindParentWindow().LogMessage("Number of remaining servers = " + Servers.Count(), quasanix.msparser.ms_loggingmonitor.Level_e.INFO);
                }
            }
        }

        // Edit URL dialog and handler
        private void canExecute_EditURL(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedServer != null && !SelectedServer.IsPublicWebsite;
        }

        private void editURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            EditURLDlg editDlg = new EditURLDlg(SelectedServer);
            editDlg.Owner = this.FindParent<Window>();
            bool? result = editDlg.BusyShowDialog();
            if (result.HasValue && result.Value)
            {
                string url = editDlg.URL;
                bool serverformatok = checkServerName(ref url);
                if (!serverformatok)
                {
                    url = url + "cgi";
                    serverformatok = checkServerName(ref url);
                }
                if (serverformatok)
                {
                    // Only the URL is changed; the server's other settings are kept.
                    SelectedServer.URL = url;
                }
                else
                {
                    GUIUtils.ReportError(Purifier.IDS_WRONGSERVERNAME, true);
                }
            }
        }

        // Add URL dialog and handler

        private void canExecute_AddURL(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handle the addition of a new Mascot Server URL.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Command Execution information.</param>
        private void addURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DXDialog dlg = new DXDialog(Purifier.IDS_NEWMASCOTSERVER, DialogButtons.OkCancel, true);
            Border b = new Border() { Padding = new Thickness(5.0) };
            StackPanel sp = new StackPanel();
            Label label = new Label() { Content = Purifier.IDS_ENTERNEWURL };
            sp.Children.Add(label);
            TextBox urlTextBox = new TextBox() { MinWidth = 300, Text = "http://" };
            sp.Children.Add(urlTextBox);
            b.Child = sp;
            dlg.Content = b;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;
            dlg.Owner = this.FindParent<Window>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ResizeMode = ResizeMode.NoResize;
            HelpProvider.SetHelpString(dlg, "Documents/External_Servers.htm");
            bool? result = dlg.BusyShowDialog();
            if (result.HasValue && result.Value)
            {
                // Same rules as editing: normalise, and if that fails, retry once with "cgi"
                // appended.
                string url = urlTextBox.Text.Trim();
                bool serverformatok = checkServerName(ref url);
                if (!serverformatok)
                {
                    url = url + "cgi";
                    serverformatok = checkServerName(ref url);
                }
                if (serverformatok)
                {
                    // A new server starts with a 60 timeout and the default proxy and protocol.
                    MascotServer server = new MascotServer()
                    {
                        Timeout = 60,
                        ProxyType = ms_connection_settings.PROXY_TYPE.PROXY_DEFAULT,
                        HTTPProtocol = ms_connection_settings.HTTP_PROTOCOL.HTTP_DEFAULT,
                        URL = url
                    };

                    // The new server is not in mCopyToOriginal_, so ApplyChanges will treat it as
                    // an addition.
                    Servers.Add(server);

                    raisePropertyChanged("Servers");
                    // Selecting the new server stores the previous server's edits and makes the
                    // new one the default.
                    this.SelectedServer = server;
                }
                else
                {
                    GUIUtils.ReportError(Purifier.IDS_WRONGSERVERNAME, true);
                }
            }
        }

        private bool checkServerName(ref string url)
        {
            if (!url.IsNullOrWhiteSpace())
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                if (!url.ToUpper().StartsWith("HTTP://") && !url.ToUpper().StartsWith("HTTPS://"))
                {
                    url = "http://" + url;
                }
                try
                {
                    Uri uri = new Uri(url);
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        if (!uri.Host.IsNullOrWhiteSpace() && url.ToUpper().Contains("CGI") && !url.ToUpper().EndsWith("://CGI/"))
                        {
                            return true;
                        }
                    }
                }
                catch (UriFormatException)
                {
                    // A string that cannot be parsed counts as a bad name rather than an error.
                    return false;
                }
            }
            return false;
        }

        #endregion

        #region private functions

        /// <summary>
        /// With switchingDefaultServer set, the success message is not shown, the server status is
        /// kept afterwards, and an invalid connection returns false. Without it, the result is
        /// shown and the status is cleared.
        /// </summary>
        internal bool TestMascotServer(bool switchingDefaultServer=false)
        {
            bool mascotOK = false;

            try
            {
                using (new WFHLongWaitHelper(this.FindPurifierApplication().ScanViewManager, this.FindPurifierApplication().ExplorerTreesManager))
                {
                    using (WaitCursor waiter = new WaitCursor())
                    {
                        GUIUtils.RefreshApplication();

                        // Push the panel edits into the server first, so the test uses what the
                        // user currently sees.
                        UpdateServerValues();

                        // Clear any earlier status so the result below reflects only this log-on
                        // attempt.
                        SelectedServer.ClearServerStatus();

                        StringBuilder sb = new StringBuilder();

                        this.FindParentWindow().LogOnToMascotServer(SelectedServer, waiter, switchingDefaultServer, !switchingDefaultServer, -1);

                        if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.SERVER_OK)
                        {
                            bool security_enabled = SelectedServer.IsSecurityEnabled;

                            sb.Append(Purifier.IDS_MASCOTSERVEROK);
                            sb.AppendFormat(" ({0})\n", SelectedServer.Version);
                            sb.AppendFormat("{0}\n", security_enabled ? Purifier.IDS_SECURITYENABLED : Purifier.IDS_SECURITYDISABLED);

                            if (security_enabled)
                            {

                                // When security is on, a missing or invalid connection is a login
                                // failure. The connection's message is preferred, and the server's
                                // last error is used when there is no connection.
                                if (SelectedServer.Connection == null || !SelectedServer.Connection.IsValid)
                                {
                                    sb.AppendFormat("{0}\n", string.Format(Purifier.IDS_LOGINFAILED, SelectedServer.Connection != null ? SelectedServer.Connection.ErrorMessage : SelectedServer.LastErrorMessage));
                                }
                                else
                                {
                                    if (!SelectedServer.Username.IsNullOrWhiteSpace())
                                    {
                                        sb.AppendFormat("{0}\n", string.Format(Purifier.IDS_USER_LOGGEDIN, SelectedServer.Username));
                                    }

                                    sb.AppendFormat(Purifier.IDS_USER_SESSIONID, SelectedServer.Connection.GetSessionId()).Append("\n");

                                    // A null permission means the check itself failed, so the
                                    // server's last error is shown instead.
                                    bool? permitted = SelectedServer.IsTaskPermitted(ms_security_tasks.TASKID.DISTILLER_SUBMIT);
                                    if (permitted.HasValue)
                                    {
                                        if (permitted.Value)
                                        {
                                            sb.Append(Purifier.IDS_DISTILLERPERMITTED).Append("\n");
                                        }
                                        else
                                        {
                                            sb.Append(Purifier.IDS_DISTILLERNOTPERMITTED).Append("\n");
                                        }
                                    }
                                    else
                                    {
                                        sb.Append(SelectedServer.LastErrorMessage).Append("\n");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.NOT_LOGGED_INTO_SERVER)
                            {
                                sb.AppendFormat(Purifier.IDS_MASCOTSERVERCANTACCESS, SelectedServer.LastErrorMessage);
                            }
                            else if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.PURIFIER_SERVER_NOT_FOUND)
                            {
                                sb.Append(Purifier.IDS_MASCOTSERVERWRONG);
                            }
                            else if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.THIS_SERVER_PROXY_AUTH_REQ)
                            {
                                sb.AppendFormat(Purifier.IDS_MASCOTSERVERCANTACCESS, Purifier.IDS_PROXYSERVERAUTHREQ);
                            }
                            else if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.THIS_SERVER_WEB_AUTH_REQ)
                            {
                                sb.AppendFormat(Purifier.IDS_MASCOTSERVERCANTACCESS, Purifier.IDS_WEBSERVERAUTHREQ);
                            }
                            else if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.WRONG_MSPARSER_VERSION)
                            {
                                sb.AppendFormat(Purifier.IDS_MASCOTSERVERCANTACCESS,
                                                (SelectedServer.Connection != null && !SelectedServer.Connection.ErrorMessage.IsNullOrWhiteSpace()) ? SelectedServer.Connection.ErrorMessage : SelectedServer.LastErrorMessage);
                            }
                        }

                        // If no message was built, the status name is shown so the user never sees
                        // an empty message.
                        if (sb.Length == 0)
                        {
                            sb.Append(SelectedServer.LastKnownStatus.ToString().Trim());
                        }
                        if (SelectedServer.LastKnownStatus == MascotServer.ServerStatus_e.SERVER_OK)
                        {
                            mascotOK = true;

                            if (!switchingDefaultServer)
                            {
                                GUIUtils.DisplayMessage(sb.ToString().Trim(), true);
                            }
                        }
                        else
                        {
                            GUIUtils.DisplayWarningMessage(sb.ToString().Trim(), true);
                            mascotOK = false;
                        }

                        // A plain test leaves no status behind on the server.
                        if (!switchingDefaultServer)
                        {
                            // Clear the server status if we are not changing the default mascot server.
                            SelectedServer.ClearServerStatus();
                        }
                        else if (SelectedServer.Connection != null && !SelectedServer.Connection.IsValid)
                        {
                            // If we are switching the default mascot server then return false. No point in processing it.
                            return false;
                        }
                    }
                    return mascotOK;
                }
            }
            catch (Exception e)
            {
                // Log the failure and report it, then return false so callers treat the server as
                // unusable.
                PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.PURIFIER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                GUIUtils.ReportException(e, ms_loggingmonitor.Source_e.PURIFIER, true);
                return false;
            }
            finally
            {
                // Re-activate the owning ExternalServersDlg after the message boxes, whether or
                // not the test succeeded.
                ExternalServersDlg dlg = this.FindParent<ExternalServersDlg>();
                if (dlg != null)
                {
                    dlg.Activate();
                }
            }
        }
        #endregion
    }
}

/*
 * Lets the user edit a list of MSBlast servers on a private working copy of the options passed in
 * through Servers, so the caller's object stays untouched until ApplyChanges copies the edits back
 * into it. The constructor binds the add, edit, remove and test commands, and their CanExecute
 * handlers enable or disable them depending on SelectedServer. SelectedServer is kept in step with
 * the working copy's DefaultServer, and HTMLField reads and writes through the selected server.
 * IsChanged compares the working copy with the original. Servers must be set before selection,
 * IsChanged or the commands are used, because they dereference the copy and the original.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Validation;

using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;

using quasanix.purifier_api;

using PurifierApiExtensionMethods;

#endregion

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for MSBlastServersPanel.xaml
    /// </summary>
    public partial class MSBlastServersPanel 
        : UserControl
        , INotifyPropertyChanged
    {
        /// <summary>
        /// The working copy that bindings and command handlers edit; stays null until Servers is
        /// assigned a non-null value.
        /// </summary>
        MSBlastServerOptions preferences_ = null;
        /// <summary>
        /// The caller's options object; IsChanged compares against it and only ApplyChanges writes
        /// into it.
        /// </summary>
        MSBlastServerOptions originalPreferences_ = null;

        MSBlastServer selectedServer_ = null;

        #region Headers

        public String AddURLHeader { get { return Purifier.TXT_ADD_URL; } }
        public String EditURLHeader { get { return Purifier.TXT_EDIT_URL; } }
        public String RemoveURLHeader { get { return Purifier.TXT_REMOVE_URL; } }
        public String TestServerHeader { get { return Purifier.TXT_TEST_SERVER; } }

        #endregion

        #region Commands

        /// <summary>
        /// Static commands are shared by every instance; each instance attaches its own handlers
        /// through its CommandBindings.
        /// </summary>
        public static RoutedCommand AddURLCommand = new RoutedCommand();
        public static RoutedCommand EditURLCommand = new RoutedCommand();
        public static RoutedCommand RemoveURLCommand = new RoutedCommand();
        public static RoutedCommand TestServerCommand = new RoutedCommand();

        #endregion

        #region Initialiser

        public MSBlastServersPanel()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(AddURLCommand, addURL_CommandExecuted, canExecute_AddURL));
            CommandBindings.Add(new CommandBinding(EditURLCommand, editURL_CommandExecuted, canExecute_EditURL));
            CommandBindings.Add(new CommandBinding(RemoveURLCommand, removeURL_CommandExecuted, canExecute_RemoveURL));
            CommandBindings.Add(new CommandBinding(TestServerCommand, testServer_CommandExecuted, canExecute_TestServer));

            // The button fields exist only after InitializeComponent; giving them the commands
            // routes clicks to the bindings above and lets the CanExecute handlers enable or
            // disable them.
            addUrlBtn_.Command = AddURLCommand;
            editUrlBtn_.Command = EditURLCommand;
            removeUrlBtn_.Command = RemoveURLCommand;
            testUrlBtn_.Command = TestServerCommand;
        }

        #endregion

        #region Change Notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the calling property's name, so a call
        /// from the Servers setter raises "Servers".
        /// </summary>
        private void raisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Servers Property

        public MSBlastServerOptions Servers
        {
            get
            {
                return preferences_;
            }
            set
            {
                // Assigning null or the same instance is ignored, so the current copy and
                // selection stay. Assigning a different instance replaces the copy and discards
                // any unapplied edits.
                if (preferences_ != value &&
                    value != null)
                {
                    // Need our own copy in case the user decides to cancel updates
                    originalPreferences_ = value;
                    preferences_ = new MSBlastServerOptions();
                    preferences_.CopyFrom(value);

                    raisePropertyChanged();

                    // Selects the copy's default server; the SelectedServer setter then finds
                    // DefaultServer already equal and does not reassign it.
                    SelectedServer = Servers.DefaultServer;

                    // Raised after the copy is replaced so the server list rebinds to the new
                    // copy's collection.
                    raisePropertyChanged("ObservableServers");
                }
            }
        }

        #endregion

        #region ObservableServers

        public ObservableCollection<MSBlastServer> ObservableServers
        {
            get
            {
                // With no options set, a new empty collection is returned on each call, so
                // anything added to it is not kept.
                if (Servers == null || Servers.MSBlastServers == null)
                    return new ObservableCollection<MSBlastServer>();

                return Servers.MSBlastServers;
            }
        }

        #endregion

        #region SelectedServer Property

        public MSBlastServer SelectedServer
        {
            get
            {
                return selectedServer_;
            }
            set
            {
                if (selectedServer_ != value)
                {
                    selectedServer_ = value;

                    // Selecting a server makes it the working copy's default; selecting null
                    // clears the default.
                    if (Servers.DefaultServer != SelectedServer)
                        Servers.DefaultServer = SelectedServer;

                    raisePropertyChanged();
                    // HTMLField depends on the selection, so its binding must refresh whenever the
                    // selection changes.
                    raisePropertyChanged("HTMLField");
                }
            }
        }

        #endregion

        #region HTML Field Property

        public String HTMLField
        {
            get
            {
                // With no selection the getter yields an empty string and the setter drops the
                // value.
                if (SelectedServer != null)
                    return SelectedServer.HTMLField;

                return String.Empty;
            }
            set
            {
                if (SelectedServer != null && (SelectedServer.HTMLField != value))
                {
                    SelectedServer.HTMLField = value;
                    raisePropertyChanged();
                }
            }
        }

        #endregion

        #region IsChanged Property

        internal bool IsChanged
        {
            get
            {
                bool changed = false;

                // Three checks in turn: server count, then each position, then the default server.
                // Reordering the same servers counts as a change because positions are compared.
                if (Servers.Count() != originalPreferences_.Count())
                {
                    changed = true;
                }

                if (!changed)
                {
                    for (int i = 0; i < Servers.Count(); ++i)
                    {
                        MSBlastServer myServer = Servers[i];
                        MSBlastServer orgServer = originalPreferences_[i];

                        // Positions where both entries are null are skipped. The short-circuit
                        // order means Server and HTMLField are read only when both entries are
                        // non-null. Example: original [A, B], copy [A, B'] where only B' has a
                        // different HTMLField, gives changed at i = 1.
                        if (myServer != null || orgServer != null)
                        {
                            changed =
                                    (myServer == null && orgServer != null) ||
                                    (orgServer == null && myServer != null) ||
                                    (myServer.Server != orgServer.Server) ||
                                    (myServer.HTMLField != orgServer.HTMLField);

                            if (changed)
                                break;
                        }
                    }
                }

                if (!changed)
                {
                    MSBlastServer myDefault = Servers.DefaultServer;
                    MSBlastServer orgDefault = originalPreferences_.DefaultServer;

                    // The default servers are compared by their Server value, not as objects, and
                    // a default present on only one side counts as a change.
                    changed = (myDefault == null) != (orgDefault == null) ||
                              (myDefault != null && myDefault.Server != orgDefault.Server);
                }

                // Logs the result at FullDebug through the parent window, so the panel must be
                // hosted in a window when this is read.
                this.FindParentWindow().LogMessage(String.Format("MSBLAST preferences changed? {0}", changed), msparser.ms_loggingmonitor.Level_e.FullDebug);

                return changed;
            }
        }

        #endregion
        #region ApplyChanges()

        /// <summary>
        /// Returns whether anything was copied. The copy goes into the original object in place, so
        /// every holder of that reference sees the applied edits.
        /// </summary>
        internal bool ApplyChanges()
        {
            bool applied = IsChanged;

            if (applied)
                originalPreferences_.CopyFrom(Servers);

            return applied;
        }

        #endregion

        #region ControlCommands

        /// <summary>
        /// Test, edit and remove act on the selected server; add is always enabled.
        /// </summary>
        private void canExecute_TestServer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedServer != null);
        }

        private void canExecute_RemoveURL(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedServer != null);
        }

        private void canExecute_EditURL(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedServer != null);
        }

        private void canExecute_AddURL(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void testServer_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedServer != null)
            {
                // The wait helper is disposed at the end of the using block, even if Launch
                // throws.
                using (WFHLongWaitHelper ww = new WFHLongWaitHelper(this.FindPurifierApplication().ScanViewManager, this.FindPurifierApplication().ExplorerTreesManager))
                {
                    // Each failure result maps to a warning; OK shows nothing. The paste and
                    // protected mode messages include the selected server's HTML field.
                    var response = MSBlastServerExtensions.Launch(SelectedServer, "Mascot Distiller");
                    switch (response)
                    {
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.OK:
                            // Do nothing
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.LAUNCH_FAILED:
                            GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_COULDNOTLAUNCH_IE, true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.NAVIGATION_FAILED:
                            GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_COULDNOTNAVIGATETOSITE, true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.PASTE_FAILED:
                            GUIUtils.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_COULDNOTPASTESEQUENCE_NOCLIP, SelectedServer.HTMLField, SelectedServer.Server), true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.PROTECTED_MODE_ENABLED:
                            GUIUtils.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_IE_PROTECTED_MODE_ENABLED, SelectedServer.HTMLField), true);
                            break;
                    }
                }
            }
        }

        private void removeURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the event handled keeps the removal from running twice for one invocation.
            if (e.Handled == false)
            {
                e.Handled = true;

                DXDialog window = new DXDialog(PurifierGlobals.ApplicationTitle, DialogButtons.OkCancel, true);
                Border border = new Border();
                border.Padding = new Thickness(5);
                Label label = new Label();
                label.Content = String.Format(Purifier.IDS_DELETEURL, SelectedServer.Server);
                border.Child = label;
                window.Content = border;
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.Owner = this.FindParent<Window>();
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ResizeMode = ResizeMode.NoResize;

                HelpProvider.SetHelpString(window, "Documents/External_Servers.htm");

                bool? result = window.BusyShowDialog();

                // Only an OK press gives true; Cancel or closing the dialog leaves the list
                // unchanged.
                if (result != null && result == true)
                {
                    MSBlastServer previous = SelectedServer;

                    // The selection, and with it the default, moves off the server before it is
                    // removed. Example: with [A, B, C], removing A selects B, and removing C
                    // selects A. With one server the selection and default become null.
                    if (Servers.Count() > 1)
                        SelectedServer = (Servers[0] == previous) ? Servers[1] : Servers[0];
                    else
                        SelectedServer = null;

                    // Now we've deselected the old one so we can delete it
                    if (Servers.Remove(previous))
                    {
                        // Raised only when the server was actually found and removed.
                        raisePropertyChanged("Servers");
                    }
                }
            }
        }

        private void editURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog starts from the selected server but only its URL is used. The URL is
            // normalised by checkServerName before assignment; an invalid one reports an error and
            // leaves the server unchanged.
            EditURLDlg dlg = new EditURLDlg(SelectedServer);
            dlg.Owner = this.FindParent<Window>();

            bool? result = dlg.BusyShowDialog();

            if (result != null && result.Value)
            {
                string urlStr = dlg.URL;
                if (checkServerName(ref urlStr))
                {
                    SelectedServer.Server = urlStr;
                }
                else
                {
                    GUIUtils.ReportError(Purifier.IDS_WRONGSERVERNAME, true);
                }
            }
        }

        private void addURL_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog has only an Ok button; closing it any other way does not return true, so
            // nothing is added.
            DXDialog window = new DXDialog(Purifier.IDS_NEWMSBLASTSERVER, DialogButtons.Ok, true);
            Border border = new Border();
            border.Padding = new Thickness(5);
            StackPanel panel = new StackPanel();
            Label label = new Label();
            label.Content = Purifier.IDS_ENTERNEWMSBLASTURL;
            panel.Children.Add(label);
            TextBox textBox = new TextBox();
            textBox.MinWidth = 300;
            textBox.Text = "http://";
            panel.Children.Add(textBox);
            border.Child = panel;
            window.Content = border;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.Owner = this.FindParent<Window>();
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;

            HelpProvider.SetHelpString(window, "Documents/External_Servers.htm");

            bool? result = window.BusyShowDialog();

            if (result != null && result == true)
            {
                // Surrounding spaces are trimmed before validation, which also normalises the text
                // in place.
                var urlStr = textBox.Text.Trim();

                if (checkServerName(ref urlStr))
                {
                    MSBlastServer server = new MSBlastServer();
                    server.Server = urlStr;
                    // The new server goes into the working copy only; selecting it also makes it
                    // the default.
                    Servers.Add(server);

                    raisePropertyChanged("Servers");

                    SelectedServer = server;
                }
                else
                {
                    GUIUtils.ReportError(Purifier.IDS_WRONGSERVERNAME, true);
                }
            }
        }

        /// <summary>
        /// Normalises the URL in place and returns whether it is usable. Null or whitespace returns
        /// false and leaves it as is. Callers use the altered value only when true is returned.
        /// </summary>
        private bool checkServerName(ref string url)
        {
            if (!url.IsNullOrWhiteSpace())
            {
                // --------------------------------------------------------------------
                // External Search Servers
                //
                // The protocol, eg, http://. Note that the only protocols supported 
                // are http and https.
                //
                // The host name or domain name, eg, www.example.com.
                // --------------------------------------------------------------------

                if (!url.ToUpper().StartsWith("HTTP://") && !url.ToUpper().StartsWith("HTTPS://"))
                {
                    url = "http://" + url;
                }

                // trim a trailing forward slash
                if (url.Length > 10 && url.EndsWith(@"/"))
                {
                    url = url.Substring(0, url.Length - 1);
                }

                try
                {
                    // A malformed string throws UriFormatException, which is caught below and
                    // returns false.
                    Uri uri = new Uri(url);

                    // This requirement buys us *some* degree of relative url support
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        if (!uri.Host.IsNullOrWhiteSpace())
                            return true;
                    }
                }
                catch (UriFormatException)
                {
                    return false;
                }
            }

            return false;
        }

        #endregion ControlCommands
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using quasanix.purifier_api.distillerdata;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    public partial class BlastServersPanel : UserControl, INotifyPropertyChanged
    {
        #region Private Members

        private bool changed_;

        private BlastServerOptions preferences_;
        private BlastServerOptions originalPreferences_;

        private BlastServer selectedServer_;

        public static RoutedCommand AddURLCommand = new RoutedCommand();
        public static RoutedCommand EditURLCommand = new RoutedCommand();
        public static RoutedCommand RemoveURLCommand = new RoutedCommand();
        public static RoutedCommand TestServerCommand = new RoutedCommand();
        public static RoutedCommand InsertTokenCommand = new RoutedCommand();

        private BlastType_e blastType_;

        private enum BlastType_e
        {
            Protein,
            Peptide
        };

        #endregion

        #region Private Properties

        // Indiates what type of blast search you want to use.
        private BlastType_e blastType
        {
            get { return this.blastType_; }
            set
            {
                if ( this.blastType_ != value )
                {
                    this.blastType_ = value;

                    // Argument text and caret position depend on the search type, so both
                    // notifications are raised when it changes.
                    this.raisePropertyChanged( "UrlArguments" );
                    this.raisePropertyChanged( "UrlArgumentsAfterServerChanged" );
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="BlastServersPanel.Preferences"/> has been changed (until <see cref="BlastServersPanel.Changed"/> is set to false).
        /// </summary>
        /// <value><c>true</c> if changed; otherwise, <c>false</c>.</value>
        public bool Changed
        {
            get { return this.changed_; }
            set
            {
                if ( this.changed_ != value )
                {
                    this.changed_ = value;
                    raisePropertyChanged();
                }
            }
        }

        #region Headers (7)

        public string AddURLHeader
        {
            get { return Purifier.TXT_ADD_URL; }
        }

        public string EditURLHeader
        {
            get { return Purifier.TXT_EDIT_URL; }
        }

        public string RemoveURLHeader
        {
            get { return Purifier.TXT_REMOVE_URL; }
        }

        public string TestServerHeader
        {
            get { return Purifier.TXT_TEST_SERVER; }
        }

        public string ProteinHeader
        {
            get { return Purifier.TXT_PROTEIN; }
        }

        public string PeptideHeader
        {
            get { return Purifier.TXT_PEPTIDE; }
        }

        public string InsertTokenHeader
        {
            get { return Purifier.IDS_INSERT_TOKEN; }
        }

        #endregion

        public bool IsTextBoxEnabled
        {
            get { return SelectedServer != null; }
        }

        /// <summary>
        /// Gets or sets the BLAST server preferences for the Blast Search view.
        /// </summary>
        /// <value>Blast server preferences.</value>
        public BlastServerOptions Servers
        {
            get { return this.preferences_; }
            set
            {
                // Only go through once.
                if ( this.preferences_ != value && value != null )
                {
                    // Store original pointer for a comparison when ApplyChanges is called.
                    this.originalPreferences_ = value;

                    // Create a new working copy.
                    this.preferences_ = new BlastServerOptions();
                    this.preferences_.CopyFrom( value );

                    this.raisePropertyChanged();

                    // SelectedServer's setter dereferences Servers, so the working copy must be
                    // assigned before the selection is set.
                    this.SelectedServer = this.Servers.DefaultServer;

                    this.raisePropertyChanged( "ObservableServers" );
                }
            }
        }

        /// <summary>
        /// Gets as observable list of BLAST servers.
        /// </summary>
        /// <value>The observable servers.</value>
        public ObservableCollection<BlastServer> ObservableServers
        {
            get
            {
                if ( this.Servers == null || this.Servers.BlastServers == null )
                    return new ObservableCollection<BlastServer>();
                return this.Servers.BlastServers;
            }
        }

        /// <summary>
        /// Gets or sets the selected server.
        /// </summary>
        /// <value>The selected server.</value>
        public BlastServer SelectedServer
        {
            get { return this.selectedServer_; }
            set
            {
                if ( this.selectedServer_ != value )
                {
                    this.selectedServer_ = value;
                    // The selection is mirrored into DefaultServer, so whichever server the user
                    // last picks becomes the default.
                    if (this.Servers.DefaultServer != this.SelectedServer )
                        this.Servers.DefaultServer = this.SelectedServer;
                    raisePropertyChanged();
                    
                    raisePropertyChanged( "UrlArguments" );
                    raisePropertyChanged( "IsTextBoxEnabled" );
                    raisePropertyChanged( "UrlArgumentsAfterServerChanged" );
                }
            }
        }

        /// <summary>
        /// Gets or sets the URL arguments for the current BLAST server as determined by <see cref="BlastServersPanel.blastType_"/>.
        /// </summary>
        /// <value>Arguments and value.</value>
        public string UrlArguments
        {
            get
            {
                if ( this.blastType_ == BlastType_e.Protein && this.SelectedServer != null )
                    return this.SelectedServer.Protein;
                else if ( this.blastType_ == BlastType_e.Peptide && this.SelectedServer != null )
                    return this.SelectedServer.Peptide;

                return string.Empty;
            }
            set
            {
                if ( this.blastType_ == BlastType_e.Protein && this.SelectedServer != null )
                {
                    if ( this.SelectedServer.Protein != value )
                    {
                        this.SelectedServer.Protein = value;
                        raisePropertyChanged();
                    }
                }
                else if ( this.blastType_ == BlastType_e.Peptide && this.SelectedServer != null )
                {
                    if ( this.SelectedServer.Peptide != value )
                    {
                        this.SelectedServer.Peptide = value;
                        raisePropertyChanged();
                    }
                }
            }

        }

        /// <summary>
        /// Gets a value indicating whether <see cref="BlastServersPanel.preferences_"/> differ from <see cref="BlastServersPanel.originalPreferences_"/>.
        /// </summary>
        /// <value><c>true</c> if <see cref="BlastServersPanel.preferences_"/> differ from <see cref="BlastServersPanel.originalPreferences_"/>; otherwise, <c>false</c>.</value>
        internal bool IsChanged
        {
            get
            {
                bool changed = false;

                // Have they removed or added a server?
                if ( this.Servers.Count() != this.originalPreferences_.Count() )
                    changed = true;

                // Compare each element individually.
                if ( !changed )
                {
                    for ( int i = 0; i < this.Servers.Count(); i++ )
                    {
                        // Servers are compared by position, so reordering the list counts as a
                        // change even when the same servers remain.
                        BlastServer server1 = this.Servers[i], server2 = this.originalPreferences_[i];

                        // Two null slots at the same index count as equal and are skipped.
                        if ( server1 == null && server2 == null )
                            continue;

                        changed = false;
                        if ( ( server1 == null  && server2 != null ) ||
                             ( server2 == null  && server1 != null ) ||
                             ( server1.Server != server2.Server ) ||
                             ( server1.Peptide != server2.Peptide ) ||
                             ( server1.Protein != server2.Protein ) )
                            changed = true;

                        if ( changed )
                            break;
                    }
                }

                // Has a different default server been chosen?
                if ( !changed )
                {
                    BlastServer default1 = this.Servers.DefaultServer, default2 = this.originalPreferences_.DefaultServer;
                    if ( ( default1 == null ) != ( default2 == null ) ||
                         ( default1 != null && default1.Server != default2.Server ) )
                        changed = true;
                }

                // Every read of IsChanged logs its result at debug level, so reading it is not
                // free of side effects.
                this.FindParentWindow().LogMessage( string.Format( "BLAST preferences changed? {0}", changed ), msparser.ms_loggingmonitor.Level_e.DEBUG );

                return changed;
            }
        }

        #endregion

        #region Constructors (1)

        /// <summary>
      /// Standard constructor
      /// </summary>
        public BlastServersPanel() : base()
        {
            // Initialise all the GUI components.
            this.InitializeComponent();

            // Create commands.
            this.CommandBindings.Add( new CommandBinding( AddURLCommand, addURL_CommandExecuted, canExecute_AddURL ) );
            this.CommandBindings.Add( new CommandBinding( EditURLCommand, editURL_CommandExecuted, canExecute_EditURL ) );
            this.CommandBindings.Add( new CommandBinding( RemoveURLCommand, removeURL_CommandExecuted, canExecute_RemoveURL ) );
            this.CommandBindings.Add( new CommandBinding( TestServerCommand, testServer_CommandExecuted, canExecute_TestServer ) );
            this.CommandBindings.Add( new CommandBinding( InsertTokenCommand, insertToken_CommandExecuted, canExecute_InsertToken ) );

            // Associate commands with buttons.
            this.addUrlBtn_.Command = AddURLCommand;
            this.editUrlBtn_.Command = EditURLCommand;
            this.removeUrlBtn_.Command = RemoveURLCommand;
            this.testUrlBtn_.Command = TestServerCommand;
            this.insertTokenBtn_.Command = InsertTokenCommand;
            
            // Track changes to the BlastServersPanel object.
            this.PropertyChanged += new PropertyChangedEventHandler( blastServersPanel_PropertyChanged );
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Replaces the working BLAST servers with the default ones.
        /// </summary>
        internal void RestoreDefaults()
        {
            // Defaults are copied into the existing working copy, so the original preferences stay
            // as they were until ApplyChanges.
            this.Servers.CopyFrom( this.FindParentWindow().DefaultPreferences.BlastPrefs );
            this.raisePropertyChanged( "RestoreDefaults" );
            this.raisePropertyChanged( "ObservableServers" );
            // Reselects the default from the restored list so the arguments box shows the matching
            // server.
            this.SelectedServer = this.Servers.DefaultServer;
        }

        /// <summary>
        /// Copies the working BLAST servers back to the original preferences if they differ.
        /// </summary>
        /// <returns><c>true</c> if anything was changed; otherwise, <c>false</c>.</returns>
        internal bool ApplyChanges()
        {
            // The working copy is written back into the original object, so holders of that
            // reference see the new servers, and nothing is written when nothing differs.
            bool changed = this.IsChanged;
            if ( changed )
                this.originalPreferences_.CopyFrom( this.Servers );
            return changed;
        }

        #endregion

        #region Delegates and Events (3)

        // Events (1) 

        public event PropertyChangedEventHandler PropertyChanged;

        // Delegates (1) 

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">An <see cref="System.ComponentModel.PropertyChangedEventArgs"/> that contains the event data.</param>
        void blastServersPanel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // After a server or type switch the caret is moved to the end of that server's
            // arguments, e.g. 20 for a 20-character string.
            if ( e.PropertyName.Equals( "UrlArgumentsAfterServerChanged" ) && this.SelectedServer != null )
                this.tbUrlArgument_.CaretIndex = this.UrlArguments.Length;
        }

        #endregion

        #region Private Methods

        #region Commands

        /// <summary>
        /// Determines whether the selected server can be tested.
        /// </summary>
        private void canExecute_TestServer( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = this.SelectedServer != null;
        }

        /// <summary>
        /// Opens the selected server for the current search type.
        /// </summary>
        private void testServer_CommandExecuted( object sender, ExecutedRoutedEventArgs e )
        {
            // The test opens the query type chosen by the radio buttons; only Peptide goes to the
            // peptide search.
            if ( this.blastType == BlastType_e.Peptide )
                BlastServerExtensionMethods.OpenPeptideBlast( this.SelectedServer, "Mascot Distiller" );
            else
                BlastServerExtensionMethods.OpenProteinBlast( this.SelectedServer, "Mascot Distiller" );
        }

        /// <summary>
        /// Determines whether the selected server can be removed.
        /// </summary>
        private void canExecute_RemoveURL( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = this.SelectedServer != null;
        }

        /// <summary>
        /// Asks the user to confirm and removes the selected server.
        /// </summary>
        private void removeURL_CommandExecuted( object sender, ExecutedRoutedEventArgs e )
        {
            DXDialog dlg = new DXDialog( PurifierGlobals.ApplicationTitle, DialogButtons.YesNo, true );
            Border border = new Border() { Padding = new Thickness( 5 ) };
            border.Child = new Label() { Content = string.Format( Purifier.IDS_DELETEURL, this.SelectedServer.Server ) };
            dlg.Content = border;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;
            dlg.Owner = this.FindParent<Window>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ResizeMode = ResizeMode.NoResize;
            HelpProvider.SetHelpString( dlg, "Documents/External_Servers.htm" );

            bool? result = dlg.BusyShowDialog();
            if ( result.HasValue && result.Value )
            {
                BlastServer server = this.SelectedServer;

                // Move the selection to a server that stays in the list.
                if ( this.Servers.Count() > 1 )
                    this.SelectedServer = this.Servers[0] != server ? this.Servers[0] : this.Servers[1];
                else
                    this.SelectedServer = null;

                if ( this.Servers.Remove( server ) )
                    this.raisePropertyChanged( "Servers" );
            }
        }

        /// <summary>
        /// Determines whether the selected server can be edited.
        /// </summary>
        private void canExecute_EditURL( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = this.SelectedServer != null;
        }

        /// <summary>
        /// Lets the user edit the URL of the selected server.
        /// </summary>
        private void editURL_CommandExecuted( object sender, ExecutedRoutedEventArgs e )
        {
            EditURLDlg dlg = new EditURLDlg( this.SelectedServer );
            dlg.Owner = this.FindParent<Window>();

            bool? result = dlg.BusyShowDialog();
            if ( result.HasValue && result.Value )
            {
                string url = dlg.URL;
                // The URL is normalised in place, so the stored server name is the checked form,
                // not the text as typed.
                if ( this.checkServerName( ref url ) )
                    this.SelectedServer.Server = url;
                else
                    GUIUtils.ReportError( Purifier.IDS_WRONGSERVERNAME, true );
            }
        }

        /// <summary>
        /// A server can always be added.
        /// </summary>
        private void canExecute_AddURL( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Asks the user for a new server URL and adds it to the list.
        /// </summary>
        private void addURL_CommandExecuted( object sender, ExecutedRoutedEventArgs e )
        {
            DXDialog dlg = new DXDialog( Purifier.IDS_NEWBLASTSERVER, DialogButtons.OkCancel, true );
            Border border = new Border() { Padding = new Thickness( 5 ) };
            StackPanel panel = new StackPanel();
            panel.Children.Add( new Label() { Content = Purifier.IDS_ENTERNEWBLASTURL } );
            TextBox urlBox = new TextBox() { MinWidth = 300, Text = "http://" };
            panel.Children.Add( urlBox );
            border.Child = panel;
            dlg.Content = border;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;
            dlg.Owner = this.FindParent<Window>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ResizeMode = ResizeMode.NoResize;
            HelpProvider.SetHelpString( dlg, "Documents/External_Servers.htm" );

            bool? result = dlg.BusyShowDialog();
            if ( result.HasValue && result.Value )
            {
                string url = urlBox.Text.Trim();
                if ( this.checkServerName( ref url ) )
                {
                    // New servers start with empty protein and peptide arguments and become the
                    // selection, and so the default.
                    BlastServer server = new BlastServer() { Server = url, Protein = string.Empty, Peptide = string.Empty };
                    this.Servers.Add( server );
                    this.raisePropertyChanged( "Servers" );
                    this.SelectedServer = server;
                }
                else
                    GUIUtils.ReportError( Purifier.IDS_WRONGSERVERNAME, true );
            }
        }

        /// <summary>
        /// Determines whether the sequence token can be inserted.
        /// </summary>
        private void canExecute_InsertToken( object sender, CanExecuteRoutedEventArgs e )
        {
            // Inserting needs a selected server, the same rule that enables the arguments box.
            e.CanExecute = this.IsTextBoxEnabled;
        }

        /// <summary>
        /// Inserts the sequence token into the URL arguments at the caret or over the selection.
        /// </summary>
        private void insertToken_CommandExecuted( object sender, ExecutedRoutedEventArgs e )
        {
            string token = Purifier.IDS_SEQUENCETOKEN;

            // A non-blank selection is replaced by the token; a selection of only whitespace falls
            // through and the token is inserted at the caret.
            if ( !this.tbUrlArgument_.SelectedText.IsNullOrWhiteSpace() )
            {
                int caretIndex = this.tbUrlArgument_.CaretIndex;
                this.tbUrlArgument_.SelectedText = token;
                this.tbUrlArgument_.CaretIndex = caretIndex;
            }
            else if ( this.tbUrlArgument_.CaretIndex > -1 )
            {
                int caretIndex = this.tbUrlArgument_.CaretIndex;
                // Setting UrlArguments writes through to the selected server; the caret is then
                // put after the token, e.g. caret 5 with a 10-character token gives 15.
                this.UrlArguments = this.UrlArguments.Insert( this.tbUrlArgument_.CaretIndex, token );
                this.tbUrlArgument_.CaretIndex = caretIndex + token.Length;
            }
            else
                this.tbUrlArgument_.AppendText( token );
        }

        /// <summary>
        /// Normalises a server URL and checks that it is a valid HTTP or HTTPS address.
        /// </summary>
        /// <param name="url">The URL to check; updated with the normalised URL.</param>
        /// <returns><c>true</c> if the URL is valid; otherwise, <c>false</c>.</returns>
        private bool checkServerName( ref string url )
        {
            if ( !url.IsNullOrWhiteSpace() )
            {
                if ( !url.ToUpper().StartsWith( "HTTP://" ) && !url.ToUpper().StartsWith( "HTTPS://" ) )
                    url = "http://" + url;

                // A single trailing slash is removed only from URLs longer than 10 characters;
                // shorter ones keep it.
                if ( url.Length > 10 && url.EndsWith( "/" ) )
                    url = url.Substring( 0, url.Length - 1 );

                try
                {
                    Uri uri = new Uri( url );
                    // Only http and https with a non-blank host pass; other schemes fall through
                    // and return false.
                    if ( ( uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ) && !uri.Host.IsNullOrWhiteSpace() )
                        return true;
                }
                catch ( UriFormatException )
                {
                    return false;
                }
            }

            return false;
        }

        #endregion

        #region Notifiers

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="property">The name of the changed property.</param>
        private void raisePropertyChanged( [CallerMemberName] string property = "" )
        {
            if ( this.PropertyChanged != null )
                this.PropertyChanged( this, new PropertyChangedEventArgs( property ) );
        }

        private void blastType_Checked( object sender, System.Windows.RoutedEventArgs e )
        {
            if ( sender == this.proteinButton_ )
                this.blastType = BlastType_e.Protein;
            else if ( sender == this.peptideButton_ )
                this.blastType = BlastType_e.Peptide;
        }

        #endregion
        #endregion
    }
}

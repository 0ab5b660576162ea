/*
 * A WPF user control edits a residue sequence held as one SequenceParagraph of ResidueRun inlines,
 * one run per residue. The MascotServer, Digest, Fragmentation and Document setters each call
 * MSInitialise on a change. Once a server, a digest or fragmentation, and a document are all set,
 * it loads residues and modifications from the server's config files and fills the paragraph from
 * the digest's protein or the fragmentation's peptide. Typed and pasted text passes through
 * cleanSequence, and the TextChanged handler reformats the paragraph and puts the caret back. The
 * right-click menu lists modifications for the selected residue, with neutral-loss variants in
 * fragmentation mode.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Sequence;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    #region SequenceEditor
    /// <summary>
    /// Interaction logic for SequenceEditor.xaml.
    /// </summary>
    public partial class SequenceEditor : UserControl
    {
        #region Private members
        /// <summary>
        /// Created once in the constructor and never replaced; every residue run lives in this one
        /// paragraph.
        /// </summary>
        SequenceParagraph paragraph_;
        /// <summary>
        /// Last text the TextChanged handler processed; identical text returns early, so changes
        /// made by reformatting alone do no further work.
        /// </summary>
        string documentText_;
        /// <summary>
        /// True only while PreviewTextInput inserts text, telling the TextChanged handler to move
        /// the caret past the new residue.
        /// </summary>
        bool inserting_;
        /// <summary>
        /// Built by MSInitialise from the server's masses file; cleanSequence filters characters
        /// against it.
        /// </summary>
        PurifierResidues validResidues_;
        /// <summary>
        /// Loaded from the server's mod file; used to match modifications for runs and to build the
        /// context menu.
        /// </summary>
        List<PurifierModification> modifications_;
        MascotServer server_;
        DigestT digest_;
        FragmentT fragmentation_;
        GUIProjectDocument document_;
        #endregion


        #region Properties
        /// <summary>
        /// Returns the Mascot server's modifications.
        /// </summary>
        internal List<PurifierModification> Modifications
        {
            get { return modifications_; }
        }


        /// <summary>
        /// Public property for setting the Mascot server to use for this page.
        /// </summary>
        public MascotServer MascotServer
        {
            get { return server_; }
            set
            {
                // Only a different reference re-runs MSInitialise.
                if(server_ != value)
                {
                    server_ = value;
                    MSInitialise();
                }
            }
        }


        /// <summary>
        /// Public property for setting the <see cref="DigestT"/>.
        /// </summary>
        public DigestT Digest
        {
            get { return digest_; }
            set
            {
                // A digest is accepted only while no fragmentation is set, so the control works in
                // either digest or fragmentation mode.
                if((digest_ != value) && (fragmentation_ == null))
                {
                    digest_ = value;
                    MSInitialise();
                }
            }
        }


        /// <summary>
        /// Public property for setting the <see cref="FragmentT"/>.
        /// </summary>
        public FragmentT Fragmentation
        {
            get { return fragmentation_; }
            set
            {
                // Mirror of the Digest setter: ignored while a digest is set.
                if((fragmentation_ != value) && (digest_ == null))
                {
                    fragmentation_ = value;
                    MSInitialise();
                }
            }
        }


        /// <summary>
        /// Public property for setting the document that owns the <see cref="DigestT"/> or <see cref="FragmentT"/>.
        /// </summary>
        public GUIProjectDocument Document
        {
            get { return document_; }
            set
            {
                if(document_ != value)
                {
                    document_ = value;
                    MSInitialise();
                }
            }
        }


        public System.Windows.Media.Color ResidueColour
        {
            // Read from the document's general preferences on each access, so Document must be set
            // first or this throws.
            get { return Document.ProjectManager.DistillerData.GeneralPrefs.ClrResidues.ToWpfColor(); }
        }

        public System.Windows.Media.Color ModifiedResidueColour
        {
            get { return Document.ProjectManager.DistillerData.GeneralPrefs.ClrModResidues.ToWpfColor(); }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public SequenceEditor()
        {
            InitializeComponent();
            sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
            // Whatever blocks the XAML document holds are replaced by the single
            // SequenceParagraph, which is given this control.
            sequenceDocument_.Blocks.Clear();
            paragraph_ = new SequenceParagraph( this );
            sequenceDocument_.Blocks.Add( paragraph_ );
            // Typed characters are filtered in PreviewTextInput instead of reaching the editor
            // directly.
            sequenceEditor_.PreviewTextInput += sequenceEditor__PreviewTextInput;

            // An empty menu is created here and rebuilt on each right-click.
            sequenceEditor_.ContextMenu = new ContextMenu();
            sequenceEditor_.MouseRightButtonUp += sequenceEditor__MouseRightButtonUp;
            sequenceEditor_.PreviewKeyDown += sequenceEditor__PreviewKeyDown;
            // The pasting handler replaces the editor's own paste.
            DataObject.AddPastingHandler( sequenceEditor_, onPaste );
        }
        #endregion


        #region Methods
        /// <summary>
        /// The TextChanged handler is detached while runs are cleared and added, then reattached
        /// before the last run is added so only that final insertion reaches it. doneLast stops the
        /// finally block from subscribing a second time; it reattaches there on null input, an
        /// empty cleaned sequence or an exception.
        /// </summary>
        public void SetSequence( IPurifierProtein protein )
        {
            sequenceEditor_.TextChanged -= sequenceEditor__TextChanged;
            Boolean doneLast = false;
            try
            {
                paragraph_.Inlines.Clear();
                if( protein != null )
                {
                    string sequence = cleanSequence( protein.Sequence );

                    ModificationMapT modMap = null;
                    // Only a ProteinT carries a modification map; other proteins load with no
                    // modifications.
                    if( protein is ProteinT )
                    {
                        modMap = (protein as ProteinT).ModMap;
                    }

                    for( int ix = 0; ix < sequence.Length; ++ix )
                    {
                        ResidueRun run = new ResidueRun( sequence[ix].ToString(), this );

                        // Modification map positions are one-based, hence ix + 1.
                        if( modMap != null && modMap.IsResidueModified( ix + 1 ) )
                        {
                            run.VariableModification =
                                modifications_.FindModification( modMap.GetModification( ix + 1 ), sequence[ix] );
                        }

                        if( ix == sequence.Length - 1 )
                        {
                            sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
                            doneLast = true;
                        }
                        paragraph_.Inlines.Add( run );
                    }
                }
            }
            finally
            {
                if( !doneLast )
                {
                    sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
                }
            }
        }


        /// <summary>
        /// Same detach and reattach scheme as the protein overload, with each modified residue also
        /// given its neutral-loss index.
        /// </summary>
        public void SetSequence( PeptideT peptide )
        {
            sequenceEditor_.TextChanged -= sequenceEditor__TextChanged;
            Boolean doneLast = false;

            try
            {
                paragraph_.Inlines.Clear();

                if( peptide != null )
                {
                    string sequence = cleanSequence( peptide.Sequence );

                    ModificationMapT modMap = peptide.ModMap;

                    string neutrals = peptide.NeutralLossesString;

                    for( int ix = 0; ix < sequence.Length; ++ix )
                    {
                        ResidueRun run = new ResidueRun( sequence[ix].ToString(), this );

                        if( modMap != null && modMap.IsResidueModified( ix + 1 ) )
                        {
                            // The neutral-loss string is read one character per residue position
                            // and parsed as a number, 0 when it does not parse; a '2' at position
                            // 3 gives the third residue index 2.
                            int neutralIx = neutrals[ix].ToString().ToInt(0);
                            run.NeutralLossIndex = neutralIx;

                            run.VariableModification =
                                modifications_.FindModification( modMap.GetModification( ix + 1 ), sequence[ix] );
                        }

                        if( ix == sequence.Length - 1 )
                        {
                            sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
                            doneLast = true;
                        }
                        paragraph_.Inlines.Add( run );
                    }
                }
            }
            finally
            {
                if( !doneLast )
                {
                    sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
                }
            }
        }


        /// <summary>
        /// Does nothing until a server, a digest or fragmentation, and a document are all set;
        /// since each setter calls it, the last of them to arrive triggers the load, whatever the
        /// order.
        /// </summary>
        internal void MSInitialise()
        {
            if( MascotServer != null )
            {
                if( Digest != null || Fragmentation != null )
                {
                    if( Document != null )
                    {
                        // Residues are rebuilt on every call.
                        validResidues_ = new PurifierResidues();

                        if( MascotServer.ConfigFiles != null )
                        {
                            var umodFile = MascotServer.ConfigFiles.UmodFile;
                            // Residues and modifications are loaded only when the masses file is
                            // present; otherwise modifications_ keeps its earlier value.
                            if( MascotServer.ConfigFiles.Masses != null )
                            {
                                validResidues_.InitFrom( MascotServer.ConfigFiles.Masses );
                                modifications_ = PurifierModification.InitialiseFrom( MascotServer.ConfigFiles.ModFile, true );
                            }
                        }
                        else
                        {
                            // Without config files, a warning is shown and logged and the sequence
                            // is left as it was.
                            PurifierGUISettings.PurifierApplication.DisplayWarningMessage( "Mascot server configuration files are not available." );
                            PurifierGUISettings.PurifierApplication.LogMessage( "Mascot server config files is null", ms_loggingmonitor.Level_e.warning );
                            return;
                        }

                        // The setters keep digest and fragmentation exclusive, so only one branch
                        // has data.
                        if( digest_ != null )
                        {
                            SetSequence( Digest.Protein );
                        }
                        else
                        {
                            SetSequence( Fragmentation.Peptide );
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pushes the digest's protein and then the digest into the paragraph; without a digest
        /// nothing happens.
        /// </summary>
        internal void UpdateDigest()
        {
            if( Digest != null )
            {
                paragraph_.UpdateProteinT( Digest.Protein );
                paragraph_.UpdateDigestT( Digest );
            }
        }


        /// <summary>
        /// Fragmentation counterpart of UpdateDigest: peptide first, then the fragmentation.
        /// </summary>
        internal void UpdateFragmentation()
        {
            if( Fragmentation != null )
            {
                paragraph_.UpdatePeptide( Fragmentation.Peptide );
                paragraph_.UpdateFragmentT( Fragmentation );
            }
        }


        /// <summary>
        /// Keeps only characters the residue table accepts as valid and unambiguous, in order; null
        /// or whitespace input gives an empty string. Case is not changed here, so callers
        /// upper-case first.
        /// </summary>
        private string cleanSequence( string sequence )
        {
            StringBuilder stringBuilder = new StringBuilder();
            if( !sequence.IsNullOrWhiteSpace() )
            {
                foreach( char c in sequence )
                {
                    if( validResidues_.IsValidAndUnambiguousResidue( c ) )
                    {
                        stringBuilder.Append( c );
                    }
                }
            }
            return stringBuilder.ToString();
        }
        #endregion


        #region Event Handlers
        void sequenceEditor__PreviewKeyDown( object sender, KeyEventArgs e )
        {
            // When the caret sits at a run boundary with no text behind it, it is moved one
            // context position back so Backspace acts on the previous run's residue; the key
            // itself is not handled here and still proceeds.
            if( e.Key == Key.Back )
            {
                TextPointer guardian = sequenceEditor_.CaretPosition;
                if( guardian.GetTextInRun( LogicalDirection.Backward ).IsNullOrWhiteSpace() )
                {
                    sequenceEditor_.CaretPosition = guardian.GetNextContextPosition( LogicalDirection.Backward );
                }
            }
            else if( e.Key == Key.Delete )
            {
                TextPointer guardian = sequenceEditor_.CaretPosition;
                // Same adjustment for Delete, moving forward into the next run.
                if( guardian.GetTextInRun( LogicalDirection.Forward ).IsNullOrWhiteSpace() )
                {
                    sequenceEditor_.CaretPosition = guardian.GetNextContextPosition( LogicalDirection.Forward );
                }
            }
        }


        private void onPaste( object sender, DataObjectPastingEventArgs e )
        {
            // The default paste is cancelled whatever the data; only the cleaned text below is
            // inserted.
            e.Handled = true;
            e.CancelCommand();

            // Non-text data is dropped without inserting anything.
            if( !e.SourceDataObject.GetDataPresent( DataFormats.UnicodeText, true ) )
            {
                return;
            }

            string text = e.SourceDataObject.GetData( DataFormats.UnicodeText ) as string;
            text = text.ToUpper();

            // FASTA-style text: lines are split on any newline style, every line starting with ">"
            // is dropped and the rest are joined, so ">id\nPEPT\nIDE" becomes "PEPTIDE".
            if( text.StartsWith( ">" ) )
            {
                string[] split = Regex.Split( text.TrimStart(), @"\r\n|\r|\n" );
                StringBuilder stringBuilder = new StringBuilder();

                if( split != null )
                {
                    for( int ix = 0; ix < split.Length; ++ix )
                    {
                        if( !split[ix].StartsWith( ">" ) )
                        {
                            stringBuilder.Append( split[ix] );
                        }
                    }
                }
                text = stringBuilder.ToString();
            }


            //verify the string
            text = cleanSequence( text );

            //insert the sequence
            TextPointer guardian = sequenceEditor_.CaretPosition;
            // inserting_ is not set here, so the TextChanged handler takes its non-inserting caret
            // branch.
            if( guardian != null )
            {
                guardian.InsertTextInRun( text );
            }
        }


        void sequenceEditor__MouseRightButtonUp( object sender, MouseButtonEventArgs e )
        {
            // With no residue under the selection, the menu is closed instead of shown.
            ResidueRun run = paragraph_.GetSelectedResidue();
            if( run == null )
            {
                sequenceEditor_.ContextMenu.IsOpen = false;
            }
            else
            {
                // show the pop up menu
                sequenceEditor_.ContextMenu.Items.Clear();
                // A modified residue gets a remove item and a separator ahead of the modification
                // list.
                if( run.IsModified )
                {
                    // modification menu
                    MenuItem remove = new MenuItem();
                    remove.Header = Purifier.IDS_REMOVEMOD;
                    remove.Click += run.RemoveModification;
                    sequenceEditor_.ContextMenu.Items.Add( remove );
                    sequenceEditor_.ContextMenu.Items.Add( new Separator() );
                }

                IEnumerable<PurifierModification> residueMods =
                    modifications_.ForResidue( run.Residue, MOD_TYPES.MOD_TYPE_RESIDUE );
                // Neutral-loss variants are offered only in fragmentation mode.
                bool hasNeutralLosses = Fragmentation != null;
                MenuItem hidden = null;
                foreach( PurifierModification mod in residueMods )
                {
                    List<double> losses = mod.NeutralLosses;

                    // A modification with more than one neutral loss gets one item per loss,
                    // carrying a tuple of the one-based loss number and the modification;
                    // otherwise the item carries the modification alone. Modification_Selected
                    // receives either form.
                    if( hasNeutralLosses && mod.NeutralLossCount > 1 )
                    {
                        for( int ix = 0; ix < losses.Count; ++ix )
                        {
                            MenuItem item = new MenuItem();
                            // A zero loss shows the plain title; any other loss appends its value
                            // cast to int, so a loss of 97.98 reads "Title (97)".
                            if( losses[ix] != 0.0 )
                            {
                                item.Header = String.Format( "{0} ({1})", mod.DisplayTitle,
                                    (int)mod.GetNeutralLoss( ix + 1 ).Value );
                            }
                            else
                            {
                                item.Header = mod.DisplayTitle;
                            }
                            item.CommandParameter = new Tuple<int, PurifierModification>( ix + 1, mod );
                            item.IsCheckable = true;
                            // Checked only when the run carries this modification with the
                            // neutral-loss index equal to ix.
                            item.IsChecked = run.IsModified && run.VariableModification == mod &&
                            ix == run.NeutralLossIndex;
                            item.Click += run.Modification_Selected;
                            if( !mod.IsHidden )
                            {
                                sequenceEditor_.ContextMenu.Items.Add( item );
                            }
                            else
                            {
                                // Hidden modifications share one submenu, created on first need
                                // and added after all visible items.
                                if( hidden == null )
                                {
                                    hidden = new MenuItem{ Header = Purifier.IDS_HIDDEN_MODIFICATION };
                                }
                                hidden.Items.Add( item );
                            }
                        }
                    }
                    else
                    {
                        MenuItem item = new MenuItem();
                        item.Header = mod.DisplayTitle;
                        item.CommandParameter = mod;
                        item.IsCheckable = true;
                        item.IsChecked = run.IsModified && run.VariableModification == mod;
                        item.Click += run.Modification_Selected;
                        if( !mod.IsHidden )
                        {
                            sequenceEditor_.ContextMenu.Items.Add( item );
                        }
                        else
                        {
                            if( hidden == null )
                            {
                                hidden = new MenuItem{ Header = Purifier.IDS_HIDDEN_MODIFICATION };
                            }
                            hidden.Items.Add( item );
                        }
                    }
                }

                if( hidden != null )
                {
                    sequenceEditor_.ContextMenu.Items.Add( hidden );
                }
                
                // show the menu
                sequenceEditor_.ContextMenu.IsOpen = true;
            }

            // Marked handled so the editor's own right-click behaviour does not run as well.
            e.Handled = true;
        }


        void sequenceEditor__PreviewTextInput( object sender, TextCompositionEventArgs e )
        {
            int position = sequenceEditor_.Document.ContentStart.GetOffsetToPosition( sequenceEditor_.CaretPosition );
            TextPointer guardian = sequenceEditor_.CaretPosition;

            //insert the sequence
            string text = e.TextComposition.Text.ToUpper();
            // Typed text is upper-cased and cleaned; rejected characters are swallowed, because
            // the event is always marked handled.
            text = cleanSequence( text );

            if( !text.IsNullOrWhiteSpace() )
            {
                // The flag surrounds the insertion so the TextChanged handler knows to step the
                // caret past the new residue.
                inserting_ = true;
                guardian.InsertTextInRun( text );
                inserting_ = false;
            }
            e.Handled = true;
        }


        void sequenceEditor__TextChanged( object sender, TextChangedEventArgs e )
        {
            // The handler detaches itself because reformatting and caret moves change the document
            // again. The finally block always reattaches it and clears inserting_, including on
            // the early return.
            sequenceEditor_.TextChanged -= sequenceEditor__TextChanged;
            try
            {
                string sequence = sequenceEditor_.ConvertContentsToString();
                if( sequence == documentText_ )
                {
                    return;
                }

                documentText_ = sequence;
                TextPointer start, end;
                start = sequenceEditor_.Document.ContentStart;
                end = sequenceEditor_.CaretPosition;

                // Offsets count element boundaries as well as characters, so they are only
                // compared or restored against the same document start, never read as residue
                // counts.
                int positionIx = start.GetOffsetToPosition( end );
                int lastIx = start.GetOffsetToPosition( sequenceEditor_.Document.ContentEnd );
                Boolean oldLast = false;
                try
                {
                    // The caret counts as at the end when its next context position is the content
                    // end or it sits two symbols before the end; failing to compute this also
                    // counts as at the end.
                    if( start.GetOffsetToPosition( end.GetNextContextPosition( LogicalDirection.Forward ) ) == lastIx ||
                        positionIx == lastIx - 2 )
                    {
                        oldLast = true;
                    }
                }
                catch
                {
                    oldLast = true;
                }

                // Reformatting can restructure the runs, so start is read again before any offset
                // is turned back into a position.
                paragraph_.RefreshSequenceFormatting();
                try
                {
                    start = sequenceEditor_.Document.ContentStart;

                    if( inserting_ )
                    {
                        try
                        {
                            // When inserting, the caret goes to the end if it was there; otherwise
                            // it moves two symbols on, or four if no text follows that point. Any
                            // failure drops it at the content end.
                            if( oldLast )
                            {
                                sequenceEditor_.CaretPosition = sequenceDocument_.ContentEnd;
                            }
                            else
                            {
                                sequenceEditor_.CaretPosition = start.GetPositionAtOffset( positionIx + 2, LogicalDirection.Forward );
                                try
                                {
                                    if( sequenceEditor_.CaretPosition.GetTextInRun( LogicalDirection.Forward ).IsNullOrWhiteSpace() )
                                    {
                                        sequenceEditor_.CaretPosition = start.GetPositionAtOffset( positionIx + 4, LogicalDirection.Forward );
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                            sequenceEditor_.CaretPosition = sequenceDocument_.ContentEnd;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Without an insertion, the caret is put back at its old offset, or at
                            // the end if that offset no longer exists.
                            sequenceEditor_.CaretPosition = start.GetPositionAtOffset( positionIx, LogicalDirection.Forward );
                        }
                        catch
                        {
                            try
                            {
                                sequenceEditor_.CaretPosition = sequenceEditor_.Document.ContentEnd;
                            }
                            catch
                            {
                            }
                        }                            
                    }

                    // Layout is updated on a background pass, and a redraw is queued behind it so
                    // it runs after the reformatting has settled.
                    sequenceEditor_.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Background, new Action( () =>
                    {
                        sequenceEditor_.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Background, new Action( InvalidateVisual ) );
                        sequenceEditor_.UpdateLayout();
                    } ) );
                } 
                catch
                {
                }
            }
            finally
            {
                if( inserting_ )
                {
                    inserting_ = false;
                }
                sequenceEditor_.TextChanged += sequenceEditor__TextChanged;
            }
        }
        #endregion
    }
    #endregion
}

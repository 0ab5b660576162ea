/*
 * Builds the grid for a sample map table and gives it spreadsheet-style editing. PrepareDataGrid
 * creates one text column per column name, bound through the row indexer by header text, and wires
 * Cut, Copy, Paste, Delete and "add integer series" commands into the grid's context menu and
 * command bindings. Each CanExecute handler refuses when the grid is read-only, then checks the
 * shape of the selection and, for paste, the clipboard contents. The Execute handlers write
 * straight into PurifierDataTableRow values keyed by header text, then commit or cancel grid edits
 * and refresh the items. PrepareDataGrid must run first, because every handler reads the table_ it
 * stores.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Tables;
using quasanix.purifier.gui.settings;

namespace quasanix.purifier.gui.Dialogs
{
   public class SampleMapTableDataSource : PurifierDataTableDataSource
   {

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="document">GUIProjectDocument to which new table will
      /// be added.</param>
      /// <param name="columnNames"></param>
      internal SampleMapTableDataSource( GUIProjectDocument document, params string[] columnNames )
         :
         base( document, columnNames )
      {
      }

      /// <summary>
      /// Rebuilds the grid's columns for the supplied table and attaches the editing commands.
      /// Columns are cleared first, so a later call does not duplicate them. Each column binds to
      /// the row indexer with its own name, for example "[Sample]", and only the raw-file column is
      /// read-only.
      /// </summary>
      public override void PrepareDataGrid( PurifierDataTable table )
      {
         table_ = table;
         grid_ = table_.Table;

         grid_.Columns.Clear();

         // Each row takes the table's fixed-format flag before the columns are bound.
         foreach ( PurifierDataTableRow s in Data )
            s.IsFixedFormat = table_.IsFixedFormat;

         foreach ( string s in columns_ )
         {
            DataGridTextColumn c = new DataGridTextColumn()
                         {
                            Header = s,
                            Binding = new Binding( string.Format("[{0}]",s) ),
                            CellStyle = new Style(typeof(DataGridCell)),
                            Visibility = System.Windows.Visibility.Visible,
                            IsReadOnly = ( s == Purifier.IDH_RAW_FILE )
                         };

            grid_.Columns.Add(c);
         }

         table_.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( table__PropertyChanged );

         // to support multiple selections and copy/paste
         table_.dataGrid_.SelectionUnit = DataGridSelectionUnit.Cell;

         // to support delete of cell contents
         table_.dataGrid_.PreviewKeyDown -= new KeyEventHandler( handleDeleteKey );
         // The handler is removed before it is added, so preparing the same grid again does not
         // attach it twice and run each Delete key press twice.
         table.dataGrid_.PreviewKeyDown += new KeyEventHandler( handleDeleteKey );

         // context menu (with copy and paste functionality)
         table.dataGrid_.ContextMenu = new ContextMenu();

         table.MouseRightButtonUp -= new MouseButtonEventHandler( table_MouseButtonUp );
         table.MouseRightButtonUp += new MouseButtonEventHandler( table_MouseButtonUp );

         table.dataGrid_.ContextMenu.Items.Add( new MenuItem() { Command = ApplicationCommands.Cut } );
         table.dataGrid_.ContextMenu.Items.Add( new MenuItem() { Command = ApplicationCommands.Copy } );
         table.dataGrid_.ContextMenu.Items.Add( new MenuItem() { Command = ApplicationCommands.Paste } );
         table.dataGrid_.ContextMenu.Items.Add( new MenuItem() { Command = ApplicationCommands.Delete } );
         table.dataGrid_.ContextMenu.Items.Add( new Separator());
         table.dataGrid_.ContextMenu.Items.Add( new MenuItem() { Header = Purifier.IDH_ADD_INTEGER_SERIES, Command = LFQSampleMapPanel.AddIntegerSeries } );

         // Copies exclude the header row, so copied cells paste back as plain data rows.
         table_.dataGrid_.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;

         table_.dataGrid_.CommandBindings.Add( new CommandBinding( ApplicationCommands.Paste, doPaste, canPaste ) );
         table_.dataGrid_.CommandBindings.Add( new CommandBinding( ApplicationCommands.Cut, doCut, canCut ) );
         table_.dataGrid_.CommandBindings.Add( new CommandBinding( ApplicationCommands.Delete, doDelete, canDelete ) );
         table_.dataGrid_.CommandBindings.Add( new CommandBinding( LFQSampleMapPanel.AddIntegerSeries, addIntegerSeries, canAddIntegerSeries ) );
      }

      private void doDelete( object sender, ExecutedRoutedEventArgs e )
      {
         deleteSelectedCellContents( false );
      }

      /// <summary>
      /// Enabled only when more than one cell is selected, no selected column is read-only and at
      /// least one selected cell holds non-blank text. This matches deleteSelectedCellContents,
      /// which clears only multi-cell selections.
      /// </summary>
      private void canDelete( object sender, CanExecuteRoutedEventArgs e )
      {
         e.CanExecute = !table_.dataGrid_.IsReadOnly;
         if ( !e.CanExecute )
            return;

         // can only delete cells when more than 1 cell is selected
         // and contains data
         e.CanExecute = false;
         // Once one non-blank cell has been found, the loop keeps running only to check the
         // remaining cells for read-only columns.
         if ( table_.dataGrid_.SelectedCells.Count > 1)
         {
            bool cellSelected = false;
            foreach ( DataGridCellInfo c in table_.dataGrid_.SelectedCells)
            {
               if (!c.Column.IsReadOnly)
               {
                  if( !cellSelected )
                     cellSelected = !(( c.Item as PurifierDataTableRow )[c.Column.Header.ToString()] ).IsNullOrWhiteSpace( );    

               }
               else
               {
                  e.CanExecute = false;
                  return;                 
               }
            }
            e.CanExecute = cellSelected;
         }
      }

      /// <summary>
      /// Runs the grid's own Copy command first, so the clipboard holds the values before they are
      /// cleared.
      /// </summary>
      private void doCut( object sender, ExecutedRoutedEventArgs e )
      {
         ApplicationCommands.Copy.Execute( sender, table_.dataGrid_ );

         deleteSelectedCellContents( false );
      }

      /// <summary>
      /// Unlike delete, cut is allowed for a single cell, but every selected column must be
      /// editable and at least one selected cell must be non-blank.
      /// </summary>
      private void canCut( object sender, CanExecuteRoutedEventArgs e )
      {
         e.CanExecute = !table_.dataGrid_.IsReadOnly;
         if ( !e.CanExecute )
            return;

         // can only cut cells when at least one cell is selected
         // and one of them has data and all editable
         if ( table_.dataGrid_.SelectedCells.Count == 0 )
         {
            e.CanExecute = false;
            return;
         }
         bool cellSelected = false;
         foreach ( DataGridCellInfo c in table_.dataGrid_.SelectedCells )
         {
            if ( c.Column.IsReadOnly )
            {
               e.CanExecute = false;
               return;
            }
            if( !cellSelected )
               cellSelected = !(( c.Item as PurifierDataTableRow )[c.Column.Header.ToString()] ).IsNullOrWhiteSpace( );

         }
         e.CanExecute = cellSelected;
      }

      /// <summary>
      /// Returns the clipboard data split up into the data rows each containing the
      /// split out across the specified columns.  Can handle tab or comma separated values.  The
      /// cells can also contain new lines.
      /// </summary>
      /// <returns></returns>
      private List<string[]> getClipboardData( )
      {
         // Returns one string array per non-blank clipboard line. CSV data is preferred and split
         // with SplitCSV; otherwise plain text is split on tabs. For example, text
         // "a\tb\r\nc\td\r\n" gives ["a","b"] and ["c","d"], and the empty string after the last
         // CRLF is dropped.
         List<string[]> data = new List<string[]>( );

         IDataObject iData = Clipboard.GetDataObject( );
         object parsedData = null;
         bool isCVS = false;

         List<string> clipboardLines = new List<string>( );

         // prefer CVS over tab separated values
         if ((parsedData = iData.GetData( DataFormats.CommaSeparatedValue ) ) != null )
         {
            isCVS = true;
            clipboardLines.AddRange((parsedData as string).Split(new string[] { "\r\n" }, StringSplitOptions.None));
         }
         else if ( ( parsedData = iData.GetData( DataFormats.Text ) ) != null )
            clipboardLines.AddRange((parsedData as string).Split(new string[] { "\r\n" }, StringSplitOptions.None));

         foreach ( string line in clipboardLines )
         {
            if ( !line.IsNullOrWhiteSpace( ) )
            {
               if ( isCVS )
                  data.Add( line.SplitCSV( ).ToArray( ) );
               else
                  data.Add( line.Split( new char[] { '\t' } ) );
            }
         }
         return data;
      }

      /// <summary>
      /// Data must hold at least one row after the base call, because the last row is indexed
      /// directly.
      /// </summary>
      public override void AddRowValue( string column, string value )
      {
         base.AddRowValue( column, value );

         // Stop numbers being re-formatted when user inserts them.
         Data[Data.Count - 1].FormatNumbers = false;
      }

      #region Command Handlers
      /// <summary>
      /// Writes 1, 2, 3 … into the selected cells in the order of SelectedCells, which is the
      /// selection order rather than necessarily the row order.
      /// </summary>
      private void addIntegerSeries( object sender, ExecutedRoutedEventArgs e )
      {
         for ( int i = 0; i < table_.dataGrid_.SelectedCells.Count; i++ )
         {
            DataGridCellInfo cell = table_.dataGrid_.SelectedCells[i];
            string columnTitle = cell.Column.Header.ToString();
            int columnIndex = cell.Column.DisplayIndex;

            ( cell.Item as PurifierDataTableRow )[columnTitle] = "" + ( i + 1 );
         }

         // Called twice so that both the pending cell edit and the row edit are committed,
         // followed by a refresh so the grid re-reads the values set through the indexer.
         table_.dataGrid_.CommitEdit();
         table_.dataGrid_.CommitEdit();

         table_.dataGrid_.Items.Refresh();
      }

      /// <summary>
      /// Enabled only for two or more selected cells that all share one column DisplayIndex; a
      /// selection that spans columns disables it.
      /// </summary>
      private void canAddIntegerSeries( object sender, CanExecuteRoutedEventArgs e )
      {
         e.CanExecute = !table_.dataGrid_.IsReadOnly;
         if ( !e.CanExecute )
            return;

         // can only add integers  when there is more than one cell selected
         if ( table_.dataGrid_.SelectedCells.Count < 2 )
         {
            e.CanExecute = false;
            return;
         }

         int ? selectionColumnIndex = null;

         // check that each column has the same display index - all cells are in the same column
         foreach ( DataGridCellInfo c in table_.dataGrid_.SelectedCells )
         {
            if ( !selectionColumnIndex.HasValue )
               selectionColumnIndex = c.Column.DisplayIndex;
            else if ( selectionColumnIndex.Value != c.Column.DisplayIndex )
            {
               e.CanExecute = false;
               return;
            }
         }

         e.CanExecute = true;
      }

      /// <summary>
      /// Pastes clipboard rows and columns. With a single selected cell, the block is written
      /// starting at that cell, down and to the right. With a larger selection, clipboard row i and
      /// column j go to the i-th lowest selected row and the j-th lowest selected column.
      /// </summary>
      private void doPaste( object sender, ExecutedRoutedEventArgs e )
      {
         List<string[]> data = getClipboardData();

         int rowIndex = table_.dataGrid_.Items.IndexOf(table_.dataGrid_.SelectedCells[0].Item);
         int columnIndex = table_.dataGrid_.SelectedCells[0].Column.DisplayIndex;

         IList<DataGridCellInfo> selectedCells = table_.dataGrid_.SelectedCells;

         List<int> selectedRows = selectedCells.Select( c => table_.dataGrid_.Items.IndexOf( c.Item ) ).Distinct().OrderBy( r => r ).ToList();
         List<int> selectedColumns = selectedCells.Select( c => c.Column.DisplayIndex ).Distinct().OrderBy( c => c ).ToList();

         for ( int i = 0; i < data.Count; i++ )
         {
            string[] rowData = data[i];

            int modifiedRowIndex = rowIndex + i;

            for( int j = 0; j < rowData.Length; j++ )
            {
               int modifiedColumnIndex = columnIndex + j;

               if ( selectedCells.Count == 1 )
               {
                  // if we don't have a preselected range, start pasting where the cell is
                  table_.TableData[modifiedRowIndex][table_.dataGrid_.Columns[modifiedColumnIndex].Header.ToString()] = rowData[j];
               }
               else
               {
                  // otherwise paste into the existing cell selection
                  DataGridCellInfo selectedCell = selectedCells.FirstOrDefault( c => table_.dataGrid_.Items.IndexOf( c.Item ) == selectedRows[i] && c.Column.DisplayIndex == selectedColumns[j] );

                  // set the value for the cell
                  if ( selectedCell.Column != null )
                     ( selectedCell.Item as PurifierDataTableRow )[selectedCell.Column.Header.ToString()] = rowData[j];
               }
            }
         }

         // Called twice to abandon any pending cell edit and then the row edit, so an open editor
         // does not write its stale text over the pasted values; the refresh then shows the new
         // row contents.
         table_.dataGrid_.CancelEdit();
         table_.dataGrid_.CancelEdit();

         table_.dataGrid_.Items.Refresh( );
      }

      /// <summary>
      /// Reads the clipboard again on every CanExecute query. Paste is refused when the clipboard
      /// has no non-blank lines or when any selected column is read-only.
      /// </summary>
      private void canPaste( object sender, CanExecuteRoutedEventArgs e )
      {
         e.CanExecute = !table_.dataGrid_.IsReadOnly;
         if ( !e.CanExecute )
            return;

         // don't allow paste into read only cells
         // allow paste depending on what is in the clipboard if it will fit into the cells

         List<string[]> clipboardData = getClipboardData();

         if ( clipboardData.Count == 0 )
         {
            e.CanExecute = false;       // can't paste nothing
            return;
         }

         int clipboardNumRows = clipboardData.Count;
         // The block width is the longest line, so ragged clipboard rows are measured by their
         // widest row.
         int clipboardNumColumns = clipboardData.Select( r => r.Length ).Max();

         HashSet<int> columnIndexes = new HashSet<int>();
         HashSet<int> rowIndexes = new HashSet<int>();
         foreach ( DataGridCellInfo cell in table_.dataGrid_.SelectedCells )
         {
            if ( cell.Column.IsReadOnly )
            {
               e.CanExecute = false;
               return;
            }
            columnIndexes.Add( cell.Column.DisplayIndex );
            rowIndexes.Add( table_.dataGrid_.Items.IndexOf( cell.Item ) );
         }

         // With no cells selected, control skips this branch and the count checks below fail,
         // since the clipboard has at least one row. Paste is therefore disabled and doPaste never
         // reads an empty selection.
         if ( table_.dataGrid_.SelectedCells.Count == 1 )
         {
            // if one cell only selected - will paste in clipboard beginning at that cell
            if ( clipboardNumRows ==  1 && clipboardNumColumns == 1 )
            {
               e.CanExecute = true;
               return;
            }

            // check possible row indexes
            int minRowIndex = rowIndexes.Min();
            // Example: anchor row 8 with 3 clipboard rows in a 10-row table gives 11 > 10, so
            // paste is refused; anchor row 7 gives 10 and fits rows 7 to 9.
            int maxRowIndex = rowIndexes.Max() + clipboardNumRows;

            if ( ( maxRowIndex - minRowIndex ) < clipboardNumRows || maxRowIndex > table_.TableData.Count )
            {
               e.CanExecute = false;
               return;
            }

            // check possible column indexes
            int minColumnIndex = columnIndexes.Min();
            int maxColumnIndex = columnIndexes.Max() + clipboardNumColumns;

            if ( ( maxColumnIndex - minColumnIndex ) < clipboardNumColumns || maxColumnIndex > table_.dataGrid_.Columns.Count )
            {
               e.CanExecute = false;
               return;
            }
            e.CanExecute = true;
            return;
         }

         // if more than one cell is selected then they must cover exactly 
         // the same number of rows and columns as the clipboard data
         if ( clipboardNumRows != rowIndexes.Count )
         {
            e.CanExecute = false;
            return;
         }

         if ( clipboardNumColumns != columnIndexes.Count )
         {
            e.CanExecute = false;
            return;
         }
         e.CanExecute = true;
      }

      private void table_MouseButtonUp( object sender, MouseButtonEventArgs e )
      {
      }

      /// <summary>
      /// Delete and Backspace are marked handled only when a multi-cell clear happened; otherwise
      /// the grid handles the key itself.
      /// </summary>
      private void handleDeleteKey( object sender, KeyEventArgs e )
      {
         if ( e.Handled )
            return;
         if ( e.Key == Key.Delete || e.Key == Key.Back  )
            e.Handled = deleteSelectedCellContents( true );
      }

      /// <summary>
      /// Returns true only when more than one cell is selected and the grid is editable. Read-only
      /// columns inside the selection are passed over, and the other cells are set to "".
      /// </summary>
      private bool deleteSelectedCellContents( bool fromKeyPress )
      {
         if ( table_.dataGrid_.IsReadOnly )
            return false;

         if ( table_.dataGrid_.SelectedCells.Count > 1)
         {
            foreach ( DataGridCellInfo selectedCell in table_.dataGrid_.SelectedCells)
            {
               if ( !selectedCell.Column.IsReadOnly )
               {
                  int rowIndex = table_.dataGrid_.Items.IndexOf( selectedCell.Item );
                  table_.TableData[rowIndex][selectedCell.Column.Header.ToString()] = "";
               }
            }
            try
            {
               table_.dataGrid_.CommitEdit();
               table_.dataGrid_.CommitEdit();
               table_.dataGrid_.Items.Refresh();
               } catch {}
            return true;
         }
         return false;
      }
      #endregion
   }
}

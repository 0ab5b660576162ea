/*
 * A DataGrid user control fed by a PurifierDataTableDataSource. Assigning DataSource has the
 * source rebuild the grid's columns. The control then shows the source's row collection through
 * its default collection view, bound asynchronously. IsFixedFormat changes flow back to the rows:
 * the control raises PropertyChanged, and the source, which subscribed during PrepareDataGrid,
 * copies the flag onto every row. The source's rows are filled with StartNewRow and AddRowValue,
 * each value landing in the last row.
 */
namespace quasanix.purifier.gui.Tables
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using quasanix.purifier.gui.Lib;
  using quasanix.purifier_api;
  using quasanix.purifier_api.distillerdata;
  using quasanix.purifier_api.errors;


  public partial class PurifierDataTable : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Registered under the name "IsShowHeader" and wrapped by IsShowRowHeader. The row-header
    /// template is built in the CLR setter, not in a change callback, so only assignments through
    /// IsShowRowHeader change the header.
    /// </summary>
    public static readonly DependencyProperty IsShowHeaderProperty = DependencyProperty.Register( "IsShowHeader", typeof( Boolean ), typeof( PurifierDataTable ) );

    public Boolean IsShowRowHeader
    {
      get { return (Boolean)GetValue( PurifierDataTable.IsShowHeaderProperty ); }
      set
      {
        if (IsShowRowHeader != value)
        {
          SetValue( PurifierDataTable.IsShowHeaderProperty, value );
          if (value)
          {
            FrameworkElementFactory factory = new FrameworkElementFactory( typeof( TextBlock ) );
            // The header text comes from the enclosing DataGridRow's Header, which
            // DataGrid_LoadingRow fills. The font size is bound to this control's TextSize.
            factory.SetValue( TextBlock.TextProperty, new Binding( "Header" ) { RelativeSource = new RelativeSource( RelativeSourceMode.FindAncestor, typeof( DataGridRow ), 1 ) } );
            factory.SetValue( TextBlock.FontSizeProperty, new Binding( "TextSize" ) { Source = this } );
            dataGrid_.RowHeaderTemplate = new DataTemplate() { VisualTree = factory };
          }
          else
          {
            dataGrid_.RowHeaderTemplate = null;
          }
        }
      }
    }

    /// <summary>
    /// Its change callback pushes the value to the inner grid, so bindings and styles that set
    /// IsReadOnly take effect too, not only the CLR setter.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register( "IsReadOnly", typeof( Boolean ),
                                                                                                typeof( PurifierDataTable ),
                                                                                                new FrameworkPropertyMetadata( onIsReadOnlyChanged ) );

    public Boolean IsReadOnly
    {
      get { return (Boolean)GetValue( PurifierDataTable.IsReadOnlyProperty ); }
      set
      {
        if (IsReadOnly != value)
        {
          SetValue( PurifierDataTable.IsReadOnlyProperty, value );
        }
      }
    }

    public static readonly DependencyProperty IsFixedFormatProperty = DependencyProperty.Register( "IsFixedFormat", typeof( Boolean ),
                                                                                                   typeof( PurifierDataTable ) );

    public Boolean IsFixedFormat
    {
      get { return (Boolean)GetValue( PurifierDataTable.IsFixedFormatProperty ); }
      set
      {
        // True exactly when the new value differs from the current one. The PropertyChanged raised
        // here is what the data source listens for to update its rows.
        if (IsFixedFormat == !value)
        {
          SetValue( PurifierDataTable.IsFixedFormatProperty, value );
          raisePropertyChanged( "IsFixedFormat" );
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public ObservableCollection<PurifierDataTableRow> TableData { get; private set; }
    public ICollectionView Source{ get; private set; }

    public DataGrid Table { get { return dataGrid_; } }

    public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register( "DataSource", typeof( PurifierDataTableDataSource ),
                                                                                                typeof( PurifierDataTable ) );

    public PurifierDataTableDataSource DataSource
    {
      get { return (PurifierDataTableDataSource)GetValue( PurifierDataTable.DataSourceProperty ); }
      // A null value is ignored and the previous source stays. PrepareDataGrid runs before Source
      // is replaced, so the columns exist when the new rows arrive. Each assignment subscribes
      // that source to PropertyChanged.
      set
      {
        if (value != null)
        {
          SetValue( PurifierDataTable.DataSourceProperty, value );
          value.PrepareDataGrid( this );
          TableData = value.Data;
          Source = CollectionViewSource.GetDefaultView( TableData );
          Table.SetBinding( ItemsControl.ItemsSourceProperty, new Binding( "Source" ) { Source = this, IsAsync = true } );
          raisePropertyChanged( "TableData" );
        }
      }
    }

    public PurifierDataTable()
    {
      TableData = new ObservableCollection<PurifierDataTableRow>();
      InitializeComponent();
    }

    internal void DataGrid_LoadingRow( object sender, DataGridRowEventArgs e )
    {
      if (IsShowRowHeader)
      {
        // Example: the first row gets "1". This runs each time a row is loaded, so the number
        // follows the row's current index.
        e.Row.Header = (e.Row.GetIndex() + 1).ToString();
      }
    }

    private static void onIsReadOnlyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      if (e.Property == PurifierDataTable.IsReadOnlyProperty)
      {
        (d as PurifierDataTable).dataGrid_.IsReadOnly = (Boolean)e.NewValue;
      }
    }

    private void raisePropertyChanged( String property )
    {
      if (PropertyChanged != null) PropertyChanged( this, new PropertyChangedEventArgs( property ) );
    }
  }


  public class PurifierDataTableDataSource
  {
    protected DataGrid grid_;
    protected PurifierDataTable table_;
    protected List<String> columns_;
    protected GUIProjectDocument document_;

    public ObservableCollection<PurifierDataTableRow> Data { get; private set; }

    public PurifierDataTableDataSource( GUIProjectDocument document, params String[] columnNames )
    {
      document_ = document;
      columns_ = new List<String>();
      columns_.AddRange( columnNames );
      Data = new ObservableCollection<PurifierDataTableRow>();
    }

    /// <summary>
    /// Clears and rebuilds the columns from the names given to the constructor. Each column binds
    /// through the row's string indexer as "[name]", and its font size is bound to
    /// GeneralPrefs.WpfFontSize. Rows added before the table existed get its IsFixedFormat here.
    /// </summary>
    public virtual void PrepareDataGrid( PurifierDataTable table )
    {
      table_ = table;
      grid_ = table_.Table;

      grid_.Columns.Clear();
      foreach (PurifierDataTableRow dataRow in Data)
      {
        dataRow.IsFixedFormat = table_.IsFixedFormat;
      }

      foreach (String colName in columns_)
      {
        DataGridTextColumn col = new DataGridTextColumn() { Header = colName, Binding = new Binding( String.Format( "[{0}]", colName ) ), CellStyle = new Style( typeof( DataGridCell ) ), Visibility = Visibility.Visible };
        col.CellStyle.Setters.Add( new Setter( TextBlock.FontSizeProperty,
                                               new Binding( "WpfFontSize" ) { Source = document_.ProjectManager.DistillerData.GeneralPrefs } ) );
        grid_.Columns.Add( col );
      }

      table_.PropertyChanged += table__PropertyChanged;
    }

    protected void table__PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if (e.PropertyName == "IsFixedFormat")
      {
        foreach (PurifierDataTableRow dataRow in Data)
        {
          dataRow.IsFixedFormat = table_.IsFixedFormat;
        }
      }
    }

    public void StartNewRow()
    {
      Data.Add( new PurifierDataTableRow( document_ ) );
      // Before PrepareDataGrid there is no table, so the row keeps its default flag until
      // PrepareDataGrid copies it.
      if (table_ != null) Data[Data.Count - 1].IsFixedFormat = table_.IsFixedFormat;
    }
    /// <summary>
    /// Throws for a name not given to the constructor. It writes into the last row and starts one
    /// only when there are none. Example: with columns "A" and "B", AddRowValue("A","1"),
    /// AddRowValue("B","2"), StartNewRow(), AddRowValue("A","3") gives two rows.
    /// </summary>
    public virtual void AddRowValue( String column, String value )
    {
      if (!columns_.Contains( column )) throw ( ErrorCodes_e.IDS_ERR_PURIFIERTABLE_BADCOLUMNNAME.GenerateException( column ) );
      if (Data.Count == 0) StartNewRow();
      Data[Data.Count - 1][column] = value;
    }
  }
}

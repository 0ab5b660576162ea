namespace quasanix.purifier.gui.Tables
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Media;
  using quasanix.msparser;
  using quasanix.purifier.gui.settings;
  using quasanix.purifier_api;
  using quasanix.purifier_api.distillerdata;
  using quasanix.purifier_api.errors;
  using quasanix.purifier_api.Fragment;
  using quasanix.purifier_api.internalclasses;
  using PurifierApiExtensionMethods;
  
  // Shows modified residues in blue text
  public class ResidueModifiedConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      try
      {
        DataGridCell cell = value as DataGridCell;
        // A null value makes this line throw, which is caught below and gives black.
        FragmentRow frow = cell.DataContext as FragmentRow;

        return frow != null && frow.modified_ ? Brushes.Blue : Brushes.Black;
      }
      catch ( System.Exception e )
      {
        // the only way that we can get an exception here is if the "value" parameter is not as expected.
        ms_loggingmonitor.getDefaultMonitor().LogException( e );
        return Brushes.Black;
      }
    }

    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
    {
      throw ( new NotSupportedException() );
    }

    #endregion
  }


  public partial class FragmentMatchConverter : IValueConverter
  {
    private MSMSFragmentation fragmentation_;
    public MultiMap<int, DataGridColumn> Columns { get; set;}
    public MassList MassList { get; set; }
    public MSMSFragmentation Fragmentation
    {
      get { return fragmentation_; }
      set { fragmentation_ = value; }
    }
    public Dictionary<int, bool> IonInternal { get; set;}

    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      DataGridCell cell = value as DataGridCell;
      FragmentRow frow = cell.DataContext as FragmentRow;
      // The column's series id is the first key in Columns that lists this column; First() throws
      // if the column is in no series.
      int ionseries = Columns.GetKeysForValue( cell.Column ).First();
      // Only series ids of 4 and above are ever coloured; lower ids always draw black.
      if (ionseries >= 4)
      {
        // Charge is the column's 1-based position within its series, so the second column of a
        // series maps to charge 2.
        int charge = Columns[ionseries].IndexOf( cell.Column ) + 1;
        // Series 4 is looked up under charge 0 rather than by column position.
        if (ionseries == 4) charge = 0;

        if (frow != null && frow.IsCellRed( ionseries, charge )) return Brushes.Red;
      }

      return Brushes.Black;
    }
    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
    {
      throw ( new NotSupportedException() );
    }
  }

  /// <summary>
  /// One table row keyed by "fragid,charge" strings for both values and red marks.
  /// </summary>
  public class FragmentRow
  {
    Dictionary<string, string> values_;
    private Dictionary<string, bool> red_;

    public int NumDeciTable
    {
      get { return numDeciTable_; }
      set
      {
        if (numDeciTable_ != value)
        {
          numDeciTable_ = value;
          // Builds a composite format such as "{0:F3}" for NumDeciTable 3, used by the indexer for
          // numeric cells.
          deciFormat_ = String.Format( "{0}{1}{2}", "{0:F", NumDeciTable, "}" );
        }
      }
    }

    private string deciFormat_;
    private int numDeciTable_;

    internal bool modified_;

    public FragmentRow( int rowN, int rowC, string seq, bool modified = false )
    {
      values_ = new Dictionary<string, string>();
      // Negative fragment ids hold the row's fixed columns: -1 the N-terminal number, -2 the
      // C-terminal number, -3 the residue.
      values_["-1,0"] = String.Format( "{0}", rowN );
      values_["-2,0"] = String.Format( "{0}", rowC );
      values_["-3,0"] = seq;
      modified_ = modified;

      // Setting this after the field is still 0 makes the setter build deciFormat_; the indexer
      // needs it before any numeric cell is read.
      NumDeciTable = 1;

      red_ = new Dictionary<string, bool>();
    }

    public string this[int fragid, int charge]
    {
      get
      {
        String key = String.Format( "{0},{1}", fragid, charge );

        if (values_.ContainsKey( key ))
        {
          // Cells with a positive charge hold numbers stored as text and are reformatted at the
          // current precision on every read, e.g. "123.456" with NumDeciTable 2 shows "123.46";
          // charge 0 or below returns the stored text unchanged.
          return (charge > 0) ? String.Format( deciFormat_, values_[key].ToDouble( 0.0 ) ) : values_[key];
        }
        else
        {
          return (string.Empty);
        }
      }
      set
      {
        String key = String.Format( "{0},{1}", fragid, charge );
        values_[key] = value;
      }
    }
    public Double? GetFragmentValueDbl( int fragid, int charge )
    {
      Double? retvalue = null;

      // Only positive-charge cells hold masses; the fixed columns and charge 0 always give null.
      if (charge > 0)
      {
        String key = String.Format( "{0},{1}", fragid, charge );
        if (values_.ContainsKey( key ) && values_[key].IsNumeric())
        {
          retvalue = values_[key].ToDouble( 0.0 );
        }
      }
      return retvalue;
    }
    public void SetCellRed( int fragid, int charge, bool red )
    {
      String key = String.Format( "{0},{1}", fragid, charge );
      red_[key] = red;
    }
    public bool IsCellRed( int fragid, int charge )
    {
      String key = String.Format( "{0},{1}", fragid, charge );
      // A cell never marked is not red.
      return red_.ContainsKey( key ) && red_[key];
    }
  }

  /// <summary>
  /// Links one fragment's mass error to the row and cell it came from.
  /// </summary>
  struct FragmentMassError
  {
    internal double Mass { get; set;}
    internal double DeltaDa { get; set;}
    internal int MascotIonSeries { get; set;}
    internal int Charge { get; set;}
    internal FragmentRow TableRow { get; set;}
    internal String ToolTip { get; set;}
  }
}
namespace quasanix.purifier.gui.Tables
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Text;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Markup;
  using quasanix.msparser;
  using quasanix.purifier.gui.Dialogs;
  using quasanix.purifier.gui.Lib;
  using quasanix.purifier.gui.resources;
  using quasanix.purifier.gui.settings;
  using quasanix.purifier.gui.Utilities;
  using quasanix.purifier_api;
  using quasanix.purifier_api.Digest;
  using quasanix.purifier_api.distillerdata;
  using quasanix.purifier_api.errors;
  using quasanix.purifier_api.internalclasses;
  using PurifierApiExtensionMethods;
  
  /// <summary>
  /// Interaction logic for ProteinDigestTable.xaml
  /// </summary>
  public partial class ProteinDigestTable : UserControl, INotifyPropertyChanged
  {
    private EnzymeDigest digest_;
    private GeneralPreferences preferences_;
    private double fontSize_;

    public string StartResColumnTitle { get { return Purifier.IDS_RES_START; } }
    public string EndResColumnTitle { get { return Purifier.IDS_RES_END; } }
    public string MoverZColumnTitle { get { return Purifier.TXT_MOVERZ; } }
    public string ObservedColumnTitle { get { return Purifier.IDS_PEPTABLE_OBSERVED; } }
    public string MrExpColumnTitle { get { return Purifier.IDS_MREXP; } }
    public string MrCalcColumnTitle { get { return Purifier.IDS_PEPTABLE_MRCALC; } }
    public string DeltaColumnTitle { get { return Purifier.IDS_PEPTABLE_DELTA; } }
    public string ChargeColumnTitle { get { return Purifier.IDS_PEAK_HEADER_CHARGE; } }
    public string MissedCleavagesColumnTitle { get { return Purifier.IDS_MISS; } }
    public string SequenceColumnTitle { get { return Purifier.IDS_SEQUENCE; } }
    public string ModificationsColumnTitle { get { return Purifier.IDS_MATCHTABLE_MODIFICATION; } }
    internal DataGrid DataGrid { get { return dgDigest_; } }

    internal Graphs.MassErrorGraph MassErrorGraph{ get; set; }
    internal EnzymeDigest EnzymeDigest
    {
      get { return digest_; }
      set
      {
        if (digest_ != value)
        {
          digest_ = value;
          if (digest_ != null)
          {
            // Preferences are set before filling so the number converter and font size use this
            // digest's settings.
            Preferences = digest_.Manager.DistillerData.GeneralPrefs;
            populateTableData();
          }
          else
          {
            // Clearing a large table can be slow, so a wait cursor is shown.
            using (new WFHLongWaitHelper( PurifierGUISettings.PurifierApplication ))
            {
              using (new WaitCursor())
              {
                TableData.Clear();
              }
            }
          }
        }
      }
    }
    internal GeneralPreferences Preferences
    {
      get { return preferences_; }
      set
      {
        if (preferences_ != value)
        {
          // Unhooks the old preferences so their changes no longer reach this table.
          if (preferences_ != null) preferences_.PropertyChanged -= preferences__PropertyChanged;
          preferences_ = value;
          // A null value would throw here.
          preferences_.PropertyChanged += preferences__PropertyChanged;
          TextSize = Preferences.WpfFontSize();
        }
      }
    }
    internal double TextSize
    {
      get { return fontSize_; }
      set
      {
        if (fontSize_ != value)
        {
          fontSize_ = value;
          dgDigest_.FontSize = TextSize;
          RaisePropertyChanged();
        }
      }
    }

    public ObservableCollection<TableDigestEntry> TableData { get; private set; }

    public ProteinDigestTable()
    {
      TableData = new ObservableCollection<TableDigestEntry>();

      InitializeComponent();
      msInitialise();
    }
    private void msInitialise()
    {
      // Font size follows TextSize through a binding, so setting TextSize updates the grid.
      dgDigest_.SetBinding( DataGrid.FontSizeProperty, new Binding( "TextSize" ) { Source = this } );
      resStartColumn_.Header = StartResColumnTitle;
      resEndColumn_.Header = EndResColumnTitle;
      moverzColumn_.Header = MoverZColumnTitle;
      observedColumn_.Header = ObservedColumnTitle;
      mrExpColumn_.Header = MrExpColumnTitle;
      mrCalcColumn_.Header = MrCalcColumnTitle;
      deltaColumn_.Header = DeltaColumnTitle;
      chargeColumn_.Header = ChargeColumnTitle;
      missedColumn_.Header = MissedCleavagesColumnTitle;
      sequenceColumn_.Header = SequenceColumnTitle;
      modificationsColumn_.Header = ModificationsColumnTitle;
    }
    private void populateTableData()
    {
      if (EnzymeDigest != null)
      {
        using (new WFHLongWaitHelper( this.FindPurifierApplication().ScanViewManager, this.FindPurifierApplication().ExplorerTreesManager ))
        {
          using (new WaitAndTaskTimer( "populateTableData()", ms_loggingmonitor.getDefaultMonitor(), ErrorCodes_e.IDS_ERROR_DISTILLERAPI_TABLES_POPULATETABLEDATA ))
          {
            // The converter is a resource of the grid and gets the current preferences before rows
            // are added so new cells format with them.
            object resource = dgDigest_.TryFindResource( "floatNumberConverter" );
            if (resource != null)
            {
              ((TableNumberValueConverter)resource).Preferences = Preferences;
            }
            TableData.Clear();

            DigestGlue digestGlue = null;

            mdroapi.IPeakList2 peakList = EnzymeDigest.PeakList;
            Action act = () =>
              {
                digestGlue = EnzymeDigest.Calculate( peakList );
              };
            Boolean? isApiDllamdro = PurifierApiEnvironment.IsMDRONTA;
            // Under this environment the calculation runs on a worker task and is waited on;
            // otherwise it runs on the calling thread.
            if (isApiDllamdro == true) Task.Factory.StartNew( act ).WaitForCompleted( null );
            else act();

            mdroapi.IPeakCollection peaks = null;
            if (peakList != null) peaks = peakList.Peaks;

            // digestGlue is null here if the calculation set nothing, and this line would throw.
            DigestList digestlist = digestGlue.DigestList;
            int index = 0;
            DigestEntry digestEntry;

            // Add all matches/peptides to table and graph (if available) along with relevant
            // observed peaks.
            while ((digestEntry = digestlist.GetNext()) != null)
            {
              // Index is 1-based for display, so the entry just added sits at index - 1.
              index++;

              TableData.Add( new TableDigestEntry( digestEntry, index, peaks ) );
              // Only matched peptides go onto the mass error graph.
              if (MassErrorGraph != null && TableData[index - 1].Matched) MassErrorGraph.AddData( TableData[index - 1] );
            }
          }
        }
      }
      else TableData.Clear();
    }

    private void preferences__PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if (e.PropertyName == "NumDeciTable")
      {
        foreach (TableDigestEntry digest in TableData)
        {
          // A new decimal count needs the bound numeric cells to reformat.
          digest.RaiseDoublePropertiesChanged();
        }
      }
      else if (e.PropertyName == "FontSize")
      {
        TextSize = (sender as GeneralPreferences).WpfFontSize();
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged( [CallerMemberName] String property = "" )
    {
      if (PropertyChanged != null) PropertyChanged( this, new PropertyChangedEventArgs( property ) );
    }

    #endregion INotifyPropertyChanged Members

    internal void ProteinView_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if (e.PropertyName == "EnzymeDigest" && sender is ProteinViewPanel)
      {
        EnzymeDigest = ((ProteinViewPanel)sender).EnzymeDigest;
      }
    }
  }


  public class TableDigestEntry : INotifyPropertyChanged
  {
    private DigestEntry source_;
    private mdroapi.IPeakCollection peaks_;
    private double? observed_;
    private bool observedSet_;
    private double? mrexp_;
    private bool mrExpSet_;
    private string varmods_;

    /// <summary>
    /// Peak id 0 or below means no observed peak matched.
    /// </summary>
    public bool Matched { get { return source_.PeakID > 0; } }
    public int Index { get; private set; }
    public int StartRes { get { return source_.StartResidue; } }
    public int EndRes { get { return source_.EndResidue; } }
    public double MoverZ { get { return source_.MoverZ; } }
    public double? Observed
    {
      get
      {
        // The lookup runs once; the flag is set before the try so a failed lookup leaves null and
        // is not retried.
        if (Matched && peaks_ != null && !observedSet_)
        {
          observedSet_ = true;
          try
          {
            observed_ = peaks_[source_.PeakID].MZRatio;
          }
          catch
          {
          }
        }

        return observed_;
      }
    }
    public double? MrExp
    {
      get
      {
        if (Matched && peaks_ != null && !mrExpSet_)
        {
          mrExpSet_ = true;
          try
          {
            mrexp_ = peaks_[source_.PeakID].Mr;
          }
          catch
          {
            // If the peak gives no Mr, it is derived from the observed m/z at charge 1.
            if (Observed != null) mrexp_ = CalcMass.CalcRelMassFromMZ( (double)Observed, 1 );
          }
        }

        return mrexp_;
      }
    }
    public double CalcMr { get { return source_.CalculatedMr; } }
    public double? Delta
    {
      get
      {
        if (MrExp != null)
        {
          // Delta is experimental minus calculated Mr, e.g. 1000.52 - 1000.50 = 0.02; null when
          // there is no experimental mass.
          return (double)MrExp - CalcMr;
        }
        else
        {
          return null;
        }
      }
    }
    public int Charge { get { return source_.Charge; } }
    public int MissedCleavages { get { return source_.MissedCleavages; } }
    public string Sequence { get { return source_.Sequence; } }
    public string Modifications
    {
      get
      {
        // The modifications string is built once and cached; no modifications gives an empty
        // string.
        if (varmods_ == null)
        {
          StringBuilder sb = new StringBuilder();
          for (int n = 0; n < source_.VarModCount; n++)
          {
            // Modifications are joined by single spaces.
            sb.AppendFormat( "{0}{1}", (n > 0 ? " " : ""), source_.GetVarMod( n ) );
          }
          varmods_ = sb.ToString();
        }
        return varmods_;
      }
    }

    public TableDigestEntry( DigestEntry source, int index, mdroapi.IPeakCollection peaks )
    {
      source_ = source;
      Index = index;
      peaks_ = peaks;
    }

    public void RaiseDoublePropertiesChanged()
    {
      raisePropertyChanged( "MoverZ" );
      raisePropertyChanged( "Observed" );
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    private void raisePropertyChanged( [CallerMemberName] String property = "" )
    {
      if (PropertyChanged != null) PropertyChanged( this, new PropertyChangedEventArgs( property ) );
    }

    #endregion
  }
}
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
            // The header text binds to the header of the enclosing DataGridRow, which
            // DataGrid_LoadingRow sets to the 1-based row number.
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
        // Only a change of value is stored and announced, so listeners see each change once.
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
      set
      {
        // A null source is ignored and the previous one stays.
        if (value != null)
        {
          SetValue( PurifierDataTable.DataSourceProperty, value );
          // The grid columns must be built before the rows are bound to it.
          value.PrepareDataGrid( this );
          TableData = value.Data;
          Source = CollectionViewSource.GetDefaultView( TableData );
          // Rows load asynchronously through the default view of TableData.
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
        // Row numbers are 1-based.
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
    /// Rebuilds all columns from the column names and copies the table's fixed-format flag to
    /// existing rows.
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
        // Each column binds to the row's indexer with the column name, so names must match keys
        // used in AddRowValue.
        DataGridTextColumn col = new DataGridTextColumn() { Header = colName, Binding = new Binding( String.Format( "[{0}]", colName ) ), CellStyle = new Style( typeof( DataGridCell ) ), Visibility = Visibility.Visible };
        col.CellStyle.Setters.Add( new Setter( TextBlock.FontSizeProperty,
                                               new Binding( "WpfFontSize" ) { Source = document_.ProjectManager.DistillerData.GeneralPrefs } ) );
        grid_.Columns.Add( col );
      }

      // Each call adds another handler, so preparing the same table twice repeats the flag
      // updates.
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
      // Before PrepareDataGrid there is no table, so new rows keep their default format flag.
      if (table_ != null) Data[Data.Count - 1].IsFixedFormat = table_.IsFixedFormat;
    }
    public virtual void AddRowValue( String column, String value )
    {
      // Unknown column names throw rather than add a column.
      if (!columns_.Contains( column )) throw ( ErrorCodes_e.IDS_ERR_PURIFIERTABLE_BADCOLUMNNAME.GenerateException( column ) );
      // The first value starts a row when none exists; later values fill the last row until
      // StartNewRow is called.
      if (Data.Count == 0) StartNewRow();
      Data[Data.Count - 1][column] = value;
    }
  }
}

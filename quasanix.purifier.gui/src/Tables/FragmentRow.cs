/*
 * Builds the fragment table's rows and the two converters that colour its cells. FragmentRow keeps
 * every cell as a string in a dictionary keyed "fragid,charge". Keys -1, -2 and -3 at charge 0
 * hold the two row numbers and the sequence from the constructor. Values at positive charge are
 * shown rounded to NumDeciTable places. A separate per-cell flag map holds the red marks.
 * FragmentMatchConverter finds a cell's ion series and charge from its column, then asks the row
 * whether that cell is red. ResidueModifiedConverter turns text blue for rows built as modified.
 */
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

    /// <summary>
    /// Expects the DataGridCell itself, not its value. Any exception is logged and gives black
    /// text, so the binding never fails.
    /// </summary>
    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      try
      {
        DataGridCell cell = value as DataGridCell;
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

    /// <summary>
    /// Works out the series as the first key in Columns whose column list holds this cell's column.
    /// Series below 4 are always black. For higher series the charge is the column's 1-based
    /// position in that series' list, except series 4, which is looked up at charge 0. Example: the
    /// third column of series 5 checks IsCellRed(5, 3).
    /// </summary>
    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      DataGridCell cell = value as DataGridCell;
      FragmentRow frow = cell.DataContext as FragmentRow;
      int ionseries = Columns.GetKeysForValue( cell.Column ).First();
      if (ionseries >= 4)
      {
        int charge = Columns[ionseries].IndexOf( cell.Column ) + 1;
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
          // Example: NumDeciTable 3 gives the format "{0:F3}". The field starts at 0, so the
          // constructor's NumDeciTable = 1 goes through this branch. That is what makes
          // deciFormat_ non-null before the indexer uses it.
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
      values_["-1,0"] = String.Format( "{0}", rowN );
      values_["-2,0"] = String.Format( "{0}", rowC );
      values_["-3,0"] = seq;
      modified_ = modified;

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
    /// <summary>
    /// Returns null for charge 0 or below, a missing key, or a stored string that fails IsNumeric.
    /// </summary>
    public Double? GetFragmentValueDbl( int fragid, int charge )
    {
      Double? retvalue = null;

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
    /// <summary>
    /// Cells never passed to SetCellRed count as not red.
    /// </summary>
    public bool IsCellRed( int fragid, int charge )
    {
      String key = String.Format( "{0},{1}", fragid, charge );
      return red_.ContainsKey( key ) && red_[key];
    }
  }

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

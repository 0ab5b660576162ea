/*
 * Shows the peptides of an enzyme digest in a data grid, one row per digest entry, and keeps the
 * grid's font size and number formatting in step with the general preferences. Setting
 * EnzymeDigest, either directly or through ProteinView_PropertyChanged when a ProteinViewPanel
 * reports "EnzymeDigest", takes the preferences from the digest's manager and rebuilds TableData
 * by calculating the digest against its peak list. Matched rows are also passed to the mass error
 * graph when one is attached. A "NumDeciTable" preference change makes each row re-raise its
 * numeric properties, and a "FontSize" change updates TextSize. Each TableDigestEntry wraps one
 * DigestEntry and reads its observed values from the peak collection lazily, at most once.
 */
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
        // Assigning the same digest again does nothing, so the table is not rebuilt needlessly.
        if (digest_ != value)
        {
          digest_ = value;
          if (digest_ != null)
          {
            // Preferences must be set before populating, because populateTableData hands them to
            // the grid's number converter.
            Preferences = digest_.Manager.DistillerData.GeneralPrefs;
            populateTableData();
          }
          else
          {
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
          // The old preferences are unsubscribed so their changes no longer reach this table.
          if (preferences_ != null) preferences_.PropertyChanged -= preferences__PropertyChanged;
          preferences_ = value;
          preferences_.PropertyChanged += preferences__PropertyChanged;
          // Setting preferences also applies their font size straight away, not only on a later
          // "FontSize" change.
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
          // Raising the notification lets the FontSize binding made in msInitialise see the new
          // size.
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
      // The grid's font size is bound to this control's TextSize, with this control as the binding
      // source.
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
            // TryFindResource returns null when the resource is absent, in which case the
            // converter is simply left unchanged.
            object resource = dgDigest_.TryFindResource( "floatNumberConverter" );
            if (resource != null)
            {
              ((TableNumberValueConverter)resource).Preferences = Preferences;
            }
            // Clearing first keeps row indices in step with TableData positions, which the graph
            // lookup below relies on.
            TableData.Clear();

            DigestGlue digestGlue = null;

            mdroapi.IPeakList2 peakList = EnzymeDigest.PeakList;
            Action act = () =>
              {
                digestGlue = EnzymeDigest.Calculate( peakList );
              };
            Boolean? isApiDllamdro = PurifierApiEnvironment.IsMDRONTA;
            // A null or false IsMDRONTA runs the calculation on the calling thread; only true runs
            // it on a task and waits for it to finish.
            if (isApiDllamdro == true) Task.Factory.StartNew( act ).WaitForCompleted( null );
            else act();

            mdroapi.IPeakCollection peaks = null;
            // With no peak list, peaks stays null and every row later reports null Observed and
            // MrExp.
            if (peakList != null) peaks = peakList.Peaks;

            DigestList digestlist = digestGlue.DigestList;
            int index = 0;
            DigestEntry digestEntry;

            // Add all matches/peptides to table and graph (if available) along with relevant
            // observed peaks.
            while ((digestEntry = digestlist.GetNext()) != null)
            {
              // Index is raised before the row is added, so rows are numbered from 1 and
              // TableData[index - 1] is the row just added; the first entry has index 1 and sits
              // at TableData[0].
              index++;

              TableData.Add( new TableDigestEntry( digestEntry, index, peaks ) );
              // Only matched rows, those with a PeakID above zero, are plotted on the mass error
              // graph.
              if (MassErrorGraph != null && TableData[index - 1].Matched) MassErrorGraph.AddData( TableData[index - 1] );
            }
          }
        }
      }
      else TableData.Clear();
    }

    private void preferences__PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      // Only the displayed values change here, so rows are re-announced rather than rebuilt.
      if (e.PropertyName == "NumDeciTable")
      {
        foreach (TableDigestEntry digest in TableData)
        {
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
      // The sender check guards the cast below; other senders or property names are ignored.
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
    /// A PeakID of zero or below means the peptide matched no observed peak.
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
        // The lookup runs only for matched rows with a peak collection, and only on the first
        // read.
        if (Matched && peaks_ != null && !observedSet_)
        {
          // The flag is set before the lookup so that a failed read is not retried; observed_ then
          // stays null.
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
        // As with Observed, the flag is set first so the peak is read at most once.
        if (Matched && peaks_ != null && !mrExpSet_)
        {
          mrExpSet_ = true;
          try
          {
            mrexp_ = peaks_[source_.PeakID].Mr;
          }
          catch
          {
            // If the peak's Mr cannot be read, it is derived from the observed m/z with a charge
            // of 1 instead.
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
        // Delta is experimental minus calculated mass, so MrExp 1000.52 and CalcMr 1000.50 give
        // 0.02; it is null whenever MrExp is.
        if (MrExp != null)
        {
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
        // The joined text is cached; with no variable modifications it is an empty string, which
        // is cached too.
        if (varmods_ == null)
        {
          StringBuilder sb = new StringBuilder();
          for (int n = 0; n < source_.VarModCount; n++)
          {
            // Modifications are separated by single spaces, so two modifications A and B give "A
            // B".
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

    /// <summary>
    /// Raised by the table when the "NumDeciTable" preference changes, so that bound cells re-read
    /// these values through the converter.
    /// </summary>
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

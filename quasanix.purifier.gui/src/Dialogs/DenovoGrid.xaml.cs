/*
 * User control showing de novo assignments for one solution source, titled with that solution's
 * full sequence. Setting DenovoSource raises change notices for itself and for the title; the
 * fragment ion table subscribes to this control's PropertyChanged in the constructor, so it
 * receives the same notices as the bindings, and it is also handed the mass error graph there.
 */
using System.ComponentModel;
using System.Windows.Controls;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Graphs;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Tables;


namespace quasanix.purifier.gui.Dialogs
{
  /// <summary>
  /// Interaction logic for DenovoGrid.xaml
  /// </summary>
  public partial class DenovoGrid : UserControl, INotifyPropertyChanged
  {

    IDeNovoSolutionProvider denovo_;

    #region Properties


    public IDeNovoSolutionProvider DenovoSource
    {
      get
      {
        return denovo_;
      }
      set
      {
        if(denovo_ != value)
        {
          denovo_ = value;
          raisePropertyChanged("DenovoSource");

          raisePropertyChanged("DocumentPanelTitle");
        }
      }
    }


    public string DocumentPanelTitle
    {
      get
      {
        // Without a source the title is empty instead of formatting a missing sequence.
        if(DenovoSource != null)
          return string.Format(Purifier.IDH_DENOVO_MATCH, DenovoSource.DeNovoSolution.GetFullSeq());

        return string.Empty;
      }
    }

    public string TableHeaderText
    {
      get{ return Purifier.IDH_DENOVO_ASSIGNMENTS; }
    }

    #endregion

    #region Constructors

    public DenovoGrid()
    {
      InitializeComponent();
      
      // The table's handler receives every property notice raised by this control, not only
      // DenovoSource changes.
      PropertyChanged += new PropertyChangedEventHandler(fragmentIonsTable_.DenovoSource_PropertyChanged);
      fragmentIonsTable_.MassErrorGraph = massErrorGraph_;
    }

    #endregion

    #region INotifyPropertyChanged implementation

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
      
    private void raisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }


    #endregion
  }
}

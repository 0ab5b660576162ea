/*
 * A modal window asks whether a search should be loaded, with or without quantitation, and closes
 * itself as if OK were clicked after a 30-second countdown. The constructor formats the countdown
 * text and creates a one-second System.Timers.Timer, which starts once the window is Loaded. Each
 * tick decrements countDown_ and rebuilds the bound TimerMessage; at zero it stops the timer and
 * clicks OK on the UI thread, which sets DialogResult. Opening the format options dialog pauses
 * the countdown and resumes it afterwards. After the dialog returns, callers read IsLoadSearch and
 * IsLoadQuant and should Dispose it to release the timer.
 */
using quasanix.purifier_api;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.Dialogs
{
  /// <summary>
  /// Interaction logic for LoadSearchDlg.xaml
  /// </summary>
  public partial class LoadSearchDlg : Window, INotifyPropertyChanged, IDisposable
  {

    /// <summary>
    /// Search whose SearchDisplaySettings the format options dialog is given and, when the user
    /// confirms changes, replaces.
    /// </summary>
    Search search_;

    public string Header
    {
      get { return Purifier.TXT_LOAD_SEARCH; }
    }

    public string OkText
    {
      get { return Purifier.TXT_OK; }
    }

    public string FormatOptionsText
    {
      get { return Purifier.TXT_FORMAT_OPTION; }
    }

    public string DontLoadSrch
    {
      get { return Purifier.TXT_DONTLOAD_SEARCH; }
    }

    public string LoadSrch
    {
      get { return Purifier.TXT_LOAD_SEARCH; }
    }

    public string LoadSrchQuant
    {
      get { return Purifier.TXT_LOAD_SEARCH_QUANT; }
    }

    public bool HasQuantResults { get; private set; }

    /// <summary>
    /// Negation of HasQuantResults for XAML bindings; it never raises PropertyChanged, which holds
    /// because HasQuantResults is only set in the constructor.
    /// </summary>
    public bool NoQuantResults { get { return !HasQuantResults; } }

    public LoadSearchDlg(Search search, bool hasQuantitationResults)
    {
      search_ = search;
      HasQuantResults = hasQuantitationResults;
      InitializeComponent();

      // Bindings in the XAML resolve against this window's own properties.
      DataContext = this;

      // Field initializers run before the constructor body, so countDown_ is already 30 here and
      // the first text shows the full count before any tick.
      TimerMessage = string.Format(Purifier.IDS_SEARCH_IMPORT_TIMER, HasQuantResults ? Purifier.TXT_SEARCHQUANT_RESULTS : Purifier.TXT_SEARCH_RESULTS, countDown_);
      Loaded += new RoutedEventHandler(loadSearchDlg_Loaded);
      // Elapsed fires on a thread-pool thread rather than the UI thread, which is why the tick
      // handler goes through the Dispatcher to touch the button.
      timer_ = new System.Timers.Timer(1000);
      timer_.Elapsed += new System.Timers.ElapsedEventHandler(timer__Elapsed);
    }

    private string timerMessage_;
    public string TimerMessage
    {
      get { return timerMessage_; }
      set
      {
        if (timerMessage_ != value)
        {
          timerMessage_ = value;
          raisePropertyChanged("TimerMessage");
        }
      }
    }

    int countDown_ = 30;

    private bool disposed_ = false;
    private System.Timers.Timer timer_;

    void timer__Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // The guard keeps the count from going below zero if an Elapsed event is still queued when
      // the timer is stopped.
      if (countDown_ > 0)
      {
        countDown_--;
      }

      TimerMessage = string.Format(Purifier.IDS_SEARCH_IMPORT_TIMER, HasQuantResults ? Purifier.TXT_SEARCHQUANT_RESULTS : Purifier.TXT_SEARCH_RESULTS, countDown_);

      // After 30 ticks, about 30 seconds, the count reaches 0 and the dialog accepts itself.
      if (countDown_ == 0)
      {
        timer_.Stop();
        // Raising ClickEvent sends the routed Click to the button's handlers just as a user click
        // would; Invoke runs it synchronously on the window's thread at Input priority, because
        // DialogResult may only be set from that thread.
        this.Dispatcher.Invoke(new Action(() => { ok_.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }), System.Windows.Threading.DispatcherPriority.Input);
      }
    }

    /// <summary>
    /// Starting the timer here, rather than in the constructor, keeps the countdown from running
    /// before the window appears.
    /// </summary>
    void loadSearchDlg_Loaded(object sender, RoutedEventArgs e)
    {
      timer_.Start();
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void raisePropertyChanged(string p)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(p));
      }
    }

    #endregion // INotifyPropertyChanged Members

    

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed timer is released; disposed_ turns later calls into no-ops.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (!disposed_)
        {
          if (timer_ != null)
          {
            timer_.Dispose();
          }

          disposed_ = true;
        }
      }
    }

    #endregion

    #region Controls events

    void ok__Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the window and makes ShowDialog return true.
      DialogResult = true;
    }
    #endregion // Controls events

    #region Bindable Properties

    public bool IsLoadSearch
    {
      get
      {
        // An unchecked or indeterminate (null) dontLoad_ counts as loading the search.
        return !(dontLoad_.IsChecked ?? false);
      }
    }

    public bool IsLoadQuant
    {
      get
      {
        // A null check state counts as not loading quantitation.
        return (loadSearchAndQuant_.IsChecked ?? false);
      }
    }

    #endregion // Bindable Properties

    /// <summary>
    /// The countdown is paused so it cannot auto-accept while the nested dialog is open; countDown_
    /// is not reset, so it resumes from where it stopped.
    /// </summary>
    void formatOptions__Click(object sender, RoutedEventArgs e)
    {
      if (timer_ != null)
      {
        timer_.Stop();
      }

      FormatOptionsDlg dlg = new FormatOptionsDlg()
      {
        YellowOptionsVisibility = Visibility.Hidden,
        ReplicateOptionsVisibility = Visibility.Hidden
      };

      dlg.Owner = this;

      if (search_ != null)
      {
        dlg.SetDisplayOptions(search_.SearchDisplaySettings, search_);
      }

      bool? result = dlg.BusyShowDialog();

      // Settings are replaced only when the user confirmed and the blue panel reports changes; the
      // yellow and replicate panels are hidden above, so only blue options apply.
      if (result.HasValue && result.Value && dlg.BlueChanges != FormatOptionsBluePanel.FormatOptionsChanges_e.NO_CHANGES)
      {
        search_.SearchDisplaySettings = dlg.BlueOptions;
      }

      if (timer_ != null)
      {
        timer_.Start();
      }
    }
  }
}

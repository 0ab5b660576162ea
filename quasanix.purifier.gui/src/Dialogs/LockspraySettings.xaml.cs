/*
 * A user control edits a lock spray calibration settings object through bindable properties. Each
 * property reads and writes CalibrationSettings directly and raises PropertyChanged for itself and
 * for every property derived from the same field, such as IsEnable and IsDisable from Disable, or
 * IsAuto and IsUseFunction from Function. The constructor loads the stored settings and fills the
 * tolerance unit and function lists before InitializeComponent, so the bindings find them
 * populated. Assigning a new CalibrationSettings notifies all settings properties so the view
 * reloads. Lock masses are changed in place in the Masses list by the button handlers. Because a
 * List raises no change events, each handler refreshes the list box by hand. IsValid records
 * whether the tolerance text is numeric.
 */
using quasanix.purifier_api;
using quasanix.purifier_api.Calibration;
using quasanix.purifier.gui.resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
  /// <summary>
  /// Interaction logic for LockspraySettings.xaml
  /// </summary>
  public partial class LockspraySettings : UserControl, INotifyPropertyChanged
  {
    #region Data Members

    private quasanix.purifier_api.Calibration.LockSpraySettings settings_ = null;
    private bool valid_;
    #endregion // DataMembers

    public LockspraySettings()
    {
      settings_ = new quasanix.purifier_api.Calibration.LockSpraySettings();
      settings_.Load();

      // The loaded flag is remembered before the XAML is built so that, if setting up the bindings
      // changes Disable, the check after InitializeComponent restores the loaded value.
      bool disabled = settings_.Disable;

      DeltaUnitsEnum = new List<string>();
      DeltaUnitsEnum.Add("m/z");
      DeltaUnitsEnum.Add("ppm");

      Functions = new List<int>();
      // Function numbers run from 1 to 10; 0 is absent because Function 0 means automatic
      // selection (IsAuto).
      for (int funcn = 1; funcn <= 10; ++funcn)
      {
        Functions.Add(funcn);
      }

      this.InitializeComponent();

      // valid_ starts false, so this assignment raises IsValid and IsValidAndEnabled once the
      // bindings exist.
      IsValid = true;

      if (IsDisable != disabled)
      {
        IsDisable = disabled;
      }
    }

    public bool IsValid
    {
      get {return valid_; }
      set
      {
        if (valid_ != value)
        {
          valid_ = value;
          raisePropertyChanged("IsValid");
          raisePropertyChanged("IsValidAndEnabled");
        }
      }
    }

    public bool IsValidAndEnabled
    {
      // IsEnabled here is the control's own UIElement.IsEnabled, combined with validity of the
      // tolerance text.
      get { return IsValid && IsEnabled; }
    }

    public string TitleText { get { return Purifier.TXT_LOCKSPRAY_CALIBRATION; } }
    public string EnableText { get { return Purifier.TXT_ENABLE; } }
    public string DisableText { get { return Purifier.TXT_DISABLE; } }

    public string ToleranceText { get { return Purifier.TXT_TOLERANCE; } }

    public string AverageOverText { get { return Purifier.TXT_AVERAGE_OVER; } }
    public string ScansText { get { return Purifier.TXT_SCANS; } }
    
    public string FunctionText { get { return Purifier.TXT_FUNCTION; } }
    public string AutoText { get { return Purifier.TXT_AUTO; } }
    public string UseFunctionText { get { return Purifier.TXT_USE_FUNCTION; } }

    public string LockMassesText { get { return Purifier.TXT_LOCK_MASSES; } }
    public string AddButtonText { get { return Purifier.TXT_ADD; } }
    public string UpText { get { return Purifier.TXT_UP; } }
    public string DownText { get { return Purifier.TXT_DOWN; } }
    public string RemoveText { get { return Purifier.TXT_REMOVE; } }

    public LockSpraySettings CalibrationSettings
    {
      get { return settings_; }
      set
      {
        if (settings_ != value)
        {
          settings_ = value;

          // Every property that reads from settings_ is notified so bound controls reload from the
          // new object.
          raisePropertyChanged("Delta");
          raisePropertyChanged("IsEnable");
          raisePropertyChanged("IsDisable");
          raisePropertyChanged("DeltaUnits");
          raisePropertyChanged("Function");
          raisePropertyChanged("IsAuto");
          raisePropertyChanged("IsUseFunction");
          raisePropertyChanged("Scans");
          raisePropertyChanged("Masses");
        }
      }
    }

    #region Settings

    public double Delta
    {
      get { return CalibrationSettings.Delta; }
      set
      {
        // The tolerance is kept non-negative: entering -0.5 stores 0.5, and if 0.5 is already
        // stored nothing changes and nothing is raised.
        if (CalibrationSettings.Delta != Math.Abs(value))
        {
          CalibrationSettings.Delta = Math.Abs(value);

          raisePropertyChanged("Delta");
        }
      }
    }

    public List<string> DeltaUnitsEnum { get; set; }

    public string DeltaUnits
    {
      get
      {
        // Any unit other than ppm reads as m/z.
        if (CalibrationSettings.ToleranceUnits == LockSpraySettings.LockSprayTolUnits.ppm)
        {
          return "ppm";
        }

        return "m/z";
      }

      set
      {
        // Only the exact strings "ppm" and "m/z" are recognised; any other value is ignored and
        // leaves the units unchanged.
        if ((value == "ppm" && CalibrationSettings.ToleranceUnits != LockSpraySettings.LockSprayTolUnits.ppm) ||
            (value == "m/z" && CalibrationSettings.ToleranceUnits != LockSpraySettings.LockSprayTolUnits.mz))
        {
          CalibrationSettings.ToleranceUnits = value == "ppm" ? LockSpraySettings.LockSprayTolUnits.ppm : LockSpraySettings.LockSprayTolUnits.mz;

          raisePropertyChanged("DeltaUnits");
        }
      }
    }

    public bool IsEnable
    {
      get { return !CalibrationSettings.Disable; }

      set
      {
        // The comparison goes through the getter, so value is checked against the inverse of the
        // stored Disable flag.
        if (IsEnable != value)
        {
          CalibrationSettings.Disable = !value;

          raisePropertyChanged("IsEnable");
          raisePropertyChanged("IsDisable");
        }
      }
    }

    public bool IsDisable
    {
      get { return CalibrationSettings.Disable; }

      set
      {
        if (CalibrationSettings.Disable != value)
        {
          CalibrationSettings.Disable = value;

          raisePropertyChanged("IsEnable");
          raisePropertyChanged("IsDisable");
        }
      }
    }

    public List<int> Functions { get; set; }

    public int Function
    {
      get { return CalibrationSettings.Function; }

      set
      {
        if (CalibrationSettings.Function != value)
        {
          CalibrationSettings.Function = value;

          raisePropertyChanged("Function");
          raisePropertyChanged("IsAuto");
          raisePropertyChanged("IsUseFunction");
        }
      }
    }

    public bool IsAuto
    {
      get
      {
        // Function 0 encodes automatic selection; IsAuto and IsUseFunction are the two sides of
        // one choice over the same field.
        return CalibrationSettings.Function == 0;
      }

      set
      {
        // Setting false is ignored; leaving auto mode happens through IsUseFunction's setter,
        // which assigns a non-zero function.
        if (value && CalibrationSettings.Function != 0)
        {
          Function = 0;
        }
      }
    }

    public bool IsUseFunction
    {
      get
      {
        return CalibrationSettings.Function != 0;
      }

      set
      {
        // When switching away from auto, the combo box's selection supplies the function, or 1 if
        // nothing is selected; for example, SelectedIndex 2 gives Functions[2], which is 3.
        if (value && IsAuto)
        {
          if (cboxFunctions_.SelectedIndex == -1)
          {
            Function = 1;
          }
          else
          {
            Function = Functions[cboxFunctions_.SelectedIndex];
          }
        }
      }
    }

    /// <summary>
    /// The empty setter means edits happen only in place on the settings' own list, through the
    /// button handlers below.
    /// </summary>
    public List<double> Masses
    {
      get { return CalibrationSettings.Masses; }
      set
      {
      }
    }

    public int Scans
    {
      get { return CalibrationSettings.Scans; }
      set
      {
        if (CalibrationSettings.Scans != value)
        {
          CalibrationSettings.Scans = value;

          raisePropertyChanged("Scans");
        }
      }
    }

    #endregion // Settings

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

    #region Controls events

    private void addButton_Click(object sender, RoutedEventArgs e)
    {
      // A negative entry is stored as its absolute value, so "-500.3" adds 500.3; duplicate masses
      // are not rejected.
      if (!newLockMass_.Text.IsNullOrWhiteSpace() && newLockMass_.Text.IsNumeric())
      {
        Masses.Add(Math.Abs(newLockMass_.Text.ToDouble()));
        lockMassesList_.Items.Refresh();
        newLockMass_.Clear();
      }
    }

    private void upButton_Click(object sender, RoutedEventArgs e)
    {
      if (lockMassesList_.SelectedIndex != -1)
      {
        // The selection follows the item only when Move reports a move; at the top, the target
        // index is -1.
        if (Masses.Move(lockMassesList_.SelectedIndex, lockMassesList_.SelectedIndex - 1))
        {
          lockMassesList_.SelectedIndex = lockMassesList_.SelectedIndex - 1;
          lockMassesList_.Items.Refresh();
        }
      }
    }

    private void downButton_Click(object sender, RoutedEventArgs e)
    {
      if (lockMassesList_.SelectedIndex != -1)
      {
        if (Masses.Move(lockMassesList_.SelectedIndex, lockMassesList_.SelectedIndex + 1))
        {
          lockMassesList_.SelectedIndex = lockMassesList_.SelectedIndex + 1;
          lockMassesList_.Items.Refresh();
        }
      }
    }

    private void removeButton_Click(object sender, RoutedEventArgs e)
    {
      if (lockMassesList_.SelectedIndex != -1)
      {
        Masses.RemoveAt(lockMassesList_.SelectedIndex);
        // Clearing the selection keeps the index from pointing past the end of the shortened list.
        lockMassesList_.SelectedIndex = -1;
        lockMassesList_.Items.Refresh();
      }
    }

    private void lockMasses_Selected(object sender, SelectionChangedEventArgs e)
    {
      // The buttons follow the selected position: with three masses, index 0 disables Up and index
      // 2 disables Down. With a single mass, both are disabled and only Remove stays enabled.
      if (lockMassesList_.SelectedIndex != -1)
      {
        removeButton_.IsEnabled = true;

        if (lockMassesList_.SelectedIndex == 0)
        {
          upButton_.IsEnabled = false;
        }
        else
        {
          upButton_.IsEnabled = true;
        }

        if (lockMassesList_.SelectedIndex == (Masses.Count - 1))
        {
          downButton_.IsEnabled = false;
        }
        else
        {
          downButton_.IsEnabled = true;
        }
      }
      else
      {
        upButton_.IsEnabled = false;
        downButton_.IsEnabled = false;
        removeButton_.IsEnabled = false;
      }
    }

    private void newLockMass__TextChanged(object sender, TextChangedEventArgs e)
    {
      // This mirrors the test in addButton_Click, so Add is enabled only when the text would be
      // accepted.
      if (!newLockMass_.Text.IsNullOrWhiteSpace() && newLockMass_.Text.IsNumeric())
      {
        addButton_.IsEnabled = true;
      }
      else
      {
        addButton_.IsEnabled = false;
      }
    }

    private void deltaTextBox__LostFocus(object sender, RoutedEventArgs e)
    {
      // Validity is checked when focus leaves the box, not on each keystroke, and this only sets
      // IsValid; Delta itself is left to the binding.
      string deltaString = deltaTextBox_.Text;

      if (!deltaString.IsNullOrWhiteSpace() && deltaString.IsNumeric())
      {
        IsValid = true;
      }
      else
      {
        IsValid = false;
      }
    }

    #endregion // Controls events
  }
}

/*
 * Holds lockspray settings and moves them between memory and an ini file at a fixed path under the
 * common application data folder. The constructor clears the error state and calls init, which
 * sets the defaults, the key list and the file path. Load and Save walk the same five keys in the
 * "Settings" section, parsing or formatting each one. Both catch any exception, log it, record it
 * in LastError and LastErrorString, and return false. Save reuses the ini object left by Load, so
 * the two share one file handle object.
 */
using quasanix.purifier_api.errors;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Calibration
{
  /// <summary>
  /// Hold lockspray settings
  /// </summary>
  public class LockSpraySettings
  {
    /// <summary>
    /// Lockspray tolerance unit type
    /// </summary>
    public enum LockSprayTolUnits
    {
      /// <summary>
      /// m/z tolerance
      /// </summary>
      moverz,
      /// <summary>
      /// ppm tolerance
      /// </summary>
      ppm,
      /// <summary>
      /// mz is an alias with the same value as moverz, so Save writes "m/z" for either name.
      /// </summary>
      mz = moverz
    }

    /// <summary>
    /// Last error
    /// </summary>
    public ErrorCodes_e LastError { get; private set; }

    /// <summary>
    /// Last error string
    /// </summary>
    public string LastErrorString { get; private set; }

    private bool disable_;
    /// <summary>
    /// Disable lockspray
    /// </summary>
    public bool Disable
    {
      get { return disable_; }
      set
      {
        disable_ = value;
      }
    }

    // delta
    private double delta_;
    /// <summary>
    /// Tolerance
    /// </summary>
    public double Delta
    {
      get { return delta_; }
      set
      {
        delta_ = value;
      }
    }

    private LockSprayTolUnits toleranceUnits_;
    /// <summary>
    /// Tolerance unit
    /// </summary>
    public LockSprayTolUnits ToleranceUnits
    {
      get { return toleranceUnits_; }
      set
      {
        toleranceUnits_ = value;
      }
    }

    // scans
    private int scans_;
    /// <summary>
    /// Number of scans
    /// </summary>
    public int Scans
    {
      get { return scans_; }
      set
      {
        scans_ = value;
        // The value is clamped to 0..10: setting 15 stores 10 and -3 stores 0. Values read by Load
        // pass through here too.
        if (scans_ > 10) scans_ = 10;
        if (scans_ < 0)
          scans_ = 0;
      }
    }

    // function
    private int function_;
    /// <summary>
    /// Lockspray function
    /// </summary>
    public int Function
    {
      get { return function_; }
      set
      {
        function_ = value;
        // The same 0..10 clamp as Scans, also applied to the value read by Load.
        if (function_ > 10) function_ = 10;
        if (function_ < 0)
          function_ = 0;
      }
    }

    /// <summary>
    /// Lockmasses
    /// </summary>
    private List<double> masses_;
    /// <summary>
    /// Lockmasses
    /// </summary>
    public List<double> Masses
    {
      get { return masses_; }
      set
      {
        masses_ = value;
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public LockSpraySettings()
    {
      // Errors are cleared first, so IsValid starts true. If Load later fails partway, keys read
      // before the failure keep their new values and the rest keep these defaults.
      ClearErrors();
      init();
    }

    /// <summary>
    /// Load lockspray settings from lockspray ini file
    /// </summary>
    /// <returns>true = successful, false = failed</returns>
    public bool Load()
    {
      try
      {
        // A new ini object is opened on every Load and kept in inifile_ for later Save calls.
        ErrorCodes_e.LOG_LOADING.LogMessage(ms_loggingmonitor.Source_e.LOGSRC_PEAK_EDITOR, locksprayini_);
        inifile_ = new ms_ini_file(locksprayini_, false);
        // Each key in the fixed list is matched by exact, case-sensitive name to its own branch. A
        // key added to locksprayKeys_ without a branch here is skipped.
        foreach (string key in locksprayKeys_)
        {
          if (key.Equals("DisableLockspray"))
          {
            string val = inifile_.ReadKey(key, "Settings", 1024, "yes");
            // Only yes, 1 or true, in any letter case, disable lockspray. Any other text, such as
            // the "no" that Save writes, enables it.
            Disable = val.EqualsIgnoreCase("yes") || val.EqualsIgnoreCase("1") ||
                      val.EqualsIgnoreCase("true");
          }
          else if (key.Equals("Lockmass"))
          {
            string val = inifile_.ReadKey(key, "Settings", 1024, "");
            Masses.Clear();
            if (!val.IsNullOrWhiteSpace())
            {
              var split = val.Split(new[] {';'});
              foreach (var value in split)
              {
                var dblVal = value.ToDouble(-1.0);
                if (dblVal >= 0.0)
                  Masses.Add(dblVal);
              }
            }
          }
          else if (key.Equals("Delta"))
          {
            string val = inifile_.ReadKey(key, "Settings", 1024, "0.1m/z");
            const string aInt = "1234567890.";
            StringBuilder sb = new StringBuilder();
            StringBuilder sbMz = new StringBuilder();
            // Each character goes either to the number, if it is a digit or '.', or to the unit
            // text. "0.1m/z" gives Delta 0.1 with unit text "m/z", and "5ppm" gives 5 with "ppm".
            // Only the unit text ppm, in any letter case, selects ppm; anything else, including "
            // ppm" with a space, becomes moverz.
            foreach (var cval in val)
            {
              if (aInt.Contains(cval))
                sb.Append(cval);
              else
                sbMz.Append(cval);
            }
            Delta = sb.ToString().ToDouble(0.0);
            if (sbMz.ToString().EqualsIgnoreCase("ppm"))
              ToleranceUnits = LockSprayTolUnits.ppm;
            else
              ToleranceUnits = LockSprayTolUnits.moverz;
          }
          else if (key.Equals("Lockfunction"))
          {
            // Function and Scans are read as integers and then clamped by their setters.
            Function = inifile_.ReadInt(key, "Settings", 0);
          }
          else if (key.Equals("Scans"))
          {
            Scans = inifile_.ReadInt(key, "Settings", 2);
          }
        }
        return true;
      }
      catch (System.Exception e)
      {
        // On failure the error is logged and recorded. Success clears nothing, so an earlier error
        // keeps IsValid false until ClearErrors is called.
        PurifierApiInternalException ex = new PurifierApiInternalException(e);
        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LEVEL_INFORM, ms_loggingmonitor.Source_e.LOGSRC_PEAK_EDITOR, (int)ex.ErrorCode, ex.Message, 0);
        LastError = ex.ErrorCode;
        LastErrorString = ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Save locksprays settings to the lockspray ini file
    /// </summary>
    /// <returns>true = succeed, false = failed</returns>
    public bool Save()
    {
      try
      {
        ErrorCodes_e.LOG_APPLICATION.LogMessage(ms_loggingmonitor.Source_e.LOGSRC_APPLICATION, string.Format("Saving lockspray configuration file {0}", locksprayini_));
        // If Load was never called, a new ini object is opened on the same fixed path.
        if (inifile_ == null)
        {
          inifile_ = new ms_ini_file(locksprayini_, false);
        }
        foreach (string key in locksprayKeys_)
        {
          // val stays empty for Lockmass when Masses is null or empty, and for any key without a
          // branch, so that key is written blank.
          System.String val = string.Empty;

          if (key.Equals("DisableLockspray"))
          {
            val = Disable ? "yes" : "no";
          }
          else if (key.Equals("Lockmass"))
          {
            if (Masses != null)
            {
              if (Masses.Count > 0)
              {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (double mass in Masses)
                {
                  if (sb.Length > 0) sb.Append(";");
                  // Masses are joined with ';' in invariant G8 format, so [556.2771, 1000] gives
                  // "556.2771;1000", which matches the split in Load.
                  sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:G8}", mass);
                }
                val = sb.ToString();
              }
            }
          }
          else if (key.Equals("Delta"))
          {
            string deltaunit = string.Empty;
            if (ToleranceUnits == LockSprayTolUnits.moverz)
              deltaunit = "m/z";
            else if (ToleranceUnits == LockSprayTolUnits.ppm)
              deltaunit = "ppm";
            // Number and unit are written with no space between them: 0.1 with moverz gives
            // "0.1m/z" and 20 with ppm gives "20ppm". Load separates them again character by
            // character.
            val = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:G8}{1}", Delta, deltaunit);
          }
          else if (key.Equals("Lockfunction"))
          {
            val = Function.ToString();
          }
          else if (key.Equals("Scans"))
          {
            val = Scans.ToString();
          }
          // Every key in the list is written, one write per key, and each written pair is logged
          // at debug level.
          inifile_.WriteKey(key, val, "Settings");
          ErrorCodes_e.ERR_DEBUG1.LogMessage(ms_loggingmonitor.Source_e.LOGSRC_PEAK_EDITOR, string.Format("{0}={1}", key, val), ms_loggingmonitor.Source_e.LOGSRC_PEAK_EDITOR.ToString());
        }
        return true;
      }
      catch (System.Exception e)
      {
        PurifierApiInternalException ex = new PurifierApiInternalException(e);
        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LEVEL_INFORM, ms_loggingmonitor.Source_e.LOGSRC_PEAK_EDITOR, (int)ex.ErrorCode, ex.Message, 0);
        LastError = ex.ErrorCode;
        LastErrorString = ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Clear any errors
    /// </summary>
    public void ClearErrors()
    {
      LastError = ErrorCodes_e.ERR_NO_ERROR;
      LastErrorString = System.String.Empty;
    }

    /// <summary>
    /// Is the set of settings valid
    /// </summary>
    /// <returns></returns>
    public bool IsValid()
    {
      // Reflects only the error recorded by Load or Save, not whether the setting values make
      // sense.
      return LastError == ErrorCodes_e.ERR_NO_ERROR;
    }

    #region private_members
    
    // keys
    private string[] locksprayKeys_;
    private string locksprayini_;
    private ms_ini_file inifile_;

    private void init()
    {
      masses_ = new List<double>();
      Disable = true;
      Scans = 2;
      Function = 0;
      Delta = 1.0;
      ToleranceUnits = LockSprayTolUnits.moverz;
      locksprayKeys_ = new string[] { "DisableLockspray", "Lockmass", "Delta", "Lockfunction", "Scans" };
      // Load and Save both use this path; it cannot be changed after construction.
      locksprayini_ = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Labs\\Mascot Distiller\\lockspray.ini");
    }
    #endregion
  }
}

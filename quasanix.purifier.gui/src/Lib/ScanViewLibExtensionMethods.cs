/*
 * Maps ScanViewLib spot, marker, unit and cursor enums to resource display strings, and maps unit
 * types to MDRO units. Values without a case fall back to a "none" or "unknown" string, or to
 * mdroUnitsUnknown. The short unit text reuses the full display text for units that have no short
 * form.
 */
using quasanix.purifier.gui.resources;
using MDROUnits_e = mdroapi.mdroUnits_e;

namespace quasanix.purifier.gui.Lib {
  /// <summary>
  /// Extension methods for ScanViewLib.
  /// </summary>
  public static class ScanViewLibExtensionMethods {
    /// <summary>
    /// Convert to SpotTypes to display string.
    /// </summary>
    /// <param name="spot"></param>
    /// <returns></returns>
    public static string ToDisplayString(this ScanViewLib.SpotTypes spot) {
      switch (spot) {
        // The default label is written first, but case order does not matter in C#. Any value not
        // listed below returns TXT_NONE.
        default: {
            return Purifier.TXT_NONE;
          }
        case ScanViewLib.SpotTypes.ms_SpotCalibration: {
            return Purifier.TXT_CALIBRATE;
          }
        case ScanViewLib.SpotTypes.ms_SpotMSMS: {
            return Purifier.TXT_MS_MS;
          }
        case ScanViewLib.SpotTypes.ms_SpotSurvey: {
            return Purifier.TXT_SURVEY;
          }
        case ScanViewLib.SpotTypes.ms_SpotZoom: {
            return Purifier.TXT_ZOOM;
          }
      }
    }

    /// <summary>
    /// Convert to MarkerStyles to display string.
    /// </summary>
    /// <param name="style"></param>
    /// <returns></returns>
    public static string ToDisplayString(this ScanViewLib.MarkerStyles style) {
      switch (style) {
        default: {
            return Purifier.TXT_NONE;
          }
        case ScanViewLib.MarkerStyles.ms_MarkerCircle: {
            return Purifier.TXT_CIRCLE;
          }
        case ScanViewLib.MarkerStyles.ms_MarkerCross: {
            return Purifier.TXT_CROSS;
          }
        case ScanViewLib.MarkerStyles.ms_MarkerDiamond: {
            return Purifier.TXT_DIAMOND;
          }
        case ScanViewLib.MarkerStyles.ms_MarkerSquare: {
            return Purifier.TXT_SQUARE;
          }
      }
    }

    /// <summary>
    /// Convert to UnitTypes to display string.
    /// </summary>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static string ToDisplayString(this ScanViewLib.UnitTypes unit) {
      switch (unit) {
        // Any unit value not listed below, which includes none of the six shown, returns
        // TXT_UNKNOWN.
        default: {
            return Purifier.TXT_UNKNOWN;
          }
        case ScanViewLib.UnitTypes.ms_UnitIntensity: {
            return Purifier.TXT_INTENSITY;
          }
        case ScanViewLib.UnitTypes.ms_UnitMinutes: {
            return Purifier.TXT_MINUTES;
          }
        case ScanViewLib.UnitTypes.ms_UnitMinutesSeconds: {
            return Purifier.TXT_MINUTES_SECONDS;
          }
        case ScanViewLib.UnitTypes.ms_UnitMZ: {
            return Purifier.TXT_MOVERZ;
          }
        case ScanViewLib.UnitTypes.ms_UnitScanNumber: {
            return Purifier.TXT_SCAN_NUMBER;
          }
        case ScanViewLib.UnitTypes.ms_UnitSeconds: {
            return Purifier.TXT_SECONDS;
          }
      }
    }

    /// <summary>
    /// Convert to UnitTypes to short display string.
    /// </summary>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static string ToShortDisplayString(this ScanViewLib.UnitTypes unit) {
      switch (unit) {
        // Only the time and scan-number units have short forms.
        case ScanViewLib.UnitTypes.ms_UnitMinutes: {
            return Purifier.IDS_UNIT_MINUTES_SHORT;
          }
        case ScanViewLib.UnitTypes.ms_UnitSeconds: {
            return Purifier.IDS_UNIT_SECONDS_SHORT;
          }
        case ScanViewLib.UnitTypes.ms_UnitMinutesSeconds: {
            return Purifier.IDS_UNIT_MINSEC_SHORT;
          }
        case ScanViewLib.UnitTypes.ms_UnitScanNumber: {
            return Purifier.IDS_UNIT_SCANNUMBER_SHORT;
          }
        default: {
            // Intensity, m/z and unlisted units fall through to the full display text, so their
            // short and long strings are the same.
            return ToDisplayString(unit);
          }
      }
    }

    /// <summary>
    /// Convert to CursorStyles to display string.
    /// </summary>
    /// <param name="style"></param>
    /// <returns></returns>
    public static string ToDisplayString(this ScanViewLib.CursorStyles style) {
      switch (style) {
        default: {
            return Purifier.TXT_NONE;
          }
        case ScanViewLib.CursorStyles.ms_CursorDash: {
            return Purifier.TXT_DASH;
          }
        case ScanViewLib.CursorStyles.ms_CursorDashDotDash: {
            return Purifier.TXT_DASHDOT;
          }
        case ScanViewLib.CursorStyles.ms_CursorDot: {
            return Purifier.TXT_DOT;
          }
        case ScanViewLib.CursorStyles.ms_CursorSolid: {
            return Purifier.TXT_SOLID;
          }
      }
    }

    /// <summary>
    /// Convert to MDRO Units
    /// </summary>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static MDROUnits_e ToMdroUnits(this ScanViewLib.UnitTypes unit) {
      switch (unit) {
        case ScanViewLib.UnitTypes.ms_UnitMinutes: {
            return MDROUnits_e.mdroUnitsMinutes;
          }
        case ScanViewLib.UnitTypes.ms_UnitSeconds: {
            return MDROUnits_e.mdroUnitsSeconds;
          }
        case ScanViewLib.UnitTypes.ms_UnitMinutesSeconds: {
            // Minutes-seconds shares the MDRO minutes unit, so converting it back gives
            // ms_UnitMinutes, not the original value.
            return MDROUnits_e.mdroUnitsMinutes;
          }
        case ScanViewLib.UnitTypes.ms_UnitScanNumber: {
            return MDROUnits_e.mdroUnitsScanNumber;
          }
        case ScanViewLib.UnitTypes.ms_UnitIntensity: {
            return MDROUnits_e.mdroUnitsIntensity;
          }
        case ScanViewLib.UnitTypes.ms_UnitMZ: {
            return MDROUnits_e.mdroUnitsMZRatio;
          }
      }
      // Any unit without a case gets mdroUnitsUnknown instead of an exception.
      return MDROUnits_e.mdroUnitsUnknown;
    }
  }
}

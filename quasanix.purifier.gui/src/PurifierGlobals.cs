using System.Linq;


namespace quasanix.purifier.gui
{
    using quasanix.purifier.gui;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Lib;

    public static class PurifierGlobals
    {
        /// <summary>
        /// Maxmimum peptide mass (from MQ settings preferably)
        /// </summary>
        public static double MaxPeptideMass
        {
            get
            {
                // Falls back to 0 when the setting is absent, so callers must treat zero as no
                // limit being set rather than as a real mass.
                return PurifierSettings.GetDefaultSettings()
                    .GetDoubleValue(PurifierSettings.SettingsNames_e.REPORT_PEPTIDE_MAX_MASSSETTING, 0d);
            }
        }

        /// <summary>
        /// Used for displaying Marker View Tooltips
        /// </summary>
        public static string GlobalNumberAppearance
        {
            get
            {
                // Read on every access, so a change to the preferences shows up on the next
                // tooltip without caching.
                return PurifierGUISettings.PurifierApplication.DefaultPreferences.GeneralPrefs.GetTableFloatingPointFormat();
            }
        }

        /// <summary>
        /// Formats numbers as mdro ms view e.g. round 500.11111 to 500.1
        /// </summary>
        public static string FormatNumberForScan(double number)
        {
            // Formatting is delegated so that scan labels follow the user's general preferences.
            return PurifierGUISettings.PurifierApplication.DefaultPreferences.GeneralPrefs.FormatScanViewNumber(number);
        }

        /// <summary>
        /// Strings may include actual control characters e.g. "\n" so pass this though the sanitizer.
        /// This is better done at a lower level but would break backwards compatibility
        /// </summary>
        public static string FormatControlCharacters(this string source)
        {
            // Only the two-character sequences backslash-n and backslash-t are turned into real
            // characters; other escapes, such as backslash-r, stay as literal text.
            return source.Replace(@"\n", "\n").Replace(@"\t", "\t");
        }

        /// <summary>
        /// Microsoft's RDC AirspaceManager silliness
        /// </summary>
        public static RemoteDesktopAirspaceMode RemoteSessionAirspaceMode
        {
            get
            {
                // Always the same mode, whatever the session.
                return global::RemoteDesktopAirspaceMode.REDIRECTED_VISIBLE;
            }
        }

        /// <summary>
        /// Log Exception StackTrace?
        /// </summary>
        public static bool LogExceptionStackTrace()
        {
            return PurifierApiEnvironment.IsLogExceptionStackTrace;
        }

        /// <summary>
        /// Override the base application title without breaking the user's main executable Properties
        /// </summary>
        public static string ApplicationTitle
        {
            get
            {
                // Read from the resources so the title can change without touching the
                // executable's own assembly properties.
                return quasanix.purifier.gui.resources.Purifier.IDH_APPLICATION_TITLE;
            }
        }
    }
}

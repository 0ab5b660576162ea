/*
 * Maps each PurifierGUISettings.SettingKeys_e value to the registry value name under which
 * RegistrySettings reads and looks up that setting.
 */
namespace quasanix.purifier.gui.settings
{
    public static class SettingsExtensionMethods
    {
        /// <summary>
        /// Returns the key to use for the various values in the registry
        /// </summary>
        public static string GetRegistryKey(this PurifierGUISettings.SettingKeys_e key)
        {
            switch (key)
            {
                case PurifierGUISettings.SettingKeys_e.HeightMIS:
                    return "Height-MIS";
                case PurifierGUISettings.SettingKeys_e.HeightPMF:
                    return "Height-PMF";
                case PurifierGUISettings.SettingKeys_e.HeightSQ:
                    return "Height-SQ";
                case PurifierGUISettings.SettingKeys_e.WidthMIS:
                    return "Width-MIS";
                case PurifierGUISettings.SettingKeys_e.WidthPMF:
                    return "Width-PMF";
                case PurifierGUISettings.SettingKeys_e.WidthSQ:
                    return "Width-SQ";
                default:
                    break;
            }
            // Reached only by values without a case. RegistrySettings skips any key whose name is
            // null or whitespace, so a new enum value needs a case here to be stored.
            return null;
        }
    }
}

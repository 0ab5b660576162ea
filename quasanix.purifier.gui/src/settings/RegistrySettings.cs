using System;
using System.Collections.Generic;
using System.Windows;

using Microsoft.Win32;

using quasanix.purifier_api.errors;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.internalclasses;

using PurifierApiExtensionMethods;
using quasanix.msparser;

namespace quasanix.purifier.gui.settings
{
    /// <summary>
    /// Simple mechanism to read all necessary settings once.  The user can override these paths
    /// when importing a file but after the first import can no longer make changes to them.
    /// Hence we read a registry entry and store it in the private member variable name corresponding to
    /// the format.
    /// </summary>
    public class RegistrySettings
    {
        /// <summary>
        /// Filled once at construction, but GetRegistryValue reads the registry directly, so this
        /// cache and settings_ are not used by the shown lookups.
        /// </summary>
        private Dictionary<FileType, string> fileTypeFolders_;
        private Dictionary<PurifierGUISettings.SettingKeys_e, Object> settings_;

        public RegistrySettings()
        {
            fileTypeFolders_ = new Dictionary<FileType, string>();
            settings_ = new Dictionary<PurifierGUISettings.SettingKeys_e, Object>();
            readRegistrySettings();
        }

        private void readRegistrySettings()
        {
            try
            {
                // A missing subkey gives null rather than an exception; that case is only logged
                // and both caches stay empty.
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey("Software\\QuasaNix\\Mascot Distiller\\Settings"))
                {
                    if (subKey != null)
                    {
                        foreach (FileType dataFormat in FileTypes.GetSupportedFileTypes())
                        {
                            Object registrySetting = subKey.GetValue(dataFormat.RegistryKey);
                            if (registrySetting != null)
                            {
                                // Logging is gated on Debug for the API source but written at
                                // Detail for the GUI source.
                                if (MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Debug,
                                                                           ms_loggingmonitor.Source_e.PURIFIER_API))
                                {
                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Detail,
                                                                        ms_loggingmonitor.Source_e.PURIFIER_GUI, (int)ErrorCodes_e.FOUND_REGISTRY_SETTING,
                                                                        ErrorCodes_e.FOUND_REGISTRY_SETTING.GetErrorString(dataFormat.RegistryKey,
                                                                                                                           registrySetting), 0);
                                }
                            }
                            else if (!dataFormat.AlternativeRegistryKey.IsNullOrWhiteSpace())
                            {
                                // The alternative key is tried only when the primary value is
                                // absent, and the fallback value is not logged.
                                registrySetting = subKey.GetValue(dataFormat.AlternativeRegistryKey);
                            }
                            // A non-string registry value becomes null through "as", not an empty
                            // string.
                            fileTypeFolders_[dataFormat] = (registrySetting != null) ? registrySetting as string : string.Empty;
                        }

                        foreach (PurifierGUISettings.SettingKeys_e settingEnum in Enum.GetValues(typeof(PurifierGUISettings.SettingKeys_e)))
                        {
                            string registryKey = settingEnum.GetRegistryKey();
                            if (!registryKey.IsNullOrWhiteSpace())
                            {
                                Object registrySetting = subKey.GetValue(registryKey);
                                if (registrySetting != null)
                                {
                                    if (MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Debug,
                                                                               ms_loggingmonitor.Source_e.PURIFIER_API))
                                    {
                                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Detail,
                                                                            ms_loggingmonitor.Source_e.PURIFIER_GUI, (int)ErrorCodes_e.FOUND_REGISTRY_SETTING,
                                                                            ErrorCodes_e.FOUND_REGISTRY_SETTING.GetErrorString(registryKey,
                                                                                                                               registrySetting), 0);
                                    }
                                }
                                // Absent values are stored as null; Add would throw on a repeated
                                // key, which enum values never give.
                                settings_.Add(settingEnum, registrySetting);
                            }
                        }
                    }
                    else ErrorCodes_e.MISSING_REGISTRY_SETTING.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_GUI, "application settings subkey", "current user");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, leaving the caches partly filled.
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex);
            }
        }

        /// <summary>
        /// This is a replacement method for the AMPCore equivalent. I'm not entirely
        /// convinced that the key should just be "Settings" but for now that is what will
        /// have to stand.
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public string GetRegistryValue(FileType fileType)
        {
            string retval = RegistryHelper.ReadString("Settings", fileType.RegistryKey, String.Empty);
            // Falls back when the primary value is empty or whitespace, not only when it is
            // missing.
            if (retval.IsNullOrWhiteSpace() && !fileType.AlternativeRegistryKey.IsNullOrWhiteSpace())
            {
                retval = RegistryHelper.ReadString("Settings", fileType.AlternativeRegistryKey, String.Empty);
            }
            return retval;
        }

        public Object GetRegistryValue(PurifierGUISettings.SettingKeys_e key)
        {
            return RegistryHelper.ReadValue("Settings", key.GetRegistryKey());
        }

        /// <summary>
        /// This method can throw various exceptions if called without guarding calls
        /// </summary>
        /// <param name="key">The key for which to retrieve the value</param>
        /// <returns>The integer value associated with the key or null if the value is not parsable</returns>
        public int? GetRegistryValueInt(PurifierGUISettings.SettingKeys_e key)
        {
            // Returns null when the value is absent or fails the numeric/Base64 test.
            Object oValue = RegistryHelper.ReadValue("Settings", key.GetRegistryKey());

            if ((oValue != null) && oValue.ToString().IsNumericOrBase64())
                return oValue.ToString().ToInt();
            else return null;
        }
    }
}

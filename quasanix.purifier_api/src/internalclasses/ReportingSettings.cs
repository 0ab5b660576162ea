/*
 * Reads and writes the R and Python executable path settings in the "LanguagePaths" section of
 * reporting.ini in the program data directory. Every file access is guarded by a shared mutex.
 * Getters start from the default settings value and replace it with the ini entry when the file
 * exists. Setters write only when the new value differs from what the getter currently returns.
 */
using System;
using quasanix.purifier_api.Settings;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier_api.internalclasses
{
	static class ReportingSettings
	{
		internal static string IniFileLocation => Alphaleonis.Win32.Filesystem.Path.Combine(PurifierApiEnvironment.ProgramDataDirectory, "reporting.ini");

		internal static string RExecutablePath
		{
			get { return getExecutablePath(PurifierSettings.SettingsNames_e.RExecutablePath); }
			set
			{
				// Comparing against the getter re-reads the ini file, so assigning an unchanged
				// value causes no write.
				if(RExecutablePath != value)
					setExecutablePath(PurifierSettings.SettingsNames_e.RExecutablePath, value);
			}
		}

		internal static string PythonExecutablePath
		{
			get { return getExecutablePath(PurifierSettings.SettingsNames_e.PythonExecutablePath); }
			set {
				if(PythonExecutablePath != value)
					setExecutablePath(PurifierSettings.SettingsNames_e.PythonExecutablePath, value);
			}
		}

		private static string getExecutablePath(PurifierSettings.SettingsNames_e language)
		{
			// Only these two path settings live in this file; any other setting yields an empty
			// string.
			if (language == PurifierSettings.SettingsNames_e.PythonExecutablePath ||
			    language == PurifierSettings.SettingsNames_e.RExecutablePath)
			{
				//default value used if nothing was found in the .ini file
				string executable;
				PurifierSettings.GetDefaultSettings().TryGetStringValue(language, out executable);
				if (Alphaleonis.Win32.Filesystem.File.Exists(IniFileLocation))
				{
					// The mutex keeps this read from overlapping a write in setExecutablePath.
					PurifierSettings.ReportingIniMutex.WaitOne();
					try
					{
						var file = new ms_ini_file(IniFileLocation, true);
						executable = file.ReadKey(language.ToString(), pathSection_, 2048, executable);
					}
					catch (Exception ex)
					{
						// On a read failure the exception is logged and the default value from the
						// settings is returned instead.
						PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, ex, quasanix.msparser.ms_loggingmonitor.Source_e.SRC_APPLICATION,
							PurifierApiEnvironment.IsLogExceptionStackTrace);
					}				
					finally
					{
						// Releasing in finally frees the mutex even when opening or reading the
						// file throws.
						PurifierSettings.ReportingIniMutex.ReleaseMutex();
					}
				}
				return executable;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns true only once WriteKey completes; any other setting, or a logged exception,
		/// gives false.
		/// </summary>
		public static bool setExecutablePath(PurifierSettings.SettingsNames_e language, string path)
		{
			if (language == PurifierSettings.SettingsNames_e.PythonExecutablePath ||
			    language == PurifierSettings.SettingsNames_e.RExecutablePath)
			{
				PurifierSettings.ReportingIniMutex.WaitOne();

				try
				{
					var file = new ms_ini_file(IniFileLocation, true);
					file.WriteKey(language.ToString(), path, pathSection_);

					return true;
				}
				catch (Exception ex)
				{
					PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, ex, quasanix.msparser.ms_loggingmonitor.Source_e.SRC_APPLICATION,
						PurifierApiEnvironment.IsLogExceptionStackTrace);
				}		
				finally
				{
					PurifierSettings.ReportingIniMutex.ReleaseMutex();
				}
			}
			return false;
		}
		private static readonly string pathSection_ = "LanguagePaths";
	}
}

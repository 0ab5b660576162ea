/*
 * Builds window titles for a project manager, checks where the Mascot configuration files came
 * from and asks the user about it, and resolves a search string to a modification name and mass
 * delta. Each method is an extension on IProjectManager. Null managers give a neutral result
 * (empty string, null or false) rather than an exception. The config-file check reads the last
 * error before it clears errors, and then picks a message from the resolved config source. The
 * modification lookup tries the mod file, then the Unimod files, and only then falls back to
 * search-specific rules.
 */
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.errors;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using quasanix.msparser;
using quasanix.purifier.gui.settings;


namespace quasanix.purifier.gui.Lib
{
	public static class IProjectManagerExtensionMethods
	{
		/// <summary>
		/// Matched against the config files' last error: on a match the dialog message includes the
		/// server name without its CGI part, and the default reason text is kept.
		/// </summary>
		private const int CgiReturnError = 45;

		/// <summary>
		/// Multi-source projects use the manager's title. A single source uses its sample name when
		/// that source is loaded and the name is not blank, and otherwise the title's file name
		/// without its extension.
		/// </summary>
		public static string GetWindowTitle(this IProjectManager manager)
		{
			if (manager != null && manager.IsLoaded) {

				if (manager.IsIndependentMultifile || manager.Projects.First().Sources.Count() > 1)
				{
					return manager.Title;
				}

				try
				{
					var allSources = manager.GetAllSources();
					return allSources[0].IsLoaded && !allSources[0].SampleName.IsNullOrWhiteSpace()
						? allSources[0].SampleName
						: Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(manager.Title);
				}
				catch (PurifierApiInternalException e)
				{
					// Both catch blocks only report the exception, so control falls through and
					// the method returns an empty title.
					PurifierGUISettings.PurifierApplication.ReportException(e, ms_loggingmonitor.Source_e.MSPARSER_SOURCE);
				}
				catch (COMException e)
				{
					PurifierGUISettings.PurifierApplication.ReportException(e, ms_loggingmonitor.Source_e.RAW_CONVERSION_SOURCE);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns null for a null manager and true when the files come from the server. Otherwise
		/// it returns false when no source could be found or the user answers No in a confirmation
		/// dialog, and true in every other case.
		/// </summary>
		public static bool? ShowConfigFilesSourceDlg(this IProjectManager manager, int source = (int)MascotConfigFiles.ConfigFileSources_e.SCAFFOLD)
		{
			if(manager != null) {

				if (manager.IsMascotConfigFilesSet && manager.MascotConfigFiles.ConfigFileSource == MascotConfigFiles.ConfigFileSources_e.SERVER)
				{
					return true;
				}

				MascotConfigFiles.ConfigFileSources_e configFileSource = MascotConfigFiles.ConfigFileSources_e.UNDEF;
				bool showConfigFilesMessage = true;
				string reason = Purifier.TXT_TOO_LONG_RESPOND;
				// Error details are captured here, before clearAllErrors below, so the message
				// reflects the earlier failure rather than the retry.
				int? error = manager.MascotConfigFiles.getLastError();

				// Example: error 12 with a non-blank error string uses that string as the reason
				// and leaves the server slot empty. A null error with a blank string becomes
				// CgiReturnError, which keeps the default reason and shows the server.
				if (error != CgiReturnError && manager.MascotConfigFiles.getLastErrorString().IsNullOrWhiteSpace() == false)
				{
					reason = manager.MascotConfigFiles.getLastErrorString();
				}
				else if(error == null || error == 0)
				{
					error = CgiReturnError;
				}

				// Config files are fetched again only when none are set or their source is
				// undefined, using the caller's preferred source.
				if (!manager.IsMascotConfigFilesSet || manager.MascotConfigFiles.ConfigFileSource == MascotConfigFiles.ConfigFileSources_e.UNDEF)
				{
					manager.MascotConfigFiles.clearAllErrors();
					configFileSource = manager.MascotConfigFiles.GetParams(source);
				}
				else
				{
					configFileSource = manager.MascotConfigFiles.ConfigFileSource;
				}

				// Any source other than UNDEF, CACHED or FILE leaves showConfigFilesMessage true
				// without showing anything.
				switch (configFileSource)
				{
					case MascotConfigFiles.ConfigFileSources_e.UNDEF:
						showConfigFilesMessage = false;
						GUIUtils.ReportError(ErrorMessagesGUI.ERR_TXT_CONFIG_FILES_NOT_AVAILABLE, true);
						break;
					case MascotConfigFiles.ConfigFileSources_e.CACHED:
						if (PurifierGUISettings.PurifierApplication.Settings.IsShowUseCachedConfigFilesAgain)
						{
							var dlg = new Dialogs.DismissableDlg("DontDisplayUseConfigFromCache", Dialogs.DismissableDlg.DismissableDlgMode_e.YesNo) {Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow};
							dlg.Message = string.Format(ErrorMessagesGUI.ERR_USE_LOCAL_CACHED_CONFIG, error == CgiReturnError ? manager.MascotServer.ServerWithoutCGI() : string.Empty, reason);
							var res = dlg.DoShowDialog();
							// A dialog result of false means the user declined to use the fallback
							// files. Null and true both keep the result true.
							if (res == false)
							{
								showConfigFilesMessage = false;
							}
						}
						break;
					case MascotConfigFiles.ConfigFileSources_e.FILE:
						if (PurifierGUISettings.PurifierApplication.Settings.IsShowUseFileConfigFilesAgain)
						{
							var dlg = new Dialogs.DismissableDlg("DontDisplayUseConfigFromFile", Dialogs.DismissableDlg.DismissableDlgMode_e.YesNo) { Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow };
							dlg.Message = string.Format(ErrorMessagesGUI.ERR_WILL_USE_CACHED_CONFIG, error == CgiReturnError ? manager.MascotServer.ServerWithoutCGI() : string.Empty, reason);
							var res = dlg.DoShowDialog();
							if (res == false)
							{
								showConfigFilesMessage = false;
							}
						}
						break;
				}

				return showConfigFilesMessage;
			}

			return null;
		}

		public static GUIProjectDocument GetProjectDocument(this IProjectManager pm)
		{
			return pm != null ? PurifierGUISettings.PurifierApplication.GetProjectDocument(pm) : null;
		}

		/// <summary>
		/// Both outputs are reset first, so a false return always comes with an empty name and a
		/// zero delta.
		/// </summary>
		public static bool IsSearchTexteModification(this IProjectManager pm, string searchString, out string modificationName, out double modDelta)
		{
			modificationName = string.Empty;
			modDelta = 0;

			if (pm != null) {

				ms_modfile modFile = pm.MascotConfigFiles.ModFile;
				ms_umod_configfile uModFile = pm.MascotConfigFiles.UmodFile;
				ms_umod_configfile umodFileCrossLinkers = pm.MascotConfigFiles.UmodFileCrossLinkers;

				if(modFile.getModificationByName(searchString) != null)
				{
					modificationName = searchString;
					modDelta = modFile.getModificationByName(searchString).getDelta(MASS_TYPE.MASS_TYPE_MONO);
				}
				else if (uModFile != null)
				{
					var umodMod = uModFile.getModificationByName(searchString);
					// The cross-linker Unimod file is searched only when the main Unimod file has
					// no exact-name match.
					if (umodMod == null && umodFileCrossLinkers != null)
					{
						umodMod = umodFileCrossLinkers.getModificationByName(searchString);
					}

					if (umodMod != null)
					{
						modDelta = umodMod.getDelta().getMonoMass();
						modificationName = searchString;
					}
				}

				if(modificationName.IsNullOrWhiteSpace())
				{
					if (pm.LoadedSearch.IsErrorTolerant)
					{
						// In error-tolerant searches a numeric string such as "15.995" is accepted
						// as its own mass delta.
						if(searchString.IsNumeric())
						{
							modificationName = searchString;
							modDelta = searchString.ToDouble();
						}
					}
					else if(pm.LoadedSearch.AnyPeptideSummarySpectralLibrary == true)
					{
						var numMods = modFile.getNumberOfModifications();
						// Spectral-library searches match case-insensitively on any part of a
						// title. The loop condition stops at the first hit, which sets the name to
						// that title.
						for (int i = 0; i < numMods && modificationName.IsNullOrWhiteSpace(); i++)
						{
							ms_modification mod = modFile.getModificationByNumber(i);
							if(mod.getTitle().ToLower().Contains( searchString.ToLower()))
							{
								modificationName = mod.getTitle();
								modDelta = mod.getDelta(MASS_TYPE.MASS_TYPE_MONO);
							}
						}
					}
				}

				return modificationName.IsNullOrWhiteSpace() == false;
			}

			return false;
		}
	}
}

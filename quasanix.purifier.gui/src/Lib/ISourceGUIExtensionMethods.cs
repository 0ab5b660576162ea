/*
 * Builds a source's TIC window title from its file name, and maps the source's format to a
 * 16-pixel tree icon index.
 */
using quasanix.purifier_api;
using quasanix.purifier.gui.resources;
using System.IO;
using static quasanix.purifier.gui.Lib.MDROExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
	public static class ISourceGUIExtensionMethods
	{
		public static string GetWindowTitle(this ISource source)
		{
			return string.Format(resources.ScanView.TIC_TITLE_FORMAT, Path.GetFileName(source.Path));
		}

		public static int GetSourceIconIndex(this ISource source)
		{
			return source.Format.GetTree16IconIndex();
		}
	}
}

/*
 * Builds a source-tree key for a summed scan from its data source id, path, scan range and hash
 * code.
 */
using quasanix.purifier_api;

namespace quasanix.purifier.gui.Lib
{
	internal static class SummedScanGUIExtensionMethods
	{
		internal static string GetSummedScanSourceTreeId(this SummedScan summedScan)
		{
			return $"SummedScan_{summedScan.Source.MdroDataSource.Id}_{summedScan.Source.Path}_{summedScan.Start}:{summedScan.End}:{summedScan.GetHashCode()}";
		}
	}
}

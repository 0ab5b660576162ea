/*
 * Lists scan classes for COM interop, starting at -1 for unknown. Normal and Survey share MS's
 * value, so a C# switch cannot list both.
 */
using System.Runtime.InteropServices;

namespace mdroapi
{
	[Guid("93BA7AA8-EEED-45E4-8048-CF2EFFC1EB1B")]
	public enum mdroScanClass_e
	{
		mdroScanClassUnknown = -1,
		mdroScanClassMS,
		mdroScanClassZoom,
		mdroScanClassNL,
		mdroScanClassNG,
		mdroScanClassSIM,
		mdroScanClassSRM,
		mdroScanClassCalib,
		mdroScanClassNormal = mdroScanClassMS,
		mdroScanClassSurvey = mdroScanClassMS,
		/// <summary>
		/// Counting on from MS = 0, Calib is 6, so FTMS is 7.
		/// </summary>
		mdroScanClassFTMS = mdroScanClassCalib + 1
	}
}

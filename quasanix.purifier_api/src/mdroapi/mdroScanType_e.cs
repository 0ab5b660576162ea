/*
 * Lists scan types for COM interop from -1 for unknown. Several names reuse an earlier value, so
 * they compare equal to it.
 */
using System.Runtime.InteropServices;

namespace mdroapi
{
	[Guid("5E69E76C-A132-43A7-9EFC-A098BBCD0BB5")]
	public enum mdroScanType_e
	{
		mdroScanTypeUnknown = -1,
		mdroScanTypeMS,
		mdroScanTypeZoom,
		mdroScanTypeMSMS,
		mdroScanTypeMSX,
		mdroScanTypeSurvey = mdroScanTypeMS,
		mdroScanTypeSAPrecursor = mdroScanTypeZoom,
		mdroScanTypeSAFragment = mdroScanTypeMSMS,
		mdroScan_ExperimentalPMF = mdroScanTypeMS,
		mdroScan_ExperimentalMSMS = mdroScanTypeMSMS,
		/// <summary>
		/// MSX is 3, so Merged is 4 and ICR is 5.
		/// </summary>
		mdroScan_Merged = mdroScanTypeMSX + 1,
		mdroScan_ICR = mdroScanTypeMSX + 2
	}
}

/*
 * Kinds of extended scan info for COM interop; 1, 2 and 4 are distinct bits, and All is -1, which
 * has every bit set.
 */
using System.Runtime.InteropServices;

namespace mdroapi
{
	[Guid("B013215D-52A7-4A12-B8CE-756413DCA9F7")]
	public enum mdroScanExtendedInfoType_e
	{
		mdroScanExtendedInfoAll = -1,
		mdroScanExtendedInfoAnalyserType = 1,
		mdroScanExtendedInfoDissociationType = 2,
		mdroScanExtendedInfoOther = 4
	}
}

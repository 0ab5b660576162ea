/*
 * Styles of total ion current for COM interop; Interpolated equals Standard (1) and Sparse equals
 * Raw (2).
 */
using System.Runtime.InteropServices;

namespace mdroapi
{
	[Guid("C8A819A1-95A8-438F-B6C8-7A5F5F5BFDDF")]
	public enum mdroTICStyle_e
	{
		mdroTICStyleAuto,
		mdroTICStyleStandard,
		mdroTICStyleRaw,
		mdroTICStyleAnalyst,
		mdroTICStyleInterpolated = mdroTICStyleStandard,
		mdroTICStyleSparse = mdroTICStyleRaw
	}
}

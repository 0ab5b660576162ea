/*
 * Units for COM interop, from -1 for unknown through 10 for intensity; time, mass and intensity
 * units share one numbering.
 */
using System.Runtime.InteropServices;

namespace mdroapi
{
	[Guid("EFE56954-541D-42C9-B779-3BC43CFAC76A")]
	public enum mdroUnits_e
	{
		mdroUnitsUnknown = -1,
		mdroUnitsScanNumber,
		mdroUnitsMicroseconds,
		mdroUnitsMilliseconds,
		mdroUnitsSeconds,
		mdroUnitsMinutes,
		mdroUnitsHours,
		mdroUnitsDays,
		mdroUnitsMZRatio,
		mdroUnitsDa,
		mdroUnitsIntensity
	}
}

namespace quasanix.denovo {

/// <summary>
/// Tolerance units, crossing to the native side as ints. Callers spell the units two ways; each
/// short name is an alias with the value of its long name.
/// </summary>
public enum TOL_UNITS {
  TOL_UNIT_DALTON = 0,
  TOL_UNIT_KDALTON = 1,
  TOL_UNIT_MMU = 2,
  TOL_UNIT_PERCENT = 3,
  TOL_UNIT_PPM = 4,
  Da = TOL_UNIT_DALTON,
  FM = TOL_UNIT_KDALTON,
  MMU = TOL_UNIT_MMU,
  PCT = TOL_UNIT_PERCENT,
  PPM = TOL_UNIT_PPM
}

}

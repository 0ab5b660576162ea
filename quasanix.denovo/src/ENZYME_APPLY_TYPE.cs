namespace quasanix.denovo {

/// <summary>
/// Whether the engine applies the enzyme's cleavage rule. CLE_IGNORE and CLE_APPLY_CLE are aliases
/// of the NONE and ONE values.
/// </summary>
public enum ENZYME_APPLY_TYPE {
  ENZYME_APPLY_NONE = 0,
  ENZYME_APPLY_ONE = 1,
  CLE_IGNORE = ENZYME_APPLY_NONE,
  CLE_APPLY_CLE = ENZYME_APPLY_ONE
}

}

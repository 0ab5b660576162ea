/*
 * Exposes native constants as static members of one class. One value is read once into a readonly
 * field. The rest are properties that ask native code for their value on every access.
 */
namespace quasanix.denovo {
public class denovo {
  /// <summary>
  /// This is read a single time when the runtime initializes the class. If that native call fails,
  /// the failure surfaces as a TypeInitializationException.
  /// </summary>
  public static readonly int DEFS_h = denovoPINVOKE.DEFS_h_get();
  /// <summary>
  /// Nothing is cached here: every get makes a native call, so code that reads an identifier in a
  /// tight loop can hold it in a local. The ID_ members and their MASK_ counterparts are separate
  /// native values, and this class computes no relation between them.
  /// </summary>
  public static uint ID_A_ION { get { return denovoPINVOKE.ID_A_ION_get(); } }
  public static uint ID_ANH3_ION { get { return denovoPINVOKE.ID_ANH3_ION_get(); } }
  public static uint ID_B_ION { get { return denovoPINVOKE.ID_B_ION_get(); } }
  public static uint ID_BNH3_ION { get { return denovoPINVOKE.ID_BNH3_ION_get(); } }
  public static uint ID_Y_ION { get { return denovoPINVOKE.ID_Y_ION_get(); } }
  public static uint ID_YNH3_ION { get { return denovoPINVOKE.ID_YNH3_ION_get(); } }
  public static uint ID_C_ION { get { return denovoPINVOKE.ID_C_ION_get(); } }
  public static uint ID_X_ION { get { return denovoPINVOKE.ID_X_ION_get(); } }
  public static uint ID_Z_ION { get { return denovoPINVOKE.ID_Z_ION_get(); } }
  public static uint ID_AH2O_ION { get { return denovoPINVOKE.ID_AH2O_ION_get(); } }
  public static uint ID_BH2O_ION { get { return denovoPINVOKE.ID_BH2O_ION_get(); } }
  public static uint ID_YH2O_ION { get { return denovoPINVOKE.ID_YH2O_ION_get(); } }
  public static uint ID_Z1_ION { get { return denovoPINVOKE.ID_Z1_ION_get(); } }
  public static uint ID_Z2_ION { get { return denovoPINVOKE.ID_Z2_ION_get(); } }
  public static uint MAX_ION_SERIES { get { return denovoPINVOKE.MAX_ION_SERIES_get(); } }
  public static uint MASK_A_ION { get { return denovoPINVOKE.MASK_A_ION_get(); } }
  public static uint MASK_ANH3_ION { get { return denovoPINVOKE.MASK_ANH3_ION_get(); } }
  public static uint MASK_B_ION { get { return denovoPINVOKE.MASK_B_ION_get(); } }
  public static uint MASK_BNH3_ION { get { return denovoPINVOKE.MASK_BNH3_ION_get(); } }
  public static uint MASK_Y_ION { get { return denovoPINVOKE.MASK_Y_ION_get(); } }
  public static uint MASK_YNH3_ION { get { return denovoPINVOKE.MASK_YNH3_ION_get(); } }
  public static uint MASK_C_ION { get { return denovoPINVOKE.MASK_C_ION_get(); } }
  public static uint MASK_X_ION { get { return denovoPINVOKE.MASK_X_ION_get(); } }
  public static uint MASK_Z_ION { get { return denovoPINVOKE.MASK_Z_ION_get(); } }
  public static uint MASK_AH2O_ION { get { return denovoPINVOKE.MASK_AH2O_ION_get(); } }
  public static uint MASK_BH2O_ION { get { return denovoPINVOKE.MASK_BH2O_ION_get(); } }
  public static uint MASK_YH2O_ION { get { return denovoPINVOKE.MASK_YH2O_ION_get(); } }
  public static uint MASK_Z1_ION { get { return denovoPINVOKE.MASK_Z1_ION_get(); } }
  public static uint MASK_Z2_ION { get { return denovoPINVOKE.MASK_Z2_ION_get(); } }
  /// <summary>
  /// The two series masks are read from native code like the others, rather than built here from
  /// the single ion masks.
  /// </summary>
  public static uint MASK_B_SERIES { get { return denovoPINVOKE.MASK_B_SERIES_get(); } }
  public static uint MASK_Y_SERIES { get { return denovoPINVOKE.MASK_Y_SERIES_get(); } }

}

}

// Stands in for the quantitation library's QuantlibUtils (the native helper behind the wrappers is not to
// be had here). Written from its callers in the desktop program (Lib/MS1QuantMatchExtensionMethods.cs).
namespace quasanix.msquantlib {
using global::System;

public class QuantlibUtils {
  /// <summary>
  /// The m/z range that peak picking looks at for a precursor: the search's peptide mass tolerance
  /// (TOL, in the unit TOLU: Da, mmu, ppm or %) turned into an m/z window centred on moverz. Absolute
  /// units apply to the peptide mass, so they are divided by the charge; relative units apply to
  /// moverz as they stand. An unknown unit is taken as Da.
  /// </summary>
  public static void getDistillerPeakPickingRange(double moverz, int charge, double tol, string tolu, out double startRange, out double endRange) {
    int z = Math.Max(1, Math.Abs(charge));
    string unit = (tolu ?? string.Empty).Trim().ToLowerInvariant();
    double halfWidth;
    if (unit == "ppm")
      halfWidth = moverz * tol / 1e6;
    else if (unit == "%")
      halfWidth = moverz * tol / 100;
    else if (unit == "mmu")
      halfWidth = tol / 1000 / z;
    else
      halfWidth = tol / z;
    startRange = moverz - halfWidth;
    endRange = moverz + halfWidth;
  }
}

}

/*
 * Exposes one static value, read once from the native library.
 */
namespace quasanix.msquantlib {
public class msquantlib {
  public static readonly int SWIG_CSHARP_NO_WSTRING_HELPER = msquantlibPINVOKE.SWIG_CSHARP_NO_WSTRING_HELPER_get();
}

}

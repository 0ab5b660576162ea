/*
 * Turns a de novo ion id into a one-bit mask, e.g. 3 becomes 8.
 */
namespace quasanix.purifier_api.denovo
{
  public class DenovoHelper
  {
    public static uint GetDeNovoMaskFromID(int x)
    {
      return ((uint)1) << x;
    }
  }
}

/*
 * Holds one modification's name with a flag marking it fixed or variable; IsVariable always
 * returns the negation of IsFixed.
 */
namespace quasanix.purifier_api.denovo
{
  internal class ms_denovo_modification
  {
    private bool fixed_;
    private string name_;

    internal ms_denovo_modification(bool fixedMod, string modName)
    {
      this.fixed_ = fixedMod;
      this.name_ = modName;
    }

    internal bool IsFixed()
    {
      return fixed_;
    }

    internal bool IsVariable()
    {
      return !fixed_;
    }

    internal string GetName()
    {
      return name_;
    }
  }
}

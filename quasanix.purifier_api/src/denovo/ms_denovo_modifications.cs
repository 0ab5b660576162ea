/*
 * Keeps fixed and variable modifications in one ordered list plus an ICAT flag, answering queries
 * over the whole list or over only the fixed or only the variable entries. Because both kinds
 * share one list, their positions interleave, and each filtered query rescans from the start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api.denovo
{
  internal class ms_denovo_modifications : IEnumerable<ms_denovo_modification>
  {
    private List<ms_denovo_modification> modifications_;
    private bool icat_;

    internal ms_denovo_modification this[int index]
    {
      get { return modifications_[index]; }
      set { modifications_[index] = value; }
    }

    internal int Count
    {
      get {
        if (modifications_ != null)
          return modifications_.Count; 
        return 0;
      }
    }

    internal ms_denovo_modifications(bool icat = false)
    {
      this.modifications_ = new List<ms_denovo_modification>();
      icat_ = icat;
    }

    internal bool IsICAT()
    {
      return icat_;
    }

    internal void Clear()
    {
      this.modifications_.Clear();
    }

    /// <summary>
    /// The index is 1-based over the whole mixed list, so index 1 reads element 0 and index 0
    /// throws.
    /// </summary>
    internal string GetModificationName(int index)
    {
      return this.modifications_[index - 1].GetName();
    }
    internal bool IsFixedModification(int index)
    {
      return this.modifications_[index-1].IsFixed();
    }
    internal bool IsVariableModification (int index)
    {
      return this.modifications_[index-1].IsVariable();
    }

    internal int GetFixedModsCount()
    {
      return modifications_.Where(m => m.IsFixed()).Count();
    }

    internal int GetVarModsCount()
    {
      return modifications_.Where(m => m.IsVariable()).Count();
    }

    /// <summary>
    /// The index is 1-based among fixed entries only; for [var A, fix B, fix C], index 2 returns C.
    /// </summary>
    internal string GetFixedModName(int index)
    {
      return modifications_.Where(m => m.IsFixed()).ElementAt(index - 1).GetName();
    }

    internal string GetVarModName(int index)
    {
      return modifications_.Where(m => m.IsVariable()).ElementAt(index - 1).GetName();
    }

    /// <summary>
    /// Names are compared case-sensitively with string.Equals, and only against fixed entries.
    /// </summary>
    internal bool ContainsFixedModification(string name)
    {
      return modifications_.Where(m => m.IsFixed()).Where(m => m.GetName().Equals(name)).Count() > 0;
    }
    internal bool ContainsVarModification(string name)
    {
      return modifications_.Where(m => m.IsVariable()).Where(m => m.GetName().Equals(name)).Count() > 0;
    }

    /// <summary>
    /// Appends without checking for an existing name; ms_denovo_params.AddModification checks both
    /// kinds before calling this.
    /// </summary>
    internal void AddModification(bool fixedMod, string name)
    {
      this.modifications_.Add(new ms_denovo_modification(fixedMod, name));
    }

    public IEnumerator<ms_denovo_modification> GetEnumerator()
    {
      return modifications_.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return modifications_.GetEnumerator();
    }
  }
}

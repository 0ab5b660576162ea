/*
 * Keeps an ordered list of FragmentationGlue objects and exposes its count, indexed access and
 * enumeration, with Add skipping any glue already stored.
 */
using System.Collections;
using System.Collections.Generic;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.Fragment
{
  /// <summary>
  /// Stores a list of FragmentationGlues
  /// </summary>
  public class FragmentationManager : IEnumerable<FragmentationGlue>
  {
    private List<FragmentationGlue> fragmentations_;

    /// <summary>
    /// ReadOnly property
    /// </summary>
    public int Count
    {
      get { return fragmentations_.Count; }
    }

    /// <summary>
    /// The index must lie in 0 to Count-1, or the list throws ArgumentOutOfRangeException.
    /// </summary>
    public FragmentationGlue this[int index]
    {
      get { return fragmentations_[index]; }
    }

    public FragmentationManager()
    {
      fragmentations_ = new List<FragmentationGlue>();
    }

    public void Add(FragmentationGlue fragmentation)
    {
      // The duplicate check compares by reference, since FragmentationGlue does not override
      // Equals.
      if (!fragmentations_.Contains(fragmentation))
      {
        fragmentations_.Add(fragmentation);
      }
    }

    #region IEnumerable<FragmentationGlue> Members

    public IEnumerator<FragmentationGlue> GetEnumerator()
    {
      // Calling Add while enumerating makes the list enumerator throw InvalidOperationException.
      return fragmentations_.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return fragmentations_.GetEnumerator();
    }

    #endregion
  }
}

// Stand-in for denovoPINVOKE, the SWIG entry points into the native de novo engine (not to be had
// here). The wrappers in quasanix.denovo call it exactly as they would call the native library;
// SWIG keeps this class internal, so the wrapper assembly is given access below.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("quasanix.denovo")]

namespace quasanix.denovo {

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

internal class denovoPINVOKE {

  /// <summary>
  /// An error raised during a call is kept per thread and rethrown by the wrapper once the call
  /// returns.
  /// </summary>
  internal class SWIGPendingException {
    [ThreadStatic]
    private static Exception pendingException;

    internal static bool Pending {
      get { return pendingException != null; }
    }

    internal static void Set(Exception e) {
      // A second error set before the first is retrieved is dropped here and the first is kept.
      // SWIG's own Set instead throws an ApplicationException that carries the new error and names
      // the earlier, missed one.
      if (pendingException == null)
        pendingException = e;
    }

    internal static Exception Retrieve() {
      Exception e = pendingException;
      pendingException = null;
      return e;
    }
  }

  private static bool outOfRange(int index, int count, string name) {
    if (index < 0 || index >= count) {
      SWIGPendingException.Set(new ArgumentOutOfRangeException(name, "Index out of range"));
      return true;
    }
    return false;
  }

  private static bool badRange(int index, int count, int size) {
    if (index < 0) {
      SWIGPendingException.Set(new ArgumentOutOfRangeException("index", "index out of range"));
      return true;
    }
    if (count < 0) {
      SWIGPendingException.Set(new ArgumentOutOfRangeException("count", "count out of range"));
      return true;
    }
    if (index >= size + 1 || index + count > size) {
      SWIGPendingException.Set(new ArgumentException("invalid range"));
      return true;
    }
    return false;
  }

  private static bool nullArg(object o) {
    if (o == null) {
      SWIGPendingException.Set(new ArgumentNullException("", "null reference"));
      return true;
    }
    return false;
  }

  #region denovo constants
  internal static int DEFS_h_get() { return 1; }
  internal static uint ID_A_ION_get() { return IonSeries.A; }
  internal static uint ID_ANH3_ION_get() { return IonSeries.ANH3; }
  internal static uint ID_B_ION_get() { return IonSeries.B; }
  internal static uint ID_BNH3_ION_get() { return IonSeries.BNH3; }
  internal static uint ID_Y_ION_get() { return IonSeries.Y; }
  internal static uint ID_YNH3_ION_get() { return IonSeries.YNH3; }
  internal static uint ID_C_ION_get() { return IonSeries.C; }
  internal static uint ID_X_ION_get() { return IonSeries.X; }
  internal static uint ID_Z_ION_get() { return IonSeries.Z; }
  internal static uint ID_AH2O_ION_get() { return IonSeries.AH2O; }
  internal static uint ID_BH2O_ION_get() { return IonSeries.BH2O; }
  internal static uint ID_YH2O_ION_get() { return IonSeries.YH2O; }
  internal static uint ID_Z1_ION_get() { return IonSeries.Z1; }
  internal static uint ID_Z2_ION_get() { return IonSeries.Z2; }
  internal static uint MAX_ION_SERIES_get() { return IonSeries.Count; }
  internal static uint MASK_A_ION_get() { return IonSeries.Mask(IonSeries.A); }
  internal static uint MASK_ANH3_ION_get() { return IonSeries.Mask(IonSeries.ANH3); }
  internal static uint MASK_B_ION_get() { return IonSeries.Mask(IonSeries.B); }
  internal static uint MASK_BNH3_ION_get() { return IonSeries.Mask(IonSeries.BNH3); }
  internal static uint MASK_Y_ION_get() { return IonSeries.Mask(IonSeries.Y); }
  internal static uint MASK_YNH3_ION_get() { return IonSeries.Mask(IonSeries.YNH3); }
  internal static uint MASK_C_ION_get() { return IonSeries.Mask(IonSeries.C); }
  internal static uint MASK_X_ION_get() { return IonSeries.Mask(IonSeries.X); }
  internal static uint MASK_Z_ION_get() { return IonSeries.Mask(IonSeries.Z); }
  internal static uint MASK_AH2O_ION_get() { return IonSeries.Mask(IonSeries.AH2O); }
  internal static uint MASK_BH2O_ION_get() { return IonSeries.Mask(IonSeries.BH2O); }
  internal static uint MASK_YH2O_ION_get() { return IonSeries.Mask(IonSeries.YH2O); }
  internal static uint MASK_Z1_ION_get() { return IonSeries.Mask(IonSeries.Z1); }
  internal static uint MASK_Z2_ION_get() { return IonSeries.Mask(IonSeries.Z2); }
  internal static uint MASK_B_SERIES_get() { return IonSeries.NTermMask; }
  internal static uint MASK_Y_SERIES_get() { return IonSeries.CTermMask; }
  #endregion

  #region vectorl
  private static List<int> vl(HandleRef r) { return Handles.Get<IntList>(r).Items; }

  internal static void delete_vectorl(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static void vectorl_Clear(HandleRef jarg1) { vl(jarg1).Clear(); }
  internal static void vectorl_Add(HandleRef jarg1, int jarg2) { vl(jarg1).Add(jarg2); }
  internal static uint vectorl_size(HandleRef jarg1) { return (uint)vl(jarg1).Count; }
  internal static uint vectorl_capacity(HandleRef jarg1) { return (uint)vl(jarg1).Capacity; }
  internal static void vectorl_reserve(HandleRef jarg1, uint jarg2) {
    List<int> l = vl(jarg1);
    if (jarg2 > l.Capacity) l.Capacity = (int)jarg2;
  }
  internal static IntPtr new_vectorl__SWIG_0() { return Handles.Add(new IntList()); }
  internal static IntPtr new_vectorl__SWIG_1(HandleRef jarg1) {
    IntList other = Handles.GetOrNull<IntList>(jarg1);
    if (nullArg(other)) return IntPtr.Zero;
    return Handles.Add(new IntList(other.Items));
  }
  internal static IntPtr new_vectorl__SWIG_2(int jarg1) {
    if (jarg1 < 0) { SWIGPendingException.Set(new ArgumentOutOfRangeException("capacity", "capacity out of range")); return IntPtr.Zero; }
    var l = new IntList();
    l.Items.Capacity = jarg1;
    return Handles.Add(l);
  }
  internal static int vectorl_getitemcopy(HandleRef jarg1, int jarg2) {
    List<int> l = vl(jarg1);
    return outOfRange(jarg2, l.Count, "index") ? 0 : l[jarg2];
  }
  internal static int vectorl_getitem(HandleRef jarg1, int jarg2) { return vectorl_getitemcopy(jarg1, jarg2); }
  internal static void vectorl_setitem(HandleRef jarg1, int jarg2, int jarg3) {
    List<int> l = vl(jarg1);
    if (!outOfRange(jarg2, l.Count, "index")) l[jarg2] = jarg3;
  }
  internal static void vectorl_AddRange(HandleRef jarg1, HandleRef jarg2) {
    IntList values = Handles.GetOrNull<IntList>(jarg2);
    if (!nullArg(values)) vl(jarg1).AddRange(values.Items.ToList());
  }
  internal static IntPtr vectorl_GetRange(HandleRef jarg1, int jarg2, int jarg3) {
    List<int> l = vl(jarg1);
    if (badRange(jarg2, jarg3, l.Count)) return IntPtr.Zero;
    return Handles.Add(new IntList(l.GetRange(jarg2, jarg3)));
  }
  internal static void vectorl_Insert(HandleRef jarg1, int jarg2, int jarg3) {
    List<int> l = vl(jarg1);
    if (!outOfRange(jarg2, l.Count + 1, "index")) l.Insert(jarg2, jarg3);
  }
  internal static void vectorl_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<int> l = vl(jarg1);
    IntList values = Handles.GetOrNull<IntList>(jarg3);
    if (!nullArg(values) && !outOfRange(jarg2, l.Count + 1, "index")) l.InsertRange(jarg2, values.Items.ToList());
  }
  internal static void vectorl_RemoveAt(HandleRef jarg1, int jarg2) {
    List<int> l = vl(jarg1);
    if (!outOfRange(jarg2, l.Count, "index")) l.RemoveAt(jarg2);
  }
  internal static void vectorl_RemoveRange(HandleRef jarg1, int jarg2, int jarg3) {
    List<int> l = vl(jarg1);
    if (!badRange(jarg2, jarg3, l.Count)) l.RemoveRange(jarg2, jarg3);
  }
  internal static IntPtr vectorl_Repeat(int jarg1, int jarg2) {
    if (jarg2 < 0) { SWIGPendingException.Set(new ArgumentOutOfRangeException("count", "count out of range")); return IntPtr.Zero; }
    return Handles.Add(new IntList(Enumerable.Repeat(jarg1, jarg2)));
  }
  internal static void vectorl_Reverse__SWIG_0(HandleRef jarg1) { vl(jarg1).Reverse(); }
  internal static void vectorl_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3) {
    List<int> l = vl(jarg1);
    if (!badRange(jarg2, jarg3, l.Count)) l.Reverse(jarg2, jarg3);
  }
  internal static void vectorl_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<int> l = vl(jarg1);
    IntList values = Handles.GetOrNull<IntList>(jarg3);
    if (nullArg(values)) return;
    if (jarg2 < 0 || jarg2 + values.Items.Count > l.Count) {
      SWIGPendingException.Set(new ArgumentOutOfRangeException("index", "index out of range"));
      return;
    }
    for (int i = 0; i < values.Items.Count; i++) l[jarg2 + i] = values.Items[i];
  }
  internal static bool vectorl_Contains(HandleRef jarg1, int jarg2) { return vl(jarg1).Contains(jarg2); }
  internal static int vectorl_IndexOf(HandleRef jarg1, int jarg2) { return vl(jarg1).IndexOf(jarg2); }
  internal static int vectorl_LastIndexOf(HandleRef jarg1, int jarg2) { return vl(jarg1).LastIndexOf(jarg2); }
  internal static bool vectorl_Remove(HandleRef jarg1, int jarg2) { return vl(jarg1).Remove(jarg2); }
  #endregion

  #region IntPair and VectorIntPair
  private static List<PairState> vp(HandleRef r) { return Handles.Get<PairList>(r).Items; }

  private static PairState pair(HandleRef r) {
    PairState p = Handles.GetOrNull<PairState>(r);
    nullArg(p);
    return p;
  }

  private static void release(IEnumerable<PairState> items) {
    foreach (PairState p in items) p.Release();
  }

  internal static void delete_IntPair(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static int IntPair_first_get(HandleRef jarg1) { return Handles.Get<PairState>(jarg1).First; }
  internal static int IntPair_second_get(HandleRef jarg1) { return Handles.Get<PairState>(jarg1).Second; }

  internal static void delete_VectorIntPair(HandleRef jarg1) {
    release(vp(jarg1));
    Handles.Remove(jarg1);
  }
  internal static void VectorIntPair_Clear(HandleRef jarg1) {
    List<PairState> l = vp(jarg1);
    release(l);
    l.Clear();
  }
  internal static void VectorIntPair_Add(HandleRef jarg1, HandleRef jarg2) {
    List<PairState> l = vp(jarg1);
    PairState p = pair(jarg2);
    if (p != null) l.Add(p.Copy());
  }
  internal static uint VectorIntPair_size(HandleRef jarg1) { return (uint)vp(jarg1).Count; }
  internal static uint VectorIntPair_capacity(HandleRef jarg1) { return (uint)vp(jarg1).Capacity; }
  internal static void VectorIntPair_reserve(HandleRef jarg1, uint jarg2) {
    List<PairState> l = vp(jarg1);
    if (jarg2 > l.Capacity) l.Capacity = (int)jarg2;
  }
  internal static IntPtr new_VectorIntPair__SWIG_0() { return Handles.Add(new PairList()); }
  internal static IntPtr new_VectorIntPair__SWIG_1(HandleRef jarg1) {
    PairList other = Handles.GetOrNull<PairList>(jarg1);
    if (nullArg(other)) return IntPtr.Zero;
    return Handles.Add(new PairList(other.Items));
  }
  internal static IntPtr new_VectorIntPair__SWIG_2(int jarg1) {
    if (jarg1 < 0) { SWIGPendingException.Set(new ArgumentOutOfRangeException("capacity", "capacity out of range")); return IntPtr.Zero; }
    var l = new PairList();
    l.Items.Capacity = jarg1;
    return Handles.Add(l);
  }
  /// <summary>
  /// An owned copy of the element, with a handle of its own.
  /// </summary>
  internal static IntPtr VectorIntPair_getitemcopy(HandleRef jarg1, int jarg2) {
    List<PairState> l = vp(jarg1);
    if (outOfRange(jarg2, l.Count, "index")) return IntPtr.Zero;
    PairState copy = l[jarg2].Copy();
    copy.Handle = Handles.Add(copy);
    return copy.Handle;
  }
  /// <summary>
  /// A reference to the element inside the vector; it stays valid while the element stays there.
  /// </summary>
  internal static IntPtr VectorIntPair_getitem(HandleRef jarg1, int jarg2) {
    List<PairState> l = vp(jarg1);
    if (outOfRange(jarg2, l.Count, "index")) return IntPtr.Zero;
    PairState p = l[jarg2];
    if (p.Handle == IntPtr.Zero) p.Handle = Handles.Add(p);
    return p.Handle;
  }
  internal static void VectorIntPair_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<PairState> l = vp(jarg1);
    PairState p = pair(jarg3);
    if (p != null && !outOfRange(jarg2, l.Count, "index")) {
      l[jarg2].First = p.First;
      l[jarg2].Second = p.Second;
    }
  }
  internal static void VectorIntPair_AddRange(HandleRef jarg1, HandleRef jarg2) {
    PairList values = Handles.GetOrNull<PairList>(jarg2);
    if (!nullArg(values)) vp(jarg1).AddRange(new PairList(values.Items).Items);
  }
  internal static IntPtr VectorIntPair_GetRange(HandleRef jarg1, int jarg2, int jarg3) {
    List<PairState> l = vp(jarg1);
    if (badRange(jarg2, jarg3, l.Count)) return IntPtr.Zero;
    return Handles.Add(new PairList(l.GetRange(jarg2, jarg3)));
  }
  internal static void VectorIntPair_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<PairState> l = vp(jarg1);
    PairState p = pair(jarg3);
    if (p != null && !outOfRange(jarg2, l.Count + 1, "index")) l.Insert(jarg2, p.Copy());
  }
  internal static void VectorIntPair_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<PairState> l = vp(jarg1);
    PairList values = Handles.GetOrNull<PairList>(jarg3);
    if (!nullArg(values) && !outOfRange(jarg2, l.Count + 1, "index")) l.InsertRange(jarg2, new PairList(values.Items).Items);
  }
  internal static void VectorIntPair_RemoveAt(HandleRef jarg1, int jarg2) {
    List<PairState> l = vp(jarg1);
    if (outOfRange(jarg2, l.Count, "index")) return;
    l[jarg2].Release();
    l.RemoveAt(jarg2);
  }
  internal static void VectorIntPair_RemoveRange(HandleRef jarg1, int jarg2, int jarg3) {
    List<PairState> l = vp(jarg1);
    if (badRange(jarg2, jarg3, l.Count)) return;
    release(l.GetRange(jarg2, jarg3));
    l.RemoveRange(jarg2, jarg3);
  }
  internal static IntPtr VectorIntPair_Repeat(HandleRef jarg1, int jarg2) {
    PairState p = pair(jarg1);
    if (p == null) return IntPtr.Zero;
    if (jarg2 < 0) { SWIGPendingException.Set(new ArgumentOutOfRangeException("count", "count out of range")); return IntPtr.Zero; }
    return Handles.Add(new PairList(Enumerable.Repeat(p, jarg2)));
  }
  internal static void VectorIntPair_Reverse__SWIG_0(HandleRef jarg1) { vp(jarg1).Reverse(); }
  internal static void VectorIntPair_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3) {
    List<PairState> l = vp(jarg1);
    if (!badRange(jarg2, jarg3, l.Count)) l.Reverse(jarg2, jarg3);
  }
  internal static void VectorIntPair_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<PairState> l = vp(jarg1);
    PairList values = Handles.GetOrNull<PairList>(jarg3);
    if (nullArg(values)) return;
    if (jarg2 < 0 || jarg2 + values.Items.Count > l.Count) {
      SWIGPendingException.Set(new ArgumentOutOfRangeException("index", "index out of range"));
      return;
    }
    for (int i = 0; i < values.Items.Count; i++) {
      l[jarg2 + i].First = values.Items[i].First;
      l[jarg2 + i].Second = values.Items[i].Second;
    }
  }
  #endregion

  #region DenovoAtom, DenovoResidueCombination, DenovoResidueCombinationVector
  internal static void delete_DenovoAtom(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static IntPtr new_DenovoAtom() { return Handles.Add(new AtomState()); }
  /// <summary>
  /// The residue mass in thousandths of a dalton.
  /// </summary>
  internal static int DenovoAtom_getMass(HandleRef jarg1) { return (int)Math.Round(Handles.Get<AtomState>(jarg1).Mass * 1000.0); }
  internal static string DenovoAtom_getName(HandleRef jarg1) {
    AtomState a = Handles.Get<AtomState>(jarg1);
    return a.Letter == '\0' ? "" : a.Letter.ToString();
  }
  internal static int DenovoAtom_getIteratedMod(HandleRef jarg1) { return Handles.Get<AtomState>(jarg1).IteratedMod; }
  internal static int DenovoAtom_getIteratedTerminusMod(HandleRef jarg1) { return Handles.Get<AtomState>(jarg1).IteratedTerminusMod; }
  internal static int DenovoAtom_getNlIndex(HandleRef jarg1) { return Handles.Get<AtomState>(jarg1).NlIndex; }
  internal static int DenovoAtom_getLetterCode(HandleRef jarg1) { return Handles.Get<AtomState>(jarg1).Letter; }

  internal static void delete_DenovoResidueCombination(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static int DenovoResidueCombination_size(HandleRef jarg1) { return Handles.Get<CombinationState>(jarg1).Atoms.Count; }
  internal static IntPtr DenovoResidueCombination_getAtom(HandleRef jarg1, int jarg2) {
    List<AtomState> atoms = Handles.Get<CombinationState>(jarg1).Atoms;
    if (outOfRange(jarg2, atoms.Count, "index")) return IntPtr.Zero;
    return Handles.Add(atoms[jarg2].Copy());
  }

  internal static void delete_DenovoResidueCombinationVector(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static int DenovoResidueCombinationVector_size(HandleRef jarg1) { return Handles.Get<CombinationListState>(jarg1).Combinations.Count; }
  internal static IntPtr DenovoResidueCombinationVector_getResidueCombination(HandleRef jarg1, int jarg2) {
    List<CombinationState> combs = Handles.Get<CombinationListState>(jarg1).Combinations;
    if (outOfRange(jarg2, combs.Count, "index")) return IntPtr.Zero;
    return Handles.Add(combs[jarg2]);
  }
  #endregion

  #region DenovoQuery
  internal static IntPtr new_DenovoQuery(double jarg1, int jarg2, HandleRef jarg3) {
    // The engine argument only has to be a live engine; the query keeps no link to it.
    if (jarg3.Handle != IntPtr.Zero) Handles.Get<EngineState>(jarg3);
    return Handles.Add(new QueryState(jarg1, jarg2));
  }
  internal static void delete_DenovoQuery(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static void DenovoQuery_addPeak(HandleRef jarg1, double jarg2, int jarg3, double jarg4, int jarg5) {
    Handles.Get<QueryState>(jarg1).AddPeak(jarg2, jarg3, jarg4, jarg5);
  }
  internal static void DenovoQuery_preparePeaks(HandleRef jarg1) { Handles.Get<QueryState>(jarg1).Prepare(); }
  internal static double DenovoQuery_getMoverZ(HandleRef jarg1) { return Handles.Get<QueryState>(jarg1).MoverZ; }
  internal static int DenovoQuery_getCharge(HandleRef jarg1) { return Handles.Get<QueryState>(jarg1).Charge; }
  #endregion

  #region DenovoSolution
  private static SolutionState sol(HandleRef r) { return Handles.Get<SolutionHolder>(r).Data; }

  internal static IntPtr new_DenovoSolution() { return Handles.Add(new SolutionHolder()); }
  internal static void delete_DenovoSolution(HandleRef jarg1) { Handles.Remove(jarg1); }
  internal static int DenovoSolution_getScore(HandleRef jarg1) { return sol(jarg1).Score; }
  internal static int DenovoSolution_getNumberOfPeaks(HandleRef jarg1) { return sol(jarg1).Nodes.Count; }
  /// <summary>
  /// The tags of the solution, joined with newlines (a tag never holds one).
  /// </summary>
  internal static string DenovoSolution_getAllTags(HandleRef jarg1, HandleRef jarg2) {
    return string.Join("\n", sol(jarg1).Tags(Handles.GetOrNull<QueryState>(jarg2)));
  }
  /// <summary>
  /// The peaks that make up one node of the solution, each as (peak index given to addPeak, ion
  /// series id).
  /// </summary>
  internal static IntPtr DenovoSolution_getPeakMergedVector(HandleRef jarg1, int jarg2) {
    SolutionState s = sol(jarg1);
    if (outOfRange(jarg2, s.Nodes.Count, "pkIndex")) return IntPtr.Zero;
    var l = new PairList();
    l.Items.Add(new PairState(s.Nodes[jarg2].Index, s.Series));
    return Handles.Add(l);
  }
  internal static IntPtr DenovoSolution_getResidueCombinationVector(HandleRef jarg1, int jarg2) {
    SolutionState s = sol(jarg1);
    if (outOfRange(jarg2, s.Steps.Count, "resIndex")) return IntPtr.Zero;
    var l = new CombinationListState();
    l.Combinations.Add(s.Steps[jarg2]);
    return Handles.Add(l);
  }
  #endregion

  #region DenovoEngine
  private static EngineState eng(HandleRef r) { return Handles.Get<EngineState>(r); }

  internal static IntPtr new_DenovoEngine() { return Handles.Add(new EngineState()); }
  internal static void delete_DenovoEngine(HandleRef jarg1) { Handles.Remove(jarg1); }
  /// <summary>
  /// The file arguments are kept by the native engine only; this stand-in does not read them.
  /// </summary>
  internal static bool DenovoEngine_setSearchParams(HandleRef jarg1, int jarg2, double jarg3, int jarg4, double jarg5, int jarg6, string jarg7, string jarg8, string jarg9, string jarg10, string jarg11, int jarg12, int jarg13) {
    return eng(jarg1).SetSearchParams(jarg2, jarg3, jarg4, jarg5, jarg6, jarg10, jarg12);
  }
  internal static bool DenovoEngine_isEnzyme(HandleRef jarg1) { return eng(jarg1).EnzymeApply == 1; }
  internal static int DenovoEngine_getMassType(HandleRef jarg1) { return eng(jarg1).MassType; }
  internal static double DenovoEngine_getPeptideTolerance(HandleRef jarg1) { return eng(jarg1).PeptideTol; }
  internal static int DenovoEngine_getPeptideToleranceUnits(HandleRef jarg1) { return eng(jarg1).PeptideTolUnits; }
  internal static double DenovoEngine_getIonTolerance(HandleRef jarg1) { return eng(jarg1).IonTol; }
  internal static int DenovoEngine_getIonToleranceUnits(HandleRef jarg1) { return eng(jarg1).IonTolUnits; }
  internal static string DenovoEngine_getInstrument(HandleRef jarg1) { return eng(jarg1).Instrument; }
  internal static double DenovoEngine_getParentMass(HandleRef jarg1) { return eng(jarg1).ParentMass; }
  internal static string DenovoEngine_getSeriesName(HandleRef jarg1, int jarg2) {
    eng(jarg1);
    return jarg2 >= 0 && jarg2 < IonSeries.Count ? IonSeries.Names[jarg2] : "";
  }
  internal static void DenovoEngine_putQuery(HandleRef jarg1, HandleRef jarg2) {
    eng(jarg1).PutQuery(Handles.GetOrNull<QueryState>(jarg2));
  }
  internal static int DenovoEngine_getProgress(HandleRef jarg1) { return eng(jarg1).Progress; }
  internal static bool DenovoEngine_isFinished(HandleRef jarg1) { return eng(jarg1).IsFinished; }
  internal static int DenovoEngine_getNumberOfSolutions(HandleRef jarg1) { return eng(jarg1).Solutions.Count; }
  internal static bool DenovoEngine_getSolution(HandleRef jarg1, int jarg2, HandleRef jarg3) {
    List<SolutionState> solutions = eng(jarg1).Solutions;
    SolutionHolder holder = Handles.GetOrNull<SolutionHolder>(jarg3);
    if (holder == null || jarg2 < 0 || jarg2 >= solutions.Count)
      return false;
    holder.Data = solutions[jarg2];
    return true;
  }
  internal static int DenovoEngine_getLastError(HandleRef jarg1) { return eng(jarg1).LastError; }
  internal static string DenovoEngine_getLastErrorString(HandleRef jarg1) { return eng(jarg1).LastErrorString; }

  // The CIM exchange is a licence handshake, and the stand-in refuses it: there is no primer and no
  // response to give, and no buffer is accepted.
  internal static string DenovoEngine_getCIMPrimer(HandleRef jarg1) { eng(jarg1); return ""; }
  internal static string DenovoEngine_getCIMResponse(HandleRef jarg1, string jarg2, string jarg3) { eng(jarg1); return ""; }
  internal static bool DenovoEngine_putCIM(HandleRef jarg1, string jarg2) {
    eng(jarg1).SetError(EngineState.ERR_CIM_REFUSED, "The licence exchange is not available");
    return false;
  }
  #endregion
}

}

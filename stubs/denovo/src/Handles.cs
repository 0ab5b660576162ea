// Stand-in for the native memory behind the de novo engine's SWIG wrappers: each native object is a
// managed object here, and the IntPtr the wrappers hold is a handle mapped to it.
namespace quasanix.denovo {

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static class Handles {
  private static readonly Dictionary<IntPtr, object> objects_ = new Dictionary<IntPtr, object>();
  private static long next_;

  internal static IntPtr Add(object o) {
    lock (objects_) {
      IntPtr h = new IntPtr(++next_);
      objects_[h] = o;
      return h;
    }
  }

  /// <summary>
  /// Hands back the object behind a handle; a zero or freed handle is what the native side would
  /// meet as a bad pointer, so it throws instead.
  /// </summary>
  internal static T Get<T>(HandleRef r) where T : class {
    return Get<T>(r.Handle);
  }

  internal static T Get<T>(IntPtr h) where T : class {
    object o;
    lock (objects_) {
      objects_.TryGetValue(h, out o);
    }
    T t = o as T;
    if (t == null)
      throw new NullReferenceException("Attempt to use a null or freed " + typeof(T).Name + " handle");
    return t;
  }

  /// <summary>
  /// A zero handle stands for a null pointer argument.
  /// </summary>
  internal static T GetOrNull<T>(HandleRef r) where T : class {
    return r.Handle == IntPtr.Zero ? null : Get<T>(r);
  }

  internal static void Remove(HandleRef r) {
    Remove(r.Handle);
  }

  internal static void Remove(IntPtr h) {
    lock (objects_) {
      objects_.Remove(h);
    }
  }
}

/// <summary>
/// One element of a VectorIntPair. It gets a handle only when the wrapper asks for a reference to
/// it, and loses it when it leaves the vector.
/// </summary>
internal sealed class PairState {
  internal int First;
  internal int Second;
  internal IntPtr Handle;

  internal PairState(int first, int second) {
    First = first;
    Second = second;
  }

  internal PairState Copy() {
    return new PairState(First, Second);
  }

  internal void Release() {
    if (Handle != IntPtr.Zero) {
      Handles.Remove(Handle);
      Handle = IntPtr.Zero;
    }
  }
}

internal sealed class PairList {
  internal readonly List<PairState> Items;

  internal PairList() {
    Items = new List<PairState>();
  }

  internal PairList(IEnumerable<PairState> items) {
    Items = new List<PairState>();
    foreach (PairState p in items)
      Items.Add(p.Copy());
  }
}

internal sealed class IntList {
  internal readonly List<int> Items;

  internal IntList() {
    Items = new List<int>();
  }

  internal IntList(IEnumerable<int> items) {
    Items = new List<int>(items);
  }
}

}

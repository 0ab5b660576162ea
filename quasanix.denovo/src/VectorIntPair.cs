/*
 * Wraps a native vector of IntPair values in a .NET list-like class, so managed code can read,
 * edit and enumerate elements that stay in native memory. Each operation passes the stored handle
 * to a matching denovoPINVOKE entry point, and most then check SWIGPendingException and rethrow
 * any error the native call left pending. The swigCMemOwn flag decides whether Dispose or the
 * finalizer deletes the native vector, and GetRange and Repeat return new wrappers that own their
 * results. A nested enumerator walks the vector by index through the indexer and stops once the
 * element count changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace quasanix.denovo {

  public class VectorIntPair : IDisposable, IEnumerable<IntPair>  {
    /// <summary>
    /// Becomes a zero handle after Dispose, which is how a repeated Dispose call knows there is
    /// nothing left to free.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this wrapper must delete the native vector; the public constructors, GetRange and
    /// Repeat all pass true.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// The HandleRef ties the native pointer to this object, so the wrapper stays reachable for the
    /// length of each native call that receives the handle.
    /// </summary>
    internal VectorIntPair(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Lets other wrappers pass this vector to native calls; a null argument becomes a zero handle
    /// instead of a NullReferenceException.
    /// </summary>
    internal static HandleRef getCPtr(VectorIntPair obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~VectorIntPair() {
      Dispose();
    }

    /// <summary>
    /// The first call deletes the native vector only if owned and then zeroes the handle, so later
    /// calls, including the finalizer's, find a zero handle and do nothing. The ownership flag is
    /// cleared before the delete, so the delete is issued at most once. SuppressFinalize runs on
    /// every call.
    /// </summary>
    public virtual void Dispose() {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            denovoPINVOKE.delete_VectorIntPair(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

      /// <summary>
      /// Chains to the parameterless constructor, so an owned empty native vector exists before any
      /// item is added. Each element is cast to IntPair, so a foreign element throws
      /// InvalidCastException after the items before it have been appended.
      /// </summary>
      public VectorIntPair(ICollection c) : this() {
        if (c == null)
          throw new ArgumentNullException("c");
        foreach (IntPair item in c) {
          Add(item);
        }
      }

    public bool IsFixedSize {
      get {
        return false;
      }
    }

    public bool IsReadOnly {
      get {
        return false;
      }
    }

    /// <summary>
    /// Reads go through getitem, which builds its wrapper with ownership false, while CopyTo uses
    /// getitemcopy with ownership true; a bad index surfaces as the rethrown pending exception.
    /// </summary>
    public IntPair this[int index]  {
      get {
        return getitem(index);
      }      
      set {
        setitem(index, value);
      }
    }

    /// <summary>
    /// The int value is compared with the uint size after both are widened to long, so a negative
    /// value such as -1 is rejected even on an empty vector (-1 &lt; 0) before the cast to uint.
    /// </summary>
    public int Capacity {
      get {
        return (int)capacity();
      } 
      set {
        if (value < size())
          throw new ArgumentOutOfRangeException("Capacity");
        reserve((uint)value);
      }
    }

    public int Count {
      get {
        return (int)size();
      } 
    }

    public bool IsSynchronized {
      get {
        return false;
      }
    }

    public void CopyTo(IntPair[] array)
    {
      CopyTo(0, array, 0, this.Count);
    }

    public void CopyTo(IntPair[] array, int arrayIndex)
    {
      CopyTo(0, array, arrayIndex, this.Count);
    }

    /// <summary>
    /// All checks run before any element is read, so a failed check copies nothing. Example: with
    /// Count 4, index 2 and count 3 gives 5 &gt; 4 and throws; index 1 and count 3 copies elements
    /// 1, 2 and 3 into array[arrayIndex] onward. Elements come from getitemcopy, so the array
    /// receives owning copies.
    /// </summary>
    public void CopyTo(int index, IntPair[] array, int arrayIndex, int count)
    {
      if (array == null)
        throw new ArgumentNullException("array");
      if (index < 0)
        throw new ArgumentOutOfRangeException("index", "Value is less than zero");
      if (arrayIndex < 0)
        throw new ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
      if (count < 0)
        throw new ArgumentOutOfRangeException("count", "Value is less than zero");
      if (array.Rank > 1)
        throw new ArgumentException("Multi dimensional array.", "array");
      if (index+count > this.Count || arrayIndex+count > array.Length)
        throw new ArgumentException("Number of elements to copy is too large.");
      for (int i=0; i<count; i++)
        array.SetValue(getitemcopy(index+i), arrayIndex+i);
    }

    IEnumerator<IntPair> IEnumerable<IntPair>.GetEnumerator() {
      return new VectorIntPairEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new VectorIntPairEnumerator(this);
    }

    /// <summary>
    /// Public overload so foreach over a VectorIntPair binds to the concrete enumerator type.
    /// </summary>
    public VectorIntPairEnumerator GetEnumerator() {
      return new VectorIntPairEnumerator(this);
    }

    // Type-safe enumerator
    /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
    /// whenever the collection is modified. This has been done for changes in the size of the
    /// collection but not when one of the elements of the collection is modified as it is a bit
    /// tricky to detect unmanaged code that modifies the collection under our feet.
    public sealed class VectorIntPairEnumerator : IEnumerator<IntPair>, IDisposable
    {
      private VectorIntPair collectionRef;
      private int currentIndex;
      /// <summary>
      /// Element fetched by the last successful MoveNext; null before the first step or after a
      /// failed one.
      /// </summary>
      private object currentObject;
      /// <summary>
      /// Count recorded at construction; MoveNext compares the live Count against it to detect size
      /// changes.
      /// </summary>
      private int currentSize;

      public VectorIntPairEnumerator(VectorIntPair collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current
      public IntPair Current {
        get {
          // Checks run in order: index -1 means MoveNext has not yet succeeded, and a null object
          // means the last MoveNext failed.
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (IntPair)currentObject;
        }
      }

      // Type-unsafe IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }

      /// <summary>
      /// Advances only while the next index is inside the live Count and that Count still equals
      /// the recorded size. Example: recorded size 3, one step taken, then an Add makes Count 4;
      /// the next call returns false and clears currentObject, so Current throws "Collection
      /// modified."
      /// </summary>
      public bool MoveNext() {
        int size = collectionRef.Count;
        bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
        if (moveOkay) {
          currentIndex++;
          currentObject = collectionRef[currentIndex];
        } else {
          currentObject = null;
        }
        return moveOkay;
      }

      /// <summary>
      /// Position is cleared before the size check, so the enumerator is back before the first
      /// element even when this throws; the recorded size is never refreshed, so after a size
      /// change MoveNext keeps returning false.
      /// </summary>
      public void Reset() {
        currentIndex = -1;
        currentObject = null;
        if (collectionRef.Count != currentSize) {
          throw new InvalidOperationException("Collection modified.");
        }
      }

      public void Dispose() {
        currentIndex = -1;
        currentObject = null;
      }
    }

    public void Clear() {
      denovoPINVOKE.VectorIntPair_Clear(swigCPtr);
    }

    public void Add(IntPair x) {
      denovoPINVOKE.VectorIntPair_Add(swigCPtr, IntPair.getCPtr(x));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    private uint size() {
      uint ret = denovoPINVOKE.VectorIntPair_size(swigCPtr);
      return ret;
    }

    private uint capacity() {
      uint ret = denovoPINVOKE.VectorIntPair_capacity(swigCPtr);
      return ret;
    }

    private void reserve(uint n) {
      denovoPINVOKE.VectorIntPair_reserve(swigCPtr, n);
    }

    public VectorIntPair() : this(denovoPINVOKE.new_VectorIntPair__SWIG_0(), true) {
    }

    public VectorIntPair(VectorIntPair other) : this(denovoPINVOKE.new_VectorIntPair__SWIG_1(VectorIntPair.getCPtr(other)), true) {
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public VectorIntPair(int capacity) : this(denovoPINVOKE.new_VectorIntPair__SWIG_2(capacity), true) {
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Ownership true: the returned wrapper holds its own copy of the element.
    /// </summary>
    private IntPair getitemcopy(int index) {
      IntPair ret = new IntPair(denovoPINVOKE.VectorIntPair_getitemcopy(swigCPtr, index), true);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Passes false as the ownership argument, unlike getitemcopy.
    /// </summary>
    private IntPair getitem(int index) {
      IntPair ret = new IntPair(denovoPINVOKE.VectorIntPair_getitem(swigCPtr, index), false);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    private void setitem(int index, IntPair val) {
      denovoPINVOKE.VectorIntPair_setitem(swigCPtr, index, IntPair.getCPtr(val));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void AddRange(VectorIntPair values) {
      denovoPINVOKE.VectorIntPair_AddRange(swigCPtr, VectorIntPair.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// A zero pointer from the native call yields null; otherwise the new vector owns its storage.
    /// The pending-exception check runs after the wrapper is built.
    /// </summary>
    public VectorIntPair GetRange(int index, int count) {
      IntPtr cPtr = denovoPINVOKE.VectorIntPair_GetRange(swigCPtr, index, count);
      VectorIntPair ret = (cPtr == IntPtr.Zero) ? null : new VectorIntPair(cPtr, true);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void Insert(int index, IntPair x) {
      denovoPINVOKE.VectorIntPair_Insert(swigCPtr, index, IntPair.getCPtr(x));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void InsertRange(int index, VectorIntPair values) {
      denovoPINVOKE.VectorIntPair_InsertRange(swigCPtr, index, VectorIntPair.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void RemoveAt(int index) {
      denovoPINVOKE.VectorIntPair_RemoveAt(swigCPtr, index);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void RemoveRange(int index, int count) {
      denovoPINVOKE.VectorIntPair_RemoveRange(swigCPtr, index, count);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Builds a new owned vector of count copies of value; a zero native pointer yields null, as in
    /// GetRange.
    /// </summary>
    public static VectorIntPair Repeat(IntPair value, int count) {
      IntPtr cPtr = denovoPINVOKE.VectorIntPair_Repeat(IntPair.getCPtr(value), count);
      VectorIntPair ret = (cPtr == IntPtr.Zero) ? null : new VectorIntPair(cPtr, true);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void Reverse() {
      denovoPINVOKE.VectorIntPair_Reverse__SWIG_0(swigCPtr);
    }

    public void Reverse(int index, int count) {
      denovoPINVOKE.VectorIntPair_Reverse__SWIG_1(swigCPtr, index, count);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Overwrites elements from index onward with those of values; range checks happen in the
    /// native call and return as the pending exception.
    /// </summary>
    public void SetRange(int index, VectorIntPair values) {
      denovoPINVOKE.VectorIntPair_SetRange(swigCPtr, index, VectorIntPair.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

  }

}

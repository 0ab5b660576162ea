/*
 * Wraps a native vector of int values in a .NET IList<int>, so managed code can read, edit, search
 * and enumerate elements held in native memory. Each member forwards the stored handle to a
 * matching denovoPINVOKE entry point; many then check SWIGPendingException and rethrow any error
 * the native call left pending. The swigCMemOwn flag decides whether Dispose or the finalizer
 * deletes the native vector, and GetRange and Repeat return new owning wrappers. A nested
 * enumerator walks the vector by index and stops once the element count changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace quasanix.denovo {

  public class vectorl : IDisposable, IList<int>  {
    /// <summary>
    /// Becomes a zero handle after Dispose, which makes repeated Dispose calls harmless.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this wrapper must delete the native vector; the public constructors, GetRange and
    /// Repeat pass true.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// The HandleRef keeps this wrapper reachable for the length of each native call that receives
    /// the handle.
    /// </summary>
    internal vectorl(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// A null vector is passed to native code as a zero handle rather than causing a
    /// NullReferenceException here.
    /// </summary>
    internal static HandleRef getCPtr(vectorl obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~vectorl() {
      Dispose();
    }

    /// <summary>
    /// Deletes the native vector only if owned, clearing the flag first so the delete happens at
    /// most once, then zeroes the handle so a second call or the finalizer does nothing.
    /// SuppressFinalize runs on every call.
    /// </summary>
    public virtual void Dispose() {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            denovoPINVOKE.delete_vectorl(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

      /// <summary>
      /// Chains to the parameterless constructor so an owned empty native vector exists first. Each
      /// element is unboxed as int, so a non-int element throws InvalidCastException after earlier
      /// items were added.
      /// </summary>
      public vectorl(ICollection c) : this() {
        if (c == null)
          throw new ArgumentNullException("c");
        foreach (int item in c) {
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

    public int this[int index]  {
      get {
        return getitem(index);
      }      
      set {
        setitem(index, value);
      }
    }

    /// <summary>
    /// Int value against uint size is compared in long, so any negative value is rejected before
    /// the cast to uint; for example -1 fails even when Count is 0.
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

    public void CopyTo(int[] array)
    {
      CopyTo(0, array, 0, this.Count);
    }

    public void CopyTo(int[] array, int arrayIndex)
    {
      CopyTo(0, array, arrayIndex, this.Count);
    }

    /// <summary>
    /// Every argument is validated before any element is read, so a rejected call leaves the array
    /// untouched. Example: Count 5, index 3, count 3 gives 6 &gt; 5 and throws; index 0 and count 5
    /// into an array of length 6 at arrayIndex 1 fills array[1] to array[5].
    /// </summary>
    public void CopyTo(int index, int[] array, int arrayIndex, int count)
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

    IEnumerator<int> IEnumerable<int>.GetEnumerator() {
      return new vectorlEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new vectorlEnumerator(this);
    }

    /// <summary>
    /// Public overload so foreach binds to the concrete enumerator type.
    /// </summary>
    public vectorlEnumerator GetEnumerator() {
      return new vectorlEnumerator(this);
    }

    // Type-safe enumerator
    /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
    /// whenever the collection is modified. This has been done for changes in the size of the
    /// collection but not when one of the elements of the collection is modified as it is a bit
    /// tricky to detect unmanaged code that modifies the collection under our feet.
    public sealed class vectorlEnumerator : IEnumerator<int>, IDisposable
    {
      private vectorl collectionRef;
      private int currentIndex;
      /// <summary>
      /// Boxed copy of the element read by the last successful MoveNext; null before the first step
      /// or after a failed one, which is what lets Current tell those states apart for an int.
      /// </summary>
      private object currentObject;
      /// <summary>
      /// Count recorded at construction; used to detect a size change during enumeration.
      /// </summary>
      private int currentSize;

      public vectorlEnumerator(vectorl collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current
      public int Current {
        get {
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (int)currentObject;
        }
      }

      // Type-unsafe IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }

      /// <summary>
      /// Steps forward only while the next index is below the live Count and the Count still
      /// matches the recorded size. Example: recorded size 2, a RemoveAt drops Count to 1; the next
      /// call returns false, nulls currentObject, and Current then throws "Collection modified."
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
      /// Position is cleared before the size check, so it is reset even when this throws; the
      /// recorded size is kept, so after a size change every later MoveNext returns false.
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
      denovoPINVOKE.vectorl_Clear(swigCPtr);
    }

    /// <summary>
    /// The value is passed directly, and no pending-exception check follows this call.
    /// </summary>
    public void Add(int x) {
      denovoPINVOKE.vectorl_Add(swigCPtr, x);
    }

    private uint size() {
      uint ret = denovoPINVOKE.vectorl_size(swigCPtr);
      return ret;
    }

    private uint capacity() {
      uint ret = denovoPINVOKE.vectorl_capacity(swigCPtr);
      return ret;
    }

    private void reserve(uint n) {
      denovoPINVOKE.vectorl_reserve(swigCPtr, n);
    }

    public vectorl() : this(denovoPINVOKE.new_vectorl__SWIG_0(), true) {
    }

    public vectorl(vectorl other) : this(denovoPINVOKE.new_vectorl__SWIG_1(vectorl.getCPtr(other)), true) {
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public vectorl(int capacity) : this(denovoPINVOKE.new_vectorl__SWIG_2(capacity), true) {
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Returns the element as a plain int; the copy and non-copy getters differ only in which
    /// native entry point they call.
    /// </summary>
    private int getitemcopy(int index) {
      int ret = denovoPINVOKE.vectorl_getitemcopy(swigCPtr, index);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    private int getitem(int index) {
      int ret = denovoPINVOKE.vectorl_getitem(swigCPtr, index);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    private void setitem(int index, int val) {
      denovoPINVOKE.vectorl_setitem(swigCPtr, index, val);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void AddRange(vectorl values) {
      denovoPINVOKE.vectorl_AddRange(swigCPtr, vectorl.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Zero native pointer yields null; otherwise the returned vector owns its storage. The
    /// pending-exception check runs after the wrapper is built.
    /// </summary>
    public vectorl GetRange(int index, int count) {
      IntPtr cPtr = denovoPINVOKE.vectorl_GetRange(swigCPtr, index, count);
      vectorl ret = (cPtr == IntPtr.Zero) ? null : new vectorl(cPtr, true);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void Insert(int index, int x) {
      denovoPINVOKE.vectorl_Insert(swigCPtr, index, x);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void InsertRange(int index, vectorl values) {
      denovoPINVOKE.vectorl_InsertRange(swigCPtr, index, vectorl.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void RemoveAt(int index) {
      denovoPINVOKE.vectorl_RemoveAt(swigCPtr, index);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public void RemoveRange(int index, int count) {
      denovoPINVOKE.vectorl_RemoveRange(swigCPtr, index, count);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Builds a new owned vector holding count copies of value, or null when the native call
    /// returns a zero pointer.
    /// </summary>
    public static vectorl Repeat(int value, int count) {
      IntPtr cPtr = denovoPINVOKE.vectorl_Repeat(value, count);
      vectorl ret = (cPtr == IntPtr.Zero) ? null : new vectorl(cPtr, true);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void Reverse() {
      denovoPINVOKE.vectorl_Reverse__SWIG_0(swigCPtr);
    }

    public void Reverse(int index, int count) {
      denovoPINVOKE.vectorl_Reverse__SWIG_1(swigCPtr, index, count);
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Overwrites elements from index onward with those of values; range problems come back through
    /// the pending-exception check.
    /// </summary>
    public void SetRange(int index, vectorl values) {
      denovoPINVOKE.vectorl_SetRange(swigCPtr, index, vectorl.getCPtr(values));
      if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    }

    public bool Contains(int value) {
      bool ret = denovoPINVOKE.vectorl_Contains(swigCPtr, value);
      return ret;
    }

    /// <summary>
    /// The result comes straight from the native call; no pending-exception check follows this call
    /// or Contains, LastIndexOf and Remove.
    /// </summary>
    public int IndexOf(int value) {
      int ret = denovoPINVOKE.vectorl_IndexOf(swigCPtr, value);
      return ret;
    }

    public int LastIndexOf(int value) {
      int ret = denovoPINVOKE.vectorl_LastIndexOf(swigCPtr, value);
      return ret;
    }

    public bool Remove(int value) {
      bool ret = denovoPINVOKE.vectorl_Remove(swigCPtr, value);
      return ret;
    }

  }

}

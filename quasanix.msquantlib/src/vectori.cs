/*
 * Wraps a native sequence of ints as a mutable IList of int, forwarding each member through
 * msquantlibPINVOKE to the native object behind swigCPtr. Index-based calls check the
 * pending-exception slot and rethrow native errors. Add, Clear, Contains, IndexOf and Remove
 * return without that check. Enumeration fetches elements through the indexer and stops once Count
 * differs from its snapshot. Dispose releases an owned native sequence once and zeroes the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace quasanix.msquantlib {

  /// <summary>
  /// Managed IList of int over a natively held sequence (std::vector). The native sequence is
  /// freed on Dispose or finalization only by a wrapper that owns it.
  /// </summary>
  public class vectori : IDisposable, IList<int>  {
    /// <summary>
    /// HandleRef keeps this wrapper reachable for the length of each native call that uses the
    /// pointer.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// This decides whether Dispose deletes the native sequence or only forgets the handle.
    /// </summary>
    protected bool swigCMemOwn;

    internal vectori(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// A null wrapper maps to a zero handle, so it reaches the native side as a null pointer.
    /// </summary>
    internal static HandleRef getCPtr(vectori obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~vectori() {
      Dispose();
    }

    /// <summary>
    /// Ownership is cleared before delete_vectori, and the handle is zeroed under the lock, so
    /// repeated or concurrent Dispose calls free the native sequence at most once.
    /// </summary>
    public virtual void Dispose() {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            msquantlibPINVOKE.delete_vectori(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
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
    /// The unsigned native size is cast to int.
    /// </summary>
    public int Count {
      get {
        return (int)size();
      } 
    }



    public void CopyTo(int[] array, int arrayIndex)
    {
      CopyTo(0, array, arrayIndex, this.Count);
    }

    /// <summary>
    /// Validation happens before any element is read. For example, copying 4 elements from index 0
    /// to arrayIndex 2 in a five-slot array gives 2 + 4 = 6 &gt; 5, so it throws and nothing is
    /// written. Values are read with getitemcopy.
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
      return new vectoriEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new vectoriEnumerator(this);
    }

    /// <summary>
    /// foreach on a vectori variable binds to this overload and gets the concrete enumerator.
    /// </summary>
    public vectoriEnumerator GetEnumerator() {
      return new vectoriEnumerator(this);
    }

    // Type-safe enumerator
    /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
    /// whenever the collection is modified. This has been done for changes in the size of the
    /// collection but not when one of the elements of the collection is modified as it is a bit
    /// tricky to detect unmanaged code that modifies the collection under our feet.
    public sealed class vectoriEnumerator : IEnumerator<int>, IDisposable
    {
      private vectori collectionRef;
      private int currentIndex;
      private object currentObject;
      /// <summary>
      /// This is the Count when the enumerator was created; a different live Count ends MoveNext
      /// and makes Reset throw.
      /// </summary>
      private int currentSize;

      public vectoriEnumerator(vectori collection) {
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
          // currentObject holds a boxed int, so a stored 0 is still non-null; it is null only
          // before the first move and after MoveNext has returned false.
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
      /// With two elements, the first two calls advance to indexes 0 and 1; the third finds 2 &lt;
      /// 2 false and returns false without changing currentIndex.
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
      /// The position is reset first, then the size is compared, so a changed collection throws
      /// after the reset has already taken effect.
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

    /// <summary>
    /// No pending-exception check follows, so a native error here is not rethrown by this method.
    /// </summary>
    public void Clear() {
      msquantlibPINVOKE.vectori_Clear(swigCPtr);
    }

    /// <summary>
    /// Add skips the pending-exception check that Insert and setitem make.
    /// </summary>
    public void Add(int x) {
      msquantlibPINVOKE.vectori_Add(swigCPtr, x);
    }

    private uint size() {
      uint ret = msquantlibPINVOKE.vectori_size(swigCPtr);
      return ret;
    }



    /// <summary>
    /// Creates an empty native sequence that this wrapper owns and frees.
    /// </summary>
    public vectori() : this(msquantlibPINVOKE.new_vectori__SWIG_0(), true) {
    }



    private int getitemcopy(int index) {
      int ret = msquantlibPINVOKE.vectori_getitemcopy(swigCPtr, index);
      if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The indexer's getter and setter both go through this call and setitem, which rethrow any
    /// native error before returning.
    /// </summary>
    private int getitem(int index) {
      int ret = msquantlibPINVOKE.vectori_getitem(swigCPtr, index);
      if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    private void setitem(int index, int val) {
      msquantlibPINVOKE.vectori_setitem(swigCPtr, index, val);
      if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    }



    public void Insert(int index, int x) {
      msquantlibPINVOKE.vectori_Insert(swigCPtr, index, x);
      if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    }


    public void RemoveAt(int index) {
      msquantlibPINVOKE.vectori_RemoveAt(swigCPtr, index);
      if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    }






    /// <summary>
    /// Contains, IndexOf and Remove pass an int by value and return the native result directly,
    /// without any pending-exception check.
    /// </summary>
    public bool Contains(int value) {
      bool ret = msquantlibPINVOKE.vectori_Contains(swigCPtr, value);
      return ret;
    }

    public int IndexOf(int value) {
      int ret = msquantlibPINVOKE.vectori_IndexOf(swigCPtr, value);
      return ret;
    }


    public bool Remove(int value) {
      bool ret = msquantlibPINVOKE.vectori_Remove(swigCPtr, value);
      return ret;
    }

  }

}

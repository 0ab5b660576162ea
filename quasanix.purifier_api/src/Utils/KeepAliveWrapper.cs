using System;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// helper class used to wrap used to bypass GC
    /// cleaning out disposable object when native
    /// object is still in use.
    /// Added for temporary fix for GC bug in viewer
    /// Important: use using if KeepAliveWrapper is used temporarily
    ///            disposing using memebr of tempt or local object made from 
    ///            KeepAliveWrapper will dispose of underlying object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class KeepAliveWrapper<T> : IDisposable where T : IDisposable
    {
        public bool Disposed { get; private set; }
        public T Value { get; private set; }

        public KeepAliveWrapper(T value)
        {
            Value = value;
        }
        
        /// <summary>
        /// Repeated calls do nothing after the first, because Disposed is checked first.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // the whole point of using wrapper is to add here
            GC.KeepAlive(Value);
            if (disposing)
            {
                // The wrapped object is disposed as well; it must not be used after this wrapper
                // is disposed.
                Value.Dispose();
            }
            Value = default(T);
            Disposed = true;
        }
    }
}

using System;
using BellaVia.CxT.Lc.UntU2.Interfaces;

namespace BellaVia.CxT.Lc.UntU2
{
    #region Spectrum
    public class Spectrum : ISpectrum
    {
        #region Non trivial propertys
        // ----  Non trivial propertys  ----
        public virtual Double[] Intensity
        {
            get 
            {
                return m_pUvDataWrapper.GetSpectrumData(m_SpecIndex);
            }
        }
        public virtual Double Time
        {
            get
            {
                // times are stored in milliseconds, converted to seconds here
                return m_pUvDataWrapper.GetSpectrumTime(m_SpecIndex) * 0.001;
            }
        }
        #endregion
        #region Constructor Delegate
        // ----  Constructor Delegate  ----
        public Spectrum(Int32 index, UvDataWrapper pUvDataWrapper)
        {
            m_SpecIndex = index;
            m_pUvDataWrapper = pUvDataWrapper;
            // Each spectrum keeps the UV wrapper open until it is disposed; an index out of range
            // is noticed only when data or time is read.
            m_pUvDataWrapper.AddRef();
        }
        #endregion
        #region Members
        // ----  Members  ----
        private int m_SpecIndex;
        private UvDataWrapper m_pUvDataWrapper;
        private bool m_Disposed;
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose for the disposable patter for unmanaged resources, see MSDN Library for details
        /// </summary>
        /// <param name="disposing">true if the call is from IDisposable::Dispose(). 
        ///</param>
        ///      
        protected virtual void Dispose(bool disposing)
        {
            //do not clean up managed objects, just call release ref
            if (disposing && !m_Disposed)
            {
              //Dispose managed resources
              m_Disposed = true;
              m_pUvDataWrapper.ReleaseRef();
            }
        }

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
            // and prevent finalization code for this object from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
    #endregion
}

using mdroapi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api
{
    /// <summary>
    /// The summed scan ranges belonging to one Source.
    /// </summary>
    public class SummedScansCollection : IEnumerable<SummedScan>
    {
        #region fields
        private List<SummedScan> aSummedScans_;

        #endregion

        #region properties
        public Source Source { get; private set; }

        public SummedScan this[int index]
        {
            get { return aSummedScans_[index]; }
            set { aSummedScans_[index] = value; }
        }

        public int Count
        {
            get { return aSummedScans_.Count; }
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="SummedScansCollection"/> class.
        /// </summary>
        public SummedScansCollection(Source source)
        {
            aSummedScans_ = new List<SummedScan>();
            this.Source = source;
        }

        internal SummedScansCollection(Source source, quasanix.purifier_api.distillerdata.SummedScansT summedScans)
        {
            aSummedScans_ = new List<SummedScan>();
            this.Source = source;
            // Scans are matched by source index. In independent multifile mode this is the project
            // index, otherwise the Source's index. The default of 1 is used only when the project
            // lists no sources and the mode is off.
            int thisSourceIndex = 1;
            if (source.Project.Sources.Count() > 0 || source.Project.ProjectManager.IsIndependentMultifile)
            {
                if (source.Project.ProjectManager.IsIndependentMultifile)
                {
                    thisSourceIndex = source.Project.Index;
                }
                else
                {
                    thisSourceIndex = source.Index;
                }
            }

            foreach (var ss in summedScans)
            {
                //if they are for this source
                if (ss.SourceIndex == thisSourceIndex)
                {
                    Add(ss);
                }
            }
        }


        /// <summary>
        /// Null entries are ignored. Adding to this list does not touch the project settings.
        /// </summary>
        public void Add(SummedScan summedScans)
        {
            if (summedScans != null)
            {
                aSummedScans_.Add(summedScans);
            }
        }

        internal SummedScan Add(distillerdata.SummedScanT summedScan)
        {
            if (summedScan != null)
            {
                if (aSummedScans_ == null)
                {
                    aSummedScans_ = new List<SummedScan>();
                }
                SummedScan ss = new SummedScan(Source, summedScan.Start, summedScan.End);
                aSummedScans_.Add(ss);
                return ss;
            }
            return null;
        }

        /// <summary>
        /// Removes a single instance of a value from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        /// <param name="summedScans">Summed scan Range to remove</param>
        /// <returns>True if the range is successfully removed; otherwise, false. This method also returns false if <paramref name="summedScans">SummedScan</paramref> is not found.</returns>
        public bool Remove(SummedScan summedScans)
        {
            // Also removes the matching range from the persisted settings. The reported result
            // then comes from that second removal, not from the list.
            if (summedScans != null && Count > 0)
            {
                bool removed = aSummedScans_.Remove(summedScans);
                if (Source != null && removed)
                {
                    int thisSourceIndex = 1;
                    if (Source.Project.ProjectManager.IsIndependentMultifile)
                    {
                        thisSourceIndex = Source.Project.Index;
                    }
                    else
                    {
                        thisSourceIndex = Source.Index;
                    }
                    var ss = new quasanix.purifier_api.distillerdata.SummedScanT(summedScans.Start, summedScans.End, thisSourceIndex);
                    if (Source.Project.ProjectManager.IsIndependentMultifile)
                    {
                        removed = Source.Project.ProjectManager.DistillerData.SummedScans.Remove(ss);
                    }
                    else
                    {
                        removed = Source.Project.ProjectSettings.SummedScans.Remove(ss);
                    }
                }
                return removed;
            }
            return false;
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        public void Clear()
        {
            aSummedScans_.Clear();
            if (Source != null)
            {
                // Only this source's ranges are cleared, from the same store that Remove uses.
                if (Source.Project.ProjectManager.IsIndependentMultifile)
                {
                    int thisSourceIndex = Source.Project.Index;
                    var store = Source.Project.ProjectManager.DistillerData.SummedScans;
                    foreach (var ss in store.Where(s => s.SourceIndex == thisSourceIndex).ToList())
                    {
                        store.Remove(ss);
                    }
                }
                else
                {
                    int thisSourceIndex = Source.Index;
                    var store = Source.Project.ProjectSettings.SummedScans;
                    foreach (var ss in store.Where(s => s.SourceIndex == thisSourceIndex).ToList())
                    {
                        store.Remove(ss);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1">IEnumerator&lt;SummedScan&gt;</see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<SummedScan> GetEnumerator()
        {
            return aSummedScans_.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator">IEnumerator</see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return aSummedScans_.GetEnumerator();
        }
    }
    /// <summary>
    /// A scan range that yields a spectrum on demand. A peak list, when one is given, supplies both
    /// the spectrum and the range.
    /// </summary>
    public class SummedScan : ISpectrumSource, IPeakListSource, IDisposable
    {

        #region fields
        private Spectrum spectrum_;
        private PeakList peakList_;
        private List<ISource> additionalSources_;

        #endregion

        #region properties
        public ISource Source { get; private set; }

        public int Start { get; private set; }

        public int End { get; private set; }

        public Spectrum Spectrum
        {
            get
            {
                if (spectrum_ == null)
                {
                    if (peakList_ == null)
                    {
                        spectrum_ = Source.CreateSpectrum(Start, End);
                    }
                    else
                    {
                        // A peak list takes priority, so its spectrum is reused rather than
                        // rebuilt from Start..End.
                        spectrum_ = peakList_.Spectrum;
                    }
                }
                return spectrum_;
            }
        }

        public bool HasPeakList
        {
            get { return peakList_ != null; }
        }



        #endregion

        /// <summary>
        /// Creates a scan range for the specified Source. Spectrum will be calculated using scan range when requested.
        /// </summary>
        /// <param name="source">the source to use</param>
        /// <param name="start">start scan</param>
        /// <param name="end">end scan</param>
        public SummedScan(ISource source, int start, int end)
        {
            Source = source;
            Start = start;
            End = end;

        }


        /// <summary>
        /// Creates a scan range for the specified Peak list. Spectrum will be created using scan range from peak list when requested. Peak list must have been generated using the same data file and therefore scan numbering.
        /// </summary>
        /// <param name="peakList">the peak list to use</param>
        /// <param name="source">the source it originates from</param>
        /// <param name="sources">any additional sources it originates from</param>
        public SummedScan(PeakList peakList, ISource source, params ISource[] sources)
        {
            peakList_ = peakList;
            Source = source;
            if (sources != null && sources.Length > 0)
            {
                additionalSources_ = new List<ISource>();
                // The foreach casts each entry to the concrete Source, so any other ISource
                // implementation throws InvalidCastException. References equal to the primary
                // source are skipped.
                foreach (Source aSource in sources)
                {
                    if (!ReferenceEquals(aSource, source))
                    {
                        additionalSources_.Add(aSource);
                    }
                }
            }

            // Scans is indexed from 1, so [1] and [Count] are the first and last scans. An empty
            // peak list has no scan to read here.
            Start = peakList_.Scans[1].Id;
            End = peakList_.Scans[peakList_.Scans.Count].Id;
        }

        /// <summary>
        /// Converts a scan range to a spectrum.
        /// </summary>
        /// <returns>A Spectrum object containing the summed scan range</returns>
        public Spectrum ToSpectrum()
        {
            return Spectrum;
        }

        /// <summary>
        /// Gets the source object.
        /// </summary>
        /// <returns>Source</returns>
        public ISource GetSource()
        {
            return Source;
        }

        /// <summary>
        /// Converts a scan range to a <see cref="PeakList" />. (Returns null if not available)
        /// </summary>
        /// <returns>Peak list from scan range, null if not available</returns>
        public PeakList ToPeakList()
        {
            return peakList_;
        }
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (spectrum_ != null)
                {
                    // A spectrum borrowed from the peak list is left to the peak list.
                    if (peakList_ == null)
                    {
                        spectrum_.Dispose();
                    }
                    spectrum_ = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

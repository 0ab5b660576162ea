/*
 * Models summed scan ranges, where each SummedScanT holds a start, an end, a source index and a
 * deleted flag. A SummedScanT raises PropertyChanged when any of these changes value. SummedScansT
 * keeps the ranges in an ObservableCollection, so adds and removes also raise collection change
 * notifications. Ranges enter through AddSummedScan, either directly or from Sum elements read by
 * ParseXML, and leave through Remove. ToXML writes a SummedScans element under a dataset element,
 * with one Sum child per range not marked deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    internal class SummedScanT : INotifyPropertyChanged
    {
        private bool deleted_;
        private int start_;
        private int end_;
        private int sourceIndex_;
        internal bool IsDeleted
        {
            get { return deleted_; }
            set
            {
                // Comparing first means that assigning the current value raises no event.
                if (deleted_ != value)
                {
                    deleted_ = value;
                    RaisePropertyChanged("IsDeleted");
                }
            }
        }
        internal int Start
        {
            get { return start_; }
            // Start, End and SourceIndex have private setters, so after construction only
            // IsDeleted can change from outside; deletion is a flag, not a removal.
            private set
            {
                if (start_ != value)
                {
                    start_ = value;
                    RaisePropertyChanged("Start");
                }
            }
        }
        internal int End
        {
            get { return end_; }
            private set
            {
                if (end_ != value)
                {
                    end_ = value;
                    RaisePropertyChanged("End");
                }
            }
        }
        internal int SourceIndex
        {
            get { return sourceIndex_; }
            private set
            {
                if (sourceIndex_ != value)
                {
                    sourceIndex_ = value;
                    RaisePropertyChanged("SourceIndex");
                }
            }
        }

        /// <summary>
        /// Bounds are stored as given; the swap that keeps start no greater than end happens in
        /// SummedScansT.AddSummedScan.
        /// </summary>
        internal SummedScanT(int start, int end, int sourceIndex = 1)
        {
            Start = start;
            End = end;
            SourceIndex = sourceIndex;
        }

        internal void ToXML(XmlDocument doc, XmlElement summedScans)
        {
            // Deleted ranges stay in memory but are left out of the XML.
            if(!IsDeleted)
            {
                XmlElement summedScan = doc.CreateElement("Sum", PurifierConstants.NS_DISTILLER_DATA_1);
                summedScan.SetAttribute("end", "" + End);
                summedScan.SetAttribute("start", "" + Start);
                summedScan.SetAttribute("sourceIndex", "" + SourceIndex);
                summedScans.AppendChild(summedScan);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }
    }

    internal class SummedScansT : IEnumerable<SummedScanT>
    {
        internal ObservableCollection<SummedScanT> SummedScans { get; private set; }
        internal SummedScansT()
        {
            SummedScans = new ObservableCollection<SummedScanT>();
        }

        internal SummedScanT AddSummedScan(int start, int end, int sourceIndex = 1)
        {
            // Reversed bounds are swapped, so AddSummedScan(50, 10) stores Start 10 and End 50.
            if(start > end)
            {
                int t = start;
                start = end;
                end  = t;
            }
            SummedScanT summedscan = new SummedScanT(start, end, sourceIndex);
            SummedScans.Add(summedscan);
            return summedscan;
        }

        internal bool Remove(SummedScanT summedScans)
        {
            if(null != SummedScans && SummedScans.Count > 0)
            {
                // A reference match is removed first. Otherwise the first range with the same
                // start, end and source index is removed, so a freshly built copy can remove a
                // stored range.
                if (SummedScans.Contains(summedScans))
                {
                    return SummedScans.Remove(summedScans);
                }
                SummedScanT test =
                    SummedScans
                    .Where(s => s.Start == summedScans.Start)
                    .Where(s => s.End == summedScans.End)
                    .Where(s => s.SourceIndex == summedScans.SourceIndex)
                    .FirstOrDefault();
                if(null != test)
                {
                    return SummedScans.Remove(test);
                }
            }
            return false;
        }

        internal void ParseXML(string xml)
        {
            // Null, empty or whitespace-only input adds nothing.
            if(!string.IsNullOrWhiteSpace(xml))
            {
                using (StringReader sr = new StringReader(xml))
                {
                    using(XmlReader rd = XmlReader.Create(sr))
                    {
                       // Each Sum element found adds one range through AddSummedScan, so reversed
                       // bounds are swapped and parsed ranges are appended to any already held.
                       // ToInt is given 0 for start and end and 1 for sourceIndex.
                       while(rd.ReadToFollowing("Sum") || rd.ReadToNextSibling("Sum"))
                        {
                            AddSummedScan(
                                 rd.GetAttribute("start").ToInt(0),
                                 rd.GetAttribute("end").ToInt(0),
                                 rd.GetAttribute("sourceIndex").ToInt(1));
                        }
                    }
                }
            }
        }

        internal void ToXML(XmlDocument doc, XmlElement dataset)
        {
            // The SummedScans element is appended even when the collection is empty or every range
            // is deleted.
            XmlElement summedScans = doc.CreateElement("SummedScans", PurifierConstants.NS_DISTILLER_DATA_1);
            dataset.AppendChild(summedScans);
            foreach(SummedScanT summedScan in this)
            {
                summedScan.ToXML(doc, summedScans);
            }
        }
        #region IEnumerable<SummedScanT>interface
        public IEnumerator<SummedScanT> GetEnumerator()
        {
            return SummedScans.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return SummedScans.GetEnumerator();
        }
        #endregion
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using quasanix.msparser;

namespace quasanix.purifier_api.Fragment
{
    /// <summary>
    /// An ordered set of fragment ion series, each series held once (two series are the same when
    /// their parser series type is).
    /// </summary>
    public class PurifierIonSeriesCollection : IEnumerable<PurifierIonSeries>
    {
        private readonly List<PurifierIonSeries> series_ = new List<PurifierIonSeries>();

        public PurifierIonSeriesCollection()
        {
        }

        /// <summary>A copy of another collection; each series is copied too.</summary>
        public PurifierIonSeriesCollection(PurifierIonSeriesCollection source)
        {
            if (source != null)
            {
                foreach (PurifierIonSeries s in source)
                    series_.Add(new PurifierIonSeries(s));
            }
        }

        public int Count
        {
            get { return series_.Count; }
        }

        /// <summary>Fills the collection with every series the fragmentation rules know.</summary>
        public void InitFromFragRules()
        {
            series_.Clear();
            for (int i = ms_fragmentationrules.getFirstSeries(), n = ms_fragmentationrules.getLastSeries(); i <= n; i++)
            {
                AppendIon((ms_fragmentationrules.FRAG_SERIES_TYPE)i);
            }
        }

        public bool InSet(PurifierIonSeries series)
        {
            return series != null && InSet(series.MascotIonSeries);
        }

        public bool InSet(ms_fragmentationrules.FRAG_SERIES_TYPE series)
        {
            return series_.Any(s => s.MascotIonSeries == series);
        }

        /// <summary>Adds the series unless it is already held.</summary>
        public void AppendIon(PurifierIonSeries series)
        {
            if (series != null && !InSet(series))
                series_.Add(series);
        }

        /// <summary>Adds the series of this parser type, with its usual display settings.</summary>
        public void AppendIon(ms_fragmentationrules.FRAG_SERIES_TYPE series)
        {
            if (!InSet(series))
                AppendIon(PurifierIonSeries.ToPurifierIonSeries(series));
        }

        public void RemoveIon(PurifierIonSeries series)
        {
            if (series != null)
                RemoveIon(series.MascotIonSeries);
        }

        public void RemoveIon(ms_fragmentationrules.FRAG_SERIES_TYPE series)
        {
            series_.RemoveAll(s => s.MascotIonSeries == series);
        }

        /// <summary>The held series of the given parser series number, or null.</summary>
        public PurifierIonSeries GetFromNumber(int number)
        {
            return series_.FirstOrDefault(s => (int)s.MascotIonSeries == number);
        }

        /// <summary>The parser series numbers held, in order.</summary>
        public List<int> GetIonsSeries()
        {
            return series_.Select(s => (int)s.MascotIonSeries).ToList();
        }

        public IEnumerator<PurifierIonSeries> GetEnumerator()
        {
            return series_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

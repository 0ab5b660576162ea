/*
 * Holds a report wizard's pages in order, together with its welcome and finished texts and its
 * ratio-grouping settings. The page list is created only when the first page is added, so Count is
 * 0 and enumeration is empty before then. AsDepthFirst flattens the parameters of the pages in
 * order, leaving out skipped pages and optionally stopping before a given page index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.Results
{
    public class ReportWizard : IEnumerable<ReportInputsPage> {

        List<ReportInputsPage> pages_;

        public string WizardWelcomeText { get; internal set; }
        public string WizardFinishedText { get; internal set; }
        /// <summary>
        /// Defaults to one ratio per group unless set otherwise.
        /// </summary>
        public int MinRatiosPerGroup { get; internal set; } = 1;
        public int Count
        {
            get
            {
                if(null == pages_)
                {
                    return 0;
                }
                
                return pages_.Count;
            }
        }

        public ReportInputsPage this[int index]
        {
            get
            {
                // Indexing before the first page is added throws instead of failing on a null
                // list.
                if(null == pages_)
                {
                    throw new IndexOutOfRangeException();
                }

                return pages_[index];
            }
        }

        public void AddReportInputsPage(ReportInputsPage page)
        {
            if(null == pages_)
            {
                pages_ = new List<ReportInputsPage>();
            }

            pages_.Add(page);
        }

        public ReportingMethods.RatioAnalysisGrouping_e GroupRatios { get; internal set; }

        #region IEnumerable<ReportInputsPage> implementation

        public new IEnumerator<ReportInputsPage> GetEnumerator()
        {
            if (null != pages_)
            {
                foreach(ReportInputsPage p in pages_)
                {
                    yield return p;
                }
            }
        }

        #endregion

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// lastPageIndex is exclusive: a value of 2 yields parameters from pages 0 and 1 only, and
        /// null covers every page. The method runs lazily, so each page's IsSkip is evaluated
        /// during enumeration against the parameter values current at that moment.
        /// </summary>
        public IEnumerable<ReportInputParameter> AsDepthFirst(int? lastPageIndex = null)
        {
            for (int pageIndex = 0; pageIndex < Count; ++pageIndex)
            {
                if (lastPageIndex.HasValue && lastPageIndex.Value == pageIndex)
                {
                    break;
                }

                ReportInputsPage page = this[pageIndex];

                if (!page.IsSkip)
                {
                    // Skip groups of pages that should be left out.
                    foreach (ReportInputParameter p in page)
                    {
                        yield return p;
                    }
                }
            }
        }
        
    }
}

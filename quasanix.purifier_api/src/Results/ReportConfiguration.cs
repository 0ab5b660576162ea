/*
 * Holds the report's configuration parameters in a list that is created only when the first
 * non-null parameter is added. Callers can count, index and enumerate them.
 * SubstituteConfigurationValues passes the given searches to every stored parameter so each can
 * resolve its own placeholder value. Before anything is added, Count is 0 and enumeration yields
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.Results
{
    public class ReportConfiguration : IEnumerable<ReportInputParameter>
    {

        private List<ReportInputParameter> parameters_;
        public int Count
        {
            get
            {
                if(null == parameters_)
                {
                    return 0;
                }
                
                return parameters_.Count;
            }
        }
        public ReportInputParameter this[int index]
        {
            get
            {
                // Indexing before the first AddParameter throws, because the list does not exist
                // yet; after that, out-of-range indexes fail inside the list itself.
                if (null == parameters_)
                {
                    throw new System.IndexOutOfRangeException();
                }

                return parameters_[index];
            }
        }

        public void AddParameter(ReportInputParameter parameter)
        {
            // Null parameters are ignored, so they never create the list or raise Count.
            if(null != parameter)
            {
                if (null == parameters_)
                {
                    parameters_ = new List<ReportInputParameter>();
                }
                parameters_.Add(parameter);
            }
        }

        public void SubstituteConfigurationValues(params Search[] searches)
        {
            // Enumerates through this class's own GetEnumerator, so a configuration with no
            // parameters simply does nothing.
            foreach(ReportInputParameter p in this)
            {
                p.SubstituteValues(searches);
            }
        }
        
        public new IEnumerator<ReportInputParameter> GetEnumerator()
        {
            if (null != parameters_)
            {
                foreach(ReportInputParameter p in parameters_)
                {
                    yield return p;
                }
            }

        }

        #region IEnumerable implementation
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

    }
}

/*
 * Manages a group of template parameters that is repeated a variable number of times on a wizard
 * page. RepeatCountValueString holds either a literal number or an "@{name}" reference to another
 * script parameter whose value supplies the count. RefreshParameters grows or shrinks the list of
 * copies to the repeat count times the number of templates. Enumeration and Parameters expose only
 * those copies and never the templates, so nothing appears until the repeat has been refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.Results
{
    public class ReportRepeat : IEnumerable<ReportInputParameter>, IWizardPageChoice
    {
        
        /// <summary>
        /// Used to look up the referenced count parameter and to record an error when it is
        /// missing.
        /// </summary>
        ReportScript script_;

        List<ReportInputParameter> parameters_;

        public List<ReportInputParameter> RepeatXMLParameters
        {
            get
            {
                return parameters_;
            }
        }
        List<ReportInputParameter> currentParameters_;
        
        public string Name { get; set; }
        public string Title { get; set; }

        public string RepeatCountValueString { get; set; }

        /// <summary>
        /// A literal number is converted directly. Otherwise two leading characters and one
        /// trailing character are stripped, so "@{count}" becomes "count", and the first numeric
        /// value of that parameter is used as an absolute value. A missing parameter records an
        /// error and returns 0, and a parameter with no numeric value also gives 0.
        /// </summary>
        public int RepeatCount
        {
            get
            {
                if(false == RepeatCountValueString.IsNumeric())
                {
                    string parameterName = RepeatCountValueString.Substring(2, RepeatCountValueString.Length - 3);
                    if (script_.IsParameterPresent(parameterName))
                    {
                        foreach (string v in script_.GetParameterValues(parameterName))
                        {
                            if (v.IsNumeric())
                            {
                                return Math.Abs(v.ToInt(0));
                            }
                        }
                    }
                    else
                    {
                        script_.addError(ErrorCodes_e.NODE_REQUIRED_ATTRIBUTE_MISSING, parameterName);
                        return 0;
                    }
                    return 0;
                }

                return RepeatCountValueString.ToInt(0);
            }
        }

        public IEnumerable<ReportInputParameter> Parameters
        {
            get
            {
                return currentParameters_;
            }
        }
        public ReportRepeat(ReportScript script)
        {
            script_ = script;
            parameters_ = new List<ReportInputParameter>();
            currentParameters_ = new List<ReportInputParameter>();
        }

        internal void AddParameter(ReportInputParameter parameter)
        {
            parameters_.Add(parameter);
        }

        #region IEnumerable implementation

        public IEnumerator<ReportInputParameter> GetEnumerator()
        {
            return currentParameters_.GetEnumerator();
        }

        #endregion

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return currentParameters_.GetEnumerator();
        }

        #endregion

        public bool RefreshParameters(ReportScript script)
        {
            bool changed = false;

            // Switches to the script passed in before RepeatCount is read, so the count is looked
            // up in that script.
            if(script_ != script)
            {
                script_ = script;
            }

            int repeats = this.RepeatCount;

            if (repeats > 0)
            {
                // For example, 3 repeats of 2 templates need 6 copies.
                int expectedCount = repeats * parameters_.Count;
                if (currentParameters_.Count > expectedCount)
                {
                    // Copies are removed from the end and disposed, so the earlier copies keep the
                    // values already entered.
                    while (currentParameters_.Count > expectedCount)
                    {
                        currentParameters_.PopBack().Dispose();
                    }
                    changed = true;
                }
                else
                {
                    // Copies are added one full round of templates at a time.
                    while (currentParameters_.Count < expectedCount)
                    {
                        foreach (ReportInputParameter p in parameters_)
                        {
                            currentParameters_.Add(new ReportInputParameter(p));
                            if (false == changed)
                            {
                                changed = true;
                            }
                            // The number inserted into "{0}" is the copy's 1-based position in the
                            // whole list, not the repeat number. With templates "a{0}" and "b{0}",
                            // the first round gives a1 and b2, and the second gives a3 and b4.
                            int currentIndex = currentParameters_.Count;
                            if (currentParameters_[currentIndex - 1].Name.Contains("{0}"))
                            {
                                currentParameters_[currentIndex - 1].Name =
                                    string.Format(currentParameters_[currentIndex - 1].Name, currentIndex);
                            }
                            if (currentParameters_[currentIndex - 1].Label.Contains("{0}"))
                            {
                                currentParameters_[currentIndex - 1].Label =
                                    string.Format(currentParameters_[currentIndex - 1].Label, currentIndex);
                            }
                        }
                    }
                }
            }
            else
            {
                // A count of zero or less removes all copies without disposing them, and reports a
                // change only if copies existed.
                changed = currentParameters_.Count > 0;
                currentParameters_.Clear();
            }
            return changed;
        }
    }
}

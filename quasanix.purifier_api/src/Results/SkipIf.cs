/*
 * Decides whether a wizard page is skipped, based on a group of name/value conditions. For each
 * condition, values are collected from parameters on earlier, non-skipped wizard pages and then
 * from the script's configuration, matching on either MapsTo or Name. A condition holds when the
 * first collected value equals its expected value. The group says skip only when it has conditions
 * and every one of them holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PurifierApiExtensionMethods;


namespace quasanix.purifier_api.Results
{
    public class SkipIf : IEnumerable<SkipIfParameter>
    {
        private List<SkipIfParameter> parameters_;

        /// <summary>
        /// Marks where the scan of wizard pages stops; groups created through AddSkipParameter
        /// leave it null.
        /// </summary>
        public ReportInputsPage ParentPage { get; internal set; }

        public SkipIf()
        {
            parameters_ = new List<SkipIfParameter>();
        }

        public void AddParameter(SkipIfParameter parameter)
        {
            parameters_.Add(parameter);
        }

        public bool IsSkip(ReportScript script)
        {
            int numOfMatchingParameters = 0;

            for(int i=0; i < parameters_.Count; i++)
            {
                SkipIfParameter condition = parameters_[i];

                List<string> values = new List<string>();
                
                if (script.IsWizard)
                {
                    // get any wizard parameters
                    script.Wizard.IndexOf(ParentPage);

                    // Only pages before ParentPage are scanned, and asking each of them for IsSkip
                    // evaluates their own conditions, so skip decisions chain forward through the
                    // wizard.
                    foreach( var page in script.Wizard )
                    {
                        if (page == ParentPage)
                        {
                            break;
                        }

                        if (false == page.IsSkip)
                        {
                            foreach (var parameter in page)
                            {
                                if (parameter.MapsTo == condition.Name || parameter.Name == condition.Name)
                                {
                                    values.Add(parameter.Value);
                                }
                            }
                        }
                    }
                }

                // Configuration values are appended after wizard values, so a matching wizard
                // value takes precedence.
                if (script.HasConfiguration)
                {
                    foreach(ReportInputParameter parameter in script.Configuration)
                    {
                        if (parameter.MapsTo == condition.Name || parameter.Name == condition.Name)
                        {
                            values.Add(parameter.Value);
                        }
                    }
                }

                // Only the first collected value is compared, using ordinal string equality; a
                // condition that finds no value counts as not matching.
                if(values.Count > 0)
                {
                    if(values.First() == condition.Value)
                    {
                        ++numOfMatchingParameters;
                    }
                }
            }

            // An empty group never causes a skip.
            return parameters_.Count > 0 && numOfMatchingParameters == parameters_.Count;
        }

        #region IEnumerable implementation

        public new IEnumerator<SkipIfParameter> GetEnumerator()
        {
            return parameters_.GetEnumerator();
        }

        #endregion

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }

    /// <summary>
    /// Pairs a parameter name with the value that parameter must have for the condition to hold;
    /// only code in the same assembly can set them.
    /// </summary>
    public class SkipIfParameter
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
    }
}

/*
 * Represents one wizard page, holding plain parameters and repeats side by side as
 * IWizardPageChoice items. Enumerating the page flattens each item into the parameters it
 * currently contributes, so a repeat yields its generated copies. Skip conditions are kept in
 * SkipIf groups: adding a group and then skip parameters fills the most recent group. IsSkip asks
 * the groups in order whether the page should be left out.
 */
using System.Collections;
using System.Collections.Generic;
using quasanix.purifier_api.errors;


namespace quasanix.purifier_api.Results
{
    public class ReportInputsPage : IEnumerable<ReportInputParameter>
    {
        List<IWizardPageChoice> parameters_ = new List<IWizardPageChoice>();

        List<SkipIf> skipPageConditions_ = new List<SkipIf>();

        public List<IWizardPageChoice> PageParameters
        {
            get
            {
                return parameters_;
            }
        }
        public ReportScript Script { get; private set; }
        public string Title { get; set; }
        public string HelpText { get; set; }

        /// <summary>
        /// The page is skipped when any group says so, and each group requires all of its
        /// conditions. In the empty-bodied loop, the iterator part evaluates group i before the
        /// bound check, so evaluation stops at the first group that returns true.
        /// </summary>
        public bool IsSkip
        {
            get
            {
                if(skipPageConditions_.Count == 0)
                {
                    return false;
                }

                bool skipPage = false;

                for(int i=0; i < skipPageConditions_.Count && skipPage == false; skipPage = skipPageConditions_[i].IsSkip(Script), ++i){}

                return skipPage;
            }
        }

        public ReportInputsPage(ReportScript script)

        {
            Script = script;
        }

        public void AddParameter(ReportInputParameter parameter)
        {
            parameters_.Add(parameter);
        }

        public void AddRepeat(ReportRepeat repeat)
        {
            parameters_.Add(repeat);
        }

        /// <summary>
        /// Conditions go into the most recent group. When no group exists yet, one is created, but
        /// unlike AddSkipIf it gets no ParentPage.
        /// </summary>
        public void AddSkipParameter( SkipIfParameter parameter )
        {
            if(skipPageConditions_.Count == 0)
            {
                // first add child skip option.
                skipPageConditions_.Add(new SkipIf());
            }

            skipPageConditions_[skipPageConditions_.Count - 1].AddParameter(parameter);
        }

        /// <summary>
        /// Starts a new condition group; later AddSkipParameter calls fill this group.
        /// </summary>
        public void AddSkipIf()
        {
            skipPageConditions_.Add(new SkipIf { ParentPage = this});
        }

        /// <summary>
        /// Repeat templates are handled first, so copies made by a later RefreshParameters carry
        /// the generated options through the copy constructor. The second pass covers every
        /// parameter the page currently yields, including repeat copies that already exist.
        /// </summary>
        public void SetPageAutoGenerateOptions(params Search[] searches)
        {
            foreach(var parameter in parameters_)
            {
                if( parameter is ReportRepeat)
                {
                    foreach (ReportInputParameter rip in (parameter as ReportRepeat).RepeatXMLParameters)
                    {
                        rip.SetAutoGenerateOptions(searches);
                    }
                }
            }

            foreach (ReportInputParameter parameter in this)
            {
                parameter.SetAutoGenerateOptions(searches);
            }
        }

        #region IEnumerable implementation
        /// <summary>
        /// Each item contributes its Parameters sequence: a plain parameter yields itself, and a
        /// repeat yields its current copies.
        /// </summary>
        public IEnumerator<ReportInputParameter> GetEnumerator()
        {
            foreach(IWizardPageChoice parameter in parameters_)
            {
                foreach( var realChoice in parameter.Parameters )
                {
                    yield return realChoice;
                }
            }

        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}

/*
 * Describes one selectable choice of a report parameter: the value stored when it is chosen, its
 * display text, whether it starts selected, and, for generated ratio options, the search it came
 * from.
 */
namespace quasanix.purifier_api.Results
{
    public class ReportParameterOption
    {
        public string Value { get; set; }
        public string DisplayString { get; set; }
        public bool IsSelected { get; set; }
        public Search ParentSearchResult { get; set; }

        public ReportParameterOption() { }
        /// <summary>
        /// ParentSearchResult is copied by reference, so copies share the same search.
        /// </summary>
        public ReportParameterOption(ReportParameterOption source)
        {
            Value = source.Value;
            DisplayString = source.DisplayString;
            IsSelected = source.IsSelected;
            ParentSearchResult = source.ParentSearchResult;
        }
    }
}

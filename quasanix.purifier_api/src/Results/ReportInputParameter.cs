/*
 * Models one report input: its type, name, label, current value, and the options a user can pick
 * from. Choosing an option through SelectedOption updates the option flags and copies the option's
 * value into Value, and each change is announced through PropertyChanged. SubstituteValues
 * replaces a value of the form "@{a.b}" by following that property path on the first search.
 * SetAutoGenerateOptions appends options built from the searches, according to the
 * AutoGenerateOptions bit mask. The copy constructor duplicates a parameter together with copies
 * of its options, and disposal clears the options and drops event subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;


namespace quasanix.purifier_api.Results
{
    public class ReportInputParameter : INotifyPropertyChanged, IWizardPageChoice, IEnumerable<ReportParameterOption>, IDisposable
    {

#region Public Enums


        /// <summary>
        /// Each alias shares its value with a lower-case member, so parsing either naming scheme
        /// gives the same member; on such a value, ToString may return either name.
        /// </summary>
        public enum ParameterTypes_e
        {
            select,
            multiSelect,
            radio,
            file,
            text,
            integer,
            floatingPoint,
            autocomplete,
            // The desktop program's names.
            ListParameter = select, MultiSelectParameter = multiSelect, RadioSelectParameter = radio, FilenameParameter = file,
            StringParameter = text, String = text, IntegerParameter = integer, Int = integer, NumberParameter = floatingPoint,
            AutoCompleteStringParameter = autocomplete
        };

        /// <summary>
        /// Powers of two, so several can be ORed together in the uint AutoGenerateOptions mask and
        /// tested one bit at a time.
        /// </summary>
        public enum AutoGenerateOptions_e
        {
            none =  0,
            ratios = 1,
            databases = 2,
            ratios_count = 4,
            ratios_count_minus_one = 8
        }

#endregion

#region Public Events


        /// <summary>
        /// Event when a property changes (INotifyPropertyChanged implementation)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


#endregion

#region Public Properties


        /// <summary>
        /// Gets or sets the type of parameter.
        /// </summary>
        /// <value><c>Type</c></value>
        public ParameterTypes_e Type { get; set; }

        /// <summary>
        /// A change runs in a fixed order: clear the old option's flag, store the new option, copy
        /// its Value (or an empty string when null), set the new option's flag, and raise
        /// "SelectedOption". Because Value is set first, "Value" is raised before "SelectedOption".
        /// Assigning the option that is already selected does nothing.
        /// </summary>
        public ReportParameterOption SelectedOption
        {
            get
            {
                return selectedOption_;
            }
            set
            {
                if(selectedOption_ != value)
                {
                    if(null != selectedOption_)
                    {
                        selectedOption_.IsSelected = false;
                    }
                    selectedOption_ = value;

                    if(null != selectedOption_)
                    {
                        Value = selectedOption_.Value;
                    }
                    else
                    {
                        Value = string.Empty;
                    }

                    if(null != selectedOption_)
                    {
                        selectedOption_.IsSelected = true;
                    }
                    

                    raisePropertyChanged("SelectedOption");
                }
            }
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Value
        {
            get
            {
                return value_;
            }
            set
            {
                // Events fire only on a real change, so setting the same string twice notifies
                // once.
                if (value_ != value)
                {
                    value_ = value;
                    raisePropertyChanged("Value");
                }
            }
        }

        public string Help { get; set; }

        /// <summary>
        /// A combination of AutoGenerateOptions_e bits; zero means nothing is generated.
        /// </summary>
        public uint AutoGenerateOptions { get; set; }

        public string MapsTo { get; set; }

        public int Count
        {
            get 
            {
                return options_.Count;
            }
        }
        public string FileTypeFilter { get; set; }

        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        /// <summary>
        /// Parameters count as required unless something turns this off.
        /// </summary>
        public bool IsRequired { get; set; } = true;

        /// <summary>
        /// Yields only this instance, so a page that enumerates its IWizardPageChoice items sees a
        /// plain parameter as a one-element sequence, just as it sees a repeat as its copies.
        /// </summary>
        public IEnumerable<ReportInputParameter> Parameters
        {
            get
            {
                yield return this;
            }
        }
#endregion

        List<ReportParameterOption> options_ = new List<ReportParameterOption>();

        ReportParameterOption selectedOption_;

        string value_;

        private bool disposedValue = false;

        public ReportParameterOption this[int index]
        {
            get
            {
                return options_[index];
            }
        }
        public ReportInputParameter(){}

        /// <summary>
        /// Copies the scalar settings but not MinValue, MaxValue or event subscribers. Each option
        /// is copied and added through AddOption, so the copy's SelectedOption points into its own
        /// list. When a copied option is selected, it overwrites the Value copied just above.
        /// </summary>
        public ReportInputParameter(ReportInputParameter source)
        {
            Type = source.Type;
            Name = source.Name;
            Label = source.Label;
            Value = source.Value;
            Help = source.Help;
            MapsTo = source.MapsTo;
            FileTypeFilter = source.FileTypeFilter;
            IsRequired = source.IsRequired;
            AutoGenerateOptions = source.AutoGenerateOptions;

            foreach(ReportParameterOption option in source)
            {
                AddOption(new ReportParameterOption(option));
            }
        }

        /// <summary>
        /// An option marked IsSelected becomes SelectedOption and clears the previous option's
        /// flag, so when several selected options are added, the last one wins.
        /// </summary>
        public void AddOption(ReportParameterOption option)
        {
            options_.Add(option);
            if(option.IsSelected)
            {
                SelectedOption = option;
            }
        }
#region IEnumerable implementation

        public IEnumerator<ReportParameterOption> GetEnumerator()
        {
            return options_.GetEnumerator();
        }

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return options_.GetEnumerator();
        }

        #endregion
#endregion

        #region Private Methods

        private void raisePropertyChanged(string property)
        {
            if(null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Acts only when there is at least one search and Value is wrapped as "@{...}". Each
        /// dot-separated segment reads the named property from the previous object, starting at
        /// searches[0]. The final object's ToString becomes the new Value, and Value is null when a
        /// step yields null.
        /// </summary>
        internal void SubstituteValues(params Search[] searches)
        {
            if(null != searches && 
                searches.Length > 0 &&
                Value.StartsWith("@{") && 
                Value.EndsWith("}"))
            {
                // Strips the two leading characters and the trailing brace: "@{x.y}" has length 6,
                // so Substring(2, 3) gives "x.y".
                Value = Value.Substring(2, Value.Length - 3);
                
                // Only the first search is used as the root of the path.
                object formattedValue = searches[0];

                string[] pathParts = Value.Split('.');

                foreach (string pathPart in pathParts)
                {
                    if (formattedValue.HasProperty(pathPart))
                    {
                        formattedValue = formattedValue.GetPropertyValue(pathPart);
                        if (null == formattedValue)
                        {
                            // substitution failed
                            break;
                        }
                    }
                    else
                    {
                        formattedValue = null;
                    }
                }

                if (null == formattedValue)
                {
                    Value = null;
                }
                else
                {
                    Value = formattedValue.ToString();
                }
            }
        }

        /// <summary>
        /// Does nothing without searches or when the mask is zero. Options are only appended, never
        /// removed, so each call adds to whatever options already exist.
        /// </summary>
        public void SetAutoGenerateOptions(params Search[] searches)
        {
            if( null != searches &&
                searches.Length > 0 &&
                AutoGenerateOptions != (int)AutoGenerateOptions_e.none )
            {
                // Adds one option per ratio name for each search that has quantitation results,
                // and records that search on the option.
                if( (AutoGenerateOptions & ((uint)AutoGenerateOptions_e.ratios)) > 0)
                {
                    foreach(Search s in searches)
                    {
                        if( null != s.QuantitationResults)
                        {
                            string [] ratioNames = s.QuantitationResults.GetRatioNames();
                            foreach(string ratioName in ratioNames)
                            {
                                ReportParameterOption reportParameterOption = new ReportParameterOption
                                {
                                    Value = ratioName, 
                                    DisplayString = ratioName,
                                    ParentSearchResult = s
                                };
                                AddOption(reportParameterOption);
                            }
                        }
                    }
                }

                if( (AutoGenerateOptions & ((uint)AutoGenerateOptions_e.databases)) > 0)
                {
                    // Database options come from the first search only; each value is the 1-based
                    // position, so names ["A","B"] give values "1" and "2".
                    List<string> dbNames = searches[0].DatabaseNames;

                    for( int i=0; i < dbNames.Count; i++)
                    {
                        AddOption(new ReportParameterOption
                        {
                            Value = (i + 1).ToString(),
                            DisplayString = dbNames[i]
                        });
                        
                    }
                }

                // Ratio names are summed across all searches. With ratios_count, a total of 3
                // gives options 1, 2, 3; with only ratios_count_minus_one, it gives 1, 2; a total
                // of 0 adds nothing.
                if ((AutoGenerateOptions & ((uint)AutoGenerateOptions_e.ratios_count)) > 0 ||
                    (AutoGenerateOptions & ((uint)AutoGenerateOptions_e.ratios_count_minus_one)) > 0)
                {
                    int totalRatios = 0;
                    foreach( Search s in searches )
                    {
                        if (null != s.QuantitationResults)
                        {
                            totalRatios += s.QuantitationResults.GetRatioNames().Length;
                        }
                    }

                    // When both count bits are set, ratios_count takes precedence.
                    int maxRatios = (AutoGenerateOptions & ((uint)AutoGenerateOptions_e.ratios_count)) != (int)AutoGenerateOptions_e.none ? totalRatios : totalRatios - 1;

                    for (int i = 1; i <= maxRatios; i++)
                    {
                        AddOption(new ReportParameterOption
                        {
                            Value = i.ToString(),
                            DisplayString = i.ToString(),
                            IsSelected = ( i == 1 )
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A plain parameter always reports no change here; only repeats rebuild their parameter
        /// lists.
        /// </summary>
        public bool RefreshParameters(ReportScript script)
        {
            return false;
        }
#endregion

        /// <summary>
        /// A second call does nothing. Options are cleared only when disposing is true, while event
        /// subscribers are dropped in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.options_.Clear();
                }
                PropertyChanged = null;
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}

/*
 * Preferences panel for general display settings (window arrangement, residue colours, decimal
 * places, font size) and the maximum thread count. MsInitialise copies values from a
 * GeneralPreferences object into the bindable properties. It runs once both ParentDlg and
 * GeneralPreferences are set, in either order, and again whenever GeneralPreferences is replaced;
 * ApplyChanges writes the values back. The thread count can be edited only in default mode, where
 * the combo lists Auto plus one entry per processor core; in project mode it shows a single fixed
 * entry.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors.ColorPickerInternal;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for GeneralPreferencesPanel.xaml
    /// </summary>
    public partial class GeneralPreferencesPanel : UserControl, INotifyPropertyChanged
    {
        private GeneralPreferences preferences_;
        private bool autoArrangeWindows_;
        private Color clrResidues_;
        private Color clrModified_;
        private PreferencesDlg parentDlg_;
        private int scanDecimalPlaces_;
        private int tableDecimalPlaces_;
        private int fontSize_;
        private int maxThread_;
        private int coreCount_;
        private ThreadOptions selectedThreads_;
        

        public PreferencesDlg ParentDlg
        {
            get { return parentDlg_; }
            set 
            {
                // Only the first assignment of a parent triggers initialisation; reassigning the
                // parent does not reload values.
                bool initiateValues = parentDlg_ == null;
                parentDlg_ = value;

                // Initialisation needs both the parent (for IsDefaultPreferences) and the
                // preferences, so whichever is set second triggers it.
                if (parentDlg_ != null && GeneralPreferences != null && initiateValues)
                    MsInitialise();
            }
        }

        public GeneralPreferences GeneralPreferences
        {
            get { return preferences_; }
            set 
            {
                // Replacing the preferences object rereads all values once a parent exists.
                if (preferences_ != value)
                {
                    preferences_ = value;
                    //will be null first time through
                    if (preferences_ != null && ParentDlg != null)
                        MsInitialise();
                }
            }
        }

        public bool IsDefaultPreferences
        {
            // Requires ParentDlg to be set.
            get { return ParentDlg.IsDefaultPreferences; }
        }

        public string AutoArrangeWindowsTxt
        {
            get{ return Purifier.IDS_AUTO_ARRANGE_WINDOWS; }
        }

        public string DecimalPlacesTxt
        {
            get { return Purifier.IDS_PEAK_DECIMAL_PLACES; }
        }

        public bool IsAutoArrangeWindows
        {
            get{ return autoArrangeWindows_; }
            set
            {
                if (autoArrangeWindows_ != value)
                {
                    autoArrangeWindows_ = value;
                    raisePropertyChanged("IsAutoArrangeWindows");
                }
            }
        }

        public Color ClrResidues
        {
            get{ return clrResidues_; }
            set
            {
                if (clrResidues_ != value)
                {
                    clrResidues_ = value;     
                    raisePropertyChanged("ClrResidues");
                }
            }
        }

        public Color ClrModified
        {
            get{ return clrModified_; }
            set
            {
                if (clrModified_ != value)
                {
                    clrModified_ = value;
                    raisePropertyChanged("ClrModified");
                }
            }
        }

        public int NumDeciScan
        {
            get{ return scanDecimalPlaces_; }
            set
            {
                if (scanDecimalPlaces_ != value)
                {
                    scanDecimalPlaces_ = value;
                    raisePropertyChanged("NumDeciScan");
                }
            }
        }
        public int NumDeciTable
        {
            get { return tableDecimalPlaces_; }
            set
            {
                if (tableDecimalPlaces_ != value)
                {
                    tableDecimalPlaces_ = value;
                    raisePropertyChanged("NumDeciTable");
                }
            }
        }

        public string ScanLabelTxt
        {
            get { return Purifier.TXT_SCAN; }
        }

        public string TableLabelTxt
        {
            get { return Purifier.TXT_TABLE; }
        }

        public string FontSizeTxt
        {
            get { return Purifier.TXT_FONT_SIZE; }
        }

        public int PrefsFontSize
        {
            get { return fontSize_; }
            set
            {
                if (fontSize_ != value)
                {
                    fontSize_ = value;
                    raisePropertyChanged("PrefsFontSize");
                }
            }
        }

        public int MaxThread
        {
            get { return maxThread_; }
            set
            {
                if (maxThread_ != value)
                {
                    maxThread_ = value;                   
                    raisePropertyChanged("MaxThread");
                }
            }
        }

        public string MaxThreadLabelTxt
        {
            get {return Purifier.TXT_MAX_NO_THREADS; }
        }

        public ObservableCollection<ThreadOptions> AvailableThreads { get; set; }

        public ThreadOptions SelectedNoThreads {
            get { return selectedThreads_; }
            set
            {
                // Null selections are ignored, so clearing the combo never resets MaxThread; a new
                // choice copies its Value into MaxThread.
                if (value != null && selectedThreads_ != value)
                {
                    selectedThreads_ = value;
                    MaxThread = value.Value;
                    raisePropertyChanged("SelectedNoThreads");
                }
            }
        }

        public GeneralPreferencesPanel()
        {
            InitializeComponent();            
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_General.htm");
        }

        protected internal void ApplyChanges(DistillerData2 preferences = null)
        {
            // Writes into the given preferences' GeneralPrefs when supplied, otherwise into the
            // object the panel was initialised from.
            var pref = preferences != null ? preferences.GeneralPrefs : GeneralPreferences;
            pref.AutoArrange = IsAutoArrangeWindows;
            pref.NumDeciScan = NumDeciScan;
            pref.NumDeciTable = NumDeciTable;
            pref.ClrResidues = ClrResidues.ToColorRef();
            pref.ClrModResidues = ClrModified.ToColorRef();
            pref.FontSize = PrefsFontSize;
            // The thread limit is stored only in default mode, where the combo is enabled.
            if (IsDefaultPreferences)
                pref.MaxThread = MaxThread;
        }

        internal void MsInitialise(DistillerData2 preferences = null)
        {
            // Reads from the given preferences' GeneralPrefs when supplied, otherwise from the
            // current GeneralPreferences.
            var prefs = preferences != null ? preferences.GeneralPrefs : preferences_;
            IsAutoArrangeWindows = prefs.AutoArrange;
            ClrResidues = prefs.ClrResidues.ToWpfColor();
            ClrModified = prefs.ClrModResidues.ToWpfColor();
            residuesColourEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_RESIDUES);
            modifiedColourEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_MODIFIED);
            NumDeciScan = prefs.NumDeciScan;
            NumDeciTable = prefs.NumDeciTable;
            PrefsFontSize = prefs.FontSize;

            // The thread limit comes from the global PurifierApiEnvironment.RSTPreferences, not
            // from prefs, even when a preferences object is passed in.
            MaxThread = PurifierApiEnvironment.RSTPreferences.GeneralPrefs.MaxThread;
            AvailableThreads = new ObservableCollection<ThreadOptions>();
            coreCount_ = Environment.ProcessorCount;
            if (IsDefaultPreferences)
            {
                // Builds coreCount_+1 entries: index 0 is Auto with Value -1, then the values 1 to
                // coreCount_. Example: on 4 cores the list is Auto, 1, 2, 3, 4, and a MaxThread of
                // 3 selects the fourth entry.
                for (int i = 0; i <= coreCount_; i++)
                {
                    AvailableThreads.Add(new ThreadOptions()
                    {
                        DisplayValue = i == 0 ? Purifier.IDS_AUTO : (i).ToString(),
                        Value = i == 0 ? -1 : i
                    });
                    if (AvailableThreads[i].Value == MaxThread)
                        SelectedNoThreads = AvailableThreads[i];
                }

                // A stored limit above the core count, such as 8 on 4 cores, falls back to Auto,
                // which also sets MaxThread to -1. A value that matches no entry and is not above
                // the count, such as 0, leaves SelectedNoThreads as it was.
                if (MaxThread > coreCount_)
                    SelectedNoThreads = AvailableThreads[0];
            }
            else
            {
                // Project mode shows only the global limit, displayed as Auto when it is -1, and
                // selects it.
                AvailableThreads.Add( new ThreadOptions() {
                        DisplayValue = MaxThread == -1 ? Purifier.IDS_AUTO : (MaxThread).ToString(),
                        Value = MaxThread    
                    });
                          
                SelectedNoThreads = AvailableThreads[0];
            }

            // AvailableThreads raises no notification when replaced, so the combo's items and
            // selection binding are set here directly, after the list is rebuilt.
            maxThreadsCombo_.ItemsSource = AvailableThreads;
            maxThreadsCombo_.SetBinding(Selector.SelectedValueProperty,
                new Binding("SelectedNoThreads") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            // The combo is enabled only in default mode.
            maxThreadsCombo_.SetBinding(IsEnabledProperty, new Binding("IsDefaultPreferences") { Source = this });
            // An empty property name refreshes every binding after all values are loaded.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        #region Property Changed Notification
        //code to implement an interface. If you are working with DATA
        //then your classes probably want to implement this interface

        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged([CallerMemberName]string property = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }

    /// <summary>
    /// One entry of the thread combo: the text shown and the thread limit stored, with -1 for Auto.
    /// </summary>
    public class ThreadOptions
    {
        public string DisplayValue { get; set; }
        public int Value { get; set; }
    }
}

using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using mdroapi;
using PurifierApiExtensionMethods;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for DataSourceInfoDlg.xaml
    /// </summary>
    public partial class DataSourceInfoDlg : Window, INotifyPropertyChanged
    {
        public ObservableCollection<ISource> RawFilesCollection { get; private set; }

        /// <summary>
        /// Document whose data sources are displayed
        /// </summary>
        GUIProjectDocument document_;
        public ObservableCollection<DataSourceHeaderRow> ExtendedInfo;
        #region Function

        /// <summary>
        /// Initializes a new instance of the DataSourceInfoDlg.
        /// </summary>
        /// <param name="document">document for which the datasource information is queried</param>
        public DataSourceInfoDlg(GUIProjectDocument document)
        {
            // The document and both collections are set before InitializeComponent, so the
            // bindings find them when the window is built.
            document_ = document;

            RawFilesCollection = new ObservableCollection<ISource>();
            ExtendedInfo = new ObservableCollection<DataSourceHeaderRow>();

            InitializeComponent();
            msInitialize();
        }

        /// <summary>
        /// Initializes the internal data to be displayed on the dialog
        /// </summary>
        void msInitialize()
        {
            HelpProvider.SetHelpString(this, "Documents/Reference/Menus/Tools_menu.htm");

            // ExtendedInfo is a field, not a property. WPF bindings cannot reach fields, so the
            // grid's source is set here in code.
            extendedInfoGrid_.ItemsSource = ExtendedInfo;

            // The column headers are set in code because DataGrid columns are not part of the
            // visual tree and do not inherit the window's DataContext.
            fieldColumn_.Header = FieldTxt;
            valueColumn_.Header = ValueTxt;

            // Lists every source of every project in the document in a single combo box.
            foreach (Project proj in document_.ProjectManager.Projects)
            {
                foreach (Source src in proj.Sources)
                {
                    RawFilesCollection.Add(src);
                }
            }

            // Starts on the source that is currently selected in the document.
            if (RawFilesCollection.Count == 0 || document_.SelectedSource != null)
                SelectedSource = document_.SelectedSource;
            else
                SelectedSource = RawFilesCollection[0];

        }


        public event PropertyChangedEventHandler PropertyChanged;
        void raisePropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion


        #region Localized resources
        /// <summary>
        /// returns the localized string for the Header
        /// </summary>
        public String TitleText
        {
            get
            {
                return Purifier.IDS_DATASOURCE_INFO;
            }
        }
        /// <summary>
        /// returns the localized string for Filename Label
        /// </summary>
        public String FilenameText
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_FILENAME);
            }
        }
        /// <summary>
        /// returns the localized string for FileFormat Label
        /// </summary>
        public String FileFormatTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_FILE_FORMAT);
            }
        }
        /// <summary>
        /// returns the localized string for Sample No: Label
        /// </summary>
        public String SampleNoTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_SAMPLE_NO);
            }
        }
        /// <summary>
        /// returns the localized string for Sample Name Label
        /// </summary>
        public String SampleNameTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_SAMPLE_NAME);
            }
        }
        /// <summary>
        /// returns the localized string for Sample ID Label
        /// </summary>
        public String SampleIDTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_SAMPLE_ID);
            }
        }
        /// <summary>
        /// returns the localized string for Creation Date Label
        /// </summary>
        public String CreationDateTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_CREATION_DATE);
            }
        }
        /// <summary>
        /// returns the localized string for Operator Label
        /// </summary>
        public String OperatorTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_OPERATOR);
            }
        }
        /// <summary>
        /// returns the localized string for Version Label
        /// </summary>
        public String VersionTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_VERSION);
            }
        }
        /// <summary>
        /// returns the localized string for Instrument Lable
        /// </summary>
        public String InstrumentTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_INSTRUMENT);
            }
        }
        /// <summary>
        /// returns the localized string for Instrument Method Label
        /// </summary>
        public String InstrumentMethodTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_INSTRUMENT_METHOD);
            }
        }
        /// <summary>
        /// returns the localized string for Comment Label
        /// </summary>
        public String CommentTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_COMMENT);
            }
        }


        /// <summary>
        /// returns the localized string for ExtendedInfo Label
        /// </summary>
        public String ExtendedInfoTxt
        {
            get
            {
                return String.Format("{0} :", Purifier.TXT_EXTENDED_INFO);
            }
        }

        /// <summary>
        /// returns the localized string for Field Label
        /// </summary>
        public String FieldTxt
        {
            get
            {
                return Purifier.IDS_FIELD;
            }
        }
        /// <summary>
        /// returns the localized string for Value Label
        /// </summary>
        public String ValueTxt
        {
            get
            {
                return Purifier.IDS_VALUE;
            }
        }

        /// <summary>
        /// returns the localized string for Close Text
        /// </summary>
        public String CloseTxt
        {
            get
            {
                return Purifier.IDS_CLOSE;
            }
        }
        #endregion


        /// <summary>
        /// All of the header properties below read from this selection, so changing it has to
        /// refresh each one.
        /// </summary>
        private ISource selectedSourceObj_;
        /// <summary>
        /// Returns / Sets the Source chosen
        /// </summary>
        public ISource SelectedSource
        {
            get
            {
                return selectedSourceObj_;
            }
            set
            {
                // Only a real change refreshes the display. Every header property is notified by
                // name, because each one reads from SelectedSource.
                if (selectedSourceObj_ != value)
                {
                    selectedSourceObj_ = value;
                    raisePropertyChanged("SelectedSource");
                    raisePropertyChanged("FileFormat");
                    raisePropertyChanged("SampleNumber");
                    raisePropertyChanged("SampleName");
                    raisePropertyChanged("SampleID");
                    raisePropertyChanged("CreationDate");
                    raisePropertyChanged("Operator");
                    raisePropertyChanged("Version");
                    raisePropertyChanged("Instrument");
                    raisePropertyChanged("InstrumentMethod");
                    raisePropertyChanged("Comment");
                    // The rows are cleared before reloading so a previous source's fields never
                    // remain. A null selection leaves the grid empty.
                    ExtendedInfo.Clear();
                    if (selectedSourceObj_ != null)
                    {
                        foreach (DataSourceHeaderRow row in selectedSourceObj_.GetHeaderExtendedInformation())
                        {
                            ExtendedInfo.Add(row);
                        }
                    }
                    // The grid keeps the same collection, so it already sees the Clear and Add
                    // calls through the collection's own events.
                    raisePropertyChanged("ExtendedInfo");
                }
            }
        }

        #region Header Info
        /// <summary>
        /// Returns the FileFormat
        /// </summary>
        public string FileFormat
        {
            get
            {
                // Each header getter returns an empty value while nothing is selected, so the
                // bound text blocks show blank instead of failing.
                if (SelectedSource != null)
                    return SelectedSource.Project.MdroDataSourceCollection.GetFormatLabel(SelectedSource.Format);

                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the SampleNumber
        /// </summary>
        public int? SampleNumber
        {
            get
            {
                // This is nullable, so no selection shows as empty text instead of 0.
                if (SelectedSource != null) 
                    return SelectedSource.SampleNumber;
                return null;
            }
        }
        /// <summary>
        /// Returns the SampleName
        /// </summary>
        public string SampleName
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.SampleName;
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the SampleID
        /// </summary>
        public string SampleID
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.SampleID;

                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the creation date
        /// </summary>
        public string CreationDate
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.CreationDate;
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the Operator
        /// </summary>
        public string Operator
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.Operator;
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the VersionNumver
        /// </summary>
        public string Version
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.Version;
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the Instruments
        /// </summary>
        public string Instrument
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.Instrument;
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the Instrument Method
        /// </summary>
        public string InstrumentMethod
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.InstrumentMethod;
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the User Comment
        /// </summary>
        public string Comment
        {
            get
            {
                if (SelectedSource != null)
                    return SelectedSource.Comment;
                return string.Empty;
            }
        }
        #endregion
    }
}

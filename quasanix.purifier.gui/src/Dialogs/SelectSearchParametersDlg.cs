/*
 * A WPF dialog lets the user choose between user-defined search parameters and the parameters of
 * one sub-search from a project in the document. The constructor fills DataSources with the
 * display text of each project that has sub-searches. window_Loaded then picks the project whose
 * first source is the document's selected source, or else uses the first project in the manager.
 * Setting SelectedDataSource raises PropertyChanged, which the dialog handles itself by refilling
 * SearchTitles and selecting the first title. SearchSettings reads the two combo positions each
 * time it is read and maps them back to a project and a one-based sub-search; it returns null when
 * the user-defined radio button is checked.
 */
using Alphaleonis.Win32.Filesystem;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectSearchParametersDlg.xaml.
    /// </summary>
    public partial class SelectSearchParametersDlg : Window, INotifyPropertyChanged
    {
        #region Private members
        /// <summary>
        /// Holds the project list that both the constructor and getListedProject walk, in the same
        /// order and with the same HasSubSearches filter, so combo positions and projects stay in
        /// step.
        /// </summary>
        GUIProjectDocument document_;
        /// <summary>
        /// Created lazily by DataSources; the constructor fills it before InitializeComponent runs.
        /// </summary>
        ObservableCollection<string> dataSources_;
        ObservableCollection<string> searchTitles_;
        string selectedDataSource_;
        string selectedSearch_;
        #endregion


        #region Properties
        /// <summary>
        /// Read-only resource strings exposed for XAML binding; they never change, so none of them
        /// raises PropertyChanged.
        /// </summary>
        public string Header
        {
            get { return Purifier.IDS_SELECT_SEARCH_PARAMETERS; }
        }


        public string OkHeader
        {
            get { return Purifier.TXT_OK; }
        }


        public string CancelHeader
        {
            get { return Purifier.TXT_CANCEL; }
        }


        public string BlurbText
        {
            get { return Purifier.TXT_SELECT_SEARCH_PARAMETERS_HEADER; }
        }


        public string UserDefined
        {
            get { return Purifier.TXT_USER_DEFINED; }
        }


        public string TakeFrom
        {
            get { return Purifier.TXT_TAKE_SETTINGS_FROM; }
        }


        public ObservableCollection<string> DataSources
        {
            get
            {
                if ( dataSources_ == null )
                {
                    dataSources_ = new ObservableCollection<string>();
                }
                return dataSources_;
            }
        }


        /// <summary>
        /// Raises PropertyChanged only on a real change, and the dialog's own handler then rebuilds
        /// SearchTitles; assigning the same text again leaves the search list as it is.
        /// </summary>
        public string SelectedDataSource
        {
            get
            {
                return selectedDataSource_;
            }
            set
            {
                if ( selectedDataSource_ != value )
                {
                    selectedDataSource_ = value;
                    raisePropertyChanged();
                }
            }
        }


        public ObservableCollection<string> SearchTitles
        {
            get
            {
                if ( searchTitles_ == null )
                {
                    searchTitles_ = new ObservableCollection<string>();
                }
                return searchTitles_;
            }
        }


        /// <summary>
        /// SearchSettings goes by the search combo's position, not by this title, so two
        /// sub-searches with the same title still resolve to the right one.
        /// </summary>
        public string SelectedSearch
        {
            get
            {
                return selectedSearch_;
            }
            set
            {
                if ( selectedSearch_ != value )
                {
                    selectedSearch_ = value;
                    raisePropertyChanged();
                }
            }
        }


        public bool IsUserDefined
        {
            get
            {
                // IsChecked is a nullable bool; an indeterminate (null) state counts as not
                // user-defined.
                return rbUser_.IsChecked.HasValue ? rbUser_.IsChecked.Value : false;
            }
        }


        /// <summary>
        /// Worked out again on each read from the current combo positions; nothing is cached.
        /// </summary>
        public Dictionary<string, string> SearchSettings
        {
            get
            {
                if ( !IsUserDefined )
                {
                    int sourceIx = sourceComboBox_.SelectedIndex;
                    int searchIx = searchComboBox_.SelectedIndex;
                    // The combo lists only projects with sub-searches, so the project is found by its
                    // listed position; sub-searches are fetched by one-based number, hence the +1.
                    // Index -1 (nothing selected) asks for project number 0.
                    IProject project = getListedProject( sourceIx );
                    var subProject = project.GetSubSearch( searchIx + 1 );
                    // The dictionary comes straight from the chosen sub-search.
                    return subProject.GetSearchParameters();
                }
                else
                {
                    // Null is what tells the caller the user chose their own parameters.
                    return null;
                }
            }
        }
        #endregion


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="project"></param>
        public SelectSearchParametersDlg( GUIProjectDocument project )
        {
            document_ = project;
            foreach ( IProject franklinProject in document_.ProjectManager.Projects )
            {
                // The cast to the concrete Project type is needed for HasSubSearches; a project of
                // any other type would throw here.
                Project iProject = (Project)franklinProject;
                if ( iProject.HasSubSearches )
                {
                    DataSources.Add( getProjectDisplayText( iProject ) );
                }
            }

            InitializeComponent();

            // The dialog listens to its own event so that picking a data source refills the search
            // list.
            PropertyChanged += selectSearchParametersDlg_PropertyChanged;

            // When merged search results exist, the dialog opens with the user-defined option
            // checked.
            if ( project.ProjectManager.HasMergedSearchResults() )
            {
                rbUser_.IsChecked = true;
            }
        }


        void selectSearchParametersDlg_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // The literal must match the property name that CallerMemberName passes from the
            // SelectedDataSource setter; renaming the property breaks this test.
            if ( e.PropertyName == "SelectedDataSource" )
            {
                int sourceIx = sourceComboBox_.SelectedIndex;
                // With nothing selected (-1), SearchTitles keeps its previous contents.
                if ( sourceIx > -1 )
                {
                    SearchTitles.Clear();
                    IProject project = getListedProject( sourceIx );
                    if ( project.GetSubSearchesCount() > 0 )
                    {
                        // Sub-searches are numbered from 1 to the count, which is why
                        // SearchSettings adds 1 to the zero-based combo position.
                        for ( int i = 1; i <= project.GetSubSearchesCount(); i++ )
                        {
                            SearchTitles.Add( project.GetSubSearch( i ).Title );
                        }
                        // If the first title equals the current SelectedSearch, no change event is
                        // raised.
                        SelectedSearch = SearchTitles[0];
                    }
                }
            }
        }


        void okButton__Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }


        /// <summary>
        /// CallerMemberName supplies the name of the calling property, so setters need not pass it.
        /// </summary>
        private void raisePropertyChanged( [CallerMemberName] string property = "" )
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }


        /// <summary>
        /// Maps a source combo position to its project, skipping projects without sub-searches.
        /// </summary>
        private IProject getListedProject( int comboIx )
        {
            // Counts only projects with sub-searches, and the pre-increment makes the first such
            // project position 0; for projects A (none), B (some), C (some), position 1 skips A,
            // gives B 0 and returns C.
            int listed = -1;
            foreach ( IProject franklinProject in document_.ProjectManager.Projects )
            {
                if ( ( (Project)franklinProject ).HasSubSearches && ++listed == comboIx )
                {
                    return franklinProject;
                }
            }
            // When no listed project matches, for example at position -1, the lookup falls back to
            // the manager's one-based GetProject.
            return document_.ProjectManager.GetProject( comboIx + 1 );
        }


        void window_Loaded( object sender, RoutedEventArgs e )
        {
            foreach ( IProject franklinProject in document_.ProjectManager.Projects )
            {
                Project iProject = (Project)franklinProject;
                // Each project must have at least one source, since First() throws on an empty
                // sequence.
                if ( iProject.Sources.First() == document_.SelectedSource )
                {
                    SelectedDataSource = getProjectDisplayText( iProject );
                    break;
                }
            }
            // SelectedDataSource is still empty when no project's first source matched.
            if ( SelectedDataSource.IsNullOrWhiteSpace() )
            {
                SelectedDataSource = getProjectDisplayText( document_.ProjectManager.Projects[0] );
            }
        }


        /// <summary>
        /// Display text is the project file name when the project has a path; otherwise the first
        /// loaded source's raw file name, then the distiller sub-project's raw file name, then the
        /// title. A sample number above 1 is appended, so a raw path ending in run.raw with sample
        /// 2 gives "run Sample 2".
        /// </summary>
        string getProjectDisplayText( IProject project )
        {
            PurifierSubproject subProject;
            if ( project.ProjectPath.IsNullOrWhiteSpace() )
            {
                if ( project.Sources.First().IsLoaded )
                {
                    if ( project.Sources.First().SampleNumber > 1 )
                    {
                        return project.Sources.First().GetCleanRawFileName() + " Sample " +
                            project.Sources.First().SampleNumber;
                    }
                    else
                    {
                        return project.Sources.First().GetCleanRawFileName();
                    }
                }
                else if ( project.GetDistillerSubProjectDetails( out subProject ) )
                {
                    if ( subProject.getRawSampleNumber() > 1 )
                    {
                        return Path.GetFileNameWithoutExtension( subProject.getRawAbsolutePath() ) +
                            " Sample " + subProject.getRawSampleNumber();
                    }
                    else
                    {
                        return Path.GetFileNameWithoutExtension( subProject.getRawAbsolutePath() );
                    }
                }
                else
                {
                    return project.Title;
                }
            }
            else
            {
                return Path.GetFileNameWithoutExtension( project.ProjectPath );
            }
        }
    }
}

/*
 * Gives the main window's routed commands a second, shorter set of names (Cascade for
 * CascadeCommand, and so on) without creating any new command objects. Each getter hands back the
 * very instance held in the matching PurifierMainWindow field, so a menu item bound through
 * PurifierCommands and a context menu bound to the field raise the same command. Both routes
 * therefore reach whatever CommandBinding handles it. Nothing here holds state, and no order of
 * calls is needed beyond the window's fields holding their commands when first read.
 */
using System.Windows.Input;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// The main window's commands under the names its menus and bindings use; each is the same
    /// object as the PurifierMainWindow.*Command field, which the context menus bind.
    /// </summary>
    public static class PurifierCommands
    {
        /// <summary>
        /// These are properties, not fields, so each read fetches PurifierMainWindow's field at
        /// that moment rather than a copy taken when this class was first touched. WPF matches a
        /// CommandBinding to a RoutedCommand by instance. Returning a new RoutedCommand here would
        /// leave every menu item that uses it without a handler, and WPF disables such items
        /// because CanExecute finds nothing on the route. Entries are kept in alphabetical order of
        /// name. A new one should follow that order, take its field's name without the Command
        /// suffix, and return that field unchanged.
        /// </summary>
        public static RoutedCommand ArrangeIcons { get { return PurifierMainWindow.ArrangeIconsCommand; } }
        public static RoutedCommand CalculateXIC { get { return PurifierMainWindow.CalculateXICCommand; } }
        /// <summary>
        /// The property name matches its field's name minus the Command suffix, spelling included.
        /// XAML that refers to it with x:Static must use this exact name.
        /// </summary>
        public static RoutedCommand Callibration { get { return PurifierMainWindow.CallibrationCommand; } }
        public static RoutedCommand Cascade { get { return PurifierMainWindow.CascadeCommand; } }
        public static RoutedCommand CheckForUpdates { get { return PurifierMainWindow.CheckForUpdatesCommand; } }
        public static RoutedCommand ClearLogWindow { get { return PurifierMainWindow.ClearLogWindowCommand; } }
        public static RoutedCommand CloseAll { get { return PurifierMainWindow.CloseAllCommand; } }
        public static RoutedCommand CloseApplication { get { return PurifierMainWindow.CloseApplicationCommand; } }
        public static RoutedCommand CloseProject { get { return PurifierMainWindow.CloseProjectCommand; } }
        public static RoutedCommand CopyQuantitationTable { get { return PurifierMainWindow.CopyQuantitationTableCommand; } }
        /// <summary>
        /// Every getter has the same one-line shape, and none adds logic, checks or caching, so
        /// renaming or removing a PurifierMainWindow field breaks the matching line here at compile
        /// time.
        /// </summary>
        public static RoutedCommand CreateSummedSpectrum { get { return PurifierMainWindow.CreateSummedSpectrumCommand; } }
        public static RoutedCommand CutPeak { get { return PurifierMainWindow.CutPeakCommand; } }
        public static RoutedCommand DatasetInfo { get { return PurifierMainWindow.DatasetInfoCommand; } }
        public static RoutedCommand DeleteAllDenovo { get { return PurifierMainWindow.DeleteAllDenovoCommand; } }
        public static RoutedCommand DeleteLogFile { get { return PurifierMainWindow.DeleteLogFileCommand; } }
        public static RoutedCommand DeletePeakLists { get { return PurifierMainWindow.DeletePeakListsCommand; } }
        public static RoutedCommand DeleteQuantitationResults { get { return PurifierMainWindow.DeleteQuantitationResultsCommand; } }
        public static RoutedCommand DenovoAllPeaklists { get { return PurifierMainWindow.DenovoAllPeaklistsCommand; } }
        public static RoutedCommand DenovoAllUnassigned { get { return PurifierMainWindow.DenovoAllUnassignedCommand; } }
        public static RoutedCommand DenovoCurrentPeaklist { get { return PurifierMainWindow.DenovoCurrentPeaklistCommand; } }
        public static RoutedCommand DenovoTICRange { get { return PurifierMainWindow.DenovoTICRangeCommand; } }
        public static RoutedCommand DigestProtein { get { return PurifierMainWindow.DigestProteinCommand; } }
        public static RoutedCommand DisplayAnalysisInfo { get { return PurifierMainWindow.DisplayAnalysisInfoCommand; } }
        public static RoutedCommand DisplayRange { get { return PurifierMainWindow.DisplayRangeCommand; } }
        public static RoutedCommand EditProcessingOptions { get { return PurifierMainWindow.EditProcessingOptionsCommand; } }
        public static RoutedCommand EnterLicenceData { get { return PurifierMainWindow.EnterLicenceDataCommand; } }
        public static RoutedCommand EnterSerialNumber { get { return PurifierMainWindow.EnterSerialNumberCommand; } }
        public static RoutedCommand ExportAbbreviatedXML { get { return PurifierMainWindow.ExportAbbreviatedXMLCommand; } }
        public static RoutedCommand ExportAllDenovo { get { return PurifierMainWindow.ExportAllDenovoCommand; } }
        public static RoutedCommand ExportCompleteXML { get { return PurifierMainWindow.ExportCompleteXMLCommand; } }
        public static RoutedCommand ExportStatisticsReport { get { return PurifierMainWindow.ExportStatisticsReportCommand; } }
        public static RoutedCommand ExternalServers { get { return PurifierMainWindow.ExternalServersCommand; } }
        public static RoutedCommand FindNext { get { return PurifierMainWindow.FindNextCommand; } }
        public static RoutedCommand FormatOptions { get { return PurifierMainWindow.FormatOptionsCommand; } }
        public static RoutedCommand FragmentPeptide { get { return PurifierMainWindow.FragmentPeptideCommand; } }
        public static RoutedCommand HomeSpectrum { get { return PurifierMainWindow.HomeSpectrumCommand; } }
        public static RoutedCommand LoadProcessingOptions { get { return PurifierMainWindow.LoadProcessingOptionsCommand; } }
        public static RoutedCommand LoggingPreferences { get { return PurifierMainWindow.LoggingPreferencesCommand; } }
        /// <summary>
        /// The name differs from NewMultiFileProject's pattern but must stay as written, because it
        /// is the name bindings refer to.
        /// </summary>
        public static RoutedCommand ManageMultFileProject { get { return PurifierMainWindow.ManageMultFileProjectCommand; } }
        public static RoutedCommand MascotSearchAllPeakLists { get { return PurifierMainWindow.MascotSearchAllPeakListsCommand; } }
        public static RoutedCommand MascotSearchAllTags { get { return PurifierMainWindow.MascotSearchAllTagsCommand; } }
        public static RoutedCommand MascotSearchCurrentPeakList { get { return PurifierMainWindow.MascotSearchCurrentPeakListCommand; } }
        public static RoutedCommand NewMultiFileProject { get { return PurifierMainWindow.NewMultiFileProjectCommand; } }
        public static RoutedCommand OpenLogFile { get { return PurifierMainWindow.OpenLogFileCommand; } }
        public static RoutedCommand PeaklistSearchAllTags { get { return PurifierMainWindow.PeaklistSearchAllTagsCommand; } }
        public static RoutedCommand Preferences { get { return PurifierMainWindow.PreferencesCommand; } }
        public static RoutedCommand ProcessAllScans { get { return PurifierMainWindow.ProcessAllScansCommand; } }
        public static RoutedCommand ProcessAndSearch { get { return PurifierMainWindow.ProcessAndSearchCommand; } }
        public static RoutedCommand ProcessScan { get { return PurifierMainWindow.ProcessScanCommand; } }
        public static RoutedCommand ProcessScanRange { get { return PurifierMainWindow.ProcessScanRangeCommand; } }
        public static RoutedCommand Quantitate { get { return PurifierMainWindow.QuantitateCommand; } }
        public static RoutedCommand QuantitateAll { get { return PurifierMainWindow.QuantitateAllCommand; } }
        public static RoutedCommand ReportingOptions { get { return PurifierMainWindow.ReportingOptionsCommand; } }
        public static RoutedCommand RunReport { get { return PurifierMainWindow.RunReportCommand; } }
        public static RoutedCommand SaveProcessingOptions { get { return PurifierMainWindow.SaveProcessingOptionsCommand; } }
        public static RoutedCommand SearchCurrentTag { get { return PurifierMainWindow.SearchCurrentTagCommand; } }
        public static RoutedCommand SortPeakListsTree { get { return PurifierMainWindow.SortPeakListsTreeCommand; } }
        public static RoutedCommand TileHorizontally { get { return PurifierMainWindow.TileHorizontallyCommand; } }
        public static RoutedCommand TileVertically { get { return PurifierMainWindow.TileVerticallyCommand; } }
        public static RoutedCommand YScaleDown { get { return PurifierMainWindow.YScaleDownCommand; } }
        public static RoutedCommand YScaleUp { get { return PurifierMainWindow.YScaleUpCommand; } }
        /// <summary>
        /// ZoomBack is the last entry. Keep any command added here in step with the
        /// PurifierMainWindow field it wraps, or the two names will point at different handlers.
        /// </summary>
        public static RoutedCommand ZoomBack { get { return PurifierMainWindow.ZoomBackCommand; } }
    }
}

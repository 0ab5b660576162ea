/*
 * Declares one enum of distinct named constants; the file holds no other logic.
 */
namespace DevExpress.Xpf.Printing.Themes {
	/// <summary>
	/// Members take implicit int values in declaration order, from Template at 0 to
	/// DocumentMapTemplate at 32, so inserting or reordering members renumbers every later one.
	/// </summary>
	public enum NewDocumentViewerThemeKeys {
		Template,
		DocumentPresenterTemplate,
		PageControlItemTemplate,
		PageSelectorTemplate,
		ScrollViewerTemplate,
		PaginationTemplate,
		EmptyDocumentTemplate,
		BarsTemplate,
		RibbonTemplate,
		RibbonStyle,
		PresenterTemplate,
		ParametersPanelLayoutTemplate,
		DocumentMapLayoutTemplate,
		SelectionCanvasTemplate,
		SelectionCanvasContentTemplate,
		HighlightSelectionColor,
		BarCheckItemStyle,
		PreviewEditItemStyle,
		BarZoomModeItemStyle,
		PageNumberItemStyle,
		ProgressItemStyle,
		ProgressEditSettings,
		MarqueeProgressEditSettings,
		ExportItemStyle,
		ExportPopupMenuItemTemplate,
		SendPopupMenuItemTemplate,
		ExportOptionsDialogStyle,
		ExportOptionsDialogTemplate,
		SendOptionsDialogTemplate,
		DataPagerTemplate,
		PrintDialogTemplate,
		ScaleDialogTemplate,
		/// <summary>
		/// Last member, value 32; appending after it leaves all earlier values unchanged.
		/// </summary>
		DocumentMapTemplate
	}
}

/*
 * Declares one enum of named constants, with no other logic.
 */
namespace DevExpress.Xpf.Printing.Themes {
	public enum PrintingThemeKeys {
		ComboBoxEditPDFDialog,
		PasswordBoxEditPDFDialog,
		/// <summary>
		/// The lower-case name still takes the next implicit value, 2.
		/// </summary>
		clientAreaMargin,
		controlHorizontalSpacing,
		controlVerticalSpacing,
		groupVerticalSpacing,
		WatermarkCheckEditMargin,
		WatermarkTextBlockMargin,
		WatermarkEditorMargin,
		WatermarkPreviewWidth
	}
}

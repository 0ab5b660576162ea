/*
 * Hooks quantitation-toolbox actions onto a GUIProjectDocument and carries them out. Connect
 * subscribes static handlers to the document's handler slots and events, and Disconnect removes
 * them. When LoadedSearch changes to an MS1 method, document_PropertyChanged picks the
 * perfect-peak (DPP) and spinning-peak (SPP) calculators that match the method's protocol. The
 * handlers copy the quantitation grids to the clipboard as tab-separated text, run XIC dialogs,
 * queue MS1 quantitation on a Worker and export quantitation XML or a zipped statistics set; the
 * Worker's DoWork and completion handlers pass results back through args.Result and the worker's
 * error state. The DPP and SPP calculators swap the project's shared Distiller ProcessingOptions
 * and Features, run peak detection, then put the options back, so they rely on running one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alphaleonis.Win32.Filesystem;
using mdroapi;

using quasanix.purifier_api;
using quasanix.msparser;
using quasanix.msquantlib;
using DevExpress.Xpf.Grid;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Help;

using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;

using quasanix.purifier_api.Results;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Peptide;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Rover;
using PurifierApiInternalException = quasanix.purifier_api.errors.PurifierApiInternalException;

namespace quasanix.purifier.gui.Toolkits
{
	//===========================================================
	//  Quantitation toolbox general delegates and functions
	//===========================================================
	internal static class QTBDelegates
	{
		//==================   Copy quantitation table handler and helper functions ============

		private static void copyQuantitationTable(GUIProjectDocument document)
		{
			// Builds clipboard text only when this document is the application's active one and
			// its loaded search has loaded quantitation results. Otherwise the clipboard is set to
			// empty text, which replaces whatever it held before.
			using (new ApplicationBusyLock())
			{
				try
				{
					if (document == document.Application.ActiveProjectDocument && document.ProjectManager.LoadedSearch != null
						&& document.ProjectManager.LoadedSearch.Loaded && document.ProjectManager.LoadedSearch.QuantitationResults != null
						&& document.ProjectManager.LoadedSearch.QuantitationResults.Loaded)

					{
						// The application is disabled only on the copy branch, but the finally
						// block re-enables it on both branches and also when the copy throws.
						PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
						using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
						{
							// When the user cancels the copy, doCopyQuantitationTable returns an
							// empty string, so a cancelled copy also leaves empty text on the
							// clipboard.
							System.Windows.Clipboard.SetText(doCopyQuantitationTable(document.Application.ProteinQuantitationTable,
																								document.Application.PeptideQuantitationTable));
						}
					}
					else
					{
						System.Windows.Clipboard.SetText(string.Empty);
					}
				}
				finally
				{
					PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
				}
			}
		}

		/// <summary>
		/// Produces tab-separated text. The first line is the protein header. Each protein row is
		/// followed by an indented quant-match header, and each quant-match row is followed by its
		/// own peptide header and peptide rows. It returns an empty string when proteinsTable is
		/// null or the user cancels. It takes its own ApplicationBusyLock, which nests inside the
		/// one held by copyQuantitationTable.
		/// </summary>
		private static string doCopyQuantitationTable(ProteinsTable proteinsTable, PeptidesTable peptidesTable)
		{
			using (new ApplicationBusyLock())
			{
				// A single builder collects the whole report, so memory grows with proteins ×
				// quant matches × peptides.
				StringBuilder strBuilder = new StringBuilder();

				if (proteinsTable != null)
				{
					GridControl proteinTableGrid = proteinsTable.ProteinTableGrid;
					TableView tableView = proteinsTable.tableView_;

					//-------------------------------------------------------------
					//  Determine order of columns in copied grid, including bold
					//-------------------------------------------------------------
					//  For normal columns, the order they'll be copied in is that they appear in
					//  GridControl.Columns, but bold columns will be the first non-invisible
					//  column with the same name but without the "_bold" suffix.
					Dictionary<string, GridColumn> displayNameColumnForBoldColumn =
						new Dictionary<string, GridColumn>();
					// Only hidden "_bold" columns are collected. Each is keyed by its Tag plus
					// "_n", and that key must equal the FieldName of a visible column for the bold
					// column to be placed next to it. Dictionary.Add throws if two hidden bold
					// columns share a Tag.
					foreach (GridColumn column in proteinTableGrid.Columns)
					{
						if (column.FieldName.EndsWith("_bold") && !column.Visible)
						{
							//  Visible columns are added with the proper ordering using GridViewBase.VisibleColumns 
							displayNameColumnForBoldColumn.Add(column.Tag.ToString() + "_n", column);
						}
					}

					//  Visible columns, including bold
					List<GridColumn> visibleColumnsNotOrdered = new List<GridColumn>(tableView.VisibleColumns);
					// Maps each hidden bold column to the visible column it must follow. It is
					// filled only for bold columns whose key matched a visible FieldName, so
					// unmatched hidden bold columns are never copied.
					Dictionary<GridColumn, GridColumn> addAfterColumn = new Dictionary<GridColumn, GridColumn>();

					//  For Bold columns add them beside their normal name column.
					foreach (GridColumn column in visibleColumnsNotOrdered)
					{
						if (displayNameColumnForBoldColumn.ContainsKey(column.FieldName))
						{
							// Keyed by the bold column, so each bold column is placed at most
							// once.
							addAfterColumn[displayNameColumnForBoldColumn[column.FieldName]] = column;
						}
					}

					//  Determine ordering of visible columns with bolds
					foreach (GridColumn boldColumn in addAfterColumn.Keys)
					{
						GridColumn addAfterColumnName = addAfterColumn[boldColumn];
						// IndexOf is recomputed on each pass, so earlier insertions are accounted
						// for. For example, with visible [A, B, C] and bold Bb partnered to B, the
						// index is 2 and the list becomes [A, B, Bb, C]. A bold column partnered
						// to C gets index 3, which equals Count, so it is appended.
						int index = visibleColumnsNotOrdered.IndexOf(addAfterColumnName) + 1;
						if (index >= visibleColumnsNotOrdered.Count)
						{
							visibleColumnsNotOrdered.Add(boldColumn);
						}
						else
						{
							visibleColumnsNotOrdered.Insert(index, boldColumn);
						}
					}

					//  Write Header
					int iCol = 0;
					// The header follows the merged order built above. Cells are tab-joined, with
					// no leading tab before the first.
					foreach (GridColumn column in visibleColumnsNotOrdered)
					{
						if (iCol > 0)
						{
							strBuilder.Append("\t");
						}

						// Bold columns get the fixed header "Bold" rather than their own Header,
						// so the header line has one entry per copied column.
						if (column.FieldName.EndsWith("_bold"))
						{
							strBuilder.Append("Bold");
						}
						else
						{
							strBuilder.Append(column.Header);
						}
						iCol++;
					}
					strBuilder.Append("\n");

					// These two lists decide which quant-match and peptide columns are copied and
					// in what order. Both branches below set them, from different source grids.
					IList<GridColumn> mQuantMatchesVisibleColumns = null;
					IList<GridColumn> mMascotMatchesVisibleColumns = null;

					// An off-screen PeptidesTable is used to list each protein's quant matches and
					// peptides. It is given the same search, and below it gets the on-screen
					// grids' filter strings and sort orders, so its rows come out in the same
					// subset and order as the user sees.
					PeptidesTable peptidesForClipboard = new PeptidesTable();
					peptidesForClipboard.Search = proteinsTable.CurrentSearch;
					GridControl clipboardPeptideTableGrid = peptidesForClipboard.mascotPeptidesGrid_;

					// The Indented layout reads the visible columns, filters and sorts from the
					// grids inside the protein table; the Flat layout reads them from the separate
					// peptides table.
					if (
						PurifierGUISettings.PurifierApplication.GetProjectDocument(proteinsTable.CurrentSearch.ProjectManager).QuantitationTableFormat ==
						GUIProjectDocument.QuantitationTableType_e.Indented)
					{
						//  Indented quantitation table
						mQuantMatchesVisibleColumns = (proteinsTable.quantMatchesGrid_.View as TableView).VisibleColumns;
						peptidesForClipboard.quantMatchesGrid_.FilterString = proteinsTable.quantMatchesGrid_.FilterString;
						foreach (GridColumn column in mQuantMatchesVisibleColumns)
						{
							if (column.IsSorted)
							{
								// Looks up the clipboard grid's column by FieldName, which relies
								// on the off-screen table having the same columns as the source
								// grid.
								peptidesForClipboard.quantMatchesGrid_.Columns[column.FieldName].SortOrder = column.SortOrder;
							}
						}

						mMascotMatchesVisibleColumns = (proteinsTable.mascotPeptidesGrid_.View as TableView).VisibleColumns;
						peptidesForClipboard.mascotPeptidesGrid_.FilterString = proteinsTable.mascotPeptidesGrid_.FilterString;
						foreach (GridColumn column in mMascotMatchesVisibleColumns)
						{
							if (column.IsSorted)
							{
								peptidesForClipboard.mascotPeptidesGrid_.Columns[column.FieldName].SortOrder = column.SortOrder;
							}
						}
					}
					else
					{
						//  Flat quantitation table
						mQuantMatchesVisibleColumns = peptidesTable.matchesTableView_.VisibleColumns;
						// In the Flat layout peptidesTable is dereferenced without a null check,
						// so callers must pass a non-null peptides table whenever the format is
						// not Indented.
						peptidesForClipboard.quantMatchesGrid_.FilterString = peptidesTable.quantMatchesGrid_.FilterString;
						foreach (GridColumn column in mQuantMatchesVisibleColumns)
						{
							if (column.IsSorted)
							{
								peptidesForClipboard.quantMatchesGrid_.Columns[column.FieldName].SortOrder =
									column.SortOrder;
							}
						}
						mMascotMatchesVisibleColumns = (peptidesTable.mascotPeptidesGrid_.View as TableView).VisibleColumns;
						peptidesForClipboard.mascotPeptidesGrid_.FilterString = peptidesTable.mascotPeptidesGrid_.FilterString;
						foreach (GridColumn column in mMascotMatchesVisibleColumns)
						{
							if (column.IsSorted)
							{
								peptidesForClipboard.mascotPeptidesGrid_.Columns[column.FieldName].SortOrder =
									column.SortOrder;
							}
						}
					}


					// The progress wrapper is disposed when the loop ends or returns early on
					// cancel.
					using (
						PurifierProgressWrapper secondaryProgress = new PurifierProgressWrapper(1, "Copying quantitation table", true, false))
					{
						double prev = 0.0;
						// Progress is split evenly across protein rows. For 400 rows each row adds
						// 0.25, and the truncated short value changes every fourth row, so the
						// dialog is updated 100 times. With zero rows the increment is infinite,
						// but the loop body never runs and only the header is returned.
						double increment = 100.0 / tableView.DataControl.VisibleRowCount;
						string proteinColumnNames = null;
						string peptideColumnNames = null;

						for (int row = 0; row < tableView.DataControl.VisibleRowCount; row++)
						{
							// Cancelling discards all text built so far and returns an empty
							// string instead of a partial table.
							if (secondaryProgress.IsCancelRequested())
							{
								return string.Empty;
							}

							//  Protein-level row
							QuantitationProtein protein =
								tableView.DataControl.GetRow(row) as QuantitationProtein;
							// The column counter is reset for every protein row so that the first
							// cell has no leading tab.
							iCol = 0;
							foreach (GridColumn column in visibleColumnsNotOrdered)
							{
								if (iCol > 0)
								{
									strBuilder.Append("\t");
								}

								iCol++;
								// we do not use column.GetCellValue here because it uses the column.EditSettings.DisplayFormatProvider.NumberDecimalSeparator.
								object value = tableView.DataControl.GetCellValue(row, column.FieldName);

								// Protein-level boolean cells become "*" for true and nothing for
								// false. Quant-match booleans below are written through
								// ToOneOrZero instead, and peptide cells are written unconverted.
								if (value is Boolean)
								{
									strBuilder.Append(((bool)value) ? "*" : string.Empty);
								}
								else
								{
									strBuilder.Append(value);
								}

							}
							strBuilder.Append("\n");


							//  Indented sequences
							iCol = 0;
							// The quant-match header line is built once and reused for every
							// protein. It starts with two tabs, and each column adds its own tab,
							// so with columns A and B it is "\t\t\tA\tB\n".
							if (proteinColumnNames == null)
							{
								//  Build protein column names
								StringBuilder proteinColumnNamesSb = new StringBuilder();
								proteinColumnNamesSb.Append("\t\t");
								foreach (GridColumn column in mQuantMatchesVisibleColumns)
								{
									proteinColumnNamesSb.Append("\t");
									proteinColumnNamesSb.Append(column.Header);
								}
								proteinColumnNamesSb.Append("\n");
								proteinColumnNames = proteinColumnNamesSb.ToString();
							}
							strBuilder.Append(proteinColumnNames);

							// Assigning Protein makes the off-screen table show that protein's
							// quant matches, which the loop below then reads row by row.
							peptidesForClipboard.Protein = protein;
							//  Sets protein in table
							// Only required the first time round, essential for the interrogation
							// of interesting columns and the peptides grid.
							if (row == 0)
							{
								// make sure the grid has be loaded before we look at
								// its visible columns
								peptidesForClipboard.Measure(new Size(300, 300));
								// The layout pass is forced only on the first row; later rows
								// reuse the layout made here.
								peptidesForClipboard.Arrange(new Rect(new Size(300, 300)));
								peptidesForClipboard.UpdateLayout();
							}

							// The loop bound is read again on each pass from the quant-match
							// grid's current view, which reflects the protein assigned above.
							for (int pepRow = 0; pepRow < (peptidesForClipboard.quantMatchesGrid_.View as TableView).DataControl.VisibleRowCount; pepRow++)
							{
								//  Peptide Quant Match-level row

								strBuilder.Append("\t\t");
								foreach (GridColumn column in mQuantMatchesVisibleColumns)
								{
									strBuilder.Append("\t");
									object value =
											(peptidesForClipboard.quantMatchesGrid_.View as TableView).DataControl.GetCellValue(pepRow, column.FieldName);
									if (value is Boolean)
									{
										// Quant-match booleans are turned into a one-or-zero form
										// before being written, unlike the "*" marker used at
										// protein level.
										value = ((bool)value).ToOneOrZero();
									}
									strBuilder.Append(value);
								}


								// The peptide header is cached like the protein one, but it is
								// written again after every quant-match row so that each block of
								// peptide rows has its own header.
								strBuilder.Append("\n");
								//  Peptide matches-level rows
								if (peptideColumnNames == null)
								{

									//  Build peptide column names
									StringBuilder peptideColumnNamesSb = new StringBuilder();
									peptideColumnNamesSb.Append("\t\t");
									foreach (GridColumn column in mMascotMatchesVisibleColumns)
									{
										peptideColumnNamesSb.Append("\t");
										peptideColumnNamesSb.Append(column.Header);
									}
									peptideColumnNamesSb.Append("\n");
									peptideColumnNames = peptideColumnNamesSb.ToString();
								}
								strBuilder.Append(peptideColumnNames);

								// The cast to IQuantitationPeptideMatch is not checked, so every
								// quant-match row must be of that type or the next line throws.
								IQuantitationPeptideMatch qmatch = (peptidesForClipboard.quantMatchesGrid_.View as TableView).DataControl.GetRow(pepRow)
											as IQuantitationPeptideMatch;
								//  Sets Peptide Quant Match in
								//  quantMatchesTableStack and fills table 
								clipboardPeptideTableGrid.ItemsSource = qmatch.Peptides;
								GridControl actualMascotPeptideTableGrid = clipboardPeptideTableGrid;

								for (int row2 = 0;
										 row2 < (actualMascotPeptideTableGrid.View as TableView).DataControl.VisibleRowCount;
										 row2++)
								{
									//  Peptides
									strBuilder.Append("\t\t");
									foreach (GridColumn column in mMascotMatchesVisibleColumns)
									{
										strBuilder.Append("\t");
										// Peptide cells are read through GridControl.GetCellValue,
										// unlike the DataControl reads used at protein and
										// quant-match level.
										strBuilder.Append(actualMascotPeptideTableGrid.GetCellValue(row2, column.FieldName));
									}
									strBuilder.Append("\n");

								}
							}
							double lastProgress = prev;
							prev += increment;

							// Progress is sent only when the whole-percent value changes, which
							// limits dialog updates to about 100 however many rows there are.
							if ((short)lastProgress != (short)prev)
							{
								secondaryProgress.UpdateProgress(1, (short)prev, (short)prev, false, string.Empty, ProgressStatus.RUNNING);
							}
						}
					}
				}

				return strBuilder.ToString();
			}
		}


		//==================   Calculate XIC handler and helper functions ============
		private static async void calculateXIC(GUIProjectDocument document)
		{
			// Shows the XIC dialog and adds the resulting XIC to the document. When a TIC view
			// exists and reports a scan index range, the dialog is first set to that scan window.
			CalculateXICDlg dlg = new CalculateXICDlg(document) { Owner = document.Application.ApplicationMainWindow };

			// if we have one set the dialog to the correct scan window 
			int lowerScanIndex = 0;
			int upperScanIndex = 0;

			// GetTICScanIndexRange fills both indices through out parameters; the zero defaults
			// are used only when it returns false, and then they are never read.
			if (document.TICView != null && document.TICView.GetTICScanIndexRange(out lowerScanIndex, out upperScanIndex))
			{
				var lowerScan = document.TICView.CurrentSource.MdroDataSource.Scans[lowerScanIndex];
				var upperScan = document.TICView.CurrentSource.MdroDataSource.Scans[upperScanIndex];
				var units = document.TICView.ScanViewerTic.XUnits.ToMdroUnits();
				// When the TIC's X units map to a non-default mdroUnits_e, the range is passed as
				// scan values in those units through the scan indexer. Otherwise the scan Ids
				// themselves are passed.
				if (units != default(mdroUnits_e))
				{
					dlg.XICOptions.SetViewTICRange(lowerScan[units], upperScan[units], units.ToScanViewUnitType());
				}
				else
				{
					dlg.XICOptions.SetViewTICRange(lowerScan.Id, upperScan.Id, units.ToScanViewUnitType());
				}
			}

			bool? dlgRes = dlg.BusyShowDialog();

			// modal dialog OK?

			if (dlgRes == true)
			{
				quasanix.purifier_api.xic.XIC xic = null;
				// The lambda assigns the captured xic, so after it runs, on either thread, the
				// result is read from the same local below.
				Action calculate = () => xic = dlg.CalculateXIC();

				if (PurifierApiEnvironment.IsMDRONTA == true)
				{
					using (new WaitCursor())
					{
						// XICs from the toolbar are calculated on another thread on MDRO_NT
						PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
						try
						{
							// On MDRO_NT the calculation runs on the thread pool, and the await
							// resumes on the captured UI context. The finally re-enables the
							// application even if CalculateXIC throws, but the exception is then
							// raised from this async void method and is not caught here.
							await Task.Factory.StartNew(calculate).ConfigureAwait(continueOnCapturedContext: true);
						}
						finally
						{
							PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
						}
					}
				}
				else
				{
					// Otherwise the XIC is calculated synchronously on the calling thread.
					calculate();
				}

				// A null result, for example from a failed calculation, adds nothing to the
				// document.
				if (xic != null)
				{
					document.AddXIC(xic);
				}
			}
		}



		//==================   Calculate Peptide XIC handler and helper functions ============
		private static void calculatePeptideXIC(GUIProjectDocument document, IPurifierPeptide peptide)
		{
			// Same flow as calculateXIC, but the dialog is built for one peptide and the XIC is
			// always calculated synchronously on the calling thread.
			CalculateXICDlg dlg = new CalculateXICDlg(document, peptide) { Owner = document.Application.ApplicationMainWindow };

			// if we have one set the dialog to the correct scan window 
			int lowerScanIndex = 0;
			int upperScanIndex = 0;

			if (document.TICView != null && document.TICView.GetTICScanIndexRange(out lowerScanIndex, out upperScanIndex))
			{
				var lowerScan = document.TICView.CurrentSource.MdroDataSource.Scans[lowerScanIndex];
				var upperScan = document.TICView.CurrentSource.MdroDataSource.Scans[upperScanIndex];
				var units = document.TICView.ScanViewerTic.XUnits.ToMdroUnits();
				if (units != default(mdroUnits_e))
				{
					dlg.XICOptions.SetViewTICRange(lowerScan[units], upperScan[units], units.ToScanViewUnitType());
				}
				else
				{
					dlg.XICOptions.SetViewTICRange(lowerScan.Id, upperScan.Id, units.ToScanViewUnitType());
				}
			}

			bool? dlgRes = dlg.BusyShowDialog();

			// modal dialog OK?
			if (dlgRes == true)
			{
				// The dialog's own calculation is called directly, with no WaitCursor and without
				// disabling the application.
				quasanix.purifier_api.xic.XIC xic = dlg.CalculateXIC();

				if (xic != null)
				{
					document.AddXIC(xic);
				}
			}
		}


		//==================   Do MS1 Quantitation handler and helper functions ============
		private static async void doMS1Quantitation(GUIProjectDocument document, PurifierNumberRanges ranges)
		{
			// Checks that the loaded search is an MS1 quantitation that this project type allows.
			// It then keeps the details of any existing results, deletes them, clears project
			// errors and runs runQuantitation. Every exception from these steps, including the
			// awaited run, is reported and logged by the catch below.
			using (ApplicationBusyLock busylock = new ApplicationBusyLock())
			{
				try
				{
					//  Check that the current search is an ms1 quantitation dataset
					if (document.ProjectManager.LoadedSearch == null || document.ProjectManager.LoadedSearch.QuantitationMethod == null ||
						!document.ProjectManager.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
					{
						// Not an MS1 dataset: a warning is logged and the method returns without
						// touching the existing results.
						PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(PurifierGUISettings.PurifierApplication.LoggingMonitor, ms_loggingmonitor.Level_e.WARNING_LVL, ms_loggingmonitor.Source_e.PURIFIER, (int)ErrorCodes_e.MSMS_QUANT_FAILURE, "Current search is not an ms1 quantitation dataset");
						return;
					}

					//Check its not a multiproject with IDM search planes
					if (document.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.IDM_REPLICATE_QUANT && document.LoadedSearch.QuantitationMethod.IsReplicate())
					{
						// An IDM replicate-quant project with a replicate method is rejected with
						// an error before anything is deleted.
						PurifierGUISettings.PurifierApplication.ReportError(ErrorMessagesGUI.ERR_REPLICATE_IDM_ONLY);
						return;
					}

					using (new WaitCursor())
					{
						//  Delete existing Quantitation Results
						if (document.ProjectManager.LoadedSearch.QuantitationResults != null)
						{
							//  Keep the details of the existing results
							if (!document.ProjectManager.LoadedSearch.QuantitationResults.IsDelete)
							{
								// Appending is chosen only for replicate methods whose requested
								// ranges are the same as, or a subset of, the ranges already
								// quantified. For example, existing ranges 1–10 with requested 3–5
								// gives true, while requested 1–12, or a null range on either
								// side, gives false.
								bool isAppendQuantitation = false;
								if (PurifierApiExtensionMethods.MsParserExtensionMethods.IsReplicate(document.ProjectManager.LoadedSearch.QuantitationMethod))
								{
									PurifierNumberRanges existingQuantRange = document.ProjectManager.LoadedSearch.QuantitationResults.QuantifiedRange;
									if (existingQuantRange != null && ranges != null && ranges.IsSameOrSubsetOf(existingQuantRange))
									{
										isAppendQuantitation = true;
									}
								}
								// The details must be stored before DeleteQuantitationResults
								// below. This is skipped when the results are already flagged
								// IsDelete, which Worker_RunRecalcQuant sets before a
								// recalculation.
								document.ProjectManager.LoadedSearch.StoreExistingQuantDetails(document.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod(), isAppendQuantitation);
							}
							document.DeleteQuantitationResults();
						}

						//  Reset project Errors to enable Quantitate
						if (!document.ProjectManager.IsValid)
						{
							document.ProjectManager.clearAllErrors();
						}

						//  All these parameters are passed to the quantitation worker
						Dictionary<string, object> args = new Dictionary<string, object>();
						// These keys must match the names doWorkQuantitation reads from its
						// argument dictionary.
						args["document"] = document;
						args["ranges"] = ranges;
						PurifierGUISettings.PurifierApplication.SetIsEnabled(false);

						try
						{
							// On MDRO_NT runQuantitation runs on a pool thread, which makes
							// runQuantitation choose an STA worker thread. Elsewhere it runs on
							// the UI thread inside WFHLongWaitHelper.
							if (PurifierApiEnvironment.IsMDRONTA == true)
							{
								await Task.Run(() => runQuantitation(args)).ConfigureAwait(continueOnCapturedContext: true);
							}
							else
							{
								using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
								{
									runQuantitation(args);
								}
							}
						}
						finally
						{
							PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
						}
					}
				}
				catch (Exception x)
				{
					// Exceptions are both shown to the user and written to the logging monitor,
					// with a stack trace only when the environment asks for one.
					PurifierGUISettings.PurifierApplication.ReportException(x, ms_loggingmonitor.Source_e.GUI);
					PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, x, ms_loggingmonitor.Source_e.GUI,
																					 PurifierApiEnvironment.IsLogExceptionStackTrace);
				}
			}
		}

		//--------------------------------------------------------
		//  The main routine for Quantitation worker: Quantitate
		//--------------------------------------------------------
		private static void runQuantitation(Dictionary<string, object> arguments)
		{
			// Queues a Worker that runs doWorkQuantitation and doWorkQuantitationCompleted. When
			// the worker's Result holds quantitation data, that data is attached to the document,
			// loaded if needed, and the protein table is refreshed or a warning is shown. The
			// finally block closes the progress dialog on every path, including exceptions.
			QuantitationData results;
			// wrapped to make sure we call RequestClose on the progress dialog
			try
			{
				// The completion handler reports errors and completes the progress task, while the
				// results themselves are read from worker.Result below.
				Worker worker = new Worker(true, true);
				worker.DoWork += doWorkQuantitation;
				worker.RunWorkerCompleted += doWorkQuantitationCompleted;

				// MDRO_NT off the UI thread gives STA_THREAD, and MDRO_NT on the UI thread gives
				// UI_THREAD. Outside MDRO_NT the override below always forces STA_THREAD.
				WorkerJob.ThreadSettings settings = PurifierApiEnvironment.IsMDRONTA == true && !GUIUtils.IsUIThread ?
																					WorkerJob.ThreadSettings.STA_THREAD :
																					WorkerJob.ThreadSettings.UI_THREAD;
				if (PurifierApiEnvironment.IsMDRONTA != true)
				{
					settings = WorkerJob.ThreadSettings.STA_THREAD;
				}

				// The numeric argument 4 and the "Quantitation" title are passed through to
				// WorkerJob unchanged.
				WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(
																																					worker,
																																					arguments,
																																					4,
																																					"Quantitation",
																																					settings)
																																	);

				// Only UI_THREAD jobs are waited for here before worker.Result is read.
				if (settings != WorkerJob.ThreadSettings.STA_THREAD)
				{
					worker.WaitForCompleted();
				}

				// did the DoWork method produce results?
				if (worker.Result != null)
				{
					// If the cast fails, results is null and the calls below throw. This is caught
					// only by the finally, which still closes the progress dialog.
					results = worker.Result as QuantitationData;
					(arguments["document"] as GUIProjectDocument).SetQuantitationResults(results);

					// Results that are not yet loaded are loaded unconsolidated before their
					// validity is checked.
					if (!results.Loaded)
					{
						// load the results unconsolidated
						results.LoadMS1QuantResults();
					}

					// Valid results refresh the protein quantitation table on the UI thread.
					// Invalid ones show the parser's last error string as a warning.
					if (results.IsValid)
					{
						PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
							delegate ()
							{
								// Clearing CurrentSearch first means the assignment below is a
								// change even when the same search is already shown.
								if (PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch ==
										(arguments["document"] as GUIProjectDocument).ProjectManager.LoadedSearch)
								{
									PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch = null;
								}
								PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch =
									(arguments["document"] as GUIProjectDocument).ProjectManager.LoadedSearch;
							});
					}
					else
					{
						PurifierGUISettings.PurifierApplication.DisplayWarningMessage(results.MsParserQuantitationResults.getLastErrorString());
					}
				}
			}
			finally
			{
				// Runs on every path, so the progress dialog closes even when queueing or loading
				// throws.
				PurifierGUISettings.PurifierApplication.ProgressDialog.RequestClose();
			}
		}

		/// <summary>
		/// Worker body. It unpacks the document and ranges, sets up progress mapping, may ask the
		/// user about ion-mobility compatibility, then calls ProjectManager.Quantitate. The outcome
		/// goes back through args.Result (success), sender.SetError (project errors) or
		/// sender.RequestCancellation (cancelled).
		/// </summary>
		private static void doWorkQuantitation(Worker sender, DoWorkEventArgs args)
		{
			// Expects the dictionary built in doMS1Quantitation with the "document" and "ranges"
			// keys; a missing key throws KeyNotFoundException.
			Dictionary<string, object> arguments = args.Argument as Dictionary<string, object>;
			GUIProjectDocument document = arguments["document"] as GUIProjectDocument;
			PurifierNumberRanges ranges = arguments["ranges"] as PurifierNumberRanges;
			QuantitationData quantData = null;


			// The progress wrapper forwards updates to the job identified by sender.ProgressJobId,
			// so the worker must already be queued when this runs.
			using (PurifierRedirectingProgressWrapper progress = new PurifierRedirectingProgressWrapper(sender.ProgressJobId))
			{
				progress.ShowSecondaryProgress = true;
				progress.AddSecondaryProgressName(quasanix.purifier_api.tasks.TaskNames.TASK_OPENINGDATASOURCES);
				progress.AddSecondaryProgressName(quasanix.purifier_api.tasks.TaskNames.TASK_SAVE_SEARCH_RESULT);
				progress.AddSecondaryProgressName(quasanix.purifier_api.tasks.TaskNames.TASK_SAVE_DENOVO);
				progress.AddSecondaryProgressName(quasanix.purifier_api.tasks.TaskNames.TASK_SAVE_PROJECT_STREAM);
				progress.AddSecondaryProgressName(quasanix.purifier_api.tasks.TaskNames.TASK_SAVE_PROJECT_STREAM);

				// Captured by the handler below and kept between calls. A child task whose name
				// matches none of the branches returns the last computed overall percentage
				// unchanged.
				double dTotalPercentage = 0.0;
				progress.AdjustChildTotalPercentageHandler +=
					delegate (PurifierAggregatingProgressWrapper source, PurifierProgressItem itmsender, ProgressEventArgs e)
					{


						// Opening config files fills 0–2% of the overall bar, and preparing
						// peaklists fills 2–4%.
						if (itmsender.Name == TaskNames.TASK_OPENCONFIGFILES)
						{
							dTotalPercentage = 0.02 * e.TaskPercentageComplete;
						}
						else if (itmsender.Name.StartsWith("Preparing peaklists"))
						{
							dTotalPercentage = 2 + 0.02 * e.TaskPercentageComplete;
						}
						else if (itmsender.Name == "Quantitating")
						{
							// Multifile projects split "Quantitating" into sub-stages by the
							// task's own percentage; a single file uses two stages.
							if (document.IsMultifile)
							{
								// Update Quantitation signposts to the current operation
								// If it's replicate quant method there are 4 subtasks and we need to differentiate
								// which loops we are in.
								double dPreviousTaskPercent = e.TaskPercentageComplete;
								if (document.LoadedSearch.QuantitationMethod != null && document.LoadedSearch.QuantitationMethod.IsReplicate())
								{
									// Replicate methods split into four stages, with boundaries at
									// 25, 50 and 80 percent of the task.
									double dTotalReplicateCompletePercentage = 5;
									// load existing quant results 
									if (dPreviousTaskPercent < 25)
									{
										dTotalPercentage = 4 + 0.02 * (e.TaskPercentageComplete);
									}
									else if (dPreviousTaskPercent < 50)
									{
										// make the current amount up to 25 and add 6 (so we show progress over loading quant results)
										double dOtherPercent = ((e.TaskPercentageComplete - 25) / 20) * 100;
										// The stage from 25% to 50% maps onto 6% plus up to 5% per
										// 100 points of the rescaled value. For example, a task
										// value of 35 gives (35−25)/20×100 = 50, so the overall
										// value is 6 + 2.5 = 8.5.
										if (dOtherPercent < 0)
										{
											dOtherPercent = 0;
										}
										dTotalPercentage = 6 + dTotalReplicateCompletePercentage / 100 * dOtherPercent;
									}
									// load unconsolidated results
									else if (dPreviousTaskPercent < 80)
									{
										double dTotalComplete = 92 - dTotalReplicateCompletePercentage;
										// The stage from 50% to 80% maps onto 11% plus up to 87%.
										// For example, a task value of 65 gives 50, so the overall
										// value is 6 + 5 + 43.5 = 54.5; a task value just under 80
										// approaches 98.
										double dThisStep = ((e.TaskPercentageComplete - 50) / 30) * 100;
										if (dThisStep < 0)
										{
											dThisStep = 0;
										}
										dTotalPercentage = 6 + dTotalReplicateCompletePercentage + (dTotalComplete / 100 * dThisStep);
									}
									// write results and update the ms1 search result
									else
									{
										double dOtherPercent = ((e.TaskPercentageComplete - 80) / 20) * 100;
										if (dOtherPercent < 0)
										{
											dOtherPercent = 0;
										}
										// The final replicate stage goes from 98 upwards. For
										// example, a task value of 90 gives 50, so the overall
										// value is 98 + 1 = 99.
										dTotalPercentage = (98 + (0.02 * (dOtherPercent)));
									}
								}
								else
								{
									// Non-replicate multifile stages: below 27 maps to about
									// 4–4.5; from 27 to 34 maps to 7–9; from 34 to 85 maps to
									// 9–94; from 85 upwards starts at 94.
									if (dPreviousTaskPercent < 27)
									{
										dTotalPercentage = 4 + 0.02 * e.TaskPercentageComplete;
									}
									else if (dPreviousTaskPercent < 34)
									{
										double dOtherPercent = ((e.TaskPercentageComplete - 27) / 7) * 100;
										dTotalPercentage = 7 + 0.02 * dOtherPercent;
									}
									else if (dPreviousTaskPercent < 85)
									{
										// For example, a task value of 59.5 gives (59.5−34)/51×100
										// = 50, so the overall value is 9 + 42.5 = 51.5.
										double dOtherPercent = ((e.TaskPercentageComplete - 34) / 51) * 100;
										dTotalPercentage = 9 + 0.85 * dOtherPercent;
									}
									else
									{
										double dOtherPercent = ((e.TaskPercentageComplete - 85) / 6) * 100;
										dTotalPercentage = (94 + 0.05 * dOtherPercent);
									}
								}
							}
							else
							{
								// Single file: below 45 maps onto 4–14. For example, a task value
								// of 22.5 gives 50, so the overall value is 4 + 5 = 9.
								if (e.TaskPercentageComplete < 45)
								{
									// quantitate: analysing mzML file
									double dOtherPercent = (e.TaskPercentageComplete / 45) * 100;
									dTotalPercentage = 4 + 0.1 * dOtherPercent;
								}
								else
								{
									// quantitate: loading unconsolidated results
									double dOtherPercent = ((e.TaskPercentageComplete - 45) / 55) * 100;
									// From 45 upwards the value starts at 14. For example, a task
									// value of 72.5 gives (72.5−45)/55×100 = 50, so the overall
									// value is 14 + 44.5 = 58.5.
									dTotalPercentage = (14 + 0.89 * dOtherPercent);
								}
							}
						}

						return dTotalPercentage;
					};

				// The ion-mobility check only applies when the loaded search has ion-mobility
				// data. It builds a one-method config file to test the method that will actually
				// be used.
				if (document.ProjectManager.LoadedSearch.ResultHasIonMobility == true)
				{
					ms_quant_method method = null;
					ms_quant_configfile configFile = new ms_quant_configfile();
					configFile.setSchemaDirectory(document.ProjectManager.XmlSchemaPath);

					IProjectManager proj = document.ProjectManager;

					// A stored updated method takes priority. Next comes the distiller's quant
					// method if it has a name, and last the loaded search's method.
					if (proj.LoadedSearch.TryGetStoredUpdatedQuantitationMethod(out method))
					{
						configFile.appendMethod(method);
					}
					else
					{
						configFile.appendMethod(
							(((document.ProjectManager.DistillerData.getQuantMethod()) != null)
							 && document.ProjectManager.DistillerData.getQuantMethod().haveName()) ?
							 document.ProjectManager.DistillerData.getQuantMethod() :
							 proj.LoadedSearch.QuantitationMethod);
					}

					// If the config file is not valid the question is skipped and quantitation
					// goes ahead.
					if (configFile.isValid())
					{
						ms_quant_method reqMethod = configFile.getMethodByNumber(0);

						if (reqMethod.IsMS1QuantMethod())
						{
							// The user is asked only for MS1 methods that are not compatible with
							// ion-mobility filtering.
							if (!reqMethod.IsCompatibleWithIonMobilityFiltering())
							{
								bool cancel = false;
								// allow the dialog to appear over the progress dialog
								PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
								// The message box runs on the UI thread while this worker thread
								// waits. The progress dialog is hidden for the question and then
								// shown again.
								RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication,
																				() =>
																				{
																					MessageBoxResult res = GUIUtils.DisplayOkCancelWarningMessage(Purifier.IDS_WARN_IM_ALL_CHARGE_STATES);
																					cancel = (res == MessageBoxResult.Cancel || res == MessageBoxResult.No);
																				});
								PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();

								// Cancel or No stops the run before Quantitate, so the existing
								// results have already been deleted by doMS1Quantitation and no
								// new ones are made.
								if (cancel)
								{
									sender.RequestCancellation();
									// causes the progress dialog to close without error messages
									return;
								}
							}
						}
					}
				}

				// The outcome of Quantitate decides how doWorkQuantitationCompleted and
				// runQuantitation see this run.
				QuantlibProject.QUANTITATE_RETURN_VAL returnValue = document.ProjectManager.Quantitate(ranges, out quantData);

				if (returnValue == QuantlibProject.QUANTITATE_RETURN_VAL.QUANTITATION_OK)
				{
					//  Return quantitation data object. Return value picked up in runQuantitation()
					args.Result = quantData;

					//  In multi up-front the master project needs to get the subsearch quantitation results
					//  back in case the user changes the Quantitation Method and we do not have access to them from database
					//  OnProjectDocumentLoad. 
					if (document.ProjectManager.IsIndependentMultifile)
					{
						// Independent multifile projects also attach the data to the loaded search
						// and auto-save the master project straight away.
						document.ProjectManager.LoadedSearch.QuantitationResults = quantData;
						document.ProjectManager.Multiproject.AutoSaveMasterProject();
					}
					// A successful MS1 run with zero matches is still returned as a result, but
					// the project's last error is reported as well.
					if (quantData.IsMS1Quantitation &&
						(quantData.MS1QuantitationResults.getNumMatches() == 0))
					{
						PurifierGUISettings.PurifierApplication.ReportError(document.ProjectManager.getLastErrorString());
					}
				}
				else if (returnValue == QuantlibProject.QUANTITATE_RETURN_VAL.QUANTITATION_ERRORS)
				{
					//  Quantitate returns errors in project. Put these back onto sender so they can be reported
					//  to user in doWorkQuantitationCompleted()
					sender.SetError(document.ProjectManager.getLastError(), document.ProjectManager.getLastErrorString());
					// The error is copied onto the worker before the project's errors are cleared.
					// Clearing first would lose the message.
					document.ProjectManager.clearAllErrors();
				}
				else
				{
					// return value == QUANTITATION_CANCEL.
					sender.RequestCancellation();
				}

				progress.ShowSecondaryProgress = false;
			}  // using
		}

		/// <summary>
		/// Completion handler. An uncaught DoWork exception is reported. Otherwise a non-cancelled
		/// run whose worker error code is not ERR_NONE has its message reported, and a cancelled
		/// run reports nothing.
		/// </summary>
		private static void doWorkQuantitationCompleted(Worker sender, RunWorkerCompletedEventArgs args)
		{
			if (args.Error != null)
			{
				// Exception was thrown from code in Worker.doWork() and not caught
				PurifierGUISettings.PurifierApplication.ReportException(args.Error, ms_loggingmonitor.Source_e.GUI);
			}
			else if (!args.Cancelled && (ErrorCodes_e)sender.Error != ErrorCodes_e.ERR_NONE)
			{
				// Shows the message stored by sender.SetError in doWorkQuantitation.
				PurifierGUISettings.PurifierApplication.ReportError(sender.ErrorMessage);
			}
			// now show the progress dialog complete
			try
			{
				// Marks the progress task complete so the dialog shows it finished. The empty
				// catch ignores failures here.
				PurifierProgressPump.GetDefaultProgressPump().CompleteTask(sender.ProgressJobId);
			}
			catch
			{
				// task may not have been added if the worker threw a startup exception.
			}
		}

		/// <summary>
		/// Completion handler for a search whose quantitation must be recalculated. It reads the
		/// MS1 ranges saved as a dynamic field on the document, flags the old results for deletion,
		/// asks the user on the UI thread when results are already loaded, and on OK starts MS1
		/// quantitation on the UI thread.
		/// </summary>
		internal static void Worker_RunRecalcQuant(Worker sender, RunWorkerCompletedEventArgs args)
		{
			if (args.Result != null && args.Result is Search)
			{
				Search srch = args.Result as Search;
				if (srch.IsValid == true)
				{
					GUIProjectDocument document = PurifierGUISettings.PurifierApplication.GetProjectDocument(srch.ProjectManager);
					// The ranges field is read and then deleted, so it applies to only one
					// recalculation; a second call finds no field.
					PurifierNumberRanges ms1QuantRanges = document.GetDynamicFieldValue<PurifierNumberRanges>(DynamicFieldNames.MS1QUANTRANGES);
                    document.DeleteDynamicField(DynamicFieldNames.MS1QUANTRANGES);
                    
                    if (srch.QuantitationResults != null)
					{
						// With IsDelete set, doMS1Quantitation skips StoreExistingQuantDetails for
						// these results when they belong to the loaded search.
						srch.QuantitationResults.IsDelete = true;
					}

					// When the loaded search has no quantitation results the user is not asked,
					// and the OK default goes straight to quantitation.
					MessageBoxResult mbox = MessageBoxResult.OK;
					if (document.LoadedSearch.QuantitationResults != null)
					{
						mbox = RunOnUIThread<MessageBoxResult>.Run(
							document.Application,
							delegate (object[] objects)
							{
								ms_quant_method quantMethod = null;
								try
								{
									// A stored updated method is offered in the question when one
									// exists; otherwise the search's current method is used.
									if (srch.TryGetStoredUpdatedQuantitationMethod(out quantMethod))
									{
										return document.QuestionRecalcQuantitation(ms1QuantRanges, quantMethod);
									}
									else
									{
										return document.QuestionRecalcQuantitation(ms1QuantRanges, srch.QuantitationMethod);
									}
								}
								finally
								{
									// Only the method obtained from
									// TryGetStoredUpdatedQuantitationMethod is disposed here,
									// after the question returns or throws.
									if (quantMethod != null)
									{

										quantMethod.Dispose();
									}
								}
							});
					}
					// Any answer other than OK leaves the old results flagged for deletion but
					// starts no new quantitation.
					if (mbox == MessageBoxResult.OK)
					{
						PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
							delegate { document.DoMS1Quantitation(ms1QuantRanges); }
						);
					}
				}
			}
		}

		//-----------------------------------------
		//  The main routine for the protein quantitation table worker: SetProtQuantSearch
		//-----------------------------------------

		// Event to handle completion of the worker
		internal static void Worker_SetProteinQuantitationTableSearch(Worker sender, RunWorkerCompletedEventArgs args)
		{
			// Completion handler that shows a search in the protein quantitation table. MS1
			// searches need loaded, valid results. MS2 methods pass whatever the results state is,
			// but the search itself must be loaded. When the results are null, QuantitationMethod
			// must be non-null or the MS2 test throws.
			if (args.Result != null && args.Result is Search)
			{
				Search srch = args.Result as Search;
				if (srch.IsValid)
				{
					//  srch.QuantitationResults will be NULL for SearchTolerance searches
					if ((srch.QuantitationResults != null && srch.QuantitationResults.Loaded && srch.QuantitationResults.IsValid)
						|| srch.QuantitationMethod.IsMS2QuantMethod())
					{
						if (srch.Loaded)
						{
							// Runs straight away when already on the UI thread; otherwise it is
							// marshalled there.
							if (GUIUtils.IsUIThread == true)
							{
								doSetProteinQuantTable(srch);
							}
							else
							{
								PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
									delegate { doSetProteinQuantTable(srch); });
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For MS2 methods, loaded results are unloaded and then loaded again. A failed load shows
		/// a warning, but the search is still set on the protein table, using the same
		/// clear-then-assign step as runQuantitation.
		/// </summary>
		private static void doSetProteinQuantTable(Search srch)
		{
			using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
			{
				using (new WaitCursor(PurifierGUISettings.PurifierApplication))
				{
					//  Unload existing quantitation results
					//  XIC for MS2 Quantitation accesses the consolidated results so we need to make sure they are loaded
					if (srch.QuantitationResults != null && srch.QuantitationMethod.IsMS2QuantMethod() && srch.QuantitationResults.Loaded)
					{
						// Unloading first means the load below reads fresh consolidated results
						// instead of keeping the current ones.
						srch.QuantitationResults.Unload(true);
					}

					// The load runs only for MS2 methods, and the warning appears only when it
					// returns false.
					if (srch.QuantitationMethod.IsMS2QuantMethod() && !srch.LoadQuantitationResults(null))
					{
						PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
							delegate
							{
								GUIUtils.DisplayWarningMessage(
																ErrorCodes_e.APPLICATION_MISC_MESSAGES.GetErrorString("quantitation " +
																																						 "results failed"),
																true);
							});
					}

					// Clearing first means assigning the same search again still counts as a
					// change.
					if (PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch == srch)
					{
						PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch = null;
					}

					PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.CurrentSearch = srch;
				}
			}
		}

		//-----------------------------------------
		//  Export Quantitation XML handler
		//-----------------------------------------

		private static async void exportQuantitationXML(GUIProjectDocument document, bool completeReport)
		{
			// Asks for a target file and saves the loaded quantitation results as XML on a
			// separate thread. Progress is polled on a pool thread. When the export does not
			// return OK, errors from the results and from MS1 quantitation are reported.
			using (new ApplicationBusyLock())
			{
				PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
				try
				{
					// With no loaded quantitation results nothing happens, apart from briefly
					// disabling and then re-enabling the application.
					if (document != null && document.ProjectManager.LoadedSearch != null &&
						document.ProjectManager.LoadedSearch.QuantitationResults != null &&
						document.ProjectManager.LoadedSearch.QuantitationResults.Loaded)

					{
						SaveFileDialog saveDlg = new SaveFileDialog();
						saveDlg.Filter = Purifier.IDS_QUANT_XML_FILEDLG_FILTER + "|" + Purifier.IDS_ALL_FILES_FILTER;
						if (document.ProjectManager.IsExistingProjectFile == true)
						{
							// String.Replace changes every ".rov" in the path, so "study.rov"
							// becomes "study.xml". A name without ".rov" is offered unchanged.
							saveDlg.FileName = document.ProjectManager.ProjectFilename.Replace(".rov", ".xml");
						}
						else
						{
							saveDlg.FileName = document.GetDefaultProjectFile().Replace(".rov", ".xml");
						}
						using (WinFormsHelpHelper helper = new WinFormsHelpHelper(saveDlg, "Documents/Reference/Toolbars.htm"))
						{
							if (saveDlg.BusyShowDialog() == DialogResult.OK)
							{
								using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
								{
									string filename = saveDlg.FileName;

									QuantitationData.XmlExportResponse_e result = QuantitationData.XmlExportResponse_e.OK;

									// The arguments are passed as params and must stay in the
									// order document, completeReport, filename that
									// doExportQuantitationXML unpacks.
									RunOnThread<QuantitationData.XmlExportResponse_e> exportResult =
										new RunOnThread<QuantitationData.XmlExportResponse_e>(
										doExportQuantitationXML, document, completeReport, filename);

									exportResult.Start();

									// Blocks the calling thread for 100 ms after the export thread
									// starts and before polling begins.
									System.Threading.Thread.Sleep(100);
									// The poll runs on the thread pool and ends when
									// exportResult.IsFinished becomes true. The await then resumes
									// on the UI context to read the result.
									await Task.Run(() => awaitXMLExportCompletedAsync(document, exportResult)).ConfigureAwait(continueOnCapturedContext: true);

									result = exportResult.Result;
									if (result != QuantitationData.XmlExportResponse_e.OK)
									{
										// Each failed export leads to two ReportError calls. The
										// first comes from the quantitation results: their last
										// error if they are invalid, otherwise the generic
										// message. The second comes from MS1 quantitation or is
										// the generic message.
										if (!document.ProjectManager.LoadedSearch.QuantitationResults.MsParserQuantitationResults.isValid())
										{
											PurifierGUISettings.PurifierApplication.ReportError(
												document.ProjectManager.LoadedSearch.QuantitationResults.MsParserQuantitationResults.
												getLastErrorString());
										}
										else
										{
											PurifierGUISettings.PurifierApplication.ReportError(ErrorMessagesGUI.ERR_QUANT_XML_EXPORT_FAILED);
										}

										//  Raise up error from ms1 quantitation data if any also.
										if (document.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
										{
											if (!document.ProjectManager.LoadedSearch.Ms1Quantitation.isValid())
											{
												PurifierGUISettings.PurifierApplication.ReportError(
													document.ProjectManager.LoadedSearch.Ms1Quantitation.getLastErrorString());
											}
											else
											{
												PurifierGUISettings.PurifierApplication.ReportError(ErrorMessagesGUI.ERR_QUANT_XML_EXPORT_FAILED);
											}
										}
										else
										{
											PurifierGUISettings.PurifierApplication.ReportError(ErrorMessagesGUI.ERR_QUANT_XML_EXPORT_FAILED);
										}
									}
								}
							}
						}
					}
				}
				finally
				{
					PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
				}
			}
		}

		/// <summary>
		/// Runs synchronously despite its name. It polls the quantitation results' progress info
		/// every 100 ms until the export thread finishes, and shows the running subtask in its own
		/// progress dialog.
		/// </summary>
		private static void awaitXMLExportCompletedAsync(GUIProjectDocument document, RunOnThread<QuantitationData.XmlExportResponse_e> exportResult)
		{
			// don't use the purifier application progress dialog it restricts the maximum progress that we can display.

			ms_progress_info msQuantProgressInfo = document.ProjectManager.LoadedSearch.QuantitationResults.MsParserQuantitationResults.getProgressInfo();
			// A blank title, or the generic old MS1 description, is replaced with the export help
			// title.
			string title = msQuantProgressInfo.getDescription();
			// Old ms1 quantitation had an inconclusive description
			if (title.IsNullOrWhiteSpace() || title.EqualsIgnoreCase("load ms1 quantitation"))
			{
				title = Purifier.IDH_EXPORT_QUANT_XML;
			}
			using (PurifierProgressWrapper progress = new PurifierProgressWrapper(msQuantProgressInfo.getNumberOfSubtasks(), title, true, true))
			{
				while (!exportResult.IsFinished)
				{
					if (msQuantProgressInfo != null && msQuantProgressInfo.getNumberOfSubtasks() > 0)
					{
						// the subtasks are inconclusive in progress dialog because the subtask indicator doesn't visibly move until completion.
						// so show the progress message from the current subtask.
						ms_progress_info subTask = null;
						int completedSubTasks = 0;
						// Subtasks are numbered from 1. The scan stops at the first running
						// subtask and counts the finished, unspecified or cancelled ones before it
						// as complete.
						for (int i = 1; i <= msQuantProgressInfo.getNumberOfSubtasks() && subTask == null; i++)
						{
							// report on the current task.
							if (msQuantProgressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.STATUS_RUNNING)
							{
								subTask = msQuantProgressInfo.getSubtaskProgress(i);
							}
							else
							{
								if (msQuantProgressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.STATUS_FINISHED ||
										msQuantProgressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.STATUS_UNSPECIFIED ||
										msQuantProgressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.STATUS_CANCELLED)
								{
									completedSubTasks++;
								}
							}
						}
						// When no subtask is running, this poll makes no update.
						if (subTask != null)
						{
							// For example, with 4 subtasks where two are complete and the third is
							// at 30 of 60, the bar shows 50% for the subtask and 100/4 × 2 = 50%
							// overall.
							double percent = ((double)subTask.getProgress() / subTask.getTotal()) * 100;
							// we don't need long precision here because this is a percent calculation
							short overallPercent = (short)((100.0 / msQuantProgressInfo.getNumberOfSubtasks()) * completedSubTasks);
							progress.UpdateProgress(1, (short)percent, overallPercent, false, subTask.getDescription(), ProgressStatus.RUNNING);

							// Cancelling only calls setBreak on the progress info; the loop keeps
							// waiting until the export thread reports it has finished.
							if (progress.IsCancelRequested() == true)
							{
								msQuantProgressInfo.setBreak();
							}
						}
					}
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Runs on the RunOnThread worker. It unpacks parameters by position and casts
		/// parameters[1] to bool, which throws if the boolean is missing or of another type.
		/// </summary>
		private static QuantitationData.XmlExportResponse_e doExportQuantitationXML(params object[] parameters)
		{
			GUIProjectDocument document = parameters[0] as GUIProjectDocument;
			Boolean completeReport = ((bool)parameters[1]);
			string filename = parameters[2] as string;
			return document.ProjectManager.LoadedSearch.QuantitationResults.SaveXmlReport(filename, completeReport, true);
		}


		//-----------------------------------------
		//  Export Statistics report handler
		//-----------------------------------------

		private static async void exportStatsReport(GUIProjectDocument document)
		{
			// Same dialog and enable/disable flow as exportQuantitationXML, but it writes a zip
			// made by generateStatsExport on a pool thread. On failure it reports the project's
			// errors and then clears them.
			using (new ApplicationBusyLock())
			{
				PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
				try
				{
					if (document != null && document.ProjectManager.LoadedSearch != null &&
						document.ProjectManager.LoadedSearch.QuantitationResults != null &&
						document.ProjectManager.LoadedSearch.QuantitationResults.Loaded)

					{
						// The default file name is the project name with ".rov" changed to ".zip",
						// following the same Replace rule as the XML export.
						SaveFileDialog saveDlg = new SaveFileDialog();
						saveDlg.Filter = Purifier.IDS_STATS_EXPORT_FILEDLG_FILTER + "|" + Purifier.IDS_ALL_FILES_FILTER;
						if (document.ProjectManager.IsExistingProjectFile == true)
						{
							saveDlg.FileName = document.ProjectManager.ProjectFilename.Replace(".rov", ".zip");
						}
						else
						{
							saveDlg.FileName = document.GetDefaultProjectFile().Replace(".rov", ".zip");
						}
						using (WinFormsHelpHelper helper = new WinFormsHelpHelper(saveDlg, "Documents/Reference/Toolbars.htm"))
						{
							if (saveDlg.BusyShowDialog() == DialogResult.OK)
							{
								var success = await Task.Run(() => generateStatsExport(document, saveDlg.FileName));
								if (!success)
								{
									// Reports the errors that generateStatsExport added through
									// addError, then clears them so they do not carry over to
									// later operations.
									PurifierGUISettings.PurifierApplication.ReportError(document.ProjectManager, false);
									document.ProjectManager.clearAllErrors();
								}
							}
						}
					}
				}
				finally
				{
					PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
				}
			}
		}

		/// <summary>
		/// Produces four export files, moves them under fixed names into a StatsExport folder in
		/// the project cache directory, zips that folder to filename and deletes the folder. It
		/// returns false if generation fails or any file step throws.
		/// </summary>
		private static bool generateStatsExport(GUIProjectDocument document, string filename)
		{
			string subsetFile;
			string matchFile;
			string peptideFile;
			string proteinFile;

			// When generation fails, false is returned straight away and no folder is created or
			// deleted.
			bool success = StatisticsExport.GenerateStatisticsExport(out subsetFile, out matchFile, out peptideFile, out proteinFile,
																															 document.ProjectManager, document.LoadedSearch);

			if (success)
			{
				// Path, Directory and File here are the AlphaFS types from the using list, because
				// System.IO is not imported; ZipFile is named in full.
				string exportDir = Path.Combine(document.ProjectManager.CacheFileDirectory, "StatsExport");
				try
				{
					// Cope with issues whereby subfolders have been deleted or renamed.
					if (!Directory.Exists(exportDir) || !FileUtils.HaveWriteAccessToFolder(exportDir))
					{
						// The folder is created when it is missing or not writable, so the moves
						// below have a place to go.
						FileUtils.CreateDirectory(exportDir);
					}
					if (File.Exists(subsetFile))
					{
						// Each generated file is moved only if it exists, so a missing one just
						// leaves its entry out of the zip.
						File.Move(subsetFile, Path.Combine(exportDir, @"Grouping_Proteins.txt"));
					}
					if (File.Exists(matchFile))
					{
						File.Move(matchFile, Path.Combine(exportDir, @"Matches.txt"));
					}
					if (File.Exists(peptideFile))
					{
						File.Move(peptideFile, Path.Combine(exportDir, @"Peptides.txt"));
					}
					if (File.Exists(proteinFile))
					{
						File.Move(proteinFile, Path.Combine(exportDir, @"Proteins.txt"));
					}

					// An existing target is deleted first, because CreateFromDirectory does not
					// overwrite an existing zip.
					if (File.Exists(filename))
					{
						File.Delete(filename);
					}

					System.IO.Compression.ZipFile.CreateFromDirectory(exportDir, filename);
				}
				catch (Exception ex)
				{
					// The exception becomes a project error with its own code and message, which
					// exportStatsReport then reports.
					PurifierApiInternalException purEx = ex.ToPurifierException();
					PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
					success = false;
					document.ProjectManager.addError(purEx.ErrorCode, purEx.Message);
				}
				finally
				{
					// The folder is removed recursively after both success and failure, so each
					// export starts from an empty folder.
					Directory.Delete(exportDir, true);
				}
			}

			return success;
		}



		//==================   DPP Perfect Peak delegates and helper functions ============

		private static Tuple<List<PurifierXYTrace>, IPeakListCollection2>
			average_GetDPP_PerfectPeak(MS1QuantMatch match, ISpectrumSource spectrum)
		{
			// DPP for the average protocol. An unidentified component returns no trace. When
			// charge-state data and a non-empty perfect-observed matrix exist, the modelled trace
			// is tried first. Otherwise the distiller fits the DPP m/z range once and returns the
			// fitted peak, or a flat zero trace, together with the peak list collection.
			List<PurifierXYTrace> traces = new List<PurifierXYTrace>();
			ISpectrum oneSpectrum = spectrum.ToSpectrum().MdroSpectrum;
			// The component is looked up with an empty name; a null result would throw here.
			if (!match.QuantMatch.getComponent(string.Empty).isComponentIdentified())
			{
				// nothing selected: don't return a spectrum
				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
			}

			// A modelled result with no traces, for example when its m/z window falls outside the
			// spectrum, falls through to distiller peak detection.
			if (match.QuantMatch.getChargeStateData() != null && match.QuantMatch.getPerfectObservedMatrix().GetRows() > 0)
			{
				// the chargestatedata has been loaded
				Tuple<List<PurifierXYTrace>, IPeakListCollection2> result = calculatePerfectPeakTraceDPP(match, spectrum);

				if (result.Item1.Count > 0)
				{
					return result;
				}
			}


			// The baseline method is read from the registry as an integer and cast to the enum,
			// defaulting to 0 when the value is absent.
			mdroBaselineSubtract_e baselineSubtractMethod =
								(mdroBaselineSubtract_e)RegistryHelper.ReadInt("Settings", "QuantDebugBaseLineSubtract",
								0);

			double minMZ, maxMZ, searchMz;
			// When CalcDPPRange returns false, an empty trace list with a null collection is
			// returned.
			if (match.CalcDPPRange(out minMZ, out maxMZ, out searchMz))
			{
				// setup different dpp processing for when we retrieve the spectrum for xic
				IProcessingOptions originalProcessingOptions = match.Search.ProjectManager.Distiller.ProcessingOptions;
				// A copy is changed so that the project's own options object stays untouched and
				// can be put back below.
				IProcessingOptions2 dppprocessingOptions = (originalProcessingOptions as IProcessingOptions3).Copy();
				IPeakSelectionOptions2 dppPeakSelection = ((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS);
				QuantMatchComponent selectedComponent = match.LightComponent;
				int maxIterations = 10;

				dppPeakSelection.SetFilteringPeakMZRange(minMZ, maxMZ);
				dppPeakSelection.MaxIterations = maxIterations;
				dppPeakSelection.BaselineSubtractMethod = baselineSubtractMethod;

				dppPeakSelection.IsotopeEnvelopeMode = mdroIsotopeEnvelope_e.mdroIsotopeEnvelopeAveragine;
				dppPeakSelection.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodIsotope;
				dppPeakSelection.FilteringMinSNRatio = 0.1;
				dppPeakSelection.FilteringThreshold = 0.1;
				IMSProcessingOptions2 disMsOptions = dppprocessingOptions.MS as IMSProcessingOptions2;
				disMsOptions.AlwaysUncentroid = true;
				// The charge range is narrowed to the match's single charge state.
				disMsOptions.SetPeakChargeRange((short)(match.QuantMatch.getChargeState()), (short)(match.QuantMatch.getChargeState()));

				// RetainFitData must be on while detection runs, or the peaks would lack the
				// FitTrace used to build the trace.
				IDistillerFeatures2 dppFeatures = new DistillerFeatures();
				dppFeatures.RetainFitData = true;
				//  Get full data on distiller fit precursors
				match.Search.ProjectManager.Distiller.Features = dppFeatures;
				match.Search.ProjectManager.Distiller.ProcessingOptions = dppprocessingOptions;
				// Detection runs with the temporary options and features on the shared Distiller.
				// It blocks the calling thread until the peak lists leave the waiting state.
				IPeakListCollection2 peakListCollection = doSppDppPeakDetection(
					 (oneSpectrum as ISpectrum3).Scans, match.Search.ProjectManager.Distiller);
				// Peak list collections are indexed from 1.
				IPeak peak = null;
				if (peakListCollection != null && peakListCollection.Count > 0)
				{
					// The largest peak near the light component's calculated m/z at this charge,
					// within the search tolerance, is chosen.
					peak = peakListCollection[1].Peaks.GetLargest(selectedComponent.MzCalc,
					 match.QuantMatch.getChargeState(), match.GetSearchTolMZ());
				}

			//----------------------------------------------------------------------------------
			// where the peaks are fitted, use the fit so we provide a smoother area,
			// and the actual calculated area.
			//----------------------------------------------------------------------------------

			if (peak != null)
			{
				PurifierXYTrace xyTrace = new PurifierXYTrace();
				// The average protocol extends the fit trace by twice the peak width; the
				// replicate and precursor paths use the mean of the maximum and expected widths
				// instead.
				xyTrace.Init((peak as IPeak3).FitTrace.ToEnumerable(peak.Width * 2), 0, false);
				traces.Add(xyTrace);
			}
			else
			{
				// no peak found: return a flat trace over the m/z range
				PurifierXYTrace xyTrace = new PurifierXYTrace();
				// A flat fallback of 100 points starting at minMZ. For example, a range of 500–502
				// gives a step of 0.02 and points from 500.00 to 501.98, all at zero.
				int size = 100;
				xyTrace.Init(size);
				double step = (maxMZ - minMZ) / size;
				double mz = minMZ;
				for (int i = 0; i < size; i++)
				{
					xyTrace.SetXY(i, mz, 0);
					mz += step;
				}

				traces.Add(xyTrace);
			}

				// restore the original settings
				match.Search.ProjectManager.Distiller.ProcessingOptions = originalProcessingOptions;
				// Features is not put back to its earlier object; the same DPP features object is
				// reassigned with RetainFitData turned off.
				dppFeatures.RetainFitData = false;
				match.Search.ProjectManager.Distiller.Features = dppFeatures;

				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, peakListCollection);
			}

			return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
		}


		private static Tuple<List<PurifierXYTrace>, IPeakListCollection2>
			replicate_GetDPP_PerfectPeak(MS1QuantMatch match, ISpectrumSource spectrum)
		{
			// DPP for the replicate protocol. Unlike the average path, it tries the modelled trace
			// before any identification check. It also applies the match's ion-mobility range when
			// the quantitation method supports ion-mobility filtering.
			if (match.QuantMatch.getChargeStateData() != null && match.QuantMatch.getPerfectObservedMatrix().GetRows() > 0)
			{
				// the matrix has been loaded
				Tuple<List<PurifierXYTrace>, IPeakListCollection2> result = calculatePerfectPeakTraceDPP(match, spectrum);

				if (result.Item1.Count > 0)
				{
					return result;
				}
			}

			// The spectrum is converted only when the modelled trace is missing or empty.
			ISpectrum oneSpectrum = spectrum.ToSpectrum().MdroSpectrum;
			List<PurifierXYTrace> traces = new List<PurifierXYTrace>();

			
			mdroBaselineSubtract_e baselineSubtractMethod =
								(mdroBaselineSubtract_e)RegistryHelper.ReadInt("Settings", "QuantDebugBaseLineSubtract",
								0);
			
			double minMZ, maxMZ, searchMz;
			if (match.CalcDPPRange(out minMZ, out maxMZ, out searchMz))
			{
				IProcessingOptions originalProcessingOptions = match.Search.ProjectManager.Distiller.ProcessingOptions;
				IProcessingOptions2 dppprocessingOptions = (originalProcessingOptions as IProcessingOptions3).Copy();

				IPeakSelectionOptions2 dppPeakSelection = ((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS);

				QuantMatchComponent selectedComponent = match.LightComponent;
				int maxIterations = 10;

				//  Set up filtering
				dppPeakSelection.SetFilteringPeakMZRange(minMZ, maxMZ);
				dppPeakSelection.MaxIterations = maxIterations;
				dppPeakSelection.BaselineSubtractMethod = baselineSubtractMethod;
				dppPeakSelection.IsotopeEnvelopeMode = mdroIsotopeEnvelope_e.mdroIsotopeEnvelopeAveragine;
				dppPeakSelection.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodIsotope;
				dppPeakSelection.FilteringMinSNRatio = 0.1;
				dppPeakSelection.FilteringThreshold = 0.1;

				IMSProcessingOptions3 disMsOptions = (dppprocessingOptions.MS as IMSProcessingOptions3);
				disMsOptions.AlwaysUncentroid = true;
				disMsOptions.SetPeakChargeRange((short)(match.QuantMatch.getChargeState()), (short)(match.QuantMatch.getChargeState()));

				IDistillerFeatures2 dppFeatures = new DistillerFeatures();
				dppFeatures.RetainFitData = true;

				double? sMin = null;
				double? sMax = null;
				// The ion-mobility range is applied only when the match has one and the method is
				// compatible; otherwise the whole mobility range is used.
				if (match.TryGetIonMobilityFilteringRange(out sMin, out sMax)
					&& match.Search.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering())
				{
					disMsOptions.SetSpectrumIonMobilityRange(sMin.Value, sMax.Value);
				}

				//  Get full data on distiller fit precursors
				match.Search.ProjectManager.Distiller.Features = dppFeatures;
				match.Search.ProjectManager.Distiller.ProcessingOptions = dppprocessingOptions;

				IPeakListCollection2 peakListCollection = doSppDppPeakDetection(
					 (oneSpectrum as ISpectrum3).Scans, match.Search.ProjectManager.Distiller);

				IPeak peak = null;
				if (peakListCollection != null && peakListCollection.Count > 0)
				{
					peak = peakListCollection[1].Peaks.GetLargest(selectedComponent.MzCalc,
					 match.QuantMatch.getChargeState(), match.GetSearchTolMZ());
				}

				if (peak != null)
				{
					// The fit trace is extended by the mean of the maximum and expected peak
					// widths from the DPP options.
					PurifierXYTrace xyTrace = new PurifierXYTrace();
					// for centroided peaks count the maxwidth too.
					xyTrace.Init((peak as IPeak3).FitTrace.ToEnumerable(((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.MaxPeakWidth +
																															 (dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.ExpectedPeakWidth) / 2),
											 0, false);
					traces.Add(xyTrace);
				}
				else
				{
					// no peak found: return a flat trace over the m/z range
					PurifierXYTrace xyTrace = new PurifierXYTrace();
					int size = 100;
					xyTrace.Init(size);
					double step = (maxMZ - minMZ) / size;
					double mz = minMZ;
					for (int i = 0; i < size; i++)
					{
						xyTrace.SetXY(i, mz, 0);
						mz += step;
					}

					traces.Add(xyTrace);
				}

				// restore the original settings
				match.Search.ProjectManager.Distiller.ProcessingOptions = originalProcessingOptions;
				dppFeatures.RetainFitData = false;
				match.Search.ProjectManager.Distiller.Features = dppFeatures;

				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, peakListCollection);
			}

			return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
		}

		private static Tuple<List<PurifierXYTrace>, IPeakListCollection2>
			calculatePerfectPeakTraceDPP(MS1QuantMatch match, ISpectrumSource spectrum)
		{
			// Builds a modelled profile as a sum of Gaussians. There is one Gaussian per leading
			// non-zero entry of the perfect-observed matrix, centred at its calculated m/z plus an
			// alignment shift and scaled by its matrix value times the total bucket area of the
			// spectrum's scans. It always returns a null peak list collection; exceptions while
			// building the profile are reported and the traces made so far are returned.
			ISpectrum oneSpectrum = spectrum.ToSpectrum().MdroSpectrum;
			List<PurifierXYTrace> traces = new List<PurifierXYTrace>();

			// the adjust by flux algorithm uses the area measurements so it just needs to
			// calculate / approximate the shape of the peaks based on a simple model of a peak.
			// i.e. use a gaussian model based on three parameters: right shifted vector of m/z
			// expected position(s), the error in the position and the spread of the error for
			// each observation. The magnitude of the model peak is just the sum of the area
			// measurements from the peaklists.

			if (match.QuantMatch.getPerfectObservedMatrix().GetRows() == 0)
			{
				//  Quant match is probably from a results merge.  It does not contain Perfect Peak information
				//  because the peaklists are not copied in when merging search results.
				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
			}
			// comps may be replaced below by data from the sub-search's replicate results; the
			// matrix itself always comes from the consolidated match.
			ms_ms1quant_charge_state comps = match.QuantMatch.getChargeStateData();
			ms_matrix mtx = match.QuantMatch.getPerfectObservedMatrix();
			int? projectId = match.Search.ProjectManager.GetActiveProjectIndex();
			// Reloading happens only for replicate methods, an active project index above 1, and
			// charge-state data that reports itself as from before the 2.8.2 replicate layout.
			if (match.Search.QuantitationMethod.IsReplicate() && projectId.HasValue && projectId.Value > 1 &&
					comps.IsReplicateFromBefore2Point8Point2(match.Search) == true)
			{
				// need to load the matrix from the unconsolidated file.
				WFHLongWaitHelper helper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication);
				ms_ms1quantitation mms1q = null;
				try
				{
					// Disposing the helper in finally ends the wait display even if the lookup
					// throws.
					if (match.Search.ProjectManager.Multiproject.GetSubSearchReplicateQuantitationResults(projectId.Value, out mms1q) == true)
					{
						// relies on the match.Id being the same between ms1quant and ms1quantreplicate
						// this may not be the case when unrelated search results are merged.
						ms_peptide_quant_key mp = new ms_peptide_quant_key(match.Id.ToInt());
						ms_ms1quant_match qmatch = mms1q.getMatch(mp);

						// ensure that this quantified match matches the peptide in question. 
						if (qmatch == null || qmatch.getPeptideString() != match.QuantMatch.getPeptideString()
								|| qmatch.getChargeState() != match.QuantMatch.getChargeState() || qmatch.getLabelFreeVarMods() != match.QuantMatch.getLabelFreeVarMods())
						{
							// Otherwise the matches are searched in order from 1, and the first
							// one that agrees on all three fields is taken.
							for (int imatch = 1; imatch <= mms1q.getNumMatches(); imatch++)
							{
								ms_ms1quant_match m = mms1q.getMatch(imatch);

								if (m.getPeptideString() == match.QuantMatch.getPeptideString() && m.getChargeState() == match.QuantMatch.getChargeState()
										&& m.getLabelFreeVarMods() == match.QuantMatch.getLabelFreeVarMods())
								{
									qmatch = m;
									break;
								}
							}
						}
						// If nothing matched, qmatch is null here and the consolidated data is kept.
						if (qmatch != null)
						{
							comps = qmatch.getChargeStateData();
						}
				  }
				}
				finally
				{
					helper.Dispose();
				}
			}

			int chargeState = match.QuantMatch.getChargeState();
			// ToDictionary throws if two buckets share a ScanId, so bucket scan ids must be
			// unique.
			Dictionary<uint, double> bucketAreas = comps.GetBuckets(projectId).Select(bucket => bucket).ToDictionary(x => x.ScanId, y => y.Area);

			quasanix.purifier_api.Spectrum profileSpectrum = new quasanix.purifier_api.Spectrum(spectrum.ToSpectrum().MdroSpectrum);

			int maxNumberOfThreads = PurifierApiEnvironment.MaxThreads;
			if (maxNumberOfThreads == -1)
			{
				maxNumberOfThreads = Environment.ProcessorCount;
			}

			profileSpectrum.Init(false, 1, maxNumberOfThreads);

			// Only scans that have a bucket add to the total. Scans without one log a warning and
			// add nothing, so a spectrum with no matching buckets gives a total of zero and an
			// all-flat profile.
			double totalAimArea = 0;
			for (int scanIndex = 1; scanIndex <= ((ISpectrum2)oneSpectrum).Scans.Count; scanIndex++)
			{
				uint scanId = (uint)((ISpectrum2)oneSpectrum).Scans[scanIndex].Id;
				if (bucketAreas.ContainsKey(scanId))
				{
					totalAimArea += bucketAreas[scanId];
					if (PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG_LVL,
																																						 ms_loggingmonitor.Source_e.GUI))
					{
						PurifierGUISettings.PurifierApplication.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.DEBUG_LVL,
																															ms_loggingmonitor.Source_e.PURIFIER,
																															ErrorCodes_e.MSMS_QUANT_DEBUG,
																															"DPP profile area=" + totalAimArea + " scanId=" + scanId);
					}
				}
				else
				{
					PurifierGUISettings.PurifierApplication.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.WARNING_LVL,
																														ms_loggingmonitor.Source_e.PURIFIER, ErrorCodes_e.MSMS_QUANT_FAILURE,
																														"No bucket area found for scanId=" + scanId);
				}
			}

			vectord mz = (comps.getCalcMz());
			double alignment = comps.getMaxAlignment();
			double minIntensity = 0;
			double rangeStartMz, rangeEndMz;
			comps.GetMZRange(out rangeStartMz, out rangeEndMz);
			// This first call only fills minIntensity, which later becomes the profile's base
			// level; the point count it returns is discarded.
			profileSpectrum.CalcNumPointsFindMinIntensity(rangeStartMz, rangeEndMz, out minIntensity);
			double totalAlignment = alignment;

			double minMz = oneSpectrum.XMin;
			double maxMz = oneSpectrum.XMax;

			//index to start on the AMT match
			int idxStart = 0;
			int index = idxStart;

			List<double> perfectPeakMatrix = new List<double>();
			// Collect the leading run of non-zero first-column values; the first zero row ends the
			// run, so entries after a gap are never modelled here. The loop's final index is kept,
			// and mz[index - 1] later marks the last modelled position, so a matrix whose first row
			// is zero returns early below.
			for (; index < mtx.GetRows() &&
							mtx.Get((uint)(index), 0) != 0; index++)
			{
				perfectPeakMatrix.Add(mtx.Get((uint)(index), 0));
			}

			if (perfectPeakMatrix.Count == 0)
			{
				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
			}

			// The corrected SPP width divided by 2.35 is used as the Gaussian sigma throughout the
			// profile.
			double corrSPPwidth = comps.getCorrectedSPPwidth() / 2.35;
			double maxTol = 5;

			List<double> ppmUpdates = new List<double>();

			double lower, upper, mz2;
			// When a DPP range can be computed, the distiller fit is used to refine the alignment
			// per position. Without a range or a fitted peak, totalAlignment stays at the charge
			// state's maximum alignment.
			if (match.CalcDPPRange(out lower, out upper, out mz2))
			{
				mdroBaselineSubtract_e baselineSubtractMethod =
								(mdroBaselineSubtract_e)RegistryHelper.ReadInt("Settings", "QuantDebugBaseLineSubtract",
								0);
				IProcessingOptions originalProcessingOptions = match.Search.ProjectManager.Distiller.ProcessingOptions;
				IProcessingOptions2 dppprocessingOptions = (originalProcessingOptions as IProcessingOptions3).Copy();

				IPeakSelectionOptions2 dppPeakSelection = ((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS);
				QuantMatchComponent selectedComponent = match.LightComponent;
				int maxIterations = 10;

				//  Set up filtering
				dppPeakSelection.SetFilteringPeakMZRange(lower, upper);
				dppPeakSelection.MaxIterations = maxIterations;
				dppPeakSelection.BaselineSubtractMethod = baselineSubtractMethod;
				dppPeakSelection.IsotopeEnvelopeMode = mdroIsotopeEnvelope_e.mdroIsotopeEnvelopeAveragine;
				dppPeakSelection.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodIsotope;
				dppPeakSelection.FilteringMinSNRatio = 0.1;
				dppPeakSelection.FilteringThreshold = 0.1;
				IMSProcessingOptions3 disMsOptions = dppprocessingOptions.MS as IMSProcessingOptions3;
				disMsOptions.AlwaysUncentroid = true;
				disMsOptions.SetPeakChargeRange((short)(match.QuantMatch.getChargeState()), (short)(match.QuantMatch.getChargeState()));
				double? sMin = null;
				double? sMax = null;
				// Unlike the replicate DPP path, the ion-mobility range is applied here without
				// checking the method's compatibility.
				if (match.TryGetIonMobilityFilteringRange(out sMin, out sMax))
				{
					disMsOptions.SetSpectrumIonMobilityRange(sMin.Value, sMax.Value);
				}

				IDistillerFeatures2 dppFeatures = new DistillerFeatures();
				dppFeatures.RetainFitData = true;
				//  Get full data on distiller fit precursors
				match.Search.ProjectManager.Distiller.Features = dppFeatures;
				match.Search.ProjectManager.Distiller.ProcessingOptions = dppprocessingOptions;
				IPeakListCollection2 peakListCollection = doSppDppPeakDetection(
					 (oneSpectrum as ISpectrum3).Scans, match.Search.ProjectManager.Distiller);
				IPeak peak = null;
				if (peakListCollection != null && peakListCollection.Count > 0)
				{
					peak = peakListCollection[1].Peaks.GetLargest(
					 selectedComponent.MzCalc, match.QuantMatch.getChargeState(), match.GetSearchTolMZ());
				}

				if (peak != null)
				{
					PurifierXYTrace xyTrace = new PurifierXYTrace();
					xyTrace.Init((peak as IPeak3).FitTrace.ToEnumerable(((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.MaxPeakWidth +
																															 (dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.ExpectedPeakWidth) / 2),
												0, false);

					List<double> elutionFitMaxMz = new List<double>();
					// Interior points only, so each candidate has a neighbour on both sides; a
					// trace shorter than three points finds no maxima.
					for (int i = 1; i < xyTrace.Count - 1; i++)
					{
						double x1 = 0, y1 = 0, x2 = 0, y2 = 0, x3 = 0, y3 = 0;
						xyTrace.GetXY(i - 1, out x1, out y1);
						xyTrace.GetXY(i, out x2, out y2);
						xyTrace.GetXY(i + 1, out x3, out y3);

						// local maxima
						if (y2 > y1 && y2 > y3)
						{
							// first derivative analysis
							double gradient1 = Math.Abs(y2 - y1) / (x2 - x1);
							double gradient2 = Math.Abs(y3 - y2) / (x3 - x2);
							// Compares the slopes on either side of a local maximum. For example,
							// with spacing 0.01, y = 10, 20, 0 gives slopes 1000 and 2000 and a
							// ratio of 2, so the peak x is kept as it is.
							double ratio = Math.Max(gradient1, gradient2) / Math.Min(gradient1, gradient2);
							if (ratio >= 6)
							{
								// With a ratio of 6 or more, the maximum is moved halfway towards
								// the neighbour on the shallower side. For example, y = 19, 20, 0
								// gives slopes 100 and 2000, so the midpoint of x1 and x2 is used.
								double mzBigGradientChange = gradient1 < gradient2 ? x1 : x3;
								// take average for mz if big gradient change
								elutionFitMaxMz.Add((x2 + mzBigGradientChange) / 2);
							}
							else
							{
								elutionFitMaxMz.Add(x2);
							}
						}
					}

					// make sure same size array
					int index2 = 0;
					// Maxima are paired in order with the modelled positions. A maximum within the
					// search tolerance of mz[i] records its shift and moves on; otherwise zero is
					// recorded for that position, so the list has one entry per modelled position.
					for (int i = idxStart; i < perfectPeakMatrix.Count; i++)
					{
						double searchTol = match.GetSearchTolMZ();
						if (index2 < elutionFitMaxMz.Count && Math.Abs(elutionFitMaxMz[index2] - mz[i]) <= searchTol)
						{
							// at a local max appropriate mz shift found from fit which should
							// mean better match to experimental profile
							ppmUpdates.Add(elutionFitMaxMz[index2] - mz[i]);
							index2++;
						}
						else
						{
							ppmUpdates.Add(0);
						}
					}

					// average the total mz shift
					List<double> temp2 = new List<double>(ppmUpdates.Where(m => m != 0));
					// The alignment becomes the mean of the non-zero shifts, measured in m/z
					// despite the list's name. It is zero when no maximum paired, which replaces
					// the charge state's maximum alignment.
					totalAlignment = temp2.Count > 0 ? temp2.Average() : 0;

					// Unpaired positions take the mean shift, so every position is moved even when
					// only some peaks were resolved.
					if (totalAlignment != 0)
					{
						for (int i = 0; i < ppmUpdates.Count; i++)
						{
							// generic update is average, otherwise take value from local max.
							if (ppmUpdates[i] == 0)
							{
								ppmUpdates[i] = totalAlignment;
							}
						}
					}
				}
				// Restored only when a range was computed, because only then were the options
				// swapped.
				match.Search.ProjectManager.Distiller.ProcessingOptions = originalProcessingOptions;
				dppFeatures.RetainFitData = false;
				match.Search.ProjectManager.Distiller.Features = dppFeatures;
			}

			// The window spans six sigmas beyond the first and last modelled positions. For
			// example, with sigma 0.01 it extends 0.06 m/z on each side.
			double startMz = mz[idxStart] + totalAlignment - (maxTol + 1) * corrSPPwidth;
			double endMz = mz[index - 1] + totalAlignment + (maxTol + 1) * corrSPPwidth;

			try
			{
				// The upper end is clipped to the spectrum, but a lower end below the spectrum's
				// start drops the whole trace at the next test.
				if (endMz > maxMz)
				{
					endMz = maxMz;
				}

				if (startMz >= minMz && endMz <= maxMz)
				{
					double mzRange = endMz - startMz;
					double retTime = 0;
					// The point count from the spectrum over this window is doubled, and the
					// returned intensity value is not used.
					int numPoints = profileSpectrum.CalcNumPointsFindMinIntensity(startMz, endMz, out retTime);
					numPoints = numPoints * 2;

					// calculate a number of bins based on the m/z range to give acceptable resolution.
					// round down to nearest int
					if (numPoints / mzRange / Math.Abs(chargeState) < 10000)
					{
						// Below 10000 points per m/z per charge, the count is raised to 10000 per
						// m/z. For example, a 3 m/z window at charge 2 with 1000 points gives
						// about 167, so the count becomes 30000 and the bins are 0.0001 wide.
						numPoints = (int)(mzRange * 10000);
					}

					double binWidth = mzRange / numPoints;
					List<double> profileFiltered = new List<double>();

					// Every bin starts at the minimum intensity found earlier, so the Gaussians
					// sit on that floor rather than on zero.
					profileFiltered.Resize(numPoints, minIntensity);

					double pi = 3.1415926535;
					// The Gaussian normalising factor 1/√(2πσ²) means each position adds about
					// |matrix value| × total area once summed over its bins.
					double area = 1 / Math.Sqrt(2 * pi * corrSPPwidth * corrSPPwidth);
					int scanIndex = 0;
					// i.e. Profile_i = Sum{j = 1: Nc} Ampldj  * Gaussian{ x = Profile_i;
					//       alignment is correct; retention time is correct, sigma = corrSPPWidth )
					for (int i = idxStart; i < perfectPeakMatrix.Count; i++)
					{
						// The matrix value is read again for this row instead of from
						// perfectPeakMatrix, and its absolute value is taken.
						double percentArea = Math.Abs(match.QuantMatch.getPerfectObservedMatrix().Get((uint)(i), 0)) * totalAimArea;

						if (PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG_LVL,
																																							 ms_loggingmonitor.Source_e.GUI))
						{
							PurifierGUISettings.PurifierApplication.LogMessage("Percent=" +
																															 match.QuantMatch.getPerfectObservedMatrix().Get((uint)i, 0) +
																															 " reg_area=" + totalAimArea,
																															 ms_loggingmonitor.Level_e.DEBUG_LVL);
						}
						// we may have a mz update for this at this index, or not.
						double mzostart = mz[i] + (scanIndex < ppmUpdates.Count && ppmUpdates[scanIndex] != 0 ? ppmUpdates[scanIndex] :
																																																	totalAlignment);

						// Each Gaussian is drawn over ±5 sigma around its centre, clipped to the
						// window.
						double start = Math.Max(mzostart - maxTol * corrSPPwidth, startMz);
						double end = Math.Min(mzostart + maxTol * corrSPPwidth, endMz);
						// Bin indices are truncated towards zero. For example, start − startMz =
						// 0.00057 with bins 0.0001 wide gives bin 5.
						int start2 = (int)((start - startMz) / binWidth);
						int end2 = (int)((end - startMz) / binWidth);
						int idx = start2;
						for (int z = idx; z <= end2; z++)
						{
							double x = startMz + z * binWidth;
							double au = area * percentArea * Math.Exp(-0.5 * ((mzostart - x) / corrSPPwidth) *
																												 ((mzostart - x) / corrSPPwidth));

							// The list grows with zero bins if a centre reaches past the last one,
							// but only numPoints values are written to the trace below.
							if (z >= profileFiltered.Count)
							{
								profileFiltered.Resize(z + 1, 0);
							}

							profileFiltered[z] = profileFiltered[z] + au;
						}

						scanIndex = scanIndex + 1;
					}

					PurifierXYTrace perfectPeakTrace = new PurifierXYTrace();

					perfectPeakTrace.Init(numPoints);
					double xVal = startMz;

					for (int i = 0; i < numPoints; i++)
					{
						perfectPeakTrace.SetXY(i, xVal, profileFiltered[i]);

						// increment by step size.
						xVal += binWidth;
					}

					traces.Add(perfectPeakTrace);
				}
			}
			catch (Exception e)
			{
				// catch arithmetic or index out of bounds exceptions because they shouldn't occur
				GUIUtils.ReportException(e, ms_loggingmonitor.Source_e.PURIFIER);
			}

			// The modelled path never returns detected peak lists, only traces.
			return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
		}

		private static Tuple<List<PurifierXYTrace>, IPeakListCollection2>
			precursor_GetDPP_PerfectPeak(MS1QuantMatch match, ISpectrumSource spectrum)
		{

			// DPP for the precursor protocol. Each run of consecutive non-zero matrix rows gets
			// its own modelled trace. Holding Shift turns the alignment off. Charge states without
			// component indices fall back to per-component distiller detection.
			RunOnThread<bool> keyboardthread = null;
			if (!GUIUtils.IsUIThread)
			{
				// the UI thread blocks until this function terminates which is not correct for the keyboard state.
				keyboardthread = new RunOnThread<bool>(
					parameters => (
					(byte)Keyboard.GetKeyStates(Key.LeftShift) & 1) > 0 || ((byte)Keyboard.GetKeyStates(Key.RightShift) & 1) > 0);

				keyboardthread.Start();
			}

			ISpectrum oneSpectrum = spectrum.ToSpectrum().MdroSpectrum;

			List<PurifierXYTrace> traces = new List<PurifierXYTrace>();

			if (match.QuantMatch.getPerfectObservedMatrix().GetRows() == 0)
			{
				//  Quant match is probably from a results merge.  It does not contain Perfect Peak information
				//  because the peaklists are not copied in when merging search results.
				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
			}
			ms_ms1quant_charge_state comps = match.QuantMatch.getChargeStateData();

			// An empty component index list sends the match to doDPP_Precursor_GetDPP_PerfectPeak,
			// and the keyboard thread started above is not joined on this path.
			if (comps.getIdx2Comp().Count == 0)
			{
				// do normal DPP for not fully identified precursors.
				return doDPP_Precursor_GetDPP_PerfectPeak(match, spectrum);
			}

			int chargeState = match.QuantMatch.getChargeState();
			// A null project index is passed to GetBuckets here, unlike the consolidated path,
			// which passes the active project index.
			Dictionary<uint, double> bucketAreas = comps.GetBuckets(null).Select(bucket => bucket).ToDictionary(x => x.ScanId, y => y.Area);

			quasanix.purifier_api.Spectrum profileSpectrum = new quasanix.purifier_api.Spectrum(spectrum.ToSpectrum().MdroSpectrum);

			int maxNumberOfThreads = PurifierApiEnvironment.MaxThreads;
			if (maxNumberOfThreads == -1)
			{
				maxNumberOfThreads = Environment.ProcessorCount;
			}

			profileSpectrum.Init(false, 1, maxNumberOfThreads);

			double totalAimArea = 0;
			for (int scanIndex = 1; scanIndex <= ((ISpectrum2)oneSpectrum).Scans.Count; scanIndex++)
			{
				uint scanId = (uint)((ISpectrum2)oneSpectrum).Scans[scanIndex].Id;
				if (bucketAreas.ContainsKey(scanId))
				{
					totalAimArea += bucketAreas[scanId];
					if (PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG_LVL,
																																						 ms_loggingmonitor.Source_e.GUI))
					{
						PurifierGUISettings.PurifierApplication.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.DEBUG_LVL,
																															ms_loggingmonitor.Source_e.PURIFIER,
																															ErrorCodes_e.MSMS_QUANT_DEBUG,
																															"DPP profile area=" + totalAimArea + " scanId=" + scanId);
					}
				}
				else
				{
					PurifierGUISettings.PurifierApplication.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.WARNING_LVL,
																														ms_loggingmonitor.Source_e.PURIFIER, ErrorCodes_e.MSMS_QUANT_FAILURE,
																														"No bucket area found for scanId=" + scanId);
				}
			}

			vectord mz = (comps.getCalcMz());
			double alignment = comps.getMaxAlignment();

			// holding down shift shows the profile without alignment
			if (keyboardthread != null)
			{
				// Join waits for the keyboard thread's result before the Shift state is used.
				keyboardthread.Join();
				if (keyboardthread.Result == true)
				{
					alignment = 0;
				}
			}
			else
			{
				// The & 1 test checks the KeyStates.Down bit for either Shift key.
				if ((((byte)Keyboard.GetKeyStates(Key.LeftShift) & 1) > 0) || ((byte)Keyboard.GetKeyStates(Key.RightShift) & 1) > 0)
				{
					alignment = 0;
				}
			}

			double minIntensity = 0;
			double rangeStartMz, rangeEndMz;
			comps.GetMZRange(out rangeStartMz, out rangeEndMz);
			profileSpectrum.CalcNumPointsFindMinIntensity(rangeStartMz, rangeEndMz, out minIntensity);

			double minMz = oneSpectrum.XMin;
			double maxMz = oneSpectrum.XMax;

			ms_matrix mtx = match.QuantMatch.getPerfectObservedMatrix();
			int index = 0;

			// Walks the matrix in runs. For example, a first column of [0, a, b, 0, c, 0] gives
			// runs covering rows 1–2 and row 4, and so two traces.
			while (index < comps.getIdx2Comp().Count)
			{
				// skip to the next non-zero entry
				for (; index < mtx.GetRows() && mtx.Get((uint)(index), 0) == 0; index++)
				{
				}

				// Zero rows up to the end of the matrix end the walk.
				if (index == mtx.GetRows())
				{
					break;
				}

				// The first value stored in the matrix does not have to coincide with 
				//AMT match to the first bucket due to Flux algorithm.
				int index2 = index;

				// index2 ends just past the run, so mz[index2 − 1] is the run's last modelled
				// position.
				for (; index2 < mtx.GetRows() && mtx.Get((uint)(index2), 0) != 0; index2++)
				{
				}

				double corrSPPwidth = comps.getCorrectedSPPwidth() / 2.35;
				double maxTol = 5;

				// Each run's window reaches six sigmas beyond its first and last positions; a
				// window outside the spectrum is skipped without being clipped.
				double startMz = mz[index] + alignment - (maxTol + 1) * corrSPPwidth;
				double endMz = mz[index2 - 1] + alignment + (maxTol + 1) * corrSPPwidth;

				if (startMz >= minMz && endMz <= maxMz)
				{
					double mzRange = endMz - startMz;
					double retTime = 0;
					int numPoints = profileSpectrum.CalcNumPointsFindMinIntensity(startMz, endMz, out retTime);
					numPoints = numPoints * 2;

					// calculate a number of bins based on the m/z range to give acceptable resolution.
					// round down to nearest int
					if (numPoints / mzRange / Math.Abs(chargeState) < 10000)
					{
						numPoints = (int)(mzRange * 10000);
					}

					double binWidth = mzRange / numPoints;
					List<double> profileFiltered = new List<double>();

					profileFiltered.Resize(numPoints, minIntensity);

					double pi = 3.1415926535;
					double area = 1 / Math.Sqrt(2 * pi * corrSPPwidth * corrSPPwidth);
					// i.e. Profile_i = Sum{j = 1: Nc} Ampldj  * Gaussian{ x = Profile_i;
					//       alignment is correct; retention time is correct, sigma = corrSPPWidth )
					for (int i = index; i < index2; i++)
					{
						double percentArea = Math.Abs(mtx.Get((uint)(i), 0)) * totalAimArea;

						if (PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG_LVL,
																																							 ms_loggingmonitor.Source_e.GUI))
						{
							PurifierGUISettings.PurifierApplication.LogMessage("Percent=" +
																															 mtx.Get((uint)i, 0) +
																															 " reg_area=" + totalAimArea,
																															 ms_loggingmonitor.Level_e.DEBUG_LVL);
						}
						double mzostart = mz[i] + alignment;

						double start = Math.Max(mzostart - maxTol * corrSPPwidth, startMz);
						double end = Math.Min(mzostart + maxTol * corrSPPwidth, endMz);
						int start2 = (int)((start - startMz) / binWidth);
						int end2 = (int)((end - startMz) / binWidth);
						for (int z = start2; z <= end2; z++)
						{
							double x = startMz + z * binWidth;
							double au = area * percentArea * Math.Exp(-0.5 * ((mzostart - x) / corrSPPwidth) *
																										 ((mzostart - x) / corrSPPwidth));

							profileFiltered[z] = profileFiltered[z] + au;
						}
					}

					PurifierXYTrace perfectPeakTrace = new PurifierXYTrace();

					perfectPeakTrace.Init(numPoints);
					double xVal = startMz;

					for (int i = 0; i < numPoints; i++)
					{
						perfectPeakTrace.SetXY(i, xVal, profileFiltered[i]);

						// increment by step size.
						xVal += binWidth;
					}

					traces.Add(perfectPeakTrace);
				}

				// Adding one skips the zero row that ended the run; the skip loop above passes any
				// further zeros.
				index = index2 + 1;
			}

			return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
		}

		private static Tuple<List<PurifierXYTrace>, IPeakListCollection2>
			doDPP_Precursor_GetDPP_PerfectPeak(MS1QuantMatch match, ISpectrumSource spectrum)
		{
			// Fallback used when the precursor charge state has no component indices. Each
			// component whose DPP range can be computed is fitted separately by the distiller and
			// gives one trace, fitted or flat. The peak list collections are not returned.
			ISpectrum oneSpectrum = spectrum.ToSpectrum().MdroSpectrum;

			List<PurifierXYTrace> traces = new List<PurifierXYTrace>();

			mdroBaselineSubtract_e baselineSubtractMethod =
						(mdroBaselineSubtract_e)RegistryHelper.ReadInt("Settings", "QuantDebugBaseLineSubtract",
								0);
			// A null match returns an empty list.
			if (match != null)
			{
				for (int i = 0; i < match.ComponentsCount; ++i)
				{
          QuantMatchComponent selectedComponent = match.GetComponent(i);
          double minMZ, maxMZ, searchMz;
          // The range comes from the component itself, using the match's charge state and the
          // search parameters.
          if (selectedComponent.CalcDPPRange(match.QuantMatch.getChargeState(), match.Search.SearchParams, out minMZ, out maxMZ, out searchMz))
					{
						// setup different dpp processing for when we retrieve the spectrum for xic
						IProcessingOptions originalProcessingOptions = match.Search.ProjectManager.Distiller.ProcessingOptions;
						IProcessingOptions2 dppprocessingOptions = (originalProcessingOptions as IProcessingOptions3).Copy();
						IPeakSelectionOptions2 dppPeakSelection = ((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS);

						dppPeakSelection.SetFilteringPeakMZRange(minMZ, maxMZ);
						// this value determines the number of scans we consider round the target scan. 
						dppPeakSelection.MaxIterations = 10;
						dppPeakSelection.BaselineSubtractMethod = baselineSubtractMethod;

						dppPeakSelection.IsotopeEnvelopeMode = mdroIsotopeEnvelope_e.mdroIsotopeEnvelopeAveragine;
						dppPeakSelection.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodIsotope;
						dppPeakSelection.FilteringMinSNRatio = 0.1;
						dppPeakSelection.FilteringThreshold = 0.1;
						IMSProcessingOptions3 disMsOptions = dppprocessingOptions.MS as IMSProcessingOptions3;
						disMsOptions.AlwaysUncentroid = true;
						disMsOptions.SetPeakChargeRange((short)(match.QuantMatch.getChargeState()), (short)(match.QuantMatch.getChargeState()));

						IDistillerFeatures2 dppFeatures = new DistillerFeatures();
						dppFeatures.RetainFitData = true;
						//  Get full data on distiller fit precursors
						double? sMin = null;
						double? sMax = null;
						if (match.TryGetIonMobilityFilteringRange(out sMin, out sMax) &&
							match.Search.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering())
						{
							disMsOptions.SetSpectrumIonMobilityRange(sMin.Value, sMax.Value);
						}

						match.Search.ProjectManager.Distiller.Features = dppFeatures;

						match.Search.ProjectManager.Distiller.ProcessingOptions = dppprocessingOptions;
						IPeakListCollection2 peakListCollection = doSppDppPeakDetection((oneSpectrum as ISpectrum3).Scans,
																		 match.Search.ProjectManager.Distiller);

						IPeak peak = null;
						if (peakListCollection != null && peakListCollection.Count > 0)
						{
							// The peak is looked up at the component's own m/z rather than the
							// light component's calculated m/z.
							peak = peakListCollection[1].Peaks.GetLargest(selectedComponent.Component.getMoverz(),
																			match.QuantMatch.getChargeState(),
																			match.GetSearchTolMZ());
						}

						if (peak != null)
						{
							PurifierXYTrace xyTrace = new PurifierXYTrace();
							xyTrace.Init((peak as IPeak3).FitTrace.ToEnumerable(((dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.MaxPeakWidth +
																														 (dppprocessingOptions as IProcessingOptions3).PeakSelectionMS.ExpectedPeakWidth) / 2),
													 0, false);
							traces.Add(xyTrace);
						}
						else
						{
							// no peak found: return a flat trace over the m/z range
							PurifierXYTrace xyTrace = new PurifierXYTrace();
							int size = 100;
							xyTrace.Init(size);
							double step = (maxMZ - minMZ) / size;
							double mz = minMZ;
							for (int j = 0; j < size; j++)
							{
								xyTrace.SetXY(j, mz, 0);
								mz += step;
							}

							traces.Add(xyTrace);
						}

						// restore the original settings
						match.Search.ProjectManager.Distiller.ProcessingOptions = originalProcessingOptions;
						dppFeatures.RetainFitData = false;
						match.Search.ProjectManager.Distiller.Features = dppFeatures;
					}
				}

				return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
			}

			return new Tuple<List<PurifierXYTrace>, IPeakListCollection2>(traces, null);
		}




		//==================   Spinning Peak Profile delegates and helper functions ============


		
		private static IPeakListCollection2 average_GetSPP_Peak(MS1QuantMatch match, IScanCollection2 oneScan,
																													  ref List<MassMark> markers, ref List<bool> selected)
		{
			// not available for the average algorithm
			return null;
		}


		/// <summary>
		/// Returns null rather than an empty collection, unlike precursor_GetSPP_Peak when its
		/// widths are unknown.
		/// </summary>
		private static IPeakListCollection2 replicate_GetSPP_Peak(MS1QuantMatch match, IScanCollection2 oneScan,
																													    ref List<MassMark> markers, ref List<bool> selected)
		{
			// not available for the replicate protocol
			return null;
		}

		/// <summary>
		/// SPP detection for the precursor protocol. It prepares SPP options from the project
		/// options, sets a single-peak fit over the match's padded SPP mass range with the
		/// corrected width limits, swaps them onto the Distiller, detects peaks, optionally fills
		/// markers and restores the options.
		/// </summary>
		private static IPeakListCollection2 precursor_GetSPP_Peak(MS1QuantMatch match, IScanCollection2 oneScan,
																															ref List<MassMark> markers, ref List<bool> selected)
		{
			// try to create a peak list collection that shows the distiller sees there
			// to be a peak
			IPeakListCollection2 peakList = new PeakListCollection();

			ms_ms1quant_charge_state cs =
				match.QuantMatch.getChargeStateData();
			// Equal corrected minimum and maximum widths return an empty collection, not null, and
			// leave the Distiller untouched.
			if (cs.getCorrectedMinSPPwidth() == cs.getCorrectedMaxSPPwidth())
			{
				// we don't know therefore don't show anything.
				return peakList;
			}

			mdroBaselineSubtract_e baselineSubtractMethod =
					(mdroBaselineSubtract_e)RegistryHelper.ReadInt("Settings", "QuantDebugBaseLineSubtract",
							0);

      IProcessingOptions3 pOptions =
							PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetProcessingOptions(
								match.Search.ProjectManager) as IProcessingOptions3;

			// setup a different SPP for when we retrieve the spectrum for xic
			IProcessingOptions3 sppProcessingOptions = pOptions.PrepareSPPOptions(); 

			IPeakSelectionOptions2 sppPeakSelection =
				(sppProcessingOptions.PeakSelectionMS);

			double minMZ = 0;
			double maxMZ = 0;

      // The mass range is widened by 2 m/z on each side before filtering.
      match.GetSPPMassRange(out minMZ, out maxMZ, true);
			minMZ -= 2;
			maxMZ += 2;

			IDistillerFeatures2 sppFeatures =
				new DistillerFeatures();
			sppFeatures.RetainFitData = true;

			// Features are replaced before the options, and both are reset after detection below.
			match.Search.ProjectManager.Distiller.Features = sppFeatures;
  
			sppPeakSelection.SetFilteringPeakMZRange(minMZ, maxMZ);

			double? sMin = null;
			double? sMax = null;
			bool filteredIM = match.TryGetIonMobilityFilteringRange(out sMin, out sMax) &&
				match.Search.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering();

			// The detection width range is the corrected minimum, corrected width and corrected
			// maximum from the charge state data.
			sppPeakSelection.SetPeakWidthRange(cs.getCorrectedMinSPPwidth(), cs.getCorrectedSPPwidth(),
				cs.getCorrectedMaxSPPwidth());
			sppPeakSelection.PeakFitMethod = mdroPeakFitMethod_e.mdroPeakFitMethodSingle;

			// Iterations grow with range and charge. For example, 598.0–603.5 at charge 2 gives
			// 5.5 × 2 × 2 = 22.
			sppPeakSelection.MaxIterations = (int)((maxMZ - minMZ) * match.QuantMatch.getChargeState() * 2);

			sppPeakSelection.BaselineSubtractMethod = baselineSubtractMethod;
			// set the charge state
			sppPeakSelection.SinglePeakCharge = (short)match.QuantMatch.getChargeState();

			IMSProcessingOptions3 disMsOptions = sppProcessingOptions.MS as IMSProcessingOptions3;

			// The ion-mobility range is applied only when the match has one and the method is
			// compatible.
			if (filteredIM)
			{
				disMsOptions.SetSpectrumIonMobilityRange(sMin.Value, sMax.Value);
			}

			disMsOptions.AlwaysUncentroid = true;

			IProcessingOptions previousprocessingOptions = match.Search.ProjectManager.Distiller.ProcessingOptions;

			match.Search.ProjectManager.Distiller.ProcessingOptions = sppProcessingOptions;


			peakList = doSppDppPeakDetection(oneScan, match.Search.ProjectManager.Distiller);

			// Markers are computed only when both the caller's list and the detected peaks exist.
			// The ref lists are filled in place and not reassigned here.
			if (markers != null && peakList != null)
			{
				match.CalculateSPPMarkers(peakList, markers, selected);

			}

			// restore the original processing options
			match.Search.ProjectManager.Distiller.ProcessingOptions = previousprocessingOptions;
			// As on the DPP paths, the same features object is reassigned with RetainFitData
			// turned off instead of restoring the earlier Features.
			sppFeatures.RetainFitData = false;
			match.Search.ProjectManager.Distiller.Features = sppFeatures;

			return peakList;
		}

		/// <summary>
		/// Starts peak-list creation on the Distiller and blocks, polling every 100 ms and
		/// refreshing the application, while the status is waiting or unknown. An error status is
		/// reported, but the collection is still returned.
		/// </summary>
		private static IPeakListCollection2 doSppDppPeakDetection(IScanCollection2 oneScan, IDistiller distiller)
		{
			IPeakListCollection2 peakList = null;

			using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
			{
				using (new WaitAndTaskTimer("SPP Peak Detection", PurifierGUISettings.PurifierApplication.LoggingMonitor,
											ErrorCodes_e.MSMS_QUANT_PROGRESS))
				{
					try
					{
						// If the result is not an IPeakListCollection2, peakList is null and the
						// status check throws. The catch then reports it and returns null.
						peakList = (distiller.CreatePeakLists(oneScan)) as IPeakListCollection2;
						while (peakList.Status == mdroProcessingStatus_e.mdroProcessingStatusWaiting ||
									 peakList.Status == mdroProcessingStatus_e.mdroProcessingStatusUnknown)
						{
							// allow the thread to update the main interface while waiting.
							PurifierApiEnvironment.ApplicationRefreshHandler();
							Task.Delay(100).Wait();
						}

						// The collection is returned even when its status is an error, so callers
						// see whatever peak lists it holds.
						if (peakList.Status == mdroProcessingStatus_e.mdroProcessingStatusError)
						{
							PurifierGUISettings.PurifierApplication.ReportError(ErrorCodes_e.APPLICATION_ERROR.GetErrorString("Unknown"));
						}
					}
					catch (Exception e)
					{
						PurifierGUISettings.PurifierApplication.ReportException(e, ms_loggingmonitor.Source_e.FRAMEWORK);
						PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, e,
								ms_loggingmonitor.Source_e.FRAMEWORK, PurifierApiEnvironment.IsLogExceptionStackTrace);

						// On exception, return whatever was assigned, possibly null; callers check
						// for null or empty before indexing the result.
						return peakList;
					}
				}
			}

			// Callers check for null and a zero count before using index 1.
			return peakList;
		}

		//==================   Event handler connection functions ============

		internal static void Connect(GUIProjectDocument document)
		{
			// Disconnecting first keeps repeated Connect calls from adding the same handlers
			// twice.
			Disconnect(document);
			document.PropertyChanged += document_PropertyChanged;
			document.CopyQuantitationTableHandler += copyQuantitationTable;

			// The XIC and MS1 quantitation handlers are attached only when the quantitation
			// toolbox is enabled; copy and export handlers are always attached.
			if (PurifierApiEnvironment.IsQuantitationToolbox)
			{
				document.CalculateXICHandler += calculateXIC;
				document.CalculatePeptideXICHandler += calculatePeptideXIC;
				document.DoMS1QuantitationHandler += doMS1Quantitation;
			}
			document.ExportQuantitationXMLHandler += exportQuantitationXML;
			document.ExportStatisticsReportHandler += exportStatsReport;
			// The DPP and SPP calculators are chosen from the currently loaded search;
			// document_PropertyChanged chooses again when LoadedSearch changes.
			setDocumentDPPSPPHandlers(document);
		}

		internal static void Disconnect(GUIProjectDocument document)
		{
			// Removes the handlers and all three DPP calculators; the SPP calculators are removed
			// in setDocumentDPPSPPHandlers.
			document.CopyQuantitationTableHandler -= copyQuantitationTable;
			document.CalculateXICHandler -= calculateXIC;
			document.CalculatePeptideXICHandler -= calculatePeptideXIC;
			document.DoMS1QuantitationHandler -= doMS1Quantitation;
			document.ExportQuantitationXMLHandler -= exportQuantitationXML;
			document.PropertyChanged -= document_PropertyChanged;
			document.DPPPerfectPeakCalculator -= average_GetDPP_PerfectPeak;
			document.DPPPerfectPeakCalculator -= replicate_GetDPP_PerfectPeak;
			document.DPPPerfectPeakCalculator -= precursor_GetDPP_PerfectPeak;
			document.ExportStatisticsReportHandler -= exportStatsReport;
		}

		private static void setDocumentDPPSPPHandlers(GUIProjectDocument document)
		{
			// All three variants are removed before one is added, so at most one pair of
			// calculators is attached. Non-MS1 searches end with none.
			document.DPPPerfectPeakCalculator -= average_GetDPP_PerfectPeak;
			document.DPPPerfectPeakCalculator -= replicate_GetDPP_PerfectPeak;
			document.DPPPerfectPeakCalculator -= precursor_GetDPP_PerfectPeak;
			document.SPPPeakCalculator -= average_GetSPP_Peak;
			document.SPPPeakCalculator -= replicate_GetSPP_Peak;
			document.SPPPeakCalculator -= precursor_GetSPP_Peak;
			if (document.LoadedSearch != null && document.LoadedSearch.QuantitationMethod != null &&
					document.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
			{
				ms_quant_method method = document.LoadedSearch.QuantitationMethod;

				// Protocols are checked in order: average, then replicate, then precursor. The
				// first non-null one decides which pair is attached.
				if (method.getProtocol().getAverage() != null)
				{
					document.DPPPerfectPeakCalculator += average_GetDPP_PerfectPeak;
					document.SPPPeakCalculator += average_GetSPP_Peak;
				}
				else if (method.getProtocol().getReplicate() != null)
				{
					document.DPPPerfectPeakCalculator += replicate_GetDPP_PerfectPeak;
					document.SPPPeakCalculator += replicate_GetSPP_Peak;
				}
				else if (method.getProtocol().getPrecursor() != null)
				{
					document.DPPPerfectPeakCalculator += precursor_GetDPP_PerfectPeak;
					document.SPPPeakCalculator += precursor_GetSPP_Peak;
				}
			}
		}


		#region Document property callback methods 

		/// <summary>
		/// Reacts only to LoadedSearch changes. The sender must be a GUIProjectDocument, since a
		/// failed cast gives null and the next line dereferences it.
		/// </summary>
		private static void document_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// something may have changed if this is being called
			if (e.PropertyName == "LoadedSearch")
			{
				GUIProjectDocument doc = sender as GUIProjectDocument;

				// Calculators are chosen again only for MS1 searches; loading a non-MS1 search
				// leaves the previously attached calculators in place.
				if (doc.LoadedSearch != null && doc.LoadedSearch.QuantitationMethod != null &&
						doc.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
				{
					setDocumentDPPSPPHandlers(doc);
				}
			}
		}

		#endregion
	} // class QTBDelegates
} // end namespace

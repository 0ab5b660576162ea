using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using Point = System.Windows.Point;
using DevExpress.Data.Async;
using DevExpress.Data;

#if PEPTIDERECOVERYSUPPORTED
	using quasanix.prm;
#endif

using DevExpress.Xpf.WindowsUI;
using quasanix.purifier_api.Utils;
using ScanViewAx;

namespace quasanix.purifier.gui
{
	/// <summary>
	/// Interaction logic for the main window, whose layout InitializeComponent builds in code
	/// </summary>
	public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
	{
		#region Commands
		/// <summary>
		/// FindNext command.
		/// </summary>
		internal async void FindNextCommandBinding_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			using( ApplicationBusyLock busyLock = new ApplicationBusyLock() )
			{
				Nullable<bool> found = false;
				IPurifierTreeNode node;

				using( new WaitAndTaskTimer( "Find next " + TreeSearchManager.SearchString, LoggingMonitor, ErrorCodes_e.PROG_EXPLORERTREESEARCH ) )
				{
					if( PurifierApiEnvironment.IsMDRONTA == true )
					{
						// async operations may not be interrupted
						PurifierGUISettings.PurifierApplication.SetIsEnabled( false );
						try
						{
							Tuple<Nullable<bool>, IPurifierTreeNode> result = await TreeSearchManager.FindNextAsync();
							found = result.Item1;
							node = result.Item2;
						}
						catch( Exception exception )
						{
							PurifierApiInternalException internalException = exception.ToPurifierException();

							PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException( internalException, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace );
							internalException.ReportException();
						}
						finally
						{
							PurifierGUISettings.PurifierApplication.SetIsEnabled( true );
						}
					}
					else
					{
						found = TreeSearchManager.FindNext( out node );
					}
				}

				if( found.HasValue && ( found.Value == false ) )
				{
					bool restart = false;

					switch( MessageBox.Show( Purifier.IDS_FINISHSEARCHTREE_RESTART, Purifier.IDH_MASCOT_DISTILLER, MessageBoxButton.YesNo, MessageBoxImage.Exclamation ) )
					{
						case MessageBoxResult.Yes:
							restart = true;
							break;

						case MessageBoxResult.No:
							break;
					}

					if( restart == true )
					{
						using( new WaitCursor() )
						{
							if( PurifierApiEnvironment.IsMDRONTA == true )
							{
								// async operations may not be interrupted
								PurifierGUISettings.PurifierApplication.SetIsEnabled( false );
								try
								{
									Tuple<Nullable<bool>, IPurifierTreeNode> result = await TreeSearchManager.FindAsync( TreeSearchManager.SearchString );
									found = result.Item1;
									node = result.Item2;
								}
								finally
								{
									PurifierGUISettings.PurifierApplication.SetIsEnabled( true );
								}
							}
							else
							{
								found = TreeSearchManager.Find( TreeSearchManager.SearchString, out node );
							}
						}

						if( found.HasValue && ( found.Value == false ) )
						{
							DisplayMessage( Purifier.IDS_FINISHSEARCHTREE );
						}
					}
				}
			}
		}

		/// <summary>
		/// Handler for executing CutPeak command
		/// </summary>
		internal void CutPeakCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				e.Handled = true;

				StringBuilder peakAsString = new StringBuilder();

				for( int index = 0; index < peakListTable_.DataGrid.Columns.Count; index = index + 1 )
				{
					DataGridColumn dataGridColumn = peakListTable_.DataGrid.Columns[ index ];

					if( dataGridColumn is System.Windows.Controls.DataGridCheckBoxColumn )
					{
						// not copying the selected column
						continue;
					}

					if( peakAsString.Length > 0 )
					{
						peakAsString.Append( "," );
					}

					string peakValueString = String.Empty;

					FrameworkElement element = peakListTable_.DataGrid.Columns[ index ].GetCellContent( peakListTable_.SelectedPeak );

					if( element is System.Windows.Controls.TextBlock )
					{
						peakValueString = ( element as TextBlock ).Text;
					}
					else if( dataGridColumn is System.Windows.Controls.DataGridComboBoxColumn )
					{
						if( peakListTable_.SelectedPeak.charge.HasValue == true )
						{
							peakValueString = String.Format( "{0}{1}", peakListTable_.SelectedPeak.charge.Value, peakListTable_.SelectedPeak.charge.Value > 0 ? "+" : "-" );
						}
						else
						{
							peakValueString = String.Empty;
						}
					}

					peakAsString.AppendFormat( "\"{0}\"", peakValueString );
				}

				Clipboard.SetText( peakAsString.ToString() );

				peakListTable_.DeleteSelectedPeak();
			}
		}

		/// <summary>
		/// Handler for determining whether CutPeak Command can be executed
		/// </summary>
		internal void CommandBindings_CanExecuteCutPeak( Object sender, CanExecuteRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				try
				{
					e.Handled = true;
					e.CanExecute = MenuHelper.IsDeletePeakMenuItemEnabled;
				}
				catch
				{ }
			}
		}

		internal void DeletePeak__Click( Object sender, RoutedEventArgs e )
		{
			peakListTable_.DeleteSelectedPeak();
		}

		internal void CopyPeak__Click( Object sender, RoutedEventArgs e )
		{
			peakListTable_.CopySelectedPeak();
		}

		private void newPeak__Click( Object sender, RoutedEventArgs e )
		{
			peakListTable_.AddNewPeak();
		}

		private void setupViewMenu()
		{
			// Respond to ViewMenu-able properties in MenuHelper
			dxViewMenu_.Content    = MenuHelper.ViewHeader;
			dxMenuToolbars_.Content = MenuHelper.ToolbarsHeader;

			dxMenuTBStandard_.Content = Purifier.IDS_STANDARD;
			dxMenuTBStandard_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsShowStandardToolbar" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );

			dxMenuTBScan_.Content = MenuHelper.ScanToolbarHeader;
			dxMenuTBScan_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsShowScanToolbar" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			} );

			dxMenuTBPeakview_.Content = MenuHelper.PeakviewToolbarHeader;
			dxMenuTBPeakview_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsShowPeakviewToolbar" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );

			dxMenuExplorer_.Content = MenuHelper.ExplorerHeader;

			dxMenuShowAcquisition_.Content = MenuHelper.ShowAcquisitionHeader;
			dxMenuShowPrecursors_.Content = MenuHelper.ShowPrecursorsHeader;
			dxMenuShowPeakLists_.Content = MenuHelper.ShowPeakListsHeader;
			dxMenuShowProteins_.Content = MenuHelper.ShowProteinsHeader;
			dxMenuShowSearches_.Content = MenuHelper.ShowSearchesHeader;
			dxMenuShowCalculator_.Content = MenuHelper.ShowCalculatorHeader;

			dxMenuShowLog_.Content = MenuHelper.ShowLogHeader;
			dxMenuShowLog_.SetBinding( System.Windows.Controls.Control.IsEnabledProperty, new Binding( "IsViewLogEnabled" ) { Source = MenuHelper } );

			dxMenuShowStatusBar_.Content = MenuHelper.ShowStatusBarHeader;
			dxMenuShowStatusBar_.SetBinding( System.Windows.Controls.Control.IsEnabledProperty, new Binding( "IsShowStatusBarEnabled" ) { Source = MenuHelper } );
			dxMenuShowStatusBar_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsShowStatusBar" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );

			dxMenuToolbarIcons_.Content = MenuHelper.ToolbarIconsHeader;
			dxMenuToolbarIcons_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsLargeToolbarIcons" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			} );

			dxMenuHomeSpectrum_.SetBinding( BarItem.ContentProperty, new Binding( "HomeSpectrumHeader" ) { Source = MenuHelper } );
			dxMenuHomeSpectrum_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.Home, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;
			dxMenuHomeSpectrum_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.Home, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;

			dxMenuYScaleUp_.Content = MenuHelper.YScaleUpHeader;
			dxMenuYScaleDown_.Content = MenuHelper.YScaleDownHeader;
			dxMenuYScaleUp_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.PlusY, Magenta ).Source;
			dxMenuYScaleUp_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.PlusY, Magenta ).Source;
			dxMenuYScaleDown_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.MinusY, Magenta ).Source;
			dxMenuYScaleDown_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.MinusY, Magenta ).Source;
			
			dxMenuAutoRangeY_.Content = MenuHelper.AutoRangeYHeader;
			dxMenuAutoRangeY_.SetBinding( System.Windows.Controls.Control.IsEnabledProperty, new Binding( "IsAutoRangeYEnabled" ) { Source = MenuHelper } );
			dxMenuAutoRangeY_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsAutoRangeYChecked" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );

			dxMenuDrawAs_.Content = MenuHelper.DrawAsHeader;
			dxMenuDrawAsLine_.Content = MenuHelper.LineHeader;
			dxMenuDrawAsSolid_.Content = MenuHelper.SolidHeader;
			dxMenuDrawAsLine_.SetBinding( System.Windows.Controls.Control.IsEnabledProperty, new Binding( "IsAutoRangeYEnabled" ) { Source = MenuHelper } );
			dxMenuDrawAsSolid_.SetBinding( System.Windows.Controls.Control.IsEnabledProperty, new Binding( "IsAutoRangeYEnabled" ) { Source = MenuHelper } );
			dxMenuDrawAsLine_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsDrawAsLineChecked" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );
			dxMenuDrawAsSolid_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsDrawAsSolidChecked" )
			{
				Source = MenuHelper,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			} );

			dxMenuZoomBack_.Content = MenuHelper.ZoomBackHeader;
			dxMenuZoomBack_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.Back, Magenta ).Source;
			dxMenuZoomBack_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.Back, Magenta ).Source;

			dxMenuRange_.Content = MenuHelper.RangeHeader;
			dxMenuRange_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.Range, Magenta ).Source;
			dxMenuRange_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.Range, Magenta ).Source;

			dxMenuLockMassRange_.Content = MenuHelper.LockDisplayedMassRangeHeader;
			dxMenuLockMassRange_.Glyph = Scan16NormalImages.GetWpfImage( (int) ScanView16ImageIndices.LockRange, Magenta ).Source;
			dxMenuLockMassRange_.LargeGlyph = Scan24NormalImages.GetWpfImage( (int) ScanView24ImageIndices.LockRange, Magenta ).Source;
			dxMenuLockMassRange_.SetBinding( DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding( "IsDisplayedMassRangeLocked" )
			{
				Source = this,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			} );
			dxMenuLockMassRange_.SetBinding( System.Windows.ContentElement.IsEnabledProperty, new Binding( "IsLockMassRangeEnabled" ) { Source = MenuHelper } );

			dxMenuSortPeakList_.Content = MenuHelper.SortPeakCollectionHeader;
			dxMenuSortPeakListMoverZ_.Content = MenuHelper.SortPeakCollectionMzHeader;
			dxMenuSortPeakListMr_.Content = MenuHelper.SortPeakCollectionMrHeader;
			dxMenuSortPeakListScanId_.Content = MenuHelper.SortPeakCollectionScanIDHeader;
			dxMenuSortPeakListScanId_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsSortByScanID" )
			{
				Source = ExplorerTreesManager.PeakListsTree,
				Mode = BindingMode.TwoWay,
			} );
			dxMenuSortPeakListMoverZ_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsSortByMZ" )
			{
				Source = ExplorerTreesManager.PeakListsTree,
				Mode = BindingMode.TwoWay,
			} );
			dxMenuSortPeakListMr_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsSortByMr" )
			{
				Source = ExplorerTreesManager.PeakListsTree,
				Mode = BindingMode.TwoWay,
			} );

			dxMenuQuantTable_.Content = Purifier.IDM_QUANTITATION_TABLE;
			dxMenuTableIndented_.Content = Purifier.IDM_INDENTED;
			dxMenuTableIndented_.SetBinding( Control.IsEnabledProperty, new Binding( "IsQuantitationTableFormatEnabled" ) { Source = MenuHelper } );
			dxMenuTableIndented_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsQuantTableIndented" )
							{
								Source = MenuHelper,
								Mode = BindingMode.TwoWay
							} );
			dxMenuTableLinked_.Content = Purifier.IDM_LINKED;
			dxMenuTableLinked_.SetBinding( Control.IsEnabledProperty, new Binding( "IsQuantitationTableFormatEnabled" ) { Source = MenuHelper } );
			dxMenuTableLinked_.SetBinding( BarCheckItem.IsCheckedProperty, new Binding( "IsQuantTableLinked" )
							{
								Source = MenuHelper,
								Mode = BindingMode.TwoWay
							} );
		}

		private void HomeSpectrumCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				ScanViewAxControl axScanViewAx;

				if( ( ActiveMDIItem != null ) && ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx ) )
				{
					axScanViewAx.axScanViewer1.ChangeYFactor( ScanViewLib.FactorTypes.factorHome );
				}

				e.Handled = true;
			}
		}

		private void CommandBinding_CanExecuteHomeSpectrum( Object sender, CanExecuteRoutedEventArgs e )
		{
			try
			{
				e.CanExecute = MenuHelper.IsHomeSpectrumEnabled;
			}
			catch
			{ }
		}

		/// <summary>
		/// The DisplayRange Command.
		/// </summary>
		internal void DisplayRangeCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				ScanViewAxControl axScanViewAx;

				if( ( ActiveMDIItem != null ) && ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx ) )
				{
					DisplayRangeDlg displayRangeDlg = new DisplayRangeDlg();

					ScanViewLib.UnitTypes unitType = axScanViewAx.axScanViewer1.XUnits;
					if( unitType == ScanViewLib.UnitTypes.utMinutesWithMsPrecision )
					{
						unitType = ScanViewLib.UnitTypes.utMinutes;
					}

					displayRangeDlg.UnitsLabel = unitType.ToDisplayString();
					displayRangeDlg.Owner = this;

					Nullable<bool> dialogResult = displayRangeDlg.BusyShowDialog();

					if( dialogResult.HasValue && ( dialogResult.Value == true ) )
					{
						double lowerBound   = displayRangeDlg.RangeFrom.ToDouble();
						double upperBound = displayRangeDlg.RangeTo.ToDouble();

						if( lowerBound > upperBound )
						{
							// the scan viewer doesn't like negative ranges
							double temporaryBound = upperBound;
							upperBound      = lowerBound;
							lowerBound      = temporaryBound;
						}

						// update from minutes to seconds
						switch( unitType )
						{
							case ScanViewLib.UnitTypes.utMinutes:
							{

								lowerBound *= 60.0; 
								upperBound   *= 60.0;
								break;
							}

							case ScanViewLib.UnitTypes.utTimeMeasure:
							{
								ScanViewAxWrapper wrapper = PurifierGUISettings.PurifierApplication.ScanViewManager.GetWrapperForScanViewer( axScanViewAx.axScanViewer1 );

								if( wrapper is PurifierTICView )
								{
									using( new WFHLongWaitHelper( PurifierGUISettings.PurifierApplication ) )
									{
										var source = ( wrapper as PurifierTICView ).CurrentSource;

										// perform a lookup on the database for the nearest scan(s)
										Scan lowerScan = source.FindScanById( (int) lowerBound );
										Scan upperScan = source.FindScanById( (int) upperBound );

										if( lowerScan == null || upperScan == null )
										{
                                            using ( new WaitCursor() )
                                            {
                                                // if no results are found, iterate through the scans and compare their ids

                                                for(Int32 index = ( lowerScan == null ? 1 : (int) lowerBound ); index <= source.ScanCount && ( lowerScan == null || upperScan == null ); index = index + 1 )
                                                {
                                                    Scan iterationScan = source.Scan( index );
                                                    if(lowerScan == null && iterationScan.MdroScanId >= lowerBound)
                                                    {
                                                        lowerScan = iterationScan;
                                                    }

                                                    if( upperScan == null && iterationScan.MdroScanId>= lowerBound && iterationScan.MdroScanId >= upperBound)
                                                    {
                                                        upperScan = iterationScan;
                                                    }

                                                    if( upperScan == null && index == source.ScanCount )
                                                    {
                                                        // if we haven't been given an upper value we'll encompass until the last entry
                                                        upperScan = iterationScan;
                                                    }
                                                }
                                            }
                                        }

                                        if( lowerScan != null )
										{
											lowerBound = lowerScan.MdroScan[ mdroapi.mdroUnits_e.mdroUnitsSeconds ];
										}
										else
										{
											lowerBound = 1.0;
										}
										if( upperScan != null )
										{
											upperBound = upperScan.MdroScan[ mdroapi.mdroUnits_e.mdroUnitsSeconds ];
										}
										if( upperBound < lowerBound )
										{
											upperBound = lowerBound;
										}
									}
								}
								break;
							}
						}

						// display the range
						axScanViewAx.axScanViewer1.ViewRegion( lowerBound, upperBound );
					}
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handler for determining whether the Display Range command can be executed
		/// </summary>
		internal void CommandBinding_CanExecuteDisplayRange( Object sender, CanExecuteRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				try
				{
					if( ActiveMDIItem != null )
					{
						ScanViewAxControl axScanViewAx;
						e.CanExecute = ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx );
					}
					else
					{
						e.CanExecute = false;
					}

					e.Handled = true;
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// The ZoomBack Command.
		/// </summary>
		internal void ZoomBackCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( ActiveMDIItem != null )
			{
				ScanViewAxControl axScanViewAx;

				if( ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx ) )
				{
					LogMessage( "Zoom back history=" + axScanViewAx.axScanViewer1.ZoomHistoryLength, ms_loggingmonitor.Level_e.Verbose );

					if( axScanViewAx.axScanViewer1.ZoomHistoryLength > 1 )
					{
						axScanViewAx.axScanViewer1.ZoomBack( 1 );
					}
				}
				else
				{
					LogMessage( "Unable to find active ScanView control but ZoomBack command execution was requested", ms_loggingmonitor.Level_e.Warning );
				}
			}
		}

		/// <summary>
		/// Handler for determining whether the ZoomBack command can be executed
		/// </summary>
		internal void CommandBinding_CanExecuteZoomBack( Object sender, CanExecuteRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				try
				{
					e.CanExecute = menuHelper_.IsZoomBackEnabled;
					e.Handled = true;
				}
				catch
				{ }
			}
		}

		private void handleScaleUpDownCommand( ExecutedRoutedEventArgs e )
		{
			if( ( e.Handled == false ) && (ActiveMDIItem != null ) )
			{
				ScanViewAxControl axScanViewAx;

				if( ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx ) )
				{
					axScanViewAx.axScanViewer1.ChangeYFactor( (ScanViewLib.FactorTypes) e.Parameter );
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// The YScaleUp Command.
		/// </summary>
		internal void YScaleUpCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				if( ActiveMDIItem == null )
				{
					LogMessage( "YScaleUpCommand_Executed with no ActiveMDIItem", ms_loggingmonitor.Level_e.Warning );
				}
				else
				{
					handleScaleUpDownCommand( e );
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// Handler for determining whether the YScaleUp command can be executed
		/// </summary>
		internal void CommandBinding_CanExecuteYScaleUp( Object sender, CanExecuteRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				try
				{
					if( ActiveMDIItem == null )
					{
						e.CanExecute = false;
					}
					else
					{
						ScanViewAxControl axScanViewAx;
						e.CanExecute = ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx );
					}

					e.Handled = true;
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// The YScaleDown Command.
		/// </summary>
		internal void YScaleDownCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				if( ActiveMDIItem == null )
				{
					LogMessage( "YScaleDownCommand_Executed with no ActiveMDIItem", ms_loggingmonitor.Level_e.Warning );
				}
				else
				{
					handleScaleUpDownCommand( e );
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// Handler for determining whether the YScaleDown command can be executed
		/// </summary>
		internal void CommandBinding_CanExecuteYScaleDown( Object sender, CanExecuteRoutedEventArgs e )
		{
			if( e.Handled == false )
			{
				try
				{
					if( ActiveMDIItem == null )
					{
						e.CanExecute = false;
					}
					else
					{
						ScanViewAxControl axScanViewAx;
						e.CanExecute = ActiveMDIItem.TryGetScanViewAxControl( out axScanViewAx );
					}

					e.Handled = true;
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Handler for executing SortPeakListsTree command
		/// </summary>
		internal void SortPeakListsTreeCommand_Executed( Object sender, ExecutedRoutedEventArgs e )
		{
			PurifierPeakListTree.PeakListTreeSortOrder_e sortOrder = (PurifierPeakListTree.PeakListTreeSortOrder_e) e.Parameter;
            ExplorerTreesManager.PeakListsTree.SortOrder = sortOrder;
		}
		#endregion						// Commands
	}
}

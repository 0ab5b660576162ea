/*
 * Plots mass errors against mass in a chart and keeps a running root-mean-square error in ppm for
 * a bound label. Callers clear the series with ClearData and then feed points through either
 * AddData overload. Each overload adds a point and, when it can, adds a squared ppm term to
 * rmsError_ and one to rmsCount_. Point Y values are converted through Tolerance when both
 * Tolerance and Peptide are set; otherwise they stay raw Dalton deltas. Hovering the chart shows a
 * tooltip and, for fragment points, raises RaiseFragmentSelectedEvent. Display settings are copied
 * from the attached project document and kept in step with its PropertyChanged notifications.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using DevExpress.Xpf.Charts;

using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Tables;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Rover;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Graphs
{
	public partial class MassErrorGraph : UserControl, INotifyPropertyChanged
	{
		#region events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region locals
		private Tolerance tolerance_ = null;
		private GUIProjectDocument document_ = null;
		private int numDeciTable_ = 0;
		private double fontSize_ = 0;
		/// <summary>
		/// Sum of squared ppm errors, not a mean; RMSError divides it by rmsCount_ each time it is
		/// read.
		/// </summary>
		private double rmsError_ = 0;
		private int rmsCount_ = 0;
		#endregion

		#region event handlers
		/// <summary>
		/// Raised with the hovered fragment, or with empty args when the pointer leaves a point
		/// while the tooltip is open; null when nothing has subscribed.
		/// </summary>
		internal event EventHandler<FragmentErrorHighlightedEventArgs> RaiseFragmentSelectedEvent = null;
		#endregion

		#region properties

		/// <summary>
		/// The result is in ppm whatever the Tolerance units are, and the int cast truncates it
		/// toward zero. Example: errors of 1 and 3 ppm give a sum of 10, 10/2 = 5, sqrt 2.236,
		/// reported as 2.
		/// </summary>
		public int RMSError
		{
			get
			{
				// Only points that added a term to the sum count towards the divisor.
				if (graphSeries_ != null && (graphSeries_.Points != null) && (graphSeries_.Points.Count > 0) && (rmsError_ > 0))
				{
					// rmsError_ > 0 implies at least one counted term, so rmsCount_ is non-zero
					// here.
					return ((int)Math.Sqrt(rmsError_/rmsCount_));
				}

				return 0;
			}
		}

		public string RMSErrorText
		{
			// Bindings read this text; every change to the sum raises this name rather than
			// RMSError.
			get { return (String.Format(Purifier.IDS_RMS_ERROR, RMSError)); }
		}

		public string XAxisTitle
		{
			get
			{
				return Purifier.IDS_MASS_DA;
			}
		}

		public string YAxisTitle
		{
			get
			{
				// Axis units follow the current Tolerance and fall back to Daltons, which matches
				// the raw DeltaDa plotted when no Tolerance is set.
				if (Tolerance != null)
				{
					return String.Format(Purifier.IDS_ERROR, Tolerance.GetToleranceUnits().GetToleranceUnitsStr());
				}

				return String.Format(Purifier.IDS_ERROR, Tolerance.TOLERANCE.TOL_MASS_DALTONS.GetToleranceUnitsStr());
			}
		}

		public GUIProjectDocument ProjectDocument
		{
			get { return (document_); }
			// Moves the PropertyChanged subscription from the old document to the new one so a
			// replaced document stops updating this control, then copies the new document's
			// current decimals and font size.
			set
			{
				if (document_ != value)
				{
					if (document_ != null)
					{
						document_.PropertyChanged -= document__PropertyChanged;
					}

					document_ = value;

					if (document_ != null)
					{
						document_.PropertyChanged += document__PropertyChanged;

						NumDeciTable = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
						TextSize = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.FontSize;
					}
				}
			}
		}

		public int NumDeciTable
		{
			get { return (numDeciTable_); }
			set
			{
				if (numDeciTable_ != value)
				{
					numDeciTable_ = value;

					raisePropertyChanged("NumDeciTable");
				}
			}
		}

		public double TextSize
		{
			get { return (fontSize_); }
			set
			{
				if (fontSize_ != value)
				{
					fontSize_ = value;
					raisePropertyChanged("TextSize");
				}
			}
		}

		public Tolerance Tolerance
		{
			get { return (tolerance_); }
			set
			{
				if (tolerance_ != value)
				{
					// YAxisTitle is raised too because its text is derived from the tolerance
					// units.
					tolerance_ = value;
					raisePropertyChanged("Tolerance");
					raisePropertyChanged("YAxisTitle");
				}
			}
		}

		/// <summary>
		/// Supplies MrCalc for the tolerance conversion in AddData; with no Peptide, points keep
		/// raw Dalton deltas.
		/// </summary>
		public IPurifierPeptide Peptide { get; set; }

		#endregion

		public MassErrorGraph()
		{
			InitializeComponent();

			// Default of one decimal for tooltip values until a document supplies its own setting.
			NumDeciTable = 1;
		}

		public void ClearData()
		{
			// Resets the sum and the divisor together so RMSError starts from zero for the next
			// data set.
			graphSeries_.Points.Clear();
			rmsError_ = 0;
			rmsCount_ = 0;
			raisePropertyChanged("RMSErrorText");
		}

		internal void AddData(FragmentMassError data)
		{
			if (Tolerance != null && Peptide != null)
			{
				// Y is the Dalton delta converted through Err2Tol against the peptide's MrCalc; X
				// stays the fragment mass.
				graphSeries_.Points.Add(new MassErrorSeriesPoint(data, Tolerance.Err2Tol(data.DeltaDa, Peptide.MrCalc)));
			}
			else
			{
				graphSeries_.Points.Add(new MassErrorSeriesPoint(data));	
			}

			// Every fragment point adds a term, in ppm relative to its own mass: 0.002 Da at 1000
			// Da gives 2 ppm, adding 4 to the sum.
			rmsError_ += Math.Pow(data.DeltaDa*1e6/data.Mass, 2);
			rmsCount_++;
			raisePropertyChanged("RMSErrorText");
		}

		internal void AddData(TableDigestEntry data)
		{
			// The conversion needs a delta; without one, the plain constructor plots the entry
			// with a Y of zero.
			if (Tolerance != null && Peptide != null && data.Delta.HasValue)
			{
				graphSeries_.Points.Add(new DigestEntrySeriesPoint(data, Tolerance.Err2Tol(data.Delta.Value, Peptide.MrCalc)));
			}
			else
			{
				graphSeries_.Points.Add(new DigestEntrySeriesPoint(data));	
			}

			// Entries that have no delta or no observed mass are still plotted but add nothing to
			// the sum, nor to the divisor of RMSError.
			if (data.Delta.HasValue && data.Observed.HasValue)
			{
				rmsError_ += Math.Pow(data.Delta.Value*1e6/data.Observed.Value, 2);
				rmsCount_++;
				raisePropertyChanged("RMSErrorText");
			}			
		}

		private void chartControl__MouseMove(object sender, MouseEventArgs e)
		{
			// Hit-tests the pointer against the chart to find the series point beneath it, if
			// there is one.
			System.Windows.Point pos = e.GetPosition(chartControl_);
			ChartHitInfo hit = chartControl_.CalcHitInfo(pos);
			if (hit != null && hit.SeriesPoint != null)
			{
				SeriesPoint point = hit.SeriesPoint;
				if (point is MassErrorSeriesPoint)
				{
					// Builds a composite format from the decimals setting: NumDeciTable 3 yields
					// "{0:F3}", so 0.12345 shows as 0.123.
					string format = @"{0" + String.Format(@":F{0}", NumDeciTable) + "}";
					tooltip_text.Text = String.Format(Purifier.IDS_FRAGMENT_ERROR_TT,
					                                  (point as MassErrorSeriesPoint).ToolTip,
					                                  (String.Format(format, point.Value)),
					                                  Tolerance != null
						                                  ? Tolerance.GetToleranceUnits().GetToleranceUnitsStr()
						                                  : Tolerance.TOLERANCE.TOL_MASS_DALTONS.GetToleranceUnitsStr());
					tooltip1.Placement = PlacementMode.Mouse;
					tooltip1.IsOpen = true;
					Cursor = Cursors.Hand;

					if (RaiseFragmentSelectedEvent != null)
					{
						// Passes the hovered fragment to listeners.
						RaiseFragmentSelectedEvent(this, new FragmentErrorHighlightedEventArgs((point as MassErrorSeriesPoint).Fragment));
					}
				}
				else if (point is DigestEntrySeriesPoint)
				{
					// Digest points show only the residue range and sequence, and raise no
					// selection event.
					tooltip_text.Text = (point as DigestEntrySeriesPoint).ToolTip;

					tooltip1.Placement = PlacementMode.Mouse;
					tooltip1.IsOpen = true;
					Cursor = Cursors.Hand;
				}
				else
				{
					// Empty args are sent only when the tooltip was open, so listeners are told
					// once that the pointer left a point, not on every move over empty space.
					if (tooltip1.IsOpen && RaiseFragmentSelectedEvent != null)
					{
						RaiseFragmentSelectedEvent(this, new FragmentErrorHighlightedEventArgs());
					}

					tooltip1.IsOpen = false;
					Cursor = Cursors.Arrow;
				}
			}
			else
			{
				if (tooltip1.IsOpen && RaiseFragmentSelectedEvent != null)
				{
					RaiseFragmentSelectedEvent(this, new FragmentErrorHighlightedEventArgs());
				}

				tooltip1.IsOpen = false;
				Cursor = Cursors.Arrow;
			}
		}

		private void chartControl__MouseLeave(object sender, MouseEventArgs e)
		{
			// Only closes the tooltip; unlike the move handler, it raises no empty selection
			// event.
			tooltip1.IsOpen = false;
		}

		private void document__PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FontSize")
			{
				// On a font change, the size is read through WpfFontSize().
				TextSize = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.WpfFontSize();
			}
			else if (e.PropertyName == "NumDeciTable")
			{
				NumDeciTable = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
			}
		}

		private void raisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// Chart point for one fragment: X is its mass and Y is either its Dalton delta or a
	/// caller-converted error. The fragment is kept for tooltips and selection events.
	/// </summary>
	public class MassErrorSeriesPoint : SeriesPoint
	{
		internal FragmentMassError Fragment { get; private set; }
		public string ToolTip { get; private set; }

		internal MassErrorSeriesPoint(FragmentMassError fragment) :
			base(fragment.Mass, fragment.DeltaDa)
		{
			Fragment = fragment;
			ToolTip = Fragment.ToolTip;
		}

		internal MassErrorSeriesPoint(FragmentMassError fragment, double delta) :
			base(fragment.Mass, delta)
		{
			Fragment = fragment;
			ToolTip = Fragment.ToolTip;
		}
	}

	public class DigestEntrySeriesPoint : SeriesPoint
	{
		internal TableDigestEntry DigestEntry { get; private set; }
		internal string ToolTip
		{
			// Example: StartRes 12, EndRes 18 and sequence PEPTIDE give "12-18 PEPTIDE".
			get { return String.Format("{0}-{1} {2}", DigestEntry.StartRes, DigestEntry.EndRes, DigestEntry.Sequence); }
		}

		/// <summary>
		/// A missing observed mass or delta is plotted as zero on that axis, so such entries sit on
		/// an axis line.
		/// </summary>
		internal DigestEntrySeriesPoint(TableDigestEntry digest) :
			base((digest.Observed.HasValue) ? digest.Observed.Value : 0, (digest.Delta.HasValue) ? digest.Delta.Value : 0)
		{
			DigestEntry = digest;
		}
		
		internal DigestEntrySeriesPoint(TableDigestEntry digest, double delta) :
			base((digest.Observed.HasValue) ? digest.Observed.Value : 0, delta)
		{
			DigestEntry = digest;
		}
	}
}

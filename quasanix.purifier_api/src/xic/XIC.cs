using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace quasanix.purifier_api.xic
{
	/// <summary>
	/// A class to hold an XIC.
	/// </summary>
	public class XIC : IProfileData
	{
		#region Private Members

		/// <summary>
		/// XIC points
		/// </summary>
		private List<XICPoint> points_;

		/// <summary>
		/// Flag to indicate if points have been sorted on seconds
		/// </summary>
		private bool sorted_;

		/// <summary>
		/// Charge associated withthis XIC.
		/// Integer value and either + or -
		/// </summary>
		private int charge_;

		/// <summary>
		/// Minimum m/z in extraction.
		/// </summary>
		private double startMZ_;

		/// <summary>
		/// Maximum m/z in extraction.
		/// </summary>
		private double endMZ_;

		/// <summary>
		/// Peptide m/z for which all this applies.
		/// </summary>
		private double peptideMZ_;

		/// <summary>
		/// Description of XIC.
		/// </summary>
		private string description_;

		/// <summary>
		/// Holds the name of the component this XIC is associated with
		/// </summary>
		private string componentName_;

		/// <summary>
		/// Holds the XIC's grouping (e.g. what its quant point is associated
		/// with).
		/// </summary>
		private string grouping_;

		/// <summary>
		/// Stores a flag that indicates if this xic is associated with a
		/// label free component
		/// </summary>
		private bool memoryEfficientLabelFreeComponent_;

		/// <summary>
		/// Flag to indicate whether sorting should be suspended
		/// </summary>
		private bool suspendSorting_;

		/// <summary>
		/// Ranges of this XIC.
		/// </summary>
		private PurifierRanges ranges_;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether sorting should be suspended
		/// </summary>
		public bool SuspendSorting
		{
			// Turning sorting back on sorts straight away if points were changed while it was off.
			get { return suspendSorting_; }
			set
			{
				if (suspendSorting_ != value)
				{
					suspendSorting_ = value;
					// sort if needed...
					if (!SuspendSorting && !sorted_)
						sort();
				}
			}
		}

		/// <summary>
		/// True if this xic is associated with a memory-efficient label free component
		/// </summary>
		public bool IsMemoryEfficientLabelFreeComponent
		{
			get
			{
				// USER XICs always report false, whatever flag was stored.
				if (XICType == XICType_e.USER)
					return false;

				return memoryEfficientLabelFreeComponent_;
			}
			set
			{
				// We only want to set this flag once, first time the properties of
				// the XIC are set via InitQuantProperties(). Note that we don't
				// check XICType_e.USER here because QueryQuantXic doesn't know the
				// component type, and therefore can't say for certain if it's label
				// or label free.
				if (XICType == XICType_e.QUANT && memoryEfficientLabelFreeComponent_ != value)
					memoryEfficientLabelFreeComponent_ = value;
			}
		}

		/// <summary>
		/// Gets the number of points within this XIC.
		/// </summary>
		/// <remarks>Same as count</remarks>
		public int Count
		{
			get { return points_.Count; }
		}

		/// <summary>
		/// Gets the start mz value.
		/// </summary>
		/// <remarks>This is the extraction value</remarks>
		public double StartMZ
		{
			get { return startMZ_; }
		}

		/// <summary>
		/// Gets the end mz value.
		/// </summary>
		/// <remarks>This is the extraction value</remarks>
		public double EndMZ
		{
			get { return endMZ_; }
		}

		/// <summary>
		/// Gets or sets the XIC's description
		/// </summary>
		/// <remarks>This is the text shown is the display of this XIC</remarks>
		public string Description
		{
			get { return description_; }
			set
			{
				description_ = value;
			}
		}

		/// <summary>
		/// Gets the XICs ranges
		/// </summary>
		public PurifierRanges Ranges
		{
			get
			{
				if (ranges_ == null)
					ranges_ = new PurifierRanges();

				return ranges_;
			}
		}

		/// <summary>
		/// Gets the Peptide m/z for which all this applies.
		/// </summary>
		public double PeptideMZ
		{
			get { return peptideMZ_; }
		}

		/// <summary>
		/// Gets or sets the component name associated with this xic
		/// </summary>
		/// <remarks>Same as description, in both format and display</remarks>
		public string ComponentName
		{
			get { return componentName_; }
			set
			{
				componentName_ = value;
			}
		}

		/// <summary>
		/// The component fraction number associated with this xic
		/// </summary>
		/// <remarks>This will be null for non-quant, labelled (i.e. not label free) data</remarks>
		public int? ComponentFraction
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the component's XIC grouping (e.g. what its quant point is associated
		/// with).
		/// </summary>
		public string Grouping
		{
			get { return grouping_; }
			set { grouping_ = value; }
		}

		/// <summary>
		/// Gets a comma separated string of the charge states associated with this
		/// XIC.
		/// </summary>
		/// <remarks>Only if charge is nonzero</remarks>
		public string ChargeStates
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (charge_ != 0)
				{
					if (sb.Length > 0)
						sb.Append(",");
					sb.Append("(");
					sb.Append(charge_);
					if (charge_ > 0)
						sb.Append("+");
					else
						sb.Append("-");
					sb.Append(")");
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Gets a value indicating the time shift associated with this xic.
		/// </summary>
		/// <remarks>This will be nullable double if present or null if not present.</remarks>
		public double? ShiftValue
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets the peak state.
		/// </summary>
		/// <remarks>This will be nullable peakState if present or null if not present.</remarks>
		public ms_xic.peakState? PeakState
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the peak start scan identifier.
		/// </summary>
		public int? PeakStartScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the peak end scan identifier.
		/// </summary>
		public int? PeakEndScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the region start scan identifier.
		/// </summary>
		public int? RegionStartScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the region end scan identifier.
		/// </summary>
		public int? RegionEndScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the original elution time shift.
		/// </summary>
		public double? OriginalTimeShift
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the original ranges as set by the distiller
		/// </summary>
		public PurifierRanges OriginalRanges
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets the type of xic
		/// </summary>
		public XICType_e XICType
		{
			get;
			private set;
		}
		#endregion

		/// <summary>
		/// Gets the point at the desired index.
		/// </summary>
		/// <remarks>Index is between 0 and Count - 1.</remarks>
		public XICPoint this[Int32 index]
		{
			// Unlike GetXICPoint, this indexer does not sort first, so while points are unsorted
			// it returns them in insertion order.
			get
			{
				if (index >= 0 && index < this.Count)
					return points_[index];
				throw new IndexOutOfRangeException();
			}
		}
		#region public methods

		/// <summary>
		/// Initializes a new instance of the <see cref="XIC"/> class.
		/// </summary>
		public XIC(XICType_e xicType = XICType_e.USER)
		{
			this.XICType = xicType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XIC"/> class.
		/// </summary>
		/// <param name="count">Number of points to create.</param>
		public XIC(int count, XICType_e xicType = XICType_e.QUANT)
		{
			this.XICType = xicType;
			this.Init(count);
		}

		/// <summary>
		/// Methods to create the points array.
		/// </summary>
		/// <param name="count">Number of points to create.</param>
		public void Init(int count)
		{
			// A negative count is treated as its absolute value, so Init(-3) creates 3 points. Any
			// existing points are replaced.
			if (count < 0)
				count = Math.Abs(count);
			this.points_ = new List<XICPoint>(count);
			for (int i = 0; i < count; i++)
				this.points_.Add(new XICPoint());
		}

		/// <summary>
		/// Initializes the quant properties of this XIC using the values from the
		/// given MSParser xic object
		/// </summary>
		/// <param name="xic">MSParser xic object</param>
		public void InitQuantProperties(ms_xic xic)
		{
			if (this.XICType == XICType_e.QUANT)
			{
				// Scan ids are copied only when the matching index is not -1; otherwise they stay
				// null.
				this.PeakState = xic.getPeakState();
				if (xic.getPeakStartIndex() != -1) this.PeakStartScanId = xic.getPeakStartScanId();
				if (xic.getPeakEndIndex() != -1) this.PeakEndScanId = xic.getPeakEndScanId();
				if (xic.getRegionStartIndex() != -1) this.RegionStartScanId = xic.getRegionStartScanId();
				if (xic.getRegionEndIndex() != -1) this.RegionEndScanId = xic.getRegionEndScanId();
				this.OriginalTimeShift = xic.getElutionTimeShift();
			}
		}

		/// <summary>
		/// Method to set a specific point.
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="seconds">Retention time, in seconds.</param>
		/// <param name="intensity">Intensity</param>
		/// <param name="displayScanId">Display scan id</param>
		/// <param name="sourceScanId">Source scan id</param>
		/// <returns>True if successful, false if index is out of range.</returns>
		public bool SetPoint(int index, double seconds, double intensity, int displayScanId, int sourceScanId)
		{
			if (index >= 0 && index < points_.Count)
			{
				this.points_[index] = new XICPoint(seconds, intensity, displayScanId, sourceScanId);
				// Any write marks the list unsorted, but only a write to the last index sorts it.
				// This allows filling points in index order with a single sort at the end.
				if (this.sorted_)
					this.sorted_ = false;
				if (index == (points_.Count - 1))
					sort();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Retrieves the point at the specified index.
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="time">Valid only if method returns true. Retention time, in seconds</param>
		/// <param name="intensity">Valid only if method returns true. Intensity.</param>
		/// <param name="displayScanId">Valid only if method returns true. Display scan id</param>
		/// <param name="sourceScanId">Valid only if method returns true. Source scan id</param>
		/// <returns>True if succes, false if index is Out of Range</returns>
		public bool GetPoint(int index, out double time, out double intensity, out int displayScanId, out int sourceScanId)
		{
			// sort if necessary
			if (!this.sorted_)
				sort();

			bool result = false;
			// Out-of-range indexes return false with every out value set to -1.
			time = -1;
			intensity = -1;
			displayScanId = -1;
			sourceScanId = -1;
			if (index >= 0 && index < points_.Count)
			{
				XICPoint point = points_[index];
				time = point.Seconds;
				intensity = point.Intensity;
				displayScanId = point.DisplayScanId;
				sourceScanId = point.SourceScanId;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Method to set the range information for this XIC.
		/// </summary>
		/// <param name="charge">Charge for XIC. <= 0 means not set.</param>
		/// <param name="startMZ">Min mz for range. <=0 means not set.</param>
		/// <param name="endMZ">Max mz for range. <=0 means not set.</param>
		/// <param name="peptideMZ">Peptide mz. <=0 means not set.</param>
		public void SetRange(int charge, double startMZ, double endMZ, double peptideMZ)
		{
			// A negative start becomes 0, and a negative end falls back to the raw start value,
			// not the clamped one. For example (-5, -1) gives start 0 and end -5.
			startMZ_ = startMZ >= 0 ? startMZ : 0;
			endMZ_ = endMZ >= 0 ? endMZ : startMZ;
			peptideMZ_ = peptideMZ;
			charge_ = charge;
		}

		/// <summary>
		/// Method to find the specified scan id.
		/// </summary>
		/// <param name="displayScanId">Source scan id to locate</param>
		/// <param name="index">Valid only if method returns true. Zero based index</param>
		/// <param name="sourceScanId">Valid only if method returns true. Source scan id</param>
		/// <returns>True if successful, false if not found.</returns>
		public bool FindScanId(int displayScanId, out int index, ref int sourceScanId)
		{
			if (!this.sorted_)
				this.sort();

			bool retval = false;
			// This is a linear search on display scan id; sourceScanId is left unchanged when
			// nothing is found.
			index = points_.FindIndex(x => x.DisplayScanId == displayScanId);
			if (index != -1)
			{
				sourceScanId = points_[index].SourceScanId;
				retval = true;
			}
			return retval;
		}

		/// <summary>
		/// Finds the display and source scan ids of the most intense point
		/// </summary>
		/// <param name="displayScanId">Valid only if method returns true. Display scan id</param>
		/// <param name="sourceScanId">Valid only if method returns true. Source scan id</param>
		/// <returns>true if successful</returns>
		public bool FindMostIntenseScanId(out int displayScanId, out int sourceScanId)
		{
			displayScanId = 0;
			sourceScanId = 0;
			if (!this.sorted_)
				this.sort();

			// The maximum is recomputed for each element, which makes this quadratic in Count.
			// When intensities tie, the earliest point in time order wins.
			int index = points_.FindIndex(x => x.Intensity == points_.Select(p => p.Intensity).Max());
			// Only an empty list gives -1; in that case the out values stay 0.
			if (index != -1)
			{
				var point = points_[index];
				displayScanId = point.DisplayScanId;
				sourceScanId = point.SourceScanId;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Methods to retrieve a specific point.
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="time">Valid only if method returns true. Retention time, in seconds</param>
		/// <param name="intensity">Valid only if method returns true. Intensity.</param>
		/// <returns>True if succes, false if index is Out of Range</returns>
		public bool GetPointXY(int index, out double time, out double intensity)
		{
			int displayScanId, sourceScanId;
			GetPoint(index, out time, out intensity, out displayScanId, out sourceScanId);
			// Success here means intensity greater than 0, so a zero-intensity point inside the
			// range also returns false.
			return intensity > 0;
		}

		/// <summary>
		/// Examines this XIC to see if it contains the given
		/// source scan id
		/// </summary>
		/// <param name="sourceScanId">Source scan Id</param>
		/// <returns>True if contains scan Id, false if not</returns>
		public Boolean Contains(int sourceScanId)
		{
			// Checks SourceScanId, not DisplayScanId, and does not depend on the sort order.
			return (from point in this.points_ where
					point.SourceScanId == sourceScanId
					select point).FirstOrDefault() != null;
		}

		/// <summary>
		/// Provides the point object for a given index
		/// </summary>
		/// <param name="index">Desired Index</param>
		/// <returns>XICPoint</returns>
		internal XICPoint GetXICPoint(int index)
		{
			if ((index >= 0) && (index < this.Count))
			{
				if (!sorted_)
					sort();
				return points_[index];
			}
			else
				throw new IndexOutOfRangeException();
		}

		/// <summary>
		/// Writes the X,Y data out to the specified file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <param name="numDecimalPlaces">The num decimal places for the xic data.</param>
		public void ExportProfileData(string filename, int numDecimalPlaces, PurifierProgressPump progress = null)
		{
			using (System.IO.StreamWriter swOut = new System.IO.StreamWriter(filename))
			{
				// The progress argument is not passed on, so this overload reports no progress.
				this.ExportProfileData(swOut, numDecimalPlaces);
			}
		}

		/// <summary>
		/// Writes the X,Y data out to the specified file.
		/// </summary>
		/// <param name="swOut">The StreamWriter object to use for writing.</param>
		/// <param name="numDecimalPlaces">The num decimal places.</param>
		public void ExportProfileData(System.IO.TextWriter swOut, int numDecimalPlaces, PurifierProgressPump progress = null)
		{
			long progressid = 0;

			if (progress != null)
				progressid = progress.AddProgressItem(1, TaskNames.TASK_EXPORTPROFILE);

			try
			{
				MSUtils.ExportProfileData(this, swOut, numDecimalPlaces, progress);
			}
			catch (Exception ex)
			{
				var pae = new errors.PurifierApiInternalException(ex);
				if (progress != null)
					progress.UpdateProgress(progressid, 1, 100, 100, false, pae.Message, ProgressStatus.Error);
				throw pae;
			}
		}
		#endregion

		#region Private methods

		private void sort()
		{
			// While sorting is suspended, sorted_ stays false, so the sort runs later when sorting
			// is turned back on or a point is read.
			if (SuspendSorting)
				return;

			// List.Sort is not stable, so the order of points with equal Seconds is not
			// guaranteed.
			this.points_.Sort((point1, point2) => point1.Seconds.CompareTo(point2.Seconds));
			this.sorted_ = true;
		}
		#endregion

		#region Enumerations

		/// <summary>
		/// The type of XIC
		/// </summary>
		public enum XICType_e
		{
			/// <summary>
			/// A user created XIC via the graphical tools
			/// </summary>
			USER,
			/// <summary>
			/// A quant created XIC
			/// </summary>
			QUANT,
			// The desktop program's names.
			Quantitation = QUANT, XIC_REPLICATE = QUANT, XIC_REFERENCE = USER
		}
		#endregion
	}

	public class XICPoint
	{
		/// <summary>
		/// Retention time for this point in the XIC
		/// </summary>
		public double Seconds
		{
			get;
			private set;
		}

		/// <summary>
		/// Intensity value for this point in the XIC
		/// </summary>
		public double Intensity
		{
			get;
			private set;
		}

		/// <summary>
		/// Display scan id (i.e. MS level scan id) for this point in the XIC
		/// </summary>
		public int DisplayScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Source scan id (i.e. scan it was extracted from) for this point in the XIC
		/// </summary>
		public int SourceScanId
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XICPoint"/> class.
		/// </summary>
		public XICPoint()
		{
			this.Seconds = 0.0;
			this.Intensity = 0.0;
			this.DisplayScanId = 0;
			this.SourceScanId = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XICPoint"/> class.
		/// </summary>
		/// <param name="seconds">Retention time, in seconds.</param>
		/// <param name="intensity">Intensity</param>
		/// <param name="displayScanId">Display scan id</param>
		/// <param name="sourceScanId">Source scan id</param>
		public XICPoint(double seconds, double intensity, int displayScanId, int sourceScanId)
		{
			Seconds = seconds;
			Intensity = intensity;
			DisplayScanId = displayScanId;
			SourceScanId = sourceScanId;
		}
	}
}

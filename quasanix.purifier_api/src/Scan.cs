using System;
using mdroapi;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
	public class Scan : Utils.DynamicFields, ISpectrumSource, IDisposable
	{
		#region Public interface

		public Source Source { get; private set; }
		public int    Index { get; private set; }

		public int MdroScanId
		{
			get
			{
				if (!mdroScanId_.HasValue)
				{
					mdroScanId_ = MdroScan.Id;
				}

				return mdroScanId_.Value;
			}
		}

		public mdroapi.Scan MdroScan
		{
			get
			{
				return (mdroapi.Scan)this.Source.MdroScanCollection[Index];
			}
		}

		public Scan(Source source, int index)
		{
			this.Source = source;
			this.Index  = index;

			// MS1 scans never look up a precursor. PrecursorId, PrecursorCharge and
			// PrecursorMzRatio all return their empty value when this flag is false.
			mayHavePrecursor_ = !this.IsTypeMs;

			if (mayHavePrecursor_ && this.Source.ExperimentType == mdroExperimentType_e.mdroExperimentTypeDIA)
			{
				// DIA experiments are special in that Purifier uses survey scans as precursors.
				// However, we don't want to return those as precursors ourselves.

				mayHavePrecursor_ = false;
			}
		}

		public Spectrum Spectrum
		{
			get
			{
				// If the source is not loaded, the cached spectrum is dropped and null is
				// returned, so callers must handle null.
				if (!Source.IsLoaded)
				{
					spectrum_ = null;
					return null;
				}

				// The spectrum is rebuilt when none is held yet or when ClearSpectrum has been
				// called. The old spectrum is disposed before it is replaced.
				if (spectrum_ == null || clearSpectrum_.Value)
				{
					if (spectrum_ != null)
					{
						spectrum_.Dispose();
						spectrum_ = null;
					}

					int idForCache = MdroScan.Id;

					// The spectrum is built from the scan id, not from Index.
					spectrum_ = Source.CreateSpectrum(idForCache, -1);

					clearSpectrum_.Value = false;
				}

				return spectrum_;
			}
		}

		public mdroapi.mdroIonPolarity_e TypeIonPolarity
		{
			get
			{
				if (!cachedType2_)
				{
					CacheType2Values();
				}

				// This fallback is reached only when Type2 was null during CacheType2Values. In
				// that case the call here reads Type2 again.
				if (!ionPolarity_.HasValue)
				{
					ionPolarity_ = MdroScan.Type2.IonPolarity;
				}

				return ionPolarity_.Value;
			}
			private set
			{
				ionPolarity_ = value;
			}
		}

		public bool IsTypeMs
		{
			get
			{
				// One read of the scan type fills all four type flags, so the other IsType getters
				// will not query the scan again.
				if (!isTypeMs_.HasValue)
				{
					mdroapi.mdroScanType_e scanType = MdroScan.Type;

					isTypeMs_   = scanType == mdroapi.mdroScanType_e.mdroScanTypeMS;
					isTypeMsms_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSMS;
					isTypeMSX_  = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSX;
					isTypeZoom_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeZoom;
				}

				return isTypeMs_.Value;
			}
		}

		public bool IsTypeMsms
		{
			get
			{
				if (!isTypeMsms_.HasValue)
				{
					mdroapi.mdroScanType_e scanType = MdroScan.Type;

					isTypeMs_   = scanType == mdroapi.mdroScanType_e.mdroScanTypeMS;
					isTypeMsms_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSMS;
					isTypeMSX_  = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSX;
					isTypeZoom_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeZoom;
				}

				return isTypeMsms_.Value;
			}
		}

		public bool IsTypeMSX
		{
			get
			{
				if (!isTypeMSX_.HasValue)
				{
					mdroapi.mdroScanType_e scanType = MdroScan.Type;

					isTypeMs_   = scanType == mdroapi.mdroScanType_e.mdroScanTypeMS;
					isTypeMsms_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSMS;
					isTypeMSX_  = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSX;
					isTypeZoom_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeZoom;
				}

				return isTypeMSX_.Value;
			}
		}

		public bool IsTypeZoom
		{
			get
			{
				if (!isTypeZoom_.HasValue)
				{
					mdroapi.mdroScanType_e scanType = MdroScan.Type;

					isTypeMs_   = scanType == mdroapi.mdroScanType_e.mdroScanTypeMS;
					isTypeMsms_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSMS;
					isTypeMSX_  = scanType == mdroapi.mdroScanType_e.mdroScanTypeMSX;
					isTypeZoom_ = scanType == mdroapi.mdroScanType_e.mdroScanTypeZoom;
				}

				return isTypeZoom_.Value;
			}
		}

		public int? PrecursorId
		{
			get
			{
				if (precursorId_.HasValue)
				{
					// A cached value of -1 means the lookup already ran and found no precursor, so
					// it is reported as null rather than -1.
					if (-1 == precursorId_.Value)
						return null;

					return precursorId_.Value;
				}

				// The flag on Source is shared by all scans of that source. Once any MS2 or SRM
				// scan has failed to return a precursor id, later MS2 and SRM scans skip the
				// precursor lookup altogether and report no precursor.
				if (mayHavePrecursor_ &&
					this.EnableSrmPrecursorWorkaround() &&
				    Source.IsDynamicFieldPresent(SrmPrecursorWorkaround))
				{
					// Normally, we assume an MS1 or MS2 scan will have a precursor.
					// However, that might not be the case. For example, if this is an FT isolation
					// segment scan and the user has disabled reporting of the FT selection scan,
					// then we will have to treat the scan as a regular MS1 scan.
					// Similarly, extension segment scans of type mdroScanTypeSRM might be present
					// even when reporting SRM scans is disabled.

					bool precursorIdNotFound = false;
					if (Source.GetDynamicFieldValue<bool>(SrmPrecursorWorkaround, ref precursorIdNotFound) && precursorIdNotFound)
					{
						if ((mdroScanClass_e.mdroScanClassNormal == this.TypeClass && 2 == this.TypeMsLevel) ||
							mdroScanClass_e.mdroScanClassSRM == this.TypeClass)
						{
							mayHavePrecursor_ = false;
						}
					}
				}

				if (mayHavePrecursor_)
				{
					try
					{
						// Get precursor scan id from scan.
						precursorId_ = MdroScan.PrecursorId;

						return precursorId_.Value;
					}
					catch
					{
						mayHavePrecursor_ = false;

						// Only normal-class MS level 2 scans and SRM-class scans set the
						// source-wide flag. A failed lookup on other scan classes affects this
						// scan alone.
						if ((mdroScanClass_e.mdroScanClassNormal == this.TypeClass && 2 == this.TypeMsLevel) ||
							mdroScanClass_e.mdroScanClassSRM == this.TypeClass)
						{
							if (this.EnableSrmPrecursorWorkaround() &&
							    !Source.IsDynamicFieldPresent(SrmPrecursorWorkaround))
							{
								Source.SetDynamicFieldValue(SrmPrecursorWorkaround, true);
							}
						}

						// No precursor available.
						precursorId_ = -1;

						return null;
					}
				}
				else
				{
					precursorId_ = -1;

					return null;
				}
			}
		}

		public int PrecursorCharge
		{
			get
			{
				// A single failure clears CanHavePrecursorCharge on Source, so every later scan of
				// the same source returns 0 without trying the lookup. The charge itself is not
				// cached and is read again on each call.
				if (mayHavePrecursor_ && this.Source.CanHavePrecursorCharge)
				{
					try
					{
						return MdroScan.PrecursorCharge;
					}
					catch
					{
						this.Source.CanHavePrecursorCharge = false;

						// No precursor charge available.

						return 0;
					}
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Property to encode whether the given spectrum spot has a precursor m/z value,
		/// and what that value is if it is available.
		/// </summary>
		public double PrecursorMzRatio
		{
			get
			{
				if (precursorMzRatio_.HasValue)
				{
					return precursorMzRatio_.Value;
				}

				if (mayHavePrecursor_ && this.Source.CanHavePrecursorMzRatio)
				{
					try
					{
						// Get m/z ratio for precursor scan from scan.
						precursorMzRatio_ = MdroScan.PrecursorMZRatio;

						return precursorMzRatio_.Value;
					}
					catch
					{
						// A failure switches off the m/z lookup for the whole source. The value
						// 0.0 is cached here and stands for "no precursor m/z".
						this.Source.CanHavePrecursorMzRatio = false;

						// No m/z ratio available for the precursor scan.

						precursorMzRatio_ = 0.0;

						return 0.0;
					}
				}
				else
				{
					precursorMzRatio_ = 0.0;

					return 0.0;
				}
			}
		}

		public string DissociationName
		{
			get
			{
				if (TypeMsLevel > 1)
				{
					// Hollow source?
					if (!Source.IsLoaded)
					{
						Source.IsLoaded = true;
					}

					var extendedHollowData = MdroScan.ExtendedInfo[mdroScanExtendedInfoType_e.mdroScanExtendedInfoDissociationType];
					if (extendedHollowData != null)
						return extendedHollowData[extendedHollowData.DissociationType];
				}

				return string.Empty;
			}
		}

		public int AdditionalInfoCount
		{
			get
			{
				var info = MdroScan.ExtendedInfo[mdroScanExtendedInfoType_e.mdroScanExtendedInfoAll];
				if (null == info)
					return 0;
				else
					return info.OtherInfoCount;
			}
		}

		/// <summary>
		/// This returns false for an out-of-range index, for missing extended info, and for an item
		/// whose value is null, even if it has a label.
		/// </summary>
		public bool TryGetOtherAdditionalInfoByIndex(int index, out string label, out object value)
		{
			label = string.Empty;
			value = null;

			var info = MdroScan.ExtendedInfo[mdroScanExtendedInfoType_e.mdroScanExtendedInfoAll];
			if (null != info)
			{
				if (index >= 0 && index < info.OtherInfoCount)
				{
					object oLabel = null;
					info.OtherInfoItem(index, out oLabel, out value);
					if (null != oLabel)
						label = oLabel.ToString();
				}
			}

			return value != null;
		}

		public mdroapi.mdroScanClass_e TypeClass
		{
			get
			{
				if (!cachedType2_)
				{
					CacheType2Values();
				}

				// The class is kept in the dynamic field store, not in a backing field. If the
				// field is cleared, for example by Dispose, it is read again from Type2 and stored
				// again.
				if (IsDynamicFieldPresent(Utils.DynamicFieldNames.TYPECLASS))
				{
					return GetDynamicFieldValue<mdroapi.mdroScanClass_e>(Utils.DynamicFieldNames.TYPECLASS);
				}

				// Reload the value and cache it.
				mdroScanClass_e scanClass = MdroScan.Type2.Class;

				SetDynamicFieldValue<mdroapi.mdroScanClass_e>(Utils.DynamicFieldNames.TYPECLASS, scanClass);

				return scanClass;
			}
			private set
			{
				SetDynamicFieldValue<mdroapi.mdroScanClass_e>(Utils.DynamicFieldNames.TYPECLASS, value);
			}
		}

		/// <summary>
		/// The value in seconds of the timestamp of this scan.
		/// </summary>
		public double TimeInSeconds
		{
			get
			{
				return MdroScan[mdroapi.mdroUnits_e.mdroUnitsSeconds];
			}
		}

		/// <summary>
		/// Flag indicating if the spectrum saved in this Scan class instance should be deleted before returning the next spectrum.
		/// </summary>
		internal void ClearSpectrum()
		{
			// Setting this flag does not release the spectrum. It only makes the next Spectrum
			// read build a new one.
			clearSpectrum_.Value = true;
		}

		/// <summary>
		/// Delete our reference to the spectrum.
		/// </summary>
		internal void DeleteSpectrum()
		{
			if (spectrum_ != null)
			{
				spectrum_.Dispose();
				spectrum_ = null;
			}
		}

		public int TypeMsLevel
		{
			get
			{
				// CacheType2Values normally sets typeMSLevel_, so the lookup below runs only when
				// Type2 was null.
				if (!cachedType2_)
				{
					CacheType2Values();
				}

				if (typeMSLevel_.HasValue)
				{
					return typeMSLevel_.Value;
				}

				// MS1 scans always report level 0. Type2.MSLevel is read only for other scan
				// types, and a failure is cached as 0.
				if (!this.IsTypeMs)
				{
					try
					{
						typeMSLevel_ = MdroScan.Type2.MSLevel;

						return typeMSLevel_.Value;
					}
					catch
					{
						typeMSLevel_ = 0;

						// No MS level available for this scan.

						return 0;
					}
				}
				else
				{
					typeMSLevel_ = 0;

					return 0;
				}
			}
			private set
			{
				typeMSLevel_ = value;
			}
		}

		/// <summary>
		/// The label cycle value for scans of this type.
		/// </summary>
		public int LabelCycle
		{
			get
			{
				if (Source.HasLabelCycle)
				{
					try
					{
						return MdroScan.Label.Cycle;
					}
					catch
					{
						// No cycle available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label experiment value for scans of this type.
		/// </summary>
		public int LabelExperiment
		{
			get
			{
				if (Source.HasLabelExperiment)
				{
					try
					{
						return MdroScan.Label.Experiment;
					}
					catch
					{
						// No experiment available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label event value for scans of this type.
		/// </summary>
		public int LabelEvent
		{
			get
			{
				if (Source.HasLabelEvent)
				{
					try
					{
						return MdroScan.Label.Event;
					}
					catch
					{
						// No event available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label function value for scans of this type.
		/// </summary>
		int? labelFunction_ = null;
		public int LabelFunction
		{
			get
			{
				// Only the function label is cached, with -1 for "not available". The other label
				// properties read the scan on every call.
				if (labelFunction_ != null)
				{
					return labelFunction_.Value;
				}

				if (Source.HasLabelFunction)
				{
					try
					{
						labelFunction_ = MdroScan.Label.Function;

						return labelFunction_.Value;
					}
					catch
					{
						labelFunction_ = -1;

						// No function available for this scan.

						return -1;
					}
				}
				else
				{
					labelFunction_ = -1;
					return -1;
				}
			}
		}
        
		/// <summary>
		/// The label index value for scans of this type.
		/// </summary>
		public int LabelIndex
		{
			get
			{
				if (Source.HasLabelIndex)
				{
					try
					{
						return MdroScan.Label.Index;
					}
					catch
					{
						// No index available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label period value for scans of this type.
		/// </summary>
		public int LabelPeriod
		{
			get
			{
				if (Source.HasLabelPeriod)
				{
					try
					{
						return MdroScan.Label.Period;
					}
					catch
					{
						// No period available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label scan number for scans of this type.
		/// </summary>
		public int LabelScanNumber
		{
			get
			{
				if (Source.HasLabelScanNumber)
				{
					try
					{
						// Older label interfaces have no scan number. A label without IScanLabel3
						// gives -1, the same value as a failed read.
						if (MdroScan.Label is mdroapi.IScanLabel3 scanLabel3)
							return scanLabel3.ScanNumber;
						else
							return -1;
					}
					catch
					{
						// No scan number available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label segment value for scans of this type.
		/// </summary>		
		public int LabelSegment
		{
			get
			{
				if (Source.HasLabelSegment)
				{
					try
					{
						return MdroScan.Label.Segment;
					}
					catch
					{
						// No segment available for this scan.

						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// The label well value for scans of this type.
		/// </summary>
		public string LabelWell
		{
			get
			{
				if (Source.HasLabelWell)
				{
					try
					{
						// A label without IScanLabel2 has no well, so an empty string is returned,
						// the same as when the source has no well labels.
						mdroapi.IScanLabel2 scanLabel2 = MdroScan.Label;
						return scanLabel2 != null ? scanLabel2.Well : "";
					}
					catch
					{
						// No well available for this scan.

						return "";
					}
				}
				else
				{
					return "";
				}
			}
		}

		public int? LabelFrame
		{
			get
			{
				if (Source.HasLabelFrame)
				{
					try
					{
						return (MdroScan.Label as mdroapi.ScanLabel)?.Frame ?? null;
					}
					catch
					{
						// No frame available for this scan.

						return null;
					}
				}
				else
				{
					return null;
				}
			}
		}

		public int? LabelPrecursor
		{
			get
			{
				if (Source.HasLabelPrecursor)
				{
					try
					{
						return (MdroScan.Label as mdroapi.IScanLabel4)?.Precursor;
					}
					catch
					{
						// No precursor available for this scan.

						return null;
					}
				}
				else
				{
					return null;
				}
			}
		}

		#region ISpectrumSource interface

		public Spectrum ToSpectrum()
		{
			return Spectrum;
		}

		public ISource GetSource()
		{
			return Source;
		}

		#endregion

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (spectrum_ != null)
					{
						spectrum_.Dispose();
						spectrum_ = null;
					}

					ClearDynamicFields();
				    ClearDynamicPropertyChanged();
                }

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

		/// <summary>
		/// This fills class, MS level and polarity from a single Type2 read. If Type2 is null, the
		/// method still marks itself done, and each getter then falls back to its own lookup.
		/// </summary>
		public void CacheType2Values()
		{
			if (cachedType2_)
			{
				return;
			}

			var type2 = MdroScan.Type2;
			if (type2 != null)
			{
				TypeClass = type2.Class;
				if (!IsTypeMs)
				{
					try
					{
						TypeMsLevel = type2.MSLevel;
					}
					catch
					{
						TypeMsLevel = 0;
					}
				}
				else
				{
					TypeMsLevel = 0;
				}
				TypeIonPolarity = type2.IonPolarity;
			}

			cachedType2_ = true;
		}

		public enum SpotTypes_e
		{
			stNone = 0,
			stSurvey = 1,
			stZoom = 2,
			stMSMS = 3,
			stCalibrate = 4,
			None = stNone, Survey = stSurvey, Zoom = stZoom, Msms = stMSMS, Calibration = stCalibrate
		}

		#endregion

		#region Implementation

		/// <summary>
		/// The key is used both as a dynamic field on Source and as the name of the enabling check.
		/// </summary>
		internal static string SrmPrecursorWorkaround = "Workaround.10948";

		// Lazy evaluation.
		int? precursorId_;

		bool cachedType2_;

		// Used to resolve performance issues where checking for a precursor was very costly (e.g. MSX experiments)
		// and there were thousands of scans with no precursors. To be used on scans that are not MS1 scans.
		bool mayHavePrecursor_;

		// Not thread safe.
		Spectrum spectrum_;

		// Lazy eval.
		mdroapi.mdroIonPolarity_e? ionPolarity_;

		int? mdroScanId_;

		bool? isTypeMs_;
		bool? isTypeMsms_;
		bool? isTypeMSX_;
		bool? isTypeZoom_;

		double? precursorMzRatio_;

		int? typeMSLevel_;
		#endregion

		#region Properties
		private Utils.LockableValue<bool> clearSpectrum_ = new Utils.LockableValue<bool>(false);

		#endregion
	}

	public class MdroTextStream : quasanix.msparser.ms_input_string_stream
	{
		#region Public interface

		public MdroTextStream(IMDROProjectIOStream mdroStream)
		{
			this.mdroStream_ = mdroStream;
			this.signalStream_ = null;
			this.ioStream_ = null;
			this.safeArray_ = null;
		}

		public override void beginRead()
		{
			if (signalStream_ == null)
			{
				// The same project stream object is cast to both the signal and the IO interfaces.
				// The stream operation is started only once per open read.
				signalStream_ = (stmobjapi.IByteStreamSignal)mdroStream_;
				signalStream_.BeginStreamOp(1);
			}
		}

		public override string read(uint maxToRead)
		{
			// The buffer is reused and only grows. ReadBytes fills it, and only the count it
			// returns is decoded.
			if (safeArray_ == null || safeArray_.Length < maxToRead)
			{
				safeArray_ = new byte[maxToRead];
			}

			if (ioStream_ == null)
			{
				ioStream_ = (stmobjapi.IByteStreamIO)mdroStream_;
			}

			int read = ioStream_.ReadBytes(ref safeArray_);
			// Bytes are decoded as UTF-8 one chunk at a time, so a multi-byte character split
			// across two reads will not decode correctly.
			return System.Text.Encoding.UTF8.GetString((byte[])safeArray_, 0, read);
		}

		public override void endRead()
		{
			if (safeArray_ != null)
			{
				safeArray_ = null;
			}
			if (ioStream_ != null)
			{
				ioStream_ = null;
			}
			if (signalStream_ != null)
			{
				// EndStreamOp is called only if beginRead ran. endRead still marks the stream
				// closed, so Dispose will not run it a second time.
				signalStream_.EndStreamOp(true);
				signalStream_ = null;
			}
			closed_ = true;
		}

		public override void Dispose()
		{
			Dispose(true);
			base.Dispose();
		}

		private void Dispose(bool disposing)
		{
			// Disposing before endRead ends any open stream operation.
			if (!closed_)
				endRead();
		}
		#endregion

		#region Implementation

		bool closed_;
		IMDROProjectIOStream mdroStream_;
		stmobjapi.IByteStreamSignal signalStream_;
		stmobjapi.IByteStreamIO ioStream_;
		System.Array safeArray_;

		#endregion
	}
}

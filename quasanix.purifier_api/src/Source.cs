using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;

using PurifierApiExtensionMethods;


namespace quasanix.purifier_api
{
	/// <summary>
	/// A <see cref="Source"/> represents a Mass Spectrometry file, and contains and manages <see cref="Scan"/> instances for each Mass Spectrum in the file.
	/// <para>
	/// A <see cref="Source"/> is contained by an <see cref="IProject"/> instance. 
	/// </para>
	/// </summary>
	public class Source : DynamicFields, ISource, INotifyPropertyChanged, IEnumerable<Scan>, IDisposable
	{
		protected object unloadLock_ = new object();
		protected Dictionary<int, Scan> scans_;
		protected bool loaded_ = false;
		bool ms_ = false;
		bool msms_ = false;
		bool msAndMsmsSet_ = false;
		IAdditionalDataSourceParameters textParameters_ = null;
		PurifierDataSourceHeader headerCache_ = null;
		mdroapi.DataSourceHeader dataSourceHeader_;
		mdroapi.DataSourceObj dataSource_;
		mdroapi.ScanCollection scanCollection_;
		int? minScanId_;
		int? maxScanId_;
		WeakReference<Dictionary<int, int>> scanIdToIndex_ = null;


		/// <summary>
		/// See <see cref="ISource.IsLoaded"/>
		/// </summary>
		public virtual bool IsLoaded
		{
			get
			{
				return loaded_;
			}
			set
			{
				if (loaded_ != value)
				{
					//Load or Unload
					if (value)
						Load();
					else
						Unload();

					// The flag is written after Load or Unload returns. Load has already set
					// loaded_ to true itself, and Unload always clears it in its finally block, so
					// this line only affects the value if those methods are overridden.
					loaded_ = value;
					RaisePropertyChanged("IsLoaded");
				}
			}
		}

		/// <summary>
		/// Gets or sets additional parameters that are specific to certain <see cref="mdroapi.mdroDataSourceFormat_e"/> enumeration values.
		/// </summary>
		/// <value>
		/// <see cref="IAdditionalDataSourceParameters"/>.
		/// </value>
		public IAdditionalDataSourceParameters AdditionalDSSpecParameters
		{
			get
			{
				return textParameters_;
			}
			set
			{
				textParameters_ = value.CopyParameters();
			}
		}


		/// <summary>
		/// Returns true if one or more <see cref="SummedScan"/> is stored in <see cref="SummedScans"/>.
		/// </summary>
		/// <returns><see cref="bool"/></returns>
		public bool HasSummedScans
		{
			get 
			{ 
				return SummedScans != null && SummedScans.Count > 0; 
			}
		}


		/// <summary>
		/// A collection of one or more <see cref="SummedScan"/> objects stored for this <see cref="Source"/>
		/// </summary>
		/// <see cref="CreateSummedScan(int, int)"/>
		/// <see cref="DeleteSummedScan(SummedScan)"/>
		public SummedScansCollection SummedScans { get; internal set; }


		/// <summary>
		/// See <see cref="ISource.IsMSPresent"/>
		/// </summary>
		public bool IsMSPresent
		{
			get
			{
				// The MS and MS/MS flags are computed together on first use, which forces a load,
				// and are cached for the lifetime of the object.
				if (!msAndMsmsSet_)
				{
					if (!IsLoaded)
						IsLoaded = true;

					MdroExtensionMethods.CheckScanCollection(MdroScanCollection, out ms_, out msms_);
					msAndMsmsSet_ = true;
				}

				return ms_;
			}
		}


		/// <summary>
		/// See <see cref="ISource.IsMSMSPresent"/>
		/// </summary>
		public bool IsMSMSPresent
		{
			get
			{
				if (!msAndMsmsSet_)
				{
					if (!IsLoaded)
						IsLoaded = true;

					MdroExtensionMethods.CheckScanCollection(MdroScanCollection, out ms_, out msms_);
					msAndMsmsSet_ = true;
				}

				return msms_;
			}
		}

		/// <summary>
		/// See <see cref="ISource.Project"/>
		/// </summary>
		public IProject Project { get; protected set; }

		internal int CachedScansCount
		{
			get { return scans_ == null ? 0 : scans_.Count; }
		}


		/// <summary>
		/// See <see cref="ISource.MdroDataSourceSpec"/>
		/// </summary>
		public mdroapi.DataSourceSpec MdroDataSourceSpec
		{
			get
			{
				return Project.MdroDataSourceSpecCollection[Index];
			}
		}

		/// <summary>
		/// See <see cref="ISource.MdroDataSourceHeader"/>
		/// </summary>
		public mdroapi.DataSourceHeader MdroDataSourceHeader
		{
			get
			{
				if (!IsLoaded)
					IsLoaded = true;

				return dataSourceHeader_;
			}
			protected set
			{
				dataSourceHeader_ = value;
			}
		}


		/// <summary>
		/// See <see cref="ISource.MdroDataSource"/>
		/// </summary>
		public mdroapi.DataSourceObj MdroDataSource
		{
			get
			{
				if (!IsLoaded)
					IsLoaded = true;

				return dataSource_;
			}
			protected set
			{
				if (value == null && dataSource_ != null)
					dataSource_ = null;

				dataSource_ = value;
			}
		}


		/// <summary>
		/// See <see cref="ISource.MdroScanCollection"/>
		/// </summary>
		public mdroapi.ScanCollection MdroScanCollection
		{
			get
			{
				if (!IsLoaded)
					IsLoaded = true;

				return scanCollection_;
			}
			protected set
			{
				scanCollection_ = value;
			}
		}


		/// <summary>
		/// See <see cref="ISource.MinScanId"/>
		/// </summary>
		public int? MinScanId
		{
			get
			{
				// Null is returned while the source is unloaded. Once read from the scan
				// collection, the value stays cached across unloads.
				if (minScanId_ == null && IsLoaded)
					minScanId_ = MdroScanCollection.MinId;

				return minScanId_;
			}
		}


		/// <summary>
		/// See <see cref="ISource.MaxScanId"/>
		/// </summary>
		public int? MaxScanId
		{
			get
			{
				if (maxScanId_ == null && IsLoaded)
					maxScanId_ = MdroScanCollection.MaxId;

				return maxScanId_;
			}
		}


		/// <summary>
		/// See <see cref="ISource.Distiller"/>
		/// </summary>
		public mdroapi.Distiller Distiller
		{
			get
			{
				return Project.Distiller;
			}
		}


		/// <summary>
		/// See <see cref="ISource.Index"/>
		/// </summary>
		public int Index { get; protected set; }


		/// <summary>
		/// See <see cref="ISource.Title"/>
		/// </summary>
		public string Title
		{
			get
			{
				// When the source is not loaded, the cached lightweight header is used. If the
				// sample name is empty or whitespace, the file path is returned instead.
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					if (headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleName).IsNullOrWhiteSpace())
						return Path;
					else
						return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleName);
				}
				else
				{
					// The loaded branch only falls back to the path when the name has zero length,
					// so a whitespace name is returned as it is.
					string returnString = MdroDataSourceHeader.SampleName;
					if (returnString.Length == 0)
						returnString = Path;

					return returnString;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.IsLcmsExperiment"/>
		/// </summary>
		public bool IsLcmsExperiment
		{
			get;
			private set;
		}


		/// <summary>
		/// See <see cref="ISource.Path"/>
		/// </summary>
		public string Path
		{
			get
			{
				// If the mdroDataSourceObj isn't loaded yet we save some CPU time and dont open it
				// simply return the ActivePath from mdroDataSourceSpec, this should be the same as the 
				// mdroDataSourceObj path
				if (IsLoaded == false)
				{
					if (MdroDataSourceSpec.ActivePath.IsNullOrWhiteSpace() == false)
						return MdroDataSourceSpec.ActivePath;
					else
						return MdroDataSourceSpec.Path;
				}
				else
					return MdroDataSource.Path;
			}
		}


		/// <summary>
		/// See <see cref="ISource.Format"/>
		/// </summary>
		public mdroapi.mdroDataSourceFormat_e Format
		{
			get
			{
				if (IsLoaded == false)
					return MdroDataSourceSpec.Format;
				else
					return MdroDataSource.Format;
			}
		}


		/// <summary>
		/// See <see cref="ISource.ExperimentType"/>
		/// </summary>
		public mdroapi.mdroExperimentType_e ExperimentType
		{
			get
			{
				// The experiment type is stored as a dynamic field on first read. Later reads do
				// not need the source to be loaded.
				if (IsDynamicFieldPresent(DynamicFieldNames.EXPERIMENTTYPE))
					return GetDynamicFieldValue<mdroapi.mdroExperimentType_e>(DynamicFieldNames.EXPERIMENTTYPE);

				if (IsLoaded == false)
					IsLoaded = true;

				mdroapi.mdroExperimentType_e retval = MdroDataSource.ExperimentType;

				SetDynamicFieldValue<mdroapi.mdroExperimentType_e>(DynamicFieldNames.EXPERIMENTTYPE, retval);
				return retval;
			}
		}


		/// <summary>
		/// See <see cref="ISource.SampleName"/>
		/// </summary>
		public string SampleName
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleName);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.SampleName;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.SampleID"/>
		/// </summary>
		public string SampleID
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleID);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.SampleId;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.SampleNumber"/>
		/// </summary>
		public int SampleNumber
		{
			get
			{
				// If the mdroDataSourceObj isn't loaded yet we save some CPU time and dont open it
				// simply return the Sample from mdroDataSourceSpec, this should be the same as the 
				// mdroDataSourceObj sample
				if (IsLoaded == false)
				{
					return MdroDataSourceSpec.Sample;
				}
				else
				{
					if (IsLoaded == false)
						IsLoaded = true;

					return MdroDataSource.Sample;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.CreationDate"/>
		/// </summary>
		public string CreationDate
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.CreationDate);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.CreationDate;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.Operator"/>
		/// </summary>
		public string Operator
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Operator);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.Operator;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.Version"/>
		/// </summary>
		public string Version
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Version);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.Version;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.Instrument"/>
		/// </summary>
		public string Instrument
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();
						
					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Instrument);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.Instrument;
				}
			}
		}

		/// <summary>
		/// See <see cref="ISource.InstrumentMethod"/>
		/// </summary>
		public string InstrumentMethod
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.InstrumentMethod);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.InstrumentMethod;
				}
			}
		}


		/// <summary>
		/// See <see cref="ISource.Comment"/>
		/// </summary>
		public string Comment
		{
			get
			{
				if (IsLoaded == false)
				{
					if (headerCache_ == null)
						loadPurifierHeader();

					return headerCache_.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Comment);
				}
				else
				{
					if (MdroDataSourceHeader == null)
						return string.Empty;

					return MdroDataSourceHeader.Comment;
				}
			}
		}


		internal bool CanHavePrecursorCharge
		{
			get;
			set;
		}
		
		internal bool CanHavePrecursorMzRatio
		{
			get;
			set;
		}


		/// <summary>
		/// See <see cref="ISource.ScanCount"/>
		/// </summary>
		public int ScanCount
		{
			get
			{
				if (!IsLoaded)
					IsLoaded = true;

				return MdroScanCollection.Count;
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelPeriod"/>
		/// </summary>
		public bool HasLabelPeriod
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Period);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelCycle"/>
		/// </summary>
		public bool HasLabelCycle
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Cycle);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelExperiment"/>
		/// </summary>
		public bool HasLabelExperiment
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Experiment);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelFunction"/>
		/// </summary>
		public bool HasLabelFunction
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Function);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelIndex"/>
		/// </summary>
		public bool HasLabelIndex
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Index);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelEvent"/>
		/// </summary>
		public bool HasLabelEvent
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Event);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelSegment"/>
		/// </summary>
		public bool HasLabelSegment
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Segment);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelScanNumber"/>
		/// </summary>
		public bool HasLabelScanNumber
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.ScanNumber);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelWell"/>
		/// </summary>
		public bool HasLabelWell
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Well);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelFrame"/>
		/// </summary>
		public bool HasLabelFrame
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Frame);
			}
		}


		/// <summary>
		/// See <see cref="ISource.HasLabelPrecursor"/>
		/// </summary>
		public bool HasLabelPrecursor
		{
			get
			{
				return MdroExtensionMethods.IsLabelPresent(Format, FormatLabelFields_e.Precursor);
			}
		}


		/// <summary>
		/// See <see cref="ISource.MdroDataSourceId"/>
		/// </summary>
		public int MdroDataSourceId
		{
			get
			{
				return MdroDataSource.Id;
			}
		}


		#region Ctor which need to be overriden

		internal Source(Project project, int index, bool loaded = true)
		{
			try
			{
				// Independent multifile projects must use their own Source subtype, so this
				// constructor is rejected for them.
				if (project.ProjectManager.IsIndependentMultifile)
					throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_WRONG_CONSTRUCTOR, "IndependentMultifileSource");

				Project = project;
				Index = index;

				// With the default loaded = true, the data file is opened during construction.
				// This happens before scans_ is assigned, and Scan() creates that cache if it is
				// still null.
				if (loaded)
					IsLoaded = true;

				scans_ = new Dictionary<int, Scan>();
			}
			catch (Exception e)
			{
				project.ProjectManager.getLoggingMonitor().LogException(e, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, PurifierApiEnvironment.IsLogExceptionStackTrace);
				throw e.ToPurifierException();

			}
		}

		#endregion Ctor which need to be overriden

		/// <summary>
		/// Empty constructor used by Multifile Source.
		/// Shouldn't initialize anything (e.g. scans_ to Count = 0)
		/// </summary>
		protected Source()
		{
			scans_ = new Dictionary<int, Scan>();
		}

		#region IDispose

		/// <summary>
		/// Destructor.
		/// </summary>
		~Source()
		{
			Dispose(false);
		}

		#endregion IDispose

		#region Methods

		/// <summary>
		/// See <see cref="ISource.FindScan(mdroapi.IScan)"/>
		/// </summary>
		/// <param name="scan"></param>
		/// <returns></returns>
		public Scan FindScan(mdroapi.IScan scan)
		{
			// The lookup only searches the local scan cache, and only when the scan belongs to
			// this data source. A scan that is not cached yet returns null, even if it exists in
			// the file.
			if (scans_ != null && (scan as mdroapi.Scan).SourceId == MdroDataSourceId)
				return scans_.Values.Where(s => s.MdroScanId == scan.Id).FirstOrDefault();

			return null;
		}


		/// <summary>
		/// See <see cref="ISource.Scan(int)"/>
		/// </summary>
		/// <param name="iScan"></param>
		/// <returns></returns>
		public Scan Scan(int iScan)
		{
			// The cache is recreated here after Unload has set it to null.
			if (scans_ == null)
				scans_ = new Dictionary<int, Scan>();

			Scan scan = null;
			// Make this synchronous. It's needed when getting scans on different threads
			// Should be pretty quick anyway
			lock (scans_)
			{
				// The check and the insert happen under one lock, so two threads asking for the
				// same index get the same Scan instance.
				bool cached = scans_.ContainsKey(iScan);
				scan = cached ? scans_[iScan] : new Scan(this, iScan);

				if (!cached)
					scans_[iScan] = scan;
			}
			return scan;
		}

		/// <summary>
		/// Gets the collection index of the Scan with the supplied ScanId
		/// </summary>
		/// <param name="scanId">Scan#</param>
		/// <returns>Scan Index</returns>
		public int? GetIndexOfScanId(int scanId)
		{
			Dictionary<int, int> cache = null;
			// The lookup is held through a weak reference, so the garbage collector may reclaim it
			// between calls. When that happens it is rebuilt from the full scan collection, which
			// costs a pass over every scan.
			if (scanIdToIndex_ == null || scanIdToIndex_.TryGetTarget(out cache) == false)
			{
				EnumerationExtensions.LogMessage(ErrorCodes_e.DB1_CREATING_LOOKUP, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, "ScanID to collection index");

				cache = new Dictionary<int, int>();
				int count = MdroScanCollection.Count;

				if (PurifierApiEnvironment.MaxThreads > 1)
				{
					using(CancellationTokenSource cts = new CancellationTokenSource())
					{
						ParallelOptions parOpts = new ParallelOptions { MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads, CancellationToken = cts.Token };
						try
						{
							ConcurrentBag<Tuple<int, int>> tempBag = new ConcurrentBag<Tuple<int, int>>();

							// Collection indices are 1-based, so the range runs from 1 to count
							// inclusive. For example, count = 3 visits indices 1, 2 and 3.
							Parallel.For(1,
										 count + 1,
										 parOpts,
										(i) =>
										{
											tempBag.Add(new Tuple<int, int>(MdroScanCollection[i].Id, i));
										});

							// The bag is drained serially after the parallel pass because
							// Dictionary is not safe for concurrent writes. If two scans share an
							// Id, the one read last wins, and in the parallel path that order is
							// not fixed.
							foreach (Tuple<int, int> item in tempBag)
							{
								cache[item.Item1] = item.Item2;
							}
						}
						catch (OperationCanceledException)
						{ }
					}
				}
				else
				{
					for (int i = 1; i <= count; i++)
					{
						cache[MdroScanCollection[i].Id] = i;
					}
				}

				if (scanIdToIndex_ == null)
					scanIdToIndex_ = new WeakReference<Dictionary<int, int>>(cache);
				else
					scanIdToIndex_.SetTarget(cache);
			}

			// A null return means the Id is not present in this source's scan collection. It is
			// not an error.
			if (cache.ContainsKey(scanId))
				return cache[scanId];

			return null;
		}


		/// <summary>
		/// See <see cref="ISource.FindScanById(int)"/>
		/// </summary>
		/// <param name="scanId"></param>
		/// <returns></returns>
		public Scan FindScanById(int scanId)
		{
			if (scanId < 1)
				return null;

			if (scans_ != null)
			{
				// The cache is keyed by collection index, not scan Id. An entry under the same
				// number only counts as a match when its MdroScanId equals scanId.
				if (scans_.ContainsKey(scanId) && scans_[scanId].MdroScanId == scanId)
					return scans_[scanId];
			}

			int? index = GetIndexOfScanId(scanId);
			if (index != null)
				return Scan((int)index);

			mdroapi.ScanCollection collection = MdroScanCollection;

			if (this.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet(quasanix.msparser.ms_loggingmonitor.Level_e.ProfileLevel, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore))
				this.Project.ProjectManager.getLoggingMonitor().LogMessage(string.Format("Searching for {0}", scanId), quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, quasanix.msparser.ms_loggingmonitor.Level_e.ProfileLevel, 263070);

			try
			{
				int count = collection.Count;

				if (PurifierApiEnvironment.MaxThreads > 1)
				{
					using (CancellationTokenSource cts = new CancellationTokenSource())
					{
						ParallelOptions parOpts = new ParallelOptions { MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads, CancellationToken = cts.Token };
						Scan result = null;

						try
						{
							// This linear scan is only reached when the Id lookup above found
							// nothing. The first matching iteration cancels the loop, and the
							// resulting OperationCanceledException is swallowed, so result is
							// returned.
							Parallel.For(1,
										 count + 1,
										 parOpts,
							(i) =>
							{
								if (collection[i].Id == scanId)
								{
									result = Scan(i);
									cts.Cancel();
								}
							});
						}
						catch (OperationCanceledException)
						{ }

						return result;
					}
				}
				else
				{
					for (int i = 1; i <= count; i++)
					{
						if (collection[i].Id == scanId)
						{
							return Scan(i);
						}
					}
				}
			}
			finally
			{
				if (this.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet(quasanix.msparser.ms_loggingmonitor.Level_e.ProfileLevel, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore))
					this.Project.ProjectManager.getLoggingMonitor().LogMessage(string.Format("Finished searching for {0}", scanId), quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, quasanix.msparser.ms_loggingmonitor.Level_e.ProfileLevel, 263070);
			}

			return null;
		}


		/// <summary>
		/// See <see cref="ISource.CreateSpectrum(int, int)"/>
		/// </summary>
		/// <param name="minScanNumber"></param>
		/// <param name="maxScanNumber"></param>
		/// <returns></returns>
		public Spectrum CreateSpectrum(int minScanNumber, int maxScanNumber = -1)
		{
			// A maxScanNumber of zero or less, including the default of -1, gives a spectrum
			// covering only minScanNumber.
			if (maxScanNumber > 0)
				return new Spectrum(minScanNumber, maxScanNumber, this);
			else
				return new Spectrum(minScanNumber, minScanNumber, this);
		}


		/// <summary>
		/// See <see cref="ISource.CreateSummedScan(int, int)"/>
		/// </summary>
		/// <param name="minScanId"></param>
		/// <param name="maxScanId"></param>
		/// <returns></returns>
		public SummedScan CreateSummedScan(int minScanId, int maxScanId = -1)
		{
			SummedScan item;

			// The same rule as CreateSpectrum applies here: a maxScanId of zero or less makes a
			// single-scan range.
			if (maxScanId > 0)
				item = new SummedScan(this, minScanId, maxScanId);
			else
				item = new SummedScan(this, minScanId, minScanId);

			if (SummedScans == null)
				SummedScans = new SummedScansCollection(this);

			SummedScans.Add(item);

			// In an independent multifile setup the summed scan is recorded against the project
			// index rather than this source's index.
			if (Project.ProjectManager.IsIndependentMultifile)
				Project.ProjectManager.DistillerData.SummedScans.AddSummedScan(minScanId, maxScanId, Project.Index);
			else
				Project.ProjectManager.DistillerData.SummedScans.AddSummedScan(minScanId, maxScanId, Index);

			RaisePropertyChanged("SummedScans");
			return item;
		}


		/// <summary>
		/// See <see cref="ISource.DeleteSummedScan(SummedScan)"/>
		/// </summary>
		/// <param name="summedScan"></param>
		/// <returns></returns>
		public bool DeleteSummedScan(SummedScan summedScan)
		{
			if (HasSummedScans)
			{
				// When there are no summed scans, this returns false without logging. A warning is
				// logged only when a non-empty collection does not contain the item.
				bool wasRemoved = SummedScans.Remove(summedScan);

				if (wasRemoved)
				{
					RaisePropertyChanged("SummedScans");
					return wasRemoved;
				}
				else
				{
					Project.ProjectManager.getLoggingMonitor().logMessage(quasanix.msparser.ms_loggingmonitor.Level_e.WarningLevel, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, 263067, "Failed to remove SummedScan from collection on Project " + Project.Index, 0);
				}
			}

			return false;
		}


		#region Load/Unload

		/// <summary>
		/// See <see cref="ISource.SilentLoad()"/>
		/// </summary>
		public virtual void SilentLoad()
		{
			if (!IsLoaded)
			{
				// The log monitor is attached only while the collection opens, and is detached
				// again after Load.
				Project.MdroDataSourceCollection.LogMonitor = Project.ProjectManager.MdroLogMonitor;
				Project.MdroDataSourceCollection.DoOpenColln(Project.MdroDataSourceSpecCollection, true);
				Load();
				Project.MdroDataSourceCollection.LogMonitor = null;
			}
		}


		/// <summary>
		/// Attempts to unload the large data associated with this source.
		/// Should not throw an error that the data couldn't be loaded (as it was before)
		/// Should not attempt to load the data either.
		/// </summary>
		internal void SilentUnload()
		{
			Unload();
		}


		/// <summary>
		/// See <see cref="ISource.ProcessingOptionsUpdated()"/>
		/// </summary>
		internal virtual void ProcessingOptionsUpdated()
		{
			// If processing options have been updated, need to clear the cached spectra
			// in the Scan class, otherwise the scans won't be processed using the new params
			if (scans_ != null)
			{
				foreach (var scan in scans_.Values)
					scan.ClearSpectrum();
			}
		}

		/// <summary>
		/// Loads the MDRO data for this source
		/// </summary>
		protected virtual void Load()
		{
			if (IsLoaded)
				return;

			// loaded_ is set before any lazy property is touched, because MdroDataSource,
			// MdroDataSourceHeader and MdroScanCollection all set IsLoaded = true when it is
			// false, which would call Load again and recurse. On failure the catch resets it to
			// false.
			loaded_ = true;

			try
			{
				// Just access various things from the mdroDataSourceSpec to make sure all the loading is done there first, before the datasource
				mdroapi.DataSourceSpec mdroDataSourceSpec = MdroDataSourceSpec;
				// These values are read only to force the spec to finish loading before the data
				// source object is fetched.
				mdroapi.mdroDataSourceFormat_e spectrumFormat = mdroDataSourceSpec.Format;
				string path = mdroDataSourceSpec.Path;
				int sample = mdroDataSourceSpec.Sample;

				MdroDataSource = this.Project.MdroDataSourceCollection[Index] as mdroapi.DataSourceObj;
				MdroDataSourceHeader = MdroDataSource.Header as mdroapi.DataSourceHeader;

				//this is quite an expensive operation as it creates all the scans in a collection
				MdroScanCollection = MdroDataSource.Scans as mdroapi.ScanCollection;

				// This only set once datasource/scancollection has loaded becuase by then we will know the format
				CanHavePrecursorCharge = true;
				CanHavePrecursorMzRatio = true;

				//Load'ey those fields!
				mdroapi.mdroExperimentType_e type = MdroDataSource.ExperimentType;
				// Only the TriplePlay and LCMSMS experiment types count as LC-MS.
				IsLcmsExperiment = (type == mdroapi.mdroExperimentType_e.mdroExperimentTypeTriplePlay || type == mdroapi.mdroExperimentType_e.mdroExperimentTypeLCMSMS);
	
			}
			catch (Exception ex)
			{			
				PurifierApiEnvironment.LoggingMonitor.LogException(ex, quasanix.msparser.ms_loggingmonitor.Source_e.SourceCore, true);

				// A failed load leaves the source unloaded and closes every open data source in
				// the project's collection, not just this one, before rethrowing as a
				// PurifierApiInternalException.
				loaded_ = false;

				if (Project != null && Project.MdroDataSourceCollection != null)
					Project.MdroDataSourceCollection.CloseAll();

				throw new PurifierApiInternalException(ex);
			}
		}


		/// <summary>
		/// Should never unload the headerCache_.
		/// </summary>
		protected virtual void Unload()
		{
			try
			{
				lock (unloadLock_)
				{
					// Summed scans are disposed and removed on unload, but the SummedScans
					// collection object itself is kept.
					if (SummedScans != null && SummedScans.Count > 0)
					{
						foreach (var scan in SummedScans)
							scan.Dispose();

						SummedScans.Clear();
					}

					if (scans_ != null)
					{
						scans_.Clear();
						scans_ = null;
					}

					try
					{
						// Null-reference and COM failures during teardown are ignored, so that
						// unload can still finish and clear loaded_.
						MdroScanCollection = null;
						MdroDataSource = null;
						Project.MdroDataSourceCollection.CloseAll();
					}
					catch (NullReferenceException)
					{ }
					catch (COMException)
					{ }
				}
			}
			finally
			{
				loaded_ = false;
			}
		}



		/// <summary>
		/// </summary>
		protected void loadPurifierHeader()
		{
			// The lightweight header is read straight from the spec's active path, so metadata
			// getters can answer without opening the full data source. Unload never clears it;
			// only Dispose does.
			headerCache_ = new PurifierDataSourceHeader();
			headerCache_.Load(MdroDataSourceSpec.ActivePath, MdroDataSourceSpec.Sample, MdroDataSourceSpec.Format, true);
		}

		#endregion Load/Unload

		#endregion Methods

		#region Events
		/// <summary>
		/// This property should be raised whenever there are changes made to scans, panels or the whole source. 
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Raise the property changed if any subscribers are registered.
		/// </summary>
		protected void RaisePropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}
		#endregion Events

		/// <summary>
		/// Dispose Module
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposedValue == false)
			{
				if (disposing)
				{
					if (scans_ != null)
					{
						foreach (var vScan in scans_.Values)
							vScan.Dispose();

						scans_ = null;
					}

					// The scans are disposed first and scans_ is set to null, so Unload's own
					// clearing of the cache is skipped.
					if (IsLoaded)
						SilentUnload();

					if (headerCache_ != null)
					{
						headerCache_.Dispose();
						headerCache_ = null;
					}

					// don't set to null in inherited classes
					Project = null;
				}

				// set large fields to null.
				MdroScanCollection = null;
				MdroDataSourceHeader = null;
				MdroDataSource = null;
				PropertyChanged = null;

				disposedValue = true;
			}
		}

		private bool disposedValue = false;   

		/// <summary>
		/// See <see cref="IDisposable.Dispose"/>
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}


		/// <summary>
		/// Iterate over all Scan objects for this Source, where Scans is a collection of all Scan objects.
		/// </summary>
		/// <returns><see cref="Scan"/></returns>
		public IEnumerator<Scan> GetEnumerator()
		{
			// Scans are created lazily by index from 1 to ScanCount. Enumerating loads the source
			// and fills the cache with every scan.
			int nScans = ScanCount;
			for (int s = 1; s <= nScans; s++)
			{
				var item = Scan(s);
				yield return item;
			}
		}


		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

/*
 * Keeps, for each data source id, the scan id and retention time in seconds of the scans of one
 * kind, plus the retention times of every scan, and answers index lookups against the current
 * source. Init picks survey (MS level 1) or zoom scans, and picking a different kind empties every
 * cached list. ChangeScanCollection must run before any lookup: it reuses a cached source or
 * builds one, serially or with Parallel.For, then sorts both lists. GetMSIndex, GetRTIndex, ScanID
 * and RT read the selected scans, and CalcRTRange reads the full retention list. Build errors,
 * cancellation included, are stored on ErrorHandler and logged, not thrown.
 */
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using mdroapi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quasanix.purifier_api.xic
{
	public class MultipleXIC
	{
		public enum XICSource_e
		{
			survey,
			zoom,
			unknown,
		}

		private XICSource_e source_;

		/// <summary>
		/// Both dictionaries are keyed by data source id, and rtScans_ and allRt_ point at the
		/// entries of the current source.
		/// </summary>
		private Dictionary<int, List<Tuple<int, double>>> dsRtScans_;
		private List<Tuple<int, double>> rtScans_;

		// used when going msScan to msScan
		private Dictionary<int, List<double>> dsAllRt_;
		private List<double> allRt_;
		/// <summary>
		/// Starts at -1, so nothing counts as the current source until ChangeScanCollection sets
		/// it.
		/// </summary>
		private int dataSourceID_;

		private ErrorHandler errors_;

		private XICSource_e source
		{
			get
			{
				return source_;
			}
			set
			{
				// Changing the kind clears all sources, because their lists were filtered by the
				// old kind.
				if (source_ != value)
				{
					clear();
					source_ = value;
				}
			}
		}

		public int Count
		{
			get
			{
				if (rtScans_ == null)
					return 0;

				return rtScans_.Count;
			}
		}

		public ErrorHandler ErrorHandler
		{
			get
			{
				if (errors_ == null)
					errors_ = ErrorHandlerHelper.CreateErrorHandler();

				return errors_;
			}
		}

		public bool IsValid
		{
			get
			{
				return ErrorHandler.isValid();
			}
		}

		public MultipleXIC()
		{
			dataSourceID_ = -1;
		}

		public void Init(XICSource_e src)
		{
			source = src;
		}

		/// <summary>
		/// Also creates the dictionary on first use, which ChangeScanCollection depends on.
		/// </summary>
		public bool IsDatasourceFound(int datasourceID)
		{
			if (dsRtScans_ == null)
				dsRtScans_ = new Dictionary<int, List<Tuple<int, double>>>();

			return dsRtScans_.ContainsKey(datasourceID);
		}

		/// <summary>
		/// Returns the data source id that was current before the call. The early exit applies only
		/// when the same source is asked for again and it already has selected scans.
		/// </summary>
		internal int ChangeScanCollection(IScanCollection3 scanCol, int dataSourceID = 1)
		{
			int retval = dataSourceID_;
			try
			{
				if ((dataSourceID_ == dataSourceID) && (rtScans_ != null) && (rtScans_.Count > 0))
				{
					return retval;
				}
				dataSourceID_ = dataSourceID;

				if (dsAllRt_ == null)
					dsAllRt_ = new Dictionary<int, List<double>>();

				if (rtScans_ == null)
					rtScans_ = new List<Tuple<int, double>>();
				if (allRt_ == null)
					allRt_ = new List<double>();

				// dataSourceID_ is already switched at this point, even if the warning path then
				// returns without building lists.
				if (!IsDatasourceFound(dataSourceID))
				{
					if (scanCol != null)
					{
						dsRtScans_[dataSourceID] = new List<Tuple<int, double>>();
						rtScans_ = dsRtScans_[dataSourceID];

						dsAllRt_[dataSourceID] = new List<double>();
						allRt_ = dsAllRt_[dataSourceID];

					}
					else
					{
						ErrorHandler.addError(ErrorCodes_e.ERR_WARNING, "MultipleXIC::ChangeScanCollection");
						return retval;
					}
				}
				else
				{
					rtScans_ = dsRtScans_[dataSourceID];

					allRt_ = dsAllRt_[dataSourceID];
					return retval;
				}

				// Scans are indexed from 1 to Count in both loops below.
				var numScans = scanCol.Count;
				var testScan = scanCol[numScans].Id;

				// Parallel only pays when the environment flag is set and there are more scans
				// than MaxThreads: with MaxThreads 8, 100 scans give 8 threads, while 5 scans give
				// min 5, which is not below 5, so the loop runs serially.
				int numThreads = 1;
				bool? isMDROn = PurifierApiEnvironment.IsMDRONTA;
				if (isMDROn == true)
					numThreads = Math.Min(PurifierApiEnvironment.MaxThreads, numScans);

				if (numScans <= numThreads)
					numThreads = 1;

				if (numThreads > 1)
				{
					QueueWrapper<Tuple<int, double>> rtScansWrapper = new QueueWrapper<Tuple<int, double>>(rtScans_, true);
					QueueWrapper<double> allRTWrapper = new QueueWrapper<double>(allRt_, true);
					var pOption = new ParallelOptions()
					{
						MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads,
						CancellationToken = PurifierProgressPump.GetDefaultProgressPump().CancellationToken
					};

					try
					{
						// Scans are appended in whatever order they finish, so the sorts below are
						// what put the lists in order. If the task is cancelled, the partial lists
						// are dropped from the cache and an error is recorded.
						System.Threading.Tasks.Parallel.For(1, scanCol.Count + 1, pOption, (i) =>
						{
							PurifierProgressPump.GetDefaultProgressPump().CancellationToken.ThrowIfCancellationRequested();
							var s = scanCol[i];
							bool valid = false;
							if (source == XICSource_e.survey || source == XICSource_e.zoom)
							{
								ScanType scanType = (s as IScan3).Type2;
								if (source == XICSource_e.survey && scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassMS && scanType.MSLevel == 1)
									valid = true;
								else if (source == XICSource_e.zoom && scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassZoom)
									valid = true;
							}
							if (valid)
								rtScansWrapper.Enqueue(new Tuple<int, double>(s.Id, s[mdroUnits_e.mdroUnitsSeconds]));

							allRTWrapper.Enqueue(s[mdroUnits_e.mdroUnitsSeconds]);
						});
					}
					catch (OperationCanceledException)
					{
						dsRtScans_.Remove(dataSourceID);
						dsAllRt_.Remove(dataSourceID);
						rtScans_ = new List<Tuple<int, double>>();
						allRt_ = new List<double>();
						throw;
					}
				}
				else
				{
					// With the unknown kind no scan is selected, yet every scan's time still goes
					// into allRt_.
					for (int i = 1; i <= numScans; ++i)
					{
						var s = scanCol[i] as IScan3;
						ScanType scanType = s.Type2;

						var valid = false;
						if (source == XICSource_e.survey)
						{
							if (scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassMS && scanType.MSLevel == 1)
								valid = true;
						}
						else if (source == XICSource_e.zoom)
						{
							if (scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassZoom)
								valid = true;
						}

						if (valid)
						{
							rtScans_.Add(new Tuple<int, double>(s.Id, s[mdroUnits_e.mdroUnitsSeconds]));
						}
						allRt_.Add(s[mdroUnits_e.mdroUnitsSeconds]);
					}
				}

				// The two sorts touch separate lists, so they may run side by side. Ties in time
				// are ordered by scan id, e.g. (7, 12.5) and (3, 12.5) end up as 3 then 7.
				Action one = () =>
						 {
							 allRt_.Sort();
						 };
				Action two = () =>
						 {
							 rtScans_.Sort(System.Collections.Generic.Comparer<Tuple<int, double>>.Create((t1, t2) =>
								 {
									 if (t1.Item2 == t2.Item2)
										 return t1.Item1.CompareTo(t2.Item1);
									 return t1.Item2.CompareTo(t2.Item2);
								 }));
						 };
				if (PurifierApiEnvironment.MaxThreads > 1)
				{
					Task ts = Task.Factory.StartNew(() =>
					{
						System.Threading.Tasks.Parallel.Invoke(one, two);
					});
					ts.WaitForCompleted();
				}
				else
				{
					one();
					two();
				}
			}
			catch (Exception exc)
			{
				// The catch also receives the rethrown cancellation, after the partial lists have
				// been dropped.
				PurifierApiInternalException pae = new PurifierApiInternalException(exc);
				ErrorHandler.addError(pae.ErrorCode, pae.Message);
				ms_loggingmonitor.getDefaultMonitor().LogException(exc, (ms_loggingmonitor.Source_e)6, PurifierApiEnvironment.IsLogExceptionStackTrace);
			}
			return retval;
		}

		/// <summary>
		/// The target is kept in a field because isMSIndex reads it. An unknown id returns the last
		/// index, which is -1 when the list is empty.
		/// </summary>
		public Int32 GetMSIndex(Int32 scanID)
		{
			targetScanID_ = scanID;
			int idx = rtScans_.FindIndex(isMSIndex);
			if (idx == -1)
				idx = rtScans_.Count - 1;
			return idx;
		}

		int targetScanID_;
		private Boolean isMSIndex(Tuple<int, double> rt)
		{
			return rt.Item1 == targetScanID_;
		}


		/// <summary>
		/// Returns the last selected scan whose time is at or below rt, clamped to 0: with times
		/// 10, 20, 30, rt 25 gives 1, rt 20 gives 1, rt 5 gives 0 and rt 35 gives 2.
		/// </summary>
		public Int32 GetRTIndex(Double rt)
		{
			for (Int32 i = 0; i < rtScans_.Count; i++)
			{
				if (rtScans_[i].Item2 > rt)
				{
					if (i != 0)
					{
						return i - 1;
					}
					else
						return i;
				}
			}
			return rtScans_.Count - 1;
		}

		public Double CalcRTRange(Double rtStart)
		{
			// With times 10, 20, 30: rtStart 20 is found at 1 and gives 30; rtStart 15 gives ~1,
			// so 20; rtStart 30 and rtStart 35 both end at the last value, 30. The list must not
			// be empty.
			int idx = allRt_.BinarySearch(rtStart);

			// If the index is negative, it represents the 'bitwise complement' of the next larger element in the array.
			// So we need to '~' it to get the actual index of the next-larger element. If there's only one
			// element in the list, e.g. scan 1 in full type, then this next one will be beyond the end of the list, hence
			// we check for that and set it back to the list end if it is out of range.
			if (idx < 0)
			{
				Int32 complIdx = ~idx;
				if (complIdx >= allRt_.Count)
					complIdx = allRt_.Count - 1;

				if (complIdx >= 0)
				{
					if (allRt_[complIdx] >= rtStart)
					{
						return allRt_[complIdx];
					}
					else if (complIdx + 2 < allRt_.Count)
					{
						return allRt_[complIdx + 2];
					}
				}
			}
			else
			{
				if ((idx + 1) < allRt_.Count)
					return allRt_[idx + 1];
			}
			return allRt_[allRt_.Count - 1];
		}

		public Int32 ScanID(Int32 idx)
		{
			// Indexes past the end are clamped to the last entry, but negative ones are not.
			if (idx >= rtScans_.Count) idx = rtScans_.Count - 1;
			return rtScans_[idx].Item1;
        }

		public Double RT(Int32 idx)
		{
			if (idx >= rtScans_.Count) idx = rtScans_.Count - 1;
			return rtScans_[idx].Item2;
		}

		/// <summary>
		/// Emptying the lists in place also empties rtScans_ and allRt_ when they point at them, so
		/// the next ChangeScanCollection builds them again.
		/// </summary>
		private void clear()
		{
			if (dsRtScans_ != null)
			{
				foreach (List<Tuple<int, double>> list in dsRtScans_.Values)
				{
					list.Clear();
				}
				dsRtScans_.Clear();
			}

			if (dsAllRt_ != null)
			{
				foreach (List<double> list in dsAllRt_.Values)
				{
					list.Clear();
				}
				dsAllRt_.Clear();
			}

		}
	}
}

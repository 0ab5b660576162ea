using mdroapi;
using System.Collections.Generic;
using System;
using quasanix.msparser;
using static quasanix.msparser.ms_loggingmonitor;
using System.Threading.Tasks;
using quasanix.purifier_api.distillerdata;
using static quasanix.purifier_api.internalclasses.MSUtils;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.errors;
using static quasanix.purifier_api.errors.EnumerationExtensions;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.resources;
using PurifierApiExtensionMethods;
using System.IO;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Spectrum summed over an inclusive scan range of a Source, or wrapping an existing spectrum.
    /// Init copies the points into local arrays, which CalcXICValue, CalculateBaseline and
    /// CalcNumPointsFindMinIntensity then read.
    /// </summary>
    public class Spectrum : IProfileData, ErrorHandler, IDisposable
    {
        #region fields

        private int startIndex_;
        private int endIndex_;
        protected mdroapi.Spectrum spectrum_;
        private Source source_;
        private double[] xVals_;
        private double[] yVals_;
        private double[] baseline_;
        private ErrorHandler errorHandler_;
        private bool initialised_;
        private bool disposedValue;

        #endregion

        #region properties

        public int MinScanNumber
        {
            get { return startIndex_; }
            private set { startIndex_ = value; }
        }

        public int MaxScanNumber
        {
            get { return endIndex_; }
            private set { endIndex_ = value; }
        }

        public Source Source
        {
            get { return source_; }
            private set { source_ = value; }
        }

        public virtual mdroapi.Spectrum MdroSpectrum
        {
            get
            {
                if (spectrum_ == null)
                {
                    // Built lazily on first access, so constructing a Spectrum from a scan range
                    // costs nothing until data is needed.
                    spectrum_ = Source.Distiller.CreateSpectrum(Source.MdroScanCollection.Subset(MinScanNumber, MaxScanNumber));
                }
                return spectrum_;
            }
            private set { spectrum_ = value; }
        }

        public int Count
        {
            get { return MdroSpectrum.Count; }
        }

        public bool IsCentroided
        {
            get { return MdroSpectrum.IsCentroided; }
        }

        public mdroScanType_e ScanType
        {
            get { return MdroSpectrum.ScanType; }
        }

        public ScanType ScanType2
        {
            get { return MdroSpectrum.ScanType2; }
        }

        public double XMax
        {
            get { return MdroSpectrum.XMax; }
        }

        public double XMin
        {
            get { return MdroSpectrum.XMin; }
        }

        public mdroUnits_e XUnits
        {
            get { return MdroSpectrum.XUnits; }
        }

        public double YMax
        {
            get { return MdroSpectrum.YMax; }
        }

        public double YMin
        {
            get { return MdroSpectrum.YMin; }
        }

        public mdroUnits_e YUnits
        {
            get { return MdroSpectrum.YUnits; }
        }

        public IScanCollection2 Scans
        {
            get { return MdroSpectrum.Scans; }
        }
        #endregion


        #region constructors
        public Spectrum(int minScanNumber, int maxScanNumber, Source source)
        {
            errorHandler_ = ErrorHandlerHelper.CreateErrorHandler();

            // Arguments given in reverse order are swapped, so MinScanNumber is never greater than
            // MaxScanNumber. For example (12, 5) gives 5..12.
            MinScanNumber = (minScanNumber <= maxScanNumber) ? minScanNumber : maxScanNumber;
            MaxScanNumber = (minScanNumber <= maxScanNumber) ? maxScanNumber : minScanNumber;

            Source = source;

        }

        /// <summary>
        /// No scan range or Source is set here, so MinScanNumber and MaxScanNumber stay 0.
        /// MdroSpectrum must therefore be non-null, or the lazy getter will need a Source.
        /// </summary>
        public Spectrum(ISpectrum spectrum)
        {
            errorHandler_ = ErrorHandlerHelper.CreateErrorHandler();

            MdroSpectrum = spectrum as mdroapi.Spectrum;
        }

        #endregion

        #region Methods



        /// <summary>
        /// Reads through MdroSpectrum, so a spectrum built from a scan range is created on first
        /// use. Returns true only when y is a double; both outputs stay -1 for values that are not
        /// doubles.
        /// </summary>
        public bool GetXY(int index, out double xVal, out double yVal)
        {
            xVal = -1;
            yVal = -1;
            bool resultX = false;
            MdroSpectrum.GetXY(index, out object x, out object y);
            if (x != null && x is double)
            {
                xVal = (double)x;
                resultX = true;
            }
            if (y != null && y is double)
            {
                yVal = (double)y;
                if (!resultX)
                { resultX = true; }
            }
            else
            {
                resultX = false;
            }

            return resultX;
        }

        public void ExportProfileData(string filename, int numDecimalPlaces, PurifierProgressPump progress = null)
        {

            using (var sw = new StreamWriter(filename))
            {
                ExportProfileData(sw, numDecimalPlaces, progress);
            }
        }

        /// <summary>
        /// Any failure is wrapped in PurifierApiInternalException, reported to the progress item as
        /// an error, and rethrown. The writer belongs to the caller and is not closed here.
        /// </summary>
        public void ExportProfileData(TextWriter swOut, int numDecimalPlaces, PurifierProgressPump progress = null)
        {
            long progressId = 0;
            if (progress != null)
            {
                progressId = progress.AddProgressItem(1, TaskNames.TASK_EXPORTPROFILE, true, false, true);
            }
            try
            {

                MSUtils.ExportProfileData(this, swOut, numDecimalPlaces, progress);
            }
            catch (Exception e)
            {
                PurifierApiInternalException purifierEx = new PurifierApiInternalException(e);
                if (progress != null)
                {
                    progress.UpdateProgress(progressId, 1, 100, 100, false, purifierEx.Message, ProgressStatus.Error);
                }
                throw purifierEx;
            }
        }


        public bool GetPointXY(int index, out double x, out double y)
        {
            return this.GetXY(index, out x, out y);
        }

        /// <summary>
        /// An empty spectrum leaves initialised_ false and only records a warning, and a copy
        /// cancelled through the default progress pump leaves it false too, so callers that
        /// initialise on demand will try again next time.
        /// </summary>
        public void Init(bool baseline = true, int average = 1, int noThreads = 1)
        {
            try
            {
                if (MdroSpectrum.Count <= 0)
                {
                    initialised_ = false;
                    addError(ErrorCodes_e.ERR_MDRO_WARNING, "No data in spectrum", 900);
                    return;
                }

                double[,] pData = MdroSpectrum._XYValues;
                // Every intensity is divided by average. For example, with average = 3 a raw y of
                // 300 is stored as 100. A value of 0 gives infinities or NaN.
                double dAverage = average;

                int lower = pData.GetLowerBound(0);
                int noPoints = pData.GetUpperBound(0) - lower + 1;
                xVals_ = new double[noPoints];
                yVals_ = new double[noPoints];
                if (baseline || baseline_ == null)
                {
                    // When baseline is false, baseline_ keeps its old value; a spectrum that has
                    // none yet gets a zero baseline, which CalcXICValue and CalculateBaseline read.
                    baseline_ = new double[noPoints];
                }
                if (noThreads < 1)
                {
                    noThreads = 1;
                }
                ParallelOptions poptions = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = noThreads,
                    CancellationToken = PurifierProgressPump.GetDefaultProgressPump().CancellationToken
                };
                try
                {
                    // Each index writes only its own slot, so the points can be copied in parallel
                    // without locking.
                    Parallel.For(0, noPoints, poptions, i =>
                    {
                        PurifierProgressPump.GetDefaultProgressPump().CancellationToken.ThrowIfCancellationRequested();
                        double y = pData[i, 1];
                        double x = pData[i, 0];
                        xVals_[i] = x;
                        yVals_[i] = y / dAverage; ;
                    });
                }
                catch (OperationCanceledException)
                {
                    initialised_ = false;
                    return;
                }
                initialised_ = true;
            }
            catch (Exception e)
            {
                PurifierApiInternalException purifierEx = new PurifierApiInternalException(e);
                addError(purifierEx.ErrorCode, purifierEx.Message);

                getLoggingMonitor().LogException(e, Source_e.EXTERNAL, PurifierApiEnvironment.IsLogExceptionStackTrace);
                initialised_ = false;
            }
        }

        public double CalcXICValue(double minMz, double maxMz)
        {
            if (!initialised_)
            {
                if (getLoggingMonitor().IsLogLevelSet(Level_e.WARNING, Source_e.EXTERNAL))
                {
                    getLoggingMonitor().logMessage(Level_e.WARNING, Source_e.EXTERNAL, (int)ErrorCodes_e.ERR_WARNING,
                        string.Format(ErrorMessages.ERR_WARNING, "CalcXICValue called on uninitialised Spectrum.  Initialising using default settings [baseline=true, average=1]"));
                }
                // A MaxThreads value of -1 means use one thread per processor.
                int numThreads = PurifierApiEnvironment.MaxThreads;
                if (numThreads == -1)
                {
                    numThreads = Environment.ProcessorCount;
                }
                Init(true, 1, numThreads);
            }

            // A window lying wholly outside the data range contributes nothing. This check relies
            // on xVals_ being in ascending m/z order.
            if (xVals_ == null || xVals_.Length == 0 || maxMz < xVals_[0] || minMz > xVals_[xVals_.Length - 1])
            {
                return 0.0;
            }
            int start = 0;
            if (minMz > xVals_[0])
            {
                int left = 0;
                int right = xVals_.Length - 1;
                while (true)
                {
                    // The search narrows to the first index whose x exceeds minMz, or exactly
                    // matches it. The invariant is x[left] < minMz < x[right]. For x = {1,2,3,4}
                    // and minMz = 2.5 it gives start = 2.
                    if (left == right - 1)
                    {
                        start = right;
                        break;
                    }
                    else
                    {
                        int mid = (left + right) / 2;
                        double xVal = xVals_[mid];

                        if (xVal == minMz)
                        {
                            start = mid;
                            break;
                        }
                        if (xVal > minMz)
                        {
                            right = mid;
                            continue;
                        }
                        else
                        {
                            left = mid;
                        }
                    }
                }
            }
            double intensity = 0.0;
            // Sums baseline-subtracted intensity over the closed window [minMz, maxMz].
            while (start < xVals_.Length && xVals_[start] <= maxMz)
            {
                intensity += yVals_[start] - baseline_[start];
                start++;
            }
            return intensity;
        }

        public void CalculateBaseline()
        {
            // Read the platform use baseline correction off registry. If QuantDisableBaseline is
            // enabled, we skip the calculation and return as the data for 
            // a (total) spectrum baseline will not be required.
            if (RegistryHelper.ReadInt("Settings", "QuantDisableBaseline", 0, RegistryHelper.RegistryKey_e.Distiller) > 0)
            {
                return;
            }

            if (!initialised_)
            {
                if (getLoggingMonitor().IsLogLevelSet(Level_e.WARNING, Source_e.EXTERNAL))
                {
                    getLoggingMonitor().logMessage(Level_e.WARNING, Source_e.EXTERNAL, (int)ErrorCodes_e.ERR_WARNING,
                        string.Format(ErrorMessages.ERR_WARNING, "CalculateBaseline called on uninitialised Spectrum.  Initialising using default settings [baseline=true, average=1]"));
                }
                int numThreads = PurifierApiEnvironment.MaxThreads;
                if (numThreads == -1)
                {
                    numThreads = Environment.ProcessorCount;
                }
                Init(true, 1, numThreads);
            }

            // A spectrum with no points has no baseline to calculate.
            if (xVals_ == null || xVals_.Length == 0)
            {
                return;
            }

            // The filter width is about a tenth of the point count, forced odd so there is a
            // centre element. For 1000 points it is 101. Results under 10 become the whole length,
            // and the width is capped at 999.
            int baselineWidth = ((xVals_.Length / 20) * 2) + 1;
            if (baselineWidth < 10)
            {
                baselineWidth = xVals_.Length;

            }
            if (baselineWidth > 999)
            {
                baselineWidth = 999;
            }
            if (getLoggingMonitor().IsLogLevelSet(Level_e.INFO, Source_e.EXTERNAL))
            {
                getLoggingMonitor().logMessage(Level_e.INFO, Source_e.EXTERNAL, (int)ErrorCodes_e.ERR_INFO,
                    EnumerationExtensions.GetErrorString(ErrorCodes_e.ERR_INFO, $"Baseline correct width {baselineWidth}", "Spectrum"));
            }
            List<double> tempData = new List<double>();
            tempData.AddRange(yVals_);

            List<double> tempBaseline = new List<double>();
            tempBaseline.AddRange(baseline_);

            // medianFilter writes the running median into tempBaseline; tempData is read but left
            // unchanged, so yVals_ keeps the raw intensities.
            medianFilter(tempData, baselineWidth, tempBaseline);
            yVals_ = tempData.ToArray();
            baseline_ = tempBaseline.ToArray();
        }

        /// <summary>
        /// Locate all the data points between two M/Z values and return the data point with the
        /// lowest and the number of points collected.
        /// </summary>
        /// <param name="minMz">The minimum M/Z value</param>
        /// <param name="maxMz">The maximum M/Z value</param>
        /// <param name="minIntensity">The minimum intensity value in the range [<paramref name="minMz"/>,&nbsp;<paramref name="maxMz"/>)</param>
        /// <returns>The number of data points collected</returns>
        public int CalcNumPointsFindMinIntensity(double minMz, double maxMz, out double minIntensity)
        {
            // Unlike CalcXICValue, this method does not initialise on demand: before Init has run,
            // as for an empty spectrum, no points are found.
            minIntensity = 0.0f;
            if (xVals_ == null || xVals_.Length == 0)
            {
                return 0;
            }
            if (minMz > xVals_[xVals_.Length - 1])
            {
                // To the right of the spectrum
                return 0;
            }
            if (maxMz < xVals_[0])
            {
                // To the left of the spectrum
                return 0;
            }
            // Find one value in the correct M/Z range to the right of and equal to minMZ (or to the left of maxMZ)
            int first = 0;
            int last = xVals_.Length - 1;
            // A binary search for minMz. If there is no exact match, first ends at the first index
            // with x > minMz.
            if (last > 0 && minMz > xVals_[0])
            {
                while (first <= last)
                {
                    var middle = (first + last) / 2; //Note: might need to worry about overflow condition with large values
                    if (minMz > xVals_[middle])
                    {
                        first = middle + 1;
                    }
                    else if (minMz < xVals_[middle])
                    {
                        last = middle - 1;
                    }
                    else
                    {
                        first = middle;
                        break;  //Exactly equals minMz
                    }
                }
            }
            else
            {
                if (maxMz < xVals_[0])
                {
                    return 0;
                }
                minMz = xVals_[0];
            }
            // Count the number of values in the given M/Z range
            if (first > xVals_.Length) return 0;

            // The window is half-open, [minMz, maxMz). If first equals Length, this indexes past
            // the end of the array.
            minIntensity = yVals_[first];
            int i = first;
            for (; i < xVals_.Length && xVals_[i] < maxMz; i++)
            {
                if (yVals_[i] < minIntensity)
                {
                    minIntensity = yVals_[i];
                }
            }
            return i - first;
        }

        /// <summary>
        /// A running median over a window of filtLen, centred on each point. index holds the
        /// window's source positions in sorted order, and indind maps each position back to its
        /// slot in index. Only the displaced part is re-sorted at each step instead of sorting the
        /// whole window.
        /// </summary>
        private void medianFilter(List<double> srcVals, int filtLen, List<double> filtValues)
        {
            try
            {
                //This version use sorted order arrays to restore correct ranking of items instead of
                //performing complete sorting each time
                if (srcVals == null || srcVals.Count == 0)
                {
                    filtValues.Resize(0, 0.0);
                    return;
                }
                // The output always matches the input length. Empty input gives empty output.
                filtValues.Resize(srcVals.Count, 0.0);
                int nelem = srcVals.Count;

                List<int> indind = new List<int>(new int[nelem]); //reverse mapping from indexes new position to old position
                List<int> index = new List<int>(new int[filtLen]); //a map of the elements within the filter

                // A window wider than the data shrinks to the data length, and midElem is computed
                // afterwards from the shrunk value.
                if (nelem < filtLen)
                {
                    filtLen = nelem;
                }
                int midElem = (filtLen - 1) / 2;

                indind[index[midElem]] = midElem;

                // The end points are copied unfiltered. The first midElem outputs grow a symmetric
                // window of 1, 3, 5… points.
                filtValues[0] = srcVals[0];
                int i = 1;
                for (; i <= midElem; i++)
                {
                    // first we add two new items to the sorted order and initial the last index (this will be
                    // dealt with in the correction
                    index[midElem + i] = (2 * i);
                    indind[index[midElem + i]] = midElem + i;
                    index[midElem - i] = (2 * i) - 1;
                    indind[index[midElem - i]] = midElem - i;

                    // This will sort only the part of the index that we have start to modify
                    filtPartialSort(srcVals, indind, index, midElem - i, midElem + i, midElem);
                    filtValues[i] = srcVals[index[midElem]];
                }
                // In the steady state the point that leaves the window has its slot reused for the
                // point entering. A re-sort is needed only when the entering point falls on the
                // other side of the current median from the one that left.
                for (; i < nelem - midElem; i++)
                {
                    // get left and mid index (so we don't have to look them up each time)
                    int left = indind[i - midElem - 1];
                    int mid = index[midElem];
                    // Retrieve the new element
                    double newElem = srcVals[i + midElem];
                    // Get the current mid element which is our pivot
                    double midElem1 = srcVals[mid];

                    // Adjust the sorted index so that the new element is in the correct sorted position
                    if (left > midElem)
                    {
                        if (newElem >= midElem1)
                        {
                            indind[index[left] = i + midElem] = left;
                        }
                        else
                        {
                            indind[index[left] = mid] = left;
                            indind[index[midElem] = i + midElem] = midElem;
                            filtPartialSort(srcVals, indind, index, 0, midElem, midElem);
                        }
                    }
                    else if (left < midElem)
                    {
                        if (newElem <= midElem1)
                        {
                            indind[index[left] = i + midElem] = left;
                        }
                        else
                        {
                            indind[index[left] = mid] = left;
                            indind[index[midElem] = i + midElem] = midElem;
                            filtPartialSort(srcVals, indind, index, midElem, filtLen - 1, midElem);
                        }
                    }
                    else
                    {
                        indind[index[midElem] = i + midElem] = midElem;
                        if (newElem > midElem1)
                        {
                            filtPartialSort(srcVals, indind, index, midElem, filtLen - 1, midElem);
                        }
                        else if (newElem < midElem1)
                        {
                            filtPartialSort(srcVals, indind, index, 0, midElem, midElem);
                        }
                    }
                    filtValues[i] = srcVals[index[midElem]];
                }
                // The tail mirrors the head, shrinking the window symmetrically towards the last
                // point.
                indind[index[midElem] = nelem - 1] = midElem;
                filtValues[nelem - 1] = srcVals[nelem - 1];

                for (i = 1; i < midElem; i++)
                {
                    // Tidy up last midElem elements
                    // first we add two new items to the sorted order and initial the last index (this will be
                    // dealt with in the correction
                    index[midElem + i] = nelem - 2 * i;
                    indind[index[midElem + i]] = midElem + i;
                    index[midElem - i] = nelem - 2 * i - 1;
                    indind[index[midElem - i]] = midElem - i;

                    // This will sort only the part of the index that we have start to modify
                    filtPartialSort(srcVals, indind, index, midElem - i, midElem + i, midElem);
                    filtValues[nelem - i - 1] = srcVals[index[midElem]];
                }
            }
            catch (Exception e)
            {
                PurifierApiInternalException purifierEx = new PurifierApiInternalException(e);
                addError(purifierEx.ErrorCode, purifierEx.Message);

                getLoggingMonitor().LogException(e, Source_e.EXTERNAL, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// Partial quicksort of index[b..e], using the value at slot m as pivot. It recurses only
        /// into the side that contains m, so the median slot ends up correct even if the rest is
        /// not fully ordered.
        /// </summary>
        private void filtPartialSort(List<double> srcVals, List<int> indind, List<int> index, int b, int e, int m)
        {
            //This function makes sure index is ordered in ascending order of srcValues in the range [b, e]

            int pivot_index_index = m;
            double pivot = srcVals[index[pivot_index_index]];
            int left = b;
            int right = e;

            while (left < right)
            {
                while (left < right && srcVals[index[right]] > pivot)
                {
                    right--;
                }
                while (left < right && srcVals[index[left]] <= pivot)
                {
                    left++;
                }
                if (left < right)
                {
                    swapIndexes(indind, index, left, right);
                }
                else if (left == e && pivot_index_index != left && srcVals[index[left]] < pivot)
                {
                    swapIndexes(indind, index, left, pivot_index_index);
                    pivot_index_index = left;
                }
            }

            right++;
            while (left >= m && srcVals[index[left]] == pivot)
            {
                left--;
            }

            if (left > pivot_index_index)
            {
                swapIndexes(indind, index, left, pivot_index_index);
                while (left >= m && srcVals[index[left]] == pivot)
                {
                    left--;
                }
            }

            if (left > b && m <= left)
            {
                filtPartialSort(srcVals, indind, index, b, left, m);
            }
            if (m >= right)
            {
                filtPartialSort(srcVals, indind, index, right, e, m);
            }
        }

        /// <summary>
        /// Swaps two slots in index and keeps indind consistent with them, so the two maps stay
        /// inverse.
        /// </summary>
        private void swapIndexes(List<int> indind, List<int> index, int _l, int r)
        {
            var t = index[_l];
            indind[index[_l] = index[r]] = _l;
            indind[index[r] = t] = r;
        }

        #endregion

        #region Interface IErrorHandler methods

        public void setLoggingMonitor(ms_loggingmonitor monitor)
        {
            errorHandler_.setLoggingMonitor(monitor);
        }

        public ms_loggingmonitor getLoggingMonitor()
        {
            return errorHandler_.getLoggingMonitor();
        }


        public bool isValid()
        {
            return errorHandler_.isValid();
        }

        public int getLastError()
        {
            return errorHandler_.getLastError();
        }

        public String getLastErrorString()
        {
            return errorHandler_.getLastErrorString();
        }

        public int getNumberOfErrors()
        {
            return errorHandler_.getNumberOfErrors();
        }

        public Level_e getErrorSeverity(int num = -1)
        {
            return errorHandler_.getErrorSeverity(num);
        }

        public void clearAllErrors()
        {
            errorHandler_.clearAllErrors();
        }

        public int getErrorNumber(int num = -1)
        {
            return errorHandler_.getErrorNumber(num);
        }

        public String getErrorString(int num = -1)
        {
            return errorHandler_.getErrorString(num);
        }

        public bool isCombineRepeats()
        {
            return errorHandler_.isCombineRepeats();
        }

        public void setCombineRepeats(bool flag)
        {
            errorHandler_.setCombineRepeats(flag);
        }

        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            errorHandler_.addError(ec, substitutions);
        }

        public void addError(ErrorCodes_e ec, string message)
        {
            errorHandler_.addError(ec, message);
        }
        #endregion

        public void mdro_OnLogMessage(mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
        }

        #region IDisposable Support
        /// <summary>
        /// Only drops the reference. The underlying spectrum object is not otherwise released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (spectrum_ != null)
                {
                    spectrum_ = null;
                }

                disposedValue = true;
            }
        }

        ~Spectrum()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

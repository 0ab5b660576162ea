/*
 * Computes an extracted ion chromatogram: for every MS1 scan inside a retention-time window, it
 * takes one intensity value for an m/z window and stores it as a point against that scan's
 * retention time. A constructor picks either a single source or a multi-source project, and that
 * choice decides which scan collection and Distiller engine are used. Init must run first; it
 * builds the filtered scan subset and resets the cursor and buffer. CalcOneXIC then handles one
 * scan per call, and CalcNow drives those calls with progress reporting and cancellation.
 * PurifierXIC returns the result only after the final call has copied the buffered points into it.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.ComponentModel;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using mdroapi;

namespace quasanix.purifier_api.xic
{
    /// <summary>
    /// Class used to calculate a single XIC
    /// </summary>
    public class XICCalculator : INotifyPropertyChanged
    {
        /// <summary>
        /// status of calculation
        /// </summary>
        public enum CalculationStatus_e
        {
            /// <summary>
            /// stNone is both the starting state and the state a successful Init sets. stSucceeded
            /// is set when all scans are done, stError when a scan fails, and stStopped when
            /// CalcNow is cancelled.
            /// </summary>
            stNone = 0,
            stCalc,
            stError,
            stStopped,
            stSucceeded
        }

        private CalculationStatus_e status_;
        /// <summary>
        /// Stays null when the project-manager constructor chooses a multi-source project;
        /// multisourceProject_ is used in its place.
        /// </summary>
        private ISource source_;
        /// <summary>
        /// These feature settings, with RetainFitData on, are placed on the Distiller only while
        /// getXICScan builds each single-scan spectrum.
        /// </summary>
        private DistillerFeatures distillerFeatures_;
        private ErrorHandler errors_;
        /// <summary>
        /// Built by Init as the MS1-only, time-bounded subset. It is indexed from 1 through
        /// currentIdx_.
        /// </summary>
        private ScanCollection subScanCollection_;

        private XIC xic_;

        public event PropertyChangedEventHandler PropertyChanged;

        private double rtMin_;
        private double rtMax_;
        private double minMz_;
        private double maxMz_;
        /// <summary>
        /// scanMax_ is the subset's scan count, and currentIdx_ is the next scan to process. Once
        /// currentIdx_ passes scanMax_, the next CalcOneXIC call finalises the XIC.
        /// </summary>
        private int scanMax_;
        private int currentIdx_;
        private ISpectrum spectrum_;
        private Spectrum purifierSpectrum_;

        /// <summary>
        /// Keyed by retention time in seconds. A multimap keeps two scans with the same time as
        /// separate points; each value is the scan id and its XIC value.
        /// </summary>
        private MultiMap<double, Tuple<int, double>> tmpXIC_;

        /// <summary>
        /// Set only by the project-manager constructor, when the single loaded project has more
        /// than one source.
        /// </summary>
        private IProject multisourceProject_;

        /// <summary>
        /// Gets the Distiller that should be used
        /// </summary>
        private Distiller Distiller
        {
            get
            {
                // The single source wins over the multi-source project. With neither set this
                // returns null, so getXICScan throws, and CalcOneXIC records that as an error.
                if (Source != null)
                {
                    return Source.Distiller;
                }
                else if (multisourceProject_ != null)
                {
                    return multisourceProject_.Distiller;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the ProjectManager that should be used
        /// </summary>
        private IProjectManager ProjectManager
        {
            get
            {
                if (Source != null)
                {
                    return Source.Project.ProjectManager;
                }
                else if (multisourceProject_ != null)
                {
                    return multisourceProject_.ProjectManager;
                }
                return null;
            }
        }

        /// <summary>
        /// status of calculation
        /// </summary>
        public CalculationStatus_e CalcStatus
        {
            get
            {
                return status_;
            }
            private set
            {
                // The event fires only on a real change, and listeners receive the property name
                // "Status".
                if (status_ != value)
                {
                    status_ = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Source that is being used to calculate
        /// </summary>
        public ISource Source
        {
            get
            {
                return source_;
            }
            private set
            {
                source_ = value;
                
            }
        }

        /// <summary>
        /// scan collection of source that is being used to calculate
        /// </summary>
        public ScanCollection ScanCollection
        {
            get
            {
                // A multi-source project uses its combined data-source scans. Otherwise Source is
                // read, so Init records an error if neither was set.
                if (multisourceProject_ != null)
                {
                    return multisourceProject_.MdroDataSourceCollection.Scans;
                }
                else
                {
                    return Source.MdroScanCollection;
                }
            }
        }
        


        /// <summary>
        /// calculated XIC or null if not succesful one was calulcated (or none has been started)
        /// </summary>
        public XIC PurifierXIC
        {
            get
            {
                // Returns null while the calculation is running, after an error or cancellation,
                // and before any run.
                return (CalcStatus == CalculationStatus_e.stSucceeded) ? xic_ : null;
            }
        }

        /// <summary>
        /// How complete the XIC calculation is.
        /// </summary>
        /// <returns>
        /// A value between 0.0 and 100.0.
        /// </returns>
        public double PercentageCompleted
        {
            get
            {
                if (null != subScanCollection_)
                {
                    // For example, with 200 scans, after 49 successful CalcOneXIC calls
                    // currentIdx_ is 50, giving 50 / 200 * 100 = 25.
                    return ((double)currentIdx_ / (double)scanMax_) * 100;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// errors from calculation
        /// </summary>
        public ErrorHandler ErrorHandler
        {
            get
            {
                if (errors_ == null)
                {
                    // Created lazily, so Init and CalcOneXIC always have a handler to record and
                    // check errors against.
                    errors_ = ErrorHandlerHelper.CreateErrorHandler();
                }
                return errors_;
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="source">Source this is used on</param>
        public XICCalculator(ISource source)
        {
            this.Source = source;
            CalcStatus = CalculationStatus_e.stNone;

            // A separate features object, so the settings the Distiller normally uses are not
            // changed.
            distillerFeatures_ = new mdroapi.DistillerFeatures();
            
            /* Retain fit data is set to true so that the XIC
               can be calculated.
             */
            distillerFeatures_.RetainFitData = true;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="manager">ProjectManager this is used with</param>
        public XICCalculator(IProjectManager manager)
        {
            CalcStatus = CalculationStatus_e.stNone;
            // One project with several sources is used as a whole. One project with one source
            // uses that source. With several projects, the first whose first source is loaded is
            // used; if none is loaded, both Source and multisourceProject_ stay null.
            if (manager.Projects.Count == 1)
            {
                if (manager.GetProject(1).Sources.Count() > 1)
                {
                    multisourceProject_ = manager.GetProject(1);
                }
                else
                {
                    Source = manager.GetProject(1).Sources.First();
                }
            }
            else
            {
                foreach (IProject item in manager.Projects)
                {
                    if (item.Sources.First().IsLoaded)
                    {
                        Source = item.Sources.First();
                        break;
                    }
                }
            }
            
            distillerFeatures_ = new mdroapi.DistillerFeatures();

            /* Retain fit data is set to true so that the XIC
               can be calculated.
             */
            distillerFeatures_.RetainFitData = true;
        }

        /// <summary>
        /// initiates the XIC calculation.  Assume null scans
        /// are deleted.
        /// </summary>
        /// <param name="rtMin">minimum retention time (seconds)</param>
        /// <param name="rtMax">maximum retention time (seconds)</param>
        /// <param name="minMz">lower m/z boundary</param>
        /// <param name="maxMz">upper m/z boundary</param>
        /// <param name="name">Name to be applied to the XIC</param>
        /// <param name="peptideMZ">precalculated MZ of peptide</param>
        /// <returns>true if successful</returns>
        public bool Init(double rtMin, double rtMax, double minMz, double maxMz, string name, double? peptideMZ = null)
        {
            try
            {
                // CalcOneXIC does nothing while errors are held, so errors left from an earlier
                // run must be cleared for a new run to proceed.
                ErrorHandler.clearAllErrors();

                // log input params
                if (ErrorHandler.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.udeb, ms_loggingmonitor.Source_e.pa))
                {
                    ErrorHandler.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.udeb,
                        ms_loggingmonitor.Source_e.pa, (uint)ErrorCodes_e.LOG_XIC_INIT,
                        ErrorCodes_e.LOG_XIC_INIT.GetErrorString(minMz, maxMz, rtMin, rtMax));
                }

                // A fresh buffer, so points from a previous calculation are not mixed into this
                // one.
                tmpXIC_ = new MultiMap<double, Tuple<int, double>>();

                // Create a new Scan collection from the current one.
                ScanCollection newSc = this.ScanCollection.SubsetByTime(rtMin, rtMax, mdroUnits_e.mdroUnitsSeconds);

                // Create MS1 scan filter
                ScanTypeCollection ms1Filter = new ScanTypeCollection();
                // The filter accepts MS1 scans of both positive and negative polarity. Scans of
                // any other class or MS level are dropped from the subset.
                ScanType ms1Type = new ScanType();
                ms1Type.Set(mdroScanClass_e.mdroScanClassMS, 1, mdroIonPolarity_e.mdroIonPolarityPos);
                ms1Filter.Add(ms1Type);
                ScanType ms1TypeNeg = new ScanType();
                ms1TypeNeg.Set(mdroScanClass_e.mdroScanClassMS, 1, mdroIonPolarity_e.mdroIonPolarityNeg);
                ms1Filter.Add(ms1TypeNeg);

                // filter the scan collection to only retain MS1 scans
                subScanCollection_ = newSc.SubsetByScanType(ms1Filter) as ScanCollection;

                // With no MS1 scans in the window, an error is recorded and the cursor and XIC are
                // left as they were. Every later CalcOneXIC call then returns false at once.
                if (subScanCollection_.Count == 0)
                {
                    ErrorHandler.addError(ErrorCodes_e.ERR_MDRO_SCAN_POOL_EMPTY,
                        ErrorCodes_e.ERR_MDRO_SCAN_POOL_EMPTY.GetErrorString());
                }
                else
                {
                    // The XIC is sized to the number of scans, one point per scan. A missing
                    // peptideMZ is passed as 0.
                    xic_ = new XIC(subScanCollection_.Count, XIC.XICType_e.USER);
                    xic_.SetRange(0, minMz, maxMz, peptideMZ ?? 0);
                    xic_.ComponentName = name;

                    scanMax_ = subScanCollection_.Count;
                    // Starts at 1 because the subset is indexed from 1 in CalcOneXIC.
                    currentIdx_ = 1;

                    minMz_ = minMz;
                    maxMz_ = maxMz;
                    rtMin_ = rtMin;
                    rtMax_ = rtMax;
                    // Resets the status so PurifierXIC returns null until this new run succeeds.
                    CalcStatus = CalculationStatus_e.stNone;
                }
            }
            catch (Exception e)
            {
                // Exceptions are recorded in the error handler instead of thrown, so Init reports
                // failure through its return value.
                PurifierApiInternalException mppe = new PurifierApiInternalException(e);
                ErrorHandler.addError(mppe.ErrorCode, mppe.Message);
                ErrorHandler.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.pa,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            return ErrorHandler.isValid();
        }
        
        /// <summary>
        /// calculate the XIC straight away
        /// </summary>
        /// <returns></returns>
        public bool CalcNow()
        {
            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, "CalculateXIC", true))
            {
                // Progress is pushed only when the whole-number percentage changes, which keeps
                // updates to about one per percent.
                short lastProgress = 0;
                while (CalcOneXIC())
                {
                    short progressValue = (short) PercentageCompleted;
                    if (progressValue != lastProgress)
                    {
                        lastProgress = progressValue;
                        progress.UpdateProgress(1, progressValue, progressValue, false, string.Empty);
                    }

                    // Cancellation is checked after each scan, so the scan in progress always
                    // finishes. Either the wrapper's own cancel or the default pump's token stops
                    // the loop, and the stopped status makes PurifierXIC return null.
                    if (progress.IsCancelRequested() || PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
                    {
                        CalcStatus = XICCalculator.CalculationStatus_e.stStopped;
                        break;
                    }
                }
            }

            // True only when the loop ended through the final step. An error leaves stError, and a
            // cancel leaves stStopped.
            return CalcStatus == XICCalculator.CalculationStatus_e.stSucceeded;
        }

        /// <summary>
        /// call this method until success or failure is reported.
        /// </summary>
        /// <returns>continue processing</returns>
        public bool CalcOneXIC()
        {
            // Errors from Init or an earlier scan make this return false without doing any work.
            if (ErrorHandler.isValid())
            {
                if (currentIdx_ <= scanMax_)
                {
                    try
                    {
                        IScan scan = subScanCollection_[currentIdx_];
                        ScanType type = (scan as IScan3).Type2;

                        /* Get the XIC Scan
                         */
                        double xicValue = 0;
                        // The subset already holds only MS1 scans, so this normally holds. Any
                        // other scan still adds a point, with value 0, and is logged only at high
                        // debug level.
                        if ((type.Class == mdroScanClass_e.mdroScanClassMS) && (type.MSLevel == 1))
                        {
                            xicValue = getXICScan(scan.Id);
                            if (ErrorHandler.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.hdeb,
                                ms_loggingmonitor.Source_e.pa))
                            {
                                ErrorHandler.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.hdeb,
                                    ms_loggingmonitor.Source_e.pa, (uint) ErrorCodes_e.LOG_XIC_ONE_SCAN,
                                    ErrorCodes_e.LOG_XIC_ONE_SCAN.GetErrorString(scan.Id, xicValue));
                            }
                        }
                        else if (ErrorHandler.getLoggingMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.hdeb,
                            ms_loggingmonitor.Source_e.pa))
                        {
                            ErrorHandler.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.hdeb,
                                ms_loggingmonitor.Source_e.pa, (uint) ErrorCodes_e.LOG_XIC_SKIP_SCAN,
                                ErrorCodes_e.LOG_XIC_SKIP_SCAN.GetErrorString(scan.Id, (int) type.Class, type.MSLevel));
                        }

                        if (null == tmpXIC_)
                        {
                            tmpXIC_ = new MultiMap<double, Tuple<int, double>>();
                        }

                        // Every processed scan adds exactly one point to the buffer, keyed by its
                        // retention time in seconds.
                        tmpXIC_.Add(scan[mdroUnits_e.mdroUnitsSeconds], new Tuple<int, double>(scan.Id, xicValue));

                        currentIdx_++;
                        // True tells the caller to call again. The final step runs on the call
                        // after the last scan.
                        return true;
                    }
                    catch (Exception e)
                    {
                        PurifierApiInternalException mppe = new PurifierApiInternalException(e);
                        ErrorHandler.addError(mppe.ErrorCode, mppe.Message);
                        ErrorHandler.getLoggingMonitor()
                            .LogException(e,
                                e is COMException ? ms_loggingmonitor.Source_e.iface : ms_loggingmonitor.Source_e.pa,
                                PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                }
                else
                {
                    // Final step: points are written from index 0 in the order the multimap lists
                    // its keys. Entries sharing one time are written in the order they were added,
                    // and each point gets the scan id as both its start and end index.
                    int cnt = 0;

                    foreach (double rt in tmpXIC_.Keys)
                    {
                        for (int i = 0; i < tmpXIC_[rt].Count; ++i)
                        {
                            Tuple<int, double> item = tmpXIC_[rt][i];
                            int idx = item.Item1;
                            double value = item.Item2;

                            xic_.SetPoint(cnt, rt, value, idx, idx);
                            ++cnt;
                        }
                    }

                    CalcStatus = CalculationStatus_e.stSucceeded;
                    // False ends the caller's loop, while CalcStatus shows it was a success.
                    return false;

                }

                // Reached only after an exception in the try block. The status becomes stError and
                // the method returns false.
                if (!ErrorHandler.isValid())
                {
                    CalcStatus = CalculationStatus_e.stError;
                }
            }

            return ErrorHandler.isValid();
        }

        /// <summary>
        /// calculate the XIC value for a specific scan
        /// </summary>
        /// <param name="scanID"></param>
        /// <returns></returns>
        double getXICScan(int scanID)
        {
            // Builds a spectrum from this scan alone, with the fit data retained; the engine's own
            // features are put back afterwards.
            IScanCollection one = subScanCollection_.Subset(scanID, scanID);
            // The engine's current features are saved, swapped for the RetainFitData ones, and put
            // back in finally, even if CreateSpectrum throws.
            IDistillerFeatures2 features = Distiller.Features;
            Distiller.Features = distillerFeatures_;
            try
            {
                spectrum_ = Distiller.CreateSpectrum(one);
            }
            finally
            {
                Distiller.Features = features;
            }
            purifierSpectrum_ = new Spectrum(spectrum_);
            int nthreads = PurifierApiEnvironment.MaxThreads;
            // A MaxThreads value of -1 means use one thread per processor reported by the runtime.
            if (nthreads == -1)
            {
                nthreads = Environment.ProcessorCount;
            }
            purifierSpectrum_.Init(true, 1, nthreads);
            // The value covers the m/z window that Init stored in minMz_ and maxMz_.
            return purifierSpectrum_.CalcXICValue(minMz_, maxMz_);
        }

        /// <summary>
        /// raise a propertychanged event
        /// </summary>
        /// <param name="property"></param>
        private void RaisePropertyChanged(string property)
        {
            // With no subscribers the event is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }


    }
}

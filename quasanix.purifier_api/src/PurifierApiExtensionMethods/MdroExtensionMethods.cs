/*
 * Adapts MDRO engine objects to the purifier API through extension methods. It maps engine log
 * levels, builds monitors, and turns the engine's 1-based collections and two-column XY arrays
 * into enumerables and PurifierXYTrace objects. It also describes data source formats by vendor,
 * folder layout, label fields and diagnostic files. Opening data sources, checking raw file paths
 * and probing project streams use recovery steps that call the prompt helpers held in
 * PurifierApiEnvironment and rewrite the data source specs in place. Processing and peak list
 * format options are loaded from, saved to and compared with MDRO projects, and several methods
 * branch on PurifierApiEnvironment state such as IsMDRONTA and MaxThreads.
 */
using quasanix.denovo;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using mdroapi;
using stmobjapi;
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Utils = quasanix.purifier_api.Utils;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Holds only static members and declares no fields of its own. The state it reads lives in
    /// PurifierApiEnvironment: IsMDRONTA, MaxThreads, LoggingMonitor and the prompt helper
    /// delegates. The threading and recovery behaviour of several methods therefore follows how
    /// that environment is set up before they are called.
    /// </summary>
    public static class MdroExtensionMethods
    {
        #region Levels
        /// <summary>
        /// Convert an MDRO Engine log level to a purifier log level.
        /// </summary>
        /// <param name="eSeverity">log severity</param>
        public static quasanix.purifier_api.errors.ErrorCodes_e ToPurifierLevel(this mdroapi.mdroLogLevel_e eSeverity)
        {
            // Each of the six named engine levels maps to its matching MDRO error code. Any other
            // value falls to ERR_FATAL, so an unexpected level is reported at the harshest
            // severity instead of a debug or info one.
            switch (eSeverity)
            {
                case mdroapi.mdroLogLevel_e.mdroLogLevelError:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_FATAL_ERROR;
                case mdroapi.mdroLogLevel_e.mdroLogLevelWarning:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_WARNING;
                case mdroapi.mdroLogLevel_e.mdroLogLevelInfo:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_INFO;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug1:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_DEBUG1;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug2:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_DEBUG2;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug3:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_DEBUG3;
                default:
                    return quasanix.purifier_api.errors.ErrorCodes_e.ERR_FATAL;
            }
        }
        /// <summary>
        /// Convert an MDRO Engine log level to a parser log level.
        /// </summary>
        /// <param name="eSeverity">log severity</param>
        public static quasanix.msparser.ms_loggingmonitor.Level_e ToParserLevel(this mdroapi.mdroLogLevel_e eSeverity)
        {
            // Warnings become LLEV_ANOMALY and the three debug depths keep their depth. Values
            // outside the six named levels become LLEV_ERROR, the same target as an explicit
            // engine error.
            switch (eSeverity)
            {
                case mdroapi.mdroLogLevel_e.mdroLogLevelError:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_ERROR;
                case mdroapi.mdroLogLevel_e.mdroLogLevelWarning:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_ANOMALY;
                case mdroapi.mdroLogLevel_e.mdroLogLevelInfo:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_INFORMATION;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug1:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_DEBUG;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug2:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_DEBUG2;
                case mdroapi.mdroLogLevel_e.mdroLogLevelDebug3:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_DEBUG3;
                default:
                    return quasanix.msparser.ms_loggingmonitor.Level_e.LLEV_ERROR;
            }
        }
        #endregion

        #region MdroApi
        /// <summary>
        /// Create a new MDRO Engine Monitor object
        /// </summary>
        /// <returns>Returns a new IMonitor object</returns>
        /// <remarks>This is the best way to create an MDRO Engine monitor in the Processing Designer.</remarks>
        public static mdroapi.IMonitor CreateMonitor()
        {
            // When IsMDRONTA is true, the Monitor is constructed on a thread-pool thread started
            // by Task.Factory.StartNew, and the caller blocks on Result until it exists. For any
            // other value of IsMDRONTA it is built directly on the calling thread.
            mdroapi.IMonitor monitor = null;
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                // Result waits for the task to finish. A failure in the constructor reaches the
                // caller wrapped in an AggregateException on this branch, whereas the direct
                // branch below throws it unwrapped.
                monitor = Task<mdroapi.IMonitor>.Factory.StartNew(() =>
                {
                    return new mdroapi.Monitor();
                }).Result;
            }
            else
            {
                // Direct construction on the caller's thread, used whenever IsMDRONTA is not true.
                monitor = new mdroapi.Monitor();
            }
            return monitor;
        }

        /// <summary>
        /// Create a new MDRO Engine CompositeMonitor object
        /// </summary>
        /// <param name="setLogMonitor">True to add a log monitor</param>
        /// <param name="setProgressMonitor">True to add a progress monitor</param>
        /// <returns>An ICompositeMonitor object</returns>
        /// <remarks>This is the best way to create an MDRO Engine monitor in the Processing Designer.</remarks>
        public static mdroapi.ICompositeMonitor CreateCompositeMonitor(bool setLogMonitor = false, bool setProgressMonitor = false)
        {
            mdroapi.ICompositeMonitor monitor = null;
            // The whole build, including the optional log and progress sub-monitors, sits in one
            // delegate. That way every object is created on the same thread, whichever branch
            // below runs the delegate.
            Func<mdroapi.ICompositeMonitor> func = new Func<mdroapi.ICompositeMonitor>(() =>
            {
                mdroapi.ICompositeMonitor mi = new mdroapi.CompositeMonitor();
                // Each flag gets its own new Monitor. Asking for both gives two distinct
                // instances, one for logging and one for progress, not a single shared one.
                if (setLogMonitor)
                {
                    mi.LogMonitor = new mdroapi.Monitor();
                }
                if (setProgressMonitor)
                {
                    mi.ProgressMonitor = new mdroapi.Monitor();
                }
                return mi;
            });

            // Same thread choice as CreateMonitor: a task whose Result is awaited when IsMDRONTA
            // is true, otherwise a plain call of the delegate.
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                monitor = Task<mdroapi.ICompositeMonitor>.Factory.StartNew(func).Result;
            }
            else
            {
                monitor = func();
            }

            return monitor;
        }

        /// <summary>
        /// Convert a purifier PeakList format to the MDRO enumeration.
        /// </summary>
        /// <param name="format">The PeakList format</param>
        /// <returns>A processing engine enumeration for PeakList formats</returns>
        public static mdroapi.mdroPeakListFormat_e ToMDRO(this quasanix.purifier_api.PeakListFormattingOptions.PeakListFormat_e format)
        {
            // A plain numeric cast between the two enumerations. The result is meaningful only
            // while both keep identical underlying values, and any integer, including one with no
            // MDRO counterpart, passes through without a check.
            return (mdroapi.mdroPeakListFormat_e)format;
        }
        #endregion
        

        #region mdroapi.ISpectrum

        /// <summary>
        /// Convert an mdroapi.ISpectrum to an Enumerable
        /// </summary>
        /// <param name="spectrum">The mdroapi.ISpectrum</param>
        /// <returns>An enumerable tuple (double,double)</returns>
        public static IEnumerable<Tuple<double, double>> ToEnumerable(this mdroapi.ISpectrum spectrum)
        {
            // _XYValues is read once as a two-dimensional array: the first index is the point, and
            // columns 0 and 1 hold x and y. GetUpperBound(0) gives the last row, so an array with
            // no rows yields nothing. As an iterator, the property is not read until the first
            // MoveNext.
            double[,] spectrumXY = spectrum._XYValues;
            for (int index = 0; index <= spectrumXY.GetUpperBound(0); ++index)
            {
                // Each row becomes a new (x, y) tuple in array order. No sorting or filtering is
                // applied.
                yield return new Tuple<double, double>(spectrumXY[index, 0], spectrumXY[index, 1]);
            }
            yield break;
        }
        #endregion

        #region mdroapi.IXYTrace conversion

        /// <summary>
        /// Convert an mdroapi.IXYTrace to an Enumerable
        /// </summary>
        /// <param name="xy">The mdroapi.IXYTrace</param>
        /// <param name="peakWidth">The optional peakWidth.  If null pr less than, or equal to, zero the trace is centroided, else it is profile </param>
        /// <returns>An enumerable tuple (double,double)</returns>
        public static IEnumerable<Tuple<double, double>> ToEnumerable(this mdroapi.IXYTrace xy, double? peakWidth = null)
        {
            // A null trace yields an empty sequence instead of throwing. As this is an iterator,
            // nothing, including the padding below, runs until enumeration starts. It runs again
            // for every separate enumeration.
            if (xy != null)
            {
                // Centroid mode: a missing width, or a width of zero or less, emits the stored
                // points unchanged. Only a positive width enters the padding branch.
                if (peakWidth == null || peakWidth <= 0)
                {
                    double[,] vals = xy._XYValues;
                    for (int p = 0; p <= vals.GetUpperBound(0); ++p)
                    {
                        // Points come straight from the array rows, with no tuple list built
                        // first.
                        yield return new Tuple<double, double>(vals[p, 0], vals[p, 1]);
                    }
                }
                else
                {
                    /* Convert a centroided XY trace to a profiled XY trace*/
                    List<Tuple<double, double>> profile = new List<Tuple<double, double>>(xy.ToEnumerable());
                    // Half the peak width is both the gap that triggers padding and the margin
                    // kept clear on either side of a local maximum. For example, peakWidth 1.0
                    // gives halfWidth 0.5, so only neighbours more than 0.5 apart in x get zero
                    // points inserted between them.
                    double halfWidth = peakWidth.Value / 2.0;

                    // Local maxima are collected from the unpadded list, before any insertion. A
                    // point counts only when its y is strictly above both neighbours, so the first
                    // and last points, and points on a flat top of equal values, never qualify.
                    List<Tuple<double, double>> maximums = new List<Tuple<double, double>>();
                    for (int p = 1; p < profile.Count - 1; p++)
                    {
                        Tuple<double, double> previous = profile[p - 1];
                        Tuple<double, double> current = profile[p];
                        Tuple<double, double> next = profile[p + 1];

                        if (previous.Item2 < current.Item2 && next.Item2 < current.Item2)
                        {
                            maximums.Add(current);
                        }
                    }

                    // p is advanced by hand in every branch. After padding it moves past all
                    // inserted points and one step more, landing on the original next point, so
                    // inserted zeros are never examined as a pair. profile.Count grows with each
                    // insertion and is read afresh on every pass.
                    for (int p = 0; p < profile.Count - 1; )
                    {
                        Tuple<double, double> current = profile[p];
                        Tuple<double, double> next = profile[p + 1];

                        // Only a gap wider than halfWidth between neighbouring x values is
                        // considered for padding. Closer neighbours are left alone and p moves on
                        // by one.
                        if (next.Item1 - current.Item1 > halfWidth)
                        {
                            if (next.Item1 == 0.0 && current.Item1 == 0.0)
                            {
                                double step = (next.Item1 - current.Item1) / 100;
                                double mz = current.Item1 + step;

                                while (mz < next.Item1)
                                {
                                    ++p;
                                    profile.Insert(p, new Tuple<double, double>(mz, 0.0));
                                    mz += step;
                                }
                                ++p;
                            }
                            else
                            {
                                // pmx ends as the maximum nearest to current on its left, with x
                                // strictly below current.Item1. nmx ends as the maximum nearest to
                                // next on its right, with x strictly above next.Item1. Either
                                // stays null when no maximum lies on that side, and a maximum
                                // exactly at either x is excluded by the > 0.0 tests.
                                Tuple<double, double> pmx = null;
                                Tuple<double, double> nmx = null;
                                for (int m = 0; m < maximums.Count; m++)
                                {
                                    if (pmx == null || ((current.Item1 - maximums[m].Item1) < (current.Item1 - pmx.Item1)))
                                    {
                                        if ((current.Item1 - maximums[m].Item1) > 0.0)
                                        {
                                            pmx = maximums[m];
                                        }
                                    }
                                    if (nmx == null || ((maximums[m].Item1 - next.Item1) < (nmx.Item1 - next.Item1)))
                                    {
                                        if ((maximums[m].Item1 - next.Item1) > 0.0)
                                        {
                                            nmx = maximums[m];
                                        }
                                    }
                                }
                                // pmx and nmx are compared by reference. Padding is skipped when
                                // neither side has a maximum, since both are null, and p simply
                                // moves on. Otherwise the gap is filled with zero-intensity
                                // points.
                                if (pmx != nmx)
                                {
                                    // The fill starts halfWidth past the left maximum and ends
                                    // halfWidth before the right one, clamped into [current x,
                                    // next x]. A side with no maximum leaves that edge at the gap
                                    // end. If the clamped start passes the finish, the start falls
                                    // back to current x.
                                    double start = pmx != null ? pmx.Item1 + halfWidth : 0.0;
                                    if (start < current.Item1)
                                    {
                                        start = current.Item1;
                                    }
                                    double finish = nmx != null ? nmx.Item1 - halfWidth : next.Item1;
                                    if (finish > next.Item1)
                                    {
                                        finish = next.Item1;
                                    }
                                    if (start > finish)
                                    {
                                        start = current.Item1;
                                    }
                                    // The region is split into 100 steps, and each end that
                                    // coincides with an existing point is pulled inward by two
                                    // steps. Example: halfWidth 0.5, current x 100, next x 102, no
                                    // left maximum and the nearest right maximum at 103. Then
                                    // start is 100, finish is min(102.5, 102) = 102 and step is
                                    // 0.02. Trimming gives 100.04 to 101.96, about 96 zeros.
                                    double step = (finish - start) / 100.0;
                                    if (finish == next.Item1)
                                    {
                                        finish -= (step * 2.0);
                                    }
                                    if (start == current.Item1)
                                    {
                                        start += (step * 2.0);
                                    }
                                    double mz = start;
                                    while (mz < finish)
                                    {
                                        // Each zero is inserted right after the previous one and p
                                        // follows it, so the list stays ordered by x while start
                                        // and finish lie inside the gap.
                                        ++p;
                                        profile.Insert(p, new Tuple<double, double>(mz, 0.0));
                                        mz += step;
                                    }
                                    // The extra step moves p from the last inserted zero onto the
                                    // original next point, which becomes the left end of the
                                    // following pair.
                                    ++p;
                                }
                                else
                                {
                                    ++p;
                                }
                            }
                        }
                        else
                        {
                            // Gaps no wider than halfWidth need no padding, so the scan moves to
                            // the next pair.
                            ++p;
                        }
                    }

                    // Output is the original points interleaved with the inserted zeros, in list
                    // order. Every inserted point carries 0.0 as intensity.
                    foreach (var tuple in profile)
                    {
                        yield return tuple;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Convert a mdroapi.IXYTrace to a PurifierXYTrace.  This method is designed to allow trace preprocessing (centroiding/profiling) to match the raw spectrum.
        /// </summary>
        /// <param name="mdroTrace">the trace to convert</param>
        /// <param name="peakWidth">the value to treat the trace as profiled, if peakWidth &lt;= 0, or null the trace is treated as centroided.</param>
        /// <returns>A PurifierXYTrace with the same values as the given mdroapi.IXYTrace</returns>
        public static PurifierXYTrace ToPurifierXYTrace(this mdroapi.IXYTrace mdroTrace, double? peakWidth = null)
        {
            if (mdroTrace != null)
            {
                // The points come from ToEnumerable, so peakWidth decides whether they pass
                // through unchanged or gain zero padding first. A null trace returns null, not an
                // empty trace.
                PurifierXYTrace trace = new PurifierXYTrace();
                trace.Init(mdroTrace.ToEnumerable(peakWidth));
                return trace;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts an MDRO Engine IXYTrace into a set of purifier trace objects.  Optionally, a spectrum can be given. If given the raw spectrum is examined
        /// and a PurifierXYTrace is produced for each continous chunk of data, using the ranges of the trace to align the output.  This is useful for isotopic
        /// display or mass calibration peak displays where a peak might span multiple scans.
        /// </summary>
        /// <param name="xy">The centroided peaks</param>
        /// <param name="spectrum">The (optional) spectrum to compare centroid ranges to.</param>
        /// <param name="offset">(optional) offset (default zero)</param>
        /// <param name="normalise">(optional) normalise (default false)</param>
        /// <returns>The PurifierXYTrace objects</returns>
        public static List<PurifierXYTrace> ToPurifierTraces(this mdroapi.IXYTrace xy, mdroapi.ISpectrum spectrum = null, double offset = 0.0, bool normalise = false)
        {
            // For any non-null xy, the list returned holds exactly one trace on every path. Only a
            // null xy gives an empty list. The chunking below builds intermediate traces and then
            // merges them back into one.
            List<PurifierXYTrace> traces = new List<PurifierXYTrace>();

            if (xy != null)
            {
                // Spectrum-guided chunking runs only when a spectrum is given and IsMDRONTA is
                // true. Otherwise xy is wrapped as it stands, with offset and normalise passed to
                // Init.
                if (spectrum == null || PurifierApiEnvironment.IsMDRONTA != true)
                {
                    /* Only one trace is needed. */
                    var trace = new PurifierXYTrace();
                    trace.Init(xy, offset, normalise);
                    traces.Add(trace);
                }
                else
                {
                    double xMin = xy.XMin;
                    double xMax = xy.XMax;
                    
                    // The spectrum is cut to the trace's own x range, inclusive at both ends, so
                    // its points can be paired with the trace's points by position.
                    var xySpectrum = spectrum.ToEnumerable().Where(p => p.Item1 >= xMin && p.Item1 <= xMax).ToList();

                    int ix = 0;
                    // Pairing by position needs both sides to hold the same number of points. A
                    // mismatch falls back to a single unchunked trace.
                    if (xySpectrum.Count != xy.Count)
                    {
                        /* One trace is needed.  Not sure why they didn't match. */
                        var trace = new PurifierXYTrace();
                        trace.Init(xy, offset, normalise);
                        traces.Add(trace);
                    }
                    else
                    {
                        // buffer gathers the trace points of the current chunk. ix walks the
                        // filtered spectrum in step with the trace, so xySpectrum[ix] is the
                        // spectrum point at the same position as pt.
                        var buffer = new List<Tuple<double, double>>();

                        /* When the raw spectrum is zero more data might be needed to finish the profile around the peak. */
                        foreach (var pt in xy.ToEnumerable())
                        {
                            buffer.Add(pt);

                            // A chunk closes where the spectrum is zero but the trace is not, once
                            // at least two points are gathered. Example: trace (1,0),(2,3),(3,4)
                            // against spectrum intensities 1, 2, 0 closes at the third point. The
                            // first point is already zero, so only (3,0) is appended, giving
                            // (1,0),(2,3),(3,4),(3,0).
                            if (xySpectrum[ix].Item2 == 0.0 && pt.Item2 != 0.0 && buffer.Count > 1)
                            {
                                /* Make sure the profile has its bookends. */
                                if (buffer[0].Item2 != 0.0)
                                {
                                    // The zero copy of the first x is added only when the chunk
                                    // does not already start on zero. The closing zero at pt's x
                                    // is always appended.
                                    buffer.Insert(0, new Tuple<double, double>(buffer[0].Item1, 0.0));
                                }
                                buffer.Add(new Tuple<double, double>(pt.Item1, 0.0));

                                var t1 = new PurifierXYTrace();
                                t1.Init(buffer, offset, normalise);
                                traces.Add(t1);
                                buffer.Clear();
                            }
                            // ix advances once per trace point, whether or not a chunk closed,
                            // keeping both lists aligned.
                            ++ix;
                        }
                        /* Add any left over data (maybe because we stopped in the middle of a centroid) */
                        if (buffer.Count > 0)
                        {
                            // Points after the last closing position form a final chunk without
                            // added zero ends.
                            var t2 = new PurifierXYTrace();
                            t2.Init(buffer, offset, normalise);
                            traces.Add(t2);
                        }

                        /* Finally put them back together in a single trace. */
                        List<Tuple<double, double>> all = new List<Tuple<double, double>>();
                        // Chunks are concatenated in order, so the zero ends added above stay in
                        // the merged trace. The intermediate traces are then dropped, and only the
                        // merged one is returned.
                        foreach (var trace in traces)
                        {
                            all.AddRange(trace);
                        }
                        var t = new PurifierXYTrace();
                        t.Init(all, offset, normalise);
                        traces.Clear();
                        traces.Add(t);
                    }
                }
            }
            return traces;
        }
        #endregion

        #region IPeakCollection extension methods
        /// <summary>
        /// Convert an IPeakCollection into an enumerable list
        /// </summary>
        /// <param name="peaks">A IPeakCollection</param>
        /// <returns>An IEnumerable of IPeak objects</returns>
        public static IEnumerable<mdroapi.IPeak> ToEnumerable(this mdroapi.IPeakCollection peaks)
        {
            // The engine collection is indexed from 1 to Count inclusive, and a null collection
            // yields nothing. Each peak is fetched lazily as the caller enumerates.
            if (peaks != null)
            {
                for (int i = 1; i <= peaks.Count; ++i)
                {
                    yield return peaks[i];
                }
            }
        }

        /// <summary>
        /// Export peaks to an Ions1 formatted string, which can be used to search Mascot.
        /// </summary>
        /// <param name="peaks">the peaks</param>
        /// <param name="formatString">a string describing the format of the individual peaks</param>
        /// <param name="options">the formatting options</param>
        /// <param name="dMinMass">the minimum mass</param>
        /// <param name="dMaxMass">the maximum mass</param>
        /// <returns>the Ions1 formatted string</returns>
        public static string ExportToIons1Format(this mdroapi.IPeakCollection peaks, string formatString, mdroapi.IPeakListFormatOptions4 options,
                                                double dMinMass = 110, double dMaxMass = 150)
        {
            // A null collection throws an invalid-parameter error naming "collection" instead of
            // returning an empty string. options is read before the loop and must not be null.
            if (peaks != null)
            {
                // With the MHPlusNeg fragment mass type, the peak's MHPlus is written; with any
                // other type, its MZRatio. The intensity is SNRatio when UseSNRatioAsIntensity is
                // true and Area otherwise.
                bool fragMHPlus = (options.FragmentIonsMassType == mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg);
                bool snr = options.UseSNRatioAsIntensity == true;

                StringBuilder buffer = new StringBuilder();
                bool first = true;

                for (int i = 1; i <= peaks.Count; ++i)
                {
                    mdroapi.IPeak peak = peaks[i];

                    double m = fragMHPlus ? peak.MHPlus : peak.MZRatio;

                    // Peaks below dMinMass are skipped, but the first peak above dMaxMass ends the
                    // loop. The collection is therefore expected in ascending mass order, and
                    // peaks after that first one are never examined.
                    if (m < dMinMass)
                    {
                        continue;
                    }

                    if (m > dMaxMass)
                    {
                        break;
                    }

                    // first suppresses the leading comma, so values are joined as a
                    // comma-separated list. Example: masses 100, 120, 140 and 160 with the default
                    // 110 to 150 range and format "{0}:{1}" give "120:a,140:b", where a and b are
                    // the areas. No peak in range gives an empty string.
                    if (first == true)
                    {
                        first = false;
                    }
                    else
                    {
                        buffer.Append(",");
                    }
                  
                    // formatString receives the mass as {0} and the intensity as {1}. AppendFormat
                    // without a provider uses the current culture's number formatting.
                    buffer.AppendFormat(formatString, m, snr ? peak.SNRatio : peak.Area);
                }
                return buffer.ToString();
            }
            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, "collection", "null");
        }

        /// <summary>
        /// Search the peakCollection for the largest peak at a given mass, charge and tolerance. 
        /// </summary>
        /// <param name="peaks">the peaks</param>
        /// <param name="mz">the m/Z value to retrieve</param>
        /// <param name="charge">(optional) only consider peaks with this charge</param>
        /// <param name="tolerance">the maximum deviation in m/z</param>
        /// <param name="useSNRatio">evaluate based on the peak S/N, otherwise use area</param>
        /// <returns>IPeak for the matching peak.  Null if no match is found.</returns>
        public static mdroapi.IPeak GetLargest(this mdroapi.IPeakCollection peaks, double mz, int charge, double tolerance, bool useSNRatio)
        {
            // Every peak visited is marked Ignore = true, and only the current best is switched
            // back to false. After the call, the returned peak is the only one with Ignore false,
            // and a null result leaves every peak ignored. Callers that later skip ignored peaks
            // see this marking.
            mdroapi.IPeak ret = null;
            if (peaks != null)
            {
                int count = peaks.Count;
                // hold starts at 0.0 and the test below is strictly greater. A peak whose S/N or
                // area is zero or negative is never chosen, and of two equal values the earlier
                // peak wins.
                double hold = 0.0;

                for (int i = 1; i <= count; ++i)
                {
                    mdroapi.IPeak peak = peaks[i];

                    peak.Ignore = true;

                    // A charge of 0 accepts any peak charge; otherwise the charge must match
                    // exactly. The window is closed at both ends: with mz 500.0 and tolerance 0.5,
                    // a peak at 500.5 still matches.
                    if (charge == 0 || peak.Charge == charge)
                    {
                        double a = peak.MZRatio;
                        if (mz >= (a - tolerance) && mz <= (a + tolerance))
                        {
                            double val = 0.0;
                            if (useSNRatio == true)
                            {
                                val = peak.SNRatio;
                            }
                            else
                            {
                                val = peak.Area;
                            }

                            if (val > hold)
                            {
                                // The previous best is marked ignored again before the new one
                                // replaces it.
                                if (ret != null)
                                {
                                    ret.Ignore = true;
                                }
                                ret = peak;
                                ret.Ignore = false;
                                hold = val;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        #endregion

        #region IDataSourceCollection2

        /// <summary>
        /// Applies each source's extra data-source parameters to the spec at the same position,
        /// pairing sources with specs 1, 2 and so on in enumeration order. It then opens through
        /// the retrying overload below, with repeat left at true. If the counts differ, no
        /// parameters are applied but the collection is still opened. sources is enumerated twice,
        /// by Count() and by the loop.
        /// </summary>
        public static void DoOpenColln(this mdroapi.IDataSourceCollection2 dsCollection, mdroapi.IDataSourceSpecCollection dsSpecCollection, IEnumerable<quasanix.purifier_api.ISource> sources)
        {
            /* setup additional parameters. */
            if (sources.Count() == dsSpecCollection.Count)
            {
                int index = 1;
                foreach (var source in sources)
                {
                    // Sources without additional parameters leave their spec as it is. index still
                    // advances, so the pairing stays aligned.
                    if (source.AdditionalDSSpecParameters != null)
                    {
                        dsSpecCollection[index].SetAdditionalParameters(source.AdditionalDSSpecParameters);
                    }
                    ++index;
                }
            }
            dsCollection.DoOpenColln(dsSpecCollection);
        }


        /// <summary>
        /// Wrapper for OpenColln do to some additional checking and correcting.
        /// </summary>
        /// <param name="dsCollection">the DataSourceCollection</param>
        /// <param name="dsSpecCollection">the dsSpecCollection</param>
        public static void DoOpenColln(this mdroapi.IDataSourceCollection2 dsCollection, mdroapi.IDataSourceSpecCollection dsSpecCollection, bool repeat = true)
        {
            // needRepeat becomes true only when a missing raw data file has been relocated, and it
            // is passed on as repeat. After a parameter or hash repair, a second failure is
            // rethrown at once. After a relocation, the retry gets its own recovery round.
            bool needRepeat = false;
            try
            {
                // OpenColln takes the concrete DataSourceSpecCollection, so the interface is cast
                // with as before the call.
                dsCollection.OpenColln(dsSpecCollection as mdroapi.DataSourceSpecCollection);
            }
            catch (COMException e1)
            {
                // With repeat false no recovery is attempted, and the original exception from
                // OpenColln is rethrown.
                if (repeat == true)
                {
                    bool ok = false;

                    // Each spec is asked for its own open error, and a spec whose GetOpenError
                    // throws nothing is left untouched. ok records whether at least one spec was
                    // repaired.
                    for (int index = 1; index <= dsSpecCollection.Count; ++index)
                    {
                        try
                        {
                            dsSpecCollection[index].GetOpenError();
                        }
                        catch (COMException e2)
                        {
                            // Codes not listed in this switch leave the spec unchanged and do not
                            // set ok. If no spec was repaired, the original exception is rethrown
                            // after the loop.
                            switch ((uint)e2.ErrorCode)
                            {
                                case (uint)ReturnCodePCDE.MSSP_E_DS_MISSING_FIND_TEXT:
                                case (uint)ReturnCodePCDE.MSSP_E_SPEC_NOT_FOUND:
                                case (uint)ReturnCodePCDE.MSSP_E_SPEC_OR_TYPE_UNSPECIFIED:          /* We don't know the sample and Dataset */
                                    {
                                        // For missing text-format parameters, the helper is asked
                                        // by path. Its parameters are applied only when its out
                                        // flag comes back true. Any other answer, or a missing
                                        // helper, rethrows this spec's error and ends the whole
                                        // open.
                                        ok = true;
                                        if (PurifierApiEnvironment.MissingTextParametersHelper != null)
                                        {
                                            bool? cancel;
                                            var parameters = PurifierApiEnvironment.MissingTextParametersHelper(dsSpecCollection[index].Path, out cancel);
                                            if (cancel != null && cancel == true)
                                            {
                                                dsSpecCollection[index].SetAdditionalParameters(parameters);
                                            }
                                            else
                                            {
                                                throw e2;
                                            }
                                        }
                                        else
                                        {
                                            throw e2;
                                        }
                                    }
                                    break;
                                case (uint)ReturnCodePCDE.MSSP_E_DS_VERIFY_WRONG:
                                    {
                                        // A verify-hash mismatch is resolved only when the helper
                                        // answers true, which resets the stored hash. A false or
                                        // null answer, or no helper, logs
                                        // ERR_DS_COULDNOTBEVERIFIED with the path before
                                        // rethrowing.
                                        if (PurifierApiEnvironment.MDROVerifiyFailedHelper != null)
                                        {
                                            bool? resetHash = PurifierApiEnvironment.MDROVerifiyFailedHelper(dsSpecCollection[index].Path);
                                            if (resetHash == true)
                                            {
                                                dsSpecCollection[index].ResetVerifyHash();
                                                ok = true;
                                            }
                                            else
                                            {
                                                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ERROR, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA,
                                                    (int)ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED, ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED.GetErrorString(dsSpecCollection[index].Path));
                                                throw e2;
                                            }
                                        }
                                        else
                                        {
                                            MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ERROR, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA,
                                                (int)ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED, ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED.GetErrorString(dsSpecCollection[index].Path));
                                            throw e2;
                                        }
                                    }
                                    break;
                                case (uint)ReturnCodePCDE.MSSP_E_NEED_ACCESS_TO_RAWDATA_FILE:     /* permissions */
                                case (uint)ReturnCodePCDE.MSSP_E_DS_UNKNOWN_FILE:                 /* file not present */
                                    {
                                        // For a missing or inaccessible file, the helper may
                                        // supply a new path and sample number. Both are written
                                        // into the spec, and the retry may recover again. A false
                                        // answer or no helper rethrows.
                                        if (PurifierApiEnvironment.MissingRawDataFileHelper != null)
                                        {
                                            string newPath = null;
                                            int newSample = 0;
                                            string message = e2.Message;
                                            if (PurifierApiEnvironment.MissingRawDataFileHelper(dsSpecCollection[index].Path,
                                                dsSpecCollection[index].Format, message, out newPath, out newSample) == true)
                                            {
                                                dsSpecCollection[index].Path = newPath;
                                                dsSpecCollection[index].Sample = newSample;
                                                ok = true;
                                                needRepeat = true;
                                            }
                                            else
                                            {
                                                throw e2;
                                            }
                                        }
                                        else
                                        {
                                            throw e2;
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    if (ok == true)
                    {
                        // The retry recurses with the same spec collection, which now carries the
                        // repairs. Any exception from the retry propagates to the caller.
                        DoOpenColln(dsCollection, dsSpecCollection, needRepeat);
                    }
                    else
                    {
                        throw e1;
                    }
                }
                else
                {
                    // Without repeat the original failure is rethrown untouched.
                    throw e1;
                }
            }
        }

        /// <summary>
        /// Opens one data source, recovering from the same open errors as DoOpenColln by consulting
        /// PurifierApiEnvironment's helpers and recursing. Each recursion is a full new attempt
        /// with its own recovery, so repeated helper answers can retry more than once. parameters,
        /// when given, are applied before the open and passed on to every retry.
        /// </summary>
        public static mdroapi.IDataSourceObj DoOpen2(this mdroapi.IDataSourceCollection2 dsCollection, mdroapi.IDataSourceSpec dsSpec, IAdditionalDataSourceParameters parameters = null)
        {
            mdroapi.IDataSourceObj ds = null;
            // On an STA thread with IsMDRONTA true, the whole call is re-run on a thread-pool task
            // and waited for. Thread-pool threads are not STA, so the nested call takes the direct
            // branch instead of starting yet another task. ds is assigned inside the lambda.
            if (PurifierApiEnvironment.IsMDRONTA == true &&
                System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                var task = Task.Factory.StartNew(() => { ds = DoOpen2(dsCollection, dsSpec, parameters); });
                task.WaitForCompleted();
            }
            else
            {
                try
                {
                    if (parameters != null)
                    {
                        dsSpec.SetAdditionalParameters(parameters);
                    }
                    // Open2 takes the concrete DataSourceSpec type, so the interface is cast with
                    // as before the call.
                    ds = dsCollection.Open2(dsSpec as mdroapi.DataSourceSpec);
                }
                catch (COMException exp1)
                {
                    try
                    {
                        // The specific cause is read from the spec. If GetOpenError does not
                        // throw, the catch below is skipped and the original Open2 exception is
                        // rethrown.
                        dsSpec.GetOpenError();
                    }
                    catch (COMException exp2)
                    {
                        switch ((uint)exp2.ErrorCode)
                        {
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_DS_MISSING_FIND_TEXT:
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_SPEC_NOT_FOUND:
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_SPEC_OR_TYPE_UNSPECIFIED:          /* We don't know the sample and Dataset */
                                {
                                    // Caller-supplied parameters are applied again, and Open2 is
                                    // called once more directly, outside this recovery, so a
                                    // second failure propagates as it is. Without parameters, the
                                    // helper is asked. Only a true out flag leads to a recursive
                                    // retry; any other answer breaks out of the switch and
                                    // rethrows the original exception.
                                    if (parameters != null)
                                    {
                                        dsSpec.SetAdditionalParameters(parameters);
                                        return dsCollection.Open2(dsSpec as mdroapi.DataSourceSpec);
                                    }
                                    else if (PurifierApiEnvironment.MissingTextParametersHelper != null)
                                    {
                                        bool? cancel;
                                        parameters = PurifierApiEnvironment.MissingTextParametersHelper(dsSpec.Path, out cancel);
                                        if (cancel != null && cancel == true)
                                        {
                                            return DoOpen2(dsCollection, dsSpec, parameters);
                                        }
                                    }
                                }
                                break;
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_SPEC_ALREADY_OPEN:
                                {
                                    // An already-open spec is resolved only when the collection
                                    // holds exactly one source, which is returned from 1-based
                                    // position 1. With any other count, the original exception is
                                    // rethrown.
                                    if (dsCollection.Count == 1)
                                    {
                                        return dsCollection[1];
                                    }
                                    else
                                    {
                                        throw exp1;
                                    }
                                }
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_DS_VERIFY_WRONG:
                                {
                                    // Same handling as in DoOpenColln, except that a reset hash
                                    // leads straight to a full recursive retry of this one spec.
                                    if (PurifierApiEnvironment.MDROVerifiyFailedHelper != null)
                                    {
                                        bool? resetHash = PurifierApiEnvironment.MDROVerifiyFailedHelper(dsSpec.Path);
                                        if (resetHash == true)
                                        {
                                            dsSpec.ResetVerifyHash();
                                            return DoOpen2(dsCollection, dsSpec, parameters);
                                        }
                                        else
                                        {
                                            MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ERROR, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA,
                                                (int)ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED, ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED.GetErrorString(dsSpec.Path));
                                            throw exp2;
                                        }
                                    }
                                    else
                                    {
                                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ERROR, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA,
                                            (int)ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED, ErrorCodes_e.ERR_DS_COULDNOTBEVERIFIED.GetErrorString(dsSpec.Path));
                                        throw exp2;
                                    }
                                }
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_NEED_ACCESS_TO_RAWDATA_FILE:     /* permissions */
                            case (uint)quasanix.purifier_api.errors.ReturnCodePCDE.MSSP_E_DS_UNKNOWN_FILE:                 /* file not present */
                                {
                                    // A relocated file's path and sample replace the spec's values
                                    // before a recursive retry, which keeps the original
                                    // parameters.
                                    if (PurifierApiEnvironment.MissingRawDataFileHelper != null)
                                    {
                                        string newPath = null;
                                        int newSample = 0;
                                        string message = exp2.Message;
                                        if (PurifierApiEnvironment.MissingRawDataFileHelper(dsSpec.Path,
                                            dsSpec.Format, message, out newPath, out newSample) == true)
                                        {
                                            dsSpec.Path = newPath;
                                            dsSpec.Sample = newSample;
                                            return DoOpen2(dsCollection, dsSpec, parameters);
                                        }
                                        else
                                        {
                                            throw exp2;
                                        }
                                    }
                                    else
                                    {
                                        throw exp2;
                                    }
                                }
                            // Any other specific error is rethrown in place of the more general
                            // exception from Open2.
                            default:
                                throw exp2;
                        }
                    }
                    // Reached only when GetOpenError threw nothing, or a helper declined without
                    // throwing.
                    throw exp1;
                }
            }
            return ds;
        }

        /// <summary>
        /// Set additional parameters to the DataSourceSpec object
        /// </summary>
        /// <param name="dsSpec">the DataSourceSpec object</param>
        /// <param name="parameters">the extra parameters</param>
        public static void SetAdditionalParameters(this mdroapi.IDataSourceSpec dsSpec, IAdditionalDataSourceParameters parameters)
        {
            // Does nothing when either argument is null. IsMSMS decides the scan type and whether
            // precursor m/z and charge are copied, which happens for MS/MS only. It also sets the
            // MS level in ScanType2: 2 for MS/MS, 1 otherwise. Profile data sets IsCentroided to
            // false.
            if (dsSpec != null && parameters != null)
            {
                dsSpec.Params.ScanType = (parameters.IsMSMS() == true) ? mdroapi.mdroScanType_e.mdroScanTypeMSMS : mdroapi.mdroScanType_e.mdroScanTypeMS;

                if (parameters.IsMSMS() == true)
                {
                    dsSpec.Params.PrecursorMZRatio = parameters.GetPrecursorMoverZ();
                    dsSpec.Params.PrecursorCharge = (short)parameters.GetPrecursorCharge();
                }
                dsSpec.Params.IsCentroided = !parameters.IsProfile();

                mdroapi.ScanType scType = new mdroapi.ScanType();
                // A fresh ScanType of class MS, with that level and the polarity from IsPositive,
                // is assigned whole. Any earlier ScanType2 value is replaced.
                scType.Set(mdroapi.mdroScanClass_e.mdroScanClassMS, (short)(parameters.IsMSMS() == true ? 2 : 1), parameters.IsPositive() == true ?
                    mdroapi.mdroIonPolarity_e.mdroIonPolarityPositive : mdroapi.mdroIonPolarity_e.mdroIonPolarityNegative);
                dsSpec.Params.ScanType2 = scType;
            }
        }

        /// <summary>
        /// Verify the raw data path.  The DS specifications can be pretty unreliable when it comes to preceding path elements.
        /// </summary>
        /// <param name="spec">The datasource specificaitons</param>
        /// <param name="mdroProject">The MDRO Project</param>
        /// <param name="promptUserForMissing">True to ask for the location of a missing file</param>
        /// <returns>True if path is valid</returns>
        public static bool CheckRawFilePath(this mdroapi.IDataSourceSpec spec, mdroapi.IMDROProject mdroProject, bool promptUserForMissing)
        {
            // Candidates are tried in order: ActivePath first when it is set and differs from
            // Path, then Path. The loop stops at the first candidate that resolves. Each success
            // writes the found location into spec.Path, so the spec is changed as well as checked.
            // If nothing resolves, the prompt helper may be asked about the first candidate.
            bool ret = false;

            // IsFileFolder throws for formats it does not list, so an unknown format fails here
            // before any path is examined.
            bool isDirFile = spec.Format.IsFileFolder();
            string[] paths = null;
            if (!string.IsNullOrWhiteSpace(spec.ActivePath) && !spec.ActivePath.Equals(spec.Path))
            {
                paths = new string[] { spec.ActivePath, spec.Path };
            }
            else
            {
                paths = new string[] { spec.Path };
            }

            for (int i = 0; ret == false && i < paths.Count(); i++)
            {
                string fpath = paths[i];
                if (isDirFile == true)
                {
                    // Folder formats first try the candidate as a directory. Then they try its
                    // last name under the project file's folder, and then under that folder's
                    // parent.
                    if (System.IO.Directory.Exists(fpath) == true)
                    {
                        ret = true;
                        spec.Path = fpath;
                    }
                    else
                    {
                        string dir = System.IO.Path.GetDirectoryName(mdroProject.Path);
                        string file = System.IO.Path.GetFileName(fpath);
                        if (spec.Format == mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof)
                        {
                            // For BrukerTof, the last two path components are kept, so a candidate
                            // ending in run\sample is looked for as run\sample, not just sample.
                            file = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(fpath)) + "\\" + System.IO.Path.GetFileName(fpath);
                        }
                        fpath = System.IO.Path.Combine(dir, file);
                        if (System.IO.Directory.Exists(fpath))
                        {
                            spec.Path = fpath;
                            ret = true;
                        }
                        else
                        {
                            dir = System.IO.Path.GetDirectoryName(dir);
                            fpath = System.IO.Path.Combine(dir, file);
                            if (System.IO.Directory.Exists(fpath))
                            {
                                spec.Path = fpath;
                                ret = true;
                            }
                        }
                    }
                }
                // This file check also runs for folder formats whose directory was not found. A
                // missing file is looked for under the project file's folder and then one level up
                // through a ..\ prefix. Example: project file in folder P and a vanished candidate
                // X\data.raw give P\data.raw, then P\..\data.raw.
                if (ret == false && System.IO.File.Exists(fpath) == false)
                {
                    string dir = System.IO.Path.GetDirectoryName(mdroProject.Path);
                    string file = System.IO.Path.GetFileName(fpath);

                    fpath = System.IO.Path.Combine(dir, file);
                    if (System.IO.File.Exists(fpath) == true)
                    {
                        spec.Path = fpath;
                        ret = true;
                    }
                    else
                    {
                        fpath = System.IO.Path.Combine(dir, @"..\" + file);
                        if (System.IO.File.Exists(fpath) == true)
                        {
                            spec.Path = fpath;
                            ret = true;
                        }
                    }
                }
                else if (ret == false)
                {
                    // The candidate exists as a file where it stands, so it is accepted without a
                    // search.
                    ret = true;
                    spec.Path = fpath;
                }
                // Two relative forms built by FileUtils are tried next. File.Exists and
                // Directory.Exists resolve a relative path against the process's current
                // directory. When one exists, the relative path itself is stored in spec.Path.
                if (ret == false)
                {
                    string mdroDir = System.IO.Path.GetDirectoryName(mdroProject.Path);
                    string src = paths[i];
                    string relPath = FileUtils.MakeRelativePath(mdroDir, src);
                    if (!string.IsNullOrWhiteSpace(relPath))
                    {
                        if (System.IO.File.Exists(relPath) || (isDirFile == true && System.IO.Directory.Exists(relPath)))
                        {
                            ret = true;
                            spec.Path = relPath;
                        }
                    }
                }
                if (ret == false)
                {
                    string mdroDir = System.IO.Path.GetDirectoryName(mdroProject.Path);
                    string src = paths[i];
                    string relPath = FileUtils.GetRelativePath(mdroDir, src);
                    if (!string.IsNullOrWhiteSpace(relPath))
                    {
                        if (System.IO.File.Exists(relPath) || (isDirFile == true && System.IO.Directory.Exists(relPath)))
                        {
                            ret = true;
                            spec.Path = relPath;
                        }
                    }
                }
            }
            // The prompt is offered only when nothing resolved, promptUserForMissing is true and a
            // helper is set. The helper gets the first candidate and an empty message. On success,
            // both path and sample are replaced.
            if (!ret &  promptUserForMissing && PurifierApiEnvironment.MissingRawDataFileHelper != null)
            {
                string newPath = null;
                int newSample = 0;
                if (PurifierApiEnvironment.MissingRawDataFileHelper(paths.First(), spec.Format, "", out newPath, out newSample) == true)
                {
                    ret = true;
                    spec.Path = newPath;
                    spec.Sample = newSample;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }
        #endregion

        #region IPeakList
        /// <summary>
        /// Is this scan an MS scan.
        /// </summary>
        /// <param name="peakList">the peak list</param>
        /// <returns>true iff this is an MS scan</returns>
        public static bool IsMS(this mdroapi.IPeakList peakList)
        {
            // A null list is never MS. Otherwise the list is cast to the concrete PeakList, and
            // both the MS and Zoom scan types count as MS.
            return (peakList != null) && (((mdroapi.PeakList)peakList).ScanType == mdroapi.mdroScanType_e.mdroScanTypeMS || ((mdroapi.PeakList)peakList).ScanType == mdroapi.mdroScanType_e.mdroScanTypeZoom);
        }

        /// <summary>
        /// Is this scan an MSMS scan.
        /// </summary>
        /// <param name="peakList">the peak list</param>
        /// <returns>true iff this is an MSMS scan</returns>
        public static bool IsMSMS(this mdroapi.IPeakList peakList)
        {
            // The negation of IsMS: any scan type other than MS and Zoom counts as MS/MS, and a
            // null peak list also returns true here.
            return !peakList.IsMS();
        }
#endregion

        #region IScanCollection
        /// <summary>
        /// Reqturn true if scans fo a certain class are present in the scan collection.
        /// </summary>
        /// <param name="scanCol">The scans</param>
        /// <param name="scanClass">The scan class to test</param>
        /// <returns>True if that class of scans is present in the collection</returns>
        public static bool IsScanClassPresent(this mdroapi.IScanCollection scanCol, mdroapi.mdroScanClass_e scanClass)
        {
            // Walks scans 1 to Count and stops at the first whose Type2 class matches. A null or
            // empty collection gives false. Each scan is cast to the concrete Scan to reach Type2.
            if (scanCol != null)
            {
                for (int i = 1; i <= scanCol.Count; ++i)
                {
                    if (((mdroapi.Scan)scanCol[i]).Type2.Class == scanClass)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Efficiently determine whether MS or MSMS scans are in the collection
        /// </summary>
        /// <param name="scanCol">The scans</param>
        /// <param name="msPresent">out parameter for MS scans</param>
        /// <param name="msmsPresent">out parameter for MSMS Scans</param>
        public static void CheckScanCollection(this mdroapi.IScanCollection scanCol, out bool msPresent, out bool msmsPresent)
        {
            // Both outputs start false, so a null or empty collection reports neither kind. Any
            // scan type other than MS and Zoom counts as MS/MS.
            msPresent = false;
            msmsPresent = false;

            if (scanCol != null)
            {
                // With MaxThreads above 1, scans are read in parallel, at most MaxThreads at a
                // time, and the shared flags sit in LockableValue wrappers. Once both kinds have
                // been seen, the token is cancelled so remaining iterations stop early.
                if (PurifierApiEnvironment.MaxThreads > 1)
                {
                    /* Multithread this to just look for MS or MSMS scans - as quickly as possible. */
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        ParallelOptions po = new ParallelOptions();
                        po.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;
                        po.CancellationToken = cts.Token;
                        Utils.LockableValue<bool> msLV = new Utils.LockableValue<bool>(false);
                        Utils.LockableValue<bool> msmsLV = new Utils.LockableValue<bool>(false);

                        try
                        {
                            /* N.B. Scan collection is indexed from 1 */
                            Parallel.For(1, scanCol.Count + 1, po, (i) =>
                                {
                                    // Iterations starting after cancellation throw at once.
                                    // Parallel.For then reports the cancellation as
                                    // OperationCanceledException, which is expected and swallowed
                                    // below.
                                    po.CancellationToken.ThrowIfCancellationRequested();

                                    mdroapi.mdroScanType_e type = scanCol[i].Type;
                                    if (type == mdroapi.mdroScanType_e.mdroScanTypeMS || type == mdroapi.mdroScanType_e.mdroScanTypeZoom)
                                    {
                                        // Each flag only ever moves from false to true, so
                                        // iterations racing on it cannot change the final result.
                                        if (msLV.Value == false)
                                        {
                                            msLV.Value = true;
                                        }
                                    }
                                    else
                                    {
                                        if (msmsLV.Value == false)
                                        {
                                            msmsLV.Value = true;
                                        }
                                    }

                                    if (msLV.Value == true && msmsLV.Value == true)
                                    {
                                        cts.Cancel();
                                    }
                                });
                        }
                        catch (OperationCanceledException)
                        {
                        }

                        // The flags are read after Parallel.For has returned or been cancelled,
                        // when no iteration is still writing them.
                        msPresent = msLV.Value;
                        msmsPresent = msmsLV.Value;
                    }
                }
                else
                {
                    /* Single threaded.  Just loop until we have found both MS and MSMS scans */
                    for (int i = 1; i <= scanCol.Count; ++i)
                    {
                        // This path reads the type through the concrete Scan class, while the
                        // parallel path reads it from the interface. Both classify types the same
                        // way and stop once both kinds are found.
                        mdroapi.mdroScanType_e type = ((mdroapi.Scan)scanCol[i]).Type;
                        /* N.B. Scan Collection is indexed from 1 */
                        if (type == mdroapi.mdroScanType_e.mdroScanTypeMS || type == mdroapi.mdroScanType_e.mdroScanTypeZoom)
                        {
                            if (msPresent == false)
                            {
                                msPresent = true;
                            }
                        }
                        else
                        {
                            if (msmsPresent == false)
                            {
                                msmsPresent = true;
                            }
                        }

                        if (msPresent == true && msmsPresent == true)
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region IPeakListCollection and IPeakList

        /// <summary>
        /// Efficiently determine whether MS or MSMS scans are in the collection
        /// </summary>
        /// <param name="peakListCol">The peak lists</param>
        /// <param name="msPresent">out parameter for MS scans</param>
        /// <param name="msmsPresent">out parameter for MSMS Scans</param>
        public static void CheckPeakListCollection(this mdroapi.IPeakListCollection peakListCol, out bool msPresent, out bool msmsPresent)
        {
            // Same search as CheckScanCollection, applied to peak lists: the scan type is read
            // from each list cast to the concrete PeakList. MaxThreads again decides between the
            // parallel walk and the single-threaded one.
            msPresent = false;
            msmsPresent = false;

            if (peakListCol != null)
            {
                if (PurifierApiEnvironment.MaxThreads > 1)
                {
                    /* Multithread this to just look for MS or MSMS scans - as quickly as possible. */
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        ParallelOptions po = new ParallelOptions();
                        po.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;
                        po.CancellationToken = cts.Token;
                        Utils.LockableValue<bool> msLV = new Utils.LockableValue<bool>(false);
                        Utils.LockableValue<bool> msmsLV = new Utils.LockableValue<bool>(false);

                        try
                        {
                            /* N.B. Scan collection is indexed from 1 */
                            Parallel.For(1, peakListCol.Count + 1, po, (i) =>
                            {
                                po.CancellationToken.ThrowIfCancellationRequested();

                                mdroapi.mdroScanType_e type = ((mdroapi.PeakList)peakListCol[i]).ScanType;
                                if (type == mdroapi.mdroScanType_e.mdroScanTypeMS || type == mdroapi.mdroScanType_e.mdroScanTypeZoom)
                                {
                                    if (msLV.Value == false)
                                    {
                                        msLV.Value = true;
                                    }
                                }
                                else
                                {
                                    if (msmsLV.Value == false)
                                    {
                                        msmsLV.Value = true;
                                    }
                                }

                                // Cancelling stops new iterations from starting. Iterations
                                // already running finish their own check first.
                                if (msLV.Value == true && msmsLV.Value == true)
                                {
                                    cts.Cancel();
                                }
                            });
                        }
                        catch (OperationCanceledException)
                        {
                        }

                        msPresent = msLV.Value;
                        msmsPresent = msmsLV.Value;
                    }
                }
                else
                {
                    /* Single threaded.  Just loop until we have found both MS and MSMS scans */
                    for (int i = 1; i <= peakListCol.Count; ++i)
                    {
                        mdroapi.mdroScanType_e type = ((mdroapi.PeakList)peakListCol[i]).ScanType;
                        /* N.B. Scan Collection is indexed from 1 */
                        if (type == mdroapi.mdroScanType_e.mdroScanTypeMS || type == mdroapi.mdroScanType_e.mdroScanTypeZoom)
                        {
                            if (msPresent == false)
                            {
                                msPresent = true;
                            }
                        }
                        else
                        {
                            if (msmsPresent == false)
                            {
                                msmsPresent = true;
                            }
                        }

                        if (msPresent == true && msmsPresent == true)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the one-based index of the PeakList specified, or null if it is not found in the peak list collection.
        /// </summary>
        /// <param name="peakListCol">the peak list collection</param>
        /// <param name="pkList">the peaklist</param>
        /// <returns>the index</returns>
        public static int? IndexOf(this mdroapi.IPeakListCollection peakListCol, mdroapi.IPeakList pkList)
        {
            // Binary search by the first scan Id of each list, so the collection must be sorted
            // ascending by that Id. left and right are zero-based and shifted by one on each
            // access, because the collection is 1-based. An empty collection gives right -1 and
            // returns null immediately.
            int left = 0;
            int right = peakListCol.Count - 1;

            while (left <= right)
            {
                // Example: with five lists, left 0 and right 4 give middle 2, which reads item 3.
                // A match there returns 3, the 1-based position.
                int middle = (left + right) / 2;

                mdroapi.IPeakList midpkList = peakListCol[middle + 1];

                // Interface comparison with == is by reference, so the result depends on holding
                // the same object. The Ids only steer the search.
                if (midpkList == pkList)
                {
                    middle = middle + 1;
                    return middle;
                }
                else
                {
                    // Equal first-scan Ids move the search into the right half.
                    if (pkList.Scans[1].Id < midpkList.Scans[1].Id)
                    {
                        right = middle - 1;
                    }
                    else
                    {
                        left = middle + 1;
                    }
                }
            }

            /* Often the parent MSMS peak does not exist as it has been removed in the current parent intensity threshold */
            return null;
        }

        /// <summary>
        /// Fill a denovo query with the peaks of a peak list, creating the query if needed.
        /// </summary>
        /// <param name="peakList">the peak list</param>
        /// <param name="denovo">the denovo engine</param>
        /// <param name="query">the query to fill, or null to create a new one</param>
        internal static void PrepareDenovoQuery(this quasanix.purifier_api.PeakList peakList, DenovoEngine denovo, ref DenovoQuery query)
        {
            // A null query is created from this list's precursor m/z and charge. An existing query
            // must match the list before its peaks are added.
            if (query == null)
            {
                query = new DenovoQuery(peakList.PrecursorMZRatio, peakList.PrecursorCharge, denovo);
            }
            else
            {
                // The precursor m/z must match exactly, with no tolerance. A difference throws
                // ERR_MISMATCH_DENOVO_QUERY_PKLST with both m/z values and both charges.
                if (query.getMoverZ() != peakList.PrecursorMZRatio)
                {
                    throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_MISMATCH_DENOVO_QUERY_PKLST,
                        peakList.PrecursorMZRatio, query.getMoverZ(), peakList.PrecursorCharge, query.getCharge());
                }
                // A different charge is still accepted when the list has more than one candidate
                // precursor charge and the query's charge is among them. For example, a query at
                // charge 3 fits a list whose primary charge is 2 and whose charge list holds 2 and
                // 3.
                if (query.getCharge() != peakList.PrecursorCharge)
                {
                    bool chargeFound = false;
                    if (peakList.PrecursorChargeCount > 1)
                    {
                        for (int i = 0; i < peakList.PrecursorChargeList.Length; i++)
                        {
                            if (peakList.PrecursorChargeList[i] == query.getCharge())
                            {
                                chargeFound = true;
                                break;
                            }
                        }
                    }
                    if (chargeFound == false)
                    {
                        throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_MISMATCH_DENOVO_QUERY_PKLST,
                            peakList.PrecursorMZRatio, query.getMoverZ(), peakList.PrecursorCharge, query.getCharge());
                    }
                }
            }

            mdroapi.PeakCollection peaks = peakList.Peaks;
            // Whether to log each peak is decided once, before the loop, from the DEBUG3 level of
            // the parser MS source.
            bool logPeaks = MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_DEBUG3,
                ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS);
            /* N.B. Peak collection is indexed from 1 */
            for (int i = 1; i <= peaks.Count; ++i)
            {
                mdroapi.IPeak peak = peaks[i];
                // Peaks with Ignore set, which GetLargest for one sets, are not added. Each added
                // peak carries its 1-based index i in the collection.
                if (peak.Ignore == false)
                {
                    query.addPeak(peak.MZRatio, peak.Charge, peak.Area, i);
                    if (logPeaks)
                    {
                        EnumerationExtensions.LogMessage(ErrorCodes_e.DB3_LOG_DENOVO_PEAK, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, peak.Mr, peak.Area);
                    }
                }
            }
            // preparePeaks runs once, after all peaks are added, even when none was added.
            query.preparePeaks();
        }
        #endregion

        #region mdroDataSourceFormat_e
        /// <summary>
        /// Return true if the data source format is enabled in the MDRO environment.
        /// </summary>
        /// <param name="format">the data source format</param>
        public static bool IsAvailable(this mdroapi.mdroDataSourceFormat_e format)
        {
            // Delegates to the shared MDRO environment object, so the answer reflects that
            // environment's enabled formats at call time.
            return MdroEnvironment.GetMdroEnvironment().IsFormatEnabled(format);
        }

        /// <summary>
        /// Check whether a selected path holds data of the given format.
        /// </summary>
        /// <param name="format">the data source format</param>
        /// <param name="path">the selected file or folder</param>
        /// <returns>True if the path looks valid for the format</returns>
        public static bool IsSelectedPathValid(this mdroapi.mdroDataSourceFormat_e format, string path)
        {
            // GetFormatDiagnosticFiles and IsFileFolder throw for formats they do not list, so an
            // unknown format raises an error instead of returning false. The first matching entry
            // returns true.
            string[] diagnosticFiles = format.GetFormatDiagnosticFiles();
            if (format.IsFileFolder())
            {
                foreach (string diagnosticFile in diagnosticFiles)
                {
                    // A "*.*" entry accepts any path without touching the file system.
                    if (diagnosticFile.Equals("*.*"))
                    {
                        return true;
                    }
                    // For folder formats, an entry may name a file or a sub-path such as
                    // AcqData\Contents.xml, existing as a file or a directory under the selected
                    // folder. Failing that, the folder is searched through
                    // FileUtils.DoesDirectoryContainFile.
                    string fullPath = System.IO.Path.Combine(path, diagnosticFile);
                    if (System.IO.File.Exists(fullPath) || System.IO.Directory.Exists(fullPath))
                    {
                        return true;
                    }
                    // The folder contents are also checked for the diagnostic file.
                    if (FileUtils.DoesDirectoryContainFile(path, diagnosticFile, false))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // File formats are matched against the file name only. Entries containing a
                // wildcard are used as regular expressions. Other entries need only occur
                // somewhere in the name, ignoring case, so ".raw" accepts "Sample.RAW".
                string fileName = System.IO.Path.GetFileName(path);
                foreach (string diagnosticFile in diagnosticFiles)
                {
                    if (diagnosticFile.Equals("*.*"))
                    {
                        return true;
                    }
                    if (diagnosticFile.Contains("*"))
                    {
                        if (Regex.IsMatch(fileName, diagnosticFile))
                        {
                            return true;
                        }
                    }
                    else if (fileName.ToLower().Contains(diagnosticFile.ToLower()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Return the instrument vendor of a data source format.
        /// </summary>
        /// <param name="format">the data source format</param>
        public static Vendor_e GetFormatVendor(this mdroapi.mdroDataSourceFormat_e format)
        {
            // Formats not listed here, such as mzML, mzXML and text, have no vendor and return
            // Vendor_e.None.
            switch (format)
            {
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return Vendor_e.Agilent;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return Vendor_e.Sciex;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return Vendor_e.Bruker;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return Vendor_e.Shimadzu;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return Vendor_e.Waters;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return Vendor_e.Thermo;
                default:
                    return Vendor_e.None;
            }
        }

        /// <summary>
        /// Return true if the data source format stores its data in a folder.
        /// </summary>
        /// <param name="format">the data source format</param>
        public static bool IsFileFolder(this mdroapi.mdroDataSourceFormat_e format)
        {
            // Folder-based formats return true and single-file formats false. Any other value
            // throws ERR_UNKNOWN_PARAMETER naming the field, so CheckRawFilePath and
            // IsSelectedPathValid throw for it too.
            switch (format)
            {
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return true;
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatText:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return false;
                default:
                    throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_UNKNOWN_PARAMETER, EnumExtensions.GetFieldName(format));
            }
        }

        /// <summary>
        /// Return true if the data source format has ion mobility data.
        /// </summary>
        /// <param name="format">the data source format</param>
        public static bool DoesFormatHaveIonMobility(this mdroapi.mdroDataSourceFormat_e format)
        {
            return format == mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS;
        }

        /// <summary>
        /// Return the scan label fields used by a data source format.
        /// </summary>
        /// <param name="format">the data source format</param>
        /// <returns>the label fields as flags</returns>
        public static uint GetLabelFields(this mdroapi.mdroDataSourceFormat_e format)
        {
            // Maps each FormatLabelFields_e value to its own numeric value, so fields[x] equals
            // (uint)x. The map is rebuilt on every call.
            Dictionary<FormatLabelFields_e, uint> fields = new Dictionary<FormatLabelFields_e, uint>();
            foreach (FormatLabelFields_e field in (FormatLabelFields_e[])Enum.GetValues(typeof(FormatLabelFields_e)))
            {
                fields[field] = (uint)field;
            }

            // The chosen fields are ORed together into a flag set, which stays unambiguous while
            // the enum values are distinct bits. Example: Analyst returns Cycle | Experiment |
            // Period. Formats not listed, such as text, return 0.
            switch (format)
            {
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return fields[FormatLabelFields_e.ScanNumber];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return fields[FormatLabelFields_e.Index];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return fields[FormatLabelFields_e.Cycle] | fields[FormatLabelFields_e.Experiment] | fields[FormatLabelFields_e.Period];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return fields[FormatLabelFields_e.Function] | fields[FormatLabelFields_e.Index];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return fields[FormatLabelFields_e.Well];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return fields[FormatLabelFields_e.Event] | fields[FormatLabelFields_e.ScanNumber] | fields[FormatLabelFields_e.Segment];
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return fields[FormatLabelFields_e.Frame] | fields[FormatLabelFields_e.Precursor];
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Return true if a label field is used by a data source format.
        /// </summary>
        /// <param name="format">the data source format</param>
        /// <param name="field">the label field</param>
        public static bool IsLabelPresent(this mdroapi.mdroDataSourceFormat_e format, FormatLabelFields_e field)
        {
            // A field counts as present when its bits overlap the format's flags. A format with no
            // label fields returns 0 and so reports every field absent.
            return (format.GetLabelFields() & (int)field) > 0;
        }

        /// <summary>
        /// Return the file names or extensions that identify data of a given format.
        /// </summary>
        /// <param name="format">the data source format</param>
        public static string[] GetFormatDiagnosticFiles(this mdroapi.mdroDataSourceFormat_e format)
        {
            // Entries are file names, relative sub-paths or extensions; IsSelectedPathValid
            // decides how each is matched. Only text data uses "*.*", which accepts any path.
            // Formats not listed throw ERR_UNKNOWN_PARAMETER.
            switch (format)
            {
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap:
                    return new string[] { "Analysis.yep" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof:
                    return new string[] { "AcqData\\Contents.xml", "Contents.xml" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst:
                    return new string[] { "wiff" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF:
                    return new string[] { "analysis.baf" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof:
                    return new string[] { "fid" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap:
                    return new string[] { "Analysis.yep" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatKratos:
                    return new string[] { ".run", ".run.gz" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution:
                    return new string[] { ".lcd" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx:
                    return new string[] { "_header.txt" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE:
                    return new string[] { "_header.txt" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzML:
                    return new string[] { ".mzML" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzXML:
                    return new string[] { ".mzXML" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatText:
                    return new string[] { "*.*" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatVoyager:
                    return new string[] { ".dat", ".ms", ".spc", ".t2d" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur:
                    return new string[] { ".raw" };
                case mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS:
                    return new string[] { "analysis.tdf" };
                default:
                    throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_UNKNOWN_PARAMETER, EnumExtensions.GetFieldName(format));
            }
        }
        #endregion

        #region Process Options

        /// <summary>
        /// Compare 2 processing options
        /// </summary>
        public static bool AreProcessingOptionsIdentical(this mdroapi.IProcessingOptions options, mdroapi.IProcessingOptions options2, Dictionary<int, string> originalVendorOptions = null)
        {
            // Both option sets are rendered as text. The comparison needs both results to be
            // object arrays; any other shape counts as different, without a log entry.
            object originalProcOpts = options.FormatAsText();
            object currentProcOpts = options2.FormatAsText();

            bool identical = true;

            /* A string[] is expected */

            if (originalProcOpts is object[] && currentProcOpts is object[])
            {
                HashSet<string> originalSet = new HashSet<string>();
                object[] oldValues = originalProcOpts as object[];
                object[] newValues = currentProcOpts as object[];
                // Lengths must be equal, and then each new line must appear somewhere among the
                // old ones, so order and repeats are ignored. Example: old lines a, a, b and new
                // lines a, b, b have equal length, and every new line is present, so they count as
                // identical.
                if (oldValues.Length == newValues.Length)
                {
                    foreach (object value in oldValues)
                    {
                        originalSet.Add(value.ToString());
                    }

                    // The loop stops at the first missing line and logs it, so later differences
                    // are not reported.
                    foreach (object value in newValues)
                    {
                        if (!originalSet.Contains(value.ToString()))
                        {
                            EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_PROC_OPTS_DIFFER, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, $"Missing {value.ToString()}");
                            identical = false;
                            break;
                        }
                    }
                }
                else
                {
                    EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_PROC_OPTS_DIFFER, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, $"Different lengths");
                    identical = false;
                }
            }
            else
            {
                identical = false;
            }

            // With originalVendorOptions given, the active vendor options of the first options
            // object are compared with it key by key. The key counts must match, every original
            // key must be present and every value must be equal. Only the first difference is
            // logged, and a difference makes the result false even when the text lines matched.
            if (originalVendorOptions != null)
            {
                var dict = PurifierApiExtensionMethods.GetActiveVendorOptions(options);
                if (originalVendorOptions.Keys.Count != dict.Keys.Count)
                {
                    EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_PROC_OPTS_DIFFER, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, $"Different lengths");
                    identical = false;
                }
                else
                {
                    foreach (var item in originalVendorOptions.Keys)
                    {
                        if (!dict.ContainsKey(item))
                        {
                            EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_PROC_OPTS_DIFFER, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, $"Missing {(mdroapi.mdroPeakVendorOption_e)item}");
                            identical = false;
                            break;
                        }
                        else if (dict[item] != originalVendorOptions[item])
                        {
                            EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_PROC_OPTS_DIFFER, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, $"Value changed {(mdroapi.mdroPeakVendorOption_e)item}");
                            identical = false;
                            break;
                        }
                    }
                }
            }
            return identical;
        }

        /// <summary>
        /// Helper function to load a Processing Options object from an MDRO project (RoV) file
        /// </summary>
        /// <param name="manager">the MDRO Project Manager</param>
        /// <param name="rovFilePath">The RoV data file</param>
        /// <returns>the processing options object or null</returns>
        public static mdroapi.ProcessingOptions LoadProcessingOptionsFromProjectFile(this mdroapi.IMDROProjectManager manager, string rovFilePath)
        {
            // The project is closed in every case. An exception from Open itself propagates, while
            // a COM failure reading the options stream only yields null.
            mdroapi.ProcessingOptions options = null;
            mdroapi.MDROProject project = null;
            try
            {
                project = manager.Open(rovFilePath);
                if (project.LoadProcessingOptions(out options) == false)
                {
                    options = null;
                }
            }
            finally
            {
                if (project != null)
                {
                    project.Close();
                }
            }
            return options;
        }

        /// <summary>
        /// Upload the processing options from an MDRO Project
        /// </summary>
        /// <param name="mdroProject">the MDRO project</param>
        /// <param name="options">the processing options to update</param>
        /// <returns>true if it worked</returns>
        public static bool LoadProcessingOptions(this mdroapi.MDROProject mdroProject, out mdroapi.ProcessingOptions options)
        {
            // options is assigned a new object before the read, so after a failure it still refers
            // to that possibly partly filled instance, and the false return is the only sign of
            // failure. Only COMException becomes false; other exceptions propagate.
            options = new mdroapi.ProcessingOptions();
            try
            {
                mdroapi.IMDROProjectIOStream stream = mdroProject.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, mdroapi.mdroProjectStm_e.mdroProjectStmProcOpts);
                options.LoadFromStream(stream);
                // The grouping tolerance is adjusted right after loading, so a loaded value equal
                // to the engine default is replaced with 0.026.
                options.EnsureIonMobilityGroupingTol();
                stream.Close();
                return true;
            }
            catch (COMException) 
            {
                return false;
            }
        }

        /// <summary>
        /// Ensure the PrecursorIonMobilityGroupTol has the default ProcessingOptions (Engine) value.  The GUI (SessionOptions) uses 0.00 as the default value
        /// which does not show a label in the gui but can cause issues.
        /// </summary>
        /// <param name="options">the processing options</param>
        /// <param name="defaultValue">the value to use in place of the engine default</param>
        public static void EnsureIonMobilityGroupingTol(this mdroapi.IProcessingOptions options, double defaultValue = 0.026)
        {
            if (options != null)
            {
                // The engine default is read from a freshly created ProcessingOptions. The stored
                // tolerance is replaced only when it exactly equals that default; any other value
                // is kept. options must be a ProcessingOptions whose TimeDomain implements
                // ITimeDomainOptions4.
                double defValue = ((new mdroapi.ProcessingOptions()).TimeDomain as mdroapi.ITimeDomainOptions4).PrecursorIonMobilityGroupTol;
                if (((options as mdroapi.ProcessingOptions)?.TimeDomain as mdroapi.ITimeDomainOptions4).PrecursorIonMobilityGroupTol == defValue)
                {
                    ((options as mdroapi.ProcessingOptions)?.TimeDomain as mdroapi.ITimeDomainOptions4).PrecursorIonMobilityGroupTol = defaultValue;
                }
            }
        }

        /// <summary>
        /// Load the Distiller configuration from a given MDRO project
        /// </summary>
        /// <param name="mdroProject">The MDRO project</param>
        /// <param name="manager">The ProjectManager for the configuration</param>
        /// <param name="distillerData">The outputted Distiller configuration</param>
        /// <returns>True if it worked</returns>
        public static bool LoadProjectConfiguration(this mdroapi.MDROProject mdroProject, IProjectManager manager, out DistillerData2 distillerData)
        {
            // distillerData is always assigned, so callers get an object even on failure. The
            // project's Rover stream is read as XML against manager.XmlSchemaPath, and isValid is
            // checked only when the load succeeded. A COMException gives false; other exceptions
            // propagate.
            distillerData = new DistillerData2(manager, null);
            try
            {
                mdroapi.IMDROProjectIOStream stream = mdroProject.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, mdroapi.mdroProjectStm_e.mdroProjectStmRover);
                MdroTextStream textStream = new MdroTextStream(stream);
                bool ret = distillerData.loadXmlStream(manager.XmlSchemaPath, textStream) && distillerData.isValid();
                stream.Close();
                return ret;
            }
            catch (COMException) 
            {
                return false;
            }
        }
        #endregion

        #region mdroProject

        /// <summary>
        /// Overload for int segments: it widens the segment to long and forwards it. The explicit
        /// cast selects the long overload; an int argument would pick this method again.
        /// </summary>
        public static bool DoesStreamExist(this mdroapi.MDROProject project, mdroProjectStm_e streamId, int segment = 0)
        {
            if (project == null)
            {
                return false;
            }
            return DoesStreamExist(project, streamId, (long)segment);
        }

        /// <summary>
        /// Return true if a given MDAC-NTA stream is present in the project.
        /// </summary>
        /// <param name="project">The MDRO project</param>
        /// <param name="streamId">The stream</param>
        /// <param name="segment">The optional segment</param>
        /// <returns>True if present</returns>
        public static bool DoesStreamExist(this mdroapi.MDROProject project, mdroProjectStm_e streamId, long segment = 0)
        {
            // Existence is tested by opening the stream in Rover mode and closing it straight
            // away; a segment of 0 or less uses the overload without a segment. A COMException
            // returns false without logging. Other exceptions are logged with their stack trace
            // and also return false.
            try
            {
                if (project == null)
                {
                    return false;
                }
                mdroapi.IMDROProjectIOStream stream = null;
                if (segment > 0)
                {
                    stream = project.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, streamId, segment);
                }
                else
                {
                    stream = project.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, streamId);
                }
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                    return true;
                }
            }
            catch (COMException)
            { 
            }
            catch (Exception exp)
            {   
                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ERROR, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS,
                    exp.HResult, $"{exp.Message}\n{exp.StackTrace}");
            }
            return false;
        }

        /// <summary>
        /// Copies one project stream into a file and reports whether the file now exists. Any file
        /// already at path is deleted first, so an earlier file is not taken for a new extract. A
        /// null or unopened project returns false after that deletion, and so does a missing
        /// stream.
        /// </summary>
        public static bool ExtractStreamToFile(this mdroapi.MDROProject project, string path, mdroProjectStm_e streamId, long segment = 0)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                if (project != null && project.IsOpen)
                {
                    if (project.DoesStreamExist(streamId, segment))
                    {
                        mdroapi.IMDROProjectIOStream stream = null;
                        stream = project.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, streamId, segment);
                        // The stream is written through SaveToFile below, with indeterminate
                        // progress shown.
                        stream.SaveToFile(path, true);
                        stream.Close();
                    }
                    return File.Exists(path);
                }
            }
            catch (COMException e)
            {   
                e.ToPurifierException();
                // The COM error is logged twice: once as a message carrying its HResult under
                // ERR_FATAL, and once as an exception. Every caught failure ends in a false
                // return.
                MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), $"COM error return code {e.HResult}", ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA,
                    ms_loggingmonitor.Level_e.LLEV_ERROR, (int)ErrorCodes_e.ERR_FATAL);
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), e, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            catch (Exception exp)
            {   
                MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), exp, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            return false;
        }

        /// <summary>
        /// Determine if a project is an Independent file, Only Independent contain a "Rover" ("ProcResult") stream.
        /// </summary>
        /// <param name="project">The project</param>
        /// <returns>True or false</returns>
        public static bool IsIndependentMultifileProject(this mdroapi.IMDROProject project)
        {
            // Probes by opening segment 2 of the Rover stream. Success means true, and any
            // exception at all means false. The stream is closed in finally, with close errors
            // ignored.
            mdroapi.IMDROProjectIOStream stream = null;
            try
            {
                stream = project.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeRover, mdroapi.mdroProjectStm_e.mdroProjectStmRover, 2);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    { }
                }
            }
            return true;
        }

        /// <summary>
        /// Take control of an MDRO Project
        /// </summary>
        /// <param name="project">the MDRO project</param>
        /// <returns>true if you now control the project</returns>
        internal static bool TakeControl(this mdroapi.IMDROProject project)
        {
            try
            {
                // Returns true at once if the project's controller is already Rover. Otherwise
                // AcquireControl is invoked late-bound through reflection, and success is judged
                // by reading ControllerId afterwards.
                if (project.ControllerId == mdroapi.mdroProjectCtlrId_e.mdroProjectCtlrIdRover)
                {
                    return true;
                }

                project.GetType().InvokeMember("AcquireControl", BindingFlags.InvokeMethod, null, project, null);
                return project.ControllerId == mdroapi.mdroProjectCtlrId_e.mdroProjectCtlrIdRover;
            }
            catch (COMException e1)
            {
                // The three controller-related codes are expected refusals and return false
                // without logging. Any other COM error, or any other exception, is logged before
                // false is returned.
                switch ((uint)e1.ErrorCode)
                {
                    case (uint)ReturnCodePCDE.MSSP_E_DS_CONTROLLER:
                    case (uint)ReturnCodePCDE.MSSP_E_DS_HOST_ACCESS_DENIED:
                    case (uint)ReturnCodePCDE.MSSP_E_DS_NOT_CONTROLLER:
                        break;
                    default:
                        MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, e1, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        break;
                }
            }
            catch (Exception e2)
            {
                MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, e2, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            return false;
        }

        /// <summary>
        /// Release control of an MDRO Project.  Expected controller errors are ignored, because if the project is opened in read only mode this will cause an exception.
        /// </summary>
        /// <param name="project">The project</param>
        internal static bool RelinquishControl(this mdroapi.IMDROProject project)
        {
            try
            {
                // ReleaseControl is invoked late-bound, and success means the controller is no
                // longer Rover. Errors are handled as in TakeControl, so expected refusals return
                // false without a log entry.
                project.GetType().InvokeMember("ReleaseControl", BindingFlags.InvokeMethod, null, project, null);
                return project.ControllerId != mdroapi.mdroProjectCtlrId_e.mdroProjectCtlrIdRover;
            }
            catch (COMException e1)
            {
                switch ((uint)e1.ErrorCode)
                {
                    case (uint)ReturnCodePCDE.MSSP_E_DS_CONTROLLER:
                    case (uint)ReturnCodePCDE.MSSP_E_DS_HOST_ACCESS_DENIED:
                    case (uint)ReturnCodePCDE.MSSP_E_DS_NOT_CONTROLLER:
                        break;

                    default:
                        MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, e1, ms_loggingmonitor.Source_e.LSOURCE_MDRO_NTA, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        break;
                }
            }
            catch (Exception e2)
            {   
                MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor, e2, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            return false;
        }

        /// <summary>
        /// Determine if the project at a given path is a valid Proejct
        /// </summary>
        /// <param name="manager">MDRO Project manager</param>
        /// <param name="path">the path</param>
        /// <param name="error">(optional) an error object</param>
        /// <returns>true if the project is valid</returns>
        public static bool IsRovProjectFile(this mdroapi.MDROProjectManager manager, string path, quasanix.purifier_api.errors.ErrorHandler error = null)
        {
            // The project is opened only to test it and is always closed in finally. A COM error
            // means no valid project: it is logged at information level and, when an ErrorHandler
            // is given, converted with ToPurifierException and recorded there. Non-COM exceptions
            // are not caught.
            mdroapi.MDROProject pk = null;
            try
            {
                pk = manager.Open(path);
                return pk != null && pk.IsOpen;
            }
            catch (COMException comexp)
            {
                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_INFORMATION, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS,
                    comexp.HResult, comexp.Message);
                if (error != null)
                {
                    var exp = comexp.ToPurifierException();
                    error.addError(exp.ErrorCode, exp.Message);
                }
                return false;
            }
            finally
            {
                if (pk != null)
                {
                    pk.Close();
                }
            }
        }

        /// <summary>
        /// Write out the bytes from a stream to a file, showing indeterminate progress.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <param name="filename">The path to the file to output to.</param>
        /// <param name="showProgress">(optional) True to show progress in the status bar.  Default is true.</param>
        public static void SaveToFile(this mdroapi.IMDROProjectIOStream stream, string filename, bool showProgress = true)
        {
            // With showProgress, a progress wrapper shows an indeterminate state, because no total
            // size is read here. The wrapper is disposed in finally whether or not the copy
            // succeeds.
            PurifierProgressWrapper progress = null;
            if(showProgress)
            {   
                progress = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_PROJECT_STREAM);
                progress.UpdateProgressIndeterminate("", ProgressStatus.Running);
            }
            try
            {
                // The target folder is created first, and File.Create replaces any existing file
                // of that name.
                FileUtils.CreateDirectory(Path.GetDirectoryName(filename));
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(File.Create(filename)))
                {
                    IByteStreamSignal signal = stream as IByteStreamSignal;
                    // Reads are bracketed by BeginStreamOp(1) and EndStreamOp(true); LoadFromFile
                    // uses 2 for its write.
                    signal.BeginStreamOp(1);
                    // One buffer of 102400 bytes is reused and passed by ref. ReadBytes returns
                    // how many bytes are valid, and only that many are written.
                    Array array = new byte[102400];
                    IByteStreamIO io = stream as IByteStreamIO;
                    do
                    {
                        // The loop ends when a read returns 0 bytes, or, when progress is shown,
                        // when cancellation is requested. A cancel leaves the bytes read so far in
                        // the file.
                        int count = io.ReadBytes(ref array);
                        if (count == 0)
                        {
                            break;
                        }
                        writer.Write((byte[])array, 0, count);
                    } while (progress == null || !progress.IsCancelRequested());
                    signal.EndStreamOp(true);
                }
            }
            finally
            {
                if (progress != null)
                {
                    progress.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies a file into a project stream in chunks of at most 102400 bytes, reporting
        /// percentage progress. An empty or blank progressMessage falls back to the save-stream
        /// task name.
        /// </summary>
        public static void LoadFromFile(this mdroapi.IMDROProjectIOStream stream, string filename, bool showProgress = true, string progressMessage = "")
        {
            PurifierProgressWrapper progress = null;
            if (showProgress)
            {
                if (string.IsNullOrWhiteSpace(progressMessage))
                {
                    progressMessage = TaskNames.TASK_SAVE_PROJECT_STREAM;
                }
                progress = new PurifierProgressWrapper(1, progressMessage);
            }
            try
            {
                short percentage = 0;
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(File.OpenRead(filename)))
                {
                    IByteStreamSignal signal = stream as IByteStreamSignal;
                    signal.BeginStreamOp(2);
                    int count = 102400;
                    IByteStreamIO io = stream as IByteStreamIO;
                    long l = 0;
                    long len = reader.BaseStream.Length;
                    while (l < len)
                    {
                        // Each chunk array is sized to what remains, so the last one is shorter
                        // and WriteBytes receives exactly the remaining length. Example: a
                        // 250000-byte file goes as 102400, 102400 and 45200 bytes. The percentages
                        // reported are 40, 81 and 100, truncated by the cast to short.
                        Array array = new byte[((len - l) < count) ? (len - l) : count];
                        int length = reader.Read((byte[])array, 0, array.Length);
                        l += length;
                        percentage = (short)(((double)l / (double)len) * 100.0);
                        if (progress != null)
                        {
                            progress.UpdateProgress(1, percentage, percentage, false);
                        }
                        io.WriteBytes(ref array);
                        // Cancelling stops after the current chunk has been sent.
                        // EndStreamOp(true) is still called, with only the chunks sent so far.
                        if(progress != null && progress.IsCancelRequested())
                        {
                            break;
                        }
                    }
                    signal.EndStreamOp(true);
                    // The debug entry records bytes sent, file length and file name, so a
                    // cancelled load shows a first value below the second.
                    if (MsParserExtensionMethods.IsLogLevelSet(PurifierApiEnvironment.LoggingMonitor, ms_loggingmonitor.Level_e.LLEV_DEBUG2,
                        ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS))
                    {
                        ErrorCodes_e errorID = ErrorCodes_e.DB3_LOG_PROJECT_STREAM_LOAD;
                        ms_loggingmonitor.Source_e source = ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS;
                        EnumerationExtensions.LogMessage(errorID, source, new[] { l.ToString(), len.ToString(), filename });
                    }
                }
            }
            finally
            {
                if (progress != null)
                {
                    progress.Dispose();
                }
            }
        }

        /// <summary>
        /// Save Processing options back to a MDRO Project.
        /// Used to save modified Par file options back to the project if modified.
        /// </summary>
        /// <param name="project">the MDRO project</param>
        /// <param name="options">the processing options</param>
        /// <returns>true if it worked</returns>
        public static bool SaveToProject(this mdroapi.ProcessingOptions options, mdroapi.MDROProject project)
        {
            // Any existing options stream is deleted before a new one is opened in edit mode and
            // written. The result is whether the stream exists afterwards. On an exception,
            // finally closes a stream left open, and the exception propagates.
            mdroapi.IMDROProjectIOStream stream = null;
            try
            {
                if (project.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmProcOpts, 0L))
                {
                    project.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmProcOpts);
                }
                stream = project.OpenStream(mdroapi.mdroProjectMode_e.mdroProjectModeEdit, mdroapi.mdroProjectStm_e.mdroProjectStmProcOpts);
                options.SaveToStream(stream);
                stream.Close();
                stream = null;
                return project.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmProcOpts, 0L);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }
        #endregion

        #region IPeakListFormatOptions
        /// <summary>
        /// Setup the DenovoToPeakListProperties from Distiller Settings
        /// </summary>
        /// <param name="options">the peak list format options to set up</param>
        /// <param name="dd">the Distiller settings</param>
        /// <param name="search">true if the peak list is for a search</param>
        public static void SetupPeakListFormatOptions(this mdroapi.IPeakListFormatOptions options, DistillerData2 dd, bool search = true)
        {
            // The options object must also implement IPeakListFormatOptions2, 3, 5, 6 and 7, since
            // each setting is reached through one of those casts. Several settings depend on the
            // default server's version, and with no default server each gated setting takes its
            // fallback value.
            MascotServer masServer = dd.DefaultMascotServer;

            (options as mdroapi.IPeakListFormatOptions3).TitlePrefixPeakListNumber = true;

            int plformat;
            // Values missing from the default settings fall back to format 0 and time units 3.
            // Both are cast straight to the engine enumerations.
            if (!PurifierSettings.GetDefaultSettings().TryGetIntValue(PurifierSettings.SettingsNames_e.PeakListFormat, out plformat))
            {
                plformat = 0;
            }
            options.Format = (mdroapi.mdroPeakListFormat_e)plformat;

            int timeunits;
            if (!PurifierSettings.GetDefaultSettings().TryGetIntValue(PurifierSettings.SettingsNames_e.TitleTimeUnits, out timeunits))
            {
                timeunits = 3;
            }
            options.TitleTimeUnits = (mdroapi.mdroUnits_e)timeunits;

            // Servers at 2.2.100 or newer get MaxPrecursorCharge 0; older or absent servers get 8.
            if (masServer != null && masServer.IsNewerThanOrSame(2, 2, 100))
            {
                (options as mdroapi.IPeakListFormatOptions5).MaxPrecursorCharge = 0;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions5).MaxPrecursorCharge = 8;
            }

            (options as mdroapi.IPeakListFormatOptions5).MGFUserParams = dd.PeakListPrefs.MGFUserParams;
            (options as mdroapi.IPeakListFormatOptions5).UseSNRatioAsIntensity = dd.PeakListPrefs.UseSNRatioAsIntensity;
            (options as mdroapi.IPeakListFormatOptions5).FragmentIonsMassType = dd.PeakListPrefs.MassTypeFragment;
            // For a search, a fragment mass type of Mr is replaced by MZ. When search is false,
            // the preference is copied unchanged.
            if(search && dd.PeakListPrefs.MassTypeFragment == mdroapi.mdroMassType_e.mdroMassTypeMr)
            {
                (options as mdroapi.IPeakListFormatOptions5).FragmentIonsMassType = mdroapi.mdroMassType_e.mdroMassTypeMZ;
            }
            (options as mdroapi.IPeakListFormatOptions5).PeptideIonsMassType = dd.PeakListPrefs.MassTypePMF;
            (options as mdroapi.IPeakListFormatOptions3).ProcessingOptionsHeader = dd.PeakListPrefs.ProcOptHeader;
            (options as mdroapi.IPeakListFormatOptions3).TitleIncludeDataSourceName = dd.PeakListPrefs.IncScanName;
            (options as mdroapi.IPeakListFormatOptions3).TitleIncludeScanLabel = dd.PeakListPrefs.IncScanLabel;

            // AddMGFScansParameter follows TitleIncludeScanLabel, which is therefore set just
            // before it. It is forced off for servers older than 2.1.2 or when there is no server.
            if (masServer != null && masServer.IsNewerThanOrSame(2, 1, 2))
            {
                (options as mdroapi.IPeakListFormatOptions2).AddMGFScansParameter = (options as mdroapi.IPeakListFormatOptions3).TitleIncludeScanLabel;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions2).AddMGFScansParameter = false;
            }
            
            // With a server of 2.1.2 or newer, charges are separated unless a single peak list is
            // preferred. Otherwise they are always separated.
            if (masServer != null && masServer.IsNewerThanOrSame(2, 1, 2))
            {
                (options as mdroapi.IPeakListFormatOptions2).SeparateMultiPrecursorCharges = !dd.PeakListPrefs.SinglePeakList;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions2).SeparateMultiPrecursorCharges = true;
            }

            if (masServer != null && masServer.IsNewerThanOrSame(2, 2, 100))
            {
                bool addMGFRawScansParameter = (options as mdroapi.IPeakListFormatOptions3).TitleIncludeScanLabel;
                // The registry value overrides the scan-label default only when it is 0 (off) or 1
                // (on); any other value keeps the TitleIncludeScanLabel choice. Servers older than
                // 2.2.100, or none, always get false.
                int value = RegistryHelper.ReadInt("Settings", "AddMGFRawScansParameter", 4, RegistryHelper.RegistryKey_e.Distiller);
                if(value == 0)
                {
                    addMGFRawScansParameter = false;
                }
                else if(value == 1)
                {
                    addMGFRawScansParameter = true;
                }
                (options as mdroapi.IPeakListFormatOptions5).AddMGFRawScansParameter = addMGFRawScansParameter;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions5).AddMGFRawScansParameter = false;
            }

            if (masServer != null && masServer.IsNewerThanOrSame(2, 3, 2))
            {
                bool mgfSepRawParams = (options as mdroapi.IPeakListFormatOptions3).TitleIncludeScanLabel;
                // Same override rule for MGFSeparateRawFileParams, gated on a server of 2.3.2 or
                // newer.
                int value = RegistryHelper.ReadInt("Settings", "MGFSeparateRawFileParams", 4, RegistryHelper.RegistryKey_e.Distiller);
                if (value == 0)
                {
                    mgfSepRawParams = false;
                }
                else if (value == 1)
                {
                    mgfSepRawParams = true;
                }
                (options as mdroapi.IPeakListFormatOptions5).MGFSeparateRawFileParams = mgfSepRawParams;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions5).MGFSeparateRawFileParams = false;
            }

            (options as mdroapi.IPeakListFormatOptions5).MGFUserParams = dd.PeakListPrefs.MGFUserParams;

            // SinglePrecursorMZ follows the multiple-precursors preference only for servers of
            // 2.4.101 or newer.
            if (masServer != null && masServer.IsNewerThanOrSame(2, 4, 101))
            {
                (options as mdroapi.IPeakListFormatOptions6).SinglePrecursorMZ = !dd.PeakListPrefs.MultiplePrecursors;
            }
            else
            {
                (options as mdroapi.IPeakListFormatOptions6).SinglePrecursorMZ = true;
            }

            (options as mdroapi.IPeakListFormatOptions6).TitleIncludePSICV = dd.PeakListPrefs.TitleIncludePSICSV;
            (options as mdroapi.IPeakListFormatOptions7).EmitFragmentIonsCharge = dd.PeakListPrefs.OutputFragmentCharge;
            (options as mdroapi.IPeakListFormatOptions7).AddMGFIonMobilityParameter = dd.PeakListPrefs.OutputIonMobility;

            (options as mdroapi.IPeakListFormatOptions6).OutputInstrument = false;
            // OutputInstrument is reset to false above and set true only when a choice is
            // configured and found in the default server's fragmentation rules file. The
            // dissociation type is copied only when it is zero or more. A choice not found, or a
            // server without configuration files, logs an anomaly and leaves the instrument off.
            if (dd.PeakListPrefs.OutputInstrument && !string.IsNullOrWhiteSpace(dd.PeakListPrefs.OutputInstrumentChoice))
            {   
                if (dd.DefaultMascotServer != null && dd.DefaultMascotServer.ConfigFiles != null)
                {
                    var fragrules = dd.DefaultMascotServer.ConfigFiles.FragRulesFile;
                    if (fragrules != null && MsParserExtensionMethods.Find(fragrules, dd.PeakListPrefs.OutputInstrumentChoice))
                    {
                        (options as mdroapi.IPeakListFormatOptions6).OutputInstrument = true;
                        (options as mdroapi.IPeakListFormatOptions6).OutputInstrumentChoice = dd.PeakListPrefs.OutputInstrumentChoice;

                        if(dd.PeakListPrefs.OutputInstrumentDissType >= 0)
                        {
                            (options as mdroapi.IPeakListFormatOptions6).OutputInstrumentDissType = (mdroapi.mdroMSCVDissociationTypes_e)(dd.PeakListPrefs.OutputInstrumentDissType);
                        }
                    }
                    else
                    {
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ANOMALY, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS,
                            0, $@"Cannot output 'INSTRUMENT={dd.PeakListPrefs.OutputInstrumentChoice}' in the MGF peak lists as '{dd.PeakListPrefs.OutputInstrumentChoice}' is not supported by the current server.  Check the Peak List Format options under Preferences.");
                    }
                }
                else
                {
                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.LLEV_ANOMALY, ms_loggingmonitor.Source_e.LSOURCE_MDRO_PARSER_MS,
                        0, $@"Configuration details are not available for Mascot Server {dd.DefaultMascotServer?.URL}");
                }
            }
        }

        /// <summary>
        /// Return a has code that left out options that are output to the dataset definition
        /// </summary>
        /// <param name="options">the peaklist format options</param>
        public static int GetStaticHashCode(this IPeakListFormatOptions options)
        {
            // Nineteen settings are each formatted with a trailing comma and hashed as one string,
            // so two options objects whose nineteen values format identically get the same value.
            // TitlePrefixPeakListNumber, EmitFragmentIonsCharge and AddMGFIonMobilityParameter are
            // not part of the key.
            StringBuilder buffer = new StringBuilder();
            buffer.AppendFormat("{0},", options.Format);
            buffer.AppendFormat("{0},", options.TitleTimeUnits);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).MaxPrecursorCharge);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).MGFUserParams);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).UseSNRatioAsIntensity);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).FragmentIonsMassType);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).PeptideIonsMassType);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions3).ProcessingOptionsHeader);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions3).TitleIncludeDataSourceName);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions3).TitleIncludeScanLabel);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions2).AddMGFScansParameter);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions2).SeparateMultiPrecursorCharges);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).AddMGFRawScansParameter);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions5).MGFSeparateRawFileParams);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions6).SinglePrecursorMZ);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions6).TitleIncludePSICV);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions6).OutputInstrument);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions6).OutputInstrumentChoice);
            buffer.AppendFormat("{0},", (options as mdroapi.IPeakListFormatOptions6).OutputInstrumentDissType);
            return buffer.ToString().GetHashCode();
        }
        #endregion

        #region ProcessingOptions
        /// <summary>
        /// Return a hash code of the processing options text
        /// </summary>
        /// <param name="options">the processing options</param>
        public static int GetStaticHashCode(this IProcessingOptions options)
        {   
            StringBuilder buffer = new StringBuilder();
            // FormatAsText is enumerated dynamically, and each entry is appended as its own line.
            // Unlike AreProcessingOptionsIdentical, the order of the lines changes the hash.
            dynamic o = options.FormatAsText();
            foreach (var i in o)
            {
                buffer.AppendLine(i);
            }
            return buffer.ToString().GetHashCode();
        }
        #endregion

        #region IScanCollection

        /// <summary>
        /// Convert an IScanCollection to an IEnumerable, takes care of index not starting at zero.
        /// </summary>
        /// <param name="scanCollection">the scan collection</param>
        public static IEnumerable<mdroapi.IScan> ToEnumerable(this mdroapi.IScanCollection scanCollection)
        {
            // Iterates 1 to Count, reading Count again on each pass. A null collection yields
            // nothing.
            if (scanCollection != null)
            {
                for (int i = 1; i <= scanCollection.Count; ++i)
                {
                    yield return scanCollection[i];
                }
            }
        }

        /// <summary>
        /// Find a scan in a collection.  Takes care of the index not starting at zero.
        /// </summary>
        /// <param name="scanCollection">the scan collection</param>
        /// <param name="scanId">the scan id</param>
        public static mdroapi.IScan FindScanById(this mdroapi.IScanCollection scanCollection, int scanId)
        {
            // Looks the scan up by Id through get_Scan, not by position. A COMException from the
            // lookup, or a null collection, gives null.
            if (scanCollection != null)
            {
                try
                {
                    return scanCollection.get_Scan(scanId);
                }
                catch (COMException) { }
            }
            return null;
        }

        /// <summary>
        /// Return true if the Scan Collection has a scan with a given id.
        /// </summary>
        /// <param name="scanCollection">the scan collection</param>
        /// <param name="scanId">the scan id</param>
        /// <returns>True or False</returns>
        public static bool IsScanIdPresent(this mdroapi.IScanCollection scanCollection, int scanId)
        {
            // Same lookup as FindScanById, returning whether a non-null scan came back. A lookup
            // failure counts as absent.
            try
            {
                if (scanCollection != null)
                {
                    return scanCollection.get_Scan(scanId) != null;
                }
            }
            catch(COMException)
            {}
            return false;
        }
        #endregion
        #region IScan
        /// <summary>
        /// A Scan Lookup Id is meant to be used to find a derived scan that is a subscan of the original scan.
        /// For example Maximised MSMS returns a derived scan with the same ID as the original source scan.
        /// </summary>
        /// <param name="scan">the scan</param>
        /// <param name="project">the project</param>
        public static string GetScanLookupId(this mdroapi.IScan scan, IProject project)
        {
            // The key joins the scan Id and its SourceId with a colon, and for quant projects
            // appends an underscore and the project Index. Example: scan 12 with source 7 gives
            // "12:7", or "12:7_3" in a quant project with index 3.
            bool quantLib = project.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_QUANT;
            return $"{scan.Id}:{(scan as mdroapi.IScan3).SourceId}{(quantLib == true ? "_" : string.Empty)}{(quantLib == true ? project.Index.ToString() : string.Empty)}";
        }
        #endregion
    }
}

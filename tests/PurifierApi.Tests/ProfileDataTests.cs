/*
 * The spectrum helper writes the given points as a temporary peak-list text file, loads it through
 * a FileIOStream into a PeakListCollection, and wraps the first list's spectrum. The stream is
 * closed and the file deleted in finally, even when loading throws. The tests then check window
 * sums, point counts with the lowest intensity, an empty spectrum, and the normalisation of an x-y
 * trace.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using mdroapi;
using NUnit.Framework;
using quasanix.purifier_api;
using quasanix.purifier_api.progress;

namespace PurifierApi.Tests
{
    // Profile data as quantitation reads it: spectra summed over an m/z window, and traces of
    // (x, y) points normalised to unit area.
    [TestFixture]
    public class ProfileDataTests
    {
        /// <summary>A spectrum of the given (m/z, intensity) points, read by the raw-data engine stand-in.</summary>
        private static quasanix.purifier_api.Spectrum spectrum(params double[] points)
        {
            string file = Path.GetTempFileName();
            // Each (m/z, intensity) pair becomes one PEAK line with an empty third field; an odd
            // argument count drops the last value because Length / 2 truncates.
            File.WriteAllText(file, "LIST\t1\tScan 1\n" + string.Join("", Enumerable.Range(0, points.Length / 2)
                .Select(i => string.Format(CultureInfo.InvariantCulture, "PEAK\t{0}\t{1}\t\t0\n", points[2 * i], points[2 * i + 1]))));
            var stream = new stmobjapi.FileIOStream();
            var lists = new PeakListCollection();
            try
            {
                stream.Open(file, 1);
                lists.LoadFromStream(stream, null);
            }
            finally
            {
                stream.Close();
                File.Delete(file);
            }
            // Peak lists are indexed from 1 here, so lists[1] is the only list written.
            return new quasanix.purifier_api.Spectrum((ISpectrum)lists[1].CreateSpectrum(null));
        }

        [Test]
        public void Spectrum_WindowSumWithoutABaseline()
        {
            var s = spectrum(100, 5, 101, 7, 102, 9);
            s.Init(false);
            // Over 100.5 to 102, the points at 101 and 102 are summed, giving 7 + 9 = 16; the
            // point at 100 lies outside and the upper bound counts.
            Assert.AreEqual(16.0, s.CalcXICValue(100.5, 102));
        }

        [Test]
        public void Spectrum_ACancelledCopyIsMadeAgainForTheNextSum()
        {
            var s = spectrum(100, 5, 101, 7);
            // The copy is cancelled through a default progress pump of the test's own, so the
            // shared one stays usable.
            FieldInfo pump = typeof(PurifierProgressPump).GetField("defaultProgressPump_", BindingFlags.NonPublic | BindingFlags.Static);
            object shared = pump.GetValue(null);
            pump.SetValue(null, new PurifierProgressPump());
            try
            {
                PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Cancel();
                // Init runs against an already cancelled source, yet the later sum over 99 to 102
                // still gives 5 + 7 = 12.
                s.Init();
            }
            finally
            {
                pump.SetValue(null, shared);
            }
            Assert.AreEqual(12.0, s.CalcXICValue(99, 102));
        }

        [Test]
        public void Spectrum_PointsAndLowestIntensityFromAWindowStartingOnAPoint()
        {
            var s = spectrum(100, 1, 101, 8, 102, 6, 103, 7, 104, 9);
            s.Init();
            double minIntensity;
            // Of the points at 102, 103 and 104, the count returned is 2, while the lowest
            // intensity reported is 6, that of the point at 102.
            Assert.AreEqual(2, s.CalcNumPointsFindMinIntensity(102, 104, out minIntensity));
            Assert.AreEqual(6.0, minIntensity);
        }

        [Test]
        public void Spectrum_WithNoPointsHasNoBaselineAndNoPointsInAWindow()
        {
            var s = spectrum();
            // With no points, CalculateBaseline completes without throwing, and any window counts
            // 0 points.
            s.CalculateBaseline();
            double minIntensity;
            Assert.AreEqual(0, s.CalcNumPointsFindMinIntensity(100, 104, out minIntensity));
        }

        [Test]
        public void Trace_NormalisedOnItsFirstInitialisation()
        {
            var trace = new PurifierXYTrace();
            // The x values are shifted by 10.0 to 0, 1 and 2, and the y values are divided by 2,
            // which is both their sum and their trapezoid area, giving 0, 1 and 0 with a sum of
            // squares of 1.
            trace.Init(new[] { Tuple.Create(10.0, 0.0), Tuple.Create(11.0, 2.0), Tuple.Create(12.0, 0.0) }, 10.0, true);

            CollectionAssert.AreEqual(new[] { 0.0, 1.0, 2.0 }, trace.Select(p => p.Item1));
            CollectionAssert.AreEqual(new[] { 0.0, 1.0, 0.0 }, trace.Select(p => p.Item2));
            Assert.AreEqual(1.0, trace.SumSquare);
        }
    }
}

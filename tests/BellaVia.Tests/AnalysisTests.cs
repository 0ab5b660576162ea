/*
 * Tests the LC analysis reader from start to finish. Each test uses the SampleFolder helper's
 * chained Unt, U2, Hss and Write calls to put input files in a folder, opens that folder through
 * AnalysisFactory via Open, and checks the traces, trace data, spectrum sources and spectra it
 * returns against values traced from that input. The using blocks nest so that the folder outlives
 * every analysis opened on it. Tests for refused input check the text of the ArgumentException
 * thrown by the open call.
 */
using System;
using System.IO;
using System.Linq;
using BellaVia.CxT.Lc;
using NUnit.Framework;

namespace BellaVia.Tests
{
    [TestFixture]
    public class AnalysisTests
    {
        /// <summary>
        /// Opens the analysis from the .unt file that the Unt call wrote, so every test must call
        /// Unt before it opens the folder.
        /// </summary>
        private static IAnalysis Open(SampleFolder sample)
        {
            return new AnalysisFactory().Open(sample.UntPath);
        }

        [Test]
        public void Open_SampleAnalysis_ReadsSampleInfoTracesAndSpectra()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // Builds one DAD trace on slot 1, a version 512 U2 file with two spectra, a sample
                // info file and an .hss file that supplies the time offsets 0.25 and 0.5.
                sample.Unt("slot 0 2 0 DAD2", "subtype 1 DAD", "trace 2 step 1 0.5 4 5 6")
                      .U2(new[] { "U2 512", "Wavelength 200 2 3" }, "1500 1 2 3", "2000 4 5 6")
                      .Write("sampleinfo.xml", "<SampleInfo Author=\"A\" />")
                      .Hss("system.hss", 0.25, 0.5);

                using (IAnalysis analysis = Open(sample))
                {
                    // SampleInfo must hold the file's raw bytes unchanged, so the test compares it
                    // with a byte-for-byte read of the file.
                    Assert.That(analysis.SampleInfo, Is.EqualTo(File.ReadAllBytes(Path.Combine(sample.Dir, "sampleinfo.xml"))));

                    ITraceDeclaration trace = analysis.GetTraceDeclarations().Single();
                    // The description joins the subtype name with the slot's own label, DAD2.
                    Assert.That(trace.Description, Is.EqualTo("DAD (DAD2)"));
                    Assert.That(trace.Instrument, Is.EqualTo("DAD"));
                    Assert.That(trace.TimeOffset, Is.EqualTo(0.25));
                    ITraceDataCollection data = analysis.GetTraceDataCollection(trace.TraceId);
                    // The step line gives start 1, step 0.5 and the values 4, 5 and 6, so the
                    // times are 1.0, 1.5 and 2.0.
                    Assert.That(data.Times, Is.EqualTo(new[] { 1.0, 1.5, 2.0 }));
                    Assert.That(data.Values, Is.EqualTo(new[] { 4.0, 5.0, 6.0 }));

                    // the example casts each source to the wrapper class
                    SpectrumSourceDeclaration source = (SpectrumSourceDeclaration)analysis.GetSpectrumSourceDeclarations().Single();
                    // Wavelength 200 2 3 is read as start 200, step 2 and 3 points, which gives
                    // 200, 202 and 204 nm.
                    Assert.That(source.XAxis, Is.EqualTo(new[] { 200.0, 202.0, 204.0 }));
                    Assert.That(source.XAxisUnit, Is.EqualTo(Unit.U_NM));
                    Assert.That(source.Instrument, Is.EqualTo("DAD"));
                    Assert.That(source.TimeOffset, Is.EqualTo(0.25));
                    ISpectrumCollection spectra = analysis.GetSpectrumCollection(source.SpectrumCollectionId);
                    Assert.That(spectra.NumberOfSpectra, Is.EqualTo(2));
                    // The spectrum line starting with 2000 must give the time 2.0, and the
                    // tolerance allows for rounding after the division.
                    Assert.That(spectra[1].Time, Is.EqualTo(2.0).Within(1e-9));
                    Assert.That(spectra[1].Intensity, Is.EqualTo(new[] { 4.0, 5.0, 6.0 }));
                    // Calls Close explicitly before the using block disposes the analysis, so
                    // calling Close and then Dispose must not throw.
                    analysis.Close();
                }
            }
        }

        [Test]
        public void ChromatogramTraces_TakeTheNextSlotsDescriptionUnitAndOffset()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // Declares four slots and four subtypes, plus one trace for each of UV, DAD, MS
                // and the trace number 128, which the assertions expect to come back as a
                // calculated trace.
                sample.Unt("slot 0 1 254 UV1", "slot 1 2 0 DAD2", "slot 3 3 0 MSD1", "slot 4 4 0 ADC",
                           "subtype 0 VWD", "subtype 1 DAD", "subtype 2 MSD", "subtype 3 Analog Only",
                           "trace 1 step 0 1 1", "trace 2 step 0 1 1", "trace 4 step 0 1 1", "trace 128 step 0 1 1")
                      .Hss("system.hss", 0.25, 0.5);

                using (IAnalysis analysis = Open(sample))
                {
                    ITraceDeclaration[] traces = analysis.GetTraceDeclarations();
                    Assert.That(traces.Select(t => t.Description),
                                Is.EqualTo(new[] { "UV (254nm)", "DAD (DAD2)", "MS (MSD1)", "Analog Only" }));
                    Assert.That(traces.Select(t => t.Instrument), Is.EqualTo(new[] { "VWD", "DAD", "MSD", "Analog Input" }));
                    // The UV trace gets no offset, the DAD trace gets the first .hss value and the
                    // MS and analog traces get the second one.
                    Assert.That(traces.Select(t => t.TimeOffset), Is.EqualTo(new[] { 0.0, 0.25, 0.5, 0.5 }));
                    Assert.That(traces.Select(t => t.TraceUnit), Is.EqualTo(new[] { Unit.U_MAU, Unit.U_MAU, Unit.U_MAU, Unit.U_MAXUNIT }));
                    Assert.That(traces.Select(t => t.Type), Is.EqualTo(new[] {
                        TraceType.RawDataTrace, TraceType.RawDataTrace, TraceType.RawDataTrace, TraceType.CalculatedTrace }));
                }
            }
        }

        [Test]
        public void PumpTraces_GetTheirKindUnitPumpAndSolvent()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // Trace numbers 258 to 265 must give three pressure traces, one flow trace and
                // four solvent traces.
                sample.Unt(Enumerable.Range(258, 8).Select(t => "trace " + t + " step 0 1 1").ToArray());

                using (IAnalysis analysis = Open(sample))
                {
                    ITraceDeclaration[] traces = analysis.GetTraceDeclarations();
                    Assert.That(traces.Select(t => t.Description), Is.EqualTo(new[] {
                        "LC Pump 1 Pressure", "LC Pump 2 Pressure", "LC Column Pressure", "Flow",
                        "Solvent A", "Solvent B", "Solvent C", "Solvent D" }));
                    Assert.That(traces.Select(t => t.TraceUnit), Is.EqualTo(new[] {
                        Unit.U_BAR, Unit.U_BAR, Unit.U_BAR, Unit.U_ML_MIN,
                        Unit.U_VOLPERCENT, Unit.U_VOLPERCENT, Unit.U_VOLPERCENT, Unit.U_VOLPERCENT }));
                    Assert.That(((TraceDeclarationPump)traces[1]).Pump, Is.EqualTo(2));
                    Assert.That(((TraceDeclarationColumn)traces[2]).Column, Is.EqualTo(1));
                    // Flow must be a plain TraceDeclaration with no pump or column subclass.
                    Assert.That(traces[3].GetType(), Is.EqualTo(typeof(TraceDeclaration)));
                    // Packs each pair as pump times 10 plus solvent, so 11 to 14 means pump 1 with
                    // solvents 1 to 4.
                    Assert.That(traces.Skip(4).Cast<TraceDeclarationPumpSolvent>().Select(t => t.Pump * 10 + t.Solvent),
                                Is.EqualTo(new[] { 11, 12, 13, 14 }));
                }
            }
        }

        [Test]
        public void DummyChromatogram_IsRefused()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                sample.Unt("trace 8 step 0 1 1");
                // The refusal happens at Open, before any declarations are read.
                Assert.That(() => Open(sample), Throws.ArgumentException.With.Message.Contains("TRACETYPE_CHROM_DUMMY"));
            }
        }

        [Test]
        public void TimesRunningBackwards_DropTheFirstSample()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // trace 0 only holds the times of the pressure trace and is not listed itself
                sample.Unt("trace 0 step 0 0 5 1 2", "trace 258 times 0 10 20 30");

                using (IAnalysis analysis = Open(sample))
                {
                    // Single works because trace 0 does not appear among the declarations.
                    ITraceDataCollection data = analysis.GetTraceDataCollection(analysis.GetTraceDeclarations().Single().TraceId);
                    // Trace 0 supplies the times 5, 1 and 2. The step back from 5 to 1 drops the
                    // first sample, so only times 1 and 2 and values 20 and 30 are left.
                    Assert.That(data.Times, Is.EqualTo(new[] { 1.0, 2.0 }));
                    Assert.That(data.Values, Is.EqualTo(new[] { 20.0, 30.0 }));
                }
            }
        }

        [Test]
        public void HeaderOnlyU2_IsSkipped_LongerOneIsRead()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                sample.Unt("trace 261 step 0 1 1");
                string u2Path = Path.Combine(sample.Dir, "run.u2");
                // A zero-filled file of this length must give no spectrum source rather than fail
                // on its missing header.
                File.WriteAllBytes(u2Path, new byte[7168]);

                using (IAnalysis analysis = Open(sample))
                {
                    Assert.That(analysis.GetSpectrumSourceDeclarations(), Is.Empty);
                }

                // one byte more and the file is read, so its (missing) version is checked
                File.WriteAllBytes(u2Path, new byte[7169]);
                // The open call must fail on the zero-filled U2 header, and the message must name
                // U2.
                Assert.That(() => Open(sample), Throws.ArgumentException.With.Message.Contains("U2"));
            }
        }

        [Test]
        public void Version256Spectra_TimesFromStartAndDelta_FirstIgnored()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // Version 256 lines carry only intensities, and the header gives StartRT, DeltaRT
                // and a flag to drop the first spectrum, so three lines give two spectra.
                sample.Unt("trace 261 step 0 1 1")
                      .U2(new[] { "U2 256", "StartRT 100", "DeltaRT 50", "Wavelength 200 1 2", "IgnoreFirstSpectrum 1" },
                          "1 1", "2 2", "3 3");

                using (IAnalysis analysis = Open(sample))
                {
                    ISpectrumCollection spectra = analysis.GetSpectrumCollection(0);
                    Assert.That(spectra.NumberOfSpectra, Is.EqualTo(2));
                    // Each expected time fits StartRT plus DeltaRT times the spectrum's index,
                    // divided by 1000: for the first spectrum that is kept, (100 + 50 × 1) / 1000
                    // = 0.15.
                    Assert.That(spectra[0].Time, Is.EqualTo(0.15).Within(1e-9));
                    Assert.That(spectra[0].Intensity, Is.EqualTo(new[] { 2.0, 2.0 }));
                    Assert.That(spectra[1].Time, Is.EqualTo(0.2).Within(1e-9));
                    // With one U2 file, only collection 0 exists.
                    Assert.That(() => analysis.GetSpectrumCollection(1), Throws.TypeOf<ArgumentOutOfRangeException>());
                }
            }
        }

        [Test]
        public void SpectrumDisposedTwice_ReleasesItsReferenceOnce()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                sample.Unt("trace 261 step 0 1 1").U2(new[] { "U2 512", "Wavelength 200 1 2" }, "1000 1 1", "2000 2 2");

                ISpectrum second;
                using (IAnalysis analysis = Open(sample))
                {
                    ISpectrumCollection spectra = analysis.GetSpectrumCollection(0);
                    IDisposable first = (IDisposable)spectra[0];
                    second = spectra[1];
                    first.Dispose();
                    // Calling Dispose a second time must do nothing. Releasing a second reference
                    // would take away the one that the other spectrum still relies on.
                    first.Dispose();
                    ((IDisposable)spectra).Dispose();
                }
                // the second spectrum still holds its own reference, so the file stays open for it
                Assert.That(second.Intensity, Is.EqualTo(new[] { 2.0, 2.0 }));
            }
        }

        [Test]
        public void TwoHssFiles_AreRefused()
        {
            using (SampleFolder sample = new SampleFolder())
            {
                // Two .hss files give two possible sources for the offsets, and the open call must
                // refuse this case.
                sample.Unt("trace 261 step 0 1 1").Hss("a.hss", 0, 0).Hss("b.hss", 0, 0);
                Assert.That(() => Open(sample), Throws.ArgumentException.With.Message.Contains("more than one .hss"));
            }
        }
    }
}

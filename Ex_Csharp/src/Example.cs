/*
 * Opens an analysis file through the factory and prints three console sections in turn: chosen
 * sample info attributes parsed from XML bytes, the calculated and raw data traces with up to ten
 * time/value pairs each, and every spectrum source with up to ten intensities per spectrum.
 * Extract runs the whole sequence inside one using block and passes the open analysis plus an ID
 * to DumpTraceValues or DumpSpectra for each declaration. Each section prints its own notice when
 * its data is null or empty.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using BellaVia.CxT.Lc;

namespace Ex_Csharp
{
    class Example
    {
        /// <summary>
        /// simple and straight forward
        /// </summary>
        public void Extract(string fileName)
        {
            // The analysis returned by Open is disposed when the using block ends, after the
            // explicit Close at its end.
            AnalysisFactory factory = new AnalysisFactory();
            using (IAnalysis analysis = factory.Open(fileName))
            {
                // The null test comes first so Length is never read on null; an empty array counts
                // as missing.
                if (analysis.SampleInfo != null && analysis.SampleInfo.Length > 0)
                {
                    Console.WriteLine("-- SampleInfo");
                    MemoryStream stream = new MemoryStream(analysis.SampleInfo);
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        while (reader.Read())
                        {
                            // The attributes of every node the outer loop reaches are scanned, so
                            // a matching attribute on any element prints, once per occurrence.
                            while (reader.MoveToNextAttribute())
                            {
                                // LocalName excludes any namespace prefix, so a prefixed attribute
                                // with one of these names still prints.
                                if (reader.LocalName == "Author" ||
                                    reader.LocalName == "Company" ||
                                    reader.LocalName == "CreationDateTime" ||
                                    reader.LocalName == "FileName")
                                {
                                    Console.WriteLine(reader.LocalName + ": " + reader.ReadContentAsString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("-- No SampleInfo found.");
                }

                Console.WriteLine();

                ITraceDeclaration[] declarations = analysis.GetTraceDeclarations();
                if (declarations != null && declarations.Length > 0)
                {
                    Console.WriteLine("-- Traces");
                    foreach (ITraceDeclaration d in declarations)
                    {
                        // Traces of other types are skipped silently, so the header can print with
                        // nothing under it.
                        if (d.Type == TraceType.CalculatedTrace || d.Type == TraceType.RawDataTrace)
                        {
                            Console.WriteLine("Trace ID: {0} - {1}", d.TraceId, d.Type.ToString());
                            Console.WriteLine("Instrument: {0} - {1}", d.InstrumentId, d.Instrument);
                            Console.WriteLine("Description: {0}", d.Description);
                            DumpTraceValues(analysis, d.TraceId);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No traces or error reading traces");
                }

                Console.WriteLine();

                ISpectrumSourceDeclaration[] spectrumSources = analysis.GetSpectrumSourceDeclarations();
                if (spectrumSources != null && spectrumSources.Length > 0)
                {
                    Console.WriteLine("-- Spectra");
                    // The foreach converts each element to the concrete SpectrumSourceDeclaration
                    // class; an element of another implementing type would throw
                    // InvalidCastException.
                    foreach (SpectrumSourceDeclaration spectrumSource in spectrumSources)
                    {
                        Console.WriteLine("Collection-ID: {0}", spectrumSource.SpectrumCollectionId);
                        Console.WriteLine("Instrument: {0} - {1}", spectrumSource.InstrumentId, spectrumSource.Instrument);
                        Console.WriteLine("Description: {0}", spectrumSource.Description);
                        Console.WriteLine("TimeOffset: {0}", spectrumSource.TimeOffset);
                        DumpSpectra(analysis, spectrumSource.SpectrumCollectionId);
                        // Blank line separating one source's output from the next.
                        Console.WriteLine();
                    }
                }
                else
                {
                    Console.WriteLine("No spectra or error reading spectra.");
                }
                analysis.Close();
            }
        }

        /// <summary>
        /// Prints every spectrum of collection spectrumCollectionId with at most its first ten
        /// intensities; a null or empty collection prints a single notice.
        /// </summary>
        private void DumpSpectra(IAnalysis analysis, int spectrumCollectionId)
        {
            ISpectrumCollection coll = analysis.GetSpectrumCollection(spectrumCollectionId);
            // NumberOfSpectra is read only after the null test passes.
            if( (coll == null)||coll.NumberOfSpectra == 0 )
            {
                Console.WriteLine("No spectra!");
            }
            else
            {
                for( int i = 0; i < coll.NumberOfSpectra; i++)
                {
                    ISpectrum spec = coll[i];
                    // Spectrum numbers are zero-based, so a collection of 5 prints Spectrum 0 of 5
                    // through Spectrum 4 of 5.
                    Console.Write("Spectrum {0} of {1}: ", i, coll.NumberOfSpectra);
                    Console.Write("Time {0} - ", spec.Time.ToString());
                    // With 25 intensities only indices 0 to 9 print; with 3, all three print; the
                    // dots follow either way.
                    for( int j = 0; j < 10 && j < spec.Intensity.Length; j++ )
                    {
                        Console.Write("{0}, ", spec.Intensity[j].ToString());
                    }
                    Console.Write("...");
                    Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// Prints up to ten time/value pairs of trace traceId, pairing entries by index.
        /// </summary>
        private void DumpTraceValues(IAnalysis analysis, int traceId)
        {
            ITraceDataCollection traceValues = analysis.GetTraceDataCollection(traceId);
            Console.WriteLine("Time/Values:");
            
            // Short-circuit order means Values and Times are read only on a non-null collection;
            // either array empty counts as no data.
            if (traceValues == null || traceValues.Values.Length == 0 || traceValues.Times.Length == 0)
            {
                Console.WriteLine("No traces!");
            }
            else
            {
                // Unequal lengths print the error and no pairs at all, since pairs are matched by
                // index.
                if (traceValues.Values.Length != traceValues.Times.Length)
                {
                    Console.WriteLine("There is an error within this analysis' traces: number of values differs from number of times!");
                }
                else
                {
                    // With 25 pairs only the first ten print; with 4 pairs all four print.
                    for (int c = 0; c < 10 && c < traceValues.Values.Length; c++)
                    {
                        Console.WriteLine("{0}/{1}", traceValues.Times[c], traceValues.Values[c]);
                    }
                }
            }
        }
    }
}

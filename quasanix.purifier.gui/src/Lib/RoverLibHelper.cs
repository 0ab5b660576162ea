/*
 * Converts purifier data into the RoverLibLib object model used by the sequence viewer: de novo
 * solutions, sequence tags, residue tables, fragmentation, digest, mass marks, XICs, ranges and
 * traces. The de novo path chains its steps. ToRoverLib on a solution provider creates an
 * ms_denovo_converter, calls Convert to lay out the N- and C-terminal combinations with observed
 * and theoretical peaks, then calls CalculateDelta to record mass errors for the observed peaks.
 * Both steps build a peptide through ms_aahelper and compute theoretical fragments. Modification
 * names are looked up in the configured mod file first and then in the distiller data mod file.
 * Most of the other converters copy fields one to one, and many return an empty Rover object when
 * given null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Documents;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.xic;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.errors;
using quasanix.purifier.gui.Utilities;
using ScanViewLib;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.denovo;
using quasanix.denovo;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Holds no state of its own, so each call builds its own converter, helper, fragment vectors
    /// and Rover objects.
    /// </summary>
    public static class RoverLibHelper
    {
        /// <summary>
        /// Returns true only when both a solution and deltas were produced. Both out values start
        /// as null, so a solution can still be set when only the deltas are missing and the method
        /// returns false. Charges are passed unsigned, and Convert applies the polarity sign. Any
        /// exception is logged against the Rover source, reported to the application and turned
        /// into a false return, so no exception reaches the caller.
        /// </summary>
        public static bool ToRoverLib(this IDeNovoSolutionProvider solutionProvider, int nTermCharge, int cTermCharge, PurifierIonSeriesCollection ions, out RoverLibLib.RoverDenovoSolution roverSol, out RoverLibLib.RoverDenovoDeltas roverDeltas)
        {
            roverSol = null;
            roverDeltas = null;

            try
            {
                // The converter carries the config files and de novo parameters that Convert,
                // ConvertCombination and CalculateDelta read through its AminoAcidMap,
                // SearchParameters and ConfigurationFiles members.
                var converter = new ms_denovo_converter(solutionProvider.Document.ProjectManager.MascotConfigFiles, solutionProvider.DeNovoParameters);

                // Convert returns the interface type, so the cast yields null for any other
                // implementation, and the method then returns false.
                var sol = converter.Convert(solutionProvider.DeNovoSolution, solutionProvider.SolutionPeakList, nTermCharge, cTermCharge, ions);
                if (sol != null)
                    roverSol = sol as RoverLibLib.RoverDenovoSolution;

                // The deltas are computed on their own from the same solution and peak list, so
                // they do not depend on whether the conversion above succeeded.
                var deltas = converter.CalculateDelta(solutionProvider.DeNovoSolution, solutionProvider.SolutionPeakList);
                if (deltas != null)
                    roverDeltas = deltas as RoverLibLib.RoverDenovoDeltas;

                return roverSol != null && roverDeltas != null;
            }
            catch (SEHException ex)
            {
                // SEHException carries native structured exceptions from the interop layer; it is
                // logged and reported exactly like any other exception.
                solutionProvider.Document.Application.LoggingMonitor.LogException(ex, quasanix.msparser.ms_loggingmonitor.Source_e.Rover, PurifierApiEnvironment.IsLogExceptionStackTrace);
                solutionProvider.Document.Application.ReportException(ex.ToPurifierException(), quasanix.msparser.ms_loggingmonitor.Source_e.Rover);
                return false;
            }
            catch (Exception ex)
            {
                // The stack trace is included in the log only when the environment flag asks for
                // it.
                solutionProvider.Document.Application.LoggingMonitor.LogException(ex, quasanix.msparser.ms_loggingmonitor.Source_e.Rover, PurifierApiEnvironment.IsLogExceptionStackTrace);
                solutionProvider.Document.Application.ReportException(ex.ToPurifierException(), quasanix.msparser.ms_loggingmonitor.Source_e.Rover);
                return false;
            }
        }
        /// <summary>
        /// Builds one N-series and one C-series combination for each solution peak. Theoretical
        /// fragments are computed first for each instrument ion series that is selected and not
        /// limited to matched ions, at every charge from 1 to the larger terminal charge. Then each
        /// combination receives its observed B-type and Y-type peaks at the terminal charge. A
        /// series with no observed peak in that combination gets the theoretical fragment at the
        /// column the combination ends on instead. If the helper is not valid, the result carries
        /// only the charges and the score.
        /// </summary>
        public static RoverLibLib.IRoverDenovoSolution Convert(this ms_denovo_converter converter, ms_denovo_solution devSol, PeakList peakList, int nTermCharge, int cTermCharge, PurifierIonSeriesCollection ions)
        {
            var roverSol = new RoverLibLib.RoverDenovoSolution();

            // Set charges according to polarity
			var ionPolarity = peakList.FragmentPolarity;
            var combsN = roverSol.NSeries;
            var combsC = roverSol.CSeries;
            // In negative mode both terminal charges are negated; for example cTermCharge 2
            // becomes -2, while positive mode keeps 2.
            roverSol.CTermCharge = ionPolarity == mdroIonPolarity_e.mdroIonPolarityPos ? cTermCharge : -cTermCharge;
            roverSol.NTermCharge = ionPolarity == mdroIonPolarity_e.mdroIonPolarityPos ? nTermCharge : -nTermCharge;
            roverSol.Score = devSol.GetScore();
            // This is the larger of the two unsigned charges. If both are 0, the charge loop below
            // never runs and no theoretical fragments exist.
            var maxAvailableCharge = cTermCharge > nTermCharge ? cTermCharge : nTermCharge;

            // The search options supply the fixed modifications, the instrument and, in
            // CalculateDelta, the fragment tolerance.
            var searchOptions = peakList.GetProjectManager().DistillerData.DenovoTagPrefs.Parameters.ToMascotSearchPreferences();
            // Generate a Mascot compatible sequence
            var peptide = new PurifierPeptideInternal(devSol, peakList.GetProjectManager().DistillerData.DenovoTagPrefs.Parameters, peakList.GetProjectManager().MascotConfigFiles);
            // The helper is disposed at the end of the block, after every fragment vector computed
            // through it has been read.
            using (var msHelper = new ms_aahelper())
            {
                // The helper receives the search's fixed modifications as the available set,
                // together with the peptide's own modifications produced by
                // PrepareForFragmentation below.
                var availableMods = peakList.GetProjectManager().MascotConfigFiles.ModFile.GetModifications(searchOptions.GetFixedModifications().ToList());

                vectori modPositions;
                ms_modvector mods;
                // PrepareForFragmentation fills the modification vector and the per-residue
                // positions that createPeptide needs.
                peptide.PrepareForFragmentation(peakList.GetProjectManager().MascotConfigFiles, out mods, out modPositions);

                msHelper.setAvailableModifications(availableMods, mods);

                // When the helper is not valid the whole layout step is skipped, and the returned
                // solution has no combinations.
                if (msHelper.isValid())
                {
                    var peaks = peakList.MdroPeakList.Peaks;
                    int peptideLength = peptide.Sequence.Length;
                    var errs = new ms_errs();
                    errs.clearAllErrors();
                    var fixedModMask = new vectori();
                    // The peptide spans residues 1 to peptideLength of its own sequence with an
                    // empty fixed-mod mask and monoisotopic masses; errors are collected in errs.
                    var msPeptide = msHelper.createPeptide(peptide.Sequence, peptideLength, 1, peptideLength, modPositions, fixedModMask, 0, MASS_TYPE.MASS_TYPE_MONO, errs);

                    // Keyed by series number times maxAvailableCharge plus the unsigned charge, so
                    // one int holds both parts.
                    var fragmentsSeriesToAllCharges = new Dictionary<int, ms_fragmentvector>();
                    // Records each ion series number whose fragments were calculated; the
                    // theoretical fill below walks only these.
                    var matchedMascotIons = new List<int>();

                    // Calculate fragments for the peptide up to the max allowed fragment charge
                    // Do not calculate fragments for ion series that we do not wish to see in 
                    // the sequence viewer (rover)

					var instrument = searchOptions.Instrument;
                    // Only ion series the instrument defines are considered; the selected set
                    // filters them further.
                    var instrumentIons = peakList.GetProjectManager().MascotConfigFiles.GetIonsForInstrument(instrument);

                    //Make sure ion series are at least the same ones as the instrument ions
                    var selectedIons = ions;
                    // A null or empty selection falls back to the ion series from the
                    // fragmentation preferences, so the filter never runs on nothing.
                    if (selectedIons == null || selectedIons.Count() == 0)
                        selectedIons = peakList.GetProjectManager().DistillerData.FragmentationPrefs.FragmentationOptions.GetIonSeries();

                    foreach (var ion in instrumentIons)
                    {
                        var mascotIonNumber = ion.GetMascotIonNumber();
                        var isSelectedIon = selectedIons.InSet(ion);
                        // Series flagged ShowMatchedIonsOnly get no theoretical fragments, so only
                        // their observed peaks can appear.
                        if (!ion.ShowMatchedIonsOnly && isSelectedIon)
                        {
                            // Matched Ions Only = no reason to show the series if 
                            // no peak is matched.
                            matchedMascotIons.Add(mascotIonNumber);

                            // Calculate fragments individually for each charge
                            for (int c = 1; c <= maxAvailableCharge; ++c)
                            {
                                // The calculation uses the signed charge, while the dictionary key
                                // below uses the unsigned c.
                                int charge = ionPolarity == mdroIonPolarity_e.mdroIonPolarityNeg ? -c : c;
                                // With maxAvailableCharge 3, series 2 gives keys 7, 8 and 9 for
                                // charges 1 to 3, and series 3 starts at 10, so keys do not
                                // collide while c stays within 1 to maxAvailableCharge.
                                int index = mascotIonNumber * maxAvailableCharge + c;
                                ms_fragmentvector fragments = new ms_fragmentvector();
                                // Errors are cleared before each call so that one series' errors
                                // do not carry over into the next.
                                errs.clearAllErrors();
                                // Fragments are limited to masses from 0 up to
                                // PurifierGlobals.MaxPeptideMass.
                                msHelper.calcFragmentsEx(msPeptide, mascotIonNumber, charge, 0, PurifierGlobals.MaxPeptideMass, MASS_TYPE.MASS_TYPE_MONO, fragments, errs);
                                fragmentsSeriesToAllCharges[index] = fragments;
                            }
                        }
                    }

                    // Running residue count across combinations. After each solution peak it
                    // equals the number of residues in all first groups so far, and it gives the
                    // column where that combination's theoretical fragment is looked up.
                    int offset = 0;
                    // A null SolutionPeaks is treated as an empty list, which gives a solution
                    // with no combinations.
                    var solutionPeaks = devSol.SolutionPeaks ?? new List<ms_denovo_solpeak>();
                    foreach (var sol in solutionPeaks)
                    {
                        var cseq = new RoverLibLib.RoverDenovoComb();
                        var nseq = new RoverLibLib.RoverDenovoComb();
                        // Both combinations of one solution peak share the same converted sequence
                        // and differ only in the peaks added to them.
                        var seq = converter.ConvertCombination(sol);
                        cseq.Sequence = seq as RoverLibLib.RoverSequence;
                        nseq.Sequence = seq as RoverLibLib.RoverSequence;
                        combsC.Add(cseq);
                        combsN.Add(nseq);
                        var terminal = seq.Item(0);
                        // Only the first group of the converted sequence counts; for example, a
                        // first group of 2 residues after an offset of 3 moves the offset to 5.
                        offset += terminal.Count;
                        // These sets hold the series numbers observed in this combination, so the
                        // theoretical fill skips those series for the same combination.
                        var bppeaks = new SortedSet<int>();
                        var yppeaks = new SortedSet<int>();
                        foreach (var peak in sol.Peaks)
                        {
                            // The peak's IonID becomes a de novo mask, and the mask becomes the
                            // series number used by the selection and the keys.
                            var ionid = DenovoHelper.GetDeNovoMaskFromID((int)peak.IonID);
                            var mascotIonID = ms_denovo2mascot.mascotIonNumber(ionid);
                            var peakPosition = peak.CustID;
                            // CustID is the index of the peak in the peak list. Its charge is made
                            // unsigned to compare with the unsigned terminal charges.
                            var charge = Math.Abs(peaks[(int)peakPosition].Charge);
                            // Peaks of series outside the selected set are ignored entirely.
                            if (selectedIons.GetFromNumber((int)mascotIonID) != null)
                            {
                                // A peak enters the N combination only when its charge equals
                                // nTermCharge, and the C combination only when its charge equals
                                // cTermCharge; peaks at other charges are dropped. Because of the
                                // else-if, a mask carrying both B and Y bits counts only as
                                // N-side.
                                if ((ionid & denovo.denovo.MASK_B_SERIES) != 0 && charge == nTermCharge)
                                {
                                    nseq.AddPeak((int)peakPosition, (int)ionid, 0);
                                    bppeaks.Add((int)mascotIonID);
                                }
                                else if ((ionid & denovo.denovo.MASK_Y_SERIES) != 0 && charge == cTermCharge)
                                {
                                    cseq.AddPeak((int)peakPosition, (int)ionid, 0);
                                    yppeaks.Add((int)mascotIonID);
                                }
                            }
                        }

                        // Fills theoretical peaks for each calculated series that had no observed
                        // peak on the matching side of this combination.
                        foreach (var seriesID in matchedMascotIons)
                        {
                            // The series number is turned back into a de novo mask so the B and Y
                            // bits can be tested, and that mask is stored with each theoretical
                            // peak.
                            var mascotMask = ms_denovo2mascot.mascot2IonMask((ms_fragmentationrules.FRAG_SERIES_TYPE)seriesID);

                            // A zero nTermCharge disables the N-side fill. The key uses
                            // nTermCharge, which never exceeds maxAvailableCharge, so it falls in
                            // the range that series was calculated for.
                            if (nTermCharge != 0 && (mascotMask & denovo.denovo.MASK_B_SERIES) > 0 && !bppeaks.Contains(seriesID))
                            {
                                int index = seriesID * maxAvailableCharge + nTermCharge;
                                if (fragmentsSeriesToAllCharges.ContainsKey(index)) //check if contains the number missing from ions
                                {
                                    int pos = offset;
                                    var currentFragments = fragmentsSeriesToAllCharges[index];
                                    for (int i = 0; i < currentFragments.getNumberOfFragments(); ++i)
                                    {
                                        var fragment = currentFragments.getFragmentByNumber((uint)i);
                                        // Only fragments whose column equals the running offset
                                        // are added, each with peak id 0 and the fragment's
                                        // calculated mass.
                                        if (fragment.getColumn() == pos)
                                            nseq.AddPeak(0, (int)mascotMask, fragment.getMass());
                                    }
                                }
                            }
                            if (cTermCharge != 0 && (mascotMask & denovo.denovo.MASK_Y_SERIES) > 0 && !yppeaks.Contains(seriesID))
                            {
                                // The C-side column is counted from the other end; for example, a
                                // 10-residue peptide at offset 3 looks for column 7.
                                int pos = peptide.Sequence.Length - offset;
                                int index = seriesID * maxAvailableCharge + cTermCharge;
                                if (fragmentsSeriesToAllCharges.ContainsKey(index))
                                {
                                    var currentFragments = fragmentsSeriesToAllCharges[index];
                                    for (int i = 0; i < currentFragments.getNumberOfFragments(); ++i)
                                    {
                                        var fragment = currentFragments.getFragmentByNumber((uint)i);
                                        if (fragment.getColumn() == pos)
                                            cseq.AddPeak(0, (int)mascotMask, fragment.getMass());
                                    }
                                }
                            }
                        }
                    }
                    //Keep alive to avoid evil GC
                    foreach (var k in fragmentsSeriesToAllCharges.Keys)
                        GC.KeepAlive(fragmentsSeriesToAllCharges[k]);
                }
            }

            // The solution is returned even when the helper was not valid, in which case it holds
            // only charges and score.
            return roverSol;
        }
        /// <summary>
        /// Each comb becomes one RoverAminoAcids group appended in order, and each atom in it
        /// becomes one alternative residue. The residue character is looked up in
        /// converter.AminoAcidMap. A modified atom takes the modified entry whose name equals the
        /// clean title of its variable modification. An unmodified atom takes the first entry in
        /// map order, with its terminal modification applied when it has one. Atoms with no map
        /// entry or no matching entry are left out, and the group is still appended.
        /// </summary>
        public static RoverLibLib.IRoverSequence ConvertCombination(this ms_denovo_converter converter, ms_denovo_solpeak seq)
        {
            var combination = new RoverLibLib.RoverSequence();
            foreach (var comb in seq.Combs)
            {
                var rov_terminal = new RoverLibLib.RoverAminoAcids();
                foreach (var res in comb.Atoms)
                {
                    // A negative Mod means no residue modification; a non-negative one is a
                    // zero-based variable modification index.
                    bool isMod = res.Mod >= 0;
                    bool termMod = false;
                    // A terminal modification is only considered when the atom has no residue
                    // modification.
                    if (!isMod && res.TermMod >= 0)
                        termMod = true;

                    // The map is keyed by one-character strings, so the residue char is turned
                    // into a string.
                    string residue = "" + res.Res;

                    if (converter.AminoAcidMap.ContainsKey(residue))
                    {
                        foreach (var aa in converter.AminoAcidMap[residue])
                        {
                            // An unmodified atom accepts the first entry whatever its IsModified
                            // flag; a modified atom accepts only modified entries.
                            if ((isMod && aa.IsModified) || !isMod)
                            {
                                if (isMod)
                                {
                                    // The index is shifted by one because GetVarModsName takes
                                    // 1-based numbers, matching the 1 to GetNUMVARMODS loop in
                                    // MakeModdedResidues.
                                    var modName = converter.SearchParameters.GetVarModsName((int)res.Mod + 1);
                                    if (converter.ConfigurationFiles.ModFile.getModificationByName(modName).GetCleanTitle() == aa.ModifiedName)
                                    {
                                        rov_terminal.Add(aa.ToRoverLib());
                                        break;
                                    }
                                    // When the title does not match, the next candidate entry is
                                    // tried.
                                    continue;
                                }

                                if (termMod)
                                {
                                    // The terminal modification is applied to a new
                                    // PurifierAminoAcid built from the map entry rather than to
                                    // the entry itself.
                                    var terminalAA = new PurifierAminoAcid(aa);
                                    if (converter.ApplyTerminalModification(res, terminalAA, false))
                                    {
                                        rov_terminal.Add(terminalAA.ToRoverLib());
                                        break;
                                    }
                                }

                                // Reached for unmodified atoms, and also when the terminal
                                // modification could not be applied, so the plain entry is used.
                                rov_terminal.Add(aa.ToRoverLib());
                                break;
                            }
                        }
                    }
                }
                // The group is appended even when it is empty, so group positions stay aligned
                // with the combs.
                combination.AddBack(rov_terminal);
            }
            return combination;
        }
        /// <summary>
        /// For every observed peak in every solution peak, this computes the fragments of that
        /// peak's ion series at its charge and finds the fragment closest in m/z. The signed error
        /// is recorded when it passes the fragment tolerance. Fragment vectors are cached by series
        /// number and unsigned charge, so each pair is calculated only once.
        /// </summary>
        public static RoverLibLib.IRoverDenovoDeltas CalculateDelta(this ms_denovo_converter converter, ms_denovo_solution devSol, PeakList peakList)
        {
            var roverDeltas = new RoverLibLib.RoverDenovoDeltas();

            int maxCharge = 0;
            foreach (var sol in devSol.SolutionPeaks)
            {
                foreach (var p in sol.Peaks)
                {
                    var peakPosition = p.CustID;
                    short charge = Math.Abs(peakList.MdroPeakList.Peaks[(int)peakPosition].Charge);
                    if (charge > maxCharge)
                        maxCharge = charge;
                }
            }


            var peptide = new PurifierPeptideInternal(devSol, peakList.GetProjectManager().DistillerData.DenovoTagPrefs.Parameters, peakList.GetProjectManager().MascotConfigFiles);
            var searchOptions = peakList.GetProjectManager().DistillerData.DenovoTagPrefs.Parameters.ToMascotSearchPreferences();
            // Generate a Mascot compatible sequence
            using (var msHelper = new ms_aahelper())
            {
                ms_modvector mods;
                // The available modification vector is disposed at the end of this block, inside
                // the helper's block.
                using (var availableMods = peakList.GetProjectManager().MascotConfigFiles.ModFile.GetModifications(searchOptions.GetFixedModifications().ToList()))
                {
                    vectori modPositions;
                    peptide.PrepareForFragmentation(peakList.GetProjectManager().MascotConfigFiles, out mods, out modPositions);

                    msHelper.setAvailableModifications(availableMods, mods);

                    // If the helper is not valid, no deltas are added and an empty deltas object
                    // is returned.
                    if (msHelper.isValid())
                    {
                        int length = peptide.Sequence.Length;
                        var errs = new ms_errs();
                        errs.clearAllErrors();
                        var fixedModVector = new vectori();
                        var msPeptide = msHelper.createPeptide(peptide.Sequence, length, 1, length, modPositions, fixedModVector, 0, MASS_TYPE.MASS_TYPE_MONO, errs);
                        // Polarity here comes from the peak list's scan type, while Convert reads
                        // the peak list's FragmentPolarity.
                        var iP = peakList.MdroPeakList as IPeakList2;
                        var polarity = iP.ScanType2.IonPolarity;
                        // For example, two Y-series peaks both at charge 2 share one key, so their
                        // fragments are computed once.
                        var fragmentsSeriesToAllCharges = new Dictionary<Tuple<long, int>, ms_fragmentvector>();
                        foreach (var sol in devSol.SolutionPeaks)
                        {
                            foreach (var peak in sol.Peaks)
                            {
                                var ionid = peak.IonID;
                                long mascotIonID = (long)ms_denovo2mascot.mascotIonNumber(DenovoHelper.GetDeNovoMaskFromID((int)ionid));
                                var peakPosition = peak.CustID;
                                var peakElement = peakList.MdroPeakList.Peaks[(int)peakPosition];
                                int charge = Math.Abs(peakElement.Charge);
                                // The signed charge is used only for the calculation; the cache
                                // key keeps the unsigned one.
                                int charge2 = charge;
                                if (polarity == mdroIonPolarity_e.mdroIonPolarityNeg)
                                    charge2 = -charge;

                                var key = new Tuple<long, int>(mascotIonID, charge);
                                ms_fragmentvector fragments = null;
                                if (!fragmentsSeriesToAllCharges.ContainsKey(key))
                                {
                                    fragments = new ms_fragmentvector();
                                    errs.clearAllErrors();
                                    msHelper.calcFragmentsEx(msPeptide, (int)mascotIonID, charge2, 0, PurifierGlobals.MaxPeptideMass, MASS_TYPE.MASS_TYPE_MONO, fragments, errs);
                                    fragmentsSeriesToAllCharges[key] = fragments;
                                }
                                else
                                {
                                    fragments = fragmentsSeriesToAllCharges[key];
                                }

                                var mz = peakElement.MZRatio;
                                // diff starts at MaxValue so the first fragment always replaces
                                // it. It then holds observed m/z minus the closest fragment mass;
                                // for example, a peak at 500.30 with fragments at 499.90 and
                                // 500.25 ends with diff 0.05. With no fragments it stays at
                                // MaxValue.
                                double diff = Double.MaxValue;
                                for (int i = 0; i < fragments.getNumberOfFragments(); ++i)
                                {
                                    var frag = fragments.getFragmentByNumber((uint)i);
                                    if (Math.Abs(frag.getMass() - mz) < Math.Abs(diff))
                                        diff = mz - frag.getMass();
                                }

                                // mz + diff lies as far from mz as the closest fragment does, so
                                // the tolerance check compares two values exactly |diff| apart.
                                if (searchOptions.FragmentTolerance.Check(mz, mz + diff))
                                    roverDeltas.AddDelta((int)peakPosition, diff, (int)DenovoHelper.GetDeNovoMaskFromID((int)ionid));
                            }
                        }
                    }
                }
            }
            return roverDeltas;
        }
        /// <summary>
        /// Builds the terminal residue entries for every standard residue after fixed and variable
        /// residue modifications are applied. For each residue it collects N- and C-terminal masses
        /// from the fixed and variable terminal modifications. A side with no fixed terminal
        /// modification also gets its default cleavage mass. Each mass then becomes one entry per
        /// enabled ion series, offset by that series' delta.
        /// </summary>
        public static RoverLibLib.IRoverSequence MakeTerminalResidues(this ModdedResidues moddedResidues, SearchOptions pSO)
        {
            var conFiles = moddedResidues.ConfigFiles;
            var res = conFiles.CreateStandard();

            var roverSequence = new RoverLibLib.RoverSequence();

            var fixed_mods = pSO.GetFixedModifications();
            var var_mods = pSO.GetVariableModifications();

            using (var checkerFixMods = new ms_modvector())
            using (var checkerVarMods = new ms_modvector())
            {
                foreach (var mod in fixed_mods)
                {
                    var modification = conFiles.ModFile.getModificationByName(mod);

                    // A name missing from the configured mod file is looked up next in the
                    // distiller data mod file.
                    if (modification == null)
                        modification = conFiles.DistillerData.GetModFile().getModificationByName(mod);

                    if (modification == null)
                    {
                        // A name found in neither file throws the generated exception whenever one
                        // is produced.
                        var purEx = ErrorCodes_e.E_INVALID_VALUE_FOR_MODIFICATION.GenerateException(mod);
                        if (purEx != null)
                            throw purEx;
                    }

                    checkerFixMods.appendModification(modification);
                    
                    // Only residue-type fixed modifications change the residue table; terminal
                    // ones are read back from checkerFixMods in the residue loop.
                    if (modification.getModificationType() == (int)MOD_TYPES.MOD_TYPE_RESIDUE)
                    {
                        res.ApplyFixedMod(modification.Residues(), modification.GetCleanTitle(), modification.getDelta(MASS_TYPE.MASS_TYPE_MONO));
                    }
                }

                foreach (var mod in var_mods)
                {
                    var modification = conFiles.ModFile.getModificationByName(mod);

                    if (modification == null)
                        modification = conFiles.DistillerData.GetModFile().getModificationByName(mod);

                    if (modification == null)
                    {
                        var purEx = ErrorCodes_e.E_INVALID_VALUE_FOR_MODIFICATION.GenerateException(mod);
                        if (purEx != null)
                            throw purEx;
                    }

                    checkerVarMods.appendModification(modification);

                    // Variable residue modifications that have neutral losses are not added here,
                    // whereas MakeModdedResidues adds one entry per loss.
                    if (modification.getModificationType() == (int)MOD_TYPES.MOD_TYPE_RESIDUE &&
                        modification.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO).Count == 0)
                    {
                        res.AddVariableMod(modification.Residues(), modification.GetCleanTitle(), modification.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0, 0.0);
                    }
                }

                //Add terminal resiudes by calculating the masses of each term starting
                //With the nterm and cterm residues mass for each individual modification
                ms_masses masses = conFiles.Masses;
                // fixed_mass is C + H + O, processNTermC is N + 2H, and processNTermXDelta is C +
                // O - H, all monoisotopic; they are the offsets applied per series below.
                double fixed_mass = masses.getCarbonMass(MASS_TYPE.MASS_TYPE_MONO) + masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO) + masses.getOxygenMass(MASS_TYPE.MASS_TYPE_MONO);
                double h_mass = masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO);
                double processNTermC = masses.getNitrogenMass(MASS_TYPE.MASS_TYPE_MONO) + (2 * masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO));
                double processNTermXDelta = masses.getCarbonMass(MASS_TYPE.MASS_TYPE_MONO) + masses.getOxygenMass(MASS_TYPE.MASS_TYPE_MONO) - masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO);
                var instrument = pSO.Instrument;
                var instrumentIons = conFiles.GetIonsForInstrument(instrument);
                // Every residue of the modified standard table, including variable-modified ones,
                // gets its own terminal entries.
                int nbr = res.Count;
                for (int nRes = 0; nRes < nbr; ++nRes)
                {
                    var rov_terminal = res[nRes].ToRoverLib();

                    // The first character of the residue is used to match residue-specific
                    // terminal modifications.
                    char residue = rov_terminal.Item(0).Residue[0];

                    List<double> nTerminalMasses = new List<double>();
                    List<double> cTerminalMasses = new List<double>();
                    // These flags turn false when a fixed N-term or C-term modification exists,
                    // and the default cleavage mass for that side is then omitted.
                    bool isFixedMNDelta = true;
                    bool isFixedMCDelta = true;
                    for (int mod = 0; mod < checkerFixMods.getNumberOfModifications(); ++mod)
                    {
                        var fMod = checkerFixMods.getModificationByNumber(mod);
                        // Only MOD_TYPE_N_TERM and MOD_TYPE_C_TERM fixed modifications are
                        // counted; fixed protein-terminal ones add nothing here.
                        if (fMod.getModificationType() == MOD_TYPES.MOD_TYPE_N_TERM)
                        {
                            nTerminalMasses.Add(fMod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                            isFixedMNDelta = false;
                        }
                        if (fMod.getModificationType() == MOD_TYPES.MOD_TYPE_C_TERM)
                        {
                            cTerminalMasses.Add(fMod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                            isFixedMCDelta = false;
                        }
                    }

                    for (int mod = 0; mod < checkerVarMods.getNumberOfModifications(); ++mod)
                    {
                        var vMod = checkerVarMods.getModificationByNumber(mod);
                        var vModResidues = vMod.Residues();
                        var type = (MOD_TYPES)vMod.getModificationType();
                        // Variable modifications never clear the flags, so a residue can carry
                        // both the default terminal mass and variable terminal masses.
                        switch (type)
                        {
                            case MOD_TYPES.MOD_TYPE_N_TERM:
                            case MOD_TYPES.MOD_TYPE_N_PROTEIN:
                                nTerminalMasses.Add(vMod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                            case MOD_TYPES.MOD_TYPE_N_TERM_RESIDUE:
                                // Residue-specific N-terminal modifications apply only when the
                                // residue is in the modification's residue list.
                                if (vModResidues.Contains(residue))
                                    nTerminalMasses.Add(vMod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                        }
                        switch (type)
                        {
                            case MOD_TYPES.MOD_TYPE_C_TERM:
                            case MOD_TYPES.MOD_TYPE_C_PROTEIN:
                                cTerminalMasses.Add(vMod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                            case MOD_TYPES.MOD_TYPE_C_TERM_RESIDUE:
                                if (vModResidues.Contains(residue))
                                    cTerminalMasses.Add(vMod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                        }
                    }

                    //Do not forget the N- and C- term cleavage virgin masses of each amino-acid
                    if (isFixedMNDelta)
                        nTerminalMasses.Add(h_mass);

                    if (isFixedMCDelta)
                        cTerminalMasses.Add(h_mass + masses.getOxygenMass(MASS_TYPE.MASS_TYPE_MONO));

                    // Each N mass yields one entry per enabled series. With the default mass H,
                    // the B offset is 0, A is -(C + O) and C is N + 3H; two masses with A and B
                    // enabled give four entries.
                    foreach (var mass in nTerminalMasses)
                    {
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "A series", RoverLibLib.IonSeries.ionAseries, mass - fixed_mass);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "B series", RoverLibLib.IonSeries.ionBseries, mass - h_mass);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "C series", RoverLibLib.IonSeries.ionCseries, mass + processNTermC);
                    }

                    // With the default mass O + H, Y is O + 2H, X is C + 2O, Z is O - N - H, and
                    // Z+1 and Z+2 add one and two more H.
                    foreach (var mass in cTerminalMasses)
                    {
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "X series", RoverLibLib.IonSeries.ionXseries, mass + processNTermXDelta);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "Y series", RoverLibLib.IonSeries.ionYseries, mass + h_mass);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_SERIES))
                            roverSequence.AddTerminal(rov_terminal, "Z series", RoverLibLib.IonSeries.ionZseries, mass - processNTermC);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_1))
                            roverSequence.AddTerminal(rov_terminal, "Z+1 series", RoverLibLib.IonSeries.ionZ1series, mass - processNTermC + h_mass);
                        if (instrumentIons.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_2))
                            roverSequence.AddTerminal(rov_terminal, "Z+2 series", RoverLibLib.IonSeries.ionZ2series, mass - processNTermC + 2 * h_mass);
                    }
                }
            }

            return roverSequence;
        }

        /// <summary>
        /// Starts from the standard residues converted to Rover form and applies each fixed
        /// modification over its residues. Each variable modification adds entries: a modification
        /// with n neutral losses adds n entries with loss indices 1 to n, and one without losses
        /// adds a single entry with index 0 and loss 0. Names are resolved through the same two mod
        /// files as MakeTerminalResidues. Unlike that method, every fixed modification is applied
        /// here whatever its type.
        /// </summary>
        public static RoverLibLib.IRoverSequence MakeModdedResidues(this ModdedResidues moddedResidues, IEnumerable<string> fixedMods, IEnumerable<string> varMods)
        {
            var conFiles = moddedResidues.ConfigFiles;
            var residues = conFiles.CreateStandard().ToRoverLib();

            foreach (var mod in fixedMods)
            {
                var modification = conFiles.ModFile.getModificationByName(mod);

                if (modification == null)
                    modification = conFiles.DistillerData.GetModFile().getModificationByName(mod);

                if (modification == null)
                {
                    var purEx = ErrorCodes_e.E_INVALID_VALUE_FOR_MODIFICATION.GenerateException(mod);
                    if (purEx != null)
                        throw purEx;
                }

                var modifiedResidues = modification.Residues();
                // Fixed modifications take the monoisotopic delta and the clean title as the
                // displayed name.
                residues.ApplyFixedMod(new string(modification.Residues()), modification.GetCleanTitle(), modification.getDelta(MASS_TYPE.MASS_TYPE_MONO));
            }

            foreach (var mod in varMods)
            {
                var modification = conFiles.ModFile.getModificationByName(mod);

                if (modification == null)
                    modification = conFiles.DistillerData.GetModFile().getModificationByName(mod);

                if (modification == null)
                {
                    var purEx = ErrorCodes_e.E_INVALID_VALUE_FOR_MODIFICATION.GenerateException(mod);
                    if (purEx != null)
                        throw purEx;
                }

                var modifiedResidues = modification.Residues();
                var neutralLosses = modification.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO);
                // For example, a modification with two losses adds entries with index 1 and index
                // 2, each with its own loss value.
                if (neutralLosses != null && neutralLosses.Count > 0)
                {
                    int index = 1;
                    foreach (var nl in neutralLosses)
                    {
                        residues.AddVariableMod(new string(modifiedResidues), modification.GetCleanTitle(), modification.getDelta(MASS_TYPE.MASS_TYPE_MONO), index, nl);
                        index += 1;
                    }
                }
                else
                {
                    residues.AddVariableMod(new string(modifiedResidues), modification.GetCleanTitle(), modification.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0, 0.0);
                }
            }


            return residues;
        }
        /// <summary>
        /// Collects fixed and variable modification names from the parameters by their 1-based
        /// indices, 1 to GetNUMFIXEDMODS and 1 to GetNUMVARMODS, and passes them on to the
        /// list-based overload.
        /// </summary>
        public static RoverLibLib.IRoverSequence MakeModdedResidues(this ModdedResidues moddedResidues, ms_denovo_params srchParams)
        {
            var fixedMods = new List<string>();
            var varMods = new List<string>();
            for (int i = 1; i <= srchParams.GetNUMFIXEDMODS(); ++i)
                fixedMods.Add(srchParams.GetFixedModsName(i));
            for (int i = 1; i <= srchParams.GetNUMVARMODS(); ++i)
                varMods.Add(srchParams.GetVarModsName(i));

            return RoverLibHelper.MakeModdedResidues(moddedResidues, fixedMods, varMods);
        }

        /// <summary>
        /// Copies the viewer's left and right saver entries back into the purifier sequence tag,
        /// replacing its existing peaks, then marks the document modified and refreshes the tag. A
        /// virtual entry becomes Virt -1 and any other becomes 0, the inverse of the mapping in the
        /// provider-side ToRoverLib below.
        /// </summary>
        public static void UpdateSequenceTag(this RoverLibLib.IRoverSequenceTags roverTags, ISequenceTagProvider provider)
        {
            var purifierTag = provider.ToSequenceTag();
            var left = purifierTag.Left;
            var right = purifierTag.Right;

            var leftTags = roverTags.LeftSaver();
            var rightTags = roverTags.RightSaver();

            // Both sides are cleared before the null checks, so a null or empty saver leaves that
            // side empty.
            left.Clear();
            right.Clear();

            // The first tag's text is logged only when Debug2 is enabled for the Sequencing
            // source, so the string is not built otherwise.
            if (roverTags.Count > 0 && provider.GetProjectDocument().Application.LoggingMonitor.IsLogLevelSet(quasanix.msparser.ms_loggingmonitor.Level_e.Debug2, quasanix.msparser.ms_loggingmonitor.Source_e.Sequencing))
                provider.GetProjectDocument().Application.LogMessage("ROVER=" + roverTags.Item(0).SequenceTag, quasanix.msparser.ms_loggingmonitor.Level_e.Debug2);

            if (leftTags != null && leftTags.Count > 0)
            {
                // Reset comes first so that the Count calls to GetEntry start from the first
                // entry.
                leftTags.Reset();

                for (int i = 0; i < leftTags.Count; ++i)
                {
                    double moverz;
                    int nodes, miss;
                    bool virt;

                    leftTags.GetEntry(out moverz, out nodes, out miss, out virt);
                    // AddPeak takes miss first, while GetEntry delivers m/z, nodes, miss and then
                    // the virtual flag.
                    left.AddPeak(miss, moverz, nodes, virt ? -1 : 0);
                }
            }

            if (rightTags != null && rightTags.Count > 0)
            {
                rightTags.Reset();
                for (int i = 0; i < rightTags.Count; ++i)
                {
                    double moverz;
                    int nodes, miss;
                    bool virt;

                    rightTags.GetEntry(out moverz, out nodes, out miss, out virt);
                    right.AddPeak(miss, moverz, nodes, virt ? -1 : 0);
                }
            }

            // The document is only marked modified when it is not already changed.
            if (!provider.GetProjectDocument().IsChanged)
                provider.GetProjectDocument().MarkAsModified();

            provider.RefreshSequenceTag();
        }
        /// <summary>
        /// Builds viewer sequence tags from the purifier tag's left and right peaks and from the
        /// displayable tags. A side with no peaks leaves its saver untouched. A side with peaks has
        /// its saver emptied with Delete, refilled with Virt -1 mapped to true, and reset so later
        /// readers start at the first entry.
        /// </summary>
        public static RoverLibLib.IRoverSequenceTags ToRoverLib(this ISequenceTagProvider provider)
        {
            var roverTag = new RoverLibLib.RoverSequenceTags();

            var purifierTag = provider.ToSequenceTag();
            var left = purifierTag.Left;
            var right = purifierTag.Right;

            if (left.Count > 0)
            {
                var leftTags = roverTag.LeftSaver();
                leftTags.Delete();

                foreach (var peak in left)
                    leftTags.AddEntry(peak.MoverZ, peak.Nodes, peak.Miss, peak.Virt == -1 ? true : false);

                leftTags.Reset();
            }
            if (right.Count > 0)
            {
                var rightTags = roverTag.RightSaver();
                rightTags.Delete();

                foreach (var peak in right)
                    rightTags.AddEntry(peak.MoverZ, peak.Nodes, peak.Miss, peak.Virt == -1 ? true : false);

                rightTags.Reset();
            }

            // Each displayable tag becomes one Rover tag whose parts are appended in order with
            // AddRight.
            foreach (var tag in provider.ToDisplayableSequenceTags())
            {
                var roverSequenceTag = new RoverLibLib.RoverSequenceTag();
                roverSequenceTag.StartMass = tag.StartMass;
                roverSequenceTag.EndMass = tag.EndMass;
                roverSequenceTag.ErrorTag = tag.ErrorTag;

                for (int i = 0; i < tag.Count; ++i)
                {
                    roverSequenceTag.AddRight(tag[i].ToRoverLib() as RoverLibLib.RoverSequence);
                }

                roverTag.Add(roverSequenceTag);
            }

            return roverTag;
        }
        
        /// <summary>
        /// A null glue gives a default object with no fields set. Colours are cast to uint, and the
        /// nested tolerance and fragmentation are converted by the overloads below.
        /// </summary>
        public static RoverLibLib.IRoverFragmentGlue ToRoverLib(this FragmentationGlue glue)
        {
            var glu = new RoverLibLib.RoverFragmentGlue();
            if (glue != null)
            {
                glu.CTermCharge = glue.CTermCharge;
                glu.CTermColor = (uint)glue.CTermColour;
                glu.NTermCharge = glue.NTermCharge;
                glu.NTermColor = (uint)glue.NTermColour;
                glu.PrecursorMr = glue.PrecursorMr;

                glu.FragmentTolerance = glue.FragmentTolerance.ToRoverLib() as RoverLibLib.RoverTolerance;
                glu.Fragment = glue.Fragmentation.ToRoverLib() as RoverLibLib.RoverFragment;
            }
            return glu;
        }
        /// <summary>
        /// A null tolerance gives a default object.
        /// </summary>
        public static RoverLibLib.IRoverTolerance ToRoverLib(this Tolerance tol)
        {
            var roverTol = new RoverLibLib.RoverTolerance();
            if (tol != null)
            {
                roverTol.Unit = tol.Unit;
                roverTol.Value = tol.Value;
            }
            return roverTol;
        }
        /// <summary>
        /// Copies the terminal bounds, the C and N fragment ions, and the sequence; null ion lists
        /// are skipped and a null fragmentation gives a default object.
        /// </summary>
        public static RoverLibLib.IRoverFragment ToRoverLib(this Fragmentation frag)
        {
            var roverFragment = new RoverLibLib.RoverFragment();
            if (frag != null)
            {
                roverFragment.CTermStart = frag.CTermStart;
                roverFragment.NTermEnd = frag.NTermEnd;

                if (frag.CFragments != null)
                    foreach (var pt in frag.CFragments)
                        roverFragment.CFragments.AddIon(pt.ToRoverLib() as RoverLibLib.RoverFragmentIon);
                if (frag.NFragments != null)
                    foreach (var pt in frag.NFragments)
                        roverFragment.NFragments.AddIon(pt.ToRoverLib() as RoverLibLib.RoverFragmentIon);

                roverFragment.Sequence = frag.Sequence.ToRoverLib();
            }
            return roverFragment;
        }

        /// <summary>
        /// Copies each field of one fragment ion; a null ion gives a default object.
        /// </summary>
        private static RoverLibLib.IRoverFragmentIon ToRoverLib(this FragmentIon ion)
        {
            var pt = new RoverLibLib.RoverFragmentIon();
            if (ion != null)
            {
                pt.Column = ion.Column;
                pt.Description = ion.Description;
                pt.IonType = ion.IonType;
                pt.mz = ion.MoverZ;
                pt.PeakID = ion.PeakID;
                pt.RealMz = ion.RealMoverZ;
                pt.ToolTip = ion.ToolTip;
            }

            return pt;
        }

        /// <summary>
        /// Each amino-acid group becomes one appended group in order; a null sequence gives an
        /// empty one.
        /// </summary>
        public static RoverLibLib.IRoverSequence ToRoverLib(this PurifierSequence sequence)
        {
            var roverSequence = new RoverLibLib.RoverSequence();


            if (sequence != null)
            {
                foreach (var aas in sequence)
                    roverSequence.AddBack(aas.ToRoverLib());
            }

            return roverSequence;
        }
        public static RoverLibLib.RoverAminoAcids ToRoverLib(this PurifierAminoAcids aas)
        {
            var roverAAs = new RoverLibLib.RoverAminoAcids();

            foreach (var aa in aas)
                roverAAs.Add(aa.ToRoverLib());

            return roverAAs;
        }

        /// <summary>
        /// The modified, terminal and ambiguous states are applied independently, so one residue
        /// can carry all three; the ambiguous residues are converted by this same method.
        /// </summary>
        public static RoverLibLib.RoverAminoAcid ToRoverLib(this PurifierAminoAcid aa)
        {
            var roverAA = new RoverLibLib.RoverAminoAcid();

            if (aa != null)
            {
                roverAA.MonoMass = aa.MonoMass;
                roverAA.AvgMass = aa.AvgMass;
                roverAA.Residue = aa.Residue;
                roverAA.LongName = aa.LongName;

                if (aa.IsModified)
                {
                    roverAA.Modify(aa.ModifiedName, aa.Delta, aa.NeutralLossIndex, aa.NeutralLoss);
                }

                if (aa.IsTerminal)
                {
                    roverAA.SetTerminal(aa.TerminalSerie, aa.SeriesName, aa.TerminalMass);
                }

                if (aa.IsAmbiguous)
                {
                    roverAA.MakeAmbigous(aa.AmbiguousResidue1.ToRoverLib(), aa.AmbiguousResidue2.ToRoverLib());
                }
            }

            return roverAA;
        }

        /// <summary>
        /// Null entries still produce default marks through the single-mark overload, and a null
        /// list gives an empty collection.
        /// </summary>
        public static RoverLibLib.RoverMassMarks ToRoverLib<T>(this List<T> mm) where T : MassMark
        {
            var marks = new RoverLibLib.RoverMassMarks();
            if (mm != null)
                foreach (var t in mm)
                    marks.Add(t.ToRoverLib() as RoverLibLib.RoverMassMark);

            return marks;
        }
        /// <summary>
        /// Enum values are cast directly between the purifier and Rover enums, and colours are cast
        /// to uint.
        /// </summary>
        public static RoverLibLib.IRoverMassMark ToRoverLib(this MassMark mark)
        {
            var roverMark = new RoverLibLib.RoverMassMark();
            if (mark != null)
            {
                roverMark.Bar = (RoverLibLib.MassMarkBars)mark.Bar;
                roverMark.BarColor = (uint)mark.BarColour;
                roverMark.Charge = mark.Charge;
                roverMark.HeightBar = mark.HeightBar;
                roverMark.HeightModeBar = (RoverLibLib.MassMarkHeightMode)mark.HeightModeBar;
                roverMark.HeightModeShape = (RoverLibLib.MassMarkHeightMode)mark.HeightModeShape;
                roverMark.HeightShape = mark.HeightShape;
                roverMark.Label = mark.Label;
                roverMark.MZRatio = mark.MoverZ;
                roverMark.Orientation = (RoverLibLib.MassMarkOrientation)mark.Orientation;
                roverMark.Shape = (RoverLibLib.MassMarkShapes)mark.Shape;
                roverMark.ShapeColor = (uint)mark.ShapeColour;
                roverMark.Show = mark.Show;
                roverMark.ToolTip = mark.Tooltip;
            }
            return roverMark;
        }

        /// <summary>
        /// The glue must be non-null. Its digest list is converted by pulling entries from it.
        /// </summary>
        public static RoverLibLib.IRoverDigestGlue ToRoverLib(this DigestGlue glue)
        {
            var roverGlue = new RoverLibLib.RoverDigestGlue();
            roverGlue.LineColor = (uint)glue.LineColour;
            roverGlue.PeakColor = (uint)glue.PeakColour;

            roverGlue.DigestList = glue.DigestList.ToRoverLib() as RoverLibLib.RoverDigestList;

            return roverGlue;
        }
        /// <summary>
        /// Entries are pulled with GetNext until it returns null, and those pulled before that
        /// point make up the list.
        /// </summary>
        public static RoverLibLib.IRoverDigestList ToRoverLib(this DigestList list)
        {
            var rlist = new RoverLibLib.RoverDigestList();
            DigestEntry entry = null;
            while ((entry = list.GetNext()) != null) //HACK:An empty entry implies that the calculation is not completed
            {
                //Add the current entry to the RoverList object
                rlist.Add(entry.ToRoverLib() as RoverLibLib.RoverDigestEntry);
            }
            return rlist;
        }
        /// <summary>
        /// Copies the entry fields and appends its variable modifications by index from 0 to
        /// VarModCount - 1.
        /// </summary>
        public static RoverLibLib.IRoverDigestEntry ToRoverLib(this DigestEntry entry)
        {
            RoverLibLib.IRoverDigestEntry roverEntry = new RoverLibLib.RoverDigestEntry();
            roverEntry.Accession = entry.Accession;
            roverEntry.CalculatedMr = entry.CalculatedMr;
            roverEntry.Charge = entry.Charge;
            roverEntry.EndResidue = entry.EndResidue;
            roverEntry.MissesCleavages = entry.MissedCleavages;
            roverEntry.MoverZ = entry.MoverZ;
            roverEntry.PeakID = entry.PeakID;
            roverEntry.Sequence = entry.Sequence;
            roverEntry.StartResidue = entry.StartResidue;
            for (int i = 0; i < entry.VarModCount; ++i)
                roverEntry.AddVarModification(entry.GetVarMod(i));
            return roverEntry;
        }

        /// <summary>
        /// Returns null for a null XIC. The component name carries the time-axis shift, formatted
        /// by the TIC units preference, when a shift is set. The range is set once with peptide m/z
        /// 0 before the points are added and again with the real PeptideMZ afterwards.
        /// </summary>
        public static RoverLibLib.IRoverXIC ToRoverLib(this XIC xic)
        {
            if (xic != null)
            {
                var roverXIC = new RoverLibLib.RoverXIC();
                // Init always gets at least one element, so an XIC with no points still has a
                // buffer; the loop below then sets none.
                roverXIC.Init(xic.Count > 0 ? xic.Count : 1); //Avoid crash by initializing to at least 1 element
                roverXIC.SetRange(0, xic.StartMZ, xic.EndMZ, 0);
                if (xic.ShiftValue != null)
                {
                    string timeString = string.Empty;
                    switch (PurifierGUISettings.PurifierApplication.ActiveProjectManager.DistillerData.TicPrefs.GetUnits())
                    {
                        case UnitTypes.utMins:
                            // The shift is divided by 60 for minutes; for example, 90 becomes 1.5
                            // before formatting.
                            timeString = string.Format("{0} {1}", PurifierGUISettings.PurifierApplication.ActiveProjectManager.DistillerData.GeneralPrefs.FormatScanViewNumber((double)(xic.ShiftValue / 60)), PurifierGUISettings.PurifierApplication.ActiveProjectManager.DistillerData.TicPrefs.GetUnits().ToShortDisplayString());
                            break;
                        case UnitTypes.utMinsSecs:
                            // For example, a shift of 125.4 gives minutes 2, seconds 125 % 60 = 5
                            // and hundredths floor(12540.5) % 100 = 40, shown as 2:5.40; seconds
                            // are not padded, and for a negative shift only the minutes keep the
                            // sign.
                            timeString = string.Format("{0}:{1}.{2} {3}", (int)((xic.ShiftValue / 60)), (int)Math.Abs(xic.ShiftValue.Value) % 60,
                                string.Concat((int)(Math.Floor(Math.Abs((xic.ShiftValue) ?? 0) * 100 + 0.5) % 100)).PadLeft(2, '0'), PurifierGUISettings.PurifierApplication.ActiveProjectManager.DistillerData.TicPrefs.GetUnits().ToShortDisplayString());
                            break;
                        default:
                            // Any other unit shows the raw shift labelled with the short seconds
                            // unit.
                            timeString = string.Format("{0} {1}", PurifierGUISettings.PurifierApplication.ActiveProjectManager.DistillerData.GeneralPrefs.FormatScanViewNumber((double)(xic.ShiftValue)), UnitTypes.utSecs.ToShortDisplayString());
                            break;
                    }

                    if (xic.ComponentFraction != null)
                        roverXIC.ComponentName = string.Format("{0} fraction {1} (time axis {2})", xic.ComponentName, xic.ComponentFraction, timeString);
                    else
                        roverXIC.ComponentName = string.Format("{0} (time axis {1})", xic.ComponentName, timeString);

                    // TimeShift keeps the raw shift value whatever display unit was chosen.
                    roverXIC.TimeShift = (double)xic.ShiftValue;
                }
                else
                {
                    if (xic.ComponentFraction != null)
                        roverXIC.ComponentName = string.Format("{0} fraction {1}", xic.ComponentName, xic.ComponentFraction);
                    else
                        roverXIC.ComponentName = xic.ComponentName;

                    roverXIC.TimeShift = 0;
                }

                roverXIC.Description = xic.Description;
                roverXIC.Grouping = xic.Grouping;
                for (int i = 0; i < xic.Count; ++i)
                {
                    double time, intensity;
                    int start, end;
                    // A point is set only when GetPoint reports success; otherwise that index
                    // keeps whatever Init gave it.
                    if (xic.GetPoint(i, out time, out intensity, out start, out end))
                        roverXIC.SetPoint(i, time, intensity, start, end);
                }

                roverXIC.SetRange(0, xic.StartMZ, xic.EndMZ, xic.PeptideMZ);
                // Each range is added with its colour converted to a colour reference and cast to
                // uint.
                if (xic.Ranges.Count() > 0)
                    foreach (var r in xic.Ranges)
                        roverXIC.Ranges.AddRange(r.Start, r.End, (uint)r.Colour.ToColorRef());

                roverXIC.IsMemoryEfficientReplicate = xic.IsMemoryEfficientLabelFreeComponent;

                return roverXIC;
            }

            return null;
        }
        /// <summary>
        /// A null calculator gives null rather than an empty XIC.
        /// </summary>
        public static RoverLibLib.IRoverXIC GetRoverXIC(this XICCalculator calculator)
        {
            if (calculator != null)
                return calculator.PurifierXIC.ToRoverLib();

            return null;
        }
        /// <summary>
        /// A null range collection gives null; otherwise every range is copied with its colour
        /// converted to a colour reference.
        /// </summary>
        public static RoverLibLib.IRoverRanges ToRoverLib(this PurifierRanges ranges)
        {
            if (ranges != null)
            {
                var roverRanges = new RoverLibLib.RoverRanges();

                foreach (var range in ranges)
                    roverRanges.AddRange(range.Start, range.End, (uint)range.Colour.ToColorRef());

                return roverRanges;
            }
            return null;
        }
        /// <summary>
        /// Copies every point of the purifier trace; a null trace gives an empty, uninitialised
        /// one.
        /// </summary>
        public static RoverLibLib.IRoverXYTrace ToRoverLib(this PurifierXYTrace purifierTrace)
        {
            var trace = new RoverLibLib.RoverXYTrace();
            double mz = 0, intensity = 0;
            if (purifierTrace != null)
            {
                trace.Init(purifierTrace.Count);
                for (int i = 0; i < purifierTrace.Count; ++i)
                {
                    purifierTrace.GetXY(i, out mz, out intensity);
                    trace.SetXY(i, mz, intensity);
                }
            }
            return trace;
        }
        /// <summary>
        /// Treats the first point as the minimum, so the trace must be ordered by m/z; a null trace
        /// gives 0.
        /// </summary>
        public static double GetMinMZ(this RoverLibLib.IRoverXYTrace trace)
        {
            if (trace != null)
            {
                double mz;
                double intensity;
                trace.GetXY(0, out mz, out intensity);
                return mz;
            }
            return 0;
        }
        /// <summary>
        /// Treats the last point, at index Count - 1, as the maximum under the same ordering; a
        /// null trace gives 0.
        /// </summary>
        public static double GetMaxMZ(this RoverLibLib.IRoverXYTrace trace)
        {
            if (trace != null)
            {
                double mz;
                double intensity;
                trace.GetXY(trace.Count - 1, out mz, out intensity);
                return mz;
            }
            return 0;
        }
    }
}

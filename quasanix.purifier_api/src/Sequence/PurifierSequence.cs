/*
 * Holds a sequence as an ordered list of positions, each a PurifierAminoAcids group of
 * alternatives, and renders it as text with or without modifications. Public changes to positions
 * set a dirty flag, and CompactSequence rebuilds its cached compacted copy on the next read by
 * running a fixed chain of rules through SequenceCompactor. Fixed modifications change a matching
 * amino acid in place. Variable modifications and terminals instead append new one-alternative
 * positions built from copies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.Fragment;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Sequence
{
    public class PurifierSequence : IEnumerable<PurifierAminoAcids>
    {
        private List<PurifierAminoAcids> sequence_;
        /// <summary>
        /// Set by changes to the position list and cleared by each CompactSequence read. It is the
        /// only signal that compactSequence_ is stale.
        /// </summary>
        private bool compactDirty_ = false;
        private PurifierSequence compactSequence_ = null;

        public PurifierAminoAcids this[int index]
        {
            get
            {
                return sequence_[index];
            }
        }

        public string Sequence
        {
            get { return localSequence(sequence_); }
        }

        public int Count
        {
            get { return sequence_.Count; }
        }

        public PurifierSequence()
        {
            sequence_ = new List<PurifierAminoAcids>();
        }

        /// <summary>
        /// The cache is rebuilt when it is dirty or absent. With exactly one position, that group
        /// object itself is added without any rule, so the cache and this sequence share it.
        /// </summary>
        public PurifierSequence CompactSequence
        {
            get
            {
                if (compactDirty_ || compactSequence_ == null)
                {
                    compactSequence_ = new PurifierSequence();
                    if (sequence_.Count == 1)
                    {
                        compactSequence_.AddToBack(sequence_[0]);
                    }
                    else
                    {
                        foreach (PurifierAminoAcids residue in compactSequence())
                        {
                            compactSequence_.AddToBack(residue);
                        }
                    }
                }
                compactDirty_ = false;
                return compactSequence_;
            }
        }

        public string SequenceMod
        {
            get { return localSequence(sequence_, true); }
        }

        public void AddToFront(PurifierAminoAcids subsequence)
        {
            if (subsequence != null)
            {
                sequence_.Insert(0, subsequence);
                compactDirty_ = true;
            }
        }

        public void AddToBack(PurifierAminoAcids subsequence)
        {
            if (subsequence != null)
            {
                sequence_.Add(subsequence);
                compactDirty_ = true;
            }
        }

        /// <summary>
        /// Returns null on an empty sequence and leaves the dirty flag unchanged; otherwise it
        /// removes and returns the first group.
        /// </summary>
        public PurifierAminoAcids PopFromFront()
        {
            if (sequence_.Count > 0)
            {
                compactDirty_ = true;
                return sequence_.PopAt(0);
            }
            else
            {
                return null;
            }
        }

        public PurifierAminoAcids PopFromBack()
        {
            if (sequence_.Count > 0)
            {
                compactDirty_ = true;
                return sequence_.PopAt(sequence_.Count - 1);
            }
            else
            {
                return null;
            }
        }

        public void Clear()
        {
            compactDirty_ = true;
            sequence_.Clear();
        }

        /// <summary>
        /// Wraps one new amino acid with the given mass, residue and long name into its own group
        /// at the end. The shortName argument is not used.
        /// </summary>
        private void addAminoAcid(char residue, string shortName, string name, double mass)
        {
            var a = new PurifierAminoAcid();
            a.MonoMass = mass;
            a.Residue = residue.ToString() ?? "";
            a.LongName = name;
            var stdResidue = new PurifierAminoAcids();
            stdResidue.Add(a);
            sequence_.Add(stdResidue);
        }

        /// <summary>
        /// Modifies a copy of the amino acid, so the original position is unchanged, and appends
        /// the copy as a new position.
        /// </summary>
        private void addModAminoAcid(PurifierAminoAcid amino, string modName, double delta, int nlIndex, double neutralLoss)
        {
            var newAmino = new PurifierAminoAcid(amino);
            newAmino.Modify(modName, delta, nlIndex, neutralLoss);
            var stdResidue = new PurifierAminoAcids();
            stdResidue.Add(newAmino);
            sequence_.Add(stdResidue);
            compactDirty_ = true;
        }

        private void addTermAminoAcid(PurifierAminoAcid amino, string seriesName, PurifierIonSeries.IonSeries_e ionSerie, double termMass)
        {
            var newAmino = new PurifierAminoAcid(amino);
            newAmino.SetTerminal(ionSerie, seriesName, termMass);
            var stdResidue = new PurifierAminoAcids();
            stdResidue.Add(newAmino);
            sequence_.Add(stdResidue);
            compactDirty_ = true;
        }

        /// <summary>
        /// Scans positions in order and returns the first amino acid whose residue starts with that
        /// letter. Later occurrences are never returned.
        /// </summary>
        private PurifierAminoAcid findAminoAcid(char residue)
        {
            foreach (PurifierAminoAcids amino in sequence_)
            {
                var aa = amino.Where(aa_ => aa_.Residue[0] == residue).FirstOrDefault();
                if (aa != null)
                {
                    return aa;
                }
            }

            return null;
        }

        /// <summary>
        /// Changes the found amino acid in place, with a neutral-loss index and value of 0. Because
        /// findAminoAcid returns only the first match, at most one amino acid per letter is
        /// modified, and letters that are not present are skipped.
        /// </summary>
        public void ApplyFixedMod(char[] residues, string title, double delta)
        {
            foreach (char r in residues)
            {
                var amino = findAminoAcid(r);
                if (amino != null)
                {
                    amino.Modify(title, delta, 0, 0);
                }
            }
            compactDirty_ = true;
        }

        /// <summary>
        /// Adds one new modified position per letter found. For example, {'S','T'} with both
        /// present appends two positions, and the unmodified S and T stay where they were.
        /// </summary>
        public void AddVariableMod(char[] residues, string title, double delta, int nlIndex, double neutralLoss)
        {
            foreach (char r in residues)
            {
                var amino = findAminoAcid(r);
                if (amino != null)
                {
                    addModAminoAcid(amino, title, delta, nlIndex, neutralLoss);
                }
            }
            compactDirty_ = true;
        }

        /// <summary>
        /// Returns a new sequence and leaves this one unchanged. A single-position sequence is
        /// returned without the rule.
        /// </summary>
        public PurifierSequence ApplyCompactRule(string aa1, string aa2, string replace)
        {
            var ps = new PurifierSequence();

            if (sequence_.Count == 1)
            {
                ps.AddToBack(sequence_[0]);
            }
            else
            {
                var compactor = new SequenceCompactor();
                var rule = new CompactRuleString(aa1, aa2, replace);
                foreach (PurifierAminoAcids residue in compactor.Compact(sequence_, rule))
                {
                    ps.AddToBack(residue);
                }
            }

            return ps;
        }

        /// <summary>
        /// The rules run in a fixed order: QK, QK terminal, IL, IL terminal, then MoxF. Each rule
        /// after the first updates the list produced by the ones before it.
        /// </summary>
        private List<PurifierAminoAcids> compactSequence()
        {
            var qkRule = new CompactRuleQK();
            var qkRuleTerm = new CompactRuleQKTerminal();
            var ilRule = new CompactRuleIL();
            var ilRuleTerm = new CompactRuleILTerminal();
            var moxfRule = new CompactRuleMoxF();

            var compactor = new SequenceCompactor();
            var compact = compactor.Compact(sequence_, qkRule);
            compactor.CompactInternal(ref compact, qkRuleTerm);
            compactor.CompactInternal(ref compact, ilRule);
            compactor.CompactInternal(ref compact, ilRuleTerm);
            compactor.CompactInternal(ref compact, moxfRule);

            return compact;
        }
        
        /// <summary>
        /// Only the group's first alternative is copied and marked as a terminal, then appended as
        /// a new position.
        /// </summary>
        public void AddTerminal(PurifierAminoAcids stdResidue, string seriesName, PurifierIonSeries.IonSeries_e ionSerie, double termMass)
        {
            var a = stdResidue[0];
            addTermAminoAcid(a, seriesName, ionSerie, termMass);
        }

        /// <summary>
        /// With several positions, each group's text is joined with "|" inside brackets; for
        /// example, groups rendering "A" and "C" give "[A|C]". A single position gets brackets only
        /// when its group holds more than one alternative, and an empty sequence gives "".
        /// </summary>
        private string localSequence(List<PurifierAminoAcids> sequence, bool addMod = false)
        {
            var result = new StringBuilder();
            if (sequence.Count > 1)
            {
                result.Append("[");
                for (int i = 0; i < sequence.Count; ++i)
                {
                    if (i != 0)
                    {
                        result.Append("|");
                    }
                    if (!addMod)
                    {
                        result.Append(sequence[i].Sequence);
                    }
                    else
                    {
                        result.Append(sequence[i].SequenceMod);
                    }
                }
                result.Append("]");
            }
            else if (sequence.Count == 1)
            {
                if (sequence[0].Count > 1)
                {
                    result.Append("[");
                }
                if (!addMod)
                {
                    result.Append(sequence[0].Sequence);
                }
                else
                {
                    result.Append(sequence[0].SequenceMod);
                }

                if (sequence[0].Count > 1)
                {
                    result.Append("]");
                }
            }

            return result.ToString();
        }

        #region IEnumerable Members

        public IEnumerator<PurifierAminoAcids> GetEnumerator()
        {
            return sequence_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return sequence_.GetEnumerator();
        }

        #endregion
    }
}

/*
 * Keeps a list of single-letter residues, each with a title, monoisotopic and average masses and
 * an optional element composition. The list is filled from an ms_masses table or an
 * ms_umod_configfile, and each load clears the list first and reports whether any residue was
 * loaded. CreateSequence turns the list into a PurifierSequence in which each non-ambiguous
 * residue becomes its own single-alternative position. The PurifierResidues copy constructor
 * builds a new PurifierResidue for every entry instead of sharing the source's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using quasanix.msparser;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.distillerdata;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.legacy;

namespace quasanix.purifier_api.Sequence
{
    public class PurifierResidue
    {
        public string Residue { get; private set; }

        public string Title {get; private set;}

        public string Composition { get; private set; }

        public double MassMono { get; private set; }

        public double MassAvg { get; private set; }

        public bool HasComposition { get { return !Composition.IsNullOrWhiteSpace(); } }

        public PurifierResidue(string residue, string title, double mono, double avg, string composition = null)
        {
            Residue = residue;
            Title = title;
            MassMono = mono;
            MassAvg = avg;
            // A blank composition is stored as null, so HasComposition is false for it.
            if (!composition.IsNullOrWhiteSpace()) Composition = composition;
        }

        public PurifierResidue(PurifierResidue old)
        {
            Residue = old.Residue;
            Title = old.Title;
            MassMono = old.MassMono;
            MassAvg = old.MassAvg;
            Composition = old.Composition;
        }
    }

    public class PurifierResidues : IEnumerable<PurifierResidue>
    {
        private List<PurifierResidue> residues_;

        public int Count { get { return residues_.Count; } }

        public PurifierResidue this[int index]
        {
            get
            {
                return residues_[index];
            }
        }

        public PurifierResidues()
        {
            residues_ = new List<PurifierResidue>();
        }

        public PurifierResidues(PurifierResidues old)
        {
            residues_ = new List<PurifierResidue>();
            foreach (var r in old)
            {
                AppendResidue(new PurifierResidue(r));
            }
        }

        /// <summary>
        /// Returns false, and leaves the list as it was, when masses is null. Otherwise it adds
        /// each letter A to Z whose monoisotopic mass is above zero.
        /// </summary>
        public bool InitFrom(ms_masses masses)
        {
            if (masses == null)
            {
                ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.LogMessage(ms_loggingmonitor.Source_e.API, "null", "masses");
                return false;
            }

            Clear();
            for (char i = 'A'; i <= 'Z'; ++i)
            {
                var mono = masses.getResidueMass(MASS_TYPE.MASS_TYPE_MONO, i);
                if (mono > 0)
                {
                    var avg = masses.getResidueMass(MASS_TYPE.MASS_TYPE_AVE, i);
                    var title = string.Empty;
                    try
                    {
                        // The title is the second CSV field of the resource named IDS_RESIDUE_
                        // plus the letter, for example IDS_RESIDUE_C for 'C'. Any error while
                        // reading it is swallowed, which leaves the title empty.
                        var csvResource = ResidueResources.ResourceManager.GetString(string.Format("IDS_RESIDUE_{0}", i));
                        if (!csvResource.IsNullOrWhiteSpace())
                        {
                            var csv = csvResource.SplitCSV();
                            int p = 0;
                            foreach (var c in csv)
                            {
                                if (p == 1)
                                {
                                    title = c;
                                    break;
                                }
                                p++;
                            }
                        }
                    }
                    catch
                    { }
                    var rr = new PurifierResidue(string.Format("{0}", i), title, mono, avg, null);
                    residues_.Add(rr);
                }
            }
            return residues_.Count > 0;
        }

        /// <summary>
        /// Only amino acids whose title is a single upper-case letter are kept. Their full name
        /// becomes the residue title.
        /// </summary>
        public bool InitFrom(ms_umod_configfile umod)
        {
            Clear();

            for (int i = 0; i < umod.getNumberOfAminoAcids(); ++i)
            {
                using (var aa = umod.getAminoAcidByNumber(i))
                {
                    if (aa.getTitle()[0] >= 'A'
                        && aa.getTitle()[0] <= 'Z'
                        && aa.getTitle().Length == 1)
                    {
                        // Builds a space-separated composition in which the count is written only
                        // when it is not 1. For example, refs C×3, H×5, N×1, O×1 give "C3 H5 N O".
                        var composition = new StringBuilder();
                        for (var j = 0; j < aa.getNumberOfElemRefs(); ++j)
                        {
                            using (ms_umod_elemref umod_ref = aa.getElemRef(j))
                            {
                                if (j > 0)
                                    composition.Append(" ");
                                composition.Append(umod_ref.getSymbol());
                                if (umod_ref.getNumber() != 1)
                                    composition.Append(umod_ref.getNumber());
                            }
                        }
                        residues_.Add(new PurifierResidue(aa.getTitle(), aa.getFullName(), aa.getMonoMass(), aa.getAvgeMass(), composition.ToString())); 
                    }
                }
            }

            return residues_.Count > 0;
        }

        /// <summary>
        /// Contains uses PurifierResidue's default reference equality. The same object is not added
        /// twice, but a separate object with equal values is added again. It returns the position
        /// of the existing or new entry.
        /// </summary>
        public int AppendResidue(PurifierResidue residue)
        {
            if (!residues_.Contains(residue)) residues_.Add(residue);
            return residues_.IndexOf(residue);
        }

        /// <summary>
        /// Returns the first residue with that letter, or null when none matches.
        /// </summary>
        public PurifierResidue GetResidue(string r)
        {
            return residues_.Where(residue => residue.Residue == r).FirstOrDefault();
        }

        /// <summary>
        /// The skipped set is the ambiguity letters from the resources, plus J, O and U for each
        /// code the de novo tag preferences say not to use. Contains is a substring test, which
        /// acts as a membership test for single-letter residues.
        /// </summary>
        public PurifierSequence CreateSequence(DistillerData2 preferences = null)
        {
            PurifierSequence ps = new PurifierSequence();
            var ambiguity = ResidueResources.IDS_AMBIGUITY_RESIDUES;
            if (preferences != null && preferences.DenovoTagPrefs != null)
            {
                if (!preferences.DenovoTagPrefs.Parameters.IsUseJCode)
                    ambiguity += "J";
                if (!preferences.DenovoTagPrefs.Parameters.IsUseOCode)
                    ambiguity += "O";
                if (!preferences.DenovoTagPrefs.Parameters.IsUseUCode)
                    ambiguity += "U";
            }
            foreach (PurifierResidue r in residues_)
            {
                if (ambiguity.Contains( r.Residue ) ) continue;

                var stdResidue = new PurifierAminoAcids();
                stdResidue.Add(r.ToPurifierAminoAcid());

                ps.AddToBack(stdResidue);
            }

            return ps;
        }

        public void Clear()
        {
            residues_.Clear();
        }

        #region IEnumerable Members

        public IEnumerator<PurifierResidue> GetEnumerator()
        {
            return residues_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return residues_.GetEnumerator();
        }
        #endregion
    }
}

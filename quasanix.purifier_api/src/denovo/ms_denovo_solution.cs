/*
 * Holds one de novo solution of a peak list: its charge, tags, score, enzyme status, URL-decoded
 * sequences, spec, terminal values and ETag flag. SolutionPeaks parses the spec each time it is
 * read. PurifierDenovoCombs converts the spec with a new ms_denovo_converter. GetQueryTags and
 * GetMGFQuery turn the tags into query text. Matches tests whether a sequence occurs in either
 * stored sequence. All setters are internal except SetUseEtags, which the results container calls
 * on every solution when the ETag setting changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;
using quasanix.denovo;
using quasanix.purifier_api.config;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.denovo
{
    /// <summary>
    /// One de novo solution for a peak list. Sequences and the spec are kept URL-decoded.
    /// </summary>
    public class ms_denovo_solution
    {
        /// <summary>Whether a solution came from the search with the enzyme rule (GetEnzyme).</summary>
        public enum Enzyme
        {
            /// <summary>
            /// Each value is the matching ENZYME_APPLY_TYPE cast to int, so it can be compared
            /// directly with the int that GetEnzyme returns.
            /// </summary>
            NON_ENZYME = (int)ENZYME_APPLY_TYPE.CLE_IGNORE,
            ENZYME = (int)ENZYME_APPLY_TYPE.CLE_APPLY_CLE
        }

        private int peakListId_;
        private int charge_;
        private ms_denovo_tags allTags_;
        private int score_;
        /// <summary>
        /// Stored as a plain int; SetEnzyme casts an ENZYME_APPLY_TYPE into it, while the
        /// constructor takes any int as given.
        /// </summary>
        private int enzyme_;
        private string shortSeq_;
        private string fullSeq_;
        private string denovoSpec_;
        private int nTerm_;
        private int cTerm_;
        /// <summary>
        /// Passed to each tag's ToQueryTag in GetQueryTags, so changing it changes the query lines
        /// built afterwards.
        /// </summary>
        private bool eTag_;

        public IEnumerable<ms_denovo_solpeak> SolutionPeaks
        {
            get { return GetDenovoSol(); }
        }

        /// <summary>
        /// shortSeq, fullSeq and denovoSpec are URL-unescaped once here, so the setters below
        /// expect text that is already decoded. Blank allTags leaves the tags null.
        /// </summary>
        internal ms_denovo_solution(int peakListId, int charge, string allTags, int score, int enzyme, string shortSeq, string fullSeq, string denovoSpec, int nTerm, int cTerm, bool eTag)
        {

            peakListId_ = peakListId;
            charge_ = charge;
            // Tags are built only for non-blank text, so GetCombinedTags, GetQueryTags and
            // GetMGFQuery fall back to empty output when allTags is blank.
            if (!string.IsNullOrWhiteSpace(allTags))
            {
                allTags_ = new ms_denovo_tags(peakListId, allTags);
            }
            score_ = score;
            enzyme_ = enzyme;
            // shortSeq, fullSeq and denovoSpec must not be null here, because
            // Uri.UnescapeDataString throws on null input.
            shortSeq_ = Uri.UnescapeDataString(shortSeq);
            fullSeq_ = Uri.UnescapeDataString(fullSeq);
            denovoSpec_ = Uri.UnescapeDataString(denovoSpec);
            nTerm_ = nTerm;
            cTerm_ = cTerm;
            eTag_ = eTag;
        }

        /// <summary>
        /// Only the id is set. The sequences stay null, so Matches would throw on such a solution.
        /// </summary>
        internal ms_denovo_solution(int peakListId)
        {
            peakListId_ = peakListId;
        }

        public PurifierDenovoCombs PurifierDenovoCombs(MascotConfigFiles mscConfig, ms_denovo_params denovoParams)
        {
            // A new converter is built from the passed configuration and parameters on every call,
            // and nothing is cached on this solution.
            var converter = new ms_denovo_converter(mscConfig, denovoParams);
            return converter.ConvertSequences(denovoSpec_);
        }

        public int GetPeakListId()
        {
            return peakListId_;
        }

        internal void SetPeakListId(int id)
        {
            peakListId_ = id;
        }

        public int GetCharge()
        {
            return charge_;
        }

        internal void setCharge(int charge)
        {
            charge_ = charge;
        }

        public ms_denovo_tags GetAllTags()
        {
            return allTags_;
        }

        internal void SetAllTags(ms_denovo_tags tags)
        {
            allTags_ = tags;
        }

        /// <summary>
        /// Each tag is followed by '#'. For example, tags AB and CD give "AB#CD#". Returns an empty
        /// string when there are no tags.
        /// </summary>
        public string GetCombinedTags()
        {
            if (allTags_ == null)
            {
                return "";
            }

            StringBuilder tag = new StringBuilder("");

            foreach (ms_denovo_tag atag in allTags_)
            {
                tag.AppendFormat("{0}#",atag.Tag);
            }
            return tag.ToString();
        }

        public int GetScore()
        {
            return score_;
        }

        internal void SetScore(int score)
        {
            score_ = score;
        }

        public int GetEnzyme()
        {
            return enzyme_;
        }

        internal void SetEnzyme(ENZYME_APPLY_TYPE enzymeType)
        {
            enzyme_ = (int)enzymeType;
        }

        public string GetShortSeq()
        {
            return shortSeq_;
        }

        internal void SetShortSeq(string shortSeq)
        {
            shortSeq_ = shortSeq;
        }

        public string GetFullSeq()
        {
            return fullSeq_;
        }

        internal void SetFullSeq(string fullSeq)
        {
            fullSeq_ = fullSeq;
        }

        public int GetNTerm()
        {
            return nTerm_;
        }

        internal void SetNTerm(int nTerm)
        {
            nTerm_ = nTerm;
        }

        public int GetCTerm()
        {
            return cTerm_;
        }

        internal void SetCTerm(int cTerm)
        {
            cTerm_ = cTerm;
        }

        public bool IsUseEtags()
        {
            return eTag_;
        }

        public void SetUseEtags(bool etags)
        {
            eTag_ = etags;
        }

        public string GetDenovoSpec()
        {
            return denovoSpec_;
        }

        internal void SetDenovoSpec(string spec)
        {
            denovoSpec_ = spec;
        }

        /// <summary>
        /// The spec is parsed again on every call, and SolutionPeaks calls this each time it is
        /// read.
        /// </summary>
        internal ms_denovo_sol GetDenovoSol()
        {
            ms_denovo_specconverter conv =
                new ms_denovo_specconverter(GetDenovoSpec());
            return conv.GetDeNovoSol();
        }

        /// <summary>
        /// Returns one query line per tag. The result is empty in viewer mode or when there are no
        /// tags.
        /// </summary>
        public string GetQueryTags()
        {
            // Returned as it is when nothing is appended, giving an empty string.
            StringBuilder aCmb = new StringBuilder();

            // No tags in viewer mode
            if (!PurifierApiEnvironment.IsViewerMode && GetAllTags() != null)
            {
                ms_denovo_tags tags = GetAllTags();
                foreach (ms_denovo_tag t in tags)
                {
                    // AppendLine puts a line break after every tag, so a non-empty result ends
                    // with a newline.
                    aCmb.AppendLine(t.ToQueryTag(IsUseEtags()));
                }
            }

            return aCmb.ToString();
        }

        public string GetMGFQuery(PeakList pklList)
        {
            // Without tags no query is built, and an empty string is returned instead.
            if (GetAllTags() != null)
            {
                MGFSequenceTagsQuery query = new MGFSequenceTagsQuery(pklList);
                query.AddDenovoTag(this);
                // The query is built from the given peak list plus this solution's tags, at this
                // solution's charge.
                return query.GetQuery(GetCharge());
            }

            return string.Empty;
        }

        public bool Matches(string sequence)
        {
            // Contains is an ordinal, case-sensitive substring test, so the plain comparisons run
            // first and need the exact letters.
            if (this.GetShortSeq().Contains(sequence))
            {
                return true;
            }
            else if (this.GetFullSeq().Contains(sequence))
            {
                return true;
            }
            else if (sequence.IndexOf("Q") > -1
                || sequence.IndexOf("K") > -1
                || sequence.IndexOf("I") > -1
                || sequence.IndexOf("L") > -1
                || sequence.IndexOf("P") > -1
                || sequence.IndexOf("M") > -1)
            {
                string seqModifiedUniversal = sequence.Replace('Q', 'q').Replace('K', 'q').Replace('I', 'i').Replace('L', 'i').Replace('P', 'f').Replace('M', 'f');

                // The stored sequences are mapped in the same way before the search, so both sides
                // use the same reduced letters.
                if (this.GetShortSeq().Replace('Q', 'q').Replace('K', 'q').Replace('I', 'i').Replace('L', 'i').Replace('P', 'f').Replace('M', 'f').Contains(seqModifiedUniversal))
                {
                    return true;
                }
                else if (this.GetFullSeq().Replace('Q', 'q').Replace('K', 'q').Replace('I', 'i').Replace('L', 'i').Replace('P', 'f').Replace('M', 'f').Contains(seqModifiedUniversal))
                {
                    return true;
                }
            }
            // Reached when neither stored sequence contains the text, either as written or after
            // the letter mapping.
            return false;
        }
    }
}

/*
 * Decides whether a matched peptide carries any modification. If it does, it records the start and
 * end positions with the variable, local and summed modification strings. The constructor is
 * private, so instances come only from GetModPeptide.
 */
using System;
using quasanix.msparser;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Sequence
{
    public class ModPeptide
    {
        public int StartPos { get; private set; }

        public int EndPos { get; private set; }

        public string VarModsStr { get; private set; }

        public string SummedModsStr { get; private set; }

        public string LocalModsStr { get; private set; }
        
        private ModPeptide()
        {
        }

        /// <summary>
        /// Returns false, with modPeptide null, when the peptide has no match. It also does so when
        /// each of the three strings is blank or holds only '0' characters and whitespace. For
        /// example, "00200" counts as modified but "0000" does not. The checks stop at the first
        /// string found modified.
        /// </summary>
        public static bool GetModPeptide(ms_peptide peptide, int start, int end, out ModPeptide modPeptide)
        {
            modPeptide = null;
            if (peptide.getAnyMatch())
            {
                var varString = peptide.getVarModsStr();
                var localString = peptide.getLocalModsStr();
                var summedString = peptide.getSummedModsStr();
                bool isMod = false;
                if (!string.IsNullOrWhiteSpace(varString) && !string.IsNullOrWhiteSpace(varString.Replace("0", "")))
                {
                    isMod = true;
                }
                if (!isMod && !string.IsNullOrWhiteSpace(localString) && !string.IsNullOrWhiteSpace(localString.Replace("0", "")))
                {
                    isMod = true;
                }
                if (!isMod && !string.IsNullOrWhiteSpace(summedString) && !string.IsNullOrWhiteSpace(summedString.Replace("0", "")))
                {
                    isMod = true;
                }

                if (isMod)
                {
                    modPeptide = new ModPeptide();
                    modPeptide.StartPos = start;
                    modPeptide.EndPos = end;
                    // VarModsStr is stored even when blank. Local and summed strings stay null
                    // unless they have non-whitespace text.
                    modPeptide.VarModsStr = varString;
                    if (!localString.IsNullOrWhiteSpace()) modPeptide.LocalModsStr = localString;
                    if (!summedString.IsNullOrWhiteSpace()) modPeptide.SummedModsStr = summedString;

                }
                return isMod;
            }

            return false;
        }

    }
}

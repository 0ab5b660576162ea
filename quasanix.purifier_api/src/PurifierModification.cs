/*
 * Wraps engine modification objects so the purifier can list, display and query them. Each
 * instance reads title, hidden flag, residues and position from its ms_modification on every
 * access. The monoisotopic neutral losses are the exception: they are copied into a list the first
 * time they are read. The two static InitialiseFrom overloads build lists of wrappers, either
 * straight from a modification file or by expanding each unimod entry into one or more engine
 * modifications that share that entry's composition. Dispose releases the wrapped engine object
 * once per wrapper.
 */
using quasanix.msparser;
using System;
using System.Collections.Generic;

namespace quasanix.purifier_api
{
    public class PurifierModification : IDisposable, IPurifierModification
    {
        private ms_modification msMod_;
        private string comp_;
        private bool disposed_;

        /// <summary>
        /// Stays null until NeutralLosses is first read, then holds the monoisotopic losses in
        /// engine order.
        /// </summary>
        private List<double> losses_;

        public string Title { get { return msMod_.getTitle(); } }

        public bool IsHidden { get { return msMod_.isHidden(); } }

        /// <summary>
        /// Hidden modifications get a trailing asterisk, so a hidden "Foo" is listed as "Foo*".
        /// </summary>
        public string ListTitle { get { return $"{Title}{(IsHidden ? "*" : "")}"; } }

        public string DisplayTitle
        {
            get
            {
                // For a title such as "Oxidation (M)", the text from the last '(' onward is cut
                // and the rest trimmed, giving "Oxidation".
                if (Title.EndsWith(")"))
                {
                    //remove the composition details
                    return Title.Substring(0, Title.LastIndexOf('(')).Trim();
                }
                return Title;
            }
        }

        public List<char> ModifiedResidues
        {
            get
            {
                // A new list is built on every call, so callers may change it without affecting
                // the wrapper.
                var lst_residues_ = new List<char>();
                for (int i = 0; i < msMod_.getNumberOfModifiedResidues(); i++)
                {
                    lst_residues_.Add(msMod_.getModifiedResidue(i));
                }
                return lst_residues_;
            }
        }

        public List<double> NeutralLosses
        {
            get
            {
                // Later changes to the engine object's losses are not seen after this first fill.
                if (losses_ == null)
                {
                    losses_ = new List<double>();
                    // The using block releases the engine vector once its values have been copied
                    // into the managed list.
                    using (vectord losses = msMod_.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO))
                    {
                        if (losses != null)
                        {
                            if (losses.Count > 0)
                            {
                                for (int i = 0; i < losses.Count; i++)
                                {
                                    losses_.Add(losses[i]);
                                }
                            }
                        }
                    }
                }
                return losses_;
            }
        }

        /// <summary>
        /// Reading the count also fills the loss cache if it is still empty.
        /// </summary>
        public int NeutralLossCount { get { return NeutralLosses.Count; } }

        public MOD_TYPES Position { get { return msMod_.getModificationType(); } }

        public PurifierModification(ms_modification mod, ms_umod_composition comp = null)
        {
            msMod_ = mod;
            if (comp != null)
            {
                comp_ = comp.getCompositionString();
            }
        }

        public bool CanBeFixed()
        {
            MOD_TYPES pos = msMod_.getModificationType();
            if (pos == MOD_TYPES.MOD_TYPE_C_PROTEIN ||
                pos == MOD_TYPES.MOD_TYPE_N_PROTEIN ||
                pos == MOD_TYPES.MOD_TYPE_C_TERM_RESIDUE ||
                pos == MOD_TYPES.MOD_TYPE_C_PROTEIN_RESIDUE ||
                pos == MOD_TYPES.MOD_TYPE_N_PROTEIN_RESIDUE)
            {
                return false;
            }
            // This asks the engine directly instead of using the cache, so it neither fills nor
            // relies on losses_.
            if (msMod_.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO).Count > 1)
            {
                //mods conatining more than one neutral lsss cannot be persisted, as mascot only allows
                //one compostion
                return false;
            }
            return true;
        }

        /// <summary>
        /// The index is 1-based. With two losses, index 2 returns NeutralLosses[1], while 0 or 3
        /// returns null instead of throwing.
        /// </summary>
        public double? GetNeutralLoss(int neutralLossIndex = 1)
        {
            if (neutralLossIndex > 0 && neutralLossIndex <= NeutralLossCount)
            {
                return NeutralLosses[neutralLossIndex - 1];
            }
            return null;
        }

        public bool? IsNeutralLossRequired(int neutralLossIndex)
        {
            if (neutralLossIndex > 0 && neutralLossIndex <= NeutralLossCount)
            {
                // The same 1-based index is shifted to 0-based to read the matching required flag
                // from the engine.
                return msMod_.getNeutralLossRequired()[(neutralLossIndex - 1)];
            }
            return null;
        }

        public static List<PurifierModification> InitialiseFrom(ms_modfile modfile, bool includeHidden = true)
        {
            var modifications = new List<PurifierModification>();
            // An invalid file gives an empty list, and these wrappers carry no composition.
            if (modfile.isValid())
            {
                int number = modfile.getNumberOfModifications();
                for (int i = 0; i < number; i++)
                {
                    modifications.Add(new PurifierModification(modfile.getModificationByNumber(i)));
                }
            }
            return modifications;
        }

        public static List<PurifierModification> InitialiseFrom(ms_umod_configfile umod, bool includeHidden = true)
        {
            var modifications = new List<PurifierModification>();
            int number = umod.getNumberOfModifications();
            for (int i = 0; i < number; i++)
            {
                ms_umod_modification modification = umod.getModificationByNumber(i);
                ms_umod_composition comp = modification.getDelta();
                // The vector is filled from one unimod entry and may yield several engine
                // modifications, each wrapped with the same composition string.
                ms_modvector vector = new ms_modvector();
                vector.copyFrom(modification, umod);

                int numMods = vector.getNumberOfModifications();
                for (int j = 0; j < numMods; j++)
                {
                    ms_modification msmod = vector.getModificationByNumber(j);
                    // A hidden modification is skipped only when the caller passes includeHidden
                    // as false.
                    if (includeHidden || !msmod.isHidden())
                    {
                        modifications.Add(new PurifierModification(msmod, comp));
                    }

                }
                // These keep the vector, the unimod entry and the composition reachable until
                // every modification taken from them has been wrapped, so the garbage collector
                // cannot reclaim them partway through the loop.
                GC.KeepAlive(vector);
                GC.KeepAlive(modification);
                GC.KeepAlive(comp);
            }
            return modifications;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless: the engine object is disposed at
            // most once per wrapper.
            if (!disposed_)
            {
                Dispose(true);
                disposed_ = true;
            }
        }

        private void Dispose(bool p)
        {
            if (msMod_ != null)
            {
                msMod_.Dispose();
            }
        }
    }
}

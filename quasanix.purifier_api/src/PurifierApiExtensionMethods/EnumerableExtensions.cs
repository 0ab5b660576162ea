using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.resources;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extensions for the IEnumerable
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Median from numbers in an IEnumerable of doubles
        /// </summary>
        public static double Median(this IEnumerable<double> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // The copy is sorted, so the source may be in any order and is enumerated only once.
            var sortedList = source.OrderBy(n => n).ToArray();
            int count = sortedList.Length;
            if (count == 0)
                throw new InvalidOperationException();
            // An even count averages the two middle values: {1, 3, 4, 8} gives (3 + 4) / 2 = 3.5;
            // an odd count takes the middle one, {1, 3, 8} gives 3.
            if (count%2 == 0)
                return (sortedList[count/2 - 1] + sortedList[count/2])/2;

            return sortedList[count/2];
        }

        /// <summary>
        /// Return the IndexOf an element in the IEnunumerable. This is necessary for the Collections that dont implement IList
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> obj, T value)
        {
            return IndexOf(obj, value, null);
        }

        /// <summary>
        /// Return the IndexOf an element in the IEnumerable
        /// This is necessary for the Collections that dont implement IList 
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> obj, T value, IEqualityComparer<T> comparer)
        {
            // Lists use their own IndexOf when no comparer is passed in.
            if (comparer == null && obj is IList<T>)
            {
                return (obj as IList<T>).IndexOf(value);
            }
            comparer = comparer ?? EqualityComparer<T>.Default;
            // Returns the index of the first match only; duplicates after it are not reported.
            var found = obj.Select((a, i) => new { a, i }).FirstOrDefault(x => comparer.Equals(x.a, value));
            return found != null ? found.i : -1;
        }

        /// <summary>
        /// Used for adding the elements of one IEnumerable into the target OC. 
        /// </summary>
        /// <typeparam name="T">Type of OC</typeparam>
        /// <param name="enumerable">Items To add</param>
        /// <param name="target">Collection to add the items to</param>
        public static void CopyTo<T>(this IEnumerable<T> enumerable, System.Collections.ObjectModel.ObservableCollection<T> target)
        {
            // A null source or target does nothing rather than throwing.
            if (enumerable != null && target != null)
            {
                foreach (var item in enumerable)
                {
                    target.Add(item);
                }
            }
        }

        /// <summary>
        /// Finds a modification on a given term
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="modificationName">Name of modification</param>
        /// <param name="residue">Residue</param>
        public static PurifierModification FindModification(this IEnumerable<PurifierModification> mods, string modificationName, char residue)
        {
            if (mods != null)
                return mods.Where(m => m.Title.EqualsIgnoreCase(modificationName)).Where(m => m.ModifiedResidues.Contains(residue)).FirstOrDefault();
            return null;
        }

        /// <summary>
        /// Gets the modifications for a given residue
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="residue">The residue to get modifications for</param>
        /// <param name="position">The position of the modification</param>
        /// <returns>Enumerable of PurifierModification</returns>
        public static IEnumerable<PurifierModification> ForResidue(this IEnumerable<PurifierModification> mods,
                                                                   char residue, MOD_TYPES position = MOD_TYPES.MOD_TYPE_RESIDUE)
        {
            if (mods != null)
            {
                // The query is lazy, so it reflects the modification list at the time it is
                // enumerated, not when this returns.
                var results = mods.Where(m => m.Position == position).Where(m => m.ModifiedResidues.Contains(residue));
                if (results != null)
                    return results;
            }
            return new List<PurifierModification>();
        }

        /// <summary>
        /// Get term modifications
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="type">terminal type</param>
        private static IEnumerable<Tuple<string, PurifierModification>> getTermModifications(this IEnumerable<PurifierModification> mods, MOD_TYPES type, string defaultValue, out Tuple<string, PurifierModification> defaultModification)
        {
            defaultModification = null;
            if (mods != null)
            {
                List<Tuple<string, PurifierModification>> mList =
                    mods.Where(m => m.Position == type)
                        .Select(m => new Tuple<string, PurifierModification>(m.ListTitle, m)).ToList();
                // The default may match any of the three titles, so whichever name form the
                // resource text uses is found.
                var def = mList.Where(m => m.Item2.Title == defaultValue ||
                                           m.Item2.ListTitle == defaultValue ||
                                           m.Item2.DisplayTitle == defaultValue).FirstOrDefault();
                // With no modification matching the default, a placeholder pairing the default
                // text with a null modification is added so a default entry always exists.
                if (def == null)
                {
                    defaultModification = new Tuple<string, PurifierModification>(defaultValue, null);
                    mList.Add(defaultModification);
                }
                else
                {
                    defaultModification = def;
                }

                // Tuple sorting compares Item1 first, so the list is ordered by display text;
                // equal texts fall back to comparing modifications, which must then be comparable.
                mList.Sort();

                return mList;
            }

            // A null modification list returns null, not an empty list, and the default stays
            // null.
            return null;
        }

        /// <summary>
        /// Gets the modifications that can occur on the peptide amino temrinus, returns a matching set of items, and modifications
        /// if that information is available
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="defaultModification">Tuple. Item1 is the display string item, Item2 is the PurifierModification</param>
        /// <returns>Enumerable of terms</returns>
        public static IEnumerable<Tuple<string, PurifierModification>> GetPeptideNTermMods(this IEnumerable<PurifierModification> mods, out Tuple<string, PurifierModification> defaultModification)
        {
            // Peptide and protein N-term lookups share the same default text.
            return mods.getTermModifications(MOD_TYPES.MOD_TYPE_N_TERM, PurifierRes.IDS_DEFAULT_N_TERM, out defaultModification);
        }

        /// <summary>
        /// Gets the modifications that can occur on the peptide carboxyl terminus, returns a matching set of items, and modifications
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="defaultModification">Tuple. Item1 is the display string item, Item2 is the PurifierModification</param>
        /// <returns>Enumerable of terms</returns>
        public static IEnumerable<Tuple<string, PurifierModification>> GetPeptideCTermMods(this IEnumerable<PurifierModification> mods, out Tuple<string, PurifierModification> defaultModification)
        {
            defaultModification = null;
            return mods.getTermModifications(MOD_TYPES.MOD_TYPE_C_TERM, PurifierRes.IDS_DEFAULT_C_TERM, out defaultModification);
        }

        /// <summary>
        /// Gets the modifications that can occur on the protein amino temrinus, returns a matching set of items, and modifications
        /// if that information is available
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="defaultModification">Tuple. Item1 is the display string item, Item2 is the PurifierModification</param>
        /// <returns>Enumerable of terms</returns>
        public static IEnumerable<Tuple<string, PurifierModification>> GetProteinNTermMods(this IEnumerable<PurifierModification> mods, out Tuple<string, PurifierModification> defaultModification)
        {
            defaultModification = null;
            return mods.getTermModifications(MOD_TYPES.MOD_TYPE_N_PROTEIN, PurifierRes.IDS_DEFAULT_N_TERM, out defaultModification);
        }

        /// <summary>
        /// Gets the modifications that can occur on the protein carboxyl terminus, returns a matching set of items, and modifications
        /// if that information is available
        /// </summary>
        /// <param name="mods">Modifications to search.</param>
        /// <param name="defaultModification">Tuple. Item1 is the display string item, Item2 is the PurifierModification</param>
        /// <returns>Enumerable of terms</returns>
        public static IEnumerable<Tuple<string, PurifierModification>> GetProteinCTermMods(this IEnumerable<PurifierModification> mods, out Tuple<string, PurifierModification> defaultModification)
        {
            defaultModification = null;
            return mods.getTermModifications(MOD_TYPES.MOD_TYPE_C_PROTEIN, PurifierRes.IDS_DEFAULT_C_TERM, out defaultModification);
        }
    }
}

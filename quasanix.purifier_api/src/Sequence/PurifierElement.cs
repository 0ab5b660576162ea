/*
 * Builds an enumerable list of chemical elements, each with a full name, a title, a monoisotopic
 * mass and an average mass. The list is filled either from the elements of an ms_umod_configfile
 * or from five fixed entries whose masses come from ms_masses. PurifierElement has one constructor
 * for each of these two sources.
 */
using System.Collections.Generic;
using quasanix.msparser;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Sequence
{
    public class PurifierElement
    {
        public string FullName { get; private set; }

        public string Title { get; private set; }

        public double MonoIsotopicMass { get; private set; }

        public double AverageMass { get; private set; }

        public PurifierElement(ms_umod_element element)
        {
            FullName = element.getFullName();
            Title = element.getTitle();
            MonoIsotopicMass = element.getMonoMass().ToDouble();
            AverageMass = element.getAvgeMass().ToDouble();
        }

        public PurifierElement(string fullName, string title, double monoMass, double aveMass)
        {
            FullName = fullName;
            Title = title;
            MonoIsotopicMass = monoMass;
            AverageMass = aveMass;
        }
    }

    public class PurifierElements : IEnumerable<PurifierElement>
    {
        private List<PurifierElement> elements_;

        public PurifierElements()
        {
            elements_ = new List<PurifierElement>();
        }

        /// <summary>
        /// Appends, without clearing, one entry per element in index order. Calling this and the
        /// ms_masses overload, or either one twice, leaves duplicates.
        /// </summary>
        public void InitFrom(ms_umod_configfile umod)
        {
            for (var i = 0; i < umod.getNumberOfElements(); i++)
            {
                elements_.Add(new PurifierElement(umod.getElementByNumber(i)));
            }
        }

        /// <summary>
        /// Appends hydrogen, carbon, nitrogen, oxygen and the electron with their symbols as
        /// titles. It does not clear earlier entries.
        /// </summary>
        public void InitFrom(ms_masses masses)
        {
            elements_.Add(new PurifierElement("Hydrogen", "H", masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO), masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_AVE)));
            elements_.Add(new PurifierElement("Carbon", "C", masses.getCarbonMass(MASS_TYPE.MASS_TYPE_MONO), masses.getCarbonMass(MASS_TYPE.MASS_TYPE_AVE)));
            elements_.Add(new PurifierElement("Nitrogen", "N", masses.getNitrogenMass(MASS_TYPE.MASS_TYPE_MONO), masses.getNitrogenMass(MASS_TYPE.MASS_TYPE_AVE)));
            elements_.Add(new PurifierElement("Oxygen", "O", masses.getOxygenMass(MASS_TYPE.MASS_TYPE_MONO), masses.getOxygenMass(MASS_TYPE.MASS_TYPE_AVE)));
            // getElectronMass takes no mass type, so the same value fills both masses and the
            // title is empty.
            elements_.Add(new PurifierElement("Electron", "", masses.getElectronMass(), masses.getElectronMass()));
        }

        public IEnumerator<PurifierElement> GetEnumerator()
        {
            return elements_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return elements_.GetEnumerator();
        }
    }
}

/*
 * Keeps one visibility flag per quantitation table column in Columns, indexed by the integer value
 * of QuantTableColumns_e. The starting flags come from a comma-separated settings string. ParseXML
 * rebuilds the flags from QuantTableColumn elements, and ToXML writes one such element per flag.
 * Both loading paths pad the list with visible entries up to the value GetMaxValue returns.
 * SetColumnVisibility is the only method that raises PropertyChanged, under the name Columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// holds the Quantitation Table column visibilites for save/restore to user defaults
    /// </summary>
    public class QuantitationTableOptions : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The primary members run from 0 to 21 in declaration order and serve as list indexes; for
        /// example, SCORE and colProtScore both give 2.
        /// </summary>
        public enum QuantTableColumns_e
        {
            colProtAccession, colProtMass, colProtScore, colProtRatio, colProtSDgeo, colProtNum, colProtDescription,
            colMatchSequence, colMatchZ, colMatchX, colMatchStdErr, colMatchFraction, colMatchIntensity, colMatchCorrelation, colMatchModification,
            colPepQuery, colPepRank, colPepMrCalc, colPepObserved, colPepDelta, colPepScore, colPepComponent,
            // The desktop program's names for the same columns (aliases: they add no index).
            PROTEIN_NUM = colProtNum, NUM = colProtNum, DESCRIPTION = colProtDescription, MASS = colProtMass, SCORE = colProtScore,
            STDERR = colMatchStdErr, StdDev = colMatchStdErr, FRACTION = colMatchFraction, FWHM = colMatchFraction,
            INTENSITY = colMatchIntensity, Intensity = colMatchIntensity, CORRELATION = colMatchCorrelation, Correlation = colMatchCorrelation,
            MODIFICATIONS = colMatchModification, Modifications = colMatchModification,
            RANK = colPepRank, Rank = colPepRank, MR_CALCULATED = colPepMrCalc, MrCalc = colPepMrCalc, MR_EXPERIMENTAL = colPepObserved, MOverZ = colPepObserved,
            DELTA = colPepDelta, DeltaScore = colPepDelta, PEPTIDE_SCORE = colPepScore, IonScore = colPepScore, COMPONENT = colPepComponent, Component = colPepComponent
        }

        /// <summary>
        /// Position i holds the flag for enum value i; a list longer than the enum is kept and
        /// written out as it is.
        /// </summary>
        public List<bool> Columns { get; set; }

        public QuantitationTableOptions()
        {
            this.Columns = new List<bool>();
            string colstring = PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.QuantTable_Columns);
            if (!colstring.IsNullOrWhiteSpace())
            {
                // Items are taken in order, so with a two-item setting, columns 0 and 1 come from
                // settings and every later column is padded as visible.
                foreach (string item in colstring.SplitCSV().ToArray())
                {
                    this.Columns.Add(item.ToBool());
                }
            }
            // Padding stops once Count is greater than GetMaxValue's result, so every index from 0
            // up to that value is present.
            while (this.Columns.Count <= QuantitationTableOptions.QuantTableColumns_e.colMatchCorrelation.GetMaxValue())
                this.Columns.Add(true);
        }

        /// <summary>
        /// sets whether a QuantifiedPeptide column is displayed in the table
        /// </summary>
        /// <param name="column">the QuantifiedPeptide column</param>
        /// <param name="visible">true to display; false to hide</param>
        public void SetColumnVisibility(QuantTableColumns_e column, bool visible)
        {
            // An alias indexes the same slot as its primary name, and the event fires only when
            // the flag actually changes.
            if (this.Columns[(int)column] != visible)
            {
                this.Columns[(int)column] = visible;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Columns"));
            }
        }

        /// <summary>
        /// gets whether a QuantifiedPeptide column is visible
        /// </summary>
        /// <param name="column">The QuantifiedPeptide column with which the visibility is associated</param>
        /// <returns></returns>
        public bool IsColumnVisible(QuantTableColumns_e column)
        {
            // The List indexer throws ArgumentOutOfRangeException unless the enum value is below
            // Columns.Count.
            return this.Columns[(int)column];
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// preferences must not be null. col holds the list index, so ParseXML can put each flag
        /// back into its own slot.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            System.Xml.XmlElement el_quanttable_tab = doc.CreateElement("quantTableTab", PurifierServerAPI.DISTILLER_PREFERENCES_NS);
            preferences.AppendChild(el_quanttable_tab);

            // colum visisbilities
            for(int i = 0; i < this.Columns.Count; i++)
            {
                XmlElement quantTableColumn = doc.CreateElement("QuantTableColumn", PurifierServerAPI.DISTILLER_PREFERENCES_NS);
                el_quanttable_tab.AppendChild(quantTableColumn);
                quantTableColumn.SetAttribute("col", i.ToString());
                quantTableColumn.SetAttribute("show", this.Columns[i].ToOneOrZero());
            }
        }

        internal void ParseXML(string xml)
        {
            // Cleared first, so an empty xml string leaves only the padded all-visible list.
            this.Columns.Clear();
            if (!String.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // maxCol starts at 0, so xml without any QuantTableColumn elements still gives
                    // one visible entry before padding; negative col values are stored but never
                    // reached by the loop below.
                    int maxCol = 0;
                    Dictionary<int, bool> visByCol = new Dictionary<int, bool>();
                    while (reader.ReadToFollowing("QuantTableColumn"))
                    {
                        int col = reader.GetAttribute("col").ToInt();
                        if (col > maxCol) maxCol = col;
                        // If a col value repeats, the last show value read wins.
                        visByCol[col] = reader.GetAttribute("show").ToBool();
                    }
                    // Gaps become visible: elements that hide col 0 and col 3 produce hidden,
                    // visible, visible, hidden.
                    for (int i = 0; i <= maxCol; i++)
                    {
                        if (visByCol.ContainsKey(i))
                            this.Columns.Add(visByCol[i]);
                        else
                            this.Columns.Add(true);
                    }
                }
            }
            // The same padding as in the constructor. ParseXML itself raises no PropertyChanged.
            while (this.Columns.Count <= QuantitationTableOptions.QuantTableColumns_e.colMatchCorrelation.GetMaxValue())
                this.Columns.Add(true);
        }
    }
}

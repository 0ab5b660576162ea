/*
 * Extends the base MS/MS fragmentation with display settings: N- and C-terminal colours, a
 * mass-mark layout, a label and a tooltip. The colours come either from a saved fragment or from
 * the preferences through ApplyPreferences, and Calculate stamps them onto each result. Peptide
 * access reports exceptions to the application instead of passing them on.
 */
using System;
using quasanix.purifier_api.Fragment;
using quasanix.msparser;
using mdroapi;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Peptide;

namespace quasanix.purifier.gui.Lib
{
    public class GUIMSMSFragmentation : MSMSFragmentation
    {
        /// <summary>
        /// Stays null until ApplyPreferences assigns it, and MMLayout returns it unchanged.
        /// </summary>
        private MassMarkLayout mmLayout_;

        /// <summary>
        /// Colours (COLORREF) of the N- and C-terminal ion series.
        /// </summary>
        public int NTermColour { get; set; }
        public int CTermColour { get; set; }

        /// <summary>
        /// The preferences the fragmentation was made with.
        /// </summary>
        public DistillerData2 Preferences { get { return preferences_; } }

        /// <summary>
        /// The search the fragmentation was made for (null when made from a saved fragment).
        /// </summary>
        public Search Search { get; private set; }

        public override MassMarkLayout MMLayout
        {
            get { return mmLayout_; }
        }

        public Nullable<double> MrCalc
        {
            get
            {
                // Gives null rather than a mass when no peptide has been set.
                if (peptide_ != null)
                {
                    return peptide_.getMrCalc();
                }
                return null;

            }
        }


        public override IPurifierPeptide Peptide
        {
            get
            {
                try
                {
                    // Any exception from the base getter is reported under ModuleBSUR and null is
                    // returned, so callers must handle a null peptide.
                    return base.Peptide;
                }
                catch (Exception ex)
                {
                    PurifierGUISettings.PurifierApplication.ReportException(ex,
                                                                            ms_loggingmonitor.Source_e.ModuleBSUR);
                    return null;
                }

            }
            set
            {
                try
                {
                    // A failing assignment is reported and swallowed, so the caller is not told
                    // that the peptide was not set.
                    base.Peptide = value;
                }
                catch (Exception ex)
                {
                    PurifierGUISettings.PurifierApplication.ReportException(ex,
                                                                            ms_loggingmonitor.Source_e.ModuleBSUR);
                }
            }
        }

        public GUIMSMSFragmentation(Search search)
            : base(search)
        {
            Search = search;
        }

        /// <summary>
        /// Takes the colours from the saved fragment; Search stays null on this path.
        /// </summary>
        public GUIMSMSFragmentation(FragmentT svdFrag, DistillerData2 prefs)
            : base(svdFrag, prefs)
        {
            this.NTermColour = svdFrag.NTermClr;
            this.CTermColour = svdFrag.CTermClr;
        }

        public override FragmentationGlue Calculate(IPeakList2 peaks)
        {
            // The colours are set after the base calculation, so the returned glue carries this
            // object's current colours.
            FragmentationGlue frag =  base.Calculate(peaks);
            frag.NTermColour = this.NTermColour;
            frag.CTermColour = this.CTermColour;
            return frag;
        }
        public override void ApplyPreferences()
        {
            this.CTermColour = this.Preferences.FragmentationPrefs.ClrCTerm;
            this.NTermColour =this.Preferences.FragmentationPrefs.ClrNTerm;
            // Builds a separate layout object, which must exist before the next line fills it
            // through MMLayout.
            this.mmLayout_ = new MassMarkLayout();;
            this.MMLayout.CopyFrom( this.Preferences.FragmentationPrefs.MMLayout);
            this.Label = Preferences.FragmentationPrefs.Label;
            this.ToolTip = Preferences.FragmentationPrefs.Tooltip;
          
        }



    }
}

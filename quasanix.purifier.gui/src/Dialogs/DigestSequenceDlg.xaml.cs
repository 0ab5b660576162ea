/*
 * Edits a working DigestT through a three-page wizard: the protein sequence page, the search
 * preferences page, and a page for terminal modifications. The Digest, MascotServer and Document
 * setters each call msInitialise, which does nothing until all three are set. At that point it
 * hands them to the sequence editor and preferences panel, refills the four terminal-modification
 * lists, and picks their selections. The Next and Finish handlers write the selections and name
 * back into Digest. Finish also adds the chosen modifications to the search options and sets
 * DialogResult only when the sequence is not blank.
 */
using DevExpress.Xpf.Controls;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace quasanix.purifier.gui.Dialogs
{
   public partial class DigestSequenceDlg : Window, System.ComponentModel.INotifyPropertyChanged
   {
      /// <summary>
      /// Holds a new DigestT built from the value given to the Digest setter, not that object
      /// itself, so callers must read the edited result back from Digest.
      /// </summary>
      private DigestT digest_;
      private MascotServer server_;

      /// <summary>
      /// Header and title texts come straight from the resource strings on each read.
      /// </summary>
      public String DigestTitle { get { return Purifier.IDS_DIGEST; } }
      public String SequenceHeader { get { return Purifier.IDS_SEQUENCE; } }
      public String ProteinChemistryHeader { get { return Purifier.IDS_PROTEIN_CHEMISTRY; } }

      GUIProjectDocument document_;

      /// <summary>
      /// Loaded from Digest.Name at the end of msInitialise and copied back to Digest.Name in both
      /// the Next and Finish handlers.
      /// </summary>
      String digestTitle_;
      public String DigestName
      {
         get { return digestTitle_; }
         set { if (digestTitle_ != value) { digestTitle_ = value; raisePropertyChanged("DigestName"); } }
      }

      public String PeptideNTermHeader { get { return Purifier.IDS_PEPTIDE_N_TERM; } }
      public String PeptideCTermHeader { get { return Purifier.IDS_PEPTIDE_C_TERM; } }
      public String ProteinNTermHeader { get { return Purifier.IDS_PROTEIN_N_TERM; } }
      public String ProteinCTermHeader { get { return Purifier.IDS_PROTEIN_C_TERM; } }
      ObservableCollection<Tuple<String, PurifierModification>> peptideNTermMods_;
      /// <summary>
      /// Created on first read and then kept; msInitialise clears and refills this same instance,
      /// so a bound combo box keeps its item source.
      /// </summary>
      public ObservableCollection<Tuple<String, PurifierModification>> PeptideNTermMods
      {
         get
         {
            // lazy load comboitem - only when showing this page for first
            if(peptideNTermMods_==null)
            {
               peptideNTermMods_ = new ObservableCollection<Tuple<String, PurifierModification>>();
            }
            return peptideNTermMods_;
         }
      }
      Tuple<String, PurifierModification> peptideNTermMod_;
      /// <summary>
      /// Tuple does not overload !=, so this compares references; selecting an equal but distinct
      /// tuple still raises the change.
      /// </summary>
      public Tuple<String, PurifierModification> SelectedPeptideNTermMod
      {
         get { return peptideNTermMod_; }
         set { if (peptideNTermMod_ != value) { peptideNTermMod_ = value; raisePropertyChanged("SelectedPeptideNTermMod"); } }
      }

      ObservableCollection<Tuple<String, PurifierModification>> peptideCTermMods_;
      public ObservableCollection<Tuple<String, PurifierModification>> PeptideCTermMods
      {
         get
         {
            // lazy load comboitem - only when showing this page for first
            if(peptideCTermMods_==null)
            {
               peptideCTermMods_ = new ObservableCollection<Tuple<String, PurifierModification>>();
            }
            return peptideCTermMods_;
         }
      }
      Tuple<String, PurifierModification> peptideCTermMod_;
      public Tuple<String, PurifierModification> SelectedPeptideCTermMod
      {
         get { return peptideCTermMod_; }
         set { if (peptideCTermMod_ != value) { peptideCTermMod_ = value; raisePropertyChanged("SelectedPeptideCTermMod"); } }
      }

      ObservableCollection<Tuple<String, PurifierModification>> proteinNTermMods_;
      public ObservableCollection<Tuple<String, PurifierModification>> ProteinNTermMods
      {
         get
         {
            // lazy load comboitem - only when showing this page for first
            if(proteinNTermMods_==null)
            {
               proteinNTermMods_ = new ObservableCollection<Tuple<String, PurifierModification>>();
            }
            return proteinNTermMods_;
         }
      }
      Tuple<String, PurifierModification> proteinNTermMod_;
      public Tuple<String, PurifierModification> SelectedProteinNTermMod
      {
         get { return proteinNTermMod_; }
         set { if (proteinNTermMod_ != value) { proteinNTermMod_ = value; raisePropertyChanged("SelectedProteinNTermMod"); } }
      }

      ObservableCollection<Tuple<String, PurifierModification>> proteinCTermMods_;
      public ObservableCollection<Tuple<String, PurifierModification>> ProteinCTermMods
      {
         get
         {
            // lazy load comboitem - only when showing this page for first
            if (proteinCTermMods_ == null)
            {
               proteinCTermMods_ = new ObservableCollection<Tuple<String, PurifierModification>>();
            }
            return proteinCTermMods_;
         }
      }
      Tuple<String, PurifierModification> proteinCTermMod_;
      public Tuple<String, PurifierModification> SelectedProteinCTermMod
      {
         get { return proteinCTermMod_; }
         set { if (proteinCTermMod_ != value) { proteinCTermMod_ = value; raisePropertyChanged("SelectedProteinCTermMod"); } }
      }

      /// <summary>
      /// Unlike the other bound properties, this setter raises no PropertyChanged; assigning null
      /// stores null and makes msInitialise skip its work.
      /// </summary>
      public DigestT Digest
      {
         get { return digest_; }
         set
         {
            if (digest_ != value)
            {
               if (value != null)
               {
                  digest_ =  new DigestT(value);
               }
               else
               {
                  digest_ = null;
               }
               msInitialise();
            }
         }
      }

      /// <summary>
      /// Changing the server re-runs msInitialise, which resets all four selections from the
      /// digest's saved titles.
      /// </summary>
      public quasanix.purifier_api.distillerdata.MascotServer MascotServer
      {
         get { return server_; }
         set { if (server_ != value) { server_ = value; msInitialise(); raisePropertyChanged("MascotServer"); } }
      }

      /// <summary>
      /// Internal, so only code in this assembly can supply the project document that completes the
      /// three inputs msInitialise waits for.
      /// </summary>
      internal GUIProjectDocument Document
      {
         get { return document_; }
         set { if (document_ != value) { document_ = value; msInitialise(); } }
      }


      public DigestSequenceDlg()
      {
         InitializeComponent();
      }

      /// <summary>
      /// initialise after all parameters are sorted
      /// </summary>
      void msInitialise(DistillerData2 preferences = null)
      {
         // The three properties may be set in any order; only the call that completes the set does
         // the work, and any later change repeats it, discarding earlier selection edits.
         if (preferences == null && Digest != null && MascotServer != null && Document != null)
         {
            // page1
            sequenceEditor_.MascotServer = MascotServer;
            sequenceEditor_.Digest = Digest;
            sequenceEditor_.Document = Document;

            // page 2
            prefsPanel_.MSInitialise(Digest, MascotServer);

            // page 3
            // setup N term mods
            var purifierMods = sequenceEditor_.Modifications;
            Tuple<String, PurifierModification> default_;
            // Each Get...Mods call returns the entries for one terminus and reports that list's
            // own default through the out parameter.
            var pepNTermMods = purifierMods.GetPeptideNTermMods(out default_);
            // Clearing and copying into the existing collection, rather than replacing it, keeps
            // the bound list current.
            PeptideNTermMods.Clear();
            pepNTermMods.CopyTo(PeptideNTermMods);
            // A saved title on the digest wins over the list's own default; if that title matches
            // no entry the list's default is selected.
            SelectedPeptideNTermMod = getDefault(PeptideNTermMods, default_, Digest.Protein.PepNTerm);

            Tuple<String, PurifierModification> default0_;
            var pepCTermMods = purifierMods.GetPeptideCTermMods(out default0_);
            PeptideCTermMods.Clear();
            pepCTermMods.CopyTo(PeptideCTermMods);
            // Each list is paired with its digest field: peptide C-terminus with PepCTerm, protein
            // N-terminus with NTerm, protein C-terminus with CTerm.
            SelectedPeptideCTermMod = getDefault(PeptideCTermMods, default0_, Digest.Protein.PepCTerm);

            Tuple<String, PurifierModification> default1_;
            var protNTermMods = purifierMods.GetProteinNTermMods(out default1_);
            ProteinNTermMods.Clear();
            protNTermMods.CopyTo(ProteinNTermMods);
            SelectedProteinNTermMod = getDefault(ProteinNTermMods, default1_, Digest.Protein.NTerm);

            Tuple<String, PurifierModification> default2_;
            var protCTermMods = purifierMods.GetProteinCTermMods(out default2_);
            ProteinCTermMods.Clear();
            protCTermMods.CopyTo(ProteinCTermMods);
            SelectedProteinCTermMod = getDefault(ProteinCTermMods, default2_, Digest.Protein.CTerm);

            // For example, a digest with a blank PepNTerm selects the peptide N-term list's own
            // default.
            DigestName = Digest.Name;
         }
      }

      /// <summary>
      /// Blank defaultModName returns defaultDefault. Otherwise returns the first entry whose
      /// Title, ListTitle or DisplayTitle equals the name, or defaultDefault. Entries with a null Item2 never
      /// match here.
      /// </summary>
      Tuple<String, PurifierModification> getDefault(IEnumerable<Tuple<String,PurifierModification>> source, Tuple<String, PurifierModification> defaultDefault, String defaultModName)
      {
         // FirstOrDefault yields null when no entry matches, and the ?? then falls back to
         // defaultDefault; for a name "X", an entry whose DisplayTitle is "X" is returned even if
         // its Title differs.
         return defaultModName.IsNullOrWhiteSpace() ? defaultDefault :  (source.Where(m => m.Item2 != null && (m.Item2.Title == defaultModName || m.Item2.ListTitle == defaultModName || m.Item2.DisplayTitle == defaultModName)).FirstOrDefault() ?? defaultDefault);
      }

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// With no subscribers the event is null and nothing is raised.
      /// </summary>
      private void raisePropertyChanged(String property)
      {   
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
         }
      }


      #region DIGEST WIZARD EVENTS
      /// <summary>
      /// Setting e.Cancel keeps the wizard on the current page.
      /// </summary>
      private void digestWizard__Next(object sender, System.ComponentModel.CancelEventArgs e)
      {
         try
         {
            // Runs before the checks below, which read Digest.Protein.Sequence and expect the
            // editor's changes to be in Digest.
            sequenceEditor_.UpdateDigest();
            // An entry whose Item2 is null stores an empty string. These lines need all four
            // selections to be non-null; a null selection throws and the page
            // change is cancelled.
            Digest.Protein.NTerm = SelectedProteinNTermMod.Item2 != null ? SelectedProteinNTermMod.Item2.Title : String.Empty;
            Digest.Protein.CTerm = SelectedProteinCTermMod.Item2 != null ? SelectedProteinCTermMod.Item2.Title : String.Empty;
            Digest.Protein.PepNTerm = SelectedPeptideNTermMod.Item2 != null ? SelectedPeptideNTermMod.Item2.Title : String.Empty;
            Digest.Protein.PepCTerm = SelectedPeptideCTermMod.Item2 != null ? SelectedPeptideCTermMod.Item2.Title : String.Empty;

            // The name and terminal titles are stored even when the page change is then cancelled
            // for a blank sequence.
            Digest.Name = DigestName;
            if(Digest.Protein.Sequence.IsNullOrWhiteSpace())
            {
               PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_ENTER_VALID_PROTEIN_SEQUENCE);
               e.Cancel = true;
            }
         }
         catch (Exception ex)
         {
            // Any failure while copying values back is reported and keeps the wizard on its page
            // instead of propagating.
            PurifierGUISettings.PurifierApplication.ReportException(ex);
            e.Cancel = true;
         }
      }

      /// <summary>
      /// Repeats the Next handler's copying, then pulls in the preferences page and registers each
      /// chosen terminal modification before accepting.
      /// </summary>
      private void digestWizard__Finish(object sender, System.ComponentModel.CancelEventArgs e)
      {
         try
         {
            sequenceEditor_.UpdateDigest();
            // As in the Next handler, each of the four selections must be non-null or this throws
            // and the finish is cancelled.
            Digest.Protein.NTerm = SelectedProteinNTermMod.Item2 != null ? SelectedProteinNTermMod.Item2.Title : String.Empty;
            Digest.Protein.CTerm = SelectedProteinCTermMod.Item2 != null ? SelectedProteinCTermMod.Item2.Title : String.Empty;
            Digest.Protein.PepNTerm = SelectedPeptideNTermMod.Item2 != null ? SelectedPeptideNTermMod.Item2.Title : String.Empty;
            Digest.Protein.PepCTerm = SelectedPeptideCTermMod.Item2 != null ? SelectedPeptideCTermMod.Item2.Title : String.Empty;

            // update preferences
            prefsPanel_.UpdateDigest();

            // to support variable digest name need to add mods to search option
            if (!Digest.Protein.NTerm.IsNullOrWhiteSpace()) { Digest.SearchOptions.AddModification(Digest.Protein.NTerm, true); }
            // Blank titles, which are the empty strings stored for entries with a null Item2, are
            // skipped, so only real selections reach AddModification.
            if (!Digest.Protein.CTerm.IsNullOrWhiteSpace()) { Digest.SearchOptions.AddModification(Digest.Protein.CTerm, true); }
            if (!Digest.Protein.PepNTerm.IsNullOrWhiteSpace()) { Digest.SearchOptions.AddModification(Digest.Protein.PepNTerm, true); }
            if (!Digest.Protein.PepCTerm.IsNullOrWhiteSpace()) { Digest.SearchOptions.AddModification(Digest.Protein.PepCTerm, true); }
            Digest.Name = DigestName;

            // All updates above are already applied to Digest, so a finish cancelled here still
            // leaves them in the working copy.
            if (Digest.Protein.Sequence.IsNullOrWhiteSpace())
            {
               PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_ENTER_VALID_PROTEIN_SEQUENCE);
               e.Cancel = true;
            }
            else
            {
               // Setting DialogResult on a window opened with ShowDialog closes it and returns
               // true to the caller.
               DialogResult = true;
            }

         }
         catch (Exception ex)
         {
            // Exceptions cancel the finish, so DialogResult stays unset and the dialog remains
            // open.
            PurifierGUISettings.PurifierApplication.ReportException(ex);
            e.Cancel = true;
         }
      }
      #endregion

   }
}

/*
 * Lays out a sequence in a WPF paragraph as one ResidueRun per letter, grouped in blocks of ten,
 * and highlights the residue under the mouse. RefreshSequenceFormatting rebuilds the inlines and
 * fills residues_. GetSelectedResidue and the Update methods read that list, so they need a
 * refresh first. The Update methods copy the letters, 1-based modification positions and
 * neutral-loss indices into peptide and protein objects, or only the distinct modification titles
 * into fragment and digest search options.
 */
namespace quasanix.purifier.gui.Dialogs
{
	#region Using Directives

	using quasanix.purifier_api;
	using quasanix.purifier_api.distillerdata;
	using quasanix.purifier_api.Protein;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;

	#endregion

	public class SequenceParagraph : Paragraph
	{

		#region Private Fields

		/// <summary>
		/// Number of residues per block; a space Run goes between blocks.
		/// </summary>
		private int ChunkSize = 10;
		/// <summary>
		/// Null until RefreshSequenceFormatting runs.
		/// </summary>
		private List<ResidueRun> residues_;
		/// <summary>
		/// Residue highlighted last, cached so repeated moves over it return early.
		/// </summary>
		private ResidueRun over_;
		private SequenceEditor sequenceEditor_;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SequenceParagraph" /> class.
		/// </summary>
		/// <param name="editor">The editor.</param>
		public SequenceParagraph(SequenceEditor editor)
		{
			MouseMove += new MouseEventHandler(sequenceParagraph_MouseMove);
			sequenceEditor_ = editor;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the selected residue.
		/// </summary>
		/// <returns></returns>
		public ResidueRun GetSelectedResidue()
		{
			// Throws if RefreshSequenceFormatting has not yet set residues_.
			return residues_.Where(r => r.IsMouseOver).FirstOrDefault();
		}

		#endregion

		#region Private Methods

		private void sequenceParagraph_MouseMove(object sender, MouseEventArgs e)
		{
			if (over_ != null && over_.IsMouseOver) return;
			over_ = null;
			if (residues_ != null)
			{
				// The first residue with a background is treated as the current highlight.
				var former = residues_.Where(r => r.Background != null).FirstOrDefault();

				if (former != null && former.IsMouseOver)
				{
					over_ = former;
					return;
				}

				// The mouse has left the old highlight, so it is cleared before the new one is
				// chosen.
				if (former != null)
				{
					former.Background = null;
				}

				var curr = residues_.Where(r => r.IsMouseOver).FirstOrDefault();
				if (curr != null)
				{
					over_ = curr;
					if (curr.Background != null) return;
					curr.Background = Brushes.LightGray;
				}

			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Refreshes the sequence formatting.
		/// </summary>
		internal void RefreshSequenceFormatting()
		{
			// Mouse tracking is off while inlines are replaced and is restored in finally even if
			// the rebuild throws.
			MouseMove -= new MouseEventHandler(sequenceParagraph_MouseMove);
			try
			{

				var residues = new List<ResidueRun>();
				foreach (var inline in this.Inlines)
				{
					if (inline is ResidueRun)
					{
						var residueRun = inline as ResidueRun;
						if (!string.IsNullOrWhiteSpace(residueRun.Text))
						{
							// A one-letter ResidueRun is kept as is, so its modification survives
							// the rebuild.
							if (residueRun.Text.Length == 1)
							{
								residues.Add(inline as ResidueRun);
							}
							else
							{
								// Longer runs, such as pasted text, are split into new ResidueRuns
								// that carry no modification.
								foreach (var ch in residueRun.Text)
								{
									residues.Add(new ResidueRun(ch + string.Empty, sequenceEditor_));
								}
							}
						}
					}
					else if (inline is Run)
					{
						var curr = inline as Run;
						// Whitespace runs, including the block-separating spaces added below, are
						// dropped; inlines of any other type are lost at Clear.
						if (!string.IsNullOrWhiteSpace(curr.Text))
						{
							if (curr.Text.Length == 1)
							{
								residues.Add(new ResidueRun(curr.Text, sequenceEditor_));
							}
							else
							{
								foreach (var ch in curr.Text)
								{
									residues.Add(new ResidueRun(ch + string.Empty, sequenceEditor_));
								}
							}
						}
					}
				}

				this.Inlines.Clear();

				for (int i = 0; i < residues.Count; i++)
				{
					// Skips i = 0 and puts a space before index 10, 20 and so on: 25 letters give
					// 10 + space + 10 + space + 5.
					if (i >= ChunkSize && i % ChunkSize == 0)
					{
						this.Inlines.Add(new Run(" "));
					}

					this.Inlines.Add(residues[i]);

				}
				residues_ = residues;
			}
			finally
			{
				MouseMove += new MouseEventHandler(sequenceParagraph_MouseMove);
			}
		}

		/// <summary>
		/// Updates the peptide.
		/// </summary>
		/// <param name="peptide">The peptide.</param>
		internal void UpdatePeptide(PeptideT peptide)
		{
			if (peptide != null)
			{
				// The map is rebuilt from scratch, so modifications removed in the editor
				// disappear.
				peptide.ModMap.Clear(); //clearing all modification

				var seqBuilder = new StringBuilder(); //building original sequenec
                var neutralLossBuilder = new StringBuilder();

                // For "ACDE" with C modified at loss index 2, this gives Sequence "ACDE", position
                // 2 mapped to the title and NeutralLosses "0200".
                for (int i = 1; i <= residues_.Count; i++)
				{ //because modification positions are 1 based
					var curr = residues_[i - 1];
					if (curr.IsModified)
					{
                        peptide.ModMap.AddModification(i, curr.VariableModification.Title);
                        // Append writes the index in decimal, so an index of 10 or more takes two
                        // characters.
                        neutralLossBuilder.Append(curr.NeutralLossIndex);
                    }
                    else
                    {
                        neutralLossBuilder.Append(0);
                    }
                    seqBuilder.Append(curr.Residue);
				}

				peptide.Sequence = seqBuilder.ToString(); //updating the sequence
                peptide.NeutralLosses = neutralLossBuilder.ToString();
			}
		}

		/// <summary>
		/// Updates the protein t.
		/// </summary>
		/// <param name="protein">The protein.</param>
		internal void UpdateProteinT(ProteinT protein)
		{
			if (protein != null)
			{
				// Same walk as UpdatePeptide, without neutral losses.
				protein.ModMap.Clear(); //clearing all modification

				var seqBuilder = new StringBuilder(); //building original sequenec

				for (int i = 1; i <= residues_.Count; i++)
				{ //because modification positions are 1 based
					var curr = residues_[i - 1];
					if (curr.IsModified)
					{
						protein.ModMap.AddModification(i, curr.VariableModification.Title);
					}
					seqBuilder.Append(curr.Residue);
				}

				protein.Sequence = seqBuilder.ToString(); //updating the sequence
			}
		}

		/// <summary>
		/// Updates the fragment t.
		/// </summary>
		/// <param name="fragment">The fragment.</param>
		internal void UpdateFragmentT(FragmentT fragment)
		{
			if (fragment != null)
			{
				fragment.SearchOptions.ClearVariableModifications(); //clearing all modification

				// The set keeps each title once, however many residues carry it; positions are not
				// kept.
				var modifications = new HashSet<string>();

				for (int i = 1; i <= residues_.Count; i++)
				{ //because modification positions are 1 based
					var curr = residues_[i - 1];
					if (curr.IsModified)
					{
						modifications.Add(curr.VariableModification.Title);
					}
				}
				foreach (var item in modifications)
				{
					fragment.SearchOptions.AddModification(item, false);
				}
			
			}
		}

		/// <summary>
		/// Updates the digest t.
		/// </summary>
		/// <param name="digest">The digest.</param>
		internal void UpdateDigestT(DigestT digest)
		{
			if (digest != null)
			{
				// Same as UpdateFragmentT, applied to the digest's search options.
				digest.SearchOptions.ClearVariableModifications(); //clearing all modification

				var modifications = new HashSet<string>();

				for (int i = 1; i <= residues_.Count; i++)
				{ //because modification positions are 1 based
					var curr = residues_[i - 1];
					if (curr.IsModified)
					{
						modifications.Add(curr.VariableModification.Title);
					}
				}
				foreach (var item in modifications)
				{
					digest.SearchOptions.AddModification(item, false);
				}

			}
		}

		#endregion
	}
}

/*
 * Shows one sequence letter in the editor as a WPF Run that can carry a variable modification and
 * a neutral-loss index. Assigning VariableModification switches the foreground between the
 * editor's plain and modified residue colours and rebuilds the tooltip from the modification's
 * display title, while NeutralLossIndex rewrites an existing tooltip. Context-menu handlers
 * (Modification_Selected, RemoveModification) drive these properties. SequenceParagraph reads
 * IsModified, Residue, VariableModification and NeutralLossIndex back when writing the sequence
 * into data objects.
 */
namespace quasanix.purifier.gui.Dialogs
{
    #region Using Directives

    using quasanix.purifier.gui.resources;
    using quasanix.purifier_api;
    using System;
    using System.Windows;
    using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;

	#endregion

	public class ResidueRun : Run
	{
		#region Private Fields

		/// <summary>
		/// Null means the residue is unmodified; IsModified, the colour and the tooltip all follow
		/// this field.
		/// </summary>
		private PurifierModification variableMod_;
		/// <summary>
		/// The constructors read ResidueColour from it at once, so a null editor fails there.
		/// </summary>
		private SequenceEditor editor_;
        /// <summary>
        /// Index passed to GetNeutralLoss; it stays 0 unless a menu selection sets it.
        /// </summary>
        private int neutralLossIndex_;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the index of the neutral loss.
        /// </summary>
        /// <value>
        /// The index of the neutral loss.
        /// </value>
        public int NeutralLossIndex
        {
            get { return neutralLossIndex_; }
            set
            {
                if(neutralLossIndex_ != value)
                {
                    neutralLossIndex_ = value;
                    // Only an existing tooltip is rewritten; with no tooltip or no modification
                    // the index is just stored and used by the next VariableModification
                    // assignment.
                    if(this.ToolTip != null && VariableModification != null)
                    {
                        var tt = this.ToolTip as ToolTip;
                        string text;
                        // The loss is shown only when there is more than one neutral loss and the
                        // chosen one is non-null and nonzero, cast to int, so 97.9 appears as
                        // "(97)".
                        if(VariableModification.NeutralLosses.Count > 1 && (VariableModification.GetNeutralLoss(NeutralLossIndex).HasValue ? VariableModification.GetNeutralLoss(NeutralLossIndex).Value != 0.0 : false))
                        {
                            text = $"{string.Format(Purifier.IDS_TT_MODIFIED_RESIDUE, variableMod_.DisplayTitle)} ({(int)VariableModification.GetNeutralLoss(NeutralLossIndex).Value})";
                        }
                        else
                        {
                            text = string.Format(Purifier.IDS_TT_MODIFIED_RESIDUE, variableMod_.DisplayTitle);
                        }
                        
                        tt.Content = text;
                    }
                }
            }
        }

		/// <summary>
		/// Gets or sets the variable modification.
		/// </summary>
		/// <value>
		/// The variable modification.
		/// </value>
		public PurifierModification VariableModification
		{
			get
			{
				return variableMod_;
			}
			set
			{
				if (variableMod_ != value)
				{
					variableMod_ = value;
					if (variableMod_ != null) //setting the variable modification
					{

                        Foreground = new SolidColorBrush(editor_.ModifiedResidueColour);
                        // The old tooltip is closed and detached first, so the one built below
                        // with the new title replaces it.
                        if (ToolTip != null)
                        {
                            if ((ToolTip as ToolTip).IsOpen)
                            {
                                (ToolTip as ToolTip).IsOpen = false;
                            }
                            ToolTip = null;
                        }

                        // Same display rule as the NeutralLossIndex setter, applied to a newly
                        // built tooltip.
                        if (VariableModification.NeutralLosses.Count > 1)
                        {
                            if (VariableModification.GetNeutralLoss(NeutralLossIndex).HasValue && VariableModification.GetNeutralLoss(NeutralLossIndex).Value != 0)
                            {
                                ToolTip = new ToolTip
                                {
                                    Content = $"{string.Format(Purifier.IDS_TT_MODIFIED_RESIDUE, variableMod_.DisplayTitle)} ({(int)VariableModification.GetNeutralLoss(NeutralLossIndex).Value})"
                                };
                            }
                            else
                            {
                                ToolTip = new ToolTip()
                                {
                                    Content = string.Format(Purifier.IDS_TT_MODIFIED_RESIDUE, variableMod_.DisplayTitle)
                                };
                            }
                        }
                        else
                        {
                            ToolTip = new ToolTip()
                            {
                                Content = string.Format(Purifier.IDS_TT_MODIFIED_RESIDUE, variableMod_.DisplayTitle)
                            };
                        }
                    }
                    else  //restore primitive residue
					{
       
                        // Back to the plain residue colour with no tooltip.
                        Foreground = new SolidColorBrush(editor_.ResidueColour);
                        if (ToolTip != null)
                        {
                            if ((ToolTip as ToolTip).IsOpen)
                            {
                                (ToolTip as ToolTip).IsOpen = false;
                            }
                            ToolTip = null;
                        }


                    }
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is modified.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is modified; otherwise, <c>false</c>.
		/// </value>
		public bool IsModified
		{
			get { return VariableModification != null; }
		}

		/// <summary>
		/// Gets the residue.
		/// </summary>
		/// <value>
		/// The residue.
		/// </value>
		public Char Residue
		{
			get
			{
				// Needs non-empty Text; an empty run throws IndexOutOfRangeException here.
				return Text[0];
			}
		}

		#endregion
		#region Public Constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="ResidueRun"/> class.
		/// </summary>
		public ResidueRun(SequenceEditor editor) : base()
		{
			editor_ = editor;
			// Unlike the text constructor, this one attaches no hover handlers.
			Foreground = new SolidColorBrush(editor_.ResidueColour);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ResidueRun"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		public ResidueRun(string text, SequenceEditor editor) : base(text.ToUpper())
		{
			// The text is upper-cased before reaching Run, so "a" is stored as "A"; the handlers
			// open and close the tooltip by hand on hover.
			MouseEnter += new MouseEventHandler(residueRun_MouseEnter);
			MouseLeave += new MouseEventHandler(residueRun_MouseLeave);
			editor_ = editor;
			Foreground = new SolidColorBrush(editor_.ResidueColour);
		}

		#endregion

		#region Private Methods

		private void residueRun_MouseLeave(object sender, MouseEventArgs e)
		{
			if (ToolTip != null && (ToolTip as ToolTip).IsOpen)
			{
				(ToolTip as ToolTip).IsOpen = false;
			}
		}

		private void residueRun_MouseEnter(object sender, MouseEventArgs e)
		{
			if (ToolTip != null && !(ToolTip as ToolTip).IsOpen)
			{
				(ToolTip as ToolTip).IsOpen = true;
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Removes the modification.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		internal void RemoveModification(object sender, RoutedEventArgs e)
		{
			// NeutralLossIndex is left as it was, but UpdatePeptide writes 0 for unmodified
			// residues anyway.
			if (IsModified)
			{
				VariableModification = null;
			}
		}

		/// <summary>
		/// Handles the Selected event of the Modification control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		internal void Modification_Selected(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem)
			{
				var menu = sender as MenuItem;
                PurifierModification mod = null;
                int neutralLossIndex = 0;

                // The menu item carries either a (neutral-loss index, modification) pair or a bare
                // modification, which means index 0.
                if(menu.CommandParameter is Tuple<int, PurifierModification>)
                {
                    neutralLossIndex = (menu.CommandParameter as Tuple<int, PurifierModification>).Item1;
                    mod = (menu.CommandParameter as Tuple<int, PurifierModification>).Item2;
                }
                else
                {
                    mod = menu.CommandParameter as PurifierModification;
                }

                // Choosing the current modification and index again clears both, but only when the
                // menu item reports itself unchecked.
                if (mod == VariableModification && neutralLossIndex == NeutralLossIndex)
                {
                    #region If an already set modification. Unset it.

                    if (menu.IsChecked == false)
					{
                        NeutralLossIndex = 0;
						VariableModification = null;
					}
					#endregion
				}
				else
				{
                    // The index is set before the modification so the tooltip built by the
                    // VariableModification setter already shows it; with losses [0, 97.9] and
                    // parameter (1, mod), the tooltip ends in "(97)".
                    NeutralLossIndex = neutralLossIndex;
					VariableModification = mod;
				}
			}

		}

		#endregion

	}
}

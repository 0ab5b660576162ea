/*
 * A WPF user control pairing a label with a text box, exposing label text, input text and two
 * tooltips as properties that raise PropertyChanged only when a setter receives a different value.
 * The tooltip getters supply fallbacks instead of returning blank values. Optional constructor
 * widths pin the grid columns to fixed pixel sizes.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for TextBoxAndLabel.xaml
    /// </summary>
    public partial class TextBoxAndLabel : UserControl, INotifyPropertyChanged
    {
        private string labelText_;
        private string text_;
        private string labelTT_;
        private string textboxTT_;

        public string LabelToolTip
        {
            get
            {
                // When IsNullOrWhiteSpace reports the stored tooltip as blank, the label text is
                // returned instead, so a label given no tooltip still shows its own text.
                if( labelTT_.IsNullOrWhiteSpace() ) return Label;
                return labelTT_;
            }
            set
            {
                // Comparing first keeps PropertyChanged from firing when the same string is
                // assigned again.
                if(labelTT_ != value )
                {
                    labelTT_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("LabelToolTip"));
                    }
                }
            }
        }
        public string TextBoxToolTip
        {
            get
            {
                // A blank tooltip comes back as an empty string.
                if( textboxTT_.IsNullOrWhiteSpace() ) return string.Empty;
                return textboxTT_;
            }
            set
            {
                if( textboxTT_ != value )
                {
                    textboxTT_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("TextBoxToolTip"));
                    }
                }
            }
        }

        public string Label
        {
            get
            {
                return labelText_;
            }
            set
            {
                if (labelText_ != value)
                {
                    labelText_ = value;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Label"));
                    }
                }
            }
        }
        public string Text
        {
            get
            {
                return text_;
            }
            set
            {
                if( text_ != value )
                {
                    text_ = value;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                    }
                }
            }
        }
        /// <summary>
        /// Read-only access to the inner TextBox created by InitializeComponent, for callers that
        /// need the control itself.
        /// </summary>
        public TextBox TextBox
        {
            get { return this.textBox_; }
        }

        public TextBoxAndLabel(int? labelWidth = null, int? textboxWidth = null)
        {
            this.InitializeComponent();

            // A null, zero or negative width leaves the column width that InitializeComponent set;
            // for example, labelWidth 120 fixes the label column at 120 pixels.
            if( labelWidth != null && labelWidth > 0 ) { labelColumn_.Width = new GridLength((double)labelWidth, GridUnitType.Pixel); }
            if( textboxWidth != null && textboxWidth > 0 ) { textboxColumn_.Width = new GridLength((double)textboxWidth, GridUnitType.Pixel); }
        }

        /// <summary>
        /// Each setter checks this for null before raising it, because it stays null until a
        /// handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

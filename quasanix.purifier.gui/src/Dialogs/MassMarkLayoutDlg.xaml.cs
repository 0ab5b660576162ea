/*
 * Edits the supplied MassMarkLayout in place: every bindable property reads from it and writes
 * straight into it, raising PropertyChanged only when the value differs, so changes land in the
 * layout as they are made rather than when Ok is pressed. The constructor fills the bar-pattern
 * and shape choice lists, each a pair of display string and enum value, before InitializeComponent
 * builds the XAML. It then puts back the text orientation captured before loading and hands the
 * same layout object to the mmRenderer_ preview, which subscribes to that object's own
 * PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for MassMarkLayoutDlg.xaml
    /// </summary>
    public partial class MassMarkLayoutDlg : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The object being edited; the preview renderer is given this same instance rather than a
        /// copy.
        /// </summary>
        public MassMarkLayout MassMarkLayout { get; private set; }

        /// <summary>
        /// Converts between the WPF Color and the layout's stored colour form via ToColorRef and
        /// ToMediaColour; the comparison is made in stored form, so a colour that converts to the
        /// value already held raises no notification.
        /// </summary>
        public Color ClrBar
        {
            get { return MassMarkLayout.GetBarColour().ToMediaColour(); }
            set
            {
                var clr = value.ToColorRef();
                if (clr != MassMarkLayout.BarColour)
                {
                    MassMarkLayout.BarColour = clr;
                    raisePropertyChanged();
                }
            }
        }
 
        /// <summary>
        /// Same conversion and change check as ClrBar, applied to the mark shape colour.
        /// </summary>
        public Color ClrShape
        {
            get { return MassMarkLayout.GetShapeColour().ToMediaColour(); }
            set 
            {
                var clr = value.ToColorRef();
                if (clr != MassMarkLayout.ShapeColour)
                {
                    MassMarkLayout.ShapeColour = clr;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Choices for the bar pattern, in the order the constructor adds them; it is assigned once
        /// and raises no change notification.
        /// </summary>
        public List<Tuple<string, MassMarkLayout.MassMarkBars_e>> BarPatternsList { get; private set; }
        public Tuple<string, MassMarkLayout.MassMarkBars_e> BarPattern
        {
            get
            {
                // Returns the list entry whose enum matches the layout, or null if the layout
                // holds a pattern not in the list.
                return BarPatternsList.Where(p => p.Item2 == MassMarkLayout.BarPattern).FirstOrDefault();
            }
            set
            {
                // Tuple does not overload !=, so this is a reference comparison: an item taken
                // from BarPatternsList matches, but a new tuple with equal contents counts as a
                // change.
                if (BarPattern != value)
                {
                    MassMarkLayout.BarPattern = value.Item2;
                    raisePropertyChanged();
                }
            }
        }

        public List<Tuple<string, MassMarkLayout.MassMarkShape_e>> ShapesList { get; private set; }
        /// <summary>
        /// Same lookup and reference-comparison rules as BarPattern, against ShapesList and the
        /// layout's MassMarkShape.
        /// </summary>
        public Tuple<string, MassMarkLayout.MassMarkShape_e> Shape
        {
            get { return ShapesList.Where(s => s.Item2 == MassMarkLayout.MassMarkShape).FirstOrDefault(); }
            set
            {
                if (Shape != value)
                {
                    MassMarkLayout.MassMarkShape = value.Item2;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// IsTextHorizontal and IsTextVertical are two views of one enum field; setting either to
        /// false selects the other orientation, and each also raises the other's name so both bound
        /// controls stay consistent.
        /// </summary>
        public bool IsTextHorizontal
        {
            get { return MassMarkLayout.TextOrientation == MassMarkLayout.MassMarkOrientation_e.LAYOUT_HORIZONTAL ;}
            set
            {
                if (IsTextHorizontal != value)
                {
                    MassMarkLayout.TextOrientation = value ? MassMarkLayout.MassMarkOrientation_e.LAYOUT_HORIZONTAL
                        : MassMarkLayout.MassMarkOrientation_e.LAYOUT_VERTICAL;
                    raisePropertyChanged();
                    raisePropertyChanged("IsTextVertical");
                }
            }
        }

        public bool IsTextVertical
        {
            get { return MassMarkLayout.TextOrientation == MassMarkLayout.MassMarkOrientation_e.LAYOUT_VERTICAL; }
            set
            {
                if (IsTextVertical != value)
                {
                    MassMarkLayout.TextOrientation = value ? MassMarkLayout.MassMarkOrientation_e.LAYOUT_VERTICAL
                        : MassMarkLayout.MassMarkOrientation_e.LAYOUT_HORIZONTAL;
                    raisePropertyChanged();
                    raisePropertyChanged("IsTextHorizontal");
                }
            }
        }

        /// <summary>
        /// BarText and ShapeText are fixed strings; the remaining labels come from the resources.
        /// </summary>
        public string BarText { get { return "Bar"; } }
        public string ShapeText { get { return "Shape"; } }
        public string DlgTitle { get { return resources.Purifier.IDS_MASS_MARK_LAYOUT; } }
        public string TextOrientationHeader { get { return resources.Purifier.IDS_TEXT_ORIENTATION; } }
        public string Horizontal { get { return resources.Purifier.TXT_HORIZONTAL; } }
        public string Vertical { get { return resources.Purifier.TXT_VERITICAL; } }
        public string Ok { get { return resources.Purifier.TXT_OK; } }
        public string Cancel { get { return resources.Purifier.TXT_CANCEL; } }

        public MassMarkLayoutDlg(MassMarkLayout layout)
        {
            MassMarkLayout = layout;
            // Captured before InitializeComponent so it can be compared afterwards, in case
            // loading the XAML wrote to the orientation properties.
            var orientation = MassMarkLayout.TextOrientation;
            BarPatternsList = new List<Tuple<string, MassMarkLayout.MassMarkBars_e>>();
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT));
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT));
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT_DOT.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT_DOT));
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DOT.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DOT));
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_NO_BARS.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_NO_BARS));
            BarPatternsList.Add(new Tuple<string, MassMarkLayout.MassMarkBars_e>(MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_SOLID.ToDisplayString(),
                MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_SOLID));
            ShapesList = new List<Tuple<string, MassMarkLayout.MassMarkShape_e>>();
            ShapesList.Add(new Tuple<string, MassMarkLayout.MassMarkShape_e>(MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_RECTANGLE.ToDisplayString(),
                MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_RECTANGLE));
            ShapesList.Add(new Tuple<string, MassMarkLayout.MassMarkShape_e>(MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_CIRCLE.ToDisplayString(),
                MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_CIRCLE));
            ShapesList.Add(new Tuple<string, MassMarkLayout.MassMarkShape_e>(MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_X.ToDisplayString(),
                MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_X));
            ShapesList.Add(new Tuple<string, MassMarkLayout.MassMarkShape_e>(MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_NONE.ToDisplayString(),
                MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_NONE));
            // Runs after both lists are filled, so they already exist when the XAML is built.
            InitializeComponent();

            /* Want to avoid value changed events if not changed */
            if (MassMarkLayout.TextOrientation != orientation)
            {
                // Restores the captured orientation and announces both flags, since either may
                // have been reported with the changed value.
                MassMarkLayout.TextOrientation = orientation;
                raisePropertyChanged("IsTextVertical");
                raisePropertyChanged("IsTextHorizontal");
            }
            
            // Assigning the layout subscribes the preview to it and performs the first draw.
            mmRenderer_.MassMarkLayout = MassMarkLayout;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass nothing; the null
        /// check covers the case where no handler is attached yet.
        /// </summary>
        private void raisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        private void ok_Clicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}

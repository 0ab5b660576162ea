using System.Text;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using DevExpress.Xpf.Core;
using System.Windows;
using quasanix.purifier.gui.Utilities;
using quasanix.msparser;

namespace quasanix.purifier.gui.Dialogs
{
	/// <summary>
	/// Interaction logic for AboutDlg.xaml
	/// </summary>
	public partial class AboutDlg
	{
		/// <summary>
		/// Set only by the constructor, so it is fixed for the life of the dialog.
		/// </summary>
		public string AboutText
		{
			get;
			private set;
		}

		public string OKHeader
		{
			get { return Purifier.TXT_OK; }
		}

		public string LicenceInfoHeader
		{
			get { return Purifier.IDS_LICENCE_INFO; }
		}

		public AboutDlg()
		{
			string divider = "======";
			StringBuilder sb = new StringBuilder();
			sb.Append( string.Format( Purifier.IDS_DISTILLERVERSION, PurifierProperties.GetApplicationVersion().ToString( 4 ) ) );
			// A pointer is 8 bytes in a 64-bit process, and 8 × 8 = 64, so only then is the suffix
			// appended.
			if( 64 == System.IntPtr.Size * 8 )
			{
				sb.Append( " (64-bit)" );
			}
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_PURIFIERAPIVERSION, PurifierApiEnvironment.Version.ToString( 4 ) );
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_MDROVERSION, PurifierApiEnvironment.MdroVersion.ToString( 4 ) );
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_MSPARSERVERSION, PurifierApiEnvironment.ParserVersion.ToString( 4 ) );
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_MSQUANTLIBVERSION, PurifierApiEnvironment.MSQuantLibVersion.ToString( 4 ) );
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_ROVERLIBVERSION, PurifierGUISettings.RoverLibVersion.ToString( 4 ) );
			sb.AppendLine();
			sb.AppendFormat( Purifier.IDS_SCANVIEWVERSION, PurifierGUISettings.ScanViewVersion.ToString( 4 ) );
            sb.AppendLine();

            sb.AppendLine( string.Format( Purifier.IDS_COPYRIGHTLINE, PurifierGUISettings.CopyrightYear ) );
            sb.AppendLine( "Example Analytics Ltd" );
            sb.AppendLine();

            string features;
            // The features heading and list are added only when they can be read. A blank line
            // follows in either case.
            if( new ms_datfile().TryGetFeatures( out features ) )
            {
                sb.AppendLine( Purifier.IDS_FEATURES_AVAILABLE );
                sb.Append( features );
            }

            sb.AppendLine();

            // Each format-specific notice appears only when that data source format reports itself
            // available, and a divider line separates it from the text before it.
            if( mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur.IsAvailable() )
            {
                if( sb.Length > 0 )
                {
                    sb.AppendLine( divider );
                }
                sb.AppendLine( Purifier.IDS_THERMO_COPYRIGHT );
            }

            if( mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF.IsAvailable() )
            {
                if( sb.Length > 0 )
                {
                    sb.AppendLine( divider );
                }
                sb.AppendLine( Purifier.IDS_BRUKER_COPYRIGHT );
            }

            if( sb.Length > 0 )
            {
                sb.AppendLine( divider );
            }

            // Unlike the two notices above, this notice is appended whether or not its format is
            // available.
            sb.AppendLine( Purifier.IDS_BRUKER_TIMS_COPYRIGHT );

            AboutText = sb.ToString();

			InitializeComponent();
		}

		private void ok_Clicked( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}

		private void canvas_MouseLeftButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			DialogResult = true;
		}

		private void button_Click( object sender, RoutedEventArgs e )
		{
			// The dialog's buttons take their captions from infoDlg_Loaded, which reuses the
			// OK/Cancel pair as Copy and OK.
			DXDialog infoDlg = new DXDialog( Purifier.IDS_LICENCE_INFO, DialogButtons.OkCancel, false );
			var border = new System.Windows.Controls.Border
			{
				Padding = new Thickness( 5 )
			};
			var textBox = new System.Windows.Controls.TextBox
			{
				IsReadOnly = true,
				HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
				FontFamily = new System.Windows.Media.FontFamily( "Courier" )
			};
            // Reads a fresh copy of the features text. copy_Clicked reads it again rather than
            // taking it from this text box.
            ms_datfile datFile = new ms_datfile();
            textBox.Text = datFile.GetFeaturesText();
			border.Child = textBox;
			infoDlg.Content = border;
			infoDlg.SizeToContent = SizeToContent.Width;
			// For example, a 60-character licence text gets a fixed height of 150, while the width
			// still fits the content.
			if( textBox.Text.Length < 100 )
			{
				//text is too short so reduce size
				infoDlg.Height = 150;
			}
			infoDlg.Owner = this;
			infoDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			infoDlg.Loaded += infoDlg_Loaded;
			infoDlg.BusyShowDialog();
		}

		/// <summary>
		/// Runs once the dialog has loaded, when its OkButton and CancelButton exist and can be
		/// relabelled and hooked to the copy handler.
		/// </summary>
		private void infoDlg_Loaded(object sender, RoutedEventArgs e)
		{
			( sender as DXDialog ).OkButton.Content = Purifier.IDS_COPY;
            ( sender as DXDialog ).CancelButton.Content = Purifier.TXT_OK;
			( sender as DXDialog ).OkButton.Click += copy_Clicked;
        }

		private void copy_Clicked( object sender, RoutedEventArgs e )
		{
			Clipboard.SetText( new ms_datfile().GetFeaturesText() );
			PurifierGUISettings.PurifierApplication.DisplayMessage( Purifier.TXT_LINFO_CLIPBOARD );
		}
	}
}

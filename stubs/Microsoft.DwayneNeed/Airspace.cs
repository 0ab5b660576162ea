// Stand-in for Microsoft.DwayneNeed's airspace support: AirspaceDecorator (hosts HWND content such as a
// WindowsFormsHost inside WPF and can redirect its output and input), its mode and visibility settings,
// the shared remote-desktop settings (AsdGlobals) and the interface of the program's airspace-aware
// hosts. The decorator here shows its content as a plain ContentControl; the output/input redirection
// itself is not rebuilt.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.DwayneNeed.Interop
{
	/// <summary>Settings shared by every decorator for remote-desktop sessions.</summary>
	public static class AsdGlobals
	{
		/// <summary>When the hosted content was last drawn, in seconds since 1970-01-01 UTC.</summary>
		public static double LastRedrawTimestamp { get; set; }
		public static bool IsRDPRedrawMitigationEnabled { get; set; }
		public static double RDPMouseNotOverInputRedirectionPeriod { get; set; }
		public static double RDPMouseNotOverOutputRedirectionPeriod { get; set; }
		public static double RDPMouseOverInputRedirectionPeriod { get; set; }
		public static double RDPMouseOverOutputRedirectionPeriod { get; set; }
		public static double RDPRedrawSuppressionThresholdInSeconds { get; set; }
	}
}

namespace Microsoft.DwayneNeed.Interop
{
	public enum AirspaceMode { None, Redirect, Native, Mixed }

	/// <summary>Whether redirected output is shown; the members are the names the callers use.</summary>
	public enum RedirectionVisibility
	{
		Hidden, Visible,
		RedirectionHidden, RedirectionVisible, RedirectionOff,
		All, Automatic, LocalOnly, Direct2DSource, AloDisable, Always, Never
	}

	/// <summary>A program object that hosts WinForms content subject to airspace problems.</summary>
	public interface WinFormsHostAirspaceAware
	{
		System.Windows.Forms.Integration.WindowsFormsHost WFH { get; }
		DevExpress.Xpf.Docking.LayoutPanel LayoutPanel { get; }
	}

	/// <summary>Hosts HWND-based content (its Content) in WPF.</summary>
	public class AirspaceDecorator : ContentControl
	{
		public static readonly DependencyProperty AirspaceModeProperty = DependencyProperty.Register("AirspaceMode", typeof(AirspaceMode), typeof(AirspaceDecorator), new PropertyMetadata(AirspaceMode.None));
		public static readonly DependencyProperty RedirectionVisibilityProperty = DependencyProperty.Register("RedirectionVisibility", typeof(RedirectionVisibility), typeof(AirspaceDecorator), new PropertyMetadata(RedirectionVisibility.Hidden));
		public static readonly DependencyProperty IsOutputRedirectionEnabledProperty = DependencyProperty.Register("IsOutputRedirectionEnabled", typeof(bool), typeof(AirspaceDecorator));
		public static readonly DependencyProperty IsInputRedirectionEnabledProperty = DependencyProperty.Register("IsInputRedirectionEnabled", typeof(bool), typeof(AirspaceDecorator));
		public static readonly DependencyProperty OutputRedirectionPeriodProperty = DependencyProperty.Register("OutputRedirectionPeriod", typeof(TimeSpan), typeof(AirspaceDecorator), new PropertyMetadata(TimeSpan.FromMilliseconds(30)));
		public static readonly DependencyProperty InputRedirectionPeriodProperty = DependencyProperty.Register("InputRedirectionPeriod", typeof(TimeSpan), typeof(AirspaceDecorator), new PropertyMetadata(TimeSpan.FromMilliseconds(30)));

		public AirspaceMode AirspaceMode { get { return (AirspaceMode)GetValue(AirspaceModeProperty); } set { SetValue(AirspaceModeProperty, value); } }
		public RedirectionVisibility RedirectionVisibility { get { return (RedirectionVisibility)GetValue(RedirectionVisibilityProperty); } set { SetValue(RedirectionVisibilityProperty, value); } }
		public bool IsOutputRedirectionEnabled { get { return (bool)GetValue(IsOutputRedirectionEnabledProperty); } set { SetValue(IsOutputRedirectionEnabledProperty, value); } }
		public bool IsInputRedirectionEnabled { get { return (bool)GetValue(IsInputRedirectionEnabledProperty); } set { SetValue(IsInputRedirectionEnabledProperty, value); } }
		public TimeSpan OutputRedirectionPeriod { get { return (TimeSpan)GetValue(OutputRedirectionPeriodProperty); } set { SetValue(OutputRedirectionPeriodProperty, value); } }
		public TimeSpan InputRedirectionPeriod { get { return (TimeSpan)GetValue(InputRedirectionPeriodProperty); } set { SetValue(InputRedirectionPeriodProperty, value); } }

		/// <summary>Asks for the hosted content to be drawn again.</summary>
		public void RequestRefresh()
		{
			InvalidateVisual();
			UIElement content = Content as UIElement;
			if (content != null) content.InvalidateVisual();
		}
	}
}

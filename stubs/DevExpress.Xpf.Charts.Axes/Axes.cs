// Stand-in for the DevExpress WPF chart axes of an XY diagram: the horizontal argument axis (AxisX2D)
// and the vertical value axis (AxisY2D), both built on 014's Axis2D.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
	/// <summary>The argument axis, laid out along the bottom of the diagram.</summary>
	public class AxisX2D : Axis2D
	{
		protected override int LayoutPriority { get { return 1; } }
	}

	/// <summary>The value axis, laid out vertically along the left of the diagram.</summary>
	public class AxisY2D : Axis2D
	{
		protected override int LayoutPriority { get { return 0; } }
		protected override bool IsValuesAxisCore { get { return true; } }
		protected override bool IsVerticalCore { get { return true; } }
	}
}

// Stand-in for the DevExpress charts assembly attributes: the XAML namespace of the chart elements, and
// access for 014's Axis2D to the axis members it overrides.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DevExpress.Xpf.Charts")]

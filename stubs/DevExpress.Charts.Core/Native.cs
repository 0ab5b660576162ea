// Stand-in for the DevExpress chart engine's internal helpers that 014's Axis2D calls
// (DevExpress.Charts.Native and DevExpress.Xpf.Charts.Native): range values, linear axis mapping,
// owner tracking of chart elements, pane/axis containers and render helpers. Plain implementations;
// the chart layout and rendering engine is not rebuilt.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Charts;

namespace DevExpress.Charts.Native
{
	public interface IMinMaxValues
	{
		double Min { get; }
		double Max { get; }
		double Delta { get; }
	}
	public interface IAxisData
	{
		IMinMaxValues VisualRange { get; }
		IMinMaxValues WholeRange { get; }
	}
	public interface IPane { }
	public interface IOwnedElement
	{
		object Owner { get; set; }
	}
	public interface IConstantLine { }
	public interface IStrip { }
	public interface ICustomAxisLabel { }
	public interface ILineOwner { }
	public interface ITickmarksOwner { }
	public interface ITransformable
	{
		System.Windows.Media.Transform GeometryTransform { get; }
	}
	public interface ICrosshairAxis
	{
		string LabelPattern { get; }
		bool LabelVisible { get; }
	}
	public interface IPatternHolder
	{
		string PointPattern { get; }
		PatternDataProvider GetDataProvider(PatternConstants patternConstant);
	}
	public interface IResolveLabelsOverlappingAxis
	{
		AxisLabelResolveOverlappingCache OverlappingCache { get; set; }
	}
	public interface ISupportVisibilityControlElement
	{
		int Priority { get; }
		bool Visible { get; set; }
		GRealRect2D Bounds { get; }
		VisibilityElementOrientation Orientation { get; }
	}
	public enum VisibilityElementOrientation { Horizontal, Vertical }
	public enum PatternConstants { Argument, Value, Series }

	public struct GRealSize2D
	{
		public GRealSize2D(double width, double height) { Width = width; Height = height; }
		public double Width { get; }
		public double Height { get; }
	}
	public struct GRealRect2D
	{
		public GRealRect2D(double left, double top, double width, double height) { Left = left; Top = top; Width = width; Height = height; }
		public double Left { get; }
		public double Top { get; }
		public double Width { get; }
		public double Height { get; }
	}

	/// <summary>Supplies the values a text pattern refers to.</summary>
	public class PatternDataProvider
	{
		public virtual object GetValue(PatternConstants constant) { return null; }
	}

	/// <summary>Min and max of a range, settable.</summary>
	public class MinMaxValues : IMinMaxValues
	{
		public MinMaxValues(double min, double max) { Min = min; Max = max; }
		public double Min { get; set; }
		public double Max { get; set; }
		public double Delta { get { return Max - Min; } }
	}
}

namespace DevExpress.Xpf.Charts.Native
{
	using DevExpress.Charts.Native;

	/// <summary>Owner tracking and update hooks shared by chart element properties.</summary>
	public static class ChartElementHelper
	{
		/// <summary>Property-changed hook for properties that only need the chart to redraw.</summary>
		public static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = d as UIElement;
			if (element != null) element.InvalidateVisual();
		}
		/// <summary>Makes d the owner of the new value and releases the old one.</summary>
		public static void ChangeOwnerAndUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IOwnedElement oldValue = e.OldValue as IOwnedElement;
			if (oldValue != null && oldValue.Owner == d) oldValue.Owner = null;
			IOwnedElement newValue = e.NewValue as IOwnedElement;
			if (newValue != null) newValue.Owner = d;
			Update(d, e);
		}
		/// <summary>A new element owned by owner.</summary>
		public static T CreateInstance<T>(object owner) where T : IOwnedElement, new()
		{
			T instance = new T();
			instance.Owner = owner;
			return instance;
		}
	}

	public static class ChartDebug
	{
		public static void Fail(string message) { System.Diagnostics.Debug.Fail(message); }
	}

	public static class Render2DHelper
	{
		/// <summary>Moves a line's position onto the pixel grid: odd thicknesses sit on a half pixel.</summary>
		public static double CorrectLinePosition(double position, int thickness)
		{
			double rounded = Math.Floor(position);
			return thickness % 2 == 1 ? rounded + 0.5 : rounded;
		}
		/// <summary>Puts the two coordinates in ascending order.</summary>
		public static void CorrectBounds(ref double near, ref double far)
		{
			if (near > far) { double t = near; near = far; far = t; }
		}
	}

	/// <summary>Maps axis values to screen coordinates along a length, linearly over the visual range.</summary>
	public class AxisMappingEx : IAxisMapping
	{
		readonly IMinMaxValues range_;
		readonly bool reversed_;
		readonly double length_;
		public AxisMappingEx(Axis axis, double length)
		{
			range_ = ((IAxisData)axis).VisualRange;
			reversed_ = axis.IsReversed;
			length_ = length;
		}
		public double GetAxisValue(double internalValue) { return internalValue; }
		public double GetInternalCoord(double coordinate, double length)
		{
			double fraction = length == 0 ? 0 : coordinate / length;
			if (reversed_) fraction = 1 - fraction;
			return range_.Min + fraction * range_.Delta;
		}
		public double GetClampedAxisValue(double axisValue)
		{
			double fraction = range_.Delta == 0 ? 0 : (axisValue - range_.Min) / range_.Delta;
			fraction = Math.Max(0, Math.Min(1, fraction));
			if (reversed_) fraction = 1 - fraction;
			return fraction * length_;
		}
		public double GetRoundedClampedAxisValue(double axisValue) { return Math.Round(GetClampedAxisValue(axisValue)); }
	}

	public class ScrollBarItem
	{
		public double MinPosition { get; set; }
		public double MaxPosition { get; set; } = 1;
	}

	/// <summary>The primary axes of a pane.</summary>
	public class PaneAxesContainer
	{
		public Axis PrimaryAxisX { get; set; }
		public Axis PrimaryAxisY { get; set; }
	}
	public class PaneAxesContainerRepository
	{
		readonly Dictionary<Pane, PaneAxesContainer> containers_ = new Dictionary<Pane, PaneAxesContainer>();
		public PaneAxesContainer GetContainer(Pane pane) { PaneAxesContainer c; return pane != null && containers_.TryGetValue(pane, out c) ? c : null; }
		public void SetContainer(Pane pane, PaneAxesContainer container) { containers_[pane] = container; }
	}
	/// <summary>Which panes show each axis.</summary>
	public class AxisPaneContainer
	{
		readonly Dictionary<Axis, List<IPane>> panes_ = new Dictionary<Axis, List<IPane>>();
		public IList<IPane> GetPanes(Axis axis) { List<IPane> p; return axis != null && panes_.TryGetValue(axis, out p) ? p : null; }
		public void Add(Axis axis, IPane pane) { List<IPane> p; if (!panes_.TryGetValue(axis, out p)) panes_[axis] = p = new List<IPane>(); if (!p.Contains(pane)) p.Add(pane); }
	}

	/// <summary>The values an axis label pattern refers to.</summary>
	public class AxisPatternDataProvider : PatternDataProvider { }
}

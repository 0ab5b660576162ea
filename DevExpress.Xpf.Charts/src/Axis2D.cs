/*
 * Defines the abstract base for two-dimensional chart axes, built on WPF dependency properties.
 * The static constructor registers the properties, and their change callbacks keep private state
 * in step: the reverse flag, the actual visual range, the crosshair label options owner and the
 * obsolete scrolling range. Each instance builds its actual range objects and its owned
 * collections between BeginInit and EndInit. Layout code then calls the internal members to turn
 * the visual range into scroll bar positions, map pixel coordinates to axis values, build grid
 * line and interlace geometry, and collect legend items from constant lines and strips. Visibility
 * comes from the explicit Visible value when it is set, and otherwise from a flag that layout sets
 * through ISupportVisibilityControlElement.
 */
namespace DevExpress.Xpf.Charts {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using DevExpress.Charts.Native;
	using DevExpress.Utils.Serializing;
	using DevExpress.Xpf.Charts.Native;
	using DevExpress.Xpf.Utils;
	#region Axis2D
	/// <summary>
	/// Subclasses supply LayoutPriority and the axis kind (IsVertical, IsValuesAxis), which pick
	/// the position, the mapping length and the geometry orientation used below.
	/// </summary>
	public abstract class Axis2D : Axis, ILineOwner, ICrosshairAxis, IPatternHolder, IResolveLabelsOverlappingAxis, ITickmarksOwner, ITransformable, ISupportVisibilityControlElement {
		#region static
		public static readonly DependencyProperty VisibleProperty;
		public static readonly DependencyProperty AlignmentProperty;
		public static readonly DependencyProperty ReverseProperty;
		[Obsolete("This property is obsolete now. To specify a custom range, use the Axis2D.VisualRange and AxisBase.WholeRange properties instead. For more information, see the corresponding topic in the documentation.")]
		public static readonly DependencyProperty ScrollingRangeProperty;
		public static readonly DependencyProperty ThicknessProperty;
		public static readonly DependencyProperty BrushProperty;
		public static readonly DependencyProperty TickmarksVisibleProperty;
		public static readonly DependencyProperty TickmarksMinorVisibleProperty;
		public static readonly DependencyProperty TickmarksThicknessProperty;
		public static readonly DependencyProperty TickmarksMinorThicknessProperty;
		public static readonly DependencyProperty TickmarksLengthProperty;
		public static readonly DependencyProperty TickmarksMinorLengthProperty;
		public static readonly DependencyProperty TickmarksCrossAxisProperty;
		public static readonly DependencyProperty CrosshairAxisLabelOptionsProperty;
		public static readonly DependencyProperty CrosshairLabelTemplateProperty;
		public static readonly DependencyProperty ResolveOverlappingOptionsProperty;
		public static readonly DependencyProperty LabelVisibilityModeProperty;
		public static readonly DependencyProperty VisualRangeProperty;

		[Obsolete("The Axis2D.CrosshairLabelPattern property is obsolete now. Use the CrosshairAxisLabelOptions.Pattern property instead.")]
		public static readonly DependencyProperty CrosshairLabelPatternProperty;
		[Obsolete("The Axis2D.CrosshairLabelVisibility property is obsolete now. Use the CrosshairAxisLabelOptions.Visibility property instead.")]
		public static readonly DependencyProperty CrosshairLabelVisibilityProperty;

		/// <summary>
		/// These keys let only this class assign the collection properties; the constructor sets
		/// each one exactly once, so outside code sees read-only collections.
		/// </summary>
		static readonly DependencyPropertyKey ConstantLinesBehindPropertyKey = DependencyPropertyManager.RegisterReadOnly("ConstantLinesBehind", typeof(ConstantLineCollection), typeof(Axis2D), new PropertyMetadata());
		static readonly DependencyPropertyKey ConstantLinesInFrontPropertyKey = DependencyPropertyManager.RegisterReadOnly("ConstantLinesInFront", typeof(ConstantLineCollection), typeof(Axis2D), new PropertyMetadata());
		static readonly DependencyPropertyKey StripsPropertyKey = DependencyPropertyManager.RegisterReadOnly("Strips", typeof(StripCollection), typeof(Axis2D), new PropertyMetadata());
		static readonly DependencyPropertyKey CustomLabelsPropertyKey = DependencyPropertyManager.RegisterReadOnly("CustomLabels", typeof(CustomAxisLabelCollection), typeof(Axis2D), new PropertyMetadata());
		static readonly DependencyPropertyKey VisibilityInPanesPropertyKey = DependencyPropertyManager.RegisterReadOnly("VisibilityInPanes", typeof(VisibilityInPaneCollection), typeof(Axis2D), new PropertyMetadata());

		public static readonly DependencyProperty ConstantLinesBehindProperty = ConstantLinesBehindPropertyKey.DependencyProperty;
		public static readonly DependencyProperty ConstantLinesInFrontProperty = ConstantLinesInFrontPropertyKey.DependencyProperty;
		public static readonly DependencyProperty StripsProperty = StripsPropertyKey.DependencyProperty;
		public static readonly DependencyProperty CustomLabelsProperty = CustomLabelsPropertyKey.DependencyProperty;
		public static readonly DependencyProperty VisibilityInPanesProperty = VisibilityInPanesPropertyKey.DependencyProperty;
		/// <summary>
		/// Created in the constructor for this axis and refreshed from the VisibilityInPanes
		/// collection by UpdateVisibilityInPanes; ActualVisibilityInPanes returns it.
		/// </summary>
		readonly ActualAxisVisibilityInPanes actualVisibilityInPanes;

		/// <summary>
		/// Makes this axis the owner of newly assigned options when it is not already. Clearing the
		/// property to null needs no work, because ActualCrosshairAxisLabelOptions then falls back
		/// to the default options.
		/// </summary>
		static void CrosshairAxisLabelOptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			CrosshairAxisLabelOptions newValue = e.NewValue as CrosshairAxisLabelOptions;
			Axis2D self = d as Axis2D;
			if (self != null && newValue != null) {
				if (newValue.Owner == null || newValue.Owner != self) {
					newValue.Owner = self;
				}
			}
		}
		/// <summary>
		/// ReverseInternal is set first so that RangeLimitsUpdated reads the new IsReversed value
		/// when it recomputes the scroll bar positions, which flip when the axis is reversed.
		/// </summary>
		static void ReversePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			Axis2D self = d as Axis2D;
			if (self != null) {
				self.ReverseInternal = (bool)e.NewValue;
				ChartElementHelper.Update(d, e);
				self.RangeLimitsUpdated();
			}
		}
		/// <summary>
		/// A null value is replaced by a fresh AxisRange, and the event args are rebuilt so that
		/// ChangeOwnerAndUpdate treats the replacement as the new value. A non-null range first has
		/// its min/max recomputed for this axis.
		/// </summary>
		[Obsolete]
		static void ScrollingRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			Axis2D self = d as Axis2D;
			if (self != null) {
				AxisRange scrollingRange = e.NewValue as AxisRange;
				if (scrollingRange == null) {
					self.actualScrollingRange = new AxisRange();
					e = new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, self.actualScrollingRange);
				} else {
					scrollingRange.UpdateMinMaxValues(self);
					self.actualScrollingRange = scrollingRange;
				}
			}
			// Runs even when d is not an Axis2D, with the original event args.
			ChartElementHelper.ChangeOwnerAndUpdate(d, e);
		}
		/// <summary>
		/// The axis line thickness may be zero but not negative, while tickmark thickness and
		/// length below must be strictly positive. Each validator casts straight to int, so the
		/// value must be a boxed int.
		/// </summary>
		static bool ValidateThickness(object thickness) {
			return ((int)thickness >= 0);
		}
		static bool ValidateTickmarksThickness(object thickness) {
			return (int)thickness > 0;
		}
		static bool ValidateTickmarksLength(object length) {
			return (int)length > 0;
		}
		/// <summary>
		/// Forwards into whichever options object is active at the moment of the change: the
		/// user-set CrosshairAxisLabelOptions, or the default instance when that is null.
		/// </summary>
		static void CrosshairLabelPatternPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			Axis2D self = d as Axis2D;
			if (self != null) {
				self.ActualCrosshairAxisLabelOptions.Pattern = (string)e.NewValue;
			}
		}
		static void CrosshairLabelVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			Axis2D self = d as Axis2D;
			if (self != null) {
				self.ActualCrosshairAxisLabelOptions.Visibility = (bool?)e.NewValue;
			}
		}
		/// <summary>
		/// A null value becomes a new Range and the shared VisualRangeData is reset, so clearing
		/// VisualRange returns the axis to default limits. The rebuilt args make the owner update
		/// see the new object. The range is then bound to the axis's range data, becomes
		/// ActualVisualRange, and is linked to the whole range by CreateMediator.
		/// </summary>
		static void VisualRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			Axis2D self = d as Axis2D;
			if (self != null) {
				Range visualRange = e.NewValue as Range;
				if (visualRange == null) {
					visualRange = new Range();
					self.VisualRangeData.Reset(false);
					e = new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, visualRange);
				}
				visualRange.SetRangeData(self.VisualRangeData);
				self.ActualVisualRange = visualRange;
				self.CreateMediator();
			}
			ChartElementHelper.ChangeOwnerAndUpdate(d, e);
		}
		/// <summary>
		/// Attached property: the overlapping options are stored on each AxisLabel and not on the
		/// axis itself.
		/// </summary>
		[XtraSerializableProperty(XtraSerializationVisibility.Content, true), Category(Categories.Behavior)]
		public static AxisLabelResolveOverlappingOptions GetResolveOverlappingOptions(AxisLabel label) {
			return (AxisLabelResolveOverlappingOptions)label.GetValue(ResolveOverlappingOptionsProperty);
		}
		public static void SetResolveOverlappingOptions(AxisLabel label, AxisLabelResolveOverlappingOptions value) {
			label.SetValue(ResolveOverlappingOptionsProperty, value);
		}
		#endregion
		/// <summary>
		/// These members are never handed a null options object, because
		/// ActualCrosshairAxisLabelOptions falls back to a default instance.
		/// </summary>
		string ICrosshairAxis.LabelPattern { get { return ActualCrosshairAxisLabelOptions.Pattern; } }
		bool ICrosshairAxis.LabelVisible { get { return ActualCrosshairLabelVisibility; } }
		string IPatternHolder.PointPattern { get { return ActualCrosshairAxisLabelOptions.Pattern; } }
		PatternDataProvider IPatternHolder.GetDataProvider(PatternConstants patternConstant) { return new AxisPatternDataProvider(); }
		/// <summary>
		/// An explicit Visibility on the active options wins. Otherwise the chart-wide crosshair
		/// options decide: argument axes use ShowArgumentLabels and value axes use ShowValueLabels.
		/// Without a diagram or chart control the label is hidden.
		/// </summary>
		bool ActualCrosshairLabelVisibility {
			get {
				var visibility = ActualCrosshairAxisLabelOptions.Visibility;
				if (visibility != null)
					return ActualCrosshairAxisLabelOptions.Visibility.Value;
				if ((Diagram2D == null) || (Diagram2D.ChartControl == null))
					return false;
				CrosshairOptions options = Diagram2D.ChartControl.ActualCrosshairOptions;
				if (!IsValuesAxis)
					return options.ShowArgumentLabels;
				else
					return options.ShowValueLabels;
			}
		}

		#region Auto Visible
		/// <summary>
		/// Visibility chosen by layout through ISupportVisibilityControlElement; consulted only
		/// while Visible is null.
		/// </summary>
		bool autoLayoutVisible;
		#endregion
		#region Visual parameters
		[Obsolete]
		AxisRange actualScrollingRange;
		Range actualVisualRange;
		#endregion
		/// <summary>
		/// Created on first access by ActualCrosshairAxisLabelOptions and owned by this axis; used
		/// whenever CrosshairAxisLabelOptions is null.
		/// </summary>
		CrosshairAxisLabelOptions defaultCrosshairAxisLabelOptions;
		/// <summary>
		/// Mirror of the Reverse property, kept current by ReversePropertyChanged; IsReversed and
		/// RangeLimitsUpdated read this field.
		/// </summary>
		bool reverse;
		#region Layout
		[Category(Categories.Layout), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DAlignment")]
		public AxisAlignment Alignment {
			get { return (AxisAlignment)GetValue(AlignmentProperty); }
			set { SetValue(AlignmentProperty, value); }
		}
		/// <summary>
		/// Also reported as ISupportVisibilityControlElement.Priority for layout visibility
		/// decisions.
		/// </summary>
		protected abstract int LayoutPriority { get; }
		#endregion
		[Category(Categories.Behavior), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DReverse")]
		public bool Reverse {
			get { return (bool)GetValue(ReverseProperty); }
			set { SetValue(ReverseProperty, value); }
		}
		[Obsolete("This property is obsolete now. To specify a custom range, use the AxisBase.ActualWholeRange and Axis2D.ActualVisualRange properties instead. For more information, see the corresponding topic in the documentation.")]
		[EditorBrowsable(EditorBrowsableState.Never), DevExpressXpfChartsLocalizedDescription("Axis2DActualScrollingRange")]
		public AxisRange ActualScrollingRange { get { return actualScrollingRange; } }
		/// <summary>
		/// Non-null from construction on. VisualRangePropertyChanged replaces it with the assigned
		/// range, or with a new empty Range when VisualRange is cleared.
		/// </summary>
		[Description(""), Browsable(false)]
		public Range ActualVisualRange {
			get { return actualVisualRange; }
			protected set { actualVisualRange = value; }
		}
		[Obsolete("This property is obsolete now. To specify a custom range, use the Axis2D.VisualRange and AxisBase.WholeRange properties instead. For more information, see the corresponding topic in the documentation.")]
		[Category(Categories.Common), XtraSerializableProperty(XtraSerializationVisibility.Hidden, true), EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DevExpressXpfChartsLocalizedDescription("Axis2DScrollingRange")]
		public AxisRange ScrollingRange { get { return (AxisRange)GetValue(ScrollingRangeProperty); } set { SetValue(ScrollingRangeProperty, value); } }
		[Category(Categories.Common), XtraSerializableProperty(XtraSerializationVisibility.Content, true), DevExpressXpfChartsLocalizedDescription("Axis2DVisualRange")]
		public Range VisualRange {
			get { return (Range)GetValue(VisualRangeProperty); }
			set { SetValue(VisualRangeProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DThickness")]
		public int Thickness {
			get { return (int)GetValue(ThicknessProperty); }
			set { SetValue(ThicknessProperty, value); }
		}
		[Category(Categories.Brushes), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DBrush")]
		public Brush Brush { get { return (Brush)GetValue(BrushProperty); } set { SetValue(BrushProperty, value); } }
		[Category(Categories.Behavior), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksVisible")]
		public bool TickmarksVisible {
			get { return (bool)GetValue(TickmarksVisibleProperty); }
			set { SetValue(TickmarksVisibleProperty, value); }
		}
		[Category(Categories.Behavior), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksMinorVisible")]
		public bool TickmarksMinorVisible {
			get { return (bool)GetValue(TickmarksMinorVisibleProperty); }
			set { SetValue(TickmarksMinorVisibleProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksThickness")]
		public int TickmarksThickness {
			get { return (int)GetValue(TickmarksThicknessProperty); }
			set { SetValue(TickmarksThicknessProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksMinorThickness")]
		public int TickmarksMinorThickness {
			get { return (int)GetValue(TickmarksMinorThicknessProperty); }
			set { SetValue(TickmarksMinorThicknessProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksLength")]
		public int TickmarksLength {
			get { return (int)GetValue(TickmarksLengthProperty); }
			set { SetValue(TickmarksLengthProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksMinorLength")]
		public int TickmarksMinorLength {
			get { return (int)GetValue(TickmarksMinorLengthProperty); }
			set { SetValue(TickmarksMinorLengthProperty, value); }
		}
		[Category(Categories.Presentation), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DTickmarksCrossAxis")]
		public bool TickmarksCrossAxis {
			get { return (bool)GetValue(TickmarksCrossAxisProperty); }
			set { SetValue(TickmarksCrossAxisProperty, value); }
		}
		[Obsolete("The Axis2D.CrosshairLabelPattern property is obsolete now. Use the CrosshairAxisLabelOptions.Pattern property instead."), EditorBrowsable(EditorBrowsableState.Never), Browsable(false), NonTestableProperty]
		public string CrosshairLabelPattern {
			get { return (string)GetValue(CrosshairLabelPatternProperty); }
			set { SetValue(CrosshairLabelPatternProperty, value); }
		}
		[Obsolete("The Axis2D.CrosshairLabelVisibility property is obsolete now. Use the CrosshairAxisLabelOptions.Visibility property instead."), EditorBrowsable(EditorBrowsableState.Never), Browsable(false), NonTestableProperty]
		public bool? CrosshairLabelVisibility {
			get { return (bool?)GetValue(CrosshairLabelVisibilityProperty); }
			set { SetValue(CrosshairLabelVisibilityProperty, value); }
		}
		[Category(Categories.Appearance), DevExpressXpfChartsLocalizedDescription("Axis2DCrosshairLabelTemplate")]
		public DataTemplate CrosshairLabelTemplate {
			get { return (DataTemplate)GetValue(CrosshairLabelTemplateProperty); }
			set { SetValue(CrosshairLabelTemplateProperty, value); }
		}
		[Category(Categories.Appearance), XtraSerializableProperty(XtraSerializationVisibility.Content, true), DevExpressXpfChartsLocalizedDescription("Axis2DCrosshairAxisLabelOptions")]
		public CrosshairAxisLabelOptions CrosshairAxisLabelOptions {
			get { return (CrosshairAxisLabelOptions)GetValue(CrosshairAxisLabelOptionsProperty); }
			set { SetValue(CrosshairAxisLabelOptionsProperty, value); }
		}
		[Category(Categories.Elements), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DLabelVisibilityMode")]
		public AxisLabelVisibilityMode LabelVisibilityMode {
			get { return (AxisLabelVisibilityMode)GetValue(LabelVisibilityModeProperty); }
			set { SetValue(LabelVisibilityModeProperty, value); }
		}

		#region collections
		[Category(Categories.Elements), XtraSerializableProperty(XtraSerializationVisibility.Collection, true, false, true), DevExpressXpfChartsLocalizedDescription("Axis2DConstantLinesBehind")]
		public ConstantLineCollection ConstantLinesBehind {
			get { return (ConstantLineCollection)GetValue(ConstantLinesBehindProperty); }
		}
		[Category(Categories.Elements), XtraSerializableProperty(XtraSerializationVisibility.Collection, true, false, true), DevExpressXpfChartsLocalizedDescription("Axis2DConstantLinesInFront")]
		public ConstantLineCollection ConstantLinesInFront {
			get { return (ConstantLineCollection)GetValue(ConstantLinesInFrontProperty); }
		}
		[Category(Categories.Elements), XtraSerializableProperty(XtraSerializationVisibility.Collection, true, false, true), DevExpressXpfChartsLocalizedDescription("Axis2DStrips")]
		public StripCollection Strips {
			get { return (StripCollection)GetValue(StripsProperty); }
		}
		[Category(Categories.Elements), XtraSerializableProperty(XtraSerializationVisibility.Collection, true, false, true), DevExpressXpfChartsLocalizedDescription("Axis2DCustomLabels")]
		public CustomAxisLabelCollection CustomLabels {
			get { return (CustomAxisLabelCollection)GetValue(CustomLabelsProperty); }
		}
		[Category(Categories.Behavior), XtraSerializableProperty(XtraSerializationVisibility.Collection, true, false, true), DevExpressXpfChartsLocalizedDescription("Axis2DVisibilityInPanes")]
		public VisibilityInPaneCollection VisibilityInPanes {
			get { return (VisibilityInPaneCollection)GetValue(VisibilityInPanesProperty); }
		}
		#endregion
		[Category(Categories.Behavior), XtraSerializableProperty, DevExpressXpfChartsLocalizedDescription("Axis2DVisible")]
		public bool? Visible {
			get { return (bool?)GetValue(VisibleProperty); }
			set { SetValue(VisibleProperty, value); }
		}
		/// <summary>
		/// The XAML writer emits Visible only when it is set explicitly, so the automatic (null)
		/// state is left out of the markup.
		/// </summary>
		public bool ShouldSerializeVisible(System.Windows.Markup.XamlDesignerSerializationManager manager) {
			return Visible != null;
		}
		#region internal
		internal AxisLabelResolveOverlappingCache OverlappingCache { get; set; }
		internal XYDiagram2D Diagram2D { get { return ((IOwnedElement)this).Owner as XYDiagram2D; } }
		internal bool ReverseInternal { get { return reverse; } set { reverse = value; } }
		/// <summary>
		/// Same rule as ISupportVisibilityControlElement.Visible: an explicit value wins, otherwise
		/// the layout-chosen flag.
		/// </summary>
		internal bool ActualVisible { get { return Visible != null ? Visible.Value : autoLayoutVisible; } }
		/// <summary>
		/// Near maps to Left on a vertical axis and Bottom on a horizontal one; Far maps to Right
		/// or Top. Any other value reports a debug failure and falls back to the Near mapping.
		/// </summary>
		internal AxisPosition Position {
			get {
				switch (Alignment) {
					case AxisAlignment.Near:
						return IsVertical ? AxisPosition.Left : AxisPosition.Bottom;
					case AxisAlignment.Far:
						return IsVertical ? AxisPosition.Right : AxisPosition.Top;
					default:
						ChartDebug.Fail("Unknown axis alignment.");
						return IsVertical ? AxisPosition.Left : AxisPosition.Bottom;
				}
			}
		}
		/// <summary>
		/// The default instance is created on the first read, even when user options are set, so a
		/// later reset of CrosshairAxisLabelOptions to null always has a fallback.
		/// </summary>
		internal CrosshairAxisLabelOptions ActualCrosshairAxisLabelOptions {
			get {
				if (defaultCrosshairAxisLabelOptions == null) {
					defaultCrosshairAxisLabelOptions = new CrosshairAxisLabelOptions();
					defaultCrosshairAxisLabelOptions.Owner = this; 
				}
				if (CrosshairAxisLabelOptions != null)
					return CrosshairAxisLabelOptions;
				return defaultCrosshairAxisLabelOptions;
			}
		}

		/// <summary>
		/// Argument axes take the argument line brush and value axes take the value line brush from
		/// the chart's crosshair options. Returns null while the axis is not attached to a diagram
		/// with a chart control.
		/// </summary>
		internal Brush ActualCrosshairLineBrush {
			get { 
				if (Diagram2D != null && Diagram2D.ChartControl != null) {
					if (!IsValuesAxis)
						return Diagram2D.ChartControl.ActualCrosshairOptions.ActualArgumentLineBrush;
					else
						return Diagram2D.ChartControl.ActualCrosshairOptions.ActualValueLineBrush; 
				} else
					return null; 
			}	
		}
		internal Func<GRealSize2D, GRealSize2D> DecreaseSizeDelegate { private get; set; }
		/// <summary>
		/// Supplied by layout; ISupportVisibilityControlElement.Bounds returns an empty rectangle
		/// while it is null.
		/// </summary>
		internal Func<GRealRect2D> GetBoundsDelegate  { private get; set; }
		#endregion

		/// <summary>
		/// Defaults set here: Alignment Near, Reverse false, Thickness 1, both tickmark thicknesses
		/// 1, TickmarksLength 5, TickmarksMinorLength 2, and LabelVisibilityMode Default. Brush is
		/// registered without metadata, so no change callback runs for it.
		/// </summary>
		[Obsolete]
		static Axis2D() {
			VisibleProperty = DependencyPropertyManager.Register("Visible", typeof(bool?),
				typeof(Axis2D), new PropertyMetadata(null, ChartElementHelper.Update));
			AlignmentProperty = DependencyPropertyManager.Register("Alignment", typeof(AxisAlignment), 
				typeof(Axis2D), new PropertyMetadata(AxisAlignment.Near, ChartElementHelper.Update));
			ReverseProperty = DependencyPropertyManager.Register("Reverse", typeof(bool), typeof(Axis2D), new PropertyMetadata(false, ReversePropertyChanged));
			ThicknessProperty = DependencyPropertyManager.Register("Thickness", typeof(int), 
				typeof(Axis2D), new PropertyMetadata(1, ChartElementHelper.Update), ValidateThickness);
			BrushProperty = DependencyPropertyManager.Register("Brush", typeof(Brush), typeof(Axis2D));
			TickmarksVisibleProperty = DependencyPropertyManager.Register("TickmarksVisible", typeof(bool), 
				typeof(Axis2D), new PropertyMetadata(true, ChartElementHelper.Update));
			TickmarksMinorVisibleProperty = DependencyPropertyManager.Register("TickmarksMinorVisible", typeof(bool), 
				typeof(Axis2D), new PropertyMetadata(true, ChartElementHelper.Update));
			TickmarksThicknessProperty = DependencyPropertyManager.Register("TickmarksThickness", typeof(int), 
				typeof(Axis2D), new PropertyMetadata(1, ChartElementHelper.Update), ValidateTickmarksThickness);
			TickmarksMinorThicknessProperty = DependencyPropertyManager.Register("TickmarksMinorThickness", typeof(int), 
				typeof(Axis2D), new PropertyMetadata(1, ChartElementHelper.Update), ValidateTickmarksThickness);
			TickmarksLengthProperty = DependencyPropertyManager.Register("TickmarksLength", typeof(int), 
				typeof(Axis2D), new PropertyMetadata(5, ChartElementHelper.Update), ValidateTickmarksLength);
			TickmarksMinorLengthProperty = DependencyPropertyManager.Register("TickmarksMinorLength", typeof(int), 
				typeof(Axis2D), new PropertyMetadata(2, ChartElementHelper.Update), ValidateTickmarksLength);
			TickmarksCrossAxisProperty = DependencyPropertyManager.Register("TickmarksCrossAxis", typeof(bool), 
				typeof(Axis2D), new PropertyMetadata(false, ChartElementHelper.Update));
			CrosshairAxisLabelOptionsProperty = DependencyPropertyManager.Register("CrosshairAxisLabelOptions", typeof(CrosshairAxisLabelOptions),
				typeof(Axis2D), new PropertyMetadata(null, CrosshairAxisLabelOptionsPropertyChanged), null);
			CrosshairLabelTemplateProperty = DependencyPropertyManager.Register("CrosshairLabelTemplate", typeof(DataTemplate),
				typeof(Axis2D), new PropertyMetadata(null), null);
			ResolveOverlappingOptionsProperty = DependencyPropertyManager.RegisterAttached("ResolveOverlappingOptions", typeof(AxisLabelResolveOverlappingOptions), 
				typeof(Axis2D), new PropertyMetadata(AxisLabel.ResolveOverlappingOptionsPropertyChanged));
			LabelVisibilityModeProperty = DependencyPropertyManager.Register("LabelVisibilityMode", typeof(AxisLabelVisibilityMode),
				typeof(Axis2D), new PropertyMetadata(AxisLabelVisibilityMode.Default, ChartElementHelper.Update));
			// VisualRange is registered with no default value. Until it is assigned, the range
			// created in the constructor serves as ActualVisualRange.
			VisualRangeProperty = DependencyPropertyManager.Register("VisualRange", typeof(Range), typeof(Axis2D), new PropertyMetadata(VisualRangePropertyChanged));
			#region obsolete
			CrosshairLabelPatternProperty = DependencyPropertyManager.Register("CrosshairLabelPattern", typeof(string), typeof(Axis2D), new PropertyMetadata("", CrosshairLabelPatternPropertyChanged));
			CrosshairLabelVisibilityProperty = DependencyPropertyManager.Register("CrosshairLabelVisibility", typeof(bool?), typeof(Axis2D), new PropertyMetadata(null, CrosshairLabelVisibilityPropertyChanged));
			ScrollingRangeProperty = DependencyPropertyManager.Register("ScrollingRange", typeof(AxisRange), typeof(Axis2D), new PropertyMetadata(ScrollingRangePropertyChanged));
			#endregion
		}
		/// <summary>
		/// The visual range is bound to VisualRangeData before CreateMediator links it with the
		/// whole range. CustomLabels is owned by ActualLabel rather than by the axis, and
		/// LabelPropertyChanged re-points it when the label changes.
		/// </summary>
		public Axis2D() {
			BeginInit();
			actualVisibilityInPanes = new ActualAxisVisibilityInPanes(this);
			actualScrollingRange = new AxisRange();
			actualScrollingRange.ChangeOwner(null, this);
			actualVisualRange = new Range();
			actualVisualRange.ChangeOwner(null, this);
			actualVisualRange.SetRangeData(VisualRangeData);
			CreateMediator();
			this.SetValue(ConstantLinesBehindPropertyKey, ChartElementHelper.CreateInstance<ConstantLineCollection>(this));
			this.SetValue(ConstantLinesInFrontPropertyKey, ChartElementHelper.CreateInstance<ConstantLineCollection>(this));
			this.SetValue(StripsPropertyKey, ChartElementHelper.CreateInstance<StripCollection>(this));
			this.SetValue(CustomLabelsPropertyKey, ChartElementHelper.CreateInstance<CustomAxisLabelCollection>(ActualLabel));
			this.SetValue(VisibilityInPanesPropertyKey, ChartElementHelper.CreateInstance<VisibilityInPaneCollection>(this));
			EndInit();
		}

		#region ILineOwner
		/// <summary>
		/// Builds a new list on every read, with the behind lines first and then the in-front
		/// lines.
		/// </summary>
		protected override IEnumerable<IConstantLine> ConstantLinesImpl {
			get {
				List<IConstantLine> lines = new List<IConstantLine>();
				lines.AddRange(ConstantLinesBehind);
				lines.AddRange(ConstantLinesInFront);
				return lines;
			}
		}
		protected override IEnumerable<IStrip> StripsImpl { get { return Strips; } }
		protected override IEnumerable<ICustomAxisLabel> CustomLabelsImpl { get { return CustomLabels; } }
		#endregion
		/// <summary>
		/// Mirrors axis geometry for its side: a Left axis is flipped on both axes, Top and Right
		/// axes only vertically, and a Bottom axis is left unchanged.
		/// </summary>
		System.Windows.Media.Transform ITransformable.GeometryTransform {
			get {
				switch (Position) {
					case AxisPosition.Left:
						return new ScaleTransform { ScaleX = -1, ScaleY = -1 };
					case AxisPosition.Top:
					case AxisPosition.Right:
						return new ScaleTransform { ScaleY = -1 };
					default:
						return new MatrixTransform { Matrix = Matrix.Identity };
				}
			}
		}
		#region ICrosshair
		protected override GRealRect2D GetLabelBounds(Pane pane) {
			return pane.GetLabelBounds(this);
		}
		#endregion
		#region one layer
		#region Unified charts
		protected override bool CanShowCustomWithAutoLabels { get { return LabelVisibilityMode == AxisLabelVisibilityMode.AutoGeneratedAndCustom; } }
		protected internal override AxisAlignment ActualAlignment { get { return Alignment; } }
		protected internal override bool IsReversed { get { return ReverseInternal; } }
		protected internal override bool ShouldRotateTitle { get { return IsVertical; } }
		protected internal override AxisVisibilityInPanes ActualVisibilityInPanes { get { return actualVisibilityInPanes; } }
		#endregion
		#endregion
		#region IResolveLabelsOverlappingAxis
		AxisLabelResolveOverlappingCache IResolveLabelsOverlappingAxis.OverlappingCache { get { return OverlappingCache; } set { OverlappingCache = value; } }
		#endregion
		#region Obsolete
		/// <summary>
		/// Recomputes the obsolete ScrollingRange limits for this axis when one was assigned;
		/// called from UpdateUserValues.
		/// </summary>
		[Obsolete]
		void DeserializeObsolete() {
			if (ScrollingRange != null) 
				ScrollingRange.UpdateMinMaxValues(this);
		}
		#endregion
		#region ILinesOwner
		/// <summary>
		/// Adds a legend item only for lines that produce one and whose ActualLegend is the
		/// requested legend, so each legend collects just its own lines.
		/// </summary>
		void FillConstantLinesLegendItems(IList<LegendItem> legendItems, IEnumerable<ConstantLine> constantLines, Legend legend) {
			LegendItem legendItem;
			foreach (ConstantLine line in constantLines) {
				legendItem = line.GetLegendItem();
				if (legendItem != null && line.ActualLegend == legend)
					legendItems.Add(legendItem);
			}
		}
		#endregion
		#region ISupportVisibilityControlElement Members
		int ISupportVisibilityControlElement.Priority { get { return LayoutPriority; } }
		/// <summary>
		/// The setter is ignored while Visible holds an explicit value, so layout cannot override a
		/// visibility the user set.
		/// </summary>
		bool ISupportVisibilityControlElement.Visible {
			get { return Visible != null ? Visible.Value : autoLayoutVisible; }
			set {
				if (!Visible.HasValue)
					autoLayoutVisible = value;
			}
		}
		GRealRect2D ISupportVisibilityControlElement.Bounds { get { return GetBoundsDelegate == null ? new GRealRect2D() : GetBoundsDelegate(); } }
		VisibilityElementOrientation ISupportVisibilityControlElement.Orientation {
			get { return IsVertical ? VisibilityElementOrientation.Vertical : VisibilityElementOrientation.Horizontal; }
		}
		#endregion
		#region internal
		/// <summary>
		/// Items are appended behind lines first, then in-front lines, which fixes their order in
		/// the legend.
		/// </summary>
		internal void FillConstantLinesLegendItems(IList<LegendItem> legendItems, Legend legend) {
			FillConstantLinesLegendItems(legendItems, ConstantLinesBehind, legend);
			FillConstantLinesLegendItems(legendItems, ConstantLinesInFront, legend);
		}
		/// <summary>
		/// A strip is listed only if it has non-empty legend text, is visible and targets this
		/// legend. Its item uses the strip's own brush.
		/// </summary>
		internal void FillStripsLegendItems(IList<LegendItem> legendItems, Legend legend) {
			string legendText;
			foreach (Strip strip in Strips) {
				legendText = strip.LegendText;
				if (!string.IsNullOrEmpty(legendText) && strip.Visible && strip.ActualLegend == legend)
					legendItems.Add(new LegendItem(strip, strip, legendText, strip.Brush));
			}
		}
		/// <summary>
		/// Updates scroll bars only in panes where this axis is the primary X or Y axis; in any
		/// other pane the axis has no scroll bar here. Positions are fractions of the whole range,
		/// e.g. whole 0..100 with visual 20..50 gives 0.2..0.5. On a reversed axis they are
		/// mirrored, giving 1-0.5=0.5 and 1-0.2=0.8.
		/// </summary>
		internal void RangeLimitsUpdated() {
			XYDiagram2D diagram = this.Diagram2D;
			if (diagram != null) {
				AxisPaneContainer container = diagram.AxisPaneContainer;
				PaneAxesContainerRepository paneAxesContainerRepostory = diagram.PaneAxesContainerRepository;
				if (container != null && paneAxesContainerRepostory != null) {
					IList<IPane> panes = container.GetPanes(this);
					if (panes != null) {
						foreach (Pane pane in panes) {
							PaneAxesContainer paneAxesContainer = paneAxesContainerRepostory.GetContainer(pane);
							if (paneAxesContainer != null) {
								ScrollBarItem scrollBar;
								if (paneAxesContainer.PrimaryAxisX == this)
									scrollBar = pane.AxisXScrollBarItem;
								else if (paneAxesContainer.PrimaryAxisY == this)
									scrollBar = pane.AxisYScrollBarItem;
								else
									scrollBar = null;
								if (scrollBar != null) {
									IMinMaxValues visual = ((IAxisData)this).VisualRange;
									IMinMaxValues wholeRange = ((IAxisData)this).WholeRange;
									double wholeMin = wholeRange.Min;
									double wholeDelta = wholeRange.Delta;
									if (IsReversed) {
										scrollBar.MinPosition = 1 - (visual.Max - wholeMin) / wholeDelta;
										scrollBar.MaxPosition = 1 - (visual.Min - wholeMin) / wholeDelta;
									} else {
										scrollBar.MinPosition = (visual.Min - wholeMin) / wholeDelta;
										scrollBar.MaxPosition = (visual.Max - wholeMin) / wholeDelta;
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds a fresh mapping over the pane viewport on each call, converts a pixel coordinate
		/// along the given length to an internal axis value, and works together with CalcAxisValue.
		/// </summary>
		internal double CalcInternalValue(Pane pane, double coordinate, double length) {
			IAxisMapping mapping = CreateMapping(pane.Viewport);
			return mapping.GetInternalCoord(coordinate, length);
		}
		internal double CalcAxisValue(Pane pane, double valueInternal) {
			IAxisMapping mapping = CreateMapping(pane.Viewport);
			return mapping.GetAxisValue(valueInternal);
		}
		/// <summary>
		/// Both ends are inclusive and the check is against the visual range, not the whole range.
		/// </summary>
		internal bool IsValueInRange(double value) {
			IMinMaxValues range = ((IAxisData)this).VisualRange;
			return value >= range.Min && value <= range.Max;
		}
		#endregion
		/// <summary>
		/// The mapping length is the bounds height for vertical axes and the width for horizontal
		/// ones.
		/// </summary>
		protected internal override IAxisMapping CreateMapping(Rect bounds) {
			return new AxisMappingEx(this, IsVertical ? bounds.Height : bounds.Width);
		}
		#region ILabelsOwner
		/// <summary>
		/// Keeps the CustomLabels collection owned by the current ActualLabel after the label
		/// property changes.
		/// </summary>
		protected override void LabelPropertyChanged() {
			((IOwnedElement)CustomLabels).Owner = ActualLabel;
		}
		#endregion
		/// <summary>
		/// The scrolling range limits and the strip limits depend on the scale type, so both are
		/// recomputed after the base class has updated.
		/// </summary>
		protected override void ScaleTypeUpdated() {
			base.ScaleTypeUpdated();
			if (actualScrollingRange != null)
				actualScrollingRange.UpdateMinMaxValues(this);
			foreach (Strip strip in Strips) {
				strip.UpdateMinMaxLimits();
			}
		}
		/// <summary>
		/// Positions are measured from the bottom for vertical axes, so y is flipped. For example,
		/// a height of 200 and a position of 50 draw a horizontal line at y=150. Horizontal axes
		/// draw a vertical line at x=position across the full height.
		/// </summary>
		protected internal override GridLineGeometry CreateGridLineGeometry(Rect axisBounds, IAxisMapping mapping, double axisValue, int thickness) {
			double position = Render2DHelper.CorrectLinePosition(mapping.GetRoundedClampedAxisValue(axisValue), thickness);
			Point p1, p2;
			if (IsVertical) {
				p1 = new Point(0, axisBounds.Height - position);
				p2 = new Point(axisBounds.Width, axisBounds.Height - position);
			} else {
				p1 = new Point(position, 0);
				p2 = new Point(position, axisBounds.Height);
			}
			return new GridLineGeometry(GridLineType.Polyline, new List<Point>() { p1, p2 });
		}
		/// <summary>
		/// Flipping y for vertical axes, or a reversed axis, can put the far edge before the near
		/// edge, so Min and Max order the corners. Example: height 200 with coordinates 40 and 90
		/// gives y from 110 to 160.
		/// </summary>
		protected internal override InterlaceGeometry CreateInterlaceGeometry(Rect axisBounds, IAxisMapping mapping, double nearAxisValue, double farAxisValue) {
			double nearCoord = mapping.GetRoundedClampedAxisValue(nearAxisValue);
			double farCoord = mapping.GetRoundedClampedAxisValue(farAxisValue);
			Point topLeft, rightBottom;
			if (IsVertical) {
				nearCoord = axisBounds.Height - nearCoord;
				farCoord = axisBounds.Height - farCoord;
				Render2DHelper.CorrectBounds(ref nearCoord, ref farCoord);
				topLeft = new Point(0, Math.Min(nearCoord, farCoord));
				rightBottom = new Point(axisBounds.Width, Math.Max(nearCoord, farCoord));
			} else {
				Render2DHelper.CorrectBounds(ref nearCoord, ref farCoord);
				topLeft = new Point(Math.Min(nearCoord, farCoord), 0);
				rightBottom = new Point(Math.Max(nearCoord, farCoord), axisBounds.Height);
			}
			return new InterlaceGeometry(InterlaceType.Rectangle, new List<Point> { topLeft, rightBottom }, new List<Point>(), new Rect(topLeft, rightBottom));
		}
		/// <summary>
		/// No reference to the resolver is kept; any link it makes lives in the two range objects
		/// passed to it. It runs again each time the visual range is replaced.
		/// </summary>
		protected internal override void CreateMediator() {
			new Range.MediatorResolver(ActualVisualRange, ActualWholeRange);
		}
		internal void UpdateVisibilityInPanes() {
			actualVisibilityInPanes.UpdateVisibilityInPanes(VisibilityInPanes);
		}
		/// <summary>
		/// The base values are updated first, then the obsolete scrolling range, then the visual
		/// range limits for this axis.
		/// </summary>
		protected internal override void UpdateUserValues() {
			base.UpdateUserValues();
			DeserializeObsolete();
			if (ActualVisualRange != null)
				ActualVisualRange.UpdateMinMaxValues(this);
		}
		/// <summary>
		/// Finishes deserialization for pane visibility entries, then behind lines, then in-front
		/// lines, then strips.
		/// </summary>
		internal void CompleteDeserializing() {
			foreach (VisibilityInPane visibilityInPane in VisibilityInPanes) {
				visibilityInPane.CompleteDeserializing();
			}
			foreach (ConstantLine line in ConstantLinesBehind) {
				line.CompleteDeserializing();
			}
			foreach (ConstantLine line in ConstantLinesInFront) {
				line.CompleteDeserializing();
			}
			foreach (Strip strip in Strips) {
				strip.CompleteDeserializing();
			}
		}
	}
	#endregion
}

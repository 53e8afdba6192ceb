// Stand-in for the chart library's ChartControl. Written from the program's caller,
// ViewModels/TimeChartControlModel.cs: CreateXY, AddPrimitive, Primitives, PrimitiveDataRange and
// RedrawPlotLines.
namespace Swordfish.NET.Charts
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// A plain line chart: its primitives are drawn as polylines on a canvas scaled to their
    /// common data range, with a legend in the top right corner.
    /// </summary>
    public class ChartControl : Control
    {
        /// <summary>
        /// Space in pixels between the canvas edge and the plotted range.
        /// </summary>
        private const double PlotMargin = 6;

        /// <summary>
        /// Size in pixels of a point mark.
        /// </summary>
        private const double PointSize = 4;

        private readonly List<ChartPrimitive> primitives = new List<ChartPrimitive>();
        private Canvas canvas;
        private StackPanel legend;

        static ChartControl()
        {
            // Nothing in the chart takes keyboard input.
            FocusableProperty.OverrideMetadata(typeof(ChartControl), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new chart with its template: the canvas under a legend.
        /// </summary>
        public ChartControl()
        {
            Template = CreateTemplate();
            Primitives = new ReadOnlyCollection<ChartPrimitive>(primitives);
        }

        /// <summary>
        /// Gets the lines of the chart, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<ChartPrimitive> Primitives { get; private set; }

        /// <summary>
        /// Gets the smallest rectangle, in data coordinates, that holds every point of every line;
        /// <see cref="Rect.Empty"/> while there are no points.
        /// </summary>
        public Rect PrimitiveDataRange
        {
            get
            {
                Rect range = Rect.Empty;
                foreach (ChartPrimitive primitive in primitives)
                {
                    foreach (Point point in primitive.Points)
                    {
                        range.Union(point);
                    }
                }

                return range;
            }
        }

        /// <summary>
        /// Makes a new line for this chart; it is shown once passed to <see cref="AddPrimitive"/>.
        /// </summary>
        public ChartPrimitiveXY CreateXY()
        {
            return new ChartPrimitiveXY();
        }

        /// <summary>
        /// Adds a line to the chart; it is drawn on the next <see cref="RedrawPlotLines"/>.
        /// </summary>
        public void AddPrimitive(ChartPrimitive primitive)
        {
            primitives.Add(primitive);
        }

        /// <summary>
        /// Draws every line and the legend again from the current points and settings.
        /// </summary>
        public void RedrawPlotLines()
        {
            if (canvas == null || legend == null)
            {
                return;
            }

            canvas.Children.Clear();
            legend.Children.Clear();

            foreach (ChartPrimitive primitive in primitives)
            {
                if (primitive.LegendColor.A != 0)
                {
                    legend.Children.Add(CreateLegendEntry(primitive));
                }
            }

            Rect range = PrimitiveDataRange;
            double width = canvas.ActualWidth - 2 * PlotMargin;
            double height = canvas.ActualHeight - 2 * PlotMargin;
            if (range.IsEmpty || width <= 0 || height <= 0)
            {
                return;
            }

            // A range without width or height is drawn across the middle of the canvas.
            double scaleX = range.Width > 0 ? width / range.Width : 0;
            double scaleY = range.Height > 0 ? height / range.Height : 0;
            double offsetX = range.Width > 0 ? PlotMargin : PlotMargin + width / 2;
            double offsetY = range.Height > 0 ? PlotMargin : PlotMargin + height / 2;

            foreach (ChartPrimitive primitive in primitives)
            {
                var brush = new SolidColorBrush(primitive.LineColor);
                var line = new Polyline
                {
                    Stroke = brush,
                    StrokeThickness = primitive.LineThickness,
                    StrokeLineJoin = PenLineJoin.Round,
                    IsHitTestVisible = primitive.IsHitTest,
                };
                if (primitive.IsDashed)
                {
                    line.StrokeDashArray = new DoubleCollection { 4, 2 };
                }

                if (primitive.IsHitTest)
                {
                    line.ToolTip = primitive.Label;
                }

                foreach (Point point in primitive.Points)
                {
                    // Screen y grows downwards, data y upwards.
                    var screen = new Point(
                        offsetX + (point.X - range.Left) * scaleX,
                        offsetY + (range.Bottom - point.Y) * scaleY);
                    line.Points.Add(screen);

                    if (primitive.ShowPoints)
                    {
                        var mark = new Rectangle
                        {
                            Width = PointSize,
                            Height = PointSize,
                            Fill = brush,
                            IsHitTestVisible = false,
                        };
                        Canvas.SetLeft(mark, screen.X - PointSize / 2);
                        Canvas.SetTop(mark, screen.Y - PointSize / 2);
                        canvas.Children.Add(mark);
                    }
                }

                canvas.Children.Add(line);
            }
        }

        /// <summary>
        /// Hooks up the parts of the template and draws the lines.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (canvas != null)
            {
                canvas.SizeChanged -= Canvas_SizeChanged;
            }

            base.OnApplyTemplate();

            canvas = GetTemplateChild("PART_Canvas") as Canvas;
            legend = GetTemplateChild("PART_Legend") as StackPanel;
            if (canvas != null)
            {
                canvas.SizeChanged += Canvas_SizeChanged;
            }

            RedrawPlotLines();
        }

        private static ControlTemplate CreateTemplate()
        {
            var plot = new FrameworkElementFactory(typeof(Canvas), "PART_Canvas");
            plot.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            plot.SetValue(UIElement.ClipToBoundsProperty, true);

            var legendPanel = new FrameworkElementFactory(typeof(StackPanel), "PART_Legend");
            legendPanel.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            legendPanel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            legendPanel.SetValue(FrameworkElement.MarginProperty, new Thickness(PlotMargin));
            legendPanel.SetValue(UIElement.IsHitTestVisibleProperty, false);

            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(plot);
            root.AppendChild(legendPanel);

            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            frame.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            frame.AppendChild(root);

            return new ControlTemplate(typeof(ChartControl)) { VisualTree = frame };
        }

        private static UIElement CreateLegendEntry(ChartPrimitive primitive)
        {
            var entry = new StackPanel { Orientation = Orientation.Horizontal };
            var swatch = new Line
            {
                X1 = 0,
                Y1 = 0,
                X2 = 16,
                Y2 = 0,
                Stroke = new SolidColorBrush(primitive.LegendColor),
                StrokeThickness = 3,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0),
            };
            entry.Children.Add(swatch);
            entry.Children.Add(new TextBlock { Text = primitive.Label });
            return entry;
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RedrawPlotLines();
        }
    }
}

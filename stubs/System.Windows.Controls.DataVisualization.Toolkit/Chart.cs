// Stand-in for the data visualization toolkit's Chart. Written from the program's caller,
// ViewModels/TimeChartControlModel.cs, which enumerates, clears and fills Chart.Series.
namespace System.Windows.Controls.DataVisualization.Charting
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Media;

    /// <summary>
    /// A plain line chart: every series in <see cref="Series"/> is drawn over the whole area, all
    /// on one scale that holds every point; each series gets the next colour of a fixed palette.
    /// </summary>
    public class Chart : FrameworkElement
    {
        private static readonly Color[] Palette =
        {
            Colors.RoyalBlue, Colors.Firebrick, Colors.ForestGreen, Colors.DarkOrange, Colors.MediumPurple, Colors.Teal,
        };

        /// <summary>
        /// Space in pixels between the edge and the plotted range.
        /// </summary>
        private const double PlotMargin = 6;

        /// <summary>
        /// The series that are currently visual children, so that they can be let go when the
        /// collection is cleared.
        /// </summary>
        private readonly List<LineSeries> shown = new List<LineSeries>();

        private readonly ObservableCollection<ISeries> series = new ObservableCollection<ISeries>();

        /// <summary>
        /// Initializes a new, empty chart.
        /// </summary>
        public Chart()
        {
            series.CollectionChanged += Series_CollectionChanged;
        }

        /// <summary>
        /// Gets the series of the chart.
        /// </summary>
        public Collection<ISeries> Series
        {
            get { return series; }
        }

        /// <inheritdoc />
        protected override int VisualChildrenCount
        {
            get { return shown.Count; }
        }

        /// <summary>
        /// Maps a data point to a position in an area of the given size, for the given data range.
        /// </summary>
        internal static Point ToScreen(Point point, Rect range, Size size)
        {
            double width = size.Width - 2 * PlotMargin;
            double height = size.Height - 2 * PlotMargin;

            // A range without width or height is drawn across the middle.
            double x = range.Width > 0 ? PlotMargin + (point.X - range.Left) * width / range.Width : PlotMargin + width / 2;
            double y = range.Height > 0 ? PlotMargin + (range.Bottom - point.Y) * height / range.Height : PlotMargin + height / 2;
            return new Point(x, y);
        }

        /// <summary>
        /// Gets the smallest rectangle that holds every point of every series.
        /// </summary>
        internal Rect DataRange()
        {
            Rect range = Rect.Empty;
            foreach (LineSeries line in shown)
            {
                foreach (Point point in line.Points)
                {
                    range.Union(point);
                }
            }

            return range;
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            return shown[index];
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (LineSeries line in shown)
            {
                line.Measure(availableSize);
            }

            return new Size(0, 0);
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (LineSeries line in shown)
            {
                line.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }

        /// <summary>
        /// Draws the frame; and, as the scale depends on every series, redraws them all.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Gray, 1), new Rect(RenderSize));
            foreach (LineSeries line in shown)
            {
                line.InvalidateVisual();
            }
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (LineSeries line in shown)
            {
                RemoveVisualChild(line);
                line.Owner = null;
            }

            shown.Clear();
            foreach (ISeries item in series)
            {
                var line = item as LineSeries;
                if (line != null && line.Owner == null)
                {
                    line.Owner = this;
                    var pen = new Pen(new SolidColorBrush(Palette[shown.Count % Palette.Length]), 1.5);
                    pen.Freeze();
                    line.Pen = pen;
                    shown.Add(line);
                    AddVisualChild(line);
                }
            }

            InvalidateMeasure();
            InvalidateVisual();
        }
    }
}

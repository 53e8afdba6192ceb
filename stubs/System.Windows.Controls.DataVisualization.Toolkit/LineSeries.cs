// Stand-in for the data visualization toolkit's LineSeries. Written from the program's caller,
// ViewModels/TimeChartControlModel.cs, which casts the chart's series to it and calls
// UpdateLayout; ItemsSource gives it the points, in the shape of the model's Data lists.
namespace System.Windows.Controls.DataVisualization.Charting
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    /// A line through (x, y) pairs, drawn by the <see cref="Chart"/> that holds it over the whole
    /// plot area, on the scale the chart shares between its series.
    /// </summary>
    public class LineSeries : FrameworkElement, ISeries
    {
        private IEnumerable<KeyValuePair<double, double>> itemsSource;

        /// <summary>
        /// Gets or sets the points as (x, y) pairs, x being the key.
        /// </summary>
        public IEnumerable<KeyValuePair<double, double>> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                if (Owner != null)
                {
                    Owner.InvalidateVisual();
                }

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Gets or sets the chart that shows the series; set by the chart.
        /// </summary>
        internal Chart Owner { get; set; }

        /// <summary>
        /// Gets or sets the pen the chart gave the series.
        /// </summary>
        internal Pen Pen { get; set; }

        /// <summary>
        /// Gets the points; none while <see cref="ItemsSource"/> is not set.
        /// </summary>
        internal IEnumerable<Point> Points
        {
            get
            {
                return itemsSource == null
                    ? Enumerable.Empty<Point>()
                    : itemsSource.Select(pair => new Point(pair.Key, pair.Value));
            }
        }

        /// <summary>
        /// Draws the line on the chart's scale.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Owner == null || Pen == null)
            {
                return;
            }

            Rect range = Owner.DataRange();
            Point? previous = null;
            foreach (Point point in Points)
            {
                Point screen = Chart.ToScreen(point, range, RenderSize);
                if (previous.HasValue)
                {
                    drawingContext.DrawLine(Pen, previous.Value, screen);
                }

                previous = screen;
            }
        }
    }
}

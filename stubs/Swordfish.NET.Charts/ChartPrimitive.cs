// Stand-in for the chart library's ChartPrimitive (one plotted line). Written from the program's
// caller, ViewModels/TimeChartControlModel.cs.
namespace Swordfish.NET.Charts
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// One line of a <see cref="ChartControl"/>: its points, its look and its legend entry.
    /// Changes show after <see cref="ChartControl.RedrawPlotLines"/>.
    /// </summary>
    public class ChartPrimitive
    {
        /// <summary>
        /// Initializes a new line: black, 1 wide, solid, without point marks.
        /// </summary>
        public ChartPrimitive()
        {
            Label = string.Empty;
            LineColor = Colors.Black;
            LegendColor = Colors.Black;
            LineThickness = 1;
        }

        /// <summary>
        /// Gets or sets the name shown in the legend and in the line's tool tip.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the colour of the line and of its point marks.
        /// </summary>
        public Color LineColor { get; set; }

        /// <summary>
        /// Gets or sets the colour of the line's legend entry; a fully transparent colour leaves
        /// the line out of the legend.
        /// </summary>
        public Color LegendColor { get; set; }

        /// <summary>
        /// Gets or sets whether the line is drawn dashed.
        /// </summary>
        public bool IsDashed { get; set; }

        /// <summary>
        /// Gets or sets whether the line reacts to the mouse (shows its label as a tool tip).
        /// </summary>
        public bool IsHitTest { get; set; }

        /// <summary>
        /// Gets or sets whether each point gets a small mark.
        /// </summary>
        public bool ShowPoints { get; set; }

        /// <summary>
        /// Gets or sets the width of the line.
        /// </summary>
        public double LineThickness { get; set; }

        /// <summary>
        /// Gets the points in data coordinates, in the order they were added.
        /// </summary>
        internal List<Point> Points { get; } = new List<Point>();
    }
}

// Stand-in for the chart library's ChartPrimitiveXY (a line through x/y points). Written from the
// program's caller, ViewModels/TimeChartControlModel.cs.
namespace Swordfish.NET.Charts
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// A line through points given as x/y pairs; make one with <see cref="ChartControl.CreateXY"/>.
    /// </summary>
    public class ChartPrimitiveXY : ChartPrimitive
    {
        /// <summary>
        /// A colour kept by the program for the line (it restores LineColor from it after hiding
        /// the line as Transparent); the chart itself does not read it.
        /// </summary>
        public Color tmpColor;

        /// <summary>
        /// Appends a point to the line.
        /// </summary>
        public void AddPoint(double x, double y)
        {
            Points.Add(new Point(x, y));
        }
    }
}

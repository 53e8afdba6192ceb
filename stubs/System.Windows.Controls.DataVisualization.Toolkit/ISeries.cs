// Stand-in for the data visualization toolkit's ISeries. Written from the program's caller,
// ViewModels/TimeChartControlModel.cs, which only keeps series in a Collection<ISeries>.
namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// A series that a <see cref="Chart"/> can show.
    /// </summary>
    public interface ISeries
    {
    }
}

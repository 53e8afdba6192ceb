/*
 * Keeps a live chart of device parameters in step with the nodes the user has put on it.
 * AddDataSource files each node in the static graphData dictionary under a label key and creates a
 * chart line with the same label. On each tick, UpdateData2 reads every registered node's current
 * value and passes it to UpdateGraph, which appends it to the line whose label matches.
 * ShowHideDataSource hides or restores a line, and RemoveDataSource hides it and drops its key.
 * Every lookup rebuilds the label from the node with the same RDO and RDO244 rules, so these
 * methods only find each other's lines while those rules agree.
 */
namespace SOLDERIA.ViewModels
{
    using Base;
    using Converters;
    using Enums;
    using Helpers;
    using Models;
    using Swordfish.NET.Charts;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.DataVisualization.Charting;
    using System.Windows.Media;

    /// <summary>
    /// Class of TimeChartControlModel.
    /// </summary>
    public class TimeChartControlModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the IsStop.
        /// </summary>
        /// <value>
        /// The IsStop.
        /// </value>
        public bool IsStop
        {
            get { return isStop; }
            set
            {
                isStop = value;
                OnPropertyChanged("IsStop");
            }
        }
        private bool isStop;

        /// <summary>
        /// Gets or sets the IsStart.
        /// </summary>
        /// <value>
        /// The IsStart.
        /// </value>
        public bool IsStart
        {
            get { return isStart; }
            set
            {
                isStart = value;
                OnPropertyChanged("IsStart");
            }
        }
        private bool isStart = true;

        /// <summary>
        /// Gets or sets the Data.
        /// </summary>
        /// <value>
        /// The Data.
        /// </value>
        public List<List<KeyValuePair<double, double>>> Data
        {
            get { return data; }
            set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }
        /// <summary>
        /// Starts as an empty list, so Data is not null until a caller assigns null.
        /// </summary>
        private List<List<KeyValuePair<double, double>>> data = new List<List<KeyValuePair<double, double>>>();

        /// <summary>
        /// Static, so every instance of this class shares it. Each key is the label of a chart
        /// line, and the set of keys decides which nodes UpdateData2 samples and which lines it
        /// extends.
        /// </summary>
        public static Dictionary<string, TimeSheetData> graphData = new Dictionary<string, TimeSheetData>();

        /// <summary>
        /// Gets or sets the SecondInterval.
        /// </summary>
        public int SecondInterval
        {
            get { return secondInterval; }
            // Unlike the other properties, this setter raises no PropertyChanged, so a binding to
            // SecondInterval is not told when the value changes.
            set
            {
                secondInterval = value;
            }
        }
        private int secondInterval;

        /// <summary>
        /// Gets or sets the Series.
        /// </summary>
        /// <value>
        /// The Series.
        /// </value>
        public List<LineSeries> Series
        {
            get { return series; }
            set
            {
                series = value;
                OnPropertyChanged("Series");
            }
        }
        private List<LineSeries> series;

        /// <summary>
        /// Holds the series that UpdateData puts back into a DataVisualization chart after it
        /// clears that chart's series.
        /// </summary>
        private Collection<ISeries> _lSeries = new Collection<ISeries>();

        /// <summary>
        /// Returns without doing anything when tsData is null. Otherwise it marks the node as
        /// plotted and files it. Dictionary.Add throws ArgumentException if the key is already
        /// present. AddDataSource calls this before it creates the line, so adding a node twice
        /// under the same label throws out of AddDataSource and no second line is created.
        /// </summary>
        private void AddToGraph(string key, TimeSheetData tsData)
        {
            if (tsData == null)
                return;

            if (tsData.Node != null)
                tsData.Node.IsOnGraph = true;

            graphData.Add(key, tsData);
        }

        /// <summary>
        /// Clears IsOnGraph only when the key exists and its entry has a node. Dictionary.Remove on
        /// a missing key just returns false. Any exception, such as ArgumentNullException for a
        /// null key, is caught and ignored, so this method does not throw.
        /// </summary>
        private void RemoveFromGraph(string key)
        {
            try
            {
                if (graphData.ContainsKey(key))
                {
                    if (graphData[key].Node != null)
                        graphData[key].Node.IsOnGraph = false;
                }

                graphData.Remove(key);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Add DataSource to chart.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="node">The node.</param>
        public void AddDataSource(ChartControl chart, DeviceNode node, Color color)
        {
            int i = 0;

            // With count at 1 the loop runs once, so one graph entry and one line are created per
            // call and only arr[0] is filled.
            int count = 1;

            ChartPrimitiveXY[] arr = new ChartPrimitiveXY[3];

            for (i = 0; i < count; i++)
            {
                // The history list starts empty. UpdateData2 appends one (timestamp, value) pair
                // to it on each tick while the key stays in graphData.
                TimeSheetData data = new TimeSheetData();
                data.Node = node;
                data.Name = node.Name;
                data.DataPointId = node.Id;
                data.Data = new List<KeyValuePair<DateTime, double>>();

                // The graph key built here must equal the primitive label built below. UpdateData2
                // and RemoveDataSource find the line by that string. OIds 300 to 302 get a "* "
                // prefix and 303 to 305 get "+ ", only on RDO244. Otherwise a positive
                // ApplicationId appends the circuit, e.g. "Temp[Circuit: X]".
                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            AddToGraph("* " + node.Name, data);
                        }
                        else if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            AddToGraph("+ " + node.Name, data);
                        }
                        else if (node.ApplicationId > 0)
                        {
                            AddToGraph(node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)), data);
                        }
                        else
                        {
                            AddToGraph(node.Name, data);
                        }
                    }
                    else
                    {
                        if (node.ApplicationId > 0)
                        {
                            AddToGraph(node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)), data);
                        }
                        else
                        {
                            AddToGraph(node.Name, data);
                        }
                    }
                }
                else
                {
                    AddToGraph(node.Name, data);
                }

                // The primitive is created by the chart, then labelled and styled, and only then
                // registered with AddPrimitive. Its label is what UpdateGraph, ShowHideDataSource
                // and RemoveDataSource search for.
                ChartPrimitiveXY primitive = chart.CreateXY();

                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            primitive.Label = "* " + node.Name;
                        }
                        else if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            primitive.Label = "+ " + node.Name;
                        }
                        else if (node.ApplicationId > 0)
                        {
                            primitive.Label = node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId));
                        }
                        else
                        {
                            primitive.Label = node.Name;
                        }
                    }
                    else
                    {
                        if (node.ApplicationId > 0)
                        {
                            primitive.Label = node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId));
                        }
                        else
                        {
                            primitive.Label = node.Name;
                        }
                    }
                }
                else
                {
                    primitive.Label = node.Name;
                }

                primitive.IsDashed = false;
                primitive.IsHitTest = true;
                primitive.LineThickness = 1.5;
                primitive.ShowPoints = true;
                chart.AddPrimitive(primitive);
                arr[i] = primitive;
            }

            // tmpColor keeps the chosen colour alongside LineColor. ShowHideDataSource sets
            // LineColor to Transparent to hide the line and copies tmpColor back to show it again.
            arr[0].LineColor = color;
            arr[0].tmpColor = color;
            arr[0].LegendColor = color;

            // Redraws once after the line is registered, so the new, still empty, line and its
            // legend entry appear straight away.
            chart.RedrawPlotLines();
        }

        /// <summary>
        /// Shows/Hide datasource to plot.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="node">The node.</param>
        public void ShowHideDataSource(ChartControl chart, DeviceNode node)
        {
            ChartPrimitiveXY primitive = null;

            // The loop does not stop at the first match, so if several primitives share the label,
            // the last one wins. For example, on RDO244 a node with OId "301" and Name "Flow"
            // matches the label "* Flow", and with OId "304" it matches "+ Flow".
            foreach (ChartPrimitiveXY item in chart.Primitives)
            {
                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            if (item.Label == "* " + node.Name)
                            {
                                primitive = item;
                            }
                        }
                        else if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            if (item.Label == "+ " + node.Name)
                            {
                                primitive = item;
                            }
                        }
                        else if (node.ApplicationId > 0)
                        {
                            if (item.Label == node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)))
                            {
                                primitive = item;
                            }
                        }
                        else
                        {
                            if (item.Label == node.Name)
                            {
                                primitive = item;
                            }
                        }
                    }
                    else
                    {
                        if (node.ApplicationId > 0)
                        {
                            if (item.Label == node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)))
                            {
                                primitive = item;
                            }
                        }
                        else
                        {
                            if (item.Label == node.Name)
                            {
                                primitive = item;
                            }
                        }
                    }
                }
                else
                {
                    if (item.Label == node.Name)
                    {
                        primitive = item;
                    }
                }
            }

            var primitives = chart.Primitives.ToList<ChartPrimitive>();

            if (primitive != null)
            {
                // Toggles visibility through LineColor alone. LegendColor is left unchanged, so
                // the legend entry still shows while the line is hidden.
                if (primitive.LineColor != Colors.Transparent)
                {
                    primitive.LineColor = Colors.Transparent;
                }
                else
                {
                    primitive.LineColor = primitive.tmpColor;
                }

                // Redraws only when a line was found. A node that has no line on the chart leaves
                // the chart unchanged.
                chart.RedrawPlotLines();
            }
        }

        /// <summary>
        /// Removes DataSource from chart.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="node">The node.</param>
        public void RemoveDataSource(ChartControl chart, DeviceNode node)
        {
            ChartPrimitiveXY primitive = null;

            // The matching here differs slightly from AddDataSource. On RDO devices other than
            // RDO244, the branch depends on whether the label contains "[Circuit", not on
            // node.ApplicationId. So a plain label "Temp" is compared with node.Name alone, even
            // when the node has a positive ApplicationId.
            foreach (ChartPrimitiveXY item in chart.Primitives)
            {
                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            if (item.Label == "* " + node.Name)
                            {
                                primitive = item;
                            }
                        }
                        else if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            if (item.Label == "+ " + node.Name)
                            {
                                primitive = item;
                            }
                        }
                        else if (item.Label == node.Name + (node.ApplicationId > 0 ? string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)) : ""))
                        {
                            primitive = item;
                        }
                    }
                    else
                    {
                        if (item.Label.Contains("[Circuit"))
                        {
                            if (item.Label == node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)))
                            {
                                primitive = item;
                            }
                        }
                        else
                        {
                            if (item.Label == node.Name)
                            {
                                primitive = item;
                            }
                        }
                    }
                }
                else
                {
                    if (item.Label == node.Name)
                    {
                        primitive = item;
                    }
                }
            }

            var primitives = chart.Primitives.ToList<ChartPrimitive>();

            if (primitive != null)
            {
                // Hides both the line and its legend entry by setting them to Transparent.
                primitive.LineColor = Colors.Transparent;
                primitive.LegendColor = Colors.Transparent;
                primitives.Remove(primitive);

                // Rebuilds the graphData key with the same rules AddDataSource used. This takes
                // the node out of UpdateData2's sampling and clears its IsOnGraph flag through
                // RemoveFromGraph.
                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            RemoveFromGraph("* " + node.Name);
                        }
                        else if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            RemoveFromGraph("+ " + node.Name);
                        }
                        else if (node.ApplicationId > 0)
                        {
                            RemoveFromGraph(node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)));
                        }
                        else
                        {
                            RemoveFromGraph(node.Name);
                        }
                    }
                    else
                    {
                        if (node.ApplicationId > 0)
                        {
                            RemoveFromGraph(node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(node.ApplicationId)));
                        }
                        else
                        {
                            RemoveFromGraph(node.Name);
                        }
                    }
                }
                else
                {
                    RemoveFromGraph(node.Name);
                }

                // The redraw and the key removal run only when a matching line was found. If no
                // line matches, graphData keeps the node's entry.
                chart.RedrawPlotLines();
            }
        }

        /// <summary>
        /// Calls UpdateLayout on each current series before clearing them all and refilling from
        /// _lSeries. The cast throws InvalidCastException if the chart holds a series that is not a
        /// LineSeries.
        /// </summary>
        public void UpdateData(Chart chart, int currentTime)
        {
            foreach (var series in chart.Series)
            {
                LineSeries line = (LineSeries)series;

                line.UpdateLayout();
            }

            chart.Series.Clear();

            foreach (var series in _lSeries)
            {
                chart.Series.Add(series);
            }
        }

        public void UpdateData2(ChartControl chart, int currentTime)
        {
            // graphData must not change while this loop runs, or the dictionary enumerator throws
            // InvalidOperationException. The stored history is stamped with DateTime.Now, but the
            // chart's X value is the currentTime the caller passes. For example, with currentTime
            // 5 and a parameter value of 21.5, (now, 21.5) goes into the history and the point (5,
            // 21.5) goes onto the line.
            foreach (TimeSheetData data in graphData.Values)
            {
                KeyValuePair<DateTime, double> point = new KeyValuePair<DateTime, double>(DateTime.Now, Convert.ToDouble(data.Node.ParamValue));

                data.Data.Add(point);

                // The label is rebuilt from the node with the same rules as AddDataSource, and not
                // read from the dictionary key. UpdateGraph needs an exact string match, so a node
                // whose OId, ApplicationId or Name changed after it was added no longer reaches
                // its line.
                if (RDOHelper.IsRDO())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (data.Node.OId == "300" || data.Node.OId == "301" || data.Node.OId == "302")
                        {
                            UpdateGraph(chart, "* " + data.Node.Name, currentTime, point.Value);
                        }
                        else if (data.Node.OId == "303" || data.Node.OId == "304" || data.Node.OId == "305")
                        {
                            UpdateGraph(chart, "+ " + data.Node.Name, currentTime, point.Value);
                        }
                        else if (data.Node.ApplicationId > 0)
                        {
                            UpdateGraph(chart, data.Node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(data.Node.ApplicationId)), currentTime, point.Value);
                        }
                        else
                        {
                            UpdateGraph(chart, data.Node.Name, currentTime, point.Value);
                        }
                    }
                    else
                    {
                        if (data.Node.ApplicationId > 0)
                        {
                            UpdateGraph(chart, data.Node.Name + string.Format("[Circuit: {0}]", AppIdConverter.Convert(data.Node.ApplicationId)), currentTime, point.Value);
                        }
                        else
                        {
                            UpdateGraph(chart, data.Node.Name, currentTime, point.Value);
                        }
                    }
                }
                else
                {
                    UpdateGraph(chart, data.Node.Name, currentTime, point.Value);
                }
            }
        }

        /// <summary>
        /// Sets X.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="newX">The new X.</param>
        public void SetX(ChartControl chart, double newX)
        {
            Rect rect = chart.PrimitiveDataRange;
            rect.Scale(newX, chart.PrimitiveDataRange.X);
        }

        /// <summary>
        /// Sets Y.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="newY">The new Y.</param>
        public void SetY(ChartControl chart, double newY)
        {
            Rect rect = chart.PrimitiveDataRange;
            rect.Scale(newY, chart.PrimitiveDataRange.Y);
        }

        /// <summary>
        /// Updates graph.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="name">The name.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <param name="currentValue">The current value.</param>
        private void UpdateGraph(ChartControl chart, string name, int currentPoint, double currentValue)
        {
            // Adds the point to every primitive whose label equals name exactly. If none match,
            // nothing is added.
            foreach (ChartPrimitiveXY item in chart.Primitives)
            {
                if (item.Label == name)
                {
                    item.AddPoint(currentPoint, currentValue);
                }
            }

            // Redraws once per call. UpdateData2 calls this once per registered node, so one tick
            // redraws the chart once per plotted node.
            chart.RedrawPlotLines();
        }
    }
}

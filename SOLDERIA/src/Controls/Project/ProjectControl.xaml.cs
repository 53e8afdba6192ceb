using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.ViewModels;
using SOLDERIA.Windows;

namespace SOLDERIA.Controls.Project
{
    /// <summary>
    /// Interaction logic for ProjectControl.xaml: the project's device tree, the parameter rows of
    /// the selected node with their live values, and the chart.
    /// </summary>
    public partial class ProjectControl : UserControl, IStopSendingToDevice
    {
        /// <summary>
        /// Set when the project is closed; no more values are requested afterwards.
        /// </summary>
        public bool isStopped;

        /// <summary>
        /// Re-reads the values of the shown rows every RefreshInterval seconds.
        /// </summary>
        public DispatcherTimer updateValueTimer = new DispatcherTimer();

        public MouseButtonEventArgs LastEventArgsForDoubleClick { get; set; }

        private ProjectControlModel ViewModel { get { return (ProjectControlModel)DataContext; } }

        private readonly TimeChartControlModel chartModel = new TimeChartControlModel();
        private int chartTime;
        private bool isFilled;

        public ProjectControl()
        {
            InitializeComponent();

            devTree.TreeViewItemSelected += devTree_TreeViewItemSelected;
            devTree.NodeExpand += devTree_NodeExpand;
            devTree.NodeCollapsed += devTree_NodeCollapsed;
            devTree.TreeViewItemDoubleClick += devTree_TreeViewItemDoubleClick;

            ViewModel.VisibleNode += ViewModel_VisibleNode;
            ViewModel.DataChanged += ViewModel_DataChanged;
            ViewModel.AddToChartEvent += (node, color) => chartModel.AddDataSource(chart, node, color);
            ViewModel.RemoveFromChartEvent += node => chartModel.RemoveDataSource(chart, node);
            ViewModel.ShowHideFromChartEvent += node => chartModel.ShowHideDataSource(chart, node);

            ApplicationManager.Instance.StopSendingToDevice += () => Dispatcher.Invoke(() => updateValueTimer.Stop());
            ApplicationManager.Instance.StartSendingToDevice += () => Dispatcher.Invoke(() => updateValueTimer.IsEnabled = !isStopped);

            updateValueTimer.Interval = TimeSpan.FromSeconds(ApplicationManager.Instance.RefreshInterval);
            updateValueTimer.Tick += updateValueTimer_Tick;
        }

        public bool StopSendingToDevice
        {
            get { return isStopped || ApplicationManager.Instance.IsWriteToDevice; }
        }

        /// <summary>
        /// Loads the device or project file into the tree and starts the value updates.
        /// </summary>
        public void FillData(string deviceXmlPath)
        {
            ViewModel.DeviceFilePath = deviceXmlPath;
            ViewModel.FillData();
            // DeviceParameters raises no change notification, so the tree is bound again.
            devTree.DataContext = null;
            devTree.DataContext = ViewModel;
            isFilled = true;
            updateValueTimer.Start();
        }

        private async void ProjectControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFilled)
            {
                // Reads the top-level nodes and selects the first one once the tree is shown.
                await ViewModel.GetNodesValues(null, devTree.tvMain, this);
            }
        }

        private async void devTree_TreeViewItemSelected(TreeViewItem item)
        {
            DeviceNode node = item.Header as DeviceNode;
            if (node == null)
            {
                return;
            }

            ViewModel.SetSelectedNode(node);
            string path = string.Empty;
            ViewModel.GetNodePath(node, ref path);
            ViewModel.SetNodePath(Regex.Split(path, "%%"));

            foreach (DeviceNode shown in RowNodes())
            {
                ViewModel.RemoveNodeToRefresh(shown);
            }

            ViewModel.PrepareParamControls(node, ref paramPanel, true);
            await ShowValues(RowNodes());
        }

        private async void devTree_NodeExpand(DeviceNode node)
        {
            if (node?.ChildNodes != null)
            {
                await ViewModel.GetNodesValuesListAsync(node.ChildNodes.Where(c => c.ParamType != ParamTypeEnum.FOLDER).ToList(), this);
                UpdateRows();
            }
        }

        private void devTree_NodeCollapsed(DeviceNode node)
        {
            if (node?.ChildNodes != null)
            {
                foreach (DeviceNode child in node.ChildNodes)
                {
                    ViewModel.RemoveNodeToRefresh(child);
                }
            }
        }

        /// <summary>
        /// Opens the node's row in a window of its own, where the mouse was.
        /// </summary>
        private void devTree_TreeViewItemDoubleClick(DeviceNode node)
        {
            if (node == null)
            {
                return;
            }

            var window = new ParamControlWindow { Owner = Window.GetWindow(this) };
            Grid row = ViewModel.PrepareExternalParamControls(node);
            if (LastEventArgsForDoubleClick != null)
            {
                Point position = PointToScreen(LastEventArgsForDoubleClick.GetPosition(this));
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = position.X;
                window.Top = position.Y;
            }

            window.AddContent(row);
            if (row.Tag is DeviceNode)
            {
                ViewModel.AddNodeToRefresh(row.Tag as DeviceNode);
            }

            window.Show();
        }

        /// <summary>
        /// A node dragged from the tree adds its rows to the shown ones.
        /// </summary>
        private async void paramPanel_Drop(object sender, DragEventArgs e)
        {
            DeviceNode node = e.Data.GetData(typeof(DeviceNode).ToString()) as DeviceNode;
            if (node != null)
            {
                ViewModel.PrepareParamControls(node, ref paramPanel, false);
                await ShowValues(RowNodes());
            }
        }

        private void ViewModel_VisibleNode(DeviceNode node, bool isVisible)
        {
            node.IsVisible = isVisible;
        }

        private void ViewModel_DataChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(UpdateRows);
        }

        private async void updateValueTimer_Tick(object sender, EventArgs e)
        {
            if (StopSendingToDevice)
            {
                return;
            }

            await ViewModel.GetNodesValuesListAsync(ViewModel.GetActualParameters(), this);
            UpdateRows();
            chartModel.UpdateData2(chart, chartTime += (int)updateValueTimer.Interval.TotalSeconds);
        }

        /// <summary>
        /// Keeps the shown rows' nodes in the refresh list and reads their values now.
        /// </summary>
        private async System.Threading.Tasks.Task ShowValues(List<DeviceNode> nodes)
        {
            foreach (DeviceNode node in nodes)
            {
                ViewModel.AddNodeToRefresh(node);
            }

            await ViewModel.GetNodesValuesListAsync(nodes, this);
            UpdateRows();
        }

        private List<DeviceNode> RowNodes()
        {
            return paramPanel.Children.OfType<Grid>().Select(g => g.Tag).OfType<DeviceNode>().ToList();
        }

        private void UpdateRows()
        {
            foreach (Grid row in paramPanel.Children.OfType<Grid>())
            {
                ViewModel.UpdateControl(row);
            }
        }
    }
}

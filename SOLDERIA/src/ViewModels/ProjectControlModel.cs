using Xceed.Wpf.AvalonDock.Controls;
using SOLDERIA.Base;
using SOLDERIA.Commands;
using SOLDERIA.Communication;
using SOLDERIA.Controls.Project;
using SOLDERIA.Converters;
using SOLDERIA.Data;
using SOLDERIA.Devices;
using SOLDERIA.DevCommands;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using SOLDERIA.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace SOLDERIA.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel for OnPropertyChanged. SelectedNode, IsReady and SetNodePath
    /// raise it, and the other property setters store their value without notification. Device
    /// handlers are attached in the constructor and are detached only around a write in ChangeData.
    /// </summary>
    public class ProjectControlModel : BaseViewModel
    {
        /// <summary>
        /// Path of the project XML that FillData passes to XMLHelper.BuildProjectbyXML. Nothing
        /// else reads it.
        /// </summary>
        private string deviceFilePath;
        /// <summary>
        /// Top-level nodes of the parameter tree, shared by this public field and the
        /// DeviceParameters property. Node searches start at element 0 only, so an empty list makes
        /// those lookups throw, and the other top-level entries are not searched.
        /// </summary>
        public List<DeviceNode> deviceParameters;
        /// <summary>
        /// Node under the mouse pointer. The grid MouseEnter and MouseMove handlers keep it
        /// current, and MouseLeave sets it to null.
        /// </summary>
        private DeviceNode selectedNode;
        private string nodePath;
        private bool isReadDeviceParams;
        /// <summary>
        /// Nodes that are kept refreshed. AddNodeToRefresh, RemoveNodeToRefresh and
        /// GetActualParameters each take actualParametersLock around their access, so one thread
        /// can change the list while another enumerates a copy.
        /// </summary>
        public List<DeviceNode> ActualParameters = new List<DeviceNode>();
        /// <summary>
        /// While true, Device_PrepairedDataEvent drops empty string replies. It is marked volatile
        /// so that a change made on one thread is seen by the device event thread without a lock.
        /// </summary>
        private volatile bool DuringSettingString;
        /// <summary>
        /// Guards ActualParameters. It is held only for one Contains and Add, one Remove or one
        /// copy at a time, and never across a device call.
        /// </summary>
        private object actualParametersLock = new object();
        /// <summary>
        /// Zone count taken from point 350. It starts at 1, so before the first reply only zone
        /// circuit 1 passes the newer-RDO visibility test, unless AlwaysDisplayed is set.
        /// </summary>
        volatile int RDOZoneNumber = 1;
        /// <summary>
        /// DHW count taken from point 389. DHW circuits 20 and above are compared with it after
        /// subtracting 20, so with the starting value 1, circuits 20 and 21 pass.
        /// </summary>
        volatile int RDODHWNumber = 1;
        /// <summary>
        /// Boiler count taken from point 351. Boiler circuits 10 to 18 are compared with it after
        /// subtracting 10, so with the starting value 1, circuits 10 and 11 pass.
        /// </summary>
        volatile int RDOBoilerNumber = 1;

        /// <summary>
        /// Static, so every instance shares it. While it is true, both device event handlers return
        /// at once, and no value, visibility change or rejection notice is processed.
        /// </summary>
        public static bool isRdoBlocked = false;
        /// <summary>
        /// Starts true. GetNodesValues and GetNodesValuesListAsync set it false for the length of
        /// their reads and true again at the end.
        /// </summary>
        private bool isReady = true;
        /// <summary>
        /// RDO244 clock points, which are never reported as rejected.
        /// </summary>
        public static readonly int[] RDO244clockPoints = { 7, 8, 9, 15, 16, 17 };
        /// <summary>
        /// Guards getNodesValuesCount, so that the increment, the decrement and the zero test in
        /// the worker helpers each happen as one step.
        /// </summary>
        private object getNodesValuesCountLock = new object();
        /// <summary>
        /// Number of GetNodesValuesListAsync calls still reading. The loading indicator is stopped
        /// only when it drops back to 0.
        /// </summary>
        private int getNodesValuesCount = 0;

        /// <summary>
        /// Rounding precision for RDO floats, keyed by DisplayFormat and giving decimal places.
        /// </summary>
        public Dictionary<int, int> RDODFfloatprec = new Dictionary<int, int> { { (int)AttributeDisplayFormat.FOUR_DIGITS_WITH_TWO_SIGNS, 2 }, { (int)AttributeDisplayFormat.ONE_DIGIT_WITH_SIGN, 1 }, { (int)AttributeDisplayFormat.TWOS_DIGIT_WITH_SIGN, 2 }, { (int)AttributeDisplayFormat.NO_SIGN, 2 }, { (int)AttributeDisplayFormat.TIME, 2 } };

        /// <summary>
        /// Values that mean "not available", as the value converter shows them.
        /// </summary>
        private static readonly string[] notAvailableValues = { "32767", "32767.0", "-32767", "-32767.0", "327", "327.7", "327,7" };


        /// <summary>
        /// Attaching "-=" before "+=" keeps the handlers from being attached twice when the view
        /// model is created again. On RDO244 the circuit zones are fixed, and no RDO event or timer
        /// is set up.
        /// </summary>
        public ProjectControlModel()
        {
            // With no device object there is nothing to listen to, so the view model is built
            // without device handlers, RDO event or timer.
            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent_Response;
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                // Order matters: the event calls its handlers in the order they were added, so the
                // acknowledgement handler sees each message before the value handler does.
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent_Response;
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

                // Only RDO and ECR devices get the circuit-id event and the 5 s timer.
                if (RDOHelper.IsRDO() || ECRHelper.IsECR())
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        CircuitManager.SetZonesForRDO244();
                        return;
                    }

                    // Each circuit-id message goes to Device_SendRDODataEvent, which stamps the
                    // circuit id onto every node with that point id.
                    ApplicationManager.Instance.Device.SendRDODataEvent += Device_SendRDODataEvent;


                    // rdoTimer lives on Timers, so setting its interval and starting it affects
                    // every other user of that timer.
                    Timers.rdoTimer.Tick += rdoTimer_Tick;
                    Timers.rdoTimer.Interval = new TimeSpan(0, 0, 5);
                    Timers.rdoTimer.Start();

                }
            }
        }




        /// <summary>
        /// Contains uses the node's equality, so adding a node that is already in the list leaves
        /// the list unchanged.
        /// </summary>
        public void AddNodeToRefresh(DeviceNode node)
        {
            lock (actualParametersLock)
            {
                if (!ActualParameters.Contains(node))
                {
                    ActualParameters.Add(node);
                }
            }

        }

        /// <summary>
        /// Nodes shown on the chart stay in the refresh list.
        /// </summary>
        public void RemoveNodeToRefresh(DeviceNode node)
        {
            // The check runs before the lock is taken, so a chart node is kept even when a caller
            // asks to drop it.
            if (node.IsOnGraph)
            {
                return;
            }
            lock (actualParametersLock)
            {
                ActualParameters.Remove(node);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while other threads change the list.
        /// </summary>
        public List<DeviceNode> GetActualParameters()
        {
            lock (actualParametersLock)
            {
                // ToList copies the references, not the nodes, so a change to a node is seen
                // through both the copy and the list.
                return ActualParameters.ToList();
            }
        }





        /// <summary>
        /// Assigns the circuit id to every node whose id matches the point.
        /// </summary>
        private void Device_SendRDODataEvent(int dataPointId, int applicationID)
        {
            // Searches from the project's first top-level node with applicationId 0, so every node
            // with the point id is stamped, whatever circuit it had before. After FillData, the
            // project's list and deviceParameters are the same list.
            List<DeviceNode> deviceNodes = new List<DeviceNode>();
            GetNodeById(dataPointId.ToString(), ApplicationManager.Instance.Project.DeviceParameters[0], ref deviceNodes);
            if (deviceNodes.Count > 0)
            {
                foreach (var node in deviceNodes)
                {
                    // The circuit id stored here later selects the per-circuit SetDataPoint
                    // overloads and the circuit suffix on the row label.
                    node.ApplicationId = applicationID;
                }
            }
        }



        async void rdoTimer_Tick(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Reads the zone, DHW and boiler counts (points 350, 389 and 351) with a 1 s timeout each.
        /// It is skipped during point collection and for RCM311, RDO244 and unknown devices.
        /// </summary>
        public async Task<bool> RefreshRdo()
        {
            // While a point collection is running, no extra requests are made, and false is
            // returned without touching the device.
            if (ApplicationManager.Instance.DatapointCollectionRunned)
            {
                return false;
            }
            // DeviceType is compared with 0 as well as with UNKNOWN, so an unset value is also
            // skipped.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311
                || ApplicationManager.Instance.DeviceType == DevicesEnum.UNKNOWN
                || ApplicationManager.Instance.DeviceType == 0
                || ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                return false;
            }
            // The null-conditional chain returns false when the manager, the project or the
            // parameter list is missing, instead of throwing.
            if (ApplicationManager.Instance?.Project?.DeviceParameters != null)
            {
                // The blocking requests run on a pool thread, so the caller's thread stays free
                // while up to three timeouts pass.
                return await Task.Run(() =>
                {
                    // One getter serves all three requests. It is disposed as soon as the last one
                    // returns, before true is produced.
                    using (var dpr = new DPByIDGetter(ApplicationManager.Instance.Device))
                    {
                        // The timeout is in milliseconds, so a device that never answers costs
                        // about one second per request, three seconds in all.
                        dpr.Requesttimeout = 1000;
                        // Ids 350, 389 and 351 are the ones Device_PrepairedDataEvent stores in
                        // RDOZoneNumber, RDODHWNumber and RDOBoilerNumber instead of writing them
                        // to a node.
                        dpr.Run(350);
                        dpr.Run(389);
                        dpr.Run(351);

                    }
                    // True only means that none of the three Run calls threw. An exception from
                    // Run faults the task and is rethrown at the await.
                    return true;

                });
            }
            return false;

        }




        /// <summary>
        /// Plain property with no change notification. FillData reads it, so it must be set before
        /// FillData is called.
        /// </summary>
        public string DeviceFilePath
        {
            get
            {
                return this.deviceFilePath;
            }
            set
            {
                this.deviceFilePath = value;

            }
        }


        /// <summary>
        /// Reads and writes the same field as the public deviceParameters. Unlike FillData, the
        /// setter neither raises PropertyChanged nor updates ApplicationManager's project.
        /// </summary>
        public List<DeviceNode> DeviceParameters
        {
            get
            {
                return this.deviceParameters;
            }
            set
            {
                this.deviceParameters = value;

            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is the same.
        /// grid_MouseMove tests Equals first to avoid that.
        /// </summary>
        public DeviceNode SelectedNode
        {
            get
            {
                return selectedNode;
            }
            set
            {
                selectedNode = value;
                OnPropertyChanged("SelectedNode");
            }
        }

        /// <summary>
        /// The setter stores the text without notification. SetNodePath is the member that raises
        /// PropertyChanged for it.
        /// </summary>
        public string NodePath
        {
            get
            {
                return this.nodePath;
            }
            set
            {
                this.nodePath = value;

            }
        }

        /// <summary>
        /// Same effect as assigning SelectedNode: it stores the node and raises PropertyChanged.
        /// </summary>
        public void SetSelectedNode(DeviceNode node)
        {
            selectedNode = node;
            OnPropertyChanged("SelectedNode");
        }

        public bool IsReadDeviceParams
        {
            get
            {
                return this.isReadDeviceParams;
            }
            set
            {
                this.isReadDeviceParams = value;

            }
        }

        /// <summary>
        /// Raises PropertyChanged on each set, so bindings on IsReady follow the read methods that
        /// switch it.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return this.isReady;
            }
            set
            {
                this.isReady = value;
                OnPropertyChanged("IsReady");
            }
        }
        /// <summary>
        /// Builds the path with the root first. For example ["c","b","a"] gives "a-&gt;b-&gt;c". An
        /// empty array throws at Remove.
        /// </summary>
        public void SetNodePath(string[] nodesList)
        {
            nodePath = "";
            List<string> nodes = nodesList.ToList();
            nodes.Reverse();
            foreach (var node in nodes)
            {
                nodePath += node + "->";
            }
            // Remove strips the trailing "->" left by the loop. With one name such as ["a"], "a->"
            // becomes "a".
            nodePath = nodePath.Remove(nodePath.Length - 2, 2);
            OnPropertyChanged("NodePath");
        }

        /// <summary>
        /// Builds the path with the leaf first, separated by "%%", walking up through the parents.
        /// </summary>
        public void GetNodePath(DeviceNode node, ref string path)
        {
            // On the leaf call the path is empty, so no separator is added. A null path also
            // counts as empty, and null plus a name gives just the name. For example, leaf c with
            // parents b and a gives "c%%b%%a".
            if (!string.IsNullOrEmpty(path))
            {
                path = path + "%%" + node.Name;
            }
            else
            {
                path = path + node.Name;
            }

            // The recursion stops at a node whose Parent is null, so the root name always ends the
            // string.
            if (node.Parent != null)
            {
                GetNodePath(node.Parent, ref path);
            }
        }

        /// <summary>
        /// Builds one row: name in column 0, control in column 1, unit in column 2 and write button
        /// in column 3. Callers use Children[2] as the value control, so the order in which
        /// children are added must not change.
        /// </summary>
        private Grid PrepareControl(DeviceNode node)
        {
            // Four star columns sized 5:5:1:2. In a row 130 pixels wide, the name and the editor
            // get 50 each, the unit 10 and the button 20.
            var grid = new Grid();
            var cd1 = new ColumnDefinition();
            cd1.Width = new GridLength(5, GridUnitType.Star);
            var cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(5, GridUnitType.Star);
            var cd3 = new ColumnDefinition();
            cd3.Width = new GridLength(1, GridUnitType.Star);
            var cd4 = new ColumnDefinition();
            cd4.Width = new GridLength(2, GridUnitType.Star);
            grid.ColumnDefinitions.Add(cd1);
            grid.ColumnDefinitions.Add(cd2);
            grid.ColumnDefinitions.Add(cd3);
            grid.ColumnDefinitions.Add(cd4);
            // The helper chooses the control from ParamType and can return null, which is handled
            // after the type checks below. The node is passed by ref, so the helper can replace
            // the local node variable.
            var control = ParamControlHelper.CreateParamControl(node.ParamType, ref node);

            // Chart menu items are offered only for numeric editors. The menu's Tag carries the
            // node, and the three click handlers read it back through the MenuItem's Parent.
            if (control is IntegerUpDown || control is DoubleUpDown)
            {
                grid.ContextMenu = new System.Windows.Controls.ContextMenu();
                grid.ContextMenu.Tag = node;
                MenuItem addToChartItem = new MenuItem();
                addToChartItem.Header = "Add to chart";
                grid.ContextMenu.Items.Add(addToChartItem);
                addToChartItem.Click -= AddToChartItem_Click;
                addToChartItem.Click += AddToChartItem_Click;
                MenuItem removeFromChartItem = new MenuItem();
                removeFromChartItem.Header = "Remove from chart";
                grid.ContextMenu.Items.Add(removeFromChartItem);
                removeFromChartItem.Click -= RemoveFromChartItem_Click;
                removeFromChartItem.Click += RemoveFromChartItem_Click;
                MenuItem showHideChartItem = new MenuItem();
                showHideChartItem.Header = "Show / Hide chart line";
                grid.ContextMenu.Items.Add(showHideChartItem);
                showHideChartItem.Click -= ShowHideChartItem_Click;
                showHideChartItem.Click += ShowHideChartItem_Click;
            }

            // For every editor type, Tag carries the node. ProjectControlModel_PreviewKeyDown and
            // the combo handler read it to know which point to write.
            if (control is IntegerUpDown)
            {
                (control as IntegerUpDown).ValueChanged -= ProjectControlModel_ValueChanged;
                (control as IntegerUpDown).ValueChanged += ProjectControlModel_ValueChanged;
                (control as IntegerUpDown).Tag = node;
            }
            else if (control is DoubleUpDown)
            {
                (control as DoubleUpDown).Tag = node;
            }
            else if (control is System.Windows.Controls.ComboBox)
            {
                (control as System.Windows.Controls.ComboBox).SelectionChanged -= ProjectControlModel_SelectionChanged;
                (control as System.Windows.Controls.ComboBox).SelectionChanged += ProjectControlModel_SelectionChanged;
                (control as System.Windows.Controls.ComboBox).Tag = node;
                // A combo spans columns 1 to 3, over the unit and button columns. Combos write on
                // selection, and their write button is collapsed further down.
                Grid.SetColumnSpan(control as System.Windows.Controls.ComboBox, 3);
            }
            else if (control is System.Windows.Controls.TextBox)
            {
                (control as System.Windows.Controls.TextBox).Tag = node;
            }
            else if (control == null)
            {
                // A null from CreateParamControl leaves an empty grid with no children and no Tag.
                // UpdateControl returns at once on such a grid.
                return new Grid();
            }
            (control as Control).HorizontalAlignment = HorizontalAlignment.Stretch;
            // The label text also identifies the row. isNodeAdded compares it to find duplicates,
            // and NameText_MouseDown looks it up in TimeChartControlModel.graphData, so any change
            // to the prefixes or the suffix here must be matched there.
            var nameText = new TextBlock();
            nameText.Text = node.Name;

            if (SOLDERIA.Helpers.RDOHelper.IsRDO())
            {
                if (node.ApplicationId > 0)
                {
                    // Gives labels like Name[Circuit: X], where X is whatever AppIdConverter
                    // returns for the circuit id. Circuit 0 gets no suffix.
                    nameText.Text += "[Circuit: " + AppIdConverter.Convert(node.ApplicationId) + "]";
                }
                if (SOLDERIA.ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                {
                    if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                    {
                        nameText.Text = "* " + nameText.Text;
                    }
                    if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                    {
                        nameText.Text = "+ " + nameText.Text;
                    }
                }
            }

            // FindResource throws if a key is missing from the application resources, so these
            // keys must exist before any row is built.
            nameText.FontSize = (double)Application.Current.FindResource("DefaultFontSize");
            nameText.FontWeight = (FontWeight)Application.Current.FindResource("DefaultFontWeight");
            nameText.Margin = (Thickness)Application.Current.FindResource("DefaultMargin");
            nameText.HorizontalAlignment = HorizontalAlignment.Stretch;
            nameText.VerticalAlignment = VerticalAlignment.Center;
            nameText.MouseDown -= NameText_MouseDown;
            nameText.MouseDown += NameText_MouseDown;

            var unitText = new TextBlock();
            unitText.FontSize = (double)Application.Current.FindResource("DefaultFontSize");
            unitText.FontWeight = (FontWeight)Application.Current.FindResource("DefaultFontWeight");
            unitText.Margin = (Thickness)Application.Current.FindResource("DefaultMargin");
            unitText.HorizontalAlignment = HorizontalAlignment.Left;
            unitText.VerticalAlignment = VerticalAlignment.Center;
            // Only numeric rows show a unit. A null value also leaves the unit blank.
            if (node.ParamType == ParamTypeEnum.T_INT || node.ParamType == ParamTypeEnum.T_FLOAT)
            {
                // A not-available value such as 32767 hides the unit, and the control is replaced
                // with a red "NA".
                if (node.ParamValue != null && !notAvailableValues.Contains(node.ParamValue.ToString()))
                {
                    unitText.Text = node.Unit;
                }
            }

            var writeButton = new Button();
            writeButton.FontSize = (double)Application.Current.FindResource("DefaultFontSize");
            writeButton.FontWeight = (FontWeight)Application.Current.FindResource("DefaultFontWeight");
            writeButton.Margin = (Thickness)Application.Current.FindResource("DefaultMargin");
            // Tag is set before the editor may be replaced by an NA block or a text box below, so
            // the button keeps the editor made above. btnSave_Click hands this Tag to ChangeData.
            writeButton.Tag = control;
            writeButton.Content = SOLDERIA.Resources.Resources.Write;

            // Write is disabled for non-users. Non-specialists also cannot write H100 or H180
            // points.
            if (!ApplicationManager.Instance.IsUser)
            {
                writeButton.IsEnabled = false;
            }
            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    writeButton.IsEnabled = false;
                }


            }
            // Values are matched as text. An int 32767 gives "32767", and a double 327.7 gives
            // "327.7" or "327,7" depending on the culture's decimal separator. All of these are in
            // the list.
            if (node != null && node.ParamValue != null && notAvailableValues.Contains(node.ParamValue.ToString()))
            {
                TextBlock naText = new TextBlock
                {
                    Text = "  NA",
                    Foreground = new SolidColorBrush(Colors.Red),
                    Height = (double)Application.Current.FindResource("DefaultTextBoxHeight"),
                    Margin = (Thickness)Application.Current.FindResource("DefaultMargin"),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = (double)Application.Current.FindResource("DefaultFontSize") + 2,
                    FontWeight = (FontWeight)Application.Current.FindResource("DefaultFontWeight")
                };
                // The NA text spans three columns, over the unit and button columns.
                Grid.SetColumnSpan(naText, 3);
                control = naText;
            }
            // H02 and H0A points hide the write button, and a combo for them is marked read-only.
            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                writeButton.Visibility = Visibility.Collapsed;
                if (control is System.Windows.Controls.ComboBox)
                {
                    bool need = false;
                    var combo = control as System.Windows.Controls.ComboBox;
                    combo.IsReadOnly = true;

                    if (combo.SelectedIndex != -1)
                    {
                        var selectedItem = combo.SelectionBoxItem;
                        if (selectedItem is KeyValuePair<string, string>)
                        {
                            var kValue = (KeyValuePair<string, string>)selectedItem;
                            var value = kValue.Key + ", " + kValue.Value.Replace("\"", "").Trim();
                            combo.IsReadOnly = true;
                            if (need)
                            {
                                var textBox = new System.Windows.Controls.TextBox
                                {
                                    Text = value,
                                    Height = (double)Application.Current.FindResource("DefaultTextBoxHeight"),
                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    FontSize = (double)Application.Current.FindResource("DefaultFontSize"),
                                    FontWeight = (FontWeight)Application.Current.FindResource("DefaultFontWeight"),
                                    IsReadOnly = true
                                };
                                Grid.SetColumnSpan(textBox, 3);
                                control = textBox;
                            }
                        }
                    }
                }
            }

            // Every row's button uses the same handler. The editor in its Tag tells the handler
            // which point to write.
            writeButton.Click -= btnSave_Click;
            writeButton.Click += btnSave_Click;
            // Any attributed point is read-only for non-specialists.
            if (node.NodeAttribute != DataPointAttributeEnum.NONE && ApplicationManager.Instance.IsSpecialist == false)
            {
                writeButton.Visibility = Visibility.Collapsed;
                if (control is IntegerUpDown)
                {
                    (control as IntegerUpDown).IsEnabled = false;
                }
                if (control is DoubleUpDown)
                {
                    (control as DoubleUpDown).IsEnabled = false;
                }
                // With the button collapsed, the editor is limited to column 1 again. This also
                // undoes the span of three given to combos and to the NA text.
                Grid.SetColumnSpan(control as UIElement, 1);
            }
            // Combos write on selection and TextBlocks only display text, so only up-downs and
            // text boxes keep a write button.
            if (!(control is IntegerUpDown) && !(control is DoubleUpDown) && !(control is System.Windows.Controls.TextBox))
            {
                writeButton.Visibility = Visibility.Collapsed;
            }
            // Callers copy ParamValue into EditValue before building the row. When that value is a
            // double, DPValueHelper sets the button's visibility from it, which overrides the
            // choices made above.
            if (node.EditValue is double)
            {
                var val = Convert.ToDouble(node.EditValue);
                writeButton.Visibility = DPValueHelper.ValueToVisibility(val);

            }

            // The blank spacer shares column 1 with the editor and is added before it. That is
            // what puts the editor at Children[2].
            var spacer = new TextBlock
            {
                Text = " ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // The column assignments match the column definitions: label, editor, unit, button.
            Grid.SetColumn(nameText, 0);
            Grid.SetColumn(spacer, 1);
            Grid.SetColumn(control as UIElement, 1);
            Grid.SetColumn(unitText, 2);
            Grid.SetColumn(writeButton, 3);
            grid.Children.Add(nameText);
            grid.Children.Add(spacer);
            grid.Children.Add(control as UIElement);
            grid.Children.Add(unitText);
            grid.Children.Add(writeButton);
            // Tag holds the node for UpdateControl, the mouse handlers and NameText_MouseDown. The
            // Prepare methods set it again after this returns.
            grid.Tag = node;
            // Hovering over a row makes its node SelectedNode, and leaving the row clears it.
            grid.MouseEnter -= grid_MouseEnter;
            grid.MouseMove -= grid_MouseMove;
            grid.MouseEnter += grid_MouseEnter;
            grid.MouseMove += grid_MouseMove;
            grid.MouseLeave -= grid_MouseLeave;
            grid.MouseLeave += grid_MouseLeave;
            grid.Margin = new Thickness(1);
            // Explicit trigger: the row visibility follows node.IsVisible, and is only pushed back
            // when UpdateSource is called.
            Binding visibilityBinding = new Binding("IsVisible");
            visibilityBinding.Converter = new BoolToVisibilityConverter();
            visibilityBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            visibilityBinding.Source = node;
            visibilityBinding.Mode = BindingMode.TwoWay;
            // TwoWay with an Explicit trigger: changes to node.IsVisible reach the row through the
            // converter, but changes to the row's Visibility go back only when UpdateSource is
            // called on this binding.
            grid.SetBinding(Grid.VisibilityProperty, visibilityBinding);
            return grid;
        }



        /// <summary>
        /// Refreshes a row from its node. It is skipped while anything in the row has focus, so
        /// user edits are not overwritten. The enabled state is restored afterwards.
        /// </summary>
        public void UpdateControl(Grid controlToUpdate)
        {
            // Empty rows from PrepareControl have no Tag and stop here.
            if (controlToUpdate.Tag == null)
            {
                return;
            }
            var dn = controlToUpdate.Tag as DeviceNode;
            // With no value yet there is nothing to show, so the row is left as it was built.
            if (dn.ParamValue == null)
            {
                return;
            }
            // Fewer than three children means the row has no editor at index 2.
            if (controlToUpdate.Children.Count < 3)
            {
                return;
            }
            // Index 2 holds the editor, or the red NA TextBlock that replaced it.
            var control = controlToUpdate.Children[2];
            if (control == null)
            {
                return;
            }
            // There are three focus checks: the editor, the row and any Control inside the row.
            // Focus on any of them leaves the whole row untouched.
            if (control.IsFocused)
            {
                return;
            }
            if (controlToUpdate.IsFocused)
            {
                return;
            }
            foreach (Control item in controlToUpdate.FindVisualChildren<Control>())
            {
                if (item.IsFocused)
                {
                    return;
                }
            }
            // wasDisabled records the state before IsEnabled is forced to true for the update.
            var wasDisabled = !control.IsEnabled;
            control.IsEnabled = true;
            // The visibility taken from the node here can be overridden below by the value-based
            // checks.
            if (dn.IsVisible)
            {
                control.Visibility = Visibility.Visible;
            }
            else
            {
                control.Visibility = Visibility.Collapsed;
            }
            // For a TextBlock, such as the NA block, the raw value is shown, and DPValueHelper
            // decides whether it stays visible.
            if (control is TextBlock)
            {
                (control as TextBlock).Text = dn.ParamValue.ToString();

                (control as TextBlock).Visibility = DPValueHelper.ValueToVisibility((control as TextBlock).Text);
                var tb = control as TextBlock;
                // GetBindingExpression returns null when the property has no binding, so
                // UpdateSource runs only for controls that carry one.
                var bindingExpression = (control as TextBlock).GetBindingExpression(TextBlock.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
                var buttonBindingExpression = tb.GetBindingExpression(UIElement.VisibilityProperty);
                if (buttonBindingExpression != null)
                {
                    buttonBindingExpression.UpdateSource();
                }
            }
            // A text box with keyboard focus returns here, before the Text assignment.
            if (control is System.Windows.Controls.TextBox)
            {
                var tb = control as System.Windows.Controls.TextBox;
                if (tb.IsKeyboardFocused)
                {
                    return;
                }
                tb.Text = dn.ParamValue.ToString();
                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                var bindingExpression = tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
                var buttonBindingExpression = tb.GetBindingExpression(UIElement.VisibilityProperty);
                if (buttonBindingExpression != null)
                {
                    buttonBindingExpression.UpdateSource();
                }
            }
            if (control is DoubleUpDown)
            {
                var tb = control as DoubleUpDown;
                if (tb.IsKeyboardFocused)
                {
                    return;
                }
                tb.Value = Convert.ToDouble(dn.ParamValue);
                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                var bindingExpression = tb.GetBindingExpression(DoubleUpDown.ValueProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
                var buttonBindingExpression = tb.GetBindingExpression(UIElement.VisibilityProperty);
                if (buttonBindingExpression != null)
                {
                    buttonBindingExpression.UpdateSource();
                }
            }
            if (control is IntegerUpDown)
            {
                var tb = control as IntegerUpDown;
                if (tb.IsKeyboardFocused)
                {
                    return;
                }
                // Convert.ToInt32 rounds a double half to even, so 2.5 shows as 2 and 3.5 as 4. A
                // non-numeric string throws.
                tb.Value = Convert.ToInt32(dn.ParamValue);
                // 32767 is the value that hides the control.
                if (tb.Value == 32767)
                {
                    tb.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tb.Visibility = Visibility.Visible;
                }

                var bindingExpression = tb.GetBindingExpression(IntegerUpDown.ValueProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
                var buttonBindingExpression = tb.GetBindingExpression(UIElement.VisibilityProperty);
                if (buttonBindingExpression != null)
                {
                    buttonBindingExpression.UpdateSource();
                }
            }
            // A combo is refreshed by index. Setting SelectedIndex raises SelectionChanged, so a
            // changed index also reaches ProjectControlModel_SelectionChanged with the old item in
            // RemovedItems, the same as a choice made by the user.
            if (control is System.Windows.Controls.ComboBox)
            {
                var cb = control as System.Windows.Controls.ComboBox;
                if (dn.ParamValue != null)
                {
                    // ParamValue holds the list index. The cast throws if the index is boxed as
                    // any other type.
                    cb.SelectedIndex = (int)dn.ParamValue;
                }
                var buttonBindingExpression = cb.GetBindingExpression(UIElement.VisibilityProperty);
                if (buttonBindingExpression != null)
                {
                    buttonBindingExpression.UpdateSource();
                }
            }

            // The editor is disabled again only if it was disabled before. Otherwise it stays
            // enabled.
            if (wasDisabled)
            {
                control.IsEnabled = false;
            }
        }




        /// <summary>
        /// The device handlers are detached during the write so that its own echo does not refresh
        /// the controls mid-edit. They are always re-attached in the same order as in the
        /// constructor.
        /// </summary>
        private async Task ChangeData(object dt)
        {
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent_Response;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            try
            {
                // A null KeyEventArgs makes the handler treat this as an Enter press.
                await ProjectControlModel_PreviewKeyDown(dt, null);
            }
            finally
            {
                // "-=" first, so a write that ends while another one runs does not attach them
                // twice.
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent_Response;
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent_Response;
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            }
            // Reached only when the write did not throw. An exception skips DataChanged and goes
            // on to the catch in btnSave_Click.
            if (DataChanged != null)
            {
                DataChanged.Invoke(this, null);
            }
        }
        /// <summary>
        /// Raised with this view model as sender and null args after each write made through the
        /// button.
        /// </summary>
        public event EventHandler DataChanged;


        /// <summary>
        /// The handler is async void, so any exception must be caught here. It is shown in a
        /// message box instead of reaching the dispatcher.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Tag is the editor stored by PrepareControl, not the button, so ChangeData receives
            // the up-down or text box as its sender.
            var button = sender as Button;
            try
            {
                await ChangeData(button.Tag);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Chart requests are only raised here. Subscribers add, remove or toggle the node's line.
        /// </summary>
        public delegate void AddToChartDelegate(DeviceNode node, Color color);
        public event AddToChartDelegate AddToChartEvent;
        public delegate void RemoveFromChartDelegate(DeviceNode node);
        public event RemoveFromChartDelegate RemoveFromChartEvent;

        public delegate void ShowHideFromChartDelegate(DeviceNode node);

        public event ShowHideFromChartDelegate ShowHideFromChartEvent;
        /// <summary>
        /// A color is chosen first. Cancelling the picker raises nothing.
        /// </summary>
        private void AddToChartItem_Click(object sender, RoutedEventArgs e)
        {
            var cpw = new ColorPickerWindow();
            if (cpw.ShowDialog() == true)
            {
                // The clicked MenuItem's Parent is the row's ContextMenu, whose Tag is the node
                // set in PrepareControl.
                DeviceNode node = (((sender as MenuItem).Parent as System.Windows.Controls.ContextMenu).Tag as DeviceNode);
                if (AddToChartEvent != null)
                {
                    AddToChartEvent(node, cpw.SelectedColor);
                }
            }
        }

        private void RemoveFromChartItem_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than No counts as confirmation.
            if (System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Suretoremovepointfromchart, SOLDERIA.Resources.Resources.Question, MessageBoxButton.YesNo) != MessageBoxResult.No)
            {
                DeviceNode node = (((sender as MenuItem).Parent as System.Windows.Controls.ContextMenu).Tag as DeviceNode);
                if (RemoveFromChartEvent != null)
                {
                    RemoveFromChartEvent(node);
                }
            }
        }

        /// <summary>
        /// Showing or hiding a line asks for no confirmation.
        /// </summary>
        private void ShowHideChartItem_Click(object sender, RoutedEventArgs e)
        {
            var node = (((sender as MenuItem).Parent as System.Windows.Controls.ContextMenu).Tag as DeviceNode);
            if (ShowHideFromChartEvent != null)
            {
                ShowHideFromChartEvent(node);
            }
        }

        /// <summary>
        /// Double-clicking the name removes the row from the panel. The node is also dropped from
        /// refresh unless its parent folder is expanded.
        /// </summary>
        private void NameText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 means a double-click. Single clicks do nothing.
            if (e.ClickCount == 2)
            {
                var t = sender as TextBlock;
                // The label text is the chart key, so a prefixed or circuit-suffixed label is
                // caught here only if it was added to the chart under the same text.
                if (TimeChartControlModel.graphData.ContainsKey(t.Text))
                {
                    System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Dpisalreadyaddedtochart);
                    return;
                }

                // The label's parent is the row grid, and the grid's parent must be a StackPanel
                // for the removal to work.
                var g = t.Parent as Grid;
                (g.Parent as StackPanel).Children.Remove(g);
                if (g.Tag != null && g.Tag is DeviceNode)
                {
                    DeviceNode dn = g.Tag as DeviceNode;
                    if (ActualParameters.Contains(dn))
                    {
                        // A node without a parent is always dropped from the refresh list.
                        if (dn.Parent == null || !dn.Parent.IsExpanded)
                        {
                            ActualParameters.Remove(dn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the edited value for the control that sent it. Each kind of control is locked
        /// during the write, and afterwards the point is read back.
        /// </summary>
        private async Task ProjectControlModel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // ChangeData passes null args. From a real key event, only Return writes.
            if (e == null || e.Key == System.Windows.Input.Key.Return)
            {
                // At most one of these casts succeeds. When sender is neither kind of up-down, the
                // node is read from it as a text box.
                var integerUpDown = sender as IntegerUpDown;
                var doubleUpDown = sender as DoubleUpDown;

                var textBox = sender as System.Windows.Controls.TextBox;
                DeviceNode node;
                if (integerUpDown != null)
                {
                    node = integerUpDown.Tag as DeviceNode;
                }
                else if (doubleUpDown != null)
                {
                    node = doubleUpDown.Tag as DeviceNode;
                }
                else
                {
                    node = textBox.Tag as DeviceNode;
                }
                // Nothing is written when the editor has no value.
                if ((integerUpDown != null && integerUpDown.Value != null) || (doubleUpDown != null && doubleUpDown.Value != null) || (textBox != null && textBox.Text != null))
                {


                    if (sender is IntegerUpDown)
                    {
                        // The editor stays disabled from the write until after the read-back.
                        integerUpDown.IsEnabled = false;//set editing lock
                        ApplicationManager.Instance.StartLoading();
                        // Only DATAPOINT commands are sent. Other command types still wait and
                        // read the point back.
                        switch (node.Command)
                        {
                            case CommandTypeEnum.DATAPOINT:
                                int val = integerUpDown.Value.Value;
                                // A node with a circuit uses the overload that carries
                                // ApplicationId. Circuit 0 writes the global point.
                                if (node.ApplicationId > 0)
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), val, node.ApplicationId);
                                }



                                else
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), val);
                                }

                                break;
                            default:
                                break;
                        }
                        // Point 300 waits 15 s and point 693 waits 8 s before the read-back. All
                        // other points wait 1 s.
                        if (node.OId == "300")
                        {
                            await Task.Delay((15 * 1000));

                        }
                        else if (node.OId == "693")
                        {
                            await Task.Delay((8 * 1000));
                        }
                        else
                        {
                            await Task.Delay((1 * 1000));
                        }

                        CmdMGR.ExecuteNodeCommand(node, true);
                        ApplicationManager.Instance.StopLoading();

                        integerUpDown.IsEnabled = true;

                        //set editing unlock
                    }
                    else if (sender is DoubleUpDown)
                    {
                        doubleUpDown.IsEnabled = false;//set editing lock
                        ApplicationManager.Instance.StartLoading();
                        switch (node.Command)
                        {
                            case CommandTypeEnum.DATAPOINT:
                                if (doubleUpDown.Value != null)
                                {
                                    // Convert.ToInt32 below rounds half to even, so 2.5 is sent as
                                    // 2, 3.5 as 4 and 21.7 as 22.
                                    double value = doubleUpDown.Value.Value;
                                    // The value is rounded to an int for circuit points and
                                    // non-float types. Only T_FLOAT points with no circuit are
                                    // sent as a float.
                                    var val = Convert.ToInt32(value);

                                    if (node.ApplicationId > 0)
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), val, node.ApplicationId);
                                    }
                                    else if (node.ParamType == ParamTypeEnum.T_FLOAT)
                                    {
                                        // Convert.ToSingle keeps only about seven significant
                                        // digits.
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), Convert.ToSingle(value));
                                    }
                                    else
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), val);
                                    }

                                    await Task.Delay((1 * 1000));
                                    CmdMGR.ExecuteNodeCommand(node, true);

                                }
                                break;
                            default:
                                break;
                        }
                        ApplicationManager.Instance.StopLoading();
                        if (integerUpDown != null)
                        {
                            integerUpDown.IsEnabled = true;
                        }
                        if (doubleUpDown != null)
                        {
                            doubleUpDown.IsEnabled = true;
                        }
                        //set editing unlock

                    }
                    else if (sender is System.Windows.Controls.TextBox)
                    {
                        // DisplayFormat 19 means time or date points. Those are written here, and
                        // then also go through the general string path below.
                        if (node.DisplayFormat == (int)AttributeDisplayFormat.TIME)
                        {

                            // Point 9003 takes a time such as "7", which becomes "7:00". If that
                            // cannot be parsed as a time, it is written as a number of minutes. If
                            // neither works, the text is reset to the current value.
                            if (node.OId == "9003")
                            {
                                DateTime date;
                                int minutes;
                                var str = (sender as System.Windows.Controls.TextBox).Text;
                                // A bare hour such as "7" becomes "7:00". Text that already has a
                                // colon, such as "7:30", is kept as it is.
                                if (!str.Contains(":"))
                                {
                                    str += ":00";
                                }
                                // DateTime.TryParse uses the current culture. A time alone, such
                                // as "7:00", parses as today at 07:00, and the converted DateTime
                                // is what gets sent.
                                if (DateTime.TryParse(str, out date))
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), TimeToFloatingPointConverter.Convert(date));
                                }
                                else if (int.TryParse(str, out minutes))
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), (float)minutes);
                                }
                                else
                                {
                                    (sender as System.Windows.Controls.TextBox).Text = new FloatToTimeConverter().Convert(node.ParamValue, null, null, null).ToString();
                                }
                                // The 9003 read-back runs without a delay. The shared wait and a
                                // second read-back follow after this branch.
                                CmdMGR.ExecuteNodeCommand(node, true);
                            }
                            else if (node.OId == "9004")
                            {
                                // Point 9004 takes day and month separated by ",", "." or ":". The
                                // last of these found in the text wins. int.Parse throws on text
                                // that is not a number.
                                var str = (sender as System.Windows.Controls.TextBox).Text;
                                string[] strs = null;
                                if (str.Contains(","))
                                {
                                    strs = str.Split(',');
                                }

                                if (str.Contains("."))
                                {
                                    strs = str.Split('.');
                                }

                                if (str.Contains(":"))
                                {
                                    strs = str.Split(':');
                                }

                                // Without a separator, the text is reset and the method returns at
                                // once. This skips the delay, the read-back and the string write
                                // below.
                                if (strs == null)
                                {
                                    (sender as System.Windows.Controls.TextBox).Text = new FloatToShortDateConverter().Convert(node.ParamValue, null, null, null).ToString();
                                    return;
                                }

                                var day = int.Parse(strs[0]);
                                // Day and month ranges are checked before DayOk. DayOk therefore
                                // only has to reject day 31 in 30-day months, and days 30 and 31
                                // in February.
                                if (day > 0 && day < 32)
                                {
                                    var monthNumber = int.Parse(strs[1]);
                                    if (monthNumber > 0 && monthNumber < 13)
                                    {
                                        if (DayOk(monthNumber, day))
                                        {
                                            var month = monthNumber + string.Empty;
                                            if (monthNumber < 10)
                                            {
                                                month = "0" + month;
                                            }
                                            // Day and month are packed as day.month in the current
                                            // culture. For example 5/3 becomes 5.03.
                                            var f = day + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + month;

                                            if (f.StartsWith("0"))
                                            {
                                                f = f.Remove(0, 1);
                                            }

                                            var val = 0f;
                                            // The string was built with the current culture's
                                            // separator, so float.TryParse in the same culture
                                            // reads it back. A failed parse leaves 0.
                                            float.TryParse(f, out val);
                                            ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), val);
                                            await Task.Delay((1 * 1000));
                                            CmdMGR.ExecuteNodeCommand(node, true);
                                            (sender as System.Windows.Controls.TextBox).Text = new FloatToShortDateConverter().Convert(node.ParamValue, null, null, null).ToString();
                                        }
                                        else
                                        {
                                            (sender as System.Windows.Controls.TextBox).Text = new FloatToShortDateConverter().Convert(node.ParamValue, null, null, null).ToString();
                                        }
                                    }
                                    else
                                    {
                                        (sender as System.Windows.Controls.TextBox).Text = new FloatToShortDateConverter().Convert(node.ParamValue, null, null, null).ToString();
                                    }
                                }
                                else
                                {
                                    (sender as System.Windows.Controls.TextBox).Text = new FloatToShortDateConverter().Convert(node.ParamValue, null, null, null).ToString();
                                }
                            }
                            else
                            {
                                // Any other point takes the typed number. Text that is not a
                                // number is reset to the current value.
                                double typed;
                                // The converter's parser decides which number formats are
                                // accepted.
                                if (DeviceNodeValueConverter.DoubleTryParse(textBox.Text, out typed))
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), (float)typed);
                                }
                                else
                                {
                                    textBox.Text = Convert.ToString(node.ParamValue);
                                }
                            }
                            // All three TIME branches end with this wait and read-back, whether or
                            // not a value was sent.
                            await Task.Delay((1 * 1000));
                            CmdMGR.ExecuteNodeCommand(node, true);
                        }

                        // Every text box reaches this general path, including TIME points. The
                        // switch below writes only when Command is DOMAIN_STR.
                        textBox.IsEnabled = false;//set editing lock
                        textBox.IsReadOnly = true;
                        //set reportning lock
                        ApplicationManager.Instance.StartLoading();
                        switch (node.Command)
                        {
                            case CommandTypeEnum.DOMAIN_STR:
                                // Null or empty text is sent as an empty string, with the node's
                                // circuit id.
                                if (!string.IsNullOrEmpty(textBox.Text))
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), textBox.Text, node.ApplicationId);
                                }
                                else
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), "", node.ApplicationId);
                                }
                                await Task.Delay((1 * 1000));
                                CmdMGR.ExecuteNodeCommand(node, true);
                                break;
                            default:
                                break;
                        }
                        ApplicationManager.Instance.StopLoading();
                        if (integerUpDown != null)
                        {
                            integerUpDown.IsEnabled = true;
                        }
                        if (doubleUpDown != null)
                        {
                            doubleUpDown.IsEnabled = true;
                        }
                        if (textBox != null)
                        {
                            textBox.IsEnabled = true;
                        }
                        // IsReadOnly is reset after the loading state ends.
                        textBox.IsReadOnly = false;
                        //set reportning unlock
                    }

                }
                else
                {
                    // No write was attempted on this path, and only an integer editor is
                    // re-enabled.
                    if (integerUpDown != null)
                    {
                        integerUpDown.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Day limits per month. February allows up to 29 days, since no year is entered.
        /// </summary>
        bool DayOk(int months, int days)
        {
            // Months outside 1 to 12 match no test and return true. For example, (4, 31) and (2,
            // 30) are rejected, and (2, 29) is accepted.
            if (months == 1 && days >= 32)
            {
                return false;
            }
            if (months == 2 && days >= 30)
            {
                return false;
            }
            if (months == 3 && days >= 32)
            {
                return false;
            }
            if (months == 4 && days >= 31)
            {
                return false;
            }
            if (months == 5 && days >= 32)
            {
                return false;
            }
            if (months == 6 && days >= 31)
            {
                return false;
            }
            if (months == 7 && days >= 32)
            {
                return false;
            }
            if (months == 8 && days >= 32)
            {
                return false;
            }
            if (months == 9 && days >= 31)
            {
                return false;
            }
            if (months == 10 && days >= 32)
            {
                return false;
            }
            if (months == 11 && days >= 31)
            {
                return false;
            }
            if (months == 12 && days >= 32)
            {
                return false;
            }
            return true;
        }
        private void grid_MouseMove(object sender, MouseEventArgs e)
        {
            var node = ((sender as Grid).Tag as DeviceNode);
            // Equals is checked first, so moving inside the same row does not raise
            // PropertyChanged again.
            if (!SelectedNode.Equals(node))
            {
                SelectedNode = node;
            }
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            var node = ((sender as Grid).Tag as DeviceNode);
            // Entering a row always sets SelectedNode, which raises PropertyChanged even for the
            // same node.
            SelectedNode = node;

        }

        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving any row clears the selection, so nothing stays selected while the pointer is
            // outside the rows.
            SelectedNode = null;
        }

        /// <summary>
        /// Runs on its own dispatcher thread. Every exit path ends without the window, except the
        /// ones that call Dispatcher.Run(), which blocks this thread until its dispatcher shuts
        /// down.
        /// </summary>
        private void ThreadStartingPoint(int dataPointId)
        {
            // Once the user has turned these notices off, nothing is recorded in
            // NotAcceptedDatapoints either.
            if (!ApplicationManager.Instance.IsAcceptWindowDatapoints)
            {
                return;
            }
            // Clock points (RDO244) and point 10 (all other devices) are never reported as
            // rejected.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                foreach (var item in RDO244clockPoints)
                {
                    if (dataPointId == item)
                    {
                        return;
                    }
                }
            }
            else
            {
                if (dataPointId == 10) return;
            }

            List<DeviceNode> nodes = new List<DeviceNode>();
            // Only the tree under deviceParameters[0] is searched, with any circuit id.
            GetNodeById(dataPointId.ToString(), deviceParameters[0], ref nodes);
            // A single match with no value yet is not reported.
            if (nodes.Count == 1 && nodes[0].ParamValue == null)
            {
                Dispatcher.Run();
                return;
            }
            // Points that pass the checks above are recorded before the window checks. The RDO
            // range, an open special window and circuit nodes therefore still leave an entry in
            // NotAcceptedDatapoints.
            ApplicationManager.Instance.NotAcceptedDatapoints.Add(dataPointId);
            // The window is built on this STA thread, as WPF windows need. On the early returns
            // below it is never shown.
            var window = new SOLDERIA.Windows.DataPointNotAcceptedWindow();
            if (RDOHelper.IsRDO())
            {
                // On RDO, points 200 to 249 are noted in the list but no window is shown for them.
                if ((dataPointId >= 200 && dataPointId < 250))
                {
                    return;
                }

                // While a special window is open, no notice is shown. RDO and other devices use
                // the same message.
                if (!ApplicationManager.Instance.IsSpecialWindowOpened)
                {
                    window.SetMessage(SOLDERIA.Resources.Resources.PROJECT_DATAPOINTNOTACCEPTED + ApplicationManager.Instance.DeviceName + ": " + dataPointId);
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (!ApplicationManager.Instance.IsSpecialWindowOpened)
                {
                    window.SetMessage(SOLDERIA.Resources.Resources.PROJECT_DATAPOINTNOTACCEPTED + ApplicationManager.Instance.DeviceName + ": " + dataPointId);
                }
                else
                {
                    return;
                }
            }

            // Per-circuit points are noted in the list but produce no window.
            foreach (var item in nodes)
            {
                if (item.ApplicationId > 0)
                {
                    return;
                }
            }

            // ShowDialog blocks this thread until the notice closes. True means it was confirmed.
            var dialogResult = window.ShowDialog();
            // If the user ticks the option, further notices are turned off and the list of
            // rejected points is cleared.
            if ((dialogResult == true) && window.DoNotShowAgain)
            {
                ApplicationManager.Instance.IsAcceptWindowDatapoints = false;
                ApplicationManager.Instance.NotAcceptedDatapoints.Clear();

            }

            Dispatcher.Run();
        }
        /// <summary>
        /// Handles the write acknowledgement. A false flag outside a device write means the point
        /// was rejected, so a notice is shown on its own STA thread. A true flag after
        /// DATAPOINT_SET reads the value back. Point 5 and point 201 are excluded.
        /// </summary>
        void Device_PrepairedDataEvent_Response(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK)
        {
            // Ids of 0 or less are ignored.
            if (dataPointId <= 0)
            {
                return;
            }
            if (isRdoBlocked)
            {
                return;
            }

            // Only bool payloads are acknowledgements. Every other payload is left to
            // Device_PrepairedDataEvent.
            if (data is bool)
            {
                // A false during a device write is not reported. It goes to the branch below,
                // which reads the point back the same way as after a true.
                if (!Convert.ToBoolean(data) && !ApplicationManager.Instance.IsWriteToDevice)
                {
                    if (dataPointId != 5)
                    {
                        // Each rejection gets its own thread, so several rejections can bring up
                        // several notices when no special window is open.
                        Thread backgroundThread = new Thread(new ThreadStart(() =>
                        {
                            ThreadStartingPoint(dataPointId);
                        }));
                        // The notice window needs an STA thread. Making it a background thread
                        // means it never keeps the process alive.
                        backgroundThread.SetApartmentState(ApartmentState.STA);
                        backgroundThread.IsBackground = true;
                        backgroundThread.Start();

                    }
                    return;
                }
                else
                {
                    // Point 201 is not read back after a successful set.
                    if (cType == CommandTypeEnum.DATAPOINT_SET && dataPointId != 201)
                    {


                        List<DeviceNode> nodes = new List<DeviceNode>();
                        GetNodeById(dataPointId.ToString(), deviceParameters[0], ref nodes);
                        // String points are re-read with GetStrDomain, using the circuit id that
                        // came with the acknowledgement.
                        if (nodes.Count > 0 && nodes[0].ParamType == ParamTypeEnum.T_STRING)
                        { ApplicationManager.Instance.Device.GetStrDomain(dataPointId, applicationId); }
                        else
                        {
                            // An applicationId of 0 reads the global point, and a positive id
                            // reads that circuit's copy.
                            if (applicationId == 0)
                            { ApplicationManager.Instance.Device.GetDataPoint(dataPointId); }
                            // A negative applicationId matches neither test, so no read-back is
                            // made.
                            if (applicationId > 0)
                            { ApplicationManager.Instance.Device.GetDataPointWithAppId(dataPointId, applicationId); }

                        }
                    }

                }
            }
        }


        /// <summary>
        /// Writes a combo selection. The first selection, which has no removed items, is not sent.
        /// An error is shown, and the combo and the loading state are restored.
        /// </summary>
        private async void ProjectControlModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var combo = sender as System.Windows.Controls.ComboBox;
                // On a first selection RemovedItems is empty, so nothing is written and the combo
                // is only enabled.
                if (e.RemovedItems.Count > 0)
                {
                    var node = combo.Tag as DeviceNode;
                    // The combo stays disabled until the read-back has run.
                    combo.IsEnabled = false;
                    ApplicationManager.Instance.StartLoading();
                    if (node.NodeCollection.NodeDictionary != null)
                    {

                        // Items are KeyValuePair<string, string>, and the Key of the added item is
                        // the value sent.
                        var kValue = (KeyValuePair<string, string>)e.AddedItems[0];
                        switch (node.Command)
                        {
                            case CommandTypeEnum.DATAPOINT:
                                // Every key is converted to int first, so a non-numeric key throws
                                // here and ends in the catch below, with its message shown.
                                var val = Convert.ToInt32(kValue.Key);
                                if (IsEnumFloat(node))
                                {

                                    // RCM311 points 3010 and 3011 use keys such as "150", which
                                    // are sent as 1.50. A decimal point is inserted after the
                                    // first digit.
                                    var str = kValue.Key;
                                    string firstDigit = str[0] + string.Empty;
                                    string otherDigits = str.Remove(0, 1);
                                    var total = firstDigit + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + otherDigits;
                                    var value = 0f;
                                    // A failed parse leaves value at 0, and 0 is sent.
                                    float.TryParse(total, out value);
                                    if (node.ApplicationId > 0)
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), value, node.ApplicationId);
                                    }
                                    else
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), value);
                                    }
                                }
                                else
                                {

                                    if (node.ApplicationId > 0)
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), Convert.ToInt32(kValue.Key), node.ApplicationId);
                                    }



                                    else
                                    {
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(node.OId), Convert.ToInt32(kValue.Key));
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // The wait and read-back run even when the node has no dictionary and nothing
                    // was sent.
                    await Task.Delay((1 * 1000));
                    CmdMGR.ExecuteNodeCommand(node, true);
                    ApplicationManager.Instance.StopLoading();
                    combo.IsEnabled = true;
                }
                else
                {
                    combo.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // The error path ends the loading state and enables the combo, then shows the
                // message.
                ApplicationManager.Instance.StopLoading();
                (sender as System.Windows.Controls.ComboBox).IsEnabled = true;
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The combo write uses this to send these two keys as decimals. Device_PrepairedDataEvent
        /// does the reverse when the values come in.
        /// </summary>
        public static bool IsEnumFloat(DeviceNode node)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                if (node.OId == "3010" || node.OId == "3011")
                {
                    return true;
                }
            }

            return false;
        }

        private async void ProjectControlModel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        /// <summary>
        /// For a folder, only the first visible non-folder child gets a row.
        /// </summary>
        public Grid PrepareExternalParamControls(DeviceNode node)
        {
            // An invisible node gets an empty grid with no children.
            if (!node.IsVisible)
            {
                return new Grid();
            }
            if (node.ParamType == ParamTypeEnum.FOLDER)
            {
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    // The method returns on the first qualifying child, so later children get no
                    // row.
                    foreach (DeviceNode cn in node.ChildNodes)
                    {
                        if (cn.ParamType != ParamTypeEnum.FOLDER && cn.IsVisible)
                        {
                            // EditValue is copied before the row is built, so the button
                            // visibility check in PrepareControl sees the current value.
                            cn.EditValue = cn.ParamValue;
                            Grid grid = PrepareControl(cn);
                            grid.AllowDrop = true;
                            grid.Tag = cn;
                            if (grid.Children[2] is DoubleUpDown)
                            {
                                var tb = grid.Children[2] as DoubleUpDown;
                                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                            }
                            if (grid.Children[2] is IntegerUpDown)
                            {
                                var tb = grid.Children[2] as IntegerUpDown;
                                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                            }
                            if (grid.Children[2] is System.Windows.Controls.TextBox)
                            {
                                var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                            }
                            return grid;
                        }
                    }
                }
                else
                {
                    // A folder without children is shown as a row of its own.
                    node.EditValue = node.ParamValue;
                    Grid grid = PrepareControl(node);
                    grid.AllowDrop = true;
                    grid.Tag = node;
                    {
                        if (grid.Children[2] is DoubleUpDown)
                        {
                            var tb = grid.Children[2] as DoubleUpDown;
                            tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                        }
                        if (grid.Children[2] is IntegerUpDown)
                        {
                            var tb = grid.Children[2] as IntegerUpDown;
                            // Here the integer editor is hidden by the 32767 test, not by
                            // DPValueHelper.
                            if (tb.Value == 32767)
                            {
                                tb.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tb.Visibility = Visibility.Visible;
                            }
                        }
                        if (grid.Children[2] is System.Windows.Controls.TextBox)
                        {
                            var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                            tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                        }
                    }
                    return grid;
                }
            }
            else
            {
                node.EditValue = node.ParamValue;
                Grid grid = PrepareControl(node);
                grid.AllowDrop = true;
                grid.Tag = node;
                {
                    if (grid.Children[2] is DoubleUpDown)
                    {
                        var tb = grid.Children[2] as DoubleUpDown;
                        if (tb.Value == 32767)
                        {
                            tb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            tb.Visibility = Visibility.Visible;
                        }
                    }
                    if (grid.Children[2] is IntegerUpDown)
                    {
                        var tb = grid.Children[2] as IntegerUpDown;
                        if (tb.Value == 32767)
                        {
                            tb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            tb.Visibility = Visibility.Visible;
                        }

                    }
                    if (grid.Children[2] is System.Windows.Controls.TextBox)
                    {
                        var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                        // A text box is hidden when its text is "32767" or "32767.0". "327.7" and
                        // the other not-available forms are left visible here.
                        if (tb.Text == "32767" || tb.Text == "32767.0")
                        {
                            tb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            tb.Visibility = Visibility.Visible;
                        }
                        // For display format 21 the text box accepts at most 16 characters.
                        if (node.DisplayFormat == 21)
                        {
                            tb.MaxLength = 16;
                        }
                    }
                }
                return grid;
            }
            // Reached when a folder has children but none of them is a visible non-folder.
            return new Grid();
        }
        /// <summary>
        /// For a folder, every visible non-folder child gets a row. Rows already present, matched
        /// by label text, are skipped. Errors are swallowed, and the panel keeps whatever was added
        /// before the failure.
        /// </summary>
        public void PrepareParamControls(DeviceNode node, ref StackPanel panel, bool mustClear)
        {
            if (!node.IsVisible)
            {
                return;
            }
            try
            {
                // With mustClear false, rows are added after what the panel already holds.
                if (mustClear)
                {
                    panel.Children.Clear();
                }
                if (node.ParamType == ParamTypeEnum.FOLDER)
                {

                    if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                    {
                        foreach (DeviceNode cn in node.ChildNodes)
                        {
                            if (cn.ParamType != ParamTypeEnum.FOLDER && cn.IsVisible)
                            {
                                cn.EditValue = cn.ParamValue;
                                Grid grid = PrepareControl(cn);
                                grid.AllowDrop = true;
                                grid.Tag = cn;
                                try
                                {
                                    // A panel width that Width rejects throws here. The error is
                                    // ignored, and the row keeps its default width.
                                    grid.Width = panel.Width;
                                }
                                catch { }
                                // A row whose label text matches one already in the panel is not
                                // added, and the new grid is discarded.
                                if (!isNodeAdded(cn, panel, grid))
                                {
                                    if (grid.Children[2] is DoubleUpDown)
                                    {
                                        var tb = grid.Children[2] as DoubleUpDown;
                                        tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                                    }
                                    if (grid.Children[2] is IntegerUpDown)
                                    {
                                        var tb = grid.Children[2] as IntegerUpDown;
                                        tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                                    }
                                    if (grid.Children[2] is System.Windows.Controls.TextBox)
                                    {
                                        var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                                        tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                                    }
                                    panel.Children.Add(grid);
                                }
                            }
                        }
                    }
                    else
                    {
                        node.EditValue = node.ParamValue;
                        Grid grid = PrepareControl(node);
                        grid.AllowDrop = true;
                        grid.Tag = node;
                        if (!isNodeAdded(node, panel, grid))
                        {
                            if (grid.Children[2] is DoubleUpDown)
                            {
                                var tb = grid.Children[2] as DoubleUpDown;
                                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Value);
                                // Only rows built in this branch hook ValueChanged and LostFocus,
                                // so only they copy edits back into EditValue.
                                tb.ValueChanged += Control_ValueChanged;
                            }
                            if (grid.Children[2] is IntegerUpDown)
                            {
                                var tb = grid.Children[2] as IntegerUpDown;
                                if (tb.Value == 32767)
                                {
                                    tb.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    tb.Visibility = Visibility.Visible;
                                }
                                tb.ValueChanged += Control_ValueChanged;
                            }
                            if (grid.Children[2] is System.Windows.Controls.TextBox)
                            {
                                var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                                tb.Visibility = DPValueHelper.ValueToVisibility(tb.Text);
                                tb.LostFocus += TextBox_LostFocus;
                            }
                            panel.Children.Add(grid);
                        }
                    }
                }
                else
                {
                    node.EditValue = node.ParamValue;
                    Grid grid = PrepareControl(node);
                    grid.AllowDrop = true;
                    grid.Tag = node;
                    if (!isNodeAdded(node, panel, grid))
                    {
                        if (grid.Children[2] is DoubleUpDown)
                        {
                            var tb = grid.Children[2] as DoubleUpDown;
                            if (tb.Value == 32767)
                            {
                                tb.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tb.Visibility = Visibility.Visible;
                            }
                        }
                        if (grid.Children[2] is IntegerUpDown)
                        {
                            var tb = grid.Children[2] as IntegerUpDown;
                            if (tb.Value == 32767)
                            {
                                tb.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tb.Visibility = Visibility.Visible;
                            }

                        }
                        if (grid.Children[2] is System.Windows.Controls.TextBox)
                        {
                            var tb = grid.Children[2] as System.Windows.Controls.TextBox;
                            if (tb.Text == "32767" || tb.Text == "32767.0")
                            {
                                tb.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tb.Visibility = Visibility.Visible;
                            }
                            if (node.DisplayFormat == 21)
                            {
                                tb.MaxLength = 16;
                            }
                        }
                        panel.Children.Add(grid);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            foreach (var item in panel.Children)
            {
                if (item is Control)
                {
                    (item as Control).Width = panel.Width;
                }
            }
        }

        /// <summary>
        /// Stores the typed text as EditValue, so EditValue becomes a string for this node.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.TextBox).Tag is DeviceNode)
                ((sender as System.Windows.Controls.TextBox).Tag as DeviceNode).EditValue = (sender as System.Windows.Controls.TextBox).Text;
        }

        /// <summary>
        /// NewValue is the editor's new value, boxed. It replaces EditValue without conversion.
        /// </summary>
        private void Control_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is DoubleUpDown) ((sender as DoubleUpDown).Tag as DeviceNode).EditValue = e.NewValue;
            if (sender is IntegerUpDown) ((sender as IntegerUpDown).Tag as DeviceNode).EditValue = e.NewValue;
        }

        /// <summary>
        /// Matches a row by its label, including the "* "/"+ " prefix and the circuit suffix, so it
        /// must use the same text as PrepareControl.
        /// </summary>
        bool isNodeAdded(DeviceNode node, StackPanel panel, Grid control)
        {
            // The children are copied to a list before the scan.
            var childs = panel.Children.Cast<UIElement>().ToList();
            // The foreach casts each child to Grid, so every child of the panel must be a Grid or
            // this throws.
            foreach (Grid item in childs)
            {
                // An empty grid makes the method return false at once, without looking at later
                // rows.
                if (item.Children.Count == 0) { return false; }
                // Child 0 is the name label set by PrepareControl.
                var textBlock = item.Children[0] as TextBlock;

                if (SOLDERIA.Helpers.RDOHelper.IsRDO())
                {
                    if (SOLDERIA.ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (node.OId == "300" || node.OId == "301" || node.OId == "302")
                        {
                            if (textBlock.Text == "* " + node.Name) return true;
                        }

                        if (node.OId == "303" || node.OId == "304" || node.OId == "305")
                        {
                            if (textBlock.Text == "+ " + node.Name) return true;
                        }
                    }

                    // On RDO, a circuit node matches only the suffixed label, and a node without a
                    // circuit matches only its plain name. For RDO244 prefixed nodes, the prefixed
                    // label is tried first.
                    if (node.ApplicationId > 0)
                    {
                        if (textBlock.Text == node.Name + "[Circuit: " + AppIdConverter.Convert(node.ApplicationId) + "]") return true;
                    }

                    else
                    {
                        if (textBlock.Text == node.Name) return true;
                    }
                }

                else
                {
                    if (textBlock.Text == node.Name) return true;
                }
            }
            return false;
        }

        public void FillData()
        {
            SolderiaProject project = SOLDERIA.Helpers.XMLHelper.BuildProjectbyXML(DeviceFilePath, false);
            // The field and the project end up sharing one list, so a change through either is
            // seen by the other and by Device_SendRDODataEvent.
            deviceParameters = project.DeviceParameters;
            ApplicationManager.Instance.Project.DeviceParameters = deviceParameters;
            ApplicationManager.Instance.Project.Language = project.Language;
        }

        private void TranslateECRNode(DeviceNode node)
        {
            if (ECRHelper.IsECR())
            {
                // ECR ids of 4 digits starting with 7 are translated for each circuit.
                if (node.OId.Length == 4 && node.OId.StartsWith("7"))
                {
                    node.OId = ECRHelper.TranslateECRPoint(node.OId, node.ApplicationId.ToString());
                }
                // On ECR the shared timer is restarted if it has stopped.
                if (Timers.rdoTimer != null && !Timers.rdoTimer.IsEnabled)
                {

                    Timers.rdoTimer.Start();
                }
            }
        }

        /// <summary>
        /// A null current reads every top-level node. A folder with format 19 is read as a single
        /// float and then its children are read. The first tree item is selected afterwards.
        /// </summary>
        public async Task GetNodesValues(DeviceNode current, System.Windows.Controls.TreeView tree, IStopSendingToDevice cancel = null)
        {
            // In offline mode, IsReady and the loading state are left as they are.
            if (ApplicationManager.Instance.IsOfflineMode)
                return;

            // The loading indicator is not counted here, unlike in GetNodesValuesListAsync.
            IsReady = false;
            ApplicationManager.Instance.StartLoading();

            if (current == null)
            {
                // Only each top-level node's own command is run, not its children's.
                foreach (DeviceNode dn in DeviceParameters)
                {
                    if (cancel == null || !cancel.StopSendingToDevice)
                    {
                        CmdMGR.ExecuteNodeCommand(dn, false);
                    }
                }
            }
            else if (current.ParamType == ParamTypeEnum.FOLDER)
            {
                if (current.DisplayFormat == (int)AttributeDisplayFormat.TIME)
                {
                    if (cancel == null || !cancel.StopSendingToDevice)
                    {
                        // This changes the node's type for good, so a later call treats it as a
                        // plain float and no longer walks its children.
                        current.ParamType = ParamTypeEnum.T_FLOAT;
                        CmdMGR.ExecuteNodeCommand(current, false);
                    }
                }

                if (current.ChildNodes != null)
                {
                    foreach (DeviceNode cn in current.ChildNodes)
                    {
                        // Only direct children are read. Sub-folders are skipped.
                        if (cn.ParamType != ParamTypeEnum.FOLDER)
                        {
                            if (cancel == null || !cancel.StopSendingToDevice)
                            {
                                CmdMGR.ExecuteNodeCommand(cn, false);
                            }
                        }
                    }
                }
            }
            else
            {
                if (cancel == null || !cancel.StopSendingToDevice)
                {
                    CmdMGR.ExecuteNodeCommand(current, false);
                }
            }
            // A fixed 200 ms pause comes before the first tree item is selected and expanded.
            await Task.Delay((200));
            if (tree != null && tree.Items != null && tree.Items.Count > 0)
            {
                var tvi = tree.ItemContainerGenerator.ContainerFromItem(tree.Items[0]) as System.Windows.Controls.TreeViewItem;
                tvi.IsSelected = true;
                tvi.IsExpanded = true;
            }
            // IsReady goes back to true even when cancellation stopped the reads.
            this.IsReady = true;
            ApplicationManager.Instance.SetDefaultAppStatement();
            ApplicationManager.Instance.StopLoading();
        }


        /// <summary>
        /// Loading stays shown until the last parallel read finishes.
        /// </summary>
        private void IncreaseGetnodeValuesWorkers()
        {
            // Each call starts loading and counts itself. Two overlapping calls give counts 1 and
            // then 2. The first to finish lowers the count to 1 and loading stays; the second
            // lowers it to 0 and loading stops.
            lock (getNodesValuesCountLock)
            {

                getNodesValuesCount++;
                ApplicationManager.Instance.StartLoading();
            }
        }

        private void DecreaseGetnodeValuesWorkers()
        {
            lock (getNodesValuesCountLock)
            {
                getNodesValuesCount--;
                // Only a drop to exactly 0 stops loading.
                if (getNodesValuesCount == 0)
                {
                    ApplicationManager.Instance.StopLoading();
                }
            }



        }

        public async Task GetNodesValuesListAsync(List<DeviceNode> nodes, IStopSendingToDevice cancel = null)
        {
            if (ApplicationManager.Instance.IsOfflineMode || nodes == null)
                return;

            // IsReady is not counted: the first call to finish sets it true, even while another is
            // still reading.
            this.IsReady = false;
            IncreaseGetnodeValuesWorkers();
            await Task.Run(() =>
            {
                try
                {
                    // One getter serves the whole list and is disposed when the loop ends or
                    // returns.
                    using (var dpr = new DataPointGetter(ApplicationManager.Instance.Device))
                    {


                        foreach (DeviceNode dn in nodes)
                        {
                            // Cancellation is checked before each node and reported as true. This
                            // method does not use the result.
                            if (cancel != null && cancel.StopSendingToDevice)
                            {
                                return true;
                            }

                            // An error on one node is swallowed, and the loop moves on to the next
                            // node.
                            try
                            {
                                if (dn.ParamType == ParamTypeEnum.FOLDER)
                                {
                                    if (dn.DisplayFormat == (int)AttributeDisplayFormat.TIME)
                                    {
                                        if (cancel == null || !cancel.StopSendingToDevice)
                                        {
                                            // As in GetNodesValues, the folder becomes a T_FLOAT
                                            // for good.
                                            dn.ParamType = ParamTypeEnum.T_FLOAT;

                                            dpr.Run(dn);
                                        }
                                    }

                                    if (dn.ChildNodes != null)
                                    {
                                        foreach (DeviceNode cn in dn.ChildNodes)
                                        {
                                            if (cn.ParamType != ParamTypeEnum.FOLDER)
                                            {
                                                if (cancel == null || !cancel.StopSendingToDevice)
                                                {
                                                    dpr.Run(cn);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (cancel == null || !cancel.StopSendingToDevice)
                                    {
                                        dpr.Run(dn);
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                catch
                {
                    // An error outside the per-node try, such as when creating or disposing the
                    // getter, gives false, and callers see no exception.
                    return false;
                }
                return true;
            });

            this.IsReady = true;
            ApplicationManager.Instance.SetDefaultAppStatement();
            // The decrease runs after the await, so loading stops only once this call's reads have
            // ended.
            DecreaseGetnodeValuesWorkers();
        }
        /// <summary>
        /// Depth-first search that collects matches and does not search under a matched node. An
        /// applicationId of 0 matches any circuit. A match with the wrong circuit is not searched
        /// any further.
        /// </summary>
        public static void GetNodeById(string id, DeviceNode parent, ref List<DeviceNode> nodes, int applicationId = 0)
        {
            // On ECR, each node's id is translated with its own circuit before the comparison, so
            // the id searched for must be in translated form.
            var oid = parent.OId;
            if (ECRHelper.IsECR())
            {

                oid = ECRHelper.TranslateECRPoint(parent.OId, parent.ApplicationId.ToString());
            }
            // A matching node's children are not searched, even when the node is skipped for
            // having the wrong circuit.
            if (oid == id)
            {
                if (applicationId > 0)
                {
                    if (applicationId == parent.ApplicationId)
                    {
                        nodes.Add(parent);
                        return;
                    }
                }
                else
                {
                    nodes.Add(parent);
                    return;
                }
            }
            else
            {
                // Children are visited in order, so matches are collected in depth-first order.
                if (parent.ChildNodes != null)
                {
                    foreach (DeviceNode cn in parent.ChildNodes)
                    {
                        GetNodeById(id, cn, ref nodes, applicationId);
                    }
                }
            }
        }

        /// <summary>
        /// VisibleNode tells the view to show or hide the row for a node.
        /// </summary>
        public delegate void VisibleNodeDelegate(DeviceNode node, bool isVisible);

        public event VisibleNodeDelegate VisibleNode;

        /// <summary>
        /// Central handler for values arriving from the device. Returns early for blocking flags,
        /// null data and the counter points 350, 351 and 389. Otherwise it normalises the raw value
        /// and writes it to every matching node, keeping ParamValue and EditValue equal. Last it
        /// raises VisibleNode so the view can show or hide the row.
        /// </summary>
        void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data,
            bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // Until the tree is filled, every incoming value is ignored.
            if (DeviceParameters == null)
            {
                return;
            }

            if (isRdoBlocked)
            {
                return;
            }

            if (data == null)
            {
                return;
            }

            // Point 5 is not stored on a node. DPValueHelper keeps it.
            if (dataPointId == 5)
            {
                DPValueHelper.SetExtSupport(data);
                return;
            }
            // On RDO244, points 300 to 305 arrive as floats, and both 255 and -1 are turned into
            // 0. The cast to float throws if the payload has any other type.
            if ((ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244) && (dataPointId >= 300 && dataPointId <= 305))
            {
                if ((float)data == 255)
                {
                    data = 0;
                }
                if ((float)data == -1)
                {
                    data = 0;
                }
            }

            // "327.67" and "327,67" become the int 32767, which is the same value later used to
            // hide the control. Both decimal separators are checked because the text depends on
            // the current culture.
            if (data != null)
            {
                if (data.ToString().Trim() == "327.67" ||
                    data.ToString().Trim() == "327,67")
                {
                    data = 32767;
                }
            }

            // While a string write is in progress, an empty string reply is dropped so it does not
            // wipe the field.
            if (string.IsNullOrEmpty(data.ToString()) && DuringSettingString)
            {
                return;
            }

            if (ECRHelper.IsECR())
            {

                // On ECR a float below -100 is turned into false, so the bool branch below handles
                // it as a visibility message. -32767 is excluded and stays a number.
                if (data is float && (float)data < -100 && (float)data != -32767)
                {
                    data = false;
                }
            }

            if (RDOHelper.IsRDO() || ECRHelper.IsECR())
            {
                // Points 350, 351 and 389 only update the zone, boiler and DHW counters. They have
                // no row of their own, and the counters control visibility further down.
                if (data.IsNumeric())
                {
                    if (dataPointId == 350)
                    {
                        RDOZoneNumber = Convert.ToInt32(data);
                        return;
                    }
                    if (dataPointId == 351)
                    {
                        RDOBoilerNumber = Convert.ToInt32(data);
                        return;
                    }
                    if (dataPointId == 389)
                    {
                        RDODHWNumber = Convert.ToInt32(data);
                        return;
                    }
                }
            }
            if (IsRCM())
            {
                // On RCM, points 3101, 3201 and 3301 become 1 if the float is above 0 and 0
                // otherwise.
                if (dataPointId == 3101
                    || dataPointId == 3201 || dataPointId == 3301)
                {
                    // The cast to float throws for any other payload type, because an unboxing
                    // cast needs the exact type. 0.3 becomes 1 and -2 becomes 0.
                    if ((float)data > 0)
                        data = 1;
                    else
                        data = 0;
                }
                // Points 3010 and 3011 come in as decimals and are turned into list keys by
                // dropping the separator and padding to three digits. For example 1.5 becomes
                // "15", then "150". The key is then mapped to its dictionary index. First() throws
                // if no node matches.
                if (dataPointId == 3010 || dataPointId == 3011)
                {
                    data = data.ToString().Replace(".", "").Replace(",", "");
                    if (data.ToString().Length == 2)
                    {
                        data = data + "0";
                    }
                    // The search uses the message's circuit id, so a node on another circuit is
                    // not updated.
                    List<DeviceNode> dns = new List<DeviceNode>();
                    GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns, applicationId);
                    DeviceNode dn = dns.First();
                    // A key such as 150 is replaced by its index in the node's dictionary, which
                    // is the form the combo's SelectedIndex takes.
                    data = dn.NodeCollection.NodeDictionary.GetDictionaryIndex(Convert.ToInt32(data));
                    dn.ParamValue = data;
                    dn.EditValue = data;
                    return;
                }
            }

            // A bool payload is a visibility flag, not a value. True shows every matching node.
            // False hides a node only on RDO3x3/RDO3x4 circuits 1 to 24, or when the node has no
            // value yet, and in both cases only when isDisplayed is false.
            if (data is bool)
            {
                DeviceNode node = null;

                List<DeviceNode> dns = new List<DeviceNode>();
                // On RDO3x3 and RDO3x4, circuits 1 to 24 use the leading-zero form for two-digit
                // ids. Other ids and other devices are searched as they are.
                if (applicationId >= 1 && applicationId <= 24)
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x4)
                    {
                        // On RDO3x3/RDO3x4, two-digit point ids are stored with a leading zero,
                        // for example 42 is stored as "042".
                        if (dataPointId.ToString().Length == 2)
                        {
                            GetNodeById("0" + dataPointId.ToString(), deviceParameters[0], ref dns, applicationId);
                        }
                        else
                        {
                            GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns, applicationId);
                        }
                    }
                    else
                    {
                        GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns, applicationId);
                    }
                }
                else
                {
                    GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns, applicationId);
                }
                // With no matching node, no visibility call is made.
                foreach (var dn in dns)
                {
                    node = dn;
                    if ((bool)data)
                    {
                        if (VisibleNode != null)
                        {
                            VisibleNode(node, true);
                        }
                    }
                    else
                    {
                        if ((applicationId >= 1 && applicationId <= 24) && (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x4) || node.ParamValue == null || string.IsNullOrEmpty(node.ParamValue.ToString()))
                        {
                            if (VisibleNode != null)
                            {

                                if (!isDisplayed)
                                {
                                    VisibleNode(node, false);
                                }
                            }
                        }
                    }
                }

                // Bool payloads stop here and never reach the value path below.
                return;
            }
            else



                if (data == null && !ApplicationManager.Instance.IsWriteToDevice)
                {
                    return;
                }

            int number;
            // The payload's text is parsed, so an int -1 and a float -1 both give "-1" and are
            // caught.
            if (int.TryParse(data.ToString(), out number))
            {
                // An ACK/NACK value of -1 is ignored unless a write is running.
                if (isACKorNACK && number == -1 && !ApplicationManager.Instance.IsWriteToDevice)
                {
                    return;
                }
            }



            DeviceNode node1 = null;

            List<DeviceNode> dns1 = new List<DeviceNode>();

            // This branch covers only circuits 1 to 7, while the bool branch above covers 1 to 24.
            if (applicationId >= 1 && applicationId <= 7)
            {
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x4)
                {
                    if (dataPointId.ToString().Length == 2)
                    {
                        GetNodeById("0" + dataPointId.ToString(), deviceParameters[0], ref dns1, applicationId);
                    }
                    else
                    {
                        GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns1, applicationId);
                    }
                }
                else
                {
                    GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns1, applicationId);
                }
            }
            else
            {
                // Outside circuits 1 to 7, or on other devices, the id is searched as it is.
                GetNodeById(dataPointId.ToString(), deviceParameters[0], ref dns1, applicationId);
            }

            foreach (var item in dns1)
            {
                node1 = item;
                // A null entry ends the whole loop, not just this item.
                if (node1 == null)
                {
                    return;
                }
                // A list node stores the index of the received value, not the value itself, which
                // is the form the combo's SelectedIndex takes.
                if (node1.ParamType == ParamTypeEnum.T_LIST && node1.NodeCollection != null)
                {
                    // On RCM311, list values are cut down to their signed digits, except for the
                    // counter points.
                    if (dataPointId != 351 && dataPointId != 350 && dataPointId != 389)
                        if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                        {
                            data = GetStringInt(data);
                        }
                    if (node1.NodeCollection.NodeDictionary != null)
                    {
                        try
                        {
                            // On RCM311, an unknown key is added to the dictionary for nodes whose
                            // names start with "P", so that the index lookup can succeed.
                            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311 && !node1.NodeCollection.NodeDictionary.ContainsKey(data.ToString()))
                            {
                                // Only RCM311 nodes whose names start with "P" get the new key,
                                // with the value used as both key and text.
                                if (node1.Name.StartsWith("P"))
                                {
                                    node1.NodeCollection.NodeDictionary.Add(data.ToString(), data.ToString());
                                }
                            }
                            // A failed lookup or conversion is swallowed, and the node keeps its
                            // previous value.
                            node1.ParamValue = node1.NodeCollection.NodeDictionary.GetDictionaryIndex(Convert.ToInt32(data));
                            node1.EditValue = node1.ParamValue;
                        }
                        catch
                        {

                        }
                    }
                    // When a dictionary and a collection are both present, the collection's result
                    // is written last and wins.
                    if (node1.NodeCollection.NodeCollection != null)
                    {
                        node1.ParamValue = node1.NodeCollection.NodeCollection.GetListIndex(Convert.ToInt32(data).ToString());
                        node1.EditValue = node1.ParamValue;
                    }
                }
                else if (node1.ParamType == ParamTypeEnum.T_STRING && node1.NodeCollection != null)
                {
                    if (node1.NodeCollection.NodeDictionary != null)
                    {
                        // The indexer throws if the key is missing. Nothing catches that here.
                        node1.ParamValue = node1.NodeCollection.NodeDictionary[data.ToString()];
                        node1.EditValue = node1.ParamValue;
                    }
                    // As with lists, the collection lookup, when present, overwrites the
                    // dictionary result.
                    if (node1.NodeCollection.NodeCollection != null)
                    {
                        node1.ParamValue = node1.NodeCollection.NodeCollection.GetListValue(Convert.ToInt32(data).ToString());
                        node1.EditValue = node1.ParamValue;
                    }
                }
                else if (node1.ParamType == ParamTypeEnum.T_STRING)
                {
                    // A string with no collection stores the payload's text as it is.
                    node1.ParamValue = data.ToString();
                    node1.EditValue = node1.ParamValue;
                }
                else if (node1.ParamType == ParamTypeEnum.T_INT)
                {
                    if (data is bool)
                    {
                        return;
                    }
                    if (data != null)
                    {
                        try
                        {
                            int val;
                            if (data is string)
                            {
                                // If parsing fails, TryParse leaves val at 0, and 0 is stored.
                                int.TryParse(data as string, out val);
                            }
                            else
                            {

                                // Convert.ToInt32 rounds floats half to even, so 21.6 is stored as
                                // 22 and 20.5 as 20. Conversion errors are caught below and leave
                                // the node as it was.
                                val = Convert.ToInt32(data);
                            }
                            node1.ParamValue = val;
                            node1.EditValue = node1.ParamValue;

                        }
                        catch { }
                    }
                    else
                    {
                        data = null;
                    }
                }
                else if (node1.ParamType == ParamTypeEnum.T_FLOAT)
                {
                    if (data is bool)
                    {
                        return;
                    }

                    double dVal;
                    // The payload's text is parsed with the current culture, and the original
                    // payload is what gets rounded.
                    if (data != null && double.TryParse(data.ToString(), out dVal))
                    {
                        // RDO floats are rounded using the per-DisplayFormat precision table, for
                        // example format 10 rounds to 2 places. Formats not in the table are
                        // turned into ints. Other devices always round to 2 places.
                        if (RDOHelper.IsRDO())
                        {
                            // For example, a ONE_DIGIT_WITH_SIGN point that receives 21.46 stores
                            // 21.5.
                            if (RDODFfloatprec.ContainsKey(node1.DisplayFormat))
                            {
                                node1.ParamValue = Math.Round(Convert.ToDouble(data), RDODFfloatprec[node1.DisplayFormat]);
                                node1.EditValue = node1.ParamValue;
                            }
                            else
                            {
                                // Formats without an entry become ints, so 21.5 is stored as 22
                                // and 20.5 as 20.
                                node1.ParamValue = Convert.ToInt32(data);
                                node1.EditValue = node1.ParamValue;
                            }
                        }

                        else
                        {
                            // For example, 21.456 is stored as 21.46.
                            node1.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                            node1.EditValue = node1.ParamValue;
                        }
                    }
                }
                else if (node1.ParamType == ParamTypeEnum.TIMESTAMP)
                {
                    if (data is bool)
                    {
                        return;
                    }
                    // RDO timestamps arrive either as a day, month, year list or as a single
                    // integer.
                    if (RDOHelper.IsRDO())
                    {
                        // An RDO timestamp that arrives as a day, month, year list is shown as
                        // "dd.mm.yyyy". For example [5,3,2020] becomes "05.03.2020". A day of 0
                        // hides the row.
                        if (data is List<int>)
                        {
                            var vals = data as List<int>;
                            // The list must hold at least three entries, with the day first.
                            if (vals[0] == 0)
                            {
                                isDisplayed = false;
                            }
                            var day = vals[0].ToString();
                            if (day.Length == 1)
                            {
                                day = "0" + day;
                            }
                            var month = vals[1].ToString();
                            if (month.Length == 1)
                                month = "0" + month;
                            var year = vals[2].ToString();
                            var stringvalue = day + "." + month + "." + year;
                            node1.ParamValue = stringvalue;
                            node1.EditValue = node1.ParamValue;
                        }

                        else
                        {
                            try
                            {
                                // ToString("X") gives upper-case hex, so 26 becomes "1A", which
                                // HexToBinary turns into the part in brackets.
                                var val = Convert.ToInt32(data);
                                // An RDO timestamp that arrives as an integer is shown as the
                                // number followed by its binary form in brackets.
                                node1.ParamValue = data.ToString() + " [ " + CommunicationHelper.HexToBinary(val.ToString("X")) + " ] ";
                                node1.EditValue = node1.ParamValue;
                            }
                            catch
                            {
                                // A payload that cannot become an int shows its type name instead
                                // of a value.
                                node1.ParamValue = data.GetType().ToString();
                                node1.EditValue = node1.ParamValue;
                            }
                        }
                    }
                    else
                    {
                        // The value is read as days.fraction counted from 1 Jan 2000. The fraction
                        // is a part of a day. For example 1.5 gives 02-01-2000 12:00. Values with
                        // no fractional part leave the node unchanged.
                        var val = Convert.ToSingle(data, System.Globalization.CultureInfo.InvariantCulture);
                        // The "R" text is split on both separators, so it works in any culture. A
                        // value written with an exponent, such as 1E-05, gives one part and leaves
                        // the node unchanged.
                        var values = val.ToString("R").Split(new char[] { ',', '.' });
                        if (values.Length == 2)
                        {
                            var days = Convert.ToInt32(values[0]);
                            double hours = 0;
                            if (values.Length > 1)
                            {
                                // The fraction is read with a leading 0 in the current culture,
                                // for example "0,25" or "0.25", giving 0.25 of a day.
                                hours = Convert.ToDouble("0" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + values[1]);
                            }
                            

                            DateTime date = new DateTime(2000, 1, 1);
                            date = date.AddDays(days);
                            date = date.AddSeconds(hours * 24 * 60 * 60);
                            var res = "";
                            var m = date.Minute.ToString();
                            if (m.Length == 1)
                            {
                                m = "0" + m;
                            }
                            var h = date.Hour.ToString();
                            if (h.Length == 1)
                            {
                                h = "0" + h;
                            }
                            // The result reads dd-MM-yyyy HH:mm and seconds are dropped, so 1.25
                            // gives 02-01-2000 06:00.
                            res = date.Day.ToString().PadLeft(2, '0') + "-" + date.Month.ToString().PadLeft(2, '0') + "-" + date.Year + " " + h + ":" + m;
                            node1.ParamValue = res;
                            node1.EditValue = node1.ParamValue;
                        }
                    }
                }
                else
                {
                    // Other types store the payload object as it came.
                    node1.ParamValue = data;
                    node1.EditValue = node1.ParamValue;
                }
                // A null value always hides the row.
                if (data == null)
                {
                    isDisplayed = false;
                }
                // The general show or hide call uses isDisplayed, which a zero timestamp day or a
                // null value has set to false.
                if (VisibleNode != null)
                {
                    VisibleNode(node1, isDisplayed);
                }
                if (!ApplicationManager.Instance.IsSpecialist)
                {
                    // Non-specialists never see H80 or H180 points, even if the flag above said to
                    // show them. This call does not check VisibleNode for null.
                    if (node1.NodeAttribute == DataPointAttributeEnum.H80 || node1.NodeAttribute == DataPointAttributeEnum.H180)
                    {
                        VisibleNode(node1, false);
                    }


                }
                // Newer RDO models show circuit points only up to the reported counts. Circuit ids
                // 1 to 7 are zones, 10 to 18 are boilers (offset 10), and 20 and above are DHW
                // (offset 20). For example, with 2 zones, circuit 3 is hidden unless
                // AlwaysDisplayed is set.
                if (RDOHelper.IsNewRDO())
                {
                    // Only rows still marked as displayed are checked against the counts. These
                    // calls come after the attribute check above, so for circuit nodes the last
                    // VisibleNode call comes from this block.
                    if (isDisplayed)
                    {
                        if (node1.ApplicationId > 0)
                        {
                            // Ids 8 and 9 fall in none of the three ranges and get no count check.
                            if (node1.ApplicationId < 8)
                            {
                                if (VisibleNode != null)
                                {
                                    VisibleNode(node1, RDOZoneNumber >= node1.ApplicationId || ApplicationManager.Instance.AlwaysDisplayed);
                                }
                            }
                            // For example, with one boiler, circuit 11 compares 1 >= 1 and is
                            // shown, circuit 12 compares 1 >= 2 and is hidden, and circuit 10 is
                            // compared with 0.
                            if (node1.ApplicationId > 9 && node1.ApplicationId < 19)
                            {
                                if (VisibleNode != null)
                                {
                                    VisibleNode(node1, RDOBoilerNumber >= (node1.ApplicationId - 10) || ApplicationManager.Instance.AlwaysDisplayed);
                                }
                            }
                            // For example, with one DHW, circuit 21 compares 1 >= 1 and is shown,
                            // and circuit 22 is hidden unless it is point 116 with a "0" key.
                            if (node1.ApplicationId > 19)
                            {
                                bool extraDhw = false;
                                if (node1.OId == "116")
                                {
                                    var nodeCol = node1.NodeCollection;


                                    // For DHW point 116, a "0" key in its dictionary keeps the row
                                    // visible whatever the DHW count.
                                    extraDhw = nodeCol?.NodeDictionary?.ContainsKey("0") == true;




                                }
                                if (VisibleNode != null)
                                {
                                    VisibleNode(node1, RDODHWNumber >= (node1.ApplicationId - 20) || extraDhw || ApplicationManager.Instance.AlwaysDisplayed);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the first run of digits, with a "-" added back if the text starts with one. For
        /// example "-12 C" gives "-12". With no digits the result is an empty string, or "-" if the
        /// text started with a minus.
        /// </summary>
        public static object GetStringInt(object data)
        {
            // ToString is called on data, so data must not be null.
            var str = data.ToString();
            // \d+ takes the first run of digits, so "12-3" gives "12". \d also matches digits from
            // other scripts.
            data = Regex.Match(str, @"\d+").Value;
            // Only a leading minus is kept. A minus later in the text, as in "x-5", is dropped,
            // which gives "5".
            if (str.StartsWith("-"))
            {
                data = "-" + data;
            }
            return data;
        }

        /// <summary>
        /// Makes the same device test as IsEnumFloat, for use by the incoming value handler.
        /// </summary>
        public static bool IsRCM()
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                return true;
            }
            return false;
        }

    }
}

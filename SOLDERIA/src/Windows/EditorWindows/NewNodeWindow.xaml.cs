/*
 * Edits one device node in a dialog. Init either loads the view model's existing DataPoint into
 * the controls or first creates a new node with zeroed ids and limits, type T_INT and display
 * format 2. The edits stay in the controls until OK or Save to database copies them back into the
 * node, together with the locally held Attribute. An optional parent list sets the range of the
 * position box, and for a node already in that list, moving the box reorders the list at once.
 * Side dialogs pick a stored point, a selector list or attributes, and a change of display format
 * maps to a new parameter type and shows or hides the selector area.
 */
namespace SOLDERIA.Windows.EditorWindows
{
    using Enums;
    using Helpers;
    using Mappers;
    using Models;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels;

    public partial class NewNodeWindow : Window
    {
        /// <summary>
        /// The attribute is kept here rather than in the node until OK or Save to database, so
        /// closing the window without saving leaves the node's attribute as it was.
        /// </summary>
        private DataPointAttributeEnum Attribute;

        public delegate void ActionSaveDelegate();

        /// <summary>
        /// DataContext is cast on every read, so it must already hold a DeviceEditorControlModel
        /// when the constructor runs Init; otherwise the first member access fails.
        /// </summary>
        public SOLDERIA.ViewModels.DeviceEditorControlModel ViewModel
        {
            get
            {
                return (DeviceEditorControlModel)this.DataContext;
            }
        }

        /// <summary>
        /// When a handler is attached, OK calls it instead of setting DialogResult, which WPF
        /// accepts only for a window opened with ShowDialog.
        /// </summary>
        public event ActionSaveDelegate ActionSave;

        public NewNodeWindow(ObservableCollection<DeviceNode> parentList = null)
        {
            // ParentList is assigned before InitializeComponent and Init because AssignDPData
            // reads it to set the range of the position box.
            ParentList = parentList;
            InitializeComponent();
            Init();
        }

        public void Init()
        {
            if (ViewModel.DataPoint != null)
            {
                AssignDPData();
                return;
            }

            // A new node gets a fresh GUID string as its identity, and the lines after it give it
            // neutral defaults.
            ViewModel.DataPoint = new DeviceNode(Guid.NewGuid().ToString());
            ViewModel.DataPoint.OId = "0";
            ViewModel.DataPoint.ParamMinValue = 0;
            ViewModel.DataPoint.ParamMaxValue = 0;
            ViewModel.DataPoint.ApplicationId = 0;
            ViewModel.DataPoint.DisplayFormat = 2;
            ViewModel.DataPoint.ParamType = ParamTypeEnum.T_INT;
            AssignDPData();
        }

        private void AssignDPData()
        {
            Attribute = ViewModel.DataPoint.NodeAttribute;
            // Filling the type box can raise cb_dataType_SelectionChanged, which for T_LIST shows
            // the selector only when the node already has a list.
            cb_dataType.SelectedItem = ViewModel.DataPoint.ParamType;
            cb_valuelocation.SelectedItem = ViewModel.DataPoint.ValueLocation;
            tb_Unit.Text = ViewModel.DataPoint.Unit;
            tb_displayFormat.Value = ViewModel.DataPoint.DisplayFormat;
            // Matches on the key of the application id pairs; with no match the combo box stays
            // empty and OK keeps the point's own id.
            cb_AppId.SelectedItem = ViewModel.ApplicationIds.FirstOrDefault(x => x.Key == ViewModel.DataPoint.ApplicationId);

            // If setting the range or the value throws, the exception is swallowed and the
            // position box keeps whatever it already holds.
            try
            {
                Pos.Minimum = 0;
                // For a list of 5 nodes that already holds this node, positions run from 0 to 4. A
                // new node gets a maximum of 5, one past the end, so it can be appended. With no
                // list or an empty list, only 0 is allowed.
                if (ParentList?.Contains(ViewModel.DataPoint) ?? false)
                {
                    Pos.Maximum = ParentList.Count - 1;
                }
                else if (ParentList?.Count > 0)
                {
                    Pos.Maximum = ParentList.Count;
                }
                else
                {
                    Pos.Maximum = 0;
                }

                if (ParentList?.Contains(ViewModel.DataPoint) ?? false)
                {
                    Pos.Value = ParentList.IndexOf(ViewModel.DataPoint);
                    // The move handler is attached only for a node already in the list. A new
                    // node's position reaches the view model only through ViewModel.Position when
                    // OK is pressed.
                    Pos.ValueChanged += Pos_ValueChanged;
                }
                else if (ParentList?.Count > 0)
                {
                    Pos.Value = ParentList.Count;
                }
                else
                {
                    Pos.Value = 0;
                }
            }
            catch
            {
            }
        }

        private void Pos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Moves the node from its current index to the new box value, so the list reorders
                // live. For example, index 1 with value 3 puts the node at index 3 and shifts the
                // items that were at 2 and 3 one place toward the front. A failed move is ignored.
                ParentList.Move(ParentList.IndexOf(ViewModel.DataPoint), (int)e.NewValue);
            }
            catch
            {
            }
        }

        public DeviceNode DataPoint
        {
            get
            {
                // Reading this property first asks the view model to refresh the node's name, so a
                // caller that reads it after OK gets the refreshed name.
                ViewModel.UpdateDataPointName();
                return this.ViewModel.DataPoint;
            }

            set
            {
                this.ViewModel.DataPoint = value;
            }
        }

        public ObservableCollection<DeviceNode> ParentList { get; internal set; }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The position is copied before validation, so it stays in the view model even when a
            // failed check then stops the save.
            if (Pos.Value != null)
            {
                ViewModel.Position = Pos.Value.Value;
            }

            // The type check below reads the node's ParamType, which display format changes keep
            // in step with the combo box, not the combo box itself.
            if (string.IsNullOrEmpty(ViewModel.DataPoint.Name))
            {
                Focus();
                MessageBox.Show(SOLDERIA.Resources.Resources.Textcannotbeempty);
                return;
            }
            else if(DataPoint.ParamType == ParamTypeEnum.NOT_SUPPORTED || DataPoint.ParamType == ParamTypeEnum.UNKNOWN)
            {
                Focus();
                MessageBox.Show("Please change display format to correct one");
                return;
            }

            this.ViewModel.DataPoint.NodeAttribute = Attribute;
            // The type and location casts expect their combo boxes to hold a value; an empty
            // display format box or application id box keeps the point's own value.
            this.ViewModel.DataPoint.ParamType = (ParamTypeEnum)this.cb_dataType.SelectedValue;
            this.ViewModel.DataPoint.Unit = this.tb_Unit.Text;
            this.ViewModel.DataPoint.Command = CommandTypeEnum.DATAPOINT;
            this.ViewModel.DataPoint.ValueLocation = (ValuesLocationEnum)this.cb_valuelocation.SelectedValue;
            this.ViewModel.DataPoint.DisplayFormat = this.tb_displayFormat.Value ?? this.ViewModel.DataPoint.DisplayFormat;
            this.ViewModel.DataPoint.ApplicationId = ((KeyValuePair<int, string>?)this.cb_AppId.SelectedValue)?.Key ?? this.ViewModel.DataPoint.ApplicationId;

            DataPoint = ViewModel.DataPoint;

            if (this.ActionSave != null)
            {
                this.ActionSave();
            }
            else
            {
                DialogResult = true;
            }

            // The Saved message and Close run after either the handler or the DialogResult branch.
            this.Focus();
            MessageBox.Show(SOLDERIA.Resources.Resources.Saved);
            this.Close();
        }

        public void IsRootWindow(bool isRoot)
        {
            // Only forwards the flag to the view model; nothing in this class reads it back.
            ViewModel.IsNewRoot = isRoot;
        }

        private void dpSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal pick of a stored data point. A cancel or an empty selection leaves the
            // current node and the controls unchanged.
            DataPointsWindow dpWindow = new DataPointsWindow();
            dpWindow.ShowDialog();
            if (dpWindow.DialogResult == true && dpWindow.SelectedPoint != null)
            {
                Attribute = dpWindow.SelectedPoint.NodeAttribute;
                // The selected point replaces the current one with its type and display format
                // reset to T_INT and 2, and the controls are filled from it.
                ViewModel.DataPoint = dpWindow.SelectedPoint;
                ViewModel.DataPoint.ParamType = ParamTypeEnum.T_INT;
                ViewModel.DataPoint.DisplayFormat = 2;
                AssignDPData();
            }
        }

        private void btn_SaveToDb_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OK, this copies only the attribute, type and command into the node before
            // validating. Unit, location, display format and application id reach SaveDataPoint as
            // the node already holds them. The name and id checks read the text boxes directly.
            this.ViewModel.DataPoint.NodeAttribute = Attribute;
            this.ViewModel.DataPoint.ParamType = (ParamTypeEnum)this.cb_dataType.SelectedValue;
            this.ViewModel.DataPoint.Command = CommandTypeEnum.DATAPOINT;

            Focus();
            if (string.IsNullOrEmpty(this.tb_Name.Text))
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Enterdatapointname);
                return;
            }

            if (this.tb_DataPointId.Value == null || this.tb_DataPointId.Value == 0)
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.SelectValiddatapointid);
                return;
            }

            // The window closes only after a successful save, and a failed save keeps it open for
            // correction.
            if (this.ViewModel.SaveDataPoint())
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Savecompleted);
            }
            else
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Datapointnotsaved);
                return;
            }

            this.Close();
        }

        private void cb_dataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only T_LIST is handled here. The selector is shown only when the node already has a
            // list, whose name then fills the selector box. Other types leave IsSelector
            // unchanged.
            if ((ParamTypeEnum)(sender as ComboBox).SelectedItem == ParamTypeEnum.T_LIST)
            {
                ViewModel.IsSelector = true;
                if (DataPoint.NodeCollection != null)
                {
                    tb_Selector.Text = DataPoint.NodeCollection.Name;
                }
                else
                {
                    ViewModel.IsSelector = false;
                }
            }
        }

        private void dpSelectorButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the editor opens, the node gets a list named NEW if it has none. When that
            // list has neither child nodes nor a dictionary, it also gets an empty dictionary
            // ordered by NumericStringComparer.
            if (DataPoint.NodeCollection == null)
            {
                DataPoint.NodeCollection = new DeviceNodeCollection();
            }

            if (string.IsNullOrWhiteSpace(DataPoint.NodeCollection.Name))
            {
                DataPoint.NodeCollection.Name = "NEW";
            }

            if (DataPoint.NodeCollection.NodeCollection == null && DataPoint.NodeCollection.NodeDictionary == null)
                DataPoint.NodeCollection.NodeDictionary = new SortedDictionary<string, string>(new NumericStringComparer());

            // The editor shares this window's view model and opens without blocking. Its Closed
            // handler then puts the list's name, which the editor may have changed, into the
            // selector box.
            var nodeCollectionWindow = new NodeCollectionWindow { DataContext = this.ViewModel };

            nodeCollectionWindow.Show();
            nodeCollectionWindow.Closed += Window_Closed;
        }

        /// <summary>
        /// Takes a selector saved in the database as the point's list; its items are "key: text".
        /// </summary>
        private void dpSelectorFromDbButton_Click(object sender, RoutedEventArgs e)
        {
            var selectorsWindow = new SelectorsWindow { Owner = this };
            selectorsWindow.ViewModel.Node = DataPoint;
            if (selectorsWindow.ShowDialog() != true || selectorsWindow.ViewModel.SelectedRow == null)
            {
                return;
            }

            DeviceNode selector = selectorsWindow.ViewModel.SelectedRow;
            // The new list replaces any list the node had. An item named "3: Off" adds key 3 with
            // text Off, and items without ": " are skipped. A repeated key keeps its first text,
            // and "1: a: b" stores just a, because only the first two split parts are used.
            var collection = new DeviceNodeCollection { Name = selector.Name, NodeDictionary = new SortedDictionary<string, string>(new NumericStringComparer()) };
            foreach (DeviceNode item in selector.ChildNodes ?? new ObservableCollection<DeviceNode>())
            {
                string[] split = System.Text.RegularExpressions.Regex.Split(item.Name, ": ");
                if (split.Length > 1 && !collection.NodeDictionary.ContainsKey(split[0].Trim()))
                {
                    collection.NodeDictionary.Add(split[0].Trim(), split[1].Trim());
                }
            }

            DataPoint.NodeCollection = collection;
            tb_Selector.Text = collection.Name;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (DataPoint.NodeCollection != null)
            {
                tb_Selector.Text = DataPoint.NodeCollection.Name;
            }
        }

        private void dpCustomUnitButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void dpAttributeButton_Click(object sender, RoutedEventArgs e)
        {
            AttributesWindow attWindow = new AttributesWindow();
            attWindow.Owner = this;
            // The dialog starts from the window's current Attribute, and only an OK result
            // replaces it here.
            attWindow.SetAttributes(Attribute);
            var dialogresult = attWindow.ShowDialog();
            if (dialogresult == true)
            {
                Attribute = attWindow.Attribute;
            }
        }

        private void cb_AppId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void tb_displayFormat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // While ParamType still holds the enum default, a display format change leaves the
            // type alone, so the first load cannot overwrite a stored type; so does an emptied box.
            if(ViewModel.DataPoint.ParamType != default(ParamTypeEnum) && e.NewValue != null)
            {
                // The display format decides the type. The mapped type is written to the node and
                // mirrored in the combo box, and that change can raise
                // cb_dataType_SelectionChanged.
                ViewModel.DataPoint.ParamType = InternalDataTypeMapper.DisplayFormatToParamType((int)e.NewValue);
                cb_dataType.SelectedValue = ViewModel.DataPoint.ParamType;
                if(HasListToEdit())
                {
                    ViewModel.IsSelector = true;
                    SelectorGrid.Visibility = Visibility.Visible;
                    if (DataPoint.NodeCollection != null)
                    {
                        tb_Selector.Text = DataPoint.NodeCollection.Name;
                    }
                    else
                    {
                        // A list type that has no list yet gets an empty one, so later selector
                        // editing has an object to fill.
                        DataPoint.NodeCollection = new DeviceNodeCollection();
                    }
                }
                else
                {
                    ViewModel.IsSelector = true;
                    SelectorGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private bool HasListToEdit()
        {
            // A node has a list to edit when it is T_LIST, or when it is T_STRING with display
            // format 0 and a list that already holds child nodes.
            if(ViewModel.DataPoint.ParamType == ParamTypeEnum.T_LIST)
            {
                return true;
            }

            if(ViewModel.DataPoint.ParamType == ParamTypeEnum.T_STRING 
                && ViewModel.DataPoint.DisplayFormat == 0
                && ViewModel.DataPoint.NodeCollection != null && ViewModel.DataPoint.NodeCollection.NodeCollection != null)
            {
                return true;
            }
            return false;
        }
    }
}

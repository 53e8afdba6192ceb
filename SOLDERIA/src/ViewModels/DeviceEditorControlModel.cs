/*
 * Holds the device parameter tree of the loaded project, plus the selection and copy source that
 * decide which editor buttons are enabled. LoadProjectFile fills deviceParameters from a project
 * file and keeps the header fields aside, and ClearProject drops everything. AddRoot, AddNode,
 * AddDataPoint and Remove change the tree in place. They raise DeviceParameters only when they had
 * to create a collection. Every change to SelectedNode or DPToCopy goes through UpdateButtons, so
 * the bound Can* flags are read again.
 */
using SOLDERIA.Base;
using SOLDERIA.Data;
using SOLDERIA.Database;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace SOLDERIA.ViewModels
{
    /// <summary>
    /// Edits the project's device parameter tree. deviceParameters is null when no project is
    /// loaded, and every Can* flag treats null that way.
    /// </summary>
    public class DeviceEditorControlModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for SelectedNode. Code here assigns the property rather than this field,
        /// so the button flags follow each selection change.
        /// </summary>
        DeviceNode selectedNode = null;
        /// <summary>
        /// Copy source for paste. CanPasteDp reads this field directly.
        /// </summary>
        DeviceNode nodeToCopy = null;

        /// <summary>
        /// Public field, so assigning it raises nothing. Whoever replaces it must raise
        /// DeviceParameters and call UpdateButtons, as ClearProject and LoadProjectFile do.
        /// </summary>
        public ObservableCollection<DeviceNode> deviceParameters = null;

        public DeviceNode SelectedNode
        {
            get
            {
                return selectedNode;
            }
            set
            {
                selectedNode = value;
                // Every Can* flag except CanEditHeader depends on the selection.
                UpdateButtons();
            }
        }

        public DeviceNode DPToCopy
        {
            get
            {
                return nodeToCopy;
            }
            set
            {
                nodeToCopy = value;
                // Only CanPasteDp depends on the copy source, but all flags are raised together.
                UpdateButtons();
            }
        }

        /// <summary>
        /// The collection is wrapped in a new CompositeCollection on each read, so re-raising
        /// DeviceParameters rebinds the tree even when the same instance is kept.
        /// </summary>
        public IEnumerable DeviceParameters
        {
            get
            {
                return new CompositeCollection()
                {
                    new CollectionContainer { Collection = this.deviceParameters }
                };
            }
        }

        /// <summary>
        /// Display names for application ids. Ids not listed, such as 8 or 15, have no name in this
        /// table.
        /// </summary>
        private Dictionary<int, string> applicationIds = new Dictionary<int, string>()
        {
            { 0, "Default" },
            { 1, "Heating circuit 1" },
            { 2, "Heating circuit 2" },
            { 3, "Heating circuit 3" },
            { 4, "Heating circuit 4" },
            { 5, "Heating circuit 5" },
            { 6, "Heating circuit 6" },
            { 7, "Heating circuit 7" },
            { 11, "Boiler 1" },
            { 12, "Boiler 2" },
            { 13, "Boiler 3" },
            { 14, "Boiler 4" },
            { 21, "DHW circuit 1" },
            { 22, "DHW circuit 2" },
            { 23, "DHW circuit 3" },
            { 24, "DHW circuit 4" },
        };

        public Dictionary<int, string> ApplicationIds
        {
            get
            {
                return applicationIds;
            }
        }


        /// <summary>
        /// Resets the tree to null; after this CanAddRoot and CanEditHeader are the only flags that
        /// stay true.
        /// </summary>
        public void ClearProject()
        {
            deviceParameters = null;
            OnPropertyChanged("DeviceParameters");
            UpdateButtons();
        }

        /// <summary>
        /// SV, description and device are kept here because deviceParameters holds only the tree,
        /// not the project header.
        /// </summary>
        public double SVBackup { get; set; }

        public String DescriptionBackup { get; set; } = String.Empty;

        public DevicesEnum DeviceBackup { get; set; }

        public void LoadProjectFile(String filename)
        {
            SolderiaProject project = XMLHelper.BuildProjectbyXML(filename, true);
            // The project's list is copied into a new ObservableCollection so the tree sees later
            // inserts and removals; the nodes themselves are the project's objects.
            this.deviceParameters = new ObservableCollection<DeviceNode>(project.DeviceParameters);
            SVBackup = project.SV;
            DescriptionBackup = project.ProjectDescription;
            // "RCM3x1" has no DevicesEnum member, so it is mapped to RCM311 before parsing. Any
            // other unknown name makes Enum.Parse throw.
            if (project.Device == "RCM3x1")
            {
                project.Device = "RCM311";
            }
            // The parse ignores case, so "rcm311" and "RCM311" give the same value.
            DeviceBackup = (DevicesEnum)Enum.Parse(typeof(DevicesEnum), project.Device, true);
            // Raised only after every field is set, so bindings read a complete state.
            OnPropertyChanged("DeviceParameters");
            UpdateButtons();
        }

        public int Position { get; set; } = -1;

        #region Tree Node Managment
        public void AddRoot(string name, int index)
        {
            // A root carries fixed markers: ParentId and OId "NULL", no command, H00 and ROOT
            // type, with a fresh GUID as its Id.
            DeviceNode node = new DeviceNode("NULL");
            node.Name = name;
            node.Command = CommandTypeEnum.NONE;
            node.OId = "NULL";
            node.Unit = String.Empty;
            node.ParentId = "NULL";
            node.Id = Guid.NewGuid().ToString();
            node.NodeAttribute = DataPointAttributeEnum.H00;
            node.ParamType = ParamTypeEnum.ROOT;

            // A newly created collection has to be announced. After that, inserts are reported by
            // the ObservableCollection itself.
            bool needsRefresh = false;
            if (deviceParameters == null)
            {
                deviceParameters = new ObservableCollection<DeviceNode>();
                needsRefresh = true;
            }

            // An index from 0 up to Count inserts at that position. Anything else, such as the
            // default -1, appends.
            if (index >= 0 && index <= deviceParameters.Count)
            {
                deviceParameters.Insert(index, node);
            }
            else
            {
                deviceParameters.Add(node);
            }

            // Selecting the new root runs UpdateButtons, which turns CanAddRoot off because Count
            // is now 1.
            SelectedNode = node;
            if (needsRefresh)
            {
                OnPropertyChanged("DeviceParameters");
            }
        }

        public void AddNode(DeviceNode node, DeviceNode parent, int index)
        {
            // Whatever the caller set in Command, Id, OId and NodeAttribute is overwritten; Name,
            // Unit and other fields are kept.
            node.Command = CommandTypeEnum.NONE;
            node.Id = Guid.NewGuid().ToString();
            node.OId = "NULL";
            node.NodeAttribute = DataPointAttributeEnum.H00;
            // Nodes added here are grouping nodes, so they get ROOT type and can hold data points.
            // Only ParentId is not set here.
            node.ParamType = ParamTypeEnum.ROOT;

            bool needsRefresh = false;
            if (parent.ChildNodes == null)
            {
                parent.ChildNodes = new ObservableCollection<DeviceNode>();
                needsRefresh = true;
            }

            // Example: with 3 children, index 0 puts the node first, index 3 puts it last, and
            // index 5 appends.
            if (index >= 0 && index <= parent.ChildNodes.Count)
            {
                parent.ChildNodes.Insert(index, node);
            }
            else
            {
                parent.ChildNodes.Add(node);
            }
            // AddNode leaves the selection unchanged, so the button flags are not refreshed here.
            if (needsRefresh)
            {
                OnPropertyChanged("DeviceParameters");
            }
        }

        /// <summary>
        /// Unlike AddNode, the node is inserted exactly as given: id, type and command must already
        /// be set by the caller.
        /// </summary>
        public void AddDataPoint(DeviceNode node, DeviceNode parent, int index)
        {
            bool needsRefresh = false;
            if (parent.ChildNodes == null)
            {
                parent.ChildNodes = new ObservableCollection<DeviceNode>();
                needsRefresh = true;
            }

            if (index >= 0 && index <= parent.ChildNodes.Count)
            {
                parent.ChildNodes.Insert(index, node);
            }
            else
            {
                parent.ChildNodes.Add(node);
            }

            if (needsRefresh)
            {
                OnPropertyChanged("DeviceParameters");
            }
        }

        public void Remove(DeviceNode node)
        {
            // A null Parent means a top-level node.
            DeviceNode parent = node.Parent;
            if (parent == null)
            {
                // Removal is by reference in the owning collection, so the node's children leave
                // the tree with it.
                deviceParameters.Remove(node);
            }
            else
            {
                parent.ChildNodes.Remove(node);
            }

            // Clearing the selection refreshes the flags. After the root itself is removed,
            // CanAddRoot turns true again.
            SelectedNode = null;
        }
        #endregion

        #region Dialog treeNode Managment
        private bool isNewRoot;
        private DeviceNode dataPoint;
        private bool isSelector;

        public bool IsNewRoot
        {
            get
            {
                return isNewRoot;
            }
            set
            {
                isNewRoot = value;
                OnPropertyChanged("IsNewRoot");
            }
        }

        public DeviceNode DataPoint
        {
            get
            {
                return dataPoint;
            }
            set
            {
                dataPoint = value;
                OnPropertyChanged("DataPoint");
            }
        }

        public bool IsSelector
        {
            get
            {
                return isSelector;
            }
            set
            {
                isSelector = value;
                OnPropertyChanged("IsSelector");
            }
        }

        public bool SaveDataPoint()
        {
            // On failure the entered point stays in dataPoint so the dialog keeps its values.
            bool success = DatabaseManager.InsertDataPoint(dataPoint, DeviceCategoryEnum.NONE);
            if (!success)
                return false;
            // A blank point with a new GUID, OId "0" and range 0..0 replaces the saved one.
            dataPoint = new DeviceNode(Guid.NewGuid().ToString());
            dataPoint.OId = "0";
            dataPoint.ParamMinValue = 0;
            dataPoint.ParamMaxValue = 0;
            // The field was assigned directly, bypassing the setter, so the change is raised here.
            OnPropertyChanged("DataPoint");
            return success;
        }

        /// <summary>
        /// Left empty in this model. The prefixing is done in NewNodeWindowModel.
        /// </summary>
        public void UpdateDataPointName()
        {
        }
        #endregion

        #region Button State Management
        /// <summary>
        /// The Can* values are computed, so after any change to the selection, copy source or tree
        /// they must be raised by name.
        /// </summary>
        private void UpdateButtons()
        {
            OnPropertyChanged("CanEditHeader");
            OnPropertyChanged("CanAddRoot");
            OnPropertyChanged("CanAddNode");
            OnPropertyChanged("CanEditNode");
            OnPropertyChanged("CanAddDp");
            OnPropertyChanged("CanEditDp");
            OnPropertyChanged("CanCopyDp");
            OnPropertyChanged("CanPasteDp");
            OnPropertyChanged("CanDelete");
        }

        public bool CanEditHeader
        {
            get
            {
                // Always true, even with no project loaded.
                return true;
            }
        }

        public bool CanAddRoot
        {
            get
            {
                // Only one root is allowed: one can be added only while the tree is empty.
                return deviceParameters == null || deviceParameters.Count == 0;
            }
        }

        public bool CanAddNode
        {
            get
            {
                // With no selection, SelectedNode?.ParamType is null, which is not equal to ROOT,
                // so the flag is false.
                return deviceParameters != null && SelectedNode?.ParamType == ParamTypeEnum.ROOT;
            }
        }

        public bool CanEditNode
        {
            get
            {
                return deviceParameters != null && SelectedNode?.ParamType == ParamTypeEnum.ROOT;
            }
        }

        public bool CanAddDp
        {
            get
            {
                return deviceParameters != null && SelectedNode?.ParamType == ParamTypeEnum.ROOT;
            }
        }

        public bool CanEditDp
        {
            get
            {
                // Any node whose type is not ROOT counts as a data point, so these flags are the
                // exact opposite of the ROOT checks while a node is selected.
                return deviceParameters != null && SelectedNode != null && SelectedNode.ParamType != ParamTypeEnum.ROOT;
            }
        }

        public bool CanCopyDp
        {
            get
            {
                return deviceParameters != null && SelectedNode != null && SelectedNode.ParamType != ParamTypeEnum.ROOT;
            }
        }

        public bool CanPasteDp
        {
            get
            {
                // Pasting needs a copied data point and a ROOT target.
                return deviceParameters != null && nodeToCopy != null && SelectedNode?.ParamType == ParamTypeEnum.ROOT;
            }
        }

        public bool CanDelete
        {
            get
            {
                // Any selected node can be deleted, including the root.
                return deviceParameters != null && SelectedNode != null;
            }
        }
        #endregion
    }
}

/*
 * Represents one parameter or group in a device tree for data-bound UI. It carries the parameter's
 * definition (name, object id, attribute, type, unit, command, location, format and limits) along
 * with its current and edited values. Nodes link upward through Parent and ParentId and downward
 * through ChildNodes, and the copy constructor and Copy share one field list for cloning
 * definitions. Only some setters raise change notifications; ParamValue and EditValue also raise
 * one for Instance. The read-only flags and NeedForStandartApp are derived from NodeAttribute,
 * ValueLocation and OId.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using SOLDERIA.Enums;
using SOLDERIA.Base;

namespace SOLDERIA.Models
{
    /// <summary>
    /// UI element reprezentujici NODE_N strukturu
    /// </summary>
    public class DeviceNode : BaseViewModel
    {
        /// <summary>
        /// The clone gets a fresh GUID id and copies only the definition fields. Parent links,
        /// category, values, child nodes and UI flags keep their defaults. nodeCollection goes into
        /// a new DeviceNodeCollection, so the two nodes do not share its lists.
        /// </summary>
        public DeviceNode(DeviceNode src)
            : this(Guid.NewGuid().ToString())
        {
            // A null source still yields a node with a new GUID id and default fields.
            if (src == null) { return; }

            name = src.name;
            oId = src.oId;

            nodeAttribute = src.nodeAttribute;
            paramType = src.paramType;
            unit = src.unit;
            command = src.command;
            valueLocation = src.valueLocation;
            displayFormat = src.displayFormat;
            applicationId = src.applicationId;
            paramMinValue = src.paramMinValue;
            paramMaxValue = src.paramMaxValue;
            // If the source has no collection, the clone keeps null.
            if (src.nodeCollection != null) { nodeCollection = new DeviceNodeCollection(src.nodeCollection); }
        }

        bool isExpanded;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                // Notifies on every assignment, even when the value is unchanged.
                OnPropertyChanged("IsExpanded");
            }
        }
        bool isVisible = true;
        public bool IsVisible
        {
            get {
                // NOT_SUPPORTED nodes report visible whatever was set, so filtering through
                // IsVisible cannot hide them. The stored flag is kept and is returned again if
                // ParamType changes.
                if (paramType == ParamTypeEnum.NOT_SUPPORTED) { return true; }
                return isVisible;
                
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        string id;
        /// <summary>
        /// Gets or unqiue node ID
        /// </summary>
        public string Id
        {
            get { return id; }
            // Id has no change notification, and changing it does not update ParentId on nodes
            // that already point here.
            set{ this.id = value; }
        }

        /// <summary>
        /// The literal string "NULL", not null, marks a node without a parent id, and
        /// SetParent(null) leaves it as it is.
        /// </summary>
        string parentId = "NULL";
        /// <summary>
        /// parent node id
        /// </summary>
        public string ParentId
        {
            get { return parentId; }
            set { this.parentId = value; }
        }

        string oId = "NULL";
        /// <summary>
        /// Gets or set object id
        /// </summary>
        public string OId
        {
            get { return oId; }
            set { oId = value; }
        }

        string unit;
        public string Unit
        {
            get { return unit; }
            set { this.unit = value; }
        }

        /// <summary>
        /// refernc na parent node. jeji 
        /// </summary>
        DeviceNode parent;
        public DeviceNode Parent
        {
            get { return this.parent; }
            // This setter leaves ParentId untouched; SetParent keeps both in step.
            set { this.parent = value; }
        }

        public DeviceNode(string id)
        {
            this.id = id;
        }

        public void SetParent(DeviceNode parent)
        {
            this.parent = parent;
            // A null parent clears the reference but keeps the previous parentId.
            if (parent != null) { this.parentId = parent.id; }
        }

        /// <summary>
        /// metoda pro cisteni field namebindingu
        /// </summary>
        public DeviceNode Instance
        {
            // Returning the node itself lets a binding take the whole object, and raising a change
            // for Instance refreshes every such binding.
            get { return this; }
        }

        /// <summary>
        /// prevezme nastaveni z jineho nodu
        /// </summary>
        public void Copy(DeviceNode src)
        {
            // Uses the same field list as the copy constructor, so new definition fields belong in
            // both. This node keeps its own id, parent links and values.
            if (src == null) { return; }

            name = src.name;
            oId = src.oId;

            nodeAttribute = src.nodeAttribute;
            paramType = src.paramType;
            unit = src.unit;
            command = src.command;
            valueLocation = src.valueLocation;
            displayFormat = src.displayFormat;
            applicationId = src.applicationId;
            paramMinValue = src.paramMinValue;
            paramMaxValue = src.paramMaxValue;
            // A source without a collection leaves this node's existing collection in place rather
            // than clearing it.
            if (src.nodeCollection != null) { nodeCollection = new DeviceNodeCollection(src.nodeCollection); }
        }

        string name;
        public string Name
        {
            get { return name; }
            set { this.name = value; OnPropertyChanged("Name"); }
        }


        object paramMinValue;
        public object ParamMinValue
        {
            get { return paramMinValue; }
            set { paramMinValue = value; }
        }


        object paramMaxValue;
        public object ParamMaxValue
        {
            get { return paramMaxValue; }
            set { paramMaxValue = value; }
        }

        /// <summary>
        /// LiveValue nebo Evalue
        /// </summary>
        bool isLiveValue = false;
        public bool IsLiveValue
        {
            get { return isLiveValue; }
            set { isLiveValue = value; OnPropertyChanged("IsLiveValue"); }
        }

        object paramValue;
        public object ParamValue
        {
            get { return paramValue; }

            set
            {
                paramValue = value;
                OnPropertyChanged("ParamValue");
                // Instance is raised too, so bindings on the whole node re-evaluate with the new
                // value.
                OnPropertyChanged("Instance");
            }
        }

        object editValue;
        public object EditValue
        {
            get { return this.editValue; }
            // Only Instance is raised, so a binding on EditValue itself is not notified.
            set { this.editValue = value; OnPropertyChanged("Instance"); }
        }

        IEnumerable<string> paramDictionary;
        public IEnumerable<string> ParamDictionary
        {
            get { return paramDictionary; }
            set { this.paramDictionary = value; }
        }

        ParamTypeEnum paramType;
        public ParamTypeEnum ParamType
        {
            get { return paramType; }
            set { paramType = value; }
        }

        ObservableCollection<DeviceNode> childNodes;
        /// <summary>
        /// child node jen pomocna promena pro sestaveni hierarchie v uzlech
        /// </summary>
        public ObservableCollection<DeviceNode> ChildNodes
        {
            get { return childNodes; }
            // The collection is stored as given, and no parent links are set on the children.
            set { childNodes = value; }
        }

        CommandTypeEnum command;
        public CommandTypeEnum Command
        {
            get { return command; }
            set { this.command = value; }
        }

        /// <summary>
        /// mapovany node
        /// </summary>
        System.Type dictionarySource;
        public System.Type DictionarySource
        {
            get { return dictionarySource; }
            set { this.dictionarySource = value; }
        }

        string collectionRefName;

        public string CollectionRefName
        {
            get { return collectionRefName; }
            set { collectionRefName = value; }
        }

        /// <summary>
        /// Collection poinotveru, dva Nody na sobe mohou byt zavislej
        /// </summary>
        DeviceNodeCollection nodeCollection;
        public DeviceNodeCollection NodeCollection
        {
            get { return nodeCollection; }
            // Setting replaces the reference without copying, unlike the copy constructor and
            // Copy.
            set { this.nodeCollection = value; }
        }

        DataPointAttributeEnum nodeAttribute;
        /// <summary>
        /// vlezi nastaveni
        /// </summary>
        public DataPointAttributeEnum NodeAttribute
        {
            get { return this.nodeAttribute; }
            set { nodeAttribute = value; }
        }

        /// <summary>
        /// Gets or sets UI location - node on layout
        /// </summary>
        ValuesLocationEnum valueLocation;
        public ValuesLocationEnum ValueLocation
        {
            get { return this.valueLocation; }
            set
            {
                valueLocation = value;
                // EEPROM turns isLiveValue on through the field, with no IsLiveValue notification.
                // Switching to another location never resets it to false.
                if (valueLocation == ValuesLocationEnum.EEPROM)
                {
                    this.isLiveValue = true;
                }
            }
        }

        DeviceCategoryEnum category;
        /// <summary>
        /// kategorie zarizeni
        /// </summary>
        public DeviceCategoryEnum Category
        {
            get { return category; }
            set { this.category = value; }
        }

        bool isDeviceRoot;
        public bool IsDeviceRoot
        {
            get { return isDeviceRoot; }
            set { isDeviceRoot = value; }
        }

        int applicationId;
        public int ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }

        string dataPointRefName;
        /// <summary>
        /// jmeno referncovane kolonky v datapoint fr
        /// </summary>
        public string DataPointRefName
        {
            get { return dataPointRefName; }
            set { dataPointRefName = value; }
        }

        int displayFormat;
        /// <summary>
        /// format zobrazeni 
        /// </summary>
        public int DisplayFormat
        {
            get { return displayFormat; }
            set { displayFormat = value; }
        }

        /// <summary>
        /// test, je kontrolovatelny nebo read only 
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // H02, H180 and H100A are read-only. H0A is writable here but read-only for the
                // standard application.
                if (NodeAttribute == DataPointAttributeEnum.H02
                    || NodeAttribute == DataPointAttributeEnum.H180
                    || NodeAttribute == DataPointAttributeEnum.H100A) return true;

                else return false;
            }
        }

        public bool IsReadOnlyForStandardApp
        {
            get
            {
                if (NodeAttribute == DataPointAttributeEnum.H02
                    || NodeAttribute == DataPointAttributeEnum.H180
                    || NodeAttribute == DataPointAttributeEnum.H100A
                    || NodeAttribute == DataPointAttributeEnum.H0A) { return true; }
                
                else { return false; }
            }
        }

        /// <summary>
        /// check to include node to standart application
        /// </summary>
        /// <param name="devType"></param>
        /// <returns></returns>
        public bool NeedForStandartApp(string devType)
        {
            // only eeprom and read write values
            if (ValueLocation != ValuesLocationEnum.EEPROM) { return false; }
            // The checks run in order: nodes outside EEPROM and read-only attributes are rejected
            // first, then per-device exceptions by OId and devType prefix.
            if (IsReadOnlyForStandardApp) { return false; }

            // some special - do not add;
            if (OId == "300" && !string.IsNullOrEmpty(devType))
            {
                // For example, OId "300" with devType "ECR12" or "RDO3x" is excluded, but the same
                // OId with a null or empty devType passes on.
                if (devType.StartsWith("ECR") || devType.StartsWith("RDO3")) { return false; }
            }
            // some special - do not add;
            if (OId == "9006" && !string.IsNullOrEmpty(devType) && devType.StartsWith("RCM")) return false;

            // Every node reaching here is an EEPROM, writable node outside the excluded pairs; OId
            // "9006" on devType "RCM1", for example, never gets this far.
            return true;
        }

        public bool IsOnGraph
        {
            get;
            set;
        }

        /// <summary>
        /// souvstawec je v tom jestli nodi ma nebo nema jednotky 
        /// slouzi pro obnoveni puvodni nastavy po editaci pri filtrovani (parametr neni videt)
        /// </summary>
        public bool hadUnit { get; set; }
    }
}

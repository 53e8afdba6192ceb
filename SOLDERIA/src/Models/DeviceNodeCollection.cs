/*
 * Holds a name, a HasIndex flag, a string list and a sorted string dictionary, and can be cloned
 * from another instance when a DeviceNode is copied.
 */
using System.Collections.Generic;

namespace SOLDERIA.Models
{
    /// <summary>
    /// UI element reprezentujici DataPointNodeCollection
    /// </summary>
    public class DeviceNodeCollection
    {
        public DeviceNodeCollection(DeviceNodeCollection src)
        {
            // src must not be null. The clone gets its own list and dictionary, so edits to one do
            // not reach the other, and null members stay null.
            name = src.name; hasIndex = src.hasIndex;

            if (src.nodeCollection != null) nodeCollection = new List<string>(src.nodeCollection);

            // The new SortedDictionary uses the default string comparer, not any comparer the
            // source dictionary was built with.
            if (src.nodeDictionary != null) nodeDictionary = new SortedDictionary<string, string>(src.nodeDictionary);
        }

        public DeviceNodeCollection()
        { }

        private string name;
        private bool hasIndex;
        private List<string> nodeCollection;
        private SortedDictionary<string, string> nodeDictionary;
        

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public bool HasIndex
        {
            get { return hasIndex; }
            set { this.hasIndex = value; }
        }

        public List<string> NodeCollection
        {
            get { return nodeCollection; }
            set { this.nodeCollection = value; }
        }

        public SortedDictionary<string, string> NodeDictionary
        {
            get { return nodeDictionary; }
            set { this.nodeDictionary = value; }
        }
    }
}

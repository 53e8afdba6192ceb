using SOLDERIA.Models;

namespace SOLDERIA.Models
{
    /// <summary>
    /// item tohoto tridy se da pouzit pro sestaveni hierarchie v treeview elementu v ui
    /// </summary>
    public class PrintableDeviceNode
    {
        /// <summary>
        /// Must be set before devValue or ToString is used, as both read it without a null check.
        /// </summary>
        public DeviceNode devNode { get; set; }

        public object devValue
        {
            get { return devNode.ParamValue; }
        }

        public uint deepNode { get; set; }

        /// <summary>
        /// jesly je parametr prirazen
        /// </summary>
        public bool valueIsSet { get; set; }

        public string StringToPrint { get; set; }

        /// <summary>
        /// true kdyz jsou hodnoty vyplneny
        /// </summary>
        public bool isDisplayed { get; set; }

        public override string ToString()
        {
            // Prints only when a value was assigned and the node is visible; otherwise an empty
            // string.
            if (valueIsSet && devNode.IsVisible) { return this.StringToPrint; }
            return string.Empty;
        }

        /// <summary>
        /// v kolikatem nodu od rootu se node nachazi
        /// </summary>
        /// <returns></returns>
        public uint GetDeep()
        {
            if (devNode == null) { return 0; }
            uint depth = 0;
            if (deepNode > 0) { return deepNode; }
            depth = 1;

            if (devNode.Parent == null) { return depth; }
            for (DeviceNode n = devNode.Parent; n != null; n = n.Parent)
            {
                depth++;
            }

            return depth;
            
        }
    }
}

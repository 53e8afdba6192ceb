using SOLDERIA.Enums;
using SOLDERIA.Models;

namespace SOLDERIA.DevCommands
{
    /// <summary>
    /// Sends the read request that fits a tree node; the answer comes back through the device's
    /// PrepairedDataEvent.
    /// </summary>
    public static class CmdMGR
    {
        /// <summary>
        /// String points are read as a domain string, others as a data point of the node's
        /// circuit. Returns false when the node has no numeric id or no device is connected.
        /// </summary>
        public static bool ExecuteNodeCommand(DeviceNode node, bool highPriority)
        {
            var device = ApplicationManager.Instance.Device;
            int dataPointId;
            if (device == null || !int.TryParse(node.OId, out dataPointId))
            {
                return false;
            }

            if (node.ParamType == ParamTypeEnum.T_STRING)
            {
                device.GetStrDomain(dataPointId, node.ApplicationId);
            }
            else if (node.ApplicationId > 0)
            {
                device.GetDataPointWithAppId(dataPointId, node.ApplicationId, highPriority);
            }
            else
            {
                device.GetDataPoint(dataPointId, highPriority);
            }

            return true;
        }
    }
}

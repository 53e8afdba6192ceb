/*
 * Holds process-wide shared state: the path of the device XML description and the node being
 * dragged. Until a path is set, the path is built under DevicesXml from the current device's file
 * name.
 */
using SOLDERIA.Models;
using System.Xml.Serialization;

    namespace SOLDERIA.Data
    {
        static class Clipboard
        {
            private static string xp;
            public static string xmlPath
            {
                get
                {
                    if (xp == null)
                        return @"DevicesXml\" + ApplicationManager.Instance.DeviceFileName;
                    else
                        return xp;
                }
                set { xp = value; }

            }
            public static DeviceNode DraggedNode = null;
        }
    }

/*
 * Scans the available serial ports for a controller. On each port it connects as an unknown device
 * and asks for the device type with DeviceTypeGetter. It stops at the first port that reports a
 * type other than UNKNOWN or NONE; ConnectedCom then names that port and ConnectedDevice holds its
 * type. A port that fails to connect is disconnected before the next one is tried.
 */
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using System.Windows.Forms;
using SOLDERIA.Communication;
using SOLDERIA.Helpers;
using SOLDERIA.Models;

namespace SOLDERIA.DevCommands
{
    public class DeviceFinder
    {
        public object DeviceEnum { get; private set; }
        public string ConnectedCom = "";
        public string CheckedCom = "";
        public DevicesEnum ConnectedDevice = DevicesEnum.UNKNOWN;

        public void Run()
        {
            foreach (var Port in CommunicationHelper.GetAvailablePorts())
            {
                if (ApplicationManager.Instance.Connect(Port, DevicesEnum.UNKNOWN, 6.0, false))
                {
                    CheckedCom = Port;
                    AskAboutDeviceType(ApplicationManager.Instance.Device);
                    // This is set for every port that opened, even before the device type check
                    // below has passed.
                    ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.DIRECTLY_CONNECTED;
                    if (IsRealDevice())
                    {
                        break;
                    }
                }
                else
                {
                    ApplicationManager.Instance.Disconnect();
                }
            }
        }

        void AskAboutDeviceType(DeviceBase device)
        {
            // ConnectedCom is copied from CheckedCom only when the answer is a real type, so it
            // keeps naming the last port that gave one.
            ConnectedDevice = new DeviceTypeGetter(device).Run();
            if (IsRealDevice())
            {
                this.ConnectedCom = this.CheckedCom;
            }
        }

        private bool IsRealDevice()
        {
            if (ConnectedDevice != DevicesEnum.UNKNOWN && ConnectedDevice != DevicesEnum.NONE)
            {
                return true;
            }

            return false;
        }
    }
}

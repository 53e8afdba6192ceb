/*
 * Writes a free domain time entry for an element, always in zone 1 and with the command manager's
 * FreeTimeAppId as application id. It then blocks until a reply arrives or the response timeout
 * passes. The handler does not check zone or application id: any list reply whose first entry
 * equals the element minus 12 releases the wait. Clear writes 255 in all six parameters.
 */
using System.Collections.Generic;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Commands;
using System.Windows.Forms;
using SOLDERIA.Helpers;
using System.Threading;

namespace SOLDERIA.DevCommands
{
    public class FreeTimeSetter : FirmwareCommand
    {
        public FreeTimeSetter(DeviceBase dbase)
        {
            Initialize(dbase, outputCollector);
        }

        public int ZoneElement { get; private set; }

        public void Run(int zoneElement, int maxInterval, int param1, int param2, int param3, int param4, int param5, int param6)
        {
            Timeout = false;
            // The element is stored before sending, so the handler, which may run as soon as the
            // reply arrives, compares against it.
            ZoneElement = zoneElement;

            mres1.Reset();
            Controller.SetFreeDomainTime(1, zoneElement, param1,
                param2, param3, param4, param5, param6, CommandManagerBase.FreeTimeAppId);

            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        public void Clear(int zoneElement, int maxInterval)
        {
            Run(zoneElement, maxInterval, 255, 255, 255, 255, 255, 255);
        }
        private void outputCollector(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            List<int> d = data as List<int>;
            if (d != null)
            {
                if (d[0] == ZoneElement - 12)
                {
                    mres1.Set();
                }
            }
        }
    }
}

/*
 * Writes one domain time entry, six parameters, for a zone element and waits for the device's
 * confirming reply. The handler checks the reply's application id against the zone, then the first
 * list entry against the element minus 12. Clear writes the same entry with 255 in all six
 * parameters.
 */
using System.Collections.Generic;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Commands;
using System.Threading;
using System.Windows.Forms;
using SOLDERIA.Models;

namespace SOLDERIA.DevCommands
{
    public class DomainTimeSetter : FirmwareCommand
    {
        int Zone;
        int ZoneElement;
        public DomainTimeSetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (applicationId != Zone)
            {
                return;
            }

            List<int> d = data as List<int>;
            if (d != null)
            {
                // For example, with zoneElement 20 only a reply whose first entry is 8 is
                // accepted.
                if (d[0] != ZoneElement - 12)
                {
                    return;
                }

                if (applicationId == Zone && d[0] == ZoneElement - 12)
                {
                    mres1.Set();
                }
            }
        }

        public void Run(int zone, int zoneElement, int maxInterval,
            int param1, int param2, int param3, int param4, int param5, int param6)
        {
            Timeout = false;
            Zone = zone;
            ZoneElement = zoneElement;

            // The event is reset before sending, so a signal from an earlier reply cannot release
            // this wait.
            mres1.Reset();
            Controller.SetDomainTime(zone, zoneElement, param1, param2, param3, param4, param5, param6);

            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        public void Clear(int zone, int zoneElement, int maxInterval)
        {
            Run(zone, zoneElement, maxInterval, 255, 255, 255, 255, 255, 255);
        }
    }
}

/*
 * Requests one clock-program element of a zone from the device and blocks until a matching reply
 * arrives or the response timeout passes. Run stores the requested zone and element in fields. The
 * PrepairedDataEvent handler, subscribed once in the constructor, compares each reply against
 * those fields. The reply's application id must equal the zone, a check that RCM311 devices skip.
 * The first list entry must equal the element minus 12. Only when both match is the wait event
 * set.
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
    public class ClockProgramGetter : FirmwareCommand
    {
        int Zone;
        int ZoneElement;
        public ClockProgramGetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }
        public virtual void Run(int zone, int zoneElement, int maxInterval)
        {
            Timeout = false;
            Zone = zone;
            ZoneElement = zoneElement;

            // The event is reset before the request is sent, so a signal left from an earlier
            // reply cannot end this wait early.
            mres1.Reset();
            Controller.GetTimeData(zone, zoneElement);
            // On timeout the call returns normally, with Timeout set and the repetition counter
            // grown.
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                Timeout = true;
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }
        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // zóna a eleme jó kell hogy legyen, mielőtt ezt megkapnánk.
            if (applicationId != Zone && ApplicationManager.Instance.DeviceType != DevicesEnum.RCM311)
            {
                return;
            }
            List<int> d = data as List<int>;
            if (d != null)
            {
                // For example, with zoneElement 14 only replies whose first entry is 2 pass.
                // Payloads that are not an int list are ignored.
                if (d[0] != ZoneElement - 12)
                {
                    return;
                }
                if (isForMe(applicationId, d[0]))
                {
                    mres1.Set();
                }
            }
        }
        ~ClockProgramGetter()
        {
            if (Controller != null)
                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            if (mres1 != null)
                mres1.Dispose();
        }

        /// <summary>
        /// Checks the match again against zone and element. The RCM311 branch accepts the element
        /// whatever the zone, matching the early return in the handler.
        /// </summary>
        private bool isForMe(int zone, int element)
        {
            if (Zone == zone)
            {
                if (element == (this.ZoneElement - 12))
                {
                    return true;
                }
            }
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311
                && element == ZoneElement - 12)
            {
                return true;
            }
            return false;
        }
    }
}

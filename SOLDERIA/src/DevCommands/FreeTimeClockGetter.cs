/*
 * Reads one free-time program element by sending GetFreeTimeData and blocking until a reply whose
 * first value matches it, or until the response timeout passes. The handler given to Initialize
 * signals Run's wait handle and keeps the reply in LastResult.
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
    /// <summary>
    /// Reads one free-time program element; replies are matched by element only, not by zone.
    /// </summary>
    public class FreeTimeClockGetter : FirmwareCommand
    {
        int ZoneElement;
        public FreeTimeClockGetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }
        /// <summary>
        /// maxInterval is not read; the wait always uses ApplicationManager.ResponseTimeout.
        /// </summary>
        public virtual void Run(int zoneElement, int maxInterval)
        {
            Timeout = false;
            ZoneElement = zoneElement;

            // Reset before sending so an earlier signal cannot release this wait.
            mres1.Reset();
            Controller.GetFreeTimeData(zoneElement);
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                Timeout = true;
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }
        /// <summary>
        /// Run does not clear this, so after a timeout it still holds an earlier reply.
        /// </summary>
        public object LastResult { get; private set; }
        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // Replies that are not integer lists are ignored; element 14 is matched by a first
            // value of 2.
            List<int> d = data as List<int>;
            if (d != null)
            {
                // The reply carries the element index minus 12.
                if (d[0] == ZoneElement - 12)
                {
                    LastResult = data;
                    mres1.Set();
                }
            }
        }

        ~FreeTimeClockGetter()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            if (mres1 != null)
                mres1.Dispose();
        }
    }
}

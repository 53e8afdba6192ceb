/*
 * Reads the device's software version, which arrives as data point 2, as a float. The handler
 * takes a float payload as it is; otherwise it uses the first run of digits in the payload's text.
 * It then releases the wait and detaches itself. After a missed reply Run waits once more, then
 * calls itself with repeat lowered until repeat drops below zero, so the default of 1 allows two
 * rounds. If no reply ever arrives, Timeout is set and the previous LastResult is returned, or 0
 * if it was never set.
 */
using System;
using System.Text.RegularExpressions;
using SOLDERIA.Enums;
using SOLDERIA.Devices;
using System.Threading;

namespace SOLDERIA.DevCommands
{
    public class SoftwareVersionGetter : FirmwareCommand
    {
        public float LastResult;

        /// <summary>
        /// Leaves Controller and the wait event unset; Run throws ApplicationException while
        /// Controller is null.
        /// </summary>
        public SoftwareVersionGetter()
        {
        }

        public SoftwareVersionGetter(DeviceBase devicebase)
        {
            Controller = devicebase;
            mres1 = new ManualResetEventSlim(false);
        }

        public float Run(int repeat = 1)
        {
            if (Controller == null)
            {
                throw new ApplicationException("No controller");
            }
            Controller.PrepairedDataEvent += Controller_PrepairedDataEvent;

            // During the modem start-up connection no request is sent and -1 is returned in place
            // of a version.
            if (ApplicationManager.Instance.DuringStartModemConnection)
                return -1f;

            Timeout = false;
            Controller.GetSoftwareVersion();
            bool answer = mres1.Wait(ApplicationManager.ResponseTimeout);
            mres1.Reset();

            if (answer)
            {
                ResetState();
                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
                return LastResult;
            }

            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
            repeat--;
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;

            if (repeat >= 0)
                return Run(repeat);

            Timeout = true;
            ResetState();
            return LastResult;
        }

        protected override void ResetState()
        {
            if (Controller != null)
                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            mres1.Dispose();
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            if (dataPointId == 2)
            {
                // For example, a text payload of 1.5 yields 1, since only the first run of digits
                // is parsed; text with no digits makes float.Parse throw.
                if (data is float)
                    LastResult = (float)data;
                else
                    LastResult = float.Parse(Regex.Match(data.ToString(), @"\d+").Value);

                mres1.Set();
                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            }
        }

        ~SoftwareVersionGetter()
        {
            ResetState();
        }
    }
}

/*
 * Asks the device whether it supports extended data point reads, reported as data point 5. The
 * handler passes the payload to DPValueHelper.SetExtSupport and copies the resulting
 * ApplicationManager.Instance.IsExtSupport value into LastResult. It then sets Done, detaches
 * itself and releases the wait. Run creates a new event, attaches the handler and sends the
 * request up to ten times, waiting twice in each missed round. It returns LastResult, which is
 * false if no reply was seen.
 */
using System;
using SOLDERIA.Enums;
using SOLDERIA.Devices;
using SOLDERIA.Helpers;
using System.Threading;

namespace SOLDERIA.DevCommands
{
    public class SupportExtendedReadDataPointGetter : FirmwareCommand
    {
        public bool LastResult;
        bool Done;

        public SupportExtendedReadDataPointGetter(DeviceBase device)
        {
            Controller = device;
        }

        public bool Run()
        {
            Timeout = false;

            ResetState();
            mres1 = new ManualResetEventSlim(false);

            if (Controller == null)
                throw new ApplicationException("No controller");

            Controller.PrepairedDataEvent += Controller_PrepairedDataEvent;

            int repeat = 10;

            do
            {
                Controller.GetSupportExtendedReadDataPoint();
                bool answer = mres1.Wait(ApplicationManager.ResponseTimeout);
                // If a reply comes during the second wait below, it sets Done, which ends the loop
                // and returns the stored result.
                mres1.Reset();

                if (answer)
                {
                    // ResetState detaches the handler and disposes the event, which is why each
                    // Run creates its own event above.
                    ResetState();
                    return LastResult;
                }

                if (!mres1.Wait(ApplicationManager.ResponseTimeout))
                {
                    if (MainWindowViewModel.Instance != null)
                        MainWindowViewModel.Instance.Repetitions++;
                }
                repeat--;
            } while (!Done && repeat > 0);

            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            ResetState();
            return LastResult;
        }

        protected override void ResetState()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            mres1?.Dispose();
        }

        ~SupportExtendedReadDataPointGetter()
        {
            ResetState();
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            if (dataPointId == 5)
            {
                Done = true;
                DPValueHelper.SetExtSupport(data);
                LastResult = ApplicationManager.Instance.IsExtSupport.Value;

                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
                mres1.Set();
            }
        }
    }
}

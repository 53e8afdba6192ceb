/*
 * Asks the controller which device type it is, with up to three attempts. Unlike the other
 * commands it does not subscribe in its constructor. Instead, Run clears the device's send queue,
 * creates a new wait event and attaches the handler, detaching it first so it is never attached
 * twice. It then queues the request and pushes it out with CommunicationManager.SendNext. The
 * handler accepts only GET_CONTROLLER_TYPE replies, casts the payload to DevicesEnum and detaches
 * itself. Run ends by detaching and disposing the event, and returns UNKNOWN if no reply was
 * understood.
 */
using System;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using System.Threading;
using System.Windows.Forms;
using SOLDERIA.Commands;
using SOLDERIA.Communication;

namespace SOLDERIA.DevCommands
{
    public class DeviceTypeGetter : FirmwareCommand
    {
        public DevicesEnum LastResult = DevicesEnum.UNKNOWN;

        public DeviceTypeGetter(DeviceBase device)
        {
            this.Controller = device;
        }

        public DevicesEnum Run()
        {
            Timeout = false;
            // Calling ResetState before the new event is created disposes the event from the
            // previous run, if there was one.
            ResetState();

            Controller.man.ClearQueue(false);

            mres1 = new ManualResetEventSlim(false);

            if (Controller == null)
                throw new ApplicationException("No controller");


            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            Controller.PrepairedDataEvent += Controller_PrepairedDataEvent;

            int repeat = 3;
            bool answer = false;

            do
            {
                Controller.GetControllerType(ApplicationManager.Instance.DeviceAdress);

                CommunicationManager.SendNext(false);
                answer = mres1.Wait(ApplicationManager.ResponseTimeout);
                repeat--;

                if (!answer && MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;

            } while (!answer && repeat > 0);

            ResetState();
            return LastResult;
        }

        protected override void ResetState()
        {
           Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            mres1?.Dispose();
        }
        ~DeviceTypeGetter()
        {
            ResetState();
        }
        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (cType == CommandTypeEnum.GET_CONTROLLER_TYPE)
            {
                try
                { 
                    // A payload that cannot be cast to DevicesEnum throws and is swallowed. The
                    // wait is then not released, so the attempt times out.
                    LastResult = (DevicesEnum)data;
                    mres1.Set();
                    Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
                }
                catch
                {
                }
            }
        }
    }
}

/*
 * Resets its event and waits up to ApplicationManager.Instance.TimeoutInterval. Run sends nothing
 * to the device, so the wait ends early only if prepared data from some other request arrives. The
 * handler breaks into an attached debugger before it releases the wait.
 */
using SOLDERIA.Devices;
using SOLDERIA.Enums;

namespace SOLDERIA.DevCommands
{
    sealed class TimeDataSetter : FirmwareCommand
    {
        public TimeDataSetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }

        public void Run(int zone, int zoneElement)
        {
            mres1.Reset();
            mres1.Wait(ApplicationManager.Instance.TimeoutInterval);
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            mres1.Set();
        }
        ~TimeDataSetter()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            if (mres1 != null)
                mres1.Dispose();
        }
    }
}

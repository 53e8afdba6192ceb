/*
 * Sends a write of an integer value to a data point. It then blocks until any reply for that data
 * point id arrives or the response timeout passes. The payload of the reply is not kept; only its
 * id is matched.
 */
using SOLDERIA.Devices;
using SOLDERIA.Enums;

namespace SOLDERIA.DevCommands
{
    public class DataPointSetter : FirmwareCommand
    {
        public int Requesttimeout = 10000;
        public DataPointSetter(DeviceBase devicebase)
        {
            Initialize(devicebase, Controller_PrepairedDataEvent);
        }
        private int requestedOID;
        public void Run(int oid, int value)
        {
            requestedOID = oid;
            LastResult = null;

            mres1.Reset();
            Controller.SetDataPoint(oid, value, 0);
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (dataPointId == requestedOID)
            {
                mres1.Set();
            }
        }
        public object LastResult { get; private set; }
    }
}

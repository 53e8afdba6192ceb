/*
 * Writes an integer value to a data point and waits for a reply carrying the same data point id;
 * the content of that reply is not inspected. If no reply arrives within the response timeout, the
 * only visible effect is a higher repetition counter on the main view model.
 */
using SOLDERIA.Enums;
using SOLDERIA.Devices;

namespace SOLDERIA.DevCommands {
    public class DPByIDSetter : FirmwareCommand
    {
        public int Requesttimeout = 10000;
        public DPByIDSetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }
        private int requestedOID;

        public void Run(int oid, int val)
        {
            requestedOID = oid;
            mres1.Reset();
            Controller.SetDataPoint(oid, val, 0);
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }
        ~DPByIDSetter()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            mres1?.Dispose();
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (dataPointId == requestedOID)
            { 
                mres1.Set();
            }
        }
    }
}

/*
 * Writes or clears a holiday date range record for a zone and waits for a reply. The record id is
 * shifted by 6 before sending, and years go out as offsets from 2000, so a year of 2000 + n is
 * sent as n. The handler releases the wait on any prepared data from the device, whatever its
 * command type or zone. RunAsCopy takes years already in offset form and adds 2000 back, so Run's
 * subtraction leaves them unchanged.
 */
using SOLDERIA.Enums;
using SOLDERIA.Devices;
using System.Windows.Forms;

namespace SOLDERIA.DevCommands
{
    public class HTimeSetter : FirmwareCommand
    {
        int RecordID { get; set; }
        int Zone { get; set; }

        public HTimeSetter(DeviceBase dbase)
        {
            Initialize(dbase, catcher);
        }

        public void Run(int timeout, int recordID, int startyear, int startmonth, int startday, int endyear, int endmonth, int endday, int zone)
        {
            Zone = zone;

            mres1.Reset();
            Controller.SetHTime(recordID + 6,
                startyear - 2000,
                startmonth,
                startday,
                endyear - 2000,
                endmonth,
                endday, zone);

            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        internal void RunAsCopy(int interval, int recordID, int startyear, int startmonth, int startday, int endyear, int endmonth, int endday, int destZone)
        {
            Run(interval, recordID, startyear + 2000, startmonth, startday, endyear + 2000, endmonth, endday, destZone);
        }

        public void Clear(int timeout, int recordID, int zone)
        {
            Zone = zone;

            mres1.Reset();
            // Clear sends 255 in all six date fields instead of a range, using the same record
            // shift of 6.
            Controller.SetHTime(recordID + 6,
                255,
                255,
                255,
                255,
                255,
                255, zone);

            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        void catcher(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            mres1.Set();
        }

        ~HTimeSetter()
        {
            Controller.PrepairedDataEvent -= catcher;
        }
    }
}

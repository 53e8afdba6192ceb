/*
 * Requests one holiday record for a zone and blocks until the matching reply arrives or the
 * response timeout passes. The request uses the record id plus 6. The handler accepts only
 * GET_HDAY replies whose application id equals the zone. It compares the reply's first list entry
 * with RecordID exactly as Run received it. The payload itself is not stored by this class.
 */
using System.Collections.Generic;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using System.Windows.Forms;

namespace SOLDERIA.DevCommands
{
    public class HolidayProgramElementGetter : FirmwareCommand
    {
        int RecordID { get; set; }
        int Zone { get; set; }

        public HolidayProgramElementGetter(DeviceBase dbase)
        {
            Initialize(dbase, catcher);
        }
        public void Run(int recordID, int zone, int timeout)
        {
            RecordID = recordID;
            Zone = zone;

            mres1.Reset();
            Controller.GetHoliday(recordID + 6, zone);
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }

        void catcher (CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (cType != CommandTypeEnum.GET_HDAY)
            {
                return;
            }
            if (applicationId == Zone)
            {
                List<int> d = data as List<int>;
                if (d == null)
                {
                    return;
                }
                if (d[0] == RecordID)
                {
                    mres1.Set();
                }
            }
        }

        ~HolidayProgramElementGetter()
        {
            Controller.PrepairedDataEvent -= catcher;
        }
    }
}

/*
 * Keeps the values behind a weekly time program window for three programs, each made of seven day
 * records with three on/off periods. The three programs are the SZ1x fields sent by UploadZone,
 * the SZ2x fields sent by UploadDHW, and the ff fields sent by UploadFreeTimeZone. An upload first
 * compacts every day in place through ValidZoneElement and MoveToEmpty, then flags bad periods
 * with ValidOrderZoneElement, turns the fields into TimeResponseModel records with
 * GetTRMFromTimeData, and passes them to the shared ClockBlock on a worker thread. Downloads
 * attach one of three PrepairedDataEvent handlers while a ClockBlock request runs, and the
 * handlers write GET_HTIME day lists, or RDO244 data points via AssignRDO244ValueToWindow, back
 * into the bound properties. Each operation that attaches a handler detaches it after the block
 * call, ClearEvents detaches all three, and IsBusy is false while those six transfers run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SOLDERIA.BlockComm;
using SOLDERIA.Devices;
using SOLDERIA.Models;
using SOLDERIA.Enums;
using System.Windows;
using SOLDERIA.Converters;
using SOLDERIA.Base;

namespace SOLDERIA.WindowsModels
{
    /// <summary>
    /// View model behind the weekly clock program window. Each day holds three on/off periods
    /// stored as six ints. Every value is an index into Times, one step per quarter hour, for
    /// example 26 is "6:30". Periods are checked and compacted before they are sent to the device,
    /// and device replies are written back into the same fields.
    /// </summary>
    public class ClockProgramWindowModel : BaseViewModel
    {
        #region Members and Properties

        
        /// <summary>
        /// Shared command block. All upload, download, copy and clear operations for heating zones
        /// and hot water go through it.
        /// </summary>
        public ClockBlock blockCommand = new ClockBlock();
        /// <summary>
        /// Compared with the applicationId of each incoming GET_HTIME reply. Replies for other
        /// zones are ignored, except on RCM311.
        /// </summary>
        public int SELECTED_ZONE = 1;
        /// <summary>
        /// Compared with the applicationId of each reply in Device_PrepairedDataEventDHW, so only the
        /// selected hot-water program fills the SZ2x fields.
        /// </summary>
        public int SELECTED_DWH;
        public bool isRDO244 = false;
        /// <summary>
        /// Created on the first UploadNullFreeTime call and reused by every later call; it stays
        /// null until then.
        /// </summary>
        FreeTimeBlock freeTimeBlock;
        /// <summary>
        /// True while no transfer runs. Every upload and download sets it false at the start and
        /// true at the end.
        /// </summary>
        private bool isBusy = true;
        /// <summary>
        /// Set true by the zone and free-time handlers when they accept a GET_HTIME day list; the
        /// DHW handler does not change it.
        /// </summary>
        private bool IsSuccess = false;

        #region Tables and operations

        /// <summary>
        /// Seven days by six slot values, filled by the PrepareTableFor methods. Row 0 holds day
        /// record 21.
        /// </summary>
        private int[,] el = new int[7, 6];

        #endregion
        #region Times and lists
        /// <summary>
        /// The order here is the value encoding. A stored int is the position in this list, so
        /// entries must not be reordered or inserted.
        /// </summary>
        private List<string> times = new List<string>();

        #endregion

        #region ValuesOfEachComboBox
        //Zone 1

        int sZ11_1;
        /// <summary>
        /// Field names follow sZ1d_s: d is the day, stored as day record 20 + d, and s is the slot,
        /// 1..6 for on1, off1, on2, off2, on3, off3. Before any download or reset every slot is 0,
        /// which is the "0:00" entry and counts as set in isUnset.
        /// </summary>
        int sZ11_2;
        int sZ11_3;
        int sZ11_4;
        int sZ11_5;
        int sZ11_6;
        int sZ12_1;
        int sZ12_2;
        int sZ12_3;
        int sZ12_4;
        int sZ12_5;
        int sZ12_6;
        int sZ13_1;
        int sZ13_2;
        int sZ13_3;
        int sZ13_4;
        int sZ13_5;
        int sZ13_6;
        int sZ14_1;
        int sZ14_2;
        int sZ14_3;
        int sZ14_4;
        int sZ14_5;
        int sZ14_6;
        int sZ15_1;
        int sZ15_2;
        int sZ15_3;
        int sZ15_4;
        int sZ15_5;
        int sZ15_6;
        int sZ16_1;
        int sZ16_2;
        int sZ16_3;
        int sZ16_4;
        int sZ16_5;
        int sZ16_6;
        int sZ17_1;
        int sZ17_2;
        int sZ17_3;
        int sZ17_4;
        int sZ17_5;
        int sZ17_6;



        //Zone 2
        int sZ21_1;
        /// <summary>
        /// The SZ2x block uses the same day and slot layout, for the program sent by UploadDHW and
        /// filled by Device_PrepairedDataEventDHW or by RDO244 data points 400..465.
        /// </summary>
        int sZ21_2;
        int sZ21_3;
        int sZ21_4;
        int sZ21_5;
        int sZ21_6;
        int sZ22_1;
        int sZ22_2;
        int sZ22_3;
        int sZ22_4;
        int sZ22_5;
        int sZ22_6;
        int sZ23_1;
        int sZ23_2;
        int sZ23_3;
        int sZ23_4;
        int sZ23_5;
        int sZ23_6;
        int sZ24_1;
        int sZ24_2;
        int sZ24_3;
        int sZ24_4;
        int sZ24_5;
        int sZ24_6;
        int sZ25_1;
        int sZ25_2;
        int sZ25_3;
        int sZ25_4;
        int sZ25_5;
        int sZ25_6;
        int sZ26_1;
        int sZ26_2;
        int sZ26_3;
        int sZ26_4;
        int sZ26_5;
        int sZ26_6;
        int sZ27_1;
        int sZ27_2;
        int sZ27_3;
        int sZ27_4;
        int sZ27_5;
        int sZ27_6;

        //FreeTime

        int ff1_1_on;
        /// <summary>
        /// Free-time names are ffp_d_on or ffp_d_off, with p the period 1..3 and d the day 1..7.
        /// Day record 20 + d takes its six slots across the periods, for example day record 21 uses
        /// ff1_1_on, ff1_1_off, ff2_1_on, ff2_1_off, ff3_1_on, ff3_1_off.
        /// </summary>
        int ff1_1_off;
        int ff1_2_on;
        int ff1_2_off;
        int ff1_3_on;
        int ff1_3_off;
        int ff1_4_on;
        int ff1_4_off;
        int ff1_5_on;
        int ff1_5_off;
        int ff1_6_on;
        int ff1_6_off;
        int ff1_7_on;
        int ff1_7_off;

        /// <summary>
        /// Second periods. MoveToEmpty can copy a day's ff2 values into ff1 and refill ff2 from ff3
        /// when an earlier period is empty on both ends.
        /// </summary>
        int ff2_1_on;
        int ff2_1_off;
        int ff2_2_on;
        int ff2_2_off;
        int ff2_3_on;
        int ff2_3_off;
        int ff2_4_on;
        int ff2_4_off;
        int ff2_5_on;
        int ff2_5_off;
        int ff2_6_on;
        int ff2_6_off;
        int ff2_7_on;
        int ff2_7_off;

        /// <summary>
        /// Third periods. After a move, MoveToEmpty leaves 255 in the on field and 127 in the off
        /// field here, and the window holds those values until a reply or reset replaces them.
        /// </summary>
        int ff3_1_on;
        int ff3_1_off;
        int ff3_2_on;
        int ff3_2_off;
        int ff3_3_on;
        int ff3_3_off;
        int ff3_4_on;
        int ff3_4_off;
        int ff3_5_on;
        int ff3_5_off;
        int ff3_6_on;
        int ff3_6_off;
        int ff3_7_on;
        int ff3_7_off;


        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Builds the 98-entry time list and, for RDO244 only, prepares blockCommand's output list.
        /// No device handler is attached here; each upload or download attaches its own and removes
        /// it again.
        /// </summary>
        public ClockProgramWindowModel()
        {
            // FillTimes adds to the list created by the field initializer through the getter, so
            // no PropertyChanged is raised for Times.
            FillTimes();
            // RDO244 needs its output list prepared once, before any block command is sent.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                ClockBlock.PrepareOutputListForRDO244(blockCommand.outputs, 1);
            }
        }

        #endregion


        #region ZoneCommands

        /// <summary>
        /// Builds 98 entries. Index 0..95 are the quarter hours from 0:00 to 23:45, index 96 is
        /// "24:00" and index 97 is the dash. Resetting a field to 97 shows the dash and counts as
        /// unset in isUnset.
        /// </summary>
        private void FillTimes()
        {
            // Each entry's index is hours * 4 + quarter, so this first line is index 0 and every
            // hour below starts four entries after the one before.
            Times.Add("0:00");
            Times.Add("0:15");
            Times.Add("0:30");
            Times.Add("0:45");

            Times.Add("1:00");
            Times.Add("1:15");
            Times.Add("1:30");
            Times.Add("1:45");

            Times.Add("2:00");
            Times.Add("2:15");
            Times.Add("2:30");
            Times.Add("2:45");

            Times.Add("3:00");
            Times.Add("3:15");
            Times.Add("3:30");
            Times.Add("3:45");

            Times.Add("4:00");
            Times.Add("4:15");
            Times.Add("4:30");
            Times.Add("4:45");

            Times.Add("5:00");
            Times.Add("5:15");
            Times.Add("5:30");
            Times.Add("5:45");

            // Index 24, six hours times four. "6:30" two lines below is index 26, the value the
            // class summary uses as its example.
            Times.Add("6:00");
            Times.Add("6:15");
            Times.Add("6:30");
            Times.Add("6:45");

            Times.Add("7:00");
            Times.Add("7:15");
            Times.Add("7:30");
            Times.Add("7:45");

            Times.Add("8:00");
            Times.Add("8:15");
            Times.Add("8:30");
            Times.Add("8:45");

            Times.Add("9:00");
            Times.Add("9:15");
            Times.Add("9:30");
            Times.Add("9:45");

            Times.Add("10:00");
            Times.Add("10:15");
            Times.Add("10:30");
            Times.Add("10:45");

            Times.Add("11:00");
            Times.Add("11:15");
            Times.Add("11:30");
            Times.Add("11:45");

            // Index 48 is noon; an on value of 48 with an off value of 52 describes a period from
            // 12:00 to 13:00.
            Times.Add("12:00");
            Times.Add("12:15");
            Times.Add("12:30");
            Times.Add("12:45");

            Times.Add("13:00");
            Times.Add("13:15");
            Times.Add("13:30");
            Times.Add("13:45");

            Times.Add("14:00");
            Times.Add("14:15");
            Times.Add("14:30");
            Times.Add("14:45");

            Times.Add("15:00");
            Times.Add("15:15");
            Times.Add("15:30");
            Times.Add("15:45");

            Times.Add("16:00");
            Times.Add("16:15");
            Times.Add("16:30");
            Times.Add("16:45");

            Times.Add("17:00");
            Times.Add("17:15");
            Times.Add("17:30");
            Times.Add("17:45");

            Times.Add("18:00");
            Times.Add("18:15");
            Times.Add("18:30");
            Times.Add("18:45");

            Times.Add("19:00");
            Times.Add("19:15");
            Times.Add("19:30");
            Times.Add("19:45");

            Times.Add("20:00");
            Times.Add("20:15");
            Times.Add("20:30");
            Times.Add("20:45");

            Times.Add("21:00");
            Times.Add("21:15");
            Times.Add("21:30");
            Times.Add("21:45");

            Times.Add("22:00");
            Times.Add("22:15");
            Times.Add("22:30");
            Times.Add("22:45");

            // Index 92; "23:45" three lines below is 95, the last quarter hour before the "24:00"
            // entry at 96.
            Times.Add("23:00");
            Times.Add("23:15");
            Times.Add("23:30");
            Times.Add("23:45");

            //MIDNIGHT
            Times.Add("24:00");


            //RESET 97
            Times.Add("   –");
        }

        /// <summary>
        /// Compacts and checks the zone's seven days, then sends them. The compacted values are
        /// written back into the bound fields, so the window shows the reordered periods after
        /// upload.
        /// </summary>
        public async Task UploadZone(int zone)
        {
            // False here disables the window's busy-bound controls until the send finishes.
            IsBusy = false;
            // ValidZone must run before ValidOrderZone. It moves periods forward through ref
            // fields and creates one correction record per day. ValidOrderZone then reads the
            // already-moved fields and looks those records up by Recordnum.
            var excepts = ValidZone();
            ValidOrderZone(excepts);
            // RCM311 is addressed one lower than the number passed in, for example zone 1 is sent
            // as 0. The same shifted number also goes into every record's applicationId below.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                zone -= 1;
            }
            // One record per day record 21 to 27, added in day order. Each record carries the zone
            // number, already shifted for RCM311, as its applicationId.
            List<TimeResponseModel> elements = new List<TimeResponseModel>();

            // The fields are read after ValidZone has written the compacted values. For example, a
            // day entered as 97/97, 40/60, 97/97 is sent as 40, 60, 255, 127, 255, 127.
            elements.Add(GetTRMFromTimeData(zone, 21, sZ11_1, sZ11_2, sZ11_3, sZ11_4, sZ11_5, sZ11_6));
            elements.Add(GetTRMFromTimeData(zone, 22, sZ12_1, sZ12_2, sZ12_3, sZ12_4, sZ12_5, sZ12_6));
            elements.Add(GetTRMFromTimeData(zone, 23, sZ13_1, sZ13_2, sZ13_3, sZ13_4, sZ13_5, sZ13_6));
            elements.Add(GetTRMFromTimeData(zone, 24, sZ14_1, sZ14_2, sZ14_3, sZ14_4, sZ14_5, sZ14_6));
            elements.Add(GetTRMFromTimeData(zone, 25, sZ15_1, sZ15_2, sZ15_3, sZ15_4, sZ15_5, sZ15_6));
            elements.Add(GetTRMFromTimeData(zone, 26, sZ16_1, sZ16_2, sZ16_3, sZ16_4, sZ16_5, sZ16_6));
            elements.Add(GetTRMFromTimeData(zone, 27, sZ17_1, sZ17_2, sZ17_3, sZ17_4, sZ17_5, sZ17_6));

            // Removing before adding keeps the handler attached once, even if an earlier operation
            // left it subscribed.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            // SetZone runs off the UI thread so the window stays responsive during the block
            // transfer.
            await Task.Run(() => {
            // excepts holds the period flags computed by ValidZone and ValidOrderZone, one record
            // per day, and SetZone receives them together with the day records.
            blockCommand.SetZone(zone, elements, excepts);
            // Keeps the handler subscribed for two more seconds after SetZone returns. Replies
            // still arriving in that window reach the fields.
            System.Threading.Thread.Sleep(2000);
            });
            // Detached afterwards so replies to later operations do not write into these fields.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            // If SetZone throws, await rethrows before this point, so IsBusy stays false and the
            // handler stays attached until ClearEvents or a later operation removes it.
            IsBusy = true;


        }

        /// <summary>
        /// Sets correction flags for one day. The values arrive by copy, so this only changes the
        /// flags in ex, never the fields.
        /// </summary>
        private void ValidOrderZoneElement(List<TimeResponseSendModel> ex, int recordnum, int val1, int val2, int val3, int val4, int val5, int val6)
        {
            // Arguments go off first, then on. The half-set test in SetInvalid is symmetric, so
            // the order does not change the result.
            SetInvalid(ex, val2, val1, recordnum, 1);
            SetInvalid(ex, val4, val3, recordnum, 2);
            SetInvalid(ex, val6, val5, recordnum, 3);

            // If the periods are out of time order, all three are flagged, whatever was decided
            // above.
            if (!checkifFlowIsOK(val1, val2, val3, val4, val5, val6))
            {
                // Example: 20/30, 25/40, 97/97 fails because off1 30 is greater than on2 25. All
                // three flags are set here, and the SetToForceClear call for the empty third
                // period clears its flag again below.
                SetToClear(recordnum, ex);
            }
            // Runs last so that a fully empty period is never flagged, even after SetToClear
            // flagged every period.
            SetToForceClear(ex, val2, val1, recordnum, 1);
            SetToForceClear(ex, val4, val3, recordnum, 2);
            SetToForceClear(ex, val6, val5, recordnum, 3);
        }

        /// <summary>
        /// Day records 21..27 must match the Recordnum values created by ValidZone, otherwise Find
        /// returns null in the Set methods.
        /// </summary>
        private void ValidOrderZone(List<TimeResponseSendModel> ex)
        {
            // Values are passed, not refs. By now the fields already hold what ValidZone
            // compacted, and this pass only changes flags in ex.
            ValidOrderZoneElement(ex, 21, sZ11_1, sZ11_2, sZ11_3, sZ11_4, sZ11_5, sZ11_6);
            ValidOrderZoneElement(ex, 22, sZ12_1, sZ12_2, sZ12_3, sZ12_4, sZ12_5, sZ12_6);
            ValidOrderZoneElement(ex, 23, sZ13_1, sZ13_2, sZ13_3, sZ13_4, sZ13_5, sZ13_6);
            ValidOrderZoneElement(ex, 24, sZ14_1, sZ14_2, sZ14_3, sZ14_4, sZ14_5, sZ14_6);
            ValidOrderZoneElement(ex, 25, sZ15_1, sZ15_2, sZ15_3, sZ15_4, sZ15_5, sZ15_6);
            ValidOrderZoneElement(ex, 26, sZ16_1, sZ16_2, sZ16_3, sZ16_4, sZ16_5, sZ16_6);
            ValidOrderZoneElement(ex, 27, sZ17_1, sZ17_2, sZ17_3, sZ17_4, sZ17_5, sZ17_6);
        }

        /// <summary>
        /// Moves set periods towards the front so empty periods are only at the end. Emptied slots
        /// get 255 for on and 127 for off. Returns true if anything moved.
        /// </summary>
        private bool MoveToEmpty(ref int val1, ref int val2, ref int val3, ref int val4, ref int val5, ref int val6)
        {
            bool moved_to_3 = false;
            bool moved = false;

            // A period counts as empty only if both its on and off values are unset. Half-set
            // periods stay where they are.
            if (isUnset(val1) && isUnset(val2))
            {
                // Example: 97/97, 40/60, 70/80 becomes 40/60, 70/80, 255/127. The second step
                // below then finds period 2 set and does nothing.
                if (!isUnset(val3) && !isUnset(val4))
                {
                    // Period 3 moves into period 2 whether it is set or not. An empty period 3
                    // such as 97/97 lands in slots 3 and 4 unchanged and stays unset.
                    val1 = val3;
                    val2 = val4;
                    val3 = val5;
                    val4 = val6;
                    // These markers are written back through ref into the bound fields, and
                    // isUnset treats 255 and 127 as empty on later passes.
                    val5 = 255;
                    val6 = 127;

                    moved = true;
                }
                else if (isUnset(val3) && isUnset(val4) && !isUnset(val5) && !isUnset(val6))
                {
                    val1 = val5;
                    val2 = val6;
                    val3 = 255;
                    val4 = 127;
                    val5 = 255;
                    val6 = 127;

                    // Stops the second step below from moving period 3 again. Here it has already
                    // moved into period 1, and slots 5/6 now hold unset markers.
                    moved_to_3 = true;
                    moved = true;
                }
            }

            // Also covers the case where period 1 was set and period 2 is empty.
            if (isUnset(val3) && isUnset(val4))
            {
                if (!moved_to_3 && !isUnset(val5) && !isUnset(val6))
                {
                    // Example: 40/60, 97/97, 70/80 becomes 40/60, 70/80, 255/127. A half-set
                    // period such as 97/60 is never moved and never overwritten.
                    val3 = val5;
                    val4 = val6;
                    val5 = 255;
                    val6 = 127;

                    moved = true;
                }
            }

            // ValidZoneElement uses true to drop all three flags that CreateCorrectionElement set
            // for the day.
            return moved;
        }

        /// <summary>
        /// Flags a period whose on time is not before its off time, for example on 40 ("10:00") and
        /// off 40, or on 50 and off 30. A period with an unset off value is never flagged here.
        /// </summary>
        private TimeResponseSendModel CreateCorrectionElement(int recordnum, ref int val1, ref int val2, ref int val3, ref int val4, ref int val5, ref int val6)
        {
            TimeResponseSendModel e = new TimeResponseSendModel();
            // Recordnum is the key that SetInvalid, SetToClear and SetToForceClear later use with
            // Find, so it must match the numbers 21..27 that the ValidOrder methods pass.
            e.Recordnum = recordnum;
            // Only the off value is tested for unset. An unset on with a set off, such as on 97
            // and off 40, compares 97 >= 40 and is flagged.
            if (!isUnset(val2))
            {
                if (val1 >= val2)
                {
                    e.firstonoff = true;
                }
            }
            if (!isUnset(val4))
            {
                if (val3 >= val4)
                {
                    e.secondonoff = true;
                }
            }
            if (!isUnset(val6))
            {
                if (val5 >= val6)
                {
                    e.thirdonoff = true;
                }
            }
            // The ref parameters are only read here; no field is written.
            return e;
        }

        /// <summary>
        /// Builds exactly one correction record per day, Recordnum 21..27, and compacts each day's
        /// fields in place through ref.
        /// </summary>
        private List<TimeResponseSendModel> ValidZone()
        {
            // The list initializer calls ValidZoneElement in day order 21..27, and each call
            // rewrites its day's fields before the next one runs.
            return new List<TimeResponseSendModel>(){
            ValidZoneElement(21, ref sZ11_1, ref sZ11_2, ref sZ11_3, ref sZ11_4, ref sZ11_5, ref sZ11_6)
            ,ValidZoneElement(22, ref sZ12_1, ref sZ12_2, ref sZ12_3, ref sZ12_4, ref sZ12_5, ref sZ12_6)
            ,ValidZoneElement(23, ref sZ13_1, ref sZ13_2, ref sZ13_3, ref sZ13_4, ref sZ13_5, ref sZ13_6)
            ,ValidZoneElement(24, ref sZ14_1, ref sZ14_2, ref sZ14_3, ref sZ14_4, ref sZ14_5, ref sZ14_6)
            ,ValidZoneElement(25, ref sZ15_1, ref sZ15_2, ref sZ15_3, ref sZ15_4, ref sZ15_5, ref sZ15_6)
            ,ValidZoneElement(26, ref sZ16_1, ref sZ16_2, ref sZ16_3, ref sZ16_4, ref sZ16_5, ref sZ16_6)
            ,ValidZoneElement(27, ref sZ17_1, ref sZ17_2, ref sZ17_3, ref sZ17_4, ref sZ17_5, ref sZ17_6)
        };

        }

        /// <summary>
        /// Compacts one day, then builds its correction record. Flags are dropped when periods were
        /// moved or the device is RDO244, so only the checks in ValidOrderZoneElement can set them.
        /// </summary>
        private TimeResponseSendModel ValidZoneElement(int recordnum, ref int val1, ref int val2, ref int val3, ref int val4, ref int val5, ref int val6)
        {
            // The converter is created but not used in this method.
            IntToTimeConverter itt = new IntToTimeConverter();
            // Compaction runs first, so both the record and the fields reflect the moved periods.
            bool moved = MoveToEmpty(ref val1, ref val2, ref val3, ref val4, ref val5, ref val6);
            TimeResponseSendModel e = CreateCorrectionElement(recordnum, ref val1, ref val2, ref val3, ref val4, ref val5, ref val6);
            // Example: 97/97, 40/30, 97/97 moves 40/30 into period 1, and the flags are dropped
            // here. ValidOrderZoneElement later sets the first flag again, because checkifFlowIsOK
            // sees 40 > 30 and SetToForceClear only clears the now empty periods 2 and 3.
            if (moved||ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                e.firstonoff = false;
                e.secondonoff = false;
                e.thirdonoff = false;
            }

            // The returned record becomes one element of the list that ValidZone, ValidDHW or
            // ValidFreeTime builds.
            return e;
        }


        /// <summary>
        /// Copies a program on the device. Nothing is validated locally, and no reply handler is
        /// attached.
        /// </summary>
        public async Task UploadCopiedZone(int src, int dest)
        {
            // Same numbering shift as UploadZone, applied to both source and destination.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                src -= 1;
                dest -= 1;
            }
            await Task.Run(() =>
            {
                // Runs on a worker thread. IsBusy is not changed, so busy-bound controls stay
                // enabled during the copy.
                blockCommand.Copy(src, dest);
            });
        }

        /// <summary>
        /// Same flow as UploadZone, for the free-time program. All seven records share one fixed
        /// application id and do not depend on a zone.
        /// </summary>
        public async Task UploadFreeTimeZone()
        {
            // Cleared before validation here, whereas UploadDHW validates first and clears IsBusy
            // afterwards.
            IsBusy = false;
            // Must run before ValidOrderFT for the same reason as in UploadZone.
            var excepts = ValidFreeTime();
            // Flags go into the same excepts records, which are keyed by day records 21..27.
            ValidOrderFT(excepts);
            List<TimeResponseModel> elements = new List<TimeResponseModel>();

            // Free-time columns are taken across the period fields: ff1 is period 1, ff2 is period
            // 2, ff3 is period 3.
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 21, ff1_1_on, ff1_1_off, ff2_1_on, ff2_1_off, ff3_1_on, ff3_1_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 22, ff1_2_on, ff1_2_off, ff2_2_on, ff2_2_off, ff3_2_on, ff3_2_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 23, ff1_3_on, ff1_3_off, ff2_3_on, ff2_3_off, ff3_3_on, ff3_3_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 24, ff1_4_on, ff1_4_off, ff2_4_on, ff2_4_off, ff3_4_on, ff3_4_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 25, ff1_5_on, ff1_5_off, ff2_5_on, ff2_5_off, ff3_5_on, ff3_5_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 26, ff1_6_on, ff1_6_off, ff2_6_on, ff2_6_off, ff3_6_on, ff3_6_off));
            elements.Add(GetTRMFromTimeData(Commands.CommandManagerBase.FreeTimeAppId, 27, ff1_7_on, ff1_7_off, ff2_7_on, ff2_7_off, ff3_7_on, ff3_7_off));

            // The free-time handler has no applicationId filter, so any GET_HTIME day list that
            // arrives while it is attached is written into the ff fields.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventFree;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEventFree;
            await Task.Run(() =>
            {
                // There is no trailing delay here, so only replies raised before SetFreeTimeZone
                // returns are applied.
                blockCommand.SetFreeTimeZone(elements);
            });
            // Detached after the await, as in UploadZone, so replies to later operations no longer
            // reach the ff fields.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventFree;
            // As in UploadZone, a throw from the block call skips this line and leaves IsBusy
            // false.
            IsBusy = true;


        }

        /// <summary>
        /// Reuses the zone checks with the free-time fields, in the on1, off1, on2, off2, on3, off3
        /// order that ValidFreeTime used.
        /// </summary>
        private void ValidOrderFT(List<TimeResponseSendModel> ex)
        {
            // Values come from fields that ValidFreeTime has already compacted, so the flow check
            // sees the moved periods.
            ValidOrderZoneElement(ex, 21, ff1_1_on, ff1_1_off, ff2_1_on, ff2_1_off, ff3_1_on, ff3_1_off);
            ValidOrderZoneElement(ex, 22, ff1_2_on, ff1_2_off, ff2_2_on, ff2_2_off, ff3_2_on, ff3_2_off);
            ValidOrderZoneElement(ex, 23, ff1_3_on, ff1_3_off, ff2_3_on, ff2_3_off, ff3_3_on, ff3_3_off);
            ValidOrderZoneElement(ex, 24, ff1_4_on, ff1_4_off, ff2_4_on, ff2_4_off, ff3_4_on, ff3_4_off);
            ValidOrderZoneElement(ex, 25, ff1_5_on, ff1_5_off, ff2_5_on, ff2_5_off, ff3_5_on, ff3_5_off);
            ValidOrderZoneElement(ex, 26, ff1_6_on, ff1_6_off, ff2_6_on, ff2_6_off, ff3_6_on, ff3_6_off);
            ValidOrderZoneElement(ex, 27, ff1_7_on, ff1_7_off, ff2_7_on, ff2_7_off, ff3_7_on, ff3_7_off);
        }

        /// <summary>
        /// Compacts the ff fields day by day through ref, in the same on1..off3 order that
        /// UploadFreeTimeZone sends, and returns one correction record for each day record 21..27.
        /// </summary>
        private List<TimeResponseSendModel> ValidFreeTime()
        {
            return new List<TimeResponseSendModel>(){
            ValidZoneElement(21, ref ff1_1_on, ref ff1_1_off, ref ff2_1_on, ref ff2_1_off, ref ff3_1_on, ref ff3_1_off)
            ,ValidZoneElement(22, ref ff1_2_on, ref ff1_2_off, ref ff2_2_on, ref ff2_2_off, ref ff3_2_on, ref ff3_2_off)
            ,ValidZoneElement(23, ref ff1_3_on, ref ff1_3_off, ref ff2_3_on, ref ff2_3_off, ref ff3_3_on, ref ff3_3_off)
            ,ValidZoneElement(24, ref ff1_4_on, ref ff1_4_off, ref ff2_4_on, ref ff2_4_off, ref ff3_4_on, ref ff3_4_off)
            ,ValidZoneElement(25, ref ff1_5_on, ref ff1_5_off, ref ff2_5_on, ref ff2_5_off, ref ff3_5_on, ref ff3_5_off)
            ,ValidZoneElement(26, ref ff1_6_on, ref ff1_6_off, ref ff2_6_on, ref ff2_6_off, ref ff3_6_on, ref ff3_6_off)
            ,ValidZoneElement(27, ref ff1_7_on, ref ff1_7_off, ref ff2_7_on, ref ff2_7_off, ref ff3_7_on, ref ff3_7_off)
        };

        }

        /// <summary>
        /// Requests the zone's seven days from the device. The replies arrive through
        /// Device_PrepairedDataEvent.
        /// </summary>
        public async Task DownloadZone(int zone)
        {
            IsBusy = false;
            // The zone is shifted exactly as in UploadZone, so a download and an upload with the
            // same argument address the same program.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                zone -= 1;
            }
            // Detaching first keeps a single subscription even if an earlier call left the handler
            // attached.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            ApplicationManager.Instance.StartLoading();
            // Runs on the calling thread, unlike the other downloads. The handler is detached as
            // soon as Get returns, so only replies raised before that point are applied.
            blockCommand.Get(zone);
            // If Get throws, StopLoading, the detach and IsBusy = true are all skipped.
            ApplicationManager.Instance.StopLoading();
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            // The method contains no await, so the returned task is already complete when it
            // returns.
            IsBusy = true;

        }

        /// <summary>
        /// Requests the free-time program. The replies are applied by Device_PrepairedDataEventFree
        /// while it is subscribed.
        /// </summary>
        public async Task DownloadFreeTimeZone()
        {
            IsBusy = false;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventFree;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEventFree;
            ApplicationManager.Instance.StartLoading();
            await Task.Run(() =>
            {
                // Replies that reach Device_PrepairedDataEventFree during this worker call are
                // written into the ff fields.
                blockCommand.GetFreeTime();
            });
            // Detached before StopLoading here, the reverse of the order used in DownloadZone.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventFree;
            ApplicationManager.Instance.StopLoading();
            IsBusy = true;

        }

        /// <summary>
        /// Requests a hot-water program. The zone number is passed to the device unchanged for
        /// every device type.
        /// </summary>
        public async Task DownloadDHW(int zone)
        {
            IsBusy = false;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventDHW;
            // Device_PrepairedDataEventDHW applies only replies whose applicationId equals
            // SELECTED_DWH, and this method does not set that field from zone.
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEventDHW;
            ApplicationManager.Instance.StartLoading();
            await Task.Run(() =>
            {
                // zone goes to the same Get call as in DownloadZone, but without the RCM311 shift.
                blockCommand.Get(zone);
            });
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventDHW;
            ApplicationManager.Instance.StopLoading();
            IsBusy = true;

        }

        /// <summary>
        /// Clears the free-time program through its own block. The block is created on first use
        /// and kept for later calls.
        /// </summary>
        public async Task UploadNullFreeTime()
        {
            // The null check runs on the calling thread before the worker starts, so the block
            // exists when Clear runs.
            if (freeTimeBlock == null)
            {
                freeTimeBlock = new FreeTimeBlock();
            }
            await Task.Run(() =>
            {
                    // The argument 0 is fixed and is not shifted for any device type. No IsBusy
                    // change and no handler are involved in this clear.
                    freeTimeBlock.Clear(0);
            });
        }

        /// <summary>
        /// Clears a zone program on the device. Local fields are not reset here; the Reset methods
        /// do that.
        /// </summary>
        public async Task UploadNullZone(int zone)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                // This is the same shift as in UploadZone and DownloadZone, so on RCM311 all three
                // address the same program for a given argument.
                zone -= 1;
            }
            await Task.Run(() =>
            {
                // No handler is attached, so no reply to the clear reaches the fields;
                // ResetComboBoxes clears the window side.
                blockCommand.Clear(zone);
            });
        }


        /// <summary>
        /// Same flow as UploadZone for the hot-water fields SZ2x, without the RCM311 shift and
        /// without the trailing delay.
        /// </summary>
        public async Task UploadDHW(int zone)
        {
            // Validation writes compacted values into the SZ2x fields before IsBusy is cleared.
            var excepts = ValidDHW();
            ValidOrderDHW(excepts);
            IsBusy = false;
            List<TimeResponseModel> elements = new List<TimeResponseModel>();

            // zone is used unshifted as the applicationId on every device type, unlike in
            // UploadZone.
            elements.Add(GetTRMFromTimeData(zone, 21, sZ21_1, sZ21_2, sZ21_3, sZ21_4, sZ21_5, sZ21_6));
            elements.Add(GetTRMFromTimeData(zone, 22, sZ22_1, sZ22_2, sZ22_3, sZ22_4, sZ22_5, sZ22_6));
            elements.Add(GetTRMFromTimeData(zone, 23, sZ23_1, sZ23_2, sZ23_3, sZ23_4, sZ23_5, sZ23_6));
            elements.Add(GetTRMFromTimeData(zone, 24, sZ24_1, sZ24_2, sZ24_3, sZ24_4, sZ24_5, sZ24_6));
            elements.Add(GetTRMFromTimeData(zone, 25, sZ25_1, sZ25_2, sZ25_3, sZ25_4, sZ25_5, sZ25_6));
            elements.Add(GetTRMFromTimeData(zone, 26, sZ26_1, sZ26_2, sZ26_3, sZ26_4, sZ26_5, sZ26_6));
            elements.Add(GetTRMFromTimeData(zone, 27, sZ27_1, sZ27_2, sZ27_3, sZ27_4, sZ27_5, sZ27_6));

            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventDHW;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEventDHW;
            await Task.Run(() =>
            {
                // The handler is detached as soon as SetZone returns, because there is no sleep
                // inside this worker call.
                blockCommand.SetZone(zone, elements, excepts);
            });
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventDHW;
            IsBusy = true;


        }


        #endregion
        #region BaseCommands

        /// <summary>
        /// Every form an empty slot can take: -1 from the device, 97 from the dash entry, and
        /// 255/127 as the on/off markers from GetTRMFromTimeData and MoveToEmpty.
        /// </summary>
        private bool isUnset(int val)
        {
            // Example: 0 ("0:00") and 96 ("24:00") count as set, and so does every value from 98
            // to 126. An RDO244 value of 255 becomes 127 in AssignRDO244ValueToWindow and
            // therefore counts as unset here.
            if (val == -1 || val == 255 || val == 127 || val == 97)
            {
                return true;
            }
            return false;
        }

        #endregion


        #region Events

        /// <summary>
        /// Detaches all three reply handlers. Otherwise the device keeps calling into this model
        /// after its window is gone.
        /// </summary>
        internal void ClearEvents()
        {
            // Removing a delegate that is not attached does nothing for .NET events, so this can
            // be called after any mix of operations without error.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventDHW;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEventFree;
        }

        
        /// <summary>
        /// Bound busy flag, true when idle. The setter raises PropertyChanged on every write, even
        /// when the value does not change.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Flags a period where exactly one of on and off is set, for example on 28 with off 97.
        /// Find returns null if no record has this recordnum.
        /// </summary>
        private void SetInvalid(List<TimeResponseSendModel> ex, int el1, int el2, int recordnum, int which)
        {
            // True when exactly one of the two values is unset. Example: 28 and 97 is flagged, 28
            // and 40 is not, and 97 and 97 is not.
            if ((isUnset(el2)&&!isUnset(el1))||(!isUnset(el2)&&isUnset(el1)))
            {
                // ValidZone, ValidDHW and ValidFreeTime create records for 21..27, the same
                // numbers the ValidOrder methods pass, so Find has a match. An unmatched number
                // would make the flag write below throw NullReferenceException.
                TimeResponseSendModel e = ex.Find(x => x.Recordnum == recordnum);
                // which values 1..3 pick the period; any other value changes nothing.
                if (which == 1)
                {
                    e.firstonoff = true;
                }
                if (which == 2)
                {
                    e.secondonoff = true;
                }
                if (which == 3)
                {
                    e.thirdonoff = true;
                }
            }
        }

        /// <summary>
        /// Clears the flag of a period whose on and off are both unset, so an empty period is never
        /// sent as flagged.
        /// </summary>
        private void SetToForceClear(List<TimeResponseSendModel> ex, int el1, int el2, int recordnum, int which)
        {
            // Example: 255 and 127 left by MoveToEmpty, or 97 and 97 from a reset, clear the flag.
            // A pair such as 97 and 40 leaves the flag as it is.
            if (isUnset(el2)&&isUnset(el1))
            {
                TimeResponseSendModel e = ex.Find(x => x.Recordnum == recordnum);
                if (which == 1)
                {
                    e.firstonoff = false;
                }
                if (which == 2)
                {
                    e.secondonoff = false;
                }
                if (which == 3)
                {
                    e.thirdonoff = false;
                }
            }
        }

        /// <summary>
        /// Runs the same per-day checks on the SZ2x fields after ValidDHW has compacted them,
        /// against the records ValidDHW returned.
        /// </summary>
        private void ValidOrderDHW(List<TimeResponseSendModel> ex)
        {
            ValidOrderZoneElement(ex, 21, sZ21_1, sZ21_2, sZ21_3, sZ21_4, sZ21_5, sZ21_6);
            ValidOrderZoneElement(ex, 22, sZ22_1, sZ22_2, sZ22_3, sZ22_4, sZ22_5, sZ22_6);
            ValidOrderZoneElement(ex, 23, sZ23_1, sZ23_2, sZ23_3, sZ23_4, sZ23_5, sZ23_6);
            ValidOrderZoneElement(ex, 24, sZ24_1, sZ24_2, sZ24_3, sZ24_4, sZ24_5, sZ24_6);
            ValidOrderZoneElement(ex, 25, sZ25_1, sZ25_2, sZ25_3, sZ25_4, sZ25_5, sZ25_6);
            ValidOrderZoneElement(ex, 26, sZ26_1, sZ26_2, sZ26_3, sZ26_4, sZ26_5, sZ26_6);
            ValidOrderZoneElement(ex, 27, sZ27_1, sZ27_2, sZ27_3, sZ27_4, sZ27_5, sZ27_6);
        }

        /// <summary>
        /// Flags all three periods of a day. Used when the day's periods are out of order.
        /// </summary>
        private void SetToClear(int recordnum, List<TimeResponseSendModel> ex)
        {
            // Only sets flags. The SetToForceClear calls that follow in ValidOrderZoneElement
            // clear the flags of fully empty periods.
            TimeResponseSendModel e = ex.Find(x => x.Recordnum == recordnum);
            e.firstonoff = true;
            e.secondonoff = true;
            e.thirdonoff = true;
        }

        /// <summary>
        /// Checks that the set times of a day never go backwards: on1 &lt;= off1 &lt;= on2 &lt;=
        /// off2 &lt;= on3 &lt;= off3. An unset on2 or on3 ends the check as valid. This relies on
        /// MoveToEmpty leaving empty periods only at the end.
        /// </summary>
        private bool checkifFlowIsOK(int first, int second, int third, int fourth, int fifth, int sixth)
        {
            // Example: 24, 40, 48, 60, 97, 97 returns true at the second unset test, while 24, 40,
            // 36, 60, 97, 97 returns false at second > third.
            if (first>second)
            {
                return false;
            }
            // Unset markers enter the comparisons as numbers, so an unset off1 of 127 passes first
            // > second for any on1 up to 127.
            if (isUnset(third))
            {
                return true;
            }
            // Strict comparisons let touching periods pass, for example off1 40 followed by on2
            // 40.
            if (second > third)
            {
                return false;
            }
            if (third > fourth)
            {
                return false;
            }
            if (isUnset(fifth))
            {
                return true;
            }
            // The same check between periods 2 and 3, reached only when on3 is set.
            if (fourth > fifth)
            {
                return false;
            }
            // An unset off3 such as 127 passes whenever on3 is at most 127.
            if (fifth > sixth)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same compaction as ValidZone, applied to the SZ2x fields through ref, returning one
        /// record per day record 21..27.
        /// </summary>
        private List<TimeResponseSendModel> ValidDHW()
        {
            return new List<TimeResponseSendModel>(){
            ValidZoneElement(21, ref sZ21_1, ref sZ21_2, ref sZ21_3, ref sZ21_4, ref sZ21_5, ref sZ21_6)
            ,ValidZoneElement(22, ref sZ22_1, ref sZ22_2, ref sZ22_3, ref sZ22_4, ref sZ22_5, ref sZ22_6)
            ,ValidZoneElement(23, ref sZ23_1, ref sZ23_2, ref sZ23_3, ref sZ23_4, ref sZ23_5, ref sZ23_6)
            ,ValidZoneElement(24, ref sZ24_1, ref sZ24_2, ref sZ24_3, ref sZ24_4, ref sZ24_5, ref sZ24_6)
            ,ValidZoneElement(25, ref sZ25_1, ref sZ25_2, ref sZ25_3, ref sZ25_4, ref sZ25_5, ref sZ25_6)
            ,ValidZoneElement(26, ref sZ26_1, ref sZ26_2, ref sZ26_3, ref sZ26_4, ref sZ26_5, ref sZ26_6)
            ,ValidZoneElement(27, ref sZ27_1, ref sZ27_2, ref sZ27_3, ref sZ27_4, ref sZ27_5, ref sZ27_6)
        };
        }

        /// <summary>
        /// Builds one day record for sending. data is [day, on1, off1, on2, off2, on3, off3]. Unset
        /// values -1 and 97 become 255 for on slots and 127 for off slots. Values that are already
        /// 255 or 127 pass through unchanged.
        /// </summary>
        private TimeResponseModel GetTRMFromTimeData(int appid, int day, int a1, int a2, int a3, int a4, int a5, int a6)
        {
            // dataPointId 0 and isDisplayed true are the same for every day record built here.
            TimeResponseModel time = new TimeResponseModel()
            {
                applicationId = appid,
                dataPointId = 0,
                isDisplayed = true,
                Day = day
            };
            // Example: a1 97 becomes 255 and a2 -1 becomes 127, while 40 and a marker already at
            // 255 pass unchanged. Other negative values such as -2 are not converted.
            if (a1 == -1 || a1 == 97)
            {
                a1 = 255;
            }
            if (a2 == -1 || a2 == 97)
            {
                a2 = 127;
            }
            if (a3 == -1 || a3 == 97)
            {
                a3 = 255;
            }
            if (a4 == -1 || a4 == 97)
            {
                a4 = 127;
            }
            if (a5 == -1 || a5 == 97)
            {
                a5 = 255;
            }
            if (a6 == -1 || a6 == 97)
            {
                a6 = 127;
            }
            // data repeats the day ahead of the six slots, the same seven-item layout that the
            // reply handlers read back as res[0] to res[6].
            time.data = new List<int>() { day, a1, a2, a3, a4, a5, a6 };
            // The named on/off properties carry the same six values as data[1] to data[6].
            time.a_on = a1;
            time.a_off = a2;
            time.b_on = a3;
            time.b_off = a4;
            time.c_on = a5;
            time.c_off = a6;
            // The converter is created but not used.
            IntToTimeConverter itt = new IntToTimeConverter();
            return time;

        }
        /// <summary>
        /// Applies free-time replies. RDO244 sends single data points, other devices send one list
        /// per day.
        /// </summary>
        private void Device_PrepairedDataEventFree(Enums.CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // A DATAPOINT message does not return here; it continues to the GET_HTIME test below
            // and stops there.
            if (cType == CommandTypeEnum.DATAPOINT)
            {
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                {
                    // 400..675 is the whole RDO244 range that AssignRDO244ValueToWindow maps.
                    // Anything outside it is ignored.
                    if (dataPointId > 399 && dataPointId < 676)
                    {
                        // The mapper covers SZ2x, SZ1x and ff ids alike, so a free-time download
                        // on RDO244 can also change zone or SZ2x fields.
                        AssignRDO244ValueToWindow(dataPointId, data);
                    }
                }
            }

            // Only GET_HTIME carries a day list. ACKs and other command types stop here.
            if (cType != CommandTypeEnum.GET_HTIME)
            {
                return;
            }
            // as gives null for any other payload type, and such a reply is ignored.
            List<int> res = data as List<int>;
            if (res == null)
            {
                return;
            }
            int day;
            // Negative values become 97 so the combo box shows the dash. The last list element is
            // not touched by this loop.
            for (int i = 0; i < res.Count - 1; i++)
            {
                if (res[i] <= -1)
                {
                    // Example: -1 from the device becomes 97 and shows as the dash; a later upload
                    // turns it into 255 or 127.
                    res[i] = 97;
                }
            }
            // Set before the day is checked, so a list with an unknown day record still sets it.
            IsSuccess = true;
            // res[0] is the day record 21..27. Other values fall through the switch without
            // changing anything. A list shorter than seven elements throws on the indexers.
            day = res[0];
            // Day record 20 + d fills the properties that end in _d.
            switch (day)
            {
                case 21:
                    {
                        // res[1] to res[6] go to the on/off of periods 1, 2 and 3 for day 1, the
                        // reverse of the column mapping in UploadFreeTimeZone.
                        Ff1_1_on = res[1];
                        Ff1_1_off = res[2];
                        Ff2_1_on = res[3];
                        Ff2_1_off = res[4];
                        Ff3_1_on = res[5];
                        Ff3_1_off = res[6];
                    }
                    break;

                case 22:
                    {
                        // Each assignment goes through a setter, so the combo boxes receive
                        // PropertyChanged for every slot of the day.
                        Ff1_2_on = res[1];
                        Ff1_2_off = res[2];
                        Ff2_2_on = res[3];
                        Ff2_2_off = res[4];
                        Ff3_2_on = res[5];
                        Ff3_2_off = res[6];
                    }
                    break;

                case 23:
                    {
                        Ff1_3_on = res[1];
                        Ff1_3_off = res[2];
                        Ff2_3_on = res[3];
                        Ff2_3_off = res[4];
                        Ff3_3_on = res[5];
                        Ff3_3_off = res[6];
                    }
                    break;

                case 24:
                    {
                        Ff1_4_on = res[1];
                        Ff1_4_off = res[2];
                        Ff2_4_on = res[3];
                        Ff2_4_off = res[4];
                        Ff3_4_on = res[5];
                        Ff3_4_off = res[6];
                    }
                    break;

                case 25:
                    {
                        Ff1_5_on = res[1];
                        Ff1_5_off = res[2];
                        Ff2_5_on = res[3];
                        Ff2_5_off = res[4];
                        Ff3_5_on = res[5];
                        Ff3_5_off = res[6];
                    }
                    break;

                case 26:
                    {
                        Ff1_6_on = res[1];
                        Ff1_6_off = res[2];
                        Ff2_6_on = res[3];
                        Ff2_6_off = res[4];
                        Ff3_6_on = res[5];
                        Ff3_6_off = res[6];
                    }
                    break;

                case 27:
                    {
                        // Day record 27 fills the _7 properties, the last day.
                        Ff1_7_on = res[1];
                        Ff1_7_off = res[2];
                        Ff2_7_on = res[3];
                        Ff2_7_off = res[4];
                        Ff3_7_on = res[5];
                        Ff3_7_off = res[6];
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies zone replies to the SZ1x fields. On non-RCM311 devices only replies whose
        /// applicationId equals SELECTED_ZONE are used.
        /// </summary>
        private void Device_PrepairedDataEvent(Enums.CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // The DATAPOINT path and the GET_HTIME path are separate; a data point never reaches
            // the switch below.
            if (cType == CommandTypeEnum.DATAPOINT)
            {
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                {
                    if (dataPointId > 399 && dataPointId < 676)
                    {
                        // On RDO244, zone values arrive as data points and reach the fields
                        // without the SELECTED_ZONE check below.
                        AssignRDO244ValueToWindow(dataPointId, data);
                    }
                }
            }
            if (cType != CommandTypeEnum.GET_HTIME)
            {
                return;
            }
            // RCM311 replies are accepted for any applicationId. This matches the shifted zone
            // number that UploadZone and DownloadZone send for that device.
            if (SELECTED_ZONE == applicationId || ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                // as gives null for other payloads, and the reply is then ignored.
                List<int> res = data as List<int>;
                if (res == null)
                {
                    return;
                }
                IsSuccess = true;
                // day is read before the rewrite loop, so a negative first element stays negative
                // and matches no case.
                int day = res[0];
                // Count - 1 leaves the last element untouched, so in a seven-item list a -1 in
                // res[6] reaches the _6 property as -1. isUnset still treats that value as empty.
                for (int i = 0; i < res.Count-1; i++)
                {
                    if (res[i] <= -1)
                    {
                        res[i] = 97;
                    }
                }
                switch (day)
                {
                    case 21:
                        {
                            // Slot order on1, off1, on2, off2, on3, off3 matches the data list
                            // built by GetTRMFromTimeData.
                            SZ11_1 = res[1];
                            SZ11_2 = res[2];
                            SZ11_3 = res[3];
                            SZ11_4 = res[4];
                            SZ11_5 = res[5];
                            SZ11_6 = res[6];
                        }
                        break;

                    case 22:
                        {
                            SZ12_1 = res[1];
                            SZ12_2 = res[2];
                            SZ12_3 = res[3];
                            SZ12_4 = res[4];
                            SZ12_5 = res[5];
                            SZ12_6 = res[6];
                        }
                        break;

                    case 23:
                        {
                            SZ13_1 = res[1];
                            SZ13_2 = res[2];
                            SZ13_3 = res[3];
                            SZ13_4 = res[4];
                            SZ13_5 = res[5];
                            SZ13_6 = res[6];
                        }
                        break;

                    case 24:
                        {
                            SZ14_1 = res[1];
                            SZ14_2 = res[2];
                            SZ14_3 = res[3];
                            SZ14_4 = res[4];
                            SZ14_5 = res[5];
                            SZ14_6 = res[6];
                        }
                        break;

                    case 25:
                        {
                            SZ15_1 = res[1];
                            SZ15_2 = res[2];
                            SZ15_3 = res[3];
                            SZ15_4 = res[4];
                            SZ15_5 = res[5];
                            SZ15_6 = res[6];
                        }
                        break;

                    case 26:
                        {
                            SZ16_1 = res[1];
                            SZ16_2 = res[2];
                            SZ16_3 = res[3];
                            SZ16_4 = res[4];
                            SZ16_5 = res[5];
                            SZ16_6 = res[6];
                        }
                        break;

                    case 27:
                        {
                            // Day record 27 fills the SZ17 properties.
                            SZ17_1 = res[1];
                            SZ17_2 = res[2];
                            SZ17_3 = res[3];
                            SZ17_4 = res[4];
                            SZ17_5 = res[5];
                            SZ17_6 = res[6];
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Maps one RDO244 data point onto a window field. Each day takes a block of ten ids, and
        /// offset 0..5 is the slot. 400..465 fill hot water, 470..535 fill the zone, 610..675 fill
        /// free time. Ids between the blocks, such as 406 or 540, match nothing.
        /// </summary>
        private void AssignRDO244ValueToWindow(int dataPointId, object data)
        {
            int res = 0;
            // Convert.ToInt32 returns 0 for null and throws for values it cannot convert, such as
            // a non-numeric string.
            res = Convert.ToInt32(data);
            // Values outside 0..255 are dropped and leave the field unchanged.
            if (res > 255 || res < 0)
            {
                return;
            }
            // The top bit is removed before the value is used as a Times index, for example 154
            // becomes 26, shown as "6:30".
            if (res >= 128)
            {
                res -= 128;
            }
            // An id decodes as base + 10 * (day - 1) + offset, with base 400 for SZ2x, 470 for
            // SZ1x and 610 for ff. Example: 443 is base 400, day 5, offset 3, so it sets SZ25_4.
            if (dataPointId == 400)
            {
                // Every test below runs even after one matches, but because the ids differ at most
                // one assignment happens per call.
                SZ21_1 = res;
            }
            if (dataPointId == 401)
            {
                SZ21_2 = res;
            }
            if (dataPointId == 402)
            {
                SZ21_3 = res;
            }
            if (dataPointId == 403)
            {
                SZ21_4 = res;
            }
            if (dataPointId == 404)
            {
                SZ21_5 = res;
            }
            if (dataPointId == 405)
            {
                SZ21_6 = res;
            }
            // Ids 410..415 are day 2 of SZ2x.
            if (dataPointId == 410)
            {
                SZ22_1 = res;
            }
            if (dataPointId == 411)
            {
                SZ22_2 = res;
            }
            if (dataPointId == 412)
            {
                SZ22_3 = res;
            }
            if (dataPointId == 413)
            {
                SZ22_4 = res;
            }
            if (dataPointId == 414)
            {
                SZ22_5 = res;
            }
            if (dataPointId == 415)
            {
                SZ22_6 = res;
            }
            if (dataPointId == 420)
            {
                SZ23_1 = res;
            }
            if (dataPointId == 421)
            {
                SZ23_2 = res;
            }
            if (dataPointId == 422)
            {
                SZ23_3 = res;
            }
            if (dataPointId == 423)
            {
                SZ23_4 = res;
            }
            if (dataPointId == 424)
            {
                SZ23_5 = res;
            }
            if (dataPointId == 425)
            {
                SZ23_6 = res;
            }
            // 430 = 400 + 3 * 10 begins day 4.
            if (dataPointId == 430)
            {
                SZ24_1 = res;
            }
            if (dataPointId == 431)
            {
                SZ24_2 = res;
            }
            if (dataPointId == 432)
            {
                SZ24_3 = res;
            }
            if (dataPointId == 433)
            {
                SZ24_4 = res;
            }
            if (dataPointId == 434)
            {
                SZ24_5 = res;
            }
            if (dataPointId == 435)
            {
                SZ24_6 = res;
            }
            if (dataPointId == 440)
            {
                SZ25_1 = res;
            }
            if (dataPointId == 441)
            {
                SZ25_2 = res;
            }
            if (dataPointId == 442)
            {
                SZ25_3 = res;
            }
            if (dataPointId == 443)
            {
                SZ25_4 = res;
            }
            if (dataPointId == 444)
            {
                SZ25_5 = res;
            }
            if (dataPointId == 445)
            {
                SZ25_6 = res;
            }
            if (dataPointId == 450)
            {
                SZ26_1 = res;
            }
            if (dataPointId == 451)
            {
                SZ26_2 = res;
            }
            if (dataPointId == 452)
            {
                SZ26_3 = res;
            }
            if (dataPointId == 453)
            {
                SZ26_4 = res;
            }
            if (dataPointId == 454)
            {
                SZ26_5 = res;
            }
            if (dataPointId == 455)
            {
                SZ26_6 = res;
            }
            // Ids 460..465 close the SZ2x block with day 7.
            if (dataPointId == 460)
            {
                SZ27_1 = res;
            }
            if (dataPointId == 461)
            {
                SZ27_2 = res;
            }
            if (dataPointId == 462)
            {
                SZ27_3 = res;
            }
            if (dataPointId == 463)
            {
                SZ27_4 = res;
            }
            if (dataPointId == 464)
            {
                SZ27_5 = res;
            }
            if (dataPointId == 465)
            {
                SZ27_6 = res;
            }			
			// The SZ1x block starts at 470, five ids after the SZ2x block ends at 465.
			if (dataPointId == 470)
            {
                SZ11_1 = res;
            }
            if (dataPointId == 471)
            {
                SZ11_2 = res;
            }
            if (dataPointId == 472)
            {
                SZ11_3 = res;
            }
            if (dataPointId == 473)
            {
                SZ11_4 = res;
            }
            if (dataPointId == 474)
            {
                SZ11_5 = res;
            }
            if (dataPointId == 475)
            {
                SZ11_6 = res;
            }
            if (dataPointId == 480)
            {
                SZ12_1 = res;
            }
            if (dataPointId == 481)
            {
                SZ12_2 = res;
            }
            if (dataPointId == 482)
            {
                SZ12_3 = res;
            }
            if (dataPointId == 483)
            {
                SZ12_4 = res;
            }
            if (dataPointId == 484)
            {
                SZ12_5 = res;
            }
            if (dataPointId == 485)
            {
                SZ12_6 = res;
            }
            if (dataPointId == 490)
            {
                SZ13_1 = res;
            }
            if (dataPointId == 491)
            {
                SZ13_2 = res;
            }
            if (dataPointId == 492)
            {
                SZ13_3 = res;
            }
            if (dataPointId == 493)
            {
                SZ13_4 = res;
            }
            if (dataPointId == 494)
            {
                SZ13_5 = res;
            }
            if (dataPointId == 495)
            {
                SZ13_6 = res;
            }
            // 500 = 470 + 3 * 10 begins day 4 of SZ1x.
            if (dataPointId == 500)
            {
                SZ14_1 = res;
            }
            if (dataPointId == 501)
            {
                SZ14_2 = res;
            }
            if (dataPointId == 502)
            {
                SZ14_3 = res;
            }
            if (dataPointId == 503)
            {
                SZ14_4 = res;
            }
            if (dataPointId == 504)
            {
                SZ14_5 = res;
            }
            if (dataPointId == 505)
            {
                SZ14_6 = res;
            }
            if (dataPointId == 510)
            {
                SZ15_1 = res;
            }
            if (dataPointId == 511)
            {
                SZ15_2 = res;
            }
            if (dataPointId == 512)
            {
                SZ15_3 = res;
            }
            if (dataPointId == 513)
            {
                SZ15_4 = res;
            }
            if (dataPointId == 514)
            {
                SZ15_5 = res;
            }
            if (dataPointId == 515)
            {
                SZ15_6 = res;
            }
            if (dataPointId == 520)
            {
                SZ16_1 = res;
            }
            if (dataPointId == 521)
            {
                SZ16_2 = res;
            }
            if (dataPointId == 522)
            {
                SZ16_3 = res;
            }
            if (dataPointId == 523)
            {
                SZ16_4 = res;
            }
            if (dataPointId == 524)
            {
                SZ16_5 = res;
            }
            if (dataPointId == 525)
            {
                SZ16_6 = res;
            }
            // Ids 530..535 close the SZ1x block; ids 536 to 609 set nothing.
            if (dataPointId == 530)
            {
                SZ17_1 = res;
            }
            if (dataPointId == 531)
            {
                SZ17_2 = res;
            }
            if (dataPointId == 532)
            {
                SZ17_3 = res;
            }
            if (dataPointId == 533)
            {
                SZ17_4 = res;
            }
            if (dataPointId == 534)
            {
                SZ17_5 = res;
            }
            if (dataPointId == 535)
            {
                SZ17_6 = res;
            }
			// For ff, offsets 0..5 map to ff1 on, ff1 off, ff2 on, ff2 off, ff3 on and ff3 off of
			// that day.
			if (dataPointId == 610)
            {
                Ff1_1_on = res;
            }
            if (dataPointId == 611)
            {
                Ff1_1_off = res;
            }
            if (dataPointId == 612)
            {
                Ff2_1_on = res;
            }
            if (dataPointId == 613)
            {
                Ff2_1_off = res;
            }
            if (dataPointId == 614)
            {
                Ff3_1_on = res;
            }
            if (dataPointId == 615)
            {
                Ff3_1_off = res;
            }
            if (dataPointId == 620)
            {
                Ff1_2_on = res;
            }
            if (dataPointId == 621)
            {
                Ff1_2_off = res;
            }
            if (dataPointId == 622)
            {
                Ff2_2_on = res;
            }
            if (dataPointId == 623)
            {
                Ff2_2_off = res;
            }
            if (dataPointId == 624)
            {
                Ff3_2_on = res;
            }
            if (dataPointId == 625)
            {
                Ff3_2_off = res;
            }
            if (dataPointId == 630)
            {
                Ff1_3_on = res;
            }
            if (dataPointId == 631)
            {
                Ff1_3_off = res;
            }
            if (dataPointId == 632)
            {
                Ff2_3_on = res;
            }
            if (dataPointId == 633)
            {
                Ff2_3_off = res;
            }
            if (dataPointId == 634)
            {
                Ff3_3_on = res;
            }
            if (dataPointId == 635)
            {
                Ff3_3_off = res;
            }
            // 640 = 610 + 3 * 10 begins day 4 of the ff fields.
            if (dataPointId == 640)
            {
                Ff1_4_on = res;
            }
            if (dataPointId == 641)
            {
                Ff1_4_off = res;
            }
            if (dataPointId == 642)
            {
                Ff2_4_on = res;
            }
            if (dataPointId == 643)
            {
                Ff2_4_off = res;
            }
            if (dataPointId == 644)
            {
                Ff3_4_on = res;
            }
            if (dataPointId == 645)
            {
                Ff3_4_off = res;
            }
            if (dataPointId == 650)
            {
                Ff1_5_on = res;
            }
            if (dataPointId == 651)
            {
                Ff1_5_off = res;
            }
            if (dataPointId == 652)
            {
                Ff2_5_on = res;
            }
            if (dataPointId == 653)
            {
                Ff2_5_off = res;
            }
            if (dataPointId == 654)
            {
                Ff3_5_on = res;
            }
            if (dataPointId == 655)
            {
                Ff3_5_off = res;
            }
            if (dataPointId == 660)
            {
                Ff1_6_on = res;
            }
            if (dataPointId == 661)
            {
                Ff1_6_off = res;
            }
            if (dataPointId == 662)
            {
                Ff2_6_on = res;
            }
            if (dataPointId == 663)
            {
                Ff2_6_off = res;
            }
            if (dataPointId == 664)
            {
                Ff3_6_on = res;
            }
            if (dataPointId == 665)
            {
                Ff3_6_off = res;
            }
            // Ids 670..675 are the last day, and 675 is the highest id that the handlers' < 676
            // test lets through.
            if (dataPointId == 670)
            {
                Ff1_7_on = res;
            }
            if (dataPointId == 671)
            {
                Ff1_7_off = res;
            }
            if (dataPointId == 672)
            {
                Ff2_7_on = res;
            }
            if (dataPointId == 673)
            {
                Ff2_7_off = res;
            }
            if (dataPointId == 674)
            {
                Ff3_7_on = res;
            }
            if (dataPointId == 675)
            {
                Ff3_7_off = res;
            }
        }

        /// <summary>
        /// Sets every hot-water slot to 97, the dash entry, which isUnset treats as empty. The next
        /// upload sends these slots as 255/127.
        /// </summary>
        public void ResetDHWComboBoxes()
        {
            // Each assignment goes through the property setter, so the bound combo boxes switch to
            // the dash at once.
            this.SZ21_1 = 97;
            this.SZ21_2 = 97;
            this.SZ21_3 = 97;
            this.SZ21_4 = 97;
            this.SZ21_5 = 97;
            this.SZ21_6 = 97;
            this.SZ22_1 = 97;
            this.SZ22_2 = 97;
            this.SZ22_3 = 97;
            this.SZ22_4 = 97;
            this.SZ22_5 = 97;
            this.SZ22_6 = 97;
            this.SZ23_1 = 97;
            this.SZ23_2 = 97;
            this.SZ23_3 = 97;
            this.SZ23_4 = 97;
            this.SZ23_5 = 97;
            this.SZ23_6 = 97;
            this.SZ24_1 = 97;
            this.SZ24_2 = 97;
            this.SZ24_3 = 97;
            this.SZ24_4 = 97;
            this.SZ24_5 = 97;
            this.SZ24_6 = 97;
            this.SZ25_1 = 97;
            this.SZ25_2 = 97;
            this.SZ25_3 = 97;
            this.SZ25_4 = 97;
            this.SZ25_5 = 97;
            this.SZ25_6 = 97;
            this.SZ26_1 = 97;
            this.SZ26_2 = 97;
            this.SZ26_3 = 97;
            this.SZ26_4 = 97;
            this.SZ26_5 = 97;
            this.SZ26_6 = 97;
            this.SZ27_1 = 97;
            this.SZ27_2 = 97;
            this.SZ27_3 = 97;
            this.SZ27_4 = 97;
            this.SZ27_5 = 97;
            this.SZ27_6 = 97;
        }

        /// <summary>
        /// Same as ResetDHWComboBoxes, for the zone fields.
        /// </summary>
        public void ResetComboBoxes()
        {
            // After this reset, a ValidZone pass finds every period empty, moves nothing, sets no
            // flags and sends only 255/127 markers.
            this.SZ11_1 = 97;
            this.SZ11_2 = 97;
            this.SZ11_3 = 97;
            this.SZ11_4 = 97;
            this.SZ11_5 = 97;
            this.SZ11_6 = 97;
            this.SZ12_1 = 97;
            this.SZ12_2 = 97;
            this.SZ12_3 = 97;
            this.SZ12_4 = 97;
            this.SZ12_5 = 97;
            this.SZ12_6 = 97;
            this.SZ13_1 = 97;
            this.SZ13_2 = 97;
            this.SZ13_3 = 97;
            this.SZ13_4 = 97;
            this.SZ13_5 = 97;
            this.SZ13_6 = 97;
            this.SZ14_1 = 97;
            this.SZ14_2 = 97;
            this.SZ14_3 = 97;
            this.SZ14_4 = 97;
            this.SZ14_5 = 97;
            this.SZ14_6 = 97;
            this.SZ15_1 = 97;
            this.SZ15_2 = 97;
            this.SZ15_3 = 97;
            this.SZ15_4 = 97;
            this.SZ15_5 = 97;
            this.SZ15_6 = 97;
            this.SZ16_1 = 97;
            this.SZ16_2 = 97;
            this.SZ16_3 = 97;
            this.SZ16_4 = 97;
            this.SZ16_5 = 97;
            this.SZ16_6 = 97;
            this.SZ17_1 = 97;
            this.SZ17_2 = 97;
            this.SZ17_3 = 97;
            this.SZ17_4 = 97;
            this.SZ17_5 = 97;
            this.SZ17_6 = 97;
        }

        /// <summary>
        /// Same as ResetDHWComboBoxes, for the free-time fields.
        /// </summary>
        public void ResetFreeTimeComboBoxes()
        {
            // Goes through the Ff setters, so the free-time combo boxes show the dash.
            this.Ff1_1_on = 97;
            this.Ff1_1_off = 97;
            this.Ff2_1_on = 97;
            this.Ff2_1_off = 97;
            this.Ff3_1_on = 97;
            this.Ff3_1_off = 97;
            this.Ff1_2_on = 97;
            this.Ff1_2_off = 97;
            this.Ff2_2_on = 97;
            this.Ff2_2_off = 97;
            this.Ff3_2_on = 97;
            this.Ff3_2_off = 97;
            this.Ff1_3_on = 97;
            this.Ff1_3_off = 97;
            this.Ff2_3_on = 97;
            this.Ff2_3_off = 97;
            this.Ff3_3_on = 97;
            this.Ff3_3_off = 97;
            this.Ff1_4_on = 97;
            this.Ff1_4_off = 97;
            this.Ff2_4_on = 97;
            this.Ff2_4_off = 97;
            this.Ff3_4_on = 97;
            this.Ff3_4_off = 97;
            this.Ff1_5_on = 97;
            this.Ff1_5_off = 97;
            this.Ff2_5_on = 97;
            this.Ff2_5_off = 97;
            this.Ff3_5_on = 97;
            this.Ff3_5_off = 97;
            this.Ff1_6_on = 97;
            this.Ff1_6_off = 97;
            this.Ff2_6_on = 97;
            this.Ff2_6_off = 97;
            this.Ff3_6_on = 97;
            this.Ff3_6_off = 97;
            this.Ff1_7_on = 97;
            this.Ff1_7_off = 97;
            this.Ff2_7_on = 97;
            this.Ff2_7_off = 97;
            this.Ff3_7_on = 97;
            this.Ff3_7_off = 97;
        }

        /// <summary>
        /// Applies hot-water replies to the SZ2x fields. Only replies whose applicationId equals
        /// SELECTED_DWH are used, for every device type.
        /// </summary>
        private void Device_PrepairedDataEventDHW(Enums.CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (cType == CommandTypeEnum.DATAPOINT)
            {
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                {
                    if (dataPointId > 399 && dataPointId < 676)
                    {
                        AssignRDO244ValueToWindow(dataPointId, data);
                    }
                }
            }

            if (cType != CommandTypeEnum.GET_HTIME)
            {
                return;
            }
            // Unlike Device_PrepairedDataEvent there is no RCM311 exception here, so replies for
            // other applicationIds are dropped on every device.
            if (SELECTED_DWH == applicationId)
            {
                List<int> res = data as List<int>;
                if (res == null)
                {
                    return;
                }
                // This is the same rewrite as in the other handlers, and the last element keeps
                // its value.
                for (int i = 0; i < res.Count - 1; i++)
                {
                    if (res[i] <= -1)
                    {
                        res[i] = 97;
                    }
                }
                int day;
                // day is read after the rewrite here, so a first element of -1 becomes 97 and
                // still matches no case.
                day = res[0];
                switch (day)
                {
                    case 21:
                        {
                            // res[1] to res[6] fill the six SZ21 slots of day record 21 in sending
                            // order.
                            SZ21_1 = res[1];
                            SZ21_2 = res[2];
                            SZ21_3 = res[3];
                            SZ21_4 = res[4];
                            SZ21_5 = res[5];
                            SZ21_6 = res[6];
                        }
                        break;

                    case 22:
                        {
                            SZ22_1 = res[1];
                            SZ22_2 = res[2];
                            SZ22_3 = res[3];
                            SZ22_4 = res[4];
                            SZ22_5 = res[5];
                            SZ22_6 = res[6];
                        }
                        break;

                    case 23:
                        {
                            SZ23_1 = res[1];
                            SZ23_2 = res[2];
                            SZ23_3 = res[3];
                            SZ23_4 = res[4];
                            SZ23_5 = res[5];
                            SZ23_6 = res[6];
                        }
                        break;

                    case 24:
                        {
                            SZ24_1 = res[1];
                            SZ24_2 = res[2];
                            SZ24_3 = res[3];
                            SZ24_4 = res[4];
                            SZ24_5 = res[5];
                            SZ24_6 = res[6];
                        }
                        break;

                    case 25:
                        {
                            SZ25_1 = res[1];
                            SZ25_2 = res[2];
                            SZ25_3 = res[3];
                            SZ25_4 = res[4];
                            SZ25_5 = res[5];
                            SZ25_6 = res[6];
                        }
                        break;

                    case 26:
                        {
                            SZ26_1 = res[1];
                            SZ26_2 = res[2];
                            SZ26_3 = res[3];
                            SZ26_4 = res[4];
                            SZ26_5 = res[5];
                            SZ26_6 = res[6];
                        }
                        break;

                    case 27:
                        {
                            SZ27_1 = res[1];
                            SZ27_2 = res[2];
                            SZ27_3 = res[3];
                            SZ27_4 = res[4];
                            SZ27_5 = res[5];
                            SZ27_6 = res[6];
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies the zone fields into el, one row per day and the six slots in sending order.
        /// </summary>
        private void PrepareTableForZones()
        {
            // Every call writes all 42 cells of el, so its contents come from whichever Prepare
            // method ran last.
            el[0, 0] = sZ11_1;
            el[0, 1] = sZ11_2;
            el[0, 2] = sZ11_3;
            el[0, 3] = sZ11_4;
            el[0, 4] = sZ11_5;
            el[0, 5] = sZ11_6;

            // Row 1 holds day record 22.
            el[1, 0] = sZ12_1;
            el[1, 1] = sZ12_2;
            el[1, 2] = sZ12_3;
            el[1, 3] = sZ12_4;
            el[1, 4] = sZ12_5;
            el[1, 5] = sZ11_6;

            el[2, 0] = sZ13_1;
            el[2, 1] = sZ13_2;
            el[2, 2] = sZ13_3;
            el[2, 3] = sZ13_4;
            el[2, 4] = sZ13_5;
            el[2, 5] = sZ13_6;

            el[3, 0] = sZ14_1;
            el[3, 1] = sZ14_2;
            el[3, 2] = sZ14_3;
            el[3, 3] = sZ14_4;
            el[3, 4] = sZ14_5;
            el[3, 5] = sZ14_6;

            el[4, 0] = sZ15_1;
            el[4, 1] = sZ15_2;
            el[4, 2] = sZ15_3;
            el[4, 3] = sZ15_4;
            el[4, 4] = sZ15_5;
            el[4, 5] = sZ15_6;

            el[5, 0] = sZ16_1;
            el[5, 1] = sZ16_2;
            el[5, 2] = sZ16_3;
            el[5, 3] = sZ16_4;
            el[5, 4] = sZ16_5;
            el[5, 5] = sZ16_6;

            // Row 6 holds day record 27.
            el[6, 0] = sZ17_1;
            el[6, 1] = sZ17_2;
            el[6, 2] = sZ17_3;
            el[6, 3] = sZ17_4;
            el[6, 4] = sZ17_5;
            el[6, 5] = sZ17_6;
        }

        /// <summary>
        /// Fills el from the SZ2x fields, one row per day with the six slots in sending order.
        /// </summary>
        private void PrepareTableForDHW()
        {
            el[0, 0] = sZ21_1;
            el[0, 1] = sZ21_2;
            el[0, 2] = sZ21_3;
            el[0, 3] = sZ21_4;
            el[0, 4] = sZ21_5;
            el[0, 5] = sZ21_6;

            el[1, 0] = sZ22_1;
            el[1, 1] = sZ22_2;
            el[1, 2] = sZ22_3;
            el[1, 3] = sZ22_4;
            el[1, 4] = sZ22_5;
            el[1, 5] = sZ21_6;

            el[2, 0] = sZ23_1;
            el[2, 1] = sZ23_2;
            el[2, 2] = sZ23_3;
            el[2, 3] = sZ23_4;
            el[2, 4] = sZ23_5;
            el[2, 5] = sZ23_6;

            el[3, 0] = sZ24_1;
            el[3, 1] = sZ24_2;
            el[3, 2] = sZ24_3;
            el[3, 3] = sZ24_4;
            el[3, 4] = sZ24_5;
            el[3, 5] = sZ24_6;

            el[4, 0] = sZ25_1;
            el[4, 1] = sZ25_2;
            el[4, 2] = sZ25_3;
            el[4, 3] = sZ25_4;
            el[4, 4] = sZ25_5;
            el[4, 5] = sZ25_6;

            el[5, 0] = sZ26_1;
            el[5, 1] = sZ26_2;
            el[5, 2] = sZ26_3;
            el[5, 3] = sZ26_4;
            el[5, 4] = sZ26_5;
            el[5, 5] = sZ26_6;

            el[6, 0] = sZ27_1;
            el[6, 1] = sZ27_2;
            el[6, 2] = sZ27_3;
            el[6, 3] = sZ27_4;
            el[6, 4] = sZ27_5;
            el[6, 5] = sZ27_6;
        }

        /// <summary>
        /// Fills el from the ff fields, placing periods 1, 2 and 3 of a day into a row in the order
        /// UploadFreeTimeZone sends them.
        /// </summary>
        private void PrepareTableForFreeTime()
        {
            el[0, 0] = ff1_1_on;
            el[0, 1] = ff1_1_off;
            el[0, 2] = ff2_1_on;
            el[0, 3] = ff2_1_off;
            el[0, 4] = ff3_1_on;
            el[0, 5] = ff3_1_off;

            el[1, 0] = ff1_2_on;
            el[1, 1] = ff1_2_off;
            el[1, 2] = ff2_2_on;
            el[1, 3] = ff2_2_off;
            el[1, 4] = ff3_2_on;
            el[1, 5] = ff3_2_off;
            el[2, 0] = ff1_3_on;
            el[2, 1] = ff1_3_off;
            el[2, 2] = ff2_3_on;
            el[2, 3] = ff2_3_off;
            el[2, 4] = ff3_3_on;
            el[2, 5] = ff3_3_off;
            el[3, 0] = ff1_4_on;
            el[3, 1] = ff1_4_off;
            el[3, 2] = ff2_4_on;
            el[3, 3] = ff2_4_off;
            el[3, 4] = ff3_4_on;
            el[3, 5] = ff3_4_off;
            el[4, 0] = ff1_5_on;
            el[4, 1] = ff1_5_off;
            el[4, 2] = ff2_5_on;
            el[4, 3] = ff2_5_off;
            el[4, 4] = ff3_5_on;
            el[4, 5] = ff3_5_off;
            el[5, 0] = ff1_6_on;
            el[5, 1] = ff1_6_off;
            el[5, 2] = ff2_6_on;
            el[5, 3] = ff2_6_off;
            el[5, 4] = ff3_6_on;
            el[5, 5] = ff3_6_off;

            el[6, 0] = ff1_6_on;
            el[6, 1] = ff1_6_off;
            el[6, 2] = ff2_6_on;
            el[6, 3] = ff2_6_off;
            el[6, 4] = ff3_6_on;
            el[6, 5] = ff3_6_off;
        }


        #region Z11

        /// <summary>
        /// Zone properties raise PropertyChanged so the combo boxes follow values written by device
        /// replies and by the Reset methods.
        /// </summary>
        public int SZ11_1
        {
            // SZ11_1 is set by replies for day record 21 and by RDO244 id 470.
            get { return sZ11_1; }
            set { sZ11_1 = value;
                OnPropertyChanged("SZ11_1");
                OnPropertyChanged("SZ11_1"); }
        }

        /// <summary>
        /// Setters store any int without a range check, including -1 from a reply's last slot or
        /// 255 and 127 from MoveToEmpty.
        /// </summary>
        public int SZ11_2
        {
            get { return sZ11_2; }
            set { sZ11_2 = value;
                OnPropertyChanged("SZ11_2");
                OnPropertyChanged("SZ11_2"); }
        }

        public int SZ11_3
        {
            get { return sZ11_3; }
            set { sZ11_3 = value;
                OnPropertyChanged("SZ11_3");
                OnPropertyChanged("SZ11_3"); }
        }

        public int SZ11_4
        {
            get { return sZ11_4; }
            set { sZ11_4 = value;
                OnPropertyChanged("SZ11_4");
                OnPropertyChanged("SZ11_4"); }
        }

        public int SZ11_5
        {
            get { return sZ11_5; }
            set { sZ11_5 = value;
                OnPropertyChanged("SZ11_5");
                OnPropertyChanged("SZ11_5"); }
        }

        public int SZ11_6
        {
            get { return sZ11_6; }
            set { sZ11_6 = value;
                OnPropertyChanged("SZ11_6");
                OnPropertyChanged("SZ11_6"); }
        }

        #endregion

        #region Z12

        /// <summary>
        /// Z12 is day record 22, set by RDO244 ids 480..485.
        /// </summary>
        public int SZ12_1
        {
            get { return sZ12_1; }
            set { sZ12_1 = value;
                OnPropertyChanged("SZ12_1");
                OnPropertyChanged("SZ12_1"); }
        }

        public int SZ12_2
        {
            get { return sZ12_2; }
            set { sZ12_2 = value;
                OnPropertyChanged("SZ12_2");
                OnPropertyChanged("SZ12_2"); }
        }

        public int SZ12_3
        {
            get { return sZ12_3; }
            set { sZ12_3 = value;
                OnPropertyChanged("SZ12_3");
                OnPropertyChanged("SZ12_3"); }
        }

        public int SZ12_4
        {
            get { return sZ12_4; }
            set { sZ12_4 = value;
                OnPropertyChanged("SZ12_4");
                OnPropertyChanged("SZ12_4"); }
        }

        public int SZ12_5
        {
            get { return sZ12_5; }
            set { sZ12_5 = value;
                OnPropertyChanged("SZ12_5");
                OnPropertyChanged("SZ12_5"); }
        }

        public int SZ12_6
        {
            get { return sZ12_6; }
            set { sZ12_6 = value;
                OnPropertyChanged("SZ12_6");
                OnPropertyChanged("SZ12_6"); }
        }

        #endregion

        #region Z13

        /// <summary>
        /// Z13 is day record 23, set by ids 490..495.
        /// </summary>
        public int SZ13_1
        {
            get { return sZ13_1; }
            set { sZ13_1 = value;
                OnPropertyChanged("SZ13_1");
                OnPropertyChanged("SZ13_1"); }
        }

        public int SZ13_2
        {
            get { return sZ13_2; }
            set { sZ13_2 = value;
                OnPropertyChanged("SZ13_2");
                OnPropertyChanged("SZ13_2"); }
        }

        public int SZ13_3
        {
            get { return sZ13_3; }
            set { sZ13_3 = value;
                OnPropertyChanged("SZ13_3");
                OnPropertyChanged("SZ13_3"); }
        }

        public int SZ13_4
        {
            get { return sZ13_4; }
            set { sZ13_4 = value;
                OnPropertyChanged("SZ13_4");
                OnPropertyChanged("SZ13_4"); }
        }

        public int SZ13_5
        {
            get { return sZ13_5; }
            set { sZ13_5 = value;
                OnPropertyChanged("SZ13_5");
                OnPropertyChanged("SZ13_5"); }
        }

        public int SZ13_6
        {
            get { return sZ13_6; }
            set { sZ13_6 = value;
                OnPropertyChanged("SZ13_6");
                OnPropertyChanged("SZ13_6"); }
        }

        #endregion

        #region Z14

        /// <summary>
        /// Z14 is day record 24, set by ids 500..505.
        /// </summary>
        public int SZ14_1
        {
            get { return sZ14_1; }
            set { sZ14_1 = value;
                OnPropertyChanged("SZ14_1");
                OnPropertyChanged("SZ14_1"); }
        }

        public int SZ14_2
        {
            get { return sZ14_2; }
            set { sZ14_2 = value;
                OnPropertyChanged("SZ14_2");
                OnPropertyChanged("SZ14_2"); }
        }

        public int SZ14_3
        {
            get { return sZ14_3; }
            set { sZ14_3 = value;
                OnPropertyChanged("SZ14_3");
                OnPropertyChanged("SZ14_3"); }
        }

        public int SZ14_4
        {
            get { return sZ14_4; }
            set { sZ14_4 = value;
                OnPropertyChanged("SZ14_4");
                OnPropertyChanged("SZ14_4"); }
        }

        public int SZ14_5
        {
            get { return sZ14_5; }
            set { sZ14_5 = value;
                OnPropertyChanged("SZ14_5");
                OnPropertyChanged("SZ14_5"); }
        }

        public int SZ14_6
        {
            get { return sZ14_6; }
            set { sZ14_6 = value;
                OnPropertyChanged("SZ14_6");
                OnPropertyChanged("SZ14_6"); }
        }

        #endregion

        #region Z15

        /// <summary>
        /// Z15 is day record 25, set by ids 510..515.
        /// </summary>
        public int SZ15_1
        {
            get { return sZ15_1; }
            set { sZ15_1 = value;
                OnPropertyChanged("SZ15_1");
                OnPropertyChanged("SZ15_1"); }
        }

        public int SZ15_2
        {
            get { return sZ15_2; }
            set { sZ15_2 = value;
                OnPropertyChanged("SZ15_2");
                OnPropertyChanged("SZ15_2"); }
        }

        public int SZ15_3
        {
            get { return sZ15_3; }
            set { sZ15_3 = value;
                OnPropertyChanged("SZ15_3");
                OnPropertyChanged("SZ15_3"); }
        }

        public int SZ15_4
        {
            get { return sZ15_4; }
            set { sZ15_4 = value;
                OnPropertyChanged("SZ15_4");
                OnPropertyChanged("SZ15_4"); }
        }

        public int SZ15_5
        {
            get { return sZ15_5; }
            set { sZ15_5 = value;
                OnPropertyChanged("SZ15_5");
                OnPropertyChanged("SZ15_5"); }
        }

        public int SZ15_6
        {
            get { return sZ15_6; }
            set { sZ15_6 = value;
                OnPropertyChanged("SZ15_6");
                OnPropertyChanged("SZ15_6"); }
        }

        #endregion

        #region Z16

        /// <summary>
        /// Z16 is day record 26, set by ids 520..525.
        /// </summary>
        public int SZ16_1
        {
            get { return sZ16_1; }
            set { sZ16_1 = value;
                OnPropertyChanged("SZ16_1");
                OnPropertyChanged("SZ16_1"); }
        }

        public int SZ16_2
        {
            get { return sZ16_2; }
            set { sZ16_2 = value;
                OnPropertyChanged("SZ16_2");
                OnPropertyChanged("SZ16_2"); }
        }

        public int SZ16_3
        {
            get { return sZ16_3; }
            set { sZ16_3 = value;
                OnPropertyChanged("SZ16_3");
                OnPropertyChanged("SZ16_3"); }
        }

        public int SZ16_4
        {
            get { return sZ16_4; }
            set { sZ16_4 = value;
                OnPropertyChanged("SZ16_4");
                OnPropertyChanged("SZ16_4"); }
        }

        public int SZ16_5
        {
            get { return sZ16_5; }
            set { sZ16_5 = value;
                OnPropertyChanged("SZ16_5");
                OnPropertyChanged("SZ16_5"); }
        }

        public int SZ16_6
        {
            get { return sZ16_6; }
            set { sZ16_6 = value;
                OnPropertyChanged("SZ16_6");
                OnPropertyChanged("SZ16_6"); }
        }

        #endregion

        #region Z17

        /// <summary>
        /// Z17 is day record 27, set by ids 530..535.
        /// </summary>
        public int SZ17_1
        {
            get { return sZ17_1; }
            set { sZ17_1 = value;
                OnPropertyChanged("SZ17_1");
                OnPropertyChanged("SZ17_1"); }
        }

        public int SZ17_2
        {
            get { return sZ17_2; }
            set { sZ17_2 = value;
                OnPropertyChanged("SZ17_2");
                OnPropertyChanged("SZ17_2");}
        }

        public int SZ17_3
        {
            get { return sZ17_3; }
            set { sZ17_3 = value;
                OnPropertyChanged("SZ17_3");
                OnPropertyChanged("SZ17_3");}
        }

        public int SZ17_4
        {
            get { return sZ17_4; }
            set { sZ17_4 = value;
                OnPropertyChanged("SZ17_4");
                OnPropertyChanged("SZ17_4");}
        }

        public int SZ17_5
        {
            get { return sZ17_5; }
            set { sZ17_5 = value;
                OnPropertyChanged("SZ17_5");
                OnPropertyChanged("SZ17_5");}
        }

        public int SZ17_6
        {
            get { return sZ17_6; }
            set { sZ17_6 = value;
                OnPropertyChanged("SZ17_6");
                OnPropertyChanged("SZ17_6");}
        }
        #endregion

        #region Z21
        /// <summary>
        /// SZ21 is day record 21 of the SZ2x program, filled by the DHW handler and by RDO244 ids
        /// 400..405.
        /// </summary>
        public int SZ21_1
        {
            get { return sZ21_1; }
            set
            {
                sZ21_1 = value;
                OnPropertyChanged("SZ21_1");
                OnPropertyChanged("SZ21_1");
            }
        }

        public int SZ21_2
        {
            get { return sZ21_2; }
            set
            {
                sZ21_2 = value;
                OnPropertyChanged("SZ21_2");
                OnPropertyChanged("SZ21_2");
            }
        }

        public int SZ21_3
        {
            get { return sZ21_3; }
            set
            {
                sZ21_3 = value;
                OnPropertyChanged("SZ21_3");
                OnPropertyChanged("SZ21_3");
            }
        }

        public int SZ21_4
        {
            get { return sZ21_4; }
            set
            {
                sZ21_4 = value;
                OnPropertyChanged("SZ21_4");
                OnPropertyChanged("SZ21_4");
            }
        }

        public int SZ21_5
        {
            get { return sZ21_5; }
            set
            {
                sZ21_5 = value;
                OnPropertyChanged("SZ21_5");
                OnPropertyChanged("SZ21_5");
            }
        }

        public int SZ21_6
        {
            get { return sZ21_6; }
            set
            {
                sZ21_6 = value;
                OnPropertyChanged("SZ21_6");
                OnPropertyChanged("SZ21_6");
            }
        }
        #endregion

        #region Z22
        /// <summary>
        /// Z22 is day record 22, set by ids 410..415.
        /// </summary>
        public int SZ22_1
        {
            get { return sZ22_1; }
            set
            {
                sZ22_1 = value;
                OnPropertyChanged("SZ22_1");
                OnPropertyChanged("SZ22_1");
            }
        }

        public int SZ22_2
        {
            get { return sZ22_2; }
            set
            {
                sZ22_2 = value;
                OnPropertyChanged("SZ22_2");
                OnPropertyChanged("SZ22_2");
            }
        }

        public int SZ22_3
        {
            get { return sZ22_3; }
            set
            {
                sZ22_3 = value;
                OnPropertyChanged("SZ22_3");
                OnPropertyChanged("SZ22_3");
            }
        }

        public int SZ22_4
        {
            get { return sZ22_4; }
            set
            {
                sZ22_4 = value;
                OnPropertyChanged("SZ22_4");
                OnPropertyChanged("SZ22_4");
            }
        }

        public int SZ22_5
        {
            get { return sZ22_5; }
            set
            {
                sZ22_5 = value;
                OnPropertyChanged("SZ22_5");
                OnPropertyChanged("SZ22_5");
            }
        }

        public int SZ22_6
        {
            get { return sZ22_6; }
            set
            {
                sZ22_6 = value;
                OnPropertyChanged("SZ22_6");
                OnPropertyChanged("SZ22_6");
            }
        }
        #endregion

        #region Z23
        /// <summary>
        /// Z23 is day record 23, set by ids 420..425.
        /// </summary>
        public int SZ23_1
        {
            get { return sZ23_1; }
            set
            {
                sZ23_1 = value;
                OnPropertyChanged("SZ23_1");
                OnPropertyChanged("SZ23_1");
            }
        }

        public int SZ23_2
        {
            get { return sZ23_2; }
            set
            {
                sZ23_2 = value;
                OnPropertyChanged("SZ23_2");
                OnPropertyChanged("SZ23_2");
            }
        }

        public int SZ23_3
        {
            get { return sZ23_3; }
            set
            {
                sZ23_3 = value;
                OnPropertyChanged("SZ23_3");
                OnPropertyChanged("SZ23_3");
            }
        }

        public int SZ23_4
        {
            get { return sZ23_4; }
            set
            {
                sZ23_4 = value;
                OnPropertyChanged("SZ23_4");
                OnPropertyChanged("SZ23_4");
            }
        }

        public int SZ23_5
        {
            get { return sZ23_5; }
            set
            {
                sZ23_5 = value;
                OnPropertyChanged("SZ23_5");
                OnPropertyChanged("SZ23_5");
            }
        }

        public int SZ23_6
        {
            get { return sZ23_6; }
            set
            {
                sZ23_6 = value;
                OnPropertyChanged("SZ23_6");
                OnPropertyChanged("SZ23_6");
            }
        }
        #endregion

        #region Z24
        /// <summary>
        /// Z24 is day record 24, set by ids 430..435.
        /// </summary>
        public int SZ24_1
        {
            get { return sZ24_1; }
            set
            {
                sZ24_1 = value;
                OnPropertyChanged("SZ24_1");
                OnPropertyChanged("SZ24_1");
            }
        }

        public int SZ24_2
        {
            get { return sZ24_2; }
            set
            {
                sZ24_2 = value;
                OnPropertyChanged("SZ24_2");
                OnPropertyChanged("SZ24_2");
            }
        }

        public int SZ24_3
        {
            get { return sZ24_3; }
            set
            {
                sZ24_3 = value;
                OnPropertyChanged("SZ24_3");
                OnPropertyChanged("SZ24_3");
            }
        }

        public int SZ24_4
        {
            get { return sZ24_4; }
            set
            {
                sZ24_4 = value;
                OnPropertyChanged("SZ24_4");
                OnPropertyChanged("SZ24_4");
            }
        }

        public int SZ24_5
        {
            get { return sZ24_5; }
            set
            {
                sZ24_5 = value;
                OnPropertyChanged("SZ24_5");
                OnPropertyChanged("SZ24_5");
            }
        }

        public int SZ24_6
        {
            get { return sZ24_6; }
            set
            {
                sZ24_6 = value;
                OnPropertyChanged("SZ24_6");
                OnPropertyChanged("SZ24_6");
            }
        }
        #endregion

        #region Z25
        /// <summary>
        /// Z25 is day record 25, set by ids 440..445.
        /// </summary>
        public int SZ25_1
        {
            get { return sZ25_1; }
            set
            {
                sZ25_1 = value;
                OnPropertyChanged("SZ25_1");
                OnPropertyChanged("SZ25_1");
            }
        }

        public int SZ25_2
        {
            get { return sZ25_2; }
            set
            {
                sZ25_2 = value;
                OnPropertyChanged("SZ25_2");
                OnPropertyChanged("SZ25_2");
            }
        }

        public int SZ25_3
        {
            get { return sZ25_3; }
            set
            {
                sZ25_3 = value;
                OnPropertyChanged("SZ25_3");
                OnPropertyChanged("SZ25_3");
            }
        }

        public int SZ25_4
        {
            get { return sZ25_4; }
            set
            {
                sZ25_4 = value;
                OnPropertyChanged("SZ25_4");
                OnPropertyChanged("SZ25_4");
            }
        }

        public int SZ25_5
        {
            get { return sZ25_5; }
            set
            {
                sZ25_5 = value;
                OnPropertyChanged("SZ25_5");
                OnPropertyChanged("SZ25_5");
            }
        }

        public int SZ25_6
        {
            get { return sZ25_6; }
            set
            {
                sZ25_6 = value;
                OnPropertyChanged("SZ25_6");
                OnPropertyChanged("SZ25_6");
            }
        }
        #endregion

        #region Z26
        /// <summary>
        /// Z26 is day record 26, set by ids 450..455.
        /// </summary>
        public int SZ26_1
        {
            get { return sZ26_1; }
            set
            {
                sZ26_1 = value;
                OnPropertyChanged("SZ26_1");
                OnPropertyChanged("SZ26_1");
            }
        }

        public int SZ26_2
        {
            get { return sZ26_2; }
            set
            {
                sZ26_2 = value;
                OnPropertyChanged("SZ26_2");
                OnPropertyChanged("SZ26_2");
            }
        }

        public int SZ26_3
        {
            get { return sZ26_3; }
            set
            {
                sZ26_3 = value;
                OnPropertyChanged("SZ26_3");
                OnPropertyChanged("SZ26_3");
            }
        }

        public int SZ26_4
        {
            get { return sZ26_4; }
            set
            {
                sZ26_4 = value;
                OnPropertyChanged("SZ26_4");
                OnPropertyChanged("SZ26_4");
            }
        }

        public int SZ26_5
        {
            get { return sZ26_5; }
            set
            {
                sZ26_5 = value;
                OnPropertyChanged("SZ26_5");
                OnPropertyChanged("SZ26_5");
            }
        }

        public int SZ26_6
        {
            get { return sZ26_6; }
            set
            {
                sZ26_6 = value;
                OnPropertyChanged("SZ26_6");
                OnPropertyChanged("SZ26_6");
            }
        }
        #endregion

        #region Z27
        /// <summary>
        /// Z27 is day record 27, set by ids 460..465.
        /// </summary>
        public int SZ27_1
        {
            get { return sZ27_1; }
            set
            {
                sZ27_1 = value;
                OnPropertyChanged("SZ27_1");
                OnPropertyChanged("SZ27_1");
            }
        }

        public int SZ27_2
        {
            get { return sZ27_2; }
            set
            {
                sZ27_2 = value;
                OnPropertyChanged("SZ27_2");
                OnPropertyChanged("SZ27_2");
            }
        }

        public int SZ27_3
        {
            get { return sZ27_3; }
            set
            {
                sZ27_3 = value;
                OnPropertyChanged("SZ27_3");
                OnPropertyChanged("SZ27_3");
            }
        }

        public int SZ27_4
        {
            get { return sZ27_4; }
            set
            {
                sZ27_4 = value;
                OnPropertyChanged("SZ27_4");
                OnPropertyChanged("SZ27_4");
            }
        }

        public int SZ27_5
        {
            get { return sZ27_5; }
            set
            {
                sZ27_5 = value;
                OnPropertyChanged("SZ27_5");
                OnPropertyChanged("SZ27_5");
            }
        }

        public int SZ27_6
        {
            get { return sZ27_6; }
            set
            {
                sZ27_6 = value;
                OnPropertyChanged("SZ27_6");
                OnPropertyChanged("SZ27_6");
            }
        }
        #endregion

        #region Times
        /// <summary>
        /// Item source for every time combo box. Each combo's selected index is the stored slot
        /// value.
        /// </summary>
        public List<string> Times
        {
            // Returns the same list instance that FillTimes filled.
            get { return times; }
            // Assigning a new list raises PropertyChanged, and the stored values then index into
            // that new list.
            set {
                times = value;
                OnPropertyChanged("Times");
            }
        }
        #endregion

        #region FreeTime
        /// <summary>
        /// Free-time property names use the period first, then the day. Device replies for day
        /// record 21 fill the Ffx_1 properties.
        /// </summary>
        public int Ff1_1_on
        {
            // Ff1_1_on is the period 1 on value for day record 21, RDO244 id 610.
            get { return ff1_1_on; }
            set
            {
            ff1_1_on = value;
                OnPropertyChanged("Ff1_1_on");
                OnPropertyChanged("Ff1_1_on");
            }
        }

        public int Ff1_1_off
        {
            get { return ff1_1_off; }
            set
            {
            ff1_1_off = value;
                OnPropertyChanged("Ff1_1_off");
                OnPropertyChanged("Ff1_1_off");
            }
        }

        /// <summary>
        /// Ff1_2_on is the period 1 on value for day record 22, id 620; each later day adds 10 to
        /// the id.
        /// </summary>
        public int Ff1_2_on
        {
            get { return ff1_2_on; }
            set
            {
            ff1_2_on = value;
                OnPropertyChanged("Ff1_2_on");
                OnPropertyChanged("Ff1_2_on");
            }
        }

        public int Ff1_2_off
        {
            get { return ff1_2_off; }
            set
            {
            ff1_2_off = value;
                OnPropertyChanged("Ff1_2_off");
                OnPropertyChanged("Ff1_2_off");
            }
        }

        public int Ff1_3_on
        {
            get { return ff1_3_on; }
            set
            {
            ff1_3_on = value;
                OnPropertyChanged("Ff1_3_on");
                OnPropertyChanged("Ff1_3_on");
            }
        }

        public int Ff1_3_off
        {
            get { return ff1_3_off; }
            set
            {
            ff1_3_off = value;
                OnPropertyChanged("Ff1_3_off");
                OnPropertyChanged("Ff1_3_off");
            }
        }

        public int Ff1_4_on
        {
            get { return ff1_4_on; }
            set
            {
            ff1_4_on = value;
                OnPropertyChanged("Ff1_4_on");
                OnPropertyChanged("Ff1_4_on");
            }
        }

        public int Ff1_4_off
        {
            get { return ff1_4_off; }
            set
            {
            ff1_4_off = value;
                OnPropertyChanged("Ff1_4_off");
                OnPropertyChanged("Ff1_4_off");
            }
        }

        public int Ff1_5_on
        {
            get { return ff1_5_on; }
            set
            {
            ff1_5_on = value;
                OnPropertyChanged("Ff1_5_on");
                OnPropertyChanged("Ff1_5_on");
            }
        }

        public int Ff1_5_off
        {
            get { return ff1_5_off; }
            set
            {
            ff1_5_off = value;
                OnPropertyChanged("Ff1_5_off");
                OnPropertyChanged("Ff1_5_off");
            }
        }

        public int Ff1_6_on
        {
            get { return ff1_6_on; }
            set
            {
            ff1_6_on = value;
                OnPropertyChanged("Ff1_6_on");
                OnPropertyChanged("Ff1_6_on");
            }
        }

        public int Ff1_6_off
        {
            get { return ff1_6_off; }
            set
            {
            ff1_6_off = value;
                OnPropertyChanged("Ff1_6_off");
                OnPropertyChanged("Ff1_6_off");
            }
        }

        public int Ff1_7_on
        {
            get { return ff1_7_on; }
            set
            {
            ff1_7_on = value;
                OnPropertyChanged("Ff1_7_on");
                OnPropertyChanged("Ff1_7_on");
            }
        }

        public int Ff1_7_off
        {
            get { return ff1_7_off; }
            set
            {
            ff1_7_off = value;
                OnPropertyChanged("Ff1_7_off");
                OnPropertyChanged("Ff1_7_off");
            }
        }

        /// <summary>
        /// Ff2_1_on is the period 2 on value for day record 21, id 612, filled from res[3].
        /// </summary>
        public int Ff2_1_on
        {
            get { return ff2_1_on; }
            set
            {
            ff2_1_on = value;
                OnPropertyChanged("Ff2_1_on");
                OnPropertyChanged("Ff2_1_on");
            }
        }

        public int Ff2_1_off
        {
            get { return ff2_1_off; }
            set
            {
            ff2_1_off = value;
                OnPropertyChanged("Ff2_1_off");
                OnPropertyChanged("Ff2_1_off");
            }
        }

        public int Ff2_2_on
        {
            get { return ff2_2_on; }
            set
            {
            ff2_2_on = value;
                OnPropertyChanged("Ff2_2_on");
                OnPropertyChanged("Ff2_2_on");
            }
        }

        public int Ff2_2_off
        {
            get { return ff2_2_off; }
            set
            {
            ff2_2_off = value;
                OnPropertyChanged("Ff2_2_off");
                OnPropertyChanged("Ff2_2_off");
            }
        }

        public int Ff2_3_on
        {
            get { return ff2_3_on; }
            set
            {
            ff2_3_on = value;
                OnPropertyChanged("Ff2_3_on");
                OnPropertyChanged("Ff2_3_on");
            }
        }

        public int Ff2_3_off
        {
            get { return ff2_3_off; }
            set
            {
            ff2_3_off = value;
                OnPropertyChanged("Ff2_3_off");
                OnPropertyChanged("Ff2_3_off");
            }
        }

        public int Ff2_4_on
        {
            get { return ff2_4_on; }
            set
            {
            ff2_4_on = value;
                OnPropertyChanged("Ff2_4_on");
                OnPropertyChanged("Ff2_4_on");
            }
        }

        public int Ff2_4_off
        {
            get { return ff2_4_off; }
            set
            {
            ff2_4_off = value;
                OnPropertyChanged("Ff2_4_off");
                OnPropertyChanged("Ff2_4_off");
            }
        }

        public int Ff2_5_on
        {
            get { return ff2_5_on; }
            set
            {
            ff2_5_on = value;
                OnPropertyChanged("Ff2_5_on");
                OnPropertyChanged("Ff2_5_on");
            }
        }

        public int Ff2_5_off
        {
            get { return ff2_5_off; }
            set
            {
            ff2_5_off = value;
                OnPropertyChanged("Ff2_5_off");
                OnPropertyChanged("Ff2_5_off");
            }
        }

        public int Ff2_6_on
        {
            get { return ff2_6_on; }
            set
            {
            ff2_6_on = value;
                OnPropertyChanged("Ff2_6_on");
                OnPropertyChanged("Ff2_6_on");
            }
        }

        public int Ff2_6_off
        {
            get { return ff2_6_off; }
            set
            {
            ff2_6_off = value;
                OnPropertyChanged("Ff2_6_off");
                OnPropertyChanged("Ff2_6_off");
            }
        }

        public int Ff2_7_on
        {
            get { return ff2_7_on; }
            set
            {
            ff2_7_on = value;
                OnPropertyChanged("Ff2_7_on");
                OnPropertyChanged("Ff2_7_on");
            }
        }

        public int Ff2_7_off
        {
            get { return ff2_7_off; }
            set
            {
            ff2_7_off = value;
                OnPropertyChanged("Ff2_7_off");
                OnPropertyChanged("Ff2_7_off");
            }
        }

        /// <summary>
        /// Ff3_1_on is the period 3 on value for day record 21, id 614, filled from res[5].
        /// </summary>
        public int Ff3_1_on
        {
            get { return ff3_1_on; }
            set
            {
            ff3_1_on = value;
                OnPropertyChanged("Ff3_1_on");
                OnPropertyChanged("Ff3_1_on");
            }
        }

        public int Ff3_1_off
        {
            get { return ff3_1_off; }
            set
            {
            ff3_1_off = value;
                OnPropertyChanged("Ff3_1_off");
                OnPropertyChanged("Ff3_1_off");
            }
        }

        public int Ff3_2_on
        {
            get { return ff3_2_on; }
            set
            {
            ff3_2_on = value;
                OnPropertyChanged("Ff3_2_on");
                OnPropertyChanged("Ff3_2_on");
            }
        }

        public int Ff3_2_off
        {
            get { return ff3_2_off; }
            set
            {
            ff3_2_off = value;
                OnPropertyChanged("Ff3_2_off");
                OnPropertyChanged("Ff3_2_off");
            }
        }

        public int Ff3_3_on
        {
            get { return ff3_3_on; }
            set
            {
            ff3_3_on = value;
                OnPropertyChanged("Ff3_3_on");
                OnPropertyChanged("Ff3_3_on");
            }
        }

        public int Ff3_3_off
        {
            get { return ff3_3_off; }
            set
            {
            ff3_3_off = value;
                OnPropertyChanged("Ff3_3_off");
                OnPropertyChanged("Ff3_3_off");
            }
        }

        public int Ff3_4_on
        {
            get { return ff3_4_on; }
            set
            {
            ff3_4_on = value;
                OnPropertyChanged("Ff3_4_on");
                OnPropertyChanged("Ff3_4_on");
            }
        }

        public int Ff3_4_off
        {
            get { return ff3_4_off; }
            set
            {
            ff3_4_off = value;
                OnPropertyChanged("Ff3_4_off");
                OnPropertyChanged("Ff3_4_off");
            }
        }

        public int Ff3_5_on
        {
            get { return ff3_5_on; }
            set
            {
            ff3_5_on = value;
                OnPropertyChanged("Ff3_5_on");
                OnPropertyChanged("Ff3_5_on");
            }
        }

        public int Ff3_5_off
        {
            get { return ff3_5_off; }
            set
            {
            ff3_5_off = value;
                OnPropertyChanged("Ff3_5_off");
                OnPropertyChanged("Ff3_5_off");
            }
        }

        public int Ff3_6_on
        {
            get { return ff3_6_on; }
            set
            {
            ff3_6_on = value;
                OnPropertyChanged("Ff3_6_on");
                OnPropertyChanged("Ff3_6_on");
            }
        }

        public int Ff3_6_off
        {
            get { return ff3_6_off; }
            set
            {
            ff3_6_off = value;
                OnPropertyChanged("Ff3_6_off");
                OnPropertyChanged("Ff3_6_off");
            }
        }

        public int Ff3_7_on
        {
            get { return ff3_7_on; }
            set
            {
            ff3_7_on = value;
                OnPropertyChanged("Ff3_7_on");
                OnPropertyChanged("Ff3_7_on");
            }
        }

        /// <summary>
        /// Ff3_7_off is the last slot of the last day, filled from res[6] of day record 27 or from
        /// RDO244 id 675.
        /// </summary>
        public int Ff3_7_off
        {
            get { return ff3_7_off; }
            set
            {
            ff3_7_off = value;
                OnPropertyChanged("Ff3_7_off");
                OnPropertyChanged("Ff3_7_off");
            }
        }

        #endregion
    }
}

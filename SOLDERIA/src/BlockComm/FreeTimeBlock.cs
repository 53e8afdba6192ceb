/*
 * Reads and clears the free-time schedule zone of the connected controller. For RDO244 devices the
 * work goes to ClockBlock, whose replies come back as data points 400–675. For other devices, Get
 * requests records 33–39 through FreeTimeClockGetter, and the PrepairedDataEvent handler turns
 * each list reply into a TimeResponseModel in outputs. ClearElement then takes records from
 * outputs and sends clear commands until each day 21–27 reads back with its on points at 255 and
 * its off points at 127. The handler is attached only while Clear runs, so Get called alone sends
 * requests but stores nothing here.
 */
using System.Collections.Generic;
using SOLDERIA.Data;
using SOLDERIA.Devices;
using SOLDERIA.DevCommands;
using SOLDERIA.Enums;
using SOLDERIA.Models;

namespace SOLDERIA.BlockComm
{
    /// <summary>
    /// Блок даних вільних ділянок
    /// </summary>
    public class FreeTimeBlock : Block
    {
        /// <summary>
        /// Колекція ділянок
        /// </summary>
        private List<TimeResponseModel> outputs = new List<TimeResponseModel>();
        /// <summary>
        /// Команда вичитування
        /// </summary>
        public FreeTimeClockGetter FTCollector { get; private set; }
        /// <summary>
        /// Команда встановлення
        /// </summary>
        FreeTimeSetter FTSetter = new FreeTimeSetter(ApplicationManager.Instance.Device);

        /// <summary>
        /// Метод очищення зони
        /// </summary>
        /// <param name="zone">зона</param>
        public void Clear(int zone = 0)
        {
            // RDO244 devices answer with data point ids rather than day records, so ClockBlock
            // fills and clears the zone instead of the loop below.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                // Attached before the list is prepared so that replies in the 400–675 range reach
                // outputs through SetTimeResponseValue.
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                // The free circuit's id (91) goes to ClockBlock.PrepareOutputListForRDO244, which
                // fills outputs before the zone is cleared.
                ClockBlock.PrepareOutputListForRDO244(outputs, (int)ZoneType.FreeCircuit);
                new ClockBlock().ClearRDO244Zone(ZoneType.FreeCircuit);
                // Detached once the zone is cleared, so later device replies no longer change
                // outputs.
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            }
            else {
                // Drops records kept from an earlier run; otherwise ClearElement could accept an
                // old record as the current state of a day.
                outputs.Clear();
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                // Get also creates FTCollector, which ClearElement calls, so the reads must come
                // first or that field could still be null.
                Get(zone);
                // Pairs day number and request number with the same offset: i = 0 gives day 21
                // with request 33, and i = 6 gives day 27 with request 39.
                for (int i = 0; i < 7; i++)
                {
                    ClearElement(21 + i, 33 + i);
                }
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            }
        }

        /// <summary>
        /// Loops with no retry limit until the record for day reads back as cleared; zoneElement is
        /// the request number used to read and clear that day.
        /// </summary>
        private void ClearElement(int day, int zoneElement)
        {
            // Each pass either asks for the day's record, accepts it as cleared, or discards it
            // and sends a clear command.
            do
            {
                TimeResponseModel odp = outputs.Find(x => x.Day == day);
                if (odp == null)
                {
                    // No record for the day yet, so it is requested again with a 250 timeout and
                    // looked up on the next pass.
                    FTCollector.Run(zoneElement, 250);
                    continue;
                }
                if (isclear(odp))
                    break;
                else
                {
                    // The record is removed before the clear command so the next pass needs a
                    // newly received record for that day, or requests one, before deciding again.
                    outputs.Remove(odp);
                    FTSetter.Clear(zoneElement, 250);
                }
            } while (true);
        }
        /// <summary>
        /// Перевіряє, чи елемент порожній 
        /// </summary>
        /// <param name="odp">запис із зони</param>
        /// <returns>повертає true чи false</returns>
        private bool isclear(TimeResponseModel odp)
        {
            // Any on point other than 255 means the record still holds data.
            foreach (var item in odp.GetListOfOnPoints())
            {
                if (item != 255)
                    return false;
            }
            // Off points are held to 127 instead of 255.
            foreach (var item in odp.GetListOfOffPoints())
            {
                if (item != 127)
                    return false;
            }

            // Both lists passed; this also holds when both lists are empty.
            return true;
        }
        /// <summary>
        /// Метод копіювання зони 
        /// </summary>
        /// <param name="sourceZone">зона-джерело</param>
        /// <param name="destZone">зона-призначення</param>
        public void Copy(int sourceZone, int destZone)
        {
            
        }
        /// <summary>
        /// Метод вичитування зони
        /// </summary>
        /// <param name="zone">Зона яку потрібно вичитати</param>
        public void Get(int zone)
        {
            // Created on the first call and reused by later calls and by ClearElement.
            if (FTCollector == null)
                FTCollector = new FreeTimeClockGetter(ApplicationManager.Instance.Device);
            for (int i = 0; i < 7; i++)
            {
                // Sends the seven reads without attaching the handler; callers that need the
                // replies attach it first, as Clear does.
                FTCollector.Run(33 + i, ApplicationManager.Instance.TimeoutInterval);
            }
        }
        /// <summary>
        /// Обробник події завершення команди
        /// </summary>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            // These three ids go to CircuitManager for every device type and never reach outputs.
            if (dataPointId == 350 || dataPointId == 351 || dataPointId == 389)
            {
                CircuitManager.SetCircuitData(dataPointId, data);
            }
            else
            {
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                {
                    // Only DATAPOINT replies from 400 to 675 are kept, the whole span of ids that
                    // RDO244ClockHelper.DayZoneToDataPointID can return.
                    if (cType == CommandTypeEnum.DATAPOINT && dataPointId >= 400 && dataPointId <= 675)
                    {
                        ClockBlock.SetTimeResponseValue(outputs, dataPointId, data);
                    }
                }
                else {
                    TimeResponseModel timeModel = new TimeResponseModel();
                    timeModel.applicationId = applicationId;
                    timeModel.cType = cType;
                    timeModel.data = data;
                    timeModel.dataPointId = dataPointId;
                    timeModel.isDisplayed = isDisplayed;
                    // Replies whose data is not a List<int> are ignored.
                    List<int> values = data as List<int>;
                    if (values != null)
                    {
                        // Values below -1 are raised to -1; the bound Count - 1 leaves the last
                        // element as received.
                        for (int i = 0; i < values.Count - 1; i++)
                        {
                            if (values[i] < -1)
                            {
                                values[i] = -1;
                            }
                        }
                        // The list is read as the day followed by three on/off pairs, so it must
                        // hold at least seven values.
                        timeModel.Day = values[0];
                        timeModel.a_on = values[1];
                        timeModel.a_off = values[2];
                        timeModel.b_on = values[3];
                        timeModel.b_off = values[4];
                        timeModel.c_on = values[5];
                        timeModel.c_off = values[6];
                        if (outputs == null)
                            outputs = new List<TimeResponseModel>();
                        outputs.Add(timeModel);
                    }
                }
            }
        }
    }
}

/*
 * Reads, writes, clears and copies weekly clock programs on the connected device: seven days
 * numbered 21–27, each with three on/off pairs (a, b, c), and requests addressing a day as day +
 * 12. Each public operation subscribes Device_PrepairedDataEvent once, sends requests through the
 * getter and setter helpers, then polls the shared outputs list, which the handler fills as
 * replies arrive, until an entry for the wanted day and zone appears, matches the target, or a
 * retry count runs out. DevicesEnum.RDO244 devices are driven point by point: outputs is preloaded
 * with seven placeholders whose fields are -1, and each incoming datapoint value fills one field.
 * Other devices answer with a whole day, which the handler appends as a new entry. lastAskedAppId
 * and the static setDP carry state from the request side to the handler and to the comparison
 * step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SOLDERIA.Communication;
using SOLDERIA.Data;
using SOLDERIA.DevCommands;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;

namespace SOLDERIA.BlockComm
{
    public class ClockBlock : Block
    {
        /// <summary>
        /// Zone of the most recent request; the handler stamps it onto responses when the device
        /// reports no application id of its own.
        /// </summary>
        private int lastAskedAppId;
        /// <summary>
        /// Datapoint id whose incoming value arrived as boolean true; CheckIfTheSame reads it once
        /// and resets it to 0. Static, so it is shared by every ClockBlock instance.
        /// </summary>
        private static int setDP;
        private DPByIDSetter pointsetter;
        private DomainTimeSetter DTSetter;
        private DPByIDGetter DPCollector;
        private ClockProgramGetter collector;
        private FreeTimeClockGetter FTCollector;
        private FreeTimeSetter ftsetter;

        /// <summary>
        /// Base ids of three datapoint blocks. Each block spans 70 ids, ten per day for days 21–27,
        /// and only offsets 0–5 within each ten are used.
        /// </summary>
        private static readonly int[] timePointBlocks = { 400, 470, 610 };

        /// <summary>
        /// Only DevicesEnum.RCM311 replies lack a usable application id; every other device type
        /// counts as supported.
        /// </summary>
        private bool isAppIdSupported()
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                return false;
            return true;
        }

        /// <summary>
        /// Event handler for every value the device reports. Ids 350, 351 and 389 go to
        /// CircuitManager and stop there. For RDO244, DATAPOINT values in 400–675 update a field of
        /// an existing placeholder. Every DATAPOINT event ends before the model-building part, so
        /// only other command types can append to outputs.
        /// </summary>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            if (dataPointId == 350 || dataPointId == 351 || dataPointId == 389)
            {
                CircuitManager.SetCircuitData(dataPointId, data);
                return;
            }
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244 && cType == CommandTypeEnum.DATAPOINT && dataPointId >= 400 && dataPointId <= 675)
            {
                // This call has no early return after it, so the DATAPOINT check below still runs
                // and ends the handler.
                SetTimeResponseValue(outputs, dataPointId, data);
            }
            if (cType == CommandTypeEnum.DATAPOINT)
                return;

            TimeResponseModel response = new TimeResponseModel();
            // On RCM311 the response cannot be tied to a zone by itself, so it takes the zone of
            // the last request instead.
            if (isAppIdSupported())
                response.applicationId = applicationId;
            else
                response.applicationId = lastAskedAppId;
            response.cType = cType;
            response.data = data;
            response.dataPointId = dataPointId;
            response.isDisplayed = isDisplayed;

            // Only list payloads become entries, and the list must hold at least seven values:
            // index 0 is the day, and 1–6 are a_on, a_off, b_on, b_off, c_on, c_off.
            List<int> values = data as List<int>;
            if (values != null)
            {
                // Clamps anything below -1 to -1 in place, so the shared list and the model fields
                // agree.
                for (int i = 0; i < values.Count; i++)
                {
                    if (values[i] < -1)
                        values[i] = -1;
                }
                response.Day = values[0];
                response.a_on = values[1];
                response.a_off = values[2];
                response.b_on = values[3];
                response.b_off = values[4];
                response.c_on = values[5];
                response.c_off = values[6];
                if (outputs == null)
                    outputs = new List<TimeResponseModel>();
                // Appends rather than replaces, so one day can have several entries; readers use
                // Find or FindLast, and loops Remove an entry before asking again.
                outputs.Add(response);
            }
        }

        /// <summary>
        /// Writes one incoming RDO244 datapoint value into the placeholder for its day and slot. It
        /// relies on outputs already holding an entry for that day, as PrepareOutputListForRDO244
        /// supplies.
        /// </summary>
        public static void SetTimeResponseValue(List<TimeResponseModel> outputs, int dataPointId, object data)
        {
            // A boolean true becomes 255 and its id is remembered in setDP. 255 then passes the
            // range check and is reduced to 127 below.
            if (data is bool && (bool)data)
            {
                data = 255;
                setDP = dataPointId;
            }
            if (!PlatformHelper.IsNumeric(data) && !PlatformHelper.CanBeNumeric(data))
                return;
            int value = Convert.ToInt32(data);
            // Values outside 0–255 are ignored and leave the field at its previous value, for
            // example -1 in a fresh placeholder.
            if (value > 255 || value < 0)
                return;
            // Strips 128 from high values, matching the +128 that the setters add to off times.
            // For example, 168 is stored as 40 and 255 as 127.
            if (value >= 128)
                value -= 128;

            int day;
            int position;
            // Ids outside the three blocks, or at offsets 6–9 within a day, are silently ignored.
            if (!TryGetDayAndPosition(dataPointId, out day, out position))
                return;

            TimeResponseModel item = outputs.Find(x => x.Day == day);
            // Position 0–5 selects the field in the order a_on, a_off, b_on, b_off, c_on, c_off.
            switch (position)
            {
                case 0: item.a_on = value; break;
                case 1: item.a_off = value; break;
                case 2: item.b_on = value; break;
                case 3: item.b_off = value; break;
                case 4: item.c_on = value; break;
                case 5: item.c_off = value; break;
            }
        }

        /// <summary>
        /// Maps a datapoint id to a day and slot by trying each block base. For example, 473: 473 −
        /// 400 = 73 is not below 70, but 473 − 470 = 3 gives day 21 + 0 = 21 and position 3
        /// (b_off). 425 gives offset 25, so day 23 and position 5 (c_off). 406 is rejected because
        /// 6 % 10 is not below 6.
        /// </summary>
        private static bool TryGetDayAndPosition(int dataPointId, out int day, out int position)
        {
            foreach (int start in timePointBlocks)
            {
                int offset = dataPointId - start;
                // Offsets below 70 cover seven days of ten ids each; only the first six ids of
                // each day are slots.
                if (offset >= 0 && offset < 70 && offset % 10 < 6)
                {
                    day = 21 + offset / 10;
                    position = offset % 10;
                    return true;
                }
            }
            day = 0;
            position = 0;
            return false;
        }

        /// <summary>
        /// For RDO244, only zones 1 and 21 do anything here. Other devices read the zone and then
        /// clear it day by day through DomainTimeSetter. ClearCollectors runs afterwards in both
        /// cases, so later calls create fresh collectors.
        /// </summary>
        public void Clear(int zone)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                if (zone == 1)
                    ClearRDO244Zone(ZoneType.HeatingCircuit);
                if (zone == 21)
                    ClearRDO244Zone(ZoneType.DHWCircuit);
            }
            else
            {
                // Get also empties outputs; this earlier clear has no effect beyond that one.
                outputs.Clear();
                Get(zone);
                // Removing before adding keeps exactly one subscription when the block's methods
                // run repeatedly.
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                if (DTSetter == null)
                    DTSetter = new DomainTimeSetter(ApplicationManager.Instance.Device);
                for (int i = 0; i < 7; i++)
                {
                    // zoneElement is 33 + i, the same day + 12 addressing that the other requests
                    // use (day 21 → 33).
                    ClearElement(zone, 21 + i, 33 + i);
                }
            }
            ClearCollectors();
        }

        /// <summary>
        /// Repeatedly reads the zone, writes 255 to every slot that is not yet empty, and reads
        /// again until none remain. retries starts at 25 and the message is checked before the
        /// decrement, so a zone that never clears gets 26 passes and then one message box listing
        /// the ids still set.
        /// </summary>
        public void ClearRDO244Zone(ZoneType zone)
        {
            List<int> points = null;
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            int retries = 25;
            do
            {
                // Get clears outputs and rebuilds the placeholders each pass, so every pass starts
                // from a fresh reading.
                if (zone == ZoneType.HeatingCircuit)
                    Get(1);
                if (zone == ZoneType.DHWCircuit)
                    Get(21);
                // For the free zone, the placeholders built here are discarded at once, because
                // GetFreeTime clears outputs and prepares its own.
                if (zone == ZoneType.FreeCircuit)
                {
                    PrepareOutputListForRDO244(outputs, (int)ZoneType.FreeCircuit);
                    GetFreeTime();
                }
                // Must follow the read, because it inspects the values that read just filled in.
                points = CollectPointsToClear(zone);
                if (pointsetter == null)
                {
                    pointsetter = new DPByIDSetter(ApplicationManager.Instance.Device);
                    // The timeout is set only when the setter is first created; a setter that
                    // already exists keeps its earlier value.
                    pointsetter.Requesttimeout = interval;
                }
                foreach (int point in points)
                {
                    pointsetter.Run(point, 255);
                }
                if (retries == 0)
                {
                    string failed = "";
                    foreach (int point in points)
                    {
                        failed += point.ToString();
                    }
                    // If the final pass found nothing left, it stops without a message.
                    if (points.Count <= 0)
                        break;
                    System.Windows.MessageBox.Show("Unable to clear datapoints: " + failed);
                    break;
                }
                retries--;
            }
            while (points.Count != 0);
            ClearCollectors();
        }

        /// <summary>
        /// Indexes outputs by position (day 21 → index 0), so outputs must hold the seven
        /// placeholders in day order, as PrepareOutputListForRDO244 builds them. Slot numbers 1–6
        /// go to RDO244ClockHelper in the order a_on…c_off.
        /// </summary>
        private List<int> CollectPointsToClear(ZoneType zone)
        {
            List<int> points = new List<int>();
            for (int day = 21; day < 28; day++)
            {
                TimeResponseModel item = outputs[day - 21];
                if (!IsEmpty(item.a_on))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 1, zone));
                if (!IsEmpty(item.a_off))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 2, zone));
                if (!IsEmpty(item.b_on))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 3, zone));
                if (!IsEmpty(item.b_off))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 4, zone));
                if (!IsEmpty(item.c_on))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 5, zone));
                if (!IsEmpty(item.c_off))
                    points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 6, zone));
            }
            return points;
        }

        /// <summary>
        /// A slot holding 127 or 255 counts as already cleared. The -1 of an unread slot does not,
        /// so unread slots are written too.
        /// </summary>
        private bool IsEmpty(int val)
        {
            if (val == 127)
                return true;
            if (val == 255)
                return true;
            return false;
        }

        /// <summary>
        /// Non-RDO244 clear for one day, with no retry limit. It requests the day until an entry
        /// arrives, and while that entry is not cleared it removes it and sends DTSetter.Clear, so
        /// the next pass waits for a fresh reading. It exits only once isclear accepts a reply.
        /// </summary>
        private void ClearElement(int zone, int day, int zoneElement)
        {
            collector = new ClockProgramGetter(ApplicationManager.Instance.Device);
            while (true)
            {
                TimeResponseModel item = outputs.Find(x => x.applicationId == zone && x.Day == day);
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                    item = outputs.Find(x => x.Day == day);

                if (item == null)
                {
                    lastAskedAppId = zone;
                    collector.Run(zone, zoneElement, interval);
                }
                else
                {
                    if (isclear(item))
                        break;
                    outputs.Remove(item);
                    DTSetter.Clear(zone, zoneElement, interval);
                }
                if (ApplicationManager.Instance.IsModemConnected)
                    Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// Cleared means every on slot reads 255 and every off slot reads 127, the same pair that
        /// SetZoneElement produces when it writes 255 into an off slot.
        /// </summary>
        private bool isclear(TimeResponseModel odp)
        {
            foreach (int point in odp.GetListOfOnPoints())
            {
                if (point != 255)
                    return false;
            }
            foreach (int point in odp.GetListOfOffPoints())
            {
                if (point != 127)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies one zone's week onto another; copying a zone onto itself returns immediately.
        /// </summary>
        public void Copy(int sourceZone, int destZone)
        {
            if (sourceZone == destZone)
                return;
            outputs.Clear();
            Get(sourceZone);
            // Without application ids, replies for both zones would look alike in outputs. So the
            // source days are snapshotted through GetCopy before the destination is read, and the
            // comparison works against the snapshot.
            if (!isAppIdSupported())
            {
                List<TimeResponseModel> source = new List<TimeResponseModel>();
                foreach (TimeResponseModel item in outputs)
                {
                    source.Add(item.GetCopy(sourceZone));
                }
                outputs.Clear();
                Get(destZone);
                for (int day = 21; day < 28; day++)
                {
                    SetCopiedElement(source, destZone, day);
                }
            }
            else
            {
                // Get(destZone) clears outputs first, so the source entries read just above are
                // gone. SetCopiedElement then requests the source days again through collector.
                Get(destZone);
                for (int day = 21; day < 28; day++)
                {
                    SetCopiedElement(sourceZone, destZone, day);
                }
            }
            ClearCollectors();
        }

        /// <summary>
        /// Makes the destination day match the snapshot, with at most 100 passes. It compares
        /// against the newest entry for the day that has data; if they differ, it removes that
        /// entry and writes the source values, then reads again on the next pass.
        /// </summary>
        private void SetCopiedElement(List<TimeResponseModel> sourceDays, int destZone, int day)
        {
            collector = new ClockProgramGetter(ApplicationManager.Instance.Device);
            TimeResponseModel source = sourceDays.Find(x => x.Day == day);
            TimeResponseModel actual;
            int retries = 100;
            while (retries > 0)
            {
                if (outputs == null)
                    outputs = new List<TimeResponseModel>();
                // FindLast picks the most recent reply, because the handler appends and a day can
                // hold older entries.
                actual = outputs.FindLast(x => x.Day == day && x.data != null);
                if (actual == null)
                {
                    lastAskedAppId = destZone;
                    collector.Run(destZone, day + 12, interval);
                }
                else
                {
                    if (CheckIfTheSame(source, actual))
                        return;
                    outputs.Remove(actual);
                    if (source != null && source.data != null)
                    {
                        List<int> values = source.data as List<int>;
                        // Reads the source's raw list (indices 1–6), not its fields, and adds 128
                        // to each off time, as the other writers do.
                        ApplicationManager.Instance.Device.SetDomainTime(destZone, day + 12, values[1], values[2] + 128, values[3], values[4] + 128, values[5], values[6] + 128);
                    }
                }
                retries--;
                if (ApplicationManager.Instance.IsModemConnected)
                    Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// Reads all seven days of one zone into outputs, which it empties or creates first. For
        /// RDO244 it preloads placeholders and uses a datapoint getter; other devices use a clock
        /// program getter. Later set, clear and copy steps depend on the collectors created here.
        /// </summary>
        public void Get(int zone)
        {
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            lastAskedAppId = zone;
            if (outputs == null)
                outputs = new List<TimeResponseModel>();
            else
                outputs.Clear();
            CommunicationManager.SendNext(false);
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                PrepareOutputListForRDO244(outputs, zone);
                DPCollector = new DPByIDGetter(ApplicationManager.Instance.Device);
            }
            else
            {
                collector = new ClockProgramGetter(ApplicationManager.Instance.Device);
            }
            for (int day = 21; day < 28; day++)
            {
                GetElement(zone, day);
            }
        }

        /// <summary>
        /// Dropping the collectors makes the next operation build new ones against the current
        /// device.
        /// </summary>
        public void ClearCollectors()
        {
            DPCollector = null;
            collector = null;
            FTCollector = null;
        }

        /// <summary>
        /// Builds seven entries for days 21–27 with every slot at -1, which marks a slot as not yet
        /// read. Does nothing unless the device is RDO244. Several loops depend on one entry per
        /// day in day order.
        /// </summary>
        public static void PrepareOutputListForRDO244(List<TimeResponseModel> outputs, int zone = 1)
        {
            if (ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                return;
            for (int day = 21; day < 28; day++)
            {
                TimeResponseModel item = new TimeResponseModel();
                item.applicationId = zone;
                item.Day = day;
                item.a_on = -1;
                item.a_off = -1;
                item.b_on = -1;
                item.b_off = -1;
                item.c_on = -1;
                item.c_off = -1;
                item.isDisplayed = true;
                outputs.Add(item);
            }
        }

        /// <summary>
        /// Reads the free-time program for days 21–27. lastAskedAppId is set to 0, so RCM311
        /// replies are stamped with zone 0. On RDO244 the free zone is filled point by point; other
        /// devices use FreeTimeClockGetter.
        /// </summary>
        public void GetFreeTime()
        {
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            lastAskedAppId = 0;
            if (outputs == null)
                outputs = new List<TimeResponseModel>();
            else
                outputs.Clear();
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                PrepareOutputListForRDO244(outputs, (int)ZoneType.FreeCircuit);
            else if (FTCollector == null)
                FTCollector = new FreeTimeClockGetter(ApplicationManager.Instance.Device);
            for (int day = 21; day < 28; day++)
            {
                GetFreeTimeElement(day);
            }
        }

        /// <summary>
        /// At most six request rounds (attempts 0–5). Each round looks the day up again and
        /// requests it only while it is missing or, on RDO244, still has a -1 slot.
        /// </summary>
        private void GetFreeTimeElement(int day)
        {
            int attempts = 0;
            TimeResponseModel item = null;
            CommunicationManager.SendNext(false);
            for (; (item == null || IsIncomplete(item)) && attempts <= 5; attempts++)
            {
                item = outputs.Find(x => x.Day == day);
                if (item == null || IsIncomplete(item))
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                        GetRDO244FreeTimeElement(item, day);
                    else
                        FTCollector.Run(day + 12, interval);
                }
            }
            if (attempts >= 10 && ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                outputs.Add(emptyItem(0, day));
        }

        /// <summary>
        /// Requests only the free-zone slots still at -1, so repeated rounds narrow down to the
        /// values that have not arrived. A null entry is treated as fully unread.
        /// </summary>
        private void GetRDO244FreeTimeElement(TimeResponseModel odp, int day)
        {
            List<int> points = new List<int>();
            if (odp == null)
                odp = emptyItem(0, day);
            if (odp.a_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.FreeCircuit));
            if (odp.a_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.FreeCircuit));
            if (odp.b_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.FreeCircuit));
            if (odp.b_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.FreeCircuit));
            if (odp.c_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.FreeCircuit));
            if (odp.c_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.FreeCircuit));
            // The timeout is reapplied on every call, unlike pointsetter, whose timeout is set
            // only once.
            if (DPCollector == null)
                DPCollector = new DPByIDGetter(ApplicationManager.Instance.Device);
            DPCollector.Requesttimeout = interval;
            foreach (int point in points)
            {
                DPCollector.Run(point);
            }
        }

        /// <summary>
        /// Reads one day of a zone with at most six rounds, pausing 100 ms between rounds while the
        /// modem is connected. On RCM311 the day alone identifies the entry.
        /// </summary>
        private void GetElement(int zone, int day)
        {
            TimeResponseModel item = null;
            int attempts = 0;
            while ((item == null || IsIncomplete(item)) && attempts <= 5)
            {
                item = outputs.Find(x => x.applicationId == zone && x.Day == day);
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                    item = outputs.Find(x => x.Day == day);

                if (item == null || IsIncomplete(item))
                {
                    lastAskedAppId = zone;
                    // On RDO244, only zones 1 and 21 have a reader. For other zones nothing is
                    // requested, and the loop simply spends its rounds.
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (zone == 1)
                            GetRDO244HeatingCircuitElement(item, day);
                        if (zone == 21)
                            GetRDO244DHWElement(item, day);
                    }
                    else
                    {
                        collector.Run(zone, day + 12, interval);
                    }
                }
                attempts++;
                if (ApplicationManager.Instance.IsModemConnected)
                    Task.Delay(100).Wait();
            }
            if (attempts >= 10 && ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                outputs.Add(emptyItem(zone, day));
        }

        /// <summary>
        /// Builds the datapoint ids of the DHW slots still at -1 and requests each one; values
        /// arrive through the handler into the placeholder.
        /// </summary>
        private void GetRDO244DHWElement(TimeResponseModel odp, int day)
        {
            List<int> points = new List<int>();
            if (odp == null)
                odp = emptyItem(21, day);
            if (odp.a_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.DHWCircuit));
            if (odp.a_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.DHWCircuit));
            if (odp.b_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.DHWCircuit));
            if (odp.b_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.DHWCircuit));
            if (odp.c_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.DHWCircuit));
            if (odp.c_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.DHWCircuit));
            if (DPCollector == null)
                DPCollector = new DPByIDGetter(ApplicationManager.Instance.Device);
            DPCollector.Requesttimeout = interval;
            foreach (int point in points)
            {
                DPCollector.Run(point);
            }
        }

        /// <summary>
        /// Heating-circuit counterpart of the DHW reader. It uses DPCollector without creating one,
        /// so a collector must already exist, as Get creates for RDO244.
        /// </summary>
        private void GetRDO244HeatingCircuitElement(TimeResponseModel odp, int day)
        {
            List<int> points = new List<int>();
            if (odp == null)
                odp = emptyItem(21, day);
            if (odp.a_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.HeatingCircuit));
            if (odp.a_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.HeatingCircuit));
            if (odp.b_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.HeatingCircuit));
            if (odp.b_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.HeatingCircuit));
            if (odp.c_on == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.HeatingCircuit));
            if (odp.c_off == -1)
                points.Add(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.HeatingCircuit));
            DPCollector.Requesttimeout = interval;
            foreach (int point in points)
            {
                DPCollector.Run(point);
            }
        }

        /// <summary>
        /// Only RDO244 entries can be incomplete, and only while a slot is still -1. For other
        /// devices, and for null, it returns false, so callers test null separately.
        /// </summary>
        private bool IsIncomplete(TimeResponseModel odp)
        {
            if (ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                return false;
            if (odp == null)
                return false;
            if (odp.a_on == -1)
                return true;
            if (odp.a_off == -1)
                return true;
            if (odp.b_on == -1)
                return true;
            if (odp.b_off == -1)
                return true;
            if (odp.c_on == -1)
                return true;
            if (odp.c_off == -1)
                return true;
            return false;
        }

        /// <summary>
        /// Placeholder with all six slots set to -1, which counts as unread.
        /// </summary>
        private TimeResponseModel emptyItem(int zone, int day)
        {
            TimeResponseModel item = new TimeResponseModel() { applicationId = zone, Day = day };
            item.a_on = item.a_off = item.b_on = item.b_off = item.c_on = item.c_off = -1;
            return item;
        }

        /// <summary>
        /// Writes a week to one zone. It reads the zone first, optionally keeps some device slots
        /// via CorrectValues, then sets each day, compares against a fresh reading and rewrites
        /// until they match or retries run out.
        /// </summary>
        public void SetZone(int zone, List<TimeResponseModel> values, List<TimeResponseSendModel> excepts = null)
        {
            // Setting outputs to null makes Get create a new list rather than clear one that
            // callers may hold.
            outputs = null;
            lastAskedAppId = zone;
            Get(zone);
            if (excepts != null)
                CorrectValues(values, excepts, zone);
            if (collector == null)
                collector = new ClockProgramGetter(ApplicationManager.Instance.Device);
            if (DTSetter == null)
                DTSetter = new DomainTimeSetter(ApplicationManager.Instance.Device);
            for (int day = 21; day < 28; day++)
            {
                SetZoneElement(zone, day, values);
            }
            ClearCollectors();
        }

        /// <summary>
        /// For each exception entry whose flags are set, it overwrites the chosen pairs in values
        /// with the device's current readings, so those pairs are written back unchanged. It waits
        /// without a limit for each needed day. values must contain an entry whose Day equals
        /// Recordnum. Skipped on RDO244.
        /// </summary>
        private void CorrectValues(List<TimeResponseModel> values, List<TimeResponseSendModel> excepts, int zone)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                return;
            collector = new ClockProgramGetter(ApplicationManager.Instance.Device);
            foreach (TimeResponseSendModel corr in excepts)
            {
                if (corr.firstonoff || corr.secondonoff || corr.thirdonoff)
                {
                    TimeResponseModel target = values.Find(x => x.Day == corr.Recordnum);
                    TimeResponseModel actual = null;
                    do
                    {
                        actual = outputs.Find(x => x.applicationId == zone && x.Day == corr.Recordnum);
                        if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                            actual = outputs.Find(x => x.Day == corr.Recordnum);
                        if (actual == null)
                        {
                            // Recordnum is used as a day number here, addressed as Recordnum + 12
                            // like the other day requests.
                            collector.Run(zone, corr.Recordnum + 12, interval);
                            if (ApplicationManager.Instance.IsModemConnected)
                                Task.Delay(100).Wait();
                        }
                    }
                    while (actual == null);

                    if (corr.firstonoff)
                    {
                        target.a_on = actual.a_on;
                        target.a_off = actual.a_off;
                    }
                    if (corr.secondonoff)
                    {
                        target.b_on = actual.b_on;
                        target.b_off = actual.b_off;
                    }
                    if (corr.thirdonoff)
                    {
                        target.c_on = actual.c_on;
                        target.c_off = actual.c_off;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the free-time week after reading it into a fresh outputs list. Unlike SetZone, it
        /// does not call ClearCollectors at the end.
        /// </summary>
        public void SetFreeTimeZone(List<TimeResponseModel> values)
        {
            outputs = null;
            GetFreeTime();
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            ftsetter = new FreeTimeSetter(ApplicationManager.Instance.Device);
            for (int day = 21; day < 28; day++)
            {
                SetFreeTimeElement(day, values);
            }
        }

        /// <summary>
        /// Up to 25 passes. Each pass either reads the day or, when a full reading exists,
        /// validates, compares and writes. Both branches count a retry, so the write is verified on
        /// the next pass.
        /// </summary>
        private void SetZoneElement(int zone, int day, List<TimeResponseModel> values)
        {
            TimeResponseModel actual;
            TimeResponseModel source = values.Find(x => x.applicationId == zone && x.Day == day);
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                source = values.Find(x => x.Day == day);

            int retries = 25;
            while (retries > 0)
            {
                actual = outputs.Find(x => x.applicationId == zone && x.Day == day);
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                    actual = outputs.Find(x => x.Day == day);

                if (actual == null || IsIncomplete(actual))
                {
                    lastAskedAppId = zone;
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (zone == 1)
                            GetRDO244HeatingCircuitElement(actual, day);
                        if (zone == 21)
                            GetRDO244DHWElement(actual, day);
                    }
                    else
                    {
                        collector.Run(zone, day + 12, interval);
                    }
                    retries--;
                }
                else
                {
                    // An invalid source day stops this day without any write.
                    if (!CheckIfValid(source))
                        return;
                    if (CheckIfTheSame(actual, source))
                        return;
                    // For non-RDO244, removing the reading makes the next pass wait for a fresh
                    // reply. The RDO244 placeholder stays and is updated field by field.
                    if (ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                        outputs.Remove(actual);
                    // Turns 255 into 127 before writing, so, for example, an off time of 255 is
                    // sent as 127 + 128 = 255 and reads back as 127, which matches what isclear
                    // expects.
                    if (source.a_off == 255)
                        source.a_off = 127;
                    if (source.b_off == 255)
                        source.b_off = 127;
                    if (source.c_off == 255)
                        source.c_off = 127;

                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                    {
                        if (pointsetter == null)
                        {
                            pointsetter = new DPByIDSetter(ApplicationManager.Instance.Device);
                            pointsetter.Requesttimeout = interval;
                        }
                        if (zone == 1)
                        {
                            SetRDO244HeatingCircuitElement(actual, source, day);
                            // The reader requests only slots still at -1; the changed values come
                            // back through the handler, which overwrites the placeholder fields.
                            GetRDO244HeatingCircuitElement(actual, day);
                        }
                        if (zone == 21)
                        {
                            SetRDO244DHWElement(actual, source, day);
                            GetRDO244DHWElement(actual, day);
                        }
                    }
                    else
                    {
                        // Adds 128 to each off time. For example, off 40 is sent as 168, and the
                        // RDO244 path strips it back to 40 on the way in.
                        DTSetter.Run(zone, day + 12, interval, source.a_on, source.a_off + 128, source.b_on, source.b_off + 128, source.c_on, source.c_off + 128);
                    }
                    retries--;
                }
                if (ApplicationManager.Instance.IsModemConnected)
                    Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// Writes only the DHW slots that differ from the current reading, with 128 added to off
        /// times.
        /// </summary>
        private void SetRDO244DHWElement(TimeResponseModel actual, TimeResponseModel source, int day)
        {
            if (source.a_on != actual.a_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.DHWCircuit), source.a_on);
            if (source.a_off != actual.a_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.DHWCircuit), source.a_off + 128);
            if (source.b_on != actual.b_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.DHWCircuit), source.b_on);
            if (source.b_off != actual.b_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.DHWCircuit), source.b_off + 128);
            if (source.c_on != actual.c_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.DHWCircuit), source.c_on);
            if (source.c_off != actual.c_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.DHWCircuit), source.c_off + 128);
        }

        /// <summary>
        /// Writes only the heating-circuit slots that differ from the current reading, with off
        /// times offset by 128.
        /// </summary>
        private void SetRDO244HeatingCircuitElement(TimeResponseModel actual, TimeResponseModel source, int day)
        {
            if (source.a_on != actual.a_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.HeatingCircuit), source.a_on);
            if (source.a_off != actual.a_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.HeatingCircuit), source.a_off + 128);
            if (source.b_on != actual.b_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.HeatingCircuit), source.b_on);
            if (source.b_off != actual.b_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.HeatingCircuit), source.b_off + 128);
            if (source.c_on != actual.c_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.HeatingCircuit), source.c_on);
            if (source.c_off != actual.c_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.HeatingCircuit), source.c_off + 128);
        }

        /// <summary>
        /// A pair passes when its on time is below its off time. Otherwise the a and b pairs pass
        /// only if both values are 127 or 255. For example, on 50 and off 40 fails, while on 255
        /// and off 127 passes.
        /// </summary>
        private bool CheckIfValid(TimeResponseModel src)
        {
            if (src.a_on >= src.a_off)
            {
                if (src.a_on != 127 && src.a_on != 255 || src.a_off != 127 && src.a_off != 255)
                    return false;
            }
            if (src.b_on >= src.b_off)
            {
                if (src.b_on != 255 && src.b_on != 127 || src.b_off != 127 && src.b_off != 255)
                    return false;
            }
            if (src.c_on >= src.c_off)
            {
                // Here the c_off != 255 test sits outside the parentheses, so this pair groups its
                // conditions differently from the a and b pairs.
                if ((src.c_on != 255 && src.c_on != 127 || src.c_off != 127) && src.c_off != 255)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets one free-time day with no retry limit. It loops until the reading equals the source
        /// or the source fails validation, pausing 100 ms per pass while the modem is connected.
        /// </summary>
        private void SetFreeTimeElement(int day, List<TimeResponseModel> values)
        {
            TimeResponseModel actual;
            TimeResponseModel source;
            while (true)
            {
                source = values.Find(x => x.Day == day);
                actual = outputs.Find(x => x.Day == day);
                if (actual == null || IsIncomplete(actual))
                {
                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                        GetRDO244FreeTimeElement(actual, day);
                    else
                        FTCollector.Run(day + 12, ApplicationManager.Instance.TimeoutInterval);
                }
                else
                {
                    if (!CheckIfValid(source))
                        return;
                    if (CheckIfTheSame(actual, source))
                        return;
                    if (ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
                    {
                        outputs.Remove(actual);
                        List<int> data = source.data as List<int>;
                        // The non-RDO244 path sends the source's raw list (indices 1–6) with
                        // ApplicationManager's timeout rather than the cached interval.
                        ftsetter.Run(day + 12, ApplicationManager.Instance.TimeoutInterval, data[1], data[2] + 128, data[3], data[4] + 128, data[5], data[6] + 128);
                    }
                    else
                    {
                        if (pointsetter == null)
                        {
                            pointsetter = new DPByIDSetter(ApplicationManager.Instance.Device);
                            pointsetter.Requesttimeout = interval;
                        }
                        SetRDO244FreeTimeElement(actual, source, day);
                        GetRDO244FreeTimeElement(actual, day);
                    }
                }
                if (ApplicationManager.Instance.IsModemConnected)
                    Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// Writes only the free-zone slots that differ from the current reading, with 128 added to
        /// off times.
        /// </summary>
        private void SetRDO244FreeTimeElement(TimeResponseModel actual, TimeResponseModel source, int day)
        {
            if (source.a_on != actual.a_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 1, ZoneType.FreeCircuit), source.a_on);
            if (source.a_off != actual.a_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 2, ZoneType.FreeCircuit), source.a_off + 128);
            if (source.b_on != actual.b_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 3, ZoneType.FreeCircuit), source.b_on);
            if (source.b_off != actual.b_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 4, ZoneType.FreeCircuit), source.b_off + 128);
            if (source.c_on != actual.c_on)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 5, ZoneType.FreeCircuit), source.c_on);
            if (source.c_off != actual.c_off)
                pointsetter.Run(RDO244ClockHelper.DayZoneToDataPointID(day, 6, ZoneType.FreeCircuit), source.c_off + 128);
        }

        /// <summary>
        /// Used when zones are distinguishable by application id. It loops without a limit,
        /// requesting the source day first and then the destination day, until both entries are
        /// present and equal. Otherwise it removes the destination and writes the source's values.
        /// </summary>
        private void SetCopiedElement(int sourceZone, int destZone, int day)
        {
            TimeResponseModel source;
            TimeResponseModel dest;
            while (true)
            {
                source = outputs.Find(x => x.applicationId == sourceZone && x.Day == day);
                dest = outputs.Find(x => x.applicationId == destZone && x.Day == day);
                if (source == null)
                {
                    lastAskedAppId = sourceZone;
                    collector.Run(sourceZone, day + 12, interval);
                }
                else if (dest == null)
                {
                    lastAskedAppId = destZone;
                    collector.Run(destZone, day + 12, interval);
                }
                else
                {
                    if (CheckIfTheSame(source, dest))
                        return;
                    if (ApplicationManager.Instance.IsModemConnected)
                        Task.Delay(100).Wait();
                    outputs.Remove(dest);
                    List<int> data = source.data as List<int>;
                    // A source payload with fewer than seven values cannot be copied, so the
                    // source day is requested again.
                    if (data.Count < 7)
                        collector.Run(sourceZone, day + 12, interval);
                    else
                        ApplicationManager.Instance.Device.SetDomainTime(destZone, day + 12, data[1], data[2] + 128, data[3], data[4] + 128, data[5], data[6] + 128);
                }
            }
        }

        /// <summary>
        /// Compares all six slots. On RDO244, after a boolean-true value, the slot recorded in
        /// setDP takes the value from dst, so that one slot is excluded from this comparison. This
        /// mutates src, and setDP is reset so the adjustment happens only once.
        /// </summary>
        private bool CheckIfTheSame(TimeResponseModel src, TimeResponseModel dst)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244 && setDP != 0)
            {
                int day = 0;
                int position = 0;
                // Positions from this helper run 1–6 (a_on…c_off), unlike the 0–5 positions of
                // TryGetDayAndPosition.
                RDO244ClockHelper.DataPointIDToDayAndPosition(setDP, out day, out position);
                setDP = 0;
                if (day == src.Day)
                {
                    if (position == 1 && src.a_on != dst.a_on)
                        src.a_on = dst.a_on;
                    if (position == 2 && src.a_off != dst.a_off)
                        src.a_off = dst.a_off;
                    if (position == 3 && src.b_on != dst.b_on)
                        src.b_on = dst.b_on;
                    if (position == 4 && src.b_off != dst.b_off)
                        src.b_off = dst.b_off;
                    if (position == 5 && src.c_on != dst.c_on)
                        src.c_on = dst.c_on;
                    if (position == 6 && src.c_off != dst.c_off)
                        src.c_off = dst.c_off;
                }
            }
            if (src.a_on != dst.a_on)
                return false;
            if (src.a_off != dst.a_off)
                return false;
            if (src.b_on != dst.b_on)
                return false;
            if (src.b_off != dst.b_off)
                return false;
            if (src.c_on != dst.c_on)
                return false;
            if (src.c_off != dst.c_off)
                return false;
            return true;
        }

        /// <summary>
        /// Read once, when the block is constructed; later changes to TimeoutInterval affect only
        /// the paths that read it directly.
        /// </summary>
        private int interval = ApplicationManager.Instance.TimeoutInterval;
        /// <summary>
        /// Shared result list that the event handler fills and every read, compare and write loop
        /// searches; each public read resets it.
        /// </summary>
        public List<TimeResponseModel> outputs = new List<TimeResponseModel>();
    }
}

/*
 * Reads weekly clock schedules from the controller and appends them as formatted tables to the
 * report file at ExtSettings.tableStringPath. Grab runs the sequence: it subscribes
 * Device_PrepairedDataEvent, shortens the queue timeout, and then either reads three RDO244 blocks
 * through ClockBlock or calls GetCurrentZone for each heating and DHW circuit, plus
 * GetFreeTimeZone for some types. Replies arrive through the event handler. It forwards circuit
 * configuration to CircuitManager and turns each list of ints into a TimeResponseModel in the
 * shared outputs list, guarded by _lockObject. The getters then poll that list, ask again for
 * missing days through fillEmptyFields, and print it with WriteTimesToFile, while CancelPending is
 * checked between steps.
 */
namespace SOLDERIA.Helpers
{
    using SOLDERIA.Converters;
    using SOLDERIA.Data;
    using SOLDERIA.DevCommands;
    using SOLDERIA.Enums;
    using SOLDERIA.Resources;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SOLDERIA.Models;
    using SOLDERIA.BlockComm;
    using SOLDERIA.Devices;

    /// <summary>
    /// Reads the weekly on/off tables from the controller and appends them, formatted per day, to
    /// the text report file.
    /// </summary>
    public sealed class ClockGrabber : IGrabber, IDisposable
    {
        /// <summary>
        /// Backing field of CancelPending. Nothing in this class resets it, so once it is set,
        /// every later Grab returns at its first check.
        /// </summary>
        private bool cancelPending;
        /// <summary>
        /// Reply rows for the zone or block being read. GetCurrentZone and GetFreeTimeZone replace
        /// it with a new list, the event handler adds to it, and it is cleared after each table is
        /// written.
        /// </summary>
        private List<TimeResponseModel> outputs;
        /// <summary>
        /// Turns each stored on and off integer into the text printed in the report rows.
        /// </summary>
        private IntToTimeConverter conv = new IntToTimeConverter();
        private bool disposedValue;
        /// <summary>
        /// Application id last requested on an RCM311, already lowered by one. The handler stamps
        /// it on every reply from that device type in place of the reply's own application id.
        /// </summary>
        private int LastAskedAppId;
        /// <summary>
        /// Guards outputs between the event handler, which adds rows, and the fill and write
        /// methods, which read them.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Zone information is loaded synchronously at construction, so creating the grabber
        /// already talks to the device.
        /// </summary>
        public ClockGrabber()
        {
            // RDO244 gets its zones from SetZonesForRDO244, and every other type calls
            // GetZoneInfoSync.
            if(ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
                CircuitManager.SetZonesForRDO244();
            else
                CircuitManager.GetZoneInfoSync();
        }

        /// <summary>
        /// zone is the number being read, already lowered by one on an RCM311. day is the request
        /// number 33 to 39 from GetCurrentZone, or 0 to 6 from GetFreeTimeZone.
        /// </summary>
        public delegate void ActualPtHandler(int zone, int day);

        /// <summary>
        /// Raised just before each first day request, so a caller can show which zone and day are
        /// in progress.
        /// </summary>
        public event ActualPtHandler ActualPt;

        public bool CancelPending
        {
            get { return cancelPending; }
            set { this.cancelPending = value; }
        }

        /// <summary>
        /// Each block checks CancelPending before asking the device; a cancel returns early without
        /// restoring the queue timeout interval.
        /// </summary>
        public void Grab(bool downloadAll = false)
        {
            // The instance is read once here, and the same manager is used for every step and for
            // the final timeout restore.
            var manager = ApplicationManager.Instance;
            // Unsubscribe before subscribing so that repeated Grab calls never attach the handler
            // twice.
            manager.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            manager.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

            // The report uses the UI culture for the day names and number formats written below.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            // A modem link gets a 1500 ms queue timeout and its pending commands are cleared
            // first. A direct link is capped at 100 ms, but an interval that is already shorter is
            // left as it is.
            if (manager.IsModemConnected)
            {
                Timers.QueueTimeoutTimer.Interval = 1500;
                manager.Device.man.ClearQueue();
            }
            else
            if(Timers.QueueTimeoutTimer.Interval>100)
                Timers.QueueTimeoutTimer.Interval = 100;

            // The heading is appended before any device request, so a grab cancelled at once still
            // leaves this line in the file.
            using (var str = File.AppendText(ExtSettings.tableStringPath))
            {
                str.WriteLine(Resources.Clockprogram + ":");
            }

            if (manager.DeviceType == DevicesEnum.RDO244)
            {
                // One ClockBlock serves all three RDO244 blocks, and its collectors are cleared
                // only after the last one.
                var clockMan = new ClockBlock();
                outputs = new List<TimeResponseModel>();

                // The output list is prepared before every block, because the RDO244 reply handler
                // fills slots in it rather than appending.
                ClockBlock.PrepareOutputListForRDO244(outputs, 1);
                
                if (CancelPending) return;
                // Block 1 is printed as heating zone 1 and block 21 as DHW, the same numbering the
                // other branch uses for circuits.
                clockMan.Get(1);

                // A cancel after the request returns before the write below, so this block's rows
                // are never printed.
                if (CancelPending) return;

                using (var str = File.AppendText(ExtSettings.tableStringPath))
                {
                    string tempCircuit = "\nHEATING ZONE ";

                    {
                        // The label takes a 25-wide left-aligned column, followed by three On/Off
                        // header pairs, one for each of the a, b and c periods. The label starts
                        // with a newline, so a blank line comes before the header.
                        str.WriteLine(string.Format("\n\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}", tempCircuit + " 1", Resources.On, Resources.Off, tempCircuit));
                    }

                    // The unfiltered overload prints the first row found for each day, whatever
                    // its application id.
                    WriteTimesToFile(str);
                }

                // Clearing and preparing again gives the next block empty slots, so values from
                // block 1 cannot show up under DHW.
                outputs.Clear();

                ClockBlock.PrepareOutputListForRDO244(outputs, 1);

                if (CancelPending) return;
                clockMan.Get(21);

                if (CancelPending) return;

                using (var str = File.AppendText(ExtSettings.tableStringPath))
                {
                    string tempCircuit = "\nDHW: ";

                    str.WriteLine(string.Format("\n\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}", tempCircuit + " 1", Resources.On, Resources.Off, tempCircuit));

                    WriteTimesToFile(str);
                }

                outputs.Clear();
                ClockBlock.PrepareOutputListForRDO244(outputs, 1);

                if (CancelPending) return;
                // The third block reads the free time clock rather than a numbered circuit.
                clockMan.GetFreeTime();

                if (CancelPending) return;

                using (var str = File.AppendText(ExtSettings.tableStringPath))
                {
                    string tempCircuit = "\nFreeTimeClock:  ";

                    str.WriteLine(string.Format("\n\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}", tempCircuit + " 1", Resources.On, Resources.Off, tempCircuit));

                    WriteTimesToFile(str);
                }
                clockMan.ClearCollectors();

            }
            else
            {
                if (CancelPending) return;
                // Zone 1 is read whatever the configured circuit count is.
                GetCurrentZone(1);

                if (CancelPending) return;
                // RCM311 always reads three channels whatever its circuit count; other types read
                // one zone per configured heating circuit, up to seven.
                if (manager.NumberHeatingCircuits > 1 || manager.DeviceType == DevicesEnum.RCM311)
                    GetCurrentZone(2);

                if (manager.NumberHeatingCircuits > 2 || manager.DeviceType == DevicesEnum.RCM311)
                    GetCurrentZone(3);
                // Zones 4 to 7 are asked for only on types other than RCM311, one for each
                // configured heating circuit above three.
                if (manager.DeviceType != DevicesEnum.RCM311)
                {

                    if (CancelPending) return;
                    if (manager.NumberHeatingCircuits > 3)
                        GetCurrentZone(4);

                    if (CancelPending) return;
                    if (manager.NumberHeatingCircuits > 4)
                        GetCurrentZone(5);

                    if (CancelPending) return;
                    if (manager.NumberHeatingCircuits > 5)
                        GetCurrentZone(6);

                    if (CancelPending) return;
                    if (manager.NumberHeatingCircuits > 6)
                        GetCurrentZone(7);
                }
                // The DHW heading is written before the cancel check, so a cancel here leaves the
                // heading without rows.
                if (manager.DeviceType != DevicesEnum.RCM311)
                {
                    using (var str = File.AppendText(ExtSettings.tableStringPath))
                    {
                        str.WriteLine("DHW:");
                    }

                    if (CancelPending) return;
                    // Hot-water circuits are numbered from 21, so 21 to 24 are the first to fourth
                    // DHW circuits.
                    GetCurrentZone(21);


                    if (CancelPending) return;
                    // DHW 21 is always read, and 22 to 24 follow only when NumberDHWCircuits is
                    // above one, two and three.
                    if (manager.NumberDHWCircuits > 1)
                        GetCurrentZone(22);

                    if (CancelPending) return;
                    if (manager.NumberDHWCircuits > 2)
                        GetCurrentZone(23);

                    if (CancelPending) return;
                    if (manager.NumberDHWCircuits > 3)
                        GetCurrentZone(24);
                }



                // Only the ECR4xx, ECR4x2 and ECR3xx types get a free time clock section.
                if (manager.DeviceType == DevicesEnum.ECR4xx || manager.DeviceType == DevicesEnum.ECR4x2 || manager.DeviceType == DevicesEnum.ECR3xx)
                {

                    using (var str = File.AppendText(ExtSettings.tableStringPath))
                    {
                        str.WriteLine("\nFreeTimeClock: ");
                    }

                    if (CancelPending) return;

                    GetFreeTimeZone();
                }
                // Only this branch unsubscribes here; after the RDO244 branch the handler stays
                // attached until Dispose.
                manager.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            }
            // Reached only when no cancel happened. A cancelled grab leaves the shortened interval
            // in place.
            Timers.QueueTimeoutTimer.Interval = manager.TimeoutInterval;
        }

        /// <summary>
        /// Zone 1 on an RCM311 is sent as application 0; zones from 7 upward are ignored for that
        /// type.
        /// </summary>
        public void GetCurrentZone(int zone)
        {
            // The queue is emptied before each zone, so requests still pending for the previous
            // zone are not sent.
            ApplicationManager.Instance.Device.man.ClearQueue();
            // A fresh list per zone. For types other than RCM311, the zone filter in
            // WriteTimesToFile keeps a late reply from another zone out of this table.
            outputs = new List<TimeResponseModel>();
            // Each first request gets 2000 ms. Retries in fillEmptyFields use the queue timer
            // interval instead.
            int timeoutInterval = 2000;

            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                if (zone < 7)
                {
                    // For example, GetCurrentZone(3) on an RCM311 asks for application 2 and later
                    // prints CHANNEL 3.
                    zone = zone - 1;
                }
                else
                {
                    return;
                }
                LastAskedAppId = zone;
            }

            var clockGetter = new ClockProgramGetter(ApplicationManager.Instance.Device);
            // Requests 33 to 39 are the seven day tables; replies carry days 21 to 27, which the
            // retry step maps back with dayRequests[day - 21].
            for (int i = 33; i < 40; i++)
            {
                if (CancelPending) return;
                ActualPt?.Invoke(zone, i);
                clockGetter.Run(zone, i, timeoutInterval);
            }

            // Counts retry rounds. Five rounds of fillEmptyFields run, and the sixth pass breaks
            // out.
            int j = 0;
            // Waits until seven replies exist and Sunday is among them; missing days are requested
            // again at most five times, then the days that arrived are written.
            while (outputs.Count < 7 || !outputs.Exists(x => x.Day == 27))
            {
                if (CancelPending) return;
                if (ApplicationManager.Instance.IsModemConnected)
                {
                    // On a modem link, each retry round starts with a 100 ms pause; a direct link
                    // retries at once.
                    Task.Delay(100).Wait();
                }

                if (j < 5)
                {
                    fillEmptyFields(zone);
                }
                else
                {
                    break;
                }
                j++;
            }

            using (var str = File.AppendText(ExtSettings.tableStringPath))
            {
                // The raw id is kept for filtering rows, while zone is changed below only for the
                // printed label.
                int id = zone;

                string tempCircuit = "ZONE ";
                // Ids of 21 and above print as DHW 1, DHW 2 and so on, while the unchanged id
                // still filters the rows.
                if (zone >= 21)
                {
                    // For example, id 22 prints as " DHW " followed by 2, and its rows are still
                    // matched with applicationId 22.
                    zone -= 20;
                    tempCircuit = " DHW ";
                }
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                {
                    // The lowered RCM311 id is raised again for printing, so application 0 shows
                    // as CHANNEL 1.
                    zone = zone + 1;
                    tempCircuit = "CHANNEL ";
                }
                str.WriteLine(string.Format("\n\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}", tempCircuit + " " + zone, Resources.On, Resources.Off, tempCircuit));

                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                {
                    // RCM311 rows all carry LastAskedAppId, and the unfiltered overload prints the
                    // first row for each day.
                    WriteTimesToFile(str);
                }
                else
                {
                    WriteTimesToFile(str, id);
                }
                // Clearing inside the using block leaves outputs empty for the next zone, which
                // replaces it anyway.
                outputs.Clear();
            }
        }

        /// <summary>
        /// Each day must match zoneNumber, so a stray reply from another zone is not printed.
        /// </summary>
        private void WriteTimesToFile(StreamWriter w, int zoneNumber)
        {
            // The lock keeps the event handler from adding rows while the seven lookups run.
            lock (_lockObject)
            {
                // Days 21 to 27 stand for Monday to Sunday. A day with no matching row is left
                // out, so a table can have fewer than seven lines.
                var response = outputs.Find(x => x.Day == 21 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    // Each row prints the day name in the 25-wide column, then the a, b and c
                    // on/off times, matching the three header pairs.
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Monday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 22 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Tuesday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 23 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Wednesday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 24 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Thursday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 25 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Friday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 26 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Saturday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 27 && x.applicationId == zoneNumber);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Sunday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }
            }
        }

        /// <summary>
        /// Takes the first reply for each day regardless of application, so duplicate replies print
        /// only once.
        /// </summary>
        private void WriteTimesToFile(StreamWriter w)
        {
            // Same lock as the filtered overload, for the same reason.
            lock (_lockObject)
            {
                // Find returns the first match, so when two applications replied for one day, the
                // earlier reply wins.
                var response = outputs.Find(x => x.Day == 21);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Monday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 22);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Tuesday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 23);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Wednesday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 24);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Thursday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 25);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Friday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 26);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Saturday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }

                response = outputs.Find(x => x.Day == 27);

                if (response != null)
                {
                    w.WriteLine(string.Format("\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{3,-5}\t{4,-5}\t\t{5,-5}\t{6,-5}", Resources.Sunday, conv.Convert(response.a_on), conv.Convert(response.a_off), conv.Convert(response.b_on), conv.Convert(response.b_off), conv.Convert(response.c_on), conv.Convert(response.c_off)));
                }
            }
        }

        /// <summary>
        /// Reads the seven free time clock days through FreeTimeClockGetter with request numbers 33
        /// to 39, then prints them under a FreeTimeClock header. Unlike GetCurrentZone, it checks
        /// CancelPending only in the retry loop and not between the seven first requests.
        /// </summary>
        public void GetFreeTimeZone()
        {
            ApplicationManager.Instance.Device.man.ClearQueue();
            outputs = new List<TimeResponseModel>();
            FreeTimeClockGetter fg = new FreeTimeClockGetter(ApplicationManager.Instance.Device);
            for (int i = 0; i < 7; i++)
            {
                // The free time channel's application id is passed as the zone in progress reports.
                ActualPt?.Invoke(Commands.CommandManagerBase.FreeTimeAppId, i);
                // First requests wait ResponseTimeout, while the retries in the parameterless
                // fillEmptyFields use TimeoutInterval.
                fg.Run(33 + i, ApplicationManager.ResponseTimeout);
            }

            int j = 0;
            // The same completion rule as GetCurrentZone, with no modem pause between rounds.
            while (outputs.Count < 7 || !outputs.Exists(x => x.Day == 27))
            {
                if (CancelPending) return;
                if (j < 5)
                {
                    fillEmptyFields();
                }
                else
                {
                    break;
                }
                j++;
            }

            using (var str = File.AppendText(ExtSettings.tableStringPath))
            {
                // The header has the same layout as the zone headers, with the fixed label
                // FreeTimeClock.
                str.WriteLine(string.Format("\n\t {0,-25}: \t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}\t\t{1,-5}\t{2,-5}", "FreeTimeClock", Resources.On, Resources.Off));
                WriteTimesToFile(str);
            }
        }

        /// <summary>
        /// Asks again only for days with no reply yet; the first value of each reply's data is its
        /// day number from 21 to 27.
        /// </summary>
        private void fillEmptyFields(int zone)
        {
            // The two lists line up by position, so day d is asked for with dayRequests[d - 21].
            // For example, Wednesday 23 is index 2 and maps to request 35.
            List<int> missingDays = new List<int>() { 21, 22, 23, 24, 25, 26, 27 };
            List<int> dayRequests = new List<int>() { 33, 34, 35, 36, 37, 38, 39 };

            lock (_lockObject)
            {
                foreach (var item in outputs)
                {
                    List<int> temp = item.data as List<int>;

                    // A reply whose data is not a list of ints throws here.
                    missingDays.Remove(temp[0]);
                }
            }

            // With no day missing, no request is sent, but the caller still counts the round.
            if (missingDays.Count == 0)
                return;

            ClockProgramGetter cpg = new ClockProgramGetter(ApplicationManager.Instance.Device);

            foreach (var item in missingDays)
            {
                // When called from Grab, this timeout is the shortened queue interval: 1500 ms on
                // a modem, at most 100 ms otherwise.
                cpg.Run(zone, dayRequests[item - 21], (int)Timers.QueueTimeoutTimer.Interval);
            }
        }

        /// <summary>
        /// Has no early return when nothing is missing; the loop below then simply sends nothing.
        /// </summary>
        private void fillEmptyFields()
        {
            FreeTimeClockGetter fg = new FreeTimeClockGetter(ApplicationManager.Instance.Device);
            List<int> missingDays = new List<int>() { 21, 22, 23, 24, 25, 26, 27 };
            List<int> dayRequests = new List<int>() { 33, 34, 35, 36, 37, 38, 39 };

            lock (_lockObject)
            {
                foreach (var item in outputs)
                {
                    List<int> temp = item.data as List<int>;

                    missingDays.Remove(temp[0]);
                }
            }

            foreach (var item in missingDays)
            {
                // Retries use the manager's TimeoutInterval, not the shortened queue interval.
                fg.Run(dayRequests[item - 21], ApplicationManager.Instance.TimeoutInterval);
            }
        }

        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            // These three data points carry circuit configuration and are passed on rather than
            // stored as schedule rows.
            if (dataPointId == 350 || dataPointId == 351 || dataPointId == 389)
            {
                CircuitManager.SetCircuitData(dataPointId, data);
                return;
            }

            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                // On RDO244, only DATAPOINT replies from 400 to 675 are kept, and ClockBlock
                // places them into the prepared slots. Any other reply is dropped.
                if (cType == CommandTypeEnum.DATAPOINT && (dataPointId >= 400 && dataPointId <= 675))
                {
                    ClockBlock.SetTimeResponseValue(outputs, dataPointId, data);
                    return;
                }
            }
            else
            {
                // On every other type, each reply whose data is a list of ints becomes one row.
                TimeResponseModel res = new TimeResponseModel();

                res.applicationId = applicationId;

                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                    res.applicationId = LastAskedAppId;

                res.cType = cType;
                // data and rawData below are the same list object, so the clamping also changes
                // what fillEmptyFields later reads from item.data.
                res.data = data;
                res.dataPointId = dataPointId;
                res.isDisplayed = isDisplayed;

                List<int> rawData = data as List<int>;

                // Data that is not a List<int> adds no row.
                if (rawData != null)
                {
                    // Every value is clamped to no less than -1.
                    for (int i = 0; i < rawData.Count; i++)
                    {
                        // For example, -5 is stored as -1, while -1 and larger values stay
                        // unchanged.
                        if (rawData[i] < -1)
                        {
                            rawData[i] = -1;
                        }
                    }

                    // Expects at least seven values, day first then three on/off pairs; shorter
                    // lists throw.
                    res.Day = rawData[0];
                    res.a_on = rawData[1];
                    res.a_off = rawData[2];
                    res.b_on = rawData[3];
                    res.b_off = rawData[4];
                    res.c_on = rawData[5];
                    res.c_off = rawData[6];
                    lock (_lockObject)
                    {
                        // outputs is null after Dispose, so a late reply creates a new list
                        // instead of throwing.
                        if (outputs == null)
                            outputs = new List<TimeResponseModel>();
                        outputs.Add(res);
                    }
                }
            }
        }

        /// <summary>
        /// Only the managed cleanup runs, and only once; a second call does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // disposedValue makes the cleanup run once, even if Dispose is called again.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Removing a handler that Grab already removed has no effect, so this is
                    // needed mainly after the RDO244 branch.
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                    outputs = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ne változtasson ezen a kódon. Tegye be a 'Dispose(bool disposing)'-be a tisztítókódot.
            Dispose(true);
            // Runs the managed cleanup, then tells the garbage collector not to call a finalizer
            // for this object.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Holds a zone number and a reply list but exposes no members.
    /// </summary>
    internal sealed class ClockGrabberHelper
    {
        int zone;
        List<ResponseModel> outputs;

        public ClockGrabberHelper()
        {
            // Only the list is created here; zone keeps its default of zero.
            outputs = new List<ResponseModel>();
        }
    }
}

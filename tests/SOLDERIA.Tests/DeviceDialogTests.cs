using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SOLDERIA.BlockComm;
using SOLDERIA.DevCommands;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.ViewModels;
using SOLDERIA.WindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The device dialogs (set time, clock programs, holidays) through their models, as the
    /// windows' handlers call them, against the controller stand-in.
    /// </summary>
    [Collection("Controller")]
    public class DeviceDialogTests
    {
        private readonly ControllerStandIn controller;

        public DeviceDialogTests(ControllerStandIn controller)
        {
            this.controller = controller;
        }

        private DateTime StandInClock()
        {
            string line = controller.State().First(l => l.StartsWith("clock "));
            return DateTime.ParseExact(line.Substring(6), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        [Fact]
        public async Task ReadsSetsAndReadsBackTheDeviceTime()
        {
            DeviceLinkTests.Connect(controller);
            DateTime before = StandInClock();
            var model = new SetTimeWindowModel();
            try
            {
                // The wait ends once DeviceDate has a year above 1, which a default DateTime does
                // not have, so the model must have read the device clock by then.
                ControllerStandIn.WaitFor(() => model.DeviceDate.Year > 1);
                Assert.InRange(model.DeviceDate, before.AddSeconds(-1), before.AddHours(1));

                model.SelectedDate = new DateTime(2031, 5, 6, 7, 8, 9);
                await model.SetDeviceDate();
                // Waits until the read-back falls within the minute after the selected date, which
                // shows the write reached the device and was read again.
                ControllerStandIn.WaitFor(() => model.DeviceDate >= model.SelectedDate && model.DeviceDate < model.SelectedDate.AddMinutes(1));
                Assert.InRange(StandInClock(), model.SelectedDate, model.SelectedDate.AddSeconds(5));
            }
            finally
            {
                model.OnClose();
            }

            // An unset clock answers month zero: no date comes of it, and the value updates that
            // its decoding holds back go on.
            Record.Exception(() => ApplicationManager.Instance.Device.man_SendExtractedDataEvent(CommandTypeEnum.GET_TIME, "30 00 00 00 00 1A 00 00 00 00 00".Split(' ').ToList(), 0x30));
            Assert.False(ProjectControlModel.isRdoBlocked);

            // The RDO244 writes each part as a data point; the stand-in refuses the minutes (16).
            ApplicationManager.Instance.Disconnect();
            // The same port is reopened as an RDO244 with version 5.7; the assertion requires
            // Connect to report success.
            Assert.True(ApplicationManager.Instance.Connect(controller.PortName, DevicesEnum.RDO244, 5.7));
            var rdo = new SetTimeWindowModel();
            try
            {
                rdo.SelectedDate = new DateTime(2032, 6, 7, 8, 9, 10);
                Task set = rdo.SetDeviceDate();
                // WhenAny returns the set task only if it completes before the 60 s delay, so a
                // write that stalls on the refused minutes fails here and does not block the run.
                Assert.Same(set, await Task.WhenAny(set, Task.Delay(60000)));
                await set;
                // The hour of the selected date, 8, still reached data point 15 although the write
                // of the minutes was refused.
                Assert.Equal(8, controller.Value(0, 15));
            }
            finally
            {
                rdo.OnClose();
                // Back on the ECR4x2 link, which the tests after this one expect.
                DeviceLinkTests.Connect(controller);
            }
        }

        [Fact]
        public async Task UploadsDownloadsCopiesAndClearsAZoneClockProgram()
        {
            DeviceLinkTests.Connect(controller);
            var model = new ClockProgramWindowModel();
            model.ResetComboBoxes();
            await model.DownloadZone(1);

            // Monday 6:00-8:00 and 17:00-22:00, Wednesday 12:00-13:30; the rest stays empty.
            model.SZ11_1 = 24;
            model.SZ11_2 = 32;
            model.SZ11_3 = 68;
            model.SZ11_4 = 88;
            model.SZ13_1 = 48;
            model.SZ13_2 = 54;
            await model.UploadZone(1);
            Assert.Contains("clockprog 1 21 18 A0 44 D8 FF FF", controller.State());
            Assert.Contains("clockprog 1 23 30 B6 FF FF FF FF", controller.State());

            var read = new ClockProgramWindowModel();
            read.ResetComboBoxes();
            await read.DownloadZone(1);
            // The first empty pair after the set periods reads back as start 255 and end 127. The
            // untouched SZ12 row reads back as that same pair.
            Assert.Equal(new[] { 24, 32, 68, 88, 255, 127 }, new[] { read.SZ11_1, read.SZ11_2, read.SZ11_3, read.SZ11_4, read.SZ11_5, read.SZ11_6 });
            Assert.Equal(new[] { 48, 54, 255, 127 }, new[] { read.SZ13_1, read.SZ13_2, read.SZ13_3, read.SZ13_4 });
            Assert.Equal(new[] { 255, 127 }, new[] { read.SZ12_1, read.SZ12_2 });

            // Zone 1's program is written to zone 3 byte for byte.
            await model.UploadCopiedZone(1, 3);
            Assert.Contains("clockprog 3 21 18 A0 44 D8 FF FF", controller.State());
            Assert.Contains("clockprog 3 23 30 B6 FF FF FF FF", controller.State());

            // Zone 1 is overwritten with all-FF records.
            await model.UploadNullZone(1);
            Assert.Contains("clockprog 1 21 FF FF FF FF FF FF", controller.State());
            Assert.Contains("clockprog 1 23 FF FF FF FF FF FF", controller.State());

            // Reads that the device does not answer, its line being closed, are told as timeouts.
            var clock = new ClockProgramGetter(ApplicationManager.Instance.Device);
            var free = new FreeTimeClockGetter(ApplicationManager.Instance.Device);
            ApplicationManager.Instance.Disconnect();
            clock.Run(1, 33, 0);
            free.Run(33, 0);
            // With the line closed, Run returns instead of throwing, and the unanswered reads show
            // as the Timeout flag.
            Assert.True(clock.Timeout);
            Assert.True(free.Timeout);
        }

        [Fact]
        public async Task SendsReadsBackCopiesAndClearsAZoneHolidays()
        {
            DeviceLinkTests.Connect(controller);
            var model = new HolidayWindowModel();
            // The holiday model starts reading on creation; editing waits until IsEnabled turns
            // true.
            ControllerStandIn.WaitFor(() => model.IsEnabled);

            model.Zone11 = new DateTime(2026, 7, 1);
            model.Zone11a = new DateTime(2026, 7, 15);
            model.Zone13 = new DateTime(2026, 12, 24);
            model.Zone13a = new DateTime(2027, 1, 2);
            // The Zone12 pair is left null, so only the first and third periods carry dates.
            await model.UploadZones2(1);
            Assert.Contains("holiday 1 11 1A 07 01 1A 07 0F", controller.State());
            Assert.Contains("holiday 1 13 1A 0C 18 1B 01 02", controller.State());
            // The empty periods' writes leave no handler of theirs on the device.
            var handlers = (Delegate)typeof(DeviceBase).GetField("PrepairedDataEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ApplicationManager.Instance.Device);
            Assert.DoesNotContain(handlers.GetInvocationList(), h => h.Target is HdayBlock);

            var read = new HolidayWindowModel();
            ControllerStandIn.WaitFor(() => read.IsEnabled);
            // The Zone12 pair reads back as null because no dates were sent for it.
            Assert.Equal(new DateTime?[] { model.Zone11, model.Zone11a, null, null, model.Zone13, model.Zone13a },
                new[] { read.Zone11, read.Zone11a, read.Zone12, read.Zone12a, read.Zone13, read.Zone13a });

            // Zone 1's periods are written to zone 3 with the same bytes.
            await model.UploadCopiedZone(1, 3);
            Assert.Contains("holiday 3 11 1A 07 01 1A 07 0F", controller.State());
            Assert.Contains("holiday 3 13 1A 0C 18 1B 01 02", controller.State());

            await model.UploadNullZones(1);
            await model.DownloadZones(1);
            Assert.Null(model.Zone11);
            Assert.Null(model.Zone13a);
            Assert.Contains("holiday 1 11 FF FF FF FF FF FF", controller.State());

            // Zone 4's first record is marked empty by its year bytes alone.
            Task download = model.DownloadZones(4);
            // The download must end within 30 s; otherwise WhenAny returns the delay task and the
            // assert fails.
            Assert.Same(download, await Task.WhenAny(download, Task.Delay(30000)));
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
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
                ControllerStandIn.WaitFor(() => model.DeviceDate.Year > 1);
                Assert.InRange(model.DeviceDate, before.AddSeconds(-1), before.AddHours(1));

                model.SelectedDate = new DateTime(2031, 5, 6, 7, 8, 9);
                await model.SetDeviceDate();
                ControllerStandIn.WaitFor(() => model.DeviceDate >= model.SelectedDate && model.DeviceDate < model.SelectedDate.AddMinutes(1));
                Assert.InRange(StandInClock(), model.SelectedDate, model.SelectedDate.AddSeconds(5));
            }
            finally
            {
                model.OnClose();
            }
        }
    }
}

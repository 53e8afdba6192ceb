using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLDERIA.DevCommands;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The program's communication stack against the controller stand-in.
    /// </summary>
    [Collection("Controller")]
    public class DeviceLinkTests
    {
        private readonly ControllerStandIn controller;

        public DeviceLinkTests(ControllerStandIn controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Connects as the project window does once the port and the device are chosen.
        /// </summary>
        internal static DeviceBase Connect(ControllerStandIn controller)
        {
            // Disconnecting first closes any earlier link, including one to another device type,
            // before the new one opens.
            ApplicationManager.Instance.Disconnect();
            Assert.True(ApplicationManager.Instance.Connect(controller.PortName, DevicesEnum.ECR4x2, 5.7));
            return ApplicationManager.Instance.Device;
        }

        /// <summary>
        /// The handler is never removed, so the queue keeps collecting every later reply from the
        /// same device object.
        /// </summary>
        internal static ConcurrentQueue<(CommandTypeEnum Type, int Id, object Data, bool Displayed)> Listen(DeviceBase device)
        {
            var replies = new ConcurrentQueue<(CommandTypeEnum, int, object, bool)>();
            device.PrepairedDataEvent += (type, id, data, displayed, appId, ack) => replies.Enqueue((type, id, data, displayed));
            return replies;
        }

        [Fact]
        public void ConnectsAndIdentifiesTheController()
        {
            // As when the program starts: no project yet, whose nodes would decode the replies.
            ApplicationManager.Instance.Project = null;
            ApplicationManager.Instance.Disconnect();
            // Connects with the type unknown; the version read below replaces 6.0 on
            // ApplicationManager.
            Assert.True(ApplicationManager.Instance.Connect(controller.PortName, DevicesEnum.UNKNOWN, 6.0));
            DeviceBase device = ApplicationManager.Instance.Device;

            Assert.Equal(DevicesEnum.ECR4x2, new DeviceTypeGetter(device).Run());
            Assert.Equal(5.7f, new SoftwareVersionGetter(device).Run());
            Assert.Equal(5.7, ApplicationManager.Instance.SoftwareVersion);
            // Reading the extended-read support also sets IsExtSupport.
            Assert.True(new SupportExtendedReadDataPointGetter(device).Run());
            Assert.True(ApplicationManager.Instance.IsExtSupport);
        }

        [Fact]
        public void ReadsDataPointsAndARefusedOne()
        {
            DeviceBase device = Connect(controller);
            var replies = Listen(device);
            var getter = new DataPointGetter(device);

            foreach (bool extended in new[] { false, true })
            {
                // Each pass forces one read mode by setting IsExtSupport directly.
                ApplicationManager.Instance.IsExtSupport = extended;
                // Run returns the boxed true for each request here, even for 999, which the device
                // refuses, so its result does not show whether the point exists.
                Assert.Equal(true, getter.Run(new DeviceNode("a") { OId = "100" }));
                // ApplicationId 1 addresses the point in application 1, which Value(1, 512) reads
                // below.
                Assert.Equal(true, getter.Run(new DeviceNode("b") { OId = "512", ApplicationId = 1 }));
                Assert.Equal(true, getter.Run(new DeviceNode("c") { OId = "102" }));
                Assert.Equal(true, getter.Run(new DeviceNode("d") { OId = "999" }));
                Assert.Equal(true, getter.Run(new DeviceNode("e") { OId = "300", ParamType = ParamTypeEnum.T_STRING }));
            }

            // A late reply to an earlier test's request may come in too, so at least one a pass.
            var all = replies.ToList();
            // The cast to float runs only after type and id match, so replies carrying other data
            // types do not throw.
            Assert.True(all.Count(r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 100 && (float)r.Data == (float)controller.Value(0, 100)) >= 2);
            Assert.True(all.Count(r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 512 && (float)r.Data == (float)controller.Value(1, 512)) >= 2);
            // The extended read tells a hidden point; the simple read shows every point.
            Assert.Contains(all, r => r.Id == 102 && !r.Displayed);
            Assert.Contains(all, r => r.Id == 102 && r.Displayed);
            // A refused read comes back as DATAPOINT_SET with false as its data.
            Assert.True(all.Count(r => r.Type == CommandTypeEnum.DATAPOINT_SET && r.Id == 999 && (bool)r.Data == false) >= 2);
            // String points come back as DOMAIN_STR.
            Assert.True(all.Count(r => r.Type == CommandTypeEnum.DOMAIN_STR && r.Id == 300 && (string)r.Data == controller.Text(0, 300)) >= 2);

            // Read by id, as the circuit counts are read: the reply's value is the result.
            var byId = new DPByIDGetter(device);
            byId.Run(350);
            Assert.Equal((float)controller.Value(0, 350), byId.LastResult);
        }

        [Fact]
        public void WritesValuesAndReadsThemBack()
        {
            DeviceBase device = Connect(controller);
            var replies = Listen(device);

            // Writes go through both paths: the setter object and the device's own SetDataPoint,
            // with an application id.
            new DataPointSetter(device).Run(100, 23);
            device.SetDataPoint(512, 47.25f, 1);
            device.SetDataPoint(300, "Cellar", 0);
            new DataPointSetter(device).Run(101, 60);
            var written = new[] { 100, 512, 300, 101 };
            // Waits for all four write replies before reading, so the reads below see the written
            // values.
            ControllerStandIn.WaitFor(() => replies.Count(r => r.Type == CommandTypeEnum.DATAPOINT_SET && written.Contains(r.Id)) == 4);

            var getter = new DataPointGetter(device);
            getter.Run(new DeviceNode("a") { OId = "100" });
            getter.Run(new DeviceNode("b") { OId = "512", ApplicationId = 1 });
            getter.Run(new DeviceNode("c") { OId = "300", ParamType = ParamTypeEnum.T_STRING });

            var all = replies.ToList();
            // Write replies come in send order: the first three are accepted, and the last, 60 to
            // point 101, is refused.
            Assert.Equal(new object[] { true, true, true, false }, all.Where(r => r.Type == CommandTypeEnum.DATAPOINT_SET && written.Contains(r.Id)).Select(r => r.Data));
            Assert.Contains(all, r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 100 && (float)r.Data == 23f);
            Assert.Contains(all, r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 512 && (float)r.Data == 47.25f);
            Assert.Contains(all, r => r.Type == CommandTypeEnum.DOMAIN_STR && r.Id == 300 && (string)r.Data == "Cellar");
            var state = controller.State();
            Assert.Contains("dp 0 100 23", state);
            Assert.Contains("dp 0 101 55", state);
        }

        [Fact]
        public void ClearAndUnlockErrorsWriteDataPoint201()
        {
            DeviceBase device = Connect(controller);

            device.SetDataPointInt(201, 65);
            ControllerStandIn.WaitFor(() => controller.State().Contains("dp 0 201 65"));
            device.SetDataPointInt(201, 16672);
            ControllerStandIn.WaitFor(() => controller.State().Contains("dp 0 201 16672"));
        }

        [Fact]
        public void ModemLinesCutOffBeforeTheirEndLeaveTheLineToTheController()
        {
            DeviceBase device = Connect(controller);
            // Turns off the older modem start-up handling for these cases.
            ApplicationManager.Instance.OldModemInit = false;
            // A plain line, a reply to AT+CREG? and an echo, each cut off before its CR.
            foreach (string[] cut in new[] { new[] { "", "\rNO CARR" }, new[] { "AT+CREG?\r\n", "\r\n+CREG: 0," }, new[] { "AT+IPR=9600\r\n", "AT+IP" } })
            {
                // LastRequestedCommand is what the gateway last asked the modem; empty stands for
                // a plain line with no request.
                IpModemGateway.LastRequestedCommand = cut[0];
                controller.Send(System.Text.Encoding.ASCII.GetBytes(cut[1]));
                // Two seconds leave the partial line unfinished on the port.
                Thread.Sleep(2000);
                // Cleared so that the read below is handled as an ordinary controller reply.
                IpModemGateway.LastRequestedCommand = string.Empty;
                var replies = Listen(device);
                device.GetDataPoint(100);
                // A normal read must still get its reply within three seconds, which shows the
                // cut-off bytes did not hold the line.
                Assert.True(SpinWait.SpinUntil(() => replies.Any(r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 100), 3000));
            }
        }

        [Fact]
        public async Task ProjectWindowCheckFindsTheDeviceOnlyWhileItAnswers()
        {
            var model = new ProjectWindowModel { SelectedDevice = DevicesEnum.ECR4x2, SelectedComPort = controller.PortName };
            await model.IsDeviceAvailable(model.SelectedDevice);
            // An empty Error means the check found the device.
            Assert.Equal("", model.Error);
            // A repeated type query of that check may still be answered; the answer is read here
            // and not by the next check.
            await Task.Delay(ApplicationManager.ResponseTimeout);

            // No controller answers at another address.
            int address = model.DeviceAdress;
            model.DeviceAdress = address + 1;
            try
            {
                await model.IsDeviceAvailable(model.SelectedDevice);
                Assert.Equal(SOLDERIA.Resources.Resources.averror2, model.Error);
            }
            finally
            {
                // The address is restored in finally, also when the assertion fails.
                model.DeviceAdress = address;
            }
        }

        [Fact]
        public void DeviceFinderFindsTheControllerPort()
        {
            ApplicationManager.Instance.Disconnect();
            var finder = new DeviceFinder();
            finder.Run();

            Assert.Equal(controller.PortName, finder.ConnectedCom);
            Assert.Equal(DevicesEnum.ECR4x2, finder.ConnectedDevice);
        }
    }
}

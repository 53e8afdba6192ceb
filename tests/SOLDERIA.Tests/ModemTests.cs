using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SOLDERIA.Communication;
using SOLDERIA.DevCommands;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The dial-up and the IP modem fronts of the controller stand-in, driven as ModemWindow,
    /// IpModemWindow, ProjectWindow and ModemDisconnectWindow drive them. In the controller's
    /// collection: the port its tests leave open is closed here while its line is still up.
    /// </summary>
    [Collection("Controller")]
    public class ModemTests : IDisposable
    {
        private ControllerStandIn modem;

        /// <summary>
        /// Leaves the program as a cable connection expects it, however far the test came, and
        /// closes the port before its stand-in goes.
        /// </summary>
        public void Dispose()
        {
            ApplicationManager.Instance.DuringStartModemConnection = false;
            ApplicationManager.Instance.IsModemConnected = false;
            ApplicationManager.Instance.IsIpModem = false;
            ApplicationManager.Instance.Disconnect();
            modem?.Dispose();
        }

        private static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The modem window's constructor and the start of its connect: the device opened on the
        /// project window's port, the modem's texts going to a fresh gateway.
        /// </summary>
        private static IpModemGateway Open(string port, bool oldModemInit)
        {
            ApplicationManager.Instance.Disconnect();
            ApplicationManager.Instance.ComPort = port;
            ApplicationManager.Instance.OldModemInit = oldModemInit;
            IpModemGateway.DuringDisconnectionIPModem = false;
            IpModemGateway.DuringDisconnectionLegacyModem = false;
            if (Timers.QueueTimeoutTimer == null)
                CommunicationManager.ConfigureQueue();
            ApplicationManager.Instance.DuringStartModemConnection = true;
            ApplicationManager.Instance.IsModemConnected = false;
            Assert.True(ApplicationManager.Instance.Connect(ApplicationManager.Instance.ComPort, DevicesEnum.ECR4x2, 5));
            ApplicationManager.Instance.Device.EnableRTS();
            ApplicationManager.Instance.Device.EnableDTR();
            return new IpModemGateway { Legacy = oldModemInit };
        }

        /// <summary>
        /// The modem window has closed (OnClosing ends the start); ProjectWindow.ConnectedThroughModem
        /// names the device file after the version read through the modem; a data point is then
        /// read as the project reads it.
        /// </summary>
        private static void ReadThroughModem(string port)
        {
            ApplicationManager.Instance.DuringStartModemConnection = false;
            var project = new ProjectWindowModel { SelectedDevice = DevicesEnum.ECR4x2, SelectedComPort = port };
            project.RefreshSV();
            Assert.True(ApplicationManager.Instance.Connect(project.SelectedComPort, project.SelectedDevice, project.SvVer));
            Assert.Equal("ECR4x2V5.edf", ApplicationManager.Instance.DeviceFileName);

            DeviceBase device = ApplicationManager.Instance.Device;
            var replies = DeviceLinkTests.Listen(device);
            Assert.Equal(true, new DataPointGetter(device).Run(new DeviceNode("a") { OId = "100" }));
            Assert.Contains(replies, r => r.Type == CommandTypeEnum.DATAPOINT && r.Id == 100 && (float)r.Data == 21.5f);
        }

        /// <summary>
        /// ModemDisconnectWindow's teardown; the reason goes to the log on the desktop.
        /// </summary>
        private static void Disconnect(string reason)
        {
            ApplicationManager.Instance.Device.DisconnectModem(true, reason);
            ApplicationManager.Instance.IsModemConnected = false;
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "DisconnectLog.txt");
            Assert.EndsWith("Reason: " + reason, File.ReadAllLines(log).Last());
        }

        /// <summary>
        /// IpModemWindow.GetATInitCommand's profile for the address the project window gives.
        /// </summary>
        private static async Task Profile(IpModemGateway gateway, string tcp)
        {
            foreach (string command in new[] { "AT^SISS=0,\"srvType\",\"Socket\"", "AT^SISS=0,\"conId\",\"0\"", "AT^SISS=0,\"address\",\"socktcp://127.0.0.1:" + tcp + ";etx;timer=200\"" })
            {
                Assert.Equal(IpModemState.OK, (await gateway.SendCommand(command + "\r\n", 2000)).state);
            }
        }

        /// <summary>
        /// IpModemWindow asks AT^SISS? until GetSISSValueState finds a service type in the reply
        /// (a reply can be taken by the command before it, whose second line releases the next).
        /// </summary>
        private static async Task<string> Siss(IpModemGateway gateway)
        {
            string raw = string.Empty;
            for (int maxTry = 10; maxTry >= 0 && !raw.Contains("0,\"srvType\",\""); maxTry--)
            {
                raw = (await gateway.SendCommand("AT^SISS?\r\n", 5000)).raw;
            }

            return raw;
        }

        [Fact]
        public async Task DialUpModemInitsDialsAndReachesTheController()
        {
            modem = new ControllerStandIn(ControllerStandIn.PortPrefix + "41", "dialup", ControllerStandIn.Config, null);
            // ModemWindow.ConnectToModem: hang up, the modem's init strings, the dial.
            IpModemGateway gateway = Open(modem.PortName, true);
            gateway.SendCommandNoAsync("+++", 3000);
            gateway.SendCommandNoAsync("ATH\r\n", 3000);
            // What PrepareModemData gives for the first modem of modem.ini (it reads the file
            // beside the running exe, which under Mono is the runtime).
            List<string> init = File.ReadAllLines("modem.ini").SkipWhile(l => !l.StartsWith("Werks")).TakeWhile(l => !l.StartsWith("DSR")).Select(l => l.Substring(l.IndexOf('=') + 1)).ToList();
            Assert.Equal(6, init.Count);
            foreach (string com in init)
            {
                Assert.Equal(IpModemState.OK, (await gateway.SendCommand("AT" + com + "\r\n")).state);
            }

            // Gateway_Connected.
            gateway.Connected += (s, e) => ApplicationManager.Instance.IsModemConnected = true;
            Assert.Equal(IpModemState.Connected, (await gateway.SendCommand("ATD0123456789\r\n", 60000)).state);
            Assert.True(ApplicationManager.Instance.IsModemConnected);

            ReadThroughModem(modem.PortName);
            Disconnect("Project closed");

            // Back in command mode: the modem answers AT again.
            gateway = Open(modem.PortName, true);
            Assert.Equal(IpModemState.OK, (await gateway.SendCommand("AT\r\n")).state);

            // Modem text that comes while the command text is still its empty start value is read too.
            IpModemGateway.LastRequestedCommand = String.Empty;
            var said = new ManualResetEventSlim(false);
            gateway.GatewayMessage += m => said.Set();
            ApplicationManager.Instance.Device.ConnectModem2("AT\r\n");
            Assert.True(said.Wait(3000));
        }

        [Fact]
        public async Task IpModemOpensTheSocketAndReachesTheController()
        {
            string tcp = FreeTcpPort().ToString();
            modem = new ControllerStandIn(ControllerStandIn.PortPrefix + "42", "ipmodem", ControllerStandIn.Config, tcp);
            // IpModemWindow.ConnectNew up to the profile.
            IpModemGateway gateway = Open(modem.PortName, false);
            gateway.RefreshEvents();
            await gateway.SendCommand("+++", 3000);
            await gateway.SendCommand("AT^SISC=0\r\n", 2000);
            foreach (string command in new[] { "AT+IPR=9600", "AT^SPOW=1,0,0", "ATE0V1+CMEE=1" })
            {
                Assert.Equal(IpModemState.OK, (await gateway.SendCommand(command + "\r\n", 2000)).state);
            }

            // The registration line settles the query, though its OK follows in the same reply.
            Assert.Equal(IpModemState.Correct, (await gateway.SendCommand("AT+CREG?\r\n", 2000)).state);
            foreach (string command in new[] { "AT^SICS=0,\"conType\",\"GPRS0\"", "AT^SICS=0,\"apn\",\"internet\"" })
            {
                Assert.Equal(IpModemState.OK, (await gateway.SendCommand(command + "\r\n", 2000)).state);
            }

            // GetSISSValueState reads the raw reply: an empty service type is None.
            Assert.Contains("0,\"srvType\",\"\"", await Siss(gateway));
            await Profile(gateway, tcp);
            Assert.Contains("0,\"srvType\",\"Socket\"", await Siss(gateway));

            // OpenInternetServiceNew waits for ^SISW, on which StartBinaryMode sends AT^SIST.
            var ready = new ManualResetEventSlim(false);
            gateway.ReadyToConnect += (s, e) => ready.Set();
            Assert.Equal(IpModemState.OK, (await gateway.SendCommand("AT^SISO=0\r\n", 2000)).state);
            Assert.True(ready.Wait(59000));
            await Task.Delay(1000);
            ApplicationManager.Instance.IsModemConnected = true;
            Assert.Equal(IpModemState.Connected, (await gateway.SendCommand("AT^SIST=0\r\n", 60000)).state);
            // StartTransmission.
            gateway.ClearMsg();
            ApplicationManager.Instance.IsIpModem = true;

            ReadThroughModem(modem.PortName);
            Disconnect("Logout");
            Assert.False(ApplicationManager.Instance.IsIpModem);

            // The profile is closed and its service type reset.
            gateway = Open(modem.PortName, false);
            Assert.Contains("0,\"srvType\",\"\"", await Siss(gateway));
        }

        [Fact]
        public async Task IpModemReportsBusyWhenNothingListensAtTheAddress()
        {
            modem = new ControllerStandIn(ControllerStandIn.PortPrefix + "43", "ipmodem", ControllerStandIn.Config, null);
            IpModemGateway gateway = Open(modem.PortName, false);
            await Profile(gateway, FreeTcpPort().ToString());
            // While not connected the busy URC asks the window to reconnect.
            var reconnect = new ManualResetEventSlim(false);
            gateway.MustBeReconnected += (s, e) => reconnect.Set();
            Assert.Equal(IpModemState.OK, (await gateway.SendCommand("AT^SISO=0\r\n", 2000)).state);
            Assert.True(reconnect.Wait(59000));
            Assert.Equal(IpModemState.Busy, gateway.laststate);
        }
    }
}

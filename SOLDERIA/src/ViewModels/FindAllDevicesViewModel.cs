/*
 * Finds controllers on the serial ports by probing every port at once and gathers the answers into
 * List. Refresh disconnects the current device, runs FindDevices for each port name on its own
 * task and, after all of them finish, copies the results in port order. FindDevices opens the port
 * and sends up to two requests through ReadFrame. ReadFrame drains stale input with
 * WaitForFreeLine, then returns one 18-byte frame that starts with 0x01 and ends with 0x04.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLDERIA.Commands;
using SOLDERIA.Enums;

namespace SOLDERIA.ViewModels
{

    public class FindAllDevicesViewModel
    {

        public async Task<bool> Refresh()
        {
            // Clearing the device queue before Disconnect leaves no queued request for a port that
            // is about to be probed.
            List.Clear();
            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.man.ClearQueue(false);
            }
            ApplicationManager.Instance.Disconnect();
            List<Task<List<ComDevice>>> tasks = new List<Task<List<ComDevice>>>();
            foreach (var s in SerialPort.GetPortNames().ToList())
            {
                tasks.Add(Task.Run<List<ComDevice>>(() =>
                {
                    return FindDevices(s);
                }));
            }
            // WaitAll blocks a pool thread, not the caller. A silent port takes about 2.4 s: 0.2 s
            // in WaitForFreeLine plus 1 s in ReadFrame, for each of two requests.
            await Task.Run(() =>
            {
                Task.WaitAll(tasks.ToArray());
            });

            foreach (var t in tasks)
            {
                // Null marks a port that could not be opened or that failed while probing.
                if (t.Result != null)
                {
                    if (t.Result.Count != 0)
                    {
                        foreach (var c in t.Result)
                        {
                            List.Add(c);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the port at 9600 8N1 and sends the RCM3 request first. The RCM4 request follows
        /// only when nothing was found or the match was RCM311. A port that cannot be opened or
        /// fails while probing gives null, and a port with no answer gives an empty list.
        /// </summary>
        private List<ComDevice> FindDevices(string comName)
        {
            List<ComDevice> devices = new List<ComDevice>();
            SerialPort serialPort = null;
            try
            {
                serialPort = new SerialPort(comName, 9600, Parity.None, 8, StopBits.One);
                serialPort.Open();
                if (!serialPort.IsOpen)
                {
                    return null;
                }
                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
            }
            catch
            {
                return null;
            }

            try
            {
                byte[] requestRCM3 = { 0x01, 0x35, 0x33, 0x01, 0x00, 0x07, 0x05, 0xFA, 0x31, 0x00, 0x01, 0x36, 0x05, 0x04 };
                byte[] requestRCM4 = { 0x01, 0x35, 0x32, 0x01, 0x00, 0x06, 0x05, 0xFA, 0x31, 0x00, 0x01, 0x36, 0x05, 0x04 };
                CommandTranslatorBase ctb = new CommandTranslatorBase();

                List<byte> response = ReadFrame(serialPort, requestRCM3);

                if (response != null)
                {
                    if (response.Count >= 16)
                    {
                        // Seven bytes from index 8 name the controller, and NONE and UNKNOWN are
                        // dropped.
                        DevicesEnum device = ctb.GetControllerType(response.GetRange(8, 7).ToArray());
                        if (device != DevicesEnum.NONE && device != DevicesEnum.UNKNOWN)
                        {
                            devices.Add(new ComDevice { PortName = comName, Device = device });
                        }
                    }
                }

                // After an RCM311 match the second request still runs, so one port can give two
                // entries.
                if (devices.Count > 0 && devices[0].Device != DevicesEnum.RCM311)
                {
                    return devices;
                }

                response = ReadFrame(serialPort, requestRCM4);
                if (response != null)
                {
                    if (response.Count >= 16)
                    {
                        DevicesEnum device = ctb.GetControllerType(response.GetRange(8, 7).ToArray());
                        if (device != DevicesEnum.NONE && device != DevicesEnum.UNKNOWN)
                        {
                            devices.Add(new ComDevice { PortName = comName, Device = device });
                        }
                    }
                }

                return devices;
            }
            catch
            {
                return null;
            }
            finally
            {
                // The port is closed on every way out, including the early returns, and an error
                // while closing is ignored.
                try
                {
                    serialPort?.Close();
                }
                catch { }

            }
        }

        /// <summary>
        /// Waits 200 ms, then reads away pending bytes every 100 ms, so an earlier reply is not
        /// taken as the answer to the next request. The stopwatch counts the first sleep, so
        /// draining stops about 800 ms later even on a line that keeps sending.
        /// </summary>
        private void WaitForFreeLine(SerialPort port)
        {
            if (port == null || !port.IsOpen)
            {
                return;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Thread.Sleep(200);

            while (port.BytesToRead > 0 && sw.ElapsedMilliseconds < 1000)
            {
                port.ReadExisting();
                Thread.Sleep(100);
            }
        }

        private List<byte> ReadFrame(SerialPort port, byte[] dataToSend)
        {
            if (port == null || !port.IsOpen)
            {
                return null;
            }

            WaitForFreeLine(port);

            port.Write(dataToSend, 0, dataToSend.Length);
            List<byte> frame = new List<byte>();
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (sw.ElapsedMilliseconds < 1000)
            {

                while (port.BytesToRead > 0)
                {
                    byte received = (byte)port.ReadByte();
                    // Bytes before the first 0x01 are skipped as noise.
                    if (frame.Count == 0)
                    {
                        if (received == 0x01)
                        {

                            frame.Add(received);
                        }
                        continue;
                    }

                    if (frame.Count > 0)
                    {
                        frame.Add(received);
                    }

                    // A 0x04 ends the frame only at length 18, and an earlier 0x04 is kept as data
                    // while reading goes on. If nothing is complete 1 s after the write, null is
                    // returned.
                    if (received == 0x04)
                    {
                        if (IsFrameCompleted(frame))
                        {
                            return frame;
                        }
                    }
                }
                Thread.Sleep(20);
            }

            return null;
        }

        private bool IsFrameCompleted(List<byte> list)
        {
            if (list.Count == 18)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refresh fills this after its await; when Refresh is started on the UI thread it resumes
        /// there, the thread a bound view uses.
        /// </summary>
        public ObservableCollection<ComDevice> List { get; private set; } = new ObservableCollection<ComDevice>();
    }

    /// <summary>
    /// A port can appear in two entries, as FindDevices shows.
    /// </summary>
    public class ComDevice
    {
        public string PortName { get; set; }
        public DevicesEnum Device { get; set; }
    }
}

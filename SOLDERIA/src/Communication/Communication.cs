/*
 * Reads and writes one shared serial port and splits the incoming bytes into binary frames, which
 * start with 0x01 and end with EOT (4), or modem text replies. Reads start either from the
 * wrapper's DataReady event or from a background loop that polls every 300 ms, and both go through
 * ReadOne under a lock. ReadOneFrame skips bytes until it finds a recognised start byte, then a
 * binary or modem reader fills the shared bytes buffer and returns a copy. Each result goes to
 * DataReceivedEvent along with the pending command, and a finished binary frame also raises
 * DataCollected so CommunicationManager can send its next command.
 */
using SOLDERIA.Enums;
using SOLDERIA.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SOLDERIA.Communication
{
    public class Communication
    {
        /// <summary>
        /// Stopwatch time in ms, taken from sw, of the most recent read activity. ReadOne sets it
        /// before and after each read, and WaitForFreeLine waits until it is 200 ms old.
        /// </summary>
        static long last = 0;

        /// <summary>
        /// Compared with each ReadByte result; the read loops below treat it as the end of input
        /// and give up.
        /// </summary>
        public static readonly int ReadError = -1;
        /// <summary>
        /// Upper bound for the byte count passed to comPort.Read in GetModemFrame.
        /// </summary>
        public static readonly int maxRead = int.MaxValue - 1;

        public delegate void DataReceivedDelegate(object data, CommandTypeEnum command);

        public delegate void EmptyDelegate();

        /// <summary>
        /// prijima event z triedy SerialPort
        /// </summary>
        public static event DataReceivedDelegate DataReceivedEvent;

        /// <summary>
        /// prijma event ak je port zatvoreny
        /// </summary>
        public static event EmptyDelegate PortClosed;

        /// <summary>
        /// prijme event, ked je sprava z terminalu celkom nacitena
        /// </summary>
        public static event EmptyDelegate DataCollected;

        #region Constructor&Destructor

        /// <summary>
        /// konstruktor triedy Communication.
        /// inicializuje triedu zadanymi parametrami
        /// </summary>
        /// <param name="portName">meno com portu (COM1, COM2 ...)</param>
        /// <param name="baudRate">Speed of transmition by port (std.115200)</param>
        /// <param name="parity">Parity of port</param>
        /// <param name="dataBits">Count of databits</param>
        /// <param name="stopBits">Count of stopbits</param>
        public Communication(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // comPort is static, so every Communication instance shares one wrapper, and it is
            // created only the first time.
            if (comPort == null)
            {
                comPort = new SerialPort();
            }

            try
            {
                // Only portName and baudRate come from the arguments; the frame format is fixed at
                // no parity, 8 data bits and one stop bit.
                comPort.Port = new System.IO.Ports.SerialPort(portName, baudRate, Parity.None,
                                                           8,
                                                           StopBits.One);

                comPort.Start();
                // The polling loop runs on a pool thread and ends itself the first time it finds
                // the port missing or closed.
                Task.Run(() =>
                {
                    Worker();
                });
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException here is reported as the port being held by another
                // process; any other exception is passed on unchanged.
                throw new Exception("current port is using by other process");
            }
            catch
            {
                throw;
            }

            // Hex mode makes ReadOne parse frames with ReadOneFrame instead of returning raw text.
            comPort.CurrentTransmissionType = TransmissionTypesEnum.Hex;
            // Removing before adding keeps a single subscription on the shared wrapper when a
            // second instance is constructed.
            comPort.DataReady -= ComPort_DataReady;
            comPort.DataReady += ComPort_DataReady;
            // Assignment rather than +=, so only the handler of the latest instance reacts to a
            // finished binary frame.
            DataCollected = Communication_DataCollected;

        }

        /// <summary>
        /// Blocks in 30 ms steps until the line has been quiet for 200 ms or timeout ms have
        /// passed. Example: with a timeout of 1000 and the last read 50 ms ago, it returns after
        /// about 150 ms. OpenPort must have run first, because sw is created there.
        /// </summary>
        public void WaitForFreeLine(long timeout)
        {
            var timer = new Stopwatch();
            timer.Start();
            while (timer.ElapsedMilliseconds < timeout && (sw.ElapsedMilliseconds - last) < 200)
            {
                System.Threading.Thread.Sleep(30);
            }
        }

        private void Communication_DataCollected()
        {
            // Marking the reply as received lets SendNext pass its wait check, so the next queued
            // command goes out at once.
            CommunicationManager.SetLastReceivedTimestamp();
            CommunicationManager.SendNext();
        }

        /// <summary>
        /// Serialises reads started by DataReady and by Worker, so two threads never pull bytes of
        /// the same frame.
        /// </summary>
        private readonly object readLock = new object();
     
        private void ComPort_DataReady()
        {
            lock (readLock)
            {
                // Errors are swallowed so a failing read does not escape into the event or the
                // polling thread.
                try
                {
                    if (comPort != null && comPort.Port != null)
                    {
                        if (comPort.Port.BytesToRead > 0)
                        {
                            ReadOne();
                        }
                    }

                }
                catch
                {
                    // ReadWrite error
                }
            }
        }

        private void Worker()
        {
            while (true)
            {
                // Polling every 300 ms picks up bytes left in the input buffer even when no
                // DataReady event follows them.
                System.Threading.Thread.Sleep(300);

                if (comPort == null || comPort.Port == null || !comPort.Port.IsOpen)
                {
                    return;
                }

                try
                {
                    if (comPort?.Port != null)
                    {
                        if (comPort.Port.BytesToRead > 0)
                        {
                            ComPort_DataReady();
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Shared by all instances and by CommunicationManager, which discards its buffers
        /// directly.
        /// </summary>
        public static SerialPort comPort;

        public void ForceClosePort()
        {
            // Unlike ClosePort, this closes without clearing DTR/RTS, without the duringClose
            // guard and without raising PortClosed.
            comPort.Port.Close();
        }

        #endregion

        /// <summary>
        /// Reads one unit according to the wrapper's transmission type and forwards it with the
        /// command that was pending when the read began.
        /// </summary>
        private static void ReadOne()
        {
            try
            {
                // Captured before reading, so the reply stays paired with the command in flight
                // even if a new one is sent during a slow read.
                CommandTypeEnum pendingCommand = CommunicationManager.CurrentCommand;
                TransmissionTypesEnum cTransmissionType = comPort.CurrentTransmissionType;
                switch (cTransmissionType)
                {
                    case TransmissionTypesEnum.Text:
                        last = sw.ElapsedMilliseconds;
                        string textResponse = comPort.Port.ReadExisting();
                        last = sw.ElapsedMilliseconds;
                        DataReceivedEvent?.Invoke(textResponse, pendingCommand);
                        break;
                    case TransmissionTypesEnum.Hex:
                        // _readingInProgress stays true for the whole frame read and is cleared on
                        // every exit path, including the catch.
                        comPort._readingInProgress = true;
                        last = sw.ElapsedMilliseconds;
                        byte[] response = ReadOneFrame();
                        last = sw.ElapsedMilliseconds;
                        comPort._readingInProgress = false;
                        // Refreshing lastTime makes CommunicationManager's timeout timer wait a
                        // full interval before it forces the next send.
                        CommunicationManager.lastTime = System.DateTime.Now;
                        // response can be null after a read error; CommunicationManager ignores
                        // null data.
                        DataReceivedEvent?.Invoke(response, pendingCommand);
                        break;
                    default:
                        last = sw.ElapsedMilliseconds;
                        string defaultResponse = comPort.Port.ReadExisting();
                        last = sw.ElapsedMilliseconds;
                        DataReceivedEvent?.Invoke(defaultResponse, pendingCommand);
                        break;
                }
            }
            catch
            {
                // Any failure, such as sw not yet created, only resets the flag; nothing is
                // raised.
                comPort._readingInProgress = false;
                return;
            }
        }

        /// <summary>
        /// Replaces handlers rather than adding them, so each call leaves exactly one receiver for
        /// data and one for port closing.
        /// </summary>
        internal static void SetEvents(DataReceivedDelegate DR, EmptyDelegate PC)
        {
            DataReceivedEvent = DR;
            PortClosed = PC;
        }

        private readonly static object _lockObject = new object();

        /// <summary>
        /// Scratch buffer shared by all frame readers. Each reader returns bytes.ToArray(), and all
        /// of them run under _lockObject via ReadOneFrame, so their results do not alias it.
        /// </summary>
        private static List<byte> bytes = new List<byte>(16);

        /// <summary>
        /// After one of these commands an 'A' start byte is read as an echo line followed by the
        /// reply. Matching is by substring of the last requested command.
        /// </summary>
        public static readonly List<string> EchoSupportedCommands = new List<string> { "AT+IPR=9600", "AT^SPOW", "AT^SISC=0", "ATE0V1+CMEE=1" };

        /// <summary>
        /// Discards bytes until IsCorrectFirstByte accepts one, then reads one frame: 1 starts a
        /// binary frame, and 'A' (65), '+' (43) or CR (13) start a modem reply. Returns null on a
        /// read error, a failed frame or an exception.
        /// </summary>
        private static byte[] ReadOneFrame()
        {
            lock (_lockObject)
            {
                try
                {
                    int bytePreview = 256;
                    while (true)
                    {
                        bytePreview = comPort.ReadByte();
                        if (bytePreview == ReadError)
                        {
                            comPort._readingInProgress = false;
                            return null;
                        }

                        if (!IsCorrectFirstByte(bytePreview))
                        {
                            continue;
                        }

                        if (bytePreview == 1)
                        {
                            // Only a binary frame that passed its checks raises DataCollected; a
                            // null frame leaves the queue to the timeout timer.
                            byte[] binaryTermFrame = GetBinaryFrame(bytePreview);
                            comPort._readingInProgress = false;
                            if (binaryTermFrame != null)
                                DataCollected?.Invoke();

                            return binaryTermFrame;
                        }

                        if (bytePreview == 65 || bytePreview == 43 || bytePreview == 13)
                        {
                            byte[] modemFrame = GetModemFrame(bytePreview);
                            if (modemFrame == null)
                            {
                                comPort._readingInProgress = false;
                                return null;
                            }
                            // Whitespace-only modem output is still returned, but it is neither
                            // forwarded to the device nor used to send the next command.
                            string str = Encoding.UTF8.GetString(modemFrame);
                            if (!string.IsNullOrWhiteSpace(str))
                            {
                                if (ApplicationManager.Instance.Device != null)
                                {
                                    ApplicationManager.Instance.Device.man_SendModemExtractedDataEvent(str);
                                }

                                if (ApplicationManager.Instance.IsModemConnected)
                                {
                                    // With a modem connected, each non-empty text reply also
                                    // releases the next queued command.
                                    CommunicationManager.SendNext();
                                }
                            }

                            comPort._readingInProgress = false;
                            return modemFrame;
                        }

                        if (bytePreview == ReadError)
                        {
                            comPort._readingInProgress = false;
                            return null;
                        }
                    }
                }
                catch
                {
                    comPort._readingInProgress = false;
                    return null;
                }
            }
        }

        /// <summary>
        /// Chooses how much to read for a modem reply from the start byte, the last command and the
        /// init mode. A '+' start returns null after its next two bytes are consumed.
        /// </summary>
        private static byte[] GetModemFrame(int bytePreview)
        {
            if (IsModemOutputWithEcho(bytePreview))
            {
                return GetEchoLine(bytePreview);
            }

            if (bytePreview == 43)
            {
                comPort.ReadByte();
                comPort.ReadByte();

                return null;
            }

            // Only 'A' reaches here, since '+' has already returned. With OldModemInit set, it
            // falls through to the one-line reader.
            if (bytePreview == 65 || bytePreview == 43)
            {
                if (!ApplicationManager.Instance.OldModemInit)
                {
                    // For an RCM device below version 5.6 with no connected modem, collects bytes
                    // until LF or until 150 ms have passed, whichever comes first.
                    if (ProjectControlModel.IsRCM() && !ApplicationManager.Instance.IsModemConnected && ApplicationManager.Instance.SoftwareVersion < 5.6)
                    {
                        List<byte> linesOld = new List<byte>();
                        linesOld.Add(((byte)bytePreview));
                        Stopwatch swOld = new Stopwatch();
                        swOld.Start();
                        do
                        {
                            while (comPort.Port.BytesToRead > 0)
                            {
                                bytePreview = comPort.ReadByte();
                                linesOld.Add(((byte)bytePreview));
                                if (bytePreview == 10)
                                {
                                    break;
                                }
                            }
                            System.Threading.Thread.Sleep(10);
                        } while (bytePreview != 10 && ((swOld.ElapsedMilliseconds < 150)));
                        return linesOld.ToArray();
                    }

                    // Otherwise waits 100 ms and takes the larger of the two BytesToRead counts.
                    // Example: 12 bytes waiting before the wait and 30 after gives a 31-byte
                    // buffer, with the start byte first.
                    int BytesToRead = comPort.Port.BytesToRead;
                    System.Threading.Thread.Sleep(100);

                    if (comPort.Port.BytesToRead > BytesToRead)
                    {
                        BytesToRead = comPort.Port.BytesToRead;
                    }

                    byte[] buffer = new byte[BytesToRead + 1];

                    buffer[0] = ((byte)bytePreview);

                    if (BytesToRead > maxRead)
                    {
                        BytesToRead = maxRead;
                    }

                    comPort.Read(buffer, 1, BytesToRead);

                    return buffer;
                }
            }
            else if (!ApplicationManager.Instance.OldModemInit)
            {
                // A CR start after SISS? or AT+CREG? collects lines until OK or ERROR; any other
                // CR start reads a single line.
                if (IpModemGateway.LastRequestedCommand.Contains("SISS?") ||
                    IpModemGateway.LastRequestedCommand.Contains("AT+CREG?"))
                {
                    return GetSlowModemMultiLine(bytePreview);
                }
            }

            return GetOldModemOneLine(bytePreview);
        }

        /// <summary>
        /// True only for an 'A' when the last requested command contains one of
        /// EchoSupportedCommands. For example, a last command of AT^SISC=01 also matches AT^SISC=0.
        /// </summary>
        private static bool IsModemOutputWithEcho(int bytePreview)
        {
            if (bytePreview != 65)
            {
                return false;
            }

            foreach (string command in EchoSupportedCommands)
            {
                if (IpModemGateway.LastRequestedCommand.Contains(command)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Returns the start byte followed by one CR-terminated line and the byte after it, or null
        /// when the line hits EOT.
        /// </summary>
        private static byte[] GetOldModemOneLine(int bytePreview)
        {
            if (bytes == null)
            {
                bytes = new List<byte>();
            }

            bytes.Clear();
            bytes.Add(((byte)bytePreview));

            var newLine = GetOneLine();

            if (newLine != null)
            {
                bytes.AddRange(newLine);
                return bytes.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Reads up to and including CR, or up to a read error such as a timeout or a closed port.
        /// </summary>
        private static List<byte> GetOneEchoLine()
        {
            int bytePreview;
            var bytes = new List<byte>();

            do
            {
                bytePreview = comPort.ReadByte();
                if (bytePreview != ReadError)
                {
                    bytes.Add(Convert.ToByte(bytePreview));
                }
            } while (bytePreview != '\r' && bytePreview != ReadError);

            return bytes;
        }

        /// <summary>
        /// Reads up to CR and then one more byte, normally the LF, or up to a read error. Returns
        /// null if an EOT (4) shows up, which ends the reply.
        /// </summary>
        private static List<byte> GetOneLine()
        {
            var res = new List<byte>();
            int bytePreview;

            do
            {
                bytePreview = comPort.ReadByte();
                if (bytePreview != ReadError)
                {
                    res.Add(Convert.ToByte(bytePreview));
                }

                if (bytePreview == 4)
                {
                    return null;
                }
            } while (bytePreview != '\r' && bytePreview != ReadError);

            // The byte after CR, normally the LF, is kept so that the next read starts on a new
            // line.
            if (bytePreview != ReadError)
            {
                bytePreview = comPort.ReadByte();
                if (bytePreview != ReadError)
                {
                    res.Add(Convert.ToByte(bytePreview));
                }
            }

            return res;
        }

        /// <summary>
        /// Joins lines until OK or ERROR appears. If EOT or a read error comes first, it returns
        /// what it has gathered, or null when nothing has come after the first byte.
        /// </summary>
        private static byte[] GetSlowModemMultiLine(int bytePreview)
        {
            bytes.Clear();
            bytes.Add(((byte)bytePreview));

            // Example: after a CR start with LF '+CREG: 0,1' CR LF CR LF 'OK' CR LF waiting, the
            // loop takes LF, the line, CR and LF, then CR and LF, then OK, CR and LF, and stops
            // because the text now contains OK.
            do
            {
                var next = GetOneLine();
                if (next != null && next.Count > 0)
                {
                    bytes.AddRange(next);
                }
                else
                {
                    return bytes.Count > 1 ? bytes.ToArray() : null;
                }
            } while (PacketIncomplete(bytes));

            return bytes.ToArray();
        }

        private static byte[] GetEchoLine(int bytePreview)
        {
            bytes.Clear();
            bytes.Add(((byte)bytePreview));

            do
            {
                var next = GetOneEchoLine();
                // An empty read means the first byte was a read error; a frame is returned only if
                // something followed the start byte.
                if (next.Count == 0)
                {
                    return bytes.Count > 1 ? bytes.ToArray() : null;
                }
                bytes.AddRange(next);
            } while (PacketIncomplete(bytes));

            return bytes.ToArray();
        }

        /// <summary>
        /// A packet stays incomplete while it has fewer than 2 bytes, or until its UTF-8 text
        /// contains OK or ERROR anywhere, even inside a longer word.
        /// </summary>
        private static bool PacketIncomplete(List<byte> bytes)
        {
            if (bytes == null)
            {
                return true;
            }

            if (bytes.Count < 2)
            {
                return true;
            }

            string response = Encoding.UTF8.GetString(bytes.ToArray());
            if (response.Contains("OK") || response.Contains("ERROR"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads 0x01, a type byte that must be 0x35, seven more header bytes, then bytes[6] - 1
        /// further bytes and a closing EOT (4). Example: bytes[6] = 5 gives 9 header bytes, 4 more
        /// bytes and the EOT, 14 in all. Any other type byte, a read error or a missing EOT returns
        /// null, and the bytes read so far stay consumed.
        /// </summary>
        private static byte[] GetBinaryFrame(int bytePreview)
        {
            bytes.Clear();
            bytes.Add(((byte)bytePreview));

            //frame type byte
            bytePreview = comPort.ReadByte();
            if (bytePreview == 0x35)
            {
                bytes.Add(((byte)bytePreview));

                //read rest of header
                for (int i = 0; i < 7; i++)
                {
                    bytePreview = comPort.ReadByte();
                    if (bytePreview != ReadError)
                    {
                        bytes.Add(((byte)bytePreview));
                    }
                    else
                    {
                        return null;
                    }
                }

                if (bytes.Count < 9)
                {
                    return null;
                }

                for (int i = 1; i < bytes[6]; i++)
                {
                    bytePreview = comPort.ReadByte();
                    if (bytePreview != ReadError)
                    {
                        bytes.Add(((byte)bytePreview));
                    }
                    else
                    {
                        return null;
                    }
                }

                bytePreview = comPort.ReadByte();

                if (bytePreview == 4)
                {
                    bytes.Add(((byte)bytePreview));
                    // Bytes after the EOT are read and dropped until LF or 150 ms, so they are not
                    // scanned as the start of the next frame.
                    if (ProjectControlModel.IsRCM() && !ApplicationManager.Instance.IsModemConnected && ApplicationManager.Instance.SoftwareVersion < 5.6)
                    {
                        Stopwatch swOld = new Stopwatch();
                        swOld.Start();
                        bool isOk = false;
                        do
                        {
                            while (comPort.Port.BytesToRead > 0)
                            {
                                if (comPort.ReadByte() == 10)
                                {
                                    isOk = true;
                                    break;
                                }
                            }
                            if (!isOk) { System.Threading.Thread.Sleep(10); }
                        } while (!isOk && ((swOld.ElapsedMilliseconds < 150)));
                    }
                    return bytes.ToArray();
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// 1 and CR always start a frame. 'A' starts one when OldModemInit is off, and 'A' or '+'
        /// start one while no modem is connected. ReadOneFrame skips any other byte.
        /// </summary>
        private static bool IsCorrectFirstByte(int bytePreview)
        {
            if (bytePreview == 1)
            {
                return true;
            }

            if (bytePreview == (int)'\r')
            {
                return true;
            }

            if (bytePreview == (int)'A' && !ApplicationManager.Instance.OldModemInit)
            {
                return true;
            }

            if (bytePreview == (int)'A' || bytePreview == (int)'+')
            {
                if (!ApplicationManager.Instance.IsModemConnected)
                {
                    return true;
                }
            }

            return false;
        }

        private static void ClearDeviceBuffer()
        {
            comPort.Port.DiscardInBuffer();
            comPort.Port.DiscardOutBuffer();
        }

        public bool IsOpen => comPort.Port.IsOpen;

        /// <summary>
        /// Created only by OpenPort; WaitForFreeLine and ReadOne read it.
        /// </summary>
        private static System.Diagnostics.Stopwatch sw;

        /// <summary>
        /// Returns true at once if the port is already open, leaving sw and last unchanged. Raises
        /// DTR and RTS after opening. A port access denial returns false; other exceptions
        /// propagate.
        /// </summary>
        public bool OpenPort()
        {
            // Clearing the flag lets a later ClosePort act again.
            duringClose = false;
            try
            {
                if (comPort.Port.IsOpen)
                {
                    return true;
                }

                sw = new Stopwatch();
                sw.Start();

                last = sw.ElapsedMilliseconds;

                comPort.Port.Open();

                EnableDTR();
                EnableRTS();

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool ConnectionReady => comPort.Port.IsOpen;

        /// <summary>
        /// Set by ClosePort and cleared only by OpenPort, so repeated closes run once. A close made
        /// while the port was already shut still blocks later closes until OpenPort runs.
        /// </summary>
        public bool duringClose = false;
        public void ClosePort()
        {
            if (duringClose)
            {
                return;
            }
            duringClose = true;
            try
            {
                // PortClosed is raised only when an open port was actually closed, after DTR and
                // RTS are dropped.
                if (comPort.Port.IsOpen)
                {
                    DisableDTR();
                    DisableRTS();

                    comPort.Port.Close();

                    if (PortClosed != null)
                    {
                        PortClosed();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes only to an open port and swallows every write error. The caller learns nothing,
        /// and the queue moves on once SendNext's timeout passes.
        /// </summary>
        public void WriteData(byte[] bytes)
        {

            try
            {
                if (comPort.Port.IsOpen)
                {
                    comPort.Write(bytes, 0, bytes.Length);
                }
            }
            catch
            {
            }
        }

        public void DisposePort()
        {
            comPort.Port.Dispose();
        }

        public virtual void EnableRTS()
        {
            comPort.Port.RtsEnable = true;
        }

        public virtual void DisableRTS()
        {
            comPort.Port.RtsEnable = false;
        }

        public virtual void EnableDTR()
        {
            comPort.Port.DtrEnable = true;
        }

        public virtual void DisableDTR()
        {
            comPort.Port.DtrEnable = false;
        }

        /// <summary>
        /// Does nothing if the speed is unchanged. Otherwise it drops both buffers, then closes and
        /// reopens the port, so anything buffered at the old speed is lost.
        /// </summary>
        internal void ChangeBaudrate(int speed)
        {
            if (comPort.Port.BaudRate != speed)
            {
                comPort.Port.BaudRate = speed;
                comPort.Port.DiscardInBuffer();
                comPort.Port.DiscardOutBuffer();
                comPort.Port.Close();
                comPort.Port.Open();
            }
        }
    }
}

/*
 * Queues outgoing commands so that only one is in flight at a time, and decodes what Communication
 * reads back. SendMessage puts a send action in a priority or normal static queue. SendNext
 * dequeues the next action only after a reply has arrived or Timeout ms have passed since the last
 * send; replies trigger it through Communication, and a periodic timer triggers it through
 * ForTimeout. Incoming arrays ending in EOT are checked by header checksum, stripped to their
 * payload and raised as hex strings and bytes; other arrays are raised as modem text.
 */
using SOLDERIA.Enums;
using SOLDERIA.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Timers;

namespace SOLDERIA.Communication
{
    public class CommunicationManager
    {
        public Communication comm;
        /// <summary>
        /// Maximum wait in ms for a reply before SendNext sends the next command anyway.
        /// </summary>
        static int Timeout => ApplicationManager.ResponseTimeout;

        /// <summary>
        /// Cleared after each received frame.
        /// </summary>
        List<string> currentFrame;

        /// <summary>
        /// Set by DoSendMessage just before writing; Communication.ReadOne pairs each reply with
        /// it.
        /// </summary>
        public static CommandTypeEnum CurrentCommand { get; private set; }
        public CommunicationManager(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // Setting both timestamps equal makes SendNext treat the line as busy, so a first send
            // that is not forced waits until Timeout ms have passed.
            sw.Restart();
            LastSentTimestamp = sw.Elapsed;
            LastReceivedTimestamp = sw.Elapsed;
            comm = new Communication(portName, baudRate, parity, dataBits, stopBits);

            // Registers this instance as Communication's only receiver of data and port-close
            // events.
            UpdateEvents();

            CurrentCommand = CommandTypeEnum.NONE;

            currentFrame = new List<string>();

            ConfigureQueue();
        }

        /// <summary>
        /// Replaces the queue timer. The handler is first taken off the old timer so it does not
        /// fire twice, and the new timer repeats every TimeoutInterval ms.
        /// </summary>
        public static void ConfigureQueue()
        {
            if (Timers.QueueTimeoutTimer != null)
            {
                Timers.QueueTimeoutTimer.Elapsed -= TimeoutTimer_Elapsed;
            }

            Timers.QueueTimeoutTimer = new System.Timers.Timer(ApplicationManager.Instance.TimeoutInterval);
            Timers.QueueTimeoutTimer.Elapsed += TimeoutTimer_Elapsed;
            Timers.QueueTimeoutTimer.AutoReset = true;
            Timers.QueueTimeoutTimer.Enabled = true;
        }

        /// <summary>
        /// A received timestamp later than LastSentTimestamp lets SendNext pass immediately.
        /// </summary>
        public static void SetLastReceivedTimestamp()
        {
            LastReceivedTimestamp = sw.Elapsed;
        }

        static System.Diagnostics.Stopwatch sw = new Stopwatch();

        public void UpdateEvents()
        {
            Communication.SetEvents(Communication_DataReceivedEvent, Communication_PortClosed);
        }

        /// <summary>
        /// SendBinaryExtractedDataEvent, DeviceReadyToSend and DeviceNoMoreDataToSend keep their
        /// subscribers.
        /// </summary>
        public void ClearEvents()
        {
            SendExtractedDataEvent = null;
            SendModemExtractedDataEvent = null;
            DeviceDisconnected = null;
            SendExtractedRdoDataEvent = null;
        }
        #region Events

        public delegate void SendExtractedDataDelegate(CommandTypeEnum cType, List<string> data, byte commandType, int applicationId = 0);

        public event SendExtractedDataDelegate SendExtractedDataEvent;
        public delegate void BinarySendExtractedDataDelegate(CommandTypeEnum cType, byte[] data, byte commandType, int applicationId = 0);

        /// <summary>
        /// odoslann data a pca sa mu poslu daeta v binarom tvare
        /// </summary>
        public event BinarySendExtractedDataDelegate SendBinaryExtractedDataEvent;

        public delegate void SendExtractedModemDataDelegate(string msg);
        public event SendExtractedModemDataDelegate SendModemExtractedDataEvent;

        public delegate void SendExtractedRDOData(int pointId, int applicationId);
        public event SendExtractedRDOData SendExtractedRdoDataEvent;

        public delegate void DeviceReadyToSendDelegate();
        public event DeviceReadyToSendDelegate DeviceReadyToSend;

        public delegate void DeviceNoMoreDataToSendDelegate();
        public event DeviceReadyToSendDelegate DeviceNoMoreDataToSend;

        public delegate void DeviceDisconnectedDelegate();
        public event DeviceReadyToSendDelegate DeviceDisconnected;

        #endregion

        #region Methods

        #region Client Methods

        /// <summary>
        /// Runs on each tick but sends only when a full interval has passed since lastTime.
        /// Example: with an interval of 1000 ms and the last send 400 ms ago, it returns without
        /// doing anything.
        /// </summary>
        public static void TimeoutTimer_Elapsed(object sender = null, ElapsedEventArgs e = null)
        {
            if ((DateTime.Now - lastTime).TotalMilliseconds < Timers.QueueTimeoutTimer.Interval)
            {
                return;
            }

            ForTimeout();
        }

        public bool CommunicationIsReady => comm.ConnectionReady;

        private void Communication_PortClosed()
        {
            DeviceDisconnected?.Invoke();
        }

        /// <summary>
        /// Port buffers are discarded only when a modem is connected and the port is open; queued
        /// commands stay.
        /// </summary>
        public void Flush()
        {
            currentFrame.Clear();
            LastAction = null;
            if (ApplicationManager.Instance.IsModemConnected)
            {
                if (Communication.comPort.Port.IsOpen)
                {
                    Communication.comPort.Port.DiscardInBuffer();
                    Communication.comPort.Port.DiscardOutBuffer();
                }
            }
        }

        /// <summary>
        /// Drops all queued normal commands, and priority ones only when asked, so SET commands
        /// survive a plain clear.
        /// </summary>
        public void ClearQueue(bool priorityQueueToo = false)
        {
            LastAction = null;
            Flush();
            // The timer is off while the queues are replaced, so no new tick starts a send
            // mid-way; it is restarted afterwards.
            Timers.QueueTimeoutTimer.Enabled = false;

            if (SendByteMessageQueue != null)
            {
                SendByteMessageQueue = new ConcurrentQueue<Action>();
            }

            if (priorityQueueToo)
            {
                PrioritySendByteMessageQueue = new ConcurrentQueue<Action>();
            }

            LastAction = null;
            Timers.QueueTimeoutTimer.Enabled = true;
            ApplicationManager.Instance.StopLoading();
        }

        private static volatile object queryLock = new object();

        /// <summary>
        /// Sends the next queued action unless a command is still awaiting its reply. Unless
        /// forced, it waits while the last send is not older than the last receive and is less than
        /// Timeout ms ago. Example with Timeout 2000: a command sent at 10.0 s with no reply makes
        /// a call at 11.5 s return, while a call at 12.1 s sends. A reply at 10.6 s lets the next
        /// call send at once.
        /// </summary>
        public static void SendNext(bool force = false)
        {
            lock (queryLock)
            {
                Action action = null;
                var interval = (sw.Elapsed - LastSentTimestamp).TotalMilliseconds;
                if (!force)
                {
                    if (LastSentTimestamp >= LastReceivedTimestamp && interval < Timeout)
                    {
                        return;
                    }
                }

                // The normal queue is read only when the priority queue is empty.
                if (PrioritySendByteMessageQueue.TryDequeue(out action) ||
                    SendByteMessageQueue.TryDequeue(out action))
                {
                    // Timestamps are set before invoking, so a send that writes nothing still
                    // holds the line for Timeout ms.
                    lastTime = DateTime.Now;
                    LastSentTimestamp = sw.Elapsed;
                    LastAction = action;
                    if (action == null)
                    {
                        return;
                    }

                    action.Invoke();
                    return;
                }

                // No work is left, so nothing is in flight.
                LastAction = null;
            }
        }

        /// <summary>
        /// The action most recently taken from a queue. It is cleared when a reply arrives, on
        /// flush and when both queues are empty.
        /// </summary>
        public static System.Action LastAction = null;
        public static void ForTimeout(object stateInfo = null)
        {
            // Timer-driven sends pause while a grab runs with a modem connected.
            if (ApplicationManager.Instance.IsGrabRunned && ApplicationManager.Instance.IsModemConnected)
            {
                return;
            }

            SendNext();
        }

        /// <summary>
        /// ClosePort drops DTR/RTS and raises PortClosed, while the force variant only closes. Both
        /// then clear the normal queue.
        /// </summary>
        public void CloseDevice()
        {
            comm.ClosePort();
            ClearQueue();
        }

        public void ForceCloseDevice()
        {
            comm.ForceClosePort();
            ClearQueue();
        }

        /// <summary>
        /// Handlers are registered again because another instance may have replaced them since this
        /// one was created.
        /// </summary>
        public bool OpenDevice()
        {
            if (comm.OpenPort())
            {
                UpdateEvents();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set when an action is dequeued and when a hex frame is read; the timer uses it to hold
        /// off timeouts.
        /// </summary>
        public static DateTime lastTime = DateTime.Now;

        /// <summary>
        /// prijma event z triedy Communication
        /// </summary><param name="data"></param>
        public void Communication_DataReceivedEvent(object data, CommandTypeEnum command)
        {
            // Null means a failed read and is ignored. Only byte arrays are handled, so text-mode
            // string replies raise nothing here.
            if (data == null)
            {
                return;
            }
            LastAction = null;

            var appId = 0;
            byte commandType = 0;
            if (data is byte[])
            {
                var bytes = data as byte[];

                // A last byte of EOT marks a binary frame; anything else is treated as modem text.
                if (bytes.Length > 0 && bytes[bytes.Length - 1] == 4) //je to binárny frame
                {
                    if (bytes.Length >= 11)
                    {
                        try
                        {
                            // bytes[4] is forwarded as the application id for frames of 11 bytes
                            // or more; shorter frames report 0.
                            appId = bytes[4];
                        }
                        catch
                        {
                            appId = 0;
                        }
                    }

                    List<string> result = null;
                    try
                    {
                        // A failed checksum throws and is caught, leaving result null so neither
                        // event is raised. commandType is bytes[8] only when decoding did not
                        // throw.
                        result = FrameCompleted(bytes);
                        commandType = bytes[8];
                    }
                    catch
                    {
                    }

                    if (result != null)
                    {
                        // Both events get the same command, commandType and application id; one
                        // carries hex strings and the other the raw payload bytes.
                        SendExtractedDataEvent?.Invoke(command, result, commandType, appId);
                        SendBinaryExtractedDataEvent?.Invoke(command, GetDataBytes2(bytes), commandType, appId);
                    }

                    currentFrame.Clear();
                }
                else
                {
                    string response = Encoding.UTF8.GetString((byte[])data);

                    currentFrame.Clear();
                    if (string.IsNullOrWhiteSpace(response)) { return; }
                    SendModemExtractedDataEvent?.Invoke(response);
                }
            }
        }

        /// <summary>
        /// Checks that the frame starts with 0x01 and that bytes 1 to 4 XOR to byte 5, then returns
        /// the payload as hex strings. Example: 35, 32, 01 and 00 XOR to 06, so byte 5 must be 06.
        /// A mismatch throws.
        /// </summary>
        private List<string> FrameCompleted(byte[] receivedData)
        {
            if (receivedData == null || receivedData.Length == 0)
            {
                return null;
            }

            if (receivedData[0] == 0x01)
            {
                var checkSum = receivedData[1] ^ receivedData[2] ^ receivedData[3] ^ receivedData[4];

                if (receivedData.Length < 6)
                {
                    return null;
                }

                if (checkSum != receivedData[5])
                {
                    throw new Exception("checksum failed");
                }

                if (CalculateCRC(receivedData))
                {
                    return GetDataBytes(receivedData);
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the hex entries from index 8 up to, but not including, the last three. Example: an
        /// 18-byte frame gives entries 8 to 14, seven values. Returns null when nothing is left.
        /// </summary>
        private List<string> GetDataBytes(byte[] receivedData)
        {
            List<string> result = new List<string>();
            //little byte big byte
            var hexBytes = CommunicationHelper.ByteToHex(receivedData).TrimEnd().Split(' ');
            for (int i = 8; i < hexBytes.Length - 3; i++)
            {
                result.Add(hexBytes[i]);
            }

            if (result.Count == 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Uses the same range as GetDataBytes but returns raw bytes; a frame with no payload gives
        /// an empty array, not null.
        /// </summary>
        private byte[] GetDataBytes2(byte[] bytes)
        {
            List<byte> payload = new List<byte>();
            //little byte big byte
            for (int i = 8; i < bytes.Length - 3; i++)
            {
                payload.Add(bytes[i]);
            }

            return payload.ToArray();
        }

        private bool CalculateCRC(byte[] receivedData)
        {
            var checkedPart = new List<char>();
            for (int i = 7; i < receivedData.Length - 3; i++)
            {
                checkedPart.Add((char)receivedData[i]);
            }

            CommunicationHelper.CRC(checkedPart.ToArray(), checkedPart.Count);

            return true;
        }

        private void GetCurrentFrame(byte[] receivedData)
        {
            var hexBytes = CommunicationHelper.ByteToHex(receivedData).TrimEnd().Split(' ');
            // A blank hex string splits into a single empty entry, which is not added.
            if (hexBytes.Length != 1 || !string.IsNullOrEmpty(hexBytes[0]))
            {
                currentFrame.AddRange(hexBytes);
            }
        }

        public void StopEmptyEvents()
        {
        }

        public void StartEmptyEvents()
        {
        }

        /// <summary>
        /// True only for an exact, case-sensitive match of all 18 entries.
        /// </summary>
        private bool IsCorrectEmpty461OnRdo244(List<string> lst)
        {
            return Enumerable.SequenceEqual(new List<string>()
                                       {"01","35","32","01","00","06","09","F6","30","01","CD","43","7F","00","00","00","0C","04"},
                                       lst);
        }

        /// <summary>
        /// String form of the frame check: header checksum first, then a CRC over the entries at
        /// index 6 and 7 plus the payload, compared with the entries at Count - 3 and Count - 2.
        /// Indexes 1 to 4 are parsed before the length check, so at least five entries must be
        /// present.
        /// </summary>
        public static List<string> FrameCompleted(List<string> frame)
        {
            if (frame == null || frame.Count == 0)
            {
                return null;
            }

            if (frame[0] == "01")
            {
                int byte1 = int.Parse(frame[1], NumberStyles.AllowHexSpecifier);
                int byte2 = int.Parse(frame[2], NumberStyles.AllowHexSpecifier);
                int byte3 = int.Parse(frame[3], NumberStyles.AllowHexSpecifier);
                int byte4 = int.Parse(frame[4], NumberStyles.AllowHexSpecifier);
                // Formatted as uppercase hex and padded to two digits to match the frame text, so
                // 6 becomes "06".
                var checkSum = (byte1 ^ byte2 ^ byte3 ^ byte4).ToString("X");

                if (frame.Count < 8)
                {
                    return null;
                }

                if (checkSum.Length == 1)
                {
                    checkSum = "0" + checkSum;
                }

                if (checkSum != frame[5])
                {
                    throw new Exception("checksum failed");
                }

                var dataString = new List<char>();

                //pridanie prefix
                int byte6 = int.Parse(frame[6], NumberStyles.AllowHexSpecifier);
                dataString.Add((char)byte6);

                //pridanie dlzky
                dataString.Add((char)int.Parse(frame[7], NumberStyles.AllowHexSpecifier));

                List<string> data = new List<string>();

                //little byte big byte
                for (int i = 8; i < frame.Count - 3; i++)
                {
                    data.Add(frame[i]);
                    dataString.Add((char)int.Parse(frame[i], NumberStyles.AllowHexSpecifier));
                }

                int calculatedCrc = CommunicationHelper.CRC(dataString.ToArray(), dataString.Count);
                bool CRCsuccessfull = true;

                // The CRC text is padded to an even length, so 0x5 becomes "05" and 0x123 becomes
                // "0123".
                var CRCforSending = calculatedCrc.ToString("X");
                if (CRCforSending.Length == 1 || CRCforSending.Length == 3)
                {
                    CRCforSending = "0" + CRCforSending;
                }

                // With four digits, the high pair is checked against the entry at Count - 3 and
                // the low pair against Count - 2, so 0x1A2B needs "1A" then "2B". When the entry
                // at Count - 3 is "00", a two-digit CRC is checked against Count - 2 in both
                // passes, so 0x7F needs "7F" there.
                StringBuilder builder = new StringBuilder();
                if (CRCforSending.Length == 4)
                {
                    builder.Append(CRCforSending[0]);
                    builder.Append(CRCforSending[1]);
                }
                else
                {
                    if (frame[frame.Count - 3] == "00") //je to binárny frame
                    {
                        builder.Append(CRCforSending[0]);
                        if (CRCforSending.Count() > 1) { builder.Append(CRCforSending[1]); }
                    }
                    else //je to frame s textom
                    {
                        builder.Append(CRCforSending[0]);
                    }
                }

                string crcfrm = builder.ToString();
                if (crcfrm.Length == 1)
                {
                    crcfrm = "0" + crcfrm;
                }
                if (frame[frame.Count - 3] == "00") //je to binárny frame
                {
                    if (crcfrm != frame[frame.Count - 2])
                    {
                        CRCsuccessfull = false;
                    }
                }
                else //je to frame s textom
                {
                    if (crcfrm != frame[frame.Count - 3])
                    {
                        CRCsuccessfull = false;
                    }
                }
                if (CRCsuccessfull)
                {
                    builder.Clear();
                    if (CRCforSending.Length == 4)
                    {
                        builder.Append(CRCforSending[2]);
                        builder.Append(CRCforSending[3]);
                    }
                    else
                    {
                        if (frame[frame.Count - 3] == "00") //je to binárny frame
                        {
                            if (CRCforSending.Count() > 1) { builder.Append('0'); }
                            builder.Append(CRCforSending[0]);
                            if (CRCforSending.Count() > 1) { builder.Append(CRCforSending[1]); }
                        }
                        else //je to frame s textom
                        {
                            builder.Append(CRCforSending[1]); builder.Append(CRCforSending[2]);
                        }
                    }
                    // Removes the leading zero added above for short CRCs, so "07F" compares as
                    // "7F".
                    if (builder.ToString().Length > 2) { if (builder.ToString().StartsWith("0", StringComparison.Ordinal)) { builder = builder.Remove(0, 1); } }
                    if (builder.ToString() != frame[frame.Count - 2])
                    {
                        CRCsuccessfull = false;
                    }
                }

                if (CRCsuccessfull)
                {
                    return data;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Cuts a frame that runs into the next one: the first "04" from index 9 onward that is
        /// followed by "01" and "35" ends the frame, and everything after it is dropped. Null and
        /// frames under 12 entries are returned as given.
        /// </summary>
        public static List<string> TrimFrame(List<string> frame)
        {
            if (frame == null)
            {
                return frame;
            }

            if (frame.Count < 12)
            {
                return frame;
            }

            // The loop stops three entries before the end, so i + 2 is always a valid index.
            for (int i = 9; i < frame.Count - 3; i++)
            {
                //nastavit na 9 a o jeden bajt vpred, je to proste tak nutne!, slo by to aj od 8, ale postacuje to i takto.
                if (frame[i] == "04" && frame.Count > i && frame[i + 1] == "01" && frame.Count > i + 1 && frame[i + 2] == "35")
                //obsahuje to znaky end of transmision a znaky zaciatku headra dalsej spravy, my chceme radsej ukoncit takuto spravu hoci nemusi byt korektna
                {
                    return frame.GetRange(0, i + 1);
                }
            }

            return frame;
        }

        internal void ClearIpModemEvents()
        {
            DeviceDisconnected = null;
        }

        #endregion

        #region Terminal Methods

        /// <summary>
        /// Drops the command in offline mode, while a modem connection is starting unless the
        /// command is CMODEM, and when bytes is null. Commands whose enum name contains SET, or any
        /// flagged highPriority, go to the priority queue. SendNext then tries to send, still
        /// subject to its wait.
        /// </summary>
        public void SendMessage(CommandTypeEnum command, DevicesEnum device, List<byte> bytes, bool highPriority = false)
        {
            if (ApplicationManager.Instance.IsOfflineMode)
            {
                return;
            }
            if (ApplicationManager.Instance.DuringStartModemConnection && command != CommandTypeEnum.CMODEM)
            {
                return;
            }
            if (bytes == null)
            {
                return;
            }

            if (highPriority || command.ToString().Contains("SET"))
            {
                PrioritySendByteMessageQueue.Enqueue(() => DoSendMessage(command, device, bytes));
            }
            else
            {
                SendByteMessageQueue.Enqueue(() => DoSendMessage(command, device, bytes));
            }

            SendNext();
        }

        /// <summary>
        /// Static, so all instances share the queues; each action keeps a reference to the instance
        /// that queued it.
        /// </summary>
        static ConcurrentQueue<Action> SendByteMessageQueue = new ConcurrentQueue<Action>();
        static ConcurrentQueue<Action> PrioritySendByteMessageQueue = new ConcurrentQueue<Action>();

        /// <summary>
        /// Runs from SendNext, and a closed port drops the command. CurrentCommand is set before
        /// the controller check. A non-CMODEM command whose byte 2 names another controller type
        /// therefore becomes current but is not written, and the queue then waits for Timeout.
        /// </summary>
        public void DoSendMessage(CommandTypeEnum command, DevicesEnum device, List<byte> bytes)
        {
            if (!comm.IsOpen)
            {
                LastAction = null;
                return;
            }
            CurrentCommand = command;
            if (command != CommandTypeEnum.CMODEM && bytes[2] != ApplicationManager.Instance.ControllerType)
            {
                return;
            }

            byte[] b = bytes.ToArray();
            // OpenPort returns at once when the port is already open.
            comm.OpenPort();
            comm.WriteData(b);
        }

        internal void ChangeBaudrate(IpModemBaudrate speed)
        {
            // The enum's numeric value is used as the baud rate.
            comm.ChangeBaudrate((int)speed);
        }

        public virtual void EnableRTS()
        {
            comm.EnableRTS();
        }

        public virtual void DisableRTS()
        {
            comm.DisableRTS();
        }

        public virtual void EnableDTR()
        {
            comm.EnableDTR();
        }

        public virtual void DisableDTR()
        {
            comm.DisableDTR();
        }

        #endregion

        #endregion

        /// <summary>
        /// Both are readings of sw; SendNext compares them to tell whether the last command got its
        /// reply.
        /// </summary>
        private static TimeSpan LastSentTimestamp;
        private static TimeSpan LastReceivedTimestamp;
    }
}

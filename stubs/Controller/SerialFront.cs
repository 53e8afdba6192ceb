// Stand-in for what sits on the serial line in front of the controller: nothing (direct cable),
// a dial-up modem (AT commands, ATD -> CONNECT) or an IP modem with an internet service profile
// (AT^SISS/AT^SISO/AT^SIST) that relays the line to a TCP socket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Controller
{
    public enum FrontKind
    {
        Direct,
        Dialup,
        IpModem
    }

    /// <summary>
    /// Owns the stand-in's end of the pseudo-terminal. In data mode the bytes go to the controller
    /// logic (direct, dial-up) or to the TCP socket (IP modem); in command mode they are read as AT
    /// lines. Modem replies are "\r\n&lt;text&gt;\r\n", never echoed, each reply in one write.
    /// </summary>
    public class SerialFront
    {
        // Silence needed before and after "+++" for it to count as the escape.
        private const int GuardMs = 500;
        // The IP modem reports ^SISW no sooner than this after its OK to AT^SISO.
        private const int OpenDelayMs = 500;

        private readonly string path;
        private readonly FrontKind kind;
        private readonly ControllerLogic logic;
        private readonly FrameParser parser = new FrameParser();
        private readonly BlockingCollection<byte[]> incoming = new BlockingCollection<byte[]>();
        private readonly object writeLock = new object();
        private readonly object modemLock = new object();
        private FileStream input;
        private FileStream output;

        private bool dataMode;
        // The LF of a CRLF-terminated ATD/AT^SIST belongs to the command, not to the data.
        private bool skipLf;
        private readonly StringBuilder line = new StringBuilder();
        private int heldPlus;
        private DateTime lastRx = DateTime.MinValue;

        // IP modem: service profile 0 and its socket.
        private readonly Dictionary<string, string> profile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private TcpClient socket;

        public SerialFront(string path, FrontKind kind, ControllerLogic logic)
        {
            this.path = path;
            this.kind = kind;
            this.logic = logic;
            dataMode = kind == FrontKind.Direct;
            profile["srvType"] = string.Empty;
        }

        public void Run()
        {
            input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Console.WriteLine("serial " + path + " open, front " + kind.ToString().ToLowerInvariant());

            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();

            while (true)
            {
                byte[] chunk;
                if (incoming.TryTake(out chunk, 50))
                {
                    if (chunk == null)
                    {
                        return;
                    }
                    OnBytes(chunk, DateTime.Now);
                }
                OnIdle(DateTime.Now);
            }
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int n = input.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                    {
                        Console.WriteLine("serial end of file");
                        break;
                    }
                    byte[] chunk = new byte[n];
                    Array.Copy(buffer, chunk, n);
                    incoming.Add(chunk);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("serial read failed: " + ex.Message);
            }
            incoming.Add(null);
        }

        private void WriteSerial(byte[] data)
        {
            lock (writeLock)
            {
                output.Write(data, 0, data.Length);
                output.Flush();
            }
        }

        /// <summary>
        /// Sends one modem reply made of one or more result lines, each framed "\r\n...\r\n".
        /// </summary>
        private void Reply(params string[] lines)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string text in lines)
            {
                sb.Append("\r\n").Append(text).Append("\r\n");
            }
            Console.WriteLine("at>   " + string.Join(" | ", lines));
            WriteSerial(Encoding.ASCII.GetBytes(sb.ToString()));
        }

        private void OnBytes(byte[] chunk, DateTime now)
        {
            lock (modemLock)
            {
                List<byte> data = new List<byte>();
                foreach (byte b in chunk)
                {
                    if (skipLf)
                    {
                        skipLf = false;
                        if (b == '\n')
                        {
                            lastRx = now;
                            continue;
                        }
                    }
                    if (dataMode && kind != FrontKind.Direct)
                    {
                        // "+++" after a guard time of silence is held back until we know whether
                        // silence follows it too.
                        if (heldPlus > 0 && b == '+' && heldPlus < 3)
                        {
                            heldPlus++;
                        }
                        else if (heldPlus == 0 && b == '+' && data.Count == 0 && (now - lastRx).TotalMilliseconds >= GuardMs)
                        {
                            heldPlus = 1;
                        }
                        else
                        {
                            FlushHeldPlus(data);
                            data.Add(b);
                        }
                    }
                    else if (dataMode)
                    {
                        data.Add(b);
                    }
                    else
                    {
                        CommandByte(b);
                    }
                    lastRx = now;
                }
                if (data.Count > 0)
                {
                    ToDataSide(data.ToArray());
                }
            }
        }

        private void FlushHeldPlus(List<byte> data)
        {
            for (int i = 0; i < heldPlus; i++)
            {
                data.Add((byte)'+');
            }
            heldPlus = 0;
        }

        private void OnIdle(DateTime now)
        {
            lock (modemLock)
            {
                if ((now - lastRx).TotalMilliseconds < GuardMs)
                {
                    return;
                }
                if (heldPlus == 3)
                {
                    heldPlus = 0;
                    dataMode = false;
                    Console.WriteLine("at<   +++ (escape to command mode)");
                    Reply("OK");
                }
                else if (heldPlus > 0)
                {
                    List<byte> data = new List<byte>();
                    FlushHeldPlus(data);
                    ToDataSide(data.ToArray());
                }
                else if (!dataMode && line.ToString().EndsWith("+++"))
                {
                    line.Length = 0;
                    Console.WriteLine("at<   +++");
                    Reply("OK");
                }
            }
        }

        private void ToDataSide(byte[] data)
        {
            if (kind == FrontKind.IpModem)
            {
                TcpClient s = socket;
                if (s == null)
                {
                    return;
                }
                try
                {
                    s.GetStream().Write(data, 0, data.Length);
                    Console.WriteLine("relay serial->tcp " + Frame.Hex(data));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("relay serial->tcp failed: " + ex.Message);
                }
                return;
            }
            foreach (byte[] frame in parser.Feed(data, data.Length))
            {
                byte[] reply = logic.Handle(frame, "serial");
                if (reply != null)
                {
                    WriteSerial(reply);
                }
            }
        }

        private void CommandByte(byte b)
        {
            if (b == '\r')
            {
                string text = line.ToString();
                line.Length = 0;
                // Whatever came before the AT (line noise, a frame sent too early) is ignored.
                int at = text.IndexOf("AT", StringComparison.OrdinalIgnoreCase);
                if (at >= 0)
                {
                    Command(text.Substring(at).Trim());
                }
                else if (text.Trim().Length > 0)
                {
                    Console.WriteLine("at<   ignored " + Frame.Hex(Encoding.ASCII.GetBytes(text)));
                }
            }
            else if (b != '\n')
            {
                if (line.Length > 1024)
                {
                    line.Length = 0;
                }
                line.Append((char)b);
            }
        }

        private void Command(string cmd)
        {
            Console.WriteLine("at<   " + cmd);
            if (kind == FrontKind.Dialup)
            {
                DialupCommand(cmd);
            }
            else
            {
                IpModemCommand(cmd);
            }
        }

        private void DialupCommand(string cmd)
        {
            string upper = cmd.ToUpperInvariant();
            if (upper.StartsWith("ATD"))
            {
                // Every dial connects at once in this stub, at a fixed 9600, whereas a real
                // Hayes-style modem can also answer NO CARRIER, BUSY or NO DIALTONE, and reports
                // the speed it actually negotiated.
                dataMode = true;
                skipLf = true;
                lastRx = DateTime.Now;
                Reply("CONNECT 9600");
            }
            else if (upper.StartsWith("ATH"))
            {
                // Hang up; a dropped dialed connection reports nothing more.
                Reply("OK");
            }
            else
            {
                // Any other command gets OK here without changing state, including ATO and
                // commands the stub does not know. A Hayes-style modem answers ERROR to commands
                // it does not know. After a "+++" escape it goes back to data mode on ATO, while
                // here only a new ATD leaves command mode.
                Reply("OK");
            }
        }

        private void IpModemCommand(string cmd)
        {
            string upper = cmd.ToUpperInvariant();
            if (upper == "AT+CREG?")
            {
                // The registration reply is fixed in this stub at mode 0, registered on the home
                // network. A real modem reports its actual registration state and the mode set by
                // AT+CREG=.
                Reply("+CREG: 0,1", "OK");
            }
            else if (upper == "AT^SISS?")
            {
                List<string> lines = new List<string>();
                lines.Add("^SISS: 0,\"srvType\",\"" + profile["srvType"] + "\"");
                if (profile["srvType"].Length > 0)
                {
                    foreach (KeyValuePair<string, string> e in profile)
                    {
                        if (!string.Equals(e.Key, "srvType", StringComparison.OrdinalIgnoreCase))
                        {
                            lines.Add("^SISS: 0,\"" + e.Key + "\",\"" + e.Value + "\"");
                        }
                    }
                }
                lines.Add("OK");
                Reply(lines.ToArray());
            }
            else if (upper.StartsWith("AT^SISS="))
            {
                Match m = Regex.Match(cmd, "^AT\\^SISS=0,\"([^\"]*)\",\"([^\"]*)\"$", RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    Reply("ERROR");
                    return;
                }
                string key = m.Groups[1].Value;
                string value = m.Groups[2].Value;
                if (string.Equals(key, "srvType", StringComparison.OrdinalIgnoreCase))
                {
                    profile.Clear();
                    value = string.Equals(value, "none", StringComparison.OrdinalIgnoreCase) ? string.Empty : value;
                    key = "srvType";
                }
                profile[key] = value;
                Reply("OK");
            }
            else if (upper == "AT^SISO=0")
            {
                OpenService();
            }
            else if (upper == "AT^SIST=0")
            {
                if (socket == null)
                {
                    Reply("ERROR");
                    return;
                }
                dataMode = true;
                skipLf = true;
                lastRx = DateTime.Now;
                Reply("CONNECT");
            }
            else if (upper == "AT^SISC=0")
            {
                CloseSocket();
                Reply("OK");
            }
            else
            {
                // As with the dial-up front, commands the stub does not know get OK here, not the
                // ERROR a real modem would give.
                Reply("OK");
            }
        }

        /// <summary>
        /// AT^SISO=0: OK at once, then a real TCP connection to the profile's address, reported by
        /// the URC "^SISW: 0,1" (or "^SIS: 0,0,..." when it fails).
        /// </summary>
        private void OpenService()
        {
            string address;
            profile.TryGetValue("address", out address);
            Match m = Regex.Match(address ?? string.Empty, "^socktcp://([^:;/]+):(\\d+)", RegexOptions.IgnoreCase);
            if (!string.Equals(profile["srvType"], "Socket", StringComparison.OrdinalIgnoreCase) || !m.Success)
            {
                Reply("ERROR");
                return;
            }
            CloseSocket();
            Reply("OK");
            string host = m.Groups[1].Value;
            int port = int.Parse(m.Groups[2].Value);
            Thread opener = new Thread(() => Connect(host, port));
            opener.IsBackground = true;
            opener.Start();
        }

        private void Connect(string host, int port)
        {
            DateTime started = DateTime.Now;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (Exception ex)
            {
                Console.WriteLine("tcp connect to " + host + ":" + port + " failed: " + ex.Message);
                client.Close();
                Reply("^SIS: 0,0,0,\"Connection failed\"");
                return;
            }
            int wait = OpenDelayMs - (int)(DateTime.Now - started).TotalMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
            lock (modemLock)
            {
                socket = client;
            }
            Console.WriteLine("tcp connected to " + host + ":" + port);
            Thread relay = new Thread(() => RelayFromTcp(client));
            relay.IsBackground = true;
            relay.Start();
            Reply("^SISW: 0,1");
        }

        private void RelayFromTcp(TcpClient client)
        {
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                    {
                        break;
                    }
                    byte[] data = new byte[n];
                    Array.Copy(buffer, data, n);
                    lock (modemLock)
                    {
                        if (socket == client && dataMode)
                        {
                            WriteSerial(data);
                            Console.WriteLine("relay tcp->serial " + Frame.Hex(data));
                        }
                        else
                        {
                            Console.WriteLine("relay tcp->serial dropped (command mode) " + Frame.Hex(data));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Closed by AT^SISC or by the peer.
            }
            lock (modemLock)
            {
                if (socket == client)
                {
                    // The peer closed the connection: back to command mode.
                    socket = null;
                    client.Close();
                    Console.WriteLine("tcp closed by peer");
                    if (dataMode)
                    {
                        dataMode = false;
                        Reply("NO CARRIER");
                    }
                }
            }
        }

        private void CloseSocket()
        {
            TcpClient s = socket;
            socket = null;
            if (s != null)
            {
                s.Close();
                Console.WriteLine("tcp closed");
            }
        }
    }
}

// Stand-in for the controller's request handling: answers SOLDERIA's request frames from the
// state, in the reply layouts that the program's decoders (CommandTranslatorBase) read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Controller
{
    /// <summary>
    /// The request codes. Only 0x31 (read data point) is fixed by the program's own frames; all
    /// the other codes are THE PROJECT'S OWN CHOICE, defined identically in the program's
    /// CommandManagerBase. Keep the two tables the same.
    /// </summary>
    public static class RequestCode
    {
        public const byte ReadPoint = 0x31;          // 31 idH idL
        public const byte ReadPointExt = 0x71;       // 71 idH idL
        public const byte ReadString = 0xE1;         // E1 idH idL
        public const byte WriteFloat = 0x32;         // 32 idH idL f32be
        public const byte WriteInt = 0x33;           // 33 idH idL i32be
        public const byte WriteString = 0x34;        // 34 idH idL ascii
        public const byte ReadClock = 0x40;          // 40
        public const byte SetClock = 0x41;           // 41 YY MM DD hh mm ss
        public const byte ReadClockProgram = 0x42;   // 42 e            (header app = zone)
        public const byte WriteClockProgram = 0x43;  // 43 e s1..s6     (header app = zone)
        public const byte ReadHoliday = 0x44;        // 44 r            (header app = zone)
        public const byte WriteHoliday = 0x45;       // 45 r sY sM sD eY eM eD
        public const byte ReadLanguage = 0x50;       // 50
        public const byte WriteLanguage = 0x51;      // 51 i32be
        public const byte ReadBacnetBaud = 0x52;     // 52
        public const byte WriteBacnetBaud = 0x53;    // 53 i32be
        public const byte ReadBacnetAddress = 0x54;  // 54
        public const byte WriteBacnetAddress = 0x55; // 55 i32be
    }

    /// <summary>
    /// Reply answer types, fixed by the program's AnswerCommandTypeHelper.
    /// </summary>
    public static class AnswerCode
    {
        public const byte Read = 0x30;
        public const byte ReadExt = 0x70;
        public const byte String = 0xE0;
        public const byte Ack = 0xF0;
    }

    public class ControllerLogic
    {
        private readonly ControllerState state;

        public ControllerLogic(ControllerState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Answers one checked request frame; null when the frame is for another address.
        /// The reply copies ctl, addr and app from the request.
        /// </summary>
        public byte[] Handle(byte[] request, string source)
        {
            byte ctl = request[2];
            byte addr = request[3];
            byte app = request[4];
            byte[] payload = Frame.Payload(request);
            byte[] answer;
            string what;
            lock (state)
            {
                if (addr != state.Address)
                {
                    Console.WriteLine("req   [" + source + "] " + Frame.Hex(request) + " | address " + addr + " is not mine, no reply");
                    return null;
                }
                bool changed;
                answer = Answer(app, payload, out what, out changed);
                if (changed)
                {
                    state.Save();
                }
            }
            byte[] reply = Frame.Build(ctl, addr, app, answer);
            Console.WriteLine("req   [" + source + "] " + Frame.Hex(request) + " | app " + app + ": " + what);
            Console.WriteLine("reply [" + source + "] " + Frame.Hex(reply));
            return reply;
        }

        private byte[] Answer(int app, byte[] p, out string what, out bool changed)
        {
            changed = false;
            byte cmd = p[0];
            int id = p.Length >= 3 ? (p[1] << 8) | p[2] : 0;
            DataPoint point;
            switch (cmd)
            {
                case RequestCode.ReadPoint:
                case RequestCode.ReadPointExt:
                    what = (cmd == RequestCode.ReadPoint ? "read dp " : "ext read dp ") + id;
                    if (p.Length != 3)
                    {
                        return Nack(p, ref what);
                    }
                    point = state.Find(app, id);
                    if (point == null || point.Refused || !point.HasValue || point.IsString)
                    {
                        return Nack(p, ref what);
                    }
                    what += " = " + point.Value.ToString("R", CultureInfo.InvariantCulture);
                    if (cmd == RequestCode.ReadPoint)
                    {
                        return Concat(new byte[] { AnswerCode.Read, p[1], p[2] }, FloatBe(point.Value));
                    }
                    what += point.Hidden ? " (hidden)" : " (shown)";
                    return Concat(new byte[] { AnswerCode.ReadExt, p[1], p[2] }, FloatBe(point.Value), new byte[] { (byte)(point.Hidden ? 1 : 0) });

                case RequestCode.ReadString:
                    what = "read string dp " + id;
                    if (p.Length != 3)
                    {
                        return Nack(p, ref what);
                    }
                    point = state.Find(app, id);
                    if (point == null || point.Refused || !point.HasValue)
                    {
                        return Nack(p, ref what);
                    }
                    string text = point.IsString ? point.Text : point.Value.ToString(CultureInfo.InvariantCulture);
                    what += " = '" + text + "'";
                    return Concat(new byte[] { AnswerCode.String, p[1], p[2] }, Encoding.ASCII.GetBytes(text));

                case RequestCode.WriteFloat:
                case RequestCode.WriteInt:
                case RequestCode.WriteString:
                    return WritePoint(app, id, p, out what, out changed);

                case RequestCode.ReadClock:
                {
                    DateTime now = state.Clock;
                    what = "read clock = " + now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    return new byte[]
                    {
                        AnswerCode.Read, 0, 0, 0, 0,
                        (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day,
                        (byte)now.Hour, (byte)now.Minute, (byte)now.Second
                    };
                }

                case RequestCode.SetClock:
                {
                    what = "set clock";
                    DateTime value;
                    if (p.Length != 7 || !TryDate(2000 + p[1], p[2], p[3], p[4], p[5], p[6], out value))
                    {
                        return Nack(p, ref what);
                    }
                    state.Clock = value;
                    changed = true;
                    what += " = " + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    return Ack(0, ref what);
                }

                case RequestCode.ReadClockProgram:
                case RequestCode.ReadHoliday:
                {
                    bool clock = cmd == RequestCode.ReadClockProgram;
                    what = (clock ? "read clock program element " : "read holiday record ") + (p.Length > 1 ? p[1].ToString("X2") : "?");
                    if (p.Length != 2 || !ElementOk(clock, p[1]))
                    {
                        return Nack(p, ref what);
                    }
                    byte[] six = clock ? state.GetClockProgram(app, p[1]) : state.GetHoliday(app, p[1]);
                    what += " = " + Frame.Hex(six);
                    return Concat(new byte[] { AnswerCode.Read, 0, p[1] }, six);
                }

                case RequestCode.WriteClockProgram:
                case RequestCode.WriteHoliday:
                {
                    bool clock = cmd == RequestCode.WriteClockProgram;
                    what = (clock ? "write clock program element " : "write holiday record ") + (p.Length > 1 ? p[1].ToString("X2") : "?");
                    if (p.Length != 8 || !ElementOk(clock, p[1]))
                    {
                        return Nack(p, ref what);
                    }
                    byte[] six = new byte[6];
                    Array.Copy(p, 2, six, 0, 6);
                    if (clock)
                    {
                        state.SetClockProgram(app, p[1], six);
                    }
                    else
                    {
                        state.SetHoliday(app, p[1], six);
                    }
                    changed = true;
                    what += " = " + Frame.Hex(six);
                    return Ack(0, ref what);
                }

                case RequestCode.ReadLanguage:
                case RequestCode.ReadBacnetBaud:
                case RequestCode.ReadBacnetAddress:
                {
                    float value = cmd == RequestCode.ReadLanguage ? state.Language
                        : cmd == RequestCode.ReadBacnetBaud ? state.BacnetBaud : state.BacnetAddress;
                    what = "read " + SettingName(cmd) + " = " + value.ToString("R", CultureInfo.InvariantCulture);
                    return Concat(new byte[] { AnswerCode.Read, 0, 0 }, FloatBe(value));
                }

                case RequestCode.WriteLanguage:
                case RequestCode.WriteBacnetBaud:
                case RequestCode.WriteBacnetAddress:
                {
                    what = "write " + SettingName((byte)(cmd - 1));
                    if (p.Length != 5)
                    {
                        return Nack(p, ref what);
                    }
                    float value = (p[1] << 24) | (p[2] << 16) | (p[3] << 8) | p[4];
                    if (cmd == RequestCode.WriteLanguage)
                    {
                        state.Language = value;
                    }
                    else if (cmd == RequestCode.WriteBacnetBaud)
                    {
                        state.BacnetBaud = value;
                    }
                    else
                    {
                        state.BacnetAddress = value;
                    }
                    changed = true;
                    what += " = " + value.ToString("R", CultureInfo.InvariantCulture);
                    return Ack(0, ref what);
                }

                default:
                    what = "unknown request " + cmd.ToString("X2");
                    return Nack(p, ref what);
            }
        }

        private byte[] WritePoint(int app, int id, byte[] p, out string what, out bool changed)
        {
            changed = false;
            what = "write dp " + id;
            if (p.Length < 3 || (p[0] != RequestCode.WriteString && p.Length != 7))
            {
                return Nack(p, ref what);
            }
            DataPoint point = state.Find(app, id);
            if (point != null && (point.Refused || point.ReadOnly))
            {
                what += point.Refused ? " (refused)" : " (read-only)";
                return Nack(p, ref what);
            }
            if (point == null)
            {
                point = state.GetOrAdd(app, id);
            }
            if (p[0] == RequestCode.WriteString)
            {
                point.Text = Encoding.ASCII.GetString(p, 3, p.Length - 3);
                what += " = '" + point.Text + "'";
            }
            else
            {
                byte[] be = new byte[] { p[3], p[4], p[5], p[6] };
                if (p[0] == RequestCode.WriteFloat)
                {
                    Array.Reverse(be);
                    point.Value = BitConverter.ToSingle(be, 0);
                }
                else
                {
                    point.Value = (be[0] << 24) | (be[1] << 16) | (be[2] << 8) | be[3];
                }
                point.Text = null;
                what += " = " + point.Value.ToString("R", CultureInfo.InvariantCulture);
            }
            point.HasValue = true;
            changed = true;
            return new byte[] { AnswerCode.Ack, p[1], p[2], 0x00 };
        }

        private static bool ElementOk(bool clock, byte element)
        {
            // Clock days 0x21..0x27, holiday records 0x11..0x16.
            return clock ? element >= 0x21 && element <= 0x27 : element >= 0x11 && element <= 0x16;
        }

        private static string SettingName(byte readCode)
        {
            return readCode == RequestCode.ReadLanguage ? "basic language"
                : readCode == RequestCode.ReadBacnetBaud ? "BACnet baud rate" : "BACnet address";
        }

        private static bool TryDate(int y, int mo, int d, int h, int mi, int s, out DateTime value)
        {
            value = DateTime.MinValue;
            if (mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo) || h > 23 || mi > 59 || s > 59)
            {
                return false;
            }
            value = new DateTime(y, mo, d, h, mi, s);
            return true;
        }

        private static byte[] Ack(int id, ref string what)
        {
            what += " -> ACK";
            return new byte[] { AnswerCode.Ack, (byte)(id >> 8), (byte)id, 0x00 };
        }

        /// <summary>
        /// F0 idH idL FF; the id is the point's for point requests and 0 for all others.
        /// </summary>
        private static byte[] Nack(byte[] p, ref string what)
        {
            what += " -> NACK";
            bool carriesId = p.Length >= 3 && (p[0] == RequestCode.ReadPoint || p[0] == RequestCode.ReadPointExt
                || p[0] == RequestCode.ReadString || p[0] == RequestCode.WriteFloat
                || p[0] == RequestCode.WriteInt || p[0] == RequestCode.WriteString);
            return new byte[] { AnswerCode.Ack, carriesId ? p[1] : (byte)0, carriesId ? p[2] : (byte)0, 0xFF };
        }

        private static byte[] FloatBe(float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            return b;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] part in parts)
            {
                all.AddRange(part);
            }
            return all.ToArray();
        }
    }
}

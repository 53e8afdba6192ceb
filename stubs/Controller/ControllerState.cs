// Stand-in for the controller's memory: its data points, clock, clock programs and holidays,
// loaded from a plain-text config file and written back as a state file after every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Controller
{
    /// <summary>
    /// One data point, keyed by (app, id). A point holds a float or a string, or nothing when it
    /// was only named by a refuse/readonly/hidden line.
    /// </summary>
    public class DataPoint
    {
        public int App;
        public int Id;
        public bool HasValue;
        public float Value;
        public string Text;
        public bool Refused;
        public bool ReadOnly;
        public bool Hidden;

        public bool IsString
        {
            get { return Text != null; }
        }
    }

    /// <summary>
    /// The whole controller state. Callers lock on the instance while they read or change it.
    ///
    /// File format (config and state alike; one entry a line, '#' starts a comment):
    ///   address 1                        device address (frame byte 3)
    ///   clock 2026-01-02 03:04:05        the clock; it runs on from this value
    ///   language 0                       basic language (request 50/51)
    ///   bacnetbaud 0                     BACnet baud rate (request 52/53)
    ///   bacnetaddress 0                  BACnet address (request 54/55)
    ///   dp APP ID VALUE                  float point (decimal, invariant culture)
    ///   str APP ID TEXT                  string point (TEXT runs to the end of the line)
    ///   refuse APP ID                    reads and writes are NACKed
    ///   readonly APP ID                  reads answered, writes NACKed
    ///   hidden APP ID                    extended read reports flag 01
    ///   clockprog APP E S1 S2 S3 S4 S5 S6      clock-program element; E and S* in hex (E 21..27)
    ///   holiday APP R SY SM SD EY EM ED        holiday record; R and the dates in hex (R 11..16)
    /// APP and ID are decimal. The state file repeats every entry in this format, so it can be
    /// given back as --config.
    /// </summary>
    public class ControllerState
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public int Address = 1;
        public float Language;
        public float BacnetBaud;
        public float BacnetAddress;

        private readonly Dictionary<long, DataPoint> points = new Dictionary<long, DataPoint>();
        private readonly SortedDictionary<int, byte[]> clockPrograms = new SortedDictionary<int, byte[]>();
        private readonly SortedDictionary<int, byte[]> holidays = new SortedDictionary<int, byte[]>();

        // The clock runs on from the last set: shown time = now + offset.
        private TimeSpan clockOffset = TimeSpan.Zero;

        public string StatePath;

        private static long Key(int app, int id)
        {
            return ((long)app << 32) | (uint)id;
        }

        public DataPoint Find(int app, int id)
        {
            DataPoint p;
            if (points.TryGetValue(Key(app, id), out p))
            {
                return p;
            }
            if (points.TryGetValue(Key(0, id), out p))
            {
                return p;
            }
            return null;
        }

        public DataPoint GetOrAdd(int app, int id)
        {
            DataPoint p;
            if (!points.TryGetValue(Key(app, id), out p))
            {
                p = new DataPoint { App = app, Id = id };
                points[Key(app, id)] = p;
            }
            return p;
        }

        public DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
            set { clockOffset = value - DateTime.Now; }
        }

        public byte[] GetClockProgram(int app, int element)
        {
            byte[] slots;
            if (clockPrograms.TryGetValue(app * 256 + element, out slots))
            {
                return slots;
            }
            return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        }

        public void SetClockProgram(int app, int element, byte[] slots)
        {
            clockPrograms[app * 256 + element] = slots;
        }

        public byte[] GetHoliday(int app, int record)
        {
            byte[] dates;
            if (holidays.TryGetValue(app * 256 + record, out dates))
            {
                return dates;
            }
            return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        }

        public void SetHoliday(int app, int record, byte[] dates)
        {
            holidays[app * 256 + record] = dates;
        }

        public void Load(string path)
        {
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                try
                {
                    LoadLine(line);
                }
                catch (Exception ex)
                {
                    throw new FormatException(path + ":" + lineNo + ": " + ex.Message + " in '" + raw + "'");
                }
            }
        }

        private void LoadLine(string line)
        {
            string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (f[0].ToLowerInvariant())
            {
                case "address":
                    Address = int.Parse(f[1], Inv);
                    break;
                case "clock":
                    Clock = DateTime.ParseExact(f[1] + " " + f[2], "yyyy-MM-dd HH:mm:ss", Inv);
                    break;
                case "language":
                    Language = float.Parse(f[1], Inv);
                    break;
                case "bacnetbaud":
                    BacnetBaud = float.Parse(f[1], Inv);
                    break;
                case "bacnetaddress":
                    BacnetAddress = float.Parse(f[1], Inv);
                    break;
                case "dp":
                {
                    DataPoint p = GetOrAdd(int.Parse(f[1], Inv), int.Parse(f[2], Inv));
                    p.Value = float.Parse(f[3], NumberStyles.Float, Inv);
                    p.Text = null;
                    p.HasValue = true;
                    break;
                }
                case "str":
                {
                    // The text is everything after the third field, inner spaces kept.
                    string[] parts = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    DataPoint p = GetOrAdd(int.Parse(parts[1], Inv), int.Parse(parts[2], Inv));
                    p.Text = parts.Length > 3 ? parts[3] : string.Empty;
                    p.HasValue = true;
                    break;
                }
                case "refuse":
                    GetOrAdd(int.Parse(f[1], Inv), int.Parse(f[2], Inv)).Refused = true;
                    break;
                case "readonly":
                    GetOrAdd(int.Parse(f[1], Inv), int.Parse(f[2], Inv)).ReadOnly = true;
                    break;
                case "hidden":
                    GetOrAdd(int.Parse(f[1], Inv), int.Parse(f[2], Inv)).Hidden = true;
                    break;
                case "clockprog":
                    SetClockProgram(int.Parse(f[1], Inv), ParseHex(f[2]), ParseSix(f, 3));
                    break;
                case "holiday":
                    SetHoliday(int.Parse(f[1], Inv), ParseHex(f[2]), ParseSix(f, 3));
                    break;
                default:
                    throw new FormatException("unknown entry '" + f[0] + "'");
            }
        }

        private static byte ParseHex(string s)
        {
            return byte.Parse(s, NumberStyles.AllowHexSpecifier, Inv);
        }

        private static byte[] ParseSix(string[] f, int start)
        {
            if (f.Length != start + 6)
            {
                throw new FormatException("six hex bytes expected");
            }
            byte[] b = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                b[i] = ParseHex(f[start + i]);
            }
            return b;
        }

        public string Format()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# controller stand-in state, " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv));
            sb.AppendLine("address " + Address.ToString(Inv));
            sb.AppendLine("clock " + Clock.ToString("yyyy-MM-dd HH:mm:ss", Inv));
            sb.AppendLine("language " + Language.ToString("R", Inv));
            sb.AppendLine("bacnetbaud " + BacnetBaud.ToString("R", Inv));
            sb.AppendLine("bacnetaddress " + BacnetAddress.ToString("R", Inv));
            foreach (DataPoint p in points.Values.OrderBy(x => x.App).ThenBy(x => x.Id))
            {
                string key = p.App.ToString(Inv) + " " + p.Id.ToString(Inv);
                if (p.HasValue && p.IsString)
                {
                    sb.AppendLine("str " + key + " " + p.Text);
                }
                else if (p.HasValue)
                {
                    sb.AppendLine("dp " + key + " " + p.Value.ToString("R", Inv));
                }
                if (p.Refused)
                {
                    sb.AppendLine("refuse " + key);
                }
                if (p.ReadOnly)
                {
                    sb.AppendLine("readonly " + key);
                }
                if (p.Hidden)
                {
                    sb.AppendLine("hidden " + key);
                }
            }
            foreach (KeyValuePair<int, byte[]> e in clockPrograms)
            {
                sb.AppendLine("clockprog " + (e.Key / 256).ToString(Inv) + " " + (e.Key % 256).ToString("X2") + " " + Frame.Hex(e.Value));
            }
            foreach (KeyValuePair<int, byte[]> e in holidays)
            {
                sb.AppendLine("holiday " + (e.Key / 256).ToString(Inv) + " " + (e.Key % 256).ToString("X2") + " " + Frame.Hex(e.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rewrites the state file in one step (temp file, then rename), so a reader never sees a
        /// half-written file.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(StatePath))
            {
                return;
            }
            string temp = StatePath + ".tmp";
            File.WriteAllText(temp, Format());
            if (File.Exists(StatePath))
            {
                File.Replace(temp, StatePath, null);
            }
            else
            {
                File.Move(temp, StatePath);
            }
        }
    }
}

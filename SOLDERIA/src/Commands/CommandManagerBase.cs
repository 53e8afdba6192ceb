namespace SOLDERIA.Commands
{
    using SOLDERIA.Communication;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Builds the request frames for the controller:
    /// 01 35 controller address application xor N ~N payload CRChi CRClo 04, where xor is
    /// 35^controller^address^application, N is the payload length plus the two CRC bytes, and the
    /// CRC-16 covers N, ~N and the payload. payload[0] is the request code.
    /// </summary>
    public class CommandManagerBase
    {
        #region Request codes

        // 0x31 (read data point) is the controller's own code. The other codes are this
        // project's own table; the controller stand-in (stubs/Controller) answers the same table.
        public const byte ReadDataPoint = 0x31;
        public const byte ReadDataPointExt = 0x71;
        public const byte ReadDomainString = 0xE1;
        public const byte WriteDataPointFloat = 0x32;
        public const byte WriteDataPointInt = 0x33;
        public const byte WriteDataPointString = 0x34;
        public const byte ReadTime = 0x40;
        public const byte WriteTime = 0x41;
        public const byte ReadClockElement = 0x42;
        public const byte WriteClockElement = 0x43;
        public const byte ReadHoliday = 0x44;
        public const byte WriteHoliday = 0x45;
        public const byte ReadBasicLanguage = 0x50;
        public const byte WriteBasicLanguage = 0x51;
        public const byte ReadBaudRateBACNet = 0x52;
        public const byte WriteBaudRateBACNet = 0x53;
        public const byte ReadAddressBACNet = 0x54;
        public const byte WriteAddressBACNet = 0x55;

        /// <summary>
        /// Application id of the free time channel.
        /// </summary>
        public const int FreeTimeAppId = 91;

        #endregion

        #region Frames

        /// <summary>
        /// Frames a payload for the device address of the settings.
        /// </summary>
        protected static List<byte> BuildFrame(int appId, params byte[] payload)
        {
            return BuildFrame(ApplicationManager.Instance.DeviceAdress, appId, payload);
        }

        /// <summary>
        /// Frames a payload; byte 2 is the controller type the queue compares against.
        /// </summary>
        protected static List<byte> BuildFrame(int address, int appId, params byte[] payload)
        {
            byte controller = (byte)ApplicationManager.Instance.ControllerType;
            byte length = (byte)(payload.Length + 2);
            var frame = new List<byte> { 0x01, 0x35, controller, (byte)address, (byte)appId };
            frame.Add((byte)(0x35 ^ controller ^ (byte)address ^ (byte)appId));

            var checkedPart = new List<char> { (char)length, (char)(0xFF - length) };
            foreach (byte b in payload)
            {
                checkedPart.Add((char)b);
            }

            int crc = CommunicationHelper.CRC(checkedPart.ToArray(), checkedPart.Count);
            foreach (char c in checkedPart)
            {
                frame.Add((byte)c);
            }

            frame.Add((byte)(crc >> 8));
            frame.Add((byte)(crc & 0xFF));
            frame.Add(0x04);
            return frame;
        }

        /// <summary>
        /// A request code followed by the data point id, high byte first, and the value bytes.
        /// </summary>
        private static byte[] PointPayload(byte code, int dataPointId, byte[] value = null)
        {
            var payload = new List<byte> { code, (byte)(dataPointId >> 8), (byte)(dataPointId & 0xFF) };
            if (value != null)
            {
                payload.AddRange(value);
            }

            return payload.ToArray();
        }

        private static byte[] CodeWithValue(byte code, int value)
        {
            var payload = new List<byte> { code };
            payload.AddRange(BigEndian(value));
            return payload.ToArray();
        }

        private static byte[] BigEndian(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        private static byte[] BigEndian(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        #endregion

        #region Identity

        /// <summary>
        /// Data point 1 holds the controller type code.
        /// </summary>
        public virtual List<byte> GetControllerType(int adress)
        {
            return BuildFrame(adress, 0, PointPayload(ReadDataPoint, 1));
        }

        /// <summary>
        /// Data point 2 holds the software version.
        /// </summary>
        public virtual List<byte> GetSoftwareVersion()
        {
            return BuildFrame(0, PointPayload(ReadDataPoint, 2));
        }

        /// <summary>
        /// Data point 5 is 1 when the controller answers extended reads.
        /// </summary>
        public virtual List<byte> GetSupportExtendedReadDataPoint()
        {
            return BuildFrame(0, PointPayload(ReadDataPoint, 5));
        }

        #endregion

        #region Data points

        public virtual List<byte> GetSimpleDataPoint(int dataPointId, int appId)
        {
            return BuildFrame(appId, PointPayload(ReadDataPoint, dataPointId));
        }

        /// <summary>
        /// The extended read, answered with the value and a flag telling whether it is shown.
        /// </summary>
        public virtual List<byte> GetDataPoint(int dataPointId, int appId)
        {
            return BuildFrame(appId, PointPayload(ReadDataPointExt, dataPointId));
        }

        public virtual List<byte> GetDomain(int domainId, int appId = 0)
        {
            return BuildFrame(appId, PointPayload(ReadDomainString, domainId));
        }

        public virtual List<byte> SetDataPoint(int dataPointId, int newValue, int appId)
        {
            return BuildFrame(appId, PointPayload(WriteDataPointInt, dataPointId, BigEndian(newValue)));
        }

        public virtual List<byte> SetDataPoint(int dataPointId, string newValue, int appId)
        {
            return BuildFrame(appId, PointPayload(WriteDataPointString, dataPointId, Encoding.Default.GetBytes(newValue ?? string.Empty)));
        }

        public virtual List<byte> SetDataPointInt(int dataPointId, int newValue)
        {
            return SetDataPoint(dataPointId, newValue, 0);
        }

        public virtual List<byte> SetDataPointFloat(int dataPointId, float newValue, int appId = 0)
        {
            return BuildFrame(appId, PointPayload(WriteDataPointFloat, dataPointId, BigEndian(newValue)));
        }

        #endregion

        #region Clock, clock programs and holidays

        public virtual List<byte> GetTime()
        {
            return BuildFrame(0, ReadTime);
        }

        /// <summary>
        /// Year as years since 2000, then month, day, hour, minute and second.
        /// </summary>
        public virtual List<byte> SetTime(DateTime dt)
        {
            return BuildFrame(0, WriteTime, (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day,
                (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second);
        }

        /// <summary>
        /// Reads one day (element) of the clock program of the circuit param.
        /// </summary>
        public virtual List<byte> GetTimeZone(int param, int zone)
        {
            return BuildFrame(param, ReadClockElement, (byte)zone);
        }

        /// <summary>
        /// Reads one day (element) of the free time program.
        /// </summary>
        public virtual List<byte> GetFreeTimeZone(int param)
        {
            return BuildFrame(FreeTimeAppId, ReadClockElement, (byte)param);
        }

        /// <summary>
        /// Writes the three on/off pairs of one day (element zone) of a clock program; the
        /// circuit is appId, or param when appId is 0.
        /// </summary>
        public virtual List<byte> SetDomainTime(int param, int zone, int pg1, int pg2, int pg3, int atstarp, int atstart, int atstop, int appId)
        {
            return BuildFrame(appId != 0 ? appId : param, WriteClockElement, (byte)zone,
                (byte)pg1, (byte)pg2, (byte)pg3, (byte)atstarp, (byte)atstart, (byte)atstop);
        }

        /// <summary>
        /// Reads holiday record dayzone of the circuit adress.
        /// </summary>
        public virtual List<byte> GetHolidayProgramData(int dayzone, int adress)
        {
            return BuildFrame(adress, ReadHoliday, (byte)dayzone);
        }

        /// <summary>
        /// Writes holiday record zone of the circuit adress: start and resume date, years since
        /// 2000.
        /// </summary>
        public virtual List<byte> SetHTime(int zone, int y, int m, int d, int y1, int m1, int d1, int adress)
        {
            return BuildFrame(adress, WriteHoliday, (byte)zone, (byte)y, (byte)m, (byte)d, (byte)y1, (byte)m1, (byte)d1);
        }

        #endregion

        #region Settings of the controller

        public virtual List<byte> GetBasicLanguage()
        {
            return BuildFrame(0, ReadBasicLanguage);
        }

        public virtual List<byte> SetBasicLanguage(int index)
        {
            return BuildFrame(0, CodeWithValue(WriteBasicLanguage, index));
        }

        public virtual List<byte> GetBaudRateBACNet()
        {
            return BuildFrame(0, ReadBaudRateBACNet);
        }

        public virtual List<byte> SetBaudRateBACNet(int index)
        {
            return BuildFrame(0, CodeWithValue(WriteBaudRateBACNet, index));
        }

        public virtual List<byte> GetAddressBACNet()
        {
            return BuildFrame(0, ReadAddressBACNet);
        }

        public virtual List<byte> SetAddressBACNet(int index)
        {
            return BuildFrame(0, CodeWithValue(WriteAddressBACNet, index));
        }

        #endregion

        #region Modem

        /// <summary>
        /// AT text goes to the modem as it is, without a frame.
        /// </summary>
        public virtual List<byte> GetModemStr(string command)
        {
            return new List<byte>(Encoding.ASCII.GetBytes(command));
        }

        public virtual List<byte> GetModemStr2(string command)
        {
            return new List<byte>(Encoding.ASCII.GetBytes(command));
        }

        #endregion
    }
}

/*
 * Decodes device reply frames into dates, times, controller types, software versions, data-point
 * values, text and acknowledgements. Each operation has two overloads, one for raw bytes and one
 * for a list of two-digit hex strings, and both read the same positions. Most readers treat
 * elements from index 3 on as payload, and GetDataPointId reads the id from indexes 1 and 2.
 * Multi-byte numeric payloads are reversed before CommunicationHelper.ByteArrayToFloat converts
 * them. The DateTime readers raise a static flag on ProjectControlModel while they build the
 * value.
 */
namespace SOLDERIA.Commands
{
    using SOLDERIA.Communication;
    using SOLDERIA.Enums;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
	using System.Linq;
    using System.Text;

    /// <summary>
    /// Every member is virtual, so a device-specific subclass can override how any single frame is
    /// read.
    /// </summary>
    public class CommandTranslatorBase
    {
        /// <summary>
        /// Elements 5 to 10 are hex fields for the year offset from 2000, month, day, hour, minute
        /// and second, so "18","0C","1F","17","3B","00" gives 2024-12-31 23:59:00.
        /// </summary>
        public virtual DateTime GetDateTime(List<string> data)
        {
            // Frames with fewer than 11 elements return DateTime.MinValue (0001-01-01) instead of
            // throwing, so callers can test for that value.
            if (data.Count < 11)
            {
                return new DateTime(1, 1, 1, 0, 0, 0);
            }

            // The flag is set only around parsing and is reset even if parsing or the DateTime
            // constructor throws on an out-of-range field.
            ViewModels.ProjectControlModel.isRdoBlocked = true;
            try
            {
                int year = 2000 + int.Parse(data[5], NumberStyles.AllowHexSpecifier);
                int month = int.Parse(data[6], NumberStyles.AllowHexSpecifier);
                int day = int.Parse(data[7], NumberStyles.AllowHexSpecifier);
                int hour = int.Parse(data[8], NumberStyles.AllowHexSpecifier);
                int minute = int.Parse(data[9], NumberStyles.AllowHexSpecifier);
                int second = int.Parse(data[10], NumberStyles.AllowHexSpecifier);
                return new DateTime (year, month, day, hour, minute, second);
            }
            finally
            {
                ViewModels.ProjectControlModel.isRdoBlocked = false;
            }
        }

        /// <summary>
        /// Same layout as the list overload, but each field is the raw byte value, so the year can
        /// range from 2000 to 2255.
        /// </summary>
        public virtual DateTime GetDateTime(byte[] data)
        {
            if (data.Length < 11)
            {
                return new DateTime(1, 1, 1, 0, 0, 0);
            }

            ViewModels.ProjectControlModel.isRdoBlocked = true;
            try
            {
                int year = 2000 + data[5];
                int month = data[6];
                int day = data[7];
                int hour = data[8];
                int minute = data[9];
                int second = data[10];
                return new DateTime(year, month, day, hour, minute, second);
            }
            finally
            {
                ViewModels.ProjectControlModel.isRdoBlocked = false;
            }
        }

        /// <summary>
        /// Each element is followed by a newline, so ["A","B"] gives "A", newline, "B", newline;
        /// both a null list and an empty list give "".
        /// </summary>
        public virtual string GetModemData(List<string> data)
        {
            if (data == null)
            {
                return "";
            }

            string modemStr = "";
            foreach (string str in data)
            {
                modemStr += str + Environment.NewLine;
            }
            return modemStr;
        }

        /// <summary>
        /// Returns seven ints, element 2 followed by elements 3 to 8, or null when the frame has
        /// fewer than 9 elements.
        /// </summary>
        public virtual List<int> GetHDatetime(List<string> data)
        {
            List<int> dateList = new List<int>();

            if (data.Count < 9)
            {
                return null;
            }

            // Only element 2 is parsed as decimal, so "12" gives 12 rather than 18, and a hex
            // digit A-F here throws FormatException.
            int day = Convert.ToInt32(data[2].ToString());
            dateList.Add(day);
            for (int i = 3; i < 9; i++)
            {
                dateList.Add(int.Parse(data[i], NumberStyles.AllowHexSpecifier));
            }

            return dateList;
        }

        public virtual List<int> GetHDatetime(byte[] data)
        {
            List<int> dateList = new List<int>();

            if (data.Length < 9)
            {
                return null;
            }

            // The byte's hex text is read as decimal, as in the string overload.
            int day = Convert.ToInt32(data[2].ToString("X2"));
            dateList.Add(day);
            for (int i = 3; i < 9; i++)
            {
                // The remaining fields are taken as raw byte values with no conversion.
                dateList.Add(data[i]);
            }

            return dateList;
        }

        /// <summary>
        /// Returns seven ints: element 2 as decimal, then three pairs in which the first value is
        /// taken as hex and the second has 128 subtracted, so "80" becomes 0 and "7F" becomes -1;
        /// null if fewer than 9 elements.
        /// </summary>
        public virtual List<int> GetHTime(List<string> data)
        {
            List<int> timeList = new List<int>();

            if (data.Count < 9)
            {
                              return null;
            }

            timeList.Add(Convert.ToInt32(data[2]));
            timeList.Add(int.Parse(data[3], NumberStyles.AllowHexSpecifier));
            int val = int.Parse(data[4], NumberStyles.AllowHexSpecifier);
            timeList.Add(val - 128);
            timeList.Add(int.Parse(data[5], NumberStyles.AllowHexSpecifier));
            val = int.Parse(data[6], NumberStyles.AllowHexSpecifier);
            timeList.Add(val - 128);
            timeList.Add(int.Parse(data[7], NumberStyles.AllowHexSpecifier));
            val = int.Parse(data[8], NumberStyles.AllowHexSpecifier);
            timeList.Add(val - 128);

            return timeList;
        }

        public virtual List<int> GetHTime(byte[] data)
        {
            List<int> timeList = new List<int>();

            if (data.Length < 9)
            {
                return null;
            }
            
            // The byte's hex text is read as decimal, so 0x25 gives 25, while 0x2A throws
            // FormatException.
            timeList.Add(Convert.ToInt32(data[2].ToString("X2")));
            timeList.Add((int)data[3]);
            timeList.Add(data[4] - 128);
            timeList.Add((int)data[5]);
            timeList.Add(data[6] - 128);
            timeList.Add((int)data[7]);
            timeList.Add(data[8] - 128);

            return timeList;
        }

        /// <summary>
        /// Bytes from index 3 on are reversed, converted to a float and truncated to int before the
        /// table lookup, so 94.7 maps to ECR4x2; any code not listed gives NONE.
        /// </summary>
        public virtual DevicesEnum GetControllerType(byte[] data)
        {
            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < data.Length; i++)
            {
                byteValue.Add(data[i]);
            }

            byteValue.Reverse();
            int val = (int)CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
            switch (val)
            {
                case 94: return DevicesEnum.ECR4x2;
                case 91: return DevicesEnum.ECR4xx;
                case 50: return DevicesEnum.RDO3x3;
                case 54: return DevicesEnum.RDO244;
                case 56: return DevicesEnum.RDO3x4;
                case 58: return DevicesEnum.RDO344;
                case 70: return DevicesEnum.RCM311;
                case 92: return DevicesEnum.ECR3xx;
                case 98: return DevicesEnum.ECM350;
                default: return DevicesEnum.NONE;
            }
        }

        /// <summary>
        /// Each element from index 3 goes through HexToByte and is appended, and the whole sequence
        /// is then reversed before conversion.
        /// </summary>
        public virtual DevicesEnum GetControllerType(List<string> data)
        {
            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < data.Count; i++)
            {
                byte[] byteArray = CommunicationHelper.HexToByte(data[i]);
                byteValue.AddRange(byteArray);
            }

            byteValue.Reverse();
            int val = (int)CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
            switch (val)
            {
                case 94: return DevicesEnum.ECR4x2;
                case 91: return DevicesEnum.ECR4xx;
                case 50: return DevicesEnum.RDO3x3;
                case 54: return DevicesEnum.RDO244;
                case 56: return DevicesEnum.RDO3x4;
                case 58: return DevicesEnum.RDO344;
                case 70: return DevicesEnum.RCM311;
                case 92: return DevicesEnum.ECR3xx;
                case 98: return DevicesEnum.ECM350;
                default: return DevicesEnum.NONE;
            }
        }

        /// <summary>
        /// Decodes the payload like GetControllerType but returns the float as it is, without
        /// truncation or a table lookup.
        /// </summary>
        public virtual float GetSoftwareVersion(List<string> data)
        {
            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < data.Count; i++)
            {
                byte[] byteArray = CommunicationHelper.HexToByte(data[i]);
                byteValue.AddRange(byteArray);
            }

            byteValue.Reverse();
            return CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
        }

        public virtual float GetSoftwareVersion(byte[] data)
        {
            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < data.Length; i++)
            {
                byteValue.Add(data[i]);
            }

            byteValue.Reverse();
            return CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
        }

        /// <summary>
        /// Four-byte frames with header 0xF0 are boolean replies, where a last byte of 0xFF means
        /// false and 0x00 means true. Otherwise the result is a boxed float, or false when there is
        /// no payload.
        /// </summary>
        public virtual object ReadDataPoint(byte[] data)
        {
            if (data.Length == 4 && data[0] == 0xF0 && data[3] == 0xFF)
            {
                return false;
            }
            if (data.Length == 4 && data[0] == 0xF0 && data[3] == 0x00)
            {
                return true;
            }
            int dataLen = 0;       
            // Header 0x70 drops the final byte from the payload, so an 8-byte frame uses indexes 3
            // to 6; header 0x30 keeps every byte to the end.
            if (data[0] == 0x70)
            {
                dataLen = data.Length - 1;
            }
            if (data[0] == 0x30)
            {
                dataLen = data.Length;
            }

            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < dataLen; i++)
            {
                byteValue.Add(data[i]);
            }

            byteValue.Reverse();
            // An empty payload, as with a 3-byte 0x30 frame or any header other than 0x70 or 0x30
            // where dataLen stays 0, returns false instead of converting an empty array.
            if (byteValue.Count == 0)
            {
                return false;
            }
            return CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
        }

        /// <summary>
        /// Header comparisons are exact and case-sensitive, so "f0" or "ff" do not match.
        /// </summary>
        public virtual object ReadDataPoint(List<string> data)
        {
            if (data.Count == 4 && data[0] == "F0" && data[3] == "FF")
            {
                return false;
            }
            if (data.Count == 4 && data[0] == "F0" && data[3] == "00")
            {
                return true;
            }
            int dataLen = 0;
            if (data[0] == "70")
            {
                dataLen = data.Count - 1;
            }
            if (data[0] == "30")
            {
                dataLen = data.Count;
            }

            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < dataLen; i++)
            {
                byte[] byteArray = CommunicationHelper.HexToByte(data[i]);
                byteValue.AddRange(byteArray);
            }

            byteValue.Reverse();
            if (byteValue.Count == 0)
            {
                return false;
            }
            return CommunicationHelper.ByteArrayToFloat(byteValue.ToArray());
        }

        /// <summary>
        /// The date is bit-packed. The low six bits of byte 3 hold the year offset, the high six
        /// bits of byte 4 hold the month, and the day is the low two bits of byte 4 followed by the
        /// high four bits of byte 5. For example, 0x18, 0x31, 0xF0 gives year 2024, month 12 and
        /// day 31, returned as [day, month, year].
        /// </summary>
        public virtual object ReadRDODateTime(byte[] data)
        {
            int year = Convert.ToInt32((Convert.ToString(data[3], 2).PadLeft(8, '0').Remove(0, 2)), 2);
            year += 2000;
            string bin1 = Convert.ToString(data[4], 2).PadLeft(8, '0');
            int month = Convert.ToInt32(bin1.Substring(0, 6),2);
            string bin2 = Convert.ToString(data[5], 2).PadLeft(8, '0');
            int day = Convert.ToInt32((bin1.Remove(0, 6)) + (bin2 .Substring(0,4)),2);
            return new List<int> {day, month, year};
        }

        /// <summary>
        /// Applies the same bit slicing as the byte overload to the binary text that HexToBinary
        /// returns for elements 3 to 5.
        /// </summary>
        public virtual object ReadRDODateTime(List<string> data)
        {
            int year = Convert.ToInt32((CommunicationHelper.HexToBinary(data[3]).Remove(0, 2)), 2);
            year += 2000;
            string bin1 = CommunicationHelper.HexToBinary(data[4]);
            int month = Convert.ToInt32(bin1.Substring(0, 6), 2);
            string bin2 = CommunicationHelper.HexToBinary(data[5]);
            int day = Convert.ToInt32((bin1.Remove(0, 6)) + (bin2.Substring(0, 4)), 2);
            return new List<int> { day, month, year };
        }

        /// <summary>
        /// Eight-byte frames count as displayed only when the last byte is 0. Other lengths count
        /// as displayed only when the header is 0x30.
        /// </summary>
        public virtual bool IsDataPointDisplayed(byte[] data)
        {
            if (data.Length == 8)
            {
                if (data[7] == 0)
                {
                    return true;
                }
                return false;
            }

            if (data[0] == 0x30)
            {
                return true;
            }

            return false;
        }

        public virtual bool IsDataPointDisplayed(List<string> data)
        {
            if (data.Count == 8)
            {
                if (data[7] == "00")
                {
                    return true;
                }
                return false;
            }

            if (data[0] == "30")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A frame shorter than 3 bytes gives a negative count, which makes GetString throw.
        /// </summary>
        public virtual string ReadDomainStr(byte[] data)
        {
            // Like the string overload, this decodes from index 3, after the header, with the
            // system ANSI code page.
            string result = System.Text.Encoding.Default.GetString(data, 3, data.Length - 3);
            return CommunicationHelper.RemoveSpecialCharacters(result);
        }

        public virtual string ReadDomainStr(List<string> data)
        {
            List<byte> byteValue = new List<byte>();
            for (int i = 3; i < data.Count; i++)
            {
                byte[] byteArray = CommunicationHelper.HexToByte(data[i]);
                byteValue.AddRange(byteArray);
            }
            string result = System.Text.Encoding.Default.GetString(byteValue.ToArray());
            return CommunicationHelper.RemoveSpecialCharacters(result);
        }

        /// <summary>
        /// Byte 3 equal to 0 is an ACK and any other value is a NACK; frames shorter than 4 bytes
        /// throw IndexOutOfRangeException.
        /// </summary>
        public virtual bool GetACKorNACK(byte[] data)
        {
            if (data[3] == 0)
            {
                return true;
            }
            return false;
        }

        public virtual bool GetACKorNACK(List<string> data)
        {
            // Only the exact text "00" counts as an ACK, so "0" is read as a NACK.
            if (data[3] == "00")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bytes 1 and 2 form a big-endian 16-bit id. The low byte is padded to two hex digits so
        /// that 0x01, 0x05 gives "105", which is 261.
        /// </summary>
        public virtual int GetDataPointId(byte[] data)
        {
            string dataStr = Convert.ToString(data[1], 16) + Convert.ToString(data[2], 16).PadLeft(2, '0');
            return int.Parse(dataStr, NumberStyles.HexNumber);
        }

        /// <summary>
        /// The two hex strings are joined, so "01","05" gives 0x0105 = 261.
        /// </summary>
        public virtual int GetDataPointId(List<string> data)
        {
            return int.Parse(data[1] + data[2], NumberStyles.HexNumber);
        }
    }
}

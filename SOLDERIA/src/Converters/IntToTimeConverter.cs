/*
 * Maps an integer slot index to a quarter-hour time label from a fixed table built once per
 * converter instance. The table holds 97 entries, "0:00" at index 0 through "24:00" at index 96,
 * so index n stands for n times 15 minutes. A few codes are shown as markers instead of times, and
 * values above 128 have 128 subtracted before the lookup. The WPF Convert overload delegates to a
 * one-argument Convert that callers can also use directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SOLDERIA.Converters
{
    public class IntToTimeConverter : IValueConverter
    {
        /// <summary>
        /// Lookup table of time labels indexed by slot; it is filled only in the constructor and is
        /// not changed afterwards.
        /// </summary>
        List<string> times;

        public IntToTimeConverter()
        {
            times = new List<string>();

            // Entries go up in steps of 15 minutes, four per hour, so index 5 is "1:15".
            times.Add("0:00");
            times.Add("0:15");
            times.Add("0:30");
            times.Add("0:45");

            times.Add("1:00");
            times.Add("1:15");
            times.Add("1:30");
            times.Add("1:45");

            times.Add("2:00");
            times.Add("2:15");
            times.Add("2:30");
            times.Add("2:45");

            times.Add("3:00");
            times.Add("3:15");
            times.Add("3:30");
            times.Add("3:45");

            times.Add("4:00");
            times.Add("4:15");
            times.Add("4:30");
            times.Add("4:45");

            times.Add("5:00");
            times.Add("5:15");
            times.Add("5:30");
            times.Add("5:45");

            times.Add("6:00");
            times.Add("6:15");
            times.Add("6:30");
            times.Add("6:45");

            times.Add("7:00");
            times.Add("7:15");
            times.Add("7:30");
            times.Add("7:45");

            times.Add("8:00");
            times.Add("8:15");
            times.Add("8:30");
            times.Add("8:45");

            times.Add("9:00");
            times.Add("9:15");
            times.Add("9:30");
            times.Add("9:45");

            times.Add("10:00");
            times.Add("10:15");
            times.Add("10:30");
            times.Add("10:45");

            times.Add("11:00");
            times.Add("11:15");
            times.Add("11:30");
            times.Add("11:45");

            times.Add("12:00");
            times.Add("12:15");
            times.Add("12:30");
            times.Add("12:45");

            times.Add("13:00");
            times.Add("13:15");
            times.Add("13:30");
            times.Add("13:45");

            times.Add("14:00");
            times.Add("14:15");
            times.Add("14:30");
            times.Add("14:45");

            times.Add("15:00");
            times.Add("15:15");
            times.Add("15:30");
            times.Add("15:45");

            times.Add("16:00");
            times.Add("16:15");
            times.Add("16:30");
            times.Add("16:45");

            times.Add("17:00");
            times.Add("17:15");
            times.Add("17:30");
            times.Add("17:45");

            times.Add("18:00");
            times.Add("18:15");
            times.Add("18:30");
            times.Add("18:45");

            times.Add("19:00");
            times.Add("19:15");
            times.Add("19:30");
            times.Add("19:45");

            times.Add("20:00");
            times.Add("20:15");
            times.Add("20:30");
            times.Add("20:45");

            times.Add("21:00");
            times.Add("21:15");
            times.Add("21:30");
            times.Add("21:45");

            times.Add("22:00");
            times.Add("22:15");
            times.Add("22:30");
            times.Add("22:45");

            times.Add("23:00");
            times.Add("23:15");
            times.Add("23:30");
            times.Add("23:45");

            // The last entry, index 96, ends the day at "24:00".
            times.Add("24:00");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object Convert(object value)
        {
            // Only boxed ints are mapped; any other value, including null, is returned unchanged.
            if (value is int)
            {
                int index = (int)value;
                switch(index)
                {
                    // -1 is shown as "[NA]".
                    case -1:
                        return "[NA]";

                    // 255, 127 and -128 are shown as "[-]", checked before any offset is applied.
                    case 255:
                    case 127:
                    case -128:
                        return "[-]";

                }
                // Values above 128 lose 128, so 130 maps to index 2, "0:30"; 128 itself is not
                // shifted and lies past the table.
                if (index > 128)
                    index -= 128;
                try
                {
                    // Indexes outside 0 to 96, whether turned away by this check or throwing in
                    // the list indexer and caught below, return the original int.
                    if (index <= times.Count)
                        return times[index];
                    else
                        return value;
                }
                catch
                {
                    return value;
                }
            }
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

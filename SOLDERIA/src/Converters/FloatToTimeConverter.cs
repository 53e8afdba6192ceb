/*
 * Formats a number as "hh:mm" text, reading the part before a comma, dot or colon as hours and the
 * part after it as minutes. This is the form TimeToFloatingPointConverter produces: a float such
 * as 7.5 for 7:50 has lost the trailing zero of its minutes, so a one-digit minute part is padded
 * on the right.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Linq;

namespace SOLDERIA.Converters
{
    sealed internal class FloatToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string number=value.ToString();

            string[] parts = null;
            // The last separator found decides the split, since each check overwrites the previous
            // result.
            if (number.Contains(","))
                parts = number.Split(',');
            if (number.Contains("."))
                parts = number.Split('.');
            if (number.Contains(":"))
                parts = number.Split(':');

            if(parts == null)
            {
                // A whole number becomes whole hours: "7" gives "07:00".
                if (number.Count() == 1)
                    number = "0" + number;

                return number + ":00";
            }

            if(parts.Count()>0)
            {
                if (parts.Count() == 1)
                {
                    string time = parts[0];
                    if (time.Length == 1)
                        time = "0" + time;
                    return time + ":00";
                }
                else
                    if(parts.Count() == 2)
                    {
                        // Example: "7.5" gives "07:50", and "14.05" gives "14:05".
                        string hours = parts[0];
                        string minutes = parts[1];

                        if (hours.Length == 1)
                            hours = "0" + hours;
                        if (minutes.Length == 1)
                            minutes = minutes + "0";

                        return hours + ":" + minutes;
                    }
            }

            // With three or more parts, e.g. "1:2:3", no time is built and the value falls through
            // to these returns.
            if (value is int)
                return ((int) value).ToString() + ":00";

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

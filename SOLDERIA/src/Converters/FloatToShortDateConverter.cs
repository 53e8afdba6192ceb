/*
 * Turns a number's text of two parts, split by a comma, dot or colon, into a string of the form
 * "dd.mm", padding the first part on the left and the second on the right.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SOLDERIA.Converters
{
    sealed internal class FloatToShortDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string number = value.ToString();

            string[] parts = null;
            // The checks run in order, so the last separator found wins: "1,5.2" splits on the dot
            // into "1,5" and "2".
            if (number.Contains(","))
                parts = number.Split(',');
            if (number.Contains("."))
                parts = number.Split('.');
            if (number.Contains(":"))
                parts = number.Split(':');

            // Text with no separator, such as "7", comes back as that string.
            if (parts == null)
                return number;

            // Only exactly two parts are reformatted, e.g. "5.12" gives "05.12" and "12.1" gives
            // "12.10"; three or more parts return the original value.
            if (parts.Count() > 0 && parts.Count() == 2)
            {
                string day = parts[0];
                string month = parts[1];

                if (day.Length == 1)
                    day = "0" + day;
                if (month.Length == 1)
                    month = month + "0";

                return day + "." + month;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

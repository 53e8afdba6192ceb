/*
 * Encodes a time of day as a float whose integer part is the hour and whose decimal digits are the
 * minutes, so 14:05 becomes 14.05 and 7:50 becomes 7.5.
 */
using System;
using System.Globalization;

namespace SOLDERIA.Converters
{
    public class TimeToFloatingPointConverter
    {
        public static float Convert(DateTime time)
        {
            string minutes = time.Minute.ToString();
            string hours = time.Hour.ToString();
            // An int's text has a leading zero only for hour 0, whose "0" is removed, so 0:05
            // yields ".05", which parses as 0.05.
            if (hours.StartsWith("0",StringComparison.Ordinal))
                hours = hours.Remove(0, 1);

            if (minutes.Length == 1)
                minutes = "0" + minutes;

            // The current culture's decimal separator is used so that float.Parse, which also
            // reads with the current culture, accepts the text.
            string stringTime = hours + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + minutes;
            // Stays 0 if parsing fails.
            float floatTime = 0;
            try
            {
                floatTime = float.Parse(stringTime);
            }
            catch
            {
            }
            return floatTime;
        }
    }
}

/*
 * Shows only the whole-number part of a Double version, so 3.7 becomes 3.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SOLDERIA.Converters
{
    public class SvVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not exactly a Double, such as a float or an int, is returned
            // unchanged.
            if (value.GetType() != typeof(Double))
                return value;


            return Math.Floor((Double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

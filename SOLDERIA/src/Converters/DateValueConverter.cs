namespace SOLDERIA.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Date and time value converter, the sibling of DateOnlyValueConverter that keeps the time.
    /// </summary>
    public class DateValueConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Shows the value with dots in the date part; the default value 32767 shows "-".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var text = value.ToString();
            if (text == "32767" || text == "32767.0")
                return "-";

            var words = text.Split(' ');
            words[0] = words[0].Replace(':', '.');

            return string.Join(" ", words);
        }

        /// <summary>
        /// Puts the date part back into the form the value came in.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var words = value.ToString().Split(' ');
            words[0] = words[0].Replace('.', ':');

            return string.Join(" ", words);
        }

        #endregion //Methods
    }
}

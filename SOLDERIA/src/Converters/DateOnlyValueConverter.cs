namespace SOLDERIA.Converters
{
    using SOLDERIA.Models;
    using System;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Date only value converter to convert fload to readable time.
    /// </summary>
    public class DateOnlyValueConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Converters the value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Lets take his float value;
            var text = value.ToString();
            //Is he inaccessable?
            if (text == "32767" || text == "32767.0")
                return "-";

            //Lets clear extra data.
            var words = text.Split(' ');

            if (words.Count() > 1)
                text = words[0].Replace(':', '.');

            return text;
        }

        /// <summary>
        /// Converter back.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString().Replace('.', ':');
        }

        #endregion //Methods
    }
}

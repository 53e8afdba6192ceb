/*
 * Picks a background brush for a parameter row by its type: LightGray for Config parameters and
 * Silver for every other type.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using SOLDERIA.Enums;

namespace SOLDERIA.Converters
{
    sealed internal class ParamTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ParamTypeEnum, and a new brush is created on each call.
            ParamTypeEnum paramTypeEnum = (ParamTypeEnum)value;

            if (paramTypeEnum == ParamTypeEnum.Config)
                return new SolidColorBrush(Colors.LightGray);

            return new SolidColorBrush(Colors.Silver);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

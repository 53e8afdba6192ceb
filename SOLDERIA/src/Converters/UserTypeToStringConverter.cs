/*
 * Turns a user level number into a display label for the four UserLevelEnum values it handles.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SOLDERIA.Converters
{
    public class UserTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, so null or another boxed type throws here.
            int userType = (int)value;
            string text = "";
            switch (userType)
            {
                case (int)Enums.UserLevelEnum.USER:
                    text = "User";
                    break;
                case (int)Enums.UserLevelEnum.USER_READ_ONLY:
                    text = "User, read only";
                    break;
                case (int)Enums.UserLevelEnum.MANUFACTURER:
                    text = "Manufacturer";
                    break;
                case (int)Enums.UserLevelEnum.SPECIALIST:
                    text = "Specialist";
                    break;
            }
            // Any other number yields an empty string.
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

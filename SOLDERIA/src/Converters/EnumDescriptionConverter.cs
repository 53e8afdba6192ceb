/*
 * Shows an enum value in bindings as the text of its DescriptionAttribute, falling back to the
 * member name when there is none.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Xaml;

namespace SOLDERIA.Converters
{
    public class EnumDescriptionConverter : IValueConverter
    {
        private string GetEnumDescription(Enum enumObj)
        {
            // GetField returns null for a value that is not a single named member, such as
            // combined flags; the empty array then gives the ToString text.
            object[] attrib = enumObj.GetType().GetField(enumObj.ToString())?.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) ?? new object[0];

            if (attrib.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                return (attrib[0] as System.ComponentModel.DescriptionAttribute).Description;
            }
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Strings and null yield null; any other non-enum value fails the cast.
            if (value is string)
                return null;

            if (value == null)
                return null;

            return GetEnumDescription((Enum)value);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}

/*
 * Static helpers that turn a raw value into the app's external-support flag and into a WPF
 * visibility.
 */
namespace SOLDERIA.Helpers
{
    using System;
    using System.Windows;

    public static class DPValueHelper
    {
        public static void SetExtSupport(Object data)
        {
            // Only a float other than exactly 1, or a bool false, clears the flag; null, true, 1f
            // and any other type set it.
            if (data is float && (float)data != 1 || data is bool && !(bool)data)
            {
                ApplicationManager.Instance.IsExtSupport = false;
            }
            else
            {
                ApplicationManager.Instance.IsExtSupport = true;
            }
        }
        public static Visibility ValueToVisibility(Object data)
        {
            if (data != null)
            {
                // With dots and commas removed, 3276.7 and "32767.0" also match; null stays
                // visible.
                string s = data.ToString().Replace(".", String.Empty).Replace(",", String.Empty);

                if (String.Compare(s, "32767", StringComparison.Ordinal) == 0 || String.Compare(s, "327670", StringComparison.Ordinal) == 0)
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Visible;
        }
    }
}

/*
 * Builds a slash-separated path of a DeviceNode's ancestors for display, shortening it from the
 * left behind a ".../" prefix while it is longer than Length characters.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SOLDERIA.Models;

namespace SOLDERIA.Converters
{
    public class NodeToPathConverter : IValueConverter
    {
        /// <summary>
        /// Maximum path length in characters; it is public and static, so changing it affects every
        /// instance.
        /// </summary>
        public static int Length = 96;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a DeviceNode throws here, while null passes through and is
            // returned.
            DeviceNode node = (DeviceNode)value;
            if (node != null)
            {
                // The node's own name is left out: ancestor names are listed root first and the
                // path ends in "/.", so a node whose parent B sits under root A gives "/A/B/.".
                string path = "/.";
                while (node.Parent != null)
                {
                    node = node.Parent;
                    path = "/" + node.Name + path;
                }

                // Each pass drops any earlier ".../" marker and the leading segment up to the
                // first slash, then adds a new marker: "/A/B/." first becomes ".../A/B/." and then
                // ".../B/.".
                while (path.Length > Length)
                {
                    path = path.Replace(".../", "");
                    int i = path.IndexOf('/');
                    path = ".../" + path.Remove(0, i + 1);
                }
                return path;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Computes a left margin for a tree item from the depth of its DeviceNode, shifting the item left
 * by 20 units for each counted level.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SOLDERIA.Models;

namespace SOLDERIA.Converters
{
    public class TreeViewMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a TreeViewItem whose Header is a DeviceNode.
            DeviceNode node = ((TreeViewItem)value).Header as DeviceNode;
            int indent = -20;
            int level = 0;
            GetNodeParentCount(node, ref level);
            return new Thickness(level * indent, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds 2 for a node that has a parent but no children and 1 for one with children, then
        /// recurses to the parent, and the root adds nothing. A leaf two levels below the root
        /// counts 2 + 1 = 3, giving a left margin of -60.
        /// </summary>
        private void GetNodeParentCount(DeviceNode node, ref int count)
        {
            if (node.Parent != null)
            {
                if (node.ChildNodes == null || node.ChildNodes.Count == 0)
                    count += 2;
                else
                    count += 1;

                GetNodeParentCount(node.Parent, ref count);
            }
        }
    }
}

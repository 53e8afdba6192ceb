/*
 * Forwards selection, expansion and double click in the tvMain tree of DeviceNode items to the
 * control's own events, the same way DeviceTreeView does, but with no collapse, drag or container
 * helpers. Each handler raises its event only when a subscriber exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLDERIA.Models;

namespace SOLDERIA.Controls
{
    /// <summary>
    /// Interaction logic for DeviceTreeViewEditor.xaml
    /// </summary>
    public partial class DeviceTreeViewEditor : UserControl
    {
        public delegate void     NodeExpandDelegate(DeviceNode node);
        public delegate void     TreeViewItemSelectedDelegate(TreeViewItem item);
        public delegate void     TreeViewItemDoubleClickDelegate(DeviceNode node);

        public event             NodeExpandDelegate NodeExpand;
        public event             TreeViewItemSelectedDelegate TreeViewItemSelected;
        public event             TreeViewItemDoubleClickDelegate TreeViewItemDoubleClick;

        public DeviceTreeViewEditor()
        {
            this.InitializeComponent();
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // The cast assumes the event came from a TreeViewItem, and the container itself is
            // passed on.
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            if (TreeViewItemSelected != null)
                TreeViewItemSelected(item);
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeView tree = sender as TreeView;
            TreeViewItem item = e.OriginalSource as TreeViewItem;

            // Expansion is reported only while the tree has a selection; the node is the expanded
            // item's Header.
            if (tree.SelectedItem != null && NodeExpand !=null)
            {
                DeviceNode node = item.Header as DeviceNode;
                NodeExpand(node);
            }
        }
        private void tvMain_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops later handlers of this routed event from running.
            e.Handled = true;
            TreeView tree = sender as TreeView;

            // The selected item, not the clicked one, is passed on, and it is null when nothing is
            // selected.
            DeviceNode node = tree.SelectedItem as DeviceNode;
            if (TreeViewItemDoubleClick != null)
                TreeViewItemDoubleClick(node);
        }
    }
}

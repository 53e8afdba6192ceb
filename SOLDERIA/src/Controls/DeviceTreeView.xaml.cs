/*
 * Wraps the tvMain tree of DeviceNode items in a user control that turns WPF tree events into its
 * own events for the host: selection, expansion, collapse and double click each reach subscribers
 * through a delegate of matching shape. Helper methods walk the generated TreeViewItem containers
 * to expand, collapse or find nodes, so they reach only items whose containers already exist. The
 * mouse handlers share the startPoint field: a left press records it, and a later move with the
 * button held compares against it to start a drag of the selected DeviceNode. A double click also
 * hands its event args to an enclosing ProjectControl before raising its event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLDERIA.Models;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SOLDERIA.Controls.Project;

namespace SOLDERIA.Controls
{
    /// <summary>
    /// Interaction logic for DeviceTreeView.xaml
    /// </summary>
    public partial class DeviceTreeView : UserControl
    {
        public delegate void     NodeExpandDelegate(DeviceNode node);
        public delegate void     NodeCollapsedDelegate(DeviceNode node);
        public delegate void     TreeViewItemSelectedDelegate(TreeViewItem item);
        public delegate void     TreeViewItemDoubleClickDelegate(DeviceNode node);

        public event             NodeExpandDelegate NodeExpand;
        public event             NodeCollapsedDelegate NodeCollapsed;
        public event             TreeViewItemSelectedDelegate TreeViewItemSelected;
        public event             TreeViewItemDoubleClickDelegate TreeViewItemDoubleClick;

        /// <summary>
        /// Screen position of the last left button press, set in treeView_MouseDown and read by
        /// treeView_MouseMove to measure how far the pointer has moved; it keeps its last value
        /// between gestures.
        /// </summary>
        private Point            startPoint;
        public DeviceTreeView()
        {
            this.InitializeComponent();
            // With horizontal scrolling disabled, the content is laid out to the control's width
            // instead of scrolling sideways.
            this.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // The cast assumes the routed event came from a TreeViewItem; the selected container
            // itself, not its DeviceNode, is passed to subscribers.
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            if (TreeViewItemSelected != null)
                TreeViewItemSelected(item);
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled keeps the enclosing scroll viewer from scrolling to an
            // item when it is selected or focused.
            e.Handled = true;
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeView tree = sender as TreeView;
            TreeViewItem item = e.OriginalSource as TreeViewItem;

            // Expansion is reported only while the tree has a selected item; the node comes from
            // the expanded item's Header and is null if that header is not a DeviceNode.
            if (tree.SelectedItem != null && NodeExpand !=null)
            {
                DeviceNode node = item.Header as DeviceNode;
                NodeExpand(node);
            }
        }

        private void tvMain_Collapsed_1(object sender, RoutedEventArgs e)
        {
            TreeView tree = sender as TreeView;
            TreeViewItem item = e.OriginalSource as TreeViewItem;

            // Mirrors the expand handler: no event is raised while nothing is selected.
            if (tree.SelectedItem != null && NodeCollapsed != null)
            {
                DeviceNode node = item.Header as DeviceNode;
                NodeCollapsed(node);
            }
        }
        /// <summary>
        /// Collapses an item and then every descendant that already has a generated container;
        /// ContainerFromItem returns null for children that were never realised, and those are
        /// skipped.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem item)
        {
            item.IsExpanded = false;
            foreach (object i in item.Items)
            {
                DependencyObject d = item.ItemContainerGenerator.ContainerFromItem(i);
                if (d != null)
                {
                    if ((((TreeViewItem)d).HasItems))
                        CollapseTreeviewItems(((TreeViewItem)d));
                    ((TreeViewItem)d).IsExpanded = false;
                }
            }
        }

        //Method to collapse Items in treeview
        public void CollapseAllItems()
        {
            // Each top-level item's container is handed to the recursive collapse.
            foreach (object i in tvMain.Items)
            {
                DependencyObject d = tvMain.ItemContainerGenerator.ContainerFromItem(i);
                CollapseTreeviewItems(((TreeViewItem)d));
            }
        }
        //Method to expand Items in treeview
        public void ExpandAllItems()
        {
            foreach (object i in tvMain.Items)
            {
                TreeViewItem treeViewItem = (TreeViewItem)tvMain.ItemContainerGenerator.ContainerFromItem(i);
                // ExpandSubtree expands this item and all of its descendants.
                treeViewItem.ExpandSubtree();
            }
        }

        internal void CollapseNode (DeviceNode node)
        {
            // Nothing happens when no realised container holds the node.
            TreeViewItem tvi = FindTviFromObjectRecursive(tvMain, node);
            if (tvi != null)
                tvi.IsExpanded = false;
        }

        /// <summary>
        /// Depth-first search: it first asks this level's generator for a container of the object,
        /// then recurses into each child container in order and returns the first match. A null
        /// argument or an unrealised child container ends that branch with null.
        /// </summary>
        private static TreeViewItem FindTviFromObjectRecursive(ItemsControl ic, object o)
        {
            //Search for the object model in first level children (recursively)
            if (ic == null || o == null)
                return null;

            TreeViewItem tvi = ic.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
            if (tvi != null)
                return tvi;

            //Loop through user object models
            foreach (object i in ic.Items)
            {
                tvi = FindTviFromObjectRecursive(ic.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem, o);
                if (tvi != null)
                    return tvi;
            }
            return null;
        }


        private void tvMain_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops later handlers of this routed event from running.
            e.Handled = true;
            TreeView tree = sender as TreeView;

            // The ProjectControl is found when the control sits in a TabItem, inside a TabControl,
            // inside a Grid whose parent is the ProjectControl; other hosts have none.
            ProjectControl project = ((((this.Parent as TabItem)?.Parent as TabControl)?.Parent as Grid)?.Parent) as ProjectControl;
            if (project != null)
                project.LastEventArgsForDoubleClick = e;
            // The node is the tree's current selection, not necessarily the item under the
            // pointer, and it is null when nothing is selected.
            DeviceNode node = tree.SelectedItem as DeviceNode;
            if (TreeViewItemDoubleClick != null)
                TreeViewItemDoubleClick(node);
        }

        private void treeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                startPoint = e.GetPosition(null);
        }

        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            // Offset from the press point; a size over 20 pixels on either axis counts as a drag
            // gesture.
            Vector diff = startPoint - mousePos;

            // In offline mode no drag is ever started.
            if (ApplicationManager.Instance.IsOfflineMode)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > 20 || Math.Abs(diff.Y) > 20)
                {
                    // A gesture that begins on a scroll bar is a scroll, not a node move, so it
                    // starts no drag.
                    ScrollBar bar = this.FindVisualParent<ScrollBar>(e.OriginalSource as DependencyObject);

                    if (bar != null)
                        return;
                    try
                    {
                        DeviceNode node = (sender as TreeView).SelectedItem as DeviceNode;

                        // The data format is the full type name of DeviceNode, and a drop target
                        // must use the same name to read the node back.
                        DataObject dragData = new DataObject(typeof(DeviceNode).ToString(), node);
                        // Any exception raised while starting or running the drag is discarded.
                        DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);

                    }
                    catch { }
                }
            }
        }

        private void tvMain_DragOver(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Walks up the visual tree to the first parent whose runtime type is exactly parentItem; a
        /// subclass does not match, and reaching the root returns null.
        /// </summary>
        private parentItem FindVisualParent<parentItem>(DependencyObject obj) where parentItem : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null && !parent.GetType().Equals(typeof(parentItem)))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as parentItem;
        }

        private void tvMain_PreviewMouseDoubleClick(object sender, RoutedEventArgs e)
        {

        }
    }
}

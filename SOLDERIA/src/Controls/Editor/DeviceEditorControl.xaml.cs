/*
 * Edits a tree of device nodes and the data points under them. Selection in the embedded tree is
 * pushed into ViewModel.SelectedNode, and every button handler reads that shared node to decide
 * what it may do. Node dialogs are modal and call the view model's add or remove methods on
 * success. Data points are edited in a non-modal window whose save callback copies values back.
 * IsModified records unsaved edits and is cleared only by LoadDeviceFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SOLDERIA.Helpers;
using SOLDERIA.Windows.EditorWindows;
using System.Xml.Linq;

namespace SOLDERIA.Controls.Editor
{
    /// <summary>
    /// Interaction logic for DeviceEditorControl.xaml
    /// </summary>
    public partial class DeviceEditorControl : UserControl
    {
        // indicate whether we have save the current active file when shutting down program.
        public bool IsModified;

        /// <summary>
        /// Holds the item last passed to devTree_TreeViewItemSelected.
        /// </summary>
        TreeViewItem selectedTreeViewItem = null;
        /// <summary>
        /// The most recent data-point edit window. Each edit replaces it, while earlier windows
        /// keep running and save through their own captured references.
        /// </summary>
        NewNodeWindow nnWindow;

        /// <summary>
        /// Casts DataContext on every read, so it is null while no context is set and throws
        /// InvalidCastException if the context is some other type.
        /// </summary>
        public ViewModels.DeviceEditorControlModel ViewModel
        {
            get { return (ViewModels.DeviceEditorControlModel)DataContext; }
        }

        public DeviceEditorControl()
        {
            InitializeComponent();
            // Takes whatever DataContext exists when the constructor runs. Setting tvMain's
            // DataContext explicitly stops it inheriting, so a later change to this control's
            // context does not reach the tree.
            devTree.tvMain.DataContext = ViewModel;
            devTree.tvMain.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(tvMain_SelectedItemChanged);
        }

        void devTree_TreeViewItemSelected(TreeViewItem item)
        {
            selectedTreeViewItem = item;
        }

        private void tvMain_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // A null new value leaves the previous SelectedNode in place. An item that is not a
            // DeviceNode sets it to null through the 'as' cast.
            if (e.NewValue != null)
                ViewModel.SelectedNode = e.NewValue as Models.DeviceNode;
        }

        public void LoadDeviceFile(string filename) {
            ViewModel.LoadProjectFile(filename);
            // A freshly loaded file counts as unmodified, so this must run after the load.
            IsModified = false;
        }

        private void btn_AddRoot_Click(object sender, RoutedEventArgs e)
        {
            // Top-level nodes are checked against the whole deviceParameters collection.
            NewNodeWindow win = new NewNodeWindow(ViewModel.deviceParameters);
            win.IsRootWindow(false);
            if (win.ShowDialog() == true)
            {
                string name = win.DataPoint.Name;
                // Gives -1 when Pos is null or holds no value, and otherwise the chosen value; for
                // example, a Pos holding 2 yields 2.
                int pos = win.Pos?.Value.HasValue == true ? win.Pos.Value.Value : -1;
                ViewModel.AddRoot(name, pos);
                IsModified = true;
            }
        }

        /// <summary>
        /// Walks up the Parent chain to the top node, expanding every node on the way.
        /// </summary>
        private void ExpandParents(Models.DeviceNode node)
        {
            node.IsExpanded = true;
            if (node.Parent != null)
                ExpandParents(node.Parent);
        }

        /// <summary>
        /// Searches depth first. The matching item is expanded and scrolled into view, and every
        /// other visited item is collapsed. The search goes on through the remaining siblings after
        /// a match, but never descends into the matching item's children.
        /// </summary>
        private void JumpToNode(TreeViewItem tvi, string nodeName)
        {
            if (tvi.Name == nodeName)
            {
                tvi.IsExpanded = true;
                tvi.BringIntoView();
            }
            else
            {
                tvi.IsExpanded = false;
                if (tvi.HasItems)
                {
                    foreach (var child in tvi.Items)
                    {
                        TreeViewItem tviChild = child as TreeViewItem;
                        JumpToNode(tviChild, nodeName);
                    }
                }
            }
        }

        private void ExpandNode(Models.DeviceNode node)
        {
        }

        private void ExpandAllTree()
        {
            // Starts from the first top-level node only. On an empty tree the index throws.
            ExpandAll((Models.DeviceNode)devTree.tvMain.Items[0]);
        }

        void ExpandAll(Models.DeviceNode node)
        {
            // A node with no generated container yields null, and its whole subtree is skipped.
            var item = devTree.tvMain.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
            if (item != null)
            {
                item.IsExpanded = true;
                if (node.ChildNodes != null)
                    foreach (var child in node.ChildNodes)
                        ExpandAll(child);
            }
        }

        /// <summary>
        /// Finds the container of ViewModel.SelectedNode and selects it. Top-level nodes use
        /// tvMain's generator and nested nodes use their parent item's generator. After a match or
        /// a missing container, the loop stops at that level only; enclosing levels go on with
        /// their siblings.
        /// </summary>
        private void SelectTreeViewNewItem(List<Models.DeviceNode> tree, TreeViewItem tvItem)
        {
            foreach (Models.DeviceNode n in tree)
            {
                if (n.Equals(ViewModel.SelectedNode))
                {
                    var treeViewItem = tvItem == null ?
                                devTree.tvMain.ItemContainerGenerator.ContainerFromItem(n) as TreeViewItem
                                : tvItem.ItemContainerGenerator.ContainerFromItem(n) as TreeViewItem;
                    if (treeViewItem == null)
                        break;
                    // Calls TreeViewItem's non-public Select method with true through reflection.
                    typeof(TreeViewItem).GetMethod("Select", 
                                                    System.Reflection.BindingFlags.Instance | 
                                                    System.Reflection.BindingFlags.NonPublic).Invoke(treeViewItem, new object[] { true });
                    break;
                }
                // If this node has no container, tvi is null, and the recursive call then looks up
                // the children through tvMain's generator.
                var tvi = (tvItem == null ?
                        (TreeViewItem)devTree.tvMain.ItemContainerGenerator.ContainerFromItem(n)
                        : (TreeViewItem)tvItem.ItemContainerGenerator.ContainerFromItem(n));
                if (n.ChildNodes != null)
                    SelectTreeViewNewItem(new List<Models.DeviceNode>(n.ChildNodes), tvi);
            }
        }

        private void btn_AddNode_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedNode == null)
            {
                this.Focus();
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.SelectParentNode);
                return;
            }
            // Only ROOT-type nodes may hold child nodes.
            if (ViewModel.SelectedNode.ParamType != Enums.ParamTypeEnum.ROOT)
            {
                this.Focus();
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Cannotaddnotetodatapoint);
                return;
            }
            // The selected node's children are passed in as the sibling list for the new node.
            NewNodeWindow win = new NewNodeWindow(ViewModel?.SelectedNode?.ChildNodes);
            win.IsRootWindow(false);
            if (win.ShowDialog() == true)
            {
                var name = win.DataPoint.Name;
                Models.DeviceNode dataPoint = win.DataPoint;
                win.ParentList = (ViewModel?.SelectedNode?.ChildNodes);
                // Parent and ParentId are set before AddNode so that the node arrives already
                // linked.
                dataPoint.Parent = ViewModel.SelectedNode;
                dataPoint.ParentId = ViewModel.SelectedNode.Id;
                int pos = win.Pos?.Value.HasValue == true ? win.Pos.Value.Value : -1;
                ViewModel.AddNode(dataPoint, ViewModel.SelectedNode, pos);

                IsModified = true;
            }
        }

        private void btn_EditNode_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedNode == null)
            {
                this.Focus();
                return;
            }
            // The dialog is given the live node rather than a copy, so this saved name restores it
            // on cancel.
            string name = ViewModel.SelectedNode.Name;
            System.Collections.ObjectModel.ObservableCollection<Models.DeviceNode> parentList = null;
            // A top-level node has no Parent, so its siblings are the deviceParameters collection.
            if(ViewModel?.SelectedNode?.Parent==null)
                parentList = ViewModel.deviceParameters;
            else
                parentList = ViewModel.SelectedNode.Parent.ChildNodes;
            NewNodeWindow win = new NewNodeWindow(parentList)
            {
                DataPoint = ViewModel.SelectedNode
            };
            win.Init();

            win.IsRootWindow(false);
            if (win.ShowDialog() == true)
            {
                ViewModel.SelectedNode.Name = win.DataPoint.Name;
                IsModified = true;
            }
            else
                ViewModel.SelectedNode.Name = name;
        }

        private void btn_CopyDataPoint_Click(object sender, RoutedEventArgs e)
        {
            // Only non-ROOT nodes can be copied. The reference is stored and the copy is made at
            // paste time, so edits made in between appear in the pasted node.
            if (ViewModel.SelectedNode == null || ViewModel.SelectedNode.ParamType == Enums.ParamTypeEnum.ROOT)
                return;
            ViewModel.DPToCopy = ViewModel.SelectedNode;
        }

        private void btn_PasteDataPoint_Click(object sender, RoutedEventArgs e)
        {
            // Pasting needs a copied node and a selected ROOT target.
            if (ViewModel.SelectedNode == null || ViewModel.DPToCopy == null ||
                ViewModel.SelectedNode.ParamType != Enums.ParamTypeEnum.ROOT)
                return;
            Models.DeviceNode dataPoint = new Models.DeviceNode(ViewModel.DPToCopy);
            dataPoint.Parent = ViewModel.SelectedNode;
            dataPoint.ParentId = ViewModel.SelectedNode.Id;
            // On a name clash, suffixes _1 to _19 are tried in order. For example, if "Temp" and
            // "Temp_1" exist, the copy becomes "Temp_2". If all nineteen are taken, the original
            // name is kept.
            if (ViewModel.SelectedNode.ChildNodes != null &&
                ViewModel.SelectedNode.ChildNodes.FirstOrDefault(n => n.ParentId == dataPoint.ParentId && n.Name == dataPoint.Name) != null)
            {
                string name = dataPoint.Name;
                for (int i = 1; i < 20; ++i)
                {
                    if (ViewModel.SelectedNode.ChildNodes.FirstOrDefault(n => n.Name == name + "_" + i) == null)
                    {
                        dataPoint.Name = name + "_" + i;
                        break;
                    }
                }
            }
            ViewModel.AddDataPoint(dataPoint, ViewModel.SelectedNode, -1);
            IsModified = true;
        }

        private void btn_AddDataPoint_Click(object sender, RoutedEventArgs e)
        {
            this.Focus();
            if (ViewModel.SelectedNode == null)
            {   
                this.Focus();
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.SelectParentNodeFirst);
                return;
            }
            // A data point can only be added under a node whose OId is the string "NULL".
            if (ViewModel.SelectedNode.OId == "NULL")
            {
                NewNodeWindow win = new NewNodeWindow(ViewModel?.SelectedNode?.ChildNodes);
                win.IsRootWindow(true);
                if (win.ShowDialog() == true)
                {
                    Models.DeviceNode dataPoint = win.DataPoint;
                    var name = win.Name;
                    dataPoint.Parent = ViewModel.SelectedNode;
                    dataPoint.ParentId = ViewModel.SelectedNode.Id;
                    // The position comes from the window's view model rather than from Pos.
                    ViewModel.AddDataPoint(dataPoint, ViewModel.SelectedNode, win.ViewModel.Position);
                    IsModified = true;
                }
            }
            else
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Cannotaddnotetodatapoint);
        }

        private void btn_EditDataPoint_Click(object sender, RoutedEventArgs e)
        {
            this.Focus();
            if (ViewModel.SelectedNode == null)
            {
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.SelectDatapointfromtree);
                return;
            }
            // Only nodes whose OId is not "NULL" are edited here as data points.
            if (ViewModel.SelectedNode.OId != "NULL")
            {
                nnWindow = new NewNodeWindow(null);
                nnWindow.IsRootWindow(true);
                // The window edits a copy, so closing it without saving leaves the tree node
                // unchanged.
                nnWindow.DataPoint = new Models.DeviceNode(ViewModel.SelectedNode);
                nnWindow.ParentList = (ViewModel?.SelectedNode?.Parent?.ChildNodes);
                nnWindow.Init();
                // Each window saves onto the node it was opened for, whatever is selected or
                // opened later.
                Models.DeviceNode node = ViewModel.SelectedNode;
                NewNodeWindow window = nnWindow;
                nnWindow.ActionSave += () => nnWindow_ActionSave(window, node);
                // The window is non-modal: this handler returns at once, and IsModified is set
                // only when ActionSave fires.
                nnWindow.Show();
            }
            else
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.SelectDatapointfromtree);
        }

        void nnWindow_ActionSave(NewNodeWindow window, Models.DeviceNode node)
        {
            // Values go onto the node the window was opened for.
            if (node != null)
            {
                // Copies the window's edited values onto the node. Every save from the same window
                // repeats this copy.
                node.Copy(window.DataPoint);
                IsModified = true;
            }
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            this.Focus();
            if (ViewModel.SelectedNode == null)
            {
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.SelectDatapointorNodefromtree);
                return;
            }
            // The prompt joins the localized Remove text, the node name and a question mark, and
            // removal happens only on Yes.
            if (System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Remove + " " +
                ViewModel.SelectedNode.Name + " ?", SOLDERIA.Resources.Resources.Delete, System.Windows.MessageBoxButton.YesNo) ==
                System.Windows.MessageBoxResult.Yes)
            {
                ViewModel.Remove(ViewModel.SelectedNode);
                IsModified = true;
            }
        }

        private void btn_EditHeaders_Click(object sender, RoutedEventArgs e)
        {
            // The header window shares this control's view model and is non-modal. IsModified is
            // set as soon as it opens, whether or not anything is edited.
            HeaderEditorWindow win = new HeaderEditorWindow();
            win.DataContext = ViewModel;
            win.Show();
            IsModified = true;
        }

        private void btn_ExportDataPoint_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedNode == null) return;
            // Exports only nodes whose OId is not "NULL".
            if (ViewModel.SelectedNode.OId != "NULL")
            {
                // The node's subtree is built untranslated and wrapped in a DeviceParams root. It
                // is serialized before the dialog opens.
                var dps = XMLHelper.GetDPTree(ViewModel.SelectedNode, TransMode.NoTranslation);
                XElement devTreeElement = new XElement("DeviceParams");
                foreach (var el in dps)
                    devTreeElement.Add(el);
                string s = devTreeElement.ToString();
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.RestoreDirectory = true;
                saveFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFile.DefaultExt = ".txt";
                saveFile.Filter = "Solderia device files (.edf)|*.edf";
                if (saveFile.ShowDialog() == true)
                {
                    string fname = saveFile.FileName;
                    // WriteAllText replaces any existing file at that path.
                    System.IO.File.WriteAllText(fname, s);
                    this.Focus();
                    System.Windows.MessageBox.Show(fname + " " + SOLDERIA.Resources.Resources.Saved);
                    // Marks the application's project as saved under the exported file name.
                    ApplicationManager.Instance.IsProjectSaved = true;
                    ApplicationManager.Instance.SavedProjectName = fname;
                }
            }
        }
    }
}

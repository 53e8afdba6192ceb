/*
 * Menu-driven window around a device editor control. It opens .edf files into the control, clears
 * the control for a new device, and saves by copying the control's view-model data into a new
 * project on the shared ApplicationManager before writing the built XML as UTF-8. Closing the
 * window with unsaved, non-empty changes offers to save first.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SOLDERIA.Windows
{
    public partial class DeviceEditorWindow : Window
    {
        private WindowsModels.DeviceEditorWindowModel ViewModel
        {
            get
            {
                return ((WindowsModels.DeviceEditorWindowModel)this.DataContext);
            }
        }

        public DeviceEditorWindow()
        {
            InitializeComponent();
        }
        private void mItemExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Asks only when parameters exist and the control reports changes. Any answer other than
        /// No runs the save handler. The close goes ahead either way, even if the save dialog is
        /// cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (devControl.ViewModel.deviceParameters != null && devControl.ViewModel.deviceParameters.Count != 0 && devControl.IsModified)
            {
                this.Focus();
                if ((MessageBox.Show("Do you want to save your project?", SOLDERIA.Resources.Resources.Question, MessageBoxButton.YesNo)) != MessageBoxResult.No)
                    mItemSaveDevice_Click(null, null);
            }
        }

        private void mItemOpenDevice_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".edf";
            openFileDialog.Filter = "Xml Device File (.edf)|*.edf";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName;
                this.devControl.LoadDeviceFile(fileName);
            }
        }

        private void mItemNewDevice_Click(object sender, RoutedEventArgs e)
        {
            this.devControl.ViewModel.ClearProject();
        }

        private void mItemSaveDevice_Click(object sender, RoutedEventArgs e)
        {
            // A missing or empty parameter list stops the save with a message, before any dialog
            // opens or shared state changes.
            if (devControl.ViewModel.DeviceParameters == null || devControl.ViewModel.deviceParameters == null || devControl.ViewModel.deviceParameters.Count == 0)
            {
                this.Focus();
                MessageBox.Show("Project is empty.");
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Solderia device files (.edf)|*.edf";
            if (saveFileDialog.ShowDialog() == true)
            {
                // The shared project is replaced only after a file is picked. Its name is the file
                // name without .edf, so board.edf gives board.
                ApplicationManager.Instance.Project = new Data.SolderiaProject();
                ApplicationManager.Instance.Project.ProjectName = saveFileDialog.SafeFileName.Replace(".edf", "");
                ApplicationManager.Instance.Project.ProjectDescription = devControl.ViewModel.DescriptionBackup;
                // Copies into a new list, so later additions or removals in the control leave the
                // saved project's list unchanged.
                ApplicationManager.Instance.Project.DeviceParameters = new System.Collections.Generic.List<Models.DeviceNode>(devControl.ViewModel.deviceParameters);
                ApplicationManager.Instance.Project.SV = devControl.ViewModel.SVBackup;
                ApplicationManager.Instance.Project.Device = devControl.ViewModel.DeviceBackup.ToString();

                ApplicationManager.Instance.DeviceType = devControl.ViewModel.DeviceBackup;

                // A version of 0 means none was set, so the version is looked up in the device
                // parameters instead.
                if (ApplicationManager.Instance.Project.SV == 0d)
                {
                    ApplicationManager.Instance.Project.SV = GetSVFromDeviceList(ApplicationManager.Instance.Project.DeviceParameters);
                }

                ApplicationManager.Instance.SoftwareVersion = ApplicationManager.Instance.Project.SV;

                string responseText;
                var xml = SOLDERIA.Helpers.XMLHelper.BuildXML(out responseText, null, true);
                string fileName = saveFileDialog.FileName;
                System.IO.File.WriteAllText(fileName, xml.ToString(), System.Text.Encoding.UTF8);
                this.Focus();
                MessageBox.Show($"{fileName} " + SOLDERIA.Resources.Resources.Saved);
                // Clearing the modified flag here stops OnClosing from asking to save again.
                ApplicationManager.Instance.IsProjectSaved = true;
                ApplicationManager.Instance.SavedProjectName = fileName;

                this.devControl.IsModified = false;
            }
        }

        /// <summary>
        /// Looks for the node with OId 2 among the top-level parameters, and if none is found
        /// there, among the first node's children, then returns that node's value. An empty list,
        /// no matching child, or a value that is not a boxed double throws inside the try, and the
        /// method falls back to 6.0. A node with a null value also falls back to 6.0.
        /// </summary>
        private double GetSVFromDeviceList(System.Collections.Generic.List<Models.DeviceNode> deviceParameters)
        {
            SOLDERIA.Models.DeviceNode svNode = deviceParameters.Find(x => x.OId == "2");
            try
            {
                if (svNode == null)
                    svNode = deviceParameters[0].ChildNodes.First(x => x.OId == "2");
                if (svNode != null && svNode.ParamValue != null)
                    return (double)svNode.ParamValue;
            }
            catch { }
            return 6.0d;
        }

        private void devControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

/*
 * Lets the user pick a layout text file and a data point text file, builds a device tree from them
 * on a background worker, and shows the resulting nodes in a grid. From there the nodes can be
 * saved to the database or exported as one .edf file per device. btnImport_Click stores both paths
 * and starts the worker. worker_DoWork fills importedPoints, and the completion handler passes it
 * to the view model and sets IsReady. Export and save read ViewModel.ImportedPoints, so an import
 * must have finished first. Export also overwrites the shared ApplicationManager project and
 * settings once for each device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using DBImporter.Importer;
using DBImporter.Models;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.WindowsModels;
using SOLDERIA.Models;
using Microsoft.Win32;
using SOLDERIA.Database;
using SOLDERIA.Data;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ImportDeviceDataWindow.xaml
    /// </summary>
    public partial class ImportDeviceDataWindow
    {
        /// <summary>
        /// The view model is read from DataContext on every access rather than cached. DataContext
        /// must therefore hold an ImportDeviceDataWindowModel before any handler runs, or the cast
        /// throws.
        /// </summary>
        private ImportDeviceDataWindowModel ViewModel { get { return (ImportDeviceDataWindowModel)DataContext; } }
        /// <summary>
        /// Written on the worker thread and read only in worker_RunWorkerCompleted, which runs
        /// after worker_DoWork has returned.
        /// </summary>
        private List<DeviceNode> importedPoints;
        /// <summary>
        /// Both paths are set by btnImport_Click before RunWorkerAsync and read by worker_DoWork.
        /// </summary>
        private string filePath = String.Empty;
        private string dataPointsPath = String.Empty;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ImportDeviceDataWindow()
        {
            InitializeComponent();

            btnExportToFile.Width += 20;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string projectName;
            List<TreeNodeModel> devPoints = DataPointTreeImporter.ImportDeviceTree(out projectName, filePath, dataPointsPath);
            // An exception thrown here or in the call above ends the work and reaches the
            // completion handler as e.Error.
            importedPoints = XMLHelper.BuildDeviceTree(devPoints);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() => btnImport.IsEnabled = true));
            // A failed import keeps the points shown before, tells the user why and leaves the
            // buttons that use the points off.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else
            {
                ViewModel.ImportedPoints = importedPoints;
            }
            ApplicationManager.Instance.StopLoading();
            // IsReady is true only when the import succeeded.
            ViewModel.IsReady = e.Error == null;
        }

        private void DataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Rows are numbered from one, so the row at index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Clearing IsReady and the tree's binding first means the previous result is no longer
            // offered while new files are chosen.
            Focus();
            ViewModel.IsReady = false;
            devTree.tvMain.DataContext = null;
            MessageBox.Show(SOLDERIA.Resources.Resources.SelectvalidDARSTELL);
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";
            // Both dialogs must be confirmed to start an import. Cancelling either one leaves
            // IsReady false and starts no work.
            if (dlg.ShowDialog() == true)
            {
                filePath = dlg.FileName;
                MessageBox.Show(SOLDERIA.Resources.Resources.SelectvalidDATENPKT);
                dlg.DefaultExt = ".txt";
                dlg.Filter = "Text documents (.txt)|*.txt";
                if (dlg.ShowDialog() == true)
                {
                    dataPointsPath = dlg.FileName;
                    ApplicationManager.Instance.StartLoading();
                    ViewModel.IsReady = false;

                    worker.WorkerSupportsCancellation = true;
                    // RunWorkerAsync throws if the worker is already running, so a new run starts
                    // only when it is idle.
                    if (!worker.IsBusy)
                    {
                        btnImport.IsEnabled = false;
                        worker.RunWorkerAsync();
                    }
                }
            }
        }

        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the first added item is used. If it is not a DeviceNode, the list holds null.
            if (e.AddedItems.Count > 0)
            {
                DeviceNode device = e.AddedItems[0] as DeviceNode;
                List<DeviceNode> tmp = new List<DeviceNode>();
                tmp.Add(device);
                ViewModel.DeviceParameters = tmp;

                // Resetting to null before assigning the same view model forces the tree to rebind
                // and pick up the new DeviceParameters.
                devTree.tvMain.DataContext = null;
                devTree.tvMain.DataContext = ViewModel;
            }
        }

        private void btnExportToFile_Click(object sender, RoutedEventArgs e)
        {
            Focus();
            // Only nodes flagged IsDeviceRoot are exported.
            var validDevices = ViewModel.ImportedPoints.Where(l => l.IsDeviceRoot).ToList();
            if (validDevices.Count < 1)
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Selectdevicestoexport);
                return;
            }
            MessageBox.Show(SOLDERIA.Resources.Resources.Selectrelateddevicedatap);
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";
            // Cancelling the translation file skips the data point update, but the export still
            // goes on to the folder prompt.
            if (dlg.ShowDialog() == true)
            {
                Dictionary<String, String> dictionary = DataPointImporter.ImportDataPointsTranslation(dlg.FileName);
                // update all imported devices
                foreach (DeviceNode device in validDevices)
                {
                    XMLHelper.UpdateDataPoints(device, dictionary);
                }
            }

            MessageBox.Show(SOLDERIA.Resources.Resources.Selectdestinationfolder);
            var opf = new System.Windows.Forms.FolderBrowserDialog();
            if (opf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (DeviceNode device in validDevices)
                {
                    // The shared project, port, device type and version are replaced for each
                    // device just before BuildXML. After the loop they hold the values of the last
                    // device exported.
                    ApplicationManager.Instance.Project = new SolderiaProject();
                    ApplicationManager.Instance.Project.ProjectName = device.Name;
                    ApplicationManager.Instance.Project.ProjectDescription = device.Name + " IMPORTED DATA";
                    ApplicationManager.Instance.ComPort = String.Empty;
                    ApplicationManager.Instance.DeviceType = GetDeviceTypeFromName(device.Name);
                    ApplicationManager.Instance.SoftwareVersion = GetSoftwareVersionFromName(device.Name);

                    List<DeviceNode> tmpParam = new List<DeviceNode>();
                    tmpParam.Add(device);
                    ApplicationManager.Instance.Project.DeviceParameters = tmpParam;

                    string error = string.Empty;
                    string xmlString = XMLHelper.BuildXML(out error, null, true).ToString();
                    if (!Directory.Exists(opf.SelectedPath))
                    {
                        Directory.CreateDirectory(opf.SelectedPath);
                    }
                    // The file is named after the device, so "RDO 334" in a folder "C:\out" goes
                    // to "C:\out\RDO 334.edf". Because append is false, an existing file with that
                    // name is overwritten.
                    using (StreamWriter outfile = new StreamWriter(opf.SelectedPath + "\\" + device.Name + ".edf", false, Encoding.UTF8))
                    {
                        outfile.WriteLine(xmlString);
                    }
                }
                if (validDevices.Count > 0)
                {
                    // The message starts with the count, so three exported devices show "3 "
                    // followed by the resource text.
                    MessageBox.Show(validDevices.Count + " " + SOLDERIA.Resources.Resources.Filessaved);
                }
                // The window closes only when a folder was chosen. Cancelling the folder prompt
                // leaves it open.
                Close();
            }
        }

        private double GetSoftwareVersionFromName(string name)
        {
            // The version is the text between the first 'V' and the first '.' after it, so "RDO
            // ECM350 V6.2" gives 6. If there is no 'V', no '.' after it, or the text does not
            // parse, 6 is returned.
            int start = name.IndexOf('V') + 1;
            // The search for '.' starts after the 'V'. When IndexOf finds no 'V' it returns -1, so
            // start becomes 0 and the check below rejects it.
            int end = name.IndexOf('.', start);
            String version = String.Empty;
            double res;
            if (start != 0 && end != -1)
            {
                version = name.Substring(start, end - start);
                try
                {
                    res = Double.Parse(version);
                }
                catch (Exception)
                {
                    return 6;
                }
                return res;
            }
            else
            {
                return 6;
            }
        }

        private DevicesEnum GetDeviceTypeFromName(string name)
        {
            // The checks run in order and the first match wins. A name containing "RDO 344"
            // therefore gives RDO344 before the loops below could return RDO3x4.
            if (name.Contains("RDO ECM350 V")) return DevicesEnum.ECM350;
            if (name.Contains("RDO ECR3")) return DevicesEnum.ECR3xx;
            if (name.Contains("RDO ECR4")) return DevicesEnum.ECR4xx;
            if (name.Contains("RCM3")) return DevicesEnum.RCM311;
            if (name.Contains("RDO 244")) return DevicesEnum.RDO244;
            if (name.Contains("RDO 344")) return DevicesEnum.RDO344;
            // Tries each digit 0 to 9 in the middle. For "RDO 334", no "RDO 3?3" form matches, so
            // this loop finds nothing. The next loop matches "RDO 334" at i = 3 and returns
            // RDO3x4.
            for (int i = 0; i < 10; i++)
            {
                if (name.Contains(String.Format("RDO 3{0}3", i)))
                {
                    return DevicesEnum.RDO3x3;
                }
            }
            for (int i = 0; i < 10; i++)
            {
                if (name.Contains(String.Format("RDO 3{0}4", i)))
                {
                    return DevicesEnum.RDO3x4;
                }
            }
            // NONE is returned when no pattern matches.
            return DevicesEnum.NONE;
        }
                
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only records a cancellation request. The loading indicator is stopped,
            // IsReady is set and the window closes either way.
            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }
            ApplicationManager.Instance.StopLoading();
            ViewModel.IsReady = true;
            Close();
        }

        private void btnSaveToDb_Click(object sender, RoutedEventArgs e)
        {
            btnExportToFile.IsEnabled = false;
            btnImport.IsEnabled = false;
            ApplicationManager.Instance.StartLoading();
            // The category is the combo box position cast to the enum, so the combo items must be
            // listed in the enum's value order.
            DeviceCategoryEnum category = (DeviceCategoryEnum)cbCategory.SelectedIndex;
            foreach (DeviceNode node in ViewModel.ImportedPoints)
            {
                // Only nodes that are not device trees are stored, each under a fresh row id. The
                // loop runs on the UI thread, so the window stays unresponsive until every insert
                // is done.
                if (!XMLHelper.IsDeviceTree(node))
                {
                    Guid rowId = Guid.NewGuid();
                    DatabaseManager.InsertDataSelector(node, category, rowId);
                }
            }
            Focus();
            MessageBox.Show(SOLDERIA.Resources.Resources.Datapointssaved);
            ApplicationManager.Instance.StopLoading();
            btnExportToFile.IsEnabled = true;
            btnImport.IsEnabled = true;
        }
    }
}

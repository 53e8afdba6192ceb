/*
 * Lets the user build a list of device data points from two text files and then store it in the
 * database. The import button asks first for a data point file, which is read into devices, and
 * then for a translation file. Each device is turned into a node using those translations, and
 * nodes without an OId are dropped before the list is handed to the view model. The save button
 * writes that list under the category chosen in the combo box and then closes the window.
 */
namespace SOLDERIA.Windows
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using DBImporter.Importer;

    using SOLDERIA.Enums;
    using SOLDERIA.Helpers;
    using SOLDERIA.Models;
    using SOLDERIA.WindowsModels;
    using SOLDERIA.Database;

    /// <summary>
    /// Interaction logic for ImportDataPointsWindow.xaml
    /// </summary>
    public partial class ImportDataPointsWindow
    {

        private ImportDataPointsWindowModel ViewModel
        {
            get
            {
                return (ImportDataPointsWindowModel)DataContext;
            }
        }

        public ImportDataPointsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Methode die beim Button-Event 'btnImport' ausgelöst wird.
        /// Importiert die vom Benutzer ausgewählten Dateien
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            List<DeviceNode> nodes = new List<DeviceNode>();
            

            Focus();
            MessageBox.Show(SOLDERIA.Resources.Resources.SelectvalidDATENPKT);
            // The same dialog object is shown twice, so its FileName holds the data point file at
            // first and the translation file after the second ShowDialog.
            OpenFileDialog d = new OpenFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Text documents (.txt)|*.txt",
            };

            if (d.ShowDialog() == true)
            {
                string err;

                ApplicationManager.Instance.StartLoading();
                var devices = DataPointImporter.ImportDataPoints(out err, d.FileName);
                ApplicationManager.Instance.StopLoading();

                Focus();
               MessageBox.Show(SOLDERIA.Resources.Resources.Selectvaliddatapointapplicationtextfile);

                // If the second dialog is cancelled, the devices already read are discarded and
                // ImportedPoints keeps its previous value.
                if (d.ShowDialog() == true)
                {
                    var translations =
                        DataPointImporter.ImportDataPointsTranslation(d.FileName);

                    foreach (var device in devices)
                    {
                        nodes.Add(XMLHelper.BuildNode(device, translations));
                    }

                    nodes = nodes.Where(l => !string.IsNullOrEmpty(l.OId)).ToList();

                    ViewModel.ImportedPoints = nodes;
                }
            }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers are numbered from 1, so the row at index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSaveToDb_Click(object sender, RoutedEventArgs e)
        {
            // Saving is refused while no points have been imported, whether the list is null or
            // empty.
            if (ViewModel.ImportedPoints == null || ViewModel.ImportedPoints.Count == 0)
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Firstimportdatapoints);
                return;
            }

            ApplicationManager.Instance.StartLoading();

            // The combo box index is cast straight to the enum, so its items must be in the same
            // order as the enum's values.
            DeviceCategoryEnum selGeratekategorie = (DeviceCategoryEnum)cbCategory.SelectedIndex;

            if (DatabaseManager.InsertDataPoints(ViewModel.ImportedPoints, selGeratekategorie))
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.Datapointssaved);
            }
            else
            {
                MessageBox.Show(SOLDERIA.Resources.Resources.cannotsavedatapoints);
            }

            ApplicationManager.Instance.StopLoading();

            // The window closes whether or not the insert succeeded.
            this.Close();
        }

    }
}

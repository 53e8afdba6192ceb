using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DBImporter.Importer;
using SOLDERIA.Data;
using SOLDERIA.Database;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.ViewModels;
using SOLDERIA.WindowsModels.EditorWindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// Device files: the device tree import exported as .edf, the device editor, and the data
    /// point catalogue, each as its window's handlers run them.
    /// </summary>
    public class DeviceFileTests
    {
        static string Folder(string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        static List<DeviceNode> ImportDeviceTree()
        {
            // A service point (&H1) is added under the circuit.
            string tree = ImportTests.WriteFile("edf-darstell.txt", ImportTests.DeviceTreeExport() + "\r\nDATENPUNKTZEILE\r\n9\r\n2\r\nService\r\n&H1\r\n\r\nSERVICE\r\n;");
            string points = ImportTests.WriteFile("edf-datenpkt.txt",
                ImportTests.DataPointRecord("1", "1K_VORLAUF", "Vorlauftemperatur", "10", "90", "1", "1", "2", "") +
                ImportTests.DataPointRecord("2", "BETRIEBSART", "Betriebsart", "0", "1", "0", "0", "2", "BA_LISTE") +
                ImportTests.DataPointRecord("3", "SERVICE", "Service", "0", "1", "2", "0", "2", ""));
            string err;
            return XMLHelper.BuildDeviceTree(DataPointTreeImporter.ImportDeviceTree(out err, tree, points));
        }

        [Fact]
        public void DeviceTreeExportedAsEdfAndOpenedInEditor()
        {
            List<DeviceNode> imported = ImportDeviceTree();
            imported[0].IsDeviceRoot = true;
            string translation = ImportTests.WriteFile("edf-translation.txt", "Nummer Referenz\r\n0512 1K_VORLAUF\r\n100 BETRIEBSART\r\n");

            // ImportDeviceDataWindow.btnExportToFile_Click
            var validDevices = imported.Where(l => l.IsDeviceRoot).ToList();
            Dictionary<string, string> dictionary = DataPointImporter.ImportDataPointsTranslation(translation);
            foreach (DeviceNode device in validDevices)
            {
                XMLHelper.UpdateDataPoints(device, dictionary);
            }
            string folder = Folder("export");
            foreach (DeviceNode device in validDevices)
            {
                ApplicationManager.Instance.Project = new SolderiaProject();
                ApplicationManager.Instance.Project.ProjectName = device.Name;
                ApplicationManager.Instance.Project.ProjectDescription = device.Name + " IMPORTED DATA";
                ApplicationManager.Instance.ComPort = String.Empty;
                ApplicationManager.Instance.DeviceType = DevicesEnum.NONE;
                ApplicationManager.Instance.SoftwareVersion = 6;
                ApplicationManager.Instance.Project.DeviceParameters = new List<DeviceNode> { device };
                string graphTitles;
                string xmlString = XMLHelper.BuildXML(out graphTitles, null, true).ToString();
                using (StreamWriter outfile = new StreamWriter(folder + "\\" + device.Name + ".edf", false, Encoding.UTF8))
                {
                    outfile.WriteLine(xmlString);
                }
            }

            // DeviceEditorWindow "Open"
            var editor = new DeviceEditorControlModel();
            editor.LoadProjectFile(folder + "\\Hauptmenue.edf");

            Assert.Equal("Hauptmenue IMPORTED DATA", editor.DescriptionBackup);
            Assert.Equal(DevicesEnum.NONE, editor.DeviceBackup);
            Assert.Equal(6d, editor.SVBackup);
            DeviceNode root = editor.deviceParameters.Single();
            DeviceNode circuit = root.ChildNodes.Single();
            Assert.Equal("Heating circuit", circuit.Name);
            Assert.Same(root, circuit.Parent);
            DeviceNode temperature = circuit.ChildNodes[0];
            Assert.Equal("Vorlauftemperatur", temperature.Name);
            // The translation gave the OId, its leading zero dropped for heating circuit 1.
            Assert.Equal("512", temperature.OId);
            Assert.Equal(1, temperature.ApplicationId);
            Assert.Equal(ParamTypeEnum.T_FLOAT, temperature.ParamType);
            Assert.Equal(DataPointAttributeEnum.H02, temperature.NodeAttribute);
            Assert.Equal("°C", temperature.Unit);
            Assert.Equal("90", temperature.ParamMaxValue);
            DeviceNode mode = circuit.ChildNodes[1];
            Assert.Equal("100", mode.OId);
            Assert.Equal("BA_LISTE", mode.NodeCollection.Name);
            Assert.Equal("Automatik", mode.NodeCollection.NodeDictionary["1"]);
            // The service point is kept in the editor, but not in a project opened from the file.
            Assert.Equal(DataPointAttributeEnum.H01, circuit.ChildNodes[2].NodeAttribute);
            SolderiaProject project = XMLHelper.BuildProjectbyXML(folder + "\\Hauptmenue.edf", false);
            Assert.Equal(2, project.DeviceParameters[0].ChildNodes[0].ChildNodes.Count);
        }
    }
}

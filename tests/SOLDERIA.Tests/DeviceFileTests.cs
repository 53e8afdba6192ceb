/*
 * Runs the device-file paths step by step as their windows' handlers do. A small device-tree
 * export is imported, written as an .edf file and reopened in the device editor. Imported option
 * lists are stored as selectors and searched. An editor tree is built, edited and saved. A data
 * point goes into the catalogue and is picked again. XMLHelper.BuildXML is given no project, so
 * the tests set the project, device type and software version on ApplicationManager.Instance just
 * before each export. Files go into folders under "data" below the test binaries, and the database
 * tests first run ProgramStart.Run.
 */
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
        /// <summary>
        /// CreateDirectory does nothing for an existing folder, so this both makes the folder when
        /// needed and returns its path.
        /// </summary>
        static string Folder(string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Combines ImportTests' tree export plus one service row with three data point records and
        /// builds the node tree; the error text from the import is not checked.
        /// </summary>
        static List<DeviceNode> ImportDeviceTree()
        {
            // A service point (&H1) is added under the circuit.
            string tree = ImportTests.WriteFile("edf-darstell.txt", ImportTests.DeviceTreeExport() + "\r\nDATENPUNKTZEILE\r\n9\r\n2\r\nService\r\n&H1\r\n\r\nSERVICE\r\n;");
            // The SERVICE record supplies the point that the added service row refers to.
            string points = ImportTests.WriteFile("edf-datenpkt.txt",
                ImportTests.DataPointRecord("1", "1K_VORLAUF", "Vorlauftemperatur", "10", "90", "1", "1", "2", "") +
                ImportTests.DataPointRecord("2", "BETRIEBSART", "Betriebsart", "0", "1", "0", "0", "2", "BA_LISTE") +
                ImportTests.DataPointRecord("3", "SERVICE", "Service", "0", "1", "2", "0", "2", ""));
            string err;
            // The first root returned is the Hauptmenue menu; the test below relies on that order.
            return XMLHelper.BuildDeviceTree(DataPointTreeImporter.ImportDeviceTree(out err, tree, points));
        }

        [Fact]
        public void DeviceTreeExportedAsEdfAndOpenedInEditor()
        {
            List<DeviceNode> imported = ImportDeviceTree();
            // Marks the menu root, which the IsDeviceRoot filter below needs in order to select it
            // for export.
            imported[0].IsDeviceRoot = true;
            // A header line, then number and reference pairs; 0512 keeps its leading zero in the
            // file.
            string translation = ImportTests.WriteFile("edf-translation.txt", "Nummer Referenz\r\n0512 1K_VORLAUF\r\n100 BETRIEBSART\r\n");

            // ImportDeviceDataWindow.btnExportToFile_Click
            var validDevices = imported.Where(l => l.IsDeviceRoot).ToList();
            // Maps references to numbers; UpdateDataPoints then gives the points in each exported
            // tree their numbers.
            Dictionary<string, string> dictionary = DataPointImporter.ImportDataPointsTranslation(translation);
            foreach (DeviceNode device in validDevices)
            {
                XMLHelper.UpdateDataPoints(device, dictionary);
            }
            string folder = Folder("export");
            foreach (DeviceNode device in validDevices)
            {
                // These header values come back in the editor below as DescriptionBackup,
                // DeviceBackup and SVBackup.
                ApplicationManager.Instance.Project = new SolderiaProject();
                ApplicationManager.Instance.Project.ProjectName = device.Name;
                ApplicationManager.Instance.Project.ProjectDescription = device.Name + " IMPORTED DATA";
                ApplicationManager.Instance.ComPort = String.Empty;
                ApplicationManager.Instance.DeviceType = DevicesEnum.NONE;
                ApplicationManager.Instance.SoftwareVersion = 6;
                ApplicationManager.Instance.Project.DeviceParameters = new List<DeviceNode> { device };
                string graphTitles;
                // graphTitles is filled by the export and not read here.
                string xmlString = XMLHelper.BuildXML(out graphTitles, null, true).ToString();
                // One file per marked device, named after it, so the menu root becomes
                // Hauptmenue.edf; false overwrites an existing file.
                using (StreamWriter outfile = new StreamWriter(folder + "\\" + device.Name + ".edf", false, Encoding.UTF8))
                {
                    outfile.WriteLine(xmlString);
                }
            }

            // DeviceEditorWindow "Open"
            var editor = new DeviceEditorControlModel();
            editor.LoadProjectFile(folder + "\\Hauptmenue.edf");

            // The header written at export reads back unchanged: the description, device NONE and
            // version 6.
            Assert.Equal("Hauptmenue IMPORTED DATA", editor.DescriptionBackup);
            Assert.Equal(DevicesEnum.NONE, editor.DeviceBackup);
            Assert.Equal(6d, editor.SVBackup);
            DeviceNode root = editor.deviceParameters.Single();
            // Single holds because the count helper row is dropped on import and its point is hung
            // on the circuit.
            DeviceNode circuit = root.ChildNodes.Single();
            // The names read back are not the German names of the export rows that ImportTests
            // sees in the plain import.
            Assert.Equal("Heating circuit", circuit.Name);
            Assert.Same(root, circuit.Parent);
            // With a group selected, both nodes and data points may be added.
            editor.SelectedNode = circuit;
            Assert.True(editor.CanAddNode && editor.CanAddDp);
            DeviceNode temperature = circuit.ChildNodes[0];
            Assert.Equal("Flow temperature", temperature.Name);
            // The translation gave the OId, its leading zero dropped for heating circuit 1.
            Assert.Equal("512", temperature.OId);
            Assert.Equal(1, temperature.ApplicationId);
            Assert.Equal(ParamTypeEnum.T_FLOAT, temperature.ParamType);
            Assert.Equal(DataPointAttributeEnum.H02, temperature.NodeAttribute);
            Assert.Equal("°C", temperature.Unit);
            Assert.Equal("90", temperature.ParamMaxValue);
            // The mode point keeps its option list, keyed by the option value as a string.
            DeviceNode mode = circuit.ChildNodes[1];
            Assert.Equal("100", mode.OId);
            Assert.Equal("BA_LISTE", mode.NodeCollection.Name);
            Assert.Equal("Automatic", mode.NodeCollection.NodeDictionary["1"]);
            // The service point is kept in the editor, but not in a project opened from the file.
            Assert.Equal(DataPointAttributeEnum.H01, circuit.ChildNodes[2].NodeAttribute);
            // Opening the same file as a project drops the H01 point, leaving 2 of the circuit's 3
            // children.
            SolderiaProject project = XMLHelper.BuildProjectbyXML(folder + "\\Hauptmenue.edf", false);
            Assert.Equal(2, project.DeviceParameters[0].ChildNodes[0].ChildNodes.Count);
        }

        [Fact]
        public void ImportedSelectorsSavedToDatabaseAndListed()
        {
            // Runs the program's start-up, on which the database calls below rely.
            ProgramStart.Run();
            List<DeviceNode> imported = ImportDeviceTree();

            // ImportDeviceDataWindow.btnSaveToDb_Click, category ECR chosen
            foreach (DeviceNode node in imported)
            {
                // Only nodes that are not device trees are stored, here the BA_LISTE list; the
                // Hauptmenue tree is skipped, as the empty search below confirms.
                if (!XMLHelper.IsDeviceTree(node))
                {
                    // Each selector is stored under a new Guid.
                    DatabaseManager.InsertDataSelector(node, DeviceCategoryEnum.ECR, Guid.NewGuid());
                }
            }

            // SelectorsWindow: listed, searched, deleted
            var selectors = new SelectorsWindowModel();
            // The search matches by part of the name, so "BA_LI" finds BA_LISTE.
            selectors.LoadSelectorsByNameFromDb("BA_LI");
            DeviceNode selector = selectors.Selectors.Single();
            Assert.Equal(DeviceCategoryEnum.ECR, selector.Category);
            // The list's rows become the selector's children, in file order.
            Assert.Equal(new[] { "0: Aus", "1: Automatik" }, selector.ChildNodes.Select(c => c.Name));
            selectors.LoadSelectorsByNameFromDb("Hauptmenue");
            Assert.Empty(selectors.Selectors);

            selectors.LoadSelectorsByNameFromDb("BA_LI");
            // Deletes the listed selectors; with the same search text passed, the list shown
            // afterwards is empty.
            selectors.DeleteSelectors(selectors.Selectors, "BA_LI");
            Assert.Empty(selectors.Selectors);
        }

        [Fact]
        public void EditorTreeBuiltCopiedRemovedAndSaved()
        {
            var editor = new DeviceEditorControlModel();
            Assert.True(editor.CanAddRoot);

            // btn_AddRoot_Click
            editor.AddRoot("Device", -1);
            DeviceNode root = editor.SelectedNode;
            Assert.False(editor.CanAddRoot);
            Assert.True(editor.CanAddNode);

            // btn_AddNode_Click
            DeviceNode circuit = new DeviceNode(Guid.NewGuid().ToString()) { Name = "Circuit" };
            // Parent and ParentId are set before AddNode, as the handler does.
            circuit.Parent = root;
            circuit.ParentId = root.Id;
            editor.AddNode(circuit, root, -1);

            // btn_AddDataPoint_Click with the point NewNodeWindow makes
            editor.SelectedNode = circuit;
            Assert.True(editor.CanAddDp);
            DeviceNode point = new DeviceNode(Guid.NewGuid().ToString())
            {
                Name = "Flow", OId = "512", ParamMinValue = 10, ParamMaxValue = 90, Unit = "°C",
                DisplayFormat = 1, ParamType = ParamTypeEnum.T_FLOAT, Command = CommandTypeEnum.DATAPOINT, NodeAttribute = DataPointAttributeEnum.H02
            };
            point.Parent = circuit;
            point.ParentId = circuit.Id;
            editor.AddDataPoint(point, circuit, -1);

            // btn_CopyDataPoint_Click, then btn_PasteDataPoint_Click on the circuit
            editor.SelectedNode = point;
            Assert.True(editor.CanCopyDp);
            // A selected data point can be copied, but no node can be added under it.
            Assert.False(editor.CanAddNode);
            editor.DPToCopy = editor.SelectedNode;
            editor.SelectedNode = circuit;
            Assert.True(editor.CanPasteDp);
            // The pasted point is made by the copy constructor from the copied one.
            DeviceNode copy = new DeviceNode(editor.DPToCopy);
            copy.Parent = editor.SelectedNode;
            copy.ParentId = editor.SelectedNode.Id;
            editor.AddDataPoint(copy, editor.SelectedNode, -1);

            // btn_Remove_Click on the original
            editor.SelectedNode = point;
            // Removing the selected node clears the selection, which leaves nothing to delete.
            editor.Remove(editor.SelectedNode);
            Assert.Null(editor.SelectedNode);
            Assert.False(editor.CanDelete);

            // the header edited (HeaderEditorWindow), then DeviceEditorWindow.mItemSaveDevice_Click
            editor.DeviceBackup = DevicesEnum.ECM350;
            editor.SVBackup = 7;
            editor.DescriptionBackup = "Edited";
            string fileName = Folder("editor") + "\\Edited.edf";
            ApplicationManager.Instance.Project = new SolderiaProject();
            ApplicationManager.Instance.Project.ProjectName = "Edited";
            ApplicationManager.Instance.Project.ProjectDescription = editor.DescriptionBackup;
            // A new list of the editor's roots becomes the project's parameters.
            ApplicationManager.Instance.Project.DeviceParameters = new List<DeviceNode>(editor.deviceParameters);
            ApplicationManager.Instance.Project.SV = editor.SVBackup;
            ApplicationManager.Instance.Project.Device = editor.DeviceBackup.ToString();
            ApplicationManager.Instance.DeviceType = editor.DeviceBackup;
            ApplicationManager.Instance.SoftwareVersion = ApplicationManager.Instance.Project.SV;
            string responseText;
            File.WriteAllText(fileName, XMLHelper.BuildXML(out responseText, null, true).ToString(), Encoding.UTF8);

            var reopened = new DeviceEditorControlModel();
            reopened.LoadProjectFile(fileName);
            Assert.Equal(DevicesEnum.ECM350, reopened.DeviceBackup);
            Assert.Equal(7d, reopened.SVBackup);
            Assert.Equal("Edited", reopened.DescriptionBackup);
            DeviceNode savedRoot = reopened.deviceParameters.Single();
            // The root and the circuit are both saved with type ROOT; only the point keeps its
            // value type.
            Assert.Equal(ParamTypeEnum.ROOT, savedRoot.ParamType);
            DeviceNode savedCircuit = savedRoot.ChildNodes.Single();
            Assert.Equal("Circuit", savedCircuit.Name);
            Assert.Equal(ParamTypeEnum.ROOT, savedCircuit.ParamType);
            DeviceNode savedPoint = savedCircuit.ChildNodes.Single();
            Assert.Equal("Flow", savedPoint.Name);
            Assert.Equal("512", savedPoint.OId);
            Assert.Equal(ParamTypeEnum.T_FLOAT, savedPoint.ParamType);
            Assert.Equal("°C", savedPoint.Unit);
            Assert.Equal("90", savedPoint.ParamMaxValue);
            // The survivor is the pasted copy and not the removed original, so its Id differs from
            // point's.
            Assert.NotEqual(point.Id, savedPoint.Id);

            // DeviceEditorWindow "Open" on a shipped device file: a group takes a node, a data
            // point and the copied point
            reopened.LoadProjectFile(AppDomain.CurrentDomain.BaseDirectory + "\\DevicesXml\\ECR4xxV5.edf");
            // A point from the file opened before is held as the copy, and pasting it into a group
            // is allowed.
            reopened.DPToCopy = savedPoint;
            reopened.SelectedNode = reopened.deviceParameters.Single().ChildNodes[0];
            Assert.True(reopened.CanAddNode && reopened.CanAddDp && reopened.CanPasteDp);
        }

        [Fact]
        public void DataPointSavedToCatalogueAndPickedAgain()
        {
            ProgramStart.Run();
            // NewNodeWindow's model with the point its Init makes and the user fills in
            var editor = new DeviceEditorControlModel();
            editor.DataPoint = new DeviceNode(Guid.NewGuid().ToString()) { OId = "0", ParamMinValue = 0, ParamMaxValue = 0, DisplayFormat = 2, ParamType = ParamTypeEnum.T_INT };
            editor.DataPoint.Name = "Catalogue flow";
            editor.DataPoint.OId = "512";
            editor.DataPoint.ParamMinValue = 10;
            editor.DataPoint.ParamMaxValue = 90;

            // btn_SaveToDb_Click
            editor.DataPoint.NodeAttribute = DataPointAttributeEnum.H02;
            editor.DataPoint.ParamType = ParamTypeEnum.T_FLOAT;
            editor.DataPoint.Command = CommandTypeEnum.DATAPOINT;
            // SaveDataPoint reports success. Afterwards the model's DataPoint has OId "0" again,
            // not the saved 512.
            Assert.True(editor.SaveDataPoint());
            Assert.Equal("0", editor.DataPoint.OId);

            // dpSelectButton_Click: DataPointsWindow lists, searches and selects
            var catalogue = new DataPointsWindowModel();
            catalogue.LoadPointsFromDb();
            Assert.Contains(catalogue.ImportedPoints, p => p.Name == "Catalogue flow");
            // Searches by a part of the name; Single requires exactly one match.
            catalogue.LoadPointsByNameFromDb("logue fl");
            catalogue.SelectedRow = catalogue.ImportedPoints.Single();
            // As the select handler does, the picked row becomes the editor's point, and its type
            // and format are then set to T_INT and 2.
            editor.DataPoint = catalogue.SelectedRow;
            editor.DataPoint.ParamType = ParamTypeEnum.T_INT;
            editor.DataPoint.DisplayFormat = 2;

            // The catalogue kept the number, range, attribute and command. The range reads back as
            // the strings "10" and "90".
            Assert.Equal("512", editor.DataPoint.OId);
            Assert.Equal("10", editor.DataPoint.ParamMinValue);
            Assert.Equal("90", editor.DataPoint.ParamMaxValue);
            Assert.Equal(DataPointAttributeEnum.H02, editor.DataPoint.NodeAttribute);
            Assert.Equal(CommandTypeEnum.DATAPOINT, editor.DataPoint.Command);
            // No category was given when saving, so the point has NONE.
            Assert.Equal(DeviceCategoryEnum.NONE, editor.DataPoint.Category);

            // DataPointsWindow "Delete"
            catalogue.DeleteDataPoint();
            Assert.DoesNotContain(catalogue.ImportedPoints, p => p.Name == "Catalogue flow");
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLDERIA.Data;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.ViewModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// New, open and save project through the classes the project window and the project view
    /// join: the project view's model reads the device file and the values of its nodes.
    /// </summary>
    [Collection("Controller")]
    public class ProjectTests
    {
        private readonly ControllerStandIn controller;

        public ProjectTests(ControllerStandIn controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Lists a tree depth first, each node before its children, and treats a null child list as
        /// empty: a root A whose child B holds C gives A, B, C.
        /// </summary>
        internal static List<DeviceNode> Flatten(IEnumerable<DeviceNode> nodes)
        {
            return nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.ChildNodes ?? Enumerable.Empty<DeviceNode>()))).ToList();
        }

        /// <summary>
        /// What the project window's OK and the project view's FillData do for a new project on
        /// the connected device; returns the model holding the tree.
        /// </summary>
        internal static ProjectControlModel NewProject(ControllerStandIn controller)
        {
            DeviceLinkTests.Connect(controller);
            ApplicationManager.Instance.Project = new SolderiaProject { ProjectName = "Plant", ProjectDescription = "" };
            // Clears a path an earlier test may have left, so the model starts without one; after
            // FillData it names the connected device's file, as the first test checks.
            Clipboard.xmlPath = null;
            var model = new ProjectControlModel { DeviceFilePath = Clipboard.xmlPath };
            model.FillData();
            return model;
        }

        internal static async Task ReadValues(ProjectControlModel model)
        {
            // Only nodes that have a child list are passed, yet the tests then find values in leaf
            // nodes, so the read fills each group's children.
            await model.GetNodesValuesListAsync(Flatten(model.DeviceParameters).Where(n => n.ChildNodes != null).ToList());
        }

        [Fact]
        public async Task NewProjectReadsTheValuesOfTheDeviceFile()
        {
            ProjectControlModel model = NewProject(controller);
            await ReadValues(model);

            Assert.Equal("DevicesXml\\ECR4x2V5.edf", model.DeviceFilePath);
            // The project holds the very tree the model built, so edits made through model nodes
            // are what a later BuildXML saves.
            Assert.Same(model.DeviceParameters, ApplicationManager.Instance.Project.DeviceParameters);
            var nodes = Flatten(model.DeviceParameters).ToDictionary(n => n.Name);
            Assert.Equal(controller.Value(0, 100), nodes["Outside temperature"].ParamValue);
            Assert.Equal(controller.Value(1, 512), nodes["Flow temperature"].ParamValue);
            Assert.Equal(controller.Text(0, 300), nodes["Plant name"].ParamValue);
            // The node's collection maps the stored key "1" to its display text.
            Assert.Equal("Automatic", nodes["Operating mode"].NodeCollection.NodeDictionary["1"]);
        }

        [Fact]
        public async Task ChangedValueIsReadBackIntoTheNode()
        {
            ProjectControlModel model = NewProject(controller);
            DeviceNode flow = Flatten(model.DeviceParameters).Single(n => n.OId == "512");

            ApplicationManager.Instance.Device.SetDataPoint(512, 47.5f, 1);
            // The node changes only when the device's reply arrives, so the test polls. Equals on
            // a boxed double matches only while ParamValue holds the double 47.5.
            ControllerStandIn.WaitFor(() => 47.5.Equals(flow.ParamValue));

            Assert.Contains("dp 1 512 47.5", controller.State());
        }

        [Fact]
        public async Task SavedProjectOpensOfflineWithItsValues()
        {
            ProjectControlModel model = NewProject(controller);
            await ReadValues(model);
            DeviceNode setpoint = Flatten(model.DeviceParameters).Single(n => n.OId == "110");
            setpoint.Name = "Sonderpunkt";
            // A reading with the digits 327 in it, and a list value below -999, which hides its row
            setpoint.ParamValue = 1327.5;
            Flatten(model.DeviceParameters).Single(n => n.OId == "103").ParamValue = -9999;
            string path = Path.Combine(ImportTests.DataDirectory, "plant.edf");

            string error;
            // BuildXML writes the current project, whose tree is the model's, and returns its
            // problems in error, which is checked after loading.
            XMLHelper.BuildXML(out error).Save(path);
            ApplicationManager.Instance.IsOfflineMode = true;
            try
            {
                // ProjectWindow's OK offline, with a port that this PC does not have: none is opened
                Assert.True(ApplicationManager.Instance.Connect("/dev/ttyUSB-none", DevicesEnum.ECR4x2, 5.7));
                SolderiaProject opened = XMLHelper.BuildProjectbyXML(path, false);

                Assert.Equal("", error);
                Assert.Equal("Plant", opened.ProjectName);
                var saved = Flatten(model.DeviceParameters);
                var loaded = Flatten(opened.DeviceParameters);
                // Same names, ids and parents in the same order, so the rename and the tree's
                // shape survive the round trip.
                Assert.Equal(saved.Select(n => n.Name + "|" + n.OId + "|" + n.ParentId), loaded.Select(n => n.Name + "|" + n.OId + "|" + n.ParentId));
                // A loaded reading carries its unit after a space, so only the first word is
                // parsed, with the invariant culture for the decimal point.
                Assert.Equal(controller.Value(0, 100), double.Parse(loaded.Single(n => n.OId == "100").ParamValue.ToString().Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal(controller.Text(0, 300), loaded.Single(n => n.OId == "300").ParamValue);
                // Loaded readings get two decimals and the unit: 1327.5 comes back as "1327.50
                // °C".
                Assert.Equal("1327.50 °C", loaded.Single(n => n.OId == "110").ParamValue);
                Assert.Contains("Sonderpunkt", LocalizationHelper.NotTranslated);
            }
            finally
            {
                // Reset even on failure, because the other tests in the collection work online.
                ApplicationManager.Instance.IsOfflineMode = false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The reports (PDF and CSV export) and the writing back of values, through the classes that
    /// the export and progress windows call.
    /// </summary>
    [Collection("Controller")]
    public class ReportTests
    {
        private readonly ControllerStandIn controller;

        public ReportTests(ControllerStandIn controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// A logged-in user's new project, and the temp files emptied as the export window does.
        /// </summary>
        private void StartExport()
        {
            ProgramStart.Run();
            // The login puts a user into the report header, whose first field is checked as
            // "solderia".
            Assert.True(new LoginWindowModel().ValidateUserCredentials("solderia", "<SERVICE_PASSWORD>", 0));
            ProjectTests.NewProject(controller);
            File.Delete(ExtSettings.stringPath);
            File.Delete(ExtSettings.tableStringPath);
        }

        /// <summary>
        /// The clock program (zone 2, Wednesday) and the holiday (zone 2, second record) that the
        /// stand-in's config holds.
        /// </summary>
        private static void AssertClockAndHoliday()
        {
            string table = File.ReadAllText(ExtSettings.tableStringPath);
            // Zone 2's header, then two lines later Wednesday with two periods: 7:00 to 10:00 and
            // 17:00 to 20:00.
            Assert.Matches(@"ZONE  2 .*\n(.*\n){2}\t Wednesday +: \t\t7:00 \t10:00\t\t17:00\t20:00", table);
            // Carriage returns are removed so that \n matches either line ending; the holiday's
            // first and last days use the current culture's short date format, as the table does.
            Assert.Matches(@"\tZone 2:\n.*\n.*\n" + new DateTime(2026, 12, 24).ToShortDateString() + " +" + new DateTime(2027, 1, 6).ToShortDateString(), table.Replace("\r", ""));
        }

        /// <summary>
        /// What the progress window's save worker does with the nodes of GetValueAllocations.
        /// </summary>
        private static BlockDataUploader Upload(List<DeviceNode> nodes)
        {
            var uploader = new BlockDataUploader(nodes);
            // The upload runs on a pool thread while the caller blocks; IsWriteToDevice is set
            // only for that span and is cleared in finally even if Upload throws.
            Task.Run(() =>
            {
                ApplicationManager.Instance.IsWriteToDevice = true;
                try
                {
                    uploader.Upload();
                }
                finally
                {
                    ApplicationManager.Instance.IsWriteToDevice = false;
                }
            }).Wait();
            // Done runs only after the upload has finished; the summary is read from the returned
            // uploader afterwards.
            uploader.Done();
            return uploader;
        }

        [Fact]
        public void ReportHoldsTheDataPointsClockAndHolidayOfTheDevice()
        {
            StartExport();

            // With true, the grab writes both the data point text and the clock and holiday table.
            new DataGrabber().Grab(true);

            string text = File.ReadAllText(ExtSettings.stringPath);
            Assert.Contains("solderia\tPlant\tECR4x2", text);
            // Values are written with two decimals and the unit, so 47.5 appears as "47.50 °C".
            Assert.Contains("=== Flow temperature: " + string.Format("{0:0.00}", controller.Value(1, 512)) + " °C", text);
            Assert.Contains("=== Operating mode: " + controller.Value(0, 103) + ": ", text);
            AssertClockAndHoliday();
        }

        [Fact]
        public void ClockAndHolidayGrabsEndWhenTheDeviceDoesNotAnswer()
        {
            StartExport();
            var clock = new ClockGrabber();
            var holiday = new HolidayGrabber();
            // No device answers at another address.
            int address = ApplicationManager.Instance.DeviceAdress;
            ApplicationManager.Instance.DeviceAdress = address + 1;
            // The response timeout is set to 20 for this test only; the 60-second Wait fails the
            // test if either grab keeps going.
            ApplicationManager.TemporaryResponseTimeout = 20;
            try
            {
                Assert.True(Task.Run(() => { clock.Grab(); holiday.Grab(); }).Wait(60000));
            }
            finally
            {
                ApplicationManager.TemporaryResponseTimeout = null;
                ApplicationManager.Instance.DeviceAdress = address;
                // The address and timeout are restored and the device queue is emptied, so
                // requests left unanswered do not reach later tests.
                ApplicationManager.Instance.Device.man.ClearQueue(true);
            }
        }

        [Fact]
        public void CsvExportGetsTheNodesWithTheDeviceValues()
        {
            StartExport();

            // GrabForCSV returns the nodes with their values and also writes the table file
            // checked below.
            DataGrabberResult result = new DataGrabber().GrabForCSV();

            var values = result.Nodes.ToDictionary(n => n.devNode.Name, n => n.devNode.ParamValue);
            Assert.Equal(controller.Value(1, 512), Convert.ToDouble(values["Flow temperature"]));
            Assert.Equal(controller.Value(0, 110), Convert.ToDouble(values["Hot water setpoint"]));
            AssertClockAndHoliday();
        }

        [Fact]
        public void GrabsEndTheirRunWhenCancelledOrWithoutDownload()
        {
            StartExport();

            // The progress window's Cancel during the Save As collection.
            new DPDataGrabber { CancelPending = true }.GrabForSaveAsEdf();
            // Even a cancelled run clears the running flag and puts the queue timer back to the
            // configured interval.
            Assert.False(ApplicationManager.Instance.IsGrabRunned);
            Assert.Equal(ApplicationManager.Instance.TimeoutInterval, Timers.QueueTimeoutTimer.Interval);

            var grabber = new DataGrabber();
            grabber.Grab();
            Assert.False(ApplicationManager.Instance.IsGrabRunned);
            Assert.Equal("Collection finished", grabber.Status);
        }

        [Fact]
        public async Task SaveToDeviceWritesEepromValuesAndReportsARefusedOne()
        {
            await ProjectTests.ReadValues(ProjectTests.NewProject(controller));
            // Only the first top-level group and all its descendants are uploaded.
            var nodes = ProjectTests.Flatten(ApplicationManager.Instance.Project.DeviceParameters.Take(1));
            double outside = controller.Value(0, 100);
            nodes.Single(n => n.OId == "512").ParamValue = 48.5;
            nodes.Single(n => n.OId == "100").ParamValue = outside + 1;
            nodes.Single(n => n.OId == "101").ParamValue = 25;

            ApplicationManager.Instance.PrepareForLoad = true;
            BlockDataUploader uploader = Upload(nodes);

            var state = controller.State();
            Assert.Contains("dp 1 512 48.5", state);
            Assert.Contains("dp 0 101 55", state);
            Assert.Equal(outside, controller.Value(0, 100));
            Assert.Equal("Parameter 'Comfort setpoint' could not be set." + Environment.NewLine, uploader.SummaryBuilder.ToString());
        }

        [Fact]
        public async Task StandardApplicationIsListedAndWrittenBack()
        {
            await ProjectTests.ReadValues(ProjectTests.NewProject(controller));
            string folder = Path.Combine(ImportTests.DataDirectory, "Standard applications");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            Directory.CreateDirectory(folder);
            string error;
            // Saves the values just read as a standard application named after the project.
            XMLHelper.BuildXML(out error).Save(Path.Combine(folder, ApplicationManager.Instance.Project.ProjectName + ".edf"));
            double flow = controller.Value(1, 512);
            ApplicationManager.Instance.Device.SetDataPoint(512, (float)flow + 2, 1);
            ApplicationManager.Instance.Device.SetDataPoint(103, 3f);
            // Both values are moved away from the saved ones first; the two-argument call lands at
            // index 0, as this wait shows.
            ControllerStandIn.WaitFor(() => controller.Value(0, 103) == 3);

            var model = new StandardApplicationsWindowModel();
            Assert.True(model.GetFilesFromFolder(folder));
            model.SelectedFile = model.DeviceFiles.Single(f => f.Name == "Plant");
            // The save worker with the window's filePath: the file's stored values are loaded.
            ApplicationManager.Instance.PrepareForLoad = true;
            var project = XMLHelper.BuildProjectbyXML(model.SelectedFile.FilePath, false);
            Upload(ProjectTests.Flatten(project.DeviceParameters.Take(1)));

            // Both values are back at the saved ones, so the upload wrote the file's values and
            // not the device's current ones.
            Assert.Equal(flow, controller.Value(1, 512));
            Assert.Equal(1, controller.Value(0, 103));
        }
    }
}

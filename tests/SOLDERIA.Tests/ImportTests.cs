/*
 * Writes small DATENPKT and DARSTELL export files into the data folder below the test binaries and
 * runs the importers on them as the import windows do. DataPointImporter and DataPointTreeImporter
 * turn the files into rows, and XMLHelper builds DeviceNode trees from those rows. The assertions
 * check value types, units, translations and the tree's shape. The record builders here are shared
 * with DeviceFileTests, which extends the tree export with a service row.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DBImporter.Importer;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The import of data point and device tree export files, as the import windows run it.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// One DATENPKT record: 23 fields on their own lines, ended by ";".
        /// </summary>
        internal static string DataPointRecord(string iid, string nameRef, string name, string min, string max, string format, string unit, string location, string collection)
        {
            // Field order: iid, reference, name, two zeros, min, max, four zeros, format, unit,
            // then 1, 0, 0, location, four zeros, 1 and the collection name; 23 in all.
            var fields = new[] { iid, nameRef, name, "0", "0", min, max, "0", "0", "0", "0", format, unit, "1", "0", "0", location, "0", "0", "0", "0", "1", collection };
            // The ";" follows the last field with no break after it, so two records written back
            // to back read "...\r\n;2\r\n..."; the importer must accept that layout.
            return string.Join("\r\n", fields) + "\r\n;";
        }

        internal static string DataDirectory
        {
            // Creates the folder if it is missing on every access and returns its full path.
            get { return Directory.CreateDirectory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data")).FullName; }
        }

        internal static string WriteFile(string name, string text)
        {
            string path = Path.Combine(DataDirectory, name);
            // Encoding.Default is the process's default text encoding, not a fixed UTF-8.
            File.WriteAllText(path, text, Encoding.Default);
            return path;
        }

        [Fact]
        public void DataPointsImportedAndBuiltAsNodes()
        {
            // The third record has only three fields; the import drops it, since KAPUTT is not
            // among the models' references.
            string points = WriteFile("datenpkt.txt",
                // The export may put a line break after a record's ";".
                DataPointRecord("1", "1K_VORLAUF", "Vorlauftemperatur", "10", "90", "1", "1", "2", "") + "\r\n" +
                DataPointRecord("2", "BETRIEBSART", "Betriebsart", "0", "3", "0", "0", "2", "BA_LISTE") +
                "3\r\nKAPUTT\r\nDefekt\r\n;" +
                DataPointRecord("4", "OHNE_NUMMER", "Ohne Nummer", "0", "1", "2", "0", "0", ""));
            // 1K_VORLAUF is listed twice, with 512 and 513; the node gets 512.
            string translation = WriteFile("datenpkt-translation.txt", "Nummer Referenz\r\n512 1K_VORLAUF\r\n100 BETRIEBSART\r\n513 1K_VORLAUF\r\n");

            string err;
            var models = DataPointImporter.ImportDataPoints(out err, points);
            var translations = DataPointImporter.ImportDataPointsTranslation(translation);
            // A point with no translated number gets an empty OId and is dropped here, which
            // removes OHNE_NUMMER.
            List<DeviceNode> nodes = models.Select(m => XMLHelper.BuildNode(m, translations)).Where(l => !string.IsNullOrEmpty(l.OId)).ToList();

            Assert.Equal(new[] { "1K_VORLAUF", "BETRIEBSART", "OHNE_NUMMER" }, models.Select(m => m.NameRef));
            Assert.Equal(2, nodes.Count);
            Assert.Equal("512", nodes[0].OId);
            // Format 1 gives T_FLOAT and unit code 1 gives °C; a collection name gives T_LIST.
            Assert.Equal(ParamTypeEnum.T_FLOAT, nodes[0].ParamType);
            Assert.Equal("°C", nodes[0].Unit);
            Assert.Equal("90", nodes[0].ParamMaxValue);
            Assert.Equal(ParamTypeEnum.T_LIST, nodes[1].ParamType);
            Assert.Equal("BA_LISTE", nodes[1].CollectionRefName);
        }

        /// <summary>
        /// A small DARSTELL export: a menu with a circuit count helper, two data points and the
        /// option list of one of them.
        /// </summary>
        internal static string DeviceTreeExport()
        {
            // DARSTELLUNG rows are id, name and attribute; DARSTELLUNGSZEILE rows add a parent id
            // and an empty field; DATENPUNKTZEILE rows also name the referenced point. Each row
            // ends with ";".
            return string.Join("\r\n",
                "DARSTELLUNG", "1", "Hauptmenue", "&H0", ";",
                "DARSTELLUNGSZEILE", "2", "1", "Heizkreis", "&H0", "", ";",
                "DARSTELLUNGSZEILE", "3", "2", "Anzahl Heizungszonen", "&H0", "", ";",
                "DATENPUNKTZEILE", "4", "3", "Vorlauftemperatur", "&H2", "", "1K_VORLAUF", ";",
                "DATENPUNKTZEILE", "5", "2", "Betriebsart", "&H0", "", "BETRIEBSART", ";",
                "DARSTELLUNG", "6", "BA_LISTE", "&H0", ";",
                "DARSTELLUNGSZEILE", "7", "6", "0: Aus", "&H0", "", ";",
                "DARSTELLUNGSZEILE", "8", "6", "1: Automatik", "&H0", "", ";");
        }

        [Fact]
        public void DeviceTreeImportedAndBuilt()
        {
            string tree = WriteFile("darstell.txt", DeviceTreeExport());
            string points = WriteFile("darstell-datenpkt.txt",
                DataPointRecord("1", "1K_VORLAUF", "Vorlauftemperatur", "10", "90", "1", "1", "2", "") +
                DataPointRecord("2", "BETRIEBSART", "Betriebsart", "0", "1", "0", "0", "2", "BA_LISTE"));

            string err;
            // The error text is not checked; the assertions on the rows cover the outcome.
            var rows = DataPointTreeImporter.ImportDeviceTree(out err, tree, points);
            var roots = XMLHelper.BuildDeviceTree(rows);

            // Two roots: the menu and the option list, each a row with no parent.
            Assert.Equal(new[] { "Hauptmenue", "BA_LISTE" }, roots.Select(r => r.Name));
            var circuit = roots[0].ChildNodes.Single();
            Assert.Equal("Heizkreis", circuit.Name);
            // The point under the count helper hangs on the circuit, the helper row is gone.
            Assert.Equal(new[] { "Vorlauftemperatur", "Betriebsart" }, circuit.ChildNodes.Select(c => c.Name));
            var temperature = circuit.ChildNodes[0];
            Assert.Equal(DataPointAttributeEnum.H02, temperature.NodeAttribute);
            Assert.Equal(ParamTypeEnum.T_FLOAT, temperature.ParamType);
            // Location 2 in the data point record gives EEPROM.
            Assert.Equal(ValuesLocationEnum.EEPROM, temperature.ValueLocation);
            var mode = circuit.ChildNodes[1];
            Assert.Equal(ParamTypeEnum.T_LIST, mode.ParamType);
            Assert.Equal("Automatik", mode.NodeCollection.NodeDictionary["1"]);

            // Written as a device file: with no root of the device that file is for, it holds no
            // parameters.
            var project = ApplicationManager.Instance.Project;
            string port = ApplicationManager.Instance.ComPort;
            // With an empty translation and no device root marked, the device parameters come out
            // empty.
            Assert.Contains("<DeviceParams />", XMLHelper.BuildDeviceXMLFromImportedData(rows, new Dictionary<string, string>()));
            ApplicationManager.Instance.Project = project;
            ApplicationManager.Instance.ComPort = port;
        }
    }
}

/*
 * Turns imported device-description rows into a tree of DeviceNode objects and writes and reads
 * that tree as project XML. Import rows become flat nodes, and GetChildNodes then links them into
 * a tree through their ParentId and Id values. BuildXML writes the project header and flattens the
 * tree into DeviceParam elements. BuildProjectbyXML and GetNode read those elements back, filter
 * them through CanBeAdded and link them again. Most methods read shared state from
 * ApplicationManager.Instance, such as device type, current project and modem settings.
 * BuildDeviceXMLFromImportedData replaces the current project there before exporting.
 */
using DBImporter.Models;
using SOLDERIA.Data;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SOLDERIA.Helpers
{
    public static class XMLHelper
    {
        /// <summary>
        /// Returns true only when at least one direct child has children of its own, so the tree
        /// has at least three levels. A null or empty child list, or children that are all leaves,
        /// gives false.
        /// </summary>
        public static bool IsDeviceTree(DeviceNode tree)
        {
            if (tree.ChildNodes == null || tree.ChildNodes.Count == 0)
            {
                return false;
            }

            foreach (var c in tree.ChildNodes)
            {
                if (c.ChildNodes != null && c.ChildNodes.Count > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a detached node with a new GUID as its Id, so it has no ParentId link to other
        /// nodes. Name, MinValue and MaxValue are trimmed and must not be null. The Unit number
        /// indexes the Units table, and an index past its end throws. The translation, matched on
        /// the trimmed NameRef, supplies OId.
        /// </summary>
        public static DeviceNode BuildNode(DataPointModel data, Dictionary<string, string> translations)
        {
            var node = new DeviceNode(Guid.NewGuid().ToString());
            node.Name = data.Name.Trim();

            node.ParamMinValue = data.MinValue.Trim();
            node.ParamMaxValue = data.MaxValue.Trim();

            if (data.CollectionRefName != null)
                node.CollectionRefName = data.CollectionRefName.Trim();

            node.Unit = SOLDERIA.Helpers.XMLHelper.Units[data.Unit];

            // DataType decides Command and ParamType; for example, 4 gives DATAPOINT/T_FLOAT and
            // 11 gives DATAPOINT/TIMESTAMP. A value listed in more than one branch takes the first
            // branch that lists it, so 3 gives T_INT. Types in no list become ROOT, and Command is
            // left as the constructor set it.
            if (data.DataType == 0 && !string.IsNullOrEmpty(data.CollectionRefName))
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_LIST;
            }
            else if (data.DataType == 0 && string.IsNullOrEmpty(data.CollectionRefName))
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_INT;
            }
            else if (data.DataType == 2 || data.DataType == 3 || data.DataType == 5 || data.DataType == 6 || data.DataType == 7 || data.DataType == 14 || data.DataType == 13)
            {
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_INT;
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
            }
            else if (data.DataType == 1 || data.DataType == 4 || data.DataType == 18 || data.DataType == 10)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_FLOAT;
            }
            else if (data.DataType == 3 || data.DataType == 20 || data.DataType == 21 || data.DataType == 22)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DOMAIN_STR;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_STRING;
            }
            else if (data.DataType == 11 || data.DataType == 12 || data.DataType == 15 || data.DataType == 17 || data.DataType == 23 || data.DataType == 24)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.TIMESTAMP;
            }
            else
            {
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.ROOT;
            }

            // FirstOrDefault on a sequence of KeyValuePair yields a pair with null Key and Value
            // when nothing matches, which the check below detects. When that happens Command
            // becomes NONE, overriding the mapping above, and OId is set to null.
            var pair = translations.Where(l => l.Key.Trim() == data.NameRef.Trim()).FirstOrDefault();

            if (pair.Key == null || pair.Value == null)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.NONE;
            }

            node.OId = pair.Value;

            return node;
        }

        /// <summary>
        /// Maps a substring of a node's DataPointRefName to its ApplicationId. For example, a name
        /// containing "3KW_" gets 23 and one containing "2EK_" gets 12. Every key the name contains
        /// is applied in turn, so when several match, the one applied last stays.
        /// </summary>
        private static Dictionary<string, int> AppIds = new Dictionary<string, int>()
    {
        { "1K_", 1 },
        { "2K_", 2 },
        { "3K_", 3 },
        { "4K_", 4 },
        { "5K_", 5 },
        { "6K_", 6 },
        { "7K_", 7 },

        { "1KW_", 21 },
        { "2KW_", 22 },
        { "3KW_", 23 },
        { "4KW_", 24 },

        { "1EK_", 11 },
        { "2EK_", 12 },
        { "3EK_", 13 },
        { "4EK_", 14 }
    };

        /// <summary>
        /// Second ApplicationId table, applied only after a translation was found. A name
        /// containing "_z4" ends with ApplicationId 4, whatever the first table gave.
        /// </summary>
        private static Dictionary<string,int> AppIds2 = new Dictionary<string, int>()
        {
            { "_z1", 1 },
            { "_z2", 2 },
            { "_z3", 3 },
            { "_z4", 4 },
            { "_z5", 5 },
            { "_z6", 6 },
            { "_z7", 7 },
        };

        /// <summary>
        /// Walks the whole subtree below root, but not root itself, and fills each child's
        /// ApplicationId and OId from its DataPointRefName. The translation is looked up by exact
        /// key, with no trimming. A child without a DataPointRefName is skipped, but its own
        /// children are still visited.
        /// </summary>
        public static void UpdateDataPoints(DeviceNode root, Dictionary<string, string> translations)
        {
            if (root.ChildNodes != null && root.ChildNodes.Count > 0)
            {
                foreach (var child in root.ChildNodes)
                {
                    if (child.DataPointRefName != null)
                    {
                        var pair = translations.Where(l => l.Key == child.DataPointRefName).FirstOrDefault();

                        foreach (var pair1 in AppIds)
                        {
                            if (child.DataPointRefName.Contains(pair1.Key))
                            {
                                child.ApplicationId = pair1.Value;
                            }
                        }

                        if (pair.Value != null)
                        {
                            child.OId = pair.Value;

                            int oid = 0;
                            int.TryParse(child.OId, out oid);

                            // The leading-zero strip uses the ApplicationId from the first table,
                            // before the "_z" table can change it. For example, a reference "2K_x"
                            // translated to "0123" gets ApplicationId 2 and OId "123". With
                            // ApplicationId 21, the same reference would keep "0123".
                            if (child.ApplicationId >= 1 && child.ApplicationId <= 7 && !string.IsNullOrEmpty(pair.Value) && child.OId.StartsWith("0", StringComparison.Ordinal))
                            {
                                child.OId = pair.Value.Remove(0, 1);
                            }

                            foreach (var item in AppIds2)
                            {
                                if (child.DataPointRefName.Contains(item.Key))
                                {
                                    child.ApplicationId = item.Value;
                                }
                            }
                        }
                    }

                    UpdateDataPoints(child, translations);
                }
            }
        }

        /// <summary>
        /// Turns imported rows into nodes and returns only the roots, with their descendants linked
        /// beneath them. A row with a DataPoint and a CollectionRefName gets a value collection
        /// built from the rows under the top-level row of that name. AssignDataType runs after the
        /// collection is attached, and the RCM311 override below runs after AssignDataType, so it
        /// has the final say on the type.
        /// </summary>
        public static List<DeviceNode> BuildDeviceTree(List<TreeNodeModel> importedData)
        {
            List<DeviceNode> nodes = new List<DeviceNode>();

            foreach (var item in importedData)
            {
                var node = GetDeviceNodeFromModel(item);

                if (item.DataPoint != null)
                {
                    if (!string.IsNullOrEmpty(item.DataPoint.CollectionRefName))
                    {
                        node.CollectionRefName = item.DataPoint.CollectionRefName.Trim();
                        // The collection source must be a row with a null ParentAdress whose
                        // trimmed Name equals the reference. Its items are the rows whose trimmed
                        // ParentAdress equals that row's trimmed Adress. If no such row or no
                        // items exist, the node gets no collection.
                        var collectionRoot = importedData.Where(l => l.Name.Trim() == node.CollectionRefName && l.ParentAdress == null).FirstOrDefault();

                        if (collectionRoot != null)
                        {
                            var colItems = importedData.Where(l => l.ParentAdress != null && l.ParentAdress.Trim() == collectionRoot.Adress.Trim()).ToList();

                            if (colItems.Count > 0)
                            {
                                DeviceNodeCollection nodeCollection = new DeviceNodeCollection();
                                nodeCollection.Name = collectionRoot.Name;

                                bool isDictionary;

                                // Only the first item decides the mode. If its name contains ": ",
                                // every item is split into a key and a value. Items without ": "
                                // are then skipped, and a repeated key keeps its first value.
                                // Otherwise each trimmed name becomes a plain list entry.
                                if (colItems[0].Name.Contains(": "))
                                {
                                    isDictionary = true;
                                    // NumericStringComparer orders the keys of the sorted
                                    // dictionary; the same comparer is used when collections are
                                    // read back in GetNode.
                                    nodeCollection.NodeDictionary = new SortedDictionary<string, string>(new NumericStringComparer());
                                }
                                else
                                {
                                    isDictionary = false;
                                    nodeCollection.NodeCollection = new List<string>();
                                }

                                // Adding items ... 
                                foreach (var collectionItem in colItems)
                                {
                                    if (isDictionary)
                                    {
                                        string[] split = Regex.Split(collectionItem.Name, ": ");

                                        if (!nodeCollection.NodeDictionary.ContainsKey(split[0].Trim()) && split.Length > 1)
                                        {
                                            // For season-named nodes the key has dots and colons
                                            // removed and then loses one leading zero. For
                                            // example, "06:30: Start" splits into "06:30" and
                                            // "Start", and the key becomes "0630" and then "630".
                                            // "summer" is matched with case kept, while "sommer"
                                            // and "winter" are also matched lowercased.
                                            if (node.Name.Contains("summer") || node.Name.Contains("winter") || node.Name.ToLower().Contains("sommer") || node.Name.ToLower().Contains("winter"))
                                            {
                                                if (split[0].Contains(".") || split[0].Contains(":"))
                                                {
                                                    split[0] = split[0].Replace(".", "").Replace(":", "");

                                                    if (split[0].Length > 1 && split[0][0] == '0')
                                                    {
                                                        split[0] = split[0].Remove(0, 1);
                                                    }
                                                }
                                            }

                                            nodeCollection.NodeDictionary.Add(split[0].Trim(), split[1].Trim());
                                        }
                                    }
                                    else
                                    {
                                        nodeCollection.NodeCollection.Add(collectionItem.Name.Trim());
                                    }
                                }

                                node.NodeCollection = nodeCollection;
                            }
                        }
                    }

                    AssignDataType(item, node);
                }

                // For RCM311, DisplayFormat 19 forces DATAPOINT/T_FLOAT. Nodes whose names start
                // with P3000 or P3001 are left out of the flat list, so they cannot become roots
                // or be found as children. GetChildNodes repeats the name filter for children.
                if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                {
                    if (node.DisplayFormat == 19)
                    {
                        node.ParamType = ParamTypeEnum.T_FLOAT;
                        node.Command = CommandTypeEnum.DATAPOINT;
                    }

                    if (!node.Name.StartsWith("P3000", StringComparison.Ordinal) && !node.Name.StartsWith("P3001", StringComparison.Ordinal))
                    {
                        nodes.Add(node);
                    }
                }
                else
                {
                    nodes.Add(node);
                }
            }

            // Roots are the nodes whose ParentId is the literal text "NULL". A null ParentId does
            // not count as a root here.
            var rootNodes = nodes.Where(l => l.ParentId == "NULL").ToList();

            foreach (DeviceNode _node in rootNodes)
            {
                SOLDERIA.Helpers.XMLHelper.GetChildNodes(_node, nodes);
            }

            return rootNodes;
        }

        /// <summary>
        /// Creates a node whose Id is the row's Adress, so rows link to each other through Adress
        /// and ParentAdress. Param0, ParentAdress and DataPointRefName are copied only when
        /// present. Unit, range, DisplayFormat and ValueLocation come from AssignParameters only
        /// when the row has a DataPoint.
        /// </summary>
        private static DeviceNode GetDeviceNodeFromModel(TreeNodeModel data)
        {
            var node = new DeviceNode(data.Adress);

            node.Name = data.Name;

            if (data.Param0 != null)
            {
                node.NodeAttribute = ParseNodeAttribute(data.Param0);
            }

            if (data.ParentAdress != null)
            {
                node.ParentId = data.ParentAdress;
            }

            if (!string.IsNullOrEmpty(data.DataPointRefName))
                node.DataPointRefName = data.DataPointRefName;

            if (data.DataPoint != null)
            {
                AssignParameters(data, node);
            }

            return node;
        }

        /// <summary>
        /// Unit and ValueLocation are indexes into the Units and Locations tables, and an index out
        /// of range throws IndexOutOfRangeException. MinValue and MaxValue must not be null,
        /// because they are trimmed.
        /// </summary>
        private static void AssignParameters(TreeNodeModel data, DeviceNode node)
        {
            node.Unit = SOLDERIA.Helpers.XMLHelper.Units[data.DataPoint.Unit];
            node.ParamMinValue = data.DataPoint.MinValue.Trim();
            node.ParamMaxValue = data.DataPoint.MaxValue.Trim();
            node.DisplayFormat = data.DataPoint.DisplayFormat;
            node.ValueLocation = Locations[data.DataPoint.ValueLocation];
        }

        /// <summary>
        /// Sets Command and ParamType from DataPoint.DataType. For type 0, Param0 "&amp;H2" with a
        /// collection gives T_STRING, a collection alone gives T_LIST, and no collection gives
        /// T_INT. Unlike BuildNode, type 19 maps to T_FLOAT here. Unlisted types become ROOT, and
        /// Command is left as it was.
        /// </summary>
        private static void AssignDataType(TreeNodeModel data, DeviceNode node)
        {
            if (data.DataPoint.DataType == 0)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                if (data.Param0 == "&H2" && !string.IsNullOrEmpty(data.DataPoint.CollectionRefName))
                {
                    node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_STRING;
                }
                else if (!string.IsNullOrEmpty(data.DataPoint.CollectionRefName))
                {
                    node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_LIST;
                }
                else if (string.IsNullOrEmpty(data.DataPoint.CollectionRefName))
                {
                    node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_INT;
                }
            }
            else if (data.DataPoint.DataType == 2 || data.DataPoint.DataType == 3 || data.DataPoint.DataType == 5 || data.DataPoint.DataType == 6 || data.DataPoint.DataType == 7 || data.DataPoint.DataType == 14 || data.DataPoint.DataType == 13)
            {
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_INT;
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
            }
            else if (data.DataPoint.DataType == 1 || data.DataPoint.DataType == 4 || data.DataPoint.DataType == 18 || data.DataPoint.DataType == 10 || data.DataPoint.DataType == 19)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_FLOAT;
            }
            else if (data.DataPoint.DataType == 3 || data.DataPoint.DataType == 20 || data.DataPoint.DataType == 21 || data.DataPoint.DataType == 22)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DOMAIN_STR;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.T_STRING;
            }
            else if (data.DataPoint.DataType == 11 || data.DataPoint.DataType == 12 || data.DataPoint.DataType == 15 || data.DataPoint.DataType == 17 || data.DataPoint.DataType == 23 || data.DataPoint.DataType == 24)
            {
                node.Command = SOLDERIA.Enums.CommandTypeEnum.DATAPOINT;
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.TIMESTAMP;
            }
            else
            {
                node.ParamType = SOLDERIA.Enums.ParamTypeEnum.ROOT;
            }
        }

        /// <summary>
        /// Turns a Param0 such as "&amp;H2" into an enum member name. The "&amp;" is removed, and a
        /// two-character result gets a "0" inserted after the first character: "&amp;H2" becomes
        /// "H2" and then "H02", while "&amp;H12" becomes "H12". Enum.Parse throws when no member
        /// has that name.
        /// </summary>
        private static DataPointAttributeEnum ParseNodeAttribute(string param0)
        {
            param0 = param0.Replace("&", "");

            if (param0.Length == 2)
            {
                param0 = param0.Insert(1, "0");
            }

            return (DataPointAttributeEnum)Enum.Parse(typeof(DataPointAttributeEnum), param0);
        }

        /// <summary>
        /// Converts imported rows straight to an XML string. Unlike BuildDeviceTree, it takes OId
        /// from the translations, splits collection items on ":" rather than ": ", and applies
        /// neither the season key rewrite nor the RCM311 rules. It overwrites the project and COM
        /// port held by ApplicationManager.Instance before calling BuildXML, so any project loaded
        /// there is replaced.
        /// </summary>
        public static string BuildDeviceXMLFromImportedData(List<TreeNodeModel> importedData, Dictionary<string, string> dataPointTranslations)
        {
            List<DeviceNode> nodes = new List<DeviceNode>();

            foreach (var data in importedData)
            {
                var node = new DeviceNode(data.Adress);

                node.Name = data.Name;

                if (data.Param0 != null)
                {
                    node.NodeAttribute = ParseNodeAttribute(data.Param0);
                }

                if (data.DataPointRefName != null)
                {
                    // Exact-key lookup. When it misses, the node gets Command NONE and a null OId,
                    // but AssignDataType below can still set Command again for nodes that have a
                    // DataPoint.
                    var pair = dataPointTranslations.Where(l => l.Key == data.DataPointRefName).FirstOrDefault();

                    if (pair.Key == null || pair.Value == null)
                    {
                        node.Command = SOLDERIA.Enums.CommandTypeEnum.NONE;
                    }

                    node.OId = pair.Value;
                }

                if (data.ParentAdress != null)
                {
                    node.ParentId = data.ParentAdress;
                }

                if (data.DataPoint != null)
                {
                    AssignParameters(data, node);

                    if (!string.IsNullOrEmpty(data.DataPoint.CollectionRefName))
                    {
                        // Collection should be added from root node

                        node.CollectionRefName = data.DataPoint.CollectionRefName.Trim();
                        var collectionRoot = importedData.Where(l => l.Name.Trim() == node.CollectionRefName && l.ParentAdress == null).FirstOrDefault();

                        if (collectionRoot != null)
                        {
                            var colItems = importedData.Where(l => l.ParentAdress != null && l.ParentAdress.Trim() == collectionRoot.Adress.Trim()).ToList();

                            if (colItems.Count > 0)
                            {
                                DeviceNodeCollection nodeCollection = new DeviceNodeCollection();
                                nodeCollection.Name = collectionRoot.Name;

                                bool isDictionary;

                                // The first item decides dictionary mode here as well. Each item
                                // is split at every ":", so "a:b:c" gives key "a" and value "b",
                                // and the rest is dropped.
                                if (colItems[0].Name.Contains(":"))
                                {
                                    isDictionary = true;
                                    nodeCollection.NodeDictionary = new SortedDictionary<string, string>(new NumericStringComparer());
                                }
                                else
                                {
                                    isDictionary = false;
                                    nodeCollection.NodeCollection = new List<string>();
                                }

                                // Adding items ... 
                                foreach (var collectionItem in colItems)
                                {
                                    if (isDictionary)
                                    {
                                        string[] split = Regex.Split(collectionItem.Name, ":");

                                        if (!nodeCollection.NodeDictionary.ContainsKey(split[0].Trim()) && split.Length > 1)
                                        {
                                            nodeCollection.NodeDictionary.Add(split[0].Trim(), split[1].Trim());
                                        }
                                    }
                                    else
                                    {
                                        nodeCollection.NodeCollection.Add(collectionItem.Name.Trim());
                                    }
                                }

                                node.NodeCollection = nodeCollection;
                            }
                        }
                    }
                    AssignDataType(data, node);
                }

                nodes.Add(node);
            }

            var rootNodes = nodes.Where(l => l.ParentId == "NULL").ToList();

            foreach (DeviceNode _node in rootNodes)
            {
                SOLDERIA.Helpers.XMLHelper.GetChildNodes(_node, nodes);
            }

            // Only the first root whose name contains this text is exported. If there is none,
            // DeviceParameters is empty.
            var rdo = rootNodes.Where(l => l.Name.Contains("RDO ECR400 V4.xx")).FirstOrDefault();

            ApplicationManager.Instance.Project = new SolderiaProject();
            ApplicationManager.Instance.Project.ProjectName = "TEST";
            ApplicationManager.Instance.Project.ProjectDescription = "TEST";
            ApplicationManager.Instance.ComPort = "com4";
            ApplicationManager.Instance.Project.DeviceParameters = rdo == null ? new List<DeviceNode>() : new List<DeviceNode>() { rdo };

            // BuildXML reads the project just set above and the current DeviceType. Its error text
            // is not passed on to the caller.
            var xml = BuildXML(out string error);

            return xml.ToString();
        }

        /// <summary>
        /// Reads only the Project header of a project XML string into a DeviceFile. Any exception
        /// returns null, such as malformed XML or a missing ProjectName or ProjectDesc attribute. A
        /// missing Project element does not throw, because each getter returns its default for a
        /// null element.
        /// </summary>
        public static DeviceFile GetDeviceFile(string xml)
        {
            DeviceFile result = new DeviceFile();

            try
            {
                XElement solderiaProject = XElement.Parse(xml);
                XElement project = solderiaProject.Element("Project");

                result.Name = GetProjectName(project);
                result.Description = GetProjectDescription(project);
                result.Language = GetProjectLanguage(project);   

                result.LastModemNumber = GetLastModemNumber(project);
                result.LastModemType = GetLastModemType(project);
                result.LastModemAPN = GetLastModemAPN(project);
                result.LastModemIpAddress = GetLastModemIpAddress(project);
                result.LastModemPort = GetLastModemPort(project);

                result.COMport = GetComPort(project);
                // The Device attribute text is turned into a device type by DeviceEnumHelper. A
                // missing attribute passes an empty string.
                result.DeviceType = DeviceEnumHelper.GetDeviceType(GetDeviceStr(project));
                result.SV = GetSV(project);
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// ProjectName is required: when the element exists but the attribute does not, the .Value
        /// access throws.
        /// </summary>
        public static string GetProjectName(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            return project.Attribute("ProjectName").Value;
        }

        /// <summary>
        /// ProjectDesc is required in the same way as ProjectName.
        /// </summary>
        public static string GetProjectDescription(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            return project.Attribute("ProjectDesc").Value;
        }

        /// <summary>
        /// Language is optional, so a missing element or attribute yields an empty string.
        /// </summary>
        public static string GetProjectLanguage(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("Language") != null)
            {
                return project.Attribute("Language").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the header of each path whose text contains ".edf" anywhere and ignores all other
        /// paths. A file whose header cannot be parsed is skipped. A file that cannot be opened
        /// makes StreamReader throw, which ends the whole call.
        /// </summary>
        public static List<DeviceFile> GetDeviceFileListFromPathArray(string[] filePaths)
        {
            List<DeviceFile> result = new List<DeviceFile>();

            if (filePaths == null || filePaths.Length == 0)
            {
                return result;
            }

            foreach (string path in filePaths)
            {
                if (path.Contains(".edf"))
                {
                    using (var sr = new StreamReader(path))
                    {
                        var file = GetDeviceFile(sr.ReadToEnd());

                        if (file == null)
                        {
                            continue;
                        }

                        file.FilePath = path;
                        result.Add(file);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses SV with any number style and the invariant culture, so "6.2" reads as 6.2 on
        /// every system culture. A missing attribute or a parse failure gives 0.
        /// </summary>
        private static double GetSV(XElement project)
        {
            if (project == null)
            {
                return 0;
            }

            if (project.Attribute("SV") != null)
            {
                double t;

                if (double.TryParse(project.Attribute("SV").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out t))
                {
                    return t;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the raw Device attribute, or an empty string when it is missing.
        /// </summary>
        private static string GetDeviceStr(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("Device") != null)
            {
                return project.Attribute("Device").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the COM attribute, or an empty string when it is absent.
        /// </summary>
        private static string GetComPort(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("COM") != null)
            {
                return project.Attribute("COM").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the LastModemPort attribute, or an empty string when it is absent.
        /// </summary>
        private static string GetLastModemPort(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("LastModemPort") != null)
            {
                return project.Attribute("LastModemPort").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the LastModemIpAddress attribute, or an empty string when it is absent.
        /// </summary>
        private static string GetLastModemIpAddress(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("LastModemIpAddress") != null)
            {
                return project.Attribute("LastModemIpAddress").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the LastModemAPN attribute, or an empty string when it is absent.
        /// </summary>
        private static string GetLastModemAPN(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("LastModemAPN") != null)
            {
                return project.Attribute("LastModemAPN").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Defaults to 1, not 0, when the element or attribute is missing or the text is not an
        /// integer.
        /// </summary>
        private static int GetLastModemType(XElement project)
        {
            if (project == null)
            {
                return 1;
            }

            int type;

            if (project.Attribute("LastModemType") != null && int.TryParse(project.Attribute("LastModemType").Value, out type))
            {
                return type;
            }

            return 1;
        }

        /// <summary>
        /// Returns the LastModemNumber attribute, or an empty string when it is absent.
        /// </summary>
        private static string GetLastModemNumber(XElement project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.Attribute("LastModemNumber") != null)
            {
                return project.Attribute("LastModemNumber").Value;
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Builds the whole project document from ApplicationManager.Instance: a Project header
        /// element, then a DeviceParams element holding every node of the current DeviceParameters
        /// as one flat sequence. An empty project name adds a line to error, but the XML is still
        /// built and returned. messages and devEditorMode are passed through to each node's
        /// serialization.
        /// </summary>
        public static XElement BuildXML(out string error, Converters.EmptyConvertMessage messages = null, bool devEditorMode = false)
        {
            error = "";
            
            if (string.IsNullOrEmpty(ApplicationManager.Instance.Project.ProjectName))
            {
                error += "Project name can not be empty." + Environment.NewLine;
            }

            XElement root = new XElement("ROOT");

            XElement project = new XElement("Project");
            project.SetAttributeValue("ProjectName", ApplicationManager.Instance.Project.ProjectName);
            project.SetAttributeValue("ProjectDesc", ApplicationManager.Instance.Project.ProjectDescription);
            project.SetAttributeValue("Language", ApplicationManager.Instance.Project.Language);

            // For RCM311 the project's own Device string is saved. For every other device the
            // DeviceType enum name is saved.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                project.SetAttributeValue("Device", ApplicationManager.Instance.Project.Device);
            }
            else
            {
                project.SetAttributeValue("Device", ApplicationManager.Instance.DeviceType.ToString());
            }
             
            project.SetAttributeValue("COM", ApplicationManager.Instance.ComPort == null ? "" : ApplicationManager.Instance.ComPort);
            project.SetAttributeValue("SV", ApplicationManager.Instance.SoftwareVersion);
            project.SetAttributeValue("LastModemNumber", ApplicationManager.Instance.LastModemNumber);
            project.SetAttributeValue("LastModemType", ApplicationManager.Instance.LastModemType);
            project.SetAttributeValue("LastModemAPN", ApplicationManager.Instance.LastModemAPN);
            project.SetAttributeValue("LastModemIpAddress", ApplicationManager.Instance.LastModemIpAddress);
            project.SetAttributeValue("LastModemPort", ApplicationManager.Instance.LastModemPort);
            root.Add(project);

            XElement deviceParams = new XElement("DeviceParams");

            TransMode type = TransMode.NoTranslation;

            // The translation mode follows substrings of the device type name, and each later
            // match overrides the one before. A name containing "ECR4" also contains "ECR", so it
            // ends as ForECR4xx. A name containing both "RDO" and "ECR" ends as ForECR or
            // ForECR4xx, never ForRDOAndECR.
            if (ApplicationManager.Instance.DeviceType.ToString().Contains("RDO"))
            {
                type = TransMode.ForRDO;
            }
            if (ApplicationManager.Instance.DeviceType.ToString().Contains("ECR"))
            {
                type = TransMode.ForECR;
            }

            if (ApplicationManager.Instance.DeviceType.ToString().Contains("ECR4"))
            {
                type = TransMode.ForECR4xx;
            }

            // The device tree is serialized inside the scope of a DotSeparator instance.
            using (new DotSeparator())
            {
                var devices = GetDeviceTree(ApplicationManager.Instance.Project.DeviceParameters, type, messages, devEditorMode);

                foreach (var device in devices)
                {
                    deviceParams.Add(device);
                }

                root.Add(deviceParams);
            }

            return root;
        }

        // Here get node translation from device to database ...
        public static List<XElement> GetDeviceTree(List<DeviceNode> nodes, TransMode translation = TransMode.NoTranslation, Converters.EmptyConvertMessage messages = null, bool devEditorMode = false)
        {
            List<XElement> result = new List<XElement>();

            foreach (var node in nodes)
            {
                var element = GetNodeAttributes(node, translation, messages, devEditorMode);

                result.Add(element);

                if (node.ChildNodes != null)
                {
                    result.AddRange(GetDeviceTree(new List<DeviceNode>(node.ChildNodes), translation, messages, devEditorMode));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets list of translated XElement mapped from specified node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="translation"></param>
        /// <returns></returns>
        public static List<XElement> GetDPTree(DeviceNode node, TransMode translation = TransMode.NoTranslation)
        {
            // Serializes with no conversion messages and with devEditorMode off, so the current
            // value is included.
            List<XElement> result = new List<XElement>();

            var element = GetNodeAttributes(node, translation);

            result.Add(element);

            if (node.ChildNodes != null)
            {
                result.AddRange(GetDeviceTree(new List<DeviceNode>(node.ChildNodes), translation));
            }

            return result;
        }

        /// <summary>
        /// Shared converter used to write each node's current value as text without its unit.
        /// </summary>
        private static Converters.DeviceNodeValueConverter converter = new SOLDERIA.Converters.DeviceNodeValueConverter();

        /// <summary>
        /// Writes one node as a DeviceParam element, first applying the translation selected by
        /// mode. Each translator takes the node by ref, so it may replace the node that the rest of
        /// this method writes. ForRDOAndECR applies the RDO translation and then the ECR one.
        /// GetNode reads back the same attribute names, including the spelling "OrginalId".
        /// </summary>
        private static XElement GetNodeAttributes(DeviceNode node, TransMode translation = TransMode.NoTranslation, Converters.EmptyConvertMessage messages = null, bool devEditorMode = false)
        {
            XElement element = new XElement("DeviceParam");

            if (translation == TransMode.ForRDO)
            {
                DPDataGrabber.TranslateRDONode(ref node);
            }
            if (translation == TransMode.ForECR)
            {
                DPDataGrabber.TranslateECRNode(ref node);
            }
            if (translation == TransMode.ForECR4xx)
            {
                DPDataGrabber.TranslateNewECRNode(ref node);
            }

            if (translation == TransMode.ForRDOAndECR)
            {
                DPDataGrabber.TranslateRDONode(ref node);
                DPDataGrabber.TranslateECRNode(ref node);
            }

            element.SetAttributeValue("Name", node.Name);
            element.SetAttributeValue("Command", node.Command);
            element.SetAttributeValue("Type", node.ParamType);

            // For Device Editor Mode do not save the current value 
            if (!devEditorMode)
            {
                element.SetAttributeValue("Value", converter.ConvertWithoutUnit(node, messages));
            }

            element.SetAttributeValue("MinValue", node.ParamMinValue);
            element.SetAttributeValue("MaxValue", node.ParamMaxValue);
            element.SetAttributeValue("OrginalId", node.OId);

            if (devEditorMode)
            {
                // In editor mode Unit is written only if the loaded element had one or the unit is
                // non-empty, so a parameter saved without a unit stays without one. Outside editor
                // mode Unit is always written.
                if (node.hadUnit || !string.IsNullOrEmpty(node.Unit))
                {
                    element.SetAttributeValue("Unit", node.Unit);
                }
            }
            else
            {
                element.SetAttributeValue("Unit", node.Unit);
            }

            element.SetAttributeValue("Id", node.Id);
            element.SetAttributeValue("ParentId", node.ParentId);
            element.SetAttributeValue("DictionarySource", node.DictionarySource);
            element.SetAttributeValue("NodeAttribute", node.NodeAttribute);
            element.SetAttributeValue("ValueLocation", node.ValueLocation);
            element.SetAttributeValue("DisplayFormat", node.DisplayFormat);

            // ApplicationId is omitted when it is 0 or less, and GetNode then leaves the node's
            // default value.
            if (node.ApplicationId > 0)
            {
                element.SetAttributeValue("ApplicationId", node.ApplicationId);
            }

            // A collection is written only for DisplayFormat 0. A non-null list makes it LIST,
            // with one Value per item. Otherwise it is DICTIONARY, written from NodeDictionary
            // with Key and Value pairs in the dictionary's sorted order.
            if (node.NodeCollection != null && node.DisplayFormat == 0)
            {
                XElement nodeCollection = new XElement("NodeCollection");
                nodeCollection.SetAttributeValue("Name", node.NodeCollection.Name);

                string type = "";

                if (node.NodeCollection.NodeCollection != null)
                {
                    type = "LIST";
                }
                else
                {
                    type = "DICTIONARY";
                }

                nodeCollection.SetAttributeValue("Type", type);

                if (node.NodeCollection.NodeCollection != null)
                {
                    foreach (var item in node.NodeCollection.NodeCollection)
                    {
                        XElement collectionItem = new XElement("NodeCollectionItem");
                        collectionItem.SetAttributeValue("Value", item);
                        nodeCollection.Add(collectionItem);
                    }
                }
                else
                {
                    foreach (var item in node.NodeCollection.NodeDictionary)
                    {
                        XElement collectionItem = new XElement("NodeCollectionItem");
                        collectionItem.SetAttributeValue("Key", item.Key);
                        collectionItem.SetAttributeValue("Value", item.Value);
                        nodeCollection.Add(collectionItem);
                    }
                }

                element.Add(nodeCollection);
            }

            return element;
        }

        /// <summary>
        /// Loads a saved project file as UTF-8, with the encoding taken from a byte order mark when
        /// there is one. It returns a new SolderiaProject holding the header and the rebuilt root
        /// nodes. isEditor controls whether H01 nodes are kept. A missing Project or DeviceParams
        /// element, or a missing required attribute, throws.
        /// </summary>
        public static SolderiaProject BuildProjectbyXML(string filename, bool isEditor)
        {
            string xml;

            using (StreamReader stream = new StreamReader(filename, Encoding.UTF8, true))
            {
                xml = stream.ReadToEnd();
                stream.Close();
            }

            XElement solderiaProject = XElement.Parse(xml);
            XElement project = solderiaProject.Element("Project");
            var result = GetProjectHeaderFromXelement(project);

            string device = "";

            if (project.Attribute("Device") != null)
            {
                device = project.Attribute("Device").Value;
                result.Device = device;
            }

            var deviceParameters = solderiaProject.Element("DeviceParams").Elements("DeviceParam");

            List<DeviceNode> nodes = new List<DeviceNode>();

            foreach (var node in deviceParameters)
            {
                // Nodes are filtered one at a time, before linking. A node rejected here is absent
                // from the list, so none of its children can find a parent and none of them appear
                // in the tree.
                var dNode = GetNode(node);

                if (CanBeAdded(dNode, device, isEditor))
                {
                    nodes.Add(dNode);
                }
            }

            var rootNodes = nodes.Where(l => l.ParentId == "NULL").ToList();

            foreach (var node in rootNodes)
            {
                SOLDERIA.Helpers.XMLHelper.GetChildNodes(node, nodes);
            }

            result.DeviceParameters = new List<DeviceNode>();
            result.DeviceParameters.AddRange(rootNodes);

            return result;
        }

        /// <summary>
        /// Turns one DeviceParam element back into a node. Name, Command, Type, Id, ParentId,
        /// NodeAttribute and ValueLocation are required; a missing one throws on .Value. The enum
        /// texts must match member names exactly or Enum.Parse throws. Unit, ApplicationId,
        /// OrginalId, MinValue, MaxValue, DisplayFormat, DictionarySource and NodeCollection are
        /// optional.
        /// </summary>
        private static DeviceNode GetNode(XElement node)
        {
            string name = node.Attribute("Name").Value;
            string command = node.Attribute("Command").Value;
            string paramType = node.Attribute("Type").Value;
            string unit = "";
            // hadUnit records that the element had a Unit attribute, even an empty one, so
            // editor-mode saving can write it back.
            bool hadUnit = false;

            try
            {
                if (node.Attribute("Unit") != null)
                {
                    unit = node.Attribute("Unit").Value;
                    hadUnit = true;
                }
            }
            catch
            {

            }

            string id = node.Attribute("Id").Value;
            string parentId = node.Attribute("ParentId").Value;
            string attribute = node.Attribute("NodeAttribute").Value;

            string value = string.Empty;
 
            var vLoc = node.Attribute("ValueLocation").Value;

            string appId = "";

            try
            {
                if (node.Attribute("ApplicationId") != null)
                {
                    appId = node.Attribute("ApplicationId").Value;
                }
            }
            catch 
            { 
             
            }

            // The stored Value is read only in offline mode or while preparing a load. Otherwise
            // ParamValue is not set from the file.
            if (ApplicationManager.Instance.IsOfflineMode || ApplicationManager.Instance.PrepareForLoad)
            {
                if (node.Attribute("Value") != null)
                {
                    value = node.Attribute("Value").Value;
                }
            }

            DeviceNode devNode = new DeviceNode(id);

            DataPointAttributeEnum attr = (DataPointAttributeEnum)Enum.Parse(typeof(DataPointAttributeEnum), attribute);

            // The name is localized, trailing whitespace is removed and any carriage returns are
            // removed.
            devNode.Name = LocalizationHelper.TranslateString(name).TrimEnd().Replace("\r", ""); // Cutting \r   
            devNode.ParentId = parentId;
            devNode.Command = (CommandTypeEnum)Enum.Parse(typeof(CommandTypeEnum), command);
            devNode.ParamType = (ParamTypeEnum)Enum.Parse(typeof(ParamTypeEnum), paramType);
            devNode.ValueLocation = (ValuesLocationEnum)Enum.Parse(typeof(ValuesLocationEnum), vLoc);
            devNode.NodeAttribute = attr;
            devNode.Unit = unit;
            devNode.hadUnit = hadUnit;

            // A non-empty ApplicationId that is not an integer makes Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(appId))
            {
                devNode.ApplicationId = Convert.ToInt32(appId);
            }

            if (!string.IsNullOrEmpty(value))
            {
                devNode.ParamValue = value;
            }

            if (node.Attribute("OrginalId") != null)
            {
                string id_ = node.Attribute("OrginalId").Value;
                devNode.OId = id_;
            }

            if (node.Attribute("MinValue") != null)
            {
                string min = node.Attribute("MinValue").Value;
                devNode.ParamMinValue = min;
            }

            if (node.Attribute("MaxValue") != null)
            {
                string max = node.Attribute("MaxValue").Value;
                devNode.ParamMaxValue = max;
            }

            int output = 0;

            // DisplayFormat is set only when it parses as an integer. Otherwise the node keeps its
            // default.
            if (node.Attribute("DisplayFormat") != null && int.TryParse(node.Attribute("DisplayFormat").Value, out output))
            {
                int df = Convert.ToInt32(node.Attribute("DisplayFormat").Value);

                devNode.DisplayFormat = df;
            }

            // Fill dictionaries ...

            if (node.Attribute("DictionarySource") != null)
            {
                string dicSourceType = node.Attribute("DictionarySource").Value;

                // DictionarySource holds a type name resolved with Type.GetType. The node's
                // dictionary lists that type's descriptions except "NULL". An unresolvable name
                // leaves DictionarySource null.
                Type t = Type.GetType(dicSourceType);
                devNode.DictionarySource = t;

                devNode.ParamDictionary = ParamControlHelper.GetDescriptions(Type.GetType(dicSourceType)).Where(x => x != "NULL");
            }

            var collection = node.Element("NodeCollection");

            if (collection != null)
            {
                devNode.NodeCollection = new DeviceNodeCollection();

                string type = collection.Attribute("Type").Value;
                string name_ = collection.Attribute("Name").Value;

                devNode.NodeCollection.Name = name_;

                var items = collection.Elements("NodeCollectionItem");

                // Any Type other than "LIST" is read as a dictionary. Dictionary keys are kept as
                // written, values are localized, and a repeated Key makes Add throw.
                if (type == "LIST")
                {
                    devNode.NodeCollection.NodeCollection = new List<string>();

                    foreach(XElement item in items)
                    {
                        devNode.NodeCollection.NodeCollection.Add(LocalizationHelper.TranslateString(item.Attribute("Value").Value).TrimEnd().Replace("\r", "")); // Cutting \r
                    }
                }
                else
                {
                    devNode.NodeCollection.NodeDictionary = new SortedDictionary<string, string>(new NumericStringComparer());

                    foreach (XElement item in items)
                    {
                        devNode.NodeCollection.NodeDictionary.Add(item.Attribute("Key").Value, LocalizationHelper.TranslateString(item.Attribute("Value").Value).TrimEnd().Replace("\r", "")); // Cutting \r 
                    }
                }
            }

            // In offline mode a stored value is passed through the converter, so ParamValue then
            // holds the converted display text rather than the raw saved value.
            if (ApplicationManager.Instance.IsOfflineMode && devNode.ParamValue != null && devNode.ParamValue.ToString().Length > 0)
            {
                devNode.ParamValue = conv.Convert(devNode, null, null, null);

                // Converted values whose number is 327 or 327.7 are shown as "NA", as the converter
                // shows them.
                string number = devNode.ParamValue.ToString().Split(' ')[0];
                if (number == "327" || number == "327.7" || number == "327,7")
                {
                    devNode.ParamValue = "NA";
                }
            }

            return devNode;
        }

        /// <summary>
        /// Separate converter instance used only when values are loaded in offline mode.
        /// </summary>
        private static Converters.DeviceNodeValueConverter conv = new SOLDERIA.Converters.DeviceNodeValueConverter();

        /// <summary>
        /// ProjectName and ProjectDesc are required. SV keeps only the text before the first '.'
        /// and parses it with the current culture, so "6.2" gives 6. A missing SV gives 6.0, while
        /// GetSV in the header reader gives 0.
        /// </summary>
        private static SolderiaProject GetProjectHeaderFromXelement(XElement project)
        {
            SolderiaProject result = new SolderiaProject();
            result.ProjectName = project.Attribute("ProjectName").Value;
            result.ProjectDescription = project.Attribute("ProjectDesc").Value;

            if (project.Attribute("Language") != null)
            {
                result.Language = project.Attribute("Language").Value;
            }

            if (project.Attribute("SV") != null)
            {
                result.SV = double.Parse(project.Attribute("SV").Value.ToString().Split('.')[0]);
            }
            else
            {
                result.SV = 6.0;
            }

            return result;
        }

        // 0 = RAM; 1 = ROM; 2 = EEPROM; 3 = ERAM;
        private static ValuesLocationEnum[] Locations = new[] { ValuesLocationEnum.RAM, ValuesLocationEnum.ROM, ValuesLocationEnum.EEPROM, ValuesLocationEnum.ERAM, ValuesLocationEnum.RAM };

        /// <summary>
        /// Unit text indexed by DataPoint.Unit. Several indexes share the same text, and a Unit
        /// number past the end throws where the table is read.
        /// </summary>
        private static string[] Units = new[] { "", "°C", "K", "%", "DC", "s", "°C", "%", "rH", "rH", "", "°C", "%", "%rH", "min", "", "h", "K", "°C", "%", "rH", "K", "kW", "kWh", "m³/h", "kJ/I*K", "min", "l/h", "m²", "min/h", "", "‰", "days", "bar", "step", "step/h", "mA", "bar", "K", "l/min", "m³" };

        /// <summary>
        /// Determines whether node should be added to the tree of specified device
        /// </summary>
        /// <param name="dNode"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        private static bool CanBeAdded(DeviceNode dNode, string device, bool iseditor)
        {
            // H01 nodes are kept only in the editor. For an "RDO3x3" device, nodes whose OId
            // exactly equals one of the listed texts are also dropped; the match is on the exact
            // text, so "0260" would not match "260".
            if (dNode.NodeAttribute == DataPointAttributeEnum.H01 && !iseditor)
            {
                return false;
            }

            if (device == "RDO3x3")
            {
                string[] doesnotexists =
                {
                    "260",
                    "460",
                    "461",
                    "463",
                    "464",
                    "465",
                    "466",
                };

                foreach (var ds in doesnotexists)
                {
                    if (dNode.OId == ds)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Attaches to parent every node in allNodes whose ParentId equals parent.Id, then recurses
        /// into each one. The Id and ParentId links must form a tree, because a cycle would recurse
        /// without end. ChildNodes is replaced by a new collection only when children exist, so a
        /// leaf keeps whatever ChildNodes it had.
        /// </summary>
        private static void GetChildNodes(DeviceNode parent, List<DeviceNode> allNodes)
        {
            var childNodes = allNodes.Where(l => l.ParentId == parent.Id).ToList();

            if (childNodes.Count > 0)
            {
                parent.ChildNodes = new System.Collections.ObjectModel.ObservableCollection<DeviceNode>();

                foreach (var child in childNodes)
                {
                    // Each matching child gets its parent set and is recursed into before the
                    // RCM311 name filter is applied. A filtered P3000 or P3001 child therefore
                    // still builds its own subtree, but that subtree is not reachable from parent.
                    child.SetParent(parent);

                    if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                    {
                        if (!child.Name.StartsWith("P3000", StringComparison.Ordinal) && !child.Name.StartsWith("P3001", StringComparison.Ordinal))
                        {
                            parent.ChildNodes.Add(child);
                        }
                    }
                    else
                    {
                        parent.ChildNodes.Add(child);
                    }
                    GetChildNodes(child, allNodes);
                }
            }
        }
    }
}

/*
 * Writes a readable dump of a project's device parameter tree to the text file at
 * ExtSettings.stringPath. Grab writes a header and loads the project from Data.Clipboard.xmlPath.
 * It flattens the first device tree into the static printableList with a depth for each node and
 * marks the nodes that hold a value. It then writes one indented "name: value" line for each
 * visible node. The list is emptied at the end of Grab, so the next run starts fresh.
 */
using SOLDERIA.Converters;
using SOLDERIA.Data;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Visibility = System.Windows.Visibility;

namespace SOLDERIA.Helpers
{
    sealed class OfflineModeGrabber : IGrabber
    {
        #region fields

        /// <summary>
        /// Static and shared by all instances. preparePrintableNode appends to it, and Grab
        /// replaces it with an empty list when it finishes.
        /// </summary>
        private static List<PrintableDeviceNode> printableList = new List<PrintableDeviceNode>();

        private DeviceNode rootnode;
        #endregion

        #region Public methodes
        public void Grab(bool downloadAll = false)
        {
            using (StreamWriter sw = File.AppendText(ExtSettings.stringPath))
            {
                // The header holds the start time in the resource culture's format, then the user,
                // project and device names separated by tabs.
                sw.WriteLine(string.Format("                       {0}: ", Resources.Resources.StartTime) 
                    + DateTime.Now.ToString(Resources.Resources.Culture.DateTimeFormat));
                sw.WriteLine("\n\n"+ApplicationManager.Instance.CurrentUser.UserName +"\t"+ ApplicationManager.Instance.Project.ProjectName + 
                    "\t" + ApplicationManager.Instance.DeviceName + "\n\n");
            }

            // getting root node
            rootnode = GetRootPoint(Data.Clipboard.xmlPath);
            
            // preparing PrintableDeviceNode by listing up the models
            uint deep = 1;
            // The root has depth 1, so its line gets one leading tab and each level below adds one
            // more.
            preparePrintableNode(this.rootnode, deep);

            // calls the converter
            DeviceNodeValueConverter dvConverter = new DeviceNodeValueConverter();

            // reads all the datapoints
            GrabDataFromDataPoints(rootnode);


            // tab separated dump phase
            using (StreamWriter sw = File.AppendText(ExtSettings.stringPath)) {
                sw.WriteLine(Resources.Resources.Datapoints);
            }

            // Only visible nodes are written. The file is reopened for each one, so every line is
            // appended as soon as it is formatted.
            foreach (PrintableDeviceNode printableDeviceNode in printableList)
            {
                
                if (printableDeviceNode.isDisplayed)
                {
                    using (StreamWriter sw = File.AppendText(ExtSettings.stringPath))
                    {
                        
                        string temp = "" ;
                        // Value formatting runs only when devValue is set; a node without one
                        // prints an empty value.
                        if (printableDeviceNode.devValue != null)
                        {
                            try
                            {
                                
                                
                                // devValue is written into the node's ParamValue before
                                // converting, so the tree node keeps that value afterwards. Any
                                // exception in this block falls back to devValue.ToString().
                                printableDeviceNode.devNode.ParamValue = printableDeviceNode.devValue;
                                temp = dvConverter.Convert(printableDeviceNode.devNode, null, null, null).ToString();
                                
                                printableDeviceNode.devNode.ParamValue.GetType().ToString();
                                // For numeric parameter types holding a float whose text starts
                                // with a digit or a minus sign, the converter output is replaced
                                // by the raw number followed by the node's Unit.
                                if (printableDeviceNode.devNode.ParamType == ParamTypeEnum.T_INT || printableDeviceNode.devNode.ParamType == ParamTypeEnum.T_FLOAT)
                                {
                                    char c = printableDeviceNode.devNode.ParamValue.ToString()[0];
                                    if (printableDeviceNode.devNode.ParamValue.GetType() == typeof(float))
                                    {
                                        if (Char.IsDigit(c) || c == '-')
                                        {
                                            temp = printableDeviceNode.devNode.ParamValue.ToString() + " " + printableDeviceNode.devNode.Unit;
                                        }
                                    }

                                }

                            }
                            catch
                            {
                                temp = printableDeviceNode.devValue.ToString();

                            }
                            // "-" and any text containing 32767, in either decimal form, is
                            // printed as " NA ".
                            if (temp == "-" || temp.Contains("327,67") || temp.Contains("327.67") || temp.Contains("32767"))
                            {
                                temp = " NA ";
                            }

                            // An empty or whitespace converter result falls back to the raw value
                            // text.
                            if (string.IsNullOrWhiteSpace(temp))
                            {
                                
                                temp = printableDeviceNode.devValue.ToString();
                            }
                            // Timestamp lists print as day.month.year, with day and month padded
                            // to two digits, so 5 becomes "05". A result containing "00.00.2000"
                            // clears valueIsSet, and the line is then written only if the node has
                            // children.
                            if (printableDeviceNode.devValue is List<int> && printableDeviceNode.devNode.ParamType == ParamTypeEnum.TIMESTAMP)
                            {
                                var devValueList = printableDeviceNode.devValue as List<int>;

                                var day = devValueList[0].ToString();
                                if (day.Length == 1)
                                    day = '0' + day;

                                var month = devValueList[1].ToString();
                                if (month.Length == 1)
                                    month = '0' + month;

                                var year = devValueList[2].ToString();
                                temp = day + '.' + month + '.' + year;
                                if (temp.Contains("00.00.2000"))
                                {
                                    printableDeviceNode.valueIsSet = false;
                                }
                            }
                             else if (printableDeviceNode.devNode.ParamType == ParamTypeEnum.T_LIST)
                             {
                                 try
                                 {
                                    temp = printableDeviceNode.devValue + ": " + printableDeviceNode.devNode.NodeCollection.NodeDictionary[printableDeviceNode.devValue.ToString()];

                                 }
                                 catch
                                 {
                                 }
                             }
                        }

                        // A line is written only for a node with a value or with children, and
                        // never when the text contains "-9999".
                        if (printableDeviceNode.valueIsSet || printableDeviceNode.devNode.ChildNodes != null)
                        {
                            string nodeName = printableDeviceNode.devNode.Name;
                                if (!temp.Contains("-9999"))
                                {
                                    // Nodes whose OId contains "NULL" get a line break before the
                                    // name and stars around it.
                                    if (printableDeviceNode.devNode.OId.Contains("NULL"))
                                    {
                                        nodeName = "\n* " + nodeName + " *";
                                    }
                                    sw.WriteLine(new string('\t', (int)printableDeviceNode.deepNode) + nodeName + ": " + temp);
                                    // A value containing "*:" is followed by an extra blank line.
                                    if (temp.Contains("*:"))
                                    {
                                        sw.WriteLine();
                                    }
                                }
                        }  
 
                    }
                }
            }
            printableList = new List<PrintableDeviceNode>();
        }
        #endregion

        #region Private methodes
        
        /// <summary>
        /// listing up the datapoints in the device tree variable
        /// data will be set if the data comes from device
        /// </summary>
        /// <param name="grabbingNode"></param>
        private void GrabDataFromDataPoints(DeviceNode grabbingNode)
        {
            // Finds the node's entry in printableList by reference and sets valueIsSet when the
            // node's ParamValue is non-null, then walks all children recursively.
            PrintableDeviceNode printableNode = GetExtNode(grabbingNode);

            if (printableNode == null)
            {
                printableNode = new PrintableDeviceNode()
                {
                    devNode = grabbingNode,
                    valueIsSet = false
                };
            }

            if (grabbingNode.ParamValue != null)
            {
                    printableNode.valueIsSet = true;

            }

            if (grabbingNode.ChildNodes != null)
            {   
                foreach (DeviceNode node in grabbingNode.ChildNodes)
                {
                    GrabDataFromDataPoints(node);
                }
            }

           
        }

        /// <summary>
        /// reads the project device tree from xml file
        /// </summary>
        /// <param name="xmlpath"> path of xml file</param>
        /// <returns> the root point of the device tree </returns>
        public DeviceNode GetRootPoint(String xmlpath)
        {
            // Builds the project from the XML file without the flag set, and returns its first
            // device parameter tree.
            SolderiaProject project = XMLHelper.BuildProjectbyXML(xmlpath, false);
            return project.DeviceParameters[0];
        }
        /// <summary>
        /// for tab separated dump, there is a seperated list just for it
        /// so this methode gives the output as the PrintableDeviceNode
        /// </summary>
        /// <param name="devnode"> the device node from the device node list </param>
        /// <returns></returns>
        public static PrintableDeviceNode GetExtNode(DeviceNode devnode)
        {

            // Matches on the devNode reference and returns null when the node was never listed.
            return printableList.Find(x => x.devNode == devnode);


        }

        /// <summary>
        /// 1 grabbes all datapoints
        /// 2 prepearing PrintableDeviceNode objects from them
        /// 3 adding deep level as number of adding tabulators        
        /// </summary>                                                
        /// <param name="nodeToExt"> the device tree </param>
        /// <param name="deep"> the depth of root node 1</param>
        private void preparePrintableNode(DeviceNode nodeToExt, uint deep)
        {
            //adding myself
            PrintableDeviceNode printableNode = new PrintableDeviceNode()
            {
                deepNode = deep,
                isDisplayed = nodeToExt.IsVisible,
                devNode = nodeToExt,
                valueIsSet = false
            };
            // Adds a node before its children, so printableList keeps the order in which lines are
            // written: each parent first, then its children one level deeper.
            printableList.Add(printableNode);
           
            deep++;
            
            if(nodeToExt.ChildNodes != null)
            {
                foreach (DeviceNode node in nodeToExt.ChildNodes)
                {
                    preparePrintableNode(node, deep);
                }
            }
            
            deep--;
        
        }
        #endregion
    }
}

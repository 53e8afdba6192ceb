/*
 * Reads data point values from the device into a project's node tree, then appends them to a text
 * report or returns them for CSV export. Grab and GrabForCSV clear the static printableList and
 * flatten the tree into it with depths. They then run one full reading pass over the tree and
 * three retry passes. Grab finishes with SaveGrabbedData. GrabForSaveAsEdf instead works on a flat
 * node list until values stop arriving. The GetExtNodeByID lookups read the same static list and
 * build it from the clipboard XML when it is null, while the static Translate methods rewrite node
 * OIds for particular device families.
 */
namespace SOLDERIA.Helpers
{
    using DevCommands;
    using Communication;
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using Resources;
    using Models;
    using ViewModels;
    using Enums;
    using Converters;

    /// <summary>
    /// Reads data point values from the device into the node tree. printableList is static, so it
    /// is shared by all instances and is replaced or cleared by whichever grab runs last.
    /// </summary>
    public sealed class DPDataGrabber : IGrabber, IDisposable
    {
        #region Data members
        /// <summary>
        /// Root of the tree that printableList was last built from, either by this instance's Grab,
        /// GrabForCSV or GetList; GetExtNode compares nodes against that tree by reference.
        /// </summary>
        private DeviceNode rootnode;

        static List<PrintableDeviceNode> printableList = new List<PrintableDeviceNode>();

        /// <summary>
        /// Created with the device current when this instance is constructed; Run(node) performs
        /// one point read, and GrabDataFromDataPoints treats its result, cast to bool, as success.
        /// </summary>
        private DataPointGetter valGetter = new DataPointGetter(ApplicationManager.Instance.Device);

        /// <summary>
        /// Set from outside, for example by DataGrabber, while a grab runs; it is polled between
        /// nodes, so a read already started is allowed to finish.
        /// </summary>
        private bool cancelPending;

        private SOLDERIA.Converters.DeviceNodeValueConverter converter = new DeviceNodeValueConverter();

        /// <summary>
        /// Working set of GrabForSaveAsEdf; after each pass it is cut down to the nodes whose
        /// ParamValue is still null.
        /// </summary>
        List<DeviceNode> outputList;

        /// <summary>
        /// Set only by GrabForSaveAsEdf; SimpleGrabDataFromDataPoints reports progress against its
        /// Value, so it must have been assigned before that method runs.
        /// </summary>
        private int? pendingCount;

        /// <summary>
        /// Size of the flattened tree, used as the total in first-pass progress reports.
        /// </summary>
        private int printableListCounter = 0;
        /// <summary>
        /// Counts nodes visited in the first pass and is reset to 0 at the start of each grab.
        /// </summary>
        private int processed = 0;
        /// <summary>
        /// Scratch list filled by ProjectControlModel.GetNodeById; both GetExtNodeByID overloads
        /// clear it before each fallback search.
        /// </summary>
        List<DeviceNode> nodesById = new List<DeviceNode>();
        #endregion

        #region Event related stuff and handling

        /// <summary>
        /// Receives (position, total) during reading; the pair (0, 0) is sent at each node of a
        /// retry pass.
        /// </summary>
        public delegate void GetStatusHandler(int which, int HowMuch);

        /// <summary>
        /// Receives the parsed point id and application id of the node about to be read.
        /// </summary>
        public delegate void ActualGrabbedHandler(int dpid, int appid);

        public event GetStatusHandler GetStatusEvent;

        public event ActualGrabbedHandler GetActualEvent;
        #endregion

        public bool CancelPending
        {
            get
            {
                return this.cancelPending;
            }

            set
            {
                this.cancelPending = value;
            }
        }
        /// <summary>
        /// Flattens the tree depth-first into printableList, recording each node's depth starting
        /// at 1 for the root. On cancel the list is emptied, so later lookups find nothing.
        /// </summary>
        private void preparePrintableNode(DeviceNode nodeToExt, uint deep)
        {
            // Grab, GrabForCSV and Dispose set the list to null, so it is recreated here on
            // demand.
            if (printableList == null)
            {
                printableList = new List<PrintableDeviceNode>();
            }

            // Once cancelled, each node visited afterwards clears the list and returns, so the
            // parent loops finish with an empty list instead of a partial one.
            if (this.CancelPending)
            {
                printableList.Clear();
                return;
            }
            // valueIsSet starts false and only GrabDataFromDataPoints sets it after a successful
            // read; isDisplayed is a copy of IsVisible at this moment.
            PrintableDeviceNode printableNode = new PrintableDeviceNode
            {
                deepNode = deep,
                isDisplayed = nodeToExt.IsVisible,
                devNode = nodeToExt,
                valueIsSet = false
            };

            printableList.Add(printableNode);

            // Children get the parent depth plus one: root 1, its children 2, grandchildren 3;
            // SaveGrabbedData prints that many '=' characters as indentation.
            deep++;
            if (nodeToExt.ChildNodes != null)
            {
                foreach (DeviceNode e in nodeToExt.ChildNodes)
                {
                    this.preparePrintableNode(e, deep);
                }
            }

            deep--;
        }
        /// <summary>
        /// Reads every node whose value is unset or live, repeating up to 10 passes. It stops early
        /// once a pass no longer shrinks the set of nodes still missing a value. A cancel also
        /// restores IsGrabRunned and the timer interval.
        /// </summary>
        public void GrabForSaveAsEdf()
        {
            // Both exits below, the cancel return and the normal end, reset IsGrabRunned and the
            // timer interval.
            ApplicationManager.Instance.IsGrabRunned = true;

            if (ApplicationManager.Instance.IsModemConnected)
            {
                // With a modem the queue timeout is raised to one second and pending requests are
                // cleared. Otherwise it is capped at 100 ms for faster local passes.
                Timers.QueueTimeoutTimer.Interval = 1000;
                ApplicationManager.Instance.Device.man.ClearQueue(false);
            }
            else
            {
                if (Timers.QueueTimeoutTimer.Interval > 100)
                {
                    Timers.QueueTimeoutTimer.Interval = 100;
                }
            }

            //grab flat value
            outputList = GetFlatListDevice(ApplicationManager.Instance.Project.DeviceParameters[0]);
            // The total includes nodes with NULL or non-numeric OIds, which are walked over but
            // never read.
            pendingCount = outputList.Count;
            this.processed = 0;
            // Example: 50 missing values, then 20 after pass one, then 20 again after pass two, so
            // the loop stops after the second pass.
            for (int j = 0; j < 10; j++)
            {
                if (pendingCount == 0)
                {
                    break;
                }
                CommunicationManager.SendNext();
                int position = 0;
                foreach (DeviceNode node in outputList)
                {
                   
                    // Polled before each node; on cancel no later pass runs and the interval goes
                    // back to the application's TimeoutInterval.
                    if (this.CancelPending)
                    {
                        ApplicationManager.Instance.IsGrabRunned = false;
                        Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
                        return;
                    }
                    // Every node advances the position, skipped ones included, so progress reaches
                    // pendingCount at the end of a pass.
                    position++;
                    if (GetStatusEvent != null)
                    {
                        this.GetStatusEvent(position, pendingCount.Value);
                    }
                    int dpid = 0;
                    // OIds containing NULL mark section headers that have no point to read.
                    if (!node.OId.Contains("NULL"))
                    {
                        
                        // Live values are read again in every pass even when already set;
                        // ParamUnset also treats 0 or false as unset.
                        bool needsValue = ParamUnset(node.ParamValue) || node.IsLiveValue;
                        if (needsValue)
                        {
                            // TryParse leaves dpid at 0 for a non-numeric id, which makes the node
                            // be skipped.
                            int.TryParse(node.OId, out dpid);
                            if (dpid > 0)
                            {
                                // The result of Run is ignored here; success is judged after the
                                // pass by whether ParamValue is still null.
                                this.valGetter.Run(node);
                            }

                        }
                    }
                }

                // Keeps only nodes still without a value for the next pass.
                this.outputList = (from a in this.outputList where a.ParamValue == null && a.OId != "NULL" select a).ToList();
                int previousCount = pendingCount.Value;
                pendingCount = outputList.Count;
                // Ends the loop when a pass got no new values.
                if (previousCount == pendingCount) break;
            }

            ApplicationManager.Instance.IsGrabRunned = false;
            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
        }

        private static DeviceNode SetValue(object data, DeviceNode node, List<DeviceNode> nodes, int applicationId = 0)
        {
                foreach (var c in nodes)
                {
                    node = c;
                    if (!(bool)data)
                    {
                        if (applicationId < 1 || applicationId > 24 ||
                    (
                    ApplicationManager.Instance.DeviceType != DevicesEnum.RDO3x3
                    && ApplicationManager.Instance.DeviceType != DevicesEnum.RDO3x4))
                        {
                            if (node.ParamValue != null)
                            {
                                string.IsNullOrEmpty(node.ParamValue.ToString());
                            }
                        }
                    }
                }

            return node;
        }
        
        /// <summary>
        ///  Real grabbing from device to memory
        /// </summary>
        public void Grab(bool downloadAll = false)
        {
            // Returns before touching the static list, so a cancel here leaves any earlier list in
            // place.
            if (this.CancelPending)
            {
                return;
            }


            this.processed = 0;
            // The first DeviceParameters entry is the tree that is read and reported.
            this.rootnode = ApplicationManager.Instance.Project.DeviceParameters[0];
            uint rootDepth = 1;
            if (this.CancelPending)
            {
                return;
            }

            // Cleared before rebuilding so that GetExtNode finds only nodes of the tree being read
            // now.
            if (printableList != null) printableList.Clear();
            this.preparePrintableNode(this.rootnode, rootDepth);
            printableListCounter = printableList.Count;
            if (this.CancelPending)
            {
                return;
            }
            // Without downloadAll no reads happen, and SaveGrabbedData reports whatever values the
            // nodes already hold.
            if (downloadAll)
            {
                // On the first pass ToGrab lets every real point through, and valueIsSet is false
                // on a freshly built list, so every point is read once.
                this.GrabDataFromDataPoints(this.rootnode, true);
                // Retry passes read only nodes that are still unset, as decided by ToGrab.
                for (int r = 0; r < 3; r++)
                {
                    this.GrabDataFromDataPoints(this.rootnode, false);
                }
            }

                
            // A cancel during reading does not return from Grab, so the report is still written
            // with the values gathered so far.
            this.SaveGrabbedData();
            // Dropping the list makes the next GetExtNodeByID call rebuild it from the clipboard
            // XML.
            printableList = null;

        }

        /// <summary>
        /// Grabs all data points and returns the collected nodes
        /// </summary>
        public List<PrintableDeviceNode> GrabForCSV()
        {
            // Returns null only when cancelled before reading starts; a cancel during reading
            // returns the partly filled list.
            if (this.CancelPending)
            {
                return null;
            }

            this.processed = 0;
            this.rootnode = ApplicationManager.Instance.Project.DeviceParameters[0];
            uint rootDepth = 1;
            if (this.CancelPending)
            {
                return null;
            }

            if (printableList != null) printableList.Clear();
            this.preparePrintableNode(this.rootnode, rootDepth);
            printableListCounter = printableList.Count;
            if (this.CancelPending)
            {
                return null;
            }
            this.GrabDataFromDataPoints(this.rootnode, true);
            for (int r = 0; r < 3; r++)
            {
                this.GrabDataFromDataPoints(this.rootnode, false);
            }

            // The caller keeps this list, and because the static field is then set to null, a
            // later grab builds a new list instead of clearing this one.
            List<PrintableDeviceNode> grabbed = printableList;
            printableList = null;
            return grabbed;
        }

        /// <summary>
        /// grab device preference and save in datagrabber memory
        /// </summary>
        private void SaveGrabbedData()
        {
            // A local converter is used here, and it formats the whole node; if Convert throws,
            // the raw devValue text is written instead.
            SOLDERIA.Converters.DeviceNodeValueConverter converter = new DeviceNodeValueConverter();
            // Appends to the same report file into which DataGrabber wrote the header.
            using (var w = File.AppendText(ExtSettings.stringPath))
            {
                w.WriteLine(SOLDERIA.Resources.Resources.Datapoints);
                foreach (PrintableDeviceNode e in printableList)
                {
                    // Because the list is flat, skipping a hidden node does not skip its children;
                    // each of them is checked on its own entry.
                    if (!e.devNode.IsVisible)
                    {
                        continue;
                    }

                    string s = string.Empty;

                    // When devValue is null the value text stays empty.
                    if (e.devValue != null)
                    {
                        try
                        {
                            object convertedValue = converter.Convert(e.devNode, null, null, null);
                            if (convertedValue != null)
                            {
                                s = convertedValue.ToString();
                            }
                        }
                        catch
                        {
                            s = e.devValue.ToString();
                        }

                        // Placeholder readings such as "-" or 32767, scaled or not, are printed as
                        // NA.
                        if (s == "-" || s.Contains("327,67") || s.Contains("327.67") || s.Contains("32767"))
                        {
                            s = " NA ";
                        }
                    }
                    // Nodes with no value, no ParamValue and no children are left out of the
                    // report.
                    if (e.valueIsSet || e.devNode.ParamValue != null || e.devNode.ChildNodes != null)
                    {
                        string nm = e.devNode.Name;
                        // Only this entry is dropped; children of a matched section still appear
                        // as their own entries.
                        if (dontprint(nm)) continue;
                        // Example: a header "Heating" at depth 2 makes nm "\n== * Heating *", so
                        // the written text is "== " on one line followed by "== * Heating *: ".
                        if (e.devNode.OId.Contains("NULL"))
                        {
                            nm = "\n" + new string('=', (int)e.deepNode) + " * " + nm + " *";
                        }

                        w.WriteLine(new string('=', (int)e.deepNode) + " " + nm + ": " + s);

                        // Values whose text contains "*:" are followed by a blank line.
                        if (s.Contains("*:"))
                        {
                            w.WriteLine();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sections matched by substring for the current model are omitted from the report, as they
        /// are either not applicable or read by the clock and holiday grabbers.
        /// </summary>
        bool dontprint(string nm)
        {
            // Rebuilt on each call; matches are substrings, so under RCM311 the entry "Time" omits
            // every name that contains "Time".
            List<string> nop = new List<string>();

            if (RDOHelper.IsRDO())
            {
                nop.Add("Time and date");
                nop.Add("Holidays");
                nop.Add("Time switch program, zone and DHW");
                nop.Add("Correction of the heating curve");
            }

            if (ApplicationManager.Instance.DeviceType == DevicesEnum.ECR3xx ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.ECR4xx ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.ECR4x2)
            {
                nop.Add("Time  clock zone");
                nop.Add("Holidays");
                nop.Add("DHW clock");
            }

            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
            {
                nop.Add("Free time clock");
                nop.Add("Time");
                nop.Add("Datum");
                nop.Add("Year");
                nop.Add("Kanal 1 Schaltpunkte");
                nop.Add("Kanal 2 Schaltpunkte");
                nop.Add("Kanal 3 Schaltpunkte");
            }

            foreach (string cs in nop)
            {
                if (nm.Contains(cs))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result reflects only the last child: true when that child's name marks it as shown
        /// elsewhere.
        /// </summary>
        private bool HiddenChild(PrintableDeviceNode dn)
        {
            // With no child list the result is false; with an empty child list the loop never runs
            // and the result stays true.
            var ret = true;
            
            if (dn.devNode.ChildNodes == null)
            {
                ret = false;
            }
            else
            {
                foreach (DeviceNode c in dn.devNode.ChildNodes)
                {
                    if (c.Name.Contains("See menu") || c.Name.Contains("Only on controller"))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }

        #region Recursive point hunting
        /// <summary>
        /// call recursively everything with GetDevPoint()
        /// </summary>
        /// <param name="grabbingNode"></param>
        /// <param name="firsttime"></param>
        public void GrabDataFromDataPoints(DeviceNode grabbingNode, bool firsttime)
        {
            // Checked at every node before its children, so a cancel stops the remaining recursion
            // without any more reads.
            if (this.CancelPending)
            {
                return;
            }
            // The first pass reports (processed, printableListCounter); retry passes send (0, 0)
            // at every node.
            if (firsttime)
            {
                this.processed++;
                if (GetStatusEvent != null)
                    GetStatusEvent(processed, printableListCounter);
            }
            else if (GetStatusEvent != null)
            {
                GetStatusEvent(0, 0);
            }

                // noPoint also raises GetActualEvent for each readable point.
                if (!this.noPoint(grabbingNode))
                {
                    // A node that is not in printableList gets a throwaway wrapper, so its
                    // valueIsSet is not remembered between passes and it can be read again on a
                    // retry pass.
                    this.currentnode = GetExtNode(grabbingNode);
                    if (this.currentnode == null)
                    {
                        this.currentnode = new PrintableDeviceNode
                        {
                            devNode = grabbingNode,
                            valueIsSet = false
                        };
                    }
                    // The second argument is true on retry passes, which lets ToGrab skip nodes
                    // already holding a value.
                    bool b = ToGrab(currentnode, !firsttime);
                    if (b)
                    {
                        if (!this.currentnode.valueIsSet)
                        {
                            if (this.CancelPending)
                            {
                                return;
                            }
                            // Only a successful read sets valueIsSet; failed reads are attempted
                            // again on later passes.
                            var result = this.valGetter.Run(grabbingNode);
                            if ((bool)result)
                            {
                                this.currentnode.valueIsSet = true;
                                
                            }
                            
                        }
                    }
                }

            // Children are visited whether or not this node had a point.
            if (grabbingNode.ChildNodes != null)
            {
                foreach (DeviceNode c in grabbingNode.ChildNodes)
                {
                    this.GrabDataFromDataPoints(c, firsttime);
                }
            }
        }

        /// <summary>
        /// Nodes with an OId that is NULL or not a positive integer, and the root, carry no
        /// readable point. For real points GetActualEvent is raised as a side effect.
        /// </summary>
        private bool noPoint(DeviceNode grabbingNode)
        {
            if ((grabbingNode.ParamType == ParamTypeEnum.ROOT) ||
                grabbingNode.OId.Contains("NULL"))
            {
                return true;
            }

            int tmpoid = 0;
            // A non-numeric OId leaves tmpoid at 0, so the node counts as having no point.
            int.TryParse(grabbingNode.OId, out tmpoid);
            if (tmpoid <= 0)
            {
                return true;
            }

            if (GetActualEvent != null)
            {
                GetActualEvent(tmpoid, grabbingNode.ApplicationId);
            }
            return false;
        }



        /// <summary>
        /// get true if we already grabbed or we have value
        /// </summary>
        /// <param name="currentnode"></param>
        /// <param name="nextTime"></param>
        /// <returns></returns>
        bool ToGrab( PrintableDeviceNode currentnode, bool nextTime)
        {
            // Example: on a retry pass a node with valueIsSet false but ParamValue 0 returns false
            // and is not read again, unlike in GrabForSaveAsEdf, where ParamUnset counts 0 as
            // unset.
            if (nextTime)
            {
                if (currentnode.valueIsSet)
                {
                    return false;
                }
                if (currentnode.devNode.ParamValue != null)
                {
                    return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Walks the tree depth-first and reads each point that ParamUnset reports as empty,
        /// advancing processed once per node.
        /// </summary>
        public void SimpleGrabDataFromDataPoints(DeviceNode grabbingNode)
        {
            int counter = 0;
            this.processed++;
            if (this.GetStatusEvent != null)
            {
                this.GetStatusEvent(processed, pendingCount.Value);
            }

            int tmpoid = 0;

            if (!grabbingNode.OId.Contains("NULL") && ParamUnset(grabbingNode.ParamValue))
            {
                try
                {
                    // A parse failure is swallowed, so tmpoid stays 0 and the node is skipped.
                    tmpoid = int.Parse(grabbingNode.OId);
                }
                catch
                {
                }

                if (tmpoid > 0)
                {
                    this.valGetter.Run(grabbingNode);
                }
            }

            if (grabbingNode.ChildNodes != null)
            {
                foreach (DeviceNode c in grabbingNode.ChildNodes)
                {
                    this.SimpleGrabDataFromDataPoints(c);
                }
            }

            counter ++;
        }

        /// <summary>
        /// A value equal to its type's default, such as 0 or false, counts as unset and is read
        /// again.
        /// </summary>
        private bool ParamUnset(object paramValue)
        {
            if (paramValue == null) return true;
            // GetDefaultValue is asked for the runtime type, so for example an int 0 or a bool
            // false counts as unset.
            if (Object.Equals(paramValue, (paramValue != null) ? PlatformHelper.GetDefaultValue(paramValue.GetType()) : null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared across the recursion of GrabDataFromDataPoints; each call sets it and finishes
        /// using it before recursing into children.
        /// </summary>
        private PrintableDeviceNode currentnode;
        #endregion
        /// <summary>
        /// Builds a separate project from the XML file and returns its first parameter tree; the
        /// application's current project is not changed.
        /// </summary>
        public DeviceNode GetRootPoint(string xmlpath)
        {
            Data.SolderiaProject project;
            project = XMLHelper.BuildProjectbyXML(xmlpath, false);

            return project.DeviceParameters[0];
        }

        /// <summary>
        /// Matches by reference, so the node must come from the same tree used to build
        /// printableList.
        /// </summary>
        public static PrintableDeviceNode GetExtNode(DeviceNode devnode)
        {
                // Returns the first entry whose node is this exact object, or null when none
                // matches.
                return printableList.Find(x => x.devNode == devnode);
        }

        public static List<DeviceNode> GetFlatListDevice(DeviceNode node)
        {
            // Pre-order: a root with children A (child B) and C gives root, A, B, C.
            List<DeviceNode> lista = new List<DeviceNode>();

            lista.Add(node);

            if (node.ChildNodes != null)
            {
                foreach (DeviceNode item in node.ChildNodes)
                {
                    lista.AddRange(GetFlatListDevice(item));
                }
            }

            return lista;
        }

        /// <summary>
        /// Looks up nodes by OId; if there is no direct match, it resolves the id through the
        /// project tree. A NULL id yields a single placeholder, and a non-numeric id returns null.
        /// </summary>
        public List<PrintableDeviceNode> GetExtNodeByID(string id)
        {
            GetList();
            int d;

            // The match on "NULL" ignores case; the placeholder has only StringToPrint set.
            if (string.Equals(id, "NULL", StringComparison.OrdinalIgnoreCase))
            {
                PrintableDeviceNode nd = new PrintableDeviceNode();
                nd.StringToPrint = SOLDERIA.Resources.Resources.noValuePrintable;
                return new List<PrintableDeviceNode> { nd };
            }

            if (int.TryParse(id, out d))
            {
                // The comparison is plain string equality, so "007" does not match "7".
                List<PrintableDeviceNode> found = printableList.FindAll(x => x.devNode.OId == id);
                if (found.Count == 0)
                {
                    nodesById.Clear();
                    // The fallback searches the application's project tree, and its result is
                    // matched by reference, so it finds something only when printableList was
                    // built from that same tree.
                    ViewModels.ProjectControlModel.GetNodeById(id, ApplicationManager.Instance.Project.DeviceParameters[0], ref nodesById, 0);
                    if (nodesById.Count > 0)
                    {
                        found = printableList.FindAll(x => x.devNode == nodesById[0]);
                    }
                }
                return found;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Lazily builds printableList from the clipboard XML when no grab has left one behind.
        /// </summary>
        private void GetList()
        {
            // An existing list is reused as is, whatever tree it came from.
            if (printableList == null)
            {
                printableList = new List<PrintableDeviceNode>();
                // rootnode now refers to the clipboard tree instead of the project tree.
                rootnode = GetRootPoint(Data.Clipboard.xmlPath);
                uint rootDepth = 1;
                this.preparePrintableNode(this.rootnode, rootDepth);
            }
        }

        /// <summary>
        /// Same as the single-argument overload, but also requires a matching application id.
        /// </summary>
        public List<PrintableDeviceNode> GetExtNodeByID(string id, int appID)
        {
            GetList();
            int d;

            if (string.Equals(id, "NULL", StringComparison.OrdinalIgnoreCase))
            {
                PrintableDeviceNode nd = new PrintableDeviceNode();
                nd.StringToPrint = SOLDERIA.Resources.Resources.noValuePrintable;
                return new List<PrintableDeviceNode> { nd };
            }

            if (int.TryParse(id, out d))
            {
                // Both the OId and the ApplicationId have to match.
                List<PrintableDeviceNode> found = printableList.FindAll(x => x.devNode.OId == id && x.devNode.ApplicationId == appID);
                if (found.Count == 0)
                {
                    nodesById.Clear();
                    // The application id is passed into the tree search as well.
                    ViewModels.ProjectControlModel.GetNodeById(id, ApplicationManager.Instance.Project.DeviceParameters[0], ref nodesById, appID);
                    if (nodesById.Count > 0)
                    {
                        found = printableList.FindAll(x => x.devNode == nodesById[0]);
                    }
                }
                return found;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// For ECR devices, four-digit points starting with 7 are mapped per application. Points
        /// starting with 8 are DHW points; the DHW index found is stored as application id index +
        /// 20.
        /// </summary>
        public static void TranslateECRNode(ref DeviceNode node)
        {
            if (ECRHelper.IsECR())
            {
                if (node.OId.Length == 4 && node.OId[0] == '7')
                {
                    // The application id is passed as text.
                    node.OId = ECRHelper.TranslateECRPoint(node.OId, node.ApplicationId.ToString());
                }

                // Runs on the OId as the step above left it.
                if (node.OId.Length == 4 && node.OId[0] == '8')
                {
                    int dhwIndex = 0;
                    // The second character is passed as the index; for "8123" that is "1".
                    node.OId = RDOHelper.TranslateDhwPoint(node.OId, node.OId[1].ToString(), out dhwIndex);
                    // Example: dhwIndex 2 gives ApplicationId 22, which falls in the 21-24 DHW
                    // range used by TranslateRDONode.
                    if (dhwIndex > 0) node.ApplicationId = dhwIndex + 20;
                }
            }
        }
        /// <summary>
        /// As TranslateECRNode, and additionally maps four-digit points starting with 9 as boiler
        /// points.
        /// </summary>
        public static void TranslateNewECRNode(ref DeviceNode node)
        {
            if (ECRHelper.IsECR())
            {
                if (node.OId.Length == 4 && node.OId[0] == '7')
                {
                    node.OId = ECRHelper.TranslateECRPoint(node.OId, node.ApplicationId.ToString());
                }

                if (node.OId.Length == 4 && node.OId[0] == '8')
                {
                    int dhwIndex =0;
                    node.OId = RDOHelper.TranslateDhwPoint(node.OId, node.OId[1].ToString(),out dhwIndex);
                    if(dhwIndex > 0)node.ApplicationId = dhwIndex + 20;
                }

                // Applied to the OId after the two translations above; the second digit is passed
                // as the boiler index.
                if (node.OId.Length == 4 && node.OId[0] == '9')
                {
                    node.OId = RDOHelper.TranslateBoilerPoint(node.OId, node.OId[1].ToString());
                }
            }
        }

        /// <summary>
        /// True for four-digit OIds whose first digit is 1 to 7. A non-digit first character makes
        /// int.Parse throw.
        /// </summary>
        public static bool CheckForRdoFastTranslation(string oid)
        {
            // NULL ids return false before any parsing.
            if (oid.Contains("NULL")) return false;
            if (oid.Length == 4)
            {
                // Examples: "3101" gives 3 and returns true; "8123" and "0123" return false.
                int firstDigit = int.Parse(oid[0].ToString());
                if (firstDigit > 0 && firstDigit < 8)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For RDO models: fast-translatable ids lose their first digit, and error memory ids below
        /// 200 are shifted by 150. Two-digit ids for applications 1-7 are zero-padded to three
        /// digits. Applications 11-14 map to boilers 1-4 and 21-24 to DHW 1-4.
        /// </summary>
        public static void TranslateRDONode(ref DeviceNode node)
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x3 ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.RDO3x4 ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                if (CheckForRdoFastTranslation(node.OId))
                {
                    if (node.OId.Contains("NULL")) return;
                    // Example: "3101" becomes "101"; the return skips every later rule.
                    node.OId = node.OId.Remove(0, 1);
                    return;
                }

                // The name match ignores case; Convert.ToInt32 throws on a non-numeric OId.
                if (node.Name.ToLower().Contains("error memory"))
                {
                    if (node.OId.Contains("NULL")) return;
                    if (Convert.ToInt32(node.OId) < 200)
                    {
                        // Example: "45" becomes "195", while "250" is left unchanged.
                        node.OId = ((Convert.ToInt32(node.OId) + 150)).ToString();
                    }
                }

                // Example: application 3 with OId "45" becomes "045".
                if (node.ApplicationId >= 1 && node.ApplicationId <= 7)
                {
                    if (node.OId.Length == 2)
                    {
                        node.OId = "0" + node.OId;
                    }
                }
                if (node.ApplicationId >= 11 && node.ApplicationId <= 14)
                {
                    string app = "1";
                    switch (node.ApplicationId)
                    {
                        case 11:
                            app = "1";
                            break;
                        case 12:
                            app = "2";
                            break;
                        case 13:
                            app = "3";
                            break;
                        case 14:
                            app = "4";
                            break;
                    }
                    // Application ids 11-14 give boiler indexes "1" to "4".
                    node.OId = RDOHelper.TranslateBoilerPoint(node.OId, app);
                }
                if (node.ApplicationId >= 21 && node.ApplicationId <= 24)
                {
                    string app = "1";
                    switch (node.ApplicationId)
                    {
                        case 21:
                            app = "1";
                            break;
                        case 22:
                            app = "2";
                            break;
                        case 23:
                            app = "3";
                            break;
                        case 24:
                            app = "4";
                            break;
                    }
                    // The DHW index output is discarded here, so ApplicationId keeps its value.
                    int a; node.OId = RDOHelper.TranslateDhwPoint(node.OId, app, out a);
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only clears the shared static list, which also drops the list for every other instance.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // With disposing false only the flag is set.
                if (disposing)
                {
                    printableList = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Calls after the first leave the static list untouched, because disposedValue is
            // already true.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

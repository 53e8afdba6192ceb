/*
 * Runs one of two jobs on a BackgroundWorker behind a progress window. With save set, it flattens
 * the device tree of a project file (or of the open project) and uploads it through a
 * BlockDataUploader. Otherwise it drives a DPDataGrabber that reads values for saving. Both jobs
 * report (current, total) through Points_GetStatusEvent1, which feeds the progress bar and a
 * counter text. While the window is open, Device_PrepairedDataEvent writes each incoming device
 * value into the matching project nodes, converting it by parameter type. The worker starts only
 * after the content renders, so filePath must be set before the window is shown; completion,
 * Cancel, a modem disconnect and closing all reset the shared ApplicationManager flags.
 */
namespace SOLDERIA.Windows
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;

    using SOLDERIA.Communication;
    using SOLDERIA.Data;
    using SOLDERIA.Devices;
    using SOLDERIA.Enums;
    using SOLDERIA.Helpers;
    using SOLDERIA.ViewModels;
    using SOLDERIA.Models;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    ///     Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow
    {
        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProgressBarWindow" /> class.
        /// </summary>
        /// <param name="withSave">if set to <c>true</c> [with save].</param>
        public ProgressBarWindow(bool withSave = false)
        {
            
            this.InitializeComponent();
            // Marks a special window as open in shared application state; OnClosed sets it back to
            // false on every close.
            ApplicationManager.Instance.IsSpecialWindowOpened = true;
            // withSave chooses the job in worker_DoWork: true uploads node values, false runs the
            // grabber.
            this.save = withSave;

            // Removing before adding leaves exactly one subscription of this handler, and OnClosed
            // removes it again, so device values reach this window only while it is open.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= this.Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent +=
                this.Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.ModemDisconnected +=
                this.Device_ModemDisconnected;

            // Progress reporting and cancellation must be enabled before RunWorkerAsync in
            // OnContentRendered: BackgroundWorker throws from ReportProgress or CancelAsync when
            // the matching flag is false.
            this.worker.DoWork += this.worker_DoWork;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.WorkerReportsProgress = true;
            this.worker.ProgressChanged += this.worker_ProgressChanged;
            this.worker.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The is canceled
        /// </summary>
        public bool isCanceled;

        /// <summary>
        ///     The save
        /// </summary>
        private bool save;

        /// <summary>
        ///     The grabber
        /// </summary>
        private DPDataGrabber grabber;

        /// <summary>
        /// The worker
        /// </summary>
        public readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// The uploader
        /// </summary>
        private BlockDataUploader uploader;

        /// <summary>
        /// The file path
        /// </summary>
        public string filePath = string.Empty;

        /// <summary>
        /// The exceptedPoints
        /// </summary>
        private static readonly string[] exceptedPoints =
            {
                "2807",
                "2808",
                "2809",
                "2810",
                "2811",
                "2812",
                "2813",
                "677",
                "2801",
                "2802",
                "2803",
                "2804",
                "2805",
                "2806",
                "678",
                "2815",
                "2816",
                "2817",
                "2818",
                "2819",
                "2820",
                "2798",
                "2799",
                "1900",
                "3069",
                "693",
                "2039",
                "2040",
                "2041",
                "300"
            };

        public bool IsWrite = false;

        #endregion

        #region Methods

        /// <summary>
        ///     Handles the ModemDisconnected event of the Device control.
        /// </summary>
        private void Device_ModemDisconnected()
        {
            // Closing runs OnClosed, which cancels a still busy worker and clears the device
            // manager's queue.
            Close();
        }

        /// <summary>
        ///     Handles the DoWork event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset at the start of the run; btnCancel_Click and a run that ends with an error set
            // it to true for the caller.
            this.isCanceled = false;
            // Shared flag that marks point collection as running; worker_RunWorkerCompleted,
            // OnClosed and btnCancel_Click each set it back to false.
            ApplicationManager.Instance.DatapointCollectionRunned = true;
            if (this.save)
            {
                this.SaveDataFromFile();
            }
            else
            {
                this.LoadAndSaveToFile();
            }
        }

        /// <summary>
        ///     Loads the and save to file.
        /// </summary>
        private void LoadAndSaveToFile()
        {
            // A new grabber is made for the run and kept in a field, so that btnCancel_Click and
            // OnClosed can set its CancelPending from the UI thread while the grab runs.
            this.grabber = new DPDataGrabber();
            this.grabber.GetStatusEvent += this.Points_GetStatusEvent1;
            // The grab runs synchronously on the worker thread and reports its progress through
            // GetStatusEvent; the grabber is disposed as soon as it returns.
            this.grabber.GrabForSaveAsEdf();
            this.grabber.Dispose();
            // CancellationPending becomes true after CancelAsync from btnCancel_Click or OnClosed.
            if (this.worker.CancellationPending)
            {
                return;
            }

           
            this.isCanceled = false;

        }

        /// <summary>
        ///     Saves the data from file.
        /// </summary>
        private void SaveDataFromFile()
        {
            // PrepareForLoad stays raised while the node list is built and uploaded. If loading or
            // uploading throws, the exception leaves this method before the flag is lowered and
            // reaches worker_RunWorkerCompleted as e.Error.
            ApplicationManager.Instance.PrepareForLoad = true;
            // Returns null when the project has no device parameters; otherwise every node of the
            // first device tree, each parent before its children.
            var devices = this.GetValueAllocations();
            // A null or empty list skips the upload, so no uploader is created and Message stays
            // null.
            if (devices != null && devices.Any())
            {
                this.uploader = new BlockDataUploader(devices);
                // The same progress handler as the grab path, so the bar and the counter behave
                // the same for both jobs.
                this.uploader.GetStatusEvent += this.Points_GetStatusEvent1;
                // Wait() keeps the worker thread blocked until the upload finishes, so
                // RunWorkerCompleted only runs after it and after Done.
                Task.Run(() =>
                    {
                        ApplicationManager.Instance.IsWriteToDevice = true;
                        try
                        {
                            this.uploader.Upload();
                        }
                        finally
                        {
                            // The finally clears the write flag and ends the upload even when
                            // Upload throws; Device_PrepairedDataEvent reads this flag to decide
                            // whether ACK/NACK -1 replies are kept.
                            ApplicationManager.Instance.IsWriteToDevice = false;
                            this.uploader.Done();
                        }
                    }).Wait();
            }

            ApplicationManager.Instance.PrepareForLoad = false;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public StringBuilder Message
        {
            get
            {
                // Null until an upload has started, and always null on the grab path. After an
                // upload it is the uploader's SummaryBuilder, which worker_RunWorkerCompleted
                // shows when it is non-empty.
                return this.uploader != null ? this.uploader.SummaryBuilder : null;
            }
        }

        /// <summary>
        ///     Handles the GetStatusEvent event of the Points control.
        /// </summary>
        /// <param name="which">
        ///     The which.
        /// </param>
        /// <param name="HowMuch">
        ///     The how much.
        /// </param>
        private void Points_GetStatusEvent1(int which, int HowMuch)
        {
            // Multiplying by 1.0 makes the division floating point before the cast: which 37 and
            // HowMuch 150 give 0.2466 × 100 = 24.66, truncated to 24.
            var percent = (int)(1.0 * which / HowMuch * 100);
            // ReportProgress raises worker_ProgressChanged through the synchronization context
            // that RunWorkerAsync captured, so the bar is updated on the UI thread.
            this.worker.ReportProgress(percent);
            // The counter text goes through the dispatcher because this handler runs on the worker
            // thread or on the upload task's thread; BeginInvoke queues the update without
            // blocking that thread.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => this.textBlock.Text = ("" + which) + " / " + HowMuch));
            
        }

        /// <summary>
        /// Handles the PrepairedDataEvent event of the Device control.
        /// </summary>
        /// <param name="cType">Type of the c.</param>
        /// <param name="dataPointId">The data point identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="isDisplayed">if set to <c>true</c> [is displayed].</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="isACKorNACK">if set to <c>true</c> [is ACK or NACK].</param>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // Data point 5 is not stored in a node. Its payload goes to
            // DPValueHelper.SetExtSupport and handling stops, even while isRdoBlocked is set.
            if(dataPointId == 5)
            {
                DPValueHelper.SetExtSupport(data);
                return;
            }
            // While ProjectControlModel.isRdoBlocked is true, every other incoming value is
            // dropped.
            if(ProjectControlModel.isRdoBlocked == true)
            {
                return;
            }
            // Text that is exactly 327.67 becomes the integer 32767 before any type check. The
            // empty catch absorbs the exception from calling ToString on null data, which the next
            // check then drops.
            try
            {
                if(data.ToString().Trim() == "327.67")
                    data = 32767;
            }
            catch
            {
            }

            if (data == null)
            {
                return;
            }

            // On ECR devices a float below -100, such as -150f, is replaced by false. It then
            // takes the bool branch below, which looks up nodes but assigns no value.
            if (ECRHelper.IsECR() == true && data is float && (float)data < -100)
            {
                data = false;
            }

            // RCM projects handle ids above 3009 here. For 3101, 3201 and 3301 a positive float
            // becomes 1 and anything else 0, and processing then continues normally. Ids 3010 and
            // 3011 are resolved through the node dictionary and return early.
            if ((ProjectControlModel.IsRCM()) && (dataPointId > 3009))
            {
                if ((dataPointId == 3101) || (dataPointId == 3201) || (dataPointId == 3301))
                {
                    if ((float)data > 0)
                    {
                        data = 1;
                    }
                    else data = 0;
                }
                if ((dataPointId == 3010) || (dataPointId == 3011))
                {
                    // Both separators are stripped, and a two-digit result gets a trailing zero:
                    // 1.5 becomes "15", then "150"; 12.5 becomes "125" and is left as it is.
                    data = data.ToString().Replace(".", "").Replace(",", "");
                    if (data.ToString().Length == 2)
                    {
                        data = data.ToString() + "0";
                    }
                    var dictionaryNodes = new List<DeviceNode>();
                    // GetNodeById fills the list by ref from the first device tree; First() throws
                    // InvalidOperationException when no node has this id.
                    ProjectControlModel.GetNodeById(dataPointId.ToString(), ApplicationManager.Instance.Project.DeviceParameters[0], ref dictionaryNodes, applicationId);
                    var dictionaryNode = dictionaryNodes.First();
                    // The number is passed to ParamControlHelper.GetDictionaryIndex with the
                    // node's dictionary, and that result is stored in both ParamValue and
                    // EditValue.
                    data= ParamControlHelper.GetDictionaryIndex(dictionaryNode.NodeCollection.NodeDictionary, Convert.ToInt32(data));
                    dictionaryNode.ParamValue = data;
                    dictionaryNode.EditValue = data;
                    return;
                }
            }

            // Bool data only resolves the matching nodes. SetValue returns the last of them, and
            // the method returns without changing any node value.
            if (data is bool)
            {
                var val = data;
                DeviceNode lastNode = null;

                List<DeviceNode> matchingNodes = new List<DeviceNode>();

                // For RDO application ids 1 to 24, a two-digit data point id is searched with a
                // leading zero, so 42 is looked up as "042". Other ids are used as they are.
                if ((applicationId >= 1 && applicationId <= 24) && RDOHelper.IsRDO())
                {
                    if (dataPointId.ToString().Length == 2)
                    {
                        ProjectControlModel.GetNodeById("0" + dataPointId.ToString(),
                        ApplicationManager.Instance.Project.DeviceParameters[0], ref matchingNodes, applicationId);

                    }
                    else
                    {
                        ProjectControlModel.GetNodeById(dataPointId.ToString(),
                            ApplicationManager.Instance.Project.DeviceParameters[0], ref matchingNodes, applicationId);
                    }
                }
                else
                {
                    ProjectControlModel.GetNodeById(dataPointId.ToString(),
                        ApplicationManager.Instance.Project.DeviceParameters[0], ref matchingNodes, applicationId);

                }


                if (data != null)
                {
                    lastNode = SetValue(val, lastNode, matchingNodes, applicationId);
                }

                return;
            }

            if ((data == null) && !ApplicationManager.Instance.IsWriteToDevice)
            {
                return;
            }

            // An integer -1 flagged as ACK/NACK is dropped unless IsWriteToDevice is set. During
            // an upload it continues into the node update like any other value. Non-integer text
            // skips this check entirely.
            int i;
            if (int.TryParse(data.ToString(), out i))
            {
                if ((isACKorNACK) && (i == -1))
                {
                    if (!ApplicationManager.Instance.IsWriteToDevice)
                    {
                        
                        return;
                    }
                }
            }
            DeviceNode node = null;

            List<DeviceNode> nodes = new List<DeviceNode>();


            // Here the leading-zero lookup covers only RDO application ids 1 to 7, so id 42 with
            // application 10 is searched as "42", unlike in the bool branch.
            if ((applicationId >= 1 && applicationId <= 7) && RDOHelper.IsRDO())
            {
                if (dataPointId.ToString().Length == 2)
                {
                    ProjectControlModel.GetNodeById("0" + dataPointId.ToString(),
                        ApplicationManager.Instance.Project.DeviceParameters[0], ref nodes, applicationId);
                    
                }
                else
                {
                    ProjectControlModel.GetNodeById(dataPointId.ToString(),
                        ApplicationManager.Instance.Project.DeviceParameters[0], ref nodes, applicationId);
                }
            }
            else
            {
                ProjectControlModel.GetNodeById(dataPointId.ToString(),
                    ApplicationManager.Instance.Project.DeviceParameters[0], ref nodes, applicationId);
            }

            // Every node found for the id receives the value. Because data can be rewritten inside
            // the loop (GetStringInt on RCM311, 327.67 in T_INT), later nodes see the already
            // converted form. A null entry ends the handler and leaves the remaining nodes
            // untouched.
            foreach (var foundNode in nodes)
            {
                node = foundNode;
                if (node == null)
                    return;

                if (node.ParamType == ParamTypeEnum.T_LIST && node.NodeCollection != null)
                {
                    // On RCM311, list values for every id except 350, 351 and 389 pass through
                    // ProjectControlModel.GetStringInt before lookup.
                    if ((dataPointId != 351) && (dataPointId != 350) && (dataPointId != 389) && (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311))
                    {
                        data = ProjectControlModel.GetStringInt(data);
                    }

                    if (node.NodeCollection.NodeDictionary != null)
                    {
                        try
                        {
                            // On RCM311, a node whose name starts with P gets a missing value
                            // added with the same text as key and value, so the lookup below finds
                            // it.
                            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
                            {
                                if ((!node.NodeCollection.NodeDictionary.ContainsKey(data.ToString())) && node.Name.StartsWith("P", StringComparison.Ordinal))
                                {
                                    node.NodeCollection.NodeDictionary.Add(data.ToString(), data.ToString());
                                }
                            }
                            // The integer goes through GetDictionaryIndex. Any exception from the
                            // conversion or the lookup is swallowed by the empty catch and leaves
                            // this node's value unchanged.
                            node.ParamValue =
                                 ParamControlHelper.GetDictionaryIndex(node.NodeCollection.NodeDictionary, Convert.ToInt32(data));
                            node.EditValue = node.ParamValue;
                        }
                        catch { }
                    }

                    // Nodes with a nested list collection go through GetListIndex with the integer
                    // as text. If the node also has a dictionary, this result overwrites the one
                    // from above.
                    if (node.NodeCollection.NodeCollection != null)
                    {
                        
                            node.ParamValue =
                                ParamControlHelper.GetListIndex(node.NodeCollection.NodeCollection, Convert.ToInt32(data).ToString());
                            node.EditValue = node.ParamValue;
                       
                    }
                }
                else if (node.ParamType == ParamTypeEnum.T_STRING && node.NodeCollection != null)
                {
                    // String nodes backed by a collection work like the list case, but the
                    // nested-list path uses GetListValue instead of GetListIndex. With both a
                    // dictionary and a nested list present, the list result is the one kept.
                    if (node.NodeCollection.NodeDictionary != null)
                    {
                        node.ParamValue =
                            ParamControlHelper.GetDictionaryIndex(node.NodeCollection.NodeDictionary, Convert.ToInt32(data));
                        node.EditValue = node.ParamValue;
                    }

                    if (node.NodeCollection.NodeCollection != null)
                    {
                        node.ParamValue =
                            ParamControlHelper.GetListValue(
                                node.NodeCollection.NodeCollection,
                                Convert.ToInt32(data).ToString());
                        node.EditValue = node.ParamValue;
                    }
                }
                else if (node.ParamType == ParamTypeEnum.T_STRING)
                {
                    // A plain string parameter stores the value's text unchanged.
                    node.ParamValue = data.ToString();
                    node.EditValue = node.ParamValue;
                }
                else if (node.ParamType == ParamTypeEnum.T_INT)
                {
                        if (data != null)
                        {

                            if(data.ToString() == "327.67")
                                data = 32767;
                            
                            // Decimal text is truncated at its first separator, without rounding:
                            // "12.7" becomes "12", so 12, and "-3,9" becomes -3. TryParse below
                            // then fails on the original text, so the truncated value stays. Text
                            // with no separator, such as "32767", is stored through TryParse
                            // instead.
                            if (data.ToString().Contains((".")))
                            {
                                int j =
                                    Convert.ToInt32(
                                        data.ToString()
                                            .Remove(data.ToString().IndexOf(".", StringComparison.Ordinal)));
                                node.ParamValue = j;
                                node.EditValue = node.ParamValue;
                            }
                            else if (data.ToString().Contains((",")))
                            {
                                int j =
                                    Convert.ToInt32(
                                        data.ToString()
                                            .Remove(data.ToString().IndexOf(",", StringComparison.Ordinal)));
                                node.ParamValue = j;
                                node.EditValue = node.ParamValue;
                            }

                            if (int.TryParse(data.ToString(), out i))
                            {
                                node.ParamValue = Convert.ToInt32(data);
                                node.EditValue = node.ParamValue;
                            }
                        }
                        else
                            data = null;
                }
                else if (node.ParamType == ParamTypeEnum.T_FLOAT)
                {
                    double f;
                    // Parsing uses the current culture, and unparsable data leaves the node
                    // unchanged. Outside RDO the value is rounded to two decimals, 3.14159 to
                    // 3.14.
                    if (data != null && double.TryParse(data.ToString(), out f))
                    {
                        if (RDOHelper.IsRDO())
                        {
                            // On RDO the DisplayFormat selects the rounding: formats 10, 4, 18 and
                            // 19, and 0 with a name containing "Software release", keep two
                            // decimals; format 1 keeps one. Any other format goes through
                            // Convert.ToInt32, which rounds a double to the nearest integer with
                            // ties to even, so 2.6 gives 3 and 2.5 gives 2.
                            if (node.DisplayFormat == 10)
                                {
                                    node.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                                    node.EditValue = node.ParamValue;
                                }
                                else if (node.DisplayFormat == 1)
                                {
                                    node.ParamValue = Math.Round(Convert.ToDouble(data), 1);
                                    node.EditValue = node.ParamValue;
                                }
                                else if (node.DisplayFormat == 4 || node.DisplayFormat == 18)
                                {
                                    node.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                                    node.EditValue = node.ParamValue;
                                }
                            else if (node.DisplayFormat == 0 && node.Name.Contains("Software release"))
                            {
                                node.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                                node.EditValue = node.ParamValue;
                            }
                            else if (node.DisplayFormat == 19)
                            {
                                node.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                                node.EditValue = node.ParamValue;
                            }
                            else
                            {
                                node.ParamValue = Convert.ToInt32(data);
                                node.EditValue = node.ParamValue;
                            }
                        }
                        else
                        {
                            node.ParamValue = Math.Round(Convert.ToDouble(data), 2);
                            node.EditValue = node.ParamValue;
                        }
                    }
                }
                else if (node.ParamType == ParamTypeEnum.TIMESTAMP)
                {
                    if (RDOHelper.IsRDO())
                    {
                        // A List<int> is read as hour, minute and second. Hour and minute are
                        // padded to two digits and the second is not, so [9, 5, 7] gives
                        // "09.05.7". An hour of 0 sets the isDisplayed parameter to false.
                        if (data is List<int>)
                        {
                            var val = data as List<int>;
                            if ((data as List<int>)[0] == 0)
                            {
                                isDisplayed = false;
                            }
                            var hour = val[0].ToString();
                            if (hour.Length == 1)
                                hour = "0" + hour;
                            var min = val[1].ToString();
                            if (min.Length == 1)
                                min = "0" + min;
                            var sec = val[2].ToString();
                            string value = hour + "." + min + "." + sec;
                            node.ParamValue = value;
                            node.EditValue = node.ParamValue;
                        }
                        else
                        {
                            try
                            {
                                // Any other RDO timestamp is shown as the number followed by its
                                // hex text passed through CommunicationHelper.HexToBinary in
                                // brackets; 10 is passed as "A". If the conversion throws, the
                                // value's type name is stored instead.
                                var res = Convert.ToInt32(data);
                                node.ParamValue = data + " [ " + CommunicationHelper.HexToBinary(res.ToString("X")) + " ] ";
                                node.EditValue = node.ParamValue;
                            }
                            catch
                            {
                                node.ParamValue = data.GetType().ToString();
                                node.EditValue = node.ParamValue;
                            }
                        }
                    }
                    else
                    {
                        // Outside RDO the float counts days from 1 January 2000, and its fraction
                        // is a part of a day. For example, 31.25 is 31 days, giving 1 February
                        // 2000, plus 0.25 × 86400 s, which is 06:00, so the stored text is
                        // "01-02-2000 06:00".
                        var val = Convert.ToSingle(data, CultureInfo.InvariantCulture);
                        var rnd = val.ToString("R");
                        var decsep = ",";

                        // The "R" text uses the current culture's separator, so both "." and ","
                        // are accepted. A whole number such as 31 splits into one part, and the
                        // node is left unchanged.
                        if (rnd.Contains("."))
                        {
                            decsep = ".";
                        }
                        var parts = rnd.Split(decsep[0]);
                        if (parts.Length == 2)
                        {
                            var days = Convert.ToInt32(parts[0]);
                            double secs = 0;

                            if (parts.Length > 1)
                            {
                                secs = Convert.ToDouble("0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator +
                                                       parts[1]);
                            }
                            var t_stampBase = new DateTime(2000, 1, 1);
                            t_stampBase = t_stampBase.AddDays(days);
                            t_stampBase = t_stampBase.AddSeconds(secs * 3600 * 24);
                            var result = string.Empty;
                            var min = t_stampBase.Minute.ToString();
                            if (min.Length == 1)
                                min = "0" + min;
                            var hour = t_stampBase.Hour.ToString();
                            if (hour.Length == 1)
                                hour = "0" + hour;
                            // The format is day-month-year, then hour:minute. Seconds left over
                            // from the fraction are not shown.
                            result = t_stampBase.Day.ToString().PadLeft(2, '0') + "-" +
                                     t_stampBase.Month.ToString().PadLeft(2, '0') + "-" +
                                     t_stampBase.Year + " " +
                                     hour + ":" + min;
                            node.ParamValue = result;
                            node.EditValue = node.ParamValue;
                        }
                    }
                }
                else
                {
                    // Any other parameter type stores the incoming object as it is.
                    node.ParamValue = data;
                    node.EditValue = node.ParamValue;
                }
            }
        }

        /// <summary>
        /// Returns the last node in matchingNodes, or the lastNode passed in when that list is
        /// empty; val and applicationId are not read.
        /// </summary>
        private static DeviceNode SetValue(object val, DeviceNode lastNode, List<DeviceNode> matchingNodes, int applicationId = 0)
        {
            foreach (var foundNode in matchingNodes)
            {
                lastNode = foundNode;
            }

            return lastNode;
        }

        /// <summary>
        ///     Handles the ProgressChanged event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs" /> instance containing the event data.</param>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the bar can be set directly.
            this.myProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        ///     Handles the RunWorkerCompleted event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns or throws, including after a cancel. It
            // clears the collection flag and the device manager's queue before any message box is
            // shown.
            ApplicationManager.Instance.DatapointCollectionRunned = false;
            ApplicationManager.Instance.Device.man.ClearQueue(false);
            // A failed run counts as cancelled for the callers, and its error is shown.
            if (e.Error != null)
            {
                this.isCanceled = true;
                // GetBaseException unwraps, for example, the AggregateException raised by
                // Task.Wait in SaveDataFromFile, so the upload's own message is shown.
                MessageBox.Show(this, e.Error.GetBaseException().Message);
            }

            // The values the device refused during an upload.
            if (this.Message != null && this.Message.Length > 0)
            {
                MessageBox.Show(this, this.Message.ToString());
            }

            // IsBusy is already false at this point, so OnClosed only detaches the handlers and
            // skips its cancel steps.
            this.Close();
        }

        /// <summary>
        /// Starts the worker once the window is shown, so that it reads the filePath the caller
        /// set after construction.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // OnContentRendered fires once per window, so the worker is started once;
            // RunWorkerAsync would throw if the worker were already busy.
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Detaches the device handlers and clears IsSpecialWindowOpened on every close. Only while
        /// the worker is still running does it also mark collection stopped, flag the grabber,
        /// request cancellation and clear the queue. CancelAsync only sets CancellationPending, so
        /// the grab or upload keeps running until its own checks notice.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ApplicationManager.Instance.Device.PrepairedDataEvent -= this.Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.ModemDisconnected -=
                 this.Device_ModemDisconnected;
         
            ApplicationManager.Instance.IsSpecialWindowOpened = false;
            if (this.worker.IsBusy)
            {
                ApplicationManager.Instance.DatapointCollectionRunned = false;
                if (this.grabber != null)
                {
                    this.grabber.CancelPending = true;
                }

                this.worker.CancelAsync();
                ApplicationManager.Instance.Device.man.ClearQueue(false);
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Gets the value allocations.
        /// </summary>
        /// <returns></returns>
        public List<DeviceNode> GetValueAllocations()
        {
            SolderiaProject project;
            // A non-empty filePath loads a separate project from that XML file; otherwise the
            // project open in the application supplies the values.
            if (!string.IsNullOrEmpty(this.filePath))
            {
                project = XMLHelper.BuildProjectbyXML(this.filePath, false);
            }
            else
            {
                project = ApplicationManager.Instance.Project;
            }

            // Only the first device tree is uploaded; a project with no device parameters yields
            // null, and the upload is skipped.
            if (project.DeviceParameters.Count == 0)
            {
                return null;
            }

            return this.GetFlatListDevice(project.DeviceParameters[0]);
        }

        /// <summary>
        /// Получить плоский список
        /// </summary>
        /// <param name="node">нода устройства</param>
        /// <returns>Список ParamField</returns>
        private List<DeviceNode> GetFlatListDevice(DeviceNode node)
        {
            // Depth-first, in pre-order: a node comes before its children, in ChildNodes order. A
            // with children B (which has child C) and D gives A, B, C, D. A null ChildNodes ends
            // that branch.
            var flatList = new List<DeviceNode> { node };
            if (node.ChildNodes != null)
            {
                foreach (var childNode in node.ChildNodes)
                {
                    flatList.AddRange(this.GetFlatListDevice(childNode));
                }
            }

            return flatList;
        }

        /// <summary>
        /// Обработчик события нажатия кнопки Cancel
        /// </summary>
        /// <param name="sender">Объект от которого пришло сообщение</param>
        /// <param name="e">Аргументы события</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The uploader is told to stop first, and any exception from that is ignored. This
            // runs even if the worker has already finished.
            if ( this.uploader != null )
            {
                try
                {
                    this.uploader.CancelUpload();
                }
                catch
                {
                }
            }

            // When the worker is no longer busy, nothing more happens and the window stays open.
            if ( this.worker.IsBusy )
            {
                this.isCanceled = true;
                if ( this.grabber != null )
                {
                    this.grabber.CancelPending = true;
                }

                // Clearing IsWriteToDevice here means ACK/NACK -1 replies that arrive after the
                // cancel are dropped by Device_PrepairedDataEvent.
                ApplicationManager.Instance.IsWriteToDevice = false;
                ApplicationManager.Instance.Device.man.ClearQueue(true);
                ApplicationManager.Instance.DatapointCollectionRunned = false;
                this.worker.CancelAsync();
                // IsBusy is still true while the cancel is pending, so OnClosed repeats the cancel
                // steps and clears the queue again, this time with false.
                this.Close();
            }
        }

      
        #endregion
    }
}

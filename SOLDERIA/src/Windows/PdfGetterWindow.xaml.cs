/*
 * A background task started by the constructor collects datapoints from the device, or through the
 * offline grabber, and then writes either a PDF or a CSV file. Grabber events update the window's
 * status text, "actual" text and progress bar through the dispatcher, because they are raised off
 * the UI thread. When the collection ends, the window hides and shows a save dialog on the UI
 * thread. The cancel button, closing the window, a modem disconnect and normal completion all go
 * through CleanState, which cancels _cts, tells the grabber to stop and closes the window.
 * PageEventHelper stamps "page n of total" on each PDF page.
 */
using SOLDERIA.Converters;
using SOLDERIA.Helpers;
using Microsoft.Win32;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SOLDERIA.Devices;
using SOLDERIA.Models;
using System.Collections.Generic;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for PdfGetterWindow.xaml
    /// </summary>
    public partial class PdfGetterWindow 
    {
        /// <summary>
        /// Set once in the constructor; RunPDFWorker switches on it to pick the PDF or CSV worker.
        /// </summary>
        private FileType fileType;
        /// <summary>
        /// Holds the DataGrabber only while an online collection runs and is null otherwise.
        /// Device_ModemDisconnected and CleanState read it from other threads to decide whether
        /// there is anything to stop.
        /// </summary>
        DataGrabber gr;
        /// <summary>
        /// Collection starts inside the constructor, so the background task is already running when
        /// the caller gets the window back.
        /// </summary>
        public PdfGetterWindow(PdfGetterWindow.FileType fileType = FileType.Pdf)
        {
            this.fileType = fileType;
            InitializeComponent();
            
            if (fileType == FileType.CSV)
            {
                Title = SOLDERIA.Resources.Resources.Exporttocsv;
            }
            statusTextBlock.Text = SOLDERIA.Resources.Resources.Initialize_;

            // Cleared again in Window_Closed.
            ApplicationManager.Instance.IsSpecialWindowOpened = true;
            // Detached in Window_Closed, so a disconnect after the window closes no longer reaches
            // this instance.
            ApplicationManager.Instance.Device.ModemDisconnected += Device_ModemDisconnected;
            PdfWorker();
        }

        /// <summary>
        /// Used by AddNodeToCSV to turn a node's raw value into text without its unit.
        /// </summary>
        private SOLDERIA.Converters.DeviceNodeValueConverter valueConverter = new SOLDERIA.Converters.DeviceNodeValueConverter();
        /// <summary>
        /// Created anew by PdfWorker; the workers poll its token, and CleanState cancels it.
        /// </summary>
        CancellationTokenSource _cts;
        public void PdfWorker()
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // The token passed to Task.Run only stops the delegate from starting if it is already
            // cancelled. After that, the workers check the token themselves at two points: before
            // any work and after the grab.
            Task.Run(()=>RunPDFWorker(), token);
        }

        public void RunPDFWorker()
        {
            // Read from the field, so the workers observe the same source that CleanState cancels.
            var token = _cts.Token;
            try
            {
                switch (fileType)
                {
                    case FileType.Pdf:
                        GetPDFworker_DoWork(token);
                        break;
                    case FileType.CSV:
                        GetCsvWorker_DoWork(token);
                        break;
                }
            }
            catch (Exception e1)
            {
                // Shown from the worker thread. The completion handler below still runs, so the
                // window still closes after an error.
                System.Windows.MessageBox.Show(e1.Message);
            }
            // Runs after normal completion, a failure and cancellation. GenerationCompleted is
            // raised in each case, and CleanState is skipped only when a cancel has already been
            // requested, because the cancel path has already run it.
            GetPDFworker_RunWorkerCompleted(null,null);
        }

        private void Device_ModemDisconnected()
        {
            // Ignored when no online grab is active, which includes offline mode, or when the
            // grabber reports it has finished. Otherwise the run is cancelled and the window
            // closed.
            if (gr == null || gr.Status == "Collection finished") { return; }
            CleanState();
        }

        private void GetPDFworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            // Raised on the worker thread with null arguments.
            if (GenerationCompleted != null)
                GenerationCompleted(this, null);
            gr = null;
            ApplicationManager.Instance.DatapointCollectionRunned = false;
            // After a normal finish, the call below is what closes the window. It also cancels
            // _cts and raises GenerationCancelled, so a completed run raises GenerationCompleted
            // followed by GenerationCancelled.
            if (_cts.Token.IsCancellationRequested == true) { return; }
            CleanState();
        }

        private void GetPDFworker_DoWork(CancellationToken token)
        {
            // These flags are set before the first cancellation check.
            // GetPDFworker_RunWorkerCompleted and CleanState reset them on every path.
            ApplicationManager.Instance.DatapointCollectionRunned = true;
            ApplicationManager.Instance.StartLoading();
            ApplicationManager.Instance.IsWriteToDevice = true;

            if (token.IsCancellationRequested) {
                return;
            }

            // Both output files are removed before collection, so SavePdfData reads only text
            // produced by this run. The later File.Exists check on the table file depends on this
            // deletion.
            if (File.Exists(ExtSettings.stringPath)) File.Delete(ExtSettings.stringPath);
            if (File.Exists(ExtSettings.tableStringPath)) File.Delete(ExtSettings.tableStringPath);
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate
                {
                    // BeginInvoke posts the timestamp without making the worker wait for the UI
                    // thread.
                    this.CreationTime.Text = SOLDERIA.Resources.Resources.Start + " : " + DateTime.Now.ToString();
                }));
            if (ApplicationManager.Instance.IsOfflineMode)
            {
                OfflineModeGrabber offlineGrabber = new OfflineModeGrabber();
                // The offline path creates no grabber, so no progress or status events arrive, and
                // gr stays null.
                offlineGrabber.Grab(false);
            }
            else
            {
                gr = new DataGrabber();
                gr.ProgressChanged += Gr_ProgressChanged;
                gr.StatusChanged += Gr_StatusChanged;
                gr.GetActualEvent += Gr_GetActualEvent;
                gr.ActualClockEvent += Gr_ActualClockEvent;
                gr.ActualHolidayEvent += Gr_ActualClockEvent;
                // The device's request queue is emptied before a new grab starts.
                ApplicationManager.Instance.Device.man.ClearQueue(false);

                if (ApplicationManager.Instance.IsModemConnected)
                {
                    Timers.QueueTimeoutTimer.Interval = 1500D;
                }
                else
                {
                    if (Timers.QueueTimeoutTimer.Interval > 100D)
                        Timers.QueueTimeoutTimer.Interval = 100D;
                }

                // Called synchronously on this worker thread. The handlers are detached as soon as
                // it returns, so later grabber events do not touch this window.
                gr.Grab(true);

                gr.ProgressChanged -= Gr_ProgressChanged;
                gr.StatusChanged -= Gr_StatusChanged;
                gr.GetActualEvent -= Gr_GetActualEvent;
                gr.ActualClockEvent -= Gr_ActualClockEvent;
                gr.ActualHolidayEvent -= Gr_ActualClockEvent;
                gr = null;
            }
            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
            // If a cancel arrived during the grab, CleanState has already closed the window, so no
            // save dialog is shown.
            if (token.IsCancellationRequested)
            {
                return;
            }
            // The window is hidden on the UI thread before the save dialog opens. The dialog
            // and the writing of the file run on the UI thread too.
            this.Dispatcher.Invoke(() => Hide());
            // Invoke waits until the dialog closes and the file is written, so StopLoading runs
            // only after saving.
            this.Dispatcher.Invoke(() => SavePdfData());
            ApplicationManager.Instance.StopLoading();
        }

        private void GetCsvWorker_DoWork(CancellationToken token)
        {
            // Stays null in offline mode, because only the online branch assigns it. SaveCsvData
            // then returns without showing a dialog.
            DataGrabberResult result = null;
            ApplicationManager.Instance.DatapointCollectionRunned = true;
            ApplicationManager.Instance.StartLoading();
            ApplicationManager.Instance.IsWriteToDevice = true;

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (File.Exists(ExtSettings.stringPath)) File.Delete(ExtSettings.stringPath);
            if (File.Exists(ExtSettings.tableStringPath)) File.Delete(ExtSettings.tableStringPath);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                            new Action(delegate
                            {
                                this.CreationTime.Text = SOLDERIA.Resources.Resources.Start + " : " + DateTime.Now.ToString();
                            }));


            if (ApplicationManager.Instance.IsOfflineMode )
            {
                OfflineModeGrabber offlineGrabber = new OfflineModeGrabber();
                offlineGrabber.Grab(false);
            }
            else
            {
                gr = new DataGrabber();
                gr.ProgressChanged += Gr_ProgressChanged;
                gr.StatusChanged += Gr_StatusChanged;
                gr.GetActualEvent += Gr_GetActualEvent;
                gr.ActualClockEvent += Gr_ActualClockEvent;
                gr.ActualHolidayEvent += Gr_ActualClockEvent;
                ApplicationManager.Instance.Device.man.ClearQueue(false);

                if (ApplicationManager.Instance.IsModemConnected)
                {
                    Timers.QueueTimeoutTimer.Interval = 1500D;
                }
                else
                {
                    if (Timers.QueueTimeoutTimer.Interval > 100D)
                        Timers.QueueTimeoutTimer.Interval = 100D;
                }

                // Unlike Grab, this returns the collected nodes that become the CSV rows.
                result = gr.GrabForCSV();

                gr.ProgressChanged -= Gr_ProgressChanged;
                gr.StatusChanged -= Gr_StatusChanged;
                gr.GetActualEvent -= Gr_GetActualEvent;
                gr.ActualClockEvent -= Gr_ActualClockEvent;
                gr.ActualHolidayEvent -= Gr_ActualClockEvent;
                gr = null;
            }
            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
            if (token.IsCancellationRequested)
            {
                return;
            }
            this.Dispatcher.Invoke(() => Hide());
            this.Dispatcher.Invoke(() => SaveCsvData(result));
            ApplicationManager.Instance.StopLoading();
        }

        private void Gr_ActualClockEvent(int zone, int day)
        {
            // Both clock and holiday events are routed here, so each shows as a zone/day pair.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() => actualTextBlock.Text = string.Format("Zone: {0}, Day: {1}", zone, day)));
        }

        private void Device_ModemDisconnected1()
        {
            CleanState();
        }

        private void SavePdfData()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.DefaultExt = ".pdf";
            sfd.Filter = "Pdf file (.pdf)|*.pdf";

            // If the dialog is cancelled, nothing is written and the method returns quietly.
            if (sfd.ShowDialog() == true)
            {
                string fileName = sfd.FileName;
                try
                {
                    Document document;
                    document = new Document();
                    StreamReader sr = new StreamReader(ExtSettings.stringPath);
                    BaseFont bfHelvetica = BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.HELVETICA, BaseFont.CP1257, true);
                    // Courier is created with code page 1257 and embedded (the true argument). The
                    // PageEventHelper footer uses the same setup.
                    BaseFont bf = BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.COURIER, BaseFont.CP1257, true);
                    Font fCourier8 = new Font(bf, 8, Font.NORMAL, BaseColor.Black);
                    Font fCourier9 = new Font(bf, 9, Font.NORMAL, BaseColor.Black);
                    string fullStr = sr.ReadToEnd();
                    // Tabs become fixed runs of spaces, five here and three in the table text, so
                    // widths in the monospaced Courier layout are set.
                    fullStr = fullStr.Replace("\t", "     ");
                    sr.Close();
                    string fullTableStr = "";
                    if (!ApplicationManager.Instance.IsOfflineMode && File.Exists(ExtSettings.tableStringPath))
                    {
                        StreamReader tableSr = new StreamReader(ExtSettings.tableStringPath);
                        fullTableStr = tableSr.ReadToEnd();
                        fullTableStr = fullTableStr.Replace("\t", "   ");
                        tableSr.Close();
                    }
                    // FileMode.CreateNew throws if the file exists, so an existing file the user
                    // chose to overwrite is deleted first.
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(fileName, FileMode.CreateNew));
                    PageEventHelper pageEventHelper = new PageEventHelper();
                    // Each page end reserves a footer template, and all templates are filled when
                    // the document closes.
                    writer.PageEvent = pageEventHelper;
                    
                    document.Open();
                    document.Add(new Paragraph(fullStr, fCourier8));
                    
                    if (!ApplicationManager.Instance.IsOfflineMode && File.Exists(ExtSettings.tableStringPath))
                    {
                        document.Add(new Paragraph("\n", fCourier9));
                        document.Add(new Paragraph(fullTableStr, fCourier9));
                    }
                    // Closing the document triggers OnCloseDocument, which writes the page
                    // numbers, and closes the writer's output stream.
                    document.Close(); 
                }
                catch (Exception e1)
                {
                    // A failure reading the text files or writing the PDF is reported in a message
                    // box instead of being thrown to the worker.
                    System.Windows.MessageBox.Show(e1.Message);
                }
            }
        }

        private void SaveCsvData(DataGrabberResult result)
        {
            if (result == null) { return; }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.DefaultExt = ".csv";
            sfd.Filter = "csv files (.csv)|*.csv";

            if (sfd.ShowDialog() != true) { return; }
            StringBuilder csv = new StringBuilder();
            // The semicolon-separated header lists the five fields written, in order, by
            // AddNodeToCSV.
            csv.AppendLine("OriginalId;ApplicationId;Name;Value;Unit");
            // Node rows are formatted inside the DotSeparator scope, which is disposed before the
            // table text is appended.
            using (var dot = new DotSeparator())
            {
                if (result.Nodes != null)
                {
                    foreach (var dn in result.Nodes)
                    {
                        AddNodeToCSV(dn, csv);
                    }
                }
            }

            // Online, the table text from the grab is appended after a blank line, with tabs
            // turned into three spaces.
            if (!ApplicationManager.Instance.IsOfflineMode && File.Exists(ExtSettings.tableStringPath))
            {
                StreamReader tableSr = new StreamReader(ExtSettings.tableStringPath);
                string fullTableStr = tableSr.ReadToEnd();
                fullTableStr = fullTableStr.Replace("\t", "   ");
                tableSr.Close();

                csv.AppendLine();
                csv.AppendLine(fullTableStr);
            }
            try
            {
                var encoding = Encoding.UTF8;
                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                File.WriteAllText(sfd.FileName, csv.ToString(), encoding);
            }
            catch
            {
                // Any write failure shows a generic message instead of the exception text.
                this.Focus();
                System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Cannotsavefile);
            }
        }

        private void AddNodeToCSV(PrintableDeviceNode node, StringBuilder csv)
        {
            // Skips a node with no devNode, an empty OId or the literal OId "NULL".
            if (node?.devNode == null || string.IsNullOrEmpty(node.devNode.OId) || node.devNode.OId == "NULL") return;
            // With AlwaysDisplayed set, hidden nodes are exported too.
            if (ApplicationManager.Instance.AlwaysDisplayed || node.devNode.IsVisible)
            {
                var id = node.devNode.OId;
                var appid = node.devNode.ApplicationId.ToString();
                var name = string.IsNullOrEmpty(node.devNode.Name) ? "" : node.devNode.Name;
                // A null ParamValue gives an empty field; otherwise the converter's text is used
                // without a unit.
                var value = node.devNode.ParamValue == null ? "" : valueConverter.ConvertWithoutUnit(node.devNode, null).ToString();
                var unit = string.IsNullOrEmpty(node.devNode.Unit) ? "" : node.devNode.Unit;

                // For example, OId "12", ApplicationId 3, Name "Temp", value text "21.5" and an
                // empty unit give "12;3;Temp;21.5;".
                var line = string.Format("{0};{1};{2};{3};{4}", id, appid, name, value, unit);
                csv.AppendLine(line);
            }
        }

        private void Gr_GetActualEvent(int dpid, int appid)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() => actualTextBlock.Text = string.Format("DPID: {0}, APPID: {1}", dpid, appid)));
        }

        private void Gr_StatusChanged(object source, ValChangedEventArgs ea)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() => statusTextBlock.Text = ea.NewValue.ToString()));
        }

        private void Gr_ProgressChanged(object source, ProgressEventArgs ea)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
                {
                    // Maximum is reassigned only when the reported value differs from its
                    // truncated current value. For example, MaxValue 200 and CurrentValue 50 show
                    // the bar a quarter full.
                    if (ea.MaxValue != (int)mainProgressBar.Maximum)
                    {
                        mainProgressBar.Maximum = ea.MaxValue;
                    }
                    mainProgressBar.Value = ea.CurrentValue;
                }));
        }


        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CleanState();
        }

        public void CleanState()
        {
            // This can run several times in one session, for example from the cancel button and
            // then from Window_Closed. The token is cancelled only once, but GenerationCancelled
            // is raised on each call.
            ApplicationManager.Instance.IsWriteToDevice = false;
            ApplicationManager.Instance.StopLoading();
            ApplicationManager.Instance.Device.man.ClearQueue(false);

            // The running DataGrabber is signalled through CancelPending, while the token covers
            // the worker's own checks.
            if (gr != null) gr.CancelPending = true;
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }             

            if (GenerationCancelled != null)
                GenerationCancelled(this, null);

            // Close is posted to the dispatcher, so CleanState can be called from the worker
            // thread or the modem event as well as the UI thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate {  this.Close(); }));
        }

        public event EventHandler GenerationCancelled;

        public event EventHandler GenerationCompleted;

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {            
            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing from the title bar also goes through CleanState, so a running collection is
            // stopped and the loading state reset.
            ApplicationManager.Instance.IsSpecialWindowOpened = false;
            CleanState();
            ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
            // gr is normally null here, because the workers and the completion handler clear it.
            if (gr != null)
            {
                gr.ProgressChanged -= Gr_ProgressChanged;
                gr.StatusChanged -= Gr_StatusChanged;
                gr.GetActualEvent -= Gr_GetActualEvent;
            }
        }

        public enum FileType
        {
            Pdf,
            CSV
        }
    }

    /// <summary>
    /// Page numbers need the total page count, which is known only at close. Each page therefore
    /// gets an empty footer template when it ends, and all templates are filled in when the
    /// document closes.
    /// </summary>
    class PageEventHelper : PdfPageEventHelper
    {

        /// <summary>
        /// Shared by every instance and used both to measure and to draw the footer text at size 8.
        /// </summary>
        private static readonly iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.COURIER, iTextSharp.text.pdf.BaseFont.CP1257, true);
        private static readonly float templateWidth = 200;

        private iTextSharp.text.pdf.PdfContentByte directContent;
        private List<iTextSharp.text.pdf.PdfTemplate> templates = new List<iTextSharp.text.pdf.PdfTemplate>();

        public PageEventHelper() { }

        public override void OnEndPage(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnEndPage(writer, document);

            this.directContent = writer.DirectContentUnder;
            // A 200 by 50 template is placed under the page content with its right edge at the
            // right margin. Its bottom sits 20 points below the bottom margin; with a 36-point
            // margin, that is 16 points above the page edge.
            var template = this.directContent.CreateTemplate(templateWidth, 50);
            templates.Add(template);
            this.directContent.AddTemplate(template, document.Right - templateWidth, document.PageSize.GetBottom(document.BottomMargin - 20));
        }

        public override void OnCloseDocument(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnCloseDocument(writer, document);

            // The template count equals the number of pages ended. The text is right-aligned by
            // starting at 200 minus its width; for example, a 60-point string starts at x = 140
            // inside the template.
            for (int pageNumber = 0; pageNumber < templates.Count; pageNumber++)
            {
                string teksts = $"{SOLDERIA.Resources.Resources.Pdf_Page} {(pageNumber + 1)} {SOLDERIA.Resources.Resources.Pdf_of} {templates.Count}";

                var textSize = bf.GetWidthPoint(teksts, 8);

                templates[pageNumber].BeginText();
                templates[pageNumber].SetFontAndSize(bf, 8);
                templates[pageNumber].SetTextMatrix(templateWidth - textSize, 5);
                templates[pageNumber].ShowText(teksts);
                templates[pageNumber].EndText();
            }
        }
    }

}

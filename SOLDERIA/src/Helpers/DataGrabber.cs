/*
 * Runs a device data collection in stages and reports on it through events. Grab and GrabForCSV
 * both start with the datapoint grabber, then, unless cancelled, the clock program grabber and,
 * except on three device types, the holiday program grabber; Grab stops after datapoints unless
 * downloadAll is set. Sub-grabber status and per-item callbacks are passed on as ProgressChanged,
 * StatusChanged and the Actual events. Each sub-grabber is built in the constructor and disposed
 * and nulled after its stage, so one instance carries one run. DataHelper separately turns a float
 * day count into date text.
 */
namespace SOLDERIA.Helpers
{
    using Enums;
    using Models;
    using ViewModels;
    using System;
    using System.IO;

    public sealed class DataGrabber : IGrabber
    {
        #region Data members
        /// <summary>
        /// Raises StatusChanged with the old and new text before storing, so a handler that reads
        /// Status still sees the old value.
        /// </summary>
        public string Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.StatusChanged != null)
                {
                    this.StatusChanged(this, new ValChangedEventArgs(this.status, value));
                }

                this.status = value;
            }
        }

        private string status = "Not started";

        /// <summary>
        /// Set to "started on" plus the local time just before the datapoint stage; empty until a
        /// run begins.
        /// </summary>
        public string started = string.Empty;

        private bool cancelPending;

        private DPDataGrabber datapoints;

        private ClockGrabber clockprogram;

        private HolidayGrabber holidayprogram;

        /// <summary>
        /// Total from the last datapoint status report other than (0, 0), e.g. 10 after "DP
        /// collection 3 / 10".
        /// </summary>
        public int MaxDP;

        #endregion

        #region Event related stuff and handling

        /// <summary>
        /// Shared signature for all three Actual events; the clock and holiday handlers pass zone
        /// and day through it.
        /// </summary>
        public delegate void ActualGrabbedHandler(int dpid, int appid);

        public event ActualGrabbedHandler GetActualEvent;

        public event ActualGrabbedHandler ActualClockEvent;

        public event ActualGrabbedHandler ActualHolidayEvent;

        private void Datapoints_GetActualEvent(int dpid, int appid)
        {
            if (this.GetActualEvent != null)
            {
                this.GetActualEvent(dpid, appid);
            }
        }

        public event ProgressEventHandler ProgressChanged;

        public event ValChangedEventHandler StatusChanged;

        /// <summary>
        /// A (0, 0) report marks the switch to verification: status becomes "DP verification" and
        /// the handler detaches itself, so later reports are ignored. Any other pair, e.g. (3, 10),
        /// gives "DP collection 3 / 10" and sets MaxDP to 10. ProgressChanged fires in both cases.
        /// </summary>
        private void Datapoints_GetStatusEvent(int which, int HowMuch)
        {
            if (which == 0 && HowMuch == 0)
            {
                this.Status = "DP verification";
                this.datapoints.GetStatusEvent -= this.Datapoints_GetStatusEvent;
            }
            else
            {
                this.Status = "DP collection " + which + " / " + HowMuch;
                this.MaxDP = HowMuch;
            }

            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, new ProgressEventArgs(which, HowMuch));
            }
        }
        #endregion
        /// <summary>
        /// initialize classes
        /// </summary>
        public DataGrabber()
        {
            this.datapoints = new DPDataGrabber();
            this.clockprogram = new ClockGrabber();
            this.holidayprogram = new HolidayGrabber();
        }

        public bool CancelPending
        {
            get
            {
                return this.cancelPending;
            }

            // Pushes the flag to each sub-grabber not yet disposed; the null checks let
            // cancellation be requested after a stage has nulled its grabber.
            set
            {
                this.cancelPending = value;
                if (this.datapoints != null)
                {
                    this.datapoints.CancelPending = value;
                }

                if (this.clockprogram != null)
                {
                    this.clockprogram.CancelPending = value;
                }

                if (this.holidayprogram != null)
                {
                    this.holidayprogram.CancelPending = value;
                }

                if (this.CancelPending)
                {
                    this.Status = "\n Waiting for cancellation";
                }
            }
        }

        /// <summary>
        /// Collects datapoints into the result, then clock and holiday programs; returns null when
        /// cancellation is seen between stages. IsGrabRunned is true during the run and cleared on
        /// each return.
        /// </summary>
        public DataGrabberResult GrabForCSV()
        {
            DataGrabberResult result = new DataGrabberResult();

            ApplicationManager.Instance.IsGrabRunned = true;

            LocalizationHelper.ChangeAppLanguage(ApplicationManager.Instance.ActualLanguage);

            this.CancelPending = false;

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return null;
            }

            this.datapoints.GetStatusEvent += this.Datapoints_GetStatusEvent;
            this.datapoints.GetActualEvent += this.Datapoints_GetActualEvent;
            this.started = "started on " + DateTime.Now;
            // Nodes is the only output of this method; the clock and holiday stages fill no field
            // of the result.
            result.Nodes = this.datapoints.GrabForCSV();
            this.datapoints.GetStatusEvent -= this.Datapoints_GetStatusEvent;
            // After this the field is null, so this instance cannot start another grab; each run
            // needs a new DataGrabber.
            this.datapoints.Dispose();
            this.datapoints = null;

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return null;
            }

            this.Status = "Clock program collect";
            this.clockprogram.ActualPt += this.Clockprogram_ActualPt;
            this.clockprogram.Grab();
            this.clockprogram.ActualPt -= this.Clockprogram_ActualPt;
            this.clockprogram.Dispose();
            this.clockprogram = null;

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return null;
            }
            // ECM350, RCM311 and RDO244 have no holiday stage here.
            if (ApplicationManager.Instance.DeviceType != DevicesEnum.ECM350 && 
                ApplicationManager.Instance.DeviceType != DevicesEnum.RCM311 &&
                ApplicationManager.Instance.DeviceType != DevicesEnum.RDO244)
            {
                this.Status = "Holiday program collect";
                this.holidayprogram.ActualPt += this.Holidayprogram_ActualPt;
                this.holidayprogram.Grab();
                this.holidayprogram.ActualPt -= this.Holidayprogram_ActualPt;
                this.holidayprogram.Dispose();
                this.holidayprogram = null;
            }


            this.Status = "Collection finished";

            ApplicationManager.Instance.IsGrabRunned = false;

            return result;
        }
        /// <summary>
        /// Grab for OnLine or offline
        /// </summary>
        public void Grab(bool downloadAll = false)
        {
            ApplicationManager.Instance.IsGrabRunned = true;

            LocalizationHelper.ChangeAppLanguage(ApplicationManager.Instance.ActualLanguage);

            this.CancelPending = false;

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return;
            }

            using (var w = File.AppendText(ExtSettings.stringPath))
            {
                // Start time in the resource culture's format, then user name, project and device
                // name separated by tabs.
                w.WriteLine(string.Format("                       {0}: ", Resources.Resources.StartTime) + DateTime.Now.ToString(Resources.Resources.Culture.DateTimeFormat));
                w.WriteLine("\n\n" + ApplicationManager.Instance.CurrentUser.UserName + "\t" + ApplicationManager.Instance.Project.ProjectName + "\t" + ApplicationManager.Instance.DeviceName + "\n\n");
                w.Close();
            }

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return;
            }

            this.datapoints.GetStatusEvent += this.Datapoints_GetStatusEvent;
            this.datapoints.GetActualEvent += this.Datapoints_GetActualEvent;
            this.started = "started on " + DateTime.Now;
            this.datapoints.Grab(downloadAll);
            this.datapoints.GetStatusEvent -= this.Datapoints_GetStatusEvent;
            this.datapoints.Dispose();
            this.datapoints = null;

            // Without downloadAll the run ends here: status is marked finished and no end time is
            // appended.
            if (!downloadAll)
            {
                this.Status = "Collection finished";
                ApplicationManager.Instance.IsGrabRunned = false;
                return;
            }

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return;
            }

            this.Status = "Clock program collect";
            this.clockprogram.ActualPt += this.Clockprogram_ActualPt;
            this.clockprogram.Grab();
            this.clockprogram.ActualPt -= this.Clockprogram_ActualPt;
            this.clockprogram.Dispose();
            this.clockprogram = null;

            if (this.CancelPending)
            {
                ApplicationManager.Instance.IsGrabRunned = false;
                return;
            }

            if (ApplicationManager.Instance.DeviceType == DevicesEnum.ECM350 ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311 ||
                ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                // For these three devices a note takes the place of holiday data in the table
                // file.
                using (var w = File.AppendText(ExtSettings.tableStringPath))
                {
                    w.WriteLine("Holiday information not available or available on the device tree");
                }
            }
            else
            {
                this.Status = "Holiday program collect";
                this.holidayprogram.ActualPt += this.Holidayprogram_ActualPt;
                this.holidayprogram.Grab();
                this.holidayprogram.ActualPt -= this.Holidayprogram_ActualPt;
                this.holidayprogram.Dispose();
                this.holidayprogram = null;
            }
            

            this.Status = "Collection finished";

            ApplicationManager.Instance.IsGrabRunned = false;
            using (var w = File.AppendText(ExtSettings.tableStringPath))
            {
                w.WriteLine("\n                      " + string.Format("{0}: ", Resources.Resources.EndTime) + DateTime.Now.ToString(Resources.Resources.Culture.DateTimeFormat));
            }
        }

        /// <summary>
        /// Passes holiday progress on as (zone, day) to ActualHolidayEvent; does nothing when no
        /// handler is attached.
        /// </summary>
        private void Holidayprogram_ActualPt(int zone, int day)
        {
            if (this.ActualHolidayEvent != null)
            {
                this.ActualHolidayEvent(zone, day);
            }
        }

        private void Clockprogram_ActualPt(int zone, int day)
        {
            if (this.ActualClockEvent != null)
            {
                this.ActualClockEvent(zone, day);
            }
        }
    }

    /// <summary>
    /// Carries the datapoint nodes returned by GrabForCSV; Nodes is null if never set.
    /// </summary>
    public class DataGrabberResult
    {
        public System.Collections.Generic.List<PrintableDeviceNode> Nodes;
    }


    public static class DataHelper
    {
        /// <summary>
        /// Treats the float as days since 1 Jan 2000, the integer part as whole days and the
        /// fractional part as a share of a day, and returns dd-MM-yyyy HH:mm with seconds dropped.
        /// Example: 10.5 gives 10 days plus 0.5 × 86400 = 43200 s, so "11-01-2000 12:00".
        /// </summary>
        public static string GetECRDateTimeFromFloat(float data)
        {
            // "R" keeps every float digit; formatting uses the current culture, so the separator
            // may be '.' or ','.
            string sData = data.ToString("R");
            string separator = ",";

            if (sData.Contains("."))
            {
                separator = ".";
            }
            string[] split = sData.Split(separator[0]);
            // A whole number such as 10 prints without a separator, splits into one part and is
            // returned as its plain text instead of a date.
            if (split.Length == 2)
            {
                int dayValue = Convert.ToInt32(split[0]);
                double dayFraction = 0;
                if (split.Length > 1)
                {
                    dayFraction = Convert.ToDouble("0" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + split[1]);
                }
                
                DateTime dt = new DateTime(2000, 1, 1);
                dt = dt.AddDays(dayValue);
                dt = dt.AddSeconds(dayFraction * 60.0 * 60.0 * 24.0);

                // Hour and minute are padded by hand, day and month with PadLeft; both give two
                // digits.
                string min = dt.Minute.ToString();
                if (min.Length == 1)
                {
                    min = "0" + min;
                }
                string h = dt.Hour.ToString();
                if (h.Length == 1)
                {
                    h = "0" + h;
                }

                return dt.Day.ToString().PadLeft(2, '0') + "-" + dt.Month.ToString().PadLeft(2, '0') + "-" + dt.Year + " " + h + ":" + min;

            }
            else
            {
                return data.ToString();
            }
        }
    }
}

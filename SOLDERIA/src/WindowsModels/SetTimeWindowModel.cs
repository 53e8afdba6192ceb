/*
 * Shows the clock of the connected device and writes a chosen time to it. A timer polls the clock
 * every 10 s for RDO244 and every second for other devices. RDO244 is read as six numeric data
 * points (7, 8, 9, 15, 16, 17 for year, month, day, hour, minute, second), while other devices
 * answer GetTime with a DateTime. Both kinds of answer arrive through dev_PrepairedDataEvent,
 * which fills the part fields or DeviceDate. SetDeviceDate stops the timer, writes the time, waits
 * a second and restarts polling, while pollingPaused keeps a tick from sending requests during an
 * RDO244 write or after OnClose.
 */
using SOLDERIA.Base; 
using SOLDERIA.Devices;
using SOLDERIA.DevCommands;
using SOLDERIA.Helpers;
using SOLDERIA.Enums;
using System;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using SOLDERIA.ViewModels;

namespace SOLDERIA.WindowsModels
{
    public class SetTimeWindowModel : BaseViewModel
    {
        /// <summary>
        /// The period depends on the device type. CloseDevice disposes it and sets it to null, and
        /// the write loops stop retrying once it is null.
        /// </summary>
        private Timer _timer;
        private AutoResetEvent autoResetEvent;
        private TimerCallback timerCallback;

        /// <summary>
        /// Read on the timer thread and written from the window, hence volatile.
        /// </summary>
        private volatile bool pollingPaused;

        /// <summary>
        /// The parts of an RDO244 date as last reported by the device; -1 means the part has not
        /// arrived since the last read began.
        /// </summary>
        private int year;
        private int month;
        private int day;
        private int hours;
        private int minutes;
        private int secs;
        private DateTime deviceDate;
        private DateTime selectedDate;

        public bool IsReady
        {
            get
            {
                return isReady;
            }
            set
            {
                isReady = value;
            }
        }
        private bool isReady = true;

        /// <summary>
        /// Equal to DateTime.MinValue. A DateTime answer equal to it is ignored, and DeviceDate is
        /// not announced while it still holds this value.
        /// </summary>
        private DateTime emptyDate = new DateTime(1, 1, 1, 0, 0, 0);

        public SetTimeWindowModel()
        {
            selectedDate = DateTime.Now;
            autoResetEvent = new AutoResetEvent(false);
            timerCallback = new TimerCallback(_timer_Elapsed);

            ApplicationManager.Instance.IsSpecialWindowOpened = true;
            // Removing the handler first keeps it from being attached twice to the same device.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += dev_PrepairedDataEvent;

            // The first read happens at once, before the timer's first tick.
            GetTime();
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                _timer = new Timer(timerCallback, autoResetEvent, 10000, 10000);
            }
            else
            {
                _timer = new Timer(timerCallback, autoResetEvent, 1000, 1000);
            }

        }

        /// <summary>
        /// pollingPaused is set first so that a timer tick already in flight returns early and does not
        /// queue new requests.
        /// </summary>
        public void OnClose()
        {
            pollingPaused = true;
            ApplicationManager.Instance.Device.man.ClearQueue(false);
            ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
            ApplicationManager.Instance.IsSpecialWindowOpened = false;
            CloseDevice();
        }


        public async Task SetDeviceDate()
        {
            ProjectControlModel.isRdoBlocked = true;
            ApplicationManager.Instance.StartLoading();
            isReady = false;
            OnPropertyChanged("IsReady");
            // The timer is held while the time is written so no poll interleaves with the write;
            // the same period is restored afterwards.
            _timer.Change(Timeout.Infinite, -1);
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                await SetTimeForRDO244(SelectedDate);
            }
            else
            {
                ApplicationManager.Instance.Device.SetTime(SelectedDate);
            }

            // IsReady stays false until the next timer tick, which also stops the loading
            // indicator.
            await Task.Delay(1000);
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                if (_timer != null)
                {
                    _timer.Change(10000, 10000);
                }
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Change(1000, 1000);
                }
            }

            ProjectControlModel.isRdoBlocked = false;
        }


        /// <summary>
        /// Writes each date part to its data point, then reads it back. The write repeats until the
        /// read-back matches, at most six times, and stops once the window has closed. Order:
        /// year, month, day, hour, minute, second.
        /// </summary>
        private async Task SetTimeForRDO244(DateTime selectedDate)
        {
            // A write already running, or a closed window, leaves pollingPaused set, and the call
            // returns without writing.
            ApplicationManager.Instance.Device.man.ClearQueue(false);
            if (pollingPaused)
            {
                return;
            }
            
            // Requests time out after 200 ms during the write, and the usual interval is restored
            // at the end.
            Timers.QueueTimeoutTimer.Interval = 200;
            // Setting pollingPaused here also stops timer polling until the write finishes.
            pollingPaused = true;

            // The do loop writes once even when the field already matches. With rep starting at 5,
            // the condition allows five more tries, so there are six writes at most. The field is
            // updated by dev_PrepairedDataEvent from the read-back.
            int rep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(7, selectedDate.Year, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(7, false);
                await Task.Delay(100);
            }
            while (year != selectedDate.Year && _timer != null && rep-- > 0);

            rep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(8, selectedDate.Month, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(8, false);
                await Task.Delay(100);
            }
            while (month != selectedDate.Month && _timer != null && rep-- > 0);

            rep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(9, selectedDate.Day, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(9, false);
                await Task.Delay(100);
            }
            while (day != selectedDate.Day && _timer != null && rep-- > 0);

            rep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(15, selectedDate.Hour, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(15, false);
                await Task.Delay(100);
            }
            while (hours != selectedDate.Hour && _timer != null && rep-- > 0);

            rep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(16, selectedDate.Minute, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(16, false);
                await Task.Delay(100);
            }
            while (minutes != selectedDate.Minute && _timer != null && rep-- > 0);

            // Here the count drops inside the body and the test is >= 0, which also gives six
            // tries: secrep goes 4, 3, 2, 1, 0, -1.
            int secrep = 5;
            do
            {
                ApplicationManager.Instance.Device.SetDataPoint(17, selectedDate.Second, 0);
                await Task.Delay(200);
                ApplicationManager.Instance.Device.GetDataPoint(17, false);
                await Task.Delay(100);
                secrep--;
            }
            while ((secs != (selectedDate.Second) && (secrep >= 0) && _timer != null));

            // A part that was never read back leaves DeviceDate unchanged.
            if (year != -1 && month != -1 && day != -1 && hours != -1 && minutes != -1 && secs != -1)
            {
                deviceDate = new DateTime(year, month, day, hours, minutes, secs);
                OnPropertyChanged("DeviceDate");
            }

            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
            pollingPaused = false;
        }

        private void dev_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            try
            {
                // A DateTime answer sets DeviceDate directly unless it is the empty date.
                if (data != null && data is DateTime)
                {
                    DateTime tmptime = (DateTime)data;
                    if (DateTime.Compare(tmptime, emptyDate) == 0)
                    {
                        return;
                    }
                    deviceDate = tmptime;
                    OnPropertyChanged("DeviceDate");
                }

                // Numeric answers are matched by data point id, and ids other than the six are
                // ignored. Any exception is swallowed so a bad value cannot break the device
                // event.
                if (PlatformHelper.IsNumeric(data))
                {
                    if (dataPointId == 7) year = System.Convert.ToInt32(data);
                    if (dataPointId == 8) month = System.Convert.ToInt32(data);
                    if (dataPointId == 9) day = System.Convert.ToInt32(data);
                    if (dataPointId == 15) hours = System.Convert.ToInt32(data);
                    if (dataPointId == 16) minutes = System.Convert.ToInt32(data);
                    if (dataPointId == 17) secs = System.Convert.ToInt32(data);
                }
            }
            catch
            {
            }
        }

        private void _timer_Elapsed(object stateInfo)
        {
            // While paused (an RDO244 write or a closed window) the tick does nothing, so IsReady
            // and the loading indicator wait for a later tick.
            if (pollingPaused)
            {
                return;
            }

            GetTime();

            if (DateTime.Compare(deviceDate, emptyDate) != 0)
            {
                OnPropertyChanged("DeviceDate");
            }

            isReady = true;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.StopLoading();
        }

        private void GetTime()
        {
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                GetTimeForRDO244();
            }
            else
            {
                ApplicationManager.Instance.Device.GetTime();
            }
        }

        private void GetTimeForRDO244()
        {
            try
            {
                // Resetting to -1 lets the loop and the check below tell which parts arrived
                // during this read.
                year = month = day = hours = minutes = secs = -1;

                ApplicationManager.Instance.Device.man.ClearQueue(false);
                DPByIDGetter dpByIDGetter = new DPByIDGetter(ApplicationManager.Instance.Device);
                // Each request may wait twice the queue timeout; for example, an interval of 500
                // ms gives 1000 ms.
                dpByIDGetter.Requesttimeout = (int)(Timers.QueueTimeoutTimer.Interval * 2);

                // Runs up to ten rounds of all six requests. The condition is checked before each
                // round, so the loop ends once every part is known.
                for (int i = 10; i > 0 && (year == -1 || month == -1 || day == -1 || hours == -1 || minutes == -1 || secs == -1); i--)
                {
                    dpByIDGetter.Run(7);
                    dpByIDGetter.Run(8);
                    dpByIDGetter.Run(9);
                    dpByIDGetter.Run(15);
                    dpByIDGetter.Run(16);
                    dpByIDGetter.Run(17);
                }

                if (year == -1 || month == -1 || day == -1 || hours == -1 || minutes == -1 || secs == -1)
                {
                    return;
                }

                // An impossible combination, such as month 0, makes the DateTime constructor
                // throw, and the catch leaves DeviceDate unchanged.
                deviceDate = new DateTime(year, month, day, hours, minutes, secs);
                OnPropertyChanged("DeviceDate");
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Disposing the timer stops polling; the fields and the device subscription are left to
        /// OnClose.
        /// </summary>
        public void CloseDevice()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
        
        /// <summary>
        /// Neither setter raises a notification; changes are announced with
        /// OnPropertyChanged("DeviceDate") where deviceDate is set.
        /// </summary>
        public DateTime DeviceDate
        {
            get
            {
                return deviceDate;
            }
            set
            {
                deviceDate = value;
            }
        }

        /// <summary>
        /// Starts at the local time the window was created; SetDeviceDate sends this value.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                selectedDate = value;
            }
        }
        
    }
}

/*
 * View model for the main window that mostly mirrors ApplicationManager.Instance. Most flags are
 * computed on each read and refreshed by raising property changes when the manager reports a state
 * update or the start or stop of loading. When ShowLog is on, the status line adds the version,
 * build time, largest response time and a repetition count. Setters that may run off the UI thread
 * marshal their notifications, and some their writes, through MainWindow.Instance's dispatcher.
 * GetSaveDirectory builds the projects folder under the user profile and creates it if needed.
 */
using SOLDERIA.Base;
using SOLDERIA.Helpers;
using System;
using System.Reflection;
using System.IO;

namespace SOLDERIA
{
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created view model.
        /// </summary>
        public static MainWindowViewModel Instance { get; private set; }

        private bool showLog = false;
        private bool isFirstTimeSaved = false;
        private bool isLoading = false;
        private double svVer = 0.0;
        private long maxResponseTime = 0;
        private long repetitions = 0;
        private string log = string.Empty;

        public MainWindowViewModel()
        {
            Instance = this;
            SetEvents();
        }

        /// <summary>
        /// Unsubscribing first keeps one handler per event even when this is called again.
        /// </summary>
        public void SetEvents()
        {
            ApplicationManager.Instance.StartLoadingEvent -= Instance_StartLoadingEvent;
            ApplicationManager.Instance.StopLoadingEvent -= Instance_StopLoadingEvent;
            ApplicationManager.Instance.UpdateApplicationStateEvent -= Instance_UpdateApplicationStateEvent;

            ApplicationManager.Instance.StartLoadingEvent += Instance_StartLoadingEvent;
            ApplicationManager.Instance.StopLoadingEvent += Instance_StopLoadingEvent;
            ApplicationManager.Instance.UpdateApplicationStateEvent += Instance_UpdateApplicationStateEvent;
        }

        void Instance_StopLoadingEvent()
        {
            this.ChangeLoading(false);
        }

        void Instance_StartLoadingEvent()
        {
            this.ChangeLoading(true);
        }

        public void ChangeLoading(bool Loading)
        {
            isLoading = Loading;
            OnPropertyChanged("IsLoading");
        }

        /// <summary>
        /// Only the names are raised; the getters read ApplicationManager each time, so bindings
        /// pick up the new values then.
        /// </summary>
        void Instance_UpdateApplicationStateEvent()
        {
            OnPropertyChanged("IsDeviceConnected");
            OnPropertyChanged("IsProjectOpen");
            OnPropertyChanged("ApplicationStatement");
            OnPropertyChanged("IsProjectSaved");
            OnPropertyChanged("IsDeviceConnectedUL");
            OnPropertyChanged("IsProjectOpenUL");
            OnPropertyChanged("IsPdfFeatureAvailable");
            OnPropertyChanged("IsImportDeviceAvailable");
            OnPropertyChanged("IsDeviceEditorAvailable");
        }
        //Tab info visiblity
        public bool IsSpecialist
        {
            get
            {
                return ApplicationManager.Instance.IsSpecialist;
            }
        }

        /// <summary>
        /// True only when a project is open and the user is a specialist.
        /// </summary>
        public bool IsProjectOpenUL
        {
            get
            {
                return ApplicationManager.Instance.IsProjectOpen && ApplicationManager.Instance.IsSpecialist;
            }
        }

        public bool IsDeviceConnectedUL
        {
            get
            {
                return ApplicationManager.Instance.IsDeviceConnected && ApplicationManager.Instance.IsSpecialist;
            }
        }

        public bool IsDeviceConnected
        {
            get
            {
                return ApplicationManager.Instance.IsDeviceConnected;
            }
        }

        public bool IsProjectOpen
        {
            get
            {
                return ApplicationManager.Instance.IsProjectOpen;
            }
        }

        public bool IsPdfFeatureAvailable
        {
            get
            {
                return ApplicationManager.Instance.IsProjectOpen && !ApplicationManager.Instance.IsOfflineMode;
            }
        }

        /// <summary>
        /// Both this flag and IsDeviceEditorAvailable depend only on the current language being
        /// DEUTSH.
        /// </summary>
        public bool IsImportDeviceAvailable
        {
            get
            {
               return ApplicationManager.Instance.ActualLanguage == Enums.EnumLanguages.DEUTSH;
            }
        }

        public bool IsDeviceEditorAvailable{
            get{
                return ApplicationManager.Instance.ActualLanguage == Enums.EnumLanguages.DEUTSH;
            }
        }

        public bool IsProjectSaved
        {
            get
            {
                return ApplicationManager.Instance.IsProjectSaved;
            }
        }
        //Logging
        public bool ShowLog
        {
            get { return showLog; }
            set
            {
                showLog = value;
                OnPropertyChanged("ApplicationStatement");
            }
        }

        public string ApplicationStatement
        {
            get
            {
                // For example, with AppVersion 1.5, a maximum of 120 ms and 3 repetitions, the
                // tail reads 'EC-com version: 1.50 | Build Time: ... <Max Response Time: 120ms |
                // Repetitions: 3>'. Format index 4 places BuildTime before the other two values.
                if (ShowLog)
                    return String.Format("{0} | EC-com version: {1:0.00} | Build Time: {4}  <Max Response Time: {2}ms | Repetitions: {3}>", 
                        ApplicationManager.Instance.ApplicationStatement, 
                        ApplicationManager.AppVersion, 
                        MaxResponseTime, 
                        Repetitions, 
                        BuildTime);
                return ApplicationManager.Instance.ApplicationStatement;
            }
        }

        public bool IsSuperuser
        {
            get
            {
                return ApplicationManager.Instance.IsSuperuser;
            }
        }

        public bool IsFirstTimeSaved
        {
            get { return isFirstTimeSaved; }
            set
            {
                isFirstTimeSaved = value;
                OnPropertyChanged("IsFirstTimeSaved");
            }
        }
        //Animation
        public bool IsLoading
        {
            get { return isLoading; }
            // Setting this directly raises no notification; ChangeLoading is the path that updates
            // the binding.
            set { isLoading = value; }
        }
        //System infos
        public string GetSaveDirectory()
        {
            // Works up from the roaming ApplicationData folder to the user profile folder and
            // makes sure the Projects folder exists there.
            System.Environment.SpecialFolder path = System.Environment.SpecialFolder.ApplicationData;
            string pathstr = System.Environment.GetFolderPath(path);
            var result = Directory.GetParent(pathstr).FullName;

            // Windows
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                // On major version 6 or higher the Projects folder sits in the grandparent of
                // ApplicationData.
                pathstr = Directory.GetParent(pathstr).FullName;
            }

            //pre-vista, and Windows from the parent above
            result = Directory.GetParent(pathstr).FullName;
            // For example, on major version 6, ...\Profile\AppData\Roaming climbs to
            // ...\Profile\AppData and then to ...\Profile, giving ...\Profile\SOLDERIA Service
            // Tool\Projects.
            result += "\\SOLDERIA Service Tool\\Projects";
            if (!Directory.Exists(result))
                Directory.CreateDirectory(result);
            return result;
        }

        public double SvVer
        {
            get
            {
                return svVer;
            }
            set
            {
                // Notifies only on a real change and queues the notification on the main window's
                // dispatcher; with no main window, nothing is raised.
                if (svVer != value)
                {
                    svVer = value;
                    MainWindow.Instance?.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged("ApplicationStatement"); }));
                }
            }
        }

        public long MaxResponseTime
        {
            get
            {

                return maxResponseTime;
            }
            set
            {
                // Keeps the largest value seen. The comparison runs on the caller's thread, but
                // the write happens later on the UI thread, so with no main window the new value
                // is never stored.
                if (maxResponseTime < value)
                {
                    MainWindow.Instance?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        maxResponseTime = value;
                        OnPropertyChanged("ApplicationStatement");
                    }));
                }
            }
        }

        public long Repetitions
        {
            get
            {
                return repetitions;
            }
            set
            {
                // Invoke blocks the caller until the UI thread has stored the value and raised the
                // change; with no main window, the value is dropped.
                MainWindow.Instance?.Dispatcher.Invoke(new Action(() => { repetitions = value; OnPropertyChanged("ApplicationStatement"); }));
            }
        }

        public string BuildTime
        {
            get
            {
                // Reads the assembly file again on every get and formats the result in local time
                // as hours, minutes, day, month and year.
                return GetLinkerTime(Assembly.GetExecutingAssembly()).ToString("HH:mm dd.MM.yyyy");
            }
        }

        // Helper part

           private static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
            {
                var filePath = assembly.Location;
                // In the PE format, offset 60 of the DOS header holds the file offset of the PE
                // header, whose TimeDateStamp sits 8 bytes in, after the 4-byte signature and two
                // 2-byte fields.
                const int c_PeHeaderOffset = 60;
                const int c_LinkerTimestampOffset = 8;

                // Only the first 2048 bytes are read, so the PE header offset plus 12 must fall
                // inside them; for example, a header at 128 puts the timestamp at bytes 136 to
                // 139.
                var buffer = new byte[2048];

                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    stream.Read(buffer, 0, 2048);

                var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
                var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                // The stamp counts seconds since the Unix epoch in UTC and is converted to the
                // given zone, which defaults to local time.
                var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

                var tz = target ?? TimeZoneInfo.Local;
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

                return localTime;
            }


            public string Log
            {
                get {
                    return this.log;
                }
                set
                {
                    this.log = value;
                    MainWindow.Instance?.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged("ApplicationStatement"); }));
                    
                }
            }
    }
}

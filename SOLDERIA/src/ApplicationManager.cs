/*
 * A single shared instance holds the service tool's connection, device, project and user state,
 * and raises events so that views can refresh. Setters for IsOfflineMode, IsDeviceConnected,
 * IsProjectOpen, IsProjectSaved, ApplicationStatement, ApplicationUsers and CurrentUser call
 * UpdateApplicationState, which fires UpdateApplicationStateEvent. Connect builds a DeviceBase or
 * reuses the modem one, then derives the device file name and controller type. It also hooks
 * disconnect notices, which are throttled before they reach DisconnectEvent. LastModem and
 * DeviceAdress are backed by application settings: every get reads them and every set saves them.
 * Device text translations are loaded from resource files at construction, and an access log is
 * kept in a text file.
 */
using SOLDERIA.Communication;
using SOLDERIA.Data;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLDERIA
{
    /// <summary>
    /// Creation and replacement of the shared instance both happen inside m_oPadLock, in Instance
    /// and in ResetAppInstance.
    /// </summary>
    public sealed class ApplicationManager
    {
        #region Variables
        /// <summary>
        /// Stays null until Instance is first read; ResetAppInstance sets it back to null so that
        /// the next read builds a fresh object.
        /// </summary>
        private static ApplicationManager m_oInstance = null;
        private static readonly Object m_oPadLock = new Object();

        private int m_nCounter;
        /// <summary>
        /// Volatile, so a write from one thread is seen by reads on other threads without taking
        /// the lock.
        /// </summary>
        public volatile bool DuringStartModemConnection = false;

        /// <summary>
        /// Per-process override in milliseconds; a null or non-positive value is ignored by
        /// ResponseTimeout.
        /// </summary>
        private static int? temporaryResponseTimeout;
        public static int? TemporaryResponseTimeout
        {
            get { return temporaryResponseTimeout; }
            set { temporaryResponseTimeout = value; }
        }

        /// <summary>
        /// Returns a value in milliseconds by priority. For example, an override of 5000 gives
        /// 5000; an override of 0 falls through, and then 20000 is returned with a modem connected
        /// or 2000 otherwise. Reading Instance here creates the singleton if it does not exist yet.
        /// </summary>
        public static int ResponseTimeout
        {
            get
            {
                if (TemporaryResponseTimeout.HasValue)
                {
                    if (TemporaryResponseTimeout.Value > 0)
                        return TemporaryResponseTimeout.Value;
                }

                if (Instance != null && Instance.IsModemConnected)
                {
                    return 20 * 1000; // 20s
                }

                return 2 * 1000; // 2s 
            }
        }

        /// <summary>
        /// These four values start empty and can be set only from inside the assembly.
        /// </summary>
        public string LastModemNumber { get; internal set; } = string.Empty;
        public string LastModemAPN { get; internal set; } = string.Empty;
        public string LastModemIpAddress { get; internal set; } = string.Empty;
        public string LastModemPort { get; internal set; } = string.Empty;

        /// <summary>
        /// Same base path as LogFilePath; AddAccessControlText creates this folder when it is
        /// missing.
        /// </summary>
        private readonly string LogFileDirectory = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName + @"\SOLDERIA Service Tool\Log";
        /// <summary>
        /// Log.txt sits in the parent of the roaming ApplicationData folder, under "SOLDERIA
        /// Service Tool\Log". AddAccessControlText, ClearAccessControl and ReadAccessControl all
        /// use this path.
        /// </summary>
        private readonly string LogFilePath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName + @"\SOLDERIA Service Tool\Log\Log.txt";

        /// <summary>
        /// When true, Connect reports success without trying to open the port.
        /// </summary>
        private bool isOfflineMode;
        private bool isModemConnected;
        private bool isIpModem;
        /// <summary>
        /// Defaults to 6; the SoftwareVersion getter rounds to two decimals, so 6.456 reads back as
        /// 6.46.
        /// </summary>
        private double softwareVersion = 6;
        /// <summary>
        /// Keys are stored lowercased by SetDeviceTranslations, so lookups must use lowercase keys.
        /// </summary>
        private Dictionary<string, string> deviceTranslateDictionary;

        private int lastModem;
        private int deviceAdress;
        private string deviceName;
        private DeviceBase device;
        private string comPort;
        private bool isWriteToDevice;
        private string deviceFileName;
        private string applicationStatement = string.Empty;
        /// <summary>
        /// Default in milliseconds, replaced from the saved TimeoutInterval setting right after
        /// Instance constructs the object.
        /// </summary>
        private int timeoutInterval = 1000;

        private DevicesEnum deviceType;
        private bool isDeviceConnected;
        private bool isProjectOpen;
        private string savedProjectName;
        private bool isProjectSaved;
        private bool isStandardApplication;

        private SolderiaProject project;
        private List<User> applicationUsers;
        private User currentUser;

        public bool IsSpecialWindowOpened = false;
        public bool IsGrabRunned = false;

        private ControllerTypeEnum controllerTypeName;
        public bool AlwaysDisplayed;
        public int RefreshInterval = 10;
        public List<int> NotAcceptedDatapoints = new List<int>();
        public bool IsAcceptWindowDatapoints = true;
        #endregion Variables

        #region Events
        public delegate void LoadingDelegate();
        /// <summary>
        /// Raised by StartLoading and StopLoading. During the constructor no handler can be
        /// attached yet, so the first translation load raises nothing.
        /// </summary>
        public event LoadingDelegate StartLoadingEvent;
        public event LoadingDelegate StopLoadingEvent;
        /// <summary>
        /// Raised from Man_DeviceDisconnected with a null sender and null arguments.
        /// </summary>
        public event EventHandler DisconnectEvent;
        public delegate void UpdateApplicationStateDelegate();
        public event UpdateApplicationStateDelegate UpdateApplicationStateEvent;
        public delegate void StopSendingToDeviceDelegate();
        /// <summary>
        /// Each set of IsWriteToDevice raises one of these two events, even when the value does not
        /// change.
        /// </summary>
        public event StopSendingToDeviceDelegate StopSendingToDevice;
        public delegate void StartSendingToDeviceDelegate();
        public event StartSendingToDeviceDelegate StartSendingToDevice;
        #endregion Events

        #region Constructor
        /// <summary>
        /// Translations are loaded while ActualLanguage still holds the enum default. Assigning
        /// DeviceAdress and LastModem through their setters writes the values straight back to
        /// settings and saves them, so every construction saves settings twice.
        /// </summary>
        public ApplicationManager()
        {
            SetDeviceTranslations();

            DeviceAdress = (int)Properties.Settings.Default["DeviceAdress"];
            LastModem = (int)Properties.Settings.Default["LastModem"];
        }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Singleton class instance.
        /// </summary>
        public static ApplicationManager Instance
        {
            get
            {
                // lock trhead for thread safety.
                lock (m_oPadLock)
                {
                    // Create only a new instance off it doesn't exit yet.
                    if (m_oInstance == null)
                    {
                        // Set the inital values in the constructor.
                        m_oInstance = new ApplicationManager();
                        // Set through the internal setter after construction; Convert.ToInt32
                        // throws if the stored setting cannot be converted.
                        m_oInstance.TimeoutInterval = Convert.ToInt32(Properties.Settings.Default["TimeoutInterval"]);
                    }
                    // Return back the singleton instance.
                    return m_oInstance;
                }
            }
        }

        /// <summary>
        /// Replaces the singleton but carries over the language and user from this object.
        /// SetDefaultAppStatement then runs on this old object, not on the new one. The swap
        /// happens inside m_oPadLock, and the new instance is made by Instance, so it reads the
        /// saved TimeoutInterval.
        /// </summary>
        public void ResetAppInstance()
        {
            // Instance, called inside this block, takes the same lock on the same thread, which
            // Monitor allows because it is reentrant.
            lock (m_oPadLock)
            {
                if (m_oInstance != null)
                {
                    EnumLanguages currentLanguage = this.ActualLanguage;
                    User currentUser = this.CurrentUser;

                    // Clearing the field makes Instance construct a new object, which re-reads
                    // settings and builds its translations before the language is copied on the
                    // next line.
                    m_oInstance = null;
                    Instance.ActualLanguage = currentLanguage;
                    Instance.CurrentUser = currentUser;
                }
            }

            SetDefaultAppStatement();
        }

        public bool IsOfflineMode
        {
            get { return isOfflineMode; }
            set
            {
                isOfflineMode = value;
                UpdateApplicationState();
            }
        }

        public double SoftwareVersion
        {
            get { return Math.Round(softwareVersion, 2); }
            set
            {
                softwareVersion = value;
                // Passes the unrounded value to the main window view model, but only when that
                // view model exists.
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.SvVer = value;
            }
        }

        public bool IsModemConnected
        {
            get { return isModemConnected; }
            set { isModemConnected = value; }
        }

        public bool IsIpModem
        {
            get { return isIpModem; }
            set { isIpModem = value; }
        }

        public Dictionary<string, string> DeviceTranslateDictionary
        {
            get { return deviceTranslateDictionary; }
        }

        public int LastModem
        {
            get
            {
                // Every read goes back to settings, so the field only mirrors the most recent
                // read.
                lastModem = (int)Properties.Settings.Default["LastModem"];
                return lastModem;
            }
            set
            {
                lastModem = value;
                // The value is persisted at once with Save on every assignment.
                Properties.Settings.Default["LastModem"] = lastModem;
                Properties.Settings.Default.Save();
            }
        }

        public int DeviceAdress
        {
            get
            {
                // Like LastModem, every read goes back to settings rather than the cached field.
                deviceAdress = (int)Properties.Settings.Default["DeviceAdress"];
                return deviceAdress;
            }
            set
            {
                deviceAdress = value;
                Properties.Settings.Default["DeviceAdress"] = deviceAdress;
                Properties.Settings.Default.Save();
            }
        }

        public string DeviceName
        {
            get { return deviceName; }
        }

        public DeviceBase Device
        {
            get { return device; }
            set { device = value; }
        }

        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        public bool IsWriteToDevice
        {
            get { return isWriteToDevice; }
            set
            {
                isWriteToDevice = value;
                // true raises StopSendingToDevice and false raises StartSendingToDevice, both with
                // null-safe invocation.
                if (isWriteToDevice)
                {
                    StopSendingToDevice?.Invoke();
                }
                else
                {
                    StartSendingToDevice?.Invoke();
                }
            }
        }

        public string DeviceFileName
        {
            get { return deviceFileName; }
            set { deviceFileName = value; }
        }

        public DevicesEnum DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        public bool IsDeviceConnected
        {
            get { return isDeviceConnected; }
            set
            {
                isDeviceConnected = value;
                UpdateApplicationState();
            }
        }

        public bool IsProjectOpen
        {
            get { return isProjectOpen; }
            set
            {
                isProjectOpen = value;
                UpdateApplicationState();
            }
        }

        public string SavedProjectName
        {
            get { return savedProjectName; }
            set { savedProjectName = value; }
        }

        public bool IsProjectSaved
        {
            get { return isProjectSaved; }
            set
            {
                isProjectSaved = value;
                UpdateApplicationState();
            }
        }

        public bool IsStandardApplication
        {
            get { return isStandardApplication; }
            set { isStandardApplication = value; }
        }

        public string ApplicationStatement
        {
            get { return applicationStatement; }
            set
            {
                applicationStatement = value;
                UpdateApplicationState();
            }
        }

        public SolderiaProject Project
        {
            get { return project; }
            set { project = value; }
        }

        public List<User> ApplicationUsers
        {
            get { return applicationUsers; }
            set
            {
                applicationUsers = value;
                UpdateApplicationState();
            }
        }

        public User CurrentUser
        {
            get
            {
                // Lazy fallback: User.LastUsed if set, otherwise User.DefaultUser. This assignment
                // goes to the field directly, so no state event fires; only the setter raises one.
                if (currentUser == null)
                {
                    if (User.LastUsed != null)
                        currentUser = User.LastUsed;
                    else
                        currentUser = User.DefaultUser;
                }
                return currentUser;
            }
            set
            {
                currentUser = value;
                UpdateApplicationState();
            }

        }

        public bool IsSuperuser
        {
            get
            {
                // The levels nest: IsSuperuser accepts only MANUFACTURER, IsSpecialist adds
                // SPECIALIST, and IsUser adds USER. Any other IsAdmin value makes all three false.
                if (this.CurrentUser.IsAdmin == (int)UserLevelEnum.MANUFACTURER)
                    return true;
                else
                    return false;
            }
        }

        public bool IsSpecialist
        {
            get
            {
                if (this.CurrentUser.IsAdmin == (int)UserLevelEnum.MANUFACTURER || this.CurrentUser.IsAdmin == (int)UserLevelEnum.SPECIALIST)
                    return true;
                else
                    return false;
            }
        }

        public bool IsUser
        {
            get
            {
                if (this.CurrentUser.IsAdmin == (int)UserLevelEnum.USER || this.CurrentUser.IsAdmin == (int)UserLevelEnum.MANUFACTURER || this.CurrentUser.IsAdmin == (int)UserLevelEnum.SPECIALIST)
                    return true;
                else
                    return false;
            }
        }

        public bool IsROUser
        {
            get
            {
                return true;
            }
        }

        public ControllerTypeEnum ControllerTypeName
        {
            get { return controllerTypeName; }
            set
            {
                controllerTypeName = value;
            }
        }

        /// <summary>
        /// RDO244 gives 54 whatever controllerTypeName holds. Otherwise DIRECTLY_CONNECTED gives
        /// 50, and every other controller type, including RCM300, gives 51.
        /// </summary>
        public int ControllerType
        {
            get
            {
                // The RDO 244 is the controller no. 54
                if (deviceType == DevicesEnum.RDO244)
                    return 54;

                if (controllerTypeName == ControllerTypeEnum.DIRECTLY_CONNECTED)
                {
                    return 50;
                }
                else
                {
                    return 51;

                }
            }
        }

        public int NumberHeatingCircuits { get; set; }
        public bool? IsExtSupport { get; set; }
        public int NumberBoilerCircuits { get; set; }
        public int NumberDHWCircuits { get; set; }

        public EnumLanguages ActualLanguage { get; set; }

        public int TimeoutInterval
        {
            get { return timeoutInterval; }
            internal set { timeoutInterval = value; }
        }
        public bool DatapointCollectionRunned { get; set; } = false;

        public bool OldModemInit { get; internal set; }
        public int LastModemType { get; internal set; }
        public bool PrepareForLoad { get; internal set; }
        #endregion Public methods

        #region Private methods
        public void SetDefaultAppStatement()
        {
            // Builds the resource "Project" label, then ": " and the name. Because the property
            // setter is used, the state event fires even when the result is empty.
            if (this.project != null && !String.IsNullOrEmpty(this.project.ProjectName))
                this.ApplicationStatement = Resources.Resources.Project + ": " + this.project.ProjectName;
            else
                this.ApplicationStatement = String.Empty;
        }

        /// <summary>
        /// Wraps the load in StartLoading and StopLoading. The dictionary is replaced before the
        /// language check, so DEUTSH leaves it empty. Otherwise the English base file is read, the
        /// language file is appended after a newline, and each "key=value" line is added under its
        /// lowercased key. A later line with the same key overwrites an earlier one, so entries
        /// from the language file win. For example, "Pump=Pumpe" becomes key "pump".
        /// </summary>
        public void SetDeviceTranslations()
        {
            StartLoading();

            deviceTranslateDictionary = new Dictionary<string, string>();

            if (this.ActualLanguage == EnumLanguages.DEUTSH) { StopLoading(); return; }


            // Encoding.Default is used unless the file starts with a byte order mark, because
            // detection is on.
            using (StreamReader sr = new StreamReader("Resources/DeviceResources/ENGLISH_newDict.txt", Encoding.Default, true))
            {
                string s = sr.ReadToEnd();
                sr.Close();
                // GetNewTranslation returns an empty string when there is no language file, and
                // then only English entries are loaded.
                string[] textdata = Regex.Split(s + "\n" + this.GetNewTranslation(this.ActualLanguage), "\n");
                foreach (string line in textdata)
                {
                    try
                    {
                        string[] pair = Regex.Split(line, "=");
                        // Lines with no "=" or with more than one are skipped, since the split
                        // must give exactly two parts.
                        if (pair.Length == 2)
                        {
                            if (!deviceTranslateDictionary.ContainsKey(pair[0].ToLower()))
                            {
                                deviceTranslateDictionary.Add(pair[0].ToLower(), pair[1].TrimEnd().Replace(Environment.NewLine, String.Empty));
                            }
                            else
                            {
                                deviceTranslateDictionary[pair[0].ToLower()] = pair[1].Replace(Environment.NewLine, String.Empty);
                            }
                        }
                    }
                    catch { }
                }
            }

            StopLoading();
        }

        /// <summary>
        /// Builds the file name from the enum name plus "_newDict.txt" and returns the whole file
        /// text. It returns an empty string for DEUTSH or when the file does not exist.
        /// </summary>
        private string GetNewTranslation(EnumLanguages actualLanguage)
        {
            string newLanguage = string.Empty;
            string fileName = string.Empty;

            if (actualLanguage == EnumLanguages.DEUTSH)
                return newLanguage;

            fileName = actualLanguage.ToString() + "_newDict.txt";

            if (System.IO.File.Exists("Resources/DeviceResources/" + fileName))
            {
                using (StreamReader sr = new StreamReader("Resources/DeviceResources/" + fileName, Encoding.Default, true))
                {
                    newLanguage = sr.ReadToEnd();
                    sr.Close();
                }
            }

            return newLanguage;
        }

        private void UpdateApplicationState()
        {
            // Handlers run synchronously on whichever thread changed the property.
            if (UpdateApplicationStateEvent != null)
            {
                UpdateApplicationStateEvent();
            }
        }

        /// <summary>
        /// Creates the folder and an empty file if needed, then appends text as one line. The file
        /// is opened and closed on every call.
        /// </summary>
        public void AddAccessControlText(string text)
        {

            if (!Directory.Exists(LogFileDirectory))
            {
                Directory.CreateDirectory(LogFileDirectory);
            }

            if (!File.Exists(LogFilePath))
            {
                File.CreateText(LogFilePath).Close();
            }

            StreamWriter writer = new StreamWriter(LogFilePath, true);
            writer.WriteLine(text);
            writer.Close();
        }

        public void ClearAccessControl()
        {
            if (File.Exists(LogFilePath))
            {
                // File.Create overwrites the existing file with an empty one; nothing happens if
                // the file does not exist.
                File.Create(LogFilePath).Close();
            }
        }

        /// <summary>
        /// Returns the log with newest lines first. File.ReadAllText throws if Log.txt is missing.
        /// For example, "a NL b NL" splits into "a", "b", "" and reverses to "", "b", "a", giving
        /// "NL b NL a NL", which starts with a blank line.
        /// </summary>
        public string ReadAccessControl()
        {

            List<string> lines = new List<string>(File.ReadAllText(LogFilePath).Split(new string[] { Environment.NewLine }, StringSplitOptions.None));
            lines.Reverse();
            string newLines = string.Empty;

            foreach (string line in lines)
            {
                newLines = newLines + line + Environment.NewLine;
            }

            return newLines;
        }
        #endregion Private methods

        #region Device connection and other method for handling the com port
        /// <summary>
        /// Over a modem, the existing DeviceBase is reused with its port open; nothing is closed or
        /// opened here. The modem path sets IsDeviceConnected, which raises
        /// the state update event. The serial path sets only the field, so no event is raised
        /// there.
        /// </summary>
        public bool Connect(string portName, DevicesEnum dev, double ver = 6, bool highSpeed = false)
        {
            // Assigns the field directly, so MainWindowViewModel.SvVer is not updated here, unlike
            // with the SoftwareVersion setter.
            this.softwareVersion = ver;
            int result = 0;

            // On the serial path the previous device is closed before it is replaced; a modem
            // keeps its device and port.
            if (this.device != null && !isModemConnected)
            {
                this.device.CloseDevice();
            }

            // 9600 baud by default, or 115200 when highSpeed is set; 8 data bits, no parity and
            // one stop bit are used below.
            int speed = 9600;

            if (highSpeed)
            {
                speed = 115200;
            }

            if (!isModemConnected)
                this.device = new DeviceBase(portName, speed, Parity.None, 8, StopBits.One);

            this.deviceType = dev;
            this.deviceName = dev.ToString();
            // Only the whole part of the version is used, so RCM311 with version 6.7 gives
            // "RCM311V6.edf".
            this.deviceFileName = this.deviceName + "V" + Math.Floor(ver).ToString() + ".edf";
            // Reset on every connect; only RCM311 is switched to RCM300.
            this.controllerTypeName = ControllerTypeEnum.DIRECTLY_CONNECTED;

            if (dev == DevicesEnum.RCM311)
                this.controllerTypeName = ControllerTypeEnum.RCM300;

            // Disconnect notices from the device's man member are routed to
            // Man_DeviceDisconnected.
            device.man.DeviceDisconnected += Man_DeviceDisconnected;

            // result stays 0 in this method, so this check never returns early.
            if (result != 0)
                return false;
            if (isModemConnected)
            {
                this.comPort = portName;
                this.IsDeviceConnected = true;
                return true;
            }
            else if (this.IsOfflineMode || this.device.OpenDevice())
            {
                this.comPort = portName;
                this.isDeviceConnected = true;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Starts as DateTime.MinValue, so the first notice always passes the throttle.
        /// </summary>
        DateTime lastDisconnectEvent;

        private void Man_DeviceDisconnected()
        {
            // Notices within 100 seconds of the last raised event are dropped, and the timestamp
            // moves only when an event is raised. With notices at 0 s, 50 s and 120 s, the first
            // and third raise DisconnectEvent.
            if ((DateTime.Now - lastDisconnectEvent).TotalSeconds < 100)
            {
                return;
            }
            if (DisconnectEvent != null)
            {
                DisconnectEvent(null, null);
            }
            lastDisconnectEvent = DateTime.Now;
        }

        /// <summary>
        /// Closes the device but keeps the object referenced. The IsDeviceConnected setter raises
        /// the state event, and CommunicationManager.LastAction is cleared.
        /// </summary>
        public void Disconnect()
        {
            if (this.device != null)
            {
                this.device.CloseDevice();
            }
            this.deviceType = DevicesEnum.NONE;
            this.comPort = null;
            this.IsDeviceConnected = false;
            CommunicationManager.LastAction = null;
        }
        /// <summary>
        /// Both loading helpers do nothing when no handler is attached.
        /// </summary>
        public void StartLoading()
        {
            if (StartLoadingEvent != null)
            {
                StartLoadingEvent();
            }
        }

        public void StopLoading()
        {
            if (StopLoadingEvent != null)
            {
                StopLoadingEvent();
            }
        }

        public static string AppVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return String.Format("{0}.{1}", version.Major, version.Minor);
            }
        }
        #endregion
    }
}

/*
 * Drives the project window's device connection: it picks a serial port and device type, either
 * from the user or by scanning every available port, reads the device's software version, and
 * loads modem setups from modem.ini. The scans connect through the shared ApplicationManager, ask
 * each port for its controller type and then wait. The reply arrives in dev_PrepairedDataEvent,
 * which writes the answering port into the com field and signals typeAnswered. FindAllDevices
 * chains the scans and stops once com is set. Device address, software version and controller type
 * live in ApplicationManager, so they are shared with the rest of the program.
 */
using SOLDERIA.Base;
using SOLDERIA.Communication;
using SOLDERIA.DevCommands;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SOLDERIA.WindowsModels
{
    public class ProjectWindowModel : BaseViewModel
    {
        string loadedPath = string.Empty;
        private string deviceXmlPath;
        /// <summary>
        /// Last software version reported; zero means unknown. Only UnsetSvVer and the handlers'
        /// digit-parsing path write it without going through the SvVer check.
        /// </summary>
        double svVer = 0;
        bool isNew;
        bool isOpen;
        bool isReady;
        /// <summary>
        /// Device type from the last controller-type reply or from DeviceFinder; it is exposed
        /// read-only as LastDevice and copied into selectedDevice when a scan succeeds.
        /// </summary>
        DevicesEnum device;
        /// <summary>
        /// Port name where a device answered; null or empty means nothing found yet. It is volatile
        /// so that a write made in an event handler is seen by the scan loop's read.
        /// </summary>
        public volatile string com = string.Empty;
        public bool IsSpecialist 
        {
            get { return ApplicationManager.Instance.IsSpecialist; }
        }


        /// <summary>
        /// Backed by ApplicationManager, so the address is shared program-wide; the scans send
        /// their controller-type query to this address.
        /// </summary>
        public int DeviceAdress
        {
            get
            {
                return ApplicationManager.Instance.DeviceAdress;
            }

            set
            {
                ApplicationManager.Instance.DeviceAdress = value;
                OnPropertyChanged("DeviceAdress");
            }

        }

        public int MaxDeviceAddress
        {
            // Returns 200 whichever device is selected; the SelectedDevice setter clamps
            // DeviceAdress to this value.
            get
            {
                if (!IsECRSelected)
                {
                    return 200;
                }
                else
                {
                    return 200;
                }
            }
        }

        public int LastModem
        {
            get
            {
                return ApplicationManager.Instance.LastModem;
            }

            set
            {
                ApplicationManager.Instance.LastModem = value;
            }
        }

        public string LoadedPath
        {
            get { return loadedPath; }
            set { loadedPath = value; }
        }
        public string DeviceXmlPath
        {
            get { return deviceXmlPath; }
            set
            {
                deviceXmlPath = value;
                OnPropertyChanged("DeviceXmlPath");
            }
        }

        /// <summary>
        /// This is the only way back to zero, because the SvVer setter ignores values of zero or
        /// less.
        /// </summary>
        public void UnsetSvVer()
        {
            svVer = 0;
        }
        public double SvVer
        {

            get { return svVer; }
            // A value of zero or less is ignored, which leaves the old version and
            // ApplicationManager.SoftwareVersion unchanged; for example, setting 0 after 3 keeps
            // 3.
            set
            {
                if (value > 0)
                {
                    svVer = value;
                    ApplicationManager.Instance.SoftwareVersion = svVer;
                    OnPropertyChanged("SvVer");
                }

            }
        }

        public bool IsNew
        {
            get
            {
                return isNew;
            }

            set
            {
                isNew = value;
                OnPropertyChanged("IsNew");
            }
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }

            set
            {
                isOpen = value;
                OnPropertyChanged("IsOpen");
            }
        }
        public bool IsReady
        {
            get
            {
                return isReady;
            }

            set
            {
                isReady = value;
                OnPropertyChanged("IsReady");
            }
        }

        public DevicesEnum LastDevice
        {
            get
            {
                return device;
            }
        }

        string selectedComPort;
        public string SelectedComPort
        {
            get
            {
                return selectedComPort;
            }
            set
            {
                selectedComPort = value;
            }
        }

        DevicesEnum selectedDevice;
        public DevicesEnum SelectedDevice
        {
            get
            {
                return selectedDevice;
            }

            // After a device change the address is clamped, so a DeviceAdress of 250 becomes 200.
            // MaxDeviceAddress is announced last so bindings pick up the limit.
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");

                if (DeviceAdress > MaxDeviceAddress)
                {
                    DeviceAdress = MaxDeviceAddress;
                }
                OnPropertyChanged("MaxDeviceAddress");
            }

        }


        /// <summary>
        /// Re-queried from CommunicationHelper on every read, so each scan sees the ports present
        /// at that moment.
        /// </summary>
        public List<string> PortsAvailable
        {
            get
            {
                return CommunicationHelper.GetAvailablePorts();
            }
        }

     
        /// <summary>
        /// Written by IsDeviceAvailable as empty or a resource message; neither those writes nor
        /// this setter raise a property change.
        /// </summary>
        string error = string.Empty;
        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                error = value;
            }
        }
        /// <summary>
        /// Maps each modem name to its command strings in send order. Only PrepareModemData fills
        /// it, and it fills ModemNames in the same order.
        /// </summary>
        Dictionary<string, List<string>> myModems = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> MyModems
        {
            get
            {
                return myModems;
            }

            set
            {
                myModems = value;
                OnPropertyChanged("MyModems");
            }
        }
        List<string> modemNames = new List<string>();
        public List<string> ModemNames
        {
            get
            {
                return modemNames;
            }

            set
            {
                modemNames = value;
                OnPropertyChanged("ModemNames");
            }
        }
        bool IsECRSelected
        {
            get
            {
                if (SelectedDevice == DevicesEnum.ECR3xx ||
                    SelectedDevice == DevicesEnum.ECR4xx ||
                    SelectedDevice == DevicesEnum.ECR4x2
                    )
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Get Modem Data from file and populate value in ModemNames and MyModems properties
        /// </summary>
        public void PrepareModemData()
        {
            // Both lists are cleared and refilled in place rather than replaced, so no property
            // change notification is raised.
            myModems.Clear();
            modemNames.Clear();
            // modem.ini is read from the executable's folder. A missing file makes the
            // StreamReader constructor throw, and this method does not catch it.
            using (StreamReader re = new StreamReader(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)+ "\\modem.ini"))
            {
                string input = re.ReadToEnd();
                // Each match runs lazily from a "Modem" text to the next "DSRaendern", which gives
                // one block per modem; text outside such pairs is ignored.
                Regex modemRegex = new Regex(@"(Modem)(.*?)(DSRaendern)", RegexOptions.Singleline);
                // if not use RegexOptions.Singleline line breaks (\r\n) are considered an endpoint and there is no match
                MatchCollection modems = modemRegex.Matches(input);
                
                foreach (Match match in modems)
                {
                    List<string> modem = new List<string>();
                    string oneModem = match.ToString();
                    // Each field value is the text after its key up to the next carriage return,
                    // so the file needs CRLF line endings. A missing key, or one with no following
                    // \r, yields an empty string; a line Bezeichnung=X\r gives the name X.
                    string name = new Regex(@"(Bezeichnung=)(.*?)(\r)", RegexOptions.Singleline).Match(oneModem).Groups[2].ToString();
                    string factorySettings = new Regex(@"(Werkskonfigurationladen=)(.*?)(\r)", RegexOptions.Singleline).Match(oneModem).Groups[2].ToString();
                    if (!string.IsNullOrEmpty(factorySettings))
                    {
                        modem.Add(factorySettings);
                    }
                    // Every AT-Befehle line in the block is taken in file order. The inner regex
                    // keeps what follows the first "=" up to the line end, so a line
                    // AT-Befehle1=ATZ\r contributes ATZ; empty values are skipped.
                    var atCommands = new Regex(@"(AT-Befehle)(.*?)(\r)", RegexOptions.Singleline).Matches(oneModem);
                    foreach (Match command in atCommands)
                    {
                        string oneAT = command.ToString();
                        string atCommand = new Regex(@"(=)(.*?)(\r)", RegexOptions.Singleline).Match(oneAT).Groups[2].ToString();
                        if (!string.IsNullOrEmpty(atCommand))
                        {
                            modem.Add(atCommand);
                        }
                    }

                    
                    string saveconf = new Regex(@"(Konfigurationspeichern=)(.*?)(\r)", RegexOptions.Singleline).Match(oneModem).Groups[2].ToString();
                    string modeminit = new Regex(@"(Modeminitialisieren=)(.*?)(\r)", RegexOptions.Singleline).Match(oneModem).Groups[2].ToString();

                    // Per modem, the send order is factorySettings, then each AT command, then
                    // saveconf, then modeminit, and only non-empty values are added.
                    if (!string.IsNullOrEmpty(saveconf))
                    {
                        modem.Add(saveconf);
                    }

                    if (!string.IsNullOrEmpty(modeminit))
                    {
                        modem.Add(modeminit);
                    }


                    // Dictionary.Add throws on a duplicate name, including two unnamed blocks that
                    // share the empty key. Modems added before the throw stay loaded and later
                    // blocks are not read.
                    myModems.Add(name, modem);
                    modemNames.Add(name);
                }
            }
        }


        #region Window Event Handlers
        /// <summary>
        /// Sets create mode, with IsNew true and IsOpen false; OpenWindowStyle sets the opposite
        /// pair. Both write the fields directly and announce each change.
        /// </summary>
        public void CreateWindowStyle()
        {
            // Window is new
            isNew = true;
            OnPropertyChanged("IsNew");

            // Window is not done
            isOpen = false;
            OnPropertyChanged("IsOpen");
        }

        public void OpenWindowStyle()
        {
            // Window is not new
            isNew = false;
            OnPropertyChanged("IsNew");

            // Window is open
            isOpen = true;
            OnPropertyChanged("IsOpen");
        }

        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // Data point 2 carries the software version. A float goes through SvVer, so zero is
            // ignored and ApplicationManager is updated. Any other value is parsed from its first
            // run of digits straight into the field, skipping the setter's check and notification;
            // for example, "V12.3" gives 12. A value with no digits makes float.Parse throw.
            if (dataPointId == 2)
            {
                if (data is float)
                {
                    SvVer = (float)data;
                }
                else
                {
                    svVer = float.Parse(Regex.Match(data.ToString(), @"\d+").Value);
                }
                
            }
            if (data is DevicesEnum)
            {
                // Any device type reply releases a thread waiting on typeAnswered, even when it is not
                // the selected type.
                typeAnswered?.Set();
                // IsDeviceAvailable also sets this flag from the DeviceTypeGetter result, so
                // either path can mark the device as connected.
                if ((DevicesEnum)data == ApplicationManager.Instance.DeviceType)
                {
                    this.IsSelectedDeviceConnected = true;
                }
            }
        }
        bool IsSelectedDeviceConnected;
        /// <summary>
        /// Checks that the chosen port and device answer and leaves the outcome in Error: empty on
        /// success, averror1 for device NONE, averror2 when the type query returns UNKNOWN, and
        /// averror3 when Connect fails. The device parameter is only tested against NONE; the
        /// connection uses selectedComPort and selectedDevice. With no await inside, the body runs
        /// synchronously before the task is returned.
        /// </summary>
        public async Task IsDeviceAvailable(DevicesEnum device)
        {
            // With a modem link or in offline mode nothing is tested, and Error keeps its previous
            // value.
            if (ApplicationManager.Instance.IsModemConnected)
            {
                return;
            }
            if (ApplicationManager.Instance.IsOfflineMode)
            {
                return;
            }
            if (device == DevicesEnum.NONE)
            {
                error = Resources.Resources.averror1;
                
            }
            else
            {
                if (ApplicationManager.Instance.Connect(selectedComPort, selectedDevice, SvVer, false))
                {
                    // Only Device_PrepairedDataEvent listens during the check. Both handlers are
                    // detached afterwards, but the connection itself is left open.
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                    ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;


                    IsSelectedDeviceConnected = false;
                    DeviceTypeGetter typeGetter = new DeviceTypeGetter(ApplicationManager.Instance.Device);
                    // Run returns the detected type directly. Anything other than UNKNOWN counts
                    // as connected, whether or not it equals the selected device.
                    DevicesEnum res = typeGetter.Run();
                    
                    if (res != DevicesEnum.UNKNOWN)
                    {
                        IsSelectedDeviceConnected = true;
                    }

                    if (IsSelectedDeviceConnected)
                    {
                        error = string.Empty;
                    }
                    else
                    {
                        error = Resources.Resources.averror2;
                    }

                    ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                }
                else
                {
                    
                        error = Resources.Resources.averror3;
                    
                }

            }
        }

       

        /// <summary>
        /// Removing a handler that is not attached has no effect, so this works whatever was
        /// subscribed; with no Device it does nothing.
        /// </summary>
        public void RemoveAllEvents()
        {
            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            }

        }
        #endregion
        /// <summary>
        /// Scans the ports one by one, sending a controller-type query on each and giving the reply
        /// one second to arrive through dev_PrepairedDataEvent. It does not clear com first, so a
        /// leftover value stops the scan at the first port that connects; FindAllDevices sets com
        /// to null beforehand. On success it copies device and com into the selection, disconnects
        /// and returns; otherwise it restores the defaults after the loop. IsReady stays false for
        /// the whole scan.
        /// </summary>
        public async Task FindDevices2()
        {
            isReady = false;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.StartLoading();

            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.man.ClearQueue(false);
            }
            foreach (var item in PortsAvailable)
            {

                // Each port starts from a closed connection, so any link left from the previous
                // port or an earlier scan is dropped before Connect.
                ApplicationManager.Instance.Disconnect();
                if (ApplicationManager.Instance.Connect(item, DevicesEnum.UNKNOWN, svVer, false))
                {
                    // RTS and DTR are raised for the query and lowered again when the port gives
                    // no answer.
                    ApplicationManager.Instance.Device.EnableRTS();
                    ApplicationManager.Instance.Device.EnableDTR();
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                    ApplicationManager.Instance.Device.PrepairedDataEvent += dev_PrepairedDataEvent;

                    ApplicationManager.Instance.Device.GetControllerType(ApplicationManager.Instance.DeviceAdress);



                    // This is the only wait for the reply, so a device slower than one second is
                    // treated as absent on this port.
                    await Task.Delay(1000);

                    if (!string.IsNullOrEmpty(com))
                    {
                        ApplicationManager.Instance.Device.man.ClearQueue(false);
                            ApplicationManager.Instance.StopLoading();

                        isReady = true;
                        OnPropertyChanged("IsReady");

                        // The fields are assigned directly, so the SelectedDevice setter's address
                        // clamp does not run here.
                        selectedDevice = device;
                        OnPropertyChanged("SelectedDevice");

                        selectedComPort = com;
                        OnPropertyChanged("SelectedComPort");


                        ApplicationManager.Instance.Disconnect();
                        ApplicationManager.Instance.SetDefaultAppStatement();

                        ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                        return;
                    }
                    else
                    {
                        // After a silent port the controller type falls back to
                        // DIRECTLY_CONNECTED, whatever the caller set before the scan.
                        ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.DIRECTLY_CONNECTED;
                        ApplicationManager.Instance.Device.DisableRTS();
                        ApplicationManager.Instance.Device.DisableDTR();
                        ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                       

                    }

                }
                else
                {
                    ApplicationManager.Instance.Disconnect();
                }

            }
            ApplicationManager.Instance.StopLoading();
            isReady = true;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.Disconnect();
            ApplicationManager.Instance.SetDefaultAppStatement();
        }
        /// <summary>
        /// Like FindDevices2, but it sends the type query at once and blocks on typeAnswered for up to
        /// ResponseTimeout. This is done with the controller type set to RCM300.
        /// </summary>
        public async Task FindDevices3()
        {
            isReady = false;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.StartLoading();
            foreach (var item in PortsAvailable)
            {
                if (ApplicationManager.Instance.Device != null)
                {
                    ApplicationManager.Instance.Device.man.ClearQueue(false);
                }
                ApplicationManager.Instance.Disconnect();
                if (ApplicationManager.Instance.Connect(item, DevicesEnum.UNKNOWN, svVer, false))
                {
                    ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.RCM300;

                    ApplicationManager.Instance.Device.EnableRTS();
                    ApplicationManager.Instance.Device.EnableDTR();
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                    ApplicationManager.Instance.Device.PrepairedDataEvent += dev_PrepairedDataEvent;

                    ApplicationManager.Instance.Device.man.comm.WaitForFreeLine(1000);
                    ApplicationManager.Instance.Device.GetControllerType(ApplicationManager.Instance.DeviceAdress);
                    CommunicationManager.SendNext(true);
                    // typeAnswered is reset after sending and again after waiting, so each port's
                    // wait starts unsignalled, and a timeout simply falls through to the com
                    // check. Wait blocks the calling thread, and with no await in the method the
                    // whole scan runs synchronously.
                    typeAnswered.Reset();
                    typeAnswered.Wait(ApplicationManager.ResponseTimeout);
                    typeAnswered.Reset();
                    CommunicationManager.LastAction = null;
                    

                    if (!string.IsNullOrEmpty(com))
                    {
                        CommunicationManager.LastAction = null;
                        ApplicationManager.Instance.Device.man.ClearQueue(false);

                            ApplicationManager.Instance.StopLoading();
                        isReady = true;
                        OnPropertyChanged("IsReady");


                        selectedDevice = device;
                        OnPropertyChanged("SelectedDevice");

                        selectedComPort = com;
                        OnPropertyChanged("SelectedComPort");


                        ApplicationManager.Instance.Disconnect();
                        ApplicationManager.Instance.SetDefaultAppStatement();

                        ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                        return;
                        
                    }
                    else
                    {
                        ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.DIRECTLY_CONNECTED;
                        if (ApplicationManager.Instance.Device != null)
                        {
                            ApplicationManager.Instance.Device.DisableRTS();
                            ApplicationManager.Instance.Device.DisableDTR();
                            ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
                        }
                    }

                }
                else
                {
                    ApplicationManager.Instance.Disconnect();
                }
                

            }
            ApplicationManager.Instance.StopLoading();
            isReady = true;
            OnPropertyChanged("IsReady");
            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.PrepairedDataEvent -= dev_PrepairedDataEvent;
            }
            ApplicationManager.Instance.Disconnect();
            ApplicationManager.Instance.SetDefaultAppStatement();

        }

        /// <summary>
        /// Hands the whole scan to DeviceFinder.Run and takes its result. On success it copies the
        /// device and port into both the selection and the device and com fields, reads the
        /// software version while still connected, marks the device connected, and only then
        /// disconnects. With no await inside, it runs synchronously.
        /// </summary>
        public async Task FindDevices3_exp()
        {
            isReady = false;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.StartLoading();
            DeviceFinder df = new DeviceFinder();
            df.Run();
            this.com = df.ConnectedCom;
            if (!string.IsNullOrEmpty(df.ConnectedCom))
            {
               
                ApplicationManager.Instance.StopLoading();
                isReady = true;
                OnPropertyChanged("IsReady");


                selectedDevice = df.ConnectedDevice;
                this.device = selectedDevice;
                OnPropertyChanged("SelectedDevice");

                selectedComPort = df.ConnectedCom;
                this.com = selectedComPort;
                OnPropertyChanged("SelectedComPort");

                // RefreshSV needs ApplicationManager.Device and a selected device other than NONE
                // or UNKNOWN, which is why it comes after the assignments above and before
                // Disconnect.
                this.RefreshSV();

                this.IsSelectedDeviceConnected = true;
                ApplicationManager.Instance.Disconnect();
                ApplicationManager.Instance.SetDefaultAppStatement();
                return;

            }
           
            ApplicationManager.Instance.StopLoading();
            isReady = true;
            OnPropertyChanged("IsReady");
            ApplicationManager.Instance.Disconnect();
            ApplicationManager.Instance.SetDefaultAppStatement();

        }

        /// <summary>
        /// Records a device the same way as the controller-type branch of dev_PrepairedDataEvent,
        /// but without signalling typeAnswered: a type other than NONE stores the current port into
        /// com. Null or non-DevicesEnum data, or a missing Device, throws inside the try and the
        /// exception is discarded.
        /// </summary>
        public void SetDeviceData(object data)
        {
            try
            {
                device = (DevicesEnum)data;
                if (device != DevicesEnum.NONE)
                {
                    this.com = ApplicationManager.Instance.Device.PortName;
                }


            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Runs the scans on a thread-pool thread after clearing com: first FindDevices3 with
        /// RCM300, then FindDevices2 under RCM300, then FindDevices2 under DIRECTLY_CONNECTED, each
        /// only while com is still null or empty. The controller type set before each FindDevices2
        /// can be overwritten after its first silent port.
        /// </summary>
        public async Task FindAllDevices()
        {
            await Task.Run(async () =>
             {
                 com = null;
                 await FindDevices3();

                 if (string.IsNullOrEmpty(com))
                 {
                     ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.RCM300;
                     await FindDevices2();
                 }
                 if (string.IsNullOrEmpty(com))
                 {
                     ApplicationManager.Instance.ControllerTypeName = ControllerTypeEnum.DIRECTLY_CONNECTED;
                     await FindDevices2();
                 }
             });
        }
        /// <summary>
        /// Lists devices with FindAllDevicesViewModel and selects the first entry whenever there
        /// are any, so one result and several are handled alike. Assigning through the properties
        /// runs the address clamp. SelectedComPort's setter raises nothing, so its notification
        /// comes from the explicit call, while SelectedDevice is announced twice. With no results
        /// the selection is left untouched.
        /// </summary>
        public async Task FindAllDevicesTest()
        {
            this.IsReady = false;
            ApplicationManager.Instance.StartLoading();
           
            FindAllDevicesViewModel fadv = new FindAllDevicesViewModel();
            await fadv.Refresh();
            if (fadv?.List?.Count == 1)
            {
              
                this.SelectedComPort = fadv.List[0].PortName;
                this.SelectedDevice = fadv.List[0].Device;
                this.OnPropertyChanged("SelectedComPort");
                this.OnPropertyChanged("SelectedDevice");

            }
            else if (fadv?.List?.Count > 1)
            {
               
               
                    
                    this.SelectedComPort = fadv.List[0].PortName;
                    this.SelectedDevice = fadv.List[0].Device;
                    this.OnPropertyChanged("SelectedComPort");
                    this.OnPropertyChanged("SelectedDevice");
                
            }
            ApplicationManager.Instance.StopLoading();

            this.IsReady = true;
            ApplicationManager.Instance.SetDefaultAppStatement();
        }
        /// <summary>
        /// Reads the software version over the current connection and stores it through SvVer, so a
        /// result of zero or less keeps the previous version. Nothing is read during modem
        /// start-up, without a Device, or when the selected device is NONE or UNKNOWN.
        /// </summary>
        public void RefreshSV()
        {
            if (ApplicationManager.Instance.DuringStartModemConnection)
            {
                return;
            }
            if (ApplicationManager.Instance.Device == null)
            {
                return;
            }
            if (this.selectedDevice == DevicesEnum.NONE || this.selectedDevice == DevicesEnum.UNKNOWN)
            {
                return;
            }

            SoftwareVersionGetter sw = new SoftwareVersionGetter(ApplicationManager.Instance.Device);
            SvVer = sw.Run(1);
        }

        /// <summary>
        /// Reply handler used while scanning. It clears LastAction for every reply. Data point 2 is
        /// handled as the software version, as in Device_PrepairedDataEvent, and returns early. A
        /// GET_CONTROLLER_TYPE reply sets device, stores the port in com unless the type is NONE,
        /// and releases typeAnswered; a reply that fails the cast is swallowed, so the waiter runs
        /// to its timeout.
        /// </summary>
        private void dev_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            CommunicationManager.LastAction = null;
            if (dataPointId == 2)
            {
                if (Helpers.PlatformHelper.IsNumeric(data))
                {
                    SvVer = (float)data;
                }
                else
                {
                    svVer = float.Parse(Regex.Match(data.ToString(), @"\d+").Value);
                }
                
                return;
            }
            if (cType == CommandTypeEnum.GET_CONTROLLER_TYPE)
            {
                try
                {
                    device = (DevicesEnum)data;
                    if (device != DevicesEnum.NONE)
                    {
                        this.com = ApplicationManager.Instance.Device.PortName;
                    }


                    typeAnswered?.Set();

                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Starts unsignalled. Either reply handler sets it, and only FindDevices3 waits on it,
        /// with a timeout.
        /// </summary>
        ManualResetEventSlim typeAnswered = new ManualResetEventSlim(false);
       

    }
}

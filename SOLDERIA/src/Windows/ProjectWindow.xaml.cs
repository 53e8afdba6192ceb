/*
 * Dialog that starts a project: it either names a new project or loads an .edf device file, then
 * takes a COM port and a connection kind (index 1 dial-up modem, 2 IP modem, 3 offline, any other
 * cable). On OK it connects through ApplicationManager and sets its Project. The XAML's
 * ProjectWindowModel holds the ports, device type, version and errors, while SelectedAction and
 * openedFile carry the user's choice from btn_Open_Click to btn_Ok_Click. DialogResult is set true
 * only after a connection succeeds.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SOLDERIA.Data;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ProjectWindow.xaml: the project's name or file, and the connection to
    /// the controller (cable, dial-up modem, IP modem or offline).
    /// </summary>
    public partial class ProjectWindow : Window
    {
        /// <summary>
        /// Whether OK creates a new project or opens the loaded file.
        /// </summary>
        public enum Actions
        {
            New,
            Open
        }

        private ProjectWindowModel ViewModel { get { return (ProjectWindowModel)DataContext; } }

        /// <summary>
        /// Filled by btn_Open_Click; it stays null until a file parses, and OK refuses an Open
        /// without it.
        /// </summary>
        private DeviceFile openedFile;

        /// <summary>
        /// The constructor chooses the create or open layout, then prepares the modem data before
        /// IsReady is set.
        /// </summary>
        public ProjectWindow(bool isNew)
        {
            InitializeComponent();
            SelectedAction = isNew ? Actions.New : Actions.Open;
            if (isNew)
            {
                ViewModel.CreateWindowStyle();
            }
            else
            {
                ViewModel.OpenWindowStyle();
            }

            ViewModel.PrepareModemData();
            ViewModel.IsReady = true;
        }

        /// <summary>
        /// Private set: only this window changes it, from the constructor or after a file is
        /// loaded.
        /// </summary>
        public Actions SelectedAction { get; private set; }

        /// <summary>
        /// After OK this is null for a new project and the loaded file's path for an opened one.
        /// </summary>
        public string DeviceXmlPath
        {
            get { return ViewModel.DeviceXmlPath; }
        }

        /// <summary>
        /// Chooses a project file; a new project turns into opening that file.
        /// </summary>
        private void btn_Open_Click(object sender, RoutedEventArgs e)
        {
            // Only .edf files are listed; ShowDialog returns a nullable bool, so false or null
            // leaves the window as it was.
            var dialog = new OpenFileDialog { DefaultExt = ".edf", Filter = "Solderia device files (.edf)|*.edf" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The whole file is read as text and parsed; a null result means it is not a device
            // file, and nothing else changes.
            openedFile = XMLHelper.GetDeviceFile(File.ReadAllText(dialog.FileName));
            if (openedFile == null)
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.incorrectfile1);
                return;
            }

            // From here the window acts as Open even if it was created for a new project.
            SelectedAction = Actions.Open;
            ViewModel.OpenWindowStyle();
            ViewModel.LoadedPath = dialog.FileName;
            tb_File.Text = dialog.FileName;
            ViewModel.SelectedDevice = openedFile.DeviceType;
            ViewModel.SvVer = openedFile.SV;
            // The saved port is chosen only if it is among the ports found now; otherwise the
            // current choice stays.
            if (ViewModel.PortsAvailable.Contains(openedFile.COMport))
            {
                cb_Port.SelectedItem = openedFile.COMport;
            }

            // The file's last modem settings fill the dial-up and IP modem fields.
            tb_Number.Text = openedFile.LastModemNumber;
            tb_Apn.Text = openedFile.LastModemAPN;
            tb_IpAddress.Text = openedFile.LastModemIpAddress;
            tb_IpPort.Text = openedFile.LastModemPort;
        }

        private void cb_Connection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run before sp_Modem is assigned; the null check skips that call.
            if (sp_Modem != null)
            {
                // Cable and offline hide both modem panels.
                sp_Modem.Visibility = cb_Connection.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
                sp_IpModem.Visibility = cb_Connection.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private async void btn_Search_Click(object sender, RoutedEventArgs e)
        {
            // An empty com after the search means no port was found.
            await ViewModel.FindAllDevices();
            if (string.IsNullOrEmpty(ViewModel.com))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.PROJECTWINDOW_NOPORT);
            }
            else
            {
                cb_Port.SelectedItem = ViewModel.SelectedComPort;
                // The version is read while the found controller is connected.
                await ViewModel.IsDeviceAvailable(ViewModel.SelectedDevice);
                ViewModel.RefreshSV();
                // The search only probes; the connection is closed again and OK connects anew.
                ApplicationManager.Instance.Disconnect();
            }
        }

        private async void btn_Check_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.IsDeviceAvailable(ViewModel.SelectedDevice);
            // An empty Error means the device answered; in either case the connection is closed
            // after the check.
            if (string.IsNullOrEmpty(ViewModel.Error))
            {
                ViewModel.RefreshSV();
            }
            else
            {
                MessageBox.Show(this, ViewModel.Error);
            }

            ApplicationManager.Instance.Disconnect();
        }

        private async void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // An opened project takes its name from the file, so only a new one needs a typed
            // name.
            if (SelectedAction == Actions.New && string.IsNullOrWhiteSpace(tb_ProjectName.Text))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.PROJECTWINDOW_NOPROJECTNAME);
                return;
            }

            if (SelectedAction == Actions.Open && openedFile == null)
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.Selectfilefirst);
                return;
            }

            // Offline nothing is sent, so no port is needed.
            if (cb_Connection.SelectedIndex != 3 && string.IsNullOrEmpty(ViewModel.SelectedComPort))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.Pleaseselectavailableport);
                return;
            }

            // The port is stored even offline, where it may be empty.
            ApplicationManager.Instance.ComPort = ViewModel.SelectedComPort;
            ApplicationManager.Instance.IsOfflineMode = cb_Connection.SelectedIndex == 3;
            bool connected;
            // Index 0, and any index not handled here, connects by cable.
            switch (cb_Connection.SelectedIndex)
            {
                case 1:
                    connected = ConnectModem();
                    break;
                case 2:
                    connected = ConnectIpModem();
                    break;
                case 3:
                    // Offline the device object only carries the device type; nothing is sent and no
                    // port is opened. Without a chosen port it takes the serial port's default name,
                    // since an empty one is refused.
                    ApplicationManager.Instance.Connect(string.IsNullOrEmpty(ViewModel.SelectedComPort) ? new System.IO.Ports.SerialPort().PortName : ViewModel.SelectedComPort, ViewModel.SelectedDevice, ViewModel.SvVer);
                    connected = true;
                    break;
                default:
                    connected = await ConnectCable();
                    break;
            }

            // A failed or cancelled connection leaves the dialog open so the settings can be
            // changed and OK pressed again.
            if (!connected)
            {
                return;
            }

            // A new project starts from the device file of the connected device (the clipboard's
            // default path); an opened project is its own device file.
            if (SelectedAction == Actions.New)
            {
                ApplicationManager.Instance.Project = new SolderiaProject { ProjectName = tb_ProjectName.Text, ProjectDescription = tb_ProjectDesc.Text };
                // Resets the clipboard path, so it falls back to its default device file path for
                // the connected device.
                Data.Clipboard.xmlPath = null;
            }
            else
            {
                ApplicationManager.Instance.Project = new SolderiaProject { ProjectName = openedFile.Name, ProjectDescription = openedFile.Description };
                Data.Clipboard.xmlPath = ViewModel.LoadedPath;
            }

            ViewModel.DeviceXmlPath = Data.Clipboard.xmlPath;

            // A specialist's new project can be saved among the standard applications.
            ApplicationManager.Instance.IsStandardApplication = SelectedAction == Actions.New && cb_StandardApplication.IsChecked == true;
            // Device and SV are read from ApplicationManager as Connect left them, not from the
            // model.
            ApplicationManager.Instance.Project.Device = ApplicationManager.Instance.DeviceType.ToString();
            ApplicationManager.Instance.Project.SV = ApplicationManager.Instance.SoftwareVersion;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Connects by cable and checks that the chosen device answers; the version is read first
        /// when it is not known yet, since the device file is named after it.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ConnectCable()
        {
            // SvVer 0 means the version is unknown; a first check plus RefreshSV fill it before
            // the real check.
            if (ViewModel.SvVer == 0)
            {
                await ViewModel.IsDeviceAvailable(ViewModel.SelectedDevice);
                ViewModel.RefreshSV();
            }

            // Only this second check's Error decides the result.
            await ViewModel.IsDeviceAvailable(ViewModel.SelectedDevice);
            if (!string.IsNullOrEmpty(ViewModel.Error))
            {
                MessageBox.Show(this, ViewModel.Error);
                return false;
            }

            return true;
        }

        private bool ConnectModem()
        {
            // Both a modem from the list and a number are needed; one message covers either
            // missing.
            if (cb_Modem.SelectedItem == null || string.IsNullOrWhiteSpace(tb_Number.Text))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.Typecallnumber);
                return false;
            }

            // MyModems is looked up by the name shown in cb_Modem; any dialog result but true ends
            // the attempt.
            var modemWindow = new ModemWindow(ViewModel.MyModems[(string)cb_Modem.SelectedItem], ViewModel.SelectedDevice)
            {
                Owner = this,
                number = tb_Number.Text
            };
            if (modemWindow.ShowDialog() != true)
            {
                return false;
            }

            // The number and type are remembered only after the modem dialog succeeded.
            ApplicationManager.Instance.LastModemNumber = tb_Number.Text;
            ApplicationManager.Instance.LastModemType = (int)Enums.ModemTypeEnum.DIALUP;
            return ConnectedThroughModem();
        }

        private bool ConnectIpModem()
        {
            int port;
            // The fields are checked in order APN, address, port; the first failure shows its
            // message and stops.
            if (string.IsNullOrWhiteSpace(tb_Apn.Text))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.NoEmptyAPN);
                return false;
            }

            if (!IPHelper.ValidateIPv4(tb_IpAddress.Text))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.InvalidIP);
                return false;
            }

            // TryParse runs only after ValidatePortNumber passes and gives the int that
            // NewModemConfig needs.
            if (!IPHelper.ValidatePortNumber(tb_IpPort.Text) || !int.TryParse(tb_IpPort.Text, out port))
            {
                MessageBox.Show(this, SOLDERIA.Resources.Resources.InvalidPortNum);
                return false;
            }

            var config = new NewModemConfig { APN = tb_Apn.Text, IPAddr = tb_IpAddress.Text, Port = port };
            var ipModemWindow = new IpModemWindow(config, ViewModel.SelectedDevice) { Owner = this };
            if (ipModemWindow.ShowDialog() != true)
            {
                return false;
            }

            ApplicationManager.Instance.LastModemAPN = config.APN;
            ApplicationManager.Instance.LastModemIpAddress = config.IPAddr;
            // The port is kept as typed text; APN and address come from config.
            ApplicationManager.Instance.LastModemPort = tb_IpPort.Text;
            ApplicationManager.Instance.LastModemType = (int)Enums.ModemTypeEnum.IP;
            return ConnectedThroughModem();
        }

        /// <summary>
        /// Reads the version through the modem and names the device file after it; Connect keeps
        /// the modem's device while a modem is connected.
        /// </summary>
        private bool ConnectedThroughModem()
        {
            ViewModel.RefreshSV();
            // Connect's result becomes the result of the whole modem connection.
            return ApplicationManager.Instance.Connect(ViewModel.SelectedComPort, ViewModel.SelectedDevice, ViewModel.SvVer);
        }
    }
}

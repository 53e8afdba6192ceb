/*
 * Dials out through a legacy-mode IpModemGateway and reports the result through DialogResult. On
 * load, a background task creates the shared static gateway and ensures the queue timer exists.
 * ConnectToModem then opens the device on ApplicationManager's COM port and hangs up any earlier
 * call. It sends each string in modem as an AT command, then dials number with ATD. Success is
 * read from command replies, from the gateway's last response, or from flags set by
 * Device_ModemEvent. Gateway_Connected closes the dialog with true; a failure, or NO CARRIER after
 * CONNECT, closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

namespace SOLDERIA.Windows
{
	/// <summary>
	/// Interaction logic for ModemWindow.xaml
	/// </summary>

    public partial class ModemWindow : Window
    {
        /// <summary>
        /// AT command suffixes, sent in list order, each prefixed with "AT" and ended with CR LF.
        /// The first one that never reaches OK aborts the connection.
        /// </summary>
        public List<string> modem;
        /// <summary>
        /// Dial string appended to ATD. It must be set before Window_Loaded starts the connection.
        /// </summary>
        public string number = string.Empty;
        private Enums.DevicesEnum device;
        /// <summary>
        /// Set by Device_ModemEvent on a CONNECT message. It counts as success in the dial loop and
        /// arms the NO CARRIER check.
        /// </summary>
        public bool IsConnected = false;
        /// <summary>
        /// Cleared by Gateway_Connected and OnClosing, so DialogResult is assigned at most once
        /// from Gateway_Connected.
        /// </summary>
        bool isOpen = true;
        /// <summary>
        /// Set by the Cancel button. ConnectToModem checks it before each send and returns without
        /// closing the window.
        /// </summary>
        bool CancelHitted = false;

        /// <summary>
        /// Static, so every ModemWindow shares one gateway. Window_Loaded replaces it, and
        /// DisconnectModem needs it to exist.
        /// </summary>
        static IpModemGateway gateway;

        public ModemWindow(List<string> m, Enums.DevicesEnum _device)
        {
            ApplicationManager.Instance.OldModemInit = true;
            IpModemGateway.DuringDisconnectionIPModem = false;
            IpModemGateway.DuringDisconnectionLegacyModem = false;
            device = _device;
            modem = m;
            InitializeComponent();
        }

        private async Task ConnectToModem()
        {
            ApplicationManager.Instance.DuringStartModemConnection = true;
            ApplicationManager.Instance.StartLoading();
            if (ApplicationManager.Instance.Connect(ApplicationManager.Instance.ComPort, device))
            {
                //RTS,DTR benabling, hogy modemmel ne okozzon problemakat
                ApplicationManager.Instance.Device.EnableRTS();
                ApplicationManager.Instance.Device.EnableDTR();

                ApplicationManager.Instance.Device.ModemEvent += Device_ModemEvent;
                // Clears queued traffic and hangs up before the init commands are sent.
                ApplicationManager.Instance.Device.man.ClearQueue();

                DisconnectModem();

                ApplicationManager.Instance.IsModemConnected = false;
                CancelHitted = false;
                gateway.Inactive = false;

                // Re-entry guard: a second run returns here after the hang-up above has already
                // been sent.
                if (ConnectingInProgress)
                    return;

                ConnectingInProgress = true;

                ExtModemResponse res = new ExtModemResponse();
                int maxTry;
                foreach (var com in modem)
                {
                    ApplicationManager.Instance.Device.Flush();
                    // Reset for each command, so an OK that Device_ModemEvent saw for an earlier
                    // command does not count for this one.
                    isOk = false;
                    res = new ExtModemResponse();
                    maxTry = 10;
                    // maxTry-- >= 0 compares before decrementing. Starting at 10, the checks run
                    // 10, 9, ..., 0, so up to 11 sends.
                    while (res.state != IpModemState.OK && maxTry-- >= 0)
                    {
                        if (CancelHitted)
                            return;

                        res = await gateway.SendCommand("AT" + com + "\r\n");
                        
                        // An OK counts whether it appears in the raw reply, in the gateway's last
                        // response, or through isOk from the modem event.
                        if (res.raw.Contains("OK"))
                            res.state = IpModemState.OK;

                        if (res.state != IpModemState.OK)
                        {
                            if (gateway.GetLastResponse().state == IpModemState.OK || isOk)
                                res.state = IpModemState.OK;
                        }
                    }

                    if (res.state != IpModemState.OK)
                    {
                        CloseWithFail();
                        return;
                    }
                }

                // With 3, the same post-decrement check allows up to 4 ATD sends, each with a
                // 60000 timeout argument.
                maxTry = 3;
                IsConnected = false;
                // Subscribed before dialing, so the gateway's Connected event can close the dialog
                // even before this loop sees CONNECT.
                gateway.Connected += Gateway_Connected;
                while (res.state != IpModemState.Connected && maxTry-- >= 0)
                {
                    ApplicationManager.Instance.Device.Flush();
                    if (CancelHitted)
                        return;

                    res = await gateway.SendCommand("ATD" + number + "\r\n", 60000);

                    if (res.raw.ToUpper().Contains("CONNECT"))
                        res.state = IpModemState.Connected;

                    if (res.state != IpModemState.Connected)
                    {
                        if (gateway.GetLastResponse().state == IpModemState.Connected || IsConnected)
                            res.state = IpModemState.Connected;
                    }
                }
                // OnClosing also clears DuringStartModemConnection, which covers the early returns
                // above.
                ApplicationManager.Instance.DuringStartModemConnection = false;
                ConnectingInProgress = false;

                if (res.state != IpModemState.Connected)
                {
                    CloseWithFail();
                    return;
                }
                ApplicationManager.Instance.StopLoading();
            }
            else
            {
                CloseWithFail();
            }
        }

        /// <summary>
        /// Called from the background task, so the message box and Close are marshalled onto the
        /// window's dispatcher.
        /// </summary>
        void CloseWithFail()
        {
            ApplicationManager.Instance.StopLoading();
            Dispatcher.Invoke(new Action(() =>
            {
                this.Focus();
                MessageBox.Show(this, SOLDERIA.Resources.Resources.Modemnotfound);
                DialogResult = false;
                Close();
            }));
        }

        private bool ConnectingInProgress = false;
        void Gateway_Connected(object sender, EventArgs e)
        {
            // The success message box is queued on the thread pool, so it does not hold up this
            // dispatcher call.
            Dispatcher.Invoke(new Action(() =>
            {
                ApplicationManager.Instance.Device.GetSoftwareVersion();
                ApplicationManager.Instance.StopLoading();
                this.Focus();
                ThreadPool.QueueUserWorkItem(a => MessageBox.Show(SOLDERIA.Resources.Resources.Modemconnected));
                ApplicationManager.Instance.IsModemConnected = true;
                if (isOpen)
                    DialogResult = true;
                isOpen = false;
                Close();
            }));
            
        }

        /// <summary>
        /// volatile because Device_ModemEvent writes it while the ConnectToModem loop polls it.
        /// </summary>
        volatile bool isOk = true;
        void Device_ModemEvent(string msg)
        {
            if (msg.Contains("OK"))
                isOk = true;
            if (msg.Contains("CONNECT"))
                IsConnected = true;

            // NO CARRIER closes the dialog with false only after a CONNECT was seen.
            if (msg.Contains("NO CARRIER") && IsConnected)
            {
                
                Helpers.NolockMessageBox.Show(SOLDERIA.Resources.Resources.Disconnected);
                DialogResult = false;
                Close();
            }

        }

        /// <summary>
        /// Sends the escape sequence, then ATH, each with a 3000 timeout argument and without
        /// awaiting. The static gateway must already be created.
        /// </summary>
        static void DisconnectModem()
        {
            //disc
            gateway.SendCommandNoAsync("+++", 3000);
            gateway.SendCommandNoAsync("ATH\r\n", 3000);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
            ApplicationManager.Instance.DuringStartModemConnection = false;
            if (!ApplicationManager.Instance.IsModemConnected)
                DisconnectModem();

            if (isOpen)
                base.OnClosing(e);
            else
            {
                DisconnectModem();
                base.OnClosing(e);
            }
            isOpen = false;
        }

        /// <summary>
        /// Stops the connect loop, closes the device and marks the gateway inactive. Close then
        /// hangs up in OnClosing, because IsModemConnected is now false.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager.Instance.IsModemConnected = false;
            CancelHitted = true;
            if (ApplicationManager.Instance.Device != null)
                ApplicationManager.Instance.Device.CloseDevice();
            gateway.Inactive = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InvalidateVisual();
            Helpers.PlatformHelper.DoEvents();
            // Forces a render pass first, then does the connection work on a thread-pool task. The
            // returned task t is never awaited.
            Task.Run(new Action(() =>
            {
                gateway = new IpModemGateway();
                gateway.Legacy = true;
                if (Timers.QueueTimeoutTimer == null)
                    Communication.CommunicationManager.ConfigureQueue();
                Timers.QueueTimeoutTimer.Interval = 100;
                Task t = ConnectToModem();
            }));
        }
	}
}

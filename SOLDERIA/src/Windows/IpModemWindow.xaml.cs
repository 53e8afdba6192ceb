/*
 * Runs the connection dialog for an IP modem on a serial port. Once the window loads, a background
 * handshake opens the port, switches the baud rate, sets up error reporting and checks network
 * registration. It then writes a GPRS connection profile with the configured APN and a TCP socket
 * service profile for the configured address and port, and opens that service in transparent mode.
 * All commands go through one static IpModemGateway. Gateway events drive the later stages, and
 * both success and failure end in DropConn, which closes the window.
 */
using SOLDERIA.Communication;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Logika interakcji dla klasy IpModemWindow.xaml
    /// </summary>
    public partial class IpModemWindow : Window
    {
        /// <summary>
        /// Filled by GetSICSCommand or GetATInitCommand and sent in order by InitializeModemNew.
        /// Each builder clears it first, so only one batch is pending at a time.
        /// </summary>
        List<string> commands = new List<string>();
        private NewModemConfig config;
        private SOLDERIA.Enums.DevicesEnum selectedDevice;
        public bool IsConnected;        
        /// <summary>
        /// Static, so every window of this type shares it. Each constructor replaces it with a
        /// fresh gateway, and handlers are attached to and detached from whichever instance is
        /// current.
        /// </summary>
        static IpModemGateway gateway;
        /// <summary>
        /// Reconnection budget for Gateway_MustBeReconnected. Reconn starts at 3 and drops by one
        /// after each reopen, and the dialog fails only once Reconn is below zero. So at most four
        /// reopens run, with the retry text going from "1 / 4" (Reconn 3) to "4 / 4" (Reconn 0).
        /// </summary>
        int MaxReconn = 3;
        int Reconn = 3;        
        /// <summary>
        /// Set by DisconnectNew and cleared only at the start of ConnectNew. Within one connection
        /// attempt the teardown therefore runs once, and later calls get the "Another disconnect in
        /// progress" response.
        /// </summary>
        bool whileDisconnected;
        /// <summary>
        /// Result of the last AT^SISS? poll in ConnectNew. It decides whether service profile 0 is
        /// reset to "none" before being rewritten.
        /// </summary>
        SISSValue lastSISSValueState;
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        private object InitializeModemLock = new object();
        /// <summary>
        /// Lets StartBinaryMode run once until DisconnectNew clears it again.
        /// </summary>
        bool started = false;
        /// <summary>
        /// Raw reply text of the last failure, which DropConn appends to the message it shows.
        /// </summary>
        string FailRaw = String.Empty;
        bool highspeed = false;
        public volatile bool somethingComes = false;

        public volatile bool WaitForInternetService = false;

        string fullmsg = string.Empty;

        public float GrabbedVersionNumber = 0;
        /// <summary>
        /// Created by OpenInternetServiceNew just before it waits. It is set by
        /// Gateway_ReadyToConnect when the modem is ready, or by DisconnectNew to end the wait
        /// early.
        /// </summary>
        System.Threading.ManualResetEventSlim signal;        

        public IpModemWindow(
           
           NewModemConfig config,
           DevicesEnum selectedDevice)
        {
            // DisconnectNew refuses to run while DuringDisconnectionIPModem is set, so the static
            // flags are cleared here before this window starts its handshake.
            ApplicationManager.Instance.OldModemInit = false;
            IpModemGateway.DuringDisconnectionIPModem = false;
            IpModemGateway.DuringDisconnectionLegacyModem = false;
            // ConfigureQueue is called only when the queue timer does not exist yet. Either way,
            // the interval is then set to 10000 ms for this dialog.
            if (SOLDERIA.Timers.QueueTimeoutTimer == null)
                CommunicationManager.ConfigureQueue();
            Timers.QueueTimeoutTimer.Interval = 10000;
            this.config = config;
            this.selectedDevice = selectedDevice;
            InitializeComponent();
            gateway = new IpModemGateway();
        }

        public bool IsClosed { get; private set; }
        /// <summary>
        /// Runs the handshake stage by stage: port open, Rs232Start, echo and error setup,
        /// registration check, connection profile, service profile reset and rewrite, then
        /// OpenInternetServiceFull. A failed stage ends the dialog through FailNew. The
        /// CancelHitted checks between stages stop the method silently after the user cancels.
        /// </summary>
        private async Task ConnectNew()
        {
            Dispatcher.Invoke(() => { tb_retry.Text = string.Empty; });
            ApplicationManager.Instance.DuringStartModemConnection= true;
            whileDisconnected = false;
            IpModemGateway.DuringDisconnectionIPModem = false;
            gateway.ClearMsg();
            if (ApplicationManager.Instance.Device != null)
                ApplicationManager.Instance.Device.CloseDevice();
            CancelHitted = false;
            gateway.Inactive = false;
            // This guard comes after the resets above. A repeated call therefore still closes the
            // device and clears CancelHitted before it returns.
            if (ConnectingInProgress)
                return;
            ConnectingInProgress = true;
            ApplicationManager.Instance.StartLoading();
            ApplicationManager.Instance.IsModemConnected = false;
            // Opens the stored COM port with the highspeed field, which only its declaration sets,
            // to false. Rs232Start reopens the port later.
            if (ApplicationManager.Instance.Connect(ApplicationManager.Instance.ComPort, selectedDevice, 5, highspeed))
            {

                ApplicationManager.Instance.Device.Flush();
                ApplicationManager.Instance.Device.EnableRTS();
                ApplicationManager.Instance.Device.EnableDTR();
                // Removing the handler before adding it keeps a single Device_ModemEvent
                // subscription when the same device object is reused.
                ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
                ApplicationManager.Instance.Device.ModemEvent += Device_ModemEvent;
                gateway.RefreshEvents();
                // The escape sequence "+++" and AT^SISC=0 (close service 0) go first and their
                // replies are ignored. The handshake therefore starts with service 0 closed, even
                // if a data session was left open.
                ExtModemResponse resp = await gateway.SendCommand("+++", 3000);
                resp = await gateway.SendCommand("AT^SISC=0\r\n", 2000);
                if (CancelHitted)
                    return;

                var rs232 = await Rs232Start();
                if (rs232.state != IpModemState.OK)
                {
                    FailNew("Probably incorrect port or sth. Reason from backend: ", rs232);
                    return;
                }

                if (CancelHitted)
                    return;

                // Attached only after Rs232Start succeeds, so the port reopens inside Rs232Start
                // happen before this handler can fail the dialog.
                ApplicationManager.Instance.Device.man.DeviceDisconnected += Man_DeviceDisconnected;

                resp = new ExtModemResponse();

                // Retry pattern used throughout this class: maxTry starts at 10 and the loop runs
                // while it is 0 or more, which allows up to 11 sends. After a non-OK reply the
                // loop tests gateway.GetLastResponse() instead of the send result. ATE0V1+CMEE=1
                // turns command echo off, selects verbose result codes and enables numeric error
                // reports.
                int maxTry = 10;
                while ((resp.state != IpModemState.OK) && (maxTry >= 0))
                {
                    if (CancelHitted)
                        return;

                    resp = await gateway.SendCommand("ATE0V1+CMEE=1\r\n", 2000);
                    maxTry--;
                    if (resp.state != IpModemState.OK)
                        resp = gateway.GetLastResponse();
                }
                if (CancelHitted)
                        return;

                if (CancelHitted)
                    return;

                resp = new ExtModemResponse();
                maxTry = 10;

                // The registration query accepts either the Correct or the OK state. If the tries
                // run out, the check below fails the dialog.
                while ((resp.state != IpModemState.Correct) && (resp.state != IpModemState.OK) && (maxTry >= 0))
                {
                    if (CancelHitted)
                        return;

                    resp = await gateway.SendCommand("AT+CREG?\r\n", 2000);
                    maxTry--;
                    if (resp.state != IpModemState.Correct && resp.state != IpModemState.OK)
                        resp = gateway.GetLastResponse();
                }

                if (resp.state != IpModemState.Correct && resp.state != IpModemState.OK)
                {
                    FailNew("CREG error. Reason from backend: ", resp);
                    return;
                }
                

                if (CancelHitted)
                        return;

                // Writes connection profile 0: connection type GPRS0 and the configured APN.
                // InitializeModemNew sends both lines.
                commands.Clear();
                GetSICSCommand();
                resp = await InitializeModemNew() ;

                if (resp.state != IpModemState.OK)
                    resp = gateway.GetLastResponse();

                // Everything in this block needs the connection profile to have been accepted.
                // Otherwise the else branch fails with the initialization message.
                if (resp.state == IpModemState.OK)
                {
                    
                    maxTry = 10;

                    commands.Clear();

                    if (CancelHitted)
                        return;
                    // sprawdzic profil
                    bool SISSDone = false;
                    resp = new ExtModemResponse();
                    // Polls the service profile up to 11 times, with a 5 s timeout each. Socket,
                    // Other or None ends the loop. Unchecked, or Error (empty reply text), keeps
                    // it polling.
                    while (!SISSDone && (maxTry >= 0))
                    {

                        resp = await gateway.SendCommand("AT^SISS?\r\n", 5000);

                        lastSISSValueState = GetSISSValueState(resp.raw);
                        if (lastSISSValueState == SISSValue.Socket || lastSISSValueState == SISSValue.Other || lastSISSValueState == SISSValue.None)
                            SISSDone = true;
                        maxTry--;
                      

                    }

                    if (CancelHitted)
                        return;


                    // If no recognisable srvType came back after all polls, the modem is treated
                    // as not initialized.
                    if ((lastSISSValueState == SISSValue.Unchecked) || (lastSISSValueState == SISSValue.Error))
                    {
                        FailNew("Modem initialization failed ", gateway.GetLastResponse());
                        return;
                    }



                    // An existing Socket profile, or one of any other type, is first set to "none"
                    // before the socket parameters are written onto it. A profile already reading
                    // None skips this step.
                    if ((lastSISSValueState == SISSValue.Socket) || (lastSISSValueState == SISSValue.Other))
                    {
                        maxTry = 10;
                        resp.state = IpModemState.Unknown;
                        while ((resp.state != IpModemState.OK) && (maxTry >= 0))
                        {
                            if (CancelHitted)
                                return;

                            resp = await gateway.SendCommand("AT^SISS=0,\"srvType\",\"none\"\r\n", 2000);
                            maxTry--;
                            if (resp.state != IpModemState.OK)
                                resp = gateway.GetLastResponse();
                        }

                        if (resp.state != IpModemState.OK)
                        {
                            // useMessage is true here, so the ModemIncorrectPort resource text
                            // replaces the generic ConnectionFailed text.
                            FailNew(SOLDERIA.Resources.Resources.ModemIncorrectPort + " ", gateway.GetLastResponse(), true);
                            return;
                        }


                    }
                    
                    // Refills commands with the three socket profile lines built by
                    // GetATInitCommand.
                    GetATInitCommand();


                    if (CancelHitted)
                        return;
                    resp = await InitializeModemNew();

                    if (resp.state != IpModemState.OK)
                        resp = gateway.GetLastResponse();

                    if (resp.state != IpModemState.OK)
                    {
                        FailNew("Modem initialization failed ", gateway.GetLastResponse());
                        return;
                    }



                }
                else
                {
                    FailNew("Modem initialization failed ", gateway.GetLastResponse());
                    return;
                }


                if (CancelHitted)
                    return;
                // The modem-disconnect handler is attached only after initialization.
                // OpenInternetServiceFull then attaches the gateway handlers, and RemoveEvents
                // detaches all of them.
                ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
                ApplicationManager.Instance.Device.ModemDisconnected += Device_ModemDisconnected;


                if (resp.state != IpModemState.OK)
                    resp = gateway.GetLastResponse();
                
                // From here on, success and failure are reported through gateway events and
                // DropConn.
                if (resp.state == IpModemState.OK)
                    resp = await OpenInternetServiceFull();
                else
                    FailNew("Modem initialization failed ", gateway.GetLastResponse());
            }
            else
               FailNew("Port not available ", gateway.GetLastResponse());

        }

        /// <summary>
        /// Maps raw modem messages onto gateway.LastOutput. "CONNECT" is tested after "OK", so a
        /// message containing both leaves CONNECT. A message that is just "0" after trimming is the
        /// numeric result code for OK. StartBinaryMode reads LastOutput to look for CONNECT.
        /// </summary>
        void Device_ModemEvent(string msg)
        {
            if (msg.Contains("OK"))
                gateway.LastOutput = "OK";
            if (msg.Contains("CONNECT"))
                gateway.LastOutput = "CONNECT";
            if(msg.Trim() == "0")
                gateway.LastOutput = "OK";
        }


        void Man_DeviceDisconnected()
        {
            // FailNew already shows the message and closes the window through DropConn. The close
            // below runs only if the window is still open.
            FailNew("Port closed immediately ", gateway.GetLastResponse());
            // Raised on the thread that closed the port, so the window is closed on its own thread.
            Dispatcher.Invoke(() => { if (!IsClosed) this.Close(); });
        }


        /// <summary>
        /// Looks for profile 0's srvType in the AT^SISS? reply. The third test would also match the
        /// Socket and empty-value cases, so those two are checked first. For example,
        /// 0,"srvType","" gives None, 0,"srvType","Socket" gives Socket, and any other quoted value
        /// gives Other. Non-empty text without profile 0's srvType gives Unchecked.
        /// </summary>
        SISSValue GetSISSValueState(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return SISSValue.Error;
            if (raw.Contains("0,\"srvType\",\"Socket\""))
                return SISSValue.Socket;
            if (raw.Contains("0,\"srvType\",\"\""))
                return SISSValue.None;
            if (raw.Contains("0,\"srvType\",\""))
                return SISSValue.Other;
            return SISSValue.Unchecked;

        }


        bool IsValidProfile(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return false;
            if (raw.Contains(",\"srvType\",\"Socket\"") && raw.Contains(",\"conId\",\"0") && raw.Contains(",\"address\",\"socktcp://" + config.IPAddr + ":" + config.Port + ";etx;timer=200\""))
            {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches every handler first. OpenInternetServiceFull attaches them again, so each
        /// reopen starts with a single subscription. Once the budget is spent, the method tears
        /// down and fails with a fixed reason text in place of the modem reply.
        /// </summary>
        private async void Gateway_MustBeReconnected(object sender, EventArgs e)
        {
            RemoveEvents();
            
            if (Reconn < 0)
            {

                await DisconnectNew(false);
                var response = new ExtModemResponse();
                response = gateway.GetLastResponse();
                response.raw = "Too many reconnections or timeout";
                FailNew("Too many reconnections or timeout", response);

            }
            else
            {
                // Closes service 0 and waits 10 s before reopening. The retry text is computed
                // before Reconn drops; for example, Reconn 2 gives (3 + 1) - 2 = 2, shown as "2 /
                // 4".
                var resp = await gateway.SendCommand("AT^SISC=0\r\n", 5000);
                await Task.Delay(10000);
                CommunicationManager.SendNext();
                Dispatcher.Invoke(() => { tb_retry.Text = SOLDERIA.Resources.Resources.Retry + " " + ((MaxReconn + 1) - Reconn).ToString() + " / " + (MaxReconn + 1).ToString(); });
                await OpenInternetServiceFull();
                Reconn--;
            }


        }

        /// <summary>
        /// Handles MustBeDisconnected, and StartBinaryMode calls it directly when data mode is not
        /// reached. CloseConnection starts without being awaited, so teardown continues while the
        /// dialog fails. A reply containing OK is replaced so the dialog does not give a success
        /// text as the reason. Any exception is dropped.
        /// </summary>
        private void Gateway_MustBeDisconnected(object sender, EventArgs e)
        {
            try
            {
                RemoveEvents();

                CloseConnection();
                var response = gateway.GetLastResponse();
                if (response.raw.Contains("OK"))
                {
                    response.raw = "Too many reconnections or timeout";
                }

                FailNew("From event", response);
            }
            catch (Exception)
            {
                /*nic nie rob*/
            }
        }

        /// <summary>
        /// Attaches the four gateway handlers (remove, then add, so none is doubled), then races
        /// OpenInternetServiceNew against a 60 s delay. On timeout it returns a default response
        /// unless the user cancelled. An Err result tears the connection down and fails the dialog.
        /// The inner wait is 59 s, just under this limit.
        /// </summary>
        private async Task<ExtModemResponse> OpenInternetServiceFull()
        {
            ExtModemResponse internetResponse = new ExtModemResponse();
            gateway.MustBeDisconnected -= Gateway_MustBeDisconnected;
            gateway.MustBeDisconnected += Gateway_MustBeDisconnected;
            gateway.MustBeReconnected -= Gateway_MustBeReconnected;
            gateway.MustBeReconnected += Gateway_MustBeReconnected;
            gateway.ReadyToConnect -= Gateway_ReadyToConnect;
            gateway.ReadyToConnect += Gateway_ReadyToConnect;
            gateway.Connected -= Gateway_Connected;
            gateway.Connected += Gateway_Connected;

            if (CancelHitted)
                return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = string.Empty, raw = string.Empty };

            var openResponseTask = OpenInternetServiceNew();


            if (CancelHitted)
                return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = string.Empty, raw = string.Empty };

            var finishedTask = await Task.WhenAny(openResponseTask, Task.Delay(60000));

            if (finishedTask == openResponseTask)
            {
                internetResponse = openResponseTask.Result;
                if (internetResponse.state == IpModemState.Err)
                {
                    internetResponse = await DisconnectNew(false);
                    FailNew("Transparent mode error ", internetResponse);
                }
            }

            else
            {
                if (CancelHitted)
                    return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = string.Empty, raw = string.Empty };
            }





            return internetResponse;
        }

        /// <summary>
        /// Ends the dialog as a failure with the generic text, plus any FailRaw already stored.
        /// </summary>
        private void Device_ModemDisconnected()
        {
            ApplicationManager.Instance.StopLoading();
            ClearModemState();
            this.DropConn(false,"");
            
        }

        private void Gateway_Connected(object sender, EventArgs e)
        {
               
            
        }

        event EventHandler CloseIt;
        /// <summary>
        /// Called from Gateway_ReadyToConnect. Without sending anything, it returns the last
        /// gateway response if it has already started or the port cannot communicate yet.
        /// IsModemConnected is set before AT^SIST=0, so a cancel from that point makes
        /// CloseConnection send the escape sequence first.
        /// </summary>
        private async Task<ExtModemResponse> StartBinaryMode()
        {
            if (started)
                return gateway.GetLastResponse();

            started = true;
            
            if (CancelHitted)
                return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = string.Empty, raw = string.Empty };

            if(!ApplicationManager.Instance.Device.man.CommunicationIsReady)
                return gateway.GetLastResponse();

            await Task.Delay(1000);
            ExtModemResponse resp;
            ApplicationManager.Instance.IsModemConnected = true;
            resp = await gateway.SendCommand("AT^SIST=0\r\n", 60000);
            // Any of three signs counts as success: the reply state, the gateway's last recorded
            // state, or CONNECT in LastOutput as set by Device_ModemEvent.
            if ((resp.state == IpModemState.Connected) || (gateway.GetLastResponse().state == IpModemState.Connected) || (gateway.LastOutput.Contains("CONNECT")))
            {
                this.StartTransmission();

                return resp;
            }
            else
            {
                Gateway_MustBeDisconnected(null, null);
                return resp;
            }

        }

        /// <summary>
        /// Success path. On the UI thread it sets the status text and application flags and
        /// detaches the handlers, so later gateway events cannot fail a finished dialog.
        /// DropConn(true) then skips the message box and closes the window with DialogResult true.
        /// </summary>
        private void StartTransmission()
        {

            gateway.ClearMsg();

            this.Dispatcher.Invoke(() =>
            {
                
                tb_conn.Text = SOLDERIA.Resources.Resources.Modemconnected;
                ApplicationManager.Instance.StopLoading();
                ApplicationManager.Instance.IsModemConnected = true;
                ApplicationManager.Instance.IsIpModem = true;
                IsConnected = true;

                RemoveEvents();
                this.DropConn(true);
                 
            });
            
           
            
        }

        /// <summary>
        /// Removing a handler that is not attached has no effect, so DropConn, StartTransmission
        /// and both gateway handlers can all call this in turn.
        /// </summary>
        private void RemoveEvents()
        {
            ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
            gateway.MustBeDisconnected -= Gateway_MustBeDisconnected;
            gateway.MustBeReconnected -= Gateway_MustBeReconnected;
            gateway.Connected -= Gateway_Connected;
            gateway.ReadyToConnect -= Gateway_ReadyToConnect;
            ApplicationManager.Instance.Device.man.DeviceDisconnected -= Man_DeviceDisconnected;
        }

       

        /// <summary>
        /// Sends AT^SISO=0 to open service 0. On OK or ReadyToConnect, the current thread blocks
        /// for up to 59 s until Gateway_ReadyToConnect or DisconnectNew sets the signal. The
        /// returned state is the SISO reply, not the result of that wait. ReconnectNeeded tears
        /// down and calls this method again. CmeErr and Err tear down and fail the dialog.
        /// </summary>
        private async Task<ExtModemResponse> OpenInternetServiceNew()
        {

            ExtModemResponse response = null;
            gateway.ReadyToConnect -= Gateway_ReadyToConnect;
            gateway.ReadyToConnect += Gateway_ReadyToConnect;
            response = await gateway.SendCommand("AT^SISO=0\r\n", 2000);

            if (response.state == IpModemState.OK || response.state == IpModemState.ReadyToConnect)
            {
                // A new signal is created on each call, so Set from Gateway_ReadyToConnect or
                // DisconnectNew acts on the latest wait.
                signal = new System.Threading.ManualResetEventSlim(false);
                signal.Wait(59000);
                signal.Reset();
            }
            if (response.state == IpModemState.ReconnectNeeded)
            {
                response = await DisconnectNew(false);
                response = await OpenInternetServiceNew();
            }

            if (response.state == IpModemState.CmeErr)
            {
                response = await DisconnectNew(false);
                FailNew("CME error ", response);
            }

            if (response.state == IpModemState.Err)
            {
                response = await DisconnectNew(false);
                FailNew("Internet NOT ready. Check configuration ", response);
            }

            return response ?? new ExtModemResponse();

        }

        /// <summary>
        /// Teardown shared by the failure paths. While this window or the static gateway flag marks
        /// a disconnect in progress, it returns InternalError. Otherwise it releases any waiting
        /// OpenInternetServiceNew, closes service 0 and resets its srvType to none. It then marks
        /// the gateway unstable, clears the application flags and clears started, and returns the
        /// reply to the srvType reset.
        /// </summary>
        private async Task<ExtModemResponse> DisconnectNew(bool sendEscape)
        {


            if (whileDisconnected || IpModemGateway.DuringDisconnectionIPModem)
            {
                ExtModemResponse badResponse = new ExtModemResponse();
                badResponse.state = IpModemState.InternalError;
                badResponse.echo = string.Empty;
                badResponse.raw = "Another disconnect in progress";
                return badResponse;
            }
            whileDisconnected = true;
            IpModemGateway.DuringDisconnectionIPModem = true;
            if (signal != null && !signal.IsSet)
                signal.Set();

            // When the last output contains ^SIS:, the escape sequence is skipped even if it was
            // requested.
            if(gateway.LastOutput.Contains("^SIS:"))
            {
                sendEscape = false;
            }

            if (sendEscape)
            {
                
                var resp = await gateway.SendCommand("+++", 3000);

            }
            // After a cancel, the teardown stops before closing and resetting the service.
            if (CancelHitted)
                return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = string.Empty, raw = string.Empty };

            await gateway.SendCommand("AT^SISC=0\r\n", 5000);
            var resetResponse = await gateway.SendCommand("AT^SISS=0,\"srvType\",\"none\"\r\n", 5000);

            gateway.MarkUnstable();
            ClearModemState();

            started = false;
            if (resetResponse == null)
            {
                resetResponse = new ExtModemResponse();
            }
            return resetResponse;

               
        }

        /// <summary>
        /// Starts StartBinaryMode without awaiting it, then releases the wait in
        /// OpenInternetServiceNew. If signal is still null, Set throws, and the catch puts an unset
        /// signal in its place.
        /// </summary>
        private void Gateway_ReadyToConnect(object sender, EventArgs e)
        {
            StartBinaryMode();
            try
            {
                fullmsg = string.Empty;
                signal.Set();
            }
            catch
            {
                signal = new System.Threading.ManualResetEventSlim(false);   
            }
        }


        /// <summary>
        /// Sends each queued command until it replies OK. maxTry is one budget for the whole list,
        /// not per command: with two commands, if the first needs 4 sends the second gets at most
        /// 7. Running out fails the dialog and returns the last reply. An empty list returns a
        /// default response.
        /// </summary>
        private async Task<ExtModemResponse> InitializeModemNew(int maxTry = 10)
        {

            ExtModemResponse response = null;

            foreach (var command in commands)
            {
                response = new ExtModemResponse();
                while ((response.state != IpModemState.OK) && (maxTry >= 0))
                {
                    if (CancelHitted)
                        return new ExtModemResponse() { state = IpModemState.CanceledByUser, echo = command, raw="Canceled by user" };

                    response = await gateway.SendCommand(command, 2000);
                    maxTry--;
                    if (response.state != IpModemState.OK)
                    response = gateway.GetLastResponse();

                }
                if (response.state != IpModemState.OK)
                {
                    FailNew("Unable to c onnect", response);
                    return response;
                }

            }


            return response ?? new ExtModemResponse();

        }

        /// <summary>
        /// Common failure exit: stops loading, closes the device and keeps the reply's raw text in
        /// FailRaw for DropConn. The message argument is shown only when useMessage is true.
        /// Otherwise the generic ConnectionFailed text is shown with FailRaw appended.
        /// </summary>
        void FailNew(string message, ExtModemResponse response, bool useMessage = false)
        {
            ApplicationManager.Instance.StopLoading();
            if (ApplicationManager.Instance.Device != null)
                ApplicationManager.Instance.Device.CloseDevice();

            FailRaw = response.raw;

            if (useMessage)
                DropConn(false, message);
            else
                DropConn(false);
        }

        /// <summary>
        /// Reopens the port and sends AT+IPR=9600 to set the modem's serial rate until it answers
        /// OK. The port speed alternates: even maxTry (10, 8, …) opens at the standard speed, odd
        /// (9, 7, …) with the high-speed flag, so a modem at either rate is reached. AT^SPOW=1,0,0
        /// then gets its own budget of 11 sends, and its reply is returned.
        /// </summary>
        private async Task<ExtModemResponse> Rs232Start()
        {
            ExtModemResponse response = new ExtModemResponse();

            int maxTry = 10;
            response.state = IpModemState.Unknown;
            while ((response.state != IpModemState.OK) && (maxTry >= 0))
            {
                bool connected = false;
                if (maxTry % 2 == 0)
                    connected = ApplicationManager.Instance.Connect(ApplicationManager.Instance.ComPort, selectedDevice, 5);
                else
                  connected =   ApplicationManager.Instance.Connect(ApplicationManager.Instance.ComPort, selectedDevice, 5, true);

                if (connected)
                {   
                    ApplicationManager.Instance.Device.EnableRTS();
                    ApplicationManager.Instance.Device.EnableDTR();
                    ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
                    ApplicationManager.Instance.Device.ModemEvent += Device_ModemEvent;
                    gateway.RefreshEvents();
                    response = await gateway.SendCommand("AT+IPR=9600\r\n", 2000);
                    if (response.state != IpModemState.OK)
                        response = gateway.GetLastResponse();
                    // maxTry drops only after a successful open. A failed open ends the method at
                    // once.
                    maxTry--;
                }
                else
                {
                    response.raw = "Port cannot be reopened";
                    response.echo = "AT+IPR=9600";
                    response.state = IpModemState.InternalError;
                    FailNew("Unable to switch baudrate", response);
                    // FailNew already calls DropConn, so this second call shows no second message.
                    DropConn(false);
                    return response;
                }
            }

            if (response.state != IpModemState.OK)
                return response;

            maxTry = 10;
            response.state = IpModemState.Unknown;
            while ((response.state != IpModemState.OK) && (maxTry >= 0))
            {
                response = await gateway.SendCommand("AT^SPOW=1,0,0\r\n", 2000);
                maxTry--;
                if (response.state != IpModemState.OK)
                    response = gateway.GetLastResponse();
            }
            return response;

        }

        public bool IsClosing { get; private set; }

        public bool ConnectingInProgress { get; private set; }

        void GetATInitCommand()
        {
            commands.Clear();
        
            commands.Add("AT^SISS=0,\"srvType\",\"Socket\"\r\n");
            commands.Add("AT^SISS=0,\"conId\",\"0\"\r\n");
            commands.Add("AT^SISS=0,\"address\",\"socktcp://" + config.IPAddr + ":" + config.Port + ";etx;timer=200\"\r\n");
        }

        void GetSICSCommand()
        {
            commands.Clear();
            commands.Add("AT^SICS=0,\"conType\",\"GPRS0\"\r\n");
            commands.Add("AT^SICS=0,\"apn\",\"" + config.APN + "\"\r\n");
        }

        /// <summary>
        /// Final step for both success and failure. It applies the current language again before
        /// reading resource strings. On failure it shows the message (the generic text when empty)
        /// with FailRaw on a new line, unless the window has already closed. Setting DialogResult
        /// throws when the window was not shown as a dialog, so that exception is ignored and Close
        /// still runs.
        /// </summary>
        void DropConn(bool result,string message = "")
        {
            RemoveEvents();

            LocalizationHelper.ChangeAppLanguage(ApplicationManager.Instance.ActualLanguage);
            if (string.IsNullOrWhiteSpace(message))
                message = SOLDERIA.Resources.Resources.ConnectionFailed;
            if (!string.IsNullOrWhiteSpace(FailRaw))
                message += "\n"+FailRaw;
            // A failure is shown once: a dialog that has already closed shows no further message.
            if (result == false && !IsClosed)
                MessageBox.Show(message);
            if (Dispatcher.CheckAccess())
            {
                try
                {
                    this.DialogResult = result;

                }
                catch
                {

                }
                if(!IsClosed)
                    this.Close();

            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        this.DialogResult = result;

                    }
                    catch
                    {

                    }
                    if (!IsClosed)
                        this.Close();
                });
                    
            }
        }

        private static string GetHexString(string msg)
        {
            return BitConverter.ToString(System.Text.Encoding.Default.GetBytes(msg)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Sends the escape sequence only when the modem is marked connected, which StartBinaryMode
        /// does. The device is then closed and the flags cleared even if DisconnectNew refused to
        /// run.
        /// </summary>
        private async Task CloseConnection()
        {

            await DisconnectNew(ApplicationManager.Instance.IsModemConnected);


            if (ApplicationManager.Instance.Device != null)
            {
                ApplicationManager.Instance.Device.CloseDevice();

            }
            ClearModemState();
            
        }

        private void ClearModemState()
        {
            ApplicationManager.Instance.IsModemConnected = false;
            ApplicationManager.Instance.IsIpModem = false;
        }

        /// <summary>
        /// Starts CloseConnection without awaiting it, then sets CancelHitted and gateway.Inactive,
        /// which the handshake methods check between steps. The window closes directly, without
        /// DropConn, so no message is shown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            CloseConnection();
            ApplicationManager.Instance.StopLoading();
            CancelHitted = true;
            gateway.Inactive = true;
            if(!IsClosed)
                this.Close();

        }

        /// <summary>
        /// Cleared at the start of each ConnectNew.
        /// </summary>
        bool CancelHitted = false;

        /// <summary>
        /// DropConn and Man_DeviceDisconnected test the IsClosed flag set here, so a second Close
        /// or message does not happen.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ApplicationManager.Instance.DuringStartModemConnection = false;
            IsClosed = true;

            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InvalidateVisual();
            // ConnectNew runs on a thread-pool thread so the serial handshake never blocks the UI;
            // every control update inside it goes through Dispatcher.Invoke for that reason. A
            // failure it throws fails the dialog.
            Task.Run(()=> ConnectNew()).ContinueWith(t => FailNew("Modem initialization failed ", new ExtModemResponse() { raw = t.Exception.InnerException.Message }), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

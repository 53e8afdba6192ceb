/*
 * Sends AT commands to the modem through ApplicationManager.Instance.Device and turns its text
 * replies into IpModemState values. A call to SendCommand or SendCommandRaw clears the buffer,
 * sends the command and blocks on a ManualResetEventSlim. Device_ModemEvent collects the incoming
 * text, strips the echoed command and splits it into lines for ParseReply, which sets laststate,
 * may raise connection events and calls Commit to release the waiter and report the reply.
 * RefreshEvents must have subscribed the modem handler before replies can arrive; SendCommand does
 * this itself. The static flags and LastRequestedCommand are shared by all instances.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SOLDERIA
{
    public class IpModemGateway
    {
        #region Static fields
        //used for display
        public static string LastRequestedCommand = String.Empty;

        /// <summary>
        /// While either flag is set, SendCommand accepts only commands that IsDisconnectCommand
        /// recognises.
        /// </summary>
        public static volatile bool DuringDisconnectionIPModem = false;
        public static volatile bool DuringDisconnectionLegacyModem = false;
        #endregion
        #region Events
        public event EventHandler ReadyToConnect;
        public event EventHandler Connected;
        public event EventHandler MustBeDisconnected;
        public event EventHandler MustBeReconnected;
        public event ModemMessageEventHandler GatewayMessage;
        #endregion
        #region Local fields

        /// <summary>
        /// When set, every send path returns CanceledByUser without sending anything.
        /// </summary>
        public bool Inactive = false;
        private string lastoutput;
        private string fullmsg;
        /// <summary>
        /// Falls back to the receive buffer until the first non-blank modem message sets
        /// lastoutput; within this class only Device_ModemEvent assigns it, and nothing here clears
        /// it.
        /// </summary>
        public string LastOutput
        {
            get
            {
                return lastoutput ?? fullmsg;
            }
            set
            {
                lastoutput = value;
            }
        }

        internal bool Legacy = true;

        public IpModemState laststate;

        /// <summary>
        /// Released by Commit and waited on by SendCommandRaw; RefreshEvents replaces it with a new
        /// unset one.
        /// </summary>
        private ManualResetEventSlim signal;

        private bool unstable = false;

        #endregion

        #region Private Events Handlers

        /// <summary>
        /// Replies can arrive in pieces, so text is gathered in fullmsg and unmatched lines are
        /// kept for the next call. For example, a first chunk '+CR' matches nothing and is kept;
        /// when 'EG: 0,1' arrives, the kept text and the new line join to '+CREG: 0,1', which
        /// ParseReply accepts.
        /// </summary>
        private void Device_ModemEvent(string msg)
        {
            if (String.IsNullOrWhiteSpace(msg))
                return;
            fullmsg += msg;

            // Strips the modem's echo of the command so the echo itself cannot match a reply
            // token. Before any command, or after a blank one, there is no echo to strip.
            if (!String.IsNullOrEmpty(LastRequestedCommand) && fullmsg.Contains(LastRequestedCommand))
            {
                fullmsg = fullmsg.Replace(LastRequestedCommand, String.Empty);
                if (String.IsNullOrWhiteSpace(msg))
                    return;
            }

            LastOutput = fullmsg;

            string unparsed = String.Empty;
            // A ^SISS reply anywhere in the buffer ends processing at once and leaves the buffer
            // as it is, without any line parsing.
            if (fullmsg.Contains("^SISS"))
            {
                 laststate = IpModemState.ISSReply;
                Commit();
                return;
            }
            // Carriage returns are dropped and blank lines skipped. Each line is tried after
            // whatever earlier lines stayed unmatched, and a match clears that carry-over.
            foreach (string s in fullmsg.Replace("\r", String.Empty).Split('\n').Where(x => !String.IsNullOrWhiteSpace(x)))
            {
                //Spoof our bytes with previous
                if (String.IsNullOrWhiteSpace(unparsed + s.Trim()))
                    continue;
                //Partially get response or return unparsed
                if (ParseReply(unparsed + s.Trim()))
                    unparsed = String.Empty;
                else unparsed += s;
            }
            //Return unparsed data to fullmsg for further processing
            fullmsg = unparsed + "\r\n";
        }

        /// <summary>
        /// Tests tokens in a fixed order and takes the first match, so CONNECT wins over OK, and a
        /// CME ERROR line is classed CmeErr before the plain ERROR test sees it. Spaces are removed
        /// for the ^SIS tests, so '^SIS: 0,0,' also matches, while the +CREG test needs the exact
        /// text with one space. Every match calls Commit; false means the line is kept for later.
        /// </summary>
        private bool ParseReply(string singleMessage)
        {
            string compactMsg = singleMessage.Replace(" ", String.Empty);
            if (singleMessage.Contains("+CREG: 0,1") || singleMessage.Contains("+CREG: 0,5"))
            {
                laststate = IpModemState.Correct;
                Commit();
                return true;
            }
            else if (compactMsg.Contains("^SIS:0,0,"))
            {
                // Busy asks for a disconnect when the modem is marked connected and for a
                // reconnect otherwise, before releasing the waiter.
                laststate = IpModemState.Busy;
                if (ApplicationManager.Instance.IsModemConnected)
                {
                    if (MustBeDisconnected != null)
                        MustBeDisconnected(this, null);
                }
                else
                {
                    if (MustBeReconnected != null)
                        MustBeReconnected(this, null);
                }

                Commit();
                return true;
            }
            else if (singleMessage.Replace(" ", String.Empty).Contains("^SISW:0,1"))
            {
                laststate = IpModemState.ReadyToConnect;
                if (ReadyToConnect != null)
                    ReadyToConnect(this, null);
                Commit();
                return true;
            } else if (singleMessage.Contains("CONNECT"))
            {
                // Removing before adding keeps one subscription to data events however often
                // CONNECT is seen.
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                laststate = IpModemState.Connected;
                if (Connected != null)
                    Connected(this, null);
                Commit();
                return true;
            }
            else if (singleMessage.Contains("OK"))
            {
                // The OK that ends a registration reply keeps the Correct of its +CREG line.
                if (laststate != IpModemState.Correct)
                    laststate = IpModemState.OK;
                Commit();
                return true;
            }
            else if (singleMessage.Contains("CME ERROR"))
            {
                if (MustBeDisconnected != null)
                    MustBeDisconnected(this, null);
                laststate = IpModemState.CmeErr;
                Commit();
                return true;
            } else if (singleMessage.Contains("ERROR"))
            {
                if (MustBeDisconnected != null)
                    MustBeDisconnected(this, null);
                laststate = IpModemState.Err;
                Commit();
                return true;
            } else if (compactMsg.Contains("^SISR:0,2"))
            { 
                if (MustBeReconnected != null)
                    MustBeReconnected(this, null);
                laststate = IpModemState.ReconnectNeeded;
                Commit();
                return true;
            }
            else if (singleMessage == "\r\nO" || singleMessage.Contains("\r\n0"))
            {
                laststate = IpModemState.OK;
                Commit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Once connected, data may arrive without a modem event, so a reply token still in the
        /// buffer is fed through Device_ModemEvent again to commit it; otherwise the buffer is
        /// emptied. Only the first of the three tokens found, in the order tested, is replayed.
        /// </summary>
        private void Device_PrepairedDataEvent(Enums.CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            //Recall commit event when devices is not on replied
            if (fullmsg.Contains("OK"))
            {
                Device_ModemEvent("OK");
                return;
            }
            if (fullmsg.Replace(" ", String.Empty).Contains("^SISR:0,2"))
            {
                Device_ModemEvent("^SISR:0,2");
                return;
            }
            if (fullmsg.Replace(" ", String.Empty).Contains("^SIS:0,0,"))
            {
                Device_ModemEvent("^SIS:0,0,");
                return;
            }
            fullmsg = String.Empty;
        }

        #endregion

        #region Local Directed Calls
        /// <summary>
        /// Sets the signal so a waiting SendCommandRaw returns, then reports a snapshot of the
        /// state and output to GatewayMessage subscribers. If setting fails, an unset signal
        /// replaces it and the report still goes out.
        /// </summary>
        private void Commit()
        {
            try
            {
                if (signal != null)
                    signal.Set();
            }
            catch
            {
                signal = new System.Threading.ManualResetEventSlim(false);
            }
            if (GatewayMessage != null)
                GatewayMessage(GetLastResponse());
        }
        #endregion

        #region External Directed Calls
        /// <summary>
        /// Unlike SendCommand, this neither checks the disconnection flags nor refreshes the
        /// subscription. It also returns a fresh snapshot instead of SendCommandRaw's result, so a
        /// timeout shows the state held at that moment, which is Unknown unless a reply has set
        /// another.
        /// </summary>
        public ExtModemResponse SendCommandNoAsync(string command, int timeout)
        {
            if (Inactive)
                return new ExtModemResponse()
                {
                    state = IpModemState.CanceledByUser,
                    raw = "Cancelled by user",
                    echo = LastRequestedCommand
                };
            if (ApplicationManager.Instance.Device == null)
                return new ExtModemResponse()
                {
                    state = IpModemState.InternalError,
                    raw = "Device port disconnected",
                    echo = LastRequestedCommand
                };
            fullmsg = String.Empty;
            SendCommandRaw(command, timeout);
            return GetLastResponse();
        }

        /// <summary>
        /// Removing before adding keeps exactly one modem handler; the new signal starts unset.
        /// </summary>
        public void RefreshEvents()
        {
            ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
            ApplicationManager.Instance.Device.ModemEvent += Device_ModemEvent;
            signal = new System.Threading.ManualResetEventSlim(false);
        }

        /// <summary>
        /// Nothing here awaits, so the call runs on the caller's thread and blocks it for up to
        /// timeout milliseconds inside SendCommandRaw.
        /// </summary>
        public async Task<ExtModemResponse> SendCommand(string command, int timeout = 2000, int maxRetry = 1)
        {
            if (DuringDisconnectionIPModem || DuringDisconnectionLegacyModem )
            {
                if (!IsDisconnectCommand(command))
                {
                    return new ExtModemResponse()
                    {
                        state = IpModemState.InternalError,
                        raw = "Unable to send during disconnection process",
                        echo = LastRequestedCommand
                    };
                }
            }

            if (Inactive)
                return new ExtModemResponse()
                {
                    state = IpModemState.CanceledByUser,
                    raw = "Cancelled by user",
                    echo = LastRequestedCommand
                };
            if (ApplicationManager.Instance.Device == null)
                return new ExtModemResponse()
                {
                    state = IpModemState.InternalError,
                    raw = "Device port disconnected",
                    echo = LastRequestedCommand
                };

            RefreshEvents();
            fullmsg = String.Empty;
            return SendCommandRaw(command, timeout);
        }

        /// <summary>
        /// Matches by substring: +++, AT^SISC=0, ATH, or the srvType none command including its
        /// trailing CR LF.
        /// </summary>
        private bool IsDisconnectCommand(string command)
        {
            if (command.Contains("+++"))
                return true;
            if (command.Contains("AT^SISC=0"))
                return true;
            if (command.Contains("AT^SISS=0,\"srvType\",\"none\"\r\n"))
                return true;
            if (command.Contains("ATH"))
                return true;
            return false;
        }

        /// <summary>
        /// Needs ApplicationManager.Instance.Device to be set, because the command is sent without
        /// a check. The state is reset to Unknown and the echo recorded before the cancel check, so
        /// even a cancelled call updates both. On timeout the echo is the command as passed, not
        /// the trimmed copy.
        /// </summary>
        public ExtModemResponse SendCommandRaw(string command, int timeout)
        {
            laststate = IpModemState.Unknown;
            LastRequestedCommand = command.Trim();
            if (Inactive || unstable)
                return new ExtModemResponse()
                {
                    state = IpModemState.CanceledByUser,
                    raw = "Cancelled by user",
                    echo = LastRequestedCommand
                };

            if (signal == null)
                signal = new ManualResetEventSlim(false);
            // A reply that matched twice, such as +CREG and the OK that ends it, may have set the
            // signal again after the previous command reset it.
            signal.Reset();
            ApplicationManager.Instance.Device.ConnectModem2(command);
            bool result = signal.Wait(timeout);
            signal.Reset();
            if (result)
                return GetLastResponse();
            return new ExtModemResponse()
            {
                state = IpModemState.Timeout,
                raw = String.Empty,
                echo = command
            };
        }

        /// <summary>
        /// LastOutput already falls back to fullmsg, so raw is the last collected output or,
        /// failing that, the current buffer.
        /// </summary>
        internal ExtModemResponse GetLastResponse(){
            return new ExtModemResponse(){
                state = laststate,
                raw = LastOutput ?? fullmsg,
                echo = LastRequestedCommand
            };
        }

        internal void ClearMsg(){
            fullmsg = String.Empty;
            unstable =false;
        }

        internal void MarkUnstable()
        {
            unstable = true;
        }

        #endregion

        public delegate void ModemMessageEventHandler(SOLDERIA.ExtModemResponse message);
    }

    public class ExtModemResponse
    {
        public IpModemState state;
        public string raw;
        public string echo = string.Empty;
    }
}

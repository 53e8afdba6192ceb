/*
 * Lets callers read and write controller values over a serial CommunicationManager and hands the
 * decoded answers back through events. Request methods build a frame with CommandManagerBase and
 * queue it on man. Answers return through man_SendExtractedDataEvent, which works out the real
 * command type from the project's device tree, decodes the payload with CommandTranslatorBase and
 * raises PrepairedDataEvent. A DispatcherTimer, created by RunIpTimeoutDispatcher or
 * RunNoIpTimeoutDispatcher and restarted by each received answer, ends a modem session that has
 * gone quiet for a minute or more. Disconnecting stops the send queue, sends escape and hang-up AT
 * commands through IpModemGateway, raises ModemDisconnected and resets the shared
 * ApplicationManager connection flags.
 */
namespace SOLDERIA.Devices
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Ports;
	using System.Linq;
	using System.Threading;
	using System.Timers;
	using System.Windows.Threading;
	using SOLDERIA.Commands;
	using SOLDERIA.Communication;
	using SOLDERIA.Enums;
	using SOLDERIA.Helpers;
	using SOLDERIA.Models;
	using SOLDERIA.ViewModels;
	using Timer = System.Timers.Timer;

	/// <summary>
	/// Each instance owns one CommunicationManager, one translator and one command builder; every
	/// request goes out through man, and every answer leaves through the events declared below.
	/// </summary>
	public class DeviceBase
	{
		#region Properties

		/// <summary>
		/// Public so callers can reach the communication layer directly; the constructor creates it
		/// and subscribes to its answer events, and every request method forwards to it.
		/// </summary>
		public CommunicationManager man;

		/// <summary>
		/// This is the control gets and processes the CommandManager data
		/// </summary>
		CommandTranslatorBase translator;

		/// <summary>
		/// This is the control that handles all messages to be sent to the CommunicationManager
		/// </summary>
		CommandManagerBase commands;

		/// <summary>
		/// Stores the Communication name of the serial port
		/// </summary>
		private string portName;
		/// <summary>
		/// Stores the modem timeout timer, to monitor data reading, when no data was read for over a minute, the connection is ended.
		/// </summary>
		private DispatcherTimer ModemTimeoutdispatcherTimer;
		/// <summary>
		/// Datetime, when last read from the port has been done.
		/// </summary>
		DateTime LastRead;

		/// <summary>
		/// Sends raw AT commands while disconnecting; DisconnectModem creates a new one if this
		/// field is null.
		/// </summary>
		private IpModemGateway gateway = new IpModemGateway();
		/// <summary>
		/// Both disconnect paths set this back to true after the optional escape sequence.
		/// </summary>
		public bool binarymode = true;
		string outputmsg;

		/// <summary>
		/// One decoded answer: command type, data point id (0 for answers that carry none), decoded
		/// value, whether it is shown, application id, and whether the value is an ACK or NACK
		/// result.
		/// </summary>
		public delegate void PrepairedDataDelegate(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false);
		public virtual event PrepairedDataDelegate PrepairedDataEvent;
		public delegate void SendMore();

		public delegate void SendRDOData(int dataPointId, int applicationID);
		/// <summary>
		/// Raised with man's RDO answers, passed on unchanged by man_SendExtractedRdoDataEvent.
		/// </summary>
		public virtual event SendRDOData SendRDODataEvent;

		public delegate void ModemMsgDelegate(string msg);
		/// <summary>
		/// Raised by man_SendModemExtractedDataEvent with the modem's text.
		/// </summary>
		public virtual event ModemMsgDelegate ModemEvent;

		public delegate void ModemDisconnectedDelegate();
		/// <summary>
		/// Raised by both disconnect paths after the hang-up commands and before ApplicationManager
		/// is told to disconnect.
		/// </summary>
		public virtual event ModemDisconnectedDelegate ModemDisconnected;

		public string PortName
		{
			get { return portName; }
		}


		public bool ModemOkRec { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Creates the translator, the command builder and a CommunicationManager built from the
		/// given serial settings, then subscribes to the manager's and the gateway's events.
		/// </summary>
		public DeviceBase(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
		{
			//instance the Command Manager

			translator = new CommandTranslatorBase();
			commands = new CommandManagerBase();

			//if not instanced--instance the Communication Manager
			if (man == null)
				man = new CommunicationManager(portName, baudRate, parity, dataBits, stopBits);
			this.portName = portName;

			//register to the SendExtractedDataEvent
			//with ungegistering at first (if there were any registrations, the method is not registered again,
			//because of the list with delegates)
			man.SendExtractedDataEvent -= man_SendExtractedDataEvent;
			man.SendExtractedDataEvent += man_SendExtractedDataEvent;
			// The same remove-then-add pairing keeps a single subscription for RDO answers and for
			// gateway messages.
			man.SendExtractedRdoDataEvent -= man_SendExtractedRdoDataEvent;
			man.SendExtractedRdoDataEvent += man_SendExtractedRdoDataEvent;

			gateway.GatewayMessage -= Gateway_GatewayMessage;
			gateway.GatewayMessage += Gateway_GatewayMessage;
		}

		//Binary Mode via USB CAble
		private void Man_SendBinaryExtractedDataEvent(CommandTypeEnum cType, byte[] data, byte commandType, int applicationId = 0)
		{
			// Handles answers that arrive as raw bytes, following the same path as
			// man_SendExtractedDataEvent. Each answer records LastRead and restarts the timeout
			// timer, but only after one of the Run...TimeoutDispatcher methods has created that
			// timer.
			if (ModemTimeoutdispatcherTimer != null)
			{
				LastRead = DateTime.Now;
				ModemTimeoutdispatcherTimer.Start();
			}

			var pointId = translator.GetDataPointId(data);

			bool isDomainStr = false;

			// The same device-tree lookup as in the list-based handler. Time and holiday answers,
			// and ids 0 or 1, keep the type they arrived with.
			if ((pointId > 1) && (cType != CommandTypeEnum.GET_HDAY) && (cType != CommandTypeEnum.GET_HTIME) && (cType != CommandTypeEnum.GET_TIME))
			{
				List<DeviceNode> list = new List<DeviceNode>();
				if (ApplicationManager.Instance.Project != null && ApplicationManager.Instance.Project.DeviceParameters != null &&
					ApplicationManager.Instance.Project.DeviceParameters.Count > 0)
				{
					ProjectControlModel.GetNodeById(pointId.ToString(), ApplicationManager.Instance.Project.DeviceParameters[0], ref list,
						applicationId);

					if (list.Count > 0)
					{
						var node = list[0];
						node.ApplicationId = applicationId;

						if (node.Command != cType)
						{
							cType = node.Command;
						}

						if (node.Command == CommandTypeEnum.DOMAIN_STR)
							isDomainStr = true;
						else
							isDomainStr = false;
					}
				}
			}

			cType = AnswerCommandTypeHelper.SwitchCommandIfNeeded(cType, commandType);
			if (isDomainStr && cType == CommandTypeEnum.DATAPOINT)
				cType = CommandTypeEnum.DOMAIN_STR;

			// The lookup above has already run, so the node's ApplicationId is updated even when
			// the answer is dropped in offline mode.
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			switch (cType)
			{
				case CommandTypeEnum.GET_TIME:
					object value = translator.GetDateTime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_TIME, 0, value);
					break;

				case CommandTypeEnum.GET_HDAY:
					value = translator.GetHDatetime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_HDAY, 0, value, applicationId: applicationId);
					break;

				case CommandTypeEnum.GET_HTIME:
					value = translator.GetHTime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_HTIME, 0, value, applicationId: applicationId);
					break;

				case CommandTypeEnum.GET_CONTROLLER_TYPE:
					value = translator.GetControllerType(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_CONTROLLER_TYPE, 0, value);
					break;

				case CommandTypeEnum.GET_SOFTWARE_VERSION:
					value = translator.GetSoftwareVersion(data);
					if (value != null)
						ApplicationManager.Instance.SoftwareVersion = (float)value;
					var id = translator.GetDataPointId(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_SOFTWARE_VERSION, id, value);
					break;

				case CommandTypeEnum.GET_BASIC_LANGUAGE:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_BASIC_LANGUAGE, 0, value);
					break;

				case CommandTypeEnum.GET_EXTREAD_SUPPORT:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_EXTREAD_SUPPORT, pointId, value);
					break;

				case CommandTypeEnum.SET_BASIC_LANGUAGE:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_BASIC_LANGUAGE, 0, value);
					break;

				case CommandTypeEnum.GET_BAUDRATE_BACNET:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_BAUDRATE_BACNET, 0, value);
					break;

				case CommandTypeEnum.SET_BAUDRATE_BACNET:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_BAUDRATE_BACNET, 0, value);
					break;

				case CommandTypeEnum.GET_ADDRESS_BACNET:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_ADDRESS_BACNET, 0, value);
					break;

				case CommandTypeEnum.SET_ADDRESS_BACNET:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_ADDRESS_BACNET, 0, value);
					break;

				case CommandTypeEnum.DATAPOINT:
					value = translator.ReadDataPoint(data);
					var dataPointId = translator.GetDataPointId(data);
					var displayed = translator.IsDataPointDisplayed(data);

					// DATAPOINT answers whose first byte is the character '0' are always marked as
					// displayed.
					if (isSimpleDatapoint(cType, data))
					{
						displayed = true;
					}

					if (ApplicationManager.Instance.AlwaysDisplayed)
					{
						displayed = true;
					}

					// Same RDO date range as in man_SendExtractedDataEvent, but without the
					// isACKorNACK flag.
					if (RDOHelper.IsRDONo244())
					{
						if (dataPointId >= 650 && dataPointId <= 659)
						{
							object date = translator.ReadRDODateTime(data);
							if (PrepairedDataEvent != null)
								PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, date, displayed, applicationId);
						}
						else
						{
							if (PrepairedDataEvent != null)
								PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, value, displayed, applicationId);
						}
					}
					else
					{
						if (PrepairedDataEvent != null)
							PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, value, displayed, applicationId);
					}

					break;
				// This handler sends DOMAIN_STR answers with the default application id of 0; the
				// list-based handler passes the real one.
				case CommandTypeEnum.DOMAIN_STR:
					value = translator.ReadDomainStr(data);
					var strId = translator.GetDataPointId(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.DOMAIN_STR, strId, value);
					break;
				case CommandTypeEnum.DATAPOINT_SET:
					value = translator.GetACKorNACK(data);
					var setId = translator.GetDataPointId(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.DATAPOINT_SET, setId, value);
					break;
			}
		}



		/// <summary>
		/// Passes man's RDO notification on unchanged to SendRDODataEvent.
		/// </summary>
		private void man_SendExtractedRdoDataEvent(int pointId, int applicationId)
		{
			if (SendRDODataEvent != null)
				SendRDODataEvent(pointId, applicationId);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates the timer with a 1 min 10 s interval but does not start it. It starts when the
		/// first answer arrives and restarts on each one after that.
		/// </summary>
		public void RunIpTimeoutDispatcher()
		{
			ModemTimeoutdispatcherTimer = new DispatcherTimer();
			ModemTimeoutdispatcherTimer.Interval = new TimeSpan(0, 1, 10);
			ModemTimeoutdispatcherTimer.Tick += IpModemTimeoutdispatcherTimer_Tick;
		}

		private void IpModemTimeoutdispatcherTimer_Tick(object sender, EventArgs e)
		{
			// Measures the gap since the last received answer.
			var diff = DateTime.Now - LastRead;

			// While a special window is open the check is skipped and the timer keeps ticking, so
			// no timeout can happen then.
			if (ApplicationManager.Instance.IsSpecialWindowOpened)
				return;

			// TimeSpan.Minutes is the minutes part of the gap. A gap of 70 s gives 1 and ends the
			// session; a gap of 50 s gives 0 and the timer ticks again.
			if (diff.Minutes != 0)
			{
				// The timer is stopped and the field is cleared before the window opens, so only
				// one window appears for this timeout, and later answers no longer restart a
				// timer.
				ModemTimeoutdispatcherTimer.Stop();
				ModemTimeoutdispatcherTimer = null;

				ModemDisconnectWindow window = new ModemDisconnectWindow("Timeout");
				window.Topmost = true;
				window.Show();
			}
		}

		/// <summary>
		/// Passes the modem's text on to ModemEvent subscribers.
		/// </summary>
		public void man_SendModemExtractedDataEvent(string msg)
		{
			if (ModemEvent != null)
			{
				ModemEvent(msg);
			}
		}

		/// <summary>
		/// Main answer path for messages split into string fields. It first works out the real
		/// command type, then decodes the payload according to that type and raises
		/// PrepairedDataEvent, except in offline mode.
		/// </summary>
		public virtual void man_SendExtractedDataEvent(CommandTypeEnum cType, List<string> data, byte commandType, int applicationId = 0)
		{
			if (ModemTimeoutdispatcherTimer != null)
			{
				LastRead = DateTime.Now;
				ModemTimeoutdispatcherTimer.Start();
			}

			// The id is read from the whole answer once. The GET_EXTREAD_SUPPORT case below reuses
			// it, while other cases read it again.
			var pointId = translator.GetDataPointId(data);

			bool isDomainStr = false;

			// For ids above 1 that are not time or holiday answers, the first node with this id in
			// the first device parameter tree decides the type. Example: an answer for point 120
			// arrives as DATAPOINT, but the node for 120 has Command DOMAIN_STR, so cType becomes
			// DOMAIN_STR and isDomainStr is set.
			if ((pointId > 1) && (cType != CommandTypeEnum.GET_HDAY) && (cType != CommandTypeEnum.GET_HTIME) && (cType != CommandTypeEnum.GET_TIME))
			{
				List<DeviceNode> list = new List<DeviceNode>();
				if (ApplicationManager.Instance.Project != null && ApplicationManager.Instance.Project.DeviceParameters != null &&
					ApplicationManager.Instance.Project.DeviceParameters.Count > 0)
				{
					ProjectControlModel.GetNodeById(pointId.ToString(), ApplicationManager.Instance.Project.DeviceParameters[0], ref list,
						applicationId);

					if (list.Count > 0)
					{
						var node = list[0];
						// Tags the project node with the application id of this answer.
						node.ApplicationId = applicationId;

						if (node.Command != cType)
						{
							cType = node.Command;
						}

						if (node.Command == CommandTypeEnum.DOMAIN_STR)
							isDomainStr = true;
						else
							isDomainStr = false;
					}
				}
			}

			// The raw commandType byte can still change the type. If it turns a domain node's
			// answer back into DATAPOINT, the next line restores DOMAIN_STR so that it is decoded
			// with ReadDomainStr.
			cType = AnswerCommandTypeHelper.SwitchCommandIfNeeded(cType, commandType);
			if (isDomainStr && cType == CommandTypeEnum.DATAPOINT)
				cType = CommandTypeEnum.DOMAIN_STR;

			// In offline mode the answer is dropped after the type has been resolved; no event is
			// raised.
			if (ApplicationManager.Instance.IsOfflineMode)
				return;


			switch (cType)
			{
				// Modem answers are decoded with GetModemData and reach listeners under the
				// GET_TIME type with point id 0.
				case CommandTypeEnum.CMODEM:
					object value = translator.GetModemData(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_TIME, 0, value);
					break;

				case CommandTypeEnum.GET_TIME:

					value = translator.GetDateTime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_TIME, 0, value);
					break;

				case CommandTypeEnum.GET_HDAY:
					value = translator.GetHDatetime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_HDAY, 0, value, applicationId: applicationId);
					break;

				case CommandTypeEnum.GET_HTIME:
					value = translator.GetHTime(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_HTIME, 0, value, applicationId: applicationId);
					break;

				case CommandTypeEnum.GET_CONTROLLER_TYPE:
					value = translator.GetControllerType(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_CONTROLLER_TYPE, 0, value);
					break;

				case CommandTypeEnum.GET_SOFTWARE_VERSION:
					// The version is also stored globally in ApplicationManager as a float when
					// decoding yields a value. The event is raised even when the value is null.
					value = translator.GetSoftwareVersion(data);
					if (value != null)
						ApplicationManager.Instance.SoftwareVersion = (float)value;
					var id = translator.GetDataPointId(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_SOFTWARE_VERSION, id, value);
					break;

				case CommandTypeEnum.GET_BASIC_LANGUAGE:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_BASIC_LANGUAGE, 0, value);
					break;

				case CommandTypeEnum.GET_EXTREAD_SUPPORT:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_EXTREAD_SUPPORT, pointId, value);
					break;

				case CommandTypeEnum.SET_BASIC_LANGUAGE:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_BASIC_LANGUAGE, 0, value);
					break;

				case CommandTypeEnum.GET_BAUDRATE_BACNET:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_BAUDRATE_BACNET, 0, value);
					break;

				case CommandTypeEnum.SET_BAUDRATE_BACNET:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_BAUDRATE_BACNET, 0, value);
					break;

				case CommandTypeEnum.GET_ADDRESS_BACNET:
					value = translator.ReadDataPoint(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.GET_ADDRESS_BACNET, 0, value);
					break;

				case CommandTypeEnum.SET_ADDRESS_BACNET:
					value = translator.GetACKorNACK(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.SET_ADDRESS_BACNET, 0, value);
					break;

				case CommandTypeEnum.DATAPOINT:
					value = translator.ReadDataPoint(data);
					var dataPointId = translator.GetDataPointId(data);

					// hexOk is true only when the first field is "F0"; it is passed on as
					// isACKorNACK so listeners can tell this form of answer apart.
					var hexOk = data != null && data.Count > 0 && data[0] == "F0";

					var displayed = translator.IsDataPointDisplayed(data);

					// Simple data point answers are always shown, and so is every answer when
					// AlwaysDisplayed is set; otherwise the flag decoded from the answer decides.
					if (isSimpleDatapoint(cType, data))
					{
						displayed = true;
					}

					if (ApplicationManager.Instance.AlwaysDisplayed)
					{
						displayed = true;
					}

					// With RDO 244, ids 650 to 659 inclusive carry dates. For example, id 655 is
					// decoded with ReadRDODateTime, while id 660 keeps the ReadDataPoint value.
					if (RDOHelper.IsRDONo244())
					{
						if (dataPointId >= 650 && dataPointId <= 659)
						{
							object date = translator.ReadRDODateTime(data);
							if (PrepairedDataEvent != null)
								PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, date, displayed, applicationId, hexOk);
						}
						else
						{
							if (PrepairedDataEvent != null)
								PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, value, displayed, applicationId, hexOk);
						}
					}
					else
					{
						if (PrepairedDataEvent != null)
							PrepairedDataEvent(CommandTypeEnum.DATAPOINT, dataPointId, value, displayed, applicationId, hexOk);
					}
					break;
				// Domain strings are decoded separately and keyed by the id read from the answer.
				case CommandTypeEnum.DOMAIN_STR:
					value = translator.ReadDomainStr(data);
					var strId = translator.GetDataPointId(data);
					if (PrepairedDataEvent != null)
						PrepairedDataEvent(CommandTypeEnum.DOMAIN_STR, strId, value, applicationId: applicationId);
					break;
				case CommandTypeEnum.DATAPOINT_SET:
					value = translator.GetACKorNACK(data);
					var setId = translator.GetDataPointId(data);
					// Set answers always go out with isACKorNACK set, so listeners treat the
					// decoded ACK or NACK as the result of a write.
					PrepairedDataEvent?.Invoke(CommandTypeEnum.DATAPOINT_SET, setId, value, applicationId: applicationId, isACKorNACK: true);
					break;
			}
		}

		/// <summary>
		/// True only for DATAPOINT answers whose first byte equals the character '0'. An empty
		/// array raises IndexOutOfRangeException.
		/// </summary>
		bool isSimpleDatapoint(CommandTypeEnum cType, byte[] data)
		{
			if (cType == CommandTypeEnum.DATAPOINT)
			{
				if (data[0] == '0')
				{
					return true;
				}
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// True only for DATAPOINT answers whose first field contains "30" anywhere, so both "30"
		/// and "A30" match. An empty list raises ArgumentOutOfRangeException.
		/// </summary>
		bool isSimpleDatapoint(CommandTypeEnum cType, List<string> data)
		{
			if (cType == CommandTypeEnum.DATAPOINT)
			{
				if (data[0].Contains("30"))
				{
					return true;
				}
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// Closes the Communication device
		/// </summary>
		public virtual void CloseDevice()
		{
			// The port is closed first and then every subscriber is dropped, so listeners of this
			// instance must subscribe again after the device is reopened.
			man.CloseDevice();
			ClearEvents();
		}

		/// <summary>
		/// Sets all four public events of this class to null and asks man to clear its own events.
		/// </summary>
		private void ClearEvents()
		{
			PrepairedDataEvent = null;
			SendRDODataEvent = null;
			ModemEvent = null;
			ModemDisconnected = null;
			if (man != null)
			{
				man.ClearEvents();
			}
		}

		/// <summary>
		/// Unlike CloseDevice, this leaves all event subscriptions in place.
		/// </summary>
		public virtual void ForceCloseDevice()
		{
			man.ForceCloseDevice();
		}

		/// <summary>
		/// Opens the device
		/// </summary>
		public virtual bool OpenDevice()
		{
			return man.OpenDevice();
		}

		public virtual void GetTime()
		{
			// Time requests and settings are queued with the last SendMessage flag false; holiday
			// and time-zone reads below pass true.
			man.SendMessage(CommandTypeEnum.GET_TIME, DevicesEnum.NONE, commands.GetTime(), false);
		}

		public virtual void SetTime(DateTime dt)
		{
			man.SendMessage(CommandTypeEnum.SET_TIME, DevicesEnum.NONE, commands.SetTime(dt), false);
		}

		public virtual void SetHTime(int zone, int y, int m, int d, int y1, int m1, int d1, int adress)
		{
			// Holiday dates are sent under the SET_HDAY command type.
			man.SendMessage(CommandTypeEnum.SET_HDAY, DevicesEnum.NONE, commands.SetHTime(zone, y, m, d, y1, m1, d1, adress), false);
		}

		public virtual void SetDomainTime(int param, int zone, int pg1, int pg2, int pg3, int atstarp, int atstart, int atstop)
		{
			// Sends application id 0; SetFreeDomainTime is the same call with a caller-given
			// application id.
			man.SendMessage(CommandTypeEnum.SET_HDAY, DevicesEnum.NONE, commands.SetDomainTime(param, zone, pg1, pg2, pg3, atstarp, atstart, atstop, 0), false);
		}

		public virtual void SetFreeDomainTime(int param, int zone, int pg1, int pg2, int pg3, int atstarp, int atstart, int atstop, int appId)
		{
			man.SendMessage(CommandTypeEnum.SET_HDAY, DevicesEnum.NONE, commands.SetDomainTime(param, zone, pg1, pg2, pg3, atstarp, atstart, atstop, appId), false);
		}

		/// <summary>
		/// Holiday and time-zone reads are queued with the last flag true, the same slot
		/// GetDataPoint uses for highPriority.
		/// </summary>
		public virtual void GetHoliday(int dayzone, int adress)
		{
			man.SendMessage(CommandTypeEnum.GET_HDAY, DevicesEnum.NONE, commands.GetHolidayProgramData(dayzone, adress), true);
		}

		public virtual void GetTimeData(int param, int zone)
		{
			man.SendMessage(CommandTypeEnum.GET_HTIME, DevicesEnum.NONE, commands.GetTimeZone(param, zone), true);
		}

		public virtual void GetFreeTimeData(int param)
		{
			man.SendMessage(CommandTypeEnum.GET_HTIME, DevicesEnum.NONE, commands.GetFreeTimeZone(param), true);
		}


		public virtual void ConnectModem(string command)
		{
			man.SendMessage(CommandTypeEnum.CMODEM, DevicesEnum.NONE, commands.GetModemStr(command), false);
		}

		public virtual void ConnectModem2(string command)
		{
			// Uses man.DoSendMessage instead of SendMessage, with a different modem string builder
			// and no priority flag.
			man.DoSendMessage(CommandTypeEnum.CMODEM, DevicesEnum.NONE, commands.GetModemStr2(command));
		}

		/// <summary>
		/// Change IPModem Baudrate 
		/// </summary>
		/// <param name="speed">Set Device to Use NewBaud speed</param>
		public virtual void ChangeBaudrate(IpModemBaudrate speed)
		{
			man.ChangeBaudrate(speed);
		}

		public void DisconnectIpModem(bool binary = true)
		{
			// Modem events are cleared even when one of the guards below returns early.
			man.ClearIpModemEvents();

			if (!ApplicationManager.Instance.IsModemConnected)
			{
				return;
			}

			if (!ApplicationManager.Instance.IsIpModem)
			{
				return;
			}

			// The static flag stops a second call from running the sequence again while a
			// disconnection is already under way.
			if (IpModemGateway.DuringDisconnectionIPModem)
			{
				return;
			}

			IpModemGateway.DuringDisconnectionIPModem = true;

			// The queue timeout timer is paused while the queue is emptied, then restarted with a
			// 500 ms interval.
			Timers.QueueTimeoutTimer.Enabled = false;
			man.ClearQueue(false);
			Timers.QueueTimeoutTimer.Interval = 500;
			Timers.QueueTimeoutTimer.Enabled = true;

			// Thread.Sleep blocks the calling thread for one second before the escape sequence is
			// sent.
			Thread.Sleep(1000);

			// "+++" is the Hayes escape sequence that switches the modem from data to command
			// mode; it is sent only when binary is true.
			if (binary)
				gateway.SendCommandNoAsync("+++", 3000);

			binarymode = true;

			// The two AT commands are sent in order, each with a 5000 timeout argument.
			// Subscribers to ModemDisconnected run only after both have been sent.
			gateway.SendCommandNoAsync("AT^SISC=0\r\n", 5000);
			gateway.SendCommandNoAsync("AT^SISS=0,\"srvType\",\"none\"\r\n", 5000);

			if (ModemDisconnected != null)
			{
				ModemDisconnected();
			}

			// The queue is emptied again, dropping anything queued while the commands ran or while
			// subscribers handled the event.
			man.ClearQueue(false);

			ApplicationManager.Instance.IsIpModem = false;
			ApplicationManager.Instance.IsModemConnected = false;
			ApplicationManager.Instance.Disconnect();

			if (ModemTimeoutdispatcherTimer != null)
			{
				ModemTimeoutdispatcherTimer.Stop();
			}

			// Clearing the field means later answers no longer restart a timeout timer until a
			// Run...TimeoutDispatcher method is called again.
			ModemTimeoutdispatcherTimer = null;
		}

		private void Gateway_GatewayMessage(ExtModemResponse message)
		{

		}


		/// <summary>
		/// Uses the extended read frame when the controller reports extended read support, and the
		/// simple frame otherwise. Both use application id 0.
		/// </summary>
		public virtual void GetDataPoint(int DataPointId, bool highPriority = false)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			if (ApplicationManager.Instance.IsExtSupport == true)
			{
				man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetDataPoint(DataPointId, 0), highPriority);
			}
			else
			{
				man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetSimpleDataPoint(DataPointId, 0), highPriority);
			}
		}

		/// <summary>
		/// Always uses the simple frame, whatever the extended read support setting, with a
		/// low-priority flag.
		/// </summary>
		public virtual void GetSimpleDataPoint(int DataPointID)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetSimpleDataPoint(DataPointID, 0), false);
		}

		public virtual void GetSimpleDataPointWithAppId(int dataPointId, int appId)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetSimpleDataPoint(dataPointId, appId), false);
		}
		/// <summary>
		/// Same choice as GetDataPoint, but with a caller-given application id.
		/// </summary>
		public virtual void GetDataPointWithAppId(int dataPointId, int appId, bool highPriority = false)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			if (ApplicationManager.Instance.IsExtSupport == true)
			{
				man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetDataPoint(dataPointId, appId), highPriority);
			}
			else
			{
				man.SendMessage(CommandTypeEnum.DATAPOINT, DevicesEnum.NONE, commands.GetSimpleDataPoint(dataPointId, appId), highPriority);
			}
		}

		public virtual void GetStrDomain(int domainId, int appId)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DOMAIN_STR, DevicesEnum.NONE, commands.GetDomain(domainId, appId), false);
		}

		/// <summary>
		/// Uses the single-argument GetDomain builder, without an application id.
		/// </summary>
		public virtual void GetStrDomain(int domainId)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DOMAIN_STR, DevicesEnum.NONE, commands.GetDomain(domainId), false);
		}

		public virtual void GetControllerType(int adress)
		{
			man.SendMessage(CommandTypeEnum.GET_CONTROLLER_TYPE, DevicesEnum.NONE, commands.GetControllerType(adress), false);
		}

		public virtual void GetSoftwareVersion()
		{
			// Does nothing while a modem connection is being started.
			if (ApplicationManager.Instance.DuringStartModemConnection)
				return;
			man.SendMessage(CommandTypeEnum.GET_SOFTWARE_VERSION, DevicesEnum.NONE, commands.GetSoftwareVersion(), false);

			// Calls the communication timeout handler directly with null arguments, right after
			// the request is queued.
			CommunicationManager.TimeoutTimer_Elapsed(null, null);
		}

		public virtual void Flush()
		{
			man.Flush();
		}

		public virtual void GetSupportExtendedReadDataPoint()
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.GET_EXTREAD_SUPPORT, DevicesEnum.NONE, commands.GetSupportExtendedReadDataPoint(), false);
		}

		public virtual void GetBasicLanguage()
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.GET_BASIC_LANGUAGE, DevicesEnum.NONE, commands.GetBasicLanguage(), false);
		}

		public virtual void SetBasicLanguage(int index)
		{
			// Unlike the matching get request, this is sent even in offline mode;
			// SetBaudRateBACNet below is the same.
			man.SendMessage(CommandTypeEnum.SET_BASIC_LANGUAGE, DevicesEnum.NONE, commands.SetBasicLanguage(index), false);
		}

		public virtual void GetBaudRateBACNet()
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.GET_BAUDRATE_BACNET, DevicesEnum.NONE, commands.GetBaudRateBACNet(), false);
		}

		public virtual void SetBaudRateBACNet(int index)
		{
			man.SendMessage(CommandTypeEnum.SET_BAUDRATE_BACNET, DevicesEnum.NONE, commands.SetBaudRateBACNet(index), false);
		}

		public virtual void GetAddressBACNet()
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			// The only request in this class queued with DevicesEnum.UNKNOWN instead of NONE.
			man.SendMessage(CommandTypeEnum.GET_ADDRESS_BACNET, DevicesEnum.UNKNOWN, commands.GetAddressBACNet(), false);
		}

		public virtual void SetAddressBACNet(int index)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.SET_ADDRESS_BACNET, DevicesEnum.NONE, commands.SetAddressBACNet(index), false);
		}

		public virtual void SetDataPoint(int dataPointId, int newValue, int appId = 0)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;


			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE, commands.SetDataPoint(dataPointId, newValue, appId), false);
		}

		public virtual void SetDataPoint(int dataPointId, string newValue, int appId)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE, commands.SetDataPoint(dataPointId, newValue, appId), false);
		}

		/// <summary>
		/// The arguments are in the order id, appId, value, unlike SetDataPoint(id, value, appId);
		/// both build the same frame.
		/// </summary>
		public virtual void SetDataPointWithAppId(int dataPointId, int appId, int newValue)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE, commands.SetDataPoint(dataPointId, newValue, appId), false);
		}

		public virtual void SetDataPointInt(int dataPointId, int newValue)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
				return;

			// Builds the frame with SetDataPointInt, not SetDataPoint.
			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE,
				commands.SetDataPointInt(dataPointId, newValue), false);
		}

		public virtual void EnableRTS()
		{
			// RTS and DTR control is passed straight to man.
			man.EnableRTS();
		}

		public virtual void DisableRTS()
		{
			man.DisableRTS();
		}

		public virtual void EnableDTR()
		{
			man.EnableDTR();
		}

		public virtual void DisableDTR()
		{
			man.DisableDTR();
		}
		#endregion

		#region IModem

		/// <summary>
		/// These float writes are sent without an offline check, unlike the int and string
		/// overloads.
		/// </summary>
		internal void SetDataPoint(int dataPointId, float newValue)
		{
			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE,
				commands.SetDataPointFloat(dataPointId, newValue), false);
		}

		internal void SetDataPoint(int dataPointId, float newValue, int appId)
		{
			man.SendMessage(CommandTypeEnum.DATAPOINT_SET, DevicesEnum.NONE,
				commands.SetDataPointFloat(dataPointId, newValue, appId), false);
		}

		/// <summary>
		/// Entry point for ending any modem session. It checks the connection, empties the queue,
		/// optionally logs the reason, then chooses the IP or the legacy sequence.
		/// </summary>
		public void DisconnectModem(bool binary = true, string reason = "")
		{
			if (gateway == null)
			{
				gateway = new IpModemGateway();
			}

			if (!ApplicationManager.Instance.IsModemConnected)
			{
				return;
			}

			man.ClearQueue(false);

			// A non-blank reason is appended with a UTC time stamp to DisconnectLog.txt on the
			// desktop.
			if (!string.IsNullOrWhiteSpace(reason))
			{
				using (StreamWriter log = File.AppendText(Path.Combine(Environment.GetFolderPath(
							Environment.SpecialFolder.Desktop), "DisconnectLog.txt")))
				{
					log.WriteLine(DateTime.UtcNow + " Modem disconnected! Reason: " + reason);
				}
			}

			if (ApplicationManager.Instance.IsIpModem)
			{
				// DisconnectIpModem repeats the connection check and also guards against running
				// twice.
				DisconnectIpModem(binary);

				return;
			}

			DisconnectLegacyModem(binary);
		}

		public void DisconnectLegacyModem(bool binary = true)
		{
			// Unlike the IP path, there is no connection or re-entry guard here, so the sequence
			// runs every time it is called.
			man.ClearIpModemEvents();

			IpModemGateway.DuringDisconnectionLegacyModem = true;

			Timers.QueueTimeoutTimer.Enabled = false;
			man.ClearQueue(false);
			Timers.QueueTimeoutTimer.Interval = 500;
			Timers.QueueTimeoutTimer.Enabled = true;

			Thread.Sleep(1000);

			if (binary)
				gateway.SendCommandNoAsync("+++", 3000);

			binarymode = true;

			// ATH is the Hayes hang-up command. IsModemConnected is cleared before
			// ModemDisconnected is raised, which is the reverse of the order in the IP path.
			gateway.SendCommandNoAsync("ATH\r\n", 2000);
			ApplicationManager.Instance.IsModemConnected = false;

			if (ModemDisconnected != null)
				ModemDisconnected();

			ApplicationManager.Instance.Disconnect();

			man.ClearQueue(false);

			ModemTimeoutdispatcherTimer?.Stop();
			ModemTimeoutdispatcherTimer = null;
		}

		/// <summary>
		/// Creates a timer with a 2 min 10 s interval that is not yet running. Like the IP timer,
		/// it starts with the first received answer.
		/// </summary>
		internal void RunNoIpTimeoutDispatcher()
		{
			ModemTimeoutdispatcherTimer = new DispatcherTimer();
			ModemTimeoutdispatcherTimer.Interval = new TimeSpan(0, 2, 10);

			// Hook up the Tick event for the timer. 
			ModemTimeoutdispatcherTimer.Tick += ModemTimeoutdispatcherTimer_Tick;
		}

		private void ModemTimeoutdispatcherTimer_Tick(object sender, EventArgs e)
		{
			var diff = DateTime.Now - LastRead;

			// Same minutes-part test as the IP tick, but with no special-window check; on timeout
			// it hangs up directly through DisconnectLegacyModem with the escape sequence.
			if (diff.Minutes != 0)
			{
				ModemTimeoutdispatcherTimer.Stop();
				ModemTimeoutdispatcherTimer = null;
				DisconnectLegacyModem();
			}
		}

		#endregion IModem
	}
}

using SOLDERIA.Communication;
using SOLDERIA.Controls.Project;
using SOLDERIA.Converters;
using SOLDERIA.Data;
using SOLDERIA.DevCommands;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using SOLDERIA.ViewModels;
using SOLDERIA.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SOLDERIA
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static MainWindow Instance { get; private set; }

		/// <summary>
		/// Gets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public MainWindowViewModel ViewModel => (MainWindowViewModel) DataContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="MainWindow"/> class.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			Instance = this;
		}

		private bool isLogout = false;

		/// <summary>
		/// Called on every shutdown path. The flag is cleared and the buffered modem text dropped,
		/// so a second call does nothing and no partial reply is carried over.
		/// </summary>
		private void CloseModemIfNeeded()
		{
			if (ApplicationManager.Instance.IsModemConnected)
			{
				DisconnectModem("Application closed");
				ApplicationManager.Instance.IsModemConnected = false;
				outputmsg = string.Empty;
			}
		}

		/// <summary>
		///     Disconnects the modem.
		/// </summary>
		/// <param name="reason">The reason.</param>
		private void DisconnectModem(string reason)
		{
			// This overload always uses the modal disconnect window, so the caller waits until the
			// disconnect window closes.
			DisconnectModem(true, reason);
		}

		/// <summary>
		///     Called when [closing].
		/// </summary>
		/// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Logout has already asked for confirmation and started a new process, so the close
			// prompt is skipped here.
			if (isLogout)
			{
				CloseModemIfNeeded();
				Application.Current.Shutdown();
				return;
			}

			if (MessageBox.Show(this, SOLDERIA.Resources.Resources.Wanttoclose, SOLDERIA.Resources.Resources.Question,
				                MessageBoxButton.YesNo) == MessageBoxResult.No)
			{
				e.Cancel = true;
				return;
			}

			// The modem is closed before Shutdown because the window and its dispatcher are gone
			// after that.
			CloseModemIfNeeded();
			Application.Current.Shutdown();
		}

		/// <summary>
		///     Disconnects the modem.
		/// </summary>
		/// <param name="binary">if set to <c>true</c> [binary].</param>
		/// <param name="reason">The reason.</param>
		private void DisconnectModem(bool binary = true, string reason = "")
		{
			// Unsubscribed before the connection check, so a deliberate disconnect never raises
			// the Disconnected message box, even when no modem is connected.
			ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;

			if (!ApplicationManager.Instance.IsModemConnected)
			{
				return;
			}

			CloseSpecialWindows();

			var modemWindow = new ModemDisconnectWindow(binary, reason);
			// Binary mode blocks until the disconnect window closes. Non-binary mode returns at
			// once, so the modem event thread that calls through Dispatcher.Invoke is not held
			// while the window is open.
			if (binary)
			{
				modemWindow.ShowDialog();
			}
			else
			{
				modemWindow.Show();
			}
		}

		/// <summary>
		///     Handles the Click event of the MenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			var themeSelector = new ThemeSelectorWindow
				{
					Owner = this
				};
			themeSelector.Show();
		}

		/// <summary>
		///     Handles the Click event of the mItemSetTime control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemSetTime_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
			{
				Focus();

				MessageBox.Show(SOLDERIA.Resources.Resources.NotAvailableInOfflineMode);
				return;
			}

			var setTimeWindow = new SetTimeWindow
				{
					Owner = this
				};
			setTimeWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the MenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemExit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		///     Handles the Click event of the mItemNewProject control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemNewProject_Click(object sender, RoutedEventArgs e)
		{
			var appManager = ApplicationManager.Instance;

			// Loading, data point collection and any open connection are stopped before the
			// project dialog opens, so the new device starts from an idle state.
			appManager.StopLoading();

			appManager.DatapointCollectionRunned = false;

			appManager.Disconnect();

			ViewModel.SetEvents();

			if (appManager.IsProjectOpen)
			{
				appManager.IsProjectOpen = false;
			}

			// Open project comes here too, with the project window in its open style.
			var projectWindow = new ProjectWindow(sender != mItemOpenProject);
			var result = projectWindow.ShowDialog();

			if (result == true)
			{
				if (appManager.Device == null)
				{
					appManager.ResetAppInstance();
					return;
				}

				// Removing the handler before adding it keeps exactly one subscription, however
				// often a project is created or opened.
				appManager.Device.ModemDisconnected -= Device_ModemDisconnected;
				appManager.Device.ModemDisconnected += Device_ModemDisconnected;

				appManager.IsProjectOpen = true;

				appManager.IsProjectSaved = false;
				// New project stays disabled while a project is open. It is enabled again by Close
				// project and by the missing-file rollback below.
				mItemNewProject.IsEnabled = false;

				// A missing device file rolls back every flag set above, and the method returns
				// before any handler or timer is configured.
				if (!File.Exists(projectWindow.DeviceXmlPath))
				{
					appManager.IsProjectOpen = false;
					appManager.DeviceFileName = string.Empty;
					appManager.Project = new SolderiaProject();
					mItemNewProject.IsEnabled = true;

					Focus();

					MessageBox.Show(SOLDERIA.Resources.Resources.filenotfound + Environment.NewLine + projectWindow.DeviceXmlPath);

					// The IP-modem flag is read before the modem is disconnected. Only non-IP
					// connections get the extra Disconnect call.
					var lastTcpIP = false;
					if (appManager.IsIpModem)
					{
						lastTcpIP = true;
					}

					if (appManager.IsModemConnected)
					{
						DisconnectModem("No .edf file");
					}

					if (!lastTcpIP)
					{
						appManager.Disconnect();
					}

					ViewModel.IsLoading = false;

					appManager.ResetAppInstance();

					return;
				}

				var projectControl = new ProjectControl();

				//Eventek rakasztasa                                                     ;-(
				ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

				// Modem links get a 10000 ms queue timeout (10 s). Direct links get 500 ms (0.5
				// s).
				if (ApplicationManager.Instance.IsModemConnected)
				{
					outputmsg = string.Empty;
					ApplicationManager.Instance.Device.ModemEvent += Device_ModemEvent;
					ApplicationManager.Instance.TimeoutInterval = 10000;
					// The silence timer, restarted by every answer, drops a modem line that goes quiet.
					if (ApplicationManager.Instance.IsIpModem)
					{
						ApplicationManager.Instance.Device.RunIpTimeoutDispatcher();
					}
					else
					{
						ApplicationManager.Instance.Device.RunNoIpTimeoutDispatcher();
					}
				}
				else
				{
					ApplicationManager.Instance.TimeoutInterval = 500;
				}

				if (!ApplicationManager.Instance.IsOfflineMode)
				{
					// Extended read support is probed only when a device is online. Offline,
					// IsExtSupport keeps its previous value.
					ApplicationManager.Instance.IsExtSupport = new SupportExtendedReadDataPointGetter(ApplicationManager.Instance.Device).Run();
				}
				Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;

				if (Timers.QueueTimeoutTimer != null)
				{
					CommunicationManager.ConfigureQueue();
				}

				if (projectWindow.SelectedAction == ProjectWindow.Actions.Open)
				{
					// On Open, translation is suppressed while the file is loaded and turned back
					// on right after FillData.
					LocalizationHelper.DoNotTranslate = true;
				}

				projectControl.FillData(projectWindow.DeviceXmlPath);
				LocalizationHelper.DoNotTranslate = false;

				g_contentContainer.Children.Clear();
				g_contentContainer.Children.Add(projectControl);

				if (projectWindow.SelectedAction == ProjectWindow.Actions.New)
				{
					// On New, set the ActualLanguage
					appManager.Project.Language = appManager.ActualLanguage.ToString();
				}
				else
				{
					// On Open, check if the language is match with the open file's language (only if ActualLanguage was set in the edf!!!)
					if (!string.IsNullOrEmpty(appManager.Project.Language))
					{
						// The comparison runs only when the file stores a language. The user is
						// warned and loading continues.
						if (appManager.Project.Language != appManager.ActualLanguage.ToString())
						{
							NolockMessageBox.Show(SOLDERIA.Resources.Resources.ProjectLanguageIsDifferentFromCurrentlyUsed, SOLDERIA.Resources.Resources.Warning);
						}
					}
				}
			}
			else
			{
				ApplicationManager.Instance.StopLoading();
			}
		}

		private void Device_ModemDisconnected()
		{
			NolockMessageBox.Show(SOLDERIA.Resources.Resources.Disconnected);
		}

		#region Modem disconnect
		string outputmsg;
		void Device_ModemEvent(string msg)
		{
            // Modem replies can arrive in fragments, so they are collected in outputmsg. Spaces
            // are removed before matching, so "^SISR: 0,2" and "^SISR:0,2" both match.
            outputmsg += msg;

            if (outputmsg.Replace(" ", string.Empty).Contains("^SISR:0,2")
                        || outputmsg.Replace(" ", string.Empty).Contains("^SIS:0,0,")
                        )
            {
                IpModemGateway.DuringDisconnectionIPModem = false;
                IpModemGateway.DuringDisconnectionLegacyModem = false;
                // Both handlers are removed first, so later modem output cannot start the same
                // disconnect a second time.
                ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
                ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
                outputmsg = string.Empty;

                // Marshals onto the UI thread, which must own the window that DisconnectModem
                // opens.
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        DisconnectModem(false, "SISR:0,2 or SIS:0,0,X occurred");
                    })
                );
            }


            // The buffer is cleared after each OK. This check runs after the disconnect checks, so
            // a fragment holding both a disconnect code and OK still triggers the disconnect.
            if (outputmsg.Replace(" ", string.Empty).Contains("OK"))
            {
                outputmsg = string.Empty;
            }

            if (!ApplicationManager.Instance.IsIpModem)
            {
                // Legacy modems only: this checks the current message, not the collected buffer.
                if (msg.Replace(" ", string.Empty).Contains("NOCARRIER"))
                {
                    IpModemGateway.DuringDisconnectionLegacyModem = false;
                    ApplicationManager.Instance.Device.ModemEvent -= Device_ModemEvent;
                    ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
                    outputmsg = string.Empty;

                    Dispatcher.Invoke(
                        new Action(() =>
                        {
                            DisconnectModem(false, "NO CARRIER occurred");
                        })
                    );
                }
            }
        }

        #endregion
        /// <summary>
        ///     Closes the special windows.
        /// </summary>
        public void CloseSpecialWindows()
        {
		}

		/// <summary>
		///     Handles the Click event of the mItemOpenProject control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemOpenProject_Click(object sender, RoutedEventArgs e)
		{
			mItemNewProject_Click(mItemOpenProject, e);
		}

		/// <summary>
		///     Handles the Click event of the mItemSaveProject control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemSaveProject_Click(object sender, RoutedEventArgs e)
		{
			var error = string.Empty;

			CollectData();

			// BuildXML reports failure through error. Empty means the XML is usable, and any
			// other text is rethrown as an exception.
			var xmlToWrite = XMLHelper.BuildXML(out error, null, false);
			if (string.IsNullOrEmpty(error))
			{
				// The first save goes to a chosen or standard location. Later saves overwrite
				// SavedProjectName without asking.
				if (!ViewModel.IsProjectSaved)
				{
					if (ApplicationManager.Instance.IsStandardApplication)
					{
						var parentDir = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
						                         .FullName;

						// On Windows versions with major number 6 and later, ApplicationData is
						// nested one level deeper. For example, C:\Users\name\AppData\Roaming goes
						// up two levels to C:\Users\name, while older systems need only one level.
						if (Environment.OSVersion.Version.Major >= 6)
						{
							parentDir = Directory.GetParent(parentDir).FullName;
						}

						if (!Directory.Exists(parentDir + "\\SOLDERIA Service Tool\\" + "Standard applications"))
						{
							Directory.CreateDirectory(parentDir + "\\SOLDERIA Service Tool\\" + "Standard applications");
						}

						// The file name comes from the project name, so saving a standard
						// application under an existing name replaces that file.
						var fullPath = parentDir + "\\SOLDERIA Service Tool\\" + "Standard applications\\" +
										ApplicationManager.Instance.Project.ProjectName + ".edf";

						xmlToWrite.Save(fullPath);
						Focus();

						MessageBox.Show(this, fullPath + " " + SOLDERIA.Resources.Resources.Saved);

						ApplicationManager.Instance.IsProjectSaved = true;
						ApplicationManager.Instance.SavedProjectName = fullPath;
					}
					else
					{
						SaveFile(xmlToWrite);
					}
				}
				else
				{
					var filename = ApplicationManager.Instance.SavedProjectName;
					xmlToWrite.Save(filename);
					MessageBox.Show(this, filename + SOLDERIA.Resources.Resources.Saved);
					ApplicationManager.Instance.IsProjectSaved = true;
				}
			}
			else
			{
				throw new Exception(error);
			}
		}

		private void CollectData()
		{

			// The progress window runs the collection with IsWrite false and blocks until it
			// closes. pbWindow is kept so callers can check isCanceled afterwards.
			pbWindow = new ProgressBarWindow(false)
			{
				Owner = this
			};

			pbWindow.IsWrite = false;
			pbWindow.ShowDialog();
		}

		/// <summary>
		///     Saves the file.
		/// </summary>
		/// <param name="xmlToWrite">The XML to write.</param>
		private void SaveFile(System.Xml.Linq.XElement xmlToWrite)
		{
			var saveFileWindow = new Microsoft.Win32.SaveFileDialog();
			saveFileWindow.RestoreDirectory = true;
			saveFileWindow.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			saveFileWindow.DefaultExt = ".txt";
			saveFileWindow.Filter = "Solderia device files (.edf)|*.edf";

			// If the dialog is cancelled, IsProjectSaved and SavedProjectName are left unchanged.
			var result = saveFileWindow.ShowDialog();
			if (result == true)
			{
				var fullPath = saveFileWindow.FileName;
				xmlToWrite.Save(fullPath);
				Focus();

				MessageBox.Show(this, fullPath + " " + SOLDERIA.Resources.Resources.Saved);

				ApplicationManager.Instance.IsProjectSaved = true;
				ApplicationManager.Instance.SavedProjectName = fullPath;
			}
		}

		/// <summary>
		///     Handles the Click event of the mItemSaveAsProject control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemSaveAsProject_Click(object sender, RoutedEventArgs e)
		{
			var error = string.Empty;
			// Offline projects have no device to collect from, so Save As writes the current
			// values. A cancelled collection aborts the save.
			if (!ApplicationManager.Instance.IsOfflineMode)
			{
				CollectData();
				if (pbWindow.isCanceled)
					return;
			}

			var convert = new EmptyConvertMessage();

			var xmlToWrite = XMLHelper.BuildXML(out error, convert, false);

			if (string.IsNullOrEmpty(error))
			{
				// Conversion warnings are only shown, and the file is saved anyway.
				if (convert.Message.Length > 0)
				{
					CustomMessageBoxWindow.Show(convert.Message, SOLDERIA.Resources.Resources.STD_WARNING);
				}
				SaveFile(xmlToWrite);
				ViewModel.IsFirstTimeSaved = true;
			}
			else
			{
				throw new Exception(error);
			}
		}

		/// <summary>
		///     Handles the Click event of the mItemDeviceEditor control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemDeviceEditor_Click(object sender, RoutedEventArgs e)
		{
			// Any exception from the editor window is swallowed, and the main window stays open.
			try
			{
				var deviceEditorWindow = new DeviceEditorWindow
					{
						Owner = this
					};
				deviceEditorWindow.ShowDialog();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		///     Handles the Click event of the mItemImportDataPoints control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemImportDataPoints_Click(object sender, RoutedEventArgs e)
		{
			var importWindow = new ImportDataPointsWindow
				{
					Owner = this
				};
			importWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemImportDeviceTree control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemImportDeviceTree_Click(object sender, RoutedEventArgs e)
		{
			var importDeviceDataWindow = new ImportDeviceDataWindow
			{
				Owner = this
			};
			importDeviceDataWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemCloseProject control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemCloseProject_Click(object sender, RoutedEventArgs e)
		{
			mItemNewProject.IsEnabled = true;
			var reconnect = false;

			// With a modem, the Disconnected handler is removed first so closing shows no
			// Disconnected message. The modem window then does the disconnect, which is why the
			// general Disconnect below is skipped.
			if (ApplicationManager.Instance.IsModemConnected)
			{
				ApplicationManager.Instance.Device.ModemDisconnected -= Device_ModemDisconnected;
				reconnect = true;

				ModemDisconnectWindow modemWindow = new ModemDisconnectWindow("Project closed");
				modemWindow.Topmost = true;
				modemWindow.ShowDialog();
			}

			// The project control's update timer is stopped before the control is removed, so it
			// no longer fires on a detached control.
			foreach (var child in g_contentContainer.Children)
			{
				if (child is ProjectControl)
				{
					(child as ProjectControl).isStopped = true;
					(child as ProjectControl).updateValueTimer.IsEnabled = false;
				}
			}

			ApplicationManager.Instance.StopLoading();
			ApplicationManager.Instance.IsProjectOpen = false;
			ApplicationManager.Instance.IsProjectSaved = false;
			if (!reconnect)
			{
				ApplicationManager.Instance.Disconnect();
			}

			g_contentContainer.Children.Clear();
			ViewModel.IsLoading = false;

			ApplicationManager.Instance.ResetAppInstance();
		}

		/// <summary>
		///     Handles the Click event of the mItemUsers control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemUsers_Click(object sender, RoutedEventArgs e)
		{
			var accountsManagerWindow = new AccountsManagerWindow
				{
					Owner = this
				};
			accountsManagerWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemStdApp control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemStdApp_Click(object sender, RoutedEventArgs e)
		{
			var stdAppWindow = new StandardApplicationsWindow();
			
			stdAppWindow.Owner = this;
			
			stdAppWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemAccess control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemAccess_Click(object sender, RoutedEventArgs e)
		{
			var accessControlWindow = new AccessControlWindow
				{
					Owner = this
				};
			accessControlWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemLogout control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemLogout_Click(object sender, RoutedEventArgs e)
		{
			Focus();
			if (MessageBox.Show(SOLDERIA.Resources.Resources.Wanttologout, SOLDERIA.Resources.Resources.Question, MessageBoxButton.YesNo) !=
				MessageBoxResult.No)
			{
				// Set before Shutdown so OnClosing does not ask for confirmation again.
				isLogout = true;
				if (ApplicationManager.Instance.IsModemConnected)
				{
					var modemWindow = new ModemDisconnectWindow("Logout");
					modemWindow.ShowDialog();
				}
				// The logout is written to the access log before the process restarts.
				var str = ApplicationManager.Instance.CurrentUser.UserName + " - " + DateTime.Now.ToShortDateString() + " - " +
						  DateTime.Now.ToShortTimeString() + " - LOGOUT";
				ApplicationManager.Instance.AddAccessControlText(str);
				// A new instance of the executable is started, so the next user goes through login
				// again.
				Process.Start(Application.ResourceAssembly.Location);
				User.LastUsed = null;
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		///     Handles the Click event of the mItemClearErrors control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.NotAvailableInOfflineMode);
				return;
			}

			// Re-subscribing keeps a single handler, so the device reply is processed once.
			ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
			ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

			ApplicationManager.Instance.StartLoading();
			ApplicationManager.Instance.Device.SetDataPointInt(201, 65);
			ApplicationManager.Instance.StopLoading();
		}
		#region Globals
		private ProgressBarWindow pbWindow;

		/// <summary>
		/// The pdf gen
		/// </summary>
		private PdfGetterWindow pdfGen;
		#endregion
		/// <summary>
		///     Handles the Click event of the mItemUnlockErrors control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemUnlockErrors_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.NotAvailableInOfflineMode);
				return;
			}

			ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
			ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

			ApplicationManager.Instance.StartLoading();
			ApplicationManager.Instance.Device.SetDataPointInt(201, 16672);
			ApplicationManager.Instance.StopLoading();
		}

		/// <summary>
		///     Handles the Click event of the mItemUpload control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemUpload_Click(object sender, RoutedEventArgs e)
		{
			pbWindow = new ProgressBarWindow(true)
				{
					IsWrite = false
				};

			pbWindow.Owner = this;

			pbWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemSaveProjectToDevice control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemSaveProjectToDevice_Click(object sender, RoutedEventArgs e)
		{
			pbWindow = new ProgressBarWindow(true)
				{
					IsWrite = true
				};

			pbWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the Click event of the mItemPrint control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemPrint_Click(object sender, RoutedEventArgs e)
		{
			// Each entry pairs a line of text with its tree depth, which becomes the number of
			// leading tabs.
			var KeyValuePairList = new List<KeyValuePair<string, int>> { };
			foreach (var dev in ApplicationManager.Instance.Project.DeviceParameters)
			{
				KeyValuePairList.AddRange(prepareText(dev));
			}

			var tBox = new TextBox { };
			foreach (var pair in KeyValuePairList)
			{
				// One tab per ancestor. A root prints at column 0 and a grandchild behind two
				// tabs.
				for (var i = 0; i < pair.Value; i++)
				{
					tBox.Text = tBox.Text + "\t";
				}
				tBox.Text = tBox.Text + pair.Key;
				tBox.Text = tBox.Text + Environment.NewLine;
			}

			var printDlg = new PrintDialog();
			var doPrint = printDlg.ShowDialog();

			if (doPrint == true)
			{
				// Create a FlowDocument dynamically.  
				var doc = new System.Windows.Documents.FlowDocument();
				// The text is split on '\n' only, so each line keeps the '\r' from
				// Environment.NewLine. Each line becomes its own zero-margin paragraph, so lines
				// are not spaced apart.
				foreach (var line in tBox.Text.Split(new[] { '\n' }))
				{
					var paragraph =
						new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(line));
					paragraph.Margin = new Thickness(0);
					doc.Blocks.Add(paragraph);
				}

				var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)doc).DocumentPaginator;

				// Print the document.  
				printDlg.PrintDocument(paginator, "TITLE");
			}
		}

		/// <summary>
		/// Counts ancestors. A node with a parent and a grandparent gives 2, and a root gives 0.
		/// </summary>
		private void getParentCount(DeviceNode node, ref int result)
		{
			if (node.Parent != null)
			{
				result = result + 1;
				getParentCount(node.Parent, ref result);
			}
		}

		private List<KeyValuePair<string, int>> prepareText(DeviceNode node)
		{
			var keyValuePairList = new List<KeyValuePair<string, int>>();

			// An invisible node drops its whole subtree, even visible descendants.
			if (node.IsVisible == false)
			{
				return keyValuePairList;
			}

			var tabCount = 0;
			getParentCount(node, ref tabCount);

			var converter = new DeviceNodeValueConverter();
			var Value = converter.Convert(node, null, null, null).ToString();

				keyValuePairList.Add(new KeyValuePair<string, int>(node.Name + "   " + Value, tabCount));

			if (node.ChildNodes != null)
			{
				foreach (var n in node.ChildNodes)
				{
					if (n.IsVisible)
					{
						var list = prepareText(n);
						keyValuePairList.AddRange(list);					}
				}
			}
			return keyValuePairList;
		}
		private void mItemPrintToText_Click(object sender, RoutedEventArgs e)
		{
			// Requires the project control at index 0 of the container. It stays disabled until
			// generation completes or is cancelled.
			g_contentContainer.Children[0].IsEnabled = false;

			// IsWriteToDevice stays true for the whole export and is reset only in UnlockUI.
			ApplicationManager.Instance.IsWriteToDevice = true;
			pdfGen = new PdfGetterWindow(PdfGetterWindow.FileType.Pdf);
			pdfGen.GenerationCancelled += PdfGen_GenerationCancelled;
			pdfGen.GenerationCompleted += PdfGen_GenerationCompleted;
			pdfGen.ShowDialog();
		}

		private void mItemPrintToCSV_Click(object sender, RoutedEventArgs e)
		{
			g_contentContainer.Children[0].IsEnabled = false;

			ApplicationManager.Instance.IsWriteToDevice = true;
			pdfGen = new PdfGetterWindow(PdfGetterWindow.FileType.CSV);
			pdfGen.GenerationCancelled += PdfGen_GenerationCancelled;
			pdfGen.GenerationCompleted += PdfGen_GenerationCompleted;
			pdfGen.ShowDialog();
		}

		private void PdfGen_GenerationCompleted(object sender, EventArgs e)
		{
			UnlockUI();
		}

		private void UnlockUI()
		{
			// This flag is reset on the calling thread. The UI changes are posted to the
			// dispatcher, so they run on the UI thread whichever thread raises the event.
			ApplicationManager.Instance.DatapointCollectionRunned = false;

			Dispatcher.BeginInvoke(new Action(() =>
				{
					g_contentContainer.Children[0].IsEnabled = true;
					ApplicationManager.Instance.IsWriteToDevice = false;
				}));
		}

		private void PdfGen_GenerationCancelled(object sender, EventArgs e)
		{
			UnlockUI();
		}

		private async void mItemHoliday_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.NotAvailableInOfflineMode);
				return;
			}

			// These device types get no holiday window. RDO244 holidays are edited in the tree
			// instead.
			if (ApplicationManager.Instance.DeviceType == DevicesEnum.ECM350 ||
			    ApplicationManager.Instance.DeviceType == DevicesEnum.RCM311)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.holidayunsupported);
				return;
			}

			if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.HolidayOnTree);
				return;
			}

			// The zone info request is sent, and the window opens one second later without waiting
			// for the replies.
			ProjectControlModel.isRdoBlocked = true;
			CircuitManager.GetZoneInfo();
			await Task.Delay(1000);
			var holidayWindow = new HolidayWindow
				{
					Owner = this
				};
			holidayWindow.ShowDialog();
		}

		/// <summary>
		///     Handles the PrepairedDataEvent event of the Device control.
		/// </summary>
		/// <param name="cType">Type of the c.</param>
		/// <param name="dataPointId">The data point identifier.</param>
		/// <param name="data">The data.</param>
		/// <param name="isDisplayed">if set to <c>true</c> [is displayed].</param>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="isACKorNACK">if set to <c>true</c> [is ACK or NACK].</param>
		private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed,
			int applicationId, bool isACKorNACK = false)
		{
			// Any prepared data clears the collected modem text, so modem fragments do not join
			// across data traffic.
			outputmsg = string.Empty;
			// Only numeric values are routed on. Data points 350, 351 and 389 go to circuit data,
			// and data point 5 to the extended support flag.
			if (PlatformHelper.IsNumeric(data))
			{
				if (dataPointId == 350 || dataPointId == 351 ||
				    dataPointId == 389)
				{
					CircuitManager.SetCircuitData(dataPointId, data);
				}

				if (dataPointId == 5)
				{
					DPValueHelper.SetExtSupport(data);
				}
			}
		}

		/// <summary>
		///     Handles the Click event of the mItemTimeControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void mItemTimeControl_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationManager.Instance.IsOfflineMode)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.NotAvailableInOfflineMode);
				return;
			}

			if (ApplicationManager.Instance.DeviceType == DevicesEnum.ECM350)
			{
				Focus();
				MessageBox.Show(SOLDERIA.Resources.Resources.clockerror1);
				return;
			}

			ProjectControlModel.isRdoBlocked = true;
			// The pending queue is cleared before zone info is requested, so the zone requests are
			// not left behind older commands.
			ApplicationManager.Instance.Device.man.ClearQueue(false);
			CircuitManager.GetZoneInfo();
			var timeControlWindow = new ClockProgramWindow
				{
					Owner = this
				};
			timeControlWindow.ShowDialog();
		}

		private void mItemSettings_Click(object sender, RoutedEventArgs e)
		{
			var settingsWindow = new SettingsWindow
			{
				Owner = this
			};
			settingsWindow.ShowDialog();
		}

		private void MenuItem_Click_2(object sender, RoutedEventArgs e)
		{
			var help = new HelpWindow();
			help.ShowDialog();
		}

		private void g_contentContainer_MouseLeftButtonDown(object sender,
		                                                    System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		private void MenuItem_Click_3(object sender, RoutedEventArgs e)
		{
			var about = new About();
			about.ShowDialog();
		}

		/// <summary>
		/// Handles the Click event of the mItemSaveMissingKeys control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void mItemSaveMissingKeys_Click(object sender, RoutedEventArgs e)
		{
			var saveFileWindow = new Microsoft.Win32.SaveFileDialog
				{
					DefaultExt = ".txt",
					Filter = "Text files (.txt)|*.txt"
				};

			var result = saveFileWindow.ShowDialog();
			if (result == true)
			{
				try
				{
					// One untranslated key is written per line. Write failures are swallowed
					// without a message.
					File.WriteAllLines(saveFileWindow.FileName, LocalizationHelper.NotTranslated.ToArray());
                }
                catch
				{
				}
			}
		}
	}
}

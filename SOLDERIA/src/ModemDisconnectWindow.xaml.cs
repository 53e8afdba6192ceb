/*
 * Shows a disconnecting label and, once its content has rendered, asks the device to disconnect
 * the modem with the stored mode and reason. It then marks the modem disconnected, shows a
 * confirmation and closes.
 */
using SOLDERIA.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOLDERIA
{
    /// <summary>
    /// Interaction logic for ModemDisconnectWindow.xaml
    /// </summary>
    public partial class ModemDisconnectWindow : Window
    {

        private bool bin = true;

        public ModemDisconnectWindow(string reason = "")
        {
            InitializeComponent();
            Reason = reason;
            label.Content = SOLDERIA.Resources.Resources.Disconnecting_;
            this.Background = new SolidColorBrush(Colors.White);
            this.InvalidateVisual();
        }


        /// <summary>
        /// Chains to the reason constructor first, then overrides the binary flag, which otherwise
        /// defaults to true.
        /// </summary>
        public ModemDisconnectWindow(bool binary, string reason = "")
            : this(reason)
        {
            this.bin = binary;
        }
        public string Reason
        {
            get;
            set;
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
                // Running only after rendering lets the label appear before the blocking
                // disconnect; with no device, the window just closes and leaves the connected flag
                // unchanged.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (ApplicationManager.Instance.Device == null)
                    {
                        Close();
                        return;
                    }

                    ApplicationManager.Instance.Device.DisconnectModem(bin, Reason);

                    ApplicationManager.Instance.IsModemConnected = false;
                    NolockMessageBox.Show(SOLDERIA.Resources.Resources.Disconnected);

                    Close();
                }));
        }
    }
}

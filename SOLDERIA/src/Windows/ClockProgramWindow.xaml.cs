using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLDERIA.ViewModels;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ClockProgramWindow.xaml
    /// </summary>
    public partial class ClockProgramWindow : Window
    {
        /// <summary>
        /// Hot-water circuits are application ids 21 and up; the lists show them from 1.
        /// </summary>
        private const int DhwBase = 20;

        /// <summary>
        /// The model created by the XAML.
        /// </summary>
        public ClockProgramWindowModel ViewModel
        {
            get
            {
                return (ClockProgramWindowModel)DataContext;
            }
        }

        /// <summary>
        /// The zone and hot-water lists follow the circuit counts that the menu handler read with
        /// CircuitManager.GetZoneInfo before it opened this window.
        /// </summary>
        public ClockProgramWindow()
        {
            InitializeComponent();

            zoneNumber.ItemsSource = Enumerable.Range(1, ApplicationManager.Instance.NumberHeatingCircuits).ToList();
            zoneToCopy.ItemsSource = zoneNumber.ItemsSource;
            dhwNumber.ItemsSource = Enumerable.Range(1, ApplicationManager.Instance.NumberDHWCircuits).ToList();
            dhwToCopy.ItemsSource = dhwNumber.ItemsSource;
        }

        /// <summary>
        /// Selecting the first zone downloads its program.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            zoneNumber.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the selected zone: the slots are reset to the dash first, as empty device slots
        /// are out of the Times list and would leave the former zone's times shown.
        /// </summary>
        private async void zoneNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (zoneNumber.SelectedItem == null)
            {
                return;
            }

            ViewModel.SELECTED_ZONE = (int)zoneNumber.SelectedItem;
            ViewModel.ResetComboBoxes();
            await ViewModel.DownloadZone(ViewModel.SELECTED_ZONE);
        }

        private async void btnZoneWrite_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.UploadZone(ViewModel.SELECTED_ZONE);
        }

        private async void btnZoneClear_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.UploadNullZone(ViewModel.SELECTED_ZONE);
            ViewModel.ResetComboBoxes();
        }

        private async void btnZoneCopy_Click(object sender, RoutedEventArgs e)
        {
            if (zoneToCopy.SelectedItem != null)
            {
                await ViewModel.UploadCopiedZone(ViewModel.SELECTED_ZONE, (int)zoneToCopy.SelectedItem);
            }
        }

        private async void dhwNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dhwNumber.SelectedItem == null)
            {
                return;
            }

            ViewModel.SELECTED_DWH = DhwBase + (int)dhwNumber.SelectedItem;
            ViewModel.ResetDHWComboBoxes();
            await ViewModel.DownloadDHW(ViewModel.SELECTED_DWH);
        }

        private async void btnDhwWrite_Click(object sender, RoutedEventArgs e)
        {
            if (dhwNumber.SelectedItem != null)
            {
                await ViewModel.UploadDHW(ViewModel.SELECTED_DWH);
            }
        }

        private async void btnDhwClear_Click(object sender, RoutedEventArgs e)
        {
            if (dhwNumber.SelectedItem != null)
            {
                await ViewModel.UploadNullZone(ViewModel.SELECTED_DWH);
                ViewModel.ResetDHWComboBoxes();
            }
        }

        private async void btnDhwCopy_Click(object sender, RoutedEventArgs e)
        {
            if (dhwNumber.SelectedItem != null && dhwToCopy.SelectedItem != null)
            {
                await ViewModel.UploadCopiedZone(ViewModel.SELECTED_DWH, DhwBase + (int)dhwToCopy.SelectedItem);
            }
        }

        private async void btnFreeTimeRead_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ResetFreeTimeComboBoxes();
            await ViewModel.DownloadFreeTimeZone();
        }

        private async void btnFreeTimeWrite_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.UploadFreeTimeZone();
        }

        private async void btnFreeTimeClear_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.UploadNullFreeTime();
            ViewModel.ResetFreeTimeComboBoxes();
        }

        /// <summary>
        /// Detaches the model from the device and lifts the block that the menu handler set on
        /// the project tree.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ViewModel.ClearEvents();
            ProjectControlModel.isRdoBlocked = false;
            base.OnClosed(e);
        }
    }
}

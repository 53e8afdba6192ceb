/*
 * Drives a dialog that edits holiday settings per heating zone. Zone tabs and their copy-target
 * entries are enabled up to the configured circuit count, and picking a tab downloads that zone's
 * data into the view model before showing it. The upload, clear and copy buttons call view-model
 * upload methods, either for the zone held in SELECTED_ZONE or for each zone from 1 to the circuit
 * count, awaiting each call in turn. StartCurrentLoading and StopCurrentLoading bracket these
 * calls, disabling the window's controls and toggling the application's loading state. Opening the
 * window sets a blocking flag and a special-window flag on shared static and singleton state, and
 * closing it clears both.
 */
using System;
using System.Threading.Tasks;

namespace SOLDERIA.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SOLDERIA.Enums;
    using SOLDERIA.Helpers;
    using SOLDERIA.Models;
    using SOLDERIA.Resources;
    using SOLDERIA.ViewModels;
    using SOLDERIA.WindowsModels;

    /// <summary>
    /// Interaction logic for HolidayWindow.xaml
    /// </summary>
    public partial class HolidayWindow
    {
        /// <summary>
        /// Casts the DataContext on each read, so it throws if the context holds any other type and
        /// returns null if none is set.
        /// </summary>
        public HolidayWindowModel ViewModel
        {
            get
            {
                return (HolidayWindowModel)DataContext;
            }
        }

        public HolidayWindow()
        {
            this.InitializeComponent();

            // Both flags stay set for the window's whole lifetime and are cleared only in
            // OnClosed.
            ProjectControlModel.isRdoBlocked = true;

            ApplicationManager.Instance.IsSpecialWindowOpened = true;

            // Enables one tab per configured heating circuit, in order. For example, 3 circuits
            // enables zone1 to zone3 and disables zone4 to zone7, while any count outside 1 to 7
            // disables every zone.
            switch (ApplicationManager.Instance.NumberHeatingCircuits)
            {
                case 1:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = false;
                    this.zone3.IsEnabled = false;
                    this.zone4.IsEnabled = false;
                    this.zone5.IsEnabled = false;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
                case 2:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = false;
                    this.zone4.IsEnabled = false;
                    this.zone5.IsEnabled = false;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
                case 3:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = true;
                    this.zone4.IsEnabled = false;
                    this.zone5.IsEnabled = false;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
                case 4:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = true;
                    this.zone4.IsEnabled = true;
                    this.zone5.IsEnabled = false;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
                case 5:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = true;
                    this.zone4.IsEnabled = true;
                    this.zone5.IsEnabled = true;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
                case 6:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = true;
                    this.zone4.IsEnabled = true;
                    this.zone5.IsEnabled = true;
                    this.zone6.IsEnabled = true;
                    this.zone7.IsEnabled = false;
                    break;
                case 7:
                    this.zone1.IsEnabled = true;
                    this.zone2.IsEnabled = true;
                    this.zone3.IsEnabled = true;
                    this.zone4.IsEnabled = true;
                    this.zone5.IsEnabled = true;
                    this.zone6.IsEnabled = true;
                    this.zone7.IsEnabled = true;
                    break;
                default:
                    this.zone1.IsEnabled = false;
                    this.zone2.IsEnabled = false;
                    this.zone3.IsEnabled = false;
                    this.zone4.IsEnabled = false;
                    this.zone5.IsEnabled = false;
                    this.zone6.IsEnabled = false;
                    this.zone7.IsEnabled = false;
                    break;
            }

            // Each copy-target entry follows its zone tab, so a zone that is not configured cannot
            // be picked as a copy destination.
            this.cbi1.IsEnabled = this.zone1.IsEnabled;
            this.cbi2.IsEnabled = this.zone2.IsEnabled;
            this.cbi3.IsEnabled = this.zone3.IsEnabled;
            this.cbi4.IsEnabled = this.zone4.IsEnabled;
            this.cbi5.IsEnabled = this.zone5.IsEnabled;
            this.cbi6.IsEnabled = this.zone6.IsEnabled;
            this.cbi7.IsEnabled = this.zone7.IsEnabled;
        }

        /// <summary>
        /// Undoes the two flags set in the constructor before the base close handling runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ProjectControlModel.isRdoBlocked = false;
            ApplicationManager.Instance.IsSpecialWindowOpened = false;
            base.OnClosed(e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnDownAll_Click(object sender, RoutedEventArgs e)
        {
           await SendZone();
        }

        /// <summary>
        /// Uploads the zone held in SELECTED_ZONE. The view model and the upload button stay
        /// disabled until the upload has finished, so the button cannot start a second upload while
        /// one is running.
        /// </summary>
        private async System.Threading.Tasks.Task SendZone()
        {
            ViewModel.IsEnabled = false;

            this.btnDownAll.IsEnabled = false;

            ApplicationManager.Instance.StartLoading();

            StartCurrentLoading();
            await ViewModel.UploadZones2(ViewModel.SELECTED_ZONE);

            ApplicationManager.Instance.StopLoading();

            StopCurrentLoading();

            this.btnDownAll.IsEnabled = true;
          ViewModel.IsEnabled = true;
        }


        private async System.Threading.Tasks.Task SendZone(int selected)
        {
            await ViewModel.UploadZones2(selected);
        }

        /// <summary>
        /// Clears one zone by uploading empty zone data for the given zone number, with the
        /// controls disabled only while that upload runs.
        /// </summary>
        private async System.Threading.Tasks.Task ClearZone(int selected)
        {
            StartCurrentLoading();
            await ViewModel.UploadNullZones(selected);
            StopCurrentLoading();


        }

        /// <summary>
        /// Each tab's PreviewMouseDown handler passes a fixed zone number, from 1 for this tab up
        /// to 7 for the last; the visible tab is then set by ChangeTab once the download is done.
        /// </summary>
        private async void TabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(1);
        }

        /// <summary>
        /// Downloads a zone only when it differs from the current one, so clicking the tab that is
        /// already selected just toggles the loading indicator. SELECTED_ZONE is set before the
        /// download starts. The tab index is the zone number minus one, so zone 3 selects index 2.
        /// </summary>
        private async System.Threading.Tasks.Task ChangeTab(int newZone)
        {
            ApplicationManager.Instance.StartLoading();

            if (ViewModel.SELECTED_ZONE != newZone)
            {
                ViewModel.IsEnabled = false;
                ViewModel.SELECTED_ZONE = newZone;

                this.myTabControl.IsEnabled = false;

                await ViewModel.DownloadZones(newZone);

                this.myTabControl.IsEnabled = true;

                myTabControl.SelectedIndex = newZone - 1;

            }

            ApplicationManager.Instance.StopLoading();


        }

        private async void TabItem_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(2);
        }

        private async void TabItem_PreviewMouseDown_2(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(3);
        }

        private async void TabItem_PreviewMouseDown_3(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(4);
        }

        private async void TabItem_PreviewMouseDown_4(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(5);
        }

        private async void TabItem_PreviewMouseDown_5(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(6);
        }

        private async void TabItem_PreviewMouseDown_6(object sender, MouseButtonEventArgs e)
        {
            await ChangeTab(7);
        }

        /// <summary>
        /// Entire selection change of zone tab control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }


        /// <summary>
        /// Clears Current zone for holidays function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearCurrentZone(object sender, RoutedEventArgs e)
        {
            this.clearThisZone();
        }

        /// <summary>
        /// Profilecall for clearCurrentZone
        /// </summary>
        /// <returns></returns>
        private async Task clearThisZone()
        {
            // ClearZone wraps its upload in the same start and stop calls, so the controls are
            // already enabled again by the time this outer StopCurrentLoading runs.
            StartCurrentLoading();
            await this.ClearZone(ViewModel.SELECTED_ZONE);
            StopCurrentLoading();
        }
        /// <summary>
        /// Clears all configured zones for holidays function
        /// </summary>
        /// <returns></returns>
        private async Task clearAllZones()
        {
            StartCurrentLoading();
            // Clears zones 1 to the circuit count inclusive, one after another. With 3 circuits it
            // clears zones 1, 2 and 3, and with a count of 0 or less no zone is touched.
            for (int i = 1; i <= ApplicationManager.Instance.NumberHeatingCircuits; i++)
            {
                await this.ClearZone(i);
            }
            StopCurrentLoading();
        }

        /// <summary>
        /// Sets visibility and is enabled for important buttons
        /// </summary>
        private void StopCurrentLoading()
        {
            // Resets the status text to a single space and re-enables every control that
            // StartCurrentLoading disabled.
            this.report.Text = " ";
            SetState(true);
            ApplicationManager.Instance.StopLoading();
        }

        /// <summary>
        /// Toggles all action buttons, the copy-target selector, the tab control and the view model
        /// together. It then forces a redraw and a layout pass so the new state shows at once.
        /// </summary>
        private void SetState(bool enabled)
        {
            this.btnDownAll.IsEnabled = enabled;
            this.btnCancel.IsEnabled = enabled;
            this.clearCurrentButton.IsEnabled = enabled;
            this.clearAllButton.IsEnabled = enabled;
            this.okbutton.IsEnabled = enabled;
            this.ZoneToCopy.IsEnabled = enabled;
            this.ViewModel.IsEnabled = enabled;
            this.myTabControl.IsEnabled = enabled;
            
            this.InvalidateVisual();
            this.UpdateLayout();
        }

        private void StartCurrentLoading()
        {
            SetState(false);          

            ApplicationManager.Instance.StartLoading();
        }

        private void ClearAllZonesButton(object sender, RoutedEventArgs e)
        {
            this.clearAllZones();
        }

        private void CopyZoneHitted(object sender, RoutedEventArgs e)
        {
            // A copy starts only when a target zone is chosen; SelectedIndex is -1 when nothing is
            // selected.
            if (this.ZoneToCopy.SelectedIndex != -1)
            {
                this.CopyZone();
            }
            else
            {
                this.ZoneToCopy.SelectedIndex = -1;
            }
        }

        private async System.Threading.Tasks.Task copyToAll()
        {
            StartCurrentLoading();

            // Copies the current zone into every configured zone from 1 upward, one after another,
            // including the current zone itself.
            for(int i = 1; i<= ApplicationManager.Instance.NumberHeatingCircuits; i++)
            {
               await ViewModel.UploadCopiedZone(ViewModel.SELECTED_ZONE, i);
            }

            StopCurrentLoading();
        }

        private async System.Threading.Tasks.Task CopyZone()
        {
            StartCurrentLoading();

            int targetZone=0;

            HolidayZoneHelper h;

            h = new HolidayZoneHelper();

            // Selector entries map to zones by index plus one, so the first entry (index 0)
            // targets zone 1.
            targetZone = this.ZoneToCopy.SelectedIndex + 1;

            // Copying a zone onto itself is skipped: the selector is cleared and the controls are
            // re-enabled without any upload.
            if(ViewModel.SELECTED_ZONE==targetZone)
            {
                this.ZoneToCopy.SelectedIndex = -1;
                StopCurrentLoading();
                return;
            }

            await ViewModel.UploadCopiedZone(ViewModel.SELECTED_ZONE, targetZone);            
            
            // The selector is cleared after each copy, so no target stays selected for the next
            // one.
            this.ZoneToCopy.SelectedIndex = -1;
            StopCurrentLoading();
        }

    }
}

using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Shows the options as the program holds them now.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            cb_AlwaysDisplayed.IsChecked = ApplicationManager.Instance.AlwaysDisplayed;
            iud_RefreshInterval.Value = ApplicationManager.Instance.RefreshInterval;
            iud_TimeoutInterval.Value = ApplicationManager.Instance.TimeoutInterval;
            cb_ShowLog.IsChecked = MainWindowViewModel.Instance.ShowLog;
            cb_AcceptWindow.IsChecked = ApplicationManager.Instance.IsAcceptWindowDatapoints;
        }

        /// <summary>
        /// Applies the options; TimeoutInterval is also kept in the saved settings, which the
        /// next start reads back. An emptied number box keeps the value it had.
        /// </summary>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager.Instance.AlwaysDisplayed = cb_AlwaysDisplayed.IsChecked == true;
            ApplicationManager.Instance.RefreshInterval = iud_RefreshInterval.Value ?? ApplicationManager.Instance.RefreshInterval;
            ApplicationManager.Instance.TimeoutInterval = iud_TimeoutInterval.Value ?? ApplicationManager.Instance.TimeoutInterval;
            Properties.Settings.Default.TimeoutInterval = ApplicationManager.Instance.TimeoutInterval;
            Properties.Settings.Default.Save();
            MainWindowViewModel.Instance.ShowLog = cb_ShowLog.IsChecked == true;
            ApplicationManager.Instance.IsAcceptWindowDatapoints = cb_AcceptWindow.IsChecked == true;
            DialogResult = true;
        }
    }
}

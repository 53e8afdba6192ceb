using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for AccessControlWindow.xaml
    /// </summary>
    public partial class AccessControlWindow : Window
    {
        /// <summary>
        /// Shows the access log (logins and logouts), newest line first.
        /// </summary>
        public AccessControlWindow()
        {
            InitializeComponent();
            tb_Log.Text = ApplicationManager.Instance.ReadAccessControl();
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager.Instance.ClearAccessControl();
            tb_Log.Text = ApplicationManager.Instance.ReadAccessControl();
        }
    }
}

/*
 * Modal notice whose text the caller sets through SetMessage before showing it. Pressing OK closes
 * it with a true result.
 */
using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for DataPointNotAcceptedWindow.xaml
    /// </summary>
    public partial class DataPointNotAcceptedWindow : Window
    {
        public bool DoNotShowAgain = false;
        public DataPointNotAcceptedWindow()
        {
            InitializeComponent();
        }
        public void SetMessage(string message)
        {
            tb_message.Text = message;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Lets the caller read DoNotShowAgain afterwards to decide whether to suppress this
            // notice in future.
            if (cbShow.IsChecked == true)
                DoNotShowAgain = true;
            this.DialogResult = true;
            this.Close();
        }
    }
}

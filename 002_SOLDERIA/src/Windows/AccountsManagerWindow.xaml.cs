using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for AccountsManagerWindow.xaml
    /// </summary>
    public partial class AccountsManagerWindow : Window
    {
        public AccountsManagerWindow()
        {
            InitializeComponent();
        }
    }
}

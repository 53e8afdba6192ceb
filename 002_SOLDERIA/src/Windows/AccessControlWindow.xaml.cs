using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for AccessControlWindow.xaml
    /// </summary>
    public partial class AccessControlWindow : Window
    {
        public AccessControlWindow()
        {
            InitializeComponent();
        }
    }
}

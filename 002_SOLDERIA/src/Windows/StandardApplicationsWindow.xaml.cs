using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for StandardApplicationsWindow.xaml
    /// </summary>
    public partial class StandardApplicationsWindow : Window
    {
        public StandardApplicationsWindow()
        {
            InitializeComponent();
        }
    }
}

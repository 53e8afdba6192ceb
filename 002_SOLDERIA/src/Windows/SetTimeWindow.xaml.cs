using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for SetTimeWindow.xaml
    /// </summary>
    public partial class SetTimeWindow : Window
    {
        public SetTimeWindow()
        {
            InitializeComponent();
        }
    }
}

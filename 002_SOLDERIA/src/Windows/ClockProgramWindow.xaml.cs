using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ClockProgramWindow.xaml
    /// </summary>
    public partial class ClockProgramWindow : Window
    {
        public ClockProgramWindow()
        {
            InitializeComponent();
        }
    }
}

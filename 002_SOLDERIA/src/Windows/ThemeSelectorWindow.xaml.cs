using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ThemeSelectorWindow.xaml
    /// </summary>
    public partial class ThemeSelectorWindow : Window
    {
        public ThemeSelectorWindow()
        {
            InitializeComponent();
        }
    }
}

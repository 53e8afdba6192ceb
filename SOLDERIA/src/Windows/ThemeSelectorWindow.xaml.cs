using System.Windows;
using System.Windows.Controls;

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

        /// <summary>
        /// Each item carries its theme in Tag; the choice is applied at once.
        /// </summary>
        private void lb_Themes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Helpers.ThemesManager.ChangeTheme((Enums.ThemesEnum)((ListBoxItem)lb_Themes.SelectedItem).Tag);
        }
    }
}

/*
 * Modal message box that can only be built through the static Show method, which sets the caption
 * and message and blocks until the user closes it.
 */
using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for CustomMessageBoxWindow.xaml
    /// </summary>
    public partial class CustomMessageBoxWindow : Window
    {
        private CustomMessageBoxWindow()
        {
            InitializeComponent();
        }

        public static void Show(string message, string caption)
        {
            CustomMessageBoxWindow win = new CustomMessageBoxWindow()
            {
                Title = caption

            };
            win.textBlock.Text = message;
            win.ShowDialog();
        }
    }
}

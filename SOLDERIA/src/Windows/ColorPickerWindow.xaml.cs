/*
 * Dialog for choosing a color. It opens with a random RGB color in the picker. Pressing OK with a
 * color chosen copies that color into SelectedColor, which the caller can read once the dialog
 * returns true.
 */
using System;
using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow : Window
    {
        System.Random rnd = new Random();
        /// <summary>
        /// Stays Transparent unless OK is pressed while the picker holds a color.
        /// </summary>
        public System.Windows.Media.Color SelectedColor = System.Windows.Media.Colors.Transparent;

        public ColorPickerWindow()
        {
            InitializeComponent();
            myColorPicker.SelectedColor = System.Windows.Media.Color.FromRgb((byte)rnd.Next(256), (byte)rnd.Next(256), (byte)rnd.Next(256));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // The picker's color is nullable, so with nothing chosen the dialog returns false
            // instead.
            if (myColorPicker.SelectedColor == null)
            {
                this.DialogResult = false;
                this.Close();
                return;
            }
            SelectedColor = myColorPicker.SelectedColor.Value;
            this.Close();
        }
    }
}

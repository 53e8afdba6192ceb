using SOLDERIA.Resources;
using SOLDERIA.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SOLDERIA.Windows.EditorWindows
{
    /// <remarks>This Window is used to set the Header configuration of Devices</remarks>
    public partial class HeaderEditorWindow : Window
    {
        #region Initialisation

        /// <summary>
        /// Get the model (Model/DataContext reference for MVVM)
        /// </summary>
        public DeviceEditorControlModel ViewModel => (DeviceEditorControlModel) DataContext;

        /// <summary>
        /// Initialise the Window
        /// </summary>
        public HeaderEditorWindow()
        {
            // DataContext is not set in XAML, so ViewModel is null until the caller assigns a
            // DeviceEditorControlModel.
            InitializeComponent();
        }

        #endregion

        #region Clicks

        /// <summary>
        /// Close button
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult.
            Close();
        }

        #endregion
    }
}

using System;
using System.Windows;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for SetTimeWindow.xaml
    /// </summary>
    public partial class SetTimeWindow : Window
    {
        /// <summary>
        /// The model created by the XAML; it polls the device clock from its construction on.
        /// </summary>
        public SetTimeWindowModel ViewModel
        {
            get
            {
                return (SetTimeWindowModel)DataContext;
            }
        }

        public SetTimeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes the entered date and time to the device.
        /// </summary>
        private async void btnSet_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.SetDeviceDate();
        }

        /// <summary>
        /// Stops the polling and gives the device back to the other windows.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ViewModel.OnClose();
            base.OnClosed(e);
        }
    }
}

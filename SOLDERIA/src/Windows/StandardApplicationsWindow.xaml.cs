using System;
using System.IO;
using System.Windows;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for StandardApplicationsWindow.xaml: lists the standard applications that
    /// Save project writes, and writes the chosen one to the connected device.
    /// </summary>
    public partial class StandardApplicationsWindow : Window
    {
        /// <summary>
        /// The data context is created in XAML.
        /// </summary>
        private StandardApplicationsWindowModel ViewModel { get { return (StandardApplicationsWindowModel)DataContext; } }

        public StandardApplicationsWindow()
        {
            InitializeComponent();

            // The folder that Save project writes a standard application to.
            var parentDir = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                parentDir = Directory.GetParent(parentDir).FullName;
            }

            ViewModel.GetFilesFromFolder(parentDir + "\\SOLDERIA Service Tool\\" + "Standard applications");
        }

        /// <summary>
        /// The progress window uploads the file's values instead of the open project's.
        /// </summary>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedFile != null)
            {
                var pbWindow = new ProgressBarWindow(true) { filePath = ViewModel.SelectedFile.FilePath, Owner = this };
                pbWindow.ShowDialog();
                if (!pbWindow.isCanceled)
                {
                    MessageBox.Show(this, SOLDERIA.Resources.Resources.StandardApplication_WriteSuccess);
                }
            }
        }
    }
}

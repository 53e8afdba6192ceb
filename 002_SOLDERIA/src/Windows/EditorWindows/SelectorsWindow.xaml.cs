using System.Windows;
using SOLDERIA.Models;
using SOLDERIA.ViewModels;
using SOLDERIA.WindowsModels.EditorWindowsModels;

namespace SOLDERIA.Windows.EditorWindows
{
    /// <summary>
    /// Interaction logic for SelectorsWindow.xaml
    /// </summary>
    public partial class SelectorsWindow
    {
        #region Properties

        /// <summary>
        /// Typed view of DataContext. The cast runs on every read, so it yields null before a
        /// DataContext is assigned and throws InvalidCastException if it holds anything other than
        /// a SelectorsWindowModel.
        /// </summary>
        public SelectorsWindowModel ViewModel
        {
            get
            {
                return (SelectorsWindowModel)DataContext;
            }
        }

        #endregion
        #region Constructors

            public SelectorsWindow()
        {
            InitializeComponent();
        }

        #endregion
        #region Event Handlers

        private void dgPoints_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void dgPoints_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
        }

        #endregion

        private void tbSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void btn_DeleteAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void btn_Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_Select_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}

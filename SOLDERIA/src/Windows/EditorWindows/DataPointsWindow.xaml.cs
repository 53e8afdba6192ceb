using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using SOLDERIA.WindowsModels.EditorWindowsModels;

namespace SOLDERIA.Windows.EditorWindows
{
    /// <summary>
    /// Interaction logic for DataPointsWindow.xaml
    /// </summary>
    public partial class DataPointsWindow : Window
    {
        /// <summary>
        /// Set only by Select or a double-click on the grid, so the caller reads it after
        /// ShowDialog returns true.
        /// </summary>
        public DeviceNode SelectedPoint;

        /// <summary>
        /// Get the View Model (UI elements)
        /// </summary>
        private DataPointsWindowModel ViewModel => (DataPointsWindowModel) DataContext;

        /// <summary>
        /// Initialise the model
        /// </summary>
        public DataPointsWindow()
        {
            // The view model is created as DataContext in XAML, so ViewModel is null until
            // InitializeComponent has run.
            InitializeComponent();

            //Load Data Points
            ViewModel.LoadPointsFromDb();
        }

        /// <summary>
        /// If cancel button is pressed the window is closed without a selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Numbers the rows of the Data Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row shows "1". LoadingRow also fires when a row
            // is reused, which renumbers it.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }


        /// <summary>
        /// From the Delete button the selected Data Point is removed from the Db
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedRow != null)
            {
                ViewModel.DeleteDataPoint();
            }
            else
            {
                Focus();

                //Show an error if node selected is not on a row
                MessageBox.Show(SOLDERIA.Resources.Resources.Selectrowtodelete);
            }
        }

        /// <summary>
        /// From the Select button the selected Data Point is selected and returned back to to connection window
        /// </summary>
        private void btn_Select_Click(object sender, RoutedEventArgs e)
        {
            SelectedPoint = ViewModel.SelectedRow;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Delete all Data Points and refresh the Data Grids
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager.Instance.StartLoading();
            // StartLoading and StopLoading wrap the delete so the loading state lasts only as long
            // as it runs.
            ViewModel.DeleteAllPoints();
            ApplicationManager.Instance.StopLoading();
        }

        /// <summary>
        /// From the Data Grid the Selected Node is selecte with double mouse Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPoints_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // MouseDoubleClick fires for any part of the grid, not just a row, and the current
            // SelectedRow is taken as it stands.
            SelectedPoint = ViewModel.SelectedRow;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Search by Name
        /// </summary>
        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so each character typed starts a new database query,
            // including when the text is emptied.
            ViewModel.LoadPointsByNameFromDb(tbSearch.Text);
        }
    }
}

/*
 * A dialog for searching, deleting and picking selectors; all data work goes to a
 * SelectorsWindowModel taken from the DataContext. Typing in the search box reloads the matching
 * selectors. Both delete buttons pass the current search text along with the selectors to delete.
 * The window closes with DialogResult true on select and false on cancel.
 */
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
        /// The constructor reads this right after InitializeComponent, so the DataContext must
        /// already hold a SelectorsWindowModel by then.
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
            // An empty filter loads the first list before any search text is typed.
            ViewModel.LoadSelectorsByNameFromDb(string.Empty);
        }

        #endregion
        #region Event Handlers

        private void dgPoints_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking a row confirms the selection, just like the Select button.
            btn_Select_Click(sender, e);
        }

        private void dgPoints_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Row headers show 1-based positions, so the first row shows 1.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        #endregion

        private void tbSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ViewModel.LoadSelectorsByNameFromDb(tbSearch.Text);
        }

        private void btn_DeleteAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deletes every selector currently listed, that is, those matching the search.
            ViewModel.DeleteSelectors(ViewModel.Selectors, tbSearch.Text);
        }

        private void btn_Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel.SelectedRow != null)
            {
                ViewModel.DeleteSelectors(new[] { ViewModel.SelectedRow }, tbSearch.Text);
            }
            else
            {
                Focus();
                MessageBox.Show(SOLDERIA.Resources.Resources.Selectrowtodelete);
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The caller reads the chosen selector from ViewModel.SelectedRow.
        /// </summary>
        private void btn_Select_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

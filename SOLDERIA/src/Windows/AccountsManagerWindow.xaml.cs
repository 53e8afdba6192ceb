/*
 * Window for managing the program's users. It closes at once for anyone but the superuser, opens
 * UserWindow as a dialog to create a user or edit the selected one, and deletes the selected user
 * after a Yes answer, then reloads the list from the database.
 */
using System;
using System.Windows;
using SOLDERIA.Database;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for AccountsManagerWindow.xaml
    /// </summary>
    public partial class AccountsManagerWindow : Window
    {
        /// <summary>
        /// The data context is created in XAML.
        /// </summary>
        private AccountsManagerWindowModel ViewModel { get { return (AccountsManagerWindowModel)DataContext; } }

        public AccountsManagerWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the superuser manages users.
            if (!ApplicationManager.Instance.IsSuperuser)
            {
                // The message is shown before Close, so a refused user sees why the window goes
                // away.
                MessageBox.Show(SOLDERIA.Resources.Resources.UserMgMt_AccessDenied, SOLDERIA.Resources.Resources.UsersWindow);
                Close();
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Passing null asks UserWindow for a new user; ShowDialog blocks until it closes.
            new UserWindow(null) { Owner = this }.ShowDialog();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no user selected the button does nothing.
            if (ViewModel.SelectedUser != null)
            {
                new UserWindow(ViewModel.SelectedUser) { Owner = this }.ShowDialog();
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedUser != null &&
                MessageBox.Show(SOLDERIA.Resources.Resources.Wanttoremoveuser, SOLDERIA.Resources.Resources.UsersWindow, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // SelectedUser.Id is held as a string; new Guid throws if it is not in Guid
                // format.
                DatabaseManager.DeleteUser(new Guid(ViewModel.SelectedUser.Id));
                // The new list raises UpdateApplicationStateEvent, on which the model refreshes Users.
                ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
            }
        }
    }
}

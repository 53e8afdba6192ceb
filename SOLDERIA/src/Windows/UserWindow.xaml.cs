using System;
using System.Windows;
using SOLDERIA.Database;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for UserWindow.xaml: adds a new user or changes a stored one.
    /// </summary>
    public partial class UserWindow : Window
    {
        /// <summary>
        /// The stored user that is changed, or null for a new user.
        /// </summary>
        private readonly User user;

        /// <summary>
        /// The data context is created in XAML.
        /// </summary>
        private UserWindowModel ViewModel { get { return (UserWindowModel)DataContext; } }

        public UserWindow(User user)
        {
            InitializeComponent();
            this.user = user;
            if (user != null)
            {
                tbUserName.Text = user.UserName;
                pbPassword.Password = user.Password;
                pbRetypePassword.Password = user.Password;
                ViewModel.UserLevel = (UserLevelEnum)user.IsAdmin;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string error = ViewModel.CheckUser(tbUserName.Text, pbPassword.Password, pbRetypePassword.Password);
            if (error != null)
            {
                MessageBox.Show(error, SOLDERIA.Resources.Resources.UsersWindow);
                return;
            }

            if (user == null)
            {
                DatabaseManager.AddUser(tbUserName.Text, pbPassword.Password, (int)ViewModel.UserLevel, Guid.NewGuid());
            }
            else
            {
                DatabaseManager.UpdateUser(tbUserName.Text, pbPassword.Password, (int)ViewModel.UserLevel, new Guid(user.Id));
            }
            // The new list raises UpdateApplicationStateEvent, on which the users window refreshes its list.
            ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
            DialogResult = true;
        }
    }
}

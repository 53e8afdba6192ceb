/*
 * Runs the login dialog. It loads the user list into the shared ApplicationManager and restores a
 * remembered password and the saved language index from application settings. Typed credentials
 * are checked through the view model taken from DataContext. A successful login writes the
 * language, user name, remember flag and password (encrypted, or an empty string) back to
 * settings, logs an access line, closes this window and opens MainWindow. Closing the window while
 * the view model is not logged in shuts down the whole application.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SOLDERIA.Windows
{
	public partial class LoginWindow : Window
	{
		/// <summary>
		/// Casts DataContext on every read, so a DataContext that is not a LoginWindowModel makes
		/// the cast throw.
		/// </summary>
		private WindowsModels.LoginWindowModel ViewModel { get { return (WindowsModels.LoginWindowModel)DataContext; } }

		public LoginWindow()
		{
			this.InitializeComponent();
			// Fills the shared user list while the window is being built, before the user can
			// press Login.
			ApplicationManager.Instance.ApplicationUsers = SOLDERIA.Database.DatabaseManager.SelectUsers();

			btn_Login.Focus();
			if (Properties.Settings.Default.IsPasswordSaved)
			{
				tb_Pass.Password = Helpers.AppconfigCryptHelper.ToInsecureString(Helpers.AppconfigCryptHelper.DecryptString(Properties.Settings.Default.Password));
				tb_RememberPass.IsChecked = true;
			}
			// If cb_language_SelectionChanged is attached to this combo box, this assignment also
			// applies the saved language at startup.
			cb_language.SelectedIndex = Properties.Settings.Default.CurrentLanguage;
		}

		private void btn_Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancel still keeps the chosen language, even though no login took place.
			Properties.Settings.Default.CurrentLanguage = this.cb_language.SelectedIndex;
			Properties.Settings.Default.Save();
			this.Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			if (!viewModel.IsLogged)
			{
				System.Windows.Application.Current.Shutdown();
			}
		}

		private void btn_Login_Click(object sender, RoutedEventArgs e)
		{
			this.DoLogin();
		}

		private void tb_Pass_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.DoLogin();
			}
		}

		/// <summary>
		/// Both the Login button and Return in the password box end up here.
		/// </summary>
		private void DoLogin()
		{
			if (this.ViewModel.ValidateUserCredentials(this.tb_User.Text, this.tb_Pass.Password, this.cb_language.SelectedIndex))
			{
				Properties.Settings.Default.CurrentLanguage = this.cb_language.SelectedIndex;
				Properties.Settings.Default.DefaultUser = this.tb_User.Text;
				Properties.Settings.Default.IsPasswordSaved = (this.tb_RememberPass.IsChecked == true) ? true : false;
				if (this.tb_RememberPass.IsChecked == true)
				{
					// The SecurePassword is encrypted before storage. When the box is unchecked,
					// an empty string replaces any earlier saved password.
					Properties.Settings.Default.Password = Helpers.AppconfigCryptHelper.EncryptString(this.tb_Pass.SecurePassword);
				}
				else
				{
					Properties.Settings.Default.Password = string.Empty;
				}
				Properties.Settings.Default.Save();

				// Access log line format: user name, short date, short time, then LOGIN, separated
				// by " - ".
				string s = ApplicationManager.Instance.CurrentUser.UserName + " - " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + " - LOGIN";
				ApplicationManager.Instance.AddAccessControlText(s);
				// Close runs OnClosing, which shuts the application down unless IsLogged is true.
				// A successful validation must therefore leave IsLogged set before this point.
				MainWindow main = new MainWindow();
				this.Close();
				ApplicationManager.Instance.SetDeviceTranslations();
				main.Show();
			}
			else
			{
				this.Focus();
				System.Windows.MessageBox.Show(SOLDERIA.Resources.Resources.Wrongpass, "");
			}
		}

		private void cb_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				// Assumes the combo box items are EnumLanguages values; any other item type makes
				// this cast throw.
				Enums.EnumLanguages lang = (Enums.EnumLanguages)e.AddedItems[0];
				Helpers.LocalizationHelper.ChangeAppLanguage(lang);
                ApplicationManager.Instance.ActualLanguage = lang;
			}
		}
	}
}

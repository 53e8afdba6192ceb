/*
 * Checks login credentials, first against the built-in users and then against the application's
 * user list. On a match it records the user as current in ApplicationManager and as User.LastUsed,
 * and sets IsLogged. IsLogged starts false and becomes true only here.
 */
using SOLDERIA.Models;

namespace SOLDERIA.WindowsModels
{
    public class LoginWindowModel
    {
        public string User { get; set; }
        public string Password { get; set; }
        public bool IsLogged { get; set; }
        BuiltinUsers DefaultUsers = new BuiltinUsers();

        public LoginWindowModel()
        {
            IsLogged = false;
        }

        /// <summary>
        /// Validation of given parameters
        /// </summary>
        /// <param name="user">username</param>
        /// <param name="pass">password</param>
        /// <param name="language">selected language from OpenWindow</param>
        public bool ValidateUserCredentials(string user, string pass, int language)
        {
            // A built-in match wins before the application list is searched. Only this path writes
            // the chosen language and the user name into the application settings object.
            User defaultUser = GetDefaultUser(user, pass);
            if (defaultUser != null)
            {
                IsLogged = true;
                Properties.Settings.Default["CurrentLanguage"] = language; // save language
                Properties.Settings.Default["DefaultUser"] = user;
                ApplicationManager.Instance.CurrentUser = defaultUser;
                Models.User.LastUsed = ApplicationManager.Instance.CurrentUser;

                return true;
            }

            foreach (var item in ApplicationManager.Instance.ApplicationUsers)
            {
                // Both name and password use exact, case-sensitive string equality, and the first
                // matching entry is taken.
                if (item.UserName == user && item.Password == pass)
                {
                    ApplicationManager.Instance.CurrentUser = item;
                    IsLogged = true;
                    Models.User.LastUsed = ApplicationManager.Instance.CurrentUser;
                    return true;
                }
            }

            return false;
        }

        private User GetDefaultUser(string user, string pass)
        {
            return DefaultUsers.GetUserByNameAndPasswd(user, pass);
        }

       

    }
}

using SOLDERIA.Base;
using SOLDERIA.Enums;

namespace SOLDERIA.WindowsModels
{
    /// <summary>
    /// Holds the user level chosen in the user window and raises change notification on it.
    /// </summary>
    public class UserWindowModel : BaseViewModel
    {
        private UserLevelEnum userLevel;

        public UserWindowModel()
        {
        }

        public UserLevelEnum UserLevel
        {
            get
            {
                return userLevel;
            }
            set
            {
                userLevel = value;
                OnPropertyChanged("UserLevel");
            }
        }

        /// <summary>
        /// Checks the entries of the user window before the user is saved.
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="password">password</param>
        /// <param name="retypePassword">password typed again</param>
        /// <returns>The text for the first entry that is wrong, or null when the user can be saved.</returns>
        public string CheckUser(string userName, string password, string retypePassword)
        {
            if (string.IsNullOrEmpty(userName))
                return SOLDERIA.Resources.Resources.UserMgMt_EmptyUsername;
            if (string.IsNullOrEmpty(password))
                return SOLDERIA.Resources.Resources.UserMgMt_EmptyPassword;
            if (password != retypePassword)
                return SOLDERIA.Resources.Resources.UserMgMt_RetypeFailed;
            return null;
        }

    }
    }

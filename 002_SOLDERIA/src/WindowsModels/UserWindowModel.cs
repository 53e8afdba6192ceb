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

    }
    }

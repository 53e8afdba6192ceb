/*
 * Exposes the application's user list and the selected user for binding in an accounts manager
 * view.
 */
using System.Collections.Generic;
using SOLDERIA.Base;
using SOLDERIA.Models;

namespace SOLDERIA.WindowsModels
{
    public class AccountsManagerWindowModel : BaseViewModel
    {
        #region Fields

        private User selectedUser;

        #endregion

        #region Properties

        public AccountsManagerWindowModel()
        {
            // Each application-state update raises a change for Users, so bindings re-read the
            // list held by ApplicationManager.
            ApplicationManager.Instance.UpdateApplicationStateEvent += Instance_UpdateApplicationStateEvent;
        }

        void Instance_UpdateApplicationStateEvent()
        {
            OnPropertyChanged("Users");
        }

        public List<User> Users
        {
            get { return ApplicationManager.Instance.ApplicationUsers; }
        }

        public User SelectedUser
        {
            get { return this.selectedUser; }
            set
            {
                // The notification is raised on every set, even when the same user is assigned
                // again.
                this.selectedUser = value;
                this.OnPropertyChanged("SelectedUser");
            }
        }
        #endregion
    }
}

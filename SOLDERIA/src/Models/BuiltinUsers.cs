using System.Collections.Generic;
using SOLDERIA.Enums;



namespace SOLDERIA.Models
{
    /// <summary>
    /// Vestavene uzivatelske jmeno a heslo 
    /// </summary>
    public class BuiltinUsers
    {
        /// <summary>
        /// Holds the two built-in accounts; the list is filled only in the constructor and never
        /// changed afterwards.
        /// </summary>
        List<User> UsersList = new List<User>();

        public BuiltinUsers()
        {
            UsersList.Add(
                new User()
                {
                    UserName = "admin",
                    Password = "<ADMIN_PASSWORD>",
                    Id = null,
                    IsAdmin = 2
                }
             );

            UsersList.Add(
                new User()
                {
                    UserName = "solderia",
                    Password = "<SERVICE_PASSWORD>",
                    Id = null,
                    IsAdmin = 3
                }
             );

        }

        /// <summary>
        /// navrati objekt uzivatele, pokud se jmeno a heslo shoduji 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="passwd"></param>
        /// <returns></returns>
        public User GetUserByNameAndPasswd(string name, string passwd)
        {
            // Both name and password must match exactly, case included; returns null when no entry
            // matches.
            User u = this.UsersList.Find(x => x.UserName == name && x.Password == passwd);

            return u;
        }

    }
}

/*
 * A user record with a static LastUsed slot shared across the process; DefaultUser builds a new
 * instance on every access.
 */
namespace SOLDERIA.Models
{
    public class User
    {
        public static User LastUsed;

        public string Id { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int IsAdmin { get; set; }

        public static User DefaultUser => new User() { IsAdmin = 2, UserName = @"SOLDERIA", Password = @"<ADMIN_PASSWORD>", Id = null};
    }
}

/*
 * Checks the built-in user's login: a wrong password leaves the model logged out, and the right
 * one logs in and makes the current user a specialist.
 */
using SOLDERIA.WindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    public class LoginTests
    {
        [Fact]
        public void BuiltInUserLogsInAndWrongPasswordIsRefused()
        {
            // Run fills ApplicationManager's user list from a freshly copied database, at most
            // once per test run.
            ProgramStart.Run();
            var refused = new LoginWindowModel();
            Assert.False(refused.ValidateUserCredentials("solderia", "wrong", 0));
            Assert.False(refused.IsLogged);

            var model = new LoginWindowModel();
            Assert.True(model.ValidateUserCredentials("solderia", "<SERVICE_PASSWORD>", 0));
            Assert.True(model.IsLogged);
            Assert.Equal("solderia", ApplicationManager.Instance.CurrentUser.UserName);
            Assert.True(ApplicationManager.Instance.IsSpecialist);
        }
    }
}

using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using SOLDERIA.Properties;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The jobs of the main window's Tools menu, through the classes their windows call.
    /// </summary>
    public class MainWindowJobsTests
    {
        [Fact]
        public void AccessLogIsReadNewestFirstAndCleared()
        {
            var manager = ApplicationManager.Instance;
            manager.ClearAccessControl();
            // As LoginWindow.DoLogin and MainWindow.mItemLogout_Click write the lines.
            string login = manager.CurrentUser.UserName + " - " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + " - LOGIN";
            string logout = login.Replace("LOGIN", "LOGOUT");
            manager.AddAccessControlText(login);
            manager.AddAccessControlText(logout);

            string nl = Environment.NewLine;
            Assert.Equal(nl + logout + nl + login + nl, manager.ReadAccessControl());

            manager.ClearAccessControl();
            Assert.Equal(nl, manager.ReadAccessControl());
        }

        [Fact]
        public void TimeoutIntervalIsStoredAndReadBackAtTheNextStart()
        {
            var manager = ApplicationManager.Instance;
            int timeout = manager.TimeoutInterval;
            // As SettingsWindow.btn_Ok_Click stores it.
            manager.TimeoutInterval = 2500;
            Settings.Default.TimeoutInterval = manager.TimeoutInterval;
            Settings.Default.Save();

            // A new start of the same program (the user's settings file goes by its name): its
            // ApplicationManager reads the saved settings again.
            AppDomain domain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ReadTimeoutInterval);
                Assert.Equal(2500, (int)domain.GetData("TimeoutInterval"));
                // Closing a project starts a new ApplicationManager, which keeps the saved value.
                domain.DoCallBack(CloseProject);
                Assert.Equal(2500, (int)domain.GetData("TimeoutInterval"));
            }
            finally
            {
                AppDomain.Unload(domain);
                manager.TimeoutInterval = timeout;
                Settings.Default.TimeoutInterval = timeout;
                Settings.Default.Save();
            }
        }

        private static void ReadTimeoutInterval()
        {
            AppDomain.CurrentDomain.SetData("TimeoutInterval", ApplicationManager.Instance.TimeoutInterval);
        }

        private static void CloseProject()
        {
            ApplicationManager.Instance.ResetAppInstance();
            ReadTimeoutInterval();
        }

        [Fact]
        public void ThemeUrisNameThemeDictionariesTheBuildEmbeds()
        {
            Assembly program = typeof(ApplicationManager).Assembly;
            string[] embedded;
            using (var reader = new ResourceReader(program.GetManifestResourceStream("SOLDERIA.g.resources")))
            {
                embedded = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }

            // The THEME_ texts that ThemesManager.ChangeTheme turns into relative URIs; a page
            // "X/Y.xaml" is embedded as "x/y.baml".
            var uris = typeof(SOLDERIA.Resources.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.Name.StartsWith("THEME_") && !p.Name.EndsWith("_NAME"))
                .Select(p => new Uri((string)p.GetValue(null), UriKind.Relative).OriginalString).ToList();
            Assert.Equal(Enum.GetValues(typeof(Enums.ThemesEnum)).Length - 1, uris.Count);
            foreach (string uri in uris)
            {
                Assert.Contains(uri.Substring(0, uri.Length - ".xaml".Length).ToLowerInvariant() + ".baml", embedded);
            }
        }
    }
}

using System;
using System.IO;
using SOLDERIA.Database;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The steps of the program's start that the tests need: the App constructor brings the
    /// shipped database to the user's folder, and the login window reads the users from it.
    /// </summary>
    internal static class ProgramStart
    {
        private static readonly object startLock = new object();
        private static bool started;

        internal static string DatabasePath
        {
            get { return DataBaseHelper.GetDatabaseDirectory() + "\\SOLDERIA Service Tool\\DataBase\\" + DataBaseHelper.DataBaseName; }
        }

        internal static void Run()
        {
            lock (startLock)
            {
                if (started)
                {
                    return;
                }

                File.Delete(DatabasePath);
                CopyDatabaseAsTheProgram();
                ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
                started = true;
            }
        }

        internal static void CopyDatabaseAsTheProgram()
        {
            // The program's base directory ends with a separator, as the test host's does
            // not, so the copy runs in a domain set up like the program's.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("SOLDERIA start", null, setup);
            try
            {
                domain.DoCallBack(CopyDatabase);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void CopyDatabase()
        {
            DataBaseHelper.CopyDbToDirectory();
        }
    }
}

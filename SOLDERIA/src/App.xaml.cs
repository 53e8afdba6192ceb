/*
 * Starts the WPF application. The constructor hooks a handler that appends a report of any
 * unhandled exception to errorlog.txt in the user profile, calls the theme and database helpers
 * and, when the CreateDebugLog setting is on, sends console output to a debug file as well.
 * Application_Startup applies the saved language, then checks that SQL Server Compact 4.0 can be
 * loaded: if not, it starts the bundled installer and shuts down, and otherwise it shows the login
 * window. On exit, OnExit saves the user settings and App_Exit closes the debug file.
 */
using System.Windows;

using SOLDERIA.Windows;
using System;
using SOLDERIA.Helpers;
using System.Data.SqlServerCe;
using System.Data.Common;
using SOLDERIA.Enums;
using System.Reflection;
using System.Configuration;
using SOLDERIA.Properties;
using System.Diagnostics;
using System.IO;
using System.Text;
using SOLDERIA.Database;
using System.Windows.Controls;

namespace SOLDERIA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Debug log file; it stays null unless AddExternalLogger created it, and App_Exit closes
        /// it only in that case.
        /// </summary>
        TextWriter fileWriter = null;
        public App()
        {
            // Removing the handler before adding it keeps exactly one subscription even if this
            // runs twice.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ThemesManager.ChangeTheme(ThemesEnum.WHISTLERBLUE);
            DataBaseHelper.CopyDbToDirectory();
            if ((bool)SOLDERIA.Properties.Settings.Default["CreateDebugLog"])
            {
                AddExternalLogger();
            }
        }

        private void AddExternalLogger()
        {
            // Every character written to Console goes to the original console output and, once
            // added, to the debug file as well.
            MultiTextWriter multiWriter = new MultiTextWriter();
            multiWriter.AddWriter(Console.Out);

            try
            {
                // If the file cannot be created, the exception skips the remaining steps, so
                // console output and the Exit handler stay unchanged.
                fileWriter = File.CreateText((string)SOLDERIA.Properties.Settings.Default["DebugPath"]);
                multiWriter.AddWriter(fileWriter);
                Console.SetOut(multiWriter);
                // Closing the file on exit flushes whatever the writer still buffers.
                this.Exit += App_Exit;
            }
            catch{
            }
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
            if (fileWriter != null)
            {
                fileWriter.Close();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exc = e.ExceptionObject as Exception;

            StringBuilder report = new StringBuilder();
            report.AppendLine("");
            report.AppendLine(":(");
            report.AppendLine(exc.Message);
            report.AppendLine("Exception classes:   ");
            report.Append(GetExceptionTypeStack(exc));
            report.AppendLine("");
            report.AppendLine("Exception messages: ");
            report.Append(GetExceptionMessageStack(exc));
            report.AppendLine("");
            report.AppendLine("Stack Traces:");
            report.Append(GetExceptionCallStack(exc));
            report.AppendLine("");
            File.AppendAllText(Environment.GetEnvironmentVariable("USERPROFILE") + @"\errorlog.txt", report.ToString());
            throw exc;
        }

        /// <summary>
        /// Recurses down InnerException, so the innermost type comes first. For example, an outer A
        /// wrapping B yields '   B', a line break, then '   A', each indented three spaces.
        /// </summary>
        private string GetExceptionTypeStack(Exception e)
        {
            if(e.InnerException != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(GetExceptionTypeStack(e.InnerException));
                sb.Append("   " + e.GetType().ToString());
                return sb.ToString();
            }
            else return "   " + e.GetType().ToString();
        }

        private string GetExceptionMessageStack(Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(GetExceptionMessageStack(e.InnerException));
                sb.Append("   " + e.Message);
                return sb.ToString();
            }
            else return "   " + e.Message;
        }

        /// <summary>
        /// Stack traces follow the same innermost-first order, and each later trace is preceded by
        /// a '--- Next Call Stack:' line.
        /// </summary>
        private string GetExceptionCallStack(Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(GetExceptionCallStack(e.InnerException));
                sb.AppendLine("--- Next Call Stack:");
                sb.Append(e.StackTrace);
                return sb.ToString();
            }
            else return e.StackTrace;
        }

        /// <summary>
        /// Clearing first makes the loaded dictionary the only merged resource dictionary; because
        /// it is loaded before the clear, a bad URI throws while the old resources are still in
        /// place.
        /// </summary>
        public void ChangeTheme(Uri uri)
        {
            ResourceDictionary dict = Application.LoadComponent(uri) as ResourceDictionary;
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // The language is applied before any window exists, so the login window is built with
            // it.
            LocalizationHelper.ChangeAppLanguage((EnumLanguages)SOLDERIA.Properties.Settings.Default.CurrentLanguage);
            ApplicationManager.Instance.ActualLanguage = (EnumLanguages)SOLDERIA.Properties.Settings.Default.CurrentLanguage;

            if (!this.IsV40Installed())
            {
                MessageBox.Show("SQL CE 4.0 Not Found. Please install it now.");
                // The installer is expected beside the running executable and is picked by the
                // bitness of the operating system.
                if (Environment.Is64BitOperatingSystem)
                    Process.Start(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\SSCERuntime_x64-ENU.exe");
                else Process.Start(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\SSCERuntime_x86-ENU.exe");
                Application.Current.Shutdown();
                return;
            }
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
            
        }

        /// <summary>
        /// Returns true only if the 4.0 assembly loads by its full strong name and a provider
        /// factory is registered under the invariant name System.Data.SqlServerCe.4.0; other
        /// exception types propagate to the caller.
        /// </summary>
        public bool IsV40Installed()
        {
            try
            {
                Assembly.Load("System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            try
            {
                DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
            }
            catch (ConfigurationException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Settings are saved before the base processing, which raises the Exit event that
            // App_Exit handles.
            Settings.Default.Save();
            base.OnExit(e);
        }
    }

}

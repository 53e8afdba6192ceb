/*
 * Extracts every compiled WPF resource whose key starts with "help/" from the entry assembly into
 * a Help folder next to the roaming AppData folder, then shows help.html from that folder in the
 * browser control. The constructor creates the folder and copies the files before it navigates.
 * Copy errors are swallowed, so the window still opens on whatever files the folder already holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            // GetParent of ApplicationData steps up from the roaming folder, so Help sits one
            // level above it.
            string FPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName + "\\SOLDERIA Service Tool\\Help";

            if (!Directory.Exists(FPath))
            {
                Directory.CreateDirectory(FPath);
            }

            try
            {
                string[] resources = GetAllHelpNames("help/");
                CopyFiles(resources, FPath);
            }
            catch { }
          
            InitializeComponent();
            // Navigation has to follow InitializeComponent, because myBrowser only exists after
            // that call.
            myBrowser.Navigate(new Uri(String.Format("file:///{0}/help.html", FPath)));
           
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when there is no history, so the check turns an early click into a
            // no-op.
            if (myBrowser.CanGoBack)
            {
                myBrowser.GoBack();
            }
        }

        private string[] GetAllHelpNames(string startWith)
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            var resourcesName = assembly.GetName().Name + ".g.resources";
            using (var stream = assembly.GetManifestResourceStream(resourcesName))
            using (var reader = new System.Resources.ResourceReader(stream))
            {
                // Returns an empty array when no key has the prefix.
                return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).Where(k => k.StartsWith(startWith)).ToArray();
            }
        }

        private void CopyFiles(string[] files, string path)
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            var resourcesName = assembly.GetName().Name + ".g.resources";

            using (var stream = assembly.GetManifestResourceStream(resourcesName))
            using (var reader = new System.Resources.ResourceReader(stream))
            {
                foreach(string s in files)
                {
                    string type;
                    byte[] data;
                    // GetResourceData returns the stored bytes as-is: a help page is stored as a
                    // stream, which starts with its 4-byte length before the file content.
                    reader.GetResourceData(s, out type, out data);
                    if (data != null)
                    {
                        // Only the last path segment is kept, so "help/img/logo.png" is written as
                        // "logo.png" directly in the Help folder.
                        string Fname = s.Split('/').Last();                        
                        File.WriteAllBytes(path + "\\"+ Fname, data.Skip(4).ToArray());                       
                    }
                   
                }
            }
        }

    }
}

using System;
using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Shows the program version, the logged-in user, the open project and the program folder.
        /// </summary>
        public About()
        {
            InitializeComponent();
            tb_Revision.Text = ApplicationManager.AppVersion + " (" + MainWindowViewModel.Instance.BuildTime + ")";
            tb_User.Text = ApplicationManager.Instance.CurrentUser.UserName;
            tb_Project.Text = ApplicationManager.Instance.IsProjectOpen ? ApplicationManager.Instance.Project.ProjectName : SOLDERIA.Resources.Resources.ab_no_project;
            tb_ProgramDir.Text = AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}

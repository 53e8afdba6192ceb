using System.Windows;

namespace SOLDERIA.Windows
{
    /// <summary>
    /// Interaction logic for ProjectWindow.xaml
    /// </summary>
    public partial class ProjectWindow : Window
    {
        public enum Actions
        {
            New,
            Open
        }

        public ProjectWindow(bool isNew)
        {
            InitializeComponent();
            SelectedAction = isNew ? Actions.New : Actions.Open;
        }

        public Actions SelectedAction { get; private set; }

        public string DeviceXmlPath { get; private set; }
    }
}

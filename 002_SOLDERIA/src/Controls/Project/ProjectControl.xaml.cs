using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SOLDERIA.Controls.Project
{
    /// <summary>
    /// Interaction logic for ProjectControl.xaml
    /// </summary>
    public partial class ProjectControl : UserControl
    {
        public bool isStopped;

        public DispatcherTimer updateValueTimer = new DispatcherTimer();

        public MouseButtonEventArgs LastEventArgsForDoubleClick { get; set; }

        public ProjectControl()
        {
            InitializeComponent();
        }

        public void FillData(string deviceXmlPath)
        {
        }
    }
}

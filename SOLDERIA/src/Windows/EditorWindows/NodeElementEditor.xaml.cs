/*
 * Code-behind for the NodeElementEditor view; it only loads the layout defined in XAML and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using SOLDERIA.Windows.EditorWindows;

namespace SOLDERIA.Windows.EditorWindows
{
    /// <summary>
    /// Interaction logic for NodeElementEditor.xaml
    /// </summary>
    public partial class NodeElementEditor
    {
        #region Constructors

        public NodeElementEditor()
        {
            InitializeComponent();
        }

        #endregion
    }
}

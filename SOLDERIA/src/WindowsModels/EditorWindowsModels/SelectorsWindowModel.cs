using System.Collections.Generic;
using SOLDERIA.Base;
using SOLDERIA.Database;
using SOLDERIA.Models;

namespace SOLDERIA.WindowsModels.EditorWindowsModels
{
    /// <summary>
    /// Carries the node whose selectors are being edited, and the selectors of the database that
    /// the window lists.
    /// </summary>
    public class SelectorsWindowModel : BaseViewModel
    {
        private List<DeviceNode> selectors;

        public DeviceNode Node { get; set; }

        public List<DeviceNode> Selectors
        {
            get
            {
                return selectors;
            }
            set
            {
                selectors = value;
                OnPropertyChanged("Selectors");
            }
        }

        public DeviceNode SelectedRow { get; set; }

        /// <summary>
        /// Lists the selectors whose name contains the text; an empty text lists them all.
        /// </summary>
        public void LoadSelectorsByNameFromDb(string name)
        {
            Selectors = DatabaseManager.SelectDataSelectors(name);
        }

        /// <summary>
        /// Deletes the selectors with their items, then lists again by the same text.
        /// </summary>
        public void DeleteSelectors(IEnumerable<DeviceNode> nodes, string name)
        {
            foreach (DeviceNode node in nodes)
            {
                DatabaseManager.DeleteDataSelector(node);
            }
            LoadSelectorsByNameFromDb(name);
        }
    }
}

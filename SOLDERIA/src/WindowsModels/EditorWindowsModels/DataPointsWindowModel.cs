/*
 * Keeps the editor's list of data points in step with the database. Every load or delete goes
 * through DatabaseManager and then reassigns ImportedPoints, whose setter raises the change
 * notification the view listens to.
 */
using System.Collections.Generic;
using SOLDERIA.Base;
using SOLDERIA.Database;
using SOLDERIA.Models;
using SOLDERIA.Enums;

namespace SOLDERIA.WindowsModels.EditorWindowsModels
{
    public class DataPointsWindowModel : BaseViewModel
    {
        private List<DeviceNode> importedPoints;
        private DeviceNode selectedRow;

        public List<DeviceNode> ImportedPoints
        {
            get
            {
                return importedPoints;
            }
            set
            {
                importedPoints = value;
                OnPropertyChanged("ImportedPoints");
            }
        }

        /// <summary>
        /// Set by the view without a notification; DeleteDataPoint acts on whatever it holds.
        /// </summary>
        public DeviceNode SelectedRow
        {
            get
            {
                return selectedRow;
            }
            set
            {
                selectedRow = value;
            }
        }

        public void LoadPointsFromDb()
        {
            ImportedPoints = DatabaseManager.SelectDataPoints();
        }

        public void DeleteDataPoint()
        {
            DatabaseManager.DeleteDataPoint(SelectedRow);
            // Going through null first raises two notifications, so a bound view drops the old
            // list before the fresh one arrives.
            ImportedPoints = null;
            ImportedPoints = DatabaseManager.SelectDataPoints();
        }

        public void DeleteAllPoints()
        {
            // Walks the field, so the points must have been loaded first.
            foreach (DeviceNode rowData in importedPoints)
            {
                DatabaseManager.DeleteDataPoint(rowData);
            }
            ImportedPoints = null;
            ImportedPoints = DatabaseManager.SelectDataPoints();
        }

        public void LoadPointsByNameFromDb(string name)
        {
            ImportedPoints = null;
            ImportedPoints = DatabaseManager.SelectDataPoints();
            ImportedPoints = DatabaseManager.SelectDataPointsByName(name);
        }
    }
}

/*
 * Backs the dialog that adds a data point. The view edits DataPoint and the flags IsNewRoot and
 * IsSelector, and UpdateDataPointName can put the OId in front of the name. SaveDataPoint stores
 * the point and hands the dialog a blank one.
 */
using SOLDERIA.Base;
using SOLDERIA.Database;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using System;

namespace SOLDERIA.WindowsModels.EditorWindowsModels
{
    public class NewNodeWindowModel : BaseViewModel
    {
        private bool isNewRoot;
        private DeviceNode dataPoint;
        private bool isSelector;

        public NewNodeWindowModel()
        {
        }

        public bool IsNewRoot
        {
            get
            {
                return isNewRoot;
            }
            set
            {
                isNewRoot = value;
                OnPropertyChanged("IsNewRoot");
            }
        }

        public DeviceNode DataPoint
        {
            get
            {
                return dataPoint;
            }
            set
            {
                dataPoint = value;
                OnPropertyChanged("DataPoint");
            }
        }
        
        public bool IsSelector
        {
            get
            {
                return isSelector;
            }
            set
            {
                isSelector = value;
                OnPropertyChanged("IsSelector");
            }
        }

        /// <summary>
        /// Inserts the point, then replaces it with a blank one (new GUID, OId "0", range 0..0) so
        /// the dialog is ready for the next entry. A failed insert keeps the point as entered.
        /// </summary>
        public bool SaveDataPoint()
        {
            bool success = DatabaseManager.InsertDataPoint(dataPoint, DeviceCategoryEnum.NONE);
            if (!success)
                return false;
            // The field is replaced directly, so the change notification is raised by hand below.
            dataPoint = new DeviceNode(Guid.NewGuid().ToString());
            dataPoint.OId = "0";
            dataPoint.ParamMinValue = 0;
            dataPoint.ParamMaxValue = 0;
            OnPropertyChanged("DataPoint");
            return success;
        }

        public void UpdateDataPointName()
        {
            // Adds the OId in front of the name unless it is already there or the point is a ROOT.
            // With OId "12" and name "Temp" the name becomes "12: Temp", and a second call leaves
            // it as is because it now starts with "12:". No change notification is raised.
            if (!dataPoint.Name.StartsWith(dataPoint.OId + ":", StringComparison.Ordinal) && dataPoint.ParamType != ParamTypeEnum.ROOT)
            {
                dataPoint.Name = dataPoint.OId + ": " + dataPoint.Name;
            }
        }
    }
}

/*
 * View model for the device-data import window. It keeps a readiness flag and the imported point
 * list, both announced through OnPropertyChanged, plus a separate device parameter list and the
 * device category names for binding. Nothing in this class fills the lists; callers assign them.
 */
using SOLDERIA.Base;
using System.Collections.Generic;
using SOLDERIA.Enums;
using SOLDERIA.Models;

namespace SOLDERIA.WindowsModels
{
    public class ImportDeviceDataWindowModel:BaseViewModel
    {

        bool isReady = false;
        List<DeviceNode> importedPoints;
        public bool IsReady
        {
            get
            {
                return isReady;
            }

            set
            {
                isReady = value;
                OnPropertyChanged("IsReady");
            }
        }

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

        public IEnumerable<string> EnumCategory
        {
            get
            {
                return System.Enum.GetNames(typeof(DeviceCategoryEnum));

            }
        }
        List<DeviceNode> deviceParameters;
        public List<DeviceNode> DeviceParameters
        {
            get
            {
                return deviceParameters;

            }

            // Unlike IsReady and ImportedPoints, this setter raises no property change
            // notification.
            set
            {
                deviceParameters = value;

            }
        }

        public ImportDeviceDataWindowModel()
        {
           
        }
    }
}

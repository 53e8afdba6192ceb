/*
 * View model for the data-point import window: it holds the imported DeviceNode list and announces
 * each replacement through OnPropertyChanged, and it lists the device category names for binding.
 */
using SOLDERIA.Base;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using System.Collections.Generic;

namespace SOLDERIA.WindowsModels
{
    public class ImportDataPointsWindowModel : BaseViewModel
    {
        private List<DeviceNode> importedPoints;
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
                // Names come from DeviceCategoryEnum in declaration order, and a new array is
                // built on every read.
                return System.Enum.GetNames(typeof(DeviceCategoryEnum));

            }
        }


        public ImportDataPointsWindowModel()
        {
            
        }
    }
}

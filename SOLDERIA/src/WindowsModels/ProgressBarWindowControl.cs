/*
 * Holds the minimum, maximum and current integers for a progress bar; its setters only store the
 * value and raise no property change notification.
 */
using SOLDERIA.Base;

namespace SOLDERIA.WindowsModels
{
    public class ProgressBarWindowControl : BaseViewModel
    {
        int minValue;

        public int MinValue
        {
            get { return minValue; }
            set { minValue = value;  }
        }
        int maxValue;

        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
        int currentValue;

        public int CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }
        
     
        public ProgressBarWindowControl()
        {
            
        }
    }
}

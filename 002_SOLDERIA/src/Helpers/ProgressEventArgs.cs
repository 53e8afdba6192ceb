namespace SOLDERIA.Helpers
{
    using System;

    public class ProgressEventArgs : EventArgs
    {
        public int CurrentValue;
        public int MaxValue;
        public ProgressEventArgs()
        {
        }

        public ProgressEventArgs(int val, int max)
        {
            this.CurrentValue = val;
            this.MaxValue = max;
        }

        public int Percentage
        {
            get
            {
                // Integer division: this gives 0 until CurrentValue reaches MaxValue, e.g. 50/100
                // gives 0. A MaxValue of 0 throws.
                return this.CurrentValue / this.MaxValue;
            }
        }
    }
}

/*
 * Carries a progress count and its maximum as event data, and derives a whole-number percentage
 * from them.
 */
namespace SOLDERIA.Helpers
{
    using System;

    public class ProgressEventArgs : EventArgs
    {
        public int CurrentValue;
        public int MaxValue;
        /// <summary>
        /// Leaves both fields at 0, so MaxValue must be set before Percentage is read.
        /// </summary>
        public ProgressEventArgs()
        {
        }

        public ProgressEventArgs(int val, int max)
        {
            this.CurrentValue = val;
            this.MaxValue = max;
        }

        /// <summary>
        /// Integer division truncates, so 1 of 3 gives 33.
        /// </summary>
        public int Percentage
        {
            get
            {
                // Scaled to 0..100, e.g. 50 of 200 gives 25. A MaxValue of 0 throws.
                return this.CurrentValue * 100 / this.MaxValue;
            }
        }
    }
}

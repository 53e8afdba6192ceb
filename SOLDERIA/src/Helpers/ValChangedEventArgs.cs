/*
 * Event arguments that carry a value's old and new state; GetStatus renders them as " old -> new
 * ", with null values shown as empty text.
 */
using System;

namespace SOLDERIA.Helpers
{
    public class ValChangedEventArgs : EventArgs
    {
        public object OldValue;
        public object NewValue;

        public ValChangedEventArgs()
        {

        }

        public ValChangedEventArgs(object oldVal, object newVal)
        {
            OldValue = oldVal;
            NewValue = newVal;
        }

        public string GetStatus()
        {
            return string.Format(" {0} -> {1} ", OldValue, NewValue);
        }
    }
}

/*
 * Swaps the current thread's culture for a clone whose decimal separator is ".", and restores the
 * original culture on Dispose.
 */
using System;
using System.Globalization;
using System.Threading;

namespace SOLDERIA.Helpers
{
    public class DotSeparator : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture from
        /// before the swap.
        /// </summary>
        private CultureInfo backCulture = Thread.CurrentThread.CurrentCulture;

        public DotSeparator()
        {
            CultureInfo dotCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            dotCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = dotCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = backCulture;
        }
    }
}

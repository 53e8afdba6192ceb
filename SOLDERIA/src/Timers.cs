/*
 * Pauses the two shared timers and later resumes only those that were running. Each Stop method
 * records a pending-enable flag when it disables a running timer, and each Restore method
 * re-enables the timer on that flag and then clears it.
 */
using System.Windows.Threading;

namespace SOLDERIA
{
    public static class Timers
    {
        //Timer for process commands
        private static bool QueueTimeoutTimerToEnable = false;
        public static System.Timers.Timer QueueTimeoutTimer;

        /// <summary>
        /// Created eagerly, unlike QueueTimeoutTimer, which the null checks skip until it is
        /// assigned.
        /// </summary>
        public static DispatcherTimer rdoTimer = new DispatcherTimer();

        private static bool rdoTimerToEnable = false;

        public static void StopTimers()
        {
            StopOneSTimer(Timers.QueueTimeoutTimer, ref Timers.QueueTimeoutTimerToEnable);

            StopOneDTimer(Timers.rdoTimer, ref Timers.rdoTimerToEnable);
        }


        /// <summary>
        /// A second stop while the timer is already paused leaves the flag set, because the timer
        /// is then disabled and skipped.
        /// </summary>
        private static void StopOneSTimer(System.Timers.Timer timerToStop, ref bool toEnable)
        {
            if(timerToStop != null && timerToStop.Enabled)
            {
                toEnable = true;
                timerToStop.Enabled = false;
            }
        }

        private static void StopOneDTimer(DispatcherTimer timerToStop, ref bool toEnable)
        {
            if(timerToStop != null && timerToStop.IsEnabled)
            {
                toEnable = true;
                timerToStop.IsEnabled = false;
            }
        }

        public static void RestoreTimers()
        {
            RestoreOneSTimer(Timers.QueueTimeoutTimer, ref Timers.QueueTimeoutTimerToEnable);

            RestoreOneDTimer(Timers.rdoTimer, ref Timers.rdoTimerToEnable);
        }

        /// <summary>
        /// The flag is cleared even when the timer is null, so one restore consumes one stop;
        /// restoring with no prior stop does nothing.
        /// </summary>
        private static void RestoreOneDTimer(DispatcherTimer timerToRestore, ref bool toEnable)
        {
            if(toEnable && timerToRestore != null)
            {
                timerToRestore.IsEnabled = true;
            }
            toEnable = false;
        }

        private static void RestoreOneSTimer(System.Timers.Timer timerToRestore, ref bool toEnable)
        {
            if(toEnable && timerToRestore != null)
            {
                timerToRestore.Enabled = true;
            }
            toEnable = false;
        }
    }
}

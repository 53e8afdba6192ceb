/*
 * Reads the value of one device node through the command manager and retries on timeout. Run takes
 * the node's OId as the data point id, sends the node's command and waits for the
 * PrepairedDataEvent handler to see a reply with that id. This class only detects that the reply
 * arrived; it does not keep the value. A successful read records its round-trip time, and each
 * timeout counts as a repetition.
 */
using System;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.Commands;
using System.Threading;
using Timer = System.Timers.Timer;
using System.Diagnostics;

namespace SOLDERIA.DevCommands
{
    public class DataPointGetter : FirmwareCommand, IDisposable
    {
        private int lastdpid;
        private int lastappid;
        private DeviceNode lastPoint;
        Stopwatch sw = new Stopwatch();
        public DataPointGetter(DeviceBase devicebase)
        {
            Initialize(devicebase, Controller_PrepairedDataEvent);
        }

        /// <summary>
        /// This is the master function of the class 
        /// </summary>
        /// <returns>true if OK</returns>
        public object Run(DeviceNode node)
        {
            // A node whose OId is not an integer, or is zero or negative, counts as done: Run
            // reports success without sending anything.
            if (!int.TryParse(node.OId, out lastdpid)) return true;
            if (lastdpid <= 0) return true;
            lastPoint = node;
            Timeout = false;
            lastappid = node.ApplicationId;
            int repeat = 3;
            bool answer = false;

            // Over a modem connection only one attempt is made; otherwise up to three, so a point
            // that never answers costs at most three response timeouts.
            if (ApplicationManager.Instance.IsModemConnected)
                repeat = 1;

            if (!answer)
            {
                do
                {
                    mres1.Reset();
                    // The stopwatch restarts for each attempt, so MaxResponseTime gets only the
                    // successful attempt's time, without the earlier timeouts.
                    sw.Restart();
                    CmdMGR.ExecuteNodeCommand(node, false);
                    answer = mres1.Wait(ApplicationManager.ResponseTimeout);
                    long t = sw.ElapsedMilliseconds;
                    if (answer)
                    {
                        if (MainWindowViewModel.Instance != null)
                            MainWindowViewModel.Instance.MaxResponseTime = t;
                        return true;
                    }
                    else
                    {
                        if (MainWindowViewModel.Instance != null)
                        {
                            MainWindowViewModel.Instance.Repetitions++;
                        }
                    }
                    repeat--;
                } while (!answer && repeat > 0);
            }

            // Reaching this line means every attempt timed out, so false is returned, boxed as
            // object like the true above.
            return answer;
        }
        protected override void ResetState()
        {
            mres1.Reset();
        }

        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (dataPointId == lastdpid)
            {
                mres1.Set();
            }
        }

        ~DataPointGetter()
        {
            try
            {
                Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;

            }
            catch { }
            try
            {
                (mres1)?.Dispose();
            }
            catch { }
        }

        public void Dispose()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
        }
    }
}

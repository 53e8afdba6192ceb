/*
 * Reads a single data point by id. Run sends the request, then blocks until the PrepairedDataEvent
 * handler sees a reply with the same id. The handler stores the payload in LastResult and releases
 * the wait. If no reply comes within the response timeout, LastResult stays null and the
 * repetition counter grows.
 */
using SOLDERIA.Enums;
using System;
using SOLDERIA.Devices;

// a mező cím alapján kezdi el a kérdést.

namespace SOLDERIA.DevCommands {
    public class DPByIDGetter : FirmwareCommand, IDisposable
    {
        public int Requesttimeout = 2000;

        public DPByIDGetter(DeviceBase dbase)
        {
            Initialize(dbase, Controller_PrepairedDataEvent);
        }
        public object LastResult { get; private set; }

        private int requestedOID;

        public void Run(int oid)
        {
            requestedOID = oid;
            // LastResult is cleared first, so a caller can tell a read that timed out (null) from
            // one that got an answer.
            LastResult = null;

            mres1.Reset();
            Controller.GetDataPoint(oid, false);
            if (!mres1.Wait(ApplicationManager.ResponseTimeout))
            {
                if (MainWindowViewModel.Instance != null)
                    MainWindowViewModel.Instance.Repetitions++;
            }
        }
        void Controller_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            if (dataPointId == requestedOID)
            {
                LastResult = data;
                mres1.Set();
            }
        }
        ~DPByIDGetter()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
            mres1?.Dispose();
        }

        /// <summary>
        /// Detaches the handler that Initialize attached; the wait event is disposed only by the
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            Controller.PrepairedDataEvent -= Controller_PrepairedDataEvent;
        }
    }
}

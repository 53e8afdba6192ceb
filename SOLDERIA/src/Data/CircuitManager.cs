/*
 * Fills the application-wide counts of heating, boiler and DHW circuits for the connected
 * controller. For an RDO244 the counts are fixed at one each. For other RDO or ECR devices the
 * counts are read from the device as data points 350, 351 and 389. Their replies arrive through
 * the device's PrepairedDataEvent and are routed to SetCircuitData. The handler is attached before
 * the three blocking reads and detached after them, so only replies that arrive in that window
 * change the counts.
 */
using SOLDERIA.Commands;
using SOLDERIA.DevCommands;
using SOLDERIA.Helpers;
using System;

namespace SOLDERIA.Data
{
    public class CircuitManager
    {
        public static void SetZonesForRDO244()
        {
            if (ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO244)
            {
                ApplicationManager.Instance.NumberHeatingCircuits = 1;
                ApplicationManager.Instance.NumberBoilerCircuits = 1;
                ApplicationManager.Instance.NumberDHWCircuits = 1;
                return;
            }
        }

        /// <summary>
        /// Devices that are neither an RDO244 nor matched by the RDO or ECR helpers keep whatever
        /// circuit counts they already had.
        /// </summary>
        public static void GetZoneInfo()
        {
            if (ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO244)
            {
                SetZonesForRDO244();
                return;
            }
            if (RDOHelper.IsRDO() || ECRHelper.IsECR())
            {
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                DPByIDGetter getter = new DPByIDGetter(ApplicationManager.Instance.Device)
                {
                    Requesttimeout = (int)(Timers.QueueTimeoutTimer.Interval * 2)
                };
                // Each Run blocks until its data point's reply arrives or the response timeout
                // passes, so the three reads happen one after another. Each reply reaches both the
                // getter's own handler and the one attached above.
                getter.Run(350);
                getter.Run(351);
                getter.Run(389);
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            }
        }

        public static void GetZoneInfoSync()
        {
            GetZoneInfo();
        }

        /// <summary>
        /// Unknown ids and non-numeric data are ignored, so the previous count stays in place. For
        /// example, id 351 with data 2 sets the boiler circuit count to 2.
        /// </summary>
        public static void SetCircuitData(int id, object data)
        {
            if (id == 350)
            {
                if (PlatformHelper.IsNumeric(data))
                {
                    ApplicationManager.Instance.NumberHeatingCircuits = Convert.ToInt32(data);
                    return;
                }
            }
            else if (id == 351)
            {
                if (PlatformHelper.IsNumeric(data))
                {
                    ApplicationManager.Instance.NumberBoilerCircuits = Convert.ToInt32(data);
                    return;
                }
            }
            else if (id == 389 && PlatformHelper.IsNumeric(data))
            {
                ApplicationManager.Instance.NumberDHWCircuits = Convert.ToInt32(data);
            }
        }

        private static void Device_PrepairedDataEvent(Enums.CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            CircuitManager.SetCircuitData(dataPointId, data);
        }
    }
}

/*
 * Reads the holiday programme of each heating zone from the connected device and appends it as a
 * table to the holiday dump file. Grab subscribes to the device's prepared-data event, and
 * GrabCurrentZone then requests record ids 11 to 16 for each zone through the element getter.
 * Responses arrive in Device_PrepairedDataEvent, which decodes them into DateResponseModel entries
 * in the shared outputs list. GrabCurrentZone re-requests missing records for a bounded number of
 * rounds and writes one line per record it found. Dispose detaches the handler and drops the
 * collected responses.
 */
using SOLDERIA.Data;
using SOLDERIA.DevCommands;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.Properties;
using SOLDERIA.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SOLDERIA.Helpers
{
    sealed class HolidayGrabber : IGrabber, IDisposable
    {
        bool cancelPending = false;
        public bool CancelPending
        {
            get { return cancelPending; }
            set { cancelPending = value; }
        } 
        /// <summary>
        /// Responses from all zones are collected here. The event handler creates the list on the
        /// first holiday response, and only Dispose clears it, so a second Grab on the same
        /// instance still sees the earlier entries.
        /// </summary>
        private volatile List<DateResponseModel> outputs;
        HolidayProgramElementGetter ElementGetter = new HolidayProgramElementGetter(ApplicationManager.Instance.Device);

        /// <summary>
        /// Initializer
        /// </summary>
        /// 
        public HolidayGrabber()
        {

            // An RDO244 gets a fixed zone setup and an RCM311 gets none. Every other device type
            // loads zone information synchronously before any grab starts.
            if (ApplicationManager.Instance.DeviceType == DevicesEnum.RDO244)
            {
                CircuitManager.SetZonesForRDO244();
            }
            else if (ApplicationManager.Instance.DeviceType != DevicesEnum.RCM311)
            {
                CircuitManager.GetZoneInfoSync();
            }

        }

        /// <summary>
        /// Event handling methode for the holiday program getter
        /// collect the output of the responses 
        /// </summary>
        /// <param name="cType"> the requested command type </param>
        /// <param name="dataPointId"> the requested datapoint </param>
        /// <param name="data"> the sent data that comes as a response </param>
        /// <param name="isDisplayed">the displayed bool filter</param>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, Object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            // Circuit datapoints 350, 351 and 389 go to CircuitManager whatever the command type.
            // Only other datapoints reach the holiday decoding below.
            if (dataPointId == 350 || dataPointId == 351 || dataPointId == 389)
            {
                CircuitManager.SetCircuitData(dataPointId, data);
            }

            else if (cType == CommandTypeEnum.GET_HDAY)
            {
                DateResponseModel responseModel = new DateResponseModel();

                responseModel.applicationId = applicationId;
                responseModel.cType = cType;
                responseModel.data = data;
                responseModel.dataPointId = dataPointId;
                responseModel.isDisplayed = isDisplayed;



                // holidayData is the same list object as responseModel.data, so the in-place
                // adjustments below also change the stored data.
                List<int> holidayData = data as List<int>;

                
                // Subtracts 128 from each value above 128 except the 255 marker, so a raw 140
                // becomes 12. A value of exactly 128 is kept. The loop stops before the last
                // element, so the final end-day value stays as received.
                for (int i = 0; holidayData != null && i < holidayData.Count - 1; i++)
                {
                    if (holidayData[i] != 255 && holidayData[i] > 128)
                    {
                        holidayData[i] = holidayData[i] - 128;
                    }
                }

                // 0:  record id 
                // 1:  start year
                // 2:  start month
                // 3:  start day
                // 4:  end year
                // 5:  end month
                // 6:  end day
                if (holidayData != null && holidayData.Count == 7)
                {
                    responseModel.RecordID = holidayData[0];

                    // A start year of 255 means no start date; otherwise the year value is an
                    // offset added to 2000. A month or day outside the calendar makes the DateTime
                    // constructor throw ArgumentOutOfRangeException.
                    if (holidayData[1] == 255)
                    {
                        responseModel.startDate = null;
                        
                    }
                    else
                    {
                        responseModel.startDate = new DateTime(holidayData[1] + 2000, holidayData[2], holidayData[3]);
                        
                    }

                    if (holidayData[4] == 255)
                    {
                        responseModel.resumeDate = null;
                        
                    }
                    else
                    {

                        responseModel.resumeDate = new DateTime(holidayData[4] + 2000, holidayData[5], holidayData[6]);
                    }
                }
                else {

                    // Any payload that is not a list of exactly seven integers is stored as a
                    // corrupted entry with RecordID -1. It still carries the zone's applicationId,
                    // so it counts toward that zone's six responses in GrabCurrentZone.
                    responseModel.RecordID = -1;
                    responseModel.startDate = null;
                    responseModel.resumeDate = null;
                    responseModel.isCorrupted = true;
                    
                }
                if (outputs == null)
                {
                    outputs = new List<DateResponseModel>();
                }
                outputs.Add(responseModel);
            }
        }
        /// <summary>
        /// Raised before each record request with the zone and a step number from 1 to 6, so
        /// listeners can show progress.
        /// </summary>
        public delegate void ActualPtHandler(int zone, int day);
        public event ActualPtHandler ActualPt;

        public void GrabCurrentZone(int zone)
        {


            int i;
            // Requests record ids 11 through 16 for this zone and returns at once if CancelPending
            // is set. The response timeout is read again before every request.
            for (i = 0; i < 6; i++)
            {

                if (CancelPending) { return; }
                if (ActualPt != null)
                {
                    ActualPt(zone, i + 1);
                }
                int responseTimeOut = ApplicationManager.ResponseTimeout;
                ElementGetter.Run(11 + i, zone, responseTimeOut);
            }

            i = 0;
            // Waits until six responses carry this zone as applicationId. On passes 0, 10, 20 and
            // so on up to 90 it re-requests the records still absent, and after 100 passes it
            // stops waiting and writes whatever has arrived.
            while (((outputs == null) || (outputs.FindAll(x => x.applicationId == zone).Count < 6)))
            {
                if (CancelPending) { return; }

                if (i % 10 == 0)
                {
                    fillEmptyFields(zone);
                }

                i++;
                if (i == 100)
                {
                    break;
                }
            }

            // Appends the zone's table even when fewer than six records arrived; rows for records
            // that never arrived are left out.
            using (StreamWriter sw = File.AppendText(ExtSettings.tableStringPath))
            {   
                sw.WriteLine(string.Format("\tZone {0}:", zone));
                sw.WriteLine(string.Format("{0,-25} {1,-25}", Resources.Resources.HolidayStart, Resources.Resources.ResumeToNormal));


                AddLine(zone, 11, sw);
                AddLine(zone, 12, sw);
                AddLine(zone, 13, sw);
                AddLine(zone, 14, sw);
                AddLine(zone, 15, sw);
                AddLine(zone, 16, sw);
            }
        }

        /// <summary>
        /// Looks up the response for this record id and zone and writes nothing if there is none.
        /// Otherwise it writes a start column and a resume column, each 25 characters wide, showing
        /// dates in the current culture's short format or "[-]" when a date is missing.
        /// </summary>
        private void AddLine(int zone, int rid, StreamWriter w)
        {
            DateResponseModel datatoPrint = outputs?.Find(x => x.RecordID == rid && x.applicationId == zone);
            if (datatoPrint != null)
            {
                if (datatoPrint.isCorrupted)
                {
                    w.WriteLine(string.Format("[empty response]"));
                }
                string startString;

                if (datatoPrint.startDate != null)
                {
                    startString = ((DateTime)datatoPrint.startDate).ToShortDateString();
                }
                else
                {
                    startString = "[-]";
                }

                string endString;
                if (datatoPrint.resumeDate != null)
                {
                    endString = ((DateTime)datatoPrint.resumeDate).ToShortDateString();
                }
                else
                {
                    endString = "[-]";
                }
                w.WriteLine(string.Format("{0,-25} {1,-25}", startString, endString));

            }
        }

        /// <summary>
        /// Re-requests each of record ids 11 to 16 that has no response for this zone yet. It uses
        /// its own timeout of 300, or 3000 when a modem is connected, instead of
        /// ApplicationManager.ResponseTimeout.
        /// </summary>
        private void fillEmptyFields(int zone)
        {
            // create list of rid that need to be grabbed again
            List<int> missings = new List<int>();
            missings.Add(11);
            missings.Add(12);
            missings.Add(13);
            missings.Add(14);
            missings.Add(15);
            missings.Add(16);

            int resptimeout = 300;
            if (ApplicationManager.Instance.IsModemConnected)
            {
                resptimeout = 3000;
            }
            
            foreach (int rid in missings)
            {
                if (outputs == null || !outputs.Exists(x => x.applicationId == zone && x.RecordID == rid))
                {
                    ElementGetter.Run(rid, zone, resptimeout);
                }

            }
        }


        /// <summary>
        /// initialize the element getter with the given parameters and fills the output variable
        /// by listening to the prepared output event of device
        /// </summary>
        /// <param name="downloadAll"></param>
        public void Grab(bool downloadAll = false)
        {
            // ECM350 and RCM311 devices are skipped before anything is written to the table file.
            if (ApplicationManager.Instance.DeviceType == SOLDERIA.Enums.DevicesEnum.ECM350 || ApplicationManager.Instance.DeviceType == SOLDERIA.Enums.DevicesEnum.RCM311)
            {
                return;
            }
            
            using (StreamWriter sw = File.AppendText(ExtSettings.tableStringPath))
            {
                sw.WriteLine();
                sw.WriteLine(Resources.Resources.Holidayprogram + ":");
            }

            // Removing the handler before adding it keeps exactly one subscription, even when Grab
            // runs more than once on this instance.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

            int i = 1;

            // With a modem, the queue timeout timer is set to 1500 and the device queue is
            // cleared. Otherwise the interval is capped at 200 and lower values are left alone.
            // TimeoutInterval restores it after all zones are read.
            if (ApplicationManager.Instance.IsModemConnected)
            {
                Timers.QueueTimeoutTimer.Interval = 1500;
                ApplicationManager.Instance.Device.man.ClearQueue(false);
            }
            else
            {
                if (Timers.QueueTimeoutTimer.Interval > 200)
                {
                    Timers.QueueTimeoutTimer.Interval = 200;
                }
            }
            // Zone 1 is always read, then zones 2 up to NumberHeatingCircuits, so a count of 0 or
            // 1 still reads zone 1 only.
            GrabCurrentZone(1);

            while (i < ApplicationManager.Instance.NumberHeatingCircuits)
            {
                i++;
                GrabCurrentZone(i);
            }

            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;


        }

        #region IDisposable

        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing. The handler is detached and
        /// outputs cleared only on the disposing path.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                    outputs = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

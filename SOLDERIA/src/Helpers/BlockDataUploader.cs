/*
 * Sends the editable EEPROM parameter values from a list of device nodes to the connected device
 * one at a time, waiting after each write for a matching reply. The constructor subscribes to the
 * device's PrepairedDataEvent. Upload walks the nodes, converts each value according to its kind
 * and calls SetDataPoint. It then blocks on a ManualResetEventSlim, which the event handler sets
 * when a SET or DOMAIN_STR reply for the current data point arrives. Rejected writes are collected
 * in SummaryBuilder, and Done unsubscribes the handler.
 */
namespace SOLDERIA.Helpers
{
    using SOLDERIA.BlockComm;
    using SOLDERIA.Communication;
    using SOLDERIA.Converters;
    using SOLDERIA.DevCommands;
    using SOLDERIA.Enums;
    using SOLDERIA.Resources;
    using SOLDERIA.ViewModels;
    using SOLDERIA.Models;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Threading;

    public sealed class BlockDataUploader
    {
        private List<DeviceNode> nodes;
        private int max;
        /// <summary>
        /// Counts every node visited, including skipped ones, and is reported through
        /// GetStatusEvent against max.
        /// </summary>
        private int processed;
        /// <summary>
        /// Reset before each write and set by the event handler, so Wait ends only on the reply to
        /// that write or on timeout.
        /// </summary>
        private ManualResetEventSlim mres;
        /// <summary>
        /// The data point the handler listens for; replies for any other id are ignored.
        /// </summary>
        private int actualDataPointId;
        private DeviceNode actualNode;
        private bool cancelRequested;

        public BlockDataUploader(List<DeviceNode> nodes)
        {
            this.nodes = nodes;
            this.max = nodes.Count;
            // Subscribed here and removed only in Done, so Done must be called to detach this
            // instance from the device.
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            this.mres = new ManualResetEventSlim(false);
        }

        public delegate void GetStatusHandler(int which, int HowMuch);

        public event GetStatusHandler GetStatusEvent;

        /// <summary>
        /// Holds one line per parameter that the device answered with a negative acknowledgement.
        /// </summary>
        public StringBuilder SummaryBuilder { get; private set; } = new StringBuilder();

        public void CancelUpload()
        {
            // Checked only in the list, dictionary and string-record branches just before a write;
            // when set, the loop is left and the remaining nodes are not sent, while the timer
            // interval is still restored afterwards.
            cancelRequested = true;
        }

        internal void Upload()
        {
            cancelRequested = false;
            // During the upload the queue timeout is 5000 ms over a modem and 500 ms otherwise; it
            // is restored to TimeoutInterval after the loop.
            if (ApplicationManager.Instance.IsModemConnected)
            {
                Timers.QueueTimeoutTimer.Interval = 5000;
            }
            else
            {
                Timers.QueueTimeoutTimer.Interval = 500;
            }
            CommunicationManager.SendNext(false);
            foreach (var item in nodes)
            {
                processed++;
                GetStatusEvent?.Invoke(processed, max);
                if (item.NeedForStandartApp(ApplicationManager.Instance.DeviceName))
                {
                    if (item.OId != "NULL" && item.ParamValue != null)
                    {
                        int dataPointId = 0;

                        int.TryParse(item.OId, out dataPointId);
                        if (item.ValueLocation == ValuesLocationEnum.EEPROM && !item.IsReadOnlyForStandardApp)
                        {
                            try
                            {
                                // int.Parse throws on a non-numeric OId, and the empty catch below
                                // then skips the node without waiting.
                                actualDataPointId = int.Parse(item.OId);
                                actualNode = item;
                                mres.Reset();
                                if (ProjectControlModel.IsEnumFloat(item))
                                {
                                    // Only the text before the first colon is used. Its first
                                    // character becomes the integer part and the rest the
                                    // decimals, so "25" becomes 2.5. The current culture's
                                    // separator matches what float.TryParse expects, and a failed
                                    // parse sends 0.
                                    string valueText = item.ParamValue.ToString().Split(':')[0];

                                    string integerPart = valueText[0].ToString() ?? "";
                                    string remainderDecimals = valueText.Remove(0, 1);

                                    string decimalText = integerPart + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + remainderDecimals;

                                    float val = 0;
                                    float.TryParse(decimalText, out val);

                                    // A positive ApplicationId selects the overload that targets
                                    // that application.
                                    if (item.ApplicationId > 0)
                                    ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(item.OId), val, item.ApplicationId);
                                    else
                                        ApplicationManager.Instance.Device.SetDataPoint(Convert.ToInt32(item.OId), val);
                                }
                                else if (HasRecord(item))
                                {
                                    // The list and dictionary branches are independent; if a node
                                    // has both, both writes are sent.
                                    if (item.NodeCollection.NodeCollection != null)
                                    {
                                        if (item.ParamType == SOLDERIA.Enums.ParamTypeEnum.T_STRING)
                                        {
                                            if (cancelRequested)
                                            {
                                                break;
                                            }

                                            ApplicationManager.Instance.Device.SetDataPoint(dataPointId, item.ParamValue.ToString(), item.ApplicationId);
                                        }
                                        else
                                        {
                                            // The value before the colon is an index into the
                                            // list; an out-of-range index sends nothing but still
                                            // waits for the full timeout.
                                            int index = Convert.ToInt32(item.ParamValue.ToString().Split(':')[0]);
                                            if (index >= 0 && index < item.NodeCollection.NodeCollection.Count)
                                            {
                                                var val = item.NodeCollection.NodeCollection[index];
                                                if (cancelRequested)
                                                {
                                                    break;
                                                }

                                                ApplicationManager.Instance.Device.SetDataPoint(dataPointId, val, item.ApplicationId);
                                            }
                                        }
                                    }

                                    if (item.NodeCollection.NodeDictionary != null)
                                    {
                                        // For dictionaries the key itself is sent, not the
                                        // looked-up entry.
                                        int dictionaryKey = Convert.ToInt32(item.ParamValue.ToString().Split(':')[0]);
                                        {
                                            if (cancelRequested)
                                            {
                                                break;
                                            }

                                            ApplicationManager.Instance.Device.SetDataPoint(dataPointId, dictionaryKey, item.ApplicationId);
                                        }
                                    }
                                }
                                else if (item.ParamType == SOLDERIA.Enums.ParamTypeEnum.T_STRING)
                                {
                                    ApplicationManager.Instance.Device.SetDataPoint(dataPointId, item.ParamValue.ToString(), item.ApplicationId);
                                }
                                else
                                {
                                    try
                                    {
                                        double parsed = 0;
                                        // An unparsable value skips the node without waiting for a
                                        // reply.
                                        if (!DeviceNodeValueConverter.DoubleTryParse(item.ParamValue.ToString(), out parsed))
                                        {
                                            continue;
                                        }

                                        // The parsed value is written back to the node as a float
                                        // before sending.
                                        item.ParamValue = (float)parsed;
                                        if (PlatformHelper.IsNumeric(item.ParamValue))
                                        {
                                            ApplicationManager.Instance.Device.SetDataPoint(dataPointId, (float)parsed, item.ApplicationId);
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                // Blocks until the handler sees the reply for actualDataPointId or
                                // ResponseTimeout elapses; a timeout adds no summary entry.
                                mres.Wait(ApplicationManager.ResponseTimeout);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            ApplicationManager.Instance.PrepareForLoad = false;
            Timers.QueueTimeoutTimer.Interval = ApplicationManager.Instance.TimeoutInterval;
        }

        /// <summary>
        /// Returns true when the node has either a list or a dictionary of choices, which routes
        /// its value as an index or a key.
        /// </summary>
        private bool HasRecord(DeviceNode item)
        {
            if (item.NodeCollection == null) return false;

            if (item.NodeCollection.NodeCollection != null)
                return true;

            if (item.NodeCollection.NodeDictionary != null)
                return true;
            return false;
        }

        /// <summary>
        /// BlockParamUpload vége
        /// </summary>
        public void Done()
        {
            // The null checks let Done run even when the application manager or device is absent.
            if (ApplicationManager.Instance != null)
            {
                ApplicationManager.Instance.PrepareForLoad = false;
                if (ApplicationManager.Instance.Device != null)
                {
                    ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                }
            }
            nodes = null;
        }

        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            // Only the data point id is compared, not the application id.
            if (dataPointId == actualDataPointId)
            {
                // Matching is on the command type's name, so any type whose name contains SET or
                // DOMAIN_STR releases the wait.
                if (cType.ToString().Contains("SET") || cType.ToString().Contains("DOMAIN_STR"))
                {
                    // Only an acknowledgement carrying false counts as a rejection; any other
                    // matching reply just releases the wait.
                    if (isACKorNACK && data is bool && (bool)data == false)
                    {
                        if (actualNode != null)
                        {
                            SummaryBuilder.AppendLine($"{Resources.Parameter} '{actualNode.Name}' {Resources.CouldNotBeSet}");
                        }
                    }
                    mres.Set();
                }
            }
        }
    }
}

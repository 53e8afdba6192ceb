/*
 * Serializable base for device answers, holding the command type, datapoint id, payload, and
 * display and application tags.
 */
using SOLDERIA.Enums;

namespace SOLDERIA.Models
{
    [System.Serializable]
    public class ResponseModel
    {
        public CommandTypeEnum cType;
        public int dataPointId;
        public object data;

        public bool isDisplayed;
        public int applicationId;

        public override string ToString()
        {
            // data must be non-null, since data.GetType() is called on it.
            return "Command type " + cType + " datapoint ID: " + dataPointId + " type of data: " + data.GetType() + " preview data: " + data + " displayed: " + isDisplayed + " appID: " + applicationId;
        }
    }
}

using System;
using System.Collections.Generic;
using SOLDERIA.Enums;

namespace SOLDERIA.Models
{
    /// <summary>
    /// Model pro data trendu
    /// </summary>
    public class TimeSheetData
    {

        /// <summary>
        /// Series of one datapoint's trend values.
        /// </summary>
        string dataPointId;
        /// <summary>
        /// id datapointu
        /// </summary>
        public string DataPointId
        {
            get { return dataPointId;}
            set { dataPointId = value; }
        }

        int applicationId;
        /// <summary>
        /// typ appky 
        /// </summary>
        public int ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }

        DeviceNode node;
        /// <summary>
        /// node parametru 
        /// </summary>
        public DeviceNode Node
        {
            get { return node; }
            set { node= value; }
        }

        string name;
        /// <summary>
        /// jmeno parametru
        /// </summary>
        public string Name
        {
            get { return name;}
            set { name = value; }
        }

        /// <summary>
        /// vojrace souradnic cas, a hodnoa
        /// </summary>
        List<KeyValuePair<DateTime, double>> data;

        public List<KeyValuePair<DateTime, double>>Data
        {
            get { return data; }
            set { this.data = value; }
        }

    }

}

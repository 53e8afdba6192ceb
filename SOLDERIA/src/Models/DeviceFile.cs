/*
 * Holds a device file's name, description and path, together with the last modem, port, device
 * type, language and SV values recorded for it. The recorded values have internal setters, so only
 * code in the same assembly can change them. Language starts as an empty string rather than null.
 */
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Mappers;

namespace SOLDERIA.Models
{
    public class DeviceFile
    {
        private string name;
        private string description;
        private string filePath;

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }

        public string LastModemNumber { get; internal set; }
        public int LastModemType { get; internal set; }
        public string LastModemAPN { get; internal set; }
        public string LastModemIpAddress { get; internal set; }
        public string LastModemPort { get; internal set; }
        /// <summary>
        /// nazev portu bez tecek napr: COM1
        /// </summary>
        public string COMport { get; internal set; }
        public DevicesEnum DeviceType { get; internal set; }
        public string Language { get; internal set; } = string.Empty;
        public double SV { get; internal set; }
    }
}

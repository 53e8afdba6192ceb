/*
 * Maps a device name to its DevicesEnum value by exact, case-sensitive string comparison, checking
 * the names one after another.
 */
namespace SOLDERIA.Enums
{
    public static class DeviceEnumHelper
    {
        public static DevicesEnum GetDeviceType(string deviceName)
        {
            if (deviceName == "NONE") 
                return DevicesEnum.NONE;
            if (deviceName == "UNKNOWN") 
                return DevicesEnum.UNKNOWN;
            if (deviceName == "RDO3x3") 
                return DevicesEnum.RDO3x3;
            if (deviceName == "RDO244") 
                return DevicesEnum.RDO244;
            if (deviceName == "RDO3x4") 
                return DevicesEnum.RDO3x4;
            if (deviceName == "RDO344") 
                return DevicesEnum.RDO344;
            // Both spellings map to the same member, so "RCM3x1" yields RCM311.
            if (deviceName == "RCM3x1" || deviceName == "RCM311") 
                return DevicesEnum.RCM311;
            if (deviceName == "ECR4xx") 
                return DevicesEnum.ECR4xx;
            if (deviceName == "ECR4x2") 
                return DevicesEnum.ECR4x2;
            if (deviceName == "ECR3xx") 
                return DevicesEnum.ECR3xx;
            if (deviceName == "ECM350") 
                return DevicesEnum.ECM350;
            
            // Any unmatched name, including null or a different letter case, falls back to NONE;
            // only the literal "UNKNOWN" yields UNKNOWN.
            return DevicesEnum.NONE;
        }
    }
}

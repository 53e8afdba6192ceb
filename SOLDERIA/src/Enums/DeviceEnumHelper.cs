namespace SOLDERIA.Enums
{
    public static class DeviceEnumHelper
    {
        public static DevicesEnum GetDeviceType(string v)
        {
            // Matching is exact and case-sensitive; null or unlisted names fall through to NONE,
            // not UNKNOWN.
            if (v == "NONE") 
                return DevicesEnum.NONE;
            if (v == "UNKNOWN") 
                return DevicesEnum.UNKNOWN;
            if (v == "RDO3x3") 
                return DevicesEnum.RDO3x3;
            if (v == "RDO244") 
                return DevicesEnum.RDO244;
            if (v == "RDO3x4") 
                return DevicesEnum.RDO3x4;
            if (v == "RDO344") 
                return DevicesEnum.RDO344;
            // Both spellings map to RCM311.
            if (v == "RCM3x1" || v == "RCM311") 
                return DevicesEnum.RCM311;
            if (v == "ECR4xx") 
                return DevicesEnum.ECR4xx;
            if (v == "ECR4x2") 
                return DevicesEnum.ECR4x2;
            if (v == "ECR3xx") 
                return DevicesEnum.ECR3xx;
            if (v == "ECM350") 
                return DevicesEnum.ECM350;
            
            // Default for anything unrecognised, including null and empty input.
            return DevicesEnum.NONE;
        }
    }
}

namespace SOLDERIA.Converters
{
    /// <summary>
    /// Names the circuit an application id stands for: 1..9 heating circuits, 11..19 boilers,
    /// 21..29 DHW circuits, 91 the free time channel.
    /// </summary>
    public static class AppIdConverter
    {
        public static string Convert(int applicationId)
        {
            if (applicationId >= 1 && applicationId <= 9)
                return "HC" + applicationId;
            if (applicationId >= 11 && applicationId <= 19)
                return "Boiler " + (applicationId - 10);
            if (applicationId >= 21 && applicationId <= 29)
                return "DHW " + (applicationId - 20);
            if (applicationId == Commands.CommandManagerBase.FreeTimeAppId)
                return "Free time";

            return applicationId.ToString();
        }
    }
}

namespace SOLDERIA.Enums
{
    /// <summary>
    /// Serial speeds of the IP modem; each value is the baud rate itself.
    /// </summary>
    public enum IpModemBaudrate
    {
        BAUD_9600 = 9600,
        BAUD_115200 = 115200
    }
}

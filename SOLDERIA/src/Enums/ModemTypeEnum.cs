namespace SOLDERIA.Enums
{
    /// <summary>
    /// The two kinds of modem the program connects through.
    /// </summary>
    public enum ModemTypeEnum
    {
        DIALUP,
        IP
    }
}

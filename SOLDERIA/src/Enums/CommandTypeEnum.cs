namespace SOLDERIA.Enums
{
    /// <summary>
    /// The kind of a request, and how its reply is decoded. The values are stored as numbers in
    /// the Datapoints table and the names in device and project files.
    /// </summary>
    public enum CommandTypeEnum
    {
        NONE,
        DATAPOINT,
        DATAPOINT_SET,
        DOMAIN_STR,
        GET_TIME,
        SET_TIME,
        SET_HDAY,
        SET_DTIME,
        GET_HDAY,
        GET_HTIME,
        CMODEM,
        GET_CONTROLLER_TYPE,
        GET_SOFTWARE_VERSION,
        GET_BASIC_LANGUAGE,
        SET_BASIC_LANGUAGE,
        GET_BAUDRATE_BACNET,
        SET_BAUDRATE_BACNET,
        GET_ADDRESS_BACNET,
        SET_ADDRESS_BACNET,
        GET_EXTREAD_SUPPORT
    }
}

namespace SOLDERIA.Enums
{
    /// <summary>
    /// Data point attribute flags, named after their hexadecimal value; NONE is the same as H00.
    /// </summary>
    public enum DataPointAttributeEnum
    {
        NONE = 0x00,
        H00 = 0x00,
        H01 = 0x01,
        H02 = 0x02,
        H08 = 0x08,
        H0A = 0x0A,
        H80 = 0x80,
        H100 = 0x100,
        H100A = 0x100A,
        H180 = 0x180
    }
}

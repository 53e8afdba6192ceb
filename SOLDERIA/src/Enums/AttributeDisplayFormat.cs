namespace SOLDERIA.Enums
{
    /// <summary>
    /// Display formats of data points that get their own editor formatting; the values are the
    /// DisplayFormat numbers of the device data.
    /// </summary>
    public enum AttributeDisplayFormat
    {
        ONE_DIGIT_WITH_SIGN = 1,
        TWOS_DIGIT_WITH_SIGN = 4,
        FOUR_DIGITS_WITH_TWO_SIGNS = 10,
        NO_SIGN = 18,
        TIME = 19,
        HEX_KEYS = 22,
        JUST_DATE = 23,
        DATETIME = 24
    }
}

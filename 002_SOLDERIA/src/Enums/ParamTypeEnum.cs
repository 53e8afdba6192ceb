namespace SOLDERIA.Enums
{
    /// <summary>
    /// Type of a device tree node. UNKNOWN (the default) means the type is not set yet.
    /// </summary>
    public enum ParamTypeEnum
    {
        UNKNOWN,
        NOT_SUPPORTED,
        ROOT,
        FOLDER,
        Config,
        T_INT,
        T_FLOAT,
        T_STRING,
        T_LIST,
        TIMESTAMP
    }
}

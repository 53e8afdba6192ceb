namespace SOLDERIA.Enums
{
    /// <summary>
    /// Type of a device tree node. ROOT, the default, is a group: the editor calls it ROOT, the
    /// device files and the project view FOLDER.
    /// </summary>
    public enum ParamTypeEnum
    {
        ROOT,
        FOLDER = ROOT,
        UNKNOWN,
        NOT_SUPPORTED,
        Config,
        T_INT,
        T_FLOAT,
        T_STRING,
        T_LIST,
        TIMESTAMP
    }
}

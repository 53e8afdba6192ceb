namespace SOLDERIA.Enums
{
    /// <summary>
    /// Controller families. NONE (0) means no device; the names are stored in project files and
    /// give the device file names.
    /// </summary>
    public enum DevicesEnum
    {
        NONE = 0,
        UNKNOWN,
        RDO3x3,
        RDO244,
        RDO3x4,
        RDO344,
        RCM311,
        ECR4xx,
        ECR4x2,
        ECR3xx,
        ECM350
    }
}

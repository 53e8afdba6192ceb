namespace SOLDERIA.Enums
{
    /// <summary>
    /// Category of catalogue data points and selectors, by controller family. The values are the
    /// positions in the category lists and are stored as numbers in the database.
    /// </summary>
    public enum DeviceCategoryEnum
    {
        NONE,
        RDO,
        RCM,
        ECR,
        ECM
    }
}

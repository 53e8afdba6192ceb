namespace SOLDERIA.Enums
{
    /// <summary>
    /// Program languages, in the order of the language list; the names give the device
    /// translation file names.
    /// </summary>
    public enum EnumLanguages
    {
        ENGLISH,
        DEUTSH,
        FRANCAIS,
        ITALIANO
    }
}

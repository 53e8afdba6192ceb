namespace SOLDERIA.Enums
{
    /// <summary>
    /// User levels, with the values stored in User.IsAdmin.
    /// </summary>
    public enum UserLevelEnum
    {
        USER = 0,
        USER_READ_ONLY = 1,
        MANUFACTURER = 2,
        SPECIALIST = 3
    }
}

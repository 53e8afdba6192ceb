namespace SOLDERIA.Windows
{
    /// <summary>
    /// The service type of internet profile 0 as the AT^SISS? reply gives it.
    /// </summary>
    public enum SISSValue
    {
        Unchecked,
        None,
        Socket,
        Other,
        Error
    }
}

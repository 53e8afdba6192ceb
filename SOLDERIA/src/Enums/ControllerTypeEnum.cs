namespace SOLDERIA.Enums
{
    /// <summary>
    /// How the controller is reached; DIRECTLY_CONNECTED gives controller byte 50, RCM300 gives 51.
    /// </summary>
    public enum ControllerTypeEnum
    {
        DIRECTLY_CONNECTED = 0,
        RCM300 = 1
    }
}

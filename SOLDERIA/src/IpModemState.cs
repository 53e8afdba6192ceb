namespace SOLDERIA
{
    /// <summary>
    /// State of a modem reply as the gateway reads it. Unknown (0) is neither OK nor Correct, so a
    /// new ExtModemResponse never counts as an answer.
    /// </summary>
    public enum IpModemState
    {
        Unknown = 0,
        OK,
        Correct,
        Busy,
        ReadyToConnect,
        Connected,
        CmeErr,
        Err,
        ReconnectNeeded,
        ISSReply,
        InternalError,
        CanceledByUser,
        Timeout
    }
}

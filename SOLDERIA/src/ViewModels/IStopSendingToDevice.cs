namespace SOLDERIA.ViewModels
{
    /// <summary>
    /// Lets the reading loops ask whether they should stop sending requests to the device.
    /// </summary>
    public interface IStopSendingToDevice
    {
        bool StopSendingToDevice { get; }
    }
}

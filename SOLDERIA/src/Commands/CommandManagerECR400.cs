namespace SOLDERIA.Commands
{
    /// <summary>
    /// Builds the requests of the ECR400 device, which uses the base frames unchanged.
    /// </summary>
    public class CommandManagerECR400 : CommandManagerBase
    {
    }
}

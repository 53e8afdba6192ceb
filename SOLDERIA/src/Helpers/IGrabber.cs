namespace SOLDERIA.Helpers
{
    /// <summary>
    /// Collects data from the controller (or the project file) for a report.
    /// </summary>
    public interface IGrabber
    {
        void Grab(bool downloadAll = false);
    }
}

/*
 * Declares the handler delegates for progress and value-changed events.
 */
namespace SOLDERIA.Helpers
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    public delegate void ValChangedEventHandler(object sender, ValChangedEventArgs e);
}

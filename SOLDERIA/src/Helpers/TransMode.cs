namespace SOLDERIA.Helpers
{
    /// <summary>
    /// Which data point id translation is applied when a device tree is written to a file.
    /// </summary>
    public enum TransMode
    {
        NoTranslation,
        ForRDO,
        ForECR,
        ForECR4xx,
        ForRDOAndECR
    }
}

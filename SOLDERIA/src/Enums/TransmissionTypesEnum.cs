namespace SOLDERIA.Enums
{
    /// <summary>
    /// How the serial reader takes incoming data: as text or as binary frames.
    /// </summary>
    public enum TransmissionTypesEnum
    {
        Text,
        Hex
    }
}

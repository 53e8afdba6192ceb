namespace SOLDERIA.BlockComm
{
    /// <summary>
    /// Kind of circuit a clock program belongs to; the values are the application ids of the
    /// first circuit of each kind. CircuitA is the heating circuit under the RDO244 name.
    /// </summary>
    public enum ZoneType
    {
        HeatingCircuit = 1,
        CircuitA = 1,
        DHWCircuit = 21,
        FreeCircuit = 91
    }
}

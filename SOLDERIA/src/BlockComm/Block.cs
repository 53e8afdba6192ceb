namespace SOLDERIA.BlockComm
{
    /// <summary>
    /// Common base of the blocks that read and write a controller's clock, free time and holiday
    /// programs zone by zone.
    /// </summary>
    public abstract class Block
    {
    }
}

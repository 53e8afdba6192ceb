namespace SOLDERIA.Enums
{
    /// <summary>
    /// Memory of the controller that holds a value: 0 = RAM; 1 = ROM; 2 = EEPROM; 3 = ERAM.
    /// </summary>
    public enum ValuesLocationEnum
    {
        RAM = 0,
        ROM = 1,
        EEPROM = 2,
        ERAM = 3
    }
}

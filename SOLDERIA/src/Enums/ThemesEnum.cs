namespace SOLDERIA.Enums
{
    /// <summary>
    /// Program themes; NONE uses no theme dictionary.
    /// </summary>
    public enum ThemesEnum
    {
        NONE,
        BUREAUBLACK,
        BUREAUBLUE,
        EXPRESSIONLIGHT,
        EXRESSIONDARK,
        SHINYBLUE,
        SHINYRED,
        WHISTLERBLUE
    }
}

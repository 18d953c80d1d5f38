namespace RenriVo.Base
{
    /// <summary>
    /// Graphics quality the player picks, from the lightest (FAST) to the fullest (QUALITY). The
    /// setting is saved under its name.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public enum GameQualityType
    {
        FAST,
        STANDARD,
        QUALITY,
    }
}

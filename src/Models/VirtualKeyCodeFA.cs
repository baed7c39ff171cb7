namespace DRATEREX.MVVM.Models
{
    /// <summary>
    /// Windows virtual-key codes of the keys that the bot presses.
    /// </summary>
    public enum VirtualKeyCodeFA
    {
        ESCAPE = 0x1B,
        Y = 0x59,
        F4 = 0x73
    }
}

namespace Pma5110Keyfob
{
    /// <summary>
    /// The states a LedControl can show.
    /// </summary>
    public enum LedState
    {
        On,
        Off,
        Disabled
    }
}

namespace Pma5110Keyfob
{
    /// <summary>
    /// The shapes a LedControl can draw.
    /// </summary>
    public enum LedType
    {
        Round,
        Round3D,
        Square,
        Square3D
    }
}

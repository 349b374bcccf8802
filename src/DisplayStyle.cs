using System;

namespace Pma5110Keyfob
{
    /// <summary>
    /// The devices of the house that PictureControl shows switched on; the garage door flag
    /// closes the door.
    /// </summary>
    [Flags]
    public enum DisplayStyle
    {
        TableLamp = 0x01,
        FloorLamp = 0x02,
        CeilingLamp = 0x04,
        Aircondition = 0x08,
        Radiator = 0x10,
        CloseGarageDoor = 0x20
    }
}

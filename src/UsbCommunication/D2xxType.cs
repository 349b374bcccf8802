namespace Pma5110Keyfob.UsbCommunication
{
    /// <summary>
    /// The device type codes of the D2XX driver. The underlying type is that of
    /// FT_DEVICE_LIST_INFO_NODE.Type, so Enum.IsDefined can check a node's type directly.
    /// </summary>
    public enum D2xxType : uint
    {
        BM = 0,
        AM = 1,
        FT100AX = 2,
        Unknown = 3,
        FT2232C = 4,
        FT232R = 5,
        FT2232H = 6,
        FT4232H = 7,
        FT232H = 8
    }
}

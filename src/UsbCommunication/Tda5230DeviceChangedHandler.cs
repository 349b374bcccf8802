namespace Pma5110Keyfob.UsbCommunication
{
    /// <summary>
    /// Handles the connection and removal of a TDA5230 device.
    /// </summary>
    public delegate void Tda5230DeviceChangedHandler(object sender, Tda5230DeviceChangedEventArgs args);
}

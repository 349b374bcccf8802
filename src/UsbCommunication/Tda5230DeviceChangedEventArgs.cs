/*
 * Passes the Tda5230Device involved, when a receiver is attached to or removed from the USB bus,
 * to the handlers of the device-change event. The device is set once at construction and can then
 * only be read.
 */
namespace Pma5110Keyfob.UsbCommunication
{
    using System;

    /// <summary>
    /// Contains information about events that occur when a TDA5230 device is connected to or removed from the USB bus
    /// </summary>
    [Serializable]
    public class Tda5230DeviceChangedEventArgs : EventArgs
    {
        private Tda5230Device tda5230Device;
        
        /// <summary>
        /// Create a new set of event arguments
        /// </summary>
        /// <param name="tda5230Device">The TDA5230 device that is or was connected to the USB bus</param>
        public Tda5230DeviceChangedEventArgs(Tda5230Device tda5230Device)
        {
            // The argument is stored as given, and a null is not rejected.
            this.tda5230Device = tda5230Device; 
        }

        /// <summary>
        /// The TDA5230 device that is or was connected to the USB bus
        /// </summary>
        public Tda5230Device Tda5230Device
        {
            get { return tda5230Device; }
        }
    }
}

using System;

namespace Pma5110Keyfob.UsbCommunication
{
    /// <summary>
    /// Describes the driver properties of an FT2232 device.
    /// </summary>
    [Serializable]
    public class Ft2232Device
    {
        // actual driver properties
        private uint flags;
        /// <summary>
        /// Because the class is Serializable, these fields, together with flags, make up its
        /// serialized form. Renaming or retyping them breaks data that was already serialized.
        /// </summary>
        private D2xxType type;
        private int vendorId;
        private int productId;
        private uint locationIdPortA;
        private uint locationIdPortB;
        private string serialNumber;
        private string description;

        /// <summary>
        /// Only this assembly can create instances and fill them through the internal setters, so
        /// to other code the object is read-only.
        /// </summary>
        internal Ft2232Device()
        {
            // The type defaults to Unknown and the strings default to empty, so the string
            // properties are not null unless a setter is given null.
            this.type = D2xxType.Unknown;
            this.serialNumber = "";
            this.description = "";
        }

        /// <summary>
        /// Gets the flags of the device.
        /// </summary>
        /// <value>
        /// The flags of the device.
        /// </value>
        public long Flags
        {
            // The unsigned field is widened to long, so every uint value, including those above
            // Int32.MaxValue, comes out positive.
            get
            {
                return this.flags;
            }
        }

        internal void SetFlags(uint value)
        {
            this.flags = value;
        }
        
        /// <summary>
        /// Gets the Type which identifies the device in respect to 
        /// platform application developers.
        /// </summary>
        /// <value>
        /// The USB device type.
        /// </value>
        public D2xxType Type
        {
            get
            {
                return this.type;
            }
        }

        internal void SetType(D2xxType value)
        {
            this.type = value;
        }
        
        /// <summary>
        /// Gets the vendor ID for the USB device driver.
        /// </summary>
        /// <value>
        /// The vendor ID for the USB device driver.
        /// </value>
        public int VendorId
        {
            get
            {
                return this.vendorId;
            }
        }

        internal void SetVendorId(int value)
        {
            this.vendorId = value;
        }

        /// <summary>
        /// Gets the product ID for the USB device driver,
        /// </summary>
        /// <value>
        /// The product ID for the USB device driver.
        /// </value>
        public int ProductId
        {
            get
            {
                return this.productId;
            }
        }

        internal void SetProductId(int value)
        {
            this.productId = value;
        }

        /// <summary>
        /// Gets the Serial number for the FT2232 device.
        /// </summary>
        /// <value>
        /// The serial number of the FT2232 device.
        /// </value>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
        }

        internal void SetSerialNumber(string value)
        {
            this.serialNumber = value;
        }

        /// <summary>
        /// Gets the description for the FT2232 device.
        /// </summary>
        /// <value>
        /// The description for the FT2232 device.
        /// </value>
        public string Description
        {
            get
            {
                return this.description;
            }
        }

        internal void SetDescription(string value)
        {
            this.description = value;
        }
        
        /// <summary>
        /// The Location ID for 1st channel of the device.
        /// </summary>
        /// <value>
        /// The Location ID for 1st channel of the device.
        /// </value>
        public long LocationIdPortA
        {
            // This is widened the same way as Flags, so 0xFFFFFFFF reads as 4294967295, not -1.
            get
            {
                return this.locationIdPortA;
            }
        }

        internal void SetLocationIdPortA(uint value)
        {
            this.locationIdPortA = value;
        }

        /// <summary>
        /// The Location ID for 2nd channel of the device.
        /// </summary>
        /// <value>
        /// The Location ID for 2nd channel of the device.
        /// </value>
        public long LocationIdPortB
        {
            get
            {
                return this.locationIdPortB;
            }
        }

        internal void SetLocationIdPortB(uint value)
        {
            locationIdPortB = value;
        }
    }
}

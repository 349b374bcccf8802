/*
 * Holds one register address and a value; Tda5230Device.WriteRegisters takes a list of these and
 * sends only the low byte of each field.
 */
namespace Pma5110Keyfob.UsbCommunication
{
    public struct RegisterItem
    {
        private int address;
        private int value;

        public RegisterItem(int address, int value)
        {
            this.address = address;
            this.value = value;
        }

        public int Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        public int Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}

/*
 * Passes a byte array to event handlers: the constructor keeps the caller's array reference, and
 * EncryptedData returns that same array uncopied, null included.
 */
using System;

namespace Pma5110Keyfob.UsbCommunication
{
    public class KeyInsertedEventArgs : EventArgs
    {
        private byte[] encryptedData;


        public KeyInsertedEventArgs(byte[] encryptedData)
        {
            this.encryptedData = encryptedData;
        }


        public byte[] EncryptedData
        {
            get
            {
                return encryptedData;
            }
        }
    }
}

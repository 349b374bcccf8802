/*
 * Carries one interrupt notification from Tda5230Device: the interrupt status, a size count and
 * the FIFO bytes, with the array kept by reference.
 */
using System;

namespace Pma5110Keyfob.UsbCommunication
{
    public class TdaInterruptEventArgs : EventArgs
    {
        private int interruptStatusRegister;
        /// <summary>
        /// Either the sum of four ReadFifo status values or the data-size byte of a 0xD5 frame,
        /// depending on the board.
        /// </summary>
        private int validBits;
        private byte[] fifoData;

        public TdaInterruptEventArgs(int interruptStatusRegister, int validBits, byte[] fifoData)
        {
            this.interruptStatusRegister = interruptStatusRegister;
            this.validBits = validBits;
            this.fifoData = fifoData;
        }

        public int InterruptStatusRegister
        {
            get { return this.interruptStatusRegister; }
        }

        public int ValidBits
        {
            get { return this.validBits; }
        }

        public byte[] FifoData
        {
            get { return this.fifoData; }
        }
    }
}

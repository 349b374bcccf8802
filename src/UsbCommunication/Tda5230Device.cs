/*
 * Drives the device behind both channels of an Ft2232Device, in one of two modes chosen from the
 * adapter description. With isUwLinkBoard set, each command is a short frame written to port B. A
 * background thread reads port B, HandleCommand splits the stream into reply frames, and replies
 * reach the waiting command through the response slot and its event. Otherwise, commands are byte
 * sequences written to port A and answered there directly, while bytes arriving on port B only
 * prompt the thread to read interrupt status and FIFO. Open must succeed first, and register and
 * reset commands lock SyncRoot.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Pma5110Keyfob.UsbCommunication
{
    public class Tda5230Device : IDisposable
    {
        /// <summary>
        /// Raised through BeginInvoke, so handlers run on thread-pool threads, not on the interrupt
        /// thread or the caller's thread.
        /// </summary>
        public event EventHandler<TdaInterruptEventArgs> TdaInterruptReceived;
        /// <summary>
        /// KeyInserted and KeyRemoved come only from 0xD7 and 0xD8 frames, which are parsed on the
        /// isUwLinkBoard path.
        /// </summary>
        public event EventHandler<KeyInsertedEventArgs> KeyInserted;
        public event EventHandler<EventArgs> KeyRemoved;

        private Ft2232Device ft2232Device;
        /// <summary>
        /// IntPtr.Zero marks a closed port; IsPortAOpen and IsPortBOpen test only this.
        /// </summary>
        private IntPtr handlePortA;
        private IntPtr handlePortB;
        /// <summary>
        /// Holds the last value written through the DataRate setter. It starts at 0 and is never
        /// read back from hardware.
        /// </summary>
        private int dataRate;
        private bool isOpen;
        private bool disposed;
        private Thread interruptThread;
        private AutoResetEvent dataAvailableEvent;
        /// <summary>
        /// Volatile because Close clears it on one thread while the interrupt thread's loop reads
        /// it.
        /// </summary>
        private volatile bool isRunning;
        private bool isUwLinkBoard;
        /// <summary>
        /// Returned by SyncRoot. Every register and reset command takes this lock, and so do the
        /// interrupt thread's register reads. Monitor locks are reentrant, so WriteRegisters can
        /// call WriteRegister, and the thread can call ReadRegister while holding it.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// Single reply slot shared by all commands. Each command resets this event before it
        /// writes, so a late reply to an earlier command that gave up is not taken for its own.
        /// HandleCommand fills response and then sets the event. The waiting command checks the
        /// reply type, so a reply to a different command is rejected.
        /// </summary>
        private AutoResetEvent responseAvailable = new AutoResetEvent(false);
        private CommandResponse response;

        internal Tda5230Device(Ft2232Device ft2232Device)
        {
            this.ft2232Device = ft2232Device;
            this.handlePortA = IntPtr.Zero;
            this.handlePortB = IntPtr.Zero;
            
            // This is the description CreateDevice already trimmed of its last two characters. Any
            // text other than the first case takes the port-A path.
            switch (ft2232Device.Description)
            {
                case "DAS JTAG over USB Uwlink":
                    this.isUwLinkBoard = true;
                    break;

                case "TDA5230 USB Module":
                    this.isUwLinkBoard = false;
                    break;

                default:
                    this.isUwLinkBoard = false;
                    break;
            }

        }

        public long Flags
        {
            get { return this.ft2232Device.Flags; }
        }

        public D2xxType BoardType
        {
            get { return this.ft2232Device.Type; }
        }

        public int VendorId
        {
            get { return this.ft2232Device.VendorId; }
        }

        public int ProductId
        {
            get { return this.ft2232Device.ProductId; }
        }

        public string SerialNumber
        {
            get { return this.ft2232Device.SerialNumber; }
        }

        public string Description
        {
            get { return this.ft2232Device.Description; }
        }

        public long LocationIdPortA
        {
            get { return this.ft2232Device.LocationIdPortA; }
        }

        public long LocationIdPortB
        {
            get { return this.ft2232Device.LocationIdPortB; }
        }

        public IntPtr HandlePortA
        {
            get { return this.handlePortA; }
        }

        public IntPtr HandlePortB
        {
            get { return this.handlePortB; }
        }

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        public void Open()
        {
            if (this.isOpen == false)
            {
                this.OpenPortA();
                this.OpenPortB();

                FTD2XXNative.FT_STATUS status;

                // Both boards put port A into MPSSE mode. On this board, port B is then set up as
                // a 19200-baud link with 8 data bits, 2 stop bits, no parity and no flow control.
                if (this.isUwLinkBoard)
                {
                    status = FTD2XXNative.FT_ResetDevice(handlePortA);
                    CheckStatus("FT_ResetDevice", status);

                    status = FTD2XXNative.FT_Purge(this.handlePortA, FTD2XXNative.FT_PurgeFlags.All);
                    CheckStatus("FT_Purge", status);

                    status = FTD2XXNative.FT_SetBitMode(handlePortA, 0xff, FTD2XXNative.BitModes.ResetBitMode);
                    CheckStatus("FT_SetBitMode", status);

                    status = FTD2XXNative.FT_SetBitMode(handlePortA, 0xFF, FTD2XXNative.BitModes.MPSSE);
                    CheckStatus("FT_SetBitMode", status);

                    status = FTD2XXNative.FT_ResetDevice(handlePortA);
                    CheckStatus("FT_ResetDevice", status);

                    status = FTD2XXNative.FT_Purge(this.handlePortA, FTD2XXNative.FT_PurgeFlags.All);
                    CheckStatus("FT_Purge", status);

                    Write(this.handlePortA, new byte[] { 0x82, 0x02, 0x02 });
                    
                    status = FTD2XXNative.FT_ResetDevice(handlePortB);
                    CheckStatus("FT_ResetDevice", status);

                    status = FTD2XXNative.FT_Purge(this.handlePortB, FTD2XXNative.FT_PurgeFlags.All);
                    CheckStatus("FT_Purge", status);

                    status = FTD2XXNative.FT_SetBaudRate(this.handlePortB, 19200);
                    CheckStatus("FT_SetBaudRate", status);

                    status = FTD2XXNative.FT_SetDataCharacteristics(this.handlePortB, FTD2XXNative.WordLength.FT_BITS_8, FTD2XXNative.StopBits.FT_STOP_BITS_2, FTD2XXNative.Parity.FT_PARITY_NONE);
                    CheckStatus("FT_SetDataCharacteristics", status);

                    status = FTD2XXNative.FT_SetFlowControl(this.handlePortB, FTD2XXNative.FlowControl.FT_FLOW_NONE, 0, 0);
                    CheckStatus("FT_SetFlowControl", status);

                    // A 2 ms latency timer makes the driver pass short reply frames on promptly
                    // instead of holding them back for more data.
                    status = FTD2XXNative.FT_SetLatencyTimer(this.handlePortB, 2);
                    CheckStatus("FT_SetLatencyTimer", status);

                    status = FTD2XXNative.FT_SetTimeouts(this.handlePortB, 500, 500);
                    CheckStatus("FT_SetTimeouts", status);
                }
                else
                {
                    //FTDI Module

                    //
                    // Port A
                    //
                    status = FTD2XXNative.FT_ResetDevice(handlePortA);
                    CheckStatus("FT_ResetDevice", status);

                    status = FTD2XXNative.FT_Purge(this.handlePortA, FTD2XXNative.FT_PurgeFlags.All);
                    CheckStatus("FT_Purge", status);

                    status = FTD2XXNative.FT_SetBitMode(handlePortA, 0xFF, FTD2XXNative.BitModes.ResetBitMode);
                    CheckStatus("FT_SetBitMode", status);

                    status = FTD2XXNative.FT_SetBitMode(handlePortA, 0xFF, FTD2XXNative.BitModes.MPSSE);
                    CheckStatus("FT_SetBitMode", status);
                     
                    // Port A reads and writes time out after 1000 ms, which bounds how long Read
                    // waits for a reply on this board.
                    status = FTD2XXNative.FT_SetTimeouts(this.handlePortA, 1000, 1000);
                    CheckStatus("FT_SetTimeouts", status);

                    //
                    // Port B
                    //
                    status = FTD2XXNative.FT_ResetDevice(handlePortB);
                    CheckStatus("FT_ResetDevice", status);

                    status = FTD2XXNative.FT_Purge(this.handlePortB, FTD2XXNative.FT_PurgeFlags.All);
                    CheckStatus("FT_Purge", status);

                    // Port B gets only timeouts here, because its incoming data is never parsed on
                    // this board.
                    status = FTD2XXNative.FT_SetTimeouts(this.handlePortB, 500, 500);
                    CheckStatus("FT_SetTimeouts", status);
                }
                
                // The driver signals this event whenever port B receives characters, and the
                // interrupt thread waits on it, so the event must exist before the thread starts.
                this.dataAvailableEvent = new AutoResetEvent(false);

                status = FTD2XXNative.FT_SetEventNotification(this.handlePortB,
                    FTD2XXNative.FT_EventFlags.FT_EVENT_RXCHAR, this.dataAvailableEvent.SafeWaitHandle);

                CheckStatus("FT_SetEventNotification", status);

                // isRunning is set before Start so the loop does not exit at once. As a background
                // thread, it does not keep the process alive.
                this.isRunning = true;
                this.interruptThread = new Thread(this.InterruptThreadProc);
                this.interruptThread.IsBackground = true;
                this.interruptThread.Name = "TDA5230 Interrupt Thread";
                this.interruptThread.Start();
                // isOpen is set last, so a second Open after a failure runs the whole sequence
                // again; OpenPortA and OpenPortB skip ports that are already open.
                this.isOpen = true;
            }
        }

        public void Close()
        {
            try
            {
                if (isOpen)
                {
                    // The thread is woken and joined before the ports close, so it never reads a
                    // closed port and never runs beside the thread of a later Open. Exceptions
                    // here are discarded, so Close does not throw.
                    this.isRunning = false;
                    this.dataAvailableEvent.Set();
                    this.interruptThread.Join();
                    this.interruptThread = null;
                    this.ClosePortA();
                    this.ClosePortB();
                    // The event is closed only after Join, so the thread never waits on a closed
                    // handle.
                    this.dataAvailableEvent.Close();
                    this.isOpen = false;
                }
            }
            catch
            {
            }
        }

        public bool IsOpen
        {
            get { return this.isOpen; }
        }

        protected void OpenPortA()
        {
            if (this.IsPortAOpen == false)
            {
                FTD2XXNative.FT_STATUS status;
                IntPtr handle;
                // Adapters without a serial number all answer to "A" and "B", so they are opened
                // by location.
                if (this.SerialNumber.Length == 0)
                {
                    status = FTD2XXNative.FT_OpenEx(new IntPtr(this.LocationIdPortA), FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_LOCATION, out handle);
                }
                else
                {
                    // The enumerator stored the serial without its channel letter, so the letter
                    // is added back to reach this channel.
                    status = FTD2XXNative.FT_OpenEx(this.SerialNumber + "A", FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER, out handle);
                }
                if (status != FTD2XXNative.FT_STATUS.FT_OK)
                {
                    string message = string.Format("Unable to open port A; return code: {0}.", status);
                    throw new ApplicationException(message);
                }

                this.handlePortA = handle;

            }
        }

        protected void ClosePortA()
        {
            if (this.IsPortAOpen)
            {
                FTD2XXNative.FT_Close(this.handlePortA);
                // Zeroing the handle makes a repeated close, such as Close followed by Dispose, do
                // nothing.
                this.handlePortA = IntPtr.Zero;
            }
        }

        public bool IsPortAOpen
        {
            get { return this.handlePortA != IntPtr.Zero; }
        }

        protected void OpenPortB()
        {
            if (this.IsPortBOpen == false)
            {
                FTD2XXNative.FT_STATUS status;
                IntPtr handle;
                // Follows the same rule as port A; the location ID here is the one the enumerator
                // derived for channel B.
                if (this.SerialNumber.Length == 0)
                {
                    status = FTD2XXNative.FT_OpenEx(new IntPtr(this.LocationIdPortB), FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_LOCATION, out handle);
                }
                else
                {
                    status = FTD2XXNative.FT_OpenEx(this.SerialNumber + "B", FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER, out handle);
                }
                if (status != FTD2XXNative.FT_STATUS.FT_OK)
                {
                    string message = string.Format("Unable to open port B; return code: {0}.", status);
                    throw new ApplicationException(message);
                }

                this.handlePortB = handle;
            }
        }

        protected void ClosePortB()
        {
            if (this.IsPortBOpen)
            {
                FTD2XXNative.FT_Close(this.handlePortB);
                this.handlePortB = IntPtr.Zero;
            }
        }

        public bool IsPortBOpen
        {
            get { return this.handlePortB != IntPtr.Zero; }
        }

        #region IDisposable Members

        /// <summary>
        /// This is an explicit implementation, so callers reach Dispose only through an IDisposable
        /// reference or a using statement. Finalization is suppressed because the ports are already
        /// closed.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Close stops the interrupt thread; the ports are closed here as well, since a failed
            // Open can leave them open while the device is not.
            this.Close();
            this.ClosePortA();
            this.ClosePortB();
            // After this, every command that checks its port throws ObjectDisposedException.
            this.disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, and performs the same close.
        /// </summary>
        ~Tda5230Device()
        {
            this.Dispose(false);
        }

        private void CheckPortAOpen()
        {
            // Disposal is checked first, so a disposed object reports ObjectDisposedException even
            // though its port handles are also zero.
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (!this.IsPortAOpen)
            {
                throw new InvalidOperationException("Open port A first.");
            }
        }

        private void CheckPortBOpen()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (!this.IsPortBOpen)
            {
                throw new InvalidOperationException("Open port B first.");
            }
        }
        #endregion

        public int DataRate
        {
            get { return this.dataRate; }
            set
            {
                CheckPortAOpen();

                // Only changes are sent, and the cached value is updated only after Write
                // succeeds, so a failed write leaves DataRate unchanged.
                if (value != this.dataRate)
                {
                    // The value is divided by 1000 and doubled, 12 is divided by that, and 1 is
                    // subtracted: 1000 gives 5, and 250 gives 23, sent as 23 then 0 because the
                    // low byte goes first.
                    int divisor = (int)((12 / (value / 1000.0 * 2)) - 1);
                    byte[] buffer = new byte[3];
                    buffer[0] = 0x86;
                    buffer[1] = (byte)(divisor & 0xFF);
                    buffer[2] = (byte)((divisor >> 8) & 0xFF);
                    Write(this.handlePortA, buffer);
                    this.dataRate = value;
                }
            }
        }
        public void ResetTda5230()
        {
            lock (this.SyncRoot)
            {
                if (this.isUwLinkBoard)
                {
                    CheckPortBOpen();
                    this.responseAvailable.Reset();
                    Write(this.handlePortB, new byte[] { 0xD3 });

                    // The wait holds SyncRoot, but this does not stall the reply, because
                    // HandleCommand runs on the interrupt thread without taking the lock.
                    if (!this.responseAvailable.WaitOne(2000, false))
                    {
                        throw new Exception("Reset failed.");
                    }

                    if (this.response.Type != CommandType.Reset || !this.response.Succeeded)
                    {
                        throw new Exception("Reset failed.");
                    }
                }
                else
                {
                    // This board sends no reply for reset, so the two writes go out without
                    // waiting for confirmation.
                    byte[] commands = new byte[3];
                    CheckPortAOpen();
                    commands[0] = 0x80;
                    commands[1] = 0x00;
                    commands[2] = 0x1B;
                    Write(this.handlePortA, commands);
                    // Holds the first state for at least 50 ms before the second write.
                    Thread.Sleep(50);
                    commands[0] = 0x80;
                    commands[1] = 0x10;
                    commands[2] = 0x1B;
                    Write(this.handlePortA, commands);
                }
            }
        }

        public void WriteRegister(int address, int value)
        {
            lock (this.SyncRoot)
            {
                if (this.isUwLinkBoard)
                {
                    CheckPortBOpen();
                    this.responseAvailable.Reset();
                    // The frame is 0xD2, address, value, with both ints cut to their low byte.
                    Write(this.handlePortB, new byte[] { 0xD2, (byte)address, (byte)value });

                    if (!this.responseAvailable.WaitOne(2000, false))
                    {
                        throw new Exception("Write Register failed.");
                    }

                    if (this.response.Type != CommandType.WriteRegister || !this.response.Succeeded)
                    {
                        throw new Exception("Write Register failed.");
                    }
                }
                else
                {
                    byte[] commands;
                    CheckPortAOpen();

                    // This is a fixed sequence in which only indexes 13 and 14 vary. They receive
                    // the address and the value, each cut to its low byte, so address 0x123 is
                    // sent as 0x23.
                    commands = new byte[] { 0x80, 0x1F, 0x1B, 0x80, 0x17, 0x1B, 0x80, 0x16, 0x0B, 0x11, 0x02, 0x00, 0x02, 0x00, 0x00, 0x80, 0x11, 0x1B, 0x80, 0x19, 0x1B, 0x80, 0x1F, 0x1B };

                    commands[13] = (byte)address;
                    commands[14] = (byte)value;
                    Write(this.handlePortA, commands);
                }
            }
        }

        public void WriteRegisters(IList<RegisterItem> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            lock (this.SyncRoot)
            {
                if (this.isUwLinkBoard)
                {
                    CheckPortBOpen();

                    // The frame is 0xD6, the entry count, then one address byte and one value byte
                    // per entry, so three entries make 8 bytes. The count is a single byte, so 256
                    // entries send 0 as the count. An empty list still sends two bytes and waits
                    // for the reply.
                    byte[] commands = new byte[2 + values.Count * 2];
                    commands[0] = 0xD6;
                    commands[1] = (byte)values.Count;

                    int index = 0;

                    foreach (RegisterItem value in values)
                    {
                        commands[2+ index * 2] = (byte)value.Address;
                        commands[3 + index * 2] = (byte)value.Value;
                        index += 1;
                    }

                    this.responseAvailable.Reset();
                    Write(this.handlePortB, commands);

                    if (!this.responseAvailable.WaitOne(2000, false))
                    {
                        throw new Exception("Write Register failed.");
                    }

                    if (this.response.Type != CommandType.WriteMultipleRegisters || !this.response.Succeeded)
                    {
                        throw new Exception("Write Register failed.");
                    }
                }
                else
                {
                    // Sends one WriteRegister per entry in list order. If one throws, the earlier
                    // writes stay applied; an empty list writes nothing.
                    foreach (RegisterItem value in values)
                    {
                        this.WriteRegister(value.Address, value.Value);
                    }
                }
            }
        }

        public int ReadRegister(int address)
        {
            lock (this.SyncRoot)
            {
                if (this.isUwLinkBoard)
                {
                    CheckPortBOpen();
                    this.responseAvailable.Reset();
                    Write(this.handlePortB, new byte[] { 0xD1, (byte)address });

                    if (!this.responseAvailable.WaitOne(2000, false))
                    {
                        throw new Exception("Read Register failed.");
                    }

                    if (this.response.Type != CommandType.ReadRegister || !this.response.Succeeded)
                    {
                        throw new Exception("Read Register failed.");
                    }

                    // RegisterValue comes from the third byte of the 0xD1 reply, so the result
                    // lies between 0 and 255.
                    return this.response.RegisterValue;
                }
                else
                {
                    CheckPortAOpen();

                    // Only index 13 varies, receiving the low byte of the address. Read then needs
                    // exactly one reply byte and throws if fewer arrive before the port A timeout.
                    byte[] commands = new byte[] { 0x80, 0x1F, 0x1B, 0x80, 0x17, 0x1B, 0x80, 0x16, 0x0B, 0x11, 0x01, 0x00, 0x03, 0x00, 0x20, 0x00, 0x00, 0x80, 0x11, 0x1B, 0x80, 0x19, 0x1B, 0x80, 0x1F, 0x1B };

                    commands[13] = (byte)address;
                    Write(this.handlePortA, commands);
                    return this.Read(this.handlePortA, 1)[0];
                }
            }
        }

        public int ReadFifo(byte[] buffer, int offset)
        {
            lock (this.SyncRoot)
            {
                if (this.isUwLinkBoard)
                {
                    CheckPortBOpen();
                    this.responseAvailable.Reset();
                    Write(this.handlePortB, new byte[] { 0xD4 });

                    if (!this.responseAvailable.WaitOne(2000, false))
                    {
                        throw new Exception("Read Register failed.");
                    }

                    if (this.response.Type != CommandType.ReadFifo || !this.response.Succeeded)
                    {
                        throw new Exception("Read Register failed.");
                    }

                    // The caller's buffer must hold offset + 4 bytes. The return value is the
                    // reply's status byte, which follows the four data bytes.
                    Buffer.BlockCopy(this.response.FifoData, 0, buffer, offset, 4);
                    return this.response.FifoStatus;
                }
                else
                {
                    byte[] commands;
                    CheckPortAOpen();
                    commands = new byte[] { 0x80, 0x1F, 0x1B, 0x80, 0x17, 0x1B, 0x80, 0x16, 0x0B, 0x11, 0x00, 0x00, 0x04, 0x20, 0x04, 0x00, 0x80, 0x11, 0x1B, 0x80, 0x19, 0x1B, 0x80, 0x1F, 0x1B };
                    Write(this.handlePortA, commands);
                    // Five bytes come back: four FIFO bytes copied to buffer at offset, then the
                    // status byte that is returned.
                    byte[] reply = this.Read(this.handlePortA, 5);
                    Buffer.BlockCopy(reply, 0, buffer, offset, 4);
                    return reply[4];
                }
            }
        }

        /// <summary>
        /// Runs until Close clears isRunning and sets the event to wake it.
        /// </summary>
        private void InterruptThreadProc()
        {
            byte[] buffer = new byte[4096];
            byte[] pendingData = null;

            FTD2XXNative.FT_STATUS status;
            // Discards bytes already queued on port B, so nothing received during Open is parsed.
            FTD2XXNative.FT_Purge(this.handlePortB, FTD2XXNative.FT_PurgeFlags.All);

            while (this.isRunning)
            {
                try
                {
                    // The 1000 ms timeout makes the loop recheck isRunning at least once a second,
                    // even without data.
                    if (this.dataAvailableEvent.WaitOne(1000, false))
                    {
                        int rxBytes;
                        int txBytes;
                        int eventStatus;
                        int readBytes;

                        // rxBytes gives how many bytes to read; when none are queued, the loop
                        // goes back to waiting.
                        FTD2XXNative.FT_GetStatus(this.handlePortB, out rxBytes, out txBytes, out eventStatus);

                        if (rxBytes > 0)
                        {
                            // The buffer grows to fit the queued byte count and never shrinks; it
                            // starts at 4096 bytes.
                            if (buffer.Length < rxBytes)
                            {
                                buffer = new byte[rxBytes];
                            }

                            status = FTD2XXNative.FT_Read(handlePortB, buffer, rxBytes, out readBytes);

                            if (status == FTD2XXNative.FT_STATUS.FT_OK && readBytes > 0)
                            {
                                if (this.isUwLinkBoard)
                                {
                                    byte[] buf;
                                    // Bytes left from an incomplete frame go in front of the new
                                    // data. For example, if a read holds a whole 3-byte 0xD2 reply
                                    // followed by 0xD1 0x01, HandleCommand returns 3, those two
                                    // bytes are kept, and the next read supplies the rest of the
                                    // 0xD1 frame.
                                    if (pendingData != null)
                                    {
                                        buf = new byte[pendingData.Length + readBytes];
                                        Buffer.BlockCopy(pendingData, 0, buf, 0, pendingData.Length);
                                        Buffer.BlockCopy(buffer, 0, buf, pendingData.Length, readBytes);
                                        readBytes += pendingData.Length;
                                    }
                                    else
                                    {
                                        buf = buffer;
                                    }

                                    int index = HandleCommand(buf, readBytes);

                                    if (index < readBytes)
                                    {
                                        // The remainder is copied out because buffer is reused by
                                        // the next FT_Read.
                                        pendingData = new byte[readBytes - index];
                                        Buffer.BlockCopy(buf, index, pendingData, 0, pendingData.Length);
                                    }
                                    else
                                    {
                                        pendingData = null;
                                    }
                                }
                                else
                                {
                                    int interruptStatus;
                                    int dataSize;
                                    byte[] fifoData;

                                    // The bytes read from port B are not used; their arrival
                                    // triggers one read of register 0x04 and four 4-byte FIFO
                                    // reads into offsets 0, 4, 8 and 12, with dataSize summing the
                                    // four statuses. The lock keeps other commands off port A
                                    // across all five reads, and the event is raised after the
                                    // lock is released.
                                    lock (this.SyncRoot)
                                    {
                                        interruptStatus = this.ReadRegister(0x04);
                                        dataSize = 0;
                                        fifoData = new byte[16];

                                        for (int i = 0; i < 4; i++)
                                        {
                                            dataSize += this.ReadFifo(fifoData, i * 4);
                                        }
                                    }

                                    this.OnTdaInterruptReceived(new TdaInterruptEventArgs(interruptStatus, dataSize, fifoData));
                                }
                            }
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Rethrown so the general catch below does not absorb a thread interrupt; the
                    // exception ends the thread.
                    throw;
                }
                catch (Exception)
                {
                    // A malformed frame or a short read on port A loses only the data at hand,
                    // with any incomplete frame before it; the thread goes on.
                    pendingData = null;
                }
            }
        }

        /// <summary>
        /// Parses complete frames from the first length bytes of buffer and returns the index of
        /// the first byte not consumed. Each frame starts with a code byte. Except for 0xD8, the
        /// next byte is a length that must match the payload size for that code, or an Exception is
        /// thrown. A frame cut off at the end stops parsing at its first byte, so the caller keeps
        /// it.
        /// </summary>
        private int HandleCommand(byte[] buffer, int length)
        {
            int index = 0;

            while (index < length)
            {
                // Frame sizes: 0xD1, 0xD2, 0xD3 and 0xD6 take 3 bytes, 0xD4 takes 7, 0xD7 takes
                // 18, 0xD5 takes 20 and 0xD8 takes 1.
                switch (buffer[index])
                {
                    case 0xD1:
                        {
                            if (index + 3 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 1)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            this.response.Type = CommandType.ReadRegister;
                            // A read reply carries no status byte, so it always counts as
                            // succeeded; its third byte is the register value.
                            this.response.Succeeded = true;
                            this.response.RegisterValue = buffer[index + 2];
                            this.responseAvailable.Set();

                            index += 3;
                        }
                        break;

                    case 0xd2:
                        {
                            if (index + 3 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 1)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            this.response.Type = CommandType.WriteRegister;
                            // A zero status byte marks success, and the waiting command throws on
                            // any other value.
                            this.response.Succeeded = buffer[index + 2] == 0;
                            this.responseAvailable.Set();

                            index += 3;
                        }
                        break;

                    case 0xd3:
                        {
                            if (index + 3 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 1)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            this.response.Type = CommandType.Reset;
                            this.response.Succeeded = buffer[index + 2] == 0;
                            this.responseAvailable.Set();

                            index += 3;
                        }
                        break;

                    case 0xd4:
                        {
                            if (index + 7 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 5)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            this.response.Type = CommandType.ReadFifo;
                            this.response.Succeeded = true;
                            // A fresh array for each reply leaves earlier FifoData arrays
                            // unchanged. For example, D4 05 a b c d s gives FifoData a b c d and
                            // FifoStatus s.
                            this.response.FifoData = new byte[4];
                            Buffer.BlockCopy(buffer, index + 2, this.response.FifoData, 0, 4);
                            this.response.FifoStatus = buffer[index + 6];
                            responseAvailable.Set();

                            index += 7;
                        }
                        break;

                    case 0xd5:
                        {
                            if (index + 20 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 18)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            // This frame is unsolicited. Its third byte is the interrupt status,
                            // the fourth the data size, then 16 FIFO bytes; it raises
                            // TdaInterruptReceived instead of filling response.
                            int interruptStatus = buffer[index + 2];
                            int dataSize = buffer[index + 3];
                            byte[] fifoData = new byte[16];
                            Buffer.BlockCopy(buffer, index + 4, fifoData, 0, 16);
                            index += 20;

                            this.OnTdaInterruptReceived(new TdaInterruptEventArgs(interruptStatus, dataSize, fifoData));
                        }
                        break;

                    case 0xd6:
                        {
                            if (index + 3 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 1)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            this.response.Type = CommandType.WriteMultipleRegisters;
                            this.response.Succeeded = buffer[index + 2] == 0;
                            this.responseAvailable.Set();

                            index += 3;
                        }
                        break;

                    case 0xd7:
                        {
                            if (index + 18 > length)
                            {
                                return index;
                            }

                            if (buffer[index + 1] != 16)
                            {
                                throw new Exception("Invalid Response.");
                            }


                            // Also unsolicited: the 16 bytes after the length byte become the
                            // KeyInserted payload.
                            byte[] keyData = new byte[16];
                            Buffer.BlockCopy(buffer, index + 2, keyData, 0, 16);
                            index += 18;

                            this.OnKeyInserted(new KeyInsertedEventArgs(keyData));
                        }
                        break;

                    // A single-byte frame with no length byte.
                    case 0xd8:
                        index += 1;
                        this.OnKeyRemoved(EventArgs.Empty);
                        break;

                    default:
                        // Unknown bytes are skipped one at a time, so parsing picks up again at
                        // the next recognized code byte.
                        index += 1;
                        break;
                }
            }

            return index;
        }

        private void OnTdaInterruptReceived(TdaInterruptEventArgs args)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call cannot leave a null to invoke.
            EventHandler<TdaInterruptEventArgs> eventHandler = this.TdaInterruptReceived;

            if (eventHandler != null)
            {
                // EndInvoke in the completion callback finishes each asynchronous call. An
                // exception from a handler surfaces there, on a pool thread, not in the interrupt
                // thread's loop.
                eventHandler.BeginInvoke(this, args, delegate(IAsyncResult result)
                {
                    eventHandler.EndInvoke(result);
                }, null);
            }
        }
        
        private void OnKeyRemoved(EventArgs args)
        {
            EventHandler<EventArgs> eventHandler = this.KeyRemoved;

            if (eventHandler != null)
            {
                eventHandler.BeginInvoke(this, args, delegate(IAsyncResult result)
                {
                    eventHandler.EndInvoke(result);

                }, null);
            }
        }

        private void OnKeyInserted(KeyInsertedEventArgs args)
        {
            EventHandler<KeyInsertedEventArgs> eventHandler = this.KeyInserted;

            if (eventHandler != null)
            {
                eventHandler.BeginInvoke(this, args, delegate(IAsyncResult result)
                {
                    eventHandler.EndInvoke(result);

                }, null);
            }
        }

        /// <summary>
        /// Wraps FT_Purge with the same status check as the other helpers.
        /// </summary>
        private static void Purge(IntPtr handle, FTD2XXNative.FT_PurgeFlags flags)
        {
            FTD2XXNative.FT_STATUS status = FTD2XXNative.FT_Purge(handle, flags);
            Tda5230Device.CheckStatus("FT_Purge", status);
        }
        
        private static void Write(IntPtr handle, byte[] buffer)
        {
            FTD2XXNative.FT_STATUS status;
            int written;

            // A failed write throws here, before any reply wait starts, so a command never waits
            // after a failed write.
            status = FTD2XXNative.FT_Write(handle, buffer, buffer.Length, out written);
            Tda5230Device.CheckStatus("FT_Write", status);
        }

        private byte[] Read(IntPtr handle)
        {
            FTD2XXNative.FT_STATUS status;
            int rxBytes;
            int txBytes;
            int eventStatus;

            // Reads whatever is queued at this moment; an empty queue gives an empty array rather
            // than blocking.
            status = FTD2XXNative.FT_GetStatus(handle, out rxBytes, out txBytes, out eventStatus);
            Tda5230Device.CheckStatus("FT_GetStatus", status);
            if (rxBytes > 0)
            {
                return this.Read(handle, rxBytes);
            }

            return new byte[0];
        }

        private byte[] Read(IntPtr handle, int byteCount)
        {
            FTD2XXNative.FT_STATUS status;

            byte[] buffer = new byte[byteCount];
            int readBytes;
            status = FTD2XXNative.FT_Read(handle, buffer, byteCount, out readBytes);
            Tda5230Device.CheckStatus("FT_Read", status);

            // A read that ends early, as at a timeout, throws rather than returning a partial
            // buffer, so callers can index the result freely.
            if (readBytes != byteCount)
            {
                throw new Exception("FT_Read returned less bytes than expected.");
            }

            return buffer;
        }

        /// <summary>
        /// Every wrapped driver call fails the same way: with a plain Exception naming the function
        /// and the status it returned.
        /// </summary>
        private static void CheckStatus(string name, FTD2XXNative.FT_STATUS status)
        {
            if (status != FTD2XXNative.FT_STATUS.FT_OK)
            {
                throw new Exception(string.Format("{0} returned {1}.", name, status));
            }
        }

        private enum CommandType
        {
            Reset,
            ReadRegister,
            WriteRegister,
            WriteMultipleRegisters,
            ReadFifo
        }

        /// <summary>
        /// Holds the latest reply. HandleCommand sets only the fields matching Type, and the others
        /// keep values from earlier replies.
        /// </summary>
        private struct CommandResponse
        {
            public CommandType Type;
            public bool Succeeded;
            public int RegisterValue;
            public byte[] FifoData;
            public int FifoStatus;
        }
    }
}

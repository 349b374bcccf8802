using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Pma5110Keyfob.UsbCommunication
{
    /// <summary>
    /// Declarations of the FTDI D2XX driver functions (ftd2xx.dll) that the program calls. ULONG
    /// and DWORD are 32 bits wide, as on Windows.
    /// </summary>
    internal static class FTD2XXNative
    {
        private const string Library = "ftd2xx.dll";

        public enum FT_STATUS : uint
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
            FT_INVALID_BAUD_RATE = 7,
            FT_DEVICE_NOT_OPENED_FOR_ERASE = 8,
            FT_DEVICE_NOT_OPENED_FOR_WRITE = 9,
            FT_FAILED_TO_WRITE_DEVICE = 10,
            FT_EEPROM_READ_FAILED = 11,
            FT_EEPROM_WRITE_FAILED = 12,
            FT_EEPROM_ERASE_FAILED = 13,
            FT_EEPROM_NOT_PRESENT = 14,
            FT_EEPROM_NOT_PROGRAMMED = 15,
            FT_INVALID_ARGS = 16,
            FT_NOT_SUPPORTED = 17,
            FT_OTHER_ERROR = 18
        }

        [Flags]
        public enum FT_PurgeFlags : uint
        {
            All = 3
        }

        public enum BitModes : byte
        {
            ResetBitMode = 0x00,
            MPSSE = 0x02
        }

        public enum WordLength : byte
        {
            FT_BITS_8 = 8
        }

        public enum StopBits : byte
        {
            FT_STOP_BITS_2 = 2
        }

        public enum Parity : byte
        {
            FT_PARITY_NONE = 0
        }

        public enum FlowControl : ushort
        {
            FT_FLOW_NONE = 0x0000
        }

        [Flags]
        public enum FT_EventFlags : uint
        {
            FT_EVENT_RXCHAR = 1
        }

        [Flags]
        public enum FT_OpenExFlags : uint
        {
            FT_OPEN_BY_SERIAL_NUMBER = 1,
            FT_OPEN_BY_LOCATION = 4
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct FT_DEVICE_LIST_INFO_NODE
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Description;
            public IntPtr ftHandle;
        }

        [DllImport(Library)]
        public static extern FT_STATUS FT_CreateDeviceInfoList(out int numDevs);

        [DllImport(Library)]
        public static extern FT_STATUS FT_GetDeviceInfoList([In, Out] FT_DEVICE_LIST_INFO_NODE[] dest, ref int numDevs);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        public static extern FT_STATUS FT_OpenEx(string arg, FT_OpenExFlags flags, out IntPtr handle);

        [DllImport(Library)]
        public static extern FT_STATUS FT_OpenEx(IntPtr arg, FT_OpenExFlags flags, out IntPtr handle);

        [DllImport(Library)]
        public static extern FT_STATUS FT_Close(IntPtr handle);

        [DllImport(Library)]
        public static extern FT_STATUS FT_ResetDevice(IntPtr handle);

        [DllImport(Library)]
        public static extern FT_STATUS FT_Purge(IntPtr handle, FT_PurgeFlags mask);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetBitMode(IntPtr handle, byte mask, BitModes mode);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetBaudRate(IntPtr handle, uint baudRate);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetDataCharacteristics(IntPtr handle, WordLength wordLength, StopBits stopBits, Parity parity);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetFlowControl(IntPtr handle, FlowControl flowControl, byte xon, byte xoff);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetLatencyTimer(IntPtr handle, byte latency);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout);

        [DllImport(Library)]
        public static extern FT_STATUS FT_SetEventNotification(IntPtr handle, FT_EventFlags mask, SafeWaitHandle eventHandle);

        [DllImport(Library)]
        public static extern FT_STATUS FT_GetStatus(IntPtr handle, out int rxBytes, out int txBytes, out int eventStatus);

        [DllImport(Library)]
        public static extern FT_STATUS FT_Read(IntPtr handle, [Out] byte[] buffer, int bytesToRead, out int bytesReturned);

        [DllImport(Library)]
        public static extern FT_STATUS FT_Write(IntPtr handle, byte[] buffer, int bytesToWrite, out int bytesWritten);

        [DllImport(Library)]
        public static extern FT_STATUS FT_GetLibraryVersion(out uint version);

        [DllImport(Library)]
        public static extern FT_STATUS FT_GetDriverVersion(IntPtr handle, out uint version);
    }
}

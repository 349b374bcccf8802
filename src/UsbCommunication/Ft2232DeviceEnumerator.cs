/*
 * Builds the list of dual-channel adapters from the driver's node list, turning each A/B node pair
 * into one Ft2232Device. QueryConnectedDevices fetches the nodes, and CheckNode keeps only FT2232C
 * nodes that have a serial. IndexOfPartnerNode confirms that the other channel is also listed, and
 * CreateDevice derives the shared serial, description, IDs and both location IDs. Nodes are paired
 * by the trailing channel letter of the serial, or by adjacent location IDs when the serial is
 * that letter alone. Driver failures surface as ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Pma5110Keyfob.UsbCommunication
{
    internal class Ft2232DeviceEnumerator
    {
        /// <summary>
        /// Returns one device per adapter. Both the A and B nodes pass the checks. The first one
        /// seen creates the device, and the second is skipped because its normalized serial is
        /// already present. One-letter serials all normalize to an empty string, so each such
        /// adapter is created from its A node alone. An empty node list gives an empty array.
        /// </summary>
        public static Ft2232Device[] GetConnectedDevices ()
        {
            ArrayList devices = new ArrayList();
            FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes = QueryConnectedDevices();

            // Nodes are visited in driver order, so either channel may create the device. The
            // result is the same either way, because CreateDevice derives both location IDs from
            // whichever node it gets.
            foreach (FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node in nodes)
            {
                // A node is skipped when its partner channel is absent or fails CheckNode, so a
                // single listed channel yields no device.
                if (CheckNode(node) && IndexOfPartnerNode(node, nodes) != -1)
                {
                    // For example, nodes "XY12A" and "XY12B" both normalize to "XY12". The first
                    // adds a device with that serial, and the second then finds it through
                    // Contains.
                    if (node.SerialNumber.Length == 1 ? IsPortA(node) : Contains(devices, NormalizeSerialNumber(node.SerialNumber)) == false)
                    {
                        devices.Add(CreateDevice(node));
                    }
                }
            }

            return (Ft2232Device[])(devices.ToArray(typeof(Ft2232Device)));
        }

        private static FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] QueryConnectedDevices()
        {
            int deviceCount;
            // The first call has the driver build its node list and report the count. The array is
            // then sized from that count for the copy call.
            FTD2XXNative.FT_STATUS status = FTD2XXNative.FT_CreateDeviceInfoList(out deviceCount);

            FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes;

            if (status != FTD2XXNative.FT_STATUS.FT_OK)
            {
                string message = string.Format("Unable to retrieve FTDI device list. FT_CreateDeviceInfoList returned {0}.", status);
                throw new ApplicationException(message);
            }

            nodes = new FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[deviceCount];
            status = FTD2XXNative.FT_GetDeviceInfoList(nodes, ref deviceCount);
            if (status != FTD2XXNative.FT_STATUS.FT_OK)
            {
                string message = string.Format("Unable to retrieve FTDI device list. FT_GetDeviceInfoList returned {0}.", status);
                throw new ApplicationException(message);
            }

            // If the second call reports fewer nodes than the first, the trailing unfilled entries
            // are cut off.
            if (deviceCount < nodes.Length)
            {
                FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] tmp = new FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[deviceCount];

                Array.Copy(nodes, tmp, deviceCount);
                nodes = tmp;
            }

            return nodes;
        }

        // refer to AN234_User_Guide_for_FT2232H_Dual_Channel_USB_Hi-Speed_Devices.pdf, page 40
        private static bool CheckNode(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            // The IndexOf helpers apply this same test, so a partner node must also be an FT2232C
            // with a serial.
            if (node.Type != (uint)D2xxType.FT2232C)
            {
                return false;
            }

            if (node.SerialNumber == null || node.SerialNumber.Length == 0)
            {
                return false;
            }

            return true;
        }
        
        // refer to page 23 for relation between serial number and channel
        private static int IndexOfPartnerNode(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node, FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes)
        {
            uint locationId;

            // A serial that is only the channel letter shares no prefix with its partner, so the
            // partner is found by location: an A node at 0x31 looks for 0x32, and a B node at 0x32
            // looks for 0x31.
            if (node.SerialNumber.Length == 1)
            {
                if (IsPortA(node))
                {
                    locationId = node.LocId + 1;
                }
                else if (IsPortB(node))
                {
                    locationId = node.LocId - 1;
                }
                else
                {
                    return -1;
                }

                return IndexOf(nodes, locationId);
            }

            string serialNumber;

            if (IsPortA(node))
            {
                // For example, "XY12A" looks for "XY12B". A last letter other than A or B returns
                // -1, which drops the node.
                serialNumber = NormalizeSerialNumber(node.SerialNumber) + "B";
            }
            else if (IsPortB(node))
            {
                serialNumber = NormalizeSerialNumber(node.SerialNumber) + "A";
            }
            else
            {
                return -1;
            }
                        
            return IndexOf(nodes, serialNumber);
        }

        private static int IndexOf(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes, string serialNumber)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (CheckNode(nodes[i]) && string.Equals(serialNumber, nodes[i].SerialNumber))
                {
                    return i;
                }
            }

            return -1; 
        }
        
        private static int IndexOf(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes, uint locId)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (CheckNode(nodes[i]) && locId == nodes[i].LocId)
                {
                    return i;
                }
            }

            return -1; 
        }

        private static string NormalizeSerialNumber(string sn)
        {
            if (sn == null || sn.Length == 0)
            {
                return "";
            }

            // Drops the channel letter: "XY12A" becomes "XY12", and "A" becomes an empty string.
            return sn.Substring(0, sn.Length - 1);
        }

        private static string NormalizeDescription(string description)
        {
            // Drops the last two characters, so "Board A" becomes "Board"; two characters or fewer
            // give an empty string.
            if (description == null || description.Length <= 2)
            {
                return "";
            }

            return description.Substring(0, description.Length - 2);
        }
        
        private static bool IsPortA(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            return node.SerialNumber.EndsWith("A");
        }

        private static bool IsPortB(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            return node.SerialNumber.EndsWith("B");
        }

        private static bool Contains(IList devices, string serialNumber)
        {
            foreach (Ft2232Device device in devices)
            {
                if (device.SerialNumber.Equals(serialNumber))
                {
                    return true;
                }
            }

            return false;
        }
                       
        private static Ft2232Device CreateDevice(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            Ft2232Device device = new Ft2232Device();
            
            device.SetFlags(node.Flags);

            // Type values outside D2xxType are stored as Unknown rather than as an undefined enum
            // value.
            if (Enum.IsDefined(typeof(D2xxType), node.Type) == false)
            {
                device.SetType(D2xxType.Unknown);
            }
            else
            {
                device.SetType((D2xxType)node.Type);
            }

            device.SetSerialNumber(NormalizeSerialNumber(node.SerialNumber));
            device.SetDescription(NormalizeDescription(node.Description));
            
            // The high 16 bits are the vendor ID and the low 16 the product ID: 0x12345678 gives
            // 0x1234 and 0x5678. The mask also clears the sign bits that the shift brings in when
            // the top bit is set.
            device.SetVendorId(((int)node.ID) >> 16 & 0xFFFF);
            device.SetProductId((int)node.ID & 0xFFFF);
            
            // Any node that is not A is taken as B. The channels sit on adjacent location IDs: an
            // A node at 0x21 gives B 0x22, and a B node at 0x22 gives A 0x21.
            if (IsPortA(node))
            {
                device.SetLocationIdPortA(node.LocId);
                device.SetLocationIdPortB(node.LocId + 1);
            }
            else
            {
                device.SetLocationIdPortB(node.LocId);
                device.SetLocationIdPortA(node.LocId - 1);
            }

            return device;
        }
    }
}

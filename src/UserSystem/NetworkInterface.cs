/*
 * Wraps a System.Net.NetworkInformation.NetworkInterface in a flat set of string properties, read
 * once in the constructor. It also offers static tests that sort IP address strings into external
 * and local ones. The constructor keeps the first unicast address and the first gateway of each
 * address family and strips any IPv6 zone suffix. It takes the interface index from the IPv4
 * properties, or else from the IPv6 ones, and ScopedIPv6AddressString puts the zone back for
 * link-local addresses. The IPv4 tests work on the address as a host-order integer, the IPv6 tests
 * on its sixteen bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using ServeToMe.Resources;

namespace ServeToMe.UserSystem
{
    public class NetworkInterface
    {
        const int NDIS_IF_MAX_STRING_SIZE = 16;

        [DllImport("Iphlpapi.dll", CallingConvention = CallingConvention.Winapi)]
        static extern void ConvertInterfaceGuidToLuid(byte[] guidBytes, out UInt64 ifLuid);

        [DllImport("Iphlpapi.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        static extern void ConvertInterfaceLuidToNameW(ref UInt64 ifLuid,
          [Out] StringBuilder name, int nameCapacity);

        [DllImport("Iphlpapi.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        static extern UInt32 GetAdapterIndex(string name, out UInt64 indexOut);

        public NetworkInterface(System.Net.NetworkInformation.NetworkInterface n)
        {
            BsdName = n.Id;

            // Any failure while reading the IP properties leaves InterfaceIndex at int.MaxValue,
            // which marks an unknown index.
            try
            {
                var properties = n.GetIPProperties();
                IPv4InterfaceProperties p4 = null;
                try
                {
                    p4 = properties.GetIPv4Properties();
                    InterfaceIndex = p4.Index;
                }
                catch
                {
                    try
                    {
                        var p6 = properties.GetIPv6Properties();
                        InterfaceIndex = p6.Index;
                    }
                    catch
                    {
                        InterfaceIndex = int.MaxValue;
                    }

                }
            }
            catch
            {
                InterfaceIndex = int.MaxValue;
            }

            InterfaceType = n.NetworkInterfaceType.ToString();
            IsActive = n.OperationalStatus == OperationalStatus.Up;
            LocalizedName = n.Name;

            HardwareAddress = n.GetPhysicalAddress().ToString();

            // Only the first address of each family is kept. For IPv4 its mask is kept with it,
            // and a missing mask leaves IPv4Subnet null.
            foreach (var unicast in n.GetIPProperties().UnicastAddresses)
            {
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (IPv4Address == null)
                    {
                        IPv4Address = unicast.Address.ToString();
                        if (unicast.IPv4Mask != null)
                        {
                            IPv4Subnet = unicast.IPv4Mask.ToString();
                        }
                    }
                }
                else if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (IPv6Address == null)
                    {
                        IPv6Address = unicast.Address.ToString();
                        // A zone suffix is cut off, so fe80::1%12 becomes fe80::1;
                        // ScopedIPv6AddressString adds one back.
                        var index = IPv6Address.IndexOf("%");
                        if (index != -1)
                        {
                            IPv6Address = IPv6Address.Substring(0, index);
                        }
                    }
                }
            }

            // The first gateway of each family becomes the router address; with none, the property
            // stays null.
            foreach (var gateway in n.GetIPProperties().GatewayAddresses)
            {
                if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (IPv4RouterAddress == null)
                    {
                        IPv4RouterAddress = gateway.Address.ToString();
                    }
                }
                else if (gateway.Address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (IPv6RouterAddress == null)
                    {
                        IPv6RouterAddress = gateway.Address.ToString();
                    }
                }
            }
        }

        public string IPv4Address { get; private set; }

        public string IPv4Subnet { get; private set; }

        public string IPv4RouterAddress { get; private set; }

        public string IPv6Address { get; private set; }

        public string IPv6RouterAddress { get; private set; }

        public string HardwareAddress { get; private set; }

        public string BsdName { get; private set; }

        public string LocalizedName { get; private set; }

        public string InterfaceType { get; private set; }

        public int InterfaceIndex { get; private set; }

        public bool IsActive { get; private set; }
     
        /// <summary>
        /// The localized name followed by a comma and the localized word for active or inactive.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.Format("{0}, {1}", LocalizedName, IsActive ? STMNetworkInterface.Active : STMNetworkInterface.Inactive);
            }
        }

        /// <summary>
        /// Returns null when there is no IPv6 address. A link-local address starting with fe80 gets
        /// InterfaceIndex as its zone, so fe80::1 with index 12 gives fe80::1%12; other addresses
        /// are returned as stored. InterfaceIndex came from the IPv4 properties when those were
        /// available.
        /// </summary>
        public string ScopedIPv6AddressString()
        {
            if (IPv6Address == null)
            {
                return null;
            }

            if (IPv6Address.StartsWith("fe80"))
            {
                return IPv6Address + "%" + InterfaceIndex.ToString();
            }
            else
            {
                return IPv6Address;
            }
        }

        public override string ToString()
        {
            return string.Format("<NetworkInterface: localizedName={0}, interfaceIndex={1}, bsdName={2}, interfaceType={3}, hardwareAddress={4}, ipv4Address={5}, ipv4Subnet={6}, ipv4RouterAddress={7}, ipv6Address={8}, ipv6RouterAddress={9}, IsActive={10}", LocalizedName, InterfaceIndex, BsdName, InterfaceType, HardwareAddress, IPv4Address, IPv4Subnet, IPv4RouterAddress, IPv6Address, IPv6RouterAddress, IsActive);
        }

        /// <summary>
        /// Turns an interface GUID string into an interface name by way of its LUID. A malformed
        /// GUID or any exception from the native calls gives "unknown".
        /// </summary>
        static string BsdNameFromGUIDString(string guidString)
        {
            try
            {
                UInt64 ifIndex;
                System.Guid guid = new System.Guid(guidString);
                ConvertInterfaceGuidToLuid(guid.ToByteArray(), out ifIndex);

                // The capacity leaves room for NDIS_IF_MAX_STRING_SIZE characters plus the
                // terminator.
                StringBuilder stringBuilder = new StringBuilder(NDIS_IF_MAX_STRING_SIZE + 1);
                ConvertInterfaceLuidToNameW(ref ifIndex, stringBuilder, stringBuilder.Capacity);
                return stringBuilder.ToString();
            }
            catch
            {
                return "unknown";
            }
        }
       
        static bool IN_ZERONET(uint i)
        {
            return ((i & 0xff000000) == 0);
        }

        static bool IN_PRIVATE(uint i)
        {
            return ((i & 0xff000000) == 0x0a000000 || /* 10.0.0.0/8 */
                            (i & 0xfff00000) == 0xac100000 || /* 172.16.0.0/12 */
                            (i & 0xffff0000) == 0xc0a80000)        /* 192.168.0.0/16 */;
        }

        static bool IN_LINKLOCAL(uint i)
        {
            return ((i & 0xffff0000) == 0xa9fe0000);  /* 169.254.0.0/16 */
        }

        static bool IN_LOCAL_GROUP(uint i)
        {
            return ((i & 0xffffff00) == 0xe0000000);  /* 224.0.0.0/24 */
        }

        static bool IN_ANY_LOCAL(uint i)
        {
            return (IN_LINKLOCAL(i) || IN_LOCAL_GROUP(i));
        }

        /// <summary>
        /// The IPv6 tests read the 16 address bytes in network order. Link-local is fe80::/10: the
        /// first byte is fe and the top two bits of the second are 10, so fe80 to febf match. The
        /// site-local test below wants 11, which covers fec0 to feff.
        /// </summary>
        static bool IN6_IS_ADDR_LINKLOCAL(byte[] s6_addr)
        {
            return (s6_addr[0] == 0xfe && (s6_addr[1] & 0xc0) == 0x80);
        }

        static bool IN6_IS_ADDR_SITELOCAL(byte[] s6_addr)
        {
            return (s6_addr[0] == 0xfe && (s6_addr[1] & 0xc0) == 0xc0);
        }

        static bool IN6_IS_ADDR_MULTICAST(byte[] s6_addr)
        {
            return (s6_addr[0] == 0xff);
        }

        static bool IN6_IS_ADDR_UNIQUE_LOCAL(byte[] s6_addr)
        {
            // Matches fc00::/7, the unique local range.
            return (s6_addr[0] == 0xfc || s6_addr[0] == 0xfd);
        }

        static bool IN6_IS_ADDR_UNSPECIFIED(byte[] s6_addr)
        {
            return (BitConverter.ToUInt32(s6_addr, 0) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 4) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 8) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 12) == 0);
        }

        /// <summary>
        /// For ::1 the last four bytes are 00 00 00 01. BitConverter reads them in machine order,
        /// and NetworkToHostOrder(1) yields the same value in that order, 0x01000000 on a
        /// little-endian machine, so the test holds on either byte order.
        /// </summary>
        static bool IN6_IS_ADDR_LOOPBACK(byte[] s6_addr)
        {
            return (BitConverter.ToUInt32(s6_addr, 0) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 4) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 8) == 0 &&
                    BitConverter.ToUInt32(s6_addr, 12) == (uint)IPAddress.NetworkToHostOrder(1));
        }

        public static bool IsExternalAddress(string addressString)
        {
            if (addressString == null)
            {
                return false;
            }

            IPAddress address;
            if (!IPAddress.TryParse(addressString, out address))
            {
                return false;
            }
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                // GetAddressBytes is in network order and BitConverter reads it in machine order.
                // NetworkToHostOrder turns it back, so the first octet lands in the top byte on
                // either kind of machine.
                uint u32 = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0));
                if ((IN_PRIVATE(u32)) || (IN_ANY_LOCAL(u32)) || (IN_ZERONET(u32)))
                {
                    return false;
                }
                return true;
            }
            else if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var addrBytes = address.GetAddressBytes();
                if (IN6_IS_ADDR_LINKLOCAL(addrBytes) || IN6_IS_ADDR_SITELOCAL(addrBytes) || IN6_IS_ADDR_MULTICAST(addrBytes) || IN6_IS_ADDR_UNIQUE_LOCAL(addrBytes) || IN6_IS_ADDR_UNSPECIFIED(addrBytes) || IN6_IS_ADDR_LOOPBACK(addrBytes))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for private and link-local IPv4 and for link-local, site-local and unique local
        /// IPv6. Everything else gives false, including loopback, multicast, null and unparseable
        /// text.
        /// </summary>
        public static bool IsLocalAddress(string addressString)
        {
            if (addressString == null)
            {
                return false;
            }

            IPAddress address;
            if (!IPAddress.TryParse(addressString, out address))
            {
                return false;
            }
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                uint u32 = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0));
                if ((IN_PRIVATE(u32)) || (IN_LINKLOCAL(u32)))
                {
                    return true;
                }
                return false;
            }
            else if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var addrBytes = address.GetAddressBytes();
                if (IN6_IS_ADDR_LINKLOCAL(addrBytes) || IN6_IS_ADDR_SITELOCAL(addrBytes) || IN6_IS_ADDR_UNIQUE_LOCAL(addrBytes))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}

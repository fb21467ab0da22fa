/*
 * Process-wide registry of the machine's network interfaces, keyed by name and rebuilt from the
 * framework's interface list on every address change. Each rebuild publishes a whole new
 * dictionary. Readers copy the property into a local once, so a concurrent swap cannot change the
 * map mid-lookup. On top of the map it resolves the host part of server URLs, looks up interfaces
 * by name, and ranks interfaces to choose a preferred one.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ServeToMe.UserSystem
{
    public class NetworkMonitoring : Utility.DataNotifying
    {
        private NetworkMonitoring()
        {
            // Subscribes before the first scan and then scans at once, so the map is populated as
            // soon as Instance is first read.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(UpdateNetworkInterfaces);
            UpdateNetworkInterfaces(null, null);
        }

        private static class SingletonInitializer
        {
            internal static readonly NetworkMonitoring singletonInstance = new NetworkMonitoring();
        }
        public static NetworkMonitoring Instance
        {
            get { return SingletonInitializer.singletonInstance; }
        }

        public Dictionary<string,NetworkInterface> NetworkInterfacesByAdapterName
        {
            get; private set;
        }

        public string AddressForInterface(string interfaceName)
        {
            if (interfaceName == null || interfaceName == "")
            {
                return "localhost";
            }

            // The map is replaced on every address change, so a saved name can stop being present;
            // falling back to localhost keeps URL building working.
            // The map is read once, so an address change cannot swap it between the lookups.
            var networkInterfaces = NetworkInterfacesByAdapterName;
            if (!networkInterfaces.ContainsKey(interfaceName))
            {
                return "localhost";
            }

            NetworkInterface networkInterface = networkInterfaces[interfaceName];

            // IPv4 is preferred. An IPv6 address is bracketed as URL hosts require, so fe80::1
            // becomes [fe80::1].
            if (networkInterface.IPv4Address != null)
            {
                return networkInterface.IPv4Address;
            }
            return string.Format("[{0}]",networkInterface.IPv6Address);
        }

        /// <summary>
        /// The map is keyed by the same name, so this returns the given name when present and null
        /// otherwise. Unlike AddressForInterface, an empty name is simply looked up.
        /// </summary>
        public string NameForInterface(string interfaceName)
        {
            if (interfaceName == null)
            {
                return null;
            }

            var networkInterfaces = NetworkInterfacesByAdapterName;
            if (!networkInterfaces.ContainsKey(interfaceName))
            {
                return null;
            }

            return networkInterfaces[interfaceName].BsdName;
        }

        public List<NetworkInterface> AllInterfaceAddresses
        {
            get
            {
                List<NetworkInterface> addresses = new List<NetworkInterface>();

                // Order follows the dictionary's enumeration, which is not sorted.
                foreach (var addressPair in NetworkInterfacesByAdapterName)
                {
                    addresses.Add(addressPair.Value);
                }

                return addresses;
            }
        }

        public List<NetworkInterface>  NetworkInterfacesForNames(List<string> interfaceNames)
        {
            List<NetworkInterface> interfaces = new List<NetworkInterface>();
            var networkInterfaces = NetworkInterfacesByAdapterName;
            // Names missing from the map are skipped, and duplicate names give duplicate entries.
            // A null list or null name throws.
            foreach (String interfaceName in interfaceNames)
            {
                if (networkInterfaces.ContainsKey(interfaceName))
                {
                    interfaces.Add(networkInterfaces[interfaceName]);
                }
            }
            return interfaces;

        }

        public NetworkInterface PreferredInterfaceFromInterfaces(List<NetworkInterface> interfaces)
        {
            if (interfaces.Count == 0)
            {
                return null;
            }
            // Sorting a copy by name leaves the caller's list untouched and makes each tier pick
            // the alphabetically first match.
            List<NetworkInterface> sortedInterfaces = new List<NetworkInterface>(interfaces);
            sortedInterfaces.Sort(delegate(NetworkInterface a, NetworkInterface b) { return a.BsdName.CompareTo(b.BsdName); });

            // first: active, wireless
            foreach (NetworkInterface networkInterface in sortedInterfaces)
            {
                // Example: with en0 active Ethernet with a router and en1 active wireless, en1
                // wins here even though en0 sorts first.
                if (networkInterface.IsActive)
                {
                    if (networkInterface.InterfaceType == "Wireless80211")
                    {
                        return networkInterface;
                    }
                }
            }
            // second: active, with router (IPv4 or IPv6)
            foreach (NetworkInterface networkInterface in sortedInterfaces)
            {
                if (networkInterface.IsActive)
                {
                    if (networkInterface.IPv4RouterAddress != null || networkInterface.IPv6RouterAddress != null)
                    {
                        return networkInterface;
                    }
                }
            }
            // third: active, wired, with or without a router
            foreach (NetworkInterface networkInterface in sortedInterfaces)
            {
                if (networkInterface.IsActive && networkInterface.InterfaceType == "Ethernet")
                {
                    return networkInterface;
                }
            }
            // fourth: point to point, active
            foreach (NetworkInterface networkInterface in sortedInterfaces)
            {
                if (networkInterface.IsActive)
                {
                    if (networkInterface.IPv4Subnet != null && networkInterface.IPv4Subnet.Equals("255.255.255.255"))
                    {
                        return networkInterface;
                    }
                }
            }
            // finally, take the last one if there is one
            if (sortedInterfaces.Count > 0)
            {
                // Falls back to the last interface by name even if none is active.
                return sortedInterfaces[sortedInterfaces.Count - 1];
            }

            return null;
        }

        private void UpdateNetworkInterfaces(object sender, EventArgs e)
        {
            Dictionary<String, NetworkInterface> updatedDictionary = new Dictionary<string, NetworkInterface>();
            foreach (System.Net.NetworkInformation.NetworkInterface providedInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                NetworkInterface ourInterface = new NetworkInterface(providedInterface);
                // Interfaces whose name comes out as unknown are left out. A later interface with
                // an already-used name overwrites the earlier one.
                if (ourInterface.BsdName != "unknown")
                {
                    updatedDictionary[ourInterface.BsdName] = ourInterface;
                }
            }
            // Assigning the finished dictionary in one step means readers see either the old map
            // or the new one, never a half-built one.
            NetworkInterfacesByAdapterName = updatedDictionary;
            NotifyPropertyChanged("NetworkInterfacesByAdapterName");
        }
    }

}

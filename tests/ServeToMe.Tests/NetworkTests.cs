/*
 * Checks how addresses are classed as external or local, how Status drops zone-scoped IPv6
 * addresses, how a preferred interface is picked, and what text the External tab shows for the
 * external address and port. The External-tab checks go through Shown, which runs on the UI
 * context, installs the given settings on the global ServerProxy, and then builds a Status from a
 * lone portmapping dictionary. Each of those checks therefore depends on the shared proxy's
 * settings at the moment the status is read. Values builds both the settings and the mapping
 * dictionaries from alternating keys and values.
 */
using System;
using System.Collections.Generic;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using ServeToMe.UserSystem;
using Xunit;

namespace ServeToMe.Tests
{
    /// <summary>
    /// Addresses: the local address choice, the external address and port of the External tab, and
    /// the address classes they rest on.
    /// </summary>
    public class NetworkTests : FreshSetup
    {
        [Theory]
        [InlineData("192.168.1.5", false, true)]
        [InlineData("10.1.2.3", false, true)]
        [InlineData("172.16.0.1", false, true)]
        [InlineData("169.254.3.4", false, true)]
        [InlineData("0.1.2.3", false, false)]
        [InlineData("203.0.113.7", true, false)]
        [InlineData("fe80::1", false, true)]
        [InlineData("fd00::1", false, true)]
        [InlineData("::1", false, false)]
        [InlineData("2001:db8::1", true, false)]
        [InlineData("not an address", false, false)]
        public void AddressesAreExternalOrLocal(string address, bool external, bool local)
        {
            Assert.Equal(external, NetworkInterface.IsExternalAddress(address));
            Assert.Equal(local, NetworkInterface.IsLocalAddress(address));
        }

        [Fact]
        public void LocalAddressesComeFromTheStatusWithoutZoneScopedOnes()
        {
            // The IPv6 list for eth0 mixes two fe80 addresses carrying a %2 zone suffix with one
            // fd00 address, so only fd00::2 should survive the reading.
            Dictionary<string, object> values = new Dictionary<string, object>() {
                { "ipv4_binding_address", "127.0.0.1" },
                { "ipv4_addresses_by_name", new Dictionary<string, object>() { { "eth0", new List<object>() { "192.0.2.2" } } } },
                { "ipv6_binding_address", "::1" },
                { "ipv6_addresses_by_name", new Dictionary<string, object>() { { "eth0", new List<object>() { "fe80::1%2", "fd00::2", "fe80::3%2" } } } } };
            Status status = new Status(values);
            Assert.Equal(new List<object>() { "192.0.2.2" }, status.IPv4AddressesByAdapterName["eth0"]);
            Assert.Equal(new List<object>() { "fd00::2" }, status.IPv6AddressesByAdapterName["eth0"]);

            // With ipv6_binding_address gone, the whole IPv6 map comes back null rather than
            // empty, so that map depends on the binding key being present.
            values.Remove("ipv6_binding_address");
            Assert.Null(new Status(values).IPv6AddressesByAdapterName);
        }

        [Fact]
        public void TheDefaultInterfaceIsAnActiveOneBeforeLoopback()
        {
            // This uses the host's real interfaces, so the assertions need at least one active
            // non-loopback interface to exist on the test machine.
            List<NetworkInterface> all = NetworkMonitoring.Instance.AllInterfaceAddresses;
            NetworkInterface preferred = NetworkMonitoring.Instance.PreferredInterfaceFromInterfaces(all);
            Assert.True(preferred.IsActive);
            Assert.NotEqual("Loopback", preferred.InterfaceType);
            // An empty interface list yields null rather than an exception.
            Assert.Null(NetworkMonitoring.Instance.PreferredInterfaceFromInterfaces(new List<NetworkInterface>()));
        }

        /// <summary>
        /// What the External tab shows of a status with this mapping, under these settings.
        /// </summary>
        static string Shown(Func<Status, string> read, Dictionary<string, object> settings, Dictionary<string, object> mapping)
        {
            // The settings swap and the Status construction run together on the UI context, so the
            // text is computed against exactly these settings.
            return UiContext.Run(() =>
            {
                GlobalParent.Instance.ServerProxy.Settings = new Settings(settings);
                return read(new Status(new Dictionary<string, object>() { { "portmapping", mapping } }));
            });
        }

        static string ExternalAddress(Dictionary<string, object> settings, Dictionary<string, object> mapping)
        {
            return Shown(status => status.ExternalAddress, settings, mapping);
        }

        static string ExternalPort(Dictionary<string, object> settings, Dictionary<string, object> mapping)
        {
            return Shown(status => status.ExternalPort, settings, mapping);
        }

        static Dictionary<string, object> Values(params object[] keysAndValues)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // Arguments must come in key, value pairs: Values("a", 1, "b", 2) gives a dictionary
            // with a mapped to 1 and b mapped to 2.
            for (int i = 0; i < keysAndValues.Length; i += 2) values[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return values;
        }

        [Fact]
        public void TheExternalAddressTellsTheMappingState()
        {
            // registering turns on both address registration and UPnP, which gives the verified
            // text. upnpOnly turns on UPnP alone, which gives the unverified and failure texts
            // below.
            Dictionary<string, object> registering = Values("register_address", true, "use_upnp", true);
            Dictionary<string, object> upnpOnly = Values("register_address", false, "use_upnp", true);
            Assert.StartsWith("203.0.113.7     (successfully verified at ",
                ExternalAddress(registering, Values("externalAddress", "203.0.113.7", "verifydate", 1500000000000000L)));
            Assert.Equal("203.0.113.7 (unverified)", ExternalAddress(upnpOnly, Values("externalAddress", "203.0.113.7")));
            Assert.Equal("203.0.113.7 (verification failed: probably blocked by firewall)",
                ExternalAddress(upnpOnly, Values("externalAddress", "203.0.113.7", "verifyerror", "refused")));
            Assert.Equal("None (too many router hops to the internet, aka Double NAT)",
                ExternalAddress(upnpOnly, Values("externalAddress", "192.168.1.1", "errorCode", 0L)));
            Assert.Equal("None (no UPnP/NAT-PMP gateway found)", ExternalAddress(upnpOnly, Values("errorCode", -65563L)));
            // The same error code reads as disabled once use_upnp is false.
            Assert.Equal("None (UPnP IGD/NAT-PMP disabled)", ExternalAddress(Values("use_upnp", false, "register_address", false), Values("errorCode", -65563L)));
            // With registration on and an empty mapping, the text is the not-running message.
            Assert.Equal("Server not running", ExternalAddress(registering, Values()));
        }

        [Fact]
        public void TheExternalPortIsTheMappedAssumedOrLocalPort()
        {
            // A mapped externalPort takes precedence over the local port 9000.
            Assert.Equal("9100", ExternalPort(Values("port", 9000L), Values("externalPort", "9100")));
            // With no mapping and registration off, the assumed external port is shown.
            Assert.Equal("8080", ExternalPort(Values("register_address", false, "assumed_external_port", 8080L), Values()));
            // An externalPort of "0" counts as no mapping, so with registration on the text falls
            // back to the local port 9000.
            Assert.Equal("9000", ExternalPort(Values("port", 9000L, "register_address", true), Values("externalPort", "0")));
            // UPnP on, with neither a mapping nor an assumed port, shows an empty string.
            Assert.Equal("", ExternalPort(Values("register_address", false, "use_upnp", true), Values()));
        }
    }
}

/*
 * Wraps a status dictionary from the server and turns it into display values. The static key
 * methods return the plist key strings, several of which repeat across nested dictionaries.
 * Properties read _values through PlistValue<T>.OrDefault, and ExternalAddress and ExternalPort
 * combine the portmapping entry with the global server settings and running state to pick a
 * user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Net;

using ServeToMe.Utility;
using ServeToMe.Resources;
using ServeToMe.Server.Proxy;
using UserSystem = ServeToMe.UserSystem;

namespace ServeToMe.Server.Data
{
	public class Status : DataNotifying
	{

		/// <summary>
		/// Holds the top-level status entries; nested dictionaries and lists are shared with
		/// whoever built them.
		/// </summary>
		private Dictionary<string, object> _values;

		#region Key Constants

		// root keys
		public static string settings_key()
		{
			return "settings";
		}
		public static string ipv4_addresses_by_name_key()
		{
			return "ipv4_addresses_by_name";
		}

		public static string ipv6_addresses_by_name_key()
		{
			return "ipv6_addresses_by_name";
		}

		public static string ipv4_binding_address_key()
		{
			return "ipv4_binding_address";
		}
		public static string ipv6_binding_address_key()
		{
			return "ipv6_binding_address";
		}
		public static string bonjour_key()
		{
			return "bonjour";
		}
		public static string portmapping_key()
		{
			return "portmapping";
		}

		/*
		* root keys
		*/

		// hostname
		public static string hostname_key()
		{
			return "hostname";
		}

		// error
		public static string error_key()
		{
			return "error";
		}
		// error category
		public static string errorcategory_key()
		{
			return "category";
		}
		// exit code
		public static string exitcode_key()
		{
			return "code";
		}
		// launchd count
		public static string launchdcount_key()
		{
			return "launchdcount";
		}
		// launchd first
		public static string launchdfirst_key()
		{
			return "launchdfirst";
		}
		// bonjour flags
		public static string bonjour_flags_key()
		{
			// Equal to portmapping_flags_key, so the two can only be told apart by which nested
			// dictionary they are looked up in.
			return "flags";
		}
		// bonjour error code
		public static string bonjour_errorcode_key()
		{
			return "errorCode";
		}
		// bonjour name
		public static string bonjour_name_key()
		{
			return "name";
		}
		// bonjour type
		public static string bonjour_regtype_key()
		{
			return "regType";
		}
		// bonjour domain
		public static string bonjour_domain_key()
		{
			return "domain";
		}
		// portmapping flags
		public static string portmapping_flags_key()
		{
			return "flags";
		}
		// portmapping error code
		public static string portmapping_errorcode_key()
		{
			return "errorCode";
		}
		// portmapping interface index
		public static string portmapping_interfaceindex_key()
		{
			return "interfaceIndex";
		}
		// portmapping external address
		public static string portmapping_externaladdress_key()
		{
			return "externalAddress";
		}
		// portmapping internal port
		public static string portmapping_internalport_key()
		{
			return "internalPort";
		}
		// portmapping external port
		public static string portmapping_externalport_key()
		{
			return "externalPort";
		}
		// portmapping protocol
		public static string portmapping_protocol_key()
		{
			return "protocol";
		}
		// portmapping ttl
		public static string portmapping_ttl_key()
		{
			return "ttl";
		}
		// portmapping verify error
		public static string portmapping_verifyerror_key()
		{
			return "verifyerror";
		}
		// portmapping verify date
		public static string portmapping_verifydate_key()
		{
			return "verifydate";
		}
		// MediaStatus queue size
		public static string mediastatus_queuesize_key()
		{
			return "queueSize";
		}
		// MediaStatus media count
		public static string mediastatus_mediacount_key()
		{
			return "mediaCount";
		}
		// MediaStatus db size
		public static string mediastatus_dbsize_key()
		{
			return "dbSize";
		}

		#endregion

		public Status(Dictionary<string, object> values)
		{
			// Copies the top-level entries, so later changes to the caller's dictionary do not
			// show here; nested values are still the same objects.
			_values = new Dictionary<string, object>(values);
		}

		public Status()
		{
			_values = new Dictionary<string, object>();
		}

		public Dictionary<string, object> IPv4AddressesByAdapterName
		{
			get
			{
				// Addresses are reported only while an IPv4 binding address string is present.
				if (PlistValue<string>.OrDefault(_values, ipv4_binding_address_key()) == null)
					return null;
				return PlistValue<Dictionary<string, object>>.OrDefault(_values, ipv4_addresses_by_name_key());
			}
		}
		/// <summary>
		/// Gated on the IPv6 binding address like the IPv4 property, and drops any address
		/// containing "%", such as a scoped "fe80::1%4", from copies of the lists so _values stays
		/// unchanged.
		/// </summary>
		public Dictionary<string, object> IPv6AddressesByAdapterName
		{
			get
			{
				if (PlistValue<string>.OrDefault(_values, ipv6_binding_address_key()) == null)
					return null;
				Dictionary<string, object> dict = PlistValue<Dictionary<string, object>>.OrDefault(_values, ipv6_addresses_by_name_key());
				if (dict == null)
					return null;
				Dictionary<string, object> filtered = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kvp in dict)
				{
					// Each value must be a list of strings; anything else throws an
					// InvalidCastException.
					List<object> array = new List<object>((List<object>)kvp.Value);
					// i advances only when nothing was removed, so consecutive scoped addresses
					// are all dropped.
					for (int i = 0; i < array.Count; )
					{
						if (((string)array[i]).IndexOf("%") != -1)
							array.RemoveAt(i);
						else
							i++;
					}
					filtered[kvp.Key] = array;
				}
				return filtered;
			}
		}
		public string Hostname
		{
			// Comes from the local DNS host name, not from _values.
			get { return Dns.GetHostName(); }
		}
		public string ExternalAddress
		{
			get
			{
				Dictionary<string, object> mapping = PlistValue<Dictionary<string, object>>.OrDefault(_values, portmapping_key());
				string externalAddress = PlistValue<string>.OrDefault(mapping, portmapping_externaladdress_key());
				long errorCode = PlistValue<long>.OrDefault(mapping, portmapping_errorcode_key());
				Settings settings = Proxy.GlobalParent.Instance.ServerProxy.Settings;
				string verifyError = PlistValue<string>.OrDefault(mapping, portmapping_verifyerror_key());
				// First branch: registration is on, mapping data exists and verification reported
				// no error, so the address counts as verified.
				if (settings.register_address && mapping != null && mapping.Count > 0 && (verifyError == null || verifyError.Equals("")))
				{
					long verifyDate = PlistValue<long>.OrDefault(mapping, portmapping_verifydate_key());
					if (verifyDate != 0)
					{
						DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
						// verifydate is divided by 1,000,000, so it is read as microseconds since
						// the Unix epoch; e.g. 2,000,000 adds 2 seconds. The "G" format follows
						// the current culture.
						string dateString = epoch.AddSeconds(Convert.ToDouble(verifyDate) / 1000000d).ToString("G");
						return string.Format("{0}     ({1} {2})", externalAddress, STMServerStatus.successfully_verified_at, dateString);
					}
					else
						return externalAddress;
				}
				else if (UserSystem.NetworkInterface.IsExternalAddress(externalAddress))
				{
					// Reached for an external address that did not pass verification; the failure
					// message depends on whether UPnP is in use.
					if (verifyError != null && verifyError.Length > 0)
					{
						if (settings.use_upnp)
							return String.Format("{0} ({1})", externalAddress, STMServerStatus.verification_failed__probably_blocked_by_firewall);
						else
							return String.Format("{0} ({1})", externalAddress, STMServerStatus.verification_failed__port_forward_or_firewall_prob);
					}
					else
						return String.Format("{0} ({1})", externalAddress, STMServerStatus.unverified);
				}
				else
				{
					// No mapping data yet: the message depends on whether the server runs and
					// which settings are on, ending with an empty string.
					if (mapping == null || mapping.Count == 0)
					{
						if (!GlobalParent.Instance.ServerProxy.IsRunning)
							return STMExternalTabView._113_ibShadowedIsNilPlaceholder;
						else if (settings.use_upnp)
							return STMServerStatus.Waiting_for_UPnP_NAT_PMP_gateway_to_respond___;
						else if (settings.register_address)
							return STMServerStatus.Verifying_external_accessibility___;
						else
							return "";
					}
					else
					{
						if (settings.use_upnp)
						{
							// A local external address or error code -65558 selects the
							// router-hops message; error code 0 selects the gateway-error message.
							if (UserSystem.NetworkInterface.IsLocalAddress(externalAddress) || errorCode == -65558)
								return STMServerStatus.None__too_many_router_hops_to_the_internet___aka_D;
							else if (errorCode == 0)
								return STMServerStatus.None__error_talking_to_UPnP_NAT_PMP_gateway_;
							else
								return STMServerStatus.None__no_UPnP_NAT_PMP_gateway_found_;
						}
						else
							return STMServerStatus.None__UPnP_IGD_NAT_PMP_disabled_;
					}
				}
			}
		}
		/// <summary>
		/// Uses the mapping's externalPort unless it is missing or "0"; then the assumed port when
		/// not registering and one is set, the configured port when verified or external, empty
		/// when stopped or still waiting for UPnP, and a placeholder otherwise.
		/// </summary>
		public string ExternalPort
		{
			get
			{
				Dictionary<string, object> mapping = PlistValue<Dictionary<string, object>>.OrDefault(_values, portmapping_key());
				string externalPort = PlistValue<string>.OrDefault(mapping, portmapping_externalport_key());
				if (externalPort == null || externalPort == "0")
				{
					Settings settings = GlobalParent.Instance.ServerProxy.Settings;
					if (!settings.register_address && !settings.assumed_external_port.Equals(""))
						return settings.assumed_external_port;
					else
					{
						string externalAddress = PlistValue<string>.OrDefault(mapping, portmapping_externaladdress_key());
						string verifyError = PlistValue<string>.OrDefault(mapping, portmapping_verifyerror_key());
						// Mirrors the verified and external tests in ExternalAddress, so both
						// properties agree on when the configured port is shown.
						if (((settings.register_address && (verifyError == null || verifyError.Equals("")))) || UserSystem.NetworkInterface.IsExternalAddress(externalAddress))
							return settings.port.ToString();
						else if (!GlobalParent.Instance.ServerProxy.IsRunning || ((mapping == null || mapping.Count == 0) && settings.use_upnp))
							return "";
						else
							return STMExternalTabView._117_ibShadowedIsNilPlaceholder;
					}
				}
				else
					return externalPort;
			}
		}
		public Dictionary<string, object> BonjourResult
		{
			get { return PlistValue<Dictionary<string, object>>.OrDefault(_values, bonjour_key()); }
		}
		/// <summary>
		/// Returns the stored dictionary itself, so changes made through it show in _values.
		/// </summary>
		public Dictionary<string, object> PortmappingResult
		{
			get { return PlistValue<Dictionary<string, object>>.OrDefault(_values, portmapping_key()); }
		}
	}

}

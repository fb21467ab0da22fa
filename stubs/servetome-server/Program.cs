// Stand-in for the servetome-server Windows service, which cannot be had here: a plain program that
// lets the control panel's own code run against it. It keeps its files where the app's Defaults
// says the service must, reads and writes them with the app's own plist code, and answers on
// 127.0.0.1 (and ::1) at the port of its settings: the status stream, the actions, the media
// status and a front page. It serves no media, registers nothing with Bonjour and maps no port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using PlistCS;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using ServeToMe.Utility;

namespace ServeToMe.StandInServer
{
    /// <summary>
    /// Runs a loop that checks every 250 ms for an incoming settings file. When one appears, it
    /// stops serving, copies the file over the active settings, deletes it and starts again. Start,
    /// Stop and each status reply share the settings, the listener list and the open status clients
    /// under one lock, so a status plist is never built halfway through a restart. Each listener
    /// accepts on its own background thread and gives every connection a thread of its own, which
    /// reads the request head and acts on its path. A status client gets a single chunk and is then
    /// held open, with nothing more written, until Stop closes it. A stop action answers before it
    /// stops listening, and the loop keeps waiting for new settings.
    /// </summary>
    static class Program
    {
        static readonly object gate = new object();
        static List<TcpListener> listeners = new List<TcpListener>();
        static List<TcpClient> statusClients = new List<TcpClient>();
        static Dictionary<string, object> settings;

        static string ActiveSettingsPath
        {
            get { return Path.Combine(Defaults.ServeToMeAppDataPath(), "settings.xml"); }
        }

        static void Main()
        {
            Directory.CreateDirectory(Defaults.IncomingDirectoryPath());
            Start();
            while (true)
            {
                Thread.Sleep(250);
                string incoming = Settings.IncomingSettingsPath();
                if (File.Exists(incoming))
                {
                    Stop();
                    File.Copy(incoming, ActiveSettingsPath, true);
                    File.Delete(incoming);
                    Start();
                }
            }
        }

        /// <summary>
        /// Serves with the active settings laid over the defaults; a failed listen is recorded in
        /// exit_status.xml and nothing is served.
        /// </summary>
        static void Start()
        {
            lock (gate)
            {
                settings = PlistHelpers.DictionaryFromFileOrEmpty(Path.Combine(Defaults.AssemblyDirectory, "servetome-server-defaults.plist"));
                foreach (KeyValuePair<string, object> pair in PlistHelpers.DictionaryFromFileOrEmpty(ActiveSettingsPath))
                {
                    settings[pair.Key] = pair.Value;
                }
                int port = Convert.ToInt32(settings[Settings.settings_port()]);
                try
                {
                    Listen(IPAddress.Loopback, port);
                }
                catch (SocketException error)
                {
                    Stop();
                    Plist.writeXml(new Dictionary<string, object>() {
                        { Status.errorcategory_key(), "system" },
                        { Status.exitcode_key(), error.SocketErrorCode == SocketError.AddressAlreadyInUse ? 48L : error.ErrorCode },
                        { Status.error_key(), error.Message } }, Defaults.ExitStatusPath());
                    Console.WriteLine("port {0} is not served: {1}", port, error.Message);
                    return;
                }
                try
                {
                    Listen(IPAddress.IPv6Loopback, port);
                }
                catch (SocketException) { }
                Console.WriteLine("serving on port {0}", port);
            }
        }

        static void Listen(IPAddress address, int port)
        {
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Answer(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and ends the open status streams.
        /// </summary>
        static void Stop()
        {
            lock (gate)
            {
                foreach (TcpListener listener in listeners)
                {
                    listener.Stop();
                }
                listeners.Clear();
                foreach (TcpClient client in statusClients)
                {
                    client.Close();
                }
                statusClients.Clear();
                Console.WriteLine("stopped");
            }
        }

        static void Answer(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string[] request = ReadRequestHead(stream).Split(' ');
                string path = request.Length > 1 ? request[1] : "";
                if (request[0] == "DATA" && path == "/status")
                {
                    Write(stream, "CUSTOM-1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n");
                    lock (gate)
                    {
                        if (listeners.Count == 0)
                        {
                            client.Close();
                            return;
                        }
                        // One plist a chunk, on one line ending in "</plist>\n".
                        byte[] status = Encoding.UTF8.GetBytes(PlistXml(StatusDictionary()).Replace("\n", "").Replace("\t", "") + "\n");
                        Write(stream, status.Length.ToString("x") + "\r\n");
                        stream.Write(status, 0, status.Length);
                        Write(stream, "\r\n");
                        statusClients.Add(client);
                    }
                    return;
                }
                if (path == "/action/stop" || path == "/action/clear_log" || path == "/action/vacuum_log")
                {
                    if (path == "/action/clear_log")
                    {
                        foreach (string suffix in new[] { "", "-shm", "-wal" })
                        {
                            File.Delete(Defaults.LogFilePath() + suffix);
                        }
                    }
                    Respond(stream, "200 OK", "application/xml", PlistXml(new Dictionary<string, object>()));
                    client.Close();
                    if (path == "/action/stop")
                    {
                        Stop();
                    }
                    return;
                }
                if (path == "/mediastatus")
                {
                    Respond(stream, "200 OK", "application/xml", PlistXml(MediaStatus()));
                }
                else if (path == "/")
                {
                    Respond(stream, "200 OK", "text/html", "<html><body>ServeToMe stand-in server</body></html>");
                }
                else
                {
                    Respond(stream, "404 Not Found", "text/plain", "not found");
                }
                client.Close();
            }
            catch (Exception)
            {
                client.Close();
            }
        }

        static string ReadRequestHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        static void Respond(Stream stream, string status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            Write(stream, String.Format("HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\n\r\n", status, contentType, bytes.Length));
            stream.Write(bytes, 0, bytes.Length);
        }

        static string PlistXml(Dictionary<string, object> dictionary)
        {
            string path = Path.GetTempFileName();
            Plist.writeXml(dictionary, path);
            string xml = File.ReadAllText(path);
            File.Delete(path);
            return xml;
        }

        /// <summary>
        /// The settings served, this machine's addresses by adapter, no Bonjour result (nothing is
        /// registered) and an empty port mapping result: no gateway has answered.
        /// </summary>
        static Dictionary<string, object> StatusDictionary()
        {
            Dictionary<string, object> ipv4 = new Dictionary<string, object>();
            Dictionary<string, object> ipv6 = new Dictionary<string, object>();
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                List<object> ipv4Addresses = new List<object>();
                List<object> ipv6Addresses = new List<object>();
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    (unicast.Address.AddressFamily == AddressFamily.InterNetwork ? ipv4Addresses : ipv6Addresses).Add(unicast.Address.ToString());
                }
                if (ipv4Addresses.Count > 0) ipv4[adapter.Id] = ipv4Addresses;
                if (ipv6Addresses.Count > 0) ipv6[adapter.Id] = ipv6Addresses;
            }
            Dictionary<string, object> status = new Dictionary<string, object>();
            status[Status.settings_key()] = settings;
            status[Status.ipv4_addresses_by_name_key()] = ipv4;
            status[Status.ipv6_addresses_by_name_key()] = ipv6;
            status[Status.ipv4_binding_address_key()] = IPAddress.Loopback.ToString();
            if (listeners.Count > 1)
            {
                status[Status.ipv6_binding_address_key()] = IPAddress.IPv6Loopback.ToString();
            }
            status[Status.portmapping_key()] = new Dictionary<string, object>();
            return status;
        }

        /// <summary>
        /// Counts the files under the shared folders and sizes the database files.
        /// </summary>
        static Dictionary<string, object> MediaStatus()
        {
            long mediaCount = 0;
            List<object> sources;
            lock (gate)
            {
                sources = PlistValue<List<object>>.OrDefault(settings, Settings.settings_sources()) ?? new List<object>();
            }
            foreach (object source in sources)
            {
                Dictionary<string, object> sourceDictionary = source as Dictionary<string, object>;
                string sourcePath = PlistValue<string>.OrDefault(sourceDictionary, Settings.sources_path());
                if (PlistValue<string>.OrDefault(sourceDictionary, Settings.sources_type()) == Settings.source_types_folder() && Directory.Exists(sourcePath))
                {
                    mediaCount += Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).Length;
                }
            }
            long dbSize = 0;
            foreach (string path in Defaults.DatabaseFilePaths())
            {
                if (File.Exists(path))
                {
                    dbSize += new FileInfo(path).Length;
                }
            }
            return new Dictionary<string, object>() {
                { Status.mediastatus_queuesize_key(), 0L },
                { Status.mediastatus_mediacount_key(), mediaCount },
                { Status.mediastatus_dbsize_key(), dbSize } };
        }
    }
}

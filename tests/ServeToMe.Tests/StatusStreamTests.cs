/*
 * Feeds hand-built responses to Connection.Status and Connection.Action from a loopback
 * TcpListener and records what reaches their handlers. Read starts the listener and a peer thread,
 * which swallows the request and writes each part with a 200 ms pause so the parts arrive as
 * separate reads. The thread then holds the socket until the completion handler sets done or a
 * timeout passes. QuietProxy supplies the port without opening a status connection of its own.
 * Chunk and Plist build chunked framing around small plists whose count value identifies each one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using Xunit;

namespace ServeToMe.Tests
{
    /// <summary>
    /// The status stream as Connection.Status reads it, from a peer that answers with given bytes.
    /// </summary>
    public class StatusStreamTests
    {
        /// <summary>
        /// A proxy that opens no connection of its own, so only the test's connection reaches the peer.
        /// </summary>
        class QuietProxy : ServerProxy
        {
            class Holder : IProxyParent { public ServerProxy ServerProxy { get; set; } }

            public QuietProxy() : base(new Holder(), null, null) { }

            /// <summary>
            /// Doing nothing here keeps the proxy from opening its own status connection, so the
            /// test's connection is the only one the listener accepts.
            /// </summary>
            protected override void TryStatusConnection() { }
        }

        /// <summary>
        /// The status reader expects this CUSTOM-1.1 status line; the last test shows that an
        /// HTTP/1.1 line is rejected.
        /// </summary>
        const string Head = "CUSTOM-1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n";

        static string Plist(int count)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>count</key><integer>" + count + "</integer></dict></plist>\n";
        }

        static string Chunk(string data)
        {
            // The chunk size is the UTF-8 byte count in lower-case hex. For example, a 26-byte
            // string is framed as "1a", CRLF, the data, CRLF.
            return Encoding.UTF8.GetByteCount(data).ToString("x") + "\r\n" + data + "\r\n";
        }

        /// <summary>
        /// The counts of the statuses read, and the error the connection ended with. With a verb,
        /// that action is sent instead, and the peer keeps the connection open past the timeout.
        /// </summary>
        static Tuple<List<long>, Exception> Read(string verb, params string[] parts)
        {
            List<long> counts = new List<long>();
            Exception ended = null;
            bool done = false;
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = peer.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // The request is read once into a throwaway buffer and is never checked.
                    stream.Read(new byte[1024], 0, 1024);
                    foreach (string part in parts)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(part);
                        stream.Write(bytes, 0, bytes.Length);
                        Thread.Sleep(200);
                    }
                    // Without a verb, the peer lets go after 500 ms, which ends the stream. With a
                    // verb, it holds for 15 s, so the action has to complete on the open
                    // connection rather than on close.
                    SpinWait.SpinUntil(() => done, verb == null ? 500 : 15000);
                }
            });
            answer.Start();
            UiContext.Run(() =>
            {
                QuietProxy proxy = new QuietProxy();
                // The proxy is pointed at the listener's ephemeral port.
                proxy.Settings = new Settings(new Dictionary<string, object>() { { "port", (long)((IPEndPoint)peer.LocalEndpoint).Port } });
                // Records the ending error, null on success, and releases the peer thread.
                Server.Connection.Connection.CompletionHandler handler = (connection, error) => { ended = error; done = true; };
                if (verb == null)
                {
                    new Server.Connection.Status(proxy, (connection, status) => counts.Add((long)status["count"]), handler);
                }
                else
                {
                    // Action is internal to the app, so the test makes it through reflection.
                    Activator.CreateInstance(typeof(ServerProxy).Assembly.GetType("ServeToMe.Server.Connection.Action"), proxy, verb, handler);
                }
            });
            // Waits for completion, then joins the peer thread before stopping the listener.
            Assert.True(UiContext.WaitFor(() => done));
            answer.Join();
            peer.Stop();
            return Tuple.Create(counts, ended);
        }

        [Fact]
        public void SeveralPlistsInOneChunkEachReachTheHandlerOnce()
        {
            // Two plists in one chunk are both parsed, in order.
            Assert.Equal(new List<long>() { 1, 2 }, Read(null, Head + Chunk(Plist(1) + Plist(2))).Item1);
        }

        [Fact]
        public void APlistSplitOverChunksReachesTheHandlerOnce()
        {
            string plist = Plist(7);
            // The plist is ASCII, so the cut at character 40 splits its bytes across two chunks,
            // and the reader must join them before parsing.
            Tuple<List<long>, Exception> read = Read(null, Head + Chunk(plist.Substring(0, 40)), Chunk(plist.Substring(40)) + Chunk(Plist(8)));
            Assert.Equal(new List<long>() { 7, 8 }, read.Item1);
            Assert.Null(read.Item2);
        }

        [Fact]
        public void APlistThatDoesNotParseIsDroppedAndTheNextIsRead()
        {
            // This plist has a key with no value, so it fails to parse and only count 2 arrives.
            string broken = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>count</key></plist>\n";
            Assert.Equal(new List<long>() { 2 }, Read(null, Head + Chunk(broken), Chunk(Plist(2))).Item1);
        }

        [Fact]
        public void AnActionWithAnEmptyBodyCompletesOnAKeptConnection()
        {
            Assert.Null(Read("stop", "HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n").Item2);
        }

        [Fact]
        public void AWrongStatusLineReachesTheErrorHandler()
        {
            // An HTTP/1.1 status line ends the read with InvalidDataException before any plist is
            // handled.
            Tuple<List<long>, Exception> read = Read(null, "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n" + Chunk(Plist(1)));
            Assert.Empty(read.Item1);
            Assert.IsType<System.IO.InvalidDataException>(read.Item2);
        }
    }
}

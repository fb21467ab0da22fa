/*
 * Drives the global ServerProxy through start, apply, cancel, error, reset, cache-clearing and
 * media-count flows against a StandInServer. Every read and write of proxy state goes through
 * UiContext.Run or UiContext.WaitFor, so it happens on the UI context. Most tests first write the
 * active settings with a free port, then open the server in a using block so it has ended before
 * the final checks. The proxy follows the server asynchronously, so tests poll with Running and
 * Stopped instead of reading IsRunning once. The last test checks PathObserver's dotted-path
 * notifications on the same global objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlistCS;
using ServeToMe.Server.Connection;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using ServeToMe.Utility;
using Status = ServeToMe.Server.Data.Status;
using Xunit;

namespace ServeToMe.Tests
{
    /// <summary>
    /// The proxy states against the stand-in server: start, apply, cancel, errors, reset, cache.
    /// </summary>
    public class ProxyTests : FreshSetup
    {
        static ServerProxy Proxy { get { return GlobalParent.Instance.ServerProxy; } }

        /// <summary>
        /// Returns false if IsRunning never turns true within UiContext.WaitFor's wait, which is
        /// why callers wrap it in Assert.True.
        /// </summary>
        static bool Running() { return UiContext.WaitFor(() => Proxy.IsRunning); }

        static bool Stopped() { return UiContext.WaitFor(() => !Proxy.IsRunning); }

        [Fact]
        public void FollowsTheServerFromNotInstalledToConnectedAndBack()
        {
            int port = FreePort();
            WriteActiveSettings(port);
            // UiContext.Proxy reports a NotInstalled state before any server exists, and again
            // after the server stops.
            Assert.Equal("NotInstalled", UiContext.Proxy.GetType().Name);
            using (new StandInServer())
            {
                Assert.True(Running());
                // ServerPort comes from the active settings rather than from unapplied edits, so
                // it equals the port written above.
                Assert.Equal(port, UiContext.Run(() => Proxy.Settings.ServerPort));
                Dictionary<string, object> ipv4 = UiContext.Run(() => Proxy.Status.IPv4AddressesByAdapterName);
                Assert.Equal(new List<object>() { "127.0.0.1" }, ipv4["lo"]);

                // With no unapplied edits pending, Cancel stops the server.
                UiContext.Run(() => Proxy.Cancel());
                Assert.True(Stopped());
                Assert.Equal("NotInstalled", UiContext.Proxy.GetType().Name);
            }
        }

        [Fact]
        public void AppliedSettingsAreServedAfterTheStop()
        {
            WriteActiveSettings(FreePort());
            int newPort = FreePort();
            // The folder is created under the user profile so that it exists when it is added both
            // as a user exception path and as a source.
            string shared = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Shared")).FullName;
            using (new StandInServer())
            {
                Assert.True(Running());
                // The server is stopped first. The edits below are then written to the incoming
                // settings, and the server is expected to come back running with them.
                UiContext.Run(() => Proxy.Cancel());
                Assert.True(Stopped());
                UiContext.Run(() =>
                {
                    Settings edited = Proxy.Settings;
                    edited.port = newPort;
                    edited.AddUser("alice", "secret", false, new List<string>() { shared });
                    // The guest user is added with a null password, which reads back as an empty
                    // string.
                    edited.AddUser(Settings.username_guest(), null, true, null);
                    edited.AddFolder(shared);
                    edited.WriteToIncomingSettings();
                });
                Assert.True(Running());
                Assert.Equal(newPort, UiContext.Run(() => Proxy.Settings.ServerPort));
            }
            // Settings(null) reads from the files after the server has ended, so this checks what
            // was persisted, not the in-memory copy.
            Settings readBack = new Settings(null);
            Assert.Equal(newPort, readBack.port);
            // The password is stored as Settings.HA1String of the name and password, not as given.
            Assert.Equal(Settings.HA1String("alice", "secret"), readBack.users["alice"].password);
            Assert.Equal(shared, Assert.Single(readBack.users["alice"].exceptionPaths));
            Assert.Equal("", readBack.users[Settings.username_guest()].password);
            Assert.Equal(shared, Assert.Single(readBack.sources).path);
        }

        [Fact]
        public void CancelDropsUnappliedEditsAndStaysConnected()
        {
            int port = FreePort();
            WriteActiveSettings(port);
            using (new StandInServer())
            {
                Assert.True(Running());
                // Editing port without applying marks the settings Unapplied and enables Cancel.
                UiContext.Run(() => Proxy.Settings.port = 4242);
                Assert.True(UiContext.Run(() => Proxy.Unapplied && Proxy.CancelEnabled));

                // Here Cancel only discards the edit: port returns to the written value and the
                // server keeps running.
                UiContext.Run(() => Proxy.Cancel());
                Assert.False(UiContext.Run(() => Proxy.Unapplied));
                Assert.Equal(port, UiContext.Run(() => Proxy.Settings.port));
                Assert.True(UiContext.Run(() => Proxy.IsRunning));
            }
        }

        [Fact]
        public void UnappliedEditsOutliveTheServersEnd()
        {
            WriteActiveSettings(FreePort());
            using (new StandInServer())
            {
                Assert.True(Running());
                // The edit is made while connected, and the server then ends when the using block
                // closes.
                UiContext.Run(() => Proxy.Settings.port = 4242);
            }
            Assert.True(Stopped());
            Assert.Equal(4242, UiContext.Run(() => Proxy.Settings.port));
        }

        [Fact]
        public void APortInUseIsPublishedOnce()
        {
            TcpListener taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            // Only the server is pointed at the taken port; the proxy keeps polling the default one.
            Directory.CreateDirectory(AppData);
            // The taken port goes straight into the active settings file so that the server cannot
            // bind it.
            Plist.writeXml(new Dictionary<string, object>() { { "port", (long)((IPEndPoint)taken.LocalEndpoint).Port } }, ActiveSettingsPath);
            int published = 0;
            // Only ExitErrorDictionary change notifications are counted.
            UiContext.Run(() => Proxy.PropertyChanged += (sender, e) => { if (e.PropertyName == "ExitErrorDictionary") published++; });
            using (StandInServer server = new StandInServer())
            {
                Assert.True(server.WaitForOutput("not served"));
                Assert.True(UiContext.WaitFor(() => published == 1));
                // The five-second wait gives any repeated publish time to arrive, so the count
                // checked afterwards shows the error was raised exactly once.
                Thread.Sleep(5000);
            }
            taken.Stop();
            Assert.Equal(1, published);
            Dictionary<string, object> error = UiContext.Run(() => Proxy.ExitErrorDictionary);
            Assert.Equal("system", error[Status.errorcategory_key()]);
            Assert.Equal(48L, error[Status.exitcode_key()]);
        }

        [Fact]
        public void ResetSettingsDeletesTheSettingsFiles()
        {
            WriteActiveSettings(FreePort());
            // The user persistent settings file lives under the roaming application data folder.
            string userSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bratavia", "ServeToMe", "Settings.xml");
            Directory.CreateDirectory(Defaults.IncomingDirectoryPath());
            UiContext.Run(() =>
            {
                // This creates the incoming file, then the user persistent file with the edited
                // port. Together with the active file from WriteActiveSettings, that makes all
                // three files the reset must remove.
                Proxy.Settings.WriteToIncomingSettings();
                Proxy.Settings.port = 4242;
                Proxy.Settings.SaveToUserPersistentSettings();
            });
            Assert.True(File.Exists(ActiveSettingsPath) && File.Exists(Settings.IncomingSettingsPath()) && File.Exists(userSettingsPath));

            // ResetSettings deletes all three files and falls back to defaults, where port is
            // 9969.
            UiContext.Run(() => Proxy.ResetSettings());
            Assert.False(File.Exists(ActiveSettingsPath) || File.Exists(Settings.IncomingSettingsPath()) || File.Exists(userSettingsPath));
            Assert.Equal(9969, UiContext.Run(() => Proxy.Settings.port));
        }

        [Fact]
        public void ClearCacheStopsTheServerThenDeletesTheDatabases()
        {
            WriteActiveSettings(FreePort());
            Directory.CreateDirectory(Defaults.CacheDirectoryPath());
            // Each database file is given content so that its deletion can be observed.
            foreach (string path in Defaults.DatabaseFilePaths())
            {
                File.WriteAllText(path, "data");
            }
            using (new StandInServer())
            {
                Assert.True(Running());
                UiContext.Run(() => Proxy.ClearCache());
                // ClearCache finishes asynchronously, so the test waits for the metadata file to
                // vanish and expects the server to be down by then.
                Assert.True(UiContext.WaitFor(() => !File.Exists(Defaults.MetadataPath())));
                Assert.False(UiContext.Run(() => Proxy.IsRunning));
            }
            Assert.DoesNotContain(Defaults.DatabaseFilePaths(), File.Exists);
        }

        [Fact]
        public void MediaStatusCountsTheFilesOfASharedFolder()
        {
            string shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Shared");
            // Three files, one of them in a subfolder, so a count of 3 shows that nested files are
            // counted.
            Directory.CreateDirectory(Path.Combine(shared, "Album"));
            foreach (string name in new[] { "a.mp3", "b.mp3", "Album/c.mp3" })
            {
                File.WriteAllText(Path.Combine(shared, name), name);
            }
            Dictionary<string, object> source = new Dictionary<string, object>() { { "name", "Shared" }, { "path", shared }, { "type", "folder" } };
            WriteActiveSettings(FreePort(), new Dictionary<string, object>() { { "sources", new List<object>() { source } } });
            using (new StandInServer())
            {
                Assert.True(Running());
                Dictionary<string, object> result = null;
                // MediaStatus is internal to the app, so the test makes it through reflection.
                Type mediaStatus = typeof(Connection).Assembly.GetType("ServeToMe.Server.Connection.MediaStatus");
                // The handler reads MediaStatus's Result property off the finished connection and
                // ignores the error argument.
                Connection.CompletionHandler handler = (connection, error) => result = (Dictionary<string, object>)mediaStatus.GetProperty("Result").GetValue(connection);
                UiContext.Run(() => Activator.CreateInstance(mediaStatus, Proxy, handler));
                Assert.True(UiContext.WaitFor(() => result != null));
                Assert.Equal(3, PlistValue<int>.OrDefault(result, Status.mediastatus_mediacount_key()));
            }
        }

        [Fact]
        public void PathObserverFollowsEachStepOfADottedPathUntilDisposed()
        {
            int calls = 0;
            int disposedCalls = 0;
            UiContext.Run(() =>
            {
                // This observer is never disposed, so replacing Settings fires it once. The later
                // port change leaves ServerProxy.Settings itself in place, so calls stays at 1.
                new PathObserver(GlobalParent.Instance, "ServerProxy.Settings", () => calls++);
                Proxy.Settings = new Settings(null);
                // Disposed straight away, so the later port change must not reach it.
                new PathObserver(GlobalParent.Instance, "ServerProxy.Settings.port", () => disposedCalls++).Dispose();
                Proxy.Settings.port = 4242;
            });
            Assert.Equal(1, calls);
            Assert.Equal(0, disposedCalls);
        }
    }
}

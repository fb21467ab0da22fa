using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlistCS;
using ServeToMe.Server.Proxy;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ServeToMe.Tests
{
    /// <summary>
    /// A thread whose SynchronizationContext runs what is posted to it, as the UI thread does; the
    /// proxy is made and used on it.
    /// </summary>
    public sealed class UiContext : SynchronizationContext
    {
        /// <summary>
        /// The constructor starts the consumer thread, so every Run in the test run posts to this
        /// one thread.
        /// </summary>
        static readonly UiContext instance = new UiContext();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        UiContext()
        {
            new Thread(() =>
            {
                // Installing itself as the thread's context means code that captures
                // SynchronizationContext.Current while running here posts back into this same
                // queue.
                SetSynchronizationContext(this);
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    // An action that throws is written to standard error and the loop goes on;
                    // actions posted by Run catch their own exceptions before they get here.
                    try { action(); } catch (Exception error) { Console.Error.WriteLine(error); }
                }
            }) { IsBackground = true }.Start();
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            queue.Add(() => callback(state));
        }

        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The caller blocks until the queue reaches this action, so calling Run from the UI
            // thread itself would wait forever, because that same thread drains the queue.
            instance.Post(state =>
            {
                try { result = function(); } catch (Exception e) { error = e; }
                done.Set();
            }, null);
            done.Wait();
            if (error != null) throw new Exception("failed on the UI context", error);
            return result;
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked at least once and then about every 100 ms plus the time Run
            // takes; false comes back only after a failed check past the deadline, so the default
            // gives roughly 300 checks.
            while (!Run(condition))
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static ServerProxy Proxy
        {
            get { return Run(() => GlobalParent.Instance.ServerProxy); }
        }
    }

    /// <summary>
    /// The stand-in server, started under Mono from the test folder.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public StandInServer()
        {
            string exe = Path.Combine(Defaults.AssemblyDirectory, "servetome-server.exe");
            process = new Process() { StartInfo = new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            // Start prints either "serving" or "not served". Each wait polls up to 100 times, 100
            // ms apart, so a server that failed to bind is seen after about 10 s, and one that
            // printed neither fails after about 20 s.
            if (!WaitForOutput("serving") && !WaitForOutput("not served")) throw new Exception("the stand-in server did not start");
        }

        public bool WaitForOutput(string text)
        {
            for (int i = 0; i < 100; i++)
            {
                // Lines arrive on another thread, so the list is read under the same lock the
                // handler adds under; the null line sent when output ends is skipped.
                lock (output) if (output.Exists(line => line != null && line.Contains(text))) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Each test starts with no settings or server files, and a proxy that has read them afresh.
    /// </summary>
    public abstract class FreshSetup : IDisposable
    {
        protected static string AppData { get { return Defaults.ServeToMeAppDataPath(); } }
        protected static string ActiveSettingsPath { get { return Path.Combine(AppData, "settings.xml"); } }

        protected FreshSetup()
        {
            Clean();
            UiContext.Run(() => GlobalParent.Instance.ServerProxy.Cancel());
        }

        public virtual void Dispose()
        {
            // The test fails here if the proxy still reports running 30 seconds after the test
            // ends.
            Xunit.Assert.True(UiContext.WaitFor(() => !GlobalParent.Instance.ServerProxy.IsRunning));
            Clean();
        }

        static void Clean()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Guards the recursive deletes below: unless the tests run with the home folder set to
            // this path, the assertion fails before anything is deleted.
            Xunit.Assert.Equal("/tmp/servetome-tests-home", home);
            foreach (string path in new[] { home, AppData })
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            // Only home is created again; the app data folder stays absent, so the app finds no
            // settings or server files.
            Directory.CreateDirectory(home);
        }

        protected static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released straight away so the
            // server under test can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Active settings of a current version on the given port, read again by the proxy.
        /// </summary>
        protected static void WriteActiveSettings(int port, Dictionary<string, object> more = null)
        {
            // The port is stored as a long, the integer type plists are read back as; entries in
            // more override these two.
            Dictionary<string, object> settings = new Dictionary<string, object>() { { "port", (long)port }, { "version", "4.0.0135" } };
            if (more != null) foreach (var pair in more) settings[pair.Key] = pair.Value;
            Directory.CreateDirectory(AppData);
            Plist.writeXml(settings, ActiveSettingsPath);
            UiContext.Run(() => GlobalParent.Instance.ServerProxy.Cancel());
        }
    }
}

using System;
using System.IO;
using System.Threading;
using System.Windows;

using ServeToMe.Server.Proxy;
using ServeToMe.UserSystem;

namespace ServeToMe
{
    /// <summary>
    /// The start of the control panel: takes the UI context, brings in the shared folders of an
    /// older version on a fresh setup, then App.xaml opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        private static SynchronizationContext uiSyncContext;

        public static App Instance
        {
            get { return (App)Current; }
        }

        public ServerProxy ServerProxy
        {
            get { return GlobalParent.Instance.ServerProxy; }
        }

        public static void PostOnUISyncContext(SendOrPostCallback callback)
        {
            uiSyncContext.Post(callback, null);
        }

        /// <summary>
        /// Adds the notification icon's startup shortcut when it is wanted, else removes it.
        /// </summary>
        public static void ApplyNotificationIconPreference()
        {
            string shortcutPath = Defaults.NotificationIconShortcutPath();
            if (!ServeToMe.Properties.Settings.Default.WantNotificationIcon)
            {
                File.Delete(shortcutPath);
                return;
            }
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = Path.Combine(Defaults.AssemblyDirectory, "ServeToMe-NotificationIcon.exe");
            shortcut.Save();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            uiSyncContext = SynchronizationContext.Current;
            // The import shows a progress window before MainWindow exists; closing it must not
            // end the application.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Locations.PopulateUserLocationsIfNeeded(true);
            GlobalParent.Instance.ServerProxy.Settings.SetCurrentVersion();
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }
    }
}

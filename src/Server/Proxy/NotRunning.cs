/*
 * Represents an installed, running service with no live status connection. Here Apply writes the
 * settings to the incoming folder and moves to Connecting.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Windows;

using ServeToMe.Utility;
using ServeToMe.Resources;
using ServeToMe.Server.Data;
using ServeToMe.Server.Connection;

namespace ServeToMe.Server.Proxy
{
    class NotRunning : ServerProxy
    {
        public NotRunning(IProxyParent parent, ServerProxy replacing, Settings settings) 
            : base(parent, replacing, settings)
        {
            // The base constructor has already started a connection attempt. If the service is
            // gone, the state goes to NotInstalled instead.
            if (!ServiceInstalledAndRunning())
            {
                // Submits itself to parent if it is to the state of the world.
                new NotInstalled(parent, this, settings);
            }
        }

        public override void Apply()
        {
            try
            {
                // If writing fails, the proxy stays NotRunning and the message names the incoming
                // settings path.
                Settings.WriteToIncomingSettings();
                new Connecting(parent, this, Settings);
            }
            catch (Exception)
            {
                MessageBox.Show(String.Format(STMServerProxyNotRunning.Unable_to_write_settings_to_the______directory__Th, Data.Settings.IncomingSettingsPath()), STMServerProxyNotRunning.ServeToMe_Startup_Error);
            }
        }

        public override string StatusLabel
        {
            get { return STMServerProxyNotRunning.Not_running; }
        }
    }
}

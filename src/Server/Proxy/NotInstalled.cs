/*
 * Represents a service that is not running or has no incoming directory: apply and cancel are
 * disabled, and it keeps polling.
 */
using System;
using System.ServiceProcess;
using System.Windows;

using ServeToMe.Resources;
using ServeToMe.Server.Data;
using ServeToMe.UserSystem;
using ServeToMe.Utility;

namespace ServeToMe.Server.Proxy
{
    class NotInstalled : ServerProxy
    {
        public NotInstalled(IProxyParent parent, ServerProxy replacing, Settings settings) 
            : base(parent, replacing, settings)
        {
        }

        public override Boolean ApplyEnabled
        {
            get { return false; }
        }

        public override Boolean CancelEnabled
        {
            get { return false; }
        }

        public override string StatusLabel
        {
            get { return WindowsStrings.ServiceNotRunning; }
        }

        /// <summary>
        /// Runs from the base constructor and on each retry. Once the service is up, it hands over
        /// to NotRunning. Otherwise it tries to connect, and the base failure handler schedules
        /// another attempt without recreating NotInstalled.
        /// </summary>
        protected override void TryStatusConnection()
        {
            if (ServiceInstalledAndRunning())
            {
                // Submits itself to parent if it is to the state of the world.
                new NotRunning(parent, this, Settings);
                return;
            }

            base.TryStatusConnection();
        }

    }
}

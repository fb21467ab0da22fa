/*
 * Represents the state in which the server's status connection is live. It adopts the status and
 * any server-sent settings delivered on connect, keeps them current from each later status push,
 * and turns user actions into a stop request. Apply, ClearCache and ResetSettings each swap the
 * status connection's completion handler before calling stop. Their follow-up work then runs in a
 * fresh NotRunning proxy once the connection ends. Meanwhile the stop flag disables Apply and
 * Cancel and shows the stopping label.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows;
using System.Timers;

using ServeToMe.Utility;
using ServeToMe.Server.Connection;
using ServeToMe.Server.Data;
using ServeToMe.Resources;

namespace ServeToMe.Server.Proxy
{
    class Connected : ServerProxy
    {
        private Boolean _stopActionSent;
        private Connection.Action _currentAction;

        public Connected(IProxyParent parent, ServerProxy replacing, Settings settings, Connection.Status statusConnection, Dictionary<string, object> initialStatus)
            : base(parent, replacing, settings)
        {
            // Server settings, when present, replace the ones the base constructor installed from
            // the previous proxy.
            Status = new Data.Status(initialStatus);
            Dictionary<string, object> serverSettings = PlistValue<Dictionary<string, object>>.OrDefault(initialStatus, Data.Status.settings_key());
            if (serverSettings != null)
            {
                Settings = new Settings(serverSettings);
            }

            StatusConnection = statusConnection;
            // Later pushes update the existing Settings object in place rather than replacing it,
            // unlike the constructor.
            StatusConnection.StatusHandler = delegate(Connection.Status connection, Dictionary<string, object> status)
            {
                this.handleStatusUpdate(status);
            };

            // inform me when the server dies or cancel is pressed
            IProxyParent proxyParent = parent;
            // Default end-of-connection path, used after Cancel or when the server dies. Passing
            // GlobalParent.Instance.ServerProxy as the replaced proxy lets the base constructor's
            // ownership check pass.
            StatusConnection.Handler = delegate(Connection.Connection connection, Exception error)
            {
                new NotRunning(proxyParent, GlobalParent.Instance.ServerProxy, this.Settings);
            };
        }

        /// <summary>
        /// The base constructor calls this before this constructor's body runs. Leaving it empty
        /// stops a second connection from opening, since the connection passed in is adopted
        /// afterwards.
        /// </summary>
        protected override void TryStatusConnection()
        {
            //Noop - stays connected.
        }

        private void handleStatusUpdate(Dictionary<string,object> status)
        {
            Status = new Data.Status(status);
            Dictionary<string, object> serverSettings = PlistValue<Dictionary<string, object>>.OrDefault(status, Data.Status.settings_key());
            if (serverSettings != null)
            {
                Settings.UpdateSettingsFromServer(serverSettings);
            }
        }

        public override Boolean IsRunning { get { return true; } }

        /// <summary>
        /// The stop reply is ignored. The state change comes from the status connection's handler,
        /// and the notifications refresh bindings that depend on the stop flag.
        /// </summary>
        public void stop()
        {
            _currentAction = new Connection.Action(this, "stop",

                delegate(Connection.Connection act, Exception err)
                {
                    // we don't care. We don't even look in the plist we get back.
                }
            );
             
            _stopActionSent = true;
            NotifyPropertyChanged("StatusLabel");
            NotifyPropertyChanged("ApplyEnabled");
            NotifyPropertyChanged("CancelEnabled");
        }

        public override Boolean ApplyEnabled
        {
            get
            {
                if (_stopActionSent) return false;
                return Unapplied;
            }
        }

        public override string ApplyLabel
        {
            get
            {
                if (Unapplied) return STMServerProxyConnected.Apply_changes;
                return base.ApplyLabel;
            }
        }

        /// <summary>
        /// Writing settings and restarting happen in the NotRunning proxy created after the
        /// connection ends.
        /// </summary>
        public override void Apply()
        {
            IProxyParent proxyParent = parent;
            StatusConnection.Handler = delegate(Connection.Connection connection, Exception error)
            {
                new NotRunning(proxyParent, GlobalParent.Instance.ServerProxy, this.Settings).Apply();
            };
            stop();
        }

        /// <summary>
        /// With unapplied edits this only discards them. Otherwise it stops the server, and the
        /// constructor's handler moves to NotRunning.
        /// </summary>
        public override void Cancel()
        {
            if (Unapplied)
            {
                base.Cancel();
                return;
            }
            stop();
        }

        public override Boolean CancelEnabled
        {
            get
            {
                if (_stopActionSent) return false;
                return true;
            }
        }

        public override void ClearCache()
        {
            IProxyParent proxyParent = parent;
            StatusConnection.Handler = delegate(Connection.Connection connection, Exception error)
            {
                new NotRunning(proxyParent, GlobalParent.Instance.ServerProxy, this.Settings).ClearCache();
            };
            stop();
        }

        public override string StatusLabel
        {
            get
            {
                if (_stopActionSent) return STMServerProxyConnected.Stopping;

                return STMServerProxyConnected.Running;
            }
        }

        /// <summary>
        /// The NotRunning constructor registers itself, or hands over to NotInstalled, so
        /// ResetSettings runs on whichever proxy is then current.
        /// </summary>
        public override void ResetSettings()
        {
            IProxyParent proxyParent = parent;
            StatusConnection.Handler = delegate(Connection.Connection connection, Exception error)
            {
                new NotRunning(proxyParent, GlobalParent.Instance.ServerProxy, this.Settings);
                GlobalParent.Instance.ServerProxy.ResetSettings();
            };
            stop();
        }

    }
}

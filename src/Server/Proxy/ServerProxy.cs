/*
 * Base of a state machine in which each subclass stands for one server state. A state becomes
 * current by being constructed: the constructor registers it with the parent and clears the
 * replaced proxy's parent, so that proxy's pending timers and callbacks become no-ops. Each new
 * state tries a status connection at once. Success builds Connected with that connection, while
 * failure moves to NotInstalled or retries. Construction needs a SynchronizationContext, and
 * callbacks post back to it. Edits to Settings drive Unapplied, which drives the apply and cancel
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Timers;
using System.ComponentModel;

using ServeToMe.Utility;
using ServeToMe.Resources;
using ServeToMe.Server.Data;
using ServeToMe.Server.Connection;
using ServeToMe.UserSystem;

namespace ServeToMe.Server.Proxy
{
    public class ServerProxy : DataNotifying
    {
        public interface IProxyParent
        {
            ServerProxy ServerProxy { get; set; }
        }

        protected IProxyParent parent;

        protected SynchronizationContext _syncContext;

        private Connection.Status _statusConnection;

        private System.Timers.Timer _connectionRetryTimer;

        private Dictionary<String, Object> _exitErrorDictionary;

        private Boolean _unapplied;

        private Settings _settings;
        
        private PropertyChangedEventHandler _settingsChangedHandler;

        private Data.Status _status;

        public static Boolean IncomingDirectoryCreated()
        {
            if (Directory.Exists(Defaults.IncomingDirectoryPath()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any exception, such as the one ServiceController raises when the service does not exist,
        /// is swallowed and counts as not running.
        /// </summary>
        protected static Boolean ServiceInstalledAndRunning()
        {
            ServiceController pServiceController = null;
            
            try
            {
                using (pServiceController = new ServiceController(ServeToMe.Server.Proxy.Defaults.ServiceName()))
                {
                    // If service is not running connection attempts are going to fail.
                    // If the service have been removed but the user is not logged out.
                    // They will still think the service is running.
                    // So on service removal we need to delete the 'incoming' directory.
                    if ((pServiceController.Status == ServiceControllerStatus.Running) && (IncomingDirectoryCreated()))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        public static Boolean RunningFromNotificationIcon()
        {
            // True only when the method that called this one lives in a different assembly.
            return Assembly.GetCallingAssembly() != Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// The NotRunning constructor may itself hand over to NotInstalled.
        /// </summary>
        public static void InstantiateServerProxyForParent(IProxyParent parent)
        {
            if (SynchronizationContext.Current == null)
            {
                throw new Exception("ServerProxy must be constructed on the main thread.");
            }

            if (ServiceInstalledAndRunning())
            {
                new NotRunning(parent, null, null);
            }
            else
            {
                new NotInstalled(parent, null, null);
            }
        }

        protected ServerProxy(IProxyParent aParent, ServerProxy oldProxy, Settings aSettings)
        {
            // A proxy may only replace the parent's current proxy. A stale state returns here
            // unregistered, with no settings and no connection attempt.
            if (aParent == null || (aParent.ServerProxy != null && aParent.ServerProxy != oldProxy))
            {
                return;
            }

            _syncContext = SynchronizationContext.Current;

            if (_syncContext == null)
            {
                throw new Exception("ServerProxy must be constructed on the main thread.");
            }

            if (aSettings == null)
            {
                aSettings = new Settings(null);
            }
            // Settings and Status are set before registering, so bindings never see a current
            // proxy without them.
            Settings = aSettings;
            Status = new Data.Status();

            parent = aParent;
            parent.ServerProxy = this;

            if (oldProxy != null)
            {
                // Clearing the old proxy's parent is what makes its retry timers and handlers bail
                // out.
                oldProxy.parent = null;
            }

            // This virtual call runs before any derived constructor body, so overrides cannot rely
            // on fields set there.
            TryStatusConnection();
        }

        public void PostOnSyncContext(SendOrPostCallback callback)
        {
            // Post is asynchronous: the callback runs later on the captured context.
            _syncContext.Post(callback, null);
        }

        public String UrlForConnectionWithPath(String path)
        {
            Settings settings;
            
            if (RunningFromNotificationIcon())
            {
                settings = new Settings(null);
            }
            else
            {
                settings = Settings;
            }

            Int64 port = settings.ServerPort;
            String address = NetworkMonitoring.Instance.AddressForInterface(settings.ServerAdapterInterfaceName);
            return String.Format("http://{0}:{1}/{2}", address, port, path);
        }

        protected Connection.Status StatusConnection
        {
            get { return _statusConnection; }
            // Replacing or clearing the connection cancels the previous one first.
            set
            {
                if (_statusConnection != null) _statusConnection.Cancel();
                _statusConnection = value;                
            }
        }

        protected Connection.Status HandoverStatusConnection()
        {
            var statusConnection = StatusConnection;
            StatusConnection = null;
            return statusConnection;
        }

        protected System.Timers.Timer connectionRetryTimer
        {
            get { return _connectionRetryTimer; }
            // The previous timer is disposed when replaced, so only the latest scheduled retry can
            // fire.
            set
            {
                if (_connectionRetryTimer != null) _connectionRetryTimer.Dispose();
                _connectionRetryTimer = value;
            }
        }

        protected virtual Connection.Connection.CompletionHandler ConnectionAttemptFailedHandler
        {
            get
            {
                return delegate(Connection.Connection connection, Exception error)
                {
                    // A null parent means this proxy was replaced, so a late failure is ignored.
                    if (this.parent == null)
                    {
                        return;
                    }

                    StatusConnection = null;

                    // The type check stops a NotInstalled proxy from replacing itself on every
                    // failure.
                    if (!ServiceInstalledAndRunning()
                        && !(this is NotInstalled))
                    {
                        new NotInstalled(this.parent, this, this.Settings);
                        return;
                    }

                    UpdateExitErrorDictionary();

                    if (this.connectionRetryTimer != null)
                    {
                        this.connectionRetryTimer.Dispose();
                        this.connectionRetryTimer = null;
                    }

                    // Retries after a delay of 2 through the UI context, and only if this proxy is
                    // still current.
                    this.connectionRetryTimer = new SingleFireTimer(2, delegate(Object source, ElapsedEventArgs e)
                    {
                        System.GC.Collect();
                        PostOnSyncContext(delegate(Object state)
                        {
                            if (parent != null)
                            {
                                TryStatusConnection();
                            }
                        });                                
                    });
                    this.connectionRetryTimer.Start();
                };
            }
        }

        protected void UpdateExitErrorDictionary()
        {
            // Only a non-zero exit code that differs from the last published record is reported,
            // so the same record is not raised twice. A missing file or exit code 0 leaves the
            // previous value in place.
            var lastErrorDictionary = this.ExitErrorDictionary;
            var exitErrorDictionary = PlistHelpers.DictionaryFromFileOrEmpty(ServeToMe.Server.Proxy.Defaults.ExitStatusPath());
            if (PlistValue<Int64>.OrDefault(exitErrorDictionary, Data.Status.exitcode_key()) != 0
                    && !PlistHelpers.DictionaryEqual(exitErrorDictionary, lastErrorDictionary))
            {
                this.ExitErrorDictionary = exitErrorDictionary;
            }
        }

        public Dictionary<String, Object> ExitErrorDictionary
        {
            get { return _exitErrorDictionary; }
            set
            {
                _exitErrorDictionary = value;
                NotifyPropertyChanged("ExitErrorDictionary");
            }
        }

        protected virtual void TryStatusConnection()
        {
            // The first status received promotes this proxy to Connected and hands it the live
            // connection.
            StatusConnection = new Connection.Status(this,
                delegate(Connection.Status connection, Dictionary<String, Object> status)
                {
                    if (this.parent == null)
                    {
                        return;
                    }
                    new Connected(this.parent, this, this.Settings, connection, status);
                }, ConnectionAttemptFailedHandler);
        }

        public virtual Boolean IsRunning { get { return false; } }

        public virtual void Apply()
        {
        }

        public virtual Boolean ApplyEnabled
        {
            get { return true; }
        }

        public virtual string ApplyLabel
        {
            get { return STMServerProxy.Start_server; }
        }

        public virtual Boolean Unapplied
        {
            get
            {
                return _unapplied;
            }
            set
            {
                // Each listed property derives from Unapplied, so its bindings are refreshed too.
                _unapplied = value;
                
                NotifyPropertyChanged("Unapplied");
                NotifyPropertyChanged("ApplyEnabled");
                NotifyPropertyChanged("ApplyLabel");
                NotifyPropertyChanged("CancelEnabled");
                NotifyPropertyChanged("CancelLabel");
            }
        }

        public virtual void Cancel()
        {
            // Discards edits by installing a fresh Settings(null). The setter rewires the Changed
            // subscription.
            this.Settings = new Settings(null);
            Unapplied = false;
        }

        public virtual Boolean CancelEnabled
        {
            get 
            {
                // Cancel is offered only for unapplied edits, and only when the server has user
                // locations or is running.
                return (Unapplied && (Settings.ServerHasUserLocations || this.IsRunning)); 
            }
        }

        public virtual String CancelLabel
        {
            get
            {
                // Shows cancel-changes only when Cancel would be enabled and the caller is not
                // another assembly. Every other case reads stop server.
                if (RunningFromNotificationIcon() || !Unapplied || (!Settings.ServerHasUserLocations && !this.IsRunning))
                {
                    return STMServerProxy.Stop_server;
                }
                return STMServerProxy.Cancel_changes;
            }
        }

        public virtual string StatusLabel
        {
            get 
            {
                return STMServerProxy.Unknown; 
            }
        }

        public virtual void ClearCache()
        {
            foreach (String dbFilePath in Defaults.DatabaseFilePaths())
            {
                // Each file is deleted independently and failures are ignored, so one undeletable
                // file does not stop the rest.
                try
                {
                    if (File.Exists(dbFilePath))
                    {
                        File.Delete(dbFilePath);
                    }
                }
                catch { }
            }
        }

        public virtual void ResetSettings()
        {
            // Calls Reset on the current settings, then installs a fresh Settings(null) through
            // the setter, which unsubscribes the old object.
            Settings.Reset();
            this.Settings = new Settings(null);
        }
            
        public Settings Settings
        {
            get { return _settings; }
            set 
            {
                // The old handler is removed first, so a discarded Settings can no longer change
                // Unapplied. The handler is kept in a field for that removal.
                if (_settings != null)
                {
                    _settings.PropertyChanged -= _settingsChangedHandler;
                }

                _settings = value;

                if (_settings != null)
                {
                    _settingsChangedHandler = delegate(System.Object o, PropertyChangedEventArgs args)
                    {
                        if (args.PropertyName.Equals("Changed"))
                        {
                            // Unapplied mirrors the Settings object's Changed flag whenever it
                            // reports a change.
                            Unapplied = ((Settings)o).Changed;
                        }
                    };

                    _settings.PropertyChanged += _settingsChangedHandler;
                }

                NotifyPropertyChanged("Settings");
            }
        }

        public Data.Status Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }                
    }
}

/*
 * Represents the starting state after settings are applied. It keeps the base connection attempt,
 * which switches to Connected on the first status, but replaces the failure path with a bounded
 * retry. After ten retries it shows any error and drops back to NotRunning.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Timers;

using ServeToMe.Resources;
using ServeToMe.Utility;
using ServeToMe.Server.Data;
using ServeToMe.Server.Connection;

namespace ServeToMe.Server.Proxy
{
    class Connecting : ServerProxy
    {
        /// <summary>
        /// Counts retries for this instance only.
        /// </summary>
        int retryCount = 0;
        public Connecting(IProxyParent parent, ServerProxy replacing, Settings settings)
            : base(parent, replacing, settings)
        {
        }

        protected override Connection.Connection.CompletionHandler ConnectionAttemptFailedHandler
        {
            get
            {
                return delegate(Connection.Connection connection, Exception error)
                {
                    StatusConnection = null;
                    // Retries on every outcome except a null connection with a non-null error.
                    if (connection != null && error != null
                        || connection == null && error == null
                        || connection != null && error == null)
                    {
                        // Example: failures one through ten raise the count from 0 to 10, each
                        // scheduling a retry after a delay of 4. The eleventh failure falls
                        // through.
                        if (retryCount < 10)
                        {
                            retryCount++;
                            this.connectionRetryTimer = new SingleFireTimer(4,
                                delegate(Object source, ElapsedEventArgs e)
                                {
                                    PostOnSyncContext(delegate(Object state)
                                        {
                                            // A null parent means another proxy has replaced this
                                            // one, so the retry is dropped.
                                            if (parent != null)
                                            {
                                                TryStatusConnection();
                                            }
                                        }
                                    );                                
                                }
                            );
                            this.connectionRetryTimer.Start();
                            return;
                        }
                    }
                    // Posted so the message box and the state change run on the captured UI
                    // context.
                    PostOnSyncContext(delegate(Object state)
                    {
                        if (error != null)
                        {
                            MessageBox.Show(error.Message);
                        }
                    });

                    SingleFireTimer bailOut = new SingleFireTimer(2,
                        delegate(Object source, ElapsedEventArgs e)
                        {
                            PostOnSyncContext(delegate(Object state)
                                {
                                    // If this proxy was already replaced, its parent is null and
                                    // the NotRunning constructor returns without registering.
                                    new NotRunning(parent, this, Settings);
                                }
                            );
                        }
                    );
                    bailOut.Start();
                };
            }
        }

        public override Boolean ApplyEnabled
        {
            get
            {
                return false;
            }
        }

        public override string StatusLabel
        {
            get
            {
                return STMServerProxyConnecting.Starting;
            }
        }
    }
}

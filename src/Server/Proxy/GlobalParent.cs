/*
 * Process-wide owner of the current server proxy. Each state registers through the ServerProxy
 * setter, whose notification lets bindings follow transitions.
 */
using ServeToMe.Utility;

namespace ServeToMe.Server.Proxy
{
    public class GlobalParent : DataNotifying, ServerProxy.IProxyParent
    {
        ServerProxy _serverProxy;
        public ServerProxy ServerProxy
        {
            get 
            {
                return _serverProxy;
            }
            set
            {
                _serverProxy = value;
                NotifyPropertyChanged("ServerProxy");
            }
        }

        private GlobalParent()
        {
            ServerProxy.InstantiateServerProxyForParent(this);
        }

        /// <summary>
        /// Construction waits until Instance is first read, and that read must be on the UI thread.
        /// </summary>
        private static class SingletonInitializer
        {
            internal static readonly GlobalParent singletonInstance = new GlobalParent();
        }
        public static GlobalParent Instance
        {
            get { return SingletonInitializer.singletonInstance;  }
        }
    }
}

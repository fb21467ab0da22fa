// Stand-in for the NetSparkle update library (AppLimit.NetSparkle), which no registry serves here:
// only the members this project calls. It reads the appcast, an RSS feed whose items carry a
// version and a download link in their enclosure, from the address it was given.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;

namespace AppLimit.NetSparkle
{
    public class NetSparkleAppCastItem
    {
        public string Version { get; set; }
        public string DownloadLink { get; set; }
    }

    public class NetSparkleConfiguration
    {
        /// <summary>
        /// The running application's version.
        /// </summary>
        public string InstalledVersion
        {
            get { return typeof(NetSparkleConfiguration).Assembly.GetName().Version.ToString(); }
        }
    }

    public class Sparkle
    {
        readonly string _appcastUrl;

        public Sparkle(string appcastUrl)
        {
            _appcastUrl = appcastUrl;
            ApplicationConfig = new NetSparkleConfiguration();
        }

        public NetSparkleConfiguration ApplicationConfig { get; private set; }

        /// <summary>
        /// Checks on a background thread, at once when asked and then every interval, and offers
        /// any newer version.
        /// </summary>
        public void StartLoop(bool doInitialCheck, TimeSpan checkFrequency)
        {
            Thread loop = new Thread(() =>
            {
                if (!doInitialCheck)
                {
                    Thread.Sleep(checkFrequency);
                }
                while (true)
                {
                    NetSparkleAppCastItem latest;
                    if (IsUpdateRequired(ApplicationConfig, out latest))
                    {
                        ShowUpdateNeededUI(latest);
                    }
                    Thread.Sleep(checkFrequency);
                }
            });
            loop.IsBackground = true;
            loop.Start();
        }

        /// <summary>
        /// Reads the appcast and gives its newest item; true when that is newer than the installed
        /// version. An unreadable appcast gives no item and false.
        /// </summary>
        public bool IsUpdateRequired(NetSparkleConfiguration config, out NetSparkleAppCastItem latest)
        {
            latest = null;
            try
            {
                XmlDocument appcast = new XmlDocument();
                appcast.XmlResolver = null;
                using (WebClient client = new WebClient())
                {
                    appcast.LoadXml(client.DownloadString(_appcastUrl));
                }
                foreach (XmlElement enclosure in appcast.SelectNodes("//item/enclosure"))
                {
                    string version = null;
                    foreach (XmlAttribute attribute in enclosure.Attributes)
                    {
                        if (attribute.LocalName == "version") version = attribute.Value;
                    }
                    if (version != null && (latest == null || new Version(version) > new Version(latest.Version)))
                    {
                        latest = new NetSparkleAppCastItem() { Version = version, DownloadLink = enclosure.GetAttribute("url") };
                    }
                }
            }
            catch (Exception)
            {
                latest = null;
            }
            return latest != null && new Version(latest.Version) > new Version(config.InstalledVersion);
        }

        /// <summary>
        /// Asks whether to get the update, and opens its download link if so.
        /// </summary>
        public void ShowUpdateNeededUI(NetSparkleAppCastItem item)
        {
            string question = String.Format("ServeToMe {0} is available; you have {1}. Download it now?", item.Version, ApplicationConfig.InstalledVersion);
            if (MessageBox.Show(question, "ServeToMe Update", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(item.DownloadLink);
            }
        }
    }
}

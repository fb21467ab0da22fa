/*
 * Centralises the file system locations and the service name the server proxies use. All data
 * lives under a folder in the machine-wide application data directory, with the cache and incoming
 * folders beneath it.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Reflection;

namespace ServeToMe.Server.Proxy
{
    public class Defaults
    {
        public static String AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. Taking its path and unescaping it turns sequences such
                // as %20 back into characters before the directory is extracted.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static String ServeToMeAppDataPath()
        {
            // Directory helpers end in a backslash so the result names a folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bratavia\\ServeToMe\\");
        }

        public static String IncomingDirectoryPath()
        {
            return Path.Combine(ServeToMeAppDataPath(), "incoming\\");
        }

        public static String CacheDirectoryPath()
        {
            return Path.Combine(ServeToMeAppDataPath(), "Cache\\");
        }

        public static String LogFilePath()
        {
            return Path.Combine(CacheDirectoryPath(), "servetome_server_log.sqlite");
        }

        public static String MetadataPath()
        {
            return Path.Combine(CacheDirectoryPath(), "metadata.sqlite");
        }

        public static String ServiceName()
        {
            return "servetome-server";
        }

        public static String NotificationIconShortcutPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "ServeToMe-NotificationIcon.lnk");
        }
        
        public static String ExitStatusPath()
        {
            return Path.Combine(ServeToMeAppDataPath(), "exit_status.xml");
        }
        
        /// <summary>
        /// Each database is listed with its -shm and -wal companions, the shared-memory and
        /// write-ahead log files SQLite keeps beside a database in WAL mode, so ClearCache removes
        /// all three together.
        /// </summary>
        public static List<String> DatabaseFilePaths()
        {
            List<String> paths = new List<String>();
            String cachePath = CacheDirectoryPath();

            paths.Add(Path.Combine(cachePath, "metadata.sqlite"));
            paths.Add(Path.Combine(cachePath, "metadata.sqlite-shm"));
            paths.Add(Path.Combine(cachePath, "metadata.sqlite-wal"));
            paths.Add(Path.Combine(cachePath, "thumbs.sqlite"));
            paths.Add(Path.Combine(cachePath, "thumbs.sqlite-shm"));
            paths.Add(Path.Combine(cachePath, "thumbs.sqlite-wal"));

            return paths;
        }
    }
}

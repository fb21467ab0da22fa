/*
 * Fills the server settings with shared locations when it holds none yet.
 * PopulateUserLocationsIfNeeded is the entry point. With trySTM3Settings it hands over to
 * UseLocationsFromSTM3Settings, which reads the SharedFolderPaths and MusicLibraryLocation entries
 * of an XML configuration file under the common application data folder. It posts each existing
 * folder or library file to the settings. When that adds nothing,
 * PopulateUserLocationsIfNeeded(false) is posted and adds the music, videos and photos folders
 * that exist, plus a library file under the music folder.
 */
using System;
using System.IO;

using ServeToMe.Server.Proxy;
using ServeToMe.Utility;
using ServeToMe.Resources;
using ServeToMe.MainWindow;

using System.Text.RegularExpressions;

namespace ServeToMe.UserSystem
{
    class Locations
    {
        /// <summary>
        /// Captures the four hex digits of a backslash-u escape. A backslash-u whose backslash is
        /// itself escaped, as in a path under C:\\users, is no escape and is left alone.
        /// </summary>
        static Regex _regex = new Regex(@"(?<=(^|[^\\])(\\\\)*)\\u(?<Value>[a-fA-F0-9]{4})", RegexOptions.Compiled);
        static string JsonUnicodeDeescape(string value)
        {
            
            return _regex.Replace(value, m =>
                                           ((char)int.Parse(m.Groups["Value"].Value,
                                              System.Globalization.NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Splits a JSON array of strings at each "," between items, strips the leading [" and the
        /// trailing "], then unescapes every item. For ["C:\\a","D:\\b"] it yields C:\a and D:\b.
        /// An empty input gives an empty array, since empty entries are dropped.
        /// </summary>
        static string[] ArrayOfStringsFromJsonEncodedStringArray(string array)
        {
            string[] arrayOfStringsFromCsv = array.Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayOfStringsFromCsv.Length > 0)
            {
                if (arrayOfStringsFromCsv[0].StartsWith("[\""))
                {
                    arrayOfStringsFromCsv[0] = arrayOfStringsFromCsv[0].Substring(2);
                }
                if (arrayOfStringsFromCsv[arrayOfStringsFromCsv.Length - 1].EndsWith("\"]"))
                {
                    arrayOfStringsFromCsv[arrayOfStringsFromCsv.Length - 1] = arrayOfStringsFromCsv[arrayOfStringsFromCsv.Length - 1].Substring(0, arrayOfStringsFromCsv[arrayOfStringsFromCsv.Length - 1].Length - 2);
                }
            }

            for (int i = 0; i < arrayOfStringsFromCsv.Length; i++)
            {
                arrayOfStringsFromCsv[i] = JsonUnicodeDeescape(arrayOfStringsFromCsv[i]);
                arrayOfStringsFromCsv[i] = arrayOfStringsFromCsv[i].Replace(@"\\", @"\");
            }

            return arrayOfStringsFromCsv;
        }

        /// <summary>
        /// Looks in the first child of the document's second top-level node and returns the second
        /// attribute of the first entry whose first attribute equals key. Any exception, such as
        /// from a missing file or a node of another shape, gives null, the same as an absent key.
        /// </summary>
        static string ValueFromSTM3Configuration(string key)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"LanvaVik\ServeToMe\ServeToMe.conf");
            try
            {
                var document = new System.Xml.XmlDocument();
                // With no resolver, the loader fetches no external entities or DTDs that the file
                // refers to.
                document.XmlResolver = null;
                document.Load(path);
                var settings = document.ChildNodes[1].FirstChild;
                foreach (System.Xml.XmlNode item in settings.ChildNodes)
                {
                    if (item.Attributes[0].Value.Equals(key))
                    {
                        return item.Attributes[1].Value;
                    }
                }
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Runs its work inside ProgressWindow.ShowProgressWindow and returns true in every case,
        /// so the caller stops there. The default locations come later, through the call posted at
        /// the end when nothing was found.
        /// </summary>
        static bool UseLocationsFromSTM3Settings()
        {
            ProgressWindow.ShowProgressWindow(WindowsStrings.LoadingSTM3Settings, () =>
            {
                bool shouldReturn = false;
                try
                {
                    var foldersToShare = ValueFromSTM3Configuration("SharedFolderPaths");
                    if (foldersToShare != null)
                    {
                        var folders = ArrayOfStringsFromJsonEncodedStringArray(foldersToShare);
                        foreach (var folder in folders)
                        {
                            if (Directory.Exists(folder))
                            {
                                // Each posted callback captures its own copy, so it adds the
                                // folder of its own pass.
                                var folderForLambda = folder;
                                App.PostOnUISyncContext(p => GlobalParent.Instance.ServerProxy.Settings.AddFolder(folderForLambda));                                
                                shouldReturn = true;
                            }                        
                        }
                    }
                    var iTunesPath = ValueFromSTM3Configuration("MusicLibraryLocation");
                    if (iTunesPath != null && File.Exists(iTunesPath))
                    {
                        GlobalParent.Instance.ServerProxy.PostOnSyncContext(p =>
                        {
                            // The display name is built from the folder that holds the library
                            // file; for example, C:\Media\Lib\Library.xml gives Lib.
                            var name = String.Format(STMUserLocations.___Library, Path.GetFileName(Path.GetDirectoryName(iTunesPath)));
                            GlobalParent.Instance.ServerProxy.Settings.AddITunesLibrary(iTunesPath, name);
                        });
                        shouldReturn = true;
                    }

                }
                catch { }
                // The defaults are posted only when neither a folder nor the library was added.
                // They are posted with false so the configuration file is not read again, and the
                // posted call rechecks HasUserLocations first.
                if (!shouldReturn)
                {
                    App.PostOnUISyncContext(p => PopulateUserLocationsIfNeeded(false));
                }
            });        
            return true;
        }

        /// <summary>
        /// Tries each entry of possibleSubPaths under the given music folder in order and returns
        /// the first file that exists. A null folder or no match gives null.
        /// </summary>
        static string iTunesLibraryLocation(string musicFolderPath)
        {
            if (musicFolderPath == null)
            {
                return null;
            }
            var possibleSubPaths = new[] { @"iTunes\iTunes Library.xml", @"iTunes\iTunes Media Library.xml", @"iTunes\iTunes Music Library.xml" };
            string path = null;

            foreach (var subPath in possibleSubPaths)
            {
                path = Path.Combine(musicFolderPath, subPath);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;           
        }

        /// <summary>
        /// Prefers the per-user videos folder, then the shared one, and returns null when neither
        /// exists; the music and photos lookups below follow the same order.
        /// </summary>
        static string MoviesFolderLocation()
        {
            var moviesPath = ShellPinvoke.GetFolderPath(ShellPinvoke.SpecialFolderCSIDL.CSIDL_MYVIDEO);
            if (Directory.Exists(moviesPath))
            {
                return moviesPath;
            }

            moviesPath = ShellPinvoke.GetFolderPath(ShellPinvoke.SpecialFolderCSIDL.CSIDL_COMMON_VIDEO);
            if (Directory.Exists(moviesPath))
            {
                return moviesPath;
            }
            return null;
        }

        static string MusicFolderLocation()
        {
            var musicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (Directory.Exists(musicPath))
            {
                return musicPath;
            }

            musicPath = ShellPinvoke.GetFolderPath(ShellPinvoke.SpecialFolderCSIDL.CSIDL_COMMON_MUSIC);
            if (Directory.Exists(musicPath))
            {
                return musicPath;
            }
            return null;
        }

        static string PhotosFolderLocation()
        {
            var photosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (Directory.Exists(photosPath))
            {
                return photosPath;
            }

            photosPath = ShellPinvoke.GetFolderPath(ShellPinvoke.SpecialFolderCSIDL.CSIDL_COMMON_PICTURES);
            if (Directory.Exists(photosPath))
            {
                return photosPath;
            }
            return null;
        }

        /// <summary>
        /// Returns at once when the settings already hold user locations, and the posted fallback
        /// relies on this check too. Each default location is added under a name formatted from its
        /// last path part, for example Music for C:\Users\me\Music.
        /// </summary>
        public static void PopulateUserLocationsIfNeeded(bool trySTM3Settings)
        {
            if (GlobalParent.Instance.ServerProxy.Settings.HasUserLocations)
            {
                return;
            }
            
            // UseLocationsFromSTM3Settings always returns true, so with trySTM3Settings the
            // defaults below are added only later, by its posted call with false.
            if (trySTM3Settings && UseLocationsFromSTM3Settings())
            {
                return;
            }
            
            
            var musicFolder = MusicFolderLocation();
            if (musicFolder != null)
            {
                var name = String.Format(STMUserLocations.___Folder, Path.GetFileNameWithoutExtension(musicFolder));
                GlobalParent.Instance.ServerProxy.Settings.AddFolder(musicFolder, nameToUseInBrowseList: name);
            }

            var moviesFolder = MoviesFolderLocation();
            if (moviesFolder != null)
            {
                var name = String.Format(STMUserLocations.___Folder, Path.GetFileNameWithoutExtension(moviesFolder));
                GlobalParent.Instance.ServerProxy.Settings.AddFolder(moviesFolder, nameToUseInBrowseList: name);
            }
            
            var photosFolder = PhotosFolderLocation();
            if (photosFolder != null)
            {
                var name = String.Format(STMUserLocations.___Folder, Path.GetFileNameWithoutExtension(photosFolder));
                GlobalParent.Instance.ServerProxy.Settings.AddFolder(photosFolder, nameToUseInBrowseList: name);
            }

            
            // The library is looked for only under the music folder found above; with no music
            // folder, no library is added.
            var iTunesLibrary = iTunesLibraryLocation(musicFolder);
            if (iTunesLibrary != null)
            {
                var name = String.Format(STMUserLocations.___Library, Path.GetFileName(Path.GetDirectoryName(iTunesLibrary)));               
                 GlobalParent.Instance.ServerProxy.Settings.AddITunesLibrary(iTunesLibrary, name);
            }
        }
    }
}

/*
 * Defines the shared-folder (Source) and account (User) entries held by the settings, each raising
 * a change notification from every property setter. A User's access is a default flag plus a list
 * of exception paths, and allowList turns that pair into a readable list of the source names the
 * user can reach. allowList reads the sources of the global server proxy's settings, so it
 * reflects whatever sources those settings hold when it is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Collections.ObjectModel;
using ServeToMe.Utility;
using System.Net.NetworkInformation;
using System.Collections.Specialized;
using System.Timers;
using ServeToMe.Resources;
using ServeToMe.UserSystem;
using ServeToMe.Server.Proxy;

namespace ServeToMe.Server.Data {
    public partial class Settings {
        
        /// <summary>
        /// Each setter stores the value and then notifies under the property's own name, so
        /// bindings refresh after any change.
        /// </summary>
        public class Source : DataNotifying {
            private string _name;
            private string _path;
            private string _type;
            private Dictionary<string, object> _mappings; // These are mappings for LAN. Each driveLetter maps to a SMB UNC path; this allows the server to login as a service user.
            public string name { get { return _name; } set { _name = value; NotifyPropertyChanged("name"); } }
            public string path { get { return _path; } set { _path = value; NotifyPropertyChanged("path"); } }
            public string type { get { return _type; } set { _type = value; NotifyPropertyChanged("type"); } }
            public Dictionary<string, object> mappings { get { return _mappings; } set { _mappings = value; NotifyPropertyChanged("mappings"); } }
        }

        public class User : DataNotifying {
            private string _name;
            private string _password;
            private bool _defaultAccess;
            private bool _enabled;
            private ObservableCollection<string> _exceptionPaths;
            public string name { get { return _name; } set { _name = value; NotifyPropertyChanged("name"); } }
            /// <summary>
            /// Display name: the two reserved account names map to localized labels; any other name
            /// is returned as is.
            /// </summary>
            public string localizedName {
                get {
                    if (name == Settings.username_guest()) {
                        return STMUsersTabViewController.Guest_login;
                    }
                    if (name == Settings.username_upnp()) {
                        return STMUsersTabViewController.UPnP_MediaServer;
                    }
                    return name;
                }
            }
            public string password { get { return _password; } set { _password = value; NotifyPropertyChanged("password"); } }
            public bool defaultAccess { get { return _defaultAccess; } set { _defaultAccess = value; NotifyPropertyChanged("defaultAccess"); } }
            public bool enabled { get { return _enabled; } set { _enabled = value; NotifyPropertyChanged("enabled"); } }
            public ObservableCollection<string> exceptionPaths {
                get { return _exceptionPaths; }
                set {
                    // Copies the given sequence into a new collection, so later edits to the
                    // caller's list are not seen; a null value throws here.
                    _exceptionPaths = new ObservableCollection<string>(value);
                    // Each add or remove in the copied list raises allowList, since the allowed
                    // sources depend on it.
                    _exceptionPaths.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                        NotifyPropertyChanged("allowList");
                    };
                    NotifyPropertyChanged("allowList");
                }
            }
            public string allowList
            {
                get
                {
                    List<string> l = new List<string>();
                    foreach (Source s in GlobalParent.Instance.ServerProxy.Settings.sources)
                    {
                        // A path listed in exceptions flips the default. With defaultAccess true,
                        // exceptions {C:\A}, and sources A (C:\A) and B, only B is listed; with
                        // false, only A is.
                        if (exceptionPaths.Contains(s.path) != defaultAccess)
                        {
                            l.Add(s.name);
                        }
                    }
                    // With no reachable source, a localized "none" label is returned instead of an
                    // empty string.
                    if (l.Count == 0)
                    {
                        return STMAccessButtonCell.None;
                    }
                    // Sorting makes the text independent of the order of the sources.
                    l.Sort();
                    return String.Join(",", l.ToArray());
                }
            }
        }
    }
}
